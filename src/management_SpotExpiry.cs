/*
 * Runs the spot expiry process for a chosen generation date and either all assets or one selected
 * asset. The page-access check runs on the first request, and the date picker defaults to the
 * database date. The generate button validates the asset choice, then SPCall sends it to
 * Process_SpotExpiry along with segment, user and settlement values from session. The first cell
 * the procedure returns is shown to the user through RecordDisplay.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class management_SpotExpiry : System.Web.UI.Page
{
    DBEngine oDBEngine = new DBEngine(System.Configuration.ConfigurationManager.AppSettings["DBConnectionDefault"]);
    Converter oconverter = new Converter();
    DataSet ds = new DataSet();

    protected void Page_PreInit(object sender, EventArgs e)
    {

        if (!IsPostBack)
        {
            string URL = HttpContext.Current.Request.Url.ToString();
            oDBEngine.Call_CheckPageaccessebility(URL);
        }

    } 

    protected void Page_Load(object sender, EventArgs e)
    {
        Page.ClientScript.RegisterStartupScript(this.GetType(), "pageload", "<script>Page_Load();</script>");

        if (!IsPostBack)
        {
            // Runs only on the first request, so a date the user picked survives postbacks.
            GenDate.EditFormatString = oconverter.GetDateFormat("Date");
            this.GenDate.Value = oDBEngine.GetDate();
        }
    }
    protected void BtnGenerate_Click(object sender, EventArgs e)
    {
        if (rdbAssetAll.Checked == true)
            SPCall();
        else
        {
            // With the selected-asset option, an empty hidden asset id stops the call and shows a
            // prompt instead.
            if (txtAsset_hidden.Text.Trim() != "")
                SPCall();
            else
                ScriptManager.RegisterStartupScript(this, this.GetType(), "alertstatus", "RecordDisplay('Please Select Asset!');", true);
        }
    }
    private void SPCall()
    {
        string[] Parameters = new string[8];
        string[] pvarType = new string[8];
        string[] pvarValue = new string[8];


        Parameters[0] = "SegmentID";
        Parameters[1] = "GenDate";
        Parameters[2] = "Assetid";
        Parameters[3] = "MasterSegment";
        Parameters[4] = "RollBack";
        Parameters[5] = "CreateUser";
        Parameters[6] = "Settno";
        Parameters[7] = "SettType";

        pvarType[0] = "V";
        pvarType[1] = "V";
        pvarType[2] = "V";
        pvarType[3] = "V";
        pvarType[4] = "V";
        pvarType[5] = "V";
        pvarType[6] = "V";
        pvarType[7] = "V";

        pvarValue[0] = HttpContext.Current.Session["usersegid"].ToString().Trim();  
        pvarValue[1] = GenDate.Value.ToString().Trim();
        if (rdbAssetAll.Checked == true)
        {
            pvarValue[2] = "ALL";
        }
        else
        {
            pvarValue[2] = txtAsset_hidden.Text.Trim();
        }
        pvarValue[3] = HttpContext.Current.Session["ExchangeSegmentID"].ToString().Trim();
        // Passed as the text "True" or "False".
        pvarValue[4] = ChkRollBack.Checked.ToString();
        pvarValue[5] = HttpContext.Current.Session["userid"].ToString();
        // LastSettNo must hold at least eight characters: the first seven are the settlement
        // number and the eighth is the settlement type, so "1234567A" yields "1234567" and "A".
        pvarValue[6] = Session["LastSettNo"].ToString().Substring(0, 7);
        pvarValue[7] = Session["LastSettNo"].ToString().Substring(7, 1);

        ds = SQLProcedures.SelectProcedureArrDS("Process_SpotExpiry", Parameters, pvarType, pvarValue);
        // Stays "Error" when the procedure returns no table or no rows.
        string mesg = "Error";
        if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            mesg = ds.Tables[0].Rows[0][0].ToString();

        ScriptManager.RegisterStartupScript(this, this.GetType(), "alertstatus", "RecordDisplay('" + mesg + "');", true);

    }
  
}
