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
            // Every test starts with no favourites; a test that writes its own or breaks the file
            // is reset by the next one.
            TestDatabase.WriteFavourites(new string[0], new string[0]);
        }

        // the form as its Load handler leaves it before createPostFavouriteXML: ConString read from the
        // config, conn opened with it
        internal static frmSelsalixFavoriteReport Form()
        {
            // The Load handler is not run; the two private fields it would set are filled by
            // reflection, and a rename in the form makes GetField answer null and SetValue throw.
            frmSelsalixFavoriteReport form = new frmSelsalixFavoriteReport();
            System.Data.Odbc.OdbcConnection conn = new System.Data.Odbc.OdbcConnection(TestDatabase.ConnectionString);
            conn.Open();
            typeof(frmSelsalixFavoriteReport).GetField("ConString", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(form, TestDatabase.ConnectionString);
            typeof(frmSelsalixFavoriteReport).GetField("conn", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(form, conn);
            return form;
        }

        // runs SolbeRio.exe as start.sh does, from a new working folder, and gives what it added to the favourite log
        static string RunProgram()
        {
            string bin = Path.GetDirectoryName(typeof(frmSelsalixFavoriteReport).Assembly.Location);
            string folder = Path.Combine(Path.GetTempPath(), "solberio-run-" + Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(folder, "treeImgs"));
            foreach (string file in new[] { "SolbeRio.exe", "CallaTo.dll", "DotNetZip.dll", "Microsoft.Office.Interop.Excel.dll" })
                File.Copy(Path.Combine(bin, file), Path.Combine(folder, file));
            // The test host's own config goes along as SolbeRio.exe.config, so the program reads
            // the same settings and database.
            File.Copy(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, Path.Combine(folder, "SolbeRio.exe.config"));
            // Only the log text written after this point is returned.
            int logLength = TestDatabase.FavouriteLog.Length;

            ProcessStartInfo start = new ProcessStartInfo("mono", "SolbeRio.exe") { WorkingDirectory = folder, UseShellExecute = false };
            using (Process run = Process.Start(start))
                Assert.True(run.WaitForExit(120000), "SolbeRio did not end by itself");
            return TestDatabase.FavouriteLog.Substring(logLength);
        }

        [Fact]
        public void ScheduledRunStartsLogsAndEndsByItself()
        {
            string log = RunProgram();
            int started = log.IndexOf("SolbeRio started"), ended = log.IndexOf("SolbeRio ended");
            Assert.True(started >= 0 && ended > started, log);
            // Only the text between the two marks is searched, so anything logged before the start
            // or after the end does not count.
            Assert.DoesNotContain("Error", log.Substring(started, ended - started));
        }

        [Fact]
        public void ScheduledRunEndsByItselfWhenAStepFails()
        {
            // an empty favourites file: createPostFavouriteXML gives no table, and the Load handler fails on it
            File.WriteAllText(Path.Combine(TestDatabase.Setting("SAPLMAILERPATH"), "FavouriteReport.xml"), "");
            string log = RunProgram();
            // Reset before the assert so the empty file does not outlast a failing test.
            TestDatabase.WriteFavourites(new string[0], new string[0]);
            Assert.Contains("frmSelsalixFavoriteReport_Load", log);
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

            // Form() skips Load, so createPostFavouriteXML runs straight on the favourites just
            // written.
            DataTable posted = Form().createPostFavouriteXML();

            Assert.Empty(posted.Rows);
            Assert.Contains("Error While Creating Favourite Xml", TestDatabase.FavouriteLog);
            Assert.Contains("no date", TestDatabase.FavouriteLog);
        }
    }
}
