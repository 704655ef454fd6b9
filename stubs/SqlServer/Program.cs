// Stand-in for Microsoft SQL Server, for ExchBGCS's SqlUtility. It is a TDS 7.4 server on a loopback port that
// Mono's own System.Data.SqlClient talks to unchanged: pre-login without encryption, a SQL login (one user and
// password, given on the command line; any other is refused as SQL Server refuses it, error 18456), SQL batches,
// and the sp_executesql RPC calls that parameterised commands become, answered with row sets, row counts and
// errors. Each database is a SQLite file in the data folder (master.db always there); Engine.cs runs the T-SQL
// that SqlUtility sends. It is not SQL Server: no encryption, no Windows logins, no transactions, no query
// language beyond those statements.
//
//   dotnet SqlServer.dll --data <folder> --login <user> --password <password> [--port 0]   prints "listening on <port>"
using System.Net;
using System.Net.Sockets;
using System.Text;

static class Program
{
    static Engine s_Engine;
    static string s_Login, s_Password;

    static int Main(string[] args)
    {
        string data = Arg(args, "--data");
        s_Login = Arg(args, "--login");
        s_Password = Arg(args, "--password");
        if (data == null || s_Login == null || s_Password == null)
        {
            Console.Error.WriteLine("usage: SqlServer --data <folder> --login <user> --password <password> [--port N]");
            return 2;
        }
        s_Engine = new Engine(data);
        TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(Arg(args, "--port") ?? "0"));
        listener.Start();
        Console.WriteLine("listening on " + ((IPEndPoint)listener.LocalEndpoint).Port);
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            _ = Task.Run(() => new Session(client).Serve());
        }
    }

    static string Arg(string[] args, string name)
    {
        int i = Array.IndexOf(args, name);
        return i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
    }

    /// <summary>One client connection: its packets, its login and its current database.</summary>
    class Session
    {
        const byte SqlBatch = 0x01, Rpc = 0x03, TabularResult = 0x04, Attention = 0x06, Login7 = 0x10, PreLogin = 0x12;
        readonly TcpClient m_Client;
        readonly NetworkStream m_Stream;
        int m_PacketSize = 4096;
        Microsoft.Data.Sqlite.SqliteConnection m_Database;

        public Session(TcpClient client)
        {
            m_Client = client;
            m_Stream = client.GetStream();
        }

        public void Serve()
        {
            using (m_Client)
            {
                try
                {
                    while (ReadMessage(out byte type, out byte[] message))
                    {
                        switch (type)
                        {
                            case PreLogin: Send(PreLoginAnswer()); break;
                            case Login7: if (!Login(message)) return; break;
                            case SqlBatch: Send(Batch(message)); break;
                            case Rpc: Send(Call(message)); break;
                            case Attention: { Tokens done = new Tokens(); done.Done(0xFD, 0x0020, 0, 0); Send(done.ToArray()); break; }
                            default: return;
                        }
                    }
                }
                catch (IOException) { }
                finally { m_Database?.Dispose(); }
            }
        }

        bool ReadMessage(out byte type, out byte[] message)
        {
            MemoryStream body = new MemoryStream();
            type = 0;
            while (true)
            {
                byte[] header = new byte[8];
                if (!ReadFully(header))
                {
                    message = null;
                    return false;
                }
                type = header[0];
                byte[] payload = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadFully(payload))
                {
                    message = null;
                    return false;
                }
                body.Write(payload);
                if ((header[1] & 0x01) != 0)
                    break;
            }
            message = body.ToArray();
            return true;
        }

        bool ReadFully(byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int n = m_Stream.Read(buffer, read, buffer.Length - read);
                if (n == 0)
                    return false;
                read += n;
            }
            return true;
        }

        void Send(byte[] tokens)
        {
            int chunk = m_PacketSize - 8, offset = 0;
            byte packetId = 1;
            do
            {
                int length = Math.Min(chunk, tokens.Length - offset);
                bool last = offset + length >= tokens.Length;
                byte[] packet = new byte[length + 8];
                packet[0] = TabularResult;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((length + 8) >> 8);
                packet[3] = (byte)(length + 8);
                packet[6] = packetId++;
                Array.Copy(tokens, offset, packet, 8, length);
                m_Stream.Write(packet);
                offset += length;
            } while (offset < tokens.Length);
            m_Stream.Flush();
        }

        // ---- pre-login and login ----

        static byte[] PreLoginAnswer()
        {
            // VERSION 15.0.2000, ENCRYPTION NOT_SUP, INSTOPT, THREADID, MARS off
            (byte Option, byte[] Data)[] options =
            {
                (0x00, new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }), (0x01, new byte[] { 0x02 }), (0x02, new byte[] { 0 }),
                (0x03, new byte[] { 0, 0, 0, 0 }), (0x04, new byte[] { 0 }),
            };
            MemoryStream answer = new MemoryStream();
            int offset = options.Length * 5 + 1;
            foreach (var option in options)
            {
                answer.WriteByte(option.Option);
                answer.WriteByte((byte)(offset >> 8)); answer.WriteByte((byte)offset);
                answer.WriteByte((byte)(option.Data.Length >> 8)); answer.WriteByte((byte)option.Data.Length);
                offset += option.Data.Length;
            }
            answer.WriteByte(0xFF);
            foreach (var option in options)
                answer.Write(option.Data);
            return answer.ToArray();
        }

        static string LoginString(byte[] login, int at, bool password = false)
        {
            int offset = BitConverter.ToUInt16(login, at), length = BitConverter.ToUInt16(login, at + 2) * 2;
            byte[] text = login.AsSpan(offset, length).ToArray();
            if (password)
                for (int i = 0; i < text.Length; i++)
                {
                    byte b = (byte)(text[i] ^ 0xA5);
                    text[i] = (byte)((b << 4) | (b >> 4));
                }
            return Encoding.Unicode.GetString(text);
        }

        bool Login(byte[] login)
        {
            int packetSize = BitConverter.ToInt32(login, 8);
            string user = LoginString(login, 40), password = LoginString(login, 44, true), database = LoginString(login, 68);
            bool extension = (login[27] & 0x10) != 0;
            if (string.IsNullOrEmpty(database))
                database = "master";
            Tokens answer = new Tokens();
            if (user != s_Login || password != s_Password)
            {
                answer.Error(18456, 14, $"Login failed for user '{user}'.");
                answer.Done(0xFD, 0x0002, 0, 0);
                Send(answer.ToArray());
                return false;
            }
            try
            {
                m_Database = s_Engine.Open(database);
            }
            catch (SqlError e)
            {
                answer.Error(e.Number, e.Severity, e.Message);
                answer.Error(18456, 14, $"Login failed for user '{user}'.");
                answer.Done(0xFD, 0x0002, 0, 0);
                Send(answer.ToArray());
                return false;
            }
            if (packetSize >= 512 && packetSize <= 32767)
                m_PacketSize = packetSize;
            answer.EnvChange(1, database, "master");
            answer.EnvChange(2, "us_english", "");
            answer.EnvChangeBytes(7, new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 });
            answer.EnvChange(4, m_PacketSize.ToString(), "4096");
            answer.LoginAck();
            if (extension)
                answer.Byte(0xAE).Byte(0xFF);
            answer.Done(0xFD, 0x0000, 0, 0);
            Send(answer.ToArray());
            return true;
        }

        // ---- batches and calls ----

        static int SkipAllHeaders(byte[] message) => message.Length >= 4 ? BitConverter.ToInt32(message, 0) : 0;

        byte[] Batch(byte[] message)
        {
            int start = SkipAllHeaders(message);
            string sql = Encoding.Unicode.GetString(message, start, message.Length - start);
            Tokens answer = new Tokens();
            try
            {
                foreach (StatementResult result in s_Engine.Execute(m_Database, sql, null))
                    answer.Result(result, 0xFD);
                answer.Done(0xFD, 0x0000, 0, 0);
            }
            catch (Exception e)
            {
                answer.Failure(e);
                answer.Done(0xFD, 0x0002, 0, 0);
            }
            return answer.ToArray();
        }

        byte[] Call(byte[] message)
        {
            Tokens answer = new Tokens();
            try
            {
                RpcReader reader = new RpcReader(message, SkipAllHeaders(message));
                string procedure = reader.ProcedureName();
                if (!procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                    throw new SqlError(2812, 16, $"Could not find stored procedure '{procedure}'.");
                List<(string Name, object Value)> parameters = reader.Parameters();
                string sql = (string)parameters[0].Value;
                Dictionary<string, object> values = parameters.Skip(2).ToDictionary(p => p.Name.ToLowerInvariant(), p => p.Value);
                foreach (StatementResult result in s_Engine.Execute(m_Database, sql, values))
                    answer.Result(result, 0xFF);
                answer.ReturnStatus(0);
                answer.Done(0xFE, 0x0000, 0, 0);
            }
            catch (Exception e)
            {
                answer.Failure(e);
                answer.Done(0xFE, 0x0002, 0, 0);
            }
            return answer.ToArray();
        }
    }

    /// <summary>Reads the procedure and parameters of an RPC request.</summary>
    class RpcReader
    {
        readonly byte[] m_Message;
        int m_At;

        public RpcReader(byte[] message, int at) { m_Message = message; m_At = at; }

        byte Byte() => m_Message[m_At++];
        ushort UShort() { ushort v = BitConverter.ToUInt16(m_Message, m_At); m_At += 2; return v; }
        int Int() { int v = BitConverter.ToInt32(m_Message, m_At); m_At += 4; return v; }
        byte[] Bytes(int n) { byte[] v = m_Message.AsSpan(m_At, n).ToArray(); m_At += n; return v; }

        public string ProcedureName()
        {
            ushort length = UShort();
            string name = length == 0xFFFF ? (UShort() == 10 ? "sp_executesql" : "#unknown") : Encoding.Unicode.GetString(Bytes(length * 2));
            UShort();   // option flags
            return name;
        }

        public List<(string, object)> Parameters()
        {
            List<(string, object)> parameters = new List<(string, object)>();
            while (m_At < m_Message.Length)
            {
                string name = Encoding.Unicode.GetString(Bytes(Byte() * 2));
                Byte();   // status flags
                byte type = Byte();
                parameters.Add((name, Value(type)));
            }
            return parameters;
        }

        object Value(byte type)
        {
            switch (type)
            {
                case 0xE7: case 0xA7: case 0xEF: case 0xAF:   // n/var/char
                {
                    ushort max = UShort();
                    Bytes(5);   // collation
                    Encoding encoding = type is 0xE7 or 0xEF ? Encoding.Unicode : Encoding.Latin1;
                    if (max == 0xFFFF)
                    {
                        ulong total = BitConverter.ToUInt64(m_Message, m_At);
                        m_At += 8;
                        if (total == ulong.MaxValue)
                            return null;
                        MemoryStream text = new MemoryStream();
                        for (int chunk; (chunk = Int()) != 0;)
                            text.Write(Bytes(chunk));
                        return encoding.GetString(text.ToArray());
                    }
                    ushort length = UShort();
                    return length == 0xFFFF ? null : encoding.GetString(Bytes(length));
                }
                case 0x63: case 0x23:   // ntext, text
                {
                    Int();
                    Bytes(5);
                    int length = Int();
                    return length == -1 ? null : (type == 0x63 ? Encoding.Unicode : Encoding.Latin1).GetString(Bytes(length));
                }
                case 0x26:   // intn
                {
                    Byte();
                    byte length = Byte();
                    return length switch { 0 => null, 1 => (long)Byte(), 2 => (long)(short)UShort(), 4 => (long)Int(), _ => BitConverter.ToInt64(Bytes(8)) };
                }
                case 0x68:   // bitn
                {
                    Byte();
                    byte length = Byte();
                    return length == 0 ? null : (long)Byte();
                }
                case 0x6D:   // floatn
                {
                    Byte();
                    byte length = Byte();
                    return length switch { 0 => null, 4 => (double)BitConverter.ToSingle(Bytes(4)), _ => BitConverter.ToDouble(Bytes(8)) };
                }
                default:
                    throw new SqlError(8016, 16, $"The incoming tabular data stream (TDS) remote procedure call (RPC) protocol stream is incorrect. The SQL Server stand-in does not read parameters of type 0x{type:X2}.");
            }
        }
    }

    /// <summary>A tabular result being written: tokens in TDS 7.4's form.</summary>
    class Tokens
    {
        readonly MemoryStream m_Buffer = new MemoryStream();

        public byte[] ToArray() => m_Buffer.ToArray();
        public Tokens Byte(byte b) { m_Buffer.WriteByte(b); return this; }
        Tokens UShort(int v) { m_Buffer.Write(BitConverter.GetBytes((ushort)v)); return this; }
        Tokens Int(int v) { m_Buffer.Write(BitConverter.GetBytes(v)); return this; }
        Tokens Long(long v) { m_Buffer.Write(BitConverter.GetBytes(v)); return this; }
        Tokens BVarChar(string s) { Byte((byte)s.Length); m_Buffer.Write(Encoding.Unicode.GetBytes(s)); return this; }
        Tokens UsVarChar(string s) { UShort(s.Length); m_Buffer.Write(Encoding.Unicode.GetBytes(s)); return this; }

        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        public void EnvChange(byte type, string value, string old)
        {
            Byte(0xE3).UShort(3 + 2 * value.Length + 2 * old.Length).Byte(type).BVarChar(value).BVarChar(old);
        }

        public void EnvChangeBytes(byte type, byte[] value)
        {
            Byte(0xE3).UShort(3 + value.Length).Byte(type).Byte((byte)value.Length);
            m_Buffer.Write(value);
            Byte(0);
        }

        public void LoginAck()
        {
            const string program = "Microsoft SQL Server";
            Byte(0xAD).UShort(1 + 4 + 1 + 2 * program.Length + 4).Byte(1);
            m_Buffer.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            BVarChar(program);
            m_Buffer.Write(new byte[] { 15, 0, 0x07, 0xD0 });
        }

        public void Error(int number, int severity, string message)
        {
            const string server = "SqlServerStandIn";
            Byte(0xAA).UShort(4 + 1 + 1 + 2 + 2 * message.Length + 1 + 2 * server.Length + 1 + 4)
                .Int(number).Byte(1).Byte((byte)severity).UsVarChar(message).BVarChar(server).BVarChar("").Int(1);
        }

        public void Failure(Exception e)
        {
            if (e is SqlError error)
                Error(error.Number, error.Severity, error.Message);
            else
                Error(50000, 16, "The SQL Server stand-in failed: " + e.Message);
        }

        public void Done(byte token, int status, int command, long count)
        {
            Byte(token).UShort(status).UShort(command).Long(count);
        }

        public void ReturnStatus(int status) { Byte(0x79).Int(status); }

        /// <summary>A statement's rows (all text as nvarchar(max), whole numbers as bigint, others as float), or its count.</summary>
        public void Result(StatementResult result, byte doneToken)
        {
            if (result.Columns == null)
            {
                Done(doneToken, 0x0011, 0, result.Count);
                return;
            }
            char[] kinds = new char[result.Columns.Count];
            for (int c = 0; c < kinds.Length; c++)
            {
                object sample = result.Rows.Select(r => r[c]).FirstOrDefault(v => v != null);
                kinds[c] = sample is long ? 'i' : sample is double ? 'f' : 's';
            }
            Byte(0x81).UShort(kinds.Length);
            for (int c = 0; c < kinds.Length; c++)
            {
                Int(0).UShort(0x0001);   // user type, nullable
                if (kinds[c] == 'i') Byte(0x26).Byte(8);
                else if (kinds[c] == 'f') Byte(0x6D).Byte(8);
                else { Byte(0xE7).UShort(0xFFFF); m_Buffer.Write(Collation); }
                BVarChar(result.Columns[c]);
            }
            foreach (object[] row in result.Rows)
            {
                Byte(0xD1);
                for (int c = 0; c < kinds.Length; c++)
                {
                    object value = row[c];
                    if (kinds[c] == 'i') { if (value == null) Byte(0); else Byte(8).Long(Convert.ToInt64(value)); }
                    else if (kinds[c] == 'f') { if (value == null) Byte(0); else { Byte(8); m_Buffer.Write(BitConverter.GetBytes(Convert.ToDouble(value))); } }
                    else if (value == null) Long(-1);
                    else
                    {
                        byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
                        Long(text.Length);
                        if (text.Length > 0) { Int(text.Length); m_Buffer.Write(text); }
                        Int(0);
                    }
                }
            }
            Done(doneToken, 0x0011, 0xC1, result.Rows.Count);
        }
    }
}
