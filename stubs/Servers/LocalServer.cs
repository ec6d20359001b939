// Stand-in for the servers the game names (report server, game server): one tiny HTTP/1.1 listener on 127.0.0.1 that
// hands Hawkeye's paths to ReportServer and every other path to GameServer. UnityWebRequest's stand-in sends every
// non-local host to StandIn.Settings.ServerHost, which Start points at this listener. No outside host is contacted.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace StandIn.Servers
{
    /// <summary>One request as the server got it.</summary>
    public sealed class HttpExchange
    {
        public string Method;
        public string Path;
        public readonly Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public byte[] Body = new byte[0];
        public string ContentType { get { return Headers.TryGetValue("Content-Type", out var v) ? v : null; } }
        public string Text { get { return Encoding.UTF8.GetString(Body); } }
    }

    public sealed class HttpReply
    {
        public int Status = 200;
        public string ContentType = "application/json";
        public byte[] Body = new byte[0];

        public static HttpReply Json(JToken json) { return new HttpReply { Body = Encoding.UTF8.GetBytes(json.ToString(Newtonsoft.Json.Formatting.None)) }; }
        public static HttpReply Error(int status, string message) { return new HttpReply { Status = status, ContentType = "text/plain", Body = Encoding.UTF8.GetBytes(message) }; }
    }

    public sealed class LocalServer : IDisposable
    {
        readonly TcpListener m_Listener;
        readonly string m_PreviousServerHost;
        readonly CancellationTokenSource m_Stop = new CancellationTokenSource();

        public ReportServer Report { get; } = new ReportServer();
        public GameServer Game { get; } = new GameServer();
        public int Port { get; }
        public string Host { get { return "127.0.0.1:" + Port; } }

        LocalServer()
        {
            m_Listener = new TcpListener(IPAddress.Loopback, 0);
            m_Listener.Start();
            Port = ((IPEndPoint)m_Listener.LocalEndpoint).Port;
            m_PreviousServerHost = Settings.ServerHost;
            Settings.ServerHost = Host;
            Task.Run(AcceptLoop);
        }

        /// <summary>Starts the listener on a free port of 127.0.0.1 and points Settings.ServerHost at it (Dispose restores it).</summary>
        public static LocalServer Start() { return new LocalServer(); }

        /// <summary>For the host: starts the servers when TORREVAN_LOCAL_SERVERS is 1/true/on, else returns null.</summary>
        public static LocalServer StartIfAsked()
        {
            var v = Environment.GetEnvironmentVariable("TORREVAN_LOCAL_SERVERS");
            if (v != "1" && !string.Equals(v, "true", StringComparison.OrdinalIgnoreCase) && !string.Equals(v, "on", StringComparison.OrdinalIgnoreCase)) return null;
            var s = Start();
            UnityEngine.Debug.Log("[LocalServer] report and game server stand-ins at http://" + s.Host + "/");
            return s;
        }

        HttpReply Dispatch(HttpExchange x)
        {
            return Report.Handles(x.Path) ? Report.Handle(x) : Game.Handle(x);
        }

        async Task AcceptLoop()
        {
            while (!m_Stop.IsCancellationRequested)
            {
                TcpClient c;
                try { c = await m_Listener.AcceptTcpClientAsync(m_Stop.Token); }
                catch { return; }
                _ = Task.Run(() => Serve(c));
            }
        }

        void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                HttpReply reply;
                try
                {
                    var x = ReadRequest(stream);
                    if (x == null) return;
                    reply = Dispatch(x);
                }
                catch (Exception e) { reply = HttpReply.Error(500, e.Message); }
                var head = Encoding.ASCII.GetBytes("HTTP/1.1 " + reply.Status + " " + Reason(reply.Status) + "\r\nContent-Type: " + reply.ContentType +
                    "\r\nContent-Length: " + reply.Body.Length + "\r\nConnection: close\r\n\r\n");
                try { stream.Write(head, 0, head.Length); stream.Write(reply.Body, 0, reply.Body.Length); }
                catch (IOException) { }
            }
        }

        static string Reason(int status) { return status == 200 ? "OK" : status == 400 ? "Bad Request" : status == 404 ? "Not Found" : "Error"; }

        static HttpExchange ReadRequest(Stream s)
        {
            // Header lines up to the blank line, then Content-Length bytes of body.
            var head = new MemoryStream();
            int b, matched = 0;
            while (matched < 4 && (b = s.ReadByte()) >= 0)
            {
                head.WriteByte((byte)b);
                matched = "\r\n\r\n"[matched] == b ? matched + 1 : b == '\r' ? 1 : 0;
            }
            if (matched < 4) return null;
            var lines = Encoding.ASCII.GetString(head.ToArray()).Split("\r\n");
            var first = lines[0].Split(' ');
            var x = new HttpExchange { Method = first[0], Path = first.Length > 1 ? first[1].Split('?')[0] : "/" };
            for (int i = 1; i < lines.Length; i++)
            {
                int c = lines[i].IndexOf(':');
                if (c > 0) x.Headers[lines[i].Substring(0, c).Trim()] = lines[i].Substring(c + 1).Trim();
            }
            if (x.Headers.TryGetValue("Content-Length", out var len) && int.TryParse(len, out int n) && n > 0)
            {
                x.Body = new byte[n];
                for (int got = 0, r; got < n; got += r)
                    if ((r = s.Read(x.Body, got, n - got)) <= 0) throw new IOException("body cut short");
            }
            return x;
        }

        public void Dispose()
        {
            m_Stop.Cancel();
            m_Listener.Stop();
            if (Settings.ServerHost == Host) Settings.ServerHost = m_PreviousServerHost;
        }
    }
}
