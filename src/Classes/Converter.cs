using System;
using System.Data;
using System.Web;

/// <summary>
/// Formats dates and numbers for the pages and turns tables into XML or an Excel download.
/// </summary>
public class Converter
{
    // The edit format of the date boxes.
    public string GetDateFormat(string type)
    {
        return "dd-MM-yyyy";
    }

    // A quantity as a whole number with its sign, e.g. -40.00 gives "-40".
    public string getFormattedvalueWithounDecimalPlaceOriginalSign(decimal value)
    {
        return value.ToString("0");
    }

    // Two decimals, or four when the value has more than two, e.g. 12.5 gives "12.50" and
    // 12.125 gives "12.1250".
    public string getFormattedvaluecheckorginaldecimaltwoorfour(decimal value)
    {
        return value.ToString(Decimal.Round(value, 2) == value ? "0.00" : "0.0000");
    }

    // A date as text in the date boxes' format.
    public string ArrangeDate2(string date)
    {
        return Convert.ToDateTime(date).ToString(GetDateFormat("Date"));
    }

    // The rows as one XML document, each row an element named Table.
    public string ConvertDataTableToXML(DataTable dt)
    {
        DataSet ds = new DataSet("NewDataSet");
        DataTable table = dt.Copy();
        table.TableName = "Table";
        ds.Tables.Add(table);
        return ds.GetXml();
    }

    // Sends the table, under its title, to the browser as an Excel download.
    public void ExportToExcel(DataTable dt, string title)
    {
        HttpResponse response = HttpContext.Current.Response;
        response.Clear();
        response.ContentType = "application/vnd.ms-excel";
        response.AddHeader("Content-Disposition", "attachment; filename=\"" + title + ".xls\"");
        response.Write("<table><tr><th colspan='" + dt.Columns.Count + "'>" + HttpUtility.HtmlEncode(title) + "</th></tr><tr>");
        foreach (DataColumn column in dt.Columns)
            response.Write("<th>" + HttpUtility.HtmlEncode(column.ColumnName) + "</th>");
        response.Write("</tr>");
        foreach (DataRow row in dt.Rows)
        {
            response.Write("<tr>");
            foreach (object value in row.ItemArray)
                response.Write("<td>" + HttpUtility.HtmlEncode(value.ToString()) + "</td>");
            response.Write("</tr>");
        }
        response.Write("</table>");
        response.End();
    }
}
