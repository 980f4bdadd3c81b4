<%@ Page Language="C#" %>
<%@ Import Namespace="CallaTo" %>
<script runat="server">
    // The criteria-engine trees of CallaTo, as the web front end makes them: one XML file of brands,
    // areas and customer classes for each user of type 1 or 2, under the folder treeImgs of this site.
    // With ?favourites=run, also the due scheduled favourites (processData "Excel"), whose report writers
    // use the session of the page.
    void Page_Load(object sender, EventArgs e)
    {
        TestMailImport tmi = new TestMailImport();
        tmi.createBrandXML();
        tmi.createAreaXML();
        tmi.createCustClassXML();
        if (Request.QueryString["favourites"] == "run")
            new TestMailImport().processData("Excel", "", "", 0, "", "", "");
        Response.ContentType = "text/plain";
        foreach (string file in System.IO.Directory.GetFiles(Server.MapPath("."), "*.XML", System.IO.SearchOption.AllDirectories))
            Response.Write(file + "\n");
    }
</script>
