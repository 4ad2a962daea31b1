// Stand-in for the 银联商务 (UMS) POS-link gateway that the till's and 收款单's payment window PosUmsPay calls
// from the client (src/Common/UmsPayB2C.cs; no access to the real one): POST <base>/v2/poslink/transaction/
// pay | query | refund | voidpayment, JSON body, header Authorization: OPEN-BODY-SIG AppId, Timestamp, Nonce,
// Signature = Base64(HMAC-SHA256(app key, AppId + Timestamp + Nonce + hex(SHA256(body)))). The base, app id and
// key are the company parameters 3024-3026. Like every gateway here it answers unpaid: a code-scan pay waits
// for the customer and a query finds the order unpaid, until a test calls Pay(merchantOrderId, amount) itself
// with the amount the order asks.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace OutsideApis
{
    public class UmsGateway : StandIn
    {
        public readonly string AppId, AppKey;
        /// <summary>Orders the customer has paid (by merchantOrderId): amount in cents; what was refunded of them.</summary>
        private readonly Dictionary<string, long> _paid = new Dictionary<string, long>();
        private readonly Dictionary<string, long> _refunded = new Dictionary<string, long>();
        /// <summary>The amount (cents) each order asks, as its pay request sent it.</summary>
        private readonly Dictionary<string, long> _asked = new Dictionary<string, long>();

        public UmsGateway(int port, string appId, string appKey) : base(port) { AppId = appId; AppKey = appKey; }

        /// <summary>The customer pays the order (only a test's own call does this).</summary>
        public void Pay(string merchantOrderId, decimal amount)
        {
            lock (_paid) _paid[merchantOrderId] = (long)Math.Round(amount * 100);
        }

        protected override string Answer(Request req)
        {
            string auth = req.Headers["Authorization"] ?? "";
            Match m = Regex.Match(auth, "^OPEN-BODY-SIG AppId=\"([^\"]*)\", Timestamp=\"([^\"]*)\", Nonce=\"([^\"]*)\", Signature=\"([^\"]*)\"$");
            if (!m.Success || m.Groups[1].Value != AppId) return Reply("1000", "认证失败：AppId 无效", null);
            string hex = BitConverter.ToString(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(req.Body ?? ""))).Replace("-", "").ToLowerInvariant();
            string sign;
            using (HMACSHA256 h = new HMACSHA256(Encoding.ASCII.GetBytes(AppKey)))
                sign = Convert.ToBase64String(h.ComputeHash(Encoding.ASCII.GetBytes(AppId + m.Groups[2].Value + m.Groups[3].Value + hex)));
            if (sign != m.Groups[4].Value) return Reply("1001", "认证失败：签名错误", null);
            JObject b = JObject.Parse(req.Body);
            string op = req.Path.Substring(req.Path.LastIndexOf('/') + 1);
            lock (_paid)
            {
                long paid;
                switch (op)
                {
                    case "pay":
                        string id = (string)b["merchantOrderId"];
                        _asked[id] = (long)b["transactionAmount"];
                        if (_paid.TryGetValue(id, out paid) && paid == (long)b["transactionAmount"])
                            return Reply("00", "", new JObject { ["orderId"] = "UMS" + id });
                        return Reply("USERPAYING", "用户支付中，请稍后查询", null);
                    case "query":
                        long asked;
                        bool done = _paid.TryGetValue((string)b["merchantOrderId"], out paid)
                            && _asked.TryGetValue((string)b["merchantOrderId"], out asked) && paid == asked;
                        return Reply("00", "", new JObject { ["queryResCode"] = done ? "0" : "-1",
                            ["queryResDesc"] = done ? "已支付" : "未支付", ["orderId"] = "UMS" + (string)b["merchantOrderId"] });
                    case "refund":
                    case "voidpayment":
                        string orig = ((string)b["originalOrderId"] ?? "").Replace("UMS", "");
                        if (!_paid.TryGetValue(orig, out paid)) return Reply("NOTPAID", "原交易不存在或未支付", null);
                        long left = paid - (_refunded.ContainsKey(orig) ? _refunded[orig] : 0);
                        long amt = op == "refund" ? (long)b["transactionAmount"] : left;
                        if (amt > left) return Reply("AMTERR", "退款金额大于可退金额", null);
                        _refunded[orig] = paid - left + amt;
                        return Reply("00", "", new JObject { ["orderId"] = "UMS" + orig });
                }
            }
            return Reply("404", "未知交易 " + op, null);
        }

        private static string Reply(string code, string info, JObject more)
        {
            JObject r = more ?? new JObject();
            r["errCode"] = code;
            r["errInfo"] = info;
            return r.ToString();
        }
    }
}
