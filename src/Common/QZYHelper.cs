/*
 * A client for a remote member and coupon HTTP API. Configuration (Url, AppId, AppSecret, CID)
 * comes from a data row, either passed in or looked up by CID. Each business method fills a
 * parameter dictionary. Call then adds ak, timestamp and method, signs all fields with CreateSign,
 * form-encodes them and sends them through Post. The JSON reply is parsed into qzy_baseout, whose
 * content is parsed a second time into qzy_vip or qzy_coupon. Errors while setting up are logged
 * through the shared static DB provider rather than thrown.
 */
using System;
using System.Data;
using System.Net;
using System.Text;
using System.IO;
using System.Collections.Generic;
using Normetro.Frame.WinUI;
using System.Collections;
using System.Web;
using Newtonsoft.Json;
using System.Security.Cryptography;

namespace Normetro.Frame.Common
{
    public class QZYHelper
    {
        public int CID;
        public string Url;
        public string AppId;
        public string AppSecret;
        static IDataProvider db;
        /// <summary>
        /// If the query or the row access fails, the error is logged and Url, AppId and AppSecret
        /// stay null.
        /// </summary>
        public QZYHelper(int cid)
        {
            try
            {
                CID = cid;
                DataSet ds = DB.ExecuteDataSet("SysParm_GetQZY", cid);
                Init(ds.Tables[0].Rows[0]);
            }
            catch (Exception ex)
            {
                Logger("创建齐著云接口实例", ex.Message);
            }
        }
        public QZYHelper(DataRow dr)
        {
            Init(dr);
        }
        /// <summary>
        /// Expects columns in the order Url, AppId, AppSecret, CID.
        /// </summary>
        void Init(DataRow dr)
        {
            try
            {
                Url = Func.ConvertStr(dr[0]);
                AppId = Func.ConvertStr(dr[1]);
                AppSecret = Func.ConvertStr(dr[2]);
                CID = Func.ConvertInt(dr[3]);
            }
            catch (Exception ex)
            {
                Logger("创建齐著云接口实例", ex.Message);
            }
        }
        /// <summary>
        /// 刷卡获取手机号
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public string getPonts(string code)
        {
            // Returns the member's mobile number when status is 1. Returns an empty string for any
            // other status or any exception, so an empty result covers both cases.
            try
            {
                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic.Add("vip_code", code);
                string json = Call("getPonts", dic);
                qzy_baseout resultObject = Call<qzy_baseout>(json);
                if (resultObject.status == 1)
                {
                    qzy_vip vip = resultObject.getVip();
                    return Func.ConvertStr(vip.vip_mobile);
                }
                else
                {
                    return "";
                }
            }
            catch (Exception)
            {
                return "";
            }
        }
        /// <summary>
        /// 刷券
        /// </summary>
        /// <param name="code"></param>
        /// <param name="mobil"></param>
        /// <returns></returns>
        public string getCouponInfo(string code, string mobil)
        {
            try
            {
                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic.Add("coupons_code", code);
                dic.Add("vipcode", mobil);
                // is_mobile 1 is sent alongside vipcode, which carries mobil.
                dic.Add("is_mobile", 1);
                string json = Call("getCouponInfo", dic);
                qzy_baseout resultObject = Call<qzy_baseout>(json);
                if (resultObject.status == 1)
                {
                    qzy_coupon coupon = resultObject.getCoupon();
                    // The amount uses format "0.##": 50 shows as "50" and 50.50 as "50.5". Any
                    // other status returns the server's msg and an exception returns its message,
                    // so a caller can tell success only from the returned text.
                    return "有效：面值【" + coupon.coupons_amt.ToString("0.##") + "】," + code + "," + Func.Round(coupon.coupons_amt);
                }
                else
                {
                    return resultObject.msg;
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        #region 调接口
        public static T Call<T>(string json)
        {
            // Parses the reply into the type requested by the caller. qzy_baseout uses it again on
            // its content.
            return JsonConvert.DeserializeObject<T>(json);
        }
        /// <summary>
        /// 业务请求
        /// </summary>
        /// <param name="method">方法名称</param>
        /// <param name="dicContent">业务参数</param>
        /// <returns></returns>
        public string Call(string method, Dictionary<string, object> dicContent)
        {
            try
            {
                // ak, timestamp (local time, second precision) and method are added first.
                // Business keys are lowercased as they are added, so a key that matches one of
                // these or another lowercased key throws ArgumentException, which is rewrapped
                // below.
                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic.Add("ak", AppId);
                dic.Add("timestamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                dic.Add("method", method);
                foreach (var item in dicContent)
                {
                    dic.Add(item.Key.ToLower(), item.Value);
                }
                // The sign covers every field added so far, with raw values, before sign itself is
                // added. Only the wire form below is URL-encoded.
                dic.Add("sign", CreateSign(dic));
                StringBuilder sb = new StringBuilder();
                foreach (var item in dic)
                    sb.Append(item.Key + "=").Append(HttpUtility.UrlEncode((item.Value ?? string.Empty).ToString(), Encoding.UTF8) + "&");
                // Drops the trailing "&". The dictionary always holds at least ak, timestamp,
                // method and sign.
                sb.Remove(sb.Length - 1, 1);
                string result = Post(sb.ToString());
                return result;
            }
            catch (Exception ex) { throw new Exception("调用齐著云接口失败：" + ex.Message); }
        }
        /// <summary>
        /// MD5加密
        /// </summary>
        /// <param name="param">参数</param>
        /// <returns></returns>
        public string CreateSign(Dictionary<string, object> param)
        {
            //用SortedList对参数执行一次ASCII排序
            SortedList<string, object> list = new SortedList<string, object>(param); ;
            // Keys are ordered by SortedList's default string comparer and joined as key=value
            // with "&", then AppSecret is appended. For example, {method=m, ak=A} becomes
            // "ak=A&method=m" + AppSecret, which is MD5-hashed and upper-cased.
            StringBuilder strbf = new StringBuilder();
            foreach (KeyValuePair<string, object> kv in list)
            {
                strbf.Append(kv.Key + "=").Append(kv.Value + "&");
            }
            strbf.Remove(strbf.Length - 1, 1);
            strbf.Append(AppSecret);
            string content = strbf.ToString();
            return MD5Encode(content).ToUpper();
        }

        /// <summary>
        /// MD5签名
        /// </summary>
        /// <param name="signContent">签名参数</param>
        /// <returns></returns>
        public string MD5Encode(string signContent)
        {
            string sign_val = "";
            try
            {
                // Produces 32 lowercase hex characters; on an exception it returns an empty string
                // after writing to the console.
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                byte[] result = md5.ComputeHash(Encoding.UTF8.GetBytes(signContent));
                sign_val = BitConverter.ToString(result);
                sign_val = sign_val.Replace("-", "").ToLower();
            }
            catch (Exception ex)
            {
                Console.WriteLine("MD5 sign Error！" + ex.Message);
            }
            return sign_val;
        }

        /// <summary>
        /// 模拟HTTP POST请求
        /// </summary>
        /// <param name="content">发送内容</param>
        /// <returns></returns>
        public string Post(string content)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
            // Turning off Expect100Continue sends the body without first waiting for an HTTP 100
            // reply. The timeout is 300000 ms, which is five minutes.
            request.ServicePoint.Expect100Continue = false;
            request.Method = "POST";
            request.UserAgent = "Top4Net";
            request.Timeout = 300000;
            request.Headers.Add(HttpRequestHeader.AcceptCharset, "utf-8");

            request.ContentType = "application/x-www-form-urlencoded;charset=utf-8";
            byte[] postData = Encoding.UTF8.GetBytes(content);
            Stream requestStream = request.GetRequestStream();
            requestStream.Write(postData, 0, postData.Length);
            requestStream.Close();

            HttpWebResponse response = (HttpWebResponse)request.GetResponse();

            // The reply is decoded with the charset the server declares, or UTF-8 when none is
            // given.
            Encoding encoding = Encoding.GetEncoding(string.IsNullOrEmpty(response.CharacterSet) ? "utf-8" : response.CharacterSet);
            StreamReader reader = new StreamReader(response.GetResponseStream(), encoding);
            string retString = reader.ReadToEnd().Trim();
            reader.Close();

            return retString;
        }
        #endregion
        public void Logger(string action, string masterid)
        {
            // Writes one syslog_add row holding CID, the fixed code 738, the action, and the text
            // passed as masterid (callers pass error messages).
            QZYHelper.DB.ExecuteNonQuery("syslog_add", CID, 738, action, masterid, Func.MachineName);
        }
        /// <summary>
        /// Static and shared by all instances. On first use it takes Func.UI.DB unless a provider
        /// was assigned through the setter.
        /// </summary>
        public static IDataProvider DB { get { if (db == null) db = Func.UI.DB; return db; } set { db = value; } }
    }
    /// <summary>
    /// content is kept as a loosely typed object. getCoupon and getVip turn it back into JSON text
    /// with ToString and parse it again, so a null content throws, and the callers above catch
    /// that.
    /// </summary>
    public class qzy_baseout
    {
        public int status;
        public object content;
        public string msg;
        public override string ToString()
        {
            return Func.Serialize(this);
        }

        public qzy_coupon getCoupon()
        {
            return QZYHelper.Call<qzy_coupon>(content.ToString());
        }

        public qzy_vip getVip()
        {
            return QZYHelper.Call<qzy_vip>(content.ToString());
        }
    }

    /// <summary>
    /// Fields are filled from the reply's JSON keys by name.
    /// </summary>
    public class qzy_coupon
    {
        public int is_active;
        public object begin_datetime;
        public string end_datetime;
        public string use_time;
        public decimal coupons_amt;
        public string coupons_type;
    }

    public class qzy_vip
    {
        public string vip_code;
        public string vip_mobile;
        public string dis_name;
        public string vip_name;
    }
}
