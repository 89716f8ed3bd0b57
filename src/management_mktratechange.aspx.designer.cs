// The controls of the view that the code-behind uses.

public partial class management_mktratechange
{
    protected DevExpress.Web.ASPxEditors.ASPxDateEdit dtFor;
    protected System.Web.UI.WebControls.RadioButton rdInstrumentAll;
    protected System.Web.UI.WebControls.GridView grdmktrate;
}
