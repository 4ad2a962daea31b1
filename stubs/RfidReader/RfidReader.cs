// Stand-in for the network RFID reader device (no device here): on 127.0.0.1 it answers the HTTP
// read "GET /rfid.api?id=1" with a JSON array of the tags in its field, and on the WebSocket
// "ws://<address>/rfid.api" it sends one {"id":..,"tag":[code]} message per tag after "start".
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace RfidReader
{
    public sealed class RfidReaderHost : IDisposable
    {
        private readonly HttpListener _http = new HttpListener();
        private readonly WebSocketServer _ws;
        private readonly List<string> _tags = new List<string>();

        /// <summary>Reader address for the HTTP read (the client's setting 6030): host:port.</summary>
        public readonly string Address;
        /// <summary>Reader address for the WebSocket read: host:port.</summary>
        public readonly string WsAddress;
        /// <summary>Number of HTTP reads answered.</summary>
        public int Reads;

        public RfidReaderHost(params string[] tags) : this(0, 0, tags) { }

        /// <summary>A reader on the given ports (0: a free one).</summary>
        public RfidReaderHost(int port, int wsPort, params string[] tags)
        {
            _tags.AddRange(tags);
            if (port == 0) port = FreePort();
            Address = "127.0.0.1:" + port;
            _http.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _http.Start();
            new Thread(Loop) { IsBackground = true }.Start();
            if (wsPort == 0) wsPort = FreePort();
            WsAddress = "127.0.0.1:" + wsPort;
            _ws = new WebSocketServer(IPAddress.Loopback, wsPort);
            _ws.AddWebSocketService<ReaderSession>("/rfid.api", s => s.Host = this);
            _ws.Start();
        }

        /// <summary>Tags now in the reader's field.</summary>
        public string[] Tags
        {
            get { lock (_tags) return _tags.ToArray(); }
        }

        public void Put(params string[] tags)
        {
            lock (_tags) _tags.AddRange(tags);
        }

        private static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        internal static string Json(IEnumerable<string> tags)
        {
            StringBuilder sb = new StringBuilder("[");
            foreach (string t in tags)
            {
                if (sb.Length > 1) sb.Append(',');
                sb.Append('"').Append(t.Replace("\\", "\\\\").Replace("\"", "\\\"")).Append('"');
            }
            return sb.Append(']').ToString();
        }

        private void Loop()
        {
            while (_http.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _http.GetContext(); }
                catch { return; }
                byte[] body;
                if (ctx.Request.Url.AbsolutePath == "/rfid.api")
                {
                    Interlocked.Increment(ref Reads);
                    body = Encoding.UTF8.GetBytes(Json(Tags));
                    ctx.Response.ContentType = "application/json";
                }
                else
                {
                    ctx.Response.StatusCode = 404;
                    body = new byte[0];
                }
                ctx.Response.ContentLength64 = body.Length;
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
        }

        public void Dispose()
        {
            _http.Close();
            _ws.Stop();
        }
    }

    /// <summary>One WebSocket client: openDevice / start / stop / closeDevice commands.</summary>
    public sealed class ReaderSession : WebSocketBehavior
    {
        internal RfidReaderHost Host;

        protected override void OnMessage(MessageEventArgs e)
        {
            string m = e.Data ?? "";
            if (m.Contains("\"m\":\"start\""))
                foreach (string t in Host.Tags)
                    Send("{\"id\":\"xxx\",\"tag\":" + RfidReaderHost.Json(new[] { t }) + "}");
        }
    }
}
