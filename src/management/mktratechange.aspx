<%@ Page Language="C#" Inherits="management_mktratechange" %>
<html>
<head runat="server"><title>Market Rate Change</title><script type="text/javascript" src="common.js"></script>
<script type="text/javascript">
function Message(n) { alert({ 1: 'No Trades On This Date', 2: 'No Trades In This Settlement', 3: 'No Trades For The Selected Instruments' }[n]); }
function DISPLAY(date) { document.getElementById('spanDate').innerHTML = 'Market rates for ' + date; }
function tabindexset(id) { var t = document.getElementById(id); if (t) { t.focus(); t.select(); } }
function ChooseScrips() {
    var ids = document.getElementById('txtScrips').value.split(','), list = [];
    for (var i = 0; i < ids.length; i++) { var id = ids[i].replace(/^\s+|\s+$/g, ''); if (id) list.push(id + ';' + id); }
    if (list.length) CallServer('Scrips~' + list.join(','), '');
}
function ReceiveServerData(rv) { document.getElementById('spanScrips').innerHTML = rv.split('~')[1]; }
</script></head>
<body>
<form id="form1" runat="server">
<asp:ScriptManager ID="ScriptManager1" runat="server" EnablePartialRendering="false" />
<table>
<tr><td>Date</td><td><dxe:ASPxDateEdit ID="dtFor" runat="server" EditFormatString="dd-MM-yyyy" /></td></tr>
<tr><td>Instruments</td><td><asp:RadioButton ID="rdInstrumentAll" runat="server" GroupName="Instrument" Text="All" />
<asp:RadioButton ID="rdInstrumentSelected" runat="server" GroupName="Instrument" Text="Selected" Checked="true" />
<input type="text" id="txtScrips" onchange="ChooseScrips()" title="instrument ids, comma separated" /> <span id="spanScrips"></span></td></tr>
<tr><td colspan="2"><asp:Button ID="btn_show" runat="server" Text="Show" OnClick="btn_show_Click" /></td></tr>
</table>
<span id="spanDate"></span>
<asp:GridView ID="grdmktrate" runat="server" AutoGenerateColumns="false">
<Columns>
<asp:TemplateField HeaderText="Trade"><ItemTemplate><asp:Label ID="lblCustTransactionID" runat="server" Text='<%# Eval("CustTransactionID") %>' /></ItemTemplate></asp:TemplateField>
<asp:TemplateField HeaderText="Exchange Trade"><ItemTemplate><asp:Label ID="lblExchangeTradesID" runat="server" Text='<%# Eval("ExchangeTradesID") %>' /></ItemTemplate></asp:TemplateField>
<asp:BoundField DataField="ClientID" HeaderText="Client" />
<asp:BoundField DataField="Instrument" HeaderText="Instrument" />
<asp:TemplateField HeaderText="Quantity"><ItemTemplate><asp:TextBox ID="txtUnitPriceQuantity" runat="server" ReadOnly="true" Text='<%# Eval("UnitPriceQuantity") %>' /></ItemTemplate></asp:TemplateField>
<asp:TemplateField HeaderText="Market Rate"><ItemTemplate><asp:TextBox ID="txtUnitPric" runat="server" AutoPostBack="true" OnTextChanged="txtUnitPric_TextChanged" Text='<%# Eval("UnitPric") %>' /></ItemTemplate></asp:TemplateField>
<asp:TemplateField HeaderText="Market Value"><ItemTemplate><asp:TextBox ID="txtMarketValue" runat="server" ReadOnly="true" Text='<%# Eval("MarketValue") %>' /></ItemTemplate></asp:TemplateField>
</Columns>
</asp:GridView>
<asp:Button ID="btnupdate" runat="server" Text="Update" OnClick="btnupdate_Click" />
</form>
</body>
</html>
