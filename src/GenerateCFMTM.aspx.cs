/*
 * Starts cash-flow MTM processing for a date range. On the first load the two date pickers are
 * filled with the start and end of the session's last settlement, read from Master_Settlements.
 * The button passes those dates with company, segment, financial year and user from the session to
 * the Processing_CFMTMDateRange procedure and then calls a client-side alert.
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
using DevExpress.Web.ASPxEditors;

public class management_GenerateCFMTM : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    protected HtmlHead Head1;
    protected ScriptManager ScriptManager1;
    protected ASPxDateEdit dtFrom;
    protected ASPxDateEdit dtTo;
    protected Button btnGenerateposition;
    protected UpdatePanel UpdatePanel1;
    protected UpdateProgress UpdateProgress1;
    protected HtmlForm form1;

    DBEngine oDBEngine = new DBEngine(ConfigurationManager.AppSettings["DBConnectionDefault"]);
    Converter oconverter = new Converter();
    DataSet dsGenerate = new DataSet();
    protected System.Web.Profile.DefaultProfile Profile
    {
        get { return ((System.Web.Profile.DefaultProfile)(this.Context.Profile)); }
    }
    protected ASP.global_asax ApplicationInstance
    {
        get { return ((ASP.global_asax)(this.Context.ApplicationInstance)); }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        // A missing user id only queues the client SignOff script; the rest of the load still
        // runs.
        if (System.Web.HttpContext.Current.Session["userid"] == null)
        {
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "SighOff", "<script>SignOff();</script>");

        }

        if (!IsPostBack)
        {
            // Dates are set only on first load, so dates the user edits survive postbacks.
            Date();

        }
        this.Page.ClientScript.RegisterStartupScript(this.GetType(), "pageload", "<script>Page_Load();</script>");
    }

    private void Date()
    {
        string[,] settlementDates;
        // LastSettNo holds the settlement number in its first seven characters and the type suffix
        // in the eighth, e.g. "1234567N" gives "1234567" and "N"; a shorter value makes Substring
        // throw. Quotes are doubled because the values are built into SQL text.
        settlementDates = oDBEngine.GetFieldValue("Master_Settlements", "cast(Settlements_StartDateTime as varchar)+','+cast(Settlements_FundsPayout as varchar)+','+cast(Settlements_EndDateTime as varchar)", " Ltrim(RTRIM(settlements_Number))='" + Session["LastSettNo"].ToString().Substring(0, 7).Replace("'", "''") + "' and ltrim(RTRIM(settlements_TypeSuffix))='" + Session["LastSettNo"].ToString().Substring(7, 1).Replace("'", "''") + "' and settlements_ExchangeSegmentId='" + HttpContext.Current.Session["ExchangeSegmentID"].ToString().Replace("'", "''") + "'", 1);

        // The code treats "n" in the first cell as no settlement found and then leaves both
        // pickers unchanged.
        if (settlementDates[0, 0] != "n")
        {
            string[] dates;
            // The three fields come back joined by commas as start, payout, end; index 1, the
            // payout, is skipped.
            dates = settlementDates[0, 0].Split(',');

            dtFrom.EditFormatString = oconverter.GetDateFormat("Date");
            dtFrom.Value = Convert.ToDateTime(dates[0].Trim());

            dtTo.EditFormatString = oconverter.GetDateFormat("Date");
            dtTo.Value = Convert.ToDateTime(dates[2].Trim());
        }

    }

    protected void btnGenerateposition_Click(object sender, EventArgs e)
    {
       using (SqlConnection con = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
       {
           

           SqlCommand myCommand = new SqlCommand();

           myCommand.Connection = con;

           myCommand.CommandText = "[Processing_CFMTMDateRange]";
           myCommand.CommandType = System.Data.CommandType.StoredProcedure;

           myCommand.Parameters.AddWithValue("@CompanyId",Session["LastCompany"].ToString());
           myCommand.Parameters.AddWithValue("@Segment", Convert.ToInt32(Session["usersegid"].ToString()));
           myCommand.Parameters.AddWithValue("@FromDate",dtFrom.Value);
           myCommand.Parameters.AddWithValue("@ToDate", dtTo.Value);
           myCommand.Parameters.AddWithValue("@FinYear", HttpContext.Current.Session["LastFinYear"]);
           myCommand.Parameters.AddWithValue("@MasterSegment", HttpContext.Current.Session["ExchangeSegmentID"].ToString());
           // SettlementType is "N" for segments 1 and 19, "W" for segment 4, and omitted for any
           // other segment.
           if(HttpContext.Current.Session["ExchangeSegmentID"].ToString().Trim() == "1" || HttpContext.Current.Session["ExchangeSegmentID"].ToString().Trim() == "19")
           {
               myCommand.Parameters.AddWithValue("@SettlementType","N");
           }
           if (HttpContext.Current.Session["ExchangeSegmentID"].ToString().Trim() == "4")
           {
               myCommand.Parameters.AddWithValue("@SettlementType", "W");
           }
           myCommand.Parameters.AddWithValue("@CreateUser", HttpContext.Current.Session["userid"]);
        
           SqlDataAdapter myDA = new SqlDataAdapter();

           myDA.SelectCommand = myCommand;
           // A timeout of 0 lets the procedure run without a time limit.
           myCommand.CommandTimeout = 0;
           // Reset empties the data set before it is filled again.
           dsGenerate.Reset();
           // Fill opens and closes the connection itself, so there is no explicit Open call.
           myDA.Fill(dsGenerate);

           myDA.Dispose(); 

           ScriptManager.RegisterStartupScript(this, this.GetType(), "AlertRecord1", "AlertRecord();", true);
            }
    }
}
