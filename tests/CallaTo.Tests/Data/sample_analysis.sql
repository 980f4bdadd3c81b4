-- The analysis reports' test data (AnalysisReportTests): the display name of a grouping, which the
-- reports of control ids 501, 502 and 504 put in place of the column name that the procedure gives.
set search_path = dbo, public;

insert into reportcontrolmaster (controlid, controlname) values ('ITEMTYPE', 'Item Type');
