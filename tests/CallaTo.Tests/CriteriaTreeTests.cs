/*
 * Builds the criteria-engine XML trees two ways and checks their contents. The first way runs the
 * form's area and customer class methods with the process working directory switched into a
 * temporary folder. The second runs TestMailImport's methods inside an ASP.NET application host
 * created in that same folder. Each test loads the written files back as XmlDocument and compares
 * the value attributes that XPath selects. Settings that a test changes in the shared test
 * database are put back in finally blocks or in Dispose, so later tests see the sample values
 * again.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using System.Xml;
using SolbeRio;
using Xunit;

namespace CallaTo.Tests
{
    // The criteria-engine trees: SolbeRio's own createAreaXML and createCustClassXML (run when CRITERIAENGINE
    // is True), and CallaTo's createBrandXML, createAreaXML and createCustClassXML, which a web page calls.
    // Settings of the sample data (Data/sample_criteria.sql): ASMRETAIL ASM01, ASMINSTITUTION ASM02, NIM NIM1,
    // INSTITUTIONID 'OZ09', OFFLICENCE 'LT01', OTHERCUSTCLASS 'CC09'.
    public class CriteriaTreeTests : IDisposable
    {
        /// <summary>
        /// A random name gives each test instance its own tree folder, so trees left by one test
        /// never satisfy another test's asserts; Dispose deletes it.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "criteria-" + Path.GetRandomFileName());
        /// <summary>
        /// Captured at construction so Dispose can restore the working directory even when
        /// RunProgramTrees throws before it restores it itself.
        /// </summary>
        readonly string currentDirectory = Environment.CurrentDirectory;

        public CriteriaTreeTests()
        {
            // WebTree reads treeImgs/<name> as a real subfolder, so the subfolder has to exist
            // before the web application writes into it.
            Directory.CreateDirectory(Path.Combine(folder, "treeImgs"));
        }

        public void Dispose()
        {
            // The working directory is restored before the folder is deleted, so the process is
            // not left sitting in a directory that no longer exists.
            Environment.CurrentDirectory = currentDirectory;
            Directory.Delete(folder, true);
            // Puts back the two sample values that tests change; OTHERCUSTCLASS keeps its single
            // quotes because the trees use the setting text as it stands.
            TestDatabase.SetSetting("AREALEVEL1ID", "1");
            TestDatabase.SetSetting("OTHERCUSTCLASS", "'CC09'");
        }

        // SolbeRio writes treeImgs\<user>... relative to its working folder (on Linux '\' is part of the name)
        XmlDocument ProgramTree(string name)
        {
            XmlDocument xml = new XmlDocument();
            // The name is joined with a literal backslash rather than Path.Combine so the path
            // matches the one the program writes: a subfolder on Windows, a single file name
            // inside folder on Linux.
            xml.LoadXml(File.ReadAllText(Path.Combine(folder, "treeImgs\\" + name)));
            return xml;
        }

        // the form's two trees, in the order of its Load handler
        void RunProgramTrees()
        {
            // The program writes relative paths, so it must run from folder; if either call
            // throws, the restore below is skipped and Dispose restores the directory instead.
            Environment.CurrentDirectory = folder;
            frmSelsalixFavoriteReport form = StartPathTests.Form();
            form.createAreaXML();
            form.createCustClassXML();
            Environment.CurrentDirectory = currentDirectory;
        }

        static string[] Values(XmlDocument xml, string xpath)
        {
            // Returns the value attributes in document order; no match gives an empty array, which
            // the Assert.Empty checks rely on, and a missing attribute gives an empty string.
            return xml.SelectNodes(xpath).Cast<XmlElement>().Select(e => e.GetAttribute("value")).ToArray();
        }

        [Fact]
        public void SolbeRioWritesTheAreaTreeOfEachManager()
        {
            RunProgramTrees();

            // ADMIN (top area): every zone of the retail manager's customers, with their octroi zones outside the institutions
            XmlDocument admin = ProgramTree("ADMINArea.XML");
            // Both zones must appear under Retail in the Mumbai relation, in the order 011 then
            // 012.
            Assert.Equal(new[] { "000000000000011", "000000000000012" }, Values(admin, "/Area/RelInst[@name='Mumbai']/Area1[@name='Retail']/Subzone"));
            Assert.Equal(new[] { "OZ01" }, Values(admin, "//Subzone[@value='000000000000011']/OctroiZone"));
            Assert.Equal(new[] { "OZ02" }, Values(admin, "//Subzone[@value='000000000000012']/OctroiZone"));
            // OZ09 is the INSTITUTIONID setting, so the institution branch holds that octroi zone
            // instead of listing it under a subzone.
            Assert.Equal(new[] { "OZ09" }, Values(admin, "/Area/RelInst/RelInst[@name='Institution']/Area1"));
            // The relation node directly under the root with parentid 'Area' carries the NIM
            // setting.
            Assert.Equal(new[] { "NIM1" }, Values(admin, "/Area/RelInst[@parentid='Area']"));

            // ASM02 (South Zone): only that zone; ASM01 shares no institution customers with ASM02
            Assert.Equal(new[] { "000000000000012" }, Values(ProgramTree("ASM02Area.XML"), "//Subzone"));
            XmlDocument asm01 = ProgramTree("ASM01Area.XML");
            Assert.Equal(new[] { "000000000000011" }, Values(asm01, "//Subzone"));
            Assert.Empty(Values(asm01, "//RelInst[@name='Institution']/Area1"));
            // No tree is written for SM01, which checks that only managers get an area file.
            Assert.False(File.Exists(Path.Combine(folder, "treeImgs\\SM01Area.XML")));
        }

        [Fact]
        public void SolbeRioWritesTheCustomerClassTreeOfEachManager()
        {
            RunProgramTrees();

            XmlDocument admin = ProgramTree("ADMINCustClass.XML");
            Assert.Equal(new[] { "CC01" }, Values(admin, "/CustomerClass/Customer1[@name='Off Premise']/CustClass"));
            Assert.Equal(new[] { "CC02" }, Values(admin, "/CustomerClass/Customer1[@name='On Premise']/CustClass"));
            Assert.Equal(new[] { "CC03" }, Values(admin, "/CustomerClass/Customer1[@name='Institution']/CustClass"));
            // The Temporary node's value is the OTHERCUSTCLASS setting text, quotes included.
            Assert.Equal(new[] { "'CC09'" }, Values(admin, "/CustomerClass/Customer1[@name='Temporary']"));

            XmlDocument asm02 = ProgramTree("ASM02CustClass.XML");
            Assert.Empty(Values(asm02, "//Customer1[@name='Off Premise']/CustClass"));
            Assert.Equal(new[] { "CC03" }, Values(asm02, "//Customer1[@name='Institution']/CustClass"));
        }

        [Fact]
        public void TheTopAreaTakesItsLevelFromAreaLevel1IdAndALevelOutside1To7GetsNoAreaTree()
        {
            TestDatabase.SetSetting("AREALEVEL1ID", "0");

            RunProgramTrees();

            // With level 0 the ADMIN file still exists but is empty; ASM01's tree below shows that
            // the other managers are unaffected.
            Assert.Equal(0, new FileInfo(Path.Combine(folder, "treeImgs\\ADMINArea.XML")).Length);
            Assert.Equal(new[] { "000000000000011" }, Values(ProgramTree("ASM01Area.XML"), "//Subzone"));
        }

        [Fact]
        public void OtherCustClassIsLeftOutOfTheGroupsAndGetsTheTemporaryNode()
        {
            TestDatabase.SetSetting("OTHERCUSTCLASS", "'CC02'");
            RunProgramTrees();
            XmlDocument set = ProgramTree("ADMINCustClass.XML");
            Assert.Empty(Values(set, "//Customer1[@name='On Premise']/CustClass"));
            Assert.Equal(new[] { "'CC02'" }, Values(set, "//Customer1[@name='Temporary']"));

            TestDatabase.Execute("delete from settings where id = 'OTHERCUSTCLASS'");
            RunProgramTrees();
            XmlDocument unset = ProgramTree("ADMINCustClass.XML");
            Assert.Equal(new[] { "CC02" }, Values(unset, "//Customer1[@name='On Premise']/CustClass"));
            Assert.Empty(Values(unset, "//Customer1[@name='Temporary']"));
        }

        [Fact]
        public void AManagerWithoutAnAreaGetsNoAreaTree()
        {
            // ASM00 comes after ADMIN (the top area): it takes no level of ADMIN's
            TestDatabase.Execute("insert into usermaster (id, name, type, areaid) values ('ASM00', 'No Area', '2', '')");
            // The inserted user is removed in finally so a failing tree run cannot leave ASM00
            // behind for the other tests.
            try
            {
                RunProgramTrees();
                RunWebTrees("createAreaXML");
            }
            finally
            {
                TestDatabase.Execute("delete from usermaster where id = 'ASM00'");
            }
            // Two paths are checked: the backslash name that SolbeRio writes and the real
            // subfolder file that the web tree writes.
            Assert.Equal(0, new FileInfo(Path.Combine(folder, "treeImgs\\ASM00Area.XML")).Length);
            Assert.Equal(0, new FileInfo(Path.Combine(folder, "treeImgs", "ASM00Area.XML")).Length);
        }

        [Fact]
        public void WithoutARetailManagerCallaToPutsTheZonesOfTheManagersAreaUnderRetail()
        {
            // An empty ASMRETAIL is restored in finally; the expected result is every zone of
            // ADMIN's area listed under Retail.
            TestDatabase.SetSetting("ASMRETAIL", "");
            try
            {
                RunWebTrees("createAreaXML");
            }
            finally
            {
                TestDatabase.SetSetting("ASMRETAIL", "ASM01");
            }
            Assert.Equal(new[] { "000000000000011", "000000000000012" }, Values(WebTree("ADMINArea.XML"), "//Area1[@name='Retail']/Subzone"));
        }

        [Fact]
        public void ATreeQueryThatFailsGivesTheDatabaseError()
        {
            // an empty INSTITUTIONID leaves the octroi zones' "not in ()" without a value
            TestDatabase.SetSetting("INSTITUTIONID", "");
            // The log length before the run is saved so that only the text logged by this run is
            // searched for the syntax error.
            int logLength = TestDatabase.FavouriteLog.Length;
            Exception error;
            try
            {
                RunProgramTrees();
                // Both runs happen before the setting is restored; the error from the reflective
                // call in the web application arrives wrapped, which is why InnerException is
                // checked for the ODBC type.
                error = Record.Exception(() => RunWebTrees("createAreaXML"));
            }
            finally
            {
                TestDatabase.SetSetting("INSTITUTIONID", "'OZ09'");
            }
            Assert.IsType<System.Data.Odbc.OdbcException>(error.InnerException);
            Assert.Contains("syntax error", TestDatabase.FavouriteLog.Substring(logLength));
        }

        // CallaTo's trees in an ASP.NET application of their own (folder, with web.config and bin/), as a page calls them
        XmlDocument WebTree(string name)
        {
            XmlDocument xml = new XmlDocument();
            // Loads from the treeImgs subfolder, where the web application writes its files.
            xml.Load(Path.Combine(folder, "treeImgs", name));
            return xml;
        }

        void RunWebTrees(params string[] calls)
        {
            // Each call creates a new application host for folder, rewriting its web.config and
            // bin first.
            WebApplication(folder).Run(calls);
        }

        // an ASP.NET application in folder (its web.config with the tests' appSettings, its bin/)
        internal static WebPage WebApplication(string folder)
        {
            // The test assembly's own directory is the source for the assemblies that the hosted
            // application needs.
            string bin = Path.GetDirectoryName(typeof(CriteriaTreeTests).Assembly.Location);
            Directory.CreateDirectory(Path.Combine(folder, "bin"));
            // The host loads WebPage and the code under test from folder/bin, so these assemblies
            // are copied there, overwriting earlier copies.
            foreach (string file in new[] { "CallaTo.Tests.dll", "CallaTo.dll", "DotNetZip.dll", "Microsoft.Office.Interop.Excel.dll", "xunit.core.dll", "xunit.abstractions.dll" })
                File.Copy(Path.Combine(bin, file), Path.Combine(folder, "bin", file), true);
            // Connection strings are XML-escaped so quotes or ampersands in them keep web.config
            // well formed.
            File.WriteAllText(Path.Combine(folder, "web.config"),
                "<configuration><appSettings><add key=\"ConnectionString\" value=\"" + System.Security.SecurityElement.Escape(TestDatabase.ConnectionString) + "\" />"
                + "<add key=\"SqlConnectionString\" value=\"" + System.Security.SecurityElement.Escape(System.Configuration.ConfigurationSettings.AppSettings["SqlConnectionString"]) + "\" />"
                + "</appSettings></configuration>");
            // CreateApplicationHost returns a proxy to a WebPage in the application's own domain,
            // which works because WebPage derives from MarshalByRefObject.
            return (WebPage)ApplicationHost.CreateApplicationHost(typeof(WebPage), "/", folder);
        }

        [Fact]
        public void CallaToWritesTheBrandAreaAndCustomerClassTreesOfEachManagerInItsWebApplication()
        {
            RunWebTrees("createBrandXML", "createAreaXML", "createCustClassXML");

            // brands in their sequence (of their items' display order), each with its items in display order
            XmlDocument brand = WebTree("ADMINBrand.XML");
            // BR02 comes before BR01, following the brand sequence rather than the id order.
            Assert.Equal(new[] { "BR02", "BR01" }, Values(brand, "/Brand/Brand1"));
            Assert.Equal(new[] { "I001", "I002" }, Values(brand, "/Brand/Brand1[@value='BR01']/Item"));

            // ADMIN (top area): the zones of all the retail manager's customers; ASM02 (South Zone): that zone only
            XmlDocument admin = WebTree("ADMINArea.XML");
            Assert.Equal(new[] { "000000000000011", "000000000000012" }, Values(admin, "/Area/RelInst[@name='Mumbai']/Area1[@name='Retail']/Subzone"));
            Assert.Equal(new[] { "OZ01" }, Values(admin, "//Subzone[@value='000000000000011']/OctroiZone"));
            Assert.Equal(new[] { "OZ09" }, Values(admin, "/Area/RelInst/RelInst[@name='Institution']/Area1"));
            Assert.Equal(new[] { "NIM1" }, Values(admin, "/Area/RelInst[@parentid='Area']"));
            Assert.Equal(new[] { "000000000000012" }, Values(WebTree("ASM02Area.XML"), "//Subzone"));

            XmlDocument custClass = WebTree("ADMINCustClass.XML");
            Assert.Equal(new[] { "CC01" }, Values(custClass, "//Customer1[@name='Off Premise']/CustClass"));
            Assert.Equal(new[] { "CC02" }, Values(custClass, "//Customer1[@name='On Premise']/CustClass"));
            Assert.Equal(new[] { "CC03" }, Values(custClass, "//Customer1[@name='Institution']/CustClass"));
        }

        [Fact]
        public void CallaToWritesEachBrandOnceWhenItsBrandTreeIsMadeAgain()
        {
            // Making the tree twice must not repeat brands, so the second run replaces the first
            // file's content instead of adding to it.
            RunWebTrees("createBrandXML", "createBrandXML");

            Assert.Equal(new[] { "BR02", "BR01" }, Values(WebTree("ASM01Brand.XML"), "/Brand/Brand1"));
        }
    }

    // A request of the web application: its HttpContext (Server.MapPath, Session) around the calls of one TestMailImport
    public class WebPage : MarshalByRefObject
    {
        public void Run(string[] calls)
        {
            // SimpleWorkerRequest gives HttpContext a request rooted in the application folder,
            // which Server.MapPath resolves against.
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("Default.aspx", "", new StringWriter()));
            // Adds a new in-process session with a 20-minute timeout, so code that reads Session
            // finds one.
            SessionStateUtility.AddHttpSessionStateToContext(HttpContext.Current, new HttpSessionStateContainer("criteria",
                new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            // One instance serves every call, so any state a call leaves on it is seen by the
            // calls after it.
            TestMailImport tmi = new TestMailImport();
            foreach (string call in calls)
                typeof(TestMailImport).GetMethod(call).Invoke(tmi, null);
        }

        // the due scheduled favourites, run from the page as processData("Excel") runs them
        public void RunFavourites()
        {
            // An empty call list only sets up the context and session that processData needs.
            Run(new string[0]);
            new TestMailImport().processData("Excel", "", "", 0, "", "", "");
        }
    }
}
