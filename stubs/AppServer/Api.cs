// Stand-in for the vendor's application server (API.ashx; not available): runs one request. Stored
// procedure types call the PL/pgSQL function of that name with p1..pn (plus OUT r_out or refcursors
// r_out1..r_outN), text types run the client's SQL with its :1/:p1 binds, all through the
// Oracle.DataAccess stand-in, the same way src/Common/OracleProvider.cs builds its commands.
using System;
using System.Collections.Generic;
using System.Data;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Oracle.DataAccess.Client;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

namespace AppServer
{
    public class ApiException : Exception
    {
        public ApiException(string message) : base(message) { }
    }

    public class Api
    {
        readonly string _conn;

        public Api(string conn) { _conn = conn; }

        /// <summary>Calls that need no token: the ones made before (or instead of) a login.</summary>
        static readonly string[] NoTokenProcs = { "CHECKLOGINTEST", "CHECKLOGIN", "CHECKLOGAUTO" };

        /// <summary>Licence checks: this stand-in has no licence server, so they always refuse.</summary>
        static readonly string[] LicenceTypes = { "MacCodeGet", "MacCodeReset" };

        /// <summary>
        /// Result sets whose rows the client reads through DataTable.Select on a column. An empty JSON
        /// array comes back as a table without columns, and that Select throws; so when one of these
        /// is empty it is sent as one all-null row, which no Select matches. Key: procedure, value:
        /// indexes of the result sets.
        /// </summary>
        static readonly Dictionary<string, int[]> PadEmpty = new Dictionary<string, int[]>(StringComparer.OrdinalIgnoreCase)
        {
            { "SysModule_Get2", new[] { 1 } },   // FormMain: Tables[1].Select("Parentid=..")
            { "SysTable_Gets", new[] { 1 } },    // CommonClasses: Tables[1].Select("TableId=..")
            { "SysStatus_Gets2", new[] { 1 } },  // DataHelper: Tables[1].Select("MasterId=..")
        };

        static readonly Regex SqlText = new Regex(@"^\s*\(?\s*(select|with)\b", RegexOptions.IgnoreCase);
        static readonly Regex ProcName = new Regex(@"^[A-Za-z_][A-Za-z0-9_$#]*(\.[A-Za-z_][A-Za-z0-9_$#]*)?$");
        static readonly Regex Block = new Regex(@"^\s*(declare|begin)\b", RegexOptions.IgnoreCase);

        public JsonOut Call(JsonIn req)
        {
            object[] args = Args(req.args);
            string query = req.query ?? "";
            switch (req.type)
            {
                case "ExecuteScalar": return Proc(req, query, -1, false, args, Kind.Scalar);
                case "ExecuteNonQuery": return Proc(req, query, 0, false, args, Kind.NonQuery);
                case "ExecuteDataSet":
                    // List search sends generated SQL text under this type (Builder.List.cs, DoSearch).
                    if (SqlText.IsMatch(query)) return Text(req, query, 0, false, args, Kind.DataSet);
                    return Proc(req, query, 1, false, args, Kind.DataSet);
                case "ExecuteDataSetMT": return Proc(req, query, Math.Max(req.rsts, 1), false, args, Kind.DataSet);
                case "ExecuteTransMT": return Proc(req, query, Math.Max(req.rsts, 1), true, args, Kind.DataSet);
                case "ExecuteScalarStr": return Text(req, query, 0, false, args, Kind.Scalar);
                case "ExecuteScalarSql": return Text(req, query, -1, false, args, Kind.Scalar);
                case "ExecuteNonQueryStr": return Text(req, query, 0, false, args, Kind.NonQuery);
                case "ExecuteDataSetStr": return Text(req, query, 0, false, args, Kind.DataSet);
                case "ExecuteDataSetSql": return Text(req, query, 1, false, args, Kind.DataSet);
                case "ExecuteDataSetSqlMT": return Text(req, query, Math.Max(req.rsts, 1), false, args, Kind.DataSet);
                case "ExecuteTransSqlMT": return Text(req, query, Math.Max(req.rsts, 1), true, args, Kind.DataSet);
                case "ExecuteDataSetStrMT": return TextMT(req, query);
            }
            if (Array.IndexOf(LicenceTypes, req.type) >= 0)
                throw new ApiException("许可服务器不可用，拒绝" + req.type);
            // Types whose real server posts on to an outside API (no SQL function can): the YZ gateway.
            if (req.type == "PostYZ") return PostYZ(req, query, args);
            if (req.type == "YZHttp") return YZHttp(req, query, args);
            // The loyalty service (发券, Builder.MLGIFT).
            if (req.type == "YBSHttp") return YBSHttp(req, query, args);
            // The list toolbar's 导入: loads an uploaded file into the table (Import.cs).
            if (req.type == "SysImport") return Import.Run(_conn, req);
            // DEFPOSOFF_DOPOSZIP: packs the offline POS master data (PosZip.cs).
            if (req.type == "DoPosZip") return PosZip.Run(_conn, req);
            // Any other type X is served by the PL/pgSQL function api_X(query, args...) when one exists
            // (sql/*.sql); its OUT r_out comes back in scale.
            if (ProcName.IsMatch(req.type ?? "") && HasFunction("api_" + req.type))
            {
                object[] all = new object[args.Length + 1];
                all[0] = query;
                Array.Copy(args, 0, all, 1, args.Length);
                return Proc(req, "api_" + req.type, -1, true, all, Kind.Scalar);
            }
            throw new ApiException("应用服务器未实现请求类型 " + req.type);
        }

        /// <summary>
        /// PostYZ (query = JSON body, args[0] = method), as the server side of YZAPI.PostYZ: posts the body to
        /// the YZ gateway at the address the YZAPI form saved (yzapi.url; when empty App.config YZUrl), {0} =
        /// method, with headers app-id, sign-type RSA, ts and sign = SHA1withRSA of "app-id=..&amp;sign-type=RSA&amp;ts=.."
        /// under the company's key (yzapi.appid, yzapi.pkey: Base64 PKCS#8 or PKCS#1); the gateway's answer comes
        /// back in scale.
        /// </summary>
        JsonOut PostYZ(JsonIn req, string query, object[] args)
        {
            string appId, key, url;
            using (OracleConnection c = Open())
            {
                CheckToken(c, req, false);
                using (OracleCommand cmd = new OracleCommand("select a.appid, a.pkey, a.url from yzapi a, sysuser u where a.cid = u.cid and u.token = :1", c))
                {
                    cmd.Parameters.Add(new OracleParameter("p1", req.token));
                    using (IDataReader rd = cmd.ExecuteReader())
                    {
                        if (!rd.Read()) throw new ApiException("未设置有赞接口参数");
                        appId = Convert.ToString(rd[0]);
                        key = Convert.ToString(rd[1]);
                        url = Convert.ToString(rd[2]);
                    }
                }
            }
            if (string.IsNullOrEmpty(url)) url = ConfigurationManager.AppSettings["YZUrl"];
            if (string.IsNullOrEmpty(url)) throw new ApiException("应用服务器未设置有赞网关地址 YZUrl（AppServer.exe.config）");
            if (key.Length == 0) throw new ApiException("未设置有赞接口秘钥");
            string ts = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString(CultureInfo.InvariantCulture);
            byte[] der = Convert.FromBase64String(Regex.Replace(Regex.Replace(key, "-----[^-]+-----", ""), @"\s", ""));
            Asn1Sequence seq = Asn1Sequence.GetInstance(der);
            AsymmetricKeyParameter pk;
            if (seq.Count >= 9)
            {
                RsaPrivateKeyStructure k = RsaPrivateKeyStructure.GetInstance(seq);
                pk = new RsaPrivateCrtKeyParameters(k.Modulus, k.PublicExponent, k.PrivateExponent,
                    k.Prime1, k.Prime2, k.Exponent1, k.Exponent2, k.Coefficient);
            }
            else pk = PrivateKeyFactory.CreateKey(der);
            ISigner signer = SignerUtilities.GetSigner("SHA1withRSA");
            signer.Init(true, pk);
            byte[] text = Encoding.UTF8.GetBytes("app-id=" + appId + "&sign-type=RSA&ts=" + ts);
            signer.BlockUpdate(text, 0, text.Length);

            HttpWebRequest http = (HttpWebRequest)WebRequest.Create(string.Format(url, args.Length > 0 ? Convert.ToString(args[0]) : ""));
            http.Method = "POST";
            http.ContentType = "application/json";
            http.Timeout = 20000;
            http.Headers.Add("app-id", appId);
            http.Headers.Add("sign-type", "RSA");
            http.Headers.Add("ts", ts);
            http.Headers.Add("sign", Convert.ToBase64String(signer.GenerateSignature()));
            byte[] body = Encoding.UTF8.GetBytes(query);
            try
            {
                using (Stream s = http.GetRequestStream()) s.Write(body, 0, body.Length);
                using (WebResponse resp = http.GetResponse())
                using (StreamReader rd = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
                    return new JsonOut { success = true, scale = rd.ReadToEnd() };
            }
            catch (WebException ex)
            {
                throw new ApiException("有赞网关：" + ex.Message);
            }
        }

        /// <summary>
        /// YZHttp (query = method, args = company id, code, ...): the POS coupon (PosCardYZ) and the pickup code
        /// (Builder.YZRETAILDT_SELFFETCH) through the YZ gateway, signed as PostYZ. GetGift (code, amount due):
        /// an unused coupon whose threshold the amount reaches, its value in scale; SetGift (code, store id)
        /// redeems it. GetSelfFetch (code, the order's number): an unused code of that order ("自提码已核销:" +
        /// the order it was used on when it is not); SetSelfFetch (code, user code) redeems it.
        /// </summary>
        JsonOut YZHttp(JsonIn req, string method, object[] args)
        {
            string code = args.Length > 1 ? Convert.ToString(args[1], CultureInfo.InvariantCulture) : "";
            object arg = args.Length > 2 ? args[2] : null;
            JObject c;
            switch (method)
            {
                case "GetGift":
                    c = YzCall(req, "CouponQueryRest", new JObject { ["code"] = code });
                    if ((int?)c["status"] == 1) throw new ApiException("优惠券已核销");
                    decimal due = Convert.ToDecimal(arg, CultureInfo.InvariantCulture), least = ((decimal?)c["threshold"] ?? 0) / 100;
                    if (due < least) throw new ApiException("优惠券满 " + least.ToString("0.##", CultureInfo.InvariantCulture) + " 元可用");
                    return new JsonOut { success = true, scale = ((decimal)c["value"] / 100).ToString("0.##", CultureInfo.InvariantCulture) };
                case "SetGift":
                    YzCall(req, "CouponVerifyRest", new JObject { ["code"] = code, ["storeId"] = Convert.ToString(arg, CultureInfo.InvariantCulture) });
                    return new JsonOut { success = true };
                case "GetSelfFetch":
                    c = YzCall(req, "SelfFetchQueryRest", new JObject { ["code"] = code });
                    if ((int?)c["status"] == 1) throw new ApiException("自提码已核销:" + c["tid"]);
                    if ((string)c["tid"] != Convert.ToString(arg, CultureInfo.InvariantCulture)) throw new ApiException("自提码与订单 " + arg + " 不符");
                    return new JsonOut { success = true, scale = (string)c["tid"] };
                case "SetSelfFetch":
                    YzCall(req, "SelfFetchVerifyRest", new JObject { ["code"] = code, ["operator"] = Convert.ToString(arg, CultureInfo.InvariantCulture) });
                    return new JsonOut { success = true };
            }
            throw new ApiException("YZHttp 不支持的方法 " + method);
        }

        /// <summary>
        /// YBSHttp (query = the service's address with the method and its query string, args[0] = the form body):
        /// posts the body to that address, which must be under the company's loyalty service address
        /// (parameter 3455); the service's answer comes back in scale.
        /// </summary>
        JsonOut YBSHttp(JsonIn req, string url, object[] args)
        {
            string home;
            using (OracleConnection c = Open())
            {
                CheckToken(c, req, false);
                using (OracleCommand cmd = new OracleCommand("select s.parmvalue from sysparm s, sysuser u where s.cid = u.cid and s.parmcode = 3455 and u.token = :1", c))
                {
                    cmd.Parameters.Add(new OracleParameter("p1", req.token));
                    home = Convert.ToString(cmd.ExecuteScalar()).Trim().TrimEnd('/');
                }
            }
            if (home.Length == 0) throw new ApiException("未设置会员接口地址（参数3455）");
            if (!url.StartsWith(home + "/", StringComparison.OrdinalIgnoreCase)) throw new ApiException("会员接口地址不是参数3455的地址：" + url);
            HttpWebRequest http = (HttpWebRequest)WebRequest.Create(url);
            http.Method = "POST";
            http.ContentType = "application/x-www-form-urlencoded";
            http.Timeout = 20000;
            byte[] body = Encoding.UTF8.GetBytes(args.Length > 0 ? Convert.ToString(args[0], CultureInfo.InvariantCulture) : "");
            try
            {
                using (Stream s = http.GetRequestStream()) s.Write(body, 0, body.Length);
                using (WebResponse resp = http.GetResponse())
                using (StreamReader rd = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
                    return new JsonOut { success = true, scale = rd.ReadToEnd() };
            }
            catch (WebException ex)
            {
                throw new ApiException("会员接口：" + ex.Message);
            }
        }

        /// <summary>One gateway method: its data, or its message as the error.</summary>
        JObject YzCall(JsonIn req, string method, JObject body)
        {
            JObject r = JObject.Parse(PostYZ(req, body.ToString(Newtonsoft.Json.Formatting.None), new object[] { method }).scale);
            if ((bool?)r["success"] != true) throw new ApiException((string)r["message"]);
            return r["data"] as JObject ?? new JObject();
        }

        /// <summary>The open API's handler name.ashx: the function ashx_name(body) gives the reply's JSON text.</summary>
        public string Ashx(string name, string body)
        {
            using (OracleConnection c = Open())
            using (OracleCommand cmd = new OracleCommand("select ashx_" + name + "(:1)", c))
            {
                cmd.Parameters.Add(new OracleParameter("p1", body));
                return Convert.ToString(cmd.ExecuteScalar());
            }
        }

        public bool HasFunction(string name)
        {
            using (OracleConnection c = Open())
            using (OracleCommand chk = new OracleCommand("select count(*) from pg_proc where proname = lower(:1)", c))
            {
                chk.Parameters.Add(new OracleParameter("p1", name));
                return Convert.ToInt32(chk.ExecuteScalar()) > 0;
            }
        }

        enum Kind { Scalar, NonQuery, DataSet }

        /// <summary>JSON values become plain CLR values (long, double, bool, string); objects and arrays become their JSON text.</summary>
        static object[] Args(object[] args)
        {
            if (args == null) return new object[0];
            object[] r = new object[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                JValue v = args[i] as JValue;
                JToken t = args[i] as JToken;
                JArray a = args[i] as JArray;
                r[i] = v != null ? v.Value : a != null && a.All(x => x is JValue) ? ArrayText(a) : t != null ? t.ToString(Newtonsoft.Json.Formatting.None) : args[i];
            }
            return r;
        }

        /// <summary>A list of values as an array literal ({"a","b"}), so that it binds to an array parameter as a collection does.</summary>
        static string ArrayText(JArray a)
        {
            return "{" + string.Join(",", a.Select(x => x.Type == JTokenType.Null ? "NULL"
                : "\"" + Convert.ToString(((JValue)x).Value, CultureInfo.InvariantCulture).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"")) + "}";
        }

        OracleConnection Open()
        {
            OracleConnection c = new OracleConnection(_conn);
            c.Open();
            return c;
        }

        /// <summary>Every call but the pre-login ones must carry the token of a user in sysuser.</summary>
        void CheckToken(OracleConnection c, JsonIn req, bool isProc)
        {
            if (isProc && Array.IndexOf(NoTokenProcs, (req.query ?? "").Trim().ToUpperInvariant()) >= 0) return;
            if (!string.IsNullOrEmpty(req.token))
                using (OracleCommand cmd = new OracleCommand("select count(*) from sysuser where token = :1 and isdel = 0", c))
                {
                    cmd.Parameters.Add(new OracleParameter("p1", req.token));
                    if (Convert.ToInt32(cmd.ExecuteScalar()) > 0) return;
                }
            throw new ApiException("NoToken：令牌无效，请重新登录");
        }

        /// <summary>Parameters p1..pn, then r_out (rsts -1) or refcursors r_out1..r_outN, as OracleProvider.BuildCommand.</summary>
        static OracleCommand Build(OracleConnection c, string text, CommandType type, int rsts, object[] args)
        {
            OracleCommand cmd = new OracleCommand(text, c) { CommandType = type };
            for (int i = 0; i < args.Length; i++)
                cmd.Parameters.Add(new OracleParameter("p" + (i + 1), args[i]) { OracleDbType = OracleDbType.NVarchar2 });
            if (rsts == -1)
                cmd.Parameters.Add(new OracleParameter { ParameterName = "r_out", Direction = ParameterDirection.Output, OracleDbType = OracleDbType.NVarchar2, Size = 4000 });
            for (int i = 1; i <= rsts; i++)
                cmd.Parameters.Add(new OracleParameter { ParameterName = "r_out" + i, Direction = ParameterDirection.Output, OracleDbType = OracleDbType.RefCursor });
            return cmd;
        }

        JsonOut Proc(JsonIn req, string proc, int rsts, bool trans, object[] args, Kind kind)
        {
            proc = proc.Trim();
            if (!ProcName.IsMatch(proc)) throw new ApiException("存储过程名无效：" + proc);
            using (OracleConnection c = Open())
            {
                CheckToken(c, req, true);
                using (OracleCommand chk = new OracleCommand("select count(*) from pg_proc where proname = lower(:1)", c))
                {
                    chk.Parameters.Add(new OracleParameter("p1", proc.Contains(".") ? proc.Substring(proc.IndexOf('.') + 1) : proc));
                    if (Convert.ToInt32(chk.ExecuteScalar()) == 0) throw new ApiException("存储过程 " + proc + " 不存在");
                }
                using (OracleCommand cmd = Build(c, proc, CommandType.StoredProcedure, rsts, args))
                    return Run(c, cmd, trans, kind, rsts, proc);
            }
        }

        JsonOut Text(JsonIn req, string sql, int rsts, bool trans, object[] args, Kind kind)
        {
            // A lone procedure name (bare or package.name) is called as that procedure.
            if (ProcName.IsMatch(sql.Trim()))
                return Proc(req, sql, kind == Kind.Scalar ? -1 : kind == Kind.DataSet ? Math.Max(rsts, 1) : 0, trans, args, kind);
            using (OracleConnection c = Open())
            {
                CheckToken(c, req, false);
                // Output parameters only mean something to a PL/SQL block.
                if (!Block.IsMatch(sql)) rsts = 0;
                using (OracleCommand cmd = Build(c, sql, CommandType.Text, rsts, args))
                    return Run(c, cmd, trans, kind, rsts, null);
            }
        }

        /// <summary>ExecuteDataSetStrMT: the text split on ';', one result set per statement.</summary>
        JsonOut TextMT(JsonIn req, string sql)
        {
            using (OracleConnection c = Open())
            {
                CheckToken(c, req, false);
                JsonOut r = new JsonOut { success = true };
                List<DataTable> tables = new List<DataTable>();
                foreach (string part in sql.Split(';'))
                {
                    if (part.Trim().Length == 0) continue;
                    using (OracleCommand cmd = new OracleCommand(part, c))
                        tables.AddRange(Fill(cmd));
                }
                r.data = ToDataSet(tables, null);
                return r;
            }
        }

        JsonOut Run(OracleConnection c, OracleCommand cmd, bool trans, Kind kind, int rsts, string proc)
        {
            OracleTransaction tran = trans ? c.BeginTransaction() : null;
            try
            {
                JsonOut r = new JsonOut { success = true };
                if (kind == Kind.NonQuery)
                    r.scale = cmd.ExecuteNonQuery().ToString(CultureInfo.InvariantCulture);
                else if (kind == Kind.Scalar)
                {
                    object v;
                    if (cmd.CommandType == CommandType.StoredProcedure || Block.IsMatch(cmd.CommandText))
                    {
                        cmd.ExecuteNonQuery();
                        v = cmd.Parameters.Contains("r_out") ? cmd.Parameters["r_out"].Value : null;
                    }
                    else
                        v = cmd.ExecuteScalar();
                    r.scale = Str(v);
                }
                else
                {
                    List<DataTable> tables = Fill(cmd);
                    while (tables.Count < rsts) tables.Add(new DataTable());
                    r.data = ToDataSet(tables, proc);
                }
                if (tran != null) tran.Commit();
                return r;
            }
            catch
            {
                if (tran != null) try { tran.Rollback(); } catch { }
                throw;
            }
        }

        static List<DataTable> Fill(OracleCommand cmd)
        {
            List<DataTable> tables = new List<DataTable>();
            using (IDataReader rd = cmd.ExecuteReader())
            {
                // DataTable.Load moves on to the next result set itself and closes the reader after the last.
                do
                {
                    DataTable t = new DataTable();
                    t.Load(rd, LoadOption.OverwriteChanges);
                    tables.Add(t);
                } while (!rd.IsClosed);
            }
            return tables;
        }

        /// <summary>Tables named Table, Table1, ... as Newtonsoft's DataSetConverter writes a filled DataSet.</summary>
        static DataSet ToDataSet(List<DataTable> tables, string proc)
        {
            DataSet ds = new DataSet();
            int[] pad;
            if (proc == null || !PadEmpty.TryGetValue(proc, out pad)) pad = new int[0];
            for (int i = 0; i < tables.Count; i++)
            {
                DataTable t = tables[i];
                t.TableName = i == 0 ? "Table" : "Table" + i;
                if (t.Rows.Count == 0 && t.Columns.Count > 0 && Array.IndexOf(pad, i) >= 0)
                    t.Rows.Add(t.NewRow());
                ds.Tables.Add(t);
            }
            return ds;
        }

        static string Str(object v)
        {
            if (v == null || v is DBNull) return "";
            if (v is DateTime) return ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            return Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The DETAIL a function raised itself with (RAISE ... USING DETAIL, SQLSTATE P0001), else null (a constraint's DETAIL is an error): a pending state that the answer
        /// carries in scale with no error (the client throws on an error), e.g. PAYSQB's "Timer" for a payment that
        /// waits for the customer.
        /// </summary>
        public static string Detail(Exception ex)
        {
            while (ex.InnerException != null && !(ex is Npgsql.PostgresException)) ex = ex.InnerException;
            Npgsql.PostgresException pg = ex as Npgsql.PostgresException;
            return pg == null || pg.SqlState != "P0001" || string.IsNullOrEmpty(pg.Detail) ? null : pg.Detail;
        }

        /// <summary>The error text for the client: PostgreSQL's message without its SQLSTATE prefix.</summary>
        public static string Message(Exception ex)
        {
            while (ex.InnerException != null && !(ex is Npgsql.PostgresException) && !(ex is ApiException)) ex = ex.InnerException;
            Npgsql.PostgresException pg = ex as Npgsql.PostgresException;
            return pg != null ? pg.MessageText : ex.Message;
        }
    }
}
