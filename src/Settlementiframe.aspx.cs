/*
 * Imports an uploaded settlement CSV or text file into the database. The click handler checks the
 * file's extension and saves the upload under the SaveCSV web folder. It then copies the file into
 * the SaveCSVsql folder and calls SP_INSUP_CSTC1 with that copy's path plus one flag per type
 * checkbox, passed through three parallel input arrays. Both copies are deleted afterwards whether
 * the import succeeded or failed, and the outcome is shown in the importstatus label.
 */
using System;
using System.Configuration;
using System.Web;
using System.IO;
using System.IO.Compression;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class management_Settlementiframe : System.Web.UI.Page
{

    /// <summary>
    /// Entry i of InputName, InputType and InputValue together describe one procedure parameter;
    /// twenty slots exist and the save handler fills the first thirteen.
    /// </summary>
    public string[] InputName = new string[20];
    public string[] InputType = new string[20];
    public string[] InputValue = new string[20];
    DBEngine oDBEngine = new DBEngine("");

    protected void Page_PreInit(object sender, EventArgs e)
    {
        // The page access check runs on the first request only, not on postbacks.
        if (!IsPostBack)
        {
            string URL = HttpContext.Current.Request.Url.ToString();
            oDBEngine.Call_CheckPageaccessebility(URL);
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {

        this.Page.ClientScript.RegisterStartupScript(this.GetType(), "JScript", "<script>Page_Load();</script>");

        // A missing userid in the session makes the page run the client SignOff script.
        if (HttpContext.Current.Session["userid"] == null)
        {
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "SighOff", "<script>SignOff();</script>");
        }

        if (!IsPostBack)
        {
            // Only the N, W and A types start ticked, and only on first load; after that the
            // checkboxes keep whatever the user posted.
            chkN.Checked = true;
            chkW.Checked = true;
            chkA.Checked = true;
        }

        this.Page.ClientScript.RegisterStartupScript(this.GetType(), "heightL", "<script>height();</script>");
    }
    protected void BtnSave_Click(object sender, EventArgs e)
    {
        string systemfilepath = "";
        string SqlDestination = "";
        try
        {

            string fullPath = System.IO.Path.GetFullPath(OFDSelectFile.PostedFile.FileName);
            string fileName = System.IO.Path.GetFileName(OFDSelectFile.PostedFile.FileName);
            // The web-folder copy uses the lower-cased file name, while the SaveCSVsql copy keeps
            // the name as it was uploaded.
            systemfilepath = Server.MapPath(ConfigurationManager.AppSettings["SaveCSV"].ToString() + fileName.ToLower());
            System.IO.FileInfo FICSV = new System.IO.FileInfo(systemfilepath);
            SqlDestination = System.IO.Path.Combine(ConfigurationManager.AppSettings["SaveCSVsql"], fileName);

            // When validation fails, IsValidFile has already written the reason into importstatus,
            // so only the cleanup in finally runs.
            if (IsValidFile(FICSV) == true)
            {
                OFDSelectFile.PostedFile.SaveAs(systemfilepath);
                // The procedure reads the file from the SaveCSVsql location, so this copy must
                // exist before the call; passing true overwrites a leftover file with the same
                // name.
                System.IO.File.Copy(systemfilepath, SqlDestination, true);


                ClearArray();
                InputName[0] = "FilePath";
                InputName[1] = "Type_N";
                InputName[2] = "Type_W";
                InputName[3] = "Type_A";
                InputName[4] = "Type_Q";
                InputName[5] = "Type_B";
                InputName[6] = "Type_L";
                InputName[7] = "Type_X";
                InputName[8] = "Type_D";
                InputName[9] = "Type_O";
                InputName[10] = "Type_Z";
                InputName[11] = "Type_U";
                InputName[12] = "Type_P";



                InputType[0] = "V";
                InputType[1] = "V";
                InputType[2] = "V";
                InputType[3] = "V";
                InputType[4] = "V";
                InputType[5] = "V";
                InputType[6] = "V";
                InputType[7] = "V";
                InputType[8] = "V";
                InputType[9] = "V";
                InputType[10] = "V";
                InputType[11] = "V";
                InputType[12] = "V";



                InputValue[0] = SqlDestination.Trim();
                // Each checkbox sends its letter when ticked and the letter doubled when not, so
                // an unticked chkQ sends "QQ" as Type_Q.
                if (chkN.Checked == true) { InputValue[1] = "N"; } else { InputValue[1] = "NN"; }
                if (chkW.Checked == true) { InputValue[2] = "W"; } else { InputValue[2] = "WW"; }
                if (chkA.Checked == true) { InputValue[3] = "A"; } else { InputValue[3] = "AA"; }
                if (chkQ.Checked == true) { InputValue[4] = "Q"; } else { InputValue[4] = "QQ"; }
                if (chkB.Checked == true) { InputValue[5] = "B"; } else { InputValue[5] = "BB"; }
                if (chkL.Checked == true) { InputValue[6] = "L"; } else { InputValue[6] = "LL"; }
                if (chkX.Checked == true) { InputValue[7] = "X"; } else { InputValue[7] = "XX"; }
                if (chkD.Checked == true) { InputValue[8] = "D"; } else { InputValue[8] = "DD"; }
                if (chkO.Checked == true) { InputValue[9] = "O"; } else { InputValue[9] = "OO"; }
                if (chkZ.Checked == true) { InputValue[10] = "Z"; } else { InputValue[10] = "ZZ"; }
                if (chkU.Checked == true) { InputValue[11] = "U"; } else { InputValue[11] = "UU"; }
                if (chkP.Checked == true) { InputValue[12] = "P"; } else { InputValue[12] = "PP"; }


                // The success message is set only after the procedure returns without throwing;
                // any exception goes to the catch and shows its message instead.
                SQLProcedures.SelectProcedureArr("SP_INSUP_CSTC1", InputName, InputType, InputValue);

                importstatus.Text = "File " + fileName + " Successfully Updated";
            }
        }
        catch (Exception ex)
        {
            importstatus.Text = ex.Message + "<br>";
            importstatus.Text += "Error importing. Please try again";
        }
        finally
        {
            // Runs after success and after an error alike, so neither saved copy outlives the
            // request.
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


    #region "Other Functions"
    /// <summary>
    /// Refuses any name whose last three characters are not "csv" or "txt", and reports the reason
    /// in importstatus. The name comes from the lower-cased path, so an upload named "DATA.CSV" is
    /// accepted.
    /// </summary>
    private bool IsValidFile(System.IO.FileInfo FICSV)
    {
        if (FICSV.FullName.Length <= 0)
        {
            importstatus.Text = "No File Selected!";
            return false;
        }
        else if (FICSV.Name.Substring(FICSV.Name.Length - 3, 3) != "csv" && FICSV.Name.Substring(FICSV.Name.Length - 3, 3) != "txt")
        {
            importstatus.Text = "InValid File Selection!";
            return false;
        }
        return true;
    }
    public void ClearArray()
    {
        Array.Clear(InputName, 0, InputName.Length - 1);
        Array.Clear(InputType, 0, InputType.Length - 1);
        Array.Clear(InputValue, 0, InputValue.Length - 1);
    }

    #endregion
}
