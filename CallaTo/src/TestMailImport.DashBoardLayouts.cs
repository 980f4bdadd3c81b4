/*
 * Builds HTML table documents from DataSet rows and returns them as strings for an Excel-style
 * export. Summary rows stay visible, and detail rows are written hidden with ids of the form
 * Row-N, where N is a row index. A summary row's first cell holds a plus image whose onclick
 * passes a quoted "start-end" range of row indices to a script function loaded in the page head,
 * so the browser can expand the detail rows above that summary. Every method resets compname, logs
 * a start entry, writes a title block and a header row, then walks rows and columns HTML-encoding
 * each value. The header row begins with empty cells that line up with the toggle columns. Every
 * method except the first calls fetchExcelCss before reading the excel* style fields, and each
 * catches only OdbcException, logging it through WriteToLog.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Data;
using System.Drawing.Imaging;
using Ionic.Zip;

namespace CallaTo
{
    public partial class TestMailImport
    {
        //old dashboard excelsheet
        public string DashBoard_Excel_OLD(string ReportTitle, DataSet oDS)
        {
            // Emits one table with a single toggle level. A row counts as a summary row when its
            // first column contains TOTAL, and the detail rows between two summary rows form the
            // range that its plus image toggles.
            this.compname = "";

            WriteToLog("Export_Master_Excel ", "Start");
            System.Text.StringBuilder sbTableDetails = null;
            System.Text.StringBuilder sbTableTotal = null;

            try
            {

                int iTotCols = oDS.Tables[0].Columns.Count;
                StringWriter stringWriter = new System.IO.StringWriter();
                HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter);
                sbTableDetails = new System.Text.StringBuilder();
                sbTableTotal = new System.Text.StringBuilder();
                sbTableDetails.Append("<HTML><HEAD><title>Current Sales Status</title><SCRIPT language='javascript' src='js/ExpandAndCollapse.js'></script></HEAD><body><form id='Form1' method='post' runat='server'>");
                sbTableDetails.Append("<Table>");
                sbTableDetails.Append("<tr><TD align=center colspan=" + iTotCols.ToString() + "> <FONT face=\"Verdana, Arial, Helvetica, sans-serif\" color=\"Navy\" size=\"2\">" + HttpUtility.HtmlEncode(ReportTitle) + "</FONT></TD></tr>");
                sbTableDetails.Append("</table>");
                sbTableDetails.Append("<table border=\"1\" cellspacing=\"0\">");
                // This empty leading cell sits above the toggle-image column, which every row's
                // first cell adds as an extra cell.
                sbTableDetails.Append("<tr style=\"color:#FFF;background-color:#03668D;font-weight:bold;text-align:left;font-size: 10px;\"><td></td>");


                for (int columncount = 0; columncount <= oDS.Tables[0].Columns.Count - 1; columncount++)
                {
                    sbTableDetails.Append("<td style=\"color:#FFF;background-color:#03668D;font-weight:bold;text-align:left;font-family:Verdana, Arial, Helvetica, sans-serif;font-size:10pt;\"> " + HttpUtility.HtmlEncode(oDS.Tables[0].Columns[columncount].ColumnName.ToString()) + " </td>");
                }
                sbTableDetails.Append("</tr>");


                // jcount holds the index of the row just above the most recent summary row; zero
                // is read as no summary row seen yet.
                int setprevValue;
                int jcount = 0;

                for (int rowcount = 0; rowcount <= oDS.Tables[0].Rows.Count - 1; rowcount++)
                {
                    // Summary rows are shown. Every other row starts hidden with the id
                    // Row-<index>, and the toggle script finds it through that index.
                    if (oDS.Tables[0].Rows[rowcount][0].ToString().Contains("TOTAL"))
                        sbTableDetails.Append("<tr align=left style=\"background-color:#78A1AB;font-size:10pt;font-color:white;font-face:bold\">");
                    else
                        sbTableDetails.Append("<tr id='Row-" + rowcount.ToString() + "' style='display:none' align=right>");

                    for (int columncount = 0; columncount <= oDS.Tables[0].Columns.Count - 1; columncount++)
                    {
                        if (oDS.Tables[0].Rows[rowcount][0].ToString().Contains("TOTAL"))
                        {
                            if (columncount == 0)
                            {
                                // The range starts at 0 for the first summary row, otherwise at
                                // jcount + 2, the row after the previous summary. Example: details
                                // at 0-2, TOTAL at 3, details at 4-5 and TOTAL at 6 give "0-2" at
                                // row 3 (jcount becomes 2), then "4-5" at row 6.
                                if (jcount == 0)
                                { setprevValue = jcount; }
                                else { setprevValue = jcount + 2; }

                                jcount = rowcount - 1;
                                // The range is wrapped in double quotes so it arrives as a string
                                // argument inside the single-quoted onclick attribute.
                                string strdisval = "\"" + setprevValue.ToString() + "-" + jcount.ToString() + "\"";
                                // These two exact labels get a blank cell instead of a toggle
                                // image. Their range is still computed, so jcount still moves past
                                // them.
                                if (oDS.Tables[0].Rows[rowcount][0].ToString() == "TOTAL BEER" || oDS.Tables[0].Rows[rowcount][0].ToString() == "TOTAL WINE")
                                {
                                    // In this method an empty value in any cell is rendered as 0.
                                    sbTableDetails.Append("<td>&nbsp;&nbsp;</td><td align=left>" + HttpUtility.HtmlEncode(oDS.Tables[0].Rows[rowcount][columncount].ToString() == "" ? 0 : oDS.Tables[0].Rows[rowcount][columncount]) + "</td>");
                                }
                                else
                                {
                                    sbTableDetails.Append("<td><img ID='imgTab' onclick='javascript:Toggle(this, " + strdisval + ",3);'  src='plus.gif' /></td><td align=right>" + HttpUtility.HtmlEncode(oDS.Tables[0].Rows[rowcount][columncount].ToString() == "" ? 0 : oDS.Tables[0].Rows[rowcount][columncount]) + "</td>");
                                }
                            }
                            else
                            {
                                sbTableDetails.Append("<td align=right >" + HttpUtility.HtmlEncode(oDS.Tables[0].Rows[rowcount][columncount].ToString() == "" ? 0 : oDS.Tables[0].Rows[rowcount][columncount]) + "</td>");
                            }
                        }
                        else
                        {
                            if (columncount == 0)
                            {
                                // Detail rows pad the toggle column with a blank cell so that
                                // their values line up under the header names.
                                sbTableDetails.Append("<td>&nbsp;&nbsp;</td><td align=right  style=\"font-size:8pt;\">" + HttpUtility.HtmlEncode(oDS.Tables[0].Rows[rowcount][columncount].ToString() == "" ? 0 : oDS.Tables[0].Rows[rowcount][columncount]) + "</td>");
                            }
                            else
                            {
                                sbTableDetails.Append("<td align=right  style=\"font-size:8pt;\">" + HttpUtility.HtmlEncode(oDS.Tables[0].Rows[rowcount][columncount].ToString() == "" ? 0 : oDS.Tables[0].Rows[rowcount][columncount]) + "</td>");
                            }
                        }
                    }
                    sbTableDetails.Append("</tr>");
                }
                sbTableDetails.Append("</table></form></body>");
            }
            catch (System.Data.Odbc.OdbcException ex)
            {
                // Only ODBC exceptions are caught and logged; any other exception propagates to
                // the caller.
                WriteToLog("Export_Master_Excel Function", ex.ToString());
            }
            return sbTableDetails.ToString();
        }

        //dashboard excel
        public string DashBoard_Excel(string ReportTitle, DataSet oDS)
        {
            // Three-level variant: a non-empty first column marks a visible top row. Among hidden
            // rows, a non-empty second column marks a brand row, a non-empty third column a SKU
            // row, and rows with all three empty are leaf details. Each level has its own toggle
            // column and script function (Toggle, Toggle1, ToggleSKU), and the style fields are
            // read only after fetchExcelCss has run.
            fetchExcelCss();
            this.compname = "";

            WriteToLog("Export_Master_Excel ", "Start");
            System.Text.StringBuilder sbTableDetails = null;
            System.Text.StringBuilder sbTableTotal = null;

            try
            {

                int iTotCols = oDS.Tables[0].Columns.Count;
                StringWriter stringWriter = new System.IO.StringWriter();
                HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter);
                sbTableDetails = new System.Text.StringBuilder();
                sbTableTotal = new System.Text.StringBuilder();
                sbTableDetails.Append("<HTML><HEAD><title>Current Sales Status</title><SCRIPT language='javascript' src='js/ExpandCollapseCurrentSales.js'></script></HEAD><body><form id='Form1' method='post' runat='server'>");
                sbTableDetails.Append("<Table>");
                sbTableDetails.Append("<tr><TD align=center colspan=" + iTotCols.ToString() + " style=" + excelMainHeader.ToString() + ">" + HttpUtility.HtmlEncode(ReportTitle) + "</TD></tr>");
                // The timestamp is the server's local time, formatted as day, abbreviated month
                // name and year with a 24-hour clock.
                sbTableDetails.Append("<tr><TD colspan=" + iTotCols.ToString() + " style=" + excelTitle.ToString() + "> Generated On " + System.DateTime.Now.ToString("dd-MMM-yyyy HH:mm:ss"));
                sbTableDetails.Append("</TD></tr>");

                sbTableDetails.Append("</table>");
                sbTableDetails.Append("<table border=\"1\" cellspacing=\"0\">");
                // Three empty leading cells sit above the three toggle columns that each row's
                // first cell expands into.
                sbTableDetails.Append("<tr style=\"color:#FFF;background-color:#03668D;font-weight:bold;text-align:left;font-size: 10px;\"><td></td><td></td><td></td>");


                for (int columncount = 0; columncount <= oDS.Tables[0].Columns.Count - 1; columncount++)
                {
                    sbTableDetails.Append("<td style=\"color:#FFF;background-color:#03668D;font-weight:bold;text-align:left;font-family:Verdana, Arial, Helvetica, sans-serif;font-size:10pt;\"> " + HttpUtility.HtmlEncode(oDS.Tables[0].Columns[columncount].ColumnName.ToString()) + " </td>");
                }
                sbTableDetails.Append("</tr>");


                int setprevValue;
                int jcount = 0;
                // brandStartRow and skuStartRow are the running start indices for the next brand
                // and SKU ranges. brandEndRow and skuEndRow hold the row just above the current
                // brand or SKU row.
                int brandEndRow = 0, skuStartRow = 0;
                int brandStartRow = 0, skuEndRow = 0;

                for (int rowcount = 0; rowcount <= oDS.Tables[0].Rows.Count - 1; rowcount++)
                {
                    // Only rows with a non-empty first column are shown; all other rows start
                    // hidden as Row-<index>.
                    if (oDS.Tables[0].Rows[rowcount][0].ToString() != "")
                        sbTableDetails.Append("<tr align=left style=\"background-color:#78A1AB;font-size:10pt;font-color:white;font-face:bold\">");
                    else
                        sbTableDetails.Append("<tr id='Row-" + rowcount.ToString() + "' style='display:none' align=right>");

                    for (int columncount = 0; columncount <= oDS.Tables[0].Columns.Count - 1; columncount++)
                    {
                        if (oDS.Tables[0].Rows[rowcount][0].ToString() != "")
                        {
                            if (columncount == 0)
                            {
                                // The top range starts at 0 for the first top row, otherwise at
                                // jcount + 3, two past the previous top row, and it ends at the
                                // row just above. Example: top rows at 6 and 10 give "0-5", then
                                // "8-9".
                                if (jcount == 0)
                                { setprevValue = jcount; }
                                else { setprevValue = jcount + 3; }

                                jcount = rowcount - 1;
                                brandEndRow = jcount;

                                string strdisval = "\"" + setprevValue.ToString() + "-" + jcount.ToString() + "\"";

                                string z = oDS.Tables[0].Rows[rowcount][0].ToString();
                                string zz = oDS.Tables[0].Rows[rowcount][1].ToString();

                                // A top cell is written as the toggle image, two blank cells for
                                // the lower toggle columns, then the value.
                                sbTableDetails.Append("<td><img ID='imgTab' onclick='javascript:Toggle(this, " + strdisval + ",3);'  src='plus.gif' /></td><td></td><td></td><td align=right>" + (oDS.Tables[0].Rows[rowcount][columncount].ToString() == "" ? "&nbsp;" : HttpUtility.HtmlEncode(oDS.Tables[0].Rows[rowcount][columncount].ToString())) + "</td>");
                            }
                            else if (columncount == 1)
                            {
                                // Each top row raises brandStartRow by one and skuStartRow by two,
                                // moving the next brand and SKU ranges past it. Example: a brand
                                // row at 5 leaves brandStartRow at 6, and a top row at 6 then
                                // makes it 7.
                                brandStartRow++;
                                // On every row the second and third columns carry the ids Td-<row>
                                // and Tdd-<row>, so the script can address those cells by row
                                // index.
                                sbTableDetails.Append("<td id='Td-" + rowcount.ToString() + "' align=right  style=\"font-size:8pt;\">" + (oDS.Tables[0].Rows[rowcount][columncount].ToString() == "" ? "&nbsp;" : HttpUtility.HtmlEncode(oDS.Tables[0].Rows[rowcount][columncount].ToString())) + "</td>");
                            }
                            else if (columncount == 2)
                            {
                                skuStartRow = skuStartRow + 2;
                                sbTableDetails.Append("<td id='Tdd-" + rowcount.ToString() + "' align=right  style=\"font-size:8pt;\">" + (oDS.Tables[0].Rows[rowcount][columncount].ToString() == "" ? "&nbsp;" : HttpUtility.HtmlEncode(oDS.Tables[0].Rows[rowcount][columncount].ToString())) + "</td>");
                            }
                            else
                            {
                                // In the first three columns an empty value shows as a
                                // non-breaking space; from the fourth column on, an empty value
                                // renders as 0.
                                sbTableDetails.Append("<td align=right >" + HttpUtility.HtmlEncode(oDS.Tables[0].Rows[rowcount][columncount].ToString() == "" ? 0 : oDS.Tables[0].Rows[rowcount][columncount]) + "</td>");

                            }
                        }
                        else
                        {
                            if (columncount == 0)
                            {
                                // For hidden rows the second and third columns set the level. A
                                // brand row puts its toggle in the second column, a SKU row puts
                                // it in the third, and a leaf row gets only blank cells.
                                if (oDS.Tables[0].Rows[rowcount][1].ToString() != "")
                                {
                                    // A brand range runs from brandStartRow to the row just above,
                                    // and the next brand range then starts one past this row.
                                    // Example: with brandStartRow at 0, a brand row at 5 yields
                                    // "0-4" and sets brandStartRow to 6.
                                    brandEndRow = rowcount - 1;

                                    string strdisval1 = "\"" + brandStartRow.ToString() + "-" + brandEndRow.ToString() + "\"";

                                    brandStartRow = brandEndRow + 2;

                                    sbTableDetails.Append("<td>&nbsp;&nbsp;</td><td><img ID='imgTab' onclick='javascript:Toggle1(this, " + strdisval1 + ",3);'  src='plus.gif' /></td><td></td><td align=right  style=\"font-size:8pt;\">" + (oDS.Tables[0].Rows[rowcount][columncount].ToString() == "" ? "&nbsp;" : HttpUtility.HtmlEncode(oDS.Tables[0].Rows[rowcount][columncount].ToString())) + "</td>");
                                }
                                else if (oDS.Tables[0].Rows[rowcount][2].ToString() != "")
                                {
                                    // If a brand row has pushed brandStartRow past skuStartRow,
                                    // the SKU start moves up by one. Example: SKU rows at 2 and 4,
                                    // with leaves between them, yield "0-1", then "3-3", and leave
                                    // skuStartRow at 5. A brand row at 5 then sets brandStartRow
                                    // to 6, so a SKU row at 8 starts at 6 and yields "6-7".
                                    if (brandStartRow > skuStartRow)
                                        skuStartRow++;

                                    skuEndRow = rowcount - 1;

                                    string strdisval1 = "\"" + skuStartRow.ToString() + "-" + skuEndRow.ToString() + "\"";

                                    skuStartRow = skuEndRow + 2;

                                    // A SKU cell is written as two blank cells, the toggle image
                                    // in the third column, then the value.
                                    sbTableDetails.Append("<td>&nbsp;&nbsp;</td><td>&nbsp;&nbsp;</td><td><img ID='imgTab' onclick='javascript:ToggleSKU(this, " + strdisval1 + ",3);'  src='plus.gif' /></td><td align=right  style=\"font-size:8pt;\">" + (oDS.Tables[0].Rows[rowcount][columncount].ToString() == "" ? "&nbsp;" : HttpUtility.HtmlEncode(oDS.Tables[0].Rows[rowcount][columncount].ToString())) + "</td>");
                                }
                                else
                                    sbTableDetails.Append("<td>&nbsp;&nbsp;</td><td>&nbsp;&nbsp;</td><td>&nbsp;&nbsp;</td><td align=right  style=\"font-size:8pt;\">" + (oDS.Tables[0].Rows[rowcount][columncount].ToString() == "" ? "&nbsp;" : HttpUtility.HtmlEncode(oDS.Tables[0].Rows[rowcount][columncount].ToString())) + "</td>");


                            }
                            else if (columncount == 1)
                            {
                                if (oDS.Tables[0].Rows[rowcount][2].ToString() != "")
                                {
                                }
                                sbTableDetails.Append("<td id='Td-" + rowcount.ToString() + "' align=right  style=\"font-size:8pt;\">" + (oDS.Tables[0].Rows[rowcount][columncount].ToString() == "" ? "&nbsp;" : HttpUtility.HtmlEncode(oDS.Tables[0].Rows[rowcount][columncount].ToString())) + "</td>");
                            }
                            else if (columncount == 2)
                                sbTableDetails.Append("<td id='Tdd-" + rowcount.ToString() + "' align=right  style=\"font-size:8pt;\">" + (oDS.Tables[0].Rows[rowcount][columncount].ToString() == "" ? "&nbsp;" : HttpUtility.HtmlEncode(oDS.Tables[0].Rows[rowcount][columncount].ToString())) + "</td>");
                            else
                                sbTableDetails.Append("<td align=right  style=\"font-size:8pt;\">" + HttpUtility.HtmlEncode(oDS.Tables[0].Rows[rowcount][columncount].ToString() == "" ? 0 : oDS.Tables[0].Rows[rowcount][columncount]) + "</td>");

                        }
                    }
                    sbTableDetails.Append("</tr>");
                }
                sbTableDetails.Append("</table></form></body>");


            }
            catch (System.Data.Odbc.OdbcException ex)
            {
                WriteToLog("Export_Master_Excel Function", ex.ToString());
            }
            return sbTableDetails.ToString();

        }


        //dashboard MTDYTD excel
        public string DashBoard_MTDYTDGrowth(string ReportTitle, DataSet oDS)
        {
            // Renders every table of the DataSet one after another, each with its own title block
            // and header row, using two toggle levels. A non-empty first column marks a visible
            // top row (Toggle). Among hidden rows, a non-empty second column marks a brand row
            // (ToggleBrand).
            fetchExcelCss();
            this.compname = "";

            WriteToLog("Export_Master_Excel ", "Start");
            System.Text.StringBuilder sbTableDetails = null;
            System.Text.StringBuilder sbTableTotal = null;
            // k is the offset of the current table's first row in a numbering that runs across all
            // tables, which keeps row ids and toggle ranges unique in the whole document.
            // prevCount and jcount track the row just above the last top row and the last brand
            // row in that numbering.
            int k = 0, jcount = 0;
            int setvalue, prevCount = 0;

            try
            {

                int iTotCols = oDS.Tables[0].Columns.Count;
                StringWriter stringWriter = new System.IO.StringWriter();
                HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter);
                sbTableDetails = new System.Text.StringBuilder();
                sbTableTotal = new System.Text.StringBuilder();
                sbTableDetails.Append("<HTML><HEAD><title>MTD YTD GROWTH</title><SCRIPT language='javascript' src='js/ExpandCollapseMTD.js'></script></HEAD><body><form id='Form1' method='post' runat='server'>");

                // Each DataSet table gets its own title block and bordered table, and two line
                // breaks separate each table from the next.
                for (int tableCheck = 0; tableCheck < oDS.Tables.Count; tableCheck++)
                {
                    sbTableDetails.Append("<Table>");
                    // Each table's title spans the column count of the first table.
                    sbTableDetails.Append("<tr><TD align=center colspan=" + iTotCols.ToString() + " style=" + excelMainHeader.ToString() + ">" + HttpUtility.HtmlEncode(ReportTitle) + "</TD></tr>");
                    sbTableDetails.Append("<tr><TD colspan=" + iTotCols.ToString() + " style=" + excelTitle.ToString() + "> Generated On " + System.DateTime.Now.ToString("dd-MMM-yyyy HH:mm:ss"));
                    sbTableDetails.Append("</TD></tr>");
                    sbTableDetails.Append("</table>");
                    sbTableDetails.Append("<table border=\"1\" cellspacing=\"0\">");
                    // The two empty cells sit above the two toggle columns.
                    sbTableDetails.Append("<tr style=" + excelHeader.ToString() + "><td></td><td></td>");
                    for (int columncount = 0; columncount <= oDS.Tables[tableCheck].Columns.Count - 1; columncount++)
                    {
                        sbTableDetails.Append("<td> " + HttpUtility.HtmlEncode(oDS.Tables[tableCheck].Columns[columncount].ColumnName.ToString()) + " </td>");

                    }
                    sbTableDetails.Append("</tr>");



                    // rowcount is the global index used for ids and ranges; rowcount - k is the
                    // index inside the current table.
                    for (int rowcount = k; rowcount <= oDS.Tables[tableCheck].Rows.Count + k - 1; rowcount++)
                    {
                        if (oDS.Tables[tableCheck].Rows[rowcount - k][0].ToString() != "")
                            sbTableDetails.Append("<tr align=left style=" + excelTotal.ToString() + ">");
                        else
                            sbTableDetails.Append("<tr id='Row-" + rowcount.ToString() + "' style='display:none' align=right>");

                        for (int columncount = 0; columncount <= oDS.Tables[tableCheck].Columns.Count - 1; columncount++)
                        {
                            if (oDS.Tables[tableCheck].Rows[rowcount - k][0].ToString() != "")
                            {
                                if (columncount == 0)
                                {
                                    // The top range starts at 0 the first time, otherwise at
                                    // prevCount + 2, and it ends at the row above. jcount is then
                                    // synced so the next brand range starts after this top row.
                                    // Example: brand rows at 2 and 4 and a top row at 5 in the
                                    // first table give "0-1", "3-3", then "0-4".
                                    if (prevCount == 0)
                                    { setvalue = prevCount; }
                                    else { setvalue = prevCount + 2; }

                                    prevCount = rowcount - 1;

                                    jcount = prevCount;
                                    string strdisval = "\"" + setvalue.ToString() + "-" + prevCount.ToString() + "\"";
                                    // A top cell is written as the toggle image, a blank cell for
                                    // the brand toggle column, then the value.
                                    sbTableDetails.Append("<td><img ID='imgTab' onclick='javascript:Toggle(this, " + strdisval + ",3);'  src='plus.gif' /></td><td></td><td align=right>" + (oDS.Tables[tableCheck].Rows[rowcount - k][columncount].ToString() == "" ? "&nbsp;" : HttpUtility.HtmlEncode(oDS.Tables[tableCheck].Rows[rowcount - k][columncount].ToString())) + "</td>");

                                }
                                else if (columncount == 1)
                                {

                                    sbTableDetails.Append("<td id='Td-" + rowcount.ToString() + "' align=right  style=\"font-size:8pt;\">" + (oDS.Tables[tableCheck].Rows[rowcount - k][columncount].ToString() == "" ? "&nbsp;" : HttpUtility.HtmlEncode(oDS.Tables[tableCheck].Rows[rowcount - k][columncount].ToString())) + "</td>");

                                }
                                else
                                {
                                    sbTableDetails.Append("<td align=right >" + HttpUtility.HtmlEncode(oDS.Tables[tableCheck].Rows[rowcount - k][columncount].ToString() == "" ? 0 : oDS.Tables[tableCheck].Rows[rowcount - k][columncount]) + "</td>");

                                }
                            }
                            else
                            {
                                if (columncount == 0)
                                {
                                    if (oDS.Tables[tableCheck].Rows[rowcount - k][1].ToString() != "")
                                    {
                                        // The brand range starts at 0 for the first brand row,
                                        // otherwise at jcount + 2, and it runs through the row
                                        // above this one.
                                        if (jcount == 0)
                                        { setvalue = jcount; }
                                        else { setvalue = jcount + 2; }

                                        jcount = rowcount - 1;
                                        string strdisval = "\"" + setvalue.ToString() + "-" + jcount.ToString() + "\"";
                                        // A brand row puts its toggle in the second column; other
                                        // hidden rows fill both toggle columns with blanks.
                                        sbTableDetails.Append("<td>&nbsp;&nbsp;</td><td><img ID='imgTab' onclick='javascript:ToggleBrand(this, " + strdisval + ",3);'  src='plus.gif' /></td><td align=right  style=\"font-size:8pt;\">" + (oDS.Tables[tableCheck].Rows[rowcount - k][columncount].ToString() == "" ? "&nbsp;" : HttpUtility.HtmlEncode(oDS.Tables[tableCheck].Rows[rowcount - k][columncount].ToString())) + "</td>");
                                    }
                                    else
                                        sbTableDetails.Append("<td>&nbsp;&nbsp;</td><td>&nbsp;&nbsp;</td><td align=right  style=\"font-size:8pt;\">" + (oDS.Tables[tableCheck].Rows[rowcount - k][columncount].ToString() == "" ? "&nbsp;" : HttpUtility.HtmlEncode(oDS.Tables[tableCheck].Rows[rowcount - k][columncount].ToString())) + "</td>");
                                }
                                else if (columncount == 1)
                                    sbTableDetails.Append("<td id='Td-" + rowcount.ToString() + "' align=right  style=\"font-size:8pt;\">" + (oDS.Tables[tableCheck].Rows[rowcount - k][columncount].ToString() == "" ? "&nbsp;" : HttpUtility.HtmlEncode(oDS.Tables[tableCheck].Rows[rowcount - k][columncount].ToString())) + "</td>");
                                else
                                    sbTableDetails.Append("<td align=right  style=\"font-size:8pt;\">" + HttpUtility.HtmlEncode(oDS.Tables[tableCheck].Rows[rowcount - k][columncount].ToString() == "" ? 0 : oDS.Tables[tableCheck].Rows[rowcount - k][columncount]) + "</td>");

                            }
                        }
                        sbTableDetails.Append("</tr>");
                    }

                    sbTableDetails.Append("</table><br><br>");
                    // Moving k forward by the row count plus two leaves two unused ids between
                    // tables. Adding two to prevCount and jcount keeps their +2 formulas in step.
                    // With the six-row table above, k becomes 8, jcount becomes 6, and a brand row
                    // at global index 9 yields "8-8".
                    k = k + oDS.Tables[tableCheck].Rows.Count + 2;
                    prevCount = prevCount + 2;
                    jcount = jcount + 2;
                }
                sbTableDetails.Append("</form></body>");
            }
            catch (System.Data.Odbc.OdbcException ex)
            {
                WriteToLog("Export_Master_Excel Function", ex.ToString());

            }
            return sbTableDetails.ToString();

        }

        /// <summary>
        /// Single-level variant with styles taken from the excel* fields. Rows whose first column
        /// contains TOTAL are visible summary rows whose Toggle ranges follow the same rule as the
        /// first method. Rows containing BTOTAL get a blank cell instead of a toggle image.
        /// </summary>
        public string DashBoard_Excel_Generic(string ReportTitle, DataSet oDS)
        {
            fetchExcelCss();
            this.compname = "";

            WriteToLog("Export_Master_Excel ", "Start");
            System.Text.StringBuilder sbTableDetails = null;
            System.Text.StringBuilder sbTableTotal = null;

            try
            {

                int iTotCols = oDS.Tables[0].Columns.Count;
                StringWriter stringWriter = new System.IO.StringWriter();
                HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter);
                sbTableDetails = new System.Text.StringBuilder();
                sbTableTotal = new System.Text.StringBuilder();
                sbTableDetails.Append("<HTML><HEAD><title>Current Sales Status</title><SCRIPT language='javascript' src='js/ExpandAndCollapse.js'></script></HEAD><body><form id='Form1' method='post' runat='server'>");
                sbTableDetails.Append("<Table>");
                sbTableDetails.Append("<tr><TD colspan=" + iTotCols.ToString() + " style=" + excelMainHeader.ToString() + ">" + HttpUtility.HtmlEncode(ReportTitle) + "</TD></tr>");
                sbTableDetails.Append("<tr><TD colspan=" + iTotCols.ToString() + " style=" + excelTitle.ToString() + "> Generated On " + System.DateTime.Now.ToString("dd-MMM-yyyy HH:mm:ss"));

                sbTableDetails.Append("</TD></tr>");
                sbTableDetails.Append("</table>");
                sbTableDetails.Append("<table border=\"1\" cellspacing=\"0\" cellpadding=\"3\" style=" + excelTable.ToString() + ">");
                sbTableDetails.Append("<tr style=" + excelHeader.ToString() + "><td></td>");


                for (int columncount = 0; columncount <= oDS.Tables[0].Columns.Count - 1; columncount++)
                {
                    sbTableDetails.Append("<td> " + HttpUtility.HtmlEncode(oDS.Tables[0].Columns[columncount].ColumnName.ToString()) + " </td>");

                }
                sbTableDetails.Append("</tr>");


                int setprevValue;
                int jcount = 0;

                for (int rowcount = 0; rowcount <= oDS.Tables[0].Rows.Count - 1; rowcount++)
                {
                    if (oDS.Tables[0].Rows[rowcount][0].ToString().Contains("TOTAL"))
                        sbTableDetails.Append("<tr align=left style=" + excelTotal.ToString() + ">");
                    else
                        sbTableDetails.Append("<tr id='Row-" + rowcount.ToString() + "' style='display:none' align=right>");

                    for (int columncount = 0; columncount <= oDS.Tables[0].Columns.Count - 1; columncount++)
                    {
                        if (oDS.Tables[0].Rows[rowcount][0].ToString().Contains("TOTAL"))
                        {
                            if (columncount == 0)
                            {
                                // This range rule matches the first method: 0 for the first
                                // summary row, otherwise two past the row above the previous
                                // summary row.
                                if (jcount == 0)
                                { setprevValue = jcount; }
                                else { setprevValue = jcount + 2; }

                                jcount = rowcount - 1;
                                string strdisval = "\"" + setprevValue.ToString() + "-" + jcount.ToString() + "\"";
                                if (oDS.Tables[0].Rows[rowcount][0].ToString().Contains("BTOTAL"))
                                {
                                    // An empty value becomes "0". Because this row's first value
                                    // contains BTOTAL, its first character is dropped for display,
                                    // so "BTOTAL ALL" shows as "TOTAL ALL".
                                    string val = oDS.Tables[0].Rows[rowcount][columncount].ToString() == "" ? "0" : oDS.Tables[0].Rows[rowcount][columncount].ToString();
                                    if (val.Contains("BTOTAL"))
                                        sbTableDetails.Append("<td>&nbsp;&nbsp;</td><td align=left>" + HttpUtility.HtmlEncode(val.Substring(1)) + "</td>");
                                    else
                                        sbTableDetails.Append("<td>&nbsp;&nbsp;</td><td align=left>" + HttpUtility.HtmlEncode(val) + "</td>");
                                }
                                else
                                {
                                    sbTableDetails.Append("<td><img ID='imgTab' onclick='javascript:Toggle(this, " + strdisval + ",3);'  src='plus.gif' /></td><td align=left>" + HttpUtility.HtmlEncode(oDS.Tables[0].Rows[rowcount][columncount].ToString() == "" ? 0 : oDS.Tables[0].Rows[rowcount][columncount]) + "</td>");
                                }

                            }
                            else
                                sbTableDetails.Append("<td align=right >" + HttpUtility.HtmlEncode(oDS.Tables[0].Rows[rowcount][columncount].ToString() == "" ? 0 : oDS.Tables[0].Rows[rowcount][columncount]) + "</td>");

                        }
                        else
                        {
                            // Detail rows here left-align their first value, while the other
                            // columns stay right-aligned.
                            if (columncount == 0)
                                sbTableDetails.Append("<td>&nbsp;&nbsp;</td><td align=left >" + HttpUtility.HtmlEncode(oDS.Tables[0].Rows[rowcount][columncount].ToString() == "" ? 0 : oDS.Tables[0].Rows[rowcount][columncount]) + "</td>");
                            else
                                sbTableDetails.Append("<td align=right >" + HttpUtility.HtmlEncode(oDS.Tables[0].Rows[rowcount][columncount].ToString() == "" ? 0 : oDS.Tables[0].Rows[rowcount][columncount]) + "</td>");
                        }
                    }
                    sbTableDetails.Append("</tr>");
                }
                sbTableDetails.Append("</table></form></body></html>");


            }
            catch (System.Data.Odbc.OdbcException ex)
            {
                WriteToLog("Export_Master_Excel Function", ex.ToString());

            }
            return sbTableDetails.ToString();

        }
    }
}
