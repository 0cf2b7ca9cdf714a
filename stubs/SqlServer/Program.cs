// SQL Server stand-in for tests/dev (not the real server): entry point and the TDS protocol side.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn;

static class Program
{
    static int Main(string[] args)
    {
        var options = new Dictionary<string, string>();
        for (int k = 0; k + 1 < args.Length; k += 2)
            options[args[k]] = args[k + 1];
        options.TryGetValue("--port", out string port);
        options.TryGetValue("--version", out string version);
        options.TryGetValue("--seed", out string seed);
        if (port == null || version == null || seed == null || !Version.TryParse(version, out Version parsed) || parsed.Build < 0)
        {
            Console.Error.WriteLine("usage: SqlServer.exe --port N --version 15.0.2000.5 --seed file.sql");
            return 2;
        }
        var catalog = new Catalog(version);
        try
        {
            Sql.Run(new QueryContext { Catalog = catalog, Session = new Session() }, File.ReadAllText(seed));
        }
        catch (Exception e)
        {
            string where = e is SqlError error ? $"Msg {error.Number}, Line {error.Line}: " : "";
            Console.Error.WriteLine($"seed {seed}: {where}{e.Message}");
            return 1;
        }
        var listener = new TcpListener(IPAddress.Loopback, int.Parse(port));
        listener.Start();
        Console.WriteLine("listening on 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
        Console.Out.Flush();
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => new Connection(catalog, client).Serve()) { IsBackground = true }.Start();
        }
    }
}

/// <summary>
/// One client: reads its TDS requests, runs them and writes the responses.
/// </summary>
class Connection : IResultSink
{
    const byte SqlBatchPacket = 1;
    const byte RpcPacket = 3;
    const byte ReplyPacket = 4;
    const byte AttentionPacket = 6;
    const byte Login7Packet = 16;
    const byte PreLoginPacket = 18;
    const byte EndOfMessage = 0x01;
    const byte ResetConnection = 0x18; // RESETCONNECTION or RESETCONNECTIONSKIPTRAN

    const byte ReturnStatusToken = 0x79;
    const byte ColMetadataToken = 0x81;
    const byte ErrorToken = 0xAA;
    const byte LoginAckToken = 0xAD;
    const byte RowToken = 0xD1;
    const byte EnvChangeToken = 0xE3;
    const byte DoneToken = 0xFD;
    const byte DoneProcToken = 0xFE;
    const byte DoneInProcToken = 0xFF;

    const int DoneMore = 0x01;
    const int DoneError = 0x02;
    const int DoneCount = 0x10;
    const int DoneAttention = 0x20;

    const byte DatabaseChange = 1;
    const byte PacketSizeChange = 4;
    const byte CollationChange = 7;

    const byte TextType = 0x23;
    const byte IntNType = 0x26;
    const byte NTextType = 0x63;
    const byte BitNType = 0x68;
    const byte VarBinaryType = 0xA5;
    const byte VarCharType = 0xA7;
    const byte BinaryType = 0xAD;
    const byte CharType = 0xAF;
    const byte NVarCharType = 0xE7;
    const byte NCharType = 0xEF;

    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS

    static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
    readonly Catalog catalog;
    readonly TcpClient client;
    readonly Stream stream;
    readonly MemoryStream response = new();
    readonly BinaryWriter writer;
    readonly Session session = new();
    int packetSize = 4096;
    byte packetId;
    int lastDoneStatus = -1; // position of the last DONE's status
    byte statementDoneToken = DoneToken; // DONEINPROC in a remote procedure call

    public Connection(Catalog catalog, TcpClient client)
    {
        this.catalog = catalog;
        this.client = client;
        stream = client.GetStream();
        writer = new BinaryWriter(response);
    }

    public void Serve()
    {
        try
        {
            while (true)
            {
                byte[] message = ReadMessage(out byte type, out byte status);
                if (message == null || !Handle(type, status, message))
                    return;
                Send();
            }
        }
        catch (Exception)
        {
            // The client went away or sent what this stand-in cannot read.
        }
        finally
        {
            client.Close();
        }
    }

    // false when the connection is to end.
    bool Handle(byte type, byte status, byte[] message)
    {
        // Only the database is restored on a reset here, whereas SQL Server's reset also clears
        // other session state, such as SET options and temporary tables.
        if ((status & ResetConnection) != 0)
            session.Database = session.LoginDatabase;
        switch (type)
        {
            case PreLoginPacket:
                WritePreLogin();
                break;
            case Login7Packet:
                return Login(message);
            case SqlBatchPacket:
                int start = AllHeadersLength(message);
                string batch = Encoding.Unicode.GetString(message, start, message.Length - start);
                Execute(context => Sql.Run(context, batch), false);
                break;
            case RpcPacket:
                ExecuteRpc(message);
                break;
            case AttentionPacket:
                WriteDone(DoneToken, DoneAttention, 0);
                break;
            default:
                // Other packet types, such as transaction manager requests (type 14), are refused
                // here, though SQL Server accepts them.
                WriteError(50000, 16, $"The stand-in does not support TDS packet type {type}.", 1);
                WriteDone(DoneToken, DoneError, 0);
                break;
        }
        return true;
    }

    // null when the client has gone.
    byte[] ReadMessage(out byte type, out byte status)
    {
        var message = new MemoryStream();
        var header = new byte[8];
        bool read = ReadFully(header);
        type = header[0];
        status = header[1];
        while (read)
        {
            var body = new byte[Math.Max(0, (header[2] << 8 | header[3]) - 8)];
            if (!ReadFully(body))
                return null;
            message.Write(body, 0, body.Length);
            if ((header[1] & EndOfMessage) != 0)
                return message.ToArray();
            read = ReadFully(header);
        }
        return null;
    }

    bool ReadFully(byte[] buffer)
    {
        for (int read = 0, count; read < buffer.Length; read += count)
        {
            count = stream.Read(buffer, read, buffer.Length - read);
            if (count <= 0)
                return false;
        }
        return true;
    }

    void Send()
    {
        byte[] data = response.ToArray();
        response.SetLength(0);
        lastDoneStatus = -1;
        for (int offset = 0, length; offset < data.Length; offset += length)
        {
            length = Math.Min(packetSize - 8, data.Length - offset);
            var packet = new byte[length + 8];
            packet[0] = ReplyPacket;
            packet[1] = offset + length == data.Length ? EndOfMessage : (byte)0;
            packet[2] = (byte)((length + 8) >> 8);
            packet[3] = (byte)(length + 8);
            // The session id is fixed at 51 for every connection, unlike SQL Server, where each
            // session has its own.
            packet[5] = 51; // the server process id
            packet[6] = ++packetId;
            Buffer.BlockCopy(data, offset, packet, 8, length);
            stream.Write(packet, 0, packet.Length);
        }
        stream.Flush();
    }

    // B_VARCHAR: a one-byte length, then UTF-16.
    void WriteShortText(string text)
    {
        writer.Write((byte)text.Length);
        writer.Write(Encoding.Unicode.GetBytes(text));
    }

    // The body's length (two bytes) comes first.
    void WriteToken(byte token, Action writeBody)
    {
        writer.Write(token);
        long lengthPosition = response.Position;
        writer.Write((ushort)0);
        writeBody();
        long end = response.Position;
        response.Position = lengthPosition;
        writer.Write((ushort)(end - lengthPosition - 2));
        response.Position = end;
    }

    void WriteEnvChange(byte type, string newValue, string oldValue)
    {
        WriteToken(EnvChangeToken, () =>
        {
            writer.Write(type);
            WriteShortText(newValue);
            WriteShortText(oldValue);
        });
    }

    void WriteError(int number, byte errorClass, string message, int line)
    {
        WriteToken(ErrorToken, () =>
        {
            writer.Write(number);
            writer.Write((byte)1); // state
            writer.Write(errorClass);
            writer.Write((ushort)message.Length);
            writer.Write(Encoding.Unicode.GetBytes(message));
            WriteShortText(Environment.MachineName);
            WriteShortText(""); // procedure
            writer.Write(line);
        });
    }

    void WriteDone(byte token, int status, long rowCount)
    {
        writer.Write(token);
        lastDoneStatus = (int)response.Position;
        writer.Write((ushort)status);
        // Only SELECTs (command 0xC1) count rows.
        writer.Write((ushort)((status & DoneCount) != 0 ? 0xC1 : 0));
        writer.Write(rowCount);
    }

    public void SendDone(long rowCount) => WriteDone(statementDoneToken, rowCount >= 0 ? DoneMore | DoneCount : DoneMore, Math.Max(rowCount, 0));

    /// <summary>
    /// Only the ENVCHANGE is sent, whereas SQL Server also sends informational message 5701 on a
    /// database change.
    /// </summary>
    public void SendDatabaseChange(string database, string oldDatabase) => WriteEnvChange(DatabaseChange, database, oldDatabase);

    public void SendRows(string[] names, ColumnType[] types, List<object[]> rows)
    {
        writer.Write(ColMetadataToken);
        writer.Write((ushort)names.Length);
        for (int k = 0; k < names.Length; k++)
        {
            writer.Write(0); // user type
            writer.Write((ushort)1); // flags: nullable
            switch (types[k])
            {
                case ColumnType.NVarChar:
                    writer.Write(NVarCharType);
                    // Every NVARCHAR and VARBINARY column is declared with a maximum of 8000
                    // bytes, whatever length SQL Server declares for that column.
                    writer.Write((ushort)8000);
                    writer.Write(Collation);
                    break;
                case ColumnType.VarBinary:
                    writer.Write(VarBinaryType);
                    writer.Write((ushort)8000);
                    break;
                case ColumnType.Bit:
                    writer.Write(new byte[] { BitNType, 1 });
                    break;
                default:
                    writer.Write(new byte[] { IntNType, (byte)(types[k] == ColumnType.Int ? 4 : 8) });
                    break;
            }
            WriteShortText(names[k]);
        }
        foreach (object[] row in rows)
        {
            writer.Write(RowToken);
            for (int k = 0; k < row.Length; k++)
                WriteValue(types[k], row[k]);
        }
    }

    // Cut to 8000 bytes; NULL has length 0xFFFF in NVARCHAR and VARBINARY columns, 0 in the others.
    void WriteValue(ColumnType type, object value)
    {
        byte[] bytes = value == null ? null : type switch
        {
            ColumnType.Int => BitConverter.GetBytes(Convert.ToInt32(value)),
            ColumnType.BigInt => BitConverter.GetBytes(Convert.ToInt64(value)),
            ColumnType.Bit => BitConverter.GetBytes(Convert.ToBoolean(value)),
            ColumnType.VarBinary => (byte[])value,
            _ => Encoding.Unicode.GetBytes(SqlValue.ToText(value))
        };
        if (type is ColumnType.NVarChar or ColumnType.VarBinary)
        {
            int length = bytes == null ? 0xFFFF : Math.Min(bytes.Length, 8000);
            writer.Write((ushort)length);
            if (bytes != null)
                writer.Write(bytes, 0, length);
        }
        else
        {
            writer.Write((byte)(bytes?.Length ?? 0));
            if (bytes != null)
                writer.Write(bytes);
        }
    }

    void WritePreLogin()
    {
        Version version = Version.Parse(catalog.Version);
        // The server answers that encryption is not supported and that MARS is off, unlike SQL
        // Server, which can encrypt and can offer MARS.
        writer.Write(new byte[]
        {
            // Each option: its number, then its data's offset and length.
            0, 0, 21, 0, 6, // VERSION
            1, 0, 27, 0, 1, // ENCRYPTION
            2, 0, 28, 0, 1, // INSTOPT
            4, 0, 29, 0, 1, // MARS
            0xFF,
            (byte)version.Major, (byte)version.Minor, (byte)(version.Build >> 8), (byte)version.Build, 0, 0,
            2, // encryption not supported
            0, // no instance name
            0 // no MARS
        });
    }

    // false when the login failed.
    bool Login(byte[] message)
    {
        string Field(int at) => Encoding.Unicode.GetString(message, BitConverter.ToUInt16(message, at), BitConverter.ToUInt16(message, at + 2) * 2);
        int requestedPacketSize = BitConverter.ToInt32(message, 8);
        SqlError error;
        string loginDatabase;
        lock (catalog)
        {
            error = catalog.Authenticate(Field(40), DecodePassword(message), Field(68), out loginDatabase);
        }
        if (error != null)
        {
            WriteError(error.Number, error.Class, error.Message, 1);
            WriteDone(DoneToken, DoneError, 0);
            Send();
            return false;
        }
        session.LoginDatabase = loginDatabase;
        session.Database = session.LoginDatabase;
        // No informational messages (5701, 5703) and no language change are sent at login, though
        // SQL Server sends them.
        WriteEnvChange(DatabaseChange, session.Database, "master");
        WriteToken(EnvChangeToken, () =>
        {
            writer.Write(CollationChange);
            writer.Write((byte)Collation.Length);
            writer.Write(Collation);
            writer.Write((byte)0); // no old value
        });
        Version version = Version.Parse(catalog.Version);
        WriteToken(LoginAckToken, () =>
        {
            writer.Write((byte)1); // the SQL interface
            // TDS 7.4 is acknowledged whatever version the client asks for, whereas SQL Server
            // answers with the version it will use with that client.
            writer.Write(new byte[] { 0x74, 0, 0, 4 }); // TDS 7.4
            WriteShortText("Microsoft SQL Server");
            writer.Write(new[] { (byte)version.Major, (byte)version.Minor, (byte)(version.Build >> 8), (byte)version.Build });
        });
        bool packetSizeAccepted = requestedPacketSize >= 512 && requestedPacketSize <= 32767;
        if (packetSizeAccepted)
            WriteEnvChange(PacketSizeChange, requestedPacketSize.ToString(), packetSize.ToString());
        WriteDone(DoneToken, 0, 0);
        Send();
        if (packetSizeAccepted)
            packetSize = requestedPacketSize;
        return true;
    }

    // Each byte has its halves swapped, then is XORed with 0xA5.
    static string DecodePassword(byte[] message)
    {
        int offset = BitConverter.ToUInt16(message, 44);
        var bytes = new byte[BitConverter.ToUInt16(message, 46) * 2];
        for (int k = 0; k < bytes.Length; k++)
        {
            int value = message[offset + k] ^ 0xA5;
            bytes[k] = (byte)(value << 4 | value >> 4);
        }
        return Encoding.Unicode.GetString(bytes);
    }

    // The ALL_HEADERS that may start a batch or RPC request.
    static int AllHeadersLength(byte[] message)
    {
        int length = message.Length >= 4 ? BitConverter.ToInt32(message, 0) : 0;
        return length <= message.Length ? length : 0;
    }

    /// <summary>
    /// Runs statements under the catalog's lock; an error becomes an ERROR token.
    /// </summary>
    void Execute(Action<QueryContext> run, bool rpc, Dictionary<string, object> parameters = null)
    {
        statementDoneToken = rpc ? DoneInProcToken : DoneToken;
        var context = new QueryContext { Catalog = catalog, Session = session, Output = this };
        if (parameters != null)
            context.Parameters = parameters;
        string database = session.Database;
        int status = 0;
        try
        {
            lock (catalog)
            {
                run(context);
            }
        }
        catch (Exception e)
        {
            var error = e as SqlError;
            WriteError(error?.Number ?? 50000, error?.Class ?? 16, e.Message, error?.Line ?? 1);
            status = DoneError;
        }
        if (rpc)
        {
            // USE inside sp_executesql does not outlive it.
            if (session.Database != database)
            {
                WriteEnvChange(DatabaseChange, database, session.Database);
                session.Database = database;
            }
            if (status == 0)
            {
                writer.Write(ReturnStatusToken);
                writer.Write(0);
            }
            WriteDone(DoneProcToken, status, 0);
        }
        else if (status != 0 || lastDoneStatus < 0)
        {
            WriteDone(DoneToken, status, 0);
        }
        else
        {
            // The batch's last DONE: no more results follow.
            response.GetBuffer()[lastDoneStatus] &= 0xFE;
        }
    }

    // sp_executesql gets the parameters after its first two by name, other procedures all by position.
    void ExecuteRpc(byte[] message)
    {
        int position = AllHeadersLength(message);
        int nameLength = BitConverter.ToUInt16(message, position);
        position += 2;
        string procedure;
        if (nameLength == 0xFFFF)
        {
            // A procedure by number; 10 is sp_executesql.
            int procedureId = BitConverter.ToUInt16(message, position);
            // Only procedure number 10 is given a name, whereas SQL Server also has numbered
            // procedures such as sp_prepare (11) and sp_prepexec (13), which become "#11" and
            // "#13" here.
            procedure = procedureId == 10 ? "sp_executesql" : "#" + procedureId;
            position += 2;
        }
        else
        {
            procedure = Encoding.Unicode.GetString(message, position, nameLength * 2);
            position += nameLength * 2;
        }
        position += 2; // option flags
        var names = new List<string>();
        var values = new List<object>();
        try
        {
            // Up to the end or a batch separator (0x80 and above).
            while (position < message.Length && message[position] < 0x80)
            {
                int length = message[position];
                names.Add(Encoding.Unicode.GetString(message, position + 1, length * 2));
                position += 1 + length * 2 + 1; // the name and the status flags
                values.Add(ReadParameter(message, ref position));
            }
        }
        catch (SqlError error)
        {
            Execute(context => throw error, true);
            return;
        }
        if (!procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            Execute(context => Sql.RunProcedure(context, procedure, values), true);
            return;
        }
        var parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        for (int k = 2; k < names.Count; k++)
            parameters[names[k]] = values[k];
        string batch = values.Count > 0 ? SqlValue.ToText(values[0]) ?? "" : "";
        Execute(context => Sql.Run(context, batch), true, parameters);
    }

    static object ReadParameter(byte[] message, ref int position)
    {
        byte type = message[position++];
        switch (type)
        {
            case IntNType:
            case BitNType:
                int length = message[position + 1]; // after the maximum length
                int start = position + 2;
                position = start + length;
                if (length == 0)
                    return null;
                if (type == BitNType)
                    return message[start] != 0;
                return length switch
                {
                    1 => message[start],
                    2 => BitConverter.ToInt16(message, start),
                    4 => BitConverter.ToInt32(message, start),
                    _ => (object)BitConverter.ToInt64(message, start)
                };
            case NVarCharType:
            case NCharType:
                return Decode(Encoding.Unicode, ReadVariableLength(message, ref position, true));
            case VarCharType:
            case CharType:
                return Decode(Latin1, ReadVariableLength(message, ref position, true));
            case VarBinaryType:
            case BinaryType:
                return ReadVariableLength(message, ref position, false);
            case NTextType:
            case TextType:
                position += 9; // the maximum length and the collation
                int textLength = BitConverter.ToInt32(message, position);
                position += 4;
                if (textLength < 0)
                    return null;
                position += textLength;
                return (type == NTextType ? Encoding.Unicode : Latin1).GetString(message, position - textLength, textLength);
        }
        // Only the types above are read, whereas SQL Server also accepts parameter types such as
        // DATETIME2, DECIMAL and UNIQUEIDENTIFIER, which raise this error here.
        throw new SqlError(8009, $"The incoming tabular data stream (TDS) remote procedure call (RPC) protocol stream is incorrect. Data type 0x{type:X2} is unknown.");
    }

    static string Decode(Encoding encoding, byte[] bytes) => bytes == null ? null : encoding.GetString(bytes);

    // A maximum length of 0xFFFF means (max): the value comes in chunks.
    static byte[] ReadVariableLength(byte[] message, ref int position, bool text)
    {
        int maximumLength = BitConverter.ToUInt16(message, position);
        position += text ? 7 : 2; // the maximum length, and the collation of text
        var data = new MemoryStream();
        if (maximumLength == 0xFFFF)
        {
            bool isNull = BitConverter.ToInt64(message, position) == -1;
            position += 8;
            if (isNull)
                return null;
            int chunk = BitConverter.ToInt32(message, position);
            while (chunk != 0)
            {
                data.Write(message, position + 4, chunk);
                position += 4 + chunk;
                chunk = BitConverter.ToInt32(message, position);
            }
            position += 4;
        }
        else
        {
            int length = BitConverter.ToUInt16(message, position);
            position += 2;
            if (length == 0xFFFF)
                return null;
            data.Write(message, position, length);
            position += length;
        }
        return data.ToArray();
    }
}
