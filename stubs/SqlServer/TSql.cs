// Stand-in for SQL Server used by this project's tests and start script:
// rewrites the few T-SQL forms the project sends (batches and sp_executesql text) into SQLite.
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn;

public static class TSql
{
    static readonly (Regex, string)[] Simple =
    {
        (new Regex(@"\bdbo\.", RegexOptions.IgnoreCase), ""),
        (new Regex(@"\bisnull\s*\(", RegexOptions.IgnoreCase), "ifnull("),
        (new Regex(@"\blen\s*\(", RegexOptions.IgnoreCase), "length("),
        (new Regex(@"\bsubstring\s*\(", RegexOptions.IgnoreCase), "substr("),
        (new Regex(@"\bgetdate\s*\(\s*\)", RegexOptions.IgnoreCase), "datetime('now','localtime')"),
    };

    static readonly Regex PlusBefore = new(@"\+(?=\s*$)"), PlusAfter = new(@"^(\s*)\+");   // 'a' + b, b + 'a'
    // '12/14/2026 00:00:00' or '9/1/2026 12:00:00 AM' (a DateTime as invariant or en-US text, as SQL Server
    // reads it next to a datetime) -> '2026-12-14 00:00:00', '2026-09-01 00:00:00'
    static readonly Regex UsDate = new(@"^'(\d\d?)/(\d\d?)/(\d{4}) (\d\d?):(\d\d):(\d\d)(?: ([AP]M))?'$");

    public static string Rewrite(string sql)
    {
        var sb = new StringBuilder();
        int i = 0;
        while (i < sql.Length)
        {
            int q = sql.IndexOf('\'', i);
            string code = sql.Substring(i, (q < 0 ? sql.Length : q) - i);
            foreach (var (regex, replacement) in Simple)
                code = regex.Replace(code, replacement);
            if (q >= 0) code = PlusBefore.Replace(code, "||");
            if (i > 0) code = PlusAfter.Replace(code, "$1||");
            sb.Append(code);
            if (q < 0) break;
            int end = QuoteEnd(sql, q);
            sb.Append(UsDate.Replace(sql.Substring(q, end - q), IsoDate));
            i = end;
        }
        sql = RewriteConvert(sb.ToString());
        return RewriteTop(sql);
    }

    static string IsoDate(Match m)
    {
        int hour = int.Parse(m.Groups[4].Value) % (m.Groups[7].Success ? 12 : 24) + (m.Groups[7].Value == "PM" ? 12 : 0);
        return $"'{m.Groups[3].Value}-{int.Parse(m.Groups[1].Value):00}-{int.Parse(m.Groups[2].Value):00} {hour:00}:{m.Groups[5].Value}:{m.Groups[6].Value}'";
    }

    // Index just past the literal starting at 'at' ('' inside is an escape).
    static int QuoteEnd(string s, int at)
    {
        int i = at + 1;
        while (i < s.Length)
        {
            if (s[i] == '\'')
            {
                if (i + 1 < s.Length && s[i + 1] == '\'') { i += 2; continue; }
                return i + 1;
            }
            i++;
        }
        return s.Length;
    }

    // true for each character inside a literal
    static bool[] Mask(string s)
    {
        var mask = new bool[s.Length + 1];
        for (int i = 0; i < s.Length; i++)
            if (s[i] == '\'')
            {
                int end = QuoteEnd(s, i);
                for (int j = i; j < end; j++) mask[j] = true;
                i = end - 1;
            }
        return mask;
    }

    static Match LastUnmasked(Regex regex, string s, bool[] mask) =>
        regex.Matches(s).LastOrDefault(m => !mask[m.Index]);

    // From just after an opening paren (or any point), the index of the ')' closing the current level,
    // or the end of the text.
    static int LevelEnd(string s, int from, bool[] mask)
    {
        int depth = 0;
        for (int i = from; i < s.Length; i++)
        {
            if (mask[i]) continue;
            if (s[i] == '(') depth++;
            else if (s[i] == ')') { if (depth == 0) return i; depth--; }
        }
        return s.Length;
    }

    static readonly Regex ConvertCall = new(@"\bconvert\s*\(", RegexOptions.IgnoreCase);

    static string RewriteConvert(string s)
    {
        while (true)
        {
            bool[] mask = Mask(s);
            Match m = LastUnmasked(ConvertCall, s, mask);
            if (m == null) return s;
            int open = m.Index + m.Length - 1, close = LevelEnd(s, open + 1, mask);
            var args = new List<string>();
            int depth = 0, start = open + 1;
            for (int i = open + 1; i < close; i++)
            {
                if (mask[i]) continue;
                if (s[i] == '(') depth++;
                else if (s[i] == ')') depth--;
                else if (s[i] == ',' && depth == 0) { args.Add(s.Substring(start, i - start).Trim()); start = i + 1; }
            }
            args.Add(s.Substring(start, close - start).Trim());
            s = s.Substring(0, m.Index) + ConvertExpression(args) + s.Substring(Math.Min(close + 1, s.Length));
        }
    }

    // CONVERT(varchar(n), d, 106) -> 'dd Mon yyyy'; CONVERT(varchar[(n)], x) -> CAST(x AS TEXT)
    static string ConvertExpression(List<string> args)
    {
        string type = args[0], e = args[1];
        string text = args.Count > 2 && args[2] == "106"
            ? $"(strftime('%d', {e}) || ' ' || substr('JanFebMarAprMayJunJulAugSepOctNovDec', strftime('%m', {e}) * 3 - 2, 3) || ' ' || strftime('%Y', {e}))"
            : $"CAST({e} AS TEXT)";
        Match length = Regex.Match(type, @"\(\s*(\d+)\s*\)");
        return length.Success ? $"substr({text}, 1, {length.Groups[1].Value})" : text;
    }

    static readonly Regex TopClause = new(@"\bselect\s+top\s+(\d+)\s*", RegexOptions.IgnoreCase);

    // select top n ... [ ) | end ]  ->  select ... LIMIT n
    static string RewriteTop(string s)
    {
        while (true)
        {
            bool[] mask = Mask(s);
            Match m = LastUnmasked(TopClause, s, mask);
            if (m == null) return s;
            int end = LevelEnd(s, m.Index + m.Length, mask);
            s = s.Substring(0, m.Index) + "select " + s.Substring(m.Index + m.Length, end - m.Index - m.Length).TrimEnd()
                + " LIMIT " + m.Groups[1].Value + s.Substring(end);
        }
    }
}
