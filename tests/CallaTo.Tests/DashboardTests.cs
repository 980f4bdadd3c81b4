/*
 * Tests the current-sales dashboard writer and the report dispatcher of TestMailImport against the
 * shared test database. The constructor empties the report folder and the dashboard and favourite
 * tables, then adds one sale, S2004, that crosses areas; Dispose removes that sale. Dispatch
 * creates a TestMailImport for ADMIN with a criteria string and calls CallStoredProcedure with a
 * control id and a mode. The tests then read DataGrid1, DataGrid2 or dsDashBoard, or the HTML
 * files written to REPORTPATH. Some tests insert favourites so that processData or RunFavourites
 * picks them up as due reports.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using CallaTo;
using SolbeRio;
using Xunit;

namespace CallaTo.Tests
{
    // The current sales dashboard (InsertDashBoard) and the report dispatcher (CallStoredProcedure)
    public class DashboardTests : IDisposable
    {
        /// <summary>
        /// Today in the dd-MMM-yyyy form that the criteria strings below embed, computed once for
        /// the test class.
        /// </summary>
        static readonly string Today = DateTime.Today.ToString("dd-MMM-yyyy");
        /// <summary>
        /// The report folder comes from the REPORTPATH setting, the folder where the code under
        /// test writes its HTML files.
        /// </summary>
        readonly string reports = TestDatabase.Setting("REPORTPATH");

        public DashboardTests()
        {
            Directory.CreateDirectory(reports);
            // Old files are removed so that the GetFiles(...).Single() and First() lookups find
            // only this test's outputs.
            foreach (string file in Directory.GetFiles(reports)) File.Delete(file);
            // Dashboard rows and favourites are cleared each time, because the tests below insert
            // favourites and check dashboard rows by id.
            TestDatabase.Execute("delete from dashboard");
            TestDatabase.Execute("delete from favouritereportusers");
            TestDatabase.Execute("delete from favouritereport");
            // a sale across areas: Colaba's distributor to an Andheri customer
            TestDatabase.Execute("insert into sales (distributorid, vouchernumber, voucherdate, customerid, itemid, salequantity, prst) values ('000000000000102', 'S2004', current_date, 'C001', 'I002', 48, 245)");
        }

        public void Dispose()
        {
            // Only the sale is removed here; favourites that tests insert are cleared by the next
            // constructor.
            TestDatabase.Execute("delete from sales where vouchernumber = 'S2004'");
        }

        static TestMailImport Dispatch(string controlId, string criteria, string mode)
        {
            TestMailImport tmi = new TestMailImport();
            tmi.UserId = "ADMIN";
            tmi.Criteria = criteria;
            // The mode picks the output: Dataset fills the grids, while DASHBOARD writes a file or
            // fills dsDashBoard.
            tmi.CallStoredProcedure(controlId, mode);
            return tmi;
        }

        static string[] Column(DataTable table, int column)
        {
            // Each cell is turned into text with ToString, so numbers compare as strings such as
            // "7.00" and DBNull becomes an empty string.
            return table.Rows.Cast<DataRow>().Select(r => r[column].ToString()).ToArray();
        }

        [Fact]
        public void InsertDashBoardWritesTheTableDashboardsAndTheChartRows()
        {
            // Two sets of pipe-separated rows: the favourites, then their users, where each user
            // row names a favourite, ADMIN and a chart type.
            TestDatabase.WriteFavourites(new[] {
                    "000000000000201|509.000|Current Sales||1|0|0||2",
                    "000000000000202|517.000|Growth||1|0|0||2",
                    "000000000000203|537.000|Sales Status||1|0|0||2",
                    "000000000000204|507.000|MTD||1|0|0||2" },
                new[] { "000000000000201|ADMIN|True|Table|0|1", "000000000000202|ADMIN|True|Table|0|2",
                        "000000000000203|ADMIN|True|Table|0|3", "000000000000204|ADMIN|True|Bar|0|4" });
            frmSelsalixFavoriteReport form = StartPathTests.Form();
            form.createPostFavouriteXML();
            // createPostFavouriteXML fills the form's private dtFav and dtFavUsers fields, which
            // are read here by reflection and passed to InsertDashBoard.
            Func<string, DataTable> table = name => (DataTable)typeof(frmSelsalixFavoriteReport).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

            new TestMailImport().InsertDashBoard(table("dtFav"), table("dtFavUsers"));

            Assert.Contains("Toggle1(", File.ReadAllText(Path.Combine(reports, "ADMIN_000000000000201_DASHBOARDHTML.html")));
            Assert.Contains("MTD YTD GROWTH", File.ReadAllText(Path.Combine(reports, "ADMIN_000000000000202_DASHBOARDHTML.html")));
            Assert.Contains("Royal Malt TOTAL", File.ReadAllText(Path.Combine(reports, "ADMIN_000000000000203_DASHBOARDHTML.html")));
            // No output file may carry a doubled .html extension.
            Assert.Empty(Directory.GetFiles(reports, "*.html.html"));
            DataTable rows = TestDatabase.Table("select name, extra from dashboard where userid = 'ADMIN' and favouriteid = '000000000000204' order by serialno");
            // The first row named is the Distributor header row, then the two distributors; Colaba
            // Agencies appears because of the S2004 sale.
            Assert.Equal(new[] { "Distributor", "Andheri Traders", "Colaba Agencies" }, Column(rows, 0));
            Assert.Equal("Bar", rows.Rows[0]["extra"]);
        }

        [Fact]
        public void ReportsOfTheUserGoToTheGrid()
        {
            Assert.Equal(new[] { "Andheri Traders", "Colaba Agencies" }, Column(Dispatch("506", "", "Dataset").DataGrid1, 1));
            Assert.Equal(new[] { "Andheri Traders", "Colaba Agencies", "GRANDTOTAL" }, Column(Dispatch("507", "", "Dataset").DataGrid1, 1));
            // The procedure's row order is not asserted here, so the customer ids are sorted
            // first.
            Assert.Equal(new[] { "C001", "C002", "C003", "C004" }, Column(Dispatch("508", "", "Dataset").DataGrid1, 5).OrderBy(c => c).ToArray());
            Assert.Equal("North Zone", Dispatch("509", "", "Dataset").DataGrid1.Rows[0]["Zone"]);
            Assert.Equal("GRANDTOTAL", Dispatch("537", "", "Dataset").DataGrid1.Rows.Cast<DataRow>().Last()["Item"]);
            Assert.Equal(new[] { "Andheri Bar", "Andheri Wine Shop", "Police Canteen" }, Column(Dispatch("538", "", "Dataset").DataGrid1, 1));
            // Control 539 returns no rows from the sample data.
            Assert.Empty(Dispatch("539", "", "Dataset").DataGrid1.Rows);
        }

        [Fact]
        public void CriteriaTokensBecomeTheProceduresParameters()
        {
            // 512: the where clause after the first ':' with its month tokens turned into dates
            Assert.Equal(new[] { "Andheri Wine Shop", "Colaba Bar" }, Column(Dispatch("512", "SCHEME:voucherdate>={frmn} and voucherdate<={tomn}", "Dataset").DataGrid1, 1));
            // 529: space-separated DIST: DATE: NORM: UOM:
            DataTable reorder = Dispatch("529", "DIST:000000000000101 DATE:" + Today + " NORM:7 UOM:C", "Dataset").DataGrid1;
            // The norm of 7 from the criteria shows up as the formatted stock "7.00" for that
            // item.
            Assert.Equal("7.00", reorder.Select("Item = 'Royal Malt 750ml'")[0]["Stock"].ToString());
            // 544: space-separated MONTH: YEAR: GRANULARITY: GRANULARITYID: (next month: nobody is billed yet)
            DateTime next = DateTime.Today.AddMonths(1);
            // Next month has no billing yet, so the unbilled list shows the area's outlet Colaba
            // Bar.
            DataTable unbilled = Dispatch("544", "UNBILLED MONTH:" + next.Month + " YEAR:" + next.Year + " GRANULARITY:AREA GRANULARITYID:000000000000012", "Dataset").DataGrid1;
            Assert.Equal(new[] { "Colaba Bar" }, Column(unbilled, 1));
            // 546: '|'-separated AREA: DIST: CLASS: FROM: TO: UOM:
            DataTable jumps = Dispatch("546", "AREAJUMP|AREA:000000000000011|DIST:000000000000102|CLASS:|FROM:" + DateTime.Today.AddDays(-5).ToString("dd-MMM-yyyy") + "|TO:" + Today + "|UOM:C", "Dataset").DataGrid1;
            // Single fails unless exactly one jumping row is returned.
            Assert.Equal("Andheri Wine Shop", jumps.Rows.Cast<DataRow>().Single()["Customer"]);
            // 527: 'N','state','branch','type','group','distributor'[_fromdate]
            DataTable uploads = Dispatch("527", "'3','','BRMUM','','','CA01'_" + Today, "Dataset").DataGrid1;
            Assert.Equal("Colaba Agencies", uploads.Rows.Cast<DataRow>().Single()["Distributor"]);
            Assert.Equal(7, uploads.Columns.Count);
            // 519: '_'-separated, 20 parts (the last one the to-date that processData appends)
            string[] launch = Enumerable.Repeat("", 20).ToArray();
            // Only positions 1, 6, 7, 8, 14, 18 and 19 are filled; joining with '_' leaves runs of
            // underscores for the empty parts.
            launch[1] = "BR01"; launch[6] = "50"; launch[7] = DateTime.Today.AddDays(-30).ToString("dd-MMM-yyyy"); launch[8] = Today;
            launch[14] = "I001"; launch[18] = "1"; launch[19] = Today;
            DataTable launched = Dispatch("519", string.Join("_", launch), "Dataset").DataGrid1;
            Assert.Equal("5.00", launched.Select("Executive = 'Salesman Andheri'")[0]["Brand Cases"].ToString());
        }

        [Fact]
        public void FavouriteCriteriaAndFieldsOfTheCallerReachTheProcedures()
        {
            // 516 reads its criteria from its favourite (pubReportId): _brand_items_rowgroup_orderby_from_to_months
            TestDatabase.Execute("insert into favouritereport (id, controlid, userid, reporttitle, criteria) values ('000000000000516', 516, 'ADMIN', 'Tracking', ?)",
                "X_BR01_I001,I002_Zone_Executive_" + DateTime.Today.AddDays(-20).ToString("dd-MMM-yyyy") + "_" + Today + "_2");
            TestMailImport tracking = new TestMailImport();
            tracking.UserId = "ADMIN";
            tracking.pubReportId = "000000000000516";
            tracking.CallStoredProcedure("516", "Dataset");
            // The column prefix is built from the month numbers of the from and to dates; for
            // example, months 3 and 4 give "INI_3_4_Outlets".
            string initial = "INI_" + DateTime.Today.AddDays(-20).Month + "_" + DateTime.Today.Month + "_";
            Assert.Equal(new[] { "Salesman Andheri", "Salesman Institutions", "Salesman Colaba" }, Column(tracking.DataGrid1, tracking.DataGrid1.Columns.IndexOf("Executive")));
            Assert.Equal(new[] { "2", "1", "1" }, Column(tracking.DataGrid1, tracking.DataGrid1.Columns.IndexOf(initial + "Outlets")));
            Assert.Equal(2, tracking.DataGrid1.Columns.Cast<DataColumn>().Count(c => c.ColumnName.StartsWith("REPT") && c.ColumnName.EndsWith("_TOTAL")));
            // the caller's where clause narrows the outlets; no items: those of the brand
            tracking.isCriteriaSingle = "and CustomerId in ('C001','C002')";
            // Replacing '_I001,I002_' with '__' empties the items part while keeping the position
            // of every other part.
            TestDatabase.Execute("update favouritereport set criteria = replace(criteria, '_I001,I002_', '__') where id = '000000000000516'");
            tracking.CallStoredProcedure("516", "Dataset");
            Assert.Equal(new[] { "1", "1" }, Column(tracking.DataGrid1, tracking.DataGrid1.Columns.IndexOf(initial + "Outlets")));
            // without a favourite of their own and with a where clause that has no customer filter
            TestMailImport unsaved = new TestMailImport { UserId = "ADMIN", isCriteriaSingle = "and AreaId in ('000000000000011')" };
            unsaved.CallStoredProcedure("515", "Dataset");
            Assert.NotEmpty(unsaved.DataGrid1.Rows);
            // No assertion follows; the call only has to finish without throwing.
            unsaved.CallStoredProcedure("516", "Dataset");

            // 510 narrows the outlets by the caller's where clause (isCriteriaSingle)
            TestMailImport availability = new TestMailImport();
            availability.UserId = "ADMIN";
            availability.isCriteriaSingle = "and CustomerId in ('C002')";
            availability.CallStoredProcedure("510", "Dataset");
            Assert.Equal(new[] { "1", "1" }, Column(availability.DataGrid1, 2));

            // 511 gives its two tables to DataGrid2, last first
            TestMailImport jumping = new TestMailImport();
            jumping.UserId = "ADMIN";
            jumping.CallStoredProcedure("511", "Dataset");
            // Tables[0] holds the procedure's last table, whose second column is Customers.
            Assert.Equal("Customers", jumping.DataGrid2.Tables[0].Columns[1].ColumnName);
            Assert.Equal("Andheri Wine Shop", jumping.DataGrid2.Tables[1].Rows[0]["Customer"]);
        }

        [Fact]
        public void ReportWritersThatUseTheSessionWriteTheirFilesInTheWebApplication()
        {
            // ids and criteria are parallel arrays; each id becomes a favourite padded to
            // "000000000000" + id.
            string[] ids = { "515", "516", "527", "544", "546" };
            string[] criteria = { "", "", "'3','','','','',''", "UNBILLED MONTH:1 YEAR:2001 GRANULARITY: GRANULARITYID:",
                "AREAJUMP|AREA:|DIST:|CLASS:|FROM:" + DateTime.Today.AddDays(-5).ToString("dd-MMM-yyyy") + "|TO:" + Today + "|UOM:C" };
            for (int i = 0; i < ids.Length; i++)
            {
                // Format '1', action 1 and frequency 1 make each inserted favourite a due report
                // for RunFavourites.
                TestDatabase.Execute("insert into favouritereport (id, controlid, userid, reporttitle, criteria, format, action, frequency) values (?, ?, 'ADMIN', ?, ?, '1', 1, 1)",
                    "000000000000" + ids[i], ids[i], "Report " + ids[i], criteria[i]);
                TestDatabase.Execute("insert into favouritereportusers (favouriteid, userid) values (?, 'ADMIN')", "000000000000" + ids[i]);
            }
            TestDatabase.Execute("update favouritereport set criteria = ? where id = '000000000000516'",
                "X_BR01__Zone_Executive_" + DateTime.Today.AddDays(-20).ToString("dd-MMM-yyyy") + "_" + Today + "_1");
            // A separate folder holds the web application, so its bin and web.config do not mix
            // with the report folder; it is deleted at the end.
            string site = Path.Combine(Path.GetTempPath(), "web-" + Path.GetRandomFileName());

            CriteriaTreeTests.WebApplication(site).RunFavourites();

            foreach (string name in new[] { "KFUltraTrackingReport", "DistributorFileUploadStatus", "UnBilled Outlet Report", "AreaJumpingReport" })
                Assert.Contains("<tr", File.ReadAllText(Directory.GetFiles(reports, "*" + name + "*.html").First()));
            // 516 (run last, its favourite updated) writes the file of the same name as 515's, with its months
            DateTime next = DateTime.Today.AddMonths(1);
            // After the update, 516's months run into next month, so its file carries a REPEAT
            // header with that month's upper-case invariant abbreviation and year.
            Assert.Contains("<b>REPEAT " + next.ToString("MMM", System.Globalization.CultureInfo.InvariantCulture).ToUpper() + " " + next.Year + "</b>",
                File.ReadAllText(Directory.GetFiles(reports, "*KFUltraTrackingReport*.html").Single()));
            Directory.Delete(site, true);
        }

        [Fact]
        public void DashboardAndExcelModesWriteTheirOutputs()
        {
            // DASHBOARD: DASHBOARD_<user>.html, or the data kept for the caller
            Dispatch("506", "", "DASHBOARD");
            Assert.Contains("Andheri Traders", File.ReadAllText(Path.Combine(reports, "DASHBOARD_ADMIN.html")));
            // In DASHBOARD mode, control 513 keeps its rows in dsDashBoard for the caller; four
            // are expected.
            Assert.Equal(4, Dispatch("513", "", "DASHBOARD").dsDashBoard.Tables[0].Rows.Count);

            // 517: the growth tables, with the executives' table when the user has a favourite of control 520
            TestDatabase.Execute("insert into favouritereport (id, controlid, userid, reporttitle) values ('000000000000520', 520, 'ADMIN', 'TSM Growth')");
            TestDatabase.Execute("insert into favouritereportusers (favouriteid, userid) values ('000000000000520', 'ADMIN')");
            DataSet growth = Dispatch("517", "", "Dataset").dsDashBoard;
            // The TSM table appears after DIST only because ADMIN now has a favourite of control
            // 520.
            Assert.Equal(new[] { "DIST", "TSM" }, growth.Tables.Cast<DataTable>().Select(t => t.TableName).ToArray());

            // Excel: the report file of the favourite's format, as processData("Excel") runs the due favourites
            foreach (string id in new[] { "529", "517" })
            {
                // An executedon of yesterday, together with frequency 1, makes both favourites due
                // when processData runs.
                TestDatabase.Execute("insert into favouritereport (id, controlid, userid, reporttitle, criteria, format, action, frequency, executedon) values (?, ?, 'ADMIN', ?, ?, '1', 1, 1, current_date - 1)",
                    "000000000000" + id, id, "Report " + id, id == "529" ? "DIST:000000000000101 DATE:" + Today + " NORM:7 UOM:C" : "");
                TestDatabase.Execute("insert into favouritereportusers (favouriteid, userid) values (?, 'ADMIN')", "000000000000" + id);
            }
            // processData in Excel mode runs every due favourite and writes one HTML file per
            // report into REPORTPATH.
            new TestMailImport().processData("Excel", "", "", 0, "", "", "");
            Assert.Contains("Royal Malt 750ml", File.ReadAllText(Directory.GetFiles(reports, "*DistReOrderLevelReport*.html").Single()));
            Assert.Contains("Andheri Traders", File.ReadAllText(Directory.GetFiles(reports, "*MTDYTDGrowth Report*.html").Single()));
        }
    }
}
