/*
 * Runs pending favourite reports and queues each one for mailing. It may first run
 * prDealerwiseFavouriteReport, then appends the unexecuted rows of POSTFAVOURITEREPORTMASTER to
 * dtFinalFav. For each row it runs the row's script on SQL Server and writes the result to
 * rptPath. The exporter is chosen by COPYFILETO, controlID or the script text. It then adds a
 * pending-mail node to the XML file at PostPath, marks post-table rows executed and updates the
 * favourite-report XML node. SaveAsExcel re-saves a written file in place through Excel COM, and
 * WriteToExcelErrorLog appends diagnostics for it to a daily text file. The methods share class
 * fields such as rptName, rptPath, format, rptTitle and strOutput, so a row's values are set
 * before the exporters that read them are called.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Data.OleDb;
using System.Web.UI;

namespace CallaTo
{
    public partial class TestMailImport
    {
        /// <summary>
        /// dtFinalFav must already have a FavouriteId column plus the columns read by name below
        /// (Id, mailto, outputfilename, ExecutedOn, SendMailAs, format, GraphType, script,
        /// COPYFILETO). Rows from the post table are appended to it by position. Errors are written
        /// to the log and never rethrown to the caller.
        /// </summary>
        public void processDataUsingPostTableXML(string ExcelDataset, string strUserId, string ReportId, string nDays, string frmDt, string toDt, DataTable dtFinalFav)
        {

            // One ImportXmlData instance is reused for every row: to read pending-mail nodes,
            // insert new ones and update favourite-report nodes in the file at PostPath.
            ImportXmlData impXML = new ImportXmlData();
            DataTable dt;
            string PostPath = "";
            string strQuery = "";
            // Stored in a class field so that other members of the partial class can read the
            // report id during this run.
            pubReportId = ReportId;
            string strXML = "";
            string strScript = string.Empty;
            // This overwrites the shared connectionString field with the ODBC connection string
            // from app settings. The SQL Server scripts further down use SqlConnectionString
            // instead.
            connectionString = ConfigurationSettings.AppSettings["ConnectionString"];
            int intXML = 1;
            // connOdbc serves the lookups and the post-table read, and connOdbc2 is used only for
            // the per-row UPDATE. Both stay open for the whole loop and are closed in the finally
            // block.
            OdbcConnection connOdbc = new OdbcConnection(connectionString);
            if (connOdbc.State == ConnectionState.Closed) connOdbc.Open();
            OdbcConnection connOdbc2 = new OdbcConnection(connectionString);
            if (connOdbc2.State == ConnectionState.Closed) connOdbc2.Open();
            OdbcCommand cmdSQL = new OdbcCommand("select name from settings where id='SAPLMAILERPATH'", connOdbc);
            // This runs before the try block. If the SAPLMAILERPATH row is missing, ExecuteScalar
            // returns null and the resulting exception goes to the caller instead of being logged.
            PostPath = cmdSQL.ExecuteScalar().ToString();
            try
            {
                // Checks sys.objects for a stored procedure (type P or PC) with this name, so
                // databases without it skip the exec rather than fail.
                strSql = "SELECT count(*) FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[prDealerwiseFavouriteReport]') AND type in (N'P', N'PC')";
                OdbcCommand odbcCmd = new OdbcCommand(strSql, connOdbc);
                int nrValid = Convert.ToInt32(odbcCmd.ExecuteScalar());
                if (nrValid > 0)
                {
                    // A failure inside the procedure is only logged, and processing goes on with
                    // whatever the post table already holds.
                    try
                    {
                        strSql = "exec prDealerwiseFavouriteReport";
                        OdbcCommand odbcCmdSP = new OdbcCommand(strSql, connOdbc);
                        odbcCmdSP.ExecuteNonQuery();
                    }
                    catch (Exception ex1)
                    {
                        WriteToLog("processDataUsingPostTable,Error while executing prDealerwiseFavouriteReport procedure, Error:", ex1.Message);
                    }
                }
                // Pending rows are those whose Executed column is the text 'False'. The UPDATE
                // further down sets it to 'true' once a row has been mailed.
                strSql = "SELECT * from POSTFAVOURITEREPORTMASTER where Executed='False'";
                OdbcDataAdapter da = new OdbcDataAdapter(strSql, connOdbc);
                // A CommandTimeout of 0 means no time limit, so a large post table is never cut
                // off while filling.
                da.SelectCommand.CommandTimeout = 0;
                DataSet ds = new DataSet();
                da.Fill(ds);

                // The clone gives an empty table with dtFinalFav's schema minus FavouriteId. When
                // post rows exist, the next block replaces it with the fetched table.
                DataTable dtTemp = dtFinalFav.Clone();
                dtTemp.Columns.Remove("FavouriteId");
                dtTemp.AcceptChanges();

                if (ds.Tables[0].Rows.Count > 0)
                {
                    dtTemp = ds.Tables[0];
                    for (int i = 0; i < dtTemp.Rows.Count; i++)
                    {
                        // Values are added by position: post column 0 first, fifteen zeros in the
                        // second column, then post columns 1 to 9. Columns 3 and 6 to 9 must be
                        // strings, 4 a bool and 5 a DateTime. A DBNull in any of them throws
                        // InvalidCastException, which the outer catch logs before any row is
                        // processed.
                        dtFinalFav.Rows.Add(dtTemp.Rows[i][0].ToString(), "000000000000000", dtTemp.Rows[i][1].ToString(),
                            dtTemp.Rows[i][2].ToString(), (string)dtTemp.Rows[i][3], (bool)dtTemp.Rows[i][4], (DateTime)dtTemp.Rows[i][5],
                            (string)dtTemp.Rows[i][6], (string)dtTemp.Rows[i][7], (string)dtTemp.Rows[i][8], (string)dtTemp.Rows[i][9]);

                    }
                    // Marks the appended rows unchanged. The fifteen-zero FavouriteId is what
                    // later tells post-table rows apart from the favourites passed in.
                    dtFinalFav.AcceptChanges();
                }

                WriteToLog("Post Favourite ", "After Select Query");

                // The ControlId column is looked up case-insensitively because dtFinalFav may not
                // have it. Without it controlID stays empty, so no controlID branch below can
                // match.
                bool iscontrolId = false;
                for (int i = 0; i < dtFinalFav.Columns.Count; i++)
                {
                    if (dtFinalFav.Columns[i].ColumnName.ToUpper() == "CONTROLID")
                    {
                        iscontrolId = true;
                        break;
                    }
                }

                // Each row has its own try, so a failing script, export or mail entry is logged
                // and the loop moves on to the next row.
                foreach (DataRow dr in dtFinalFav.Rows)//start openning the for each
                {
                    try
                    {
                        #region getting xml file details
                        // The pending-mail XML is re-read on every row so that the node inserted
                        // for the previous row counts. intXML becomes the highest ID plus one: IDs
                        // 3, 7 and 5 give 8, and an empty list gives 1. A non-numeric ID throws,
                        // and that row is skipped.
                        List<ImportXmlData.PendingMailXML> PenddxmlDetails = impXML.ReadToPendingMailXml();
                        int nxml = 0;
                        foreach (ImportXmlData.PendingMailXML pnddxml in PenddxmlDetails)
                        {
                            if (nxml < Convert.ToInt32(pnddxml.ID))
                            {
                                nxml = Convert.ToInt32(pnddxml.ID);
                            }
                        }
                        intXML = nxml + 1;
                        #endregion

                        // Id must hold an integer string, or Convert throws and the row is
                        // skipped. It is used only in the UPDATE on post rows.
                        int ID = Convert.ToInt32(dr["Id"].ToString());
                        string strMail = dr["FavouriteId"].ToString();
                        string strMailID = dr["mailto"].ToString();
                        rptName = dr["outputfilename"].ToString();
                        string controlID = string.Empty;
                        if (iscontrolId)
                        {
                            controlID = dr["ControlId"].ToString();
                        }
                        // Parsed with the current culture. An empty or unparsable ExecutedOn
                        // throws and skips the row.
                        DateTime dtRptExecProcDate = DateTime.Parse(dr["ExecutedOn"].ToString());

                        // When the name contains a space, everything from the last space on is
                        // replaced by a timestamp made of day, abbreviated month, year and 12-hour
                        // time. "Sales Daily X" becomes "Sales Daily" followed by that stamp. A
                        // name without a space is kept as it is.
                        if (rptName.Contains(" "))
                            rptName = rptName.Substring(0, rptName.LastIndexOf(' ')) + DateTime.Now.ToString("ddMMMyyyyhhmmss");

                        #region MIS_ADDED_020510
                        // strSendMailAs is a class field. The value "1" later sends the report as
                        // the mail body, and any other value sends it as an attachment.
                        strSendMailAs = dr["SendMailAs"].ToString();
                        DataSet ds1 = new DataSet();
                        #endregion
                        #region getting dataset
                        WriteToLog("ProcessData", "Inside Pre Processed Report");
                        // The title is the text after the first underscore: "12_Stock Report"
                        // gives "Stock Report". With no underscore, IndexOf returns -1, the start
                        // becomes 0 and the whole name is used.
                        rptTitle = dr["OutputFileName"].ToString().Substring(dr["OutputFileName"].ToString().IndexOf("_") + 1);
                        // format and GraphType are class fields read by the exporters. format also
                        // becomes the file extension in most branches.
                        format = dr["format"].ToString();
                        GraphType = dr["GraphType"].ToString();

                        strScript = "";
                        strScript = dr["script"].ToString();
                        // The full script text is logged before it runs, which ties any later
                        // error to the exact SQL.
                        WriteToLog("processDataUsingPostTableXML strScript for " + rptTitle, strScript);

                        ///For XL4 Stock Gap Login Sales
                        ///

                        if (strScript.Contains("prDumpReport"))
                        {
                            // The script is split on commas and the second piece is compared with
                            // '4', quotes included. For "exec prDumpReport 'A','4','B'" the second
                            // piece is "'4'". A script with no comma throws
                            // IndexOutOfRangeException, and that row is skipped.
                            string[] splitByComma;
                            splitByComma = strScript.Split(new char[] { ',' });
                            if (splitByComma[1] == "'4'")
                            {
                                // The combined dump forces format "10" for this row, whatever the
                                // row itself said.
                                format = "10";
                                DataSet resultantDumpDataSet = new DataSet();

                                // SqlDataAdapter.Fill opens and closes a closed connection on its
                                // own, so MyConnection is never opened explicitly here.
                                SqlConnection MyConnection = new SqlConnection(SqlConnectionString);
                                SqlCommand cmd = new SqlCommand();
                                SqlDataAdapter sda = new SqlDataAdapter();

                                #region for getting Dumpreport sales
                                // The same script runs three times, with the second argument
                                // rewritten to '1', then '3', then '2'. Each result is copied into
                                // the combined DataSet under its own table name.
                                ds1 = new DataSet();
                                splitByComma[1] = "'1'";
                                strSql = string.Join(",", splitByComma);
                                cmd.CommandTimeout = 0;
                                cmd.CommandText = strSql;
                                cmd.Connection = MyConnection;
                                cmd.CommandType = CommandType.Text;
                                sda.SelectCommand = cmd;
                                sda.Fill(ds1);
                                // Copy is needed because a DataTable already owned by ds1 cannot
                                // be added to a second DataSet.
                                dt = ds1.Tables[0].Copy();
                                dt.TableName = "SalesDump";
                                resultantDumpDataSet.Tables.Add(dt);
                                #endregion

                                #region for getting Dumpreport Adjustment
                                ds1 = new DataSet();
                                splitByComma[1] = "'3'";
                                strSql = string.Join(",", splitByComma);
                                cmd.CommandTimeout = 0;
                                cmd.CommandText = strSql;
                                cmd.Connection = MyConnection;
                                cmd.CommandType = CommandType.Text;
                                sda.SelectCommand = cmd;
                                sda.Fill(ds1);
                                // The adjustment table is kept aside and added last. The final
                                // table order is therefore SalesDump, PurchaseDump,
                                // AdjustmentDump, even though the queries ran as sales,
                                // adjustment, purchase.
                                DataTable dtAdjustHeader = ds1.Tables[0].Copy();
                                dtAdjustHeader.TableName = "AdjustmentDump";
                                #endregion

                                #region for getting Dumpreport purchase

                                ds1 = new DataSet();
                                splitByComma[1] = "'2'";
                                strSql = string.Join(",", splitByComma);
                                cmd.CommandTimeout = 0;
                                cmd.CommandText = strSql;
                                cmd.Connection = MyConnection;
                                cmd.CommandType = CommandType.Text;
                                sda.SelectCommand = cmd;
                                sda.Fill(ds1);
                                DataTable dtPurchase = ds1.Tables[0].Copy();
                                dtPurchase.TableName = "PurchaseDump";
                                resultantDumpDataSet.Tables.Add(dtPurchase);

                                #endregion

                                #region

                                resultantDumpDataSet.Tables.Add(dtAdjustHeader);

                                // ds1 now points to the combined set, so the row check below looks
                                // at SalesDump.
                                ds1 = resultantDumpDataSet;

                                #endregion

                            }
                            else
                            {
                                // prDumpReport calls with any second argument other than '4' run
                                // the script unchanged as a single query.
                                SqlConnection MyConnection = new SqlConnection(SqlConnectionString);
                                SqlCommand cmd = new SqlCommand(dr["script"].ToString(), MyConnection);
                                cmd.CommandTimeout = 0;
                                cmd.CommandText = dr["script"].ToString();
                                cmd.CommandType = CommandType.Text;
                                SqlDataAdapter sda = new SqlDataAdapter();
                                sda.SelectCommand = cmd;
                                sda.Fill(ds1);
                            }
                        }
                        else
                        {
                            // Every other script is run as plain command text, and all result sets
                            // fill ds1 as separate tables in order.
                            SqlConnection MyConnection = new SqlConnection(SqlConnectionString);
                            SqlCommand cmd = new SqlCommand(dr["script"].ToString(), MyConnection);
                            cmd.CommandTimeout = 0;
                            cmd.CommandText = dr["script"].ToString();
                            cmd.CommandType = CommandType.Text;
                            SqlDataAdapter sda = new SqlDataAdapter();
                            sda.SelectCommand = cmd;
                            sda.Fill(ds1);
                        }
                        WriteToLog("Post Favourite ", "After Fill DataSet");
                        #endregion

                        #region main code
                        // ds1 is never null here. If the query returned no tables, Tables[0]
                        // throws and the row is skipped. If the first table has no rows, no file
                        // is written, but the mail node and the updates below still run with the
                        // rptName computed earlier.
                        if (ds1 != null && ds1.Tables[0].Rows.Count > 0)
                        {

                            // The name is rebuilt from OutputFileName by the same space rule, with
                            // a fresh timestamp taken after the query has run.
                            rptName = dr["OutputFileName"].ToString();
                            if (rptName.Contains(" "))
                                rptName = rptName.Substring(0, rptName.LastIndexOf(' ')) + DateTime.Now.ToString("ddMMMyyyyhhmmss");

                            // A non-empty COPYFILETO selects the copy-to exporters. In this branch
                            // the controlID tests come before the script-text tests, which is the
                            // reverse of the order in the other branch.
                            string copyFileTo = dr["COPYFILETO"].ToString();

                            if (copyFileTo != "")
                            {
                                // A ';' in the script means several statements, so several tables,
                                // and these go to the PrimVsSec exporter.
                                if (dr["script"].ToString().Contains(";"))
                                {
                                    strOutput = excelPrimVsSecCopyFileTo(ds1, rptName, "", rptTitle, format, copyFileTo);
                                }
                                else
                                {
                                    // controlID is compared as text, so "579" would not match
                                    // "579.000" here. Some later branches accept both forms.
                                    if ((controlID == "579.000" || controlID == "580.000" || controlID == "581.000" || controlID == "582.000" || controlID == "584.000") || controlID == "585.000")
                                    {
                                        strOutput = exportMarketPerformanceReports(rptTitle, "", "", ds1, true, true);
                                        // The exporter returns the report as a string. The
                                        // extension is added and the string overwrites rptPath
                                        // plus rptName, since append is false.
                                        rptName = rptName + "." + format;

                                        TextWriter tw2 = new StreamWriter(rptPath + rptName, false);
                                        tw2.WriteLine(strOutput);
                                        tw2.Close();
                                    }
                                    else if (controlID == "586.000")
                                    {
                                        strOutput = CreateExportString("Daily Sales Update Report", "", "", ds1, true, true);
                                        rptName = rptName + "." + format;

                                        TextWriter tw2 = new StreamWriter(rptPath + rptName, false);
                                        tw2.WriteLine(strOutput);
                                        tw2.Close();
                                    }
                                    else if (controlID == "587.000")
                                    {
                                        // This branch always writes a .csv file, whatever format
                                        // says.
                                        rptName += ".csv";
                                        CreateCSV(ds1, rptPath + rptName);
                                    }
                                    else if (controlID == "589.000" || controlID == "589" || controlID == "590.000" || controlID == "590")
                                    {
                                        string OutPut_html = "";

                                        // The exporter gets rptName without its extension. The
                                        // extension is added only afterwards, for the file this
                                        // block writes.
                                        OutPut_html = DistributorQualityCheck_ExportToExcel(ds1, rptName, rptTitle, format, copyFileTo, "");
                                        WriteToLog("Excel Favourite Report", "Before Checking File Exist For Path " + rptPath + rptName);
                                        rptName = rptName + "." + format;

                                        // The file is created empty if missing, then the
                                        // StreamWriter below overwrites it with the exporter's
                                        // output.
                                        if (!File.Exists(rptPath + rptName))
                                        {
                                            // Create the file.
                                            FileStream fs = File.Create(rptPath + rptName);
                                            fs.Close();
                                        }
                                        WriteToLog("Excel Favourite Report", "After Checking File Exist Or Create New File");
                                        TextWriter tw = new StreamWriter(rptPath + rptName, false);
                                        tw.WriteLine(OutPut_html);
                                        tw.Close();
                                        WriteToLog("Excel Favourite Report", "After Writing to File");
                                        conn.Close();
                                    }
                                    else if (controlID == "591.000" || controlID == "591")
                                    {
                                        // The company name from the CompName app setting is passed
                                        // as the report heading argument.
                                        string OutPut_html = SelsalixMiniComplianceReport_Export_Excel(ConfigurationSettings.AppSettings["CompName"], "Compliance Report", "", "", "", ds1, true, true);
                                        rptName = rptName + "." + format;
                                        TextWriter tw2 = new StreamWriter(rptPath + rptName, false);
                                        tw2.WriteLine(OutPut_html);
                                        tw2.Close();
                                    }
                                    else if (controlID == "592.000" || controlID == "592")
                                    {
                                        string OutPut_html = SelsalixMiniAttendanceReport_Export_Excel(ConfigurationSettings.AppSettings["CompName"], "Attendance Report", "", "", "", ds1, true, true);
                                        rptName = rptName + "." + format;
                                        TextWriter tw2 = new StreamWriter(rptPath + rptName, false);
                                        tw2.WriteLine(OutPut_html);
                                        tw2.Close();
                                    }
                                    else if (strScript.Contains("prSelsalixAuditLogReport"))
                                    {
                                        // The audit log is written as text with an .xls extension,
                                        // then SaveAsExcel reopens it in Excel and saves it in
                                        // place in workbook format.
                                        strOutput = NewFormatAuditLog("", "Generated On " + System.DateTime.Now.ToString("dd-MMM-yyyy HH:mm:ss"), "Audit log report", "", "", ds1, true, true);
                                        rptName += ".xls";
                                        WriteToLog("Excel Favourite Report", "Audit log report");
                                        TextWriter tw1 = new StreamWriter(rptPath + rptName, false);
                                        tw1.WriteLine(strOutput);
                                        tw1.Close();
                                        SaveAsExcel(rptPath + rptName);
                                    }
                                    else
                                    {
                                        // The default copy-to exporter, used when no controlID or
                                        // script test above matched.
                                        strOutput = excelCopyFileTo(ds1, rptName, "", rptTitle, format, copyFileTo);
                                    }
                                }
                            }
                            else
                            {
                                // This reads the class field ControlId, not this row's controlID
                                // string. Floor drops the fractional part, so 515.75 gives "515".
                                // The call passes dsSP and strXML, which is still empty, rather
                                // than ds1.
                                if (Decimal.Floor(ControlId).ToString() == "515")
                                {
                                    strOutput = excelNewBrand(dsSP, rptName, strXML, rptTitle, format);
                                }
                                else if (strScript.Contains("prKPITargetVsAchivementYTD"))
                                {
                                    strOutput = KPITargetVsAchivementYTD("", "Generated On " + System.DateTime.Now.ToString("dd-MMM-yyyy HH:mm:ss"), "CustomerWise Target Vs Achivement", "", "", ds1, true, true);
                                    rptName += ".xls";
                                    WriteToLog("Excel Favourite Report", "CustomerWise Target Vs Achivement");
                                    TextWriter tw1 = new StreamWriter(rptPath + rptName, false);
                                    tw1.WriteLine(strOutput);
                                    tw1.Close();
                                }
                                else if (strScript.Contains("prKPIStockNormSMS"))
                                {
                                    strOutput = KPIStockNorms("", "Generated On " + System.DateTime.Now.ToString("dd-MMM-yyyy HH:mm:ss"), "Stock Norms", "", "", ds1, true, true);
                                    rptName += ".xls";
                                    WriteToLog("Excel Favourite Report", "Stock Norms");
                                    TextWriter tw1 = new StreamWriter(rptPath + rptName, false);
                                    tw1.WriteLine(strOutput);
                                    tw1.Close();
                                }
                                else if (strScript.Contains("SELECT * FROM SMS order by id"))
                                {
                                    // The file name is fixed, so each SMS report run overwrites
                                    // the previous SMSReport.csv in rptPath.
                                    rptName = "SMSReport.csv";
                                    dtSMS = ds1.Tables[0];

                                    // Values are written with ToString and no quoting or escaping,
                                    // so the file's columns match the table only when no value
                                    // contains a comma or line break.
                                    StringBuilder sb = new StringBuilder();
                                    for (int k = 0; k < dtSMS.Columns.Count; k++)
                                    {
                                        sb.Append(dtSMS.Columns[k].ColumnName);
                                        // Columns are separated by commas and the last one ends
                                        // with "\n". Three columns A, B, C give "A,B,C\n".
                                        sb.Append(k == dtSMS.Columns.Count - 1 ? "\n" : ",");
                                    }
                                    foreach (DataRow dr1 in dtSMS.Rows)
                                    {
                                        for (int k = 0; k < dtSMS.Columns.Count; k++)
                                        {
                                            sb.Append(dr1[k].ToString());
                                            sb.Append(k == dtSMS.Columns.Count - 1 ? "\n" : ",");
                                        }
                                    }
                                    // File.CreateText replaces any existing file at this path.
                                    StreamWriter sw = System.IO.File.CreateText(rptPath + rptName);
                                    sw.Write(sb.ToString());
                                    sw.Close();
                                }
                                else if ((controlID == "579.000" || controlID == "580.000" || controlID == "581.000" || controlID == "582.000" || controlID == "584.000") || controlID == "585.000")
                                {
                                    strOutput = exportMarketPerformanceReports(rptTitle, "", "", ds1, true, true);
                                    rptName = rptName + "." + format;

                                    TextWriter tw2 = new StreamWriter(rptPath + rptName, false);
                                    tw2.WriteLine(strOutput);
                                    tw2.Close();
                                }
                                else if (controlID == "586.000")
                                {
                                    strOutput = CreateExportString("Daily Sales Update Report", "", "", ds1, true, true);
                                    rptName = rptName + "." + format;

                                    TextWriter tw2 = new StreamWriter(rptPath + rptName, false);
                                    tw2.WriteLine(strOutput);
                                    tw2.Close();
                                }
                                else if (controlID == "587.000")
                                {
                                    rptName += ".csv";
                                    CreateCSV(ds1, rptPath + rptName);
                                }
                                else if (controlID == "591.000" || controlID == "591")
                                {
                                    string OutPut_html = SelsalixMiniComplianceReport_Export_Excel(ConfigurationSettings.AppSettings["CompName"], "Compliance Report", "", "", "", ds1, true, true);
                                    rptName = rptName + "." + format;
                                    TextWriter tw2 = new StreamWriter(rptPath + rptName, false);
                                    tw2.WriteLine(OutPut_html);
                                    tw2.Close();
                                }
                                else if (controlID == "592.000" || controlID == "592")
                                {
                                    string OutPut_html = SelsalixMiniAttendanceReport_Export_Excel(ConfigurationSettings.AppSettings["CompName"], "Attendance Report", "", "", "", ds1, true, true);
                                    rptName = rptName + "." + format;
                                    TextWriter tw2 = new StreamWriter(rptPath + rptName, false);
                                    tw2.WriteLine(OutPut_html);
                                    tw2.Close();
                                }
                                else if (strScript.Contains("prSelsalixAuditLogReport"))
                                {
                                    strOutput = NewFormatAuditLog("", "Generated On " + System.DateTime.Now.ToString("dd-MMM-yyyy HH:mm:ss"), "Audit log report", "", "", ds1, true, true);
                                    rptName += ".xls";
                                    WriteToLog("Excel Favourite Report", "Audit log report");
                                    TextWriter tw1 = new StreamWriter(rptPath + rptName, false);
                                    tw1.WriteLine(strOutput);
                                    tw1.Close();
                                    SaveAsExcel(rptPath + rptName);
                                }
                                else
                                {
                                    // In the no-copy branch, multi-statement scripts go to
                                    // excelPrimVsSec, and everything else goes to the general
                                    // excel exporter.
                                    if (dr["script"].ToString().Contains(";"))
                                    {
                                        strOutput = excelPrimVsSec(ds1, rptName, strXML, rptTitle, format);
                                    }
                                    else
                                        strOutput = excel(ds1, rptName, "", rptTitle, format);
                                }
                            }
                        }
                        #endregion

                        #region getting xml node value
                        // The mail node takes the intXML computed at the top of this iteration.
                        // The next iteration re-reads the file and so moves past it.
                        ImportXmlData.PendingMailXML xml = new ImportXmlData.PendingMailXML();
                        xml.ID = intXML.ToString();
                        xml.ScheduledDateTime = DateTime.Now.ToString();
                        // The sender comes from the MAILFROM setting through getSettings, and the
                        // subject is the title derived from OutputFileName.
                        xml.MailFrom = getSettings("MAILFROM");
                        xml.MailTo = strMailID;
                        xml.MailCC = "";
                        xml.MailBCC = "";
                        xml.MailImportance = "Normal";
                        xml.MailSubjet = rptTitle;
                        xml.MailBody = "Favourite Report";

                        #region MIS_ADDED_020510 for new mailto functionality
                        // With SendMailAs "1" the report file is mailed as an HTML body. Its path
                        // still goes in MailAttachmentsPath.
                        if (strSendMailAs == "1")
                        {
                            xml.MailAs = "Body";
                            xml.MailBodyFormat = "html";
                            xml.MailAttachmentsPath = rptPath + rptName;
                        }
                        else
                        {
                            #region To Zip Favourite Attachment is Zipped
                            string strReportPath = string.Empty;
                            string strReportPath1 = string.Empty;
                            strReportPath = rptPath + rptName;
                            // When zipping is on, the zip path returned by Zip becomes the
                            // attachment. The original file is deleted only if that path is longer
                            // than one character. Otherwise MailAs and MailBodyFormat stay unset
                            // and the short returned value is stored as the path.
                            if (IsZipFavouriteAttachment)
                            {
                                // The combined path is only passed to Zip when it has more than
                                // one character after trimming.
                                if (strReportPath.Trim().Length > 1)
                                {
                                    strReportPath1 = Zip(strReportPath.Trim());
                                    if (strReportPath1.Trim().Length > 1)
                                    {
                                        xml.MailAs = "Attachment";
                                        xml.MailBodyFormat = "text";
                                        if (File.Exists(strReportPath))
                                        {
                                            File.Delete(strReportPath);
                                        }
                                    }
                                }
                                xml.MailAttachmentsPath = strReportPath1;
                            }
                            else
                            {
                                xml.MailAs = "Attachment";
                                xml.MailBodyFormat = "text";
                                xml.MailAttachmentsPath = strReportPath;
                            }
                            #endregion //Zipping completed
                        }
                        #endregion MIS_ADDED_020510 for new mailto functionality

                        // SentOn and ZipAttachement are left empty on the new pending node.
                        xml.SentOn = "";
                        xml.ZipAttachement = "";
                        // The node is added to the pending-mail XML at PostPath, the path read
                        // from the SAPLMAILERPATH setting.
                        impXML.insertXmlNodePendingMail(PostPath, xml);
                        #endregion

                        #region updating post
                        // Only rows that came from the post table carry this FavouriteId, so only
                        // they are marked executed in the database. The date is written as
                        // yyyy-MMM-dd text, and the Id is appended as an integer.
                        if (strMail == "000000000000000")
                        {
                            strQuery = "Update POSTFAVOURITEREPORTMASTER Set ExecutedOn = '" + DateTime.Today.ToString("yyyy-MMM-dd") + "', Executed = 'true' ";
                            strQuery = strQuery + " Where Id = " + ID.ToString();
                            OdbcCommand cmdSql2 = new OdbcCommand(strQuery, connOdbc2);
                            cmdSql2.ExecuteNonQuery();
                        }
                        #endregion

                        #region updating xml
                        // The favourite node is updated unless ExecutedOn formats to the fixed
                        // comparison date. The row's original ExecutedOn value is written, not the
                        // current time.
                        if (dtRptExecProcDate.ToString("dd-MMM-yyyy") != "01-Jan-1900")
                        {
                            ImportXmlData.FavouriteReport favrept = new ImportXmlData.FavouriteReport();
                            // The Id is left-padded to fifteen characters: "42" becomes
                            // "000000000000042". A post row already holds fifteen zeros.
                            favrept.Id = strMail.PadLeft(15, '0');
                            favrept.ExecutedOn = dtRptExecProcDate.ToString("dd-MMM-yyyy HH:mm");
                            WriteToLog("processDataUsingPostTableXML,impXML.updateXmlNodeFavouriteReport start", "");
                            Boolean blnTemp = impXML.updateXmlNodeFavouriteReport(PostPath, favrept);
                            WriteToLog("processDataUsingPostTableXML,impXML.updateXmlNodeFavouriteReport end " + blnTemp.ToString(), "");
                        }
                        #endregion
                    }
                    catch (Exception e)
                    {
                        // Any failure in the row is logged with its script, and the loop
                        // continues.
                        WriteToLog("processDataUsingPostTableXML,Error while executing procedure :" + strScript + ", Error:", e.Message);
                    }
                }//closing the for each
            }
            catch (OdbcException OdbcErr)
            {
                // The outer catches handle failures outside the per-row try, such as the existence
                // check, the post-table fill or the Rows.Add casts. Such a failure ends the whole
                // run.
                WriteToLog("processDataUsingPostTableXML", OdbcErr.Message);
            }
            catch (Exception err)
            {
                WriteToLog("processDataUsingPostTableXML", err.Message);
            }
            finally
            {
                // Both ODBC connections are closed here whether the run succeeded or failed.
                connOdbc.Close();
                connOdbc2.Close();
                WriteToLog("processDataUsingPostTableXML", " Finished");
            }

            WriteToLog("processDataUsingPostTableXML", "End");
        }

        /// <summary>
        /// Opens the file at strFilePath through Excel COM and saves it back to the same path as
        /// xlWorkbookNormal. When the IsExcelErrorDebug setting equals TRUE in any case, file sizes
        /// and Excel process counts are also written to the Excel error log. Exceptions are logged
        /// and never rethrown.
        /// </summary>
        public void SaveAsExcel(string strFilePath)
        {
            string strErrorLog = "";
            try
            {
                string connectionString = ConfigurationSettings.AppSettings["ConnectionString"];
                OdbcConnection connOdbc = new OdbcConnection(connectionString);
                connOdbc.Open();
                OdbcCommand cmdSQL = new OdbcCommand("select name from settings where id='IsExcelErrorDebug'", connOdbc);
                // If the setting row is missing, ExecuteScalar returns null and this throws.
                // strErrorLog then stays empty, so only the main log records the error.
                strErrorLog = cmdSQL.ExecuteScalar().ToString();
                connOdbc.Close();
                if (strErrorLog.ToUpper().Equals("TRUE"))
                {
                    WriteToExcelErrorLog(" Test.aspx.cs :SaveAsExcel()", "Method Start ");
                    if (File.Exists(strFilePath))
                    {
                        System.IO.FileInfo f = new System.IO.FileInfo(strFilePath);
                        WriteToExcelErrorLog(strFilePath, "HTML File Size : ---- " + f.Length.ToString());
                    }

                    // Counts running processes named Excel before the new instance is created, for
                    // comparison with the count taken after Quit.
                    System.Diagnostics.Process[] xlProcesses = System.Diagnostics.Process.GetProcessesByName("Excel");
                    int iProcessCountbeforeOpenExcel = xlProcesses.Length;
                    WriteToExcelErrorLog(" No. of Excel Processes already exist : ---- ", iProcessCountbeforeOpenExcel.ToString());
                }
                // Creates the COM object from its class ID and casts it to the Excel Application
                // interface. An Excel installation on the host is required.
                Microsoft.Office.Interop.Excel.Application oExcel = (Microsoft.Office.Interop.Excel.Application)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));
                if (strErrorLog.ToUpper().Equals("TRUE"))
                {
                    if (oExcel != null)
                        WriteToExcelErrorLog("SaveAsExcel()", "Excel Object created ");
                }


                oExcel.SheetsInNewWorkbook = 1;
                Microsoft.Office.Interop.Excel.Workbook excelWorkbook = oExcel.Workbooks.Open(strFilePath, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                // Alerts are turned off so SaveAs over the file that is already open does not stop
                // on a confirmation prompt.
                oExcel.DisplayAlerts = false;
                WriteToLog(" Test.aspx.cs :SaveAsExcel()", " Before Excel Saving");

                // Saves to the same path in workbook format. With conflict resolution set to
                // xlLocalSessionChanges, this session's changes are kept.
                excelWorkbook.SaveAs(strFilePath, Microsoft.Office.Interop.Excel.XlFileFormat.xlWorkbookNormal, Type.Missing, Type.Missing, false, false, Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlNoChange, Microsoft.Office.Interop.Excel.XlSaveConflictResolution.xlLocalSessionChanges, Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                if (strErrorLog.ToUpper().Equals("TRUE"))
                {
                    if (oExcel != null)
                    {
                        WriteToExcelErrorLog(strFilePath, "File saved with Excel Object ");
                        System.IO.FileInfo f = new System.IO.FileInfo(strFilePath);
                        WriteToExcelErrorLog("Excel File Size : ---- ", f.Length.ToString());
                    }
                }
                WriteToLog(" Test.aspx.cs :SaveAsExcel()", " After Excel Saving");
                // Alerts are restored before Close. Close is called with SaveChanges true and the
                // same path.
                oExcel.DisplayAlerts = true;
                excelWorkbook.Close(true, strFilePath, Type.Missing);
                oExcel.Workbooks.Close();
                //quit the Excel application 
                oExcel.Quit();
                //release the objects
                System.Runtime.InteropServices.Marshal.ReleaseComObject(excelWorkbook);
                // The workbook and application are released only on this success path. If an
                // earlier step throws, the catch blocks below only log and return.
                System.Runtime.InteropServices.Marshal.ReleaseComObject(oExcel);
                oExcel = null;

                if (strErrorLog.ToUpper().Equals("TRUE"))
                {
                    System.Diagnostics.Process[] xlProcesses = System.Diagnostics.Process.GetProcessesByName("Excel");
                    int iProcessCountbeforeOpenExcel = xlProcesses.Length;
                    WriteToExcelErrorLog(" No. of Excel Processes after saving excel: ---- ", iProcessCountbeforeOpenExcel.ToString());
                    WriteToExcelErrorLog(" Test.aspx.cs :SaveAsExcel()", "Method End ");
                }
            }
            catch (System.Runtime.InteropServices.COMException CEx)
            {
                // COM failures get their stack trace and message in the main log. The Excel error
                // log gets the message only when debug is on.
                if (strErrorLog.ToUpper().Equals("TRUE"))
                {
                    WriteToExcelErrorLog("Excel File Exception : ---- ", CEx.Message);
                }
                WriteToLog(" Test.aspx.cs :SaveAsExcel() COMException ", strFilePath + " ---- " + CEx.StackTrace);
                WriteToLog(" Test.aspx.cs :SaveAsExcel() COMException ", strFilePath + " ---- " + CEx.Message);
            }
            catch (Exception OtherEx)
            {
                // Any other exception, including a missing setting, is logged the same way, and
                // the caller continues.
                if (strErrorLog.ToUpper().Equals("TRUE"))
                {
                    WriteToExcelErrorLog("Excel File Exception : ---- ", OtherEx.Message);
                }
                WriteToLog(" Test.aspx.cs :SaveAsExcel()", strFilePath + " ---- " + OtherEx.StackTrace);
                WriteToLog(" Test.aspx.cs :SaveAsExcel()", strFilePath + " ---- " + OtherEx.Message);
            }
        }

        /// <summary>
        /// Appends one entry per call to a daily ExcelErrorLog file in the Log folder under the
        /// IMPORTPATH setting. Every exception is swallowed, so a logging failure never reaches
        /// SaveAsExcel.
        /// </summary>
        public void WriteToExcelErrorLog(string FunctionName, string message)
        {
            string id = "";
            string fromFunction = "";
            try
            {
                string connectionString = ConfigurationSettings.AppSettings["ConnectionString"];
                OdbcConnection connOdbc = new OdbcConnection(connectionString);
                connOdbc.Open();
                //to get the report path
                OdbcCommand cmdSQL = new OdbcCommand("select name from settings where id='REPORTPATH'", connOdbc);
                string ReportPath = cmdSQL.ExecuteScalar().ToString();
                cmdSQL = new OdbcCommand("select name from settings where id='IMPORTPATH'", connOdbc);
                string ErrorPath = cmdSQL.ExecuteScalar().ToString();
                connOdbc.Close();
                // The Log folder must already exist. Otherwise File.Create throws, the catch
                // swallows it, and the entry is lost.
                ErrorPath += "\\Log\\";
                string logStringPreffix = "ExcelErrorLog_";
                string logStringDate;
                // The file name is "ExcelErrorLog_" followed by the date as yyyyMMdd and ".txt".
                // The assignment inside the condition keeps that name for the writes below.
                if (!File.Exists(ErrorPath + (logStringDate = logStringPreffix + DateTime.Now.Date.ToString("yyyyMMdd") + ".txt")))
                {
                    // Create the file.
                    FileStream fs = File.Create(ErrorPath + logStringDate);
                    fs.Close();
                }
                // The StreamWriter opens in append mode, so entries made during one day collect in
                // the same file.
                TextWriter tw = new StreamWriter(ErrorPath + logStringDate, true);
                tw.WriteLine(" ");
                tw.WriteLine(" ------------------------------------------- ");
                tw.WriteLine(" ");
                tw.WriteLine(DateTime.Now);
                // id and fromFunction are always empty strings, never null, so the first form is
                // written. The line reads " ###  ### " followed by FunctionName, " ### " and the
                // message.
                if (id != null && fromFunction != null)
                    tw.WriteLine(id + " ### " + fromFunction + " ### " + FunctionName + " ### " + message);
                else
                    tw.WriteLine(FunctionName + " ### " + message);
                tw.Close();
            }
            catch (Exception)
            {
            }
        }
    }
}
