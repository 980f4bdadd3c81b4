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

create table usermaster (
    id varchar(15) primary key,
    name varchar(200) not null default '',
    type varchar(2) not null default '3',
    areaid varchar(15),
    emailid varchar(200) not null default '',
    branchid varchar(15) not null default ''
);

-- report controls (control ids of reports and of report columns) and their display names
create table reportcontrolmaster (
    controlid varchar(50) primary key,
    controlname varchar(200) not null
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
