// Stand-in for the HR system's SQL Server: rewrites the T-SQL the service sends into SQLite statements.
using System.Text;

namespace SqlServerStub;

enum K { Ws, Str, Id, QId, Num, Par, P }

class Tok
{
    public K Kind; public string T;
    public Tok(K k, string t) { Kind = k; T = t; }
    public bool Is(string s) => (Kind == K.Id || Kind == K.P) && string.Equals(T, s, StringComparison.OrdinalIgnoreCase);
    public bool Name => Kind == K.Id || Kind == K.QId;
}

/// <summary>Rewrites only the T-SQL constructs that the project's SQL uses.</summary>
static class Sql
{
    static readonly Dictionary<string, string> Schemas = new(StringComparer.OrdinalIgnoreCase)
    { ["KD"] = "KD", ["dbo"] = "dbo", ["SSCommon"] = "SSCommon", ["HM"] = "HM", ["INFORMATION_SCHEMA"] = "INFORMATION_SCHEMA", ["sys"] = "sys" };
    static readonly HashSet<string> Types = new(StringComparer.OrdinalIgnoreCase)
    { "int", "bigint", "smallint", "tinyint", "bit", "float", "real", "decimal", "numeric", "money", "date", "datetime", "datetime2", "smalldatetime",
      "uniqueidentifier", "varchar", "nvarchar", "char", "nchar", "text", "ntext", "varbinary", "sysname" };
    const string Day = "'%Y-%m-%d 00:00:00.000', ";

    public static List<Tok> Lex(string s)
    {
        var r = new List<Tok>(); int i = 0;
        while (i < s.Length)
        {
            char c = s[i]; int j = i + 1;
            if (char.IsWhiteSpace(c)) { while (j < s.Length && char.IsWhiteSpace(s[j])) j++; r.Add(new Tok(K.Ws, s[i..j])); }
            else if (c == '-' && j < s.Length && s[j] == '-') { while (j < s.Length && s[j] != '\n') j++; r.Add(new Tok(K.Ws, " ")); }
            else if (c == '/' && j < s.Length && s[j] == '*') { j = s.IndexOf("*/", j + 1); j = j < 0 ? s.Length : j + 2; r.Add(new Tok(K.Ws, " ")); }
            else if (c == '\'' || (c is 'N' or 'n' && j < s.Length && s[j] == '\''))
            {
                if (c != '\'') j++;
                var b = new StringBuilder("'");
                while (j < s.Length) { if (s[j] == '\'') { if (j + 1 < s.Length && s[j + 1] == '\'') { b.Append("''"); j += 2; continue; } j++; break; } b.Append(s[j++]); }
                r.Add(new Tok(K.Str, b.Append('\'').ToString()));
            }
            else if (c == '[' || c == '"')
            {
                char e = c == '[' ? ']' : '"'; var b = new StringBuilder();
                while (j < s.Length) { if (s[j] == e) { if (j + 1 < s.Length && s[j + 1] == e) { b.Append(e); j += 2; continue; } j++; break; } b.Append(s[j++]); }
                r.Add(new Tok(K.QId, b.ToString()));
            }
            else if (char.IsDigit(c) || (c == '.' && j < s.Length && char.IsDigit(s[j]))) { while (j < s.Length && (char.IsLetterOrDigit(s[j]) || s[j] == '.')) j++; r.Add(new Tok(K.Num, s[i..j])); }
            else if (char.IsLetter(c) || c is '_' or '@' or '#')
            {
                while (j < s.Length && (char.IsLetterOrDigit(s[j]) || s[j] is '_' or '@' or '#' or '$')) j++;
                r.Add(c == '@' ? new Tok(K.Par, s[i..j].ToLowerInvariant()) : new Tok(K.Id, s[i..j]));
            }
            else
            {
                if (j < s.Length && ((c is '<' or '>' or '!' && s[j] == '=') || (c == '<' && s[j] == '>') || (c == '|' && s[j] == '|'))) j++;
                r.Add(new Tok(K.P, s[i..j]));
            }
            i = j;
        }
        return r;
    }

    /// <summary>Splits a batch on top-level ';' and rewrites each statement; cols gives a table's columns (for triggers).</summary>
    public static List<string> Rewrite(string batch, Func<string, List<string>> cols)
    {
        var outp = new List<string>();
        foreach (var st in Split(Mangle(Lex(batch))))
            Statement(st, cols, outp);
        return outp;
    }

    static List<Tok> Mangle(List<Tok> t)
    {
        var r = new List<Tok>();
        for (int i = 0; i < t.Count; i++)
        {
            bool prevDot = r.Count > 0 && r[^1].T == ".";
            // A three-part Kadry name keeps only the object, so the schema in the middle is lost
            // and Kadry.dbo.T and Kadry.KD.T become the same table, which SQL Server keeps apart.
            if (!prevDot && t[i].Name && i + 4 < t.Count && t[i].T.Equals("Kadry", StringComparison.OrdinalIgnoreCase)
                && t[i + 1].T == "." && t[i + 2].Name && t[i + 3].T == "." && t[i + 4].Name)
            { r.Add(new Tok(K.QId, "Kadry." + t[i + 4].T)); i += 4; }
            else if (!prevDot && t[i].Name && i + 2 < t.Count && Schemas.TryGetValue(t[i].T, out var sch) && t[i + 1].T == "." && t[i + 2].Name)
            { r.Add(new Tok(K.QId, sch + "." + t[i + 2].T)); i += 2; }
            else r.Add(t[i]);
        }
        return r;
    }

    static List<List<Tok>> Split(List<Tok> t)
    {
        var r = new List<List<Tok>>(); var cur = new List<Tok>(); int blk = 0, par = 0;
        foreach (var x in t)
        {
            if (x.Is("BEGIN") || x.Is("CASE")) blk++;
            else if (x.Is("END")) blk--;
            else if (x.T == "(" && x.Kind == K.P) par++;
            else if (x.T == ")" && x.Kind == K.P) par--;
            if (x.Kind == K.P && x.T == ";" && blk <= 0 && par <= 0) { r.Add(cur); cur = new List<Tok>(); continue; }
            cur.Add(x);
        }
        r.Add(cur);
        return r.Select(Trim).Where(l => l.Count > 0).ToList();
    }

    static List<Tok> Trim(List<Tok> l)
    {
        int a = 0, b = l.Count;
        while (a < b && l[a].Kind == K.Ws) a++;
        while (b > a && l[b - 1].Kind == K.Ws) b--;
        return l.GetRange(a, b - a);
    }

    static string Text(IEnumerable<Tok> t)
    {
        var b = new StringBuilder();
        foreach (var x in t) b.Append(x.Kind == K.QId ? "\"" + x.T.Replace("\"", "\"\"") + "\"" : x.T);
        return b.ToString();
    }

    static int Next(List<Tok> t, int i) { i++; while (i < t.Count && t[i].Kind == K.Ws) i++; return i; }
    static int Prev(List<Tok> t, int i) { i--; while (i >= 0 && t[i].Kind == K.Ws) i--; return i; }
    static Tok At(List<Tok> t, int i) => i >= 0 && i < t.Count ? t[i] : new Tok(K.Ws, "");
    static int Close(List<Tok> t, int open)
    {
        int d = 0;
        for (int i = open; i < t.Count; i++)
        {
            if (t[i].Kind != K.P) continue;
            if (t[i].T == "(") d++; else if (t[i].T == ")" && --d == 0) return i;
        }
        return t.Count;
    }
    static void Blank(List<Tok> t, int a, int b) { for (int i = a; i <= b && i < t.Count; i++) { t[i].Kind = K.Ws; t[i].T = i == a ? " " : ""; } }

    static void Statement(List<Tok> t, Func<string, List<string>> cols, List<string> outp)
    {
        var sig = t.Where(x => x.Kind != K.Ws).ToList();
        var w0 = sig[0]; var w1 = sig.Count > 1 ? sig[1] : new Tok(K.Ws, "");
        // These SET statements are dropped without effect, so for example SET NOCOUNT ON still
        // leaves row counts in every DONE token, unlike SQL Server.
        if (w0.Is("SET") && w1.Kind == K.Id && !w1.Is("ROWCOUNT")) return;                      // SET DATEFORMAT ymd etc.
        // DISABLE TRIGGER is dropped as well, so triggers stay active, unlike SQL Server.
        if (w0.Is("ALTER") && w1.Is("TABLE") && sig.Any(x => x.Is("TRIGGER"))) return;           // ENABLE TRIGGER
        Expressions(t);
        bool alter = w0.Is("ALTER");
        if ((w0.Is("CREATE") || alter) && w1.Is("TRIGGER")) { Trigger(t, cols, outp); return; }
        if ((w0.Is("CREATE") || alter) && w1.Is("VIEW"))
        {
            if (alter) { outp.Add("DROP VIEW IF EXISTS " + Text(new[] { sig[2] })); w0.T = "CREATE"; }
        }
        else if (w0.Is("CREATE") && w1.Is("TABLE")) CreateTable(t);
        outp.Add(Text(t));
    }

    static void Expressions(List<Tok> t)
    {
        for (int i = 0; i < t.Count; i++)
        {
            var x = t[i]; int n = Next(t, i);
            if (x.Is("TOP") && At(t, Prev(t, i)) is var pv && (pv.Is("SELECT") || pv.Is("DISTINCT")))
            {
                int e = n; string cnt;
                if (At(t, n).T == "(") { e = Close(t, n); cnt = Text(t.GetRange(n + 1, e - n - 1)).Trim(); } else cnt = t[n].T;
                Blank(t, i, e);
                int d = 0, k = e + 1;
                for (; k < t.Count; k++)
                {
                    if (t[k].Kind != K.P) continue;
                    if (t[k].T == "(") d++; else if (t[k].T == ")" && --d < 0) break;
                }
                t.Insert(k, new Tok(K.Ws, " LIMIT " + cnt + " "));
            }
            else if (x.Is("ISNULL") && At(t, n).T == "(") x.T = "ifnull";
            else if (x.Is("CURRENT_TIMESTAMP")) x.T = "getdate()";
            else if (x.Is("CAST") && At(t, n).T == "(")
            {
                int c = Close(t, n), p = Prev(t, c), a = Prev(t, p);
                // CAST to DATE yields text with a midnight time here, not a date value as in SQL
                // Server.
                if (At(t, p).Is("DATE") && At(t, a).Is("AS")) { x.T = "strftime"; Blank(t, a, p); t.Insert(n + 1, new Tok(K.Ws, Day)); }
            }
            else if (x.Is("CONVERT") && At(t, n).T == "(")
            {
                int c = Close(t, n), d = 0; var commas = new List<int>();
                for (int k = n + 1; k < c; k++)
                    if (t[k].T == "(" && t[k].Kind == K.P) d++; else if (t[k].T == ")" && t[k].Kind == K.P) d--; else if (t[k].T == "," && d == 0) commas.Add(k);
                // Only style 112 is rewritten, and the target type is dropped, so the result is
                // always text of the form yyyy-mm-dd 00:00:00.000, whereas SQL Server returns the
                // named type.
                if (commas.Count == 2 && Text(t.GetRange(commas[1] + 1, c - commas[1] - 1)).Trim() == "112")
                { x.T = "strftime"; Blank(t, commas[1], c - 1); Blank(t, n + 1, commas[0]); t.Insert(n + 1, new Tok(K.Ws, Day)); }
            }
            else if (x.Kind == K.P && x.T == "+" && (At(t, Prev(t, i)).Kind == K.Str || At(t, n).Kind == K.Str)) x.T = "||";
            else if (x.Is("FOR") && At(t, n).Is("XML")) ForXml(t, i);
        }
        for (int i = 0; i < t.Count; i++) if (t[i].Is("SELECT")) AliasEq(t, i);
    }

    // (SELECT e AS [text()] FROM ... FOR XML PATH('')) -> (SELECT group_concat(e, '') FROM ...)
    static void ForXml(List<Tok> t, int f)
    {
        int p = Next(t, Next(t, f)), c = Close(t, p);
        Blank(t, f, c);
        int d = 0, o = f;
        for (; o >= 0; o--)
            if (t[o].Kind == K.P && t[o].T == ")") d++; else if (t[o].Kind == K.P && t[o].T == "(" && d-- == 0) break;
        int s = Next(t, o);
        if (!At(t, s).Is("SELECT")) return;
        t[s].T = "SELECT group_concat(";
        for (int k = s; k < f; k++)
            if (t[k].Kind == K.QId && t[k].T == "text()") { int a = Prev(t, k); Blank(t, a, k); t[a].T = ", '')"; break; }
    }

    // SELECT ..., name = expr, ... FROM  ->  expr AS name
    static void AliasEq(List<Tok> t, int s)
    {
        int d = 0, start = Next(t, s);
        for (int k = start; k < t.Count; k++)
        {
            var x = t[k];
            if (x.Kind == K.P && x.T == "(") d++;
            else if (x.Kind == K.P && x.T == ")") { if (--d < 0) return; }
            else if (d == 0 && (x.Is("FROM") || x.Is("UNION"))) return;
            else if (d == 0 && x.Kind == K.P && x.T == ",") start = Next(t, k);
            else if (d == 0 && k == start && x.Name && At(t, Next(t, k)).T == "=")
            {
                int eq = Next(t, k), e = eq + 1, dd = 0;
                for (; e < t.Count; e++)
                {
                    if (t[e].Kind == K.P && t[e].T == "(") dd++;
                    else if (t[e].Kind == K.P && t[e].T == ")") { if (--dd < 0) break; }
                    else if (dd == 0 && (t[e].T == "," || t[e].Is("FROM"))) break;
                }
                var name = Text(new[] { x });
                Blank(t, k, eq);
                t.Insert(Prev(t, e) + 1, new Tok(K.Ws, " AS " + name));
            }
        }
    }

    static void CreateTable(List<Tok> t)
    {
        for (int i = 0; i < t.Count; i++)
        {
            var x = t[i];
            if (x.Is("ON") && At(t, Next(t, i)) is var p && p.Name && p.T.Equals("PRIMARY", StringComparison.OrdinalIgnoreCase)) Blank(t, i, Next(t, i));
            else if (x.Is("CLUSTERED") || x.Is("NONCLUSTERED")) Blank(t, i, i);
            else if (x.Is("WITH") && At(t, Next(t, i)).T == "(") Blank(t, i, Close(t, Next(t, i)));
            else if (x.Name && Types.Contains(x.T) && At(t, Prev(t, i)).Name)
            {
                x.Kind = K.Id;
                if (!x.T.Contains("char", StringComparison.OrdinalIgnoreCase)) continue;
                int e = Next(t, i);
                if (At(t, e).T == "(") e = Close(t, e); else e = i;
                if (e < t.Count) t[e].T += " COLLATE NOCASE";
            }
        }
    }

    // [CREATE|ALTER] TRIGGER n ON tbl AFTER ev AS BEGIN s1 s2 END -> SQLite row trigger with NEW/OLD
    static void Trigger(List<Tok> t, Func<string, List<string>> cols, List<string> outp)
    {
        var sig = t.Where(x => x.Kind != K.Ws).ToList();
        // Only the first event after AFTER is read, so AFTER INSERT, UPDATE gives an insert-only
        // trigger in this stub, while SQL Server fires on each listed event.
        var name = Text(new[] { sig[2] }); var tbl = sig[4]; var ev = sig[6].T.ToUpperInvariant();
        int b = t.FindIndex(x => x.Is("BEGIN")), e = t.FindLastIndex(x => x.Is("END"));
        var body = t.GetRange(b + 1, e - b - 1);
        var c = cols(tbl.T);
        var stmts = new List<string>(); var cur = new List<Tok>(); int d = 0;
        for (int i = 0; i < body.Count; i++)
        {
            var x = body[i];
            if (x.Kind == K.P && x.T == "(") d++; else if (x.Kind == K.P && x.T == ")") d--;
            if (d == 0 && (x.Is("INSERT") || x.Is("DELETE") || x.Is("UPDATE") || x.T == ";") && cur.Any(y => y.Kind != K.Ws))
            { stmts.Add(Text(Trim(cur))); cur = new List<Tok>(); }
            if (x.T == ";") continue;
            if ((x.Is("inserted") || x.Is("deleted")) && At(body, Prev(body, i)).Is("FROM"))
            {
                var src = x.Is("inserted") ? "NEW" : "OLD";
                x.Kind = K.Id; x.T = "(SELECT " + string.Join(", ", c.Select(n => $"{src}.\"{n}\" AS \"{n}\"")) + ") AS " + x.T;
            }
            cur.Add(x);
        }
        if (cur.Any(y => y.Kind != K.Ws)) stmts.Add(Text(Trim(cur)));
        outp.Add("DROP TRIGGER IF EXISTS " + name);
        // SQLite fires this once per row, with inserted or deleted holding that one row, while a
        // SQL Server trigger fires once per statement with all affected rows, so a body that
        // counts or aggregates those rows can give other results.
        outp.Add($"CREATE TRIGGER {name} AFTER {ev} ON {Text(new[] { tbl })} FOR EACH ROW BEGIN {string.Join("; ", stmts)}; END");
    }
}
