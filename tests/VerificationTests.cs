/*
 * Drives the offline batch verification page end to end against the shared site and database. Each
 * test inserts its own import rows with Slip, then signs in through Open as a new user with a
 * company of its own. It then posts grid callbacks and buttons and checks both the returned HTML
 * and the stored rows. Slip numbers, users and days differ per test, so tests sharing the database
 * do not see each other's rows. Shown, Options and Grid read the list, read a drop-down and post
 * to the grid, matching the page's exact markup.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

// Offline batch verification, management/frm_Verification_OfflineBatchImport.aspx.
[Collection("site")]
public class VerificationTests
{
    readonly Site site;
    public VerificationTests(Site site) { this.site = site; }

    // An imported slip row of the depository on the day (dd-MM-yyyy).
    void Slip(string dp, string day, string slip, string ben, string dpId, string code, string type, string acceptReject = "Accept", int matched = 1,
        int highValue = 0, string verified = null, string exchange = "", string counter = "IN30099920000002", string marketTo = "")
    {
        // Reorders dd-MM-yyyy into yyyy-MM-dd 00:00:00 by fixed character positions, so day must
        // be exactly that ten-character form.
        string date = day.Substring(6) + "-" + day.Substring(3, 2) + "-" + day.Substring(0, 2) + " 00:00:00";
        // The one date fills ImportDate, TransactionDate and ExecutionDate. OtherDPID takes the
        // first eight characters of counter, while CMBPID and CounterClientID take all of it. A
        // null verified leaves VerifyDateTime NULL.
        site.Exec("insert into Trans_OfflineBatchImport (DP, ImportDate, SlipNumber, SlipType, DPID, ClientID, NsdlOffline_TransactionType, TransactionType, Exchange, OtherDPID, CMBPID, CounterClientID, OtherMarketType, ISIN, Quantity, TransactionDate, ExecutionDate, EntryProfileType, EnteredBy, AcceptReject, IsMatched, IsHighValue, VerifyDateTime) "
            + "values (@p0, @p1, @p2, 'N', @p3, @p4, @p5, @p6, @p7, substr(@p8, 1, 8), @p8, @p8, @p9, 'INE001A01036', 10, @p1, @p1, 'Maker', '5', @p10, @p11, @p12, @p13)",
            dp, date, slip, dpId, ben, code, type, exchange, counter, marketTo, acceptReject, matched, highValue, verified);
    }

    // Signed in with a company of its own (NSDL through Segmentname, else by the last segment), the list of the day shown.
    Browser Open(string user, string day, string dp = "NSDL", string segment = "4")
    {
        // The company id is "V" plus the user, giving every signed-in user a distinct company.
        site.Exec("insert into tbl_master_company values (@p0, @p1)", "V" + user, "Company " + user);
        // A null dp sends no Segmentname, leaving the depository to be chosen from the segment.
        var browser = new Browser(site).SignIn(user: user, company: "V" + user, segment: segment, extra: dp == null ? "" : "Segmentname=" + dp);
        browser.Get("management/frm_Verification_OfflineBatchImport.aspx");
        // Posts the day as dtentrydate and presses btnshow1, so the returned browser already shows
        // that day's list.
        browser.Post("btnshow1", new Dictionary<string, string> { ["dtentrydate"] = day }, button: true);
        return browser;
    }

    /// <summary>
    /// Takes every table cell whose whole text is S followed by digits, in page order.
    /// </summary>
    static List<string> Shown(Browser b) => Regex.Matches(b.Html, @"<td[^>]*>(S\d+)</td>").Select(m => m.Groups[1].Value).ToList();
    /// <summary>
    /// Isolates the select with the given id and returns each option as value=text; element ids use
    /// underscores where form field names use $.
    /// </summary>
    static List<string> Options(Browser b, string combo) =>
        Regex.Matches(Regex.Match(b.Html, "<select[^>]*id=\"" + combo + "\".*?</select>", RegexOptions.Singleline).Value, "<option value=\"([^\"]+)\"[^>]*>([^<]*)<").Select(m => m.Groups[1].Value + "=" + m.Groups[2].Value).ToList();
    /// <summary>
    /// The argument selects the grid action, such as STARTEDIT|0 to edit the first row or
    /// UPDATEEDIT to save the posted editor fields.
    /// </summary>
    static void Grid(Browser b, string argument, Dictionary<string, string> values = null) => b.Post("GvMatchedRecord", values, argument: argument);

    [Fact]
    public void TheDaysMatchedSlipsAreListedColouredAndChosenByRecordType()
    {
        // By default only S1701 and S1702 should list: S1703 is unmatched, S1704 is on another day
        // and S1705 is CDSL while this user is signed in for NSDL.
        Slip("NSDL", "03-03-2025", "S1701", "10000001", "IN300001", "2", "Off-Market", highValue: 1);
        Slip("NSDL", "03-03-2025", "S1702", "10000001", "IN300001", "2", "Off-Market", acceptReject: "Reject");
        Slip("NSDL", "03-03-2025", "S1703", "10000001", "IN300001", "2", "Off-Market", matched: 0, verified: "2025-03-03 10:00:00");
        Slip("NSDL", "04-03-2025", "S1704", "10000001", "IN300001", "2", "Off-Market");
        Slip("CDSL", "03-03-2025", "S1705", "00000001", "12010900", "2", "Off-Market");
        var browser = Open("1701", "03-03-2025");
        Assert.Equal(new[] { "S1701", "S1702" }, Shown(browser));
        // The slip cell is red for the high-value slip, and the following cell is red for the
        // rejected one.
        Assert.Contains("<td title=\"High Value Slip\" style=\"color:Red;\">S1701</td><td style=\"color:Black;\">", browser.Html);
        Assert.Contains("<td title=\"Normal Slip\" style=\"color:Black;\">S1702</td><td style=\"color:Red;\">", browser.Html);
        // Each option value joins slip number, slip type N, client id and DP id with +.
        Assert.Equal(new[] { "S1701+N+10000001+IN300001=S1701", "S1702+N+10000001+IN300001=S1702" }, Options(browser, "CmbSlip"));
        // Each record-type choice re-filters the same day; for example, choice 3 keeps only the
        // rejected S1702, and choice 1 adds the unmatched S1703.
        foreach (var (choice, slips) in new[] { ("1", "S1701 S1702 S1703"), ("2", "S1701 S1703"), ("3", "S1702"), ("4", "S1701 S1702") })
        {
            browser.Post("CmbRecordChoser", new Dictionary<string, string> { ["CmbRecordChoser"] = choice });
            Assert.Equal(slips, string.Join(" ", Shown(browser)));
        }
        browser.Post("CmbRecordChoser", new Dictionary<string, string> { ["CmbRecordChoser"] = "1" });
        // The following cell of the verified S1703 is green.
        Assert.Contains("S1703</td><td style=\"color:Green;\">", browser.Html);
        // Showing again without posting a choice restores the default list and marks an option of
        // value 0 as selected.
        browser.Post("btnshow1", button: true);
        Assert.Equal(new[] { "S1701", "S1702" }, Shown(browser));
        Assert.Contains("<option value=\"0\" selected=\"selected\">", browser.Html);
    }

    [Fact]
    public void TheDepositoryIsNsdlForLastSegmentNineAndCdslOtherwise()
    {
        // Both slips are on the same day, and each Open signs in a new user. With no Segmentname,
        // segment 9 lists the NSDL slip and segment 4 the CDSL one. An explicit CDSL Segmentname
        // outweighs segment 9.
        Slip("NSDL", "05-03-2025", "S1711", "10000001", "IN300001", "2", "Off-Market");
        Slip("CDSL", "05-03-2025", "S1712", "00000001", "12010900", "2", "Off-Market");
        Assert.Equal(new[] { "S1711" }, Shown(Open("1711", "05-03-2025", dp: null, segment: "9")));
        Assert.Equal(new[] { "S1712" }, Shown(Open("1712", "05-03-2025", dp: null, segment: "4")));
        Assert.Equal(new[] { "S1712" }, Shown(Open("1713", "05-03-2025", dp: "CDSL", segment: "9")));
    }

    [Fact]
    public void AnNsdlRowIsEditedAndUpdated()
    {
        // Client 17210001 reaches IN001721 through its DP IN517210 and master_nsdlbplist, and that
        // id owns the two market types. Client 17220001 has no such row, so its edit shows none.
        site.Exec("insert into master_nsdlclients values ('17210001', 'IN517210', 3)");
        site.Exec("insert into master_nsdlbplist values ('IN517210', 1, 'IN001721')");
        site.Exec("insert into Master_NsdlMarketTypes values ('IN001721', '01', 'Normal'), ('IN001721', '02', 'Auction')");
        site.Exec("insert into master_nsdlclients values ('17220001', 'IN517220', 3)");
        Slip("NSDL", "06-03-2025", "S1721", "17210001", "IN300001", "2", "Off-Market");
        Slip("NSDL", "06-03-2025", "S1722", "17220001", "IN300001", "2", "Off-Market");
        var browser = Open("1721", "06-03-2025");
        Grid(browser, "STARTEDIT|0");
        Assert.Contains("<script>PageLoad();</script>", browser.Html);
        Assert.Equal(new[] { "1=Market", "2=Off-Market", "31=Inter-Depository(Mkt.)(N)", "32=Inter-Depository(Mkt.)(E)", "4=Inter-Depository(OffMkt.)" }, Options(browser, "GvMatchedRecord_ef_ComboTranType"));
        Assert.Equal("2", browser.Fields()["GvMatchedRecord$ef$ComboTranType"]);
        Assert.Equal(new[] { "01=Normal", "02=Auction" }, Options(browser, "GvMatchedRecord_ef_ComboMktfrm"));
        // The DP id editor shows OtherDPID, which Slip cut from the default counter: the first
        // eight characters of IN30099920000002 give IN300999.
        Assert.Equal("IN300999", browser.Fields()["GvMatchedRecord$ef$txtdpid"]);
        // Saving stores the new DP id joined to the client id as the counter client: IN301111
        // followed by 30000001 gives IN30111130000001.
        Grid(browser, "UPDATEEDIT", new Dictionary<string, string> { ["GvMatchedRecord$ef$txtqty"] = "25", ["GvMatchedRecord$ef$txtdpid"] = "IN301111", ["GvMatchedRecord$ef$txtclientid"] = "30000001" });
        Assert.Contains("OnEditUpdate()", browser.Html);
        // After the update, no row is left in edit mode.
        Assert.DoesNotContain("DXEditingRow", browser.Html);
        Assert.Equal(new[] { "25", "IN301111", "IN30111130000001", "Accept" }, site.Rows("select Quantity, OtherDPID, CounterClientID, AcceptReject from Trans_OfflineBatchImport where SlipNumber = 'S1721'")[0]);
        Grid(browser, "STARTEDIT|1");
        Assert.Equal("2", browser.Fields()["GvMatchedRecord$ef$ComboTranType"]);
        // The second row keeps transaction type 2 but gets an empty market-from list, since its
        // client has no market-type link.
        Assert.Empty(Options(browser, "GvMatchedRecord_ef_ComboMktfrm"));
    }

    [Fact]
    public void ACdslRowIsEditedWithTheMarketTypesOfItsExchangeAndRejected()
    {
        // DPID 12010900 followed by the row's client 17310001 gives 1201090017310001, the client
        // mapped here to exchange 17.
        site.Exec("insert into MASTER_CDSLCLIENTS values ('1201090017310001', '17')");
        site.Exec("insert into Master_cdslMarketTypes values ('17', '11', 'Normal 17'), ('17', '12', 'T2T 17'), ('18', '21', 'Normal 18')");
        Slip("CDSL", "07-03-2025", "S1731", "17310001", "12010900", "11", "Market(N)", exchange: "17", counter: "1100110000000009", marketTo: "11");
        // An empty counter leaves OtherDPID, CMBPID and CounterClientID empty for S1732; its CMID
        // and ClearingHouseID are set by the update below.
        Slip("CDSL", "07-03-2025", "S1732", "17310001", "12010900", "13", "On-Market", exchange: "17", counter: "", marketTo: "11");
        site.Exec("update Trans_OfflineBatchImport set CMID = '12017300', ClearingHouseID = '11' where SlipNumber = 'S1732'");
        var browser = Open("1731", "07-03-2025", dp: null);
        Grid(browser, "STARTEDIT|0");
        Assert.Equal("11", browser.Fields()["GvMatchedRecord$ef$ComboTranType"]);
        Assert.Equal(6, Options(browser, "GvMatchedRecord_ef_ComboTranType").Count);
        // The market-type-to list holds only exchange 17's types, the exchange stored on the row.
        Assert.Equal(new[] { "11=Normal 17", "12=T2T 17" }, Options(browser, "GvMatchedRecord_ef_ComboMarketTypeTo"));
        Assert.Equal("11", browser.Fields()["GvMatchedRecord$ef$ComboMarketTypeTo"]);
        // A callback on the combo with 18 reloads its options with exchange 18's types.
        browser.Post("GvMatchedRecord$ef$ComboMarketTypeTo", argument: "CB|18~KeyVal");
        Assert.Equal(new[] { "21=Normal 18" }, Options(browser, "GvMatchedRecord_ef_ComboMarketTypeTo"));
        Grid(browser, "UPDATEEDIT", new Dictionary<string, string> { ["GvMatchedRecord$ef$ComboMarketTypeTo"] = "12", ["GvMatchedRecord$ef$txtSettlementto"] = "2025111",
            ["GvMatchedRecord$ef$txtcmbpid"] = "1100110000000077", ["GvMatchedRecord$ef$txtAcceptReject"] = "Reject", ["GvMatchedRecord$ef$txtRejectReason"] = "Wrong slip" });
        Assert.Contains("OnEditUpdate()", browser.Html);
        // Exchange stays 17 although the list was reloaded for 18.
        Assert.Equal(new[] { "12", "2025111", "1100110000000077", "17", "Reject", "5", "Wrong slip" },
            site.Rows("select OtherMarketType, SettlementTo, CounterClientID, Exchange, AcceptReject, RejectedUser, RejectReason from Trans_OfflineBatchImport where SlipNumber = 'S1731'")[0]);
        Grid(browser, "STARTEDIT|1");
        // The second row's CMID editor shows the id followed by empty brackets.
        Assert.Equal(new[] { "13", "12017300[]", "11" }, new[] { "ComboTranType", "txtcmbpid", "txtCHID" }.Select(f => browser.Fields()["GvMatchedRecord$ef$" + f]));
        // Only the id before the bracket is stored as CMID; CMBPID stays empty and AcceptReject
        // stays Accept.
        Grid(browser, "UPDATEEDIT", new Dictionary<string, string> { ["GvMatchedRecord$ef$txtcmbpid"] = "12017301[CM One]", ["GvMatchedRecord$ef$txtCHID"] = "12" });
        Assert.Contains("OnEditUpdate()", browser.Html);
        Assert.Equal(new[] { "", "12017301", "12", "Accept" }, site.Rows("select CMBPID, CMID, ClearingHouseID, AcceptReject from Trans_OfflineBatchImport where SlipNumber = 'S1732'")[0]);
    }

    [Fact]
    public void TheSelectedSlipsAreVerifiedOnce()
    {
        Slip("NSDL", "10-03-2025", "S1741", "10000001", "IN300001", "2", "Off-Market");
        Slip("NSDL", "10-03-2025", "S1742", "10000002", "IN300001", "2", "Off-Market");
        Slip("NSDL", "10-03-2025", "S1743", "10000003", "IN300001", "2", "Off-Market");
        var browser = Open("1741", "10-03-2025");
        // The first option's value is the composite key; posting it with ~SlipNumber verifies that
        // slip alone.
        string slip = Options(browser, "CmbSlip")[0].Split('=')[0];
        Grid(browser, "CB|x|" + slip + "~SlipNumber");
        Assert.Contains("alert('Successfully Verified.')", browser.Html);
        // A verified slip drops out of the slip combo.
        Assert.Equal(new[] { "S1742+N+10000002+IN300001=S1742", "S1743+N+10000003+IN300001=S1743" }, Options(browser, "CmbSlip"));
        // The unverified rows have NULL VerifiedBy, which shows as the empty field between two
        // spaces.
        Assert.Equal(new[] { "S1741 1741 1", "S1742  0", "S1743  0" }, site.Rows("select SlipNumber, VerifiedBy, VerifyDateTime is not null from Trans_OfflineBatchImport where SlipNumber like 'S174%' order by 1").Select(r => string.Join(" ", r)));
        Grid(browser, "CB|x|" + slip + "~SlipNumber");
        // The same slip cannot be verified a second time.
        Assert.Contains("alert('Some Problem to Verify Record.')", browser.Html);
        // The remaining option values joined by commas verify several slips in one callback.
        Grid(browser, "CB|x|" + string.Join(",", Options(browser, "CmbSlip").Select(o => o.Split('=')[0])) + "~SlipNumber");
        Assert.Contains("alert('Successfully Verified.')", browser.Html);
        Assert.Equal(3, site.Rows("select * from Trans_OfflineBatchImport where SlipNumber like 'S174%' and VerifiedBy = '1741'").Count);
    }

    [Fact]
    public void VerifyAllVerifiesEverySlipOfTheList()
    {
        // S1753 is unmatched and S1754 is on another day, so VerifyAll must leave both untouched.
        Slip("CDSL", "11-03-2025", "S1751", "00000001", "12010900", "2", "Off-Market");
        Slip("CDSL", "11-03-2025", "S1752", "00000002", "12010900", "2", "Off-Market");
        Slip("CDSL", "11-03-2025", "S1753", "00000003", "12010900", "2", "Off-Market", matched: 0);
        Slip("CDSL", "12-03-2025", "S1754", "00000004", "12010900", "2", "Off-Market");
        var browser = Open("1751", "11-03-2025", dp: "CDSL");
        Grid(browser, "CB|x|~VerifyAllRecord");
        Assert.Contains("alert('Successfully Verified.')", browser.Html);
        Assert.Equal(new[] { "S1751", "S1752" }, site.Rows("select SlipNumber from Trans_OfflineBatchImport where SlipNumber like 'S175%' and VerifiedBy = '1751' order by 1").Select(r => r[0]));
        Assert.Empty(Options(browser, "CmbSlip"));
        Grid(browser, "CB|x|~VerifyAllRecord");
        // With no slip left in the list, a second VerifyAll reports a problem.
        Assert.Contains("alert('Some Problem to Verify Record.')", browser.Html);
    }

    [Theory]
    [InlineData("NSDL", "1761")]
    [InlineData("CDSL", "1762")]
    public void ThePdfReportHoldsTheDaysRowsAndTheCompany(string dp, string user)
    {
        // The slip is unmatched, yet it still appears in the report.
        Slip(dp, "13-03-2025", "S" + user, "00000001", "12010900", "2", "Off-Market", matched: 0);
        var browser = Open(user, "13-03-2025", dp: dp);
        // hdnExportValue P requests the PDF export; the file name starts with the depository.
        browser.Post("Button1", new Dictionary<string, string> { ["hdnExportValue"] = "P" }, button: true);
        Assert.Equal("application/pdf", browser.ContentType);
        Assert.Equal(dp + "OfflineBatchVerificationTransaction.pdf", browser.FileName);
        // The checks find these strings only if the PDF stores its text uncompressed.
        string pdf = Encoding.ASCII.GetString(browser.Body);
        Assert.Contains("(@feild: Company " + user + "[4])", pdf);
        Assert.Contains("(S" + user + " | S" + user + "+N+00000001+12010900 | ", pdf);
    }
}
