/*
 * Builds HTML table markup for Excel-style report exports and loads the settings a report and mail
 * job needs. The constructor reads folder paths, flags and format values from a settings table
 * over ODBC into instance fields, creates missing report folders and logs through WriteToLog. Each
 * export method walks a DataSet's tables from last to first and writes title rows, a two-level
 * column header and one row per data row, returning all of it as one string. Both export methods
 * record progress in the web session, so they need a current HTTP request with session state, and
 * both may rename columns of the DataSet passed in.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.IO;
using Ionic.Zip;
using System.Data;
using System.Xml;
using System.Web;
using System.Linq;
using System.Text;
using System.Data.OleDb;
using System.DirectoryServices;
using System.Net.Mail;
using System.Web.UI;

namespace CallaTo
{
    #region TestMailImportClass
    public partial class TestMailImport
    {

        private MailMessage mailMessage;
        private Attachment mailAttach;
        private OdbcConnection mailConn;
        private OdbcDataReader reader, readerFile;
        private OdbcCommand com, comFile;
        OdbcCommand cmd = new OdbcCommand();
        string strSql;
        DateTime lastSentDate;
        public string Criteria = "";
        public string UserId = "";
        /// <summary>
        /// Parsed with int.Parse from the FIRSTMONTH setting, so the constructor throws when that
        /// value is not an integer.
        /// </summary>
        public int FirstMonth;
        public string errorLocation, errorPosition;
        private string frequency = "", format = "";
        public string rptTitle = "";
        private decimal ControlId;
        private string UserName = "", rptName = "", GraphType = "";
        /// <summary>
        /// Read from the REPORTPATH setting; the constructor creates this folder when it does not
        /// exist.
        /// </summary>
        private string rptPath = "";
        private string settingName = "";
        private string connectionString = "";
        private string SqlConnectionString = "";
        private string iniPath = "";
        /// <summary>
        /// readINI appends this name to iniPath; the leading backslash acts as the path separator.
        /// </summary>
        private string iniFile = "\\espirit.ini";
        private string ReportId1 = "", SerialNo1 = "";
        //Datagrid for the Reports and Dashboards       
        public DataTable DataGrid1 = null;
        public DataSet dsDashBoard = null;
        public DataSet DataGrid2 = null;
        XmlTextWriter xmlWriterBrand, xmlWriterCustClass, xmlWriterArea, xmlWriterArea1;
        private string compname = "";
        /// <summary>
        /// Static, so every instance shares these streams; readINI assigns and closes fileReader on
        /// each call.
        /// </summary>
        private static FileStream writer, fileReader;
        private StreamWriter streamWriter;
        private StreamReader streamReader;
        /// <summary>
        /// Set by the constructor to the IMPORTPATH setting followed by a Log subfolder.
        /// </summary>
        private string logFilePath = "";
        /// <summary>
        /// Fixed when the instance is created, as reportsAndMailLog_ plus an eight-digit
        /// year-month-day stamp and .txt. A long-lived instance therefore keeps writing to the file
        /// named for the day it was built.
        /// </summary>
        private string logFile = "reportsAndMailLog_" + System.DateTime.Now.Date.ToString("yyyyMMdd") + ".txt";
        //To get the ISS virtual directory path
        private string serverName = "localhost";
        /// <summary>
        /// Schema class name that IIS directory entries use for virtual directories.
        /// </summary>
        private string virtualDirectorySchemaName = "IIsWebVirtualDir";
        private DirectoryEntry iisServer;
        public DataTable dtSMS = null;
        private OdbcConnection conn, conn1;
        string trialCriteria;

        String FavouriteId;

        private int insertStart = 0;
        private int insertEnd = 0;
        private int frmstartIndex = 0;
        private int frmendIndex = 0;
        private int tostartIndex = 0;
        private int toendIndex = 0;

        public string pubReportId = "";
        public string isDivision = "";
        public string isCriteria = "";
        public string isDivisionSingle = "";
        public string isCriteriaSingle = "";
        public string isCriteriaAreaJumping = "";
        /// <summary>
        /// This flag and the two below are read with bool.Parse, which accepts only True or False
        /// in any letter case and throws on other text.
        /// </summary>
        bool CriteEngine;
        bool IsExcel;
        /// <summary>
        /// Column grouping text supplied by the caller. When it contains BRAND or ITEM, the export
        /// methods strip a prefix ending in ~ from column names.
        /// </summary>
        public string colGrpTemp = "";
        public string MTDDate = "";
        DataSet dsSP = new DataSet();
        bool isMailReport;

        private static string[] parts;
        public string colGroup = "";
        private List<string> styleSheets;
        string aa = null, ss = null;
        /// <summary>
        /// Inline CSS for Excel-bound HTML cells. The mso-number-format in excelTD asks Excel to
        /// show numbers with thousands separators and no decimals.
        /// </summary>
        private static string excelHeader = "font-family:calibri; font-Weight:bold;font-size:11pt", excelTitle = "font-family:calibri; font-Weight:bold;font-size:12pt", excelTD = "font-family:cambria; font-size:9pt; mso-number-format:\\#\\,\\#\\#0", excelTotal, excelMainHeader = "background-color:white;font-family:Book Antiqua; font-Weight:bold;font-size:12pt",
         excelTable, excelRed, excelGreen;
        private string strWinCss = "";
        bool uIdFlag = false;
        /// <summary>
        /// Filled from the same REPORTPATH setting as rptPath, so both name the same folder unless
        /// one is changed later.
        /// </summary>
        public string DashBoardPath = "";


        /// <attributes>
        ///		<name>strOutput</name>
        ///		<description>This attribute is string type and used in the Export_Data_To_HTML()function for the converting datasetTo String</description>
        ///		<scope>private</scope>
        /// </attributes>
        private string strOutput = "";

        /// <attributes>
        ///		<name>strOutPutBody</name>
        ///		<description>This attribute is string type and used in the Export_Data (DataSet oDS, string Format)function for the converting dataset to string</description>
        ///		<scope>private</scope>
        /// </attributes>
        private string strOutputBody = "";
        #region Send mail As Html
        /// <attributes>
        ///		<name>strSendMailAs</name>
        ///		<description This attribute is used to mail report as HTML or General></description>
        /// </attributes>
        private string strSendMailAs = "";
        #endregion

        /// <attributes>
        ///		<name>_letters</name>
        ///		<description>This attribute is string type any containing  letters from A-Z is used for excel column header</description>
        /// </attributes>
        private const string _letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        #region Favourite Words (New Category)
        /// <attributes>
        ///		<name>strPivotRowName</name>
        ///		<description>This attribute having pivot row name from distinct table which is used for putting pivot in row section</description>
        /// </attributes>
        private string strPivotRowName = string.Empty;
        /// <attributes>
        ///		<name>strPivotColumnStartIndex</name>
        ///		<description>This attribute having pivot start column index from distinct table which is used for putting pivot in column section</description>
        /// </attributes>
        private string strPivotColumnStartIndex = string.Empty;
        /// <attributes>
        ///		<name>strFavouriteData</name>
        ///		<description>This attribute having path where attachments are stored to be added in mail body</description>
        /// </attributes>
        private string strFavouriteData = string.Empty;
        /// <attributes>
        ///		<name>strMaxVoucherDate</name>
        ///		<description>This attribute having top voucher date (FavouriteCategory - 100007:Next N Days) 
        ///		from distinct table which is used in filename</description>
        /// </attributes>
        private string strMaxVoucherDate = string.Empty;
        private string strVoucherDateLabel = string.Empty;
        /// <attributes>
        ///		<name>IsZipFavouriteAttachment</name>
        ///		<description>This attribute having setting flag to zip fileattachment </description>
        ///		<default>true</default>
        /// </attributes>
        private bool IsZipFavouriteAttachment = true;

        /// <attributes>
        ///		<name>strFileextension</name>
        ///		<description>This attribute is used when one report sending as attachment</description>
        /// </attributes>
        private string strFileextension = string.Empty;
        /// <summary>
        /// Filled from COMPANYNAME only when that query returns a row; otherwise it stays empty.
        /// </summary>
        private string strCompanyName = string.Empty;
        private int flag = 0;
        #endregion


        private SqlConnection SPConn;
        private SqlCommand SPComm;

        public string currentMonthFromDate = "", currentMonthToDate = "", currentYearFromDate = "", currentYearToDate = "";
        private string controlName = "";
        public string PreviousFromYear = "", PreviousToYear = "", PreviousFromMonth = "", PreviousToMonth = "", FromNDays = "", ToNDays = "",
        CurrentWeekFrom = "", CurrentWeekTo = "", PreviousWeekFrom = "", PreviousWeekTo = "";

        /// <summary>
        /// Loads the settings one query at a time over a single ODBC connection. Each unguarded
        /// lookup calls ToString on the result of ExecuteScalar, so a missing settings row raises
        /// NullReferenceException. That exception is not caught by the OdbcException handler, but
        /// the finally block still closes the connection. A value that bool.Parse or int.Parse
        /// rejects also ends construction with an exception.
        /// </summary>
        public TestMailImport()
        {
            // Both keys come from the application configuration; only the ODBC string is used in
            // the constructor.
            connectionString = ConfigurationSettings.AppSettings["ConnectionString"];
            SqlConnectionString = ConfigurationSettings.AppSettings["SqlConnectionString"];

            conn = new OdbcConnection(connectionString);
            try
            {
                conn.Open();
                // Each lookup returns the name column of the settings row whose id matches.
                OdbcCommand comm = new OdbcCommand("select name from settings where id='REPORTPATH'", conn);
                rptPath = comm.ExecuteScalar().ToString();
                // Queries REPORTPATH again, so DashBoardPath receives the same value as rptPath.
                comm = new OdbcCommand("select name from settings where id='REPORTPATH'", conn);
                DashBoardPath = comm.ExecuteScalar().ToString();
                comm = new OdbcCommand("select name from settings where id='COMPANYNAME'", conn);
                compname = comm.ExecuteScalar().ToString();
                comm = new OdbcCommand("select name from settings where id='IMPORTPATH'", conn);
                logFilePath = comm.ExecuteScalar().ToString();
                // Log files go to a Log subfolder of the import path; for example, C:\Import
                // becomes C:\Import\Log\.
                logFilePath += "\\Log\\";
                OdbcCommand comm1 = new OdbcCommand("select name from settings where id='FIRSTMONTH'", conn);
                FirstMonth = int.Parse(comm1.ExecuteScalar().ToString());
                OdbcCommand comm2 = new OdbcCommand("select name from settings where id='CRITERIAENGINE'", conn);
                CriteEngine = bool.Parse(comm2.ExecuteScalar().ToString());
                comm2 = new OdbcCommand("select name from settings where id='USEEXCELOBJECT'", conn);
                IsExcel = bool.Parse(comm2.ExecuteScalar().ToString());
                comm = new OdbcCommand("select name from settings where id='Fileextension'", conn);
                strFileextension = comm.ExecuteScalar().ToString();
                comm2 = new OdbcCommand("select name from settings where id='MAILREPORTS'", conn);
                isMailReport = bool.Parse(comm2.ExecuteScalar().ToString());
                comm = new OdbcCommand("select name from settings where id='WINSTYLESHEET'", conn);
                strWinCss = comm.ExecuteScalar().ToString();

                #region Favourite Words
                comm = new OdbcCommand("select name from settings where id='PivotRowName'", conn);
                strPivotRowName = comm.ExecuteScalar().ToString();
                comm = new OdbcCommand("select name from settings where id='PivotColumnStartIndex'", conn);
                strPivotColumnStartIndex = comm.ExecuteScalar().ToString();
                comm = new OdbcCommand("select name from settings where id='FavouriteDataPath'", conn);
                strFavouriteData = comm.ExecuteScalar().ToString();
                comm = new OdbcCommand("select name from settings where id='IsZipFavouriteAttachment'", conn);
                // Read as an object so that a missing row (null) or a database NULL leaves the
                // default true instead of throwing.
                object objSetting = comm.ExecuteScalar();
                if (objSetting != null && objSetting != DBNull.Value)
                {
                    IsZipFavouriteAttachment = bool.Parse(objSetting.ToString());
                }
                comm2 = new OdbcCommand("SELECT Name, Id FROM SETTINGS WHERE (Id = 'COMPANYNAME')", conn);
                // ExecuteScalar returns the Name column of the first matching row. The query runs
                // twice, once for the null test and once for the value.
                if (comm2.ExecuteScalar() != null)
                {
                    strCompanyName = comm2.ExecuteScalar().ToString();
                }
                #endregion
                // logFilePath is already set above, so WriteToLog can use the configured folder
                // here. Directory.CreateDirectory also creates any missing parent folders.
                if (!Directory.Exists(rptPath))
                {
                    WriteToLog("Creating  rptPath ", rptPath);
                    Directory.CreateDirectory(rptPath);
                }
            }
            catch (OdbcException)
            {
                // Rethrown unchanged so the caller sees the ODBC failure; the finally block closes
                // the connection first.
                throw;
            }
            finally
            {
                if (conn.State == ConnectionState.Open) conn.Close();
            }

            // Reached only when the settings load succeeded, because every exception above leaves
            // the constructor. The check inside the try has normally created the folder already.
            if (!Directory.Exists(rptPath))
            {
                WriteToLog("Creating  rptPath ", rptPath);
                Directory.CreateDirectory(rptPath);
            }
            // DashBoardPath holds the REPORTPATH value, so this check usually finds the folder
            // created above.
            if (!Directory.Exists(DashBoardPath))
            {

                WriteToLog("Creating  DashBoardPath ", DashBoardPath);
                Directory.CreateDirectory(DashBoardPath);
            }
        }
        /// <summary>
        /// Returns only the first line of the ini file. When that line begins with id, id is
        /// removed from its start; otherwise the whole line is returned. For id "PATH=" and a first
        /// line "PATH=C:\Reports", the result is "C:\Reports". A missing file is logged and the
        /// initial value of line is returned. Read errors are logged with their stack trace and are
        /// not rethrown.
        /// </summary>
        public string readINI(string id)
        {

            string line = "";
            try
            {
                if (File.Exists(iniPath + iniFile))
                {
                    fileReader = File.OpenRead(iniPath + iniFile);
                    streamReader = new StreamReader(fileReader);
                    line = streamReader.ReadLine();
                    // The comparison is case-sensitive. If the file is empty, ReadLine gives null
                    // and this call throws. The handler below then logs the error, and null is
                    // returned.
                    if (line.StartsWith(id))
                    {
                        line = line.Remove(0, id.Length);
                    }
                }
                else
                {
                    WriteToLog("readINI", "espirit.ini not found");
                }
            }
            catch (Exception e)
            {
                WriteToLog("readINI", e.Message);
                WriteToLog("readINI", e.StackTrace);
            }
            finally
            {
                // Runs on success and on failure so the ini file handle is released; closing a
                // stream that is already closed has no further effect.
                if (fileReader != null) fileReader.Close();
                if (streamReader != null) streamReader.Close();
            }
            return line;
        }
        #region ExcelExport FOR RENTENOR

        /// <summary>
        /// Builds the report as HTML table markup: a title table, then for each DataSet table an
        /// optional header block and one row per data row. The upper header row is fixed text with
        /// five blank cells and four groups of three columns (INITIAL and three REPEAT periods). It
        /// lines up only with tables whose columns follow that layout. isColumnHeader turns the
        /// header block on. isSrno chooses between short and full header names and changes which
        /// body cells are dropped.
        /// </summary>
        public string Export_Master_ExcelKFUTracking(string CName, string ReportTitle, string Control, string WC, string Criteria, DataSet oDS, bool isColumnHeader, bool isSrno)
        {


            System.Text.StringBuilder sbuild = null;
            CName = "";
            // These session entries record progress for error reporting. They need
            // HttpContext.Current with session state; otherwise a NullReferenceException is thrown
            // before the try block.
            System.Web.HttpContext.Current.Session["ErrorLocation"] = "Export Class, Export To Text Function";
            System.Web.HttpContext.Current.Session["ErrorPosition"] = "Export Master Excel Function, Begin";
            try
            {

                sbuild = new System.Text.StringBuilder();
                System.Web.HttpContext.Current.Session["ErrorPosition"] = "Export Master Excel Function, After StringBuilder Object";

                sbuild.Append("<table>");
                // The title spans the column count of table 0, while the later header cells use
                // each table's own column count.
                sbuild.Append("<table><tr align=center><TD align=center colspan=" + oDS.Tables[0].Columns.Count.ToString() + "> <FONT face=\"Verdana, Arial, Helvetica, sans-serif\" color=\"Navy\" size=\"2\">" + HttpUtility.HtmlEncode(ReportTitle) + "</FONT>");
                // Tables are written in reverse index order, so the last table in the DataSet
                // appears first.
                for (int ij = oDS.Tables.Count - 1; ij > -1; ij--)
                {
                    int ColumnCount = oDS.Tables[ij].Columns.Count;
                    // The Control, WC and Criteria lines, the bordered data table and both header
                    // rows are written only in header mode.
                    if (isColumnHeader)
                    {
                        sbuild.Append("</TD></tr>");
                        sbuild.Append("<tr><TD align=center colspan=" + ColumnCount.ToString() + "> <FONT face=\"Verdana, Arial, Helvetica, sans-serif\" color=\"Navy\" size=\"2\">" + HttpUtility.HtmlEncode(Control) + "</FONT>");
                        sbuild.Append("</TD></tr>");
                        sbuild.Append("<tr><TD align=center colspan=" + ColumnCount.ToString() + "> <FONT face=\"Verdana, Arial, Helvetica, sans-serif\" color=\"Navy\" size=\"2\">" + HttpUtility.HtmlEncode(WC) + "</FONT>");
                        sbuild.Append("</TD></tr>");
                        sbuild.Append("<tr><TD align=center colspan=" + ColumnCount.ToString() + "> <FONT face=\"Verdana, Arial, Helvetica, sans-serif\" color=\"Navy\" size=\"2\">" + HttpUtility.HtmlEncode(Criteria) + "</FONT>");
                        sbuild.Append("</TD></tr></table>");
                        sbuild.Append("<table border=\"1\" cellspacing=\"0\" bordercolor=\"#CC9966\">");

                        for (int n = 0; n <= oDS.Tables[ij].Columns.Count - 1; n++)
                        {
                            string Column = oDS.Tables[ij].Columns[n].ColumnName;

                        }
                        // Fixed group labels: five empty cells cover the leading columns, then
                        // four centred groups each span three columns.
                        sbuild.Append("<tr style=\"color:#FFF;background-color:#03668D;font-weight:bold;text-align:left;font-size: 12px;\"><td></td><td></td><td></td><td></td><td></td><td align=\"center\" colspan = \"3\"><b>INITIAL</b></td><td align=\"center\" colspan = \"3\"><b>REPEAT SEP-OCT</b></td><td align=\"center\" colspan = \"3\"><b>REPEAT NOV</b></td><td align=\"center\" colspan = \"3\"><b>REPEAT DEC</b></td>");
                        sbuild.Append("</tr>");
                        sbuild.Append("<tr style=\"color:#FFF;background-color:#03668D;font-weight:bold;text-align:left;font-size: 12px;\">");

                        for (int i_col = 0; i_col <= oDS.Tables[ij].Columns.Count - 1; i_col++)
                        {
                            string strColumnname = oDS.Tables[ij].Columns[i_col].ColumnName;
                            int index = 0;
                            TestMailImport im = new TestMailImport();

                            // Renaming applies only to column names without a hyphen.
                            if (!strColumnname.Contains("-") || !strColumnname.Contains("-"))
                            {
                                // colGrpTemp is an instance field set by the caller. BRANDALIAS
                                // and ITEMALIAS already contain BRAND and ITEM, so the two shorter
                                // tests decide the result.
                                if (colGrpTemp != null)
                                    if (colGrpTemp.Contains("BRAND") || colGrpTemp.Contains("BRANDALIAS") || colGrpTemp.Contains("ITEMALIAS") || colGrpTemp.Contains("ITEM"))
                                    {
                                        if (strColumnname.Contains("~"))
                                        {
                                            // Everything up to and including the first ~ is
                                            // dropped; for example, "102~Soap" becomes "Soap". The
                                            // DataTable column itself is renamed, so the caller's
                                            // DataSet keeps the new name. If another column
                                            // already has that name, the assignment throws
                                            // DuplicateNameException.
                                            index = strColumnname.IndexOf("~");
                                            string str1 = strColumnname.Substring(index + 1);
                                            strColumnname = str1;
                                            oDS.Tables[ij].Columns[i_col].ColumnName = str1;
                                            oDS.Tables[ij].AcceptChanges();
                                        }
                                    }
                            }
                            // With serial numbers, the header shows only the text after the last
                            // underscore, so "INI_QTY" shows as "QTY". Names without an underscore
                            // are shown whole.
                            if (isSrno && isColumnHeader)
                            {
                                string str1 = oDS.Tables[ij].Columns[i_col].ColumnName;
                                if (str1.Contains("_"))
                                    sbuild.Append("<td style=\"font-family:Verdana;font-size:10pt;align=right;\"> " + HttpUtility.HtmlEncode(str1.Substring(str1.LastIndexOf("_") + 1)) + " </td>");
                                else
                                    sbuild.Append("<td style=\"font-family:Verdana;font-size:10pt;align=right;\"> " + HttpUtility.HtmlEncode(str1) + " </td>");
                            }
                            // Without serial numbers, a column named SL gets no header cell.
                            if (!isSrno && isColumnHeader)
                            {
                                if (oDS.Tables[ij].Columns[i_col].ColumnName != "SL")
                                    sbuild.Append("<td style=\"font-family:Verdana;font-size:10pt;align=right;\"> " + HttpUtility.HtmlEncode(oDS.Tables[ij].Columns[i_col].ColumnName) + " </td>");
                            }
                        }

                        sbuild.Append("</tr>");
                    }

                    // One HTML row is written per DataRow; flagfortaxamt starts false for every
                    // row.
                    for (int i_Rows = 0; i_Rows <= oDS.Tables[ij].Rows.Count - 1; i_Rows++)
                    {
                        bool flagfortaxamt = false;
                        sbuild.Append("<tr align=right style=\"background-color:#FFF;font-size:8pt;\">");
                        for (int i_col = 0; i_col <= oDS.Tables[ij].Columns.Count - 1; i_col++)
                        {
                            // Once a cell reading GRANDTOTAL or AVAILABILITY is found, that cell
                            // and every later cell in the row are left out, so such rows end
                            // early.
                            if (flagfortaxamt)
                            {
                                continue;
                            }
                            // The IsNumeric result affects alignment only in the mode with both
                            // serial numbers and headers; the other modes right-align every cell.
                            bool _styleForNumbers = IsNumeric(oDS.Tables[ij].Rows[i_Rows][i_col].ToString());

                            if (isSrno && isColumnHeader)
                            {
                                if (_styleForNumbers)
                                    sbuild.Append("<td align=right>" + HttpUtility.HtmlEncode(oDS.Tables[ij].Rows[i_Rows][i_col].ToString()) + "</td>");
                                else
                                    sbuild.Append("<td align=left>" + HttpUtility.HtmlEncode(oDS.Tables[ij].Rows[i_Rows][i_col].ToString()) + "</td>");
                            }
                            // In this mode a column named GRANDTOTAL is skipped entirely, and a
                            // cell whose text is GRANDTOTAL or AVAILABILITY ends the row.
                            if (isSrno && !isColumnHeader)
                            {
                                if (oDS.Tables[ij].Columns[i_col].ColumnName != "GRANDTOTAL")
                                {
                                    string str1 = oDS.Tables[ij].Rows[i_Rows][i_col].ToString();
                                    if (str1 == "GRANDTOTAL" || str1 == "AVAILABILITY")
                                        flagfortaxamt = true;
                                    else
                                        sbuild.Append("<td align=right>" + HttpUtility.HtmlEncode(oDS.Tables[ij].Rows[i_Rows][i_col].ToString()) + "</td>");
                                }
                            }
                            // Header mode without serial numbers drops the SL column, matching the
                            // header row, which also skips SL.
                            if (!isSrno && isColumnHeader)
                            {
                                if (oDS.Tables[ij].Columns[i_col].ColumnName != "SL")
                                {
                                    sbuild.Append("<td align=right>" + HttpUtility.HtmlEncode(oDS.Tables[ij].Rows[i_Rows][i_col].ToString()) + "</td>");
                                }
                            }
                            // With neither headers nor serial numbers, both the SL and GRANDTOTAL
                            // columns are dropped, and a marker cell ends the row as above.
                            if (!isSrno && !isColumnHeader)
                            {
                                if (oDS.Tables[ij].Columns[i_col].ColumnName != "SL" && oDS.Tables[ij].Columns[i_col].ColumnName != "GRANDTOTAL")
                                {
                                    string str1 = oDS.Tables[ij].Rows[i_Rows][i_col].ToString();
                                    if (str1 == "GRANDTOTAL" || str1 == "AVAILABILITY")
                                        flagfortaxamt = true;
                                    else
                                        sbuild.Append("<td align=right>" + HttpUtility.HtmlEncode(oDS.Tables[ij].Rows[i_Rows][i_col].ToString()) + "</td>");
                                }
                            }
                        }
                        sbuild.Append("</tr>");
                    }
                }
                sbuild.Append("</table>");
                System.Web.HttpContext.Current.Session["ErrorPosition"] = "Export Class, Export Master Excel Function, End";
            }
            catch (OdbcException OdbcException1)
            {
                // An ODBC failure is logged and the markup built so far is returned; any other
                // exception reaches the caller.
                WriteToLog("Export_Master_Excel Function", OdbcException1.ToString());
            }
            return sbuild.ToString();
        }
        #endregion

        #region ExcelExport FOR RENTENOR-Parameters

        /// <summary>
        /// Works like Export_Master_ExcelKFUTracking, but derives the upper header row from the
        /// column names instead of fixed text. Column names carry their periods: INI columns hold a
        /// start and an end month after underscores, and REPT columns hold a repeat month and a
        /// year. Header mode needs at least one INI column, because the number of REPEAT groups is
        /// divided by that count.
        /// </summary>
        public string Export_Master_ExcelKFUTrackingPara(string CName, string ReportTitle, string Control, string WC, string Criteria, DataSet oDS, bool isColumnHeader, bool isSrno)
        {


            System.Text.StringBuilder sbuild = null;
            int itCountP = 0;
            int incp = 0;
            int incp1 = 0;
            int incp2 = 0;
            int incp4 = 0;
            string[] headerSplitp = new string[4];
            // Month and year of each REPT total column, filled from index 1 upward. With 50 slots,
            // at most 49 total columns fit.
            int[] MONYYYYP = new int[50];
            int[] REPMONYYYYP = new int[50];
            // Index 0 stays null so that a month number from 1 to 12 indexes its abbreviation
            // directly.
            string[] Monthnamesp = new string[13];
            string MonthRangep = "";
            Monthnamesp[01] = "JAN";
            Monthnamesp[02] = "FEB";
            Monthnamesp[03] = "MAR";
            Monthnamesp[04] = "APR";
            Monthnamesp[05] = "MAY";
            Monthnamesp[06] = "JUN";
            Monthnamesp[07] = "JUL";
            Monthnamesp[08] = "AUG";
            Monthnamesp[09] = "SEP";
            Monthnamesp[10] = "OCT";
            Monthnamesp[11] = "NOV";
            Monthnamesp[12] = "DEC";
            // Next free slot in MONYYYYP and REPMONYYYYP; it starts at 1 to match the header loop
            // below, which reads from slot 1.
            int i = 1;
            CName = "";
            System.Web.HttpContext.Current.Session["ErrorLocation"] = "Export Class, Export To Text Function";
            System.Web.HttpContext.Current.Session["ErrorPosition"] = "Export Master Excel Function, Begin";
            try
            {

                sbuild = new System.Text.StringBuilder();
                System.Web.HttpContext.Current.Session["ErrorPosition"] = "Export Master Excel Function, After StringBuilder Object";

                sbuild.Append("<table>");
                sbuild.Append("<table><tr align=center><TD align=center colspan=" + oDS.Tables[0].Columns.Count.ToString() + "> <FONT face=\"Book Antiqua\" color=\"Navy\" size=\"2\">" + HttpUtility.HtmlEncode(ReportTitle) + "</FONT>");
                for (int ij = oDS.Tables.Count - 1; ij > -1; ij--)
                {
                    int ColumnCount = oDS.Tables[ij].Columns.Count;
                    if (isColumnHeader)
                    {
                        sbuild.Append("</TD></tr>");
                        sbuild.Append("<tr><TD align=center colspan=" + ColumnCount.ToString() + "> <FONT face=\"Book Antiqua\" color=\"Navy\" size=\"2\">" + HttpUtility.HtmlEncode(Control) + "</FONT>");
                        sbuild.Append("</TD></tr>");
                        sbuild.Append("<tr><TD align=center colspan=" + ColumnCount.ToString() + "> <FONT face=\"Book Antiqua\" color=\"Magenta\" size=\"2\">" + HttpUtility.HtmlEncode(WC) + "</FONT>");
                        sbuild.Append("</TD></tr>");
                        sbuild.Append("<tr><TD align=center colspan=" + ColumnCount.ToString() + "> <FONT face=\"Book Antiqua\" color=\"Magenta\" size=\"2\">" + HttpUtility.HtmlEncode(Criteria) + "</FONT>");
                        sbuild.Append("</TD></tr></table>");
                        sbuild.Append("<table border=\"1\" cellspacing=\"0\" bordercolor=\"#CC9966\">");

                        for (int n = 0; n <= oDS.Tables[ij].Columns.Count - 1; n++)
                        {
                            string Column = oDS.Tables[ij].Columns[n].ColumnName;
                            // Columns without an underscore count as leading columns, and each
                            // gets an empty cell in the group header row.
                            if (!Column.Contains("_"))
                            {
                                itCountP++;
                            }
                            // Every name containing INI widens the INITIAL group, and that count
                            // also sets the width of every REPEAT group.
                            if (Column.Contains("INI"))
                            {
                                incp++;
                                if (Column != "INI_TOTAL")
                                {
                                    // For "INI_09_10", parts 1 and 2 are the start and end months,
                                    // giving "SEP-OCT"; "INI_11_11" gives "NOV". The last such
                                    // column wins. A name with fewer than three parts, or a month
                                    // above 12, throws an exception that is not caught here.
                                    headerSplitp = Column.Split('_');
                                    if (headerSplitp[1] == headerSplitp[2])
                                        MonthRangep = Monthnamesp[short.Parse(headerSplitp[1])];
                                    else
                                        MonthRangep = Monthnamesp[short.Parse(headerSplitp[1])] + "-" + Monthnamesp[short.Parse(headerSplitp[2])];
                                }
                            }
                            if (Column.Contains("REP_"))
                            {
                                incp1++;
                            }
                            if (Column.Contains("REPT"))
                            {
                                // The repeat month sits between REPT and the first underscore, and
                                // that underscore must come after REPT or Substring throws.
                                int startIndex = Column.IndexOf("REPT") + 4;
                                int endIndex = Column.IndexOf("_");
                                string rep = Column.Substring(Column.IndexOf("REPT") + 4, endIndex - startIndex);
                                // Only TOTAL columns record a month and a year, one entry per
                                // repeat group. Tracing "REPT11_YYYY_TOTAL": REPT is at index 0,
                                // the month text runs from index 4 to the underscore at 6 and
                                // gives 11, and the year is the four characters from 4 + 2 + 1 =
                                // 7. The year offset uses the digit count of the parsed month, so
                                // the month must be written without a leading zero for the year to
                                // line up.
                                if (Column.Contains("TOTAL"))
                                {
                                    REPMONYYYYP[i] = short.Parse(Column.Substring(Column.IndexOf("REPT") + 4, endIndex - startIndex));
                                    MONYYYYP[i] = short.Parse(Column.Substring(Column.IndexOf("REPT") + 4 + REPMONYYYYP[i].ToString().Length + 1, 4));
                                    i++;
                                    incp4++;
                                }
                                // Counts every REPT column, totals included, to set the number of
                                // later groups.
                                incp2++;
                            }
                        }
                        sbuild.Append("<tr style=\"font-weight:bold;\">");
                        // One blank cell for each leading column counted above, so the groups
                        // start over the INI columns.
                        for (int r = 0; r < itCountP; r++)
                        {
                            sbuild.Append("<td></td>");
                        }
                        // The second group reuses the INI month range, for example "REPEAT
                        // SEP-OCT", and both groups span the INI count.
                        sbuild.Append("<td align=\"center\" colspan = \"" + incp.ToString() + "\"><b>INITIAL</b></td><td align=\"center\" colspan = \"" + incp.ToString() + "\"><b>REPEAT " + MonthRangep + "</b></td>");
                        // The number of further groups is incp2 / incp using integer division; 9
                        // REPT columns and 3 INI columns give 3 groups, labelled from slots 1 to
                        // 3. With zero INI columns this throws DivideByZeroException, which is not
                        // caught here.
                        for (int p = 1; p <= incp2 / incp; p++)
                        {
                            // Each label is built from the month number and year stored in slot p;
                            // month 11 gives "REPEAT NOV" followed by its year.
                            sbuild.Append("<td align=\"center\" colspan = \"" + incp.ToString() + "\"><b>REPEAT " + Monthnamesp[REPMONYYYYP[p]] + " " + MONYYYYP[p] + "</b></td>");
                        }
                        sbuild.Append("</tr>");
                        sbuild.Append("<tr style=\"color:#FFFFCC;background-color:#990000;font-weight:bold;\">");

                        for (int i_col = 0; i_col <= oDS.Tables[ij].Columns.Count - 1; i_col++)
                        {
                            string strColumnname = oDS.Tables[ij].Columns[i_col].ColumnName;
                            int index = 0;
                            TestMailImport im = new TestMailImport();

                            // Applies the same ~ prefix stripping as the first export, again
                            // renaming the caller's column in place.
                            if (!strColumnname.Contains("-") || !strColumnname.Contains("-"))
                            {
                                if (colGrpTemp != null)
                                    if (colGrpTemp.Contains("BRAND") || colGrpTemp.Contains("BRANDALIAS") || colGrpTemp.Contains("ITEMALIAS") || colGrpTemp.Contains("ITEM"))
                                    {
                                        if (strColumnname.Contains("~"))
                                        {
                                            index = strColumnname.IndexOf("~");
                                            string str1 = strColumnname.Substring(index + 1);
                                            strColumnname = str1;
                                            oDS.Tables[ij].Columns[i_col].ColumnName = str1;
                                            oDS.Tables[ij].AcceptChanges();
                                        }
                                    }
                            }
                            if (isSrno && isColumnHeader)
                            {
                                string str1 = oDS.Tables[ij].Columns[i_col].ColumnName;
                                // GRAND_TOTAL is shown as GRANDTOTAL instead of being cut to
                                // TOTAL; other names with an underscore show the text after the
                                // last one.
                                if (str1.Contains("_") && str1 != "GRAND_TOTAL")
                                    sbuild.Append("<td style=\"font-family:Verdana;font-size:10pt;align=right;\"> " + HttpUtility.HtmlEncode(str1.Substring(str1.LastIndexOf("_") + 1)) + " </td>");
                                else if (str1 == "GRAND_TOTAL")
                                    sbuild.Append("<td style=\"font-family:Verdana;font-size:10pt;align=right;\"> GRANDTOTAL </td>");
                                else
                                    sbuild.Append("<td style=\"font-family:Verdana;font-size:10pt;align=right;\"> " + HttpUtility.HtmlEncode(str1) + " </td>");
                            }
                            if (!isSrno && isColumnHeader)
                            {
                                if (oDS.Tables[ij].Columns[i_col].ColumnName != "SL")
                                    sbuild.Append("<td style=\"font-family:Verdana;font-size:10pt;align=right;\"> " + HttpUtility.HtmlEncode(oDS.Tables[ij].Columns[i_col].ColumnName) + " </td>");
                            }
                        }
                        sbuild.Append("</tr>");
                    }

                    // Body rows follow the same per-mode cell and row-ending rules as the first
                    // export method.
                    for (int i_Rows = 0; i_Rows <= oDS.Tables[ij].Rows.Count - 1; i_Rows++)
                    {
                        bool flagfortaxamt = false;
                        sbuild.Append("<tr align=right>");
                        for (int i_col = 0; i_col <= oDS.Tables[ij].Columns.Count - 1; i_col++)
                        {
                            if (flagfortaxamt)
                            {
                                continue;
                            }
                            bool _styleForNumbers = IsNumeric(oDS.Tables[ij].Rows[i_Rows][i_col].ToString());

                            if (isSrno && isColumnHeader)
                            {
                                if (_styleForNumbers)
                                    sbuild.Append("<td align=right>" + HttpUtility.HtmlEncode(oDS.Tables[ij].Rows[i_Rows][i_col].ToString()) + "</td>");
                                else
                                    sbuild.Append("<td align=left>" + HttpUtility.HtmlEncode(oDS.Tables[ij].Rows[i_Rows][i_col].ToString()) + "</td>");
                            }
                            if (isSrno && !isColumnHeader)
                            {
                                if (oDS.Tables[ij].Columns[i_col].ColumnName != "GRANDTOTAL")
                                {
                                    string str1 = oDS.Tables[ij].Rows[i_Rows][i_col].ToString();
                                    if (str1 == "GRANDTOTAL" || str1 == "AVAILABILITY")
                                        flagfortaxamt = true;
                                    else
                                        sbuild.Append("<td align=right>" + HttpUtility.HtmlEncode(oDS.Tables[ij].Rows[i_Rows][i_col].ToString()) + "</td>");
                                }
                            }
                            if (!isSrno && isColumnHeader)
                            {
                                if (oDS.Tables[ij].Columns[i_col].ColumnName != "SL")
                                {
                                    sbuild.Append("<td align=right>" + HttpUtility.HtmlEncode(oDS.Tables[ij].Rows[i_Rows][i_col].ToString()) + "</td>");
                                }
                            }
                            if (!isSrno && !isColumnHeader)
                            {
                                if (oDS.Tables[ij].Columns[i_col].ColumnName != "SL" && oDS.Tables[ij].Columns[i_col].ColumnName != "GRANDTOTAL")
                                {
                                    string str1 = oDS.Tables[ij].Rows[i_Rows][i_col].ToString();
                                    if (str1 == "GRANDTOTAL" || str1 == "AVAILABILITY")
                                        flagfortaxamt = true;
                                    else
                                        sbuild.Append("<td align=right>" + HttpUtility.HtmlEncode(oDS.Tables[ij].Rows[i_Rows][i_col].ToString()) + "</td>");
                                }
                            }
                        }
                        sbuild.Append("</tr>");
                    }
                }
                sbuild.Append("</table>");
                System.Web.HttpContext.Current.Session["ErrorPosition"] = "Export Class, Export Master Excel Function, End";
            }
            catch (OdbcException OdbcException1)
            {
                // ODBC errors are logged and partial markup is returned; index, parse and divide
                // errors from the header scan reach the caller.
                WriteToLog("Export_Master_Excel Function", OdbcException1.ToString());
            }
            return sbuild.ToString();
        }
        #endregion

    }
    #endregion
}
