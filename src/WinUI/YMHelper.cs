/*
 * Wraps a remote cloud printing HTTP API for one company id. The constructor loads the endpoint
 * URL, app id, app key and any stored token with its expiry from a database procedure, then calls
 * GetAccessToken. GetAccessToken renews an empty or expired token by sending a signed GET
 * (GetSign, GetMD5Sign, Sign) and saves the new token back to the database. PrintFile posts a
 * base64 file using whatever token is held and raises errors from the reply through Func.ThrowExp.
 * Construction errors are logged rather than thrown, so an instance can exist with its fields
 * unset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Normetro.Frame.Common;
using LitJson;
using Normetro.Frame.WinUI;
using System.Web;
using System.Net;
using System.Collections.Specialized;
using System.Security.Cryptography;
using System.IO;
using System.Text.RegularExpressions;
using System.Data;

namespace Normetro.Frame.WinUI
{
    public class YMHelper
    {
        /// <summary>
        /// Used for loading settings, saving tokens and logging; the parameterless constructor
        /// leaves it null, so Logger and a token refresh then cannot run.
        /// </summary>
        IDataProvider DB;
        public int CID;
        public string Url;
        public string Appid;
        public string Appkey;
        public string AccessToken;
        /// <summary>
        /// Local time, compared against DateTime.Now in GetAccessToken.
        /// </summary>
        DateTime TokenExpires;
        public YMHelper() { }

        //====================//
        //创建映美云接口
        //====================//
        public YMHelper(int cid,IDataProvider db)
        {
            try
            {
                DB = db;
                CID = cid;
                // Expects the first row of the first table, with columns in the order URL, app id,
                // app key, token, expiry; an empty result throws here and is logged by the catch
                // below.
                DataSet ds = DB.ExecuteDataSet("SysParm_Getjolimark", CID);
                DataRow row = ds.Tables[0].Rows[0];
                Url = Func.ConvertStr(row[0]);
                Appid = Func.ConvertStr(row[1]);
                Appkey = Func.ConvertStr(row[2]);
                AccessToken = Func.ConvertStr(row[3]);
                TokenExpires = Func.ConvertDate(row[4]);
                // PrintFile never refreshes the token itself, so an instance kept past the expiry
                // needs GetAccessToken called again before printing.
                GetAccessToken();
            }
            catch (Exception err)
            {
                Logger("创建映美云接口实例", err.Message);
            }
        }

        //====================//
        //打印文件
        //====================//
        public void PrintFile(string device_id,byte[] buffer,int w,int h)
        {
            string base64 = Convert.ToBase64String(buffer);
            NameValueCollection formData = new NameValueCollection();
            formData.Add("app_id", Appid);
            formData.Add("access_token", AccessToken);
            formData.Add("device_ids", device_id);
            formData.Add("copies", "1");
            // File-time ticks give a distinct order id for each call unless two calls fall in the
            // same tick.
            formData.Add("cus_orderid", DateTime.Now.ToFileTimeUtc().ToString());
            formData.Add("file_type", "1");
            formData.Add("bill_content", base64);
            formData.Add("paper_width", w.ToString());
            formData.Add("paper_height", h.ToString());
            formData.Add("paper_type", "1"); //0连续 1间断
            formData.Add("time_out", "60");
            string resultData = HttpPostData(Url + "/mcp/v2/sys/PrintFile", formData);
            JsonData jd = JsonMapper.ToObject(resultData);
            // A return_code of "0" only means the request was accepted; a printer_state field in
            // that reply is still thrown as an error, unescaped from JSON so its text is readable.
            if (jd["return_code"].ToString() == "0")
            {
                if (Func.HasJsonVal(jd, "printer_state")) Func.ThrowExp(Regex.Unescape(JsonMapper.ToJson(jd["printer_state"])));
            }
            else Func.ThrowExp(jd["return_msg"].ToString());
        }

        //====================//
        //获取令牌
        //====================//
        public string GetAccessToken()
        {
            // On a failed refresh nothing is thrown: the reply is logged and an empty token is
            // returned.
            if(string.IsNullOrEmpty(AccessToken) || DateTime.Now > TokenExpires)
            {
                // Cleared first so a failed refresh cannot leave the expired token in use.
                AccessToken = "";
                Dictionary<string,string> formData = new Dictionary<string,string>();
                formData.Add("app_id", Appid);
                formData.Add("sign_type", "MD5");
                formData.Add("time_stamp", GetUnixTimestamp().ToString());
                // The signature is computed before "sign" is added, so it is not part of the
                // signed text.
                string sign = GetSign(formData);
                formData.Add("sign", sign);
                string res = SendGetRequest(Url + "/mcp/v2/sys/GetAccessToken", formData);
                JsonData jd = JsonMapper.ToObject(res);
                if (jd["return_code"].ToString() == "0") //返回成功
                {
                    AccessToken = jd["return_data"]["access_token"].ToString();
                    // expires_in is in seconds, e.g. 7200 received at 10:00:00 gives an expiry of
                    // 12:00:00.
                    TokenExpires = DateTime.Now.AddSeconds(Func.ConvertInt(jd["return_data"]["expires_in"].ToString())); //令牌过期时间
                    //存储令牌和过期时间
                    DB.SetSysVar(6017, CID, AccessToken);
                    // The expiry is stored as text in a fixed 24-hour format, alongside the token
                    // saved just above.
                    DB.SetSysVar(6018, CID, TokenExpires.ToString("yyyy-MM-dd HH:mm:ss"));
                    Logger("获取映美云令牌成功", TokenExpires.ToString("yyyy-MM-dd HH:mm:ss"));
                    return AccessToken;
                }
                else
                {
                    Logger("获取映美云令牌失败：", res);
                }
            }
            return AccessToken;
        }

        //====================//
        //获取接口签名
        //====================//
        public string GetSign(Dictionary<string, string> dic)
        {
            string ex = null;
            //避免空串和sign本身的影响，去掉空串，并不参与签名
            StringBuilder builder = new StringBuilder();
            foreach (KeyValuePair<string, string> kvp in dic)
            {
                // "sign" is matched case-insensitively, and pairs with null or empty values are
                // skipped. Pairs keep the dictionary's enumeration order and are not URL-encoded.
                if (!kvp.Key.ToLower().Equals("sign"))
                {
                    ex = kvp.Value;
                    if (!string.IsNullOrEmpty(ex))
                    {
                        builder.AppendFormat("{0}={1}&", kvp.Key, ex);
                    }
                }
            }
            //去掉最后一个&
            string stringA = builder.ToString().TrimEnd('&');
            // For {app_id=A, sign_type=MD5, time_stamp=1700000000} the signed text becomes
            // "app_id=A&sign_type=MD5&time_stamp=1700000000&key=" plus Appkey, hashed and
            // upper-cased.
            string stringSignTemp = Appkey;
            return GetMD5Sign(stringSignTemp, stringA);
        }

        //====================//
        //添加系统日志
        //====================//
        public void Logger(string action, string masterid)
        {
            // The second argument carries detail text, such as an error message or an expiry time,
            // and is recorded with the machine name.
            DB.ExecuteNonQuery("syslog_add", CID, 2734, action, masterid, Func.MachineName);
        }

        //====================//
        //使用NameValueCollection模拟POST请求
        //====================//
        public static string HttpPostData(string url, NameValueCollection formData)
        {
            WebClient webClient = new WebClient();
            // UploadValues sends the collection as a URL-encoded form body. If it throws, the
            // Dispose below is not reached.
            byte[] responseBytes = webClient.UploadValues(url, "POST", formData);
            String result = Encoding.UTF8.GetString(responseBytes);
            webClient.Dispose();
            return result;
        }

        //====================//
        //发送POST请求
        //====================//
        public static String SendPostRequest(String url, Dictionary<string, string> parameters)
        {
            return SendRequest(url, "POST", parameters);
        }

        //====================//
        //发送GET请求
        //====================//
        public static String SendGetRequest(String url, Dictionary<string, string> parameters)
        {
            return SendRequest(url, "GET", parameters);
        }

        //====================//
        //发送HTTP请求
        //====================//
        private static String SendRequest(String url, String httpMethod, Dictionary<string, string> parameters)
        {
            StreamWriter requestWriter = null;
            StreamReader responseReader = null;
            string responseData = null;
            // GET carries the parameters in the query string; POST writes the same encoded string
            // to the body further down.
            if (httpMethod == "GET" && parameters.Count > 0)
            {
                url = url + "?" + ToParamString(parameters);
            }
            HttpWebRequest httpWebRequest = WebRequest.Create(url) as HttpWebRequest;
            httpWebRequest.Method = httpMethod;
            httpWebRequest.ContentType = "multipart/form-data";
            // The request body is sent at once rather than after waiting for a 100-Continue reply.
            httpWebRequest.ServicePoint.Expect100Continue = false; // 提升性能
            Stream responseStream = null;
            try
            {
                if (httpMethod == "POST")
                {
                    //  附上参数
                    requestWriter = new StreamWriter(httpWebRequest.GetRequestStream());
                    requestWriter.Write(YMHelper.ToParamString(parameters));
                    // Closing flushes the body before GetResponse; nulling it stops the finally
                    // block from closing it twice.
                    requestWriter.Close();
                    requestWriter = null;
                }

                // 获取返回值
                responseStream = httpWebRequest.GetResponse().GetResponseStream();
                responseReader = new StreamReader(responseStream);
                responseData = responseReader.ReadToEnd();
            }
            finally
            {
                if (requestWriter != null)
                {
                    requestWriter.Close();
                    requestWriter = null;
                }
                if (responseStream != null)
                {
                    responseStream.Close();
                    responseStream = null;
                }
                if (responseReader != null)
                {
                    responseReader.Close();
                    responseReader = null;
                }

                httpWebRequest = null;
            }
            return responseData;
        }

        //====================//
        //将字典对象转换成字符串
        //====================//
        public static string ToParamString(Dictionary<string, string> self)
        {
            List<string> parts = new List<string>();
            foreach (var item in self)
            {
                // Only values are encoded; HttpUtility.UrlEncode turns a space into '+'.
                parts.Add(string.Format("{0}={1}", item.Key, HttpUtility.UrlEncode(item.Value)));
            }
            var result = string.Join("&", parts.ToArray());
            return result;
        }

        //====================//
        //计算字符串MD5
        //====================//
        public static string GetMD5Sign(string key, string str)
        {
            // The key is appended here, so Sign is passed an empty key.
            str = str + "&key=" + key;
            return Sign(str, "", "utf-8").ToUpper();
        }

        //====================//
        //计算字符串MD5
        //====================//
        public static string Sign(string prestr, string key, string inputCharset = "utf-8")
        {
            StringBuilder sb = new StringBuilder(32);

            // With an empty key the text is hashed unchanged.
            prestr = prestr + key;
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] t = md5.ComputeHash(Encoding.GetEncoding(inputCharset).GetBytes(prestr));
            for (int i = 0; i < t.Length; i++)
            {
                // Each of the 16 hash bytes becomes two lowercase hex digits, giving 32
                // characters; PadLeft turns 0x0a ("a") into "0a".
                sb.Append(t[i].ToString("x").PadLeft(2, '0'));
            }
            return sb.ToString();
        }

        //====================//
        //取得时间戳
        //====================//
        public static long GetUnixTimestamp()
        {
            // Ticks are 100 ns units, so dividing by 10,000,000 gives whole seconds since
            // 1970-01-01 UTC, truncated.
            return ((System.DateTime.Now.ToUniversalTime().Ticks - new System.DateTime(1970, 1, 1).Ticks) / 10000000);
        }
    }
}
