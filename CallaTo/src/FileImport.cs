/*
 * Moves distributor transaction and master files from configured folders into SQL Server tables
 * over ODBC, with several generations of import routines side by side. The constructor loads
 * folder paths and flags from the SETTINGS table. Each import method then lists matching files and
 * takes the distributor id and file type from the file name. It clears or records the affected
 * date period, sends rows either line by line through stored procedures or as whole tables through
 * SqlBulkCopy, then copies the file to a backup folder and deletes it. Text files are parsed
 * either by the Jet/ACE text driver, which needs a schema.ini written into the same folder first,
 * or by splitting quoted CSV lines into a table whose columns come from the shared dtColumns
 * layout. Several fields (dtColumns, dt_cur, dt_insert, minDate, maxDate, distDateFormat,
 * delimiter) are written by one method and read by another, so helpers must run in the order the
 * import methods call them.
 */
using System;
using System.Globalization;
using System.IO;
using System.Data;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Configuration;
using System.Security.Cryptography;
using System.Data.OleDb;
using System.Text;

namespace CallaTo
{
    /// <summary>
    /// Holds per-instance settings read once in the constructor plus working tables shared between
    /// import steps; a missing SETTINGS row simply leaves the field defaults declared below, so an
    /// instance built before the settings exist runs with empty paths and false flags.
    /// </summary>
    public class FileImport
    {
        /// <summary>
        /// Previous import of the same file name, read back from the backup folder by ImportINFile
        /// so it can be compared with the newly received file.
        /// </summary>
        DataTable dt_prev = null;
        /// <summary>
        /// In ImportINFile this holds rows of the new file that are absent from the previous one;
        /// ConvertDataTableToStringAndInsertEntry reuses the same field for the parsed file it
        /// hashes and disposes it at the end.
        /// </summary>
        DataTable dt_insert = null;
        /// <summary>
        /// Rows present in the previous file but missing from the new one; ImportINFile bulk-copies
        /// them into the matching _DEL table.
        /// </summary>
        DataTable dt_delete = null;

        //local file path inside the project 
        string myPath = "";
        /// <summary>
        /// Derived from IMPORTPATH as &lt;path&gt;\Log, both here in the constructor and again in
        /// ConvertDataTableToStringAndInsertEntry.
        /// </summary>
        string logFilePath = "";
        /// <summary>
        /// Folder scanned by ImportADFile, ImportADFile_New, ImportADFile_New_OldImport and
        /// ImportADFile_NewBulkInsert; the constructor strips one trailing double-quote character
        /// from the stored setting before using it.
        /// </summary>
        string InspectedPath = "";
        /// <summary>
        /// Archive folder for processed files in the newer import methods; when the
        /// OLDBackUpTxtPath row is missing it falls back to IMPORTPATH\BACKUPTXTPATH.
        /// </summary>
        string OldBackupTxtPath = "";
        /// <summary>
        /// Folder scanned for template files by ImportFile_TemplateInsert.
        /// </summary>
        string TemplateImportPath = "";
        /// <summary>
        /// Folder where ImportFile_TemplateInsert moves each processed template file, renamed with
        /// a timestamp suffix.
        /// </summary>
        string WholeFileBackupPath = "";
        /// <summary>
        /// Folder scanned by CreateDataTableAndValidateDiffCutOffDate.
        /// </summary>
        string PeriodRejectedDiffPath = "";
        /// <summary>
        /// Set to the full path of the file currently being read at the start of each file in
        /// ImpADFile, ImportADFile and ImportINFile.
        /// </summary>
        string fileBeingImported = "";
        /// <summary>
        /// Backup folder from BACKUPTXTPATH. ImportINFile joins file names to it directly, so for
        /// that method the setting must end with a separator; ImportADFile and
        /// ImportADFile_New_OldImport insert a backslash themselves.
        /// </summary>
        String backupFilePath = "";

        /// <summary>
        /// COMPANYALIAS value; the newer import methods only pick up files named
        /// &lt;alias&gt;_&lt;code&gt;_&lt;type&gt;.&lt;ext&gt; and rebuild archive names from it.
        /// </summary>
        String ImportCompanyName = "";

        /// <summary>
        /// Parsed from the DebugImport setting with bool.Parse, so the stored text must read True
        /// or False in any letter case.
        /// </summary>
        bool FlagDebugImport = false;

        //Check if Template Importing OR normal import.
        bool IsTemplateImporting = false;

        //Is template Folder Path From Front End
        public static string strFolderPath = "";

        //Automatic Creation Of Customers and Products in Master 
        bool boolCREATE_AD_PR = false;

        //check for the server date format
        public string strServerdateFormat = "";

        //check for the distributor date format
        public string strDistDateFormat = "";
        /// <summary>
        /// Overwritten with a double-quote character by ReadCSVToTableImporting and
        /// ReadCSVToTableTemplateImporting, which split fields on quote-comma-quote;
        /// ConvertDataTableToStringAndInsertEntry uses its own local separator instead of this
        /// field.
        /// </summary>
        public string delimiter = "";
        /// <summary>
        /// Common text format for dates sent to the database; with an English culture 5 March 2023
        /// is written 05/Mar/2023, and the slash and month name follow the culture passed to
        /// ToString.
        /// </summary>
        const string strCommonDateFormat = "dd/MMM/yyyy";

        /// <summary>
        /// Column layout for the hand-parsed CSV readers: one of the iniFileCreation*CSVImport
        /// methods or the template variant must fill it before ReadCSVToTableImporting or
        /// ReadCSVToTableTemplateImporting builds a table from it, and SqlBulkCopy later maps those
        /// columns to the destination by position.
        /// </summary>
        DataTable dtColumns = new DataTable();

        /// <summary>
        /// Shared logger used by the methods that log through the instance rather than a local
        /// FileAddToDB.
        /// </summary>
        FileAddToDB importLog = new FileAddToDB();

        /// <summary>
        /// Table from the most recent read in ImportINFile, ImportADFile_NewBulkInsert,
        /// CreateDataTableAndValidateDiffCutOffDate or ImportFile_TemplateInsert.
        /// </summary>
        DataTable dt_cur = new DataTable();
        /// <summary>
        /// Earliest voucher date found by ReadCSVToTableImporting for transaction files;
        /// ImportADFile_NewBulkInsert writes it to DistributorDeletePeriod. If a file has no
        /// parsable dated line, the value left by the previous file, or the construction time,
        /// remains.
        /// </summary>
        DateTime minDate = DateTime.Now;
        /// <summary>
        /// Latest voucher date, set and consumed together with minDate.
        /// </summary>
        DateTime maxDate = DateTime.Now;

        /// <summary>
        /// Distributor date format from DistributorFileTypeSettings, loaded by
        /// ConvertDataTableToStringAndInsertEntry before it calls the CSV or Unicode readers that
        /// embed it in their Jet FORMAT expressions.
        /// </summary>
        string distDateFormat = "";
        /// <summary>
        /// Folder scanned by ImportADFile_NewRejected unless the static strFolderPath overrides it.
        /// </summary>
        string strRejectedOldImportPath = string.Empty;

        //Check whether custom file or not.
        bool IsDiffImport = false;

        /// <summary>
        /// Loads every setting with its own scalar query on one connection. The flag settings go
        /// through bool.Parse, so a value such as 1 throws FormatException; only OdbcException is
        /// caught here, so such a failure escapes the constructor, while the finally block still
        /// closes the connection.
        /// </summary>
        public FileImport()
        {
            // ConfigurationSettings.AppSettings is read directly, so the ConnectionString key must
            // exist in the application configuration.
            OdbcConnection CN = new OdbcConnection(ConfigurationSettings.AppSettings["ConnectionString"]);

            try
            {
                CN.Open();

                // Each setting is a SETTINGS row keyed by ID with its value in NAME; ExecuteScalar
                // returns null when no row exists and DBNull when NAME is NULL, and both leave the
                // field default.
                OdbcCommand odbcCommand = new OdbcCommand("select name from settings where id='IMPORTPATH'", CN);

                object scoreObj = odbcCommand.ExecuteScalar();

                if (scoreObj != null && scoreObj != DBNull.Value)
                {
                    this.myPath = scoreObj.ToString();
                    // The log folder is derived only when IMPORTPATH is present.
                    this.logFilePath = this.myPath + "\\Log";
                }


                //Assign Backup path
                OdbcCommand odbcCommand1 = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'BACKUPTXTPATH'", CN);
                object odbcBackUpScore = odbcCommand1.ExecuteScalar();

                if (odbcBackUpScore != null && odbcBackUpScore != DBNull.Value)
                {
                    this.backupFilePath = odbcBackUpScore.ToString();
                }

                //Get Company Name
                OdbcCommand odbcCommand2 = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'COMPANYALIAS'", CN);
                object odbcCmpnyAliasScore = odbcCommand2.ExecuteScalar();

                if (odbcCmpnyAliasScore != null && odbcCmpnyAliasScore != DBNull.Value)
                {
                    this.ImportCompanyName = odbcCmpnyAliasScore.ToString();
                }


                //Check Create_AD_PR
                odbcCommand2 = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'CREATE_AD_PR'", CN);
                odbcCmpnyAliasScore = odbcCommand2.ExecuteScalar();

                if (odbcCmpnyAliasScore != null && odbcCmpnyAliasScore != DBNull.Value)
                {
                    // Turns on creation of the unknown customer and item before linking in
                    // getDistributorLink.
                    this.boolCREATE_AD_PR = bool.Parse(odbcCmpnyAliasScore.ToString());
                }

                ///Inspectedpath
                odbcCommand2 = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'InspectedFilePath'", CN);
                odbcCmpnyAliasScore = odbcCommand2.ExecuteScalar();

                if (odbcCmpnyAliasScore != null && odbcCmpnyAliasScore != DBNull.Value)
                {
                    InspectedPath = odbcCmpnyAliasScore.ToString();

                    // A stored path may end with a stray double quote, which is dropped; an empty
                    // stored string makes Substring(Length - 1) throw ArgumentOutOfRangeException,
                    // which the OdbcException handler below does not catch.
                    if (InspectedPath.Substring(InspectedPath.Length - 1, 1) == "\"")
                        InspectedPath = InspectedPath.Substring(0, InspectedPath.Length - 1);
                }


                ///Diff cutoff Check folder
                odbcCommand2 = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'PeriodRejectedDiffPath'", CN);
                odbcCmpnyAliasScore = odbcCommand2.ExecuteScalar();

                if (odbcCmpnyAliasScore != null && odbcCmpnyAliasScore != DBNull.Value)
                {
                    PeriodRejectedDiffPath = odbcCmpnyAliasScore.ToString();

                    if (PeriodRejectedDiffPath.Substring(PeriodRejectedDiffPath.Length - 1, 1) == "\"")
                        PeriodRejectedDiffPath = PeriodRejectedDiffPath.Substring(0, PeriodRejectedDiffPath.Length - 1);
                }

                //TemplateImportPath

                odbcCommand2 = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'TemplateImportPath'", CN);
                odbcCmpnyAliasScore = odbcCommand2.ExecuteScalar();

                if (odbcCmpnyAliasScore != null && odbcCmpnyAliasScore != DBNull.Value)
                {
                    TemplateImportPath = odbcCmpnyAliasScore.ToString();

                    if (TemplateImportPath.Substring(TemplateImportPath.Length - 1, 1) == "\"")
                        TemplateImportPath = TemplateImportPath.Substring(0, TemplateImportPath.Length - 1);
                }

                //WholeFileBackupPath

                odbcCommand2 = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'WholeFileBackupPath'", CN);
                odbcCmpnyAliasScore = odbcCommand2.ExecuteScalar();

                if (odbcCmpnyAliasScore != null && odbcCmpnyAliasScore != DBNull.Value)
                {
                    WholeFileBackupPath = odbcCmpnyAliasScore.ToString();

                    if (WholeFileBackupPath.Substring(WholeFileBackupPath.Length - 1, 1) == "\"")
                        WholeFileBackupPath = WholeFileBackupPath.Substring(0, WholeFileBackupPath.Length - 1);
                }

                //IsTemplateImporting

                odbcCommand2 = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'IsTemplateImporting'", CN);
                odbcCmpnyAliasScore = odbcCommand2.ExecuteScalar();

                if (odbcCmpnyAliasScore != null && odbcCmpnyAliasScore != DBNull.Value)
                {
                    IsTemplateImporting = bool.Parse(odbcCmpnyAliasScore.ToString());
                }
                //Backup file check folder
                odbcCommand2 = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'OLDBackUpTxtPath'", CN);
                odbcCmpnyAliasScore = odbcCommand2.ExecuteScalar();

                if (odbcCmpnyAliasScore != null && odbcCmpnyAliasScore != DBNull.Value)
                {
                    OldBackupTxtPath = odbcCmpnyAliasScore.ToString();

                    if (OldBackupTxtPath.Substring(OldBackupTxtPath.Length - 1, 1) == "\"")
                        OldBackupTxtPath = OldBackupTxtPath.Substring(0, OldBackupTxtPath.Length - 1);
                }
                else
                {
                    // With IMPORTPATH C:\Imp the default becomes C:\Imp\BACKUPTXTPATH; if
                    // IMPORTPATH is also missing, myPath is empty and the result is the relative
                    // \BACKUPTXTPATH.
                    OldBackupTxtPath = myPath + "\\BACKUPTXTPATH";
                }


                //Check for Debug Import
                odbcCommand2 = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'DebugImport'", CN);
                odbcCmpnyAliasScore = odbcCommand2.ExecuteScalar();

                if (odbcCmpnyAliasScore != null && odbcCmpnyAliasScore != DBNull.Value)
                {
                    FlagDebugImport = bool.Parse(odbcCmpnyAliasScore.ToString());
                }
                //Rejected old import path
                odbcCommand2 = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'RejectedOldImportPath'", CN);
                odbcCmpnyAliasScore = odbcCommand2.ExecuteScalar();

                if (odbcCmpnyAliasScore != null && odbcCmpnyAliasScore != DBNull.Value)
                {
                    strRejectedOldImportPath = odbcCmpnyAliasScore.ToString();

                    if (strRejectedOldImportPath.Substring(strRejectedOldImportPath.Length - 1, 1) == "\"")
                        strRejectedOldImportPath = strRejectedOldImportPath.Substring(0, strRejectedOldImportPath.Length - 1);
                }

                //Getting value for IsDiff
                odbcCommand2 = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'IsDifferentialImport'", CN);
                odbcCmpnyAliasScore = odbcCommand2.ExecuteScalar();

                if (odbcCmpnyAliasScore != null && odbcCmpnyAliasScore != DBNull.Value)
                {
                    // Decides whether ImportADFile_NewBulkInsert skips the file hash entry for
                    // sales files.
                    IsDiffImport = bool.Parse(odbcCmpnyAliasScore.ToString());
                }
            }
            catch (OdbcException odbcEx)
            {
            }
            finally
            {
                // Closes only when opening succeeded, so a failed Open does not raise a second
                // error from this block.
                if (CN.State == ConnectionState.Open)
                    CN.Close();
            }
        }

        /// <summary>
        /// Lists products whose name in temppr differs from the name in distributorsitemmaster for
        /// the same distributor and code. Fill opens and closes the connection itself, and
        /// CommandTimeout 0 lets the query run without a time limit.
        /// </summary>
        public DataTable DisplayItem(string connectionString)
        {
            string SQL = "select temppr.distributorid,temppr.code,temppr.name as productname,distributorsitemmaster.name as mastername from distributorsitemmaster,temppr where temppr.distributorid=distributorsitemmaster.distributorid and temppr.code=distributorsitemmaster.code and temppr.name!=distributorsitemmaster.name";

            DataSet dataSet = new DataSet();
            OdbcConnection myConnection = new OdbcConnection();
            myConnection.ConnectionString = connectionString;
            OdbcDataAdapter salesOrderAdapter = new OdbcDataAdapter(SQL, myConnection);
            salesOrderAdapter.SelectCommand.CommandTimeout = 0; ;
            salesOrderAdapter.Fill(dataSet, "DistributorsItemMaster");

            // Returns the table under the name given to Fill.
            return (dataSet.Tables["DistributorsItemMaster"]);
        }

        /// <summary>
        /// Updates one distributor item through prUpdateDistributorsItem and, when distributor,
        /// code and name are all non-empty, records the change in distributorsitemmasterupdate.
        /// ODBC binds ? placeholders by position, so the order of the AddWithValue calls matters,
        /// not the parameter names.
        /// </summary>
        public void Update(string connectionString, string distributorid, string code, string newname, string name, string user)
        {
            string SQL = "prUpdateDistributorsItem ?,?,?";
            OdbcConnection myConnection = new OdbcConnection();
            myConnection.ConnectionString = connectionString;
            myConnection.Open();

            OdbcCommand myCommand = new OdbcCommand();

            myCommand.Connection = myConnection;
            myCommand.CommandText = SQL;
            myCommand.Parameters.AddWithValue("@distributorid", distributorid);
            myCommand.Parameters.AddWithValue("@code", code);
            myCommand.Parameters.AddWithValue("@name", name);
            myCommand.CommandTimeout = 0;
            myCommand.ExecuteNonQuery();

            // The audit row is skipped for empty keys, but the procedure call above has already
            // run for them.
            if (distributorid != "" && code != "" && name != "")
            {
                // The six values are positional: distributor, code, old name, new name, date,
                // user; the table's column order must match this sequence.
                SQL = "insert into distributorsitemmasterupdate values(?,?,?,?,?,?)";
                myCommand.Connection = myConnection;
                myCommand.CommandText = SQL;
                myCommand.Parameters.Clear();
                myCommand.Parameters.AddWithValue("@distributorid", distributorid);
                myCommand.Parameters.AddWithValue("@code", code);
                myCommand.Parameters.AddWithValue("@name", name);
                myCommand.Parameters.AddWithValue("@newname", newname);
                // The date is sent as text such as 05-Mar-2023, with the month name taken from the
                // current culture.
                myCommand.Parameters.AddWithValue("@date", DateTime.Now.ToString("dd-MMM-yyyy"));
                myCommand.Parameters.AddWithValue("@user", user);
                myCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Posts previously imported rows for the family named by the first two characters of
        /// Selection: IN for sales, DN for purchases, OT for other transactions. When the
        /// MAINTAINBATCH setting is true, the matching batch procedure runs afterwards with the
        /// user. Any other prefix does nothing beyond reading that setting.
        /// </summary>
        public void LinkCustomer(string connectionstring, string Selection, string user)
        {
            FileAddToDB FAD = new FileAddToDB();
            bool MaintainBatch = false;
            OdbcConnection CN = new OdbcConnection();
            OdbcCommand CMD = new OdbcCommand();

            try
            {
                CN.ConnectionString = connectionstring;
                CN.Open();

                CMD.Connection = CN;

                OdbcCommand odbcCommand = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'MAINTAINBATCH'", CN);
                object retValue = odbcCommand.ExecuteScalar();

                if ((retValue != null) && (retValue != System.DBNull.Value))
                {
                    // bool.Parse requires True or False text; anything else jumps to the catch
                    // block below.
                    MaintainBatch = bool.Parse(retValue.ToString());
                }

                if (Selection.StartsWith("IN"))
                {
                    // The 'false' argument is passed as a literal to each posting procedure.
                    CMD.CommandText = "exec prPostLinkedSales 'false'";
                    CMD.CommandTimeout = 0;
                    CMD.ExecuteNonQuery();
                    if (MaintainBatch)
                    {
                        CMD.CommandText = "exec prUpdateBatchSales ?";
                        CMD.Parameters.AddWithValue("@user", user);
                        CMD.CommandTimeout = 0;
                        CMD.ExecuteNonQuery();
                    }
                    FAD.WriteToLogFile("prPostLinkedSales 'false' : ", " Success");
                }
                else if (Selection.StartsWith("DN"))
                {
                    // Before posting purchases, every supplier code in vw_LinkedPurchases without
                    // a supplier id gets a supplierlink row with an empty name and a fixed target
                    // id.
                    CMD.CommandText = "insert into supplierlink (code,distributorid,name,targetid) select distinct suppliercode,distributorid,'' as name, '000000000000001' as targetid from vw_LinkedPurchases where supplierid is null";
                    CMD.CommandTimeout = 0;
                    CMD.ExecuteNonQuery();
                    FAD.WriteToLogFile("Supplierlink Query : ", " Success");
                    CMD.CommandText = "exec prPostLinkedPurchases 'false'";
                    CMD.CommandTimeout = 0;
                    CMD.ExecuteNonQuery();
                    if (MaintainBatch)
                    {
                        CMD.CommandText = "exec prUpdateBatchPurchases ?";
                        CMD.Parameters.AddWithValue("@user", user);
                        CMD.CommandTimeout = 0;
                        CMD.ExecuteNonQuery();
                    }
                    FAD.WriteToLogFile("prPostLinkedPurchases 'false' : ", " Success");
                }
                else if (Selection.StartsWith("OT"))
                {
                    CMD.CommandText = "exec prPostLinkedOtherTransaction 'false'";
                    CMD.CommandTimeout = 0;
                    CMD.ExecuteNonQuery();
                    if (MaintainBatch)
                    {
                        CMD.CommandText = "exec prUpdateBatchOtherTransaction ?";
                        CMD.Parameters.AddWithValue("@user", user);
                        CMD.CommandTimeout = 0;
                        CMD.ExecuteNonQuery();
                    }
                    FAD.WriteToLogFile("prPostLinkedOtherTransaction 'false': ", " Success");
                }
            }
            catch (Exception ex)
            {
                // Failure is signalled by writing '0' to IMPORTERROR on the same connection, so
                // this only succeeds when the connection was opened before the error.
                OdbcCommand odbcCommand = new OdbcCommand("UPDATE SETTINGS SET NAME='0' where id='IMPORTERROR'", CN);
                odbcCommand.ExecuteNonQuery();
                FAD.WriteToLogFile("LinkCustomer : ", " Error " + ex.Message);
            }
            finally
            {
                CN.Close();
            }
        }

        //Function used to check string for any character and replace it.
        private string checkAndReplaceCharactersInString(String str, string strToCheck, string strToReplace)
        {
            // Returns str with every occurrence of strToCheck replaced; the IndexOf test only
            // skips the Replace call when nothing matches. A null str throws
            // NullReferenceException.
            if (!(str.IndexOf(strToCheck, 0, str.Length) == -1))
            {
                str = str.Replace(strToCheck, strToReplace);
            }
            return str;
        }

        /// <summary>
        /// Upserts customer master rows from fixed-width AD files under IMPORTPATH\Receive, with
        /// one connection per line. Selection * means all AD files, and a pattern not starting with
        /// AD returns at once. Any exception, including a line shorter than 80 characters or a
        /// Selection shorter than two characters, ends the whole run and is only written to the
        /// console.
        /// </summary>
        public void ImpADFile(string connectionstring, string Selection)
        {
            string CompanyCodeName = "";
            OdbcConnection objConn = new OdbcConnection();

            try
            {
                DirectoryInfo mainDir = new DirectoryInfo(myPath);
                // GetDirectories with an exact name returns at most the single Receive folder.
                DirectoryInfo[] subDir = mainDir.GetDirectories("Receive");

                foreach (DirectoryInfo DirectoryName in subDir)
                {
                    CompanyCodeName = DirectoryName.ToString();
                    if (Selection == "*")
                    {
                        Selection = "AD*";
                    }
                    else if (Selection.Substring(0, 2) != "AD")
                    {
                        return;
                    }

                    // For a Selection such as AD12*.txt, each matching file in Receive is read
                    // line by line.
                    foreach (FileInfo finfo in DirectoryName.GetFileSystemInfos(Selection))
                    {
                        string fileName = myPath + "\\Receive\\" + finfo.Name.ToString();
                        fileBeingImported = fileName;
                        if (!File.Exists(fileName))
                        {
                            Console.WriteLine("{0} does not exist.", fileName);
                            // A vanished file ends the whole method, not just this file.
                            return;
                        }
                        string textLine;

                        StreamReader sr = File.OpenText(fileName);
                        while ((textLine = sr.ReadLine()) != null)
                        {
                            // The distributor id comes from characters 3 and 4 of the file name,
                            // left-padded with zeros to 15: AD12.txt gives 000000000000012.
                            string DistributorId = finfo.Name.ToString().Substring(2, 2);
                            DistributorId = DistributorId.PadLeft(15, '0');
                            // Single quotes become backticks across the whole line before any
                            // field is cut.
                            textLine = checkAndReplaceCharactersInString(textLine, "'", "`");
                            // Fixed layout: code in columns 0-8, name in 10-44 plus a continuation
                            // in 45-59 joined without a space, licence type in 60-69 and licence
                            // number in 70-79.
                            string Code = textLine.Substring(0, 9).Trim();
                            string Name = textLine.Substring(10, 35).Trim();
                            Name = checkAndReplaceCharactersInString(Name, "'", "`");
                            string Name1 = textLine.Substring(45, 15).Trim();
                            Name1 = checkAndReplaceCharactersInString(Name1, "'", "`");
                            Name = Name + Name1;
                            string LicenceType = textLine.Substring(60, 10).Trim();
                            string LicenceNo = textLine.Substring(70, 10).Trim();
                            string strQuery = "";

                            // A new connection is opened and closed for every line.
                            objConn = new OdbcConnection(connectionstring);
                            objConn.Open();
                            OdbcCommand objCommand = new OdbcCommand();
                            objCommand.Connection = objConn;
                            objCommand.CommandTimeout = 0;
                            strQuery += "Update ";
                            strQuery += " DISTRIBUTORSCUSTOMERMASTER set ";
                            strQuery += "Name=?,LicenceType=?,LicenceNumber=? where DistributorId=? and Code=?";

                            objCommand.CommandText = strQuery;
                            objCommand.Parameters.AddWithValue("@name", Name);
                            objCommand.Parameters.AddWithValue("@licencetype", LicenceType);
                            objCommand.Parameters.AddWithValue("@licenceno", LicenceNo);
                            objCommand.Parameters.AddWithValue("@distributorid", DistributorId);
                            objCommand.Parameters.AddWithValue("@code", Code);
                            int inUdaptedrows = objCommand.ExecuteNonQuery();
                            // No updated row means the customer is new, so the same values are
                            // inserted positionally as distributor, code, name, licence type and
                            // licence number.
                            if (inUdaptedrows == 0)
                            {
                                strQuery = "INSERT INTO";
                                strQuery += " DISTRIBUTORSCUSTOMERMASTER VALUES ";
                                strQuery += "(?,?,?,?,?)";
                                objCommand.CommandText = strQuery;
                                objCommand.Parameters.Clear();
                                objCommand.Parameters.AddWithValue("@distributorid2", DistributorId);
                                objCommand.Parameters.AddWithValue("@code2", Code);
                                objCommand.Parameters.AddWithValue("@name2", Name);
                                objCommand.Parameters.AddWithValue("@licencetype2", LicenceType);
                                objCommand.Parameters.AddWithValue("@licenceno2", LicenceNo);
                                objCommand.ExecuteNonQuery();
                            }
                            objConn.Close();
                        }
                        sr.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("The process failed: {0}", ex.ToString());
            }
            finally
            {
                objConn.Close();
            }
        }

        /// <summary>
        /// Older import: for each file in InspectedPath matching Selection, transaction files (IN,
        /// DN, OT) are scanned once for their voucher date range, prDeleteSales removes that range
        /// for the distributor and type, and a second pass sends each line to the procedure for the
        /// type. The file's creation date then goes to DISTRIBUTORMASTER.TRANSFERCODE before the
        /// file is copied to the backup folder and deleted. Errors are returned as rows with
        /// FileName and Error columns.
        /// </summary>
        public DataTable ImportADFile(string connectionstring, string Selection, string user)
        {
            OdbcConnection objConn = new OdbcConnection();
            objConn.ConnectionString = connectionstring;
            // The connection is opened before the try, so an open failure propagates to the
            // caller.
            objConn.Open();
            OdbcCommand objCommand = new OdbcCommand();
            objCommand.Connection = objConn;
            FileAddToDB FAD = new FileAddToDB();
            DataTable dtErrors = new DataTable();

            dtErrors.Columns.Add("FileName");
            dtErrors.Columns.Add("Error");


            string CompanyCodeName = "";

            try
            {
                DirectoryInfo mainDir = new DirectoryInfo(InspectedPath);
                // Selection is a file pattern such as IN*.txt; its first two characters also pick
                // the file type.
                foreach (FileInfo finfo in mainDir.GetFileSystemInfos(Selection))
                {
                    string fileName = InspectedPath + "\\" + finfo.Name.ToString();
                    CompanyCodeName = finfo.Name.ToString();
                    fileBeingImported = fileName;
                    if (!File.Exists(fileName))
                    {
                        // Returns early with the errors collected so far; later files are not
                        // processed.
                        return dtErrors;
                    }
                    string textLine;

                    StreamReader sr = File.OpenText(fileName);

                    // These locals shadow the minDate and maxDate fields.
                    DateTime minDate = System.DateTime.Now;
                    DateTime maxDate = System.DateTime.Now;
                    string CurrDate = "";

                    try
                    {
                        if (Selection.StartsWith("IN") || Selection.StartsWith("DN") || Selection.StartsWith("OT"))
                        {
                            while ((textLine = sr.ReadLine()) != null)
                            {
                                try
                                {
                                    //Handling for blank or empty textline
                                    if (textLine != "")
                                    {
                                        // Only lines longer than 80 characters count toward the
                                        // date range; the voucher date is the 10 characters
                                        // starting at index 10.
                                        if (textLine.Length > 80)
                                        {
                                            string strDate = textLine.Substring(10, 10);
                                            // Positional parse of dd?mm?yyyy: 25/03/2023 gives
                                            // year 2023 from characters 6-9, month 03 from 3-4 and
                                            // day 25 from 0-1; the separator characters are
                                            // ignored.
                                            DateTime dtVoucherDate = new DateTime(Convert.ToInt32(strDate.Substring(6, 4), 10), Convert.ToInt32(strDate.Substring(3, 2), 10), Convert.ToInt32(strDate.Substring(0, 2), 10));
                                            // CurrDate only marks that a first date was found;
                                            // that first date seeds both bounds.
                                            if (CurrDate == "")
                                            {
                                                CurrDate = dtVoucherDate.ToString();
                                                minDate = dtVoucherDate;
                                                maxDate = dtVoucherDate;
                                            }
                                            else
                                            {
                                                if (minDate > dtVoucherDate)
                                                {
                                                    minDate = dtVoucherDate;
                                                }
                                                if (maxDate < dtVoucherDate)
                                                {
                                                    maxDate = dtVoucherDate;
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    dtErrors.Rows.Add(finfo.Name.ToString(), "Error While calculating date.");
                                    FAD.WriteToLogFile("Error while importing " + finfo.Name.ToString() + " while calculating date.", ex.Message);
                                    // Rethrown: the per-file handler catches only OdbcException,
                                    // so a date error reaches the outer handler and stops the
                                    // remaining files as well.
                                    throw;
                                }
                            }

                            try
                            {
                                objCommand.CommandText = "exec prDeleteSales ?,?,?,?";
                                objCommand.Parameters.Clear();
                                // Range bounds are passed as MM/dd/yyyy text; a file spanning 25
                                // March to 2 April 2023 sends 03/25/2023 and 04/02/2023. If no
                                // line qualified, both bounds are the time the file was opened.
                                objCommand.Parameters.AddWithValue("@mindate", minDate.ToString("MM/dd/yyyy"));
                                objCommand.Parameters.AddWithValue("@maxdate", maxDate.ToString("MM/dd/yyyy"));
                                // The distributor id is again taken from characters 3 and 4 of the
                                // file name and zero-padded to 15.
                                objCommand.Parameters.AddWithValue("@distributorid", finfo.Name.Substring(2, 2).PadLeft(15, '0'));
                                // The file type is the first two characters of Selection, e.g. IN.
                                objCommand.Parameters.AddWithValue("@filetype", Selection.Substring(0, 2));
                                objCommand.CommandTimeout = 0;
                                FAD.WriteToLogFile("command::", objCommand.CommandText);
                                objCommand.ExecuteNonQuery();
                                FAD.WriteToLogFile("min max date", minDate.ToString() + ":" + maxDate.ToString());
                            }
                            catch (OdbcException myEx)
                            {
                                dtErrors.Rows.Add(finfo.Name.ToString(), "Error While Deleting data.");
                                FAD.WriteToLogFile("Error While Deleting data For " + finfo.Name.ToString() + " File", myEx.Message);
                                throw;
                            }
                            sr.Close();
                            // Reopened so the second pass starts again at the first line.
                            sr = File.OpenText(fileName);
                        }


                        int count = 0;
                        while ((textLine = sr.ReadLine()) != null)
                        {
                            // Only lines longer than 16 characters are sent to a procedure.
                            if (textLine != "" && textLine != null && textLine.Length > 16)
                            {
                                try
                                {
                                    if (!(textLine.IndexOf("'", 0) == -1))
                                    {
                                        textLine = textLine.Replace("'", "`");
                                    }
                                    if (Selection.StartsWith("AD"))
                                    {
                                        // AD and PR procedures take the line and distributor id;
                                        // the transaction procedures also take the user, added
                                        // below.
                                        objCommand.CommandText = "prDistributorsCustomer ?,?";
                                    }
                                    else if (Selection.StartsWith("PR"))
                                    {
                                        objCommand.CommandText = "exec prDistributorsItem ?,?";
                                    }
                                    else if (Selection.StartsWith("DN"))
                                    {
                                        objCommand.CommandText = "exec prImportPurchase ?,?,?";
                                    }
                                    else if (Selection.StartsWith("IN"))
                                    {
                                        objCommand.CommandText = "exec prImportSales ?,?,?";
                                    }
                                    else if (Selection.StartsWith("OT"))
                                    {
                                        objCommand.CommandText = "exec prImportOtherTransaction ?,?,?";
                                    }
                                    objCommand.Parameters.Clear();
                                    objCommand.Parameters.AddWithValue("@line", textLine);
                                    objCommand.Parameters.AddWithValue("@distributorid", finfo.Name.ToString().Substring(2, 2).PadLeft(15, '0'));
                                    if (Selection.StartsWith("DN") || Selection.StartsWith("IN") || Selection.StartsWith("OT"))
                                        objCommand.Parameters.AddWithValue("@user", user);
                                    objCommand.CommandTimeout = 0;
                                    objCommand.ExecuteNonQuery();
                                    count++;
                                }
                                catch (OdbcException myEx)
                                {
                                    // Marks the import as failed before rethrowing; the
                                    // OdbcException then ends this file at the per-file handler,
                                    // with the file's earlier lines already committed.
                                    OdbcCommand objCommand2 = new OdbcCommand("UPDATE SETTINGS SET NAME='0' where id='IMPORTERROR'", objConn);
                                    objCommand2.ExecuteNonQuery();
                                    dtErrors.Rows.Add(finfo.Name.ToString(), "Error while importing for Line --" + textLine + "--");
                                    FAD.WriteToLogFile("Error while importing " + finfo.Name.ToString() + " for Line ---" + textLine + "---", myEx.Message);
                                    throw;
                                }
                            }
                        }
                        sr.Close();

                        OdbcCommand objCommand1 = new OdbcCommand("UPDATE DISTRIBUTORMASTER SET TRANSFERCODE=? WHERE ID=?", objConn);
                        // TRANSFERCODE records the file's creation date as dd-MM-yy, e.g.
                        // 25-03-23.
                        objCommand1.Parameters.AddWithValue("@transfercode", finfo.CreationTime.ToString("dd-MM-yy"));
                        objCommand1.Parameters.AddWithValue("@id", finfo.Name.ToString().Substring(2, 2).PadLeft(15, '0'));
                        objCommand1.ExecuteNonQuery();
                        // The backup overwrites any earlier file of the same name; the original is
                        // deleted only after the copy succeeds.
                        File.Copy(fileName, backupFilePath + "\\" + finfo.Name.ToString(), true);
                        File.Delete(fileName);
                        FAD.WriteToLogFile("Count::", Selection + ":" + count.ToString());
                    }
                    catch (OdbcException myOdbcEx)
                    {
                        // An ODBC error is logged and the loop moves to the next file, leaving
                        // this one in InspectedPath.
                        FAD.WriteToLogFile("Error While Importing File", myOdbcEx.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                FAD.WriteToLogFile("Import(OLD) The process failed: {0}", ex.ToString());
                // The failing file's name is recorded; files after it are not processed.
                dtErrors.Rows.Add(CompanyCodeName, "Import(OLD) The process failed:");
            }
            finally
            {
                if (objConn.State == ConnectionState.Open)
                    objConn.Close();
            }
            return dtErrors;
        }

        /// <summary>
        /// Differential import of files in IMPORTPATH\Receive. Each file is read through the Jet
        /// text driver; if a backup of the same name exists, the two tables are compared so only
        /// new rows go to the main table and vanished rows to its _DEL table, otherwise every row
        /// is bulk-copied. The file is then copied over the backup, which becomes the baseline next
        /// time, and deleted. Example: previous rows {A, B} and current {B, C} insert C and delete
        /// A.
        /// </summary>
        public void ImportINFile(string connectionstring, string Selection, string user)
        {
            string CompanyCodeName = "";

            // SqlBulkCopy needs a SqlClient connection string, kept in a separate configuration
            // key from the ODBC one.
            string sqlConnectionString = ConfigurationSettings.AppSettings["SqlConnectionString"].ToString();

            //Copy all files in the local folder  whose name starts with ( IN****.txt )
            //Create ini files for all these files in this local folder

            OdbcConnection objConn = new OdbcConnection();
            objConn.ConnectionString = connectionstring;
            objConn.Open();
            OdbcCommand objCommand = new OdbcCommand();
            objCommand.Connection = objConn;
            FileAddToDB FAD = new FileAddToDB();
            try
            {
                DirectoryInfo mainDir = new DirectoryInfo(myPath + "\\Receive");

                foreach (FileInfo finfo in mainDir.GetFileSystemInfos(Selection))
                {
                    // Used as the distributor id column value; a file IN12.txt gives
                    // 000000000000012.
                    CompanyCodeName = finfo.Name.Substring(2, 2).PadLeft(15, '0');
                    string fileName = myPath + "\\Receive\\" + finfo.Name.ToString();
                    fileBeingImported = fileName;
                    if (!File.Exists(fileName))
                    {
                        return;
                    }

                    int count = 0;

                    try
                    {
                        if (Selection.StartsWith("IN") || Selection.StartsWith("OT"))
                        {
                            // OT files share the IN fixed-width layout.
                            iniFileCreationIN(myPath + "\\Receive\\", finfo.Name.ToString());
                        }
                        else if (Selection.StartsWith("DN"))
                        {
                            iniFileCreationDN(myPath + "\\Receive\\", finfo.Name.ToString());
                        }
                        else if (Selection.StartsWith("AD"))
                        {
                            iniFileCreationAD(myPath + "\\Receive\\", finfo.Name.ToString());
                        }

                        // The schema.ini written just above must describe this exact file name,
                        // because the driver applies the section that matches the file it opens.
                        dt_cur = returnTable(myPath + "\\Receive\\", finfo.Name.ToString(), CompanyCodeName, Selection);

                        string BackupFi = finfo.Name.ToString();
                        // The backup path is built by plain concatenation, so backupFilePath must
                        // end with a separator here.
                        FileInfo fiBackup = new FileInfo(backupFilePath + BackupFi);

                        if (fiBackup.Exists)
                        {
                            string prevFilePath = backupFilePath + fiBackup.Name.ToString();

                            if (Selection.StartsWith("IN") || Selection.StartsWith("OT"))
                            {
                                // The schema.ini in the backup folder is rewritten for the backup
                                // file before that file is read.
                                iniFileCreationIN(backupFilePath, fiBackup.Name.ToString());
                            }
                            else if (Selection.StartsWith("DN"))
                            {
                                iniFileCreationDN(backupFilePath, fiBackup.Name.ToString());
                            }
                            else if (Selection.StartsWith("AD"))
                            {
                                iniFileCreationAD(backupFilePath, fiBackup.Name.ToString());
                            }

                            dt_prev = returnTable(backupFilePath, fiBackup.Name.ToString(), CompanyCodeName, Selection);
                            // Rows of the new file with no identical row, all columns equal, in
                            // the previous file.
                            dt_insert = CompareDataTables(dt_cur, dt_prev);
                            // Rows of the previous file missing from the new one.
                            dt_delete = CompareDataTables(dt_prev, dt_cur);

                            if (Selection.StartsWith("IN"))
                            {
                                // Without ColumnMappings, SqlBulkCopy maps source to destination
                                // columns by ordinal, so the SELECT column order in returnTable
                                // must match the table layout.
                                SqlBulkCopy bulkCopy = new SqlBulkCopy(sqlConnectionString, SqlBulkCopyOptions.Default);
                                // Setting BatchSize to the row count sends all rows in one batch;
                                // a count of zero also means a single batch.
                                bulkCopy.BatchSize = dt_insert.Rows.Count;
                                bulkCopy.DestinationTableName = "dbo.unlinkedsales";
                                bulkCopy.WriteToServer(dt_insert);
                                bulkCopy.BatchSize = dt_insert.Rows.Count;
                                bulkCopy.DestinationTableName = "dbo.unlinkedsales_del";
                                bulkCopy.WriteToServer(dt_delete);

                                FAD.WriteToLogFile("For Distributor " + CompanyCodeName + " Delete Count::" + dt_insert.Rows.Count.ToString(), "Insert Count::" + dt_delete.Rows.Count.ToString());
                            }
                            else if (Selection.StartsWith("DN"))
                            {
                                SqlBulkCopy bulkCopy = new SqlBulkCopy(sqlConnectionString, SqlBulkCopyOptions.Default);
                                bulkCopy.BatchSize = dt_insert.Rows.Count;
                                bulkCopy.DestinationTableName = "dbo.UNLINKEDPURCHASES";
                                bulkCopy.WriteToServer(dt_insert);
                                bulkCopy.BatchSize = dt_delete.Rows.Count;
                                bulkCopy.DestinationTableName = "dbo.UNLINKEDPURCHASES_DEL";
                                bulkCopy.WriteToServer(dt_delete);

                                FAD.WriteToLogFile("For Distributor " + CompanyCodeName + " Delete Count::" + dt_insert.Rows.Count.ToString(), "Insert Count::" + dt_delete.Rows.Count.ToString());
                            }
                            else if (Selection.StartsWith("OT"))
                            {
                                SqlBulkCopy bulkCopy = new SqlBulkCopy(sqlConnectionString, SqlBulkCopyOptions.Default);
                                bulkCopy.BatchSize = dt_insert.Rows.Count;
                                bulkCopy.DestinationTableName = "dbo.UNLINKEDOTHERTRANSACTION";
                                bulkCopy.WriteToServer(dt_insert);
                                bulkCopy.BatchSize = dt_delete.Rows.Count;
                                bulkCopy.DestinationTableName = "dbo.UNLINKEDOTHERTRANSACTION_DEL";
                                bulkCopy.WriteToServer(dt_delete);

                                FAD.WriteToLogFile("For Distributor " + CompanyCodeName + " Delete Count::" + dt_insert.Rows.Count.ToString(), "Insert Count::" + dt_delete.Rows.Count.ToString());
                            }
                            else if (Selection.StartsWith("AD"))
                            {
                                SqlBulkCopy bulkCopy = new SqlBulkCopy(sqlConnectionString, SqlBulkCopyOptions.Default);
                                bulkCopy.BatchSize = dt_insert.Rows.Count;
                                // AD rows go straight into the customer master, and removed
                                // customers are copied to DISTRIBUTORSCUSTOMERMASTER_DEL.
                                bulkCopy.DestinationTableName = "dbo.DISTRIBUTORSCUSTOMERMASTER";
                                bulkCopy.WriteToServer(dt_insert);
                                bulkCopy.BatchSize = dt_delete.Rows.Count;
                                bulkCopy.DestinationTableName = "dbo.DISTRIBUTORSCUSTOMERMASTER_DEL";
                                bulkCopy.WriteToServer(dt_delete);
                                FAD.WriteToLogFile("For Distributor " + CompanyCodeName + " Delete Count::" + dt_insert.Rows.Count.ToString(), "Insert Count::" + dt_delete.Rows.Count.ToString());
                            }
                        }
                        else
                        {
                            // First import for this file name: the whole file is the insert set.
                            SqlBulkCopy bulkCopy = new SqlBulkCopy(sqlConnectionString, SqlBulkCopyOptions.Default);
                            bulkCopy.BatchSize = dt_cur.Rows.Count;

                            if (Selection.StartsWith("IN"))
                                bulkCopy.DestinationTableName = "dbo.unlinkedsales";
                            else if (Selection.StartsWith("DN"))
                                bulkCopy.DestinationTableName = "dbo.unlinkedpurchases";
                            else if (Selection.StartsWith("OT"))
                                bulkCopy.DestinationTableName = "dbo.unlinkedothertransaction";
                            else if (Selection.StartsWith("AD"))
                            {
                                bulkCopy.DestinationTableName = "dbo.DISTRIBUTORSCUSTOMERMASTER";
                            }

                            bulkCopy.WriteToServer(dt_cur);
                            FAD.WriteToLogFile("NO Previous Year File For Distributor " + CompanyCodeName, "Insert Count::" + dt_cur.Rows.Count.ToString());
                        }

                        // Copying over the backup makes this file the comparison baseline for the
                        // next run; the Receive copy is then deleted.
                        File.Copy(fileName, backupFilePath + BackupFi, true);
                        File.Delete(fileName);
                        count++;
                    }
                    catch (OdbcException myOdbcEx)
                    {
                        FAD.WriteToLogFile("Exception ", myOdbcEx.Message);
                        // An ODBC error flags IMPORTERROR and the loop continues; SqlBulkCopy and
                        // file errors are not OdbcException and reach the outer handler, which
                        // stops the loop.
                        OdbcCommand objCommand2 = new OdbcCommand("UPDATE SETTINGS SET NAME='0' where id='IMPORTERROR'", objConn);
                        objCommand2.ExecuteNonQuery();
                        FAD.WriteToLogFile("Error", myOdbcEx.Message + " Line ");
                    }

                    //for updating file transfercode
                    OdbcCommand objCommand1 = new OdbcCommand("UPDATE DISTRIBUTORMASTER SET TRANSFERCODE=? WHERE ID=?", objConn);
                    objCommand1.Parameters.AddWithValue("@transfercode", finfo.CreationTime.ToString("dd-MM-yy"));
                    objCommand1.Parameters.AddWithValue("@id", finfo.Name.ToString().Substring(2, 2).PadLeft(15, '0'));
                    objCommand1.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("The process failed: {0}", ex.ToString());
            }
            finally
            {
                if (objConn.State == ConnectionState.Open)
                    objConn.Close();
            }
        }

        /// <summary>
        /// Writes schema.ini into dirName describing filenm as a header-less fixed-width file with
        /// ten columns, 93 characters per record: eight widths of 10, packing 3 and prst 10.
        /// FileMode.Create replaces any existing schema.ini, so it holds only this one section and
        /// must be rewritten before a different file in the same folder is read.
        /// </summary>
        public void iniFileCreationIN(string dirName, string filenm)
        {
            //Create the schema.ini file.
            using (FileStream fs = new FileStream(dirName + "\\schema.ini", FileMode.Create, FileAccess.Write))
            {
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    // The section name must equal the file name the driver is asked to read.
                    sw.WriteLine("[" + filenm + "]");
                    sw.WriteLine("ColNameHeader=False");
                    sw.WriteLine("Format=FixedLength ");
                    //dd/mm/yyyy is accurate for the automated process
                    //for manually one check like mm/dd/yyyy/ dd/mm/yyyy for the testfile Feb was normal file with yyyy/dd/mm
                    sw.WriteLine("DateTimeFormat=dd/mm/yyyy");
                    sw.WriteLine("Col1=Vouchernumber Text Width 10");
                    sw.WriteLine("Col2=Voucherdate DateTime Width 10");
                    sw.WriteLine("Col3=vendorcode Text Width 10");
                    sw.WriteLine("Col4=productcode Text Width 10");
                    sw.WriteLine("Col5=salequantity Double Width 10");
                    sw.WriteLine("Col6=freequantity Double Width 10");
                    sw.WriteLine("Col7=chalannumber Text Width 10");
                    sw.WriteLine("Col8=expirydate DateTime Width 10");
                    sw.WriteLine("Col9=packing Double Width 3");
                    sw.WriteLine("col10=prst Double width 10");
                    sw.Close();
                    sw.Dispose();
                }
                fs.Close();
                fs.Dispose();
            }
        }

        /// <summary>
        /// Same as the IN layout except that chalannumber is 15 wide and expirydate is read as
        /// text, giving 98 characters per record.
        /// </summary>
        public void iniFileCreationDN(string dirName, string filenm)
        {
            //Create the schema.ini file.
            using (FileStream fs = new FileStream(dirName + "\\schema.ini", FileMode.Create, FileAccess.Write))
            {
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    sw.WriteLine("[" + filenm + "]");
                    sw.WriteLine("ColNameHeader=False");
                    sw.WriteLine("Format=FixedLength ");
                    //dd/mm/yyyy is accurate for the automated process
                    //for manually one check like mm/dd/yyyy/ dd/mm/yyyy for the testfile Feb was normal file with yyyy/dd/mm
                    sw.WriteLine("DateTimeFormat=dd/mm/yyyy");
                    sw.WriteLine("Col1=Vouchernumber Text Width 10");
                    sw.WriteLine("Col2=Voucherdate DateTime Width 10");
                    sw.WriteLine("Col3=vendorcode Text Width 10");
                    sw.WriteLine("Col4=productcode Text Width 10");
                    sw.WriteLine("Col5=salequantity Double Width 10");
                    sw.WriteLine("Col6=freequantity Double Width 10");
                    sw.WriteLine("Col7=chalannumber Text Width 15");
                    sw.WriteLine("Col8=expirydate Text Width 10");
                    sw.WriteLine("Col9=packing Double Width 3");
                    sw.WriteLine("col10=prst Double width 10");
                    sw.Close();
                    sw.Dispose();
                }
                fs.Close();
                fs.Dispose();
            }
        }

        /// <summary>
        /// Customer master layout: code 10, name 100, licence type 10, licence number 10, pin code
        /// 7 and address 150, 287 characters in all. Unlike the IN and DN writers, errors here are
        /// logged instead of thrown.
        /// </summary>
        public void iniFileCreationAD(string dirName, string filenm)
        {
            FileAddToDB FAD = new FileAddToDB();
            try
            {
                using (FileStream fs = new FileStream(dirName + "\\schema.ini", FileMode.Create, FileAccess.Write))
                {
                    using (StreamWriter sw = new StreamWriter(fs))
                    {
                        sw.WriteLine("[" + filenm + "]");
                        sw.WriteLine("ColNameHeader=False");
                        sw.WriteLine("Format=FixedLength ");
                        //dd/mm/yyyy is accurate for the automated process
                        //for manually one check like mm/dd/yyyy/ dd/mm/yyyy for the testfile Feb was normal file with yyyy/dd/mm
                        sw.WriteLine("DateTimeFormat=dd/mm/yyyy");
                        sw.WriteLine("Col1=code Text Width 10");
                        sw.WriteLine("Col2=name Text Width 100");
                        sw.WriteLine("Col3=licencetype Text Width 10");
                        // returnTable refers to this column as licncenumber, so the spelling must
                        // match on both sides.
                        sw.WriteLine("Col4=licncenumber Text Width 10");
                        sw.WriteLine("Col5=pincode Text Width 7");
                        sw.WriteLine("Col6=address Text Width 150");
                        sw.Close();
                        sw.Dispose();
                    }
                    fs.Close();
                    fs.Dispose();
                }
            }
            catch (Exception ex)
            {
                FAD.WriteToLogFile("inside  iniFileCreationAD exception ", ex.Message);
            }
        }

        /// <summary>
        /// Reads a fixed-width file through the Jet 4.0 text provider, using the schema.ini already
        /// present in dirName, with the distributor id injected as a literal first column. Any
        /// error is logged and null is returned, so callers get null rather than an exception.
        /// </summary>
        public DataTable returnTable(string dirName, string fileName, string distid, string Selection)
        {
            FileAddToDB FAD = new FileAddToDB();
            DataTable objDataTable = null;
            try
            {
                string SELECTSTR;
                // Data Source is the folder; the file name becomes the table name inside square
                // brackets.
                using (OleDbConnection objConnection = new OleDbConnection("Provider=Microsoft.Jet.OleDb.4.0;Data Source=" + dirName + ";Extended Properties=\"Text;\""))
                {
                    objConnection.Open();
                    // AD rows keep distributor, code, name, licence type and licence number. Other
                    // types add the voucher date as year-month-day, replace a missing expiry date
                    // with the voucher date, then append the expiry in day/month/year form and
                    // today's date. The WHERE clause joins key fields with +, which yields NULL
                    // when any part is NULL, so rows missing any of them are dropped.
                    if (Selection.StartsWith("AD"))
                        SELECTSTR = "SELECT '" + distid + "',ltrim(rtrim(code)),ltrim(rtrim(name)),ltrim(rtrim(licencetype)),ltrim(rtrim(licncenumber)) FROM [" + fileName + "] where code + name is not null ";
                    else
                        SELECTSTR = "SELECT '" + distid + "',ltrim(rtrim(Vouchernumber)),FORMAT(Voucherdate,'yyyy-mm-dd'),ltrim(rtrim(vendorcode)),ltrim(rtrim(productcode)),salequantity,freequantity,chalannumber,iif(expirydate is null , FORMAT(Voucherdate,'yyyy-mm-dd'), format(expirydate,'yyyy-mm-dd')),packing,prst,format(expirydate,'dd/MM/yyyy'),format(date(),'yyyy-mm-dd') FROM [" + fileName + "] where vouchernumber + vendorcode + productcode is not null ";

                    using (OleDbDataAdapter adapter = new OleDbDataAdapter(SELECTSTR, objConnection))
                    {
                        // Every table gets the name Customer, which is why CompareDataTables
                        // renames tables before putting two of them in one DataSet.
                        objDataTable = new DataTable("Customer");
                        adapter.SelectCommand.CommandTimeout = 0;
                        adapter.Fill(objDataTable);
                    }
                }
            }
            catch (Exception ex)
            {
                FAD.WriteToLogFile("inside  iniFileCreationAD exception ", ex.Message);
            }
            return objDataTable;
        }

        /// <summary>
        /// Appends strline to docu.txt in the import folder, creating the file when absent.
        /// </summary>
        public void documentation(string strline)
        {
            using (FileStream fs = new FileStream(myPath + "\\docu.txt", FileMode.Append, FileAccess.Write))
            {
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    sw.WriteLine(strline);
                }
            }
        }

        /// <summary>
        /// Returns rows of first that have no row in second equal on every column, by relating
        /// copies of both over all columns and keeping parents without children. Both tables need
        /// the same column count with matching types, or the DataRelation constructor throws.
        /// Duplicates collapse: first {A, B, B} against second {B} returns {A}, while first {A, A}
        /// against an empty second returns both A rows.
        /// </summary>
        public DataTable CompareDataTables(DataTable first, DataTable second)
        {
            // Renames the caller's tables permanently; needed because both inputs can carry the
            // same name and a DataSet rejects two tables with one name.
            first.TableName = "FirstTable";
            second.TableName = "SecondTable";

            //Create Empty Table
            DataTable table = new DataTable("Difference");

            try
            {
                //Must use a Dataset to make use of a DataRelation object
                using (DataSet ds = new DataSet())
                {
                    //Add tables
                    ds.Tables.AddRange(new DataTable[] { first.Copy(), second.Copy() });

                    //Get Columns for DataRelation
                    DataColumn[] firstColumns = new DataColumn[ds.Tables[0].Columns.Count];
                    for (int i = 0; i < firstColumns.Length; i++)
                    {
                        firstColumns[i] = ds.Tables[0].Columns[i];
                    }

                    DataColumn[] secondColumns = new DataColumn[ds.Tables[1].Columns.Count];
                    for (int i = 0; i < secondColumns.Length; i++)
                    {
                        secondColumns[i] = ds.Tables[1].Columns[i];
                    }

                    //Create DataRelation
                    DataRelation r = new DataRelation(string.Empty, firstColumns, secondColumns, false);
                    ds.Relations.Add(r);

                    //Create columns for return table
                    for (int i = 0; i < first.Columns.Count; i++)
                    {
                        // Result columns copy the names and types of first, so the result can be
                        // bulk-copied like the source.
                        table.Columns.Add(first.Columns[i].ColumnName, first.Columns[i].DataType);
                    }

                    //If FirstTable Row not in SecondTable, Add to return table.
                    table.BeginLoadData();
                    foreach (DataRow parentrow in ds.Tables[0].Rows)
                    {
                        DataRow[] childrows = parentrow.GetChildRows(r);
                        if (childrows == null || childrows.Length == 0)
                            table.LoadDataRow(parentrow.ItemArray, true);
                    }
                    table.EndLoadData();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return table;
        }

        /// <summary>
        /// Line-by-line import of files waiting in the rejected-import folder. The parameters are
        /// repurposed: user carries the company code used in file names, Selection carries the
        /// distributor id passed to the procedures, and the file type comes from each file name.
        /// Files that import without error are moved to OldBackupTxtPath; failed ones stay for a
        /// later run.
        /// </summary>
        public DataTable ImportADFile_NewRejected(string connectionstring, string Selection, string user, DateTime dtTodayDate)
        {
            OdbcConnection conn = new OdbcConnection(connectionstring);
            DataSet dataSet = new DataSet();
            OdbcCommand objCommand = new OdbcCommand();
            string strFilePath = "";

            string Selection2 = "";
            string CompanyCodeName = "";
            string path;
            string strDistibutorName = "";
            FileAddToDB FAD = new FileAddToDB();
            DataTable dtErrors = new DataTable();

            dtErrors.Columns.Add("FileName");
            dtErrors.Columns.Add("Error");

            bool isEmptyFile = false;
            bool dt_cur_bool = false;
            string DateFormat = string.Empty;
            FileAddToDB FTDB = new FileAddToDB();


            try
            {
                // The caller's user value is the company code; the user actually sent to the
                // procedures is empty.
                CompanyCodeName = user;
                user = "";

                Selection2 = Selection;
                Selection = "";

                //Update Selection Locally
                if (strFolderPath != "")
                    strRejectedOldImportPath = strFolderPath;

                // A non-empty static strFolderPath overwrites the strRejectedOldImportPath field,
                // so the override also holds for later calls on this instance.
                DirectoryInfo mainDir = new DirectoryInfo(strRejectedOldImportPath);

                path = strRejectedOldImportPath + "\\" + ImportCompanyName + "_" + CompanyCodeName + "_*.*";

                // The pattern is <alias>_<code>_*.*; with alias X and code C01 it matches
                // X_C01_SALE.txt.
                foreach (FileInfo FileInfoName in mainDir.GetFileSystemInfos(ImportCompanyName + "_" + CompanyCodeName + "_*.*"))
                {
                    isEmptyFile = false;
                    dt_cur_bool = false;
                    FTDB.WriteToLogFile("Import " + FileInfoName.Name.ToString() + " Start Time", DateTime.Now.ToString());

                    DataSet dsFileType = new DataSet();
                    // The first settings row gives the file format name (CSV or another) and its
                    // date format; when no row exists, the values from the previous file in this
                    // loop, or empty strings, remain.
                    OdbcDataAdapter myCommand = new OdbcDataAdapter("SELECT B.NAME,A.DateFormat FROM DistributorFileTypeSettings A, FileTypeMaster B WHERE A.FileType = B.ID AND DISTRIBUTORID=?", conn);
                    myCommand.SelectCommand.Parameters.AddWithValue("@distributorid", Selection2);
                    myCommand.Fill(dsFileType);
                    if (dsFileType.Tables[0].Rows.Count > 0)
                    {
                        strDistibutorName = dsFileType.Tables[0].Rows[0][0].ToString();
                        DateFormat = dsFileType.Tables[0].Rows[0][1].ToString();
                    }

                    strFilePath = strRejectedOldImportPath + "\\" + FileInfoName.Name.ToString();
                    Selection = Path.GetFileNameWithoutExtension(@strFilePath);
                    // The file type is the text after the last underscore of the name without
                    // extension: X_C01_SALE.txt gives SALE.
                    Selection = Selection.Substring(Selection.LastIndexOf('_') + 1);


                    try
                    {
                        if (!File.Exists(strFilePath))
                        {
                            // Ends the method with the errors so far; remaining files are left for
                            // another run.
                            return dtErrors;
                        }

                        string textLine;

                        StreamReader sr = File.OpenText(strFilePath);

                        DateTime minDate = System.DateTime.Now;
                        DateTime maxDate = System.DateTime.Now;
                        string CurrDate = "";

                        // Only transaction files need a date range and a period reset; RETAILER
                        // and PRODUCT go straight to the line pass.
                        if (Selection == "SALE" || Selection == "PURCHASE" || Selection == "ADJUSTMENT")
                        {
                            while ((textLine = sr.ReadLine()) != null)
                            {
                                try
                                {
                                    //Handling for blank or empty textline
                                    if (textLine.Trim() != "" && textLine.Trim().Length > 25 && !textLine.Contains("DATERANGE"))
                                    {
                                        // A line counts when, trimmed, it is longer than 25
                                        // characters and carries no DATERANGE marker; one such
                                        // line marks the file as having data.
                                        dt_cur_bool = true;
                                        string strDate;
                                        if (strDistibutorName.ToUpper() == "CSV")
                                        {
                                            // For CSV the date is the second quoted field:
                                            // splitting "V1","25/03/2023","X" on quote-comma-quote
                                            // gives 25/03/2023 at index 1, and the quotes left on
                                            // the end fields are stripped below.
                                            string[] company = textLine.Split(new string[] { "\",\"" }, StringSplitOptions.None);
                                            strDate = Convert.ToString(company[1]);
                                        }
                                        else
                                            strDate = textLine.Substring(10, 10);

                                        strDate = strDate.Replace("\"", string.Empty);

                                        // Exact parse with the distributor's DateFormat; a
                                        // mismatching or empty format throws, which is recorded
                                        // and rethrown so this file is not imported.
                                        DateTime dtVoucherDate = DateTime.ParseExact(strDate, DateFormat, System.Globalization.CultureInfo.InvariantCulture);
                                        if (CurrDate == "")
                                        {
                                            CurrDate = dtVoucherDate.ToString();
                                            minDate = dtVoucherDate;
                                            maxDate = dtVoucherDate;
                                        }
                                        else
                                        {
                                            if (minDate > dtVoucherDate)
                                            {
                                                minDate = dtVoucherDate;
                                            }
                                            if (maxDate < dtVoucherDate)
                                            {
                                                maxDate = dtVoucherDate;
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    dtErrors.Rows.Add(FileInfoName.Name.ToString(), "Error While calculating date -- " + ex.Message);
                                    FTDB.WriteToLogFile("Error while importing " + FileInfoName.Name.ToString() + " while calculating date.", ex.Message);
                                    // Rethrown to the per-file handler, which logs, leaves the
                                    // file in place and continues with the next file.
                                    throw;
                                }
                            }

                            try
                            {

                                try
                                {
                                    conn.Open();
                                    FileAddToDB FAD1 = new FileAddToDB();
                                    // Without a dated line the delete steps are skipped and the
                                    // file is treated as empty, so IsFileComplete is not set for
                                    // it later.
                                    if (dt_cur_bool)
                                    {
                                        // The sequence clears unlinked rows for the distributor
                                        // and type, replaces the DistributorDeletePeriod row with
                                        // the new range marked incomplete, and then runs the same
                                        // clearing procedure once more after the new period row
                                        // exists.
                                        objCommand.CommandText = "exec prDeleteUnlinkedSales ?,?";
                                        objCommand.Parameters.Clear();
                                        objCommand.Parameters.AddWithValue("@distributorid", Selection2);
                                        objCommand.Parameters.AddWithValue("@filetype", Selection);
                                        objCommand.Connection = conn;
                                        objCommand.CommandTimeout = 0;
                                        FAD1.WriteToLogFile("command::", "Delete Unlinked " + Selection);
                                        objCommand.ExecuteNonQuery();

                                        // Parameters are not cleared here, so the two placeholders
                                        // bind to the distributor id and file type still on the
                                        // command.
                                        objCommand.CommandText = "Delete DistributorDeletePeriod where Distributorid=? and FileType = ?";
                                        objCommand.Connection = conn;
                                        objCommand.CommandTimeout = 0;
                                        objCommand.ExecuteNonQuery();

                                        FAD1.WriteToLogFile("command::", "Delete Query " + objCommand.CommandText);

                                        objCommand.CommandText = "insert into DistributorDeletePeriod values (?,?,?,?,'false')";
                                        objCommand.Parameters.Clear();
                                        objCommand.Parameters.AddWithValue("@distributorid", Selection2);
                                        // Bounds are written as dd/MMM/yyyy in the current
                                        // culture, e.g. 25/Mar/2023; the trailing 'false' marks
                                        // the file as not yet fully imported.
                                        objCommand.Parameters.AddWithValue("@mindate", minDate.ToString(strCommonDateFormat));
                                        objCommand.Parameters.AddWithValue("@maxdate", maxDate.ToString(strCommonDateFormat));
                                        objCommand.Parameters.AddWithValue("@filetype", Selection);
                                        objCommand.Connection = conn;
                                        objCommand.CommandTimeout = 0;
                                        objCommand.ExecuteNonQuery();

                                        FAD1.WriteToLogFile("command::", "Insert Query " + objCommand.CommandText);

                                        objCommand.CommandText = "exec prDeleteUnlinkedSales ?,?";
                                        objCommand.Parameters.Clear();
                                        objCommand.Parameters.AddWithValue("@distributorid", Selection2);
                                        objCommand.Parameters.AddWithValue("@filetype", Selection);
                                        objCommand.Connection = conn;
                                        objCommand.CommandTimeout = 0;
                                        FAD1.WriteToLogFile("command::", "Delete Unlinked " + Selection);
                                        objCommand.ExecuteNonQuery();
                                    }
                                    else
                                        isEmptyFile = true;

                                    conn.Close();
                                }
                                catch (OdbcException ex)
                                {
                                    FTDB.WriteToLogFile("Error While Deleting data For " + FileInfoName.Name.ToString() + " File", ex.Message);
                                    dtErrors.Rows.Add(FileInfoName.Name.ToString(), "Error While Deleting data For " + Selection + " File");
                                    throw;
                                }
                            }
                            finally
                            {
                                if (conn.State == ConnectionState.Open)
                                    conn.Close();
                            }

                            sr.Close();
                            // Reopened so the import pass starts from the first line.
                            sr = File.OpenText(strFilePath);
                        }

                        int count = 0;
                        while ((textLine = sr.ReadLine()) != null)
                        {
                            try
                            {
                                try
                                {
                                    // A connection is opened for each line and closed in the
                                    // finally below.
                                    conn.Open();
                                    objCommand.Connection = conn;
                                    if (!(textLine.IndexOf("'", 0) == -1))
                                    {
                                        textLine = textLine.Replace("'", "`");
                                    }

                                    // Quoted CSV lines are flattened to plain comma text:
                                    // "A","B","C" splits into "A, B and C" with a quote still on
                                    // each end, is rejoined as "A,B,C", with a trailing comma (9
                                    // characters), and Substring(1, Length - 3) drops the first
                                    // quote and the final quote-comma, leaving A,B,C.
                                    if (textLine.IndexOf("\"", 0) != -1 && strDistibutorName.ToUpper() == "CSV")
                                    {
                                        textLine = textLine.Trim();
                                        string[] company = textLine.Split(new string[] { "\",\"" }, StringSplitOptions.None);
                                        textLine = "";
                                        for (int i = 0; i < company.Length; i++)
                                        {
                                            textLine = textLine + "" + company[i].ToString() + ",";
                                        }
                                        textLine = textLine.Trim().Substring(1, textLine.Length - 3);
                                    }
                                    // DATERANGE lines are skipped; every other line, blank ones
                                    // included, goes to the procedure.
                                    if (!textLine.Contains("DATERANGE"))
                                    {
                                        if (Selection == "RETAILER")
                                        {
                                            objCommand.CommandText = "prDistributorsCustomer ?,?";
                                        }
                                        else if (Selection == "PRODUCT")
                                        {
                                            objCommand.CommandText = "exec prDistributorsItem ?,?";
                                        }
                                        else if (Selection == "PURCHASE")
                                        {
                                            objCommand.CommandText = "exec prImportPurchase ?,?,?";
                                        }
                                        else if (Selection == "SALE")
                                        {
                                            objCommand.CommandText = "exec prImportSales ?,?,?";
                                        }
                                        else if (Selection == "ADJUSTMENT")
                                        {
                                            objCommand.CommandText = "exec prImportOtherTransaction ?,?,?";
                                        }

                                        objCommand.Parameters.Clear();
                                        objCommand.Parameters.AddWithValue("@line", textLine);
                                        objCommand.Parameters.AddWithValue("@distributorid", Selection2);
                                        if (Selection == "PURCHASE" || Selection == "SALE" || Selection == "ADJUSTMENT")
                                            objCommand.Parameters.AddWithValue("@user", user);
                                        objCommand.CommandTimeout = 0;
                                        objCommand.ExecuteNonQuery();
                                        count++;
                                    }
                                }
                                catch (OdbcException ex)
                                {
                                    OdbcCommand objCommand2 = new OdbcCommand("UPDATE SETTINGS SET NAME='0' where id='IMPORTERROR'", conn);
                                    objCommand2.ExecuteNonQuery();
                                    dtErrors.Rows.Add(FileInfoName.Name.ToString(), "Error while importing " + FileInfoName.Name.ToString() + " for Line --" + textLine + "--");
                                    FTDB.WriteToLogFile("Error while importing " + FileInfoName.Name.ToString() + " for Line ---" + textLine + "---", ex.Message);
                                    // Marking the file empty keeps IsFileComplete false; the
                                    // rethrow abandons the rest of the file, whose earlier lines
                                    // are already committed.
                                    isEmptyFile = true;
                                    throw;
                                }
                                catch (Exception ex)
                                {
                                    OdbcCommand objCommand2 = new OdbcCommand("UPDATE SETTINGS SET NAME='0' where id='IMPORTERROR'", conn);
                                    objCommand2.ExecuteNonQuery();
                                    dtErrors.Rows.Add(FileInfoName.Name.ToString(), "Error while importing " + FileInfoName.Name.ToString() + " for Line --" + textLine + "--");
                                    FTDB.WriteToLogFile("Error while importing " + FileInfoName.Name.ToString() + " for Line ---" + textLine + "---", ex.Message);
                                    isEmptyFile = true;
                                    throw;
                                }
                            }
                            finally
                            {
                                if (conn.State == ConnectionState.Open)
                                    conn.Close();
                            }
                        }
                        sr.Close();

                        // The connection is reopened for the completion update.
                        if (conn.State == ConnectionState.Closed)
                            conn.Open();

                        if (!isEmptyFile)
                        {
                            // Sets the period row written above to complete once every line has
                            // gone through.
                            objCommand.CommandText = "Update DistributorDeletePeriod set IsFileComplete='true' where Distributorid=? and FileType = ?";
                            objCommand.Parameters.Clear();
                            objCommand.Parameters.AddWithValue("@distributorid", Selection2);
                            objCommand.Parameters.AddWithValue("@filetype", Selection);
                            objCommand.Connection = conn;
                            objCommand.CommandTimeout = 0;
                            objCommand.ExecuteNonQuery();
                        }

                        if (conn.State == ConnectionState.Open)
                            conn.Close();

                        if (Selection.StartsWith("SALE"))
                        {
                            if (conn.State == ConnectionState.Closed)
                                conn.Open();
                            // For sales files TRANSFERCODE becomes today's date as dd-MM-yyyy.
                            OdbcCommand objCommand1 = new OdbcCommand("UPDATE DISTRIBUTORMASTER SET TRANSFERCODE=? WHERE ID=?", conn);
                            objCommand1.Parameters.AddWithValue("@transfercode", DateTime.Today.ToString("dd-MM-yyyy"));
                            objCommand1.Parameters.AddWithValue("@id", Selection2);
                            objCommand1.ExecuteNonQuery();
                            conn.Close();
                        }


                        // The archive name is rebuilt from alias, code and type, so a newer file
                        // of the same type overwrites the previous archive.
                        File.Copy(strFilePath, OldBackupTxtPath + "\\" + ImportCompanyName + "_" + CompanyCodeName + "_" + Selection + FileInfoName.Extension, true);
                        File.Delete(strFilePath);
                        FTDB.WriteToLogFile("Count::", Selection + ":" + count.ToString());

                        FTDB.WriteToLogFile("Import " + FileInfoName.Name.ToString() + " End Time", DateTime.Now.ToString());
                    }
                    catch (Exception ex)
                    {
                        // The file stays in the source folder and the loop continues with the next
                        // file.
                        FTDB.WriteToLogFile("Error While Importing " + FileInfoName.Name.ToString() + " File", ex.Message);
                        dtErrors.Rows.Add(FileInfoName.Name.ToString(), "Error while importing " + FileInfoName.Name.ToString() + " File " + ex.Message + "--");
                    }
                }

            }
            catch (Exception ex)
            {
                FTDB.WriteToLogFile("Import(NEW) The process failed: {0}", ex.ToString());
                dtErrors.Rows.Add(ImportCompanyName + "_" + CompanyCodeName + "_" + Selection + ".txt", "Import(NEW) The process failed:");
            }
            finally
            {
                if (conn.State == ConnectionState.Open)
                    conn.Close();
            }

            return dtErrors;
        }


        /// <summary>
        /// Same flow as ImportADFile_NewRejected, but scanning InspectedPath, or the static
        /// strFolderPath override, instead of the rejected-import folder.
        /// </summary>
        public DataTable ImportADFile_New(string connectionstring, string Selection, string user, DateTime dtTodayDate)
        {
            OdbcConnection conn = new OdbcConnection(connectionstring);
            DataSet dataSet = new DataSet();
            OdbcCommand objCommand = new OdbcCommand();
            string strFilePath = "";

            string Selection2 = "";
            string CompanyCodeName = "";
            string path;
            string strDistibutorName = "";
            FileAddToDB FAD = new FileAddToDB();
            DataTable dtErrors = new DataTable();

            dtErrors.Columns.Add("FileName");
            dtErrors.Columns.Add("Error");

            bool isEmptyFile = false;
            bool dt_cur_bool = false;
            string DateFormat = string.Empty;
            FileAddToDB FTDB = new FileAddToDB();


            try
            {
                // As in the rejected variant, user arrives holding the company code and Selection
                // the distributor id; both are moved into locals and cleared.
                CompanyCodeName = user;
                user = "";

                Selection2 = Selection;
                Selection = "";

                //Update Selection Locally
                if (strFolderPath != "")
                    InspectedPath = strFolderPath;

                // The override was assigned to the InspectedPath field, so later calls on this
                // instance, such as ImportADFile_NewBulkInsert, scan the same folder.
                DirectoryInfo mainDir = new DirectoryInfo(InspectedPath);

                path = InspectedPath + "\\" + ImportCompanyName + "_" + CompanyCodeName + "_*.*";

                foreach (FileInfo FileInfoName in mainDir.GetFileSystemInfos(ImportCompanyName + "_" + CompanyCodeName + "_*.*"))
                {
                    isEmptyFile = false;
                    dt_cur_bool = false;
                    FTDB.WriteToLogFile("Import " + FileInfoName.Name.ToString() + " Start Time", DateTime.Now.ToString());


                    DataSet dsFileType = new DataSet();
                    // Format name and date format are fetched again for every file, though they
                    // depend only on the distributor id.
                    OdbcDataAdapter myCommand = new OdbcDataAdapter("SELECT B.NAME,A.DateFormat FROM DistributorFileTypeSettings A, FileTypeMaster B WHERE A.FileType = B.ID AND DISTRIBUTORID=?", conn);
                    myCommand.SelectCommand.Parameters.AddWithValue("@distributorid", Selection2);
                    myCommand.Fill(dsFileType);
                    if (dsFileType.Tables[0].Rows.Count > 0)
                    {
                        strDistibutorName = dsFileType.Tables[0].Rows[0][0].ToString();
                        DateFormat = dsFileType.Tables[0].Rows[0][1].ToString();

                    }

                    strFilePath = InspectedPath + "\\" + FileInfoName.Name.ToString();
                    Selection = Path.GetFileNameWithoutExtension(@strFilePath);
                    // SALE, PURCHASE and ADJUSTMENT get the date pass below; RETAILER and PRODUCT
                    // only the line pass.
                    Selection = Selection.Substring(Selection.LastIndexOf('_') + 1);

                    try
                    {
                        if (!File.Exists(strFilePath))
                        {
                            return dtErrors;
                        }

                        string textLine;

                        StreamReader sr = File.OpenText(strFilePath);

                        DateTime minDate = System.DateTime.Now;
                        DateTime maxDate = System.DateTime.Now;
                        string CurrDate = "";

                        if (Selection == "SALE" || Selection == "PURCHASE" || Selection == "ADJUSTMENT")
                        {
                            while ((textLine = sr.ReadLine()) != null)
                            {
                                try
                                {
                                    //Handling for blank or empty textline
                                    if (textLine.Trim() != "" && textLine.Trim().Length > 25 && !textLine.Contains("DATERANGE"))
                                    {
                                        dt_cur_bool = true;
                                        string strDate;
                                        if (strDistibutorName.ToUpper() == "CSV")
                                        {
                                            string[] company = textLine.Split(new string[] { "\",\"" }, StringSplitOptions.None);
                                            strDate = Convert.ToString(company[1]);
                                        }
                                        else
                                            strDate = textLine.Substring(10, 10);

                                        strDate = strDate.Replace("\"", string.Empty);

                                        // With a DateFormat of dd/MM/yyyy, 25/03/2023 parses to 25
                                        // March 2023 regardless of the machine culture.
                                        DateTime dtVoucherDate = DateTime.ParseExact(strDate, DateFormat, System.Globalization.CultureInfo.InvariantCulture);
                                        if (CurrDate == "")
                                        {
                                            CurrDate = dtVoucherDate.ToString();
                                            minDate = dtVoucherDate;
                                            maxDate = dtVoucherDate;
                                        }
                                        else
                                        {
                                            if (minDate > dtVoucherDate)
                                            {
                                                minDate = dtVoucherDate;
                                            }
                                            if (maxDate < dtVoucherDate)
                                            {
                                                maxDate = dtVoucherDate;
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    dtErrors.Rows.Add(FileInfoName.Name.ToString(), "Error While calculating date -- " + ex.Message);
                                    FTDB.WriteToLogFile("Error while importing " + FileInfoName.Name.ToString() + " while calculating date.", ex.Message);
                                    throw;
                                }
                            }

                            try
                            {

                                try
                                {
                                    conn.Open();
                                    FileAddToDB FAD1 = new FileAddToDB();
                                    if (dt_cur_bool)
                                    {
                                        objCommand.CommandText = "exec prDeleteUnlinkedSales ?,?";
                                        objCommand.Parameters.Clear();
                                        objCommand.Parameters.AddWithValue("@distributorid", Selection2);
                                        objCommand.Parameters.AddWithValue("@filetype", Selection);
                                        objCommand.Connection = conn;
                                        objCommand.CommandTimeout = 0;
                                        FAD1.WriteToLogFile("command::", "Delete Unlinked " + Selection);
                                        objCommand.ExecuteNonQuery();

                                        objCommand.CommandText = "Delete DistributorDeletePeriod where Distributorid=? and FileType = ?";
                                        objCommand.Connection = conn;
                                        objCommand.CommandTimeout = 0;
                                        objCommand.ExecuteNonQuery();

                                        FAD1.WriteToLogFile("command::", "Delete Query " + objCommand.CommandText);

                                        // The period row written here is what the completion
                                        // update after the line pass marks as true.
                                        objCommand.CommandText = "insert into DistributorDeletePeriod values (?,?,?,?,'false')";
                                        objCommand.Parameters.Clear();
                                        objCommand.Parameters.AddWithValue("@distributorid", Selection2);
                                        objCommand.Parameters.AddWithValue("@mindate", minDate.ToString(strCommonDateFormat));
                                        objCommand.Parameters.AddWithValue("@maxdate", maxDate.ToString(strCommonDateFormat));
                                        objCommand.Parameters.AddWithValue("@filetype", Selection);
                                        objCommand.Connection = conn;
                                        objCommand.CommandTimeout = 0;
                                        objCommand.ExecuteNonQuery();

                                        FAD1.WriteToLogFile("command::", "Insert Query " + objCommand.CommandText);

                                        objCommand.CommandText = "exec prDeleteUnlinkedSales ?,?";
                                        objCommand.Parameters.Clear();
                                        objCommand.Parameters.AddWithValue("@distributorid", Selection2);
                                        objCommand.Parameters.AddWithValue("@filetype", Selection);
                                        objCommand.Connection = conn;
                                        objCommand.CommandTimeout = 0;
                                        FAD1.WriteToLogFile("command::", "Delete Unlinked " + Selection);
                                        objCommand.ExecuteNonQuery();
                                    }
                                    else
                                        isEmptyFile = true;

                                    conn.Close();
                                }
                                catch (OdbcException ex)
                                {
                                    FTDB.WriteToLogFile("Error While Deleting data For " + FileInfoName.Name.ToString() + " File", ex.Message);
                                    dtErrors.Rows.Add(FileInfoName.Name.ToString(), "Error While Deleting data For " + Selection + " File");

                                    throw;
                                }
                            }
                            finally
                            {
                                if (conn.State == ConnectionState.Open)
                                    conn.Close();
                            }

                            sr.Close();
                            sr = File.OpenText(strFilePath);
                        }

                        int count = 0;
                        while ((textLine = sr.ReadLine()) != null)
                        {
                            try
                            {
                                try
                                {
                                    conn.Open();
                                    objCommand.Connection = conn;
                                    if (!(textLine.IndexOf("'", 0) == -1))
                                    {
                                        textLine = textLine.Replace("'", "`");
                                    }

                                    if (textLine.IndexOf("\"", 0) != -1 && strDistibutorName.ToUpper() == "CSV")
                                    {
                                        textLine = textLine.Trim();
                                        string[] company = textLine.Split(new string[] { "\",\"" }, StringSplitOptions.None);
                                        textLine = "";
                                        for (int i = 0; i < company.Length; i++)
                                        {
                                            textLine = textLine + "" + company[i].ToString() + ",";
                                        }
                                        // The same flattening of quoted CSV into plain comma text
                                        // as in the rejected variant.
                                        textLine = textLine.Trim().Substring(1, textLine.Length - 3);
                                    }
                                    if (!textLine.Contains("DATERANGE"))
                                    {
                                        if (Selection == "RETAILER")
                                        {
                                            objCommand.CommandText = "prDistributorsCustomer ?,?";
                                        }
                                        else if (Selection == "PRODUCT")
                                        {
                                            objCommand.CommandText = "exec prDistributorsItem ?,?";
                                        }
                                        else if (Selection == "PURCHASE")
                                        {
                                            objCommand.CommandText = "exec prImportPurchase ?,?,?";
                                        }
                                        else if (Selection == "SALE")
                                        {
                                            objCommand.CommandText = "exec prImportSales ?,?,?";
                                        }
                                        else if (Selection == "ADJUSTMENT")
                                        {
                                            objCommand.CommandText = "exec prImportOtherTransaction ?,?,?";
                                        }

                                        objCommand.Parameters.Clear();
                                        objCommand.Parameters.AddWithValue("@line", textLine);
                                        objCommand.Parameters.AddWithValue("@distributorid", Selection2);
                                        if (Selection == "PURCHASE" || Selection == "SALE" || Selection == "ADJUSTMENT")
                                            objCommand.Parameters.AddWithValue("@user", user);
                                        objCommand.CommandTimeout = 0;
                                        objCommand.ExecuteNonQuery();
                                        // count holds the number of lines sent and is logged once
                                        // the file completes.
                                        count++;
                                    }
                                }
                                catch (OdbcException ex)
                                {
                                    OdbcCommand objCommand2 = new OdbcCommand("UPDATE SETTINGS SET NAME='0' where id='IMPORTERROR'", conn);
                                    objCommand2.ExecuteNonQuery();
                                    dtErrors.Rows.Add(FileInfoName.Name.ToString(), "Error while importing " + FileInfoName.Name.ToString() + " for Line --" + textLine + "--");
                                    FTDB.WriteToLogFile("Error while importing " + FileInfoName.Name.ToString() + " for Line ---" + textLine + "---", ex.Message);
                                    isEmptyFile = true;
                                    throw;
                                }
                                catch (Exception ex)
                                {
                                    OdbcCommand objCommand2 = new OdbcCommand("UPDATE SETTINGS SET NAME='0' where id='IMPORTERROR'", conn);
                                    objCommand2.ExecuteNonQuery();
                                    dtErrors.Rows.Add(FileInfoName.Name.ToString(), "Error while importing " + FileInfoName.Name.ToString() + " for Line --" + textLine + "--");
                                    FTDB.WriteToLogFile("Error while importing " + FileInfoName.Name.ToString() + " for Line ---" + textLine + "---", ex.Message);
                                    isEmptyFile = true;
                                    throw;
                                }
                            }
                            finally
                            {
                                if (conn.State == ConnectionState.Open)
                                    conn.Close();
                            }
                        }
                        sr.Close();

                        if (conn.State == ConnectionState.Closed)
                            conn.Open();

                        if (!isEmptyFile)
                        {
                            objCommand.CommandText = "Update DistributorDeletePeriod set IsFileComplete='true' where Distributorid=? and FileType = ?";
                            objCommand.Parameters.Clear();
                            objCommand.Parameters.AddWithValue("@distributorid", Selection2);
                            objCommand.Parameters.AddWithValue("@filetype", Selection);
                            objCommand.Connection = conn;
                            objCommand.CommandTimeout = 0;
                            objCommand.ExecuteNonQuery();
                        }

                        if (conn.State == ConnectionState.Open)
                            conn.Close();

                        if (Selection.StartsWith("SALE"))
                        {
                            if (conn.State == ConnectionState.Closed)
                                conn.Open();
                            OdbcCommand objCommand1 = new OdbcCommand("UPDATE DISTRIBUTORMASTER SET TRANSFERCODE=? WHERE ID=?", conn);
                            objCommand1.Parameters.AddWithValue("@transfercode", DateTime.Today.ToString("dd-MM-yyyy"));
                            objCommand1.Parameters.AddWithValue("@id", Selection2);
                            objCommand1.ExecuteNonQuery();
                            conn.Close();
                        }


                        // The source file is removed only after the copy to OldBackupTxtPath
                        // succeeds.
                        File.Copy(strFilePath, OldBackupTxtPath + "\\" + ImportCompanyName + "_" + CompanyCodeName + "_" + Selection + FileInfoName.Extension, true);
                        File.Delete(strFilePath);
                        FTDB.WriteToLogFile("Count::", Selection + ":" + count.ToString());

                        FTDB.WriteToLogFile("Import " + FileInfoName.Name.ToString() + " End Time", DateTime.Now.ToString());
                    }
                    catch (Exception ex)
                    {
                        FTDB.WriteToLogFile("Error While Importing " + FileInfoName.Name.ToString() + " File", ex.Message);
                        dtErrors.Rows.Add(FileInfoName.Name.ToString(), "Error while importing " + FileInfoName.Name.ToString() + " File " + ex.Message + "--");
                    }
                }

            }
            catch (Exception ex)
            {
                FTDB.WriteToLogFile("Import(NEW) The process failed: {0}", ex.ToString());
                dtErrors.Rows.Add(ImportCompanyName + "_" + CompanyCodeName + "_" + Selection + ".txt", "Import(NEW) The process failed:");
            }
            finally
            {
                if (conn.State == ConnectionState.Open)
                    conn.Close();
            }

            return dtErrors;
        }

        /// <summary>
        /// Returns the 32-character lowercase hex MD5 of input encoded in the system default code
        /// page; each byte becomes two digits through x2, e.g. 0x0A becomes 0a. The value is
        /// compared with FileWiseHashCode to detect changed file content.
        /// </summary>
        private static string getMd5Hash(String input)
        {
            MD5 md5 = MD5.Create();
            byte[] hash = md5.ComputeHash(Encoding.Default.GetBytes(input));
            StringBuilder sBuilder = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                sBuilder.Append(hash[i].ToString("x2"));
            }
            return sBuilder.ToString();
        }

        /// <summary>
        /// Records a FileWiseHashCode row for a sales file still in the inspected folder. It
        /// re-reads settings, parses the file into dt_insert with the reader matching the
        /// distributor's file type, hashes the raw content, and inserts the hash with the voucher
        /// date range unless a row for the same file name and import day already holds the same
        /// hash. When present, trigger trgInsertFileWiseHashCode is disabled around the insert.
        /// Errors inside the main block are logged rather than thrown.
        /// </summary>
        public void ConvertDataTableToStringAndInsertEntry(String fi, string distid, string connectionstring, DateTime dtTodayDate)
        {
            // The local myPath and InspectedPath shadow the fields, so this method works from
            // freshly read settings regardless of overrides applied to the fields.
            string myPath = "";
            string fileType = "";
            String delimiter = "";
            StreamReader sr;


            //Get All Settings Again
            OdbcConnection conn = new OdbcConnection(connectionstring);
            conn.Open();

            OdbcCommand objCommand = new OdbcCommand("select name from settings where id='IMPORTPATH'", conn);
            object scoreObj = objCommand.ExecuteScalar();
            if (scoreObj != null && scoreObj != DBNull.Value)
            {
                myPath = scoreObj.ToString();
                // The logFilePath field is still updated.
                logFilePath = myPath + "\\Log";
            }

            string InspectedPath = "";


            //Backup file check folder
            objCommand = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'InspectedFilePath'", conn);
            scoreObj = objCommand.ExecuteScalar();

            if (scoreObj != null && scoreObj != DBNull.Value)
            {
                InspectedPath = scoreObj.ToString();
            }


            // Joined without a separator, so the InspectedFilePath setting must end with one for
            // this method to find the file; a missing file returns without any entry.
            string strFilePath = InspectedPath + fi.ToString();
            if (!File.Exists(strFilePath))
            {
                conn.Close();
                return;
            }


            try
            {

                // The file type is FileTypeMaster.controlid for the distributor's configured type,
                // compared below with TXT and CSV.
                OdbcCommand objCommand1 = new OdbcCommand("select controlid from FileTypeMaster where ID = (select FileType from DistributorFileTypeSettings where DistributorId= ?)", conn);
                objCommand1.Parameters.AddWithValue("@distributorid", distid);
                scoreObj = objCommand1.ExecuteScalar();
                if (scoreObj != null && scoreObj != DBNull.Value)
                {
                    fileType = scoreObj.ToString();
                }

                ///
                objCommand1 = new OdbcCommand("select  DateFormat from DistributorFileTypeSettings where DistributorId= ?", conn);
                objCommand1.Parameters.AddWithValue("@distributorid", distid);
                scoreObj = objCommand1.ExecuteScalar();
                if (scoreObj != null && scoreObj != DBNull.Value)
                {
                    // Stored in the field because ReadCSVToTable, ReadCSVToTableUNICODE and
                    // returnTableUnicode read it.
                    distDateFormat = scoreObj.ToString();
                }
                ///
                objCommand1 = new OdbcCommand("select name from settings where id='FIELDSEPARATOR'", conn);
                scoreObj = objCommand1.ExecuteScalar();
                if (scoreObj != null && scoreObj != DBNull.Value)
                {
                    // Field separator written into the CSV schema.ini.
                    delimiter = scoreObj.ToString();
                }

                string fileContent = string.Empty;
                string fileEncoding = string.Empty;

                //Read each line and append it to content piece..
                using (sr = new StreamReader(InspectedPath + fi.ToString(), System.Text.Encoding.Default))
                {
                    // The whole file is read once for hashing; this StreamReader constructor
                    // detects a byte-order mark, so CurrentEncoding can differ from the default
                    // code page and decides which reader is used below.
                    fileContent = sr.ReadToEnd();
                    System.Text.Encoding enCodeType = sr.CurrentEncoding;
                    fileEncoding = enCodeType.WebName;

                }

                //Dispose stream reader
                sr.Close();
                sr.Dispose();

                string hashValueInTable = "";
                string caculatedHashValue = "";
                // The hash covers the decoded text, re-encoded in the default code page.
                caculatedHashValue = getMd5Hash(fileContent);

                // TXT uses the fixed-width IN schema; the reader is chosen by comparing the
                // encoding's WebName with Windows-1252.
                if (fileType.ToUpper() == "TXT")
                {
                    //Call above function to create schema.ini file.
                    iniFileCreationIN(InspectedPath, fi);

                    if (fileEncoding == "Windows-1252")
                    {
                        dt_insert = returnTable(InspectedPath, fi.ToString(), distid, "IN");

                    }
                    else
                    {
                        dt_insert = returnTableUnicode(InspectedPath, fi.ToString(), distid, "IN");
                    }
                }
                else if (fileType.ToUpper() == "CSV")
                {

                    // CSV gets a delimited schema with the configured separator.
                    iniFileCreationINCSV(InspectedPath, fi.ToString(), delimiter);

                    if (fileEncoding == "Windows-1252")
                    {
                        dt_insert = ReadCSVToTable(InspectedPath, fi.ToString(), distid);

                    }
                    else
                    {
                        dt_insert = ReadCSVToTableUNICODE(InspectedPath, fi.ToString(), distid);
                    }


                }

                // Up to three leading rows lacking a voucher number or date are dropped, checking
                // the current first row each time: with rows [blank, blank, data, ...] both blanks
                // go and the data row stays. Tables of two rows or fewer are left alone.
                if (dt_insert.Rows.Count > 2)
                {
                    for (int i = 0; i <= 2; i++)
                    {
                        if (dt_insert.Rows.Count > 0)
                            if (dt_insert.Rows[0]["Vouchernumber"].ToString() == "" || dt_insert.Rows[0]["VoucherDate"].ToString() == "")
                                dt_insert.Rows.Remove(dt_insert.Rows[0]);
                    }
                }

                // The same check from the end removes up to three trailing rows without a voucher
                // number or date.
                if (dt_insert.Rows.Count > 2)
                {
                    for (int i = 0; i <= 2; i++)
                    {
                        if (dt_insert.Rows.Count > 0)
                            if (dt_insert.Rows[dt_insert.Rows.Count - 1]["Vouchernumber"].ToString() == "" || dt_insert.Rows[dt_insert.Rows.Count - 1]["VoucherDate"].ToString() == "")
                                dt_insert.Rows.Remove(dt_insert.Rows[dt_insert.Rows.Count - 1]);
                    }
                }

                //Handling for replacing ' with `
                for (int i = 0; i < dt_insert.Rows.Count; i++)
                {
                    // Columns 1, 3 and 4 are voucher number, vendor code and product code by
                    // position in the reader's SELECT; single quotes there become backticks.
                    if (dt_insert.Rows[i][1].ToString().Contains("'"))
                    {
                        dt_insert.Rows[i][1] = dt_insert.Rows[i][1].ToString().Replace("'", "`");
                    }
                    if (dt_insert.Rows[i][3].ToString().Contains("'"))
                    {
                        dt_insert.Rows[i][3] = dt_insert.Rows[i][3].ToString().Replace("'", "`");
                    }
                    if (dt_insert.Rows[i][4].ToString().Contains("'"))
                    {
                        dt_insert.Rows[i][4] = dt_insert.Rows[i][4].ToString().Replace("'", "`");
                    }
                }

                dt_insert.AcceptChanges();

                //Disable Entity Trigger
                string query = "SELECT count(*) FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[trgInsertFileWiseHashCode]') AND type in (N'TR')";

                OdbcCommand cmd = new OdbcCommand(query, conn);
                // Counts the trigger in sys.objects; 0 means it does not exist and the disable
                // step is skipped.
                int count = Convert.ToInt32(cmd.ExecuteScalar());

                //If Found
                if (count > 0)
                {
                    try
                    {

                        string strQuery = "ALTER TABLE FileWiseHashCode DISABLE TRIGGER trgInsertFileWiseHashCode";
                        OdbcCommand tmpOdbcCmd = new OdbcCommand();
                        tmpOdbcCmd.Connection = conn;
                        tmpOdbcCmd.CommandText = strQuery;
                        tmpOdbcCmd.ExecuteNonQuery();
                    }
                    catch (Exception innerEx)
                    {
                        importLog.WriteToLogFile("FileInspection:EntryInFileWiseHashCode()," +
                            "Error while executing trgInsertFileWiseHashCode procedure, " +
                            "Error:" + innerEx.Message, DateTime.Now.ToString());
                    }
                }

                //get hash value from db for this file name
                OdbcCommand objCommand2 = new OdbcCommand("SELECT HASHCODE FROM FileWiseHashCode WHERE FileName = ? and replace(convert(NVARCHAR, lastimportdate, 106), ' ', '/') = ? order by LastImportDate desc", conn);
                objCommand2.Parameters.AddWithValue("@filename", fi.ToString());
                objCommand2.Parameters.AddWithValue("@importdate", dtTodayDate.ToString(strCommonDateFormat));
                scoreObj = objCommand2.ExecuteScalar();

                if (scoreObj != null && scoreObj != DBNull.Value)
                {
                    hashValueInTable = scoreObj.ToString();

                    //if this file hash code value is different then modify this value 
                    //else no need to modify it...
                    if (hashValueInTable != caculatedHashValue)
                    {
                        if (fileContent.Trim() != "")
                        {
                            DateTime dtMinVoucherDate = new DateTime();
                            DateTime dtMaxVoucherDate = new DateTime();

                            for (int i = dt_insert.Rows.Count - 1; i >= 0; i--)
                            {
                                // Iterating backwards keeps indexes valid while removing rows that
                                // lack voucher number, date, vendor code or product code, or have
                                // an empty sale quantity.
                                if (!(dt_insert.Rows[i]["Vouchernumber"].ToString() != "" && dt_insert.Rows[i]["VoucherDate"].ToString() != "" && dt_insert.Rows[i]["vendorcode"].ToString() != "" && dt_insert.Rows[i]["vendorcode"].ToString() != "" && dt_insert.Rows[i]["productcode"].ToString() != "") || dt_insert.Rows[i]["salequantity"].ToString() == "")
                                    dt_insert.Rows.Remove(dt_insert.Rows[i]);
                            }

                            if (dt_insert.Rows.Count > 0)
                            {
                                // Min and max come from DataTable.Compute on voucherdate and are
                                // parsed with DateTime.Parse in the current culture; if no rows
                                // remain they stay at DateTime's default and are written as
                                // 01/Jan/0001.
                                dtMinVoucherDate = DateTime.Parse(dt_insert.Compute("min(voucherdate)", string.Empty).ToString());
                                dtMaxVoucherDate = DateTime.Parse(dt_insert.Compute("max(voucherdate)", string.Empty).ToString());
                            }
                            string strInsertUpdateHashCodeValue = "insert into FileWiseHashCode (FileName,HashCode,DistributorId,LastImportDate,MinDate,MaxDate) values(?,?,?,?,?,?)";

                            objCommand.Connection = conn;
                            objCommand.CommandText = strInsertUpdateHashCodeValue;
                            objCommand.Parameters.Clear();
                            objCommand.Parameters.AddWithValue("@filename", fi.ToString());
                            objCommand.Parameters.AddWithValue("@hashcode", caculatedHashValue);
                            objCommand.Parameters.AddWithValue("@distributorid", distid);
                            objCommand.Parameters.AddWithValue("@lastimportdate", dtTodayDate.ToString(strCommonDateFormat));
                            objCommand.Parameters.AddWithValue("@mindate", dtMinVoucherDate.ToString(strCommonDateFormat));
                            objCommand.Parameters.AddWithValue("@maxdate", dtMaxVoucherDate.ToString(strCommonDateFormat));
                            objCommand.ExecuteNonQuery();

                        }
                        else
                        {
                            // Whitespace-only content gets a row with NULL date bounds.
                            string strInsertUpdateHashCodeValue = "insert into FileWiseHashCode (FileName,HashCode,DistributorId,LastImportDate,MinDate,MaxDate) values(?,?,?,?,NULL,NULL)";
                            objCommand.Connection = conn;
                            objCommand.CommandText = strInsertUpdateHashCodeValue;
                            objCommand.Parameters.Clear();
                            objCommand.Parameters.AddWithValue("@filename", fi.ToString());
                            objCommand.Parameters.AddWithValue("@hashcode", caculatedHashValue);
                            objCommand.Parameters.AddWithValue("@distributorid", distid);
                            objCommand.Parameters.AddWithValue("@lastimportdate", dtTodayDate.ToString(strCommonDateFormat));
                            objCommand.ExecuteNonQuery();
                        }
                    }
                }
                else
                {
                    // No earlier hash for today: the same cleaning and insert as the changed-hash
                    // case.
                    if (fileContent.Trim() != "")
                    {
                        DateTime dtMinVoucherDate = new DateTime();
                        DateTime dtMaxVoucherDate = new DateTime();

                        for (int i = dt_insert.Rows.Count - 1; i >= 0; i--)
                        {
                            if (!(dt_insert.Rows[i]["Vouchernumber"].ToString() != "" && dt_insert.Rows[i]["VoucherDate"].ToString() != "" && dt_insert.Rows[i]["vendorcode"].ToString() != "" && dt_insert.Rows[i]["vendorcode"].ToString() != "" && dt_insert.Rows[i]["productcode"].ToString() != "") || dt_insert.Rows[i]["salequantity"].ToString() == "")
                                dt_insert.Rows.Remove(dt_insert.Rows[i]);
                        }

                        if (dt_insert.Rows.Count > 0)
                        {
                            dtMinVoucherDate = DateTime.Parse(dt_insert.Compute("min(voucherdate)", string.Empty).ToString());
                            dtMaxVoucherDate = DateTime.Parse(dt_insert.Compute("max(voucherdate)", string.Empty).ToString());
                        }
                        string strInsertUpdateHashCodeValue = "insert into FileWiseHashCode (FileName,HashCode,DistributorId,LastImportDate,MinDate,MaxDate) values(?,?,?,?,?,?)";

                        objCommand.Connection = conn;
                        objCommand.CommandText = strInsertUpdateHashCodeValue;
                        objCommand.Parameters.Clear();
                        objCommand.Parameters.AddWithValue("@filename", fi.ToString());
                        objCommand.Parameters.AddWithValue("@hashcode", caculatedHashValue);
                        objCommand.Parameters.AddWithValue("@distributorid", distid);
                        objCommand.Parameters.AddWithValue("@lastimportdate", dtTodayDate.ToString(strCommonDateFormat));
                        objCommand.Parameters.AddWithValue("@mindate", dtMinVoucherDate.ToString(strCommonDateFormat));
                        objCommand.Parameters.AddWithValue("@maxdate", dtMaxVoucherDate.ToString(strCommonDateFormat));
                        objCommand.ExecuteNonQuery();

                    }
                    else
                    {
                        string strInsertUpdateHashCodeValue = "insert into FileWiseHashCode (FileName,HashCode,DistributorId,LastImportDate,MinDate,MaxDate) values(?,?,?,?,NULL,NULL)";
                        objCommand.Connection = conn;
                        objCommand.CommandText = strInsertUpdateHashCodeValue;
                        objCommand.Parameters.Clear();
                        objCommand.Parameters.AddWithValue("@filename", fi.ToString());
                        objCommand.Parameters.AddWithValue("@hashcode", caculatedHashValue);
                        objCommand.Parameters.AddWithValue("@distributorid", distid);
                        objCommand.Parameters.AddWithValue("@lastimportdate", dtTodayDate.ToString(strCommonDateFormat));
                        objCommand.ExecuteNonQuery();
                    }
                }

                //Enable Entity Trigger
                query = "SELECT count(*) FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[trgInsertFileWiseHashCode]') AND type in (N'TR')";
                cmd = new OdbcCommand(query, conn);
                // The trigger's existence is checked again before it is re-enabled.
                count = Convert.ToInt32(cmd.ExecuteScalar());
                if (count > 0)
                {
                    try
                    {
                        string strQuery = "ALTER TABLE FileWiseHashCode ENABLE TRIGGER trgInsertFileWiseHashCode";
                        OdbcCommand tmpOdbcCmd = new OdbcCommand();
                        tmpOdbcCmd.Connection = conn;
                        tmpOdbcCmd.CommandText = strQuery;
                        tmpOdbcCmd.ExecuteNonQuery();
                    }
                    catch (Exception innerEx)
                    {
                        importLog.WriteToLogFile("FileInspection:EntryInFileWiseHashCode()," +
                            "Error while executing trgInsertFileWiseHashCode procedure, " +
                            "Error:" + innerEx.Message, DateTime.Now.ToString());
                    }
                }

                importLog.WriteToLogFile("FileWiseEntry Complete " + fi.ToString(), DateTime.Now.ToString());
                //Clear Memory
                dt_insert.Clear();
                dt_insert.Dispose();

            }
            catch (Exception ex)
            {
                importLog.WriteToLogFile("Exception ", ex.Message);
                importLog.WriteToLogFile("Error", ex.Message + " Line ");
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Reads a delimited file through the ACE 12.0 text provider using the schema.ini written
        /// by iniFileCreationINCSV, with HDR=NO so the first line is data. It returns distributor
        /// id, trimmed keys, quantities, chalan number, a chalandate that falls back to the voucher
        /// date, packing, prst and expiry date, the dates formatted with distDateFormat. Errors are
        /// logged and null is returned.
        /// </summary>
        public DataTable ReadCSVToTable(string path, string fileName, string distid)
        {
            DataTable dataTable = null;

            try
            {
                string connectionString = string.Empty;
                connectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + path + ";Extended Properties='text;HDR=NO;FMT=Delimited';";

                using (OleDbConnection oleDbCon = new OleDbConnection(connectionString))
                {
                    if (oleDbCon.State == ConnectionState.Open) oleDbCon.Close();
                    oleDbCon.Open();
                    // distid and distDateFormat are concatenated into the SQL text; string.Format
                    // then substitutes only the file name for {0}.
                    string sql = string.Format("SELECT '" + distid + "' as distributorid, ltrim(rtrim(Vouchernumber)) as Vouchernumber,Voucherdate,ltrim(rtrim(vendorcode)) as vendorcode,ltrim(rtrim(productcode)) as productcode,salequantity,freequantity,chalannumber,iif(expirydate is null , FORMAT(Voucherdate,'" + distDateFormat + "'), format(expirydate,'" + distDateFormat + "')) as chalandate,packing,prst,format(expirydate,'" + distDateFormat + "') as expirydate FROM [{0}]  ", fileName);

                    // Create new OleDbDataAdapter  
                    OleDbDataAdapter oleDbDaAdapter = new OleDbDataAdapter(sql, connectionString);

                    // Create a DataSet which will hold the data extracted from the file.  
                    DataSet dataset = new DataSet();

                    // Use the Fill method to execute the SQL query and fill the DataSet.  
                    oleDbDaAdapter.Fill(dataset);
                    // The first table of the filled DataSet is returned, with column names from
                    // the aliases in the query.
                    dataTable = dataset.Tables[0];

                }
            }
            catch (Exception ex)
            {
                importLog.WriteToLogFile("inside  ReadCSVToTable exception ", ex.Message);
            }

            return dataTable;

        }


        /// <summary>
        /// Same query over the Jet 4.0 provider with CharacterSet=UNICODE, for files whose encoding
        /// is not reported as Windows-1252; it also appends today's date as lasteditdate.
        /// </summary>
        public DataTable ReadCSVToTableUNICODE(string path, string fileName, string distid)
        {
            DataTable dataTable = null;

            try
            {
                string connectionString = string.Empty;
                connectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + path + ";Extended Properties='text;CharacterSet=UNICODE;HDR=NO;FMT=Delimited';";

                using (OleDbConnection oleDbCon = new OleDbConnection(connectionString))
                {
                    if (oleDbCon.State == ConnectionState.Open) oleDbCon.Close();
                    oleDbCon.Open();
                    string sql = string.Format("SELECT '" + distid + "' as distributorid, ltrim(rtrim(Vouchernumber)) as Vouchernumber,Voucherdate,ltrim(rtrim(vendorcode)) as vendorcode,ltrim(rtrim(productcode)) as productcode,salequantity,freequantity,chalannumber,iif(expirydate is null , FORMAT(Voucherdate,'" + distDateFormat + "'), format(expirydate,'" + distDateFormat + "')) as chalandate,packing,prst,format(expirydate,'" + distDateFormat + "') as expirydate,format(date(),'" + distDateFormat + "') as lasteditdate FROM [{0}]  ", fileName);

                    // Create new OleDbDataAdapter  
                    OleDbDataAdapter oleDbDaAdapter = new OleDbDataAdapter(sql, connectionString);

                    // Create a DataSet which will hold the data extracted from the file.  
                    DataSet dataset = new DataSet();

                    // Use the Fill method to execute the SQL query and fill the DataSet.  
                    oleDbDaAdapter.Fill(dataset);
                    dataTable = dataset.Tables[0];

                }
            }
            catch (Exception ex)
            {
                importLog.WriteToLogFile("inside  ReadCSVToTable exception ", ex.Message);
            }

            return dataTable;

        }

        /// <summary>
        /// Writes a delimited schema.ini for filenm with the given separator, ten typed columns
        /// without widths and dates read as dd/MM/yyyy; like the fixed-width writers it replaces
        /// any schema.ini in dirName.
        /// </summary>
        public void iniFileCreationINCSV(string dirName, string filenm, string delimiter)
        {
            //Create the schema.ini file.
            using (FileStream fs = new FileStream(dirName + "\\schema.ini", FileMode.Create, FileAccess.Write))
            {
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    sw.WriteLine("[" + filenm + "]");
                    sw.WriteLine("ColNameHeader=False");
                    // With a separator of ; this line reads Format=Delimited(;).
                    sw.WriteLine("Format=Delimited(" + delimiter + ")");
                    //dd/mm/yyyy is accurate for the automated process
                    //for manually one check like mm/dd/yyyy/ dd/mm/yyyy for the testfile Feb was normal file with yyyy/dd/mm
                    sw.WriteLine("DateTimeFormat=dd/MM/yyyy");
                    sw.WriteLine("Col1=Vouchernumber Text");
                    sw.WriteLine("Col2=Voucherdate DateTime");
                    sw.WriteLine("Col3=vendorcode Text");
                    sw.WriteLine("Col4=productcode Text");
                    sw.WriteLine("Col5=salequantity Double");
                    sw.WriteLine("Col6=freequantity Double");
                    sw.WriteLine("Col7=chalannumber Text");
                    sw.WriteLine("Col8=expirydate DateTime");
                    sw.WriteLine("Col9=packing Double");
                    sw.WriteLine("col10=prst Double");
                    sw.Close();
                    sw.Dispose();
                }
                fs.Close();
                fs.Dispose();
            }
        }

        /// <summary>
        /// Unicode reader for fixed-width TXT files: the same fields as the transaction branch of
        /// returnTable, but formatted with distDateFormat, given column aliases and filtered only
        /// on a non-null voucher number. Errors are logged and null is returned.
        /// </summary>
        public DataTable returnTableUnicode(string dirName, string fileName, string distid, string Selection)
        {
            DataTable objDataTable = null;

            try
            {
                string SELECTSTR;
                using (OleDbConnection objConnection = new OleDbConnection("Provider=Microsoft.Jet.OleDb.4.0;Data Source=" + dirName + ";Extended Properties=\"Text;CharacterSet=UNICODE;\""))
                {
                    objConnection.Open();

                    SELECTSTR = "SELECT '" + distid + "' as distributorid,ltrim(rtrim(Vouchernumber)) as Vouchernumber,FORMAT(Voucherdate,'" + distDateFormat + "') as Voucherdate,ltrim(rtrim(vendorcode)) as vendorcode,ltrim(rtrim(productcode)) as productcode,salequantity,freequantity,chalannumber,iif(expirydate is null , FORMAT(Voucherdate,'" + distDateFormat + "'), format(expirydate,'" + distDateFormat + "')) as chalandate,packing,prst,format(expirydate,'" + distDateFormat + "') as expirydate,format(date(),'" + distDateFormat + "') as lasteditdate FROM [" + fileName + "] where vouchernumber is not null ";

                    using (OleDbDataAdapter adapter = new OleDbDataAdapter(SELECTSTR, objConnection))
                    {
                        objDataTable = new DataTable("Customer");
                        adapter.Fill(objDataTable);
                    }
                }
            }
            catch (Exception ex)
            {
                importLog.WriteToLogFile("inside  returnTable exception ", ex.Message);
            }
            return objDataTable;
        }

        /// <summary>
        /// Line-by-line import from InspectedPath using prDeleteSales with an MM/dd/yyyy range.
        /// Unlike ImportADFile_New, date and line errors are logged and skipped, so the file is
        /// still moved to backupFilePath afterwards. The parameters are repurposed the same way:
        /// user is the company code, Selection the distributor id.
        /// </summary>
        public DataTable ImportADFile_New_OldImport(string connectionstring, string Selection, string user)
        {
            OdbcConnection conn = new OdbcConnection(connectionstring);
            DataSet dataSet = new DataSet();
            OdbcCommand objCommand = new OdbcCommand();
            FileAddToDB FAD = new FileAddToDB();
            string strFilePath = "";

            string Selection2 = "";
            string CompanyCodeName = "";
            string path;

            string DistributorName = "";
            DataTable dtErrors = new DataTable();

            dtErrors.Columns.Add("FileName");
            dtErrors.Columns.Add("Error");
            FileAddToDB FTDB = new FileAddToDB();


            try
            {
                CompanyCodeName = user;
                user = "";

                Selection2 = Selection;
                Selection = "";

                DirectoryInfo mainDir = new DirectoryInfo(InspectedPath);

                path = InspectedPath + "\\" + ImportCompanyName + "_" + CompanyCodeName + "_*.*";

                foreach (FileInfo FileInfoName in mainDir.GetFileSystemInfos(ImportCompanyName + "_" + CompanyCodeName + "_*.*"))
                {
                    // The connection is opened and closed around the single format lookup for each
                    // file.
                    conn.Open();
                    OdbcCommand myCommand = new OdbcCommand("SELECT B.NAME FROM DistributorFileTypeSettings A, FileTypeMaster B WHERE A.FileType = B.ID AND DISTRIBUTORID=?", conn);
                    myCommand.Parameters.AddWithValue("@distributorid", Selection2);
                    object ScoreObj = myCommand.ExecuteScalar();
                    // A NULL column comes back as DBNull, whose ToString is empty, so the file is
                    // then handled as non-CSV.
                    if (ScoreObj != null)
                    {
                        DistributorName = ScoreObj.ToString();
                    }

                    conn.Close();

                    strFilePath = InspectedPath + "\\" + FileInfoName.Name.ToString();

                    Selection = Path.GetFileNameWithoutExtension(@strFilePath);
                    Selection = Selection.Substring(Selection.LastIndexOf('_') + 1);

                    // A missing file stops the method with the errors collected so far.
                    if (!File.Exists(strFilePath))
                    {
                        return dtErrors;
                    }

                    string textLine;

                    StreamReader sr = File.OpenText(strFilePath);

                    DateTime minDate = System.DateTime.Now;
                    DateTime maxDate = System.DateTime.Now;
                    string CurrDate = "";

                    if (Selection == "SALE" || Selection == "PURCHASE" || Selection == "ADJUSTMENT")
                    {

                        while ((textLine = sr.ReadLine()) != null)
                        {
                            // Lines of 25 characters or less after trimming are ignored for the
                            // range.
                            if (textLine.Trim().Length > 25)
                            {
                                try
                                {
                                    string strDate;
                                    // For CSV the date text is the 12 characters after the first
                                    // comma: in "V1","25/03/2023",... that is the quoted date,
                                    // which becomes 25/03/2023 once the quotes are removed.
                                    if (DistributorName.ToUpper() == "CSV")
                                        strDate = textLine.Substring(textLine.IndexOf(",") + 1, 12);
                                    else
                                        strDate = textLine.Substring(10, 10);
                                    strDate = strDate.Replace("\"", string.Empty);
                                    DateTime dtVoucherDate = new DateTime();
                                    // Exactly ten characters are split positionally as dd?mm?yyyy;
                                    // any other length goes to DateTime.Parse in the current
                                    // culture.
                                    if (strDate.Length == 10)
                                    {
                                        dtVoucherDate = new DateTime(Convert.ToInt32(strDate.Substring(6, 4), 10), Convert.ToInt32(strDate.Substring(3, 2), 10), Convert.ToInt32(strDate.Substring(0, 2), 10));
                                    }
                                    else
                                    {
                                        dtVoucherDate = DateTime.Parse(strDate);
                                    }
                                    if (CurrDate == "")
                                    {
                                        CurrDate = dtVoucherDate.ToString();
                                        minDate = dtVoucherDate;
                                        maxDate = dtVoucherDate;
                                    }
                                    else
                                    {
                                        if (minDate > dtVoucherDate)
                                        {
                                            minDate = dtVoucherDate;
                                        }
                                        if (maxDate < dtVoucherDate)
                                        {
                                            maxDate = dtVoucherDate;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    dtErrors.Rows.Add(FileInfoName.Name.ToString(), "Error While calculating date -- " + ex.Message);
                                    // A bad date is logged and the scan continues, so the range
                                    // covers only the parsable lines.
                                    FTDB.WriteToLogFile("Error while importing " + FileInfoName.Name.ToString() + " while calculating date.", ex.Message);
                                }
                            }
                        }

                        try
                        {
                            conn.Open();
                            FileAddToDB FAD1 = new FileAddToDB();
                            objCommand.CommandText = "exec prDeleteSales ?,?,?,?";
                            objCommand.Parameters.Clear();
                            // If nothing parsed, both bounds stay at the time the file was opened.
                            objCommand.Parameters.AddWithValue("@mindate", minDate.ToString("MM/dd/yyyy"));
                            objCommand.Parameters.AddWithValue("@maxdate", maxDate.ToString("MM/dd/yyyy"));
                            objCommand.Parameters.AddWithValue("@distributorid", Selection2);
                            objCommand.Parameters.AddWithValue("@filetype", Selection);
                            objCommand.Connection = conn;
                            objCommand.CommandTimeout = 0;
                            FAD1.WriteToLogFile("ImportADFile_New_OldImport : command::", "Delete " + Selection);
                            objCommand.ExecuteNonQuery();

                            conn.Close();

                            FAD1.WriteToLogFile("min max date", minDate.ToString() + ":" + maxDate.ToString());
                        }
                        catch (OdbcException ex)
                        {
                            FTDB.WriteToLogFile("Error While Deleting data For " + FileInfoName.Name.ToString() + " File", ex.Message);
                            // A deletion failure is recorded, but the file is still imported.
                            dtErrors.Rows.Add(FileInfoName.Name.ToString(), "Error While Deleting data For " + Selection + " File");

                        }
                        finally
                        {
                            if (conn.State == ConnectionState.Open)
                                conn.Close();
                        }
                        sr.Close();
                        sr = File.OpenText(strFilePath);

                    }

                    int count = 0;

                    while ((textLine = sr.ReadLine()) != null)
                    {
                        try
                        {
                            try
                            {
                                conn.Open();
                                objCommand.Connection = conn;
                                if (!(textLine.IndexOf("'", 0) == -1))
                                {
                                    textLine = textLine.Replace("'", "`");
                                }
                                if (textLine.IndexOf("\"", 0) != -1 && DistributorName.ToUpper() == "CSV")
                                {
                                    string[] company = textLine.Split(new string[] { "\",\"" }, StringSplitOptions.None);
                                    textLine = "";
                                    for (int i = 0; i < company.Length; i++)
                                    {
                                        textLine = textLine + "" + company[i].ToString() + ",";
                                    }
                                    // Same flattening as ImportADFile_New without the Trim
                                    // beforehand: "A","B" splits into two parts, is rejoined with
                                    // a trailing comma into 7 characters, and Substring(1, 4)
                                    // leaves A,B.
                                    textLine = textLine.Substring(1, textLine.Length - 3);
                                }
                                if (Selection == "RETAILER")
                                {
                                    objCommand.CommandText = "prDistributorsCustomer ?,?";
                                }
                                else if (Selection == "PRODUCT")
                                {
                                    objCommand.CommandText = "exec prDistributorsItem ?,?";
                                }
                                else if (Selection == "PURCHASE")
                                {
                                    objCommand.CommandText = "exec prImportPurchase ?,?,?";
                                }
                                else if (Selection == "SALE")
                                {
                                    objCommand.CommandText = "exec prImportSales ?,?,?";
                                }
                                else if (Selection == "ADJUSTMENT")
                                {
                                    objCommand.CommandText = "exec prImportOtherTransaction ?,?,?";
                                }

                                objCommand.Parameters.Clear();
                                objCommand.Parameters.AddWithValue("@line", textLine);
                                objCommand.Parameters.AddWithValue("@distributorid", Selection2);
                                if (Selection == "PURCHASE" || Selection == "SALE" || Selection == "ADJUSTMENT")
                                    objCommand.Parameters.AddWithValue("@user", user);
                                objCommand.CommandTimeout = 0;
                                objCommand.ExecuteNonQuery();
                                count++;
                            }
                            catch (OdbcException ex)
                            {
                                OdbcCommand objCommand2 = new OdbcCommand("UPDATE SETTINGS SET NAME='0' where id='IMPORTERROR'", conn);
                                objCommand2.ExecuteNonQuery();
                                // A line error flags IMPORTERROR and is recorded, then the next
                                // line is tried.
                                FAD.WriteToLogFile("Error ImportADFile_New_OldImport For Distributor:" + Selection2, ex.Message);
                                dtErrors.Rows.Add(FileInfoName.Name.ToString(), "Error while importing " + FileInfoName.Name.ToString() + " for Line --" + textLine + "--");
                            }
                            catch (Exception ex)
                            {
                                OdbcCommand objCommand2 = new OdbcCommand("UPDATE SETTINGS SET NAME='0' where id='IMPORTERROR'", conn);
                                objCommand2.ExecuteNonQuery();
                                importLog.WriteToLogFile("Error ImportADFile_New_OldImport For Distributor:" + Selection2, ex.Message);
                                dtErrors.Rows.Add(FileInfoName.Name.ToString(), "Error while importing " + FileInfoName.Name.ToString() + " for Line --" + textLine + "--");
                            }
                        }
                        finally
                        {
                            if (conn.State == ConnectionState.Open)
                                conn.Close();
                        }
                    }
                    sr.Close();

                    if (Selection.StartsWith("SALE"))
                    {
                        conn.Open();
                        OdbcCommand objCommand1 = new OdbcCommand("UPDATE DISTRIBUTORMASTER SET TRANSFERCODE=? WHERE ID=?", conn);
                        objCommand1.Parameters.AddWithValue("@transfercode", DateTime.Today.ToString("dd-MM-yyyy"));
                        objCommand1.Parameters.AddWithValue("@id", Selection2);
                        objCommand1.ExecuteNonQuery();
                        conn.Close();
                    }

                    // The archive goes to backupFilePath with a backslash added, under the
                    // alias_code_type name.
                    File.Copy(strFilePath, backupFilePath + "\\" + ImportCompanyName + "_" + CompanyCodeName + "_" + Selection + FileInfoName.Extension, true);
                    File.Delete(strFilePath);
                    importLog.WriteToLogFile("ImportADFile_New_OldImport Count::", Selection + ":" + count.ToString());
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("The process failed: {0}", ex.ToString());
                importLog.WriteToLogFile("Error ImportADFile_New_OldImport", ex.Message);
                dtErrors.Rows.Add(ImportCompanyName + "_" + CompanyCodeName + "_" + Selection + ".txt", "Import(NEW) The process failed:");
            }
            finally
            {
                if (conn.State == ConnectionState.Open)
                    conn.Close();
            }

            return dtErrors;
        }

        /// <summary>
        /// Posts linked rows for the newer file types by name: SALE and PURCHASE also run their
        /// batch update procedures unconditionally, ADJUSTMENT only posts, and any other Selection
        /// runs nothing. There is no exception handling, so database errors reach the caller.
        /// </summary>
        public void LinkCustomer_New(string connectionstring, string Selection, string user)
        {
            OdbcConnection conn = new OdbcConnection();
            conn.ConnectionString = connectionstring;
            conn.Open();
            OdbcCommand objCommand = new OdbcCommand();
            objCommand.Connection = conn;

            if (Selection == "SALE")
            {
                objCommand.CommandText = "exec prPostLinkedSales";
                objCommand.CommandTimeout = 0;
                objCommand.ExecuteNonQuery();
                objCommand.CommandText = "exec prUpdateBatchSales ?";
                objCommand.Parameters.AddWithValue("@user", user);
                objCommand.CommandTimeout = 0;
                objCommand.ExecuteNonQuery();
            }
            else if (Selection == "PURCHASE")
            {
                objCommand.CommandText = "insert into supplierlink (code,distributorid,name,targetid) select distinct suppliercode,distributorid,'' as name, '000000000000001' as targetid from vw_LinkedPurchases where supplierid is null";
                // This insert runs with the default command timeout, since CommandTimeout is set
                // to 0 only for the following commands.
                objCommand.ExecuteNonQuery();

                objCommand.CommandText = "exec prPostLinkedPurchases";
                objCommand.CommandTimeout = 0;
                objCommand.ExecuteNonQuery();
                objCommand.CommandText = "exec prUpdateBatchPurchases ?";
                objCommand.Parameters.AddWithValue("@user", user);
                objCommand.CommandTimeout = 0;
                objCommand.ExecuteNonQuery();
            }
            else if (Selection == "ADJUSTMENT")
            {
                objCommand.CommandText = "exec prPostLinkedOtherTransaction";
                objCommand.CommandTimeout = 0;
                objCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs customer linking on the configured connection, first creating the unknown customer
        /// and item when CREATE_AD_PR is true. On failure IMPORTERROR is set to '0'; the connection
        /// is closed only on the success path.
        /// </summary>
        public void getDistributorLink()
        {
            OdbcConnection conn = new OdbcConnection(ConfigurationSettings.AppSettings["ConnectionString"]);
            try
            {

                conn.Open();

                if (boolCREATE_AD_PR) //for creating Unknown Customer and Unknown Item
                {
                    OdbcCommand tmpobjCommand = new OdbcCommand("exec SP_CreateUnkCustomerUnkItem", conn);
                    tmpobjCommand.CommandTimeout = 0;
                    tmpobjCommand.ExecuteNonQuery();
                }

                OdbcCommand objCommand = new OdbcCommand("exec SP_CustomerLink", conn);
                objCommand.CommandTimeout = 0;
                objCommand.ExecuteNonQuery();
                conn.Close();
            }
            catch (Exception ex)
            {
                OdbcCommand objCommand1 = new OdbcCommand("UPDATE SETTINGS SET NAME='0' where id='IMPORTERROR'", conn);
                objCommand1.ExecuteNonQuery();
            }


        }

        /// <summary>
        /// Runs SP_ItemLink without a timeout; exceptions propagate to the caller.
        /// </summary>
        public void getItemLink()
        {
            OdbcConnection conn = new OdbcConnection(ConfigurationSettings.AppSettings["ConnectionString"]);
            OdbcCommand objCommand = new OdbcCommand("exec SP_ItemLink", conn);
            conn.Open();
            objCommand.CommandTimeout = 0;
            objCommand.ExecuteNonQuery();
            conn.Close();
        }

        /// <summary>
        /// Runs prCustomerHistoryLog the same way, without a timeout.
        /// </summary>
        public void getCustomerHistoryLog()
        {
            OdbcConnection conn = new OdbcConnection(ConfigurationSettings.AppSettings["ConnectionString"]);
            OdbcCommand objCommand = new OdbcCommand("exec prCustomerHistoryLog", conn);
            conn.Open();
            objCommand.CommandTimeout = 0;
            objCommand.ExecuteNonQuery();
            conn.Close();
        }

        /// <summary>
        /// Runs one sales update procedure, logging start and finish times; the Selection and user
        /// arguments are not passed to it. A failure sets IMPORTERROR to '0'.
        /// </summary>
        public void BizomUpdateSales(string connectionstring, string Selection, string user)
        {
            bool MaintainBatch = false;
            OdbcConnection CN = new OdbcConnection();
            OdbcCommand CMD = new OdbcCommand();

            try
            {
                CN.ConnectionString = connectionstring;
                CN.Open();

                CMD.Connection = CN;

                importLog.WriteToLogFile(" prImportBizomUpdateSales Started ", DateTime.Now.ToString());

                CMD.CommandText = "exec prImportBizomUpdateSales";
                CMD.CommandTimeout = 0;
                CMD.ExecuteNonQuery();

                importLog.WriteToLogFile(" prImportBizomUpdateSales finished ", DateTime.Now.ToString());
            }
            catch (Exception ex)
            {
                OdbcCommand objCommand = new OdbcCommand("UPDATE SETTINGS SET NAME='0' where id='IMPORTERROR'", CN);
                objCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Checks files in PeriodRejectedDiffPath against the distributor's differential cut-off
        /// date and returns true when a file's voucher range makes it unsuitable for differential
        /// import. Each file is parsed with ReadCSVToTableImporting, and transaction files with no
        /// rows are moved to OldBackupTxtPath. The flag is not reset between files, so with several
        /// files the last one to set it decides. user is the ERP code, Selection the distributor
        /// id.
        /// </summary>
        public bool CreateDataTableAndValidateDiffCutOffDate(string connectionstring, string Selection, string user, DateTime dtTodayDate)
        {
            OdbcConnection conn = new OdbcConnection(connectionstring);
            DataSet dataSet = new DataSet();
            OdbcCommand objCommand = new OdbcCommand();
            string strFilePath = "";

            string Selection2 = "";
            string CompanyCodeName = "";
            string path;
            string strDistibutorName = "";
            DataTable dtErrors = new DataTable();

            dtErrors.Columns.Add("FileName");
            dtErrors.Columns.Add("Error");

            bool isEmptyFile = false;
            bool successDel = false;

            string DateFormat = string.Empty;
            string sqlConnectionString = ConfigurationSettings.AppSettings["SqlConnectionString"].ToString();
            FileAddToDB FTDB = new FileAddToDB();
            int dt_insert_count = 0;

            bool isDiffImport = false;
            string diffCutOffDate = string.Empty;

            bool renameFileSaveInDifferentFolder = false;

            try
            {
                CompanyCodeName = user;
                user = "";

                Selection2 = Selection;
                Selection = "";

                DirectoryInfo mainDir = new DirectoryInfo(PeriodRejectedDiffPath);

                path = PeriodRejectedDiffPath + "\\" + ImportCompanyName + "_" + CompanyCodeName + "_*.*";

                foreach (FileInfo FileInfoName in mainDir.GetFileSystemInfos(ImportCompanyName + "_" + CompanyCodeName + "_*.*"))
                {
                    isEmptyFile = false;
                    successDel = false;

                    conn.Open();
                    // The distributor id is resolved from the ERP code through pdistributor, and
                    // TOP 1 keeps a single settings row.
                    OdbcCommand myCommand = new OdbcCommand("SELECT top 1 B.NAME as NAME, IsDifferentialImport, DiffCutOffDate FROM DistributorFileTypeSettings A, FileTypeMaster B WHERE A.FileType = B.ID AND DISTRIBUTORID=(select distributorid from pdistributor where erpcode=?)", conn);
                    myCommand.Parameters.AddWithValue("@erpcode", CompanyCodeName);

                    OdbcDataReader reader = myCommand.ExecuteReader();
                    while (reader.Read())
                    {
                        if (reader["NAME"] != null)
                        {
                            strDistibutorName = reader["NAME"].ToString();
                        }
                        if (reader["IsDifferentialImport"] != null)
                        {
                            // A NULL column still passes the null check as DBNull; its empty text
                            // makes bool.Parse throw FormatException, which the outer handler
                            // catches, ending the scan.
                            isDiffImport = bool.Parse(reader["IsDifferentialImport"].ToString());
                        }
                        if (reader["DiffCutOffDate"] != null)
                        {
                            diffCutOffDate = reader["DiffCutOffDate"].ToString();
                        }
                    }

                    conn.Close();

                    strFilePath = PeriodRejectedDiffPath + "\\" + FileInfoName.Name.ToString();

                    Selection = Path.GetFileNameWithoutExtension(@strFilePath);
                    Selection = Selection.Substring(Selection.LastIndexOf('_') + 1);

                    if (!File.Exists(strFilePath))
                    {
                        return false;
                    }


                    StreamReader sr = File.OpenText(strFilePath);

                    string textLine = "";

                    if (Selection.StartsWith("SALE") || Selection.StartsWith("ADJUSTMENT"))
                    {
                        // dtColumns must be set before the reader runs, because the reader builds
                        // its table from it.
                        iniFileCreationINCSVImport();
                    }
                    else if (Selection.StartsWith("PURCHASE"))
                    {
                        iniFileCreationDNCSVImport();
                    }
                    else if (Selection.StartsWith("RETAILER"))
                    {
                        iniFileCreationADCSVImport();
                    }
                    else if (Selection.StartsWith("PRODUCT"))
                    {
                        iniFileCreationPRCSVImport();
                    }

                    // For transaction files the reader also sets the minDate and maxDate fields,
                    // but this method recomputes the range from the table.
                    dt_cur = ReadCSVToTableImporting(PeriodRejectedDiffPath, FileInfoName.Name.ToString(), Selection, Selection2);

                    try
                    {
                        if (dt_cur != null)
                        {
                            if (dt_cur.Rows.Count > 0)
                                successDel = true;
                        }
                        sr.Close();

                        if (Selection == "SALE" || Selection == "PURCHASE" || Selection == "ADJUSTMENT")
                        {
                            conn.Open();
                            FileAddToDB FAD1 = new FileAddToDB();

                            if (successDel)
                            {
                                String minDate = "";
                                String maxDate = "";

                                //Calculate minDate and maxDate
                                if (dt_cur.Rows.Count > 0)
                                {
                                    // Voucher dates are text in the table, so they are copied into
                                    // a temporary DateTime column; Compute on text compares
                                    // alphabetically, which would rank 02/Apr/2023 before
                                    // 25/Mar/2023.
                                    dt_cur.Columns.Add("DateStr", typeof(DateTime));
                                    foreach (DataRow row in dt_cur.Rows)
                                    {
                                        DateTime voucherDate = DateTime.Parse(row["voucherdate"].ToString());
                                        row["DateStr"] = voucherDate;
                                    }

                                    // The bounds become dd/MMM/yyyy text, and the temporary column
                                    // is removed so the table keeps its original layout.
                                    minDate = Convert.ToDateTime(dt_cur.Compute("MIN(DateStr)", "").ToString()).ToString(strCommonDateFormat);
                                    maxDate = Convert.ToDateTime(dt_cur.Compute("MAX(DateStr)", "").ToString()).ToString(strCommonDateFormat);
                                    dt_cur.Columns.Remove("DateStr");
                                }

                                DateTime dtMin = new DateTime();
                                DateTime dtMax = new DateTime();


                                if (minDate != "")
                                {
                                    dtMin = DateTime.ParseExact(minDate, strCommonDateFormat, System.Globalization.CultureInfo.InvariantCulture);
                                }
                                if (maxDate != "")
                                {
                                    dtMax = DateTime.ParseExact(maxDate, strCommonDateFormat, System.Globalization.CultureInfo.InvariantCulture);
                                }

                                if (minDate != "" && maxDate != "")
                                {
                                    // Distributors not set for differential import leave the flag
                                    // as it was.
                                    if (isDiffImport)
                                    {
                                        if (diffCutOffDate != "")
                                        {
                                            DateTime diffCDate = DateTime.Parse(diffCutOffDate);

                                            // A cut-off strictly after the earliest date and on or
                                            // before the latest means the file straddles it. With
                                            // a range of 01/Mar to 31/Mar 2023, a cut-off of
                                            // 15/Mar sets the flag; 01/Mar, not after the minimum,
                                            // leaves it unchanged.
                                            if (diffCDate.Date > dtMin.Date && diffCDate.Date <= dtMax.Date)
                                            {
                                                FAD1.WriteToLogFile("validate" + Selection + "File ", "File is not valid for differential import, as data is invalid as per DiffCutOffDate " + diffCDate.ToString(strCommonDateFormat) + ", Import from frontend ");
                                                renameFileSaveInDifferentFolder = true;
                                            }
                                            //If Cutoff is Previous Dt
                                            if (diffCDate.Date > dtMax.Date)
                                            {
                                                //if Cutoff is prev day of maxdt
                                                if (dtMax.AddDays(1).Date == diffCDate.Date)
                                                {
                                                    FAD1.WriteToLogFile("validate" + Selection + "File ", "File is not valid for differential import, as data is invalid as per DiffCutOffDate " + diffCDate.ToString(strCommonDateFormat) + ", Import from frontend ");
                                                    renameFileSaveInDifferentFolder = true;
                                                }
                                                //Normal Diff Import
                                                else
                                                {
                                                    FAD1.WriteToLogFile("validate" + Selection + "File ", "File is not valid for differential import, as data is invalid as per DiffCutOffDate " + diffCDate.ToString(strCommonDateFormat) + ", Import from frontend ");
                                                    // A cut-off more than one day after the latest date
                                                    // clears the flag: with a range ending 31/Mar, a
                                                    // cut-off of 01/Apr sets it (branch above) while
                                                    // 10/Apr clears it.
                                                    renameFileSaveInDifferentFolder = false;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Differential distributors with no cut-off date get
                                            // the flag.
                                            renameFileSaveInDifferentFolder = true;
                                        }
                                    }
                                }


                            }
                            else
                            {
                                // A transaction file without rows is archived and removed here.
                                File.Copy(strFilePath, OldBackupTxtPath + "\\" + ImportCompanyName + "_" + CompanyCodeName + "_" + Selection + FileInfoName.Extension, true);
                                File.Delete(strFilePath);
                                isEmptyFile = true;
                            }

                            conn.Close();
                        }
                    }
                    catch (OdbcException ex)
                    {
                        dtErrors.Rows.Add(FileInfoName.Name.ToString(), "Error While calculating date -- " + ex.Message);
                        FileAddToDB FAD = new FileAddToDB();
                        FAD.WriteToLogFile("Error While Deleting For " + Selection + " File", ex.Message);
                        isEmptyFile = true;
                    }
                    catch (Exception ex)
                    {
                        dtErrors.Rows.Add(FileInfoName.Name.ToString(), "Error While calculating date -- " + ex.Message);
                        FileAddToDB FAD = new FileAddToDB();
                        FAD.WriteToLogFile("Error While Deleting For " + Selection + " File", ex.Message);
                        isEmptyFile = true;
                    }
                    finally
                    {
                        if (conn.State == ConnectionState.Open)
                            conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                dtErrors.Rows.Add("Error ", "Error While calculating date -- " + ex.Message);
                FTDB.WriteToLogFile("Error in file ", Selection + " at Line " + dt_insert_count);
                Console.WriteLine("The process failed: {0}", ex.ToString());
            }
            finally
            {
                if (conn.State == ConnectionState.Open)
                    conn.Close();
            }
            return renameFileSaveInDifferentFolder;
        }

        /// <summary>
        /// Bulk import for files in InspectedPath named &lt;alias&gt;_&lt;code&gt;_&lt;type&gt;.
        /// For each file, dtColumns is set for the type, ReadCSVToTableImporting fills dt_cur and
        /// the minDate/maxDate fields, transaction types reset their unlinked rows and
        /// DistributorDeletePeriod entry, and SqlBulkCopy loads the rows into the table for the
        /// type. Sales files then get their hash entry and TRANSFERCODE; files without errors are
        /// marked complete and moved to OldBackupTxtPath, the others stay.
        /// </summary>
        public DataTable ImportADFile_NewBulkInsert(string connectionstring, string Selection, string user, DateTime dtTodayDate)
        {
            OdbcConnection conn = new OdbcConnection(connectionstring);
            DataSet dataSet = new DataSet();
            OdbcCommand objCommand = new OdbcCommand();
            string strFilePath = "";

            string Selection2 = "";
            string CompanyCodeName = "";
            string path;
            string strDistibutorName = "";
            DataTable dtErrors = new DataTable();

            dtErrors.Columns.Add("FileName");
            dtErrors.Columns.Add("Error");

            bool isEmptyFile = false;
            bool successDel = false;
            string DateFormat = string.Empty;
            string sqlConnectionString = ConfigurationSettings.AppSettings["SqlConnectionString"].ToString();
            FileAddToDB FTDB = new FileAddToDB();
            int dt_insert_count = 0;

            try
            {
                CompanyCodeName = user;
                user = "";

                Selection2 = Selection;
                Selection = "";

                DirectoryInfo mainDir = new DirectoryInfo(InspectedPath);

                path = InspectedPath + "\\" + ImportCompanyName + "_" + CompanyCodeName + "_*.*";

                foreach (FileInfo FileInfoName in mainDir.GetFileSystemInfos(ImportCompanyName + "_" + CompanyCodeName + "_*.*"))
                {
                    isEmptyFile = false;
                    successDel = false;

                    conn.Open();
                    OdbcCommand myCommand = new OdbcCommand("SELECT B.NAME FROM DistributorFileTypeSettings A, FileTypeMaster B WHERE A.FileType = B.ID AND DISTRIBUTORID=?", conn);
                    myCommand.Parameters.AddWithValue("@distributorid", Selection2);

                    object ScoreObj = myCommand.ExecuteScalar();
                    if (ScoreObj != null)
                    {
                        strDistibutorName = ScoreObj.ToString();
                    }

                    conn.Close();

                    strFilePath = InspectedPath + "\\" + FileInfoName.Name.ToString();

                    Selection = Path.GetFileNameWithoutExtension(@strFilePath);
                    Selection = Selection.Substring(Selection.LastIndexOf('_') + 1);

                    if (!File.Exists(strFilePath))
                    {
                        return dtErrors;
                    }


                    StreamReader sr = File.OpenText(strFilePath);

                    string textLine = "";

                    // Selection picks the layout: SALE and ADJUSTMENT share the IN layout,
                    // PURCHASE uses the DN one, RETAILER and PRODUCT their master layouts; any
                    // other type leaves the previous layout in dtColumns.
                    if (Selection.StartsWith("SALE") || Selection.StartsWith("ADJUSTMENT"))
                    {
                        iniFileCreationINCSVImport();
                    }
                    else if (Selection.StartsWith("PURCHASE"))
                    {
                        iniFileCreationDNCSVImport();
                    }
                    else if (Selection.StartsWith("RETAILER"))
                    {
                        iniFileCreationADCSVImport();
                    }
                    else if (Selection.StartsWith("PRODUCT"))
                    {
                        iniFileCreationPRCSVImport();
                    }

                    dt_cur = ReadCSVToTableImporting(InspectedPath, FileInfoName.Name.ToString(), Selection, Selection2);

                    try
                    {
                        if (dt_cur != null)
                        {
                            // A file counts as having data when the parser returned at least one
                            // row; a null table from a parse failure counts as empty.
                            if (dt_cur.Rows.Count > 0)
                                successDel = true;
                        }
                        sr.Close();

                        if (Selection == "SALE" || Selection == "PURCHASE" || Selection == "ADJUSTMENT")
                        {
                            conn.Open();
                            FileAddToDB FAD1 = new FileAddToDB();

                            if (successDel)
                            {
                                objCommand.CommandText = "exec prDeleteUnlinkedSales ?,?";
                                objCommand.Parameters.Clear();
                                objCommand.Parameters.AddWithValue("@distributorid", Selection2);
                                objCommand.Parameters.AddWithValue("@filetype", Selection);
                                objCommand.Connection = conn;
                                objCommand.CommandTimeout = 0;
                                FAD1.WriteToLogFile("command::", "Delete Unlinked " + Selection);
                                objCommand.ExecuteNonQuery();

                                objCommand.CommandText = "Delete DistributorDeletePeriod where Distributorid=? and FileType = ?";
                                objCommand.Connection = conn;
                                objCommand.CommandTimeout = 0;
                                objCommand.ExecuteNonQuery();

                                FAD1.WriteToLogFile("command::", "Delete Query " + objCommand.CommandText);

                                objCommand.CommandText = "insert into DistributorDeletePeriod values (?,?,?,?,'false')";
                                objCommand.Parameters.Clear();
                                objCommand.Parameters.AddWithValue("@distributorid", Selection2);
                                // minDate and maxDate here are the fields set by
                                // ReadCSVToTableImporting just above, not locals.
                                objCommand.Parameters.AddWithValue("@mindate", minDate.ToString(strCommonDateFormat));
                                objCommand.Parameters.AddWithValue("@maxdate", maxDate.ToString(strCommonDateFormat));
                                objCommand.Parameters.AddWithValue("@filetype", Selection);
                                objCommand.Connection = conn;
                                objCommand.CommandTimeout = 0;
                                objCommand.ExecuteNonQuery();

                                FAD1.WriteToLogFile("command::", "Insert Query " + objCommand.CommandText);

                                objCommand.CommandText = "exec prDeleteUnlinkedSales ?,?";
                                objCommand.Parameters.Clear();
                                objCommand.Parameters.AddWithValue("@distributorid", Selection2);
                                objCommand.Parameters.AddWithValue("@filetype", Selection);
                                objCommand.Connection = conn;
                                objCommand.CommandTimeout = 0;
                                FAD1.WriteToLogFile("command::", "Delete Unlinked " + Selection);
                                objCommand.ExecuteNonQuery();
                            }
                            else
                            {
                                // Empty transaction files are archived immediately; isEmptyFile
                                // keeps them from being moved a second time below.
                                File.Copy(strFilePath, OldBackupTxtPath + "\\" + ImportCompanyName + "_" + CompanyCodeName + "_" + Selection + FileInfoName.Extension, true);
                                File.Delete(strFilePath);
                                isEmptyFile = true;
                            }

                            conn.Close();
                        }
                    }
                    catch (OdbcException ex)
                    {
                        dtErrors.Rows.Add(FileInfoName.Name.ToString(), "Error While calculating date -- " + ex.Message);
                        FileAddToDB FAD = new FileAddToDB();
                        FAD.WriteToLogFile("Error While Deleting For " + Selection + " File", ex.Message);
                        // An error marks the file so it is neither completed nor moved, leaving it
                        // for another run.
                        isEmptyFile = true;
                    }
                    catch (Exception ex)
                    {
                        dtErrors.Rows.Add(FileInfoName.Name.ToString(), "Error While calculating date -- " + ex.Message);
                        FileAddToDB FAD = new FileAddToDB();
                        FAD.WriteToLogFile("Error While Deleting For " + Selection + " File", ex.Message);
                        isEmptyFile = true;
                    }
                    finally
                    {
                        if (conn.State == ConnectionState.Open)
                            conn.Close();
                    }
                    try
                    {
                        if (dt_cur != null)
                        {
                            dt_insert_count = dt_cur.Rows.Count;
                            if (dt_cur.Rows.Count > 0)
                            {
                                FileAddToDB FAD1 = new FileAddToDB();
                                // Columns are mapped by ordinal, so the dtColumns order must match
                                // the destination table's column order.
                                SqlBulkCopy bulkCopy = new SqlBulkCopy(sqlConnectionString, SqlBulkCopyOptions.Default);
                                bulkCopy.BatchSize = dt_cur.Rows.Count;

                                if (Selection.StartsWith("SALE"))
                                {
                                    bulkCopy.DestinationTableName = "dbo.unlinkedsales";
                                    FAD1.WriteToLogFile("Import IN File --->> " + FileInfoName.Name.ToString(), DateTime.Now.ToString());
                                }
                                else if (Selection.StartsWith("PURCHASE"))
                                {
                                    bulkCopy.DestinationTableName = "dbo.unlinkedpurchases";
                                    FAD1.WriteToLogFile("Import DN File --->> " + FileInfoName.Name.ToString(), DateTime.Now.ToString());
                                }
                                else if (Selection.StartsWith("ADJUSTMENT"))
                                {
                                    bulkCopy.DestinationTableName = "dbo.unlinkedothertransaction";
                                    FAD1.WriteToLogFile("Import OT File --->> " + FileInfoName.Name.ToString(), DateTime.Now.ToString());
                                }
                                else if (Selection.StartsWith("RETAILER"))
                                {
                                    bulkCopy.DestinationTableName = "dbo.DISTRIBUTORSCUSTOMERMASTER_BULKINSERT";
                                    FAD1.WriteToLogFile("Import AD File --->> " + FileInfoName.Name.ToString(), DateTime.Now.ToString());
                                    // Master rows get the load time in InsertDate, the last column
                                    // of the AD and PR layouts.
                                    for (int ctr = 0; ctr < dt_cur.Rows.Count; ctr++)
                                        dt_cur.Rows[ctr]["InsertDate"] = DateTime.Now;
                                }
                                else if (Selection.StartsWith("PRODUCT"))
                                {
                                    bulkCopy.DestinationTableName = "dbo.DISTRIBUTORSITEMMASTER_BULKINSERT";
                                    FAD1.WriteToLogFile("Import PR File --->> " + FileInfoName.Name.ToString(), DateTime.Now.ToString());
                                    for (int ctr = 0; ctr < dt_cur.Rows.Count; ctr++)
                                        dt_cur.Rows[ctr]["InsertDate"] = DateTime.Now;
                                }

                                bulkCopy.WriteToServer(dt_cur);

                                FTDB.WriteToLogFile("Count::", Selection + ":" + dt_insert_count.ToString());

                            }
                        }
                    }
                    catch (SqlException ex)
                    {
                        dtErrors.Rows.Add(FileInfoName.Name.ToString(), "Error While calculating date -- " + ex.Message);
                        FileAddToDB FAD = new FileAddToDB();
                        FAD.WriteToLogFile("Error While BulkInsert For " + Selection + " File", ex.Message);
                        isEmptyFile = true;
                    }
                    catch (Exception ex)
                    {
                        dtErrors.Rows.Add(FileInfoName.Name.ToString(), "Error While calculating date -- " + ex.Message);
                        FileAddToDB FAD = new FileAddToDB();
                        FAD.WriteToLogFile("Error While BulkInsert For " + Selection + " File", ex.Message);
                        isEmptyFile = true;
                    }

                    if (conn.State == ConnectionState.Closed)
                        conn.Open();

                    if (Selection.StartsWith("SALE"))
                    {
                        if (conn.State == ConnectionState.Closed)
                            conn.Open();
                        // The hash entry runs only when the IsDifferentialImport setting is false,
                        // and before the file is moved, because
                        // ConvertDataTableToStringAndInsertEntry returns early once the file has
                        // left the inspected folder. It also replaces dt_insert and the schema.ini
                        // in that folder.
                        if (IsDiffImport == false)
                        {
                            ConvertDataTableToStringAndInsertEntry(FileInfoName.Name, Selection2, connectionstring, dtTodayDate);
                        }
                        //for updating distributor transfer code
                        OdbcCommand objCommand1 = new OdbcCommand("UPDATE DISTRIBUTORMASTER SET TRANSFERCODE=? WHERE ID=?", conn);
                        objCommand1.Parameters.AddWithValue("@transfercode", DateTime.Today.ToString("dd-MM-yyyy"));
                        objCommand1.Parameters.AddWithValue("@id", Selection2);
                        objCommand1.ExecuteNonQuery();
                    }

                    // Only files that loaded without error are marked complete and archived.
                    if (!isEmptyFile)
                    {
                        objCommand.CommandText = "Update DistributorDeletePeriod set IsFileComplete='true' where Distributorid=? and FileType = ?";
                        objCommand.Parameters.Clear();
                        objCommand.Parameters.AddWithValue("@distributorid", Selection2);
                        objCommand.Parameters.AddWithValue("@filetype", Selection);
                        objCommand.Connection = conn;
                        objCommand.CommandTimeout = 0;
                        objCommand.ExecuteNonQuery();

                        // The archive name alias_code_type.ext overwrites the previous archive of
                        // the same type.
                        File.Copy(strFilePath, OldBackupTxtPath + "\\" + ImportCompanyName + "_" + CompanyCodeName + "_" + Selection + FileInfoName.Extension, true);
                        File.Delete(strFilePath);
                    }


                    if (conn.State == ConnectionState.Open)
                        conn.Close();


                }
            }
            catch (Exception ex)
            {
                dtErrors.Rows.Add("Error ", "Error While calculating date -- " + ex.Message);
                FTDB.WriteToLogFile("Error in file ", Selection + " at Line " + dt_insert_count);
                Console.WriteLine("The process failed: {0}", ex.ToString());
            }
            finally
            {
                if (conn.State == ConnectionState.Open)
                    conn.Close();
            }

            return dtErrors;
        }

        /// <summary>
        /// Loads template files from TemplateImportPath named &lt;alias&gt;_&lt;ERP
        /// code&gt;_TEMPLATE&lt;id&gt;.&lt;ext&gt;. For each file it looks up the template table
        /// and distributor id, creates the table through prCreateTemplateTable when
        /// INFORMATION_SCHEMA does not list it, builds dtColumns from the template's columns,
        /// parses the file, bulk-copies rows into &lt;table&gt;_BULKINSERT and runs
        /// SP_DistributorTemplatePosting. The file is then moved to WholeFileBackupPath with a
        /// timestamp suffix.
        /// </summary>
        public DataTable ImportFile_TemplateInsert(string connectionstring, string Selection, string user)
        {
            OdbcConnection conn = new OdbcConnection(connectionstring);
            DataSet dataSet = new DataSet();
            OdbcCommand objCommand = new OdbcCommand();

            string strFilePath = "";
            string Selection2 = "";
            string CompanyCodeName = "";
            string path;
            string strDistibutorId = "";
            string strDistId = "";
            DataTable dtErrors = new DataTable();

            dtErrors.Columns.Add("FileName");
            dtErrors.Columns.Add("Error");

            bool isEmptyFile = false;
            bool successDel = false;
            string DateFormat = string.Empty;
            string sqlConnectionString = ConfigurationSettings.AppSettings["SqlConnectionString"].ToString();
            FileAddToDB FTDB = new FileAddToDB();
            int dt_insert_count = 0;
            string templateId = "";
            int RecCount = 0;
            string TemplateTable = "";
            try
            {
                CompanyCodeName = user;
                user = "";

                Selection = "";

                DirectoryInfo mainDir = new DirectoryInfo(TemplateImportPath);

                path = TemplateImportPath + "\\" + ImportCompanyName + "_*_TEMPLATE*.*";

                foreach (FileInfo FileInfoName in mainDir.GetFileSystemInfos(ImportCompanyName + "_*_TEMPLATE*.*"))
                {
                    isEmptyFile = false;
                    successDel = false;
                    strDistId = "";
                    TemplateTable = "";

                    strFilePath = TemplateImportPath + "\\" + FileInfoName.Name.ToString();

                    Selection2 = Path.GetFileNameWithoutExtension(@strFilePath);
                    string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(@strFilePath);
                    // For X_C01_TEMPLATE7.txt: removing X_ leaves C01_TEMPLATE7, the ERP code is
                    // C01 (the text before the next underscore), Selection2 becomes TEMPLATE7 and
                    // the template id 7.
                    strDistibutorId = Selection2.Replace(ImportCompanyName + "_", "");
                    strDistibutorId = strDistibutorId.Substring(0, strDistibutorId.IndexOf("_"));
                    Selection2 = Selection2.Substring(Selection2.LastIndexOf('_') + 1);

                    if (!File.Exists(strFilePath))
                    {
                        return dtErrors;
                    }

                    StreamReader sr = File.OpenText(strFilePath);



                    string textLine = "";
                    templateId = Selection2.Replace("TEMPLATE", "");

                    //get template table name here
                    conn.Open();
                    // TemplateNAME is the base name for both the created table and its _BULKINSERT
                    // table.
                    OdbcCommand myCommand = new OdbcCommand("SELECT TemplateNAME FROM templatemaster WHERE ID=?", conn);
                    myCommand.Parameters.AddWithValue("@id", templateId);
                    object ScoreObj = myCommand.ExecuteScalar();
                    if (ScoreObj != null)
                    {
                        TemplateTable = ScoreObj.ToString();
                    }

                    myCommand = new OdbcCommand("SELECT Distributorid FROM Pdistributor WHERE erpcode=?", conn);
                    myCommand.Parameters.AddWithValue("@erpcode", strDistibutorId);
                    ScoreObj = myCommand.ExecuteScalar();
                    if (ScoreObj != null)
                    {
                        strDistId = ScoreObj.ToString();
                    }

                    myCommand = new OdbcCommand("SELECT count(*) " +
                                                "FROM INFORMATION_SCHEMA.tables " +
                                                "WHERE TABLE_NAME = ? ", conn);
                    myCommand.Parameters.AddWithValue("@tablename", TemplateTable);
                    ScoreObj = myCommand.ExecuteScalar();

                    if (ScoreObj != null)
                    {
                        RecCount = int.Parse(ScoreObj.ToString());
                    }


                    // A count of 0 means no table of that name is listed, so prCreateTemplateTable
                    // is called with the name before loading.
                    if (RecCount == 0)
                    {
                        objCommand.CommandText = "exec prCreateTemplateTable ?";
                        objCommand.Parameters.Clear();
                        objCommand.Parameters.AddWithValue("@tablename", TemplateTable);
                        objCommand.Connection = conn;
                        objCommand.CommandTimeout = 0;
                        objCommand.ExecuteNonQuery();
                    }

                    conn.Close();

                    // Opens its own connection from the configured ConnectionString to load the
                    // template's column list into dtColumns.
                    iniFileCreationTemplateCSVImport(templateId);


                    // The distributor id found through pdistributor is prefixed to every line as
                    // the first column.
                    dt_cur = ReadCSVToTableTemplateImporting(TemplateImportPath, FileInfoName.Name.ToString(), Selection2, strDistId);


                    try
                    {
                        if (dt_cur != null)
                        {
                            if (dt_cur.Rows.Count > 0)
                                successDel = true;
                        }
                        sr.Close();
                    }
                    catch (OdbcException ex)
                    {
                        dtErrors.Rows.Add(FileInfoName.Name.ToString(), "Error While calculating date -- " + ex.Message);
                        FileAddToDB FAD = new FileAddToDB();
                        FAD.WriteToLogFile("Error While Deleting For " + Selection2 + " File", ex.Message);
                        isEmptyFile = true;
                    }
                    catch (Exception ex)
                    {
                        dtErrors.Rows.Add(FileInfoName.Name.ToString(), "Error While calculating date -- " + ex.Message);
                        FileAddToDB FAD = new FileAddToDB();
                        FAD.WriteToLogFile("Error While Deleting For " + Selection2 + " File", ex.Message);
                        isEmptyFile = true;
                    }
                    finally
                    {
                        if (conn.State == ConnectionState.Open)
                            conn.Close();
                    }
                    try
                    {
                        if (dt_cur != null)
                        {
                            dt_insert_count = dt_cur.Rows.Count;
                            if (dt_cur.Rows.Count > 0)
                            {
                                FileAddToDB FAD1 = new FileAddToDB();
                                SqlBulkCopy bulkCopy = new SqlBulkCopy(sqlConnectionString, SqlBulkCopyOptions.Default);
                                bulkCopy.BatchSize = dt_cur.Rows.Count;

                                // The destination is the template table name plus _BULKINSERT,
                                // mapped by ordinal to the template's column sequence.
                                bulkCopy.DestinationTableName = TemplateTable + "_BULKINSERT";
                                FAD1.WriteToLogFile("Import " + TemplateTable + "_BULKINSERT File --->> " + FileInfoName.Name.ToString(), DateTime.Now.ToString());

                                bulkCopy.WriteToServer(dt_cur);

                                FTDB.WriteToLogFile("Count::", Selection2 + ":" + dt_insert_count.ToString());

                                //need to call a store procedure to post the records in the required table.
                                conn.Open();
                                // Posting runs only when rows were loaded.
                                myCommand = new OdbcCommand("exec SP_DistributorTemplatePosting ?", conn);
                                myCommand.Parameters.AddWithValue("@tablename", TemplateTable);
                                myCommand.CommandTimeout = 0;
                                myCommand.ExecuteNonQuery();
                                conn.Close();
                                FTDB.WriteToLogFile("SP_DistributorTemplatePosting Successful --->> ", DateTime.Now.ToString());
                            }
                        }


                        // The file is archived and deleted even when it produced no rows; the
                        // suffix uses yyyyMMddhhmmss, where hh is the 12-hour clock.
                        File.Copy(strFilePath, WholeFileBackupPath + "\\" + fileNameWithoutExtension + "_" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".TXT", true);
                        File.Delete(strFilePath);
                    }
                    catch (SqlException ex)
                    {
                        dtErrors.Rows.Add(FileInfoName.Name.ToString(), "Error While calculating date -- " + ex.Message);
                        FileAddToDB FAD = new FileAddToDB();
                        FAD.WriteToLogFile("Error While BulkInsert For " + Selection2 + " File", ex.Message);
                        // On failure the file stays in TemplateImportPath.
                        isEmptyFile = true;
                    }
                    catch (Exception ex)
                    {
                        dtErrors.Rows.Add(FileInfoName.Name.ToString(), "Error While calculating date -- " + ex.Message);
                        FileAddToDB FAD = new FileAddToDB();
                        FAD.WriteToLogFile("Error While BulkInsert For " + Selection2 + " File", ex.Message);
                        isEmptyFile = true;
                    }



                }
            }
            catch (Exception ex)
            {
                dtErrors.Rows.Add("Error ", "Error While calculating date -- " + ex.Message);
                FTDB.WriteToLogFile("Error in file ", Selection2 + " at Line " + dt_insert_count);
                Console.WriteLine("The process failed: {0}", ex.ToString());
            }
            finally
            {
                if (conn.State == ConnectionState.Open)
                    conn.Close();
            }

            return dtErrors;
        }

        /// <summary>
        /// Parses a fully quoted CSV file into a table of string columns copied from dtColumns,
        /// prefixing each line with the distributor id. Lines not starting with a double quote,
        /// empty ones included, and lines with more fields than columns are logged and skipped; a
        /// read failure keeps the rows gathered so far.
        /// </summary>
        public DataTable ReadCSVToTableTemplateImporting(string path, string fileName, string Selection, string distid)
        {
            DataTable dataTable = null;
            FileAddToDB FAD = new FileAddToDB();
            try
            {
                string connectionString = string.Empty;

                //need to get server dateformat
                DateTime dtnow = new DateTime(1900, 1, 1);
                string serverDefaultDate = dtnow.ToString(strServerdateFormat, System.Globalization.CultureInfo.InvariantCulture);


                // Sets the shared delimiter field to a double quote, making the split token below
                // quote-comma-quote.
                delimiter = "\"";

                DataTable dt_csv_file = new DataTable();

                string textLine = null;
                int Col;

                for (Col = 0; Col < dtColumns.Columns.Count; Col++)
                {
                    dt_csv_file.Columns.Add(dtColumns.Columns[Col].ColumnName.ToString());
                }

                string todayDateString;

                DateTime dtToday = DateTime.Now;
                dtToday = dtToday.Date;
                dtToday = Convert.ToDateTime(dtToday.ToString());

                todayDateString = dtToday.ToString(strCommonDateFormat);

                try
                {

                    using (StreamReader sr = File.OpenText(path + "\\" + fileName))
                    {
                        string min_date = "";
                        while ((textLine = sr.ReadLine()) != null)
                        {
                            try
                            {
                                if (textLine.Substring(0, 1) == "\"")
                                {
                                    textLine = textLine.Trim();
                                    // With distid D, "a","b" becomes "D","a","b", then loses its
                                    // outer quotes and splits into D, a and b.
                                    textLine = "\"" + distid + "\"," + textLine;
                                    //remove first and last ""
                                    textLine = textLine.Substring(1, textLine.Length - 2);
                                    //Handling for replacing ' with `
                                    textLine = textLine.Replace("'", "`");
                                    string[] strInsertFile = textLine.Split(new string[] { delimiter + "," + delimiter }, StringSplitOptions.None);

                                    if (strInsertFile.Length > 0)
                                    {
                                        DataRow workrow = dt_csv_file.NewRow();
                                        // Assigning ItemArray fills columns by position; an array
                                        // longer than the column count throws, and the handler
                                        // below skips the line.
                                        workrow.ItemArray = strInsertFile;
                                        dt_csv_file.Rows.Add(workrow);
                                    }
                                }
                                else
                                {
                                    throw new Exception();
                                }
                            }
                            catch (Exception ex)
                            {
                                FAD.WriteToLogFile("Error in file ", Selection + " at Line " + textLine);
                                FAD.WriteToLogFile("Exception ", ex.Message);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    FAD.WriteToLogFile("Error in file ", Selection + " at Line " + textLine);
                }

                dt_csv_file.AcceptChanges();
                dataTable = dt_csv_file;
            }
            catch (Exception ex)
            {
                FAD.WriteToLogFile("Error while reading file : ", ex.Message);
            }

            return dataTable;

        }

        /// <summary>
        /// Parses a quoted CSV file into a table with dtColumns' layout for the bulk imports. Each
        /// accepted line is prefixed with the distributor id and suffixed with today's date, plus
        /// further defaults for transaction files, then split on quote-comma-quote and added as a
        /// row; transaction files also update minDate and maxDate. Quantities and prices are then
        /// normalised, placeholder chalan dates replaced and date columns rewritten to dd/MMM/yyyy.
        /// Errors are logged per line; null is returned only when the whole method fails.
        /// </summary>
        public DataTable ReadCSVToTableImporting(string path, string fileName, string Selection, string distid)
        {
            DataTable dataTable = null;
            FileAddToDB FAD = new FileAddToDB();
            try
            {
                string connectionString = string.Empty;

                //need to get server dateformat
                DateTime dtnow = new DateTime(1900, 1, 1);
                // Replacement for blank chalan dates: 1 Jan 1900 formatted with the caller-set
                // strServerdateFormat; while that field is empty the invariant general format
                // applies, giving 01/01/1900 00:00:00.
                string serverDefaultDate = dtnow.ToString(strServerdateFormat, System.Globalization.CultureInfo.InvariantCulture);


                delimiter = "\"";

                DataTable dt_csv_file = new DataTable();

                string textLine = null;
                int Col;

                for (Col = 0; Col < dtColumns.Columns.Count; Col++)
                {
                    dt_csv_file.Columns.Add(dtColumns.Columns[Col].ColumnName.ToString());
                }

                string todayDateString;

                DateTime dtToday = DateTime.Now;
                dtToday = dtToday.Date;
                // todayDateString is today's date as dd/MMM/yyyy, e.g. 25/Mar/2023 in an English
                // culture.
                dtToday = Convert.ToDateTime(dtToday.ToString());

                todayDateString = dtToday.ToString(strCommonDateFormat);

                try
                {

                    using (StreamReader sr = File.OpenText(path + "\\" + fileName))
                    {
                        string min_date = "";
                        while ((textLine = sr.ReadLine()) != null)
                        {
                            try
                            {
                                // Only lines starting with a quote and not containing DATERANGE
                                // become rows; a DATERANGE line is skipped silently, while other
                                // lines throw into the per-line handler and are logged.
                                if (textLine.Substring(0, 1) == "\"" && !textLine.Contains("DATERANGE"))
                                {
                                    if (Selection == "SALE" || Selection == "PURCHASE" || Selection == "ADJUSTMENT")
                                    {
                                        // Takes 11 characters after the first quote-comma-quote:
                                        // in "V1","25/03/2023",... that is 25/03/2023 plus the
                                        // closing quote, which the next line removes.
                                        string CheckDate = textLine.Substring(textLine.IndexOf("\",\"") + 3, 11);
                                        CheckDate = CheckDate.Replace("\"", string.Empty);
                                        DateTime dtVoucherDate = new DateTime();
                                        if (CheckDate.Length == 10)
                                        {
                                            // Ten characters are split positionally as dd?mm?yyyy;
                                            // other lengths use DateTime.Parse in the current
                                            // culture, and a failure drops the whole line.
                                            dtVoucherDate = new DateTime(Convert.ToInt32(CheckDate.Substring(6, 4), 10), Convert.ToInt32(CheckDate.Substring(3, 2), 10), Convert.ToInt32(CheckDate.Substring(0, 2), 10));
                                        }
                                        else
                                        {
                                            dtVoucherDate = DateTime.Parse(CheckDate);
                                        }


                                        // min_date marks the first dated line of this call, which
                                        // seeds both fields, so once a date is found earlier
                                        // files' ranges no longer count.
                                        if (min_date == "")
                                        {
                                            min_date = dtVoucherDate.ToString();
                                            minDate = dtVoucherDate;
                                            maxDate = dtVoucherDate;
                                        }
                                        else
                                        {
                                            if (minDate > dtVoucherDate)
                                            {
                                                minDate = dtVoucherDate;
                                            }
                                            if (maxDate < dtVoucherDate)
                                            {
                                                maxDate = dtVoucherDate;
                                            }
                                        }
                                    }

                                    textLine = textLine.Trim();
                                    // Adds the distributor id in front and today's date as an
                                    // extra quoted field at the end: "V1",... becomes
                                    // "D","V1",...,"25/Mar/2023".
                                    textLine = "\"" + distid + "\"," + textLine + ",\"" + todayDateString + "\"";

                                    if (Selection.StartsWith("IN") ||
                                        Selection.Contains("SALE") ||
                                        Selection.StartsWith("DN") ||
                                        Selection.Contains("PURCHASE") ||
                                        Selection.StartsWith("OT") ||
                                        Selection.Contains("ADJUSTMENT"))
                                    {
                                        // Transaction files get today's date again plus three "0"
                                        // fields, filling the trailing columns by position.
                                        textLine = textLine + ",\"" + todayDateString + "\",\"0\",\"0\",\"0\"";
                                    }

                                    // Drops the leading and trailing quote so that splitting on
                                    // quote-comma-quote yields clean values.
                                    textLine = textLine.Substring(1, textLine.Length - 2);

                                    // RETAILER lines merge the third and fourth source fields into
                                    // one name. For D","C1","Name","Last","rest, the 4th comma
                                    // ends the prefix D","C1","Name","Last, its 3rd comma splits
                                    // that into D","C1","Name and Last, and the line is rebuilt as
                                    // D","C1","Name Last","rest; an empty fourth field leaves the
                                    // name alone. This relies on no commas inside those first
                                    // fields.
                                    if (Selection.StartsWith("RETAILER"))
                                    {
                                        //Get the index of "," and save in chalan number
                                        int n = IndexOf(textLine, ',', 4);
                                        string chalanNumber = textLine.Substring(0, n - 2);
                                        //Now calculate and get invoice no
                                        int n1 = IndexOf(chalanNumber, ',', 3);
                                        string invoice = (chalanNumber.Substring(0, n1 - 2));
                                        string lastname = (chalanNumber.Substring(n1 + 1, chalanNumber.Length - n1 - 1));

                                        string lineStart = "";

                                        if (lastname != "")
                                            lineStart = invoice + " " + lastname + "\",";
                                        else
                                            lineStart = invoice + lastname + "\",";

                                        string reamainingString = (textLine.Substring(n + 1, textLine.Length - n - 1));

                                        textLine = lineStart + "\"" + reamainingString;
                                    }


                                    //Handling for replacing ' with `
                                    textLine = textLine.Replace("'", "`");
                                    string[] strInsertFile = textLine.Split(new string[] { delimiter + "," + delimiter }, StringSplitOptions.None);

                                    if (strInsertFile.Length > 0)
                                    {
                                        DataRow workrow = dt_csv_file.NewRow();
                                        workrow.ItemArray = strInsertFile;
                                        dt_csv_file.Rows.Add(workrow);
                                    }
                                }
                                else
                                {
                                    if (!textLine.Contains("DATERANGE"))
                                        throw new Exception();
                                }
                            }
                            catch (Exception ex)
                            {
                                FAD.WriteToLogFile("Error in file ", Selection + " at Line " + textLine);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    FAD.WriteToLogFile("Error in file ", Selection + " at Line " + textLine);
                }

                if (Selection.StartsWith("IN") ||
                    Selection.Contains("SALE") ||
                    Selection.StartsWith("DN") ||
                    Selection.Contains("PURCHASE") ||
                    Selection.StartsWith("OT") ||
                    Selection.Contains("ADJUSTMENT"))
                {
                    for (int r = 0; r < dt_csv_file.Rows.Count; r++)
                    {
                        // Quantities get four decimals and prst two, parsed in the current
                        // culture: 5 becomes 5.0000, 12.5 becomes 12.50 and an empty prst 0.00. A
                        // non-numeric value throws to the outer handler, and the method returns
                        // null.
                        if (dt_csv_file.Rows[r]["salequantity"].ToString() != "")
                            dt_csv_file.Rows[r]["salequantity"] = string.Format("{0:0.0000}", Convert.ToDouble(dt_csv_file.Rows[r]["salequantity"].ToString()));
                        if (dt_csv_file.Rows[r]["freequantity"].ToString() != "")
                            dt_csv_file.Rows[r]["freequantity"] = string.Format("{0:0.0000}", Convert.ToDouble(dt_csv_file.Rows[r]["freequantity"].ToString()));
                        if (dt_csv_file.Rows[r]["prst"].ToString() != "")
                            dt_csv_file.Rows[r]["prst"] = string.Format("{0:0.00}", Convert.ToDouble(dt_csv_file.Rows[r]["prst"].ToString()));
                        else
                            dt_csv_file.Rows[r]["prst"] = string.Format("{0:0.00}", Convert.ToDouble("0"));
                        // Blank or placeholder chalan dates, such as an empty value, zero, bare
                        // separators or a midnight time fragment, are replaced with
                        // serverDefaultDate.
                        switch (dt_csv_file.Rows[r]["chalandate"].ToString())
                        {
                            case "":
                                dt_csv_file.Rows[r]["chalandate"] = serverDefaultDate;
                                break;
                            case "12:00:00 A":
                                dt_csv_file.Rows[r]["chalandate"] = serverDefaultDate;
                                break;
                            case "0         ":
                                dt_csv_file.Rows[r]["chalandate"] = serverDefaultDate;
                                break;
                            case "  /  /    ":
                                dt_csv_file.Rows[r]["chalandate"] = serverDefaultDate;
                                break;
                            case "12:00:00 AM":
                                dt_csv_file.Rows[r]["chalandate"] = serverDefaultDate;
                                break;
                            case "0":
                                dt_csv_file.Rows[r]["chalandate"] = serverDefaultDate;
                                break;
                            case "/  /":
                                dt_csv_file.Rows[r]["chalandate"] = serverDefaultDate;
                                break;
                            case "-  -":
                                dt_csv_file.Rows[r]["chalandate"] = serverDefaultDate;
                                break;
                        }
                    }
                }
                else if (Selection.StartsWith("PR") || Selection.Contains("PRODUCT"))
                {
                    for (int r = 0; r < dt_csv_file.Rows.Count; r++)
                    {
                        // Product rows are given status 1.
                        dt_csv_file.Rows[r]["status"] = "1";
                    }
                }
                else if (Selection.StartsWith("SALE") ||
                    Selection.StartsWith("PURCHASE") ||
                    Selection.StartsWith("ADJUSTMENT"))
                {
                    for (int r = 0; r < dt_csv_file.Rows.Count; r++)
                    {
                        dt_csv_file.Rows[r]["distributorid"] = distid;
                    }
                }




                for (int r = 0; r < dt_csv_file.Rows.Count; r++)
                {
                    for (int c = 0; c < dt_csv_file.Rows[r].ItemArray.Length; c++)
                    {
                        // Voucherdate, chalandate and ExpiryDate values (column names matched
                        // exactly) that fit strDistDateFormat are rewritten as dd/MMM/yyyy; with
                        // format dd-MM-yyyy, 05-03-2023 becomes 05/Mar/2023 in an English culture.
                        // Values that do not fit are left as they are.
                        if (dt_csv_file.Columns[c].ColumnName == "Voucherdate")
                        {
                            string Date = dt_csv_file.Rows[r][c].ToString();


                            DateTime dt;
                            if (DateTime.TryParseExact(
                                         Date,
                                         strDistDateFormat,
                                         System.Globalization.CultureInfo.InvariantCulture,
                                         System.Globalization.DateTimeStyles.None,
                                         out dt))
                            {

                                dt_csv_file.Rows[r][c] = dt.ToString(strCommonDateFormat);
                            }
                        }
                        if (dt_csv_file.Columns[c].ColumnName == "chalandate")
                        {
                            string Date = dt_csv_file.Rows[r][c].ToString();


                            DateTime dt;
                            if (DateTime.TryParseExact(
                                         Date,
                                         strDistDateFormat,
                                         System.Globalization.CultureInfo.InvariantCulture,
                                         System.Globalization.DateTimeStyles.None,
                                         out dt))
                            {

                                dt_csv_file.Rows[r][c] = dt.ToString(strCommonDateFormat);
                            }
                        }
                        if (dt_csv_file.Columns[c].ColumnName == "ExpiryDate")
                        {
                            string Date = dt_csv_file.Rows[r][c].ToString();


                            DateTime dt;
                            if (DateTime.TryParseExact(
                                         Date,
                                         strDistDateFormat,
                                         System.Globalization.CultureInfo.InvariantCulture,
                                         System.Globalization.DateTimeStyles.None,
                                         out dt))
                            {

                                dt_csv_file.Rows[r][c] = dt.ToString(strCommonDateFormat);
                            }
                        }
                    }
                }

                dt_csv_file.AcceptChanges();
                dataTable = dt_csv_file;
            }
            catch (Exception ex)
            {
                FAD.WriteToLogFile("Error while reading file : ", ex.Message);
            }

            return dataTable;

        }

        /// <summary>
        /// Returns the 1-based position of the n-th occurrence of c in s, that is the 0-based index
        /// plus one: for a,b,c and n 2 it returns 4. With fewer than n occurrences it returns
        /// s.Length, and with none at all -1.
        /// </summary>
        private int IndexOf(string s, char c, int n)
        {
            int count = 0, position = 0;

            foreach (char q in s)
            {
                count++;
                if (q == c) position++;
                if (position == n) break;
            }

            if (position == 0) count = -1;

            return count;
        }

        /// <summary>
        /// Product layout for the bulk path: distributorid first, then code, name, bpc, status (set
        /// to 1 by the parser) and InsertDate, stamped before the bulk copy.
        /// </summary>
        public void iniFileCreationPRCSVImport()
        {
            dtColumns.Columns.Clear();

            dtColumns.Columns.Add("distributorid");
            dtColumns.Columns.Add("code");
            dtColumns.Columns.Add("name");
            dtColumns.Columns.Add("bpc");
            dtColumns.Columns.Add("status");
            dtColumns.Columns.Add("InsertDate");
        }

        /// <summary>
        /// Customer layout for the bulk path; InsertDate comes last and is filled just before the
        /// bulk copy.
        /// </summary>
        public void iniFileCreationADCSVImport()
        {
            dtColumns.Columns.Clear();

            dtColumns.Columns.Add("distributorid");
            dtColumns.Columns.Add("code");
            dtColumns.Columns.Add("name");
            dtColumns.Columns.Add("licencetype");
            dtColumns.Columns.Add("licncenumber");
            dtColumns.Columns.Add("pincode");
            dtColumns.Columns.Add("address");
            dtColumns.Columns.Add("InsertDate");
        }

        /// <summary>
        /// Purchase layout of 16 columns, identical in order to the sales layout; the parser's
        /// appended values fill the trailing columns by position.
        /// </summary>
        public void iniFileCreationDNCSVImport()
        {
            dtColumns.Columns.Clear();

            dtColumns.Columns.Add("distributorid");
            dtColumns.Columns.Add("Vouchernumber");
            dtColumns.Columns.Add("Voucherdate");
            dtColumns.Columns.Add("vendorcode");
            dtColumns.Columns.Add("productcode");
            dtColumns.Columns.Add("salequantity");
            dtColumns.Columns.Add("freequantity");
            dtColumns.Columns.Add("chalannumber");
            dtColumns.Columns.Add("chalandate");
            dtColumns.Columns.Add("packing");
            dtColumns.Columns.Add("prst");
            dtColumns.Columns.Add("ExpiryDate");
            dtColumns.Columns.Add("LastEditDate");
            dtColumns.Columns.Add("PriceListId");
            dtColumns.Columns.Add("Rate");
            dtColumns.Columns.Add("Value");
        }

        /// <summary>
        /// Sales and adjustment layout of 16 columns, in the order the destination tables receive
        /// them by ordinal.
        /// </summary>
        public void iniFileCreationINCSVImport()
        {
            dtColumns.Columns.Clear();

            dtColumns.Columns.Add("distributorid");
            dtColumns.Columns.Add("Vouchernumber");
            dtColumns.Columns.Add("Voucherdate");
            dtColumns.Columns.Add("vendorcode");
            dtColumns.Columns.Add("productcode");
            dtColumns.Columns.Add("salequantity");
            dtColumns.Columns.Add("freequantity");
            dtColumns.Columns.Add("chalannumber");
            dtColumns.Columns.Add("chalandate");
            dtColumns.Columns.Add("packing");
            dtColumns.Columns.Add("prst");
            dtColumns.Columns.Add("ExpiryDate");
            dtColumns.Columns.Add("LastEditDate");
            dtColumns.Columns.Add("PriceListId");
            dtColumns.Columns.Add("Rate");
            dtColumns.Columns.Add("Value");
        }

        /// <summary>
        /// Replaces dtColumns with the template's column names in Sequence order. FOR XML PATH
        /// concatenates them into one string with a trailing comma, and SUBSTRING from position 0
        /// returns at most 3999 characters; after trimming and splitting, code,name,qty, gives
        /// code, name and qty. With no template columns the result is NULL and dtColumns keeps its
        /// previous layout.
        /// </summary>
        public void iniFileCreationTemplateCSVImport(string strTemplateId)
        {
            string strTemplateColumns = "";

            OdbcConnection conn = new OdbcConnection(ConfigurationSettings.AppSettings["ConnectionString"]);
            conn.Open();

            OdbcCommand ObjCmd = new OdbcCommand("SELECT SUBSTRING((SELECT ColumnName + ',' FROM templatedetails,templatemaster where templatemaster.Id=TemplateDetails.TemplateMasterId and templatemaster.Id=? ORDER BY Sequence FOR XML PATH('')),0,4000)", conn);
            ObjCmd.Parameters.AddWithValue("@templateid", strTemplateId);
            object ScoreObj = ObjCmd.ExecuteScalar();
            if (ScoreObj != null && ScoreObj != DBNull.Value)
            {
                strTemplateColumns = ScoreObj.ToString();
                strTemplateColumns = strTemplateColumns.Substring(0, strTemplateColumns.Length - 1);

                string[] Columns = strTemplateColumns.Split(new Char[] { ',' });

                dtColumns.Columns.Clear();

                for (int i = 0; i < Columns.Length; i++)
                {
                    dtColumns.Columns.Add(Columns[i]);
                }
            }
            conn.Close();
        }

        /// <summary>
        /// Product layout without the distributorid column, unlike iniFileCreationPRCSVImport.
        /// </summary>
        public void iniFileCreationPRCSV()
        {
            dtColumns.Columns.Clear();

            dtColumns.Columns.Add("code");
            dtColumns.Columns.Add("name");
            dtColumns.Columns.Add("bpc");
            dtColumns.Columns.Add("status");
            dtColumns.Columns.Add("InsertDate");
        }

        /// <summary>
        /// Runs SP_CustomerLinkDiff with the day embedded as literal text formatted with the
        /// invariant culture, e.g. exec SP_CustomerLinkDiff '05/Mar/2023'.
        /// </summary>
        public void getDistributorLinkBulkInsert(DateTime dtToday)
        {

            OdbcConnection conn = new OdbcConnection(ConfigurationSettings.AppSettings["ConnectionString"]);

            OdbcCommand objCommand = new OdbcCommand("exec SP_CustomerLinkDiff '" + dtToday.ToString(strCommonDateFormat, System.Globalization.CultureInfo.InvariantCulture) + "'", conn);
            conn.Open();
            objCommand.CommandTimeout = 0;
            objCommand.ExecuteNonQuery();
            conn.Close();


        }

        /// <summary>
        /// Item counterpart, running SP_ItemLinkDiff with the same invariant date literal and no
        /// timeout.
        /// </summary>
        public void getItemLinkBulkInsert(DateTime dtToday)
        {
            OdbcConnection conn = new OdbcConnection(ConfigurationSettings.AppSettings["ConnectionString"]);

            OdbcCommand objCommand = new OdbcCommand("exec SP_ItemLinkDiff '" + dtToday.ToString(strCommonDateFormat, System.Globalization.CultureInfo.InvariantCulture) + "'", conn);
            conn.Open();
            objCommand.CommandTimeout = 0;
            objCommand.ExecuteNonQuery();
            conn.Close();
        }
    }
}
