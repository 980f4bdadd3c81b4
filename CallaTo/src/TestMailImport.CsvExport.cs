/*
 * Turns DataSet contents into HTML table markup returned as a string, and separately writes a
 * plain comma-separated file. ExportDump renders every table in the set as a labelled section and
 * styles subtotal and grand-total rows, using style fields read after fetchExcelCss runs and a
 * column name taken from session state. exportMarketPerformanceReports and CreateExportString
 * share one layout scheme: column names split at the first underscore become a two-row grouped
 * header, and equal values in neighbouring rows are merged with rowspan. The first reads table 0
 * as captions for the later tables; the second renders only table 0. FirstString supplies the
 * underscore prefix, and ConvertToColumnName maps a number onto the _letters sequence.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Text;
using System.Data.SqlClient;
using System.DirectoryServices;
using System.Web;
namespace CallaTo
{
    public partial class TestMailImport
    {
        #region Exporting Excel File Report
        #region
        /// <summary>
        /// Builds one HTML string: a heading block with the title, criteria and current time, then
        /// for each table a labelled section and a grid. isColumnHeader decides whether section
        /// labels and a header row are emitted, and together with isSrno it picks one of four
        /// cell-writing modes.
        /// </summary>
        public string ExportDump(string CName, string ReportTitle,
   string Control, string WC, string Criteria, DataSet oDS,
   bool isColumnHeader, bool isSrno)
        {
            // Runs before any of the style fields (excelTable, excelMainHeader, excelTitle,
            // excelHeader, excelTD, excelTotal) are read below.
            fetchExcelCss();
            StringBuilder sb = null;
            CName = "";
            try
            {
                System.IO.StringWriter stringWrite = new System.IO.StringWriter();
                System.Web.UI.HtmlTextWriter htmlWrit = new System.Web.UI.HtmlTextWriter(stringWrite);
                sb = new StringBuilder();
                // The heading cells span the column count of table 0, so a DataSet with no tables
                // throws here before any section is built. That IndexOutOfRangeException is not an
                // OdbcException, so the catch below does not handle it and it reaches the caller.
                sb.Append("<table style=" + excelTable.ToString() + "><table><tr><TD colspan=" + oDS.Tables[0].Columns.Count.ToString() + " style=" + excelMainHeader.ToString() + ">" + HttpUtility.HtmlEncode(ReportTitle));
                sb.Append("</TD></tr>");
                sb.Append("<tr><TD colspan=" + (oDS.Tables[0].Columns.Count).ToString() + " style=" + excelTitle.ToString() + ">" + Criteria);
                // The timestamp comes from the server clock in the current culture: two-digit day,
                // abbreviated month name, four-digit year and 24-hour time with seconds.
                sb.Append("<tr><TD colspan=" + (oDS.Tables[0].Columns.Count).ToString() + " style=" + excelTitle.ToString() + "> Generated On " + DateTime.Now.ToString("dd-MMM-yyyy HH:mm:ss"));
                sb.Append("</TD></tr>");

                // Each table p becomes its own section, in DataSet order; the section label
                // depends only on p.
                for (int p = 0; p < oDS.Tables.Count; p++)
                {
                    int count = oDS.Tables[p].Columns.Count;
                    // Without column headers, no section label and no header row are written. The
                    // bordered grid is opened only inside this branch, so data rows follow
                    // straight on inside the heading table.
                    if (isColumnHeader)
                    {
                        sb.Append("</TD></tr>");
                        // Labels are chosen by position: table 0 is Sales Dump, table 2 is
                        // Adjustment Dump, and every other index, including 1 and anything from 3
                        // up, is Purchase Dump. Sections after the first get two spacer rows
                        // before their label.
                        if (p == 0)
                        {
                            sb.Append("<tr><TD colspan=" + count.ToString() + " style=" + excelMainHeader.ToString() + ">Sales Dump");
                        }
                        else if (p == 2)
                        {
                            sb.Append("<tr><TD colspan=" + count.ToString() + " ");
                            sb.Append("</TD></tr>");
                            sb.Append("<tr><TD colspan=" + count.ToString() + " ");
                            sb.Append("</TD></tr>");
                            sb.Append("<tr><TD colspan=" + count.ToString() + " style=" + excelMainHeader.ToString() + ">Adjustment Dump");
                        }
                        else
                        {
                            sb.Append("<tr><TD colspan=" + count.ToString() + " ");
                            sb.Append("</TD></tr>");
                            sb.Append("<tr><TD colspan=" + count.ToString() + " ");
                            sb.Append("</TD></tr>");
                            sb.Append("<tr><TD colspan=" + count.ToString() + " style=" + excelMainHeader.ToString() + ">Purchase Dump");
                        }
                        // Closes the heading table and opens a new bordered grid for this section,
                        // so each table's columns are laid out on their own.
                        sb.Append("</TD></tr></table>");
                        sb.Append("<table border=\"1\" cellspacing=\"0\" cellpadding=\"3\">");
                        sb.Append("<tr style=" + excelHeader.ToString() + ">");
                        // Writes one header cell per column. With isSrno the name is cleaned up
                        // and every column appears. Without it, a column named SL is left out,
                        // which matches the data rows below so cells stay under their headings.
                        for (int c = 0; c <= oDS.Tables[p].Columns.Count - 1; c++)
                        {
                            string ColumnHeading = oDS.Tables[p].Columns[c].ColumnName.ToString();
                            int start = 0; TestMailImport te = new TestMailImport();
                            if (isSrno & isColumnHeader)
                            {
                                string colName = oDS.Tables[p].Columns[c].ColumnName.ToString();
                                int groupStart = 0;
                                // Each ':{…}' group is replaced by '-', working left to right, and
                                // a dash left at the very start is dropped. The end of a group is
                                // the first '}' in the whole name. Example: 'Qty:{1}Total' becomes
                                // 'Qty-Total', and ':{1}Total' becomes '-Total' and then 'Total'.
                                if (colName.IndexOf(":{") >= 0)
                                {
                                    string part = "";
                                    {
                                        while (colName.IndexOf(":{") >= 0)
                                        {
                                            start = colName.IndexOf("}");
                                            groupStart = colName.IndexOf(":{");
                                            part = colName.Substring(groupStart, start + 1 - groupStart);
                                            colName = colName.Replace(part, "-");
                                            if (colName.IndexOf("-") == 0)
                                            {
                                                start = colName.IndexOf("-");
                                                part = colName.Substring(start +1);
                                                colName = part;
                                            }
                                        }
                                        // Removes the remaining colons. Replace strips every ':'
                                        // at once, so the loop body runs a single time; 'a:b:c'
                                        // becomes 'abc'.
                                        while (colName.IndexOf(":") >= 0)
                                        {
                                            part = colName.Substring(colName.IndexOf(":"),1);
                                            part = colName.Replace(part, "");
                                            colName = part;
                                        }
                                        sb.Append("<td> " + HttpUtility.HtmlEncode(colName) + " </td>");
                                    }
                                }
                                else if (colName.ToString().Contains("}"))
                                {
                                    // A name with '}' but no ':{' keeps the text from its first
                                    // '}' onward, then all braces are removed: '{12}Amount' gives
                                    // '}Amount' and finally 'Amount'.
                                    string afterBrace = colName.Substring(colName.IndexOf('}'),colName.Length-colName.IndexOf('}'));
                                    sb.Append("<td> " + HttpUtility.HtmlEncode(afterBrace.ToString().Replace("}", "").Replace("{", "")) + " </td>");
                                }
                                else
                                {
                                    sb.Append("<td> " + HttpUtility.HtmlEncode(colName.ToString()) + " </td>");
                                }
                            }

                            // For a given isSrno only one of the two header tests holds, so each
                            // column gets at most one header cell.
                            if (!isSrno & isColumnHeader)
                            {
                                if (oDS.Tables[p].Columns[c].ColumnName != "SL")
                                    sb.Append("<td> " + HttpUtility.HtmlEncode(oDS.Tables[p].Columns[c].ColumnName.ToString()) + " </td>");
                            }
                        }
                        sb.Append("</tr>");
                    }

                    // Every row opens a styled tr and closes it, even when the break markers below
                    // cut its cells short.
                    for (int i = 0; i <= oDS.Tables[p].Rows.Count - 1; i++)
                    {
                        // Reset for each row. Once a cell holds GRANDTOTAL or AVAILABILITY in a
                        // mode that checks for it, that cell and every later cell of the same row
                        // are left out.
                        bool isbreak = false;
                        sb.Append("<tr style = " + excelTD.ToString() + ">");

                        for (int c = 0; c <= oDS.Tables[p].Columns.Count - 1; c++)
                        {
                            if (isbreak)
                            {
                            }
                            else
                            {
                                // IsNumeric is applied to the cell's text form, so nulls and
                                // numbers alike are judged by their string.
                                bool isNumber = IsNumeric(oDS.Tables[p].Rows[i][c].ToString());
                                string subtotalCell ="";
                                // For titles containing SALES SUMMARY, the session key
                                // SalesSubTotal names a column whose value in this row can mark a
                                // subtotal row; an absent or empty key leaves subtotalCell empty.
                                // This needs a current HTTP request with session state. A
                                // non-string session value fails the cast, and a name that is not
                                // a column of the table throws from the row indexer.
                                if (ReportTitle.Contains("SALES SUMMARY"))
                                {
                                    string subtotal = (string)System.Web.HttpContext.Current.Session["SalesSubTotal"];
                                    if (subtotal == null || subtotal == "")
                                        subtotalCell = "";
                                    else
                                        subtotalCell = oDS.Tables[p].Rows[i][subtotal].ToString();
                                }                                    
                                // Column 1 is read for every written cell in every mode, so each
                                // table needs at least two columns.
                                string totalRow = oDS.Tables[p].Rows[i][1].ToString();
                                if (isSrno & isColumnHeader)
                                {
                                    // Total rows are those whose subtotal column says SUBTOTAL, or
                                    // whose column 1 says SUBTOTAL or GRANDTOTAL. All their cells
                                    // take the excelTotal style.
                                    if (subtotalCell == "SUBTOTAL" || totalRow == "SUBTOTAL" || totalRow == "GRANDTOTAL")
                                    {
                                        // Numbers with a decimal point keep excelTotal unchanged.
                                        // Whole numbers get the style with the
                                        // 'mso-number-format:0\.00;' fragment removed, so Excel
                                        // does not force two decimals on them. Text cells get
                                        // 'right' swapped for 'left' in the style.
                                        if (isNumber)
                                            if (oDS.Tables[p].Rows[i][c].ToString().Contains("."))
                                            sb.Append("<td style=" + excelTotal.ToString() + ">" + HttpUtility.HtmlEncode(oDS.Tables[p].Rows[i][c].ToString()) + "</td>");
                                            else 
                                                sb.Append("<td style=" + excelTotal.Replace("mso-number-format:0\\.00;", "").ToString() + ">" + HttpUtility.HtmlEncode(oDS.Tables[p].Rows[i][c].ToString()) + "</td>");
                                        else
                                            sb.Append("<td style=" + excelTotal.Replace("right",  "left").ToString() + ">" + HttpUtility.HtmlEncode(oDS.Tables[p].Rows[i][c].ToString()) + "</td>");                                        
                                    }
                                    else
                                    {
                                        // In ordinary rows, numbers are written as plain cells
                                        // whether or not they contain a point, and text is aligned
                                        // left.
                                        if (isNumber)
                                        {
                                            if (oDS.Tables[p].Rows[i][c].ToString().Contains("."))
                                                sb.Append("<td >" + HttpUtility.HtmlEncode(oDS.Tables[p].Rows[i][c].ToString()) + "</td>");
                                            else
                                                sb.Append("<td >" + HttpUtility.HtmlEncode(oDS.Tables[p].Rows[i][c].ToString()) + "</td>");

                                        }
                                       
                                        else
                                        {
                                            sb.Append("<td align=left>" + HttpUtility.HtmlEncode(oDS.Tables[p].Rows[i][c].ToString()) + "</td>");
                                        }
                                    }
                                }
                                // Serial-number mode without headers: columns named GRANDTOTAL are
                                // never written, and a cell whose text is GRANDTOTAL or
                                // AVAILABILITY is dropped along with the rest of its row.
                                if (isSrno && !isColumnHeader)
                                {
                                    if (oDS.Tables[p].Columns[c].ColumnName != "GRANDTOTAL")
                                    {
                                        string xx = oDS.Tables[p].Rows[i][c].ToString();
                                        if (xx == "GRANDTOTAL" || xx == "AVAILABILITY")
                                            isbreak = true;
                                        else
                                            sb.Append("<td >" + HttpUtility.HtmlEncode(oDS.Tables[p].Rows[i][c].ToString()) + "</td>");

                                    }
                                }
                                // Headers without serial numbers: the SL column is dropped here,
                                // as it is in the header row, and every other cell is written as
                                // is.
                                if (!isSrno & isColumnHeader)
                                {
                                    if (oDS.Tables[p].Columns[c].ColumnName != "SL")
                                    {
                                        sb.Append("<td >" + HttpUtility.HtmlEncode(oDS.Tables[p].Rows[i][c].ToString()) + "</td>");
                                    }
                                }
                                // Neither flag set: both the SL and GRANDTOTAL columns are
                                // dropped, and the same GRANDTOTAL/AVAILABILITY break applies. The
                                // four flag tests are mutually exclusive, so each cell passes
                                // through exactly one of them.
                                if (!isSrno && !isColumnHeader)
                                {
                                    if (oDS.Tables[p].Columns[c].ColumnName != "SL" && oDS.Tables[p].Columns[c].ColumnName != "GRANDTOTAL")
                                    {
                                        string xx = oDS.Tables[p].Rows[i][c].ToString();
                                        if (xx == "GRANDTOTAL" || xx == "AVAILABILITY")
                                            isbreak = true;
                                        else
                                            sb.Append("<td >" + HttpUtility.HtmlEncode(oDS.Tables[p].Rows[i][c].ToString()) + "</td>");
                                    }
                                }
                            }

                        }
                        sb.Append("</tr>");
                    }
                }
                sb.Append("</table>");
            }
            catch (System.Data.Odbc.OdbcException ex)
            {
                // An ODBC failure is logged and the markup built so far is returned, so the caller
                // gets a truncated document rather than an exception.
                WriteToLog("ExportDump Function", ex.ToString());
            }
            return sb.ToString();
        }
        #endregion
        /// <summary>
        /// Converts a number to a label over the _letters sequence, most significant symbol first.
        /// After the first symbol, value is lowered by one before each further symbol, which gives
        /// bijective numbering. With a 26-entry sequence, 25 yields entry 25, and 26 yields entry 0
        /// twice: 26 % 26 = 0, then 26 / 26 = 1, which is decremented to 0. A negative value gives
        /// a negative index and the indexer throws.
        /// </summary>
        public string ConvertToColumnName(int value)
        {
            var sb = new StringBuilder();
            do
            {
                if (sb.Length > 0) value--;
                sb.Insert(0, _letters[value % _letters.Length]);
                value /= _letters.Length;
            } while (value > 0);

            return sb.ToString();

        }

        //For Sales & Purchase Reports
        /// <summary>
        /// Function for Background color and border for Grouping table for all the reports except 
        /// Average Purchase Report
        /// created for reporting Server changeover
        /// </summary>
        /// <param name="ReportTitle"></param>
        /// <param name="WC"></param>
        /// <param name="Criteria"></param>
        /// <param name="oDS"></param>
        /// <param name="isColumnHeader"></param>
        /// <param name="isSrno"></param>
        /// <returns></returns>
        public string exportMarketPerformanceReports(string ReportTitle, string WC, string Criteria, DataSet oDS, bool isColumnHeader, bool isSrno)
        {
            // The name lists, span counters and header-grouping state are declared once for the
            // whole call, so values left by one table carry into the next.
            ArrayList alHeaderName = new ArrayList();
            ArrayList alColumnName = new ArrayList();
            bool isFirstRow = true;
            StringBuilder sb = null;
            string ColumnHeading = "";
            string HeaderName = "";
            int CHDName = 0;
            int CHEnd = 0;
            bool ischeck = false;
            string ColName = string.Empty;
            string Header = string.Empty;
            int cols = 0;
            int count = 0;
            int spancount = 1;
            int spanRowCount = 1;
            DataTable dt = new DataTable();
            try
            {
                System.IO.StringWriter stringWrite = new System.IO.StringWriter();
                System.Web.UI.HtmlTextWriter htmlWrit = new System.Web.UI.HtmlTextWriter(stringWrite);
                sb = new StringBuilder();
                // isFirstRow is set just above and never cleared. The output therefore always
                // starts with the generation time in the current culture's default format, and the
                // criteria preamble further down repeats for each table drawn as a grid.
                if (isFirstRow)
                {
                    //Report Details                
                    sb.Append("Generated on ");
                    sb.Append(DateTime.Now.ToString());
                }

                // Table 0 acts as an index: row m-1 of its first column captions table m. Table 0
                // therefore needs at least one row per later table. A DataSet holding only table 0
                // yields just the timestamp line.
                for (int m = 1; m < oDS.Tables.Count; m++)
                {   
                    // The buffer already holds the timestamp, so every section is preceded by a
                    // line break.
                    if (sb.Length > 0)
                        sb.Append("<br/>");
                    dt = oDS.Tables[m];
                    Header = string.Empty;
                    // Captions containing 'max invoice date' in any letter case are suppressed;
                    // that table still renders, only without a label.
                    if (!oDS.Tables[0].Rows[m-1][0].ToString().ToLower().Contains("max invoice date"))
                        Header = oDS.Tables[0].Rows[m-1][0].ToString();
                    if(!string.IsNullOrEmpty(Header))
                        sb.Append("<label>"+HttpUtility.HtmlEncode(Header) + "</label><br/>");

                    //For loop to find span column for column Header
                    if (dt.Rows.Count > 0 && dt.Columns.Count > 1)
                    {
                        // Records each underscore column's prefix in alHeaderName and its full
                        // name in alColumnName, using FirstString for the prefix.
                        for (int i = 0; i <= dt.Columns.Count - 1; i++)
                        {
                            ColumnHeading = dt.Columns[i].ColumnName.ToString();
                            if (ColumnHeading.Contains("_"))
                            {
                                bool isnew = true;
                                bool isCol_New = true;
                                string value = FirstString(ColumnHeading);
                                string ColValue = ColumnHeading;

                                if (alHeaderName.Count > 0)
                                {
                                    for (int p = 0; p < alHeaderName.Count; p++)
                                    {
                                        string pvalue = (string)alHeaderName[p];
                                        if (pvalue == value)
                                        {
                                            isnew = false;
                                        }
                                        else
                                        {
                                            isnew = true;
                                        }
                                    }
                                    if (isnew)
                                    {
                                        alHeaderName.Add(value);
                                    }
                                }
                                else if (alHeaderName.Count == 0)
                                {
                                    alHeaderName.Add(value);
                                }

                                if (alColumnName.Count > 0)
                                {
                                    for (int k = 0; k < alColumnName.Count; k++)
                                    {
                                        string kvalue = (string)alColumnName[k];
                                        if (kvalue == ColValue)
                                        {
                                            isCol_New = false;
                                        }
                                        else
                                        {
                                            isCol_New = true;
                                        }
                                    }
                                    if (isCol_New)
                                    {
                                        alColumnName.Add(ColValue);
                                    }
                                }
                                else if (alColumnName.Count == 0)
                                {
                                    alColumnName.Add(ColValue);
                                }
                            }
                        }
                        if (oDS.Tables.Count > 0)
                        {
                            // Writes the criteria row spanning this table's columns, opening fresh
                            // table tags each time it runs.
                            if (isFirstRow)
                            {
                                sb.Append("<table class='table'><table>");
                                sb.Append("<tr><td colspan=" + dt.Columns.Count.ToString() + " style='color: #003ce7;'> " + Criteria);
                                sb.Append("</td></tr>");
                            }
                            int columnCount = dt.Columns.Count;
                            if (isColumnHeader)
                            {

                                sb.Append("<table border=\"1\" cellspacing=\"0\" cellpadding=\"3\">");
                                sb.Append("<tr style='border-right: dimgray thin solid;border-top: dimgray thin solid;border-left: dimgray thin solid;border-bottom: darkgray thin solid;font-weight: bold;color: black;background-color: #F7F9FB;font-family:Helvetica,Arial,sans-serif;font-size: 12px;border: 1px solid #D8DDE6;'>");
                                                      
                                // First header row: a column without '_' gets a cell spanning both
                                // header rows, and consecutive columns sharing the prefix before
                                // '_' merge into one centred cell whose colspan counts them.
                                // Example: Region, Q1_Sales, Q1_Units, Q2_Sales gives Region
                                // (rowspan 2), Q1 (colspan 2) and Q2 (colspan 1). The second row
                                // then lists Sales, Units, Sales.
                                for (int icol = 0; icol < dt.Columns.Count; icol++)
                                {

                                    ColumnHeading = dt.Columns[icol].ColumnName.ToString().Trim();
                                    if (ColumnHeading.IndexOf("_") == -1)
                                    {
                                        sb.Append("<td style='padding:5px' rowspan = 2>" + HttpUtility.HtmlEncode(ColumnHeading) + "</td>  ");
                                    }
                                    else
                                    {
                                        // ColName is the next column's name. After the last column
                                        // the sentinel '_' has an empty prefix, which differs from
                                        // any non-empty HeaderName and so closes the open group.
                                        if (icol < dt.Columns.Count-1)
                                            ColName = dt.Columns[icol + 1].ColumnName.ToString().Trim();
                                        else 
                                            ColName = "_";
                                        // cols == 0 means a new group starts at this column, and
                                        // its prefix becomes HeaderName. A name beginning with '_'
                                        // leaves HeaderName as it was.
                                        if (cols == 0)
                                        {
                                            CHDName = icol;
                                            if (ColumnHeading.IndexOf("_") > 0)
                                            {
                                                HeaderName = ColumnHeading.Substring(0, ColumnHeading.IndexOf("_"));
                                            }
                                            ischeck = true;
                                        }
                                        // The group ends when the next column has no underscore or
                                        // a different prefix; count = 1 flags that the group cell
                                        // must be written now.
                                        if (ColName.IndexOf("_") == -1 || ColName.Substring(0, ColName.IndexOf("_")) != HeaderName)
                                        {
                                            count = 1;
                                            cols += 1;
                                        }
                                        else
                                        {
                                            cols += 1;
                                        }
                                        // Writes the group cell with colspan equal to the columns
                                        // counted, then resets cols and count so the next
                                        // underscore column starts a fresh group. These are
                                        // method-level, so the next table also starts from the
                                        // reset values.
                                        if (count == 1)
                                        {
                                            CHEnd = icol;
                                            sb.Append("<td  style='padding:5px' align=\"center\" colspan = " + cols.ToString() + "> " + HttpUtility.HtmlEncode(HeaderName) + "</td>  ");
                                            cols = 0;
                                            count = 0;
                                            ischeck = false;
                                        }
                                    }
                                }
                                sb.Append("</tr>");
                                //For loop to find child column for sub column Header
                                sb.Append("<tr style='border-right: dimgray thin solid;border-top: dimgray thin solid;border-left: dimgray thin solid;border-bottom: darkgray thin solid;font-weight: bold;color: black;background-color: #F7F9FB;font-family:Helvetica,Arial,sans-serif;font-size: 12px;border: 1px solid #D8DDE6;'>");
                                // Second header row: one cell per column whose '_' is past
                                // position 0, holding the text after the first underscore, so each
                                // sits under its group cell. Columns without '_' are already
                                // covered by their rowspan-2 cells.
                                for (int icol = 0; icol < dt.Columns.Count; icol++)
                                {
                                    ColumnHeading = dt.Columns[icol].ColumnName.ToString().Trim();
                                    if (ColumnHeading.IndexOf("_") > 0)
                                    {
                                        sb.Append( "<td  style='padding:5px'> " + HttpUtility.HtmlEncode(ColumnHeading.Substring(ColumnHeading.IndexOf("_") + 1)) + "</td>  ");
                                    }
                                }
                                sb.Append("</tr>");
                            }
                            //end span calculationhr
                            string value = string.Empty;
                            string ColValue = string.Empty;
                            int spancnt = 0;
                            int HeaderCount = 0;
                            int spancol = 0;
                            bool iscolheader = false;
                            // Despite its name, icol walks the rows here and jcol the columns.
                            for (int icol = 0; icol <= dt.Rows.Count - 1; icol++)
                            {
                                bool isbreak = false;
                                sb.Append("<tr class='TableCell'>");
                                for (int jcol = 0; jcol <= dt.Columns.Count - 1; jcol++)
                                {
                                    ColValue = dt.Columns[jcol].ColumnName;
                                    value = dt.Rows[icol][jcol].ToString();
                                        // At column 0, spancnt == icol marks the first row of a
                                        // new block. Select counts every row whose first column
                                        // equals this value; spancol becomes that count and
                                        // spancnt jumps past it. Example with first-column values
                                        // A, A, B: row 0 finds 2 (spancol 2, HeaderCount 2,
                                        // spancnt 2), row 1 is skipped, and row 2 finds 1
                                        // (HeaderCount reset to 1, spancnt 3). Matches anywhere in
                                        // the table are counted, so spans line up only when equal
                                        // values sit together.
                                        if (jcol == 0 && spancnt == icol)
                                        {    
                                            // The filter escapes backslash and ']' in the column
                                            // name for the bracketed identifier, and doubles
                                            // single quotes in the value, so names and values with
                                            // those characters still form a valid DataTable
                                            // expression.
                                            DataRow[] rows = dt.Select("[" + ColValue.Replace("\\", "\\\\").Replace("]", "\\]") + "]='" + value.Replace("'", "''") +"'");
                                            if (rows.Length > 1)
                                                HeaderCount += rows.Length;
                                            else
                                                HeaderCount = rows.Length;
                                            spancol = rows.Length;
                                            spancnt += rows.Length;
                                            iscolheader = true;
                                        }
                                    if (isbreak)
                                    {
                                    }
                                    else
                                    {
                                        string x = dt.Rows[icol][jcol].ToString();
                                        // Cells are written only when isSrno and isColumnHeader
                                        // are both set; with any other combination each data row
                                        // comes out as an empty tr.
                                        if (isSrno & isColumnHeader)
                                        {
                                            if (x.IndexOf(":") >= 0)
                                            {

                                                // A value with a colon is written whole when the
                                                // colon sits at index 14 or 15, or when it has no
                                                // ':{'. Otherwise only the text after the first
                                                // colon is shown.
                                                if (x.IndexOf(":") != 14 && x.IndexOf(":") != 15)
                                                {
                                                    if (!x.Contains(":{"))
                                                        sb.Append("<td  style='padding:5px' align=left>" + HttpUtility.HtmlEncode(x) + "</td>");
                                                    else
                                                        sb.Append("<td  style='padding:5px' align=left>" + HttpUtility.HtmlEncode(x.Substring(x.IndexOf(":") + 1 )) + "</td>");
                                                }
                                                else
                                                    sb.Append("<td  style='padding:5px' align=left>" + HttpUtility.HtmlEncode(x) + "</td>");

                                            }
                                            else if (x.IndexOf("}") >= 0)
                                            {
                                                // A value with '}' but no colon shows only what
                                                // follows the first '}'.
                                                sb.Append("<td align=left  style='padding:5px'>" + HttpUtility.HtmlEncode(x.Substring(x.IndexOf("}")+1)) + "</td>");
                                            }
                                            else
                                            {
                                                // For columns after the first, this looks ahead at
                                                // row icol + spancount while that row shares both
                                                // column 1 and this column's value with the current
                                                // row. spanRowCount grows on the first row, or where
                                                // column 1 changed from the previous row. Example
                                                // with rows (A,X,5), (A,X,5), (A,Y,5) at column 2:
                                                // row 1 matches and spanRowCount becomes 2; row 2
                                                // differs in column 1 and stops the loop.
                                                while (icol < dt.Rows.Count - 1 && dt.Rows.Count > icol + spancount & jcol > 0 && dt.Rows[icol][1].ToString() == dt.Rows[icol + spancount][1].ToString()
                                                    && dt.Rows[icol][jcol].ToString() == dt.Rows[icol + spancount][jcol].ToString())
                                                {
                                                    if (icol == 0)
                                                    {
                                                        spanRowCount += 1;
                                                    }
                                                    else if (icol > 0 && dt.Rows[icol][1].ToString() != dt.Rows[icol-1][1].ToString()) 
                                                    {
                                                        spanRowCount += 1;
                                                    }
                                                    spancount++;
                                                }
                                                
                                                // Skips a cell whose column 1 and own value both
                                                // equal the previous row's, because a rowspan above
                                                // already covers it. In the example above, row 1's
                                                // '5' is skipped, while row 2's '5' is written
                                                // plainly because its column 1 is Y.
                                                if (icol > 0 && jcol > 0 && dt.Rows[icol][1].ToString() == dt.Rows[icol-1][1].ToString() && x == dt.Rows[icol-1][jcol].ToString())
                                                {
                                                
                                                }
                                                else {
                                                    // Emits the merged cell and puts both counters back
                                                    // to 1 for the next run; only this branch resets
                                                    // them.
                                                    if (jcol > 0 && spanRowCount  >1 )
                                                    {
                                                        sb.Append("<td style='padding:5px' align=left rowspan= \"" + spanRowCount.ToString() + "\" >" + HttpUtility.HtmlEncode(x) + "</td>");
                                                        spanRowCount = 1;
                                                        spancount = 1;
                                                    }
                                                    else
                                                    {
                                                        // Column 0: the first row of a block with more than
                                                        // one match gets rowspan spancol and clears
                                                        // iscolheader, and a block of one gets a plain cell.
                                                        // Later rows of a larger block write nothing here,
                                                        // as the rowspan above covers them.
                                                        if (jcol == 0 & iscolheader && HeaderCount > 1)
                                                        {
                                                            sb.Append("<td style='padding:5px' align=left rowspan=" + spancol.ToString() + ">" + HttpUtility.HtmlEncode(x) + "</td>");
                                                            iscolheader = false;
                                                        }
                                                        else if (jcol == 0 && HeaderCount == 1)
                                                        {
                                                            sb.Append("<td style='padding:5px' align=left>" + HttpUtility.HtmlEncode(x) + "</td>");
                                                        }
                                                        else if (jcol != 0)
                                                        {
                                                            sb.Append("<td style='padding:5px' align=left>" + HttpUtility.HtmlEncode(x) + "</td>");
                                                        }
                                                    }
                                                }    
                                            }
                                        }

                                    }
                                }
                                sb.Append("</tr>");
                            }

                            sb.Append("</table>");
                        }                      
                    }
                    else
                    {
                        // A table that is not drawn as a grid but has rows contributes only its
                        // first cell, as a 'Data updated till' label.
                        if (dt.Rows.Count !=0)
                            sb.Append(" <label>Data updated till "+HttpUtility.HtmlEncode(dt.Rows[0][0].ToString()) +"</label>");
                    }
                }
            }
            catch (Exception ex)
            {
                // throw; rethrows the original exception with its stack trace, so the caller gets
                // the failure instead of partial markup.
                throw;
            }
            return sb.ToString();
        }
        /// <summary>
        /// For Averae Purchase Report
        /// created for reporting server Changeover
        /// </summary>
        /// <param name="ReportTitle"></param>
        /// <param name="WC"></param>
        /// <param name="Criteria"></param>
        /// <param name="oDS"></param>
        /// <param name="isColumnHeader"></param>
        /// <param name="isSrno"></param>
        /// <returns></returns>
        public string CreateExportString(string ReportTitle, string WC, string Criteria, DataSet oDS, bool isColumnHeader, bool isSrno)
        {
            //For getting SpanCell
            ArrayList alHeaderName = new ArrayList();
            // Applies the same scheme as exportMarketPerformanceReports to table 0 only, with its
            // own title block. The name lists are filled before the output buffer exists, so a
            // DataSet without tables fails at Tables[0] and the exception is rethrown.
            ArrayList alColumnName = new ArrayList();

            bool isFirstRow = true;
            StringBuilder sb = null;
            string ColumnHeading = "";
            string HeaderName = "";
            int CHDName = 0;
            int CHEnd = 0;
            bool ischeck = false;
            string ColName = string.Empty;
            int cols = 0;
            int count = 0;
            int spancount = 1;
            int spanRowCount = 1;
            try
            {
                // Collects the underscore prefixes and full names of table 0's columns, as in
                // exportMarketPerformanceReports.
                for (int i = 0; i <= oDS.Tables[0].Columns.Count - 1; i++)
                {
                    ColumnHeading = oDS.Tables[0].Columns[i].ColumnName.ToString();
                    if (ColumnHeading.Contains("_"))
                    {
                        bool isnew = true;
                        bool isCol_New = true;
                        string value = FirstString(ColumnHeading);
                        string ColValue = ColumnHeading;

                        if (alHeaderName.Count > 0)
                        {
                            for (int p = 0; p < alHeaderName.Count; p++)
                            {
                                string pvalue = (string)alHeaderName[p];
                                if (pvalue == value)
                                {
                                    isnew = false;
                                }
                                else
                                {
                                    isnew = true;
                                }
                            }
                            if (isnew)
                            {
                                alHeaderName.Add(value);
                            }
                        }
                        else if (alHeaderName.Count == 0)
                        {
                            alHeaderName.Add(value);
                        }

                        if (alColumnName.Count > 0)
                        {
                            for (int k = 0; k < alColumnName.Count; k++)
                            {
                                string kvalue = (string)alColumnName[k];
                                if (kvalue == ColValue)
                                {
                                    isCol_New = false;
                                }
                                else
                                {
                                    isCol_New = true;
                                }
                            }
                            if (isCol_New)
                            {
                                alColumnName.Add(ColValue);
                            }
                        }
                        else if (alColumnName.Count == 0)
                        {
                            alColumnName.Add(ColValue);
                        }
                    }
                }

                System.IO.StringWriter stringWrite = new System.IO.StringWriter();
                System.Web.UI.HtmlTextWriter htmlWrit = new System.Web.UI.HtmlTextWriter(stringWrite);
                sb = new StringBuilder();


                if (oDS.Tables.Count > 0)
                {


                    // The heading block spans table 0's width: the encoded title, the generation
                    // time in the current culture, a fixed ' Report in 9L ' row and the criteria.
                    if (isFirstRow)
                    {
                        sb.Append("<table class='table'><table>");
                        sb.Append("<tr><TD colspan=" + oDS.Tables[0].Columns.Count.ToString() + " style='color: #003ce7;'>" + HttpUtility.HtmlEncode(ReportTitle));
                        sb.Append("</TD></tr>");
                        sb.Append("<tr><td colspan=" + oDS.Tables[0].Columns.Count.ToString() + " style='color: #003ce7;'> Generated on " + DateTime.Now.ToString());
                        sb.Append("</td></tr>");
                        sb.Append("<tr><td colspan=" + oDS.Tables[0].Columns.Count.ToString() + " style='color: #003ce7;'> Report in 9L ");
                        sb.Append("</td></tr>");
                        sb.Append("<tr><td colspan=" + oDS.Tables[0].Columns.Count.ToString() + " style='color: #003ce7;'> " + Criteria);
                        sb.Append("</td></tr>");

                    }

                    int columnCount = oDS.Tables[0].Columns.Count;
                    if (isColumnHeader)
                    {
                        if (isFirstRow)
                        {
                            // With headers, WC adds one more heading row before the bordered grid
                            // opens.
                            sb.Append("<tr><TD colspan=" + columnCount.ToString() + ">" + WC + "</tr>");
                        }
                        sb.Append("<table border=\"1\" cellspacing=\"0\" cellpadding=\"3\">");
                        sb.Append("<tr style='border-right: dimgray thin solid;border-top: dimgray thin solid;border-left: dimgray thin solid;border-bottom: darkgray thin solid;font-weight: bold;color: black;background-color: #F7F9FB;font-family:Helvetica,Arial,sans-serif;font-size: 12px;border: 1px solid #D8DDE6;'>");
                        // Builds the two-row grouped header exactly as in
                        // exportMarketPerformanceReports: ungrouped columns span both rows,
                        // consecutive columns sharing the prefix before '_' share one colspan
                        // cell, and the second row holds the suffixes.
                        for (int c = 0; c < oDS.Tables[0].Columns.Count; c++)
                        {
                            ColumnHeading = oDS.Tables[0].Columns[c].ColumnName.ToString().Trim();
                            if (ColumnHeading.IndexOf("_") == -1)
                            {
                                
                                sb.Append("<td style='padding:5px' rowspan = 2>" + HttpUtility.HtmlEncode(ColumnHeading) + "</td>  ");
                            }
                            else
                            {
                                if (c < oDS.Tables[0].Columns.Count - 1)
                                    ColName = oDS.Tables[0].Columns[c + 1].ColumnName.ToString().Trim();
                                else
                                    ColName = "_";
                                if (cols == 0)
                                {
                                    CHDName = c;
                                    if (ColumnHeading.IndexOf("_") > 0)
                                    {
                                        HeaderName = ColumnHeading.Substring(0, ColumnHeading.IndexOf("_"));
                                    }
                                    ischeck = true;
                                }
                                if (ColName.IndexOf("_") == -1 || ColName.Substring(0, ColName.IndexOf("_")) != HeaderName)
                                {
                                    count = 1;
                                    cols += 1;
                                }
                                else
                                {
                                    cols += 1;
                                }
                                if (count == 1)
                                {
                                    CHEnd = c;
                                    sb.Append("<td  style='padding:5px' align=\"center\" colspan = " + cols.ToString() + "> " + HttpUtility.HtmlEncode(HeaderName) + "</td>  ");
                                    cols = 0;
                                    count = 0;
                                    ischeck = false;
                                }

                            }

                        }
                        sb.Append("</tr>");
                        //For loop to find child column for sub column Header
                        sb.Append("<tr style='border-right: dimgray thin solid;border-top: dimgray thin solid;border-left: dimgray thin solid;border-bottom: darkgray thin solid;font-weight: bold;color: black;background-color: #F7F9FB;font-family:Helvetica,Arial,sans-serif;font-size: 12px;border: 1px solid #D8DDE6;'>");
                        for (int c = 0; c < oDS.Tables[0].Columns.Count; c++)
                        {
                            ColumnHeading = oDS.Tables[0].Columns[c].ColumnName.ToString().Trim();
                            if (ColumnHeading.IndexOf("_") > 0)
                            {
                                sb.Append("<td  style='padding:5px'> " + HttpUtility.HtmlEncode(ColumnHeading.Substring(ColumnHeading.IndexOf("_") + 1)) + "</td>  ");
                            }
                        }
                        sb.Append("</tr>");
                    }
                    //end span calculationhr
                    string value = string.Empty;
                    string ColValue = string.Empty;
                    int spancnt = 0;
                    int HeaderCount = 0;
                    int spancol = 0;
                    bool iscolheader = false;
                    bool isBold = false;
                    // One tr per row of table 0. Block detection, look-ahead merging and skipping
                    // follow the same rules as in exportMarketPerformanceReports, with bold added
                    // for rows that contain a colon value.
                    for (int i = 0; i <= oDS.Tables[0].Rows.Count - 1; i++)
                    {
                        bool isbreak = false;
                        sb.Append("<tr class='TableCell'>");
                        for (int c = 0; c < oDS.Tables[0].Columns.Count; c++)
                        {
                            ColValue = oDS.Tables[0].Columns[c].ColumnName;
                            value = oDS.Tables[0].Rows[i][c].ToString();
                            // Column-0 block sizes are measured with Select as before; spancnt
                            // advances by each block's match count.
                            if (c == 0 && spancnt == i)
                            {
                                DataRow[] rows = oDS.Tables[0].Select("[" + ColValue.Replace("\\", "\\\\").Replace("]", "\\]") + "]='" + value.Replace("'", "''") + "'");
                                if (rows.Length > 1)
                                    HeaderCount += rows.Length;
                                else
                                    HeaderCount = rows.Length;
                                spancol = rows.Length;
                                spancnt += rows.Length;
                                iscolheader = true;
                            }
                            if (isbreak)
                            {
                            }
                            else
                            {
                                string x = oDS.Tables[0].Rows[i][c].ToString();
                                // A colon in a cell makes this and later cells of the row bold,
                                // and cuts the value down to the segment between the first and
                                // second colon: 'A:East:1' gives 'East', and 'A:' gives an empty
                                // string.
                                if (x.Contains(":"))
                                {
                                    isBold = true;
                                    // When the value contains ZZZZZ, only the displayed text
                                    // changes.
                                    if (x.Contains("ZZZZZ"))
                                    {
                                        x = x.Split(':')[1];
                                    }
                                    else
                                    {
                                        // Otherwise the segment is written into column 1 of the
                                        // same row in the caller's DataSet, and this cell is shown
                                        // empty. The change stays visible to the caller and to the
                                        // column-1 comparisons made for this and later rows. When
                                        // the colon is in column 0, the next iteration reads the
                                        // new column-1 value and displays it.
                                        x = x.Split(':')[1];
                                        oDS.Tables[0].Rows[i][1] = x;
                                        x = string.Empty;
                                    }
                                }
                                if (isSrno & isColumnHeader)
                                {
                                    if (x.IndexOf(":") >= 0)
                                    {

                                        if (x.IndexOf(":") != 14 && x.IndexOf(":") != 15)
                                        {
                                            if (!x.Contains(":{"))
                                                sb.Append("<td  style='padding:5px' align=left>" + HttpUtility.HtmlEncode(x) + "</td>");
                                            else
                                                sb.Append("<td  style='padding:5px' align=left>" + HttpUtility.HtmlEncode(x.Substring(x.IndexOf(":") + 1)) + "</td>");
                                        }
                                        else
                                            sb.Append("<td  style='padding:5px' align=left>" + HttpUtility.HtmlEncode(x) + "</td>");

                                    }
                                    else if (x.IndexOf("}") >= 0)
                                    {
                                        sb.Append("<td align=left  style='padding:5px'>" + HttpUtility.HtmlEncode(x.Substring(x.IndexOf("}") + 1)) + "</td>");
                                    }
                                    else
                                    {

                                        // Look-ahead merge over later rows that share column 1 and
                                        // this column's value, as in
                                        // exportMarketPerformanceReports. spancount and
                                        // spanRowCount carry over between cells until a rowspan
                                        // cell resets them.
                                        while (i < oDS.Tables[0].Rows.Count - 1 && oDS.Tables[0].Rows.Count > i + spancount & c > 0 && oDS.Tables[0].Rows[i][1].ToString() == oDS.Tables[0].Rows[i + spancount][1].ToString()
                                            && oDS.Tables[0].Rows[i][c].ToString() == oDS.Tables[0].Rows[i + spancount][c].ToString())
                                        {
                                            if (i == 0)
                                            {
                                                spanRowCount += 1;
                                            }
                                            else if (i > 0 && oDS.Tables[0].Rows[i][1].ToString() != oDS.Tables[0].Rows[i - 1][1].ToString())
                                            {
                                                spanRowCount += 1;
                                            }
                                            spancount++;
                                        }

                                        // Skips a cell already covered by a rowspan from the
                                        // previous row with the same column 1 and the same value.
                                        if (i > 0 && c > 0 && oDS.Tables[0].Rows[i][1].ToString() == oDS.Tables[0].Rows[i - 1][1].ToString() && x == oDS.Tables[0].Rows[i - 1][c].ToString())
                                        {

                                        }
                                        else
                                        {
                                            if (c > 0 && spanRowCount > 1)
                                            {
                                                sb.Append("<td style='padding:5px' align=left rowspan= \"" + spanRowCount.ToString() + "\" >" + HttpUtility.HtmlEncode(x) + "</td>");
                                                spanRowCount = 1;
                                                spancount = 1;
                                            }
                                            else
                                            {
                                                // Column 0 follows the block rules. Rowspan cells
                                                // are never bold, while single-block cells in column
                                                // 0 and plain cells in other columns take the bold
                                                // style when isBold is set for this row.
                                                if (c == 0 & iscolheader && HeaderCount > 1)
                                                {
                                                    sb.Append("<td style='padding:5px' align=left rowspan=" + spancol.ToString() + ">" + HttpUtility.HtmlEncode(x) + "</td>");
                                                    iscolheader = false;
                                                }
                                                else if (c == 0 && HeaderCount == 1)
                                                {
                                                    if (isBold)
                                                    {
                                                        sb.Append("<td style='padding:5px;font-weight:bold;align=left'>" + HttpUtility.HtmlEncode(x) + "</td>");
                                                    }
                                                    else
                                                    {
                                                        sb.Append("<td style='padding:5px' align=left>" + HttpUtility.HtmlEncode(x) + "</td>");
                                                    }
                                                }
                                                else if (c != 0)
                                                {
                                                    if (isBold)
                                                    {
                                                        sb.Append("<td style='padding:5px;font-weight:bold;align=left'>" + HttpUtility.HtmlEncode(x) + "</td>");
                                                    }
                                                    else
                                                    {
                                                        sb.Append("<td style='padding:5px' align=left>" + HttpUtility.HtmlEncode(x) + "</td>");
                                                    }

                                                }
                                            }
                                        }
                                    }

                                }

                            }
                        }
                        // Bold lasts only for the row in which a colon value appeared.
                        isBold = false;
                        sb.Append("</tr>");
                    }

                    sb.Append("</table>");

                }

            }
            catch (Exception ex)
            {
                throw;
            }
            return sb.ToString();

        }

        /// <summary>
        /// Returns the text before the first underscore, or an empty string when there is no
        /// underscore or the name starts with one: 'Q1_Sales' gives 'Q1', while 'Sales' and
        /// '_Sales' both give ''. A null name throws.
        /// </summary>
        public static String FirstString(String name)
        {
            int n = name.IndexOf("_");
            if (n > 0)
            {
                return name.Substring(0, n);
            }
            else
                return "";
        }


        /// <summary>
        /// Writes table 0 of the DataSet to filePath as comma-separated text, replacing any
        /// existing file. It writes a header line of raw column names, then one line per row with
        /// each value wrapped in double quotes. Example: columns Id and Name with a row 1, East
        /// produce Id,Name and "1","East".
        /// </summary>
        protected void CreateCSV(DataSet ds, string filePath)
        {
            string str = "";
            // The writer is opened before the try, so a failure to open the file reaches the
            // caller, while failures during writing are handled by the catch below.
            StreamWriter sw = new StreamWriter(filePath, false);
            try
            {
                str = "";
                for (int k = 0; k < ds.Tables[0].Columns.Count; k++)
                {
                    str = str + ds.Tables[0].Columns[k].ColumnName + ",";
                }
                // Drops the trailing comma; with no columns the header line is not written at all.
                if (str.Length > 0)
                {
                    str = str.Substring(0, str.Length - 1);
                    sw.Write(str);
                    sw.Write(sw.NewLine);
                }
                // Values are formatted with ToString, so a DBNull becomes an empty quoted field.
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    str = "";
                    for (int k = 0; k < ds.Tables[0].Columns.Count; k++)
                    {
                        str = str + "\"" + dr[k].ToString() + "\",";
                    }
                    if (str.Length > 0)
                    {
                        str = str.Substring(0, str.Length - 1);
                        sw.Write(str);
                        sw.Write(sw.NewLine);
                    }
                }
                sw.Close();
            }
            catch (Exception e)
            {
                // Any exception after the file is opened is caught and the writer closed. The
                // method then returns normally, and the file holds whatever was written before the
                // failure; a DataSet without tables leaves an empty file.
                sw.Close();
            }
        }
        #endregion
    }

}
