// Stand-in for the qiakr mall/CRM open API (…/external/<path>.json, JSON POST): issues an access token for
// the app's id+secret and answers customer/getCustomerList.json from the members added to it (by phone, or
// by the update time window against each member's updateTime).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace OutsideApis
{
    public class QiakrApi : StandIn
    {
        public readonly string AppId, AppSecret;
        public readonly List<JObject> Customers = new List<JObject>();
        private readonly string _token = Guid.NewGuid().ToString("N");

        public QiakrApi(int port, string appId, string appSecret) : base(port) { AppId = appId; AppSecret = appSecret; }

        /// <summary>The setting value the client uses as its API base.</summary>
        public string ApiBase { get { return Url + "external/"; } }

        protected override string Answer(Request req)
        {
            JObject q = JObject.Parse(string.IsNullOrEmpty(req.Body) ? "{}" : req.Body);
            if (req.Path.EndsWith("/thirdPlatform/getAccessToken.json"))
            {
                if ((string)q["appId"] != AppId || (string)q["appSecret"] != AppSecret) return Fail(10001, "appId 或 appSecret 错误");
                return new JObject { ["code"] = 0, ["msg"] = "", ["accessToken"] = _token }.ToString();
            }
            if (req.Arg("appId") != AppId || req.Arg("accessToken") != _token) return Fail(10002, "accessToken 无效");
            if (req.Path.EndsWith("/customer/getCustomerList.json")) return CustomerList(q);
            return Fail(404, "接口不存在");
        }

        private string CustomerList(JObject q)
        {
            IEnumerable<JObject> hit;
            lock (Customers) hit = Customers.ToList();
            string phone = (string)q["customerPhone"];
            if (!string.IsNullOrEmpty(phone)) hit = hit.Where(c => phone.Split(',').Contains((string)c["customerPhone"]));
            // Times are yyyyMMddHHmmss, so they compare as text; a window keeps the members updated within it.
            string from = (string)q["updateTimeFrom"], to = (string)q["updateTimeTo"];
            if (!string.IsNullOrEmpty(from)) hit = hit.Where(c => string.CompareOrdinal((string)c["updateTime"], from) >= 0);
            if (!string.IsNullOrEmpty(to)) hit = hit.Where(c => string.CompareOrdinal((string)c["updateTime"], to) <= 0);
            int index = int.Parse((string)q["index"] ?? "0"), length = int.Parse((string)q["length"] ?? "20");
            return new JObject { ["code"] = 0, ["msg"] = "", ["countAll"] = hit.Count(), ["customerList"] = new JArray(hit.Skip(index).Take(length)) }.ToString();
        }

        private static string Fail(int code, string msg) { return new JObject { ["code"] = code, ["msg"] = msg }.ToString(); }
    }
}
