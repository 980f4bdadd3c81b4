/*
 * Builds spreadsheet report markup and per-user selection trees from an ODBC database.
 * CurrentSalesStatus_Excel turns the first table of a DataSet into an HTML table string, and two
 * flags decide the layout. createBrandXML, createAreaXML and createCustClassXML each read the
 * users of type 1 or 2 and write one XML file per user under treeImgs. These files hold nested
 * brand/item, area/zone and customer-class trees built from chained queries. Every query goes
 * through SearchRecord, which returns an open reader that owns its own connection, so each reader
 * must be closed after use. createAreaXML and createCustClassXML also run commands on the shared
 * conn field: createAreaXML opens it, and createCustClassXML needs it already open.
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
using System.Data.Odbc;
using System.Text;
using System.Xml;
using System.IO;
using System.Net.Mime;
using System.Collections.Generic;
using System.Net.Mail;

namespace CallaTo
{
    public partial class TestMailImport
    {





        /// <summary>
        /// Writes oDS.Tables[0] as HTML table markup and returns it as a string. With
        /// isColumnHeader, a title table comes first, holding ReportTitle, a timestamp, Control, WC
        /// and Criteria, followed by a bordered data table with a header row. Without it, a single
        /// bare table holds only the data rows. isSrno picks between two column rules. When it is
        /// set, every column is kept, and a spacer cell follows TARGET and GROWTH in the header
        /// layout. When it is not set, the SL column is dropped. Throws if oDS has no tables.
        /// </summary>
        public string CurrentSalesStatus_Excel(string CName, string ReportTitle, string Control, string WC, string Criteria, DataSet oDS, Boolean isColumnHeader, Boolean isSrno)
        {
            fetchExcelCss();
            compname = "";
            WriteToLog("Export_Master_Excel ", "Start");
            StringBuilder oStringBuilder = null;
            try
            {
                WriteToLog("Export_Master_Excel ", "Before Creating  Object");
                // The column count becomes the colspan of every title row, so each title cell
                // spans the full data table below it.
                int colCount = oDS.Tables[0].Columns.Count;
                oStringBuilder = new StringBuilder();
                // Default opening tag for the layout without a header; the header branch removes
                // it again and opens its own tables.
                oStringBuilder.Append("<table>");

                WriteToLog("Export_Master_Excel ", "Before isColumnHeader If Condition");
                if (isColumnHeader)
                {
                    #region ColumnHeader
                    // Removes the "<table>" that was just appended, so the header layout starts
                    // with the title table instead of an empty wrapper.
                    oStringBuilder.Replace("<table>", "");
                    // For a table with 5 columns this emits colspan=5, so the title centres across
                    // all 5 data columns.
                    oStringBuilder.Append("<table><tr><TD align=center colspan=" + colCount.ToString() + " style=" + excelMainHeader + ">" + ReportTitle);
                    oStringBuilder.Append("</TD></tr>");
                    // The timestamp uses the server clock in a day-month-year 24-hour format, for
                    // example "07-Mar-2024 14:05:09".
                    oStringBuilder.Append("<tr><TD colspan=" + colCount.ToString() + " style=" + excelTitle + "> Generated On " + System.DateTime.Now.ToString("dd-MMM-yyyy HH:mm:ss"));
                    oStringBuilder.Append("</TD></tr>");
                    oStringBuilder.Append("<tr><TD align=center colspan=" + colCount.ToString() + " style=" + excelTitle + ">" + Control);
                    oStringBuilder.Append("</TD></tr>");
                    oStringBuilder.Append("<tr><TD align=center colspan=" + colCount.ToString() + " style=" + excelTitle + ">" + WC);
                    oStringBuilder.Append("</TD></tr>");
                    oStringBuilder.Append("<tr><TD align=center colspan=" + colCount.ToString() + " style=" + excelTitle + ">" + Criteria);
                    oStringBuilder.Append("</TD></tr></table>");
                    oStringBuilder.Append("<table border=\"1\" cellspacing=\"0\">");

                    // Opens the header row of the bordered data table; every cell inside picks up
                    // the excelHeader style from the row.
                    oStringBuilder.Append("<tr style=" + excelHeader + ">");

                    // Writes one header cell per column, following the same isSrno rules that the
                    // row loop uses later, so header and data cells stay aligned.
                    for (int intcol = 0; intcol <= oDS.Tables[0].Columns.Count - 1; intcol++)
                    {
                        string ParentItemValue = oDS.Tables[0].Columns[intcol].ColumnName;
                        if (isSrno && isColumnHeader)
                        {
                            // The PER_ACH column shows the label "%ACHD"; every other column shows
                            // its own name, padded with spaces.
                            if (ParentItemValue == "PER_ACH")
                                oStringBuilder.Append("<td>%ACHD</td>");
                            else
                                oStringBuilder.Append("<td> " + oDS.Tables[0].Columns[intcol].ColumnName + " </td>");
                        }

                        // This branch only runs when isColumnHeader is true, because it sits
                        // inside the header block. The spacer cell matches the spacer that the row
                        // loop writes after TARGET and GROWTH values.
                        if (isSrno && (ParentItemValue == "TARGET" || ParentItemValue == "GROWTH"))
                        { oStringBuilder.Append("<td>&nbsp;&nbsp;&nbsp;&nbsp;</td>"); }

                        // Without isSrno, the SL column gets no header cell; the row loop below
                        // skips the same column.
                        if (!isSrno && isColumnHeader)
                        {
                            if (oDS.Tables[0].Columns[intcol].ColumnName != "SL")
                                oStringBuilder.Append("<td> " + oDS.Tables[0].Columns[intcol].ColumnName + " </td>");
                        }
                    }
                    oStringBuilder.Append("</tr>");
                    #endregion
                }

                WriteToLog("Export_Master_Excel ", "After isColumnHeader If Condition, Before Writing Rows For Loop ");
                // Writes one table row per data row. Exactly one of the four flag branches below
                // applies, and it decides which cells are written.
                for (int introw = 0; introw <= oDS.Tables[0].Rows.Count - 1; introw++)
                {
                    // The flag resets for each row. Once set, it drops every remaining cell of
                    // that row only.
                    Boolean skip_for_srno = false;
                    oStringBuilder.Append("<tr align=right style = " + excelTD + ">");
                    for (int intcol = 0; intcol <= oDS.Tables[0].Columns.Count - 1; intcol++)
                    {
                        if (skip_for_srno)
                        {
                            continue;
                        }
                        // Mirrors the header: every column gets a cell, plus an empty spacer cell
                        // after TARGET and GROWTH values.
                        if (isSrno && isColumnHeader)
                        {
                            string ParentItemValue = oDS.Tables[0].Columns[intcol].ColumnName;
                            if (ParentItemValue == "TARGET" || ParentItemValue == "GROWTH")
                            {
                                // An empty cell prints as 0. A DBNull value converts to "", so a
                                // null TARGET also shows as 0.
                                oStringBuilder.Append("<td align=right>" + (oDS.Tables[0].Rows[introw][intcol].ToString() == "" ? 0 : oDS.Tables[0].Rows[introw][intcol]) + "</td>");
                                oStringBuilder.Append("<td>&nbsp;&nbsp;&nbsp;&nbsp;</td>");
                            }
                            else
                            {
                                oStringBuilder.Append("<td align=right>" + (oDS.Tables[0].Rows[introw][intcol].ToString() == "" ? 0 : oDS.Tables[0].Rows[introw][intcol]) + "</td>");
                            }
                        }

                        // Layout without a header, with isSrno. GRANDTOTAL columns are left out,
                        // and a cell whose text marks a total cuts the row short.
                        if (isSrno && !isColumnHeader)
                        {
                            if (oDS.Tables[0].Columns[intcol].ColumnName != "GRANDTOTAL")
                            {
                                string ParentItemValue = oDS.Tables[0].Rows[introw][intcol].ToString();
                                // A cell holding the text GRANDTOTAL or AVAILABILITY is not
                                // written, and every later cell in the row is skipped. For a row
                                // with values "North", "GRANDTOTAL", 10, only the cell "North" is
                                // emitted.
                                if (ParentItemValue == "GRANDTOTAL" || ParentItemValue == "AVAILABILITY")
                                {
                                    skip_for_srno = true;
                                }
                                else
                                {
                                    oStringBuilder.Append("<td align=right >" + (oDS.Tables[0].Rows[introw][intcol].ToString() == "" ? 0 : oDS.Tables[0].Rows[introw][intcol]) + "</td>");
                                }
                            }
                        }

                        // Header layout without isSrno: every column except SL is written as a
                        // right-aligned cell.
                        if (!isSrno && isColumnHeader)
                        {
                            if (oDS.Tables[0].Columns[intcol].ColumnName != "SL")
                            {
                                oStringBuilder.Append("<td align=right>" + (oDS.Tables[0].Rows[introw][intcol].ToString() == "" ? 0 : oDS.Tables[0].Rows[introw][intcol]) + "</td>");
                            }
                        }

                        // Layout without a header and without isSrno. SL and GRANDTOTAL columns
                        // are both left out, and the same cut-short rule on total markers applies.
                        if (!isSrno && !isColumnHeader)
                        {
                            if (oDS.Tables[0].Columns[intcol].ColumnName != "SL" && oDS.Tables[0].Columns[intcol].ColumnName != "GRANDTOTAL")
                            {
                                string ParentItemValue = oDS.Tables[0].Rows[introw][intcol].ToString();
                                if (ParentItemValue == "GRANDTOTAL" || ParentItemValue == "AVAILABILITY")
                                {
                                    skip_for_srno = true;
                                }
                                else
                                {
                                    oStringBuilder.Append("<td align=right>" + (oDS.Tables[0].Rows[introw][intcol].ToString() == "" ? 0 : oDS.Tables[0].Rows[introw][intcol]) + "</td>");
                                }
                            }
                        }


                    }
                    oStringBuilder.Append("</tr>");
                }
                WriteToLog("Export_Master_Excel ", "After Writing Rows For Loop ");
                // Closes the last open table: the bordered data table in the header layout, or the
                // single table otherwise.
                oStringBuilder.Append("</table>");
            }
            catch (OdbcException ex)
            {
                WriteToLog("Export_Master_Excel Function", ex.ToString());
            }
            WriteToLog("Export_Master_Excel ", "End");
            return oStringBuilder.ToString();
        }

        #region Pagewise Methods

        /// <summary>
        /// Writes treeImgs\{userId}Brand.XML for each user of type 1 or 2. The brand order comes
        /// from the prbrandsequence procedure. Each brand with a BRAND subgroup becomes a Brand1
        /// element, and the items linked to it through itemdetails become its Item children. None
        /// of the queries use the user id, so every file gets the same content; only the file name
        /// differs per user.
        /// </summary>
        public void createBrandXML()
        {
            //Search row from usermaster
            string userquery = "";
            string ConnectionString = "";
            // Users of type 1 or 2 are the ones who get a tree file; ordering by id fixes the
            // order in which the files are written.
            userquery = "select Id from usermaster where type in ('2','1') order by id";



            // This reader keeps its own connection open until it is closed after the user loop.
            // The lookups inside the loop open separate connections through SearchRecord.
            OdbcDataReader dr_usermaster = SearchRecord(connectionString, userquery);

            //Execute SP

            OdbcConnection con = new OdbcConnection(System.Configuration.ConfigurationSettings.AppSettings["ConnectionString"]);
            con.Open();

            OdbcCommand com = new OdbcCommand();
            com.Connection = con;
            // CommandTimeout 0 lets the procedure run with no time limit.
            com.CommandText = "exec prbrandsequence";
            com.CommandTimeout = 0;
            com.ExecuteNonQuery();

            // The adapter reuses the same command, and its first result table gives the brand
            // order. Column 0 is the brand subgroup id, and column 1 is kept in SerialNo1.
            OdbcDataAdapter adap = new OdbcDataAdapter();
            adap.SelectCommand = com;
            dsSP = new DataSet();
            adap.Fill(dsSP);
            DataTable dtBrand = dsSP.Tables[0];
            // The connection can be closed here, because the brand rows are now held in memory in
            // the dsSP field.
            con.Close();

            while (dr_usermaster.Read())
            {
                // The file path is relative to the web application root. For user id 12 it
                // resolves to treeImgs\12Brand.XML.
                string strXMLPath = "treeImgs\\" + dr_usermaster["Id"].ToString() + "Brand.XML";
                // Creates an empty file when none exists yet. The XmlTextWriter opened next writes
                // the whole file from the start.
                if (!File.Exists(HttpContext.Current.Server.MapPath(strXMLPath)))
                {
                    writer = File.Create(HttpContext.Current.Server.MapPath(strXMLPath));
                    writer.Close();
                }
                //initialize xml writer
                xmlWriterBrand = new XmlTextWriter(HttpContext.Current.Server.MapPath(strXMLPath), null);
                ConnectionString = System.Configuration.ConfigurationSettings.AppSettings["ConnectionString"];
                // A null encoding makes the writer produce UTF-8. The root Brand element carries
                // value 0.
                xmlWriterBrand.WriteStartDocument();
                xmlWriterBrand.WriteWhitespace("\n");
                xmlWriterBrand.WriteStartElement("Brand");
                xmlWriterBrand.WriteAttributeString("value", "0");
                xmlWriterBrand.WriteWhitespace("\n");



                // Brands are visited in the order the procedure returns, so the Brand1 elements
                // appear in that same sequence.
                foreach (DataRow drBrand in dtBrand.Rows)
                {
                    //Search row from SubGroupMaster

                    ReportId1 = drBrand[0].ToString();
                    // ReportId1 and SerialNo1 are shared class fields, overwritten for each brand
                    // row.
                    SerialNo1 = drBrand[1].ToString();

                    // Looks up the BRAND subgroup whose id matches the brand row. A brand with no
                    // matching subgroup adds nothing to the file.
                    userquery = "SELECT Name, Id,alias from SUBGROUPMASTER where GroupId='BRAND' and Id=?";
                    OdbcDataReader drSubGroup = SearchRecord(ConnectionString, userquery, ReportId1);

                    while (drSubGroup.Read())
                    {

                        string strSubGName = drSubGroup["Name"].ToString();
                        string strSubGId = drSubGroup["Id"].ToString();
                        string strAlias = drSubGroup["alias"].ToString();
                        //write the document
                        xmlWriterBrand.WriteStartElement("Brand1");
                        xmlWriterBrand.WriteAttributeString("name", strSubGName);
                        xmlWriterBrand.WriteAttributeString("value", strSubGId);
                        xmlWriterBrand.WriteWhitespace("\n");
                        xmlWriterBrand.WriteWhitespace("\t");

                        //Search row from Item
                        userquery = "select id,Name from Itemmaster,itemdetails where itemmaster.id=itemdetails.itemid and itemdetails.subgroupid=? order by Itemmaster.displayorder";
                        // Items are linked to the subgroup through itemdetails and sorted by
                        // display order, so the tree lists them in that order.
                        OdbcDataReader drItem = SearchRecord(ConnectionString, userquery, strSubGId);
                        while (drItem.Read())
                        {

                            string strItemName = drItem["Name"].ToString();
                            string strItemId = drItem["Id"].ToString();
                            //write the document
                            xmlWriterBrand.WriteStartElement("Item");
                            xmlWriterBrand.WriteAttributeString("value", strItemId);
                            xmlWriterBrand.WriteAttributeString("parentid", strSubGId);
                            xmlWriterBrand.WriteString(strItemName);
                            // WriteFullEndElement always writes a separate closing tag, even for
                            // an element with no content.
                            xmlWriterBrand.WriteFullEndElement();
                            xmlWriterBrand.WriteWhitespace("\n");
                        }
                        drItem.Close();
                        // Closes the Brand1 element after its items. Every reader is closed before
                        // the next one is opened, which releases its connection.
                        xmlWriterBrand.WriteFullEndElement();
                        xmlWriterBrand.WriteWhitespace("\n");
                    }
                    drSubGroup.Close();
                }
                // Closes the root Brand element. WriteEndDocument then completes the document, and
                // Close flushes it to disk.
                xmlWriterBrand.WriteFullEndElement();
                xmlWriterBrand.WriteWhitespace("\n");
                xmlWriterBrand.WriteEndDocument();
                xmlWriterBrand.Close();
            }
            dr_usermaster.Close();
        }

        /// <summary>
        /// Writes treeImgs\{userId}Area.XML, but only for users whose area sits at level 1 to 7.
        /// Under the root it builds a Mumbai branch. This branch holds a Retail branch (subzones,
        /// each with its octroi zones) and an Institution branch (octroi zones of institution
        /// customers). After the Mumbai branch, one element follows per NIM subgroup. The setting
        /// ids it reads (AREAIDFORXML, ASMRETAIL, NIM, OTHERSMUMBAI, ASMINSTITUTION, INSTITUTIONID)
        /// are loaded once, before the user loop.
        /// </summary>
        public void createAreaXML()
        {
            //Search row from usermaster
            string userquery = "";
            string ConnectionString = "";
            userquery = "select Id from usermaster where type in ('2','1') order by id";
            // Reader over users of type 1 or 2. It holds its own connection until it is closed at
            // the end.
            OdbcDataReader dr_usermaster = SearchRecord(connectionString, userquery);
            string UserAreaId = "";
            // Opens the shared conn field. This method does not close it, and createCustClassXML
            // relies on it being open.
            conn.Open();
            OdbcCommand cmd = new OdbcCommand("select name from settings where id = 'AREAIDFORXML'", conn);
            UserAreaId = cmd.ExecuteScalar().ToString();

            string areaid = "";
            string levelid = "";
            string ASMInstID = "";
            string NimIDs = "";
            // The default is a quoted empty string, so that "not in (" + InstitutionID + ")" is
            // still valid SQL when the setting is missing. The setting itself must be a ready-made
            // SQL list.
            string InstitutionID = "''";
            // Index 0 holds the retail id(s) from ASMRETAIL, and index 1 the institution id from
            // ASMINSTITUTION.
            string[] rlInst = new String[2];

            // Each setting below is overwritten only when its query returns a row, so a missing
            // setting keeps the default given above.
            cmd = new OdbcCommand("select name from settings where id = 'AREAIDFORXML'", conn);
            if (cmd.ExecuteScalar() != null)
            {
                UserAreaId = cmd.ExecuteScalar().ToString();
            }

            cmd = new OdbcCommand("select Name from settings where id = 'ASMRETAIL'", conn);
            if (cmd.ExecuteScalar() != null)
            {
                rlInst[0] = cmd.ExecuteScalar().ToString();
            }

            cmd = new OdbcCommand("select Name from settings where id = 'NIM'", conn);
            if (cmd.ExecuteScalar() != null)
            {
                NimIDs = cmd.ExecuteScalar().ToString();
            }

            cmd = new OdbcCommand("select Name from settings where id = 'OTHERSMUMBAI'", conn);
            if (cmd.ExecuteScalar() != null)
            {
                ASMInstID = cmd.ExecuteScalar().ToString();
            }

            cmd = new OdbcCommand("select Name from settings where id = 'ASMINSTITUTION'", conn);
            if (cmd.ExecuteScalar() != null)
            {
                rlInst[1] = cmd.ExecuteScalar().ToString();
            }

            cmd = new OdbcCommand("select Name from settings where id = 'INSTITUTIONID'", conn);
            if (cmd.ExecuteScalar() != null)
            {
                InstitutionID = cmd.ExecuteScalar().ToString();
            }


            // One pass per user. A user whose area level cannot be resolved into the range 1 to 7
            // gets no XML written.
            while (dr_usermaster.Read())
            {
                string strXMLPath = "treeImgs\\" + dr_usermaster["Id"].ToString() + "Area.XML";

                if (!File.Exists(HttpContext.Current.Server.MapPath(strXMLPath)))
                {
                    writer = File.Create(HttpContext.Current.Server.MapPath(strXMLPath));
                    writer.Close();
                }

                ConnectionString = System.Configuration.ConfigurationSettings.AppSettings["ConnectionString"];

                if (dr_usermaster["Id"].ToString() != "" || dr_usermaster["Id"].ToString() != null)
                {
                    // Finds the user's area in usermaster through a positional parameter. The
                    // result feeds the level lookup below.
                    cmd = new OdbcCommand("select areaid from usermaster where id = ?", conn);
                    cmd.Parameters.AddWithValue("@id", dr_usermaster["Id"].ToString());
                    areaid = cmd.ExecuteScalar().ToString();
                }

                // Reset for each user, so an empty areaid leaves the level empty and this user is
                // skipped.
                levelid = "";
                if (areaid != "")
                {
                    // This one fixed areaid takes its level from the AREALEVEL1ID setting; every
                    // other area reads its level from areatree.
                    if (areaid == "000000000000001")
                    {
                        OdbcCommand cmdLevel = new OdbcCommand("select name from settings where id = 'AREALEVEL1ID'", conn);
                        levelid = cmdLevel.ExecuteScalar().ToString();
                    }
                    else
                    {
                        OdbcCommand cmdLevel = new OdbcCommand("select levelid from areatree where areaid = ?", conn);
                        cmdLevel.Parameters.AddWithValue("@areaid", areaid);
                        levelid = cmdLevel.ExecuteScalar().ToString();
                    }
                }

                // Levels 1 to 7 get a tree. For example, level "8" is skipped, and a non-numeric
                // level makes int.Parse throw.
                if (levelid != "" && int.Parse(levelid) >= 1 && int.Parse(levelid) <= 7)
                {
                    //initialize xml writer

                    xmlWriterArea = new XmlTextWriter(HttpContext.Current.Server.MapPath(strXMLPath), null);
                    // The root Area element carries value 0.
                    xmlWriterArea.WriteStartDocument();
                    xmlWriterArea.WriteWhitespace("\n");
                    xmlWriterArea.WriteStartElement("Area");
                    xmlWriterArea.WriteAttributeString("value", "0");
                    xmlWriterArea.WriteWhitespace("\n");

                    // The Mumbai RelInst takes its value from AREAIDFORXML. It stays open until
                    // the Institution branch below is finished, so that branch ends up nested
                    // inside it.
                    xmlWriterArea.WriteStartElement("RelInst");
                    xmlWriterArea.WriteAttributeString("name", "Mumbai");
                    xmlWriterArea.WriteAttributeString("value", UserAreaId);
                    xmlWriterArea.WriteAttributeString("parentid", "0");
                    xmlWriterArea.WriteWhitespace("\n");
                    // The Retail branch takes its value from ASMRETAIL, and the subzones found
                    // below become its children.
                    xmlWriterArea.WriteStartElement("Area1");
                    xmlWriterArea.WriteAttributeString("name", "Retail");
                    xmlWriterArea.WriteAttributeString("value", rlInst[0]);
                    xmlWriterArea.WriteAttributeString("parentid", UserAreaId);
                    xmlWriterArea.WriteWhitespace("\n");

                    // Collects the values for the ? markers in the order they appear in the query
                    // text: first the retail ids, then the user id.
                    List<string> queryValues = new List<string>();
                    // Selects the distinct zones (excluding OTHERSMUMBAI) whose areas hold
                    // customers inside the user's mapped area. If retail ids are set, those
                    // customers must also belong to the retail ids.
                    userquery = "select distinct zoneid as Id,zone as Name from arealevelmaster where zoneid not in('" + ASMInstID + "') and  areaid in(";
                    userquery += "select pcustomer.areaid from pcustomer";
                    if (rlInst[0] != "")
                    {
                        userquery += ",(";
                        // A comma-separated setting becomes a union of function calls. For "A,B",
                        // the query gets "select customerid from fnGetCustomersOnly(?) union
                        // select customerid from fnGetCustomersOnly(?)", and queryValues becomes
                        // [A, B]. A comma at position 0 does not count, so the whole string is
                        // passed as a single value.
                        if (rlInst[0].IndexOf(',') > 0)
                        {
                            String[] allrlInst = rlInst[0].Split(',');
                            userquery += "select customerid from fnGetCustomersOnly(?)";
                            queryValues.Add(allrlInst[0]);
                            for (int rlInst1 = 1; rlInst1 < allrlInst.Length; rlInst1++)
                            {
                                userquery += " union select customerid from fnGetCustomersOnly(?)";
                                queryValues.Add(allrlInst[rlInst1]);
                            }
                        }
                        else
                        {
                            userquery += "select customerid from fnGetCustomersOnly(?)";
                            queryValues.Add(rlInst[0]);
                        }
                        userquery += ") as CustOfUser";
                    }
                    // A customer's area qualifies when the area's parent list contains the area
                    // mapped to this user in UserAreaMapping. The retail-customer join is added
                    // only when retail ids were set.
                    userquery += ",areaparentlist,(select UserAreaId from UserAreaMapping where UserId = ? ) as a where AreaParentId like '%' + a.UserAreaId + '%' and " + (rlInst[0] != "" ? "pcustomer.customerid = CustOfUser.customerid and " : "") + "pcustomer.areaid = areaparentlist.areaid )";
                    queryValues.Add(dr_usermaster["Id"].ToString());
                    OdbcDataReader drAreaSubZone = SearchRecord(ConnectionString, userquery, queryValues.ToArray());
                    while (drAreaSubZone.Read())
                    {

                        string strAreaName = drAreaSubZone["Name"].ToString();
                        string strAreaId = drAreaSubZone["Id"].ToString();
                        //write the document
                        xmlWriterArea.WriteStartElement("Subzone");
                        xmlWriterArea.WriteAttributeString("name", strAreaName);
                        xmlWriterArea.WriteAttributeString("value", strAreaId);
                        xmlWriterArea.WriteAttributeString("parentid", rlInst[0]);
                        xmlWriterArea.WriteWhitespace("\n");
                        xmlWriterArea.WriteWhitespace("\t");
                        // For each subzone, this finds the octroi zones of customers in areas two
                        // levels below the subzone in areatree, excluding the INSTITUTIONID zones.
                        // It keeps only customers assigned to users returned by fnGetUserChildren
                        // for the retail setting.
                        userquery = "select distinct octroizoneid,octroizone from vw_customermaster where octroizoneid not in (" + InstitutionID + ") and areaid in (select areaid from areatree where parentid in (select areaid from areatree where parentid=?)) and id in (select CustomerId from customerdivisionsalesman where userid in (select usercode from fnGetUserChildren(?)))";
                        // The arguments are passed in the order of the ? markers: first the
                        // subzone id, then the retail setting.
                        OdbcDataReader drOctroiZone = SearchRecord(ConnectionString, userquery, strAreaId, rlInst[0]);
                        while (drOctroiZone.Read())
                        {
                            string strOctroiZoneName = drOctroiZone["octroizone"].ToString();
                            string strOctroiZoneId = drOctroiZone["octroizoneid"].ToString();
                            xmlWriterArea.WriteStartElement("OctroiZone");
                            xmlWriterArea.WriteAttributeString("name", strOctroiZoneName);
                            xmlWriterArea.WriteAttributeString("value", strOctroiZoneId);
                            xmlWriterArea.WriteAttributeString("parentid", strAreaId);
                            xmlWriterArea.WriteString(strOctroiZoneName);
                            xmlWriterArea.WriteFullEndElement();
                            xmlWriterArea.WriteWhitespace("\n");
                        }
                        drOctroiZone.Close();
                        // Closes the Subzone element after its octroi zones.
                        xmlWriterArea.WriteFullEndElement();
                        xmlWriterArea.WriteWhitespace("\n");
                    }
                    drAreaSubZone.Close();
                    // Closes the Retail Area1. The Mumbai RelInst is still open, so the
                    // Institution RelInst written next becomes a sibling of Retail inside Mumbai.
                    xmlWriterArea.WriteFullEndElement();
                    xmlWriterArea.WriteWhitespace("\n");
                    xmlWriterArea.WriteWhitespace("\n");


                    // The Institution branch takes its value from ASMINSTITUTION.
                    xmlWriterArea.WriteStartElement("RelInst");
                    xmlWriterArea.WriteAttributeString("name", "Institution");
                    xmlWriterArea.WriteAttributeString("value", rlInst[1]);
                    xmlWriterArea.WriteAttributeString("parentid", UserAreaId);
                    xmlWriterArea.WriteWhitespace("\n");

                    // Keeps only customers that appear both in fnGetCustomersOnly(institution id)
                    // and in fnGetCustomersOnly(user id), then lists their octroi zones.
                    userquery = "select distinct OCTROIZONEID as Id, OCTROIZONE as Name from PCustomer p, (select distinct CustomerId from fnGetCustomersOnly(?)) as a,(select distinct CustomerId from fnGetCustomersOnly(?)) as b where p.CustomerId = a.Customerid and p.CustomerId = b.Customerid";
                    OdbcDataReader drSubInstitution = SearchRecord(ConnectionString, userquery, rlInst[1], dr_usermaster["Id"].ToString());
                    while (drSubInstitution.Read())
                    {

                        string strAreaName = drSubInstitution["Name"].ToString();
                        string strAreaId = drSubInstitution["Id"].ToString();
                        //write the document
                        xmlWriterArea.WriteStartElement("Area1");
                        xmlWriterArea.WriteAttributeString("name", strAreaName);
                        xmlWriterArea.WriteAttributeString("value", strAreaId);
                        xmlWriterArea.WriteAttributeString("parentid", rlInst[1]);
                        // The zone name is written both as an attribute and as the element text.
                        xmlWriterArea.WriteString(strAreaName);
                        xmlWriterArea.WriteWhitespace("\n");
                        xmlWriterArea.WriteWhitespace("\t");



                        xmlWriterArea.WriteFullEndElement();
                        xmlWriterArea.WriteWhitespace("\n");
                    }
                    drSubInstitution.Close();

                    // Closes the Institution RelInst.
                    xmlWriterArea.WriteFullEndElement();
                    xmlWriterArea.WriteWhitespace("\n");

                    // Closes the Mumbai RelInst, so the NIM elements below sit directly under the
                    // root.
                    xmlWriterArea.WriteFullEndElement();
                    xmlWriterArea.WriteWhitespace("\n");

                    // The NIM setting is placed between single quotes to form the id list.
                    userquery = "select * from subgroupmaster where id in ('" + NimIDs + "')";
                    OdbcDataReader drSub = SearchRecord(ConnectionString, userquery);
                    while (drSub.Read())
                    {

                        string strAreaName = drSub["Name"].ToString();
                        string strAreaId = drSub["Id"].ToString();
                        //write the document
                        xmlWriterArea.WriteWhitespace("\n");
                        xmlWriterArea.WriteStartElement("RelInst");
                        xmlWriterArea.WriteAttributeString("name", strAreaName);
                        xmlWriterArea.WriteAttributeString("value", strAreaId);
                        // Each NIM subgroup becomes an empty RelInst element whose parentid is the
                        // text "Area", not an id.
                        xmlWriterArea.WriteAttributeString("parentid", "Area");
                        xmlWriterArea.WriteWhitespace("\n");



                        xmlWriterArea.WriteFullEndElement();
                        xmlWriterArea.WriteWhitespace("\n");
                    }
                    drSub.Close();
                    // Closes the root Area element before the document is finished and the file is
                    // flushed.
                    xmlWriterArea.WriteFullEndElement();
                    xmlWriterArea.WriteWhitespace("\n");
                    xmlWriterArea.WriteEndDocument();
                    xmlWriterArea.Close();
                }
            }
            dr_usermaster.Close();
        }

        /// <summary>
        /// Writes treeImgs\{userId}CustClass.XML for each user of type 1 or 2. Under the root it
        /// lists up to four Customer1 groups: Off Premise, On Premise, Institution, and Temporary
        /// (only if OTHERCUSTCLASS is set). Each of the first three groups is filled with the
        /// customer-class subgroups that match its licence and octroi-zone rules. The settings
        /// commands run on the shared conn field without opening it, so conn must already be open,
        /// for example from an earlier createAreaXML call.
        /// </summary>
        public void createCustClassXML()
        {
            string ConnectionString = "";
            string InstVal = "";
            //Search row from usermaster
            string userquery = "";
            userquery = "select Id from usermaster where type in ('2','1') order by id";
            OdbcDataReader dr_usermaster = SearchRecord(connectionString, userquery);

            string[] ASMDetails = new String[4];
            ConnectionString = System.Configuration.ConfigurationSettings.AppSettings["ConnectionString"];
            // ASMDetails is read in parallel with CustomerClassName below. Index 0 (Off Premise)
            // and index 1 (On Premise) both take ASMRETAIL, index 2 (Institution) takes
            // ASMINSTITUTION, and index 3 is a fixed literal.
            OdbcCommand com = new OdbcCommand("select Name from settings where id = 'ASMRETAIL'", conn);
            ASMDetails[0] = com.ExecuteScalar().ToString();
            ASMDetails[1] = com.ExecuteScalar().ToString();
            com = new OdbcCommand("select Name from settings where id = 'ASMINSTITUTION'", conn);
            ASMDetails[2] = com.ExecuteScalar().ToString();
            ASMDetails[3] = "000000000000001";


            while (dr_usermaster.Read())
            {
                // The file name carries the user id, for example treeImgs\12CustClass.XML.
                string strXMLPath = "treeImgs\\" + dr_usermaster["Id"].ToString() + "CustClass.XML";

                if (!File.Exists(HttpContext.Current.Server.MapPath(strXMLPath)))
                {
                    writer = File.Create(HttpContext.Current.Server.MapPath(strXMLPath));
                    writer.Close();
                }
                //initialize xml writer
                xmlWriterCustClass = new XmlTextWriter(HttpContext.Current.Server.MapPath(strXMLPath), null);

                string offLicVal = "";
                // If the query returned more than one row, the last row read would win. The value
                // is spliced into an SQL in-list below, so it must already be a valid list.
                userquery = "select Name from settings where id = 'OFFLICENCE'";

                OdbcDataReader drOffLicense = SearchRecord(ConnectionString, userquery);
                while (drOffLicense.Read())
                {
                    offLicVal = drOffLicense["Name"].ToString();
                }
                drOffLicense.Close();

                string offPrem = "";
                OdbcCommand itemCom = new OdbcCommand("select Name from settings where id = 'OTHERCUSTCLASS'", conn);
                object itemVal = itemCom.ExecuteScalar();
                // Both null (no row) and DBNull (null column) leave offPrem empty, which turns off
                // the Temporary group and the exclusion it drives.
                if (itemVal != null && itemVal != System.DBNull.Value)
                {
                    offPrem = itemVal.ToString();
                }

                OdbcCommand instCom = new OdbcCommand("select Name from settings where id = 'INSTITUTIONID'", conn);
                object instVal = instCom.ExecuteScalar();
                if (instVal != null && instVal != System.DBNull.Value)
                {
                    InstVal = instVal.ToString();
                }
                // Group labels, indexed in step with ASMDetails. The branches below also compare
                // these labels to choose each group's query.
                string[] CustomerClassName = new String[4];
                CustomerClassName[0] = "Off Premise";
                CustomerClassName[1] = "On Premise";
                CustomerClassName[2] = "Institution";
                CustomerClassName[3] = "Temporary";

                xmlWriterCustClass.WriteStartDocument();
                xmlWriterCustClass.WriteWhitespace("\n");
                xmlWriterCustClass.WriteStartElement("CustomerClass");
                xmlWriterCustClass.WriteAttributeString("value", "0");
                xmlWriterCustClass.WriteWhitespace("\n");

                // Fixed four passes. The first three always open a Customer1 element; the fourth
                // opens one only when offPrem is set.
                for (int custClass = 0; custClass < 4; custClass++)
                {
                    if (custClass < 3)
                    {
                        xmlWriterCustClass.WriteStartElement("Customer1");
                        xmlWriterCustClass.WriteAttributeString("name", CustomerClassName[custClass]);
                        xmlWriterCustClass.WriteAttributeString("value", ASMDetails[custClass]);
                        xmlWriterCustClass.WriteWhitespace("\n");
                    }
                    else
                    {
                        // The Temporary group's value is the OTHERCUSTCLASS list itself. No
                        // children are written for it, and its element is left open for
                        // WriteEndDocument to close.
                        if (offPrem != "")
                        {
                            xmlWriterCustClass.WriteStartElement("Customer1");
                            xmlWriterCustClass.WriteAttributeString("name", CustomerClassName[custClass]);
                            xmlWriterCustClass.WriteAttributeString("value", offPrem);
                            xmlWriterCustClass.WriteWhitespace("\n");
                        }
                    }
                    // Off Premise lists the classes of customers that carry one of the OFFLICENCE
                    // licence types, minus the OTHERCUSTCLASS classes.
                    if (CustomerClassName[custClass] == "Off Premise")
                    {
                        OdbcDataReader  drCustClass1 = null;
                        // The two ? markers take the group's ASMDetails value and then the user
                        // id. A customer qualifies only when its salesman is among the children of
                        // both.
                        userquery = "select id,Name,alias from subgroupmaster where id in (select distinct subgroupid from customerdetails where groupid='CUSTOMERCLASS' and customerid in (select CustomerId from customerdivisionsalesman where userid in (select usercode from fnGetUserChildren(?)) and userid in (select usercode from fnGetUserChildren(?))))";
                        // When the setting is missing, the in-list falls back to '' so the SQL
                        // stays valid.
                        if (offLicVal != "")
                            userquery += "and id in (select distinct customerclassid from vw_customermaster where licencetypeid in (" + offLicVal + "))";
                        else
                            userquery += "and id in (select distinct customerclassid from vw_customermaster where licencetypeid in (''))";
                        // The same '' fallback keeps the "not in" clause valid when OTHERCUSTCLASS
                        // is unset.
                        if (offPrem != "")
                            userquery += "and id not in (" + offPrem + ")";
                        else
                            userquery += "and id not in ('')";

                        drCustClass1 = SearchRecord(ConnectionString, userquery, ASMDetails[custClass], dr_usermaster["Id"].ToString());

                        while (drCustClass1.Read())
                        {

                            string strDetailName = drCustClass1["Name"].ToString();
                            string strDetailId = drCustClass1["Id"].ToString();
                            string strAlias = drCustClass1["alias"].ToString();
                            //write the document
                            xmlWriterCustClass.WriteStartElement("CustClass");
                            // The parentid attribute carries the subgroup's own Name, and value
                            // carries its id.
                            xmlWriterCustClass.WriteAttributeString("parentid", strDetailName);
                            xmlWriterCustClass.WriteAttributeString("value", strDetailId);
                            xmlWriterCustClass.WriteString(strDetailName);
                            xmlWriterCustClass.WriteFullEndElement();
                            xmlWriterCustClass.WriteWhitespace("\n");
                        }
                        drCustClass1.Close();
                        // Closes the Customer1 element of this group.
                        xmlWriterCustClass.WriteFullEndElement();
                        xmlWriterCustClass.WriteWhitespace("\n");
                    }

                    // On Premise is the opposite of Off Premise for licence type: classes without
                    // an off-licence type, again minus OTHERCUSTCLASS.
                    if (CustomerClassName[custClass] == "On Premise")
                    {
                        OdbcDataReader drCustClass1 = null;
                        userquery = "select id,Name,alias from subgroupmaster where id in (select distinct subgroupid from customerdetails where groupid='CUSTOMERCLASS' and customerid in (select CustomerId from customerdivisionsalesman where userid in (select usercode from fnGetUserChildren(?)) and userid in (select usercode from fnGetUserChildren(?))))";
                        if (offLicVal != "")
                            userquery += "and id not in (select distinct customerclassid from vw_customermaster where licencetypeid in (" + offLicVal + "))";
                        else
                            userquery += "and id not in (select distinct customerclassid from vw_customermaster where licencetypeid in (''))";
                        if (offPrem != "")
                            userquery += "and id not in (" + offPrem + ")";
                        else
                            userquery += "and id not in ('')";

                        // This clause also drops classes whose customers are in the INSTITUTIONID
                        // octroi zones, which belong to the Institution group instead.
                        userquery += " and id in (select distinct customerclassid from vw_customermaster where octroizoneid not in (" + InstVal + ") )";
                        drCustClass1 = SearchRecord(ConnectionString, userquery, ASMDetails[custClass], dr_usermaster["Id"].ToString());

                        while (drCustClass1.Read())
                        {

                            string strDetailName = drCustClass1["Name"].ToString();
                            string strDetailId = drCustClass1["Id"].ToString();
                            string strAlias = drCustClass1["alias"].ToString();
                            //write the document
                            xmlWriterCustClass.WriteStartElement("CustClass");
                            xmlWriterCustClass.WriteAttributeString("parentid", strDetailName);
                            xmlWriterCustClass.WriteAttributeString("value", strDetailId);
                            xmlWriterCustClass.WriteString(strDetailName);
                            xmlWriterCustClass.WriteFullEndElement();
                            xmlWriterCustClass.WriteWhitespace("\n");
                        }
                        drCustClass1.Close();
                        xmlWriterCustClass.WriteFullEndElement();
                        xmlWriterCustClass.WriteWhitespace("\n");
                    }
                    // Institution applies no licence filter. It keeps classes of customers in the
                    // INSTITUTIONID octroi zones, minus OTHERCUSTCLASS.
                    if (CustomerClassName[custClass] == "Institution")
                    {
                        OdbcDataReader drCustClass1 = null;
                        userquery = "select id,Name,alias from subgroupmaster where id in (select distinct subgroupid from customerdetails where groupid='CUSTOMERCLASS' and customerid in (select CustomerId from customerdivisionsalesman where userid in (select usercode from fnGetUserChildren(?)) and userid in (select usercode from fnGetUserChildren(?))))";
                        if (offPrem != "")
                            userquery += " and id not in (" + offPrem + ")";
                        else
                            userquery += " and id not in ('')";
                        userquery = userquery + " and id in (select distinct customerclassid from vw_customermaster where octroizoneid in (" + InstVal + ") )";
                        drCustClass1 = SearchRecord(ConnectionString, userquery, ASMDetails[custClass], dr_usermaster["Id"].ToString());
                        while (drCustClass1.Read())
                        {

                            string strDetailName = drCustClass1["Name"].ToString();
                            string strDetailId = drCustClass1["Id"].ToString();
                            string strAlias = drCustClass1["alias"].ToString();
                            //write the document
                            xmlWriterCustClass.WriteStartElement("CustClass");
                            xmlWriterCustClass.WriteAttributeString("parentid", strDetailName);
                            xmlWriterCustClass.WriteAttributeString("value", strDetailId);
                            xmlWriterCustClass.WriteString(strDetailName);
                            xmlWriterCustClass.WriteFullEndElement();
                            xmlWriterCustClass.WriteWhitespace("\n");
                        }
                        drCustClass1.Close();
                        xmlWriterCustClass.WriteFullEndElement();
                        xmlWriterCustClass.WriteWhitespace("\n");
                    }
                }

                // WriteEndDocument closes every element still open, which includes the root
                // CustomerClass and any open Temporary element. Close then flushes the file.
                xmlWriterCustClass.WriteEndDocument();
                xmlWriterCustClass.Close();
            }
            dr_usermaster.Close();
        }
        #endregion

        #region Search Record

        /// <summary>
        /// Runs a query without parameters by passing an empty value list to the parameterised
        /// overload.
        /// </summary>
        public OdbcDataReader SearchRecord(string ConnectionString, string strQuery)
        {
            return SearchRecord(ConnectionString, strQuery, new string[0]);
        }

        /// <summary>
        /// Opens a new connection, binds values to the query's ? markers in order, and returns an
        /// open reader. Closing the reader also closes the connection, so every caller must close
        /// the reader it receives.
        /// </summary>
        private OdbcDataReader SearchRecord(string ConnectionString, string strQuery, params string[] values)
        {
            // Session entries record where a failure happened. ErrorPosition moves to "After
            // OdbcConnection" only once the reader has been opened.
            HttpContext.Current.Session["ErrorLocation"] = "GenClass Class, SearchRecord Function";
            HttpContext.Current.Session["ErrorPosition"] = "Before OdbcConnection";
            OdbcConnection con = new OdbcConnection();
            OdbcCommand com = new OdbcCommand();
            OdbcDataReader dr = null;
            try
            {
                //Creating Connection
                con = new OdbcConnection(ConnectionString);
                con.Open();

                com = new OdbcCommand(strQuery, con);
                // CommandTimeout 0 removes the time limit on the command.
                com.CommandTimeout = 0;
                // ODBC parameters bind by position, not by name, so the @p names are only labels.
                // values[0] fills the first ? marker, and so on. A null value is sent as an empty
                // string.
                for (int i = 0; i < values.Length; i++)
                {
                    com.Parameters.AddWithValue("@p" + i.ToString(), values[i] ?? "");
                }
                // With CloseConnection, the connection's lifetime passes to the reader.
                dr = com.ExecuteReader(CommandBehavior.CloseConnection);
                HttpContext.Current.Session["ErrorPosition"] = "After OdbcConnection";
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // A null reader means opening the connection or running the query failed. In that
                // case the command and connection are released here before the exception continues
                // to the caller.
                if (dr == null)
                {
                    com.Dispose();
                    con.Close();
                }
            }

            // On success the reader, together with its open connection, is returned to the caller.
            return dr;
        }

        #endregion


    }
}
