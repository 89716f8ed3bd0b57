<%@ Page Language="C#" Inherits="management_frm_SlipBookStock" %>
<html>
<head id="Head1" runat="server"><title>Slip Book Stock</title><script type="text/javascript" src="common.js"></script>
<script type="text/javascript">
function Box(id) { return document.getElementById(id); }
function SlipKey() { return ddlDPID.GetValue() + '~' + ddlSlipType.GetValue() + '~' + Box('txtSlipPrefix').value; }
// A slip check answers "Dpid,next slip number,closing date".
function ShowNextSlip(answer) { var a = answer.split(','); Box('txtSlipNoFrom').value = a[1]; }
function CheckSlip(s, e) { if (ddlDPID.GetValue() && ddlSlipType.GetValue()) s.PerformCallback(SlipKey()); }
function SlipChecked(s, e) { if (ddlSlipType.cpDataExists) ShowNextSlip(ddlSlipType.cpDataExists); }
// The prefix changed: the next slip number through the page method, then on to the last slip number.
function CallMe(prefixId, slipNoToId) {
    if (!ddlDPID.GetValue() || !ddlSlipType.GetValue()) return;
    var x = new XMLHttpRequest();
    x.open('POST', location.pathname + '/GetContactName', true);
    x.setRequestHeader('Content-Type', 'application/json; charset=utf-8');
    x.onload = function () { if (x.status == 200) { ShowNextSlip(JSON.parse(x.responseText).d); Box(slipNoToId).focus(); } };
    x.send(JSON.stringify({ custid: SlipKey() }));
}
// Books needed for the slips: (last - first + 1) / slips per book, and the last book number.
function NumberOfBooks() {
    var from = parseInt(Box('txtSlipNoFrom').value, 10), to = parseInt(Box('txtSlipNoTo').value, 10);
    var per = parseInt(Box('txtSlipPerBook').value, 10), book = parseInt(Box('txtBookNoFrom').value, 10);
    if (isNaN(from) || isNaN(to) || isNaN(per) || per <= 0 || to < from) return;
    var books = Math.ceil((to - from + 1) / per);
    Box('txtTotalNoBooks').value = books;
    Box('txtBookNoTo').value = isNaN(book) ? '' : book + books - 1;
}
function Save(s, e) { NumberOfBooks(); ASPxComboBox1.PerformCallback(Box('txtBookNoTo').value + '~' + Box('txtTotalNoBooks').value); }
// The save answers "books stored,next slip number".
function Saved(s, e) {
    var a = s.cpDataExists.split(',');
    alert(a[0] == '1' ? 'Slip book saved. Next slip number: ' + a[1] : 'These slip numbers are already in stock.');
}
</script></head>
<body>
<form id="form1" runat="server">
<asp:ScriptManager ID="ScriptManager1" runat="server" EnablePartialRendering="false" />
<table>
<tr><td>DP</td><td><dxe:ASPxComboBox ID="ddlDPID" runat="server" ClientInstanceName="ddlDPID" ValueType="System.String" OnCallback="ddlDPID_Callback">
<ClientSideEvents SelectedIndexChanged="CheckSlip" EndCallback="SlipChecked" /></dxe:ASPxComboBox></td></tr>
<tr><td>Slip type</td><td><dxe:ASPxComboBox ID="ddlSlipType" runat="server" ClientInstanceName="ddlSlipType" ValueType="System.String" OnCallback="ddlSlipType_Callback1">
<Items><dxe:ListEditItem Text="Delivery Instruction" Value="DIS" /><dxe:ListEditItem Text="Pledge" Value="PLG" /><dxe:ListEditItem Text="Demat Request" Value="DRF" /></Items>
<ClientSideEvents SelectedIndexChanged="CheckSlip" EndCallback="SlipChecked" /></dxe:ASPxComboBox></td></tr>
<tr><td>Stock date</td><td><dxe:ASPxDateEdit ID="txtStockDate" runat="server" EditFormatString="dd-MM-yyyy" /></td></tr>
<tr><td>Slip prefix</td><td><asp:TextBox ID="txtSlipPrefix" runat="server" /></td></tr>
<tr><td>Slips per book</td><td><asp:TextBox ID="txtSlipPerBook" runat="server" /></td></tr>
<tr><td>Slip no. from</td><td><asp:TextBox ID="txtSlipNoFrom" runat="server" /></td></tr>
<tr><td>Slip no. to</td><td><asp:TextBox ID="txtSlipNoTo" runat="server" /></td></tr>
<tr><td>Book no. from</td><td><asp:TextBox ID="txtBookNoFrom" runat="server" /></td></tr>
<tr><td>Book no. to</td><td><asp:TextBox ID="txtBookNoTo" runat="server" ReadOnly="true" /></td></tr>
<tr><td>Total books</td><td><asp:TextBox ID="txtTotalNoBooks" runat="server" ReadOnly="true" /></td></tr>
<tr><td>Remarks</td><td><asp:TextBox ID="txtRemarks" runat="server" TextMode="MultiLine" /></td></tr>
<tr><td></td><td><dxe:ASPxButton ID="btnSave" runat="server" Text="Save" AutoPostBack="False"><ClientSideEvents Click="Save" /></dxe:ASPxButton></td></tr>
</table>
<div style="display:none"><dxe:ASPxComboBox ID="ASPxComboBox1" runat="server" ClientInstanceName="ASPxComboBox1" OnCallback="ASPxComboBox1_Callback">
<ClientSideEvents EndCallback="Saved" /></dxe:ASPxComboBox></div>
</form>
</body>
</html>
