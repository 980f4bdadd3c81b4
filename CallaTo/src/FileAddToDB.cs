/*
 * Loads fixed-width text files from the Recieve subfolder of an import directory into ODBC tables
 * and keeps a dated text log under that directory's Log folder. The import directory comes from
 * the constructor argument or, in the parameterless constructor, from the IMPORTPATH row of the
 * settings table, and every import and fill method reads its files from there. For each file, the
 * two characters after its two-letter prefix become a 15-character zero-padded distributor id, and
 * each line is cut into fields at fixed offsets. The Import methods insert or upsert rows line by
 * line. fillDataSetIN and fillDataSetDN work differently: they buffer a whole file in a DataTable,
 * delete that distributor's rows in the file's date range, then route each row to a linked or
 * unlinked table through fnCheckAvailability and UpdateTransaction. Parameter values are bound
 * through AddParameters.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Data.Odbc;
using System.IO;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.DirectoryServices; 

namespace CallaTo
{
    /// <summary>
    /// Holds the import directory and the log directory derived from it as instance state, so every
    /// method that reads files or writes the log depends on a constructor having set them. Most
    /// methods take the connection string as an argument; getSettings and the parameterless
    /// constructor read it from the ConnectionString app setting instead.
    /// </summary>
    public class FileAddToDB
    {
        /// <summary>
        /// Both streams are static, so all instances share them. Each logging or INI call reassigns
        /// them and closes them in its own finally block before returning.
        /// </summary>
        private static FileStream writer;
        private static FileStream reader;
        /// <summary>
        /// Set only by getSettings, which reloads it from the ConnectionString app setting on each
        /// call.
        /// </summary>
        private string connectionString;
        /// <summary>
        /// Keeps the last setting value read, so getSettings returns the previous value when its
        /// query fails with an OdbcException.
        /// </summary>
        private string settingName;
        /// <summary>
        /// Root of the import; files are read from its Recieve subfolder. It stays empty when the
        /// IMPORTPATH setting has no value.
        /// </summary>
        private string myPath;
        /// <summary>
        /// Set to myPath followed by \Log whenever myPath is set. WriteToLogFile and
        /// WriteToFavLogFile create this folder on first use.
        /// </summary>
        private string logFilePath;
        private string logFile;
        /// <summary>
        /// The date in this name is fixed when the instance is built, so an instance that lives
        /// past midnight keeps writing to the earlier day's favourites log. WriteToLogFile differs:
        /// it rebuilds its name on every call.
        /// </summary>
        private string favlogFile;
        /// <summary>
        /// Path of the file currently being read by the AD, PR and fill methods, used only to name
        /// the file in 'does not exist' log entries.
        /// </summary>
        private string fileBeingImported;
        /// <summary>
        /// Left empty by both constructors, so readINI looks for the INI file name on its own, as a
        /// path rooted at the current drive.
        /// </summary>
        private string iniPath;
        private string iniFile;
        private StreamWriter streamWriter;
        private StreamReader streamReader;
        private string serverName;
        private string virtualDirectorySchemaName;
        private DirectoryEntry iisServer;

        /// <summary>
        /// Reads the import directory from the IMPORTPATH row of the settings table using the
        /// ConnectionString app setting. If the row is absent or its name is null, myPath and
        /// logFilePath stay empty and later imports have no folder to search.
        /// </summary>
        public FileAddToDB()
        {
            connectionString = "";
            settingName = "";
            myPath = "";
            logFilePath = "";
            logFile = @"\WinSelsalixImportLog_" + DateTime.Now.Date.ToString("yyyyMMdd") + ".txt";
            favlogFile = @"\ZylemFavouriteReportLog_" + DateTime.Now.Date.ToString("yyyyMMdd") + ".txt";
            fileBeingImported = "";
            iniPath = "";
            iniFile = @"\espirit.ini";
            serverName = "localhost";
            virtualDirectorySchemaName = "IIsWebVirtualDir";

            // strSQL serves as a progress marker: it is overwritten before each step, so when an
            // OdbcException occurs the log entry names the last step reached rather than holding
            // SQL text.
            string strSQL = "";
            OdbcConnection myConnection = new OdbcConnection(ConfigurationSettings.AppSettings["ConnectionString"]);
            try
            {
                strSQL = "Before connection open";
                myConnection.Open();
                strSQL = "select name from settings where id='IMPORTPATH'";
                OdbcCommand myCommand = new OdbcCommand(strSQL, myConnection);
                strSQL = "Before Execute Scaler";
                object result = myCommand.ExecuteScalar();
                strSQL = "After Execute Scaler";
                // ExecuteScalar gives null when no row matches and DBNull when the row exists with
                // a null name; both cases leave the path empty.
                if (result != null)
                {
                    if (result != DBNull.Value)
                    {
                        myPath = result.ToString();
                        logFilePath = myPath + @"\Log";
                    }
                }
            }
            catch (OdbcException myException)
            {
                // logFilePath has not been set when this runs, so the entry goes wherever
                // WriteToLogFile puts an empty folder path, and WriteToLogFile's own handler stops
                // any failure from escaping. Only OdbcException is caught here; other exceptions
                // leave the constructor.
                WriteToLogFile(strSQL, myException.StackTrace);
                return;
            }
            finally
            {
                // Closes the connection both on the normal path and after the early return from
                // the catch.
                if (myConnection.State == ConnectionState.Open)
                    myConnection.Close();
            }
        }

        // constructor specifying the PATH
        // to be used for importing files
        public FileAddToDB(string path)
        {
            connectionString = "";
            settingName = "";
            myPath = "";
            logFilePath = "";
            logFile = @"\WinSelsalixImportLog_" + DateTime.Now.Date.ToString("yyyyMMdd") + ".txt";
            favlogFile = @"\ZylemFavouriteReportLog_" + DateTime.Now.Date.ToString("yyyyMMdd") + ".txt";
            fileBeingImported = "";
            iniPath = "";
            iniFile = @"\espirit.ini";
            serverName = "localhost";
            virtualDirectorySchemaName = "IIsWebVirtualDir";

            // Uses the given folder directly and skips the settings lookup, so no database
            // connection is made here and the folder is not checked for existence.
            myPath = path;
            logFilePath = myPath + @"\Log";
            // Writing this entry creates path\Log if it does not exist yet.
            WriteToLogFile("", "INSIDE IMPORT");
        }

        #region INI Functioning Code
        /// <summary>
        /// Returns the first line of the INI file with the id prefix removed when that line starts
        /// with id, or the whole first line when it doesn't; only the first line is ever examined.
        /// For example, with id 'PATH=' and a first line 'PATH=C:\Data' the result is 'C:\Data'. If
        /// the file does not exist or an exception occurs, the problem is logged and the value held
        /// at that point is returned.
        /// </summary>
        public string readINI(string id)
        {
            string output = "";

            try
            {
                if (File.Exists(iniPath + iniFile))
                {
                    reader = File.OpenRead(iniPath + iniFile);
                    streamReader = new StreamReader(reader);

                    output = streamReader.ReadLine();
                    // StartsWith is case-sensitive, so a prefix that differs only in letter case
                    // is not stripped and the whole line is returned.
                    if (output.StartsWith(id))
                    {
                        output = output.Remove(0, id.Length);
                    }
                }
                else
                {
                    WriteToLogFile("readINI", "espirit.ini not found");
                }
            }
            catch (Exception e)
            {
                WriteToLogFile("readINI", e.Message);
                WriteToLogFile("readINI", e.StackTrace);
            }
            finally
            {
                // Closing the StreamReader also closes the stream it wraps, and a second Close on
                // an already closed stream has no effect, so closing both in either order is
                // harmless.
                if (reader != null)
                    reader.Close();
                if (streamReader != null)
                    streamReader.Close();
            }
            return output;
        }
        #endregion

        #region Virtual Directory Management
        /// <summary>
        /// Binds to web site 1 of the local IIS through the ADSI IIS provider and returns the child
        /// entries of that site's ROOT node. The returned collection stays tied to iisServer, which
        /// is kept in a field.
        /// </summary>
        public DirectoryEntries getVirtualDirectories()
        {
            DirectoryEntry entries = null;
            try
            {
                // IIS://LDAPSERVER/W3SVC/WEBSITEIDENTIFIER_OR_ROOT
                // WEBSITEIDENTIFIER can be obtained from the MetaBase  
                iisServer = new DirectoryEntry("IIS://" + serverName + "/W3SVC/1");
                // Find looks up the child named ROOT whose schema class is IIsWebVirtualDir and
                // throws if there is none; the catch below wraps that exception.
                entries = iisServer.Children.Find("ROOT", virtualDirectorySchemaName);
                return entries.Children;
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception carrying the original as
                // InnerException, so callers see one exception type from this method.
                throw new Exception("Error while retrieving virtual directories.", ex);
            }
        }


        #endregion

        #region File Functioning Code
        /// <summary>
        /// Appends one line to today's log file under logFilePath, creating the folder and file as
        /// needed. When appending, the file is opened with FileShare.ReadWrite so the log can be
        /// read while it is being written. All exceptions are swallowed, so logging never
        /// interrupts an import, but a failed write leaves no trace.
        /// </summary>
        public void WriteToLogFile(string FunctionName, string message)
        {
            try
            {
                // The name is rebuilt from the current date on every call rather than taken from
                // the logFile field, so a long run rolls over to a new file at midnight.
                string myFile = @"\WinSelsalixImportLog_" + DateTime.Now.Date.ToString("yyyyMMdd") + ".txt";

                if (!Directory.Exists(logFilePath))
                {
                    Directory.CreateDirectory(logFilePath);
                }
                // File.Create starts a new file; otherwise FileMode.Append positions the stream at
                // the end so earlier entries are kept.
                if (!File.Exists(logFilePath + myFile))
                {
                    writer = File.Create(logFilePath + myFile);
                }
                else
                {
                    writer = File.Open(logFilePath + myFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                }

                streamWriter = new StreamWriter(writer);
                // Each entry has the form '<timestamp> : <function> ### <message>'. Callers pass
                // an empty function name for progress markers such as line counts.
                streamWriter.WriteLine(DateTime.Now.ToString() + " : " + FunctionName + " ### " + message);
            }
            catch (Exception)
            {
            }
            finally
            {
                // streamWriter is a field, so if a failure happens before it is reassigned, this
                // closes the previous call's writer a second time, which has no effect.
                if (streamWriter != null)
                    streamWriter.Close();
                if (writer != null)
                    writer.Close();
            }
        }

        /// <summary>
        /// Follows the same steps as WriteToLogFile but writes to the favourites log, whose name
        /// was fixed at construction.
        /// </summary>
        public void WriteToFavLogFile(string FunctionName, string message)
        {
            try
            {

                if (!Directory.Exists(logFilePath))
                {
                    Directory.CreateDirectory(logFilePath);
                }
                if (!File.Exists(logFilePath + favlogFile))
                {
                    writer = File.Create(logFilePath + favlogFile);
                }
                else
                {
                    writer = File.Open(logFilePath + favlogFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                }

                streamWriter = new StreamWriter(writer);
                streamWriter.WriteLine(DateTime.Now.ToString() + " : " + FunctionName + " ### " + message);
            }
            catch (Exception)
            {
            }
            finally
            {
                if (streamWriter != null)
                    streamWriter.Close();
                if (writer != null)
                    writer.Close();
            }
        }
        #endregion

        /// <summary>
        /// Returns the Name column of the first Settings row whose Id equals the trimmed argument.
        /// An OdbcException is swallowed and the value from the last successful call is returned.
        /// If no row matches, reading the Name column throws an exception that is not an
        /// OdbcException, so it reaches the caller.
        /// </summary>
        public string getSettings(string Id)
        {
            OdbcConnection myConnection = null;
            OdbcCommand myCommand = null;
            OdbcDataReader myReader = null;

            connectionString = ConfigurationSettings.AppSettings["ConnectionString"];
            try
            {
                myConnection = new OdbcConnection(connectionString);
                myConnection.Open();

                string strSQL = "Select Name From Settings Where Id = ?";

                myCommand = new OdbcCommand(strSQL, myConnection);
                // The id is trimmed so that surrounding spaces in the caller's value don't prevent
                // a match.
                AddParameters(myCommand, Id.Trim());
                myReader = myCommand.ExecuteReader();
                myReader.Read();

                this.settingName = myReader["Name"].ToString();

            }
            catch (OdbcException)
            {
            }
            finally
            {
                if (myConnection != null)
                    myConnection.Close();
                if (myCommand != null)
                    myCommand.Dispose();
            }
            return settingName;
        }

        /// <summary>
        /// Inserts every line of each matching IN file into UNLINKEDSALES without checking for
        /// existing rows, so importing the same file twice adds its rows twice. A Selection of '*'
        /// means all IN files; any other pattern must start with IN, or the method returns without
        /// reading anything.
        /// </summary>
        public void ImportInFile(string connectionstring, string Selection)
        {

            WriteToLogFile("", "Inside IMPORT IN FILE");

            try
            {
                string filepath = myPath;
                DirectoryInfo di = new DirectoryInfo(@filepath);
                // Matches the Recieve subfolder by name; if that folder is absent, the loop body
                // never runs and only the start and end log entries are written.
                DirectoryInfo[] arrdi = di.GetDirectories("Recieve");
                foreach (DirectoryInfo currdi in arrdi)
                {
                    // Selection is rewritten in place, so any later pass of the loop sees IN*
                    // rather than *.
                    if (Selection == "*")
                    {
                        Selection = "IN*";
                    }
                    else
                    {
                        // Substring(0, 2) throws for a selection shorter than two characters; the
                        // outer catch logs that.
                        if (Selection.Substring(0, 2) != "IN") return;
                    }
                    foreach (FileInfo fi1 in currdi.GetFileSystemInfos(Selection))
                    {

                        // The path is rebuilt from myPath rather than taken from fi1. A file that
                        // has vanished since the listing ends the whole method, not just that
                        // file.
                        filepath = myPath + "\\Recieve\\" + fi1.Name;
                        if (!File.Exists(filepath))
                        {
                            Console.WriteLine("{0} does not exist.", filepath);
                            return;
                        }
                        string str;
                        StreamReader sr = File.OpenText(filepath);
                        while ((str = sr.ReadLine()) != null)
                        {
                            // The distributor id is the third and fourth characters of the file
                            // name, padded on the left with zeros to 15 characters; for
                            // 'IN07.TXT', '07' becomes '000000000000007'.
                            string distributorid = fi1.Name.Substring(2, 2);
                            distributorid = distributorid.PadLeft(15, '0');
                            // IN layout for this method: id 0-8, voucher date 10-19, vendor 20-29,
                            // product 30-39, sale quantity 40-49, free quantity 50-59, chalan
                            // number 60-69, chalan date 70-79, bpc 80-82. A line shorter than 83
                            // characters makes Substring throw outside the per-line try, which
                            // ends the whole import through the outer catch.
                            string id = str.Substring(0, 9).Trim();
                            // getValidDate turns a dd?mm?yyyy field into yyyy/Mon/dd text, which
                            // is the form sent as the voucher date parameter.
                            string voucherdate = getValidDate(str.Substring(10, 10).Trim());
                            string vendorcode = str.Substring(20, 10).Trim();
                            string productcode = str.Substring(30, 10).Trim();
                            string salequantity = str.Substring(40, 10).Trim();
                            string freequantity = str.Substring(50, 10).Trim();
                            string chalannumber = str.Substring(60, 10).Trim();
                            // A blank chalan date is passed as an empty string; only a non-blank
                            // one is reformatted.
                            string chalandate = str.Substring(70, 10).Trim() == "" ? "" : getValidDate(str.Substring(70, 10).Trim());
                            string bpc = str.Substring(80, 3).Trim();
                            string s = "";
                            try
                            {
                                s = s + "INSERT INTO";
                                s = s + " UNLINKEDSALES VALUES ";
                                s = s + "(?,?,?,?,?,?,?,?,?,?)";
                                // The INSERT names no columns, so values are bound in the table's
                                // column order. ExecuteSQLStmt handles an OdbcException from its
                                // own execute, so the catches here see failures such as opening
                                // the connection.
                                ExecuteSQLStmt(connectionstring, s, distributorid, id, voucherdate, vendorcode, productcode, salequantity, freequantity, chalannumber, chalandate, bpc);
                            }
                            catch (OdbcException odbcEx)
                            {
                                Console.WriteLine(odbcEx.StackTrace);
                                WriteToLogFile("IMPORTINFILE", "EXCEPTION " + odbcEx.Message + " " + odbcEx.StackTrace);
                            }
                            catch (Exception e)
                            {
                                WriteToLogFile("IMPORTINFILE", "EXCEPTION " + e.Message + " " + e.StackTrace);
                                Console.WriteLine(s);
                                Console.WriteLine("An error occurred: '{0}'", e.StackTrace);
                            }
                        }
                        Console.WriteLine("The end of the stream has been reached.");
                        sr.Close();
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure not handled per line, including a missing import folder or a short
                // line, ends the import of all remaining files here.
                Console.WriteLine("The process failed: {0}", e.ToString());
                WriteToLogFile("IMPORTINFILE", "EXCEPTION " + e.Message + " " + e.StackTrace);
            }
            WriteToLogFile("", "END OF IN IMPORT");
        }

        /// <summary>
        /// Inserts each line of every matching DN file into UNLINKEDPURCHASES, using the same
        /// selection rules as ImportInFile but a wider bill number field. Unlike ImportInFile, it
        /// writes no start or end log entry.
        /// </summary>
        public void ImportDNFile(string connectionstring, string Selection)
        {
            try
            {
                DirectoryInfo di = new DirectoryInfo(myPath);
                DirectoryInfo[] arrdi = di.GetDirectories("Recieve");
                foreach (DirectoryInfo currdi in arrdi)
                {
                    if (Selection == "*")
                    {
                        Selection = "DN*";
                    }
                    else
                    {
                        // As in ImportInFile, a selection that doesn't begin with DN ends the
                        // method without any log entry.
                        if (Selection.Substring(0, 2) != "DN") return;
                    }

                    foreach (FileInfo fi1 in currdi.GetFileSystemInfos(Selection))
                    {

                        string filepath;
                        filepath = myPath + "\\Recieve\\" + fi1.Name;
                        if (!File.Exists(filepath))
                        {
                            Console.WriteLine("{0} does not exist.", filepath);
                            return;
                        }
                        string str;
                        StreamReader sr = File.OpenText(filepath);
                        while ((str = sr.ReadLine()) != null)
                        {
                            // DN layout: id 0-8, voucher date 10-19, supplier 20-29, item 30-39,
                            // purchase quantity 40-49, free quantity 50-59, bill number 60-74,
                            // bill date 75-84, bpc 85-87, so each line needs at least 88
                            // characters. Parsing sits outside the per-line try, so a shorter line
                            // ends the import through the outer catch.
                            string distributorid = fi1.Name.Substring(2, 2).PadLeft(15, '0');
                            string id = str.Substring(0, 9).Trim();
                            string voucherdate = getValidDate(str.Substring(10, 10).Trim());
                            string suppliercode = str.Substring(20, 10).Trim();
                            string itemcode = str.Substring(30, 10).Trim();
                            string purchasequantity = str.Substring(40, 10).Trim();
                            string freequantity = str.Substring(50, 10).Trim();
                            string billnumber = str.Substring(60, 15).Trim();
                            string billdate = str.Substring(75, 10).Trim() == "" ? "" : getValidDate(str.Substring(75, 10).Trim());
                            string bpc = str.Substring(85, 3).Trim();
                            string purchase = "";

                            try
                            {
                                purchase = purchase + "INSERT INTO";
                                purchase = purchase + " UNLINKEDPURCHASES VALUES ";
                                purchase = purchase + "(?,?,?,?,?,?,?,?,?,?)";

                                // Only this call is guarded per line; a failure here is printed
                                // and logged, and the next line is read.
                                ExecuteSQLStmt(connectionstring, purchase, distributorid, id, voucherdate, suppliercode, itemcode, purchasequantity, freequantity, billnumber, billdate, bpc);
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine(purchase);
                                Console.WriteLine("An error occurred: '{0}'", e.StackTrace);

                                WriteToLogFile("IMPORTDNFILE", "EXCEPTION " + e.Message + " " + e.StackTrace);
                            }
                        }
                        Console.WriteLine("The end of the stream has been reached.");
                        sr.Close();
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("The process failed: {0}", e.ToString());
                WriteToLogFile("IMPORTDNFILE", "EXCEPTION " + e.Message + " " + e.StackTrace);
            }
        }

        /// <summary>
        /// Upserts distributor customers from AD files into DISTRIBUTORSCUSTOMERMASTER: for each
        /// line, a lookup on distributor id and code decides between UPDATE and INSERT. The lookup
        /// runs on its own connection per line, while the write runs on the separate connection
        /// that ExecuteSQLStmt opens. A count of processed lines is logged for each file.
        /// </summary>
        public void ImportADFile(string connectionstring, string Selection)
        {
            // Starting with an unopened connection gives the finally block an object to close even
            // when no line is read. Each line then replaces it with a freshly opened connection.
            OdbcConnection connection = new OdbcConnection();
            WriteToLogFile("", "IMPORT AD FILE");
            try
            {
                DirectoryInfo di = new DirectoryInfo(myPath);
                DirectoryInfo[] arrdi = di.GetDirectories("Recieve");
                foreach (DirectoryInfo currdi in arrdi)
                {
                    if (Selection == "*")
                    {
                        Selection = "AD*";
                    }
                    else
                    {
                        if (Selection.Substring(0, 2) != "AD") return;
                    }

                    foreach (FileInfo fi1 in currdi.GetFileSystemInfos(Selection))
                    {

                        string filepath;
                        filepath = myPath + "\\Recieve\\" + fi1.Name;
                        fileBeingImported = filepath;
                        if (!File.Exists(filepath))
                        {
                            Console.WriteLine("{0} does not exist.", filepath);
                            WriteToLogFile("IMPORTADFILE", fileBeingImported + " Does not exist ");
                            return;
                        }
                        string strFileContent;
                        StreamReader objStreamReader = File.OpenText(filepath);
                        int count = 0;
                        while ((strFileContent = objStreamReader.ReadLine()) != null)
                        {
                            // AD layout: code 0-8, name 10-59, licence type 62-71, licence number
                            // 72-86. Lines shorter than 87 characters throw before the per-line
                            // try and end the method through the outer catch.
                            string DistributorId = fi1.Name.Substring(2, 2);
                            DistributorId = DistributorId.PadLeft(15, '0');
                            string CustomerCode = strFileContent.Substring(0, 9).Trim();
                            string CustomerName = strFileContent.Substring(10, 50).Trim();
                            // Apostrophes in the name become backquotes, so 'Rock'n Roll' is
                            // stored as 'Rock`n Roll'.
                            CustomerName = checkAndReplaceCharactersInString(CustomerName, "'", "`");
                            string licenceType = strFileContent.Substring(62, 10).Trim();
                            string licenceNumber = strFileContent.Substring(72, 15).Trim();
                            string addSQL = "";

                            // Opened outside the inner try, so a connection failure also leaves
                            // through the outer catch. On success, the previous line's connection
                            // was already closed before this reassignment.
                            connection = new OdbcConnection(connectionstring);

                            connection.Open();
                            OdbcCommand Command = new OdbcCommand();
                            // A timeout of zero lets the lookup run with no time limit.
                            Command.CommandTimeout = 0;

                            try
                            {
                                Command.Connection = connection;
                                Command.CommandText = " SELECT DistributorId, Code, Name, LicenceType, LicenceNumber FROM DISTRIBUTORSCUSTOMERMASTER where DistributorId = ? and Code=?";
                                // Existence is judged only by whether the lookup returns a row.
                                // Any match leads to an UPDATE of every row with that distributor
                                // id and code.
                                AddParameters(Command, DistributorId, CustomerCode);
                                OdbcDataReader reader = Command.ExecuteReader();
                                if (reader.Read() == true)
                                {
                                    addSQL = addSQL + "Update ";
                                    addSQL = addSQL + " DISTRIBUTORSCUSTOMERMASTER set ";
                                    addSQL = addSQL + "Name=?,LicenceType=?,LicenceNumber=? where DistributorId=? and Code=?";

                                    // The parameter order must follow the ? marks: name, licence
                                    // type, licence number, then the distributor id and code from
                                    // the WHERE clause.
                                    ExecuteSQLStmt(connectionstring, addSQL, CustomerName, licenceType, licenceNumber, DistributorId, CustomerCode);

                                }
                                else
                                {
                                    addSQL = addSQL + "INSERT INTO";
                                    addSQL = addSQL + " DISTRIBUTORSCUSTOMERMASTER VALUES ";
                                    addSQL = addSQL + "(?,?,?,?,?)";

                                    // The INSERT names no columns, so values go in the table's
                                    // column order: distributor id, code, name, licence type,
                                    // licence number.
                                    ExecuteSQLStmt(connectionstring, addSQL, DistributorId, CustomerCode, CustomerName, licenceType, licenceNumber);
                                }
                                // count rises for each line whose lookup and write returned
                                // without an exception reaching this block. ExecuteSQLStmt logs
                                // and absorbs an OdbcException from its own execute, so a failed
                                // write can still be counted.
                                connection.Close();
                                count++;
                            }
                            catch (OdbcException odbcEx)
                            {
                                Console.WriteLine(odbcEx.StackTrace);
                                WriteToLogFile("IMPORTADFILE", "EXCEPTION " + odbcEx.Message + " " + odbcEx.StackTrace);
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine(addSQL);
                                Console.WriteLine("An error occurred: '{0}'", e.StackTrace);
                                WriteToLogFile("IMPORTADFILE", "EXCEPTION " + e.Message + " " + e.StackTrace);
                            }

                        }
                        // Logged once per file after its last line; count is reset for each file,
                        // so the figure covers that file alone.
                        WriteToLogFile("", "AD Count:" + count);
                        WriteToLogFile("", "AD File End");
                        Console.WriteLine("The end of the stream has been reached.");
                        objStreamReader.Close();
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("The process failed: {0}", e.ToString());
                WriteToLogFile("IMPORTADFILE", "EXCEPTION " + e.Message + " " + e.StackTrace);
            }
            finally
            {
                // Closes the last per-line connection, or the unopened starting one if no line was
                // processed.
                connection.Close();
            }
        }

        /// <summary>
        /// Upserts distributor items from PR files into DISTRIBUTORSITEMMASTER by distributor id
        /// and code, using the same lookup-then-write pattern as ImportADFile. Here all parsing
        /// sits inside the per-line try, so a short or malformed line is logged and skipped, and
        /// the rest of the file continues.
        /// </summary>
        public void ImportPRFile(string connectionstring, string Selection)
        {
            WriteToLogFile("", "PR FILE IMPORT");

            try
            {
                DirectoryInfo di = new DirectoryInfo(myPath);
                DirectoryInfo[] arrdi = di.GetDirectories("Recieve");
                foreach (DirectoryInfo currdi in arrdi)
                {
                    if (Selection == "*")
                    {
                        Selection = "PR*";
                    }
                    else
                    {
                        if (Selection.Substring(0, 2) != "PR") return;
                    }

                    foreach (FileInfo fi1 in currdi.GetFileSystemInfos(Selection))
                    {
                        string filepath;
                        filepath = myPath + "\\Recieve\\" + fi1.Name;
                        fileBeingImported = filepath;
                        if (!File.Exists(filepath))
                        {
                            Console.WriteLine("{0} does not exist.", filepath);
                            WriteToLogFile("IMPORTPRFILE", fileBeingImported + " Does not exist ");
                            return;
                        }
                        string strFileContent;
                        StreamReader objStreamReader = File.OpenText(filepath);

                        int count = 0;
                        while ((strFileContent = objStreamReader.ReadLine()) != null)
                        {
                            try
                            {
                                string DistributorId = fi1.Name.Substring(2, 2);
                                DistributorId = DistributorId.PadLeft(15, '0');
                                string ItemCode = strFileContent.Substring(0, 9).Trim();
                                // PR layout: item code 0-8, name 10-44, bottles per case 45-54,
                                // and a brand code at 55-64. The brand code field must be present
                                // for the line to parse, so lines need at least 65 characters.
                                string ItemName = strFileContent.Substring(10, 35).Trim();
                                string BottlePerCase = strFileContent.Substring(45, 10).Trim();
                                string BrandCode = strFileContent.Substring(55, 10).Trim();
                                string addSQL = "";

                                // A new connection is opened per line and closed after the write.
                                // An exception from Open is caught by the per-line catch below,
                                // which logs only the message.
                                OdbcConnection connection = new OdbcConnection(connectionstring);

                                connection.Open();
                                OdbcCommand Command = new OdbcCommand();
                                try
                                {
                                    Command.Connection = connection;
                                    Command.CommandText = " SELECT DistributorId, Code, Name, BottlePerCase FROM DISTRIBUTORSITEMMASTER where DistributorId = ? and Code=?";
                                    AddParameters(Command, DistributorId, ItemCode);
                                    OdbcDataReader reader = Command.ExecuteReader();
                                    if (reader.Read() == true)
                                    {
                                        addSQL = addSQL + "Update DISTRIBUTORSITEMMASTER set ";
                                        addSQL = addSQL + "Name=?, BottlePerCase=? where DistributorId = ? and Code=?";

                                        // Parameters follow the UPDATE's marks: name, bottles per
                                        // case, distributor id, code.
                                        ExecuteSQLStmt(connectionstring, addSQL, ItemName, BottlePerCase, DistributorId, ItemCode);
                                    }
                                    else
                                    {
                                        addSQL = addSQL + "INSERT INTO";
                                        addSQL = addSQL + " DISTRIBUTORSITEMMASTER VALUES ";
                                        addSQL = addSQL + "(?,?,?,?)";

                                        ExecuteSQLStmt(connectionstring, addSQL, DistributorId, ItemCode, ItemName, BottlePerCase);
                                    }
                                    count++;
                                }
                                catch (OdbcException odbcEx)
                                {
                                    Console.WriteLine(odbcEx.StackTrace);
                                    WriteToLogFile("IMPORTPRFILE", "EXCEPTION " + odbcEx.Message + " " + odbcEx.StackTrace);
                                }
                                catch (Exception e)
                                {
                                    Console.WriteLine(addSQL);
                                    Console.WriteLine("An error occurred: '{0}'", e.StackTrace);
                                    WriteToLogFile("IMPORTPRFILE", "EXCEPTION " + e.Message + " " + e.StackTrace);
                                }
                                connection.Close();
                                // Logged after every line, so the log holds a running total rather
                                // than one count per file.
                                WriteToLogFile("","PR Count" + count.ToString());
                            }
                            catch (Exception ex)
                            {
                                // Catches parsing and connection failures for this line only, so
                                // the loop moves on to the next line.
                                WriteToLogFile("ImportPRFile",ex.Message);
                            }
                        }
                        Console.WriteLine("The end of the stream has been reached.");
                        objStreamReader.Close();
                        WriteToLogFile("", "PR File End");
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("The process failed: {0}", e.ToString());
                WriteToLogFile("IMPORTPRFILE", "EXCEPTION " + e.Message + " " + e.StackTrace);
            }
        }

        /// <summary>
        /// Loads each matching IN file into an in-memory table. It then replaces that distributor's
        /// SALES and UNLINKEDSALES rows between the file's earliest and latest voucher dates with
        /// the file's rows. A row goes to SALES when both its customer and its item have links in
        /// CUSTOMERLINK and ITEMLINK, and otherwise to UNLINKEDSALES. Exceptions from the delete
        /// step, the link lookups and opening connections reach the caller, since nothing here
        /// catches them.
        /// </summary>
        public void fillDataSetIN(string connectionstring, string Selection)
        {
            WriteToLogFile("", "In File Read");
            string id;

            #region In File Data Table Declarations

            DataSet tmpDataSet = new DataSet();
            // One table is reused for every file and cleared before each file is read.
            DataTable dtSales = tmpDataSet.Tables.Add("tmpSales");

            dtSales.Columns.Add("DistributorId", typeof(string));
            dtSales.Columns.Add("VoucherNumber", typeof(string));
            // VoucherDate is typed DateTime, so the yyyy/Mon/dd text from getValidDate is
            // converted when the row is added. Text that can't be converted throws, and the line
            // is logged and skipped.
            dtSales.Columns.Add("VoucherDate", typeof(DateTime));
            dtSales.Columns.Add("VendorCode", typeof(string));
            dtSales.Columns.Add("ProductCode", typeof(string));
            dtSales.Columns.Add("SaleQuantity", typeof(string));
            dtSales.Columns.Add("FreeQuantity", typeof(string));
            dtSales.Columns.Add("ChalanNumber", typeof(string));
            dtSales.Columns.Add("ChalanDate", typeof(string));
            dtSales.Columns.Add("packing", typeof(string));

            #endregion In File Data Table Declarations

            DirectoryInfo di = new DirectoryInfo(myPath);
            DirectoryInfo[] arrdi = di.GetDirectories("Recieve");
            foreach (DirectoryInfo currdi in arrdi)
            {
                if (Selection == "*")
                {
                    Selection = "IN*";
                }
                else
                {
                    // Here a non-IN selection breaks out of the folder loop, which has the same
                    // effect as returning because nothing follows the loop.
                    if (Selection.Substring(0, 2) != "IN") break;
                }

                foreach (FileInfo fi1 in currdi.GetFileSystemInfos(Selection))
                {

                    string filepath = "";
                    filepath = myPath + "\\Recieve\\" + fi1.Name;
                    fileBeingImported = filepath;
                    if (!File.Exists(filepath))
                    {
                        Console.WriteLine("{0} does not exist.", filepath);
                        WriteToLogFile("FILLDATASETIN", fileBeingImported + " Does not exist ");
                        return;
                    }
                    string strFileContent;
                    StreamReader objStreamReader = File.OpenText(filepath);
                    int count = 0;
                    // Clearing here stops rows from an earlier file from being deleted or inserted
                    // again under this file's distributor.
                    dtSales.Clear();
                    try
                    {
                        while ((strFileContent = objStreamReader.ReadLine()) != null)
                        {
                            try
                            {
                                string distributorid = fi1.Name.Substring(2, 2);
                                distributorid = distributorid.PadLeft(15, '0');
                                id = strFileContent.Substring(0, 9).Trim();
                                string voucherdate = getValidDate(strFileContent.Substring(10, 10).Trim());
                                string vendorcode = strFileContent.Substring(20, 10).Trim();
                                string productcode = strFileContent.Substring(30, 10).Trim();
                                string salequantity = strFileContent.Substring(40, 10).Trim();
                                string freequantity = strFileContent.Substring(50, 10).Trim();
                                string chalannumber = strFileContent.Substring(60, 15).Trim();

                                string chalandate;
                                // The IN layout here differs from ImportInFile: chalan number
                                // 60-74, chalan date 75-84, bpc 85-87, so lines need 88
                                // characters. The chalan date is converted only when it has
                                // exactly ten non-blank characters; anything else becomes null and
                                // is stored as DBNull.
                                if (strFileContent.Substring(75, 10).Trim() != "" && strFileContent.Substring(75, 10).Trim().Length == 10)
                                    chalandate = getValidDate(strFileContent.Substring(75, 10).Trim());
                                else
                                    chalandate = null;
                                string bpc = strFileContent.Substring(85, 3).Trim();

                                // A blank free quantity is stored as '0', while a blank sale
                                // quantity stays an empty string.
                                if (freequantity == "") freequantity = "0";
                                count++;
                                // Values must follow the column order declared above.
                                dtSales.Rows.Add(new object[]{distributorid,
                                                              id,
                                                              voucherdate,
                                                              vendorcode,
                                                              productcode,
                                                              salequantity,
                                                              freequantity,
                                                              chalannumber,
                                                              chalandate,
                                                              bpc});
                            }
                            catch (Exception ex)
                            {
                                WriteToLogFile("FillDataSetIN", ex.Message);
                            }
                        }
                        objStreamReader.Close();
                        WriteToLogFile("", "IN File Read count:" + count);
                    }
                    catch (ArgumentOutOfRangeException ex)
                    {
                        // Each line has its own catch, so these handlers see only failures from
                        // ReadLine itself. This one lets processing continue to the delete and
                        // insert steps with the rows read so far, while the two handlers below
                        // abandon the whole method.
                        WriteToLogFile("FILLDATASETIN", "EXCEPTION " + ex.Message + " " + ex.StackTrace);
                        objStreamReader.Close();
                    }
                    catch (IndexOutOfRangeException ex)
                    {
                        WriteToLogFile("FILLDATASETIN", "EXCEPTION " + ex.Message + " " + ex.StackTrace);
                        objStreamReader.Close();
                        return;
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("An error occurred: '{0}'", e.StackTrace);
                        WriteToLogFile("FILLDATASETIN", "EXCEPTION " + e.Message + " " + e.StackTrace);
                        objStreamReader.Close();
                        return;
                    }

                    Console.WriteLine("The end of the stream has been reached.");

                    #region  To sort and Fetch Records

                    // Sorting newest first puts the latest voucher date at index 0 and the
                    // earliest at the last index; the next two lines use these as the delete
                    // range.
                    DataRow[] drSales = tmpDataSet.Tables["tmpSales"].Select("", "VoucherDate DESC");

                    #region Deleting Entries from the SALES Table

                    // With no rows, both bounds are null, which AddParameters sends as empty
                    // strings. Bounds are formatted as yyyy-MMM-dd, so an earliest row on the 3rd
                    // of March gives a value ending in -Mar-03.
                    string fromVoucherDate = drSales.Length == 0 ? null : Convert.ToDateTime(drSales[drSales.GetUpperBound(0)][2].ToString()).ToString("yyyy-MMM-dd");
                    string toVoucherDate = drSales.Length == 0 ? null : Convert.ToDateTime(drSales[drSales.GetLowerBound(0)][2].ToString()).ToString("yyyy-MMM-dd");

                    #region Delete from UNLINKEDSALES

                    // This connection and command are opened outside any try, so a failure here
                    // leaves the method with the exception.
                    string SQL = "";
                    OdbcConnection myConnection2 = new OdbcConnection(connectionstring);
                    myConnection2.Open();
                    OdbcCommand Command2 = new OdbcCommand();
                    Command2.Connection = myConnection2;
                    SQL = "Delete From UNLINKEDSALES where VoucherDate>=? and VoucherDate<=? and DistributorId=?";
                    Command2.CommandText = SQL;
                    // The distributor id is recomputed from the file name in the same way as for
                    // the rows, so the delete covers exactly the distributor being loaded.
                    AddParameters(Command2, fromVoucherDate, toVoucherDate, fi1.Name.Substring(2, 2).PadLeft(15, '0'));
                    Command2.CommandTimeout = 0;
                    Command2.ExecuteNonQuery();
                    #endregion Delete from UNLINKEDSALES

                    #region Delete from SALES
                    // same parameters as the previous statement
                    SQL = "Delete From SALES where VoucherDate>=? and VoucherDate<=? and DistributorId=?";
                    // Command2 keeps its three parameters, so SALES is cleared for the same
                    // distributor and date range. Both tables are cleared because a row may have
                    // gone to either one during an earlier load.
                    Command2.CommandText = SQL;
                    Command2.CommandTimeout = 0;
                    Command2.ExecuteNonQuery();
                    myConnection2.Close();
                    #endregion Delete from SALES

                    #endregion Deleting Entries from the SALES Table

                    #region Insert Entries into the SALES Table

                    // Rows are inserted in sorted order, newest voucher first. With no rows,
                    // GetUpperBound returns -1 and the loop is skipped.
                    count = 0;
                    for (int i = 0; i <= drSales.GetUpperBound(0); i++)
                    {
                        string CustomerCode = drSales[i][3].ToString();
                        string ItemCode = drSales[i][4].ToString();

                        // fnCheckAvailability returns the customer's TargetId followed by the
                        // item's TargetId, or an empty string if either link is absent.
                        string LinkedStatus = fnCheckAvailability(connectionstring, "CUSTOMERLINK", fi1.Name.Substring(2, 2).PadLeft(15, '0'), CustomerCode, ItemCode);
                        string CustomerId;
                        string ItemId;
                        string Linked = "";

                        string tmpVoucherDate = null;
                        string tmpChalanDate = drSales[i][8].ToString();
                        tmpVoucherDate = Convert.ToDateTime(drSales[i][2].ToString()).ToString("yyyy/MMM/dd");
                        // A null chalan date comes back from the row as an empty string, which
                        // IsDate rejects. It therefore stays null here and is sent as an empty
                        // string by AddParameters.
                        if (IsDate(tmpChalanDate))
                        {
                            tmpChalanDate = Convert.ToDateTime(drSales[i][8].ToString()).ToString("yyyy/MMM/dd");
                        }
                        else
                        {
                            tmpChalanDate = null;
                        }

                        // An empty status marks the row as unlinked, routing it to UNLINKEDSALES
                        // with the file's own codes.
                        if (LinkedStatus == "")
                        {
                            CustomerId = "";
                            ItemId = "";
                            Linked = "0";
                        }
                        else
                        {
                            // The split assumes each TargetId is exactly 15 characters: a
                            // 30-character status yields the customer id from characters 0-14 and
                            // the item id from 15-29. A shorter status makes Substring throw.
                            CustomerId = LinkedStatus.Substring(0, 15);
                            ItemId = LinkedStatus.Substring(15, 15);
                            Linked = "1";
                        }

                        // Row columns 5 to 9 supply the quantities, chalan number, chalan date
                        // slot and bpc; the 'S' tag selects the sales tables.
                        UpdateTransaction(connectionstring, drSales[i][0].ToString(), drSales[i][1].ToString(), tmpVoucherDate, CustomerId, ItemId, drSales[i][5].ToString(), drSales[i][6].ToString(), drSales[i][7].ToString(), tmpChalanDate, drSales[i][9].ToString(), CustomerCode, ItemCode, Linked, "S");
                        count++;
                    }
                    WriteToLogFile("", "In File Write count:" + count);
                    WriteToLogFile("", "IN File End");
                    #endregion Insert Entries into the Sales Table

                    #endregion To sort and Fetch Records
                }
            }
        }

        /// <summary>
        /// Does for DN files and the PURCHASES and UNLINKEDPURCHASES tables what fillDataSetIN does
        /// for sales, with links looked up in SUPPLIERLINK and ITEMLINK. It differs in three ways:
        /// blank purchase quantities also become '0', a read failure still continues to the delete
        /// step, and date reformatting failures are absorbed so that null is passed instead.
        /// </summary>
        public void fillDataSetDN(string connectionstring, string Selection)
        {
            WriteToLogFile("", "DN File Start");

            #region DNFile Temporary Table Declaration

            DataSet tmpDataSet = new DataSet();
            DataTable dtPurchase = tmpDataSet.Tables.Add("tmpPurchase");

            dtPurchase.Columns.Add("DistributorId", typeof(string));
            dtPurchase.Columns.Add("VoucherNumber", typeof(string));
            dtPurchase.Columns.Add("VoucherDate", typeof(DateTime));
            dtPurchase.Columns.Add("SupplierCode", typeof(string));
            dtPurchase.Columns.Add("ItemCode", typeof(string));
            dtPurchase.Columns.Add("PurchaseQuantity", typeof(string));
            dtPurchase.Columns.Add("FreeQuantity", typeof(string));
            dtPurchase.Columns.Add("BillNumber", typeof(string));
            dtPurchase.Columns.Add("BillDate", typeof(string));
            dtPurchase.Columns.Add("BottlePerCase", typeof(string));
            #endregion DNFile Temporary Table Declaration

            DirectoryInfo di = new DirectoryInfo(myPath);
            DirectoryInfo[] arrdi = di.GetDirectories("Recieve");
            foreach (DirectoryInfo currdi in arrdi)
            {
                if (Selection == "*")
                {
                    Selection = "DN*";
                }
                else
                {
                    // A selection that doesn't start with DN leaves the method without reading any
                    // file.
                    if (Selection.Substring(0, 2) != "DN") break;
                }

                foreach (FileInfo fi1 in currdi.GetFileSystemInfos(Selection))
                {

                    string filepath;
                    filepath = myPath + "\\Recieve\\" + fi1.Name;
                    fileBeingImported = filepath;
                    if (!File.Exists(filepath))
                    {
                        Console.WriteLine("{0} does not exist.", filepath);
                        WriteToLogFile("FILLDATASETDN", fileBeingImported + " Does not exist ");
                        return;
                    }
                    string strFileContent;
                    StreamReader objStreamReader = File.OpenText(filepath);
                    int count = 0;
                    dtPurchase.Clear();
                    try
                    {
                        while ((strFileContent = objStreamReader.ReadLine()) != null)
                        {
                            try
                            {
                                string distributorid = fi1.Name.Substring(2, 2);
                                distributorid = distributorid.PadLeft(15, '0');

                                string id = strFileContent.Substring(0, 9).Trim();
                                string voucherdate = getValidDate(strFileContent.Substring(10, 10).Trim());
                                string suppliercode = strFileContent.Substring(20, 10).Trim();
                                string itemcode = strFileContent.Substring(30, 10).Trim();
                                string purchasequantity = strFileContent.Substring(40, 10).Trim();
                                string freequantity = strFileContent.Substring(50, 10).Trim();
                                string billnumber = strFileContent.Substring(60, 15).Trim();
                                string billdate = null;
                                // Same layout as fillDataSetIN: bill number 60-74, bill date 75-84
                                // used only when it has ten characters, bpc 85-87.
                                if (strFileContent.Substring(75, 10).Trim() != "" && strFileContent.Substring(75, 10).Trim().Length == 10)
                                    billdate = getValidDate(strFileContent.Substring(75, 10).Trim());
                                else
                                    billdate = null;

                                string bpc = strFileContent.Substring(85, 3).Trim();
                                if (freequantity == "")
                                    freequantity = "0";
                                if (purchasequantity == "")
                                    purchasequantity = "0";

                                count++;
                                dtPurchase.Rows.Add(new object[]{distributorid,
                                    id,
                                    voucherdate,
                                    suppliercode,
                                    itemcode,
                                    purchasequantity,
                                    freequantity,
                                    billnumber,
                                    billdate,
                                    bpc});
                            }
                            catch (Exception ex)
                            {
                                WriteToLogFile("FillDataSetDN", ex.Message);
                            }
                        }

                        Console.WriteLine("The end of the stream has been reached.");
                        objStreamReader.Close();
                        WriteToLogFile("", "DN File Read Count:" + count);
                    }
                    catch (Exception e)
                    {
                        // A read failure is logged but not fatal: the rows loaded so far still
                        // drive the delete and insert steps below.
                        Console.WriteLine("An error occurred: '{0}'", e.StackTrace);
                        WriteToLogFile("FILLDATASETDN", "EXCEPTION " + e.Message + " " + e.StackTrace);
                    }

                    #region Deleting Entries from the PURCHASES Table
                    #region Getting DateRange to Delete from Purchase Table

                    // As in fillDataSetIN, newest-first sorting makes the last row the start and
                    // the first row the end of the delete range; both bounds are null for an empty
                    // file.
                    DataRow[] drPurchase = tmpDataSet.Tables["tmpPurchase"].Select("", "VoucherDate DESC");

                    string fromVoucherDate = drPurchase.Length == 0 ? null : Convert.ToDateTime(drPurchase[drPurchase.GetUpperBound(0)][2].ToString()).ToString("yyyy-MMM-dd");
                    string toVoucherDate = drPurchase.Length == 0 ? null : Convert.ToDateTime(drPurchase[drPurchase.GetLowerBound(0)][2].ToString()).ToString("yyyy-MMM-dd");
                    #endregion Getting DateRange to Delete from Purchase Table

                    #region Delete from UNLINKEDPURCHASES
                    string SQL = "";
                    OdbcConnection myConnection2 = new OdbcConnection(connectionstring);
                    myConnection2.Open();
                    SQL = "Delete From UNLINKEDPURCHASES where VoucherDate>=? and VoucherDate<=? and DistributorId=?";
                    OdbcCommand Command2 = new OdbcCommand(SQL, myConnection2);
                    AddParameters(Command2, fromVoucherDate, toVoucherDate, fi1.Name.Substring(2, 2).PadLeft(15, '0'));
                    Command2.CommandTimeout = 0;
                    Command2.ExecuteNonQuery();
                    #endregion Delete from UNLINKEDPURCHASES

                    #region Delete from PURCHASES
                    SQL = "Delete From PURCHASES where VoucherDate>=? and VoucherDate<=? and DistributorId=?";
                    // A new command is built with the same three parameters, clearing PURCHASES
                    // for the same distributor and range before any row is inserted.
                    Command2 = new OdbcCommand(SQL, myConnection2);
                    AddParameters(Command2, fromVoucherDate, toVoucherDate, fi1.Name.Substring(2, 2).PadLeft(15, '0'));
                    Command2.CommandTimeout = 0;
                    Command2.ExecuteNonQuery();
                    myConnection2.Close();
                    #endregion Delete from PURCHASES

                    #endregion Deleting Entries from the PURCHASES Table

                    #region Insert Entries into the PURCHASES Table
                    count = 0;
                    for (int i = 0; i <= drPurchase.GetUpperBound(0); i++)
                    {
                        string SupplierCode = drPurchase[i][3].ToString();
                        string ItemCode = drPurchase[i][4].ToString();

                        // The supplier code takes the customer code's place in the link lookup,
                        // checked against SUPPLIERLINK and then ITEMLINK.
                        string LinkedStatus = fnCheckAvailability(connectionstring, "SUPPLIERLINK", fi1.Name.Substring(2, 2).PadLeft(15, '0'), SupplierCode, ItemCode);
                        string CustomerId;
                        string ItemId;
                        string Linked = "";

                        string tmpVoucherDate = null;
                        string tmpBillDate = null;
                        // An unconvertible voucher date leaves tmpVoucherDate null; only
                        // FormatException is absorbed.
                        try
                        {
                            tmpVoucherDate = Convert.ToDateTime(drPurchase[i][2].ToString()).ToString("yyyy/MMM/dd");
                        }
                        catch (FormatException)
                        {
                        }
                        // A null bill date arrives as an empty string, which Convert.ToDateTime
                        // rejects with a FormatException, so tmpBillDate stays null.
                        try
                        {
                            tmpBillDate = Convert.ToDateTime(drPurchase[i][8].ToString()).ToString("yyyy/MMM/dd");
                        }
                        catch (FormatException)
                        {
                        }
                        if (LinkedStatus == "")
                        {
                            CustomerId = "";
                            ItemId = "";
                            Linked = "0";
                        }
                        else
                        {
                            CustomerId = LinkedStatus.Substring(0, 15);
                            ItemId = LinkedStatus.Substring(15, 15);
                            Linked = "1";
                        }

                        // The supplier code fills the same slot as the customer code does in
                        // fillDataSetIN, and the 'P' tag selects the purchase tables.
                        UpdateTransaction(connectionstring, drPurchase[i][0].ToString(), drPurchase[i][1].ToString(), tmpVoucherDate, CustomerId, ItemId, drPurchase[i][5].ToString(), drPurchase[i][6].ToString(), drPurchase[i][7].ToString(), tmpBillDate, drPurchase[i][9].ToString(), SupplierCode, ItemCode, Linked, "P");
                        count++;
                    }
                    WriteToLogFile("", "DN File Write Count:" + count);
                    WriteToLogFile("", "DN File End");
                    #endregion Insert Entries into the Purchase Table
                }
            }
        }

        /// <summary>
        /// Runs a statement with no parameters through the same path as the parameterised overload.
        /// </summary>
        public void ExecuteSQLStmt(string ConnectionString, string sql)
        {
            ExecuteSQLStmt(ConnectionString, sql, new string[0]);
        }

        /// <summary>
        /// Opens a connection for this one statement, binds the values in order and executes it. An
        /// OdbcException from the execute is printed and logged together with its inner exceptions,
        /// then not rethrown, so callers carry on as if the statement had succeeded. An exception
        /// from Open, or of any other type, reaches the caller.
        /// </summary>
        private void ExecuteSQLStmt(string ConnectionString, string sql, params string[] values)
        {
            OdbcConnection connection = new OdbcConnection();
            connection.ConnectionString = ConnectionString;
            connection.Open();
            OdbcCommand cmd = new OdbcCommand(sql, connection);
            // Zero means no time limit, so the provider never cuts off a long statement.
            cmd.CommandTimeout = 0;
            // Each value fills the next ? mark, so the number of values must equal the number of
            // marks in sql.
            AddParameters(cmd, values);
            try
            {
                cmd.ExecuteNonQuery();
                connection.Close();
            }
            catch (OdbcException odbcEx)
            {
                Console.WriteLine(odbcEx.Message);
                // Logs each inner exception together with the method where the outer one was
                // thrown, then moves one level down; the last level reached is logged in full
                // below.
                while (odbcEx.InnerException != null)
                {
                    WriteToLogFile("EXECUTESQLSTATEMENT", "INNER EXCEPTION " + odbcEx.InnerException.ToString() + odbcEx.TargetSite.ToString());
                    odbcEx = (OdbcException)odbcEx.InnerException;
                }
                WriteToLogFile("EXECUTESQLSTATEMENT", "EXCEPTION " + odbcEx.Message + " " + odbcEx.StackTrace);
                connection.Close();
            }

        }

        private void AddParameters(OdbcCommand command, params string[] values)
        {
            foreach (string value in values)
            {
                command.Parameters.AddWithValue("@p" + command.Parameters.Count, value ?? "");
            }
        }

        /// <summary>
        /// Looks up the distributor's link for the customer or supplier code in LinkTable and for
        /// the item code in ITEMLINK, using one connection, and returns the two TargetId values
        /// joined together. Only the first matching row of each lookup is used. If either lookup
        /// finds no row, the result is empty, so a row counts as linked only when both sides are
        /// linked.
        /// </summary>
        public string fnCheckAvailability(string connectionString, string LinkTable, string DistId, string CustCode, string ItCode)
        {
            string result = "";
            bool nullcheck = false;
            // The table name is placed in the SQL text because a ? mark can only stand for a
            // value; the callers shown pass CUSTOMERLINK or SUPPLIERLINK.
            string CusSQL = "select * from " + LinkTable + " where DistributorId = ? and Code = ?";

            OdbcDataReader tmpReader;
            OdbcConnection tmpConnection = new OdbcConnection();
            tmpConnection.ConnectionString = connectionString;
            tmpConnection.Open();
            OdbcCommand tmpCommand = new OdbcCommand(CusSQL, tmpConnection);
            tmpCommand.CommandTimeout = 0;
            AddParameters(tmpCommand, DistId, CustCode);
            tmpReader = tmpCommand.ExecuteReader();
            if (tmpReader.Read() == false)
            {
                nullcheck = true;
            }
            else
            {
                result = tmpReader["TargetId"].ToString();
            }
            // The reader is closed before the second command runs on the same connection.
            tmpReader.Close();
            tmpCommand.Dispose();

            string ItSQL = "select * from ITEMLINK where DistributorId = ? and Code = ?";
            tmpCommand = new OdbcCommand(ItSQL, tmpConnection);
            tmpCommand.CommandTimeout = 0;
            AddParameters(tmpCommand, DistId, ItCode);
            tmpReader = tmpCommand.ExecuteReader();
            if (tmpReader.Read() == false)
            {
                nullcheck = true;
            }
            else
            {
                // The item id is appended after the customer id, giving the string that the fill
                // methods split at character 15.
                result = result + tmpReader["TargetId"].ToString();
            }
            tmpReader.Close();
            tmpConnection.Close();

            // If one side is missing, the result is cleared even when the other side was found.
            if (nullcheck == true)
            {
                result = "";
            }

            return result;
        }

        /// <summary>
        /// Inserts one transaction row, choosing the table from Linked and tblTag. Linked rows go
        /// to sales or Purchases with 11 values, including the target customer and item ids.
        /// Unlinked rows go to unlinkedsales or UNLINKEDPURCHASES with 10 values carrying the
        /// source codes and BPC. Any tblTag other than 'S' selects the purchase tables.
        /// </summary>
        public void UpdateTransaction(string ConnectString, string DistId, string VchNo, string VchDt, string CustId, string ItemId, string SlQty, string FrQty, string ChlnNo, string ChlnDt, string BPC, string SCCode, string ItemCode, string Linked, string tblTag)
        {
            string addSQL;
            string[] values;
            if (Linked == "1")
            {
                addSQL = "insert into ";

                if (tblTag == "S")
                {
                    addSQL = addSQL + "sales ";
                }
                else
                {
                    addSQL = addSQL + "Purchases ";
                }
                addSQL = addSQL + "values (?, ?, ?, ?, ?, ?, ?, ?, ?,?,?)";
                // Linked order: distributor, voucher number and date, target customer and item
                // ids, quantities, chalan number and date, then the source customer or supplier
                // code and item code; BPC is not sent.
                values = new string[] { DistId, VchNo, VchDt, CustId, ItemId, SlQty, FrQty, ChlnNo, ChlnDt, SCCode, ItemCode };
            }
            else
            {
                addSQL = "Insert Into ";
                if (tblTag == "S")
                {
                    addSQL = addSQL + " unlinkedsales ";
                }
                else
                {
                    addSQL = addSQL + " UNLINKEDPURCHASES ";
                }
                addSQL = addSQL + " Values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?)";
                // The unlinked order matches the unlinked import methods: the source codes take
                // the place of the target ids, and BPC comes last.
                values = new string[] { DistId, VchNo, VchDt, SCCode, ItemCode, SlQty, FrQty, ChlnNo, ChlnDt, BPC };

            }
            ExecuteSQLStmt(ConnectString, addSQL, values);
        }

        /// <summary>
        /// Reports whether DateTime.Parse accepts the text under the current culture; an empty
        /// string fails and the parse message is written to the console. A null argument throws
        /// ArgumentNullException, which is not caught here.
        /// </summary>
        public bool IsDate(string inValue)
        {
            try
            {
                //--- If DateTime.Parse can convert the string into
                //    a date then return true. Otherwise,
                //    false...
                DateTime dt = DateTime.Parse(inValue);

                return (true);
            }
            catch (FormatException e)
            {
                //--- ...exception returns false.
                System.Console.Write(e.Message);
                return (false);
            }
        }

        #region Private Function
        /// <summary>
        /// Rearranges a ten-character day-month-year field into year/Mon/day text: characters 0-1
        /// are the day, 3-4 the month and 6-9 the year, and the separators at 2 and 5 are ignored.
        /// For '05.11.yyyy', the day is '05', the month '11' maps to 'Nov', and the result is
        /// 'yyyy/Nov/05'. Input shorter than ten characters throws ArgumentOutOfRangeException.
        /// </summary>
        private string getValidDate(String gDate)
        {
            string _day = gDate.Substring(0, 2).Trim();
            string _month = gDate.Substring(3, 2).Trim();
            string _year = gDate.Substring(6, 4).Trim();

            string _Month = "";
            // Month text outside 01 to 12, including a single digit without a leading zero, leaves
            // the month name empty and gives text with an empty middle part, such as 'yyyy//05'.
            switch (_month)
            {
                case "01":
                    _Month = "Jan";
                    break;

                case "02":
                    _Month = "Feb";
                    break;

                case "03":
                    _Month = "Mar";
                    break;

                case "04":
                    _Month = "Apr";
                    break;

                case "05":
                    _Month = "May";
                    break;

                case "06":
                    _Month = "Jun";
                    break;

                case "07":
                    _Month = "Jul";
                    break;

                case "08":
                    _Month = "Aug";
                    break;

                case "09":
                    _Month = "Sep";
                    break;

                case "10":
                    _Month = "Oct";
                    break;

                case "11":
                    _Month = "Nov";
                    break;

                case "12":
                    _Month = "Dec";
                    break;

            }

            // The day is kept exactly as given, so a leading zero stays.
            return _year + "/" + _Month + "/" + _day;
        }

        /// <summary>
        /// Replaces every occurrence of strToCheck in str. The IndexOf test only skips the Replace
        /// call when there is nothing to replace, so the result is the same either way. A null str
        /// throws.
        /// </summary>
        private string checkAndReplaceCharactersInString(string str, string strToCheck, string strToReplace)
        {
            if (str.IndexOf(strToCheck, 0, str.Length) != -1)
                str = str.Replace(strToCheck, strToReplace);
            return str;
        }
        #endregion Private Function
    }
}
