-- Sample data of the distributor file import (loaded after sample.sql): the file types, and the
-- distributors whose files the import tests make: BD01 (000000000000201, quoted CSV files) and TT01
-- (000000000000202, fixed-width files), with no user, so that the reports of the other tests don't see them.
set search_path = dbo, public;

insert into distributormaster (id, name, erpcode, userid, areaid) values
    ('000000000000201', 'Borivali Distributors', 'BD01', null, '000000000000111'),
    ('000000000000202', 'Thane Traders', 'TT01', null, '000000000000121');

insert into filetypemaster (id, name, controlid) values
    ('1', 'TXT', 'TXT'),
    ('2', 'CSV', 'CSV');

insert into distributorfiletypesettings (distributorid, filetype, dateformat, isdifferentialimport, diffcutoffdate) values
    ('000000000000201', '2', 'dd/MM/yyyy', false, null),
    ('000000000000202', '1', 'dd/MM/yyyy', false, null);
