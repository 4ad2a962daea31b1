/*
 * Lets the user pick rows from a list table and append them, all with one quantity, as detail
 * lines of the caller's document. OnLoad decides which table to list, builds B2 over it and
 * searches. OK packs the checked rows into XML, runs the add template against B's detail table
 * through RunAync, then re-searches B. B and Query must be set before loading, or confirming stays
 * disabled. Subclasses change only ItemColumn and AddTemplate.
 */
using System;
using System.Data;
using System.Text;
using System.Windows.Forms;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
    /// <summary>
    /// 按条码(SKU)选择录入明细：列出明细表 SKU 列的外联表（可按条件查询），勾选后输入数量，
    /// 确定时按 TSQL.SKUADD 追加到单据明细（B 为明细表的构造器，Query 为单据ID；TableId 为明细表时改列其物品列的外联表）。
    /// "矩阵"按钮切回按款式的矩阵录入（Const.SKUFIRST=false）。
    /// </summary>
    public class MatrixSku : FormBase
    {
        private ListLayout ui;
        private ToolStripTextBox txQty;
        private ToolStripButton btContinue;
        /// <summary>选择列表的构造器（B 是调用方明细表的构造器）</summary>
        public Builder B2;
        /// <summary>发货方、收货方店仓（可空）</summary>
        public PanelEx Orig, Dest;

        public MatrixSku()
        {
            ui = ListLayout.Build(this, true, true);
            Name = "MatrixSku";
            Text = "条码录入";
            ToolStripItem[] items = new ToolStripItem[] {
                ListLayout.Button("btOK", "确定", Properties.Resources.ok, true),
                new ToolStripLabel("数量"),
                txQty = new ToolStripTextBox(),
                btContinue = ListLayout.ContinueButton(),
                ListLayout.Sep("spGrid"),
                ListLayout.Button("btGrid", "矩阵", Properties.Resources.table, true),
                ListLayout.Button("btClose", Const.Close, Properties.Resources.close, true)
            };
            txQty.Name = "txQty";
            txQty.Size = new System.Drawing.Size(50, 25);
            // Defaults to 1, so pressing Enter in the grid adds one unit per picked row.
            txQty.Text = "1";
            ui.toolAct.Items.AddRange(items);
            ui.toolAct.ItemClicked += toolAct_ItemClicked;
            KeyPreview = true;
            KeyDown += MatrixSku_KeyDown;
        }

        /// <summary>明细表中的物品列（SKUID/MATID）</summary>
        protected virtual string ItemColumn
        {
            get { return B.T.ColSkuId; }
        }

        /// <summary>追加明细的 PL/SQL 模板（TSQL.SKUADD 的参数顺序）</summary>
        protected virtual string AddTemplate
        {
            get { return B.IsSkuAdd2 ? TSQL.SKUADD2 : TSQL.SKUADD; }
        }

        public override void OnLoad()
        {
            try
            {
                // 调用方给的是明细表(B.T)时，列出明细表物品列的外联表
                int listId = TableId;
                // A TableId of 0, or one equal to the detail table, means the caller passed the
                // detail table itself. The list then becomes the foreign table of its item column,
                // or 0 when that column has none.
                if (B != null && (listId == 0 || listId == B.T.ID))
                {
                    Normetro.Frame.Common.Column c = B.T[ItemColumn];
                    listId = c != null && c.ForeignTable != null ? c.ForeignTable.ID : 0;
                }
                if (listId == 0) Func.ThrowExp("没有设置选择的数据表");
                // Without an explicit document ID, the parent builder's _ItemId is used.
                if (Query == 0 && B != null && B._PB != null) Query = B._PB._ItemId;
                B2 = new Builder(this, listId, Cascade);
                B2.GetListInit();
                Text = B2.T.DispName;
                B2.DoSearch();
                // The list stays usable for browsing, but confirming needs both a target builder
                // and a document.
                if (B == null || Query == 0) ui.toolAct.Items["btOK"].Enabled = false;
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
                Close();
            }
        }

        /// <summary>表格当前行，没有时为 null</summary>
        internal static DataRow ActiveRow(Builder b)
        {
            // Returns null for a builder with no DataTable, or when reading the active row throws.
            // MatrixStock relies on this too.
            try { return b.DataTable == null ? null : b.ActiveRow; }
            catch { return null; }
        }

        private void toolAct_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            switch (e.ClickedItem.Name)
            {
                case "btOK":
                    OK();
                    break;
                case "btGrid":
                    // Const.SKUFIRST is shared, so the switch to matrix entry outlives this form.
                    // B opens the matrix only after this form has closed.
                    Const.SKUFIRST = false;
                    Close();
                    if (B != null) B.OpenMatrix();
                    break;
            }
            // btClose、btUserCol、btMax 由 Builder 的选择操作栏处理
        }

        private void MatrixSku_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape) Close();
            else if (e.KeyCode == Keys.Return && ui.grid1.Focused) OK();
        }

        /// <summary>勾选的行（没有勾选时为当前行）按数量追加到单据明细</summary>
        private void OK()
        {
            if (B2 == null || B == null || Query == 0) return;
            decimal qty = Func.ConvertMoney(txQty.Text, 0);
            // Zero is refused. Any other value, negative included, is sent unchanged for every
            // picked row.
            if (qty == 0)
            {
                txQty.Focus();
                ShowWarning("请输入数量！");
                return;
            }
            DataRow[] rows = B2.SelectCheck();
            // With nothing checked, the current row is used alone. With neither, nothing is added.
            if (rows.Length == 0 && ActiveRow(B2) != null) rows = new DataRow[] { ActiveRow(B2) };
            if (rows.Length == 0)
            {
                ShowWarning("请选择记录！");
                return;
            }
            StringBuilder sb = new StringBuilder();
            foreach (DataRow dr in rows)
                sb.AppendFormat("<R><S>{0}</S><Q>{1}</Q></R>", dr["ID"], qty);
            string xml = "<T>" + sb + "</T>";
            // These values are read before RunAync, so the work delegate uses fixed values instead
            // of reaching back into the form.
            Table t = B.T;
            string parentSaved = B._PB == null ? "" : B._PB.ExecSaved();
            int masterId = Query;
            string template = AddTemplate;
            ui.userWait1.RunAync(delegate
            {
                // Arguments in template order: real table, CID, document ID, ExecSaved(1),
                // ExecSaved(0), the parent's saved text, item column, quantity column, an empty
                // slot and the user.
                string exec = string.Format(template, t.RealTable, CID, masterId, t.ExecSaved(1), t.ExecSaved(0), parentSaved,
                    ItemColumn, t.ColQty, "", UserId);
                // TSQL.ORCL wraps the statement with v_xml and v_id declarations, and the XML is
                // passed as the parameter. The scalar result is kept in B.SelId.
                B.SelId = DB.ExecuteScalarSql(string.Format(TSQL.ORCL, "v_xml xmltype;v_id number(10);", exec), xml);
            }, delegate
            {
                Func.Ding(true);
                B.DoSearch();
                if (btContinue.Checked)
                {
                    // 连续录入：清除勾选，留在本窗体
                    B2.DataTable.RejectChanges();
                    B2.Grid.Refresh();
                }
                else
                {
                    DialogResult = DialogResult.OK;
                    Close();
                }
            });
        }
    }
}
