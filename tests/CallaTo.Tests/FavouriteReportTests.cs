/*
 * Runs the form's favourite pipeline from end to end. Favourites and their users are written
 * through TestDatabase.WriteFavourites, createPostFavouriteXML picks the due ones into a
 * DataTable, and processDataUsingPostTableXML renders each into the report folder and queues mails
 * in PendingMail.xml under the mailer folder. Run chains these three steps for a test, and
 * Favourite expands a short six-field string into the nine-field line that WriteFavourites takes.
 * Report and ReportText expect exactly one file per wildcard and fail with a listing of the folder
 * otherwise. The constructor clears the files, the pending mail file and the posted rows, so each
 * test sees only its own output.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using CallaTo;
using Xunit;

namespace CallaTo.Tests
{
    // SolbeRio's favourite run: createPostFavouriteXML, then processDataUsingPostTableXML, as its Load handler joins them
    public class FavouriteReportTests
    {
        /// <summary>
        /// One row per customer with summed sale and free quantities.
        /// </summary>
        const string CustomerSales = "select c.name as \"Customer\", sum(s.salequantity) as \"Quantity\", sum(s.freequantity) as \"Free\" from sales s join customermaster c on c.id = s.customerid group by c.name";
        /// <summary>
        /// Adds a GRANDTOTAL row over all sales; the two graph-format favourites use this form.
        /// </summary>
        const string WithGrandTotal = CustomerSales + " union all select 'GRANDTOTAL', sum(salequantity), sum(freequantity) from sales";
        /// <summary>
        /// dd-MMM-yyyy in the current culture, the same text that appears in mail subjects and
        /// output names.
        /// </summary>
        static readonly string Today = DateTime.Today.ToString("dd-MMM-yyyy");

        readonly string reports = TestDatabase.Setting("REPORTPATH");
        readonly string mailer = TestDatabase.Setting("SAPLMAILERPATH");

        public FavouriteReportTests()
        {
            Directory.CreateDirectory(reports);
            foreach (string file in Directory.GetFiles(reports)) File.Delete(file);
            // File.Delete does not throw when the file is absent, only when its folder is.
            File.Delete(Path.Combine(mailer, "PendingMail.xml"));
            TestDatabase.Execute("delete from postfavouritereportmaster");
        }

        // favourite: "Id|ControlId|ReportTitle|Criteria|Format|SendMailAs", scheduled daily, never executed,
        // for user ADMIN with the given graph type and its pre-processed users
        static string Favourite(string favourite)
        {
            // Fields must not contain '|'. None of the queries used here do.
            string[] f = favourite.Split('|');
            // "41|501.000|Customer Sales|q|html|2" becomes "000000000000041|501.000|Customer
            // Sales|q|html|1|1||2": scheduled, frequency 1, no executedon, SendMailAs last.
            return string.Join("|", f[0].PadLeft(15, '0'), f[1], f[2], f[3], f[4], "1", "1", "", f[5]);
        }

        static DataTable Run(string[] favourites, string graphType = "", string preProcessedUser = null)
        {
            // Each favourite gets an ADMIN user line carrying the graph type, with 0 and 1 in the
            // last two fields.
            var users = favourites.Select(f => f.Split('|')[0].PadLeft(15, '0') + "|ADMIN|False|" + graphType + "|0|1").ToList();
            if (preProcessedUser != null)
                users.AddRange(favourites.Select(f => f.Split('|')[0].PadLeft(15, '0') + "|" + preProcessedUser + "|False||1|2"));
            TestDatabase.WriteFavourites(favourites.Select(Favourite).ToArray(), users.ToArray());
            // A fresh form selects the due favourites, and that same table is handed to the run,
            // so nothing else decides what is processed.
            DataTable posted = StartPathTests.Form().createPostFavouriteXML();
            new TestMailImport().processDataUsingPostTableXML("Excel", "", "", "", "", "", posted);
            return posted;
        }

        string Report(string name)
        {
            string[] files = Directory.GetFiles(reports, name);
            // On failure the message lists every file in the folder, to show what was written
            // instead.
            Assert.True(files.Length == 1, name + " in " + string.Join(", ", Directory.GetFiles(reports).Select(Path.GetFileName)));
            return files[0];
        }

        string ReportText(string name) { return File.ReadAllText(Report(name)); }

        XmlNodeList PendingMails()
        {
            XmlDocument xml = new XmlDocument();
            xml.Load(Path.Combine(mailer, "PendingMail.xml"));
            // Each queued mail is one PendingMailXML element.
            return xml.GetElementsByTagName("PendingMailXML");
        }

        [Fact]
        public void DueFavouriteGivesItsZippedReportAndAPendingMail()
        {
            // SendMailAs 2 is expected to zip the report before mailing it.
            DataTable posted = Run(new[] { "41|501.000|Customer Sales|" + CustomerSales + "|html|2" });

            // Exactly one posted row carries favourite 41.
            Assert.Single(posted.Rows.Cast<DataRow>(), r => (string)r["FavouriteId"] == "000000000000041");
            string zip = Report("ADMIN_Customer Sales*.zip");
            // The archive is read with DotNetZip and must hold a single html entry.
            using (Ionic.Zip.ZipFile archive = Ionic.Zip.ZipFile.Read(zip))
            {
                Ionic.Zip.ZipEntry html = archive.Entries.Single();
                Assert.EndsWith(".html", html.FileName);
                using (StreamReader reader = new StreamReader(html.OpenReader()))
                    Assert.Contains("Police Canteen", reader.ReadToEnd());
            }
            XmlElement mail = (XmlElement)PendingMails()[0];
            Assert.Equal("admin@solberio.example", mail["MailTo"].InnerText);
            Assert.Equal("Customer Sales " + Today, mail["MailSubjet"].InnerText);
            Assert.Equal("Attachment", mail["MailAs"].InnerText);
            Assert.Equal(zip, mail["MailAttachmentsPath"].InnerText);
            // The favourite's executed stamp now starts with today's date.
            Assert.Equal(1, new ImportXmlData().ReadToFavouriteReportXml().Count(f => f.ExecutedOn.StartsWith(Today)));
        }

        [Fact]
        public void ExcelFormatsWriteTheirFiles()
        {
            // Codes 1 to 5, gif and 13 map, as the assertions show, to html, xls, txt, csv, Gif,
            // Gif and xlsx. "Bar" is the graph type on each user line.
            Run(new[] {
                "51|501.000|Format Html|" + CustomerSales + "|1|1",
                "52|501.000|Format Xls|" + CustomerSales + "|2|1",
                "53|501.000|Format Txt|" + CustomerSales + "|3|1",
                "54|501.000|Format Csv|" + CustomerSales + "|4|1",
                "55|501.000|Format Graph|" + WithGrandTotal + "|5|1",
                "56|501.000|Format Gif|" + WithGrandTotal + "|gif|1",
                "57|501.000|Format Xlsx|" + CustomerSales + "|13|1" }, "Bar");

            // Numbers come out with four decimals, 96 as 96.0000.
            Assert.Contains("<td align=\"left\">Andheri Bar</td><td>96.0000</td>", ReportText("ADMIN_Format Html*.html"));
            Assert.Contains("Andheri Bar", ReportText("ADMIN_Format Xls*.xls"));
            Assert.Contains("Colaba Bar", ReportText("ADMIN_Format Txt*.txt"));
            Assert.Contains("Andheri Wine Shop,36.0000,1.0000", ReportText("ADMIN_Format Csv*.csv"));
            // Both graph outputs must begin with the GIF signature.
            Assert.StartsWith("GIF8", ReportText("ADMIN_Format Graph*.Gif"));
            Assert.StartsWith("GIF8", ReportText("ADMIN_Format Gif*.Gif"));
            // An xlsx file is a zip package, so the sheet's XML is read directly from it.
            using (System.IO.Compression.ZipArchive xlsx = System.IO.Compression.ZipFile.OpenRead(Report("ADMIN_Format Xlsx*.xlsx")))
            using (StreamReader sheet = new StreamReader(xlsx.GetEntry("xl/worksheets/sheet1.xml").Open()))
                Assert.Contains("Police Canteen", sheet.ReadToEnd());
        }

        [Fact]
        public void DashboardLayoutFormatsWriteTheirFiles()
        {
            // Formats 6 to 9 each produce an html layout of their own for these procedures.
            Run(new[] {
                "61|509.000|Status Tree|exec prCurrentSalesStatus 'ADMIN'|6|1",
                "62|527.000|Upload Status|exec prDistributorFileUploadStatus 'ADMIN','','3'|7|1",
                "63|517.000|Growth|exec prMTDYTDGrowth 'ADMIN','',''|8|1",
                "64|537.000|Status Flat|exec prCurrentSalesStatusGeneric 'ADMIN'|9|1",
                "65|501.000|Status Amp|select 'Wines & Spirits' as \"Brand\", '' as \"Pack\", 1 as \"Cases\"|6|1" });

            Assert.Contains("Toggle1(", ReportText("ADMIN_Status Tree*.html"));
            Assert.Contains(">Yes</TD>", ReportText("ADMIN_Upload Status*.html"));
            Assert.Contains("Andheri Traders", ReportText("ADMIN_Growth*.html"));
            Assert.Contains("Royal Malt TOTAL", ReportText("ADMIN_Status Flat*.html"));
            // The & in the data is escaped as &amp; in the html cell.
            Assert.Contains(">Wines &amp; Spirits</td>", ReportText("ADMIN_Status Amp*.html"));
        }

        [Fact]
        public void UploadStatusWithoutItsTextSettingStillListsTheDistributors()
        {
            // The setting is removed for this run only; finally puts it back as "Yes,No" even when
            // Run throws, so later tests see it.
            TestDatabase.Execute("delete from settings where id = 'FILEUPLOADSTATUSTEXT'");
            try { Run(new[] { "66|527.000|Upload Plain|exec prDistributorFileUploadStatus 'ADMIN','','3'|7|1" }); }
            finally { TestDatabase.SetSetting("FILEUPLOADSTATUSTEXT", "Yes,No"); }

            // Without the setting, the status cell is written with its colour but no text.
            Assert.Contains("<TD bgcolor='#00FF00'></TD>", ReportText("ADMIN_Upload Plain*.html"));
        }

        [Fact]
        public void CopyToBranchesCopyTheReportForEachListedUser()
        {
            // The copyfileto list ends in a comma; each listed name is expected to get a
            // NAME_PREPROCESSED.html copy.
            TestDatabase.Execute("insert into postfavouritereportmaster (script, format, outputfilename, mailto, copyfileto, sendmailas) values (?, 'html', 'ADMIN_Posted Copy " + Today + "', 'admin@solberio.example', 'M1_ADMIN,M1_ASM01,', '1')", CustomerSales);

            Run(new[] {
                "71|501.000|Copied|" + CustomerSales + "|xls|1",
                "72|501.000|Copied Pair|" + CustomerSales + ";" + CustomerSales + "|xls|1" }, "", "ASM01");

            Assert.Contains("Andheri Bar", ReportText("000000000000071_ASM01_PREPROCESSED.xls"));
            Assert.Contains("Andheri Bar", ReportText("000000000000072_ASM01_PREPROCESSED.xls"));
            Assert.Contains("Andheri Bar", ReportText("M1_ADMIN_PREPROCESSED.html"));
            Assert.Contains("Andheri Bar", ReportText("M1_ASM01_PREPROCESSED.html"));
            // Scalar suffices because the table holds just this one posted row.
            Assert.Equal(true, TestDatabase.Scalar("select executed from postfavouritereportmaster"));
        }

        [Fact]
        public void ReportsOfTheirOwnControlIdsHaveTheirLayouts()
        {
            Run(new[] {
                "579|579.000|Market|exec prMarketPerformanceReport 'ADMIN','" + DateTime.Today.AddDays(-60).ToString("dd-MMM-yyyy") + "','" + Today + "'|html|1",
                "586|586.000|Daily|exec prDailySalesUpdateReport 'ADMIN','" + Today + "'|html|1",
                "587|587.000|Customers|exec prCustomerWiseSales 'ADMIN','" + DateTime.Today.AddDays(-60).ToString("dd-MMM-yyyy") + "','" + Today + "'|csv|1",
                "589|589.000|Quality|exec prDistributorQualityCheck 'ADMIN',3|xls|1",
                "591|591.000|Compliance|exec prSelsalixMiniComplianceReport 'ADMIN','" + Today + "'|xls|1",
                "592|592.000|Attendance|exec prSelsalixMiniAttendanceReport 'ADMIN','" + Today + "','" + Today + "'|xls|1" }, "", "ASM01");

            string market = ReportText("ADMIN_Market*.html");
            Assert.Contains("Brand Wise Performance", market);
            Assert.Contains("Data updated till " + Today, market);
            Assert.Contains("Report in 9L", ReportText("ADMIN_Daily*.html"));
            Assert.Contains("\"Police Canteen\",\"Royal Malt 750ml\",\"3.00\"", ReportText("ADMIN_Customers*.csv"));
            Assert.Contains("Distributor Quality Check Report", ReportText("ADMIN_Quality*.xls"));
            Assert.Contains("02:30:00", ReportText("ADMIN_Compliance*.xls"));
            Assert.Contains("18:30:00", ReportText("ADMIN_Attendance*.xls"));

            // 588 runs under control 579 with two result sets: a title row, then rows whose column
            // names contain a space and an underscore.
            Run(new[] { "588|579.000|Spaced|select 'Brand Wise Performance' as \"Title\"; select 'Royal Malt' as \"Brand Name\", 2 as \"Sales_Cases\"|html|1" });
            Assert.Contains(">Royal Malt</td>", ReportText("ADMIN_Spaced*.html"));
        }

        [Fact]
        public void DumpReportOfTypeFourHoldsSalesPurchaseAndAdjustmentDumps()
        {
            // Dump type 4 over the last ten days, in format 2 (xls).
            Run(new[] { "81|501.000|Dump|exec prDumpReport 'ADMIN','4','" + DateTime.Today.AddDays(-10).ToString("dd-MMM-yyyy") + "','" + Today + "'|2|1" });

            string dump = ReportText("ADMIN_Dump*.xls");
            // A missing section gives -1, which fails the order check below before Substring can
            // be called with it.
            int sales = dump.IndexOf("Sales Dump"), purchases = dump.IndexOf("Purchase Dump"), adjustments = dump.IndexOf("Adjustment Dump");
            Assert.True(sales >= 0 && sales < purchases && purchases < adjustments, dump);
            // Each voucher is looked for only in the slice between its section heading and the
            // next one.
            Assert.Contains("S1003", dump.Substring(sales, purchases - sales));
            Assert.Contains("P2001", dump.Substring(purchases, adjustments - purchases));
            Assert.Contains("A1001", dump.Substring(adjustments));
        }

        [Fact]
        public void AuditLogReportListsTheChangesByPage()
        {
            // A change logged now, so that it falls inside today's report range.
            TestDatabase.Execute("insert into auditlog (operation, pagename, executive, logdate, mastername, oldvalue, newvalue) values ('Update', 'Customer Master', 'ADMIN', ?, 'Colaba Bar', 'Bar', 'Bar & Restaurant')", DateTime.Now);
            Run(new[] { "91|501.000|Audit|exec prSelsalixAuditLogReport '" + Today + "','" + Today + "'|xls|1" });

            string log = ReportText("ADMIN_Audit*.xls");
            Assert.Contains("Customer Master", log);
            Assert.Contains("FL2/000", log);
            // The & is escaped and the value is framed by spaces in the cell.
            Assert.Contains(" Bar &amp; Restaurant ", log);
        }

        [Fact]
        public void SmsQueueScriptGivesTheSmsReport()
        {
            // The sms table is created here when absent; it is not cleared, so rows from earlier
            // runs may remain.
            TestDatabase.Execute("create table if not exists sms (id int, mobile varchar(20), message varchar(100))");
            TestDatabase.Execute("insert into sms values (1, '9800000001', 'Stock low at Andheri')");

            Run(new[] { "93|500.000|Sms Queue|SELECT * FROM SMS order by id|html|1" });

            // This script writes to the fixed name SMSReport.csv, not to a name built from the
            // favourite title.
            Assert.Contains("1,9800000001,Stock low at Andheri", ReportText("SMSReport.csv"));
        }

        [Fact]
        public void AFailingScriptSkipsOnlyItsRow()
        {
            // The broken row comes first, so the working one must run after a failure.
            Run(new[] {
                "95|501.000|Broken|select nosuchcolumn from sales|1|1",
                "96|501.000|Working|" + CustomerSales + "|1|1" });

            Assert.Contains("Andheri Bar", ReportText("ADMIN_Working*.html"));
            Assert.Empty(Directory.GetFiles(reports, "ADMIN_Broken*"));
            // Only the working favourite queues a mail.
            Assert.Single(PendingMails().Cast<XmlElement>(), m => m["MailSubjet"].InnerText.StartsWith("Working"));
            Assert.Contains("nosuchcolumn", TestDatabase.ReportLog);
        }

        [Fact]
        public void OnlyScheduledFavouritesThatAreDueArePosted()
        {
            // Line fields: id, control, title, criteria, format, scheduled, frequency, executedon,
            // SendMailAs.
            string yesterday = DateTime.Today.AddDays(-1).ToString("dd-MMM-yyyy") + " 10:00";
            string fourDaysAgo = DateTime.Today.AddDays(-4).ToString("dd-MMM-yyyy") + " 10:00";
            TestDatabase.WriteFavourites(new[] {
                    "000000000000001|501.000|Daily|select 1|1|1|1|" + yesterday + "|2",
                    "000000000000002|501.000|Weekly|select 1|1|1|2|" + fourDaysAgo + "|2",
                    "000000000000003|501.000|Weekly New|select 1|1|1|2||2",
                    "000000000000004|501.000|Not Scheduled|select 1|1|0|1||2",
                    "000000000000005|501.000|No Frequency|select 1|1|1|0||2",
                    "000000000000006|501.000|Today Already|select 1|1|1|1|" + Today + " 00:01|2" },
                new[] { "000000000000001|ADMIN|False||0|1", "000000000000002|ADMIN|False||0|1", "000000000000003|ADMIN|False||0|1",
                        "000000000000004|ADMIN|False||0|1", "000000000000005|ADMIN|False||0|1", "000000000000006|ADMIN|False||0|1" });

            DataTable posted = StartPathTests.Form().createPostFavouriteXML();

            // 1 (frequency 1, sent yesterday) and 3 (never sent) are posted, in id order. 2
            // (frequency 2, four days ago), 4 (not scheduled), 5 (frequency 0) and 6 (sent today)
            // are not.
            Assert.Equal(new[] { "000000000000001", "000000000000003" }, posted.Rows.Cast<DataRow>().Select(r => (string)r["FavouriteId"]).ToArray());
        }
    }
}
