using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CallaTo;
using Xunit;

namespace CallaTo.Tests
{
    // The analysis reports of the report dispatcher, as a caller runs them: Criteria and UserId of a new
    // TestMailImport, then CallStoredProcedure(control id, "Excel" | "DASHBOARD" | anything else). The where
    // clauses name the days from the day before yesterday to today, which hold all sample sales but one.
    public class AnalysisReportTests
    {
        static readonly DateTime Today = DateTime.Today;
        static readonly string Days = "voucherdate>=\"" + Day(-2) + "\" and voucherdate<=\"" + Day(0) + "\"";
        const string SalesTokens = "ORDER: HAVING: DATA:Sales INVTP: TOPCLAUSE: SUBTOTAL: ORDERBY: VALUEQTY:Q SALESMAN: TRANSFER: ACTIVE: ADDDETAILS: INCLUDEVALIDATION: INCLUDEPROMOTION: SALEDATAFOR:";
        const string StockAndSalesTokens = "ROWCOL:C INVTP:A LOGINID:ADMIN VALUEQTY:Q INCLUDEVALUE:Y INCLUDEVALIDATION:Y INCLUDEPROMOTION: PURCHASEAS: VISIBLECOLUMNS:";

        readonly string reports = TestDatabase.Setting("REPORTPATH");

        public AnalysisReportTests()
        {
            Directory.CreateDirectory(reports);
            foreach (string file in Directory.GetFiles(reports)) File.Delete(file);
        }

        static string Day(int days) { return Today.AddDays(days).ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture); }

        // the criteria with some tokens given other values ("KEY:value")
        static string With(string criteria, params string[] tokens)
        {
            foreach (string token in tokens)
                criteria = Regex.Replace(criteria, "(^| )" + token.Substring(0, token.IndexOf(':') + 1) + @"\S*", "$1" + token);
            return criteria;
        }

        static TestMailImport Report(string criteria, string userId = "ADMIN")
        {
            return new TestMailImport { Criteria = criteria, UserId = userId };
        }

        static DataTable Grid(string controlId, string criteria)
        {
            TestMailImport report = Report(criteria);
            report.CallStoredProcedure(controlId, "Dataset");
            Assert.True(report.DataGrid1 != null, TestDatabase.ReportLog);
            return report.DataGrid1;
        }

        static string[] Rows(DataTable table)
        {
            return table.Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)).ToArray();
        }

        static string[] Columns(DataTable table)
        {
            return table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray();
        }

        // the report file that processData("Excel") writes for ADMIN's due favourite of the control id (its run
        // by `report` when given)
        string ReportFile(string controlId, string criteria, string name, string format = "1", TestMailImport report = null)
        {
            TestDatabase.Execute("delete from favouritereportusers");
            TestDatabase.Execute("delete from favouritereport");
            TestDatabase.Execute("insert into favouritereport (id, controlid, userid, reporttitle, criteria, format, action, frequency, executedon) values ('000000000000001', ?, 'ADMIN', 'Analysis', ?, ?, 1, 1, current_date - 1)",
                controlId, criteria, format);
            TestDatabase.Execute("insert into favouritereportusers (favouriteid, userid) values ('000000000000001', 'ADMIN')");
            (report ?? new TestMailImport()).processData("Excel", "", "", 0, "", "", "");
            string[] files = Directory.GetFiles(reports, "*" + name);
            Assert.True(files.Length == 1, name + " in " + string.Join(", ", Directory.GetFiles(reports).Select(Path.GetFileName)) + TestDatabase.ReportLog);
            return File.ReadAllText(files[0]);
        }

        [Fact]
        public void FavouriteQuery500RunsItsSqlWithTheUserAndTheLastNDays()
        {
            // {frndt, N} {tondt,0}: the last N days (start-path.md §6 item 21)
            const string query = "exec prCustomerWiseSales \"@UserId\",{frndt, 2},{tondt,0}";

            DataTable grid = Grid("500", query);

            Assert.Equal(new[] { "Andheri Bar|Royal Malt 180ml|2.00|23040.00", "Andheri Wine Shop|Royal Malt 750ml|2.00|22800.00",
                                 "Andheri Wine Shop|Silver Gin 750ml|1.00|8400.00", "Colaba Bar|Royal Malt 750ml|1.00|11520.00",
                                 "Colaba Bar|Silver Gin 750ml|2.00|17040.00", "Police Canteen|Royal Malt 750ml|3.00|32400.00" }, Rows(grid));
            Assert.Contains("<td align=\"left\">Police Canteen</td><td align=\"left\">Royal Malt 750ml</td><td>3.00</td>", ReportFile("500", query, "SALESANALYSIS.html"));
        }

        [Fact]
        public void SalesAnalysis501GivesTheCrossTabOfRowAndColumnGroups()
        {
            string criteria = "X:Zone COL:Brand WHERE:" + Days + " " + SalesTokens;

            DataTable grid = Grid("501", criteria);

            Assert.Equal(new[] { "SL", "Zone", "Royal Malt", "Silver Gin", "TOTAL" }, Columns(grid));
            Assert.Equal(new[] { "1|North Zone|7.00|1.00|8.00", "2|South Zone|1.00|2.00|3.00", "|GRANDTOTAL|8.00|3.00|11.00" }, Rows(grid));
            string html = ReportFile("501", criteria, "SALESANALYSIS2*.html");
            Assert.Contains("<td>1</td><td align=\"left\">North Zone</td><td>7.00</td><td>1.00</td><td>8.00</td>", html);
            Assert.Contains(">GRANDTOTAL</td>", html);
        }

        [Fact]
        public void SalesAnalysisOptionsReachTheProcedureEachTokenToTheNextSpace()
        {
            // rows by zone and customer with subtotals, value then cases (with the free quantity), only rows
            // whose value is over 25000, by value, highest first
            string criteria = With("X:Zone,Customer COL: WHERE:" + Days + " " + SalesTokens,
                "SUBTOTAL:Y", "VALUEQTY:VQ", "HAVING:>25000", "ORDERBY:TOTAL", "INCLUDEPROMOTION:Y");

            DataTable grid = Grid("501", criteria);

            Assert.Equal(new[] { "SL", "Zone", "Customer", "Value", "Cases" }, Columns(grid));
            Assert.Equal(new[] {
                "1|North Zone|Police Canteen|32400.00|3.00", "2|North Zone|Andheri Wine Shop|31200.00|3.08", "|SUBTOTAL|North Zone|63600.00|6.08",
                "3|South Zone|Colaba Bar|28560.00|3.17", "|SUBTOTAL|South Zone|28560.00|3.17", "|GRANDTOTAL||92160.00|9.25" }, Rows(grid));
        }

        [Fact]
        public void PurchaseAnalysis502TakesItsDaysFromTheDateTokensAndItsHeadersFromTheControlNames()
        {
            string criteria = "X:ITEMTYPE COL:Distributor VALUEQTY:V WHERE:voucherdate>={frndt, 5} and voucherdate<={tondt,0} HAVING: PURCHASEAS: DATA:Purchases of the week";

            DataTable grid = Grid("502", criteria);

            Assert.Equal(new[] { "SL", "Item Type", "Andheri Traders", "Colaba Agencies", "TOTAL" }, Columns(grid));
            Assert.Equal(new[] { "1|Gin|36000.00|0.00|36000.00", "2|Whisky|96000.00|38400.00|134400.00", "|GRANDTOTAL|132000.00|38400.00|170400.00" }, Rows(grid));
            Assert.Contains("<td align=\"left\">Whisky</td><td>96000.00</td>", ReportFile("502", criteria, "PURCHASEANALYSIS*.html"));
        }

        [Fact]
        public void StockAnalysis503GivesTheLatestStockOnOrBeforeItsDate()
        {
            string criteria = "X:Distributor COL:Brand WHERE: FRDT:\"" + Day(0) + "\"";

            DataTable grid = Grid("503", criteria);

            Assert.Equal(new[] { "1|Andheri Traders|11.17|0.50|11.67", "2|Colaba Agencies|3.00|2.50|5.50", "|GRANDTOTAL|14.17|3.00|17.17" }, Rows(grid));
            Assert.Equal(new[] { "1|Andheri Traders|12.50|12.50", "|GRANDTOTAL|12.50|12.50" }, Rows(Grid("503", With(criteria, "FRDT:\"" + Day(-1) + "\""))));
            Assert.Contains("<td align=\"left\">Colaba Agencies</td><td>3.00</td><td>2.50</td>", ReportFile("503", criteria, "STOCKANALYSIS*.html"));
        }

        [Fact]
        public void StockAndSales504GivesTheStockStatementOfItsLastNDays()
        {
            // FRDT:{frndt, N} as processData puts it there
            string criteria = "X:Distributor,Item COL: WHERE:PDistributor.erpcode=\"AT01\" FRDT:{frndt, 2} TODT:{tondt,0} " + StockAndSalesTokens;

            DataTable grid = Grid("504", criteria);

            Assert.Equal(new[] { "SL", "Distributor", "Item", "Opening", "Purchase", "Sales", "Adjustment", "Closing", "Variance", "Value" }, Columns(grid));
            Assert.Equal(new[] {
                "1|Andheri Traders|Royal Malt 180ml|0.00|0.00|2.00|-0.04|4.17|-6.21|23040.00",
                "2|Andheri Traders|Royal Malt 750ml|12.50|0.00|5.00|0.00|7.00|0.50|55200.00",
                "3|Andheri Traders|Silver Gin 750ml|0.00|0.00|1.00|0.00|0.50|-1.50|8400.00",
                "|GRANDTOTAL||12.50|0.00|8.00|-0.04|11.67|-7.21|86640.00" }, Rows(grid));
            Assert.Contains("<td align=\"left\">Royal Malt 750ml</td><td>12.50</td>", ReportFile("504", criteria, "STOCKANDSALES*.html"));
        }

        [Fact]
        public void TargetVsAchievement505SetsTheTargetsOfTheCriteriasUserAgainstTheirSales()
        {
            string criteria = "X:Salesman COL:Brand WHERE: FRDT:\"" + Day(-2) + "\" TODT:\"" + Day(0) + "\" ROWCOL:R TARGETON:CASES TARGETASPER:M USERID:ADMIN AREAID:";

            DataTable grid = Grid("505", criteria);

            Assert.Equal(new[] { "SL", "Salesman", "Royal Malt Target", "Silver Gin Target", "TOTAL Target", "Royal Malt Achievement", "Silver Gin Achievement",
                                 "TOTAL Achievement", "Royal Malt Ach %", "Silver Gin Ach %", "TOTAL Ach %" }, Columns(grid));
            Assert.Equal(new[] {
                "1|Salesman Andheri|10.00|4.00|14.00|4.00|1.00|5.00|40.00|25.00|35.71",
                "2|Salesman Colaba|5.00|4.00|9.00|1.00|2.00|3.00|20.00|50.00|33.33",
                "3|Salesman Institutions|0.00|0.00|0.00|3.00|0.00|3.00|||",
                "|GRANDTOTAL|15.00|8.00|23.00|8.00|3.00|11.00|53.33|37.50|47.83" }, Rows(grid));
            Assert.Contains("<td align=\"left\">Salesman Colaba</td><td>5.00</td>", ReportFile("505", criteria, "TargetVsAchievement*.html"));
        }

        [Fact]
        public void InvoiceCount525OrdersByTheCountWhenTheCriteriaSayOrderByTotal()
        {
            // the ORDERBY token reaches the procedure (start-path.md §6 item 20)
            string criteria = "X:Customer COL: WHERE:" + Days + " SUBTOTAL: ORDERBY:TOTAL SALESMAN:";

            DataTable grid = Grid("525", criteria);

            Assert.Equal(new[] { "1|Colaba Bar|2", "2|Andheri Bar|1", "3|Andheri Wine Shop|1", "4|Police Canteen|1", "|GRANDTOTAL|5" }, Rows(grid));
            Assert.Contains("<td align=\"left\">Colaba Bar</td><td>2</td>", ReportFile("525", criteria, "INVOICECOUNT*.html"));
        }

        [Fact]
        public void TheLastNDaysTokenIsReadAfterAListInTheWhereClauseAndWithoutItsSpace()
        {
            string brands = "PItem.brand in (\"Royal Malt\",\"Silver Gin\") and ";
            string nDays = brands + "voucherdate>={frndt, 2} and voucherdate<={tondt,0}";
            Assert.Equal(Rows(Grid("501", "X:Zone COL:Brand WHERE:" + Days + " " + SalesTokens)), Rows(Grid("501", "X:Zone COL:Brand WHERE:" + nDays + " " + SalesTokens)));
            Assert.Equal(Rows(Grid("525", "X:Customer COL: WHERE:" + brands + Days + " SUBTOTAL: ORDERBY: SALESMAN:")), Rows(Grid("525", "X:Customer COL: WHERE:" + nDays + " SUBTOTAL: ORDERBY: SALESMAN:")));
            // {frndt,5},{tondt,0} as the code's comment writes it
            string targets = "X:Salesman COL:Brand WHERE: FRDT:\"" + Day(-2) + "\" TODT:\"" + Day(0) + "\" ROWCOL:R TARGETON:CASES TARGETASPER:M USERID:ADMIN AREAID:";
            Assert.Equal(Rows(Grid("505", targets)), Rows(Grid("505", targets.Replace("\"" + Day(-2) + "\"", "{frndt,2}").Replace("\"" + Day(0) + "\"", "{tondt,0}"))));
        }

        [Fact]
        public void TheCriteriaEnginesWhereClauseIsAddedToAWhereClauseWithoutDates()
        {
            TestDatabase.SetSetting("CRITERIAENGINE", "True");
            try
            {
                TestMailImport report = Report("X:Zone COL:Brand WHERE: " + SalesTokens);
                report.isCriteria = " and PItem.brand = \"Silver Gin\"";
                report.CallStoredProcedure("501", "Dataset");
                Assert.True(report.DataGrid1 != null, TestDatabase.ReportLog);
                Assert.Equal(new[] { "SL", "Zone", "Silver Gin", "TOTAL" }, Columns(report.DataGrid1));
            }
            finally
            {
                TestDatabase.SetSetting("CRITERIAENGINE", "False");
            }
        }

        [Fact]
        public void AvailabilityAnalysis531RunsItsSqlAndLeavesTheNextReportItsConnection()
        {
            string query = "\"exec prCustomerWiseSales \"ADMIN\",\"" + Day(-2) + "\",\"" + Day(0) + "\"\"";
            TestMailImport report = Report(query);

            report.CallStoredProcedure("531", "Dataset");
            Assert.Equal(6, report.DataGrid1.Rows.Count);
            // its columns are named as its SQL names them
            Assert.Equal(new[] { "Area", "Customers" }, Columns(Grid("531", "\"select area as Area, count(*) as Customers from vw_customermaster group by area\"")));
            // the next report of the same instance still writes its html file
            ReportFile("525", "X:Customer COL: WHERE:" + Days + " SUBTOTAL: ORDERBY:TOTAL SALESMAN:", "INVOICECOUNT*.html", "1", report);

            Assert.Contains("Police Canteen,Royal Malt 750ml,3.00,32400.00", ReportFile("531", query, "AvailabilityAnalysis.csv", "4"));
        }

        [Fact]
        public void DashboardModeFillsDsDashBoardOrWritesTheUsersDashboardFile()
        {
            string dashboard = Path.Combine(reports, "DASHBOARD_ASM01.html");
            string[] toDataSet = {
                "500|exec prCustomerWiseSales \"@UserId\",{frmn},{tomn}",
                "501|X:Zone COL: WHERE: " + SalesTokens,
                "525|X:Zone COL: WHERE: SUBTOTAL: ORDERBY: SALESMAN:",
                "531|\"exec prCustomerWiseSales \"ASM01\",\"" + Day(0) + "\",\"" + Day(0) + "\"\"" };
            string[] toFile = {
                "503|X:Brand COL: WHERE: FRDT:" + Day(0),
                "504|X:Brand COL: WHERE: FRDT:" + Day(-2) + " TODT:" + Day(0) + " " + StockAndSalesTokens,
                "505|X:Brand COL: WHERE: FRDT:" + Day(-2) + " TODT:" + Day(0) + " ROWCOL: TARGETON:VALUE TARGETASPER:M USERID:ASM01 AREAID:" };

            foreach (string run in toDataSet)
            {
                TestMailImport report = Report(run.Substring(4), "ASM01");
                report.CallStoredProcedure(run.Substring(0, 3), "DASHBOARD");
                Assert.True(report.dsDashBoard != null && report.dsDashBoard.Tables[0].Rows.Count > 0, run);
                Assert.Null(report.DataGrid1);
            }
            foreach (string run in toFile)
            {
                File.Delete(dashboard);
                Report(run.Substring(4), "ASM01").CallStoredProcedure(run.Substring(0, 3), "DASHBOARD");
                Assert.True(File.Exists(dashboard), run);
                Assert.Contains("Royal Malt", File.ReadAllText(dashboard));
            }
            // 502 gives nothing to the dashboard
            TestMailImport purchases = Report("X:Brand COL: VALUEQTY:Q WHERE: HAVING: PURCHASEAS: DATA:", "ASM01");
            purchases.CallStoredProcedure("502", "DASHBOARD");
            Assert.Null(purchases.dsDashBoard);
            Assert.Null(purchases.DataGrid1);
        }

        [Fact]
        public void AnUnknownGroupGivesNoGridAndLogsTheProceduresMessage()
        {
            TestMailImport report = Report("X:Customer COL: WHERE: FRDT:" + Day(0));

            report.CallStoredProcedure("503", "Dataset");

            Assert.Null(report.DataGrid1);
            Assert.Contains("unknown group \"customer\": give one of zone, area, distributor, brand, itemtype, item", TestDatabase.ReportLog);
        }

        [Fact]
        public void DateHelpersGiveThePeriodsThatTheDateTokensStandFor()
        {
            // the year begins on the 1st of month FIRSTMONTH; months written day-month-year as "1-Dec-2026"
            Func<DateTime, string> date = d => d.Day + "-" + d.ToString("MMM", CultureInfo.InvariantCulture) + "-" + d.Year;
            TestDatabase.SetSetting("FIRSTMONTH", "7");
            try
            {
                TestMailImport report = new TestMailImport();
                DateTime yearStart = new DateTime(Today.Month < 7 ? Today.Year - 1 : Today.Year, 7, 1);
                DateTime monthStart = new DateTime(Today.Year, Today.Month, 1);
                DateTime sunday = Today.AddDays(-(int)Today.DayOfWeek);

                report.getCurrentYear();
                report.getPreviousYear();
                report.getCurrentMonth();
                report.getPreviousMonth();
                report.getLastNDays(5);
                report.getCurrentWeek();
                report.getPreviousWeek();

                Assert.Equal(new[] { "01-Jul-" + yearStart.Year, date(yearStart.AddYears(1).AddDays(-1)) }, new[] { report.currentYearFromDate, report.currentYearToDate });
                Assert.Equal(new[] { "01-Jul-" + (yearStart.Year - 1), date(yearStart.AddDays(-1)) }, new[] { report.PreviousFromYear, report.PreviousToYear });
                Assert.Equal(new[] { date(monthStart), date(monthStart.AddMonths(1).AddDays(-1)) }, new[] { report.currentMonthFromDate, report.currentMonthToDate });
                Assert.Equal(new[] { date(monthStart.AddMonths(-1)), date(monthStart.AddDays(-1)) }, new[] { report.PreviousFromMonth, report.PreviousToMonth });
                Assert.Equal(new[] { Day(-5), Day(0) }, new[] { report.FromNDays, report.ToNDays });
                Assert.Equal(new[] { sunday.ToString("dd-MMM-yyyy"), sunday.AddDays(6).ToString("dd-MMM-yyyy") }, new[] { report.CurrentWeekFrom, report.CurrentWeekTo });
                Assert.Equal(new[] { sunday.AddDays(-7).ToString("dd-MMM-yyyy"), sunday.AddDays(-1).ToString("dd-MMM-yyyy") }, new[] { report.PreviousWeekFrom, report.PreviousWeekTo });
            }
            finally
            {
                TestDatabase.SetSetting("FIRSTMONTH", "4");
            }
        }
    }
}
