// The controls of the view that the code-behind uses.

public partial class management_SettlementFee
{
    protected System.Web.UI.WebControls.SqlDataSource ServiceTaxDataSource;
    protected DevExpress.Web.ASPxGridView.ASPxGridView ServiceTaxGrid;
    protected DevExpress.Web.ASPxEditors.ASPxComboBox cmbExport;
    protected DevExpress.Web.ASPxGridView.ASPxGridViewExporter exporter;
}
