/*
 * Builds the two stock reports, stock analysis and stock and sales. Each method reads a criteria
 * string of keyed segments (RGP:, COL:, WHERE:, FRDT: and, for stock and sales, further keys) and
 * swaps date placeholders for period bounds. The get... helpers fill shared fields with those
 * bounds, so each helper must run before its fields are read. The where text goes to
 * InsertTimeStamp under a key of UserId plus a timestamp, and the same key is passed as @WhereId
 * to the stored procedure. The first result table then goes to excel for "Excel" or "DASHBOARD",
 * or into DataGrid1 otherwise.
 */
namespace CallaTo
{
    using Ionic.Zip;
    using System;
    using System.Configuration;
    using System.Data;
    using System.Data.SqlClient;
    using System.Diagnostics;
    using System.DirectoryServices;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.Linq;

    /// <summary>
    /// Summary description for TestMailImport.
    /// </summary>
    public partial class TestMailImport
    {
        #region StockAnalysis

        /// <summary>
        /// This Section contains all the methods to execute Stock Analysis Stored Procedure and to Generate an Excel or a DataSet or a DataGrid
        /// </summary>
        /// <param name="criteria">Criteria Set is a String with Rpt Column Grouping in RGP:{rowname},COL:{colname},WHERE:{where conditions},FRDT:{from date},TODT:{to date}</param>
        /// <param name="ExcelDataset">Decides Type Of Output, "Excel" to Generate Excel, "DataGrid" or "" to Fill a DataGrid</param>
        private void executeStockAnalysisStoredProcedure(string criteria, string ExcelDataset)
        {
            // Placeholders a criteria string can carry for this report: {fryr}/{toyr} for the
            // current year and {frmn}/{tomn} for the current month. The loop body runs once for
            // any non-empty criteria, because criteria is cleared at its end. An empty criteria
            // skips the loop, so every procedure parameter except @UserId stays an empty string.
            WriteToLog("executeStockAnalysisStoredProcedure", "Begin");
            int tIndex = 0;
            int tWordCnt = 0;
            int tFindfr = 0;
            int tFindtd = 0;
            string RowColText = "";
            string ColGrpString = "";
            string WhereId = "";
            string frmDate = "";
            string dateTimeNow = "";
            DataSet SPDataSet = new DataSet();
            

            try
            {
                // tempCriteria keeps the text from WHERE: onward, so placeholders can be replaced
                // there while criteria is cut down to the date part.
                string tempCriteria = criteria;
                WriteToLog("executeStockAnalysisStoredProcedure", "Before While Condition");
                while (criteria.Length > 0)
                {                  //get the Category/Row Field Name
                    
                    // Row group is the text between the first colon and the first space, so the
                    // first key must be RGP: and its value can't contain a space. For example,
                    // "RGP:Brand COL:Size ..." gives "Brand".
                    tIndex = criteria.IndexOf(":") + 1;
                    tWordCnt = criteria.IndexOf(" ") - tIndex;
                    RowColText = criteria.Substring(tIndex, tWordCnt).Trim();

                    //get the Column Field Name
                    criteria = criteria.Remove(0, criteria.IndexOf("COL:"));
                    // Same rule for COL:, applied after everything before COL: is cut off. The
                    // value runs from the colon to the next space.
                    tIndex = criteria.IndexOf(":") + 1;
                    tWordCnt = criteria.IndexOf(" ") - tIndex;
                    ColGrpString = criteria.Substring(tIndex, tWordCnt).Trim();

                    //get the Where Condition Field Name
                    tempCriteria = criteria.Remove(0, criteria.IndexOf("WHERE:") + 6);

                    // Remove with IndexOf returning -1 throws ArgumentOutOfRangeException, so a
                    // missing FRDT: (or COL:/WHERE:) key ends in the general catch without any
                    // output.
                    criteria = criteria.Remove(0, criteria.IndexOf("FRDT:"));
                
                    //get the From Date
                    tIndex = criteria.IndexOf("\"");
                    // A quoted date such as FRDT:"D" is read from after :" to the end minus one
                    // character, which drops the closing quote. An unquoted date is read from
                    // after the colon to the end.
                    if(tIndex>0)
                {
                        tIndex = criteria.IndexOf(":\"") + 2;
                        frmDate = criteria.Substring(tIndex, criteria.Length - (tIndex + 1)).Trim();
                    }
                    else
                    {
                        tIndex = criteria.IndexOf(":");
                        frmDate = criteria.Substring(tIndex + 1, criteria.Length - (tIndex + 1)).Trim();
                    }

                    // Both placeholders of a pair must be present. A lone {fryr} or {toyr} is left
                    // untouched in the where text.
                    tFindfr = tempCriteria.IndexOf("{fryr}", 0, tempCriteria.Length);
                    tFindtd = tempCriteria.IndexOf("{toyr}", 0, tempCriteria.Length);

                    if (tFindfr != -1 && tFindtd != -1)
                    {
                        // getCurrentYear sets currentYearFromDate and currentYearToDate, which are
                        // read just below.
                        getCurrentYear();
                        tempCriteria = tempCriteria.Remove(tFindfr, 6);
                        tempCriteria = tempCriteria.Insert(tFindfr, " \"" + currentYearFromDate + "\" ");

                        // {toyr} is searched again because inserting the quoted year start changes
                        // the string's length, so the index found before the insert would point at
                        // the wrong place.
                        tFindtd = tempCriteria.IndexOf("{toyr}", 0, tempCriteria.Length);
                        tempCriteria = tempCriteria.Remove(tFindtd, 6);
                        tempCriteria = tempCriteria.Insert(tFindtd, " \"" + currentYearToDate + "\" ");
                        // The resolved year start replaces whatever FRDT: held, so @frdt follows
                        // the placeholder period rather than the typed date.
                        frmDate = currentYearFromDate;
                    }
                else
                    {
                        // The month pair is checked only when the year pair was not found both
                        // times. The same find, replace and re-find steps apply.
                        tFindfr = 0;
                        tFindtd = 0;
                        tFindfr = tempCriteria.IndexOf("{frmn}", 0, tempCriteria.Length);
                        tFindtd = tempCriteria.IndexOf("{tomn}", 0, tempCriteria.Length);

                        if (tFindfr != -1 && tFindtd != -1)
                        {
                            getCurrentMonth();
                            tempCriteria = tempCriteria.Remove(tFindfr, 6);
                            tempCriteria = tempCriteria.Insert(tFindfr, " \"" + currentMonthFromDate + "\" ");

                            tFindtd = tempCriteria.IndexOf("{tomn}", 0, tempCriteria.Length);
                            tempCriteria = tempCriteria.Remove(tFindtd, 6);
                            tempCriteria = tempCriteria.Insert(tFindtd, " \"" + currentMonthToDate + "\" ");
                            frmDate = currentMonthFromDate;
                        }
                    }
                    // Clearing criteria ends the loop after a single pass.
                    criteria = "";

                    DateTime dtm = System.DateTime.Now;
                    // Formatting to text and parsing back drops fractions of a second. The format
                    // string below omits them anyway.
                    dtm = DateTime.Parse(dtm.ToString());
                    // MMM gives the culture's abbreviated month name, so the stamp mixes letters
                    // and digits. It is used both in the WhereId key and in the report name.
                    dateTimeNow = dtm.ToString("yyyyMMMddhhmmss");
                    // The key is unique per user only to the second. @WhereId below carries this
                    // same value to the procedure.
                    WhereId = UserId + dateTimeNow;

                    //remove the Are Column and insert Time stamp
                    tempCriteria = tempCriteria.Substring(0, tempCriteria.IndexOf("FRDT:"));
                    // Only the where text before FRDT: is passed on, with its placeholders already
                    // replaced by quoted dates. If FRDT: is missing here, Substring throws and the
                    // general catch logs it.
                    InsertTimeStamp(connectionString, WhereId, tempCriteria);
                }
                

                WriteToLog("executeStockAnalysisStoredProcedure", "After While Condition");
                SPDataSet = new DataSet();
                SPConn = new SqlConnection(SqlConnectionString);
                SPComm = new SqlCommand("dbo.prStockAnalysis", SPConn);
                // A CommandTimeout of zero means no time limit. Long report queries are not cut
                // off by the client.
                SPComm.CommandTimeout = 0;
                SPComm.CommandText = "dbo.prStockAnalysis";
                SPComm.CommandType = CommandType.StoredProcedure;
                WriteToLog("executeStockAnalysisStoredProcedure", "Before Setting Store Procedure Paramter");

                // The fourth constructor argument fills SourceColumn, which is only used when an
                // adapter writes back. The parameter direction keeps its default of Input.
                SPComm.Parameters.Add(new SqlParameter("@RowGroup", SqlDbType.Text, 2000, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@RowGroup"].Value = RowColText;

                SPComm.Parameters.Add(new SqlParameter("@ColGroup", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@ColGroup"].Value = ColGrpString;

                SPComm.Parameters.Add(new SqlParameter("@WhereId", SqlDbType.VarChar, 50, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@WhereId"].Value = WhereId;

                SPComm.Parameters.Add(new SqlParameter("@frdt", SqlDbType.VarChar, 50, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@frdt"].Value = frmDate;



                SPComm.Parameters.Add(new SqlParameter("@UserId", SqlDbType.VarChar, 15, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@UserId"].Value = UserId;

                WriteToLog("executeStockAnalysisStoredProcedure", "After Setting Store Procedure Paramter, Before Executing Store Procedure For User "+UserId);
                // Open only connects. The procedure actually runs inside Fill below, which leaves
                // an already open connection open.
                SPConn.Open();
                WriteToLog("executeStockAnalysisStoredProcedure", "After Executing Store Procedure For User " + UserId);

                SqlDataAdapter da = new SqlDataAdapter(SPComm);

                da.SelectCommand = SPComm;
                da.SelectCommand.CommandTimeout = 0;
                // The procedure's first result set becomes the table named StockAnalysis, which is
                // Tables[0] in a dataset that starts out empty.
                da.Fill(SPDataSet, "StockAnalysis");
                WriteToLog("After Filling Dataset For Stock Analysis For User ", UserId);

                // Removes the "WISE:" marker and then any colons from the title. For example,
                // "BRAND WISE:SALES" becomes "BRAND SALES".
                rptTitle = rptTitle.Replace("WISE:", "");
                rptTitle = rptTitle.Replace(":", "");
                rptName = UserName + "STOCKANALYSIS" + dateTimeNow;
                
                // "Excel" uses the shared format field and a user- and time-stamped name.
                // "DASHBOARD" uses a fixed per-user name and format "1". Any other value hands the
                // table to DataGrid1, which throws into the general catch if the procedure
                // returned no result set.
                if (ExcelDataset == "Excel")
                excel(SPDataSet, rptName, "STOCK ANALYSIS", rptTitle,format);
                else if (ExcelDataset == "DASHBOARD")
                {
                    rptName = "DASHBOARD_" + UserId;
                    excel(SPDataSet, "DASHBOARD_" + UserId, "STOCK ANALYSIS", rptTitle, "1");
                }
                else
                    DataGrid1 = SPDataSet.Tables[0];
                WriteToLog("executeStockAnalysisStoredProcedure", "After Filling Dataset For User " + UserId);
                
                
            }
            catch (SqlException SQLException)
            {
                // SQL errors are logged with message, stack trace and then each inner exception in
                // turn. They are not rethrown, so the caller gets no output and no error.
                WriteToLog("executeStockAnalysisStoredProcedure", "SQL EXCEPTION --- MESSAGE " + SQLException.Message);
                WriteToLog("executeStockAnalysisStoredProcedure", "SQL EXCEPTION --- STACK TRACE " + SQLException.StackTrace);
                WriteToLog("executeStockAnalysisStoredProcedure", "INNER EXCEPTION --- ");
                // Walks the InnerException chain until it reaches null, logging each level's full
                // text.
                Exception InnerEx = SQLException;
                while (InnerEx.InnerException != null)
                {
                    WriteToLog("executeStockAnalysisStoredProcedure", InnerEx.InnerException.ToString());
                    InnerEx = InnerEx.InnerException;
                }
            }
            catch (Exception Exception)
            {
                // Non-SQL failures, such as a malformed criteria string, are logged by message
                // only.
                WriteToLog("executeStockAnalysisStoredProcedure", "GENERAL EXCEPTION --- Message "+Exception.Message);
            }
            finally
            {
                // Cleanup runs on every path, including the parse errors above. It acts on the
                // shared SPConn and SPComm fields.
                SPConn.Close();
                SPComm.Dispose();
                WriteToLog("executeStockAnalysisStoredProcedure", " END ");
            }
        }
        #endregion StockAnalysis

        #region StockAndSales
        /// <summary>
        /// This Section contains all the methods to execute Stock and Sales Stored Procedure and to Generate an Excel or a DataSet or a DataGrid
        /// </summary>
        /// <param name="criteria">Criteria Set is a String with Rpt Column Grouping in RGP:{rowname},COL:{colname},WHERE:{where conditions},FRDT:{from date},TODT:{to date}</param>
        /// <param name="ExcelDataset">Decides Type Of Output, "Excel" to Generate Excel, "DataGrid" or "" to Fill a DataGrid</param>
        private void executeStockAndSalesStoredProcedure(string criteria, string ExcelDataset)
        {
            // Same flow as the stock analysis report, with more keys parsed and more parameters
            // passed. After the procedure returns, column names and cell values are rewritten. The
            // keys must appear in this order: RGP, COL, WHERE, FRDT, TODT, ROWCOL, INVTP, LOGINID,
            // VALUEQTY, INCLUDEVALUE, INCLUDEVALIDATION, INCLUDEPROMOTION, PURCHASEAS,
            // VISIBLECOLUMNS.
            WriteToLog("executeStockAndSalesStoredProcedure", "Begin ");
            int tIndex = 0;
            int tWordCnt = 0;
            int tFindfr = 0;
            int tFindtd = 0;
            string RowColText = "";
            string ColGrpString = "";
            string WhereCriteria = "";
            string WhereId = "";
            string frmDate = "";
            string toDate = "";
            string rowCol = "";
            string InvType = "";
            string LoginId = "";
            string VqRate = "";
            string IncludeValue = "";
            string IncludeValidation = "";
            string IncludePromotions = "";
            string PurchaseAs = "";
            string VisibleColumns = "";
            string dateTimeNow = "";
            
            // Hdr holds the " For X To Y" suffix for the title. It is set by whichever date
            // placeholder pair matches last.
            string Hdr = "";
            DataSet SPDataSet = new DataSet();
            
            try
            {
                WriteToLog("executeStockAndSalesStoredProcedure", "Before While Condition ");
                while (criteria.Length > 0)
                {                //get the Category/Row Field Name
                    // As in the stock analysis report, RGP: must come first and its value ends at
                    // the first space.
                    tIndex = criteria.IndexOf(":") + 1;
                    tWordCnt = criteria.IndexOf(" ") - tIndex;
                    RowColText = criteria.Substring(tIndex, tWordCnt).Trim();

                    //get the Column Field Name
                    criteria = criteria.Remove(0, criteria.IndexOf("COL:"));
                    tIndex = criteria.IndexOf(":") + 1;
                    tWordCnt = criteria.IndexOf(" ") - tIndex;
                    ColGrpString = criteria.Substring(tIndex, tWordCnt).Trim();

                    //get the Where Condition Field Name
                    criteria = criteria.Remove(0, criteria.IndexOf("WHERE:"));
                    // The where text runs from after WHERE: up to the start of FRDT and is then
                    // trimmed, so it may contain spaces.
                    tIndex = criteria.IndexOf(":") + 1;
                    tWordCnt = criteria.IndexOf("FRDT") - tIndex;
                    WhereCriteria = criteria.Substring(tIndex, tWordCnt).Trim();

                    //get the From Date
                    criteria = criteria.Remove(0, criteria.IndexOf("FRDT:"));
                    // From date is everything between FRDT: and TODT:, trimmed. The length works
                    // out to IndexOf("TODT:") minus tIndex, so spaces inside are kept.
                    tIndex = criteria.IndexOf(":") + 1;
                    tWordCnt = criteria.IndexOf("TODT:") - 1 - tIndex;
                    frmDate = criteria.Substring(tIndex, tWordCnt + 1).Trim();

                    //get the End Date
                    criteria = criteria.Remove(0, criteria.IndexOf("TODT:"));
                    // To date ends at the first space after TODT:, so it can't contain a space.
                    tIndex = criteria.IndexOf(":") + 1;
                    tWordCnt = criteria.IndexOf(" ") - tIndex;
                    toDate = criteria.Substring(tIndex, tWordCnt).Trim();

                    //get the Row and Column
                    criteria = criteria.Remove(0, criteria.IndexOf("ROWCOL:"));
                    // Only the single character after ROWCOL: is kept. criteria now starts at that
                    // character, and the remaining keys are found from there.
                    tIndex = criteria.IndexOf(":") + 1;
                    criteria = criteria.Remove(0, tIndex);
                    rowCol = criteria.Substring(0, 1);



                    // Here placeholders are looked for in the date values themselves, not in the
                    // where text. The six pair checks that follow are independent, so more than
                    // one can apply.
                    tFindfr = frmDate.IndexOf("{fryr}", 0, frmDate.Length);
                    tFindtd = toDate.IndexOf("{toyr}", 0, toDate.Length);

                    if (tFindfr != -1 && tFindtd != -1)
                    {
                        getCurrentYear();
                        frmDate = frmDate.Remove(tFindfr, 6);
                        // Each replaced value is padded with two spaces on each side. These spaces
                        // are trimmed later only when the value also contains a double quote.
                        frmDate = frmDate.Insert(tFindfr, "  " + currentYearFromDate + "  ");

                        // Re-finding the to-date placeholder keeps the index in step with the
                        // string being edited.
                        tFindtd = toDate.IndexOf("{toyr}", 0, toDate.Length);
                        toDate = toDate.Remove(tFindtd, 6);
                        toDate = toDate.Insert(tFindtd, "  " + currentYearToDate + "  ");
                        Hdr = " For "+currentYearFromDate+" To "+currentYearToDate;
                    }

                    tFindfr = 0;
                    tFindtd = 0;
                    tFindfr = frmDate.IndexOf("{frmn}", 0, frmDate.Length);
                    tFindtd = toDate.IndexOf("{tomn}", 0, toDate.Length);

                    if (tFindfr != -1 && tFindtd != -1)
                    {
                        getCurrentMonth();
                        frmDate = frmDate.Remove(tFindfr, 6);
                        frmDate = frmDate.Insert(tFindfr, "  " + currentMonthFromDate + "  ");

                        tFindtd = toDate.IndexOf("{tomn}", 0, toDate.Length);
                        toDate = toDate.Remove(tFindtd, 6);
                        toDate = toDate.Insert(tFindtd, "  " + currentMonthToDate + "  ");
                        Hdr = " For " + currentMonthFromDate + " To " + currentMonthToDate;
                    }

                    tFindfr = 0;
                    tFindtd = 0;
                    tFindfr = frmDate.IndexOf("{frpyr}", 0, frmDate.Length);
                    tFindtd = toDate.IndexOf("{topyr}", 0, toDate.Length);

                    if (tFindfr != -1 && tFindtd != -1)
                    {
                        getPreviousYear();
                        // Previous-period tokens such as {frpyr} are seven characters long, so
                        // seven are removed instead of six.
                        frmDate = frmDate.Remove(tFindfr, 7);
                        frmDate = frmDate.Insert(tFindfr, "  " + PreviousFromYear + "  ");

                        tFindtd = toDate.IndexOf("{topyr}", 0, toDate.Length);
                        toDate = toDate.Remove(tFindtd, 7);
                        toDate = toDate.Insert(tFindtd, "  " + PreviousToYear + "  ");
                        Hdr = " For "+ PreviousFromYear + " To "+ PreviousToYear;
                    }

                    tFindfr = 0;
                    tFindtd = 0;
                    tFindfr = frmDate.IndexOf("{frpmn}", 0, frmDate.Length);
                    tFindtd = toDate.IndexOf("{topmn}", 0, toDate.Length);

                    if (tFindfr != -1 && tFindtd != -1)
                    {
                        getPreviousMonth();
                        frmDate = frmDate.Remove(tFindfr, 7);
                        frmDate = frmDate.Insert(tFindfr, "  " + PreviousFromMonth + "  ");

                        tFindtd = toDate.IndexOf("{topmn}", 0, toDate.Length);
                        toDate = toDate.Remove(tFindtd, 7);
                        toDate = toDate.Insert(tFindtd, "  " + PreviousToMonth + "  ");
                        Hdr = " For " + PreviousFromMonth + " To " + PreviousToMonth;
                    }

                    tFindfr = 0;
                    tFindtd = 0;
                    // Last-N-days form: the from date holds {frndt,N} and the to date must hold
                    // exactly {tondt,0}.
                    tFindfr = frmDate.IndexOf("{frndt,", 0, frmDate.Length);
                    tFindtd = toDate.IndexOf("{tondt,0", 0, toDate.Length);

                    if (tFindfr != -1 && tFindtd != -1)
                    {
                        // The first comma and first closing brace in the from date mark N. For
                        // example, "{frndt,30}" has its comma at 6 and its brace at 9, which gives
                        // "30". The token must be the first thing in the value that has a comma.
                        int index1 = frmDate.IndexOf(",", 0, frmDate.Length);
                        int index2 = frmDate.IndexOf("}", 0, frmDate.Length);

                        string days = frmDate.Substring(index1 + 1, (index2 - (index1 + 1)));

                        // A non-numeric N makes Convert.ToInt32 throw a FormatException, which the
                        // general catch logs.
                        getLastNDays(Convert.ToInt32(days.Trim()));
                        // Removes the whole token from its opening brace to its closing brace,
                        // whatever N's digit count.
                        frmDate = frmDate.Remove(tFindfr, (index2 - tFindfr) + 1);
                        frmDate = frmDate.Insert(tFindfr, "  " + FromNDays + "  ");

                        tFindtd = toDate.IndexOf("{tondt,0}", 0, toDate.Length);
                        // Nine characters is the length of "{tondt,0}".
                        toDate = toDate.Remove(tFindtd, 9);
                        toDate = toDate.Insert(tFindtd, "  " + ToNDays + "  ");
                        Hdr = " For " + FromNDays + " To " + ToNDays;
                    }

                    tFindfr = 0;
                    tFindtd = 0;
                    tFindfr = frmDate.IndexOf("{frwk}", 0, frmDate.Length);
                    tFindtd = toDate.IndexOf("{towk}", 0, toDate.Length);

                    if (tFindfr != -1 && tFindtd != -1)
                    {
                        getCurrentWeek();
                        frmDate = frmDate.Remove(tFindfr, 6);
                        frmDate = frmDate.Insert(tFindfr, "  " + CurrentWeekFrom + "  ");

                        tFindtd = toDate.IndexOf("{towk}", 0, toDate.Length);
                        toDate = toDate.Remove(tFindtd, 6);
                        toDate = toDate.Insert(tFindtd, "  " + CurrentWeekTo + "  ");
                        Hdr = " For " + CurrentWeekFrom + " To " + CurrentWeekTo;
                    }

                    tFindfr = 0;
                    tFindtd = 0;
                    tFindfr = frmDate.IndexOf("{frpwk}", 0, frmDate.Length);
                    tFindtd = toDate.IndexOf("{topwk}", 0, toDate.Length);

                    if (tFindfr != -1 && tFindtd != -1)
                    {
                        getPreviousWeek();
                        frmDate = frmDate.Remove(tFindfr, 7);
                        // Only the previous-week values are wrapped in double quotes. The quote
                        // removal after the loop strips those quotes and trims the value.
                        frmDate = frmDate.Insert(tFindfr, " \"" + PreviousWeekFrom + "\" ");

                        tFindtd = toDate.IndexOf("{topwk}", 0, toDate.Length);
                        toDate = toDate.Remove(tFindtd, 7);
                        toDate = toDate.Insert(tFindtd, " \"" + PreviousWeekTo + "\" ");
                        Hdr = " For " + PreviousWeekFrom + " To " + PreviousWeekTo;
                    }

                    //get the Inv Types 
                    tIndex = criteria.IndexOf(":") + 1;
                    tWordCnt = criteria.IndexOf(" ") - tIndex;
                    // From here each key is cut to the front of criteria and its value read up to
                    // the next space. A missing key makes Remove throw, which sends control to the
                    // general catch.
                    criteria = criteria.Remove(0, criteria.IndexOf("INVTP:"));
                    tIndex = criteria.IndexOf(":") + 1;
                    tWordCnt = criteria.IndexOf(" ") - tIndex;
                    InvType = criteria.Substring(tIndex, tWordCnt).Trim();

                    criteria = criteria.Remove(0, criteria.IndexOf("LOGINID:"));
                    tIndex = criteria.IndexOf(":") + 1;
                    tWordCnt = criteria.IndexOf(" ") - tIndex;
                    LoginId = criteria.Substring(tIndex, tWordCnt).Trim();

                    //Value Qty
                    criteria = criteria.Remove(0, criteria.IndexOf("VALUEQTY:"));
                    tIndex = criteria.IndexOf(":") + 1;
                    tWordCnt = criteria.IndexOf(" ") - tIndex;
                    VqRate = criteria.Substring(tIndex, tWordCnt).Trim();

                    //for quantity printing
                    criteria = criteria.Remove(0, criteria.IndexOf("INCLUDEVALUE:"));
                    tIndex = criteria.IndexOf(":") + 1;
                    tWordCnt = criteria.IndexOf(" ") - tIndex;
                    IncludeValue = criteria.Substring(tIndex, tWordCnt).Trim();

                    //for validation
                    criteria = criteria.Remove(0, criteria.IndexOf("INCLUDEVALIDATION:"));
                    tIndex = criteria.IndexOf(":") + 1;
                    tWordCnt = criteria.IndexOf(" ") - tIndex;
                    IncludeValidation = criteria.Substring(tIndex, tWordCnt).Trim();

                    //for Promotion
                    criteria = criteria.Remove(0, criteria.IndexOf("INCLUDEPROMOTION:"));
                    tIndex = criteria.IndexOf(":") + 1;
                    tWordCnt = criteria.IndexOf(" ") - tIndex;
                    IncludePromotions = criteria.Substring(tIndex, tWordCnt).Trim();
                   
                    criteria = criteria.Remove(0, criteria.IndexOf("PURCHASEAS:"));
                    tIndex = criteria.IndexOf(":") + 1;
                    tWordCnt = criteria.IndexOf(" ") - tIndex;
                    PurchaseAs = criteria.Substring(tIndex, tWordCnt).Trim();

                    // for visible columns                   
                    criteria = criteria.Remove(0, criteria.IndexOf("VISIBLECOLUMNS:"));
                    tIndex = criteria.IndexOf(":") + 1;
                    criteria = criteria.Remove(0, tIndex);
                    VisibleColumns = criteria;


                    // Clearing criteria ends the loop after a single pass.
                    criteria = "";

                    DateTime dtm = System.DateTime.Now;
                    dtm = DateTime.Parse(dtm.ToString());
                    dateTimeNow = dtm.ToString("yyyyMMMddhhmmss");
                    // The key is the user id plus a stamp to the second. The same value is passed
                    // as @WhereId.
                    WhereId = UserId + dateTimeNow;

                    //remove the Are Column and insert Time stamp                    
                    InsertTimeStamp(connectionString, WhereId, WhereCriteria);

                    // Quotes are stripped only when present, so the two-space padding from the
                    // other placeholder forms reaches @frdt and @todt untrimmed.
                    if (frmDate.Contains("\""))//removing double quotes 
                        frmDate = frmDate.Replace("\"", "").Trim();
                    if (toDate.Contains("\""))
                        toDate = toDate.Replace("\"", "").Trim();
                }

                

                WriteToLog("executeStockAndSalesStoredProcedure", "After While Condition ");
                SPDataSet = new DataSet();
                SPConn = new SqlConnection(SqlConnectionString);
                SPComm = new SqlCommand("dbo.prStockAndSales", SPConn);
                // A CommandTimeout of zero means no client-side time limit.
                SPComm.CommandTimeout = 0;
                SPComm.CommandText = "dbo.prStockAndSales";
                SPComm.CommandType = CommandType.StoredProcedure;
                WriteToLog("executeStockAndSalesStoredProcedure", "Before Setting Store Procedure Parameter");

                SPComm.Parameters.Add(new SqlParameter("@RowGroup", SqlDbType.Text, 2000, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@RowGroup"].Value = RowColText;

                SPComm.Parameters.Add(new SqlParameter("@ColGroup", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@ColGroup"].Value = ColGrpString;

                SPComm.Parameters.Add(new SqlParameter("@WhereId", SqlDbType.VarChar, 50, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@WhereId"].Value = WhereId;

                SPComm.Parameters.Add(new SqlParameter("@frdt", SqlDbType.VarChar, 50, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@frdt"].Value = frmDate;

                SPComm.Parameters.Add(new SqlParameter("@todt", SqlDbType.VarChar, 50, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@todt"].Value = toDate;

                SPComm.Parameters.Add(new SqlParameter("@RowCol", SqlDbType.VarChar, 15, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@RowCol"].Value = rowCol;

                // No size is given, so SqlParameter takes the size from the assigned value.
                SPComm.Parameters.Add(new SqlParameter("@InvTp", SqlDbType.VarChar));
                SPComm.Parameters["@InvTp"].Value = InvType;

                SPComm.Parameters.Add(new SqlParameter("@UserId", SqlDbType.VarChar, 15, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@UserId"].Value = UserId;

                SPComm.Parameters.Add(new SqlParameter("@QtyValueRate", SqlDbType.VarChar, 15, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@QtyValueRate"].Value = VqRate;

                SPComm.Parameters.Add(new SqlParameter("@IncludeValue", SqlDbType.VarChar, 15, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@IncludeValue"].Value = IncludeValue;

                SPComm.Parameters.Add(new SqlParameter("@IncludeValidation", SqlDbType.VarChar, 15, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@IncludeValidation"].Value = IncludeValidation;                

                SPComm.Parameters.Add(new SqlParameter("@IncludePromotion", SqlDbType.VarChar, 15, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@IncludePromotion"].Value = IncludePromotions;

                SPComm.Parameters.Add(new SqlParameter("@PurchaseAs", SqlDbType.VarChar, 15, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@PurchaseAs"].Value = PurchaseAs;

                SPComm.Parameters.Add(new SqlParameter("@VisibleColumns", SqlDbType.VarChar, 50, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@VisibleColumns"].Value = VisibleColumns;

                WriteToLog("executeStockAndSalesStoredProcedure", "After Setting Store Procedure Parameter, Before Exec Store Procedure For User "+UserId);
                // The connection stays open after Fill, and the column-name lookup queries below
                // rely on that.
                SPConn.Open();
                WriteToLog("executeStockAndSalesStoredProcedure", "After Exec Store Procedure For User "+UserId);
                SqlDataAdapter da = new SqlDataAdapter(SPComm);

                da.SelectCommand = SPComm;
                da.SelectCommand.CommandTimeout = 0;
                da.Fill(SPDataSet, "StockAndSales");
                WriteToLog("After Filling DataSet For Stock and Sales For User ", UserId);
                //Remove a .
                int colCount = 0, rowCount = 0;
                #region RemoveDots
                // Without any result table both counts stay zero, so the cell loop below does
                // nothing.
                if (SPDataSet.Tables.Count > 0)
                {
                    colCount = SPDataSet.Tables[0].Columns.Count;
                    rowCount = SPDataSet.Tables[0].Rows.Count;
                
                    string ColName = "";
                    for (int i = 0; i < colCount; i++)
                    {
                        ColName = SPDataSet.Tables[0].Columns[i].ColumnName.ToString();
                        int tFindbrIndex = 0; int tFindy = 0;
                        
                        // A column whose name matches a controlid in Reportcontrolmaster is
                        // renamed to its controlname. Each column needs one query on the open
                        // connection.
                        SqlCommand SPComm1 = new SqlCommand("select controlname from Reportcontrolmaster where controlid=@controlid", SPConn);
                        SPComm1.Parameters.AddWithValue("@controlid", ColName);
                        string repname = (string)SPComm1.ExecuteScalar();
                        // ExecuteScalar returns null when no row matches, which leaves the column
                        // name unchanged.
                        if (repname != null)
                            SPDataSet.Tables[0].Columns[i].ColumnName = repname;

                        // ColName still holds the procedure's original name, so any branch below
                        // that applies replaces a name taken from the lookup. A leading brace
                        // block is removed. For example, "{k}Sales" becomes "Sales".
                        if (ColName.StartsWith("{"))
                        {
                            string s1 = ""; tFindbrIndex = ColName.IndexOf("}"); tFindy = ColName.IndexOf("{"); s1 = ColName.Substring(tFindy, (tFindbrIndex + 1) - tFindy);
                            ColName = ColName.Replace(s1, "");
                            SPDataSet.Tables[0].Columns[i].ColumnName = ColName;
                        }
                        if ((ColName.IndexOf(":{") > 0) && (ColName.LastIndexOf(":") == 0))
                        {
                            tFindy = ColName.IndexOf(":"); string x = ColName.Substring(tFindy + 1); ColName = x;
                            x = ColName.Replace(ColName.Substring((ColName.IndexOf(":{") + 1), 4), ""); ColName = x;
                            SPDataSet.Tables[0].Columns[i].ColumnName = x;
                        }
                        else if (ColName.IndexOf(":{") >= 0)//if both have date ranges
                        {
                            string r1 = "";
                            while (ColName.IndexOf(":{") >= 0)
                            {
                                tFindbrIndex = ColName.IndexOf("}"); tFindy = ColName.IndexOf(":{"); r1 = ColName.Substring(tFindy, (tFindbrIndex + 1) - tFindy);
                                ColName = ColName.Replace(r1, "-");

                                if (ColName.IndexOf("-") == 0)
                                {
                                    tFindy = ColName.IndexOf("-"); r1 = ColName.Substring(tFindy + 1); ColName = r1;
                                }
                            }

                            while (ColName.IndexOf(":") >= 0)
                            {
                                r1 = ColName.Substring(ColName.IndexOf(":"), 1);
                                r1 = ColName.Replace(r1, "");
                                ColName = r1;
                            }
                            SPDataSet.Tables[0].Columns[i].ColumnName = ColName;
                        }

                        else if (ColName.IndexOf(":") >= 0)//if only first date range
                        {
                            string s1 = "";
                            while (ColName.IndexOf(":") >= 0)
                            {
                                s1 = ColName.Substring(ColName.IndexOf(":"), 1);
                                s1 = ColName.Replace(s1, "-");
                                ColName = s1;
                            }
                            if (ColName.IndexOf("-") == 0)
                            {
                                tFindy = ColName.IndexOf("-"); s1 = ColName.Substring(tFindy + 1); ColName = s1;
                            }
                            // If two columns reduce to the same name, setting ColumnName throws
                            // DuplicateNameException. The general catch then logs it and no report
                            // is produced.
                            SPDataSet.Tables[0].Columns[i].ColumnName = s1;
                        }
                    }
                }
                #endregion 

                #region RemoveDatesSeries

                // Any cell whose text contains "{" keeps only the text after its first "}". For
                // example, "{x}Brand" becomes "Brand". Null cells read as empty text and are left
                // alone.
                for (int i = 0; i < rowCount; i++)
                {
                    for (int j = 0; j < colCount; j++)
                    {
                        string ColName = SPDataSet.Tables[0].Rows[i].ItemArray.GetValue(j).ToString();
                        if (ColName.IndexOf("{") >= 0)
                        {
                            int tFindbrIndex = ColName.IndexOf("}");
                            string s1 = ColName.Substring(tFindbrIndex + 1);
                            ColName = s1;
                            SPDataSet.Tables[0].Rows[i][j] = ColName;
                        }
                    }
                }
                #endregion
                // Marks the rewritten rows as unchanged, so the edits above show no pending row
                // changes.
                if (SPDataSet.Tables.Count > 0) SPDataSet.Tables[0].AcceptChanges();

                // The title loses "WISE:" and any colons, and then gains the date range of the
                // last matched placeholder pair, if any.
                rptTitle = rptTitle.Replace("WISE:", "");
                rptTitle = rptTitle.Replace(":", "");
                rptTitle = rptTitle + Hdr;
                rptName = UserName + "STOCKANDSALES" + dateTimeNow;
                
                // "Excel" uses the shared format. "DASHBOARD" uses a fixed per-user name and
                // format "1". Any other value puts the first table in DataGrid1.
                if (ExcelDataset == "Excel")
                    excel(SPDataSet, rptName, "STOCK AND SALES", rptTitle,format);
                else if (ExcelDataset == "DASHBOARD")
                {
                    rptName = "DASHBOARD_" + UserId;
                    excel(SPDataSet, "DASHBOARD_" + UserId, "STOCK AND SALES", rptTitle, "1");
                }
                else
                    DataGrid1 = SPDataSet.Tables[0];
                WriteToLog("executeStockAndSalesStoredProcedure", "After Creating DataSet Or Excel For User " + UserId);
            }
            catch (SqlException SQLException)
            {
                // Only the message and the first inner exception are logged. The error is not
                // rethrown, so the caller gets no output.
                WriteToLog("executeStockAndSalesStoredProcedure", SQLException.Message + " " + (SQLException.InnerException != null ? SQLException.InnerException.ToString() : ""));
            }
            catch (Exception Exception)
            {
                WriteToLog("executeStockAndSalesStoredProcedure", Exception.Message + " " + (Exception.InnerException != null ? Exception.InnerException.ToString() : ""));
            }
            finally
            {
                // Cleanup runs on every path and acts on the shared SPConn and SPComm fields.
                SPConn.Close();
                SPComm.Dispose();
                WriteToLog("executeStockAndSalesStoredProcedure", "End");
            }
        }        
        #endregion StockAndSales
    }
}
