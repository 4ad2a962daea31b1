// Stand-in for the vendor's application server (API.ashx over Oracle stored procedures; not available):
// a small HTTP server on 127.0.0.1 that answers the client's HttpProvider. Each request is
// POST <any path>/API.ashx with a gzip UTF-8 JSON body {token,type,query,rsts,args[]}; the reply is
// gzip JSON {success,error,scale,data}. The query runs on PostgreSQL through the Oracle.DataAccess
// stand-in (which translates the Oracle dialect), as the real server runs it on Oracle.
using System;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace AppServer
{
    /// <summary>The request body, as src/Common/JsonIn.cs sends it.</summary>
    public class JsonIn
    {
        public string token;
        public string type;
        public string query;
        public int rsts;
        public object[] args;
    }

    /// <summary>The reply body, as src/Common/JsonOut.cs reads it; data is never null.</summary>
    public class JsonOut
    {
        public bool success;
        public string error;
        public string scale;
        public System.Data.DataSet data = new System.Data.DataSet();
    }

    public static class Program
    {
        static bool _log;
        static string _conn;

        public static int Main(string[] args)
        {
            int port;
            if (!int.TryParse(ConfigurationManager.AppSettings["Port"], out port)) port = 18080;
            _log = ConfigurationManager.AppSettings["Log"] == "1";
            // Conn as the program's own server-side code reads it (OracleProvider), which Builder.DOPOSZIP uses too.
            string conn = new Normetro.Frame.Common.OracleProvider().ConnectionString;
            Api api = new Api(conn);
            _conn = conn;

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("AppServer 监听 http://127.0.0.1:" + port + "/");
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (HttpListenerException) { break; }
                ThreadPool.QueueUserWorkItem(_ => Handle(api, ctx));
            }
            return 0;
        }

        static void Handle(Api api, HttpListenerContext ctx)
        {
            try
            {
                // The file services: MTOM.asmx (SOAP) and GET of stored files (Files.cs).
                if (Files.IsMtom(ctx.Request))
                {
                    Files.Mtom(ctx);
                    return;
                }
                if (Files.TryGet(ctx)) return;
                // The open API (APITest): <name>.ashx with a JSON body, answered by ashx_<name>(body) (sql/99_openapi.sql).
                // A form body (ytzapi.ashx, GBK as the logistics callers send it) goes on as a JSON object of its
                // fields, and the answer is sent back in GBK.
                string ashx = Path.GetFileNameWithoutExtension(ctx.Request.Url.AbsolutePath);
                if (ctx.Request.HttpMethod == "POST" && ctx.Request.Url.AbsolutePath.EndsWith(".ashx", StringComparison.OrdinalIgnoreCase)
                    && !ashx.Equals("API", StringComparison.OrdinalIgnoreCase) && api.HasFunction("ashx_" + ashx))
                {
                    bool form = (ctx.Request.ContentType ?? "").StartsWith("application/x-www-form-urlencoded");
                    Encoding enc = form ? Encoding.GetEncoding("GBK") : Encoding.UTF8;
                    string answer, input;
                    using (StreamReader rd = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) input = rd.ReadToEnd();
                    if (form)
                    {
                        var fields = System.Web.HttpUtility.ParseQueryString(input, enc);
                        var values = new System.Collections.Generic.Dictionary<string, string>();
                        foreach (string k in fields.AllKeys) if (k != null) values[k] = fields[k];
                        input = JsonConvert.SerializeObject(values);
                    }
                    try { answer = api.Ashx(ashx, input); }
                    catch (Exception ex) { answer = JsonConvert.SerializeObject(new { success = false, error = Api.Message(ex) }); }
                    byte[] b = enc.GetBytes(answer);
                    ctx.Response.ContentType = (form ? "text/xml; charset=gbk" : "application/json; charset=utf-8");
                    ctx.Response.ContentLength64 = b.Length;
                    ctx.Response.OutputStream.Write(b, 0, b.Length);
                    ctx.Response.Close();
                    return;
                }
                if (ctx.Request.HttpMethod != "POST" || !ctx.Request.Url.AbsolutePath.EndsWith("/API.ashx", StringComparison.OrdinalIgnoreCase))
                {
                    ctx.Response.StatusCode = 404;
                    ctx.Response.Close();
                    return;
                }
                JsonOut reply;
                string text = null;
                try
                {
                    using (GZipStream gz = new GZipStream(ctx.Request.InputStream, CompressionMode.Decompress))
                    using (StreamReader rd = new StreamReader(gz, Encoding.UTF8))
                        text = rd.ReadToEnd();
                    JsonIn req = JsonConvert.DeserializeObject<JsonIn>(text,
                        new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
                    if (req == null || string.IsNullOrEmpty(req.type)) throw new ApiException("请求无效");
                    // SysExport: the export service writes the file (Files.cs).
                    reply = req.type == "SysExport" ? Files.Export(_conn, req) : api.Call(req);
                }
                catch (Exception ex)
                {
                    reply = new JsonOut { success = false, error = Api.Message(ex) };
                }
                string json = JsonConvert.SerializeObject(reply);
                if (_log) Console.WriteLine("--请求 " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\n" + text + "\n--返回\n" + json);
                byte[] body;
                using (MemoryStream ms = new MemoryStream())
                {
                    using (GZipStream gz = new GZipStream(ms, CompressionMode.Compress, true))
                    {
                        byte[] b = Encoding.UTF8.GetBytes(json);
                        gz.Write(b, 0, b.Length);
                    }
                    body = ms.ToArray();
                }
                ctx.Response.ContentType = "application/octet-stream";
                ctx.Response.ContentLength64 = body.Length;
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                try { ctx.Response.Abort(); } catch { }
            }
        }
    }
}
