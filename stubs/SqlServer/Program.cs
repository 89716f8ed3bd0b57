// Stand-in for SQL Server used by this project's tests and start script:
// a small TDS server on 127.0.0.1 that runs the project's SQL on a SQLite file.
// Options: --port 14330 --db FILE.sqlite --schema db/schema.sql --procedures DIR
// (functions/ and tables.sql are found beside the procedures folder)
using System.Net;
using System.Net.Sockets;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

public static class Program
{
    public static int Port = 14330;
    public static string DbPath = "backoffice.sqlite";
    public static string SchemaFile, ProceduresDir, FunctionsDir, TablesFile;

    public static int Main(string[] args)
    {
        for (int i = 0; i < args.Length; i++)
        {
            string value = i + 1 >= args.Length ? null : args[++i];
            switch (args[i - (value == null ? 0 : 1)])
            {
                case "--port": Port = int.Parse(value); break;
                case "--db": DbPath = value; break;
                case "--schema": SchemaFile = value; break;
                case "--procedures": ProceduresDir = value; break;
                default:
                    Console.Error.WriteLine("usage: SqlServer --port N --db FILE --schema FILE --procedures DIR");
                    return 2;
            }
        }
        string standInDir = Path.GetDirectoryName(Path.GetFullPath(ProceduresDir));
        FunctionsDir = Path.Combine(standInDir, "functions");
        TablesFile = Path.Combine(standInDir, "tables.sql");
        SQLitePCL.Batteries_V2.Init();

        if (!File.Exists(DbPath))
            CreateDatabase();

        // Accepts only connections from this machine, on port 14330 unless --port says otherwise,
        // where SQL Server's default instance uses 1433.
        var listener = new TcpListener(IPAddress.Loopback, Port);
        listener.Start();
        Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{Port}, database {Path.GetFullPath(DbPath)}");
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            var thread = new Thread(() => new TdsSession(client).Run()) { IsBackground = true };
            thread.Start();
        }
    }

    // A new database runs the schema, then the stand-in's own tables.
    static void CreateDatabase()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(DbPath)));
        using (var db = new SqlEngine())
            foreach (string file in new[] { SchemaFile, TablesFile })
            {
                if (file == null || !File.Exists(file)) continue;
                string error = db.RunPlain(File.ReadAllText(file));
                if (error == null) { Console.WriteLine($"ran {file}"); continue; }
                throw new Exception($"{file}: {error}");
            }
    }

    public static SqliteConnection OpenSqlite()
    {
        // Every session opens its own SQLite file connection, and the data lives in that one file
        // rather than in SQL Server databases.
        var conn = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = DbPath, Pooling = false }.ToString());
        conn.Open();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = "PRAGMA journal_mode=WAL; PRAGMA busy_timeout=15000;";
        cmd.ExecuteNonQuery();
        return conn;
    }
}
