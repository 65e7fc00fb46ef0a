// Stand-in for SQL Server, which these machines can't run: a TDS listener on 127.0.0.1 that takes
// System.Data.SqlClient's login without TLS and hands each stored-procedure call (RPC) to the
// MariaDB procedure of the same name, sending back its result sets, row counts and errors.
// It serves only what the library's calls use: no SQL batches, no TLS, no authentication check.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MySqlConnector;

namespace SqlServer
{
    public static class Program
    {
        public static void Main()
        {
            int port = int.Parse(ConfigurationManager.AppSettings["Port"]);
            string mariaDb = ConfigurationManager.AppSettings["MariaDB"];
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => new Session(client, mariaDb).Run()) { IsBackground = true }.Start();
            }
        }
    }

    /// <summary>
    /// One client connection: its TDS messages in, its token streams out.
    /// </summary>
    internal class Session
    {
        private const byte Prelogin = 0x12, Login7 = 0x10, Rpc = 0x03, Attention = 0x06, TabularResult = 0x04;
        private const int PacketSize = 4096;
        private static readonly DateTime SqlEpoch = new DateTime(1900, 1, 1);

        private readonly TcpClient client;
        private readonly string mariaDbConnectionString;
        private NetworkStream stream;
        private MySqlConnection mariaDb;

        public Session(TcpClient client, string mariaDbConnectionString)
        {
            this.client = client;
            this.mariaDbConnectionString = mariaDbConnectionString;
        }

        public void Run()
        {
            using (this.client)
            {
                this.stream = this.client.GetStream();
                try
                {
                    byte type;
                    byte[] message;
                    while ((message = this.ReadMessage(out type)) != null)
                    {
                        switch (type)
                        {
                            case Prelogin: this.Send(PreloginResponse()); break;
                            case Login7: this.Send(this.LoginResponse()); break;
                            case Rpc: this.Send(this.Call(message)); break;
                            // SQL Server would cancel the running request, but here each call has
                            // already finished before the next message is read, so this only
                            // acknowledges with the attention bit of DONE and stops nothing.
                            case Attention: this.Send(Done(0xFD, 0x0020, 0)); break;
                            default: this.Send(Error(50000, "Only stored-procedure calls are served.", Done(0xFD, 0x0002, 0))); break;
                        }
                    }
                }
                catch (IOException)
                {
                }
                finally
                {
                    this.mariaDb?.Dispose();
                }
            }
        }

        /// <summary>
        /// Reads the packets of one message up to the one marked end of message; null at end of stream.
        /// </summary>
        private byte[] ReadMessage(out byte type)
        {
            type = 0;
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            do
            {
                if (!this.ReadExactly(header))
                {
                    return null;
                }
                type = header[0];
                byte[] payload = new byte[((header[2] << 8) | header[3]) - 8];
                if (!this.ReadExactly(payload))
                {
                    return null;
                }
                message.Write(payload, 0, payload.Length);
            }
            while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        private bool ReadExactly(byte[] buffer)
        {
            try
            {
                this.stream.ReadExactly(buffer, 0, buffer.Length);
                return true;
            }
            catch (EndOfStreamException)
            {
                return false;
            }
        }

        /// <summary>
        /// Sends a tabular-result message in packets of at most PacketSize bytes.
        /// </summary>
        private void Send(byte[] message)
        {
            int offset = 0;
            byte packetId = 1;
            do
            {
                int length = Math.Min(PacketSize - 8, message.Length - offset);
                bool last = offset + length == message.Length;
                byte[] packet = new byte[length + 8];
                packet[0] = TabularResult;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((length + 8) >> 8);
                packet[3] = (byte)(length + 8);
                packet[6] = packetId++;
                Array.Copy(message, offset, packet, 8, length);
                this.stream.Write(packet, 0, packet.Length);
                offset += length;
            }
            while (offset < message.Length);
        }

        /// <summary>
        /// PRELOGIN answer: a server version, encryption not supported, and neither instance nor MARS.
        /// </summary>
        private static byte[] PreloginResponse()
        {
            // Options: VERSION (6 bytes at 21), ENCRYPTION (1 at 27), INSTOPT (1 at 28), MARS (1 at 29).
            return new byte[]
            {
                0x00, 0, 21, 0, 6,
                0x01, 0, 27, 0, 1,
                0x02, 0, 28, 0, 1,
                0x04, 0, 29, 0, 1,
                0xFF,
                15, 0, 0x07, 0xD0, 0, 0,
                0x02,
                0x00,
                0x00,
            };
        }

        /// <summary>
        /// LOGIN7 answer: database, collation and packet size changes, LOGINACK and DONE.
        /// </summary>
        private byte[] LoginResponse()
        {
            this.mariaDb = new MySqlConnection(this.mariaDbConnectionString);
            this.mariaDb.Open();
            TokenWriter w = new TokenWriter();
            // The LOGIN7 message itself is never read: the session always lands in the database of
            // the MariaDB connection string, reported with master as the old value, whatever
            // database the client asked for.
            w.EnvChange(1, w.BVarChar(this.mariaDb.Database), w.BVarChar("master"));
            w.EnvChange(7, new byte[] { 5, 0x09, 0x04, 0xD0, 0x00, 0x34 }, new byte[] { 0 });
            // The packet size is fixed at 4096 whatever the client requested, and Send splits
            // replies to match.
            w.EnvChange(4, w.BVarChar(PacketSize.ToString()), w.BVarChar(PacketSize.ToString()));
            byte[] name = w.BVarChar("SCD SQL Server stand-in");
            w.Byte(0xAD);
            w.UShort(1 + 4 + name.Length + 4);
            w.Byte(1);
            w.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            w.Bytes(name);
            w.Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
            w.Bytes(Done(0xFD, 0x0000, 0));
            return w.ToArray();
        }

        /// <summary>
        /// Runs one RPC: the parameter query of SqlCommandBuilder.DeriveParameters, or a MariaDB procedure.
        /// </summary>
        private byte[] Call(byte[] message)
        {
            RpcReader r = new RpcReader(message);
            TokenWriter w = new TokenWriter();
            try
            {
                r.Position = BitConverter.ToInt32(message, 0);
                int nameLength = r.UShort();
                if (nameLength == 0xFFFF)
                {
                    // Procedures sent by id, such as sp_executesql, are refused here, whereas SQL
                    // Server runs them.
                    throw new NotSupportedException("Procedure " + r.UShort() + " is not served.");
                }
                // Server, database and schema prefixes and the brackets are dropped, so dbo.Foo
                // and [x].[Foo] both call the MariaDB procedure Foo.
                string procedure = r.Ucs2(nameLength).Split('.').Last().Trim('[', ']');
                r.UShort();
                List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
                while (r.Position < message.Length)
                {
                    string name = r.Ucs2(r.Byte()).TrimStart('@');
                    r.Byte();
                    parameters.Add(new KeyValuePair<string, object>(name, r.Value()));
                }
                if (procedure.Equals("sp_procedure_params_100_managed", StringComparison.OrdinalIgnoreCase))
                {
                    this.ProcedureParameters((string)parameters[0].Value, w);
                }
                else
                {
                    this.CallProcedure(procedure, parameters, w);
                }
                // Unlike SQL Server, no RETURNSTATUS or RETURNVALUE token is written, so neither a
                // return status nor any OUT or INOUT value goes back to the client; rows changed
                // by the procedure are not reported either, only the row counts of result sets.
                w.Bytes(Done(0xFE, 0x0000, 0));
            }
            catch (MySqlException e)
            {
                // MariaDB's own error number is passed on as the SQL Server error number, so code
                // that tests SqlException.Number sees MariaDB numbers.
                w.Bytes(Error(e.Number, e.Message, Done(0xFE, 0x0002, 0)));
            }
            catch (Exception e) when (!(e is IOException))
            {
                w.Bytes(Error(50000, e.Message, Done(0xFE, 0x0002, 0)));
            }
            return w.ToArray();
        }

        /// <summary>
        /// Calls the MariaDB procedure, each of its parameters taking the RPC parameter of its name,
        /// or of its position when that one has no name; a parameter not sent is NULL.
        /// </summary>
        private void CallProcedure(string procedure, List<KeyValuePair<string, object>> parameters, TokenWriter w)
        {
            List<string> names = this.ParameterRows(procedure).Select(p => (string)p[0]).ToList();
            string unknown = parameters.Select(p => p.Key).FirstOrDefault(n => n.Length > 0 && !names.Contains(n, StringComparer.OrdinalIgnoreCase));
            if (unknown != null)
            {
                throw new ArgumentException("@" + unknown + " is not a parameter for procedure " + procedure + ".");
            }
            MySqlCommand command = new MySqlCommand(
                "CALL `" + procedure.Replace("`", "``") + "`(" + string.Join(", ", names.Select((n, i) => "@p" + i)) + ")", this.mariaDb);
            for (int i = 0; i < names.Count; i++)
            {
                object value = parameters.Where(p => p.Key.Equals(names[i], StringComparison.OrdinalIgnoreCase)).Select(p => p.Value).FirstOrDefault();
                if (value == null && i < parameters.Count && parameters[i].Key.Length == 0)
                {
                    value = parameters[i].Value;
                }
                command.Parameters.AddWithValue("@p" + i, value ?? DBNull.Value);
            }
            using (MySqlDataReader reader = command.ExecuteReader())
            {
                do
                {
                    if (reader.FieldCount > 0)
                    {
                        Type[] types = Enumerable.Range(0, reader.FieldCount).Select(reader.GetFieldType).ToArray();
                        string[] columns = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray();
                        w.ResultSet(columns, types, Rows(reader));
                    }
                }
                while (reader.NextResult());
            }
        }

        /// <summary>
        /// The answer to sys.sp_procedure_params_100_managed: one row per parameter of the MariaDB
        /// procedure, from information_schema.PARAMETERS, with the SqlDbType that SqlClient binds.
        /// </summary>
        private void ProcedureParameters(string procedure, TokenWriter w)
        {
            List<object[]> rows = new List<object[]>();
            foreach (object[] p in this.ParameterRows(procedure))
            {
                string type = (string)p[2];
                // Types not listed, such as decimal, date or time, are declared as NVarChar, so
                // SqlClient sends their values as Unicode text.
                short sqlDbType = type switch
                {
                    "int" or "mediumint" => 8,
                    "smallint" => 16,
                    "bigint" => 0,
                    "tinyint" or "bit" => 2,
                    "datetime" or "timestamp" => 4,
                    "double" or "float" => 6,
                    _ => 12,
                };
                object length = p[3] is DBNull ? DBNull.Value : (object)(int)Math.Min(Convert.ToInt64(p[3]), 4001);
                rows.Add(new object[]
                {
                    "@" + p[0],
                    (short)((string)p[1] == "OUT" ? 3 : (string)p[1] == "INOUT" ? 2 : 1),
                    sqlDbType,
                    sqlDbType == 12 && length is int l && l > 4000 ? 0 : length,
                });
            }
            w.ResultSet(
                new[] { "PARAMETER_NAME", "PARAMETER_TYPE", "MANAGED_DATA_TYPE", "CHARACTER_MAXIMUM_LENGTH" },
                new[] { typeof(string), typeof(short), typeof(short), typeof(int) },
                rows);
        }

        /// <summary>
        /// Name, mode, data type and maximum length of each parameter of a MariaDB procedure, in order.
        /// </summary>
        private List<object[]> ParameterRows(string procedure)
        {
            MySqlCommand command = new MySqlCommand(
                "SELECT PARAMETER_NAME, PARAMETER_MODE, DATA_TYPE, CHARACTER_MAXIMUM_LENGTH FROM information_schema.PARAMETERS"
                + " WHERE SPECIFIC_SCHEMA = DATABASE() AND SPECIFIC_NAME = @name AND ROUTINE_TYPE = 'PROCEDURE' ORDER BY ORDINAL_POSITION",
                this.mariaDb);
            command.Parameters.AddWithValue("@name", procedure);
            using (MySqlDataReader reader = command.ExecuteReader())
            {
                return Rows(reader);
            }
        }

        /// <summary>
        /// The rows of the reader's current result set.
        /// </summary>
        private static List<object[]> Rows(MySqlDataReader reader)
        {
            List<object[]> rows = new List<object[]>();
            while (reader.Read())
            {
                object[] row = new object[reader.FieldCount];
                reader.GetValues(row);
                rows.Add(row);
            }
            return rows;
        }

        /// <summary>
        /// A DONE, DONEINPROC (0xFF) or DONEPROC (0xFE) token.
        /// </summary>
        private static byte[] Done(byte token, int status, long rowCount)
        {
            TokenWriter w = new TokenWriter();
            w.Byte(token);
            w.UShort(status);
            w.UShort(0);
            w.Bytes(BitConverter.GetBytes(rowCount));
            return w.ToArray();
        }

        /// <summary>
        /// An ERROR token of severity 16, which SqlClient throws as a SqlException, and what follows it.
        /// </summary>
        private static byte[] Error(int number, string text, byte[] done)
        {
            TokenWriter body = new TokenWriter();
            body.Bytes(BitConverter.GetBytes(number));
            body.Byte(1);
            body.Byte(16);
            body.UShort(text.Length);
            body.Bytes(Encoding.Unicode.GetBytes(text));
            body.Bytes(body.BVarChar("SCD"));
            body.Byte(0);
            body.Bytes(BitConverter.GetBytes(1));
            byte[] bytes = body.ToArray();
            TokenWriter w = new TokenWriter();
            w.Byte(0xAA);
            w.UShort(bytes.Length);
            w.Bytes(bytes);
            w.Bytes(done);
            return w.ToArray();
        }

        /// <summary>
        /// Reads the fields of an RPC request.
        /// </summary>
        private class RpcReader
        {
            private readonly byte[] data;

            public RpcReader(byte[] data)
            {
                this.data = data;
            }

            public int Position { get; set; }

            public byte Byte()
            {
                return this.data[this.Position++];
            }

            public int UShort()
            {
                this.Position += 2;
                return BitConverter.ToUInt16(this.data, this.Position - 2);
            }

            public byte[] Bytes(int count)
            {
                byte[] bytes = new byte[count];
                Array.Copy(this.data, this.Position, bytes, 0, count);
                this.Position += count;
                return bytes;
            }

            public string Ucs2(int characters)
            {
                return Encoding.Unicode.GetString(this.Bytes(characters * 2));
            }

            /// <summary>
            /// A parameter's TYPE_INFO and value, for the types that SqlClient sends for these calls;
            /// null for a NULL or DEFAULT value.
            /// </summary>
            public object Value()
            {
                byte type = this.Byte();
                switch (type)
                {
                    case 0x26: // INTN
                    case 0x68: // BITN
                    case 0x6D: // FLTN
                    case 0x6F: // DATETIMN
                        this.Byte();
                        byte[] v = this.Bytes(this.Byte());
                        if (v.Length == 0)
                        {
                            return null;
                        }
                        switch (type)
                        {
                            case 0x68: return v[0] != 0;
                            case 0x6D: return v.Length == 4 ? BitConverter.ToSingle(v, 0) : BitConverter.ToDouble(v, 0);
                            case 0x6F:
                                return v.Length == 4
                                    ? SqlEpoch.AddDays(BitConverter.ToUInt16(v, 0)).AddMinutes(BitConverter.ToUInt16(v, 2))
                                    : SqlEpoch.AddDays(BitConverter.ToInt32(v, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(v, 4) * 10 / 3.0));
                            default:
                                return v.Length == 1 ? v[0] : v.Length == 2 ? BitConverter.ToInt16(v, 0) : v.Length == 4 ? BitConverter.ToInt32(v, 0) : (object)BitConverter.ToInt64(v, 0);
                        }
                    case 0xE7: // NVARCHAR
                    case 0xA7: // VARCHAR
                        int maxLength = this.UShort();
                        this.Bytes(5);
                        byte[] text;
                        if (maxLength == 0xFFFF)
                        {
                            ulong total = BitConverter.ToUInt64(this.Bytes(8), 0);
                            if (total == ulong.MaxValue)
                            {
                                return null;
                            }
                            MemoryStream chunks = new MemoryStream();
                            int chunk;
                            while ((chunk = BitConverter.ToInt32(this.Bytes(4), 0)) > 0)
                            {
                                chunks.Write(this.Bytes(chunk), 0, chunk);
                            }
                            text = chunks.ToArray();
                        }
                        else
                        {
                            int length = this.UShort();
                            if (length == 0xFFFF)
                            {
                                return null;
                            }
                            text = this.Bytes(length);
                        }
                        // VARCHAR bytes are read as Latin-1 whatever collation the client sent,
                        // where SQL Server would use the collation's code page.
                        return type == 0xE7 ? Encoding.Unicode.GetString(text) : Encoding.Latin1.GetString(text);
                    default:
                        // Other types, such as decimal, uniqueidentifier, varbinary or the date
                        // and time types newer than datetime, end the call with an error instead
                        // of being bound.
                        throw new NotSupportedException("Parameter type 0x" + type.ToString("X2") + " is not served.");
                }
            }
        }

        /// <summary>
        /// Writes tokens in TDS byte order.
        /// </summary>
        private class TokenWriter
        {
            private readonly MemoryStream buffer = new MemoryStream();

            public void Byte(int value)
            {
                this.buffer.WriteByte((byte)value);
            }

            public void UShort(int value)
            {
                this.Bytes(BitConverter.GetBytes((ushort)value));
            }

            public void Bytes(byte[] bytes)
            {
                this.buffer.Write(bytes, 0, bytes.Length);
            }

            public byte[] BVarChar(string text)
            {
                return new[] { (byte)text.Length }.Concat(Encoding.Unicode.GetBytes(text)).ToArray();
            }

            public byte[] ToArray()
            {
                return this.buffer.ToArray();
            }

            public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
            {
                this.Byte(0xE3);
                this.UShort(1 + newValue.Length + oldValue.Length);
                this.Byte(type);
                this.Bytes(newValue);
                this.Bytes(oldValue);
            }

            /// <summary>
            /// COLMETADATA, a ROW per row and a DONEINPROC with the row count. Integers, booleans,
            /// floating-point numbers and dates keep their types; everything else goes as nvarchar(max).
            /// </summary>
            public void ResultSet(string[] columns, Type[] types, List<object[]> rows)
            {
                byte[] kinds = types.Select(Kind).ToArray();
                this.Byte(0x81);
                this.UShort(columns.Length);
                for (int i = 0; i < columns.Length; i++)
                {
                    this.Bytes(new byte[] { 0, 0, 0, 0, 0x01, 0x00 });
                    if (kinds[i] == 0)
                    {
                        this.Bytes(new byte[] { 0xE7, 0xFF, 0xFF, 0x09, 0x04, 0xD0, 0x00, 0x34 });
                    }
                    else
                    {
                        this.Byte(kinds[i] == 'b' ? 0x68 : kinds[i] == 'f' ? 0x6D : kinds[i] == 'd' ? 0x6F : 0x26);
                        this.Byte(kinds[i] == 'b' ? 1 : kinds[i] == 'f' || kinds[i] == 'd' ? 8 : kinds[i]);
                    }
                    this.Bytes(this.BVarChar(columns[i]));
                }
                foreach (object[] row in rows)
                {
                    this.Byte(0xD1);
                    for (int i = 0; i < columns.Length; i++)
                    {
                        this.Value(kinds[i], row[i]);
                    }
                }
                this.Bytes(Done(0xFF, 0x0011, rows.Count));
            }

            /// <summary>
            /// 2, 4 or 8 for an integer of that size, 'b' bit, 'f' float, 'd' datetime, 0 nvarchar(max).
            /// </summary>
            private static byte Kind(Type type)
            {
                if (type == typeof(bool)) return (byte)'b';
                if (type == typeof(sbyte) || type == typeof(byte) || type == typeof(short)) return 2;
                if (type == typeof(ushort) || type == typeof(int)) return 4;
                if (type == typeof(uint) || type == typeof(long) || type == typeof(ulong)) return 8;
                // Decimal columns go out as 8-byte floats, so SqlClient reads a MariaDB decimal
                // back as a double, not as the decimal a SQL Server decimal column would give.
                if (type == typeof(float) || type == typeof(double) || type == typeof(decimal)) return (byte)'f';
                if (type == typeof(DateTime)) return (byte)'d';
                return 0;
            }

            private void Value(byte kind, object value)
            {
                if (value == null || value is DBNull)
                {
                    this.Bytes(kind == 0 ? BitConverter.GetBytes(ulong.MaxValue) : new byte[] { 0 });
                    return;
                }
                switch (kind)
                {
                    case 0:
                        byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
                        this.Bytes(BitConverter.GetBytes((ulong)text.Length));
                        if (text.Length > 0)
                        {
                            this.Bytes(BitConverter.GetBytes(text.Length));
                            this.Bytes(text);
                        }
                        this.Bytes(BitConverter.GetBytes(0));
                        break;
                    case (byte)'b':
                        this.Bytes(new byte[] { 1, Convert.ToBoolean(value) ? (byte)1 : (byte)0 });
                        break;
                    case (byte)'f':
                        this.Byte(8);
                        this.Bytes(BitConverter.GetBytes(Convert.ToDouble(value)));
                        break;
                    case (byte)'d':
                        DateTime date = (DateTime)value;
                        this.Byte(8);
                        this.Bytes(BitConverter.GetBytes((int)Math.Floor((date - SqlEpoch).TotalDays)));
                        this.Bytes(BitConverter.GetBytes((uint)Math.Round(date.TimeOfDay.TotalMilliseconds * 0.3)));
                        break;
                    case 2:
                        this.Byte(2);
                        this.Bytes(BitConverter.GetBytes(Convert.ToInt16(value)));
                        break;
                    case 4:
                        this.Byte(4);
                        this.Bytes(BitConverter.GetBytes(Convert.ToInt32(value)));
                        break;
                    default:
                        this.Byte(8);
                        this.Bytes(BitConverter.GetBytes(Convert.ToInt64(value)));
                        break;
                }
            }
        }
    }
}
