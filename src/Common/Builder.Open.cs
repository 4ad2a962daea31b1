/*
 * Opens the windows a builder launches: record editors, matrix entry forms, import and export,
 * print previews. It also holds event backing fields and small helpers. Every OpenEdit overload
 * ends in the five-argument form, which prepares a DataEdit and shows it through OpenForm, in
 * _plChild when set or as an MDI document otherwise. The matrix forms share OpenMatrixForm, which
 * tracks the open modal one in matrixDialog so that switching forms closes the old dialog before
 * the new one opens. Printing, search-to-select and the toolbar handlers run their work through
 * DoSearch, _Wait and ShowWarning.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using Normetro.Frame.WinUI;

namespace Normetro.Frame.Common
{
    /// <summary>
    /// 列表、编辑生成器 - 打开编辑/矩阵/导入导出窗口，事件委托及其它公共成员
    /// </summary>
    public partial class Builder
    {
        #region 事件委托
        // Backing delegates of the events AfterSearch (gu), BeforeSearch (gv), DoSkuAdded (gw)
        // and AfterSave (gx). The callers raise them directly, with the sender they need: gw
        // gets the scanned DataRow, gx the list of saved panels.
        EventHandler gu;
        EventHandler gv;
        EventHandler gw;
        EventHandler gx;
        #endregion

        #region 打开编辑
        /// <summary>
        /// 编辑当前行（列表、导入导出、数据立方的双击与修改按钮）
        /// </summary>
        public DataEdit OpenEdit()
        {
            // Needs a grid, loaded rows and a selected row; otherwise it warns and returns null.
            if (grid == null || _rows == null || !IsSelRow())
            {
                ShowWarning("请选择要修改的记录！");
                return null;
            }
            // A list has no parent record; an edit screen hands its own builder on.
            return OpenEdit(T.ID, ActiveId, false, _UI is DataEdit ? _UI.B : null);
        }

        public DataEdit OpenEdit(int tableId, int id)
        {
            return OpenEdit(tableId, id, false, "", null);
        }

        /// <summary>
        /// isAdd 为新增；新增时 id 不为 0 即复制该记录
        /// </summary>
        public DataEdit OpenEdit(int tableId, int id, bool isAdd)
        {
            return OpenEdit(tableId, id, isAdd, "", null);
        }

        public DataEdit OpenEdit(int tableId, int id, bool isAdd, Builder pb)
        {
            return OpenEdit(tableId, id, isAdd, "", pb);
        }

        /// <summary>
        /// 打开编辑窗口：filter 为级联条件，pb 为父表生成器（子表明细时）
        /// </summary>
        public DataEdit OpenEdit(int tableId, int id, bool isAdd, string filter, Builder pb)
        {
            // A table id of zero or less opens nothing and returns null; a null filter becomes
            // empty.
            if (tableId <= 0) return null;
            DataEdit edit = new DataEdit();
            edit.TableId = tableId;
            edit.ItemId = id;
            edit.IsAdd = isAdd;
            edit.Cascade = filter ?? "";
            // The edit builder reads _PB._SubTable when it saves, so only a builder that has a
            // selected sub table can be a parent. A list builder is not one.
            edit.PB = (pb != null && pb._SubTable != null) ? pb : null;
            OpenForm(edit);
            return edit;
        }

        /// <summary>
        /// 在本窗体的子面板中打开；没有子面板时作为文档窗口打开
        /// </summary>
        private void OpenForm(FormBase frm)
        {
            if (_plChild != null)
                OpenChild(frm);
            else
                FormMain.Instance.OpenMdi(frm);
        }
        #endregion

        #region 矩阵录入
        public void OpenMatrix()
        {
            OpenMatrix("", null);
        }

        /// <summary>
        /// 矩阵录入（款号 style 为空时由用户输入），关闭时调用 closed
        /// </summary>
        public void OpenMatrix(string style, FormClosedEventHandler closed)
        {
            MatrixGrid frm = new MatrixGrid();
            frm.B = this;
            frm.Style = style;
            frm.Orig = GetStorePanel("出库");
            frm.Dest = GetStorePanel("入库");
            OpenMatrixForm(frm, closed);
        }

        /// <summary>
        /// SKU 列表录入
        /// </summary>
        public void OpenMatrixSku()
        {
            MatrixSku frm = new MatrixSku();
            frm.B = this;
            frm.TableId = T.ID;
            frm.Query = _PB != null ? _PB._ItemId : 0;
            frm.Orig = GetStorePanel("出库");
            frm.Dest = GetStorePanel("入库");
            OpenMatrixForm(frm, null);
        }

        /// <summary>
        /// 物料录入
        /// </summary>
        public void OpenMatrixMat()
        {
            MatrixMat frm = new MatrixMat();
            frm.B = this;
            frm.TableId = T.ID;
            frm.Query = _PB != null ? _PB._ItemId : 0;
            frm.Orig = GetStorePanel("出库");
            frm.Dest = GetStorePanel("入库");
            OpenMatrixForm(frm, null);
        }

        /// <summary>
        /// 配码（比例）录入
        /// </summary>
        public void OpenMatrixRat()
        {
            MatrixRat frm = new MatrixRat();
            frm.B = this;
            frm.Orig = GetStorePanel("出库");
            frm.Dest = GetStorePanel("入库");
            OpenMatrixForm(frm, null);
        }

        /// <summary>
        /// 模态打开矩阵类窗口（系统参数 2009），关闭时调用 closed
        /// </summary>
        public DialogResult OpenMatrixDialog(Form frm, FormClosedEventHandler closed)
        {
            // The previous dialog is restored in finally, so nested calls unwind in order and
            // matrixDialog is cleared once the outermost dialog closes.
            FormBase last = matrixDialog;
            matrixDialog = frm as FormBase;
            try
            {
                if (closed != null) frm.FormClosed += closed;
                frm.StartPosition = FormStartPosition.CenterParent;
                // With a child panel, the dialog takes the panel's client size.
                if (_plChild != null) frm.ClientSize = _plChild.ClientSize;
                return frm.ShowDialog(_UI);
            }
            finally
            {
                matrixDialog = last;
            }
        }

        /// <summary>
        /// 矩阵窗口之间切换（矩阵/SKU）：弹出式时先关掉当前对话框再打开新的，否则替换子面板
        /// </summary>
        private void OpenMatrixForm(FormBase frm, FormClosedEventHandler closed)
        {
            // Three cases: a modal matrix dialog is open and gets replaced, flag 2009 is set or
            // there is no child panel so the form opens modal, or the form goes into the child
            // panel.
            if (matrixDialog != null && matrixDialog.Modal)
            {
                FormBase old = matrixDialog;
                // Closing the old dialog ends its ShowDialog, whose finally restores matrixDialog
                // before the queued call opens the new one.
                old.Close();
                // The new dialog opens after the old one's modal loop has ended.
                _UI.BeginInvoke(new MethodInvoker(delegate { OpenMatrixModal(frm, closed); }));
            }
            else if (_UI.FM.GetSysFlg(2009) || _plChild == null)
                OpenMatrixModal(frm, closed);
            else
                OpenChild(frm, closed);
        }

        private void OpenMatrixModal(FormBase frm, FormClosedEventHandler closed)
        {
            OpenMatrixDialog(frm, closed);
            // A child window refreshes the list in frm_FormClosed; a dialog does it here.
            if (_Navi != null && _Navi.Items.ContainsKey("toolRefresh"))
                DoSearch();
        }

        /// <summary>
        /// 父单据上备注为 出库/入库 的店仓面板（出库取第一个入库之前的最后一个）
        /// </summary>
        private PanelEx GetStorePanel(string memo)
        {
            // Panels come from the parent builder when there is one. Example: memos in order 出库 A,
            // 出库 B, 入库 C, 出库 D give B for 出库 and C for 入库; none found gives null.
            Builder pb = _PB ?? this;
            if (pb._editPanels == null) return null;
            PanelEx found = null;
            foreach (PanelEx p in pb._editPanels)
            {
                if (p.C.Memo == memo)
                {
                    found = p;
                    if (memo == "入库") break;
                }
                else if (p.C.Memo == "入库" && memo == "出库")
                    break;
            }
            return found;
        }
        #endregion

        #region 导入导出
        /// <summary>
        /// 按当前查询条件导出
        /// </summary>
        public void DoExport()
        {
            // Each part is built only while null or empty, so later exports reuse the earlier
            // query and sort.
            if (_SqlSP == null) _SqlSP = GetSearchSql();
            if (string.IsNullOrEmpty(sortCol)) sortCol = T.GetOrderBy(_sqlfk);
            if (_SqlE == null) _SqlE = string.Format(SQLE, _SqlSP[0], sortCol);
            // The export form is reused until it has been disposed.
            if (_export == null || _export.IsDisposed) _export = new SysExport();
            _export._B = this;
            _export.TableId = T.ID;
            _export.SQL = _SqlE;
            _export.FieldInfo = _FieldInfo;
            _export.FileMemo = _SqlSP[1];
            OpenChild(_export);
        }

        public void DoImport()
        {
            DoImport(null);
        }

        /// <summary>
        /// 导入本表数据；pb 为父单据生成器时导入到该单据（Query 为父单据ID）
        /// </summary>
        public void DoImport(Builder pb)
        {
            SysImport imp = new SysImport();
            imp.B = this;
            imp.TableId = T.ID;
            imp.Cascade = _cascadeSql;
            // Query is the parent's record id only when pb is another builder; null or this gives
            // 0.
            imp.Query = pb != null && pb != this ? pb._ItemId : 0;
            OpenChild(imp);
        }
        #endregion

        #region 打印
        /// <summary>
        /// 打印单张单据的条码价签（同 DoBusPrints，只对 id）
        /// </summary>
        public void DoBusPrint(int id)
        {
            if (id == 0)
            {
                ShowWarning("请选择要打印的单据！");
                return;
            }
            string ids = id.ToString();
            string pid = "";
            // The first delegate prepares the data and stores the print id in pid; the second
            // reads pid to open the preview.
            _Wait.RunAync(delegate()
            {
                pid = RdlcViewers.GetPrintId(_UI.CID);
                DataSet ds = _DB.ExecuteDataSet("VW_ITEM8List", new object[]{
                    "wd_ItemIDs:" + ids,
                    "wd_PrintID:" + pid,
                    "syt_ItemBarcodePrintLog_Save:" + RdlcViewers.GetToolTable(542, ids, pid, _DB)});
                // Each SKU barcode passes through Func.NM2 before binding.
                foreach (DataRow r in ds.Tables[0].Rows)
                    r["SKUBARCODE"] = Func.NM2(r["SKUBARCODE"]);
                _DB.BindData(ds);
                Math calc = new Math();
                calc.TagTable = ds.Tables[0];
                calc.DB = _DB;
                // The child calcs of rule 9 of table 542 run over the printed rows, and their
                // results are saved before the preview.
                calc.RunCalcs(TableCache.Instance[542].Rule(9).Childs);
                _DB.ExecSaveSQL();
            },
            delegate()
            {
                DoPrintView(Func.ConvertInt(pid), 542);
            });
        }

        /// <summary>
        /// 用指定表（tableId）的模板预览
        /// </summary>
        public void DoPrintView(int id, int tableId)
        {
            if (id == 0)
            {
                ShowWarning("请选择要打印的单据！");
                return;
            }
            // No template opens print setup; a record that fails to load only warns.
            RdlcViewer viewer = RdlcViewers.Create(tableId, "");
            if (viewer == null)
                DoPrintSet(tableId);
            else if (viewer.LoadData(id))
                FormMain.Instance.OpenMdi(viewer);
            else
                ShowWarning("单据不存在！");
        }
        #endregion

        #region 其它
        /// <summary>
        /// 查询后定位到第一行，供引用窗口直接录入选择
        /// </summary>
        public void DoSearchToSelect()
        {
            // Restarts at the first page. After the search, the first row and the grid get focus
            // only when rows came back.
            PageIndex = 0;
            DoSearch(true, delegate()
            {
                if (grid != null && _rows != null && _rows.Length > 0)
                {
                    FocusRow();
                    ((Control)grid).Focus();
                }
            });
        }

        /// <summary>
        /// 单条执行其它操作后的返回值：OpenEdit(表,ID) 打开编辑
        /// </summary>
        private void DoOther(string rst)
        {
            if (!Func.IsNull(rst)) DoOpenEdit(rst);
        }

        public void Logger(int logType, string action, string detail)
        {
            _UI.Logger(logType, action, detail);
        }

        /// <summary>
        /// 微信时间戳（1970-01-01 起的秒数，UTC）转本地时间
        /// </summary>
        public DateTime GetWxDate(long time)
        {
            // Example: 86400 gives 1970-01-02 00:00 UTC, shown in local time.
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(time).ToLocalTime();
        }

        /// <summary>
        /// 按钮作用的记录ID：列表为选中行（没有选中时为当前行），编辑为当前单据
        /// </summary>
        public List<string> ids
        {
            get
            {
                List<string> ls = new List<string>();
                // A list, or an editor with no record, takes the selected rows and falls back to
                // the active row, so the list can be empty. Otherwise the list holds the current
                // record alone.
                if (grid != null && _dataTable != null && (_UI is DataList || _ItemId == 0))
                {
                    foreach (int id in SelIds)
                        ls.Add(id.ToString());
                    if (ls.Count == 0 && IsSelRow()) ls.Add(ActiveIndex);
                }
                else
                    ls.Add(_ItemId.ToString());
                return ls;
            }
        }

        /// <summary>
        /// 单据的物料类型：单据有 MATTYPE 字段时取之，否则取用户的物料类型
        /// </summary>
        public int MatType
        {
            get
            {
                if (_ItemData != null && _ItemData.Table.Columns.Contains("MATTYPE"))
                    return Func.ConvertInt(_ItemData["MATTYPE"]);
                // Without a logged-in user, the type is 0.
                return FormBase.User != null ? FormBase.User.MatType : 0;
            }
        }

        /// <summary>
        /// 当前窗体的操作工具栏（列表为 _Tool，编辑窗为 toolAct）
        /// </summary>
        public ToolStrip _MenuStrip
        {
            // Returns null when neither _Tool nor a ToolStrip named toolAct exists.
            get { return _Tool ?? _UI.GetControl("toolAct") as ToolStrip; }
        }

        /// <summary>
        /// 导航条点击：页码框与每页行数框由各自的事件处理
        /// </summary>
        private void Navi_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            try
            {
                // Hosted controls such as the page box never reach Navi_Search.
                if (e.ClickedItem is ToolStripControlHost) return;
                Navi_Search(e.ClickedItem);
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
        }

        /// <summary>
        /// 选择类窗口（Selector、MatrixSku、MatrixMat）的操作栏：生成器加的按钮（设置、隐藏、查询）；
        /// 确定、关闭、导入文件由窗口自己处理
        /// </summary>
        private void ToolSel_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            try
            {
                ToolStripItem tsb = e.ClickedItem;
                // The two-letter prefix is dropped, so btSearch matches Search; shorter names give
                // an empty string and match nothing.
                string name = tsb.Name.Length > 2 ? tsb.Name.Substring(2) : "";
                switch (name)
                {
                    case "Search":
                        PageIndex = 0;
                        DoSearch();
                        break;
                    case "Max":
                        ToolStripButton max = tsb as ToolStripButton;
                        if (max != null) max.Checked = !max.Checked;
                        // While Max is checked the search area is hidden; a Max item that is not a
                        // button always shows it.
                        if (_Search != null) _Search.Visible = max == null || !max.Checked;
                        break;
                    case "UserCol":
                        OpenUserCol();
                        break;
                }
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
        }

        /// <summary>
        /// 海量数据列表：打开时不自动查询，显示查询条件并定位到第一个条件，由用户输入后查询
        /// </summary>
        public void ShowMassTool()
        {
            if (_Search != null) _Search.Visible = true;
            if (_txSqlx != null) _txSqlx.Text = "数据量大，请输入查询条件后查询";
            // The first condition gets focus only when it can take it.
            if (_SearchPanels != null && _SearchPanels.Count > 0 && _SearchPanels[0].Control.CanFocus)
                _SearchPanels[0].Control.Focus();
        }
        #endregion
    }
}
