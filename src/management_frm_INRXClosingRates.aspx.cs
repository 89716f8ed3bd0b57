/*
 * Imports INRX closing rates from an uploaded file. The click handler saves the upload into the
 * SaveCSVsql folder and calls Import_INRXClosingRates with the module name, file path and user
 * through GenericStoreProcedure. It keeps the returned DataSet in ViewState, shows the first cell
 * of the first table as an alert and binds the second table to the missing-products grid. When the
 * GS_DEBUGSTATE global setting is 1, the exact procedure call is also written to a timestamped
 * file, and both file locations are removed at the end.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.IO;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;



public partial class management_frm_INRXClosingRates : System.Web.UI.Page
{
    #region property
    string FilePath = "";
    #endregion
    DBEngine oDBEngine = new DBEngine("");
    GenericStoreProcedure oGenericStoreProcedure;
    GenericMethod oGenericMethod;

    protected void Page_PreInit(object sender, EventArgs e)
    {
        // Access to the page URL is checked once, on the first request.
        if (!IsPostBack)
        {
            string URL = HttpContext.Current.Request.Url.ToString();
            oDBEngine.Call_CheckPageaccessebility(URL);
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {

        if (HttpContext.Current.Session["userid"] == null)
        {
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "SighOff", "<script>SignOff();</script>");
        }


        // The PageLoad client script is registered on every request, postbacks included.
        this.Page.ClientScript.RegisterStartupScript(this.GetType(), "PageLoad", "<script>PageLoad();</script>");

    }
    protected void BtnSave_Click(object sender, EventArgs e)
    {
        string systemfilepath = "";
        string SqlDestination = "";
        oGenericMethod = new GenericMethod();
        oGenericStoreProcedure = new GenericStoreProcedure();

        try
        {
            string upfile = System.IO.Path.GetExtension(OFDSelectFile.FileName);

            string fileName = System.IO.Path.GetFileName(OFDSelectFile.PostedFile.FileName);
            systemfilepath = Server.MapPath(ConfigurationManager.AppSettings["SaveCSV"].ToString() + fileName);
            SqlDestination = System.IO.Path.Combine(ConfigurationManager.AppSettings["SaveCSVsql"], fileName);


            // With no uploaded file, nothing is imported, but the cleanup in finally still runs.
            if (OFDSelectFile.HasFile == true)
            {
                string fullPath = System.IO.Path.GetFullPath(OFDSelectFile.PostedFile.FileName);
                // The procedure is given SqlDestination, so the upload is saved straight to that
                // path.
                OFDSelectFile.PostedFile.SaveAs(System.IO.Path.GetFullPath(SqlDestination));
                #region "Testing Required"
                // The import runs only for a logged-in user, since userid is sent as ModifyUser.
                if (Session["userid"] != null)
                {
                    // Each parameter string packs name, database type, size, value and direction,
                    // separated by pipes; for example, the path goes as a Varchar of up to 250
                    // characters.
                    DataSet dsdata;
                    //Generate DataSet
                    string[] SP_Parameters = {
                                             "Module|" + GenericStoreProcedure.ParamDBType.Varchar + "|100|INRXClosingRates|" + GenericStoreProcedure.ParamType.Value,
                                             "FilePath|" + GenericStoreProcedure.ParamDBType.Varchar + "|250|" +  SqlDestination.Trim() + "|" + GenericStoreProcedure.ParamType.Value,
                                             "ModifyUser|" + GenericStoreProcedure.ParamDBType.Varchar + "|50|" +  Session["userid"].ToString() + "|" + GenericStoreProcedure.ParamType.Value,
                                            };

                    dsdata = oGenericStoreProcedure.Procedure_DataSet(SP_Parameters, "Import_INRXClosingRates");
                    ViewState["dataset"] = dsdata;


                    // The setting is looked up with a key of the user's segment, a tilde and
                    // GS_DEBUGSTATE.
                    if (oGenericMethod.CallGeneric_ScalerFunction_Int("GetGlobalSettingsValue", Session["UserSegID"].ToString() + "~" + "GS_DEBUGSTATE") == 1)
                    {
                        // The timestamp goes down to the second, so each debug dump gets its own
                        // file name.
                        string StrDate = oDBEngine.GetDate().ToString("yyyyMMddHHmmss");

                        string filepath = "../ExportFiles/ServerDebugging/Import_Sapien_Trades" + StrDate + ".txt";
                        oGenericMethod.WriteFile(oGenericStoreProcedure.PrepareExecuteSpContent(SP_Parameters, "Import_INRXClosingRates"), filepath, false);
                    }

                    if (dsdata.Tables.Count > 0)
                    {
                        if (dsdata.Tables[0].Rows.Count > 0)
                        {
                            // The message is JavaScript-encoded before it goes into the alert, so
                            // quotes in it cannot end the script string.
                            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "JScript14", "<script language='javascript'>alert('" + HttpUtility.JavaScriptStringEncode(dsdata.Tables[0].Rows[0][0].ToString()) + "');</script>");
                        }
                        // Rows in the second table fill GvMissingProducts, and the client function
                        // HideShowGrid is then called with '1'.
                        if (dsdata.Tables[1].Rows.Count > 0)
                        {
                            GvMissingProducts.DataSource = dsdata.Tables[1];
                            GvMissingProducts.DataBind();
                            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "JScript17", "<script language='javascript'>HideShowGrid('1');</script>");
                        }
                    }
                }
                #endregion
            }
        }
        catch (Exception ex)
        {
            // The error text is encoded the same way before being shown in an alert.
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "JScriptError", "<script language='javascript'>alert('" + HttpUtility.JavaScriptStringEncode(ex.Message) + "');</script>");
        }
        finally
        {
            // Runs after success and after failure alike, deleting whichever of the two paths
            // exists.
            if (System.IO.File.Exists(systemfilepath) == true)
            {
                System.IO.File.Delete(systemfilepath);
            }
            if (System.IO.File.Exists(SqlDestination) == true)
            {
                System.IO.File.Delete(SqlDestination);
            }
        }
    }
}
