/*
 * Exercises the file-import pages end to end: each test signs in as its own user, opens an import
 * page, posts the save button with an uploaded file, then checks the page's message and the rows
 * written under that user. Distinct user ids keep the tests apart, since they share one Site
 * through the xUnit collection. The failure cases check the error shown, that no rows were added
 * and that uploaded copies are gone.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

// File-import jobs: BSE corporate actions, NCDEX closing rates, CSTC, daily margin, INRX closing rates.
[Collection("site")]
public class ImportTests
{
    readonly Site site;
    public ImportTests(Site site) { this.site = site; }

    /// <summary>
    /// Signs in with the given user and exchange segment, then opens the page under management; the
    /// session decides which segment the page works in.
    /// </summary>
    Browser Page(string page, string user = "1", string exchangeSegment = "1")
    {
        var browser = new Browser(site).SignIn(user: user, exchangeSegment: exchangeSegment);
        browser.Get("management/" + page);
        return browser;
    }

    [Fact]
    public void BseCorporateActionsAreImportedAndBothCopiesDeleted()
    {
        var browser = new Browser(site).SignIn(user: "41", segment: "4");
        browser.Get("management/BSECADetail.aspx");
        browser.Post("BtnSave", button: true, files: ("OFDSelectFile", "bseca.csv", "Code,Company,Purpose,ExDate,RecordDate\n500001,ABC Ltd,Dividend,01-12-2026,02-12-2026\n500002,XYZ Ltd,Bonus,03-12-2026,04-12-2026\n"));
        Assert.Contains("File :  bseca.csv  Successfully Uploaded !", browser.Html);
        // Two data lines give two rows, both stamped with the session's segment 4.
        Assert.Equal(new[] { "4", "4" }, site.Rows("select ExcSegmt from Trans_BSECADetail where ModifyUser = 41").Select(r => r[0]));
        // Neither the SQL files folder nor the site's Uploads folder keeps a copy after the
        // import.
        Assert.False(File.Exists(site.SqlFiles + "bseca.csv"));
        Assert.False(File.Exists(Path.Combine(site.SiteDir, "Uploads", "bseca.csv")));
    }

    [Fact]
    public void BseImportShowsTheProcedureError()
    {
        var browser = Page("BSECADetail.aspx", user: "32");
        // The data line carries only a code, so required columns stay empty, the procedure fails
        // and its error text reaches the page.
        browser.Post("BtnSave", button: true, files: ("OFDSelectFile", "bad.csv", "Code,Company\n500003\n"));
        Assert.Contains("NOT NULL constraint failed", browser.Html);
        Assert.Contains("Error importing. Please try again", browser.Html);
        Assert.Empty(site.Rows("select * from Trans_BSECADetail where ModifyUser = 32"));
    }

    [Fact]
    public void NcdexClosingRatesCsvIsImported()
    {
        var browser = Page("BankAccMaster.aspx", user: "33", exchangeSegment: "9");
        // ddlFileList value 1 picks the CSV import, and the session's exchange segment is 9.
        browser.Post("BtnSave", new Dictionary<string, string> { ["ddlFileList"] = "1" }, button: true, files: ("NCDEXSelectFile", "bhav14_12_2026.csv", "Symbol,Expiry,Close\nGUARSEED,20-12-2026,5120.50\nCHANA,20-12-2026,4410\n"));
        Assert.Contains("alert('Your CSV File Import Successfully')", browser.Html);
        // Ordered by Symbol descending, the first row is GUARSEED, stamped with the session's
        // exchange segment.
        Assert.Equal(new[] { "GUARSEED", "9" }, site.Rows("select Symbol, ExchangeSegmentID from Trans_NCDEXClosingRates where ModifyUser = 33 order by Symbol desc")[0]);
        // A file with a header and no data lines is not reported as imported.
        browser.Post("BtnSave", new Dictionary<string, string> { ["ddlFileList"] = "1" }, button: true, files: ("NCDEXSelectFile", "bhav15_12_2026.csv", "Symbol,Expiry,Close\n"));
        Assert.DoesNotContain("Import Successfully", browser.Html);
    }

    [Fact]
    public void NcdexXlsImportFailureIsShownAndItsUploadDeleted()
    {
        var browser = Page("BankAccMaster.aspx", user: "39", exchangeSegment: "9");
        // Choice 2 reads the upload as a workbook, so plain text makes the import fail.
        browser.Post("BtnSave", new Dictionary<string, string> { ["ddlFileList"] = "2" }, button: true, files: ("NCDEXSelectFile", "bhav14_12_2026.xls", "not a workbook"));
        Assert.Contains("Error importing. Please try again", browser.Html);
        // The failed upload is removed, so no bhav file is left in Uploads.
        Assert.Empty(Directory.GetFiles(Path.Combine(site.SiteDir, "Uploads"), "bhav*"));
    }

    [Fact]
    public void NcdexImportWithoutAFileAsksForOne()
    {
        var browser = Page("BankAccMaster.aspx");
        // No file part is sent at all.
        browser.Post("BtnSave", button: true);
        Assert.Contains("alert('Selected File Cannot Be Blank!')", browser.Html);
    }

    [Fact]
    public void CstcImportLoadsOnlyTheTickedTypes()
    {
        // Without a grant the page is refused, as PageTests shows.
        site.Grant("1", "management/Settlementiframe.aspx");
        var browser = Page("Settlementiframe.aspx");
        // Fields keeps only checked boxes, so these three are the ones ticked when the page opens.
        Assert.Equal(new[] { "chkA", "chkN", "chkW" }, browser.Fields().Keys.Where(k => k.StartsWith("chk")).OrderBy(k => k));
        // The first column is the settlement type; Q has no ticked box, so only the N and W lines
        // are loaded.
        browser.Post("BtnSave", button: true, files: ("OFDSelectFile", "cstc.csv", "N,2026001,C1,INE001A01036,10\nW,2026001,C2,INE001A01036,20\nQ,2026001,C3,INE001A01036,30\n"));
        Assert.Contains("File cstc.csv Successfully Updated", browser.Html);
        Assert.Equal(new[] { "N", "W" }, site.Rows("select SettlementType from Trans_CSTC where SettlementNumber = '2026001' order by 1").ConvertAll(r => r[0]));
    }

    [Fact]
    public void CstcImportRefusesAnotherExtension()
    {
        site.Grant("1", "management/Settlementiframe.aspx");
        var browser = Page("Settlementiframe.aspx");
        // Only the extension is wrong; the content matches the accepted layout.
        browser.Post("BtnSave", button: true, files: ("OFDSelectFile", "cstc.pdf", "N,2026099,C1,INE001A01036,10\n"));
        Assert.Contains("InValid File Selection!", browser.Html);
        Assert.DoesNotContain("Successfully Updated", browser.Html);
        Assert.Empty(site.Rows("select * from Trans_CSTC where SettlementNumber = '2026099'"));
    }

    [Fact]
    public void McxDailyMarginIsImported()
    {
        var browser = Page("frmScriptIsinBSE.aspx", user: "35", exchangeSegment: "7");
        // The page shows the file name pattern expected for the session's exchange segment 7.
        Assert.Contains("DailyMargin_YYYYMMDDhhmmss.csv", browser.Html);
        browser.Post("BtnSave", button: true, files: ("OFDSelectFile", "DailyMargin_20261214100000.csv", "Date,Symbol,Margin\n2026-12-14,GOLD,6.5\n"));
        // No space separates the file name from Successfully, and the stored row takes MCX as its
        // exchange.
        Assert.Contains("File DailyMargin_20261214100000.csvSuccessfully Uploaded", browser.Html);
        Assert.Equal(new[] { "MCX", "2026-12-14", "GOLD" }, site.Rows("select Exchange, MarginDate, Symbol from Trans_DailyComMargin where ModifyUser = 35")[0]);
        // An xlsx file is refused and no second row is added.
        browser.Post("BtnSave", button: true, files: ("OFDSelectFile", "DailyMargin_20261215100000.xlsx", "Date,Symbol,Margin\n2026-12-15,SILVER,7\n"));
        Assert.Contains("InValid File Selection!", browser.Html);
        Assert.Single(site.Rows("select * from Trans_DailyComMargin where ModifyUser = 35"));
    }

    [Fact]
    public void NcdexDailyMarginTakesTheDateFromTheFileName()
    {
        var browser = Page("frmScriptIsinBSE.aspx", user: "36", exchangeSegment: "9");
        // For exchange segment 9 the pattern carries the date as DDMMYYYY.
        Assert.Contains("DLYMGN_DDMMYYYY_01.csv", browser.Html);
        browser.Post("BtnSave", button: true, files: ("OFDSelectFile", "DLYMGN_14122026_01.csv", "Symbol,Margin\nCHANA,8.25\n"));
        Assert.Contains("File DLYMGN_14122026_01.csvSuccessfully Uploaded", browser.Html);
        // The file has no date column, so the margin date comes from the file name.
        Assert.Equal(new[] { "NCDEX", "2026-12-14", "CHANA" }, site.Rows("select Exchange, MarginDate, Symbol from Trans_DailyComMargin where ModifyUser = 36")[0]);
    }

    [Fact]
    public void InrxClosingRatesAreImportedAndUnknownProductsListed()
    {
        site.Grant("37", "management/frm_INRXClosingRates.aspx");
        // Only USDINR and EURINR are known products, so XYZINR in the file is unknown.
        site.Exec("insert into Master_Products (Products_ID, Products_Name) values (3701, 'USDINR'), (3702, 'EURINR')");
        var browser = Page("frm_INRXClosingRates.aspx", user: "37");
        browser.Post("BtnSave", button: true, files: ("OFDSelectFile", "inrx.csv", "Product,Rate\nUSDINR,83.25\nEURINR,90.1\nXYZINR,1.5\n"));
        // Two known lines are imported, and the unknown product is listed in the grid that
        // HideShowGrid('1') shows.
        Assert.Contains("alert('2 Closing Rates Imported')", browser.Html);
        Assert.Contains("XYZINR", browser.Html);
        Assert.Contains("HideShowGrid('1')", browser.Html);
        Assert.Equal(2, site.Rows("select * from Trans_INRXClosingRates where ModifyUser = '37'").Count);
    }

    [Fact]
    public void InrxImportWritesTheDebugFileWhenTheSegmentDebugs()
    {
        site.Grant("38", "management/frm_INRXClosingRates.aspx");
        // The debug setting is stored for segment 38, so signing in with segment 38 makes the
        // import write one debug file holding the procedure call.
        site.Exec("insert into Config_GlobalSettings values (38, 'GS_DEBUGSTATE', 1)");
        var browser = new Browser(site).SignIn(user: "38", segment: "38");
        browser.Get("management/frm_INRXClosingRates.aspx");
        browser.Post("BtnSave", button: true, files: ("OFDSelectFile", "inrx38.csv", "Product,Rate\nUSDINR,83.25\n"));
        // Assert.Single needs this file to be the only one in the debugging folder.
        string[] files = Directory.GetFiles(Path.Combine(site.SiteDir, "ExportFiles", "ServerDebugging"));
        Assert.Single(files);
        Assert.Contains("@Module='INRXClosingRates'", File.ReadAllText(files[0]));
    }
}
