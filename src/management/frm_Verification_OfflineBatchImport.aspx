<%@ Page Language="C#" Inherits="ASP.management_frm_Verification_OfflineBatchImport" %>
<html>
<head runat="server"><title>Offline Batch Verification</title><script type="text/javascript" src="common.js"></script>
<script type="text/javascript">
function Hidden(id, v) { document.getElementById(id).value = v; }
// Searches of the edit form: the typed text is the choice; where the server reads a picked value
// from a hidden field, the typed one is kept there; the other boxes the server reads themselves.
function CallAjaxdpid(o, t, e) { Hidden('hdnotherddpid', o.value.substr(0, 8)); }
function CallAjaxSettlementto(o, t, e) { Hidden('hiddensettleto', o.value); }
function CallAjaxSettlementfrm(o, t, e) { }
function CallAjaxclient(o, t, e) { }
function CallAjaxcmbpid(o, t, e) { }
function CallAjaxisin(o, t, e) { }
// A changed CM BP id: the market types "to" of the exchange come back in ComboMarketTypeTo.
function CallAjaxMarkettodata(o, t, e) {
    if (o.value == o.defaultValue) return;
    var x = document.getElementById('GvMatchedRecord_ef_txtExchange').value;
    ComboMarketTypeTo.PerformCallback(x.substr(0, document.getElementById('hdnDPSessionValue').value == 'NSDL' ? 8 : 2) + '~KeyVal');
}
function OnEditUpdate() { GvMatchedRecord.Refresh(); }
function VerifySelected() {
    var v = CmbSlip.GetValue();
    if (v == null) { alert('Please Select Slip.'); return; }
    GvMatchedRecord.PerformCallback('x|' + v + '~SlipNumber');
}
function ExportChanged(d) {
    if (d.value == 'P') { Hidden('hdnExportValue', 'P'); document.getElementById('Button1').click(); }
    d.selectedIndex = 0;
}
// Values kept by an earlier edit are dropped once no row is being edited.
window.onload = function () { if (!GvMatchedRecord.IsEditing()) { Hidden('hdnotherddpid', ''); Hidden('hiddensettleto', ''); } };
</script></head>
<body>
<form id="form1" runat="server">
<asp:ScriptManager ID="ScriptManager1" runat="server" EnablePartialRendering="false" />
<table>
<tr><td>Date</td><td><dxe:ASPxDateEdit ID="dtentrydate" runat="server" EditFormatString="dd-MM-yyyy" AutoPostBack="True" OnValueChanged="dtentrydate_ValueChanged" /></td>
<td><asp:Button ID="btnshow1" runat="server" Text="Show" OnClick="btnshow1_Click" /></td>
<td><asp:DropDownList ID="ddlExport" runat="server" onchange="ExportChanged(this)"><asp:ListItem Text="Export" Value="" /><asp:ListItem Text="PDF" Value="P" /></asp:DropDownList></td></tr>
<tr><td>Slip</td><td><dxe:ASPxComboBox ID="CmbSlip" runat="server" ClientInstanceName="CmbSlip" ValueType="System.String" /></td>
<td><input type="button" value="Verify Selected" onclick="VerifySelected()" /></td>
<td><dxe:ASPxButton ID="abtnverifyall" runat="server" Text="Verify All" AutoPostBack="False"><ClientSideEvents Click="function(s,e){GvMatchedRecord.PerformCallback('x|~VerifyAllRecord');}" /></dxe:ASPxButton></td></tr>
<tr><td>Show</td><td><dxe:ASPxComboBox ID="CmbRecordChoser" runat="server" AutoPostBack="True" OnSelectedIndexChanged="CmbRecordChoser_SelectedIndexChanged" SelectedIndex="0" ValueType="System.String">
<Items><dxe:ListEditItem Text="Matched Records" Value="0" /><dxe:ListEditItem Text="All Records" Value="1" /><dxe:ListEditItem Text="Accepted Records" Value="2" /><dxe:ListEditItem Text="Rejected Records" Value="3" /><dxe:ListEditItem Text="Not Verified Records" Value="4" /></Items>
</dxe:ASPxComboBox></td></tr>
</table>
<dxwgv:ASPxGridView ID="GvMatchedRecord" runat="server" ClientInstanceName="GvMatchedRecord" KeyFieldName="RecordID" OnCustomCallback="GvMatchedRecord_CustomCallback"
    OnHtmlEditFormCreated="GvMatchedRecord_HtmlEditFormCreated" OnRowUpdating="GvMatchedRecord_RowUpdating" OnRowUpdated="GvMatchedRecord_RowUpdated"
    OnHtmlRowCreated="GvMatchedRecord_HtmlRowCreated" OnCancelRowEditing="GvMatchedRecord_CancelRowEditing">
<Columns><dxwgv:GridViewCommandColumn VisibleIndex="0"><EditButton Visible="True" /></dxwgv:GridViewCommandColumn>
<dxwgv:GridViewDataTextColumn FieldName="SlipNumber" Caption="Slip" VisibleIndex="1" />
<dxwgv:GridViewDataTextColumn FieldName="ClientID" Caption="Client" VisibleIndex="2" />
<dxwgv:GridViewDataTextColumn FieldName="NsdlOffline_TransactionType" Caption="Type" VisibleIndex="3" />
<dxwgv:GridViewDataTextColumn FieldName="TransactionType" Caption="Transaction" VisibleIndex="4" />
<dxwgv:GridViewDataTextColumn FieldName="MarketType" Caption="Market From" VisibleIndex="5" />
<dxwgv:GridViewDataTextColumn FieldName="OtherMarketType" Caption="Market To" VisibleIndex="6" />
<dxwgv:GridViewDataTextColumn FieldName="ISIN" Caption="ISIN" VisibleIndex="7" />
<dxwgv:GridViewDataTextColumn FieldName="Quantity" Caption="Quantity" VisibleIndex="8" />
<dxwgv:GridViewDataTextColumn FieldName="TransactionDate" Caption="Transaction Date" VisibleIndex="9" DisplayFormatString="{0:dd-MM-yyyy}" />
<dxwgv:GridViewDataTextColumn FieldName="ExecutionDate" Caption="Execution Date" VisibleIndex="10" DisplayFormatString="{0:dd-MM-yyyy}" />
<dxwgv:GridViewDataTextColumn FieldName="AcceptReject" Caption="Accept/Reject" VisibleIndex="11" />
<dxwgv:GridViewDataTextColumn FieldName="VerifyDateTime" Caption="Verified" VisibleIndex="12" />
<dxwgv:GridViewDataTextColumn FieldName="IsHighValue" Caption="High Value" VisibleIndex="13" /></Columns>
<EditFormTemplate><table>
<tr><td>Record</td><td><dxe:ASPxTextBox ID="txtid" runat="server" ReadOnly="True" Text='<%# Eval("RecordID") %>' /></td>
<td>Entered by</td><td><dxe:ASPxTextBox ID="txtEnteredby" runat="server" ReadOnly="True" Text='<%# Eval("EnteredBy") %>' /> <dxe:ASPxTextBox ID="txtEntryUserRole" runat="server" ReadOnly="True" Text='<%# Eval("EntryProfileType") %>' /></td></tr>
<tr><td>Transaction</td><td><dxe:ASPxComboBox ID="ComboTranType" runat="server" ValueType="System.String" /></td>
<td>Source CC/CM</td><td><dxe:ASPxTextBox ID="txtSourceCCCMID" runat="server" ReadOnly="True" Text='<%# Eval("SourceCCCMID") %>' /></td></tr>
<tr><td>Market from</td><td><dxe:ASPxComboBox ID="ComboMktfrm" runat="server" ValueType="System.String" /></td>
<td>Settlement from</td><td><asp:TextBox ID="txtsettfrm" runat="server" Text='<%# Eval("SettlementFrom") %>' /></td></tr>
<tr><td>DP id</td><td><asp:TextBox ID="txtdpid" runat="server" Text='<%# Eval("OtherDPID") %>' /></td>
<td>Client id</td><td><asp:TextBox ID="txtclientid" runat="server" Text='<%# Eval("OtherBenID") %>' /></td></tr>
<tr><td>CM BP id</td><td><asp:TextBox ID="txtcmbpid" runat="server" Text='<%# Eval("CMBPID").ToString() == "" && Eval("CMID").ToString() != "" ? Eval("CMID") + "[]" : Eval("CMBPID") %>' /></td>
<td>CC/CM id</td><td><dxe:ASPxTextBox ID="txtCCCMID" runat="server" Text='<%# Eval("Exchange") %>' /></td></tr>
<tr><td>Exchange</td><td><dxe:ASPxTextBox ID="txtExchange" runat="server" Text='<%# Eval("Exchange") %>' /></td>
<td>Clearing house</td><td><dxe:ASPxTextBox ID="txtCHID" runat="server" Text='<%# Eval("ClearingHouseID") %>' /></td></tr>
<tr><td>Market to</td><td><dxe:ASPxComboBox ID="ComboMarketTypeTo" runat="server" ClientInstanceName="ComboMarketTypeTo" ValueType="System.String" OnCallback="ComboMarketTypeTo_Callback" /></td>
<td>Settlement to</td><td><asp:TextBox ID="txtSettlementto" runat="server" Text='<%# Eval("SettlementTo") %>' /></td></tr>
<tr><td>ISIN</td><td><asp:TextBox ID="txtisin" runat="server" Text='<%# Eval("ISIN") %>' /></td>
<td>Quantity</td><td><asp:TextBox ID="txtqty" runat="server" Text='<%# Eval("Quantity") %>' /></td></tr>
<tr><td>Transaction date</td><td><dxe:ASPxDateEdit ID="dttran" runat="server" EditFormatString="dd-MM-yyyy" Value='<%# Eval("TransactionDate") %>' /></td>
<td>Execution date</td><td><dxe:ASPxDateEdit ID="dtexec" runat="server" EditFormatString="dd-MM-yyyy" Value='<%# Eval("ExecutionDate") %>' /></td></tr>
<tr><td>Accept/Reject</td><td><dxe:ASPxTextBox ID="txtAcceptReject" runat="server" Text='<%# Eval("AcceptReject") %>' /></td>
<td>Reject reason</td><td><asp:TextBox ID="txtRejectReason" runat="server" Text='<%# Eval("RejectReason") %>' /></td></tr>
</table></EditFormTemplate>
</dxwgv:ASPxGridView>
<asp:UpdatePanel ID="UpdatePanel1" runat="server"><ContentTemplate>
<asp:HiddenField ID="hdnajaxotherdpid" runat="server" /><asp:HiddenField ID="hdnotherddpid" runat="server" /><asp:HiddenField ID="hdnbplistcode" runat="server" />
<asp:HiddenField ID="hdnCHID" runat="server" /><asp:HiddenField ID="hdnCMID" runat="server" /><asp:HiddenField ID="hdnDPSessionValue" runat="server" />
<asp:HiddenField ID="hdnExportValue" runat="server" /><asp:HiddenField ID="hiddensettleto" runat="server" />
<asp:Button ID="Button1" runat="server" Text="Export" OnClick="Button1_Click" style="display:none" />
</ContentTemplate></asp:UpdatePanel>
</form>
</body>
</html>
