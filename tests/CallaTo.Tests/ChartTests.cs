using System;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using CallaTo;
using Xunit;

namespace CallaTo.Tests
{
    // DashBoard: a report's rows into DASHBOARD (DashBoardInsert) and back as a chart (GenerateCharts), and
    // a report's DataSet as a chart (DataSetToChart, as the graph format 5 of the excel writers calls it)
    public class ChartTests
    {
        // sales by customer as the reports give them: a serial column SL, the row name, the values, a GRANDTOTAL row
        const string CustomerSales = "select case when n = 'GRANDTOTAL' then null else row_number() over (order by g, n) end as \"SL\", n as \"{0}\", q as \"Quantity\", f as \"Free\" from (select c.name as n, sum(s.salequantity) as q, sum(s.freequantity) as f, 0 as g from sales s join customermaster c on c.id = s.customerid group by c.name union all select 'GRANDTOTAL', sum(salequantity), sum(freequantity), 1 from sales) r order by g, n";
        // sales value in lakhs by customer and item: fractional values
        const string ItemValues = "select n as \"Customer\", round(a, 4) as \"Royal Malt 750ml\", round(b, 4) as \"Royal Malt 180ml\", round(c, 4) as \"Silver Gin 750ml\" from (select c.name as n, sum(case when s.itemid = 'I001' then s.salequantity * s.prst else 0 end) / 100000 as a, sum(case when s.itemid = 'I002' then s.salequantity * s.prst else 0 end) / 100000 as b, sum(case when s.itemid = 'I003' then s.salequantity * s.prst else 0 end) / 100000 as c, 0 as g from sales s join customermaster c on c.id = s.customerid group by c.name union all select 'GRANDTOTAL', sum(case when itemid = 'I001' then salequantity * prst else 0 end) / 100000, sum(case when itemid = 'I002' then salequantity * prst else 0 end) / 100000, sum(case when itemid = 'I003' then salequantity * prst else 0 end) / 100000, 1 from sales) r order by g, n";

        readonly string dashboard = TestDatabase.Setting("DASHBOARDPATH");
        readonly string reports = TestDatabase.Setting("REPORTPATH");

        /// <summary>
        /// xUnit builds a new instance for every test, so each test starts with an empty dashboard
        /// folder and an empty DASHBOARD table.
        /// </summary>
        public ChartTests()
        {
            // Both settings are joined to file names by plain concatenation further down, so they
            // must end with a path separator.
            Directory.CreateDirectory(dashboard);
            Directory.CreateDirectory(reports);
            // Old GIFs are removed so that a chart a test fails to draw can't pass on a file left
            // by an earlier run.
            foreach (string file in Directory.GetFiles(dashboard)) File.Delete(file);
            // With the table empty, the row count of 5 and max(reportid) see only the rows this
            // test inserts.
            TestDatabase.Execute("delete from dashboard");
        }

        static DataSet Report(string sql)
        {
            DataSet ds = new DataSet();
            ds.Tables.Add(TestDatabase.Table(sql));
            return ds;
        }

        // a report's rows: "SL|Customer|Quantity|Free", the GRANDTOTAL row without its SL
        static DataTable Rows(params string[] rows)
        {
            DataTable table = new DataTable();
            table.Columns.Add("SL");
            table.Columns.Add("Customer");
            table.Columns.Add("Quantity", typeof(decimal));
            table.Columns.Add("Free", typeof(decimal));
            foreach (string row in rows)
            {
                string[] v = row.Split('|');
                // An empty first field becomes DBNull, as the GRANDTOTAL row's SL is null in the
                // reports. Parsing with the invariant culture reads "96" the same on every
                // machine.
                table.Rows.Add(v[0] == "" ? (object)DBNull.Value : v[0], v[1], decimal.Parse(v[2], CultureInfo.InvariantCulture), decimal.Parse(v[3], CultureInfo.InvariantCulture));
            }
            return table;
        }

        static Size ImageSize(string file)
        {
            Assert.True(File.Exists(file), file);
            // Both GIF headers (87a and 89a) start with these four ASCII characters, so the rest
            // of the binary text doesn't matter.
            Assert.StartsWith("GIF8", File.ReadAllText(file));
            // Image.FromFile keeps the file locked until the image is disposed, so only the size
            // leaves the using block.
            using (Image image = Image.FromFile(file))
                return image.Size;
        }

        [Fact]
        public void ReportRowsWrittenToTheDashboardGiveItsChart()
        {
            new DashBoard("").DashBoardInsert(TestDatabase.Table(string.Format(CustomerSales, "Customer")), "Customer Sales", "", "ADMIN", "000000000000081", "Bar", "000000000000081");

            DataTable rows = TestDatabase.Table("select serialno, name, value, extra from dashboard where userid = 'ADMIN' and favouriteid = '000000000000081' order by serialno");
            Assert.Equal(5, rows.Rows.Count);
            // Serial 0 is the header row: the row column's name, the value columns joined by
            // commas, and the chart type in extra. Row 1's extra holds the title.
            Assert.Equal(new object[] { 0, "Customer", "Quantity,Free", "Bar" }, rows.Rows[0].ItemArray);
            Assert.Equal(new object[] { 1, "Andheri Bar", "96.0000,0.0000", "Customer Sales" }, rows.Rows[1].ItemArray);
            Assert.Equal(new object[] { 4, "Police Canteen", "36.0000,0.0000", "" }, rows.Rows[4].ItemArray);

            // Because the constructor emptied the table, the largest report id is the one just
            // inserted.
            string reportId = TestDatabase.Scalar("select max(reportid) from dashboard where userid = 'ADMIN'").ToString();
            DashBoard chart = new DashBoard("ShowSingleGraph");
            chart.FavouriteID = "000000000000081";
            // The last argument lists the serial numbers of the rows to chart.
            chart.GenerateCharts("ADMIN", reportId, "1,2,3,4");

            // a bar of 55 pixels for each value of the 4 rows, 470 high
            Assert.Equal(new Size(55 * 5 * 2, 470), ImageSize(dashboard + "ADMIN_000000000000081_Temp.gif"));
            Assert.Equal("Colaba Bar", chart.strDataValue[3, 0]);
            Assert.Equal("84.0000,2.0000", chart.strDataValue[3, 1]);
        }

        [Fact]
        public void BarChartOfAReportWhoseRowColumnIsAControlId()
        {
            string file = reports + "ADMIN_Customer Bar.Gif";
            // The file is deleted first so ImageSize checks a chart drawn by this call.
            File.Delete(file);
            DashBoard chart = new DashBoard("EmailGraph");

            // The row column is named by a control id. The header row then shows its caption
            // "Customer Name" in its place.
            chart.DataSetToChart(Report(string.Format(CustomerSales, "CUSTNAME")), "Bar", "Customer Sales", "", "CUSTNAME", file);

            Assert.Equal(new Size(55 * 5 * 2, 470), ImageSize(file));
            Assert.Equal("Customer Name", chart.strDataValue[0, 0]);
            Assert.Equal("Quantity,Free", chart.strDataValue[0, 1]);
            Assert.Equal("Andheri Bar", chart.strDataValue[1, 0]);
            Assert.Equal("96.0000,0.0000", chart.strDataValue[1, 1]);
        }

        [Fact]
        public void LineChartsOfEveryDashboardReportAreDrawnAsThumbnails()
        {
            new DashBoard("").DashBoardInsert(TestDatabase.Table(ItemValues), "Item Values", "", "ASM01", "000000000000082", "Line", "000000000000082");
            new DashBoard("").DashBoardInsert(TestDatabase.Table(string.Format(CustomerSales, "Customer")), "Customer Sales", "", "SM01", "000000000000083", "Line", "000000000000083");

            // With empty arguments, every report in DASHBOARD is drawn as a user_favourite.gif
            // thumbnail; only the height is checked.
            new DashBoard("DashBoardThumbNail").GenerateCharts("", "", "");

            Assert.Equal(480, ImageSize(dashboard + "ASM01_000000000000082.gif").Height);
            Assert.Equal(480, ImageSize(dashboard + "SM01_000000000000083.gif").Height);
        }

        [Fact]
        public void PieChartOfTheGrandTotalFillsTheWholePie()
        {
            string file = reports + "ADMIN_Item Pie.Gif";
            File.Delete(file);
            DashBoard chart = new DashBoard("EmailGraph");

            chart.DataSetToChart(Report(ItemValues), "Pie", "Item Values", "", "Customer", file);

            // These are the GRANDTOTAL values. They add up to 1.6032, which gives slices of about
            // 251.1, 51.7 and 57.1 degrees that together make 360.
            Assert.Equal("1.1184,0.2304,0.2544", chart.strDataValue[1, 1]);
            using (Bitmap pie = new Bitmap(file))
            {
                // the pie (centre 120,150, radius 100) ends where it starts: its last slice reaches 350 and 358 degrees
                Color background = pie.GetPixel(5, 395);
                // The points sit 80 pixels from the centre, inside the radius of 100, so they fall
                // within a slice and not on its edge. With y growing downward, +sin follows the
                // drawing's angles.
                Color at350 = pie.GetPixel(120 + (int)(80 * Math.Cos(350 * Math.PI / 180)), 150 + (int)(80 * Math.Sin(350 * Math.PI / 180)));
                Color at358 = pie.GetPixel(120 + (int)(80 * Math.Cos(358 * Math.PI / 180)), 150 + (int)(80 * Math.Sin(358 * Math.PI / 180)));
                Assert.NotEqual(background, at350);
                // The same colour at 350 and 358 means the last slice runs on to the end, with no
                // gap before the first slice.
                Assert.Equal(at350, at358);
            }
        }

        [Fact]
        public void ChartsOfAReportWithoutAGrandTotalRow()
        {
            DataSet report = new DataSet();
            // No GRANDTOTAL row is given, so the chart has only the two customers to go on.
            report.Tables.Add(Rows("1|Andheri Bar|96|0", "2|Colaba Bar|84|2"));
            foreach (string type in new[] { "Bar", "Line", "Pie" })
            {
                string file = reports + "ADMIN_No Total " + type + ".Gif";
                File.Delete(file);
                DashBoard chart = new DashBoard("EmailGraph");

                chart.DataSetToChart(report, type, "No Total", "", "Customer", file);

                Assert.StartsWith("GIF8", File.ReadAllText(file));
                if (type == "Pie")
                    Assert.Equal("180,2", chart.strDataValue[1, 1]);
                else
                    Assert.Equal("Colaba Bar", chart.strDataValue[2, 0]);
            }
        }

        [Fact]
        public void DashboardChartsOfZerosAndOfOneRowAreDrawnWithTheOthers()
        {
            new DashBoard("").DashBoardInsert(Rows("1|Andheri Bar|0|0", "2|Colaba Bar|0|0", "|GRANDTOTAL|0|0"), "Nothing Sold", "", "ASM01", "000000000000085", "Bar", "000000000000085");
            new DashBoard("").DashBoardInsert(Rows("1|Andheri Bar|0|0", "2|Colaba Bar|0|0", "|GRANDTOTAL|0|0"), "Nothing Sold", "", "ASM02", "000000000000086", "Line", "000000000000086");
            new DashBoard("").DashBoardInsert(Rows("1|Andheri Bar|96|0", "|GRANDTOTAL|96|0"), "One Customer", "", "SM02", "000000000000087", "Bar", "000000000000087");

            new DashBoard("DashBoardThumbNail").GenerateCharts("", "", "");

            // A report with a single customer still keeps its header row at serial 0.
            Assert.Equal(new object[] { "Customer", "Quantity,Free" }, TestDatabase.Table("select name, value from dashboard where userid = 'SM02' and serialno = 0").Rows[0].ItemArray);
            foreach (string chart in new[] { "ASM01_000000000000085", "ASM02_000000000000086", "SM02_000000000000087" })
                Assert.StartsWith("GIF8", File.ReadAllText(dashboard + chart + ".gif"));
        }
    }
}
