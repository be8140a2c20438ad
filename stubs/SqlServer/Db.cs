// Stand-in for the HR system's SQL Server: runs the rewritten statements on the SQLite file.
using Microsoft.Data.Sqlite;

namespace SqlServerStub;

/// <summary>One SQLite connection for one TDS connection.</summary>
class Db : IDisposable
{
    readonly SqliteConnection c;
    static readonly bool Trace = Environment.GetEnvironmentVariable("SQLSTUB_TRACE") == "1";

    public Db(string file)
    {
        c = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file, Pooling = false, DefaultTimeout = 60 }.ToString());
        c.Open();
        // SQL Server's default collation compares case-insensitively, Polish letters too
        c.CreateCollation("NOCASE", (a, b) => string.Compare(a, b, StringComparison.OrdinalIgnoreCase));
        c.CreateFunction("getdate", () => Val.Canon(DateTime.Now), false);
        Run("PRAGMA busy_timeout = 60000");
    }

    public void Run(string sql) { using var cmd = c.CreateCommand(); cmd.CommandText = sql; cmd.ExecuteNonQuery(); }

    List<string> Columns(string table)
    {
        var r = new List<string>();
        using var cmd = c.CreateCommand();
        cmd.CommandText = "SELECT name FROM pragma_table_info($t)"; cmd.Parameters.AddWithValue("$t", table);
        using var rd = cmd.ExecuteReader();
        while (rd.Read()) r.Add(rd.GetString(0));
        return r;
    }

    /// <summary>Runs a batch and writes its result sets, row counts or error as TDS tokens.</summary>
    public void Execute(string batch, Dictionary<string, object> pars, TokenWriter w)
    {
        List<string> stmts;
        try { stmts = Sql.Rewrite(batch, Columns); }
        catch (Exception e) { Fail(w, "Incorrect syntax: " + e.Message, 102); return; }
        if (Trace) foreach (var st in stmts) Console.Error.WriteLine("sql: " + st);
        if (stmts.Count == 0) { w.Done(0, 0, 0); return; }
        // An error ends the whole batch here, so later statements never run, whereas SQL Server
        // lets a batch go on after most statement-level errors; the error number is 50000 plus the
        // SQLite code instead of SQL Server's own number.
        for (int s = 0; s < stmts.Count; s++)
        {
            int more = s < stmts.Count - 1 ? 1 : 0;
            try
            {
                using var cmd = c.CreateCommand();
                cmd.CommandText = stmts[s];
                foreach (var (k, v) in pars)
                    if (stmts[s].Contains(k, StringComparison.OrdinalIgnoreCase)) cmd.Parameters.AddWithValue(k, v ?? DBNull.Value);
                using var rd = cmd.ExecuteReader();
                if (rd.FieldCount == 0) { rd.Close(); w.Done(0x10 | more, 0, rd.RecordsAffected < 0 ? 0 : rd.RecordsAffected); continue; }
                var names = new string[rd.FieldCount]; var decl = new string[rd.FieldCount];
                var rows = new List<object[]>();
                for (int i = 0; i < names.Length; i++) names[i] = rd.GetName(i);
                bool first = true;
                while (rd.Read())
                {
                    if (first) for (int i = 0; i < names.Length; i++) decl[i] = rd.GetDataTypeName(i);
                    first = false;
                    var row = new object[names.Length]; rd.GetValues(row); rows.Add(row);
                }
                var types = new Ty[names.Length];
                for (int i = 0; i < types.Length; i++)
                    types[i] = Val.Type(decl[i] is "INTEGER" or "REAL" or "TEXT" or "BLOB" ? null : decl[i], rows, i);
                w.ColMeta(names, types);
                foreach (var row in rows)
                {
                    w.B(0xD1);
                    for (int i = 0; i < types.Length; i++) w.Value(types[i], row[i]);
                }
                w.Done(0x10 | more, 0xC1, rows.Count);
            }
            catch (SqliteException e) { Fail(w, e.Message, 50000 + e.SqliteErrorCode); return; }
            catch (Exception e) { Fail(w, e.Message, 50000); return; }
        }
    }

    static void Fail(TokenWriter w, string msg, int number)
    {
        Console.Error.WriteLine("error: " + msg);
        w.Error(number, 16, msg); w.Done(0x02, 0, 0);
    }

    public void Dispose() => c.Dispose();
}
