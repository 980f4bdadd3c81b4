// Part of the SQL Server stand-in (see Program.cs): one client connection, from pre-login to the end.
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn;

/// <summary>
/// Reads TDS messages from one client in turn and answers each with a single reply: the login opens
/// the Executor that all later requests share, and batches, RPCs, transaction requests and bulk
/// loads go to it.
/// </summary>
sealed class Session
{
    const ushort SpExecuteSql = 10;

    private readonly TcpClient client;
    private readonly string postgres;
    private readonly TdsChannel channel;
    private Executor executor;

    public Session(TcpClient client, string postgres)
    {
        this.client = client;
        this.postgres = postgres;
        channel = new TdsChannel(client.GetStream());
    }

    public void Run()
    {
        try
        {
            byte[] message;
            while ((message = channel.Read(out byte type, out ushort sid)) != null)
            {
                var w = new TdsWriter();
                switch (type)
                {
                    case PacketType.PreLogin:
                        PreLogin(message, w);
                        break;
                    case PacketType.Login7:
                        int packetSize = Login(message, w);
                        channel.Send(sid, PacketType.Reply, w.ToArray());
                        if (packetSize == 0) return;
                        channel.PacketSize = packetSize;
                        continue;
                    case PacketType.SqlBatch: Batch(message, w); break;
                    case PacketType.Rpc: Rpc(message, w); break;
                    case PacketType.TransactionManager: TransactionManager(message, w); break;
                    case PacketType.BulkLoad: executor.BulkLoad(message, w); break;
                    // An attention gets only a DONE with its attention flag: requests run one at a
                    // time, so nothing is cancelled, unlike SQL Server.
                    case PacketType.Attention: Executor.WriteDone(w, 0xFD, 0x20, 0); break;
                    default: Executor.WriteError(w, 50000, 16, "Request type " + type + " is not handled by the stand-in"); Executor.WriteDone(w, 0xFD, 2, 0); break;
                }
                channel.Send(sid, PacketType.Reply, w.ToArray());
            }
        }
        catch (IOException) { }
        catch (Exception e) { Console.WriteLine("session ended: " + e); }
        finally
        {
            executor?.Dispose();
            client.Dispose();
        }
    }

    // PRELOGIN answer: version 16.0, no encryption (ENCRYPT_NOT_SUP), MARS when the client asks for it
    void PreLogin(byte[] m, TdsWriter w)
    {
        bool mars = false;
        for (int at = 0; at + 5 <= m.Length && m[at] != 0xFF; at += 5)
            if (m[at] == 4 && (m[at + 3] << 8 | m[at + 4]) > 0) mars = m[m[at + 1] << 8 | m[at + 2]] == 1;
        byte[][] options = { new byte[] { 16, 0, 0x0F, 0xA0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { (byte)(mars ? 1 : 0) } };
        int offset = options.Length * 5 + 1;
        for (int i = 0; i < options.Length; i++)
        {
            w.Byte(i).Byte(offset >> 8).Byte(offset & 0xFF).Byte(options[i].Length >> 8).Byte(options[i].Length & 0xFF);
            offset += options[i].Length;
        }
        w.Byte(0xFF);
        foreach (var o in options) w.Bytes(o);
    }

    // LOGIN7: opens the PostgreSQL database of the same name; any user and password are let in.
    // The answer: the packet size to use from now on, 0 when the login failed.
    int Login(byte[] m, TdsWriter w)
    {
        uint tdsVersion = BitConverter.ToUInt32(m, 4);
        int packetSize = BitConverter.ToInt32(m, 8);
        string database = new TdsReader(m, BitConverter.ToUInt16(m, 68)).Ucs2(BitConverter.ToUInt16(m, 70));
        if (database == "") database = "solberio";
        try
        {
            executor = new Executor(postgres + ";Database=" + database);
        }
        catch (Exception e)
        {
            Executor.WriteError(w, 4060, 11, "Cannot open database \"" + database + "\" requested by the login. The login failed. " + e.Message);
            Executor.WriteDone(w, 0xFD, 2, 0);
            return 0;
        }
        if (packetSize < 512 || packetSize > 32767) packetSize = 4096;

        EnvChange(w, 1, database, "master");
        w.Byte(0xE3).UInt16(1 + 1 + 5 + 1).Byte(7).Byte(5).Bytes(ResultSet.Collation).Byte(0);
        w.Byte(0xAD);
        const string program = "Microsoft SQL Server";
        w.UInt16(1 + 4 + 1 + program.Length * 2 + 4).Byte(1);
        w.Byte((int)(tdsVersion >> 24)).Byte((int)(tdsVersion >> 16) & 0xFF).Byte((int)(tdsVersion >> 8) & 0xFF).Byte((int)tdsVersion & 0xFF);
        w.BVarchar(program).Byte(16).Byte(0).Byte(0x0F).Byte(0xA0);
        EnvChange(w, 4, packetSize.ToString(), "4096");
        Executor.WriteDone(w, 0xFD, 0, 0);
        return packetSize;
    }

    static void EnvChange(TdsWriter w, int type, string newValue, string oldValue)
    {
        w.Byte(0xE3).UInt16(1 + 1 + newValue.Length * 2 + 1 + oldValue.Length * 2).Byte(type).BVarchar(newValue).BVarchar(oldValue);
    }

    void Batch(byte[] m, TdsWriter w)
    {
        var r = new TdsReader(m);
        r.SkipAllHeaders();
        string text = r.Ucs2(r.Remaining / 2);
        executor.Run(text, new List<Parameter>(), w, false);
    }

    void Rpc(byte[] m, TdsWriter w)
    {
        var r = new TdsReader(m);
        r.SkipAllHeaders();
        while (r.Remaining > 0)
        {
            int nameLength = r.UInt16();
            ushort procId = 0;
            string name = "";
            if (nameLength == 0xFFFF) procId = r.UInt16(); else name = r.Ucs2(nameLength);
            r.UInt16();
            var parameters = new List<Parameter>();
            while (r.Remaining > 0)
            {
                int next = m[r.Position];
                if (next == 0x80 || next == 0xFE || next == 0xFF) { r.Byte(); break; }
                string parameterName = r.BVarchar();
                r.Byte();
                var type = TypeInfo.Read(r);
                parameters.Add(new Parameter { Name = parameterName, Value = type.ReadValue(r) });
            }

            string bare = name.Replace("[", "").Replace("]", "").ToLowerInvariant();
            if (procId == SpExecuteSql || bare == "sp_executesql" || bare == "sys.sp_executesql")
            {
                string statement = Convert.ToString(parameters[0].Value);
                var values = parameters.Skip(2).ToList();
                if (parameters.Count > 1 && values.Count > 0 && values.Any(p => p.Name == ""))
                    values = Positional(Convert.ToString(parameters[1].Value), values);
                bool ok = executor.Run(statement, values, w, true);
                Executor.WriteReturnStatus(w, ok ? 0 : -6);
                Executor.WriteDone(w, 0xFE, ok ? 0 : 2, -1);
            }
            else if (procId != 0)
            {
                Executor.WriteError(w, 2812, 16, "Procedure number " + procId + " is not handled by the stand-in");
                Executor.WriteDone(w, 0xFE, 2, 0);
            }
            else
                executor.Call(name, parameters, w);
        }
    }

    // parameters of sp_executesql sent without names take the names of its parameter list, in order
    static List<Parameter> Positional(string definitions, List<Parameter> values)
    {
        var names = definitions.Split(',').Select(d => d.Trim().Split(' ')[0]).ToList();
        for (int i = 0; i < values.Count && i < names.Count; i++)
            if (values[i].Name == "") values[i].Name = names[i];
        return values;
    }

    // Transaction-manager requests (SqlTransaction; ODBC with autocommit off): begin, commit, rollback
    void TransactionManager(byte[] m, TdsWriter w)
    {
        var r = new TdsReader(m);
        r.SkipAllHeaders();
        int request = r.UInt16();
        if (Environment.GetEnvironmentVariable("STANDIN_LOG") == "1") Console.WriteLine("[TransactionManager] request " + request + " " + Convert.ToHexString(m));
        // Every transaction gets the same descriptor, 1, where SQL Server gives each its own.
        byte[] descriptor = BitConverter.GetBytes(1L);
        void Began() => w.Byte(0xE3).UInt16(1 + 1 + 8 + 1).Byte(8).Byte(8).Bytes(descriptor).Byte(0);
        void Ended(int type) => w.Byte(0xE3).UInt16(1 + 1 + 1 + 8).Byte(type).Byte(0).Byte(8).Bytes(descriptor);
        try
        {
            switch (request)
            {
                case 5:                                              // TM_BEGIN_XACT
                    executor.Begin(); Began(); break;
                case 7:                                              // TM_COMMIT_XACT
                case 8:                                              // TM_ROLLBACK_XACT
                    r.BVarchar();
                    bool again = r.Remaining > 0 && (r.Byte() & 1) != 0;
                    if (request == 7) executor.Commit(); else executor.Rollback();
                    Ended(request == 7 ? 9 : 10);
                    if (again) { executor.Begin(); Began(); }
                    break;
                // Other requests, such as a savepoint, are answered with a plain DONE and change
                // nothing.
                default:
                    break;
            }
            Executor.WriteDone(w, 0xFD, 0, 0);
        }
        catch (Exception e)
        {
            Executor.WriteError(w, 3902, 16, e.Message);
            Executor.WriteDone(w, 0xFD, 2, 0);
        }
    }
}
