/*
 * Runs the slip book stock entry form: the user picks a DP ID and slip type, enters slip and book
 * ranges, and saves them as stock. On first load the DP ID combo is bound from the company and
 * exchange tables for the session's last segment. Client-side blur handlers are attached, and the
 * stock date is set from the database. DevExpress callbacks then do the server work without a full
 * postback. A DP ID or slip-type change calls GetContactName, which looks up the next free slip
 * number. Saving runs insertMaster_DPSlipsStock with the form fields plus book values sent in the
 * callback parameter. Each callback returns a comma-joined string through the cpDataExists JS
 * property.
 */
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.Services;
using System.Data.OleDb;
using System.Data.SqlClient;


public class management_frm_SlipBookStock : System.Web.UI.Page
{
    protected System.Web.UI.HtmlControls.HtmlHead Head1;
    protected System.Web.UI.ScriptManager ScriptManager1;
    protected DevExpress.Web.ASPxEditors.ASPxComboBox ASPxComboBox1;
    protected DevExpress.Web.ASPxEditors.ASPxComboBox ddlDPID;
    protected DevExpress.Web.ASPxEditors.ASPxComboBox ddlSlipType;
    protected DevExpress.Web.ASPxEditors.ASPxDateEdit txtStockDate;
    protected System.Web.UI.WebControls.TextBox txtSlipPrefix;
    protected System.Web.UI.WebControls.TextBox txtSlipPerBook;
    protected System.Web.UI.WebControls.TextBox txtSlipNoFrom;
    protected System.Web.UI.WebControls.TextBox txtSlipNoTo;
    protected System.Web.UI.WebControls.TextBox txtBookNoFrom;
    protected System.Web.UI.WebControls.TextBox txtBookNoTo;
    protected System.Web.UI.WebControls.TextBox txtTotalNoBooks;
    protected System.Web.UI.WebControls.TextBox txtRemarks;
    protected DevExpress.Web.ASPxEditors.ASPxButton btnSave;
    protected System.Web.UI.HtmlControls.HtmlForm form1;

    protected System.Web.Profile.DefaultProfile Profile
    { get { return ((System.Web.Profile.DefaultProfile)this.Context.Profile); } }
    protected ASP.global_asax ApplicationInstance
    { get { return ((ASP.global_asax)(this.Context.ApplicationInstance)); } }

    protected void Page_Load(object sender, EventArgs e)
    {
        // Without a user id only the SignOff script is registered. The save callback would still
        // fail later, when it reads Session["userid"].
        if (HttpContext.Current.Session["userid"] == null)
        {
            Page.ClientScript.RegisterStartupScript(GetType(), "SighOff", "<script>SignOff();</script>");
        }

        // Binding, handler attachment and the default date are done only on the first request, so
        // postbacks and callbacks keep what the user selected and typed.
        if (!IsPostBack)
        {
            BindDPID();
            // Passes the rendered client IDs so the script can find both text boxes whatever
            // naming container wraps them.
            txtSlipPrefix.Attributes.Add("onblur", "javascript:CallMe( '" + txtSlipPrefix.ClientID + "', '"+ txtSlipNoTo .ClientID+ "')");
            txtSlipNoTo.Attributes.Add("onblur", "javascript:NumberOfBooks()");
            txtBookNoFrom.Attributes.Add("onblur", "javascript:NumberOfBooks()");
            ddlDPID.Focus();

            // The default stock date comes from oDBEngine.GetDate.
            txtStockDate.Value = oDBEngine.GetDate();
        }
    }

    private void BindDPID()
    {
        // Bind DP ID
        int lastSegment;
        // The user's last segment comes from the session. TryParse leaves 0 when it is missing or
        // not a number, and only this integer is put into the query text.
        int.TryParse(System.Convert.ToString(HttpContext.Current.Session["userlastsegment"]), out lastSegment);
        // Lists company exchange memberships for the last company recorded against this segment.
        // Each row shows as "company name-[TM code]" with the TM code as value, filtered to rows
        // whose Segment label matches the segment's name.
        ddlDPID.DataSource = oDBEngine.GetDataTable("(select exch_compId,exch_internalId,exch_TMCode, isnull((select exh_shortName from tbl_master_Exchange where exh_cntId=tbl_master_companyExchange.exch_exchId)+'-'+exch_segmentId,exch_membershiptype) as Segment from tbl_master_companyExchange where exch_compid in  (select top 1 ls_lastCompany from tbl_trans_Lastsegment where ls_lastSegment=" + lastSegment + ")) as D ", "(select cmp_Name from tbl_master_company where cmp_internalid= exch_compid)+'-['+exch_TMCode +']' as companyname,exch_TMCode", "Segment in(select seg_name from tbl_master_segment where seg_id=" + lastSegment + ")");
        ddlDPID.TextField = "companyname";
        ddlDPID.ValueField = "exch_TMCode";
        // Preselects the first DP ID so the form starts with a value.
        ddlDPID.SelectedIndex = 0;
        ddlDPID.DataBind();
    }

    public string[] InputName = new string[15];
    public string[] InputType = new string[15];
    public string[] InputValue = new string[15];
    /// <summary>
    /// Both helpers are created per page instance, with the connection string from the
    /// DBConnectionDefault setting.
    /// </summary>
    DBEngine oDBEngine = new DBEngine(ConfigurationSettings.AppSettings["DBConnectionDefault"]);
    Converter oconverter = new Converter();

    public void ClearArray()
    {
        // Passing Length - 1 resets slots 0 to 13, leaving the last slot untouched.
        Array.Clear(InputName, 0, InputName.Length - 1);
        Array.Clear(InputType, 0, InputType.Length - 1);
        Array.Clear(InputValue, 0, InputValue.Length - 1);
    }

    /// <summary>
    /// Slip-type callback. The client sends "dpid~sliptype~prefix" and reads the
    /// "Dpid,nextSlipNo,closeDate" result from cpDataExists.
    /// </summary>
    protected void ddlSlipType_Callback1(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
    {
        ddlSlipType.JSProperties["cpDataExists"] = GetContactName(e.Parameter);
    }

    [WebMethod]
    public static string GetContactName(string custid)
    {
        string[] InputName = new string[5];
        string[] InputType = new string[5];
        string[] InputValue = new string[5];

        string[] datas = custid.Split('~');
        InputName[0] = "DpId";
        InputType[0] = "V";
        InputValue[0] = datas[0];
        InputName[1] = "SlipType";
        InputType[1] = "V";
        InputValue[1] = datas[1];
        InputName[2] = "SlipPreFix";
        InputType[2] = "V";
        if (datas[2] != "") { InputValue[2] = datas[2]; }
        else { InputValue[2] = ""; }
        string Dpid = "";
        string SlipNoFrom = "";
        string SlpClDate = "";


        DataTable dtArr = SQLProcedures.SelectProcedureArr("SlipChecking", InputName, InputType, InputValue);
        if (dtArr.Rows.Count > 0)
        {
            // The first column must be an integer string; the next slip number is that value plus
            // one.
            SlipNoFrom = System.Convert.ToString(System.Convert.ToInt32(dtArr.Rows[0][0].ToString()) + 1);
            SlpClDate = dtArr.Rows[0][1].ToString();
        }
        else
        {
            SlipNoFrom = "1";
            SlpClDate = "0";
        }
        Array.Clear(InputName, 0, InputName.Length - 1);
        Array.Clear(InputType, 0, InputType.Length - 1);
        Array.Clear(InputValue, 0, InputValue.Length - 1);

        return Dpid.Trim() + "," + SlipNoFrom.Trim() + "," + SlpClDate.Trim();
    }

    // This function called on DpID changed. Fetches latest entries from DB...start
    protected void ddlDPID_Callback(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
    {
        // Shares the slip-type handler's lookup and writes to ddlSlipType's property, so both
        // combos feed the same client-side value.
        ddlSlipType.JSProperties["cpDataExists"] = GetContactName(e.Parameter);
    }

    protected void ASPxComboBox1_Callback(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
    {
        // The parameter carries "bookNoTo~totalBooks". At least two parts are needed, and an empty
        // part is sent as DBNull.
        string[] books = e.Parameter.Split('~');
        DataTable dt = new DataTable();
        SqlConnection SqlConn = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]);
        try
        {
            SqlCommand CmdOp = new SqlCommand("insertMaster_DPSlipsStock", SqlConn);
            CmdOp.CommandType = CommandType.StoredProcedure;
            CmdOp.Parameters.AddWithValue("@DpId", ddlDPID.SelectedItem.Value.ToString());
            CmdOp.Parameters.AddWithValue("@SlipType", ddlSlipType.SelectedItem.Value.ToString());
            // The optional fields (prefix, starting book number, remarks) are sent as DBNull when
            // left blank, rather than as empty strings.
            if (txtSlipPrefix.Text != "")
            {
                CmdOp.Parameters.AddWithValue("@SlipNoPrefix", txtSlipPrefix.Text);
            }
            else
            { CmdOp.Parameters.AddWithValue("@SlipNoPrefix", System.DBNull.Value); }
            CmdOp.Parameters.AddWithValue("@SlipsPerBook", txtSlipPerBook.Text);
            if (txtBookNoFrom.Text != "")
            {
                CmdOp.Parameters.AddWithValue("@BookNoFrom", txtBookNoFrom.Text);

            }
            else { CmdOp.Parameters.AddWithValue("@BookNoFrom", System.DBNull.Value); }
            CmdOp.Parameters.AddWithValue("@SlipNoFrom", txtSlipNoFrom.Text);
            CmdOp.Parameters.AddWithValue("@SlipNoTo", txtSlipNoTo.Text);
            if (books[0] != "")
            {
                CmdOp.Parameters.AddWithValue("@BookNoTo", books[0]);
            }
            else
            { CmdOp.Parameters.AddWithValue("@BookNoTo", System.DBNull.Value); }
            if (books[1] != "")
            {
                CmdOp.Parameters.AddWithValue("TotalNoOfBooks", books[1]);
            }
            else
            { CmdOp.Parameters.AddWithValue("TotalNoOfBooks", System.DBNull.Value); }
            if (txtRemarks.Text != "")
            {
                CmdOp.Parameters.AddWithValue("Remarks", txtRemarks.Text);
            }
            else
            { CmdOp.Parameters.AddWithValue("Remarks", System.DBNull.Value); }
            CmdOp.Parameters.AddWithValue("user", Session["userid"].ToString());
            // The date is sent as text with day, full month name and four-digit year, in the
            // server's current culture.
            CmdOp.Parameters.AddWithValue("stockEntryDate", string.Format("{0:dd MMMM yyyy}", txtStockDate.Value));

            // A timeout of 0 lets the procedure run as long as it needs.
            CmdOp.CommandTimeout = 0;
            SqlDataAdapter sda = new SqlDataAdapter();
            sda.SelectCommand = CmdOp;
            // The adapter opens and closes the connection itself, and the finally block disposes
            // it even if Fill throws.
            sda.Fill(dt);
        }
        finally
        {
            if (SqlConn != null)
                SqlConn.Dispose();
        }
        // Assumes the procedure returns at least one row with two columns, and joins them with a
        // comma for the client script.
        ASPxComboBox1.JSProperties["cpDataExists"] = dt.Rows[0][0].ToString() + "," + dt.Rows[0][1].ToString();
    }
}
