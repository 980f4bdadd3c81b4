-- Sample data of the distributor file import (loaded after sample.sql): the file types, and the
-- distributors whose files the import tests make: BD01 (000000000000201, quoted CSV files) and TT01
-- (000000000000202, fixed-width files), and 21 and 22 (000000000000021, 000000000000022), which send old-style
-- files (IN21.TXT, ...); with no user, so that the reports of the other tests don't see them.
set search_path = dbo, public;

insert into distributormaster (id, name, erpcode, userid, areaid) values
    ('000000000000201', 'Borivali Distributors', 'BD01', null, '000000000000111'),
    ('000000000000202', 'Thane Traders', 'TT01', null, '000000000000121'),
    ('000000000000021', 'Dahisar Agencies', '21', null, '000000000000111'),
    ('000000000000022', 'Vashi Stores', '22', null, '000000000000121');

insert into filetypemaster (id, name, controlid) values
    ('1', 'TXT', 'TXT'),
    ('2', 'CSV', 'CSV');

insert into distributorfiletypesettings (distributorid, filetype, dateformat, isdifferentialimport, diffcutoffdate) values
    ('000000000000201', '2', 'dd/MM/yyyy', false, null),
    ('000000000000202', '1', 'dd/MM/yyyy', false, null);

-- the links of distributor 21's codes (FileAddToDB reads a link's TargetId as 15 characters; the targets
-- are not in the masters, so that the other tests' reports and trees don't see them)
insert into customerlink (distributorid, code, name, targetid) values ('000000000000021', 'K1', 'Dahisar Wines', 'CUST00000000021');
insert into supplierlink (distributorid, code, name, targetid) values ('000000000000021', 'SUP', 'SolbeRio', '000000000000001');
insert into itemlink (distributorid, code, name, targetid) values ('000000000000021', 'Q1', 'Royal Malt 750ml', 'ITEM00000000021');

-- a template: a distributor's closing stock (file SOLB_<erpcode>_TEMPLATE1; SQL Server's names ignore case)
insert into templatemaster (id, templatename) values ('1', 'ClosingStock');
insert into templatedetails (templatemasterid, columnname, sequence) values
    ('1', 'distributorid', 1), ('1', 'productcode', 2), ('1', 'stockdate', 3), ('1', 'quantity', 4);
