// Stand-in for the 有赞 (Youzan) iPaaS open gateway (…/open/gateway/<method>/v1, JSON POST, no access to the
// real one): checks the signed headers (app-id, sign-type RSA, ts, sign = SHA1withRSA over
// "app-id=..&sign-type=RSA&ts=.."), then answers the member queries from the members added to it, and queries
// and redeems (核销) the coupons and pickup codes (自提码) added to it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace OutsideApis
{
    public class YzGateway : StandIn
    {
        public readonly string AppId;
        /// <summary>The app's private key (Base64 PKCS#8), as the shop sets it in the client; the gateway keeps the public half.</summary>
        public readonly string PrivateKey;
        /// <summary>Members: mobile, outOpenId, name, cardNo, denomination (balance in fen), points, memberCode.</summary>
        public readonly List<JObject> Members = new List<JObject>();
        /// <summary>Coupons: code, title, value and threshold (least order amount) in fen, status 0 unused / 1 redeemed, storeId.</summary>
        public readonly List<JObject> Coupons = new List<JObject>();
        /// <summary>Pickup codes of self-fetch orders: code, tid (the order), status 0 unused / 1 redeemed, operator.</summary>
        public readonly List<JObject> SelfFetches = new List<JObject>();
        private readonly AsymmetricKeyParameter _public;

        public YzGateway(int port, string appId) : this(port, appId, OtherKey()) { }

        /// <summary>A gateway that knows the public half of the given private key (Base64 PKCS#8).</summary>
        public YzGateway(int port, string appId, string privateKey) : base(port)
        {
            AppId = appId;
            PrivateKey = privateKey;
            RsaPrivateCrtKeyParameters k = (RsaPrivateCrtKeyParameters)PrivateKeyFactory.CreateKey(Convert.FromBase64String(privateKey));
            _public = new RsaKeyParameters(false, k.Modulus, k.PublicExponent);
        }

        /// <summary>A fresh key pair's private half, e.g. a key the gateway doesn't know.</summary>
        public static string OtherKey()
        {
            return Convert.ToBase64String(PrivateKeyInfoFactory.CreatePrivateKeyInfo(NewKey().Private).GetDerEncoded());
        }

        private static AsymmetricCipherKeyPair NewKey()
        {
            RsaKeyPairGenerator g = new RsaKeyPairGenerator();
            g.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
            return g.GenerateKeyPair();
        }

        /// <summary>The gateway address format the application server posts to ({0} = method).</summary>
        public string UrlFormat { get { return Url + "open/gateway/{0}/v1"; } }

        protected override string Answer(Request req)
        {
            string bad = CheckSign(req.Headers["app-id"], req.Headers["sign-type"], req.Headers["ts"], req.Headers["sign"]);
            if (bad != null) return Fail(4001, bad);
            string[] parts = req.Path.Trim('/').Split('/');
            string method = parts.Length == 4 && parts[0] == "open" && parts[1] == "gateway" ? parts[2] : "";
            JObject q = JObject.Parse(string.IsNullOrEmpty(req.Body) ? "{}" : req.Body);
            switch (method)
            {
                case "MemberReverseQueryRest": return Member(Find("mobile", (string)q["mobile"]) ?? Find("outOpenId", (string)q["outOpenId"]));
                case "MemberReverseDecodeRest": return Member(Find("memberCode", (string)q["keyword"]));
                case "ValueCardReverseQueryRest": return Card(Find("cardNo", (string)q["cardNo"]) ?? Find("mobile", (string)q["mobile"]) ?? Find("outOpenId", (string)q["outOpenId"]));
                case "CouponQueryRest": return Query(Coupons, (string)q["code"], "优惠券不存在");
                case "CouponVerifyRest": return Verify(Coupons, (string)q["code"], "优惠券不存在", "storeId", q["storeId"]);
                case "SelfFetchQueryRest": return Query(SelfFetches, (string)q["code"], "自提码不存在");
                case "SelfFetchVerifyRest": return Verify(SelfFetches, (string)q["code"], "自提码不存在", "operator", q["operator"]);
            }
            return Fail(404, "接口不存在：" + method);
        }

        /// <summary>Null when the headers are signed with the app's key within 10 minutes, else why not.</summary>
        public string CheckSign(string appId, string signType, string ts, string sign)
        {
            if (appId != AppId) return "app-id 无效";
            if (signType != "RSA") return "sign-type 不支持";
            long t;
            if (!long.TryParse(ts, out t) || Math.Abs(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - t) > 600000) return "ts 超时";
            try
            {
                ISigner v = SignerUtilities.GetSigner("SHA1withRSA");
                v.Init(false, _public);
                byte[] data = Encoding.UTF8.GetBytes("app-id=" + appId + "&sign-type=" + signType + "&ts=" + ts);
                v.BlockUpdate(data, 0, data.Length);
                if (v.VerifySignature(Convert.FromBase64String(sign ?? ""))) return null;
            }
            catch (FormatException) { }
            return "签名错误";
        }

        private JObject Find(string key, string value)
        {
            if (string.IsNullOrEmpty(value)) return null;
            lock (Members) return Members.FirstOrDefault(m => (string)m[key] == value);
        }

        private static string Member(JObject m)
        {
            if (m == null) return Fail(1404, "会员不存在");
            JObject data = new JObject { ["mobile"] = m["mobile"], ["outOpenId"] = m["outOpenId"], ["name"] = m["name"],
                ["levelName"] = m["levelName"], ["points"] = m["points"] };
            return new JObject { ["success"] = true, ["code"] = 200, ["message"] = "successful", ["data"] = data }.ToString();
        }

        private static string Card(JObject m)
        {
            if (m == null || m["cardNo"] == null) return Fail(1404, "储值卡不存在");
            JArray cards = new JArray(new JObject { ["cardNo"] = m["cardNo"], ["denomination"] = m["denomination"] });
            return new JObject { ["success"] = true, ["code"] = 200, ["message"] = "successful",
                ["data"] = new JObject { ["valueCardReverseQueryDetails"] = cards } }.ToString();
        }

        /// <summary>A coupon or pickup code by its code, as it stands.</summary>
        private static string Query(List<JObject> list, string code, string missing)
        {
            JObject c;
            lock (list) c = list.FirstOrDefault(x => (string)x["code"] == code);
            if (c == null || string.IsNullOrEmpty(code)) return Fail(1404, missing);
            return new JObject { ["success"] = true, ["code"] = 200, ["message"] = "successful", ["data"] = c.DeepClone() }.ToString();
        }

        /// <summary>Redeems a code once (status 1, who/where in key); a redeemed one is refused, naming its order when it has one.</summary>
        private static string Verify(List<JObject> list, string code, string missing, string key, JToken by)
        {
            lock (list)
            {
                JObject c = list.FirstOrDefault(x => (string)x["code"] == code);
                if (c == null || string.IsNullOrEmpty(code)) return Fail(1404, missing);
                if ((int?)c["status"] == 1)
                    return Fail(1409, c["tid"] != null ? "自提码已核销:" + c["tid"] : "优惠券已核销");
                c["status"] = 1;
                c[key] = by;
            }
            return new JObject { ["success"] = true, ["code"] = 200, ["message"] = "successful" }.ToString();
        }

        private static string Fail(int code, string msg)
        {
            return new JObject { ["success"] = false, ["code"] = code, ["message"] = msg }.ToString();
        }
    }
}
