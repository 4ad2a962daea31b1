/*
 * Action handlers for system maintenance screens. Each takes a string argument and returns a
 * JsonOut. They register company keys locally or on a remote server, change a company's id, and
 * generate create and alter DDL scripts from a table definition. They also edit and preview report
 * templates in an external or embedded designer, bulk-upload images whose target row and column
 * come from file names, generate dispatch documents from warehouse orders, and print joined or
 * packing documents. Most handlers catch every exception and report it through ShowWarning, so the
 * returned JsonOut keeps its defaults unless a handler sets success. Template editing shares
 * state: SYSTEMPVIEW_BEG writes a local file and records its name in SYSTEMPVIEW_file, and
 * SYSTEMPVIEW_END later reads that same file back.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Normetro.Frame.WinUI;
using Normetro.Frame.WinUI.Transfer;
using Normetro.Frame.Common;
using fyiReporting.RdlDesign;
using System.Data;
using System.Management;
namespace Normetro.Frame.Common
{
    partial class Builder
    {
        #region SYSCOMPANY 公司------------------

       
        /// <summary>
        /// Asks for a key in a masked input box and posts it for the current company row.
        /// Cancelling the box does nothing. Success is reported only as a message, and the returned
        /// result is left as created.
        /// </summary>
        public JsonOut SYSCOMPANY_REGCODE(string jin)
        {
            JsonOut result = new JsonOut();
            InputBox box = new InputBox();
            box.Label = "请输入密钥";
            box.IsPassword = true;
            if (box.Open())
            {
                try
                {
                    // The key is sent together with the current item id, and a message appears
                    // only when the server reports success.
                    JsonOut json = _DB.PostHttp("SYSCOMPANY_REGCODE", box.Value, _ItemId);
                    if (json.success)
                        ShowMessage("注册成功");
                }
                catch (Exception exp)
                {
                    ShowWarning(exp);
                }
            }
            return result;
        }
        #endregion
        #region SYSCOMPANYALL 公司all------------------


        /// <summary>
        /// Registers a key on another company's own server. It reads that company's code and URL,
        /// logs in there, then posts the key under the company id returned by that login instead of
        /// the local item id.
        /// </summary>
        public JsonOut SYSCOMPANYALL_REGCODE(string jin)
        {
            JsonOut result = new JsonOut();
            InputBox box = new InputBox();
            box.Label = "请输入密钥";
            box.IsPassword = true;
            if (box.Open())
            {
                try
                {
                    // Column order matters: rw[0] is COMPANYCODE and rw[1] is URL, both read by
                    // index below.
                    DataRow rw = _DB.ExecuteDataRowStr("select COMPANYCODE,URL from SYSCOMPANYAll where id=:1", _ItemId);
                    HttpProvider http = new HttpProvider();
                    http.SetPostUrl(rw[1].ToString());
                    DataRow rwlog = http.ExecuteDataRow("CheckLogin", rw[0].ToString(), "000", Func.Encrypt("<SUP_PASSWORD>"), Func.IPHostv4, "SUP");
                    // The token from the login row is stored on the provider before the post, so
                    // the registration request is sent with that login's token.
                    http.TOKEN = rwlog["token"].ToString();
                    JsonOut json = http.PostHttp("SYSCOMPANY_REGCODE", box.Value, Func.ConvertInt(rwlog["CID"]));
                    if (json.success)
                        ShowMessage("注册成功");
                }
                catch (Exception exp)
                {
                    ShowWarning(exp);
                }
            }
            return result;
        }
        #endregion
        #region SYSCOMPANY 公司--------------
        /// <summary>
        /// Replaces the selected company's id with the typed value and writes the same value into
        /// its no column. success is set only when the update does not throw.
        /// </summary>
        public JsonOut SYSCOMPANY_EDITID(string jin)
        {
            JsonOut result = new JsonOut();
            InputBox box = new InputBox();
            box.Label = "请输入新的ID";
            if (box.Open())
            {
                try
                {
                    _DB.ExecuteNonQueryStr("update syscompany set id=:1, no=:2 where id=:3", box.Value, box.Value,_ItemId);
                    result.success = true;
                }
                catch (Exception exp)
                {
                    ShowWarning(exp);
                }
            }
            return result;
        }
        #endregion
        #region 创建表
        /// <summary>
        /// Builds two DDL scripts for the table definition _ItemId and stores them in systable. The
        /// full create script has everything. The modify script has only the columns, constraints
        /// and indexes whose names are missing from the live schema. No DDL is executed here.
        /// </summary>
        public JsonOut CREATESQL(string jin)
        {
            JsonOut json = new JsonOut();

            TS.Remove(_ItemId);

            Table tb = TS[_ItemId];
            string tbname = tb.RealTable;
            // The first column of every schema row goes into one list, ls. It is checked both for
            // column names and for PK_, IX_, UX_ and FK_ object names, so one lookup serves both.
            DataSet ds = _DB.ExecuteDataSet("SysTable_Schema", tbname);
            List<string> ls = new List<string>();
            foreach (DataRow rw in ds.Tables[0].Rows)
                ls.Add(rw[0].ToString());

            List<string> columns = new List<string>();//新建表列脚本；
            List<string> columns2 = new List<string>();//修改表列脚本；
            List<string> prikey = new List<string>();//主键约束语句；
            List<string> tmpsqls2 = new List<string>();//主表以外表公共索引与约束；
            // Report tables get no ID column and no primary key, but they always get CID below.
            if (!tb.IsRpt)
            {
                columns.Add("\"ID\" NUMBER(10) NOT NULL");
                if (!ls.Contains("ID"))
                    columns2.Add("\"ID\" NUMBER(10) NOT NULL");
                prikey.Add(string.Format("alter table {0} add constraint PK_{0} PRIMARY KEY (ID)", tbname));
                if (!ls.Contains("PK_" + tbname))
                    tmpsqls2.Add(prikey[prikey.Count - 1]);
            }
            if (tb.HasCID || tb.IsRpt)
            {
                columns.Add("\"CID\" NUMBER(10) NOT NULL");
                if (!ls.Contains("CID"))
                    columns2.Add("\"CID\" NUMBER(10) NOT NULL");
                // The CID index is kept in prikey, so in the create script it sits in the
                // constraint block right after the primary key.
                prikey.Add(string.Format("CREATE INDEX IX_{0}_CID ON {0} (CID)", tbname));
                if (!ls.Contains("IX_" + tbname + "_CID"))
                    tmpsqls2.Add(prikey[prikey.Count - 1]);
            }
            // With MultiIndex, unique columns are collected by name into one composite unique
            // index after the loop, instead of one unique index per column.
            Boolean multiidx = tb.ShowTypes(ShowType.MultiIndex);
            List<string> prisqls = new List<string>();//可删结构性语句；
            List<string> prisqls2 = new List<string>();//可删结构性语句；
            List<string> tmpsqls3 = new List<string>();//主表以外表快速查找；
            List<string> tmpsqls4 = new List<string>();//主表以外表快速查找；
            foreach (Column c in tb.Columns)
            {
                // Skipped columns contribute nothing at all, not even a column definition.
                if (!c.IsReal || c.IsMapping || c.HasProp(PropType.TmpSql)) continue;
                if (c.HasPermis(PermisType.Unique))
                {
                    if (multiidx)
                        prisqls.Add(c.ColumnName);
                    else
                    {
                        string inm = string.Format("UX_{0}_{1}", tbname, c.ColumnName);
                        // Object names are cut to 30 characters. Table ORDERHEAD with column
                        // CUSTOMERNUMBER gives UX_ORDERHEAD_CUSTOMERNUMBER, 27 characters, which
                        // is kept whole.
                        if (inm.Length > 30) inm = inm.Substring(0, 30);
                        // When the table has CID, the unique index is on (CID, column), so values
                        // need only be unique within one company. A separate single-column index
                        // is then added below.
                        prisqls.Add(string.Format("CREATE UNIQUE INDEX {0} ON {1}({2}{3})", inm,
                            tbname, tb.HasCID ? "CID," : "", c.ColumnName));
                        if (!ls.Contains(inm))
                            prisqls2.Add(prisqls[prisqls.Count - 1]);
                        if (tb.HasCID)
                        {
                            inm = string.Format("IX_{0}_{1}", tbname, c.ColumnName);
                            if (inm.Length > 30) inm = inm.Substring(0, 30);
                            tmpsqls3.Add(string.Format("CREATE INDEX {0} ON {1}({2})",
                                inm, tbname, c.ColumnName));
                            if (!ls.Contains(inm))
                                tmpsqls4.Add(tmpsqls3[tmpsqls3.Count - 1]);
                        }
                    }
                }
                else if (c.HasPermis(PermisType.SearchDisp) && c.AddColumnType != "CLOB")
                {
                    string inm = string.Format("IX_{0}_{1}", tbname, c.ColumnName);
                    if (inm.Length > 30) inm = inm.Substring(0, 30);
                    tmpsqls3.Add(string.Format("CREATE INDEX {0} ON {1}({2})",
                        inm, tbname, c.ColumnName));
                    if (!ls.Contains(inm))
                        tmpsqls4.Add(tmpsqls3[tmpsqls3.Count - 1]);
                }
                // Every column that passed the filter at the top gets its definition here,
                // whichever index branch ran.
                columns.Add(c.AddColumn);
                if (!ls.Contains(c.ColumnName))
                    columns2.Add(c.AddColumn);
                if (c.IsFKMulti)
                {
                    // The companion _SQL column copies the column's definition by replacing the
                    // column name inside the AddColumn text.
                    columns.Add(c.AddColumn.Replace(c.ColumnName, c.ColumnName + "_SQL"));
                    if (!ls.Contains(c.ColumnName + "_SQL"))
                        columns2.Add(columns[columns.Count - 1]);
                }
                //url路径
                else if (c.IsListView && c.Memo != "NOPATH")
                {
                    // Same technique for a _PATH companion column, which is left out when Memo is
                    // NOPATH.
                    columns.Add(c.AddColumn.Replace(c.ColumnName, c.ColumnName + "_PATH"));
                    if (!ls.Contains(c.ColumnName + "_PATH"))
                        columns2.Add(columns[columns.Count - 1]);
                }
                else if (c.IsFKSingle)
                {
                    // The foreign key references the referenced definition's real table. When that
                    // is a view (its name ends in VIEW), the definition's Memo is used as the
                    // table name instead.
                    string frtb = TS[c.FkId].RealTable;
                    if (frtb.EndsWith("VIEW"))
                        frtb = TS[c.FkId].Memo;
                    if (string.IsNullOrEmpty(frtb))
                        continue;//scm_code_view没有表的情况；
                    string refptype = "";
                    // Cascade and Setnull map to ON DELETE clauses. Any other RefType gives a
                    // plain foreign key.
                    if (c.RefType == RefType.Cascade)
                        refptype = "ON DELETE CASCADE";
                    else if (c.RefType == RefType.Setnull)
                        refptype = "ON DELETE SET NULL";
                    string fk = string.Format("FK_{0}_{1}", tbname, c.ColumnName);
                    if (fk.Length > 30) fk = fk.Substring(0, 30);
                    prikey.Add(string.Format("alter table {0} add constraint {4} foreign key({1}) references {2}(ID) {3}",
                       tbname, c.ColumnName, frtb, refptype, fk));
                    if (!ls.Contains(fk))
                        tmpsqls2.Add(prikey[prikey.Count - 1]);
                    string inm = string.Format("IX_{0}_{1}", tbname, c.ColumnName);
                    if (inm.Length > 30) inm = inm.Substring(0, 30);
                    string ix = string.Format("CREATE INDEX {0} ON {1}({2})", inm,
                                tbname, c.ColumnName);
                    // The index is matched by its statement text. CREATEID and MODIFYID get the
                    // foreign key but never an index.
                    if (!tmpsqls3.Contains(ix) && c.ColumnName != "CREATEID" && c.ColumnName != "MODIFYID")
                    {
                        tmpsqls3.Add(ix); //多个外键指向相同表时避免相同索引
                        if (!ls.Contains(inm))
                            tmpsqls4.Add(tmpsqls3[tmpsqls3.Count - 1]);
                    }
                }
            }
            //主表以外表公共索引与约束；
            string dlm = ";\r\n\r\n";
            // The collected column names, one or more, are turned into a single unique index
            // statement.
            if (multiidx && prisqls.Count > 0)
            {
                // Each collected unique column also gets a plain single-column index, unless an
                // identical statement already exists.
                string inm = "";
                foreach (string k in prisqls)
                {
                    string col = k;
                    inm = string.Format("IX_{0}_{1}", tbname, col);
                    if (inm.Length > 30) inm = inm.Substring(0, 30);
                    string ix = string.Format("CREATE INDEX {0} ON {1}({2})", inm,
                        tbname, col);
                    if (!tmpsqls3.Contains(ix))
                    {
                        tmpsqls3.Add(ix);
                        if (!ls.Contains(inm))
                            tmpsqls4.Add(tmpsqls3[tmpsqls3.Count - 1]);
                    }
                }
                // Unique columns A and B on table T give the name UX_T_A_B. CID is prepended only
                // to the column list, giving (CID,A,B), and the name is unchanged.
                inm = "UX_" + tbname + "_" + Func.Join(prisqls, "_");
                if (inm.Length > 30) inm = inm.Substring(0, 30);
                if (tb.HasCID)
                    prisqls.Insert(0, "CID");
                string col2 = Func.Join(prisqls, ",");
                // prisqls held column names up to here and is reused to hold the single composite
                // statement.
                prisqls.Clear();
                prisqls.Add(string.Format("CREATE UNIQUE INDEX {1} ON {0}({2})",
                    tbname, inm, col2));
                if (!ls.Contains(inm))
                    prisqls2.Add(prisqls[prisqls.Count - 1]);
            }
            //新建表,依次是建表语句，主键约束语句，索引，外键约束；
            List<string> createsql = new List<string>();
            // Create script order: CREATE TABLE, then the prikey block (primary key, CID index,
            // foreign keys), then unique indexes, then plain indexes.
            createsql.Add(string.Format("CREATE TABLE {0} (\r\n{1}\r\n)",
                tbname, Func.Join(columns, ",\r\n")));
            // NOLOGGING is appended to the CREATE TABLE statement of report and temporary tables.
            if (tb.IsRpt || tb.IsTmp)
                createsql[createsql.Count - 1] += " NOLOGGING ";
            if (prikey.Count > 0)
                createsql.Add(Func.Join(prikey, dlm));
            if (prisqls.Count > 0)
                createsql.Add(Func.Join(prisqls, dlm));
            if (tmpsqls3.Count > 0)
                createsql.Add(Func.Join(tmpsqls3, dlm));
            //修改表
            List<string> modifysql = new List<string>();
            // Each missing column becomes its own ALTER TABLE ADD statement, placed ahead of the
            // missing constraints, unique indexes and plain indexes.
            foreach (string k in columns2)
                modifysql.Add(string.Format("alter table {0}\r\n add {1}", tbname, k));
            if (tmpsqls2.Count > 0)
                modifysql.Add(Func.Join(tmpsqls2, dlm));
            if (prisqls2.Count > 0)
                modifysql.Add(Func.Join(prisqls2, dlm));
            if (tmpsqls4.Count > 0)
                modifysql.Add(Func.Join(tmpsqls4, dlm));
            // dlm puts a semicolon and a blank line between statements, and a final semicolon
            // closes each script.
            _DB.ExecuteNonQueryStr("update systable set createsql=:p1, modifysql=:p2 where id=:p3",
            Func.Join(createsql, dlm) + ";", Func.Join(modifysql, dlm) + ";", _ItemId);
            json.success = true;
            return json;
        }

        #endregion
        /// <summary>
        /// Previews the report for the record whose id is held in the UI control's Tag, using the
        /// template derived from the selected item id.
        /// </summary>
        public JsonOut SYSTEMPVIEW_PREVIEW(string jin)
        {
            JsonOut result = new JsonOut();
            try
            {
                int _DataId = Func.ConvertInt(((Control)_UI).Tag);
                // A Tag of zero or one that does not convert means no record is selected, and the
                // call stops with a message.
                if (_DataId == 0)
                    Func.ThrowExp("请选择要打印的单据！");
                int itm = GetItemId();
                // Item ids carry a suffix digit. 4231 ends in 1, so the tempid stored on
                // systempview row 4231 is used. 4230 gives template 423 by integer division, and
                // so does any other last digit except 1.
                if (itm % 10 == 1)
                    itm = Func.ConvertInt(_DB.ExecuteScalarStr("select tempid from systempview where id=:1", itm));
                else
                    itm = itm / 10;
                RdlcViewer rdlvew = new RdlcViewer();
                rdlvew.Query = itm;
                rdlvew.TableId = _PB._ItemId;
                rdlvew.LoadRdlc();
                // The viewer opens as a child only when LoadData returns true, but success is set
                // either way.
                if (rdlvew.LoadData(_DataId))
                    OpenChild(rdlvew);
                result.success = true;
            }
            catch (Exception exp)
            {
                ShowWarning(exp);
            }
            return result;
        }

        #region 调用VS设计器
        //启动编辑器
        public JsonOut SYSTEMPVIEW_BEG(string jin)
        {
            // Writes the template's XML to a local .rdlc file and opens it in an external
            // designer, whose executable path is kept in the DEVENV app setting.
            JsonOut json = new JsonOut();
            try
            {
                // If no path is stored, the user picks the executable and it is saved. The setting
                // is read again afterwards, so a cancelled dialog ends in the "not found" error.
                String dvs = FormBase.GetAppSet("DEVENV");
                if (Func.IsNull(dvs))
                {
                    OpenFileDialog dialog = new OpenFileDialog();
                    dialog.Multiselect = false;//是否支持多文件选择
                    dialog.Filter = "模板设计程序devenv(*.exe)|*.exe";
                    dialog.InitialDirectory = @"C:\Program Files (x86)\Microsoft Visual Studio 9.0\Common7\IDE";
                    if (dialog.ShowDialog() == DialogResult.OK)
                        FormBase.SetAppSet("DEVENV", dialog.FileName);
                }
                dvs = FormBase.GetAppSet("DEVENV");
                if (Func.IsNull(dvs))
                    Func.ThrowExp("模板设计程序找不到！");
                // For SYSTEMPLATE the item id is multiplied by 10, matching the suffix scheme in
                // SYSTEMPVIEW_PREVIEW where an id ending in 0 maps to template id / 10.
                DataRow rw = _DB.ExecuteDataRowStr("select * from systempview where id=:1", _ItemId * (T.TableName.Equals("SYSTEMPLATE") ? 10 : 1));
                if (rw == null)
                    Func.ThrowExp("模板为空！");
                // The file name begins with the table display name and PNAME. SYSTEMPVIEW_END
                // checks this prefix to decide whether the remembered file belongs to the current
                // template.
                SYSTEMPVIEW_file = TS[Func.ConvertInt(rw["TableID"])].DispName + "_"
                    + rw["PNAME"] + "_" + Const.NOWEXT + ".rdlc";
                Func.WriteFile(Func.Local + SYSTEMPVIEW_file, rw["pxml"]);
                Func.UI.ProcessStart(dvs, Func.Local + SYSTEMPVIEW_file);
            }

            catch (Exception exp)
            {
                ShowWarning(exp);
            }
            return json;
        }
        //关闭编辑器
        public JsonOut SYSTEMPVIEW_END(string jin)
        {
            // Ends an external edit. If a file is remembered for a different template, the prefix
            // check makes the call do nothing. Otherwise the file is saved back and the result is
            // previewed or refreshed.
            JsonOut json = new JsonOut();
            try
            {
                DataRow rw = _DB.ExecuteDataRowStr("select * from systempview where id=:1", _ItemId * (T.TableName.Equals("SYSTEMPLATE") ? 10 : 1));
                if (rw == null)
                    Func.ThrowExp("模板为空！");
                int tbid = Func.ConvertInt(rw["TableId"]);
                int tid = Func.ConvertInt(rw["tempid"]);
                if (!Func.IsNull(SYSTEMPVIEW_file) && !SYSTEMPVIEW_file.StartsWith(TS[tbid].DispName + "_" + rw["PNAME"] + "_"))
                { }
                else
                {
                    if (!Func.IsNull(SYSTEMPVIEW_file))
                    {
                        // Only the template's creator may save it back. Any other user gets an
                        // exception before the file is read.
                        if (Func.ConvertInt(rw["CreateId"]) != _UserId)
                            Func.ThrowExp("只能修改本人的模板！");
                        //打开修改后的模板内容
                        String st = Func.ReadFile(Func.Local + SYSTEMPVIEW_file);
                        SetPanelVal("PXML", st);
                        // The text goes both into the PXML panel and into the SYSTEMPLATE row
                        // given by tempid. SYSTEMPVIEW_file is not cleared, so a later call reads
                        // the same file again.
                        _DB.ExecuteNonQueryStr("update SYSTEMPLATE set pxml=:1 where id=:2", st, tid);
                    }
                    // A record id in the Tag leads to a preview. Otherwise a message appears and
                    // the list is refreshed, but only when a file was saved.
                    int _DataId = Func.ConvertInt(((Control)_UI).Tag);
                    if (_DataId > 0)
                    {
                        RdlcViewer rdlvew = new RdlcViewer();
                        rdlvew.Query = tid;
                        rdlvew.TableId = tbid;
                        rdlvew.LoadRdlc();
                        if (rdlvew.LoadData(_DataId))
                            OpenChild(rdlvew);
                    }
                    else if (!Func.IsNull(SYSTEMPVIEW_file))
                    {
                        ShowMessage("VS模板设计保存成功");
                        DoRefresh();
                    }
                }
            }
            catch (Exception exp)
            {
                ShowWarning(exp);
            }
            return json;
        }
        public JsonOut SYSTEMPVIEW_DATASET(string jin)
        {
            JsonOut json = new JsonOut();
            try
            {
                // Moves the caret in the PXML text box to the DataSets section. The 10 selected
                // characters are exactly "<DataSets>". A match at position 0 is not selected, but
                // the box still scrolls to the caret.
                TextBox tx = (TextBox)GetPanel("PXML").Control;
                tx.Focus();
                int idx = tx.Text.IndexOf("<DataSets>");
                if (idx > 0)
                    tx.Select(idx, 10);
                tx.ScrollToCaret();
            }
            catch (Exception exp)
            {
                ShowWarning(exp);
            }
            return json;
        }
        #endregion
        #region systemplate 模板设计------------------
        #region designer

        public JsonOut SYSTEMPVIEW_DESIGN(string jin)
        {
            JsonOut json = new JsonOut();
            try
            {
                // GetTempDesign returns the template id, table name and XML in its first three
                // columns, which are read by index.
                int tblRowId = GetItemId();
                DataRow rw = _DB.ExecuteDataRow("GetTempDesign", tblRowId, _UserId);
                int id = Func.ConvertInt(rw[0]);
                String Tablename = Func.ConvertStr(rw[1]);
                String Prt_XML = rw[2].ToString();
                // The designer is created once and reused. The Saved handler is attached only at
                // creation, so repeated calls do not attach it twice. CreateSingle reloads the
                // content on every call before the modal dialog opens.
                if (_design == null)
                {
                    _design = new RdlDesigner();
                    _design.WindowState = FormWindowState.Maximized;
                    _design.Saved += new RdlDesigner.SavedEventHandler(_design_Saved);
                }
                _design.CreateSingle(id, Tablename, Prt_XML);
                _design.ShowDialog();
            }
            catch (Exception exp)
            {
                ShowWarning(exp);
            }
            return json;
        }

        /// <summary>
        /// Save callback from the designer. An empty layout is refused. Otherwise the layout is
        /// written to the systemplate row tempid, and the user is asked whether to close the
        /// designer. Returns true after saving and false on any failure, after showing a warning.
        /// </summary>
        public static bool _design_Saved(object sender, int tempid, String rdl)
        {
            try
            {

                if (String.IsNullOrEmpty(rdl))
                    Func.ThrowExp("模板不能为空");
                Func.UI.DB.ExecuteScalarStr("update systemplate set pxml=:1 where id=:2", rdl, tempid);
                if (Func.UI.ShowQuestion("保存成功，是否关闭设计器？"))
                    ((RdlDesigner)sender).Close();
                return true;
            }
            catch (Exception exp)
            {
                Func.UI.ShowWarning(exp);
                return false;
            }
        }
        #endregion

        #region NET报表设计器
        /// <summary>
        /// 启动报表设计器exe
        /// </summary>
        /// <param name="jin"></param>
        /// <returns></returns>
        public JsonOut SYSTEMPVIEW_RDLC(string jin)
        {
            // Starts an external report designer from a fixed web location. Nothing is waited for
            // or checked.
            JsonOut json = new JsonOut();
            _UI.ProcessStart(@"http://reports.example/eboss_yun/server/ReportViewer.exe");
            return json;
        }
        public JsonOut SYSTEMPVIEW_RDLCLP(string jin)
        {
            // Same as SYSTEMPVIEW_RDLC, launching the other designer executable.
            JsonOut json = new JsonOut();
            _UI.ProcessStart(@"http://reports.example/eboss_yun/server/ReportViewerLP.exe");
            return json;
        }
        #endregion
        #endregion
        #region 大图片管理--------------------
        #region IMAGE_IMPDT  导入文件--------------
        public JsonOut IMAGE_IMPDT(string jin)
        {
            // Uploads any number of chosen files, filtered by the invoking column's CascadeFilter
            // or by all files. Each file is queued against the invoking column and its Memo, and
            // boxUpDT_Completed records each finished upload.
            JsonOut json = new JsonOut();
            try
            {
                OpenFileDialog file = new OpenFileDialog();
                file.Filter = string.IsNullOrEmpty(InvokeC.CascadeFilter) ? "所有文件(*.*)|*.*" : InvokeC.CascadeFilter;
                file.Multiselect = true;
                if (file.ShowDialog() == DialogResult.OK)
                {
                    string[] fns = file.FileNames;
                    if (fns.Length == 0) return json;
                    TransBox trans = new TransBox();
                    trans.Completed += boxUpDT_Completed;
                    trans.IsUpload = true;
                    trans.Files.Clear();
                    Table tb = InvokeC.Table;
                    foreach (string k in fns)
                        Images.UpFiles(trans, k, InvokeC, InvokeC.Memo, false);
                    OpenChild(trans);
                }
            }
            catch (Exception exp)
            {
                ShowWarning(exp);
            }
            return json;
        }

        /// <summary>
        /// Called once per finished upload. A guid containing \0\ is ignored. Otherwise the file
        /// name gives a key and a count: INV01(3).jpg gives key INV01 and count 3, and INV01.jpg
        /// gives count 0.
        /// </summary>
        private void boxUpDT_Completed(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            try
            {
                FileTransferUpload fl = (FileTransferUpload)sender;
                string guid = fl.Guid;
                if (guid.Contains("\\0\\"))
                    return;
                //单据01(数量) id=?(公司id)
                //单据01 filename
                string filename = System.IO.Path.GetFileName(fl.LocalFilePath);
                // A file name without a dot makes Substring throw, which ends in the warning
                // below.
                string name = filename.Substring(0, filename.LastIndexOf('.')).ToUpper();  //去除扩展名
                string[] vals = name.Split('(');
                string cnt = vals.Length > 1 ? vals[1].Replace(")", "") : "0";
                // Stores the invoking column id, company id, key, original file name, guid and
                // count through the Images_IMP database call.
                _DB.ExecuteNonQuery("Images_IMP", InvokeC.ID, _UI.CID, vals[0], filename, guid, cnt);
            }
            catch (Exception exp)
            {
                ShowWarning(exp);
            }
        }
        #endregion
        #region IMAGE_IMP  导入图片--------------
        public JsonOut IMAGE_IMP(string jin)
        {
            // Uploads image files whose names choose the target column: A100(2).jpg goes to
            // Image2, and A100.jpg to Image1. Files whose column cannot be found are skipped
            // silently.
            JsonOut json = new JsonOut();
            try
            {
                OpenFileDialog file = new OpenFileDialog();
                file.Filter = string.IsNullOrEmpty(InvokeC.CascadeFilter) ? "所有文件(*.*)|*.*" : InvokeC.CascadeFilter;
                file.Multiselect = true;
                if (file.ShowDialog() == DialogResult.OK)
                {
                    string[] fns = file.FileNames;
                    if (fns.Length == 0) return json;
                    TransBox trans = new TransBox();
                    trans.Completed += boxUp_Completed;
                    trans.IsUpload = true;
                    trans.Files.Clear();
                    if (InvokeC.ID == 22669)
                        InvokeC = TS[2398][22670];
                    foreach (string k in fns)
                    {
                        // tb is re-read for every file because GetCol may swap it, by ref, for the
                        // IMG table.
                        Table tb = InvokeC.Table;
                        string name = k.Substring(k.LastIndexOf('\\') + 1);  //去除路径
                        string nmKey = name.Substring(0, name.LastIndexOf('.')).ToUpper();  //去除扩展名
                        string[] vals = nmKey.Split('(');
                        string col = "Image" + (vals.Length <= 1 ? "1" : vals[1].TrimEnd(')'));
                        Column cl = GetCol(ref tb, col);
                        if (cl == null)
                            continue;
                        Images.UpFiles(trans, k, cl, tb.RealTable, true);
                    }
                    OpenChild(trans);
                }
                json.success = true;
            }
            catch (Exception exp)
            {
                ShowWarning(exp);
            }
            return json;
        }

        /// <summary>
        /// Called per finished image upload. The key and image number come from the last path
        /// segment of the guid, not from the local file. The update runs only when the invoking
        /// column's name contains an underscore. The part after the first underscore names the key
        /// column matched against the file key.
        /// </summary>
        void boxUp_Completed(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            try
            {
                FileTransferUpload fl = (FileTransferUpload)sender;
                string guid = fl.Guid;
                if (guid.Contains("\\0\\"))
                    return;
                //单据USS01_单据01(数量) id=?(公司id)
                string name = guid.Substring(guid.LastIndexOf('\\') + 1);  //去除路径
                string nmKey = name.Substring(0, name.LastIndexOf('.')).ToUpper();  //去除扩展名
                string[] vals = InvokeC.ColumnName.Split('_');  //指定列类型如IMAGE1
                if (vals.Length > 1)
                {
                    Table tb = InvokeC.Table;
                    string[] nms = nmKey.Split('(');
                    string col = "Image" + (nms.Length <= 1 ? "1" : nms[1].TrimEnd(')'));
                    Column cl = GetCol(ref tb, col);
                    if (cl == null)
                        return;//根据名称图片编号找列
                    // The file name is also stored only for the IMAGE1 column with Precision above
                    // 0, and only when the table has IMAGE1_FILE.
                    bool hasFileName = !(cl.Precision <= 0 || (cl.ColumnName != "IMAGE1" || !tb.ContainsName("IMAGE1_FILE")));
                    string flSizestr = !hasFileName ?
                        "" : ", IMAGE1_FILE=:p3";//添加1张图片的文件名字段值注意：Image2不能有此字段
                    // Parameters bind in order. With the file name they are p1 name, p2 guid, p3
                    // name and p4 key; without it p3 is the key. The calls below pass arguments in
                    // exactly these orders.
                    string keyPar = hasFileName ? ":p4" : ":p3";
                    string sql = "update {0} set {1}=:p1, {1}_PATH=:p2 " + flSizestr + " where {0}.CID={2} and {3}=" + keyPar;
                    string sql2 = string.Format(sql, tb.RealTable, cl.ColumnName, _UI.CID,vals[1]);
                    // For these two tables the image row is a child row. It is matched through an
                    // EXISTS against the current table, whose key column holds the file key and
                    // whose ID equals the child's key-column-plus-ID column.
                    if (tb.ID == 2397 || tb.ID == 2398)
                    {
                        string sql3 = "update {0} set {1}=:p1, {1}_PATH=:p2 " + flSizestr + " where exists(select 1 from {4} where {4}.CID={2} and {4}.{3}=" + keyPar + " and {4}.ID={0}.{3}ID)";
                        sql2 = string.Format(sql3, tb.RealTable, cl.ColumnName, _UI.CID,vals[1],T.RealTable);
                    }
                    if (hasFileName)
                        _DB.ExecuteNonQueryStr(sql2, name, guid, name, nms[0]);
                    else
                        _DB.ExecuteNonQueryStr(sql2, name, guid, nms[0]);
                }
            }
            catch (Exception exp)
            {
                ShowWarning(exp);
            }
        }

        /// <summary>
        /// Looks for the column in the given table, then in the definition named after the table
        /// plus IMG. The caller's table is replaced by ref whenever the first lookup fails, even if
        /// the column is missing there as well.
        /// </summary>
        private Column GetCol(ref Table tab,string colName)
        {
            Column cl = tab[colName];//查找头表列
            if (cl == null)
            {
                tab = TS[tab.TableName + "IMG"];//查找图片表列
                if (tab!=null)
                    cl = tab[colName];
            }
            return cl;
        }
        #endregion
        #endregion
        #region busout 发货单--------------
        /// <summary>
        /// jin is a comma-separated list of warehouse order numbers. In the background each order
        /// found for the current company is turned into a dispatch document through GenBusout, and
        /// the list is searched again when the work finishes.
        /// </summary>
        public JsonOut IMPBUS_DO(string jin)
        {
            JsonOut result = new JsonOut();
            try
            {
                string[] wmshs = jin.Split(',');
                long all = wmshs.Length;
                _Wait.RunAync(() =>
                {
                    foreach (string k in wmshs)
                    {
                        DataRow rw = _DB.ExecuteDataRowStr("select * from WMS_SOHEAD where CID=:p1 and WMSH_ORDERNO=:p2",
                           _UI.CID, k);
                        // Order numbers that are not found are skipped without advancing the
                        // progress position.
                        if (rw == null)
                            continue;
                        _DB.ExecuteDataTable("GenBusout", rw["WMSH_ID"], T.ID, 1);
                        Func.DoEvents();
                        _Wait.SetAlarm(++_Wait.Position, all);
                        // Cancelling shows a message and stops before the remaining orders.
                        // Documents already generated are kept.
                        if (_Wait.Canceling)
                        {
                            MessageBox.Show(_UI, "操作已取消！", this.T.DispName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                            break;
                        }
                    }
                }, delegate()
                {
                    DoSearch();
                });
            }
            catch (Exception exp)
            {
                ShowWarning(exp);
            }
            return result;
        }
        #endregion
        #region 打印转换 PRINT_JOIN
             /// <summary>
             /// 默认打单
             /// </summary>
             /// <param name="jin"></param>
             /// <returns></returns>
        public JsonOut PRINT_JOIN(String jin)
        {
            // Prints the ids in jin, or the current item when jin is empty, using the current
            // table's print definition.
            JsonOut json = new JsonOut();
            try
            {
                if (Func.IsNull(jin))
                    DoPrintOth(_ItemId.ToString(),T.ID);
                else
                    DoPrintOth(jin,T.ID);
            }
            catch (Exception exp)
            {
                ShowWarning(exp);
            }
            return json;
        }
        public JsonOut QDOUT_JOIN(String jin)
        {
            JsonOut json = new JsonOut();
            try
            {
                // Same as PRINT_JOIN, but printed with a fixed table definition from the form's
                // table collection.
                Table ta = _UI.FM.Tables[2340];
                if (Func.IsNull(jin))
                    DoPrintOth(_ItemId.ToString(),ta.ID);
                else
                    DoPrintOth(jin,ta.ID);
            }
            catch (Exception exp)
            {
                ShowWarning(exp);
            }
            return json;
        }
        public JsonOut WSORDER_JOIN(String jin)
        {
            JsonOut json = new JsonOut();
            try
            {
                // Same as QDOUT_JOIN, using a different fixed table definition.
                Table ta = _UI.FM.Tables[2394];
                if (Func.IsNull(jin))
                    DoPrintOth(_ItemId.ToString(),ta.ID);
                else
                    DoPrintOth(jin,ta.ID);
            }
            catch (Exception exp)
            {
                ShowWarning(exp);
            }
            return json;
        }
        public JsonOut BUSOUT_JOIN(String jin)
        {
            JsonOut json = new JsonOut();
            try
            {
                // Prints with the BUSOUTJOIN definition and passes BUSOUT_JOIN_after as the
                // callback that receives the printed ids.
                Table ta = _UI.FM.Tables["BUSOUTJOIN"];
                string sids = Func.IsNull(jin) ? _ItemId.ToString() : jin;
                DoPrintOth(sids,ta.ID,"",BUSOUT_JOIN_after);
            }
            catch (Exception exp)
            {
                ShowWarning(exp);
            }
            return json;
        }
        public void BUSOUT_JOIN_after(String ids)
        {
            try
            {
                // Only entries that parse as integers are kept and rewritten, so " 12, x,7"
                // becomes "12,7" before it is placed in the IN list. Nothing is updated when none
                // parse.
                List<string> nums = new List<string>();
                foreach (string k in (ids ?? "").Split(','))
                {
                    long v;
                    if (long.TryParse(k.Trim(), out v))
                        nums.Add(v.ToString());
                }
                if (nums.Count == 0)
                    return;
                // pickprint is set only where it is still empty, so the first print time is kept
                // on later prints.
                _DB.ExecuteNonQueryStr("update busout set pickprint=sysdate where pickprint is null and id in (" + string.Join(",", nums) + ")");
            }
            catch (Exception exp)
            {
                ShowWarning(exp);
            }
        }
        #endregion
        #region busout 发货单--------------
        /// <summary>
        /// 发货开单
        /// </summary>
        /// <param name="jin"></param>
        /// <returns></returns>
        public JsonOut BUSOUT_JOINS(string jin)
        {
            JsonOut json = new JsonOut();
            try
            {
                // The invoking column's name is used as the database command. It receives jin and
                // the user id and returns the id of the new document, which is opened in edit form
                // 92.
                int id = Func.ConvertInt(_DB.ExecuteScalar(InvokeC.ColumnName, jin, _UserId));
                OpenEdit(92, id);
            }
            catch (Exception exp)
            {
                ShowWarning(exp);
            }
            return json;
        }
        public JsonOut BUSOUT_BOXJOINS(string jin)
        {
            JsonOut json = new JsonOut();
            try
            {
                // The selected row ids are joined and passed to BUSOUT_BOXJOINS, and the returned
                // id is opened in edit form 794.
                int id = Func.ConvertInt(_DB.ExecuteScalar("BUSOUT_BOXJOINS", Func.Join(SelIds), _UserId));
                OpenEdit(794, id);
            }
            catch (Exception exp)
            {
                ShowWarning(exp);
            }
            return json;
        }

        #endregion
        #region busout 发货单装箱等--------------
        #region 装箱打印
        /// <summary>
        /// 装箱打印
        /// </summary>
        /// <param name="jin"></param>
        /// <returns></returns>
        public JsonOut PRINTSEL(string jin)
        {
            JsonOut json = new JsonOut();
            try
            {
                // The cast requires the UI to be a DataEdit; any other UI throws and ends in the
                // warning. Nothing is printed when there is no sub table.
                DataEdit de = (DataEdit)_UI;
                if (de.B._SubTable != null)
                {
                    Builder buf = de.B._SubTable.B;
                    // The active sub table must be the invoking column's foreign-key table, and
                    // only its selected rows are printed.
                    if (!(buf.T.ID == InvokeC.FkId))
                        Func.ThrowExp("请选择要打印的装箱单！");
                    DoPrintOth(Func.Join(buf.SelIds), InvokeC.FkId, InvokeC.DispName);
                }
            }
            catch (Exception exp)
            {
                ShowWarning(exp);
            }
            return json;
        }
        public JsonOut PRINTID(string jin)
        {
            JsonOut json = new JsonOut();
            try
            {
                //table busoutbox
                DoPrintOth(_ItemId.ToString(), InvokeC.FkId,InvokeC.DispName);
            }
            catch (Exception exp)
            {
                ShowWarning(exp);
            }
            return json;
        }
        public JsonOut BUSOUT_BOXSEL(string jin)
        {
            JsonOut json = new JsonOut();
            try
            {
                // With flag 0, BUXOUT_BOXPRINT returns the name of the packing table used for
                // printing. The active sub table must be that table, and its selected rows are
                // printed.
                string tbnm = _DB.ExecuteScalar("BUXOUT_BOXPRINT", _ItemId, 0);
                Table tb = _UI.FM.Tables[tbnm];
                DataEdit de = (DataEdit)_UI;
                if (de.B._SubTable != null)
                {

                    Builder buf = de.B._SubTable.B;
                    if (buf.T.TableName != tbnm)
                        Func.ThrowExp("请选择要打印的装箱单！");
                    DoPrintOth(Func.Join(buf.SelIds), tb.ID);
                }
            }
            catch (Exception exp)
            {
                ShowWarning(exp);
            }
            return json;
        }
        public JsonOut BUSOUT_BOXALL(string jin)
        {
            JsonOut json = new JsonOut();
            try
            {
                //返回busoutbox tableName，如果没有将先按默认生成
                string tbnm = _DB.ExecuteScalar("BUXOUT_BOXPRINT", _ItemId, 1);
                Table tb = _UI.FM.Tables[tbnm];
                DoPrintOth(_ItemId.ToString(), tb.ID);
            }
            catch (Exception exp)
            {
                ShowWarning(exp);
            }
            return json;
        }
        #endregion
        #endregion
    }
}
