// The controls of the view that the code-behind uses.

public partial class management_Settlementiframe
{
    protected System.Web.UI.WebControls.Label importstatus;
    protected System.Web.UI.WebControls.FileUpload OFDSelectFile;
    protected System.Web.UI.WebControls.CheckBox chkN;
    protected System.Web.UI.WebControls.CheckBox chkW;
    protected System.Web.UI.WebControls.CheckBox chkA;
    protected System.Web.UI.WebControls.CheckBox chkQ;
    protected System.Web.UI.WebControls.CheckBox chkB;
    protected System.Web.UI.WebControls.CheckBox chkL;
    protected System.Web.UI.WebControls.CheckBox chkX;
    protected System.Web.UI.WebControls.CheckBox chkD;
    protected System.Web.UI.WebControls.CheckBox chkO;
    protected System.Web.UI.WebControls.CheckBox chkZ;
    protected System.Web.UI.WebControls.CheckBox chkU;
    protected System.Web.UI.WebControls.CheckBox chkP;
}
