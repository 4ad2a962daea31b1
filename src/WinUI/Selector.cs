/*
 * Shows a selection dialog over the table given by TableId and Cascade, builds its list through a
 * Builder, and after an OK result hands the chosen rows back to the caller through ActiveIndex,
 * SQL and SQLX. OnLoad clears the result fields, then constructs the Builder either inside
 * userWait1.RunAync or inline; OnLoaded then runs the list setup, the first search and grid focus,
 * in that order. SelectedRows resolves the choice from the check marks in grid column 1 when Multi
 * is set, otherwise from the active row, and GridDblClick(int) turns those rows into an ID list
 * and display text and closes. Importing a file also closes with OK, but with SQL and SQLX empty
 * and ImpFile set instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
    /// <summary>
    /// 外联表选择框：按 TableId 和 Cascade 过滤列出记录，单选或多选（Multi）。
    /// 确定后 ActiveIndex 为选中记录 ID，SQL 为选中记录的 select 语句，SQLX 为显示文本。
    /// 列表与 DataList 一样由 Builder 生成（控件名 gbMain/plSearch/toolAct/toolNavi/grid1/txSqlx/plChild/userWait1）。
    /// </summary>
    public class Selector : FormBase
    {
        private Normetro.Frame.Common.UserWait userWait1;
        private GroupBox gbMain;
        private FlexCell.Grid grid1;
        private TextBox txSqlx;
        private BindingNavigator toolNavi;
        private ToolStripButton toolSelAll;
        private ToolStripButton toolFirst;
        private ToolStripButton toolPrev;
        private ToolStripSeparator toolPrevSp;
        private ToolStripTextBox toolPage;
        private ToolStripSeparator toolNextSp;
        private ToolStripButton toolNext;
        private ToolStripButton toolLast;
        private ToolStripSeparator toolPageSp;
        private ToolStripComboBox toolPageSize;
        private ToolStripSeparator toolSumSp;
        private ToolStripLabel toolSum;
        private ToolStripSeparator toolRefreshSp;
        private ToolStripButton toolRefresh;
        private ToolStrip toolAct;
        private Panel plSearch;
        private Panel plChild;
        private Panel plBtm;
        private Button btOK;
        private Button btCancel;

        /// <summary>
        /// activeIndex stays 0 until a confirmation and is reset to 0 on every load.
        /// </summary>
        private int activeIndex;
        private string sql = "";
        private string sqlx = "";
        /// <summary>
        /// gridHeight is 0 until AdjustBefore runs, and AdjustHeight ignores that value.
        /// </summary>
        private int gridHeight;

        /// <summary>多选</summary>
        public bool Multi { get; set; }
        /// <summary>发货方店仓（库存显示用）</summary>
        public int Orig { get; set; }
        /// <summary>收货方店仓（库存显示用）</summary>
        public int Dest { get; set; }
        /// <summary>多选时导入的文件（每行一个编号），确定后由调用方读取</summary>
        public string ImpFile { get; set; }
        /// <summary>后台线程生成列表</summary>
        public bool IsAync { get; set; }

        public Selector()
        {
            // ImpFile starts empty, so a caller can tell whether a file import happened.
            ImpFile = "";
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.plSearch = new Panel();
            this.userWait1 = new Normetro.Frame.Common.UserWait();
            this.gbMain = new GroupBox();
            this.grid1 = new FlexCell.Grid();
            this.txSqlx = new TextBox();
            this.toolNavi = new BindingNavigator(this.components);
            this.toolSelAll = new ToolStripButton();
            this.toolFirst = new ToolStripButton();
            this.toolPrev = new ToolStripButton();
            this.toolPrevSp = new ToolStripSeparator();
            this.toolPage = new ToolStripTextBox();
            this.toolNextSp = new ToolStripSeparator();
            this.toolNext = new ToolStripButton();
            this.toolLast = new ToolStripButton();
            this.toolPageSp = new ToolStripSeparator();
            this.toolPageSize = new ToolStripComboBox();
            this.toolSumSp = new ToolStripSeparator();
            this.toolSum = new ToolStripLabel();
            this.toolRefreshSp = new ToolStripSeparator();
            this.toolRefresh = new ToolStripButton();
            this.toolAct = new ToolStrip();
            this.plChild = new Panel();
            this.plBtm = new Panel();
            this.btOK = new Button();
            this.btCancel = new Button();
            this.gbMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.toolNavi)).BeginInit();
            this.toolNavi.SuspendLayout();
            this.plBtm.SuspendLayout();
            this.SuspendLayout();
            // plSearch
            this.plSearch.AutoSize = true;
            this.plSearch.Dock = DockStyle.Top;
            this.plSearch.Name = "plSearch";
            this.plSearch.Size = new Size(570, 0);
            this.plSearch.TabIndex = 0;
            // userWait1
            this.userWait1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.userWait1.BackColor = Color.Transparent;
            this.userWait1.Location = new Point(3, 3);
            this.userWait1.Name = "userWait1";
            this.userWait1.Padding = new Padding(25);
            this.userWait1.Size = new Size(586, 400);
            this.userWait1.TabIndex = 5;
            this.userWait1.Visible = false;
            // gbMain
            this.gbMain.Controls.Add(this.grid1);
            this.gbMain.Controls.Add(this.txSqlx);
            this.gbMain.Controls.Add(this.toolNavi);
            this.gbMain.Controls.Add(this.toolAct);
            this.gbMain.Controls.Add(this.plSearch);
            this.gbMain.Controls.Add(this.plBtm);
            this.gbMain.Dock = DockStyle.Fill;
            this.gbMain.Location = new Point(3, 3);
            this.gbMain.Name = "gbMain";
            this.gbMain.Padding = new Padding(8, 3, 8, 8);
            this.gbMain.Size = new Size(586, 400);
            this.gbMain.TabIndex = 7;
            this.gbMain.TabStop = false;
            this.gbMain.Text = "选择";
            // grid1
            this.grid1.CheckedImage = Properties.Resources._checked;
            this.grid1.UncheckedImage = Properties.Resources._unchecked;
            this.grid1.DefaultFont = new Font("宋体", 9F);
            this.grid1.Dock = DockStyle.Fill;
            this.grid1.Font = new Font("宋体", 10F);
            this.grid1.GridColor = Color.FromArgb(192, 192, 192);
            this.grid1.ImeMode = ImeMode.NoControl;
            this.grid1.Name = "grid1";
            this.grid1.Rows = 2;
            this.grid1.Size = new Size(570, 250);
            this.grid1.TabIndex = 9;
            // txSqlx
            this.txSqlx.BackColor = SystemColors.Window;
            this.txSqlx.BorderStyle = BorderStyle.None;
            this.txSqlx.Dock = DockStyle.Bottom;
            this.txSqlx.Font = new Font("宋体", 11F);
            this.txSqlx.Name = "txSqlx";
            this.txSqlx.ReadOnly = true;
            this.txSqlx.Size = new Size(570, 17);
            this.txSqlx.TabIndex = 8;
            // toolNavi
            this.toolNavi.AddNewItem = null;
            this.toolNavi.AutoSize = false;
            this.toolNavi.BackgroundImage = Properties.Resources.white;
            this.toolNavi.CountItem = null;
            this.toolNavi.DeleteItem = null;
            this.toolNavi.Font = new Font("宋体", 10F);
            this.toolNavi.GripStyle = ToolStripGripStyle.Hidden;
            this.toolNavi.Items.AddRange(new ToolStripItem[] {
                this.toolSelAll, this.toolFirst, this.toolPrev, this.toolPrevSp, this.toolPage, this.toolNextSp,
                this.toolNext, this.toolLast, this.toolPageSp, this.toolPageSize, this.toolSumSp, this.toolSum,
                this.toolRefreshSp, this.toolRefresh });
            this.toolNavi.MoveFirstItem = this.toolFirst;
            this.toolNavi.MoveLastItem = this.toolLast;
            this.toolNavi.MoveNextItem = this.toolNext;
            this.toolNavi.MovePreviousItem = this.toolPrev;
            this.toolNavi.Name = "toolNavi";
            this.toolNavi.PositionItem = this.toolPage;
            this.toolNavi.RenderMode = ToolStripRenderMode.System;
            this.toolNavi.Size = new Size(570, 25);
            this.toolNavi.TabIndex = 7;
            this.toolSelAll.Image = Func.CheckImage(false);
            this.toolSelAll.ImageScaling = ToolStripItemImageScaling.None;
            this.toolSelAll.Name = "toolSelAll";
            this.toolSelAll.Text = Func.StrConv("全选");
            this.toolFirst.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolFirst.Image = Properties.Resources.min2;
            this.toolFirst.Name = "toolFirst";
            this.toolFirst.Text = "首页";
            this.toolPrev.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolPrev.Image = Properties.Resources.goup;
            this.toolPrev.Name = "toolPrev";
            this.toolPrev.Text = "上页";
            this.toolPrevSp.Name = "toolPrevSp";
            this.toolPage.BorderStyle = BorderStyle.None;
            this.toolPage.AccessibleName = "位置";
            this.toolPage.AutoSize = false;
            this.toolPage.Name = "toolPage";
            this.toolPage.Size = new Size(30, 21);
            this.toolPage.Text = "0";
            this.toolPage.TextBoxTextAlign = HorizontalAlignment.Center;
            this.toolNextSp.Name = "toolNextSp";
            this.toolNext.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolNext.Image = Properties.Resources.godown;
            this.toolNext.Name = "toolNext";
            this.toolNext.Text = "下页";
            this.toolLast.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolLast.Image = Properties.Resources.max1;
            this.toolLast.Name = "toolLast";
            this.toolLast.Text = "末页";
            this.toolPageSp.Name = "toolPageSp";
            this.toolPageSize.DropDownStyle = ComboBoxStyle.DropDownList;
            this.toolPageSize.Name = "toolPageSize";
            this.toolPageSize.Size = new Size(75, 25);
            this.toolSumSp.Name = "toolSumSp";
            this.toolSum.BackColor = SystemColors.Window;
            this.toolSum.Name = "toolSum";
            this.toolSum.Text = "共有 0 条信息，当前 0/0 页";
            this.toolRefreshSp.Name = "toolRefreshSp";
            this.toolRefresh.Image = Properties.Resources.refresh;
            this.toolRefresh.Name = "toolRefresh";
            this.toolRefresh.Text = Const.Refresh;
            // toolAct
            this.toolAct.AutoSize = false;
            this.toolAct.BackColor = SystemColors.Window;
            this.toolAct.Font = new Font("宋体", 10F);
            this.toolAct.GripStyle = ToolStripGripStyle.Hidden;
            this.toolAct.Name = "toolAct";
            this.toolAct.Size = new Size(570, 30);
            this.toolAct.TabIndex = 2;
            this.toolAct.Text = "tools";
            this.toolAct.ItemClicked += new ToolStripItemClickedEventHandler(this.toolAct_ItemClicked);
            // plBtm：确定/取消
            this.plBtm.Dock = DockStyle.Bottom;
            this.plBtm.Name = "plBtm";
            this.plBtm.Size = new Size(570, 40);
            this.plBtm.Controls.Add(this.btCancel);
            this.plBtm.Controls.Add(this.btOK);
            this.btOK.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btOK.Location = new Point(390, 6);
            this.btOK.Name = "btOK";
            this.btOK.Size = new Size(80, 28);
            this.btOK.Text = "确定";
            this.btOK.Click += new EventHandler(this.btOK_Click);
            this.btCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btCancel.DialogResult = DialogResult.Cancel;
            this.btCancel.Location = new Point(480, 6);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new Size(80, 28);
            this.btCancel.Text = "取消";
            this.btCancel.Click += new EventHandler(this.btCancel_Click);
            // plChild
            this.plChild.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.plChild.Location = new Point(5, 16);
            this.plChild.Name = "plChild";
            this.plChild.Size = new Size(580, 380);
            this.plChild.TabIndex = 10;
            this.plChild.Visible = false;
            this.plChild.Font = new Font("宋体", 10F);
            // Selector
            this.AutoScaleBaseSize = new Size(7, 16);
            this.BackColor = SystemColors.Window;
            this.ClientSize = new Size(800, 560);
            this.Controls.Add(this.gbMain);
            this.Controls.Add(this.plChild);
            this.Controls.Add(this.userWait1);
            this.Font = new Font("宋体", 10F);
            this.Name = "Selector";
            this.Padding = new Padding(3);
            this.Text = "选择";
            this.KeyPreview = true;
            this.KeyDown += new KeyEventHandler(this.Selector_KeyDown);
            ((System.ComponentModel.ISupportInitialize)(this.toolNavi)).EndInit();
            this.toolNavi.ResumeLayout(false);
            this.plBtm.ResumeLayout(false);
            this.gbMain.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        public override void OnLoad()
        {
            try
            {
                this.Icon = GetIcon("selector.ico");
                // The result fields are cleared on every load, including after DoRefresh, so a
                // rebuilt dialog reports nothing until it is confirmed again.
                DialogResult = DialogResult.None;
                activeIndex = 0;
                sql = sqlx = "";
                // 单选时不显示全选
                toolSelAll.Visible = Multi;
                if (IsAync)
                {
                    // gbMain's layout is suspended here and resumed only in the second delegate,
                    // which also calls OnLoaded; the first delegate does nothing but construct B.
                    gbMain.SuspendLayout();
                    userWait1.RunAync(delegate
                    {
                        B = new Builder(this, TableId, Cascade);
                    }, delegate
                    {
                        OnLoaded();
                        gbMain.ResumeLayout(true);
                    });
                }
                else
                {
                    B = new Builder(this, TableId, Cascade);
                    OnLoaded();
                }
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
        }

        private void OnLoaded()
        {
            // Without a table definition the dialog warns and stops: the title is left unchanged
            // and no search runs.
            if (B.T == null)
            {
                ShowWarning("找不到数据表 {0}！", TableId);
                return;
            }
            Text = B.T.DispName;
            B.GetListInit();
            B.DoSearch();
            B.FocusGrid();
        }

        /// <summary>重新生成界面（用户列设置改变后）</summary>
        public void DoRefresh()
        {
            SuspendLayout();
            // The handler is removed before InitializeComponent adds it again; otherwise every
            // refresh would add one more subscription and each key would be handled twice.
            KeyDown -= Selector_KeyDown;
            Controls.Clear();
            // Every control field is replaced by a new instance, so any reference taken before the
            // refresh points to a removed control.
            InitializeComponent();
            OnLoad();
            ResumeLayout(true);
        }

        /// <summary>全选前：记下表格高度，避免勾选时表格跳动</summary>
        public void AdjustBefore()
        {
            gridHeight = grid1.Height;
        }

        /// <summary>全选后：恢复表格高度并刷新选择提示</summary>
        public void AdjustHeight()
        {
            // The height is restored only when the grid is not docked Fill, because a Fill-docked
            // grid takes its height from its container.
            if (gridHeight > 0 && grid1.Dock != DockStyle.Fill) grid1.Height = gridHeight;
            ShowSelected();
        }

        private void ShowSelected()
        {
            if (B == null || B.DataTable == null) return;
            int n = SelectedRows().Count;
            // Only multi-select updates the hint; for example, 3 checked rows show 已选择 3 条, and no
            // rows clear the text.
            if (Multi) txSqlx.Text = n > 0 ? string.Format("已选择 {0} 条", n) : "";
        }

        /// <summary>双击表格：单选直接确定，多选时勾选当前行</summary>
        public void GridDblClick()
        {
            if (Multi)
            {
                // A missing active cell counts as row 0, which the header check below rejects.
                int row = grid1.ActiveCell == null ? 0 : grid1.ActiveCell.Row;
                if (row > 0 && row < grid1.Rows)
                {
                    FlexCell.Cell c = grid1.Cell(row, 1);
                    // Column 1 toggles between 1 and 0, and any other text becomes 1.
                    c.Text = c.Text == "1" ? "0" : "1";
                    ShowSelected();
                }
            }
            else
                GridDblClick(1);
        }

        /// <summary>确定选择并关闭（查找框只找到一条时也直接确定）</summary>
        public void GridDblClick(int count)
        {
            if (B == null || B.DataTable == null) return;
            List<DataRow> rows = SelectedRows();
            if (rows.Count == 0)
            {
                ShowWarning("请选择记录！");
                return;
            }
            activeIndex = Func.ConvertInt(rows[0][0]);
            List<string> ids = new List<string>();
            List<string> disps = new List<string>();
            // The display text comes from the column that GetFx returns for DispKeyCol; without
            // DispKeyCol, or when that column is absent, the ID in column 0 is shown instead.
            string fx = B.T.DispKeyCol == null ? null : B.GetFx(B.T.DispKeyCol.ColumnName);
            foreach (DataRow dr in rows)
            {
                ids.Add(Func.ConvertInt(dr[0]).ToString());
                disps.Add(fx != null && dr.Table.Columns.Contains(fx) ? Func.ConvertStr(dr[fx]) : Func.ConvertStr(dr[0]));
            }
            sqlx = string.Join(",", disps.ToArray());
            string table = Func.IsNull(B.T.RealTable) ? B.T.TableName : B.T.RealTable;
            // Each ID passes through ConvertInt before joining; for example, rows with IDs 5, 8
            // and 12 give SELECT ID FROM <table> WHERE ID IN (5,8,12), using RealTable when it is
            // set.
            sql = string.Format("SELECT ID FROM {0} WHERE ID IN ({1})", table, string.Join(",", ids.ToArray()));
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// 选中的行：多选时为勾选（或改过）的行，没有勾选时取当前行；单选时为当前行。
        /// 表格第 r 行对应数据表第 r-1 行（第 0 行是表头）。
        /// </summary>
        private List<DataRow> SelectedRows()
        {
            List<DataRow> rows = new List<DataRow>();
            DataTable dt = B.DataTable;
            if (dt == null) return rows;
            if (Multi)
            {
                // The loop stops at whichever ends first, the data rows or the grid rows below the
                // header, and a Modified row counts as selected even if unchecked.
                for (int i = 0; i < dt.Rows.Count && i + 1 < grid1.Rows; i++)
                {
                    DataRow dr = dt.Rows[i];
                    if (grid1.Cell(i + 1, 1).Text == "1" || dr.RowState == DataRowState.Modified)
                        rows.Add(dr);
                }
            }
            // When nothing is checked, the active row is used, so multi-select with no checks
            // behaves like single-select.
            if (rows.Count == 0)
            {
                int row = grid1.ActiveCell == null ? 0 : grid1.ActiveCell.Row;
                // Grid row r maps to data row r - 1; for example, active grid row 3 gives
                // dt.Rows[2].
                if (row > 0 && row - 1 < dt.Rows.Count) rows.Add(dt.Rows[row - 1]);
            }
            return rows;
        }

        /// <summary>确定后当前选中记录 ID</summary>
        public int ActiveIndex
        {
            get { return activeIndex; }
        }

        /// <summary>选中记录的 select 语句（用于 IN (...) 条件）</summary>
        public string SQL
        {
            get { return sql; }
        }

        /// <summary>选中记录的显示文本（逗号分隔）</summary>
        public string SQLX
        {
            get { return sqlx; }
        }

        private void toolAct_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Only an item named btImpFile is handled here; clicks on any other item are ignored.
            if (e.ClickedItem.Name == "btImpFile")
            {
                // 多选时从文本文件导入编号，文件名交给调用方读取
                using (OpenFileDialog dlg = new OpenFileDialog())
                {
                    dlg.Filter = "文本文件|*.txt|所有文件|*.*";
                    if (dlg.ShowDialog(this) == DialogResult.OK)
                    {
                        ImpFile = dlg.FileName;
                        // SQL and SQLX are cleared and activeIndex keeps its load-time 0, so an OK
                        // result with an empty SQL means the caller should read ImpFile instead.
                        sql = sqlx = "";
                        DialogResult = DialogResult.OK;
                        Close();
                    }
                }
            }
        }

        private void btOK_Click(object sender, EventArgs e)
        {
            // The OK button runs the same confirmation path as a single-select double click.
            GridDblClick(1);
        }

        private void btCancel_Click(object sender, EventArgs e)
        {
            // The button's own DialogResult is Cancel as well; this handler sets it again and
            // closes the form explicitly.
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void Selector_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview lets the form see these keys before any child control does. Return
            // confirms only while the grid has focus, so pressing Enter in another control does
            // not close the dialog.
            if (e.KeyCode == Keys.Escape) btCancel.PerformClick();
            else if (e.KeyCode == Keys.Return && grid1.Focused) btOK.PerformClick();
        }
    }
}
