// Stand-in for the online shop (微商城) side of the vendor's application server (wscapi.ashx and the mobile
// pages under WebMobile; not available). wscapi's wsc_getToken fetches the mini-program's access token from the
// WeChat API for its appid (parameter 4800) and secret (4801), keeps it (4802/4803) until it expires, and answers
// it; the WeChat address is parameter 4804 (empty: api.weixin.qq.com). Every other wscapi call is answered by the
// SQL function ashx_wscapi (sql/A4_wsc.sql). GET <app>/.../<name>.aspx?... is answered by the SQL function
// aspx_<name>(query as a JSON object) as an HTML page (WebMobile/Vip/GetTraffic.aspx).
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oracle.DataAccess.Client;

namespace AppServer
{
    public static class Wsc
    {
        /// <summary>The answer of wscapi.ashx to body.</summary>
        public static string Run(Api api, string conn, string body)
        {
            JObject req;
            try { req = JObject.Parse(body); }
            catch (JsonException) { return Answer("400", "请求不是JSON"); }
            if ((string)req["api"] != "wsc_getToken") return api.Ashx("wscapi", body);
            string cid, appid, secret, token, url;
            using (OracleConnection c = new OracleConnection(conn))
            {
                c.Open();
                using (OracleCommand cmd = new OracleCommand("select cid, appid, secret, token, url from wsc_app(:1)", c))
                {
                    cmd.Parameters.Add(new OracleParameter("p1", body));
                    using (IDataReader rd = cmd.ExecuteReader())
                    {
                        if (!rd.Read()) return Answer("401", "appid不存在");
                        cid = Convert.ToString(rd[0], CultureInfo.InvariantCulture);
                        appid = Convert.ToString(rd[1]);
                        secret = Convert.ToString(rd[2]);
                        token = Convert.ToString(rd[3]);
                        url = Convert.ToString(rd[4]);
                    }
                }
                if (token != "") return Token(token);
                if (secret == "") return Answer("402", "未设置小程序AppSecret（参数4801）");
                JObject wx;
                try
                {
                    using (WebClient wc = new WebClient { Encoding = Encoding.UTF8 })
                        wx = JObject.Parse(wc.DownloadString((url == "" ? "https://api.weixin.qq.com/" : url.TrimEnd('/') + "/")
                            + "cgi-bin/token?grant_type=client_credential&appid=" + Uri.EscapeDataString(appid) + "&secret=" + Uri.EscapeDataString(secret)));
                }
                catch (WebException ex) { return Answer("500", "微信接口：" + ex.Message); }
                if (wx["access_token"] == null) return Answer("500", "微信接口：" + (string)wx["errmsg"]);
                using (OracleCommand cmd = new OracleCommand("select wsc_token_set(:1, :2, :3)", c))
                {
                    cmd.Parameters.Add(new OracleParameter("p1", cid));
                    cmd.Parameters.Add(new OracleParameter("p2", (string)wx["access_token"]));
                    cmd.Parameters.Add(new OracleParameter("p3", Convert.ToString((int?)wx["expires_in"] ?? 7200, CultureInfo.InvariantCulture)));
                    cmd.ExecuteScalar();
                }
                return Token((string)wx["access_token"]);
            }
        }

        static string Token(string token) { return new JObject { ["code"] = "200", ["msg"] = "", ["access_token"] = token }.ToString(Formatting.None); }

        static string Answer(string code, string msg) { return new JObject { ["code"] = code, ["msg"] = msg }.ToString(Formatting.None); }

        /// <summary>GET of a page whose aspx_name function exists: its HTML; otherwise false.</summary>
        public static bool TryPage(Api api, string conn, HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath;
            if (ctx.Request.HttpMethod != "GET" || !path.EndsWith(".aspx", StringComparison.OrdinalIgnoreCase)) return false;
            string name = Path.GetFileNameWithoutExtension(path);
            if (!api.HasFunction("aspx_" + name)) return false;
            JObject q = new JObject();
            var fields = System.Web.HttpUtility.ParseQueryString(ctx.Request.Url.Query);
            foreach (string k in fields.AllKeys) if (k != null) q[k.ToLowerInvariant()] = fields[k];
            string html;
            using (OracleConnection c = new OracleConnection(conn))
            {
                c.Open();
                using (OracleCommand cmd = new OracleCommand("select aspx_" + name + "(:1)", c))
                {
                    cmd.Parameters.Add(new OracleParameter("p1", q.ToString(Formatting.None)));
                    try { html = Convert.ToString(cmd.ExecuteScalar()); }
                    catch (Exception ex) { html = "<html><body>" + WebUtility.HtmlEncode(Api.Message(ex)) + "</body></html>"; }
                }
            }
            byte[] b = Encoding.UTF8.GetBytes(html);
            ctx.Response.ContentType = "text/html; charset=utf-8";
            ctx.Response.ContentLength64 = b.Length;
            ctx.Response.OutputStream.Write(b, 0, b.Length);
            ctx.Response.Close();
            return true;
        }
    }
}
