// Stand-in for the application server's import service (request type SysImport; not available): loads a
// file that the client uploaded through MTOM.asmx into a table by its list metadata (systable,
// syscolumn), the rules of the real server's import block (src/Common/TSQL.cs IMPORT): each row under
// its own savepoint, a failed row rolled back and logged in sysimportdt by its row number in the file,
// the record in sysimport closed with the summary text, which comes back in scale.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using NPOI.SS.UserModel;
using Oracle.DataAccess.Client;

namespace AppServer
{
    public static class Import
    {
        const int InsertEdit = 2, ModifyEdit = 8, Unique = 512, Letter = 2048, Required = 32;

        class Col
        {
            public string Name, Disp, DbType;
            public int Permis, Prop, StatusId, FkId;
            public bool NotNull;
        }

        /// <summary>
        /// SysImport(query "", args: async, userId, tableId, parentId, cascade, remote file, file name).
        /// The file's first row names the columns (display names, or column names); the other rows are
        /// inserted, or update the record whose code column (Unique+Letter, else the display key) holds
        /// the same value. cascade ("TABLE.COL=value", a sub-table's link to its record) is set on every
        /// row and limits the match. Async 1 answers at once and imports in the background.
        /// </summary>
        public static JsonOut Run(string conn, JsonIn req)
        {
            object[] a = req.args ?? new object[0];
            if (a.Length < 7) throw new ApiException("导入参数不足");
            bool async = Int(a[0]) == 1;
            int userId = Int(a[1]), tableId = Int(a[2]), parentId = Int(a[3]);
            string cascade = Str(a[4]), remote = Str(a[5]), fileName = Str(a[6]);

            OracleConnection c = new OracleConnection(conn);
            c.Open();
            try
            {
                DataTable user = Query(c, "select id, cid from sysuser where token = :1 and id = :2 and isdel = 0", req.token ?? "", userId);
                if (user.Rows.Count == 0) throw new ApiException("NoToken：令牌无效，请重新登录");
                int cid = Convert.ToInt32(user.Rows[0]["cid"]);
                DataTable t = Query(c, "select realtable, dispname, dispkey from systable where id = :1", tableId);
                if (t.Rows.Count == 0) throw new ApiException("表 " + tableId + " 不存在");
                string real = Str(t.Rows[0]["realtable"]).ToLowerInvariant(), tname = Str(t.Rows[0]["dispname"]);
                int dispKey = Convert.ToInt32(t.Rows[0]["dispkey"]);

                string path = Files.MapPath(remote);
                if (!File.Exists(path)) throw new ApiException("服务器文件不存在：" + remote);
                List<string[]> rows = Read(path);
                if (rows.Count == 0) throw new ApiException("导入文件是空的");

                // Real columns of the table, then the header mapped onto the importable ones.
                Dictionary<string, DataRow> dbCols = Query(c,
                    "select column_name, data_type, is_nullable, column_default from information_schema.columns where table_schema = 'public' and table_name = :1", real)
                    .Rows.Cast<DataRow>().ToDictionary(r => Str(r["column_name"]).ToUpperInvariant());
                if (dbCols.Count == 0) throw new ApiException("表 " + tname + " 没有实际表 " + real);
                List<Col> cols = new List<Col>();
                Col key = null;
                foreach (DataRow r in Query(c, "select id, columnname, dispname, permistype, proptype, statusid, fkid from syscolumn where tableid = :1 order by sortid, id", tableId).Rows)
                {
                    Col col = new Col
                    {
                        Name = Str(r["columnname"]).ToUpperInvariant(), Disp = Str(r["dispname"]),
                        Permis = Convert.ToInt32(r["permistype"]), Prop = Convert.ToInt32(r["proptype"]),
                        StatusId = Convert.ToInt32(r["statusid"]), FkId = Convert.ToInt32(r["fkid"])
                    };
                    DataRow db;
                    if ((col.Permis & (InsertEdit | ModifyEdit)) == 0 || !dbCols.TryGetValue(col.Name, out db)) continue;
                    col.DbType = Str(db["data_type"]);
                    col.NotNull = Str(db["is_nullable"]) == "NO" && db["column_default"] is DBNull;
                    cols.Add(col);
                    if ((col.Permis & (Unique | Letter)) == (Unique | Letter) || (key == null && Convert.ToInt32(r["id"]) == dispKey)) key = col;
                }
                Col[] map = new Col[rows[0].Length];
                for (int i = 0; i < map.Length; i++)
                {
                    string h = rows[0][i].Trim();
                    if (h.Length == 0) continue;
                    map[i] = cols.FirstOrDefault(x => x.Disp == h) ?? cols.FirstOrDefault(x => x.Name.Equals(h, StringComparison.OrdinalIgnoreCase));
                    if (map[i] == null) throw new ApiException("第1行的列【" + h + "】不是" + tname + "可导入的字段");
                }
                if (!map.Any(x => x != null)) throw new ApiException("第1行没有" + tname + "的字段");
                if (key != null && !map.Contains(key)) key = null;

                // The link of a sub-table's rows to their record: "TABLE.COL=value".
                string linkCol = null;
                object linkVal = null;
                if (cascade.Contains("="))
                {
                    string[] kv = cascade.Split('=');
                    linkCol = kv[0].Substring(kv[0].LastIndexOf('.') + 1).Trim().ToUpperInvariant();
                    linkVal = Int(kv[1].Trim());
                    if (!dbCols.ContainsKey(linkCol)) throw new ApiException("级联字段无效：" + cascade);
                }

                int impId = Convert.ToInt32(Scalar(c, "select get_seq('sysimport')"));
                Exec(c, "insert into sysimport(id, cid, tableid, parentid, createid, filename, filepath, status) values (:1, :2, :3, :4, :5, :6, :7, 1)",
                    impId, cid, tableId, parentId, userId, fileName, remote);
                Job job = new Job { C = c, Cid = cid, UserId = userId, ImpId = impId, Real = real, Rows = rows, Map = map, Cols = cols, Key = key,
                    LinkCol = linkCol, LinkVal = linkVal, Has = dbCols.Keys };
                if (async)
                {
                    c = null;   // the job closes it
                    ThreadPool.QueueUserWorkItem(_ => { try { job.Run(); } catch (Exception ex) { Console.Error.WriteLine(ex); } finally { job.C.Dispose(); } });
                    return new JsonOut { success = true, scale = "已转入后台导入（导入记录 " + impId + "），完成后刷新导入记录查看结果" };
                }
                return new JsonOut { success = true, scale = job.Run() };
            }
            finally
            {
                if (c != null) c.Dispose();
            }
        }

        class Job
        {
            public OracleConnection C;
            public int Cid, UserId, ImpId;
            public string Real, LinkCol;
            public object LinkVal;
            public List<string[]> Rows;
            public Col[] Map;
            public List<Col> Cols;
            public Col Key;
            public ICollection<string> Has;

            /// <summary>All rows in one transaction, each under a savepoint; the summary text.</summary>
            public string Run()
            {
                DateTime beg = DateTime.Now;
                int count = 0, errors = 0;
                try
                {
                    using (OracleTransaction tran = C.BeginTransaction())
                    {
                        for (int i = 1; i < Rows.Count; i++)
                        {
                            if (Rows[i].All(s => s.Trim().Length == 0)) continue;
                            count++;
                            Exec(C, "savepoint imp_row");
                            try
                            {
                                Row(Rows[i]);
                                Exec(C, "release savepoint imp_row");
                            }
                            catch (Exception ex)
                            {
                                Exec(C, "rollback to savepoint imp_row");
                                errors++;
                                string msg = Api.Message(ex);
                                Exec(C, "insert into sysimportdt(id, cid, masterid, rowno, errmsg) values (get_seq('sysimportdt'), :1, :2, :3, :4)",
                                    Cid, ImpId, i + 1, msg.Length > 2000 ? msg.Substring(0, 2000) : msg);
                            }
                        }
                        string memo = "共有 " + count + " 条，成功 " + (count - errors) + " 条";
                        if (errors > 0) memo += "，失败 " + errors + " 条\n详细失败信息打开导入记录和 日志\n" + ImpId;
                        Exec(C, "update sysimport set status = 4, endtime = localtimestamp(0), filememo = :1, rowsnum = :2, errnum = :3, spans = :4 where id = :5",
                            memo, count, errors, (int)(DateTime.Now - beg).TotalSeconds, ImpId);
                        tran.Commit();
                        return memo;
                    }
                }
                catch (Exception ex)
                {
                    string msg = Api.Message(ex);
                    Exec(C, "update sysimport set status = 8, endtime = localtimestamp(0), filememo = :1 where id = :2", msg.Length > 500 ? msg.Substring(0, 500) : msg, ImpId);
                    throw;
                }
            }

            /// <summary>One row: its values checked and converted, then an update of the record with the same code, else an insert.</summary>
            void Row(string[] cells)
            {
                List<Col> cols = new List<Col>();
                List<object> vals = new List<object>();
                object keyVal = null;
                for (int i = 0; i < Map.Length; i++)
                {
                    if (Map[i] == null) continue;
                    object v = Value(Map[i], i < cells.Length ? cells[i].Trim() : "");
                    cols.Add(Map[i]);
                    vals.Add(v);
                    if (Map[i] == Key) keyVal = v;
                }
                object id = null;
                if (keyVal != null)
                {
                    List<object> args = new List<object> { keyVal };
                    string sql = "select max(id) from " + Real + " where " + Key.Name + " = :1";
                    if (Has.Contains("CID")) { args.Add(Cid); sql += " and cid = :" + args.Count; }
                    if (LinkCol != null) { args.Add(LinkVal); sql += " and " + LinkCol + " = :" + args.Count; }
                    id = Scalar(C, sql, args.ToArray());
                    if (id is DBNull) id = null;
                }
                List<string> names = new List<string>();
                List<object> pars = new List<object>();
                for (int i = 0; i < cols.Count; i++)
                {
                    if ((cols[i].Permis & (id == null ? InsertEdit : ModifyEdit)) == 0 || cols[i] == Key && id != null) continue;
                    if (vals[i] == null && cols[i].NotNull) throw new ApiException(cols[i].Disp + "不能为空！");
                    names.Add(cols[i].Name);
                    pars.Add(vals[i] ?? DBNull.Value);
                }
                if (id != null)
                {
                    if (Has.Contains("MODIFYID")) { names.Add("MODIFYID"); pars.Add(UserId); }
                    if (names.Count == 0) return;
                    pars.Add(id);
                    Exec(C, "update " + Real + " set " + string.Join(", ", names.Select((n, k) => n + " = :" + (k + 1))) +
                        (Has.Contains("MODIFYTIME") ? ", modifytime = localtimestamp(0)" : "") + " where id = :" + pars.Count, pars.ToArray());
                    return;
                }
                // Not-null columns that the file leaves out: the same message as an empty cell.
                foreach (Col col in Cols)
                    if (col.NotNull && !names.Contains(col.Name)) throw new ApiException(col.Disp + "不能为空！");
                names.Insert(0, "ID");
                pars.Insert(0, Convert.ToInt32(Scalar(C, "select get_seq(:1)", Real)));
                if (Has.Contains("CID") && !names.Contains("CID")) { names.Add("CID"); pars.Add(Cid); }
                if (LinkCol != null && !names.Contains(LinkCol)) { names.Add(LinkCol); pars.Add(LinkVal); }
                if (Has.Contains("CREATEID")) { names.Add("CREATEID"); pars.Add(UserId); }
                Exec(C, "insert into " + Real + "(" + string.Join(", ", names) + (Has.Contains("CREATETIME") ? ", createtime" : "") + ") values (" +
                    string.Join(", ", names.Select((n, k) => ":" + (k + 1))) + (Has.Contains("CREATETIME") ? ", localtimestamp(0)" : "") + ")", pars.ToArray());
            }

            /// <summary>A cell as the column's value: a status by its name, a foreign key by the referenced code or name, numbers and dates parsed.</summary>
            object Value(Col col, string s)
            {
                if (s.Length == 0)
                {
                    if ((col.Prop & Required) > 0) throw new ApiException(col.Disp + "不能为空！");
                    return null;
                }
                if (col.StatusId > 0)
                {
                    object v = Scalar(C, "select max(d.value) from sysstatusdt d join sysstatus s on s.id = d.masterid where d.masterid = :1 and s.cid in (0, :2) and (d.name = :3 or d.value::text = :3)",
                        col.StatusId, Cid, s);
                    if (v is DBNull) throw new ApiException(col.Disp + "【" + s + "】不是可选的值");
                    return Convert.ToInt32(v);
                }
                if (col.FkId > 0)
                {
                    DataTable f = Query(C, "select t.realtable, t.dispkey, (select max(c.columnname) from syscolumn c where c.tableid = t.id and bitand(c.permistype, 2560) = 2560) code, " +
                        "(select c.columnname from syscolumn c where c.id = t.dispkey) name from systable t where t.id = :1", col.FkId);
                    if (f.Rows.Count == 0) throw new ApiException(col.Disp + "的引用表不存在");
                    string sql = "select max(id) from " + Str(f.Rows[0]["realtable"]) + " where ";
                    List<string> or = new List<string>();
                    if (Str(f.Rows[0]["code"]).Length > 0) or.Add(Str(f.Rows[0]["code"]) + " = :1");
                    if (Str(f.Rows[0]["name"]).Length > 0) or.Add(Str(f.Rows[0]["name"]) + " = :1");
                    if (or.Count == 0) throw new ApiException(col.Disp + "的引用表没有代码列");
                    object v = Scalar(C, sql + "(" + string.Join(" or ", or) + ")", s);
                    if (v is DBNull) throw new ApiException(col.Disp + "【" + s + "】不存在");
                    return Convert.ToInt32(v);
                }
                try
                {
                    switch (col.DbType)
                    {
                        case "integer": case "smallint": case "bigint":
                            return long.Parse(s, NumberStyles.Integer, CultureInfo.InvariantCulture);
                        case "numeric": case "double precision": case "real":
                            return decimal.Parse(s, NumberStyles.Number, CultureInfo.InvariantCulture);
                        case "date":
                        case "timestamp without time zone":
                        case "timestamp with time zone":
                            return DateTime.Parse(s, CultureInfo.InvariantCulture);
                    }
                }
                catch (FormatException)
                {
                    throw new ApiException(col.Disp + "【" + s + "】格式不对");
                }
                catch (OverflowException)
                {
                    throw new ApiException(col.Disp + "【" + s + "】超出范围");
                }
                return s;
            }
        }

        /// <summary>The file's rows of cells: CSV (comma) or tab-separated text, UTF-8 (else GB18030); the first sheet of .xlsx/.xls.</summary>
        static List<string[]> Read(string path)
        {
            string ext = Path.GetExtension(path).ToLowerInvariant();
            if (ext == ".xlsx" || ext == ".xls")
            {
                List<string[]> sheetRows = new List<string[]>();
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    IWorkbook wb = WorkbookFactory.Create(fs);
                    ISheet sh = wb.GetSheetAt(0);
                    DataFormatter fmt = new DataFormatter(CultureInfo.InvariantCulture);
                    for (int r = 0; r <= sh.LastRowNum; r++)
                    {
                        IRow row = sh.GetRow(r);
                        int n = row == null ? 0 : Math.Max(0, (int)row.LastCellNum);
                        string[] cells = new string[n];
                        for (int i = 0; i < n; i++)
                        {
                            ICell cell = row.GetCell(i);
                            cells[i] = cell == null ? "" : cell.CellType == CellType.Numeric && DateUtil.IsCellDateFormatted(cell)
                                ? cell.DateCellValue.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
                                : fmt.FormatCellValue(cell, wb.GetCreationHelper().CreateFormulaEvaluator());
                        }
                        sheetRows.Add(cells);
                    }
                }
                return sheetRows;
            }
            if (ext != ".csv" && ext != ".txt") throw new ApiException("不支持导入 " + ext + " 文件，请用 .csv、.txt、.xlsx 或 .xls");
            byte[] b = File.ReadAllBytes(path);
            string text;
            try { text = new UTF8Encoding(false, true).GetString(b); }
            catch (DecoderFallbackException) { text = Encoding.GetEncoding("GB18030").GetString(b); }
            text = text.TrimStart('\uFEFF');
            int nl = text.IndexOf('\n');
            char sep = (nl < 0 ? text : text.Substring(0, nl)).Contains('\t') ? '\t' : ',';
            return Split(text, sep);
        }

        /// <summary>Delimited text with "quoted" cells (doubled quotes inside, separators and line breaks allowed).</summary>
        static List<string[]> Split(string text, char sep)
        {
            List<string[]> rows = new List<string[]>();
            List<string> cells = new List<string>();
            StringBuilder cell = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                if (quoted)
                {
                    if (ch != '"') cell.Append(ch);
                    else if (i + 1 < text.Length && text[i + 1] == '"') { cell.Append('"'); i++; }
                    else quoted = false;
                }
                else if (ch == '"' && cell.Length == 0) quoted = true;
                else if (ch == sep) { cells.Add(cell.ToString()); cell.Clear(); }
                else if (ch == '\n' || ch == '\r')
                {
                    if (ch == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                    cells.Add(cell.ToString()); cell.Clear();
                    rows.Add(cells.ToArray()); cells.Clear();
                }
                else cell.Append(ch);
            }
            if (cell.Length > 0 || cells.Count > 0) { cells.Add(cell.ToString()); rows.Add(cells.ToArray()); }
            return rows;
        }

        static int Int(object v)
        {
            decimal n;
            return decimal.TryParse(Str(v), NumberStyles.Number, CultureInfo.InvariantCulture, out n) ? (int)n : 0;
        }
        static string Str(object v) { return v == null || v is DBNull ? "" : Convert.ToString(v, CultureInfo.InvariantCulture); }

        static OracleCommand Cmd(OracleConnection c, string sql, object[] args)
        {
            OracleCommand cmd = new OracleCommand(sql, c);
            for (int i = 0; i < args.Length; i++) cmd.Parameters.Add(new OracleParameter("p" + (i + 1), args[i]));
            return cmd;
        }

        internal static DataTable Query(OracleConnection c, string sql, params object[] args)
        {
            DataTable t = new DataTable();
            using (OracleCommand cmd = Cmd(c, sql, args))
            using (IDataReader rd = cmd.ExecuteReader())
                t.Load(rd);
            return t;
        }

        static object Scalar(OracleConnection c, string sql, params object[] args)
        {
            using (OracleCommand cmd = Cmd(c, sql, args)) return cmd.ExecuteScalar() ?? DBNull.Value;
        }

        internal static void Exec(OracleConnection c, string sql, params object[] args)
        {
            using (OracleCommand cmd = Cmd(c, sql, args)) cmd.ExecuteNonQuery();
        }
    }
}
