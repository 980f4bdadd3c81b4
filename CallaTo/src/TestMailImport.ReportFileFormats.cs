/*
 * Turns report DataSets into files for mailed favourite reports. excelDealerwiseDataUploadStatus
 * renders every table of a DataSet as one HTML table string that Excel can open. It reshapes
 * header and cell text around ':', '{' and '}' markers and shades 0/1 cells. The other five
 * methods switch on a format code to pick a renderer, append the matching extension to the shared
 * rptName field, and write the returned string to rptPath + rptName; for graph formats they hand
 * that path to a DashBoard chart instead. They share the fields rptName, rptPath, GraphType and
 * conn, so rptName must hold the bare report name before each call. Their failures are logged
 * through WriteToLog, and the method still returns the text built so far.
 */
using System;
using System.Text;
using System.IO;
using System.Data;
using System.Data.Odbc;

using System.Web.UI;

using System.Web;

namespace CallaTo
{
    public partial class TestMailImport
    {
        /// <summary>
        /// Returns the report as one HTML string: a title row and a timestamp row spanning the
        /// first table's columns, then, for each DataTable, an optional header row and one row per
        /// DataRow. isColumnHeader and isSrno select one of four cell-rendering modes below. Only
        /// the mode with both flags true applies total styling, 0/1 cell handling and marker
        /// parsing. Only OdbcException is caught and logged, so any other exception, such as the
        /// one raised for a null oDS, reaches the caller.
        /// </summary>
        public string excelDealerwiseDataUploadStatus(string ReportTitle, DataSet oDS, 
           bool isColumnHeader, bool isSrno)
        {
            // Runs before the excelTable, excelTD and excelTotal fields are read into the markup
            // below.
            fetchExcelCss();
            StringBuilder oSB = null;
            try
            {
                StringWriter oStringWriter = new StringWriter();
                HtmlTextWriter oHtmlTextWriter = new HtmlTextWriter(oStringWriter);
                oSB = new StringBuilder();

                // Column count of the first table, or 0 when the DataSet has no tables; it sets
                // the colspan of the timestamp row.
                int totcols = oDS.Tables.Count > 0 ? oDS.Tables[0].Columns.Count : 0;

                // With no tables nothing is appended, and the method returns an empty string.
                if (oDS.Tables.Count > 0)
                {
                    // Opens an outer table styled by excelTable, then an inner table holding the
                    // title cell. The title is HTML-encoded, and the next line completes its row.
                    oSB.Append("<table style=" + excelTable + "><table><tr><TD colspan=" + oDS.Tables[0].Columns.Count + " style=\"font-weight:bold;"
                        + "\tfont-size:10px;"
                        + "\tfont-family:Verdana,Arial,Helvetica,sans-serif;"
                        + "\ttext-align:center;\">" + HttpUtility.HtmlEncode(ReportTitle));
                    oSB.Append("</TD></tr>");
                    // The timestamp uses the server's local clock, formatted as two-digit day,
                    // three-letter month, four-digit year and 24-hour time with seconds.
                    oSB.Append("<tr><TD colspan=" + totcols +
                        " style=\"font-family:Verdana,Arial,Helvetica,sans-serif;"
                        + "\tfont-size:10px;"
                        + "\ttext-align:center;\"" + ">" + " Generated On " +
                        DateTime.Now.ToString("dd-MMM-yyyy HH:mm:ss"));
                    oSB.Append("</TD></tr>");




                    // Each table of the DataSet is written in turn, while the title and timestamp
                    // rows above are emitted only once.
                    for (int i = 0; i < oDS.Tables.Count; i++)
                    {

                        if (isColumnHeader)
                        {
                            // Closes the title table so that the header and data rows that follow
                            // go into a new bordered table. When isColumnHeader is false this
                            // block is skipped, and the data rows are appended inside the title
                            // table instead.
                            oSB.Append("</TD></tr></table>");
                            oSB.Append("<table border=\"1\"" + " cellspacing=\"0\"" + " cellpadding=\"3\">");

                            // Header row style: blue background, white bold centred 10px text.
                            oSB.Append("<tr" + " " + "style=\""
                                + "\tbackground-color:#249FDB;"
                                + "color:white;"
                                + " font-weight:bold;"
                                + "" + "\ttext-align:center;"
                                + "\tfont-size:10px;"
                                + "\tfont-family:Verdana,Arial,Helvetica,sans-serif;"
                                + "\">");

                            // Runs once per column of the current table; what each column
                            // contributes depends on the flag mode below.
                            for (int k = 0; k <= oDS.Tables[i].Columns.Count - 1; k++)
                            {
                                string strColumnName = oDS.Tables[i].Columns[k].ColumnName.ToString();
                                int index = 0;
                                TestMailImport m = new TestMailImport();
                                string colnamestd = colGroup;
                                if (!strColumnName.Contains("-"))
                                {
                                    if (colnamestd != null)
                                        if (colnamestd.Contains("BRAND") || colnamestd.Contains("BRANDALIAS") || colnamestd.Contains("ITEMALIAS") || colnamestd.Contains("ITEM"))
                                        {
                                            if (strColumnName.Contains("~"))
                                            {
                                                index = strColumnName.IndexOf("~");
                                                string sColName = strColumnName.Substring(index + 1);
                                                strColumnName = sColName;
                                            }
                                        }
                                }

                                // Mode with both flags: the header text comes from the raw column
                                // name with its ':{...}' and '{...}' markers stripped, and the SL
                                // column is kept.
                                if (isSrno & isColumnHeader)
                                {
                                    string strConcateHeader = oDS.Tables[i].Columns[k].ColumnName.ToString();
                                    int idx = 0;
                                    // Names with ':{' markers: each ':{...}' group becomes '-', a
                                    // leading '-' is dropped, then every ':' is removed. For
                                    // example, 'Q1:{a}Q2:{b}' becomes 'Q1-Q2-', and ':{x}Sales'
                                    // becomes '-Sales' and then 'Sales'.
                                    if (strConcateHeader.IndexOf(":{") >= 0)
                                    {
                                        string strList = "";
                                        while (strConcateHeader.IndexOf(":{") >= 0)
                                        {
                                            // Each pass takes the first '}' and the first ':{'.
                                            // That '}' must come after the ':{'; otherwise the
                                            // Substring length is negative, and the resulting
                                            // ArgumentOutOfRangeException is not caught by the
                                            // OdbcException handler.
                                            index = strConcateHeader.IndexOf("}");
                                            idx = strConcateHeader.IndexOf(":{");
                                            strList = strConcateHeader.Substring(idx, index + 1 - idx);
                                            // Replace removes every occurrence of the group, so
                                            // repeated identical groups all become '-' in one
                                            // pass. The loop ends once no ':{' remains.
                                            strConcateHeader = strConcateHeader.Replace(strList, "-");
                                            // Only a '-' at position 0 is trimmed, and only one
                                            // character per pass.
                                            if (strConcateHeader.IndexOf("-") == 0)
                                            {
                                                index = strConcateHeader.IndexOf("-");
                                                strList = strConcateHeader.Substring(index + 1);
                                                strConcateHeader = strList;
                                            }
                                        }
                                        // Replace drops every ':' at once, so this loop runs at
                                        // most once. It removes colons left outside ':{' groups;
                                        // for example, 'Net:{x}Amt:Qty' ends as 'Net-AmtQty'.
                                        while (strConcateHeader.IndexOf(":") >= 0)
                                        {
                                            strList = strConcateHeader.Substring(strConcateHeader.IndexOf(":"), 1);
                                            strList = strConcateHeader.Replace(strList, "");
                                            strConcateHeader = strList;
                                        }

                                        oSB.Append("<td> " + HttpUtility.HtmlEncode(strConcateHeader) + " </td>");
                                    }
                                    else if (strConcateHeader.ToString().Contains("}"))
                                    {
                                        // Names with '}' but no ':{': everything before the first
                                        // '}' is discarded, and any braces left are removed, so
                                        // '{12}Value' becomes 'Value'.
                                        string strHeader = strConcateHeader.Substring(strConcateHeader.IndexOf('}'), strConcateHeader.Length - strConcateHeader.IndexOf('}'));
                                        oSB.Append("<td> " + HttpUtility.HtmlEncode(strHeader.ToString().Replace("}", "").Replace("{", "")) + " </td>");
                                    }
                                    else
                                    {
                                        // Names without markers are written unchanged apart from
                                        // HTML encoding.
                                        oSB.Append("<td> " + HttpUtility.HtmlEncode(strConcateHeader.ToString()) + " </td>");
                                    }
                                }

                                // Header for isColumnHeader without isSrno: raw column names
                                // without the SL column, which keeps the header aligned with the
                                // data rows of this mode, since they skip SL too.
                                if (!isSrno & isColumnHeader)
                                {
                                    if (oDS.Tables[i].Columns[k].ColumnName != "SL")
                                        oSB.Append("<td> " + HttpUtility.HtmlEncode(oDS.Tables[i].Columns[k].ColumnName.ToString()) + " </td>");
                                }
                            }
                            oSB.Append("</tr>");
                        }

                        // One table row per DataRow; cells inherit right-aligned 10px text plus
                        // whatever attributes excelTD holds.
                        for (int j = 0; j <= oDS.Tables[i].Rows.Count - 1; j++)
                        {
                            // Set once a GRANDTOTAL or AVAILABILITY value is met in the modes
                            // without column headers. From then on the remaining columns of this
                            // row are passed over, and the flag starts false again for the next
                            // row.
                            bool bEnd = false;
                            oSB.Append("<tr style =\"font-family:Verdana,Arial,Helvetica,sans-serif;"
                + "\tfont-size:10px;"
                + "\ttext-align:right;\" " + excelTD + ">");
                            int k = 0;
                            // k advances on every pass, even after bEnd is set, so the loop visits
                            // all columns but appends nothing past the cut-off.
                            while (k <= oDS.Tables[i].Columns.Count - 1)
                            {
                                if (!bEnd)
                                {

                                    // IsNumeric chooses between the numeric and text branches.
                                    // Cell text comes from ToString, so a DBNull cell is handled
                                    // as an empty string.
                                    bool isnum = IsNumeric(oDS.Tables[i].Rows[j][k].ToString());

                                    string strSL = oDS.Tables[i].Rows[j][k].ToString();
                                    string strTotal = "";
                                    string tempVal = oDS.Tables[i].Rows[j][k].ToString();
                                    // Mode with both flags: every column, including SL, gets a
                                    // cell.
                                    if (isSrno && isColumnHeader)
                                    {
                                        // Total styling applies only to the cell whose own text is
                                        // SUBTOTAL or GRANDTOTAL; the other cells in that row take
                                        // the normal branch.
                                        if (strTotal == "SUBTOTAL" || tempVal == "SUBTOTAL" || tempVal == "GRANDTOTAL")
                                        {
                                            // Numeric totals containing '.' keep excelTotal
                                            // unchanged. Whole numbers have the mso-number-format
                                            // 0.00 rule removed from the style, so Excel does not
                                            // force two decimals on them. Non-numeric totals have
                                            // 'right' replaced by 'left' in the style text.
                                            if (isnum)
                                                if (oDS.Tables[i].Rows[j][k].ToString().Contains("."))
                                                    oSB.Append("<td style=" + excelTotal + ">" + HttpUtility.HtmlEncode(oDS.Tables[i].Rows[j][k]
                                                        .ToString()) + "</td>");
                                                else
                                                    oSB.Append("<td style=" + excelTotal.Replace("mso-number-format:0\\.00;", "")
                                                        + ">" + HttpUtility.HtmlEncode(oDS.Tables[i].Rows[j][k].ToString()) + "</td>");
                                            else
                                                oSB.Append("<td style=" + excelTotal.Replace("right", "left") +
                                                    ">" + HttpUtility.HtmlEncode(oDS.Tables[i].Rows[j][k].ToString()) + "</td>");
                                        }
                                        else
                                        {
                                            // A number containing '.' is shown as it is. A bare 1
                                            // or 0 becomes an empty cell or an empty red cell
                                            // respectively, except in the Lag Invoice Days and Lag
                                            // Upload Days columns, where the number itself is
                                            // shown. For example, '1.0' contains '.', so it prints
                                            // as 1.0 rather than a blank.
                                            if (isnum)
                                            {
                                                if (oDS.Tables[i].Rows[j][k].ToString().Contains("."))
                                                {
                                                    oSB.Append("<td >" + HttpUtility.HtmlEncode(oDS.Tables[i].Rows[j][k]
                                                           .ToString()) + "</td>");
                                                }
                                                else if (strSL == "1")
                                                {
                                                    // Cell text exactly "1": blank outside the two lag
                                                    // columns.
                                                    if (oDS.Tables[i].Columns[k].ColumnName != "Lag Invoice Days" && oDS.Tables[i].Columns[k].ColumnName != "Lag Upload Days")
                                                    {
                                                        oSB.Append("<td > " + "</td>");
                                                    }
                                                    else
                                                    {
                                                        oSB.Append("<td >" + HttpUtility.HtmlEncode(oDS.Tables[i].Rows[j][k]
                                                           .ToString()) + "</td>");
                                                    }
                                                }
                                                else if (strSL == "0")
                                                {
                                                    // Cell text exactly "0": red background with no text
                                                    // outside the two lag columns.
                                                    if (oDS.Tables[i].Columns[k].ColumnName != "Lag Invoice Days" && oDS.Tables[i].Columns[k].ColumnName != "Lag Upload Days")
                                                    {
                                                        oSB.Append("<td  style=background-color:red;>" + "</td>");
                                                    }
                                                    else
                                                    {
                                                        oSB.Append("<td >" + HttpUtility.HtmlEncode(oDS.Tables[i].Rows[j][k]
                                                           .ToString()) + "</td>");
                                                    }
                                                }
                                                else
                                                {
                                                    // Any other number, such as 2 or 15, is written
                                                    // unchanged.
                                                    oSB.Append("<td >" + HttpUtility.HtmlEncode(oDS.Tables[i].Rows[j][k]
                                            .ToString()) + "</td>");
                                                }
                                            }

                                            else
                                            {
                                                // Text with a ':': if the first ':' sits at index 14
                                                // or 15, the value is wrapped in square brackets.
                                                // Otherwise it is written whole, or, when it
                                                // contains ':{', only the part after the first ':'
                                                // is written. For example, 'abc:{x}def' prints as
                                                // '{x}def'.
                                                if (oDS.Tables[i].Rows[j][k].ToString().IndexOf(":") >= 0)
                                                {
                                                    if (oDS.Tables[i].Rows[j][k].ToString().IndexOf(":") != 14 && oDS.Tables[i].Rows[j][k].ToString().IndexOf(":") != 15)
                                                    {
                                                        if (!oDS.Tables[i].Rows[j][k].ToString().Contains(":{"))
                                                            oSB.Append("<td align=left>" + HttpUtility.HtmlEncode(oDS.Tables[i].Rows[j][k]
                                                                .ToString()) + "</td>");
                                                        else
                                                            oSB.Append("<td align=left>" + HttpUtility.HtmlEncode(oDS.Tables[i].Rows[j][k]
                                                               .ToString().Substring(oDS.Tables[i].Rows[j][k].ToString().IndexOf(":") + 1)) + "</td>");
                                                    }
                                                    else
                                                        oSB.Append("<td align=left>[" + HttpUtility.HtmlEncode(oDS.Tables[i].Rows[j][k]
                                                            .ToString()) + "]</td>");
                                                }
                                                else if (oDS.Tables[i].Rows[j][k].ToString().IndexOf("}") >= 0)
                                                {
                                                    // Text with '}' but no ':': only what follows the
                                                    // first '}' is shown, so '{5}North' prints as
                                                    // 'North'.
                                                    oSB.Append("<td align=left>" + HttpUtility.HtmlEncode(oDS.Tables[i].Rows[j][k]
                                                               .ToString().Substring(oDS.Tables[i].Rows[j][k].ToString().IndexOf("}") + 1)) + "</td>");
                                                }
                                                else
                                                {
                                                    // NA is right-aligned in the two lag columns, where
                                                    // numbers also sit right-aligned, and left-aligned
                                                    // in every other column.
                                                    if (oDS.Tables[i].Rows[j][k].ToString() == "NA")
                                                    {
                                                        if (oDS.Tables[i].Columns[k].ColumnName == "Lag Invoice Days" || oDS.Tables[i].Columns[k].ColumnName == "Lag Upload Days")
                                                        {
                                                            oSB.Append("<td align=right>" + HttpUtility.HtmlEncode(oDS.Tables[i].Rows[j][k]
                                                               .ToString()) + "</td>");
                                                        }
                                                        else
                                                            oSB.Append("<td align=left>" + HttpUtility.HtmlEncode(oDS.Tables[i].Rows[j][k]
                                                       .ToString()) + "</td>");
                                                    }
                                                    else
                                                        oSB.Append("<td align=left>" + HttpUtility.HtmlEncode(oDS.Tables[i].Rows[j][k]
                                                                .ToString()) + "</td>");
                                                }
                                            }
                                        }
                                    }
                                    // isSrno without isColumnHeader: the GRANDTOTAL column is left
                                    // out, and the first cell reading GRANDTOTAL or AVAILABILITY
                                    // ends the row, so that cell and every later column are
                                    // omitted. For example, row values 3, East, GRANDTOTAL, 90
                                    // yield only the cells 3 and East.
                                    if (isSrno && !isColumnHeader)
                                    {
                                        if (oDS.Tables[i].Columns[k].ColumnName != "GRANDTOTAL")
                                        {
                                            string sVal = oDS.Tables[i].Rows[j][k].ToString();
                                            if (sVal == "GRANDTOTAL" || sVal == "AVAILABILITY")
                                                bEnd = true;
                                            else
                                                oSB.Append("<td >" + HttpUtility.HtmlEncode(oDS.Tables[i].Rows[j][k].ToString()) + "</td>");
                                        }
                                    }

                                    // isColumnHeader without isSrno: every value except the SL
                                    // column, HTML-encoded with no further parsing.
                                    if (!isSrno & isColumnHeader)
                                    {
                                        if (oDS.Tables[i].Columns[k].ColumnName != "SL")
                                        {
                                            oSB.Append("<td >" + HttpUtility.HtmlEncode(oDS.Tables[i].Rows[j][k].ToString()) + "</td>");
                                        }
                                    }
                                    // Neither flag: the SL and GRANDTOTAL columns are left out,
                                    // and the same GRANDTOTAL/AVAILABILITY cut-off applies as in
                                    // the isSrno-only mode.
                                    if (!isSrno && !isColumnHeader)
                                    {
                                        if (oDS.Tables[i].Columns[k].ColumnName != "SL" && oDS.Tables[i].Columns[k].ColumnName != "GRANDTOTAL")
                                        {
                                            string sVal = oDS.Tables[i].Rows[j][k].ToString();
                                            if (sVal == "GRANDTOTAL" || sVal == "AVAILABILITY")
                                                bEnd = true;
                                            else
                                                oSB.Append("<td >" + HttpUtility.HtmlEncode(oDS.Tables[i].Rows[j][k].ToString()) + "</td>");
                                        }
                                    }

                                }
                                k = k + 1;
                            }
                            oSB.Append("</tr>");
                        }
                    }
                    // A single closing tag is appended after all DataTables have been written.
                    oSB.Append("</table>");
                }
            }
            catch (OdbcException ex)
            {
                // Logs under the label Export_Master_Excel Function, then falls through to return
                // whatever markup was built before the failure.
                WriteToLog("Export_Master_Excel Function", ex.ToString());
            }

            return oSB.ToString();
        }

        /// <summary>
        /// Renders source in the format named by format, appends the extension to rptName, and
        /// writes the text to rptPath + rptName. When CopyToFiles is non-empty, it also copies that
        /// file once per listed name. Returns the rendered text, which is empty for the graph case,
        /// for an unmatched format, or after a failure before rendering. Several codes map to one
        /// format; for example, 'excel', '2' and 'xls' all produce .xls.
        /// </summary>
        public string excelPrimVsSecCopyFileTo(DataSet source, string fileName, string title, string title1, string format, string CopyToFiles)
        {
            string str = "";
            try
            {
                // An unmatched format leaves rptName and str unchanged, yet the writing step below
                // still runs and writes just a line terminator to rptPath + rptName.
                switch (format)
                {

                    case "html":
                    case "1":
                        WriteToLog("Excel Favourite Report", "Html Case");
                        // rptName is appended to, not replaced, so it must hold the bare report
                        // name on entry; calling again without resetting it gives a name such as
                        // report.html.html.
                        rptName += ".html";
                        // HTML and Excel output share one renderer and differ only in the
                        // extension; title fills both of its first two arguments.
                        str = Export_Master_ExcelPrimVsSec(title, title, title1, "", "", source, true, true);
                        break;
                    case "excel":
                    case "2":
                    case "xls":
                        WriteToLog("Excel Favourite Report", "Excel Case");
                        rptName += ".xls";
                        str = Export_Master_ExcelPrimVsSec(title, title, title1, "", "", source, true, true);
                        break;
                    case "ascii":
                    case "3":
                    case "txt":
                        WriteToLog("Excel Favourite Report", "Ascii Case");
                        rptName += ".txt";
                        str = Export_To_Text(title, title, title1, "", "", source, true, true);
                        break;
                    case "CSV":
                    case "4":
                    case "csv":
                        WriteToLog("Excel Favourite Report", "CSV Case");
                        rptName += ".csv";
                        // CSV output takes only the first table, while the text export receives
                        // the whole DataSet.
                        str = Export_to_CSV(title, title, title1, "", "", source.Tables[0], true, true);
                        break;
                    case "Graph":
                    case "5":
                        // The x-axis is the first column not named SL or GRANDTOTAL: columns SL,
                        // Region, Sales give Region. With no such column it stays empty.
                        string xAxis = "";
                        rptName += ".Gif";
                        WriteToLog("Excel Favourite Report", "Graph Case");
                        for (int col = 0; col <= source.Tables[0].Columns.Count - 1; col++)
                        {
                            string grpName = source.Tables[0].Columns[col].ColumnName;
                            if (grpName != "SL" && grpName != "GRANDTOTAL")
                            {
                                if (xAxis == "")
                                    xAxis = grpName;
                            }
                        }
                        DashBoard oDashboard = new DashBoard("EmailGraph");
                        // The chart is written straight to rptPath + rptName, so str stays empty
                        // and the writing step below is skipped for this case.
                        oDashboard.DataSetToChart(source, GraphType, title1, "", xAxis, rptPath + rptName);
                        break;

                    case "CurrentSalesStatus":
                    case "6":
                        WriteToLog("Excel Favourite Report", "Html Case");
                        rptName += ".html";
                        str = CurrentSalesStatus_Excel(title, title, title1, "", "", source, true, true);
                        break;

                }
                // Graph output is already on disk; every other outcome, including an unmatched
                // format, is written out here.
                if (format != "Graph" && format != "5")
                {
                    WriteToLog("Excel Favourite Report", "Before Checking File Exist For Path " + rptPath + rptName);
                    if (CopyToFiles != "")
                    {
                        // The file is created if missing, and the StreamWriter then opens it with
                        // append set to false, so any earlier content is replaced rather than
                        // extended.
                        if (!File.Exists(rptPath + rptName))
                        {
                            FileStream fs1 = File.Create(rptPath + rptName);
                            fs1.Close();
                            fs1.Dispose();
                        }
                        WriteToLog("Excel Favourite Report", "After Checking File Exist Or Create New File");
                        TextWriter tw = new StreamWriter(rptPath + rptName, false);
                        // WriteLine adds a line terminator after the rendered text.
                        tw.WriteLine(str);
                        tw.Close();
                        tw.Dispose();
                        WriteToLog("Excel Favourite Report", "After Writing to File");
                        // The shared conn field is closed after the file is written, so any later
                        // use of it needs it reopened.
                        conn.Close();

                        // CopyToFiles is a comma-separated list of target names.
                        string[] FileList = CopyToFiles.Split(',');

                        // The loop stops one short of the last piece, so the list needs a trailing
                        // comma: 'A,B,' copies to A and B, while 'A,B' copies only to A.
                        for (int d = 0; d < FileList.Length - 1; d++)
                        {
                            string source_path = rptPath + rptName;
                            // Each copy is named after its list entry plus _PREPROCESSED and the
                            // report's extension, so entry A with report.xls gives rptPath +
                            // 'A_PREPROCESSED.xls'. Entries are used exactly as written, spaces
                            // included.
                            String target_path = rptPath + FileList[d].ToString() + "_PREPROCESSED" + Path.GetExtension(rptName);
                            // An existing copy is deleted first, and File.Copy is then called with
                            // overwrite enabled.
                            if (File.Exists(target_path))
                            {
                                File.Delete(target_path);
                            }
                            if (!File.Exists(target_path))
                            {
                                File.Copy(source_path, target_path, true);
                            }
                        }
                    }
                    else
                    {
                        // Same create-then-overwrite write as above, without the copies.
                        if (!File.Exists(rptPath + rptName))
                        {
                            FileStream fs1 = File.Create(rptPath + rptName);
                            fs1.Close();
                        }
                        WriteToLog("Excel Favourite Report", "After Checking File Exist Or Create New File");
                        TextWriter tw = new StreamWriter(rptPath + rptName, false);
                        tw.WriteLine(str);
                        tw.Close();
                        WriteToLog("Excel Favourite Report", "After Writing to File");
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, from rendering, charting or file access, is logged with its
                // message only, and the method returns normally.
                WriteToLog("excel Favourite Report", ex.Message);
            }
            finally
            {
            }

            return str;
        }

        #region  Excel For Pivot

        /// <summary>
        /// Same flow as excelPrimVsSecCopyFileTo, but with more formats and the Export_Master_Excel
        /// renderer. Code 6 uses DashBoard_Excel, code 7 uses the distributor upload renderer, 11
        /// and 12 only set an .xls name, and 13 builds an .xlsx workbook directly at the target
        /// path. The text write is skipped for the graph, pivot and xlsx codes, while the copies to
        /// CopyToFiles still run for xlsx.
        /// </summary>
        public string excelCopyFileTo(DataSet source, string fileName, string title, string title1, string format, string CopyToFiles)
        {
            string str = "";
            try
            {
                switch (format)
                {

                    case "html":
                    case "1":
                        WriteToLog("Excel Favourite Report", "Html Case");
                        rptName += ".html";
                        str = Export_Master_Excel(title, title, title1, "", "", source, true, true);
                        break;
                    case "excel":
                    case "2":
                    case "xls":
                        WriteToLog("Excel Favourite Report", "Excel Case");
                        rptName += ".xls";
                        str = Export_Master_Excel(title, title, title1, "", "", source, true, true);
                        break;
                    case "ascii":
                    case "3":
                    case "txt":
                        WriteToLog("Excel Favourite Report", "Ascii Case");
                        rptName += ".txt";
                        str = Export_To_Text(title, title, title1, "", "", source, true, true);
                        break;
                    case "CSV":
                    case "4":
                    case "csv":
                        WriteToLog("Excel Favourite Report", "CSV Case");
                        rptName += ".csv";
                        str = Export_to_CSV(title, title, title1, "", "", source.Tables[0], true, true);
                        break;
                    case "Graph":
                    case "5":
                    case "Gif":
                        string xAxis = "";
                        rptName += ".Gif";
                        WriteToLog("Excel Favourite Report", "Graph Case");
                        for (int col = 0; col <= source.Tables[0].Columns.Count - 1; col++)
                        {
                            string grpName = source.Tables[0].Columns[col].ColumnName;
                            if (grpName != "SL" && grpName != "GRANDTOTAL")
                            {
                                if (xAxis == "")
                                    xAxis = grpName;
                            }
                        }
                        DashBoard oDashboard = new DashBoard("EmailGraph");
                        oDashboard.DataSetToChart(source, GraphType, title1, "", xAxis, rptPath + rptName);
                        break;

                    case "CurrentSalesStatus":
                    case "6":
                        WriteToLog("Excel Favourite Report", "Html Case");
                        rptName += ".html";
                        str = DashBoard_Excel(title, source);
                        break;
                    case "DisributorUploadStatus":
                    case "7":
                        WriteToLog("Excel Favourite Report", "Disributor Upload Status ");
                        rptName += ".html";
                        str = DistributorFileUploadStatus_Excel(source, "", title);
                        break;
                    // Pivot codes produce no content here: only the .xls extension is added, and
                    // the check below writes nothing and makes no copies for them.
                    case "pivot":
                    case "11":
                        WriteToLog("Excel Favourite Report", "Pivot excel");
                        rptName += ".xls";
                        break;
                    case "12":
                        WriteToLog("Excel Favourite Report", "Pivot excel Executive Wise Daily Achievement");
                        rptName += ".xls";
                        break;

                    case "excel-xlsx":
                    case "13":
                    case "xlsx":
                        WriteToLog("Excel Favourite Report", "Excel Case file extension xlsx");

                        // format is rewritten to 'xlsx' so that the later checks treat
                        // 'excel-xlsx' and '13' alike. This skips the text write, which would
                        // otherwise overwrite the workbook with the empty str.
                        format = "xlsx";
                        rptName += ".xlsx";

                        // Path.Combine inserts a separator when rptPath lacks one, while the copy
                        // step below uses rptPath + rptName. The two paths match only when rptPath
                        // ends with a directory separator.
                        string dest = Path.Combine(rptPath, rptName);

                        // Any earlier workbook at dest is deleted before a new one is generated
                        // there.
                        if (File.Exists(dest))
                        {
                            File.Delete(dest);
                        }

                        // strCompanyName and title1 are passed through to the workbook builder;
                        // str stays empty for this format.
                        GenerateExcelUsingExcelObjectForFavouriteInMail(source, dest, strCompanyName, title1, "", "", "", true, true, string.Empty);
                        break;

                }
                // Graph, Gif and pivot outputs skip both the text write and the copies.
                if (format != "Graph" && format != "5" && format != "Gif" && format != "pivot" && format != "11" && format != "12")
                {
                    WriteToLog("Excel Favourite Report", "Before Checking File Exist For Path " + rptPath + rptName);
                    if (CopyToFiles != "")
                    {
                        // For xlsx the workbook is already on disk, so only the copy loop runs.
                        if (format != "xlsx")
                        {
                            if (!File.Exists(rptPath + rptName))
                            {
                                FileStream fs1 = File.Create(rptPath + rptName);
                                fs1.Close();
                                fs1.Dispose();
                            }
                            WriteToLog("Excel Favourite Report", "After Checking File Exist Or Create New File");
                            TextWriter tw = new StreamWriter(rptPath + rptName, false);
                            tw.WriteLine(str);
                            tw.Close();
                            tw.Dispose();
                            WriteToLog("Excel Favourite Report", "After Writing to File");
                        }
                        // conn is closed whenever this block runs, including on the xlsx path.
                        conn.Close();

                        string[] FileList = CopyToFiles.Split(',');

                        // The same trailing-comma rule as in excelPrimVsSecCopyFileTo applies: the
                        // last piece after splitting is never copied.
                        for (int d = 0; d < FileList.Length - 1; d++)
                        {
                            string source_path = rptPath + rptName;
                            String target_path = rptPath + FileList[d].ToString() + "_PREPROCESSED" + Path.GetExtension(rptName);
                            if (File.Exists(target_path))
                            {
                                File.Delete(target_path);
                            }
                            if (!File.Exists(target_path))
                            {
                                File.Copy(source_path, target_path, true);
                            }
                        }
                    }
                    else
                    {
                        if (format != "xlsx")
                        {
                            if (!File.Exists(rptPath + rptName))
                            {
                                FileStream fs1 = File.Create(rptPath + rptName);
                                fs1.Close();
                            }
                            WriteToLog("Excel Favourite Report", "After Checking File Exist Or Create New File");
                            TextWriter tw = new StreamWriter(rptPath + rptName, false);
                            tw.WriteLine(str);
                            tw.Close();
                            WriteToLog("Excel Favourite Report", "After Writing to File");
                        }
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                WriteToLog("excel Favourite Report", ex.Message);
            }
            finally
            {
            }

            return str;
        }

        #endregion


        #region NEW PARA

        /// <summary>
        /// Numeric-code variant with no copy list. Codes 1 and 2 render through
        /// Export_Master_ExcelKFUTrackingPara, and 3 to 6 match the earlier methods. Every code
        /// except 5 leads to the text write, so an unmatched code produces a file holding only a
        /// line terminator.
        /// </summary>
        public string excelNewBrandPara(DataSet source, string fileName, string title, string title1, string format)
        {
            string str = "";
            try
            {
                switch (format)
                {
                    case "1":
                        WriteToLog("Excel Favourite Report", "Html Case");
                        rptName += ".html";
                        str = Export_Master_ExcelKFUTrackingPara(title, title, title1, "", "", source, true, true);
                        break;
                    case "2":
                        WriteToLog("Excel Favourite Report", "Excel Case");
                        rptName += ".xls";
                        str = Export_Master_ExcelKFUTrackingPara(title, title, title1, "", "", source, true, true);
                        break;
                    case "3":
                        WriteToLog("Excel Favourite Report", "Ascii Case");
                        rptName += ".txt";
                        str = Export_To_Text(title, title, title1, "", "", source, true, true);
                        break;
                    case "4":
                        WriteToLog("Excel Favourite Report", "CSV Case");
                        rptName += ".csv";
                        // CSV again uses only the first table of source.
                        str = Export_to_CSV(title, title, title1, "", "", source.Tables[0], true, true);
                        break;
                    case "5":
                        string xAxis = "";
                        rptName += ".Gif";
                        WriteToLog("Excel Favourite Report", "Graph Case");
                        for (int col = 0; col <= source.Tables[0].Columns.Count - 1; col++)
                        {
                            string grpName = source.Tables[0].Columns[col].ColumnName;
                            if (grpName != "SL" && grpName != "GRANDTOTAL")
                            {
                                if (xAxis == "")
                                    xAxis = grpName;
                            }
                        }
                        // The chart is written to rptPath + rptName, so str stays empty and the
                        // write below is skipped for code 5.
                        DashBoard oDashboard = new DashBoard("EmailGraph");
                        oDashboard.DataSetToChart(source, GraphType, title1, "", xAxis, rptPath + rptName);
                        break;

                    case "6":
                        WriteToLog("Excel Favourite Report", "Html Case");
                        rptName += ".html";
                        str = CurrentSalesStatus_Excel(title, title, title1, "", "", source, true, true);
                        break;

                }
                if (format != "5")
                {
                    WriteToLog("Excel Favourite Report", "Before Checking File Exist For Path " + rptPath + rptName);
                    // Create-then-overwrite, as in the methods above; the file is written whether
                    // or not rendering produced text.
                    if (!File.Exists(rptPath + rptName))
                    {
                        FileStream fs1 = File.Create(rptPath + rptName);
                        fs1.Close();
                    }
                    WriteToLog("Excel Favourite Report", "After Checking File Exist Or Create New File");
                    TextWriter tw = new StreamWriter(rptPath + rptName, false);
                    tw.WriteLine(str);
                    tw.Close();
                    WriteToLog("Excel Favourite Report", "After Writing to File");
                    // conn is closed after each non-graph call.
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                WriteToLog("excel Favourite Report", ex.Message);
            }
            finally
            {
            }

            return str;
        }

        #endregion
        #region NEW PARA (Need Column count)

        /// <summary>
        /// Same flow as excelNewBrandPara. Col1BrandName, col2SKU and colCountRnd are used only by
        /// codes 1 and 2, which pass them to Export_Master_ExcelProductLaunching.
        /// </summary>
        public string excelNewBrandParaZENLALOR(DataSet source, string fileName, string title, string title1, string format, string Col1BrandName, string col2SKU, int colCountRnd)
        {
            string str = "";
            try
            {
                switch (format)
                {
                    case "1":
                        WriteToLog("Excel Favourite Report", "Html Case");
                        rptName += ".html";
                        str = Export_Master_ExcelProductLaunching(title, title, title1, "", "", source, true, true, Col1BrandName, col2SKU, colCountRnd);
                        break;
                    case "2":
                        WriteToLog("Excel Favourite Report", "Excel Case");
                        rptName += ".xls";
                        str = Export_Master_ExcelProductLaunching(title, title, title1, "", "", source, true, true, Col1BrandName, col2SKU, colCountRnd);
                        break;
                    case "3":
                        WriteToLog("Excel Favourite Report", "Ascii Case");
                        rptName += ".txt";
                        str = Export_To_Text(title, title, title1, "", "", source, true, true);
                        break;
                    case "4":
                        WriteToLog("Excel Favourite Report", "CSV Case");
                        rptName += ".csv";
                        str = Export_to_CSV(title, title, title1, "", "", source.Tables[0], true, true);
                        break;
                    case "5":
                        string xAxis = "";
                        rptName += ".Gif";
                        WriteToLog("Excel Favourite Report", "Graph Case");
                        for (int col = 0; col <= source.Tables[0].Columns.Count - 1; col++)
                        {
                            string grpName = source.Tables[0].Columns[col].ColumnName;
                            if (grpName != "SL" && grpName != "GRANDTOTAL")
                            {
                                if (xAxis == "")
                                    xAxis = grpName;
                            }
                        }
                        DashBoard oDashboard = new DashBoard("EmailGraph");
                        oDashboard.DataSetToChart(source, GraphType, title1, "", xAxis, rptPath + rptName);
                        break;

                    case "6":
                        WriteToLog("Excel Favourite Report", "Html Case");
                        rptName += ".html";
                        str = CurrentSalesStatus_Excel(title, title, title1, "", "", source, true, true);
                        break;

                }
                // Every code except 5 writes str, including codes that matched no case.
                if (format != "5")
                {
                    WriteToLog("Excel Favourite Report", "Before Checking File Exist For Path " + rptPath + rptName);
                    if (!File.Exists(rptPath + rptName))
                    {
                        FileStream fs1 = File.Create(rptPath + rptName);
                        fs1.Close();
                    }
                    WriteToLog("Excel Favourite Report", "After Checking File Exist Or Create New File");
                    TextWriter tw = new StreamWriter(rptPath + rptName, false);
                    tw.WriteLine(str);
                    tw.Close();
                    WriteToLog("Excel Favourite Report", "After Writing to File");
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                WriteToLog("excel Favourite Report", ex.Message);
            }
            finally
            {
            }

            return str;
        }

        #endregion

        #region Packwise Availability with Target Sales Column

        /// <summary>
        /// Same flow as excelCopyFileTo without the copy list. Codes 1 and 2 render through
        /// Export_Master_ExcelPackwiseAvailability, and code 6 renders through DashBoard_Excel.
        /// </summary>
        public string excelPackwiseAvailability(DataSet source, string fileName, string title, string title1, string format)
        {
            string str = "";
            try
            {
                switch (format)
                {

                    case "html":
                    case "1":
                        WriteToLog("Excel Favourite Report", "Html Case");
                        rptName += ".html";
                        str = Export_Master_ExcelPackwiseAvailability(title, title, title1, "", "", source, true, true);
                        break;
                    case "excel":
                    case "2":
                    case "xls":
                        WriteToLog("Excel Favourite Report", "Excel Case");
                        rptName += ".xls";
                        str = Export_Master_ExcelPackwiseAvailability(title, title, title1, "", "", source, true, true);
                        break;
                    case "ascii":
                    case "3":
                    case "txt":
                        WriteToLog("Excel Favourite Report", "Ascii Case");
                        rptName += ".txt";
                        str = Export_To_Text(title, title, title1, "", "", source, true, true);
                        break;
                    case "CSV":
                    case "4":
                    case "csv":
                        WriteToLog("Excel Favourite Report", "CSV Case");
                        rptName += ".csv";
                        str = Export_to_CSV(title, title, title1, "", "", source.Tables[0], true, true);
                        break;
                    case "Graph":
                    case "5":
                    case "gif":
                        string xAxis = "";
                        rptName += ".Gif";
                        WriteToLog("Excel Favourite Report", "Graph Case");
                        for (int col = 0; col <= source.Tables[0].Columns.Count - 1; col++)
                        {
                            string grpName = source.Tables[0].Columns[col].ColumnName;
                            if (grpName != "SL" && grpName != "GRANDTOTAL")
                            {
                                if (xAxis == "")
                                    xAxis = grpName;
                            }
                        }
                        DashBoard oDashboard = new DashBoard("EmailGraph");
                        oDashboard.DataSetToChart(source, GraphType, title1, "", xAxis, rptPath + rptName);
                        break;

                    case "CurrentSalesStatus":
                    case "6":
                        WriteToLog("Excel Favourite Report", "Html Case");
                        rptName += ".html";
                        str = DashBoard_Excel(title, source);
                        break;

                }
                if (format != "Graph" && format != "5")
                {
                    WriteToLog("Excel Favourite Report", "Before Checking File Exist For Path " + rptPath + rptName);
                    if (!File.Exists(rptPath + rptName))
                    {
                        FileStream fs1 = File.Create(rptPath + rptName);
                        fs1.Close();
                    }
                    WriteToLog("Excel Favourite Report", "After Checking File Exist Or Create New File");
                    TextWriter tw = new StreamWriter(rptPath + rptName, false);
                    tw.WriteLine(str);
                    tw.Close();
                    WriteToLog("Excel Favourite Report", "After Writing to File");
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged with their message, and whatever str holds at that point is
                // returned.
                WriteToLog("excel Favourite Report", ex.Message);
            }
            finally
            {
            }

            return str;
        }
        #endregion
    }
}
