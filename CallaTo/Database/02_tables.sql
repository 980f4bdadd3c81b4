-- 02: the tables that the programs read and write.

-- settings: id -> value; folders are Linux folders ending in '/'
create table settings (
    id varchar(100) primary key,
    name varchar(4000)
);

-- the CSS of the html and xls reports: one row per class named in setting WINSTYLESHEET
create table winstylesheet (
    cssname varchar(100) primary key,
    cssproperty varchar(2000) not null
);

-- users: type 1 and 2 get the criteria-engine trees; parentid is the user above (fnGetUserChildren)
create table usermaster (
    id varchar(15) primary key,
    name varchar(200) not null default '',
    type varchar(2) not null default '3',
    areaid varchar(15),
    emailid varchar(200) not null default '',
    branchid varchar(15) not null default '',
    parentid varchar(15)
);

-- report controls (control ids of reports and of report columns) and their display names
create table reportcontrolmaster (
    controlid varchar(50) primary key,
    controlname varchar(200) not null
);

-- the favourite reports of the web front end (FavouriteReport.xml and FavouriteReportUsers.xml of the
-- mailer folder hold the same) and the users who get them
create table favouritereport (
    id varchar(15) primary key,
    controlid numeric(18, 3) not null,
    userid varchar(15) not null,
    reporttitle varchar(500) not null,
    criteria text not null default '',
    format varchar(20) not null default '1',
    action int not null default 0,
    frequency int not null default 0,
    executedon timestamp,
    executeperuser varchar(2) not null default '0',
    iscompanydashboard varchar(5) not null default 'False',
    sendmailas varchar(2) not null default '2',
    dayfrequency varchar(10) not null default '',
    sendat varchar(10) not null default '',
    timefrequency varchar(10) not null default '',
    startendtime varchar(20) not null default '',
    criteriacontrolvalue text not null default ''
);

create table favouritereportusers (
    favouriteid varchar(15) not null,
    userid varchar(15) not null,
    isdashboard boolean not null default false,
    graphtype varchar(20) not null default '',
    ispreprocessed boolean not null default false,
    displayorder int not null default 0,
    primary key (favouriteid, userid)
);

-- the reports a user ran lately from the web front end
create table recentreport (
    id varchar(15) primary key,
    userid varchar(15) not null,
    controlid numeric(18, 3) not null,
    reporttitle varchar(500) not null default '',
    criteria text not null default '',
    format varchar(20) not null default '1',
    createdon timestamp not null default localtimestamp(0)
);

-- favourites posted for one run (read by position: see TestMailImport.processDataUsingPostTableXML)
create table postfavouritereportmaster (
    id serial primary key,
    cdate timestamp not null default localtimestamp(0),
    script text not null,
    format varchar(20) not null,
    executed boolean not null default false,
    executedon timestamp not null default '1900-01-01',
    outputfilename varchar(500) not null,
    mailto varchar(500) not null,
    copyfileto varchar(2000) not null default '',
    sendmailas varchar(2) not null default '2'
);

-- the chart data of the dashboard: per user and report, serial 0 = legend, 1.. = rows
create table dashboard (
    userid varchar(15) not null,
    favouriteid varchar(15),
    reportid int not null,
    serialno int not null,
    name varchar(500),
    value text,
    extra varchar(500)
);

-- the where clause of a report run, stored under an id that the procedure is given (@WhereId)
create table storedprocedurewhereclause (
    id varchar(50) not null,
    whereclause text
);

-- masters ---------------------------------------------------------------------------------------

-- the values of the groupings: AREA (the areas of areatree), CUSTOMERCLASS, LICENCETYPE, OCTROIZONE,
-- BRAND, ITEMTYPE, BRANCH, ...
create table subgroupmaster (
    id varchar(15) primary key,
    name varchar(200) not null,
    alias varchar(50) not null default '',
    groupid varchar(30) not null
);

-- the area tree: level 1 is the top (000000000000001), level 2 the zones; names in subgroupmaster
create table areatree (
    areaid varchar(15) primary key,
    parentid varchar(15),
    levelid int not null
);

-- each area with its level and zone, refreshed from the area tree by prAreaLevelMaster
create table arealevelmaster (
    areaid varchar(15) primary key,
    area varchar(200) not null,
    levelid int not null,
    zoneid varchar(15),
    zone varchar(200)
);

create table customermaster (
    id varchar(15) primary key,
    name varchar(200) not null,
    licenceno varchar(50) not null default '',
    address varchar(500) not null default '',
    active boolean not null default true
);

-- a customer's value of each grouping (groupid AREA, CUSTOMERCLASS, LICENCETYPE, OCTROIZONE)
create table customerdetails (
    customerid varchar(15) not null,
    groupid varchar(30) not null,
    subgroupid varchar(15) not null,
    primary key (customerid, groupid)
);

-- which user (salesman) serves which customer
create table customerdivisionsalesman (
    customerid varchar(15) not null,
    userid varchar(15) not null,
    divisionid varchar(15) not null default ''
);

create table itemmaster (
    id varchar(15) primary key,
    name varchar(200) not null,
    bottlepercase int not null default 12,
    active boolean not null default true
);

-- an item's value of each grouping (groupid BRAND, ITEMTYPE)
create table itemdetails (
    itemid varchar(15) not null,
    groupid varchar(30) not null,
    subgroupid varchar(15) not null,
    primary key (itemid, groupid)
);

-- distributors: erpcode is the code in their data files' names; userid the user who looks after them
create table distributormaster (
    id varchar(15) primary key,
    name varchar(200) not null,
    erpcode varchar(30) not null,
    userid varchar(15),
    areaid varchar(15),
    transfercode varchar(30) not null default ''
);

-- transactions (posted from the distributors' files) -------------------------------------------

create table sales (
    distributorid varchar(15) not null,
    vouchernumber varchar(30) not null,
    voucherdate timestamp not null,
    customerid varchar(15) not null,
    itemid varchar(15) not null,
    salequantity numeric(18, 4) not null default 0,
    freequantity numeric(18, 4) not null default 0,
    chalannumber varchar(30) not null default '',
    chalandate timestamp,
    vendorcode varchar(30) not null default '',          -- the distributor's code of the customer (supplier)
    productcode varchar(30) not null default '',         -- and of the item (FileAddToDB inserts them here by position)
    packing numeric(10, 2) not null default 0,
    prst numeric(18, 2) not null default 0,
    expirydate timestamp
);

-- purchases: customerid is the supplier
create table purchases (like sales including defaults);

-- adjustments (other transactions)
create table othertransaction (like sales including defaults);

-- the distributors' closing stock of an item on a day (the latest row on or before a date is the stock then)
create table stock (
    distributorid varchar(15) not null,
    itemid varchar(15) not null,
    stockdate date not null,
    quantity numeric(18, 4) not null default 0,
    primary key (distributorid, itemid, stockdate)
);

-- a user's monthly target of a brand, in cases and in value
create table targets (
    userid varchar(15) not null,
    brandid varchar(15) not null,
    targetmonth date not null,
    targetcases numeric(18, 2) not null default 0,
    targetvalue numeric(18, 2) not null default 0,
    primary key (userid, brandid, targetmonth)
);

-- the audit log of the web front end
create table auditlog (
    id serial primary key,
    operation varchar(50) not null,
    pagename varchar(100) not null,
    executive varchar(100) not null,
    logdate timestamp not null default localtimestamp(0),
    ipaddress varchar(50) not null default '',
    masterid varchar(50) not null default '',
    mastername varchar(200) not null default '',
    oldvalue varchar(2000) not null default '',
    newvalue varchar(2000) not null default '',
    operationvia varchar(50) not null default 'Web'
);
