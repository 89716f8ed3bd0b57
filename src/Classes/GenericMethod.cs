/*
 * Calls a scalar function of the database named by the DBConnectionDefault setting, and writes
 * text to files mapped from paths relative to the current request.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Web;

public class GenericMethod
{
    /// <summary>
    /// The value of the database's scalar function; its arguments come "~"-separated.
    /// </summary>
    public int CallGeneric_ScalerFunction_Int(string function, string arguments)
    {
        // Each "~"-separated piece becomes its own text parameter, so "5~abc" runs select
        // dbo.f(@a0,@a1) with "5" and "abc".
        string[] args = arguments.Split('~');
        using (SqlConnection con = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
        using (SqlCommand cmd = new SqlCommand())
        {
            string list = "";
            for (int i = 0; i < args.Length; i++)
            {
                list += (i == 0 ? "" : ",") + "@a" + i;
                cmd.Parameters.AddWithValue("@a" + i, args[i]);
            }
            cmd.CommandText = "select dbo." + function + "(" + list + ")";
            cmd.Connection = con;
            con.Open();
            object value = cmd.ExecuteScalar();
            // A null or SQL NULL result gives 0.
            return value == null || value == DBNull.Value ? 0 : Convert.ToInt32(value);
        }
    }

    // Writes the content to a file whose path is relative to the page.
    public void WriteFile(string content, string path, bool append)
    {
        string file = HttpContext.Current.Server.MapPath(path);
        // Creates any missing folders first; append false replaces an existing file.
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        using (StreamWriter sw = new StreamWriter(file, append))
        {
            sw.Write(content);
        }
    }
}
