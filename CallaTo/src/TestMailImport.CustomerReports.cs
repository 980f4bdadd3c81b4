/*
 * Turns a DataSet's first table into HTML table markup, or runs a SQL Server stored procedure and
 * routes its result onward. The two markup builders read the shared excel* style strings only
 * after calling fetchExcelCss. The upload-status builder also reads colour and label lists from a
 * SETTINGS table over the shared ODBC conn field. Each stored-procedure method builds its command
 * on the shared SPConn and SPComm fields, fills a DataSet and trims the shared rptTitle. By the
 * ExcelDataset flag it then passes the data to excel or excelPackwiseAvailability, or puts the
 * first table in DataGrid1. Those methods log failures and mail the log file rather than throwing
 * them.
 */
using Ionic.Zip;
using System;
using System.Data;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Net.Mail;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.IO;
using System.Text;
using System.DirectoryServices;
using System.Web.UI.WebControls.WebParts;

namespace CallaTo
{
    public partial class TestMailImport
    {
        #region DashBoard_Excel_Specific       
        /// <summary>
        /// Returns the whole page as one string: a title table, then a bordered data table. Rows
        /// whose first column is non-empty are visible group rows with a plus image; every other
        /// row starts hidden (display:none) with an id of Row-&lt;index&gt;. Each row begins with
        /// three cells that hold the expand image for its nesting level, matching the three empty
        /// header cells. Only OdbcException is caught here, so any other exception, such as a null
        /// oDS or an empty Tables collection, reaches the caller.
        /// </summary>
        public string DashBoard_Excel_Specific(string ReportTitle, DataSet oDS)
        {

            // Called before any excel* style field is concatenated into the markup below.
            fetchExcelCss();
            // compname is shared instance state and is reset to empty on every call.
            compname = "";
            string hdFileName = "";
            string htmlfooter = "";
            WriteToLog("Export_Master_Excel ", "Start");

            StringBuilder oStringBuilder = null;
            StringBuilder sbFooter = null;

            int intCheck = 0;
            try
            {
                // CNT is the colspan of the two title rows so they stretch across the data
                // columns; the three image cells are not counted in it.
                int CNT = oDS.Tables[0].Columns.Count;
                StringWriter oStringWriter = new StringWriter();
                HtmlTextWriter oHtmlTextWriter = new HtmlTextWriter(oStringWriter);

                oStringBuilder = new StringBuilder();
                sbFooter = new StringBuilder();

                // The Toggle, Toggle1 and ToggleSKU handlers wired to the images below are
                // expected from the script file referenced here; the output carries no other
                // script.
                oStringBuilder.Append("<HTML><HEAD><title>Current Sales Status</title><SCRIPT language='javascript' src='js/ExpandCollapseCurrentSales.js'></script></HEAD><body><form id='Form1' method='post' runat='server'>");

                oStringBuilder.Append("<Table >");
                oStringBuilder.Append("<tr><TD align=center colspan=" + CNT + " style=" + excelMainHeader + "> " + HttpUtility.HtmlEncode(ReportTitle) + "</TD></tr>");
                oStringBuilder.Append("<tr><TD colspan=" + CNT + " style=" + excelTitle + "> Generated On " + System.DateTime.Now.ToString("dd-MMM-yyyy HH:mm:ss"));
                oStringBuilder.Append("</TD></tr>");
                oStringBuilder.Append("</table>");
                oStringBuilder.Append("<table border=\"1\" cellspacing=\"0\" cellpadding=\"3\" style=" + excelTable + ">");
                // The three empty header cells sit above the three image columns that every data
                // row starts with.
                oStringBuilder.Append("<tr style=" + excelHeader + "><td></td><td></td><td></td>");
                for (int iCtr = 0; iCtr <= oDS.Tables[0].Columns.Count - 1; iCtr++)
                {
                    oStringBuilder.Append("<td > " + HttpUtility.HtmlEncode(oDS.Tables[0].Columns[iCtr].ColumnName.ToString()) + " </td>");
                }
                oStringBuilder.Append("</tr>");

                // These counters carry row-range strings from one iteration to the next: start and
                // nCol for top-level groups, pCol for the second level, skuCol for the third. A
                // row's level is set by which of columns 0, 1 and 2 is the first non-empty one.
                int start = 0;
                int nCol = 0;
                int pCol = 0, skuCol = 0;
                int end = 0, end1 = 0;

                for (int iRow1 = 0; iRow1 <= oDS.Tables[0].Rows.Count - 1; iRow1++)
                {

                    // A row is a top-level group row exactly when column 0 is non-empty; the same
                    // test is repeated inside the cell loop, so the two must stay in step.
                    if (oDS.Tables[0].Rows[iRow1][0].ToString() != "")
                        oStringBuilder.Append("<tr align=left style=" + excelTotal + ">");
                    else
                        oStringBuilder.Append("<tr id='Row-" + iRow1 + "' style='display:none' align=right>");

                    for (int iCtrr = 0; iCtrr <= oDS.Tables[0].Columns.Count - 1; iCtrr++)
                    {
                        if (oDS.Tables[0].Rows[iRow1][0].ToString() != "")
                        {
                            if (iCtrr == 0)
                            {
                                // Range for a top-level image: start is 0 while nCol is still 0,
                                // otherwise three past the previous nCol, and nCol then becomes
                                // the index of the row just before this one. Trace with group rows
                                // at 0, 5 and 9: row 0 gives "0--1" and nCol -1; row 5 gives start
                                // 2 and "2-4"; row 9 gives start 7 and "7-8". The quoted range
                                // goes to Toggle with 3 as the third argument.
                                if (nCol == 0)
                                    start = 0;
                                else
                                    start = nCol + 3;


                                nCol = iRow1 - 1;

                                end = nCol;
                                string stry = "\"" + start + "-" + nCol + "\"";
                                oStringBuilder.Append("<td><img ID='imgTab' onclick='javascript:Toggle(this, " + stry + ",3);'  src='plus.gif' /></td><td></td><td></td><td align=left>" + ((oDS.Tables[0].Rows[iRow1][iCtrr].ToString() == "") ? "&nbsp;" : HttpUtility.HtmlEncode(oDS.Tables[0].Rows[iRow1][iCtrr].ToString())) + "</td>");
                            }
                            else if (iCtrr == 1)
                            {
                                // Each top-level row adds one to pCol and two to skuCol, so the
                                // second- and third-level ranges computed later depend on how many
                                // groups came before.
                                pCol++;
                                oStringBuilder.Append("<td id='Td-" + iRow1 + "' align=left>" + ((oDS.Tables[0].Rows[iRow1][iCtrr].ToString() == "") ? "&nbsp;" : HttpUtility.HtmlEncode(oDS.Tables[0].Rows[iRow1][iCtrr].ToString())) + "</td>");
                            }
                            else if (iCtrr == 2)
                            {
                                skuCol += 2;
                                oStringBuilder.Append("<td id='Tdd-" + iRow1 + "' align=left>" + ((oDS.Tables[0].Rows[iRow1][iCtrr].ToString() == "") ? "&nbsp;" : HttpUtility.HtmlEncode(oDS.Tables[0].Rows[iRow1][iCtrr].ToString())) + "</td>");

                            }
                            else
                                oStringBuilder.Append("<td align=right >" + HttpUtility.HtmlEncode((oDS.Tables[0].Rows[iRow1][iCtrr].ToString() == "") ? (object)0 : oDS.Tables[0].Rows[iRow1][iCtrr]) + "</td>");
                        }
                        else
                        {
                            // For rows with an empty column 0: a non-empty column 1 marks a
                            // second-level row, otherwise a non-empty column 2 marks a third-level
                            // row, otherwise the row is a leaf. The image moves one cell to the
                            // right per level, so the value always lands in the fourth cell.
                            if (iCtrr == 0)
                            {
                                if (oDS.Tables[0].Rows[iRow1][1].ToString() != "")
                                {

                                    // The second-level range runs from pCol to the row before this
                                    // one, then pCol jumps to two past that row. Example: pCol 1
                                    // at row 4 gives "1-3" and sets pCol to 5.
                                    end = iRow1 - 1;
                                    string stry = "\"" + pCol + "-" + end + "\"";

                                    pCol = end + 2;
                                    oStringBuilder.Append("<td>&nbsp;&nbsp;</td><td><img ID='imgTab' onclick='javascript:Toggle1(this, " + stry + ",3);'  src='plus.gif' /></td><td></td><td align=left>" + ((oDS.Tables[0].Rows[iRow1][iCtrr].ToString() == "") ? "&nbsp;" : HttpUtility.HtmlEncode(oDS.Tables[0].Rows[iRow1][iCtrr].ToString())) + "</td>");

                                }
                                else if (oDS.Tables[0].Rows[iRow1][2].ToString() != "")
                                {
                                    // skuCol is raised by one when pCol has passed it, the range
                                    // runs from skuCol to the previous row, and skuCol then
                                    // restarts two past that row. Example: pCol 5 and skuCol 4 at
                                    // row 7 raise skuCol to 5, give "5-6", and leave skuCol at 8.
                                    if (pCol > skuCol) skuCol++;
                                    end1 = iRow1 - 1;
                                    string sty = "\"" + skuCol + "-" + end1 + "\"";


                                    skuCol = end1 + 2;
                                    oStringBuilder.Append("<td>&nbsp;&nbsp;</td><td>&nbsp;&nbsp;</td><td><img ID='imgTab' onclick='javascript:ToggleSKU(this, " + sty + ",3);'  src='plus.gif' /></td><td align=left>" + ((oDS.Tables[0].Rows[iRow1][iCtrr].ToString() == "") ? "&nbsp;" : HttpUtility.HtmlEncode(oDS.Tables[0].Rows[iRow1][iCtrr].ToString())) + "</td>");

                                }
                                else
                                    oStringBuilder.Append("<td>&nbsp;&nbsp;</td><td>&nbsp;&nbsp;</td><td>&nbsp;&nbsp;</td><td align=right>" + ((oDS.Tables[0].Rows[iRow1][iCtrr].ToString() == "") ? "&nbsp;" : HttpUtility.HtmlEncode(oDS.Tables[0].Rows[iRow1][iCtrr].ToString())) + "</td>");
                            }
                            else if (iCtrr == 1)
                            {
                                if (oDS.Tables[0].Rows[iRow1][2].ToString() != "")
                                {

                                }
                                // Cell ids are built from the row index, so Td-<row> and Tdd-<row>
                                // are unique within the table for columns 1 and 2.
                                oStringBuilder.Append("<td id='Td-" + iRow1 + "' align=left>" + ((oDS.Tables[0].Rows[iRow1][iCtrr].ToString() == "") ? "&nbsp;" : HttpUtility.HtmlEncode(oDS.Tables[0].Rows[iRow1][iCtrr].ToString())) + "</td>");

                            }
                            else if (iCtrr == 2)
                                oStringBuilder.Append("<td id='Tdd-" + iRow1 + "' align=left>" + ((oDS.Tables[0].Rows[iRow1][iCtrr].ToString() == "") ? "&nbsp;" : HttpUtility.HtmlEncode(oDS.Tables[0].Rows[iRow1][iCtrr].ToString())) + "</td>");
                            else
                                oStringBuilder.Append("<td align=right>" + HttpUtility.HtmlEncode((oDS.Tables[0].Rows[iRow1][iCtrr].ToString() == "") ? (object)0 : oDS.Tables[0].Rows[iRow1][iCtrr]) + "</td>");
                        }
                    }
                    // Each source row yields exactly one table row, so the index in Row-<index>,
                    // Td-<index> and in the range strings is the DataTable row index.
                    oStringBuilder.Append("</tr>");

                }

                oStringBuilder.Append("</table></form></body></html>");

            }
            catch (OdbcException OdbcEx)
            {
                WriteToLog("Export_Master_Excel Function", OdbcEx.ToString());
            }
            // After a logged OdbcException the markup built up to that point is still returned to
            // the caller.
            return oStringBuilder.ToString();
        }
        #endregion

        #region DistributorFileUploadStatus_Excel
        /* New excel format for fileupload status*/

        public string DistributorFileUploadStatus_Excel(DataSet oDS, string datePeriod, string userName)
        {
            // Builds an HTML status grid of one header row plus one row per data row. Columns
            // whose name contains '/' are status columns, coloured and labelled from two
            // comma-separated SETTINGS values. The shared conn is opened here and closed in
            // finally, and an OdbcException is rethrown unchanged.
            fetchExcelCss();
            string hdFileName = "";
            StringBuilder oStringBuilder = null;
            string color;
            // The one-empty-entry defaults make the lookups below fall back to white and blank
            // text when a setting row is missing or NULL.
            string[] lstColor = { "" };
            string[] lstText = { "" };
            string yesText, noText;
            string colorList, textList;
            try
            {
                // The generation timestamp is kept in hdFileName and shown in the title row.
                hdFileName = System.DateTime.Now.ToString("dd-MMM-yyyy HH:mm:ss");
                int CNT = oDS.Tables[0].Columns.Count;
                string sdate = "";
                string value = "";
                StringWriter oStringWriter = new StringWriter();
                HtmlTextWriter oHtmlTextWriter = new HtmlTextWriter(oStringWriter);
                oStringBuilder = new StringBuilder();
                // CNT as colspan lets the title and the two spacer rows stretch across all data
                // columns.
                oStringBuilder.Append("<body><html><table style=" + excelTable + "><tr><TD style=" + excelMainHeader + " colspan=" + CNT + " align='center'>Distributor File Upload Status</TD></tr>");

                oStringBuilder.Append("<tr><TD colspan=" + CNT + " style=" + excelTitle + "> Generated On " + hdFileName);
                oStringBuilder.Append("</TD></tr>");
                oStringBuilder.Append("<tr><TD colspan=" + CNT + "></TD></tr>");
                oStringBuilder.Append("<tr><TD colspan=" + CNT + "></TD></tr>");

                oStringBuilder.Append("</table><table border=\"1\" cellspacing=\"0\" cellpadding=\"3\">");

                oStringBuilder.Append("<tr style=" + excelHeader + ">");

                for (int iCtr = 0; iCtr < oDS.Tables[0].Columns.Count; iCtr++)
                {
                    sdate = oDS.Tables[0].Columns[iCtr].ColumnName;

                    // Names without '/' become TH cells; status columns show only the text before
                    // the last '/', so "P/Q/R" is shown as "P/Q".
                    if (!sdate.Contains("/"))
                        oStringBuilder.Append("<TH rowspan'2'>" + HttpUtility.HtmlEncode(sdate) + "</TH>");
                    else
                        oStringBuilder.Append("<TD rowspan'2'>" + HttpUtility.HtmlEncode(sdate.Substring(0, sdate.LastIndexOf("/"))) + "</TD>");
                }

                oStringBuilder.Append("</tr>");

                // Both setting reads share this one connection; the finally block closes it even
                // when a read fails.
                conn = new OdbcConnection(connectionString);
                conn.Open();
                OdbcCommand dcmdGetSetting = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'FILEUPLOADSTATUSCOLOR'", conn);
                object oGetSetting = dcmdGetSetting.ExecuteScalar();

                // ExecuteScalar returns null when no row matches and DBNull.Value when NAME is
                // NULL; either way the default single empty entry is kept.
                if (oGetSetting != null && oGetSetting != DBNull.Value)
                {
                    colorList = oGetSetting.ToString();
                    // Split keeps empty entries, so "red,," gives three items; the first is the
                    // colour for value "1" and the second the colour for empty values.
                    lstColor = colorList.Split(new char[] { ',' });
                }

                dcmdGetSetting = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'FILEUPLOADSTATUSTEXT'", conn);
                oGetSetting = dcmdGetSetting.ExecuteScalar();

                if (oGetSetting != null && oGetSetting != DBNull.Value)
                {
                    textList = oGetSetting.ToString();
                    lstText = textList.Split(new char[] { ',' });
                }

                conn.Close();

                for (int iCtr = 0; iCtr < oDS.Tables[0].Rows.Count; iCtr++)
                {
                    oStringBuilder.Append("<TR style=" + excelTD + ">");
                    for (int iCtrr = 0; iCtrr < oDS.Tables[0].Columns.Count; iCtrr++)
                    {
                        // Each cell is one of three kinds: a "yes" status cell, a "no" status
                        // cell, or plain encoded text for any other value or any non-status
                        // column.
                        value = oDS.Tables[0].Rows[iCtr][iCtrr].ToString();
                        sdate = oDS.Tables[0].Columns[iCtrr].ColumnName;

                        // Joins the trimmed columns 1 to 3, so the table needs at least four
                        // columns or the row indexer throws. Status colouring applies only when at
                        // least one of them is non-empty; otherwise even status columns fall
                        // through to plain text.
                        string country = oDS.Tables[0].Rows[iCtr][1].ToString().Trim() + oDS.Tables[0].Rows[iCtr][2].ToString().Trim() + oDS.Tables[0].Rows[iCtr][3].ToString().Trim();

                        // A status cell holding "1" takes the first colour and text, with white
                        // and blank when the first entry is empty.
                        if (value == "1" && sdate.Contains("/") && country != "")
                        {
                            if (lstColor[0] == "")
                                color = "#FFFFFF";
                            else
                                color = lstColor[0];

                            if (lstText[0] == "")
                                yesText = "";
                            else
                                yesText = lstText[0];

                            oStringBuilder.Append("<TD bgcolor='" + color + "'>" + yesText + "</TD>");
                        }
                        else if (value == "" && sdate.Contains("/") && country != "")
                        {
                            // The second entry is used only when the list has exactly two items:
                            // "green,red" gives red here, while "green" or "green,red,blue" gives
                            // white. The text list follows the same rule on its own.
                            if (lstColor.Length == 2)
                                color = lstColor[1];
                            else
                                color = "#FFFFFF";

                            if (lstText.Length == 2)
                                noText = lstText[1];
                            else
                                noText = "";

                            oStringBuilder.Append("<TD bgcolor='" + color + "'>" + noText + "</TD>");
                        }
                        else
                            oStringBuilder.Append("<TD>" + HttpUtility.HtmlEncode(value) + "</TD>");
                    }
                    oStringBuilder.Append("</TR>");
                }
                oStringBuilder.Append("</table>");
                oStringBuilder.Append("</body></html>");
            }
            catch (OdbcException)
            {
                throw;
            }
            finally
            {
                // Runs on success and failure alike; calling Close again after the earlier Close
                // has no effect on an already closed OdbcConnection.
                conn.Close();
            }
            return oStringBuilder.ToString();
        }

        #endregion DistributorFileUploadStatus_Excel

        #region NEW CUSTOMER
        /// <summary>
        /// Runs dbo.prNewParty with no parameters and routes the result by ExcelDataset. "Excel"
        /// writes a report named UserName + "NewParty" + timestamp; "DASHBOARD" writes one named
        /// DASHBOARD_&lt;UserId&gt; with format "1"; any other value puts the first table in
        /// DataGrid1. The comparisons are case-sensitive. Errors are not rethrown: they are logged
        /// and the log file is mailed to the LOGFILEMAILID setting, so the caller gets no sign of
        /// failure.
        /// </summary>
        private void executeNewCustomerStoredProcedure(string criteria, string ExcelDataset)
        {
            DataSet dsoriginal;
            string DT = "";
            try
            {
                WriteToLog("executeNewCustomerStoredProcedure", "BEGIN ");
                SqlDataAdapter odacOriginal;

                System.DateTime DDT = System.DateTime.Now;
                // The round trip through a string drops fractions of a second. In the name pattern
                // MMM gives an abbreviated month name and hh the 12-hour clock, so hour 14 appears
                // as 02.
                DDT = System.DateTime.Parse(DDT.ToString());
                DT = DDT.ToString("yyyyMMMddhhmmss");
                dsoriginal = new DataSet();

                // SPConn and SPComm are shared fields, replaced on every call and closed and
                // disposed in finally.
                SPConn = new SqlConnection(SqlConnectionString);
                SPComm = new SqlCommand("dbo.prNewParty", SPConn);
                // A CommandTimeout of 0 means no time limit, so this call waits for the procedure
                // however long it runs.
                SPComm.CommandTimeout = 0;
                SPComm.CommandText = "dbo.prNewParty";
                SPComm.CommandType = CommandType.StoredProcedure;

                WriteToLog("executeNewCustomerStoredProcedure", "Before Executing Store Procedure For User " + UserId);
                // The procedure only runs inside Fill below, so the "After Executing" log line
                // marks just the opened connection.
                SPConn.Open();
                WriteToLog("executeNewCustomerStoredProcedure", "After Executing Store Procedure For User " + UserId);
                odacOriginal = new SqlDataAdapter();
                odacOriginal.SelectCommand = SPComm;
                // Fill on a connection that is already open leaves it open, hence the explicit
                // Close right after.
                odacOriginal.Fill(dsoriginal);
                SPConn.Close();
                WriteToLog("After Filling DataSet for For User ", UserId);
                // The order matters: "WISE: New Party: All" becomes " New Party All", while
                // removing colons first would leave "WISE" in the title.
                rptTitle = rptTitle.Replace("WISE:", "");
                rptTitle = rptTitle.Replace(":", "");

                rptName = UserName + "NewParty" + DT;

                if (ExcelDataset == "Excel")
                    excel(dsoriginal, rptName, "New Party", rptTitle, format);
                else if (ExcelDataset == "DASHBOARD")
                {
                    // The dashboard path also overwrites rptName, so the shared field matches the
                    // name passed to excel.
                    rptName = "DASHBOARD_" + UserId;
                    excel(dsoriginal, "DASHBOARD_" + UserId, "New Party", rptTitle, "1");
                }
                else
                    DataGrid1 = dsoriginal.Tables[0];


                WriteToLog("executeNewCustomerStoredProcedure", "After Creating DataSet Or Excel For User " + UserId);



            }
            catch (SqlException SqlSECusMast)
            {
                // Message and inner exception text go to the log, then the whole log file is
                // mailed with "ERROR".
                WriteToLog("executeNewCustomerStoredProcedure", SqlSECusMast.Message + " " + (SqlSECusMast.InnerException != null ? SqlSECusMast.InnerException.ToString() : ""));
                sendMail(getSettings("LOGFILEMAILID"), logFilePath + logFile, "ERROR");
            }
            catch (Exception exp)
            {
                WriteToLog("executeNewCustomerStoredProcedure", exp.Message + " " + (exp.InnerException != null ? exp.InnerException.ToString() : ""));
                sendMail(getSettings("LOGFILEMAILID"), logFilePath + logFile, "ERROR");
            }
            finally
            {
                // Runs after a failure too, so the shared connection is not left open.
                SPConn.Close();
                SPComm.Dispose();
                WriteToLog("executeNewCustomerStoredProcedure", " END ");
            }

        }
        #endregion New CUSTOMER

        #region CLOSED CUSTOMER
        private void executeClosedCustomerStoredProcedure(string criteria, string ExcelDataset)
        {
            DataSet dsoriginal;
            string DT = "";
            try
            {
                WriteToLog("executeClosedCustomerStoredProcedure", "BEGIN ");
                SqlDataAdapter odacOriginal;

                DateTime DDT = System.DateTime.Now;
                DDT = System.DateTime.Parse(DDT.ToString());
                DT = DDT.ToString("yyyyMMMddhhmmss");
                dsoriginal = new DataSet();

                SPConn = new SqlConnection(SqlConnectionString);
                SPComm = new SqlCommand("dbo.prClosedParty", SPConn);
                SPComm.CommandTimeout = 0;
                SPComm.CommandText = "dbo.prClosedParty";
                SPComm.CommandType = CommandType.StoredProcedure;
                // In this SqlParameter overload the fourth argument is a source column name, so
                // the text "Input" goes into SourceColumn; the direction stays at its default of
                // Input. @UserId is declared as VarChar of size 15.
                SPComm.Parameters.Add(new SqlParameter("@UserId", SqlDbType.VarChar, 15, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@UserId"].Value = UserId;


                WriteToLog("executeClosedCustomerStoredProcedure", "Before Executing Store Procedure For User " + UserId);
                SPConn.Open();
                WriteToLog("executeClosedCustomerStoredProcedure", "After Executing Store Procedure For User " + UserId);
                odacOriginal = new SqlDataAdapter();
                odacOriginal.SelectCommand = SPComm;
                odacOriginal.Fill(dsoriginal);
                SPConn.Close();
                WriteToLog("After Filling DataSet for Closed Customer For User ", UserId);
                rptTitle = rptTitle.Replace("WISE:", "");
                rptTitle = rptTitle.Replace(":", "");

                // Excel reports are named UserName + "ClosedParty" + the second-resolution
                // timestamp built above.
                rptName = UserName + "ClosedParty" + DT;

                if (ExcelDataset == "Excel")
                    excel(dsoriginal, rptName, "Closed Party", rptTitle, format);
                else if (ExcelDataset == "DASHBOARD")
                {
                    rptName = "DASHBOARD_" + UserId;
                    excel(dsoriginal, "DASHBOARD_" + UserId, "Closed Party", rptTitle, "1");
                }
                else
                    DataGrid1 = dsoriginal.Tables[0];


                WriteToLog("executeClosedCustomerStoredProcedure", "After Creating DataSet Or Excel For User " + UserId);

            }
            catch (SqlException SqlSECusMast)
            {
                WriteToLog("executeClosedCustomerStoredProcedure", SqlSECusMast.Message + " " + (SqlSECusMast.InnerException != null ? SqlSECusMast.InnerException.ToString() : ""));
                sendMail(getSettings("LOGFILEMAILID"), logFilePath + logFile, "ERROR");
            }
            catch (Exception exp)
            {
                WriteToLog("executeClosedCustomerStoredProcedure", exp.Message + " " + (exp.InnerException != null ? exp.InnerException.ToString() : ""));
                sendMail(getSettings("LOGFILEMAILID"), logFilePath + logFile, "ERROR");
            }
            finally
            {
                SPConn.Close();
                SPComm.Dispose();
                WriteToLog("executeClosedCustomerStoredProcedure", " END ");
            }
        }
        #endregion CLOSED CUSTOMER

        #region UN BILLED BY SALES REP
        private void executeUnBilledOutletReportStoredProcedure(string criteria, string ExcelDataset)
        {
            DataSet dsoriginal;
            string DT = "";
            try
            {
                string sCriteria = criteria;
                // criteria is split on single spaces and tokens 1 to 4 are read, while token 0 is
                // ignored. Each value is the text after the first ':', e.g. "R Month:M Year:Y
                // Granularity:G GranularityID:N" gives M, Y, G and N. A token without ':' is
                // passed whole, because IndexOf returns -1 and the substring starts at 0. Fewer
                // than five tokens throw IndexOutOfRangeException, which the general catch logs
                // and mails. A value containing a space is split across tokens.
                string[] arrCriteria = sCriteria.Split(new char[] { ' ' });
                WriteToLog("executeUnBilledOutletReportStoredProcedure", "BEGIN ");
                SqlDataAdapter odacOriginal;
                DateTime DDT = System.DateTime.Now;
                DDT = System.DateTime.Parse(DDT.ToString());
                DT = DDT.ToString("yyyyMMMddhhmmss");
                dsoriginal = new DataSet();
                SPConn = new SqlConnection(SqlConnectionString);
                SPComm = new SqlCommand("dbo.prUnBilledOutletReport", SPConn);
                SPComm.CommandTimeout = 0;
                SPComm.CommandText = "dbo.prUnBilledOutletReport";
                SPComm.CommandType = CommandType.StoredProcedure;
                SPComm.Parameters.Add(new SqlParameter("@UserId", SqlDbType.VarChar, 15, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@UserId"].Value = UserId;
                SPComm.Parameters.Add(new SqlParameter("@Month", SqlDbType.VarChar, 100, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@Month"].Value = arrCriteria[1].Substring(arrCriteria[1].IndexOf(':') + 1);
                SPComm.Parameters.Add(new SqlParameter("@Year", SqlDbType.VarChar, 100, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@Year"].Value = arrCriteria[2].Substring(arrCriteria[2].IndexOf(':') + 1);
                SPComm.Parameters.Add(new SqlParameter("@Granularity", SqlDbType.VarChar, 1000, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@Granularity"].Value = arrCriteria[3].Substring(arrCriteria[3].IndexOf(':') + 1);
                SPComm.Parameters.Add(new SqlParameter("@GranularityID", SqlDbType.VarChar, 1000, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@GranularityID"].Value = arrCriteria[4].Substring(arrCriteria[4].IndexOf(':') + 1);
                WriteToLog("executeUnBilledOutletReportStoredProcedure", "Before Executing Store Procedure For User " + UserId);
                SPConn.Open();
                WriteToLog("executeUnBilledOutletReportStoredProcedure", "After Executing Store Procedure For User " + UserId);
                odacOriginal = new SqlDataAdapter();
                odacOriginal.SelectCommand = SPComm;
                // SelectCommand is SPComm itself, so this repeats the unlimited timeout set above.
                odacOriginal.SelectCommand.CommandTimeout = 0;
                // No Close follows this Fill; the connection stays open until the finally block.
                odacOriginal.Fill(dsoriginal);
                WriteToLog("After Filling DataSet for For User ", UserId);
                rptTitle = rptTitle.Replace("WISE:", "");
                rptTitle = rptTitle.Replace(":", "");
                // The report name keeps the spaces of "UnBilled Outlet Report" between UserName
                // and the timestamp.
                rptName = UserName + "UnBilled Outlet Report" + DT;
                if (ExcelDataset == "Excel")
                    excelPackwiseAvailability(dsoriginal, rptName, "UnBilled Outlet Report", rptTitle, format);
                else if (ExcelDataset == "DASHBOARD")
                {
                    rptName = "DASHBOARD_" + UserId;
                    excel(dsoriginal, "DASHBOARD_" + UserId, "UnBilled Outlet Report", rptTitle, "1");
                }
                else
                    DataGrid1 = dsoriginal.Tables[0];
                WriteToLog("executeUnBilledOutletReportStoredProcedure", "After Creating DataSet Or Excel For User " + UserId);

            }
            catch (SqlException SqlSEUserCount)
            {
                WriteToLog("executeUnBilledOutletReportStoredProcedure", SqlSEUserCount.Message + " " + (SqlSEUserCount.InnerException != null ? SqlSEUserCount.InnerException.ToString() : ""));
                sendMail(getSettings("LOGFILEMAILID"), logFilePath + logFile, "ERROR");
            }
            catch (Exception exp)
            {
                WriteToLog("executeUnBilledOutletReportStoredProcedure", exp.Message + " " + (exp.InnerException != null ? exp.InnerException.ToString() : ""));
                sendMail(getSettings("LOGFILEMAILID"), logFilePath + logFile, "ERROR");
            }
            finally
            {
                SPConn.Close();
                SPComm.Dispose();
                WriteToLog("executeUnBilledOutletReportStoredProcedure", " END ");
            }

        }
        #endregion UN BILLED BY SALES REP

        #region Area Jumping Report
        /// <summary>
        /// Same flow with dbo.prCustomerAreaJumpingReport and six values taken from criteria; as in
        /// the unbilled report, Excel output goes through excelPackwiseAvailability and dashboard
        /// output through excel.
        /// </summary>
        private void executeCustomerAreaJumpingReportStoredProcedure(string criteria, string ExcelDataset)
        {
            DataSet dsoriginal;
            string DT = "";
            try
            {
                string sCriteria = criteria;
                // criteria is split on '|', and tokens 1 to 6 map in order to @AreaId,
                // @DistributorId, @ItemClassification, @FromDate, @ToDate and @UOMValue; token 0
                // is ignored. Values may contain spaces here. Example:
                // "X|Area:A1|Dist:D1|Class:C|From:F|To:T|UOM:U" gives A1, D1, C, F, T and U. A
                // missing token throws and is handled by the general catch.
                string[] arrCriteria = sCriteria.Split(new char[] { '|' });
                WriteToLog("executeCustomerAreaJumpingReportStoredProcedure", "BEGIN ");
                SqlDataAdapter odacOriginal;
                DateTime DDT = System.DateTime.Now;
                DDT = System.DateTime.Parse(DDT.ToString());
                DT = DDT.ToString("yyyyMMMddhhmmss");
                dsoriginal = new DataSet();
                SPConn = new SqlConnection(SqlConnectionString);
                SPComm = new SqlCommand("dbo.prCustomerAreaJumpingReport", SPConn);
                SPComm.CommandTimeout = 0;
                SPComm.CommandText = "dbo.prCustomerAreaJumpingReport";
                SPComm.CommandType = CommandType.StoredProcedure;
                SPComm.Parameters.Add(new SqlParameter("@UserId", SqlDbType.VarChar, 15, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@UserId"].Value = UserId;
                SPComm.Parameters.Add(new SqlParameter("@AreaId", SqlDbType.VarChar, 100, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@AreaId"].Value = arrCriteria[1].Substring(arrCriteria[1].IndexOf(':') + 1);
                SPComm.Parameters.Add(new SqlParameter("@DistributorId", SqlDbType.VarChar, 100, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@DistributorId"].Value = arrCriteria[2].Substring(arrCriteria[2].IndexOf(':') + 1);
                SPComm.Parameters.Add(new SqlParameter("@ItemClassification", SqlDbType.VarChar, 1000, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@ItemClassification"].Value = arrCriteria[3].Substring(arrCriteria[3].IndexOf(':') + 1);
                SPComm.Parameters.Add(new SqlParameter("@FromDate", SqlDbType.VarChar, 1000, ParameterDirection.Input.ToString()));
                // The dates are passed as VarChar text, so their format is whatever the criteria
                // string carries.
                SPComm.Parameters["@FromDate"].Value = arrCriteria[4].Substring(arrCriteria[4].IndexOf(':') + 1);
                SPComm.Parameters.Add(new SqlParameter("@ToDate", SqlDbType.VarChar, 1000, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@ToDate"].Value = arrCriteria[5].Substring(arrCriteria[5].IndexOf(':') + 1);
                SPComm.Parameters.Add(new SqlParameter("@UOMValue", SqlDbType.VarChar, 1000, ParameterDirection.Input.ToString()));
                SPComm.Parameters["@UOMValue"].Value = arrCriteria[6].Substring(arrCriteria[6].IndexOf(':') + 1);


                WriteToLog("executeCustomerAreaJumpingReportStoredProcedure", "Before Executing Store Procedure For User " + UserId);
                SPConn.Open();
                WriteToLog("executeCustomerAreaJumpingReportStoredProcedure", "After Executing Store Procedure For User " + UserId);
                odacOriginal = new SqlDataAdapter();
                odacOriginal.SelectCommand = SPComm;
                odacOriginal.SelectCommand.CommandTimeout = 0;
                odacOriginal.Fill(dsoriginal);
                WriteToLog("After Filling DataSet for For User ", UserId);
                rptTitle = rptTitle.Replace("WISE:", "");
                rptTitle = rptTitle.Replace(":", "");
                // Excel reports are named UserName + "AreaJumpingReport" + timestamp; the
                // dashboard path below replaces the name with DASHBOARD_<UserId>.
                rptName = UserName + "AreaJumpingReport" + DT;
                if (ExcelDataset == "Excel")
                    excelPackwiseAvailability(dsoriginal, rptName, "Area Jumping Report", rptTitle, format);
                else if (ExcelDataset == "DASHBOARD")
                {
                    rptName = "DASHBOARD_" + UserId;
                    excel(dsoriginal, "DASHBOARD_" + UserId, "Area Jumping Report", rptTitle, "1");
                }
                else
                    DataGrid1 = dsoriginal.Tables[0];
                WriteToLog("executeCustomerAreaJumpingReportStoredProcedure", "After Creating DataSet Or Excel For User " + UserId);
            }
            catch (SqlException SqlSEUserCount)
            {
                WriteToLog("executeCustomerAreaJumpingReportStoredProcedure", SqlSEUserCount.Message + " " + (SqlSEUserCount.InnerException != null ? SqlSEUserCount.InnerException.ToString() : ""));
                sendMail(getSettings("LOGFILEMAILID"), logFilePath + logFile, "ERROR");
            }
            catch (Exception exp)
            {
                WriteToLog("executeCustomerAreaJumpingReportStoredProcedure", exp.Message + " " + (exp.InnerException != null ? exp.InnerException.ToString() : ""));
                sendMail(getSettings("LOGFILEMAILID"), logFilePath + logFile, "ERROR");
            }
            finally
            {
                SPConn.Close();
                SPComm.Dispose();
                WriteToLog("executeCustomerAreaJumpingReportStoredProcedure", " END ");
            }

        }
        #endregion Area Jumping Report

    }
}
