/*
 * Boots the site once and lets tests read and change its SQLite database. The constructor finds
 * the repository root and copies src into a new temporary folder. It picks three loopback ports
 * and runs start.sh with those ports and the run and site folders in its environment. It then
 * waits for the SQL port to accept connections and for Default.aspx to answer 200 before any test
 * runs. Exec, Rows and Grant each open and close their own connection to backoffice.sqlite under
 * the run folder, so calls share no connection state, and Dispose kills the script's whole process
 * tree.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Microsoft.Data.Sqlite;
using Xunit;

/// <summary>
/// Starts the site once for the run with the README's start script, on free ports, a copy of
/// the site folder and a temporary database; gives access to that database.
/// </summary>
public class Site : IDisposable
{
    /// <summary>
    /// SqlFiles ends in a slash, so a file name can be appended to it directly.
    /// </summary>
    public readonly string BaseUrl, Root, Dir, SiteDir, SqlFiles;
    readonly Process start;

    public Site()
    {
        Root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(Root, "BackOffice.slnx"))) Root = Path.GetDirectoryName(Root);
        Dir = Directory.CreateTempSubdirectory("backoffice-tests").FullName;
        SiteDir = Path.Combine(Dir, "site");
        // The site runs from this private copy, so the repository tree is never written by the
        // run.
        Copy(Path.Combine(Root, "src"), SiteDir);
        SqlFiles = Path.Combine(Dir, "run", "sqlfiles") + "/";
        int web = FreePort(), sql = FreePort(), fcgi = FreePort();
        BaseUrl = "http://127.0.0.1:" + web + "/";
        var info = new ProcessStartInfo("bash", Path.Combine(Root, "start.sh")) { RedirectStandardOutput = true, RedirectStandardError = true };
        info.Environment["WEB_PORT"] = web.ToString();
        info.Environment["SQL_PORT"] = sql.ToString();
        info.Environment["FCGI_PORT"] = fcgi.ToString();
        info.Environment["RUN_DIR"] = Path.Combine(Dir, "run");
        info.Environment["SITE"] = SiteDir;
        start = Process.Start(info);
        // Blocks until the script writes its first line of standard output; the line's text is
        // discarded.
        start.StandardOutput.ReadLine();
        // Polls every 250 ms for at most 240 tries, about a minute; if the port never opens, the
        // loop simply ends and the HTTP wait below decides.
        for (int i = 0; i < 240 && !Listening(sql); i++) System.Threading.Thread.Sleep(250);
        using var http = new System.Net.Http.HttpClient { Timeout = TimeSpan.FromSeconds(120) };
        for (int i = 0; ; i++)
        {
            // Retries every 500 ms. Result wraps request failures in an AggregateException, which
            // the filter swallows only while i is below 120; from then on a failure propagates out
            // of the constructor and fixture creation fails.
            try { if (http.GetAsync(BaseUrl + "Default.aspx").Result.StatusCode == HttpStatusCode.OK) break; }
            catch (Exception) when (i < 120) { }
            System.Threading.Thread.Sleep(500);
        }
    }

    /// <summary>
    /// Mirrors the tree by replacing the source prefix in each path. Directories whose path
    /// contains /obj are skipped, as are files under /obj/ and any file whose name ends with
    /// local.config.
    /// </summary>
    static void Copy(string from, string to)
    {
        foreach (string dir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
            if (!dir.Contains("/obj")) Directory.CreateDirectory(dir.Replace(from, to));
        // GetDirectories never returns the root itself, so the root is created separately.
        Directory.CreateDirectory(to);
        foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            if (!file.Contains("/obj/") && !file.EndsWith("local.config")) File.Copy(file, file.Replace(from, to));
    }

    static int FreePort()
    {
        // Port 0 makes the OS pick an unused port; stopping the listener releases it for the
        // script to bind.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    static bool Listening(int port)
    {
        // The TcpClient constructor connects at once; a refused connection throws SocketException,
        // which is read as not yet listening.
        try { using var client = new TcpClient("127.0.0.1", port); return true; }
        catch (SocketException) { return false; }
    }

    SqliteConnection Open()
    {
        // Default Timeout sets a 30 second command timeout, since the running site works on the
        // same file.
        var con = new SqliteConnection("Data Source=" + Path.Combine(Dir, "run", "backoffice.sqlite") + ";Default Timeout=30");
        con.Open();
        return con;
    }

    /// <summary>Runs SQL on the stand-in's database; values are bound as @p0, @p1, ...</summary>
    public int Exec(string sql, params object[] values)
    {
        using var con = Open();
        using var cmd = Command(con, sql, values);
        return cmd.ExecuteNonQuery();
    }

    /// <summary>The rows of a query, each as its cells' text.</summary>
    public List<string[]> Rows(string sql, params object[] values)
    {
        using var con = Open();
        using var cmd = Command(con, sql, values);
        using var reader = cmd.ExecuteReader();
        var rows = new List<string[]>();
        while (reader.Read())
            rows.Add(Enumerable.Range(0, reader.FieldCount).Select(i => reader.IsDBNull(i) ? null : Convert.ToString(reader.GetValue(i), System.Globalization.CultureInfo.InvariantCulture)).ToArray());
        return rows;
    }

    static SqliteCommand Command(SqliteConnection con, string sql, object[] values)
    {
        var cmd = con.CreateCommand();
        cmd.CommandText = sql;
        // A C# null is sent as DBNull, so it is stored as SQL NULL.
        for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
        return cmd;
    }

    /// <summary>Gives the user the right to a page, as the README says.</summary>
    public void Grant(string user, string page) => Exec("insert into tbl_trans_PageAccess (pa_userid, pa_page) values (@p0, @p1)", user, page);

    public void Dispose()
    {
        // Kill(true) ends the whole process tree; InvalidOperationException is raised when the
        // process has already exited.
        try { start.Kill(true); } catch (InvalidOperationException) { }
    }
}

/// <summary>
/// Every class marked with the "site" collection shares this one Site, and xUnit runs the tests of
/// a collection one at a time.
/// </summary>
[CollectionDefinition("site")]
public class SiteCollection : ICollectionFixture<Site> { }
