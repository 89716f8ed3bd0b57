/*
 * Shows the settlement fee setup rows for one segment in a DevExpress grid and can export the grid
 * to PDF, XLS, RTF or CSV. On the first request, PreInit checks access to the page by its URL.
 * Page_Load then runs on every request: it finds the company exchange ID that matches the user's
 * last segment name and uses it as the data source's SegmentID parameter. It rebinds the grid on
 * each of these requests. Grid callbacks clear the sort order and rebind, and the command buttons
 * are disabled on any row that has an end date.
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
using DevExpress.Web.ASPxGridView;
using DevExpress.Web.ASPxEditors;

public partial class management_SettlementFee : System.Web.UI.Page
{

    DBEngine oDBEngine = new DBEngine(string.Empty);

    protected void Page_PreInit(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            string URL = System.Web.HttpContext.Current.Request.Url.ToString();
            // Passes the full request URL, query string included, to the access check.
            oDBEngine.Call_CheckPageaccessebility(URL);
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        if (System.Web.HttpContext.Current.Session["userid"] == null)
        {
            // Only queues a script that calls SignOff in the browser after the page renders. The
            // rest of Page_Load still runs.
            Page.ClientScript.RegisterStartupScript(this.GetType(), "SighOff", "<script>SignOff();</script>");
        }

        // Matches the trimmed segment name to the user's segment name. That name is the exchange
        // short name, a hyphen and the segment ID, or the membership type when there is no
        // exchange row. The call asks for at most one row.
        string[,] strSegments = oDBEngine.GetFieldValue(@"(select A.EXCH_INTERNALID AS exch_internalId ,isnull((TME.EXH_ShortName + '-' + A.EXCH_SEGMENTID),exch_membershipType) AS segment_name from (SELECT TMCE.* FROM TBL_MASTER_COMPANYEXCHANGE AS TMCE WHERE  TMCE.EXCH_COMPID='" + Session["LastCompany"].ToString().Replace("'", "''") + "' ) AS A LEFT OUTER JOIN   TBL_MASTER_EXCHANGE AS TME ON TME.EXH_CNTID=A.EXCH_EXCHID) as K", "exch_internalId", " ltrim(rtrim(segment_name)) in(select ltrim(rtrim(seg_name)) from tbl_master_segment where seg_id='" + System.Web.HttpContext.Current.Session["userlastsegment"].ToString().Replace("'", "''") + "')", 1);
        string strSegment = "0";
        // Unless the first cell holds "n", that ID becomes the filter. Otherwise "0" stays, which
        // matches only fee rows whose segment ID is 0.
        if (strSegments[0, 0] != "n")
        {
            strSegment = strSegments[0, 0];
        }
        // Date style 106 gives day, short month name and year. The rate is cast to four decimals.
        // A row with no matching product shows 'All', and ddd joins the exchange short name and
        // segment ID with an underscore.
        ServiceTaxDataSource.SelectCommand = @"SELECT b.*,c.ddd FROM (SELECT a.*,MC.cmp_Name  FROM (SELECT ST.SettlementFee_CompanyID,ST.SettlementFee_ID,Convert(varchar(12),SettlementFee_DateTo,106) as SettlementFee_DateTo,cast(SettlementFee_Rate as decimal(10,4))as SettlementFee_Rate,Convert(varchar(12),SettlementFee_DateFrom,106) as SettlementFee_DateFrom,isnull((select Products_Name from Master_Products as prd where prd.Products_ID=ST.SettlementFee_ProductID),'All')as Product,isnull((select Exchange_Name from Master_Exchange as exc where exc.Exchange_ID=ST.SettlementFee_ExchangeID),'')as Exchange,isnull((select Currency_Name from Master_Currency as cur where cur.Currency_ID=ST.SettlementFee_ChargeCurrency),'')as currency,  case when st.SettlementFee_STApplicable='Y' then 'Yes' else 'No' end as STApplicable, st.SettlementFee_SegmentID as SettlementFee_SegmentID,(select ChargeGroup_Name from Master_ChargeGroup as mcg where mcg.ChargeGroup_Code=ST.SettlementFee_GroupCode and mcg.ChargeGroup_Type='2')as r FROM Config_SettlementFee AS ST) AS a LEFT OUTER JOIN tbl_master_company as MC ON a.SettlementFee_CompanyID=MC.cmp_internalid)as b LEFT OUTER JOIN(SELECT TMCE.exch_internalID,convert(varchar,TME.exh_shortName)+'_' +convert(varchar,TMCE.exch_segmentId) as 'ddd' FROM tbl_master_companyExchange AS TMCE LEFT OUTER JOIN  tbl_master_exchange AS TME ON TME.exh_cntId=TMCE.exch_exchId) AS C ON b.SettlementFee_SegmentID=c.exch_internalID where  SettlementFee_SegmentID=@SegmentID";
        // Clearing first keeps a single SegmentID parameter, even on requests where the collection
        // already holds one.
        ServiceTaxDataSource.SelectParameters.Clear();
        ServiceTaxDataSource.SelectParameters.Add("SegmentID", strSegment);

        ServiceTaxGrid.DataBind();
        Page.ClientScript.RegisterStartupScript(this.GetType(), "heightL", "<script>height();</script>");
    }
    protected void cmbExport_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Values 1 to 4 pick PDF, XLS, RTF or CSV. Any other number does nothing, and a value that
        // is not a number makes int.Parse throw.
        int exportType = int.Parse(cmbExport.SelectedItem.Value.ToString());
        switch (exportType)
        {
            case 1:
                exporter.WritePdfToResponse();
                break;
            case 2:
                exporter.WriteXlsToResponse();
                break;
            case 3:
                exporter.WriteRtfToResponse();
                break;
            case 4:
                exporter.WriteCsvToResponse();
                break;
            default:
                break;
        }
    }

    protected void ServiceTaxGrid_CustomCallback(object sender, ASPxGridViewCustomCallbackEventArgs e)
    {
        // Drops any user sort before rebinding, so the grid shows rows in the query's order.
        ServiceTaxGrid.ClearSort();
        ServiceTaxGrid.DataBind();
    }
    protected void ServiceTaxGrid_CustomJSProperties(object sender, ASPxGridViewClientJSPropertiesEventArgs e)
    {
        // Sets the client-side property cpEND to "2" on every round trip, for the page's scripts
        // to read.
        e.Properties["cpEND"] = "2";
    }

    protected void ServiceTaxGrid_CommandButtonInitialize(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewCommandButtonEventArgs e)
    {
        // A null end date comes back as DBNull, whose ToString is empty. Only rows that have an
        // end date get their command buttons disabled.
        string dateTo = ServiceTaxGrid.GetRowValues(e.VisibleIndex, "SettlementFee_DateTo").ToString();
        if (dateTo != "")
        {
            e.Enabled = false;
        }
    }
}
