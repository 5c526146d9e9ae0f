// SQL Server stand-in, TDS front end: the listener and one thread a connection, speaking TDS 7.4 as Mono's
// System.Data.SqlClient speaks it (pre-login without encryption, SQL logins, SQL batches, RPC, transaction
// manager requests, attention, bulk load); the statements go to the Engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace SqlServer
{
    public class TdsServer
    {
        readonly Engine engine;
        readonly TcpListener listener;

        public TdsServer(Engine engine, IPEndPoint address)
        {
            this.engine = engine;
            listener = new TcpListener(address);
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        /// <summary>Starts listening and accepting connections on a background thread.</summary>
        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = listener.AcceptTcpClient(); }
                    catch (Exception) { return; }
                    new Thread(() => new TdsConnection(engine, client).Run()) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop() => listener.Stop();
    }

    class TdsConnection
    {
        const byte SqlBatch = 1, Rpc = 3, Attention = 6, BulkLoad = 7, TransactionManager = 14, Login7 = 16, PreLogin = 18;
        const ushort DoneMore = 0x1, DoneError = 0x2, DoneCount = 0x10, DoneAttn = 0x20;
        const ushort CmdSelect = 0xC1, CmdInsert = 0xC3;
        static readonly Regex BulkQuery = new Regex(@"^select @@trancount; SET FMTONLY ON select \* from (.+) SET FMTONLY OFF exec .*sp_tablecollations_\d+ N'.*'$", RegexOptions.Singleline);
        static readonly Regex InsertBulk = new Regex(@"^\s*insert bulk\s+(.+?)\s*\(", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        readonly Engine engine;
        readonly TcpClient client;
        readonly Stream stream;
        int packetSize = 4096;
        string login, password, database;
        Session session;
        long transactionId;
        string bulkTable;

        public TdsConnection(Engine engine, TcpClient client)
        {
            this.engine = engine;
            this.client = client;
            stream = client.GetStream();
        }

        public void Run()
        {
            try
            {
                while (true)
                {
                    byte[] message = ReadMessage(out byte type, out byte status);
                    if (message == null) break;
                    if (session != null && (status & 0x18) != 0) Reset();
                    var w = new TdsWriter();
                    switch (type)
                    {
                        case PreLogin: WritePreLogin(w); break;
                        case Login7:
                            if (!DoLogin(message, w)) { Send(w); return; }
                            break;
                        case SqlBatch: Batch(SkipHeaders(message), w); break;
                        case Rpc: RpcRequest(SkipHeaders(message), w); break;
                        case TransactionManager: Transaction(SkipHeaders(message), w); break;
                        case BulkLoad: Bulk(new TdsReader(message), w); break;
                        case Attention: session?.Cancel(); Done(w, 0xFD, DoneAttn, 0, 0); break;
                        default: return;
                    }
                    Send(w);
                }
            }
            catch (IOException) { }
            catch (Exception e) { Console.Error.WriteLine(e); }
            finally
            {
                session?.Dispose();
                client.Close();
            }
        }

        // A connection taken again from the client's pool starts as after its login.
        void Reset()
        {
            session.Dispose();
            session = engine.Login(login, password, database);
        }

        byte[] ReadMessage(out byte type, out byte status)
        {
            var ms = new MemoryStream();
            type = status = 0;
            while (true)
            {
                byte[] header = ReadFull(8);
                if (header == null) return null;
                type = header[0];
                status |= header[1];
                int length = header[2] << 8 | header[3];
                ms.Write(ReadFull(length - 8) ?? throw new IOException("connection closed"), 0, length - 8);
                if ((header[1] & 1) != 0) return ms.ToArray();
            }
        }

        byte[] ReadFull(int n)
        {
            var b = new byte[n];
            for (int got = 0, r; got < n; got += r)
                if ((r = stream.Read(b, got, n - got)) <= 0) return null;
            return b;
        }

        /// <summary>Sends a response as tabular-result packets of the negotiated size.</summary>
        void Send(TdsWriter w)
        {
            byte[] data = w.ToArray();
            int chunk = packetSize - 8, pos = 0;
            byte id = 1;
            do
            {
                int n = Math.Min(chunk, data.Length - pos);
                bool last = pos + n >= data.Length;
                var packet = new byte[n + 8];
                packet[0] = 4;
                packet[1] = (byte)(last ? 1 : 0);
                packet[2] = (byte)((n + 8) >> 8);
                packet[3] = (byte)(n + 8);
                packet[6] = id++;
                Array.Copy(data, pos, packet, 8, n);
                stream.Write(packet, 0, packet.Length);
                pos += n;
            } while (pos < data.Length);
        }

        static TdsReader SkipHeaders(byte[] message)
        {
            var r = new TdsReader(message);
            r.ReadBytes(r.ReadInt32() - 4);
            return r;
        }

        // PRELOGIN answer: version 11.0, encryption not supported, no instance check, no MARS.
        static void WritePreLogin(TdsWriter w)
        {
            byte[][] options = { new byte[] { 11, 0, 0x08, 0x34, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                w.Write((byte)i);
                w.Write((byte)(offset >> 8)); w.Write((byte)offset);
                w.Write((byte)0); w.Write((byte)options[i].Length);
                offset += options[i].Length;
            }
            w.Write((byte)0xFF);
            foreach (var o in options) w.Write(o);
        }

        bool DoLogin(byte[] b, TdsWriter w)
        {
            string Field(int at, bool secret = false)
            {
                int offset = BitConverter.ToUInt16(b, at), chars = BitConverter.ToUInt16(b, at + 2);
                byte[] s = new byte[chars * 2];
                Array.Copy(b, offset, s, 0, s.Length);
                if (secret)
                    for (int i = 0; i < s.Length; i++)
                    {
                        int x = s[i] ^ 0xA5;
                        s[i] = (byte)((x << 4 | x >> 4) & 0xFF);
                    }
                return Encoding.Unicode.GetString(s);
            }
            packetSize = Math.Max(512, Math.Min(32767, BitConverter.ToInt32(b, 8)));
            login = Field(40);
            password = Field(44, true);
            database = Field(68);
            try
            {
                session = engine.Login(login, password, database);
            }
            catch (SqlServerError e)
            {
                Fail(w, e);
                return false;
            }
            EnvChange(w, 1, session.Database, "master");
            w.Token(0xE3, t => { t.Write((byte)7); t.Write((byte)5); t.Write(TdsWriter.Collation); t.Write((byte)0); });
            w.Token(0xAD, t =>
            {
                t.Write((byte)1);
                t.Write(new byte[] { 0x74, 0, 0, 4 });
                t.BVarChar("Microsoft SQL Server");
                t.Write(new byte[] { 11, 0, 0x08, 0x34 });
            });
            EnvChange(w, 4, packetSize.ToString(), "4096");
            Done(w, 0xFD, 0, 0, 0);
            return true;
        }

        static void EnvChange(TdsWriter w, byte type, string value, string old) =>
            w.Token(0xE3, t => { t.Write(type); t.BVarChar(value); t.BVarChar(old); });

        static void Done(TdsWriter w, byte token, ushort status, ushort command, long count)
        {
            w.Write(token);
            w.Write(status);
            w.Write(command);
            w.Write(count);
        }

        static void Error(TdsWriter w, SqlServerError e) => Message(w, 0xAA, e.Number, e.State, e.Severity, e.Message);

        // A request that failed as a whole: its error and a DONE that says so.
        static void Fail(TdsWriter w, SqlServerError e)
        {
            Error(w, e);
            Done(w, 0xFD, DoneError, 0, 0);
        }

        static void Message(TdsWriter w, byte token, int number, byte state, byte severity, string text) =>
            w.Token(token, t =>
            {
                t.Write(number); t.Write(state); t.Write(severity);
                t.UsVarChar(text); t.BVarChar(Environment.MachineName); t.BVarChar(""); t.Write(1);
            });

        void Batch(TdsReader r, TdsWriter w)
        {
            string sql = Encoding.Unicode.GetString(r.ReadBytes((int)(r.BaseStream.Length - r.BaseStream.Position)));
            Match m;
            if ((m = BulkQuery.Match(sql)).Success) { BulkMetadata(m.Groups[1].Value, w); return; }
            if ((m = InsertBulk.Match(sql)).Success) { bulkTable = m.Groups[1].Value; Done(w, 0xFD, 0, 0, 0); return; }
            Run(w, () => session.Execute(sql, new List<Parameter>()), 0xFD, null, false);
        }

        /// <summary>Runs a batch or procedure and writes its results; done is DONE (batch) or DONEINPROC (procedure),
        /// whose closing DONEPROC, return status and output values follow when parameters is given; more: another
        /// procedure of the same RPC batch follows, which the DONEPROC says.</summary>
        void Run(TdsWriter w, Func<BatchResult> execute, byte done, List<Parameter> parameters, bool more)
        {
            bool wasInTransaction = session.InTransaction;
            BatchResult result;
            ushort final = 0;
            try
            {
                result = execute();
            }
            catch (Exception e)
            {
                result = new BatchResult();
                result.Statements.Add(new StatementResult { Error = e as SqlServerError ?? new SqlServerError(0, e.Message) });
            }
            foreach (var s in result.Statements)
            {
                if (s.NewDatabase != null)
                {
                    EnvChange(w, 1, s.NewDatabase, "");
                    Message(w, 0xAB, 5701, 1, 0, "Changed database context to '" + s.NewDatabase + "'.");
                }
                if (s.Message != null) Message(w, 0xAB, 0, 1, 0, s.Message);
                byte[] rows = null;
                if (s.Error == null && s.Rows != null)
                {
                    var rw = new TdsWriter();
                    try { WriteResultSet(rw, s.Rows, s.Browse); rows = rw.ToArray(); }
                    catch (Exception e) { s.Error = e as SqlServerError ?? new SqlServerError(0, e.Message); }
                }
                if (s.Error != null)
                {
                    Error(w, s.Error);
                    Done(w, done, DoneMore | DoneError, 0, 0);
                    final |= DoneError;
                }
                else if (rows != null)
                {
                    w.Write(rows);
                    Done(w, done, DoneMore | DoneCount, CmdSelect, s.Rows.Rows.Count);
                }
                else if (s.RowCount != null) Done(w, done, DoneMore | DoneCount, CmdInsert, s.RowCount.Value);
            }
            // When a batch ends a transaction, this stub always reports it as a commit (type 9),
            // even after a rollback, whereas SQL Server reports a rollback as type 10.
            if (session.InTransaction != wasInTransaction) TransactionChange(w, session.InTransaction ? (byte)8 : (byte)9);
            if (parameters == null)
            {
                Done(w, 0xFD, final, 0, 0);
                return;
            }
            if (result.ReturnStatus != null) { w.Write((byte)0x79); w.Write(result.ReturnStatus.Value); }
            for (int i = 0; i < parameters.Count; i++)
            {
                var p = parameters[i];
                if (!p.IsOutput) continue;
                w.Write((byte)0xAC);
                w.Write((ushort)i);
                w.BVarChar(p.Name);
                w.Write((byte)1);
                w.Write(0);
                w.Write((ushort)1);
                w.TypeInfo(p.TypeName, p.Length, p.Precision, p.Scale, null);
                w.Value(p.TypeName, p.Length, p.Scale, p.Value);
            }
            Done(w, 0xFE, (ushort)(final | (more ? DoneMore : 0)), 0, 0);
        }

        void TransactionChange(TdsWriter w, byte type) => w.Token(0xE3, t =>
        {
            t.Write(type);
            if (type == 8) { t.Write((byte)8); t.Write(++transactionId); t.Write((byte)0); }
            else { t.Write((byte)0); t.Write((byte)8); t.Write(transactionId); }
        });

        /// <summary>COLMETADATA, browse-mode TABNAME/COLINFO when asked, and the rows.</summary>
        static void WriteResultSet(TdsWriter w, ResultSet rs, bool browse)
        {
            // This stub also marks a column nullable when any returned row holds null in it,
            // whereas SQL Server takes nullability from the column's definition alone.
            bool[] nullable = rs.Columns.Select((c, i) => c.Nullable || rs.Rows.Any(row => row[i] == null)).ToArray();
            WriteColumns(w, rs.Columns, nullable);
            if (browse)
            {
                var tables = rs.Columns.Where(c => !string.IsNullOrEmpty(c.BaseTable)).Select(c => c.BaseTable).Distinct().ToList();
                w.Token(0xA4, t => { foreach (var table in tables) { t.Write((byte)1); t.UsVarChar(table); } });
                w.Token(0xA5, t =>
                {
                    for (int i = 0; i < rs.Columns.Count; i++)
                    {
                        var c = rs.Columns[i];
                        int table = tables.IndexOf(c.BaseTable) + 1;
                        bool renamed = table > 0 && c.BaseColumn != null && c.BaseColumn != c.Name;
                        t.Write((byte)(i + 1));
                        t.Write((byte)table);
                        t.Write((byte)((table == 0 ? 0x04 : 0) | (c.IsKey ? 0x08 : 0) | (renamed ? 0x20 : 0)));
                        if (renamed) t.BVarChar(c.BaseColumn);
                    }
                });
            }
            foreach (var row in rs.Rows)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < rs.Columns.Count; i++)
                    w.Value(rs.Columns[i].TypeName, rs.Columns[i].Length, rs.Columns[i].Scale, row[i], nullable[i]);
            }
        }

        static void WriteColumns(TdsWriter w, List<ColumnInfo> columns, bool[] nullable)
        {
            w.Write((byte)0x81);
            w.Write((ushort)columns.Count);
            for (int i = 0; i < columns.Count; i++)
            {
                var c = columns[i];
                w.Write(0);
                w.Write((ushort)((nullable[i] ? 1 : 0) | (string.IsNullOrEmpty(c.BaseTable) || c.IsIdentity ? 0 : 0x08) | (c.IsIdentity ? 0x10 : 0)));
                w.TypeInfo(c.TypeName, c.Length, c.Precision, c.Scale, c.BaseTable);
                w.BVarChar(c.Name);
            }
        }

        void RpcRequest(TdsReader r, TdsWriter w)
        {
            while (!r.AtEnd)
            {
                ushort nameLength = r.ReadUInt16();
                // Of the procedures named by id, only 10 (sp_executesql) is known to this stub and
                // any other id becomes "?", whereas SQL Server also runs the prepare, execute and
                // cursor procedures called by id.
                string name = nameLength == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : "?") : Encoding.Unicode.GetString(r.ReadBytes(nameLength * 2));
                r.ReadUInt16();
                var parameters = new List<Parameter>();
                while (!r.AtEnd)
                {
                    byte next = (byte)r.BaseStream.ReadByte();
                    if (next == 0x80 || next == 0xFF) break;
                    r.BaseStream.Position--;
                    string pname = r.BVarChar();
                    byte status = r.ReadByte();
                    ColumnInfo type = r.TypeInfo(false, out _);
                    parameters.Add(new Parameter
                    {
                        Name = pname, TypeName = type.TypeName, Length = type.Length, Precision = type.Precision, Scale = type.Scale,
                        IsOutput = (status & 1) != 0, Value = r.Value(type, false),
                    });
                }
                bool last = r.AtEnd;
                if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || name.EndsWith(".sp_executesql", StringComparison.OrdinalIgnoreCase))
                {
                    string sql = (string)parameters[0].Value;
                    var given = parameters.Skip(2).ToList();
                    Run(w, () => session.Execute(sql, given), 0xFF, parameters, !last);
                }
                else Run(w, () => session.ExecuteProcedure(name, parameters), 0xFF, parameters, !last);
            }
        }

        void Transaction(TdsReader r, TdsWriter w)
        {
            ushort request = r.ReadUInt16();
            try
            {
                switch (request)
                {
                    case 5: session.BeginTransaction(); TransactionChange(w, 8); break;
                    case 7: session.Commit(); TransactionChange(w, 9); break;
                    case 8: session.Rollback(); TransactionChange(w, 10); break;
                    // This stub handles only begin, commit and rollback and refuses every other
                    // request, whereas SQL Server also serves savepoints and
                    // distributed-transaction requests.
                    default: throw new SqlServerError(8525, "Transaction manager request " + request + " is not supported.");
                }
                Done(w, 0xFD, 0, 0, 0);
            }
            catch (SqlServerError e)
            {
                Fail(w, e);
            }
        }

        // SqlBulkCopy's first query: the transaction count, the destination's columns and their collations.
        void BulkMetadata(string table, TdsWriter w)
        {
            try
            {
                List<ColumnInfo> columns = session.DescribeTable(table);
                var trancount = new ResultSet();
                trancount.Columns.Add(new ColumnInfo { Name = "", TypeName = "int" });
                trancount.Rows.Add(new object[] { session.InTransaction ? 1 : 0 });
                WriteResultSet(w, trancount, false);
                Done(w, 0xFD, DoneMore | DoneCount, CmdSelect, 1);
                WriteColumns(w, columns, columns.Select(c => c.Nullable).ToArray());
                Done(w, 0xFD, DoneMore, CmdSelect, 0);
                var collations = new ResultSet();
                foreach (var n in new[] { "colid", "name", "tds_collation", "collation_name" })
                    collations.Columns.Add(new ColumnInfo { Name = n, TypeName = n == "colid" ? "int" : n == "tds_collation" ? "binary" : "nvarchar", Length = n == "tds_collation" ? 5 : 128 });
                // This stub gives every column null collations, whereas SQL Server gives each
                // character column its real collation.
                for (int i = 0; i < columns.Count; i++) collations.Rows.Add(new object[] { i + 1, columns[i].Name, null, null });
                WriteResultSet(w, collations, false);
                Done(w, 0xFD, DoneCount, CmdSelect, columns.Count);
            }
            catch (SqlServerError e)
            {
                Fail(w, e);
            }
        }

        void Bulk(TdsReader r, TdsWriter w)
        {
            var columns = new List<ColumnInfo>();
            var fixedSizes = new List<int>();
            var rows = new List<object[]>();
            try
            {
                r.ReadByte();
                int count = r.ReadUInt16();
                for (int i = 0; i < count; i++)
                {
                    r.ReadInt32();
                    ushort flags = r.ReadUInt16();
                    ColumnInfo c = r.TypeInfo(true, out int fixedSize);
                    c.Nullable = (flags & 1) != 0;
                    c.Name = r.BVarChar();
                    columns.Add(c);
                    fixedSizes.Add(fixedSize);
                }
                while (r.ReadByte() == 0xD1)
                    rows.Add(columns.Select((c, i) => r.Value(c, true, fixedSizes[i])).ToArray());
                int n = session.BulkInsert(bulkTable, columns, rows);
                Done(w, 0xFD, DoneCount, CmdInsert, n);
            }
            catch (SqlServerError e)
            {
                Fail(w, e);
            }
        }
    }
}
