/*
 * Builds report exports from a DataSet, mostly HTML table markup that a spreadsheet can open, and
 * writes the result to a report file in a format picked by a format code. The two Export_Master_*
 * builders walk the DataSet's tables from last to first, emit title rows, a column-header row and
 * one row per data row, and choose per-cell styling from the two flags isColumnHeader and isSrno.
 * The excel and excelPrimVsSec dispatchers pick a builder or chart path from the format string,
 * append a file extension to the shared rptName member, and write the returned text to disk.
 * Progress breadcrumbs go into the HTTP session, so all of this must run inside a request.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;


namespace CallaTo
{
    public partial class TestMailImport
    {
        #region Export To Excel

        #region MasterExportToExcel
        /// <summary>
        /// Returns the markup as one string and writes nothing itself. Needs a current HttpContext
        /// with session state, since the breadcrumb writes come before the try block and run
        /// unguarded. Only OdbcException is caught; any other exception reaches the caller.
        /// </summary>
        public string Export_Master_ExcelPackwiseAvailability(string CName, string ReportTitle, string Control, string WC, string Criteria, DataSet oDS, bool isColumnHeader, bool isSrno)
        {
            // Declared outside the try so the return statement can reach it after a caught
            // OdbcException, in which case the markup built so far is returned.
            StringBuilder sb = null;
            CName = "";

            // Breadcrumbs: ErrorPosition is overwritten at the start, after the builder exists,
            // and at the end, so after a failure it shows the last step that was reached.
            HttpContext.Current.Session["ErrorLocation"] = "Export Class, Export To Text Function";
            HttpContext.Current.Session["ErrorPosition"] = "Export Master Excel Function, Begin";

            try
            {
                StringWriter ColumnHeader = new StringWriter();
                HtmlTextWriter htw = new HtmlTextWriter(ColumnHeader);
                sb = new StringBuilder();

                HttpContext.Current.Session["ErrorPosition"] = "Export Master Excel Function, After StringBuilder Object";
                sb.Append("<table>");

                // The title cell's colspan comes from table 0's column count, even though the loop
                // below emits the last table first.
                sb.Append("<table><tr align=center><TD align=center colspan=" + oDS.Tables[0].Columns.Count.ToString() + "> <FONT face=\"Verdana, Arial, Helvetica, sans-serif\" color=\"Navy\" size=\"2\">" + HttpUtility.HtmlEncode(ReportTitle) + "</FONT>");

                // Last table to first
                for (int l = oDS.Tables.Count - 1; l > -1; l--)
                {
                    // Tables are emitted in reverse index order; for a DataSet with tables 0, 1
                    // and 2 the output order is 2, 1, 0, each with its own heading block when
                    // isColumnHeader is set.
                    int columnCount = oDS.Tables[l].Columns.Count;
                    // Top Headings
                    if (isColumnHeader)
                    {
                        // Closes the title cell opened above the loop (or by the previous table's
                        // pass), then adds the Control, WC and Criteria rows, each spanning every
                        // column of this table.
                        sb.Append("</TD></tr>");
                        sb.Append("<tr><TD align=center colspan=" + columnCount.ToString() + "> <FONT face=\"Verdana, Arial, Helvetica, sans-serif\" color=\"#191E55\" size=\"2\">" + HttpUtility.HtmlEncode(Control) + "</FONT>");
                        sb.Append("</TD></tr>");

                        // WC and Criteria are appended as given, without HtmlEncode, unlike
                        // Control and the title.
                        sb.Append("<tr><TD align=center colspan=" + columnCount.ToString() + "> <FONT face=\"Verdana, Arial, Helvetica, sans-serif\" color=\"#191E55\" size=\"2\">" + WC + "</FONT>");
                        sb.Append("</TD></tr>");

                        sb.Append("<tr><TD align=center colspan=" + columnCount.ToString() + "> <FONT face=\"Verdana, Arial, Helvetica, sans-serif\" color=\"#191E55\" size=\"2\">" + Criteria + "</FONT>");
                        sb.Append("</TD></tr></table>");


                        // Closes the heading table and opens the bordered data table that holds
                        // the column-header row and the data rows for this DataTable.
                        sb.Append("<table border=\"1\" cellspacing=\"0\" cellpadding=\"3\" style=\"font-family: Verdana, Arial, Helvetica, sans-serif;\" >");
                        sb.Append("<tr style=\"color:#FFF;background-color:#03668D;font-weight:bold;text-align:left;font-size: 10px;\">");

                        for (int k = 0; k <= oDS.Tables[l].Columns.Count - 1; k++)
                        {
                            TestMailImport oEM = new TestMailImport();

                            // With both flags set, the header text is cut down: if the name has a
                            // ':' and also a '}', everything up to the first '}' is dropped; with
                            // ':' but no '}', everything up to the first ':'. For example
                            // "A:B}Sales" becomes "Sales", "1:Qty" becomes "Qty" and "Region"
                            // stays "Region".
                            if (isSrno & isColumnHeader)
                            {
                                string strNm = oDS.Tables[l].Columns[k].ColumnName.ToString();
                                if (strNm.IndexOf(":") >= 0)
                                {
                                    if (strNm.IndexOf("}") >= 0)
                                    {
                                        sb.Append("<td width ='30px' style=\"font-family:Verdana, Arial, Helvetica, sans-serif;font-size:10pt;align=right;\"> " + HttpUtility.HtmlEncode(strNm.Substring(strNm.IndexOf("}") + 1)) + " </td>");
                                    }
                                    else
                                        sb.Append("<td width ='30px' style=\"font-family:Verdana, Arial, Helvetica, sans-serif;font-size:10pt;align=right;\"> " + HttpUtility.HtmlEncode(strNm.Substring(strNm.IndexOf(":") + 1)) + " </td>");
                                }
                                else
                                    sb.Append("<td width ='30px' style=\"font-family:Verdana, Arial, Helvetica, sans-serif;font-size:10pt;align=right;\"> " + HttpUtility.HtmlEncode(strNm.ToString()) + " </td>");

                            }

                            // Without isSrno, the column named exactly "SL" gets no header cell;
                            // the matching data loop below skips the same column so cells stay
                            // aligned.
                            if (!isSrno & isColumnHeader)
                            {
                                if (oDS.Tables[l].Columns[k].ColumnName != "SL")
                                    sb.Append("<td width ='30px' style=\"font-family:Verdana, Arial, Helvetica, sans-serif;font-size:10pt;align=right;\"> " + HttpUtility.HtmlEncode(oDS.Tables[l].Columns[k].ColumnName.ToString()) + " </td>");
                            }
                        }

                        sb.Append("</tr>");
                    }

                    // One output row per DataRow. With isColumnHeader false, no header row is
                    // written and the data rows follow the title markup directly.
                    for (int m = 0; m <= oDS.Tables[l].Rows.Count - 1; m++)
                    {
                        // Reset for each row; once a cell marks the row as a total, the remaining
                        // cells of that row are dropped while the row itself is still closed.
                        bool flag = false;
                        sb.Append("<tr align=right style=\"background-color:#FFF;font-size:8pt;\">");

                        for (int k = 0; k <= oDS.Tables[l].Columns.Count - 1; k++)
                        {
                            if (flag) //For Removing GrandTotal
                                break;

                            // Cell text comes from ToString, so a DBNull cell is read as an empty
                            // string and counts as non-numeric.
                            bool IsNum = IsNumeric(oDS.Tables[l].Rows[m][k].ToString());

                            // Column index 1 is read as the row's label to detect total rows, so
                            // each table needs at least two columns; with fewer, indexing the row
                            // throws.
                            string totalRow = oDS.Tables[l].Rows[m][1].ToString();

                            if (isSrno & isColumnHeader)
                            {
                                // Every cell of a row whose second column is exactly SUBTOTAL or
                                // GRANDTOTAL gets the shaded bold style, numbers right-aligned and
                                // text left-aligned.
                                if (totalRow == "SUBTOTAL" || totalRow == "GRANDTOTAL")
                                {
                                    if (IsNum)
                                        sb.Append("<td align=right bgcolor='#78A1AB'><font color='white'><b>" + HttpUtility.HtmlEncode(oDS.Tables[l].Rows[m][k].ToString()) + "</b></font></td>");
                                    else
                                        sb.Append("<td align=left  bgcolor='#78A1AB'><font color='white'><b>" + HttpUtility.HtmlEncode(oDS.Tables[l].Rows[m][k].ToString()) + "</b></font></td>");
                                }
                                else
                                {
                                    // Ordinary rows: numbers are right-aligned; text goes through
                                    // the status rules below.
                                    if (IsNum)
                                        sb.Append("<td align=right>" + HttpUtility.HtmlEncode(oDS.Tables[l].Rows[m][k].ToString()) + "</td>");
                                    else
                                    {
                                        #region AVAILABILITY
                                        // An empty text cell, including a null one, is shown as a
                                        // fixed red label instead of a blank; the text PLACED is
                                        // shown in green; any other text is shown plain.
                                        if (oDS.Tables[l].Rows[m][k].ToString() != "")
                                        {

                                            if (oDS.Tables[l].Rows[m][k].ToString() == "PLACED")
                                                sb.Append("<td align=left><Font color=green >" + HttpUtility.HtmlEncode(oDS.Tables[l].Rows[m][k].ToString()) + "</font></td>");
                                            else
                                                sb.Append("<td align=left>" + HttpUtility.HtmlEncode(oDS.Tables[l].Rows[m][k].ToString()) + "</td>");
                                        }
                                        else
                                            sb.Append("<td align=left><Font color=red >ATTACK</font></td>");
                                        #endregion

                                    }
                                }
                            }

                            // With isSrno set and no header, the column named GRANDTOTAL is
                            // skipped, and a cell whose value is GRANDTOTAL or AVAILABILITY ends
                            // the row. For a row "1", "GRANDTOTAL", "50" only the "1" cell is
                            // emitted.
                            if (isSrno && !isColumnHeader)
                            {
                                if (oDS.Tables[l].Columns[k].ColumnName != "GRANDTOTAL")
                                {
                                    string oDSVal = oDS.Tables[l].Rows[m][k].ToString();
                                    // Setting the flag adds nothing for this cell; the break at
                                    // the top of the next column pass stops the row.
                                    if (oDSVal == "GRANDTOTAL" || oDSVal == "AVAILABILITY")
                                        flag = true;
                                    else
                                        sb.Append("<td align=right>" + HttpUtility.HtmlEncode(oDS.Tables[l].Rows[m][k].ToString()) + "</td>");
                                }
                            }// is Srno

                            // Headers without isSrno: every column except "SL" is written
                            // right-aligned with no total or status styling.
                            if (!isSrno & isColumnHeader)
                            {
                                if (oDS.Tables[l].Columns[k].ColumnName != "SL")
                                {
                                    sb.Append("<td align=right>" + HttpUtility.HtmlEncode(oDS.Tables[l].Rows[m][k].ToString()) + "</td>");
                                }
                            }

                            if (!isSrno && !isColumnHeader)
                            {
                                // With neither flag set, both the SL and GRANDTOTAL columns are
                                // skipped, and the same GRANDTOTAL or AVAILABILITY value check
                                // cuts the row short.
                                if ((oDS.Tables[l].Columns[k].ColumnName != "SL") && (oDS.Tables[l].Columns[k].ColumnName != "GRANDTOTAL"))
                                {
                                    string oDSVal = oDS.Tables[l].Rows[m][k].ToString();
                                    if (oDSVal == "GRANDTOTAL" || oDSVal == "AVAILABILITY")
                                        flag = true;
                                    else
                                        sb.Append("<td align=right>" + HttpUtility.HtmlEncode(oDS.Tables[l].Rows[m][k].ToString()) + "</td>");
                                }
                                // If rest other than SrNo & Total Column
                            }
                        }
                        // Each row is closed even when it was cut short, so a total row can end up
                        // with fewer cells than the header.
                        sb.Append("</tr>");
                    }
                    // Show Data
                }
                // A single closing tag after all tables; each table's bordered data table is
                // opened in the heading block above.
                sb.Append("</table>");
                HttpContext.Current.Session["ErrorPosition"] = "Export Class, Export Master Excel Function, End";
            }
            catch (OdbcException ex)
            {
                WriteToLog("Export_Master_Excel Function", ex.ToString());
            }

            // When no exception occurs, the result holds the title, and for each table its
            // headings and rows, in one string.
            return sb.ToString();
        }

        /// <summary>
        /// Same flow as the packwise builder, with two differences: an extra band row above the
        /// column headers, and a different rule for formatting text cells. Col1BrandName and
        /// col2SKU are encoded into the band labels, and colCountRnd sets the width of the last
        /// band cell.
        /// </summary>
        public string Export_Master_ExcelProductLaunching(string CName, string ReportTitle, string Control, string WC, string Criteria, DataSet oDS, bool isColumnHeader, bool isSrno, string Col1BrandName, string col2SKU, int colCountRnd)
        {
            StringBuilder sb = null;
            CName = "";

            HttpContext.Current.Session["ErrorLocation"] = "Export Class, Export To Text Function";
            HttpContext.Current.Session["ErrorPosition"] = "Export Master Excel Function, Begin";

            try
            {
                StringWriter ColumnHeader = new StringWriter();
                HtmlTextWriter htw = new HtmlTextWriter(ColumnHeader);
                sb = new StringBuilder();

                HttpContext.Current.Session["ErrorPosition"] = "Export Master Excel Function, After StringBuilder Object";
                sb.Append("<table>");

                // As in the packwise builder, the title colspan uses table 0's column count.
                sb.Append("<table><tr align=center><TD align=center colspan=" + oDS.Tables[0].Columns.Count.ToString() + "> <FONT face=\"Verdana, Arial, Helvetica, sans-serif\" color=\"Navy\" size=\"2\">" + HttpUtility.HtmlEncode(ReportTitle) + "</FONT>");

                // Last table to first
                for (int l = oDS.Tables.Count - 1; l > -1; l--)
                {
                    int columnCount = oDS.Tables[l].Columns.Count;
                    // Top Headings
                    if (isColumnHeader)
                    {
                        sb.Append("</TD></tr>");
                        sb.Append("<tr><TD align=center colspan=" + columnCount.ToString() + "> <FONT face=\"Verdana, Arial, Helvetica, sans-serif\" color=\"#191E55\" size=\"2\">" + HttpUtility.HtmlEncode(Control) + "</FONT>");
                        sb.Append("</TD></tr>");

                        sb.Append("<tr><TD align=center colspan=" + columnCount.ToString() + "> <FONT face=\"Verdana, Arial, Helvetica, sans-serif\" color=\"#191E55\" size=\"2\">" + WC + "</FONT>");
                        sb.Append("</TD></tr>");

                        sb.Append("<tr><TD align=center colspan=" + columnCount.ToString() + "> <FONT face=\"Verdana, Arial, Helvetica, sans-serif\" color=\"#191E55\" size=\"2\">" + Criteria + "</FONT>");
                        sb.Append("</TD></tr></table>");


                        sb.Append("<table border=\"1\" cellspacing=\"0\" cellpadding=\"3\" style=\"font-family: Verdana, Arial, Helvetica, sans-serif;\" >");

                        sb.Append("<tr style=\"color:#FFF;background-color:#03668D;font-weight:bold;text-align:left;font-size: 10px;\"></tr>");
                        // The band row is four blank columns, then three under the BENCHMARK label
                        // with the brand name, then col2SKU spanning colCountRnd columns; it lines
                        // up with the header row when the table has 7 + colCountRnd columns.
                        sb.Append("<tr><FONT face=\"Verdana, Arial, Helvetica, sans-serif\" color=\"#191E55\" size=\"2\"><TD align=center colspan=4 style=\"font-family:Verdana, Arial, Helvetica, sans-serif;font-size:10pt;align=right;\"></td><TD align=center colspan=3 style=\"font-family:Verdana, Arial, Helvetica, sans-serif;font-size:10pt;align=right;\">BENCHMARK (" + HttpUtility.HtmlEncode(Col1BrandName) + ")</td><TD align=center style=\"font-family:Verdana, Arial, Helvetica, sans-serif;font-size:10pt;align=right;\" colspan=" + colCountRnd.ToString() + ">" + HttpUtility.HtmlEncode(col2SKU) + "</td></font></tr>");
                        sb.Append("<tr style=\"color:#FFF;background-color:#03668D;font-weight:bold;text-align:left;font-size: 10px;\">");

                        for (int k = 0; k <= oDS.Tables[l].Columns.Count - 1; k++)
                        {
                            string tempcolName = oDS.Tables[l].Columns[k].ColumnName.ToString();
                            int occId = 0;
                            TestMailImport oEM = new TestMailImport();

                            // Computes a local display name: for a column name with no '-', when
                            // the colGrpTemp member is set and contains BRAND, BRANDALIAS,
                            // ITEMALIAS or ITEM, the text after the first '~' is kept, so "X~Cola"
                            // becomes "Cola". The header cells below are built from the column
                            // name itself.
                            if (!tempcolName.Contains("-")) { if (colGrpTemp != null) { if ((colGrpTemp.Contains("BRAND") || colGrpTemp.Contains("BRANDALIAS") || colGrpTemp.Contains("ITEMALIAS")) || ((colGrpTemp.Contains("ITEM")))) { if (tempcolName.Contains("~")) { occId = tempcolName.IndexOf("~"); string tempStringSubBrand5 = tempcolName.Substring(occId + 1); tempcolName = tempStringSubBrand5; } } } }

                            if (isSrno & isColumnHeader)
                            {
                                string strNm = oDS.Tables[l].Columns[k].ColumnName.ToString();
                                if (strNm.IndexOf(":") >= 0)
                                {
                                    if (strNm.IndexOf("}") >= 0)
                                    {
                                        sb.Append("<td width ='30px' style=\"font-family:Verdana, Arial, Helvetica, sans-serif;font-size:10pt;align=right;\"> " + HttpUtility.HtmlEncode(strNm.Substring(strNm.IndexOf("}") + 1)) + " </td>");
                                    }
                                    else
                                        sb.Append("<td width ='30px' style=\"font-family:Verdana, Arial, Helvetica, sans-serif;font-size:10pt;align=right;\"> " + HttpUtility.HtmlEncode(strNm.Substring(strNm.IndexOf(":") + 1)) + " </td>");
                                }
                                else
                                    sb.Append("<td width ='30px' style=\"font-family:Verdana, Arial, Helvetica, sans-serif;font-size:10pt;align=right;\"> " + HttpUtility.HtmlEncode(strNm.ToString()) + " </td>");

                            }

                            if (!isSrno & isColumnHeader)
                            {
                                if (oDS.Tables[l].Columns[k].ColumnName != "SL")
                                    sb.Append("<td width ='30px' style=\"font-family:Verdana, Arial, Helvetica, sans-serif;font-size:10pt;align=right;\"> " + HttpUtility.HtmlEncode(oDS.Tables[l].Columns[k].ColumnName.ToString()) + " </td>");
                            }
                        }

                        sb.Append("</tr>");
                    }

                    for (int m = 0; m <= oDS.Tables[l].Rows.Count - 1; m++)
                    {
                        bool flag = false;
                        sb.Append("<tr align=right style=\"background-color:#FFF;font-size:8pt;\">");

                        for (int k = 0; k <= oDS.Tables[l].Columns.Count - 1; k++)
                        {
                            if (flag) //For Removing GrandTotal
                                break;

                            bool IsNum = IsNumeric(oDS.Tables[l].Rows[m][k].ToString());

                            string totalRow = oDS.Tables[l].Rows[m][1].ToString();

                            // With both flags set, any row whose second column contains TOTAL
                            // anywhere, for example "TOTAL SALES" as well as SUBTOTAL, gets the
                            // shaded total styling.
                            if (isSrno & isColumnHeader)
                            {
                                if (totalRow == "SUBTOTAL" || totalRow == "GRANDTOTAL" || totalRow.Contains("TOTAL"))
                                {
                                    if (IsNum)
                                        sb.Append("<td align=right bgcolor='#78A1AB'><font color='white'><b>" + HttpUtility.HtmlEncode(oDS.Tables[l].Rows[m][k].ToString()) + "</b></font></td>");
                                    else
                                        sb.Append("<td align=left  bgcolor='#78A1AB'><font color='white'><b>" + HttpUtility.HtmlEncode(oDS.Tables[l].Rows[m][k].ToString()) + "</b></font></td>");
                                }
                                else
                                {
                                    if (IsNum)
                                        sb.Append("<td align=right>" + HttpUtility.HtmlEncode(oDS.Tables[l].Rows[m][k].ToString()) + "</td>");
                                    else
                                    {
                                        #region PRODUCTLAUNCHING
                                        // Text cells containing ':' are trimmed to the text after
                                        // the first ':', unless that colon is at index 14 or 15,
                                        // in which case the full text is kept. For example
                                        // "AB:xyz" has its colon at 2 and shows "xyz".
                                        if (oDS.Tables[l].Rows[m][k].ToString().IndexOf(":") >= 0)
                                        {
                                            if (oDS.Tables[l].Rows[m][k].ToString().IndexOf(":") == 14 || oDS.Tables[l].Rows[m][k].ToString().IndexOf(":") == 15)
                                            {
                                                sb.Append("<td align=left>" + HttpUtility.HtmlEncode(oDS.Tables[l].Rows[m][k].ToString()) + "</td>");
                                            }

                                            else
                                                sb.Append("<td align=left>" + HttpUtility.HtmlEncode(oDS.Tables[l].Rows[m][k].ToString().Substring(oDS.Tables[l].Rows[m][k].ToString().IndexOf(":") + 1)) + "</td>");
                                        }
                                        else if (oDS.Tables[l].Rows[m][k].ToString().IndexOf("}") >= 0)
                                        {
                                            // Without a ':', a text cell containing '}' shows only
                                            // the text after the first '}'; other text is shown
                                            // unchanged.
                                            sb.Append("<td align=left>" + HttpUtility.HtmlEncode(oDS.Tables[l].Rows[m][k].ToString().Substring(oDS.Tables[l].Rows[m][k].ToString().IndexOf("}") + 1)) + "</td>");
                                        }
                                        else
                                            sb.Append("<td align=left>" + HttpUtility.HtmlEncode(oDS.Tables[l].Rows[m][k].ToString()) + "</td>");

                                        #endregion

                                    }
                                }
                            }

                            // The remaining flag combinations behave exactly as in the packwise
                            // builder: GRANDTOTAL and SL columns are skipped, and a GRANDTOTAL or
                            // AVAILABILITY value cuts the row short.
                            if (isSrno && !isColumnHeader)
                            {
                                if (oDS.Tables[l].Columns[k].ColumnName != "GRANDTOTAL")
                                {
                                    string oDSVal = oDS.Tables[l].Rows[m][k].ToString();
                                    if (oDSVal == "GRANDTOTAL" || oDSVal == "AVAILABILITY")
                                        flag = true;
                                    else
                                        sb.Append("<td align=right>" + HttpUtility.HtmlEncode(oDS.Tables[l].Rows[m][k].ToString()) + "</td>");
                                }
                            }// is Srno

                            if (!isSrno & isColumnHeader)
                            {
                                if (oDS.Tables[l].Columns[k].ColumnName != "SL")
                                {
                                    sb.Append("<td align=right>" + HttpUtility.HtmlEncode(oDS.Tables[l].Rows[m][k].ToString()) + "</td>");
                                }
                            }

                            if (!isSrno && !isColumnHeader)
                            {
                                if ((oDS.Tables[l].Columns[k].ColumnName != "SL") && (oDS.Tables[l].Columns[k].ColumnName != "GRANDTOTAL"))
                                {
                                    string oDSVal = oDS.Tables[l].Rows[m][k].ToString();
                                    if (oDSVal == "GRANDTOTAL" || oDSVal == "AVAILABILITY")
                                        flag = true;
                                    else
                                        sb.Append("<td align=right>" + HttpUtility.HtmlEncode(oDS.Tables[l].Rows[m][k].ToString()) + "</td>");
                                }
                                // If rest other than SrNo & Total Column
                            }



                        }
                        sb.Append("</tr>");
                    }
                    // Show Data
                }
                sb.Append("</table>");
                HttpContext.Current.Session["ErrorPosition"] = "Export Class, Export Master Excel Function, End";
            }
            catch (OdbcException ex)
            {
                WriteToLog("Export_Master_Excel Function", ex.ToString());
            }

            // Returns the partial markup when an OdbcException was caught after the builder was
            // created.
            return sb.ToString();
        }

        /// <summary>
        /// Used by both builders to choose right or left alignment and the status rules. Parsing
        /// goes through Int32.TryParse and Double.TryParse with the current culture, so the result
        /// depends on the server's number format.
        /// </summary>
        bool IsNumeric(string value)
        {
            bool isNum;
            int intValue;
            // The integer test comes first; a string like "42" stops here.
            isNum = Int32.TryParse(value, out intValue);
            if (!isNum)
            {
                double doubleValue;
                // Strings the integer parse rejects get a second chance as double, which also
                // accepts decimal points and thousands separators: "12.5" and "1,234" are numeric
                // under an en-US culture, while "" and "abc" are not.
                isNum = Double.TryParse(value, out doubleValue);
            }
            return isNum;
        }

        #endregion

        #region Primary Vs Sec Excel

        /// <summary>
        /// Dispatcher for the primary-versus-secondary report. It maps the format string to a
        /// builder and writes the result to rptPath + rptName, except for the graph formats, which
        /// render a chart file instead. fileName is accepted but the output name comes from the
        /// rptName member. Returns the generated text, or an empty string for graph formats or
        /// unknown codes.
        /// </summary>
        public string excelPrimVsSec(DataSet source, string fileName, string title, string title1, string format)
        {
            string strE = "";
            TextWriter tw;
            try
            {
                // Both the name and the numeric code are accepted for each format, for example
                // "html" or "1". An unmatched code leaves strE empty and rptName unchanged.
                switch (format)
                {
                    case "html":
                    case "1":
                        {
                            WriteToLog("Excel Favourite Report", "Html Case");
                            // rptName is a shared member and each call appends an extension to it,
                            // so the name must be set afresh before each export.
                            rptName = rptName + ".html";
                            // title is passed as both CName and ReportTitle, title1 as the Control
                            // line, with WC and Criteria blank and both flags true.
                            strE = Export_Master_ExcelPrimVsSec(title, title, title1, "", "", source, true, true);
                            break;
                        }

                    case "excel":
                    case "2":
                    case "xls":
                        {
                            WriteToLog("Excel Favourite Report", "Excel Case");
                            rptName = rptName + ".xls";
                            strE = Export_Master_ExcelPrimVsSec(title, title, title1, "", "", source, true, true);
                            break;
                        }
                    case "ascii":
                    case "3":
                    case "txt":
                        {
                            WriteToLog("Excel Favourite Report", "Ascii Case");
                            rptName = rptName + ".txt";
                            strE = Export_To_Text(title, title, title1, "", "", source, true, true);
                            break;
                        }
                    case "CSV":
                    case "4":
                    case "csv":
                        {
                            WriteToLog("Excel Favourite Report", "CSV Case");
                            rptName = rptName + ".csv";
                            // CSV export takes only the first DataTable; any other tables in the
                            // DataSet are ignored.
                            strE = Export_to_CSV(title, title, title1, "", "", source.Tables[0], true, true);
                            break;
                        }
                    case "Graph":
                    case "5":
                        {
                            string tempColNm = "";
                            rptName = rptName + ".Gif";
                            WriteToLog("Excel Favourite Report", "Graph Case");
                            // Picks the first column whose name is neither SL nor GRANDTOTAL; the
                            // loop keeps scanning but later columns never replace it. With columns
                            // SL, Brand, Qty this yields "Brand".
                            for (int jj = 0; jj <= source.Tables[0].Columns.Count - 1; jj++)
                            {
                                string tempColName = source.Tables[0].Columns[jj].ColumnName;
                                if ((tempColName != "SL") && (tempColName != "GRANDTOTAL"))
                                {
                                    if (tempColNm == "")
                                        tempColNm = tempColName;
                                }
                            }
                            // The chart is written by DashBoard.DataSetToChart straight to rptPath
                            // + rptName, using the GraphType member, so the text-writing step
                            // below is skipped for these codes.
                            DashBoard dbCntrl = new DashBoard("EmailGraph");
                            dbCntrl.DataSetToChart(source, GraphType, title1, "", tempColNm, rptPath + rptName);
                            break;
                        }
                    case "CurrentSalesStatus":
                    case "6":
                        {
                            WriteToLog("Excel Favourite Report", "Html Case");
                            rptName = rptName + ".html";
                            // Code "6" here goes to CurrentSalesStatus_Excel, while the general
                            // excel method maps the same code to DashBoard_Excel.
                            strE = CurrentSalesStatus_Excel(title, title, title1, "", "", source, true, true);
                            break;
                        }

                }
                // Every format other than "5" and "Graph" writes the text file, including
                // unmatched codes, which produce an empty file named by the unchanged rptName.
                if (format != "5" && format != "Graph")
                {

                    WriteToLog("Excel Favourite Report", "Before Checking File Exist For Path " + rptPath + rptName);
                    // Creates the file when it is missing and closes the stream at once so the
                    // writer below can open it.
                    if (!File.Exists(rptPath + rptName))
                    {
                        FileStream fs = File.Create(rptPath + rptName);
                        fs.Close();
                    }
                    WriteToLog("Excel Favourite Report", "After Checking File Exist Or Create New File");
                    // append is false, so any existing content is replaced by the new export.
                    tw = new StreamWriter(rptPath + rptName, false);
                    tw.WriteLine(strE);
                    tw.Close();
                    WriteToLog("Excel Favourite Report", "After Writing to File");
                    // The shared conn member is closed after writing, so a caller that needs the
                    // connection must reopen it.
                    conn.Close();
                }

            }

            catch (Exception ex)
            {
                // Every exception is logged by message only and swallowed; the caller gets
                // whatever strE held at that point.
                WriteToLog("excel Favourite Report", ex.Message);
            }
            finally
            {
            }
            // Graph output and failed builds return an empty string; successful text formats
            // return exactly what was written to disk.
            return strE;
        }

        #endregion

        #region Excel Function



        /// <summary>
        /// General dispatcher for favourite reports. It has the same shape as excelPrimVsSec with
        /// more format codes, and writes text output under DashBoardPath rather than rptPath. Graph
        /// and xlsx files are written under rptPath by their own calls, and the pivot codes write
        /// no file at all.
        /// </summary>
        public string excel(DataSet source, string fileName, string title, string title1, string format)
        {
            string strE = "";
            TextWriter tw;
            try
            {
                // The format string picks one branch; an unknown code leaves strE empty and still
                // reaches the file-writing step, producing an empty file at DashBoardPath +
                // rptName.
                switch (format)
                {
                    case "html":
                    case "1":
                        {
                            WriteToLog("Excel Favourite Report", "Html Case");
                            rptName = rptName + ".html";
                            strE = Export_Master_Excel(title, title, title1, "", "", source, true, true);
                            break;
                        }

                    case "excel":
                    case "2":
                    case "xls":
                        {
                            WriteToLog("Excel Favourite Report", "Excel Case");
                            rptName = rptName + ".xls";
                            strE = Export_Master_Excel(title, title, title1, "", "", source, true, true);
                            break;
                        }
                    case "ascii":
                    case "3":
                    case "txt":
                        {
                            WriteToLog("Excel Favourite Report", "Ascii Case");
                            rptName = rptName + ".txt";
                            strE = Export_To_Text(title, title, title1, "", "", source, true, true);
                            break;
                        }
                    case "CSV":
                    case "4":
                    case "csv":
                        {
                            WriteToLog("Excel Favourite Report", "CSV Case");
                            rptName = rptName + ".csv";
                            strE = Export_to_CSV(title, title, title1, "", "", source.Tables[0], true, true);
                            break;
                        }
                    case "Graph":
                    case "5":
                    case "gif":
                        {
                            string tempColNm = "";
                            rptName = rptName + ".Gif";
                            WriteToLog("Excel Favourite Report", "Graph Case");
                            for (int jj = 0; jj <= source.Tables[0].Columns.Count - 1; jj++)
                            {
                                string tempColName = source.Tables[0].Columns[jj].ColumnName;
                                if ((tempColName != "SL") && (tempColName != "GRANDTOTAL"))
                                {
                                    if (tempColNm == "")
                                        tempColNm = tempColName;
                                }
                            }
                            DashBoard dbCntrl = new DashBoard("EmailGraph");
                            dbCntrl.DataSetToChart(source, GraphType, title1, "", tempColNm, rptPath + rptName);
                            break;
                        }
                    case "CurrentSalesStatus":
                    case "6":
                        {
                            WriteToLog("Excel Favourite Report", "Html Case");
                            rptName = rptName + ".html";
                            // The dashboard codes take only the title and DataSet and return their
                            // own HTML, saved with an .html extension.
                            strE = DashBoard_Excel(title, source);
                            break;
                        }

                    // Code "7" passes the DataSet with two empty strings to the upload-status
                    // builder.
                    case "DisributorUploadStatus":
                    case "7":
                        {
                            WriteToLog("Excel Favourite Report", "Disributor Upload Status ");
                            rptName = rptName + ".html";
                            strE = DistributorFileUploadStatus_Excel(source, "", "");
                            break;
                        }
                    case "MTDYTDGrowth":
                    case "8":
                        {
                            WriteToLog("Excel Favourite Report", "Html Case");
                            rptName = rptName + ".html";
                            // Codes "6", "8" and "9" all log "Html Case"; the log text alone does
                            // not tell them apart.
                            strE = DashBoard_MTDYTDGrowth(title, source);
                            break;
                        }

                    case "CurrentSalesStatusPara":
                    case "9":
                        {
                            WriteToLog("Excel Favourite Report", "Html Case");
                            rptName = rptName + ".html";
                            // The uIdFlag member decides which dashboard variant is rendered for
                            // code "9".
                            if (uIdFlag)
                                strE = DashBoard_Excel_Specific(title, source);
                            else
                                strE = DashBoard_Excel_Generic(title, source);
                            break;
                        }
                    case "DumpReport":
                    case "10":
                        {
                            WriteToLog("Excel Favourite Report", "DumpReport Case");
                            rptName = rptName + ".xls";
                            // Dump reports are saved as .xls through ExportDump with both flags
                            // true.
                            strE = ExportDump(title, title, title1, "", "", source, true, true);
                            break;
                        }
                    // Pivot codes "11" and "12" only log and set the .xls name; no content is
                    // built, and the exclusion check below skips writing for them.
                    case "pivot":
                    case "11":
                        {
                            WriteToLog("Excel Favourite Report", "Pivot excel");
                            rptName = rptName + ".xls";
                            break;
                        }
                    case "12":
                        {
                            WriteToLog("Excel Favourite Report", "Pivot excel Executive Wise Daily Achievement");
                            rptName = rptName + ".xls";
                            break;
                        }
                    case "excel-xlsx":
                    case "13":
                    case "xlsx":
                        {
                            WriteToLog("Excel Favourite Report", "Excel Case file extension xlsx");
                            // format is reassigned to "xlsx" so that "excel-xlsx" and "13", which
                            // are not in the exclusion list, still skip the plain-text write
                            // below; without this the workbook would be overwritten.
                            format = "xlsx";
                            rptName = rptName + ".xlsx";

                            string strFileName = Path.Combine(rptPath, rptName);

                            // Any existing workbook at rptPath + rptName is deleted first, so the
                            // workbook builder always starts from an empty path.
                            if (File.Exists(strFileName))
                            {
                                File.Delete(strFileName);
                            }
                            // The workbook is written directly to strFileName using the
                            // strCompanyName member and title1; strE stays empty, so this code
                            // returns an empty string.
                            GenerateExcelUsingExcelObjectForFavouriteInMail(source, strFileName, strCompanyName, title1, "", "", "", true, true, string.Empty);

                            break;
                        }
                }
                // Text is written only for formats that produce their own file or no file: graph
                // ("Graph", "5", "gif"), pivot ("pivot", "11", "12") and "xlsx". Every other code,
                // known or not, reaches the write.
                if (format != "Graph" && format != "5" && format != "gif" && format != "pivot" && format != "11" && format != "12" && format != "xlsx")
                {

                    WriteToLog("Excel Favourite Report", "Before Checking File Exist For Path " + rptPath + rptName);
                    // The log line above names rptPath, but the file is checked, created and
                    // written under DashBoardPath.
                    if (!File.Exists(DashBoardPath + rptName))
                    {
                        FileStream fs = File.Create(DashBoardPath + rptName);
                        fs.Close();
                    }
                    WriteToLog("Excel Favourite Report", "After Checking File Exist Or Create New File");
                    // Overwrites the file at DashBoardPath + rptName with the built text followed
                    // by a line terminator.
                    tw = new StreamWriter(DashBoardPath + rptName, false);
                    tw.WriteLine(strE);
                    tw.Close();
                    WriteToLog("Excel Favourite Report", "After Writing to File");
                    // Closes the shared conn member after each text export.
                    conn.Close();
                }

            }

            catch (Exception ex)
            {
                // Exceptions from building, charting or file I/O are logged by message only and
                // not rethrown.
                WriteToLog("excel Favourite Report", ex.Message);
            }
            finally
            {
            }
            // The caller gets the built text, or an empty string for graph, pivot, xlsx, unknown
            // codes or a failure before strE was set.
            return strE;
        }

        #endregion
        #endregion
    }
}
