/*
 * Caches report viewers per table id, and per table id plus print name, creating each one from the
 * database on first request. Create looks up a template id through GetTempDef or GetTempDef2. It
 * builds and loads an RdlcViewer only when that id is positive, and otherwise returns null.
 * GetPrintId and GetToolTable supply a batch number and an XML list of printed records for the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Normetro.Frame.WinUI;

namespace Normetro.Frame.Common
{
    public class RdlcViewers : IEnumerable
    {
        /// <summary>
        /// Viewers requested without a print name are keyed by table id. _rows2 holds those with a
        /// print name.
        /// </summary>
        private Dictionary<int, RdlcViewer> _rows;
        private Dictionary<String, RdlcViewer> _rows2;
        public RdlcViewers()
        {
            _rows = new Dictionary<int, RdlcViewer>();
            _rows2 = new Dictionary<string, RdlcViewer>();
        }
        public void Add(RdlcViewer RdlcViewer)
        {
            // Dictionary.Add throws when a viewer with the same TableId is already stored.
            _rows.Add(RdlcViewer.TableId, RdlcViewer);
        }
        public void Remove(int tableId)
        {
            _rows.Remove(tableId);
        }
        public Boolean Contains(int tableId)
        {
            return _rows.ContainsKey(tableId);
        }
        public int Count
        {
            get { return _rows.Count; }
        }

        public static RdlcViewer Create(int tableId, String pname = "")
        {
            // This uses the current session's database, user and company.
            return Create(tableId, Func.UI.DB, Func.UI.UserId, Func.UI.CID, pname);
        }

        public static RdlcViewer Create(int tableId, IDataProvider dp, Int32 userid, Int32 cid, String pname = "")
        {
            int slave;
            // A non-empty print name selects GetTempDef2, which takes the name as an extra
            // argument.
            if (pname != "") slave = Func.ConvertInt(dp.ExecuteScalar("GetTempDef2", tableId, userid, pname));
            else slave = Func.ConvertInt(dp.ExecuteScalar("GetTempDef", tableId, userid));
            if (slave > 0)
            {
                RdlcViewer r = new RdlcViewer(); r.Query = slave; r._PName = pname;
                // Table id 707 is stored as 129, and every other id is kept as given.
                r.TableId = tableId == 707 ? 129 : tableId;
                r.LoadRdlc(cid, userid, dp);
                return r;
            }
            else return null;
        }

        /// <summary>
        /// 新的打印批次号（服务器编号，整数：调用方按 int 预览），同一批打印的记录共用
        /// </summary>
        public static string GetPrintId(int cid)
        {
            // This runs the GetPrintId procedure for the given company and returns its scalar
            // result as a string.
            return Func.UI.DB.ExecuteScalar("GetPrintId", cid);
        }

        /// <summary>
        /// 打印日志表（XML）：每个 ID 一行 &lt;R&gt;&lt;T&gt;表&lt;/T&gt;&lt;I&gt;ID&lt;/I&gt;&lt;P&gt;批次&lt;/P&gt;&lt;U&gt;用户&lt;/U&gt;&lt;/R&gt;
        /// </summary>
        public static string GetToolTable(int tableId, string ids, string printId, IDataProvider db)
        {
            // When Func.UI is null, the user written into each row is 0.
            int userId = Func.UI != null ? Func.UI.UserId : 0;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (string id in Func.ConvertStr(ids).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                sb.AppendFormat("<R><T>{0}</T><I>{1}</I><P>{2}</P><U>{3}</U></R>", tableId,
                    System.Security.SecurityElement.Escape(id.Trim()), System.Security.SecurityElement.Escape(printId), userId);
            return "<T>" + sb + "</T>";
        }

        public RdlcViewer Get(int tableId, String pname = "")
        {
            if (pname == "")
            {
                // A null result from Create is cached as well, so later calls return null without
                // querying again.
                if (!_rows.ContainsKey(tableId)) _rows.Add(tableId, Create(tableId));
                return _rows[tableId];
            }
            else
            {
                // The key is the table id and the name joined as text. Table 12 with name "A"
                // becomes "12A".
                var id = tableId + pname;
                if (!_rows2.ContainsKey(id)) _rows2.Add(id, Create(tableId, pname));
                return _rows2[id];
            }
        }

        /// <summary>
        /// Like Get without a print name, this creates and caches a viewer on first access.
        /// </summary>
        public RdlcViewer this[int tableId]
        {
            get
            {
                if (!_rows.ContainsKey(tableId)) _rows.Add(tableId, Create(tableId));
                return _rows[tableId];
            }
        }

        public IEnumerator GetEnumerator()
        {
            return _rows.Values.GetEnumerator();
        }
    }
}
