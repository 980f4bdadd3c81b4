/*
 * Gives the tests one place to reach their database and the files that the code under test reads
 * and writes. Each query helper opens its own ODBC connection, binds the given values in order,
 * and disposes the connection before returning. The log and favourite helpers build their paths
 * from settings rows read through Setting. The assembly attribute turns off parallel runs, since
 * every test shares the same tables, folders and log files.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.Odbc;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CallaTo.Tests
{
    // The tests' database (solberio_test, through the SQL Server stand-in) and the folders that its settings name
    static class TestDatabase
    {
        public static string ConnectionString { get { return ConfigurationSettings.AppSettings["ConnectionString"]; } }

        public static void Execute(string sql, params object[] values)
        {
            using (OdbcConnection conn = new OdbcConnection(ConnectionString))
            {
                conn.Open();
                Command(conn, sql, values).ExecuteNonQuery();
            }
        }

        public static object Scalar(string sql, params object[] values)
        {
            using (OdbcConnection conn = new OdbcConnection(ConnectionString))
            {
                conn.Open();
                return Command(conn, sql, values).ExecuteScalar();
            }
        }

        public static DataTable Table(string sql, params object[] values)
        {
            using (OdbcConnection conn = new OdbcConnection(ConnectionString))
            {
                conn.Open();
                DataTable table = new DataTable();
                new OdbcDataAdapter(Command(conn, sql, values)).Fill(table);
                return table;
            }
        }

        static OdbcCommand Command(OdbcConnection conn, string sql, object[] values)
        {
            OdbcCommand cmd = new OdbcCommand(sql, conn);
            // ODBC binds parameters by position against the ? markers, so the @p0, @p1 names do
            // not matter but the order of values does. A null value is sent as DBNull.Value.
            foreach (object value in values)
                cmd.Parameters.AddWithValue("@p" + cmd.Parameters.Count, value ?? DBNull.Value);
            return cmd;
        }

        public static string Setting(string id)
        {
            // Convert.ToString turns a missing row (null) or a database null into "", so an
            // unknown id gives an empty string rather than an exception.
            return Convert.ToString(Scalar("select name from settings where id = ?", id));
        }

        public static void SetSetting(string id, string value)
        {
            // Deleting first leaves exactly one row for the id, whether it was absent, present
            // once, or present more than once.
            Execute("delete from settings where id = ?", id);
            Execute("insert into settings (id, name) values (?, ?)", id, value);
        }

        // the log files that the code writes: IMPORTPATH + "\Log\" + name (a plain file name on Linux)
        public static string Log(string prefix)
        {
            // The date part is eight digits, year then month then day, so each day has its own
            // file. A missing file reads as "", which lets a caller take the log's length before
            // anything has been written to it.
            string file = Setting("IMPORTPATH") + "\\Log\\" + prefix + DateTime.Now.ToString("yyyyMMdd") + ".txt";
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        public static string FavouriteLog { get { return Log("ZylemFavouriteReportLog_"); } }

        // the copies of the report log that a run keeps (MailLog<time to the second>.txt): a second run in
        // the same second would find its copy there already
        public static void ClearMailLogs()
        {
            foreach (string file in Directory.GetFiles(Setting("IMPORTPATH"), "\\Log\\MailLog*")) File.Delete(file);
        }
        public static string ReportLog { get { return Log("reportsAndMailLog_"); } }

        // favourites in the mailer folder: each favourite is "Id|ControlId|ReportTitle|Criteria|Format|Action|Frequency|ExecutedOn|SendMailAs"
        public static void WriteFavourites(string[] favourites, string[] users)
        {
            string folder = Setting("SAPLMAILERPATH");
            string[] favNames = { "Id", "ControlId", "ReportTitle", "Criteria", "Format", "Action", "Frequency", "ExecutedOn", "SendMailAs" };
            string[] userNames = { "FavouriteId", "UserId", "IsDashboard", "GraphType", "IsPreProcessed", "DisplayOrder" };
            File.WriteAllText(Path.Combine(folder, "FavouriteReport.xml"), Rows("FavouriteReport", favNames, favourites));
            File.WriteAllText(Path.Combine(folder, "FavouriteReportUsers.xml"), Rows("FavouriteReportUsers", userNames, users));
        }

        static string Rows(string element, string[] names, string[] rows)
        {
            System.Text.StringBuilder xml = new System.Text.StringBuilder("<DocumentElement>");
            foreach (string row in rows)
            {
                xml.Append("<" + element + ">");
                // The i-th value goes under the i-th name. For example, "4|SM01" with the user
                // names gives <FavouriteId>4</FavouriteId><UserId>SM01</UserId>, and the remaining
                // columns are left out.
                string[] values = row.Split('|');
                for (int i = 0; i < values.Length; i++)
                    xml.Append("<" + names[i] + ">" + System.Security.SecurityElement.Escape(values[i]) + "</" + names[i] + ">");
                xml.Append("</" + element + ">");
            }
            // An empty rows array still gives a well-formed <DocumentElement></DocumentElement>.
            return xml.Append("</DocumentElement>").ToString();
        }
    }
}
