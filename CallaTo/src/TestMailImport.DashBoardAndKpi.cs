/*
 * Builds HTML tables for Excel-style KPI exports, runs saved favourite reports for pre-processing
 * and dashboards, collects recipient email addresses, zips report files and fills shared
 * date-range fields. The report loops share instance state: they set fields such as rptTitle,
 * UserId, Criteria, format and pubReportId, then call CallStoredProcedure. They then read
 * DataGrid1 (or dsDashBoard) and pass the result to excel, excelNewBrand or
 * DashBoard.DashBoardInsert. Each row's fields therefore have to be assigned before
 * CallStoredProcedure runs for that row. The date helpers write their results into fields such as
 * PreviousFromYear and CurrentWeekFrom instead of returning them.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls; 
using System.IO;
using System.Text;
using System.Net;
using System.Net.Mail;		    //contains Smtp and Mail Classes
using System.Net.Mime;			//contains Mime types
using System.Net.Sockets;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.DirectoryServices;	//contains LDAP functionality
using Ionic.Zip;

namespace CallaTo
{
    public partial class TestMailImport
    {
        /// <summary>
        /// Returns an HTML table string built from the first table of oDS, for the
        /// target-versus-achievement KPI with FTM and YTD column groups. Only OdbcException is
        /// caught and logged; any other exception propagates to the caller. CName and isSrno are
        /// not read.
        /// </summary>
        public string KPITargetVsAchivementYTD(string CName, string ReportTitle, string Control, string WC, string Criteria, DataSet oDS, bool isColumnHeader, bool isSrno)
        {
            // Clears the shared compname field before the export starts.
            compname = "";
            WriteToLog("Export_Master_Excel ", "Start");
            StringBuilder sb = null;
            // Must run before the header row below, because that row reads excelHeader.
            fetchExcelCss();
            try
            {
                WriteToLog("Export_Master_Excel ", "Before Creating  Object");

                int intColumnCount = oDS.Tables[0].Columns.Count;
                StringWriter stw = new StringWriter();
                HtmlTextWriter htextw = new HtmlTextWriter(stw);

               

                sb = new StringBuilder();
                sb.Append("<table>");

                WriteToLog("Export_Master_Excel ", "Before isColumnHeader If Condition");

                // Without column headers the output starts with a bare table tag and contains only
                // data rows.
                if (isColumnHeader)
                {
                    // Drops the opening tag added above, because the header branch opens its own
                    // nested tables.
                    sb.Replace("<table>", "");
                    // Every title row spans all columns (colspan = column count), so the titles
                    // stay centred across the full width of the data grid.
                    sb.Append("<table><tr align=center><TD align=center colspan=" + oDS.Tables[0].Columns.Count.ToString() + "> <FONT face=\"Verdana, Arial, Helvetica, sans-serif\" color=\"Navy\" size=\"2\"></FONT>");
                    sb.Append("<table><tr><TD align=center colspan=" + intColumnCount.ToString() + "> <FONT face=\"Verdana, Arial, Helvetica, sans-serif\" color=\"Navy\" size=\"2\">" + ReportTitle + "</FONT>");
                    sb.Append("</TD></tr>");
                    sb.Append("<tr><TD align=center colspan=" + intColumnCount.ToString() + "> <FONT face=\"Verdana, Arial, Helvetica, sans-serif\" color=\"Navy\" size=\"2\">" + Control + "</FONT>");
                    sb.Append("</TD></tr>");
                    sb.Append("<tr><TD align=center colspan=" + intColumnCount.ToString() + "> <FONT face=\"Verdana, Arial, Helvetica, sans-serif\" color=\"Navy\" size=\"2\">" + WC + "</FONT>");
                    sb.Append("</TD></tr>");
                    sb.Append("<tr><TD align=center colspan=" + intColumnCount.ToString() + "> <FONT face=\"Verdana, Arial, Helvetica, sans-serif\" color=\"Navy\" size=\"2\">" + Criteria + "</FONT>");
                    sb.Append("</TD></tr></table>");
                    sb.Append("<table border=\"1\" cellspacing=\"0\" cellpadding=\"3\" style=\"font-family: Verdana, Arial, Helvetica, sans-serif;\" >");
                    
                    sb.Append("<tr style=" + excelHeader.ToString() + ">");
                    // Fixed band row over the column headers: 6 blank cells, then 5 under FTM and
                    // 5 under YTD. It lines up only when the table has 16 columns in that order.
                    sb.Append("<td colspan='6'></td> <td colspan='5'>FTM</td> <td colspan='5'>YTD</td></tr>");
                    sb.Append("<tr style=" + excelHeader.ToString() + ">");
                    // Removes the FTM_ or YTD_ prefix from each column name because the band row
                    // above already shows the group. For example, "FTM_Target" and "YTD_Target"
                    // both display as "Target".
                    for (int i = 0; i <= oDS.Tables[0].Columns.Count - 1; i++)
                    {
                        var val = oDS.Tables[0].Columns[i].ColumnName.ToString();
                        if (val.Contains("FTM_"))
                        {
                            val = val.Replace("FTM_", "");
                        }
                        if (val.Contains("YTD_"))
                        {
                            val = val.Replace("YTD_", "");
                        }
                        sb.Append("<td width ='30px' style=\"font-family:Verdana, Arial, Helvetica, sans-serif;font-size:10pt;align=right;\"> " + val.ToString() + " </td>");
                    }
                    sb.Append("</tr>");
                }


                WriteToLog("Export_Master_Excel ", "After isColumnHeader If Condition, Before Writing Rows For Loop ");

                // Writes one HTML row per data row and uses each value's ToString, so a DBNull
                // value becomes an empty cell.
                for (int i = 0; i <= oDS.Tables[0].Rows.Count - 1; i++)
                {

                    sb.Append("<tr>");

                    for (int j = 0; j <= oDS.Tables[0].Columns.Count - 1; j++)
                    {
                        var val = oDS.Tables[0].Rows[i][j].ToString();

                        // The first five columns are left aligned as descriptive fields; columns
                        // from index 5 onward are right aligned as figures.
                        if (j < 5)
                            sb.Append("<td width ='30px' style=\"font-family:Verdana, Arial, Helvetica, sans-serif;font-size:10pt;align=left;\"> " + val.ToString() + " </td>");
                        else
                            sb.Append("<td width ='30px' style=\"font-family:Verdana, Arial, Helvetica, sans-serif;font-size:10pt;align=right;\"> " + val.ToString() + " </td>");
                    }

                    sb.Append("</tr>");
                }

                WriteToLog("Export_Master_Excel ", "After Writing Rows For Loop ");

               

                // Closes the data table and the wrapper cell, row and table opened in the header
                // branch.
                sb.Append("</table></td></tr></Table>");
              
            }
            catch (OdbcException ex)
            {
                WriteToLog("Export_Master_Excel Function", ex.ToString());
            }
            WriteToLog("Export_Master_Excel ", "End");

            // Returns the HTML text; the caller writes it out as the exported sheet.
            return sb.ToString();
        }

        /// <summary>
        /// Same export layout as KPITargetVsAchivementYTD, without the FTM/YTD band row and prefix
        /// stripping. It also adds a red highlight for flagged values in one column.
        /// </summary>
        public string KPIStockNorms(string CName, string ReportTitle, string Control, string WC, string Criteria, DataSet oDS, bool isColumnHeader, bool isSrno)
        {
            compname = "";
            WriteToLog("Export_Master_Excel ", "Start");
            StringBuilder sb = null;
            fetchExcelCss();
            try
            {
                WriteToLog("Export_Master_Excel ", "Before Creating  Object");

                int intColumnCount = oDS.Tables[0].Columns.Count;
                StringWriter stw = new StringWriter();
                HtmlTextWriter htextw = new HtmlTextWriter(stw);



                sb = new StringBuilder();
                sb.Append("<table>");

                WriteToLog("Export_Master_Excel ", "Before isColumnHeader If Condition");

                if (isColumnHeader)
                {
                    sb.Replace("<table>", "");
                    sb.Append("<table><tr align=center><TD align=center colspan=" + oDS.Tables[0].Columns.Count.ToString() + "> <FONT face=\"Verdana, Arial, Helvetica, sans-serif\" color=\"Navy\" size=\"2\"></FONT>");
                    sb.Append("<table><tr><TD align=center colspan=" + intColumnCount.ToString() + "> <FONT face=\"Verdana, Arial, Helvetica, sans-serif\" color=\"Navy\" size=\"2\">" + ReportTitle + "</FONT>");
                    sb.Append("</TD></tr>");
                    sb.Append("<tr><TD align=center colspan=" + intColumnCount.ToString() + "> <FONT face=\"Verdana, Arial, Helvetica, sans-serif\" color=\"Navy\" size=\"2\">" + Control + "</FONT>");
                    sb.Append("</TD></tr>");
                    sb.Append("<tr><TD align=center colspan=" + intColumnCount.ToString() + "> <FONT face=\"Verdana, Arial, Helvetica, sans-serif\" color=\"Navy\" size=\"2\">" + WC + "</FONT>");
                    sb.Append("</TD></tr>");
                    sb.Append("<tr><TD align=center colspan=" + intColumnCount.ToString() + "> <FONT face=\"Verdana, Arial, Helvetica, sans-serif\" color=\"Navy\" size=\"2\">" + Criteria + "</FONT>");
                    sb.Append("</TD></tr></table>");
                    sb.Append("<table border=\"1\" cellspacing=\"0\" cellpadding=\"3\" style=\"font-family: Verdana, Arial, Helvetica, sans-serif;\" >");

                    sb.Append("<tr style=" + excelHeader.ToString() + ">");
                    // Column names are written unchanged, one header cell per column.
                    for (int i = 0; i <= oDS.Tables[0].Columns.Count - 1; i++)
                    {
                        var val = oDS.Tables[0].Columns[i].ColumnName.ToString();
                        sb.Append("<td width ='30px' style=\"font-family:Verdana, Arial, Helvetica, sans-serif;font-size:10pt;align=right;\"> " + val.ToString() + " </td>");
                    }
                    sb.Append("</tr>");
                }


                WriteToLog("Export_Master_Excel ", "After isColumnHeader If Condition, Before Writing Rows For Loop ");

                for (int i = 0; i <= oDS.Tables[0].Rows.Count - 1; i++)
                {

                    sb.Append("<tr>");

                    for (int j = 0; j <= oDS.Tables[0].Columns.Count - 1; j++)
                    {
                        var val = oDS.Tables[0].Rows[i][j].ToString();

                        // The first three columns are left aligned; columns from index 3 onward
                        // are right aligned.
                        if (j < 3)
                            sb.Append("<td width ='30px' style=\"font-family:Verdana, Arial, Helvetica, sans-serif;font-size:10pt;align=left;\"> " + val.ToString() + " </td>");
                        else
                        {
                            // Only the column at index 4 is checked for the "_R" marker. A flagged
                            // value is shown in red with the marker removed; for example, "120_R"
                            // is displayed as a red "120". In other columns, "_R" is printed as it
                            // stands.
                            if (j == 4 && val.Contains("_R"))
                                sb.Append("<td width ='30px' style=\"color:red;font-family:Verdana, Arial, Helvetica, sans-serif;font-size:10pt;align=right;\"> " + val.ToString().Replace("_R","") + " </td>");
                            else
                                sb.Append("<td width ='30px' style=\"font-family:Verdana, Arial, Helvetica, sans-serif;font-size:10pt;align=right;\"> " + val.ToString() + " </td>");
                        }
                    }
                    sb.Append("</tr>");
                }

                WriteToLog("Export_Master_Excel ", "After Writing Rows For Loop ");



                sb.Append("</table></td></tr></Table>");

            }
            catch (OdbcException ex)
            {
                WriteToLog("Export_Master_Excel Function", ex.ToString());
            }
            WriteToLog("Export_Master_Excel ", "End");

            return sb.ToString();
        }

        /// <summary>
        /// For every user row flagged IsPreProcessed='1', looks up its favourite report, runs that
        /// report's stored procedure and saves the output file. Report details flow through the
        /// shared instance fields set in the loop.
        /// </summary>
        public void PreProcessReport(DataTable dtFav, DataTable dtFavRptUsers)
        {
            OdbcConnection conn = new OdbcConnection(connectionString);
            conn.Open();
            // Declared outside the loop, so a ControlId that matches none of the codes below keeps
            // the previous row's compname.
            string compname = "";
            string strCriteria = "IsPreProcessed='1'";
            string strSort = null;

            DataView dv = new DataView(dtFavRptUsers, strCriteria, strSort, DataViewRowState.CurrentRows);
            DataTable dtFavrpt = dv.ToTable("Final");
            for (int j = 0; j < dtFavrpt.Rows.Count; j++)
            {
                // Finds the favourite definition whose Id equals this user row's FavouriteId.
                // Rows[0] below expects at least one match; with none it throws, and nothing in
                // this method catches it.
                strCriteria = "Id='" + dtFavrpt.Rows[j]["FavouriteId"]?.ToString() + "'";
                strSort = null;

                dv = new DataView(dtFav, strCriteria, strSort, DataViewRowState.CurrentRows);
                DataTable dtReportTitle = dv.ToTable("Final");
                rptTitle = dtReportTitle.Rows[0]["ReportTitle"].ToString();
                UserId = dtFavrpt.Rows[j]["USERID"].ToString();

                Criteria = dtReportTitle.Rows[0]["Criteria"].ToString();
                FavouriteId = dtFavrpt.Rows[j]["FavouriteId"].ToString();
                // pubReportId mirrors FavouriteId for code that reads the report id from that
                // field.
                this.pubReportId = this.FavouriteId;
                string controlId = dtReportTitle.Rows[0]["ControlId"].ToString();
                // ControlId can arrive as decimal text. For example, "501.000" becomes "501"
                // before the integer conversion, while a value such as "501.5" would make
                // Convert.ToInt32 throw.
                if (controlId.Contains(".000")) controlId = controlId.Replace(".000", "");
                int Pos = Convert.ToInt32(controlId);


                WriteToLog("ProcessData", "Inside Pre Processed Report");


                // Maps the control code to the report group name passed to the export; codes 501,
                // 507, 508 and 509 all map to Sales Analysis.
                if (Pos.ToString() == "501")
                    compname = "Sales Analysis";
                else if (Pos.ToString() == "502")
                    compname = "Purchase Analysis";
                else if (Pos.ToString() == "503")
                    compname = "Stock Analysis";
                else if (Pos.ToString() == "504")
                    compname = "Stock Sales Analysis";
                else if (Pos.ToString() == "505")
                    compname = "Target Vs Achivement";
                else if (Pos.ToString() == "506")
                    compname = "Distributor Status";
                else if (Pos.ToString() == "507")
                    compname = "Sales Analysis";
                else if (Pos.ToString() == "508")
                    compname = "Sales Analysis";
                else if (Pos.ToString() == "509")
                    compname = "Sales Analysis";
                else if (Pos.ToString() == "515")
                    compname = "Brand Launching";
                else if (Pos.ToString() == "538")
                    compname = "New Party";
                else if (Pos.ToString() == "539")
                    compname = "Closed Party";
                else if (Pos.ToString() == "500")
                    compname = "Query Report";
                format = dtReportTitle.Rows[0]["Format"].ToString();

                // Runs with an empty criteria string; afterwards the method reads DataGrid1 for
                // the result.
                CallStoredProcedure(Pos.ToString(), "");
                DataSet dsReport = new DataSet();
                if (DataGrid1 != null)
                {
                    // Exports a copy of the grid. The file name is
                    // FavouriteId_UserId_PREPROCESSED; for example, favourite 12 for user 7 gives
                    // "12_7_PREPROCESSED".
                    dsReport.Tables.Add(DataGrid1.Copy());
                    rptName = FavouriteId + "_" + UserId + "_PREPROCESSED";
                    if (Pos.ToString() == "515")
                    {
                        // Code 515 (Brand Launching) uses its own export routine; all other codes
                        // go through excel.
                        excelNewBrand(dsReport, rptName, compname, rptTitle, format);
                    }
                    else
                        excel(dsReport, rptName, compname, rptTitle, format);
                    // Cleared so that a later row exports only if its own stored procedure call
                    // assigns DataGrid1 again.
                    DataGrid1 = null;
                }
            }
            conn.Close();
        }
        /// <summary>
        /// Zips one file into an archive beside it with the same base name and returns the archive
        /// path, or "" when the source is missing or any step throws.
        /// </summary>
        public string Zip(string sourceFileName)
        {
            string targetFileName = "";
            try
            {

                if (File.Exists(targetFileName))
                {
                    File.Delete(targetFileName);
                }
                if (File.Exists(sourceFileName))
                {
                    // Replaces the text after the last dot with "zip"; for example,
                    // "D:\rpt\a.b.xls" becomes "D:\rpt\a.b.zip". A name with no dot makes
                    // Substring throw, and the catch below returns "".
                    targetFileName = String.Format("{0}.zip", sourceFileName.Substring(0, sourceFileName.LastIndexOf('.')));

                    // Adding with an empty directory path places the file at the root of the
                    // archive instead of under its folder path.
                    using (ZipFile zip = new ZipFile())
                    {
                        //Get the Source File Name and Add To Zip File
                        zip.AddFile(sourceFileName, "");
                        //Get the Target File Name and Save As As Zip
                        zip.Save(targetFileName);
                    }
                }
            }
            catch (Exception ex)
            {
                targetFileName = "";
                //Write to Log File When Required
                WriteToLog("Zip", ex.Message);
            }

            return targetFileName;
        }


        /// <summary>
        /// For every user row flagged IsDashBoard, sorted by FavouriteId, runs the favourite's
        /// report. It then writes either an HTML table file or a dashboard graph entry depending on
        /// GRAPHTYPE.
        /// </summary>
        public void InsertDashBoard(DataTable dtFav, DataTable dtFavRptUsers)
        {
           
            // Reloads the shared connectionString from the ConnectionString app setting; other
            // methods in this class read the same field.
            connectionString = ConfigurationSettings.AppSettings["ConnectionString"];
            OdbcDataReader reader = null;
           
            // Kept across loop iterations, so a code not listed below (such as 517) reuses the
            // previous row's group name.
            string compname = "";
            string Alltitle = "";
           
            
            try
            {
              
                OdbcConnection conn1 = new OdbcConnection(connectionString);
                OdbcConnection conn2 = new OdbcConnection(connectionString);
                string strCriteria = "IsDashBoard='True'";
                string strSort = " FavouriteId ";


                DataView dv = new DataView(dtFavRptUsers, strCriteria, strSort, DataViewRowState.CurrentRows);
                DataTable dtFavrpt = dv.ToTable("Final");

                for (int j = 0; j < dtFavrpt.Rows.Count; j++)
                {
                    // The per-row try lets one failing favourite be logged without stopping the
                    // remaining rows.
                    try
                    {
                    strCriteria = "Id='" + dtFavrpt.Rows[j]["FavouriteId"]?.ToString() + "'";
                    strSort = null;

                    dv = new DataView(dtFav, strCriteria, strSort, DataViewRowState.CurrentRows);
                    DataTable dtReportTitle = dv.ToTable("Final");
                    rptTitle = dtReportTitle.Rows[0]["ReportTitle"].ToString();
                    UserId = dtFavrpt.Rows[j]["USERID"].ToString();
                    pubReportId = dtFavrpt.Rows[j]["FavouriteId"].ToString();


                    Criteria = dtReportTitle.Rows[0]["Criteria"].ToString();
                    format = dtReportTitle.Rows[0]["Format"].ToString();

                    string controlId = dtReportTitle.Rows[0]["ControlId"].ToString();
                    if (controlId.Contains(".000")) controlId = controlId.Replace(".000", "");
                    int Pos = Convert.ToInt32(controlId);

                    // Code 537 is left out here because its branch below calls the stored
                    // procedure with "DASHBOARD" instead of the row's criteria.
                    if (Pos.ToString() != "537")
                        CallStoredProcedure(Pos.ToString(), Criteria);
                    if (Pos.ToString() == "500")
                        compname = "Query Report";
                    else if (Pos.ToString() == "501")
                        compname = "Sales Analysis";
                    else if (Pos.ToString() == "502")
                        compname = "Purchase Analysis";
                    else if (Pos.ToString() == "503")
                        compname = "Stock Analysis";
                    else if (Pos.ToString() == "504")
                        compname = "Stock Sales Analysis";
                    else if (Pos.ToString() == "505")
                        compname = "Target Vs Achivement";
                    else if (Pos.ToString() == "506")
                        compname = "Distributor Status";
                    else if (Pos.ToString() == "527")
                        compname = "Distributor Upload Status";
                    else if (Pos.ToString() == "538")
                        compname = "New Party";
                    else if (Pos.ToString() == "539")
                        compname = "Closed Party";
                    else if (Pos.ToString() == "507")
                    {
                        compname = "Sales Analysis";
                        DateTime vdtCurrentClient = DateTime.Today;
                        DateTime vdtNext = new DateTime(vdtCurrentClient.Year, vdtCurrentClient.Month, 1);


                        // Code 507 gets a month-to-date period appended to its title. For example,
                        // on 15 March the title ends with " FOR THE PERIOD 1-<March> TO
                        // 15-<March>", with month words from getMonthInWords and the year after
                        // each.
                        rptTitle = rptTitle + " FOR THE PERIOD " + vdtNext.Day.ToString() + "-" + getMonthInWords(vdtNext.Month) + "-" + vdtNext.Year.ToString() + " TO " + vdtCurrentClient.Day.ToString() + "-" + getMonthInWords(vdtCurrentClient.Month) + "-" + vdtCurrentClient.Year.ToString();
                    }
                    else if (Pos.ToString() == "508")
                    {
                        compname = "Sales Analysis";
                        DateTime vdtCurrentClient = DateTime.Today;
                        DateTime vdtNext = new DateTime(vdtCurrentClient.Year, vdtCurrentClient.Month, 1);
                    }
                    else if (Pos.ToString() == "509")
                    {
                        // Code 509 appends the executive's name, looked up from usermaster by
                        // UserId. Convert.ToString turns a missing row (null scalar) into "", so
                        // the title then ends with "For Executive ".
                        conn2.Open();
                        OdbcCommand com = new OdbcCommand("select name from usermaster where id=?", conn2);
                        com.Parameters.AddWithValue("@id", UserId);
                        string executiveName = Convert.ToString(com.ExecuteScalar());
                        conn2.Close();
                        compname = "Sales Analysis";
                        DateTime vdtCurrentClient = DateTime.Today;
                        DateTime vdtNext = new DateTime(vdtCurrentClient.Year, vdtCurrentClient.Month, 1);
                        rptTitle = rptTitle + " For Executive " + executiveName;
                    }
                    else if (Pos.ToString() == "537")
                    {
                        // Code 537 logs the user, favourite and graph type, and runs its stored
                        // procedure in DASHBOARD mode. It then looks up the executive name,
                        // leaving it "" when no usermaster row matches.
                        WriteToLog("Insert dashboard Loop ", "FavouriteId = " + UserId + "FavouriteId = " + dtFavrpt.Rows[j]["FavouriteId"].ToString() + ", GraphType= " + dtFavrpt.Rows[j]["GRAPHTYPE"].ToString());
                        CallStoredProcedure(Pos.ToString(), "DASHBOARD");
                        conn2.Open();
                        string executiveName = "";
                        OdbcCommand com = new OdbcCommand("select name from usermaster where id=?", conn2);
                        com.Parameters.AddWithValue("@id", UserId);

                        object dr = com.ExecuteScalar();
                        if (dr != null)
                        {
                            executiveName = dr.ToString();
                        }
                        conn2.Close();
                        compname = "Sales Analysis";
                        DateTime vdtCurrentClient = DateTime.Today;
                        DateTime vdtNext = new DateTime(vdtCurrentClient.Year, vdtCurrentClient.Month, 1);
                        rptTitle = rptTitle + " For Executive " + executiveName;
                    }
                    DashBoard d;

                    d = new DashBoard("");

                    // A "Table" graph type produces an HTML file named
                    // UserId_FavouriteId_DASHBOARDHTML; every other graph type is passed to
                    // DashBoardInsert as a chart entry.
                    if (dtFavrpt.Rows[j]["GRAPHTYPE"].ToString() == "Table")
                    {
                        rptName = UserId + "_" + dtFavrpt.Rows[j]["FavouriteId"].ToString() + "_DASHBOARDHTML";
                        DataSet dsReport = new DataSet();
                        // Code 517 exports dsDashBoard; every other code exports a copy of
                        // DataGrid1 when it is set.
                        if (Convert.ToInt32(controlId) == 517)
                            dsReport = dsDashBoard;

                        else
                            if (DataGrid1 != null) dsReport.Tables.Add(DataGrid1.Copy());
                        // The export is skipped when no table was produced. The format argument is
                        // chosen by code: 509 uses "6", 517 uses "8", 537 uses "9", and every
                        // other code uses "1".
                        if (dsReport.Tables.Count > 0)
                        {
                            if (Convert.ToInt32(controlId) == 509)
                                excel(dsReport, rptName, compname, rptTitle, "6");
                            else if (Convert.ToInt32(controlId) == 517)
                                excel(dsReport, rptName, compname, rptTitle, "8");
                            else if (Convert.ToInt32(controlId) == 537)
                                excel(dsReport, rptName, compname, rptTitle, "9");
                            else
                                excel(dsReport, rptName, compname, rptTitle, "1");
                        }
                    }
                    else
                        d.DashBoardInsert(DataGrid1, rptTitle, Criteria, UserId, dtFavrpt.Rows[j]["FavouriteId"].ToString(), dtFavrpt.Rows[j]["GRAPHTYPE"].ToString(), dtFavrpt.Rows[j]["FavouriteId"].ToString());
                    }
                    catch (Exception ex)
                    {
                        WriteToLog("InsertDashBoard", ex.Message);
                        // Closing conn2 here lets the next row open it again; opening a connection
                        // that is already open would throw.
                        conn2.Close();
                    }
                }
                conn1.Close();
                


            }
            catch (Exception ex)
            {
                WriteToLog("InsertDashBoard", ex.Message);

            }
        }


        /// <summary>
        /// Returns the comma-separated email addresses of every user linked to the given favourite
        /// report, or "" when there are none.
        /// </summary>
        private string getUserMailID(string strFavouriteID)
        {
            OdbcConnection conn;
            OdbcCommand com;
            OdbcDataReader reader;
            string strSql;
            string strEmailId = "";
            string strRetEmailId = "";
            WriteToLog("getUserMailID", "Before Executing Query For Gettings EmailId");

            strSql = "SELECT USERMASTER.EmailId FROM FAVOURITEREPORTUSERS, USERMASTER WHERE FAVOURITEREPORTUSERS.UserId = USERMASTER.Id and FavouriteReportUsers.FavouriteId = ?";
            conn = new OdbcConnection(connectionString);
            conn.Open();

            com = new OdbcCommand(strSql, conn);
            com.Parameters.AddWithValue("@favouriteid", strFavouriteID);

            reader = com.ExecuteReader();
            WriteToLog("getUserMailID", "After Executing Query For Gettings EmailId");

            while (reader.Read())
            {
                strEmailId = reader.GetString(reader.GetOrdinal("EmailId"));

                // Empty addresses are skipped; each kept address is prefixed with a comma.
                if (strEmailId != "") strRetEmailId = strRetEmailId + "," + strEmailId;
            }
            WriteToLog("getUserMailID", "After Creating Emailid List");

            if (strRetEmailId != "" && strRetEmailId.Substring(0, 1) == ",")
            {
                strRetEmailId = strRetEmailId.Remove(0, 1);
            }
            if (strRetEmailId != "" && strRetEmailId.Substring(strRetEmailId.Length - 1, 1) == ",")
            {
                strRetEmailId = strRetEmailId.Remove(strRetEmailId.Length - 1, 1);

            }
            com.Dispose();
            WriteToLog("getUserMailID", "After Removing Comma");

            conn.Close();
            return strRetEmailId;
        }


        /// <summary>
        /// Runs the dbo.prAreaLevelMaster stored procedure through the shared SPConn and SPComm
        /// fields. On any error it logs the message and mails the log file.
        /// </summary>
        public void executeAreaLevelStoredProcedure()
        {
            try
            {
                WriteToLog("AreaLevel Store Procedure ", " BEGIN ");

                DataSet ds = new DataSet();
                SPConn = new SqlConnection(SqlConnectionString);

                //For Executing Stored Procedure
                SPComm = new SqlCommand("dbo.prAreaLevelMaster", SPConn);

                // A CommandTimeout of 0 lets the procedure run without a time limit.
                SPComm.CommandTimeout = 0;
                SPComm.CommandType = CommandType.StoredProcedure;
                SPConn.Open();
                SPComm.ExecuteNonQuery();


            }
            catch (SqlException sqlErr)
            {
                WriteToLog("executeAreaLevelStoredProcedure", sqlErr.Message + " " + sqlErr.InnerException?.ToString());
                // Mails the current log file (logFilePath + logFile) to the address in the
                // LOGFILEMAILID setting, tagged ERROR.
                sendMail(getSettings("LOGFILEMAILID"), logFilePath + logFile, "ERROR");
            }
            catch (Exception normalErr)
            {
                WriteToLog("executeAreaLevelStoredProcedure", normalErr.Message + " " + normalErr.InnerException?.ToString());
                sendMail(getSettings("LOGFILEMAILID"), logFilePath + logFile, "ERROR");
            }
            finally
            {
                // Runs on success and on error, closing the shared connection before the END log
                // line.
                SPConn.Close();
                SPComm.Dispose();


                WriteToLog("AreaLevel Master", " END ");
            }
        }


        /// <summary>
        /// For each favourite report used on any dashboard, runs its stored procedure in DASHBOARD
        /// mode. It then copies the owner's dashboard HTML page to every user who has that
        /// favourite on their dashboard.
        /// </summary>
        public void execDashBoard()
        {
            OdbcConnection conn = new OdbcConnection(connectionString);
            // Uses the shared strSql, com and reader fields; they are overwritten on every call.
            strSql = "select * from favouritereport where id in (select distinct favouriteid from favouritereportusers where isdashboard=1)";
            conn.Open();
            com = new OdbcCommand(strSql, conn);

            reader = com.ExecuteReader();
            while (reader.Read())
            {

                string favpid = reader["Id"].ToString();
                ControlId = Convert.ToDecimal(reader["ControlId"]);
                rptTitle = reader.GetValue(reader.GetOrdinal("ReportTitle")).ToString();
                Criteria = reader["Criteria"].ToString();
                UserId = reader["UserId"].ToString();
                // ControlId is read as a decimal and floored; for example, 501.000 passes as
                // "501".
                CallStoredProcedure(Math.Floor(ControlId).ToString(), "DASHBOARD");

                conn1 = new OdbcConnection(connectionString);
                strSql = "select userid from favouritereportusers where favouriteid = ? and isdashboard=1";
                comFile = new OdbcCommand(strSql, conn1);
                comFile.Parameters.AddWithValue("@favouriteid", favpid);
                conn1.Open();
                readerFile = comFile.ExecuteReader();
                while (readerFile.Read())
                {

                    // Destination file for the receiving user: rptPath + "DASHBOARD_" + userid +
                    // ".html".
                    string downloadPath = rptPath + "DASHBOARD_" + readerFile["UserId"].ToString() + ".html";


                    WebClient wc = new WebClient();
                    // Source is always the page for the report row's UserId, so every receiving
                    // user gets a copy of that one page.
                    Byte[] pageData = wc.DownloadData(rptPath + "DASHBOARD_" + UserId + ".html");
                    UTF8Encoding objUTF8 = new UTF8Encoding();

                    TextWriter tw;
                    if (!File.Exists(downloadPath))
                    {
                        FileStream file = File.Create(downloadPath);
                        file.Close();
                    }

                    // Opened with append set to false, so each run overwrites the copy with the
                    // freshly downloaded page, decoded as UTF-8.
                    tw = new StreamWriter(downloadPath, false);

                    tw.WriteLine(objUTF8.GetString(pageData));
                    tw.Close();


                }
                conn1.Close();

            }
            conn.Close();


        }


        #region GetPreviousDays

        /// <summary>
        /// Sets PreviousFromYear and PreviousToYear to the year range that starts on the first day
        /// of FirstMonth, one period before the current one. For example, with FirstMonth 4 in
        /// March 2024 the range is 01-&lt;April&gt;-2022 to 31-&lt;March&gt;-2023; in May 2024 it
        /// is 01-&lt;April&gt;-2023 to 31-&lt;March&gt;-2024.
        /// </summary>
        public void getPreviousYear()
        {
            DateTime vdtCurrentClient = DateTime.Today;
            // Before FirstMonth, the current year range began in the previous calendar year, so
            // the prior one starts two years back.
            if (vdtCurrentClient.Month < FirstMonth)
                PreviousFromYear = "01-" + getMonthInWords(FirstMonth) + "-" + (vdtCurrentClient.Year - 1 - 1).ToString();
            else
                PreviousFromYear = "01-" + getMonthInWords(FirstMonth) + "-" + (vdtCurrentClient.Year - 1).ToString();
            if (vdtCurrentClient.Month < FirstMonth)
            {
                // The day before the first of FirstMonth is the last day of a year range. One year
                // is then subtracted to move to the previous range. For example, 1 April 2024
                // minus one day is 31 March 2024, which gives 31-<March>-2023.
                DateTime vdtNext = new DateTime(vdtCurrentClient.Year, FirstMonth, 1);
                TimeSpan tSpan = new TimeSpan(24, 0, 0);
                DateTime dtToday = vdtNext.Subtract(tSpan);
                PreviousToYear = dtToday.Day.ToString() + "-" + getMonthInWords(dtToday.Month) + "-" + (dtToday.Year - 1).ToString();

            }
            else
            {
                DateTime vdtNext = new DateTime(vdtCurrentClient.Year + 1, FirstMonth, 1);
                TimeSpan tSpan = new TimeSpan(24, 0, 0);
                DateTime dtToday = vdtNext.Subtract(tSpan);
                PreviousToYear = dtToday.Day.ToString() + "-" + getMonthInWords(dtToday.Month) + "-" + (dtToday.Year - 1).ToString();

            }
        }



        /// <summary>
        /// Sets PreviousFromMonth and PreviousToMonth to the first and last day of the previous
        /// calendar month. For example, on 15 March 2024 they become 1-&lt;February&gt;-2024 and
        /// 29-&lt;February&gt;-2024.
        /// </summary>
        public void getPreviousMonth()
        {
            DateTime dtFrom;
            DateTime vdtCurrentClient = DateTime.Today;
            dtFrom = new DateTime(vdtCurrentClient.Year, vdtCurrentClient.Month, 1);
            // In January, the previous month is December of the prior year.
            PreviousFromMonth = dtFrom.Day.ToString() + "-" + getMonthInWords(dtFrom.Month == 1 ? 12 : dtFrom.Month - 1) + "-" + (dtFrom.Month == 1 ? Convert.ToString(dtFrom.Year - 1) : dtFrom.Year.ToString());

            dtFrom = dtFrom.AddMonths(1);
            dtFrom = dtFrom.AddDays(-1);
            // The last day comes from DaysInMonth for the previous month, so leap years are
            // handled. For January, DaysInMonth is taken for December of the current year, which
            // always has 31 days like the prior December.
            PreviousToMonth = (DateTime.DaysInMonth(dtFrom.Year, dtFrom.Month == 1 ? 12 : dtFrom.Month - 1)).ToString() + "-" + getMonthInWords(dtFrom.Month == 1 ? 12 : dtFrom.Month - 1) + "-" + (dtFrom.Month == 1 ? Convert.ToString(dtFrom.Year - 1) : dtFrom.Year.ToString());
        }


        /// <summary>
        /// Sets FromNDays to NDays before today and ToNDays to today, both formatted as
        /// dd-MMM-yyyy. For example, NDays 7 on 15 March gives 08-Mar to 15-Mar.
        /// </summary>
        public void getLastNDays(int NDays)
        {
            DateTime vdtCurrentClient = DateTime.Today;
            TimeSpan tSpan = new TimeSpan(NDays, 0, 0, 0);
            DateTime dtToday = vdtCurrentClient.Subtract(tSpan);

            FromNDays = dtToday.ToString("dd-MMM-yyyy");
            ToNDays = vdtCurrentClient.ToString("dd-MMM-yyyy");



        }

        /// <summary>
        /// Sets CurrentWeekFrom and CurrentWeekTo to the Sunday-to-Saturday week containing today.
        /// For example, on a Wednesday (day 3) the range runs from 3 days back to 3 days ahead.
        /// </summary>
        public void getCurrentWeek()
        {
            DateTime dtToday = DateTime.Today;
            int currentDayOfWeek = (int)dtToday.DayOfWeek;
            int saturdayOffset = (int)DayOfWeek.Saturday - (int)dtToday.DayOfWeek;
            DateTime sunday = dtToday.Subtract(new TimeSpan(currentDayOfWeek, 0, 0, 0));
            DateTime saturday = dtToday.Add(new TimeSpan(saturdayOffset, 0, 0, 0));

            CurrentWeekFrom = sunday.ToString("dd-MMM-yyyy");
            CurrentWeekTo = saturday.ToString("dd-MMM-yyyy");
        }
        /// <summary>
        /// Sets PreviousWeekFrom and PreviousWeekTo to the Sunday-to-Saturday week before the
        /// current one: the current week's Sunday minus 7 days, through that date plus 6 days.
        /// </summary>
        public void getPreviousWeek()
        {

            DateTime dtToday = DateTime.Today;
            int currentDayOfWeek = (int)dtToday.DayOfWeek;
            DateTime sunday = dtToday.Subtract(new TimeSpan(currentDayOfWeek, 0, 0, 0));
            DateTime previousWeekFrom = sunday.Subtract(new TimeSpan(7, 0, 0, 0));
            DateTime previousWeekTo = previousWeekFrom.Add(new TimeSpan(6, 0, 0, 0));

            PreviousWeekFrom = previousWeekFrom.ToString("dd-MMM-yyyy");
            PreviousWeekTo = previousWeekTo.ToString("dd-MMM-yyyy");
        }


        #endregion GetPreviousDays




    }
}
