/*
 * Calls a remote payment terminal API over HTTPS to activate a store terminal, take scanned-code
 * payments, refund, query and cancel orders, and sign the terminal in again once per day. Each
 * public entry point that takes IDataProvider and args unpacks positional arguments, builds an
 * SqbPayConfig from the database, and hands off to an overload that posts JSON. Every request body
 * is signed by hashing the body text plus a key with MD5 and sent with an Authorization header of
 * the form "<sn> <sign>". Replies are read through result_code and then biz_response. Results come
 * back in JsonOut, whose scale and error fields carry different data depending on the call and
 * outcome. SqbPayConfig loads per-store credentials and, unless told not to, refreshes them
 * through Checkin when the stored date is older than the database's current date.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Data;
using cnSql = System.Data.SqlClient.SqlConnection;
using cnOra = Oracle.DataAccess.Client.OracleConnection;
using cnSqlCe = System.Data.SqlServerCe.SqlCeConnection;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;

namespace Normetro.Frame.Common
{
public class SqbPay
{
	/// <summary>
	/// Base address for every endpoint; each method appends its own path to it.
	/// </summary>
	private static string api_domain = "https://vsi-api.shouqianba.com";

	/// <summary>
	/// args[0] is the activation code. With exactly two args, the second is a defstoreums id whose
	/// row supplies storeid, storeno and userid; otherwise args[1..3] are storeid, storeno and
	/// userid. On success the returned terminal SN and key are saved; any exception becomes
	/// jo.error.
	/// </summary>
	public static  JsonOut Activate(IDataProvider DB,params object[] args)
    {
        JsonOut jo = new JsonOut();
        try
        {
            string code = Func.ConvertStr(args[0]);
            int storeid = 0;
            int userid = 0;
            string storeno = "";
            if (args.Length == 2)
            {
                // The id column is selected but only columns 1 to 3 are read.
                DataRow dr1 = DB.ExecuteDataRowStr("select id,storeid,storeno,modifyid from defstoreums where id=:p1", args[1]);
                storeid = Func.ConvertInt(dr1[1]);
                storeno = Func.ConvertStr(dr1[2]);
                userid = Func.ConvertInt(dr1[3]);
            }
            else
            {
                storeid = Func.ConvertInt(args[1]);
                storeno = Func.ConvertStr(args[2]);
                userid = Func.ConvertInt(args[3]);
            }
            // isAct false skips the SN/KEY check and Checkin, because a terminal being activated
            // has no credentials yet.
            SqbPayConfig SPC = new SqbPayConfig(DB, storeid, storeno, userid, false);

            string url = api_domain + "/terminal/activate";
            JObject postdata = new JObject();
            postdata.Add(new JProperty("app_id", SPC.APPID));
            postdata.Add(new JProperty("code", code));
            postdata.Add(new JProperty("device_id", SPC.DEVID));
            postdata.Add(new JProperty("client_sn", SPC.DEVID));
            postdata.Add(new JProperty("name", SPC.STORENAME));
            postdata.Add(new JProperty("os_info", ""));
            postdata.Add(new JProperty("sdk_version", ""));
            // Activation is signed with the vendor key and identified by vendor_sn, while later
            // calls use the terminal key and terminal SN. Adding a string to the JObject uses its
            // ToString(), so the hashed text is exactly the body sent on the next line.
            string Authorization = getSign(postdata + SPC.vendor_key);
            string rs = httpPost(url, postdata.ToString(), Authorization, SPC.vendor_sn);
            JObject jr = JObject.Parse(rs);
            // A result_code of "200" only means the call itself was accepted; the business outcome
            // is inside biz_response.
            string result_code = jr["result_code"].ToString();
            if (result_code.Equals("200"))
            {
                string biz_response = jr["biz_response"].ToString();
                JObject jb = JObject.Parse(biz_response);
                // Stores the credentials on the row identified by SPC.ID and stamps sqbtime with
                // the database time, so SqbPayConfig does not check in again on the same day.
                DB.ExecuteNonQueryStr("update defstoreums set sqbsn=:p1,sqbkey=:p2,sqbtime=sysdate where id=:p3", jb["terminal_sn"], jb["terminal_key"], SPC.ID);
                jo.success = true;

            }
            else
            {
                jo.error = jr["error_message"].ToString();
            }
        }
        catch(Exception ex)
        {
            jo.error = ex.Message;
        }
        return jo;
    }

    /// <summary>
    /// Arguments: client order number, amount, scanned customer code, subject, storeid, storeno,
    /// userid. Any exception, including a network or parse failure, is returned as jo.error.
    /// </summary>
    public static JsonOut Pay(IDataProvider DB,params object[] args)
    {
        JsonOut jo = new JsonOut();
        try
        {
            string client_sn = Func.ConvertStr(args[0]);
            string total_amount = Func.ConvertStr(args[1]);
            string dynamic_id = Func.ConvertStr(args[2]);
            string subject = Func.ConvertStr(args[3]);
            // For example, a 70-character subject keeps only its first 64 characters.
            if (subject.Length > 64) subject = subject.Substring(0, 64);
            int storeid = Func.ConvertInt(args[4]);
            string storeno = Func.ConvertStr(args[5]);
            int userid = Func.ConvertInt(args[6]);
            // The four-argument constructor requires an activated terminal and may run Checkin
            // before the payment is sent.
            SqbPayConfig SPC = new SqbPayConfig(DB, storeid, storeno, userid);
            jo = Pay(SPC, total_amount, client_sn, dynamic_id, subject);
        }
        catch (Exception ex)
        {
            jo.error = ex.Message;
        }
        return jo;

    }

    /// <summary>
    /// On success, scale holds the order sn and error holds the payment channel name. A scale of
    /// "Timer" with success false marks a pending payment, and other states set error. Exceptions
    /// propagate to the public Pay, which catches them.
    /// </summary>
    private static JsonOut Pay(SqbPayConfig config,string total_amount, string client_sn,string dynamic_id,string subject)
    {
        string url = api_domain + "/upay/v2/pay";
        JObject postdata = new JObject();
        postdata.Add(new JProperty("terminal_sn", config.SN));
        postdata.Add(new JProperty("client_sn", client_sn));
        postdata.Add(new JProperty("total_amount", total_amount));
        postdata.Add(new JProperty("dynamic_id", dynamic_id));
        postdata.Add(new JProperty("subject", subject));
        postdata.Add(new JProperty("operator", config.OPR));
        string Authorization = getSign(postdata + config.KEY);
        string rs = httpPost(url, postdata.ToString(), Authorization, config.SN);
        JsonOut jo = new JsonOut();
        JObject jr = JObject.Parse(rs);
        string result_code = jr["result_code"].ToString();
        if (result_code.Equals("200"))
        {
            string biz_response = jr["biz_response"].ToString();
            JObject jb = JObject.Parse(biz_response);
            // getValue returns "" when result_code is absent, so that case falls to default.
            switch (getValue(jb, "result_code").ToUpper())
            {
                case "PAY_SUCCESS":
                    jo.success = true;
                    jo.scale = getValue(jb, "data/sn");
                    // Here error carries the channel name rather than a failure, so callers must
                    // read it according to success.
                    jo.error = getValue(jb, "data/payway_name");
                    break;
                case "PAY_IN_PROGRESS":
                    // No error is set, which lets a caller tell a pending payment (scale "Timer")
                    // from a failure (error set).
                    jo.scale = "Timer";
                    break;
                case "PAY_FAIL":
                case "FAIL":
                    // Direct indexing: if error_message is absent, ToString on null throws, and
                    // the public Pay turns that into jo.error.
                    jo.error = jb["error_message"].ToString();
                    break;
                case "PAY_FAIL_ERROR":
                    jo.error = "支付操作失败并且不确定第三方支付通道状态, 请联系客服";
                    break;
                case "PAY_FAIL_IN_PROGRESS":
                    jo.error = "支付操作失败中并且不清楚状态, 请联系客服";
                    break;
                default:
                    jo.error = "操作中，未知状态";
                    break;
            }
        }
        else
        {
            jo.error = jr["error_message"].ToString();
        }

        return jo;
    }

    /// <summary>
    /// args order: client order sn, refund request number, refund amount, storeid, storeno, userid.
    /// Exceptions become jo.error.
    /// </summary>
    public static JsonOut Refund(IDataProvider DB,params object[] args)
    {
        JsonOut jo = new JsonOut();
        try
        {
            string client_sn = Func.ConvertStr(args[0]);
            string refund_request_no = Func.ConvertStr(args[1]);
            string refund_amount = Func.ConvertStr(args[2]);
            int storeid = Func.ConvertInt(args[3]);
            string storeno = Func.ConvertStr(args[4]);
            int userid = Func.ConvertInt(args[5]);
            SqbPayConfig config = new SqbPayConfig(DB, storeid, storeno, userid);
                       
            jo = Refund(config, client_sn,refund_request_no, refund_amount);
        }
        catch (Exception ex)
        {
            jo.error = ex.Message;
        }
        return jo;

    }

    /// <summary>
    /// Has no try/catch, so network, parse or missing-field exceptions reach the caller. On
    /// success, scale holds the sn and error holds the channel name, as in Pay.
    /// </summary>
    public static JsonOut Refund(SqbPayConfig config, string client_sn,string refund_request_no, string refund_amount)
    {
        string url = api_domain + "/upay/v2/refund";
        JObject postdata = new JObject();
        postdata.Add(new JProperty("terminal_sn", config.SN));
        postdata.Add(new JProperty("client_sn", client_sn));
        postdata.Add(new JProperty("refund_request_no", refund_request_no));
        postdata.Add(new JProperty("operator", config.OPR));
        // refund_amount is already a string, so ToString leaves it unchanged.
        postdata.Add(new JProperty("refund_amount", refund_amount.ToString()));
        string Authorization = getSign(postdata + config.KEY);
        string rs = httpPost(url, postdata.ToString(), Authorization, config.SN);
        JsonOut jo = new JsonOut();
        JObject jr = JObject.Parse(rs);
        string result_code = jr["result_code"].ToString();
        if (result_code.Equals("200"))
        {
            string biz_response = jr["biz_response"].ToString();
            JObject jb = JObject.Parse(biz_response);
            switch (getValue(jb, "result_code").ToUpper())
            {
                case "REFUND_SUCCESS":
                    jo.success = true;
                    jo.scale = getValue(jb, "data/sn");
                    jo.error = getValue(jb, "data/payway_name");
                    break;
                case "REFUND_IN_PROGRESS":
                    // In-progress is reported through error with success false, unlike Pay's
                    // "Timer" marker in scale.
                    jo.error = "退款中";
                    break;
                case "REFUND_FAIL":
                case "FAIL":
                    jo.error = jb["error_message"].ToString();
                    break;
                case "REFUND_ERROR":
                    jo.error = "退款操作失败并且不确定第三方支付通状态, 请联系客服";
                    break;
                default:
                    // Indexing error_message directly throws if the field is absent.
                    jo.error = "操作中，" + jb["error_message"].ToString();
                    break;
            }
        }
        else
        {
            jo.error = jr["error_message"].ToString();
        }

        return jo;
    }

    /// <summary>
    /// args order: client order sn, storeid, storeno, userid. The credentials come from the config,
    /// which may check in first.
    /// </summary>
    public static JsonOut Query(IDataProvider DB,params object[] args)
    {
        JsonOut jo = new JsonOut();
        try
        {

            string client_sn = Func.ConvertStr(args[0]);
            int storeid = Func.ConvertInt(args[1]);
            string storeno = Func.ConvertStr(args[2]);
            int userid = Func.ConvertInt(args[3]);
            SqbPayConfig config = new SqbPayConfig(DB, storeid, storeno, userid);

            jo = Query(config.SN,config.KEY,client_sn);
        }
        catch (Exception ex)
        {
            jo.error = ex.Message;
        }
        return jo;
    }

    /// <summary>
    /// Switches on data/order_status rather than result_code. success is true for PAID, REFUNDED,
    /// PARTIAL_REFUNDED and CANCELED, so success alone does not mean paid. Only PAID puts the
    /// amount in scale and the channel name in error; the other success states put text in scale.
    /// </summary>
    public static JsonOut Query(string terminal_sn, string terminal_key, string client_sn)
    {
        string url = api_domain + "/upay/v2/query";
        JObject postdata = new JObject();
        postdata.Add(new JProperty("terminal_sn", terminal_sn));
        postdata.Add(new JProperty("client_sn", client_sn));
        string Authorization = getSign(postdata + terminal_key);
        string rs = httpPost(url, postdata.ToString(), Authorization, terminal_sn);
        JsonOut jo = new JsonOut();
        JObject jr = JObject.Parse(rs);
        string result_code = jr["result_code"].ToString();
        if (result_code.Equals("200"))
        {
            string biz_response = jr["biz_response"].ToString();
            JObject jb = JObject.Parse(biz_response);
            switch (getValue(jb, "data/order_status").ToUpper())
            {
                case "CREATED":
                    jo.scale = "订单已创建/支付中";
                    break;
                case "PAID":
                    jo.success = true;
                    jo.scale = getValue(jb, "data/total_amount");
                    jo.error = getValue(jb, "data/payway_name");
                    break;
                case "PAY_CANCELED":
                    jo.error = "支付失败并且已经成功充正";
                    break;
                case "PAY_ERROR":
                    jo.error = "支付失败，不确定是否已经成功充正,请联系收钱吧客服确认是否支付成功";
                    break;
                case "REFUNDED":
                    jo.success = true;
                    jo.scale = "已成功退款";
                    break;
                case "PARTIAL_REFUNDED":
                    jo.success = true;
                    jo.scale = "已成功部分退款";
                    break;
                case "REFUND_INPROGRESS":
                    jo.scale = "退款进行中";
                    break;
                case "REFUND_ERROR":
                    jo.error = "退款失败并且不确定第三方支付通道的最终退款状态";
                    break;
                case "CANCELED":
                    jo.success = true;
                    jo.scale = "客户端发起的撤单已成功";
                    break;
                case "CANCEL_ERROR":
                    jo.error = "客户端发起的撤单失败并且不确定第三方支付通道的最终状态";
                    break;
                case "CANCEL_INPROGRESS":
                    jo.scale = "撤单进行中";
                    break;
                case "INVALID_STATUS_CODE":
                    jo.error = "失败无效的状态码";
                    break;
                default:
                    // Uses getValue, so a missing error_message yields "" instead of throwing.
                    jo.error = getValue(jb, "error_message");
                    break;
            }
        }
        else
        {
            // On a non-200 reply the message goes to scale, not error, leaving error unset and
            // success false.
            jo.scale = jr["error_message"].ToString();
        }

        return jo;
    }

    /// <summary>
    /// args order is the same as for Query: client order sn, storeid, storeno, userid.
    /// </summary>
    public static JsonOut Void(IDataProvider DB,params object[] args)
    {
        JsonOut jo = new JsonOut();
        try
        {

            string client_sn = Func.ConvertStr(args[0]);
            int storeid = Func.ConvertInt(args[1]);
            string storeno = Func.ConvertStr(args[2]);
            int userid = Func.ConvertInt(args[3]);
            SqbPayConfig config = new SqbPayConfig(DB, storeid, storeno, userid);

            jo = Void(config.SN, config.KEY, client_sn);
        }
        catch (Exception ex)
        {
            jo.error = ex.Message;
        }
        return jo;
    }

    public static JsonOut Void(string terminal_sn, string terminal_key,string client_sn)
    {
        string url = api_domain + "/upay/v2/cancel";
        JObject postdata = new JObject();
        postdata.Add(new JProperty("terminal_sn", terminal_sn));
        postdata.Add(new JProperty("client_sn", client_sn));
        string Authorization = getSign(postdata + terminal_key);
        string rs = httpPost(url, postdata.ToString(), Authorization, terminal_sn);
        JsonOut jo = new JsonOut();
        JObject jr = JObject.Parse(rs);
        string result_code = jr["result_code"].ToString();
        if (result_code.Equals("200"))
        {
            string biz_response = jr["biz_response"].ToString();
            JObject jb = JObject.Parse(biz_response);
            // Compared exactly with no ToUpper, unlike the switches elsewhere. Direct indexing
            // throws if result_code is absent.
            string result_code2 = jb["result_code"].ToString();
            if (result_code2 == "CANCEL_SUCCESS")
            {
                jo.success = true;
                // On a successful cancel, scale carries the order's total amount.
                jo.scale = getValue(jb, "data/total_amount");
            }
            else jo.error = jb["error_message"].ToString();
        }
        else
        {
            jo.error = jr["error_message"].ToString();
        }
        return jo;
    }

    /// <summary>
    /// Returns the parsed biz_response, from which SqbPayConfig reads the new terminal_sn and
    /// terminal_key. A non-200 reply passes error_message to Func.ThrowExp, and null is returned if
    /// control comes back from it.
    /// </summary>
    public static JObject Checkin(string terminal_sn, string terminal_key, string device_id)
    {
        string url = api_domain + "/terminal/checkin";
        JObject postdata = new JObject();
        postdata.Add(new JProperty("terminal_sn", terminal_sn));
        postdata.Add(new JProperty("device_id", device_id));
        postdata.Add(new JProperty("os_info", ""));
        postdata.Add(new JProperty("sdk_version", ""));
        string Authorization = getSign(postdata + terminal_key);

        string rs = httpPost(url, postdata.ToString(), Authorization, terminal_sn);

        JObject jr = JObject.Parse(rs);
        string result_code = jr["result_code"].ToString();
        if (result_code.Equals("200"))
        {
            return JObject.Parse(jr["biz_response"].ToString());
        }
        else
        {
            string error_message = jr["error_message"].ToString();
            Func.ThrowExp(error_message);
            return null;
        }
    }

    

    /// <summary>
    /// The signature is the lowercase hex MD5 of the UTF-8 bytes of body text plus key, matching
    /// the UTF-8 body that httpPost sends.
    /// </summary>
    private static string getSign(string signStr)
    {
        return MD5(signStr);
    }


    private static string MD5(string value)
    {
        StringBuilder md5Builder = new StringBuilder("");
        string input = value;

        MD5 md5 = new MD5CryptoServiceProvider();

        byte[] pwds = md5.ComputeHash(Encoding.GetEncoding("UTF-8").GetBytes(input));
        for (int i = 0; i < pwds.Length; i++)
        {
            // "x2" pads each byte to two lowercase digits (0x0A becomes "0a"), so the 16-byte hash
            // gives 32 characters.
            md5Builder.AppendFormat("{0:x2}", pwds[i]);
        }
        return md5Builder.ToString();
    }

    /// <summary>
    /// The vendor_sn parameter carries the vendor SN for activation and the terminal SN for every
    /// other call. A non-success HTTP status makes GetResponse throw a WebException, which
    /// propagates to the caller.
    /// </summary>
    public static string httpPost(string url, string body, string sign,string vendor_sn)
    {
        HttpWebRequest request = null;
        UTF8Encoding encoding = new UTF8Encoding();
        // ContentLength uses the UTF-8 byte count, not the character count; a subject of 64
        // Chinese characters takes 192 bytes.
        byte[] bytes = encoding.GetBytes(body);

        if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
        {
            request = WebRequest.Create(url) as HttpWebRequest;

        }
        else
        {
            request = WebRequest.Create(url) as HttpWebRequest;
        }


        request.Method = "POST";
        request.ContentType = "application/json";
        request.Headers.Add(HttpRequestHeader.Authorization, vendor_sn + " " + sign);
        request.ContentLength = bytes.Length;

        Stream requestStream = request.GetRequestStream();
        requestStream.Write(bytes, 0, bytes.Length);
        requestStream.Close();
        HttpWebResponse response = (HttpWebResponse)request.GetResponse();
        string result = string.Empty;

        Encoding reqencoding = Encoding.GetEncoding("UTF-8");
        Stream s = response.GetResponseStream();
        StreamReader sRead = new StreamReader(s, reqencoding);
        result = sRead.ReadToEnd();
        response.Close();
        return result;
    }

    /// <summary>
    /// Unsigned variant that catches WebException and reads e.Response, so an error reply's body is
    /// returned as text instead of thrown.
    /// </summary>
    public static string HttpPost(string url, string body)
    {
        HttpWebRequest request;
        byte[] bytes = Encoding.UTF8.GetBytes(body);
        if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
        {
            request = WebRequest.Create(url) as HttpWebRequest;

        }
        else
        {
            request = WebRequest.Create(url) as HttpWebRequest;
        }

        request.Method = "POST";
        request.ContentType = "application/json";
        request.ContentLength = bytes.Length;
        Stream requestStream = request.GetRequestStream();
        requestStream.Write(bytes, 0, bytes.Length);
        requestStream.Close();

        HttpWebResponse resp;
        Encoding reqencoding = Encoding.GetEncoding("UTF-8");

        try
        {
            resp = (HttpWebResponse)request.GetResponse();
        }
        catch (WebException e)
        {
            resp = (HttpWebResponse)e.Response;
        }

        StreamReader sr = new StreamReader(resp.GetResponseStream(), reqencoding);
        string result = sr.ReadToEnd();
        resp.Close();

        return result;
    }
    /// <summary>
    /// Walks a slash-separated path: "data/sn" reads data["data"]["sn"], and empty segments are
    /// skipped, so "/data//sn" gives the same result. A missing key gives null and returns "".
    /// Indexing a non-object token by name throws, which is caught and also returns "".
    /// </summary>
    public static string getValue(JObject data, string xpath)
    {
        string rs = "";
        bool succ = false;
        JToken jt = data;
        string[] paths=xpath.Split('/');
        try
        {
            foreach(string s in paths)
            {
                if (string.IsNullOrEmpty(s)) continue;

                if (jt != null)
                {
                    jt = jt[s];
                }
                else
                {
                    break;
                }
            }

            if (jt != null)
            {
                succ = true;
                rs = jt.ToString();
            }
        }
        catch (Exception)
        {
            rs = "";
            succ = false;
        }

        return rs;
    }

}

/// <summary>
/// Holds one store terminal's vendor and terminal credentials, loaded by the "GetSqbPay" command.
/// </summary>
public class SqbPayConfig
{
    /// <summary>
    /// Row id used as the key when Activate and the constructor write credentials back to
    /// defstoreums.
    /// </summary>
    public int ID;
    public string APPID;
    public string vendor_sn;
    public string vendor_key;
    public string DEVID;
    public string STORENAME;
    /// <summary>
    /// SN and KEY are the terminal credentials, set by activation and replaced by each Checkin.
    /// </summary>
    public string SN;
    public string KEY;
    /// <summary>
    /// Time the credentials were last stored; only its date part is compared.
    /// </summary>
    public DateTime TIME;
    public string OPR;
    public string MEMO;

    /// <summary>
    /// Used by payment calls: isAct is true, so it requires credentials and may check in.
    /// </summary>
    public SqbPayConfig(IDataProvider DB, int storeid, string storeno, int userid) : 
        this (DB,storeid,storeno,userid,true) { }
    public SqbPayConfig(IDataProvider DB, int storeid, string storeno, int userid, bool isAct)
    {
        // The columns are read by name, so the row "GetSqbPay" returns must contain every one of
        // them.
        DataRow dr = DB.ExecuteDataRow("GetSqbPay", storeid, storeno, userid);
        ID = Func.ConvertInt(dr["ID"]);
        APPID= dr["APPID"].ToString();
        vendor_sn = dr["vendor_sn"].ToString();
        vendor_key = dr["vendor_key"].ToString();
        DEVID = dr["DEVID"].ToString();
        STORENAME = dr["STORENAME"].ToString();
        SN = Func.ConvertStr(dr["SQBSN"]);
        KEY = Func.ConvertStr(dr["SQBKEY"]);
        TIME = Func.ConvertDate(dr["SQBTIME"]);
        OPR = Func.ConvertStr(dr["OPR"]);
        MEMO = Func.ConvertStr(dr["MEMO"]);

        if (isAct)
        {
            // Both SN and KEY must be set; otherwise an exception naming the storeno is thrown.
            if (Func.IsNull(SN) || Func.IsNull(KEY)) Func.ThrowExp("请先激活POS机号 " + storeno);

            DateTime dt = Func.ConvertDate(DB.ExecuteScalar("getsysdate"));
            // Only dates are compared. If TIME is late yesterday and the database time is early
            // today, Checkin runs; a second call the same day finds equal dates and skips it. A
            // Checkin failure propagates out of the constructor.
            if (dt.Date > TIME.Date)
            {
                JObject jb = SqbPay.Checkin(SN, KEY, DEVID);
                if (jb != null)
                {
                    SN = jb["terminal_sn"].ToString();
                    KEY = jb["terminal_key"].ToString();
                    TIME = dt;
                    // Saves the refreshed SN and KEY, with TIME set to the database date, so later
                    // configs that day reuse them.
                    DB.ExecuteScalarStr("update defstoreums set sqbsn=:p1, sqbkey=:2, sqbtime=:p3 where id=:4", SN, KEY, TIME, ID);
                }
            }
        }
    }
}
}
