/*
 * Runs the processing pages against seeded trades: each test inserts trades and settlements
 * straight into the database, signs in with a matching company, segment and settlement, posts the
 * page's buttons, and checks the script calls the page emits and the rows it writes. Users,
 * companies and trade ids differ per test so the tests can share one database. TradeView and
 * RatePage seed their shared rows only once per run through the static seeded set, and several
 * tests then reuse that data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// Processing jobs: CF MTM, spot expiry, spot trade processing, the trade view, market rate change.
[Collection("site")]
public class ProcessingTests
{
    readonly Site site;
    public ProcessingTests(Site site) { this.site = site; }

    /// <summary>
    /// Grants the page without its query string to the user, signs in using segment as both segment
    /// and exchange segment, then opens the page with its query.
    /// </summary>
    Browser Page(string page, string user, string company, string settlement, string segment = "1", string extra = "")
    {
        site.Grant(user, "management/" + page.Split('?')[0]);
        var browser = new Browser(site).SignIn(user: user, company: company, segment: segment, exchangeSegment: segment, settlement: settlement, extra: extra);
        browser.Get("management/" + page);
        return browser;
    }

    /// <summary>
    /// Inserts one commodity trade; the first seven characters of settlement are the settlement
    /// number and the rest the type, so a value ending in N stores type N, and the date gets a
    /// midnight time.
    /// </summary>
    void Trade(int id, string company, int segment, string settlement, string date, string client, string instrument) =>
        site.Exec("insert into Trans_COMCustomerTrades (COMCustomerTrades_ID, COMCustomerTrades_Companyid, COMCustomerTrades_ExchangeSegment, COMCustomerTrades_SettlementNumber, COMCustomerTrades_SettlementType, COMCustomerTrades_TradeDate, COMCustomerTrades_CustomerID, COMCustomerTrades_ProductSeriesID) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)",
            id, company, segment, settlement.Substring(0, 7), settlement.Substring(7), date + " 00:00:00", client, instrument);

    /// <summary>
    /// Inserts a settlement split the same way, with the start date in all four date columns.
    /// </summary>
    void Settlement(string settlement, int segment, string start) =>
        site.Exec("insert into Master_Settlements values (@p0, @p1, @p2, @p3, @p3, @p3, @p3)", settlement.Substring(0, 7), settlement.Substring(7), segment, start + " 00:00:00");

    static string[] Scripts(string html, string pattern) => Regex.Matches(html, pattern).Select(m => m.Value).ToArray();

    /// <summary>
    /// Keys of shared data already seeded; static, so it outlives the test class instances that
    /// xUnit creates for each test.
    /// </summary>
    static readonly HashSet<string> seeded = new();

    /// <summary>
    /// True only on the first call with a key, so the caller seeds once; the lock stops two threads
    /// from both seeing a key as new.
    /// </summary>
    bool Once(string key) { lock (seeded) return seeded.Add(key); }

    /// <summary>
    /// The pages default their dates to the server's current day, compared here in the same
    /// dd-MM-yyyy form.
    /// </summary>
    static string Today => DateTime.Now.ToString("dd-MM-yyyy");

    [Theory]
    [InlineData("19", "N", "2026619N")]
    [InlineData("4", "W", "2026604W")]
    public void CfMtmStartsAtTheSettlementAndIsGeneratedForItsType(string segment, string type, string settlement)
    {
        // The first trade falls inside the range posted below and the second after it, so one
        // trade is counted.
        Settlement(settlement, int.Parse(segment), "2026-06-01");
        Trade(60100 + int.Parse(segment), "P7", int.Parse(segment), settlement, "2026-06-02", "C1", "10");
        Trade(60200 + int.Parse(segment), "P7", int.Parse(segment), settlement, "2026-06-09", "C1", "10");
        var browser = new Browser(site).SignIn(user: "6" + segment, company: "P7", segment: segment, exchangeSegment: segment, settlement: settlement);
        browser.Get("management/GenerateCFMTM.aspx");
        // Both dates start at the settlement's start date.
        Assert.Equal("01-06-2026", browser.Fields()["dtFrom"]);
        Assert.Equal("01-06-2026", browser.Fields()["dtTo"]);
        // Only dtTo changes, so the range runs from the settlement start to dtTo.
        browser.Post("btnGenerateposition", new Dictionary<string, string> { ["dtTo"] = "05-06-2026" }, button: true);
        Assert.Contains("AlertRecord();", browser.Html);
        // The row takes the financial year from the session, the type from the settlement's last
        // character, and counts the one trade inside the range.
        Assert.Equal(new[] { "P7", "2026-06-01 00:00:00", "2026-06-05 00:00:00", "2026-2027", type, "1" },
            site.Rows("select CompanyId, FromDate, ToDate, FinYear, SettlementType, Trades from Trans_CFMTMProcessing where CreateUser = @p0", "6" + segment).Single());
    }

    [Fact]
    public void SpotExpiryRunsForAllOrOneAsset()
    {
        Trade(60801, "P8", 8, "2026608N", "2026-06-02", "C1", "10");
        Trade(60802, "P8", 8, "2026608N", "2026-06-03", "C2", "12");
        var browser = Page("SpotExpiry.aspx", "68", "P8", "2026608N", "8");
        Assert.Equal(Today, browser.Fields()["GenDate"]);
        // With the default all-assets choice, both trades are counted.
        browser.Post("BtnGenerate", button: true);
        Assert.Contains("RecordDisplay('Spot Expiry Generated For 2 Trades');", browser.Html);
        // Rolling back asset 12 touches only the trade of instrument 12.
        browser.Post("BtnGenerate", new Dictionary<string, string> { ["Asset"] = "rdbAssetSelected", ["txtAsset_hidden"] = "12", ["ChkRollBack"] = "on" }, button: true);
        Assert.Contains("RecordDisplay('Spot Expiry Rolled Back For 1 Trades');", browser.Html);
        // rowid keeps insert order, so the ALL run comes before the asset 12 rollback.
        Assert.Equal(new[] { new[] { "ALL", "False", "2" }, new[] { "12", "True", "1" } },
            site.Rows("select Assetid, RollBack, Trades from Trans_SpotExpiry where CreateUser = '68' and Settno = '2026608' order by rowid"));
        // Asset 99 has no trade in this settlement, and the page reports Error.
        browser.Post("BtnGenerate", new Dictionary<string, string> { ["Asset"] = "rdbAssetSelected", ["txtAsset_hidden"] = "99" }, button: true);
        Assert.Contains("RecordDisplay('Error');", browser.Html);
    }

    [Fact]
    public void SpotExpiryAsksForAnAssetWhenNotAll()
    {
        var browser = Page("SpotExpiry.aspx", "69", "P8", "2026609N", "8");
        // Choosing one asset without filling txtAsset_hidden is refused before anything is stored.
        browser.Post("BtnGenerate", new Dictionary<string, string> { ["Asset"] = "rdbAssetSelected" }, button: true);
        Assert.Contains("RecordDisplay('Please Select Asset!');", browser.Html);
        Assert.Empty(site.Rows("select * from Trans_SpotExpiry where CreateUser = '69'"));
    }

    /// <summary>
    /// Lower-case dtfrom and dtto are the field names on the spot processing page.
    /// </summary>
    static readonly Dictionary<string, string> June = new() { ["dtfrom"] = "01-06-2026", ["dtto"] = "05-06-2026" };

    /// <summary>
    /// Returns a copy with one key set, so the shared June values are never altered.
    /// </summary>
    static Dictionary<string, string> With(Dictionary<string, string> values, string key, string value) => new(values) { [key] = value };

    /// <summary>
    /// Contract note numbers of a company's trades in id order, with - for trades that have none.
    /// </summary>
    string[] Contracts(string company) => site.Rows("select ifnull(COMCustomerTrades_CONTRACTNOTENUMBER, '-') from Trans_COMCustomerTrades where COMCustomerTrades_Companyid = @p0 order by COMCustomerTrades_ID", company).Select(r => r[0]).ToArray();

    [Fact]
    public void SpotTradesAreProcessedAndClientsWithoutBrokerageExported()
    {
        Trade(60901, "P9", 1, "2026690N", "2026-06-02", "C1", "10");
        Trade(60902, "P9", 1, "2026690N", "2026-06-03", "C2", "12");
        Trade(60903, "P9", 1, "2026690N", "2026-06-09", "C1", "10");
        // Only C1 has a spot brokerage entry, so C2 lacks brokerage and ends up in the export.
        site.Exec("insert into Config_SpotBrokerage values ('P9', 'C1')");
        var browser = Page("TRADEPROCESSINGSPOT.aspx", "691", "P9", "2026690N");
        Assert.Equal(Today, browser.Fields()["dtfrom"]);
        Assert.Equal(Today, browser.Fields()["dtto"]);
        browser.Post("btngenerate", June, button: true);
        Assert.Contains("ALERTSTATUS(1,1);", browser.Html);
        // Only C1's trade inside the range gets a note, built from client and trade date; C2 has
        // no brokerage and C1's third trade is outside the range.
        Assert.Equal(new[] { "CN-C1-20260602", "-", "-" }, Contracts("P9"));
        // The export answers with an Excel content type and HTML rows that list C2.
        browser.Post("btnhtmlcreate", button: true);
        Assert.Equal("application/vnd.ms-excel", browser.ContentType);
        Assert.Contains("<td>C2</td>", browser.Html);
    }

    [Fact]
    public void SpotSelectionCallbackKeepsTheIds()
    {
        var browser = Page("TRADEPROCESSINGSPOT.aspx", "692", "P9", "2026692N");
        // The callback keeps the id before each - or ;, quoting client ids and leaving instrument
        // ids bare.
        Assert.EndsWith("Clients~'C1','C2'", browser.Callback("Clients~C1-x;Ann,C2-y;Bob"));
        Assert.EndsWith("ScripsExchange~10,12", browser.Callback("ScripsExchange~10;ABC,12;XYZ"));
    }

    [Theory]
    [InlineData("rdbClientALL", "rdbInstrumentALL", "1111")]
    [InlineData("rdbClientSelected", "rdbInstrumentALL", "1101")]
    [InlineData("rdbClientALL", "rdbInstrumentSelected", "1011")]
    [InlineData("rdbClientSelected", "rdbInstrumentSelected", "1001")]
    public void SpotContractCheckProcessesNewTradesAndAsksBeforeRegenerating(string clients, string instruments, string chosen)
    {
        // chosen holds one digit per trade, 1 where the trade falls inside the case's selection,
        // and also makes the company and ids unique per case.
        string company = "P9" + chosen;
        // Ids are 6, then chosen, then the trade's index, e.g. case 1011 gives 610111 to 610114.
        Trade(int.Parse("6" + chosen) * 10 + 1, company, 1, "2026693N", "2026-06-02", "C1", "10");
        Trade(int.Parse("6" + chosen) * 10 + 2, company, 1, "2026693N", "2026-06-03", "C2", "12");
        Trade(int.Parse("6" + chosen) * 10 + 3, company, 1, "2026693N", "2026-06-04", "C3", "10");
        Trade(int.Parse("6" + chosen) * 10 + 4, company, 1, "2026693N", "2026-06-05", "C2", "10");
        site.Exec("insert into Config_SpotBrokerage values (@p0, 'C1'), (@p0, 'C2'), (@p0, 'C3')", company);
        // Selected clients are C1 and C2 and the selected instrument is 10, so C3's trade falls
        // outside a client selection and the instrument 12 trade outside an instrument one; e.g.
        // selected clients with all instruments processes trades 1, 2 and 4, giving 1101.
        var choice = new Dictionary<string, string>(June) { ["Client"] = clients, ["Instrument"] = instruments, ["HiddenField_Client"] = "'C1','C2'", ["HiddenField_Scrip"] = "10" };
        string[] notes = { "CN-C1-20260602", "CN-C2-20260603", "CN-C3-20260604", "CN-C2-20260605" };
        // Each trade expects its note where its digit is 1 and the given placeholder otherwise.
        string[] Expected(string other) => notes.Select((note, i) => chosen[i] == '1' ? note : other).ToArray();
        var browser = Page("TRADEPROCESSINGSPOT.aspx", "69" + chosen, company, "2026693N");
        // A dtto before every trade leaves nothing to process, reported as ALERTSTATUS(2,0).
        browser.Post("btngenerate", With(With(choice, "ddlaction", "1"), "dtto", "01-06-2026"), button: true);
        Assert.Contains("ALERTSTATUS(2,0);", browser.Html);
        // The full range processes the selected trades.
        browser.Post("btngenerate", With(choice, "ddlaction", "1"), button: true);
        Assert.Contains("ALERTSTATUS('17','0');", browser.Html);
        Assert.Contains("ALERTSTATUS(1,0);", browser.Html);
        Assert.Equal(Expected("-"), Contracts(company));
        // A second run finds the trades already processed and asks for confirmation before
        // regenerating.
        browser.Post("btngenerate", With(choice, "ddlaction", "1"), button: true);
        Assert.Contains("confirmmessage();", browser.Html);
        // Marking every trade OLD shows which ones regenerating rewrites.
        site.Exec("update Trans_COMCustomerTrades set COMCustomerTrades_CONTRACTNOTENUMBER = 'OLD' where COMCustomerTrades_Companyid = @p0", company);
        browser.Post("btnregenerate", choice, button: true);
        Assert.Contains("ALERTSTATUS('17','0');", browser.Html);
        Assert.Contains("ALERTSTATUS(1,0);", browser.Html);
        Assert.Equal(Expected("OLD"), Contracts(company));
    }

    Browser TradeView(string user, string extra)
    {
        // Seeded once and shared by both trade view tests: trades 1 to 7 alternate C1 and C2
        // starting with C1, and trade 8 belongs to C3.
        if (Once("trade"))
        {
            for (int i = 1; i <= 7; i++) Trade(61000 + i, "P10", 1, "2026610N", "2026-06-12", i % 2 == 0 ? "C2" : "C1", "10");
            Trade(61008, "P10", 1, "2026610N", "2026-06-12", "C3", "10");
        }
        // extra sets KeyVal, the clients to show, through the session.
        var browser = new Browser(site).SignIn(user: user, company: "P10", settlement: "2026610N", extra: extra);
        browser.Get("management/Trade.aspx?fromdate=2026-06-12");
        return browser;
    }

    /// <summary>
    /// Trade ids shown in the grid: cells holding 610 followed by two digits.
    /// </summary>
    static string[] Rows(string html) => Regex.Matches(html, @"<td>(610\d\d)</td>").Select(m => m.Groups[1].Value).ToArray();

    [Fact]
    public void TradeViewPagesFiveRowsAndKeepsThem()
    {
        // C1 and C2 own trades 61001 to 61007, so five a page gives a first page of five and a
        // second of two.
        var browser = TradeView("610", "KeyVal='C1','C2'&KeyVal_InternalID=ALL");
        Assert.Equal(new[] { "61001", "61002", "61003", "61004", "61005" }, Rows(browser.Html));
        Assert.Contains("Disable('P');", browser.Html);
        Assert.Contains("onclick=\"ChangeRowColorgrid(&#39;row0&#39;,&#39;7&#39;)\"", browser.Html);
        // lnkNext goes as the event target with the page's own fields, which carry the paging
        // state.
        browser.Post("lnkNext");
        Assert.Equal(new[] { "61006", "61007" }, Rows(browser.Html));
        Assert.Contains("Disable('N');", browser.Html);
        // Last and then previous lands back on the first page.
        browser.Post("lnkLast");
        browser.Post("lnkPrev");
        Assert.Equal("61001", Rows(browser.Html)[0]);
        browser.Post("lnkPage2");
        Assert.Equal(new[] { "61006", "61007" }, Rows(browser.Html));
        // Five rows are one page.
        var five = TradeView("615", "KeyVal='C1','C3'&KeyVal_InternalID=ALL");
        Assert.Contains("Disable('N');", five.Html);
        five.Post("lnkLast");
        Assert.Equal(new[] { "61001", "61003", "61005", "61007", "61008" }, Rows(five.Html));
    }

    [Fact]
    public void TradeViewWritesTheErrorOfAnAddressWithoutADate()
    {
        var browser = TradeView("611", "KeyVal='C1'&KeyVal_InternalID=ALL");
        // A fromdate the date parser cannot read puts the parse error's text in front of the HTML
        // and lists no rows.
        browser.Get("management/Trade.aspx?fromdate=someday");
        Assert.StartsWith("Format_UnknownDateTimeWord<html>", browser.Html);
        Assert.Empty(Rows(browser.Html));
    }

    Browser RatePage(string user, string company)
    {
        // Seeded once: one settlement and two equity instruments, with trades 61101 and 61102 for
        // P11 on the settlement start date and 61103 for P12 on the day before.
        if (Once("rates"))
        {
            Settlement("2026611N", 1, "2026-06-15");
            site.Exec("insert into Master_Equity values (6111, 1), (6112, 1)");
            site.Exec("insert into Trans_CMCustomerTrades values (61101, 91, 'P11', 1, '2026611', 'N', '2026-06-15 00:00:00', 'C1', '6111', 40, 12.5, 500), (61102, 92, 'P11', 1, '2026611', 'N', '2026-06-15 00:00:00', 'C2', '6112', -10, 7.125, -71.25), (61103, 93, 'P12', 1, '2026611', 'N', '2026-06-14 00:00:00', 'C2', '6112', 5, 1, 5)");
        }
        return Page("mktratechange.aspx", user, company, "2026611N");
    }

    [Fact]
    public void MarketRatesAreShownRecomputedAndSaved()
    {
        var browser = RatePage("612", "P11");
        // The rate date defaults to the settlement's start date.
        Assert.Equal("15-06-2026", browser.Fields()["dtFor"]);
        // The callback echoes its argument and picks instrument 6111 for the next show.
        Assert.EndsWith("Scrips~6111;ABC", browser.Callback("Scrips~6111;ABC"));
        browser.Post("btn_show", button: true);
        Assert.Contains("DISPLAY('15-06-2026');", browser.Html);
        Assert.Contains("tabindexset('grdmktrate_ctl02_txtUnitPric');", browser.Html);
        // GridView names data rows from ctl02, so only the first row exists, showing trade 61101's
        // rate with two decimals.
        Assert.Equal("12.50", browser.Fields()["grdmktrate$ctl02$txtUnitPric"]);
        Assert.False(browser.Fields().ContainsKey("grdmktrate$ctl03$txtUnitPric"));
        // Posting the rate box as the event target recomputes the value, 40 × 13 = 520, and moves
        // focus to the next row's box.
        browser.Post("grdmktrate$ctl02$txtUnitPric", new Dictionary<string, string> { ["grdmktrate$ctl02$txtUnitPric"] = "13" });
        Assert.Equal("520", browser.Fields()["grdmktrate$ctl02$txtMarketValue"]);
        Assert.Contains("tabindexset('grdmktrate_ctl03_txtUnitPric');", browser.Html);
        browser.Post("btnupdate", button: true);
        Assert.Contains("alert('Change Updated,Please Run Trade Processing!!');", browser.Html);
        Assert.Equal(new[] { "13", "520" }, site.Rows("select CustomerTrades_MarketRate, CustomerTrades_MarketValue from Trans_CMCustomerTrades where CustomerTrades_ID = 61101").Single());
        // A second save with nothing changed shows no update message.
        browser.Post("btnupdate", button: true);
        Assert.DoesNotContain("Change Updated", browser.Html);
    }

    [Fact]
    public void MarketRatesForAllInstrumentsOrAMessage()
    {
        var browser = RatePage("613", "P11");
        // No scrip has been picked through the callback, so Show finds no instrument.
        browser.Post("btn_show", button: true);
        Assert.Contains("alert('Instrument not Found!');", browser.Html);
        // All instruments lists both P11 trades; the second row shows its rate with four decimals
        // and a negative quantity and value.
        browser.Post("btn_show", new Dictionary<string, string> { ["Instrument"] = "rdInstrumentAll" }, button: true);
        Assert.Equal(new[] { "7.1250", "-10", "-71.25" }, new[] { "txtUnitPric", "txtUnitPriceQuantity", "txtMarketValue" }.Select(f => browser.Fields()["grdmktrate$ctl03$" + f]));
        // Three cases, three message numbers: P12's only trade is on another day, P13 has no
        // trades, and 6199 is not a seeded instrument.
        browser = RatePage("614", "P12");
        browser.Callback("Scrips~6112;XYZ");
        browser.Post("btn_show", button: true);
        Assert.Contains("Message(1);", browser.Html);
        browser = RatePage("615", "P13");
        browser.Callback("Scrips~6112;XYZ");
        browser.Post("btn_show", button: true);
        Assert.Contains("Message(2);", browser.Html);
        browser = RatePage("616", "P11");
        browser.Callback("Scrips~6199;Q");
        browser.Post("btn_show", button: true);
        Assert.Contains("Message(3);", browser.Html);
    }
}
