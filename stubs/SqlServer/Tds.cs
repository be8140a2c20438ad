// Stand-in for the HR system's SQL Server: TDS 7.x packets, tokens, parameter and value encoding.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStub;

/// <summary>Column types sent to the client.</summary>
enum Ty { I2, I4, I8, F8, Bit, Dt, Guid, Str, Max }

/// <summary>Builds a TDS token stream (little endian).</summary>
class TokenWriter
{
    public readonly MemoryStream M = new();
    public void B(int v) => M.WriteByte((byte)v);
    public void U16(int v) { B(v); B(v >> 8); }
    public void U32(long v) { U16((int)(v & 0xFFFF)); U16((int)(v >> 16)); }
    public void U64(long v) { U32(v & 0xFFFFFFFF); U32(v >> 32); }
    public void Bytes(byte[] b) => M.Write(b, 0, b.Length);
    public void Uc(string s) => Bytes(Encoding.Unicode.GetBytes(s));
    public void BVar(string s) { s ??= ""; if (s.Length > 128) s = s[..128]; B(s.Length); Uc(s); }
    public void UsVar(string s) { U16(s.Length); Uc(s); }
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    public void Done(int status, int cmd, long count) { B(0xFD); U16(status); U16(cmd); U64(count); }

    public void Error(int number, int cls, string msg, int state = 1)
    {
        var t = new TokenWriter();
        // The server name is always KIP and the line number always 1, unlike SQL Server, which
        // reports its own name and the failing line.
        t.U32(number); t.B(state); t.B(cls); t.UsVar(msg); t.BVar("KIP"); t.BVar(""); t.U32(1);
        B(0xAA); U16((int)t.M.Length); Bytes(t.M.ToArray());
    }

    public void EnvStr(int type, string nw, string old)
    {
        var t = new TokenWriter(); t.B(type); t.BVar(nw); t.BVar(old);
        B(0xE3); U16((int)t.M.Length); Bytes(t.M.ToArray());
    }

    public void ColMeta(string[] names, Ty[] types)
    {
        B(0x81); U16(names.Length);
        for (int i = 0; i < names.Length; i++)
        {
            // Every column is flagged nullable with user type 0, whatever the column really
            // allows.
            U32(0); U16(1);
            switch (types[i])
            {
                case Ty.I2: B(0x26); B(2); break;
                case Ty.I4: B(0x26); B(4); break;
                case Ty.I8: B(0x26); B(8); break;
                // decimal, numeric and money columns go out as float, unlike SQL Server, which
                // sends its decimal and money types.
                case Ty.F8: B(0x6D); B(8); break;
                case Ty.Bit: B(0x68); B(1); break;
                // date, datetime2 and smalldatetime columns all go out as the 8-byte datetime type
                // rather than their own types.
                case Ty.Dt: B(0x6F); B(8); break;
                case Ty.Guid: B(0x24); B(16); break;
                default: B(0xE7); U16(types[i] == Ty.Max ? 0xFFFF : 8000); Bytes(Collation); break;
            }
            BVar(names[i]);
        }
    }

    public void Value(Ty t, object v)
    {
        bool nul = v == null || v is DBNull;
        switch (t)
        {
            case Ty.I2: if (nul) B(0); else { B(2); U16((int)Val.Long(v)); } break;
            case Ty.I4: if (nul) B(0); else { B(4); U32(Val.Long(v)); } break;
            case Ty.I8: if (nul) B(0); else { B(8); U64(Val.Long(v)); } break;
            case Ty.F8: if (nul) B(0); else { B(8); Bytes(BitConverter.GetBytes(Val.Dbl(v))); } break;
            case Ty.Bit: if (nul) B(0); else { B(1); B(Val.Long(v) != 0 ? 1 : 0); } break;
            case Ty.Dt:
                if (nul) B(0);
                else
                {
                    var d = Val.Date(v); var day = d.Date; long ms = (long)Math.Round((d - day).TotalMilliseconds);
                    B(8); U32((long)(day - new DateTime(1900, 1, 1)).TotalDays); U32((ms * 3 + 5) / 10);
                }
                break;
            case Ty.Guid: if (nul) B(0); else { B(16); Bytes(Guid.Parse(Val.Str(v)).ToByteArray()); } break;
            case Ty.Max:
                if (nul) { U64(-1); break; }
                var b = Encoding.Unicode.GetBytes(Val.Str(v)); U64(b.Length);
                if (b.Length > 0) { U32(b.Length); Bytes(b); }
                U32(0); break;
            default:
                if (nul) U16(0xFFFF); else { var s = Val.Str(v); U16(s.Length * 2); Uc(s); }
                break;
        }
    }
}

/// <summary>Conversions between SQLite values, canonical text and client values.</summary>
static class Val
{
    public const string DtFmt = "yyyy-MM-dd HH:mm:ss.fff";
    static readonly Regex DateRx = new(@"^\d{4}-\d{2}-\d{2}([ T]\d{2}:\d{2}(:\d{2}(\.\d{1,7})?)?)?$");
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public static long Long(object v) => v switch
    {
        long l => l, int i => i, double d => (long)d, bool b => b ? 1 : 0,
        string s => s.Equals("true", StringComparison.OrdinalIgnoreCase) ? 1 : s.Equals("false", StringComparison.OrdinalIgnoreCase) ? 0 : long.Parse(s, Inv),
        _ => Convert.ToInt64(v, Inv)
    };
    public static double Dbl(object v) => v is string s ? double.Parse(s, Inv) : Convert.ToDouble(v, Inv);
    public static string Str(object v) => v switch { string s => s, double d => d.ToString("R", Inv), byte[] b => Convert.ToHexString(b), _ => Convert.ToString(v, Inv) };
    public static bool IsDate(object v) => v is string s && DateRx.IsMatch(s);
    public static DateTime Date(object v) => v is string s ? DateTime.Parse(s, Inv, DateTimeStyles.AllowWhiteSpaces) : throw new FormatException("not a date: " + v);
    /// <summary>Canonical text of a datetime, rounded to SQL Server's 1/300 s.</summary>
    public static string Canon(DateTime d)
    {
        var day = d.Date; long ticks300 = (long)Math.Round((d - day).TotalMilliseconds * 0.3);
        return day.AddMilliseconds(Math.Round(ticks300 / 0.3)).ToString(DtFmt, Inv);
    }

    /// <summary>The TDS type for a column: from its declared type, else from its values.</summary>
    public static Ty Type(string decl, List<object[]> rows, int c)
    {
        var vals = rows.Select(r => r[c]).Where(v => v != null && v is not DBNull).ToList();
        Ty? t = (decl ?? "").ToLowerInvariant() switch
        {
            "int" => Ty.I4, "smallint" or "tinyint" => Ty.I2, "bigint" => Ty.I8, "bit" => Ty.Bit,
            "float" or "double" or "decimal" or "numeric" or "money" => Ty.F8,
            "date" or "datetime" or "datetime2" or "smalldatetime" => Ty.Dt, "uniqueidentifier" => Ty.Guid,
            "varchar" or "nvarchar" or "char" or "nchar" or "text" or "ntext" or "sysname" => Ty.Str,
            _ => null
        };
        if (t == null)
        {
            // A column with no non-null values, such as one from an empty result, is sent as
            // nvarchar, while SQL Server would send its declared type.
            if (vals.Count == 0) t = Ty.Str;
            else if (vals.All(v => v is long)) t = vals.All(v => (long)v is >= int.MinValue and <= int.MaxValue) ? Ty.I4 : Ty.I8;
            else if (vals.All(v => v is long or double)) t = Ty.F8;
            else if (vals.All(IsDate)) t = Ty.Dt;
            else t = Ty.Str;
        }
        if (t == Ty.Str) return vals.Any(v => Str(v).Length > 4000) ? Ty.Max : Ty.Str;
        try { var w = new TokenWriter(); foreach (var v in vals) w.Value(t.Value, v); return t.Value; }
        catch (Exception) { return Ty.Str; }
    }
}

/// <summary>Reads the parameters of an RPC sp_executesql call.</summary>
class RpcReader
{
    readonly byte[] d; int p;
    public RpcReader(byte[] data, int pos) { d = data; p = pos; }
    public bool More => p < d.Length;
    int B() => d[p++];
    int U16() { int v = d[p] | d[p + 1] << 8; p += 2; return v; }
    uint U32() { uint v = BitConverter.ToUInt32(d, p); p += 4; return v; }
    string Uc(int chars) { var s = Encoding.Unicode.GetString(d, p, chars * 2); p += chars * 2; return s; }
    byte[] Take(int n) { var b = d[p..(p + n)]; p += n; return b; }

    public string ProcName()
    {
        int n = U16();
        // Only procedure ID 10 is known by number; any other ID becomes ?, which the caller then
        // rejects.
        var name = n == 0xFFFF ? (U16() == 10 ? "sp_executesql" : "?") : Uc(n);
        U16();
        return name;
    }

    /// <summary>One parameter: name and a value ready to bind to SQLite.</summary>
    public (string, object) Param()
    {
        // The status byte is discarded, so output parameters are never sent back, whereas SQL
        // Server returns them after the call.
        var name = Uc(B()); B();
        int type = B();
        switch (type)
        {
            case 0x30: return (name, (long)B());
            case 0x32: return (name, (long)B());
            case 0x34: return (name, (long)(short)U16());
            case 0x38: return (name, (long)(int)U32());
            case 0x7F: return (name, BitConverter.ToInt64(Take(8)));
            case 0x3E: return (name, BitConverter.ToDouble(Take(8)));
            case 0x3D: return (name, DateTimeVal(Take(8)));
            case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x24:
                {
                    B(); int len = B(); if (len == 0) return (name, DBNull.Value);
                    var b = Take(len);
                    return (name, type switch
                    {
                        0x26 => len switch { 1 => b[0], 2 => BitConverter.ToInt16(b), 4 => BitConverter.ToInt32(b), _ => BitConverter.ToInt64(b) },
                        0x68 => (object)(long)b[0],
                        0x6D => len == 4 ? BitConverter.ToSingle(b) : BitConverter.ToDouble(b),
                        0x6F => DateTimeVal(b),
                        _ => new Guid(b).ToString()
                    });
                }
            case 0x6A: case 0x6C:
                {
                    B(); B(); int scale = B(); int len = B(); if (len == 0) return (name, DBNull.Value);
                    int sign = B(); var m = new System.Numerics.BigInteger(Take(len - 1), true);
                    // decimal and numeric values become double here, so digits beyond double
                    // precision are lost.
                    return (name, (double)m / Math.Pow(10, scale) * (sign == 1 ? 1 : -1));
                }
            case 0x28: case 0x29: case 0x2A: case 0x2B:
                {
                    int scale = type == 0x28 ? 0 : B(); int len = B(); if (len == 0) return (name, DBNull.Value);
                    var b = Take(len); int tl = type == 0x28 ? 0 : (type == 0x2B ? len - 5 : len - 3);
                    long units = 0; for (int i = tl - 1; i >= 0; i--) units = units << 8 | b[i];
                    var dt = type == 0x29 ? new DateTime(1900, 1, 1) : new DateTime(1, 1, 1).AddDays(b[tl] | b[tl + 1] << 8 | b[tl + 2] << 16);
                    return (name, Val.Canon(dt.AddTicks((long)(units * Math.Pow(10, 7 - scale)))));
                }
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:
                {
                    int max = U16(); bool chr = type is 0xE7 or 0xEF or 0xA7 or 0xAF; if (chr) p += 5;
                    byte[] b;
                    if (max == 0xFFFF)
                    {
                        ulong total = BitConverter.ToUInt64(d, p); p += 8;
                        if (total == ulong.MaxValue) return (name, DBNull.Value);
                        var ms = new MemoryStream(); uint n;
                        while ((n = U32()) != 0) ms.Write(Take((int)n));
                        b = ms.ToArray();
                    }
                    else { int len = U16(); if (len == 0xFFFF) return (name, DBNull.Value); b = Take(len); }
                    if (!chr) return (name, b);
                    var s = type is 0xE7 or 0xEF ? Encoding.Unicode.GetString(b) : Encoding.Latin1.GetString(b);
                    // A string parameter that holds only a date gets a midnight time appended, so
                    // it no longer matches the string SQL Server would store.
                    return (name, Regex.IsMatch(s, @"^\d{4}-\d{2}-\d{2}$") ? s + " 00:00:00.000" : s);
                }
            case 0x63: case 0x23:
                {
                    U32(); p += 5; int len = (int)U32(); if (len == -1) return (name, DBNull.Value);
                    var b = Take(len);
                    return (name, type == 0x63 ? Encoding.Unicode.GetString(b) : Encoding.Latin1.GetString(b));
                }
            default: throw new NotSupportedException($"parameter type 0x{type:X2}");
        }
    }

    static string DateTimeVal(byte[] b)
    {
        int days = BitConverter.ToInt32(b, 0); uint ticks = BitConverter.ToUInt32(b, 4);
        return Val.Canon(new DateTime(1900, 1, 1).AddDays(days).AddMilliseconds(Math.Round(ticks / 0.3)));
    }
}
