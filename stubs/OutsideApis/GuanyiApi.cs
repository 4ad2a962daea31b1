// Stand-in for the Guanyi e-commerce ERP open API (gy.erp.*, JSON POST signed with MD5(secret+body+secret)):
// checks the appkey/sessionkey and the signature, and answers gy.erp.trade.get from the orders added to it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace OutsideApis
{
    /// <summary>
    /// Each request must end in a sign member equal to the upper-case hex MD5 of Secret, the body
    /// before that member closed with }, and Secret again. Appkey and sessionkey must then match.
    /// Orders are filtered by warehouse, then by code or by a createtime window inclusive at both
    /// ends, and paged from page_no 1.
    /// </summary>
    public class GuanyiApi : StandIn
    {
        public readonly string AppKey, SessionKey, Secret;
        /// <summary>The shop's orders; each has at least code, warehouse_code and createtime (yyyy-MM-dd HH:mm:ss).</summary>
        public readonly List<JObject> Orders = new List<JObject>();

        public GuanyiApi(int port, string appKey, string sessionKey, string secret) : base(port)
        {
            AppKey = appKey; SessionKey = sessionKey; Secret = secret;
        }

        protected override string Answer(Request req)
        {
            // The signature covers the body without its trailing ,"sign":"..." member.
            int at = req.Body.LastIndexOf(",\"sign\":\"", StringComparison.Ordinal);
            if (at < 0) return Fail("缺少签名");
            string unsigned = req.Body.Substring(0, at) + "}";
            JObject q = JObject.Parse(req.Body);
            if ((string)q["sign"] != Md5(Secret + unsigned + Secret)) return Fail("签名错误");
            if ((string)q["appkey"] != AppKey || (string)q["sessionkey"] != SessionKey) return Fail("appkey 或 sessionkey 无效");
            switch ((string)q["method"])
            {
                case "gy.erp.trade.get": return Trades(q);
                default: return Fail("不支持的接口 " + q["method"]);
            }
        }

        private string Trades(JObject q)
        {
            IEnumerable<JObject> hit;
            lock (Orders) hit = Orders.ToList();
            if (q["warehouse_code"] != null) hit = hit.Where(o => (string)o["warehouse_code"] == (string)q["warehouse_code"]);
            if (q["code"] != null) hit = hit.Where(o => (string)o["code"] == (string)q["code"]);
            else
            {
                DateTime beg = DateTime.Parse((string)q["start_date"]), end = DateTime.Parse((string)q["end_date"]);
                hit = hit.Where(o => { DateTime t = DateTime.Parse((string)o["createtime"]); return t >= beg && t <= end; });
            }
            int size = (int)q["page_size"], no = (int)q["page_no"];
            JObject[] page = hit.Skip((no - 1) * size).Take(size).ToArray();
            return new JObject { ["success"] = true, ["errorCode"] = "0", ["total"] = hit.Count(), ["orders"] = new JArray(page) }.ToString();
        }

        private static string Fail(string desc)
        {
            return new JObject { ["success"] = false, ["errorCode"] = "-1", ["errorDesc"] = desc, ["subErrorDesc"] = "" }.ToString();
        }

        public static string Md5(string s)
        {
            using (MD5 md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(s)).Select(b => b.ToString("X2")));
        }
    }
}
