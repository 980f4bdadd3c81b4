using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using CallaTo;
using SolbeRio;
using Xunit;

namespace CallaTo.Tests
{
    public class StartPathTests
    {
        public StartPathTests()
        {
            TestDatabase.WriteFavourites(new string[0], new string[0]);
        }

        // the form as its Load handler leaves it before createPostFavouriteXML: ConString read from the
        // config, conn opened with it
        internal static frmSelsalixFavoriteReport Form()
        {
            frmSelsalixFavoriteReport form = new frmSelsalixFavoriteReport();
            System.Data.Odbc.OdbcConnection conn = new System.Data.Odbc.OdbcConnection(TestDatabase.ConnectionString);
            conn.Open();
            typeof(frmSelsalixFavoriteReport).GetField("ConString", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(form, TestDatabase.ConnectionString);
            typeof(frmSelsalixFavoriteReport).GetField("conn", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(form, conn);
            return form;
        }

        [Fact]
        public void ScheduledRunStartsLogsAndEndsByItself()
        {
            string bin = Path.GetDirectoryName(typeof(frmSelsalixFavoriteReport).Assembly.Location);
            string folder = Path.Combine(Path.GetTempPath(), "solberio-run-" + Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(folder, "treeImgs"));
            foreach (string file in new[] { "SolbeRio.exe", "CallaTo.dll", "DotNetZip.dll", "Microsoft.Office.Interop.Excel.dll" })
                File.Copy(Path.Combine(bin, file), Path.Combine(folder, file));
            File.Copy(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, Path.Combine(folder, "SolbeRio.exe.config"));
            int logLength = TestDatabase.FavouriteLog.Length;

            ProcessStartInfo start = new ProcessStartInfo("mono", "SolbeRio.exe") { WorkingDirectory = folder, UseShellExecute = false };
            using (Process run = Process.Start(start))
                Assert.True(run.WaitForExit(120000), "SolbeRio did not end by itself");

            string log = TestDatabase.FavouriteLog.Substring(logLength);
            int started = log.IndexOf("SolbeRio started"), ended = log.IndexOf("SolbeRio ended");
            Assert.True(started >= 0 && ended > started, log);
            Assert.DoesNotContain("Error", log.Substring(started, ended - started));
        }

        [Fact]
        public void NewTestMailImportReadsItsSettingsAndCreatesTheReportFolder()
        {
            string reports = TestDatabase.Setting("REPORTPATH");
            if (Directory.Exists(reports)) Directory.Delete(reports, true);

            TestMailImport tmi = new TestMailImport();

            Assert.Equal(reports, tmi.DashBoardPath);
            Assert.Equal(int.Parse(TestDatabase.Setting("FIRSTMONTH")), tmi.FirstMonth);
            Assert.True(Directory.Exists(reports));
        }

        [Fact]
        public void ImportXmlDataReadsTheFavouriteFilesOfTheMailerFolder()
        {
            TestDatabase.WriteFavourites(new[] { "000000000000004|501.000|Sales|select 1|1|1|2|01-Dec-2026 10:00|2" },
                new[] { "000000000000004|U001|False||0|1", "000000000000004|U002|True|Bar|0|2" });

            ImportXmlData xml = new ImportXmlData();
            var favourites = xml.ReadToFavouriteReportXml();
            var users = xml.ReadToFavouriteReportUsersXml();

            Assert.Single(favourites);
            Assert.Equal("501.000", favourites[0].ControlId);
            Assert.Equal("01-Dec-2026 10:00", favourites[0].ExecutedOn);
            Assert.Equal(2, users.Count);
            Assert.Equal("Bar", users[1].GraphType);
        }

        [Fact]
        public void CreatePostFavouriteXmlReturnsWhatPrPostFavouriteReportGivesBack()
        {
            TestDatabase.WriteFavourites(new[] { "000000000000004|579.000|Market Performance|exec prX|4|1|1||2" },
                new[] { "000000000000004|SM01|False||0|1" });

            DataTable posted = Form().createPostFavouriteXML();

            Assert.Single(posted.Rows);
            DataRow row = posted.Rows[0];
            Assert.Equal("000000000000004", row["FavouriteId"]);
            Assert.Equal("exec prX", row["script"]);
            Assert.Equal("sm01@solberio.example", row["mailto"]);
            Assert.Equal("SM01_Market Performance " + DateTime.Today.ToString("dd-MMM-yyyy"), row["OutputFileName"]);
            Assert.Equal("579.000", row["ControlId"].ToString());
            Assert.False((bool)row["Executed"]);
        }

        [Fact]
        public void DatabaseErrorsReachTheCodeAsItsExceptions()
        {
            // ODBC: ReturnScaler catches the OdbcException, logs it and answers ""
            TestMailImport tmi = new TestMailImport();
            Assert.Equal("", tmi.ReturnScaler(TestDatabase.ConnectionString, "select nosuchcolumn from settings"));
            Assert.Contains("nosuchcolumn", TestDatabase.ReportLog);

            // SqlClient: prPostFavouriteReport fails on a favourite whose ExecutedOn is no date; the form logs the SqlException
            TestDatabase.WriteFavourites(new[] { "000000000000004|501.000|Sales|select 1|1|1|1|no date|2" },
                new[] { "000000000000004|SM01|False||0|1" });

            DataTable posted = Form().createPostFavouriteXML();

            Assert.Empty(posted.Rows);
            Assert.Contains("Error While Creating Favourite Xml", TestDatabase.FavouriteLog);
            Assert.Contains("no date", TestDatabase.FavouriteLog);
        }
    }
}
