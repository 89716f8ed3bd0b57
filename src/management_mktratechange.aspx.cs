/*
 * Loads the trades of the session's current settlement with their market rates into an editable
 * grid, and writes edited rates back through the same stored procedure. On first load the page
 * checks access, pins the date picker to the settlement's start date and clears any instrument
 * selection. Instruments are chosen either by a client callback that stores their ids in Scrips,
 * or by the "All" option, which fills Scrips from every distinct series; the show button then runs
 * the procedure with TYPE "SELECT" and binds its second result table. Editing a rate recomputes
 * that row's market value on the server, and the update button sends all grid rows as XML with
 * TYPE "UPDATE". The session must hold LastSettNo (at least 8 characters: settlement number then
 * type suffix), LastCompany, usersegid and ExchangeSegmentID.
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
using System.Data.SqlClient;
using System.Data.OleDb;


public partial class management_mktratechange : System.Web.UI.Page, System.Web.UI.ICallbackEventHandler
{
    DBEngine oDBEngine = new DBEngine(ConfigurationManager.AppSettings["DBConnectionDefault"]);
    Converter oconverter = new Converter();
    /// <summary>
    /// Reply for the client callback. ASP.NET calls RaiseCallbackEvent and then GetCallbackResult
    /// on the same page instance, so the value set in the first is returned by the second; it stays
    /// null for any kind other than "Scrips".
    /// </summary>
    string data;
    /// <summary>
    /// Kept in HttpContext.Items, so the DataSet lasts for one request only even though the
    /// property is static. Nothing from the grid's source survives a postback, which is why
    /// btnupdate_Click reads values back from the grid controls.
    /// </summary>
    static DataSet ds
    {
        get
        {
            DataSet value = HttpContext.Current.Items["management_mktratechange_ds"] as DataSet;
            if (value == null)
            {
                value = new DataSet();
                HttpContext.Current.Items["management_mktratechange_ds"] = value;
            }
            return value;
        }
    }
    protected void Page_PreInit(object sender, EventArgs e)
    {
        // Access is checked only on the first request; postbacks skip it.
        if (!IsPostBack)
        {
            String URL = HttpContext.Current.Request.Url.ToString();
            oDBEngine.Call_CheckPageaccessebility(URL);
        }

    }

    protected void Page_Load(object sender, EventArgs e)
    {
        // Registering SignOff does not stop the request, so the rest of Page_Load still runs.
        if (HttpContext.Current.Session["userid"] == null)
        {
            Page.ClientScript.RegisterStartupScript(GetType(), "SighOff", "<script>SignOff();</script>");
        }

        Page.ClientScript.RegisterStartupScript(GetType(), "pageload", "<script>Page_Load();</script>");
        if (!IsPostBack)
        {
            date();
            // Cleared on first load so that a selection left in the session by an earlier visit is
            // not reused by the show button.
            Scrips = null;
        }
            // Registered on every request, postbacks included, so the client-side CallServer(arg,
            // context) function exists after each postback.
            String CallbackFunction = "ReceiveServerData";
            String callbackScript;
            callbackScript = "function CallServer(arg, context)" +
            "{ " + Page.ClientScript.GetCallbackEventReference(this,
            "arg", CallbackFunction, "context") + ";}";
            Page.ClientScript.RegisterClientScriptBlock(this.GetType(),
            "CallServer", callbackScript, true);
        
    }

    #region ICallbackEventHandler Members
    string ICallbackEventHandler.GetCallbackResult()
    {
        return data;

    }
    /// <summary>
    /// The argument has the form "Kind~id;label,id;label,...". For example "Scrips~10;ABC,12;XYZ"
    /// sets Scrips to "10,12" and returns "Scrips~10;ABC,12;XYZ". Only the "Scrips" kind stores
    /// anything. An argument without '~' throws an IndexOutOfRangeException at parts[1].
    /// </summary>
    void ICallbackEventHandler.RaiseCallbackEvent(string eventArgument)
    {

        string[] parts = eventArgument.Split('~');
        string ids = "";
        string idNames = "";
        string[] values = parts[1].Split(',');
        for (int i = 0; i < values.Length; i++)
        {
            // Entries of the "OrderNo" kind are skipped, so ids stays empty for them. Every other
            // entry must contain ';', or split[1] throws.
            if (parts[0] != "OrderNo")
            {
                String[] split = values[i].Split(';');
                if (ids == "")
                {
                    ids = split[0];
                    idNames = split[0] + ";" + split[1];
                }
                else
                {
                    ids = ids + "," + split[0];
                    idNames = idNames + "," + split[0] + ";" + split[1];
                }
            }
        }
        if (parts[0] == "Scrips")
        {
            Scrips = ids;
             data = "Scrips~" + idNames;
        }
    }
    #endregion
    private void date()
    {
        dtFor.EditFormatString = oconverter.GetDateFormat("Date");
        // Asks for the settlement's start date, funds pay-in and end date joined by commas. The
        // settlement number is the first 7 characters of LastSettNo and the suffix is the 8th, and
        // single quotes are doubled before they go into the filter text.
        string[,] getdatetime = oDBEngine.GetFieldValue("Master_Settlements", "(cast(Settlements_StartDateTime as varchar)+','+cast(Settlements_FundsPayin as varchar)+','+cast(Settlements_EndDateTime as varchar))", "settlements_Number='" + Session["LastSettNo"].ToString().Substring(0, 7).Replace("'", "''") + "' and settlements_TypeSuffix='" + Session["LastSettNo"].ToString().Substring(7, 1).Replace("'", "''") + "' and Settlements_ExchangeSegmentID='" + Convert.ToString(HttpContext.Current.Session["ExchangeSegmentID"]).Replace("'", "''") + "'", 1);
        // Only a result other than "n" sets the picker; otherwise it keeps its default value.
        if (getdatetime[0, 0] != "n")
        {
            string[] datetimesetting = getdatetime[0, 0].ToString().Split(',');
            // Value, MaxDate and MinDate all get the start date, so the picker offers that single
            // day only.
            dtFor.Value = Convert.ToDateTime(datetimesetting[0]);
            dtFor.MaxDate = Convert.ToDateTime(datetimesetting[0]);
            dtFor.MinDate = Convert.ToDateTime(datetimesetting[0]);
        }
    }
    /// <summary>
    /// When "All" is checked, Scrips becomes every distinct series for the segment.
    /// </summary>
    private void fn_instrument()
    {
        if (rdInstrumentAll.Checked == true)
        {
            // Reset first, so if no series is found Scrips stays null and the show button reports
            // that no instrument was found. When "All" is not checked, the ids stored by the
            // callback are left as they are.
            Scrips = null;
            DataTable dt_instrument = oDBEngine.GetDataTable("Master_Equity", "distinct Equity_SeriesID", "Equity_ExchSegmentID='" + Convert.ToString(HttpContext.Current.Session["ExchangeSegmentID"]).Replace("'", "''") + "'");
            if (dt_instrument.Rows.Count > 0)
            {
                for (int i = 0; i < dt_instrument.Rows.Count; i++)
                {
                    // Builds a comma list: series 3 and 7 give "3,7".
                    if (Scrips == null)
                    {
                        Scrips = dt_instrument.Rows[i][0].ToString();
                    }
                    else
                    {
                        Scrips = Scrips + ',' + dt_instrument.Rows[i][0].ToString();
                    }
                }
            }
        }
    }
    protected void btn_show_Click(object sender, EventArgs e)
    {
        fn_instrument();
        if (Scrips == null)
        {
            ScriptManager.RegisterStartupScript(this, this.GetType(), "JJ", "alert('Instrument not Found!');", true); 
            return;
        }
        bindgrid();
    }
    private void bindgrid()
    {
        // The select call sends "NA" in @ALLMKTRATEDATE and the comma list of ids in @product; the
        // update call reverses this.
        using (SqlConnection con = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
        {
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = con;
            cmd.CommandText = "[Sp_MKtRateChangeCM]";
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@segment", Convert.ToInt32(Session["usersegid"].ToString()));
            cmd.Parameters.AddWithValue("@Companyid", Session["LastCompany"].ToString());           
            cmd.Parameters.AddWithValue("@date", dtFor.Value);
            cmd.Parameters.AddWithValue("@SettNo", Session["LastSettNo"].ToString().Substring(0, 7));
            cmd.Parameters.AddWithValue("@SettType", Session["LastSettNo"].ToString().Substring(7, 1));          
            cmd.Parameters.AddWithValue("@product", Scrips);
            cmd.Parameters.AddWithValue("@TYPE","SELECT");
            cmd.Parameters.AddWithValue("@ALLMKTRATEDATE", "NA");
            SqlDataAdapter adp = new SqlDataAdapter();
            adp.SelectCommand = cmd;
            // A timeout of 0 lets the command run with no time limit.
            cmd.CommandTimeout = 0;
            // Clears any tables already in ds, so Tables[0] and Tables[1] refer only to this fill.
            ds.Reset();
            adp.Fill(ds);
            adp.Dispose();
        }

        // Table 0 carries a status row. A status of "1" or "3" shows the matching client message
        // and skips binding; any other status binds table 1. An empty table 0 shows Message(2).
        if (ds.Tables[0].Rows.Count > 0)
        {
            if (ds.Tables[0].Rows[0]["status"].ToString() == "1")
            {


                ScriptManager.RegisterStartupScript(this, this.GetType(), "hi", "Message(1);", true);
                return;
            }
            else if (ds.Tables[0].Rows[0]["status"].ToString() == "3")
            {

                ScriptManager.RegisterStartupScript(this, this.GetType(), "hi", "Message(3);", true);
                return;
            }

            for (int row = 0; row < ds.Tables[1].Rows.Count; row++)
            {
                // Each numeric cell is read back through its string form into a decimal and
                // replaced by display text from the converter. A value that does not parse throws.
                if (ds.Tables[1].Rows[row]["UnitPriceQuantity"] != System.DBNull.Value)
                {
                    ds.Tables[1].Rows[row]["UnitPriceQuantity"] = oconverter.getFormattedvalueWithounDecimalPlaceOriginalSign(Convert.ToDecimal(Convert.ToString(ds.Tables[1].Rows[row]["UnitPriceQuantity"])));
                }


                if (ds.Tables[1].Rows[row]["UnitPric"] != System.DBNull.Value)
                {
                    ds.Tables[1].Rows[row]["UnitPric"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(Convert.ToString(ds.Tables[1].Rows[row]["UnitPric"])));
                }


                if (ds.Tables[1].Rows[row]["MarketValue"] != System.DBNull.Value)
                {
                    ds.Tables[1].Rows[row]["MarketValue"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(Convert.ToString(ds.Tables[1].Rows[row]["MarketValue"])));
                }
            }

            grdmktrate.DataSource = ds.Tables[1];
            grdmktrate.DataBind();
            // Id of the first data row's rate box. Data rows start at ctl02, which matches the
            // rowno - 2 offset in txtUnitPric_TextChanged.
            string startpos_id = "grdmktrate_ctl02_txtUnitPric";
            string dateText = oconverter.ArrangeDate2(dtFor.Value.ToString());
            ScriptManager.RegisterStartupScript(this, this.GetType(), "DISPLAY", "DISPLAY('" + dateText + "');", true);
            ScriptManager.RegisterStartupScript(this, this.GetType(), "tabindexset1", "tabindexset('" + startpos_id + "');", true);
        }
        else
        {

            ScriptManager.RegisterStartupScript(this, this.GetType(), "hi1", "Message(2);", true);
            return;
        }
    }
    protected void txtUnitPric_TextChanged(object sender, EventArgs e)
    {
        string rate = ((TextBox)sender).Text;
        string id = ((TextBox)sender).ClientID;
        // For "grdmktrate_ctl05_txtUnitPric", idParts[1] is "ctl05", rowno is 5, and the row read
        // is Rows[3].
        string[] idParts = id.Split('_');
        string rowPart = idParts[1];
        int rowno = Convert.ToInt32(rowPart.Substring(3));
        TextBox txtMarketValue = (TextBox)grdmktrate.Rows[rowno - 2].FindControl("txtMarketValue");
        TextBox txtUnitPriceQuantity = (TextBox)grdmktrate.Rows[rowno - 2].FindControl("txtUnitPriceQuantity");
        // Market value is rate times quantity: a rate of 12.5 and a quantity of 40 give "500.0". A
        // rate that is not a number throws a FormatException.
        txtMarketValue.Text = Convert.ToString(Convert.ToDecimal(rate) * Convert.ToDecimal(txtUnitPriceQuantity.Text));
        string startpos_id = null;
        // This builds the id of the next row's rate box so focus moves down. For example
        // "grdmktrate_ctl05_txtUnitPric" becomes "grdmktrate_ctl06_txtUnitPric".
        startpos_id = idParts[0] + "_" + rowPart.Substring(0, 3) + (rowno + 1).ToString("00") + "_" + idParts[2];
        ScriptManager.RegisterStartupScript(this, this.GetType(), "tabindexset", "tabindexset('" + startpos_id + "');", true);
    }
    protected void btnupdate_Click(object sender, EventArgs e)
    {
        DataTable dt = new DataTable();
        // Cells are set by position below, so this column order must match the index order used in
        // the loop.
        dt.Columns.Add(new DataColumn("CustTransactionID", typeof(string)));
        dt.Columns.Add(new DataColumn("MktRate", typeof(decimal)));
        dt.Columns.Add(new DataColumn("MktValue", typeof(decimal)));
        dt.Columns.Add(new DataColumn("Quantity", typeof(decimal)));
        dt.Columns.Add(new DataColumn("ExchangeTradesID", typeof(decimal)));
        // Values come from the posted controls, so any rates edited since the grid was bound are
        // the ones sent.
        foreach (GridViewRow gvRow in grdmktrate.Rows)
        {
            Label lblCustTransactionID = (Label)gvRow.FindControl("lblCustTransactionID");
            TextBox txtUnitPric = (TextBox)gvRow.FindControl("txtUnitPric");
            TextBox txtMarketValue = (TextBox)gvRow.FindControl("txtMarketValue");
            TextBox txtUnitPriceQuantity = (TextBox)gvRow.FindControl("txtUnitPriceQuantity");
            Label lblExchangeTradesID = (Label)gvRow.FindControl("lblExchangeTradesID");

            DataRow drTotal = dt.NewRow();
            drTotal[0] = lblCustTransactionID.Text;
            // Text is placed into decimal columns, and DataTable converts it. Text that is not a
            // valid decimal, an empty box included, throws when the cell is set.
            drTotal[1] = txtUnitPric.Text;
            drTotal[2] = txtMarketValue.Text;
            drTotal[3] = txtUnitPriceQuantity.Text;
            drTotal[4] = lblExchangeTradesID.Text;
            dt.Rows.Add(drTotal);
            
        }
        int result = 0;
        // The whole table is sent as XML in @ALLMKTRATEDATE, with @product set to "NA".
        string xml = oconverter.ConvertDataTableToXML(dt);
        string connectionString = ConfigurationManager.AppSettings["DBConnectionDefault"];
        using (SqlConnection con = new SqlConnection(connectionString))
        {
            con.Open();
            SqlCommand cmd = new SqlCommand("[Sp_MKtRateChangeCM]", con);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@ALLMKTRATEDATE", xml);
            cmd.Parameters.AddWithValue("@segment", Convert.ToInt32(Session["usersegid"].ToString()));
            cmd.Parameters.AddWithValue("@Companyid", Session["LastCompany"].ToString());
            cmd.Parameters.AddWithValue("@date", dtFor.Value);
            cmd.Parameters.AddWithValue("@SettNo", Session["LastSettNo"].ToString().Substring(0, 7));
            cmd.Parameters.AddWithValue("@SettType", Session["LastSettNo"].ToString().Substring(7, 1));
            cmd.Parameters.AddWithValue("@product", "NA");
            cmd.Parameters.AddWithValue("@TYPE", "UPDATE");

            // ExecuteNonQuery returns the number of rows affected, or -1 when the procedure
            // suppresses row counts; only a positive count triggers the alert.
            result = cmd.ExecuteNonQuery();
            con.Close();
        }
        if (result > 0)
        {
            ScriptManager.RegisterStartupScript(this, this.GetType(), "JJ", "alert('Change Updated,Please Run Trade Processing!!');", true);
        }
    }
    /// <summary>
    /// Stored in session, so the selection made by a callback request is still there when the show
    /// button posts back later. That is unlike ds, which lasts for one request only.
    /// </summary>
    private static string Scrips
    {
        get { return HttpContext.Current.Session["management_mktratechange_Scrips"] as string; }
        set { HttpContext.Current.Session["management_mktratechange_Scrips"] = value; }
    }


}
