// Stand-in for the online exchange-rate service that RateApi (src/Common/RateApi.cs, 币种 - 获取汇率) queries
// (no access to the real one): GET onebox/exchange/currency?from=<code>&to=CNY&key=<key> answers from its own
// table of rates to CNY, {error_code, reason, result:[from→CNY, CNY→from]}.
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace OutsideApis
{
    public class RateService : StandIn
    {
        public readonly string Key;
        /// <summary>Rates by currency code: what one unit is worth in CNY.</summary>
        public readonly Dictionary<string, decimal> Rates = new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, string> Names = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { "CNY", "人民币" } };

        public RateService(int port, string key) : base(port) { Key = key; }

        /// <summary>The RateApiUrl setting for this stand-in ({0} the currency, {1} the key).</summary>
        public string UrlFormat { get { return Url + "onebox/exchange/currency?from={0}&to=CNY&key={1}"; } }

        public void Add(string code, string name, decimal rate)
        {
            lock (Rates) { Rates[code] = rate; Names[code] = name; }
        }

        protected override string Answer(Request req)
        {
            if (!req.Path.EndsWith("/onebox/exchange/currency")) return Result(10020, "接口地址不存在", null);
            if (req.Arg("key") != Key) return Result(10001, "错误的请求KEY", null);
            string from = req.Arg("from") ?? "", to = req.Arg("to") ?? "";
            if (!to.Equals("CNY", StringComparison.OrdinalIgnoreCase)) return Result(208002, "不支持的目标货币" + to, null);
            decimal rate;
            string name;
            lock (Rates)
            {
                if (!Rates.TryGetValue(from, out rate)) return Result(208001, "查询不到汇率相关信息", null);
                name = Names[from];
            }
            string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // A rate of 0 throws here, and the base class then answers 500 with the exception
            // message; the reverse rate is rounded to 6 places, so 7.2 gives 0.138889.
            decimal back = Math.Round(1 / rate, 6);
            return Result(0, "查询成功", new JArray(
                Item(from.ToUpperInvariant(), name, "CNY", "人民币", rate, now),
                Item("CNY", "人民币", from.ToUpperInvariant(), name, back, now)));
        }

        private static JObject Item(string f, string fName, string t, string tName, decimal exchange, string time)
        {
            return new JObject
            {
                ["currencyF"] = f, ["currencyF_Name"] = fName, ["currencyT"] = t, ["currencyT_Name"] = tName,
                ["currencyFD"] = "1", ["exchange"] = exchange, ["result"] = exchange.ToString(CultureInfo.InvariantCulture),
                ["updateTime"] = time
            };
        }

        private static string Result(int code, string reason, JArray result)
        {
            JObject o = new JObject { ["error_code"] = code, ["reason"] = reason };
            o["result"] = result ?? new JArray();
            return o.ToString();
        }
    }
}
