using System.IO;
using System.Xml;
using CallaTo;
using Xunit;

namespace CallaTo.Tests
{
    public class ImportXmlDataTests
    {
        [Fact]
        public void PendingMailIsAddedAndFavouriteExecutedOnIsUpdated()
        {
            string folder = Path.Combine(Path.GetTempPath(), "callato-xml-" + Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "FavouriteReport.xml"),
                "<DocumentElement><FavouriteReport><Id>000000000000007</Id><ExecutedOn>01-Jan-2026 10:00</ExecutedOn></FavouriteReport>" +
                "<FavouriteReport><Id>000000000000008</Id><ExecutedOn>01-Jan-2026 10:00</ExecutedOn></FavouriteReport></DocumentElement>");
            ImportXmlData xml = new ImportXmlData();

            ImportXmlData.PendingMailXML mail = new ImportXmlData.PendingMailXML();
            mail.ID = "1";
            mail.MailTo = "a@example.com";
            mail.MailAttachmentsPath = "/reports/Sales.zip";
            Assert.True(xml.insertXmlNodePendingMail(folder, mail));
            mail.ID = "2";
            Assert.True(xml.insertXmlNodePendingMail(folder, mail));

            ImportXmlData.FavouriteReport fav = new ImportXmlData.FavouriteReport();
            fav.Id = "000000000000008";
            fav.ExecutedOn = "10-Dec-2026 19:30";
            Assert.True(xml.updateXmlNodeFavouriteReport(folder, fav));
            fav.Id = "000000000000000";
            Assert.False(xml.updateXmlNodeFavouriteReport(folder, fav));

            XmlDocument pending = new XmlDocument();
            pending.Load(Path.Combine(folder, ImportXmlData.PendingMailFile));
            XmlNodeList mails = pending.GetElementsByTagName("PendingMailXML");
            Assert.Equal(2, mails.Count);
            Assert.Equal("2", mails[1]["ID"].InnerText);
            Assert.Equal("/reports/Sales.zip", mails[1]["MailAttachmentsPath"].InnerText);

            XmlDocument favs = new XmlDocument();
            favs.Load(Path.Combine(folder, "FavouriteReport.xml"));
            XmlNodeList rows = favs.GetElementsByTagName("FavouriteReport");
            Assert.Equal("01-Jan-2026 10:00", rows[0]["ExecutedOn"].InnerText);
            Assert.Equal("10-Dec-2026 19:30", rows[1]["ExecutedOn"].InnerText);
        }
    }
}
