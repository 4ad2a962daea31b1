// Stand-in base for the outside web services the client calls (no access to the real ones): an HttpListener
// on 127.0.0.1:<port> that hands each request to Answer and records it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace OutsideApis
{
    public class Request
    {
        public string Method, Path, Query, Body;
        public WebHeaderCollection Headers;
        public string Arg(string name) { return System.Web.HttpUtility.ParseQueryString(Query ?? "")[name]; }
    }

    public abstract class StandIn : IDisposable
    {
        private readonly HttpListener _http = new HttpListener();
        public readonly List<Request> Requests = new List<Request>();
        public readonly int Port;

        protected StandIn(int port)
        {
            Port = port;
            _http.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _http.Start();
            new Thread(Loop) { IsBackground = true }.Start();
        }

        /// <summary>Base address, e.g. http://127.0.0.1:18210/</summary>
        public string Url { get { return "http://127.0.0.1:" + Port + "/"; } }

        protected abstract string Answer(Request req);
        protected virtual string ContentType { get { return "application/json; charset=utf-8"; } }

        private void Loop()
        {
            while (_http.IsListening)
            {
                HttpListenerContext ctx;
                // Dispose closes the listener, which makes GetContext throw and ends this
                // background loop.
                try { ctx = _http.GetContext(); }
                catch { return; }
                Request req = new Request
                {
                    Method = ctx.Request.HttpMethod,
                    Path = ctx.Request.Url.AbsolutePath,
                    Query = ctx.Request.Url.Query,
                    Headers = new WebHeaderCollection()
                };
                req.Headers.Add(ctx.Request.Headers);
                using (StreamReader r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) req.Body = r.ReadToEnd();
                lock (Requests) Requests.Add(req);
                string text;
                int status = 200;
                try { text = Answer(req); }
                catch (Exception ex) { status = 500; text = ex.Message; }
                byte[] data = Encoding.UTF8.GetBytes(text ?? "");
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = ContentType;
                ctx.Response.ContentLength64 = data.Length;
                ctx.Response.OutputStream.Write(data, 0, data.Length);
                ctx.Response.Close();
            }
        }

        public void Dispose() { _http.Close(); }
    }
}
