// Stand-in for the HR system's SQL Server. Usage: SqlServer <port> <db.sqlite> [seed.sql|-] [user:password ...]  (a seed recreates the db; default login ePracownik:Haslo123!)
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStub;

static class Program
{
    static string dbFile;
    static readonly Dictionary<string, string> Logins = new(StringComparer.OrdinalIgnoreCase);

    static void Main(string[] args)
    {
        // The default port is 14330, not SQL Server's 1433, and the listener binds to loopback
        // only.
        int port = args.Length > 0 ? int.Parse(args[0]) : 14330;
        dbFile = args.Length > 1 ? args[1] : "kip.db";
        if (args.Length > 2 && args[2] != "-")
        {
            foreach (var f in new[] { dbFile, dbFile + "-wal", dbFile + "-shm" }) File.Delete(f);
            using var db = new Db(dbFile);
            db.Run("PRAGMA journal_mode = WAL");
            db.Run(File.ReadAllText(args[2]));
        }
        foreach (var a in args.Skip(3)) { int i = a.IndexOf(':'); Logins[a[..i]] = a[(i + 1)..]; }
        if (Logins.Count == 0) Logins["ePracownik"] = "Haslo123!";
        var l = new TcpListener(IPAddress.Loopback, port);
        l.Start();
        Console.WriteLine($"listening on 127.0.0.1:{port}, db {dbFile}");
        while (true)
        {
            var client = l.AcceptTcpClient();
            new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }
    }

    static void Serve(TcpClient client)
    {
        Db db = null;
        try
        {
            using var s = client.GetStream();
            var conn = new Conn(s);
            while (conn.Read() is var (type, data) && data != null)
            {
                var w = new TokenWriter();
                switch (type)
                {
                    case 0x12: conn.Send(PreLogin()); continue;
                    case 0x10:
                        if (!Login(data, w, conn)) { conn.Send(w.M.ToArray()); return; }
                        // Every login opens the same SQLite file: the database name the client
                        // asks for is only echoed back in the ENVCHANGE token, whereas SQL Server
                        // switches to that database.
                        db = new Db(dbFile);
                        break;
                    case 0x01:
                        db.Execute(Encoding.Unicode.GetString(data, Headers(data), data.Length - Headers(data)), new(), w);
                        break;
                    case 0x03: Rpc(db, data, w); break;
                    case 0x06: w.Done(0x20, 0, 0); break;
                    // Any other packet type, such as a transaction manager request, gets a bare
                    // DONE, and this stub takes no action on it, unlike SQL Server.
                    default: w.Done(0, 0, 0); break;
                }
                conn.Send(w.M.ToArray());
            }
        }
        catch (Exception e) when (e is IOException or SocketException) { }
        catch (Exception e) { Console.Error.WriteLine(e); }
        finally { db?.Dispose(); client.Close(); }
    }

    static int Headers(byte[] d) => d.Length >= 4 ? BitConverter.ToInt32(d, 0) : 0;

    static void Rpc(Db db, byte[] data, TokenWriter w)
    {
        var r = new RpcReader(data, Headers(data));
        var proc = r.ProcName();
        var ps = new List<(string, object)>();
        while (r.More) ps.Add(r.Param());
        // Only sp_executesql is served; any other procedure, such as sp_prepare, fails with error
        // 2812 here, though SQL Server would run it.
        if (proc != "sp_executesql" || ps.Count == 0)
        {
            w.Error(2812, 16, $"Could not find stored procedure '{proc}'."); w.Done(2, 0, 0); return;
        }
        var pars = new Dictionary<string, object>();
        foreach (var (n, v) in ps.Skip(2)) pars[n.ToLowerInvariant()] = v;
        db.Execute((string)ps[0].Item2, pars, w);
    }

    static byte[] PreLogin()
    {
        var w = new TokenWriter();
        // The encryption option is 2 (not supported), so TLS is never negotiated, and the client's
        // own PRELOGIN content is ignored.
        byte[][] opts = { new byte[] { 11, 0, 0, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, Array.Empty<byte>(), new byte[] { 0 } };
        int off = opts.Length * 5 + 1;
        for (int i = 0; i < opts.Length; i++)
        {
            w.B(i); w.B(off >> 8); w.B(off); w.B(opts[i].Length >> 8); w.B(opts[i].Length); off += opts[i].Length;
        }
        w.B(0xFF);
        foreach (var o in opts) w.Bytes(o);
        return w.M.ToArray();
    }

    static bool Login(byte[] d, TokenWriter w, Conn conn)
    {
        string Field(int at)
        {
            int off = BitConverter.ToUInt16(d, at), len = BitConverter.ToUInt16(d, at + 2);
            return Encoding.Unicode.GetString(d, off, len * 2);
        }
        uint ver = BitConverter.ToUInt32(d, 4);
        int size = BitConverter.ToInt32(d, 8);
        var user = Field(40); var dbName = Field(68);
        int po = BitConverter.ToUInt16(d, 44), pl = BitConverter.ToUInt16(d, 46);
        var pw = new byte[pl * 2];
        for (int i = 0; i < pw.Length; i++) { int b = d[po + i] ^ 0xA5; pw[i] = (byte)((b << 4 | b >> 4) & 0xFF); }
        if (!Logins.TryGetValue(user, out var good) || good != Encoding.Unicode.GetString(pw))
        {
            w.Error(18456, 14, $"Login failed for user '{user}'."); w.Done(2, 0, 0);
            return false;
        }
        if (size < 512 || size > 32767) size = 4096;
        if (dbName == "") dbName = "KIP";
        w.EnvStr(1, dbName, "master");
        var coll = new TokenWriter(); coll.B(7); coll.B(5); coll.Bytes(TokenWriter.Collation); coll.B(0);
        w.B(0xE3); w.U16((int)coll.M.Length); w.Bytes(coll.M.ToArray());
        w.EnvStr(4, size.ToString(), conn.PacketSize.ToString());
        var ack = new TokenWriter();
        uint tds = ver >= 0x74000004 ? 0x74000004 : ver;
        ack.B(1); ack.B((int)(tds >> 24)); ack.B((int)(tds >> 16)); ack.B((int)(tds >> 8)); ack.B((int)tds);
        ack.BVar("Microsoft SQL Server"); ack.B(11); ack.B(0); ack.B(0x0B); ack.B(0xB8);
        w.B(0xAD); w.U16((int)ack.M.Length); w.Bytes(ack.M.ToArray());
        w.Done(0, 0, 0);
        conn.Send(w.M.ToArray()); w.M.SetLength(0);
        conn.PacketSize = size;
        return true;
    }
}

/// <summary>TDS packet framing of one client connection.</summary>
class Conn
{
    readonly Stream s;
    public int PacketSize = 4096;
    public Conn(Stream stream) { s = stream; }

    void Fill(byte[] b, int n)
    {
        for (int got = 0; got < n;) { int r = s.Read(b, got, n - got); if (r <= 0) throw new IOException("closed"); got += r; }
    }

    /// <summary>Reads one message (packets up to end-of-message); the reset-connection flag needs nothing here.</summary>
    public (int, byte[]) Read()
    {
        var ms = new MemoryStream(); var h = new byte[8]; int type;
        while (true)
        {
            try { Fill(h, 8); } catch (IOException) { return (0, null); }
            type = h[0]; int len = h[2] << 8 | h[3];
            var b = new byte[len - 8]; Fill(b, b.Length); ms.Write(b);
            if ((h[1] & 1) != 0) break;
        }
        return (type, ms.ToArray());
    }

    public void Send(byte[] data)
    {
        if (data.Length == 0) return;
        int max = PacketSize - 8; byte id = 1;
        for (int off = 0; off < data.Length || off == 0; off += max)
        {
            int n = Math.Min(max, data.Length - off); bool last = off + n >= data.Length;
            var p = new byte[n + 8];
            p[0] = 4; p[1] = (byte)(last ? 1 : 0); p[2] = (byte)((n + 8) >> 8); p[3] = (byte)(n + 8); p[6] = id++;
            Array.Copy(data, off, p, 8, n);
            s.Write(p, 0, p.Length);
            if (last) break;
        }
        s.Flush();
    }
}
