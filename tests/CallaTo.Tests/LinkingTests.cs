/*
 * Exercises the stage after import against the shared test database. The constructor trims earlier
 * link, history and posted rows, so each fact starts from the sample masters. Each fact then seeds
 * distributor files or tables and calls FileImport's link, post, template or review methods in the
 * order it needs. Results are read back through Rows, whose strings join the selected columns with
 * '|'. Two facts replace the posted rows of a file's date period rather than adding to them.
 */
using System;
using System.IO;
using Xunit;
using static CallaTo.Tests.ImportTests;

namespace CallaTo.Tests
{
    // After the import: the links of the distributors' codes to the company's customers (by licence
    // number) and items (by name), the posting of the linked lines, the template import and the review of
    // item names. The company's masters are those of sample.sql (C001 licence FL2/001, I001 Royal Malt
    // 750ml, I003 Silver Gin 750ml).
    [Trait("Paths", "Windows")]
    public class LinkingTests : IDisposable
    {
        /// <summary>
        /// Distributor 21's id as the fifteen-character key that the distributor tables use; K1,
        /// SUP and Q1, which the constructor keeps, are its codes.
        /// </summary>
        const string D21 = "000000000000021";

        /// <summary>
        /// xUnit builds a new instance for each fact, so this cleanup runs before every one.
        /// </summary>
        public LinkingTests()
        {
            ImportTests.Clean();
            // the links of sample_import.sql (distributor 21's K1, SUP, Q1) stay
            TestDatabase.Execute("delete from bizomupdatesales");
            // BD01 and TT01 lose every link, history and item-update row, and D21 loses all of
            // them except codes K1, SUP and Q1, so facts linking by those codes still find them.
            foreach (string table in new[] { "customerlink", "supplierlink", "itemlink", "customerhistorylog", "distributorsitemmasterupdate" })
                TestDatabase.Execute("delete from " + table + " where distributorid in (?, ?) or (distributorid = ? and code not in ('K1', 'SUP', 'Q1'))", BD01, TT01, D21);
            // Posted sales, purchases and other transactions of all three distributors go, so each
            // fact's row checks see only what that fact inserted or posted.
            foreach (string table in new[] { "sales", "purchases", "othertransaction" })
                TestDatabase.Execute("delete from " + table + " where distributorid in (?, ?, ?)", BD01, TT01, D21);
        }

        public void Dispose()
        {
            // Both settings go back to False after every fact, because only
            // OldStyleLinesAreLinkedPostedAndBatched turns them on and later facts must not see
            // them on.
            TestDatabase.SetSetting("MAINTAINBATCH", "False");
            TestDatabase.SetSetting("CREATE_AD_PR", "False");
        }

        /// <summary>
        /// Sends BD01's four new-style files. Retailer C1 carries licence FL2/001, the company's
        /// C001, and C9 carries FL3/999, which matches no customer. P2's name differs from I003
        /// only in case and a trailing space. The sale dates run from 3 to 25 Nov 2025, and that
        /// span sets the period the posting replaces.
        /// </summary>
        static void SendBd01Files()
        {
            Send("InspectedFilePath", "SOLB_BD01_RETAILER.txt", "\"C1\",\"Andheri\",\"Wine Shop\",\"FL2\",\"FL2/001\",\"400069\",\"Station Road\"",
                "\"C9\",\"Fort\",\"Bar\",\"FL3\",\"FL3/999\",\"400001\",\"Fort\"");
            Send("InspectedFilePath", "SOLB_BD01_PRODUCT.txt", "\"P1\",\"Royal Malt 750ml\",\"12\",\"1\"", "\"P2\",\"SILVER GIN 750ML \",\"12\",\"1\"");
            Send("InspectedFilePath", "SOLB_BD01_SALE.txt",
                "\"S5001\",\"25/11/2025\",\"C1\",\"P1\",\"24\",\"0\",\"CH1\",\"25/11/2025\",\"12\",\"950\"",
                "\"S5001\",\"25/11/2025\",\"C1\",\"P2\",\"12\",\"1\",\"CH1\",\"25/11/2025\",\"12\",\"700\"",
                "\"S5002\",\"03/11/2025\",\"C9\",\"P1\",\"6\",\"0\",\"\",\"\",\"12\",\"950\"");
            Send("InspectedFilePath", "SOLB_BD01_PURCHASE.txt", "\"PB01\",\"10/11/2025\",\"SUP1\",\"P1\",\"120\",\"0\",\"BILL1\",\"10/11/2025\",\"12\",\"800\"");
        }

        [Fact]
        public void NewStyleImportIsLinkedAndPosted()
        {
            // OLD1 (10 Nov) lies inside the file's 3 to 25 Nov period and OLD2 (1 Oct) lies
            // outside it, so only OLD2 should survive the posting.
            TestDatabase.Execute("insert into sales (distributorid, vouchernumber, voucherdate, customerid, itemid, salequantity) values (?, 'OLD1', '2025-11-10', 'C001', 'I001', 1), (?, 'OLD2', '2025-10-01', 'C001', 'I001', 1)", BD01, BD01);
            SendBd01Files();
            // The bulk import must report no error rows before any linking starts.
            Assert.Empty(Rows(new FileImport().ImportADFile_NewBulkInsert(TestDatabase.ConnectionString, BD01, "BD01", DateTime.Today)));

            // Both link builders run before LinkCustomer_New is called for SALE and then PURCHASE,
            // so the lines it posts find targets for their codes. SM01 comes back as the import
            // batch's userid in the sales check.
            FileImport import = new FileImport();
            import.getDistributorLinkBulkInsert(DateTime.Today);
            import.getItemLinkBulkInsert(DateTime.Today);
            import.LinkCustomer_New(TestDatabase.ConnectionString, "SALE", "SM01");
            import.LinkCustomer_New(TestDatabase.ConnectionString, "PURCHASE", "SM01");

            // The retailer's second and third fields are joined into the link name, and the
            // licence FL2/001 is what ties C1 to C001.
            Assert.Equal(new[] { "C1|Andheri Wine Shop|C001" }, Rows("select code, name, targetid from customerlink where distributorid = ?", BD01));
            // P2's 'SILVER GIN 750ML ' still links to I003 'Silver Gin 750ml', so the name match
            // ignores case and the trailing space.
            Assert.Equal(new[] { "P1|I001", "P2|I003" }, Rows("select code, targetid from itemlink where distributorid = ? order by code", BD01));
            // The purchase file's SUP1 links to supplier 000000000000001.
            Assert.Equal(new[] { "SUP1|000000000000001" }, Rows("select code, targetid from supplierlink where distributorid = ?", BD01));
            // the file's period (3 to 25 Nov) replaces the posted sales of that period; C9 has no link yet
            Assert.Equal(new[] { "OLD2|2025-10-01|C001|I001|1|||", "S5001|2025-11-25|C001|I001|24|C1|P1|SM01", "S5001|2025-11-25|C001|I003|12|C1|P2|SM01" },
                Rows("select s.vouchernumber, s.voucherdate, s.customerid, s.itemid, s.salequantity, s.vendorcode, s.productcode, b.userid" +
                     " from sales s left join importbatch b on b.id = s.batchid where s.distributorid = ? order by 1, 4", BD01));
            // A posted purchase stores its supplier in customerid.
            Assert.Equal(new[] { "PB01|000000000000001|I001|120" }, Rows("select vouchernumber, customerid, itemid, salequantity from purchases where distributorid = ?", BD01));
            // The unposted line keeps the distributor's own codes C9 and P1 rather than company
            // ids.
            Assert.Equal(new[] { "S5002|C9|P1" }, Rows("select vouchernumber, vendorcode, productcode from unlinkedsales"));
            // Both retailers reach distributorscustomermaster, linked or not, and the bulk-insert
            // staging table is emptied once its rows are moved.
            Assert.Equal(new[] { "C1", "C9" }, Rows("select code from distributorscustomermaster where distributorid = ? order by code", BD01));
            Assert.Empty(Rows("select * from distributorscustomermaster_bulkinsert"));
        }

        [Fact]
        public void OldStyleLinesAreLinkedPostedAndBatched()
        {
            // MAINTAINBATCH makes the posted sales carry a batchid that joins to importbatch.
            // CREATE_AD_PR is on for the new customer and item that K8 and Q8 are expected to get.
            TestDatabase.SetSetting("MAINTAINBATCH", "True");
            TestDatabase.SetSetting("CREATE_AD_PR", "True");
            // K7's licence FL3/002 and Q7's name are meant to find company masters, while K8's
            // FL3/888 and 'Mystery Rum' are not.
            TestDatabase.Execute("insert into distributorscustomermaster (distributorid, code, name, licencenumber) values (?, 'K7', 'Colaba Bar', 'FL3/002'), (?, 'K8', 'Worli Bar', 'FL3/888')", D21, D21);
            TestDatabase.Execute("insert into distributorsitemmaster (distributorid, code, name, bottlepercase) values (?, 'Q7', 'Royal Malt 180ml', 48), (?, 'Q8', 'Mystery Rum', 12)", D21, D21);
            TestDatabase.Execute("insert into unlinkedsales (distributorid, vouchernumber, voucherdate, vendorcode, productcode, salequantity) values (?, 'V9', '2025-11-20', 'K7', 'Q7', 4), (?, 'V10', '2025-11-21', 'K8', 'Q8', 2)", D21, D21);
            // B9 comes from MILL and is still posted to supplier 000000000000001.
            TestDatabase.Execute("insert into unlinkedpurchases (distributorid, vouchernumber, voucherdate, vendorcode, productcode, salequantity) values (?, 'B9', '2025-11-20', 'MILL', 'Q7', 48)", D21);

            // Both old-style link builders run first. LinkCustomer is then given IN21.TXT and
            // DN21.TXT in turn for distributor 21's unlinked sales and purchases.
            FileImport import = new FileImport();
            import.getDistributorLink();
            import.getItemLink();
            import.LinkCustomer(TestDatabase.ConnectionString, "IN21.TXT", "SM01");
            import.LinkCustomer(TestDatabase.ConnectionString, "DN21.TXT", "SM01");

            // K7 and Q7 are linked by licence and name; for K8 and Q8 the company's masters get a customer and an item
            Assert.Equal(new[] { "V10|Worli Bar|FL3/888|Mystery Rum|SM01", "V9|Colaba Bar|FL3/002|Royal Malt 180ml|SM01" },
                Rows("select s.vouchernumber, c.name, c.licenceno, i.name, b.userid from sales s join customermaster c on c.id = s.customerid" +
                     " join itemmaster i on i.id = s.itemid join importbatch b on b.id = s.batchid where s.distributorid = ? order by 1", D21));
            // Q7 resolves to the company's I002 in the purchase as well.
            Assert.Equal(new[] { "B9|000000000000001|I002" }, Rows("select vouchernumber, customerid, itemid from purchases where distributorid = ?", D21));
            // Every unlinked sale was posted, including those of the new customer and item.
            Assert.Empty(Rows("select * from unlinkedsales"));
            Assert.Equal("1", TestDatabase.Setting("IMPORTERROR"));
        }

        [Fact]
        public void CustomerHistoryAndBizomSales()
        {
            // V9 sits in unlinkedsales with quantity 4 and in bizomupdatesales with quantity 6,
            // while V8 is only in unlinkedsales.
            TestDatabase.Execute("insert into distributorscustomermaster (distributorid, code, name, licencenumber) values (?, 'K7', 'Colaba Bar', 'FL3/002')", D21);
            TestDatabase.Execute("insert into unlinkedsales (distributorid, vouchernumber, voucherdate, vendorcode, productcode, salequantity) values (?, 'V9', '2025-11-20', 'K7', 'Q7', 4), (?, 'V8', '2025-11-19', 'K7', 'Q7', 1)", D21, D21);
            TestDatabase.Execute("insert into bizomupdatesales (distributorid, vouchernumber, voucherdate, vendorcode, productcode, salequantity) values (?, 'V9', '2025-11-20', 'K7', 'Q7', 6)", D21);
            FileImport import = new FileImport();

            import.getCustomerHistoryLog();
            import.getCustomerHistoryLog();
            // getCustomerHistoryLog runs twice before K7's rename and twice after it. The log then
            // holds one row per distinct name, so a repeated call adds nothing and a changed name
            // adds a row.
            TestDatabase.Execute("update distributorscustomermaster set name = 'Colaba Bar and Restaurant' where distributorid = ? and code = 'K7'", D21);
            import.getCustomerHistoryLog();
            import.getCustomerHistoryLog();
            import.BizomUpdateSales(TestDatabase.ConnectionString, "", "");

            Assert.Equal(new[] { "K7|Colaba Bar", "K7|Colaba Bar and Restaurant" }, Rows("select code, name from customerhistorylog where distributorid = ? order by name", D21));
            // BizomUpdateSales replaces V9's quantity 4 with 6 and leaves V8 at 1.
            Assert.Equal(new[] { "V8|1", "V9|6" }, Rows("select vouchernumber, salequantity from unlinkedsales order by 1"));
            // The update table is emptied once its rows are applied.
            Assert.Empty(Rows("select * from bizomupdatesales"));
        }

        [Fact]
        public void TemplateFilePostsIntoItsTemplateTable()
        {
            // Each template line is product, date and quantity, and the distributor comes from the
            // file name.
            Send("TemplateImportPath", "SOLB_BD01_TEMPLATE1.txt", "\"P1\",\"30/11/2025\",\"48\"", "\"P2\",\"30/11/2025\",\"12\"");

            Assert.Empty(Rows(new FileImport().ImportFile_TemplateInsert(TestDatabase.ConnectionString, "", "")));
            // A second file of the same name with a 31 Dec line replaces BD01's two 30 Nov rows,
            // since only the 31 Dec row remains afterwards.
            Send("TemplateImportPath", "SOLB_BD01_TEMPLATE1.txt", "\"P1\",\"31/12/2025\",\"40\"");
            Assert.Empty(Rows(new FileImport().ImportFile_TemplateInsert(TestDatabase.ConnectionString, "", "")));

            // the template's columns (TemplateDetails, in order) with the distributor's id in front
            Assert.Equal(new[] { BD01 + "|P1|31/12/2025|40" }, Rows("select * from closingstock"));
            // The staging table and the inbound folder end empty. The backup copy is named with a
            // suffix after SOLB_BD01_TEMPLATE1_ and an upper-case .TXT.
            Assert.Empty(Rows("select * from closingstock_bulkinsert"));
            Assert.Empty(Directory.GetFiles(TestDatabase.Setting("TemplateImportPath")));
            Assert.NotEmpty(Directory.GetFiles(TestDatabase.Setting("WholeFileBackupPath"), "SOLB_BD01_TEMPLATE1_*.TXT"));
        }

        [Fact]
        public void TemplateFileOfAnUnknownDistributorIsAnError()
        {
            Send("TemplateImportPath", "SOLB_BD01_TEMPLATE1.txt", "\"P1\",\"30/11/2025\",\"48\"");
            // XX01 matches no distributor, so its rows break closingstock's foreign key.
            Send("TemplateImportPath", "SOLB_XX01_TEMPLATE1.txt", "\"P9\",\"30/11/2025\",\"5\"");

            string[] errors = Rows(new FileImport().ImportFile_TemplateInsert(TestDatabase.ConnectionString, "", ""));

            Assert.Single(errors);
            // The single error row is the file name, then this fixed prefix and the database's
            // message, which contains 'foreign key'.
            Assert.StartsWith("SOLB_XX01_TEMPLATE1.txt|Error While calculating date -- ", errors[0]);
            Assert.Contains("foreign key", errors[0]);
            // The failed file stays in TemplateImportPath, while BD01's file is consumed and its
            // line posted.
            Assert.Single(Directory.GetFiles(TestDatabase.Setting("TemplateImportPath")));
            Assert.Equal(new[] { BD01 + "|P1|30/11/2025|48" }, Rows("select * from closingstock"));
            // No row with a blank distributorid was written for the XX01 line.
            Assert.Equal(0, Convert.ToInt32(TestDatabase.Scalar("select count(*) from closingstock where distributorid = ''")));
        }

        [Fact]
        public void ItemNameFromTheFileIsReviewedIntoTheMaster()
        {
            // The master already has P2 as 'SILVER GIN 750ML', and the file brings 'Silver Gin 750
            // ml' for P2 and a new P3.
            TestDatabase.Execute("insert into distributorsitemmaster (distributorid, code, name, bottlepercase) values (?, 'P2', 'SILVER GIN 750ML', 12)", BD01);
            Send("InspectedFilePath", "SOLB_BD01_PRODUCT.txt", "\"P2\",\"Silver Gin 750 ml\",\"12\",\"1\"", "\"P3\",\"Royal Malt 180ml\",\"48\",\"1\"");
            Assert.Empty(Rows(new FileImport().ImportADFile_New(TestDatabase.ConnectionString, BD01, "BD01", DateTime.Today)));
            FileImport import = new FileImport();

            // A review row holds distributor, code, the file's name and the master's current name.
            // P3 is not listed because it is new rather than changed.
            Assert.Equal(new[] { BD01 + "|P2|Silver Gin 750 ml|SILVER GIN 750ML" }, Rows(import.DisplayItem(TestDatabase.ConnectionString)));
            import.Update(TestDatabase.ConnectionString, BD01, "P2", "Silver Gin 750 ml", "SILVER GIN 750ML", "ADMIN");

            // Once Update accepts the new name, nothing is left to review. The master carries the
            // file's name, and distributorsitemmasterupdate logs old name, new name, today's date
            // and ADMIN.
            Assert.Empty(Rows(import.DisplayItem(TestDatabase.ConnectionString)));
            Assert.Equal(new[] { "P2|Silver Gin 750 ml", "P3|Royal Malt 180ml" }, Rows("select code, name from distributorsitemmaster where distributorid = ? order by code", BD01));
            Assert.Equal(new[] { BD01 + "|P2|SILVER GIN 750ML|Silver Gin 750 ml|" + DateTime.Today.ToString("yyyy-MM-dd") + "|ADMIN" },
                Rows("select * from distributorsitemmasterupdate"));
        }
    }
}
