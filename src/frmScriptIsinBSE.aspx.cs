/*
 * Uploads a daily margin CSV or text file and hands it to a stored procedure chosen by the
 * session's exchange segment. The posted file is saved under the SaveCSV web path and copied to
 * the SaveCSVsql folder. The procedure receives only that copy's path, so it reads the file
 * itself. Segment "7" passes module, path and user, while segment "9" also passes a date parsed
 * from the file name. The finally block deletes both copies whatever the outcome, so the file
 * exists only while the procedure call runs.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;

public partial class management_frmScriptIsinBSE : System.Web.UI.Page
{
    /// <summary>
    /// Parallel parameter arrays for SQLProcedures.SelectProcedureArr: the entries at one index
    /// give a parameter's name, type code and value. BtnSave_Click and ClearArray share them.
    /// </summary>
    public string[] InputName = new string[20];
    public string[] InputType = new string[20];
    public string[] InputValue = new string[20];
    public string[] InputName1 = new string[20];
    public string[] InputType1 = new string[20];
    public string[] InputValue1 = new string[20];
    public string[] InputName2 = new string[46];
    public string[] InputType2 = new string[46];
    public string[] InputValue2 = new string[46];
    string[] arrobj = new String[2];
    string[] farr = new String[2];
    string[] srrd = new String[4];
    string[] yy1 = new String[4];
    DataTable dt1 = new System.Data.DataTable();
    DataTable dt = new System.Data.DataTable();

    DBEngine oDBEngine = new DBEngine(String.Empty);
    /// <summary>
    /// Working fields for segment "9": the date text cut from the file name, and its day, month and
    /// year parts.
    /// </summary>
    string strDate = "";
    string strDay = "";
    string strMonth = "";
    string strYear = "";

    /// <summary>
    /// UploadPath holds the saved upload's server path; the finally block of BtnSave_Click reads it
    /// to remove the file.
    /// </summary>
    private FileInfo FFIXCSV = null;
    private string UploadPath;
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            // Runs the client-side height() function once, when the page is first rendered.
            ScriptManager.RegisterStartupScript(this, this.GetType(), "JSct", "height();", true);

            // The hint in Label2 depends on the segment, and any other segment leaves Label2
            // unchanged. This throws if the session holds no ExchangeSegmentID.
            if (HttpContext.Current.Session["ExchangeSegmentID"].ToString() == "7")
            {
                Label2.Text = "eRMS-Margin Detail Report YYYYMMDD.csv OR DailyMargin_YYYYMMDDhhmmss.csv from https://www.mcxccl.com/risk-management/daily-margin";
            }
            else if (HttpContext.Current.Session["ExchangeSegmentID"].ToString() == "9")
            {
                Label2.Text = "DLYMGN_DDMMYYYY_01.csv";
            }

        }
    }


    

    protected void BtnSave_Click(object sender, EventArgs e)
    {
        // Starts empty so the finally block's File.Exists check is false when no copy was made.
        string SqlDestination = "";
        try
        {
            if (OFDSelectFile.HasFile == true)
            {
                string fullPath = System.IO.Path.GetFullPath(OFDSelectFile.PostedFile.FileName);
                string fileName = System.IO.Path.GetFileName(OFDSelectFile.PostedFile.FileName);

                // The server path is built from the posted file's name alone, so the extension
                // checked next is the one the client sent.
                UploadPath = Server.MapPath(ConfigurationManager.AppSettings["SaveCSV"].ToString() + fileName);
                // Validation happens before anything is written, and returning here still runs the
                // finally block.
                if (IsValidFile(new FileInfo(UploadPath)) == false)
                {
                    return;
                }
                OFDSelectFile.PostedFile.SaveAs(UploadPath);

                SqlDestination = System.IO.Path.Combine(ConfigurationManager.AppSettings["SaveCSVsql"], fileName);


                FFIXCSV = new FileInfo(UploadPath);


                // Overwrites any file of the same name in the SQL folder.
                System.IO.File.Copy(UploadPath, SqlDestination, true);

                // If the segment is neither "7" nor "9", or no user is in session, the file is
                // saved and copied but no procedure runs and no status is shown; finally then
                // removes both copies.
                if (HttpContext.Current.Session["ExchangeSegmentID"].ToString() == "7")
                {
                    if (Session["userid"] != null)
                    {
                        ClearArray();
                        InputName[0] = "Module";
                        InputName[1] = "FilePath";
                        InputName[2] = "ModifyUser";
                        InputType[0] = "V";
                        InputType[1] = "V";
                        InputType[2] = "I";
                        InputValue[0] = "InsertDailyComMargin";
                        InputValue[1] = SqlDestination.Trim();
                        InputValue[2] = Session["userid"].ToString();
                        SQLProcedures.SelectProcedureArr("[MCXCOM_DailyComMargin]", InputName, InputType, InputValue);
                        importstatus.Text = "File " + fileName + "Successfully Uploaded";
                    }
                }
                else if (HttpContext.Current.Session["ExchangeSegmentID"].ToString() == "9")
                {
                    if (Session["userid"] != null)
                    {
                        // Expects the name pattern DLYMGN_DDMMYYYY_01.csv. The eight characters
                        // from index 7 are DDMMYYYY, and the lines below rearrange them into
                        // YYYY-MM-DD. A shorter name throws, and the catch block reports it.
                        strDate = fileName.Substring(7, 8);
                        strDay = strDate.Substring(0, 2);
                        strMonth = strDate.Substring(2, 2);
                        strYear = strDate.Substring(4, 4);
                        strDate = strYear + "-" + strMonth + "-" + strDay;
                        ClearArray();
                        InputName[0] = "Module";
                        InputName[1] = "Date";
                        InputName[2] = "FilePath";
                        InputName[3] = "ModifyUser";
                        InputType[0] = "V";
                        InputType[1] = "V";
                        InputType[2] = "V";
                        InputType[3] = "I";
                        InputValue[0] = "InsertDailyComMargin";
                        InputValue[1] = strDate;
                        InputValue[2] = SqlDestination.Trim();
                        InputValue[3] = Session["userid"].ToString();
                        SQLProcedures.SelectProcedureArr("[NCDEX_DailyComMargin]", InputName, InputType, InputValue);
                        importstatus.Text = "File " + fileName + "Successfully Uploaded";
                    }
                }


            }
        }
        catch (Exception ex)
        {
            // Any failure ends here, whether from the copy, the date slicing or the procedure,
            // with the exception text followed by a generic retry message.
            importstatus.Text = ex.Message + "<br>";

            importstatus.Text += "Error importing. Please try again";

        }
        finally
        {
            // Runs on success, on failure and on early return alike.
            if (System.IO.File.Exists(UploadPath))
            {
                System.IO.File.Delete(UploadPath);
            }

            if (System.IO.File.Exists(SqlDestination))
            {
                System.IO.File.Delete(SqlDestination);
            }
        }
    }
        /// <summary>
        /// Checks that the target path is non-empty and ends in .csv or .txt, compared
        /// case-insensitively. On failure it writes the reason to importstatus and returns false.
        /// </summary>
        private bool IsValidFile(FileInfo FICSV)
    {
        if (FICSV.FullName.Length <= 0)
        {
            importstatus.Text = "No File Selected!";
            return false;
        }
        else if (FICSV.Extension.ToLower() != ".csv" && FICSV.Extension.ToLower() != ".txt")
        {
            importstatus.Text = "InValid File Selection!";
            return false;
        }
        return true;
    }
    /// <summary>
    /// Resets the shared parameter arrays before BtnSave_Click fills them for a new procedure call.
    /// </summary>
    public void ClearArray()
    {
        System.Array.Clear(InputName, 0, InputName.Length - 1);
        System.Array.Clear(InputType, 0, InputType.Length - 1);
        System.Array.Clear(InputValue, 0, InputValue.Length - 1);
    }
}
