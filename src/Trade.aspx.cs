/*
 * Shows the trades returned by TRADE_PROCESS_TEST__Print in a grid of five rows per page, with its
 * own First, Prev, Next and Last navigation. bind reads the segment, settlement, company and
 * selection keys from the session and the trade date from the query string. It refills a DataSet
 * kept in the session, clamps the requested page, and stores the page state in the CurrentPage and
 * TotalPages fields. NavigationLink_Click works out the requested page from those fields on each
 * postback, and three buttons copy the loaded table into the session.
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
using System.Data.OleDb;
using System.Data.SqlClient;

public partial class management_trade : System.Web.UI.Page
{
    #region "variables declaration"
    Converter oconverter = new Converter();
    DBEngine oDBEngine = new DBEngine(System.Configuration.ConfigurationSettings.AppSettings["DBConnectionDefault"]);

    // The trades of this user's last load, kept in the session for the later postbacks.
    DataSet ds
    {
        get
        {
            // Created on first use so that bind always has a DataSet to fill; Reset in bind drops
            // the old tables before each fill.
            if (Session["management_trade_ds"] == null) Session["management_trade_ds"] = new DataSet();
            return (DataSet)Session["management_trade_ds"];
        }
    }
    /// <summary>
    /// These fields start at zero on every request, so a first load shows page 0 and navigation
    /// must set pageindex before calling bind.
    /// </summary>
    int pageindex;
    int pagecount;
    int pageSize;
    int rowcount;
    #endregion
    #region "Form Page Load Event"
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            bind();

        }

    }
    #endregion
    protected void NavigationLink_Click(object sender, CommandEventArgs e)
    {
        switch (e.CommandName)
        {
            case "First":
                pageindex = 0; break;
            case "Next":
                // The index comes from the CurrentPage field written by the previous bind; bind
                // clamps it if it passes the last page.
                pageindex = int.Parse(CurrentPage.Value) + 1; break;
            case "Prev":
                if (int.Parse(CurrentPage.Value) == 0)
                {
                    pageindex = 0; break;
                }
                else
                {
                    pageindex = int.Parse(CurrentPage.Value) - 1; break;
                }
            case "Last":
                // TotalPages is one past the last index, so this case relies on bind pulling it
                // back to pagecount - 1.
                pageindex = int.Parse(TotalPages.Value); break;
            default:
                // Numbered page links pass their index as the command name, parsed here as an
                // integer.
                pageindex = int.Parse(e.CommandName); break;
        }
        bind();
    }
    #region "Bind Value In Gridview"
    private void bind()
    {
        string strConn = System.Configuration.ConfigurationSettings.AppSettings["DBConnectionDefault"];
        using (SqlConnection Conn = new SqlConnection(strConn))
        using (SqlCommand cmd = new SqlCommand("[TRADE_PROCESS_TEST__Print]", Conn))
        {
            cmd.CommandType = CommandType.StoredProcedure;

            try
            {

                cmd.Parameters.AddWithValue("@trades_segment", Convert.ToInt32(Session["usersegid"].ToString()));
                // Only the first seven characters of LastSettNo are sent as the settlement number.
                cmd.Parameters.AddWithValue("@trades_settlementno", Session["LastSettNo"].ToString().Substring(0, 7));
                cmd.Parameters.AddWithValue("@tradedate", Convert.ToDateTime(Request.QueryString["fromdate"]));
                cmd.Parameters.AddWithValue("@CreateUser", HttpContext.Current.Session["userid"]);
                cmd.Parameters.AddWithValue("@Companyid", Session["LastCompany"].ToString());

                cmd.Parameters.AddWithValue("@ClientsID", HttpContext.Current.Session["KeyVal"]);
                cmd.Parameters.AddWithValue("@Instrument", HttpContext.Current.Session["KeyVal_InternalID"]);


                using (SqlDataAdapter adap = new SqlDataAdapter(cmd))
                {
                    ds.Reset();
                    adap.Fill(ds);
                }

                pageSize = 5;
                // Rounds up and never goes below one page, e.g. 12 rows give (12 + 4) / 5 = 3
                // pages, and no rows give 1.
                pagecount = Math.Max(1, (ds.Tables[0].Rows.Count + pageSize - 1) / pageSize);
                TotalPages.Value = pagecount.ToString();

                if (pageindex <= 0)
                {
                    pageindex = 0;
                    System.Web.UI.ScriptManager.RegisterStartupScript(this, this.GetType(), "hide1", "Disable('P');", true);
                }

                if (pageindex >= int.Parse(TotalPages.Value))
                {
                    pageindex = int.Parse(TotalPages.Value) - 1;
                    System.Web.UI.ScriptManager.RegisterStartupScript(this, this.GetType(), "hide2", "Disable('N');", true);
                }

                // Also disables Next when the index already sits on the last page, e.g. index 2 of
                // 3 pages.
                if (pageindex >= int.Parse(TotalPages.Value) - 1)
                {
                    pageindex = int.Parse(TotalPages.Value) - 1;
                    System.Web.UI.ScriptManager.RegisterStartupScript(this, this.GetType(), "hide2", "Disable('N');", true);
                }
                grdTradeProcess.PageIndex = pageindex;
                CurrentPage.Value = pageindex.ToString();
                grdTradeProcess.DataSource = ds;
                grdTradeProcess.DataBind();




            }
            catch (Exception ex)
            {
                // Any failure, including a missing session value, is written into the response and
                // the grid is left unbound.
                Response.Write(ex.Message);
            }
        }


    }
    #endregion

    protected void btncancel_Click(object sender, EventArgs e)
    {
        // Puts the session-held table into KeyVal1; the other two buttons do exactly the same.
        Session["KeyVal1"] = ds.Tables[0];

    }
    protected void btnremaining_Click(object sender, EventArgs e)
    {
        Session["KeyVal1"] = ds.Tables[0];

    }
    protected void btndefault_Click(object sender, EventArgs e)
    {
        Session["KeyVal1"] = ds.Tables[0];

    }

    protected void grdTradeProcess_RowCreated(object sender, GridViewRowEventArgs e)
    {
        string RowID = string.Empty;



        if (e.Row.RowType == DataControlRowType.DataRow)
        {
            RowID = "row" + e.Row.RowIndex;
            e.Row.Attributes.Add("id", "row" + e.Row.RowIndex);

            // Each data row gets the id rowN and passes it, together with the total row count, to
            // ChangeRowColorgrid on click.
            e.Row.Attributes.Add("onclick", "ChangeRowColorgrid('" + RowID + "','" + ds.Tables[0].Rows.Count + "')");
        }
    }
}
