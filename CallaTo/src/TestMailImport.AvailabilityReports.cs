/*
 * Runs seven database reports: brand availability, a user's customer universe, area jumping,
 * scheme clubbing, KF Ultra tracking, packwise availability and distributor re-order levels. Each
 * report's result is routed by the ExcelDataset argument. Every method follows the same path: it
 * builds inputs from the criteria argument and from class fields such as UserId, isDivision and
 * isCriteriaSingle, then fills a fresh DataSet through a SqlDataAdapter over the shared SPConn and
 * SPComm fields. It then tidies rptTitle, sets rptName and hands the data to an Excel writer, to
 * dsDashBoard, or to DataGrid1 or DataGrid2. Each method replaces SPConn and SPComm with new
 * objects and closes and disposes them in its finally block, so they only ever hold the report
 * currently running. Errors inside the try blocks are only logged, so the caller gets no
 * exception, and output fields are set only if every step before them succeeded.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Data.SqlClient;

namespace CallaTo
{
    public partial class TestMailImport
    {
        /// <summary>
        /// Builds the where clause from the isCriteriaSingle field and does not read the criteria
        /// argument. It sends that clause, UserId and isDivision to dbo.prBrandWiseAvailability.
        /// </summary>
        private void executeBrandWiseAvailabilityStoredProcedure(string criteria, string ExcelDataset)
        {
            DataSet DS;
            string fileName = "";
            string strTemp = "";

            try
            {
                // An empty isCriteriaSingle skips this block, so @WhereClause is sent as an empty
                // string.
                if (isCriteriaSingle != "")
                {
                    // Cuts strTemp back to the text before the first "and" that follows a "<=".
                    // When either search returns -1, strTemp is left whole.
                    int whereFirstPos = strTemp.IndexOf("<=");
                    int whereSecondPos = whereFirstPos >= 0 ? strTemp.IndexOf("and", whereFirstPos) : -1;
                    if (whereSecondPos >= 0)
                        strTemp = strTemp.Substring(0, whereSecondPos);
                    // Collapses doubled quotes only at list boundaries. For example, "in
                    // (''A'',''B'')" becomes "in ('A'',''B')": the inner doubled quotes stay. Both
                    // markers must be present or nothing changes. The field itself is rewritten,
                    // so later reports in this instance see the collapsed text.
                    if(isCriteriaSingle.Contains("(''") && isCriteriaSingle.Contains("'')"))
                    {
                        isCriteriaSingle = isCriteriaSingle.Replace("(''", "('");
                        isCriteriaSingle = isCriteriaSingle.Replace("'')", "')"); 
                    }

                    // The adjusted criteria are appended after whatever strTemp kept.
                    strTemp += isCriteriaSingle;
                }
                WriteToLog("executeBrandWiseAvailabilityStoredProcedure", "After While Condition");

                // The ToString and Parse round trip drops fractions of a second. The pattern then
                // gives a four-digit year, the month name abbreviated by the current culture, the
                // day, a 12-hour hour, minutes and seconds, with no separators.
                DateTime systemDate = System.DateTime.Now;
                systemDate = DateTime.Parse(systemDate.ToString());
                fileName = systemDate.ToString("yyyyMMMddhhmmss");

                
                DS = new DataSet();


                // New connection and command objects replace the shared fields on every call; the
                // finally block closes and disposes whatever these fields hold.
                SPConn = new SqlConnection(SqlConnectionString);
                SPComm = new SqlCommand("dbo.prBrandWiseAvailability", SPConn);
                // A timeout of 0 means the command waits without limit. The adapter's
                // SelectCommand set below is this same object, so its later timeout setting only
                // repeats this one.
                SPComm.CommandTimeout = 0;
                SPComm.CommandText = "dbo.prBrandWiseAvailability";
                SPComm.CommandType = CommandType.StoredProcedure;
                // All three inputs are sent as VarChar of declared size 2000.
                SPComm.Parameters.Add(new SqlParameter("@UserId", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@UserId"].Value = UserId;
                SPComm.Parameters.Add(new SqlParameter("@Division", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@Division"].Value = isDivision;
                SPComm.Parameters.Add(new SqlParameter("@WhereClause", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@WhereClause"].Value = strTemp;
                WriteToLog("executeBrandWiseAvailabilityStoredProcedure", "Before Executing Store Procedure For User " + UserId);
                // The connection opens here, but the procedure actually runs inside Fill below.
                // Because the connection is already open, Fill leaves it open, and the finally
                // block closes it.
                SPConn.Open();
                WriteToLog("executeBrandWiseAvailabilityStoredProcedure", "After Executing Store Procedure For User " + UserId);
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = SPComm;
                da.SelectCommand.CommandTimeout = 0;
                // With no table name given, Fill names the result tables Table, Table1 and so on.
                // The Excel path gets the whole set; the grid path gets only the first table.
                da.Fill(DS);
                WriteToLog("After Filling DataSet for For User ", UserId);

                // "WISE:" is removed before any other colon so the word does not survive. "BRAND
                // WISE:X" becomes "BRAND X", whereas stripping ":" first would leave "BRAND WISEX"
                // with nothing left to match.
                rptTitle = rptTitle.Replace("WISE:", "");
                rptTitle = rptTitle.Replace(":", "");
                // The report name is the user name, the fixed label and the timestamp joined with
                // no separators.
                rptName = UserName + "Brand Wise Availability" + fileName;

                // ExcelDataset is compared case-sensitively. "Excel" writes a workbook in the
                // class's format, "DASHBOARD" writes one with format "1", and any other value,
                // null included, puts the first result table in DataGrid1. If no result set came
                // back, DS.Tables[0] throws and the general catch below logs it.
                if (ExcelDataset == "Excel")
                    excel(DS, rptName, "Brand Wise Availability", rptTitle, format);
                else if (ExcelDataset == "DASHBOARD")
                {
                    // The dashboard name carries no timestamp, so every dashboard run for the same
                    // user produces the same name.
                    rptName = "DASHBOARD_" + UserId;
                    excel(DS, "DASHBOARD_" + UserId, "Brand Wise Availability", rptTitle, "1");
                }
                else
                    DataGrid1 = DS.Tables[0];
                WriteToLog("executeBrandWiseAvailabilityStoredProcedure", "After Creating DataSet Or Excel For User " + UserId);
            }
            catch (SqlException se)
            {
                // Logs the message and the inner exception. Convert.ToString turns a null inner
                // exception into an empty string, so the entry just ends with a space.
                WriteToLog("executeBrandWiseAvailabilityStoredProcedure", se.Message + " " + Convert.ToString(se.InnerException));
            }
            catch (Exception ee)
            {
                WriteToLog("executeBrandWiseAvailabilityStoredProcedure", ee.Message + " " + Convert.ToString(ee.InnerException));
            }
            finally
            {
                //Cleaning up stuff
                SPConn.Close();
                // Runs on success and failure alike, after the connection Close above, so the
                // command objects from this call are released before the method returns.
                SPComm.Dispose();
                WriteToLog("executeBrandWiseAvailabilityStoredProcedure", " END ");
            }
        }

        /// <summary>
        /// Ignores criteria. Lists name, area, licence and class data for customers linked through
        /// CUSTOMERDIVISIONSALESMAN to any user code returned by FNGETUSERCHILDREN for UserId. The
        /// output carries the label "MTD Report".
        /// </summary>
        private void executeTSEUniverseStoredProcedure(string criteria, string ExcelDataset)
        {
            DataSet DS;
            string fileName = "";

            try
            {
                WriteToLog("executeTSEUniverseStoredProcedure", "BEGIN ");
                DateTime systemDate = System.DateTime.Now;
                systemDate = DateTime.Parse(systemDate.ToString());
                fileName = systemDate.ToString("yyyyMMMddhhmmss");

                DS = new DataSet();
                //FNGETUSERCHILDREN
                SPConn = new SqlConnection(SqlConnectionString);
                // Unlike the other reports, this is inline SQL text, so CommandType keeps its Text
                // default and @UserId binds by name inside the nested IN subqueries.
                SPComm = new SqlCommand("SELECT NAME, AREA, LICENCETYPE, LICENCENO, CUSTOMERCLASS, ID AS CUSTID FROM vw_customermaster WHERE ID IN (SELECT CUSTOMERID FROM CUSTOMERDIVISIONSALESMAN WHERE USERID IN (SELECT USERCODE FROM FNGETUSERCHILDREN(@UserId)))", SPConn);
                SPComm.Parameters.Add(new SqlParameter("@UserId", SqlDbType.VarChar, 2000));
                // A null UserId is replaced with an empty string, so the query always gets a value
                // for @UserId.
                SPComm.Parameters["@UserId"].Value = UserId ?? "";

                SPComm.CommandTimeout = 0;
                // SPConn is never opened in this method: Fill opens the closed connection itself
                // and closes it when done. That leaves nothing open for the Close in finally to
                // shut.
                SqlDataAdapter da = new SqlDataAdapter(SPComm);
                da.SelectCommand = SPComm;
                da.SelectCommand.CommandTimeout = 0;
                da.Fill(DS);
                WriteToLog("After Filling DataSet for For User ", UserId);

                // Same title clean-up as the brand report: "WISE:" first, then any remaining
                // colons, each replaced by nothing.
                rptTitle = rptTitle.Replace("WISE:", "");
                rptTitle = rptTitle.Replace(":", "");
                rptName = UserName + "MTD Report" + fileName;

                if (ExcelDataset == "Excel")
                    excel(DS, rptName, "MTD Report", rptTitle, format);
                else if (ExcelDataset == "DASHBOARD")
                {
                    // As in the brand report, the dashboard path writes a workbook named only by
                    // user id, with format "1".
                    rptName = "DASHBOARD_" + UserId;
                    excel(DS, "DASHBOARD_" + UserId, "MTD Report", rptTitle, "1");
                }
                else
                    DataGrid1 = DS.Tables[0];
                WriteToLog("executeTSEUniverseStoredProcedure", "After Creating DataSet Or Excel For User " + UserId);
            }
            catch (SqlException se)
            {
                WriteToLog("executeTSEUniverseStoredProcedure", se.Message + " " + Convert.ToString(se.InnerException));
            }
            catch (Exception ee)
            {
                WriteToLog("executeTSEUniverseStoredProcedure", ee.Message + " " + Convert.ToString(ee.InnerException));
            }
            finally
            {
                //Cleaning up stuff
                SPConn.Close();
                SPComm.Dispose();
                WriteToLog("executeTSEUniverseStoredProcedure", " END ");
            }
        }

        private void executeAreaJumpingReportStoredProcedure(string criteria, string ExcelDataset)
        {
            DataSet DS;

            // s is never assigned again, so rptName is just the user name followed by the fixed
            // label.
            string s = "";
            try
            {
                WriteToLog("executeAreaJumpingReportStoredProcedure", " BEGIN ");
                DS = new DataSet();

                SPConn = new SqlConnection(SqlConnectionString);
                SPComm = new SqlCommand("prAreaJumping ", SPConn);
                SPComm.CommandTimeout = 0;
                SPComm.CommandText = "prAreaJumping";
                SPComm.CommandType = CommandType.StoredProcedure;
                WriteToLog("executeAreaJumpingReportStoredProcedure", "Before Setting Store Procedure Parameter");
                SPComm.Parameters.Add(new SqlParameter("@UserId", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@UserId"].Value = UserId;
                SPComm.Parameters.Add(new SqlParameter("@Division", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@Division"].Value = isDivision;
                SPComm.Parameters.Add(new SqlParameter("@FromDate", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@FromDate"].Value = MTDDate;

                WriteToLog("executeAreaJumpingReportStoredProcedure", "After Setting Store Procedure Parameter and Before Executing Store Procedure For User " + UserId);
                SPConn.Open();
                WriteToLog("executeAreaJumpingReportStoredProcedure", "After Executing Store Procedure For User " + UserId);
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = SPComm;
                da.SelectCommand.CommandTimeout = 0;
                // Naming the first table makes Fill call the result sets AreaJumpingReport,
                // AreaJumpingReport1 and so on.
                da.Fill(DS, "AreaJumpingReport");
                WriteToLog("After Filling DataSet For Area Jumping For User ", UserId);

                // Here the removed text becomes a space, so "BRAND WISE:X" turns into "BRAND  X"
                // with two spaces.
                rptTitle = rptTitle.Replace("WISE:", " ");
                rptTitle = rptTitle.Replace(":", " ");
                rptName = UserName + "AreaJumpingReport" + s;

                if (ExcelDataset == "Excel")
                    excel(DS, rptName, "Area Jumping Report", rptTitle, format);
                else if (ExcelDataset == "DASHBOARD")
                {
                    // The DataSet is kept in dsDashBoard for later use; nothing is written here.
                    dsDashBoard = DS;
                }
                else
                {
                    // Each table is copied because a DataTable can belong to only one DataSet, so
                    // adding DS's own table would throw. The loop counts down from the last index.
                    // With tables T0, T1 and T2, DataGrid2 ends up holding T2, T1, T0 in that
                    // order. DataGrid2 is a new DataSet on every such call.
                    if (DS.Tables.Count > 0)
                    {
                        DataGrid2 = new DataSet();
                        for (int i = DS.Tables.Count - 1; i > -1; i--)
                        {
                            DataGrid2.Tables.Add(DS.Tables[i].Copy());
                        }
                    }
                    else
                        DataGrid1 = DS.Tables[0];
                }
                WriteToLog("executeAreaJumpingReportStoredProcedure", "After Generating DatSet Or Excel For User " + UserId);
            }
            catch (SqlException se)
            {
                // Only the message is logged here, without the inner exception the two reports
                // above include.
                WriteToLog("executeAreaJumpingReportStoredProcedure", se.Message);
            }
            catch (Exception ee)
            {
                WriteToLog("executeAreaJumpingReportStoredProcedure", ee.Message);
            }
            finally
            {
                //Cleaning up stuff
                SPConn.Close();
                SPComm.Dispose();
                WriteToLog("Sales Analysis", " END ");
            }
        }

        private void executeSchemeClubbingReportStoredProcedure(string criteria, string ExcelDataset)
        {

            DataSet DS;
            int JC = 0;
            int PC = 0;

            // strSD is never assigned again, so rptName is only the user name and the fixed label.
            string strSD = "";
            string v_arrReportNameValueFormat = "";
            try
            {
                WriteToLog("executeSchemeClubbingReportStoredProcedure", " BEGIN ");

                WriteToLog("executeSchemeClubbingReportStoredProcedure", "Before While Condition");
                // An empty criteria skips every expansion, leaving the where clause as just
                // isCriteriaSingle. A null criteria throws here, and the general catch logs it.
                if (criteria.Length > 0)
                {
                    WriteToLog("executeSchemeClubbingReportStoredProcedure", "While Condition");
                    v_arrReportNameValueFormat = criteria;
                    // Every placeholder pair works the same way. Both tokens must be present, only
                    // the first occurrence of each is replaced, and each token becomes a space, a
                    // double quote, the value, a double quote and a space.
                    JC = v_arrReportNameValueFormat.IndexOf("{fryr}", 0, v_arrReportNameValueFormat.Length);
                    PC = v_arrReportNameValueFormat.IndexOf("{toyr}", 0, v_arrReportNameValueFormat.Length);
                    if (JC != -1 && PC != -1)
                    {
                        // getCurrentYear is called before currentYearFromDate and
                        // currentYearToDate are read on the next lines.
                        getCurrentYear();
                        v_arrReportNameValueFormat = v_arrReportNameValueFormat.Remove(JC, 6);
                        v_arrReportNameValueFormat = v_arrReportNameValueFormat.Insert(JC, " \"" + currentYearFromDate + "\" ");
                        // The "to" token is searched again because the insert above shifts all
                        // later text. With {fryr} at 10 and {toyr} at 20, a ten-character value
                        // adds 14 characters after removing 6, so {toyr} moves to 28.
                        PC = v_arrReportNameValueFormat.IndexOf("{toyr}", 0, v_arrReportNameValueFormat.Length);
                        v_arrReportNameValueFormat = v_arrReportNameValueFormat.Remove(PC, 6);
                        v_arrReportNameValueFormat = v_arrReportNameValueFormat.Insert(PC, " \"" + currentYearToDate + "\" ");
                    }

                    JC = 0;
                    PC = 0;

                    JC = v_arrReportNameValueFormat.IndexOf("{frmn}", 0, v_arrReportNameValueFormat.Length);
                    PC = v_arrReportNameValueFormat.IndexOf("{tomn}", 0, v_arrReportNameValueFormat.Length);
                    if (JC != -1 && PC != -1)
                    {
                        // getCurrentMonth comes before currentMonthFromDate and currentMonthToDate
                        // are read. The tokens are six characters long, matching the Remove
                        // length.
                        getCurrentMonth();
                        v_arrReportNameValueFormat = v_arrReportNameValueFormat.Remove(JC, 6);
                        v_arrReportNameValueFormat = v_arrReportNameValueFormat.Insert(JC, " \"" + currentMonthFromDate + "\" ");
                        PC = v_arrReportNameValueFormat.IndexOf("{tomn}", 0, v_arrReportNameValueFormat.Length);
                        v_arrReportNameValueFormat = v_arrReportNameValueFormat.Remove(PC, 6);
                        v_arrReportNameValueFormat = v_arrReportNameValueFormat.Insert(PC, " \"" + currentMonthToDate + "\" ");
                    }

                    JC = 0;
                    PC = 0;

                    JC = v_arrReportNameValueFormat.IndexOf("{frpyr}", 0, v_arrReportNameValueFormat.Length);
                    PC = v_arrReportNameValueFormat.IndexOf("{topyr}", 0, v_arrReportNameValueFormat.Length);
                    if (JC != -1 && PC != -1)
                    {
                        getPreviousYear();
                        // These tokens are seven characters long, so seven characters are removed
                        // instead of six.
                        v_arrReportNameValueFormat = v_arrReportNameValueFormat.Remove(JC, 7);
                        v_arrReportNameValueFormat = v_arrReportNameValueFormat.Insert(JC, " \"" + PreviousFromYear + "\" ");
                        PC = v_arrReportNameValueFormat.IndexOf("{topyr}", 0, v_arrReportNameValueFormat.Length);
                        v_arrReportNameValueFormat = v_arrReportNameValueFormat.Remove(PC, 7);
                        v_arrReportNameValueFormat = v_arrReportNameValueFormat.Insert(PC, " \"" + PreviousToYear + "\" ");
                    }

                    JC = 0;
                    PC = 0;

                    JC = v_arrReportNameValueFormat.IndexOf("{frpmn}", 0, v_arrReportNameValueFormat.Length);
                    PC = v_arrReportNameValueFormat.IndexOf("{topmn}", 0, v_arrReportNameValueFormat.Length);
                    if (JC != -1 && PC != -1)
                    {
                        // getPreviousMonth comes before PreviousFromMonth and PreviousToMonth are
                        // read. The token length is seven again.
                        getPreviousMonth();
                        v_arrReportNameValueFormat = v_arrReportNameValueFormat.Remove(JC, 7);
                        v_arrReportNameValueFormat = v_arrReportNameValueFormat.Insert(JC, " \"" + PreviousFromMonth + "\" ");
                        PC = v_arrReportNameValueFormat.IndexOf("{topmn}", 0, v_arrReportNameValueFormat.Length);
                        v_arrReportNameValueFormat = v_arrReportNameValueFormat.Remove(PC, 7);
                        v_arrReportNameValueFormat = v_arrReportNameValueFormat.Insert(PC, " \"" + PreviousToMonth + "\" ");
                    }

                    JC = 0;
                    PC = 0;

                    // The start token carries a day count, as in "{frndt,30}", and the end token
                    // must be the fixed "{tondt,0}".
                    JC = v_arrReportNameValueFormat.IndexOf("{frndt,", 0, v_arrReportNameValueFormat.Length);
                    PC = v_arrReportNameValueFormat.IndexOf("{tondt,0", 0, v_arrReportNameValueFormat.Length);
                    if (JC != -1 && PC != -1)
                    {

                        int tempST;
                        int tempET;

                        // Both searches start at JC, so commas or braces earlier in the text are
                        // skipped. For "{frndt,30}" at JC, the comma is at JC+6, the brace at
                        // JC+9, and strDays is "30".
                        tempST = v_arrReportNameValueFormat.IndexOf(",", JC, v_arrReportNameValueFormat.Length - JC);
                        tempET = v_arrReportNameValueFormat.IndexOf("}", JC, v_arrReportNameValueFormat.Length - JC);
                        string strDays = v_arrReportNameValueFormat.Substring(tempST + 1, (tempET) - (tempST + 1));

                        // Trim lets "{frndt, 30}" parse too. A non-numeric count throws
                        // FormatException, which the general catch logs, so the procedure never
                        // runs. getLastNDays comes before FromNDays and ToNDays are read.
                        getLastNDays(Int32.Parse(strDays.Trim()));
                        // The removed length is the distance from JC to the closing brace plus
                        // one, so "{frndt,30}" loses all 10 characters.
                        v_arrReportNameValueFormat = v_arrReportNameValueFormat.Remove(JC, (tempET) - (JC) + 1);
                        v_arrReportNameValueFormat = v_arrReportNameValueFormat.Insert(JC, " \"" + FromNDays + "\" ");
                        PC = v_arrReportNameValueFormat.IndexOf("{tondt,0}", 0, v_arrReportNameValueFormat.Length);
                        // The end token is always exactly nine characters, since its count is
                        // fixed at 0.
                        v_arrReportNameValueFormat = v_arrReportNameValueFormat.Remove(PC, 9);
                        v_arrReportNameValueFormat = v_arrReportNameValueFormat.Insert(PC, " \"" + ToNDays + "\" ");
                    }

                    JC = 0;
                    PC = 0;

                    JC = v_arrReportNameValueFormat.IndexOf("{frwk}", 0, v_arrReportNameValueFormat.Length);
                    PC = v_arrReportNameValueFormat.IndexOf("{towk}", 0, v_arrReportNameValueFormat.Length);
                    if (JC != -1 && PC != -1)
                    {
                        // getCurrentWeek comes before CurrentWeekFrom and CurrentWeekTo are read.
                        getCurrentWeek();
                        v_arrReportNameValueFormat = v_arrReportNameValueFormat.Remove(JC, 6);
                        v_arrReportNameValueFormat = v_arrReportNameValueFormat.Insert(JC, " \"" + CurrentWeekFrom + "\" ");
                        PC = v_arrReportNameValueFormat.IndexOf("{towk}", 0, v_arrReportNameValueFormat.Length);
                        v_arrReportNameValueFormat = v_arrReportNameValueFormat.Remove(PC, 6);
                        v_arrReportNameValueFormat = v_arrReportNameValueFormat.Insert(PC, " \"" + CurrentWeekTo + "\" ");
                    }

                    JC = 0;
                    PC = 0;

                    JC = v_arrReportNameValueFormat.IndexOf("{frpwk}", 0, v_arrReportNameValueFormat.Length);
                    PC = v_arrReportNameValueFormat.IndexOf("{topwk}", 0, v_arrReportNameValueFormat.Length);
                    if (JC != -1 && PC != -1)
                    {
                        // getPreviousWeek comes before PreviousWeekFrom and PreviousWeekTo are
                        // read. These tokens are seven characters long.
                        getPreviousWeek();
                        v_arrReportNameValueFormat = v_arrReportNameValueFormat.Remove(JC, 7);
                        v_arrReportNameValueFormat = v_arrReportNameValueFormat.Insert(JC, " \"" + PreviousWeekFrom + "\" ");
                        PC = v_arrReportNameValueFormat.IndexOf("{topwk}", 0, v_arrReportNameValueFormat.Length);
                        v_arrReportNameValueFormat = v_arrReportNameValueFormat.Remove(PC, 7);
                        v_arrReportNameValueFormat = v_arrReportNameValueFormat.Insert(PC, " \"" + PreviousWeekTo + "\" ");
                    }
                }
                WriteToLog("executeSchemeClubbingReportStoredProcedure", "After While Condition");

                DS = new DataSet();

                SPConn = new SqlConnection(SqlConnectionString);
                SPComm = new SqlCommand("prSchemeClubbing ", SPConn);
                SPComm.CommandTimeout = 0;
                SPComm.CommandText = "prSchemeClubbing";
                SPComm.CommandType = CommandType.StoredProcedure;
                WriteToLog("executeSchemeClubbingReportStoredProcedure", "Before Setting Store Procedure Parameter");
                SPComm.Parameters.Add(new SqlParameter("@UserId", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@UserId"].Value = UserId;
                SPComm.Parameters.Add(new SqlParameter("@ItemType", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@ItemType"].Value = isDivision;
                SPComm.Parameters.Add(new SqlParameter("@WhereClause", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));

                // Collapses the boundary doubled quotes in the shared field before it is appended,
                // as the brand report does.
                if (isCriteriaSingle.Contains("(''") && isCriteriaSingle.Contains("'')"))
                {
                    isCriteriaSingle = isCriteriaSingle.Replace("(''", "('");
                    isCriteriaSingle = isCriteriaSingle.Replace("'')", "')");
                }
                // Everything up to and including the first ':' is dropped; with no colon, IndexOf
                // gives -1 and the whole text is kept. For example, "Club:Date between {frmn} and
                // {tomn}" sends "Date between", the two quoted month dates joined by "and", then
                // isCriteriaSingle.
                SPComm.Parameters["@WhereClause"].Value = v_arrReportNameValueFormat.Substring(v_arrReportNameValueFormat.IndexOf(':') + 1) + isCriteriaSingle;

                WriteToLog("executeSchemeClubbingReportStoredProcedure", "After Setting Store Procedure Parameter and Before Executing Store Procedure For User " + UserId);
                SPConn.Open();
                WriteToLog("executeSchemeClubbingReportStoredProcedure", "After Executing Store Procedure For User " + UserId);
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = SPComm;
                da.SelectCommand.CommandTimeout = 0;
                // The result sets become tables SchemeClubbingReport, SchemeClubbingReport1 and so
                // on.
                da.Fill(DS, "SchemeClubbingReport");
                WriteToLog("After Filling DataSet For Scheme Clubbing For User ", UserId);

                rptTitle = rptTitle.Replace("WISE:", " ");
                rptTitle = rptTitle.Replace(":", " ");
                rptName = UserName + "SchemeClubbingReport" + strSD;

                if (ExcelDataset == "Excel")
                    excel(DS, rptName, "Scheme Clubbing Report", rptTitle, format);
                else if (ExcelDataset == "DASHBOARD")
                {
                    // The DataSet is kept for dashboard use; no workbook is written.
                    dsDashBoard = DS;
                }
                else
                    DataGrid1 = DS.Tables[0];
                WriteToLog("executeSchemeClubbingReportStoredProcedure", "After Generating DatSet Or Excel For User " + UserId);
            }
            catch (SqlException se)
            {
                WriteToLog("executeSchemeClubbingReportStoredProcedure", se.Message);
            }
            catch (Exception ee)
            {
                WriteToLog("executeSchemeClubbingReportStoredProcedure", ee.Message);
            }
            finally
            {
                //Cleaning up stuff
                SPConn.Close();
                SPComm.Dispose();
                WriteToLog("Sales Analysis", " END ");
            }
        }

        /// <summary>
        /// Sends only the CustomerId part of isCriteriaSingle, with UserId, to SP_KFUltraTracking.
        /// The Excel path goes through excelNewBrand instead of excel.
        /// </summary>
        private void executeKFUltraTrackingReportStoredProcedure(string criteria, string ExcelDataset)
        {

            DataSet DS;
            string fileName = "";
            string strTemp = "";

            // The collapse runs before the cut below, so the kept tail already has single quotes
            // at its list boundaries.
            if (isCriteriaSingle.Contains("(''") && isCriteriaSingle.Contains("'')"))
            {
                isCriteriaSingle = isCriteriaSingle.Replace("(''", "('");
                isCriteriaSingle = isCriteriaSingle.Replace("'')", "')");
            }

            // Keeps the text from the first "and CustomerId" to the end. For example, "and Brand
            // in ('X') and CustomerId in ('C1')" becomes "and CustomerId in ('C1')". Without that
            // phrase, @WhereClause stays empty.
            if (isCriteriaSingle.Contains("and CustomerId"))
                strTemp = isCriteriaSingle.Substring(isCriteriaSingle.IndexOf("and CustomerId"));

            OdbcCommand cmd = null;
            OdbcDataReader dr = null;
            string criteria1 = "";

            // This lookup runs before the try block, so an ODBC failure reaches the caller instead
            // of the log, and SPConn and SPComm have not yet been replaced.
            conn = new OdbcConnection(connectionString);
            conn.Open();
            // ODBC binds ? placeholders by position, so the name "@Id" only labels the parameter.
            // A null pubReportId is sent as an empty string.
            criteria1 = "Select criteria From favouriteReport Where Id = ?";
            cmd = new OdbcCommand(criteria1, conn);
            cmd.Parameters.AddWithValue("@Id", pubReportId ?? "");
            dr = cmd.ExecuteReader();
            string v_criteria = "";
            // Only the first matching row is read. With no row, v_criteria stays empty.
            if (dr.Read())
                v_criteria = dr["criteria"].ToString();
            conn.Close();

            try
            {
                WriteToLog(" executeKFUltraTrackingReportStoredProcedure", " BEGIN ");

                DS = new DataSet();

                SPConn = new SqlConnection(SqlConnectionString);
                SPComm = new SqlCommand("SP_KFUltraTracking ", SPConn);


                SPComm.CommandTimeout = 0;
                SPComm.CommandText = "SP_KFUltraTracking";
                SPComm.CommandType = CommandType.StoredProcedure;
                WriteToLog(" executeKFUltraTrackingReportStoredProcedure", "Before Setting Store Procedure Parameter");
                SPComm.Parameters.Add(new SqlParameter("@UserId", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@UserId"].Value = UserId;
                SPComm.Parameters.Add(new SqlParameter("@WhereClause", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@WhereClause"].Value = strTemp;

                WriteToLog(" executeKFUltraTrackingReportStoredProcedure", "After Setting Store Procedure Parameter and Before Executing Store Procedure For User " + UserId);
                SPConn.Open();
                // The timeout is already 0 from above; the adapter below uses this same command,
                // so no timeout limit applies to Fill either.
                SPComm.CommandTimeout = 0;
                WriteToLog(" executeKFUltraTrackingReportStoredProcedure", "After Executing Store Procedure For User " + UserId);
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = SPComm;
                // The result sets become tables KFUltraTrackingReport, KFUltraTrackingReport1 and
                // so on.
                da.Fill(DS, "KFUltraTrackingReport");
                WriteToLog("After Filling DataSet For KFUltraTrackingReport For User ", UserId);

                rptTitle = rptTitle.Replace("WISE:", " ");
                rptTitle = rptTitle.Replace(":", " ");
                // fileName is never given a timestamp in this method, so rptName is only the user
                // name and label.
                rptName = UserName + "KFUltraTrackingReport" + fileName;

                if (ExcelDataset == "Excel")
                    excelNewBrand(DS, rptName, "KFUltra Tracking Report", rptTitle, format);
                else if (ExcelDataset == "DASHBOARD")
                {
                    dsDashBoard = DS;
                }
                else
                    DataGrid1 = DS.Tables[0];
                WriteToLog(" executeKFUltraTrackingReportStoredProcedure", "After Generating DatSet Or Excel For User " + UserId);
            }
            catch (SqlException se)
            {
                WriteToLog(" executeKFUltraTrackingReportStoredProcedure", se.Message);
            }
            catch (Exception ee)
            {
                WriteToLog(" executeKFUltraTrackingReportStoredProcedure", ee.Message);
            }
            finally
            {
                //Cleaning up stuff
                SPConn.Close();
                SPComm.Dispose();
                WriteToLog(" KFUltraTrackingReport ", " END ");
            }
        }

        /// <summary>
        /// Expects criteria as three underscore-separated parts: target from date, target to date
        /// and where clause. It passes them with UserId to dbo.SP_PackwiseAvailability.
        /// </summary>
        private void executePackwiseAvailabilityStoredProcedure(string criteria, string ExcelDataset)
        {
            DataSet DS;
            string fileName = "";

            try
            {
                string rptCritera = criteria;
                // "F_T_W" gives F, T and W. Extra underscores split the clause too: "F_T_and
                // Pack_Size = 1" sends only "and Pack" as @WhereClause. Fewer than three parts
                // throws IndexOutOfRangeException on the args reads below, which the general catch
                // logs.
                string[] args = rptCritera.Split('_');
                WriteToLog("executeSP_PackwiseAvailabilityStoredProcedure", "BEGIN ");
                DateTime systemDate = System.DateTime.Now;
                systemDate = DateTime.Parse(systemDate.ToString());
                fileName = systemDate.ToString("yyyyMMMddhhmmss");

                DS = new DataSet();
                SPConn = new SqlConnection(SqlConnectionString);
                SPComm = new SqlCommand("dbo.SP_PackwiseAvailability", SPConn);
                SPComm.CommandTimeout = 0;
                SPComm.CommandText = "dbo.SP_PackwiseAvailability";
                SPComm.CommandType = CommandType.StoredProcedure;
                // Declared sizes differ here: 15 for the user id, 100 for each date and 1000 for
                // the where clause.
                SPComm.Parameters.Add(new SqlParameter("@UserId", SqlDbType.VarChar, 15, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@UserId"].Value = UserId;
                SPComm.Parameters.Add(new SqlParameter("@TargetFromDate", SqlDbType.VarChar, 100, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@TargetFromDate"].Value = args[0];
                SPComm.Parameters.Add(new SqlParameter("@TargetToDate", SqlDbType.VarChar, 100, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@TargetToDate"].Value = args[1];
                SPComm.Parameters.Add(new SqlParameter("@WhereClause", SqlDbType.VarChar, 1000, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@WhereClause"].Value = args[2];
                WriteToLog("executeSP_PackwiseAvailabilityStoredProcedure", "Before Executing Store Procedure For User " + UserId);
                SPConn.Open();
                WriteToLog("executeSP_PackwiseAvailabilityStoredProcedure", "After Executing Store Procedure For User " + UserId);
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = SPComm;
                da.SelectCommand.CommandTimeout = 0;
                da.Fill(DS);
                WriteToLog("After Filling DataSet for For User ", UserId);

                rptTitle = rptTitle.Replace("WISE:", "");
                rptTitle = rptTitle.Replace(":", "");
                rptName = UserName + "Packwise Availability Report" + fileName;

                // Excel output uses the packwise-specific writer, while the dashboard path uses
                // the generic excel writer with format "1".
                if (ExcelDataset == "Excel")
                    excelPackwiseAvailability(DS, rptName, "Packwise Availability Report", rptTitle, format);
                else if (ExcelDataset == "DASHBOARD")
                {
                    rptName = "DASHBOARD_" + UserId;
                    excel(DS, "DASHBOARD_" + UserId, "Packwise Availability Report", rptTitle, "1");
                }
                else
                    DataGrid1 = DS.Tables[0];
                WriteToLog("executeSP_PackwiseAvailabilityStoredProcedure", "After Creating DataSet Or Excel For User " + UserId);
            }
            catch (SqlException se)
            {
                WriteToLog("executeSP_PackwiseAvailabilityStoredProcedure", se.Message + " " + Convert.ToString(se.InnerException));
            }
            catch (Exception ee)
            {
                WriteToLog("executeSP_PackwiseAvailabilityStoredProcedure", ee.Message + " " + Convert.ToString(ee.InnerException));
            }
            finally
            {
                //Cleaning up stuff
                SPConn.Close();
                SPComm.Dispose();
                WriteToLog("executeSP_PackwiseAvailabilityStoredProcedure", " END ");
            }
        }

        private void executeDistributorReOrderLevel(string criteria, string ExcelDataset)
        {

            DataSet DS;
            string fileName = "";

            conn = new OdbcConnection(connectionString);

            // Splits on single spaces, so "D:101 A:x S:2 U:CS" gives four key:value tokens. Double
            // spaces produce empty tokens that shift the later indexes.
            string[] arrCriteria = criteria.Trim().Split(' ');

            string v_AsOnDate;
            DateTime TodaysDate = DateTime.Today.Date;
            // The month name in dd-MMM-yyyy follows the current culture.
            v_AsOnDate = TodaysDate.ToString("dd-MMM-yyyy");

            try
            {
                WriteToLog(" executeDistributorReOrderLevel", " BEGIN ");

                DS = new DataSet();
                SPConn = new SqlConnection(SqlConnectionString);
                SPComm = new SqlCommand("prDistReOrderLevelReport ", SPConn);

                SPComm.CommandTimeout = 0;
                SPComm.CommandText = "prDistReOrderLevelReport ";
                SPComm.CommandType = CommandType.StoredProcedure;
                WriteToLog(" executeDistributorReOrderLevel", "Before Setting Store Procedure Parameter");
                SPComm.Parameters.Add(new SqlParameter("@UserId", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@UserId"].Value = UserId;
                SPComm.Parameters.Add(new SqlParameter("@DistributorId", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
                // Each value is the text after its token's first colon; a token without a colon is
                // passed whole. Token 0 is the distributor id.
                SPComm.Parameters["@DistributorId"].Value = arrCriteria[0].Substring(arrCriteria[0].IndexOf(':') + 1);

                SPComm.Parameters.Add(new SqlParameter("@AsOnDate", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@AsOnDate"].Value = v_AsOnDate;

                SPComm.Parameters.Add(new SqlParameter("@StockNorm", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
                // Token 2 supplies the stock norm. If there are fewer than four tokens, this read
                // throws and the error is logged.
                SPComm.Parameters["@StockNorm"].Value = arrCriteria[2].Substring(arrCriteria[2].IndexOf(':') + 1);

                SPComm.Parameters.Add(new SqlParameter("@StrUOM", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
                // Token 3 supplies the unit of measure, which the Excel title also shows.
                SPComm.Parameters["@StrUOM"].Value = arrCriteria[3].Substring(arrCriteria[3].IndexOf(':') + 1);

                WriteToLog(" executeDistributorReOrderLevel", "After Setting Store Procedure Parameter and Before Executing Store Procedure For User " + UserId);
                SPConn.Open();
                SPComm.CommandTimeout = 0;
                WriteToLog(" executeDistributorReOrderLevel", "After Executing Store Procedure For User " + UserId);
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = SPComm;
                da.SelectCommand.CommandTimeout = 0;
                // The result sets become tables DistReOrderLevelReport, DistReOrderLevelReport1
                // and so on.
                da.Fill(DS, "DistReOrderLevelReport");
                WriteToLog("After Filling DataSet For DistributorFileUploadStatus For User ", UserId);

                rptTitle = rptTitle.Replace("WISE:", " ");
                rptTitle = rptTitle.Replace(":", " ");
                rptName = UserName + "DistReOrderLevelReport" + fileName;

                int tblCnt = DS.Tables[0].Columns.Count;
                // The Excel title shows token 1's value as the as-on date, while the procedure
                // received today's date in @AsOnDate.
                if (ExcelDataset == "Excel")
                    excel(DS, rptName, "Distributor Re-Order Level", "As On Date: " + arrCriteria[1].Substring(arrCriteria[1].IndexOf(':') + 1) + ", UOM: " + arrCriteria[3].Substring(arrCriteria[3].IndexOf(':') + 1), format);
                else if (ExcelDataset == "DASHBOARD")
                {
                    // The DataSet is kept for dashboard use; no workbook is written.
                    dsDashBoard = DS;
                }
                else
                    DataGrid1 = DS.Tables[0];
                WriteToLog(" executeDistributorReOrderLevel", "After Generating DatSet Or Excel For User " + UserId);
            }
            catch (SqlException se)
            {
                WriteToLog(" executeDistributorFileUploadStatus", se.Message);
            }
            catch (Exception ee)
            {
                WriteToLog(" executeDistributorFileUploadStatus", ee.Message);
            }
            finally
            {
                //Cleaning up stuff
                SPConn.Close();
                // Releases the command whichever way the report ended, after the connection Close
                // above.
                SPComm.Dispose();
                WriteToLog(" DistributorFileUploadStatus ", " END ");
            }
        }

    }
}
