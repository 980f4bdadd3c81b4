/*
 * Checks the favourite-report runs of TestMailImport against the test database. The constructor
 * empties the report folder and the favourite tables. Each test then seeds rows through Favourites
 * or plain SQL, calls one run method, and checks the files in the report folder, the executedon
 * stamps, the new mail files and the report log. Favourites turns short pipe-separated strings
 * into favouritereport and favouritereportusers rows. ExecutedOn reads a stamp back as a
 * yyyy-MM-dd string so it can be compared with today. Since xUnit builds a new instance for each
 * test, every test starts from this cleared state.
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
    // CallaTo's own favourite runs: processData, processDataRecent, processDataUsingPostTable,
    // PreProcessReport, execDashBoard, executeAreaLevelStoredProcedure
    public class FavouriteProcessingTests
    {
        /// <summary>
        /// The folder named by the REPORTPATH setting; every file assertion below searches it by
        /// name pattern.
        /// </summary>
        readonly string reports = TestDatabase.Setting("REPORTPATH");

        public FavouriteProcessingTests()
        {
            // Created first because Directory.GetFiles throws on a folder that does not exist.
            Directory.CreateDirectory(reports);
            // Emptied so that the Single and Empty counts below see only the files this test
            // writes.
            foreach (string file in Directory.GetFiles(reports)) File.Delete(file);
            // The user rows, which point at favourites by favouriteid, are removed before the
            // favourites themselves.
            TestDatabase.Execute("delete from favouritereportusers");
            TestDatabase.Execute("delete from favouritereport");
            // Posted rows pile up with each run, so they are cleared to keep the counts in later
            // tests exact.
            TestDatabase.Execute("delete from postfavouritereportmaster");
        }

        // "id|controlid|title|criteria|action|frequency|days since executed ('' never)|dashboard users"
        static void Favourites(params string[] favourites)
        {
            foreach (string favourite in favourites)
            {
                // Split keeps empty fields, so "11|506|Daily Status||1|1|1|" gives eight fields:
                // criteria f[3] is "", days f[6] is "1", and the trailing dashboard users f[7] is
                // "".
                string[] f = favourite.Split('|');
                // The id is padded to 15 characters ("11" becomes 13 zeros then 11), matching the
                // ids used elsewhere. Only the executedon expression is spliced into the SQL: no
                // days gives null, "7" gives current_date - 7. All other values go in as
                // parameters.
                TestDatabase.Execute("insert into favouritereport (id, controlid, userid, reporttitle, criteria, format, action, frequency, executedon) values (?, ?, 'ADMIN', ?, ?, '1', ?, ?, " +
                    (f[6] == "" ? "null" : "current_date - " + f[6]) + ")", f[0].PadLeft(15, '0'), f[1], f[2], f[3], f[4], f[5]);
                // Every favourite gets its owner ADMIN as an ordinary, non-dashboard user.
                TestDatabase.Execute("insert into favouritereportusers (favouriteid, userid) values (?, 'ADMIN')", f[0].PadLeft(15, '0'));
                // An empty user list splits to a single "", which the filter drops; "ASM01,SM01"
                // adds two dashboard rows.
                foreach (string user in f[7].Split(',').Where(u => u != ""))
                    TestDatabase.Execute("insert into favouritereportusers (favouriteid, userid, isdashboard) values (?, ?, true)", f[0].PadLeft(15, '0'), user);
            }
        }

        static string ExecutedOn(string id)
        {
            // to_char returns the date as text, so the comparison does not depend on time of day
            // or culture. A null stamp comes back as DBNull.
            object value = TestDatabase.Scalar("select to_char(executedon, 'YYYY-MM-DD') from favouritereport where id = ?", id.PadLeft(15, '0'));
            // A favourite that was never run compares as "".
            return value == DBNull.Value ? "" : (string)value;
        }

        /// <summary>
        /// Favourites 11, 12, 15, 16, 17 and 18 are expected to be stamped. 13 was already stamped
        /// today, and 14 has 0 in its action field.
        /// </summary>
        [Fact]
        public void ProcessDataRunsTheDueScheduledFavouritesMailsAndStampsThem()
        {
            // a favourite is due after its frequency in days since it was last sent, or when it never was
            Favourites("11|506|Daily Status||1|1|1|", "12|507|Weekly Mtd||1|2|7|", "13|538|Sent Today||1|1|0|", "14|539|Not Scheduled||0|1||",
                "15|509|New Daily||1|1||", "16|513|Monthly Targets||1|4|35|", "17|510|Quarterly Availability||1|5|91|",
                "18|513|Half Yearly Targets||1|6|365|");
            // A snapshot of the mail files already there, so that Except below isolates the mails
            // of this run.
            string[] before = MailTests.Mails();

            // In Excel mode with no user and no favourite id, the call chooses the due favourites
            // itself.
            new TestMailImport().processData("Excel", "", "", 0, "", "", "");

            string today = DateTime.Today.ToString("yyyy-MM-dd");
            // 13 is left out because its seeded stamp is already today, so checking it would prove
            // nothing.
            Assert.Equal(new[] { today, today, today, today, today, today }, new[] { ExecutedOn("11"), ExecutedOn("12"), ExecutedOn("15"), ExecutedOn("16"), ExecutedOn("17"), ExecutedOn("18") });
            // each mail carries its report zipped (SendMailAs 2)
            string[] mails = MailTests.Mails().Except(before).Select(File.ReadAllText).ToArray();
            // One new mail for each of the six stamped favourites.
            Assert.Equal(6, mails.Length);
            Assert.All(mails, mail => Assert.Contains(".zip\"", mail));
            // Files are matched by report name, not by the favourite titles Daily Status and
            // Weekly Mtd.
            Assert.Single(Directory.GetFiles(reports, "*Distributor Status*.html"));
            Assert.Single(Directory.GetFiles(reports, "*MTD Report*.html"));
            Assert.Empty(Directory.GetFiles(reports, "*NewParty*"));
            Assert.Empty(Directory.GetFiles(reports, "*ClosedParty*"));
            Assert.Contains("sendMail ### Mail Send Successfully", TestDatabase.ReportLog);
        }

        [Fact]
        public void AFailingReportLetsTheOthersRun()
        {
            // Favourite 21 comes first and its UNBILLED criteria makes its report fail; 22 is
            // seeded after it.
            Favourites("21|544|Broken Criteria|UNBILLED|1|1|1|", "22|506|Daily Status||1|1|1|");

            new TestMailImport().processData("Excel", "", "", 0, "", "", "");

            Assert.Single(Directory.GetFiles(reports, "*Distributor Status*.html"));
            // 22 is still written and stamped even though 21 failed before it.
            Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd"), ExecutedOn("22"));
        }

        [Fact]
        public void DatasetModeGivesTheSavedCriteriaTheDateRangeOfTheOption()
        {
            // Action 0 means the favourite is not scheduled, but Dataset mode runs it by id
            // anyway. The {frmn} token is what the option rewrites.
            Favourites("31|512|Schemes|SCHEME:voucherdate>={frmn} and voucherdate<={tomn}|0|0||");
            // tokens[option] is the start token expected for that option. Index 4, "{frndt, 5}",
            // takes its 5 from the fifth argument, which is passed as "5" on every pass.
            string[] tokens = { "{frmn}", "{fryr}", "{frpmn}", "{frpyr}", "{frndt, 5}", "{frwk}", "{frpwk}" };
            for (int option = 0; option < tokens.Length; option++)
            {
                TestMailImport tmi = new TestMailImport();
                tmi.processData("Dataset", "ADMIN", "000000000000031", option, "5", "", "");
                // Only the start token is checked in full; the end is checked up to its opening
                // brace.
                Assert.StartsWith("SCHEME:voucherdate>=" + tokens[option] + " and voucherdate<={", tmi.Criteria);
            }
            TestMailImport range = new TestMailImport();
            // Option 8 takes the two explicit dates, which end up in double quotes and followed by
            // a space, as the exact string below shows.
            range.processData("Dataset", "ADMIN", "000000000000031", 8, "", "01-Jan-2001", "31-Jan-2001");
            Assert.Equal("SCHEME:voucherdate>=\"01-Jan-2001\"  and voucherdate<=\"31-Jan-2001\" ", range.Criteria);
            // No rows fall in that range, so the grid is empty.
            Assert.Empty(range.DataGrid1.Rows);
            // a date that is no date is logged as such, and the call returns
            new TestMailImport().processData("Dataset", "ADMIN", "000000000000031", 8, "", "32-Jan-2001", "31-Jan-2001");
            Assert.Contains("ProcessData ### Invalid date: 32-Jan-2001", TestDatabase.ReportLog);

            TestMailImport month = new TestMailImport();
            // Option 0 over the current month gives two customers. Cast<DataRow> is needed because
            // DataRowCollection is not generic.
            month.processData("Dataset", "ADMIN", "000000000000031", 0, "", "", "");
            Assert.Equal(new[] { "Andheri Wine Shop", "Colaba Bar" }, month.DataGrid1.Rows.Cast<DataRow>().Select(r => (string)r["Customer"]).ToArray());

            // a criteria without FRDT (none at all, or words only) gets no date token
            Favourites("32|506|Status||0|0||", "33|539|Closed|CLOSED PARTIES|0|0||");
            TestMailImport status = new TestMailImport();
            status.processData("Dataset", "ADMIN", "000000000000032", 0, "", "", "");
            // The favourite has no criteria at all, yet it still runs and fills two rows.
            Assert.Equal(2, status.DataGrid1.Rows.Count);
            TestMailImport closed = new TestMailImport();
            closed.processData("Dataset", "ADMIN", "000000000000033", 0, "", "", "");
            // Words-only criteria come back unchanged.
            Assert.Equal("CLOSED PARTIES", closed.Criteria);
        }

        [Fact]
        public void ProcessDataRecentRunsARecentReport()
        {
            // Recent reports live in their own table, cleared here because the constructor does
            // not touch it.
            TestDatabase.Execute("delete from recentreport");
            TestDatabase.Execute("insert into recentreport (id, userid, controlid, reporttitle, criteria) values ('000000000000041', 'ADMIN', 512, 'Schemes', 'SCHEME:voucherdate>={fryr} and voucherdate<={toyr}')");

            TestMailImport tmi = new TestMailImport();
            tmi.processDataRecent("Dataset", "ADMIN", "000000000000041", 0, "", "", "");

            // The stored {fryr} is rewritten to option 0's {frmn}.
            Assert.StartsWith("SCHEME:voucherdate>={frmn}", tmi.Criteria);
            Assert.Equal(2, tmi.DataGrid1.Rows.Count);

            // one without criteria gets no date token
            TestDatabase.Execute("insert into recentreport (id, userid, controlid, reporttitle, criteria) values ('000000000000042', 'ADMIN', 506, 'Status', '')");
            TestMailImport status = new TestMailImport();
            status.processDataRecent("Dataset", "ADMIN", "000000000000042", 0, "", "", "");
            Assert.Equal(2, status.DataGrid1.Rows.Count);

            // in Excel mode it writes the report's file
            TestDatabase.ClearMailLogs();
            // The same recent report run in Excel mode writes a file instead of filling the grid.
            new TestMailImport().processDataRecent("Excel", "ADMIN", "000000000000042", 0, "", "", "");
            Assert.Single(Directory.GetFiles(reports, "*Distributor Status*"));

            // 505 with the current month: its dates become the month's tokens
            TestDatabase.Execute("insert into recentreport (id, userid, controlid, reporttitle, criteria) values ('000000000000043', 'ADMIN', 505, 'Targets', ?)",
                "X:Salesman COL:Brand WHERE: FRDT:\"01-Jan-2001\" TODT:\"31-Jan-2001\" ROWCOL:R TARGETON:CASES TARGETASPER:M USERID:ADMIN AREAID:");
            TestMailImport targets = new TestMailImport();
            targets.processDataRecent("Dataset", "ADMIN", "000000000000043", 0, "", "", "");
            // The 505 report ends with a GRANDTOTAL row in its Salesman column.
            Assert.Equal("GRANDTOTAL", targets.DataGrid1.Rows.Cast<DataRow>().Last()["Salesman"]);
        }

        [Fact]
        public void PostTableRunMarksItsRowsAndPostsTheDueFavouritesForTheNext()
        {
            // A posted row that is not yet executed; the doubled quote is SQL's escape for '
            // inside a literal.
            TestDatabase.Execute("insert into postfavouritereportmaster (script, format, outputfilename, mailto, sendmailas) values ('exec prDistributorStatus ''ADMIN''', 'html', 'ADMIN_Posted Status', 'admin@solberio.example', '1')");
            Favourites("51|506|Next Status|exec prDistributorStatus 'ADMIN'|1|1|1|");
            TestDatabase.ClearMailLogs();

            new TestMailImport().processDataUsingPostTable("Excel", "", "", "", "", "");

            // The posted row is marked executed after its file is written.
            Assert.Equal(true, TestDatabase.Scalar("select executed from postfavouritereportmaster where outputfilename = 'ADMIN_Posted Status'"));
            Assert.Single(Directory.GetFiles(reports, "ADMIN_Posted Status*"));
            // Exactly one unexecuted row with favourite 51's script remains. This is the due
            // favourite posted for the next run, not the row seeded above.
            Assert.Equal(1L, TestDatabase.Scalar("select count(*) from postfavouritereportmaster where not executed and script = 'exec prDistributorStatus ''ADMIN'''"));
            Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd"), ExecutedOn("51"));
            // The run also posts two rows whose output name contains Upload Snapshot For.
            Assert.Equal(2L, TestDatabase.Scalar("select count(*) from postfavouritereportmaster where outputfilename like '%Upload Snapshot For%'"));
        }

        [Fact]
        public void PreProcessReportWritesTheCopiesOfItsUsers()
        {
            // The fifth field of the user rows is 1 for 061 and 0 for 062; only 061 is expected to
            // get a pre-processed file.
            TestDatabase.WriteFavourites(new[] { "000000000000061|506.000|Status||1|0|0||2", "000000000000062|507.000|Mtd||1|0|0||2" },
                new[] { "000000000000061|ASM01|False||1|1", "000000000000062|ASM01|False||0|1" });
            frmSelsalixFavoriteReport form = StartPathTests.Form();
            // Called first to fill the form's private dtFav and dtFavUsers fields, which are then
            // read by reflection. A renamed field makes GetField return null, and the lambda then
            // throws.
            form.createPostFavouriteXML();
            Func<string, DataTable> table = name => (DataTable)typeof(frmSelsalixFavoriteReport).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

            new TestMailImport().PreProcessReport(table("dtFav"), table("dtFavUsers"));

            // Pre-processed files are named id_user_PREPROCESSED.html.
            Assert.Contains("Andheri Traders", File.ReadAllText(Path.Combine(reports, "000000000000061_ASM01_PREPROCESSED.html")));
            Assert.Empty(Directory.GetFiles(reports, "000000000000062*"));
        }

        [Fact]
        public void DashboardRefreshWritesTheDashboardOfEveryDashboardUser()
        {
            // ASM01 and SM01 are dashboard users of favourite 71, besides its owner ADMIN.
            Favourites("71|509|Current Sales||0|0||ASM01,SM01");

            new TestMailImport().execDashBoard();

            string owner = File.ReadAllText(Path.Combine(reports, "DASHBOARD_ADMIN.html"));
            Assert.Contains("North Zone", owner);
            // Each dashboard user's file matches the owner's apart from surrounding whitespace.
            Assert.Equal(owner.Trim(), File.ReadAllText(Path.Combine(reports, "DASHBOARD_ASM01.html")).Trim());
            Assert.Equal(owner.Trim(), File.ReadAllText(Path.Combine(reports, "DASHBOARD_SM01.html")).Trim());
        }

        [Fact]
        public void AreaLevelMasterIsRefreshedFromTheAreaTree()
        {
            TestDatabase.Execute("delete from arealevelmaster");

            new TestMailImport().executeAreaLevelStoredProcedure();

            Assert.Equal("North Zone", TestDatabase.Scalar("select zone from arealevelmaster where areaid = '000000000001111'"));
            // The whole table is rebuilt from the area tree, giving seven rows.
            Assert.Equal(7L, TestDatabase.Scalar("select count(*) from arealevelmaster"));
        }
    }
}
