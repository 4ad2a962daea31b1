/*
 * Holds one store's split-payment settings and makes the signed, encrypted form POSTs for terminal
 * registration, scan payment, order query, refund and refund query. The database-backed
 * constructor reads the settings row and then loads the private key from the file path that row
 * names, so every request method needs a fully loaded instance. Each public request method builds
 * a small business JSON and hands it to doRequest. doRequest AES-encrypts the JSON, RSA-encrypts
 * the AES key as the token, signs the sorted parameters, posts them through PostData and decrypts
 * the reply. The ref buffer parameter returns the plain request text to the caller.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System.Net;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web;

namespace Normetro.Frame.Common
{
    /// <summary>
    /// 通联分账配置
    /// </summary>
    public class Vsp2PayConfig
    {
        private const string DefaultUserAgent = @"Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; SV1; .NET CLR 1.1.4322; .NET CLR 2.0.50727)";
        public string APPID;
        /// <summary>
        /// The UTF-8 bytes of this text are the AES key for request payloads, and the same text is
        /// RSA-encrypted into the token field on every request.
        /// </summary>
        public string AESKEY;
        public string CUSID;
        /// <summary>
        /// Filled by LoadCert from the certificate file's contents; it must be Base64 text, because
        /// doRequest decodes it with Convert.FromBase64String and it is also the signing key.
        /// </summary>
        public string PRIKEY;
        /// <summary>
        /// Used only to encrypt the AES key text into the request token.
        /// </summary>
        public string PUBKEY;
        public string STORE; //收款商家ID，来自收支定义
        public string STOREID;//支付主体门店ID，来自组织编码
        public string MEMO; //不用
        public string API_URL; //请求路径
        public string VSPTERMINFO; //终端信息
        public string ORGID;
        public Vsp2PayConfig()
        {
        }
       
        /// <summary>
        /// 取结算方式配置
        /// </summary>
        /// <param name="db"></param>
        /// <param name="storeId"></param>
        /// <param name="iswsc"></param>
        public Vsp2PayConfig(IDataProvider db, int storeId, bool iswsc,bool isClent = false)
        {
            // STOREID is set before the row is read, so it keeps the caller's store id even if
            // loading fails; pay later sends it as shopCode.
            STOREID = storeId.ToString();
            DataRow dr1 = db.ExecuteDataRow("GETEPAY_VSP2", storeId);

            // LoadData must run before LoadCert, because LoadCert reads the cert_path that
            // LoadData fills in.
            LoadData(dr1);

            LoadCert(db, isClent);

        }
        /// <summary>
        /// 读取数据
        /// </summary>
        /// <param name="dr"></param>
        public void LoadData(DataRow dr)
        {
            // The first four columns are read by position, so the stored procedure's column order
            // is part of the contract: app id, public key, AES key, API URL.
            this.APPID = Func.ConvertStr(dr[0]);
            this.PUBKEY = Func.ConvertStr(dr[1]);
            this.AESKEY = Func.ConvertStr(dr[2]);
            this.API_URL = Func.ConvertStr(dr[3]);
            // cert_path and STORE are read by column name and must exist in the row; VSPTERMINFO
            // is optional and stays null when its column is absent.
            this.cert_path = Func.ConvertStr(dr["cert_path"]);
            this.STORE = Func.ConvertStr(dr["STORE"]);
            if (dr.Table.Columns.Contains("VSPTERMINFO")) VSPTERMINFO = Func.ConvertStr(dr["VSPTERMINFO"]);
        }
        /// <summary>
        /// 读取证书内容
        /// </summary>
        /// <param name="db"></param>
        /// <param name="isClient"></param>
        public void LoadCert(IDataProvider db, bool isClient)
        {
            try
            {
                // An empty path throws here only to reach the catch below, so a missing path, an
                // unreadable file and a missing HttpContext all surface as the same upload-the-key
                // message.
                if (string.IsNullOrEmpty(cert_path)) throw new Exception("NoCert");
                if (isClient)
                {
                    // In client mode the key file is fetched from the data provider's POST server
                    // base address joined with the stored path.
                    PRIKEY = Func.GetFileUrl(db.POSTURLServer + cert_path);
                }
                else
                {
                    // In server mode the stored path is appended to the web application's physical
                    // root plus "/Server", which needs a live HttpContext.
                    PRIKEY = Func.ReadFile(System.Web.HttpContext.Current.Request.PhysicalApplicationPath + "/Server" + cert_path);
                }
            }
            catch
            {
                Func.ThrowExp("【通联分账】缺少证书，请到收支类型定义中上传私钥文件！");
            }
        }
        /// <summary>
        /// Defaults to empty, so calling LoadCert on an instance built with the parameterless
        /// constructor always ends in the missing-certificate error.
        /// </summary>
        private string cert_path = "";
        /// <summary>
        /// 添加终端
        /// </summary>
        /// <returns></returns>
        public string addTerm(string termNo, string termAddress,string shopid, ref string buffer)
        {
            JObject json = new JObject();
            json.Add("termNo", termNo);
            // The device, operation and state codes are fixed; only the terminal number, address
            // and shop id vary per call.
            json.Add("deviceType", "11");
            json.Add("operationType", "00");
            json.Add("termState", "00");
            json.Add("termAddress", termAddress);
            json.Add("shopId", shopid);
            return doRequest(json, "addTerm", ref buffer);
        }

        /// <summary>
        /// 支付
        /// </summary>
        /// <param name="trxamt"></param>
        /// <param name="reqsn"></param>
        /// <param name="authcode"></param>
        /// <returns></returns>
        public string pay(string trxamt, string reqsn, string authcode, string body,ref string buffer)
        {
            JObject json = new JObject();
            json.Add("amount", trxamt);
            json.Add("reqOrderNo", reqsn);
            json.Add("authcode", authcode);
            json.Add("shopCode", STOREID);
            // termInfo is null when the settings row had no VSPTERMINFO column.
            json.Add("termInfo", VSPTERMINFO);
            return doRequest(json, "scanQrPay", ref buffer);
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="reqsn"></param>
        /// <returns></returns>
        public string query(string reqsn,ref string buffer)
        {
            JObject json = new JObject();
            json.Add("reqOrderNo", reqsn);
            return doRequest(json, "orderQuery",ref buffer);
        }

        /// <summary>
        /// 退款
        /// </summary>
        /// <param name="reqsn"></param>
        /// <param name="orig"></param>
        /// <param name="amount"></param>
        /// <returns></returns>
        public string refund(string reqsn,string orig,string amount,ref string buffer)
        {
            JObject json = new JObject();
            json.Add("reqRefundNo", reqsn);
            json.Add("reqOrderNo", orig);
            json.Add("amount", amount);
            return doRequest(json, "refund",ref buffer);
        }
        /// <summary>
        /// 退款查询
        /// </summary>
        /// <param name="reqsn"></param>
        /// <returns></returns>
        public string refundQuery(string reqsn, ref string buffer)
        {
            JObject json = new JObject();
            json.Add("reqRefundNo", reqsn);
            return doRequest(json, "refundQuery.v2", ref buffer);
            
        }

        /// <summary>
        /// 执行请求
        /// </summary>
        /// <param name="biz"></param>
        /// <param name="act"></param>
        /// <returns></returns>
        private string doRequest(JObject biz, string act,ref string buffer)
        {
            var time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            //时间戳，交易请求到达收银系统的秒级时间
            var timestamp = (long)(DateTime.Now - new DateTime(1970, 1, 1)).TotalSeconds;
            //业务数据JSON串
            var bizContent = biz.ToString();
            // buffer first holds the plain business JSON; the encoded request string is appended
            // to it later with no separator.
            buffer = bizContent;
            //对业务数据使用AES密钥加密
            string bizContent_enWithAES = AES_Encrypt(bizContent);
            //对AES密钥加密
            string token_enWithRsa = RSA_Encrypt(AESKEY);
            //公用请求参数
            JObject reqData = new JObject();
            reqData.Add("appId", APPID);
            reqData.Add("bizContent", bizContent_enWithAES);
            reqData.Add("charset", "UTF-8");
            reqData.Add("format", "JSON");
            reqData.Add("method", "allinpay.shopoint.orderService." + act);
            reqData.Add("timestamp", time);
            reqData.Add("token", token_enWithRsa);
            reqData.Add("version", "1.0");
            reqData.Add("reqSeq", timestamp.ToString());
            reqData.Add("respSeq", timestamp.ToString());
            var reqStr = reqData.ToString();
            //遍历reqData中所有参数，根据ASSIC码升序排序
            List<JProperty> propertiesList = reqData.Properties().ToList();
            // For these keys the sort gives appId, bizContent, charset, format, method, reqSeq,
            // respSeq, timestamp, token, version, and the signature is computed over that order.
            propertiesList.Sort(delegate (JProperty x, JProperty y) { return x.Name.CompareTo(y.Name); });
            JObject sortedJObject = new JObject(propertiesList);
            //拼接URL，生成签名原串
            string tmp = "";
            foreach (var item in sortedJObject)
            {
                // Values go into the signature source as raw text, not URL-escaped; the trailing
                // ampersand is removed right after the loop.
                tmp += item.Key + "=" + item.Value.ToString() + "&";
            }
            tmp = tmp.Substring(0, tmp.Length - 1);
            //对签名原串进行签名
            string signature = RSA2_Sign(tmp);
            // sign and signType are added after signing, so they are not part of the signed text
            // and come last in the posted body.
            sortedJObject.Add("sign", signature);
            sortedJObject.Add("signType", "RSA2");
            //拼接URL，生成请求串
            tmp = "";
            foreach (var item in sortedJObject)
            {
                // Only the values are escaped in this pass; the keys are plain identifiers and are
                // written unchanged.
                var str2 = Uri.EscapeDataString(item.Value.ToString());
                tmp = tmp + item.Key + "=" + str2 + "&";
            }
            tmp = tmp.Substring(0, tmp.Length - 1);
            var url = API_URL;
            //发送请求
            buffer = buffer + tmp; //debug info
            string result = PostData(url, tmp, "application/x-www-form-urlencoded; charset=UTF-8");
            // A reply that is not JSON throws here; PostData has already thrown for an HTTP error
            // status.
            JObject resJson = JObject.Parse(result.ToString());

            ////对resMsg中的token使用商户私钥解密,得到AES密钥
            var resMsg = resJson["bizContent"].ToString();

            string resText;
            // A bizContent that is already JSON, such as a plain reply, is returned as is;
            // otherwise it is treated as Base64 AES ciphertext whose key comes from the reply
            // token.
            if (Func.IsJson(resMsg)) resText = resMsg; else
            {
                var resToken = resJson["token"].ToString();
                // The reply token is decrypted with the merchant private key to give the raw AES
                // key bytes for this response.
                byte[] data = CryptoHelper.DecryptWithPrivateKey(Convert.FromBase64String(PRIKEY), Convert.FromBase64String(resToken), "RSA/ECB/PKCS1Padding");
                ////对resMsg使用AES密钥解密，得到响应报文号
                string deStr = AES_Decrypt(resMsg, data);
                // Zero padding is not removed on decryption, so the trailing NUL characters are
                // trimmed here before the JSON is returned.
                resText = deStr.TrimEnd('\0');
            }
            return resText;
        }

        /// <summary>
        /// 执行POST请求
        /// </summary>
        /// <param name="url"></param>
        /// <param name="data"></param>
        /// <param name="contentType"></param>
        /// <returns></returns>
        public static string PostData(string url, string data, string contentType = "application/x-www-form-urlencoded; charset=UTF-8")
        {
            //第一行代码，设置使用TLS1.2
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            // This sets the process-wide security protocol to TLS 1.2, not just this request's.
            System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
            request.ContentType = contentType;
            request.Method = "POST";
            // The timeout is 20000 ms, so an unanswered call throws after 20 seconds.
            request.Timeout = 20000;
            byte[] btBodys = System.Text.Encoding.UTF8.GetBytes(data);
            // ContentLength is the UTF-8 byte count, not the character count; for example, a body
            // with 10 three-byte Chinese characters is 30 bytes.
            request.ContentLength = btBodys.Length;
            System.IO.Stream stream = request.GetRequestStream();
            stream.Write(btBodys, 0, btBodys.Length);
            stream.Close();
            // GetResponse throws a WebException for non-success HTTP statuses, so callers of
            // doRequest see an exception instead of an error body.
            System.Net.HttpWebResponse rsp = (System.Net.HttpWebResponse)request.GetResponse();
            var streamReader = new StreamReader(rsp.GetResponseStream());
            string result = streamReader.ReadToEnd();
            //返回结果网页（html）代码
            rsp.Close();
            streamReader.Close();
            request.Abort();
            rsp.Close();
            return result;
        }


        /// <summary>
        /// RSA私钥进行签名
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private string RSA2_Sign(string str)
        {
            // The private key text loaded by LoadCert is passed to the signing helper together
            // with the UTF-8 charset also sent in the request.
            return SignHelper2.Sign(str, PRIKEY, "UTF-8");
        }
        /// <summary>
        /// RSA公钥加密
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private string RSA_Encrypt(string str)
        {
            byte[] data = Encoding.GetEncoding("UTF-8").GetBytes(str);
            // The result becomes the request token, which lets the server recover the AES key used
            // for bizContent.
            return CryptoHelper.EncryptWithPublicKey(PUBKEY, data, "RSA/ECB/PKCS1Padding");
        }

        /// <summary>
        /// RSA私钥解密
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private string RSA_Decrypt(string str)
        {
            // Decrypts a string with the merchant private key.
            return CryptoHelper.DecryptWithPrivateKey(PRIKEY, str, "UTF-8", "RSA/ECB/PKCS1Padding");
        }
        /// <summary>
        /// AES加密
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private string AES_Encrypt(string str)
        {
            try
            {
                //指定Aes秘钥--要确保两侧的密钥一致 同时密钥不能包含中文
                byte[] aesKey = Encoding.GetEncoding("UTF-8").GetBytes(AESKEY);
                byte[] bytes_ = Encoding.UTF8.GetBytes(str);
                RijndaelManaged rDel = new RijndaelManaged();
                // RijndaelManaged accepts only 16, 24 or 32 byte keys, so AESKEY must encode to
                // exactly one of those lengths in UTF-8; any other length throws and the method
                // returns null.
                rDel.Key = aesKey;
                rDel.Mode = CipherMode.ECB;
                // With zero padding and the default 128-bit block, a 20-byte JSON is padded with
                // 12 zero bytes to 32 bytes before encryption.
                rDel.Padding = PaddingMode.Zeros;
                //transform用于加解密
                ICryptoTransform cTransform = rDel.CreateEncryptor();
                //resultArray经过AES加密整个操作完成
                byte[] resultArray = cTransform.TransformFinalBlock(bytes_, 0, bytes_.Length);

                return Convert.ToBase64String(resultArray, 0, resultArray.Length);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// AES解密
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private string AES_Decrypt(string str, byte[] newKey = null)
        {
            try
            {
                byte[] aesKey = Encoding.GetEncoding("UTF-8").GetBytes(AESKEY);
                // A per-response key decrypted from the reply token replaces the configured AES
                // key when one is given.
                if (newKey != null) aesKey = newKey;
                //指定Aes秘钥
                byte[] bytes_ = Convert.FromBase64String(str);

                //进行AES解密
                RijndaelManaged rDel = new RijndaelManaged();

                rDel.Key = aesKey;
                rDel.Mode = CipherMode.ECB;
                rDel.Padding = PaddingMode.Zeros;
                ICryptoTransform cTransform = rDel.CreateDecryptor();

                // Invalid Base64 or a bad key length lands in the catch and yields null, which
                // doRequest then tries to trim.
                byte[] resultArray = cTransform.TransformFinalBlock(bytes_, 0, bytes_.Length);

                return Encoding.UTF8.GetString(resultArray);
            }
            catch (Exception)
            {
                return null;
            }
        }

    }
}
