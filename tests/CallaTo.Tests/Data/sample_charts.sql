-- Data of the chart tests (ChartTests): a report column named by its control id, shown under its control name
set search_path = dbo, public;

insert into reportcontrolmaster (controlid, controlname) values ('CUSTNAME', 'Customer Name');
