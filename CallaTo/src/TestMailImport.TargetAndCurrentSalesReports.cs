/*
 * Runs several report stored procedures (target vs achievement, distributor status, MTD, MTD/YTD
 * growth and current sales status) and routes each result to an Excel export, a dashboard export,
 * or the DataGrid1/dsDashBoard fields. Each method builds a SqlCommand on the shared SPConn/SPComm
 * fields and fills a new DataSet through a SqlDataAdapter. It then strips "WISE:" and colons from
 * the shared rptTitle field, sets rptName, and picks the output by the ExcelDataset argument. Only
 * the target method reads its criteria string, turning date placeholders into a concrete range and
 * registering the WHERE text through InsertTimeStamp before the call. Errors are logged through
 * WriteToLog and not rethrown, and the finally blocks close SPConn and dispose SPComm.
 */
using System;
using System.Data;
using System.Net.Mail;
using System.Data.SqlClient;
using System.Data.Odbc;
using System.DirectoryServices;
using System.Configuration;
using System.IO.Compression;
using System.Web.Configuration;

namespace CallaTo
{
    public partial class TestMailImport
    {
        #region "PRIVATE METHODS"

        /// <summary>
        /// Parses a keyword-tagged criteria string into procedure arguments, resolves date
        /// placeholders found in its WHERE part, runs dbo.prTargetVsAchievement and sends the
        /// result to the chosen output. After the first colon-tagged value, the keywords must
        /// follow in the order COL:, WHERE:, FRDT:, TODT:, ROWCOL:, TARGETON:, TARGETASPER:,
        /// USERID:, AREAID:, because each step cuts the string up to the next keyword. If a keyword
        /// is missing, IndexOf returns -1 and Remove throws, and that exception is only logged.
        /// </summary>
        private void executeTargetVsAchievementStoredProcedure(string criteria, string ExcelDataset)
        {
            DataSet ds;
            int first = 0;
            int tokenIndex = 0;
            // These hold IndexOf results for each placeholder pair, where -1 means the marker is
            // absent; the month variables are reused for the later pairs too.
            int threeYearRef = 0; int threeLastYearRef = 0;

            int threeMonthRef = 0;
            int threeMonthRefLast = 0;

            int frwk = 0; int towk = 0; int frpwk = 0; int topwk = 0;

            WriteToLog("executeTargetVsAchievementStoredProcedure", "Begin");

            string RowGroup = "";
            string ColGroup = "";
            // These defaults survive only when criteria is empty, because the loop then never runs
            // and nothing overwrites FRDT and TODT.
            string FRDT = "01-Mar-2005";
            string TODT = "01-Apr-2006";
            string RowCol = "";
            string TimeStampId = "";
            string strSuffix = "";
            string WhereId = "";
            string TargetOn = "";
            string TargetAsPer = "";
            string TargetUserId = "";
            string AreaId = "";
            // dtSuffix stays empty unless a placeholder pair matched, and in that case the report
            // title gets no date range.
            string dtSuffix = "";

            try
            {
                WriteToLog("executeTargetVsAchievementStoredProcedure", "Before While Condition");
                // The body runs at most once, because criteria is emptied at its end. With an
                // empty criteria string nothing is parsed, every argument except the default dates
                // stays empty, and InsertTimeStamp is not called.
                while (criteria.Length > 0)
                {
                    // Example: for "ROW:Region COL:Brand ..." first is 4 and the first space is at
                    // 10, so tokenIndex is 6 and RowGroup is "Region". A value containing a space
                    // is cut at that space.
                    first = criteria.IndexOf(":") + 1;
                    tokenIndex = criteria.IndexOf(" ") - first;
                    RowGroup = criteria.Substring(first, tokenIndex).Trim();

                    // Dropping everything before "COL:" makes the next IndexOf(":") and IndexOf("
                    // ") refer to the COL token. The same cut-then-read pattern repeats for each
                    // keyword that follows.
                    criteria = criteria.Remove(0, criteria.IndexOf("COL:"));
                    first = criteria.IndexOf(":") + 1;
                    tokenIndex = criteria.IndexOf(" ") - first;
                    ColGroup = criteria.Substring(first, tokenIndex).Trim();

                    criteria = criteria.Remove(0, criteria.IndexOf("WHERE:"));
                    first = criteria.IndexOf(":") + 1;
                    // The WHERE text runs up to ROWCOL: rather than to the next space, so it may
                    // contain spaces and includes the FRDT: and TODT: tokens that follow it.
                    tokenIndex = criteria.IndexOf("ROWCOL:") - first;
                    WhereId = criteria.Substring(first, tokenIndex).Trim();

                    criteria = criteria.Remove(0, criteria.IndexOf("FRDT:"));
                    first = criteria.IndexOf(":") + 1;
                    tokenIndex = criteria.IndexOf(" ") - first;
                    // Length tokenIndex + 1 also takes the trailing space, which Trim removes. For
                    // "FRDT:01-Mar-2005 TODT:..." first is 5 and the space is at 16, so
                    // Substring(5, 12) trims to "01-Mar-2005".
                    FRDT = criteria.Substring(first, tokenIndex + 1).Trim();

                    criteria = criteria.Remove(0, criteria.IndexOf("TODT:"));
                    first = criteria.IndexOf(":") + 1;
                    tokenIndex = criteria.IndexOf(" ") - first;
                    TODT = criteria.Substring(first, tokenIndex).Trim();

                    // Each placeholder pair below is checked against WhereId and acted on only
                    // when both of its markers are present. A later match overwrites FRDT, TODT
                    // and dtSuffix from an earlier one. The order is current year, current month,
                    // previous year, previous month, last N days, current week, previous week, so
                    // the last present pair wins.
                    threeYearRef = WhereId.IndexOf("{fryr}", 0, WhereId.Length);
                    threeLastYearRef = WhereId.IndexOf("{toyr}", 0, WhereId.Length);
                    if (threeYearRef != -1 && threeLastYearRef != -1)
                    {
                        // The range comes from the currentYear fields read right after this call;
                        // each branch below follows the same call-then-read pattern with its own
                        // fields.
                        getCurrentYear();
                        FRDT = currentYearFromDate;
                        TODT = currentYearToDate;
                        // dtSuffix is appended to rptTitle after the query, so the title names the
                        // resolved range rather than the placeholders.
                        dtSuffix = " For " + currentYearFromDate + " To " + currentYearToDate;
                    }

                    threeYearRef = 0;
                    threeLastYearRef = 0;

                    threeMonthRef = WhereId.IndexOf("{frmn}", 0, WhereId.Length);
                    threeMonthRefLast = WhereId.IndexOf("{tomn}", 0, WhereId.Length);
                    if (threeMonthRef != -1 && threeMonthRefLast != -1)
                    {
                        getCurrentMonth();
                        FRDT = currentMonthFromDate;
                        TODT = currentMonthToDate;
                        dtSuffix = " For " + currentMonthFromDate + " To " + currentMonthToDate;
                    }


                    threeMonthRef = 0;
                    threeMonthRefLast = 0;

                    // The month variables are reused here for the previous-year markers.
                    threeMonthRef = WhereId.IndexOf("{frpyr}", 0, WhereId.Length);
                    threeMonthRefLast = WhereId.IndexOf("{topyr}", 0, WhereId.Length);
                    if (threeMonthRef != -1 && threeMonthRefLast != -1)
                    {
                        getPreviousYear();
                        FRDT = PreviousFromYear;
                        TODT = PreviousToYear;
                        dtSuffix = " For " + PreviousFromYear + " To " + PreviousToYear;
                    }

                    threeMonthRef = 0;
                    threeMonthRefLast = 0;

                    threeMonthRef = WhereId.IndexOf("{frpmn}", 0, WhereId.Length);
                    threeMonthRefLast = WhereId.IndexOf("{topmn}", 0, WhereId.Length);
                    if (threeMonthRef != -1 && threeMonthRefLast != -1)
                    {
                        getPreviousMonth();
                        FRDT = PreviousFromMonth;
                        TODT = PreviousToMonth;
                        dtSuffix = " For " + PreviousFromMonth + " To " + PreviousToMonth;
                    }

                    threeMonthRef = 0;
                    threeMonthRefLast = 0;
                    int curntDaysTRValueStrt;
                    int curntDaysTRValueEnd;
                    string curntDaysTRValue;
                    //{frndt,5},{tondt,0}


                    threeMonthRef = WhereId.IndexOf("{frndt,", 0, WhereId.Length);
                    threeMonthRefLast = WhereId.IndexOf("{tondt,0", 0, WhereId.Length);
                    if (threeMonthRef != -1 && threeMonthRefLast != -1)
                    {
                        // Both searches start at the {frndt, marker, so they find that marker's
                        // own comma and closing brace. In "{frndt,5}" the text between them is
                        // "5".
                        curntDaysTRValueStrt = WhereId.IndexOf(",", threeMonthRef, WhereId.Length - threeMonthRef);
                        curntDaysTRValueEnd = WhereId.IndexOf("}", threeMonthRef, WhereId.Length - threeMonthRef);
                        curntDaysTRValue = WhereId.Substring(curntDaysTRValueStrt + 1, (curntDaysTRValueEnd) - (curntDaysTRValueStrt + 1));
                        // The example above calls getLastNDays(5). A non-numeric N makes int.Parse
                        // throw, and the exception is only logged by the catch below.
                        getLastNDays(int.Parse(curntDaysTRValue.Trim()));
                        FRDT = FromNDays;
                        TODT = ToNDays;
                        dtSuffix = " For " + FromNDays + " To " + ToNDays;
                    }

                    threeMonthRef = 0;
                    threeMonthRefLast = 0;

                    // Current-week markers use their own frwk/towk variables; the previous-week
                    // pair below uses frpwk/topwk.
                    frwk = WhereId.IndexOf("{frwk}", 0, WhereId.Length);
                    towk = WhereId.IndexOf("{towk}", 0, WhereId.Length);
                    if (frwk != -1 && towk != -1)
                    {
                        getCurrentWeek();
                        FRDT = CurrentWeekFrom;
                        TODT = CurrentWeekTo;
                        dtSuffix = " For " + CurrentWeekFrom + " To " + CurrentWeekTo;
                    }

                    frwk = 0;
                    towk = 0;

                    frpwk = WhereId.IndexOf("{frpwk}", 0, WhereId.Length);
                    topwk = WhereId.IndexOf("{topwk}", 0, WhereId.Length);
                    if (frpwk != -1 && topwk != -1)
                    {
                        getPreviousWeek();
                        FRDT = PreviousWeekFrom;
                        TODT = PreviousWeekTo;
                        dtSuffix = " For " + PreviousWeekFrom + " To " + PreviousWeekTo;
                    }

                    // criteria still starts at TODT: here, so this cut moves forward to ROWCOL:
                    // after the date handling.
                    criteria = criteria.Remove(0, criteria.IndexOf("ROWCOL:"));
                    first = criteria.IndexOf(":") + 1;
                    tokenIndex = criteria.IndexOf(" ") - first;
                    RowCol = criteria.Substring(first, tokenIndex).Trim();

                    criteria = criteria.Remove(0, criteria.IndexOf("TARGETON:"));
                    first = criteria.IndexOf(":") + 1;
                    tokenIndex = criteria.IndexOf(" ") - first;
                    TargetOn = criteria.Substring(first, tokenIndex).Trim();

                    criteria = criteria.Remove(0, criteria.IndexOf("TARGETASPER:"));
                    first = criteria.IndexOf(":") + 1;
                    tokenIndex = criteria.IndexOf(" ") - first;
                    TargetAsPer = criteria.Substring(first, tokenIndex).Trim();

                    // TargetUserId feeds the @UserId parameter, the timestamp id, the log lines
                    // and the dashboard report name.
                    criteria = criteria.Remove(0, criteria.IndexOf("USERID:"));
                    first = criteria.IndexOf(":") + 1;
                    tokenIndex = criteria.IndexOf(" ") - first;
                    TargetUserId = criteria.Substring(first, tokenIndex).Trim();

                    // AREAID: must come last, because everything after its colon becomes AreaId,
                    // untrimmed and including spaces. For example, "AREAID:12" gives "12".
                    criteria = criteria.Remove(0, criteria.IndexOf("AREAID:"));
                    first = criteria.IndexOf(":") + 1;
                    criteria = criteria.Remove(0, first);
                    AreaId = criteria;
                    // Emptying criteria ends the loop after one pass.
                    criteria = "";

                    // Round-tripping Now through ToString and Parse drops fractions of a second.
                    // The format then writes year, abbreviated month name, day and 12-hour hour,
                    // minute and second with no separators.
                    DateTime dt1 = System.DateTime.Now;
                    dt1 = DateTime.Parse(dt1.ToString());
                    strSuffix = dt1.ToString("yyyyMMMddhhmmss");

                    // This id, not the WHERE text itself, is what the procedure receives as
                    // @WhereId.
                    TimeStampId = TargetUserId + strSuffix;


                    // The WHERE text before FRDT: is stored under TimeStampId before the procedure
                    // runs, with placeholders such as {fryr} still in it. If WhereId holds no
                    // FRDT:, IndexOf is -1 and Substring throws.
                    InsertTimeStamp(connectionString, TimeStampId, WhereId.Substring(0, WhereId.IndexOf("FRDT:")));

                }

                WriteToLog("executeTargetVsAchievementStoredProcedure", "After While Condition");
                ds = new DataSet();

                // SPConn and SPComm are instance fields shared by every method here. Each call
                // replaces them, and its finally block closes and disposes whatever they hold at
                // that point.
                SPConn = new SqlConnection(SqlConnectionString);
                SPComm = new SqlCommand("dbo.prTargetVsAchievement", SPConn);
                // A CommandTimeout of 0 means no time limit, so a long-running procedure is waited
                // for indefinitely.
                SPComm.CommandTimeout = 0;
                SPComm.CommandText = "dbo.prTargetVsAchievement";
                SPComm.CommandType = CommandType.StoredProcedure;
                SPComm.Parameters.Add(new SqlParameter("@RowGroup", SqlDbType.Text, 2000, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@RowGroup"].Value = RowGroup;
                SPComm.Parameters.Add(new SqlParameter("@ColGroup", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@ColGroup"].Value = ColGroup;
                SPComm.Parameters.Add(new SqlParameter("@WhereId", SqlDbType.VarChar, 50, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@WhereId"].Value = TimeStampId;

                WriteToLog("executeTargetVsAchievementStoredProcedure", "Before Setting Store Procedure Parameter");

                // FRDT and TODT are passed as text, taken either from the criteria string or from
                // the placeholder helpers.
                SPComm.Parameters.Add(new SqlParameter("@frdt", SqlDbType.VarChar, 15, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@frdt"].Value = FRDT;

                SPComm.Parameters.Add(new SqlParameter("@todt", SqlDbType.VarChar, 15, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@todt"].Value = TODT;

                SPComm.Parameters.Add(new SqlParameter("@RowCol", SqlDbType.VarChar, 15, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@RowCol"].Value = RowCol;

                SPComm.Parameters.Add(new SqlParameter("@TargetOn", SqlDbType.VarChar, 15, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@TargetOn"].Value = TargetOn;

                SPComm.Parameters.Add(new SqlParameter("@TargetAsPer", SqlDbType.VarChar, 1, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@TargetAsPer"].Value = TargetAsPer;

                SPComm.Parameters.Add(new SqlParameter("@UserId", SqlDbType.VarChar, 15, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@UserId"].Value = TargetUserId;

                SPComm.Parameters.Add(new SqlParameter("@AreaId", SqlDbType.VarChar, 15, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@AreaId"].Value = AreaId;
                WriteToLog("executeTargetVsAchievementStoredProcedure", "After Setting Store Procedure Parameter, Before Exec Store Proc For User " + TargetUserId);


                // Because the connection is opened first, Fill finds it open and leaves it open,
                // and the finally block closes it. The procedure itself runs inside Fill, after
                // the log line below.
                SPConn.Open();
                WriteToLog("executeTargetVsAchievementStoredProcedure", "After Exec Store Proc For User " + TargetUserId);
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = SPComm;
                //New Change For Timeout 
                da.SelectCommand.CommandTimeout = 0;
                // The table is named TargetVsAchievement and is the Tables[0] that the DataGrid1
                // branch reads.
                da.Fill(ds, "TargetVsAchievement");
                WriteToLog("After Filling DataSet For Target Vs Achivement For User ", TargetUserId);

                // "WISE:" is removed first, then any remaining colons, and finally the resolved
                // range is appended. For example, "Region WISE:Target" becomes "Region Target"
                // followed by dtSuffix.
                rptTitle = rptTitle.Replace("WISE:", "");
                rptTitle = rptTitle.Replace(":", "");
                rptTitle += dtSuffix;

                // rptName embeds UserName and the timestamp suffix. The DASHBOARD branch replaces
                // it with a per-user name that does not change between runs.
                rptName = UserName + "TargetVsAchievement" + strSuffix;
                // The ExcelDataset comparisons are exact and case-sensitive. Any other value,
                // including null, puts the first table in DataGrid1.
                if (ExcelDataset == "Excel")
                    excel(ds, rptName, "Target Vs Achievement", rptTitle, format);
                else if (ExcelDataset == "DASHBOARD")
                {
                    rptName = "DASHBOARD_" + TargetUserId;
                    // Dashboard exports pass "1" as the format argument instead of the format
                    // field.
                    excel(ds, "DASHBOARD_" + TargetUserId, "Target Vs Achievement", rptTitle, "1");
                }
                else
                    DataGrid1 = ds.Tables[0];

                WriteToLog("executeTargetVsAchievementStoredProcedure", "After Creating DataSet or Excel For User " + TargetUserId);
            }
            catch (SqlException eDB)
            {

                // Errors are logged and swallowed, so callers see no exception, and DataGrid1 and
                // rptName may keep values from an earlier call.
                WriteToLog("executeTargetVsAchievementStoredProcedure", eDB.Message + " " + eDB.InnerException);
            }
            catch (Exception e)
            {
                WriteToLog("executeTargetVsAchievementStoredProcedure", e.Message + " " + e.InnerException);


            }
            finally
            {
                // This runs after success or after a logged error. Close on an already closed
                // SqlConnection has no effect.
                SPConn.Close();
                SPComm.Dispose();
                WriteToLog("executeTargetVsAchievementStoredProcedure", " END ");
            }
        }

        /// <summary>
        /// Runs dbo.prDistributorStatus for the UserId field without reading criteria. Output
        /// routing matches the target report, except that the title gets no date suffix.
        /// </summary>
        private void executeDistributorStatusStoredProcedure(string criteria, string ExcelDataset)
        {
            DataSet ds;
            string strSuffix = "";

            try
            {
                WriteToLog("executeDistributorStatusStoredProcedure", "BEGIN ");
                DateTime dt1 = System.DateTime.Now;
                dt1 = DateTime.Parse(dt1.ToString());
                strSuffix = dt1.ToString("yyyyMMMddhhmmss");

                ds = new DataSet();

                SPConn = new SqlConnection(SqlConnectionString);
                SPComm = new SqlCommand("dbo.prDistributorStatus", SPConn);
                SPComm.CommandTimeout = 0;
                SPComm.CommandText = "dbo.prDistributorStatus";
                SPComm.CommandType = CommandType.StoredProcedure;
                // UserId here is the instance field, not a value parsed from criteria as in the
                // target report.
                SPComm.Parameters.Add(new SqlParameter("@UserId", SqlDbType.VarChar, 15, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@UserId"].Value = UserId;

                WriteToLog("executeDistributorStatusStoredProcedure", "Before Executing Store Procedure For User " + UserId);
                SPConn.Open();
                WriteToLog("executeDistributorStatusStoredProcedure", "After Executing Store Procedure For User " + UserId);
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = SPComm;
                //New Change For Timeout 
                da.SelectCommand.CommandTimeout = 0;
                // Without a table name, Fill uses the default table name, and Tables[0] is the
                // first result set the procedure returns.
                da.Fill(ds);
                WriteToLog("After Filling DataSet for Distributor Status For User ", UserId);

                rptTitle = rptTitle.Replace("WISE:", "");
                rptTitle = rptTitle.Replace(":", "");

                rptName = UserName + "Distributor Status" + strSuffix;
                if (ExcelDataset == "Excel")
                    excel(ds, rptName, "Distributor Status", rptTitle, format);
                else if (ExcelDataset == "DASHBOARD")
                {
                    rptName = "DASHBOARD_" + UserId;
                    excel(ds, "DASHBOARD_" + UserId, "Distributor Status", rptTitle, "1");
                }
                else
                    DataGrid1 = ds.Tables[0];

                WriteToLog("executeDistributorStatusStoredProcedure", "After Creating DataSet Or Excel For User " + UserId);
            }
            catch (SqlException eDB)
            {

                WriteToLog("executeDistributorStatusStoredProcedure", eDB.Message + " " + eDB.InnerException);
            }
            catch (Exception e)
            {
                WriteToLog("executeDistributorStatusStoredProcedure", e.Message + " " + e.InnerException);


            }
            finally
            {
                SPConn.Close();
                SPComm.Dispose();
                WriteToLog("executeDistributorStatusStoredProcedure", " END ");
            }
        }

        /// <summary>
        /// Follows the same flow as the distributor status method, but calls dbo.prMTDReport for
        /// the UserId field and exports under the "MTD Report" label.
        /// </summary>
        private void executeMTDReportStoredProcedure(string criteria, string ExcelDataset)
        {
            DataSet ds;
            string strSuffix = "";

            try
            {
                WriteToLog("executeMTDReportStoredProcedure", "BEGIN ");
                DateTime dt1 = System.DateTime.Now;
                dt1 = DateTime.Parse(dt1.ToString());
                strSuffix = dt1.ToString("yyyyMMMddhhmmss");

                ds = new DataSet();

                SPConn = new SqlConnection(SqlConnectionString);
                SPComm = new SqlCommand("dbo.prMTDReport", SPConn);
                SPComm.CommandTimeout = 0;
                SPComm.CommandText = "dbo.prMTDReport";
                SPComm.CommandType = CommandType.StoredProcedure;
                SPComm.Parameters.Add(new SqlParameter("@UserId", SqlDbType.VarChar, 15, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@UserId"].Value = UserId;

                WriteToLog("executeMTDReportStoredProcedure", "Before Executing Store Procedure For User " + UserId);
                SPConn.Open();
                WriteToLog("executeMTDReportStoredProcedure", "After Executing Store Procedure For User " + UserId);
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = SPComm;
                //New Change For Timeout 
                da.SelectCommand.CommandTimeout = 0;
                da.Fill(ds);
                WriteToLog("After Filling DataSet for For User ", UserId);

                rptTitle = rptTitle.Replace("WISE:", "");
                rptTitle = rptTitle.Replace(":", "");

                rptName = UserName + "MTD Report" + strSuffix;
                if (ExcelDataset == "Excel")
                    excel(ds, rptName, "MTD Report", rptTitle, format);
                else if (ExcelDataset == "DASHBOARD")
                {
                    rptName = "DASHBOARD_" + UserId;
                    excel(ds, "DASHBOARD_" + UserId, "MTD Report", rptTitle, "1");
                }
                else
                    DataGrid1 = ds.Tables[0];

                WriteToLog("executeMTDReportStoredProcedure", "After Creating DataSet Or Excel For User " + UserId);
            }
            catch (SqlException eDB)
            {

                WriteToLog("executeMTDReportStoredProcedure", eDB.Message + " " + eDB.InnerException);
            }
            catch (Exception e)
            {
                WriteToLog("executeMTDReportStoredProcedure", e.Message + " " + e.InnerException);


            }
            finally
            {
                SPConn.Close();
                SPComm.Dispose();
                WriteToLog("executeMTDReportStoredProcedure", " END ");
            }
        }

        /// <summary>
        /// Fills table DIST from dbo.prMTDYTDGrowth, then runs an ODBC count of the user's
        /// FAVOURITEREPORT entries for a fixed CONTROLID. Depending on that count, it adds table
        /// TSM from dbo.prTSMMTDYTDGrowth to the same DataSet. Outside Excel and DASHBOARD, the
        /// whole DataSet goes to dsDashBoard rather than a single table.
        /// </summary>
        private void executeMTDYTDAvailabilityStoredProcedurePara(string criteria, string ExcelDataset)
        {
            DataSet ds;
            string strSuffix = "";
            string TSMFlag = "";

            try
            {
                WriteToLog("execute MTD_YTD_Availability StoredProcedure", "BEGIN ");
                DateTime dt1 = System.DateTime.Now;
                dt1 = DateTime.Parse(dt1.ToString());
                strSuffix = dt1.ToString("yyyyMMMddhhmmss");

                ds = new DataSet();

                SPConn = new SqlConnection(SqlConnectionString);
                SPComm = new SqlCommand("dbo.prMTDYTDGrowth", SPConn);
                SPComm.CommandTimeout = 0;
                SPComm.CommandType = CommandType.StoredProcedure;
                SPComm.Parameters.Add(new SqlParameter("@UserId", SqlDbType.VarChar, 15, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@UserId"].Value = UserId;

                SPComm.Parameters.Add(new SqlParameter("@AreaId", SqlDbType.VarChar, 15, ParameterDirection.Input.ToString()));
                // AreaId and division are sent as empty strings, not as DBNull.
                SPComm.Parameters["@AreaId"].Value = "";
                SPComm.Parameters.Add(new SqlParameter("@division", SqlDbType.VarChar, 15, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@division"].Value = "";

                SPConn.Open();
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = SPComm;

                da.Fill(ds, "DIST");

                // conn is a shared OdbcConnection field. ODBC binds ? markers by position, so the
                // @UserId name below is not used for matching, and a null UserId is sent as an
                // empty string.
                OdbcCommand objCmd = new OdbcCommand("SELECT COUNT(FAVOURITEREPORTUSERS.USERID) from FAVOURITEREPORT, FAVOURITEREPORTUSERS WHERE CONTROLID='520.000' AND FAVOURITEREPORT.ID = FAVOURITEREPORTUSERS.FAVOURITEID AND FAVOURITEREPORTUSERS.USERID=?", conn);
                objCmd.Parameters.AddWithValue("@UserId", UserId ?? "");
                conn.Open();
                object additionalObj = objCmd.ExecuteScalar();
                // If the scalar is null or DBNull, TSMFlag stays empty. An empty flag also differs
                // from "0", so only a count of exactly zero skips the TSM procedure.
                if (additionalObj != null && additionalObj != DBNull.Value)
                {
                    TSMFlag = additionalObj.ToString();
                }
                conn.Close();

                if (TSMFlag != "0")
                {
                    WriteToLog("execute TSM_MTD_YTD_Availability StoredProcedure", "BEGIN ");
                    // The first command and connection are released here because the fields are
                    // about to be replaced and the finally block can reach only the latest ones.
                    SPConn.Close();
                    SPComm.Dispose();
                    SPConn = new SqlConnection(SqlConnectionString);
                    SPComm = new SqlCommand("dbo.prTSMMTDYTDGrowth", SPConn);
                    SPComm.CommandTimeout = 0;
                    SPComm.CommandType = CommandType.StoredProcedure;
                    SPComm.Parameters.Add(new SqlParameter("@UserId", SqlDbType.VarChar, 15, ParameterDirection.Input.ToString()));
                    SPComm.Parameters["@UserId"].Value = UserId;

                    SPComm.Parameters.Add(new SqlParameter("@AreaId", SqlDbType.VarChar, 15, ParameterDirection.Input.ToString()));
                    SPComm.Parameters["@AreaId"].Value = "";
                    SPComm.Parameters.Add(new SqlParameter("@division", SqlDbType.VarChar, 15, ParameterDirection.Input.ToString()));
                    SPComm.Parameters["@division"].Value = "";
                    // The new SPConn is never opened explicitly; Fill opens a closed connection
                    // itself and closes it again after reading.
                    da = new SqlDataAdapter();
                    da.SelectCommand = SPComm;

                    // After this, the DataSet passed on holds both DIST and TSM.
                    da.Fill(ds, "TSM");
                }
                WriteToLog("After Filling DataSet ", UserId);

                rptTitle = rptTitle.Replace("WISE:", "");
                rptTitle = rptTitle.Replace(":", "");

                rptName = UserName + "MTDYTDGrowth Report" + strSuffix;

                // Both the Excel and DASHBOARD exports reuse the "MTD Report" label.
                if (ExcelDataset == "Excel")
                    excel(ds, rptName, "MTD Report", rptTitle, format);
                else if (ExcelDataset == "DASHBOARD")
                {
                    rptName = "DASHBOARD_" + UserId;
                    excel(ds, "DASHBOARD_" + UserId, "MTD Report", rptTitle, "1");
                }
                else
                    dsDashBoard = ds;

                WriteToLog("executeMTDYTDAvailabilityStoredProcedure", "After Creating DataSet Or Excel For User " + UserId);

            }
            catch (Exception e)
            {
                // This single catch handles SQL and ODBC errors alike, and the log entry uses the
                // MTD report method's name.
                WriteToLog("executeMTDReportStoredProcedure", e.Message + " " + e.InnerException);


            }
            finally
            {
                SPConn.Close();
                // conn is closed here as well, so a failure between conn.Open and conn.Close does
                // not leave the ODBC connection open.
                conn.Close();
                SPComm.Dispose();
                WriteToLog("executeMTDReportStoredProcedure", " END ");
            }
        }

        /// <summary>
        /// Follows the same flow as the distributor status method, but calls
        /// dbo.prCurrentSalesStatus for the UserId field.
        /// </summary>
        private void executeCurrentSalesStatusStoredProcedure(string criteria, string ExcelDataset)
        {
            DataSet ds;
            string strSuffix = "";
            try
            {
                WriteToLog("executeCurrentSalesStatusStoredProcedure", "BEGIN ");
                DateTime dt1 = System.DateTime.Now;
                dt1 = DateTime.Parse(dt1.ToString());
                strSuffix = dt1.ToString("yyyyMMMddhhmmss");

                ds = new DataSet();

                SPConn = new SqlConnection(SqlConnectionString);
                SPComm = new SqlCommand("dbo.prCurrentSalesStatus", SPConn);
                SPComm.CommandTimeout = 0;
                SPComm.CommandText = "dbo.prCurrentSalesStatus";
                SPComm.CommandType = CommandType.StoredProcedure;
                SPComm.Parameters.Add(new SqlParameter("@UserId", SqlDbType.VarChar, 15, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@UserId"].Value = UserId;

                WriteToLog("executeCurrentSalesStatusStoredProcedure", "Before Executing Store Procedure For User " + UserId);
                SPConn.Open();
                WriteToLog("executeCurrentSalesStatusStoredProcedure", "After Executing Store Procedure For User " + UserId);
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = SPComm;
                //New Change For Timeout 
                da.SelectCommand.CommandTimeout = 0;
                da.Fill(ds);
                WriteToLog("After Filling DataSet for For User ", UserId);

                rptTitle = rptTitle.Replace("WISE:", "");
                rptTitle = rptTitle.Replace(":", "");

                rptName = UserName + "Current SalesStatus" + strSuffix;
                if (ExcelDataset == "Excel")
                    excel(ds, rptName, "Current Sales Status", rptTitle, format);
                else if (ExcelDataset == "DASHBOARD")
                {
                    rptName = "DASHBOARD_" + UserId;
                    excel(ds, "DASHBOARD_" + UserId, "Current Sales Status", rptTitle, "1");
                }
                else
                    DataGrid1 = ds.Tables[0];

                WriteToLog("executeCurrentSalesStatusStoredProcedure", "After Creating DataSet Or Excel For User " + UserId);
            }
            catch (SqlException eDB)
            {

                WriteToLog("executeCurrentSalesStatusStoredProcedure", eDB.Message + " " + eDB.InnerException);
            }
            catch (Exception e)
            {
                WriteToLog("executeCurrentSalesStatusStoredProcedure", e.Message + " " + e.InnerException);


            }
            finally
            {
                SPConn.Close();
                SPComm.Dispose();
                WriteToLog("executeCurrentSalesStatusStoredProcedure", " END ");
            }
        }

        /// <summary>
        /// Chooses between a specific and a generic current sales procedure for the UserId field
        /// and records the choice in uIdFlag. For DASHBOARD it does not export; it leaves the table
        /// in DataGrid1 under the name UserId + "_DASHBOARDHTML".
        /// </summary>
        private void executeCurrentSalesStatusParaStoredProcedure(string criteria, string ExcelDataset)
        {
            // getSettings runs before the try block, so failures there are not caught by this
            // method.
            string DashBoardSpecific = getSettings("DBOARDSPECIFIC");
            DataSet ds;
            string strSuffix = "";
            try
            {
                WriteToLog("executeCurrentSalesStatusParaStoredProcedure", "BEGIN ");
                DateTime dt1 = System.DateTime.Now;
                dt1 = DateTime.Parse(dt1.ToString());
                strSuffix = dt1.ToString("yyyyMMMddhhmmss");

                ds = new DataSet();

                SPConn = new SqlConnection(SqlConnectionString);
                // Contains is a plain substring test on the setting text. With a setting of
                // "U12,U34", UserId "U12" selects the specific procedure, and so does "U1".
                if (DashBoardSpecific.Contains(UserId))
                {
                    SPComm = new SqlCommand("dbo.prCurrentSalesStatusSpecific", SPConn);
                    SPComm.CommandTimeout = 0;
                    // uIdFlag is an instance field that records which procedure variant produced
                    // the current data.
                    uIdFlag = true;
                }
                else
                {
                    SPComm = new SqlCommand("dbo.prCurrentSalesStatusGeneric", SPConn);
                    SPComm.CommandTimeout = 0;
                    uIdFlag = false;
                }
                SPComm.CommandType = CommandType.StoredProcedure;
                SPComm.Parameters.Add(new SqlParameter("@UserId", SqlDbType.VarChar, 15, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@UserId"].Value = UserId;

                WriteToLog("executeCurrentSalesStatusParaStoredProcedure", "Before Executing Store Procedure For User " + UserId);
                SPConn.Open();
                WriteToLog("executeCurrentSalesStatusParaStoredProcedure", "After Executing Store Procedure For User " + UserId);
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = SPComm;
                // No second timeout is set on the adapter here, but SelectCommand is SPComm, whose
                // timeout is already 0.
                da.Fill(ds);
                WriteToLog("After Filling DataSet for For User ", UserId);

                rptTitle = rptTitle.Replace("WISE:", "");
                rptTitle = rptTitle.Replace(":", "");

                rptName = UserName + "Current SalesStatus" + strSuffix;
                if (ExcelDataset == "Excel")
                    excel(ds, rptName, "Current Sales Status", rptTitle, format);
                else if (ExcelDataset == "DASHBOARD")
                {
                    // Unlike the other methods, DASHBOARD here calls no excel export; the table
                    // and the fixed rptName are only left in the fields.
                    rptName = UserId + "_DASHBOARDHTML";
                    DataGrid1 = ds.Tables[0];
                }
                else
                    DataGrid1 = ds.Tables[0];

                WriteToLog("executeCurrentSalesStatusParaStoredProcedure", "After Creating DataSet Or Excel For User " + UserId);
            }
            catch (SqlException eDB)
            {

                WriteToLog("executeCurrentSalesStatusParaStoredProcedure", eDB.Message + " " + eDB.InnerException);
            }
            catch (Exception e)
            {
                WriteToLog("executeCurrentSalesStatusParaStoredProcedure", e.Message + " " + e.InnerException);


            }
            finally
            {
                SPConn.Close();
                SPComm.Dispose();
                WriteToLog("executeCurrentSalesStatusParaStoredProcedure", " END ");
            }
        }
        #endregion
    }
}
