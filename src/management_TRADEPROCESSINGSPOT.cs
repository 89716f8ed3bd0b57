/*
 * Processes spot trades for a date range, filtered to all or selected clients and instruments, and
 * reports the outcome through the client-side ALERTSTATUS function. A client callback,
 * RaiseCallbackEvent, turns the user's picks into comma-separated id lists. The generate button
 * either runs SPOTTRADEPROCESSING_DATEWISE at once or first counts existing contract notes in the
 * same range. When none stand in the way, delcontract runs SPOTTRADE_DELETE and then reprocesses.
 * The processing dataset is kept in ViewState so a later postback can export its second table to
 * Excel.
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

public partial class management_TRADEPROCESSINGSPOT : System.Web.UI.Page, System.Web.UI.ICallbackEventHandler
{
    DataTable dt = new DataTable();
    DBEngine oDBEngine = new DBEngine(System.Configuration.ConfigurationSettings.AppSettings["DBConnectionDefault"]);
    Converter oconverter = new Converter();
    /// <summary>
    /// Shared by process, delcontract and export: both procedures reset and refill it, and process
    /// stores it in ViewState.
    /// </summary>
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

        // A missing user only queues the client SignOff script, and the rest of the load still
        // runs.
        if (HttpContext.Current.Session["userid"] == null)
        {

            Page.ClientScript.RegisterStartupScript(this.GetType(), "SighOff", "<script>SignOff();</script>");
        }

        Page.ClientScript.RegisterStartupScript(this.GetType(), "JScript", "<script language='javascript'>PageLoad();</script>");

        if (!IsPostBack)
        {
            dtfrom.EditFormatString = oconverter.GetDateFormat("Date");
            dtto.EditFormatString = oconverter.GetDateFormat("Date");
            // Converting the short-date text back starts both pickers on the database's current
            // day with no time part.
            this.dtfrom.Value = Convert.ToDateTime(oDBEngine.GetDate().ToShortDateString());
            this.dtto.Value = Convert.ToDateTime(oDBEngine.GetDate().ToShortDateString());
        }

        // Defines the client function CallServer(arg, context), which posts arg to
        // RaiseCallbackEvent and passes the value held in data to ReceiveServerData.
        String cbReference = Page.ClientScript.GetCallbackEventReference(this, "arg", "ReceiveServerData", "context");

        String callbackScript = "function CallServer(arg, context){ " + cbReference + ";}";

        Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "CallServer", callbackScript, true);
    }

    /// <summary>
    /// Set by RaiseCallbackEvent and returned by GetCallbackResult. For any kind other than
    /// ScripsExchange or Clients it keeps its prior value, which is null on a fresh page.
    /// </summary>
    private string data;

    string ICallbackEventHandler.GetCallbackResult()
    {
        return data;
    }

    /// <summary>
    /// The argument has the form kind~item,item,..., with each item written as id;name, and a
    /// missing ~ or ; makes the indexing throw. For Clients only the text before the first '-' in
    /// the id is kept, wrapped in single quotes: "Clients~C1-X;A,C2-Y;B" gives data
    /// "Clients~'C1','C2'". Other kinds keep ids as sent, so "ScripsExchange~10;A,11;B" gives
    /// "ScripsExchange~10,11".
    /// </summary>
    void ICallbackEventHandler.RaiseCallbackEvent(String eventArgument)
    {
        // Note eventArgument will contain Value of Key..
        string[] parts = eventArgument.Split('~');

        String ids = "";
        String idNames = "";

        string[] ssplitPageSymbols = null;
        string[] ssplitSymbol = null;
        ssplitPageSymbols = parts[1].Split(',');
        int nSymLoop;

        string[] sExchange;
        string[] sArrMulti;

        for (nSymLoop = 0; nSymLoop < ssplitPageSymbols.Length; nSymLoop++)
        {

            if (parts[0] != "Clients")
            {
                ssplitSymbol = ssplitPageSymbols[nSymLoop].Split(';');

                if (ids == "")
                {
                    ids = ssplitSymbol[0];
                    idNames = ssplitSymbol[0] + ";" + ssplitSymbol[1];
                }
                else
                {
                    ids = ids + "," + ssplitSymbol[0];
                    idNames = idNames + "," + ssplitSymbol[0] + ";" + ssplitSymbol[1];
                }
            }
            else
            {
                sArrMulti = ssplitPageSymbols[nSymLoop].Split(';');
                sExchange = sArrMulti[0].Split('-');

                if (ids == "")
                {
                    ids = "'" + sExchange[0] + "'";
                    idNames = "'" + sExchange[0] + "'" + ";" + sArrMulti[1];
                }
                else
                {
                    ids = ids + ",'" + sExchange[0] + "'";
                    idNames = idNames + ",'" + sExchange[0] + "'" + ";" + sArrMulti[1];
                }
            }

            // data is rewritten on every pass, so only the value after the last item, holding the
            // full list, is returned.
            if (parts[0] == "ScripsExchange")
            {
                data = "ScripsExchange~" + ids;
            }
            if (parts[0] == "Clients")
            {
                data = "Clients~" + ids;
            }

        }

    }



    protected void btngenerate_Click(object sender, EventArgs e)
    {
        // Action "0" processes at once, and any other choice checks existing contract notes first.
        if (ddlaction.SelectedItem.Value.Trim() == "0")
        {
            process();
        }
        else
        {
            contractcheck();
        }


    }
    /// <summary>
    /// Sends the same filter set as delcontract to SPOTTRADEPROCESSING_DATEWISE. "ALL" replaces the
    /// client or instrument list when that list's ALL option is chosen.
    /// </summary>
    private void process()
    {
        using (SqlConnection conn = new SqlConnection(System.Configuration.ConfigurationManager.AppSettings["DBConnectionDefault"]))
        {
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = conn;
            cmd.CommandText = "[SPOTTRADEPROCESSING_DATEWISE]";
            cmd.CommandType = CommandType.StoredProcedure;

            cmd.Parameters.AddWithValue("@trades_segment", Convert.ToInt32(Session["usersegid"].ToString()));
            cmd.Parameters.AddWithValue("@trades_settlementno", Session["LastSettNo"].ToString());

            cmd.Parameters.AddWithValue("@fromdate", dtfrom.Value);
            cmd.Parameters.AddWithValue("@todate", dtto.Value);

            cmd.Parameters.AddWithValue("@CreateUser", HttpContext.Current.Session["userid"]);
            cmd.Parameters.AddWithValue("@companyid", Session["LastCompany"].ToString());

            if (rdbClientALL.Checked)
            {
                cmd.Parameters.AddWithValue("@ClientsID", "ALL");
            }
            else
            {
                cmd.Parameters.AddWithValue("@ClientsID", HiddenField_Client.Value.Trim());
            }
            if (rdbInstrumentALL.Checked)
            {
                cmd.Parameters.AddWithValue("@Instrument", "ALL");
            }
            else
            {
                cmd.Parameters.AddWithValue("@Instrument", HiddenField_Scrip.Value.Trim());
            }

            cmd.Parameters.AddWithValue("@EXCHANGESEGMENT", HttpContext.Current.Session["ExchangeSegmentID"].ToString());
            SqlDataAdapter adap = new SqlDataAdapter();
            adap.SelectCommand = cmd;
            // Zero lets the command run with no time limit. Fill opens and closes the connection
            // itself.
            cmd.CommandTimeout = 0;
            // Clears tables from any earlier run so the indexes below refer to this call's result
            // sets.
            ds.Reset();
            adap.Fill(ds);
            adap.Dispose();


            // Kept so that export, on a later postback, gets this result on the new page instance.
            this.ViewState["dataset"] = ds;

            // Needs at least two result sets and a row in the first. ALERTSTATUS receives the
            // STATUS value and the row count of the second table, which is the table export writes
            // out.
            ScriptManager.RegisterStartupScript(this, this.GetType(), "STATUS", "ALERTSTATUS(" + ds.Tables[0].Rows[0]["STATUS"].ToString().Trim() + "," + ds.Tables[1].Rows.Count + ");", true);

        }
    }

    /// <summary>
    /// Turns a comma-separated list into quoted SQL literals. Each item is trimmed, stripped of
    /// outer single quotes, has inner quotes doubled and is rewrapped, so "'C1', A'B" becomes
    /// "'C1','A''B'". Null or blank input is returned unchanged.
    /// </summary>
    private string QuoteList(string list)
    {
        if (list == null || list.Trim() == "")
            return list;
        string[] items = list.Split(',');
        for (int i = 0; i < items.Length; i++)
        {
            items[i] = "'" + items[i].Trim().Trim('\'').Replace("'", "''") + "'";
        }
        return string.Join(",", items);
    }

    /// <summary>
    /// Counts distinct contract note numbers already on trades in the same settlement, date range,
    /// segment and company, narrowed by the chosen clients and instruments. The three conditions
    /// cover every pairing of the ALL and selected options. Selected instruments with all clients
    /// takes the third condition, with no customer filter.
    /// </summary>
    private void contractcheck()
    {
        DataTable contracts = new DataTable();
        int count;

        if (rdbClientALL.Checked == true && rdbInstrumentALL.Checked == true)
        {
            contracts = oDBEngine.GetDataTable("Trans_COMCustomerTrades", "DISTINCT COMCustomerTrades_CONTRACTNOTENUMBER", "COMCustomerTrades_SettlementType='" + Session["LastSettNo"].ToString().Substring(7, 1) + "' AND COMCustomerTrades_SettlementNumber='" + Session["LastSettNo"].ToString().Substring(0, 7) + "' and COMCustomerTrades_TradeDate between '" + dtfrom.Value + "' and '" + dtto.Value + "' and COMCustomerTrades_ExchangeSegment='" + Convert.ToInt32(Session["usersegid"].ToString()) + "' and COMCustomerTrades_Companyid='" + Session["LastCompany"].ToString() + "'", "COMCustomerTrades_CONTRACTNOTENUMBER");

        }
        if (rdbClientSelected.Checked == true && rdbInstrumentALL.Checked == true)
        {
            contracts = oDBEngine.GetDataTable("Trans_COMCustomerTrades", "DISTINCT COMCustomerTrades_CONTRACTNOTENUMBER", "COMCustomerTrades_CustomerID IN (" + QuoteList(HiddenField_Client.Value) + ") AND COMCustomerTrades_SettlementType='" + Session["LastSettNo"].ToString().Substring(7, 1) + "' AND COMCustomerTrades_SettlementNumber='" + Session["LastSettNo"].ToString().Substring(0, 7) + "' and COMCustomerTrades_TradeDate between '" + dtfrom.Value + "' and '" + dtto.Value + "' and COMCustomerTrades_ExchangeSegment='" + Convert.ToInt32(Session["usersegid"].ToString()) + "' and COMCustomerTrades_Companyid='" + Session["LastCompany"].ToString() + "'", "COMCustomerTrades_CONTRACTNOTENUMBER");

        }
        if (rdbInstrumentSelected.Checked == true)
        {
            contracts = oDBEngine.GetDataTable("Trans_COMCustomerTrades", "DISTINCT COMCustomerTrades_CONTRACTNOTENUMBER", (rdbClientSelected.Checked == true ? "COMCustomerTrades_CustomerID IN (" + QuoteList(HiddenField_Client.Value) + ") AND " : "") + "COMCustomerTrades_ProductSeriesID IN(" + QuoteList(HiddenField_Scrip.Value) + ") AND  COMCustomerTrades_SettlementType='" + Session["LastSettNo"].ToString().Substring(7, 1) + "' AND COMCustomerTrades_SettlementNumber='" + Session["LastSettNo"].ToString().Substring(0, 7) + "' and COMCustomerTrades_TradeDate between '" + dtfrom.Value + "' and '" + dtto.Value + "' and COMCustomerTrades_ExchangeSegment='" + Convert.ToInt32(Session["usersegid"].ToString()) + "' and COMCustomerTrades_Companyid='" + Session["LastCompany"].ToString() + "'", "COMCustomerTrades_CONTRACTNOTENUMBER");

        }
        count = contracts.Rows.Count;

        // More than one note asks the user to confirm on the client. No note, or a single blank
        // number, lets delcontract delete and reprocess at once, while one real number shows
        // status 16 and stops. The count test comes first, so Rows[0] is read only when a row
        // exists.
        if (count > 1)
        {
            ScriptManager.RegisterStartupScript(this, this.GetType(), "confirmmessage", "confirmmessage();", true);
        }
        else if (count == 0 || contracts.Rows[0]["COMCustomerTrades_CONTRACTNOTENUMBER"].ToString().Trim() == "")
        {
            delcontract();
        }
        else
        {
            ScriptManager.RegisterStartupScript(this, this.GetType(), "STATUS", "ALERTSTATUS('16','0');", true);
        }
    }

    protected void btnhtmlcreate_Click(object sender, EventArgs e)
    {
        export();
    }
    /// <summary>
    /// Reads the dataset that process saved in ViewState and exports its second table, so process
    /// must have run earlier on this page.
    /// </summary>
    private void export()
    {
        ds = (DataSet)this.ViewState["dataset"];

        oconverter.ExportToExcel(ds.Tables[1], "Brkg Not Set For Following Clients");
    }
    protected void btnregenerate_Click(object sender, EventArgs e)
    {

        // Deletes and then reprocesses, using the current filter values.
        delcontract();


    }
    /// <summary>
    /// Runs SPOTTRADE_DELETE with exactly the parameters process sends, then calls process once the
    /// connection is disposed. The delete status uses its own script key, so both its ALERTSTATUS
    /// call and the one from process are emitted.
    /// </summary>
    private void delcontract()
    {
        using (SqlConnection conn = new SqlConnection(System.Configuration.ConfigurationManager.AppSettings["DBConnectionDefault"]))
        {
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = conn;
            cmd.CommandText = "[SPOTTRADE_DELETE]";
            cmd.CommandType = CommandType.StoredProcedure;

            cmd.Parameters.AddWithValue("@trades_segment", Convert.ToInt32(Session["usersegid"].ToString()));
            cmd.Parameters.AddWithValue("@trades_settlementno", Session["LastSettNo"].ToString());

            cmd.Parameters.AddWithValue("@fromdate", dtfrom.Value);
            cmd.Parameters.AddWithValue("@todate", dtto.Value);

            cmd.Parameters.AddWithValue("@CreateUser", HttpContext.Current.Session["userid"]);
            cmd.Parameters.AddWithValue("@companyid", Session["LastCompany"].ToString());

            if (rdbClientALL.Checked)
            {
                cmd.Parameters.AddWithValue("@ClientsID", "ALL");
            }
            else
            {
                cmd.Parameters.AddWithValue("@ClientsID", HiddenField_Client.Value.Trim());
            }
            if (rdbInstrumentALL.Checked)
            {
                cmd.Parameters.AddWithValue("@Instrument", "ALL");
            }
            else
            {
                cmd.Parameters.AddWithValue("@Instrument", HiddenField_Scrip.Value.Trim());
            }

            cmd.Parameters.AddWithValue("@EXCHANGESEGMENT", HttpContext.Current.Session["ExchangeSegmentID"].ToString());
            SqlDataAdapter adap = new SqlDataAdapter();
            adap.SelectCommand = cmd;
            cmd.CommandTimeout = 0;
            ds.Reset();
            adap.Fill(ds);
            adap.Dispose();
            ScriptManager.RegisterStartupScript(this, this.GetType(), "DELSTATUS", "ALERTSTATUS('17','0');", true);
        }

        process();
    }
}
