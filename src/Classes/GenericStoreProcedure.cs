/*
 * Turns pipe-separated parameter strings into a stored procedure call on the DBConnectionDefault
 * connection from appSettings and returns every result set in a DataSet; it can also write the
 * same call as EXEC text. Both methods read the fields by position, so one array serves both.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

/// <summary>
/// Runs a stored procedure whose parameters are written "Name|DBType|Size|Value|ParamType".
/// </summary>
public class GenericStoreProcedure
{
    public enum ParamDBType { Varchar }
    public enum ParamType { Value }

    public DataSet Procedure_DataSet(string[] parameters, string procedure)
    {
        DataSet ds = new DataSet();
        using (SqlConnection con = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
        using (SqlCommand cmd = new SqlCommand(procedure, con))
        {
            cmd.CommandType = CommandType.StoredProcedure;
            // Zero lets the command wait with no time limit.
            cmd.CommandTimeout = 0;
            foreach (string parameter in parameters)
            {
                string[] part = parameter.Split('|');
                // The type name is parsed ignoring case, so varchar matches VarChar; a name not in
                // SqlDbType throws.
                SqlDbType type = (SqlDbType)Enum.Parse(typeof(SqlDbType), part[1], true);
                cmd.Parameters.Add("@" + part[0], type, Convert.ToInt32(part[2])).Value = part[3];
            }
            using (SqlDataAdapter da = new SqlDataAdapter(cmd))
            {
                da.Fill(ds);
            }
        }
        return ds;
    }

    // The text of the EXEC that Procedure_DataSet runs, for the debug file.
    public string PrepareExecuteSpContent(string[] parameters, string procedure)
    {
        string text = "EXEC " + procedure;
        for (int i = 0; i < parameters.Length; i++)
        {
            string[] part = parameters[i].Split('|');
            // For procedure P with {"Id|Int|4|5'x|Value", "N|VarChar|9|a|Value"} this gives EXEC P
            // @Id='5''x',@N='a'.
            text += (i == 0 ? " " : ",") + "@" + part[0] + "='" + part[3].Replace("'", "''") + "'";
        }
        return text;
    }
}
