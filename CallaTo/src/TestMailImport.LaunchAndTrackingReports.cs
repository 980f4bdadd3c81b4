/*
 * Builds the data for several reports by running a SQL Server stored procedure, or one SQL command
 * text, into a DataSet. Each method turns a criteria string (the argument, or the saved criteria
 * of favourite report pubReportId read over ODBC) into parameter values. It fills the DataSet and
 * routes the result by ExcelDataset: "Excel" hands it to an Excel writer, "DASHBOARD" stores it in
 * dsDashBoard, and any other value puts the first table in DataGrid1. The methods share instance
 * state, including SPConn, SPComm, conn, rptTitle, rptName, UserId, UserName and format.
 * Exceptions thrown inside the try blocks are written to WriteToLog and not rethrown, so the
 * caller sees failure only in the log.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Data.Odbc;
using System.Web.UI.WebControls;
using System.IO;
using System.Web.UI;
using System.Web;



    namespace CallaTo
    {
        public partial class TestMailImport
        {

            /// <summary>
            /// Runs prDistributorFileUploadStatus. criteria has the form
            /// "lastNDays,state,branch,type,group,distributor", optionally followed by "_" and a
            /// from-date. For example, "'30','5','12','1','2','99'_X" gives lastNDays "30", stateid
            /// "5", branchid "12", distypeids "1", distgroupids "2", distid "99" and fromdate "X".
            /// Without "_", fromdate stays empty and the whole string is the comma list.
            /// </summary>
            private void executeDistributorFileUploadStatus(string criteria, string ExcelDataset)
            {
                DataSet ds;
                string stfilter = "";
                string newcode = "";
                OdbcCommand cmd1 = null;
                OdbcDataReader reader1 = null;
                string sqlCmd = "";
                this.conn = new OdbcConnection(this.connectionString);

                string lastNDays = string.Empty;
                string[] strArray;
                string fromdate = "";
                string stateid = string.Empty;
                string branchid = string.Empty;
                string distypeids = string.Empty;
                string distgroupids = string.Empty;
                string distid = string.Empty;

                // Split('_') runs before the try, but Contains guarantees at least two pieces, so
                // both indexes exist. Any pieces after the second are ignored.
                if (criteria.Contains("_"))
                {
                    string[] arCriteria = criteria.Split('_');
                    lastNDays = arCriteria[0];
                    fromdate = arCriteria[1];
                }
                else
                    lastNDays = criteria;

                try
                {
                    // The comma list must have at least six fields. With fewer, the indexing
                    // throws IndexOutOfRangeException, which the catch below logs. Trim('\'')
                    // removes only single quotes at the ends of each field; spaces around commas
                    // are kept.
                    if (!string.IsNullOrEmpty(lastNDays))
                    {
                    
                        strArray = lastNDays.Split(',');
                        lastNDays =  strArray[0].Trim('\'');
                        stateid =  strArray[1].Trim('\'');
                        branchid =  strArray[2].Trim('\'');
                        distypeids =  strArray[3].Trim('\'');
                        distgroupids = strArray[4].Trim('\'');
                        distid = strArray[5].Trim('\'');
                    }

                    WriteToLog(" executeDistributorFileUploadStatus", " BEGIN ");

                    ds = new DataSet();

                    // SPConn and SPComm are shared fields replaced on every call. The finally
                    // block closes and disposes whatever they hold when this method ends.
                    SPConn = new SqlConnection(SqlConnectionString);

                    SPComm = new SqlCommand("prDistributorFileUploadStatus ", SPConn);
                    SPComm.CommandTimeout = 0;

                    SPComm.CommandText = "prDistributorFileUploadStatus ";
                    SPComm.CommandType = CommandType.StoredProcedure;

                    WriteToLog(" executeDistributorFileUploadStatus", "Before Setting Store Procedure Parameter");

                    // This SqlParameter overload takes a source column name as its fourth
                    // argument, so ParameterDirection.Input.ToString() sets SourceColumn to
                    // "Input". Direction stays at its default of Input. All values are sent as
                    // VarChar of up to 2000 characters.
                    SPComm.Parameters.Add(new SqlParameter("@UserId", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
                    SPComm.Parameters["@UserId"].Value = UserId;

                    SPComm.Parameters.Add(new SqlParameter("@fromDate", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
                    SPComm.Parameters["@fromDate"].Value = fromdate;

                    SPComm.Parameters.Add(new SqlParameter("@lastNDays", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
                    SPComm.Parameters["@lastNDays"].Value = lastNDays;

                    SPComm.Parameters.Add(new SqlParameter("@StateId", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
                    SPComm.Parameters["@StateId"].Value = stateid;

                    SPComm.Parameters.Add(new SqlParameter("@BranchId", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
                    SPComm.Parameters["@BranchId"].Value = branchid;

                    SPComm.Parameters.Add(new SqlParameter("@DistributorTypeId", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
                    SPComm.Parameters["@DistributorTypeId"].Value = distypeids;

                    SPComm.Parameters.Add(new SqlParameter("@DistributorGroupId", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
                    SPComm.Parameters["@DistributorGroupId"].Value = distgroupids;

                    SPComm.Parameters.Add(new SqlParameter("@Distributor", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
                    SPComm.Parameters["@Distributor"].Value = distid;
                   

                    WriteToLog(" executeDistributorFileUploadStatus", "After Setting Store Procedure Parameter and Before Executing Store Procedure For User " + UserId);

                    // Opening the connection before Fill makes the adapter leave it open after
                    // filling. That is why the finally block must close it. The procedure actually
                    // runs inside Fill, not at this point.
                    SPConn.Open();
                    SPComm.CommandTimeout = 0;

                    WriteToLog(" executeDistributorFileUploadStatus", "After Executing Store Procedure For User " + UserId);

                    SqlDataAdapter da = new SqlDataAdapter();
                    da.SelectCommand = SPComm;
                    da.SelectCommand.CommandTimeout = 0;
                    // The first result set becomes table "DistributorFileUploadStatus", which
                    // ds.Tables[0] reads below. Any further result sets are added as extra tables
                    // with numbered names.
                    da.Fill(ds, "DistributorFileUploadStatus");

                    WriteToLog("After Filling DataSet For DistributorFileUploadStatus For User ", UserId);

                    // The order of these replacements matters. "WISE:" must be removed before the
                    // colons are blanked, or it would never match. For example, "STATE WISE:
                    // Sales:Q" becomes "STATE   Sales Q". The change is written back to the shared
                    // rptTitle field.
                    rptTitle = rptTitle.Replace("WISE:", " ");
                    rptTitle = rptTitle.Replace(":", " ");

                    // newcode is always empty here, so the name is UserName followed by the fixed
                    // report label.
                    rptName = UserName + "DistributorFileUploadStatus" + newcode;
                    // The last argument to the Excel writer is the column count minus ten. For
                    // example, 25 columns pass 15, and fewer than ten columns pass a negative
                    // number.
                    int cols = ds.Tables[0].Columns.Count;
                    // "Excel" and "DASHBOARD" are compared case-sensitively. Any other value,
                    // including null, sends the first table to DataGrid1.
                    if (ExcelDataset == "Excel")
                        excelNewBrandParaZENLALOR(ds, rptName, "Distributor File Upload Status", rptTitle, format, "", " : ACTUAL SECONDARY SALES ", cols - 10);
                    else if (ExcelDataset == "DASHBOARD")
                        dsDashBoard = ds;
                    else
                        DataGrid1 = ds.Tables[0];


                    WriteToLog(" executeDistributorFileUploadStatus", "After Generating DatSet Or Excel For User " + UserId);
                }
                catch (SqlException ex)
                {

                    WriteToLog(" executeDistributorFileUploadStatus", ex.Message);
                }

                catch (Exception ex)
                {

                    WriteToLog(" executeDistributorFileUploadStatus", ex.Message);

                }

                finally
                {
                    // Runs on success and after a logged exception alike, so the end marker is
                    // always logged unless closing itself throws.
                    SPConn.Close();
                    SPComm.Dispose();
                    WriteToLog(" DistributorFileUploadStatus ", " END ");
                }
            }

            /// <summary>
            /// Runs SP_TalnerexLaunchingFlagExeSummary using positional fields of the criteria
            /// argument split on "_". The ODBC lookups of the user's Branchid and of the favourite
            /// report run before the try block. An error there, including ExecuteScalar returning
            /// null for an unknown user, propagates to the caller instead of being logged.
            /// </summary>
            private void executeProductLaunchingTalnerex(string criteria, string ExcelDataset)
            {
                DataSet ds;
                string stfilter = "";
                string newcode = "";
                OdbcCommand cmd1 = null;
                OdbcDataReader reader1 = null;
                string sqlCmd = "";
                this.conn = new OdbcConnection(this.connectionString);
                this.conn.Open();

                OdbcCommand cmdprcStrItm = new OdbcCommand("select Branchid from usermaster where id=?", conn);
                cmdprcStrItm.Parameters.AddWithValue("@id", this.UserId ?? string.Empty);
                string prcStrItmCode = cmdprcStrItm.ExecuteScalar().ToString();

                sqlCmd = "Select criteria From favouriteReport Where Id = ?";
                cmd1 = new OdbcCommand(sqlCmd, conn);
                cmd1.Parameters.AddWithValue("@Id", pubReportId ?? string.Empty);
                reader1 = cmd1.ExecuteReader();
                reader1.Read();
                this.conn.Close();
               
                // The split needs at least twenty fields because index 19 is read. Fields 0, 1, 6
                // to 12 and 14 to 19 are used; fields 2 to 5 and 13 are not read here. Too few
                // fields throw inside the try and are only logged.
                string originalCritiria = criteria; 
                string[] strArray = originalCritiria.Split('_');

                try
                {
                    WriteToLog(" executeProductLaunchingTalnerex", " BEGIN ");

                    ds = new DataSet();

                    SPConn = new SqlConnection(SqlConnectionString);

                    SPComm = new SqlCommand("SP_TalnerexLaunchingFlagExeSummary ", SPConn);
                    SPComm.CommandTimeout = 0;

                    SPComm.CommandText = "SP_TalnerexLaunchingFlagExeSummary ";
                    SPComm.CommandType = CommandType.StoredProcedure;

                    WriteToLog(" executeProductLaunchingTalnerex", "Before Setting Store Procedure Parameter");
                    SPComm.Parameters.Add(new SqlParameter("@UserId", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
                    SPComm.Parameters["@UserId"].Value = UserId;

                    SPComm.Parameters.Add(new SqlParameter("@BenchmarkBrand", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
                    SPComm.Parameters["@BenchmarkBrand"].Value = strArray[0]; 

                    SPComm.Parameters.Add(new SqlParameter("@BrandName", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
                    SPComm.Parameters["@BrandName"].Value = strArray[1]; 

                    SPComm.Parameters.Add(new SqlParameter("@MainSKU", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
                    SPComm.Parameters["@MainSKU"].Value = strArray[14];

                    SPComm.Parameters.Add(new SqlParameter("@MainSKUName", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
                    SPComm.Parameters["@MainSKUName"].Value = strArray[15];

                    SPComm.Parameters.Add(new SqlParameter("@YTDSKU", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
                    SPComm.Parameters["@YTDSKU"].Value = strArray[16];

                    SPComm.Parameters.Add(new SqlParameter("@YTDSKUName", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
                    SPComm.Parameters["@YTDSKUName"].Value = strArray[17];

                    // The field is a string sent as an Int parameter, so it is converted when the
                    // command executes. A non-numeric field raises an error that the catch blocks
                    // log. The same applies to @Report.
                    SPComm.Parameters.Add(new SqlParameter("@KFUPrecent", SqlDbType.Int, 2000, ParameterDirection.Input.ToString()));
                    SPComm.Parameters["@KFUPrecent"].Value = strArray[6];

                    SPComm.Parameters.Add(new SqlParameter("@FromDate", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
                    SPComm.Parameters["@FromDate"].Value = strArray[7];

                    SPComm.Parameters.Add(new SqlParameter("@ToDate", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
                    SPComm.Parameters["@ToDate"].Value = strArray[8];

                    SPComm.Parameters.Add(new SqlParameter("@BranchId", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
                    SPComm.Parameters["@BranchId"].Value = strArray[9];

                    SPComm.Parameters.Add(new SqlParameter("@MainBrandName", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
                    // Joins two separate fields with a hyphen. For example, field 10 "A" and field
                    // 19 "B" give "A-B".
                    SPComm.Parameters["@MainBrandName"].Value = strArray[10] + "-" + strArray[19];

                    SPComm.Parameters.Add(new SqlParameter("@TargetFromDate", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
                    SPComm.Parameters["@TargetFromDate"].Value = strArray[11];

                    SPComm.Parameters.Add(new SqlParameter("@TargetToDate", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
                    SPComm.Parameters["@TargetToDate"].Value = strArray[12];

                    SPComm.Parameters.Add(new SqlParameter("@Report", SqlDbType.Int, 2000, ParameterDirection.Input.ToString()));
                    SPComm.Parameters["@Report"].Value = strArray[18];

                    WriteToLog(" executeProductLaunchingTalnerex", "After Setting Store Procedure Parameter and Before Executing Store Procedure For User " + UserId);

                    SPConn.Open();
                    SPComm.CommandTimeout = 0;

                    WriteToLog(" executeProductLaunchingTalnerex", "After Executing Store Procedure For User " + UserId);

                    SqlDataAdapter da = new SqlDataAdapter();
                    da.SelectCommand = SPComm;
                    da.SelectCommand.CommandTimeout = 0;
                    da.Fill(ds, "ProductLaunchingTalnerex");

                    WriteToLog("After Filling DataSet For KFUltraTrackingReport For User ", UserId);

                    rptTitle = rptTitle.Replace("WISE:", " ");
                    rptTitle = rptTitle.Replace(":", " ");

                    rptName = UserName + "ProductLaunchingTalnerex" + newcode;
                    int columns = ds.Tables[0].Columns.Count;
                    // Fields 7 and 8 are parsed with the current culture. A value that does not
                    // parse throws FormatException, which the general catch logs, so no output is
                    // produced.
                    DateTime DateFrom = Convert.ToDateTime(strArray[7]);
                    DateTime DateTo = Convert.ToDateTime(strArray[8]);

                    // The sheet heading joins field 10 with the two years and no separator, so two
                    // four-digit years appear as eight digits in a row. Field 1 is passed as the
                    // extra label.
                    if (ExcelDataset == "Excel")
                        excelNewBrandParaZENLALOR(ds, rptName, "Talnerex Product Launching", rptTitle, format,strArray[1], strArray[10] + " : ACTUAL SECONDARY SALES " + DateFrom.Year.ToString() + DateTo.Year.ToString(), columns-10);
                    else if (ExcelDataset == "DASHBOARD")
                        dsDashBoard = ds;
                    else
                        DataGrid1 = ds.Tables[0];

                    WriteToLog(" executeProductLaunchingTalnerex", "After Generating DatSet Or Excel For User " + UserId);
                }
                catch (SqlException ex)
                {

                    WriteToLog(" executeProductLaunchingTalnerex", ex.Message);
                }

                catch (Exception ex)
                {

                    WriteToLog(" executeProductLaunchingTalnerex", ex.Message);

                }

                finally
                {
                    SPConn.Close();
                    SPComm.Dispose();
                    WriteToLog(" ProductLaunchingTalnerex ", " END ");
                }
            }

            /// <summary>
            /// Runs SP_KFUltraTracking_Parameterised. The parameters come from the saved criteria
            /// of favourite report pubReportId and from the shared isCriteriaSingle filter text.
            /// The ODBC read runs before the try block, so a database error there reaches the
            /// caller.
            /// </summary>
            private void executeKFUltraTrackingReportStoredProcedurePara(string criteria, string ExcelDataset)
            {
                DataSet ds;
                string stfilter = "";
                string newcode = "";

                // Collapses doubled quotes only where they touch an opening or closing
                // parenthesis. For example, "(''A'')" becomes "('A')". Doubled quotes elsewhere
                // are left unchanged, and the result is written back to the shared field.
                if (isCriteriaSingle.Contains("(''") && isCriteriaSingle.Contains("'')"))
                {
                    isCriteriaSingle = isCriteriaSingle.Replace("(''", "('");
                    isCriteriaSingle = isCriteriaSingle.Replace("'')", "')");
                }

                // The where-clause parameter is everything from the first "and CustomerId" to the
                // end of the text. If that phrase is absent, an empty string is passed.
                if (isCriteriaSingle.Contains("and CustomerId"))
                    stfilter = isCriteriaSingle.Substring(isCriteriaSingle.IndexOf("and CustomerId"));

                OdbcCommand cmd1 = null;
                OdbcDataReader reader1 = null;
                string sqlCmd = "";
                this.conn = new OdbcConnection(this.connectionString);
                this.conn.Open();
                sqlCmd = "Select criteria From favouriteReport Where Id = ?";
                cmd1 = new OdbcCommand(sqlCmd, conn);
                cmd1.Parameters.AddWithValue("@Id", pubReportId ?? string.Empty);
                reader1 = cmd1.ExecuteReader();
                // If no favourite report row matches, the criteria stay empty. Split then yields
                // one empty field, so reading index 1 throws inside the try and is only logged.
                string originalCritiria = "";
                if (reader1.Read())
                    originalCritiria = reader1["criteria"].ToString();
                this.conn.Close();

                // The split needs at least eight fields, because indexes 1 to 7 are read.
                string[] strArray = originalCritiria.Split('_');

                try
                {
                    WriteToLog(" executeKFUltraTrackingReportStoredProcedure", " BEGIN ");

                    ds = new DataSet();

                    SPConn = new SqlConnection(SqlConnectionString);

                    SPComm = new SqlCommand("SP_KFUltraTracking_Parameterised ", SPConn);
                    SPComm.CommandTimeout = 0;

                    SPComm.CommandText = "SP_KFUltraTracking_Parameterised";
                    SPComm.CommandType = CommandType.StoredProcedure;

                    WriteToLog(" executeKFUltraTrackingReportStoredProcedure", "Before Setting Store Procedure Parameter");

                    SPComm.Parameters.Add(new SqlParameter("@UserId", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
                    SPComm.Parameters["@UserId"].Value = UserId;

                    SPComm.Parameters.Add(new SqlParameter("@Brand", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
                    SPComm.Parameters["@Brand"].Value = strArray[1];

                    SPComm.Parameters.Add(new SqlParameter("@Items", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
                    // Turns a comma list into a quoted list for the procedure. For example, "A,B"
                    // becomes "'A','B'", and an empty field becomes "''".
                    SPComm.Parameters["@Items"].Value = "'" + strArray[2].Replace(",", "','") + "'";


                    SPComm.Parameters.Add(new SqlParameter("@RowGroup", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
                    SPComm.Parameters["@RowGroup"].Value = strArray[3];

                    SPComm.Parameters.Add(new SqlParameter("@OrderBy", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
                    SPComm.Parameters["@OrderBy"].Value = strArray[4];



                    SPComm.Parameters.Add(new SqlParameter("@InitialFromDate", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
                    SPComm.Parameters["@InitialFromDate"].Value = strArray[5];

                    SPComm.Parameters.Add(new SqlParameter("@InitialToDate", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
                    SPComm.Parameters["@InitialToDate"].Value = strArray[6];

                    SPComm.Parameters.Add(new SqlParameter("@NoOfMonths", SqlDbType.Int, 2000, ParameterDirection.Input.ToString()));
                    SPComm.Parameters["@NoOfMonths"].Value = strArray[7];

                    SPComm.Parameters.Add(new SqlParameter("@WhereClause", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
                    SPComm.Parameters["@WhereClause"].Value = stfilter;

                    WriteToLog(" executeKFUltraTrackingReportStoredProcedure", "After Setting Store Procedure Parameter and Before Executing Store Procedure For User " + UserId);

                    SPConn.Open();
                    SPComm.CommandTimeout = 0;

                    WriteToLog(" executeKFUltraTrackingReportStoredProcedure", "After Executing Store Procedure For User " + UserId);

                    SqlDataAdapter da = new SqlDataAdapter();
                    da.SelectCommand = SPComm;

                    // The adapter's SelectCommand is SPComm itself, so the CommandTimeout of 0 set
                    // above applies. For SqlCommand, 0 means no time limit.
                    da.Fill(ds, "KFUltraTrackingReport");

                    WriteToLog("After Filling DataSet For KFUltraTrackingReport For User ", UserId);

                    rptTitle = rptTitle.Replace("WISE:", " ");
                    rptTitle = rptTitle.Replace(":", " ");

                    rptName = UserName + "KFUltraTrackingReport" + newcode;

                    // Unlike the other Excel routes in this file, this writer gets no label,
                    // heading or column-count arguments.
                    if (ExcelDataset == "Excel")
                        excelNewBrandPara(ds, rptName, "KFUltra Tracking Report", rptTitle, format);
                    else if (ExcelDataset == "DASHBOARD")
                        dsDashBoard = ds;
                    else
                        DataGrid1 = ds.Tables[0];

                    WriteToLog(" executeKFUltraTrackingReportStoredProcedure", "After Generating DatSet Or Excel For User " + UserId);
                }
                catch (SqlException ex)
                {

                    WriteToLog(" executeKFUltraTrackingReportStoredProcedure", ex.Message);
                }

                catch (Exception ex)
                {

                    WriteToLog(" executeKFUltraTrackingReportStoredProcedure", ex.Message);

                }

                finally
                {
                    SPConn.Close();
                    SPComm.Dispose();
                    WriteToLog(" KFUltraTrackingReport ", " END ");
                }
            }
            /// <summary>
            /// Runs prTargetVsAchivement using only instance state: UserId, the isDivision filter
            /// and MTDDate. The criteria argument is not read. The Excel route uses the plain excel
            /// writer rather than the extended ones used elsewhere in this file.
            /// </summary>
            private void executeTargetVsAchivementReportStoredProcedure(string criteria, string ExcelDataset)
            {
                DataSet ds;
                string stfilter = "";
                string newcode = "";

                try
                {
                    WriteToLog("executeTargetVsAchivementReportStoredProcedure", " BEGIN ");

                    if (isDivision != "")
                    {
                        stfilter = stfilter + "and Itemid in (select ItemId from ItemDetails where ItemDetails.groupid=\"itemtype\" and itemdetails.subgroupid=\"" + isDivision + "\")";
                    }

                    ds = new DataSet();

                    SPConn = new SqlConnection(SqlConnectionString);

                    // The procedure name passed to the constructor is replaced by the CommandText
                    // assignment that follows. The text set there is the one executed.
                    SPComm = new SqlCommand("prTargetVsAchivement ", SPConn);
                    SPComm.CommandTimeout = 0;

                    SPComm.CommandText = "prTargetVsAchivement";
                    SPComm.CommandType = CommandType.StoredProcedure;

                    WriteToLog("executeSchemeClubbingReportStoredProcedure", "Before Setting Store Procedure Parameter");

                    SPComm.Parameters.Add(new SqlParameter("@UserId", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
                    SPComm.Parameters["@UserId"].Value = UserId;

                    SPComm.Parameters.Add(new SqlParameter("@Division", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
                    SPComm.Parameters["@Division"].Value = isDivision;

                    SPComm.Parameters.Add(new SqlParameter("@MTDDate", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
                    SPComm.Parameters["@MTDDate"].Value = MTDDate;

                    WriteToLog("executeTargetVsAchivementReportStoredProcedure", "After Setting Store Procedure Parameter and Before Executing Store Procedure For User " + UserId);

                    SPConn.Open();
                    SPComm.CommandTimeout = 0;

                    WriteToLog("executeTargetVsAchivementReportStoredProcedure", "After Executing Store Procedure For User " + UserId);

                    SqlDataAdapter da = new SqlDataAdapter();
                    da.SelectCommand = SPComm;

                    // The table is named "TargetVsAchivement" and is read back as ds.Tables[0] for
                    // the grid route.
                    da.Fill(ds, "TargetVsAchivement");

                    WriteToLog("After Filling DataSet For Target Vs Achivement For User ", UserId);

                    rptTitle = rptTitle.Replace("WISE:", " ");
                    rptTitle = rptTitle.Replace(":", " ");

                    rptName = UserName + "TargetVsAchivement" + newcode;

                    if (ExcelDataset == "Excel")
                        excel(ds, rptName, "Target Vs Achivement", rptTitle, format);
                    else if (ExcelDataset == "DASHBOARD")
                        dsDashBoard = ds;
                    else
                        DataGrid1 = ds.Tables[0];

                    WriteToLog("executeTargetVsAchivementReportStoredProcedure", "After Generating DatSet Or Excel For User " + UserId);
                }
                catch (SqlException ex)
                {

                    WriteToLog("executeTargetVsAchivementReportStoredProcedure", ex.Message);
                }

                catch (Exception ex)
                {

                    WriteToLog("executeTargetVsAchivementReportStoredProcedure", ex.Message);

                }

                finally
                {
                    SPConn.Close();
                    SPComm.Dispose();
                    WriteToLog("Sales Analysis", " END ");

                }
            }


            /// <summary>
            /// Executes the criteria string itself as SQL text, because CommandType is left at its
            /// default of Text. The outer two characters are stripped and double quotes are turned
            /// into single quotes. For example, "[exec p \"A\"]" runs as "exec p 'A'". criteria
            /// must be at least two characters long, or Substring throws inside the try.
            /// </summary>
            private void executeAvailabilityAnalysisStoredProcedure(string criteria, string ExcelDataset)
            {
                DataSet ds;
                string stfilter = "";
                string newcode = "";
                OdbcCommand cmd1 = null;
                OdbcDataReader reader1 = null;
                string sqlCmd = "";
                // This ODBC connection is opened before the try and stays open until the finally
                // block closes it. An error while opening it propagates to the caller.
                this.conn = new OdbcConnection(this.connectionString);
                this.conn.Open();

                
                try
                {
                    WriteToLog("executeAvalabilityAnalysisStoredProcedure", " BEGIN ");


                    ds = new DataSet();

                    SPConn = new SqlConnection(SqlConnectionString);
                    criteria = criteria.Substring(1, criteria.Length - 2);
                    criteria = criteria.Replace("\"", "'");
                    // No parameters are added. Everything the command needs must already be in the
                    // transformed criteria text.
                    SPComm = new SqlCommand(criteria, SPConn);
                    SPComm.CommandTimeout = 0;

                    WriteToLog(" executeAvailabilityAnalysisStoredProcedure", "After Setting Store Procedure Parameter and Before Executing Store Procedure For User " + UserId);

                    SPConn.Open();
                    SPComm.CommandTimeout = 0;

                    SqlDataAdapter da = new SqlDataAdapter();
                    da.SelectCommand = SPComm;
                    da.SelectCommand.CommandTimeout = 0;
                    da.Fill(ds, "AvailabilityAnalysis");

                    WriteToLog("After Filling DataSet For AvailabilityAnalysis For User ", UserId);

                    rptTitle = rptTitle.Replace("WISE:", " ");
                    rptTitle = rptTitle.Replace(":", " ");

                    

                    rptName = UserName + "AvailabilityAnalysis" + newcode;
                    int cols = ds.Tables[0].Columns.Count;
                    // Reuses the Distributor File Upload Status labels and the same column count
                    // minus ten for the Excel writer. The rest of the routing matches the other
                    // methods.
                    if (ExcelDataset == "Excel")
                        excelNewBrandParaZENLALOR(ds, rptName, "Distributor File Upload Status", rptTitle, format, "", " : ACTUAL SECONDARY SALES ", cols - 10);
                    else if (ExcelDataset == "DASHBOARD")
                        dsDashBoard = ds;
                    else
                        DataGrid1 = ds.Tables[0];


                    WriteToLog(" executeAvailabilityAnalysisStoredProcedure", "After Generating DatSet Or Excel For User " + UserId);
                }
                catch (SqlException ex)
                {

                    WriteToLog(" executeAvailabilityAnalysisStoredProcedure", ex.Message);
                }

                catch (Exception ex)
                {

                    WriteToLog(" executeAvailabilityAnalysisStoredProcedure", ex.Message);

                }

                finally
                {
                    SPConn.Close();
                    SPComm.Dispose();
                    // Closes the ODBC connection opened at the start of this method. The others in
                    // this file close theirs before their try blocks or do not open one.
                    this.conn.Close();
                    WriteToLog(" AvailabilityAnalysis ", " END ");
                }
            }
    }
}
