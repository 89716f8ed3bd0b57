using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Web;

/// <summary>
/// Reads the database for the pages: plain selects built from a table, its fields and a where
/// clause, the server's date, and the signed-in user's right to a page.
/// </summary>
public class DBEngine
{
    string strConnection;

    // An empty connection string means the DBConnectionDefault setting.
    public DBEngine(string connection)
    {
        strConnection = String.IsNullOrEmpty(connection) ? ConfigurationManager.AppSettings["DBConnectionDefault"] : connection;
    }

    private string SelectText(string table, string fields, string where, string order)
    {
        string sql = "select " + fields + " from " + table;
        if (!String.IsNullOrEmpty(where))
            sql += " where " + where;
        if (!String.IsNullOrEmpty(order))
            sql += " order by " + order;
        return sql;
    }

    public DataTable GetDataTable(string table, string fields, string where)
    {
        return GetDataTable(table, fields, where, null);
    }

    public DataTable GetDataTable(string table, string fields, string where, string order)
    {
        DataTable dt = new DataTable();
        using (SqlConnection con = new SqlConnection(strConnection))
        using (SqlDataAdapter da = new SqlDataAdapter(SelectText(table, fields, where, order), con))
        {
            da.Fill(dt);
        }
        return dt;
    }

    /// <summary>
    /// The rows found, each with the given number of fields, as text; "n" in [0,0] when nothing
    /// matches.
    /// </summary>
    public string[,] GetFieldValue(string table, string fields, string where, int fieldCount)
    {
        DataTable dt = GetDataTable(table, fields, where);
        if (dt.Rows.Count == 0)
            return new string[,] { { "n" } };
        string[,] values = new string[dt.Rows.Count, fieldCount];
        for (int i = 0; i < dt.Rows.Count; i++)
            for (int j = 0; j < fieldCount && j < dt.Columns.Count; j++)
                values[i, j] = dt.Rows[i][j].ToString();
        return values;
    }

    // The database server's date and time.
    public DateTime GetDate()
    {
        using (SqlConnection con = new SqlConnection(strConnection))
        using (SqlCommand cmd = new SqlCommand("select getdate()", con))
        {
            con.Open();
            return Convert.ToDateTime(cmd.ExecuteScalar());
        }
    }

    /// <summary>
    /// Refuses the page, before it renders, when the signed-in user has no right to it in
    /// tbl_trans_PageAccess (page path relative to the site, e.g. management/DpCharges.aspx).
    /// </summary>
    public void Call_CheckPageaccessebility(string url)
    {
        HttpContext context = HttpContext.Current;
        string page = new Uri(url).AbsolutePath.Substring(context.Request.ApplicationPath.TrimEnd('/').Length).TrimStart('/');
        int count = 0;
        if (context.Session["userid"] != null)
        {
            using (SqlConnection con = new SqlConnection(strConnection))
            using (SqlCommand cmd = new SqlCommand("select count(*) from tbl_trans_PageAccess where pa_userid=@userid and lower(pa_page)=lower(@page)", con))
            {
                cmd.Parameters.AddWithValue("@userid", context.Session["userid"].ToString());
                cmd.Parameters.AddWithValue("@page", page);
                con.Open();
                count = Convert.ToInt32(cmd.ExecuteScalar());
            }
        }
        if (count == 0)
        {
            context.Response.Clear();
            context.Response.StatusCode = 403;
            context.Response.Write("You have no access to this page.");
            context.Response.End();
        }
    }
}
