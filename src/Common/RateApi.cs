using System;
using System.Collections.Generic;

namespace Normetro.Frame.Common
{
    /// <summary>
    /// 汇率查询结果：error_code 0 = 成功；result[0] 为 外币→人民币，result[1] 为 人民币→外币。
    /// </summary>
    public class RateResult
    {
        public int error_code;
        public string reason;
        public List<RateItem> result = new List<RateItem>();
    }

    public class RateItem
    {
        public string currencyF;
        public string currencyF_Name;
        public string currencyT;
        public string currencyT_Name;
        public string currencyFD;
        public decimal exchange;
        public string result;
        public string updateTime;
    }

    /// <summary>
    /// 在线汇率接口。The url (format string, {0} = currency code, {1} = key) and the key come from the
    /// appSettings "RateApiUrl" and "RateApiKey" (read as FormBase.GetAppSet reads them, so a changed
    /// setting is seen without a restart); the default url is a currency→CNY exchange query that
    /// answers {error_code, reason, result:[{exchange..}, {exchange..}]}.
    /// </summary>
    public static class RateApi
    {
        public const string DefaultUrl = "http://op.juhe.cn/onebox/exchange/currency?from={0}&to=CNY&key={1}";

        public static RateResult GetRate(string currency)
        {
            string key = Normetro.Frame.WinUI.FormBase.GetAppSet("RateApiKey");
            if (string.IsNullOrEmpty(key))
                return new RateResult { error_code = -1, reason = " 未配置汇率接口密钥(RateApiKey)" };
            string fmt = Normetro.Frame.WinUI.FormBase.GetAppSet("RateApiUrl");
            if (string.IsNullOrEmpty(fmt)) fmt = DefaultUrl;
            try
            {
                string url = string.Format(fmt, Uri.EscapeDataString(currency ?? ""), Uri.EscapeDataString(key));
                RateResult res = JsonHelper.ParseFromJson<RateResult>(JsonHelper.PostHttp(url));
                if (res == null)
                    return new RateResult { error_code = -1, reason = " 汇率接口无返回" };
                if (res.error_code == 0 && (res.result == null || res.result.Count < 2))
                    return new RateResult { error_code = -1, reason = " 汇率接口返回不完整" };
                return res;
            }
            catch (Exception ex)
            {
                return new RateResult { error_code = -1, reason = " " + ex.Message };
            }
        }
    }
}
