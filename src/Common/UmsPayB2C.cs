/*
 * Sends pay, void, refund and query requests for a sale line to a payment gateway as JSON POSTs
 * and writes the gateway order id back to the database. Each public operation reads the line from
 * tmpretail when tableid is 0, or through the GetBusPay2 procedure otherwise. It starts the body
 * with the store's merchant and terminal codes from Create, adds its own fields and sends it
 * through the signing Post. That Post looks up the gateway base URL and credentials for the cid,
 * puts an HMAC-SHA256 signature in the Authorization header and hands the body to the raw HTTP
 * Post, whose text reply is parsed as JSON. A reply whose errCode is not "00" passes its errInfo
 * to Func.ThrowExp.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Net;
using LitJson;
using System.IO;

namespace Normetro.Frame.Common
{
    public class UmsPayB2C
    {
        /// <summary>
        /// Paths appended to the base URL that the signing Post reads; each public operation picks
        /// one.
        /// </summary>
        private static String PAY = "/v2/poslink/transaction/pay";
        private static String PAYRET = "/v2/poslink/transaction/voidpayment";
        private static String REFUND = "/v2/poslink/transaction/refund";
        private static String QUERY = "/v2/poslink/transaction/query";

        /// <summary>
        /// Asks the gateway about the order keyed by the row's masterid. It returns true only when
        /// errCode is "00" and queryResCode is "0", after storing the gateway orderId on the line.
        /// A successful call with any other queryResCode returns false and writes nothing.
        /// </summary>
        public static bool Query(IDataProvider db, int tableid, int itemId)
        {
           System.Data.DataRow dr = null;
            // Pay also passes 0 as the last GetBusPay2 argument, while Refund passes 1 and reads
            // the amount from that row.
            if (tableid == 0)
                dr = db.ExecuteDataRowStr("select cid, storeid,storeno,masterid from tmpretail where id=:1", itemId);
            else
                dr = db.ExecuteDataRow("GetBusPay2", tableid, itemId, 0);

            int cid = Func.ConvertInt(dr["cid"]);
            var json = Create(db, Func.ConvertInt(dr["storeid"]), dr["storeno"].ToString());
            json["merchantOrderId"] = dr["masterid"].ToString();
            string body = json.ToJson();
            var jd = Post(db, cid, QUERY, body);
            if (jd["errCode"].Equals("00"))
            {
                if (jd["queryResCode"].Equals("0")) {
                    // umstype=4 is the same mark that Pay and Refund write on success for
                    // tmpretail lines.
                    if (tableid == 0)
                        db.ExecuteNonQueryStr("update tmpretail set refno=:1, umstype=4 where id=:2", jd["orderId"].ToString(), itemId);
                    else
                        db.ExecuteNonQuery("SetBusPay", tableid, itemId, jd["orderId"].ToString());
                    return true;
                }
            }
            else
                Func.ThrowExp(jd["errInfo"].ToString());
            return false;
        }

        /// <summary>
        /// Reverses a payment whose gateway order id is ss[3] and whose state is ss[5]. State "0"
        /// sends a refund carrying an amount and a request id. Any other state sends a void that
        /// carries only the original order id.
        /// </summary>
        public static void Refund(IDataProvider db, int tableid, int itemId, string[] ss, decimal amt) {
            // The check runs on the passed amount only; for a tableid other than 0 that amount is
            // then replaced by the amount column of the GetBusPay2 row.
            if (amt >= 0) Func.ThrowExp("退货金额必须小于零！");
            var state = ss[5];
            var refno = ss[3];
            System.Data.DataRow dr = null;
            if (tableid == 0)
                dr = db.ExecuteDataRowStr("select cid, storeid,storeno,masterid from tmpretail where id=:1", itemId);
            else
            {
                dr = db.ExecuteDataRow("GetBusPay2", tableid, itemId, 1);
                amt = Func.ConvertMoney(dr["amount"]);
            }
            int cid = Func.ConvertInt(dr["cid"]);
            var json = Create(db, Func.ConvertInt(dr["storeid"]), dr["storeno"].ToString());
            json["originalOrderId"] = refno;
            string act = PAYRET;
            //0	消息正常且已支付；   1 已支付但未清算；    -1	未支付；    -2	已退货；-3系统超时
            var body = "";
            if (state.Equals("0"))
            {
                act = REFUND;
                json["refundRequestId"] = dr["masterid"].ToString();
                // Converted to hundredths and made positive: -12.34 becomes -1234, then 1234.
                json["transactionAmount"] = Math.Abs(Func.ConvertInt(amt * 100));
            }
            body = json.ToJson();
            var jd = Post(db, cid, act, body);
            if (jd["errCode"].Equals("00"))
            {
                // Only tmpretail lines are marked here; other tables get no update after a refund.
                if (tableid == 0)
                    db.ExecuteNonQueryStr("update tmpretail set umstype=4 where id=:1", itemId);
            }
            else
                Func.ThrowExp(jd["errInfo"].ToString());
        }

        /// <summary>
        /// Charges a scanned payCode for the line and stores the returned orderId. For tableid 0
        /// the select returns famount as its amount column, so both branches read dr["amount"] the
        /// same way.
        /// </summary>
        public static void Pay(IDataProvider db, int tableid, int itemId, string store, string payCode, decimal famount, string goods)
        {
            System.Data.DataRow dr = null;
            if (tableid == 0)
                dr = db.ExecuteDataRowStr("select cid, storeid, storeno,masterid, :1 as amount from tmpretail where id=:2", famount, itemId);
            else
                dr = db.ExecuteDataRow("GetBusPay2", tableid, itemId, 0);
            int cid = Func.ConvertInt(dr["cid"]);

            // Amount in hundredths: 25.50 becomes 2550.
            int amt = Func.ConvertInt(Func.ConvertMoney(dr["amount"]) * 100);
            var json = Create(db, Func.ConvertInt(dr["storeid"]), dr["storeno"].ToString());
            json["transactionCurrencyCode"] = "156"; //固定值
            json["payMode"] = "CODE_SCAN";  //固定值
            json["transactionAmount"] = amt;
            json["payCode"] = payCode;
            json["merchantRemark"] = "0";
            json["merchantOrderId"] = dr["masterid"].ToString();
            json["storeId"] = store;
            json["deviceType"] = "11"; //接入方固定值（服务器）：11
            // When Func.IsNull(goods) holds, one goods entry is added with goodsName set to goods,
            // and with goodsId, quantity and price each fixed at 1.
            if (Func.IsNull(goods))
            {
                var js = new JsonData();
                js["goodsName"] = goods; //商品名称。如果为空，则会用“商品”字样代替。
                js["goodsId"] = 1;
                js["quantity"] = 1;
                js["price"] = 1;
                // Calling Add on a fresh LitJson JsonData turns it into an array, so goods is sent
                // as a one-element array holding js.
                json["goods"] = new JsonData();
                json["goods"].Add(js);
            }
            string body = json.ToJson();
            var jd = Post(db, cid, PAY, body);
            if (jd["errCode"].Equals("00")) {
                if (tableid == 0)
                    db.ExecuteNonQueryStr("update tmpretail set refno=:1, umstype=4 where id=:2", jd["orderId"].ToString(), itemId);
                else
                    db.ExecuteNonQuery("SetBusPay", tableid, itemId, jd["orderId"].ToString());
            }
            else
                Func.ThrowExp(jd["errInfo"].ToString());
        }

        /// <summary>
        /// Reads the store's gateway codes from GetStoreUms by position: column 0 becomes
        /// merchantCode and column 1 becomes terminalCode.
        /// </summary>
        private static JsonData Create(IDataProvider db, int storeId, string storeno) {
            var dr = db.ExecuteDataRow("GetStoreUms", storeId, storeno);

            JsonData json = new JsonData();
            json["merchantCode"] = dr[0].ToString();
            json["terminalCode"] = dr[1].ToString();
            return json;
        }

        /// <summary>
        /// Signs the body and sends it to the gateway for company cid. The rows from GetSysVars are
        /// read by position: row 0 is the base URL placed before the path, row 1 is the app id and
        /// row 2 is the app key.
        /// </summary>
        public static JsonData Post(IDataProvider db, Int32 cid, String url, String body) {

            var dt = db.GetSysVars("3024,3025,3026", cid);
            url = dt.Rows[0][0] + url;
            String APP_ID = dt.Rows[1][0].ToString();
            String APP_KEY = dt.Rows[2][0].ToString();
            // The timestamp and nonce come from the local clock to the second. Both go into the
            // signed string and into the header, so the two must carry the same values.
            string timestampStr = DateTime.Now.ToString("yyyyMMddHHmmss");
            string nonce = DateTime.Now.ToString("yyyyMMddHHmmss");
            // SHA256计算出摘要，格式hex(sha256(RequestBody))
            SHA256 sha256Hash = new SHA256CryptoServiceProvider();
            byte[] data = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(body));
            StringBuilder sBuilder = new StringBuilder();
            // Builds a lowercase hex digest: 32 hash bytes give 64 characters.
            for (int i = 0; i < data.Length; i++)
            {
                sBuilder.Append(data[i].ToString("x2"));
            }
            Console.WriteLine("SHA256:" + sBuilder.ToString());
            //根据上面的信息，按这样的格式拼接：AppId + Timestamp + Nonce + SHA256（请求的报文）
            ASCIIEncoding encoding = new ASCIIEncoding();
            byte[] bytekey = encoding.GetBytes(APP_KEY);
            // The signed string is the app id, timestamp, nonce and hex digest joined with no
            // separators.
            byte[] message = encoding.GetBytes(APP_ID + timestampStr + nonce + sBuilder.ToString());
            //用APPKEY作为密钥，用HMACSHA256算法对拼接后字符串计算出摘要，即最终的签名signatureStr
            string authrozation;
            using (HMACSHA256 hmac = new HMACSHA256(bytekey))
            {
                byte[] hash = hmac.ComputeHash(message);
                string signatureStr = Convert.ToBase64String(hash);
                //请求的headers中增加签名的标准Authorization组件
                //Authorization: OPEN-BODY-SIG AppId="xxx", Timestamp="xxx", Nonce="xxxx", Signature="xxxx"
                authrozation = "OPEN-BODY-SIG AppId=\"" + APP_ID + "\", Timestamp=\"" + timestampStr + "\", Nonce=\"" + nonce + "\", Signature=\"" + signatureStr + "\"";
            }
            // Callers read errCode, errInfo and the other reply fields straight from the parsed
            // object.
            string jsonReturn = Post(url, body, authrozation, Encoding.UTF8);
            JsonData jd = JsonMapper.ToObject(jsonReturn);
            return jd;
        }

        /// <summary>
        /// Post请求
        /// </summary>
        /// <param name="url">请求地址</param>
        /// <param name="pars"></param>
        /// <returns></returns>
        public static string Post(string url, string pars, string authorization, Encoding encode)
        {
            string result = "";
            // The callback is set on ServicePointManager, so it applies to every later HTTPS
            // request in the process, not just this one.
            if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))//判断hppts:
            {
                ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
            }
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);//新建HttpWebRequest对象
            request.Method = "POST";//请求方式
            request.ContentType = "application/json";//链接类型
            request.Headers.Add("Authorization", authorization);
            // 将客户端的body数据转为uft8
            byte[] bt = encode.GetBytes(pars);
            // ContentLength is set from the encoded byte count before the request stream is
            // opened.
            request.ContentLength = bt.Length;
            using (Stream write = request.GetRequestStream())
            {//写入参数
                write.Write(bt, 0, bt.Length);
                write.Close();
            }
            HttpWebResponse rsp;
            try
            {
                rsp = (HttpWebResponse)request.GetResponse();
                Stream stream = rsp.GetResponseStream();
            }
            catch (WebException webEx)
            {
                // An HTTP error status raises WebException. Its Response still holds the server's
                // body, so error replies are read and returned the same way as successful ones.
                rsp = (HttpWebResponse)webEx.Response;
            }
            using (StreamReader reader = new StreamReader(rsp.GetResponseStream(), encode))
            {
                result = reader.ReadToEnd();
                Console.WriteLine("result:" + result);
            }
            return result;
        }

        public static bool CheckValidationResult(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {
            // Accepts the server certificate only when the platform reported no SSL policy errors.
            return errors == System.Net.Security.SslPolicyErrors.None;
        }

    }

}
