// The controls of the view that the code-behind uses.

public partial class management_SpotExpiry
{
    protected DevExpress.Web.ASPxEditors.ASPxDateEdit GenDate;
    protected System.Web.UI.WebControls.RadioButton rdbAssetAll;
    protected System.Web.UI.WebControls.TextBox txtAsset_hidden;
    protected System.Web.UI.WebControls.CheckBox ChkRollBack;
}
