/*
 * Runs an unattended batch job from the Load event of a form that has no controls. It reads
 * switches from a settings table over ODBC, builds the favourite-report tables, and closes the
 * application when the run finishes or when any step throws. createPostFavouriteXML turns lists
 * from objImpXml into DataTables, passes them to a SQL Server stored procedure as table-valued
 * parameters, and returns the procedure's rows. Load then hands those rows to tmi, along with the
 * dtFav and dtFavUsers fields that createPostFavouriteXML filled. When the criteria-engine switch
 * is on, createAreaXML and createCustClassXML write one area-tree XML file and one customer-class
 * XML file per user, using SearchRecord for readers on their own connections and SqlQuote for
 * values spliced into SQL text.
 */
using System;
using System.IO;
using System.Data;
using System.Diagnostics;
using System.Drawing.Printing;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using CallaTo;

namespace SolbeRio
{
    public class frmSelsalixFavoriteReport : System.Windows.Forms.Form
    {
        /// <summary>
        /// Helpers from the CallaTo namespace: favouriteLog takes the progress and error messages,
        /// tmi receives the finished tables, and objImpXml supplies the favourite report and user
        /// lists.
        /// </summary>
        FileAddToDB favouriteLog = new FileAddToDB();
        TestMailImport tmi = new TestMailImport();
        ImportXmlData objImpXml = new ImportXmlData();

        /// <summary>
        /// Shared ODBC connection opened in Load; createPostFavouriteXML replaces it with a new
        /// one, and the three builders close it in their finally blocks, which createCustClassXML
        /// relies on before calling Open.
        /// </summary>
        private OdbcConnection conn;
        /// <summary>
        /// ODBC connection string from the ConnectionString app setting, reused by
        /// createPostFavouriteXML and for the per-user reader queries.
        /// </summary>
        private String ConString;
        /// <summary>
        /// Raw text of the CRITERIAENGINE setting; isCriteriaEngine holds its bool.Parse result and
        /// decides whether the two tree XML builders run.
        /// </summary>
        private string CriteriaEngine = "";
        private bool isCriteriaEngine;

        /// <summary>
        /// Left empty, so the treeImgs\ paths built below resolve against the process's current
        /// working directory.
        /// </summary>
        string xmlFilePath = "";
        /// <summary>
        /// Each tree builder assigns a fresh writer for each file it writes and closes it after
        /// WriteEndDocument.
        /// </summary>
        XmlTextWriter xmlWriterCustClass;
        XmlTextWriter xmlWriterArea;
        /// <summary>
        /// Used only to create an empty file when one is missing; it is closed right after
        /// creation.
        /// </summary>
        static System.IO.FileStream  writer;

        /// <summary>
        /// Folder read from the SAPLMAILERPATH setting in createPostFavouriteXML; both
        /// PostFavouriteReports XML files are written under it.
        /// </summary>
        string strSAPLMailerPath = "";

        /// <summary>
        /// dtFav and dtFavUsers are filled by createPostFavouriteXML and read again by Load for
        /// InsertDashBoard, so that call has to come after it.
        /// </summary>
        DataTable dtFav;
        DataTable dtFavUsers;
        /// <summary>
        /// Starts as an empty 11-column table and is replaced by the stored procedure's result set;
        /// createPostFavouriteXML returns it.
        /// </summary>
        DataTable dtPostFav;

        /// <summary>
        /// Trimmed NAME of the CurrentSalesFavouriteDashboard setting; the flag below is true only
        /// when this text is exactly "1".
        /// </summary>
        string strCurrentSalesFavouriteDashboard = string.Empty;
        private bool isCurrentSalesFavouriteDashboard;

        /// <summary>
        /// Stays null because InitializeComponent adds no components; Dispose checks for that.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Only builds the form; all the work starts from the Load handler wired in
        /// InitializeComponent.
        /// </summary>
        public frmSelsalixFavoriteReport()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Drives the whole run in a fixed order: settings, favourite tables, handing rows to tmi,
        /// the optional dashboard insert, the optional tree XML files, then exit. Any exception
        /// that reaches the catch is logged and also ends the application, so the steps after it
        /// are skipped.
        /// </summary>
        private void frmSelsalixFavoriteReport_Load(object sender, EventArgs e)
        {
            try
            {
                favouriteLog.WriteToFavLogFile("SolbeRio started ", System.DateTime.Now.ToString());

                // A missing ConnectionString key makes ToString throw, which ends the run through
                // the catch below.
                ConString = System.Configuration.ConfigurationSettings.AppSettings["ConnectionString"].ToString();
                conn = new OdbcConnection(ConString);
                conn.Open();

                OdbcDataReader reader;
                OdbcCommand cmd = new OdbcCommand("select name from settings where id='CRITERIAENGINE'", conn);
                // With no CRITERIAENGINE row, the NAME lookup after Read throws, which ends the
                // run through the catch.
                reader = cmd.ExecuteReader(); reader.Read();
                CriteriaEngine = reader["NAME"].ToString();
                reader.Close();
                favouriteLog.WriteToFavLogFile("After CriteriaEngine setting fetch  " + CriteriaEngine, System.DateTime.Now.ToString());
                // bool.Parse accepts only true or false in any letter case, with surrounding
                // spaces ignored; other text such as "1" throws and ends the run.
                isCriteriaEngine = bool.Parse(CriteriaEngine);

                cmd = new OdbcCommand("select name from settings where id='CurrentSalesFavouriteDashboard'", conn);
                reader = cmd.ExecuteReader(); reader.Read();
                // HasRows covers the case where the setting row is absent; the dashboard flag then
                // stays false instead of the lookup throwing.
                if (reader != null && reader.HasRows)
                {
                    strCurrentSalesFavouriteDashboard = reader["NAME"].ToString().Trim();
                    favouriteLog.WriteToFavLogFile("After CurrentSalesFavouriteDashboard setting fetch  " + strCurrentSalesFavouriteDashboard, System.DateTime.Now.ToString());

                    if (strCurrentSalesFavouriteDashboard != null && strCurrentSalesFavouriteDashboard.Length > 0)
                    {
                        // Only the exact text "1" turns the dashboard insert on; "true" or "01"
                        // leave it off.
                        if (strCurrentSalesFavouriteDashboard == "1")
                        {
                            isCurrentSalesFavouriteDashboard = true;

                        }
                        else
                        {
                            isCurrentSalesFavouriteDashboard = false;
                        }

                      
                    }
                    else
                    {
                        isCurrentSalesFavouriteDashboard = false;
                    }
                }
                else
                {
                    isCurrentSalesFavouriteDashboard = false;
                }
                reader.Close();


               
                favouriteLog.WriteToFavLogFile("After setting fetch  ", System.DateTime.Now.ToString());
                favouriteLog.WriteToFavLogFile("Before  dtFinalFav", System.DateTime.Now.ToString());

                // Also fills dtFav and dtFavUsers as a side effect. If it returns null, the
                // Rows.Count call below throws and control goes straight to the catch.
                DataTable dtFinalFav = createPostFavouriteXML();
               
                favouriteLog.WriteToFavLogFile("after  dtFinalFav", System.DateTime.Now.ToString());
                  
                favouriteLog.WriteToFavLogFile("after  dtFinalFav:" + dtFinalFav.Rows.Count.ToString(), System.DateTime.Now.ToString());

                // Receives the rows returned by the stored procedure, or the empty column-only
                // table when that step failed, together with "Excel" and five empty strings.
                tmi.processDataUsingPostTableXML("Excel", "", "", "", "", "", dtFinalFav);
               

               favouriteLog.WriteToFavLogFile("Completed processDataUsingPostTableXML ", System.DateTime.Now.ToString());

                // Uses the dtFav and dtFavUsers fields left by createPostFavouriteXML, so this
                // must run after it.
                if (isCurrentSalesFavouriteDashboard)
                {
                    // Current Sales Favourite Dashboard table insert
                    tmi.InsertDashBoard(dtFav, dtFavUsers);
                    favouriteLog.WriteToFavLogFile("Completed InsertDashBoard ", System.DateTime.Now.ToString());
                }


                // createAreaXML runs first and createCustClassXML second; by then conn has been
                // closed by the earlier finally blocks, which createCustClassXML needs before it
                // calls Open.
                if (isCriteriaEngine)
                {
                    createAreaXML();
                    createCustClassXML();
                   
                }
              
                favouriteLog.WriteToFavLogFile("Completed GenerateCharts ", System.DateTime.Now.ToString());
                
                favouriteLog.WriteToFavLogFile("--- Exit Application ---", System.DateTime.Now.ToString());
                favouriteLog.WriteToFavLogFile("  ", "  ");
                              
                favouriteLog.WriteToFavLogFile("SolbeRio ended ", System.DateTime.Now.ToString());

                // Ends the message loop started by Application.Run, so the process finishes
                // without waiting for the user.
                Application.Exit();
               
            }
            catch (Exception ex)
            {
                // Logs the message and, when present, the full inner exception text, then exits
                // the same way as a normal run.
                favouriteLog.WriteToFavLogFile("frmSelsalixFavoriteReport_Load", ex.Message + " " + (ex.InnerException != null ? ex.InnerException.ToString() : ""));
                Application.Exit();
            }

        }
        
        /// <summary>
        /// Builds a table named after T with one column per public instance property, then one row
        /// per item holding the property values in that same order. Columns are added without a
        /// type, so each is typed as string. An empty list gives a table with columns and no rows.
        /// For example, two items of a class with properties Id and Name give a 2-column, 2-row
        /// table.
        /// </summary>
        public DataTable ToDataTable<T>(List<T> items)
        {
            DataTable dataTable = new DataTable(typeof(T).Name);
            //Get all the properties
            System.Reflection.PropertyInfo[] Props = typeof(T).GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            // Column order follows the order GetProperties returns, which .NET does not guarantee.
            // These tables go to the stored procedure as table-valued parameters, whose columns
            // SQL Server matches by position.
            foreach (System.Reflection.PropertyInfo prop in Props)
            {
                //Setting column names as Property names
                dataTable.Columns.Add(prop.Name);
            }
            foreach (T item in items)
            {
                // Indexes into the same Props array, so each value lands in the column created for
                // its property.
                var values = new object[Props.Length];
                for (int i = 0; i < Props.Length; i++)
                {
                    //inserting property values to datatable rows
                    values[i] = Props[i].GetValue(item, null);
                }
                dataTable.Rows.Add(values);
            }
            //Finally return the result
            return dataTable;
        }
           



        /// <summary>
        /// Reopens conn, reads the mailer folder, and turns the two favourite lists into dtFav and
        /// dtFavUsers. It then writes an empty PostFavouriteReports.xml, runs
        /// dbo.prPostFavouriteReport with both tables, and writes the procedure's rows to
        /// PostFavouriteReportsExec.xml. The return value depends on how far the method got: the
        /// procedure's rows on success, the empty column-only table if the SQL step fails, or the
        /// previous dtPostFav (null on the first call) if anything fails before that table is
        /// built.
        /// </summary>
        public DataTable createPostFavouriteXML()
        {
            try
            {
               
                // Closes the connection opened by Load, then opens a fresh one from the same
                // string.
                conn.Close();
                conn = new OdbcConnection(ConString);
                conn.Open();
                OdbcCommand cmd = new OdbcCommand("select name from settings where id='SAPLMAILERPATH'", conn);
                // ExecuteScalar gives null when the row is missing, so ToString throws and the
                // outer catch returns dtPostFav unchanged.
                strSAPLMailerPath = cmd.ExecuteScalar().ToString();

                //Write Favourite XML.
                List<ImportXmlData.FavouriteReport> objListMaster = objImpXml.ReadToFavouriteReportXml();

                // Stored in fields because Load reads dtFav and dtFavUsers again for the dashboard
                // insert.
                dtFav = this.ToDataTable(objListMaster);

                //WriteFavouriteUsersXML.

                List<ImportXmlData.FavouriteReportUsers> objListMasterFU = objImpXml.ReadToFavouriteReportUsersXml();

                dtFavUsers = this.ToDataTable(objListMasterFU);

                // Built and written before the stored procedure runs, so PostFavouriteReports.xml
                // is produced even if the procedure fails later.
                dtPostFav = new DataTable("POSTFAVOURITEREPORTS");
               
                //Id,cdate,Script,Format,Executed,ExecutedOn,OutputFileName,MailTo,CopyFileTo
                dtPostFav.Columns.Add("Id");
                dtPostFav.Columns.Add("cdate");
                dtPostFav.Columns.Add("script");
                dtPostFav.Columns.Add("format");
                dtPostFav.Columns.Add("Executed");
                dtPostFav.Columns.Add("ExecutedOn");
                dtPostFav.Columns.Add("Outputfilename");
                dtPostFav.Columns.Add("mailto");
                dtPostFav.Columns.Add("copyfileto");
                dtPostFav.Columns.Add("SendMailAs");
                // Current Sales Favourite Dashboard column
                dtPostFav.Columns.Add("ControlId");
                // The table has columns but no rows at this point, so the file carries no row
                // elements.
                dtPostFav.WriteXml(strSAPLMailerPath + "//PostFavouriteReports.xml");

                // Favourite Data Load Stored Procedure
                SqlConnection sqlConn;
                SqlCommand cmdSL;
                DataSet ds = new DataSet();
                // A missing SQLConnectionString key throws here, outside the inner try, so the
                // outer catch handles it and the method returns the empty column-only table.
                string ConStringSQL = System.Configuration.ConfigurationSettings.AppSettings["SQLConnectionString"].ToString();
                try
                {

                    sqlConn = new SqlConnection(ConStringSQL);
                    cmdSL = new SqlCommand("dbo.prPostFavouriteReport", sqlConn);
                    // A CommandTimeout of 0 lets the procedure run with no time limit; the same
                    // value is set again before Fill.
                    cmdSL.CommandTimeout = 0;
                    cmdSL.CommandText = "dbo.prPostFavouriteReport";
                    cmdSL.CommandType = CommandType.StoredProcedure;
                    favouriteLog.WriteToFavLogFile("executeSalesStoredProcedure", "Before Setting Store Procedure Parameter");
                    // Structured parameters send dtFav and dtFavUsers as table-valued parameters,
                    // so each table's columns have to line up with the table types the procedure
                    // declares.
                    cmdSL.Parameters.Add(new SqlParameter("@Fav", SqlDbType.Structured, 2000, ParameterDirection.Input.ToString()));
                    cmdSL.Parameters["@Fav"].Value = dtFav;
                   
                    cmdSL.Parameters.Add(new SqlParameter("@FavUsers", SqlDbType.Structured, 2000, ParameterDirection.Input.ToString()));
                    cmdSL.Parameters["@FavUsers"].Value = dtFavUsers;
                   
                    sqlConn.Open();
                    cmdSL.CommandTimeout = 0;
                    // This log line is written before the procedure runs; execution actually
                    // happens inside sda.Fill below.
                    favouriteLog.WriteToFavLogFile("executeSalesStoredProcedure", "After Executing Store Procedure For User ");

                    SqlDataAdapter sda = new SqlDataAdapter();
                    sda.SelectCommand = cmdSL;
                    sda.SelectCommand.CommandTimeout = 0;

                    // Fill runs the procedure and loads its first result set into a table named
                    // POSTFAVOURITEREPORTS. If no result set comes back, Tables[0] throws, the
                    // catch logs it, and dtPostFav remains the empty table.
                    sda.Fill(ds, "POSTFAVOURITEREPORTS");

                    // Update PostFavouriteReports.

                    dtPostFav = ds.Tables[0];
                    // Reached only when a result set came back; this file holds the same rows that
                    // Load then passes to tmi.
                    dtPostFav.WriteXml(strSAPLMailerPath + "//PostFavouriteReportsExec.xml");
                }
                catch (Exception ex)
                {
                    // Errors from the stored-procedure step are only logged; the method still
                    // returns whatever dtPostFav holds at that point.
                    favouriteLog.WriteToFavLogFile("Error While Creating Favourite Xml  ", ex.Message + ex.StackTrace);
                }

                finally
                {
                    // Closes the ODBC connection this method reopened, leaving it closed for the
                    // tree builders that follow.
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                }
            }
         
            catch (Exception ex)
            {
                favouriteLog.WriteToFavLogFile("createPostFavouriteXML", ex.Message + " " + (ex.InnerException != null ? ex.InnerException.ToString() : ""));
            }

            return dtPostFav;
        }


        /// <summary>
        /// For each user of type 1 or 2, writes treeImgs\{Id}Area.XML. The tree has an Area root
        /// holding a Mumbai RelInst node. Under that node sit a Retail Area1 node with Subzone and
        /// OctroiZone children and an Institution RelInst node with Area1 children. These are
        /// followed by one RelInst per subgroup whose id equals the NIM setting. A file is written
        /// only for users whose area level is 1 to 7, and any exception stops the loop.
        /// </summary>
        public void createAreaXML()
        {

            string strQuery = "";
            string ConnectionString = "";
            OdbcDataReader rec, recsm, recinst;
            // InstId defaults to two single quotes so that not in (...) stays a valid list when
            // the INSTITUTIONID setting is absent; the setting's own text is spliced in unquoted,
            // as stored.
            string AreaID = ""; string LevelID = ""; string InstId = "''"; string othersMumbai = "";
            string asmid = "";
            // Index 0 gets the ASMRETAIL value and index 1 the ASMINSTITUTION value; both are
            // passed to fnGetUserChildren to restrict customers to those served under them.
            string[] nParentId = new string[2];

            try
            {
                strQuery = "select Id from usermaster where type in ('2','1') order by id";
                // The user list is read on its own connection through SearchRecord, so it stays
                // readable while conn1 runs the per-user lookups.
                recinst = SearchRecord(ConString, strQuery);
                OdbcConnection conn1 = new OdbcConnection(System.Configuration.ConfigurationSettings.AppSettings["ConnectionString"]);
                string areaid = "";

                conn1.Open();
                OdbcCommand cmdarea = new OdbcCommand("select name from settings where id = 'AREAIDFORXML'", conn1);
                // A missing AREAIDFORXML row makes ExecuteScalar return null and ToString throw,
                // so no Area file is written for any user.
                areaid = cmdarea.ExecuteScalar().ToString();

                // For each setting, a missing row keeps the default: an empty string, null in
                // nParentId, or the two quotes in InstId. A row whose Name is DBNull gives an
                // empty string.
                cmdarea = new OdbcCommand("select name from settings where id = 'AREAIDFORXML'", conn1); if (cmdarea.ExecuteScalar() != null) areaid = cmdarea.ExecuteScalar().ToString();
                cmdarea = new OdbcCommand("select Name from settings where id = 'ASMRETAIL'", conn1); if (cmdarea.ExecuteScalar() != null) nParentId[0] = cmdarea.ExecuteScalar().ToString();
                cmdarea = new OdbcCommand("select Name from settings where id = 'NIM'", conn1); if (cmdarea.ExecuteScalar() != null) asmid = cmdarea.ExecuteScalar().ToString();
                cmdarea = new OdbcCommand("select Name from settings where id = 'OTHERSMUMBAI'", conn1); if (cmdarea.ExecuteScalar() != null) othersMumbai = cmdarea.ExecuteScalar().ToString();
                cmdarea = new OdbcCommand("select Name from settings where id = 'ASMINSTITUTION'", conn1); if (cmdarea.ExecuteScalar() != null) nParentId[1] = cmdarea.ExecuteScalar().ToString();
                cmdarea = new OdbcCommand("select Name from settings where id = 'INSTITUTIONID'", conn1); if (cmdarea.ExecuteScalar() != null) InstId = cmdarea.ExecuteScalar().ToString();
                while (recinst.Read())
                {
                    // For example, user Id 42 gets treeImgs\42Area.XML.
                    string pathArea = "treeImgs\\" + recinst["Id"].ToString() + "Area.XML";

                    //Create XML File by Empty content and then write the Conent 
                    if (System.IO.File.Exists(xmlFilePath + pathArea) == false)
                    {
                        writer = System.IO.File.Create(xmlFilePath + pathArea);
                        writer.Close();
                    }

                    ConnectionString = System.Configuration.ConfigurationSettings.AppSettings["ConnectionString"];

                    if (recinst["Id"].ToString() != "" || recinst["Id"].ToString() != null)
                    {

                        // A missing usermaster row makes ExecuteScalar return null and ToString
                        // throw, ending the loop; a DBNull areaid gives an empty AreaID and
                        // therefore no level.
                        OdbcCommand cmd1 = new OdbcCommand("select areaid from usermaster where id = ?", conn1); cmd1.Parameters.AddWithValue("@id", recinst["Id"].ToString()); AreaID = cmd1.ExecuteScalar().ToString();
                    }

                    // Reset for each user so that a level from the previous user is never reused.
                    LevelID = "";
                    if (AreaID != "")
                    {
                        // An AreaID equal to 000000000000001 takes its level from the AREALEVEL1ID
                        // setting; any other id looks up its levelid in areatree.
                        if (AreaID == "000000000000001")
                        {
                            OdbcCommand cmd2 = new OdbcCommand("select name from settings where id = 'AREALEVEL1ID'", conn1);
                            LevelID = cmd2.ExecuteScalar().ToString();
                        }
                        else
                        {
                            OdbcCommand cmd2 = new OdbcCommand("select levelid from areatree where areaid = ?", conn1);
                            cmd2.Parameters.AddWithValue("@areaid", AreaID);
                            LevelID = cmd2.ExecuteScalar().ToString();
                        }

                    }

                    // int.Parse throws on non-numeric text such as "L3", which ends the whole
                    // loop. "3" passes, while "0" or "8" skip this user and leave the file as it
                    // was.
                    if (LevelID != "" && (int.Parse(LevelID) >= 1) && (int.Parse(LevelID) <= 7))
                    {
                        //Write the XML File

                        xmlWriterArea = new XmlTextWriter(xmlFilePath + pathArea, null);

                        xmlWriterArea.WriteStartDocument();
                        xmlWriterArea.WriteWhitespace("\n");
                        xmlWriterArea.WriteStartElement("Area");
                        xmlWriterArea.WriteAttributeString("value", "0");
                        xmlWriterArea.WriteWhitespace("\n");

                        // The Mumbai node stays open until after the Institution node, so Retail
                        // and Institution both end up as its children.
                        xmlWriterArea.WriteStartElement("RelInst");
                        xmlWriterArea.WriteAttributeString("name", "Mumbai");
                        xmlWriterArea.WriteAttributeString("value", areaid);
                        xmlWriterArea.WriteAttributeString("parentid", "0");
                        xmlWriterArea.WriteWhitespace("\n");

                        xmlWriterArea.WriteStartElement("Area1");
                        xmlWriterArea.WriteAttributeString("name", "Retail");
                        xmlWriterArea.WriteAttributeString("value", nParentId[0]);
                        xmlWriterArea.WriteAttributeString("parentid", areaid);
                        xmlWriterArea.WriteWhitespace("\n");
                        // For Retail existing Subgroup write
                        strQuery = "select * from subgroupmaster where id not in ('" + SqlQuote(othersMumbai) + "') and id in (select distinct zoneid from VW_CUSTOMERAREATREE where areaid in (select subgroupid from customerdetails where groupid='AREA' and customerid in (select CustomerId from customerdivisionsalesman where userid in (select usercode from fnGetUserChildren('" + SqlQuote(nParentId[0]) + "')))) and areaid in (select areacode from fnGetAreaChildren('" + SqlQuote(AreaID) + "')))";

                        // Retail subzones are subgroups, other than the OTHERSMUMBAI one, whose
                        // zones hold areas of customers served under ASMRETAIL and that lie within
                        // the subtree of this user's AreaID; SqlQuote doubles quotes in each
                        // spliced value.
                        rec = SearchRecord(ConnectionString, strQuery);

                        while (rec.Read())
                        {
                            // For Retail existing Subgroup write
                            string SubZoneName = rec["Name"].ToString();
                            string SubZoneId = rec["Id"].ToString();

                            // One Subzone element per retail subgroup; it is closed only after its
                            // octroi zones, so they nest inside it.
                            xmlWriterArea.WriteStartElement("Subzone");
                            xmlWriterArea.WriteAttributeString("name", SubZoneName);
                            xmlWriterArea.WriteAttributeString("value", SubZoneId);
                            xmlWriterArea.WriteAttributeString("parentid", nParentId[0]);
                            xmlWriterArea.WriteWhitespace("\n");
                            xmlWriterArea.WriteWhitespace("\t");
                            //Code For Octroi Zone in XML File
                            strQuery = "select distinct octroizoneid,octroizone from vw_customermaster where octroizoneid not in (" + InstId + ") and areaid in (select areaid from areatree where parentid in (select areaid from areatree where parentid='" + SqlQuote(SubZoneId) + "')) and id in (select CustomerId from customerdivisionsalesman where userid in (select usercode from fnGetUserChildren('" + SqlQuote(nParentId[0]) + "')))";

                            // Octroi zones of customers under ASMRETAIL whose areas lie two levels
                            // below this subzone, excluding the INSTITUTIONID zones.
                            recsm = SearchRecord(ConnectionString, strQuery);

                            while (recsm.Read())
                            {
                                string OctroiName = recsm["octroizone"].ToString();
                                string OctroiId = recsm["octroizoneid"].ToString();


                                xmlWriterArea.WriteStartElement("OctroiZone");
                                xmlWriterArea.WriteAttributeString("name", OctroiName);
                                xmlWriterArea.WriteAttributeString("value", OctroiId);
                                xmlWriterArea.WriteAttributeString("parentid", SubZoneId);
                                // Each OctroiZone carries its name both as an attribute and as
                                // text content.
                                xmlWriterArea.WriteString(OctroiName);
                                xmlWriterArea.WriteFullEndElement();
                                xmlWriterArea.WriteWhitespace("\n");
                            }
                            // Closing each reader also closes the connection that SearchRecord
                            // opened for it.
                            recsm.Close();
                            xmlWriterArea.WriteFullEndElement();
                            xmlWriterArea.WriteWhitespace("\n");
                        }
                        // The next WriteFullEndElement ends the Retail Area1 node, which leaves
                        // the Mumbai RelInst still open.
                        rec.Close();
                        // End Code for Retail Subzone

                        xmlWriterArea.WriteFullEndElement();
                        xmlWriterArea.WriteWhitespace("\n");

                        // Start code for Institution Subzone

                        xmlWriterArea.WriteWhitespace("\n");

                        // The Institution node opens inside the still-open Mumbai node, and its
                        // parentid is set to areaid to match.
                        xmlWriterArea.WriteStartElement("RelInst");
                        xmlWriterArea.WriteAttributeString("name", "Institution");
                        xmlWriterArea.WriteAttributeString("value", nParentId[1]);
                        xmlWriterArea.WriteAttributeString("parentid", areaid);
                        xmlWriterArea.WriteWhitespace("\n");
                        // Octroi-zone subgroups that have customers served both under
                        // ASMINSTITUTION and under the current user, found through two
                        // fnGetUserChildren filters.
                        strQuery = "select Id,Name from subgroupmaster where id in (select subgroupid from customerdetails where groupid='OCTROIZONE' and customerid in (select CustomerId from customerdivisionsalesman where userid in (select usercode from fnGetUserChildren('" + SqlQuote(nParentId[1]) + "')))) and id in (select subgroupid from customerdetails where groupid='OCTROIZONE' and customerid in (select CustomerId from customerdivisionsalesman where userid in (select usercode from fnGetUserChildren('" + SqlQuote(recinst["Id"].ToString()) + "'))))";
                        rec = SearchRecord(ConnectionString, strQuery);

                        while (rec.Read())
                        {
                            string SubZoneName = rec["Name"].ToString();
                            string SubZoneId = rec["Id"].ToString();

                            xmlWriterArea.WriteStartElement("Area1");
                            xmlWriterArea.WriteAttributeString("name", SubZoneName);
                            xmlWriterArea.WriteAttributeString("value", SubZoneId);
                            xmlWriterArea.WriteAttributeString("parentid", nParentId[1]);
                            // Unlike the Subzone elements, these Area1 elements carry their name
                            // as text and have no child elements.
                            xmlWriterArea.WriteString(SubZoneName);
                            xmlWriterArea.WriteWhitespace("\n");
                            xmlWriterArea.WriteWhitespace("\t");
                            xmlWriterArea.WriteFullEndElement();
                            xmlWriterArea.WriteWhitespace("\n");
                        }
                        rec.Close();

                        // The first end closes Institution and the second closes Mumbai, so the
                        // NIM nodes below sit directly under Area.
                        xmlWriterArea.WriteFullEndElement();
                        xmlWriterArea.WriteWhitespace("\n");
                        xmlWriterArea.WriteFullEndElement();

                        xmlWriterArea.WriteWhitespace("\n");
                        // Matches only the subgroup id from the NIM setting; with no such setting
                        // asmid is empty, SqlQuote leaves it empty, and the query asks for id ''.
                        strQuery = "select * from subgroupmaster where id in ('" + SqlQuote(asmid) + "')";

                        rec = SearchRecord(ConnectionString, strQuery);

                        while (rec.Read())
                        {
                            string SubZoneName = rec["Name"].ToString();
                            string SubZoneId = rec["Id"].ToString();

                            xmlWriterArea.WriteWhitespace("\n");
                            xmlWriterArea.WriteStartElement("RelInst");
                            xmlWriterArea.WriteAttributeString("name", SubZoneName);
                            xmlWriterArea.WriteAttributeString("value", SubZoneId);
                            xmlWriterArea.WriteAttributeString("parentid", "Area");
                            xmlWriterArea.WriteWhitespace("\n");
                            xmlWriterArea.WriteFullEndElement();
                            xmlWriterArea.WriteWhitespace("\n");

                        }
                        rec.Close();

                        // Ends the Area root, after which the writer is closed and the file
                        // flushed.
                        xmlWriterArea.WriteFullEndElement();
                        xmlWriterArea.WriteWhitespace("\n");
                        xmlWriterArea.WriteEndDocument();
                        xmlWriterArea.Close();

                        // End Code for Institution Subzone
                    }

                }
                recinst.Close();
            }
            catch (Exception ex)
            {
                // Logs the message and stack trace; the users remaining in recinst are not
                // processed and keep their existing files.
                favouriteLog.WriteToFavLogFile("Error While Creating Customer Class Xml  ", ex.Message + ex.StackTrace);
            }

            finally
            {

                // Closes the shared field conn, which createCustClassXML opens next.
                if (conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
           
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL string literal; for
        /// example, it's becomes it''s. A null is returned as null, and string concatenation then
        /// treats it as empty, giving ''.
        /// </summary>
        private static string SqlQuote(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Opens a new connection on every call and returns an open reader created with
        /// CommandBehavior.CloseConnection, so the caller owns the reader and closing it closes
        /// that connection. If opening or executing fails, the finally block disposes the command
        /// and closes the connection before the exception is rethrown unchanged.
        /// </summary>
        public OdbcDataReader SearchRecord(string ConnectionString, string strQuery)
        {
            OdbcConnection con = new OdbcConnection();
            OdbcCommand cmd = new OdbcCommand();
            OdbcDataReader rec = null;
            try
            {
                con = new OdbcConnection(ConnectionString);
                con.Open();
                cmd = new OdbcCommand(strQuery, con);
                rec = cmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                if (rec == null)
                {
                    cmd.Dispose();
                    con.Close();
                }
            }

            return rec;
        }
    
        
        /// <summary>
        /// For each user of type 1 or 2, writes treeImgs\{Id}CustClass.XML with a CustomerClass
        /// root holding Customer1 nodes for Off Premise, On Premise and Institution, plus Temporary
        /// when OTHERCUSTCLASS is set, each listing CustClass children. Each query keeps only
        /// classes of customers served both under the group's parent user and under the current
        /// user, and excludes the OTHERCUSTCLASS ids. No level check skips a user here.
        /// </summary>
        public void createCustClassXML()
        {
            string ConnectionString = "";
            string strQuery = "";
            string InstId = "";
            strQuery = "select Id from usermaster where type in ('2','1') order by id";
            OdbcDataReader recC, recL;
            // The user reader is opened before the try block, so a failure here reaches Load's
            // catch instead of the one below.
            OdbcDataReader recr = SearchRecord(ConString, strQuery);
            string[] nParentId = new string[4];
            ConnectionString = System.Configuration.ConfigurationSettings.AppSettings["ConnectionString"];
            try
            {

                // conn has to be closed at this point, which the earlier finally blocks ensure;
                // Open on a connection that is already open throws.
                conn.Open();

                OdbcCommand cmdarea = new OdbcCommand("select Name from settings where id = 'ASMRETAIL'", conn);
                // Off Premise and On Premise both use the ASMRETAIL value, Institution uses
                // ASMINSTITUTION, and index 3 holds a fixed id. A missing row for either setting
                // makes ToString throw, and no file is written.
                nParentId[0] = cmdarea.ExecuteScalar().ToString();
                nParentId[1] = cmdarea.ExecuteScalar().ToString();
                cmdarea = new OdbcCommand("select Name from settings where id = 'ASMINSTITUTION'", conn);
                nParentId[2] = cmdarea.ExecuteScalar().ToString();
                nParentId[3] = "000000000000001";

                string OC = "";
                cmdarea = new OdbcCommand("select Name from settings where id = 'OTHERCUSTCLASS'", conn);
                object cc = cmdarea.ExecuteScalar();

                // ExecuteScalar returns null for a missing row and DBNull for a null Name; both
                // leave OC empty.
                if (cc != null && cc != System.DBNull.Value)
                {
                    OC = cc.ToString();
                }
                cmdarea = new OdbcCommand("select Name from settings where id = 'INSTITUTIONID'", conn);
                cc = cmdarea.ExecuteScalar();
 
                // Same rule for INSTITUTIONID: when it is missing, InstId stays empty.
                if (cc != null && cc != System.DBNull.Value)
                {
                    InstId = cc.ToString();
                }
           
                while (recr.Read())
                {

                    //Create XML File by Empty content and then write the Conent
                    string path = "treeImgs\\" + recr["Id"].ToString() + "CustClass.XML";

                    // As in createAreaXML, the file is created empty first; the XmlTextWriter
                    // below then overwrites it.
                    if (System.IO.File.Exists(xmlFilePath + path) == false)
                    {
                        writer = System.IO.File.Create(xmlFilePath + path);
                        writer.Close();
                    }

                    xmlWriterCustClass = new XmlTextWriter(xmlFilePath + path, null);

                    // Code for Regular Customer Class
                    string OCL1 = "";
                    // OFFLICENCE is read again for each user, and if several rows come back the
                    // last Name wins; it goes unquoted into the licencetypeid lists below.
                    strQuery = "select Name from settings where id = 'OFFLICENCE'";
                    recL = SearchRecord(ConnectionString, strQuery);

                    while (recL.Read())
                    {
                        OCL1 = recL["Name"].ToString();
                    }
                    recL.Close();

                    string[] CustomerName = new string[4];

           
                    CustomerName[0] = "Off Premise";
                    CustomerName[1] = "On Premise";
                    CustomerName[2] = "Institution";
                    CustomerName[3] = "Temporary";
                    

                    xmlWriterCustClass.WriteStartDocument();
                    xmlWriterCustClass.WriteWhitespace("\n");
                    xmlWriterCustClass.WriteStartElement("CustomerClass");
                    xmlWriterCustClass.WriteAttributeString("value", "0");
                    xmlWriterCustClass.WriteWhitespace("\n");

                    // i runs from 0 to 3 in step with CustomerName and nParentId. For i = 3, a
                    // Customer1 element is opened only when OC is set, and no branch below ends
                    // it, so WriteEndDocument closes it with no child elements.
                    for (int i = 0; i < 4; i++)
                    {
                        if (i < 3)
                        {
                            xmlWriterCustClass.WriteStartElement("Customer1");
                            xmlWriterCustClass.WriteAttributeString("name", CustomerName[i]);
                            xmlWriterCustClass.WriteAttributeString("value", nParentId[i]);
                            xmlWriterCustClass.WriteWhitespace("\n");
                        }
                        else
                        {
                            if (OC != "")
                            {
                                xmlWriterCustClass.WriteStartElement("Customer1");
                                xmlWriterCustClass.WriteAttributeString("name", CustomerName[i]);
                                xmlWriterCustClass.WriteAttributeString("value", OC);
                                xmlWriterCustClass.WriteWhitespace("\n");
                            }
                       
                        }
                    
                        // Off Premise classes are those with customers whose licencetypeid is in
                        // the OFFLICENCE list; with OCL1 empty, the list falls back to a single
                        // empty string, which matches only empty licence type ids.
                        if (CustomerName[i] == "Off Premise")
                        {

                            recC = null;

                            strQuery = "select id,Name,alias from subgroupmaster where id in (select distinct subgroupid from customerdetails where groupid='CUSTOMERCLASS' and customerid in (select CustomerId from customerdivisionsalesman where userid in (select usercode from fnGetUserChildren('" + SqlQuote(nParentId[i]) + "')) and userid in (select usercode from fnGetUserChildren('" + SqlQuote(recr["Id"].ToString()) + "'))))";


                            if (OCL1 != "") strQuery = strQuery + "and id in (select distinct customerclassid from vw_customermaster where licencetypeid in (" + OCL1 + "))"; else strQuery += "and id in (select distinct customerclassid from vw_customermaster where licencetypeid in (''))";
                            if (OC != "") strQuery = strQuery + "and id not in (" + OC + ")"; else strQuery += "and id not in ('')";
                            recC = SearchRecord(ConnectionString, strQuery);

                            while (recC.Read())
                            {
                                string CustClassName = recC["Name"].ToString();
                                string CustClassId = recC["Id"].ToString();

                                // The class name goes into the parentid attribute and again as
                                // text, while value holds the class id.
                                xmlWriterCustClass.WriteStartElement("CustClass");

                                xmlWriterCustClass.WriteAttributeString("parentid", CustClassName);

                                xmlWriterCustClass.WriteAttributeString("value", CustClassId);

                                xmlWriterCustClass.WriteString(CustClassName);

                                xmlWriterCustClass.WriteFullEndElement();

                                xmlWriterCustClass.WriteWhitespace("\n");

                            }
                            recC.Close();

                            // Ends the Customer1 element that was opened for this i.
                            xmlWriterCustClass.WriteFullEndElement();
                            xmlWriterCustClass.WriteWhitespace("\n");


                        }
                        // On Premise is the complement of Off Premise on licence type, further
                        // limited to classes with customers outside the INSTITUTIONID octroi
                        // zones.
                        if (CustomerName[i] == "On Premise")
                        {

                            recC = null;
                            strQuery = "select id,Name,alias from subgroupmaster where id in (select distinct subgroupid from customerdetails where groupid='CUSTOMERCLASS' and customerid in (select CustomerId from customerdivisionsalesman where userid in (select usercode from fnGetUserChildren('" + SqlQuote(nParentId[i]) + "')) and userid in (select usercode from fnGetUserChildren('" + SqlQuote(recr["Id"].ToString()) + "'))))";

                            if (OCL1 != "") strQuery = strQuery + "and id not in (select distinct customerclassid from vw_customermaster where licencetypeid in (" + OCL1 + "))"; else strQuery += "and id not in (select distinct customerclassid from vw_customermaster where licencetypeid in (''))";
                            if (OC != "") strQuery = strQuery + "and id not in (" + OC + ")"; else strQuery += "and id not in ('')";
                            strQuery = strQuery + " and id in (select distinct customerclassid from vw_customermaster where octroizoneid not in (" + InstId + ") )";

                            recC = SearchRecord(ConnectionString, strQuery);

                            while (recC.Read())
                            {


                                string CustClassName = recC["Name"].ToString();
                                string CustClassId = recC["Id"].ToString();

                                xmlWriterCustClass.WriteStartElement("CustClass");

                                xmlWriterCustClass.WriteAttributeString("parentid", CustClassName);

                                xmlWriterCustClass.WriteAttributeString("value", CustClassId);

                                xmlWriterCustClass.WriteString(CustClassName);

                                xmlWriterCustClass.WriteFullEndElement();

                                xmlWriterCustClass.WriteWhitespace("\n");



                            }
                            recC.Close();

                            xmlWriterCustClass.WriteFullEndElement();
                            xmlWriterCustClass.WriteWhitespace("\n");


                        }
                        // Institution classes have no licence filter; they are limited to classes
                        // with customers inside the INSTITUTIONID octroi zones.
                        if (CustomerName[i] == "Institution")
                        {

                            recC = null;


                            strQuery = "select id,Name,alias from subgroupmaster where id in (select distinct subgroupid from customerdetails where groupid='CUSTOMERCLASS' and customerid in (select CustomerId from customerdivisionsalesman where userid in (select usercode from fnGetUserChildren('" + SqlQuote(nParentId[i]) + "')) and userid in (select usercode from fnGetUserChildren('" + SqlQuote(recr["Id"].ToString()) + "'))))";
                            if (OC != "") strQuery = strQuery + " and id not in (" + OC + ")"; else strQuery += " and id not in ('')";
                            strQuery = strQuery + " and id in (select distinct customerclassid from vw_customermaster where octroizoneid in (" + InstId + ") )";



                            recC = SearchRecord(ConnectionString, strQuery);

                            while (recC.Read())
                            {
                                string CustClassName = recC["Name"].ToString();
                                string CustClassId = recC["Id"].ToString();
                                xmlWriterCustClass.WriteStartElement("CustClass");

                                xmlWriterCustClass.WriteAttributeString("parentid", CustClassName);

                                xmlWriterCustClass.WriteAttributeString("value", CustClassId);

                                xmlWriterCustClass.WriteString(CustClassName);

                                xmlWriterCustClass.WriteFullEndElement();

                                xmlWriterCustClass.WriteWhitespace("\n");
                            }
                            recC.Close();

                            xmlWriterCustClass.WriteFullEndElement();
                            xmlWriterCustClass.WriteWhitespace("\n");
                        }
                    }

                    // Closes the root and any element still open, including the Temporary node.
                    xmlWriterCustClass.WriteEndDocument();

                    xmlWriterCustClass.Close();
                  

                }
                // Closing recr also closes the connection that SearchRecord opened for the user
                // list.
                recr.Close();

            }
            catch (Exception ex)
            {
                // Logs the error and stops at the first failing user; users after it keep their
                // previous files.
                favouriteLog.WriteToFavLogFile("Error While Creating Area Xml ", ex.Message + ex.StackTrace);
            }

            finally
            {

                // Leaves conn closed for any later caller.
                if (conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }
            }

        }

        /// <summary>
        /// Standard form disposal; components is always null here, so only the base class releases
        /// resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets the form's size and title and wires Load to frmSelsalixFavoriteReport_Load, where
        /// the whole run happens; no controls are added.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.Name = "frmSelsalixFavoriteReport";
            this.Text = "SelsalixFavoriteReport";
            this.Load += new System.EventHandler(this.frmSelsalixFavoriteReport_Load);
            this.ResumeLayout(false);
        }

    }
}
