// The controls of the view that the code-behind uses.

public partial class management_frm_INRXClosingRates
{
    protected System.Web.UI.WebControls.FileUpload OFDSelectFile;
    protected System.Web.UI.WebControls.GridView GvMissingProducts;
}
