// A stand-in for SQL Server: builds the token stream of one TDS reply (little-endian, UTF-16 strings).
using System;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    internal class Tokens
    {
        private readonly MemoryStream buffer = new MemoryStream();

        public Tokens Byte(byte value)
        {
            this.buffer.WriteByte(value);
            return this;
        }

        public Tokens Bytes(byte[] value)
        {
            this.buffer.Write(value, 0, value.Length);
            return this;
        }

        public Tokens UShort(ushort value)
        {
            return this.Bytes(BitConverter.GetBytes(value));
        }

        public Tokens Int(int value)
        {
            return this.Bytes(BitConverter.GetBytes(value));
        }

        public Tokens Long(long value)
        {
            return this.Bytes(BitConverter.GetBytes(value));
        }

        public Tokens BVarChar(string value)
        {
            return this.Byte((byte)value.Length).Bytes(Encoding.Unicode.GetBytes(value));
        }

        public Tokens UsVarChar(string value)
        {
            return this.UShort((ushort)value.Length).Bytes(Encoding.Unicode.GetBytes(value));
        }

        /// <summary>
        /// Writes a token whose body is preceded by its length as a USHORT.
        /// </summary>
        public Tokens Token(byte token, Action<Tokens> body)
        {
            Tokens inner = new Tokens();
            body(inner);
            byte[] bytes = inner.ToArray();
            return this.Byte(token).UShort((ushort)bytes.Length).Bytes(bytes);
        }

        public Tokens Done(byte token, ushort status, ushort command, long rows)
        {
            return this.Byte(token).UShort(status).UShort(command).Long(rows);
        }

        public Tokens Error(int number, byte state, string message)
        {
            // In this stub the error's severity class is always 16, its server name always
            // SqlServerStandIn, its procedure name empty and its line number 1, whatever the
            // error; SQL Server reports the actual values for each error.
            return this.Token(0xAA, t => t.Int(number).Byte(state).Byte(16).UsVarChar(message).BVarChar("SqlServerStandIn").BVarChar("").Int(1));
        }

        public byte[] ToArray()
        {
            return this.buffer.ToArray();
        }
    }
}
