/*
 * Converts between objects, XML, DataSets and JSON, encrypts strings with a fixed AES key, signs
 * member-interface requests and fetches access tokens from WeChat endpoints. Serialize strips the
 * XML declaration and the xsi/xsd declarations, and Deserialize puts those declarations back on
 * the root element, so the two methods work as a pair. Encrypt and Decrypt both rely on
 * TryDecrypt, which makes each of them idempotent: any input that already decrypts cleanly is
 * treated as ciphertext. The token helpers use the HTTP helpers of this partial class and report
 * error replies through ThrowExp.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using LitJson;

namespace Normetro.Frame.Common
{
    /// <summary>XML / JSON / 序列化、加密、接口令牌</summary>
    public static partial class Func
    {
        #region XML / DataSet
        /// <summary>
        /// These are the same two declarations Serialize removes, with a leading space so they can
        /// be inserted directly after the root element name.
        /// </summary>
        const string xmlns = " xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"";

        /// <summary>XML 序列化（接口 DTO）：不带 XML 声明与 xsi/xsd 命名空间</summary>
        public static string Serialize(object o)
        {
            // Null gives "", and Deserialize turns "" into a fresh instance because parsing it
            // fails and falls into the catch.
            if (o == null) return "";
            using (StringWriter w = new StringWriter())
            {
                new XmlSerializer(o.GetType()).Serialize(w, o);
                StringBuilder sb = w.GetStringBuilder();
                // The declaration says utf-16 because a StringWriter reports UTF-16 encoding. The
                // text must match exactly, including the newline, or it is left in place.
                sb.Replace("<?xml version=\"1.0\" encoding=\"utf-16\"?>" + Environment.NewLine, "");
                // XmlSerializer writes these declarations on the root element, so this removes
                // them only there.
                sb.Replace(" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"", "");
                sb.Replace(" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"", "");
                return sb.ToString();
            }
        }

        /// <summary>XML 反序列化，失败时返回该类型的新实例</summary>
        public static object Deserialize(object xml, Type t)
        {
            // Trimming first keeps leading whitespace from defeating the root-name check below.
            string s = ConvertStr(xml).Trim();
            // Serialize 去掉了命名空间声明：根元素补回；decimal 元素按文字读（负数解析问题）
            string root = "<" + t.Name;
            // For type Order, "<Order><Id>1</Id></Order>" has "<Order" before its first '>', so
            // the declarations are inserted at index 6 and any xsi:nil attributes in the body
            // resolve. Math.Max turns a missing '>' into an empty prefix.
            if (s.StartsWith(root) && !s.Substring(0, Math.Max(0, s.IndexOf('>'))).Contains("xmlns:xsi")) s = s.Insert(root.Length, xmlns);
            // This is a plain text replace: "<decimal>-1.5</decimal>" becomes
            // "<string>-1.5</string>", and it applies to any tag name that ends in decimal.
            s = s.Replace("decimal>", "string>");
            using (XmlTextReader r = new XmlTextReader(new StringReader(s)))
            {
                r.XmlResolver = null;
                // Any input with a DOCTYPE throws here and ends up in the catch below.
                r.DtdProcessing = DtdProcessing.Prohibit;
                try
                {
                    return new XmlSerializer(t).Deserialize(r);
                }
                catch
                {
                    // A parse error and an empty object both come back as a default instance, so
                    // callers cannot tell them apart. A type with no parameterless constructor
                    // makes Activator throw out of this catch.
                    return Activator.CreateInstance(t);
                }
            }
        }

        public static string GetXml(DataSet ds)
        {
            return ds == null ? "" : ds.GetXml();
        }

        /// <summary>XML 文字读为 DataSet（如 &lt;DS&gt;&lt;DT&gt;...&lt;/DT&gt;&lt;/DS&gt;）</summary>
        public static DataSet XML2DS(string xml)
        {
            // Null or blank input gives an empty DataSet, never null.
            DataSet ds = new DataSet();
            if (IsNull(xml)) return ds;
            using (XmlTextReader r = new XmlTextReader(new StringReader(xml)))
            {
                r.XmlResolver = null;
                r.DtdProcessing = DtdProcessing.Prohibit;
                // Without a schema, ReadXml infers one: <DS><DT><A>1</A></DT></DS> gives table DT
                // with a string column A.
                ds.ReadXml(r);
            }
            return ds;
        }

        /// <summary>精简 DataSet 以减小 XML：去掉字符串值首尾空白，空串为 DBNull（不写入 XML）</summary>
        public static DataSet GetMin(DataSet ds)
        {
            if (ds == null) return null;
            foreach (DataTable dt in ds.Tables)
            {
                // Only writable, non-computed string columns are touched, because expression
                // columns cannot be assigned.
                List<DataColumn> cols = dt.Columns.Cast<DataColumn>().Where(c => c.DataType == typeof(string) && !c.ReadOnly && c.Expression == "").ToList();
                if (cols.Count == 0) continue;
                foreach (DataRow r in dt.Rows)
                {
                    // Reading a field of a deleted row throws, so deleted rows are skipped.
                    if (r.RowState == DataRowState.Deleted) continue;
                    foreach (DataColumn c in cols)
                    {
                        if (r[c] is DBNull) continue;
                        string s = ((string)r[c]).Trim();
                        // A blank value in a column that disallows DBNull is left as it was, for
                        // example "  ". The else branch writes only when trimming changed the
                        // text, so rows that are already trimmed are not touched.
                        if (s.Length == 0) { if (c.AllowDBNull) r[c] = DBNull.Value; }
                        else if (s != (string)r[c]) r[c] = s;
                    }
                }
            }
            return ds;
        }

        /// <summary>取元素（或属性）key 的文字，没有为 ""</summary>
        public static string GetXmlStr(XmlDocument x, string key)
        {
            if (x == null || IsNull(key)) return "";
            // "//key" finds the first matching element anywhere in the document, and only if there
            // is none does it look for an attribute. For <DT code="5"/>, key "code" gives "5". The
            // key is placed into the XPath unescaped, so it must be a valid name.
            XmlNode n = x.SelectSingleNode("//" + key) ?? x.SelectSingleNode("//@" + key);
            return n == null ? "" : n.InnerText;
        }

        public static string SelectAttribute(XmlNode n, string attr)
        {
            if (n == null || n.Attributes == null) return "";
            XmlAttribute a = n.Attributes[attr];
            return a == null ? "" : a.Value;
        }

        /// <summary>设置子元素文字（没有则新建），返回该子元素</summary>
        public static XmlNode ModifyChild(this XmlNode node, string name, string text)
        {
            XmlNode child = null;
            // Only direct element children with a matching local name are reused; deeper matches
            // are ignored.
            foreach (XmlNode c in node.ChildNodes)
                if (c.NodeType == XmlNodeType.Element && c.LocalName == name) { child = c; break; }
            // The new child is created in the parent's namespace so it carries no xmlns=""
            // declaration. OwnerDocument is null on an XmlDocument itself, so call this on an
            // element.
            if (child == null) child = node.AppendChild(node.OwnerDocument.CreateElement(name, node.NamespaceURI));
            // Setting InnerText replaces all existing content and escapes the text.
            child.InnerText = text;
            return child;
        }

        /// <summary>追加子元素（innerXml 为其内容），返回该子元素</summary>
        public static XmlNode AppendChild(this XmlNode node, string name, string innerXml)
        {
            XmlElement e = node.OwnerDocument.CreateElement(name, node.NamespaceURI);
            node.AppendChild(e);
            // The element is appended before InnerXml is parsed. A malformed fragment throws an
            // XmlException and leaves an empty child behind.
            e.InnerXml = innerXml ?? "";
            return e;
        }
        #endregion

        #region JSON
        /// <summary>JSON（JsonData 或文字）转 XmlDocument，根元素为 DS</summary>
        public static XmlDocument JSON2XML(this object json)
        {
            // JsonData is turned back into text so both kinds of input go through the same path.
            string s = json is JsonData ? ((JsonData)json).ToJson() : ConvertStr(json);
            if (IsNull(s)) s = "{}";
            s = s.Trim();
            // A top-level array is wrapped: [{"a":1},{"a":2}] becomes
            // <DS><DT><a>1</a></DT><DT><a>2</a></DT></DS>, which XML2DS reads as table DT.
            if (s.StartsWith("[")) s = "{\"DT\":" + s + "}";
            return Newtonsoft.Json.JsonConvert.DeserializeXmlNode(s, "DS");
        }

        /// <summary>DataTable 转 JSON：asArray 为行数组（否则首行对象），lower 为列名小写</summary>
        public static JsonData DT2JSON(DataTable dt, bool asArray, bool lower)
        {
            JsonData arr = new JsonData();
            // The type is set explicitly so that a null or empty table still produces an array.
            arr.SetJsonType(JsonType.Array);
            if (dt != null)
            {
                foreach (DataRow r in dt.Rows)
                {
                    if (r.RowState == DataRowState.Deleted) continue;
                    JsonData o = new JsonData();
                    o.SetJsonType(JsonType.Object);
                    foreach (DataColumn c in dt.Columns)
                        o[lower ? c.ColumnName.ToLower() : c.ColumnName] = ToJsonData(r[c]);
                    arr.Add(o);
                }
            }
            if (asArray) return arr;
            // Object mode returns the first row that is not deleted; a null or empty table gives
            // {}.
            if (arr.Count > 0) return arr[0];
            JsonData empty = new JsonData();
            empty.SetJsonType(JsonType.Object);
            return empty;
        }

        static JsonData ToJsonData(object v)
        {
            if (v == null || v is DBNull) return null;
            if (v is bool) return new JsonData((bool)v);
            if (v is int || v is short || v is byte) return new JsonData(Convert.ToInt32(v));
            if (v is long) return new JsonData((long)v);
            // Decimal, double and float all become double, so decimals with more digits than a
            // double can hold lose precision.
            if (v is decimal || v is double || v is float) return new JsonData(Convert.ToDouble(v));
            if (v is DateTime) return new JsonData(((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss"));
            // Any other type becomes its ToString text.
            return new JsonData(v.ToString());
        }

        public static bool HasJsonVal(JsonData j, string key)
        {
            if (j == null || !j.IsObject || IsNull(key)) return false;
            // The dictionary check avoids the LitJson indexer, which throws on a missing key. A
            // key whose value is JSON null counts as absent.
            return ((System.Collections.IDictionary)j).Contains(key) && j[key] != null;
        }

        /// <summary>取 JSON 属性文字，没有为 ""</summary>
        public static string GetJsonVal(JsonData j, string key)
        {
            // Non-string values come back as their .NET ToString text: an int 200 reads "200" and
            // a boolean true reads "True".
            return HasJsonVal(j, key) ? j[key].ToString() : "";
        }

        /// <summary>取必填 JSON 属性文字，没有或为空时报错</summary>
        public static string GetJsonVal2(JsonData j, string key)
        {
            string s = GetJsonVal(j, key);
            // Because GetJsonVal maps an absent key to "", a missing key and an empty value are
            // reported the same way.
            if (IsNull(s)) ThrowExp("缺少参数 " + key + "！");
            return s;
        }
        #endregion

        #region 加密 / 签名 / 令牌
        /// <summary>
        /// The key and IV are hashes of fixed strings: SHA-256 gives a 32-byte AES-256 key and MD5
        /// a 16-byte IV. They are identical in every process, so ciphertext saved by one run
        /// decrypts in another, and the same plaintext always gives the same ciphertext.
        /// </summary>
        static readonly byte[] aesKey = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("Normetro.Frame.Common.Func#Key"));
        static readonly byte[] aesIV = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes("Normetro.Frame.Common.Func#IV"));

        static ICryptoTransform AesTransform(bool encrypt)
        {
            Aes a = System.Security.Cryptography.Aes.Create();
            a.Key = aesKey;
            a.IV = aesIV;
            a.Mode = CipherMode.CBC;
            a.Padding = PaddingMode.PKCS7;
            return encrypt ? a.CreateEncryptor() : a.CreateDecryptor();
        }

        static bool TryDecrypt(string cipher, out string plain)
        {
            plain = null;
            // CBC output is whole 16-byte blocks, which is 32 hex characters each, so "ABC" or any
            // length that is not a multiple of 32 is rejected before any decryption.
            if (cipher == null || cipher.Length < 32 || cipher.Length % 32 != 0) return false;
            byte[] data = new byte[cipher.Length / 2];
            for (int i = 0; i < data.Length; i++)
            {
                // Only uppercase hex matches Encrypt's X2 output; lowercase digits make the input
                // count as not ciphertext.
                int hi = Hex(cipher[2 * i]), lo = Hex(cipher[2 * i + 1]);
                if (hi < 0 || lo < 0) return false;
                data[i] = (byte)(hi * 16 + lo);
            }
            try
            {
                using (ICryptoTransform t = AesTransform(false))
                {
                    byte[] p = t.TransformFinalBlock(data, 0, data.Length);
                    // The throwing UTF-8 decoder rejects garbage plaintext. Together with the
                    // PKCS7 padding check, this makes it unlikely that ordinary text is mistaken
                    // for ciphertext.
                    plain = new UTF8Encoding(false, true).GetString(p);
                    return true;
                }
            }
            catch { return false; }
        }

        static int Hex(char c)
        {
            if (c >= '0' && c <= '9') return c - '0';
            if (c >= 'A' && c <= 'F') return c - 'A' + 10;
            return -1;
        }

        /// <summary>
        /// 加密（AES，大写十六进制，非空结果至少 32 位）；已是密文时原样返回
        /// </summary>
        public static string Encrypt(this string plain)
        {
            if (string.IsNullOrEmpty(plain)) return "";
            string p;
            // Input that already decrypts is returned unchanged, so encrypting twice gives the
            // same result as encrypting once.
            if (TryDecrypt(plain, out p)) return plain;
            byte[] data = Encoding.UTF8.GetBytes(plain);
            using (ICryptoTransform t = AesTransform(true))
            {
                // PKCS7 always adds padding: a 5-byte plaintext gives one block (32 hex
                // characters) and a 16-byte plaintext gives two blocks (64).
                byte[] c = t.TransformFinalBlock(data, 0, data.Length);
                StringBuilder sb = new StringBuilder(c.Length * 2);
                foreach (byte b in c) sb.Append(b.ToString("X2"));
                return sb.ToString();
            }
        }

        /// <summary>解密；不是密文时原样返回</summary>
        public static string Decrypt(string cipher)
        {
            if (string.IsNullOrEmpty(cipher)) return "";
            string p;
            // The trimmed text is tested, but on failure the original untrimmed input is returned.
            return TryDecrypt(cipher.Trim(), out p) ? p : cipher;
        }

        static string Md5Hex(string s)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] h = md5.ComputeHash(Encoding.UTF8.GetBytes(s));
                StringBuilder sb = new StringBuilder();
                // The result is 32 uppercase hex digits.
                foreach (byte b in h) sb.Append(b.ToString("X2"));
                return sb.ToString();
            }
        }

        /// <summary>会员接口签名：MD5(secret + method + 按键名排序的 键值… + secret)，大写</summary>
        public static string YBSSign(IDictionary<string, string> p, string method, string secret)
        {
            StringBuilder sb = new StringBuilder(secret ?? "");
            sb.Append(method ?? "");
            if (p != null)
                foreach (KeyValuePair<string, string> kv in p.OrderBy(x => x.Key, StringComparer.Ordinal))
                {
                    if (kv.Key == "sign" || string.IsNullOrEmpty(kv.Value)) continue;
                    sb.Append(kv.Key).Append(kv.Value);
                }
            sb.Append(secret ?? "");
            return Md5Hex(sb.ToString());
        }

        // 许可码编解码不属于本构建：不接受任何许可码
        public static string SerializeLic(string lic)
        {
            return string.Empty;
        }

        // 许可码编解码不属于本构建：不接受任何许可码
        public static string DeserializeLic(string reg)
        {
            return string.Empty;
        }

        static string PostJson(string url, string body)
        {
            using (System.Net.WebClient wc = NewClient())
            {
                // The body is encoded with the client's UTF-8 setting. A non-success status raises
                // a WebException, and unlike GetResponse the URL is not passed through WxUrl.
                wc.Headers[System.Net.HttpRequestHeader.ContentType] = "application/json";
                return wc.UploadString(url, "POST", body);
            }
        }

        /// <summary>公众号 access_token：由 WXHelper 按参数 3600-3603 取得，过期时重取并保存</summary>
        public static string GetAppToken()
        {
            return new Normetro.Frame.WinUI.WXHelper(UI.CID).GetAppToken();
        }

        /// <summary>微商城小程序 access_token：由应用服务器 wscapi 取得（appid 为参数 4800）</summary>
        public static string GetWscToken()
        {
            string appid = UI.DB.ExecuteScalarStr("select getparm2(4800,:1) from dual", UI.CID);
            JsonData req = new JsonData();
            req["api"] = "wsc_getToken";
            req["appid"] = appid;
            // JsonMapper throws if the reply is not JSON.
            JsonData js = JsonMapper.ToObject(PostJson(UI.DB.POSTURL + "/wscapi.ashx", req.ToJson()));
            // The code is compared as text, so a numeric 200 and a string "200" both pass.
            if (GetJsonVal(js, "code") != "200") ThrowExp("获取小程序令牌失败：" + GetJsonVal(js, "msg"));
            // The token is taken from access_token when that key is present, otherwise from data.
            return HasJsonVal(js, "access_token") ? GetJsonVal(js, "access_token") : GetJsonVal(js, "data");
        }

        /// <summary>
        /// 刷新企业微信令牌：CRMCONFIG_GETQY 给出 corpid、secret，
        /// 从 qyapi 取 access_token 后由 CRMCONFIG_SETQY 保存（kind 为令牌种类）
        /// </summary>
        public static void GetQyToken(IDataProvider db, string company, int kind)
        {
            DataRow dr = db.ExecuteDataRow("CRMCONFIG_GETQY", company, kind);
            // Column 0 of the row holds the corpid and column 1 the secret.
            if (dr == null || IsNull(dr[0]) || IsNull(dr[1])) ThrowExp("请先设置企业微信 corpid 与 secret！");
            string url = "https://qyapi.weixin.qq.com/cgi-bin/gettoken?corpid=" + Uri.EscapeDataString(ConvertStr(dr[0]))
                + "&corpsecret=" + Uri.EscapeDataString(ConvertStr(dr[1]));
            JsonData js = JsonMapper.ToObject(GetResponse(url));
            // Only an errcode that is present and not "0" counts as a failure; a reply without
            // errcode passes.
            if (GetJsonVal(js, "errcode") != "0" && GetJsonVal(js, "errcode") != "")
                ThrowExp("获取企业微信令牌失败：" + GetJsonVal(js, "errmsg"));
            string token = GetJsonVal(js, "access_token");
            // The expiry is shortened by 300 seconds: expires_in 7200 stores now plus 6900
            // seconds, and 7200 is also the fallback passed to ConvertInt.
            DateTime expires = DateTime.Now.AddSeconds(ConvertInt(GetJsonVal(js, "expires_in"), 7200) - 300);
            db.ExecuteNonQuery("CRMCONFIG_SETQY", company, kind, token, expires.ToString("yyyy-MM-dd HH:mm:ss"));
        }
        #endregion

        /// <summary>
        /// 实体对象参数（非简单类型、非 DataSet/XmlDocument）以 JSON 文本传入过程
        /// </summary>
        public static object[] ToDbArgs(object[] args)
        {
            if (args == null) return new object[0];
            object[] ret = new object[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                object a = args[i];
                // IsPrimitive covers int, bool, double and char but not string, decimal or
                // DateTime, hence the explicit checks. An enum is not primitive, so Json.NET
                // writes it as its number, for example "2".
                bool plain = a == null || a is string || a is DateTime || a is decimal || a.GetType().IsPrimitive
                    || a is DataSet || a is System.Xml.XmlDocument || a is DBNull;
                ret[i] = plain ? a : Newtonsoft.Json.JsonConvert.SerializeObject(a);
            }
            return ret;
        }

        /// <summary>
        /// 取一个数据库值并转为 T；只给出表达式（如 sysdate）时取 select 表达式 from dual
        /// </summary>
        public static T ExecuteScalarStr<T>(this IDataProvider db, string sql, params object[] args)
        {
            // "sysdate" becomes "select sysdate from dual", while text that begins with select in
            // any case, after leading spaces, runs unchanged.
            if (!sql.TrimStart().StartsWith("select", StringComparison.OrdinalIgnoreCase)) sql = "select " + sql + " from dual";
            // The invariant culture makes "1.5" convert to decimal the same way on every locale.
            return (T)Convert.ChangeType(db.ExecuteScalarStr(sql, args), typeof(T), System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
