using System;
using System.Data;
using System.Data.Odbc;
using System.Drawing;
using System.Drawing.Imaging;
using System.Configuration;
using System.Web.UI.WebControls;
using System.Drawing.Text;
using System.Web;
using Ionic.Zip;
using System.Globalization;
using System.Collections.Generic;

namespace CallaTo {
#region Dashboard Class

/// <summary>
/// Renders a stored report as a GIF chart. strDataValue is the input for every draw method. Row 0
/// holds the label-column name and the comma list of category labels. Each later row holds a series
/// name and its comma list of values.
/// </summary>
public class DashBoard {
    private string UserID;
    private string ReportId;
    private string strConn;
    private string GraphFor;
    private string EmailGraphPath;
    private string DashBoardPath;
    public string[,] strDataValue;
    private string graphType = "";
    private string reportTitle = "";
    public string FavouriteID;
    private OdbcConnection conn;
    private OdbcDataAdapter dataAdapter;
    private OdbcCommand cmd;
    public DashBoard(string aGraphFor) {
        // The settings table must hold a DASHBOARDPATH row, since ExecuteScalar returns null
        // otherwise. File names are appended to the path directly, so the stored value needs its
        // trailing separator.
        strConn = ConfigurationSettings.AppSettings["ConnectionString"];

        conn = new OdbcConnection(strConn);
        cmd = new OdbcCommand("select name from settings where id='DASHBOARDPATH'", conn);
        conn.Open();
        DashBoardPath = cmd.ExecuteScalar().ToString();
        conn.Close();
        cmd.Dispose();

        GraphFor = aGraphFor;
    }

    /// <summary>
    /// With an empty aUserID every stored chart is redrawn. Otherwise only chart aReportId of
    /// aUserID is drawn, limited to the serial numbers listed in aSelectName.
    /// </summary>
    public void GenerateCharts(string aUserID, string aReportId, string aSelectName) {
        if(aUserID == "") {
            DataSet dsDashBoardAll = new DataSet();
            conn.Open();
            dataAdapter = new OdbcDataAdapter("select userid,reportid from dashboard group by userid,reportid", strConn);
            dataAdapter.Fill(dsDashBoardAll, "GROUPBYUSRIDRPTID");
            dataAdapter = new OdbcDataAdapter("SELECT * FROM dashboard ORDER BY USERID,REPORTID,SERIALNO", strConn);
            dataAdapter.Fill(dsDashBoardAll, "DASHBOARDAll");

            conn.Close();
            dataAdapter.Dispose();
            DataTable dt = dsDashBoardAll.Tables["DASHBOARDAll"];
            DataTable dt1 = dsDashBoardAll.Tables["GROUPBYUSRIDRPTID"];

            foreach(DataRow dr in dt1.Rows) {
                UserID = dr[0].ToString();
                ReportId = dr[1].ToString();

                DataRow[] rows = dt.Select("USERID = '" + UserID + "' AND REPORTID = '" + ReportId + "'", "SERIALNO ASC");
                // Column 1 is the favourite id that names the output file.
                FavouriteID = rows[0][1].ToString();
                strDataValue = new string[rows.Length, 2];
                for(int i = 0; i <= rows.GetUpperBound(0); i++) {
                    // graphType and reportTitle are filled only while empty. They are reset at the
                    // end of each group; otherwise every later chart would reuse the first chart's
                    // type and title.
                    if(int.Parse(rows[i][3].ToString()) == 0 && graphType == "")
                        graphType = rows[i][6].ToString();
                    if(int.Parse(rows[i][3].ToString()) == 1 && reportTitle == "")
                        reportTitle = rows[i][6].ToString();
                    strDataValue[i, 0] = rows[i][4].ToString();
                    strDataValue[i, 1] = rows[i][5].ToString();
                }

                if(graphType == "Line")
                    DrawLineChart(reportTitle);
                if(graphType == "Bar")
                    DrawBarChart(reportTitle);
                if(graphType == "Pie")
                    DrawPieChart(reportTitle);

                graphType = "";
                reportTitle = "";
            }
        } else {
            UserID = aUserID;
            ReportId = aReportId;
            DataSet dsDashBoardAll = new DataSet();
            conn.Open();

            cmd = new OdbcCommand("SELECT * FROM DASHBOARD WHERE USERID = ? AND REPORTID = ? AND SERIALNO IN (0,1) ORDER BY USERID,REPORTID,SERIALNO", conn);
            cmd.Parameters.AddWithValue("@UserID", aUserID);
            cmd.Parameters.AddWithValue("@ReportId", aReportId);
            OdbcDataReader dr = cmd.ExecuteReader();
            while(dr.Read()) {
                if(dr["SerialNo"].ToString() == "0")
                    graphType = dr[6].ToString();
                if(dr["SerialNo"].ToString() == "1")
                    reportTitle = dr[6].ToString();
            }
            cmd.Dispose();
            dr.Dispose();
            conn.Close();

            string[] serialNos = aSelectName.Split(',');
            string serialPlaceholders = "";
            for(int s = 0; s < serialNos.Length; s++)
                serialPlaceholders = serialPlaceholders + ",?";
            // Serial 0 is always requested so that the header row sorts first and lands at index
            // 0, where the draw methods expect the category labels.
            dataAdapter = new OdbcDataAdapter("SELECT * FROM DASHBOARD WHERE USERID = ? AND REPORTID = ? AND SERIALNO IN (0" + serialPlaceholders + ") ORDER BY USERID,REPORTID,SERIALNO", strConn);
            dataAdapter.SelectCommand.Parameters.AddWithValue("@UserID", aUserID);
            dataAdapter.SelectCommand.Parameters.AddWithValue("@ReportId", aReportId);
            for(int s = 0; s < serialNos.Length; s++)
                dataAdapter.SelectCommand.Parameters.AddWithValue("@SerialNo" + s, int.Parse(serialNos[s].Trim(), CultureInfo.InvariantCulture));
            dataAdapter.Fill(dsDashBoardAll, "DASHBOARDAll");
            conn.Close();
            dataAdapter.Dispose();
            DataTable dt = dsDashBoardAll.Tables["DASHBOARDAll"];

            int j = 0;
            strDataValue = new string[dt.Rows.Count, 2];
            foreach(DataRow myRow in dt.Rows) {
                strDataValue[j, 0] = myRow[4].ToString();
                strDataValue[j, 1] = myRow[5].ToString();
                j++;
            }

            // This branch never sets FavouriteID, so the file name uses whatever the caller put in
            // the public field.
            if(graphType == "Line")
                DrawLineChart(reportTitle);
            if(graphType == "Bar")
                DrawBarChart(reportTitle);
            if(graphType == "Pie")
                DrawPieChart(reportTitle);
        }
    }

    /// <summary>
    /// Draws one group per series, with a 45 px bar per category on a 55 px pitch, scaled so the
    /// largest value is 375 px tall.
    /// </summary>
    private void DrawBarChart(string strTitle) {
        string key = "";
        string val = "";
        int strTitleX = 0;
        string[] arrVal = strDataValue[0, 1].Split(',');
        Decimal maximum = 0;
        // Length counts both columns, so Length / 2 is the row count, header included. A header
        // plus 2 series of 4 values gives 55 * 6 / 2 * 4 = 660 px, which leaves room for the 10 px
        // gaps between groups.
        int imgWidth = (55 * strDataValue.Length / 2 * arrVal.Length);
        int imgHeight = 470;
        Bitmap myBitmap = new Bitmap(imgWidth, imgHeight);
        Graphics g = Graphics.FromImage(myBitmap);
        g.FillRectangle(new SolidBrush(Color.White), 0, 0, imgWidth, imgHeight);
        for(int i = 1; i < strDataValue.Length / 2; i++) {
            string[] arrMine = strDataValue[i, 1].Split(',');
            for(int j = 0; j < arrMine.Length; j++) {
                Decimal num = 0;
                if(arrMine[j] != "")
                    num = Convert.ToDecimal(string.IsNullOrEmpty(arrMine[j]) ? "0" : arrMine[j]);
                if(num > maximum)
                    maximum = num;
            }
        }
        int y = 10;
        SolidBrush sb = new SolidBrush(Color.FromArgb(238, 173, 14));
        Font f1 = new Font("Verdana", 8);
        Font f2 = new Font("Verdana", 7);
        Font f3 = new Font("Verdana", 10, FontStyle.Bold);
        for(int k = 1; k < strDataValue.Length / 2; k++) {
            string[] arrMine = strDataValue[k, 1].Split(',');
            for(int j = 0; j < arrMine.Length; j++) {
                Decimal num = 0;
                if(arrMine[j] != "")
                    num = Convert.ToDecimal(string.IsNullOrEmpty(arrMine[j]) ? "0" : arrMine[j]);
                if(num > maximum)
                    maximum = num;
            }
        }
        for(int i = 1; i < strDataValue.Length / 2; i++) {
            string[] arryMy = strDataValue[i, 1].Split(',');
            for(int j = 0; j < arryMy.Length; j++) {
                key = strDataValue[i, 0];
                // arrVal comes from the header row, so a series with more values than category
                // labels throws IndexOutOfRangeException.
                val = arrVal[j];
                Decimal amt = Convert.ToDecimal(string.IsNullOrEmpty(arryMy[j]) ? "0" : arryMy[j]);
                Decimal maxAmt = maximum;
                Decimal maxHeight = 375;
                Decimal per = maxAmt == 0 ? 0 : amt / maxAmt;
                // A value of 50 against a maximum of 200 gives 0.25 * 375 = 93.75, drawn 94 px
                // tall above the baseline at y = 400. A zero maximum draws every bar flat.
                int height = Convert.ToInt32(per * maxHeight);
                g.FillRectangle(sb, y, 400 - height, 45, height);
                g.DrawString(val, f1, sb, Convert.ToSingle(y), 400);
                g.DrawString(arryMy[j], f2, sb, Convert.ToSingle(y), 400 - height - 15);
                y += 55;
            }
            y += 10;
            // The series name is centred between the end of the previous group and the end of this
            // one.
            g.DrawString(key, f3, sb, Convert.ToSingle((y + strTitleX) / 2), 420);
            strTitleX = y;
        }
        // Centring assumes about 6 px per title character.
        g.DrawString(strTitle, f3, sb, Convert.ToSingle((imgWidth / 2) - (strTitle.Length * 6)), 435);
        // GraphFor picks the target. The thumbnail and single-graph names differ only by _Temp,
        // and EmailGraph writes to EmailGraphPath. Any other value draws without saving.
        if(GraphFor == "DashBoardThumbNail")
            myBitmap.Save(DashBoardPath + UserID + "_" + FavouriteID + ".gif", ImageFormat.Gif);
        else if(GraphFor == "ShowSingleGraph")
            myBitmap.Save(DashBoardPath + UserID + "_" + FavouriteID + "_Temp.gif", ImageFormat.Gif);
        else if(GraphFor == "EmailGraph")
            myBitmap.Save(EmailGraphPath, ImageFormat.Gif);
        g.Dispose();
        myBitmap.Dispose();
    }

    /// <summary>
    /// Plots each series as a polyline, with point j at x = 61 + 51 * (j + 1), and places a legend
    /// to the right. Values scale to 375 px above the baseline at y = 400.
    /// </summary>
    private void DrawLineChart(string reportTitle) {
        string[] arrDate = strDataValue[0, 1].Split(',');
        Decimal maximum = 0;
        int imgHeight = 480;
        Pen myPen = new Pen(System.Drawing.Color.Red);
        Pen sPen = new Pen(System.Drawing.Color.Black, 3);
        Point prv, nxt;
        int prvx = 0, prvy = 0;
        int maxlen = 0;
        for(int i = 1; i < strDataValue.Length / 2; i++) {
            string[] arryMy = strDataValue[i, 1].Split(',');
            for(int j = 0; j < arryMy.Length; j++) {
                Decimal num = 0;
                if(arryMy[j] != "")
                    num = Convert.ToDecimal(string.IsNullOrEmpty(arryMy[j]) ? "0.0" : arryMy[j]);
                if(num > maximum)
                    maximum = num;
                string key = strDataValue[i, 0];
                if(key.Length > maxlen)
                    maxlen = key.Length;
            }
        }
        int x = 61;
        string key1 = "";
        int imgWidth1 = 0;
        int imgHeight1 = 10;
        // With 5 categories and a longest series name of 10 characters, the legend starts at 61 +
        // 250 + 50 + 10 = 371 and the bitmap is 371 + 30 + 100 = 501 px wide.
        imgWidth1 = x + 50 * arrDate.Length + 50 + maxlen;
        Bitmap myBitmap = new Bitmap(imgWidth1 + (maxlen * 3) + 100, imgHeight);
        Graphics g = Graphics.FromImage(myBitmap);
        g.FillRectangle(new SolidBrush(Color.White), 0, 0, imgWidth1 + (maxlen * 3) + 100, imgHeight);
        SolidBrush sb = new SolidBrush(Color.FromArgb(70, 70, 20));
        Font f1 = new Font("Verdana", 8);
        Font f2 = new Font("Verdana", 8);
        Font f3 = new Font("Verdana", 8, FontStyle.Bold);
        Random rnd = new Random(DateTime.Now.Millisecond);
        for(int i = 1; i < strDataValue.Length / 2; i++) {
            string[] arryMy = strDataValue[i, 1].Split(',');
            // The generator is seeded from the clock, so series colours change on every render.
            myPen = new Pen(Color.FromArgb(rnd.Next(0, 255), rnd.Next(0, 255), rnd.Next(0, 255)), 3);
            for(int j = 0; j < arryMy.Length; j++) {
                Decimal num = Convert.ToDecimal(string.IsNullOrEmpty(arryMy[j]) ? "0.0" : arryMy[j]);
                Decimal max = maximum;
                Decimal maxHeight = 375;
                Decimal retNum = max == 0 ? 0 : num / max;
                key1 = strDataValue[i, 0];
                int height = Convert.ToInt32(retNum * maxHeight);
                // From the second point on, short black ticks mark the previous point and its foot
                // on the baseline before the segment to this point is drawn.
                if(j != 0) {
                    nxt = new Point(prvx, 400 - prvy);
                    prv = new Point(prvx + 2, 400 - prvy);
                    g.DrawLine(sPen, nxt, prv);
                    nxt = new Point(prvx, 400);
                    prv = new Point(prvx + 2, 400);
                    g.DrawLine(sPen, nxt, prv);
                    nxt = new Point(prvx, 400 - prvy);
                    prv = new Point(x + 1 + 50, 400 - height);
                    g.DrawLine(myPen, nxt, prv);
                    g.DrawString(arrDate[j], f1, sb, x + 34, 403);
                    g.DrawString(arryMy[j], f2, sb, x + 34, 400 - height - 15);
                }
                if(j == 0) {
                    g.DrawString(arrDate[j], f1, sb, x + 34, 403);
                    g.DrawString(arryMy[j], f2, sb, x + 34, 400 - height - 15);
                }
                prvy = height;
                x += 51;
                prvx = x;
            }
            nxt = new Point(imgWidth1, imgHeight1 + 10);
            prv = new Point(imgWidth1 + 5, imgHeight1 + 10);
            g.DrawLine(myPen, nxt, prv);
            g.DrawString(key1, f1, sb, imgWidth1 + 10, imgHeight1);
            imgHeight1 += 10;
            // Each series restarts at the left edge. After the loop, prvx is the right end of the
            // last series, which bounds the axis and grid lines.
            x = 61;
        }
        myPen = new Pen(System.Drawing.Color.Black);
        nxt = new Point(60, 0);
        prv = new Point(60, 400);
        g.DrawLine(myPen, nxt, prv);
        myPen = new Pen(System.Drawing.Color.Black);
        nxt = new Point(60, 400);
        prv = new Point(prvx, 400);
        g.DrawLine(myPen, nxt, prv);
        int dotval = 0;
        // Ten grid lines are drawn, 40 px apart, from the top edge down to y = 360.
        for(int yaxis = 0; yaxis < 10; yaxis++) {
            myPen = new Pen(Color.Gray);
            nxt = new Point(60, dotval);
            prv = new Point(prvx, dotval);
            g.DrawLine(myPen, nxt, prv);
            dotval += 40;
        }
        g.DrawString(reportTitle, f3, sb, prvx / 3, 445);
        if(GraphFor == "DashBoardThumbNail")
            myBitmap.Save(DashBoardPath + UserID + "_" + FavouriteID + ".gif", ImageFormat.Gif);
        else if(GraphFor == "ShowSingleGraph")
            myBitmap.Save(DashBoardPath + UserID + "_" + FavouriteID + "_Temp.gif", ImageFormat.Gif);
        else if(GraphFor == "EmailGraph")
            myBitmap.Save(EmailGraphPath, ImageFormat.Gif);

        g.Dispose();
        myBitmap.Dispose();
    }

    /// <summary>
    /// Uses only the first series, strDataValue[1, 1]. The header row supplies the slice labels, so
    /// it needs at least as many entries as there are amounts.
    /// </summary>
    private void DrawPieChart(string strTitle) {
        int GroupCount;
        Decimal total = 0;
        Bitmap myBitmap = new Bitmap(500, 400);
        Graphics g = Graphics.FromImage(myBitmap);
        Font font = new Font("Verdana", 8);
        g.Clear(Color.White);
        string[] arryAmt = strDataValue[1, 1].Split(',');
        string[] arryDesc = strDataValue[0, 1].Split(',');
        float singleAngle = 0;
        float pieAngle1 = 0;
        Random rnd = new Random(DateTime.Now.Millisecond);
        for(GroupCount = 0; GroupCount <= arryAmt.Length - 1; GroupCount++) {
            if(arryAmt[GroupCount] != "")
                total += Convert.ToDecimal(string.IsNullOrEmpty(arryAmt[GroupCount]) ? "0.0" : arryAmt[GroupCount]);
        }
        int xLocalPos = 40;
        for(GroupCount = 0; GroupCount <= arryAmt.Length - 1; GroupCount++) {
            xLocalPos = xLocalPos + 5;
            SolidBrush myBrush = new SolidBrush(Color.FromArgb(rnd.Next(0, 255), rnd.Next(0, 255), rnd.Next(0, 255)));
            // Each slice is a share of 360 degrees: amounts 30 and 90 give 90 and 270. Slices
            // start at the 3 o'clock position and run clockwise.
            singleAngle = (float.Parse(string.IsNullOrEmpty(arryAmt[GroupCount]) ? "0.0" : arryAmt[GroupCount]) / Convert.ToSingle(total)) * 360;
            g.FillPie(myBrush, 20, 50, 200, 200, pieAngle1, singleAngle);
            g.DrawPie(Pens.Black, 20, 50, 200, 200, pieAngle1, singleAngle);
            // Zero slices get no legend entry. Entries are 15 px apart, and each skipped slice
            // still moves the next entry 5 px.
            if(Convert.ToDecimal(string.IsNullOrEmpty(arryAmt[GroupCount]) ? "0.0" : arryAmt[GroupCount]) != 0) {
                g.FillRectangle(myBrush, 300, xLocalPos, 10, 10);
                g.DrawString(arryDesc[GroupCount], font, new SolidBrush(Color.Black), 315, xLocalPos);
                xLocalPos = xLocalPos + 10;
            }
            pieAngle1 = pieAngle1 + singleAngle;
        }
        g.DrawString(strTitle, new Font("Verdana", 10), Brushes.Black, new PointF(5, 5));
        if(GraphFor == "DashBoardThumbNail")
            myBitmap.Save(DashBoardPath + UserID + "_" + FavouriteID + ".gif", ImageFormat.Gif);
        else if(GraphFor == "ShowSingleGraph")
            myBitmap.Save(DashBoardPath + UserID + "_" + FavouriteID + "_Temp.gif", ImageFormat.Gif);
        else if(GraphFor == "EmailGraph")
            myBitmap.Save(EmailGraphPath, ImageFormat.Gif);
        g.Dispose();
        myBitmap.Dispose();
    }

    /// <summary>
    /// Turns a report table into strDataValue and draws it. Columns SRNO, SL, TOTAL and RowName are
    /// not plotted, and RowName gives each row's series name. Rows named GRANDTOTAL are left out of
    /// line and bar charts.
    /// </summary>
    public void DataSetToChart(DataSet dSet, string graphType, string strTitle, string LoginUserId, string RowName, string aEmailGraphPath) {
        EmailGraphPath = aEmailGraphPath;
        UserID = LoginUserId;
        ReportId = "1";

        DataTable dt = dSet.Tables[0];
        string strCriteria = "";
        string strRowTitle = RowName;
        int rptLegend, rptHeadVariant;
        try {
            conn.Open();
            cmd = new OdbcCommand("SELECT CONTROLNAME FROM REPORTCONTROLMASTER WHERE CONTROLID = ?", conn);
            cmd.Parameters.AddWithValue("@ControlId", RowName);
            object result = cmd.ExecuteScalar();
            // When no control matches or the lookup fails, the axis title stays the raw RowName.
            if(result != null && result != DBNull.Value)
                strRowTitle = result.ToString();

            conn.Close();
        } catch(OdbcException) {
        } finally {
            if(conn.State == ConnectionState.Open)
                conn.Close();
        }

        for(int i = 0; i <= dSet.Tables[0].Columns.Count - 1; i++) {
            string strColName = dSet.Tables[0].Columns[i].ColumnName;
            if(strColName != "SRNO" && strColName != "SL" && strColName != "TOTAL" && strColName != RowName)
                strCriteria = strCriteria + strColName + ",";
        }
        // A pie needs only the header and one series row. Other charts need the header plus one
        // row per non-GRANDTOTAL row.
        if(graphType == "Pie")
            strDataValue = new string[2, 2];
        else {
            int filled = 1;
            foreach(DataRow myRow in dt.Rows)
                if(myRow[RowName].ToString() != "GRANDTOTAL")
                    filled++;
            strDataValue = new string[filled, 2];
        }

        strDataValue[0, 0] = strRowTitle;
        // At least one plotted column must exist, or Remove gets -1 and throws.
        strDataValue[0, 1] = strCriteria.Remove(strCriteria.Length - 1, 1);
        rptLegend = 1;
        rptHeadVariant = 0;
        decimal[] totals = new decimal[strDataValue[0, 1].Split(',').Length];

        foreach(DataRow myRow in dt.Rows) {
            string strLegends = "";
            for(int i = 0; i < dSet.Tables[0].Columns.Count; i++) {
                string strColName = dSet.Tables[0].Columns[i].ColumnName;
                if(strColName == RowName)
                    rptHeadVariant = i;
                if(strColName != "SRNO" && strColName != "SL" && strColName != "TOTAL" && strColName != RowName)
                    strLegends = strLegends + myRow[i] + ",";
            }
            if(graphType == "Pie") {
                // For a pie the GRANDTOTAL row is the series, and if several appear the last one
                // wins. Other rows are summed per column as a fallback; cells that fail TryParse,
                // such as empty ones, add nothing.
                if(myRow[rptHeadVariant].ToString() == "GRANDTOTAL") {
                    strDataValue[rptLegend, 0] = myRow[RowName].ToString();
                    strDataValue[rptLegend, 1] = strLegends.Remove(strLegends.Length - 1, 1);
                } else {
                    string[] values = strLegends.Split(',');
                    for(int v = 0; v < totals.Length; v++) {
                        decimal value;
                        if(decimal.TryParse(values[v], out value))
                            totals[v] += value;
                    }
                }
            } else {
                if(myRow[rptHeadVariant].ToString() != "GRANDTOTAL" && graphType != "Pie") {
                    strDataValue[rptLegend, 0] = myRow[RowName].ToString();
                    strDataValue[rptLegend, 1] = strLegends.Remove(strLegends.Length - 1, 1);
                    rptLegend++;
                }
            }
        }

        if(graphType == "Pie" && strDataValue[1, 1] == null) {
            // no GRANDTOTAL row: the pie of the rows' totals
            strDataValue[1, 0] = "GRANDTOTAL";
            strDataValue[1, 1] = string.Join(",", totals);
        }
        if(graphType == "Line") {
            DrawLineChart(strTitle);
        }
        if(graphType == "Bar") {
            DrawBarChart(strTitle);
        }
        if(graphType == "Pie") {
            DrawPieChart(strTitle);
        }
    }

    /// <summary>
    /// Stores a chart as one DASHBOARD row per SERIALNO. Serial 0 is the header: the label-column
    /// name, the category list and the graph type. Serial 1 upward are the data rows, with the
    /// report title on serial 1 and favouriteId on serial 2. GenerateCharts reads it back in this
    /// shape.
    /// </summary>
    public void DashBoardInsert(DataTable adTable, string arptTitle, string aCriteria, string aUserID, string aFavouriteID, string aGraphType, string favouriteId) {
        string sValue = "";
        string key = "";
        int rptHeadVariant = 0;
        string sName = "";
        string tmpsName = "";
        string strInsert = "";
        List<string> insertValues = new List<string>();
        // The label column is chosen from the second row, so the table needs at least two rows.
        // With NumberStyles.Any, values such as "1,200" or "12.00" count as integers while "12.5"
        // does not.
        DataRow rst = adTable.Rows[1];
        for(int i = 0; i < adTable.Columns.Count; i++) {
            if(adTable.Columns[i].ColumnName != "SRNO" && adTable.Columns[i].ColumnName != "SL" && adTable.Columns[i].ColumnName != "TOTAL") {
                int parsedValue;
                bool tryParse = Int32.TryParse(Convert.ToString(rst[i]), System.Globalization.NumberStyles.Any, NumberFormatInfo.InvariantInfo, out parsedValue);
                if(!tryParse) {
                    if(sValue == "") {
                        rptHeadVariant = i;
                        sValue = adTable.Columns[i].ColumnName;
                    }
                }
            }
        }

        for(int i = 0; i < adTable.Columns.Count; i++) {
            string strColName = adTable.Columns[i].ColumnName;
            if(strColName != "SRNO" && strColName != "SL" && strColName != "TOTAL" && strColName != sValue)
                key = key + strColName + ",";
        }

        int rptLegend = 0;
        conn.Open();
        cmd = new OdbcCommand("SELECT MAX(REPORTID) FROM DASHBOARD WHERE USERID = ?", conn);
        cmd.Parameters.AddWithValue("@UserID", aUserID);
        // MAX gives NULL for a user with no charts, which ToString turns into "", so numbering
        // then starts at 1.
        string MaxRepId = cmd.ExecuteScalar().ToString();
        if(MaxRepId == "")
            MaxRepId = "1";
        else
            MaxRepId = Convert.ToString(int.Parse(MaxRepId) + 1);

        foreach(DataRow myRow in adTable.Rows) {
            tmpsName = "";
            if(rptLegend == 0) {
                // All statements share one command, and ODBC binds ? markers by position.
                // insertValues must therefore stay in marker order, seven values per statement.
                strInsert = strInsert + "INSERT INTO DASHBOARD VALUES (?,?,?,?,?,?,?); ";
                insertValues.AddRange(new string[] { aUserID, aFavouriteID, MaxRepId, rptLegend.ToString(), sValue, key.Remove(key.Length - 1, 1), aGraphType });
                rptLegend++;
            }
            // Values come only from columns after the label column, so they line up with key only
            // when SRNO and SL come before it.
            for(int i = rptHeadVariant + 1; i < adTable.Columns.Count; i++) {
                sName = adTable.Columns[i].ColumnName;
                if(sValue != sName && sName != "TOTAL") tmpsName = tmpsName + myRow[i] + ",";
            }
            if(myRow[rptHeadVariant].ToString() != "GRANDTOTAL") {
                string lastValue;
                if(rptLegend == 1) lastValue = arptTitle;
                else if(rptLegend == 2) lastValue = favouriteId;
                else lastValue = "";
                strInsert = strInsert + "INSERT INTO DASHBOARD VALUES (?,?,?,?,?,?,?); ";
                insertValues.AddRange(new string[] { aUserID, aFavouriteID, MaxRepId, rptLegend.ToString(), myRow[rptHeadVariant].ToString(), tmpsName.Remove(tmpsName.Length - 1, 1), lastValue });

                rptLegend++;
            }
        }
        OdbcCommand myCommand = new OdbcCommand(strInsert, conn);
        for(int p = 0; p < insertValues.Count; p++)
            myCommand.Parameters.AddWithValue("@p" + p, (object)insertValues[p] ?? DBNull.Value);
        myCommand.ExecuteNonQuery();
        conn.Close();
    }
}

#endregion

}
