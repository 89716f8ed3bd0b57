// The controls of the view that the code-behind uses.

public partial class management_TRADEPROCESSINGSPOT
{
    protected DevExpress.Web.ASPxEditors.ASPxDateEdit dtfrom;
    protected DevExpress.Web.ASPxEditors.ASPxDateEdit dtto;
    protected System.Web.UI.WebControls.DropDownList ddlaction;
    protected System.Web.UI.WebControls.RadioButton rdbClientALL;
    protected System.Web.UI.WebControls.RadioButton rdbClientSelected;
    protected System.Web.UI.WebControls.RadioButton rdbInstrumentALL;
    protected System.Web.UI.WebControls.RadioButton rdbInstrumentSelected;
    protected System.Web.UI.WebControls.HiddenField HiddenField_Client;
    protected System.Web.UI.WebControls.HiddenField HiddenField_Scrip;
}
