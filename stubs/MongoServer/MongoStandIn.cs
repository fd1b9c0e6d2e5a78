// Stand-in of the MongoDB server for the project's tests and runs (MongoDB can't be installed
// here). This file holds the loopback listener and the wire protocol: the OP_QUERY handshake
// answered with OP_REPLY, then OP_MSG with a kind-0 body and kind-1 document sequences.
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;

namespace MongoServer
{
    /// <summary>
    /// An in-memory server that the MongoDB driver can connect to on 127.0.0.1. Start it, point
    /// the connection string at <c>mongodb://127.0.0.1:{Port}</c>, and stop it when done.
    /// </summary>
    public sealed class MongoStandIn : IDisposable
    {
        private const int OpReply = 1, OpQuery = 2004, OpMsg = 2013;

        private readonly CommandProcessor _processor = new();
        private readonly List<TcpClient> _clients = new();
        private TcpListener? _listener;
        private int _nextRequestId;

        /// <summary>The port the server listens on, known once started.</summary>
        public int Port { get; private set; }

        /// <summary>The connection string of the running server.</summary>
        public string ConnectionString => $"mongodb://127.0.0.1:{Port}";

        /// <summary>
        /// Starts listening on 127.0.0.1. Port 0 picks a free port, then read <see cref="Port"/>.
        /// </summary>
        public static MongoStandIn Start(int port)
        {
            var server = new MongoStandIn();
            server._listener = new TcpListener(IPAddress.Loopback, port);
            server._listener.Start();
            server.Port = ((IPEndPoint)server._listener.LocalEndpoint).Port;
            _ = server.AcceptLoop(server._listener);
            return server;
        }

        /// <summary>Stops listening and closes every open connection.</summary>
        public void Stop()
        {
            _listener?.Stop();
            _listener = null;
            lock (_clients) {
                foreach (var client in _clients)
                    client.Close();
                _clients.Clear();
            }
        }

        public void Dispose() => Stop();

        private async Task AcceptLoop(TcpListener listener)
        {
            while (true) {
                TcpClient client;
                try {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception) {
                    return; // the listener was stopped
                }
                client.NoDelay = true;
                lock (_clients)
                    _clients.Add(client);
                _ = Task.Run(() => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            var connectionId = _processor.NewConnectionId();
            try {
                using var stream = client.GetStream();
                var header = new byte[16];
                while (true) {
                    if (!ReadExactly(stream, header))
                        return;
                    var length = BinaryPrimitives.ReadInt32LittleEndian(header);
                    var requestId = BinaryPrimitives.ReadInt32LittleEndian(header.AsSpan(4));
                    var opCode = BinaryPrimitives.ReadInt32LittleEndian(header.AsSpan(12));
                    var body = new byte[length - 16];
                    if (!ReadExactly(stream, body))
                        return;

                    byte[] reply = opCode switch {
                        OpQuery => HandleQuery(body, requestId, connectionId),
                        OpMsg => HandleMsg(body, requestId, connectionId),
                        _ => throw new InvalidDataException($"the stand-in does not speak opcode {opCode}"),
                    };
                    stream.Write(reply);
                }
            }
            catch (Exception) {
                // The connection was closed by either side, or sent what this server does not speak.
            }
            finally {
                lock (_clients)
                    _clients.Remove(client);
                client.Close();
            }
        }

        /// <summary>OP_QUERY: only commands on "db.$cmd" (the driver's handshake); answered with OP_REPLY.</summary>
        private byte[] HandleQuery(byte[] body, int requestId, int connectionId)
        {
            var pos = 4; // flags
            var end = Array.IndexOf(body, (byte)0, pos);
            var fullName = System.Text.Encoding.UTF8.GetString(body, pos, end - pos);
            pos = end + 1 + 8; // numberToSkip, numberToReturn
            var query = ReadDocument(body, ref pos);
            if (query.TryGetValue("$query", out var wrapped))
                query = wrapped.AsBsonDocument;

            var database = fullName.EndsWith(".$cmd") ? fullName[..^5] : fullName;
            var answer = _processor.Run(database, query, connectionId);

            var reply = new byte[16 + 20 + answer.Length];
            WriteHeader(reply, requestId, OpReply);
            // responseFlags 0, cursorID 0, startingFrom 0, numberReturned 1
            BinaryPrimitives.WriteInt32LittleEndian(reply.AsSpan(32), 1);
            answer.CopyTo(reply, 36);
            return reply;
        }

        /// <summary>
        /// OP_MSG: the kind-0 body is the command; kind-1 sequences become its array fields. The
        /// driver sets no flag here (no checksum, every write acknowledged).
        /// </summary>
        private byte[] HandleMsg(byte[] body, int requestId, int connectionId)
        {
            var end = body.Length;
            var pos = 4; // flags
            BsonDocument? command = null;
            var sequences = new List<(string, BsonArray)>();
            while (pos < end) {
                var kind = body[pos++];
                if (kind == 0) {
                    command = ReadDocument(body, ref pos);
                    continue;
                }
                var sectionEnd = pos + BinaryPrimitives.ReadInt32LittleEndian(body.AsSpan(pos));
                var nameEnd = Array.IndexOf(body, (byte)0, pos + 4);
                var name = System.Text.Encoding.UTF8.GetString(body, pos + 4, nameEnd - pos - 4);
                pos = nameEnd + 1;
                var documents = new BsonArray();
                while (pos < sectionEnd)
                    documents.Add(ReadDocument(body, ref pos));
                sequences.Add((name, documents));
            }
            if (command == null)
                throw new InvalidDataException("an OP_MSG with no command");
            foreach (var (name, documents) in sequences)
                command[name] = documents;

            var database = command.GetValue("$db", "admin").AsString;
            var answer = _processor.Run(database, command, connectionId);

            var reply = new byte[16 + 5 + answer.Length];
            WriteHeader(reply, requestId, OpMsg);
            reply[20] = 0; // section kind 0
            answer.CopyTo(reply, 21);
            return reply;
        }

        private void WriteHeader(byte[] message, int responseTo, int opCode)
        {
            BinaryPrimitives.WriteInt32LittleEndian(message, message.Length);
            BinaryPrimitives.WriteInt32LittleEndian(message.AsSpan(4), Interlocked.Increment(ref _nextRequestId));
            BinaryPrimitives.WriteInt32LittleEndian(message.AsSpan(8), responseTo);
            BinaryPrimitives.WriteInt32LittleEndian(message.AsSpan(12), opCode);
        }

        private static BsonDocument ReadDocument(byte[] buffer, ref int pos)
        {
            var length = BinaryPrimitives.ReadInt32LittleEndian(buffer.AsSpan(pos));
            var document = BsonSerializer.Deserialize<BsonDocument>(buffer.AsSpan(pos, length).ToArray());
            pos += length;
            return document;
        }

        private static bool ReadExactly(Stream stream, byte[] buffer)
        {
            try {
                stream.ReadExactly(buffer);
                return true;
            }
            catch (EndOfStreamException) {
                return false;
            }
        }
    }
}
