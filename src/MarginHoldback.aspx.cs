/*
 * On the first request, lists the current company's exchange internal IDs as a comma-separated
 * string and runs a stored procedure with that list, the client and branch from the query string,
 * the database's current date and a fixed set of option flags. The first result table is bound to
 * the grid, or the browser is shown an alert when it has no rows. Postbacks skip the lookup, so
 * the grid keeps what it showed before.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Configuration;


public partial class management_MarginHoldback : System.Web.UI.Page
{
    /// <summary>
    /// Reads its connection string from the same DBConnectionDefault setting that ShowGrid uses for
    /// its own SqlConnection.
    /// </summary>
    DBEngine oDBEngine = new DBEngine(ConfigurationManager.AppSettings["DBConnectionDefault"]);

    Converter oconverter = new Converter();

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            ShowGrid();
        }

    }
    public void ShowGrid()
    {
        DataSet ds = new DataSet();
        string segment = null;

        DataTable dtex = oDBEngine.GetDataTable("tbl_master_companyExchange", "exch_internalId", "exch_compId='" + Session["LastCompany"].ToString().Replace("'", "''") + "'");

        if (dtex.Rows.Count > 0)
        {
            // Joins the IDs in row order, so rows 1, 4 and 7 give "1,4,7". With no rows, segment
            // stays null.
            for (int i = 0; i < dtex.Rows.Count; i++)
            {
                if (segment == null)
                {
                    segment = dtex.Rows[i][0].ToString();
                }
                else
                {
                    segment = segment + "," + dtex.Rows[i][0].ToString();
                }
            }
        }

        // A request without a Client value throws NullReferenceException here, and the same holds
        // for Branch below.
        string clients = Request.QueryString["Client"].ToString();
        // Doubles any embedded quote and wraps the value in quotes, so ABC becomes 'ABC' and
        // O'Neil becomes 'O''Neil'.
        clients = "'" + clients.Replace("'", "''") + "'";
        string branch = Request.QueryString["Branch"].ToString();
        string strConn = ConfigurationSettings.AppSettings["DBConnectionDefault"];
        SqlConnection con = new SqlConnection(strConn);
        SqlCommand cmd = new SqlCommand("Sp_MarginStocksInward/OutwardRegister", con);
        cmd.CommandType = CommandType.StoredProcedure;
        cmd.Parameters.AddWithValue("@fromdate", oDBEngine.GetDate().ToShortDateString());
        cmd.Parameters.AddWithValue("@todate", "0");
        cmd.Parameters.AddWithValue("@clients", clients);
        cmd.Parameters.AddWithValue("@segment", segment);
        cmd.Parameters.AddWithValue("@CompanyID", Session["LastCompany"].ToString());
        cmd.Parameters.AddWithValue("@Finyear", Session["LastFinYear"].ToString());
        cmd.Parameters.AddWithValue("@productid", "NA");
        cmd.Parameters.AddWithValue("@accountid", "NA");
        cmd.Parameters.AddWithValue("@checkacc", "check");
        cmd.Parameters.AddWithValue("@checksale", "Uncheck");
        cmd.Parameters.AddWithValue("@checkpur", "Uncheck");
        cmd.Parameters.AddWithValue("@checkdp", "Uncheck");
        cmd.Parameters.AddWithValue("@reporttype", "0");
        cmd.Parameters.AddWithValue("@branch", branch);
        cmd.Parameters.AddWithValue("@chkledgerbaln", "Uncheck");
        cmd.Parameters.AddWithValue("@chkcashmargin", "Uncheck");
        cmd.Parameters.AddWithValue("@pursalevaluemethod", "Uncheck");
        cmd.Parameters.AddWithValue("@negativeqty", "UNCHK");

        // A timeout of 0 lets the procedure run with no time limit.
        cmd.CommandTimeout = 0;
        SqlDataAdapter da = new SqlDataAdapter();
        da.SelectCommand = cmd;
        // Fill opens the closed connection itself and closes it again once it has read the
        // results.
        da.Fill(ds);

        if (ds.Tables[0].Rows.Count > 0)
        {
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                // Writes each Qty back as a decimal. A DBNull Qty would make Convert.ToDecimal
                // throw InvalidCastException.
                ds.Tables[0].Rows[i]["Qty"] = Convert.ToDecimal(ds.Tables[0].Rows[i]["Qty"]);
            }
            grdMarginHoldBack.DataSource = ds.Tables[0];
            grdMarginHoldBack.DataBind();
        }
        else
        {
            Page.ClientScript.RegisterStartupScript(this.GetType(), "JS", "<script language='JavaScript'>alert('No Record Found !!')</script>");
        }
    }
}
