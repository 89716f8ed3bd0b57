<%@ Page Language="C#" Inherits="management_TRADEPROCESSINGSPOT" %>
<html>
<head runat="server"><title>Spot Trade Processing</title><script type="text/javascript" src="common.js"></script>
<script type="text/javascript">
function ALERTSTATUS(status, count) {
    var m = { '1': 'Trade Processing Done', '2': 'No Trades To Process', '16': 'Contract Notes Already Generated', '17': 'Processed Trades Deleted' }[status] || ('Status ' + status);
    if (count > 0) { m += '\nBrokerage Not Set For ' + count + ' Clients'; document.getElementById('btnhtmlcreate').style.display = ''; }
    alert(m);
}
function confirmmessage() { if (confirm('Contract Notes Already Generated. Regenerate?')) document.getElementById('btnregenerate').click(); }
function Choose(kind, box) {
    var ids = document.getElementById(box).value.split(','), list = [];
    for (var i = 0; i < ids.length; i++) { var id = ids[i].replace(/^\s+|\s+$/g, ''); if (id) list.push(id + ';' + id); }
    if (list.length) CallServer(kind + '~' + list.join(','), '');
}
function ReceiveServerData(rv) {
    var p = rv.split('~');
    document.getElementById(p[0] == 'Clients' ? 'HiddenField_Client' : 'HiddenField_Scrip').value = p[1];
}
</script></head>
<body>
<form id="form1" runat="server">
<asp:ScriptManager ID="ScriptManager1" runat="server" EnablePartialRendering="false" />
<table>
<tr><td>From</td><td><dxe:ASPxDateEdit ID="dtfrom" runat="server" EditFormatString="dd-MM-yyyy" /></td>
<td>To</td><td><dxe:ASPxDateEdit ID="dtto" runat="server" EditFormatString="dd-MM-yyyy" /></td></tr>
<tr><td>Clients</td><td colspan="3"><asp:RadioButton ID="rdbClientALL" runat="server" GroupName="Client" Text="All" Checked="true" />
<asp:RadioButton ID="rdbClientSelected" runat="server" GroupName="Client" Text="Selected" />
<input type="text" id="txtClient" onchange="Choose('Clients', 'txtClient')" title="client ids, comma separated" /></td></tr>
<tr><td>Instruments</td><td colspan="3"><asp:RadioButton ID="rdbInstrumentALL" runat="server" GroupName="Instrument" Text="All" Checked="true" />
<asp:RadioButton ID="rdbInstrumentSelected" runat="server" GroupName="Instrument" Text="Selected" />
<input type="text" id="txtScrip" onchange="Choose('ScripsExchange', 'txtScrip')" title="instrument ids, comma separated" /></td></tr>
<tr><td>Action</td><td colspan="3"><asp:DropDownList ID="ddlaction" runat="server">
<asp:ListItem Text="Process" Value="0" /><asp:ListItem Text="Process After Contract Check" Value="1" /></asp:DropDownList></td></tr>
<tr><td colspan="4"><asp:Button ID="btngenerate" runat="server" Text="Generate" OnClick="btngenerate_Click" />
<asp:Button ID="btnregenerate" runat="server" Text="Regenerate" OnClick="btnregenerate_Click" />
<asp:Button ID="btnhtmlcreate" runat="server" Text="Export Clients Without Brokerage" OnClick="btnhtmlcreate_Click" style="display:none" /></td></tr>
</table>
<asp:HiddenField ID="HiddenField_Client" runat="server" /><asp:HiddenField ID="HiddenField_Scrip" runat="server" />
</form>
</body>
</html>
