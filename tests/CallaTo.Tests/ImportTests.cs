/*
 * Tests FileImport, which reads distributor text files from folders named by settings into the
 * unlinked tables, the distributor master tables and distributordeleteperiod, then moves each file
 * to a backup folder or leaves it in place. Clean resets those tables, turns differential import
 * off, sets IMPORTERROR to 1, recreates every folder empty and resets the static
 * FileImport.strFolderPath. Send writes a CR LF file into a folder, and Fixed builds fixed-width
 * lines. Rows flattens a table or query into pipe-joined strings, with dates as yyyy-MM-dd and
 * decimals without trailing zeros, so the assertions compare plain string arrays. The helpers are
 * internal static so that other test classes can call them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace CallaTo.Tests
{
    // The distributor file import, new style: files SOLB_<erpcode>_<TYPE> of the distributors BD01
    // (000000000000201, quoted CSV lines) and TT01 (000000000000202, fixed-width lines).
    // It runs as its callers run it on Mono (see test.sh): "\" in its paths mapped to "/", culture en-GB.
    [Trait("Paths", "Windows")]
    public class ImportTests
    {
        /// <summary>
        /// Distributor ids, 15 characters each, as stored in the distributor columns.
        /// </summary>
        internal const string BD01 = "000000000000201", TT01 = "000000000000202";
        /// <summary>
        /// Settings naming the folders that Clean recreates empty.
        /// </summary>
        static readonly string[] Folders = { "InspectedFilePath", "OLDBackUpTxtPath", "BACKUPTXTPATH", "RejectedOldImportPath", "PeriodRejectedDiffPath",
                                             "TemplateImportPath", "WholeFileBackupPath" };

        public ImportTests()
        {
            Clean();
        }

        // no imported rows, and the import's folders there and empty
        internal static void Clean()
        {
            foreach (string table in new[] { "unlinkedsales", "unlinkedpurchases", "unlinkedothertransaction", "distributordeleteperiod",
                     "distributorscustomermaster", "distributorsitemmaster", "distributorscustomermaster_bulkinsert", "distributorsitemmaster_bulkinsert", "temppr" })
                TestDatabase.Execute("delete from " + table);
            // Differential import and its cut-off are turned off for every distributor; the
            // cut-off test sets them per call.
            TestDatabase.Execute("update distributorfiletypesettings set isdifferentialimport = false, diffcutoffdate = null");
            // Set to 1 so a failing import can be seen turning it to 0.
            TestDatabase.SetSetting("IMPORTERROR", "1");
            foreach (string folder in Folders)
            {
                string path = TestDatabase.Setting(folder);
                // Recursive delete, so files left by an earlier test go too.
                if (Directory.Exists(path)) Directory.Delete(path, true);
                Directory.CreateDirectory(path);
            }
            // A static field, shared by every FileImport, reset so no earlier value carries over.
            FileImport.strFolderPath = "";
        }

        // a file that a distributor sends, into the folder of a setting (lines end in CR LF)
        internal static void Send(string folderSetting, string name, params string[] lines)
        {
            // Every line, the last included, ends in CR LF; an empty string argument adds a blank
            // line.
            File.WriteAllText(Path.Combine(TestDatabase.Setting(folderSetting), name), string.Join("\r\n", lines) + "\r\n");
        }

        // a fixed-width line: each value padded to its width
        internal static string Fixed(int[] widths, params string[] values)
        {
            // Each value is padded, then cut to its width: "T7001" in width 10 becomes T7001 and
            // five spaces, and longer values are truncated. There must be no more values than
            // widths.
            return string.Concat(values.Select((v, i) => v.PadRight(widths[i]).Substring(0, widths[i])));
        }

        internal static readonly int[] SaleWidths = { 10, 10, 10, 10, 10, 10, 10, 10, 3, 10 };
        /// <summary>
        /// The seventh purchase field is 15 wide, enough for "BILL000000007" (13 characters).
        /// </summary>
        internal static readonly int[] PurchaseWidths = { 10, 10, 10, 10, 10, 10, 15, 10, 3, 10 };

        internal static string[] Rows(DataTable table)
        {
            return table.Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray.Select(Text))).ToArray();
        }

        internal static string[] Rows(string sql, params object[] values)
        {
            return Rows(TestDatabase.Table(sql, values));
        }

        static string Text(object value)
        {
            // Dates lose their time part, so rows compare by day.
            if (value is DateTime) return ((DateTime)value).ToString("yyyy-MM-dd");
            // "0.####" with the invariant culture: 950.0000 gives "950" and -2.00 gives "-2".
            if (value is decimal) return ((decimal)value).ToString("0.####", System.Globalization.CultureInfo.InvariantCulture);
            // DBNull gives "" here, and bools give "True" or "False".
            return Convert.ToString(value);
        }

        static string Files(string folderSetting)
        {
            // File names are sorted and joined with commas, and schema.ini is left out, so an
            // empty folder gives "".
            return string.Join(",", Directory.GetFiles(TestDatabase.Setting(folderSetting)).Select(Path.GetFileName).Where(f => f != "schema.ini").OrderBy(f => f));
        }

        [Fact]
        public void BulkInsertLoadsTheNewStyleFilesOfTwoDistributors()
        {
            // The first line is a DATERANGE header, not a voucher.
            Send("InspectedFilePath", "SOLB_BD01_SALE.txt",
                "\"DATERANGE\",\"01/11/2025\",\"30/11/2025\"",
                "\"S5001\",\"25/11/2025\",\"C1\",\"P1\",\"24\",\"0\",\"CH1\",\"25/11/2025\",\"12\",\"950\"",
                "\"S5001\",\"25/11/2025\",\"C1\",\"P2\",\"12\",\"1\",\"CH1\",\"25/11/2025\",\"12\",\"700\"",
                "\"S5002\",\"03/11/2025\",\"C2\",\"P1\",\"6\",\"0\",\"\",\"\",\"12\",\"950\"",
                // a date of 10 characters is taken by position (dd?MM?yyyy), one of 11 (dd-MMM-yyyy) parsed in the culture (en-GB)
                "\"S5003\",\"07-Nov-2025\",\"C1\",\"P1\",\"1\",\"0\",\"CH3\",\"07-Nov-2025\",\"12\",\"950\"");
            Send("InspectedFilePath", "SOLB_BD01_RETAILER.txt",
                "\"C1\",\"Borivali\",\"Wine Shop\",\"FL2\",\"FL2/101\",\"400066\",\"Station Road\"");
            Send("InspectedFilePath", "SOLB_BD01_PRODUCT.txt", "\"P1\",\"Royal Malt 750ml\",\"12\",\"1\"", "\"P2\",\"Silver Gin 750ml\",\"12\",\"1\"");
            Send("InspectedFilePath", "SOLB_TT01_SALE.txt", "\"T7001\",\"20/11/2025\",\"K1\",\"Q1\",\"10\",\"0\",\"CH7\",\"20/11/2025\",\"12\",\"960\"");
            Send("InspectedFilePath", "SOLB_TT01_PURCHASE.txt", "\"U7001\",\"18/11/2025\",\"SUP\",\"Q1\",\"60\",\"0\",\"BILL7\",\"18/11/2025\",\"12\",\"800\"");

            // The returned tables hold errors, so an empty table means a clean import.
            DataTable bd01 = new FileImport().ImportADFile_NewBulkInsert(TestDatabase.ConnectionString, BD01, "BD01", DateTime.Today);
            DataTable tt01 = new FileImport().ImportADFile_NewBulkInsert(TestDatabase.ConnectionString, TT01, "TT01", DateTime.Today);

            Assert.Empty(Rows(bd01));
            Assert.Empty(Rows(tt01));
            string today = DateTime.Today.ToString("yyyy-MM-dd");
            // S5002's empty chalan date becomes 1900-01-01 in the bulk import.
            Assert.Equal(new[] {
                BD01 + "|S5001|2025-11-25|C1|P1|24|0|CH1|2025-11-25|12|950|" + today + "|" + today + "|0|0|0",
                BD01 + "|S5001|2025-11-25|C1|P2|12|1|CH1|2025-11-25|12|700|" + today + "|" + today + "|0|0|0",
                BD01 + "|S5002|2025-11-03|C2|P1|6|0||1900-01-01|12|950|" + today + "|" + today + "|0|0|0",
                BD01 + "|S5003|2025-11-07|C1|P1|1|0|CH3|2025-11-07|12|950|" + today + "|" + today + "|0|0|0",
                TT01 + "|T7001|2025-11-20|K1|Q1|10|0|CH7|2025-11-20|12|960|" + today + "|" + today + "|0|0|0" },
                Rows("select * from unlinkedsales order by distributorid, vouchernumber, productcode"));
            Assert.Equal(new[] { TT01 + "|U7001|2025-11-18|SUP|Q1|60" }, Rows("select distributorid, vouchernumber, voucherdate, vendorcode, productcode, salequantity from unlinkedpurchases"));
            // Each period runs from the earliest to the latest voucher date of its file, not the
            // dates in the DATERANGE header, and is marked complete.
            Assert.Equal(new[] { BD01 + "|2025-11-03|2025-11-25|SALE|True", TT01 + "|2025-11-18|2025-11-18|PURCHASE|True", TT01 + "|2025-11-20|2025-11-20|SALE|True" },
                Rows("select * from distributordeleteperiod order by distributorid, filetype"));
            // The two name fields are joined with a space, and today's date is stamped.
            Assert.Equal(new[] { BD01 + "|C1|Borivali Wine Shop|FL2|FL2/101|400066|Station Road|" + today },
                Rows("select * from distributorscustomermaster_bulkinsert"));
            Assert.Equal(new[] { BD01 + "|P1|Royal Malt 750ml|12|1", BD01 + "|P2|Silver Gin 750ml|12|1" },
                Rows("select distributorid, code, name, bpc, status from distributorsitemmaster_bulkinsert order by code"));
            // Each distributor's transfercode is set to today's date as dd-MM-yyyy.
            Assert.Equal(new[] { DateTime.Today.ToString("dd-MM-yyyy"), DateTime.Today.ToString("dd-MM-yyyy") },
                Rows("select transfercode from distributormaster where id in (?, ?)", BD01, TT01));
            Assert.Equal("", Files("InspectedFilePath"));
            // Every imported file is moved to OLDBackUpTxtPath.
            Assert.Equal("SOLB_BD01_PRODUCT.txt,SOLB_BD01_RETAILER.txt,SOLB_BD01_SALE.txt,SOLB_TT01_PURCHASE.txt,SOLB_TT01_SALE.txt", Files("OLDBackUpTxtPath"));
        }

        [Fact]
        public void LineByLineImportsTakeFixedWidthAndCsvLinesThroughTheLineProcedures()
        {
            // _New: TT01's fixed-width files from the inspected folder
            Send("InspectedFilePath", "SOLB_TT01_SALE.txt", "DATERANGE 01/11/2025 30/11/2025",
                Fixed(SaleWidths, "T7001", "20/11/2025", "K1", "Q1", "10", "0", "CH7", "20/11/2025", "12", "960"),
                Fixed(SaleWidths, "T7002", "22/11/2025", "K2", "Q1", "5", "1", "CH8", "", "12", "960"), "");
            Send("InspectedFilePath", "SOLB_TT01_PURCHASE.txt", Fixed(PurchaseWidths, "U7001", "18/11/2025", "SUP", "Q1", "60", "0", "BILL000000007", "18/11/2025", "12", "800"));
            // _NewRejected: BD01's CSV files from the folder of rejected old imports
            Send("RejectedOldImportPath", "SOLB_BD01_RETAILER.txt", "\"C1\",\"Borivali\",\"Wine Shop\",\"FL2\",\"FL2/101\",\"400066\",\"Station Road\"");
            Send("RejectedOldImportPath", "SOLB_BD01_ADJUSTMENT.txt", "\"A5001\",\"26/11/2025\",\"C1\",\"P1\",\"-2\",\"0\",\"\",\"\",\"12\",\"950\"");
            Send("RejectedOldImportPath", "SOLB_BD01_PRODUCT.txt", "\"P1\",\"Royal Malt 750ml\",\"12\",\"1\"");

            DataTable tt01 = new FileImport().ImportADFile_New(TestDatabase.ConnectionString, TT01, "TT01", DateTime.Today);
            DataTable bd01 = new FileImport().ImportADFile_NewRejected(TestDatabase.ConnectionString, BD01, "BD01", DateTime.Today);

            Assert.Empty(Rows(tt01));
            Assert.Empty(Rows(bd01));
            // Through the line procedures, the empty chalan date stays empty instead of
            // 1900-01-01.
            Assert.Equal(new[] { "S|T7001|2025-11-20|K1|Q1|10|0|CH7|2025-11-20|12|960", "S|T7002|2025-11-22|K2|Q1|5|1|CH8||12|960",
                                 "P|U7001|2025-11-18|SUP|Q1|60|0|BILL000000007|2025-11-18|12|800", "A|A5001|2025-11-26|C1|P1|-2|0|||12|950" },
                Rows("select 'S', vouchernumber, voucherdate, vendorcode, productcode, salequantity, freequantity, chalannumber, chalandate, packing, prst from unlinkedsales" +
                     " union all select 'P', vouchernumber, voucherdate, vendorcode, productcode, salequantity, freequantity, chalannumber, chalandate, packing, prst from unlinkedpurchases" +
                     " union all select 'A', vouchernumber, voucherdate, vendorcode, productcode, salequantity, freequantity, chalannumber, chalandate, packing, prst from unlinkedothertransaction order by 1 desc, 2"));
            // TT01's sale period spans both of its lines; the period of BD01's adjustment file
            // comes from its single line.
            Assert.Equal(new[] { BD01 + "|2025-11-26|2025-11-26|ADJUSTMENT|True", TT01 + "|2025-11-18|2025-11-18|PURCHASE|True", TT01 + "|2025-11-20|2025-11-22|SALE|True" },
                Rows("select * from distributordeleteperiod order by distributorid, filetype"));
            Assert.Equal(new[] { BD01 + "|C1|Borivali Wine Shop|FL2|FL2/101|400066|Station Road" }, Rows("select * from distributorscustomermaster"));
            // The line-by-line item master keeps code, name and bpc only.
            Assert.Equal(new[] { BD01 + "|P1|Royal Malt 750ml|12" }, Rows("select * from distributorsitemmaster"));
            Assert.Equal("", Files("InspectedFilePath") + Files("RejectedOldImportPath"));
            Assert.Equal("SOLB_BD01_ADJUSTMENT.txt,SOLB_BD01_PRODUCT.txt,SOLB_BD01_RETAILER.txt,SOLB_TT01_PURCHASE.txt,SOLB_TT01_SALE.txt", Files("OLDBackUpTxtPath"));
        }

        [Fact]
        public void OldImportDeletesTheFilesPeriodFromTheUnlinkedAndPostedLines()
        {
            // OLD1 falls in the file's period and OLD2 does not.
            TestDatabase.Execute("insert into sales (distributorid, vouchernumber, voucherdate, customerid, itemid, salequantity) values (?, 'OLD1', '2025-11-21', 'C001', 'I001', 1), (?, 'OLD2', '2025-10-01', 'C001', 'I001', 1)", BD01, BD01);
            // OLD3 is an unlinked line inside the period.
            TestDatabase.Execute("insert into unlinkedsales (distributorid, vouchernumber, voucherdate) values (?, 'OLD3', '2025-11-25')", BD01);
            Send("InspectedFilePath", "SOLB_BD01_SALE.txt",
                "\"S5001\",\"20/11/2025\",\"C1\",\"P1\",\"24\",\"0\",\"CH1\",\"20/11/2025\",\"12\",\"950\"",
                "\"S5002\",\"26/11/2025\",\"C1\",\"P1\",\"6\",\"0\",\"CH2\",\"26/11/2025\",\"12\",\"950\"");

            DataTable errors = new FileImport().ImportADFile_New_OldImport(TestDatabase.ConnectionString, BD01, "BD01");

            Assert.Empty(Rows(errors));
            // OLD3 is gone, replaced by the file's two lines.
            Assert.Equal(new[] { "S5001|2025-11-20", "S5002|2025-11-26" }, Rows("select vouchernumber, voucherdate from unlinkedsales order by 1"));
            // Only the posted line outside the period is kept.
            Assert.Equal(new[] { "OLD2" }, Rows("select vouchernumber from sales where distributorid = ?", BD01));
            // This import moves its file to BACKUPTXTPATH rather than OLDBackUpTxtPath.
            Assert.Equal("SOLB_BD01_SALE.txt", Files("BACKUPTXTPATH"));
            // Clean does not clear sales, so the test removes what it posted.
            TestDatabase.Execute("delete from sales where distributorid = ?", BD01);
        }

        [Fact]
        public void QuotedFieldsKeepTheirCommasAndTheTwoNameFieldsAreJoined()
        {
            // The address keeps its quoted comma, and C2 has an empty second name field.
            Send("InspectedFilePath", "SOLB_BD01_RETAILER.txt",
                "\"C1\",\"D'Souza\",\"Bar\",\"FL3\",\"FL3/9\",\"400050\",\"12, Hill Road\"",
                "\"C2\",\"Link Road Wines\",\"\",\"FL2\",\"FL2/8\",\"400064\",\"Link Road\"");
            Assert.Empty(Rows(new FileImport().ImportADFile_NewBulkInsert(TestDatabase.ConnectionString, BD01, "BD01", DateTime.Today)));
            // The apostrophe is stored as a backtick, and an empty second name adds nothing to the
            // first.
            Assert.Equal(new[] { "C1|D`Souza Bar|12, Hill Road", "C2|Link Road Wines|Link Road" },
                Rows("select code, name, address from distributorscustomermaster_bulkinsert order by code"));

            // line by line: the quotes are taken away and prDistributorsCustomer joins the name
            Send("InspectedFilePath", "SOLB_BD01_RETAILER.txt", "\"C1\",\"D'Souza\",\"Bar\",\"FL3\",\"FL3/9\",\"400050\",\"12, Hill Road\"");
            Assert.Empty(Rows(new FileImport().ImportADFile_New(TestDatabase.ConnectionString, BD01, "BD01", DateTime.Today)));
            Assert.Equal(new[] { "C1|D`Souza Bar|FL3|FL3/9|400050|12, Hill Road" },
                Rows("select code, name, licencetype, licencenumber, pincode, address from distributorscustomermaster"));
        }

        [Fact]
        public void CutOffCheckIsTrueOnlyForAFileThatReachesTheCutOff()
        {
            Send("PeriodRejectedDiffPath", "SOLB_BD01_SALE.txt",
                "\"S5001\",\"20/11/2025\",\"C1\",\"P1\",\"1\",\"0\",\"CH1\",\"20/11/2025\",\"12\",\"950\"",
                "\"S5002\",\"26/11/2025\",\"C1\",\"P1\",\"1\",\"0\",\"CH2\",\"26/11/2025\",\"12\",\"950\"");
            // Sets the differential flag and cut-off for BD01, then runs the check. The cast to
            // object lets ?? pair a string with DBNull.Value, and a null flag is stored as false.
            Func<bool?, string, bool> check = (diff, cutOff) =>
            {
                TestDatabase.Execute("update distributorfiletypesettings set isdifferentialimport = ?, diffcutoffdate = ? where distributorid = ?",
                    diff ?? false, (object)cutOff ?? DBNull.Value, BD01);
                return new FileImport().CreateDataTableAndValidateDiffCutOffDate(TestDatabase.ConnectionString, BD01, "BD01", DateTime.Today);
            };

            Assert.True(check(true, "2025-11-23"));     // within the file's period
            Assert.True(check(true, "2025-11-26"));     // its last day
            Assert.True(check(true, "2025-11-27"));     // the day after it
            Assert.True(check(true, null));             // a differential import with no cut-off
            Assert.False(check(true, "2025-11-28"));    // later
            Assert.False(check(true, "2025-11-20"));    // its first day
            Assert.False(check(false, "2025-11-23"));   // not a differential import
            // The check leaves the file in its folder, whatever the result.
            Assert.Equal("SOLB_BD01_SALE.txt", Files("PeriodRejectedDiffPath"));
        }

        [Fact]
        public void MalformedLinesAndFilesOfUnknownType()
        {
            // the bulk import drops (and logs) a line that is not quoted, and loads the others
            Send("InspectedFilePath", "SOLB_BD01_SALE.txt",
                "\"S5001\",\"20/11/2025\",\"C1\",\"P1\",\"1\",\"0\",\"CH1\",\"20/11/2025\",\"12\",\"950\"",
                "S5002,21/11/2025,C1,P1,1,0,CH2,21/11/2025,12,950",
                "\"S5003\",\"22/11/2025\",\"C1\",\"P1\",\"1\",\"0\",\"CH3\",\"22/11/2025\",\"12\",\"950\"");
            // The unquoted S5002 line is skipped, and the table of errors is still empty.
            Assert.Empty(Rows(new FileImport().ImportADFile_NewBulkInsert(TestDatabase.ConnectionString, BD01, "BD01", DateTime.Today)));
            Assert.Equal(new[] { "S5001", "S5003" }, Rows("select vouchernumber from unlinkedsales order by 1"));
            // The dropped line is written to the import log with its type and text.
            Assert.Contains("SALE at Line S5002,21/11/2025", TestDatabase.Log("WinSelsalixImportLog_"));

            // line by line, a line that its procedure rejects ends the file: the lines before it stay, the file
            // stays in the folder, its period is not complete, IMPORTERROR is 0
            Send("InspectedFilePath", "SOLB_BD01_SALE.txt",
                "\"S5004\",\"20/11/2025\",\"C1\",\"P1\",\"1\",\"0\",\"CH1\",\"20/11/2025\",\"12\",\"950\"",
                "\"S5005\",\"21/11/2025\",\"C1\",\"P1\",\"one\",\"0\",\"CH2\",\"21/11/2025\",\"12\",\"950\"",
                "\"S5006\",\"22/11/2025\",\"C1\",\"P1\",\"1\",\"0\",\"CH3\",\"22/11/2025\",\"12\",\"950\"");
            // S5005's quantity "one" is not numeric, so the line procedure fails and the lines
            // after it are not imported.
            string[] errors = Rows(new FileImport().ImportADFile_New(TestDatabase.ConnectionString, BD01, "BD01", DateTime.Today));
            Assert.Equal(2, errors.Length);
            // The first error row names the file and the failing line without its quotes; the
            // second carries the database's message.
            Assert.Equal("SOLB_BD01_SALE.txt|Error while importing SOLB_BD01_SALE.txt for Line --S5005,21/11/2025,C1,P1,one,0,CH2,21/11/2025,12,950--", errors[0]);
            Assert.Contains("invalid input syntax for type numeric: \"one\"", errors[1]);
            Assert.Equal(new[] { "S5004" }, Rows("select vouchernumber from unlinkedsales order by 1"));
            // The period still covers S5006, which was never imported, and is not marked complete.
            Assert.Equal(new[] { "2025-11-20|2025-11-22|False" }, Rows("select mindate, maxdate, isfilecomplete from distributordeleteperiod"));
            Assert.Equal("0", TestDatabase.Setting("IMPORTERROR"));
            Assert.Equal("SOLB_BD01_SALE.txt", Files("InspectedFilePath"));

            // a file of an unknown type: line by line it is an error and stays; the bulk import, which has no
            // columns for it, drops its lines and puts it away
            File.Delete(Path.Combine(TestDatabase.Setting("InspectedFilePath"), "SOLB_BD01_SALE.txt"));
            Send("InspectedFilePath", "SOLB_BD01_STOCK.txt", "\"P1\",\"40\"");
            errors = Rows(new FileImport().ImportADFile_New(TestDatabase.ConnectionString, BD01, "BD01", DateTime.Today));
            Assert.Equal("SOLB_BD01_STOCK.txt|Error while importing SOLB_BD01_STOCK.txt for Line --P1,40--", errors[0]);
            Assert.Equal("SOLB_BD01_STOCK.txt", Files("InspectedFilePath"));
            Assert.Empty(Rows(new FileImport().ImportADFile_NewBulkInsert(TestDatabase.ConnectionString, BD01, "BD01", DateTime.Today)));
            Assert.Equal("", Files("InspectedFilePath"));
            // The sale file from the first bulk import and the unknown-type file both end up in
            // the backup folder.
            Assert.Equal("SOLB_BD01_SALE.txt,SOLB_BD01_STOCK.txt", Files("OLDBackUpTxtPath"));
        }
    }
}
