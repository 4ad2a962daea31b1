using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace Normetro.Frame.Common
{
    /// <summary>
    /// JSON 与 HTTP 小工具：微信、百度等开放接口的请求与对象转换。
    /// Serialisation is Newtonsoft.Json, which also honours [DataContract]/[DataMember] (wx_sendmass).
    /// </summary>
    public static class JsonHelper
    {
        /// <summary>请求超时（毫秒），与其它接口调用一致。</summary>
        public static int Timeout = 20000;

        /// <summary>
        /// Without a body the url is fetched with GET (the count/list endpoints); with a body the
        /// UTF-8 JSON text is POSTed. Returns the response text.
        /// </summary>
        public static string PostHttp(string url, string body = null)
        {
            return Request(url, body == null ? "GET" : "POST", body);
        }

        /// <summary>
        /// Formats the url with the two values (e.g. client id and secret) and POSTs an empty body.
        /// </summary>
        public static string PostHttpFmt(string fmt, object a, object b)
        {
            string url = string.Format(fmt, Uri.EscapeDataString(Convert.ToString(a) ?? ""), Uri.EscapeDataString(Convert.ToString(b) ?? ""));
            return Request(url, "POST", "");
        }

        public static T ParseFromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default(T);
            return JsonConvert.DeserializeObject<T>(json);
        }

        public static string GetJson<T>(T obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        private static string Request(string url, string method, string body)
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Func.AipUrl(Func.WxUrl(url)));
            request.Method = method;
            request.Timeout = Timeout;
            if (body != null)
            {
                byte[] data = Encoding.UTF8.GetBytes(body);
                request.ContentType = "application/json; charset=UTF-8";
                request.ContentLength = data.Length;
                using (Stream s = request.GetRequestStream())
                    s.Write(data, 0, data.Length);
            }
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    return reader.ReadToEnd();
            }
            catch (WebException ex)
            {
                // An error status with a body (JSON errcode/errmsg) is returned as text for the caller to parse.
                if (ex.Response != null)
                {
                    using (StreamReader reader = new StreamReader(ex.Response.GetResponseStream(), Encoding.UTF8))
                    {
                        string text = reader.ReadToEnd();
                        if (!string.IsNullOrEmpty(text)) return text;
                    }
                }
                throw;
            }
        }
    }
}
