/*
 * Implements IDataProvider by forwarding every database call to a remote HTTP endpoint instead of
 * a local connection. Each Execute* method names its operation in the request type and passes the
 * procedure or SQL text as the query, with its arguments. GetJsonIn packs these with the token
 * into a JsonIn. The private PostHttp chain then serializes that to JSON, gzip-compresses it,
 * posts it to POSTURL plus "/API.ashx", and turns the gzip JSON reply into a JsonOut whose scale
 * or data field the caller unwraps. POSTURL must be set, by SetPostUrl or WmsInit, before any
 * call, and BindData must come before ExecSaveSQL because both share _bindData.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using System.Configuration;
using System.IO;
using System.Text;
using System.Net;

namespace Normetro.Frame.Common
{
    public class HttpProvider : IDataProvider
    {
        /// <summary>
        /// Base address; PostHttp appends "/API.ashx" to it for every request.
        /// </summary>
        public string _POSTURL;   
        /// <summary>
        /// Set by SetPostUrl to POSTURL followed by "/Server".
        /// </summary>
        public string _POSTURLServer;  
        /// <summary>
        /// Built by SetPostUrl as the scheme plus the bare host, without port or path.
        /// </summary>
        public string _POSTURLHost;    //eBoss 应用服务器域名
        /// <summary>
        /// Sent with every request unless an XmlDocument argument carries its own token element.
        /// </summary>
        public string _TOKEN;

        public string POSTURLHost
        {
            get { return _POSTURLHost; }
            set { _POSTURLHost = value; }
        }


        public string POSTURL
        {
            get { return _POSTURL; }
            set { _POSTURL = value; }
        }


        public string POSTURLServer
        {
            get { return _POSTURLServer; }
            set { _POSTURLServer = value; }
        }


        public string TOKEN
        {
            get { return _TOKEN; }
            set { _TOKEN = value; }
        }
        //秒
        public int _timeOut=20;
        /// <summary>
        /// Given in seconds; PostHttp multiplies it by 1000, so the default of 20 becomes 20000 ms.
        /// </summary>
        public int TimeOut
        {
            get { return _timeOut; }
            set { _timeOut = value; }
        }

        public void SetPostUrl(string url)
        {
            POSTURL = "http://" + url + (url.Contains("/") ? "" : "/eBoss_YUN");
            POSTURLServer = POSTURL + "/Server";

            string temp = url;
            if (temp.Contains(":"))
                temp = temp.Substring(0, temp.IndexOf(":"));
            else if (temp.Contains("/"))
                temp = temp.Substring(0, temp.IndexOf("/"));
            POSTURLHost = "http://" + temp;
        }
        //以下的才是客户需要的 

        private JsonIn GetJsonIn(string type, string query, params object[] args)
        {
            // Starts from the provider token; an XML argument below may replace it for this
            // request only.
            JsonIn body = new JsonIn();
            body.token = TOKEN;
            body.type = type;
            body.query = query;

            // Rewrites the caller's args array in place, so each XmlDocument is replaced by the
            // outer XML of its last top-level node, which is the root element even when an XML
            // declaration comes first. A token element directly under that root overrides TOKEN.
            for (int i = 0; i < args.Length; i++)
                if (args[i] is XmlDocument)
                {
                    XmlDocument doc = (XmlDocument)args[i];
                    XmlNode node = doc.LastChild.SelectSingleNode("token");
                    if (node != null)
                        body.token = node.InnerText;
                    args[i] = doc.LastChild.OuterXml;
                }

            body.args = args;
            return body;
        }

        //函数
        public JsonOut PostHttp(string type, string query, params object[] args)
        {
            // Uses the TimeOut property, whereas the next overload takes a per-call timeout in
            // seconds.
            return PostHttp((object)GetJsonIn(type, query, args));
        }
        public JsonOut PostHttp(string type, int timeout, string query, params object[] args)
        {
            return PostHttp((object)GetJsonIn(type, query, args), timeout);
        }
        //返回多个结果集
        public JsonOut PostHttpMT(string type, string query, int rsts, params object[] args)
        {
            // rsts tells the server how many result sets to return; it is serialized with the rest
            // of the JsonIn.
            JsonIn body = GetJsonIn(type, query, args);
            body.rsts = rsts;
            return PostHttp((object)body);
        }

        private JsonOut PostHttp(object body)
        {
            // All overloads end in PostHttp(string, int), which sends the already-serialized JSON
            // text.
            return PostHttp(Newtonsoft.Json.JsonConvert.SerializeObject(body), TimeOut);
        }
        private JsonOut PostHttp(object body, int timeout)
        {
            return PostHttp(Newtonsoft.Json.JsonConvert.SerializeObject(body), timeout);
        }
        private JsonOut PostHttp(string body)
        {
            return PostHttp(body, TimeOut);
        }
        private JsonOut PostHttp(string body,int timeout)
        {
            // Each call creates a new request; nothing is kept between calls apart from the
            // provider properties.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(POSTURL+"/API.ashx");

            request.ContentType = "application/octet-stream";
            request.Method = "POST";
            request.Timeout = timeout * 1000;// 超时时间 

            // With the CmdSql app setting equal to "1", the request is logged. The body is
            // deserialized again and its token cleared so the token is not written to the log, and
            // any logging failure is swallowed so it cannot stop the request.
            if (ConfigurationManager.AppSettings["CmdSql"] == "1")
            {
                Func.WriteLog("\r\n\r\n--请求 " + Const.NOW);
                try
                {
                    JsonIn input = Newtonsoft.Json.JsonConvert.DeserializeObject<JsonIn>(body);
                    input.token = null;
                    Func.WriteLog("\r\n" + Newtonsoft.Json.JsonConvert.SerializeObject(input));
                    Func.WriteLog("\r\n" + input.query);
                    if (input.args.Length > 0)
                        Func.WriteLog("\r\n" + Newtonsoft.Json.JsonConvert.SerializeObject(input.args));
                }catch{}
            }
           
            // The body goes out as gzip-compressed UTF-8 JSON, which is why the content type is
            // octet-stream rather than JSON.
            byte[] buf = Compress(body);

            request.ContentLength = buf.Length;
            Stream stream = request.GetRequestStream();
            stream.Write(buf, 0, buf.Length);
            stream.Flush();
            stream.Close();

            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            Stream dataStream = response.GetResponseStream();

            // The reply is always read as gzip; a reply that is not gzip-compressed fails here
            // before any JSON parsing.
            ICSharpCode.SharpZipLib.GZip.GZipInputStream zlibStream = new ICSharpCode.SharpZipLib.GZip.GZipInputStream(dataStream);  
            StreamReader reader = new StreamReader(zlibStream);
            string str = reader.ReadToEnd();
            JsonOut output = Newtonsoft.Json.JsonConvert.DeserializeObject<JsonOut>(str);
            zlibStream.Close();
            reader.Close();
            request.Abort();
            response.Close();
            if (ConfigurationManager.AppSettings["CmdSql"] == "1")
            {
                Func.WriteLog("\r\n\r\n--返回 " + Const.NOW + "\r\n" + str);
            }

            // An empty reply deserializes to null and is turned into a failed JsonOut with an
            // error text, so the error handling below still applies.
            if (output == null)
            {
                output = new JsonOut();
                output.error = "返回空值！";
            }

            // Failures with no error text pass through silently. A "NoToken" error with a UI
            // present offers to log in again: if system flag 3004 is set the application restarts,
            // otherwise the login dialog is shown. Either way the failed output is still returned
            // to the caller. Every other error goes to Func.ThrowExp.
            if (!output.success && output.error != null)
            {
                if (Func.UI != null && output.error.Contains("NoToken"))
                {
                    if (Func.UI.ShowQuestion("令牌失效，或许有人在其他地方登录，是否重登？"))
                        if (Func.UI.FM.GetSysFlg(3004))
                            System.Windows.Forms.Application.Restart();
                        else if (Normetro.Frame.WinUI.CheckLogin.Login())
                            Func.UI.ShowMessage("重登成功，请继续操作");
                }
                else
                    Func.ThrowExp(output.error);
            }
            return output;
        }
        /// <summary>
        /// Returns true when any response arrives within one second. Error status codes raise
        /// WebException and, like timeouts and bad URLs, yield false.
        /// </summary>
        public static bool Exists(string url)
        {
            try
            {
                WebRequest req = WebRequest.Create(url);
                req.Timeout = 1000;// 超时时间 
                req.GetResponse();
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// 对字符串做GZip压缩
        /// </summary>
        /// <param name="data">待压缩的字符串</param>
        /// <returns>压缩后的byte数组</returns>
        public static byte[] Compress(string data)
        {
            // Closing the writer also closes the gzip stream, which writes the gzip trailer;
            // ToArray still works on a closed MemoryStream, so the returned bytes are complete.
            MemoryStream ms = new MemoryStream();
            ICSharpCode.SharpZipLib.GZip.GZipOutputStream zip = new ICSharpCode.SharpZipLib.GZip.GZipOutputStream(ms);
            StreamWriter writer = new StreamWriter(zip, System.Text.Encoding.UTF8);
            writer.Write(data);
            writer.Close();
            return ms.ToArray();
        }




        public string ConnUser  //本机数据库用户
        {
            get{return "";}
        }

        public string ConnectionString
        {
            get{return "";}
        }

        /// <summary>
        /// Return the first row and first column of the first sql query result as string
        /// </summary>
        public string ExecuteScalar(string proc, params object[] args)
        {
            // The server returns the scalar as a string in JsonOut.scale, whatever its database
            // type.
            return PostHttp("ExecuteScalar", proc, args).scale;
        }
        public string ExecuteScalarStr(string sql, params object[] args)
        {
            return PostHttp("ExecuteScalarStr", sql, args).scale;
        }
        public string ExecuteScalarSql(string sql, params object[] args)
        {
            return PostHttp("ExecuteScalarSql", sql, args).scale;
        }

        /// <summary>
        /// Execute a sql procedure that has no query result, the return value indicate the rows affected
        /// </summary>
        public int ExecuteNonQuery(string proc, params object[] args)
        {
            // The affected-row count also comes back as a string in scale and is converted here.
            return Func.ConvertInt(PostHttp("ExecuteNonQuery", proc, args).scale);
        }
        public int ExecuteNonQueryStr(string sql, params object[] args)
        {
            return Func.ConvertInt(PostHttp("ExecuteNonQueryStr", sql, args).scale);
        }

        /// <summary>
        /// Execute a sql procedure that returns a reader, the returned value should always be handled with in a block like:
        ///   using(IDataReader rdr=ExecuteReader("sql"))
        ///   {Read(rdr);}
        /// </summary>
        public IDataReader ExecuteReader(string proc, params object[] args)
        {
            return null;
        }
        public IDataReader ExecuteReaderStr(string sql, params object[] args)
        {
            return null;
        }

        /// <summary>
        /// Execute a sql procedure that returns a dataset
        /// </summary>
        public DataSet ExecuteDataSet(string proc, params object[] args)
        {
            return PostHttp("ExecuteDataSet", proc, args).data;
        }
        //返回多个结果集
        public DataSet ExecuteDataSetMT(string proc, int rsts, params object[] args)
        {
            return PostHttpMT("ExecuteDataSetMT", proc, rsts, args).data;
        }

        public DataSet ExecuteDataSetStr(string sql, params object[] args)
        {
            return PostHttp("ExecuteDataSetStr", sql, args).data;
        }
        public DataSet ExecuteDataSetStrMT(string sql)
        {
            // Sends rsts 0 and no arguments.
            return PostHttpMT("ExecuteDataSetStrMT", sql, 0).data;
        }

        public DataSet ExecuteDataSetSql(string sql, params object[] args)
        {
            return PostHttp("ExecuteDataSetSql", sql, args).data;
        }
        public DataSet ExecuteDataSetSqlMT(string sql, int rsts, params object[] args)
        {
            return PostHttpMT("ExecuteDataSetSqlMT", sql, rsts, args).data;
        }
        //返回首行
        public DataRow ExecuteDataRow(string proc, params object[] args)
        {
            // Returns the first row of the first table, or null when there are no tables or no
            // rows.
            DataSet ds = ExecuteDataSet(proc, args);
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                return ds.Tables[0].Rows[0];
            return null;
        }
        public DataRow ExecuteDataRowStr(string sql, params object[] args)
        {
            DataSet ds = ExecuteDataSetStr(sql, args);
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                return ds.Tables[0].Rows[0];
            return null;
        }
        public DataRow ExecuteDataRowSql(string sql, params object[] args)
        {
            DataSet ds = ExecuteDataSetSql(sql, args);
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                return ds.Tables[0].Rows[0];
            return null;
        }


        /// <summary>
        /// Execute a sql procedure in a Transaction that returns a dataset
        /// </summary>
        public DataSet ExecuteTrans(string proc, params object[] args)
        {
            // A transaction that returns a single result set, so it is ExecuteTransMT with rsts 1.
            return ExecuteTransMT(proc, 1, args);
        }
        public DataSet ExecuteTransMT(string proc, int rsts, params object[] args)
        {
            return PostHttpMT("ExecuteTransMT", proc, rsts, args).data;
        }
        public DataSet ExecuteTransSql(string sql, params object[] args)
        {
            return ExecuteTransSqlMT(sql, 1, args);
        }
        public DataSet ExecuteTransSqlMT(string sql,int rsts, params object[] args)
        {
            return PostHttpMT("ExecuteTransSqlMT", sql, rsts, args).data;
        }

        /// <summary>
        /// Get the database server time clock,only the time part not contain the date part
        /// </summary>
        public DateTime GetTimeStamp()
        {
            // Casts the first column of the single returned row; the cast fails if the server
            // returns no row or a non-date value.
            return (DateTime)ExecuteDataRowStr("select systimestamp from dual")[0];
        }
        /// <summary>
        /// Get the database server day,only the date part not contain the time part
        /// </summary>
        public DateTime GetDate()
        {
            return (DateTime)ExecuteDataRowStr("select sysdate from dual")[0];
        }

        /// <summary>
        /// Get Variables(out to UI)
        /// </summary>
        public string GetSysVar(int code, int cid)
        {
            return ExecuteScalar("GetSysVar", code, cid);
        }
        public void SetSysVar(int code, int cid, string val)
        {
            ExecuteNonQuery("SetSysVar", code, cid, val);
        }
        public DataTable GetSysVars(string codes, int cid)
        {
            // Returns only the first table of the result.
            return ExecuteDataSet("GetSysVars", codes, cid).Tables[0];
        }
        public DataTable GetUserVars(string codes, int userid)
        {
            return ExecuteDataSet("GetUserVars", codes, userid).Tables[0];
        }

        #region 数据集保存与过程
        /// <summary>
        /// Holds the data set registered by BindData until ExecSaveSQL submits its changes.
        /// </summary>
        private DataSet _bindData;

        /// <summary>
        /// 绑定待保存的数据集，ExecSaveSQL 把其中的改动提交到服务器
        /// </summary>
        public void BindData(DataSet ds)
        {
            _bindData = ds;
        }

        /// <summary>
        /// 把绑定数据集中改动的行（XML）提交到服务器保存，成功后接受改动
        /// </summary>
        public void ExecSaveSQL()
        {
            // Does nothing when nothing is bound or GetChanges finds no changed rows.
            if (_bindData == null) return;
            DataSet changes = _bindData.GetChanges();
            if (changes == null) return;
            List<string> tables = new List<string>();
            foreach (DataTable t in changes.Tables)
                tables.Add(t.TableName);
            // The query is the comma-joined names of the changed tables, for example "A,B", and
            // the only argument is the changes as XML. AcceptChanges runs only after PostHttp
            // returns, so if it throws, the rows stay pending and can be saved again.
            PostHttp("ExecSaveSQL", string.Join(",", tables.ToArray()), Func.GetXml(changes));
            _bindData.AcceptChanges();
        }

        /// <summary>
        /// 执行过程，出错时错误信息放入 msg 而不抛出；成功时 msg 为空
        /// </summary>
        public void Execute(string proc, object[] args, ref string msg)
        {
            try
            {
                // A null args is replaced by an empty array, because GetJsonIn reads args.Length.
                ExecuteNonQuery(proc, args ?? new object[0]);
                msg = "";
            }
            catch (Exception ex)
            {
                // Errors become msg text instead of propagating, so callers must check msg.
                msg = Func.GetErrMsg(ex);
            }
        }
        #endregion

        #region WMS 中台接口（同一 API.ashx 协议）
        /// <summary>
        /// 下载截止时间的默认值：当前时间
        /// </summary>
        public DateTime DefaultEndTime
        {
            // Read once per download in WmsGet, so the window's end and the returned end are the
            // same instant.
            get { return DateTime.Now; }
        }

        /// <summary>
        /// 没有设置地址时取本公司的 WMS 接口地址和令牌（SysParm_GetWMS）
        /// </summary>
        private void WmsInit()
        {
            // Runs only while POSTURL is empty. It reads the address from column 0 and the token
            // from column 1 of SysParm_GetWMS through Func.UI.DB, and it sets POSTURL directly, so
            // POSTURLServer and POSTURLHost keep their earlier values.
            if (!string.IsNullOrEmpty(POSTURL)) return;
            DataRow dr = Func.UI.DB.ExecuteDataRow("SysParm_GetWMS", Func.UI.CID, 0);
            if (dr == null) Func.ThrowExp("请先设置WMS接口参数！");
            POSTURL = dr[0].ToString();
            TOKEN = dr[1].ToString();
        }

        private static List<T> ToList<T>(DataSet ds)
        {
            if (ds == null || ds.Tables.Count == 0) return new List<T>();
            // Round-trips the first table through JSON, so each column maps to the matching
            // property of T; returns an empty list when there is no table.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<List<T>>(Newtonsoft.Json.JsonConvert.SerializeObject(ds.Tables[0]));
        }

        /// <summary>
        /// 下载上次下载时间（syspara apiGetStyle）到 now 之间变动的款式；成功时 last 为 now
        /// </summary>
        public bool GetStyle(ref List<T_Style> styles, DateTime now, ref DateTime last)
        {
            WmsInit();
            // The window start comes from the syspara row with code apiGetStyle, read through
            // Func.UI.DB rather than this provider. This method only reports now in last; it does
            // not store it.
            DateTime start = Func.ConvertDate(Func.UI.DB.ExecuteScalarStr("select value from syspara where code=:1", "apiGetStyle"));
            styles = ToList<T_Style>(ExecuteDataSet("WMSAPI_STYLE_GET", start, now));
            last = now;
            return true;
        }

        /// <summary>
        /// 下载上次下载时间（系统参数 4536 入库 / 4537 出库）到 end 之间的单号；成功时 last 为 end
        /// </summary>
        public bool WMSAPI_GetID(int type, ref List<T_InStock> ids, DateTime end, ref DateTime last)
        {
            WmsInit();
            // type 0 reads system variable 4536 and any other value reads 4537, to get the start
            // of the window.
            DateTime start = Func.ConvertDate(Func.UI.DB.GetSysVar(type == 0 ? 4536 : 4537, Func.UI.CID));
            ids = ToList<T_InStock>(ExecuteDataSet("WMSAPI_GETID", type, start, end));
            last = end;
            return true;
        }

        /// <summary>
        /// 按单号取预配单，填入 obj；没有该单时返回 false
        /// </summary>
        public bool WMSAPI_PreAllocateGet(int type, string code, ref T_PreAllocate obj, string filter)
        {
            WmsInit();
            DataSet ds = ExecuteDataSet("WMSAPI_PREALLOCATE_GET", type, code, filter);
            List<T_PreAllocate> ls = ToList<T_PreAllocate>(ds);
            // obj is left unchanged when no row comes back.
            if (ls == null || ls.Count == 0 || ls[0] == null) return false;
            obj = ls[0];
            return true;
        }

        /// <summary>
        /// 下载调拨入库单（code 为空时按时间 last 起）；ls 为各单内容，end 为本次截止时间
        /// </summary>
        public void BusProInGet(DateTime last, string code, ref DateTime end, ref List<string> ls)
        {
            WmsGet("WMSAPI_PROIN_GET", last, code, ref end, ref ls);
        }

        /// <summary>
        /// 下载物料采购单（code 为空时按时间 last 起）；ls 为各单内容，end 为本次截止时间
        /// </summary>
        public void AccProvideMinGet(DateTime last, string code, ref DateTime end, ref List<string> ls)
        {
            WmsGet("WMSAPI_ACCPROVIDEMIN_GET", last, code, ref end, ref ls);
        }

        private void WmsGet(string proc, DateTime last, string code, ref DateTime end, ref List<string> ls)
        {
            WmsInit();
            DateTime now = DefaultEndTime;
            // A null code is sent as an empty string.
            DataSet ds = ExecuteDataSet(proc, last, now, code ?? "");
            // Rows are appended to an existing list rather than replacing it; only the first
            // column of each row is kept, as a string.
            if (ls == null) ls = new List<string>();
            if (ds != null && ds.Tables.Count > 0)
                foreach (DataRow dr in ds.Tables[0].Rows)
                    ls.Add(Func.ConvertStr(dr[0]));
            // end is the instant captured before the request, so using it as the next last leaves
            // no gap between windows.
            end = now;
        }
        #endregion

        // aliases
        public DataTable ExecuteDataTable(string proc, params object[] args)
        {
            // Takes the first table without checking, so an empty data set throws here.
            return ExecuteDataSet(proc, args).Tables[0];
        }
        public DataTable ExecuteDataTableStr(string sql, params object[] args)
        {
            return ExecuteDataSetStr(sql, args).Tables[0];
        }
    }
}
