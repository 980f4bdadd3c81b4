/*
 * Checks three mail paths of the test mail importer. A posted favourite report is run, zipped and
 * sent to the SMTP server, which keeps each accepted message as an .eml file. Refused or malformed
 * sends return false and are written to the report log. The password mail is appended to
 * PendingMail.xml in the SAPLMAILERPATH folder instead of being sent. Facts find their own
 * messages by comparing the folder's file list before and after, so earlier mails need not be
 * deleted.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using CallaTo;
using Ionic.Zip;
using Xunit;

namespace CallaTo.Tests
{
    // Mail: sendMail through the mail server stand-in (stubs/smtp, which keeps each mail under <run>/smtp/),
    // sendMailAboutPassword into the pending-mail XML, Zip
    public class MailTests
    {
        /// <summary>
        /// SOLBERIO_RUN chooses the run folder, with /tmp/solberio when it is unset.
        /// </summary>
        static readonly string MailFolder = Path.Combine(Environment.GetEnvironmentVariable("SOLBERIO_RUN") ?? "/tmp/solberio", "smtp");
        /// <summary>
        /// The report's query totals sale quantity per customer name, and its HTML output is
        /// expected to show Police Canteen.
        /// </summary>
        const string CustomerSales = "select c.name as \"Customer\", sum(s.salequantity) as \"Quantity\" from sales s join customermaster c on c.id = s.customerid group by c.name";

        /// <summary>
        /// Full paths, so Except can compare the lists taken before and after a send.
        /// </summary>
        internal static string[] Mails() { return Directory.GetFiles(MailFolder, "*.eml"); }

        // the mail kept since `before` whose envelope goes to `to`
        static string MailTo(string[] before, string to)
        {
            // A mail matches only on an envelope line that is exactly this address followed by
            // CRLF, so an address that merely starts with it does not count.
            string[] mails = Mails().Except(before).Select(File.ReadAllText).Where(m => m.Contains("X-Rcpt-To: " + to + "\r\n")).ToArray();
            // Exactly one mail must match, and the failure message gives the count found.
            Assert.True(mails.Length == 1, mails.Length + " mails to " + to);
            return mails[0];
        }

        // the base64 body of the MIME part with this attachment file name
        static byte[] Attachment(string mail, string fileName)
        {
            int part = mail.IndexOf("filename=\"" + fileName + "\"");
            Assert.True(part > 0, fileName + " not attached");
            // The part's body starts after the first blank line (CRLF CRLF) following its filename
            // header. It ends at the next CRLF followed by '--', the boundary line. Line breaks
            // inside the base64 are allowed, since FromBase64String skips white space.
            int start = mail.IndexOf("\r\n\r\n", part) + 4;
            return Convert.FromBase64String(mail.Substring(start, mail.IndexOf("\r\n--", start) - start));
        }

        [Fact]
        public void PostedReportIsMailedWithItsZipAttached()
        {
            // Only this report is left in the post table, so the run mails exactly one message.
            TestDatabase.Execute("delete from postfavouritereportmaster");
            // With format html and sendmailas '2', the report arrives as a zip holding the HTML
            // file. The subject is the output name without its ADMIN_ part.
            TestDatabase.Execute("insert into postfavouritereportmaster (script, format, outputfilename, mailto, sendmailas) values (?, 'html', 'ADMIN_Mailed Sales', 'boss@solberio.example', '2')", CustomerSales);
            string[] before = Mails();
            TestDatabase.ClearMailLogs();

            // The call passes 'Excel', yet the attachment is still the html report the table asks
            // for.
            new TestMailImport().processDataUsingPostTable("Excel", "", "", "", "", "");

            string mail = MailTo(before, "boss@solberio.example");
            Assert.Contains("X-Mail-From: reports@solberio.example\r\n", mail);
            Assert.Contains("Subject: Mailed Sales\r\n", mail);
            // The attachment is opened in memory, and Single requires the zip to hold exactly one
            // entry.
            using (ZipFile zip = ZipFile.Read(new MemoryStream(Attachment(mail, "ADMIN_Mailed Sales.zip"))))
            {
                ZipEntry report = zip.Entries.Single();
                Assert.Equal("ADMIN_Mailed Sales.html", report.FileName);
                using (StreamReader reader = new StreamReader(report.OpenReader()))
                    Assert.Contains("<td align=\"left\">Police Canteen</td>", reader.ReadToEnd());
            }
            Assert.Contains("Post Favourite  ### Mail Send SuccessFully", TestDatabase.ReportLog);
        }

        [Fact]
        public void MailThatCannotGoIsLoggedAndFalse()
        {
            TestMailImport mailer = new TestMailImport();
            string[] before = Mails();
            // A wrong password makes the server refuse the login. The finally block restores
            // 'reports' even if the assertion fails, so later facts can still send.
            TestDatabase.SetSetting("SMTPPASSWORD", "wrong");
            try
            {
                Assert.False(mailer.sendMail("boss@solberio.example", "", "Refused"));
            }
            finally
            {
                TestDatabase.SetSetting("SMTPPASSWORD", "reports");
            }
            // An address without '@' fails as a malformed address, with the .NET format error
            // checked below.
            Assert.False(mailer.sendMail("boss at solberio", "", "Malformed"));

            // Neither attempt left a mail file.
            Assert.Empty(Mails().Except(before));
            // Each failure is logged as 'Error Sending Mail 100' followed by the error text: the
            // server's 535 reply for the password, the address-format message for the address.
            Assert.Contains("Error Sending Mail 100  ### 535 5.7.8 Authentication credentials invalid", TestDatabase.ReportLog);
            Assert.Contains("Error Sending Mail 100  ### The specified string is not in the form required for an e-mail address.", TestDatabase.ReportLog);
        }

        [Fact]
        public void PasswordMailIsQueuedInThePendingMailXml()
        {
            string mailer = TestDatabase.Setting("SAPLMAILERPATH");
            // Deleting first leaves exactly one PendingMailXML element to find, and File.Delete
            // does not throw when the file is absent.
            File.Delete(Path.Combine(mailer, "PendingMail.xml"));

            Assert.True(new TestMailImport().sendMailAboutPassword("sm01@solberio.example", "S3cret!", "Sales Man 1", "SM01"));

            XmlDocument xml = new XmlDocument();
            xml.Load(Path.Combine(mailer, "PendingMail.xml"));
            // The element names, MailSubjet included, are read exactly as the XML writes them.
            XmlElement mail = (XmlElement)xml.GetElementsByTagName("PendingMailXML").Cast<XmlNode>().Single();
            Assert.Equal("reports@solberio.example", mail["MailFrom"].InnerText);
            Assert.Equal("sm01@solberio.example", mail["MailTo"].InnerText);
            Assert.Equal("User Registration for SolbeRio Sales", mail["MailSubjet"].InnerText);
            // The body is HTML, with the user's name, user name and password in bold.
            Assert.Equal("Dear <b>Sales Man 1 of SolbeRio Sales,</b> Your User Name : <b>SM01</b>  and Password : <b>S3cret!</b>.", mail["MailBody"].InnerText);
            Assert.Equal("BODY", mail["MailAs"].InnerText);
        }
    }
}
