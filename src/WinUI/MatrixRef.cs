/*
 * Shows an editable matrix for allocating quantities in the current document against the order it
 * references. The grid has one row per style and color, and five blocks of size columns headed 分配,
 * 未配, 订货, 可配 and 已配, each followed by a subtotal column. OnLoad builds the toolbars; LoadHead then
 * lays out the size-group header rows and the column offsets (gcnt, maxcol, szcol) that LoadGrid
 * uses to fill data rows from the order detail, the current document and stock. Only the 分配 block
 * stays editable: grid_CellChanging records each edit by SKU in qtys, and btSave_Click posts qtys
 * to the database as XML and then clears it. Opening a style matrix and toggling 本单 both save
 * pending edits and then reload.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Normetro.Frame.Common;
using FlexCell;
using DRI = System.Drawing.Rectangle;

namespace Normetro.Frame.WinUI
{
    /// <summary>
    /// 订单矩阵
    /// </summary>
    public class MatrixRef : FormBase
    {
        private Panel plChild;
        private UserWait userWait1;
        private ToolStrip tool1;
        private ToolStrip tool2;
        private List<ToolStripTextBox> txAts;
        private ToolStripLabel lbSum;
        private ToolStripLabel toolStripLabel1;
        private ToolStripTextBox txStyle;
        private ToolStripLabel toolStripLabel2;
        private ToolStripTextBox txSku;
        private ToolStripButton btHide;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton btClose;
        private GroupBox gbMain;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripLabel txSum;
        private ToolStripButton btSave;
        private ToolStripButton btAuto;
        private ToolStripButton txExport;
        private ToolStripButton btSearch;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripButton btOnlyDoc;
        private ToolStripSeparator toolStripSeparator4;
        private Grid grid;
        /// <summary>
        /// Grid geometry shared by every method. fixcol is 7 with an FPRICE column and 6 without;
        /// attribute columns start at fixcol-1. szcol holds the size-group name and precedes the
        /// blocks. maxcol1 is one block plus its subtotal, and maxcol5 is all five blocks. gcnt is
        /// the number of size-group header rows. Example: FPRICE, two attributes and maxcol 4 give
        /// attributes in 6–7, szcol 8, block 0 in 9–12 with its subtotal in 13, and the last
        /// block's subtotal in 33.
        /// </summary>
        private int fixcol,maxcol, maxcol1, maxcol5, gcnt, szcol;
        /// <summary>
        /// Attribute definitions. Their enumeration order fixes the order of the attribute columns,
        /// the filter boxes and the a1, a2… SQL aliases, so all three stay aligned.
        /// </summary>
        private Dictionary<string, AttribDef> dtl;
        private bool hasFPrice;
        /// <summary>
        /// Pending edits not yet saved, keyed by SKU id, holding the raw text typed into a 分配 cell.
        /// A later edit of the same SKU replaces the earlier text.
        /// </summary>
        private Dictionary<string, string> qtys = new Dictionary<string, string>();
        /// <summary>
        /// Comma list "1,2,…,maxcol" used as the pivot IN list. Example: maxcol 4 gives "1,2,3,4".
        /// </summary>
        private string sizecols;
        /// <summary>
        /// One row per style and color. Row index i of this table is grid row gcnt+2+i, a mapping
        /// that the editing, auto-fill and navigation code all depend on.
        /// </summary>
        private DataTable dtQty;
        /// <summary>
        /// One row per SKU of the referenced order detail, carrying the left, referenced,
        /// current-document and stock-available quantities.
        /// </summary>
        private DataTable dtQty2;
        /// <summary>
        /// False while LoadGrid writes cells, so the cell and width events ignore programmatic
        /// changes.
        /// </summary>
        private bool loaded;
        /// <summary>
        /// Detail table of the referenced order, the parent column naming it in the current
        /// document's master table, and the id read from that column.
        /// </summary>
        private string refTab, refCol, refid;

        public MatrixRef()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the fixed controls. tool2 is added before tool1, so tool1 docks above it.
        /// KeyPreview lets MatrixDoc_KeyDown see the shortcut keys before the focused control does.
        /// </summary>
        private void InitializeComponent()
        {
            gbMain = new System.Windows.Forms.GroupBox();
            tool1 = new System.Windows.Forms.ToolStrip();
            tool2 = new System.Windows.Forms.ToolStrip();
            toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            txStyle = new System.Windows.Forms.ToolStripTextBox();
            this.btSearch = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            toolStripLabel2 = new System.Windows.Forms.ToolStripLabel();
            txSku = new System.Windows.Forms.ToolStripTextBox();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            btSave = new System.Windows.Forms.ToolStripButton();
            btAuto = new System.Windows.Forms.ToolStripButton();
            txExport = new System.Windows.Forms.ToolStripButton();
            btHide = new System.Windows.Forms.ToolStripButton();
            toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            btClose = new System.Windows.Forms.ToolStripButton();
            toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            txSum = new System.Windows.Forms.ToolStripLabel();
            plChild = new System.Windows.Forms.Panel();
            userWait1 = new UserWait();
            this.btOnlyDoc = new System.Windows.Forms.ToolStripButton();
            gbMain.SuspendLayout();
            tool1.SuspendLayout();
            tool2.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbMain
            // 
            this.gbMain.Controls.Add(this.tool2);
            this.gbMain.Controls.Add(this.tool1);
            this.gbMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbMain.Location = new System.Drawing.Point(3, 3);
            this.gbMain.Name = "gbMain";
            this.gbMain.Padding = new System.Windows.Forms.Padding(8, 3, 8, 8);
            this.gbMain.Size = new System.Drawing.Size(1113, 646);
            this.gbMain.TabIndex = 8;
            this.gbMain.TabStop = false;
            this.gbMain.Text = "订单引用矩阵";
            // 
            // tool1
            // 
            tool1.BackColor = System.Drawing.Color.White;
            tool1.Dock = DockStyle.Top;
            tool1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            tool1.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            tool1.LayoutStyle = ToolStripLayoutStyle.Flow;
            tool1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel1,
            this.txStyle,
            this.btSearch,
            this.toolStripSeparator3,
            this.toolStripLabel2,
            this.txSku,
            this.toolStripSeparator4,
            this.btAuto,
            this.btSave,
            new System.Windows.Forms.ToolStripSeparator(),
            this.txExport,
            this.btOnlyDoc,
            this.btHide,
            this.toolStripSeparator1,
            this.btClose,
            this.toolStripSeparator2,
            this.txSum });
            tool1.Location = new System.Drawing.Point(8, 19);
            tool1.Name = "tool1";
            tool1.Size = new System.Drawing.Size(1097, 46);
            tool1.TabIndex = 0;
            tool1.Text = "tool1";
            // 
            // tool2
            // 
            tool2.BackColor = System.Drawing.Color.White;
            tool2.Dock = DockStyle.Top;
            tool2.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            tool2.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            tool2.LayoutStyle = ToolStripLayoutStyle.Flow;
            tool2.Location = new System.Drawing.Point(8, 19);
            tool2.Name = "tool2";
            tool2.Size = new System.Drawing.Size(1097, 26);
            tool2.TabIndex = 1;
            tool2.Text = "tool2";
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Font = new System.Drawing.Font("Microsoft YaHei UI", 10.5F);
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(62, 43);
            this.toolStripLabel1.Text = "款号(F1)";
            // 
            // txStyle
            // 
            this.txStyle.Font = new System.Drawing.Font("Microsoft YaHei UI", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txStyle.Name = "txStyle";
            this.txStyle.Size = new System.Drawing.Size(150, 46);
            // 
            // btSearch
            // 
            this.btSearch.Font = new System.Drawing.Font("Microsoft YaHei UI", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btSearch.Image = global::Normetro.Frame.WinUI.Properties.Resources.searchor32;
            this.btSearch.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btSearch.Name = "btSearch";
            this.btSearch.Size = new System.Drawing.Size(57, 43);
            this.btSearch.Text = "查询";
            this.btSearch.Click += new System.EventHandler(this.btSearch_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 46);
            // 
            // toolStripLabel2
            // 
            this.toolStripLabel2.Font = new System.Drawing.Font("Microsoft YaHei UI", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.toolStripLabel2.Name = "toolStripLabel2";
            this.toolStripLabel2.Size = new System.Drawing.Size(62, 43);
            this.toolStripLabel2.Text = "条码(F2)";
            // 
            // txSku
            // 
            this.txSku.Font = new System.Drawing.Font("Microsoft YaHei UI", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txSku.Name = "txSku";
            this.txSku.Size = new System.Drawing.Size(150, 46);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 46);
            // 
            // btSave
            // 
            this.btSave.Font = new System.Drawing.Font("Microsoft YaHei UI", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btSave.Image = global::Normetro.Frame.WinUI.Properties.Resources.pagesetup;
            this.btSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btSave.Name = "btSave";
            this.btSave.Size = new System.Drawing.Size(75, 43);
            this.btSave.Text = "保存(&S)";
            this.btSave.Click += new System.EventHandler(this.btSave_Click);
            // 
            // btAuto
            // 
            this.btAuto.Font = new System.Drawing.Font("Microsoft YaHei UI", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btAuto.Image = global::Normetro.Frame.WinUI.Properties.Resources.submit;
            this.btAuto.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btAuto.Name = "btAuto";
            this.btAuto.Size = new System.Drawing.Size(75, 43);
            this.btAuto.Text = "智能配货";
            this.btAuto.Click += new System.EventHandler(this.btAuto_Click);
            // 
            // txExport
            // 
            this.txExport.Font = new System.Drawing.Font("Microsoft YaHei UI", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txExport.Image = global::Normetro.Frame.WinUI.Properties.Resources.exporttoexcel32;
            this.txExport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.txExport.Name = "txExport";
            this.txExport.Size = new System.Drawing.Size(82, 43);
            this.txExport.Text = "导出(F9)";
            this.txExport.Click += new System.EventHandler(this.txExport_Click);
            // 
            // btHide
            // 
            this.btHide.Font = new System.Drawing.Font("Microsoft YaHei UI", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btHide.Image = global::Normetro.Frame.WinUI.Properties.Resources.table32;
            this.btHide.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btHide.Name = "btHide";
            this.btHide.Size = new System.Drawing.Size(90, 43);
            this.btHide.Text = "隐藏(F11)";
            this.btHide.Click += new System.EventHandler(this.btHide_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 46);
            // 
            // btClose
            // 
            this.btClose.Font = new System.Drawing.Font("Microsoft YaHei UI", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btClose.Image = global::Normetro.Frame.WinUI.Properties.Resources.exit32;
            this.btClose.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btClose.Name = "btClose";
            this.btClose.Size = new System.Drawing.Size(90, 43);
            this.btClose.Text = "关闭(F12)";
            this.btClose.Click += new System.EventHandler(this.btClose_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 46);
            // 
            // txSum
            // 
            this.txSum.Font = new System.Drawing.Font("Microsoft YaHei UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txSum.ForeColor = System.Drawing.Color.Red;
            this.txSum.Name = "txSum";
            this.txSum.Size = new System.Drawing.Size(58, 43);
            this.txSum.Text = "合计：";
            // 
            // plChild
            // 
            this.plChild.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.plChild.Location = new System.Drawing.Point(11, 22);
            this.plChild.Name = "plChild";
            this.plChild.Size = new System.Drawing.Size(1097, 619);
            this.plChild.TabIndex = 11;
            // 
            // userWait1
            // 
            this.userWait1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.userWait1.BackColor = System.Drawing.Color.Transparent;
            this.userWait1.Location = new System.Drawing.Point(6, 6);
            this.userWait1.Name = "userWait1";
            this.userWait1.Padding = new System.Windows.Forms.Padding(25);
            this.userWait1.Size = new System.Drawing.Size(1107, 640);
            this.userWait1.TabIndex = 12;
            this.userWait1.Visible = false;
            // 
            // btOnlyDoc
            // 
            this.btOnlyDoc.Font = new System.Drawing.Font("Microsoft YaHei UI", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btOnlyDoc.Image = global::Normetro.Frame.WinUI.Properties.Resources.impchk32;
            this.btOnlyDoc.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btOnlyDoc.Name = "btOnlyDoc";
            this.btOnlyDoc.Size = new System.Drawing.Size(90, 43);
            this.btOnlyDoc.Text = "本单(F10)";
            this.btOnlyDoc.Click += new System.EventHandler(this.btOnlyDoc_Click);
            // 
            // MatrixDoc
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(7,16);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(1119, 652);
            this.Controls.Add(this.gbMain);
            this.Controls.Add(this.userWait1);
            this.Controls.Add(plChild);
            this.Font = new System.Drawing.Font("宋体", 10F);
            this.KeyPreview = true;
            this.Name = "MatrixDoc";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Text = "eBoss";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MatrixDoc_KeyDown);
            gbMain.ResumeLayout(false);
            tool1.ResumeLayout(false);
            tool1.PerformLayout();
            tool2.ResumeLayout(false);
            tool2.PerformLayout();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Builds the grid and loads data. LoadHead must run before LoadGrid because LoadGrid reads
        /// refid, sizecols and the offsets it sets. Events are attached only after the first load.
        /// </summary>
        public override void OnLoad()
        {
            try
            {
                this.SuspendLayout();
                tool2.SuspendLayout();
                // dtl must be set before LoadTool and LoadHead, which both iterate it.
                dtl = Func.UI.FM.AttribDefs.RowsDtl;
                // Whether the FPRICE column exists decides fixcol and whether column 5 shows that
                // price.
                hasFPrice = B.T.ContainsName("FPRICE");

                txStyle.CharacterCasing = CharacterCasing.Upper;
                txSku.CharacterCasing = CharacterCasing.Upper;
                // Hides the barcode box and its separators. The totals appear in lbSum on tool2
                // instead.
                txSum.Visible = toolStripSeparator2.Visible = toolStripLabel2.Visible = toolStripSeparator3.Visible = txSku.Visible = false;
                
                // Column 0 carries the 1-based row number written by LoadGrid.
                grid = B.CreateGrid(true, new Grid());
                grid.Dock = DockStyle.Fill;
                grid.Column(0).Visible = true;
                grid.Column(0).Width = 30;
                gbMain.Controls.Add(grid);
                // Adding controls that are already children moves them to the back of the control
                // order, so the two toolbars dock at the top first and the Fill-docked grid takes
                // the space below them.
                gbMain.Controls.Add(tool2);
                gbMain.Controls.Add(tool1);
                // Owner drawing is what makes grid_OwnerDrawCell run.
                grid.DrawMode = DrawModeEnum.OwnerDraw;
                grid.OwnerDrawCell += grid_OwnerDrawCell;
                grid.AllowUserSort = false;

                LoadHead();
                LoadTool();
                LoadGrid();

                grid.CellChanging += new FlexCell.Grid.CellChangingEventHandler(this.grid_CellChanging);
                grid.CellChange += new FlexCell.Grid.CellChangeEventHandler(this.grid_CellChange);
                grid.KeyDown += new Grid.KeyDownEventHandler(this.grid_KeyDown);
                grid.EnterRow += new FlexCell.Grid.EnterRowEventHandler(grid_EnterRow);
                grid.ColWidthChange += new FlexCell.Grid.ColWidthChangeEventHandler(this.grid_ColWidthChange);
                grid.MouseDoubleClick += new MouseEventHandler(grid_MouseDoubleClick);
                txStyle.KeyDown += new KeyEventHandler(txStyle_KeyDown);
                tool2.ResumeLayout(false);
                tool2.PerformLayout();
                this.ResumeLayout(false);
                this.PerformLayout();

            }
            catch (Exception ex) { ShowWarning(ex); }
        }

        /// <summary>
        /// Rebuilds tool2 with one label and one filter box per attribute, in dtl order, and ends
        /// it with lbSum for the totals from LoadToolSum.
        /// </summary>
        private void LoadTool()
        {
            tool2.Items.Clear();
            txAts = new List<ToolStripTextBox>();
            ToolStripLabel la;
            ToolStripTextBox tx;
            foreach (AttribDef ad in dtl.Values)
            {
                la = new ToolStripLabel();
                la.Text = ad.DefName;
                tool2.Items.Add(la);

                tx = new ToolStripTextBox();
                tx.Size = new System.Drawing.Size(120, 23);
                tx.KeyDown += new KeyEventHandler(tx_KeyDown);
                tool2.Items.Add(tx);

                txAts.Add(tx);
            }

            lbSum = new ToolStripLabel();
            lbSum.Font = new System.Drawing.Font("Microsoft YaHei UI", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            lbSum.AutoSize = true;
            tool2.Items.Add(lbSum);
        }

        /// <summary>
        /// On Enter, applies all attribute filter boxes to the data rows. A row stays visible only
        /// if each non-empty box's text is contained in that row's attribute cell, so the filters
        /// combine with AND and match substrings with case.
        /// </summary>
        private void tx_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return) return;
            int col = 0;
            grid.AutoRedraw = false;
            // Every data row is first shown again, so each Enter filters from scratch and never
            // narrows a previous result.
            for (int r = gcnt + 2; r < grid.Rows; r++) if (!grid.Row(r).Visible) grid.Row(r).Visible = true;
            string at;
            foreach (ToolStripTextBox tx in txAts)
            {
                at = tx.Text;
                if (!Func.IsNull(at))
                {
                    for (int r = gcnt + 2; r < grid.Rows; r++)
                        if (grid.Row(r).Visible)
                        {
                            // The box at position col maps to column fixcol-1+col, the same
                            // first-attribute column LoadHead uses.
                            if (!grid.Cell(r, col + fixcol - 1).Text.Contains(at)) grid.Row(r).Visible = false;
                        }
                }
                col++;
            }
            grid.AutoRedraw = true;
            grid.Refresh();
        }

        /// <summary>
        /// Sets lbSum to one comma-joined line built by wm_concat: order quantity and amount,
        /// quantity still unallocated, this document's quantity and amount, and the buyer's
        /// available value.
        /// </summary>
        private void LoadToolSum()
        {
            // The current document's amount column is famount when the table has it, otherwise
            // amount.
            string s = B.T.ContainsName("FAMOUNT") ? "famount" : "amount";
            string sql = @"select wm_concat(s) ss from (
select '订单:'||sum(qty)||'('||sum(famount)||')' s from {0} where masterid={1}
union all
select '未配:'||sum(qtyleft)||'('||sum(famountleft)||')' s from {0} where masterid={1}
union all
select '本单:'||sum(qty)||'('||sum({5})||')' s from {2} where masterid={3}
union all
select '可用:'||b.TMPCANTAKE s from {4} a, accbuyerview b where a.id={3} and a.buyerid=b.id
) t";

            // Here Query is the current document's id: its detail rows have masterid=Query, and
            // its master row id=Query links to accbuyerview through buyerid.
            sql = string.Format(sql, refTab, refid, B.T.RealTable, Query, B._PB.T.RealTable, s);
            lbSum.Text = DB.ExecuteScalarStr(sql);
        }

        /// <summary>
        /// Double-clicking a data row opens the style matrix for that row's style code.
        /// </summary>
        private void grid_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (grid.ActiveCell.Row>gcnt+1)
            {
                OpenStyle(grid.Cell(grid.ActiveCell.Row, 1).Text);
            }
        }

        /// <summary>
        /// Draws a 2-pixel white line over the top border of a cell that repeats the value above
        /// it, so runs of equal style codes and names look like one merged cell.
        /// </summary>
        private void grid_OwnerDrawCell(object Sender, FlexCell.Grid.OwnerDrawCellEventArgs e)
        {
            if (IsMerge(e.Row, e.Col))
            {
                DRI r = e.Bounds;
                e.Graphics.DrawLine(new System.Drawing.Pen(System.Drawing.Color.White, 2), r.X, r.Y - 1, r.X + r.Width, r.Y - 1);
            }
        }

        /// <summary>
        /// Only style code and style name columns are merged. The row must be past the first data
        /// row, so the comparison is always with another data row and never with the header.
        /// </summary>
        private bool IsMerge(int row, int col)
        {
            if ((col == 1 || col == 2)&&row>gcnt+2)
            {
                if (grid.Cell(row, col).Text == grid.Cell(row - 1, col).Text) return true;
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the header only when the document-only mode is on, because the set of size
        /// groups then depends on the order detail. The data rows are always rebuilt.
        /// </summary>
        private void LoadHeadGrid()
        {
            if (GetAppSet("MatrixRefOnly") == "1") LoadHead();
            LoadGrid();
        }

        /// <summary>
        /// Builds every row above the data. Row 0 holds the block titles, rows 1..gcnt hold one
        /// size group each with its size names in every block, and row gcnt+1 holds the red column
        /// headings. It also resets qtys, which drops any unsaved edits.
        /// </summary>
        private void LoadHead()
        {
            refTab = "busbespeakdt";
            refCol = "bespeakid";
            // The referenced order id is read from the current document's master row.
            refid = DB.ExecuteScalarStr(string.Format("select {0} from {1} where id={2}", refCol, B._PB.T.RealTable, Query));

            string sgcol = "select max(a.sizecol) maxcol, count(distinct b.id) gcnt from defsize a, defsizeg b\r\n" +
                "where a.cid=:1 and a.sizegid=b.id and b.isdel=0";
            string sizesql = "select b.sizegname,a.sizename,a.sizecol from defsize a, defsizeg b\r\n" +
                "where a.cid=:1 and a.sizegid=b.id and b.isdel=0 order by b.sizegcode,a.sizecol";
            // In document-only mode both queries are limited to size groups that occur in the
            // referenced order's SKUs, which can lower gcnt and maxcol.
            if (GetAppSet("MatrixRefOnly") == "1")
            {
                string str = string.Format(" and b.id in(select distinct b.sizegid from {0} a, defskuview b where a.masterid={1} and a.skuid=b.id) ", refTab, refid);
                sgcol += str;
                sizesql = "select b.sizegname,a.sizename,a.sizecol from defsize a, defsizeg b\r\n" +
                "where a.cid=:1 and a.sizegid=b.id and b.isdel=0" + str + "order by b.sizegcode,a.sizecol";
            }
            // A single row returns the highest size column across the chosen groups and the number
            // of groups.
            DataRow dr = DB.ExecuteDataRowStr(sgcol, CID);
            maxcol = Func.ConvertInt(dr[0]);
            maxcol1 = maxcol + 1;
            maxcol5 = (maxcol + 1) * 5;
            gcnt = Func.ConvertInt(dr[1]);
            DataTable dtact = DB.ExecuteDataSetStr(sizesql, CID).Tables[0];

            sizecols = "1";
            for (int j = 2; j <= maxcol; j++) sizecols += "," + j;

            fixcol = hasFPrice ? 7 : 6;
            // Shrinking to 1×1 first discards the previous layout before the grid is resized.
            grid.Rows = 1;
            grid.Cols = 1;
            grid.AutoRedraw = false;
            // Header rows 0..gcnt+1 are frozen. Data rows are appended later by LoadGrid.
            grid.Rows = gcnt + 2;
            grid.Cols = fixcol + dtl.Count + maxcol5;
            grid.FrozenRows = gcnt + 1;

            List<string> fixCols = new List<string>() { "款号", "品名", "颜色", "标准价" };
            List<short> fixCellWidths = new List<short>() { 100, 120, 60, 60 };
            for (int i = 0; i < fixCols.Count; i++)
            {
                grid.Column(i + 1).Width = fixCellWidths[i];
                grid.Column(i + 1).Locked = true;
                grid.Cell(gcnt + 1, i + 1).Text = fixCols[i];
            }
            grid.Column(fixCols.Count).Alignment = AlignmentEnum.RightCenter;

            if (hasFPrice)
            {
                grid.Column(fixCols.Count + 1).Alignment = AlignmentEnum.RightCenter;
                grid.Column(fixCols.Count + 1).Width = 60;
                grid.Column(fixCols.Count + 1).Locked = true;
                grid.Cell(gcnt + 1, fixCols.Count + 1).Text = B.T["FPRICE"].DispName;
            }

            // Attribute columns start at fixcol-1, right after the price columns, with m
            // incremented after each heading is written.
            int m = -1;
            foreach (AttribDef ad in dtl.Values)
            {
                grid.Column(fixcol + m).Width = 60;
                grid.Column(fixcol + m).Locked = true;
                grid.Cell(gcnt + 1, fixcol + m++).Text = ad.DefName;
            }
            // Freezing through szcol keeps the identifying columns in view while the size blocks
            // scroll.
            szcol = fixcol + dtl.Count - 1;
            grid.FrozenCols = szcol;
            grid.Column(szcol).Width = 60;
            grid.Column(szcol).Locked = true;
            grid.Cell(gcnt + 1, szcol).Text = "尺码组";

            for (int j = 0; j < maxcol5; j++)
            {
                grid.Column(fixcol + dtl.Count + j).Width = 40;
                grid.Column(fixcol + dtl.Count + j).Alignment = AlignmentEnum.RightCenter;
            }
            string[] types= new string[] { "分配", "未配", "订货", "可配", "已配" } ;
            for(int j = 0; j < types.Length; j++)
            {
                // Block j starts at szcol+j*maxcol1+1. Its title is merged over maxcol columns,
                // which leaves the block's subtotal column outside the merge.
                int ctmp = szcol + j * maxcol1 + 1;
                grid.Range(0, ctmp, 0, ctmp + maxcol - 1).Merge();
                grid.Range(0, ctmp, 0, ctmp + maxcol - 1).Alignment = AlignmentEnum.CenterCenter;
                grid.Cell(0, ctmp).Text = types[j];
            }

            // Repeats the size-group rows for each of the five blocks. Because dtact is ordered by
            // group code, each group name change starts the next header row r.
            for (int j = 0; j < types.Length; j++)
            {
                string s = "";
                int r = 0;
                foreach (DataRow dr1 in dtact.Rows)
                {
                    if (!dr1[0].Equals(s))
                    {
                        r++;
                        s = dr1["sizegname"].ToString();
                        grid.Row(r).Locked = true;
                        grid.Cell(r, szcol).Text = s;
                    }
                    // The size at sizecol k of block j lands at column szcol+j*maxcol1+k. Example:
                    // maxcol 4, block 2, size 3 is szcol+13.
                    int c = j * maxcol1 + Func.ConvertInt(dr1["sizecol"]);
                    grid.Cell(r, szcol + c).Text = dr1["sizename"].ToString();
                    // Row 1's tags record the size column number behind every grid column.
                    // grid_CellChanging reads these tags to find the SKU of an edited cell.
                    grid.Cell(1, szcol + c).Tag = dr1["sizecol"].ToString();
                }
            }
            grid.Row(gcnt + 1).Locked = true;
            for (int i = 1; i < grid.Cols; i++) grid.Cell(gcnt + 1, i).ForeColor = System.Drawing.Color.Red;

            // Restores column widths saved by grid_ColWidthChange by position. Extra entries are
            // ignored, and 80 is passed to ConvertShort as the fallback width.
            string wstr = GetAppSet("MatrixRefWidth");
            if (!Func.IsNull(wstr))
            {
                int k = 0;
                foreach(String str in wstr.Split(','))
                {
                    if (k < grid.Cols) grid.Column(k).Width= Func.ConvertShort(str, 80);
                    k++;
                }
            }
            grid.AutoRedraw = true;
            grid.Refresh();

            qtys = new Dictionary<string, string>();
        }

        /// <summary>
        /// Fills one data row per style and color. It writes the ordered quantities from a pivot
        /// into block 2, overlays the per-SKU quantities into blocks 0, 1, 3 and 4, then locks all
        /// but block 0 and computes every subtotal.
        /// </summary>
        private void LoadGrid()
        {
            loaded = false;
            string colstr = "";
            string fromstr = "";
            string wherestr = "";
            int atc = 1;
            // Each attribute adds an outer join to DefAttrib whose name comes back as column a1,
            // a2…, so a style without that attribute still appears.
            foreach (AttribDef ad in dtl.Values)
            {
                AttribDef ad1 = ad;
                colstr += ", t" + atc + ".AttribName a" + atc;
                fromstr += ", DefAttrib t" + atc;
                wherestr += " and c.Attrib" + ad1.No + "=t" + (atc++) + ".ID(+)";
            }

            // The Oracle pivot turns the order quantity per size column into columns named "1",
            // "2"… up to maxcol, which the loop below reads by those names.
            string s0 = @"
  select * from (
    select b.styleid,b.clrid, b.clr, b.sizecol,a.qty from {0} a, defskuview b 
    where a.masterid={1} and a.skuid=b.id
  ) a pivot(sum(qty) for sizecol in({2}))
";
            s0 = string.Format(s0, refTab, refid, sizecols);
            string s1 = hasFPrice ? ",min(a.fprice) fprice" : "";
            // Per style and color: the size-group name, the lowest standard price and, when
            // present, the lowest FPRICE.
            string s2 = @"
select b.styleid,b.clrid,max(sizegname) sizegname, min(a.dprice) dprice {0}
from {1} a, defskuview b
where a.masterid={2} and a.skuid=b.id
group by b.styleid,b.clrid
";
            s2 = string.Format(s2, s1, refTab, refid);

            string sql = @"select a.*, b.*, c.style, c.stylename, d.clrname, e.sizegname {2} from ({0}) a, ({1}) b, defstyle c, defclr d, defsizeg e {3}
where a.styleid=b.styleid and a.clrid=b.clrid and a.styleid=c.id and a.clrid=d.id and c.sizegid=e.id {4}
order by c.style,d.clr";
            sql = string.Format(sql, s0, s2, colstr, fromstr, wherestr);
            dtQty = DB.ExecuteDataSetStr(sql).Tables[0];
            int cnt = dtQty.Rows.Count;

            grid.AutoRedraw = false;
            // Shrinking to the header rows first drops the previous data rows before the new count
            // is added.
            grid.Rows = gcnt + 2;
            grid.Rows = gcnt + 2 + cnt;

            int rows = 0;
            foreach (DataRow dr in dtQty.Rows)
            {
                int r = gcnt + 2 + rows;
                grid.Cell(r, 0).Text = (rows + 1).ToString();
                grid.Cell(r, 1).Text = dr["style"].ToString();
                grid.Cell(r, 2).Text = dr["stylename"].ToString();
                grid.Cell(r, 3).Text = dr["clrname"].ToString();
                grid.Cell(r, 4).Text = dr["dprice"].ToString();
                if (hasFPrice) grid.Cell(r, 5).Text = dr["fPrice"].ToString();
                int atc1 = 1;
                foreach (AttribDef ad in dtl.Values)
                {
                    AttribDef ad1 = ad;
                    // Attribute values go to column fixcol-2+atc1, starting at fixcol-1 to match
                    // LoadHead.
                    grid.Cell(r, fixcol + atc1 - 2).Text = dr["a" + atc1].ToString();
                    atc1++;
                }
                grid.Cell(r, szcol).Text = dr["sizegname"].ToString();

                // Ordered quantities fill block 2. Zero or missing quantities are left blank.
                for (int j = 1; j <= maxcol; j++)
                {
                    int d1 = Func.ConvertInt(dr[j.ToString()]);
                    int sc = 2 * maxcol1 + j;
                    if (d1 != 0) grid.Cell(r, szcol + sc).Text = d1.ToString();
                }
                rows++;
            }

            // Per SKU of the referenced order: its store (orig from the order master), qtyref,
            // qtyleft, the current document's quantity as qtyact, and stock qty and qtycan for
            // that store, with missing document and stock rows outer-joined.
            string s_atc = @"select a.*,b.qty,b.qtycan from (
select a.skuid,b.orig,c.styleid,c.clrid,c.sizecol,a.qtyref,a.qtyleft, d.qty qtyact from  {0} a, {1} b, defskuview c
, (select skuid,qty from {2} where masterid={3}) d
 where a.masterid={4} and a.masterid=b.id and a.skuid=c.id and a.skuid=d.skuid(+)
) a, accstock b
where a.orig=b.storeid(+) and a.skuid=b.skuid(+)";
            // Removing the last two characters of refTab gives the order's master table, joined on
            // masterid.
            s_atc = string.Format(s_atc, refTab, refTab.Substring(0, refTab.Length - 2), B.T.RealTable, Query, refid);
            dtQty2 = DB.ExecuteDataSetStr(s_atc).Tables[0];

            foreach (DataRow dr in dtQty2.Rows)
            {
                DataRow[] drs = dtQty.Select(string.Format("styleid={0} and clrid={1}", dr["styleid"], dr["clrid"]));
                // A SKU is placed only when exactly one style-color row matches, and its grid row
                // follows the dtQty index.
                if (drs.Length==1)
                {
                    int r = gcnt + 2 + dtQty.Rows.IndexOf(drs[0]);
                    int c = szcol + Func.ConvertInt(dr["sizecol"]);
                    // Block offsets: qtyref goes to 4 (已配), qtycan to 3 (可配), qtyleft to 1 (未配),
                    // and qtyact to 0 (分配).
                    grid.Cell(r, c + 4 * maxcol1).Text = dr["qtyref"].ToString();
                    grid.Cell(r, c + 3 * maxcol1).Text = dr["qtycan"].ToString();
                    grid.Cell(r, c + maxcol1).Text = dr["qtyleft"].ToString();
                    grid.Cell(r, c).Text = dr["qtyact"].ToString();
                }
            }

            // Locks and shades from block 0's subtotal column to the last column, so the 分配 size
            // cells are the only editable data cells.
            Range r0 = grid.Range(gcnt + 1, szcol + maxcol1, grid.Rows - 1, grid.Cols - 1);
            r0.BackColor = Const.BGLABEL;
            r0.Locked = true;
            // For each block, labels its subtotal column and writes the sum of its maxcol size
            // cells per row.
            for (int r = 0; r < 5; r++)
            {
                int c = szcol + r * maxcol1 + 1;
                grid.Cell(0, c + maxcol).Text = "小计";
                grid.Range(gcnt + 1, c + maxcol, grid.Rows - 1, c + maxcol).ForeColor = System.Drawing.Color.Blue;
                for (int i = 0; i < dtQty.Rows.Count; i++)
                {
                    int sum = 0;
                    for (int c1 = 0; c1 < maxcol; c1++)
                    {
                        sum += Func.ConvertInt(grid.Cell(gcnt + 2 + i, szcol + maxcol1 * r + c1 + 1).Text);
                    }
                    grid.Cell(gcnt + 2 + i, szcol + maxcol1 * (r + 1)).Text = sum.ToString();
                }
            }
            grid.AutoRedraw = true;
            grid.Refresh();

            LoadToolSum();
            loaded = true;
        }

        /// <summary>
        /// Navigation inside an editable cell. Enter and Right move forward, Left moves back, and
        /// Up or Down jump to the nearest unlocked row in the same column, staying put at the grid
        /// edge.
        /// </summary>
        private void grid_KeyDown(object Sender, KeyEventArgs e)
        {
            try
            {
                int row = grid.ActiveCell.Row;
                int col = grid.ActiveCell.Col;
                if (!grid.Row(row).Locked && !grid.Column(col).Locked)
                {
                    if (e.KeyCode == Keys.Return)
                    {
                        grid1_Move(true);
                        e.Handled = true;
                    }
                    else if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down)
                    {
                        bool d = e.KeyCode == Keys.Down;
                        while (true)
                        {
                            if (d) row++; else row--;
                            if (row < 1 || row > grid.Rows - 1) break;
                            if (!grid.Row(row).Locked && !grid.Column(col).Locked)
                            {
                                grid.Cell(row, col).SetFocus(); break;
                            }
                        }
                        e.Handled = true;
                    }
                    else if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right)
                    {
                        grid1_Move(e.KeyCode == Keys.Right);
                        e.Handled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
        }
        /// <summary>
        /// Walks cell by cell from column 2 to Cols-2, wrapping to the previous or next row, until
        /// it reaches a cell whose column and cell are unlocked. It gives up past the first or last
        /// row.
        /// </summary>
        private void grid1_Move(bool right)
        {
            int min = 2;
            int row = grid.ActiveCell.Row;
            int col = grid.ActiveCell.Col;
            while (true)
            {
                if (right) col++; else col--;
                if (col < min)
                {
                    row--; col = grid.Cols - 2;
                    if (row <= 0) return;
                }
                if (col > grid.Cols - 2)
                {
                    row++; col = min;
                    if (row > grid.Rows) return;
                }

                if (grid.Cell(row, col) != null && !grid.Column(col).Locked && !grid.Cell(row, col).Locked)
                {
                    grid.Cell(row, col).SetFocus(); return;
                }
            }
        }

        /// <summary>
        /// Records an edit to a 分配 size cell. It looks up the SKU from the row's style and color
        /// and the column's size tag, validates the text as a number, stores it in qtys and
        /// recomputes block 0's subtotal.
        /// </summary>
        private void grid_CellChanging(object Sender, FlexCell.Grid.CellChangingEventArgs e)
        {
            try
            {
                if (!loaded) return;
                FlexCell.Cell cell = grid.Cell(e.Row, e.Col);
                if (grid.ActiveCell.Locked || cell.Locked) return;
                int row = e.Row;
                int col = e.Col;
                if (grid.Column(col).Locked || grid.Row(row).Locked) return;
                // Cells up to szcol are identifying columns, not quantities.
                if (col <= szcol) return;
                int r = row - gcnt-2;
                if (r < 0 || r >= dtQty.Rows.Count) return;
                string styleid = dtQty.Rows[r]["styleid"].ToString();
                string clrid = dtQty.Rows[r]["clrid"].ToString();
                // The size column number comes from row 1's tag set by LoadHead.
                string sizecol = grid.Cell(1, col).Tag.ToString();
                // The sum of skuid over the filter returns the single matching SKU of the
                // referenced order. No match leaves it null, and the next line falls back to any
                // SKU defined for that style, color and size.
                string skuid =Func.ConvertStr( dtQty2.Compute("sum(skuid)", string.Format("styleid={0} and clrid={1} and sizecol={2}", styleid, clrid, sizecol)));
                if (Func.IsNull(skuid)) skuid = DB.ExecuteScalarStr("select max(id) from defskuview where styleid=:1 and clrid=:2 and sizecol=:3", styleid, clrid, sizecol);
                // A size with no SKU at all is greyed, locked and cleared, so it cannot be edited
                // again until a reload.
                if (Func.IsNull(skuid))
                {
                    cell.BackColor = Const.CONTROL;
                    cell.Locked = true;
                    cell.Text = "";
                    return;
                }
                else
                {
                    string txt = cell.Text;
                    // Non-numeric text throws. The message is shown by the catch, and nothing is
                    // recorded in qtys.
                    if (!Func.IsDecimal(txt) && !Func.IsNull(txt)) Func.ThrowExp("请输入数字");
                    if (qtys.ContainsKey(skuid)) qtys[skuid] = txt; else qtys.Add(skuid, txt);
                    cell.Tag = skuid;
                    int sum = 0;
                    // Reads the whole row of block 0 including this cell, so the subtotal reflects
                    // the new text.
                    for (int i = 1; i <= maxcol; i++) sum += Func.ConvertInt(grid.Cell(row, szcol + i).Text);
                    grid.Cell(row, szcol + maxcol1).Text = sum.ToString();
                }
            }
            catch (Exception ex)  {ShowWarning(ex);}
        }

        /// <summary>
        /// Highlights an edited cell in light yellow once its SKU, taken from the tag set during
        /// CellChanging, is pending in qtys. btSave_Click clears cells of exactly this color.
        /// </summary>
        private void grid_CellChange(object Sender, FlexCell.Grid.CellChangeEventArgs e)
        {
            try
            {
                if (!loaded) return;
                FlexCell.Cell cell = grid.Cell(e.Row, e.Col);
                if (grid.ActiveCell.Locked || cell.Locked || Func.IsNull(cell.Tag)) return;
                int row = e.Row;
                int col = e.Col;
                if (grid.Column(col).Locked || grid.Row(row).Locked) return;
                if (col <= szcol) return;
                if(qtys.ContainsKey(cell.Tag.ToString())) cell.BackColor = System.Drawing.Color.FromArgb(255, 255, 198);
            }
            catch (Exception ex) { ShowWarning(ex); }
        }

        /// <summary>
        /// Form-level shortcuts: F1 focuses the style box, Ctrl+S saves, F9 exports, F10 toggles
        /// document-only mode, F11 hides the size-group rows and F12 closes.
        /// </summary>
        private void MatrixDoc_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.KeyCode == Keys.F1) txStyle.Focus();
                else if (e.Control && e.KeyCode == Keys.S) btSave.PerformClick();
                else if (e.KeyCode == Keys.F9) txExport.PerformClick();
                else if (e.KeyCode == Keys.F10) btOnlyDoc.PerformClick();
                else if (e.KeyCode == Keys.F11) btHide.PerformClick();
                else if (e.KeyCode == Keys.F12) btClose.PerformClick();
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
        }
        private void btClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Shows or hides header rows 1..gcnt together, choosing the state opposite to row 1's
        /// current visibility.
        /// </summary>
        private void btHide_Click(object sender, EventArgs e)
        {
            bool vi =!grid.Row(1).Visible;
            grid.AutoRedraw = false;
            for (int r = 0; r < gcnt; r++) grid.Row(r + 1).Visible = vi;
            grid.AutoRedraw = true;
            grid.Refresh();
        }

        /// <summary>
        /// After confirmation, sets each visible row's 分配 cells to the smaller of 可配 and 未配, or 0
        /// if either is negative, and rewrites the subtotal. Example: 可配 5, 未配 3 gives 3; 可配 -2
        /// gives 0.
        /// </summary>
        private void btAuto_Click(object sender, EventArgs e)
        {
            try
            {
                if (ShowQuestion("是否执行智能配货？"))
                {
                    grid.AutoRedraw = false;
                    for (int i = 0; i < dtQty.Rows.Count; i++)
                    {
                        int sum = 0;
                        int r = gcnt + 2 + i;
                        if (!grid.Row(r).Visible) continue;
                        for (int j = 1; j <= maxcol; j++)
                        {
                            int qty = Func.ConvertInt(grid.Cell(r, szcol + 3 * maxcol1 + j).Text);
                            int left = Func.ConvertInt(grid.Cell(r, szcol + maxcol1 + j).Text);
                            int actual = Func.ConvertInt(grid.Cell(r, szcol + j).Text);
                            int possible = 0;
                            if (qty >= 0 && left >= 0) possible = qty > left ? left : qty;
                            if (possible != actual)
                                grid.Cell(r, szcol + j).Text = possible.ToString();
                            sum += possible;
                        }
                        grid.Cell(r, szcol + maxcol1).Text = sum.ToString();
                    }
                    grid.AutoRedraw = true;
                    grid.Refresh();
                }
            }
            catch (Exception ex) { ShowWarning(ex); }
        }

        /// <summary>
        /// Sends every pending SKU quantity to the database in one PL/SQL block. On success it
        /// clears the yellow marks, empties qtys and refreshes the totals. On failure qtys is kept.
        /// </summary>
        private void btSave_Click(object sender, EventArgs e)
        {
            try
            {
                if (qtys.Count == 0) return;
                StringBuilder sb = new StringBuilder();
                foreach (string k in qtys.Keys)
                    sb.AppendFormat("<R><S>{0}</S><Q>{1}</Q></R>", k, Func.ConvertInt(qtys[k]));
                Table t = B.T;
                string xml = "<T>" + sb + "</T>";
                // Locals declared for the statement produced from TSQL.SKUDOCADD, which is
                // formatted with the detail table, the ids and the SKU and quantity column names.
                // The XML is passed as a bind parameter.
                string vd = "v_xml xmltype;v_id number(10);";
                string sp = string.Format(TSQL.SKUDOCADD, t.RealTable, CID, B._PB._ItemId, t.ExecSaved(1), t.ExecSaved(0), B._PB.ExecSaved(), t.ColSkuId, t.ColQty, UserId);
                DB.ExecuteScalarSql(string.Format("DECLARE\r\n{0}\r\nBEGIN\r\n{1}\r\nEND;", vd, sp), xml);
                Func.Ding(true);

                grid.AutoRedraw = false;
                System.Drawing.Color clor = System.Drawing.Color.FromArgb(255, 255, 198);
                for (int i = 0; i < dtQty.Rows.Count; i++)
                {
                    for (int j = 1; j <= maxcol; j++)
                        if (grid.Cell(gcnt + i + 2, szcol + j).BackColor == clor) grid.Cell(gcnt + i + 2, szcol + j).ClearBackColor();
                }
                // qtys is reset only after a successful call, which btOnlyDoc_Click relies on.
                qtys = new Dictionary<string, string>();
                grid.AutoRedraw = true;
                grid.Refresh();
                LoadToolSum();
            }
            catch (Exception ex) { ShowWarning(ex); }
        }

        private void txStyle_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.KeyCode == Keys.Return && !Func.IsNull(txStyle.Text.Trim()))
                {
                    OpenStyle(txStyle.Text.Trim());
                }
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
        }

        /// <summary>
        /// Opens the per-style matrix sharing this form's tables. When it closes with OK, or when
        /// Const.CONTINUE is set, pending edits are saved, the grid is reloaded and the cursor
        /// returns to that style's row.
        /// </summary>
        private void OpenStyle(string style)
        {
            Builder bd = new Builder(this, 0);
            bd._PB = B._PB;
            bd.T = B.T;
            bd.OpenMatrix(style, delegate(object sender, FormClosedEventArgs e)
            {
                if (Const.CONTINUE || ((FormBase)sender).DialogResult == DialogResult.OK)
                {
                    txStyle.SelectAll();
                    txStyle.Focus();
                    // Saving must come first because the reload can reset qtys in LoadHead and
                    // always rewrites the cells.
                    if (qtys.Count > 0) btSave_Click(null, null);
                    LoadHeadGrid();
                    SearchStyle(style);
                }
            });
        }

        /// <summary>
        /// Focuses the first data row whose style code or style name equals the text exactly.
        /// </summary>
        private void SearchStyle(string style)
        {
            if (!Func.IsNull(style))
            {
                // Quotes are doubled because the text goes inside a DataTable filter string.
                string st = style.Replace("'", "''");
                DataRow[] drs = dtQty.Select("style='" + st + "' or stylename='" + st + "'");
                if (drs.Length > 0)
                {
                    grid.Cell(dtQty.Rows.IndexOf(drs[0]) + gcnt + 2, 1).SetFocus();
                }
            }
        }

        /// <summary>
        /// Exports the grid to an .xls named with the matrix title and Const.NOWEXT under
        /// Func.Local, then opens the file.
        /// </summary>
        private void txExport_Click(object sender, EventArgs e)
        {
            string fn = Func.Local + "订单引用矩阵_" + Const.NOWEXT + ".xls";
            grid.ExportToExcel(fn, true, true);
            ProcessStart(fn);
        }

        /// <summary>
        /// When a data row is entered, shows its image and copies the size names of that row's size
        /// group across all five blocks into heading row gcnt+1, so the visible headings match the
        /// row.
        /// </summary>
        private void grid_EnterRow(object Sender, FlexCell.Grid.EnterRowEventArgs e)
        {
            int r = grid.ActiveCell.Row - gcnt - 2;
            if (r >= 0 && r < dtQty.Rows.Count)
            {
                FormMain.Instance.SetImage(dtQty.Rows[r]);
                string s = dtQty.Rows[r]["sizegname"].ToString();
                // The matching size-group row is found by its name in the szcol column of rows
                // 1..gcnt.
                for (int i = 1; i <= gcnt; i++) if (grid.Cell(i, szcol).Text == s)
                    {
                        for (int j = 1; j <= maxcol5; j++) grid.Cell(gcnt + 1, szcol + j).Text = grid.Cell(i, szcol + j).Text;
                        break;
                    }
            }
        }

        /// <summary>
        /// Saves every column width as a comma list for LoadHead to restore, ignoring resizes made
        /// while loading.
        /// </summary>
        private void grid_ColWidthChange(object Sender, FlexCell.Grid.ColWidthChangeEventArgs e)
        {
            if (!loaded) return;
            List<string> ws = new List<string>();
            for (int i = 0; i < grid.Cols; i++) ws.Add(grid.Column(i).Width.ToString());
            SetAppSet("MatrixRefWidth", Func.Join(ws));
        }

        private void btSearch_Click(object sender, EventArgs e)
        {
            SearchStyle(txStyle.Text.Trim());
        }

        private void btOnlyDoc_Click(object sender, EventArgs e)
        {
            // Toggles between showing all size groups and only those used in the referenced
            // document, then rebuilds the header and rows.
            // Pending edits are saved before the reload, because LoadHead discards them.
            if (qtys.Count > 0) btSave_Click(null, null);
            // A failed save leaves qtys non-empty, so the toggle is abandoned to keep the edits.
            if (qtys.Count > 0) return;
            // Only a stored "0" switches to "1". Any other value, including none, is written as
            // "0".
            if (GetAppSet("MatrixRefOnly")=="0")SetAppSet("MatrixRefOnly", "1");else SetAppSet("MatrixRefOnly", "0");
            LoadHead();
            LoadGrid();
        }
    }

}
