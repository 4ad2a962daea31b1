// Stand-in for the application server's file services (not available): the MTOM file-transfer web
// service MTOM.asmx (SOAP 1.1, the operations src/WinUI/MTOMRef.cs calls), plain GET of the stored
// files (the client loads logos and backgrounds from POSTURL/... and POSTURL/Server/...), and the
// SysExport request type, which runs the SQL it is given and writes the result as a file (an Excel
// workbook for .xlsx, else tab-separated text) that the client then downloads through MTOM.asmx. Every
// file lives under one folder of this server (setting Files, default Server in the program's root folder,
// the parent of the exe's, where the program's server-side code writes its files).
using System;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Oracle.DataAccess.Client;

namespace AppServer
{
    public static class Files
    {
        const string NS = "http://tempuri.org/";
        /// <summary>maxRequestLength in KB, as GetMaxRequestLength reports it.</summary>
        const long MaxRequestKB = 4096;

        public static string Root
        {
            get
            {
                string dir = ConfigurationManager.AppSettings["Files"];
                if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Normetro.Frame.Common.Func.RootDir, "Server");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        /// <summary>A client name ("\000001\PosLogo.jpg") as a path under Root; ".." is refused.</summary>
        public static string MapPath(string name)
        {
            string rel = (name ?? "").Replace('\\', '/').Trim('/');
            if (rel.Length == 0) throw new ApiException("没有指定文件");
            foreach (string part in rel.Split('/'))
                if (part == ".." || part == ".") throw new ApiException("文件名无效：" + name);
            return Path.Combine(Root, rel.Replace('/', Path.DirectorySeparatorChar));
        }

        #region MTOM.asmx
        public static bool IsMtom(HttpListenerRequest req)
        {
            // Only a POST counts as a service call here. ASP.NET answers a GET of an .asmx with
            // its help page, or with the service description for ?wsdl. This stub claims no GET of
            // MTOM.asmx at all.
            return req.HttpMethod == "POST" && req.Url.AbsolutePath.EndsWith("/MTOM.asmx", StringComparison.OrdinalIgnoreCase);
        }

        public static void Mtom(HttpListenerContext ctx)
        {
            string reply;
            int status = 200;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(ctx.Request.InputStream);
                XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
                ns.AddNamespace("s", "http://schemas.xmlsoap.org/soap/envelope/");
                // The operation is chosen by the local name of the Body's first element, and the
                // SOAPAction header is ignored. By default, ASP.NET web services route SOAP 1.1
                // calls by that header.
                XmlElement op = doc.SelectSingleNode("/s:Envelope/s:Body/*", ns) as XmlElement;
                if (op == null) throw new ApiException("SOAP 请求无效");
                string result = Operation(op.LocalName, op);
                reply = "<" + op.LocalName + "Response xmlns=\"" + NS + "\">" +
                    (result == null ? "" : "<" + op.LocalName + "Result>" + (op.LocalName == "GetFilesList" ? result : SecurityElement(result)) + "</" + op.LocalName + "Result>") +
                    "</" + op.LocalName + "Response>";
            }
            catch (Exception ex)
            {
                status = 500;
                reply = "<soap:Fault><faultcode>soap:Server</faultcode><faultstring>" + SecurityElement(Api.Message(ex)) + "</faultstring></soap:Fault>";
            }
            byte[] body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" " +
                "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><soap:Body>" + reply + "</soap:Body></soap:Envelope>");
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "text/xml; charset=utf-8";
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }

        static string SecurityElement(string s)
        {
            return System.Security.SecurityElement.Escape(s);
        }

        static string Arg(XmlElement op, string name)
        {
            foreach (XmlNode n in op.ChildNodes)
                if (n.LocalName == name) return n.InnerText;
            throw new ApiException("缺少参数 " + name);
        }

        /// <summary>One operation; the text of its Result element, or null for a void one.</summary>
        static string Operation(string name, XmlElement op)
        {
            switch (name)
            {
                case "AppendChunk":
                    {
                        // Offset 0 starts the file anew; later chunks must follow what is there.
                        string path = MapPath(Arg(op, "FileName"));
                        byte[] buffer = Convert.FromBase64String(Arg(op, "buffer"));
                        long offset = long.Parse(Arg(op, "Offset"), CultureInfo.InvariantCulture);
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        using (FileStream fs = new FileStream(path, offset == 0 ? FileMode.Create : FileMode.OpenOrCreate, FileAccess.Write))
                        {
                            if (offset != fs.Length) throw new ApiException("上传位置不符：" + offset + "/" + fs.Length);
                            fs.Position = offset;
                            fs.Write(buffer, 0, buffer.Length);
                        }
                        return null;
                    }
                case "DownloadChunk":
                    {
                        string path = Existing(Arg(op, "FileName"));
                        long offset = long.Parse(Arg(op, "Offset"), CultureInfo.InvariantCulture);
                        int size = int.Parse(Arg(op, "BufferSize"), CultureInfo.InvariantCulture);
                        using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            if (offset < 0 || offset > fs.Length) throw new ApiException("下载位置无效：" + offset);
                            fs.Position = offset;
                            byte[] b = new byte[(int)Math.Min(size, fs.Length - offset)];
                            int n = fs.Read(b, 0, b.Length);
                            if (n != b.Length) Array.Resize(ref b, n);
                            return Convert.ToBase64String(b);
                        }
                    }
                case "GetFileSize":
                    {
                        string path = MapPath(Arg(op, "FileName"));
                        return (File.Exists(path) ? new FileInfo(path).Length : -1).ToString(CultureInfo.InvariantCulture);
                    }
                case "CheckFileHash":
                    using (MD5 md5 = MD5.Create())
                    using (FileStream fs = new FileStream(Existing(Arg(op, "FileName")), FileMode.Open, FileAccess.Read, FileShare.Read))
                        return Convert.ToBase64String(md5.ComputeHash(fs));
                case "GetMaxRequestLength":
                    return MaxRequestKB.ToString(CultureInfo.InvariantCulture);
                case "GetFilesList":
                    {
                        StringBuilder sb = new StringBuilder();
                        foreach (string f in Directory.GetFiles(Root, "*", SearchOption.AllDirectories))
                            sb.Append("<string>").Append(SecurityElement("\\" + f.Substring(Root.Length).TrimStart(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '\\'))).Append("</string>");
                        return sb.ToString();   // already XML: string elements
                    }
            }
            throw new ApiException("文件服务没有操作 " + name);
        }

        static string Existing(string name)
        {
            string path = MapPath(name);
            if (!File.Exists(path)) throw new ApiException("服务器文件不存在：" + name);
            return path;
        }
        #endregion

        #region GET of stored files
        /// <summary>GET /&lt;app&gt;/[Server/]&lt;path&gt;: the stored file, else 404.</summary>
        public static bool TryGet(HttpListenerContext ctx)
        {
            if (ctx.Request.HttpMethod != "GET") return false;
            string[] parts = Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath).Trim('/').Split('/');
            int skip = parts.Length > 1 ? 1 : 0;                       // the application path
            if (parts.Length > skip + 1 && parts[skip].Equals("Server", StringComparison.OrdinalIgnoreCase)) skip++;
            string path;
            try { path = MapPath(string.Join("/", parts, skip, parts.Length - skip)); }
            catch (ApiException) { return false; }
            if (!File.Exists(path)) return false;
            byte[] body = File.ReadAllBytes(path);
            ctx.Response.ContentType = "application/octet-stream";
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
            return true;
        }
        #endregion

        #region SysExport
        /// <summary>
        /// SysExport(query "", args: async, ext, userId, tableId, memo, fields, sql): runs the SQL,
        /// writes it as a tab-separated text file (UTF-8 with BOM, header row from the result's
        /// columns) under Export\&lt;company code&gt;\, records it in sysexport and answers
        /// "name\tfile" in scale: the local file name the client saves under its Local folder, and
        /// the server file it downloads.
        /// </summary>
        public static JsonOut Export(string conn, JsonIn req)
        {
            object[] a = req.args ?? new object[0];
            if (a.Length < 7) throw new ApiException("导出参数不足");
            string ext = Convert.ToString(a[1], CultureInfo.InvariantCulture);
            int userId = Convert.ToInt32(a[2], CultureInfo.InvariantCulture);
            int tableId = Convert.ToInt32(a[3], CultureInfo.InvariantCulture);
            string memo = Convert.ToString(a[4], CultureInfo.InvariantCulture);
            string sql = Convert.ToString(a[6], CultureInfo.InvariantCulture);
            if (string.IsNullOrEmpty(ext) || ext.IndexOfAny(new[] { '/', '\\' }) >= 0) throw new ApiException("导出类型无效：" + ext);
            if (string.IsNullOrWhiteSpace(sql)) throw new ApiException("没有导出的查询");
            using (OracleConnection c = new OracleConnection(conn))
            {
                c.Open();
                string company, table;
                using (OracleCommand cmd = new OracleCommand(
                    "select u.companycode, coalesce(t.tablename, 'EXPORT') from sysuser u left join systable t on t.id = :2 where u.token = :1 and u.id = :3 and u.isdel = 0", c))
                {
                    cmd.Parameters.Add(new OracleParameter("p1", req.token ?? ""));
                    cmd.Parameters.Add(new OracleParameter("p2", tableId));
                    cmd.Parameters.Add(new OracleParameter("p3", userId));
                    using (IDataReader rd = cmd.ExecuteReader())
                    {
                        if (!rd.Read()) throw new ApiException("NoToken：令牌无效，请重新登录");
                        company = rd.GetString(0);
                        table = rd.GetString(1);
                    }
                }
                DataTable dt = new DataTable();
                using (OracleCommand cmd = new OracleCommand(sql, c))
                using (IDataReader rd = cmd.ExecuteReader())
                    dt.Load(rd);
                string local = table + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture) + ext;
                string file = "\\Export\\" + company + "\\" + local;
                string path = MapPath(file);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                if (ext.Equals(".xlsx", StringComparison.OrdinalIgnoreCase))
                    WriteXlsx(dt, table, path);
                else
                using (StreamWriter w = new StreamWriter(path, false, new UTF8Encoding(true)))
                {
                    string[] cells = new string[dt.Columns.Count];
                    for (int i = 0; i < cells.Length; i++) cells[i] = dt.Columns[i].ColumnName;
                    w.WriteLine(string.Join("\t", cells));
                    foreach (DataRow r in dt.Rows)
                    {
                        for (int i = 0; i < cells.Length; i++)
                            cells[i] = Convert.ToString(r[i], CultureInfo.InvariantCulture).Replace('\t', ' ').Replace("\r", " ").Replace("\n", " ");
                        w.WriteLine(string.Join("\t", cells));
                    }
                }
                using (OracleCommand cmd = new OracleCommand(
                    "insert into sysexport(cid, tableid, createid, filename, filememo, rowsnum) select u.cid, :2, u.id, :3, :4, :5 from sysuser u where u.id = :1", c))
                {
                    cmd.Parameters.Add(new OracleParameter("p1", userId));
                    cmd.Parameters.Add(new OracleParameter("p2", tableId));
                    cmd.Parameters.Add(new OracleParameter("p3", file));
                    cmd.Parameters.Add(new OracleParameter("p4", memo));
                    cmd.Parameters.Add(new OracleParameter("p5", dt.Rows.Count));
                    cmd.ExecuteNonQuery();
                }
                return new JsonOut { success = true, scale = local + "\t" + file };
            }
        }

        /// <summary>An Excel workbook (NPOI): one sheet, the column names, then the rows; numbers stay numbers.</summary>
        static void WriteXlsx(DataTable dt, string sheet, string path)
        {
            NPOI.XSSF.UserModel.XSSFWorkbook wb = new NPOI.XSSF.UserModel.XSSFWorkbook();
            NPOI.SS.UserModel.ISheet ws = wb.CreateSheet(sheet);
            NPOI.SS.UserModel.IRow head = ws.CreateRow(0);
            for (int i = 0; i < dt.Columns.Count; i++) head.CreateCell(i).SetCellValue(dt.Columns[i].ColumnName);
            for (int r = 0; r < dt.Rows.Count; r++)
            {
                NPOI.SS.UserModel.IRow row = ws.CreateRow(r + 1);
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    object v = dt.Rows[r][i];
                    if (v is DBNull) continue;
                    if (v is decimal || v is double || v is float || v is int || v is long || v is short)
                        row.CreateCell(i).SetCellValue(Convert.ToDouble(v, CultureInfo.InvariantCulture));
                    else
                        row.CreateCell(i).SetCellValue(Convert.ToString(v, CultureInfo.InvariantCulture));
                }
            }
            using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write)) wb.Write(fs);
        }
        #endregion
    }
}
