/*
 * Wraps calls to WeChat's HTTP APIs for one account: it fetches and caches the account's access
 * token, exchanges OAuth codes for user data, sends mass messages, and decrypts AES-encrypted user
 * payloads. An instance is built from stored settings, either a procedure row looked up by code or
 * system variables for a company ID. GetAppToken refreshes the token only when it is blank or
 * expired, and writes the new value back to the database. The static WxSend overloads read queued
 * send records and their recipient openids, post one message per filled content field, and record
 * the outcome as a status on the send row. All database work goes through the lazily created
 * static DB provider.
 */
using System;
using System.Data;
using System.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Net;
using System.Text;
using System.Security.Cryptography;
using Newtonsoft.Json;
using LitJson;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
    //微信有关业务接口
    public class WXHelper
    {
        /// <summary>
        /// Endpoint prefixes for sending messages; callers append an access token directly after
        /// the trailing '='.
        /// </summary>
        public static string TEMPSEND = "https://api.weixin.qq.com/cgi-bin/message/template/send?access_token=";

        public static string MASSSEND = "https://api.weixin.qq.com/cgi-bin/message/mass/send?access_token=";

        public static string NEWSSEND = "https://api.weixin.qq.com/cgi-bin/message/custom/send?access_token=";

        public static string MITEMPSEND = "https://api.weixin.qq.com/cgi-bin/message/subscribe/send?access_token=";

        /// <summary>
        /// Format template whose three placeholders are filled in order: app id, secret and the
        /// login code.
        /// </summary>
        public static string JSCODE = "https://api.weixin.qq.com/sns/jscode2session?appid={0}&secret={1}&js_code={2}&grant_type=authorization_code";

        public static string QYJSCODE = "https://qyapi.weixin.qq.com/cgi-bin/miniprogram/jscode2session?access_token={0}&js_code={1}&grant_type=authorization_code";

        /// <summary>
        /// Per-account state: the credentials plus the cached token and its expiry, which
        /// GetAppToken reads and replaces.
        /// </summary>
        public int CID;
        public string AppId;
        public string AppSecret;
        public string AppToken;
        public DateTime apptoken_expires;
        public class OthToken
        {
            public string access_token;
            public int exptime;
        }
        public WXHelper(string ccode)
        {
            // Columns are read by position, so the procedure must return id, app id, secret, token
            // and expiry in that order.
            DataRow dr = DB.ExecuteDataRow("SysParm_GetWX", ccode);
            CID = Func.ConvertInt(dr[0]);
            AppId = Func.ConvertStr(dr[1]);
            AppSecret = Func.ConvertStr(dr[2]);
            AppToken = Func.ConvertStr(dr[3]);
            apptoken_expires = Func.ConvertDate(dr[4]);
        }
        public WXHelper(int cid)
        {

            // Each requested variable is read from its own row, so rows 0 to 3 must come back in
            // the same order as the ids in the list.
            var dt = DB.GetSysVars("3600,3601,3602,3603", cid);
            CID = cid;
            AppId = Func.ConvertStr(dt.Rows[0][0]);
            AppSecret = Func.ConvertStr(dt.Rows[1][0]);
            AppToken = Func.ConvertStr(dt.Rows[2][0]);
            apptoken_expires = Func.ConvertDate(dt.Rows[3][0]);
        }

        public string GetAppToken()
        {
            // A blank token or a past expiry triggers a refresh; otherwise the cached value is
            // returned without any network call.
            if (AppToken == "" || DateTime.Now > apptoken_expires)
            {
                try
                {
                    string s = GetWXJson("https://api.weixin.qq.com/cgi-bin/token?grant_type=client_credential&appid={0}&secret={1}", AppId, AppSecret);
                    wx_token wt = ParseFromJson<wx_token>(s);
                    // A reply without access_token becomes an exception carrying WeChat's errmsg;
                    // the catch below only logs it, so the previous token, possibly blank or
                    // expired, is still returned.
                    if (Func.IsNull(wt.access_token)) Func.ThrowExp(wt.errmsg);
                    AppToken = wt.access_token;
                    // For example, expires_in 7200 sets the expiry two hours from now, and that
                    // expiry is saved with the token so other instances can load it.
                    apptoken_expires = DateTime.Now.AddSeconds(wt.expires_in);
                    DB.ExecuteNonQuery("SysParm_SetWX", CID, AppToken, apptoken_expires.ToString("yyyy-MM-dd HH:mm:ss"));
                    Logger("获取微信令牌", AppToken);
                }
                catch(Exception e)
                {
                    Logger("获取微信令牌", e.Message);
                }
            }
            return AppToken;
        }
        public void Logger(string action, string masterid)
        {
            // Writes a system log row for this account; the second argument is stored as the log's
            // master id field, which here carries the token or an error text.
            DB.ExecuteNonQuery("syslog_add", CID, 977, action, masterid, Func.MachineName);
        }
        //获取微信令牌
        /// <summary>
        /// 返回实体
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public wx_authtoken GetAuthToken(string code)
        {
            // Exchanges a one-time OAuth code for a user access token and openid, deserialised
            // into wx_authtoken.
            string s = GetWXJson("https://api.weixin.qq.com/sns/oauth2/access_token?appid={0}&secret={1}&code={2}&grant_type=authorization_code",
                AppId, AppSecret, code);
            wx_authtoken ret = ParseFromJson<wx_authtoken>(s);
            return ret;
        }
        /// <summary>
        /// 返回Json
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public string GetAuthToken2(string code)
        {
            string s = GetWXJson("https://api.weixin.qq.com/sns/oauth2/access_token?appid={0}&secret={1}&code={2}&grant_type=authorization_code",
                AppId, AppSecret, code);
            return s;
        }
        //用微信令牌换取用户信息
        public wx_authuser GetAuthUser(wx_authtoken auth)
        {
            // Needs both values from a prior GetAuthToken call; the reply is requested in Chinese.
            string s = GetWXJson("https://api.weixin.qq.com/sns/userinfo?access_token={0}&openid={1}&lang=zh_CN",
                auth.access_token, auth.openid);
            wx_authuser user = ParseFromJson<wx_authuser>(s);

            // A missing openid means the reply was an error object; only errcode 40001 raises an
            // error, and any other error returns a user whose fields are null.
            if (user.openid == null)
            {
                wx_result result = ParseFromJson<wx_result>(s);
                if (result.errcode == 40001)
                {
                    Func.ThrowExp("令牌失效，请重新登陆！");
                }
            }

            return user;
        }

        public string GetJson<T>(T obj)
        {
            return JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// 解析
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="szJson"></param>
        /// <returns></returns>
        public static T ParseFromJson<T>(string szJson)
        {
            return JsonConvert.DeserializeObject<T>(szJson);
        }

        public static string GetWXJson(string url, params object[] args)
        {
            // Fills the template's placeholders positionally from args before doing the GET.
            return GetWXJson(string.Format(url, args));
        }
        /// <summary>
        /// Get获取微信接口数据
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string GetWXJson(string url)
        {
            WebClient client = new WebClient();
            client.Credentials = CredentialCache.DefaultCredentials;
            client.Encoding = System.Text.Encoding.UTF8;
            // The URL is passed through Func.WxUrl before downloading, and the body is decoded as
            // UTF-8.
            string reqText = client.DownloadString(Func.WxUrl(url));
            return reqText;
        }
        public static string GetJsonStr(Dictionary<string, string> jsonDict)
        {
            // Builds a flat JSON object with every value written as a string, e.g. {a:1,b:2}
            // becomes {"a":"1","b":"2"}; keys and values are inserted as they are, and an empty
            // dictionary yields {}.
            StringBuilder sb = new StringBuilder("{");
            int t = 0;
            foreach (KeyValuePair<string, string> kv in jsonDict)
            {
                // Only the last pair is written without a trailing comma, which t counts toward.
                if (t == jsonDict.Count - 1)
                    sb.Append(String.Format("\"{0}\":\"{1}\"", kv.Key, kv.Value));
                else
                    sb.Append(String.Format("\"{0}\":\"{1}\",", kv.Key, kv.Value));
                t += 1;
            }
            sb.Append("}");
            return sb.ToString();
        }

        /// <summary>
        /// 处理群发信息
        /// </summary>
        public static void WxSend(DateTime last, int autoId)
        {
            // Gets one token up front and reuses it for every pending send id that wxsend_getid
            // returns for the current company.
            string token = Func.GetAppToken();
            foreach (DataRow dr in DB.ExecuteDataTable("wxsend_getid", Func.UI.CID).Rows)
            {
                WxSend(Func.ConvertInt(dr[0]), token);
            }
        }
        /// <summary>
        /// 发送客服消息
        /// </summary>
        /// <param name="dp"></param>
        /// <param name="type"></param>
        /// <param name="media_id"></param>
        /// <param name="openid"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public static JsonData WxSend(IDataProvider dp, string type, string media_id, string openid,string token)
        {
            wx_sendmass send = new wx_sendmass();
            if(type=="mpnews")
            {
                send.msgtype = "mpnews";
                send.mpnews = new wx_sendnews();
                send.mpnews.media_id = media_id;
            }
            else if(type=="image")
            {
                send.msgtype = "image";
                send.images = new wx_sendimage();
                // For images, media_id may hold a comma-separated list that becomes several media
                // ids.
                send.images.media_ids = media_id.Split(',');
            }
            else
            {
                send.msgtype = "text";
                send.text = new wx_sendtext();
                send.text.content = media_id;
            }
            List<string> alist = new List<string>();
            // The single openid is added twice, so the touser list always has two entries.
            alist.Add(openid);alist.Add(openid);
            send.touser = alist.ToArray();
            string data = JsonHelper.GetJson<wx_sendmass>(send);
            string result = JsonHelper.PostHttp(MASSSEND + token, data);
            // WeChat's reply is returned as LitJson data, and the caller must check errcode
            // itself.
            return JsonMapper.ToObject(result);
        }
        public static bool WxSend(int id, string token)
        {
            return WxSend(DB, id, token);
        }
        /// <summary>
        /// 发送群发消息
        /// </summary>
        /// <param name="idlist"></param>
        /// <returns></returns>
        public static bool WxSend(IDataProvider dp, int id, string token)
        {
            // Table 0 holds the send record and table 1 its recipients; the record must exist, or
            // Rows[0] throws.
            DataSet ds = dp.ExecuteDataSetMT("wxsend_get", 2, id);
            DataRow dr = ds.Tables[0].Rows[0];
            // Any status above 2 marks the record as failed with status 8, skips sending and still
            // returns true.
            if (Func.ConvertInt(dr["status"]) > 2)
            {
                dp.ExecuteNonQueryStr("update wxsend set status=8, errmsg='状态未处理才能发送' where id=:1", id);
                return true;
            }
            // Each non-empty field is sent as a separate mass message, so a record with both
            // media_id and text posts twice; a later result overwrites the status set by an
            // earlier one.
            foreach (string fld in new string[] { "media_id", "img_id", "text" })
            {
                string no = Func.ConvertStr(dr[fld]);
                if (Func.IsNull(no)) continue;
                wx_sendmass send = new wx_sendmass();
                //如果是mpnews类型，通过一个图文消息群发，会使图文消息都有共同获赞。优化的方法是一次性上传多篇图文素材，获得多个图文消息id，用同一个分组或openid列表群发
                if (fld=="media_id")
                {
                    send.msgtype = "mpnews";
                    send.mpnews= new wx_sendnews();
                    send.mpnews.media_id = no;
                }
                else if (fld == "img_id")
                {
                    send.msgtype = "image";
                    send.images = new wx_sendimage();
                    send.images.media_ids = no.Split(',');
                }
                else
                {
                    send.msgtype = "text";
                    send.text = new wx_sendtext();
                    send.text.content = no;
                }
                List<string> alist = new List<string>();
                foreach (DataRow dr2 in ds.Tables[1].Rows)
                    alist.Add(dr2["openid"].ToString());
                // A one-recipient list is padded with a duplicate so the request always carries at
                // least two openids.
                if (alist.Count == 1) alist.Add(alist[0]);
                send.touser = alist.ToArray();
                string data = JsonHelper.GetJson<wx_sendmass>(send);
                string result= JsonHelper.PostHttp(MASSSEND+token, data);
                var lostr = JsonHelper.ParseFromJson<wx_result>(result);
                if (lostr.errcode == 0)
                {
                    // On success, every detail row is flagged as sent and the master record's
                    // status is set to 4.
                    dp.ExecuteNonQueryStr("update WXSendDt set IsSend=1 where MasterID=:1", id);
                    dp.ExecuteNonQueryStr("update WXSend set status=4 where ID=:1", id);
                }
                else {
                    // On failure, status becomes 8 and WeChat's errmsg is stored, cut to its first
                    // 200 characters.
                    dp.ExecuteNonQueryStr("update WXSend set status=8, ErrMsg=substr(:1,1,200) where ID=:2", lostr.errmsg, id);
                }
            }
            // Runs after all fields, whether each one succeeded or failed.
            dp.ExecuteNonQuery("WXSend_Done", id);
            return true;
        }


        public static string GetSmsUrl(int cid)
        {
            // The stored URL template has its [pwd] placeholder replaced by the decrypted password
            // from a second variable.
            return DB.GetSysVar(3625, cid).Replace("[pwd]", Func.Decrypt(DB.GetSysVar(3626, cid)));
        }

        /// <summary>
        /// Process-wide cache: the ConnType setting read on first access decides the provider for
        /// the rest of the process.
        /// </summary>
        static IDataProvider dp;
        public static IDataProvider DB
        {
            get
            {
                if (dp == null)
                {
                    if (ConfigurationManager.AppSettings["ConnType"] == "SqlServer") dp = new SqlServerProvider();
                    else if (ConfigurationManager.AppSettings["ConnType"] == "Oracle") dp = new OracleProvider();
                    else dp = Func.UI.DB;
                }
                return dp;
            }
        }

        /// <summary>  
        /// AES解密
        /// </summary>  
        /// <param name="encryptedData">微信用户的加密数据</param>  
        /// <param name="sessionKey">微信用户sessionKey</param>  
        /// <param name="iv">微信用户加密传送的iv，用于加密算法的初始向量</param>  
        /// <returns>解密后的明文数据</returns>  
        public static string DecryptData(string encryptedData, string sessionKey, string iv)
        {
            //iv 不移除会加号乱码
            iv = iv.Replace(" ", "+");
            // The same space-to-plus repair is applied to the key and the ciphertext before Base64
            // decoding, which throws FormatException on invalid input.
            sessionKey=sessionKey.Replace(" ", "+");
            encryptedData=encryptedData.Replace(" ","+");
            byte[] encryptedDataByte = Convert.FromBase64String(encryptedData);
            RijndaelManaged rijndaelCipher = new RijndaelManaged();
            // The decoded session key's length sets the AES key size, for example 16 bytes gives
            // AES-128.
            rijndaelCipher.Key = Convert.FromBase64String(sessionKey);
            rijndaelCipher.IV = Convert.FromBase64String(iv);

            rijndaelCipher.Mode = CipherMode.CBC;
            rijndaelCipher.Padding = PaddingMode.PKCS7;

            ICryptoTransform transform = rijndaelCipher.CreateDecryptor();
            // With CBC and PKCS7, a wrong key or IV usually fails the padding check here with a
            // CryptographicException instead of returning garbage.
            byte[] plainText = transform.TransformFinalBlock(encryptedDataByte, 0, encryptedDataByte.Length);
            string result = Encoding.UTF8.GetString(plainText);
            return result;
        }

    }
}
