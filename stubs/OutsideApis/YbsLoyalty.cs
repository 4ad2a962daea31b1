// Stand-in for the loyalty (member coupon) service that 发券 (Builder.MLGIFT) reaches through the stand-in
// server's request type YBSHttp (its address is the company parameter 3455; no access to the real one):
// POST /api/Member/PostAddCoupon with the form app_key, masterId (the coupon), memberNo, startTime,
// validityDate, counponStatuses, timestamp and sign = upper MD5(secret + method + each non-empty key and
// value in key order + secret). It checks the key and the sign, issues the coupon to the member with a
// serial of its own and keeps it, and answers {Success, ErrorMsg, Data: {UnderLineSN}}.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;

namespace OutsideApis
{
    public class YbsLoyalty : StandIn
    {
        public readonly string AppKey, Secret;
        /// <summary>The coupons issued: UnderLineSN, masterId, memberNo, startTime, validityDate, status.</summary>
        public readonly List<JObject> Coupons = new List<JObject>();

        public YbsLoyalty(int port, string appKey, string secret) : base(port) { AppKey = appKey; Secret = secret; }

        /// <summary>The address the company parameter 3455 holds.</summary>
        public string Address { get { return Url.TrimEnd('/'); } }

        protected override string Answer(Request req)
        {
            const string path = "/api/Member/";
            if (req.Method != "POST" || !req.Path.StartsWith(path)) return Reply("不支持的请求：" + req.Method + " " + req.Path, null);
            string method = req.Path.Substring(path.Length);
            if (method != "PostAddCoupon") return Reply("不支持的接口：" + method, null);
            var form = HttpUtility.ParseQueryString(req.Body ?? "", Encoding.UTF8);
            if (form["app_key"] != AppKey) return Reply("app_key无效", null);
            StringBuilder text = new StringBuilder(Secret + method);
            foreach (string key in form.AllKeys.Where(k => k != null && k != "sign").OrderBy(k => k, StringComparer.Ordinal))
                if (!string.IsNullOrEmpty(form[key])) text.Append(key).Append(form[key]);
            text.Append(Secret);
            string sign = string.Concat(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(text.ToString())).Select(b => b.ToString("X2")));
            if (sign != form["sign"]) return Reply("签名错误", null);
            string member = form["memberNo"], coupon = form["masterId"];
            if (string.IsNullOrEmpty(member)) return Reply("会员卡号不能为空", null);
            if (string.IsNullOrEmpty(coupon)) return Reply("券编号不能为空", null);
            DateTime beg, end;
            if (!DateTime.TryParse(form["startTime"], out beg) || !DateTime.TryParse(form["validityDate"], out end) || end < beg)
                return Reply("有效期不正确", null);
            if (end < DateTime.Today) return Reply("券已过有效期", null);
            lock (Coupons)
            {
                string sn = coupon + DateTime.Now.ToString("yyMMdd") + (Coupons.Count + 1).ToString("D4");
                Coupons.Add(new JObject
                {
                    ["UnderLineSN"] = sn, ["masterId"] = coupon, ["memberNo"] = member,
                    ["startTime"] = beg.ToString("yyyy-MM-dd"), ["validityDate"] = end.ToString("yyyy-MM-dd"),
                    ["status"] = form["counponStatuses"] ?? "0"
                });
                return Reply(null, sn);
            }
        }

        static string Reply(string error, string sn)
        {
            return new JObject
            {
                ["Success"] = error == null, ["ErrorMsg"] = error ?? "",
                ["Data"] = sn == null ? null : new JObject { ["UnderLineSN"] = sn }
            }.ToString(Newtonsoft.Json.Formatting.None);
        }
    }
}
