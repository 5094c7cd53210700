// SQL Server replacement: TDS 7.4 packet framing, the request readers and the token writers
// that Mono's System.Data.SqlClient needs (PRELOGIN, LOGIN7, SQL batch, RPC, transactions).
using System.Net.Sockets;
using System.Text;

namespace SqlServerStub;

/// <summary>A request or response message, split into TDS packets on the wire.</summary>
public sealed class TdsStream
{
    /// <summary>
    /// Frames request and response messages as TDS packets with eight-byte headers, decodes the
    /// parameter types and values of incoming requests, and builds token streams for the replies,
    /// playing the server side of the protocol for the client library. A reply is built in full by
    /// TdsWriter and only then split into packets by Send.
    /// </summary>
    private readonly NetworkStream _net;
    public int PacketSize = 4096;
    private byte _packetId;

    public TdsStream(NetworkStream net) { _net = net; }

    /// <summary>Reads one whole message; returns its type and payload, or null at end of stream.</summary>
    public (byte type, byte[] data)? Read()
    {
        var ms = new MemoryStream();
        byte type = 0;
        while (true)
        {
            byte[] head = ReadExact(8);
            if (head == null) return null;
            type = head[0];
            int len = (head[2] << 8) | head[3];
            byte[] body = ReadExact(len - 8);
            if (body == null) return null;
            ms.Write(body);
            if ((head[1] & 0x01) != 0) break;
        }
        return (type, ms.ToArray());
    }

    private byte[] ReadExact(int n)
    {
        var buf = new byte[n];
        int off = 0;
        while (off < n)
        {
            int r = _net.Read(buf, off, n - off);
            if (r <= 0) return null;
            off += r;
        }
        return buf;
    }

    public void Send(byte type, byte[] data)
    {
        int max = PacketSize - 8, off = 0;
        do
        {
            int n = Math.Min(max, data.Length - off);
            bool last = off + n >= data.Length;
            var pkt = new byte[n + 8];
            pkt[0] = type;
            pkt[1] = (byte)(last ? 0x01 : 0x00);
            // Bytes 4 and 5 stay zero, where SQL Server writes the session's SPID.
            pkt[2] = (byte)((n + 8) >> 8);
            pkt[3] = (byte)(n + 8);
            pkt[6] = ++_packetId;
            Array.Copy(data, off, pkt, 8, n);
            _net.Write(pkt);
            off += n;
        } while (off < data.Length);
    }
}

/// <summary>Little-endian reader over a request payload.</summary>
public sealed class TdsReader
{
    private readonly byte[] _b;
    public int Pos;
    public TdsReader(byte[] b, int pos = 0) { _b = b; Pos = pos; }
    public bool End => Pos >= _b.Length;
    public byte Byte() => _b[Pos++];
    public ushort UShort() { ushort v = BitConverter.ToUInt16(_b, Pos); Pos += 2; return v; }
    public int Int() { int v = BitConverter.ToInt32(_b, Pos); Pos += 4; return v; }
    public uint UInt() { uint v = BitConverter.ToUInt32(_b, Pos); Pos += 4; return v; }
    public ulong ULong() { ulong v = BitConverter.ToUInt64(_b, Pos); Pos += 8; return v; }
    public byte[] Bytes(int n) { var r = new byte[n]; Array.Copy(_b, Pos, r, 0, n); Pos += n; return r; }
    public string Ucs2(int chars) { string s = Encoding.Unicode.GetString(_b, Pos, chars * 2); Pos += chars * 2; return s; }
    public string BVarchar() => Ucs2(Byte());

    /// <summary>Skips ALL_HEADERS at the start of a batch, RPC or transaction request.</summary>
    public void SkipAllHeaders()
    {
        // Only the total length is used; the transaction descriptor inside these headers is
        // skipped, unlike SQL Server, which uses it to tie the request to the open transaction.
        int total = BitConverter.ToInt32(_b, Pos);
        Pos += total;
    }

    /// <summary>Reads a partially length-prefixed value (varchar(max) and the like).</summary>
    public byte[] Plp()
    {
        ulong total = ULong();
        if (total == 0xFFFFFFFFFFFFFFFF) return null;
        var ms = new MemoryStream();
        while (true)
        {
            uint n = UInt();
            if (n == 0) break;
            ms.Write(_b, Pos, (int)n);
            Pos += (int)n;
        }
        return ms.ToArray();
    }
}

/// <summary>The TYPE_INFO of a parameter or a table-valued parameter's column.</summary>
public sealed class TdsType
{
    public byte Id;
    public int Length;
    public byte Scale;
    public bool Plp;
    public List<(string name, TdsType type)> TvpColumns;
    public string TvpTypeName;

    public static TdsType Parse(TdsReader r)
    {
        var t = new TdsType { Id = r.Byte() };
        switch (t.Id)
        {
            case 0x30: t.Length = 1; break;              // INT1
            case 0x32: t.Length = 1; break;              // BIT
            case 0x34: t.Length = 2; break;              // INT2
            case 0x38: t.Length = 4; break;              // INT4
            case 0x7F: t.Length = 8; break;              // INT8
            case 0x3B: t.Length = 4; break;              // FLT4
            case 0x3E: t.Length = 8; break;              // FLT8
            case 0x3D: t.Length = 8; break;              // DATETIME
            case 0x3A: t.Length = 4; break;              // SMALLDATETIME
            case 0x3C: t.Length = 8; break;              // MONEY
            case 0x7A: t.Length = 4; break;              // SMALLMONEY
            case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x6E: case 0x24:
                t.Length = r.Byte(); break;              // INTN BITN FLTN DATETIMN MONEYN GUID
            case 0x6A: case 0x6C:                        // DECIMALN NUMERICN
                t.Length = r.Byte(); r.Byte(); t.Scale = r.Byte(); break;
            case 0x28: break;                            // DATE
            case 0x29: case 0x2A: case 0x2B: t.Scale = r.Byte(); break; // TIME DATETIME2 DATETIMEOFFSET
            case 0xE7: case 0xEF: case 0xA7: case 0xAF:  // NVARCHAR NCHAR VARCHAR CHAR
                // The five collation bytes are skipped, so CHAR and VARCHAR values are later
                // decoded as Latin-1 whatever their collation, while SQL Server uses the
                // collation's code page.
                t.Length = r.UShort(); r.Bytes(5); t.Plp = t.Length == 0xFFFF; break;
            case 0xA5: case 0xAD:                        // VARBINARY BINARY
                t.Length = r.UShort(); t.Plp = t.Length == 0xFFFF; break;
            case 0x23: case 0x63:                        // TEXT NTEXT
                t.Length = r.Int(); r.Bytes(5); break;
            case 0x22: t.Length = r.Int(); break;        // IMAGE
            case 0xF1: r.Byte(); t.Plp = true; break;    // XML
            case 0xF3:                                   // TVP
                r.BVarchar(); r.BVarchar(); t.TvpTypeName = r.BVarchar();
                t.TvpColumns = new List<(string, TdsType)>();
                ushort count = r.UShort();
                if (count != 0xFFFF)
                {
                    for (int i = 0; i < count; i++)
                    {
                        r.UInt(); r.UShort();
                        var ct = Parse(r);
                        t.TvpColumns.Add((r.BVarchar(), ct));
                    }
                }
                byte tok;
                while ((tok = r.Byte()) != 0x00)        // TVP_ORDER_UNIQUE, TVP_COLUMN_ORDERING
                {
                    ushort n = r.UShort();
                    r.Bytes(tok == 0x10 ? n * 3 : n * 2);
                }
                break;
            // Types not listed, such as sql_variant or UDT, throw here, whereas SQL Server accepts
            // them as parameters.
            default: throw new NotSupportedException("TDS type 0x" + t.Id.ToString("X2"));
        }
        return t;
    }

    /// <summary>Reads a value of this type; a TVP gives its rows as object[] lists.</summary>
    public object ReadValue(TdsReader r)
    {
        switch (Id)
        {
            case 0x30: return (int)r.Byte();
            case 0x32: return r.Byte() != 0;
            case 0x34: return (int)(short)r.UShort();
            case 0x38: return r.Int();
            case 0x7F: return (long)r.ULong();
            case 0x3B: return (double)BitConverter.ToSingle(r.Bytes(4));
            case 0x3E: return BitConverter.ToDouble(r.Bytes(8));
            case 0x3D: return DateTimeOf(r.Int(), r.UInt());
            case 0x3A: return new DateTime(1900, 1, 1).AddDays(r.UShort()).AddMinutes(r.UShort());
            case 0x3C: return Money(r, 8);
            case 0x7A: return Money(r, 4);
            case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x6E: case 0x24:
            {
                int n = r.Byte();
                if (n == 0) return null;
                if (Id == 0x26) return n == 1 ? r.Byte() : n == 2 ? (short)r.UShort() : n == 4 ? r.Int() : (object)(long)r.ULong();
                if (Id == 0x68) return r.Byte() != 0;
                if (Id == 0x6D) return n == 4 ? BitConverter.ToSingle(r.Bytes(4)) : BitConverter.ToDouble(r.Bytes(8));
                if (Id == 0x6F) return n == 4 ? new DateTime(1900, 1, 1).AddDays(r.UShort()).AddMinutes(r.UShort()) : DateTimeOf(r.Int(), r.UInt());
                if (Id == 0x6E) return Money(r, n);
                return new Guid(r.Bytes(16));
            }
            case 0x6A: case 0x6C:
            {
                int n = r.Byte();
                if (n == 0) return null;
                bool pos = r.Byte() == 1;
                byte[] mag = r.Bytes(n - 1);
                var big = new System.Numerics.BigInteger(mag, isUnsigned: true);
                decimal d = (decimal)big / (decimal)Math.Pow(10, Scale);
                return pos ? d : -d;
            }
            case 0x28:
            {
                int n = r.Byte();
                if (n == 0) return null;
                byte[] b = r.Bytes(3);
                return new DateTime(1, 1, 1).AddDays(b[0] | b[1] << 8 | b[2] << 16);
            }
            case 0x29: case 0x2A: case 0x2B:
            {
                int n = r.Byte();
                if (n == 0) return null;
                byte[] b = r.Bytes(n);
                int tlen = Scale <= 2 ? 3 : Scale <= 4 ? 4 : 5;
                ulong ticks = 0;
                for (int i = tlen - 1; i >= 0; i--) ticks = ticks << 8 | b[i];
                var time = TimeSpan.FromTicks((long)(ticks * (ulong)Math.Pow(10, 7 - Scale)));
                if (Id == 0x29) return time;
                // For DATETIMEOFFSET the two trailing offset bytes are read with the rest but
                // never applied, so the result is a DateTime without its offset, unlike SQL
                // Server, which keeps the offset.
                int days = b[tlen] | b[tlen + 1] << 8 | b[tlen + 2] << 16;
                return new DateTime(1, 1, 1).AddDays(days).Add(time);
            }
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:
            {
                byte[] b;
                if (Plp) b = r.Plp();
                else
                {
                    ushort n = r.UShort();
                    b = n == 0xFFFF ? null : r.Bytes(n);
                }
                if (b == null) return null;
                if (Id == 0xA5 || Id == 0xAD) return b;
                return Id == 0xE7 || Id == 0xEF ? Encoding.Unicode.GetString(b) : Encoding.Latin1.GetString(b);
            }
            case 0x23: case 0x63: case 0x22:
            {
                int n = r.Int();
                if (n == -1) return null;
                byte[] b = r.Bytes(n);
                return Id == 0x22 ? b : Id == 0x63 ? Encoding.Unicode.GetString(b) : Encoding.Latin1.GetString(b);
            }
            case 0xF1:
            {
                byte[] b = r.Plp();
                return b == null ? null : Encoding.Unicode.GetString(b);
            }
            case 0xF3:
            {
                var rows = new List<object[]>();
                while (r.Byte() == 0x01)
                {
                    var row = new object[TvpColumns.Count];
                    for (int i = 0; i < row.Length; i++) row[i] = TvpColumns[i].type.ReadValue(r);
                    rows.Add(row);
                }
                return rows;
            }
        }
        throw new NotSupportedException("TDS type 0x" + Id.ToString("X2"));
    }

    private static decimal Money(TdsReader r, int n)
    {
        long v = n == 4 ? r.Int() : ((long)r.Int() << 32) | r.UInt();
        return v / 10000m;
    }

    private static DateTime DateTimeOf(int days, uint ticks300) =>
        new DateTime(1900, 1, 1).AddDays(days).AddMilliseconds(Math.Round(ticks300 * 10 / 3.0));
}

/// <summary>Builds a response message of tokens.</summary>
public sealed class TdsWriter
{
    private readonly MemoryStream _ms = new MemoryStream();
    public byte[] ToArray() => _ms.ToArray();
    public void Byte(byte b) => _ms.WriteByte(b);
    public void UShort(int v) { Byte((byte)v); Byte((byte)(v >> 8)); }
    public void Int(int v) => _ms.Write(BitConverter.GetBytes(v));
    public void ULong(ulong v) => _ms.Write(BitConverter.GetBytes(v));
    public void Bytes(byte[] b) => _ms.Write(b);
    public void BVarchar(string s) { Byte((byte)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public void UsVarchar(string s) { UShort(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

    /// <summary>A token whose body is prefixed by its USHORT length.</summary>
    public void Token(byte token, Action<TdsWriter> body)
    {
        var inner = new TdsWriter();
        body(inner);
        byte[] b = inner.ToArray();
        Byte(token);
        UShort(b.Length);
        Bytes(b);
    }

    /// <summary>A DONE token; command is the statement's TDS command code (0xC1 SELECT).</summary>
    public void Done(byte token, int status, long rows, int command = 0xC1) { Byte(token); UShort(status); UShort(command); ULong((ulong)rows); }

    public void Error(string message)
    {
        Token(0xAA, w =>
        {
            w.Int(50000); w.Byte(1); w.Byte(16);
            w.UsVarchar(message.Length > 4000 ? message.Substring(0, 4000) : message);
            w.BVarchar("pgtds"); w.BVarchar(""); w.Int(1);
        });
    }

    public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
    {
        Token(0xE3, w =>
        {
            w.Byte(type);
            w.Byte((byte)newValue.Length); w.Bytes(newValue);
            w.Byte((byte)oldValue.Length); w.Bytes(oldValue);
        });
    }

    public void EnvChange(byte type, string newValue, string oldValue)
    {
        Token(0xE3, w => { w.Byte(type); w.BVarchar(newValue); w.BVarchar(oldValue); });
    }
}
