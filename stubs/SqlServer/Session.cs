/*
 * Serves one client socket: Run joins TDS packets into a message until the end-of-message bit,
 * Handle dispatches it by type, and Send returns the built answer. After a successful LOGIN7 the
 * connection switches to SMP framing if PRELOGIN asked for MARS. Queries go to Sql against the
 * catalog chosen at login.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    /// <summary>
    /// One client connection in TDS 7.4, as much as System.Data.SqlClient uses: PRELOGIN (no
    /// encryption), LOGIN7 (SQL user and password), SQL batches, RPC (sp_executesql and stored
    /// procedures with table-valued and OUTPUT parameters), attention, and MARS (every packet after
    /// LOGIN7 in an SMP header). Answers are one result set per query in the types of Result.
    /// </summary>
    class Session
    {
        /// <summary>
        /// Fixed at 4096 and reported so in the packet-size change; the size the client requests in
        /// LOGIN7 is ignored, where SQL Server grants it.
        /// </summary>
        const int PACKET_SIZE = 4096;
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS

        readonly TcpClient client;
        readonly Stream stream;
        string catalog;
        bool mars_asked, mars;
        byte packet_id;
        ushort smp_session;
        uint smp_received;
        readonly Dictionary<ushort, uint> smp_sent = new Dictionary<ushort, uint>();

        public Session(TcpClient client)
        {
            this.client = client;
            stream = client.GetStream();
        }

        public void Run()
        {
            using (client)
            {
                try
                {
                    while (true)
                    {
                        MemoryStream message = new MemoryStream();
                        byte[] packet;
                        do
                        {
                            packet = Read_packet();
                            if (packet == null)
                                return;
                            message.Write(packet, 8, packet.Length - 8);
                        }
                        while ((packet[1] & 0x01) == 0);
                        if (!Handle(packet[0], message.ToArray()))
                            return;
                    }
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("connection ended: " + ex.Message);
                }
            }
        }

        byte[] Read_exact(int count)
        {
            byte[] bytes = new byte[count];
            for (int read = 0; read < count;)
            {
                int n = stream.Read(bytes, read, count - read);
                if (n == 0)
                    return null;
                read += n;
            }
            return bytes;
        }

        /// <summary>
        /// The next TDS packet (header included); with MARS, the one in the next SMP DATA packet.
        /// </summary>
        byte[] Read_packet()
        {
            while (mars)
            {
                byte[] smp = Read_exact(16);
                if (smp == null)
                    return null;
                smp_session = BitConverter.ToUInt16(smp, 2);
                byte[] data = Read_exact(BitConverter.ToInt32(smp, 4) - 16);
                if (smp[1] == 0x08) // DATA; SYN, ACK and FIN carry nothing to answer
                {
                    smp_received = BitConverter.ToUInt32(smp, 8);
                    Send_smp(0x02, new byte[0]);
                    return data;
                }
            }
            byte[] header = Read_exact(8);
            if (header == null)
                return null;
            byte[] body = Read_exact((header[2] << 8 | header[3]) - 8);
            return body == null ? null : header.Concat(body).ToArray();
        }

        void Send_smp(byte flags, byte[] data)
        {
            smp_sent.TryGetValue(smp_session, out uint sent);
            if (flags == 0x08)
                smp_sent[smp_session] = ++sent;
            BinaryWriter w = new BinaryWriter(stream);
            w.Write((byte)0x53);
            w.Write(flags);
            w.Write(smp_session);
            w.Write(16 + data.Length);
            w.Write(sent);
            w.Write(smp_received + 4);
            w.Write(data);
        }

        /// <summary>
        /// Sends a message as tabular-result packets.
        /// </summary>
        void Send(byte[] message)
        {
            for (int offset = 0; ;)
            {
                int count = Math.Min(PACKET_SIZE - 8, message.Length - offset);
                bool last = offset + count == message.Length;
                byte[] packet = new byte[8 + count];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((count + 8) >> 8);
                packet[3] = (byte)(count + 8);
                packet[5] = 0x33;
                packet[6] = ++packet_id;
                Array.Copy(message, offset, packet, 8, count);
                if (mars)
                    Send_smp(0x08, packet);
                else
                    stream.Write(packet, 0, packet.Length);
                offset += count;
                if (last)
                    break;
            }
            stream.Flush();
        }

        bool Handle(byte type, byte[] message)
        {
            MemoryStream answer = new MemoryStream();
            BinaryWriter w = new BinaryWriter(answer);
            bool go_on = true;
            switch (type)
            {
                case 0x12:
                    Prelogin(w, message);
                    break;
                case 0x10:
                    go_on = Login(w, message);
                    break;
                case 0x01:
                    int headers = BitConverter.ToInt32(message, 0);
                    Batch(w, Encoding.Unicode.GetString(message, headers, message.Length - headers));
                    break;
                case 0x03:
                    Rpc(w, message);
                    break;
                case 0x06:
                    Done(w, 0xFD, 0x20, 0);
                    break;
                default:
                    Done(w, 0xFD, 0, 0);
                    break;
            }
            Send(answer.ToArray());
            if (type == 0x10 && go_on)
                mars = mars_asked;
            return go_on;
        }

        void Prelogin(BinaryWriter w, byte[] message)
        {
            for (int i = 0; message[i] != 0xFF; i += 5)
                if (message[i] == 0x04)
                    mars_asked = message[message[i + 1] << 8 | message[i + 2]] == 1;
            // VERSION 6 bytes, ENCRYPTION 1 (not supported), INSTOPT 1, MARS 1; data after the 21-byte table
            byte[][] options = { new byte[] { 14, 0, 0x0F, 0xA0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0x00 }, new byte[] { (byte)(mars_asked ? 1 : 0) } };
            byte[] tokens = { 0x00, 0x01, 0x02, 0x04 };
            int offset = 21;
            for (int i = 0; i < options.Length; offset += options[i].Length, i++)
                w.Write(new byte[] { tokens[i], (byte)(offset >> 8), (byte)offset, 0, (byte)options[i].Length });
            w.Write((byte)0xFF);
            foreach (byte[] option in options)
                w.Write(option);
        }

        /// <summary>
        /// LOGIN7: user and password checked against the command line, the database is a catalog.
        /// </summary>
        bool Login(BinaryWriter w, byte[] message)
        {
            string Field(int at) => Encoding.Unicode.GetString(message, BitConverter.ToUInt16(message, at), BitConverter.ToUInt16(message, at + 2) * 2);
            byte[] password = new byte[BitConverter.ToUInt16(message, 46) * 2];
            for (int i = 0; i < password.Length; i++)
            {
                byte b = (byte)(message[BitConverter.ToUInt16(message, 44) + i] ^ 0xA5);
                password[i] = (byte)(b << 4 | b >> 4);
            }
            string user = Field(40);
            // An empty database name falls back to the first catalog, whereas SQL Server would use
            // the login's default database.
            catalog = Program.Catalogs.FirstOrDefault(c => c.Equals(Field(68), StringComparison.OrdinalIgnoreCase)) ?? (Field(68) == "" ? Program.Catalogs[0] : null);
            if (user != Program.User || Encoding.Unicode.GetString(password) != Program.Password)
                return Login_failed(w, 18456, "Login failed for user '" + user + "'.");
            if (catalog == null)
                return Login_failed(w, 4060, "Cannot open database \"" + Field(68) + "\" requested by the login. The login failed.");
            // Only the database, collation and packet-size changes are sent; SQL Server also
            // reports the language and sends informational messages.
            Token(w, 0xE3, b => { b.Write((byte)1); B_varchar(b, catalog); B_varchar(b, "master"); });
            Token(w, 0xE3, b => { b.Write((byte)7); b.Write((byte)Collation.Length); b.Write(Collation); b.Write((byte)0); });
            Token(w, 0xE3, b => { b.Write((byte)4); B_varchar(b, PACKET_SIZE.ToString()); B_varchar(b, PACKET_SIZE.ToString()); });
            Token(w, 0xAD, b =>
            {
                b.Write((byte)1);
                b.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                B_varchar(b, "Microsoft SQL Server");
                b.Write(new byte[] { 14, 0, 0x0F, 0xA0 });
            });
            Done(w, 0xFD, 0, 0);
            return true;
        }

        bool Login_failed(BinaryWriter w, int number, string text)
        {
            Error(w, number, 14, text);
            Done(w, 0xFD, 0x02, 0);
            return false;
        }

        void Batch(BinaryWriter w, string sql)
        {
            try
            {
                using (SqliteConnection db = Sql.Open(catalog))
                {
                    int changed = 0;
                    // Any text containing "sys." is not run but answered by Sql.Catalog_query,
                    // unlike SQL Server, which executes it.
                    List<Result> results = sql.Contains("sys.") ? Sql.Catalog_query(db, catalog, sql, null) : Sql.Execute(db, Sql.Rewrite(sql, catalog), new Dictionary<string, object>(), out changed);
                    foreach (Result result in results)
                        Write_result(w, result, 0xFD);
                    // SQL Server closes each statement with its own DONE and count; here one final
                    // DONE carries the changed rows, and only when no result set came back.
                    Done(w, 0xFD, 0x10, results.Count > 0 ? 0 : changed);
                }
            }
            catch (Exception ex)
            {
                // Every failure becomes error 50000, severity 16, with SQLite's message, not the
                // number SQL Server would give.
                Error(w, 50000, 16, ex.Message);
                Done(w, 0xFD, 0x02, 0);
            }
        }

        void Rpc(BinaryWriter w, byte[] m)
        {
            int p = BitConverter.ToInt32(m, 0);
            int name_length = BitConverter.ToUInt16(m, p);
            p += 2;
            // Of the procedure ids only 10 is known; any other id becomes a name that
            // Sql.Procedure rejects, where SQL Server runs its other system procedures.
            string procedure = name_length == 0xFFFF ? (BitConverter.ToUInt16(m, p) == 10 ? "sp_executesql" : "proc " + BitConverter.ToUInt16(m, p)) : Encoding.Unicode.GetString(m, p, name_length * 2);
            p += (name_length == 0xFFFF ? 2 : name_length * 2) + 2;
            List<string> names = new List<string>();
            List<object> values = new List<object>();
            List<string> output_names = new List<string>();
            while (p < m.Length)
            {
                string name = Encoding.Unicode.GetString(m, p + 1, m[p] * 2);
                p += 1 + m[p] * 2;
                if ((m[p++] & 0x01) != 0)
                    output_names.Add(name);
                names.Add(name);
                values.Add(Read_data(m, ref p, Read_type(m, ref p)));
            }
            Dictionary<string, object> outputs = new Dictionary<string, object>();
            try
            {
                using (SqliteConnection db = Sql.Open(catalog))
                {
                    List<Result> results;
                    int changed = 0;
                    if (procedure != "sp_executesql")
                        results = Sql.Procedure(db, procedure, names.Zip(values, (n, v) => new { n, v }).ToDictionary(x => x.n, x => x.v, StringComparer.OrdinalIgnoreCase), outputs);
                    else if (((string)values[0]).Contains("sys."))
                        results = Sql.Catalog_query(db, catalog, (string)values[0], values.Count > 2 ? values[2] : null);
                    else
                        results = Sql.Execute(db, Sql.Rewrite((string)values[0], catalog), names.Skip(2).Zip(values.Skip(2), (n, v) => new KeyValuePair<string, object>(n, v)), out changed);
                    foreach (Result result in results)
                        Write_result(w, result, 0xFF);
                    if (results.Count == 0)
                        Done(w, 0xFF, 0x10, changed);
                }
            }
            catch (Exception ex)
            {
                Error(w, 50000, 16, ex.Message);
                Done(w, 0xFF, 0x02, 0);
            }
            // The return status is always 0 and every OUTPUT value is described as int, whereas
            // SQL Server returns the procedure's status and each parameter in its declared type.
            w.Write((byte)0x79);
            w.Write(0);
            foreach (string name in output_names.Where(outputs.ContainsKey))
            {
                w.Write((byte)0xAC);
                w.Write((ushort)names.IndexOf(name));
                B_varchar(w, name);
                w.Write((byte)0x01);
                w.Write(0);
                w.Write((ushort)0);
                Write_type(w, "int");
                Write_value(w, "int", outputs[name]);
            }
            Done(w, 0xFE, 0, 0);
        }

        struct Type_info
        {
            public byte Type;
            public int Max_length;
        }

        /// <summary>
        /// The parameter types SqlClient sends for Server's values: int (INTN), string (NVARCHAR;
        /// NTEXT for a long statement) and DataTable (table type).
        /// </summary>
        static Type_info Read_type(byte[] m, ref int p)
        {
            Type_info t = new Type_info { Type = m[p++] };
            switch (t.Type)
            {
                case 0x26: // INTN: length
                    t.Max_length = m[p++];
                    break;
                case 0xE7: // NVARCHAR: length, collation
                    t.Max_length = BitConverter.ToUInt16(m, p);
                    p += 7;
                    break;
                case 0x63: // NTEXT: length, collation
                    p += 9;
                    break;
                case 0xF3: // table type: database, schema and type names
                    for (int i = 0; i < 3; i++)
                        p += 1 + m[p] * 2;
                    break;
                default:
                    // Other parameter types, which SQL Server accepts, end the connection: the
                    // exception leaves Handle and Run closes the client.
                    throw new NotSupportedException("TDS type 0x" + t.Type.ToString("X2"));
            }
            return t;
        }

        static object Read_data(byte[] m, ref int p, Type_info t)
        {
            int length;
            switch (t.Type)
            {
                case 0xF3:
                    return Read_table(m, ref p);
                case 0x26:
                    length = m[p++];
                    p += length;
                    return length == 0 ? null : length == 1 ? m[p - 1] : length == 2 ? BitConverter.ToInt16(m, p - 2) : length == 4 ? BitConverter.ToInt32(m, p - 4) : (object)BitConverter.ToInt64(m, p - 8);
                case 0x63:
                    length = BitConverter.ToInt32(m, p);
                    p += 4;
                    break;
                default:
                    if (t.Max_length == 0xFFFF)
                    {
                        byte[] bytes = Read_plp(m, ref p);
                        return bytes == null ? null : Encoding.Unicode.GetString(bytes);
                    }
                    length = BitConverter.ToUInt16(m, p);
                    p += 2;
                    if (length == 0xFFFF)
                        return null;
                    break;
            }
            if (length == -1)
                return null;
            p += length;
            return Encoding.Unicode.GetString(m, p - length, length);
        }

        /// <summary>
        /// Partially length-prefixed bytes: total length (all ones: NULL), chunks, a zero chunk.
        /// </summary>
        static byte[] Read_plp(byte[] m, ref int p)
        {
            ulong total = BitConverter.ToUInt64(m, p);
            p += 8;
            if (total == ulong.MaxValue)
                return null;
            MemoryStream bytes = new MemoryStream();
            for (int chunk; (chunk = BitConverter.ToInt32(m, p)) != 0; p += chunk)
                bytes.Write(m, p += 4, chunk);
            p += 4;
            return bytes.ToArray();
        }

        /// <summary>
        /// A table-valued parameter: column metadata (or the NULL token), optional ordering, rows.
        /// </summary>
        static Table Read_table(byte[] m, ref int p)
        {
            Table table = new Table();
            int count = BitConverter.ToUInt16(m, p);
            p += 2;
            List<Type_info> columns = new List<Type_info>();
            List<bool> defaults = new List<bool>();
            for (int i = 0; count != 0xFFFF && i < count; i++)
            {
                defaults.Add((BitConverter.ToUInt16(m, p + 4) & 0x200) != 0);
                p += 6;
                columns.Add(Read_type(m, ref p));
                p += 1 + m[p] * 2;
            }
            for (byte token; (token = m[p++]) != 0x00;)
                p += 2 + BitConverter.ToUInt16(m, p) * (token == 0x10 ? 3 : 2);
            while (m[p++] == 0x01)
            {
                object[] row = new object[columns.Count];
                for (int i = 0; i < columns.Count; i++)
                    if (!defaults[i])
                        row[i] = Read_data(m, ref p, columns[i]);
                table.Rows.Add(row);
            }
            return table;
        }

        static void Write_result(BinaryWriter w, Result result, byte done)
        {
            w.Write((byte)0x81);
            w.Write((ushort)result.Names.Count);
            for (int i = 0; i < result.Names.Count; i++)
            {
                w.Write(0);
                // Every column is flagged nullable with user type 0, not as the table declares it.
                w.Write((ushort)0x0001);
                Write_type(w, result.Types[i]);
                B_varchar(w, result.Names[i]);
            }
            foreach (object[] row in result.Rows)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < row.Length; i++)
                    Write_value(w, result.Types[i], row[i]);
            }
            Done(w, done, 0x11, result.Rows.Count);
        }

        static int Size_of(string type) => type == "bigint" ? 8 : type == "int" ? 4 : type == "smallint" ? 2 : 1;

        static void Write_type(BinaryWriter w, string type)
        {
            switch (type)
            {
                case "bigint": case "int": case "smallint": case "tinyint": w.Write(new byte[] { 0x26, (byte)Size_of(type) }); break;
                case "bit": w.Write(new byte[] { 0x68, 1 }); break;
                case "float": w.Write(new byte[] { 0x6D, 8 }); break;
                case "datetime": w.Write(new byte[] { 0x6F, 8 }); break;
                case "time": w.Write(new byte[] { 0x29, 7 }); break;
                case "varbinary": w.Write(new byte[] { 0xA5, 0xFF, 0xFF }); break;
                // Strings and binaries are always sent as max-length PLP types rather than with
                // their declared lengths.
                default: w.Write(new byte[] { 0xE7, 0xFF, 0xFF }); w.Write(Collation); break;
            }
        }

        /// <summary>
        /// A value in the column's type; SQLite's text, integer or real converted where needed.
        /// </summary>
        static void Write_value(BinaryWriter w, string type, object value)
        {
            if (value == null || value is DBNull)
            {
                if (type == "varbinary" || type == "nvarchar")
                    w.Write(ulong.MaxValue);
                else
                    w.Write((byte)0);
                return;
            }
            switch (type)
            {
                case "bigint": case "int": case "smallint": case "tinyint":
                    w.Write((byte)Size_of(type));
                    w.Write(BitConverter.GetBytes(value is string text ? long.Parse(text, CultureInfo.InvariantCulture) : Convert.ToInt64(value)), 0, Size_of(type));
                    break;
                case "bit":
                    w.Write((byte)1);
                    w.Write((byte)(value is string flag ? (flag == "1" || flag.Equals("true", StringComparison.OrdinalIgnoreCase) ? 1 : 0) : Convert.ToInt64(value) != 0 ? 1 : 0));
                    break;
                case "float":
                    w.Write((byte)8);
                    w.Write(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                    break;
                case "datetime":
                    DateTime date = value is DateTime d ? d : DateTime.Parse(Regex.Replace(Convert.ToString(value), @"(\d+:\d+:\d+):(\d+)$", "$1.$2"), CultureInfo.InvariantCulture);
                    w.Write((byte)8);
                    w.Write((date.Date - new DateTime(1900, 1, 1)).Days);
                    w.Write((uint)Math.Round(date.TimeOfDay.TotalMilliseconds * 0.3));
                    break;
                case "time":
                    long ticks = (value is TimeSpan span ? span : TimeSpan.Parse(Convert.ToString(value), CultureInfo.InvariantCulture)).Ticks;
                    w.Write((byte)5);
                    w.Write(BitConverter.GetBytes(ticks), 0, 5);
                    break;
                default:
                    byte[] bytes = value as byte[] ?? Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                    w.Write((ulong)bytes.Length);
                    if (bytes.Length > 0)
                    {
                        w.Write(bytes.Length);
                        w.Write(bytes);
                    }
                    w.Write(0);
                    break;
            }
        }

        static void Done(BinaryWriter w, byte token, ushort status, long count)
        {
            w.Write(token);
            w.Write(status);
            // The same current-command value goes out for every statement, where SQL Server gives
            // the command that ran.
            w.Write((ushort)0xC1);
            w.Write(count);
        }

        static void Error(BinaryWriter w, int number, byte severity, string text)
        {
            Token(w, 0xAA, b =>
            {
                b.Write(number);
                b.Write((byte)1);
                b.Write(severity);
                b.Write((ushort)text.Length);
                b.Write(Encoding.Unicode.GetBytes(text));
                B_varchar(b, "SQLSTANDIN");
                B_varchar(b, "");
                b.Write(1);
            });
        }

        static void Token(BinaryWriter w, byte token, Action<BinaryWriter> body)
        {
            MemoryStream bytes = new MemoryStream();
            body(new BinaryWriter(bytes));
            w.Write(token);
            w.Write((ushort)bytes.Length);
            w.Write(bytes.ToArray());
        }

        static void B_varchar(BinaryWriter w, string text)
        {
            w.Write((byte)text.Length);
            w.Write(Encoding.Unicode.GetBytes(text));
        }
    }
}
