/*
 * Sends sale, refund, void and status-query requests for a store to a remote payment API, and
 * turns each reply into a JsonOut. Each public method reads its positional arguments, loads that
 * store's settings through SqbPayLiteConfig (one database row plus a private key file), builds a
 * JSON body and hands it to postData, which adds a header, signs the compact JSON and posts it.
 * Replies are read through GetCode and GetErr, and JsonOut.scale carries "Timer", an amount or a
 * status text depending on the call. Refund first calls Query to fetch the original sale's tender
 * reference. Every public method catches exceptions and returns their message in error instead of
 * throwing.
 */
using System;
using System.Data;
using System.Text;

using System.Security.Cryptography.X509Certificates;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;

namespace Normetro.Frame.Common
{
    public class SqbPayLite
    {
        /// <summary>
        /// Base address that each method joins with its endpoint path to form the request URL.
        /// </summary>
        private static string api_domain = "https://vapi.shouqianba.com";
        /// <summary>
        /// 退款
        /// </summary>
        /// <param name="args">
        /// 0: staffid
        /// 1: requestid
        /// 2: amount
        /// 3: storeid
        /// 4: store_sn
        /// 5: userid
        /// </param>
        public static JsonOut Refund(IDataProvider DB, params object[] args)
        {
            // Refund never sets success, so callers learn the request was accepted from scale
            // being "Timer", and learn of a failure from error.
            JsonOut result = new JsonOut();
            try
            {
                string staffid = Func.ConvertStr(args[0]);
                string requestid = Func.ConvertStr(args[1]);
                // The amount is negated before being sent, so a sale amount of 100 goes out as
                // -100, and the same negative value is used in the tender and in the order total.
                string amount = Func.ConvertStr(-Func.ConvertMoney(args[2]));

                int storeid = Func.ConvertInt(args[3]);
                string strno = Func.ConvertStr(args[4]);
                int userid = Func.ConvertInt(args[5]);
                ///最终生成数据对象
                var sqbPayLiteConfig = new SqbPayLiteConfig(DB, storeid, strno, userid);
                // Looks up the original sale by its check number. On a paid sale (status 3 or 5),
                // getQuery puts the first tender's sub_tender_desc in error, and that value
                // becomes original_tender_sn. Otherwise error holds a status or error text, or
                // stays empty, and the refund stops here unless the sale is paid and has a description.
                var qr = Query(DB, staffid, storeid, strno, userid);
                var q = qr.error;
                if (!qr.success || Func.IsNull(q))
                    Func.ThrowExp("原单没有找到");

                // A single tender that points back to the paid tender of the original sale through
                // original_tender_sn, and whose amount equals the refund total.
                var tenders = new JObject();
                tenders.Add(new JProperty("original_tender_sn", q));
                // Uses the same staffid plus REQUEST_ID pattern that Purchase and Void use for
                // request_id.
                tenders.Add(new JProperty("transaction_sn", staffid + sqbPayLiteConfig.REQUEST_ID));
                tenders.Add(new JProperty("amount", amount));
                tenders.Add(new JProperty("pay_status", 0));
                var ten2 = new JArray();
                ten2.Add(tenders);
                ///构造样式完整的对象json
                JObject jsonObject = new JObject(
                               new JProperty("request_id", requestid + sqbPayLiteConfig.REQUEST_ID),
                               new JProperty("brand_code", sqbPayLiteConfig.BRAND_CODE),
                               new JProperty("store_sn", sqbPayLiteConfig.STORE_SN),
                               new JProperty("workstation_sn", sqbPayLiteConfig.STORENO),
                               new JProperty("check_sn", requestid),
                               new JProperty("sales_time", getISO8601Time()),
                               new JProperty("amount", amount),
                               new JProperty("currency", "156"),
                               new JProperty("subject", "云帆收银零售单退款"),
                               new JProperty("operator", sqbPayLiteConfig.OPR),
                               new JProperty("customer", "零售客户"),
                               new JProperty("industry_code", 0),
                               new JProperty("pos_info", "云帆收银"),
                               new JProperty("tenders", ten2));

              ///这个是最终的url
              var url = api_domain + "/api/lite-pos/v1/sales/refund";
              ///发送url
              var content = postData(sqbPayLiteConfig, url, jsonObject);
              ///解析返回
              JObject retObj = JObject.Parse(content);
              // The code is looked up first under biz_response and then at body level, so either
              // layer can report 200.
              string resNo = GetCode(retObj);
              // 如果返回是200，那么支付完成,否则表示故障可能需要刷新支付状态
              if (resNo == "200")
                  result.scale = "Timer"; //返回Timer，页面再刷新一次状态
              else
              {
                  result.error = GetErr(retObj);
              }
            }
            catch (Exception ex)
            {
                // Failures from the lookup, the missing-key check in SqbPayLiteConfig, JSON
                // parsing or the HTTP call all end up here as the error text.
                result.error = ex.Message;
            }
            return result;

        }

        /// <summary>
        /// Builds a tender with the same shape as the one in Refund, minus original_tender_sn.
        /// </summary>
        private static JObject getTenders(string orig, string amount)
        {
            var tenders = new JObject();
            tenders.Add(new JProperty("transaction_sn", orig));
            tenders.Add(new JProperty("amount", amount));
            tenders.Add(new JProperty("pay_status", 0));
            return tenders;
        }

        /// <summary>
        /// 撤单
        /// requestid, storeid, strno, userid
        /// </summary>
        public static JsonOut Void(IDataProvider DB, params object[] args)
        {
            JsonOut result = new JsonOut();

            try
            {
                // The first argument is the check number of the sale to void. It is sent as
                // original_check_sn and, with REQUEST_ID appended, as request_id.
                string staffid = Func.ConvertStr(args[0]);

                int storeid = Func.ConvertInt(args[1]);
                string strno = Func.ConvertStr(args[2]);
                int userid = Func.ConvertInt(args[3]);
                ///最终生成数据对象
                var sqbPayLiteConfig = new SqbPayLiteConfig(DB,storeid, strno, userid);
                var url = api_domain + "/api/lite-pos/v1/sales/void";
                ///构造样式完整的对象json
                JObject jsonObject = new JObject(
                             new JProperty("request_id", staffid + sqbPayLiteConfig.REQUEST_ID),
                             new JProperty("brand_code", sqbPayLiteConfig.BRAND_CODE),
                             new JProperty("original_store_sn", sqbPayLiteConfig.STORE_SN),
                             new JProperty("original_workstation_sn", sqbPayLiteConfig.STORENO),
                             new JProperty("original_check_sn", staffid)
                    );

                ///发送url
                var content = postData(sqbPayLiteConfig, url, jsonObject);
                JObject retObj = JObject.Parse(content);
                string resNo = GetCode(retObj);
                // 如果返回是200，那么支付完成,否则表示故障可能需要刷新支付状态
                if (resNo == "200")
                    result.success = true;
                else
                {
                    // Any code other than 200 leaves success unset and passes the service's
                    // message back to the caller.
                    result.error = GetErr(retObj);
                }

            }
            catch (Exception ex)
            {
                result.error = ex.Message;
            }
            return result;

        }

        /// <summary>
        /// 撤单,查询链转支付
        /// requestid, storeid, strno, userid
        /// </summary>
        public static JsonOut Query(IDataProvider DB, params object[] args)
        {
            JsonOut result = new JsonOut();
            try
            {
                // The first argument is the check number. Refund passes its staffid here, so a
                // sale and its refund lookup must share that value.
                string staffid = Func.ConvertStr(args[0]);

                int storeid = Func.ConvertInt(args[1]);
                string strno = Func.ConvertStr(args[2]);
                int userid = Func.ConvertInt(args[3]);
                ///最终生成数据对象
                var sqbPayLiteConfig = new SqbPayLiteConfig(DB,storeid, strno, userid);
                var url = api_domain + "/api/lite-pos/v1/sales/query";
                ///构造样式完整的对象json
                JObject jsonObject = new JObject(
                               new JProperty("brand_code", sqbPayLiteConfig.BRAND_CODE),
                               new JProperty("store_sn", sqbPayLiteConfig.STORE_SN),
                               new JProperty("workstation_sn", sqbPayLiteConfig.STORENO),
                               new JProperty("check_sn", staffid)
                    );

                ///发送url
                var content = postData(sqbPayLiteConfig, url, jsonObject);
                JObject retObj = JObject.Parse(content);
                // getQuery replaces the result object entirely, so anything set before this point
                // is discarded.
                result = getQuery(retObj);
              
            }
            catch (Exception ex)
            {
                result.error = ex.Message;
            }
            return result;


        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="retObj"></param>
        /// <returns></returns>
        static JsonOut getQuery(JObject retObj)
        {
            // success is true only when a 200 reply's first tender has pay_status 3 or 5. In that
            // case scale holds the tender amount and error holds sub_tender_desc. Otherwise
            // order_status sets a status text in scale or an error text. Example: a reply whose
            // first tender has pay_status 2 and order_status 3 yields success false and scale
            // "等待结果中".
            JsonOut result = new JsonOut();
            string resNo = GetCode(retObj);
            // 如果返回是200，那么支付完成,否则表示故障可能需要刷新支付状态
            if (resNo == "200")
            {
                // The tenders value is read as text first, so a missing or empty array skips the
                // cast below.
                string tenders = SqbPay.getValue(retObj, "response/body/biz_response/data/tenders");
                if (!Func.IsNull(tenders) && tenders!="[]")
                {
                    JArray trends = (JArray)retObj["response"]["body"]["biz_response"]["data"]["tenders"];
                    if(trends!=null)
                    {
                        if (trends.Count > 0)
                        {
                            // Only the first tender is checked, so further tenders on the same
                            // order do not affect the outcome.
                            var pay_status = SqbPay.getValue((JObject)trends[0], "pay_status");
                            result.success = pay_status == "3" || pay_status == "5";
                            if (result.success)
                            {
                                result.scale = SqbPay.getValue((JObject)trends[0], "amount");
                                result.error = SqbPay.getValue((JObject)trends[0], "sub_tender_desc");
                            }
                        } 
                    }
                }
                // Also reached on a 200 reply with no tenders, so an unpaid order still reports
                // its state.
                if (!result.success)
                {
                    string order_status = SqbPay.getValue(retObj, "response/body/biz_response/data/order_status");
                    // Status 0 and unknown values go to error. Values 1 to 5 go to scale and leave
                    // error empty, which Refund then reads as "original sale not found".
                    switch (Func.ConvertInt(order_status))
                    {
                        case 0:
                            result.error = "已取消";
                            break;
                        case 1:
                            result.scale = "待操作";
                            break;
                        case 2:
                            result.scale = "操作中";
                            break;
                        case 3:
                            result.scale = "等待结果中";
                            break;
                        case 4:
                            result.scale = "操作完成";
                            break;
                        case 5:
                            result.scale = "部分完成";
                            break;
                        default:
                            result.error = "操作失败";
                            break;

                    }
                }
            }
            else
            {
                // A non-200 reply leaves success unset and copies the service's error text.
                result.error = GetErr(retObj);
            }
            return result;
        }

        /// <summary>
        /// 消费
        /// </summary>
        /// <param name="args"></param>
        public static JsonOut Purchase(IDataProvider DB, params object[] args)
        {
            JsonOut result = new JsonOut();
            try
            {
                // The first argument is the check number. It is sent as check_sn and, with
                // REQUEST_ID appended, as request_id, so Query, Void and Refund must later pass
                // the same value.
                string staffid = Func.ConvertStr(args[0]);
                string amount = Func.ConvertStr(args[1]);
                string resNo = Func.ConvertStr(args[2]);
                string subject = Func.ConvertStr(args[3]);
                //订单信息不能大于64个字符
                if (subject.Length > 64)
                    subject = subject.Substring(0, 64);

                int storeid = Func.ConvertInt(args[4]);
                string strno = Func.ConvertStr(args[5]);
                int userid = Func.ConvertInt(args[6]);


                ///最终生成数据对象
                var sqbPayLiteConfig = new SqbPayLiteConfig(DB,storeid, strno, userid);

                var url = api_domain + "/api/lite-pos/v1/sales/purchase";

                ///构造样式完整的对象json
                JObject jsonObject = new JObject(
                               new JProperty("request_id", staffid + sqbPayLiteConfig.REQUEST_ID),
                               new JProperty("brand_code", sqbPayLiteConfig.BRAND_CODE),
                               new JProperty("store_sn", sqbPayLiteConfig.STORE_SN),
                               new JProperty("store_name", sqbPayLiteConfig.STORE_NAME),
                               new JProperty("workstation_sn", sqbPayLiteConfig.STORENO),
                               new JProperty("check_sn", staffid),
                               new JProperty("scene", sqbPayLiteConfig.SCENE),
                               new JProperty("sales_time", getISO8601Time()),
                               new JProperty("amount", amount),
                               new JProperty("currency", "156"),
                               new JProperty("subject", subject),
                               new JProperty("operator", sqbPayLiteConfig.OPR),
                               new JProperty("customer", "零售客户"),
                               new JProperty("industry_code", "0"),
                               new JProperty("pos_info", "云帆收银")
                    );

                ///发送url
                var content = postData(sqbPayLiteConfig, url, jsonObject);
                JObject retObj = JObject.Parse(content);
                // The third argument is read into resNo but replaced here by the reply code, so
                // the caller's value is never used.
                resNo = GetCode(retObj);
                
                // 如果返回是200，那么支付完成,否则表示故障可能需要刷新支付状态
                if (resNo == "200")
                    result.scale = "Timer"; //返回Timer，页面再刷新一次状态
                else
                {
                    result.error=GetErr(retObj);
                }
            }
            catch (Exception ex)
            {
                result.error = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// 返回代码
        /// </summary>
        /// <param name="retObj"></param>
        /// <returns></returns>
        private static string GetCode(JObject retObj)
        {
            // Looks under biz_response first and falls back to body level, because a reply can
            // carry its result code at either level.
            string backRet = SqbPay.getValue(retObj, "response/body/biz_response/result_code");
            if (Func.IsNull(backRet))
                backRet = SqbPay.getValue(retObj, "response/body/result_code");
            return backRet;
        }

        /// <summary>
        /// 获取错误文字 
        /// </summary>
        /// <param name="retObj"></param>
        /// <returns></returns>
        private static string GetErr(JObject retObj)
        {
            // Uses the reverse order from GetCode: the body-level message first, then the
            // biz_response one.
            string backRet = SqbPay.getValue(retObj, "response/body/error_message");
            if (Func.IsNull(backRet))
                backRet = SqbPay.getValue(retObj, "response/body/biz_response/error_message");
            return backRet;
        }

        /// <summary>
        /// 返回当前时间并转换为标准格式
        /// </summary>
        /// <returns></returns>
        private static string getISO8601Time()
        {
            // Formats local time with its UTC offset (for example +08:00). The invariant culture
            // keeps the separators and digits independent of the machine's culture.
            return DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzzz", System.Globalization.DateTimeFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// 获取协议头
        /// </summary>
        /// <param name="appid"></param>
        /// <returns></returns>
        private static JObject getHeader(string appid)
        {
            // Built fresh on each call, so request_time matches the moment of sending.
            JObject header = new JObject(
                    new JProperty("sign_type", "SHA1"),
                    new JProperty("appid", appid),
                    new JProperty("request_time", getISO8601Time()),
                    new JProperty("version", "1.0.0"));
            return header;
        }

        /// <summary>
        /// 发送支付请求
        /// </summary>
        /// <param name="config"></param>
        /// <param name="url"></param>
        /// <param name="body"></param>
        /// <returns></returns>
        private static string postData(SqbPayLiteConfig config, string url, JObject body)
        {

            // The signature covers both head and body, so the header timestamp is signed too.
            var header = getHeader(config.APPID);
            JObject jsonObject = new JObject(
                                   new JProperty("head", header),
                                    new JProperty("body", body));
            string input = jsonObject.ToString();
            // The signed text is the JSON with every CRLF and every space removed, including
            // spaces inside string values. The text posted below is the indented form, so the
            // service must compact it the same way for the signature to match.
            input = input.Replace("\r\n", "").Replace(" ", "");
            // Signs with the store's private key read by SqbPayLiteConfig. If that key failed to
            // load, the constructor has already thrown before this point.
            string signature = new RSAHelper(RSAType.RSA,
                                                   Encoding.UTF8,
                                                   config.PRIVATE_KEY,
                                                   config.PUBLIC_KEY).Sign(input);

            // The posted envelope carries the unsigned request object next to its signature.
            JObject request = new JObject(new JProperty("request", jsonObject), new JProperty("signature", signature));
            return SqbPay.HttpPost(url, request.ToString());
        }
    }

    /// <summary>
    /// Holds one store's settings for a single call. Each public method of SqbPayLite builds a new
    /// instance, which means one database read and one key read per request.
    /// </summary>
    public class SqbPayLiteConfig
    {

        public string APPID;
        public string BRAND_CODE;
        public string REQUEST_ID;
        public string STORE_SN;
        public string STORE_NAME;
        public string STORENO;
        public string OPR;
        public string MEMO;
        public string PUBLIC_KEY;
        public string PRIVATE_KEY;

        /// <summary>
        /// Only Purchase sends this value, as scene. It is not read from the database.
        /// </summary>
        public string SCENE = "1";

        public SqbPayLiteConfig(IDataProvider DB, int storeid, string storeno, int userid)
        {
            // Reads one row keyed by store id, workstation number and user. The column names below
            // must exist in that row, or the indexer throws before the key check runs.
            DataRow ret = DB.ExecuteDataRow("GetSqbPayLite",storeid,storeno,userid);
            STORENO = storeno;
            APPID = ret["APPID"].ToString();
            BRAND_CODE = ret["Brand"].ToString();
            REQUEST_ID = ret["REQUEST_ID"].ToString();
            STORE_SN = ret["STORE"].ToString();
            STORE_NAME = ret["STORENAME"].ToString();
            OPR = Func.ConvertStr(ret["OPR"]);
            MEMO = Func.ConvertStr(ret["MEMO"]);
            PUBLIC_KEY = Func.ConvertStr(ret["PUBLIC_KEY"]);
            // The key file path comes from the row. Its location then depends on whether the code
            // runs inside a web host.
            string certpath = Func.ConvertStr(ret["cert_path"]);
            try
            {
                // An empty path is turned into an exception so that it reaches the same catch as a
                // failed read.
                if (string.IsNullOrEmpty(certpath))
                    throw new System.Exception("NoCert");
                // Outside a web host the key is fetched from the server address in
                // DB.POSTURLServer. Inside one it is read from the Server folder under the
                // application's physical path.
                if (!Func.IsWeb)
                    PRIVATE_KEY = Func.GetFileUrl(DB.POSTURLServer + certpath);
                else
                    PRIVATE_KEY = Func.ReadFile(System.Web.HttpContext.Current.Request.PhysicalApplicationPath + "/Server" + certpath);
            }
            catch
            {
                // Any failure to obtain the private key, including an empty path, is reported with
                // this single message asking the user to upload the key file.
                Func.ThrowExp("收钱吧缺少私钥证书，请到收支类型定义中上传私钥文件！");
            }
        }
        
    }
}
