/*
 * Works through a queue of pending report requests. It first runs a preparation procedure if one
 * exists. It then reads every POSTFAVOURITEREPORTMASTER row whose Executed flag is 'False' and
 * runs that row's script against the SQL Server database to fill a DataSet. The result is rendered
 * into a report file by a helper chosen from the script text, mailed when isMailReport is set and
 * the row has a recipient, and the row is then marked executed. Two ODBC connections come from the
 * same connection string: conForProcedure carries the open reader, and connection carries the
 * per-row updates and the closing procedure call. An error in one row is logged and the loop moves
 * on. The finally block closes everything and, on request, mails a copy of the log. Most
 * intermediate values (strSql, com, reader, rptName, rptTitle, format, strOutput, strOutputBody)
 * are class fields, so they outlive a single row and are shared with the other members of this
 * class.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.Odbc;
using System.IO;
using System.Data.SqlClient;
using System.Configuration;

namespace CallaTo
{
    public partial class TestMailImport
    {
        /// <summary>
        /// Stores ReportId in pubReportId before any work starts. When ExcelDataset is exactly
        /// "Excel", the finally block mails a copy of the log after processing, whether or not the
        /// run failed. Returns nothing; the results are report files under rptPath, sent mails, and
        /// queue rows switched to Executed = 'true'.
        /// </summary>
        public void processDataUsingPostTable(string ExcelDataset, string strUserId, string ReportId, string nDays, string frmDt, string toDt)
        {
            // Stays empty in this method and is passed as the body argument to excelNewBrand and
            // excelPrimVsSec.
            string body = "";

            // Holds the current row's script and is checked by the KPI and SMS branches below. At
            // the end of each iteration it is overwritten with the UPDATE statement, so those
            // checks must run before that reuse; the next row reloads it from the reader.
            string script = "";
            pubReportId = ReportId;

            // Keeps the row's script text so the per-row catch can name the script that failed in
            // the log.
            string strSqlForSP = string.Empty;

            // Reads the ODBC connection string into the class field connectionString. Both ODBC
            // connections below use it, while the SQL Server queries use SqlConnectionString.
            connectionString = System.Configuration.ConfigurationSettings.AppSettings["ConnectionString"];

            // conForProcedure runs the existence check and the preparation procedure, and then
            // holds the reader that stays open for the whole loop.
            OdbcConnection conForProcedure = new OdbcConnection(connectionString);
            if (conForProcedure.State == ConnectionState.Closed) conForProcedure.Open();
            // A second connection is needed because the reader keeps conForProcedure busy until it
            // is closed. The UPDATE for each row and the final procedure call therefore go through
            // this one.
            OdbcConnection connection = new OdbcConnection(connectionString);
            if (connection.State == ConnectionState.Closed) connection.Open();
            try
            {

                // Counts entries in sys.objects for a procedure of this name, either a T-SQL
                // procedure ('P') or a CLR procedure ('PC'). A count above zero means it exists,
                // so the exec below only runs against an existing procedure.
                strSql = "SELECT count(*) FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[prDealerwiseFavouriteReport]') AND type in (N'P', N'PC')";
                OdbcCommand cmdProcExist = new OdbcCommand(strSql, conForProcedure);
                int procCnt = Convert.ToInt32(cmdProcExist.ExecuteScalar());
                if (procCnt > 0)
                {
                    // A failure in the preparation procedure is only logged, and the queue is
                    // still read and processed afterwards.
                    try
                    {
                        strSql = "exec prDealerwiseFavouriteReport";
                        OdbcCommand com = new OdbcCommand(strSql, conForProcedure);
                        com.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        WriteToLog("processDataUsingPostTable,Error while executing prDealerwiseFavouriteReport procedure, Error:", ex.Message);
                    }
                }
                // Selects every pending row, comparing the text 'False'. Each processed row is
                // switched to 'true' at the end of its iteration, so it is not picked up by a
                // later run.
                strSql = "SELECT * from POSTFAVOURITEREPORTMASTER where Executed='False'";
                // Assigns the class fields com and reader; the finally block disposes and closes
                // them.
                com = new OdbcCommand(strSql, conForProcedure);
                reader = com.ExecuteReader();



                WriteToLog("Post Favourite ", "After Select Query");
                while (reader.Read())
                {
                    // Per-row guard: if anything inside fails, the UPDATE at the end of the block
                    // is skipped. The row keeps Executed = 'False' and is selected again on a
                    // later run, while the loop continues with the next row.
                    try
                    {
                        // Clears the mail body so a previous row's text does not carry over; only
                        // the dump branch below fills it.
                        strOutputBody = "";

                        // mailto is read once here and decides later whether the report is mailed;
                        // an empty string skips mailing.
                        string mailto = reader.GetValue(reader.GetOrdinal("mailto")).ToString();
                        rptName = reader.GetValue(reader.GetOrdinal("outputfilename")).ToString();
                        strSendMailAs = reader.GetValue(reader.GetOrdinal("SendMailAs")).ToString();
                        DataSet ds = new DataSet();

                        WriteToLog("ProcessData", "Inside Pre Processed Report");
                        // Takes the text after the first underscore of OutputFileName, e.g.
                        // "1234_Sales Report" gives "Sales Report". With no underscore, IndexOf
                        // returns -1, the start becomes 0, and the whole name is used.
                        rptTitle = reader["OutputFileName"].ToString().Substring(reader["OutputFileName"].ToString().IndexOf("_") + 1);
                        format = reader["format"].ToString();
                        script = reader["script"].ToString();
                        // sc and strSqlForSP both receive the same script text; sc drives the
                        // branch choice and strSqlForSP the error log.
                        string sc = strSqlForSP = reader["script"].ToString();
                        // Three ways to fill ds. Scripts naming the dump procedure are handled
                        // specially; scripts naming the day-wise sales procedure are rebuilt as a
                        // stored-procedure call; anything else is run as plain SQL text.
                        if (sc.Contains("prDumpReport"))
                        {
                            // Splits the script on commas, so arr[1] is the second comma-separated
                            // token including its quotes. For "exec prDumpReport 'X','4','Y'",
                            // arr[1] is "'4'". A script with no comma makes arr[1] throw, and that
                            // error lands in the per-row catch.
                            string[] arr = sc.Split(',');
                            if (arr[1] == "'4'")
                            {
                                // For the '4' argument, the title and format are replaced with
                                // fixed values, and format "10" is passed on to the report helpers
                                // below.
                                rptTitle = "YOUR SELSALIX UPLOAD SNAPSHOT - PLS CHECK";
                                format = "10";
                                DataSet dsMailDump = new DataSet();
                                SqlConnection connection1;
                                SqlCommand command1;
                                SqlDataAdapter adp;
                                connection1 = new SqlConnection(SqlConnectionString);
                                command1 = new SqlCommand();
                                adp = new SqlDataAdapter();
                                // CDCode is the part of rptName before the first underscore, e.g.
                                // "1234_For ..." gives "1234". It is used as the usermaster id. A
                                // name without an underscore makes Substring throw, which is
                                // handled by the per-row catch.
                                string CDCode = rptName.Substring(0, rptName.IndexOf('_'));
                                // conn is a class-level ODBC connection, separate from the two
                                // opened above. It is opened here only if closed and closed again
                                // once both lookups are done.
                                if (conn.State == ConnectionState.Closed) conn.Open();
                                // ODBC binds parameters by the position of each ? marker, so the
                                // name "@id" has no effect and only the order of AddWithValue
                                // calls matters.
                                OdbcCommand cmdUserType = new OdbcCommand("select type from usermaster where id=?", conn);
                                cmdUserType.Parameters.AddWithValue("@id", CDCode);
                                // If no usermaster row matches, ExecuteScalar returns null and
                                // ToString throws, sending this row to the per-row catch.
                                string UserType = cmdUserType.ExecuteScalar().ToString();
                                // User type "3" gets a body that names the distributor and the
                                // report period; every other type gets a generic body with the
                                // fixed title line.
                                if (UserType == "3")
                                {
                                    // Builds a label of the form "name (erpcode)" for the
                                    // distributor linked to this user id.
                                    cmdUserType = new OdbcCommand("select distributor + ' (' + erpcode +')' from pdistributor where userid=?", conn);
                                    cmdUserType.Parameters.AddWithValue("@userid", CDCode);
                                    string dbt = cmdUserType.ExecuteScalar().ToString();
                                    strOutputBody = "<html>\r\n" +
                       "                                                <head>\r\n" +
                       "                                                </head>\r\n" +
                       "                                                <body>" + "Dear Sir/Madam,<br><br>" + Environment.NewLine;
                                    // The period text is the 26 characters starting four positions
                                    // after "For", skipping the word and the character after it.
                                    // If rptName has no "For" or is too short after it, Substring
                                    // throws and the row fails.
                                    strOutputBody = strOutputBody + "The Dealer " + dbt + ", Please find the Snapshot of your data uploaded on Selsalix for the period of "
                                                + rptName.Substring(rptName.IndexOf("For") + 4, 26) + Environment.NewLine + ".<br><br>";
                                    strOutputBody = strOutputBody + "              Disclaimer: This is system generated mail, Please do not respond. For any queries please contact at our Helpdesk at : helpdesk@mail.example  or else contact us at: +00 00000000." + Environment.NewLine + "<br><br>";
                                    strOutputBody = strOutputBody + "Thanks," + Environment.NewLine + "<br>";
                                    strOutputBody = strOutputBody + "Help Desk" + Environment.NewLine + "<br></body></html>";
                                }
                                else
                                {
                                    strOutputBody = "<html>\r\n" +
                        "                                                <head>\r\n" +
                        "                                                </head>\r\n" +
                        "                                                <body>" + "Dear Sir/Madam," + Environment.NewLine + "<br><br>";
                                    strOutputBody = strOutputBody + "YOUR SELSALIX UPLOAD SNAPSHOT - PLS CHECK" + Environment.NewLine + "<br><br>";
                                    strOutputBody = strOutputBody + "Disclaimer: This is system generated mail, Please do not respond. For any queries please contact at our Helpdesk at : helpdesk@mail.example  or else contact us at: +00 00000000." + Environment.NewLine + "<br><br>";
                                    strOutputBody = strOutputBody + "Thanks," + Environment.NewLine + "<br>";
                                    strOutputBody = strOutputBody + "Help Desk" + Environment.NewLine + "<br></body></html>";
                                }



                                // Closes conn before the SQL Server queries run, so the class
                                // connection is not left open by this branch.
                                if (conn.State == ConnectionState.Open) conn.Close();

                                ds = new DataSet();

                                // Re-runs the same script with the second argument swapped. '1'
                                // fills SalesDump, '3' fills AdjustmentDump and '2' fills
                                // PurchaseDump. Only the argument at position 1 changes; every
                                // other comma-separated token is joined back unchanged.
                                arr[1] = "'1'";
                                strSql = string.Join<string>(",", arr);

                                // A CommandTimeout of 0 lets the query run without a time limit.
                                command1.CommandTimeout = 0;
                                command1.CommandText = strSql;
                                command1.Connection = connection1;
                                command1.CommandType = CommandType.Text;
                                adp.SelectCommand = command1;
                                // connection1 is never opened explicitly; Fill opens the closed
                                // connection for the call and closes it again afterwards.
                                adp.Fill(ds);

                                // A DataTable can belong to only one DataSet, so the result is
                                // copied before being added to dsMailDump.
                                DataTable dt1 = ds.Tables[0].Copy();
                                dt1.TableName = "SalesDump";

                                dsMailDump.Tables.Add(dt1);

                                // A fresh DataSet is used for each call so that Tables[0] always
                                // holds that call's result and not an earlier one.
                                ds = new DataSet();
                                arr[1] = "'3'";
                                strSql = string.Join<string>(",", arr);

                                command1.CommandTimeout = 0;
                                command1.CommandText = strSql;
                                command1.Connection = connection1;
                                command1.CommandType = CommandType.Text;
                                adp.SelectCommand = command1;
                                adp.Fill(ds);


                                DataTable dt2 = ds.Tables[0].Copy();
                                dt2.TableName = "AdjustmentDump";

                                ds = new DataSet();
                                arr[1] = "'2'";
                                strSql = string.Join<string>(",", arr);

                                command1.CommandTimeout = 0;
                                command1.CommandText = strSql;
                                command1.Connection = connection1;
                                command1.CommandType = CommandType.Text;
                                adp.SelectCommand = command1;
                                adp.Fill(ds);



                                DataTable dt3 = ds.Tables[0].Copy();
                                dt3.TableName = "PurchaseDump";
                                // Tables are added in the order SalesDump, PurchaseDump,
                                // AdjustmentDump. Tables[0] is therefore SalesDump, and the
                                // row-count check after the fill looks only at that table.
                                dsMailDump.Tables.Add(dt3);



                                dsMailDump.Tables.Add(dt2);
                                // From here on ds is the three-table set, and it is handed to the
                                // report helpers in place of a single result.
                                ds = dsMailDump;
                            }
                            else
                            {
                                // Any other dump argument runs the script text unchanged, as a
                                // single plain-text query.
                                SqlConnection targetConnection;
                                SqlCommand targetCommand;
                                SqlDataAdapter adp;
                                targetConnection = new SqlConnection(SqlConnectionString);
                                targetCommand = new SqlCommand(reader["script"].ToString(), targetConnection);
                                targetCommand.CommandTimeout = 0;
                                targetCommand.CommandText = reader["script"].ToString();
                                targetCommand.CommandType = CommandType.Text;
                                adp = new SqlDataAdapter();
                                adp.SelectCommand = targetCommand;
                                adp.Fill(ds);
                            }
                        }
                        else if (sc.Contains("prDistributorwiseDaywiseSalesExists"))
                        {
                            // Drops the last space-separated word from the title. With no space,
                            // LastIndexOf returns -1 and Substring throws.
                            rptTitle = rptTitle.Substring(0, rptTitle.LastIndexOf(' '));
                            // Removes the "Exec " prefix (case-sensitive) and the first and last
                            // characters, then splits on "','". For example, "Exec
                            // prDistributorwiseDaywiseSalesExists 'u1','a','b'" becomes
                            // "u1','a','b" and then ["u1","a","b"]. Positions 0 through 7 and 9
                            // are read below, so the script must carry at least ten values.
                            string sCommand = sc.Replace("Exec prDistributorwiseDaywiseSalesExists ", "");
                            sCommand = sCommand.Substring(1, sCommand.Length - 2);
                            string sChrCode = "'";
                            string[] arrP = sCommand.Split(new string[] { sChrCode + "," + sChrCode }, StringSplitOptions.None);

                            SqlConnection targetConnection;

                            targetConnection = new SqlConnection(SqlConnectionString);
                            DataSet dataSetLocal = new DataSet();
                            SqlCommand targetCommand = new SqlCommand();
                            DataTable SaleDistDiv = new DataTable();
                            try
                            {
                                targetConnection.Open();
                                // First loads the user's distributor and division table, which is
                                // then passed to the main procedure as a table-valued parameter.
                                SqlCommand localCommand = new SqlCommand("prGetUserWiseDistributorDivision @UserId", targetConnection);
                                localCommand.Parameters.AddWithValue("@UserId", arrP[0]);
                                using (SqlDataAdapter localAdpter = new SqlDataAdapter())
                                {
                                    localAdpter.SelectCommand = localCommand;
                                    localAdpter.Fill(dataSetLocal);
                                }
                                // The connection is closed and reopened, and the using block below
                                // then disposes it when the procedure call finishes.
                                targetConnection.Close();
                                targetConnection.Open();

                                SaleDistDiv = dataSetLocal.Tables[0];

                                // Execute sp with Adapter to fill the Dataset
                                using (targetConnection)
                                {
                                    // 2. Create the Command object, 
                                    using (targetCommand = new SqlCommand("prDistributorwiseDaywiseSalesExists", targetConnection))
                                    {
                                        targetCommand.Parameters.AddWithValue("@UserId", ("'" + arrP[0] + "'"));
                                        // Quotes are turned into spaces and trimmed, so stray
                                        // quote marks left at either end by the split are removed,
                                        // e.g. "x'" becomes "x".
                                        targetCommand.Parameters.AddWithValue("@FromDate", arrP[1].Replace("'", " ").Trim());
                                        targetCommand.Parameters.AddWithValue("@ToDate", arrP[2].Replace("'", " ").Trim());
                                        targetCommand.Parameters.AddWithValue("@DayMonth", arrP[3].Replace("'", " ").Trim());
                                        targetCommand.Parameters.AddWithValue("@DivisionId", arrP[4].Replace("'", " ").Trim());
                                        // bool.Parse accepts only "True" or "False"
                                        // (case-insensitive, surrounding whitespace allowed). Any
                                        // other text throws FormatException, which is passed on to
                                        // the per-row catch.
                                        targetCommand.Parameters.AddWithValue("@FlagValidDealers", bool.Parse(arrP[5]));
                                        targetCommand.Parameters.AddWithValue("@DistributorId", arrP[6].Replace("'", " ").Trim());
                                        targetCommand.Parameters.AddWithValue("@RegionId", arrP[7].Replace("'", " ").Trim());
                                        targetCommand.Parameters.AddWithValue("@IsSelsalixCall", bool.Parse(arrP[9]));
                                        SqlParameter param = new SqlParameter();
                                        param.ParameterName = "@SaleDistDiv";
                                        // Structured sends SaleDistDiv as a table-valued
                                        // parameter, so its columns must match the table type the
                                        // procedure declares.
                                        param.SqlDbType = SqlDbType.Structured;
                                        param.Value = SaleDistDiv;
                                        targetCommand.Parameters.Add(param);

                                        targetCommand.CommandType = CommandType.StoredProcedure;
                                        targetCommand.CommandTimeout = 0;
                                        using (SqlDataAdapter targetAdapter = new SqlDataAdapter(targetCommand))
                                        {
                                            ds = new DataSet();
                                            // The result table is named "result_name" but is still
                                            // Tables[0], which is what the row-count check below
                                            // reads.
                                            targetAdapter.Fill(ds, "result_name");
                                        }

                                    }
                                }
                                targetConnection.Close();
                            }
                            catch (Exception ex)
                            {
                                // Passes the failure on to the per-row handler, so this row stays
                                // unexecuted.
                                throw ex;
                            }
                        }
                        else
                        {
                            // Default case: the script is run as plain SQL text, and its first
                            // result set becomes Tables[0].
                            SqlConnection targetConnection;
                            SqlCommand targetCommand;
                            SqlDataAdapter adp;
                            targetConnection = new SqlConnection(SqlConnectionString);
                            targetCommand = new SqlCommand(reader["script"].ToString(), targetConnection);
                            targetCommand.CommandTimeout = 0;
                            targetCommand.CommandText = reader["script"].ToString();
                            targetCommand.CommandType = CommandType.Text;
                            adp = new SqlDataAdapter();
                            adp.SelectCommand = targetCommand;
                            adp.Fill(ds);
                        }


                        WriteToLog("Post Favourite ", "After Fill DataSet");
                        // Only a first table with at least one row produces a file and a mail. A
                        // row with an empty result skips straight to the UPDATE and is still
                        // marked executed.
                        if (ds != null && ds.Tables[0].Rows.Count > 0)
                        {
                            // rptName is the base name here; the branches below add extensions
                            // such as ".xls" or "." + format to it.
                            rptName = reader["OutputFileName"].ToString();
                            string CopyFileTo = reader["COPYFILETO"].ToString();

                            // A non-empty COPYFILETO routes to the copy variants, which also
                            // receive the destination. A script containing ';' goes to the
                            // PrimVsSec variant and any other to the plain one.
                            if (CopyFileTo != "")
                            {
                                if (reader["script"].ToString().Contains(";"))
                                {
                                    strOutput = excelPrimVsSecCopyFileTo(ds, rptName, "", rptTitle, format, CopyFileTo);
                                }
                                else
                                    strOutput = excelCopyFileTo(ds, rptName, "", rptTitle, format, CopyFileTo);
                            }
                            else
                            {
                                // When the whole part of ControlId is 515, excelNewBrand renders
                                // the class field dsSP rather than this row's ds.
                                if (Math.Floor(ControlId).ToString() == "515")
                                {
                                    strOutput = excelNewBrand(dsSP, rptName, body, rptTitle, format);
                                }
                                else if (script.Contains("prKPITargetVsAchivementYTD"))
                                {
                                    // The KPI helper returns the report text. It is written to
                                    // rptPath + rptName with ".xls" appended, overwriting any file
                                    // of that name.
                                    strOutput = KPITargetVsAchivementYTD("", "Generated On " + DateTime.Now.ToString("dd-MMM-yyyy HH:mm:ss"), "CustomerWise Target Vs Achivement", "", "", ds, true, true);
                                    rptName = rptName + ".xls";
                                    WriteToLog("Excel Favourite Report", "CustomerWise Target Vs Achivement");
                                    TextWriter tw = new StreamWriter(rptPath + rptName, false);
                                    tw.WriteLine(strOutput);
                                    tw.Close();
                                }
                                else if (script.Contains("prKPIStockNormSMS"))
                                {
                                    strOutput = KPIStockNorms("", "Generated On " + DateTime.Now.ToString("dd-MMM-yyyy HH:mm:ss"), "Stock Norms", "", "", ds, true, true);
                                    rptName = rptName + ".xls";
                                    WriteToLog("Excel Favourite Report", "Stock Norms");
                                    TextWriter tw = new StreamWriter(rptPath + rptName, false);
                                    tw.WriteLine(strOutput);
                                    tw.Close();
                                }
                                else if (script.Contains("SELECT * FROM SMS order by id"))
                                {
                                    // This script always writes to the fixed name SMSReport.csv. A
                                    // header line of column names is followed by one line per row,
                                    // with values joined by commas, as their ToString text and
                                    // unquoted. For two columns Id and Text, this gives
                                    // "Id,Text\n1,hello\n".
                                    rptName = "SMSReport.csv";
                                    dtSMS = ds.Tables[0];
                                    StringBuilder sb = new StringBuilder();
                                    for (int k = 0; k < dtSMS.Columns.Count; k++)
                                    {
                                        sb.Append(dtSMS.Columns[k].ColumnName);
                                        // The last column gets a newline and every other column a
                                        // comma, so each line ends without a trailing separator.
                                        sb.Append(k == dtSMS.Columns.Count - 1 ? "\n" : ",");
                                    }
                                    foreach (DataRow r in dtSMS.Rows)
                                    {
                                        for (int k = 0; k < dtSMS.Columns.Count; k++)
                                        {
                                            sb.Append(r[k].ToString());
                                            sb.Append(k == dtSMS.Columns.Count - 1 ? "\n" : ",");
                                        }
                                    }
                                    StreamWriter outStream = System.IO.File.CreateText(rptPath + rptName);
                                    outStream.Write(sb.ToString());
                                    outStream.Close();
                                }
                                else if (sc.Contains("prDistributorwiseDaywiseSalesExists"))
                                {
                                    // Reads an HTML template from strFavouriteData and puts the
                                    // rendered status table in place of the "</enbedreport>"
                                    // marker.
                                    string filePath = strFavouriteData + "\\000000000000020_MailContent.html";
                                    strOutput = System.IO.File.ReadAllText(filePath);
                                    string excelDataUploadStatus = excelDealerwiseDataUploadStatus( rptTitle, ds, true, true);
                                    // The file extension comes from the row's format value, so the
                                    // file is saved as rptName + "." + format.
                                    rptName = rptName + "." + format;
                                    WriteToLog("Excel Favourite Report", "Stock Norms");
                                    strOutput = strOutput.Replace("</enbedreport>", excelDataUploadStatus);
                                    // The mail title becomes fixed text followed by today's day
                                    // number, the full month name from getMonthInFullWords, and
                                    // the year.
                                    rptTitle = "Selsalix Heat Map – Your Dealers Data Upload Status as on " + DateTime.Today.Day + " " + getMonthInFullWords(DateTime.Today.Month) + " " + DateTime.Today.Year;
                                    TextWriter tw = new StreamWriter(rptPath + rptName, false);
                                    tw.WriteLine(strOutput);
                                    tw.Close();
                                }
                                else
                                {
                                    // Same rule as the copy branch: a ';' in the script selects
                                    // excelPrimVsSec, otherwise excel renders the DataSet.
                                    if (reader["script"].ToString().Contains(";"))
                                    {
                                        strOutput = excelPrimVsSec(ds, rptName, body, rptTitle, format);
                                    }
                                    else
                                        strOutput = excel(ds, rptName, "", rptTitle, format);
                                }
                            }

                            // Mail goes out only when the class flag isMailReport is set and the
                            // row has a non-empty recipient.
                            if (isMailReport)
                            {
                                if (mailto != "")
                                {
                                    // frequency is set to "1" just before the switch, so the daily
                                    // case is the one taken here.
                                    frequency = "1";
                                    int diff;
                                    string absDiff;
                                    switch (frequency)
                                    {
                                        case "0":
                                            break;
                                        case "1":
                                            // Daily Timing
                                            WriteToLog("ProcessData", "Inside Daily Case Begin");
                                            WriteToLog("ProcessData", "Before Calling Store Procedure For Daily");
                                            WriteToLog("ProcessData", "After Calling Store Procedure For Daily");
                                            // sendMail returns true on success. On failure, the
                                            // current log is copied to a timestamped MailLog file
                                            // and mailed with the subject "ERROR" to the address
                                            // in the LOGFILEMAILID setting.
                                            if (sendMail(mailto, rptPath + rptName, rptTitle))
                                            {
                                                WriteToLog("Post Favourite ", "Mail Send SuccessFully");
                                            }
                                            else
                                            {
                                                WriteToLog("ProcessData", "Before Mail not sent For Daily Case");
                                                // The name uses a 12-hour clock (hh) down to the
                                                // second; passing true to File.Copy overwrites a
                                                // file left by an earlier copy in the same second.
                                                string sRenamedFile = logFilePath + "MailLog" + System.DateTime.Now.ToString("yyyyMMMddhhmmss") + ".txt";
                                                System.IO.File.Copy(logFilePath + logFile, sRenamedFile, true);
                                                sendMail(getSettings("LOGFILEMAILID"), sRenamedFile, "ERROR");
                                                WriteToLog("ProcessData", "After Mail not sent For Daily Case");
                                            }
                                            WriteToLog("ProcessData", "Inside Daily Case End");
                                            break;
                                        case "2":
                                            WriteToLog("ProcessData", "Inside Weekly Case Begin");
                                            diff = lastSentDate.Day - System.DateTime.Now.Day;
                                            // The format "{0:#0;#0}" uses the same pattern for
                                            // negative numbers, so the sign is dropped and, e.g.,
                                            // -7 becomes "7", giving the absolute difference.
                                            absDiff = string.Format("{0:#0;#0}", diff);
                                            if (int.Parse(absDiff) >= 7)
                                            {
                                                WriteToLog("ProcessData", "Before Calling Store Procedure For Weekly");
                                                WriteToLog("ProcessData", "After Calling Store Procedure For Weekly");
                                                if (sendMail(mailto, rptPath + rptName, rptTitle))
                                                {
                                                    WriteToLog("ProcessData", "Before Updating FavouriteReport Table For Weekly");
                                                    WriteToLog("ProcessData", "After Updating FavouriteReport Table For Weekly");
                                                }
                                                else
                                                {
                                                    WriteToLog("ProcessData", "Before Mail not sent For Weekly Case");

                                                    string sRenamedFile = logFilePath + "MailLog" + System.DateTime.Now.ToString("yyyyMMMddhhmmss") + ".txt";
                                                    System.IO.File.Copy(logFilePath + logFile, sRenamedFile);
                                                    sendMail(getSettings("LOGFILEMAILID"), sRenamedFile, "ERROR");
                                                    WriteToLog("ProcessData", "After Mail not sent For Weekly Case");
                                                }
                                            }
                                            WriteToLog("ProcessData", "Inside Weekly Case End");
                                            break;
                                        case "3":
                                            WriteToLog("ProcessData", "Inside Fortnight Case Begin");
                                            diff = lastSentDate.Day - System.DateTime.Now.Day;
                                            absDiff = string.Format("{0:#0;#0}", diff);
                                            if (int.Parse(absDiff) >= 15)
                                            {
                                                WriteToLog("ProcessData", "Before Calling Store Procedure For Fortnight");
                                                WriteToLog("ProcessData", "After Calling Store Procedure For Fortnight");
                                                if (sendMail(mailto, rptPath + rptName, rptTitle))
                                                {
                                                    WriteToLog("ProcessData", "Before Updating FavouriteReport Table For Fortnight");
                                                    WriteToLog("ProcessData", "After Updating FavouriteReport Table For Fortnight");
                                                }
                                                else
                                                {
                                                    WriteToLog("ProcessData", "Before Mail not sent For Fortnight Case");

                                                    string sRenamedFile = logFilePath + "MailLog" + System.DateTime.Now.ToString("yyyyMMMddhhmmss") + ".txt";
                                                    System.IO.File.Copy(logFilePath + logFile, sRenamedFile);
                                                    sendMail(getSettings("LOGFILEMAILID"), sRenamedFile, "ERROR");
                                                    WriteToLog("ProcessData", "After Mail not sent For Fortnight Case");
                                                }
                                            }
                                            WriteToLog("ProcessData", "Inside Fortnight Case End");
                                            break;
                                        case "4":
                                            WriteToLog("ProcessData", "Inside Monthly Case Begin");
                                            diff = lastSentDate.Day - System.DateTime.Now.Day;
                                            absDiff = string.Format("{0:#0;#0}", diff);
                                            if (int.Parse(absDiff) >= 30 || int.Parse(absDiff) >= 31)
                                            {
                                                WriteToLog("ProcessData", "Before Calling Store Procedure For Monthly");
                                                WriteToLog("ProcessData", "After Calling Store Procedure For Monthly");
                                                if (sendMail(mailto, rptPath + rptName, rptTitle))
                                                {
                                                    WriteToLog("ProcessData", "Before Updating FavouriteReport Table For Monthly");
                                                    WriteToLog("ProcessData", "After Updating FavouriteReport Table For Monthly");
                                                }
                                                else
                                                {
                                                    WriteToLog("ProcessData", "Before Mail not sent For Monthly Case");

                                                    string sRenamedFile = logFilePath + "MailLog" + System.DateTime.Now.ToString("yyyyMMMddhhmmss") + ".txt";
                                                    System.IO.File.Copy(logFilePath + logFile, sRenamedFile);
                                                    sendMail(getSettings("LOGFILEMAILID"), sRenamedFile, "ERROR");
                                                    WriteToLog("ProcessData", "After Mail not sent For Monthly Case");
                                                }
                                            }
                                            WriteToLog("ProcessData", "Inside Fortnight Case End");
                                            break;
                                        case "5":
                                            WriteToLog("ProcessData", "Inside Quarterly Case Begin");
                                            diff = lastSentDate.Day - System.DateTime.Now.Day;
                                            absDiff = string.Format("{0:#0;#0}", diff);
                                            if (int.Parse(absDiff) >= 90)
                                            {
                                                WriteToLog("ProcessData", "Before Calling Store Procedure For Quarterly");
                                                WriteToLog("ProcessData", "Before Calling Store Procedure For Quarterly");
                                                if (sendMail(mailto, rptPath + rptName, rptTitle))
                                                {
                                                    WriteToLog("ProcessData", "Before Updating FavouriteReport Table For Quarterly");
                                                    WriteToLog("ProcessData", "After Updating FavouriteReport Table For Quarterly");
                                                }
                                                else
                                                {
                                                    WriteToLog("ProcessData", "Before Mail not sent For Quarterly Case");

                                                    string sRenamedFile = logFilePath + "MailLog" + System.DateTime.Now.ToString("yyyyMMMddhhmmss") + ".txt";
                                                    System.IO.File.Copy(logFilePath + logFile, sRenamedFile);
                                                    sendMail(getSettings("LOGFILEMAILID"), sRenamedFile, "ERROR");
                                                    WriteToLog("ProcessData", "After Mail not sent For Quarterly Case");
                                                }
                                            }
                                            WriteToLog("ProcessData", "Inside Quarterly Case End");
                                            break;
                                        case "6":
                                            WriteToLog("ProcessData", "Inside HalfYearly Case Begin");
                                            diff = lastSentDate.Month - System.DateTime.Now.Month;
                                            absDiff = string.Format("{0:#0;#0}", diff);
                                            if (int.Parse(absDiff) >= 6)
                                            {
                                                WriteToLog("ProcessData", "Before Calling Store Procedure For HalfYearly");
                                                WriteToLog("ProcessData", "After Calling Store Procedure For HalfYearly");

                                                if (sendMail(mailto, rptPath + rptName, rptTitle))
                                                {
                                                    WriteToLog("ProcessData", "Before Updating FavouriteReport Table For HalfYearly");
                                                    WriteToLog("ProcessData", "After Updating FavouriteReport Table For HalfYearly");
                                                }
                                                else
                                                {
                                                    WriteToLog("ProcessData", "Before Mail not sent For HalfYearly Case");

                                                    string sRenamedFile = logFilePath + "MailLog" + System.DateTime.Now.ToString("yyyyMMMddhhmmss") + ".txt";
                                                    System.IO.File.Copy(logFilePath + logFile, sRenamedFile);
                                                    sendMail(getSettings("LOGFILEMAILID"), sRenamedFile, "ERROR");
                                                    WriteToLog("ProcessData", "After Mail not sent For HalfYearly Case");
                                                }
                                            }
                                            WriteToLog("ProcessData", "Inside HalfYearly Case End");
                                            break;
                                        case "7":
                                            WriteToLog("ProcessData", "Inside Yearly Case Begin");
                                            diff = lastSentDate.Year - System.DateTime.Now.Year;
                                            absDiff = string.Format("{0:#0;#0}", diff);
                                            if (int.Parse(absDiff) >= 1)
                                            {
                                                WriteToLog("ProcessData", "Before Calling Store Procedure For Yearly");
                                                WriteToLog("ProcessData", "Before Calling Store Procedure For Yearly");

                                                if (sendMail(mailto, rptPath + rptName, rptTitle))
                                                {
                                                    WriteToLog("ProcessData", "Before Updating FavouriteReport Table For Yearly");
                                                    WriteToLog("ProcessData", "After Updating FavouriteReport Table For Yearly");
                                                }
                                                else
                                                {
                                                    WriteToLog("ProcessData", "Before Mail not sent For Yearly Case");

                                                    string sRenamedFile = logFilePath + "MailLog" + System.DateTime.Now.ToString("yyyyMMMddhhmmss") + ".txt";
                                                    System.IO.File.Copy(logFilePath + logFile, sRenamedFile);
                                                    sendMail(getSettings("LOGFILEMAILID"), sRenamedFile, "ERROR");
                                                    WriteToLog("ProcessData", "After Mail not sent For Yearly Case");
                                                }

                                            }
                                            WriteToLog("ProcessData", "Inside Yearly Case End");
                                            break;
                                    }
                                }
                            }
                        }

                        // Marks the row executed with today's date. This runs whether or not a
                        // file was produced or a mail was sent, but only if nothing above threw.
                        script = "Update POSTFAVOURITEREPORTMASTER Set ExecutedOn = '" + DateTime.Today.ToString("yyyy-MMM-dd") + "', Executed = 'true' ";
                        script = script + " Where Id = ?";
                        // Uses connection rather than conForProcedure, because the reader is still
                        // open on conForProcedure.
                        OdbcCommand com1 = new OdbcCommand(script, connection);
                        // The row id comes from the current reader row and binds to the single ?
                        // marker by position.
                        com1.Parameters.AddWithValue("@Id", reader.GetValue(reader.GetOrdinal("id")).ToString());
                        com1.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        // Logs the failing script; the row is left with Executed = 'False', so it
                        // is selected again on the next run.
                        WriteToLog("processDataUsingPostTable,Error while executing procedure :" + strSqlForSP + ", Error:", ex.Message);
                        // Closes conn in case the dump branch failed after opening it and before
                        // its own close call.
                        if (conn.State == ConnectionState.Open) conn.Close();
                    }
                }

                // Runs prPostFavouriteReport after the whole queue has been read, and only if the
                // loop finished without an exception outside the per-row handler.
                string exe = "exec prPostFavouriteReport";
                OdbcCommand com12 = new OdbcCommand(exe, connection);
                com12.ExecuteNonQuery();
            }
            catch (OdbcException ex)
            {
                WriteToLog("ProcessData", ex.Message);
            }
            catch (Exception ex)
            {
                WriteToLog("ProcessData", ex.Message);
            }
            finally
            {
                // Runs after success or failure. com and reader are class fields, so they are
                // checked for null before being disposed or closed.
                conForProcedure.Close();
                connection.Close();
                if (com != null) com.Dispose();
                if (reader != null) reader.Close();
                WriteToLog("ProcessData", "ProcessData Finished");
                // Only the exact text "Excel" mails a copy of the log, with an empty subject, to
                // the LOGFILEMAILID address after all processing.
                if (ExcelDataset == "Excel")
                {
                    string sRenamedFile = logFilePath + "MailLog" + System.DateTime.Now.ToString("yyyyMMMddhhmmss") + ".txt";
                    System.IO.File.Copy(logFilePath + logFile, sRenamedFile, true);
                    sendMail(getSettings("LOGFILEMAILID"), sRenamedFile, "");
                }
            }
            // Written after the finally block, once every exception from the body has been caught
            // and logged.
            WriteToLog("ProcessData", "End");
        }

    }
}
