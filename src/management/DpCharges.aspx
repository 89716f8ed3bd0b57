<%@ Page Language="C#" Inherits="management_Config_DpCharges" %>
<html>
<head runat="server"><title>DP Charges</title><script type="text/javascript" src="common.js"></script>
<script type="text/javascript">
// The typed account or group id goes into its hidden box, which the server reads.
function CallAjax(box, type, e) { document.getElementById(box.id + '_hidden').value = box.value; }
function CompanyChanged(s, e) { CallServer('DP~' + s.GetValue(), ''); }
// "DP~Y": the company has a DP, so the page comes back with its DP list; "DP~N": it has none.
function ReceiveServerData(rValue, context) {
    var a = rValue.split('~');
    if (a[0] != 'DP') return;
    if (a[1] == 'Y') __doPostBack('cmbCompany', '');
    else { document.getElementById('tdcdp').style.display = 'none'; alert('The company has no DP.'); }
}
// Shows the account or the group box as rbdp says, and the list once it has been asked for.
function CallGroup() {
    var acc = rbdp.GetValue() != 'G';
    document.getElementById('trAccount').style.display = acc ? '' : 'none';
    document.getElementById('trGroup').style.display = acc ? 'none' : '';
    document.getElementById('divGrid').style.display = document.getElementById('hd1').value == '1' ? '' : 'none';
}
</script></head>
<body onload="CallGroup()">
<form id="form1" runat="server">
<asp:HiddenField ID="hd1" runat="server" />
<table>
<tr><td>Company</td><td><dxe:ASPxComboBox ID="cmbCompany" runat="server" DataSourceID="AccessDataSourceCompany" TextField="cmp_Name" ValueField="cmp_internalid" ValueType="System.String"><ClientSideEvents SelectedIndexChanged="CompanyChanged" /></dxe:ASPxComboBox></td></tr>
<tr><td>DP</td><td id="tdcdp" runat="server"><dxe:ASPxComboBox ID="cmbDp" runat="server" DataSourceID="AccessDataSourceDP" TextField="Segment" ValueField="exch_TMCode" ValueType="System.String" /></td></tr>
<tr><td>List by</td><td><dxe:ASPxRadioButtonList ID="rbdp" runat="server"><Items><asp:ListItem Text="Account" Value="A" Selected="True" /><asp:ListItem Text="Group" Value="G" /></Items><ClientSideEvents SelectedIndexChanged="CallGroup" /></dxe:ASPxRadioButtonList></td></tr>
<tr id="trAccount"><td>Account</td><td><asp:TextBox ID="txtAccount" runat="server" /><asp:TextBox ID="txtAccount_hidden" runat="server" style="display:none" /></td></tr>
<tr id="trGroup"><td>Group</td><td><asp:TextBox ID="txtGroup" runat="server" /><asp:TextBox ID="txtGroup_hidden" runat="server" style="display:none" /></td></tr>
<tr><td></td><td id="tdshow" runat="server"><dxe:ASPxButton ID="btnShow" runat="server" Text="Show" AutoPostBack="False"><ClientSideEvents Click="function(s,e){DPChargeMainGrid.PerformCallback('Show');}" /></dxe:ASPxButton></td></tr>
</table>
<div id="divGrid">
<dxwgv:ASPxGridView ID="DPChargeMainGrid" runat="server" ClientInstanceName="DPChargeMainGrid" KeyFieldName="DPChargeMain_ID" DataSourceID="DPChargeDataSource" OnCustomCallback="DPChargeMainGrid_CustomCallback" OnRowDeleting="DPChargeMainGrid_RowDeleting">
<Columns><dxwgv:GridViewCommandColumn VisibleIndex="0"><DeleteButton Visible="True" Text="Delete" /></dxwgv:GridViewCommandColumn>
<dxwgv:GridViewDataTextColumn FieldName="DPChargeMain_DateFrom" Caption="From" VisibleIndex="1" />
<dxwgv:GridViewDataTextColumn FieldName="DPChargeMain_DateTo" Caption="To" VisibleIndex="2" /></Columns>
</dxwgv:ASPxGridView>
</div>
<asp:SqlDataSource ID="DPChargeDataSource" runat="server" ConnectionString="<%$ AppSettings:DBConnectionDefault %>"
    SelectCommand="select DPChargeMain_ID, DPChargeMain_DateFrom, DPChargeMain_DateTo from Config_DPChargeMain where 1 = 0" />
<asp:SqlDataSource ID="AccessDataSourceCompany" runat="server" ConnectionString="<%$ AppSettings:DBConnectionDefault %>"
    SelectCommand="select cmp_internalid, cmp_Name from tbl_master_company order by cmp_Name" />
<asp:SqlDataSource ID="AccessDataSourceDP" runat="server" ConnectionString="<%$ AppSettings:DBConnectionDefault %>"
    SelectCommand="select exch_TMCode, isnull((select exh_shortName from tbl_master_exchange where exh_cntId = exch_exchId) + '-' + exch_segmentId, exch_membershipType) as Segment from tbl_master_companyExchange where exch_compId = @CompanyID">
    <SelectParameters><asp:Parameter Name="CompanyID" Type="String" /></SelectParameters>
</asp:SqlDataSource>
</form>
</body>
</html>
