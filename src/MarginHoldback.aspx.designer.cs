// The controls of the view that the code-behind uses.

public partial class management_MarginHoldback
{
    protected System.Web.UI.WebControls.GridView grdMarginHoldBack;
}
