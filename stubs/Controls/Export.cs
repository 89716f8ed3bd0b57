// Stand-ins for the DevExpress ASPxGridViewExporter and the Crystal Reports ReportDocument, used so
// that the pages run without the vendors' libraries. Both send a download: a small hand-written PDF
// of text lines (Helvetica), or an HTML table (xls), RTF or CSV.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;

namespace StandIns
{
    internal static class Download
    {
        /// <summary>A PDF with the lines as text, 50 lines a landscape A4 page (one page for short lists).</summary>
        internal static byte[] Pdf(IEnumerable<string> text)
        {
            var lines = new List<string>();
            foreach (var l in text)
                for (int k = 0; k == 0 || k < l.Length; k += 150) lines.Add(l.Length > k ? l.Substring(k, Math.Min(150, l.Length - k)) : "");
            int pages = Math.Max(1, (lines.Count + 49) / 50);
            var objs = new List<string>
            {
                "<</Type/Catalog/Pages 2 0 R>>",
                "<</Type/Pages/Kids[" + string.Join(" ", Enumerable.Range(0, pages).Select(p => (4 + 2 * p) + " 0 R")) + "]/Count " + pages + ">>",
                "<</Type/Font/Subtype/Type1/BaseFont/Helvetica/Encoding/WinAnsiEncoding>>"
            };
            for (int p = 0; p < pages; p++)
            {
                var s = new StringBuilder("BT /F1 9 Tf 11 TL 36 560 Td");
                foreach (var l in lines.Skip(p * 50).Take(50))
                {
                    s.Append(" (");
                    foreach (char c in l)
                        s.Append(c == '(' || c == ')' || c == '\\' ? "\\" + c : c < 32 ? " " : c > 126 ? (c < 256 ? "\\" + Convert.ToString(c, 8) : "?") : c.ToString());
                    s.Append(") Tj T*");
                }
                s.Append(" ET");
                objs.Add("<</Type/Page/Parent 2 0 R/MediaBox[0 0 842 595]/Resources<</Font<</F1 3 0 R>>>>/Contents " + (5 + 2 * p) + " 0 R>>");
                objs.Add("<</Length " + s.Length + ">>\nstream\n" + s + "\nendstream");
            }
            var b = new StringBuilder("%PDF-1.4\n");
            var at = new List<int>();
            for (int i = 0; i < objs.Count; i++) { at.Add(b.Length); b.Append(i + 1).Append(" 0 obj\n").Append(objs[i]).Append("\nendobj\n"); }
            int x = b.Length;
            b.Append("xref\n0 ").Append(objs.Count + 1).Append("\n0000000000 65535 f\r\n");
            foreach (int o in at) b.Append(o.ToString("D10")).Append(" 00000 n\r\n");
            b.Append("trailer\n<</Size ").Append(objs.Count + 1).Append("/Root 1 0 R>>\nstartxref\n").Append(x).Append("\n%%EOF\n");
            return Encoding.ASCII.GetBytes(b.ToString());
        }

        internal static void Send(HttpResponse r, byte[] data, string type, string file)
        {
            r.Clear();
            r.ContentType = type;
            r.AddHeader("Content-Disposition", "attachment; filename=\"" + file + "\"");
            r.BinaryWrite(data);
            r.End();
        }
    }
}

namespace DevExpress.Web.ASPxGridView
{
    /// <summary>Writes the grid named by GridViewID (captions, then rows) as a download, then ends the response.</summary>
    public class ASPxGridViewExporter : Control
    {
        public string GridViewID { get; set; }
        public string FileName { get; set; }

        List<string[]> Rows()
        {
            var g = (NamingContainer != null ? NamingContainer.FindControl(GridViewID) : null) ?? Page.FindControl(GridViewID);
            return ((ASPxGridView)g).ExportRows();
        }

        void Send(string ext, string type, string body) { Send(ext, type, Encoding.UTF8.GetBytes(body)); }

        void Send(string ext, string type, byte[] body) { StandIns.Download.Send(Page.Response, body, type, FileName + ext); }

        public void WritePdfToResponse()
        {
            Send(".pdf", "application/pdf", StandIns.Download.Pdf(Rows().Select(r => string.Join(" | ", r))));
        }

        public void WriteXlsToResponse()
        {
            // The .xls is an HTML table whose first row holds the headers, unlike DevExpress,
            // which writes a binary Excel workbook.
            var b = new StringBuilder("<html><head><meta charset=\"utf-8\"></head><body><table border=\"1\">");
            bool head = true;
            foreach (var r in Rows())
            {
                b.Append("<tr>");
                foreach (var c in r) b.Append(head ? "<th>" : "<td>").Append(HttpUtility.HtmlEncode(c)).Append(head ? "</th>" : "</td>");
                b.Append("</tr>");
                head = false;
            }
            Send(".xls", "application/vnd.ms-excel", b.Append("</table></body></html>").ToString());
        }

        public void WriteRtfToResponse()
        {
            var b = new StringBuilder("{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0 Helvetica;}}\\f0\\fs18\n");
            foreach (var r in Rows())
            {
                foreach (char c in string.Join("\t", r))
                    b.Append(c == '\\' || c == '{' || c == '}' ? "\\" + c : c == '\t' ? "\\tab " : c > 127 ? "\\u" + (short)c + "?" : c.ToString());
                b.Append("\\par\n");
            }
            Send(".rtf", "application/rtf", b.Append("}").ToString());
        }

        public void WriteCsvToResponse()
        {
            var b = new StringBuilder();
            foreach (var r in Rows())
                b.Append(string.Join(",", r.Select(c => c.IndexOfAny(new[] { ',', '"', '\n', '\r' }) < 0 ? c : "\"" + c.Replace("\"", "\"\"") + "\""))).Append("\r\n");
            Send(".csv", "text/csv", b.ToString());
        }
    }
}

namespace CrystalDecisions.Shared
{
    public enum ExportFormatType { PortableDocFormat }
}

namespace CrystalDecisions.CrystalReports.Engine
{
    /// <summary>Remembers the report path, data and parameters; exports them as a PDF of text lines.</summary>
    public class ReportDocument : IDisposable
    {
        readonly List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
        DataTable data;

        public string FileName { get; private set; }
        /// <summary>
        /// Only the path is stored and no file is read, so a missing report raises no error here,
        /// unlike Crystal Reports, which loads the report file.
        /// </summary>
        public void Load(string filename) { FileName = filename; }
        public void SetDataSource(DataTable table) { data = table; }
        /// <summary>Lets go of the loaded report, its data and parameters.</summary>
        public void Close() { FileName = null; data = null; parameters.Clear(); }
        public void Dispose() { Close(); }
        /// <summary>
        /// An empty body: the logon is ignored, unlike Crystal Reports, which applies it to the
        /// report's tables.
        /// </summary>
        public void SetDatabaseLogon(string user, string password, string server, string database, bool ignoreCase) { }

        public void SetParameterValue(string name, object value)
        {
            parameters.RemoveAll(p => p.Key == name);
            parameters.Add(new KeyValuePair<string, object>(name, value));
        }

        /// <summary>
        /// format and asAttachment are ignored here, so the output is always a PDF sent as an
        /// attachment named attachmentName.pdf, unlike Crystal Reports, which honours both.
        /// </summary>
        public void ExportToHttpResponse(CrystalDecisions.Shared.ExportFormatType format, HttpResponse response, bool asAttachment, string attachmentName)
        {
            string f = FileName ?? "";
            var lines = new List<string> { "Report: " + f.Substring(Math.Max(f.LastIndexOf('/'), f.LastIndexOf('\\')) + 1) };
            lines.AddRange(parameters.Select(p => p.Key + ": " + p.Value));
            lines.Add("");
            if (data != null)
            {
                lines.Add(string.Join(" | ", data.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
                lines.AddRange(data.Rows.Cast<DataRow>().Select(r => string.Join(" | ", r.ItemArray.Select(Convert.ToString))));
            }
            StandIns.Download.Send(response, StandIns.Download.Pdf(lines), "application/pdf", attachmentName + ".pdf");
        }
    }
}
