// Stand-in for SQL Server used by this project's tests and start script:
// runs batches, sp_executesql and stored procedures (SQLite files) on the SQLite database,
// plus BULK INSERT / XML INSERT and scalar functions from SQL files.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace SqlServerStandIn;

public class SqlEngine : IDisposable
{
    const int SQLITE_ROW = 100, SQLITE_DONE = 101;
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly Regex Blank = new(@"^(\s|;|--[^\n]*|/\*.*?\*/)*", RegexOptions.Singleline);
    static readonly Regex NoCount = new(@"^SET\s+NOCOUNT\s+(ON|OFF)\s*;?", RegexOptions.IgnoreCase);
    /// <summary>
    /// In SQL Server, BULK INSERT takes the data file as a string literal. Here the file path comes
    /// from a parameter, and RunBulkInsert reads only FIRSTROW from the WITH options.
    /// </summary>
    static readonly Regex BulkInsert = new(@"^BULK\s+INSERT\s+(?<table>\S+)\s+FROM\s+@(?<param>\w+)(\s+WITH\s*\((?<options>[^)]*)\))?", RegexOptions.IgnoreCase);
    /// <summary>
    /// XML INSERT is not T-SQL, and SQL Server would reject it as a syntax error. Here it loads
    /// rows from XML passed in a parameter.
    /// </summary>
    static readonly Regex XmlInsert = new(@"^XML\s+INSERT\s+(?<table>\S+)\s+FROM\s+@(?<param>\w+)", RegexOptions.IgnoreCase);

    readonly SqliteConnection conn;
    readonly sqlite3 db;

    public SqlEngine()
    {
        conn = Program.OpenSqlite();
        db = conn.Handle;
        if (Directory.Exists(Program.FunctionsDir))
            foreach (string file in Directory.GetFiles(Program.FunctionsDir, "*.sql"))
            {
                string body = File.ReadAllText(file);
                conn.CreateFunction<object>(Path.GetFileNameWithoutExtension(file), args => CallFunction(body, args));
            }
    }

    public void Dispose() => conn.Dispose();

    // Plain SQLite script (schema files); returns the error message or null.
    public string RunPlain(string sql)
    {
        var w = new TokenWriter();
        return RunScript(sql, new Dictionary<string, object>(), w, false, null) ? null : lastError;
    }

    public void RunBatch(string text, TokenWriter w)
    {
        string sql = TSql.Rewrite(text);
        bool ok = RunScript(sql, new Dictionary<string, object>(), w, false, null);
        w.Done(0xFD, (ushort)(ok ? 0 : 2), 0, 0);
    }

    // procId 10 is sp_executesql (statement, parameter declarations, then the parameters).
    public void RunRpc(string name, int procId, List<(string Name, object Value)> ps, TokenWriter w)
    {
        var args = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        string cleanName = (name ?? "").Replace("[", "").Replace("]", "").Trim();
        string script;
        if (procId == 10)
        {
            script = TSql.Rewrite((string)ps[0].Value);
            foreach (var p in ps.Skip(2)) args[p.Name.TrimStart('@')] = p.Value;
            cleanName = null;
        }
        else
        {
            string file = FindProcedure(cleanName);
            if (file == null)
            {
                Fail(w, $"Could not find stored procedure '{cleanName}'.", cleanName, 2812);
                w.Done(0xFE, 2, 0, 0);
                return;
            }
            script = File.ReadAllText(file);
            // SQL Server drops a #table made inside a procedure when that procedure ends and keeps
            // the ones the session made before. Here every temp table is dropped before each
            // procedure starts, so tables from one call stay visible until the next call.
            DropTempTables();
            foreach (var p in ps) args[p.Name.TrimStart('@')] = p.Value;
        }
        bool ok = RunScript(script, args, w, true, cleanName);
        // The return status is always 0 here, where SQL Server sends the value of the procedure's
        // RETURN. A failed call sends no return status at all.
        if (ok) w.ReturnStatus(0);
        w.Done(0xFE, (ushort)(ok ? 0 : 2), 0, 0);
    }

    // Temp tables last for one procedure call, as #tables do in SQL Server.
    void DropTempTables()
    {
        var names = new List<string>();
        using (sqlite3_stmt stmt = Prepare("SELECT name FROM temp.sqlite_master WHERE type = 'table'"))
            while (raw.sqlite3_step(stmt) == SQLITE_ROW) names.Add(raw.sqlite3_column_text(stmt, 0).utf8_to_string());
        foreach (string name in names) raw.sqlite3_exec(db, $"DROP TABLE temp.\"{name}\"");
    }

    static string FindProcedure(string name)
    {
        if (Program.ProceduresDir == null || !Directory.Exists(Program.ProceduresDir)) return null;
        string wanted = name.Replace('/', '_') + ".sql";
        return Directory.GetFiles(Program.ProceduresDir, "*.sql")
            .FirstOrDefault(f => Path.GetFileName(f).Equals(wanted, StringComparison.OrdinalIgnoreCase));
    }

    string lastError;

    /// <summary>
    /// Every failure goes out as error 50000 with SQLite's message unless a caller passes a number,
    /// where SQL Server gives each error its own number.
    /// </summary>
    bool Fail(TokenWriter w, string message, string procName, int number = 50000)
    {
        lastError = message;
        Console.Error.WriteLine($"SQL error{(procName != null ? " in " + procName : "")}: {message}");
        w.Error(number, message, procName);
        return false;
    }

    // Runs statement after statement; writes a result set per statement with columns and a DONE
    // (DONEINPROC in an RPC) per statement; on error writes ERROR and returns false.
    bool RunScript(string sql, Dictionary<string, object> args, TokenWriter w, bool inProc, string procName)
    {
        byte doneToken = (byte)(inProc ? 0xFF : 0xFD);
        string rest = sql;
        byte counted = 0x11;   // DONE_MORE | DONE_COUNT; SET NOCOUNT ON in a procedure leaves the count out
        while (true)
        {
            rest = rest.Substring(Blank.Match(rest).Length);
            if (rest.Length == 0) return true;
            Match m;
            if ((m = NoCount.Match(rest)).Success) { counted = (byte)(m.Groups[1].Value.ToUpperInvariant() == "ON" ? 0x01 : 0x11); rest = rest.Substring(m.Length); continue; }
            bool bulk = (m = BulkInsert.Match(rest)).Success;
            if (bulk || (m = XmlInsert.Match(rest)).Success)
            {
                rest = rest.Substring(m.Length);
                try
                {
                    if (!args.TryGetValue(m.Groups["param"].Value, out object value) || value == null)
                        throw new Exception($"parameter @{m.Groups["param"].Value} has no value");
                    long count = bulk ? RunBulkInsert(m, value.ToString()) : RunXmlInsert(m.Groups["table"].Value, value.ToString());
                    w.Done(doneToken, counted, 0xC3, count);
                }
                catch (Exception e) { return Fail(w, e.Message, procName); }
                continue;
            }
            if (raw.sqlite3_prepare_v2(db, rest, out sqlite3_stmt stmt, out string tail) != 0)
            {
                stmt?.Dispose();
                return Fail(w, raw.sqlite3_errmsg(db).utf8_to_string(), procName);
            }
            rest = tail ?? "";
            if (stmt == null || stmt.IsInvalid) continue;   // only a comment
            using (stmt)
                if (!RunStatement(stmt, args, w, doneToken, counted, procName)) return false;
        }
    }

    bool RunStatement(sqlite3_stmt stmt, Dictionary<string, object> args, TokenWriter w, byte doneToken, byte counted, string procName)
    {
        Bind(stmt, args);
        int columns = raw.sqlite3_column_count(stmt);
        var names = new string[columns];
        var declared = new string[columns];
        for (int i = 0; i < columns; i++)
        {
            names[i] = raw.sqlite3_column_name(stmt, i).utf8_to_string();
            declared[i] = raw.sqlite3_column_decltype(stmt, i).utf8_to_string();
        }
        var rows = new List<object[]>();
        int rc;
        while ((rc = raw.sqlite3_step(stmt)) == SQLITE_ROW)
            rows.Add(Enumerable.Range(0, columns).Select(i => ColumnValue(stmt, i)).ToArray());
        if (rc != SQLITE_DONE)
            return Fail(w, raw.sqlite3_errmsg(db).utf8_to_string(), procName);
        if (columns > 0)
        {
            WriteResult(names, declared, rows, w);
            w.Done(doneToken, counted, 0xC1, rows.Count);
            return true;
        }
        string verb = Regex.Match(raw.sqlite3_sql(stmt).utf8_to_string(), @"^\s*(\w+)").Groups[1].Value.ToUpperInvariant();
        ushort command = verb switch { "INSERT" or "REPLACE" => 0xC3, "UPDATE" => 0xC5, "DELETE" => 0xC4, _ => 0 };
        if (command != 0) w.Done(doneToken, counted, command, raw.sqlite3_changes(db));
        else w.Done(doneToken, 0x01, 0, 0);
        return true;
    }

    // Binds every parameter the statement names (@x, :x, $x); one not passed is NULL.
    static void Bind(sqlite3_stmt stmt, Dictionary<string, object> args)
    {
        int count = raw.sqlite3_bind_parameter_count(stmt);
        for (int i = 1; i <= count; i++)
        {
            string name = raw.sqlite3_bind_parameter_name(stmt, i).utf8_to_string();
            object v = null;
            if (name != null) args.TryGetValue(name.Substring(1), out v);
            switch (v)
            {
                case long l: raw.sqlite3_bind_int64(stmt, i, l); break;
                case string s: raw.sqlite3_bind_text(stmt, i, s); break;
                default: raw.sqlite3_bind_null(stmt, i); break;
            }
        }
    }

    // Chooses each column's TDS type (declared type first, else the values) and converts the values.
    static void WriteResult(string[] names, string[] declared, List<object[]> rows, TokenWriter w)
    {
        int n = names.Length;
        var kinds = new ColumnKind[n];
        var scales = new int[n];
        for (int i = 0; i < n; i++)
        {
            string d = (declared[i] ?? "").ToUpperInvariant();
            var values = rows.Select(r => r[i]).Where(v => v != null).ToList();
            // Any declared type containing INT, BIGINT included, becomes a 4-byte int column, so
            // TokenWriter.Row keeps only the low 32 bits of larger values. SQL Server sends bigint
            // as an 8-byte integer.
            if (d.Contains("INT")) kinds[i] = ColumnKind.Int;
            else if (d.Contains("BIT")) kinds[i] = ColumnKind.Bit;
            else if (d.Contains("DEC"))
            {
                kinds[i] = ColumnKind.Decimal;
                Match s = Regex.Match(d, @",\s*(\d+)\s*\)");
                scales[i] = s.Success ? int.Parse(s.Groups[1].Value) : 4;
            }
            else if (d.Contains("DATE")) kinds[i] = ColumnKind.DateTime;
            else if (d == "" && values.Count > 0 && values.All(v => v is long)) kinds[i] = ColumnKind.Int;
            else if (d == "" && values.Count > 0 && values.All(v => v is long or double)) kinds[i] = ColumnKind.Float;
            else kinds[i] = ColumnKind.Text;
        }
        w.ColMetadata(names, kinds, scales);
        foreach (object[] row in rows)
            w.Row(kinds, scales, row.Select((v, i) => v == null ? null : Convert(kinds[i], v)).ToArray());
    }

    static double? ToDouble(object v) => v switch
    {
        long l => l,
        double d => d,
        string s when double.TryParse(s, NumberStyles.Any, Inv, out double d) => d,
        _ => null,
    };

    static object Convert(ColumnKind kind, object v) => kind switch
    {
        ColumnKind.Int => v is long ? v : ToDouble(v) is double d ? (long)d : null,
        ColumnKind.Float => ToDouble(v),
        ColumnKind.Bit => ToDouble(v) is double x ? x != 0 : null,
        ColumnKind.Decimal => ToDouble(v) is double y && Math.Abs(y) < 1e20 ? Math.Round((decimal)y, 10) : null,
        ColumnKind.DateTime => v is string t && DateTime.TryParse(t, Inv, DateTimeStyles.None, out DateTime dt) ? dt : null,
        _ => System.Convert.ToString(v, Inv),
    };

    sqlite3_stmt Prepare(string sql)
    {
        if (raw.sqlite3_prepare_v2(db, sql, out sqlite3_stmt stmt) != 0) throw new Exception(raw.sqlite3_errmsg(db).utf8_to_string());
        return stmt;
    }

    List<string> TableColumns(string table)
    {
        using sqlite3_stmt stmt = Prepare($"SELECT * FROM {table} LIMIT 0");
        return Enumerable.Range(0, raw.sqlite3_column_count(stmt)).Select(i => raw.sqlite3_column_name(stmt, i).utf8_to_string()).ToList();
    }

    // Inserts one row of text values (null = NULL) into the named columns.
    void InsertRow(string table, List<string> columns, List<string> values)
    {
        using sqlite3_stmt stmt = Prepare($"INSERT INTO {table} (\"{string.Join("\", \"", columns)}\") VALUES ({string.Join(", ", columns.Select(c => "?"))})");
        for (int i = 0; i < values.Count; i++)
            if (values[i] == null) raw.sqlite3_bind_null(stmt, i + 1); else raw.sqlite3_bind_text(stmt, i + 1, values[i]);
        if (raw.sqlite3_step(stmt) != SQLITE_DONE) throw new Exception(raw.sqlite3_errmsg(db).utf8_to_string());
    }

    long InsertRows(string table, IEnumerable<(List<string> Columns, List<string> Values)> rows)
    {
        long count = 0;
        foreach (var row in rows) { InsertRow(table, row.Columns, row.Values); count++; }
        return count;
    }

    // BULK INSERT table FROM @file [WITH (FIRSTROW = n)]
    long RunBulkInsert(Match m, string path)
    {
        string table = m.Groups["table"].Value, options = m.Groups["options"].Value;
        Match first = Regex.Match(options, @"FIRSTROW\s*=\s*(\d+)", RegexOptions.IgnoreCase);
        List<string> columns = TableColumns(table);
        // Fields are always split on commas, honouring double quotes. SQL Server's BULK INSERT
        // defaults to tab as the field terminator and lets FIELDTERMINATOR and ROWTERMINATOR
        // change it, and those options are ignored here.
        var rows = File.ReadLines(path).Skip(first.Success ? int.Parse(first.Groups[1].Value) - 1 : 0)
            .Where(line => line.Trim().Length > 0)
            .Select(line => SplitFields(line))
            .Select(fields => (columns, columns.Select((c, i) => i < fields.Count && fields[i].Length > 0 ? fields[i] : null).ToList()));
        return InsertRows(table, rows);
    }

    // Splits on commas outside double quotes; the quotes around a field are dropped.
    static List<string> SplitFields(string line)
    {
        var fields = new List<string>();
        var field = new StringBuilder();
        bool quoted = false;
        for (int i = 0; i < line.Length; i++)
        {
            if (line[i] == '"')
            {
                if (quoted && i + 1 < line.Length && line[i + 1] == '"') { field.Append('"'); i++; }
                else quoted = !quoted;
            }
            else if (!quoted && line[i] == ',')
            {
                fields.Add(field.ToString());
                field.Clear();
            }
            else field.Append(line[i]);
        }
        fields.Add(field.ToString());
        return fields;
    }

    // XML INSERT table FROM @xml: every element whose children are all leaf elements is a row;
    // child element names match the table's columns ignoring case.
    long RunXmlInsert(string table, string xml)
    {
        if (!xml.TrimStart().StartsWith("<")) return 0;   // no document (a mode that does not use it passes e.g. 'NA')
        List<string> columns = TableColumns(table);
        var rows = new List<(List<string>, List<string>)>();
        foreach (XElement row in XDocument.Parse(xml).Descendants())
        {
            if (!row.HasElements || row.Elements().Any(c => c.HasElements)) continue;
            var names = new List<string>();
            var values = new List<string>();
            foreach (XElement cell in row.Elements())
            {
                string column = columns.FirstOrDefault(c => c.Equals(cell.Name.LocalName, StringComparison.OrdinalIgnoreCase));
                if (column == null) continue;
                names.Add(column);
                values.Add(cell.Value);
            }
            if (names.Count > 0) rows.Add((names, values));
        }
        return InsertRows(table, rows);
    }

    // A scalar function from functions/NAME.sql: a single SELECT, arguments bound as @a1, @a2, ...
    object CallFunction(string body, object[] args)
    {
        var named = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i < args.Length; i++) named["a" + (i + 1)] = args[i] is DBNull ? null : args[i];
        using sqlite3_stmt stmt = Prepare(body);
        Bind(stmt, named);
        return raw.sqlite3_step(stmt) == SQLITE_ROW && raw.sqlite3_column_count(stmt) > 0 ? ColumnValue(stmt, 0) : null;
    }

    static object ColumnValue(sqlite3_stmt stmt, int i) => raw.sqlite3_column_type(stmt, i) switch
    {
        raw.SQLITE_INTEGER => raw.sqlite3_column_int64(stmt, i),
        raw.SQLITE_FLOAT => raw.sqlite3_column_double(stmt, i),
        raw.SQLITE_TEXT => raw.sqlite3_column_text(stmt, i).utf8_to_string(),
        _ => null,
    };
}
