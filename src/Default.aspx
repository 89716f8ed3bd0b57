<%-- Sign-in stand-in: stands in for the ERP's sign-in and segment choice, which set these
     session values; it asks no password. --%>
<%@ Page Language="C#" %>
<script runat="server">
    static readonly string[] Keys = { "userid", "LastCompany", "LastFinYear", "LastSettNo", "ExchangeSegmentID", "usersegid", "userlastsegment", "Segmentname", "KeyVal", "KeyVal_InternalID" };
    static readonly string[] Pages = { "BSECADetail", "BankAccMaster", "Settlementiframe", "frmScriptIsinBSE", "frm_INRXClosingRates", "GenerateCFMTM", "SpotExpiry", "TRADEPROCESSINGSPOT", "Trade", "mktratechange", "DpCharges", "SettlementFee", "SlipBookStock", "MarginHoldback", "MCXTRADES", "testin", "frm_Verification_OfflineBatchImport" };

    protected void SignIn_Click(object sender, EventArgs e)
    {
        foreach (string key in Keys)
        {
            string value = Request.Form[key];
            Session[key] = String.IsNullOrEmpty(value) ? null : value;
        }
    }
</script>
<html>
<head><title>Sign in</title></head>
<body>
<form id="form1" runat="server">
<table>
<% foreach (string key in Keys) { %>
<tr><td><%= key %></td><td><input type="text" name="<%= key %>" value="<%= HttpUtility.HtmlAttributeEncode(Convert.ToString(Session[key])) %>" /></td></tr>
<% } %>
</table>
<asp:Button ID="btnSignIn" runat="server" Text="Sign in" OnClick="SignIn_Click" />
<% if (Session["userid"] != null) { %>
<p>Signed in as <%= HttpUtility.HtmlEncode(Session["userid"].ToString()) %>.</p>
<ul><% foreach (string page in Pages) { %><li><a href="management/<%= page %>.aspx"><%= page %></a></li><% } %></ul>
<% } %>
</form>
</body>
</html>
