/*
 * Holds one print template row from SysTemplate with its page settings, SQL and layout XML. When
 * loaded with a positive company id, Load restricts each SQL statement to that company.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Normetro.Frame.WinUI;
using System.Drawing.Printing;
using System.Data;

namespace Normetro.Frame.Common
{
    public class Template
    {
        public IDataProvider DB;
        public int CID, USERID;
        public string PName;
        public int PDir, PSize, PWidth, PHeight;
        public string PSql;
        public string PXml;

        /// <summary>
        /// This uses the session's company, database and user but loads no row, so the P fields
        /// stay unset until Load is called.
        /// </summary>
        public Template()
        {
            CID = Func.UI.CID;
            DB = Func.UI.DB;
            USERID = Func.UI.UserId;
        }
        public Template(int id) : this(id, Func.UI.CID, Func.UI.UserId, Func.UI.DB) { }
        public Template(int id, int cid, int userid, IDataProvider dp)
        {
            this.DB = dp;
            this.CID = cid;
            this.USERID = userid;
            // The template id is passed as the :1 parameter.
            DataRow dr = dp.ExecuteDataRowStr("select * from SysTemplate where id=:1", id);
            Load(cid, dr);
        }
        public void Load(int cid, DataRow dr)
        {
            PName = Func.ConvertStr(dr["PName"]);
            PDir = Func.ConvertInt(dr["PDir"]);
            PSize = Func.ConvertInt(dr["PSize"]);
            PWidth = Func.ConvertInt(dr["PWidth"]);
            PHeight = Func.ConvertInt(dr["PHeight"]);
            PSql = Func.ConvertStr(dr["PSql"]);
            PXml = Func.ConvertStr(dr["PXml"]);

            // With cid 0 or less, PSql is kept exactly as stored.
            if (cid > 0)
            {
                List<String> ls = new List<string>();
                string sql, bys; int n; string cids;
                foreach (string s in Func.Split(PSql, ";"))
                {
                    sql = s;
                    // A statement only survives if it is longer than 30 characters once line
                    // breaks are removed. Shorter pieces are left out of the rebuilt PSql.
                    if (sql.Replace("\r\n", "").Length > 30)
                    {
                        // The filter goes before the last "order by" only when that phrase is
                        // found after position 0. For "select * from t a where a.x>0 order by
                        // a.id" and cid 3, " and a.cid=3 " is inserted before "order by". Without
                        // an order by, " and a.cid=3" is appended at the end.
                        n = sql.ToLower().LastIndexOf("order by"); cids = " and a.cid=" + cid;
                        if (n > 0) ls.Add(sql.Insert(n, cids + " ")); else ls.Add(sql + cids);
                    }
                }
                PSql = Func.Join(ls, ";");
            }
        }

    }
}
