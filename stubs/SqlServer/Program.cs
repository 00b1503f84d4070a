// Stand-in for SQL Server. A small TDS server on 127.0.0.1 that lets the project's System.Data.SqlClient
// code run unchanged: it takes LOGIN7 (any credentials; the database name picks a PostgreSQL database),
// SQL batches, RPC calls (sp_executesql and stored procedures by name, with OUTPUT parameters and return
// status) and transaction-manager requests, and hands the work on to PostgreSQL (see TSql.cs).
// Usage: SqlServer <sql folder>  (env SQLSTANDIN_PORT, default 1433; SQLSTANDIN_PG, the Npgsql connection
// string of the PostgreSQL cluster without a database).
using System.Net;
using System.Net.Sockets;
using System.Text;
using Npgsql;

static class Program
{
    public static string PgConn;
    public static readonly Dictionary<string, string> Names = new(StringComparer.Ordinal);
    public static readonly Dictionary<string, Dictionary<string, Proc>> Procs = new(StringComparer.OrdinalIgnoreCase);

    static void Main(string[] args)
    {
        var dir = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "sql");
        PgConn = Environment.GetEnvironmentVariable("SQLSTANDIN_PG") ?? "Host=127.0.0.1;Port=54329;Username=postgres";
        var port = int.Parse(Environment.GetEnvironmentVariable("SQLSTANDIN_PORT") ?? "1433");
        // Names as the company database spells them, so that result columns come back in that case.
        foreach (var f in Directory.GetFiles(dir, "schema*.sql", SearchOption.AllDirectories))
            foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(File.ReadAllText(f), @"\b[A-Za-z_][A-Za-z0-9_]*\b"))
                Names.TryAdd(m.Value.ToLowerInvariant(), m.Value);
        // Stored procedures: sql/<database>/procs*.sql, written in T-SQL and run by the interpreter.
        foreach (var db in Directory.GetDirectories(dir))
        {
            var procs = Procs[Path.GetFileName(db)] = new(StringComparer.OrdinalIgnoreCase);
            foreach (var f in Directory.GetFiles(db, "procs*.sql"))
                foreach (var p in Proc.Load(File.ReadAllText(f)))
                    procs[p.Name] = p;
        }
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port}");
        while (true)
        {
            var client = listener.AcceptTcpClient();
            new Thread(() => new Session(client).Run()) { IsBackground = true }.Start();
        }
    }
}

/// <summary>TDS TYPE_INFO: the type byte plus its length, precision, scale and collation.</summary>
class TI
{
    public byte Type; public int Len; public byte Prec, Scale; public byte[] Coll;
    public bool Plp => Len == 0xFFFF && (Type == 0xE7 || Type == 0xA7 || Type == 0xA5 || Type == 0xEF || Type == 0xAF || Type == 0xAD);
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    public static TI Int(int len = 4) => new() { Type = 0x26, Len = len };
    public static TI NVarChar(bool max = false) => new() { Type = 0xE7, Len = max ? 0xFFFF : 8000, Coll = Collation };

    /// <summary>The TDS type that carries a CLR value of this type.</summary>
    public static TI For(Type t, bool big = false, byte scale = 4) =>
        t == typeof(int) || t == typeof(short) || t == typeof(byte) ? Int() :
        t == typeof(long) ? Int(big ? 8 : 4) :
        t == typeof(bool) ? new() { Type = 0x68, Len = 1 } :
        t == typeof(decimal) ? new() { Type = 0x6A, Len = 17, Prec = 38, Scale = scale } :
        t == typeof(double) ? new() { Type = 0x6D, Len = 8 } :
        t == typeof(float) ? new() { Type = 0x6D, Len = 4 } :
        t == typeof(DateTime) ? new() { Type = 0x6F, Len = 8 } :
        t == typeof(Guid) ? new() { Type = 0x24, Len = 16 } :
        t == typeof(byte[]) ? new() { Type = 0xA5, Len = big ? 0xFFFF : 8000 } :
        NVarChar(big);

    public static TI Read(BinaryReader r)
    {
        var ti = new TI { Type = r.ReadByte() };
        switch (ti.Type)
        {
            case 0x30: case 0x32: ti.Len = 1; break;
            case 0x34: ti.Len = 2; break;
            case 0x38: case 0x3A: case 0x3B: case 0x7A: ti.Len = 4; break;
            case 0x3C: case 0x3D: case 0x3E: case 0x7F: ti.Len = 8; break;
            case 0x1F: case 0x28: break;
            case 0x29: case 0x2A: case 0x2B: ti.Scale = r.ReadByte(); break;
            case 0x6A: case 0x6C: ti.Len = r.ReadByte(); ti.Prec = r.ReadByte(); ti.Scale = r.ReadByte(); break;
            case 0x24: case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: ti.Len = r.ReadByte(); break;
            case 0xA5: case 0xAD: ti.Len = r.ReadUInt16(); break;
            case 0xA7: case 0xAF: case 0xE7: case 0xEF: ti.Len = r.ReadUInt16(); ti.Coll = r.ReadBytes(5); break;
            case 0x22: ti.Len = r.ReadInt32(); break;
            case 0x23: case 0x63: ti.Len = r.ReadInt32(); ti.Coll = r.ReadBytes(5); break;
            case 0xF1: if (r.ReadByte() != 0) throw new NotSupportedException("xml schema"); ti.Len = 0xFFFF; break;
            default: throw new NotSupportedException($"TDS type 0x{ti.Type:X2}");
        }
        return ti;
    }

    public void Write(BinaryWriter w)
    {
        w.Write(Type);
        switch (Type)
        {
            case 0x6A: case 0x6C: w.Write((byte)Len); w.Write(Prec); w.Write(Scale); break;
            case 0x24: case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: w.Write((byte)Len); break;
            case 0xA5: case 0xAD: w.Write((ushort)Len); break;
            case 0xA7: case 0xAF: case 0xE7: case 0xEF: w.Write((ushort)Len); w.Write(Coll ?? Collation); break;
            case 0x29: case 0x2A: case 0x2B: w.Write(Scale); break;
            case 0x28: break;
            default: throw new NotSupportedException($"TDS type 0x{Type:X2}");
        }
    }

    /// <summary>The type as the client names it, for declaring the variable that carries it.</summary>
    public string SqlType => Type switch
    {
        0x30 or 0x34 or 0x38 => "int", 0x7F => "bigint", 0x26 => Len == 8 ? "bigint" : "int",
        0x32 or 0x68 => "bit", 0x6A or 0x6C or 0x3C or 0x7A or 0x6E => "decimal", 0x3B or 0x3E or 0x6D => "float",
        0x3A or 0x3D or 0x6F or 0x2A or 0x2B => "datetime", 0x28 => "date", 0x24 => "uniqueidentifier",
        0xA5 or 0xAD or 0x22 => "varbinary", _ => "nvarchar"
    };

    static readonly DateTime Base = new(1900, 1, 1);
    static readonly DateTime Base1 = new(1, 1, 1);

    public object ReadValue(BinaryReader r)
    {
        if (Plp) return ReadPlp(r);
        int len;
        switch (Type)
        {
            case 0x1F: return null;
            case 0x30: case 0x32: case 0x34: case 0x38: case 0x3A: case 0x3B: case 0x7A: case 0x3C: case 0x3D: case 0x3E: case 0x7F:
                len = Len; break;
            case 0xA5: case 0xAD: case 0xA7: case 0xAF: case 0xE7: case 0xEF:
                len = r.ReadUInt16(); if (len == 0xFFFF) return null; break;
            case 0x22: case 0x23: case 0x63:
                len = r.ReadInt32(); if (len == -1) return null; break;
            default: len = r.ReadByte(); if (len == 0) return null; break;
        }
        var b = r.ReadBytes(len);
        return Decode(b);
    }

    object ReadPlp(BinaryReader r)
    {
        var total = r.ReadUInt64();
        if (total == ulong.MaxValue) return null;
        var ms = new MemoryStream();
        for (int n; (n = r.ReadInt32()) != 0;) ms.Write(r.ReadBytes(n));
        return Decode(ms.ToArray());
    }

    object Decode(byte[] b)
    {
        switch (Type)
        {
            case 0x30: return (int)b[0];
            case 0x32: case 0x68: return b[0] != 0;
            case 0x34: return (int)BitConverter.ToInt16(b);
            case 0x38: case 0x7F: case 0x26: return b.Length == 8 ? BitConverter.ToInt64(b) : b.Length == 2 ? BitConverter.ToInt16(b) : b.Length == 1 ? b[0] : BitConverter.ToInt32(b);
            case 0x3B: return (double)BitConverter.ToSingle(b);
            case 0x3E: case 0x6D: return b.Length == 4 ? BitConverter.ToSingle(b) : BitConverter.ToDouble(b);
            case 0x3C: case 0x7A: case 0x6E:
                return (b.Length == 4 ? BitConverter.ToInt32(b) : ((long)BitConverter.ToInt32(b, 0) << 32) | BitConverter.ToUInt32(b, 4)) / 10000m;
            case 0x3A: case 0x3D: case 0x6F:
                return b.Length == 4 ? Base.AddDays(BitConverter.ToUInt16(b)).AddMinutes(BitConverter.ToUInt16(b, 2))
                    : Base.AddDays(BitConverter.ToInt32(b)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, 4) * 10 / 3.0));
            case 0x6A: case 0x6C:
                {
                    var mag = new byte[16]; Array.Copy(b, 1, mag, 0, b.Length - 1);
                    var d = new decimal(BitConverter.ToInt32(mag, 0), BitConverter.ToInt32(mag, 4), BitConverter.ToInt32(mag, 8), b[0] == 0, Scale);
                    return d;
                }
            case 0x28: return Base1.AddDays(b[0] | b[1] << 8 | b[2] << 16);
            case 0x2A: case 0x2B:
                {
                    int tl = b.Length - 3 - (Type == 0x2B ? 2 : 0);
                    long t = 0; for (int i = tl - 1; i >= 0; i--) t = t << 8 | b[i];
                    int days = b[tl] | b[tl + 1] << 8 | b[tl + 2] << 16;
                    return Base1.AddDays(days).AddTicks(t * (long)Math.Pow(10, 7 - Scale));
                }
            case 0x24: return new Guid(b);
            case 0xA5: case 0xAD: case 0x22: return b;
            case 0xA7: case 0xAF: case 0x23: return Encoding.Latin1.GetString(b);
            default: return Encoding.Unicode.GetString(b);
        }
    }

    public void WriteValue(BinaryWriter w, object v)
    {
        if (v is DBNull) v = null;
        if (Plp)
        {
            if (v == null) { w.Write(ulong.MaxValue); return; }
            var pb = Type == 0xA5 ? (byte[])v : (Type == 0xE7 ? Encoding.Unicode : Encoding.Latin1).GetBytes(Convert.ToString(v));
            w.Write((ulong)pb.Length);
            if (pb.Length > 0) { w.Write(pb.Length); w.Write(pb); }
            w.Write(0);
            return;
        }
        switch (Type)
        {
            case 0xA5: case 0xAD: case 0xA7: case 0xAF: case 0xE7: case 0xEF:
                if (v == null) { w.Write((ushort)0xFFFF); return; }
                var sb = Type is 0xA5 or 0xAD ? (byte[])v : (Type is 0xE7 or 0xEF ? Encoding.Unicode : Encoding.Latin1).GetBytes(Convert.ToString(v));
                w.Write((ushort)sb.Length); w.Write(sb); return;
        }
        if (v == null) { w.Write((byte)0); return; }
        switch (Type)
        {
            case 0x26:
                w.Write((byte)Len);
                if (Len == 8) w.Write(Convert.ToInt64(v)); else if (Len == 4) w.Write(Convert.ToInt32(v)); else if (Len == 2) w.Write(Convert.ToInt16(v)); else w.Write(Convert.ToByte(v));
                return;
            case 0x68: w.Write((byte)1); w.Write((byte)(Convert.ToBoolean(v) ? 1 : 0)); return;
            case 0x6D: w.Write((byte)Len); if (Len == 4) w.Write(Convert.ToSingle(v)); else w.Write(Convert.ToDouble(v)); return;
            case 0x6E:
                {
                    var m = (long)Math.Round(Convert.ToDecimal(v) * 10000m);
                    w.Write((byte)Len);
                    if (Len == 4) w.Write((int)m); else { w.Write((int)(m >> 32)); w.Write((uint)m); }
                    return;
                }
            case 0x6A: case 0x6C:
                {
                    var d = Math.Round(Convert.ToDecimal(v), Scale);
                    var bits = decimal.GetBits(decimal.Truncate(Math.Abs(d) * Pow10(Scale)));
                    w.Write((byte)Len); w.Write((byte)(d < 0 ? 0 : 1));
                    var mag = new byte[16];
                    BitConverter.GetBytes(bits[0]).CopyTo(mag, 0); BitConverter.GetBytes(bits[1]).CopyTo(mag, 4); BitConverter.GetBytes(bits[2]).CopyTo(mag, 8);
                    w.Write(mag, 0, Len - 1);
                    return;
                }
            case 0x6F:
                {
                    var t = Convert.ToDateTime(v);
                    w.Write((byte)8); w.Write((int)(t.Date - Base).TotalDays);
                    w.Write((uint)Math.Round((t - t.Date).TotalMilliseconds * 0.3));
                    return;
                }
            case 0x2A:
                {
                    var t = Convert.ToDateTime(v);
                    int n = Scale <= 2 ? 3 : Scale <= 4 ? 4 : 5;
                    var ticks = (t - t.Date).Ticks / (long)Math.Pow(10, 7 - Scale);
                    w.Write((byte)(n + 3)); w.Write(BitConverter.GetBytes(ticks), 0, n);
                    var days = (int)(t.Date - Base1).TotalDays; w.Write((byte)days); w.Write((byte)(days >> 8)); w.Write((byte)(days >> 16));
                    return;
                }
            case 0x28: { var t = Convert.ToDateTime(v); w.Write((byte)3); var dd = (int)(t.Date - Base1).TotalDays; w.Write((byte)dd); w.Write((byte)(dd >> 8)); w.Write((byte)(dd >> 16)); return; }
            case 0x24: w.Write((byte)16); w.Write((v is Guid g ? g : Guid.Parse(v.ToString())).ToByteArray()); return;
            default: throw new NotSupportedException($"TDS type 0x{Type:X2}");
        }
    }

    static decimal Pow10(int n) { decimal p = 1; while (n-- > 0) p *= 10; return p; }
}

/// <summary>One client connection: reads TDS messages, answers with token streams.</summary>
class Session
{
    readonly TcpClient _Client;
    readonly Stream _S;
    int _PacketSize = 4096;
    public string Database;
    public NpgsqlConnection Pg;
    public MemoryStream Out = new();
    public BinaryWriter W;
    public long TranId;
    public int TranCount;
    public bool NoCount;
    public List<object[]> Capture; // rows of INSERT ... EXEC, instead of a result set

    public Session(TcpClient c) { _Client = c; _S = c.GetStream(); W = new BinaryWriter(Out, Encoding.Unicode); }

    public void Run()
    {
        try
        {
            while (true)
            {
                var (type, status, payload) = Read();
                if (payload == null) break;
                if ((status & 0x08) != 0)
                {
                    // A pooled connection is reused: it starts afresh.
                    if (TranCount > 0) { Sql("ROLLBACK"); TranCount = 0; }
                    // Only the open transaction and NOCOUNT are reset. SQL Server's connection
                    // reset also drops temporary tables and restores the login's database and SET
                    // options.
                    NoCount = false;
                }
                var r = new BinaryReader(new MemoryStream(payload), Encoding.Unicode);
                switch (type)
                {
                    case 0x12: PreLogin(); break;
                    case 0x10: Login(r); break;
                    case 0x01: SkipHeaders(r); Batch(Encoding.Unicode.GetString(payload, (int)r.BaseStream.Position, payload.Length - (int)r.BaseStream.Position)); break;
                    case 0x03: SkipHeaders(r); Rpc(r); break;
                    case 0x0E: SkipHeaders(r); Tm(r); break;
                    // An attention message is read only after the previous reply has been flushed,
                    // so it never interrupts work here and is simply acknowledged. SQL Server
                    // cancels the running request.
                    case 0x06: Done(0xFD, 0x20, 0, 0); break;
                    default: Error(50000, $"Unsupported TDS message {type}"); Done(0xFD, 2, 0, 0); break;
                }
                Flush();
            }
        }
        catch (EndOfStreamException) { }
        catch (IOException) { }
        catch (Exception e) { Console.Error.WriteLine(e); }
        finally
        {
            if (TranCount > 0) try { Sql("ROLLBACK"); } catch { }
            Pg?.Dispose();
            _Client.Dispose();
        }
    }

    (byte, byte, byte[]) Read()
    {
        var ms = new MemoryStream();
        byte type = 0, status;
        var h = new byte[8];
        do
        {
            if (!ReadFull(h)) return (0, 0, null);
            type = h[0]; status = h[1];
            var body = new byte[(h[2] << 8 | h[3]) - 8];
            if (!ReadFull(body)) return (0, 0, null);
            ms.Write(body);
        } while ((status & 1) == 0);
        return (type, h[1], ms.ToArray());
    }

    bool ReadFull(byte[] b)
    {
        for (int n = 0, k; n < b.Length; n += k)
            if ((k = _S.Read(b, n, b.Length - n)) <= 0) return false;
        return true;
    }

    void Flush(byte type = 0x04)
    {
        W.Flush();
        var data = Out.ToArray();
        Out.SetLength(0);
        int max = _PacketSize - 8, off = 0, id = 1;
        do
        {
            int n = Math.Min(max, data.Length - off);
            var h = new byte[] { type, (byte)(off + n >= data.Length ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 51, (byte)id++, 0 };
            _S.Write(h); _S.Write(data, off, n);
            off += n;
        } while (off < data.Length);
        _S.Flush();
    }

    static void SkipHeaders(BinaryReader r)
    {
        var len = r.ReadInt32();
        r.BaseStream.Position += len - 4;
    }

    void PreLogin()
    {
        // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS off.
        byte[] opts = { 0, 1, 2, 3, 4 };
        byte[][] vals = { new byte[] { 16, 0, 0x10, 0x4F, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
        int off = opts.Length * 5 + 1;
        foreach (var (o, v) in opts.Zip(vals))
        {
            W.Write(o); W.Write((byte)(off >> 8)); W.Write((byte)off); W.Write((byte)0); W.Write((byte)v.Length);
            off += v.Length;
        }
        W.Write((byte)0xFF);
        foreach (var v in vals) W.Write(v);
    }

    void Login(BinaryReader r)
    {
        var p = ((MemoryStream)r.BaseStream).ToArray();
        var version = BitConverter.ToUInt32(p, 4);
        _PacketSize = Math.Clamp(BitConverter.ToInt32(p, 8), 512, 32767);
        string Str(int at) => Encoding.Unicode.GetString(p, BitConverter.ToUInt16(p, at), BitConverter.ToUInt16(p, at + 2) * 2);
        Database = Str(68);
        // An empty database name falls back to "master". SQL Server uses the login's default
        // database instead.
        if (Database == "") Database = "master";
        try
        {
            Pg = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(Program.PgConn) { Database = Database.ToLowerInvariant() }.ConnectionString);
            Pg.Open();
        }
        catch (Exception e)
        {
            Error(4060, $"Cannot open database \"{Database}\" requested by the login. The login failed. ({e.Message})", 11);
            Done(0xFD, 2, 0, 0);
            return;
        }
        EnvChange(1, Database, "master");
        EnvChange(7, TI.Collation, Array.Empty<byte>());
        EnvChange(2, "us_english", "");
        EnvChange(4, _PacketSize.ToString(), "4096");
        // LOGINACK
        var name = "Microsoft SQL Server";
        W.Write((byte)0xAD); W.Write((ushort)(1 + 4 + 1 + name.Length * 2 + 4));
        W.Write((byte)1); W.Write((byte)(version >> 24)); W.Write((byte)(version >> 16)); W.Write((byte)(version >> 8)); W.Write((byte)version);
        BVar(name); W.Write(new byte[] { 16, 0, 0x10, 0x4F });
        Done(0xFD, 0, 0, 0);
    }

    public void BVar(string s) { W.Write((byte)s.Length); W.Write(Encoding.Unicode.GetBytes(s)); }
    void UsVar(string s) { W.Write((ushort)s.Length); W.Write(Encoding.Unicode.GetBytes(s)); }

    void EnvChange(byte type, string nv, string ov)
    {
        W.Write((byte)0xE3); W.Write((ushort)(3 + 2 * (nv.Length + ov.Length)));
        W.Write(type); BVar(nv); BVar(ov);
    }

    void EnvChange(byte type, byte[] nv, byte[] ov)
    {
        W.Write((byte)0xE3); W.Write((ushort)(3 + nv.Length + ov.Length));
        W.Write(type); W.Write((byte)nv.Length); W.Write(nv); W.Write((byte)ov.Length); W.Write(ov);
    }

    public void Done(byte token, ushort status, ushort curCmd, long count)
    {
        if (TranCount > 0) status |= 0x04;
        W.Write(token); W.Write(status); W.Write(curCmd); W.Write(count);
    }

    public void Error(int number, string msg, byte cls = 16, string proc = "")
    {
        W.Write((byte)0xAA);
        W.Write((ushort)(4 + 1 + 1 + 2 + msg.Length * 2 + 1 + 2 * Environment.MachineName.Length + 1 + proc.Length * 2 + 4));
        // State and line number are always 1. SQL Server reports the real state and the line
        // within the batch or procedure where the error occurred.
        W.Write(number); W.Write((byte)1); W.Write(cls); UsVar(msg); BVar(Environment.MachineName); BVar(proc); W.Write(1);
    }

    public void Result(List<(string Name, TI Ti)> cols, List<object[]> rows)
    {
        W.Write((byte)0x81); W.Write((ushort)cols.Count);
        // Flags: nullable, updatability unknown (a column marked read-only stays so in a DataTable loaded from it).
        foreach (var (name, ti) in cols) { W.Write(0); W.Write((ushort)9); ti.Write(W); BVar(name); }
        foreach (var row in rows)
        {
            W.Write((byte)0xD1);
            for (int i = 0; i < cols.Count; i++) cols[i].Ti.WriteValue(W, row[i]);
        }
    }

    public void ReturnValue(int ordinal, string name, TI ti, object v)
    {
        W.Write((byte)0xAC); W.Write((ushort)ordinal); BVar(name); W.Write((byte)1); W.Write(0); W.Write((ushort)1);
        ti.Write(W); ti.WriteValue(W, v);
    }

    /// <summary>Runs a statement on PostgreSQL outside the interpreter (transaction control).</summary>
    public void Sql(string sql) { using var c = new NpgsqlCommand(sql, Pg); c.ExecuteNonQuery(); }

    public void Begin()
    {
        if (TranCount++ > 0) return;
        Sql("BEGIN");
        TranId++;
        EnvChange(8, BitConverter.GetBytes(TranId), Array.Empty<byte>());
    }

    public void End(bool commit)
    {
        // ROLLBACK with no open transaction also gets 3902 and the COMMIT message. SQL Server
        // answers that case with 3903 and a ROLLBACK message.
        if (TranCount == 0) throw new TsqlException(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        if (commit && --TranCount > 0) return;
        TranCount = 0;
        Sql(commit ? "COMMIT" : "ROLLBACK");
        EnvChange((byte)(commit ? 9 : 10), Array.Empty<byte>(), BitConverter.GetBytes(TranId));
    }

    void Fail(Exception e, byte token)
    {
        var (num, msg) = e switch
        {
            TsqlException t => (t.Number, t.Message),
            PostgresException p => (p.SqlState == "23505" ? 2627 : p.SqlState == "23503" ? 547 : p.SqlState == "23502" ? 515 : 50000, p.MessageText),
            _ => (50000, e.Message)
        };
        if (e is not TsqlException and not PostgresException) Console.Error.WriteLine(e);
        if (TranCount > 0 && Pg.FullState == System.Data.ConnectionState.Open) { try { Sql("ROLLBACK TO SAVEPOINT stmt"); } catch { } }
        Error(num, msg);
        Done(token, 2, 0, 0);
    }

    void Batch(string text)
    {
        try
        {
            new Exec(this, 0xFD).RunBatch(text, null);
            Done(0xFD, 0, 0, 0);
        }
        catch (Exception e) { Fail(e, 0xFD); }
    }

    void Rpc(BinaryReader r)
    {
        var n = r.ReadUInt16();
        // Of the procedures named by id, only id 10 is recognised; any other id becomes "?". SQL
        // Server accepts all of its well-known procedure ids.
        string proc = n == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : "?") : Encoding.Unicode.GetString(r.ReadBytes(n * 2));
        r.ReadUInt16();
        var args = new List<Arg>();
        while (r.BaseStream.Position < r.BaseStream.Length)
        {
            var name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2)).Trim();
            var flags = r.ReadByte();
            var ti = TI.Read(r);
            args.Add(new Arg { Name = name, Output = (flags & 1) != 0, Ti = ti, Value = ti.ReadValue(r) });
        }
        try
        {
            var x = new Exec(this, 0xFF);
            int status;
            if (proc == "sp_executesql")
            {
                // The parameter definition string in the second argument is skipped. Each variable
                // takes its type from the TDS type the client sent, whereas SQL Server uses the
                // types declared in that string.
                var vars = args.Skip(2).ToDictionary(a => a.Name, a => new Var(a.Ti.SqlType, a.Value), StringComparer.OrdinalIgnoreCase);
                status = x.RunBatch((string)args[0].Value, vars);
                foreach (var a in args.Skip(2)) a.Value = vars[a.Name].Value;
            }
            else
                status = x.Call(proc, args);
            W.Write((byte)0x79); W.Write(status);
            for (int i = 0; i < args.Count; i++)
                if (args[i].Output) ReturnValue(i, args[i].Name, args[i].Ti, args[i].Value);
            Done(0xFE, 0, 0, 0);
        }
        catch (Exception e) { Fail(e, 0xFE); }
    }

    void Tm(BinaryReader r)
    {
        var req = r.ReadUInt16();
        try
        {
            if (req == 5) Begin();
            else if (req == 7 || req == 8) { if (TranCount > 0) End(req == 7); }
            else if (req != 9) throw new TsqlException(50000, $"Unsupported transaction request {req}");
            Done(0xFD, 0, 0, 0);
        }
        catch (Exception e) { Fail(e, 0xFD); }
    }
}

class Arg { public string Name; public bool Output; public TI Ti; public object Value; }

class TsqlException : Exception
{
    public int Number;
    public TsqlException(int number, string msg) : base(msg) { Number = number; }
}
