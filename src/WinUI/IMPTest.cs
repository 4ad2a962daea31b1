/*
 * Copies records from a source SQL Server or Oracle database into a destination database, one
 * record at a time. On load it restores saved connection settings and builds two dropdowns. The
 * source-type value filters the import list, and picking an import loads its key query, per-record
 * data query, display name and table name from systableimp joined with systable. The import button
 * counts the key query's rows and asks for confirmation. It then reads every key row, fills the
 * data query with that row's first column, sends the resulting XML to the procedure IMP_ plus the
 * table name, logs failures and writes a summary.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Text;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
    public partial class IMPTest : FormBase
    {
        /// <summary>
        /// Editors built in OnLoad: type's value filters edit's list, and edit's selection fills
        /// the SQL boxes and the _dispname and _tablename fields.
        /// </summary>
        PanelEx type, edit;

        public IMPTest()
        {
            InitializeComponent();
        }

        public override void OnLoad()
        {
            // Lifts the length limit so long SQL text and long failure summaries are not cut off.
            txErr.MaxLength = txSql2.MaxLength = txSql1.MaxLength = int.MaxValue;
            // Restores the connection type index that btOrig_Click saves as IMPDB.
            cbConnType.SelectedIndex = Func.ConvertInt(FormBase.GetAppSet("IMPDB"));
            if (FormBase.GetAppSet("IMPORIG") != null)
                txOrig.Text = FormBase.GetAppSet("IMPORIG");
            if (FormBase.GetAppSet("IMPDEST") != null)
                txDest.Text = FormBase.GetAppSet("IMPDEST");

            Builder b = new Builder(this, 987);
            type = new PanelEx(b, b.T["ORIG"]);
            type.GetEdit(FormBase.GetAppSet("IMPTYPE"));
            type.Dock = DockStyle.Fill;
            this.plOrig.Controls.Add(type);
            (type.Control as ComboBoxFlat).SelectedIndexChanged += new EventHandler(IMPType_SelectedIndexChanged);

            edit = new PanelEx(b, b.T["IMPID"]);
            edit.GetEdit("");
            edit.Dock = DockStyle.Fill;
            this.plImp.Controls.Add(edit);
            (edit.Control as ComboList).SelectedIndexChanged += new EventHandler(IMPTest_SelectedIndexChanged);
            // Calls the handler directly so the import list is filtered for a restored source type
            // without the user changing it.
            if (!string.IsNullOrEmpty(FormBase.GetAppSet("IMPTYPE")))
                IMPType_SelectedIndexChanged(null, null);
        }

        void IMPType_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                (edit.Control as ComboList).Reset("SYSTABLEIMP.ORIG=" + type.GetEditVal());
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
        }

        void IMPTest_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Columns are read by position: 0 key SQL, 1 data SQL, 2 display name, 3 table name, 4
            // remark. When no row matches, the boxes and fields keep their previous values.
            DataRow row = DB.ExecuteDataRowStr("select a.sql1,a.sql2,a.dispname,b.tablename, a.remark from systableimp a, systable b where a.dispname=:p1 and a.tableid=b.id", (sender as ComboList).Text);
            if (row != null)
            {
                // The remark is appended as a trailing block comment, which btImp_Click strips
                // before counting.
                txSql1.Text = row[0] + "\r\n/*" + row[4] + "*/";
                txSql2.Text = row[1].ToString();
                _dispname = row[2].ToString();
                _tablename = row[3].ToString();
            }
        }

        /// <summary>
        /// Set only when an import is picked; _tablename forms the IMP_ procedure name and
        /// _dispname appears in the prompt and summary.
        /// </summary>
        string _dispname, _tablename;
        /// <summary>
        /// Builds a new provider from the current box text on every read; any type other than
        /// SqlServer or Oracle yields null.
        /// </summary>
        IDataProvider OrigDB { get { string t = cbConnType.Text; string c = txOrig.Text; if (t == "SqlServer") return new SqlServerProvider(c); else if (t == "Oracle") return new OracleProvider(c); else return null; } }
        /// <summary>
        /// Empty destination text falls back to the form's own DB provider; otherwise the text is
        /// used as an Oracle connection.
        /// </summary>
        IDataProvider DestDB { get { if (string.IsNullOrEmpty(txDest.Text)) return DB; else return new OracleProvider(txDest.Text); } }

        private void btOrig_Click(object sender, EventArgs e)
        {
            try
            {
                IDataProvider db = this.OrigDB;
                if (db != null)
                {
                    // Settings are saved before the test query, so they are kept even if the
                    // connection then fails.
                    FormBase.SetAppSet("IMPTYPE", type.GetEditVal());
                    FormBase.SetAppSet("IMPDB", cbConnType.SelectedIndex.ToString());
                    FormBase.SetAppSet("IMPORIG", txOrig.Text);
                    db.GetDate();
                    ShowMessage("链接成功。");
                }
                else
                    ShowWarning("请选择数据库类型！");
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
        }

        private void btDest_Click(object sender, EventArgs e)
        {
            try
            {
                // Saved before testing, as in btOrig_Click.
                FormBase.SetAppSet("IMPDEST", txDest.Text);
                this.DestDB.GetDate();
                ShowMessage("链接成功。");
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
        }

        private void btImp_Click(object sender, EventArgs e)
        {
            try
            {
                IDataProvider db = this.OrigDB;
                // The count runs on an uppercased copy cut at the last ORDER BY, because SQL
                // Server rejects ORDER BY inside a derived table without TOP. Anything after that
                // clause is dropped. The reader still runs the original text.
                string cmd = txSql1.Text.ToUpper();
                // The remark appended as a trailing block comment is dropped first, so an ORDER BY
                // written in it is not taken for the last one.
                if (cmd.TrimEnd().EndsWith("*/") && cmd.LastIndexOf("/*") >= 0) cmd = cmd.Substring(0, cmd.LastIndexOf("/*"));
                if (cmd.Contains("ORDER BY"))
                    cmd = cmd.Substring(0, cmd.LastIndexOf("ORDER BY"));
                // Example: "select id,no from bill order by id" is counted as select count(1) from
                // (SELECT ID,NO FROM BILL ) t. The summary reports all minus errs as successes.
                int all = Func.ConvertInt(db.ExecuteScalarStr("select count(1) from (" + cmd + ") t"));
                if (!this.ShowQuestion("是否要导入 【" + _dispname + "】 " + all + " 条数据？"))
                    return;
                txErr.Text = "";
                StringBuilder sb = new StringBuilder();
                // OrigDB returns a new object on each read, so the reader opened on db and the
                // per-record queries on db1 use separate providers.
                IDataProvider db1 = OrigDB;
                IDataProvider db2 = DestDB;
                string sql1 = this.txSql1.Text;
                string sql2 = this.txSql2.Text;
                DateTime beg = DateTime.Now;
                int errs = 0;
                List<string> docs = new List<string>();
                userWait1.RunAync(delegate
                {
                    int index = 1;
                    using (IDataReader reader = db.ExecuteReaderStr(sql1))
                    {
                        while (reader.Read())
                        {
                            try
                            {
                                userWait1.ShowMessage("正在导入数据 " + index + " / " + all);
                                // The data SQL is a format string. With "select * from bill where
                                // id='{0}'" and a key of 42, it runs "select * from bill where
                                // id='42'".
                                DataSet ds = db1.ExecuteDataSetStrMT(string.Format(sql2, reader.GetValue(0)));
                                Func.GetMin(ds);
                                Func.WriteSQL(ds.GetXml());
                                // The dataset XML goes with CID to the procedure named IMP_ plus
                                // the table name.
                                db2.ExecuteNonQuery("IMP_" + _tablename, CID, ds.GetXml());
                            }
                            catch (Exception ex)
                            {
                                // A failure whose message contains 单据已存在 is still counted, but its
                                // second key column is not added to docs and no implog row is
                                // written. Other failures are logged with the message cut to 200
                                // characters.
                                if (!ex.Message.Contains("单据已存在"))
                                    docs.Add(reader.GetString(1));
                                string ss = string.Format("第 {0} 条：{1} \r\n异常：{2}", index, reader.GetValue(1), ex.Message.Replace("\n", "\r\n"));
                                if (!ex.Message.Contains("单据已存在"))
                                    db2.ExecuteNonQueryStr("insert into implog(id,cid,remark) values(get_seq('implog'),:1,substr(:2,1,200))", CID, ss);
                                userWait1.ShowMessage(ss);
                                sb.AppendLine(ss);
                                errs++;
                            }
                            finally { index++; }
                        }
                        reader.Close();
                    }
                }, delegate
                {
                    // Placeholder {8} joins the listed failure keys with ',' into an "and masterid
                    // in (...)" line.
                    txErr.Text = string.Format("--导入 {0} 开始于{1}\r\n共有 {2} 条，成功 {3} 条，失败 {4} 条\r\nand masterid in ('{8}')\r\n\r\n{5}\r\n--导入 {0} 结束于{6} 耗时 {7} 秒。",
                        _dispname, beg.ToString("yyyy-MM-dd HH:mm:ss"), all, all - errs, errs, sb.ToString(), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                        DateTime.Now.Subtract(beg).TotalSeconds, Func.Join(docs, "','")
                        );
                    Func.WriteSQL(txErr.Text);
                });
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
        }
    }
}
