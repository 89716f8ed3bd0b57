/*
 * Imports an uploaded rate file and hands it to the stored procedure SP_INSUP_NCDEXClosingRates.
 * The dropdown picks the path: value "1" copies the uploaded CSV as it is, and value "2" reads the
 * first worksheet of an uploaded Excel workbook through OLE DB and rewrites it as CSV. Either way,
 * the file is first saved under a random name in the SaveCSV folder. The file passed to the
 * procedure sits in the SaveCSVsql folder. The shared InputName/InputType/InputValue arrays carry
 * the procedure arguments. Both temporary files are deleted once the click handler ends, whether
 * it succeeded or failed.
 */
using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.OleDb;

public class management_frmImportClosingRateNCDEX : System.Web.UI.Page
{
    protected System.Web.UI.ScriptManager ScriptManager1;
    protected System.Web.UI.WebControls.DropDownList ddlFileList;
    protected System.Web.UI.WebControls.Label lblMessage;
    protected System.Web.UI.UpdatePanel UpdatePanel1;
    protected System.Web.UI.WebControls.FileUpload NCDEXSelectFile;
    protected System.Web.UI.WebControls.Button BtnSave;
    protected System.Web.UI.WebControls.Panel Panelmain;
    protected System.Web.UI.HtmlControls.HtmlForm form1;

    protected System.Web.Profile.DefaultProfile Profile
    { get { return ((System.Web.Profile.DefaultProfile)this.Context.Profile); } }
    protected ASP.global_asax ApplicationInstance
    { get { return ((ASP.global_asax)(this.Context.ApplicationInstance)); } }
    /// <summary>
    /// Per-request working state. BtnSave_Click resets these before each import, and the finally
    /// block reads path to delete the copied file.
    /// </summary>
    string path;
    string path1;
    string FileName;
    string s;
    string time;
    string cannotParse;

    protected void Page_Load(object sender, EventArgs e)
    {
        // A missing session only triggers the client-side SignOff script. Later server code that
        // reads Session["userid"] would still throw.
        if (Session["userid"] == null)
        {
            Page.ClientScript.RegisterStartupScript(GetType(), "SighOff", "<script>SignOff();</script>");
        }
        Page.ClientScript.RegisterStartupScript(GetType(), "heightL", "<script>height();</script>");
    }

    protected void BtnSave_Click(object sender, EventArgs e)
    {
        // Starts empty so File.Exists in the finally block is false when nothing was saved.
        string sourcePath = "";
        try
        {
            if (NCDEXSelectFile.HasFile)
            {
                path = string.Empty;
                path1 = string.Empty;
                FileName = string.Empty;
                s = string.Empty;
                time = string.Empty;
                cannotParse = string.Empty;

                // Some browsers send the full client path. Everything up to the last backslash is
                // cut off, and a name without a backslash is kept whole (-1 + 1 = 0).
                string fullFileName = System.IO.Path.GetFullPath(NCDEXSelectFile.PostedFile.FileName);
                string clientFileName = fullFileName.Substring(fullFileName.LastIndexOf('\\') + 1);
                // The worksheet name comes from the file name up to its first dot. Its last 10
                // characters have underscores turned into dots, so "Xy_abcdefghi.xls" gives
                // namePart "Xy", datePart ".abcdefghi" and sheet "Xy.abcdefghi". Names shorter
                // than 10 characters leave namePart empty.
                var sheetName = clientFileName.Split('.')[0];
                var namePart = sheetName.Substring(0, Math.Max(0, sheetName.Length - 10));
                var datePart = sheetName.Substring(Math.Max(0, sheetName.Length - 10));
                datePart = datePart.Replace('_', '.');
                sheetName = namePart + datePart;
                // The GUID in "N" format makes the server-side name unique, so concurrent uploads
                // never overwrite each other.
                FileName = "bhav" + Guid.NewGuid().ToString("N") + ".csv";
                sourcePath = (Server.MapPath((System.Configuration.ConfigurationManager.AppSettings["SaveCSV"]).ToString() + FileName));

                NCDEXSelectFile.PostedFile.SaveAs(sourcePath);
                // Unlike sourcePath, this is not mapped through Server.MapPath. The SaveCSVsql
                // setting is combined as given, and this path is what the stored procedure
                // receives as FilePath.
                path = Path.Combine((System.Configuration.ConfigurationManager.AppSettings["SaveCSVsql"]), FileName);

                // Value "1": the upload is already CSV, so it is copied unchanged (overwriting any
                // file of that name) to where the procedure reads it.
                if (ddlFileList.SelectedItem.Value == "1")
                {
                    File.Copy(sourcePath, path, true);

                    // Clears the shared argument arrays before filling them, so values from a
                    // previous call do not leak into the fixed slots 0 to 4.
                    ClearArray();

                    InputName[0] = "Module";
                    InputName[1] = "FilePath";
                    InputName[2] = "ModifyUser";
                    InputName[3] = "ExchangeSegmentID";
                    InputName[4] = "ddlfile";
                    InputType[0] = "V";
                    InputType[1] = "V";
                    InputType[2] = "I";
                    InputType[3] = "I";
                    InputType[4] = "V";
                    InputValue[0] = "InsertMarketStats";
                    InputValue[1] = path.Trim();
                    // If the session has expired this throws, and the catch below reports it in
                    // lblMessage.
                    InputValue[2] = Session["userid"].ToString();
                    InputValue[3] = HttpContext.Current.Session["ExchangeSegmentID"].ToString();
                    InputValue[4] = ddlFileList.SelectedItem.Value;
                    DataTable dtArr = SQLProcedures.SelectProcedureArr("SP_INSUP_NCDEXClosingRates", InputName, InputType, InputValue);

                    // The success alert is shown only when the procedure returns at least one row.
                    // With no rows the page gives no feedback.
                    if (dtArr.Rows.Count > 0)
                    {
                        this.Page.ClientScript.RegisterStartupScript(this.GetType(), "PageScript", "<script language='javascript'>alert('Your CSV File Import Successfully');</script>");

                    }
                }
                else if (ddlFileList.SelectedItem.Value == "2")
                {

                    // Value "2": the workbook is read from the saved upload, and the result is
                    // converted to CSV at path before the same procedure call.
                    DataSet ds = getData(sourcePath, sheetName);

                    // An empty worksheet or an empty result set skips the import silently.
                    if (ds.Tables.Count > 0)
                    {
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            CreateCSVFile(ds.Tables[0], path);

                            ClearArray();

                            InputName[0] = "Module";
                            InputName[1] = "FilePath";
                            InputName[2] = "ModifyUser";
                            InputName[3] = "ExchangeSegmentID";
                            InputName[4] = "ddlfile";
                            InputType[0] = "V";
                            InputType[1] = "V";
                            InputType[2] = "I";
                            InputType[3] = "I";
                            InputType[4] = "V";
                            InputValue[0] = "InsertMarketStats";
                            InputValue[1] = path.Trim();
                            InputValue[2] = Session["userid"].ToString();
                            InputValue[3] = HttpContext.Current.Session["ExchangeSegmentID"].ToString();
                            InputValue[4] = ddlFileList.SelectedItem.Value;

                            DataTable dtArr = SQLProcedures.SelectProcedureArr("SP_INSUP_NCDEXClosingRates", InputName, InputType, InputValue);

                            if (dtArr.Rows.Count > 0)
                            {
                                this.Page.ClientScript.RegisterStartupScript(this.GetType(), "PageScript", "<script language='javascript'>alert('Your XLS File Import Successfully');</script>");
                            }
                        }
                    }
                }
            }
            else
            {
                this.Page.ClientScript.RegisterStartupScript(this.GetType(), "PageScript", "<script language='javascript'>alert('Selected File Cannot Be Blank!');</script>");
            }
        }

        catch (Exception ex)
        {
            // Any failure (save, copy, OLE DB read, procedure) ends here. The message is
            // HTML-encoded because the label renders it as markup alongside the "<br>" tag.
            lblMessage.Text = HttpUtility.HtmlEncode(ex.Message) + "<br>Error importing. Please try again";
        }
        finally
        {
            // Runs on success and failure, so neither the uploaded file nor its copy or converted
            // CSV stays on disk.
            if (File.Exists(sourcePath))
            {
                File.Delete(sourcePath);
            }

            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
    }

    /// <summary>
    /// Shared, fixed-size argument buffers for SQLProcedures.SelectProcedureArr. Only slots 0 to 4
    /// are used here.
    /// </summary>
    public string[] InputName = new string[20];
    public string[] InputType = new string[20];
    public string[] InputValue = new string[20];
    System.Data.DataTable dt1 = new System.Data.DataTable();

    /// <summary>
    /// Array.Clear is given Length - 1, so slots 0 to 18 are reset and the last slot is left as it
    /// was.
    /// </summary>
    public void ClearArray()
    {
        Array.Clear(InputName, 0, InputName.Length - 1);
        Array.Clear(InputType, 0, InputType.Length - 1);
        Array.Clear(InputValue, 0, InputValue.Length - 1);
    }

    /// <summary>
    /// Opens the saved workbook with the Jet OLE DB provider and fills a DataSet with every row of
    /// the named worksheet.
    /// </summary>
    private System.Data.DataSet getData(string FilePath, string sheetName)
    {
        string sql;

        OleDbConnectionStringBuilder connectionBuilder = new OleDbConnectionStringBuilder();
        connectionBuilder.Provider = "Microsoft.Jet.OLEDB.4.0";
        connectionBuilder.DataSource = FilePath;
        // "Excel 8.0" selects the binary .xls format. No HDR setting is given, so the provider's
        // default applies and the first row is normally taken as column names, not data.
        connectionBuilder["Extended Properties"] = "Excel 8.0";
        string connectionString = connectionBuilder.ConnectionString;



        // Closing brackets are stripped so the name cannot end the bracketed identifier early. The
        // "$" suffix addresses a worksheet rather than a named range.
        sql = @"SELECT * FROM [" + sheetName.Replace("]", string.Empty) + "$]";
        System.Data.DataSet ds = new System.Data.DataSet();
        OleDbDataAdapter adptr;
        {
            adptr = new OleDbDataAdapter(sql, connectionString);
            // The adapter opens and closes the connection itself. A sheet name not found in the
            // workbook makes Fill throw.
            adptr.Fill(ds);
        }


        return ds;
    }

    /// <summary>
    /// Writes each row as one line of comma-separated values in column order, with no header line.
    /// The file is overwritten, not appended.
    /// </summary>
    public void CreateCSVFile(DataTable dt, string strFilePath)
    {
        StreamWriter sw = new StreamWriter(strFilePath, false);
        int iColCount = dt.Columns.Count;

        int i;
        foreach (DataRow dr in dt.Rows)
        {
            for (i = 0; i < iColCount; i++)
            {
                // Null cells become empty fields, so column positions are kept.
                if (!Convert.IsDBNull(dr[i]))
                {
                    sw.Write(dr[i].ToString());
                }
                // A comma is written after every column except the last, so a three-column row
                // gives "a,b,c".
                if (i < iColCount - 1)
                {
                    sw.Write(",");
                }

            }
            sw.Write(sw.NewLine);
        }
        sw.Close();

    }

}
