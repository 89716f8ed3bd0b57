<%@ Page Language="C#" Inherits="management_SettlementFee" %>
<html>
<head runat="server"><title>Settlement Fee</title><script type="text/javascript" src="common.js"></script>
<script type="text/javascript">
function GridEndCallback(s, e) { if (s.cpEND == '2') height(); }
</script></head>
<body>
<form id="form1" runat="server">
<table>
<tr><td>Export to</td><td><dxe:ASPxComboBox ID="cmbExport" runat="server" AutoPostBack="True" OnSelectedIndexChanged="cmbExport_SelectedIndexChanged" ValueType="System.String">
<Items><dxe:ListEditItem Text="PDF" Value="1" /><dxe:ListEditItem Text="XLS" Value="2" /><dxe:ListEditItem Text="RTF" Value="3" /><dxe:ListEditItem Text="CSV" Value="4" /></Items>
</dxe:ASPxComboBox></td>
<td><input type="button" value="Refresh" onclick="ServiceTaxGrid.PerformCallback('')" /></td></tr>
</table>
<dxwgv:ASPxGridView ID="ServiceTaxGrid" runat="server" ClientInstanceName="ServiceTaxGrid" KeyFieldName="SettlementFee_ID" DataSourceID="ServiceTaxDataSource"
    OnCustomCallback="ServiceTaxGrid_CustomCallback" OnCustomJSProperties="ServiceTaxGrid_CustomJSProperties" OnCommandButtonInitialize="ServiceTaxGrid_CommandButtonInitialize">
<Columns><dxwgv:GridViewCommandColumn VisibleIndex="0"><DeleteButton Visible="True" Text="Delete" /></dxwgv:GridViewCommandColumn>
<dxwgv:GridViewDataTextColumn FieldName="cmp_Name" Caption="Company" VisibleIndex="1" />
<dxwgv:GridViewDataTextColumn FieldName="ddd" Caption="Segment" VisibleIndex="2" />
<dxwgv:GridViewDataTextColumn FieldName="Exchange" Caption="Exchange" VisibleIndex="3" />
<dxwgv:GridViewDataTextColumn FieldName="Product" Caption="Product" VisibleIndex="4" />
<dxwgv:GridViewDataTextColumn FieldName="r" Caption="Charge Group" VisibleIndex="5" />
<dxwgv:GridViewDataTextColumn FieldName="SettlementFee_Rate" Caption="Rate" VisibleIndex="6" />
<dxwgv:GridViewDataTextColumn FieldName="currency" Caption="Currency" VisibleIndex="7" />
<dxwgv:GridViewDataTextColumn FieldName="STApplicable" Caption="Service Tax" VisibleIndex="8" />
<dxwgv:GridViewDataTextColumn FieldName="SettlementFee_DateFrom" Caption="From" VisibleIndex="9" />
<dxwgv:GridViewDataTextColumn FieldName="SettlementFee_DateTo" Caption="To" VisibleIndex="10" /></Columns>
<ClientSideEvents EndCallback="GridEndCallback" />
</dxwgv:ASPxGridView>
<dxwgv:ASPxGridViewExporter ID="exporter" runat="server" GridViewID="ServiceTaxGrid" FileName="SettlementFee" />
<asp:SqlDataSource ID="ServiceTaxDataSource" runat="server" ConnectionString="<%$ AppSettings:DBConnectionDefault %>"
    DeleteCommand="delete from Config_SettlementFee where SettlementFee_ID = @SettlementFee_ID">
    <SelectParameters><asp:Parameter Name="SegmentID" /></SelectParameters>
</asp:SqlDataSource>
</form>
</body>
</html>
