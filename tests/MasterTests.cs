/*
 * Checks the master and list pages: DP charges, settlement fees, slip book stock and margin
 * holdback. Each test seeds its own rows through site.Exec, with ids built from a number unique to
 * that test, signs in with a matching user, company and segment, and then checks the rendered
 * grid, callback answers or the rows left in the database. Grid actions are posted as control
 * postbacks with a CB| or DELETEROW| argument, the way the page's client script sends them.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xunit;

// Masters and lists: DP charges, settlement fees, slip book stock, margin holdback.
[Collection("site")]
public class MasterTests
{
    readonly Site site;
    public MasterTests(Site site) { this.site = site; }

    /// <summary>
    /// Signs in with the given user, company and segment, then opens the page under management.
    /// </summary>
    Browser Page(string url, string user, string company, string segment)
    {
        var browser = new Browser(site).SignIn(user: user, company: company, segment: segment);
        browser.Get("management/" + url);
        return browser;
    }

    /// <summary>
    /// Builds a dictionary from alternating keys and values, e.g. Values("a", "1", "b", "2") gives
    /// a=1 and b=2; the count must be even.
    /// </summary>
    static Dictionary<string, string> Values(params string[] pairs)
    {
        var values = new Dictionary<string, string>();
        for (int i = 0; i < pairs.Length; i += 2) values[pairs[i]] = pairs[i + 1];
        return values;
    }

    void SeedDpCharges(string n)
    {
        site.Grant(n, "management/DpCharges.aspx");
        site.Exec("insert into tbl_master_company values (@p0, 'Company ' || @p0), (@p0 || 'B', 'No DP Ltd')", "C" + n);
        site.Exec("insert into tbl_master_segment values (@p0, 'NSDL')", n);
        site.Exec("insert into tbl_master_companyExchange values (@p0, @p1, NULL, NULL, 'NSDL', 'IN' || @p0), (@p0 + 1, @p1, NULL, NULL, 'CDSL', 'IN' || (@p0 + 1))", n, "C" + n);
        site.Exec("insert into tbl_master_companyDp values (@p0, 'IN' || @p1, 'NSDL')", "C" + n, n);
        site.Exec("insert into Config_DPChargeMain values (@p0, 'IN' || @p0, 'ACC' || @p0, '2026-04-01 00:00:00', '2027-03-31 00:00:00'), (@p0 + 1, 'IN' || @p0, 'GRP' || @p0, '2026-05-01 00:00:00', NULL), (@p0 + 2, 'IN' || (@p0 + 1), 'ACC' || @p0, '2026-06-01 00:00:00', NULL)", n);
    }

    [Fact]
    public void DpChargesListByAccountOrGroupAndDelete()
    {
        SeedDpCharges("1201");
        var browser = Page("DpCharges.aspx", "1201", "C1201", "1201");
        // Fields reads the selected options, so the page preselects the session's company and its
        // DP.
        Assert.Equal("C1201", browser.Fields()["cmbCompany"]);
        Assert.Equal("IN1201", browser.Fields()["cmbDp"]);
        // The page renders quotes inside attributes as &#39;, so the expected text is written in
        // that encoded form.
        Assert.Contains("onkeyup=\"CallAjax(this,&#39;Acc&#39;,event)\"", browser.Html);
        Assert.Contains("onkeyup=\"CallAjax(this,&#39;GroupHrchyDP&#39;,event)\"", browser.Html);

        // Show by account lists only charge 1201: the group charge and the other DP's charge stay
        // hidden.
        browser.Post("DPChargeMainGrid", Values("txtAccount_hidden", "ACC1201"), argument: "CB|Show");
        Assert.Contains("<td>01 Apr 2026</td><td>31 Mar 2027</td>", browser.Html);
        Assert.DoesNotContain("01 May 2026", browser.Html);
        Assert.DoesNotContain("01 Jun 2026", browser.Html);
        Assert.Contains("CallGroup();", browser.Html);
        Assert.Equal("1", browser.Fields()["hd1"]);

        // Switching rbdp to G and clearing the account lists the group charge instead.
        browser.Post("DPChargeMainGrid", Values("rbdp", "G", "txtAccount_hidden", "", "txtGroup_hidden", "GRP1201"), argument: "CB|Show");
        Assert.Contains("<td>01 May 2026</td>", browser.Html);
        Assert.DoesNotContain("01 Apr 2026", browser.Html);

        // DELETEROW|0 deletes the first row shown, the group charge, so 1202 is gone while 1201
        // and 1203 remain.
        browser.Post("DPChargeMainGrid", argument: "DELETEROW|0");
        Assert.DoesNotContain("01 May 2026", browser.Html);
        Assert.Contains("No data to display", browser.Html);
        Assert.Equal(new[] { "1201", "1203" }, site.Rows("select DPChargeMain_ID from Config_DPChargeMain where DPChargeMain_ID between 1201 and 1203 order by 1").ConvertAll(r => r[0]));
    }

    [Fact]
    public void DpChargesCallbackTellsWhetherTheCompanyHasADp()
    {
        SeedDpCharges("1211");
        var browser = Page("DpCharges.aspx", "1211", "C1211", "1211");
        // The callback answers Y for a company linked to a DP and N for the B company, which has
        // none.
        Assert.EndsWith("DP~Y", browser.Callback("DP~C1211"));
        Assert.EndsWith("DP~N", browser.Callback("DP~C1211B"));
        // The DP list follows the chosen company.
        browser.Post("cmbCompany", Values("cmbCompany", "C1211B"));
        // The B company has no DP, so IN1211 no longer appears.
        Assert.DoesNotContain("IN1211", browser.Html);
        // Show for a company without a DP lists nothing.
        browser = Page("DpCharges.aspx", "1211", "C1211B", "1211");
        // Signing in with the B company makes it the page's company from the start.
        browser.Post("DPChargeMainGrid", Values("txtAccount_hidden", "ACC1211"), argument: "CB|Show");
        Assert.Contains("No data to display", browser.Html);
        Assert.Contains("CallGroup();", browser.Html);
    }

    /// <summary>
    /// Seeds three rates for C1301: 1301 and 1302 under segment 1301, the first for product NIFTY13
    /// with no end date and the second closed, and 1303 under segment 0.
    /// </summary>
    void SeedSettlementFees()
    {
        site.Grant("1301", "management/SettlementFee.aspx");
        site.Grant("1302", "management/SettlementFee.aspx");
        site.Exec("insert into tbl_master_company values ('C1301', 'Thirteen Ltd')");
        site.Exec("insert into tbl_master_exchange values (1301, 'NSE')");
        site.Exec("insert into tbl_master_segment values (1301, 'NSE-CM')");
        site.Exec("insert into tbl_master_companyExchange values (1301, 'C1301', 1301, 'CM', '', NULL)");
        site.Exec("insert into Master_Products values (1301, 'NIFTY13')");
        site.Exec("insert into Config_SettlementFee values (1301, 'C1301', 1301, 1301, NULL, NULL, NULL, 0.0125, 'Y', '2026-04-01 00:00:00', NULL), (1302, 'C1301', 1301, NULL, NULL, NULL, NULL, 0.02, 'N', '2025-04-01 00:00:00', '2026-03-31 00:00:00'), (1303, 'C1301', 0, NULL, NULL, NULL, NULL, 0.75, 'N', '2025-04-01 00:00:00', NULL)");
    }

    [Fact]
    public void SettlementFeesOfTheUsersSegmentAreListed()
    {
        SeedSettlementFees();
        var browser = Page("SettlementFee.aspx", "1301", "C1301", "1301");
        // The segment name NSE-CM is shown with an underscore in place of the hyphen.
        Assert.Contains("<td>Thirteen Ltd</td><td>NSE_CM</td><td></td><td>NIFTY13</td><td></td><td>0.0125</td>", browser.Html);
        Assert.Contains("<td>01 Apr 2025</td><td>31 Mar 2026</td>", browser.Html);
        // The segment 0 rate is not listed, because the user's segment exists.
        Assert.DoesNotContain("0.75", browser.Html);
        // Only the closed rate's buttons are disabled.
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(browser.Html, "si-disabled"));
        Assert.Contains("\"cpEND\":\"2\"", browser.Html);

        // A grid callback with an empty command rebinds the same list.
        browser.Post("ServiceTaxGrid", argument: "CB|");
        Assert.Contains("NIFTY13", browser.Html);
        Assert.Contains("\"cpEND\":\"2\"", browser.Html);

        // A segment not found lists segment 0.
        browser = Page("SettlementFee.aspx", "1302", "C1301", "1399");
        Assert.Contains("<td>0.75</td>", browser.Html);
        Assert.DoesNotContain("NIFTY13", browser.Html);
    }

    [Theory]
    [InlineData("1", "application/pdf")]
    [InlineData("2", "application/vnd.ms-excel")]
    [InlineData("3", "application/rtf")]
    [InlineData("4", "text/csv")]
    public void SettlementFeesAreExported(string choice, string type)
    {
        // Each choice gets its own ids, e.g. choice 2 uses user 1312, company C1312 and segment
        // 1312, so the four cases share the database without clashing.
        site.Grant("131" + choice, "management/SettlementFee.aspx");
        site.Exec("insert into tbl_master_segment values (@p0, 'BSE-CM')", 1310 + int.Parse(choice));
        site.Exec("insert into tbl_master_exchange values (@p0, 'BSE')", 1310 + int.Parse(choice));
        site.Exec("insert into tbl_master_companyExchange values (@p0, @p1, @p0, 'CM', '', NULL)", 1310 + int.Parse(choice), "C131" + choice);
        site.Exec("insert into Config_SettlementFee values (@p0, @p1, @p0, NULL, NULL, NULL, NULL, 0.0131, 'N', '2026-04-01 00:00:00', NULL)", 1310 + int.Parse(choice), "C131" + choice);
        var browser = Page("SettlementFee.aspx", "131" + choice, "C131" + choice, (1310 + int.Parse(choice)).ToString());
        // Posting cmbExport as the event target returns a download rather than a page, and its
        // content type names the format.
        browser.Post("cmbExport", Values("cmbExport", choice));
        Assert.Equal(type, browser.ContentType);
        Assert.Contains("0.0131", Encoding.ASCII.GetString(browser.Body));
    }

    [Fact]
    public async Task SlipBookStockGivesTheNextSlipNumberAndSavesABook()
    {
        site.Exec("insert into tbl_master_company values ('C1401', 'Fourteen Ltd')");
        site.Exec("insert into tbl_master_segment values (1401, 'NSDL')");
        site.Exec("insert into tbl_master_companyExchange values (1401, 'C1401', NULL, NULL, 'NSDL', 'IN1401')");
        site.Exec("insert into tbl_trans_Lastsegment values ('C1401', 1401)");
        var browser = Page("SlipBookStock.aspx", "1401", "C1401", "1401");
        // Each DP entry shows the company name with its DP id, and IN1401 is the selected one.
        Assert.Contains("<option value=\"IN1401\" selected=\"selected\">Fourteen Ltd-[IN1401]</option>", browser.Html);

        // The argument is DP id, slip type and an empty third part; with nothing in stock the
        // middle value, the next slip number, is 1.
        browser.Post("ddlDPID", Values("ddlSlipType", "DIS"), argument: "CB|IN1401~DIS~");
        Assert.Contains("{\"cpDataExists\":\",1,0\"}", browser.Html);

        // Ten slips a book from slip 1 to 30 make (30 - 1 + 1) / 10 = 3 books, numbered 1 to 3
        // from book 1, as the stored row shows.
        var book = Values("ddlSlipType", "DIS", "txtStockDate", "14-12-2026", "txtSlipPerBook", "10", "txtSlipNoFrom", "1", "txtSlipNoTo", "30", "txtBookNoFrom", "1", "txtRemarks", "first");
        browser.Post("ASPxComboBox1", book, argument: "CB|3~3");
        // The leading 1 reports the save, and the next slip is now 31.
        Assert.Contains("{\"cpDataExists\":\"1,31\"}", browser.Html);
        Assert.Equal(new[] { "IN1401", "DIS", "1", "3", "1", "30", "3", "1401", "2026-12-14 00:00:00" }, site.Rows("select DpId, SlipType, BookNoFrom, BookNoTo, SlipNoFrom, SlipNoTo, TotalNoOfBooks, CreateUser, StockEntryDate from Master_DPSlipsStock where DpId = 'IN1401'")[0]);
        // Slips already in stock are not stored again.
        book["txtSlipNoFrom"] = "21";
        // Slips 21 to 30 are already in stock, so the answer starts with 0 and the next slip stays
        // 31.
        browser.Post("ASPxComboBox1", book, argument: "CB|4~1");
        Assert.Contains("{\"cpDataExists\":\"0,31\"}", browser.Html);

        // Posting from ddlSlipType runs the same lookup and now starts at slip 31.
        browser.Post("ddlSlipType", Values("ddlSlipType", "DIS"), argument: "CB|IN1401~DIS~");
        Assert.Contains("{\"cpDataExists\":\",31,", browser.Html);

        // The page method gives the same answer.
        using var http = new HttpClient();
        // A fresh client without the session cookie calls the page method, sending the same
        // DP~type~ key as JSON; ASP.NET wraps the result in d.
        string url = site.BaseUrl + "management/SlipBookStock.aspx/GetContactName";
        var answer = await http.PostAsync(url, new StringContent("{\"custid\":\"IN1401~DIS~\"}", Encoding.UTF8, "application/json"));
        Assert.StartsWith("{\"d\":\",31,", await answer.Content.ReadAsStringAsync());
        // A PLG lookup with no stock gives the same starting answer as the empty DIS lookup did.
        answer = await http.PostAsync(url, new StringContent("{\"custid\":\"IN1401~PLG~X\"}", Encoding.UTF8, "application/json"));
        Assert.Equal("{\"d\":\",1,0\"}", await answer.Content.ReadAsStringAsync());
    }

    [Fact]
    public void MarginHoldbackShowsTheClientsStocksInTheCompanysSegments()
    {
        // C1501 owns segments 1501 (CM) and 1502 (FO); segment 1503 belongs to C1509.
        site.Exec("insert into tbl_master_companyExchange values (1501, 'C1501', NULL, 'CM', '', NULL), (1502, 'C1501', NULL, 'FO', '', NULL), (1503, 'C1509', NULL, 'CM', '', NULL)");
        site.Exec("insert into Trans_MarginStocks values ('C1501', 1501, '2026-2027', 'CL15', 'INFY', 'I', 100), ('C1501', 1501, '2026-2027', 'CL15', 'INFY', 'O', 40), ('C1501', 1502, '2026-2027', 'CL15', 'TCS', 'I', 5), ('C1501', 1503, '2026-2027', 'CL15', 'WIPRO', 'I', 7), ('C1501', 1501, '2026-2027', 'CL15B', 'HDFC', 'I', 9)");
        var browser = Page("MarginHoldback.aspx?Client=CL15&Branch=B15", "1501", "C1501", "1");
        Assert.Contains("<td>CL15</td><td>INFY</td><td>60</td>", browser.Html);
        Assert.Contains("<td>CL15</td><td>TCS</td><td>5</td>", browser.Html);
        Assert.DoesNotContain("WIPRO", browser.Html);
        Assert.DoesNotContain("HDFC", browser.Html);

        // A client id holding a quote finds nothing, and the page answers with an alert.
        browser.Get("management/MarginHoldback.aspx?Client=O'Neil&Branch=B15");
        Assert.Contains("alert('No Record Found !!')", browser.Html);
    }
}
