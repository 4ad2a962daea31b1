// Stand-in for the address recognition service (Baidu AI Cloud aip.baidubce.com: oauth/2.0/token and
// rpc/2.0/nlp/v1/address), reached through the client's AIPURL setting: issues a token for the client id+secret and
// splits the text it is sent into the person, the mobile number, the area (province, city, county and their codes,
// of the Areas it knows) and the street address that follows the county.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace OutsideApis
{
    public class AddressApi : StandIn
    {
        public readonly string ClientId, Secret;
        /// <summary>The areas it knows: province, city, county, county_code.</summary>
        public readonly List<JObject> Areas = new List<JObject>();
        private readonly HashSet<string> _tokens = new HashSet<string>();

        public AddressApi(int port, string clientId, string secret) : base(port) { ClientId = clientId; Secret = secret; }

        protected override string Answer(Request req)
        {
            if (req.Path == "/oauth/2.0/token")
            {
                if (req.Arg("grant_type") != "client_credentials" || req.Arg("client_id") != ClientId || req.Arg("client_secret") != Secret)
                    return new JObject { ["error"] = "invalid_client", ["error_description"] = "unknown client id" }.ToString();
                string token = "24." + Guid.NewGuid().ToString("N");
                lock (_tokens) _tokens.Add(token);
                return new JObject { ["access_token"] = token, ["expires_in"] = 2592000 }.ToString();
            }
            if (req.Path != "/rpc/2.0/nlp/v1/address") return Fail(3, "Unsupported openapi method");
            lock (_tokens) if (!_tokens.Contains(req.Arg("access_token") ?? "")) return Fail(110, "Access token invalid or no longer valid");
            string text = (string)JObject.Parse(string.IsNullOrEmpty(req.Body) ? "{}" : req.Body)["text"] ?? "";
            if (text.Trim() == "") return Fail(282004, "invalid parameter(s)");
            return Parse(text).ToString();
        }

        /// <summary>The parts of an address text such as "张三 13800000001 浙江省杭州市西湖区文三路1号".</summary>
        private JObject Parse(string text)
        {
            JObject r = new JObject { ["log_id"] = DateTime.Now.Ticks, ["text"] = text };
            Match phone = Regex.Match(text, @"(?<!\d)1\d{10}(?!\d)");
            string rest = phone.Success ? text.Remove(phone.Index, phone.Length) : text;
            // The area whose county is in the text, preferring one whose province and city are named too.
            JObject area = null;
            int best = 0, at = -1;
            foreach (JObject a in Areas)
            {
                int i = rest.IndexOf((string)a["county"], StringComparison.Ordinal);
                if (i < 0) continue;
                string head = rest.Substring(0, i);
                int score = 1 + (Named(head, (string)a["province"]) ? 1 : 0) + (Named(head, (string)a["city"]) ? 1 : 0);
                if (score > best) { best = score; area = a; at = i; }
            }
            if (area == null)
                return new JObject { ["log_id"] = r["log_id"], ["text"] = text, ["phonenum"] = phone.Value, ["detail"] = rest.Trim() };
            string code = (string)area["county_code"];
            // The street address runs from after the county to the next separator; the person is a short name elsewhere.
            string after = rest.Substring(at + ((string)area["county"]).Length);
            string detail = Regex.Split(after.TrimStart(' ', ',', '，'), @"[\s,，;；]+")[0];
            string others = rest.Substring(0, at) + " " + after.Substring(after.IndexOf(detail, StringComparison.Ordinal) + detail.Length);
            foreach (string n in new[] { (string)area["province"], (string)area["city"] })
                others = others.Replace(n, " ").Replace(Short(n), " ");
            string person = Regex.Split(others, @"[\s,，;；:：]+").FirstOrDefault(w => Regex.IsMatch(w, @"^[\u4e00-\u9fa5]{2,4}$")) ?? "";
            r["province"] = area["province"];
            r["province_code"] = code.Substring(0, 2) + "0000";
            r["city"] = area["city"];
            r["city_code"] = code.Substring(0, 4) + "00";
            r["county"] = area["county"];
            r["county_code"] = code;
            r["town"] = "";
            r["town_code"] = "";
            r["detail"] = detail;
            r["person"] = person;
            r["phonenum"] = phone.Value;
            return r;
        }

        private static bool Named(string head, string name) { return head.Contains(name) || head.Contains(Short(name)); }

        private static string Short(string name) { return name.Length > 2 ? name.TrimEnd('省', '市') : name; }

        private static string Fail(int code, string msg) { return new JObject { ["error_code"] = code, ["error_msg"] = msg }.ToString(); }
    }
}
