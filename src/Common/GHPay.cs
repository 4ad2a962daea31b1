/*
 * Talks to a payment gateway over HTTPS with signed JSON requests for payment, order query and
 * refund. Endpoint, key, terminal serial and employee are loaded once per instance from the
 * GETEPAY_GH database call and reused by every request. Pay, Query and Refund each build a
 * Hashtable body, serialize it with Json.NET, sign that exact text as the MD5 of text plus key,
 * and send it through HttpHelper.post with the signature in a sign header. Each returns a JsonOut
 * whose success flag or error text follows the gateway's return code, and any exception, network
 * failures included, becomes the error text.
 */
using Normetro.Frame.WinUI;
using Newtonsoft.Json;
using System;
using System.Security.Cryptography;
using System.Net;
using System.Text;
using System.IO;
using System.Collections;
using LitJson;
using System.Data;
using Normetro.Frame.Common;

namespace Normetro.Frame.Common
{
    public class GHPay
    {
        /// <summary>
        /// Default endpoint, kept only by the parameterless constructor; the database constructor
        /// overwrites it.
        /// </summary>
        String Url = "https://epay.fjnx.com.cn/paygate/main";
        /// <summary>
        /// Signing secret appended to the JSON before hashing; it is not placed in the body or
        /// headers itself.
        /// </summary>
        String Key;
        String TermSn;
        String Emp;
        String EmpName;
        public GHPay()
        {
        }
        public GHPay(IDataProvider db, int storeId, string storeno, int userid)
        {
            // Columns 0 to 3 of the returned row are read by position as endpoint, key, terminal
            // serial and employee, so the column order of this database call must stay fixed.
            DataRow dr = db.ExecuteDataRow("GETEPAY_GH", storeId, storeno, userid);
            Url = Func.ConvertStr(dr[0]);
            Key = Func.ConvertStr(dr[1]);
            TermSn = Func.ConvertStr(dr[2]);
            Emp = Func.ConvertStr(dr[3]);
            EmpName = Func.ConvertStr(dr[3]);
        }
        /// <summary>
        /// Maps a two-character payment type code to its Chinese display label; unknown codes give
        /// an empty string.
        /// </summary>
        public static string GetTypeName(string tp) {
            switch (tp) {
                case "15": return "微信";
                case "24": return "支付宝";
                case "00": return "银行卡";
                case "01": return "银联二维码";
                case "02": return "工银二维码";
                case "03": return "数字人民币";
                default: return "";
            }
        }
        /// <summary>
        /// Only code 00, the bank-card type in GetTypeName, yields tranType 01; every other code,
        /// null included, yields 02.
        /// </summary>
        public static string GetTranType(string tp) {
            return "00".Equals(tp) ? "01" : "02";
        }
        /// <summary>
        /// Sends a payment for order masterid; famt goes out as its default decimal text under the
        /// current culture, and qrCode is added only when code is non-empty.
        /// </summary>
        public JsonOut Pay(string masterid, decimal famt, string code) {
            JsonOut Out = new JsonOut();
            try
            {
                // Second-resolution timestamp, so two requests within the same second share one
                // msgId.
                string treq = DateTime.Now.ToString("yyyyMMddHHmmss");
                Hashtable body = new Hashtable
                {
                    { "action", "Trans" },
                    { "msgId", "msg"+treq },
                    { "termSn", TermSn },
                    { "tranCode", "2860" },
                    { "merOrderId", masterid },
                    { "amt", famt.ToString() }
                };
                if (!String.IsNullOrEmpty(code)) body.Add("qrCode", code);
                Hashtable detail = new Hashtable
                {
                    { "orderEmployeeNo", Emp  },
                    { "orderEmployeeName", EmpName }
                };
                body.Add("merDetails", detail);
                string datastr = Newtonsoft.Json.JsonConvert.SerializeObject(body);
                // The signature covers the exact serialized string that is posted, so Hashtable
                // key order does not matter as long as this one string is used for both.
                string sign = ComputeHash(datastr + Key, true);
                WebHeaderCollection headers = new WebHeaderCollection
                {
                    {"sign",sign }
                };
                Func.WriteLog("工行支付请求：" + datastr);
                String res = HttpHelper.post(Url, datastr, headers);
                Func.WriteLog("工行支付返回：" + res);
                var resj = JsonMapper.ToObject(res);
                // Only retCode 00 counts as success; the error text carries just the code.
                if (Func.GetJsonVal(resj, "retCode") != "00") Out.error = "支付失败：代码 " + Func.GetJsonVal(resj, "retCode");
                else Out.success = true;
            }
            catch (Exception ex)
            {
                Out.error = ex.Message;
            }
            return Out;
        }
        /// <summary>
        /// Asks for the result of a payment (isret false, tranCode 2860 as in Pay) or a refund
        /// (isret true, 2867 as in Refund) for order masterid; tp picks tranType through
        /// GetTranType.
        /// </summary>
        public JsonOut Query(string masterid, string tp, bool isret) {
            JsonOut Out = new JsonOut();
            try
            {
                string treq = DateTime.Now.ToString("yyyyMMddHHmmss");
                Hashtable body = new Hashtable
                {
                    { "action", "OrderQuery" },
                    { "msgId", "msg"+treq },
                    { "termSn", TermSn },
                    { "tranCode", isret?"2867":"2860" },
                    { "tranType", GetTranType(tp) },
                    { "effectiveTime", treq },
                    { "merOrderId", masterid }
                };
                string datastr = Newtonsoft.Json.JsonConvert.SerializeObject(body);
                string sign = ComputeHash(datastr + Key, true);
                WebHeaderCollection headers = new WebHeaderCollection
                {
                    {"sign",sign }
                };
                Func.WriteLog("工行查询请求：" + datastr);
                String res = HttpHelper.post(Url, datastr, headers);
                Func.WriteLog("工行查询返回：" + res);
                var resj = JsonMapper.ToObject(res);
                // retCode is checked before resultCode, and a missing field is not treated as
                // failure, so a reply with neither field counts as success.
                if (Func.HasJsonVal(resj, "retCode") && Func.GetJsonVal(resj, "retCode") != "00")
                    Out.error = "查询失败：" + Func.GetJsonVal(resj, "retCode") + " - " + Func.GetJsonVal(resj, "retMsg");
                else if (Func.HasJsonVal(resj, "resultCode") && Func.GetJsonVal(resj, "resultCode") != "00")
                    Out.error = "查询失败：" + Func.GetJsonVal(resj, "resultCode") + " - " + Func.GetJsonVal(resj, "resultMsg");
                else
                {
                    // Packs the result as amt,trType-orderId-termNo-referNo-trDate; the part after
                    // the comma holds the five dash-separated fields Refund reads from origOrder,
                    // in the same order.
                    Out.scale = Func.GetJsonVal(resj, "amt") + "," 
                        + Func.GetJsonVal(resj, "trType") + "-"
                        + Func.GetJsonVal(resj, "orderId") + "-"
                        + Func.GetJsonVal(resj, "termNo") + "-"
                        + Func.GetJsonVal(resj, "referNo") + "-"
                        + Func.GetJsonVal(resj, "trDate");
                    Out.success = true;
                }
            }
            catch (Exception ex)
            {
                Out.error = ex.Message;
            }
            return Out;
        }
        public JsonOut Refund(string origOrder, string masterid, decimal famt) {
            JsonOut Out = new JsonOut();
            try
            {
                string treq = DateTime.Now.ToString("yyyyMMddHHmmss");
                // origOrder needs at least five dash-separated parts; with fewer, indexing arr
                // throws and the exception text becomes Out.error.
                string[] arr = origOrder.Split('-');
                Hashtable body = new Hashtable
                {
                    { "action", "Trans" },
                    { "msgId", "msg"+treq },
                    { "termSn", TermSn },
                    { "tranCode", "2867" },
                    { "merOrderId", masterid },
                    { "amt", famt.ToString() },
                    { "refundType", arr[0] },
                    { "oriOrderId", arr[1] },
                    { "oriTermNo", arr[2] },
                    { "oriReferNo", arr[3] },
                    { "oriTrDate", arr[4] }
                };
                Hashtable detail = new Hashtable
                {
                    { "orderEmployeeNo", Emp  },
                    { "orderEmployeeName", EmpName }
                };
                body.Add("merDetails", detail);
                string datastr = Newtonsoft.Json.JsonConvert.SerializeObject(body);
                string sign = ComputeHash(datastr + Key, true);
                WebHeaderCollection headers = new WebHeaderCollection
                {
                    {"sign",sign }
                };
                Func.WriteLog("工行退款请求：" + datastr);
                String res = HttpHelper.post(Url, datastr, headers);
                Func.WriteLog("工行退款返回：" + res);
                var resj = JsonMapper.ToObject(res);
                if (Func.GetJsonVal(resj, "retCode") != "00") Out.error = "退款失败：代码 " + Func.GetJsonVal(resj, "retCode");
                else Out.success = true;
            }
            catch (Exception ex)
            {
                Out.error = ex.Message;
            }
            return Out;
        }
        public string RefundQuery(string orig, decimal origamt, string masterid, decimal famt, ref string data) {
            return "";
        }
        /// <summary>
        /// Returns the MD5 of the UTF-8 bytes as 32 hex characters, upper or lower case by toUpper;
        /// null input returns null.
        /// </summary>
        public static string ComputeHash(string sourceText, bool toUpper)
        {
            if (sourceText == null)
                return null;

            StringBuilder builder = new StringBuilder();
            using (MD5 md5 = new MD5CryptoServiceProvider())
            {
                byte[] buffer = md5.ComputeHash(Encoding.UTF8.GetBytes(sourceText));

                if (toUpper)
                {
                    for (int i = 0; i < buffer.Length; i++)
                        builder.Append(buffer[i].ToString("X2"));
                }
                else
                {
                    for (int i = 0; i < buffer.Length; i++)
                        builder.Append(buffer[i].ToString("x2"));
                }
            }
            return builder.ToString();
        }
        public class HttpHelper
        {
            /// <summary>
            /// Posts UTF-8 JSON and returns the response body as text; a non-success HTTP status or
            /// the 20-second timeout surfaces as an exception, which Pay, Query and Refund turn
            /// into error text.
            /// </summary>
            public static string post(string url, string data, WebHeaderCollection headers = null)
            {
                // This setting is process-wide, so it also applies to other HTTP connections the
                // application opens afterwards.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12; //适用于.NET4.5
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                if (headers != null)
                {
                    req.Headers = headers;
                }
                req.ContentType = "application/json";
                req.Method = "POST";
                req.Timeout = 20000;
                byte[] bData = Encoding.UTF8.GetBytes(data);
                // Length is the UTF-8 byte count, not the character count, since Chinese text
                // takes several bytes per character.
                req.ContentLength = bData.Length;
                using (Stream reqStream = req.GetRequestStream()) { reqStream.Write(bData, 0, bData.Length); reqStream.Close(); }

                HttpWebResponse res = (HttpWebResponse)req.GetResponse();
                StreamReader sr = new StreamReader(res.GetResponseStream());
                string backstr = sr.ReadToEnd();
                res.Close(); sr.Close();
                req.Abort(); res.Close();
                return backstr;
            }
            /// <summary>
            /// Same flow as post, but with a caller-chosen content type and no custom headers.
            /// </summary>
            public static string PostData(string url, string data, string contentType = "application/x-www-form-urlencoded; charset=UTF-8")
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12; //适用于.NET4.5
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.ContentType = contentType;
                req.Method = "POST";
                req.Timeout = 20000;
                byte[] bData = Encoding.UTF8.GetBytes(data);
                req.ContentLength = bData.Length;
                using (Stream reqStream = req.GetRequestStream()) { reqStream.Write(bData, 0, bData.Length); reqStream.Close(); }

                HttpWebResponse res = (HttpWebResponse)req.GetResponse();
                StreamReader sr = new StreamReader(res.GetResponseStream());
                string backstr = sr.ReadToEnd();
                res.Close(); sr.Close();
                req.Abort(); res.Close();
                return backstr;
            }
        }
    }
}
