using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Odbc;
using System.IO;
using System.Xml;

namespace CallaTo
{
    /// <summary>
    /// The XML files of the SAPL mailer folder (setting SAPLMAILERPATH): the favourites
    /// (FavouriteReport.xml, FavouriteReportUsers.xml) and the pending mails (PendingMail.xml)
    /// that the mailer sends. Each file holds one element per entry, named after its class,
    /// with one child element per property.
    /// </summary>
    public class ImportXmlData
    {
        public const string FavouriteReportFile = "FavouriteReport.xml";
        public const string FavouriteReportUsersFile = "FavouriteReportUsers.xml";
        public const string PendingMailFile = "PendingMail.xml";

        // property order = column order of the table-valued parameter @Fav of prPostFavouriteReport
        public class FavouriteReport
        {
            public string Id { get; set; }
            public string ControlId { get; set; }
            public string UserId { get; set; }
            public string ReportTitle { get; set; }
            public string Criteria { get; set; }
            public string Format { get; set; }
            public string Action { get; set; }
            public string Frequency { get; set; }
            public string ExecutedOn { get; set; }
            public string Executeperuser { get; set; }
            public string IsCompanyDashboard { get; set; }
            public string SendMailAs { get; set; }
            public string DayFrequency { get; set; }
            public string SendAt { get; set; }
            public string TimeFrequency { get; set; }
            public string StartEndTime { get; set; }
            public string CriteriaControlValue { get; set; }
        }

        // property order = column order of the table-valued parameter @FavUsers of prPostFavouriteReport
        public class FavouriteReportUsers
        {
            public string FavouriteId { get; set; }
            public string UserId { get; set; }
            public string IsDashboard { get; set; }
            public string GraphType { get; set; }
            public string IsPreProcessed { get; set; }
            public string DisplayOrder { get; set; }
        }

        public class PendingMailXML
        {
            public string ID { get; set; }
            public string ScheduledDateTime { get; set; }
            public string MailFrom { get; set; }
            public string MailTo { get; set; }
            public string MailCC { get; set; }
            public string MailBCC { get; set; }
            public string MailImportance { get; set; }
            public string MailSubjet { get; set; }
            public string MailBody { get; set; }
            public string MailAs { get; set; }
            public string MailBodyFormat { get; set; }
            public string MailAttachmentsPath { get; set; }
            public string SentOn { get; set; }
            public string ZipAttachement { get; set; }
        }

        /// <summary>
        /// Each read first looks up the mailer folder in the settings table, so every call opens a
        /// database connection. A missing file gives an empty list.
        /// </summary>
        public List<FavouriteReport> ReadToFavouriteReportXml()
        {
            return ReadXmlFile<FavouriteReport>(Path.Combine(getMailerPath(), FavouriteReportFile));
        }

        public List<FavouriteReportUsers> ReadToFavouriteReportUsersXml()
        {
            return ReadXmlFile<FavouriteReportUsers>(Path.Combine(getMailerPath(), FavouriteReportUsersFile));
        }

        public List<PendingMailXML> ReadToPendingMailXml()
        {
            return ReadXmlFile<PendingMailXML>(Path.Combine(getMailerPath(), PendingMailFile));
        }

        // adds the entry to the pending-mail file of the folder; true when it is written
        public bool insertXmlNodePendingMail(string folder, PendingMailXML item)
        {
            try
            {
                string file = Path.Combine(folder, PendingMailFile);
                XmlDocument doc = new XmlDocument();
                // A new file starts with a PendingMails root. An existing file gets the entry
                // under its root element, whatever that element is named.
                if (File.Exists(file))
                    doc.Load(file);
                else
                    doc.AppendChild(doc.CreateElement("PendingMails"));

                XmlElement node = doc.CreateElement(typeof(PendingMailXML).Name);
                // Every property becomes a child element in declaration order. Null or empty
                // values still get an empty element, so every entry has the same children.
                foreach (System.Reflection.PropertyInfo prop in typeof(PendingMailXML).GetProperties())
                {
                    XmlElement child = doc.CreateElement(prop.Name);
                    string value = (string)prop.GetValue(item, null);
                    if (!string.IsNullOrEmpty(value))
                        child.InnerText = value;
                    node.AppendChild(child);
                }
                doc.DocumentElement.AppendChild(node);
                doc.Save(file);
                return true;
            }
            catch (Exception)
            {
                // Any failure, including a load or save error, is reported only as false, and the
                // exception is discarded.
                return false;
            }
        }

        // sets ExecutedOn of the favourite with the same Id in the folder's FavouriteReport.xml; true when one is updated
        public bool updateXmlNodeFavouriteReport(string folder, FavouriteReport fav)
        {
            try
            {
                string file = Path.Combine(folder, FavouriteReportFile);
                XmlDocument doc = new XmlDocument();
                // Load throws when the file is missing, so a missing file ends in the catch and
                // returns false.
                doc.Load(file);
                bool updated = false;
                foreach (XmlElement node in doc.GetElementsByTagName(typeof(FavouriteReport).Name))
                {
                    XmlNode id = node["Id"];
                    // Only the stored Id is trimmed; fav.Id is compared as given. Every element
                    // with a matching Id is updated, not just the first one.
                    if (id == null || id.InnerText.Trim() != fav.Id) continue;
                    XmlElement executedOn = node["ExecutedOn"];
                    if (executedOn == null)
                        executedOn = (XmlElement)node.AppendChild(doc.CreateElement("ExecutedOn"));
                    executedOn.InnerText = fav.ExecutedOn;
                    updated = true;
                }
                // The file is rewritten only when at least one entry changed.
                if (updated)
                    doc.Save(file);
                return updated;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Matches elements named after T anywhere in the document. Properties without a child of
        /// the same name stay null, and extra children are ignored. SetValue is passed a string, so
        /// every property of T must be a string.
        /// </summary>
        private List<T> ReadXmlFile<T>(string file) where T : new()
        {
            List<T> items = new List<T>();
            if (!File.Exists(file))
                return items;

            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            foreach (XmlElement node in doc.GetElementsByTagName(typeof(T).Name))
            {
                T item = new T();
                foreach (System.Reflection.PropertyInfo prop in typeof(T).GetProperties())
                {
                    XmlElement child = node[prop.Name];
                    if (child != null)
                        prop.SetValue(item, child.InnerText, null);
                }
                items.Add(item);
            }
            return items;
        }

        /// <summary>
        /// A settings row with id SAPLMAILERPATH must exist; with no row ExecuteScalar returns null
        /// and ToString throws. The connection is closed even when the query fails.
        /// </summary>
        private string getMailerPath()
        {
            OdbcConnection conn = new OdbcConnection(ConfigurationSettings.AppSettings["ConnectionString"]);
            try
            {
                conn.Open();
                OdbcCommand cmd = new OdbcCommand("select name from settings where id='SAPLMAILERPATH'", conn);
                return cmd.ExecuteScalar().ToString();
            }
            finally
            {
                conn.Close();
            }
        }
    }
}
