/*
 * Builds, signs and posts form-encoded requests to a remote unified-order payment API, then checks
 * the signed JSON replies. The store constructor loads settings from a database row through
 * LoadData and then the private key through LoadCert, in that order. PRIKEY and PUBKEY must both
 * be set before any operation runs. Each operation starts from buildBasicParam, adds its own
 * fields, adds "sign" from signParam, and passes the map to doRequest. doRequest posts it, parses
 * the reply into a string map and returns it only if retcode is SUCCESS and validSign accepts the
 * reply; otherwise it throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Web.Security;
using System.Web.SessionState;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Web;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;

namespace Normetro.Frame.Common
{
    public class VspPayConfig
    {
        /// <summary>
        /// Sent as "version" by buildBasicParam on every request; addTerm overwrites it with "12"
        /// for that one call.
        /// </summary>
        public string APIVERSION = "11";
        private const string API_URL = "https://vsp.allinpay.com/apiweb/unitorder";
        private const string DefaultUserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; SV1; .NET CLR 1.1.4322; .NET CLR 2.0.50727)";

        /// <summary>
        /// Relative key path set by LoadData and read by LoadCert; when it is empty, LoadCert
        /// reports a missing key.
        /// </summary>
        private string cert_path = "";
        public string ORGID;
        public string APPID;
        public string CUSID;
        public string PRIKEY;
        public string PUBKEY;
        public string NOTIFY_URL;
        public string SUB_APPID;
        public string MEMO;
        public string STORE;
        public string VSPSTORE;
        public string VSPTERMINFO; 

        public VspPayConfig()
        {
        }

        /// <summary>
        /// LoadData must run before LoadCert because LoadCert reads the cert_path that LoadData
        /// sets. iswsc picks which stored procedure supplies the row, and isClent is passed on as
        /// LoadCert's isClient.
        /// </summary>
        public VspPayConfig(IDataProvider db,int storeId,bool iswsc,bool isClent = false)
        {
            DataRow dr = db.ExecuteDataRow(iswsc? "GetEPayWSC_VSP": "GETEPAY_VSP", storeId);
            LoadData(dr);
            LoadCert(db, isClent);
        }

        /// <summary>
        /// Columns 0 to 2 are read by position as CUSID, APPID and PUBKEY, so both procedures must
        /// return them in that order. cert_path, MEMO, STORE and SUB_APPID are read by name and
        /// must exist. VSPSTORE, VSPORGID and VSPTERMINFO are optional, and a missing column leaves
        /// its field unchanged.
        /// </summary>
        public void LoadData(DataRow dr)
        {
            CUSID = Func.ConvertStr(dr[0]);
			APPID = Func.ConvertStr(dr[1]);
			PUBKEY = Func.ConvertStr(dr[2]);
			cert_path = Func.ConvertStr(dr["cert_path"]);
			MEMO = Func.ConvertStr(dr["MEMO"]);
			STORE = Func.ConvertStr(dr["STORE"]);
            SUB_APPID = Func.ConvertStr(dr["SUB_APPID"]);
            if (dr.Table.Columns.Contains("VSPSTORE"))
                VSPSTORE = Func.ConvertStr(dr["VSPSTORE"]);
            // When set, ORGID makes buildBasicParam add "orgid" to every request.
            if (dr.Table.Columns.Contains("VSPORGID"))
                ORGID = Func.ConvertStr(dr["VSPORGID"]);
            if (dr.Table.Columns.Contains("VSPTERMINFO"))
                VSPTERMINFO = Func.ConvertStr(dr["VSPTERMINFO"]);
        }

        /// <summary>
        /// Either branch fills PRIKEY, which must hold Base64 key text because signParam decodes
        /// it. Any failure, including an empty cert_path, is caught and replaced by one
        /// Func.ThrowExp message asking for the key file to be uploaded, and the original exception
        /// is dropped.
        /// </summary>
        public void LoadCert(IDataProvider db, bool isClient)
        {
            try
            {
                if (string.IsNullOrEmpty(cert_path))
                    throw new Exception("NoCert");
                if (isClient)
                    PRIKEY = Func.GetFileUrl(db.POSTURLServer + cert_path);
                else
                    PRIKEY = Func.ReadFile(HttpContext.Current.Request.PhysicalApplicationPath + "/Server" + cert_path);
            }
            catch
            {
                Func.ThrowExp("【通联支付】缺少证书，请到系统中上传通联RSA私钥文件！");
            }
        }
        /**
         * 添加终端
         * 
         * @param termno
         * @param addr
         * @return param
         */
        public Dictionary<String, String> addTerm(String termno, String addr,ref string buffer)
        {
            // addTerm uses a full URL, so doRequest does not prefix API_URL.
            Dictionary<String, String> param = buildBasicParam();
            // The indexer is used because "version" is already in the map and Add would throw on a
            // duplicate key.
            param["version"] = "12";
            // Removed before signing, so randomstr is neither signed nor sent on this call.
            param.Remove("randomstr");
            param.Add("termno", termno);
            param.Add("devicetype", "11");
            param.Add("operation", "00");
            param.Add("termstate", "00");
            param.Add("termaddress", addr);
            param.Add("signtype", "RSA");
            // sign is always added last because signParam covers only the fields present at that
            // moment; a field added later would be sent unsigned.
            param.Add("sign", signParam(param));
            return doRequest(param, "https://vsp.allinpay.com/cusapi/merchantapi/addterm",ref buffer);
        }

        /**
         * 统一支付
         * 
         * @param trxamt
         * @param reqsn
         * @param remark
         * @param acct
         * @return
         */
        public Dictionary<String, String> pay(long trxamt, String reqsn, String remark, String acct)
        {
            // The amount is sent as the long's decimal text, and remark fills both "body" and
            // "remark". subbranch and terminfo are only added when the loaded fields hold a value.
            Dictionary<String, String> param = buildBasicParam();
            param.Add("trxamt", trxamt.ToString());
            param.Add("reqsn", reqsn);
            if (!Func.IsNull(VSPSTORE))
                param.Add("subbranch", VSPSTORE);
            if (!Func.IsNull(VSPTERMINFO))
                param.Add("terminfo", VSPTERMINFO);
            param.Add("paytype", "W06");
            param.Add("body", remark);
            param.Add("remark", remark);
            param.Add("acct", acct);
            // LoadData never sets NOTIFY_URL, so the caller must. An empty or null value is left
            // out of the signed string by BuildParamStr.
            param.Add("notify_url", NOTIFY_URL);
            param.Add("signtype", "RSA");
            param.Add("sub_appid", SUB_APPID);
            param.Add("sign", signParam(param));
            // A relative path, so doRequest posts to API_URL + "/pay".
            return doRequest(param, "/pay");
        }
        /// <summary>
        /// Overload that discards the posted form body.
        /// </summary>
        public Dictionary<String, String> scanpay(long trxamt, String reqsn, String body, String authcode)
        {
            String buffer = "";
            return scanpay(trxamt, reqsn, body, authcode, ref buffer);
        }

        /**
         * 主扫
         * 
         * @param trxamt
         * @param reqsn
         * @param body
         * @param authcode
         * @return
         */
        public Dictionary<String, String> scanpay(long trxamt, String reqsn, String body, String authcode,ref string buffer)
        {
            // Built like pay, but with authcode in place of paytype, acct, notify_url and
            // sub_appid, and with body copied into remark.
            Dictionary<String, String> param = buildBasicParam();
            param.Add("trxamt", trxamt.ToString());
            param.Add("reqsn", reqsn);
            if (!Func.IsNull(VSPSTORE))
                param.Add("subbranch", VSPSTORE);
            if (!Func.IsNull(VSPTERMINFO))
                param.Add("terminfo", VSPTERMINFO);
            param.Add("body", body);
            param.Add("remark", body);
            param.Add("authcode", authcode);
            param.Add("signtype", "RSA");
            param.Add("sign", signParam(param));
            return doRequest(param, "/scanpay",ref buffer);
        }

        /**
         * 
         * @param trxamt
         * @param reqsn
         * @param oldreqsn
         * @return
         */
        public Dictionary<String, String> cancel(long trxamt, String reqsn, String oldreqsn)
        {
            // reqsn names this cancel request and oldreqsn names the earlier transaction it
            // targets. trxamt is sent alongside them.
            Dictionary<String, String> param = buildBasicParam();
            param.Add("trxamt", trxamt.ToString());
            param.Add("reqsn", reqsn);
            param.Add("oldreqsn", oldreqsn);
            param.Add("signtype", "RSA");
            param.Add("sign", signParam(param));
            return doRequest(param, "/cancel");
        }

        /**
         * 退款
         * 
         * @param trxamt
         * @param reqsn
         * @param oldreqsn
         * @param remark
         * @return
         */
        public Dictionary<String, String> refund(long trxamt, String reqsn, String oldreqsn, String remark)
        {
            // Overload that discards the posted form body.
            String buffer = "";
            return refund(trxamt, reqsn, oldreqsn, remark, ref buffer);
        }/**
         * 退款
         * 
         * @param trxamt
         * @param reqsn
         * @param oldreqsn
         * @param remark
         * @return
         */
        public Dictionary<String, String> refund(long trxamt, String reqsn, String oldreqsn,String remark,ref string buffer)
        {
            // Same field pattern as cancel, plus a remark. An empty remark is sent but left out of
            // the signature.
            Dictionary<String, String> param = buildBasicParam();
            param.Add("trxamt", trxamt.ToString());
            param.Add("reqsn", reqsn);
            param.Add("oldreqsn", oldreqsn);
            param.Add("remark", remark);
            param.Add("signtype", "RSA");
            param.Add("sign", signParam(param));
            return doRequest(param, "/refund",ref buffer);
        }

        public Dictionary<String, String> query(String reqsn)
        {
            // Overload that discards the posted form body.
            String buffer = "";
            return query(reqsn, ref buffer);
        }

        /**
         * 交易查询
         * 
         * @param reqsn
         * @return
         */
        public Dictionary<String, String> query(String reqsn,ref string buffer)
        {
            // Only the basic fields and reqsn are signed and sent.
            Dictionary<String, String> param = buildBasicParam();
            param.Add("reqsn", reqsn);
            param.Add("signtype", "RSA");
            param.Add("sign", signParam(param));
            return doRequest(param, "/query",ref buffer);
        }

        /**
         * 订单关闭
         * 
         * @param oldreqsn
         * @return
         */
        public Dictionary<String, String> close(String oldreqsn)
        {
            // oldreqsn is the only field added beyond the basic set.
            Dictionary<String, String> param = buildBasicParam();
            param.Add("oldreqsn", oldreqsn);
            param.Add("signtype", "RSA");
            param.Add("sign", signParam(param));
            return doRequest(param, "/close");
        }


        /// <summary>
        /// Fields are added in a fixed order: orgid (only when ORGID is set), cusid, appid,
        /// version, randomstr. Later Add calls for these keys would throw, so callers must use the
        /// indexer or Remove. randomstr is the local time as a Windows file time, counted in
        /// 100-nanosecond ticks, so each call gets a different value.
        /// </summary>
        private Dictionary<String, String> buildBasicParam()
        {
            Dictionary<String, String> param = new Dictionary<String, String>();
            if (!Func.IsNull(ORGID))
                param.Add("orgid", ORGID);
            param.Add("cusid", CUSID);
            param.Add("appid", APPID);
            param.Add("version", APIVERSION);
            param.Add("randomstr", DateTime.Now.ToFileTime().ToString());
            return param;
        }


        /**
         * 执行请求
         * 
         * @param param
         * @param url
         * @return
         */
        private Dictionary<String, String> doRequest(Dictionary<String, String> param, String url)
        {
            // Values starting with "http" are used as given; anything else is treated as a path
            // under API_URL.
            if (!url.StartsWith("http"))
                url = API_URL + url;
            String resultJson = CreatePostHttpResponse(url, param, Encoding.UTF8);
            // resultMap["retcode"] throws KeyNotFoundException when the reply has no retcode.
            Dictionary<String, String> resultMap = (Dictionary<String, String>)JsonConvert.DeserializeObject(resultJson, typeof(Dictionary<String, String>));
            // Only a SUCCESS retcode leads to the signature check, and no other reply field is
            // inspected here. Any other code throws with the reply's retmsg as the message.
            if ("SUCCESS".Equals(resultMap["retcode"]))
            {
                // validSign removes "sign" from resultMap, so the returned map no longer has that
                // key.
                bool isValid = validSign(resultMap);
                if (isValid)
                {
                    return resultMap;
                }
                else
                {
                    throw new Exception("验签失败");
                }
            }
            else
            {
                throw new Exception(resultMap["retmsg"]);
            }
        }/**
         * 执行请求
         * 
         * @param param
         * @param url
         * @return
         */
        private Dictionary<String, String> doRequest(Dictionary<String, String> param, String url, ref string buffer)
        {
            // Same flow as the overload above, except that buffer receives the form body that was
            // posted.
            if (!url.StartsWith("http"))
                url = API_URL + url;
            String resultJson = CreatePostHttpResponse(url, param, Encoding.UTF8,ref buffer);
            Dictionary<String, String> resultMap = (Dictionary<String, String>)JsonConvert.DeserializeObject(resultJson, typeof(Dictionary<String, String>));
            if ("SUCCESS".Equals(resultMap["retcode"]))
            {
                bool isValid = validSign(resultMap);
                if (isValid)
                {
                    return resultMap;
                }
                else
                {
                    throw new Exception("验签失败");
                }
            }
            else
            {
                throw new Exception(resultMap["retmsg"]);
            }
        }

        /// <summary>
        /// Accepts the server certificate only when the TLS handshake reported no policy errors.
        /// </summary>
        private bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }
        /**
         * 创建POST方式的HTTP连接
         * 
         * @param url
         * @param parameters
         * @param charset
         * @return
         */
        public string CreatePostHttpResponse(string url, IDictionary<string, string> parameters, Encoding charset)
        {
            String req = "";
            return CreatePostHttpResponse(url, parameters, charset, ref req);
        }
        /**
         * 创建POST方式的HTTP连接
         * 
         * @param url
         * @param parameters
         * @param charset
         * @return
         */
        public string CreatePostHttpResponse(string url, IDictionary<string, string> parameters, Encoding charset, ref string req)
        {
            HttpWebRequest request = null;
            //HTTPS请求
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
            request = WebRequest.Create(url) as HttpWebRequest;
            // Each call sends HTTP/1.0 with a fixed user agent.
            request.ProtocolVersion = HttpVersion.Version10;
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.UserAgent = DefaultUserAgent;
            StringBuilder reqsb = new StringBuilder();

            //如果需要POST数据
            if (!(parameters == null || parameters.Count == 0))
            {
                // i tracks whether a pair has been written, so only later pairs get a leading "&".
                // For example {cusid:"a", sign:"x%2B"} becomes "cusid=a&sign=x%2B".
                int i = 0;
                // Values are joined in dictionary order, unsorted, and URL-encoded except "sign",
                // which signParam has already encoded. Only the signed string is sorted.
                foreach (string key in parameters.Keys)
                {
                    string value = key == "sign" ? parameters[key] : HttpUtility.UrlEncode(parameters[key], charset);
                    if (i > 0)
                    {
                        reqsb.AppendFormat("&{0}={1}", key, value);
                    }
                    else
                    {
                        reqsb.AppendFormat("{0}={1}", key, value);
                    }
                    i++;
                }
                // The body is encoded with charset. When there are no parameters, nothing is
                // written, but the POST is still sent.
                byte[] data = charset.GetBytes(reqsb.ToString());
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
            }
            // req receives the form text that was posted, or "" when there were no parameters.
            req = reqsb.ToString();

            // GetResponse throws WebException on error status codes. StreamReader decodes the
            // reply as UTF-8, or by its byte-order mark if present, whatever charset was passed
            // in.
            using (WebResponse response = request.GetResponse())
            using (Stream responseStream = response.GetResponseStream())
            using (StreamReader sr = new StreamReader(responseStream))
            {
                return sr.ReadToEnd();
            }
        }
        /**
         * 构造待签名串
         * @param param
         * @return
         */
        public String BuildParamStr(Dictionary<String, String> param)
        {
            // Produces the string that is signed and verified. Pairs are sorted by key with
            // String.CompareTo, which uses the current culture. Pairs with null or empty values
            // are skipped, and values are not URL-encoded. For example {version:"11", appid:"A",
            // remark:""} gives "appid=A&version=11".
            if (param == null || param.Count == 0)
            {
                return "";
            }
            else
            {
                var resMap = new List<KeyValuePair<String, String>>(param);
                resMap.Sort(delegate(KeyValuePair<String, String> s1, KeyValuePair<String, String> s2) { return s1.Key.CompareTo(s2.Key); });

                StringBuilder reqStr = new StringBuilder();

                foreach (KeyValuePair<String, String> item in resMap)
                {
                    if (!string.IsNullOrEmpty(item.Value))
                    {
                        reqStr.Append(item.Key).Append("=").Append(item.Value).Append("&");
                    }
                }
                // Cuts the trailing "&". If every value is empty, the builder is empty and
                // Substring(0, -1) throws ArgumentOutOfRangeException.
                return reqStr.ToString().Substring(0, reqStr.ToString().Length - 1);
            }
        }
        /**
         * 签名
         * @param param
         * @return
         */
        public String signParam(Dictionary<String, String> param)
        {

            if (param == null || param.Count == 0)
            {
                return "";
            }
            else
            {
                // The key is converted from PRIKEY again on every call. The result is an RSA SHA1
                // signature over the sorted string, returned as Base64.
                String reqStr = BuildParamStr(param);
                String priTmp = RSAPrivateKeyJava2DotNet(PRIKEY);
                String sign = RSASignCSharp(reqStr, priTmp, "SHA1", "UTF-8");
                // The Base64 signature is URL-encoded here to keep its "+", "/" and "=" intact.
                // The other values are encoded when the form body is written.
                return HttpUtility.UrlEncode(sign, System.Text.Encoding.UTF8);
            }
        }
        /**
         * 验签
         * @param param
         * @return
         */
        public bool validSign(Dictionary<String, String> param)
        {
            // The reply's "sign" is expected as plain Base64, since VerifyCSharp decodes it
            // directly. A missing "sign" key throws KeyNotFoundException. Removing it changes the
            // caller's map, and all remaining fields, retcode included, form the verified string.
            String tobeVerifyStr = param["sign"];
            param.Remove("sign");
            String reqStr = BuildParamStr(param);

            // PUBKEY must be Base64 public-key data in the form PublicKeyFactory accepts.
            String pubTmp = RSAPublicKeyJava2DotNet(PUBKEY);
            return VerifyCSharp(reqStr, pubTmp, tobeVerifyStr, "SHA1", "UTF-8");
        }

        /**
         * 对象转成json字符串
         * @param o
         * @return
         */
        public string ObjectToJson(object o)
        {
            // Newtonsoft serialization with default settings.
            return JsonConvert.SerializeObject(o);
        }

        /// <summary>
        /// C#格式的RSA签名，证书格式需要是C#格式的
        /// </summary>
        /// <param name="data">拼接好的字符串</param>
        /// <param name="privateKeyCSharp">C#签名格式的证书</param>
        /// <param name="hashAlgorithm">算法</param>
        /// <param name="encoding">字符集</param>
        /// <returns></returns>
        public string RSASignCSharp(string data, string privateKeyCSharp, string hashAlgorithm = "SHA1", string encoding = "UTF-8")
        {
            // FromXmlString expects the XML produced by RSAPrivateKeyJava2DotNet. SignData with
            // the name "SHA1" gives a PKCS#1 v1.5 signature.
            RSACryptoServiceProvider Rsa = new RSACryptoServiceProvider();
            Rsa.FromXmlString(privateKeyCSharp);
            // Encoding.GetEncoding throws for an unknown encoding name.
            byte[] dataByte = System.Text.Encoding.GetEncoding(encoding).GetBytes(data);
            byte[] result = Rsa.SignData(dataByte, hashAlgorithm);

            return Convert.ToBase64String(result);

        }
        /// <summary>
        /// pkcs8格式的证书转换成c#格式的
        /// </summary>
        /// <param name="privateKey"></param>
        /// <returns></returns>
        public string RSAPrivateKeyJava2DotNet(string privateKey)
        {
            // PrivateKeyFactory parses DER PKCS#8 bytes, and the cast throws if the key is not an
            // RSA CRT key. ToByteArrayUnsigned drops any sign byte, giving the unsigned big-endian
            // values .NET needs. QInv maps to InverseQ and the private Exponent maps to D.
            RsaPrivateCrtKeyParameters privateKeyParam = (RsaPrivateCrtKeyParameters)PrivateKeyFactory.CreateKey(Convert.FromBase64String(privateKey));
            return string.Format("<RSAKeyValue><Modulus>{0}</Modulus><Exponent>{1}</Exponent><P>{2}</P><Q>{3}</Q><DP>{4}</DP><DQ>{5}</DQ><InverseQ>{6}</InverseQ><D>{7}</D></RSAKeyValue>",
                Convert.ToBase64String(privateKeyParam.Modulus.ToByteArrayUnsigned()),
                Convert.ToBase64String(privateKeyParam.PublicExponent.ToByteArrayUnsigned()),
                Convert.ToBase64String(privateKeyParam.P.ToByteArrayUnsigned()),
                Convert.ToBase64String(privateKeyParam.Q.ToByteArrayUnsigned()),
                Convert.ToBase64String(privateKeyParam.DP.ToByteArrayUnsigned()),
                Convert.ToBase64String(privateKeyParam.DQ.ToByteArrayUnsigned()),
                Convert.ToBase64String(privateKeyParam.QInv.ToByteArrayUnsigned()),
                Convert.ToBase64String(privateKeyParam.Exponent.ToByteArrayUnsigned()));
        }
        /// <summary>
        /// 把java的公钥证书转换成C#格式的
        /// </summary>
        /// <param name="publicKey"></param>
        /// <returns></returns>
        public string RSAPublicKeyJava2DotNet(string publicKey)
        {
            // PublicKeyFactory parses DER SubjectPublicKeyInfo bytes. Only modulus and exponent go
            // into the XML.
            RsaKeyParameters publicKeyParam = (RsaKeyParameters)PublicKeyFactory.CreateKey(Convert.FromBase64String(publicKey));
            return string.Format("<RSAKeyValue><Modulus>{0}</Modulus><Exponent>{1}</Exponent></RSAKeyValue>",
                Convert.ToBase64String(publicKeyParam.Modulus.ToByteArrayUnsigned()),
                Convert.ToBase64String(publicKeyParam.Exponent.ToByteArrayUnsigned()));
        }
        /// <summary>
        /// C#格式的验签方法
        /// </summary>
        /// <param name="data">字符串</param>
        /// <param name="publicKeyCSharp">C#格式的公钥证书</param>
        /// <param name="signature">生成的签名</param>
        /// <param name="hashAlgorithm">算法</param>
        /// <param name="encoding">字符编码格式</param>
        /// <returns></returns>
        public bool VerifyCSharp(string data, string publicKeyCSharp, string signature, string hashAlgorithm = "SHA1", string encoding = "UTF-8")
        {
            // Returns false when the signature does not match the data. A signature that is not
            // valid Base64 throws FormatException instead.
            RSACryptoServiceProvider Rsa = new RSACryptoServiceProvider();
            Rsa.FromXmlString(publicKeyCSharp);
            byte[] dataByte = System.Text.Encoding.GetEncoding(encoding).GetBytes(data);
            byte[] signByte = Convert.FromBase64String(signature);
            return Rsa.VerifyData(dataByte, hashAlgorithm, signByte);

        } 
    }
}
