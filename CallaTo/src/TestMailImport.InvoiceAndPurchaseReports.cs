/*
 * Runs two report queries: an invoice count and a purchase analysis. Each method reads a
 * space-delimited criteria string of labelled parts. It swaps date-range placeholders in the WHERE
 * text for quoted dates taken from fields the get helpers fill, stores that text with
 * InsertTimeStamp under a per-user timestamp id, then calls a stored procedure that gets the id
 * instead of the text. The resulting DataSet goes to excel, dsDashBoard (invoice only) or
 * DataGrid1, depending on ExcelDataset. Both methods use the shared SPConn and SPComm fields, set
 * rptTitle and rptName, and log and swallow exceptions from their main body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mail;
using System.Configuration;
using System.Data;
using System.Text.RegularExpressions;
using System.Data.SqlClient;
using System.Data.OleDb;

namespace CallaTo
{
    public partial class TestMailImport
    {
        //Invoice Count

        private void executeInvoiceCountStoredProcedure(string criteria, string ExcelDataset)
        {
            // Builds the invoice count report from criteria. The labels must come in this order: a
            // first label, COL:, WHERE:, SUBTOTAL:, ORDERBY:, SALESMAN:. For example, 'R:Cust
            // COL:Mon WHERE:x = 1 SUBTOTAL:Y ORDERBY:N SALESMAN:E1' gives row Cust, column Mon,
            // where 'x = 1', subtotal Y, order N and executive E1. If a label is missing, IndexOf
            // returns -1 and Remove throws; the generic catch logs this and no output is produced.
            DataSet DS;
            int start = 0;
            int Length = 0;
            int start1 = 0;
            int start2 = 0;

            string SalesRow = "";
            string SalesCol = "";
            string SalesData = "";
            string condition5 = "";
            string WhereId = "";
            string subTotal = "";
            string orderBy = "";
            string ExecutiveId = "";
            string Data2 = "";

            try
            {
                WriteToLog("executeInvoiceCountStoredProcedure", " BEGIN ");
                string pid = "";

                WriteToLog("executeInvoiceCountStoredProcedure", "Before While Condition");


                // The body clears criteria at its end, so it runs once for non-empty input. An
                // empty criteria skips it, and the procedure is then called with empty values and
                // an empty WhereId.
                while (criteria.Length > 0)
                {
                    WriteToLog("executeInvoiceCountStoredProcedure", "While Condition");

                    //Get Row Group
                    start = criteria.IndexOf(":") + 1;
                    // The row value runs from the first colon to the first space, so the string
                    // must start with a label and no leading space. For 'R:Cust COL:...', start is
                    // 2, the space is at 6 and Length is 4, giving 'Cust'.
                    Length = criteria.IndexOf(" ") - start;
                    SalesRow = criteria.Substring(start, Length).Trim();
                    // Dropping everything before COL: makes the next IndexOf calls find that
                    // label's colon and the space after its value, not the earlier ones.
                    criteria = criteria.Remove(0, criteria.IndexOf("COL:"));

                    //Get Column Group
                    start = criteria.IndexOf(":") + 1;
                    Length = criteria.IndexOf(" ") - start;
                    SalesCol = criteria.Substring(start, Length).Trim();
                    criteria = criteria.Remove(0, criteria.IndexOf("WHERE:"));

                    //Get Where Clause
                    start = criteria.IndexOf(":") + 1;
                    // The WHERE text ends at SUBTOTAL: rather than at a space, so it may contain
                    // spaces but not that label. 'WHERE:x = 1 SUBTOTAL:...' gives start 6 and the
                    // trimmed text 'x = 1'.
                    Length = criteria.IndexOf("SUBTOTAL:") - start;
                    condition5 = criteria.Substring(start, Length).Trim();

                    // A placeholder pair is replaced only when both tokens are present, and only
                    // their first occurrences. Each token becomes a double-quoted value followed
                    // by one space.
                    start1 = condition5.IndexOf("{fryr}", 0, condition5.Length);
                    start2 = condition5.IndexOf("{toyr}", 0, condition5.Length);

                    if ((start1 != -1) && (start2 != -1))
                    {
                        getCurrentYear();
                        condition5 = condition5.Remove(start1, 6);
                        condition5 = condition5.Insert(start1, "\"" + currentYearFromDate + "\" ");

                        // The to-token is searched again because the replacement at start1 changes
                        // the string length. Removing 6 characters and inserting a value of k
                        // characters plus two quotes and a space shifts later text by k - 3
                        // positions, so the earlier start2 would point to the wrong place.
                        start2 = condition5.IndexOf("{toyr}", 0, condition5.Length);
                        condition5 = condition5.Remove(start2, 6);
                        condition5 = condition5.Insert(start2, "\"" + currentYearToDate + "\" ");
                    }

                    // The same pattern repeats for month, previous year, previous month, last N
                    // days, week and previous week. Tokens with a p are 7 characters long, hence
                    // the Remove counts of 7.
                    start1 = 0;
                    start2 = 0;
                    start1 = condition5.IndexOf("{frmn}", 0, condition5.Length);
                    start2 = condition5.IndexOf("{tomn}", 0, condition5.Length);

                    if ((start1 != -1) && (start2 != -1))
                    {
                        getCurrentMonth();
                        condition5 = condition5.Remove(start1, 6);
                        condition5 = condition5.Insert(start1, "\"" + currentMonthFromDate + "\" ");

                        start2 = condition5.IndexOf("{tomn}", 0, condition5.Length);
                        condition5 = condition5.Remove(start2, 6);
                        condition5 = condition5.Insert(start2, "\"" + currentMonthToDate + "\" ");
                    }

                    start1 = 0;
                    start2 = 0;
                    start1 = condition5.IndexOf("{frpyr}", 0, condition5.Length);
                    start2 = condition5.IndexOf("{topyr}", 0, condition5.Length);

                    if ((start1 != -1) && (start2 != -1))
                    {
                        getPreviousYear();
                        condition5 = condition5.Remove(start1, 7);
                        condition5 = condition5.Insert(start1, "\"" + PreviousFromYear + "\" ");

                        start2 = condition5.IndexOf("{topyr}", 0, condition5.Length);
                        condition5 = condition5.Remove(start2, 7);
                        condition5 = condition5.Insert(start2, "\"" + PreviousToYear + "\" ");
                    }

                    start1 = 0;
                    start2 = 0;
                    start1 = condition5.IndexOf("{frpmn}", 0, condition5.Length);
                    start2 = condition5.IndexOf("{topmn}", 0, condition5.Length);

                    if ((start1 != -1) && (start2 != -1))
                    {
                        getPreviousMonth();
                        condition5 = condition5.Remove(start1, 7);
                        condition5 = condition5.Insert(start1, "\"" + PreviousFromMonth + "\" ");

                        start2 = condition5.IndexOf("{topmn}", 0, condition5.Length);
                        condition5 = condition5.Remove(start2, 7);
                        condition5 = condition5.Insert(start2, "\"" + PreviousToMonth + "\" ");
                    }

                    start1 = 0;
                    start2 = 0;

                    // Last N days uses '{frndt,N}' with '{tondt,0}'. Detection checks only the
                    // prefix '{tondt,0', but the removal below needs the full nine-character
                    // '{tondt,0}'.
                    start1 = condition5.IndexOf("{frndt,", 0, condition5.Length);
                    start2 = condition5.IndexOf("{tondt,0", 0, condition5.Length);
                    if ((start1 != -1) && (start2 != -1))
                    {
                        // Both searches start at the from-token, so the first comma and first
                        // closing brace after it bound N. For '{frndt,30}' at position s, the
                        // comma is at s+6, the brace at s+9, and NoOfDays is '30'.
                        int n_start1 = condition5.IndexOf(",", start1, condition5.Length - start1);
                        int n_start2 = condition5.IndexOf("}", start1, condition5.Length - start1);
                        string NoOfDays = condition5.Substring(n_start1 + 1, n_start2 - (n_start1 + 1));
                        // int.Parse throws on a non-numeric N, which ends the run through the
                        // generic catch.
                        getLastNDays(int.Parse(NoOfDays.Trim()));

                        // The length n_start2 - start1 + 1 covers the whole token including its
                        // brace, which is 10 characters for '{frndt,30}'.
                        condition5 = condition5.Remove(start1, (n_start2 - start1) + 1);
                        condition5 = condition5.Insert(start1, "\"" + FromNDays + "\" ");

                        start2 = condition5.IndexOf("{tondt,0}", 0, condition5.Length);
                        condition5 = condition5.Remove(start2, 9);
                        condition5 = condition5.Insert(start2, "\"" + ToNDays + "\" ");

                    }

                    start1 = 0;
                    start2 = 0;

                    start1 = condition5.IndexOf("{frwk}", 0, condition5.Length);
                    start2 = condition5.IndexOf("{towk}", 0, condition5.Length);

                    if ((start1 != -1) && (start2 != -1))
                    {
                        getCurrentWeek();
                        condition5 = condition5.Remove(start1, 6);
                        condition5 = condition5.Insert(start1, "\"" + CurrentWeekFrom + "\" ");

                        start2 = condition5.IndexOf("{towk}", 0, condition5.Length);
                        condition5 = condition5.Remove(start2, 6);
                        condition5 = condition5.Insert(start2, "\"" + CurrentWeekTo + "\" ");

                    }

                    start1 = 0;
                    start2 = 0;

                    start1 = condition5.IndexOf("{frpwk}", 0, condition5.Length);
                    start2 = condition5.IndexOf("{topwk}", 0, condition5.Length);

                    if ((start1 != -1) && (start2 != -1))
                    {
                        getPreviousWeek();
                        condition5 = condition5.Remove(start1, 7);
                        condition5 = condition5.Insert(start1, "\"" + PreviousWeekFrom + "\" ");

                        start2 = condition5.IndexOf("{topwk}", 0, condition5.Length);
                        condition5 = condition5.Remove(start2, 7);
                        condition5 = condition5.Insert(start2, "\"" + PreviousWeekTo + "\" ");


                    }


                    // When CriteEngine is set and isCriteria is non-empty, the text is cut before
                    // the first 'and' that follows the first '<=', and then isCriteria is
                    // appended. For example, 'a >= x and a <= y and b = 1' becomes 'a >= x and a
                    // <= y ' plus isCriteria. With no '<=', or no later 'and', isCriteria is
                    // appended to the whole text. Without CriteEngine, isCriteria is always
                    // appended, even when empty.
                    if (CriteEngine)
                    {
                        if (isCriteria != "")
                        {
                            int start3 = condition5.IndexOf("<=");
                            int temp2 = start3 < 0 ? -1 : condition5.IndexOf("and", start3);

                            if (temp2 >= 0)
                                condition5 = condition5.Substring(0, temp2);

                            condition5 += isCriteria;
                        }

                    }
                    else
                        condition5 += isCriteria;



                    // Parsing the text form of Now drops fractions of a second. The
                    // 'yyyyMMMddhhmmss' format gives a month abbreviation and a 12-hour clock. The
                    // same pid feeds both WhereId and rptName.
                    DateTime d1 = System.DateTime.Now;
                    d1 = DateTime.Parse(d1.ToString());

                    pid = d1.ToString("yyyyMMMddhhmmss");
                    WhereId = UserId + pid;
                    // The division filter starts with 'and' and has no leading space. The two
                    // Replace calls merge it with an 'and' that already ends the text, turning
                    // 'andand' or 'and and' into a single 'and'.
                    if (isDivision != "")
                    {
                        condition5 = condition5 + "and PItem.Itemid in (select ItemId from ItemDetails where ItemDetails.groupid=\"itemtype\" and itemdetails.subgroupid=(select subgroupmaster.id from subgroupmaster where groupid=\"itemtype\" and id=\"" + isDivision + "\"))";
                        condition5 = condition5.Replace("andand", "and");
                        condition5 = condition5.Replace("and and", "and");
                    }

                    // The stored procedure is given WhereId, not the WHERE text, so the text is
                    // saved under that id here, before the procedure runs.
                    InsertTimeStamp(connectionString, WhereId, condition5);

                    //Get Sub Total
                    criteria = criteria.Remove(0, criteria.IndexOf("SUBTOTAL:"));

                    start = criteria.IndexOf(":") + 1;
                    Length = criteria.IndexOf(" ") - start;
                    // SUBTOTAL and ORDERBY values each end at the first space after their label,
                    // so each needs a following space, which the next label provides.
                    subTotal = criteria.Substring(start, Length).Trim();

                    //Get ORDER BY
                    criteria = criteria.Remove(0, criteria.IndexOf("ORDERBY:"));

                    start = criteria.IndexOf(":") + 1;
                    Length = criteria.IndexOf(" ") - start;
                    orderBy = criteria.Substring(start, Length).Trim();

                    //Get Executive Id                    
                    criteria = criteria.Remove(0, criteria.IndexOf("SALESMAN:"));

                    start = criteria.IndexOf(":") + 1;
                    // SALESMAN takes everything after its colon to the end of the string,
                    // untrimmed. Data2 keeps that text with its 'SALESMAN:' label and is later
                    // passed to excel as the fourth argument.
                    ExecutiveId = criteria.Remove(0, start);

                    Data2 = criteria;
                    // Clearing criteria ends the loop after this single pass.
                    criteria = "";
                }

                // Several log entries in this method use the label executeSalesStoredProcedure, so
                // log searches for this report need both names.
                WriteToLog("executeSalesStoredProcedure", "After While Condition");


                colGrpTemp = SalesCol;
                DS = new DataSet();
                // SPConn and SPComm are shared fields, replaced on each call and closed and
                // disposed in the finally block. A CommandTimeout of 0 lets the command wait with
                // no time limit.
                SPConn = new System.Data.SqlClient.SqlConnection(SqlConnectionString);
                SPComm = new System.Data.SqlClient.SqlCommand("dbo.prInvoiceCount", SPConn);
                SPComm.CommandTimeout = 0;

                SPComm.CommandText = "dbo.prInvoiceCount";
                SPComm.CommandType = CommandType.StoredProcedure;

                WriteToLog("executeSalesStoredProcedure", "Before Setting Store Procedure Parameter");
                //Parameter for Store Procedure


                SPComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RowGroup", SqlDbType.Text, 2000, ParameterDirection.Input.ToString()));
                // This constructor's fourth argument is a source-column name, so the text 'Input'
                // is stored as SourceColumn. The direction stays at its default, Input.
                SPComm.Parameters["@RowGroup"].Value = SalesRow;

                SPComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ColGroup", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@ColGroup"].Value = SalesCol;

                SPComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@WhereId", SqlDbType.VarChar, 50, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@WhereId"].Value = WhereId;

                SPComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.VarChar, 15, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@UserId"].Value = UserId;

                // These three parameters are built without a size, so their sizes are inferred
                // from the values at execution.
                SPComm.Parameters.Add(new SqlParameter("@subTotal", SqlDbType.VarChar));
                SPComm.Parameters["@subTotal"].Value = subTotal;

                SPComm.Parameters.Add(new SqlParameter("@orderBy", SqlDbType.VarChar));
                SPComm.Parameters["@orderBy"].Value = orderBy;

                SPComm.Parameters.Add(new SqlParameter("@ExecutiveId", SqlDbType.VarChar));
                SPComm.Parameters["@ExecutiveId"].Value = ExecutiveId;

                WriteToLog("executeInvoiceCountStoredProcedure", "After Setting Store Procedure Parameter and Before Executing Store Procedure For User " + UserId);

                // The connection is opened before Fill. Because it is already open, Fill runs the
                // procedure and leaves it open for the finally block to close. The 'After
                // Executing' log entry is written before the procedure actually runs inside Fill.
                SPConn.Open();
                SPComm.CommandTimeout = 0;
                WriteToLog("executeSalesStoredProcedure", "After Executing Store Procedure For User " + UserId);

                SqlDataAdapter DA = new System.Data.SqlClient.SqlDataAdapter();
                DA.SelectCommand = SPComm;
                DA.SelectCommand.CommandTimeout = 0;
                // Results go into a table named InvoiceCount. The code below reads DS.Tables[0],
                // so the procedure must return at least one result set.
                DA.Fill(DS, "InvoiceCount");

                WriteToLog("After Filling DataSet For InvoiceCount For User ", UserId);

                // 'WISE:' is replaced before plain colons because replacing colons first would
                // leave the word 'WISE' in the title.
                rptTitle = rptTitle.Replace("WISE:", " ");
                rptTitle = rptTitle.Replace(":", " ");

                // rptName combines UserName, the report label and the same pid used in WhereId.
                rptName = UserName + "INVOICECOUNT" + pid;

                // The comparisons are case sensitive. 'Excel' writes the workbook, 'DASHBOARD'
                // hands the whole DataSet to dsDashBoard, and any other value puts the first table
                // in DataGrid1.
                if (ExcelDataset == "Excel")
                    excel(DS, rptName, "INVOICE COUNT", Data2, format);
                else if (ExcelDataset == "DASHBOARD")
                {
                    dsDashBoard = DS;
                }
                else
                    DataGrid1 = DS.Tables[0];

                WriteToLog("executeInvoiceCountStoredProcedure", "After Generating DatSet Or Excel For User " + UserId);

            }
            catch (SqlException oraExp)
            {
                // Errors are only logged, so a caller sees a failure only as output fields left as
                // they were.
                WriteToLog("executeSalesStoredProcedure", oraExp.Message);
            }
            catch (Exception exp)
            {
                WriteToLog("executeSalesStoredProcedure", exp.Message);
            }
            finally
            {
                SPConn.Close();
                SPComm.Dispose();
                WriteToLog("Sales Analysis", " END ");
            }
        }

        //Purchase Analysis

        private void executePurchaseStoredProcedure(string criteria, string ExcelDataset)
        {
            // Builds the purchase analysis report from labels in this order: a first label, COL:,
            // VALUEQTY:, WHERE: (ending at HAVING:), HAVING:, PURCHASEAS:, DATA:. For example,
            // 'R:Item COL:Mon VALUEQTY:Q WHERE:x = 1 HAVING:h PURCHASEAS:p DATA:all rows' gives
            // row Item, column Mon, value Q, where 'x = 1', having h, purchaseAs p and data clause
            // 'all rows'. After the query, the column names and cell values are also cleaned up.
            DataSet DS;
            int start = 0;
            int Length = 0;
            int start1 = 0;
            int start2 = 0;
            string PurchaseRow = "";
            string PurchaseCol = "";
            string condition = "";
            string Having = "";
            string purchaseAs = "";
            string WhereId = "";
            string DataClause = "";
            string strHeader = "";
            string Value = string.Empty;
            try
            {
                WriteToLog("executePurchaseStoredProcedure", " BEGIN ");
                string pid = "";

                WriteToLog("executePurchaseStoredProcedure", " Before While Condition ");
                while (criteria.Length > 0)
                {
                    //Get Row Group
                    start = criteria.IndexOf(":") + 1;
                    Length = criteria.IndexOf(" ") - start;
                    PurchaseRow = criteria.Substring(start, Length).Trim();
                    criteria = criteria.Remove(0, criteria.IndexOf("COL:"));

                    //Get Column Group
                    start = criteria.IndexOf(":") + 1;
                    Length = criteria.IndexOf(" ") - start;
                    PurchaseCol = criteria.Substring(start, Length).Trim();
                    criteria = criteria.Remove(0, criteria.IndexOf("VALUEQTY:"));

                    //Get Value
                    start = criteria.IndexOf(":") + 1;
                    Length = criteria.IndexOf(" ") - start;
                    // VALUEQTY, like ROW and COL, is one token that ends at the next space.
                    Value = criteria.Substring(start, Length).Trim();
                    criteria = criteria.Remove(0, criteria.IndexOf("WHERE:"));


                    //Get Where Clause
                    start = criteria.IndexOf(":") + 1;
                    // The WHERE text ends at HAVING:, so that label must follow it and must not
                    // appear inside it.
                    Length = criteria.IndexOf("HAVING:") - start;
                    condition = criteria.Substring(start, Length).Trim();

                    start1 = condition.IndexOf("{fryr}", 0, condition.Length);
                    start2 = condition.IndexOf("{toyr}", 0, condition.Length);

                    if ((start1 != -1) && (start2 != -1))
                    {
                        getCurrentYear();
                        condition = condition.Remove(start1, 6);
                        // Unlike the invoice method, each inserted date here gets a leading space
                        // as well as a trailing one.
                        condition = condition.Insert(start1, " \"" + currentYearFromDate + "\" ");

                        start2 = condition.IndexOf("{toyr}", 0, condition.Length);
                        condition = condition.Remove(start2, 6);
                        condition = condition.Insert(start2, " \"" + currentYearToDate + "\" ");
                        // strHeader is overwritten by every range that matches, so when several
                        // pairs are present the last one checked wins. Week and previous week come
                        // after year and month, and the last-N-days range never sets it.
                        strHeader = " For " + currentYearFromDate + " To " + currentYearToDate;
                    }

                    start1 = 0;
                    start2 = 0;
                    start1 = condition.IndexOf("{frmn}", 0, condition.Length);
                    start2 = condition.IndexOf("{tomn}", 0, condition.Length);

                    if ((start1 != -1) && (start2 != -1))
                    {
                        getCurrentMonth();
                        condition = condition.Remove(start1, 6);
                        condition = condition.Insert(start1, " \"" + currentMonthFromDate + "\" ");

                        start2 = condition.IndexOf("{tomn}", 0, condition.Length);
                        condition = condition.Remove(start2, 6);
                        condition = condition.Insert(start2, " \"" + currentMonthToDate + "\" ");
                        strHeader = " For " + currentMonthFromDate + " To " + currentMonthToDate;
                    }

                    start1 = 0;
                    start2 = 0;
                    start1 = condition.IndexOf("{frpyr}", 0, condition.Length);
                    start2 = condition.IndexOf("{topyr}", 0, condition.Length);

                    if ((start1 != -1) && (start2 != -1))
                    {
                        getPreviousYear();
                        condition = condition.Remove(start1, 7);
                        condition = condition.Insert(start1, " \"" + PreviousFromYear + "\" ");


                        start2 = condition.IndexOf("{topyr}", 0, condition.Length);
                        condition = condition.Remove(start2, 7);
                        condition = condition.Insert(start2, " \"" + PreviousToYear + "\" ");
                        strHeader = " For " + PreviousFromYear + " To " + PreviousToYear;
                    }

                    start1 = 0;
                    start2 = 0;
                    start1 = condition.IndexOf("{frpmn}", 0, condition.Length);
                    start2 = condition.IndexOf("{topmn}", 0, condition.Length);

                    if ((start1 != -1) && (start2 != -1))
                    {
                        getPreviousMonth();
                        condition = condition.Remove(start1, 7);
                        condition = condition.Insert(start1, " \"" + PreviousFromMonth + "\" ");

                        start2 = condition.IndexOf("{topmn}", 0, condition.Length);
                        condition = condition.Remove(start2, 7);
                        condition = condition.Insert(start2, " \"" + PreviousToMonth + "\" ");
                        strHeader = " For " + PreviousFromMonth + " To " + PreviousToMonth;
                    }

                    start1 = 0;
                    start2 = 0;

                    start1 = condition.IndexOf("{frndt,", 0, condition.Length);
                    start2 = condition.IndexOf("{tondt,0", 0, condition.Length);
                    if ((start1 != -1) && (start2 != -1))
                    {
                        int n_start1 = condition.IndexOf(",", start1, condition.Length - start1);
                        int n_start2 = condition.IndexOf("}", start1, condition.Length - start1);
                        string NoOfDays = condition.Substring(n_start1 + 1, n_start2 - (n_start1 + 1));
                        getLastNDays(int.Parse(NoOfDays.Trim()));

                        condition = condition.Remove(start1, (n_start2 - start1) + 1);
                        condition = condition.Insert(start1, " \"" + FromNDays + "\" ");


                        start2 = condition.IndexOf("{tondt,0}", 0, condition.Length);
                        condition = condition.Remove(start2, 9);
                        condition = condition.Insert(start2, " \"" + ToNDays + "\" ");

                    }

                    start1 = 0;
                    start2 = 0;

                    start1 = condition.IndexOf("{frwk}", 0, condition.Length);
                    start2 = condition.IndexOf("{towk}", 0, condition.Length);

                    if ((start1 != -1) && (start2 != -1))
                    {
                        getCurrentWeek();
                        condition = condition.Remove(start1, 6);
                        condition = condition.Insert(start1, " \"" + CurrentWeekFrom + "\" ");

                        start2 = condition.IndexOf("{towk}", 0, condition.Length);
                        condition = condition.Remove(start2, 6);
                        condition = condition.Insert(start2, " \"" + CurrentWeekTo + "\" ");
                        strHeader = " For " + CurrentWeekFrom + " To " + CurrentWeekTo;

                    }

                    start1 = 0;
                    start2 = 0;

                    start1 = condition.IndexOf("{frpwk}", 0, condition.Length);
                    start2 = condition.IndexOf("{topwk}", 0, condition.Length);

                    if ((start1 != -1) && (start2 != -1))
                    {
                        getPreviousWeek();
                        condition = condition.Remove(start1, 7);
                        condition = condition.Insert(start1, " \"" + PreviousWeekFrom + "\" ");

                        start2 = condition.IndexOf("{topwk}", 0, condition.Length);
                        condition = condition.Remove(start2, 7);
                        condition = condition.Insert(start2, " \"" + PreviousWeekTo + "\" ");
                        strHeader = " For " + PreviousWeekFrom + " To " + PreviousWeekTo;

                    }


                    // Unlike the invoice method, no CriteEngine, isCriteria or division filter is
                    // applied; the WHERE text goes to InsertTimeStamp as replaced.
                    DateTime d1 = System.DateTime.Now;
                    d1 = DateTime.Parse(d1.ToString());

                    pid = d1.ToString("yyyyMMMddhhmmss");
                    WhereId = UserId + pid;

                    InsertTimeStamp(connectionString, WhereId, condition);

                    //Get Having Clause
                    criteria = criteria.Remove(0, criteria.IndexOf("HAVING:"));
                    start = criteria.IndexOf(":") + 1;
                    Length = criteria.IndexOf(" ") - start;
                    // HAVING and PURCHASEAS values end at the first space, so neither may contain
                    // spaces.
                    Having = criteria.Substring(start, Length).Trim();


                    criteria = criteria.Remove(0, criteria.IndexOf("PURCHASEAS:"));

                    start = criteria.IndexOf(":") + 1;
                    Length = criteria.IndexOf(" ") - start;
                    purchaseAs = criteria.Substring(start, Length).Trim();



                    // DATA: takes the rest of the string after its colon, untrimmed, and it
                    // becomes @DataClause.
                    criteria = criteria.Remove(0, criteria.IndexOf("DATA:"));
                    start = criteria.IndexOf(":") + 1;
                    criteria = criteria.Remove(0, start);


                    DataClause = criteria;
                    criteria = "";


                }
                WriteToLog("executePurchaseStoredProcedure", " After While Condition ");
                DS = new DataSet();
                SPConn = new System.Data.SqlClient.SqlConnection(SqlConnectionString);
                SPComm = new System.Data.SqlClient.SqlCommand("dbo.prPurchaseAnalysis", SPConn);
                SPComm.CommandTimeout = 0;
                SPComm.CommandText = "dbo.prPurchaseAnalysis";
                SPComm.CommandType = CommandType.StoredProcedure;

                WriteToLog("executePurchaseStoredProcedure", " Before Setting Store Procedure Parameter");
                SPComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RowGroup", SqlDbType.Text, 2000, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@RowGroup"].Value = PurchaseRow;

                SPComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ColGroup", System.Data.SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@ColGroup"].Value = PurchaseCol;

                SPComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@WhereId", System.Data.SqlDbType.VarChar, 50, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@WhereId"].Value = WhereId;

                SPComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.VarChar, 15, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@UserId"].Value = UserId;

                // @QtyRateUnit is declared one character long and carries the VALUEQTY token.
                SPComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@QtyRateUnit", System.Data.SqlDbType.VarChar, 1, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@QtyRateUnit"].Value = Value;

                SPComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@HavingClause", System.Data.SqlDbType.VarChar, 100, ParameterDirection.Input.ToString()));
                // @HavingClause and @PurchaseAs are declared at 100 characters and @DataClause at
                // 50, set explicitly here.
                SPComm.Parameters["@HavingClause"].Value = Having;

                SPComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@PurchaseAs", System.Data.SqlDbType.VarChar, 100, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@PurchaseAs"].Value = purchaseAs;

                SPComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@DataClause", System.Data.SqlDbType.VarChar, 50, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@DataClause"].Value = DataClause;

                WriteToLog("executePurchaseStoredProcedure", " After Setting Store Procedure Parameter, Before Executing Store Procedure For User " + UserId);
                // The connection must be open before Fill and must stay open after it, because the
                // column loop below runs ExecuteScalar on the same SPConn. Fill leaves an already
                // open connection open.
                SPConn.Open();
                WriteToLog("executePurchaseStoredProcedure", "After Executing Store Procedure For User " + UserId);

                SqlDataAdapter DA = new System.Data.SqlClient.SqlDataAdapter(SPComm);
                DA.SelectCommand = SPComm;
                DA.SelectCommand.CommandTimeout = 0;
                DA.Fill(DS, "PurchaseAnalysis");

                WriteToLog("After Filling DataSet For PurchaseAnalysis For User ", UserId);

                int noOfColumns = 0;
                int noOfRows = 0;
                // Column clean-up runs only when a result table exists. Otherwise noOfRows stays
                // 0, and the row loop below does nothing.
                if (DS.Tables.Count > 0)
                {
                    noOfColumns = DS.Tables[0].Columns.Count;
                    noOfRows = DS.Tables[0].Rows.Count;
                    string strColName = "";
                    for (int i = 0; i < noOfColumns; i++)
                    {
                        // strColName holds the name as the procedure returned it. The lookup may
                        // rename the column, but each later branch that matches starts from
                        // strColName and overwrites that rename. Renaming to a name already in the
                        // table throws, and the generic catch logs it.
                        strColName = DS.Tables[0].Columns[i].ColumnName.ToString();
                        int start4 = 0;
                        int start5 = 0;
                        // Looks up each column with a parameterized query against
                        // Reportcontrolmaster. ExecuteScalar returns null when no row matches,
                        // which leaves the name unchanged.
                        SqlCommand cmd = new SqlCommand("select controlname from Reportcontrolmaster where controlid=@controlid", SPConn);
                        cmd.Parameters.AddWithValue("@controlid", strColName);
                        string Reportcontrolmaster = (string)cmd.ExecuteScalar();
                        if (Reportcontrolmaster != null)
                            DS.Tables[0].Columns[i].ColumnName = Reportcontrolmaster;


                        // A leading '{...}' segment, bounded by the first '{' and the first '}',
                        // is removed, so '{12}Amount' becomes 'Amount'.
                        if (strColName.StartsWith("{"))
                        {
                            string value = "";
                            start5 = strColName.IndexOf("}");
                            start4 = strColName.IndexOf("{");
                            value = strColName.Substring(start4, start5 + 1 - start4);
                            strColName = strColName.Replace(value, "");
                            DS.Tables[0].Columns[i].ColumnName = strColName;
                        }
                        if (strColName.IndexOf(":{") > 0 && strColName.LastIndexOf(":") == 0)
                        {
                            start5 = strColName.IndexOf(":");
                            string value = strColName.Substring(start5 + 1);
                            strColName = value;
                            value = strColName.Replace(strColName.Substring(strColName.IndexOf(":{") + 1, 4), "");
                            strColName = value;
                            DS.Tables[0].Columns[i].ColumnName = value;
                        }
                        else if (strColName.IndexOf(":{") >= 0)
                        {
                            // Each ':{...}' segment, bounded by the first ':{' and the first '}',
                            // becomes '-', and a resulting leading '-' is dropped. So
                            // 'Sales:{2}Qty' becomes 'Sales-Qty' and ':{2}Qty' becomes 'Qty'.
                            string value = "";
                            while ((strColName.IndexOf(":{") >= 0))
                            {

                                start5 = strColName.IndexOf("}");
                                start4 = strColName.IndexOf(":{");

                                value = strColName.Substring(start4, start5 + 1 - start4);
                                // Replace swaps every copy of that segment at once, so repeated
                                // identical segments go in one pass.
                                strColName = strColName.Replace(value, "-");
                                if (strColName.IndexOf("-") == 0)
                                {
                                    start5 = strColName.IndexOf("-");
                                    value = strColName.Substring(start5 + 1);
                                    strColName = value;
                                }
                            }
                            // Any colons left after the segments are removed outright; Replace
                            // drops all of them in the first pass.
                            while (strColName.IndexOf(":") >= 0)
                            {
                                value = strColName.Substring(strColName.IndexOf(":"), 1);
                                value = strColName.Replace(value, "");
                                strColName = value;
                            }
                            DS.Tables[0].Columns[i].ColumnName = strColName;
                        }
                        else if (strColName.IndexOf(":") >= 0)
                        {

                            // Plain colons each become '-', and one leading '-' is then dropped.
                            // So 'Zone:Qty' becomes 'Zone-Qty' and ':Qty' becomes 'Qty'.
                            string value = "";
                            while ((strColName.IndexOf(":") >= 0))
                            {

                                value = strColName.Substring(strColName.IndexOf(":"), 1);
                                value = strColName.Replace(value, "-");
                                strColName = value;


                            }
                            if (strColName.IndexOf("-") == 0)
                            {
                                start5 = strColName.IndexOf("-");
                                value = strColName.Substring(start5 + 1);

                                strColName = value;

                            }
                            DS.Tables[0].Columns[i].ColumnName = value;



                        }
                    }
                }
                for (int i = 0; i < noOfRows; i++)
                {


                    for (int j = 0; j < noOfColumns; j++)
                    {

                        // Every cell is tested through ToString, so numbers and DBNull are checked
                        // as text. DBNull gives an empty string and is left alone.
                        string value = DS.Tables[0].Rows[i].ItemArray.GetValue(j).ToString();
                        // Cells whose text contains '{' keep only what follows the first '}', so
                        // '{5}Widget' becomes 'Widget'.
                        if (value.IndexOf("{") >= 0)
                        {
                            int start7 = 0;
                            int val = value.IndexOf("}");
                            start7 = val + 1;
                            string value1 = value.Substring(start7);
                            value = value1;
                            DS.Tables[0].Rows[i][j] = value;
                        }
                    }
                }
                // AcceptChanges marks the edited rows as unchanged, so the table carries no
                // pending edits onward.
                if (DS.Tables.Count > 0)
                    DS.Tables[0].AcceptChanges();

                // Here 'WISE:' and colons are removed rather than turned into spaces, and the
                // range header is appended. strHeader is empty when no range pair that sets it
                // matched.
                rptTitle = rptTitle.Replace("WISE:", "");
                rptTitle = rptTitle.Replace(":", "");
                rptTitle = rptTitle + strHeader;

                rptName = UserName + "PURCHASEANALYSIS" + pid;

                // Excel output takes rptTitle, with its range header, as the fourth argument.
                // Values other than 'Excel' and 'DASHBOARD' put the first table in DataGrid1.
                if (ExcelDataset == "Excel")
                    excel(DS, rptName, "PURCHASE ANALYSIS", rptTitle, format);
                else if (ExcelDataset == "DASHBOARD")
                {
                }
                else
                    DataGrid1 = DS.Tables[0];

                WriteToLog("executePurchaseStoredProcedure", "After Generating DatSet Or Excel For User " + UserId);
            }
            catch (SqlException oraExp)
            {
                // SQL and other errors are logged and swallowed, and the finally block still
                // closes the shared connection and disposes the command.
                WriteToLog("executePurhaseAnalysisStoredProcedure", oraExp.Message);
            }
            catch (Exception exp)
            {
                WriteToLog("executePurhaseAnalysisStoredProcedure", exp.Message);
            }
            finally
            {
                SPConn.Close();
                SPComm.Dispose();
                WriteToLog("executePurchaseStoredProcedure", "END ");
            }

        }
    }
}
