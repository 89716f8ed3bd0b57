// Stand-in for SQL Server used by this project's tests and start script:
// the TDS 7.4 side (PRELOGIN without TLS, LOGIN7, SQL batch, RPC, attention) and the token writer.
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn;

public class TdsSession
{
    readonly TcpClient client;
    readonly NetworkStream net;
    int packetSize = 4096;
    SqlEngine engine;

    public TdsSession(TcpClient client) { this.client = client; net = client.GetStream(); }

    public void Run()
    {
        try
        {
            while (true)
            {
                byte[] data = ReadMessage(out byte type);
                if (data == null) break;
                switch (type)
                {
                    case 0x12: Send(PreloginReply()); break;
                    case 0x10: Login(data); break;
                    case 0x01: Batch(data); break;
                    case 0x03: Rpc(data); break;
                    // Each request runs to completion before the next message is read, so an
                    // attention is only acknowledged and nothing is cancelled, unlike SQL Server.
                    case 0x06: { var w = new TokenWriter(); w.Done(0xFD, 0x20, 0, 0); Send(w.ToArray()); break; }
                    default: Console.Error.WriteLine($"unsupported TDS packet type {type}"); return;
                }
            }
        }
        catch (IOException) { }
        catch (Exception e) { Console.Error.WriteLine("connection failed: " + e); }
        finally { engine?.Dispose(); client.Close(); }
    }

    // Reads packets until the end-of-message bit; returns their payloads joined, or null at end of stream.
    byte[] ReadMessage(out byte type)
    {
        var payload = new MemoryStream();
        var header = new byte[8];
        while (true)
        {
            if (net.ReadAtLeast(header, 8, false) < 8) { type = 0; return null; }
            type = header[0];
            var body = new byte[((header[2] << 8) | header[3]) - 8];
            net.ReadExactly(body);
            payload.Write(body);
            if ((header[1] & 0x01) != 0) return payload.ToArray();
        }
    }

    // Sends a reply (tabular result, type 4) split into packets of the negotiated size.
    void Send(byte[] data)
    {
        int offset = 0;
        byte packetId = 1;
        do
        {
            int n = Math.Min(packetSize - 8, data.Length - offset);
            var packet = new byte[n + 8];
            packet[0] = 0x04;
            packet[1] = (byte)(offset + n >= data.Length ? 1 : 0);   // end of message
            packet[2] = (byte)((n + 8) >> 8);
            packet[3] = (byte)(n + 8);
            packet[6] = packetId++;
            Array.Copy(data, offset, packet, 8, n);
            net.Write(packet);
            offset += n;
        } while (offset < data.Length);
    }

    // Options VERSION (15.0.2000), ENCRYPTION (2 = not supported), INSTOPT, THREADID (empty), MARS (off), then their data.
    static byte[] PreloginReply() => new byte[]
    {
        0, 0, 26, 0, 6,  1, 0, 32, 0, 1,  2, 0, 33, 0, 1,  3, 0, 35, 0, 0,  4, 0, 34, 0, 1,  0xFF,
        0x0F, 0x00, 0x07, 0xD0, 0x00, 0x00,  0x02,  0x00,  0x00,
    };

    void Login(byte[] d)
    {
        // The user name and password are never read, so any login succeeds, where SQL Server
        // rejects bad credentials.
        int size = BitConverter.ToInt32(d, 8);
        packetSize = size >= 512 && size <= 32767 ? size : 4096;
        int dbOffset = BitConverter.ToUInt16(d, 68), dbChars = BitConverter.ToUInt16(d, 70);
        string database = dbChars > 0 ? Encoding.Unicode.GetString(d, dbOffset, dbChars * 2) : "master";
        // Every session opens the same SQLite database, whatever database it asked for. The name
        // is only echoed in ENVCHANGE, where SQL Server would switch to it or fail the login.
        engine = new SqlEngine();

        var w = new TokenWriter();
        w.EnvChange(1, database, "master");
        w.EnvChangeCollation();
        w.LoginAck();
        w.EnvChange(4, packetSize.ToString(), "4096");
        w.Done(0xFD, 0, 0, 0);
        Send(w.ToArray());
    }

    void Batch(byte[] d)
    {
        int start = (int)BitConverter.ToUInt32(d, 0);   // skip ALL_HEADERS
        string text = Encoding.Unicode.GetString(d, start, d.Length - start);
        var w = new TokenWriter();
        engine.RunBatch(text, w);
        Send(w.ToArray());
    }

    // One RPC call per message: a procedure by name, or sp_executesql by its id.
    void RunRpc(byte[] d)
    {
        var r = new PacketReader(d);
        r.Pos = (int)r.U32();   // skip ALL_HEADERS
        int nameLength = r.U16();
        string name = null;
        int procId = 0;
        if (nameLength == 0xFFFF) procId = r.U16(); else name = r.Chars(nameLength);
        r.U16();   // option flags
        var ps = new List<(string, object)>();
        while (r.Pos < d.Length)
        {
            string paramName = r.Chars(r.U8());
            r.U8();   // status flags (output, default)
            ps.Add((paramName, ReadValue(r)));
        }
        var w = new TokenWriter();
        engine.RunRpc(name, procId, ps, w);
        Send(w.ToArray());
    }

    void Rpc(byte[] d)
    {
        try { RunRpc(d); }
        catch (NotSupportedException e)
        {
            Console.Error.WriteLine(e.Message);
            var w = new TokenWriter();
            w.Error(50000, e.Message, null);
            w.Done(0xFE, 2, 0, 0);
            Send(w.ToArray());
        }
    }

    // Reads one RPC parameter (TYPE_INFO then value): the types the pages send (int, datetime,
    // nvarchar, varchar, their (max) forms); returns long, string or null.
    static object ReadValue(PacketReader r)
    {
        byte type = r.U8();
        int len;
        switch (type)
        {
            case 0x26: case 0x6F:                                          // INTN, DATETIMN
                r.U8();
                len = r.U8();
                if (len == 0) return null;
                byte[] b = r.Bytes(len);
                if (type == 0x6F) return DateText(b);
                return (long)BitConverter.ToInt32(b);
            case 0xE7: case 0xA7:                                          // nvarchar, varchar
                int max = r.U16();
                r.Bytes(5);                                                // collation
                byte[] raw = max == 0xFFFF ? r.Plp() : ShortValue(r);
                return raw == null ? null : type == 0xE7 ? Encoding.Unicode.GetString(raw) : Encoding.Latin1.GetString(raw);
            default:
                // Parameter types such as bigint, bit, decimal or float are refused with an error
                // here, where SQL Server accepts them.
                throw new NotSupportedException($"RPC parameter type 0x{type:X2} is not supported by the stand-in");
        }
    }

    static byte[] ShortValue(PacketReader r)
    {
        int len = r.U16();
        return len == 0xFFFF ? null : r.Bytes(len);
    }

    static string DateText(byte[] b)
    {
        int days = BitConverter.ToInt32(b, 0);
        uint ticks300 = BitConverter.ToUInt32(b, 4);
        var value = new DateTime(1900, 1, 1).AddDays(days).AddMilliseconds(Math.Round(ticks300 * 10 / 3.0));
        return value.ToString("yyyy-MM-dd HH:mm:ss");
    }
}

public class PacketReader
{
    readonly byte[] data;
    public int Pos;
    public PacketReader(byte[] data) { this.data = data; }
    public byte U8() => data[Pos++];
    public ushort U16() { Pos += 2; return BitConverter.ToUInt16(data, Pos - 2); }
    public uint U32() { Pos += 4; return BitConverter.ToUInt32(data, Pos - 4); }
    public ulong U64() { Pos += 8; return BitConverter.ToUInt64(data, Pos - 8); }
    public byte[] Bytes(int n) { var b = new byte[n]; Array.Copy(data, Pos, b, 0, n); Pos += n; return b; }
    public string Chars(int n) { Pos += n * 2; return Encoding.Unicode.GetString(data, Pos - n * 2, n * 2); }

    // Partially length-prefixed value: total length, then chunks, then a zero-length chunk.
    public byte[] Plp()
    {
        if (U64() == ulong.MaxValue) return null;
        var ms = new MemoryStream();
        for (uint n = U32(); n != 0; n = U32()) ms.Write(Bytes((int)n));
        return ms.ToArray();
    }
}

public enum ColumnKind { Int, Bit, Float, Decimal, DateTime, Text }

public class TokenWriter
{
    // SQL_Latin1_General_CP1_CI_AS (LCID 0x0409, sort id 52, code page 1252)
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    readonly MemoryStream ms = new MemoryStream();
    readonly BinaryWriter w;

    public TokenWriter() { w = new BinaryWriter(ms, Encoding.Unicode); }
    public byte[] ToArray() { w.Flush(); return ms.ToArray(); }

    void BVarChar(string s) { s ??= ""; w.Write((byte)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }
    void UsVarChar(string s) { w.Write((ushort)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }

    public void EnvChange(byte type, string newValue, string oldValue)
    {
        w.Write((byte)0xE3);
        w.Write((ushort)(3 + 2 * (newValue.Length + oldValue.Length)));
        w.Write(type);
        BVarChar(newValue);
        BVarChar(oldValue);
    }

    public void EnvChangeCollation()
    {
        w.Write((byte)0xE3);
        w.Write((ushort)8);
        w.Write((byte)7);
        w.Write((byte)5);
        w.Write(Collation);
        w.Write((byte)0);
    }

    public void LoginAck()
    {
        const string name = "Microsoft SQL Server";
        w.Write((byte)0xAD);
        w.Write((ushort)(1 + 4 + 1 + 2 * name.Length + 4));
        w.Write((byte)1);
        w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });   // TDS 7.4
        BVarChar(name);
        w.Write(new byte[] { 15, 0, 0x07, 0xD0 });
    }

    // token: 0xFD DONE, 0xFE DONEPROC, 0xFF DONEINPROC. status: 1 more, 2 error, 0x10 count, 0x20 attention.
    public void Done(byte token, ushort status, ushort command, long count)
    {
        w.Write(token);
        w.Write(status);
        w.Write(command);
        w.Write(count);
    }

    public void ReturnStatus(int value) { w.Write((byte)0x79); w.Write(value); }

    public void Error(int number, string message, string procedure)
    {
        // The server name is fixed and the line number is always 1, where SQL Server reports its
        // own name and the line of the failing statement.
        const string server = "STANDIN";
        procedure ??= "";
        if (message.Length > 2000) message = message.Substring(0, 2000);
        w.Write((byte)0xAA);
        w.Write((ushort)(4 + 1 + 1 + 2 + 2 * message.Length + 1 + 2 * server.Length + 1 + 2 * procedure.Length + 4));
        w.Write(number);
        w.Write((byte)1);
        w.Write((byte)16);
        UsVarChar(message);
        BVarChar(server);
        BVarChar(procedure);
        w.Write(1);
    }

    public void ColMetadata(string[] names, ColumnKind[] kinds, int[] scales)
    {
        w.Write((byte)0x81);
        w.Write((ushort)names.Length);
        for (int i = 0; i < names.Length; i++)
        {
            w.Write(0);                 // user type
            w.Write((ushort)0x0001);    // nullable
            switch (kinds[i])
            {
                case ColumnKind.Int: w.Write((byte)0x26); w.Write((byte)4); break;
                case ColumnKind.Bit: w.Write((byte)0x68); w.Write((byte)1); break;
                case ColumnKind.Float: w.Write((byte)0x6D); w.Write((byte)8); break;
                case ColumnKind.Decimal: w.Write((byte)0x6A); w.Write((byte)17); w.Write((byte)38); w.Write((byte)scales[i]); break;
                case ColumnKind.DateTime: w.Write((byte)0x6F); w.Write((byte)8); break;
                default: w.Write((byte)0xE7); w.Write((ushort)0xFFFF); w.Write(Collation); break;
            }
            string name = names[i] ?? "";
            BVarChar(name.Length > 128 ? name.Substring(0, 128) : name);
        }
    }

    // One ROW token; values are already converted by SqlEngine (long, bool, double, decimal, DateTime, string or null).
    public void Row(ColumnKind[] kinds, int[] scales, object[] values)
    {
        w.Write((byte)0xD1);
        for (int i = 0; i < kinds.Length; i++)
        {
            object v = values[i];
            if (kinds[i] == ColumnKind.Text)
            {
                if (v == null) { w.Write(ulong.MaxValue); continue; }
                byte[] bytes = Encoding.Unicode.GetBytes((string)v);
                w.Write((ulong)bytes.Length);
                if (bytes.Length > 0) { w.Write(bytes.Length); w.Write(bytes); }
                w.Write(0);
                continue;
            }
            if (v == null) { w.Write((byte)0); continue; }
            switch (kinds[i])
            {
                case ColumnKind.Int: w.Write((byte)4); w.Write((int)(long)v); break;
                case ColumnKind.Bit: w.Write((byte)1); w.Write((byte)((bool)v ? 1 : 0)); break;
                case ColumnKind.Float: w.Write((byte)8); w.Write((double)v); break;
                case ColumnKind.Decimal:
                    decimal unscaled = decimal.Truncate(Math.Round((decimal)v, scales[i]) * (decimal)Math.Pow(10, scales[i]));
                    int[] bits = decimal.GetBits(unscaled);
                    w.Write((byte)17);
                    w.Write((byte)(unscaled < 0 ? 0 : 1));
                    w.Write(bits[0]); w.Write(bits[1]); w.Write(bits[2]); w.Write(0);
                    break;
                case ColumnKind.DateTime:
                    var d = (DateTime)v;
                    int ticks = (int)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3);
                    w.Write((byte)8);
                    w.Write((d.Date - new DateTime(1900, 1, 1)).Days);
                    w.Write(Math.Min(ticks, 25919999));
                    break;
            }
        }
    }
}
