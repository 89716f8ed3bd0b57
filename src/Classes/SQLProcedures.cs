using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

/// <summary>
/// Runs a stored procedure on DBConnectionDefault. The parameter names come without '@', the
/// types are "I" (int) or "V" (varchar), and the arrays end at the first null name.
/// </summary>
public class SQLProcedures
{
    public static DataTable SelectProcedureArr(string procedure, string[] names, string[] types, string[] values)
    {
        DataSet ds = SelectProcedureArrDS(procedure, names, types, values);
        return ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable();
    }

    public static DataSet SelectProcedureArrDS(string procedure, string[] names, string[] types, string[] values)
    {
        DataSet ds = new DataSet();
        using (SqlConnection con = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
        using (SqlCommand cmd = new SqlCommand(procedure, con))
        {
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandTimeout = 0;
            for (int i = 0; i < names.Length && names[i] != null; i++)
            {
                object value = values[i] == null ? (object)DBNull.Value : values[i];
                if (types[i] == "I")
                    cmd.Parameters.Add("@" + names[i], SqlDbType.Int).Value = values[i] == null ? value : Convert.ToInt32(values[i]);
                else
                    cmd.Parameters.Add("@" + names[i], SqlDbType.VarChar, -1).Value = value;
            }
            using (SqlDataAdapter da = new SqlDataAdapter(cmd))
            {
                da.Fill(ds);
            }
        }
        return ds;
    }
}
