// A stand-in for SQL Server: one client connection speaking TDS 7.4 (pre-login, LOGIN7, SQL batch, RPC).
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    internal class Session
    {
        private const byte Batch = 1, Rpc = 3, Attention = 6, Login = 16, PreLogin = 18;
        private const byte DoneToken = 0xFD, DoneProcToken = 0xFE, DoneInProcToken = 0xFF;
        private const int Int32Kind = 0, Int64Kind = 1, RealKind = 2, BlobKind = 3, TextKind = 4;
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static readonly Dictionary<string, object> NoParameters = new Dictionary<string, object>();
        private readonly Stream stream;
        private readonly Database database;
        private int packetSize = 4096;
        private byte packetId;

        public Session(Stream stream, Database database)
        {
            this.stream = stream;
            this.database = database;
        }

        public void Run()
        {
            while (true)
            {
                byte[] message = this.ReadMessage(out byte type, out byte status);
                if (message == null)
                {
                    return;
                }
                Tokens reply = new Tokens();
                // A reset-connection request is only acknowledged; nothing is reset, since the
                // session keeps no state besides packet size.
                if ((status & 0x18) != 0 && type != Attention)
                {
                    reply.Token(0xE3, t => t.Byte(18).Byte(0).Byte(0));
                }
                int newPacketSize = this.packetSize;
                switch (type)
                {
                    case PreLogin:
                        reply.Bytes(PreLoginReply());
                        break;
                    case Login:
                        // Any login is accepted without checking user name or password, unlike SQL
                        // Server, which rejects unknown logins; the requested database name is
                        // only echoed back, and every name uses the one SQLite database.
                        newPacketSize = LoginReply(message, reply);
                        break;
                    case Batch:
                        this.RunBatch(message, reply);
                        break;
                    case Rpc:
                        this.RunRpc(message, reply);
                        break;
                    case Attention:
                        // Messages are handled one at a time to completion, so an attention can
                        // only arrive after the request it meant to cancel, and it is just
                        // acknowledged.
                        reply.Done(DoneToken, 0x20, 0, 0);
                        break;
                    default:
                        reply.Error(50000, 1, "The SQL Server stand-in does not support TDS message type " + type + ".");
                        reply.Done(DoneToken, 0x02, 0, 0);
                        break;
                }
                this.Send(reply.ToArray());
                this.packetSize = newPacketSize;
            }
        }

        private byte[] ReadMessage(out byte type, out byte status)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            status = 0;
            bool first = true;
            while (true)
            {
                if (!this.ReadFully(header))
                {
                    return null;
                }
                if (first)
                {
                    type = header[0];
                    status = header[1];
                    first = false;
                }
                byte[] payload = new byte[BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2)) - 8];
                if (!this.ReadFully(payload))
                {
                    return null;
                }
                message.Write(payload, 0, payload.Length);
                if ((header[1] & 0x01) != 0)
                {
                    return message.ToArray();
                }
            }
        }

        private bool ReadFully(byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int n = this.stream.Read(buffer, read, buffer.Length - read);
                if (n == 0)
                {
                    return false;
                }
                read += n;
            }
            return true;
        }

        private void Send(byte[] payload)
        {
            int chunk = this.packetSize - 8;
            int offset = 0;
            do
            {
                int length = Math.Min(chunk, payload.Length - offset);
                byte[] packet = new byte[length + 8];
                packet[0] = 4;
                packet[1] = (byte)(offset + length == payload.Length ? 1 : 0);
                BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)packet.Length);
                packet[5] = 51;
                packet[6] = ++this.packetId;
                Array.Copy(payload, offset, packet, 8, length);
                this.stream.Write(packet, 0, packet.Length);
                offset += length;
            }
            while (offset < payload.Length);
            this.stream.Flush();
        }

        private static byte[] PreLoginReply()
        {
            // Options VERSION, ENCRYPTION (2 = ENCRYPT_NOT_SUP), INSTOPT, THREADID (empty), MARS (off).
            return new byte[]
            {
                0, 0, 26, 0, 6, 1, 0, 32, 0, 1, 2, 0, 33, 0, 1, 3, 0, 34, 0, 0, 4, 0, 34, 0, 1, 0xFF,
                16, 0, 0x07, 0xD0, 0, 0, 2, 0, 0
            };
        }

        private static int LoginReply(byte[] login, Tokens reply)
        {
            int size = BitConverter.ToInt32(login, 8);
            size = size == 0 ? 4096 : Math.Clamp(size, 512, 32767);
            string database = Encoding.Unicode.GetString(login, BitConverter.ToUInt16(login, 68), BitConverter.ToUInt16(login, 70) * 2);
            if (database.Length == 0)
            {
                database = "master";
            }
            reply.Token(0xE3, t => t.Byte(1).BVarChar(database).BVarChar("master"));
            reply.Token(0xE3, t => t.Byte(7).Byte(5).Bytes(Collation).Byte(0));
            reply.Token(0xAD, t => t.Byte(1).Bytes(new byte[] { 0x74, 0, 0, 4 }).BVarChar("SQL Server stand-in").Bytes(new byte[] { 16, 0, 0x07, 0xD0 }));
            reply.Token(0xE3, t => t.Byte(4).BVarChar(size.ToString(CultureInfo.InvariantCulture)).BVarChar("4096"));
            reply.Done(DoneToken, 0, 0, 0);
            return size;
        }

        private static int SkipHeaders(byte[] message)
        {
            return message.Length >= 4 ? BitConverter.ToInt32(message, 0) : 0;
        }

        private void RunBatch(byte[] message, Tokens reply)
        {
            int start = SkipHeaders(message);
            // The batch text goes to SQLite as it is, so it must be SQLite SQL; T-SQL that SQLite
            // does not know fails with error 50000.
            string sql = Encoding.Unicode.GetString(message, start, message.Length - start);
            try
            {
                List<ResultSet> results = this.database.Execute(sql, NoParameters, out int affected);
                WriteResults(reply, results, affected, DoneToken);
                reply.Done(DoneToken, 0, 0, 0);
            }
            catch (ServerError error)
            {
                reply.Error(error.Number, error.State, error.Message);
                reply.Done(DoneToken, 0x02, 0, 0);
            }
        }

        private void RunRpc(byte[] message, Tokens reply)
        {
            int pos = SkipHeaders(message);
            while (pos < message.Length)
            {
                bool more = false;
                try
                {
                    int nameLength = BitConverter.ToUInt16(message, pos);
                    pos += 2;
                    if (nameLength == 0xFFFF)
                    {
                        // Procedures named by id, such as the sp_executesql that client libraries
                        // use for parameterized ad hoc queries, are rejected here, though SQL
                        // Server runs them.
                        throw new ServerError(50000, 1, "The SQL Server stand-in does not support system procedure id " + BitConverter.ToUInt16(message, pos) + ".");
                    }
                    string name = Encoding.Unicode.GetString(message, pos, nameLength * 2);
                    pos += nameLength * 2 + 2;
                    List<KeyValuePair<string, object>> arguments = new List<KeyValuePair<string, object>>();
                    while (pos < message.Length && message[pos] != 0xFF && message[pos] != 0xFE)
                    {
                        int length = message[pos];
                        string parameter = Encoding.Unicode.GetString(message, pos + 1, length * 2);
                        // The status byte is stepped over, so output parameters act as input only
                        // and no value is ever sent back for them.
                        pos += 2 + length * 2;
                        arguments.Add(new KeyValuePair<string, object>(parameter, ReadValue(message, ref pos)));
                    }
                    pos++;
                    more = pos < message.Length;
                    List<ResultSet> results = this.database.Call(name, arguments, out int affected);
                    WriteResults(reply, results, affected, DoneInProcToken);
                    // The return status is always 0, whatever the procedure body does, where SQL
                    // Server returns the procedure's RETURN value.
                    reply.Byte(0x79).Int(0);
                    reply.Done(DoneProcToken, (ushort)(more ? 1 : 0), 0xE0, 0);
                }
                catch (ServerError error)
                {
                    reply.Error(error.Number, error.State, error.Message);
                    reply.Done(DoneProcToken, (ushort)(more ? 3 : 2), 0xE0, 0);
                    if (!more)
                    {
                        return;
                    }
                }
            }
        }

        private static object ReadValue(byte[] m, ref int pos)
        {
            byte type = m[pos++];
            switch (type)
            {
                case 0x26:
                case 0x68:
                case 0x6D:
                case 0x6F:
                case 0x24:
                {
                    int length = m[pos + 1];
                    pos += 2 + length;
                    return length == 0 ? DBNull.Value : FixedValue(type, m, pos - length, length);
                }
                case 0x6A:
                case 0x6C:
                {
                    byte scale = m[pos + 2];
                    int length = m[pos + 3];
                    pos += 4 + length;
                    if (length == 0)
                    {
                        return DBNull.Value;
                    }
                    byte[] magnitude = new byte[16];
                    Array.Copy(m, pos - length + 1, magnitude, 0, length - 1);
                    return new decimal(BitConverter.ToInt32(magnitude, 0), BitConverter.ToInt32(magnitude, 4), BitConverter.ToInt32(magnitude, 8), m[pos - length] == 0, scale);
                }
                case 0xE7:
                case 0xEF:
                case 0xA7:
                case 0xAF:
                case 0xA5:
                case 0xAD:
                {
                    int maxLength = BitConverter.ToUInt16(m, pos);
                    // Character types carry five collation bytes that are skipped unread, so
                    // non-Unicode text below is always decoded as Latin-1, whatever code page its
                    // collation names.
                    pos += type == 0xA5 || type == 0xAD ? 2 : 7;
                    byte[] bytes = maxLength == 0xFFFF ? ReadPlp(m, ref pos) : ReadShortLength(m, ref pos);
                    if (bytes == null)
                    {
                        return DBNull.Value;
                    }
                    if (type == 0xE7 || type == 0xEF)
                    {
                        return Encoding.Unicode.GetString(bytes);
                    }
                    return type == 0xA7 || type == 0xAF ? Encoding.Latin1.GetString(bytes) : bytes;
                }
                default:
                    throw new ServerError(50000, 1, "The SQL Server stand-in does not support parameter type 0x" + type.ToString("X2") + ".");
            }
        }

        private static object FixedValue(byte type, byte[] m, int pos, int length)
        {
            switch (type)
            {
                case 0x68:
                    return m[pos] != 0;
                case 0x6D:
                    return length == 4 ? (object)BitConverter.ToSingle(m, pos) : BitConverter.ToDouble(m, pos);
                case 0x24:
                    return new Guid(m.AsSpan(pos, 16));
                case 0x6F:
                    if (length == 4)
                    {
                        return new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(m, pos)).AddMinutes(BitConverter.ToUInt16(m, pos + 2));
                    }
                    return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(m, pos)).AddTicks((long)Math.Round(BitConverter.ToUInt32(m, pos + 4) * 10000000.0 / 300));
                default:
                    switch (length)
                    {
                        case 1:
                            return m[pos];
                        case 2:
                            return BitConverter.ToInt16(m, pos);
                        case 4:
                            return BitConverter.ToInt32(m, pos);
                        default:
                            return BitConverter.ToInt64(m, pos);
                    }
            }
        }

        private static byte[] ReadShortLength(byte[] m, ref int pos)
        {
            int length = BitConverter.ToUInt16(m, pos);
            pos += 2;
            if (length == 0xFFFF)
            {
                return null;
            }
            pos += length;
            return m.AsSpan(pos - length, length).ToArray();
        }

        private static byte[] ReadPlp(byte[] m, ref int pos)
        {
            ulong total = BitConverter.ToUInt64(m, pos);
            pos += 8;
            if (total == ulong.MaxValue)
            {
                return null;
            }
            MemoryStream bytes = new MemoryStream();
            while (true)
            {
                int chunk = BitConverter.ToInt32(m, pos);
                pos += 4;
                if (chunk == 0)
                {
                    return bytes.ToArray();
                }
                bytes.Write(m, pos, chunk);
                pos += chunk;
            }
        }

        private static void WriteResults(Tokens reply, List<ResultSet> results, int affected, byte doneToken)
        {
            foreach (ResultSet result in results)
            {
                // Column types come from the values, not from declared types: each column takes
                // the highest kind among its rows, so 5 and 3000000000 give a 64-bit column, 2 and
                // 2.5 a real one, and an empty or all-NULL column is sent as text.
                int[] kinds = new int[result.Names.Length];
                reply.Byte(0x81).UShort((ushort)kinds.Length);
                for (int i = 0; i < kinds.Length; i++)
                {
                    kinds[i] = -1;
                    foreach (object[] row in result.Rows)
                    {
                        kinds[i] = Math.Max(kinds[i], KindOf(row[i]));
                    }
                    kinds[i] = kinds[i] < 0 ? TextKind : kinds[i];
                    reply.Int(0).UShort(1);
                    switch (kinds[i])
                    {
                        case Int32Kind:
                        case Int64Kind:
                            reply.Byte(0x26).Byte((byte)(kinds[i] == Int32Kind ? 4 : 8));
                            break;
                        case RealKind:
                            reply.Byte(0x6D).Byte(8);
                            break;
                        case BlobKind:
                            reply.Byte(0xA5).UShort(0xFFFF);
                            break;
                        default:
                            reply.Byte(0xE7).UShort(0xFFFF).Bytes(Collation);
                            break;
                    }
                    reply.BVarChar(result.Names[i]);
                }
                foreach (object[] row in result.Rows)
                {
                    reply.Byte(0xD1);
                    for (int i = 0; i < kinds.Length; i++)
                    {
                        WriteValue(reply, kinds[i], row[i]);
                    }
                }
                reply.Done(doneToken, 0x11, 0xC1, result.Rows.Count);
            }
            if (affected > 0)
            {
                // SQLite gives one total for all statements, so affected rows go out as a single
                // count after the result sets, not one per statement as in SQL Server.
                reply.Done(doneToken, 0x11, 0xC3, affected);
            }
        }

        private static int KindOf(object value)
        {
            if (value is DBNull)
            {
                return -1;
            }
            if (value is long number)
            {
                return number >= int.MinValue && number <= int.MaxValue ? Int32Kind : Int64Kind;
            }
            return value is double ? RealKind : value is byte[] ? BlobKind : TextKind;
        }

        private static void WriteValue(Tokens reply, int kind, object value)
        {
            bool isNull = value is DBNull;
            if (kind == BlobKind || kind == TextKind)
            {
                if (isNull)
                {
                    reply.Long(-1);
                    return;
                }
                byte[] bytes = kind == BlobKind ? (byte[])value : Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                reply.Long(bytes.Length);
                if (bytes.Length > 0)
                {
                    reply.Int(bytes.Length).Bytes(bytes);
                }
                reply.Int(0);
            }
            else if (isNull)
            {
                reply.Byte(0);
            }
            else if (kind == Int32Kind)
            {
                reply.Byte(4).Int((int)(long)value);
            }
            else if (kind == Int64Kind)
            {
                reply.Byte(8).Long((long)value);
            }
            else
            {
                reply.Byte(8).Bytes(BitConverter.GetBytes(Convert.ToDouble(value, CultureInfo.InvariantCulture)));
            }
        }
    }
}
