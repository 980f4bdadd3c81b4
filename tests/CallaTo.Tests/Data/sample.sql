-- Sample business data for the tests (and for trying SolbeRio by hand): users, areas, customers, items,
-- distributors and a month of transactions around today. Load it into a database made by stubs/start.sh:
--   psql -h 127.0.0.1 -p 55432 -U postgres -d solberio -f tests/CallaTo.Tests/Data/sample.sql
set search_path = dbo, public;

insert into usermaster (id, name, type, areaid, emailid, branchid, parentid) values
    ('ADMIN', 'Head Office', '1', '000000000000001', 'admin@solberio.example', 'BRMUM', null),
    ('ASM01', 'Retail Manager', '2', '000000000000011', 'asm01@solberio.example', 'BRMUM', 'ADMIN'),
    ('ASM02', 'Institution Manager', '2', '000000000000012', 'asm02@solberio.example', 'BRMUM', 'ADMIN'),
    ('SM01', 'Salesman Andheri', '3', '000000000001111', 'sm01@solberio.example', 'BRMUM', 'ASM01'),
    ('SM02', 'Salesman Colaba', '3', '000000000001211', 'sm02@solberio.example', 'BRMUM', 'ASM01'),
    ('SM03', 'Salesman Institutions', '3', '000000000001111', 'sm03@solberio.example', 'BRMUM', 'ASM02');

insert into subgroupmaster (id, name, alias, groupid) values
    ('000000000000001', 'Mumbai', 'MUM', 'AREA'),
    ('000000000000011', 'North Zone', 'NZ', 'AREA'),
    ('000000000000012', 'South Zone', 'SZ', 'AREA'),
    ('000000000000111', 'Andheri', 'AND', 'AREA'),
    ('000000000001111', 'Andheri East', 'ANE', 'AREA'),
    ('000000000000121', 'Colaba', 'COL', 'AREA'),
    ('000000000001211', 'Colaba Market', 'COM', 'AREA'),
    ('OZ01', 'Octroi Andheri', 'OZA', 'OCTROIZONE'),
    ('OZ02', 'Octroi Colaba', 'OZC', 'OCTROIZONE'),
    ('OZ09', 'Institutions', 'INS', 'OCTROIZONE'),
    ('CC01', 'Wine Shop', 'WS', 'CUSTOMERCLASS'),
    ('CC02', 'Bar', 'BAR', 'CUSTOMERCLASS'),
    ('CC03', 'Canteen', 'CAN', 'CUSTOMERCLASS'),
    ('CC09', 'Temporary', 'TMP', 'CUSTOMERCLASS'),
    ('LT01', 'FL-2 Off Licence', 'FL2', 'LICENCETYPE'),
    ('LT02', 'FL-3 On Premise', 'FL3', 'LICENCETYPE'),
    ('BR01', 'Royal Malt', 'RM', 'BRAND'),
    ('BR02', 'Silver Gin', 'SG', 'BRAND'),
    ('IT01', 'Whisky', 'WHI', 'ITEMTYPE'),
    ('IT02', 'Gin', 'GIN', 'ITEMTYPE'),
    ('NIM1', 'NIM Accounts', 'NIM', 'AREA');

insert into areatree (areaid, parentid, levelid) values
    ('000000000000001', null, 1),
    ('000000000000011', '000000000000001', 2),
    ('000000000000012', '000000000000001', 2),
    ('000000000000111', '000000000000011', 3),
    ('000000000001111', '000000000000111', 4),
    ('000000000000121', '000000000000012', 3),
    ('000000000001211', '000000000000121', 4);

insert into customermaster (id, name, licenceno) values
    ('C001', 'Andheri Wine Shop', 'FL2/001'),
    ('C002', 'Colaba Bar', 'FL3/002'),
    ('C003', 'Police Canteen', 'FL3/003'),
    ('C004', 'Andheri Bar', 'FL3/004');

insert into customerdetails (customerid, groupid, subgroupid) values
    ('C001', 'AREA', '000000000001111'), ('C001', 'CUSTOMERCLASS', 'CC01'), ('C001', 'LICENCETYPE', 'LT01'), ('C001', 'OCTROIZONE', 'OZ01'),
    ('C002', 'AREA', '000000000001211'), ('C002', 'CUSTOMERCLASS', 'CC02'), ('C002', 'LICENCETYPE', 'LT02'), ('C002', 'OCTROIZONE', 'OZ02'),
    ('C003', 'AREA', '000000000001111'), ('C003', 'CUSTOMERCLASS', 'CC03'), ('C003', 'LICENCETYPE', 'LT02'), ('C003', 'OCTROIZONE', 'OZ09'),
    ('C004', 'AREA', '000000000001111'), ('C004', 'CUSTOMERCLASS', 'CC02'), ('C004', 'LICENCETYPE', 'LT02'), ('C004', 'OCTROIZONE', 'OZ01');

insert into customerdivisionsalesman (customerid, userid) values
    ('C001', 'SM01'), ('C004', 'SM01'), ('C002', 'SM02'), ('C003', 'SM03');

insert into itemmaster (id, name, bottlepercase) values
    ('I001', 'Royal Malt 750ml', 12), ('I002', 'Royal Malt 180ml', 48), ('I003', 'Silver Gin 750ml', 12);

insert into itemdetails (itemid, groupid, subgroupid) values
    ('I001', 'BRAND', 'BR01'), ('I001', 'ITEMTYPE', 'IT01'),
    ('I002', 'BRAND', 'BR01'), ('I002', 'ITEMTYPE', 'IT01'),
    ('I003', 'BRAND', 'BR02'), ('I003', 'ITEMTYPE', 'IT02');

insert into distributormaster (id, name, erpcode, userid, areaid) values
    ('000000000000101', 'Andheri Traders', 'AT01', 'SM01', '000000000000111'),
    ('000000000000102', 'Colaba Agencies', 'CA01', 'SM02', '000000000000121');

-- sales of the last days of this month and of last month
insert into sales (distributorid, vouchernumber, voucherdate, customerid, itemid, salequantity, freequantity, prst) values
    ('000000000000101', 'S1001', current_date, 'C001', 'I001', 24, 0, 950),
    ('000000000000101', 'S1001', current_date, 'C001', 'I003', 12, 1, 700),
    ('000000000000101', 'S1002', current_date - 1, 'C004', 'I002', 96, 0, 240),
    ('000000000000101', 'S1003', current_date - 2, 'C003', 'I001', 36, 0, 900),
    ('000000000000102', 'S2001', current_date, 'C002', 'I001', 12, 0, 960),
    ('000000000000102', 'S2002', current_date - 1, 'C002', 'I003', 24, 2, 710),
    ('000000000000102', 'S2003', current_date - 40, 'C002', 'I001', 48, 0, 940);

insert into purchases (distributorid, vouchernumber, voucherdate, customerid, itemid, salequantity, freequantity, prst) values
    ('000000000000101', 'P1001', current_date - 3, 'COMPANY', 'I001', 120, 0, 800),
    ('000000000000101', 'P1002', current_date - 3, 'COMPANY', 'I003', 60, 0, 600),
    ('000000000000102', 'P2001', current_date - 2, 'COMPANY', 'I001', 48, 0, 800);

insert into othertransaction (distributorid, vouchernumber, voucherdate, customerid, itemid, salequantity, freequantity, prst) values
    ('000000000000101', 'A1001', current_date - 1, 'C001', 'I002', -2, 0, 240);

-- in the first days of a month, the lines of the last days stay in this month
update sales set voucherdate = date_trunc('month', current_date) where voucherdate < date_trunc('month', current_date) and voucherdate > current_date - 10;
update purchases set voucherdate = date_trunc('month', current_date) where voucherdate < date_trunc('month', current_date) and voucherdate > current_date - 10;
update othertransaction set voucherdate = date_trunc('month', current_date) where voucherdate < date_trunc('month', current_date) and voucherdate > current_date - 10;

insert into stock (distributorid, itemid, stockdate, quantity) values
    ('000000000000101', 'I001', current_date - 3, 150), ('000000000000101', 'I001', current_date, 84),
    ('000000000000101', 'I002', current_date, 200), ('000000000000101', 'I003', current_date, 6),
    ('000000000000102', 'I001', current_date, 36), ('000000000000102', 'I003', current_date, 30);

insert into targets (userid, brandid, targetmonth, targetcases, targetvalue) values
    ('SM01', 'BR01', date_trunc('month', current_date), 10, 110000), ('SM01', 'BR02', date_trunc('month', current_date), 4, 34000),
    ('SM02', 'BR01', date_trunc('month', current_date), 5, 56000), ('SM02', 'BR02', date_trunc('month', current_date), 4, 34000);

insert into auditlog (operation, pagename, executive, logdate, ipaddress, masterid, mastername, oldvalue, newvalue) values
    ('Update', 'Customer Master', 'ADMIN', current_date + time '10:15', '127.0.0.1', 'C001', 'Andheri Wine Shop', 'FL2/000', 'FL2/001'),
    ('Insert', 'Item Master', 'ADMIN', current_date + time '11:00', '127.0.0.1', 'I003', 'Silver Gin 750ml', '', 'Silver Gin 750ml');

insert into reportcontrolmaster (controlid, controlname) values
    ('501', 'Sales Analysis'), ('579', 'Market Performance'), ('586', 'Daily Sales Update');

-- the area level master of the areas above (as executeAreaLevelStoredProcedure refreshes it)
select prarealevelmaster();
