/*
 * Builds report output from DataSet query results and writes it to a report file, as HTML tables
 * that Excel can open, fixed-width text, CSV or a chart image. excelNewBrand is the entry point:
 * it picks a builder from the format code, adds an extension to the shared rptName field, and
 * writes the returned string to rptPath + rptName. The HTML builders depend on style fields that
 * fetchExcelCss loads from the WinStyleSheet table through the shared ODBC connection. The
 * builders rename DataTable columns in place, so the caller's DataSet is changed after a call.
 */
using System;
using System.IO;
using System.Data;
using System.Data.Odbc;
using System.Text;
using System.Net.Mail;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;

namespace CallaTo
{
    public partial class TestMailImport
    {
        /// <summary>
        /// Accepts each format as a word or a digit, for example "html" or "1". Comparison is
        /// case-sensitive, so "csv" or "graph" matches no case. Returns the generated text, which
        /// stays empty for the graph case, for an unmatched format, or when an exception is caught
        /// and logged.
        /// </summary>
        public string excelNewBrand(DataSet source, string fileName, string title, string title1, string format)
        {
            // Stays empty when no case matches; the non-graph block below then still writes an
            // empty line to rptPath + rptName with no extension added.
            string message ="";
            try
            {

                switch (format)
                {
                    case "html":
                    case "1":
                        WriteToLog("Excel Favourite Report", "Html Case");
                        // The extension is appended to whatever rptName already holds, so the
                        // caller must set the base name before each call.
                        rptName = rptName + ".html";
                        message = Export_Master_ExcelKFUTracking(title, title, title1, "", "", source, true, true);
                        break;
                    case "excel":
                    case "2":
                        WriteToLog("Excel Favourite Report", "Excel Case");
                        // Gets the same HTML markup as the html case; only the file extension
                        // differs, and Excel opens the HTML table from the .xls file.
                        rptName = rptName + ".xls";
                        message = Export_Master_ExcelKFUTracking(title, title, title1, "", "", source, true, true);
                        break;
                    case "ascii":
                    case "3":
                        WriteToLog("Excel Favourite Report", "Ascii Case");
                        rptName = rptName + ".txt";
                        // Fixed-width text reads only the first table of the DataSet.
                        message = Export_To_Text(title, title, title1, "", "", source, true, true);
                      
                        break;
                    case "CSV":
                    case "4":
                        WriteToLog("Excel Favourite Report", "CSV Case");
                        rptName = rptName + ".csv";
                        // Only the first DataTable is passed to the CSV builder.
                        message = Export_to_CSV(title, title, title1, "", "", source.Tables[0], true, true);
                        break;
                    case "Graph":
                    case "5":
                        // Ends up holding only the first column whose name is neither SL nor
                        // GRANDTOTAL, because later columns are ignored once it is set. For
                        // columns SL, Region, Sales it becomes "Region".
                        string w_cols = "";

                        rptName = rptName + ".Gif";
                        WriteToLog("Excel Favourite Report", "Graph Case");
                        for (int i = 0; i <= source.Tables[0].Columns.Count - 1; i++)
                        {
                            string dcol = source.Tables[0].Columns[i].ColumnName;
                            if (dcol != "SL" && dcol != "GRANDTOTAL")
                            {
                                if (w_cols == "")
                                    w_cols = dcol;
                            }
                        }
                        // The chart call writes its own file to rptPath + rptName, so the
                        // file-writing block below is skipped for this format.
                        DashBoard dbdObj = new DashBoard("EmailGraph");
                        dbdObj.DataSetToChart(source, GraphType, title1, "", w_cols, rptPath + rptName);                      
                        break;
                    
                    case "CurrentSalesStatus":
                    case "6":                            
                            WriteToLog("Excel Favourite Report", "Html Case");
                             rptName = rptName + ".html";
                             // Uses the .html extension and its own HTML builder for the current
                             // sales status layout.
                             message = CurrentSalesStatus_Excel(title, title, title1, "", "", source, true, true);
                       
                        break;
                }
                
// Graph output has already been written by the chart call, so only the string-returning formats
// reach this file write.
if(format != "5" && format != "Graph")

{
                WriteToLog("Excel Favourite Report", "Before Checking File Exist For Path " + rptPath + rptName);
                // Creates an empty file first when none exists; the StreamWriter below would also
                // create it.
                if (!File.Exists(rptPath + rptName))
                {
                    FileStream ofs = File.Create(rptPath + rptName);
                    ofs.Close();
                }
                WriteToLog("Excel Favourite Report", "After Checking File Exist Or Create New File");
                // Passing false to the StreamWriter overwrites any earlier content instead of
                // appending to it.
                TextWriter fs = new StreamWriter(rptPath + rptName, false);
                fs.WriteLine(message);
                fs.Close();
                WriteToLog("Excel Favourite Report", "After Writing to File");

                // The shared connection is closed only on this path; the graph path leaves it in
                // whatever state the builders left it.
                conn.Close();
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from the file write, is only logged, and message is
                // returned as it stood.
                WriteToLog("excel Favourite Report", ex.Message);
            }

             
            return  message;

        }


        /// <summary>
        /// Renders two tables from oDS as one HTML string: Tables[0] under a title block, then
        /// Tables[1] after a line break. oDS needs at least two tables, because a missing Tables[1]
        /// throws an exception that the OdbcException catch does not handle. The isColumnHeader and
        /// isSrno flags choose between four cell layouts for headers and rows.
        /// </summary>
        public string Export_Master_ExcelPrimVsSec(string CName, string ReportTitle, string Control, string WC, string Criteria, DataSet oDS, bool isColumnHeader, bool isSrno)
        {
            // Clears the shared compname field.
            compname = "";
            WriteToLog("Export_Master_Excel ", "Start");
            StringBuilder strHTMLBuild = null;
            try
            {
                WriteToLog("Export_Master_Excel ", "Before Creating  Object");
                // Column count of the primary table, used as the colspan of the title rows.
                int cnt = oDS.Tables[0].Columns.Count;
                StringWriter sw = new StringWriter();
                HtmlTextWriter htw = new HtmlTextWriter(sw);
                strHTMLBuild = new StringBuilder();
                strHTMLBuild.Append("<table>");
                WriteToLog("Export_Master_Excel ", "Before isColumnHeader If Condition");

                if (isColumnHeader)
                {

                    // With headers on, the opening "<table>" just appended is removed so the title
                    // block can start its own nested table.
                    strHTMLBuild.Replace("<table>", "");
                    strHTMLBuild.Append("<table><tr align=center><TD align=center colspan=" + oDS.Tables[0].Columns.Count.ToString() + "> <FONT face=\"Verdana, Arial, Helvetica, sans-serif\" color=\"Navy\" size=\"2\"></FONT>");
                    // ReportTitle and Control are HTML-encoded. WC and Criteria, below, are
                    // inserted as they are, so any markup in them reaches the output.
                    strHTMLBuild.Append("<table><tr><TD align=center colspan=" + cnt.ToString() + "> <FONT face=\"Verdana, Arial, Helvetica, sans-serif\" color=\"Navy\" size=\"2\">" + HttpUtility.HtmlEncode(ReportTitle) + "</FONT>");
                    strHTMLBuild.Append("</TD></tr>");
                    strHTMLBuild.Append("<tr><TD align=center colspan=" + cnt.ToString() + "> <FONT face=\"Verdana, Arial, Helvetica, sans-serif\" color=\"Navy\" size=\"2\">" + HttpUtility.HtmlEncode(Control) + "</FONT>");
                    strHTMLBuild.Append("</TD></tr>");
                    strHTMLBuild.Append("<tr><TD align=center colspan=" + cnt.ToString() + "> <FONT face=\"Verdana, Arial, Helvetica, sans-serif\" color=\"Navy\" size=\"2\">" + WC + "</FONT>");
                    strHTMLBuild.Append("</TD></tr>");
                    strHTMLBuild.Append("<tr><TD align=center colspan=" + cnt.ToString() + "> <FONT face=\"Verdana, Arial, Helvetica, sans-serif\" color=\"Navy\" size=\"2\">" + Criteria + "</FONT>");
                    strHTMLBuild.Append("</TD></tr></table>");

                    strHTMLBuild.Append("<table border=\"1\" cellspacing=\"0\" cellpadding=\"3\" style=\"font-family: Verdana, Arial, Helvetica, sans-serif;\" >");
                    strHTMLBuild.Append("<tr style=\"color:#FFF;background-color:#03668D;font-weight:bold;text-align:left;font-size: 10px;\">");


                    for (int i = 0; i <= oDS.Tables[0].Columns.Count - 1; i++)
                    {
                        string w_col = oDS.Tables[0].Columns[i].ColumnName.ToString();
                        int pos = 0;
                        // A column name such as "12~Sales" is cut after its first "~" to "Sales".
                        // The DataTable column itself is renamed, so the caller sees the new name.
                        if (w_col.Contains("~"))
                        {
                            pos = w_col.IndexOf("~");
                            string w_tmpcol = w_col.Substring(pos + 1);
                            w_col = w_tmpcol;
                            oDS.Tables[0].Columns[i].ColumnName = w_tmpcol;
                            oDS.Tables[0].AcceptChanges();
                        }

                        if (isSrno & isColumnHeader)
                        {

                            string colnew = oDS.Tables[0].Columns[i].ColumnName.ToString();
                            // Header text is cut after the first "}" when present, otherwise after
                            // the first ":". For example, "A:{x}Total" gives "Total" and "A:Total"
                            // gives "Total"; a name without ":" is used whole.
                            if (!(colnew.IndexOf(":") < 0))
                            {
                                if (!(colnew.IndexOf("}") < 0))
                                {
                                    strHTMLBuild.Append("<td width ='30px' style=\"font-family:Verdana, Arial, Helvetica, sans-serif;font-size:10pt;align=right;\"> " + HttpUtility.HtmlEncode(colnew.Substring(colnew.IndexOf("}") + 1)) + " </td>");
                                }
                                else
                                    strHTMLBuild.Append("<td width ='30px' style=\"font-family:Verdana, Arial, Helvetica, sans-serif;font-size:10pt;align=right;\"> " + HttpUtility.HtmlEncode(colnew.Substring(colnew.IndexOf(":") + 1)) + " </td>");

                            }
                            else
                                strHTMLBuild.Append("<td width ='30px' style=\"font-family:Verdana, Arial, Helvetica, sans-serif;font-size:10pt;align=right;\"> " + HttpUtility.HtmlEncode(colnew.ToString()) + " </td>");
                        }
                        // Without serial numbers, the SL column gets no header cell, which keeps
                        // the header row aligned with the data rows below, where SL is also
                        // skipped.
                        if (!isSrno & isColumnHeader)
                        {
                            if (oDS.Tables[0].Columns[i].ColumnName != "SL")
                                strHTMLBuild.Append("<td style=\"font-family:Verdana, Arial, Helvetica, sans-serif;font-size:10pt;align=right;\"> " + HttpUtility.HtmlEncode(oDS.Tables[0].Columns[i].ColumnName.ToString()) + " </td>");
                        }
                    }
                    strHTMLBuild.Append("</tr>");

                }
                WriteToLog("Export_Master_Excel ", "After isColumnHeader If Condition, Before Writing Rows For Loop ");
                for (int j = 0; j <= oDS.Tables[0].Rows.Count - 1; j++)
                {
                    // Set once a cell holds "GRANDTOTAL" or "AVAILABILITY" in the no-header
                    // layouts. Every later cell of that row is then skipped, leaving an empty or
                    // shortened row.
                    bool blankRecord = false;
                    strHTMLBuild.Append("<tr align=right>");
                    for (int i = 0; i <= oDS.Tables[0].Columns.Count - 1; i++)
                    {
                        if (!blankRecord)
                        {
                            // In the serial-number layout with headers, each cell goes through the
                            // same ":" and "}" trimming as the header names.
                            if (isSrno & isColumnHeader)
                            {
                                string colnew = oDS.Tables[0].Rows[j][i].ToString();
                                if (!(colnew.IndexOf(":") < 0))
                                {
                                    if (!(colnew.IndexOf("}") < 0))
                                    {
                                        strHTMLBuild.Append("<td width ='30px' style=\"font-family:Verdana, Arial, Helvetica, sans-serif;font-size:10pt;align=right;\"> " + HttpUtility.HtmlEncode(colnew.Substring(colnew.IndexOf("}") + 1)) + " </td>");
                                    }
                                    else
                                        strHTMLBuild.Append("<td width ='30px' style=\"font-family:Verdana, Arial, Helvetica, sans-serif;font-size:10pt;align=right;\"> " + HttpUtility.HtmlEncode(colnew.Substring(colnew.IndexOf(":") + 1)) + " </td>");
                                }
                                else
                                    strHTMLBuild.Append("<td width ='30px' style=\"font-family:Verdana, Arial, Helvetica, sans-serif;font-size:10pt;align=right;\"> " + HttpUtility.HtmlEncode(colnew.ToString()) + " </td>");
                            }
                            // In this layout, the GRANDTOTAL column is left out, and empty values
                            // are written as 0.
                            if (isSrno && !isColumnHeader)
                            {
                                if (oDS.Tables[0].Columns[i].ColumnName != "GRANDTOTAL")
                                {
                                    string sc = oDS.Tables[0].Rows[j][i].ToString();
                                    if (sc == "GRANDTOTAL" || sc == "AVAILABILITY")
                                        blankRecord = true;
                                    else
                                        strHTMLBuild.Append("<td align=right>" + HttpUtility.HtmlEncode(oDS.Tables[0].Rows[j][i].ToString() == "" ? 0 : oDS.Tables[0].Rows[j][i]) + "</td>");
                                }
                            }
                            // Skips the SL column so the cells line up with the header row, which
                            // also omitted it, and writes empty values as 0.
                            if (!isSrno & isColumnHeader)
                            {
                                if (oDS.Tables[0].Columns[i].ColumnName != "SL")
                                    strHTMLBuild.Append("<td align=right>" + HttpUtility.HtmlEncode(oDS.Tables[0].Rows[j][i].ToString() == "" ? 0 : oDS.Tables[0].Rows[j][i]) + "</td>");
                            }
                            // Drops both SL and GRANDTOTAL columns, and stops the row at a total
                            // or availability marker value.
                            if (!isSrno && !isColumnHeader)
                            {
                                if (oDS.Tables[0].Columns[i].ColumnName != "SL" && oDS.Tables[0].Columns[i].ColumnName != "GRANDTOTAL")
                                {
                                    string sc = oDS.Tables[0].Rows[j][i].ToString();
                                    if (sc == "GRANDTOTAL" || sc == "AVAILABILITY")
                                        blankRecord = true;
                                    else
                                        strHTMLBuild.Append("<td align=right>" + HttpUtility.HtmlEncode(oDS.Tables[0].Rows[j][i].ToString() == "" ? 0 : oDS.Tables[0].Rows[j][i]) + "</td>");
                                }
                            }
                        }

                    }
                    strHTMLBuild.Append("</tr>");
                }
                WriteToLog("Export_Master_Excel ", "After Writing Rows For Loop ");
                // The closing tags are appended whether or not the header block opened the nested
                // table.
                strHTMLBuild.Append("</table></td></tr></Table>");

                //Secondary Data
                strHTMLBuild.Append("<br>");
                // The secondary section repeats the primary layout on Tables[1], without the title
                // block.
                cnt = oDS.Tables[1].Columns.Count;
                strHTMLBuild.Append("<table>");
                WriteToLog("Export_Master_Excel ", "Before isColumnHeader If Condition");



                // The secondary table gets only its column header row; the report titles are
                // printed once, above the primary table.
                if (isColumnHeader)
                {

                    strHTMLBuild.Append("<table border=\"1\" cellspacing=\"0\" cellpadding=\"3\" style=\"font-family: Verdana, Arial, Helvetica, sans-serif;\" >");
                    strHTMLBuild.Append("<tr style=\"color:#FFF;background-color:#03668D;font-weight:bold;text-align:left;font-size: 10px;\">");


                    // Column renaming on "~" changes Tables[1] in place, just as it does for the
                    // primary table.
                    for (int i = 0; i <= oDS.Tables[1].Columns.Count - 1; i++)
                    {
                        string w_col = oDS.Tables[1].Columns[i].ColumnName.ToString();
                        int pos = 0;
                        if (w_col.Contains("~"))
                        {
                            pos = w_col.IndexOf("~");
                            string w_tmpcol = w_col.Substring(pos + 1);
                            w_col = w_tmpcol;
                            oDS.Tables[1].Columns[i].ColumnName = w_tmpcol;
                            oDS.Tables[1].AcceptChanges();
                        }

                        if (isSrno & isColumnHeader)
                        {
                            string colnew = oDS.Tables[1].Columns[i].ColumnName.ToString();
                            if (!(colnew.IndexOf(":") < 0))
                            {
                                if (!(colnew.IndexOf("}") < 0))
                                {
                                    strHTMLBuild.Append("<td width ='30px' style=\"font-family:Verdana, Arial, Helvetica, sans-serif;font-size:10pt;align=right;\"> " + HttpUtility.HtmlEncode(colnew.Substring(colnew.IndexOf("}") + 1)) + " </td>");
                                }
                                else
                                    strHTMLBuild.Append("<td width ='30px' style=\"font-family:Verdana, Arial, Helvetica, sans-serif;font-size:10pt;align=right;\"> " + HttpUtility.HtmlEncode(colnew.Substring(colnew.IndexOf(":") + 1)) + " </td>");

                            }
                            else
                                strHTMLBuild.Append("<td width ='30px' style=\"font-family:Verdana, Arial, Helvetica, sans-serif;font-size:10pt;align=right;\"> " + HttpUtility.HtmlEncode(colnew.ToString()) + " </td>");
                        }
                        if (!isSrno & isColumnHeader)
                        {
                            if (oDS.Tables[1].Columns[i].ColumnName != "SL")
                                strHTMLBuild.Append("<td style=\"font-family:Verdana, Arial, Helvetica, sans-serif;font-size:10pt;align=right;\"> " + HttpUtility.HtmlEncode(oDS.Tables[1].Columns[i].ColumnName.ToString()) + " </td>");
                        }
                    }
                    strHTMLBuild.Append("</tr>");

                }
                WriteToLog("Export_Master_Excel ", "After isColumnHeader If Condition, Before Writing Rows For Loop ");
                // Row rules match the primary table: the same flag combinations, the same marker
                // values that end a row, and empty values written as 0.
                for (int j = 0; j <= oDS.Tables[1].Rows.Count - 1; j++)
                {
                    bool blankRecord = false;
                    strHTMLBuild.Append("<tr align=right>");
                    for (int i = 0; i <= oDS.Tables[1].Columns.Count - 1; i++)
                    {
                        if (!blankRecord)
                        {
                            if (isSrno & isColumnHeader)
                            {
                                string colnew = oDS.Tables[1].Rows[j][i].ToString();
                                if (!(colnew.IndexOf(":") < 0))
                                {
                                    if (!(colnew.IndexOf("}") < 0))
                                    {
                                        strHTMLBuild.Append("<td width ='30px' style=\"font-family:Verdana, Arial, Helvetica, sans-serif;font-size:10pt;align=right;\"> " + HttpUtility.HtmlEncode(colnew.Substring(colnew.IndexOf("}") + 1)) + " </td>");
                                    }
                                    else
                                        strHTMLBuild.Append("<td width ='30px' style=\"font-family:Verdana, Arial, Helvetica, sans-serif;font-size:10pt;align=right;\"> " + HttpUtility.HtmlEncode(colnew.Substring(colnew.IndexOf(":") + 1)) + " </td>");
                                }
                                else
                                    strHTMLBuild.Append("<td width ='30px' style=\"font-family:Verdana, Arial, Helvetica, sans-serif;font-size:10pt;align=right;\"> " + HttpUtility.HtmlEncode(colnew.ToString()) + " </td>");
                            }
                            if (isSrno && !isColumnHeader)
                            {
                                if (oDS.Tables[1].Columns[i].ColumnName != "GRANDTOTAL")
                                {
                                    string sc = oDS.Tables[1].Rows[j][i].ToString();
                                    if (sc == "GRANDTOTAL" || sc == "AVAILABILITY")
                                        blankRecord = true;
                                    else
                                        strHTMLBuild.Append("<td align=right>" + HttpUtility.HtmlEncode(oDS.Tables[1].Rows[j][i].ToString() == "" ? 0 : oDS.Tables[1].Rows[j][i]) + "</td>");
                                }
                            }
                            if (!isSrno & isColumnHeader)
                            {
                                if (oDS.Tables[1].Columns[i].ColumnName != "SL")
                                    strHTMLBuild.Append("<td align=right>" + HttpUtility.HtmlEncode(oDS.Tables[1].Rows[j][i].ToString() == "" ? 0 : oDS.Tables[1].Rows[j][i]) + "</td>");
                            }
                            if (!isSrno && !isColumnHeader)
                            {
                                if (oDS.Tables[1].Columns[i].ColumnName != "SL" && oDS.Tables[1].Columns[i].ColumnName != "GRANDTOTAL")
                                {
                                    string sc = oDS.Tables[1].Rows[j][i].ToString();
                                    if (sc == "GRANDTOTAL" || sc == "AVAILABILITY")
                                        blankRecord = true;
                                    else
                                        strHTMLBuild.Append("<td align=right>" + HttpUtility.HtmlEncode(oDS.Tables[1].Rows[j][i].ToString() == "" ? 0 : oDS.Tables[1].Rows[j][i]) + "</td>");
                                }
                            }
                        }

                    }
                    strHTMLBuild.Append("</tr>");
                }
                WriteToLog("Export_Master_Excel ", "After Writing Rows For Loop ");
                strHTMLBuild.Append("</table></td></tr></Table>");




            }
            catch (OdbcException ex)
            {
                WriteToLog("Export_Master_Excel Function", ex.ToString());
            }
            WriteToLog("Export_Master_Excel ", "End");
            // Returns the markup built so far when an OdbcException was caught, since the builder
            // is created before any work that could throw.
            return strHTMLBuild.ToString();
        }
        #region Export Text
        /// <summary>
        /// Produces fixed-width plain text from the first table only. The header lines, the rule
        /// lines and the column headings are written only when isColumnHeader is true. Null title
        /// strings or a missing first table throw exceptions that the OdbcException catch does not
        /// handle.
        /// </summary>
        public string Export_To_Text
            (string CName, string ReportTitle, string Control, string WC, string Criteria, DataSet ds, bool isColumnHeader, bool isSrno)
        {
            CName = "";
            WriteToLog("Export_To_Text ", "Start");
            StringBuilder strHTMLBuild = new StringBuilder();

            try
            {
                WriteToLog("Export_To_Text ", "Before If ColumnHeader Condition");
                if (isColumnHeader)
                {
                    WriteToLog("Export_To_Text ", "Inside If ColumnHeader Condition");
                    // Centres the title roughly, assuming 30 characters per column. With 4 columns
                    // and a 20-character title, the padded width is (120 + 20) / 2 = 70, so 50
                    // spaces come before the title.
                    strHTMLBuild.Append(ReportTitle.PadLeft((ds.Tables[0].Columns.Count * 30 + ReportTitle.Length) / 2, ' '));
                    strHTMLBuild.Append("\r\n");
                    // Control, WC and Criteria are centred on 50 characters per column. With 4
                    // columns and a 10-character string, the width is (200 + 10) / 2 = 105, giving
                    // 95 leading spaces. PadLeft never shortens a string that is already longer.
                    strHTMLBuild.Append(Control.PadLeft((ds.Tables[0].Columns.Count * 50 + Control.Length) / 2, ' '));
                    strHTMLBuild.Append("\r\n");
                    strHTMLBuild.Append(WC.PadLeft((ds.Tables[0].Columns.Count * 50 + WC.Length) / 2, ' '));
                    strHTMLBuild.Append("\r\n");
                    strHTMLBuild.Append(Criteria.PadLeft((ds.Tables[0].Columns.Count * 50 + Criteria.Length) / 2, ' '));
                    strHTMLBuild.Append("\r\n");
                    // The dashed rule is 40 characters per column, so 4 columns give 160 dashes.
                    strHTMLBuild.Append("".PadRight(ds.Tables[0].Columns.Count * 40, '-'));
                    strHTMLBuild.Append("\r\n");
                    for (int i = 0; i <= ds.Tables[0].Columns.Count - 1; i++)
                    {
                        // Headings are padded to 45 characters but not cut, so a longer column
                        // name shifts the columns after it.
                        if (isSrno & isColumnHeader)
                            strHTMLBuild.Append(ds.Tables[0].Columns[i].ToString().PadRight(45, ' '));
                        if (!isSrno & isColumnHeader)
                        {
                            if (ds.Tables[0].Columns[i].ColumnName != "SL")
                                strHTMLBuild.Append(ds.Tables[0].Columns[i].ToString().PadRight(45, ' '));
                        }
                    }
                    strHTMLBuild.Append("\r\n");
                    strHTMLBuild.Append("".PadRight(ds.Tables[0].Columns.Count * 40, '-'));
                    strHTMLBuild.Append("\r\n");

                }
                WriteToLog("Export_To_Text ", "After If ColumnHeader Condition and Before Writing For Loop Data Row ");
                for (int j = 0; j <= ds.Tables[0].Rows.Count - 1; j++)
                {
                    bool blankrecord = false;
                    for (int i = 0; i <= ds.Tables[0].Columns.Count - 1; i++)
                    {
                        if (!blankrecord)
                        {
                            // Data cells are padded to 45 and cut at 45, so "abc" becomes "abc"
                            // followed by 42 spaces, and a 50-character value loses its last 5
                            // characters.
                            if (isSrno & isColumnHeader)
                                strHTMLBuild.Append(ds.Tables[0].Rows[j][i].ToString().PadRight(45, ' ').Substring(0, 45));
                            // Without headers, the GRANDTOTAL column is omitted, and a cell
                            // holding "GRANDTOTAL" or "AVAILABILITY" ends the output of that row.
                            if (isSrno && !isColumnHeader)
                            {
                                if (ds.Tables[0].Columns[i].ColumnName != "GRANDTOTAL")
                                {
                                    string sc = ds.Tables[0].Rows[j][i].ToString();
                                    if (sc == "GRANDTOTAL" || sc == "AVAILABILITY")
                                        blankrecord = true;
                                    else
                                        strHTMLBuild.Append(ds.Tables[0].Rows[j][i].ToString().PadRight(45, ' ').Substring(0, 45));
                                }
                            }

                            // Skips the SL column so the data stays under the headings, which also
                            // left SL out.
                            if (!isSrno & isColumnHeader)
                            {
                                if (ds.Tables[0].Columns[i].ColumnName != "SL")
                                    strHTMLBuild.Append(ds.Tables[0].Rows[j][i].ToString().PadRight(45, ' ').Substring(0, 45));
                            }
                            // Drops both SL and GRANDTOTAL columns, and applies the same marker
                            // rule that ends a row.
                            if (!isSrno && !isColumnHeader)
                            {
                                if (ds.Tables[0].Columns[i].ColumnName != "SL" && ds.Tables[0].Columns[i].ColumnName != "GRANDTOTAL")
                                {
                                    string sc = ds.Tables[0].Rows[j][i].ToString();
                                    if (sc == "GRANDTOTAL" || sc == "AVAILABILITY")
                                        blankrecord = true;
                                    else
                                        strHTMLBuild.Append(ds.Tables[0].Rows[j][i].ToString().PadRight(45, ' ').Substring(0, 45));
                                }
                            }
                        }
                    }
                    // Each source row ends with CRLF, even when a marker cut it short.
                    strHTMLBuild.Append("\r\n");
                }
                WriteToLog("Export_To_Text ", "After For Loop For Writing DataRow");

            }

            catch (OdbcException ex)
            {
                // Only ODBC errors are caught here; the text built up to the failure is still
                // returned.
                WriteToLog("Export_To_Text Function", ex.ToString());
            }
            WriteToLog("Export_To_Text ", "End");
            return strHTMLBuild.ToString();
        }



        #endregion
        
        #region excelcsscode


        /// <summary>
        /// Fills the style fields used by Export_Master_Excel, running one query per
        /// comma-separated name in the strWinCss field. Names are not trimmed, so " excelTD" is
        /// queried with its space and matches no case in the switch.
        /// </summary>
        public void fetchExcelCss()

        {
          string[] strSplit = strWinCss.Split(',');

            for (int i = 0; i < strSplit.Length; i++)
            {
                GetCssClassProperty(strSplit[i]);

            }


        }

        /// <summary>
        /// Loads the CSSProperty text for one style name and stores it in the field that matches
        /// the name. The connection must be closed on entry, because opening an already open
        /// OdbcConnection throws an exception.
        /// </summary>
        private void GetCssClassProperty(String className)
        {
            String CssProperty = "";
            conn.Open();
            // ODBC binds "?" placeholders by position, so the name given to the parameter only
            // labels it.
            cmd = new OdbcCommand("SELECT CSSProperty  FROM WinStyleSheet where CSSName= ?", conn);
            cmd.Parameters.AddWithValue("@CSSName", className);
            OdbcDataReader myReader1 = cmd.ExecuteReader();
            while (myReader1.Read())
            {
                
                // When several rows match, the last one wins. The value is wrapped in double
                // quotes so it can follow "style=" directly in the markup.
                CssProperty = "\"" + myReader1["CSSProperty"].ToString() + "\"";
            }
            // A name not listed here is still queried but its result is discarded. A listed name
            // with no row in the table sets its field to an empty string.
            switch (className)
            {
                case "excelHeader":
                    excelHeader = CssProperty;break;                    
                case "excelTitle":
                    excelTitle = CssProperty;break;
               case "excelTD":
                    excelTD = CssProperty;break;
                case "excelTable":
                    excelTable = CssProperty; break;
                case "excelTotal":
                    excelTotal = CssProperty; break; 
                   
                case "excelMainHeader":
                    excelMainHeader = CssProperty; break;
                case "excelRed":
                    excelRed = CssProperty;break;
                case "excelGreen":
                    excelGreen = CssProperty; break;
                    

                    
            }
            // Closes the connection so the next style name can open it again.
            conn.Close();

        }

        #endregion

        /// <summary>
        /// Renders every table in oDS as one HTML document styled with the fields that
        /// fetchExcelCss loads, visiting the tables from last to first. Column names can be
        /// replaced through FindControlNameById and GetControlName, and the new names are written
        /// back into the DataSet. Rows whose second column reads SUBTOTAL or GRANDTOTAL get the
        /// total style.
        /// </summary>
        public string Export_Master_Excel(string CName, string ReportTitle, string Control, string WC, string Criteria, DataSet oDS, bool isColumnHeader, bool isSrno)
        {
            // Must run first so the style fields read below are filled. Its exceptions occur
            // outside the try block and reach the caller.
            fetchExcelCss();
            StringBuilder strHTMLBuild = null;
            CName = "";
            try
            {
                strHTMLBuild = new StringBuilder();

                // The first title cell spans the column count of Tables[0], even though the loop
                // below starts with the last table.
                strHTMLBuild.Append("<html><body><table style=" + excelTable.ToString() + "><tr><TD colspan=" + oDS.Tables[0].Columns.Count.ToString() + " style=" + excelMainHeader.ToString() + ">" + HttpUtility.HtmlEncode(ReportTitle));
                WriteToLog("Export_Master_Excel ", "After connection open");

                // Iterates from the last table index down to 0, so with tables A, B, C the output
                // order is C, B, A.
                for (int k = oDS.Tables.Count - 1; k > -1; k--)
                {
                    int cnt = oDS.Tables[k].Columns.Count;
                    if (isColumnHeader)
                    {
                        strHTMLBuild.Append("</TD></tr>");
                        // Stamps the local time when the report is built, for example "05-Mar-2024
                        // 14:07:09".
                        strHTMLBuild.Append("<tr><TD colspan=" + cnt.ToString() + " style=" + excelTitle.ToString() + "> Generated On " + DateTime.Now.ToString("dd-MMM-yyyy HH:mm:ss"));
                        strHTMLBuild.Append("</TD></tr>");
                        strHTMLBuild.Append("<tr><TD colspan=" + cnt.ToString() + " style=" + excelTitle.ToString() + ">" + HttpUtility.HtmlEncode(Control));
                        strHTMLBuild.Append("</TD></tr>");
                        // WC and Criteria are appended without HTML encoding.
                        strHTMLBuild.Append("<tr><TD colspan=" + cnt.ToString() + " style=" + excelTitle.ToString() + ">" + WC);
                        strHTMLBuild.Append("</TD></tr>");
                        strHTMLBuild.Append("<tr><TD colspan=" + cnt.ToString() + " style=" + excelTitle.ToString() + ">" + Criteria);
                        strHTMLBuild.Append("</TD></tr></table>");

                        strHTMLBuild.Append("<table border=\"1\" cellspacing=\"0\" cellpadding=\"3\">");
                        strHTMLBuild.Append("<tr style=" + excelHeader.ToString() + ">");

                        for (int i = 0; i <= oDS.Tables[k].Columns.Count - 1; i++)
                        {
                            string w_col = oDS.Tables[k].Columns[i].ColumnName.ToString();
                            // When the lookup returns a non-empty name, the DataTable column is
                            // renamed to it; otherwise the original name is kept.
                            string FCName = FindControlNameById(w_col);
                            if (FCName != null && FCName != "")
                            {
                                oDS.Tables[k].Columns[i].ColumnName = FCName;
                            }

                            TestMailImport t = new TestMailImport();

                            if (isSrno & isColumnHeader)
                            {
                                string colnew = oDS.Tables[k].Columns[i].ColumnName.ToString();
                                int pos = 0;
                                int strtpos = 0;
                                string value = "";

                                // Header names containing ":{" are cleaned before lookup. For
                                // example, "12:{A}Sales" has ":{A}" replaced by "-", giving
                                // "12-Sales", and ":{A}Sales" becomes "-Sales" and then, with the
                                // leading dash dropped, "Sales".
                                if (colnew.IndexOf(":{") >= 0)
                                {
                                    while (colnew.IndexOf(":{") >= 0)
                                    {
                                        // The first "}" must come after the first ":{"; otherwise
                                        // the Substring length is negative and an
                                        // ArgumentOutOfRangeException leaves the method.
                                        pos = colnew.IndexOf("}");
                                        strtpos = colnew.IndexOf(":{");
                                        value = colnew.Substring(strtpos, pos + 1 - strtpos);
                                        // Replace swaps every occurrence of the cut text, not only
                                        // the first one.
                                        colnew = colnew.Replace(value, "-");
                                        if (colnew.IndexOf("-") == 0)
                                        {
                                            pos = colnew.IndexOf("-");
                                            value = colnew.Substring(pos + 1);
                                            colnew = value;
                                        }
                                    }
                                    // Replace removes every ":" at once, so this loop runs at most
                                    // one pass.
                                    while (colnew.IndexOf(":") >= 0)
                                    {
                                        value = colnew.Substring(colnew.IndexOf(":"), 1);
                                        value = colnew.Replace(value, "");
                                        colnew = value;
                                    }
                                    colnew = GetControlName(colnew);
                                    strHTMLBuild.Append("<td> " + HttpUtility.HtmlEncode(colnew) + " </td>");
                                }
                                else
                                {
                                    colnew = GetControlName(colnew);
                                    strHTMLBuild.Append("<td> " + HttpUtility.HtmlEncode(colnew.ToString()) + " </td>");
                                }
                            }
                            // Without serial numbers, the SL column gets no header cell, and the
                            // other names still go through GetControlName.
                            if (!isSrno & isColumnHeader)
                            {
                                if (oDS.Tables[k].Columns[i].ColumnName != "SL")
                                {
                                    string colnew = oDS.Tables[k].Columns[i].ColumnName.ToString();
                                    colnew = GetControlName(colnew);
                                    strHTMLBuild.Append("<td> " + HttpUtility.HtmlEncode(colnew) + " </td>");
                                }
                            }
                        }
                        strHTMLBuild.Append("</tr>");
                    }

                    for (int j = 0; j <= oDS.Tables[k].Rows.Count - 1; j++)
                    {
                        bool blankRecord = false;
                        // Each data row takes the excelTD style, whatever the flag combination.
                        strHTMLBuild.Append("<tr style = " + excelTD.ToString() + ">");
                        for (int i = 0; i <= oDS.Tables[k].Columns.Count - 1; i++)
                        {
                            if (!blankRecord)
                            {
                                string cell = oDS.Tables[k].Rows[j][i].ToString();
                                bool resultNum = IsNumeric(cell);
                                // The second column of the row decides whether the row is a
                                // subtotal or grand total, so every table needs at least two
                                // columns.
                                string pCol = oDS.Tables[k].Rows[j][1].ToString();
                                if (isSrno & isColumnHeader)
                                {
                                    if (pCol == "SUBTOTAL" || pCol == "GRANDTOTAL")
                                    {
                                        if (resultNum)
                                        {
                                            // Numeric total cells that contain "." keep the full
                                            // total style. Whole numbers have the
                                            // "mso-number-format:0\.00;" rule, which tells Excel
                                            // to show two decimals, removed so they display as
                                            // entered.
                                            if (cell.Contains("."))
                                                strHTMLBuild.Append("<td style=" + excelTotal.ToString() + ">" + HttpUtility.HtmlEncode(cell) + "</td>");
                                            else
                                                strHTMLBuild.Append("<td style=" + excelTotal.Replace("mso-number-format:0\\.00;", "").ToString() + ">" + HttpUtility.HtmlEncode(cell) + "</td>");
                                        }
                                        else
                                            strHTMLBuild.Append("<td style=" + excelTotal.Replace("right", "left").ToString() + ">" + HttpUtility.HtmlEncode(cell) + "</td>");
                                    }
                                    else if (resultNum)
                                    {
                                        strHTMLBuild.Append("<td>" + HttpUtility.HtmlEncode(cell) + "</td>");
                                    }
                                    else
                                    {
                                        // When the colon sits at index 13 through 16, the cell is
                                        // shown whole. At any other index, the text through the
                                        // colon is dropped, so "AB:Text" shows "Text".
                                        int cPos = cell.IndexOf(":");
                                        if (cPos >= 0)
                                        {
                                            if (cPos == 13 || cPos == 14 || cPos == 15 || cPos == 16)
                                                strHTMLBuild.Append("<td align=\"left\">" + HttpUtility.HtmlEncode(cell) + "</td>");
                                            else
                                                strHTMLBuild.Append("<td align=\"left\">" + HttpUtility.HtmlEncode(cell.Substring(cPos + 1)) + "</td>");
                                        }
                                        else if (cell.IndexOf("}") >= 0)
                                        {
                                            // Without a colon, text after the first "}" is kept,
                                            // so "{x}Name" shows "Name".
                                            strHTMLBuild.Append("<td align=\"left\">" + HttpUtility.HtmlEncode(cell.Substring(cell.IndexOf("}") + 1)) + "</td>");
                                        }
                                        else
                                        {
                                            strHTMLBuild.Append("<td align=\"left\">" + HttpUtility.HtmlEncode(cell) + "</td>");
                                        }
                                    }
                                }

                                // Without headers, the GRANDTOTAL column is omitted, and a
                                // "GRANDTOTAL" or "AVAILABILITY" value ends the row. Unlike the
                                // other builders, empty cells stay empty rather than becoming 0.
                                if (isSrno && !isColumnHeader)
                                {
                                    if (oDS.Tables[k].Columns[i].ColumnName != "GRANDTOTAL")
                                    {
                                        if (cell == "GRANDTOTAL" || cell == "AVAILABILITY")
                                            blankRecord = true;
                                        else
                                            strHTMLBuild.Append("<td>" + HttpUtility.HtmlEncode(cell) + "</td>");
                                    }
                                }

                                // Skips the SL column so the cells align with the header row,
                                // which also left it out.
                                if (!isSrno & isColumnHeader)
                                {
                                    if (oDS.Tables[k].Columns[i].ColumnName != "SL")
                                    {
                                        strHTMLBuild.Append("<td>" + HttpUtility.HtmlEncode(cell) + "</td>");
                                    }
                                }
                                // Drops both SL and GRANDTOTAL columns, and stops the row at
                                // either marker value.
                                if (!isSrno && !isColumnHeader)
                                {
                                    if (oDS.Tables[k].Columns[i].ColumnName != "SL" && oDS.Tables[k].Columns[i].ColumnName != "GRANDTOTAL")
                                    {
                                        if (cell == "GRANDTOTAL" || cell == "AVAILABILITY")
                                            blankRecord = true;
                                        else
                                            strHTMLBuild.Append("<td>" + HttpUtility.HtmlEncode(cell) + "</td>");
                                    }
                                }
                            }
                        }
                        strHTMLBuild.Append("</tr>");
                    }
                }
                // Closes the last data table and the document after all tables have been written.
                strHTMLBuild.Append("</table></body></html>");
            }
            catch (OdbcException ex)
            {
                WriteToLog("Export_Master_Excel Function", ex.ToString());
            }
            // When an OdbcException is caught, the partial markup is returned; the builder already
            // exists because it is created as the first statement of the try block.
            return strHTMLBuild.ToString();
        }

    }
}
