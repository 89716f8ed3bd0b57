/*
 * Checks sign-in and page access through Browser: a granted page opens for its user while an
 * ungranted one answers Forbidden without its form, and pages that hold only a form render with
 * status OK.
 */
using System.Net;
using Xunit;

// Sign-in and page access, and the pages with nothing but their form.
[Collection("site")]
public class PageTests
{
    readonly Site site;
    public PageTests(Site site) { this.site = site; }

    [Fact]
    public void SignedInUserOpensAGrantedPageAndIsRefusedAnother()
    {
        // Only this page is granted to user 21, so the INRX page later is refused.
        site.Grant("21", "management/Settlementiframe.aspx");
        var browser = new Browser(site).SignIn(user: "21");
        Assert.Contains("Signed in as 21", browser.Html);
        browser.Get("management/Settlementiframe.aspx");
        Assert.Equal(HttpStatusCode.OK, browser.Status);
        Assert.Contains("chkN", browser.Html);
        browser.Get("management/frm_INRXClosingRates.aspx");
        Assert.Equal(HttpStatusCode.Forbidden, browser.Status);
        Assert.DoesNotContain("OFDSelectFile", browser.Html);
    }

    [Theory]
    [InlineData("management/MCXTRADES.aspx")]
    [InlineData("management/testin.aspx")]
    public void PageRendersItsForm(string page)
    {
        var browser = new Browser(site).SignIn();
        browser.Get(page);
        Assert.Equal(HttpStatusCode.OK, browser.Status);
        Assert.Contains("id=\"form1\"", browser.Html);
    }
}
