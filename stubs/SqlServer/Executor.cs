// Part of the SQL Server stand-in (see Program.cs): runs each statement on PostgreSQL and writes what
// it gives back as TDS tokens: result sets (COLMETADATA, ROW), row counts (DONE) and errors (ERROR).
// A PostgreSQL function that returns refcursors gives one result set per cursor, as a T-SQL
// procedure with several SELECTs does; one that returns void gives none. The rows of a bulk load
// (SqlBulkCopy: INSERT BULK, then a message of type 7) are inserted into its table. A parameter ''
// of a date type is read as 1900-01-01, as SQL Server reads it.
using System.Globalization;
using System.Numerics;
using System.Text;
using Npgsql;
using NpgsqlTypes;

namespace SqlServerStandIn;

/// <summary>
/// Runs each translated statement on PostgreSQL and answers in TDS, reading every result set whole
/// before sending any, and fetching refcursor results as sets of their own. Unlike SQL Server,
/// column types come from the .NET field types and the values, a failed statement gives error 50000
/// (a bulk load 4815), and a procedure's return status is only 0 or -6.
/// </summary>
sealed class Parameter
{
    public string Name;
    public object Value;
}

sealed class Executor : IDisposable
{
    const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
    const int DoneMore = 0x1, DoneError = 0x2, DoneCount = 0x10;
    static readonly bool Log = Environment.GetEnvironmentVariable("STANDIN_LOG") == "1";

    private readonly NpgsqlConnection connection;
    private NpgsqlTransaction transaction;     // begun by the client (BEGIN TRAN or a transaction-manager request)

    public Executor(string connectionString)
    {
        connection = new NpgsqlConnection(connectionString);
        connection.Open();
    }

    public void Dispose() => connection.Dispose();

    public bool InTransaction => transaction != null;

    // a client transaction; @@trancount reads standin.trancount, which PostgreSQL forgets at its end
    public void Begin()
    {
        // A nested begin is ignored and the count stays 1, where SQL Server raises @@TRANCOUNT by
        // one.
        if (transaction != null) return;
        transaction = connection.BeginTransaction();
        using var cmd = new NpgsqlCommand("select set_config('standin.trancount', '1', true)", connection, transaction);
        cmd.ExecuteNonQuery();
    }
    /// <summary>
    /// Commit or rollback with no open transaction does nothing here; SQL Server raises an error.
    /// </summary>
    public void Commit() { transaction?.Commit(); transaction = null; }
    public void Rollback() { transaction?.Rollback(); transaction = null; }

    // A SQL batch, or the statement of sp_executesql (inProc): false when a statement failed
    public bool Run(string text, IList<Parameter> parameters, TdsWriter w, bool inProc)
    {
        var statements = Sql.Translate(text, parameters.Select(p => p.Name).ToList());
        foreach (var st in statements)
            if (!RunStatement(st, parameters, w, inProc ? DoneInProc : Done)) return false;
        if (!inProc) WriteDone(w, Done, 0, -1);
        return true;
    }

    // A stored procedure called by name: a PostgreSQL function of that name, with named arguments
    public void Call(string name, IList<Parameter> parameters, TdsWriter w)
    {
        var st = new Statement();
        var args = new List<string>();
        for (int i = 0; i < parameters.Count; i++)
        {
            args.Add(parameters[i].Name.TrimStart('@').ToLowerInvariant() + " => $" + (i + 1));
            st.Parameters.Add(i);
        }
        st.Text = "select * from " + name.Replace("[", "").Replace("]", "") + "(" + string.Join(", ", args) + ")";
        bool ok = RunStatement(st, parameters, w, DoneInProc);
        WriteReturnStatus(w, ok ? 0 : -6);
        WriteDone(w, DoneProc, ok ? 0 : DoneError, -1);
    }

    public static void WriteReturnStatus(TdsWriter w, int status) => w.Byte(0x79).Int32(status);

    bool RunStatement(Statement st, IList<Parameter> parameters, TdsWriter w, byte doneToken)
    {
        if (Log) Console.WriteLine("[" + st.Kind + "] " + st.Text + (st.Parameters.Count > 0 ? "  -- " + string.Join(", ", st.Parameters.Select(i => parameters[i].Name + "=" + Literal(parameters[i].Value))) : ""));
        try
        {
            switch (st.Kind)
            {
                case StatementKind.NoOp: WriteDone(w, doneToken, DoneMore, -1); return true;
                case StatementKind.Begin: Begin(); WriteDone(w, doneToken, DoneMore, -1); return true;
                case StatementKind.Commit: Commit(); WriteDone(w, doneToken, DoneMore, -1); return true;
                case StatementKind.Rollback: Rollback(); WriteDone(w, doneToken, DoneMore, -1); return true;
                case StatementKind.BulkInsert: bulkTable = st.Text; WriteDone(w, doneToken, DoneMore, -1); return true;
            }
            var tx = transaction ?? connection.BeginTransaction();
            try
            {
                var results = new List<ResultSet>();
                int affected;
                using (var cmd = new NpgsqlCommand(st.Text, connection, tx))
                {
                    cmd.CommandTimeout = 0;
                    // SQL Server reads '' as a datetime as 1900-01-01: the parameters of a date type get that value
                    var types = st.Parameters.Any(i => parameters[i].Value as string == "") ? ParameterTypes(st.Text, tx) : null;
                    for (int k = 0; k < st.Parameters.Count; k++)
                    {
                        object value = parameters[st.Parameters[k]].Value;
                        if (value as string == "" && types != null && k < types.Length && (types[k].StartsWith("timestamp") || types[k] == "date"))
                            value = "1900-01-01";
                        cmd.Parameters.Add(ToNpgsql(value));
                    }
                    using var reader = cmd.ExecuteReader();
                    do
                    {
                        if (reader.FieldCount > 0) results.Add(ResultSet.Read(reader, st.Names));
                    } while (reader.NextResult());
                    affected = reader.RecordsAffected;
                }
                // Cursors are fetched and the transaction committed before anything is written, so
                // a failure sends an error and no rows, where SQL Server streams rows as they
                // come.
                var all = new List<ResultSet>();
                foreach (var rs in results)
                {
                    if (rs.IsVoid) continue;
                    if (!rs.IsCursors) { all.Add(rs); continue; }
                    foreach (var row in rs.Rows)
                        foreach (var cursor in row.Where(c => c != null))
                        {
                            using var fetch = new NpgsqlCommand("fetch all from \"" + cursor.ToString().Replace("\"", "\"\"") + "\"", connection, tx);
                            using var reader = fetch.ExecuteReader();
                            all.Add(ResultSet.Read(reader, st.Names));
                        }
                }
                if (transaction == null) tx.Commit();
                foreach (var rs in all)
                {
                    rs.Write(w);
                    WriteDone(w, doneToken, DoneMore | DoneCount, rs.Rows.Count);
                }
                if (results.Count == 0) WriteDone(w, doneToken, DoneMore | (affected >= 0 ? DoneCount : 0), affected);
                else if (all.Count == 0) WriteDone(w, doneToken, DoneMore, -1);
                return true;
            }
            catch
            {
                if (transaction == null) tx.Rollback();
                throw;
            }
        }
        catch (Exception e)
        {
            // A PostgreSQL error rolls back the client's whole transaction, while SQL Server keeps
            // it open after most errors unless XACT_ABORT is on.
            if (transaction != null && e is PostgresException) { transaction.Rollback(); transaction = null; }
            string message = e is PostgresException pe ? pe.MessageText + (pe.Detail != null ? " (" + pe.Detail + ")" : "") : e.Message;
            if (Log) Console.WriteLine("  error: " + message);
            WriteError(w, 50000, 16, message);
            // in a procedure call (DONEINPROC) its RETURNSTATUS and DONEPROC follow: DONE_MORE tells the client so
            WriteDone(w, doneToken, DoneError | (doneToken == DoneInProc ? DoneMore : 0), -1);
            return false;
        }
    }

    // the types that PostgreSQL gives the parameters of a statement (PREPARE, then pg_prepared_statements);
    // null when it can't be prepared
    string[] ParameterTypes(string sql, NpgsqlTransaction tx)
    {
        tx.Save("standin_types");
        try
        {
            using (var prepare = new NpgsqlCommand("prepare standin_types as " + sql, connection, tx)) prepare.ExecuteNonQuery();
            string[] types;
            using (var select = new NpgsqlCommand("select parameter_types::text[] from pg_prepared_statements where name = 'standin_types'", connection, tx))
                types = (string[])select.ExecuteScalar();
            using (var deallocate = new NpgsqlCommand("deallocate standin_types", connection, tx)) deallocate.ExecuteNonQuery();
            tx.Release("standin_types");
            return types;
        }
        catch (PostgresException)
        {
            tx.Rollback("standin_types");
            return null;
        }
    }

    private string bulkTable;                  // the table of the last INSERT BULK, which the bulk load fills

    // A bulk load (SqlBulkCopy), after its INSERT BULK: COLMETADATA (the columns that it fills, with their
    // TYPE_INFO), ROW tokens with the values, DONE. The rows are inserted into the table, in one
    // transaction (or the client's); the answer is DONE with the row count, or the error.
    public void BulkLoad(byte[] message, TdsWriter w)
    {
        try
        {
            if (bulkTable == null) throw new InvalidOperationException("A bulk load came without INSERT BULK");
            var r = new TdsReader(message);
            if (r.Byte() != 0x81) throw new NotSupportedException("A bulk load without COLMETADATA");
            int count = r.UInt16();
            var columns = new List<(string Name, TypeInfo Type)>();
            for (int i = 0; i < count; i++)
            {
                r.UInt32();                                         // user type
                r.UInt16();                                         // flags
                var type = TypeInfo.Read(r);
                if (type.Type == 0x23 || type.Type == 0x63 || type.Type == 0x22)
                    for (int parts = r.Byte(), k = 0; k < parts; k++) r.UsVarchar();   // the table of a text column
                columns.Add((r.BVarchar(), type));
            }
            var rows = new List<object[]>();
            for (byte token = r.Byte(); token == 0xD1; token = r.Byte())
                rows.Add(columns.Select(c => c.Type.ReadValue(r)).ToArray());

            string sql = "insert into " + bulkTable + " (" + string.Join(", ", columns.Select(c => "\"" + c.Name.ToLowerInvariant().Replace("\"", "\"\"") + "\""))
                + ") values (" + string.Join(", ", columns.Select((c, i) => "$" + (i + 1))) + ")";
            if (Log) Console.WriteLine("[BulkLoad] " + sql + "  -- " + rows.Count + " rows");
            var tx = transaction ?? connection.BeginTransaction();
            try
            {
                foreach (var row in rows)
                {
                    using var cmd = new NpgsqlCommand(sql, connection, tx);
                    foreach (var value in row) cmd.Parameters.Add(ToNpgsql(value));
                    cmd.ExecuteNonQuery();
                }
                if (transaction == null) tx.Commit();
            }
            catch
            {
                if (transaction == null) tx.Rollback();
                throw;
            }
            WriteDone(w, Done, DoneCount, rows.Count);
        }
        catch (Exception e)
        {
            if (transaction != null && e is PostgresException) { transaction.Rollback(); transaction = null; }
            string text = e is PostgresException pe ? pe.MessageText + (pe.Detail != null ? " (" + pe.Detail + ")" : "") : e.Message;
            if (Log) Console.WriteLine("  error: " + text);
            WriteError(w, 4815, 16, text);
            WriteDone(w, Done, DoneError, -1);
        }
        finally
        {
            bulkTable = null;
        }
    }

    public static void WriteDone(TdsWriter w, byte token, int status, long count)
    {
        w.Byte(token).UInt16(status).UInt16(0).Int64(count < 0 ? 0 : count);
    }

    public static void WriteError(TdsWriter w, int number, int severity, string message)
    {
        const string server = "SolbeRioStandIn";
        // The state is always 1 and the line number always 1; SQL Server reports the real state
        // and the statement's line.
        w.Byte(0xAA).UInt16(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4);
        w.Int32(number).Byte(1).Byte(severity).UsVarchar(message).BVarchar(server).BVarchar("").Int32(1);
    }

    static NpgsqlParameter ToNpgsql(object value)
    {
        if (value is byte[] bytes) return new NpgsqlParameter { Value = bytes, NpgsqlDbType = NpgsqlDbType.Bytea };
        // Every other value goes as text of unknown type: PostgreSQL gives it the type that the
        // statement or the function's argument asks for, as SQL Server converts its parameters.
        return new NpgsqlParameter { Value = (object)Literal(value) ?? DBNull.Value, NpgsqlDbType = NpgsqlDbType.Unknown };
    }

    static string Literal(object value)
    {
        switch (value)
        {
            case null: return null;
            case bool b: return b ? "true" : "false";
            case DateTime d: return d.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture);
            case DateTimeOffset o: return o.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFFzzz", CultureInfo.InvariantCulture);
            case TimeSpan t: return t.ToString("c", CultureInfo.InvariantCulture);
            case List<object[]> rows: return ArrayOfRows(rows);
            case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
            default: return value.ToString();
        }
    }

    // A table-valued parameter as the text of an array of rows: {"(a,b)","(c,d)"}
    static string ArrayOfRows(List<object[]> rows)
    {
        static string Quoted(string s) => "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        var items = rows.Select(row => Quoted("(" + string.Join(",", row.Select(v => v == null ? "" : Quoted(Literal(v)))) + ")"));
        return "{" + string.Join(",", items) + "}";
    }
}

// One result set, read whole so that each column's TDS type can be chosen from its values.
sealed class ResultSet
{
    enum Kind { Bit, Int, Decimal, Float, DateTime, Text, Binary }

    sealed class Column
    {
        public string Name;
        public Kind Kind;
        public int Size;          // Int: 1, 2, 4, 8; Float: 4, 8
        public int Scale;         // Decimal
        public bool Max;          // Text, Binary: (max), sent in parts
    }

    private readonly List<Column> columns = new();
    public readonly List<object[]> Rows = new();
    public bool IsVoid, IsCursors;

    public static ResultSet Read(NpgsqlDataReader reader, Dictionary<string, string> names)
    {
        var rs = new ResultSet();
        var schema = reader.GetColumnSchema();
        int n = reader.FieldCount;
        var types = new string[n];
        for (int i = 0; i < n; i++)
        {
            types[i] = reader.GetDataTypeName(i);
            string name = reader.GetName(i);
            if (name == "?column?") name = "";
            else if (names.TryGetValue(name, out var written)) name = written;
            var c = new Column { Name = name };
            var type = reader.GetFieldType(i);
            if (type == typeof(bool)) c.Kind = Kind.Bit;
            else if (type == typeof(short)) { c.Kind = Kind.Int; c.Size = 2; }
            else if (type == typeof(int)) { c.Kind = Kind.Int; c.Size = 4; }
            else if (type == typeof(long) || type == typeof(uint)) { c.Kind = Kind.Int; c.Size = 8; }
            else if (type == typeof(decimal)) { c.Kind = Kind.Decimal; c.Scale = schema[i].NumericScale ?? -1; }
            else if (type == typeof(float)) { c.Kind = Kind.Float; c.Size = 4; }
            else if (type == typeof(double)) { c.Kind = Kind.Float; c.Size = 8; }
            else if (type == typeof(DateTime)) c.Kind = Kind.DateTime;
            else if (type == typeof(byte[])) c.Kind = Kind.Binary;
            else c.Kind = Kind.Text;
            rs.columns.Add(c);
        }
        rs.IsVoid = n == 1 && types[0] == "void";
        rs.IsCursors = n > 0 && types.All(t => t == "refcursor");
        while (reader.Read())
        {
            var row = new object[n];
            for (int i = 0; i < n; i++)
            {
                if (reader.IsDBNull(i) || rs.IsVoid) continue;
                object v = reader.GetValue(i);
                var c = rs.columns[i];
                if (c.Kind == Kind.Text && v is not string)
                    v = v is TimeSpan t ? t.ToString("c", CultureInfo.InvariantCulture) : Convert.ToString(v, CultureInfo.InvariantCulture);
                if (c.Kind == Kind.Text && ((string)v).Length > 4000) c.Max = true;
                if (c.Kind == Kind.Binary && ((byte[])v).Length > 8000) c.Max = true;
                row[i] = v;
            }
            rs.Rows.Add(row);
        }
        // With no scale in the schema, the largest scale among the values is used, capped at 18
        // (values 1.5 and 2.125 give 3); SQL Server sends the column's declared scale.
        foreach (var (c, i) in rs.columns.Select((c, i) => (c, i)))
            if (c.Kind == Kind.Decimal && c.Scale < 0)
                c.Scale = Math.Min(rs.Rows.Select(r => r[i] is decimal d ? d.Scale : 0).DefaultIfEmpty(0).Max(), 18);
        return rs;
    }

    public void Write(TdsWriter w)
    {
        w.Byte(0x81).UInt16(columns.Count);
        foreach (var c in columns)
        {
            // Every column is flagged nullable, and decimals always go as precision 38, where SQL
            // Server sends each column's own.
            w.UInt32(0).UInt16(0x0001);
            switch (c.Kind)
            {
                case Kind.Bit: w.Byte(0x68).Byte(1); break;
                case Kind.Int: w.Byte(0x26).Byte(c.Size); break;
                case Kind.Decimal: w.Byte(0x6A).Byte(17).Byte(38).Byte(c.Scale); break;
                case Kind.Float: w.Byte(0x6D).Byte(c.Size); break;
                // Every DateTime column goes as datetime, its time in 1/300 s units, losing finer
                // fractions that SQL Server keeps for datetime2.
                case Kind.DateTime: w.Byte(0x6F).Byte(8); break;
                case Kind.Text: w.Byte(0xE7).UInt16(c.Max ? 0xFFFF : 8000).Bytes(Collation); break;
                case Kind.Binary: w.Byte(0xA5).UInt16(c.Max ? 0xFFFF : 8000); break;
            }
            w.BVarchar(c.Name);
        }
        foreach (var row in Rows)
        {
            w.Byte(0xD1);
            for (int i = 0; i < columns.Count; i++) WriteValue(w, columns[i], row[i]);
        }
    }

    // SQL_Latin1_General_CP1_CI_AS
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    static void WriteValue(TdsWriter w, Column c, object v)
    {
        if (v == null)
        {
            if (c.Max) w.Int64(-1);
            else if (c.Kind == Kind.Text || c.Kind == Kind.Binary) w.UInt16(0xFFFF);
            else w.Byte(0);
            return;
        }
        switch (c.Kind)
        {
            case Kind.Bit: w.Byte(1).Byte((bool)v ? 1 : 0); break;
            case Kind.Int:
                long l = Convert.ToInt64(v);
                w.Byte(c.Size);
                if (c.Size == 2) w.UInt16((ushort)(short)l); else if (c.Size == 4) w.Int32((int)l); else w.Int64(l);
                break;
            case Kind.Decimal:
                decimal d = Math.Round((decimal)v, c.Scale);
                var magnitude = BigInteger.Parse(Math.Abs(d).ToString("F" + c.Scale, CultureInfo.InvariantCulture).Replace(".", ""));
                var bytes = new byte[16];
                magnitude.TryWriteBytes(bytes, out _, isUnsigned: true);
                w.Byte(17).Byte(d < 0 ? 0 : 1).Bytes(bytes);
                break;
            case Kind.Float:
                if (c.Size == 4) w.Byte(4).Int32(BitConverter.SingleToInt32Bits((float)v));
                else w.Byte(8).Int64(BitConverter.DoubleToInt64Bits(Convert.ToDouble(v)));
                break;
            case Kind.DateTime:
                var t = (DateTime)v;
                int days = (t.Date - new DateTime(1900, 1, 1)).Days;
                long ticks = (long)Math.Round(t.TimeOfDay.Ticks / 10000.0 * 0.3);
                if (ticks >= 25920000) { days++; ticks = 0; }
                w.Byte(8).Int32(days).UInt32((uint)ticks);
                break;
            case Kind.Text:
            case Kind.Binary:
                byte[] data = v as byte[] ?? Encoding.Unicode.GetBytes((string)v);
                if (!c.Max) { w.UInt16(data.Length).Bytes(data); break; }
                w.Int64(data.Length);
                if (data.Length > 0) w.Int32(data.Length).Bytes(data);
                w.Int32(0);
                break;
        }
    }
}
