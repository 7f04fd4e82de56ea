// Stands in for the Cloud Proxy agent, the outside program on an on-premise machine that connects
// to the relay port (018 GladCloudNodeTCP, setting RelayServer) and serves a local folder to the
// cloud. It speaks 018's protocol: packets of a 16-byte header of four little-endian UInt32
// (ContentSize, PacketId, Cmd, RetCode) and a body. It handshakes with CMD_NODE_CONNECT
// ("NodeId\nToken\nNodeName\nUserId\nSynced\nSupportADS"), answers the server's idle ping with its own
// ping whose RetCode is its synced flag (1 synced, 0 not), and answers requests (any other Cmd) whose
// body is "GET /path" (CMD_RESPONSE with the file, or RESULT_BAD_PARA "404 Not Found") or "PUT /path"
// (the CMD_CONTINUE bodies that follow are the file, an empty one ends it: CMD_RESPONSE "201 Created";
// a file that cannot be made answers CMD_ABORT).
// Usage: mono CloudAgent.exe HOST:PORT ROOT NodeId Token NodeName [UserId [Synced [SupportADS]]]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CloudProxy
{
    public class CloudAgent : IDisposable
    {
        // Cmd and RetCode values as 018's CloudCommand and CloudRetCode
        const uint CMD_NODE_CONNECT = 1, CMD_NODE_CONNECT_RESPONSE = 2, CMD_RESPONSE = 3, CMD_ABORT = 4, CMD_PING = 5, CMD_CONTINUE = 6;
        const uint RESULT_SUCCESS = 0, RESULT_BAD_PARA = 3;

        readonly TcpClient client;
        readonly NetworkStream stream;
        readonly string root;
        readonly object sendLock = new object();
        readonly Dictionary<uint, FileStream> uploads = new Dictionary<uint, FileStream>();
        readonly AutoResetEvent connected = new AutoResetEvent(false), pinged = new AutoResetEvent(false);
        string connectAnswer;
        bool pingPending;

        /// <summary>The synced flag this agent reports in its pings.</summary>
        public bool Synced { get; set; }

        public CloudAgent(string host, int port, string root)
        {
            this.root = root;
            client = new TcpClient(host, port);
            stream = client.GetStream();
            new Thread(Receive) { IsBackground = true }.Start();
        }

        /// <summary>Sends CMD_NODE_CONNECT with these fields, one a line; returns the server's answer text.</summary>
        public string Connect(params string[] fields)
        {
            if (fields.Length > 4) Synced = fields[4] != "0";
            Send(CMD_NODE_CONNECT, 0, RESULT_SUCCESS, Encoding.UTF8.GetBytes(string.Join("\n", fields) + "\0"));
            return connected.WaitOne(10000) ? connectAnswer : null;
        }

        /// <summary>Pings with this synced flag and waits for the server's reply.</summary>
        public bool Ping(bool synced)
        {
            Synced = synced;
            lock (sendLock) pingPending = true;
            Send(CMD_PING, 0, synced ? 1u : 0u, new byte[] { 0 });
            return pinged.WaitOne(10000);
        }

        void Send(uint cmd, uint packetId, uint retCode, byte[] body)
        {
            var packet = new MemoryStream();
            var w = new BinaryWriter(packet);
            w.Write((uint)body.Length); w.Write(packetId); w.Write(cmd); w.Write(retCode); w.Write(body);
            lock (sendLock) stream.Write(packet.ToArray(), 0, (int)packet.Length);
        }

        void Answer(uint packetId, uint retCode, string text) => Send(CMD_RESPONSE, packetId, retCode, Encoding.UTF8.GetBytes(text));

        bool ReadFully(byte[] buf)
        {
            for (int n = 0, r; n < buf.Length; n += r)
                if ((r = stream.Read(buf, n, buf.Length - n)) <= 0) return false;
            return true;
        }

        void Receive()
        {
            try
            {
                var hdr = new byte[16];
                while (ReadFully(hdr))
                {
                    uint size = BitConverter.ToUInt32(hdr, 0), id = BitConverter.ToUInt32(hdr, 4), cmd = BitConverter.ToUInt32(hdr, 8);
                    var body = new byte[size];
                    if (!ReadFully(body)) break;
                    Handle(cmd, id, body);
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
        }

        void Handle(uint cmd, uint id, byte[] body)
        {
            switch (cmd)
            {
                case CMD_NODE_CONNECT_RESPONSE:
                    connectAnswer = Encoding.UTF8.GetString(body).TrimEnd('\0');
                    connected.Set();
                    break;
                case CMD_PING:
                    bool reply;
                    lock (sendLock) { reply = pingPending; pingPending = !reply; }
                    if (reply) pinged.Set();
                    else Send(CMD_PING, 0, Synced ? 1u : 0u, new byte[] { 0 });   // the server's idle ping
                    break;
                case CMD_ABORT:
                    if (uploads.TryGetValue(id, out FileStream dropped)) { dropped.Dispose(); uploads.Remove(id); }
                    break;
                case CMD_CONTINUE:
                    if (!uploads.TryGetValue(id, out FileStream file)) { Send(CMD_ABORT, id, RESULT_BAD_PARA, new byte[0]); break; }
                    if (body.Length > 0) { file.Write(body, 0, body.Length); break; }
                    file.Dispose();
                    uploads.Remove(id);
                    Answer(id, RESULT_SUCCESS, "201 Created");
                    break;
                default:
                    Request(id, Encoding.UTF8.GetString(body).TrimEnd('\0'));
                    break;
            }
        }

        void Request(uint id, string line)
        {
            string[] parts = line.Split(new[] { ' ' }, 2);
            string path = parts.Length == 2 ? Path.Combine(root, parts[1].TrimStart('/')) : null;
            if (path == null || (parts[0] != "GET" && parts[0] != "PUT"))
                Answer(id, RESULT_BAD_PARA, "400 Bad Parameter");
            else if (parts[0] == "GET" && !File.Exists(path))
                Answer(id, RESULT_BAD_PARA, "404 Not Found");
            else if (parts[0] == "GET")
                Send(CMD_RESPONSE, id, RESULT_SUCCESS, File.ReadAllBytes(path));
            else
            {
                try { uploads[id] = File.Create(path); }
                catch (IOException) { Send(CMD_ABORT, id, RESULT_BAD_PARA, new byte[0]); }
                catch (UnauthorizedAccessException) { Send(CMD_ABORT, id, RESULT_BAD_PARA, new byte[0]); }
            }
        }

        public void Dispose()
        {
            client.Close();
        }

        static int Main(string[] args)
        {
            if (args.Length < 5)
            {
                Console.Error.WriteLine("usage: CloudAgent.exe HOST:PORT ROOT NodeId Token NodeName [UserId [Synced [SupportADS]]]");
                return 2;
            }
            int colon = args[0].LastIndexOf(':');
            var agent = new CloudAgent(args[0].Substring(0, colon), int.Parse(args[0].Substring(colon + 1)), args[1]);
            string[] fields = new string[args.Length - 2];
            Array.Copy(args, 2, fields, 0, fields.Length);
            string answer = agent.Connect(fields);
            Console.WriteLine(answer);
            if (answer != "200 Ok") return 1;
            Console.In.ReadToEnd();   // serves until stdin closes
            agent.Dispose();
            return 0;
        }
    }
}
