/*
 * Serves a page for viewing and deleting DP charge records that belong to a beneficiary account or
 * group under a chosen DP. On load it preselects the session's company and segment, binds the DP
 * list for that company and registers a client CallServer function. Client callbacks of the form
 * "DP~company" report whether that company has DP rows. The grid's custom callback picks account
 * or group by rbdp and rewrites the data source query, and row deletion runs a stored procedure
 * before rebinding with a query that matches either id.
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
using System.Data.SqlClient;
using DevExpress.Web.Data;
using DevExpress.Web.ASPxGridView;
using DevExpress.Web.ASPxEditors;

public partial class management_Config_DpCharges : System.Web.UI.Page, System.Web.UI.ICallbackEventHandler
{
    DBEngine oDBEngine = new DBEngine(ConfigurationSettings.AppSettings["DBConnectionDefault"]);
    /// <summary>
    /// Holds the result of the current client callback: RaiseCallbackEvent sets it and
    /// GetCallbackResult returns it, so any command other than "DP" returns null.
    /// </summary>
    string data = null;
    System.Data.DataTable DT = new System.Data.DataTable();
    protected System.Web.UI.WebControls.HiddenField hd1;
    protected DevExpress.Web.ASPxEditors.ASPxComboBox cmbCompany;
    protected DevExpress.Web.ASPxEditors.ASPxComboBox cmbDp;
    protected System.Web.UI.HtmlControls.HtmlTableCell tdcdp;
    protected DevExpress.Web.ASPxEditors.ASPxRadioButtonList rbdp;
    protected System.Web.UI.WebControls.TextBox txtAccount;
    protected System.Web.UI.WebControls.TextBox txtAccount_hidden;
    protected System.Web.UI.WebControls.TextBox txtGroup;
    protected System.Web.UI.WebControls.TextBox txtGroup_hidden;
    protected DevExpress.Web.ASPxEditors.ASPxButton btnShow;
    protected System.Web.UI.HtmlControls.HtmlTableCell tdshow;
    protected DevExpress.Web.ASPxGridView.ASPxGridView DPChargeMainGrid;
    protected System.Web.UI.WebControls.SqlDataSource DPChargeDataSource;
    protected System.Web.UI.WebControls.SqlDataSource AccessDataSourceCompany;
    protected System.Web.UI.WebControls.SqlDataSource AccessDataSourceDP;
    protected System.Web.UI.HtmlControls.HtmlForm form1;

    protected void Page_PreInit(object sender, System.EventArgs e)
    {
       
        if (!IsPostBack)
        {
            // Runs only on the first request; the full request URL, query string included, is
            // passed to the page-access check.
            string URL = System.Web.HttpContext.Current.Request.Url.ToString();
            oDBEngine.Call_CheckPageaccessebility(URL);
        
        }
    }

    protected void Page_Load(object sender, System.EventArgs e)
    {
        // A missing userid still lets the rest of Page_Load run; only the client SignOff script is
        // queued.
        if (HttpContext.Current.Session["userid"] == null)
        {
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "SighOff", "<script>SignOff();</script>");
        }
        this.Page.ClientScript.RegisterStartupScript(this.GetType(), "heightL", "<script>height();</script>");

        if (!IsPostBack)
        {
            cmbCompany.Value = Session["LastCompany"].ToString();
            string[,] seg = oDBEngine.GetFieldValue("tbl_master_segment", "seg_name", " seg_id='" + SqlText(System.Web.HttpContext.Current.Session["userlastsegment"].ToString()) + "'", 1);

            // When the lookup's first cell is "n", the DP combo text keeps its bound value.
            if (seg[0, 0] != "n")
            {
                cmbDp.Text = seg[0, 0];
            }
            txtAccount.Attributes.Add("onkeyup", "CallAjax(this,'Acc',event)");
            txtGroup.Attributes.Add("onkeyup", "CallAjax(this,'GroupHrchyDP',event)");
        }
        // The DP list is bound for the chosen company (the posted one on postbacks).
        FillDPCombo(Convert.ToString(cmbCompany.Value));
        // Client code calls CallServer(arg, context), and the server's reply is passed to the
        // client function ReceiveServerData.
        string cbReference = Page.ClientScript.GetCallbackEventReference(this, "arg", "ReceiveServerData", "context");
        string callbackScript = "function CallServer(arg, context){ " + cbReference + ";}";
        Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "CallServer", callbackScript, true);
    }
    void ICallbackEventHandler.RaiseCallbackEvent(string eventArgument)
    {
        // Arguments are "~"-separated. For example, "DP~C01" stores "C01" in Session["Key"] and
        // answers "DP~Y" if tbl_master_companyDp has rows for that company, otherwise "DP~N".
        string[] arg = eventArgument.Split('~');
        if (arg[0] == "DP")
        {
            Session["Key"] = arg[1];
            DT = oDBEngine.GetDataTable("tbl_master_companyDp", "dp_dpid,dp_depository", " dp_companyId='" + SqlText(arg[1]) + "'");
            if (DT.Rows.Count > 0)
            {
                data = "DP" + '~' +  "Y";
            }
            else
            {
                data = "DP" + '~' +  "N";
            }
        }
    }
    string ICallbackEventHandler.GetCallbackResult()
    {
        return data;
    }
    private static string SqlText(string value)
    {
        // Doubles each single quote so the value stays inside a SQL string literal; for example,
        // ab'c becomes ab''c. Null passes through unchanged.
        return value == null ? null : value.Replace("'", "''");
    }
    protected void FillDPCombo(string company)
    {
        // A null or empty company skips binding, leaving cmbDp with whatever items it already
        // holds.
        if (String.IsNullOrEmpty(company)) { return; }
        // The company becomes the default of the DP data source's first select parameter before
        // cmbDp rebinds.
        AccessDataSourceDP.SelectParameters[0].DefaultValue = company;
        cmbDp.DataBind();
    }
    
    protected void DPChargeMainGrid_CustomCallback(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewCustomCallbackEventArgs e)
    {
        if (Convert.ToString(rbdp.Value) == "A")
        {
            // Without a chosen account or DP, the select command is left as it stands and the grid
            // rebinds with that query.
            if (txtAccount_hidden.Text != "" &&  cmbDp.Value != null)
            {
                // Dates come back as text in SQL Server style 106 (day, month name, year). The
                // subquery yields the DP code itself, so rows match only when that code exists in
                // tbl_master_companyExchange.
                DPChargeDataSource.SelectCommand = "Select DPChargeMain_ID,Convert(varchar(12),DPChargeMain_DateFrom,106) as DPChargeMain_DateFrom,Convert(varchar(12),DPChargeMain_DateTo,106) as DPChargeMain_DateTo from Config_DPChargeMain WHERE DPChargeMain_BenAcGrpID='" + SqlText(txtAccount_hidden.Text) + "'and DPChargeMain_DPID=(select exch_TMCode from tbl_master_companyExchange where exch_TMCode='" + SqlText(cmbDp.Value.ToString()) + "')";
            }
        }
        else
        {
            // Any rbdp value other than "A" filters by the group id instead.
            if (txtGroup_hidden.Text != "" &&  cmbDp.Value != null)
            {
                DPChargeDataSource.SelectCommand = "Select DPChargeMain_ID,Convert(varchar(12),DPChargeMain_DateFrom,106) as DPChargeMain_DateFrom,Convert(varchar(12),DPChargeMain_DateTo,106) as DPChargeMain_DateTo from Config_DPChargeMain WHERE DPChargeMain_BenAcGrpID='" + SqlText(txtGroup_hidden.Text) + "'and DPChargeMain_DPID=(select exch_TMCode from tbl_master_companyExchange where exch_TMCode='" + SqlText(cmbDp.Value.ToString()) + "')";
            }
        }
        DPChargeMainGrid.ClearSort();
        DPChargeMainGrid.DataBind();
        // hd1 is set to "1" and CallGroup is queued to run on the client after the grid has
        // rebound.
        hd1.Value = "1";
        string Script = "CallGroup();";
        this.Page.ClientScript.RegisterStartupScript(this.GetType(), "JScript", Script, true);
    }
    protected void DPChargeMainGrid_RowDeleting(object sender, DevExpress.Web.Data.ASPxDataDeletingEventArgs e)
    {
        string id = e.Keys[0].ToString();
        String cnn = System.Configuration.ConfigurationSettings.AppSettings["DBConnectionDefault"];
        using (SqlConnection con = new SqlConnection(cnn))
        {
            con.Open();
            SqlCommand cmd = new SqlCommand("DpChargeMain_Delete", con);
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            // The grid row key is the only parameter sent to DpChargeMain_Delete.
            cmd.Parameters.AddWithValue("@DPChargeMain_ID", id);
            cmd.ExecuteNonQuery();
            con.Close();
        }
        // The rebind query matches either the account or the group id, since either one may be the
        // active filter.
        DPChargeDataSource.SelectCommand = "Select DPChargeMain_ID,Convert(varchar(12),DPChargeMain_DateFrom,106) as DPChargeMain_DateFrom,Convert(varchar(12),DPChargeMain_DateTo,106) as DPChargeMain_DateTo from Config_DPChargeMain WHERE (DPChargeMain_BenAcGrpID='" + SqlText(txtAccount_hidden.Text) + "'  or DPChargeMain_BenAcGrpID='" + SqlText(txtGroup_hidden.Text) + "' ) and DPChargeMain_DPID=(select exch_TMCode from tbl_master_companyExchange where exch_TMCode='" + SqlText(Convert.ToString(cmbDp.Value)) + "')";
        DPChargeMainGrid.ClearSort();
        DPChargeMainGrid.DataBind();
        // Cancelling stops the grid from also deleting through DPChargeDataSource, because the
        // stored procedure has already removed the row.
        e.Cancel = true;
    }
}
