/*
 * Writes old-style fixed-width files into the folders the settings name and runs FileImport or
 * FileAddToDB over them. It then compares the unlinked lines, distributor masters, posted rows and
 * the files left or moved. The constructor empties the unlinked and distributor master tables and
 * the posted rows of distributors 21 and 22. It also resets IMPORTERROR to 1 and recreates the
 * four folders, since each import takes every file matching its mask. Three facts cover
 * CompareDataTables, IsDate and, in EspiritIniTests, readINI.
 */
using System;
using System.Data;
using System.IO;
using Xunit;
using static CallaTo.Tests.ImportTests;

namespace CallaTo.Tests
{
    // The distributor file import, old style: fixed-width files IN, DN, OT, AD, PR + the distributor's two
    // characters (IN21.TXT: distributor 000000000000021), through FileImport and FileAddToDB.
    [Trait("Paths", "Windows")]
    public class OldStyleImportTests
    {
        /// <summary>
        /// The two digits in a file name pick the distributor: IN21 maps to D21 and OT22 to D22.
        /// </summary>
        const string D21 = "000000000000021", D22 = "000000000000022";
        /// <summary>
        /// Field widths of the AD lines FileImport reads: code, name, licence type, licence number,
        /// pin code, address.
        /// </summary>
        static readonly int[] CustomerWidths = { 10, 100, 10, 10, 7, 150 };
        /// <summary>
        /// Nine fields, up to the packing, without the tenth value that FileImport's IN lines
        /// carry.
        /// </summary>
        static readonly int[] LineWidths = { 10, 10, 10, 10, 10, 10, 15, 10, 3 };   // FileAddToDB's IN and DN lines

        /// <summary>
        /// ImpADFile reads the Receive folder and FileAddToDB reads Recieve, so both are prepared.
        /// </summary>
        readonly string receive, recieve;

        public OldStyleImportTests()
        {
            foreach (string table in new[] { "unlinkedsales", "unlinkedpurchases", "unlinkedothertransaction", "distributorscustomermaster", "distributorsitemmaster" })
                TestDatabase.Execute("delete from " + table);
            foreach (string table in new[] { "sales", "purchases", "othertransaction" })
                TestDatabase.Execute("delete from " + table + " where distributorid in (?, ?)", D21, D22);
            // One fact expects this to read 0 after a line is rejected.
            TestDatabase.SetSetting("IMPORTERROR", "1");
            receive = Path.Combine(TestDatabase.Setting("IMPORTPATH"), "Receive");
            recieve = Path.Combine(TestDatabase.Setting("IMPORTPATH"), "Recieve");
            foreach (string folder in new[] { TestDatabase.Setting("InspectedFilePath"), TestDatabase.Setting("BACKUPTXTPATH"), receive, recieve })
            {
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
                Directory.CreateDirectory(folder);
            }
        }

        static void Write(string folder, string name, params string[] lines)
        {
            // Every line ends in CRLF, the last one included.
            File.WriteAllText(Path.Combine(folder, name), string.Join("\r\n", lines) + "\r\n");
        }

        static string Files(string folder)
        {
            // Names only, sorted ordinally so the result does not depend on directory order. An
            // empty folder gives an empty string.
            string[] files = Array.ConvertAll(Directory.GetFiles(folder), Path.GetFileName);
            Array.Sort(files, StringComparer.Ordinal);
            return string.Join(",", files);
        }

        [Fact]
        public void FileImportTakesTheTwoLetterFilesOfADistributor()
        {
            // OLD1 (10 Nov) falls inside the IN21 file's 3 to 25 Nov period and OLD2 does not, so
            // only OLD2 remains.
            TestDatabase.Execute("insert into sales (distributorid, vouchernumber, voucherdate, customerid, itemid) values (?, 'OLD1', '2025-11-10', 'C001', 'I001'), (?, 'OLD2', '2025-10-01', 'C001', 'I001')", D21, D21);
            string inspected = TestDatabase.Setting("InspectedFilePath");
            Write(inspected, "IN21.TXT", Fixed(SaleWidths, "V2101", "25/11/2025", "K1", "Q1", "10", "0", "CH1", "25/11/2025", "12", "960"),
                Fixed(SaleWidths, "V2102", "03/11/2025", "K2", "Q2", "5", "1", "CH2", "", "12", "700"));
            Write(inspected, "DN21.TXT", Fixed(PurchaseWidths, "B2101", "20/11/2025", "SUP", "Q1", "60", "0", "BILL2101", "20/11/2025", "12", "800"));
            // The OT22 line has ten trailing spaces beyond its fields and a quantity of -1, and it
            // still imports for distributor 22.
            Write(inspected, "OT22.TXT", Fixed(SaleWidths, "A2201", "21/11/2025", "K3", "Q1", "-1", "0", "", "", "12", "960") + "          ");
            Write(inspected, "AD21.TXT", Fixed(CustomerWidths, "K1", "Dahisar Wines", "FL3", "FL3/21", "400068", "Dahisar East"));
            Write(inspected, "PR21.TXT", Fixed(new[] { 10, 35, 10, 10 }, "Q1", "Royal Malt 750ml", "12", "BR01"));
            // ImpADFile: code, a name of 50 characters (read as 35 + 15), licence type, licence number
            Write(receive, "AD21.TXT", Fixed(new[] { 10, 50, 10, 10 }, "K1", "Dahisar Wines and Spirits Private Limited", "FL2", "FL2/21"),
                Fixed(new[] { 10, 50, 10, 10 }, "K9", "Dahisar Bar", "FL3", "FL3/29"));

            FileImport import = new FileImport();
            // One FileImport takes each mask in turn, and every call must return no error rows.
            foreach (string mask in new[] { "IN*", "DN*", "OT*", "AD*", "PR*" })
                Assert.Empty(Rows(import.ImportADFile(TestDatabase.ConnectionString, mask, "")));
            // ImpADFile then replaces K1's name and licence from Receive and adds K9. K1 keeps the
            // pin code and address from the earlier AD file, while K9 has them empty.
            new FileImport().ImpADFile(TestDatabase.ConnectionString, "*");

            Assert.Equal(new[] {
                    "A|" + D22 + "|A2201|2025-11-21|K3|Q1|-1|0|||12|960",
                    "P|" + D21 + "|B2101|2025-11-20|SUP|Q1|60|0|BILL2101|2025-11-20|12|800",
                    "S|" + D21 + "|V2101|2025-11-25|K1|Q1|10|0|CH1|2025-11-25|12|960",
                    "S|" + D21 + "|V2102|2025-11-03|K2|Q2|5|1|CH2||12|700" },
                Rows("select 'S', distributorid, vouchernumber, voucherdate, vendorcode, productcode, salequantity, freequantity, chalannumber, chalandate, packing, prst from unlinkedsales" +
                     " union all select 'P', distributorid, vouchernumber, voucherdate, vendorcode, productcode, salequantity, freequantity, chalannumber, chalandate, packing, prst from unlinkedpurchases" +
                     " union all select 'A', distributorid, vouchernumber, voucherdate, vendorcode, productcode, salequantity, freequantity, chalannumber, chalandate, packing, prst from unlinkedothertransaction order by 1, 3"));
            Assert.Equal(new[] { "OLD2" }, Rows("select vouchernumber from sales where distributorid = ?", D21));
            Assert.Equal(new[] { D21 + "|K1|Dahisar Wines and Spirits Private Limited|FL2|FL2/21|400068|Dahisar East", D21 + "|K9|Dahisar Bar|FL3|FL3/29||" },
                Rows("select * from distributorscustomermaster order by code"));
            Assert.Equal(new[] { D21 + "|Q1|Royal Malt 750ml|12" }, Rows("select * from distributorsitemmaster"));
            string today = DateTime.Today.ToString("dd-MM-yy");
            // Both distributors' transfercode is set to today's date as dd-MM-yy.
            Assert.Equal(new[] { D21 + "|" + today, D22 + "|" + today }, Rows("select id, transfercode from distributormaster where id in (?, ?) order by id", D21, D22));
            Assert.Equal("", Files(inspected));
            // All five files moved from the inspected folder to BACKUPTXTPATH under their own
            // names.
            Assert.Equal("AD21.TXT,DN21.TXT,IN21.TXT,OT22.TXT,PR21.TXT", Files(TestDatabase.Setting("BACKUPTXTPATH")));
        }

        [Fact]
        public void FileAddToDBImportsTheFilesOfItsRecieveFolder()
        {
            // V2103 and B2102 are left out of the unlinked tables below.
            Write(recieve, "IN21.TXT", Fixed(SaleWidths, "V2101", "25/11/2025", "K1", "Q1", "10", "0", "CH1", "25/11/2025", "12"),
                Fixed(SaleWidths, "V2102", "03/11/2025", "K2", "Q2", "5", "1", "CH2", "", "12"),
                Fixed(SaleWidths, "V2103", "04/11/2025", "K2", "Q2", "1", "0", "CH3", "04/11/2025"));   // no bpc: logged
            Write(recieve, "DN21.TXT", Fixed(LineWidths, "B2101", "20/11/2025", "SUP", "Q1", "60", "0", "BILL2101", "05/11/2025", "12"),
                Fixed(LineWidths, "B2102", "21/11/2025", "SUP", "Q1", "1", "0", "BILL2102"));   // no bill date and bpc: logged
            // AD fields here: code, a 50-character name, a two-character blank field, licence type
            // and licence number.
            Write(recieve, "AD21.TXT", Fixed(new[] { 10, 50, 2, 10, 15 }, "K1", "D'Souza Wines", "", "FL3", "FL3/21"));
            Write(recieve, "PR21.TXT", Fixed(new[] { 10, 35, 10, 10 }, "Q1", "Royal Malt 750ml", "12", "BR01"));
            // Each of the four imports reads the Recieve folder with mask '*'.
            FileAddToDB add = new FileAddToDB();
            add.ImportInFile(TestDatabase.ConnectionString, "*");
            add.ImportDNFile(TestDatabase.ConnectionString, "*");
            add.ImportADFile(TestDatabase.ConnectionString, "*");
            add.ImportPRFile(TestDatabase.ConnectionString, "*");

            // dates are read day first (getValidDate); a blank one is 1900-01-01, as SQL Server reads ''
            Assert.Equal(new[] {
                    "P|" + D21 + "|B2101|2025-11-20|SUP|Q1|60|0|BILL2101|2025-11-05|12",
                    "S|" + D21 + "|V2101|2025-11-25|K1|Q1|10|0|CH1|2025-11-25|12",
                    "S|" + D21 + "|V2102|2025-11-03|K2|Q2|5|1|CH2|1900-01-01|12" },
                Rows("select 'S', distributorid, vouchernumber, voucherdate, vendorcode, productcode, salequantity, freequantity, chalannumber, chalandate, packing from unlinkedsales" +
                     " union all select 'P', distributorid, vouchernumber, voucherdate, vendorcode, productcode, salequantity, freequantity, chalannumber, chalandate, packing from unlinkedpurchases order by 1, 3"));
            // The apostrophe in the name is stored as a backtick.
            Assert.Equal(new[] { D21 + "|K1|D`Souza Wines|FL3|FL3/21" }, Rows("select distributorid, code, name, licencetype, licencenumber from distributorscustomermaster"));
            Assert.Equal(new[] { D21 + "|Q1|Royal Malt 750ml|12" }, Rows("select * from distributorsitemmaster"));
        }

        [Fact]
        public void FillDataSetsPostTheLinkedLinesAndReplaceTheFilesPeriod()
        {
            // distributor 21 has links for customer K1, supplier SUP and item Q1
            Write(recieve, "IN21.TXT", Fixed(LineWidths, "V3101", "25/11/2025", "K1", "Q1", "10", "0", "CH1", "25/11/2025", "12"),
                Fixed(LineWidths, "V3102", "03/11/2025", "K2", "Q2", "5", "", "CH2", "", "12"));
            // Distributor 22 has no links, so its lines stay unlinked.
            Write(recieve, "IN22.TXT", Fixed(LineWidths, "V3201", "26/11/2025", "K5", "Q5", "2", "0", "CH5", "", "12"));
            Write(recieve, "DN21.TXT", Fixed(LineWidths, "B3101", "20/11/2025", "SUP", "Q1", "60", "0", "BILL3101", "20/11/2025", "12"),
                Fixed(LineWidths, "B3102", "05/11/2025", "SUP", "Q2", "30", "0", "BILL3102", "", "12"));
            Write(recieve, "DN22.TXT", Fixed(LineWidths, "B3201", "21/11/2025", "SUP", "Q5", "3", "0", "BILL3201", "", "12"));
            // An empty DN file must be taken without any error.
            File.WriteAllText(Path.Combine(recieve, "DN23.TXT"), "");   // no purchases

            // Both fills run twice, and the second run must not repeat any posted or unlinked
            // line.
            for (int run = 0; run < 2; run++)
            {
                new FileAddToDB().fillDataSetIN(TestDatabase.ConnectionString, "*");
                new FileAddToDB().fillDataSetDN(TestDatabase.ConnectionString, "*");
            }

            // The linked lines post with CUST00000000021 and ITEM00000000021 from distributor 21's
            // links, and with supplier 000000000000001.
            Assert.Equal(new[] { "P|B3101|2025-11-20|000000000000001|ITEM00000000021|60|SUP|Q1", "S|V3101|2025-11-25|CUST00000000021|ITEM00000000021|10|K1|Q1" },
                Rows("select 'S', vouchernumber, voucherdate, customerid, itemid, salequantity, vendorcode, productcode from sales where distributorid = ?" +
                     " union all select 'P', vouchernumber, voucherdate, customerid, itemid, salequantity, vendorcode, productcode from purchases where distributorid = ? order by 1", D21, D21));
            // each file's lines once, whichever file comes first
            Assert.Equal(new[] { "P|B3102|2025-11-05|SUP|Q2|30|0|1900-01-01", "P|B3201|2025-11-21|SUP|Q5|3|0|1900-01-01",
                    "S|V3102|2025-11-03|K2|Q2|5|0|1900-01-01", "S|V3201|2025-11-26|K5|Q5|2|0|1900-01-01" },
                Rows("select 'S', vouchernumber, voucherdate, vendorcode, productcode, salequantity, freequantity, chalandate from unlinkedsales" +
                     " union all select 'P', vouchernumber, voucherdate, vendorcode, productcode, salequantity, freequantity, chalandate from unlinkedpurchases order by 1, 2"));
        }

        [Fact]
        public void CompareDataTablesGivesTheRowsOfTheFirstThatTheSecondLacks()
        {
            // V2's quantity differs between the tables and V3 is only in current, so both count as
            // lacking.
            DataTable current = Lines(new object[] { D21, "V1", 10m }, new object[] { D21, "V2", 5m }, new object[] { D21, "V3", 1m });
            DataTable previous = Lines(new object[] { D21, "V1", 10m }, new object[] { D21, "V2", 4m });
            FileImport import = new FileImport();

            Assert.Equal(new[] { D21 + "|V2|5", D21 + "|V3|1" }, Rows(import.CompareDataTables(current, previous)));
            // Reversed, only previous's V2 row with 4 is missing from current.
            Assert.Equal(new[] { D21 + "|V2|4" }, Rows(import.CompareDataTables(previous, current)));
            // A copy gives nothing, so rows are compared by their values.
            Assert.Empty(Rows(import.CompareDataTables(current, current.Copy())));
        }

        static DataTable Lines(params object[][] rows)
        {
            DataTable table = new DataTable();
            table.Columns.Add("distributorid");
            table.Columns.Add("vouchernumber");
            // salequantity is decimal so that 10m equals 10m, and the other columns hold strings.
            table.Columns.Add("salequantity", typeof(decimal));
            foreach (object[] row in rows) table.Rows.Add(row);
            return table;
        }

        [Fact]
        public void IsDateTakesWhatTheCultureReadsAsADate()
        {
            FileAddToDB add = new FileAddToDB();
            // Day-first 25/11/2025 and 2025/Nov/25 pass, while month-first 11/25/2025, a blank and
            // the blank date mask fail.
            Assert.True(add.IsDate("25/11/2025"));
            Assert.True(add.IsDate("2025/Nov/25"));
            Assert.False(add.IsDate(""));
            Assert.False(add.IsDate("  /  /    "));
            Assert.False(add.IsDate("11/25/2025"));
        }

        [Fact]
        public void ALineThatItsProcedureRejectsIsReportedAndTheFileStays()
        {
            string inspected = TestDatabase.Setting("InspectedFilePath");
            // The second line has an apostrophe in its customer code and 'ten' as its quantity.
            Write(inspected, "IN21.TXT", Fixed(SaleWidths, "V2101", "25/11/2025", "K1", "Q1", "10", "0", "CH1", "25/11/2025", "12", "960"),
                Fixed(SaleWidths, "V2102", "26/11/2025", "K'1", "Q1", "ten", "0", "CH2", "26/11/2025", "12", "960"));

            string[] errors = Rows(new FileImport().ImportADFile(TestDatabase.ConnectionString, "IN*", ""));

            // the apostrophe of the line is a backtick by then
            Assert.Equal(new[] { "IN21.TXT|Error while importing for Line --" + Fixed(SaleWidths, "V2102", "26/11/2025", "K`1", "Q1", "ten", "0", "CH2", "26/11/2025", "12", "960") + "--" }, errors);
            // V2101 is kept although the file fails. IMPORTERROR drops to 0, and IN21 stays in the
            // inspected folder.
            Assert.Equal(new[] { "V2101" }, Rows("select vouchernumber from unlinkedsales"));
            Assert.Equal("0", TestDatabase.Setting("IMPORTERROR"));
            Assert.Equal("IN21.TXT", Files(inspected));
        }
    }

    // FileAddToDB.readINI: the first line of \espirit.ini (a file of that name in the working folder; on Windows
    // the root of the drive), without the id that it begins with
    public class EspiritIniTests
    {
        [Fact]
        public void ReadIniGivesTheFirstLineWithoutItsId()
        {
            // A fresh temporary folder is made current because readINI reads a relative path. The
            // finally block restores the old folder and deletes the new one.
            string work = Path.Combine(Path.GetTempPath(), "solberio-ini-" + Path.GetRandomFileName());
            Directory.CreateDirectory(work);
            string current = Environment.CurrentDirectory;
            Environment.CurrentDirectory = work;
            try
            {
                FileAddToDB add = new FileAddToDB();
                // Before the file exists, readINI returns an empty string.
                Assert.Equal("", add.readINI("Server="));
                File.WriteAllText(Path.Combine(work, "\\espirit.ini"), "Server=127.0.0.1\r\nDatabase=solberio\r\n");
                // Only the first line is read. Server= gives the rest of that line, while
                // Database=, which that line does not begin with, gets the whole line.
                Assert.Equal("127.0.0.1", add.readINI("Server="));
                Assert.Equal("Server=127.0.0.1", add.readINI("Database="));
            }
            finally
            {
                Environment.CurrentDirectory = current;
                Directory.Delete(work, true);
            }
        }
    }
}
