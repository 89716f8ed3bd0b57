/*
 * Imports an uploaded CSV or TXT file into the database. The button handler checks the extension,
 * saves the upload on the web server, then copies it to a second folder whose path is handed to
 * the IMPORT_BSECADETAIL stored procedure along with the session user and segment. A status label
 * reports success, a rejected file or the caught exception message. Both file copies are deleted
 * in a finally block, so nothing is left on disk whatever the outcome.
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

using System.IO;
using System.Data.SqlClient;

public class management_BSECADetail : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    protected HtmlHead Head1;
    protected ScriptManager ScriptManager1;
    protected Label importstatus;
    protected HtmlTableRow trYesNo;
    protected Label lblMessage;
    protected Label Label2;
    protected UpdatePanel UpdatePanel1;
    protected FileUpload OFDSelectFile;
    protected Button BtnSave;
    protected Panel Panelmain;
    protected HtmlForm form1;

    /// <summary>
    /// Arrays of parameter names, type codes and values, indexed together, which
    /// SQLProcedures.SelectProcedureArr reads as one parameter per index; only the first three
    /// slots are filled here.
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
    string fileDate = "";
    string[] arrobj = new string[2];
    string[] farr = new string[2];
    string[] srrd = new string[4];
    string[] yy1 = new string[4];

    DataTable dt1 = new DataTable();
    DataTable dt = new DataTable();
    private DBEngine oDBEngine = new DBEngine(string.Empty);
    /// <summary>
    /// Casts the context's profile to the typed profile class on every read.
    /// </summary>
    protected System.Web.Profile.DefaultProfile Profile
    {
        get { return ((System.Web.Profile.DefaultProfile)(this.Context.Profile)); }
    }
    protected ASP.global_asax ApplicationInstance
    {
        get { return ((ASP.global_asax)(this.Context.ApplicationInstance)); }
    }



    /// <summary>
    /// Runs the client function height() once, on the first render only, not after postbacks.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            ScriptManager.RegisterStartupScript(this, this.GetType(), "JSct", "height();", true);
        }
    }

    string stringdate = "";

    protected void BtnSave_Click(object sender, EventArgs e)
    {
        string SqlDestination = "";
        try
        {
            if (OFDSelectFile.HasFile)
            {

                string Extension = Path.GetExtension(OFDSelectFile.FileName);

                // UploadPath is a field rather than a local so the finally block can delete the
                // saved file.
                string fullPath = Path.GetFullPath(OFDSelectFile.PostedFile.FileName);
                string fileName = Path.GetFileName(OFDSelectFile.PostedFile.FileName);

                // The SaveCSV setting is joined to the file name by plain concatenation, so it
                // must end with a path separator.
                UploadPath = Server.MapPath(System.Configuration.ConfigurationManager.AppSettings["SaveCSV"].ToString() + fileName);
                FileInfo FCSV = new FileInfo(UploadPath);

                // This second copy's path is what the stored procedure receives, so the SaveCSVsql
                // folder must be reachable under the same path by the database server.
                SqlDestination = Path.Combine(System.Configuration.ConfigurationManager.AppSettings["SaveCSVsql"], fileName);


                FFIXCSV = new FileInfo(UploadPath);

                // A rejected file is never saved; IsValidFile has already written the reason to
                // the status label.
                if (IsValidFile(FCSV))
                {
                    OFDSelectFile.PostedFile.SaveAs(UploadPath);
                    // Passing true to Copy overwrites any file of the same name left in the
                    // destination folder.
                    System.IO.File.Copy(UploadPath, SqlDestination, true);

                    // Without a logged-in user the import is skipped with no message, yet the
                    // finally block still deletes both saved copies.
                    if (Session["userid"] != null)
                    {
                        ClearArray();

                        // Throws if userlastsegment is missing from the session; the catch then
                        // shows that exception's message.
                        String lastSegment = Session["userlastsegment"].ToString();

                        InputName[0] = "ModifyUser";
                        InputName[1] = "ExcSegmt";
                        InputName[2] = "FilePath";


                        InputType[0] = "I";
                        InputType[1] = "I";
                        InputType[2] = "V";


                        InputValue[0] = Session["userid"].ToString();
                        InputValue[1] = lastSegment;
                        InputValue[2] = SqlDestination.Trim();
                        SQLProcedures.SelectProcedureArr("[IMPORT_BSECADETAIL]", InputName, InputType, InputValue);


                        importstatus.Text = "File :  " + HttpUtility.HtmlEncode(fileName) + "  Successfully Uploaded !";
                    }

                }
            }
        }
        catch (Exception exp)
        {
            // The message is HTML-encoded because the label renders raw markup, which is also why
            // a literal br tag can be appended.
            importstatus.Text = HttpUtility.HtmlEncode(exp.Message) + "<br>";
            importstatus.Text += "Error importing. Please try again";
        }
        finally
        {
            // The upload path is still null when no file was posted, in which case File.Exists
            // returns false and nothing is deleted.
            if (File.Exists(UploadPath))
            {
                File.Delete(UploadPath);
            }

            if (File.Exists(SqlDestination))
            {
                File.Delete(SqlDestination);
            }
        }
    }

    /// <summary>
    /// The extension test ignores case, so "Data.CSV" gives ".csv" and passes, while "data.xls" is
    /// rejected with a message.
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
    /// Resets the parameter arrays before each fill so values from an earlier call are not sent
    /// again.
    /// </summary>
    public void ClearArray()
    {
        Array.Clear(InputName, 0, InputName.Length - 1);
        Array.Clear(InputType, 0, InputType.Length - 1);
        Array.Clear(InputValue, 0, InputValue.Length - 1);
    }


    string[,] strdate;
    private string trade_date;
    private string TableName;
    private string t1;
    private string path;
    private string UploadPath1;
    private string bb;
    private FileInfo FFIXCSV;
    private FileInfo securitytxt;
    private FileInfo IXCSV;
    private string[] arr;
    private string UploadPath;
    private int k;
}
