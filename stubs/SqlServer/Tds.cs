// Part of the SQL Server stand-in (see Program.cs): TDS packets, and the reading and writing of
// the values inside TDS messages (MS-TDS 2.2).
using System.Buffers.Binary;
using System.Net.Sockets;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

static class PacketType
{
    public const byte SqlBatch = 1, Rpc = 3, Reply = 4, Attention = 6, BulkLoad = 7, TransactionManager = 14, Login7 = 16, PreLogin = 18;
}

// One client connection: whole messages in, whole messages out (split into packets of PacketSize).
// With MARS the TDS packets travel inside the packets of the Session Multiplex Protocol (MC-SMP),
// each session (SID) with its own messages; requests are answered one at a time, in arrival order,
// each in the framing that it came in.
sealed class TdsChannel
{
    sealed class SmpSession
    {
        public MemoryStream Received = new();
        public MemoryStream Message = new();
        public byte MessageType;
        public uint SendSeq, RecvSeq, ClientWindow = 4, Advertised = 4;
    }

    private readonly NetworkStream stream;
    private readonly Dictionary<ushort, SmpSession> sessions = new();
    private readonly Queue<(ushort sid, byte type, byte[] message)> complete = new();
    private readonly MemoryStream plainMessage = new();
    public int PacketSize = 4096;

    public TdsChannel(NetworkStream stream) { this.stream = stream; }

    // The next message, or null when the client has gone. Type is the first packet's type.
    public byte[] Read(out byte type, out ushort sid)
    {
        while (complete.Count == 0)
        {
            // an SMP packet begins with 0x53, a TDS packet with its type (at most 0x12)
            var header = new byte[8];
            if (!ReadExactly(header, 1)) { type = 0; sid = 0; return null; }
            if (header[0] == 0x53) { if (!ReadSmp()) { type = 0; sid = 0; return null; } continue; }
            if (!ReadExactly(header, 7, 1)) { type = 0; sid = 0; return null; }
            var body = new byte[BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2)) - 8];
            if (!ReadExactly(body, body.Length)) { type = 0; sid = 0; return null; }
            if (plainMessage.Length == 0) plainType = header[0];
            plainMessage.Write(body);
            if ((header[1] & 1) != 0)
            {
                complete.Enqueue((0, plainType, plainMessage.ToArray()));
                plainMessage.SetLength(0);
            }
        }
        var next = complete.Dequeue();
        type = next.type;
        sid = next.sid;
        return next.message;
    }
    private byte plainType;

    // one SMP packet (its first byte read already): SYN opens a session, ACK moves the window,
    // FIN closes it, DATA carries TDS packets
    private bool ReadSmp()
    {
        var h = new byte[16];
        if (!ReadExactly(h, 15, 1)) return false;
        byte flags = h[1];
        ushort sid = BinaryPrimitives.ReadUInt16LittleEndian(h.AsSpan(2));
        int length = BinaryPrimitives.ReadInt32LittleEndian(h.AsSpan(4));
        uint seq = BinaryPrimitives.ReadUInt32LittleEndian(h.AsSpan(8));
        uint window = BinaryPrimitives.ReadUInt32LittleEndian(h.AsSpan(12));
        var data = new byte[length - 16];
        if (!ReadExactly(data, data.Length)) return false;
        if (!sessions.TryGetValue(sid, out var s)) sessions[sid] = s = new SmpSession();
        s.ClientWindow = window;
        if (flags == 0x04)
        {
            sessions.Remove(sid);
            WriteSmp(0x04, sid, s.SendSeq, s.RecvSeq + 4, Array.Empty<byte>());
        }
        if (flags != 0x08) return true;

        s.RecvSeq = seq;
        if (s.RecvSeq >= s.Advertised)
        {
            s.Advertised = s.RecvSeq + 4;
            WriteSmp(0x02, sid, s.SendSeq, s.Advertised, Array.Empty<byte>());
        }
        s.Received.Write(data);
        var buffer = s.Received.ToArray();
        int at = 0;
        while (buffer.Length - at >= 8)
        {
            int packetLength = BinaryPrimitives.ReadUInt16BigEndian(buffer.AsSpan(at + 2));
            if (buffer.Length - at < packetLength) break;
            if (s.Message.Length == 0) s.MessageType = buffer[at];
            s.Message.Write(buffer, at + 8, packetLength - 8);
            if ((buffer[at + 1] & 1) != 0)
            {
                complete.Enqueue((sid, s.MessageType, s.Message.ToArray()));
                s.Message = new MemoryStream();
            }
            at += packetLength;
        }
        s.Received = new MemoryStream();
        s.Received.Write(buffer, at, buffer.Length - at);
        return true;
    }

    private void WriteSmp(byte flags, ushort sid, uint seq, uint window, byte[] data)
    {
        var h = new byte[16 + data.Length];
        h[0] = 0x53;
        h[1] = flags;
        BinaryPrimitives.WriteUInt16LittleEndian(h.AsSpan(2), sid);
        BinaryPrimitives.WriteInt32LittleEndian(h.AsSpan(4), h.Length);
        BinaryPrimitives.WriteUInt32LittleEndian(h.AsSpan(8), seq);
        BinaryPrimitives.WriteUInt32LittleEndian(h.AsSpan(12), window);
        data.CopyTo(h, 16);
        stream.Write(h);
    }

    private bool ReadExactly(byte[] buffer, int count, int at = 0)
    {
        int done = 0;
        while (done < count)
        {
            int n = stream.Read(buffer, at + done, count - done);
            if (n == 0) return false;
            done += n;
        }
        return true;
    }

    public void Send(ushort sid, byte type, byte[] payload)
    {
        int chunk = PacketSize - 8, offset = 0;
        byte packetId = 1;
        do
        {
            int n = Math.Min(chunk, payload.Length - offset);
            var packet = new byte[n + 8];
            packet[0] = type;
            packet[1] = (byte)(offset + n >= payload.Length ? 1 : 0);
            BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)(n + 8));
            packet[6] = packetId++;
            Array.Copy(payload, offset, packet, 8, n);
            if (!sessions.ContainsKey(sid)) stream.Write(packet);
            else
            {
                var s = sessions[sid];
                var first = new byte[1];
                while (s.SendSeq + 1 > s.ClientWindow)
                    if (!ReadExactly(first, 1) || !ReadSmp()) throw new IOException("the client went away");
                s.SendSeq++;
                s.Advertised = s.RecvSeq + 4;
                WriteSmp(0x08, sid, s.SendSeq, s.Advertised, packet);
            }
            offset += n;
        } while (offset < payload.Length);
        stream.Flush();
    }
}

sealed class TdsReader
{
    private readonly byte[] data;
    public int Position;

    public TdsReader(byte[] data, int position = 0) { this.data = data; Position = position; }

    public int Remaining => data.Length - Position;
    public byte Byte() => data[Position++];
    public ushort UInt16() { var v = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(Position)); Position += 2; return v; }
    public int Int32() { var v = BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(Position)); Position += 4; return v; }
    public uint UInt32() { var v = BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(Position)); Position += 4; return v; }
    public long Int64() { var v = BinaryPrimitives.ReadInt64LittleEndian(data.AsSpan(Position)); Position += 8; return v; }
    public ulong UInt64() { var v = BinaryPrimitives.ReadUInt64LittleEndian(data.AsSpan(Position)); Position += 8; return v; }
    public byte[] Bytes(int n) { var v = data.AsSpan(Position, n).ToArray(); Position += n; return v; }
    public string Ucs2(int chars) { var v = Encoding.Unicode.GetString(data, Position, chars * 2); Position += chars * 2; return v; }
    public string BVarchar() => Ucs2(Byte());
    public string UsVarchar() => Ucs2(UInt16());

    // ALL_HEADERS of SQL batches and RPC requests (TDS 7.2 and later): skipped
    public void SkipAllHeaders()
    {
        // SQL Server reads the transaction descriptor and the outstanding-request count from these
        // headers. This stub skips them whole, so they never tie a request to a transaction here.
        if (Remaining < 4) return;
        int total = BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(Position));
        if (total >= 4 && total <= Remaining) Position += total;
    }
}

sealed class TdsWriter
{
    private readonly MemoryStream buffer = new();

    public byte[] ToArray() => buffer.ToArray();
    public TdsWriter Byte(int v) { buffer.WriteByte((byte)v); return this; }
    public TdsWriter UInt16(int v) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(b, (ushort)v); buffer.Write(b); return this; }
    public TdsWriter Int32(int v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(b, v); buffer.Write(b); return this; }
    public TdsWriter UInt32(uint v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteUInt32LittleEndian(b, v); buffer.Write(b); return this; }
    public TdsWriter Int64(long v) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(b, v); buffer.Write(b); return this; }
    public TdsWriter Bytes(byte[] v) { buffer.Write(v); return this; }
    public TdsWriter Ucs2(string v) { buffer.Write(Encoding.Unicode.GetBytes(v)); return this; }
    public TdsWriter BVarchar(string v) { Byte(v.Length); return Ucs2(v); }
    public TdsWriter UsVarchar(string v) { UInt16(v.Length); return Ucs2(v); }
}

// TYPE_INFO of a parameter, a table-valued parameter's column or a bulk-load column
sealed class TypeInfo
{
    public byte Type;
    public int MaxLength;
    public byte Precision, Scale;
    public bool Plp;
    public string TypeName = "";
    public List<TypeInfo> Columns;          // table-valued parameter
    public List<bool> DefaultColumns;        // table-valued parameter: columns sent without data

    public const byte Tvp = 0xF3;
    static readonly Encoding Ansi;

    static TypeInfo()
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        Ansi = Encoding.GetEncoding(1252);
    }

    public static TypeInfo Read(TdsReader r)
    {
        var t = new TypeInfo { Type = r.Byte() };
        switch (t.Type)
        {
            case 0x1F: t.MaxLength = 0; break;                          // NULLTYPE
            case 0x30: case 0x32: t.MaxLength = 1; break;               // INT1, BIT
            case 0x34: t.MaxLength = 2; break;                          // INT2
            case 0x38: case 0x3A: case 0x3B: case 0x7A: t.MaxLength = 4; break;  // INT4, DATETIM4, FLT4, MONEY4
            case 0x3C: case 0x3D: case 0x3E: case 0x7F: t.MaxLength = 8; break;  // MONEY, DATETIME, FLT8, INT8
            case 0x24: case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F:      // GUID, INTN, BITN, FLTN, MONEYN, DATETIMN
            case 0x2F: case 0x27: case 0x2D: case 0x25:                            // CHAR, VARCHAR, BINARY, VARBINARY
                t.MaxLength = r.Byte(); break;
            case 0x37: case 0x3F: case 0x6A: case 0x6C:                            // DECIMAL, NUMERIC, DECIMALN, NUMERICN
                t.MaxLength = r.Byte(); t.Precision = r.Byte(); t.Scale = r.Byte(); break;
            case 0x28: break;                                                      // DATEN
            case 0x29: case 0x2A: case 0x2B: t.Scale = r.Byte(); break;            // TIMEN, DATETIME2N, DATETIMEOFFSETN
            case 0xA5: case 0xAD:                                                  // BIGVARBIN, BIGBINARY
                t.MaxLength = r.UInt16(); t.Plp = t.MaxLength == 0xFFFF; break;
            case 0xA7: case 0xAF: case 0xE7: case 0xEF:                            // BIGVARCHR, BIGCHAR, NVARCHAR, NCHAR
                t.MaxLength = r.UInt16(); t.Plp = t.MaxLength == 0xFFFF; r.Bytes(5); break;
            case 0x23: case 0x63:                                                  // TEXT, NTEXT
                t.MaxLength = r.Int32(); r.Bytes(5); break;
            case 0x22: t.MaxLength = r.Int32(); break;                             // IMAGE
            case 0xF1:                                                             // XML
                t.Plp = true;
                if (r.Byte() != 0) { r.BVarchar(); r.BVarchar(); r.UsVarchar(); }
                break;
            case Tvp:
                r.BVarchar(); r.BVarchar(); t.TypeName = r.BVarchar();
                t.Columns = new List<TypeInfo>();
                t.DefaultColumns = new List<bool>();
                int count = r.UInt16();
                if (count != 0xFFFF)
                    for (int i = 0; i < count; i++)
                    {
                        r.UInt32();
                        int flags = r.UInt16();
                        t.Columns.Add(Read(r));
                        r.BVarchar();
                        t.DefaultColumns.Add((flags & 0x200) != 0);
                    }
                for (byte token = r.Byte(); token != 0; token = r.Byte())
                {
                    int n = r.UInt16();
                    r.Bytes(token == 0x10 ? n * 2 : n * 3);                // TVP_ORDER_UNIQUE, TVP_COLUMN_ORDERING
                }
                break;
            default:
                // Types not listed here throw, among them sql_variant and CLR user-defined types.
                // SQL Server accepts those as parameters.
                throw new NotSupportedException("TDS type 0x" + t.Type.ToString("X2") + " is not handled by the stand-in");
        }
        return t;
    }

    // The value that follows a TYPE_INFO: null for NULL, else bool, long, double, decimal, DateTime,
    // DateTimeOffset, TimeSpan, Guid, string, byte[], or for a table-valued parameter a List<object[]>.
    public object ReadValue(TdsReader r)
    {
        switch (Type)
        {
            case 0x1F: return null;
            case 0x30: return (long)r.Byte();
            case 0x32: return r.Byte() != 0;
            case 0x34: return (long)(short)r.UInt16();
            case 0x38: return (long)r.Int32();
            case 0x7F: return r.Int64();
            case 0x3B: return (double)BitConverter.Int32BitsToSingle(r.Int32());
            case 0x3E: return BitConverter.Int64BitsToDouble(r.Int64());
            case 0x3A: case 0x7A: return Decode(r.Bytes(4));
            case 0x3D: case 0x3C: return Decode(r.Bytes(8));
            case Tvp:
                var rows = new List<object[]>();
                for (byte token = r.Byte(); token == 1; token = r.Byte())
                {
                    var row = new object[Columns.Count];
                    for (int i = 0; i < row.Length; i++)
                        if (!DefaultColumns[i]) row[i] = Columns[i].ReadValue(r);
                    rows.Add(row);
                }
                return rows;
        }
        byte[] bytes;
        if (Plp)
        {
            ulong total = r.UInt64();
            if (total == ulong.MaxValue) return null;
            var all = new MemoryStream();
            for (int n = r.Int32(); n != 0; n = r.Int32()) all.Write(r.Bytes(n));
            bytes = all.ToArray();
        }
        else if (Type == 0x23 || Type == 0x63 || Type == 0x22)
        {
            int n = r.Int32();
            if (n == -1) return null;
            bytes = r.Bytes(n);
        }
        else if (Type >= 0xA5 && Type != 0xF3)
        {
            int n = r.UInt16();
            if (n == 0xFFFF) return null;
            bytes = r.Bytes(n);
        }
        else
        {
            int n = r.Byte();
            if (n == 0) return null;
            bytes = r.Bytes(n);
        }
        return Decode(bytes);
    }

    private object Decode(byte[] b)
    {
        switch (Type)
        {
            case 0xE7: case 0xEF: case 0x63: case 0xF1: return Encoding.Unicode.GetString(b);
            // These bytes are always read as Windows-1252, whatever the five skipped collation
            // bytes in TYPE_INFO say. SQL Server decodes them by the collation's code page.
            case 0xA7: case 0xAF: case 0x23: case 0x2F: case 0x27: return Ansi.GetString(b);
            case 0xA5: case 0xAD: case 0x22: case 0x2D: case 0x25: return b;
            case 0x24: return new Guid(b);
            case 0x68: return b[0] != 0;
            case 0x26:
                return b.Length switch { 1 => (long)b[0], 2 => (long)BitConverter.ToInt16(b), 4 => (long)BitConverter.ToInt32(b), _ => BitConverter.ToInt64(b) };
            case 0x6D: return b.Length == 4 ? BitConverter.ToSingle(b) : BitConverter.ToDouble(b);
            case 0x37: case 0x3F: case 0x6A: case 0x6C:
                var magnitude = new BigInteger(b.AsSpan(1), isUnsigned: true);
                decimal value = (decimal)magnitude / (decimal)BigInteger.Pow(10, Scale);
                return b[0] == 1 ? value : -value;
            case 0x3C: case 0x7A: case 0x6E:
                if (b.Length == 4) return BitConverter.ToInt32(b) / 10000m;
                return (((long)BitConverter.ToInt32(b, 0) << 32) | BitConverter.ToUInt32(b, 4)) / 10000m;
            case 0x3D: case 0x3A: case 0x6F:
                if (b.Length == 4)
                    return new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2));
                return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, 4) * 10 / 3.0));
            case 0x28: return DateFrom(b, 0);
            case 0x29: return TimeFrom(b, 0, b.Length);
            case 0x2A: return DateFrom(b, b.Length - 3).Add(TimeFrom(b, 0, b.Length - 3));
            case 0x2B:
                int offsetMinutes = BitConverter.ToInt16(b, b.Length - 2);
                var utc = DateFrom(b, b.Length - 5).Add(TimeFrom(b, 0, b.Length - 5));
                return new DateTimeOffset(utc.AddMinutes(offsetMinutes), TimeSpan.FromMinutes(offsetMinutes));
        }
        throw new NotSupportedException("TDS type 0x" + Type.ToString("X2") + " is not handled by the stand-in");
    }

    private static DateTime DateFrom(byte[] b, int at) => new DateTime(1, 1, 1).AddDays(b[at] | b[at + 1] << 8 | b[at + 2] << 16);

    private TimeSpan TimeFrom(byte[] b, int at, int length)
    {
        long units = 0;
        for (int i = length - 1; i >= 0; i--) units = units << 8 | b[at + i];
        return TimeSpan.FromTicks(units * (long)Math.Pow(10, 7 - Scale));
    }
}
