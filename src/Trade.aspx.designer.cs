// The controls of the view that the code-behind uses.

public partial class management_trade
{
    protected System.Web.UI.WebControls.HiddenField CurrentPage;
    protected System.Web.UI.WebControls.HiddenField TotalPages;
    protected System.Web.UI.WebControls.GridView grdTradeProcess;
}
