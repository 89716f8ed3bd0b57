// The controls of the view that the code-behind uses.

public partial class management_frmScriptIsinBSE
{
    protected System.Web.UI.WebControls.Label Label2;
    protected System.Web.UI.WebControls.Label importstatus;
    protected System.Web.UI.WebControls.FileUpload OFDSelectFile;
}
