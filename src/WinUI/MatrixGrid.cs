/*
 * Shows one style as a colour-by-size quantity matrix and writes the entered quantities back as
 * detail lines. OnLoad builds the style entry panel and the stock-status menu, and DoSearch reads
 * the colours, sizes, SKU ids, stock figures and style id through GetMatrixGrid3. LoadData then
 * lays out five rows per colour: four locked stock-status rows and one editable input row,
 * followed by a frozen totals row. Edits and keys recompute totals and move focus across the input
 * rows. DoSkuAdd packs the input row into XML, then either returns it through RESULT or runs the
 * SKU-add SQL against B's detail table. The optional tab strip below the grid is built lazily by
 * ShowInfo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Normetro.Frame.Common;
using FlexCell;
using Microsoft.Reporting.WinForms;

namespace Normetro.Frame.WinUI
{
    public class MatrixGrid : FormBase {
		/// <summary>
		/// Required designer variable.
		/// </summary>
		
        #region 窗口组件
        private Panel plChild;
        /// <summary>
        /// Wait overlay that runs the database work of DoSearch, DoSkuAdd and the report tabs in
        /// the background; after LoadData it is given grid1 as its active control.
        /// </summary>
        private UserWait userWait1;
        private Panel plTop;
        private ToolStrip toolAct;
        private ToolStripButton btSearch;
        private ToolStripButton btClose;
        private ToolStripButton btContinue;
        private ToolStripDropDownButton btOthers;
        private FlexCell.Grid grid1;
        private GroupBox gbMain;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton btOK;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripLabel lbSum;
        /// <summary>
        /// Price box shown only when GETMATRIXPRICE returns a value; while it is available,
        /// DoSkuAdd requires a number in it and adds an fprice update for the style.
        /// </summary>
        private ToolStripTextBox txFPrice;
        #endregion
        #region 全局变量
        /// <summary>
        /// Store panels of the calling form; either may be null, and each one that is set adds its
        /// own variable and bound value to the search block.
        /// </summary>
        public PanelEx Orig;
        public PanelEx Dest;
        private PanelEx plStyle;
        /// <summary>
        /// Style code to search on open; when it is set, OnLoad starts a short timer so the search
        /// runs after loading has finished.
        /// </summary>
        public string Style;
        private string selStyle = "";
        /// <summary>
        /// Style id returned by the last search; ShowInfo stays on the tab strip only and skips the
        /// price lookup while it is 0, and tab queries and the price update filter on it.
        /// </summary>
        private int selStyleId = 0;
        private string selStyleName = "";
        /// <summary>
        /// True when the system flag or B's table asks for style mode; existing quantities are then
        /// preloaded, and saving uses the style-add statement against the table without "STYLE" in
        /// its name.
        /// </summary>
        private bool IsStyleMode = false;
        /// <summary>
        /// Colours keyed by ClrId in the order the search returned them; index i of clrs gives grid
        /// rows i*5+1 to i*5+5.
        /// </summary>
        private FixedList clrs;
        /// <summary>
        /// Sizes from the fourth result table; index j of sizes gives grid column j+3.
        /// </summary>
        private FixedList sizes;
        /// <summary>
        /// SKU ids keyed by "clrid,sizeid"; a missing key marks a colour/size combination that has
        /// no SKU, and that input cell is locked.
        /// </summary>
        private FixedList skus;
        /// <summary>
        /// Stock thresholds read from the ORIGONLY and DESTONLY settings: a positive value shows
        /// "有" when stock reaches it, a negative value hides the figure, and 0 shows plain numbers.
        /// </summary>
        private int P4080, P4081;
        /// <summary>
        /// Set from the store panels' foreign table names; Upper pairs with P4080 and Visit with
        /// P4081 in ShowQty.
        /// </summary>
        private bool OrigUpper, OrigVisit, DestUpper, DestVisit;
        private Status StatusStock;
        private ToolStripSeparator toolStripSeparator6;
        private ToolStripButton btSku;
        private ToolStripSeparator toolStripSeparator5;
        private Timer timer;
        /// <summary>
        /// Static, so the choice made by double-clicking "输入量" carries over to later instances:
        /// true focuses the input label cell, false the first size cell.
        /// </summary>
        private static Boolean INPUTQTY = false;
        /// <summary>
        /// Precision and number format shared by every instance, loaded once by ProtoInit; -1 and
        /// null mean not yet loaded.
        /// </summary>
        private static int PROTOLENGTH = -1;
        private static string PROTOFORMAT = null;
        /// <summary>
        /// Filled only when no B is attached: the XML of entered SKU quantities as a DataSet,
        /// handed back to the caller with DialogResult.OK.
        /// </summary>
        public DataSet RESULT = null;
        #endregion
        public MatrixGrid() {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
        }
		/// <summary>
		/// Builds the controls. The toolbar buttons are named "bt" plus an action word because
		/// toolAct_ItemClicked dispatches on the name with its first two characters cut off.
		/// </summary>
		private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MatrixGrid));
            this.gbMain = new System.Windows.Forms.GroupBox();
            this.grid1 = new FlexCell.Grid();
            this.plTop = new System.Windows.Forms.Panel();
            this.toolAct = new System.Windows.Forms.ToolStrip();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.btSearch = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btOK = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btClose = new System.Windows.Forms.ToolStripButton();
            this.btOthers = new System.Windows.Forms.ToolStripDropDownButton();
            this.btContinue = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.lbSum = new System.Windows.Forms.ToolStripLabel();
            this.txFPrice = new System.Windows.Forms.ToolStripTextBox();
            this.plChild = new System.Windows.Forms.Panel();
            this.userWait1 = new Normetro.Frame.Common.UserWait();
            this.btSku = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.gbMain.SuspendLayout();
            this.plTop.SuspendLayout();
            this.toolAct.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbMain
            // 
            this.gbMain.Controls.Add(this.grid1);
            this.gbMain.Controls.Add(this.plTop);
            this.gbMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbMain.Location = new System.Drawing.Point(3, 3);
            this.gbMain.Name = "gbMain";
            this.gbMain.Padding = new System.Windows.Forms.Padding(8, 3, 8, 8);
            this.gbMain.Size = new System.Drawing.Size(586, 367);
            this.gbMain.TabIndex = 8;
            this.gbMain.TabStop = false;
            this.gbMain.Text = "矩阵输入";
            // 
            // grid1
            // 
            this.grid1.CheckedImage = ((System.Drawing.Bitmap)(resources.GetObject("grid1.CheckedImage")));
            this.grid1.Cols = 2;
            this.grid1.DefaultFont = new System.Drawing.Font("宋体", 9F);
            this.grid1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid1.Font = new System.Drawing.Font("宋体", 10F);
            this.grid1.GridColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
            this.grid1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.grid1.Location = new System.Drawing.Point(8, 49);
            this.grid1.Name = "grid1";
            this.grid1.Rows = 1;
            this.grid1.Size = new System.Drawing.Size(570, 310);
            this.grid1.TabIndex = 10;
            this.grid1.UncheckedImage = ((System.Drawing.Bitmap)(resources.GetObject("grid1.UncheckedImage")));
            // 
            // plTop
            // 
            this.plTop.Controls.Add(this.toolAct);
            this.plTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.plTop.Location = new System.Drawing.Point(8, 19);
            this.plTop.Name = "plTop";
            this.plTop.Size = new System.Drawing.Size(570, 30);
            this.plTop.TabIndex = 11;
            // 
            // toolAct
            // 
            this.toolAct.AutoSize = false;
            this.toolAct.BackColor = System.Drawing.SystemColors.Window;
            this.toolAct.Font = new System.Drawing.Font("宋体", 10F);
            this.toolAct.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolAct.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripSeparator3,
            this.btSearch,
            this.toolStripSeparator1,
            this.btOK,
            this.toolStripSeparator2,
            this.btClose,
            this.btOthers,
            this.toolStripSeparator6,
            this.btSku,
            this.toolStripSeparator5,
            this.btContinue,
            this.toolStripSeparator4,
            this.lbSum,
            this.txFPrice});
            this.toolAct.Location = new System.Drawing.Point(0, 0);
            this.toolAct.Name = "toolAct";
            this.toolAct.Size = new System.Drawing.Size(570, 30);
            this.toolAct.TabIndex = 7;
            this.toolAct.Text = "tools";
            this.toolAct.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolAct_ItemClicked);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 30);
            // 
            // btSearch
            // 
            this.btSearch.Image = global::Normetro.Frame.WinUI.Properties.Resources.module;
            this.btSearch.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btSearch.Name = "btSearch";
            this.btSearch.Size = new System.Drawing.Size(83, 27);
            this.btSearch.Text = "显示色码";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 30);
            // 
            // btOK
            // 
            this.btOK.AutoSize = false;
            this.btOK.Enabled = false;
            this.btOK.Image = global::Normetro.Frame.WinUI.Properties.Resources.ok;
            this.btOK.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btOK.Name = "btOK";
            this.btOK.Size = new System.Drawing.Size(59, 27);
            this.btOK.Text = "确定";
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 30);
            // 
            // btClose
            // 
            this.btClose.AutoSize = false;
            this.btClose.Image = global::Normetro.Frame.WinUI.Properties.Resources.close;
            this.btClose.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btClose.Name = "btClose";
            this.btClose.Size = new System.Drawing.Size(59, 27);
            this.btClose.Text = "关闭";
            // 
            // btOthers
            // 
            this.btOthers.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.btOthers.Image = global::Normetro.Frame.WinUI.Properties.Resources.others;
            this.btOthers.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btOthers.Name = "btOthers";
            this.btOthers.Size = new System.Drawing.Size(64, 27);
            this.btOthers.Text = "更多";
            // 
            // btContinue
            // 
            this.btContinue.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.btContinue.Image = global::Normetro.Frame.WinUI.Properties.Resources._unchecked;
            this.btContinue.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btContinue.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btContinue.Name = "btContinue";
            this.btContinue.Size = new System.Drawing.Size(78, 27);
            this.btContinue.Text = Const.Continue;
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 30);
            // 
            // lbSum
            // 
            this.lbSum.BackColor = System.Drawing.SystemColors.Window;
            this.lbSum.Font = new System.Drawing.Font("宋体", 10F, System.Drawing.FontStyle.Bold);
            this.lbSum.ForeColor = System.Drawing.Color.Red;
            this.lbSum.Name = "lbSum";
            this.lbSum.Size = new System.Drawing.Size(37, 27);
            this.lbSum.Text = Func.StrConv("合计");
            // 
            // txFPrice
            // 
            this.txFPrice.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txFPrice.Size = new System.Drawing.Size(80, 23);
            this.txFPrice.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txFPrice.TextBoxTextAlign = HorizontalAlignment.Center;
            this.txFPrice.Name= "txFPrice";
            this.txFPrice.Text = "";
            this.txFPrice.Visible = false;
            this.txFPrice.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txFPrice_KeyPress);
            // 
            // plChild
            // 
            this.plChild.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.plChild.Location = new System.Drawing.Point(11, 22);
            this.plChild.Name = "plChild";
            this.plChild.Size = new System.Drawing.Size(567, 337);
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
            this.userWait1.Size = new System.Drawing.Size(580, 361);
            this.userWait1.TabIndex = 12;
            this.userWait1.Visible = false;
            // 
            // btSku
            // 
            this.btSku.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.btSku.Image = global::Normetro.Frame.WinUI.Properties.Resources.selector;
            this.btSku.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btSku.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btSku.Name = "btSku";
            this.btSku.Size = new System.Drawing.Size(83, 27);
            this.btSku.Text = "条码输入";
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 30);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(6, 30);
            // 
            // MatrixGrid
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(7, 16);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(592, 373);
            this.Controls.Add(this.gbMain);
            this.Controls.Add(this.userWait1);
            this.Controls.Add(this.plChild);
            this.Font = new System.Drawing.Font("宋体", 10F);
            this.Name = "MatrixGrid";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Text = "矩阵输入";
            this.gbMain.ResumeLayout(false);
            this.plTop.ResumeLayout(false);
            this.toolAct.ResumeLayout(false);
            this.toolAct.PerformLayout();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Lets through backspace (8), the digits '0' to '9' (48 to 57), '.' (46) and '-' (45)
        /// only; every other key is swallowed by setting Handled.
        /// </summary>
        private void txFPrice_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == 8 || (e.KeyChar >= 48 && e.KeyChar <= 57) || e.KeyChar == 46 || e.KeyChar == 45)
            {
                return;
            }
            else
                e.Handled = true;
        }

        /// <summary>
        /// Runs once when the form opens. It switches a location-line table to its matrix table,
        /// builds the style edit box, loads the thresholds and store kinds, and fills the "更多"
        /// menu. It then sets up the empty three-column grid and hooks the events.
        /// </summary>
        public override void OnLoad() {
            if (B != null) {
                // When called from a location-line table, the matrix works on the location-matrix
                // table instead.
                if (B.T.ID == (int)CT.LOCLINE) B.T = FM.Tables[(int)CT.LOCMAT];
                IsStyleMode = FM.GetSysFlg((int)CS.ISSTYLEMODE) || B.T.IsStyleMode;
            }
            // The grid gets its base setup from the MATRIXSQLSP table definition, and the style
            // panel is built from that table's STYLEID column. DoSearch relies on that column
            // name, because its block reads v_styleid.
            Builder b = new Builder(this, (int)CT.MATRIXSQLSP);
            b.CreateGrid(false, grid1);
            Normetro.Frame.Common.Column t = b.T["STYLEID"];
            plStyle = new PanelEx(b, t);
            plStyle.GetEdit();
            plStyle.Control.KeyUp += new KeyEventHandler(Search_KeyDown);
            plStyle.Dock = DockStyle.Left;
            plTop.Controls.Add(plStyle);
            StatusStock = FM.Statuses[(int)CS.IN];
            P4080 = FM.GetSysInt((int)CS.ORIGONLY); 
            P4081 = FM.GetSysInt((int)CS.DESTONLY);
            clrs = new FixedList();
            sizes = new FixedList();
            skus = new FixedList();
            if (Orig != null) {
                // Only the foreign table name tells what kind of store a panel points to:
                // "DEFSTOREUPPER" counts as upper, and any name not starting with "DEFSTOREMY"
                // counts as visitable.
                string tn = Orig.C.ForeignTable.TableName;
                OrigUpper = (tn == "DEFSTOREUPPER");
                OrigVisit = !tn.StartsWith("DEFSTOREMY");
            }
            if (Dest != null) {
                string tn = Dest.C.ForeignTable.TableName;
                DestUpper = (tn == "DEFSTOREUPPER");
                DestVisit = !tn.StartsWith("DEFSTOREMY");
            }
            // One toggle per stock status, added before the info item, because ShowStocks turns
            // the position of each drop-down item into a bit (first item 1, second 2, third 4, and
            // so on). LoadData and others_Click read those bits for the four status rows.
            foreach (StatusDt drv in StatusStock.Children) {
                ToolStripMenuItem item = new ToolStripMenuItem(drv.StatusName, Properties.Resources._unchecked, others_Click);
                item.ImageScaling = ToolStripItemImageScaling.None;
                item.Checked = (User.ShowStocks & drv.StatusValue) > 0;
                item.Image = item.Checked ? global::Normetro.Frame.WinUI.Properties.Resources._checked : global::Normetro.Frame.WinUI.Properties.Resources._unchecked;
                // Status values 1 and 2 belong to the origin store and higher values to the
                // destination, so a status is disabled when its store panel is missing.
                item.Enabled = (drv.StatusValue <= 2 ? Orig : Dest) != null;
                btOthers.DropDown.Items.Add(item);
            }
            ToolStripMenuItem itemInfo = new ToolStripMenuItem("商品信息", Properties.Resources._unchecked, btInfo_Click);
            itemInfo.ImageScaling = ToolStripItemImageScaling.None;
            itemInfo.Checked = Func.ConvertFlg(GetAppSet("StyleInfoShow"));
            itemInfo.Image = itemInfo.Checked ? global::Normetro.Frame.WinUI.Properties.Resources._checked : global::Normetro.Frame.WinUI.Properties.Resources._unchecked;
            btOthers.DropDown.Items.Add(itemInfo);
            grid1.AllowUserSort = false;
            grid1.Locked = false;
            // Column 0 is hidden by zero width, column 1 holds the colour and column 2 the row
            // label. FrozenCols keeps both visible while size columns scroll.
            grid1.Column(0).Width = 0;
            grid1.Rows = 1;
            grid1.Cols = 3;
            grid1.Column(2).Locked = false;
            grid1.FixedCols = 0;
            grid1.FrozenCols = 2;
            grid1.Row(0).Height = 36;
            grid1.Cell(0, 1).Text = "颜色";
            grid1.Cell(0, 2).Text = "尺寸";
            grid1.Column(1).Width = Func.Widths[0];
            grid1.Column(2).Width = Func.Widths[1];
            grid1.Cell(0, 2).Alignment = AlignmentEnum.CenterCenter;
            grid1.CellChanging += new Grid.CellChangingEventHandler(grid1_CellChanging);
            grid1.KeyDown += new Grid.KeyDownEventHandler(grid1_KeyDown);
            grid1.CellChange += new Grid.CellChangeEventHandler(grid1_CellChange);
            grid1.DoubleClick += new Grid.DoubleClickEventHandler(grid1_DoubleClick);
            plStyle.Control.Focus();
            KeyPreview = true;
            this.KeyUp += new KeyEventHandler(MatrixGrid_KeyUp);
            // Turns continuous mode on again if it was on when the last matrix closed, since
            // Const.CONTINUE is global.
            if (Const.CONTINUE && !btContinue.Checked) btContinue.PerformClick();
            if (!Func.IsNull(Style)) {
                // Defers the preset search until the form has finished loading; timer_Tick turns
                // the timer off so the search runs only once.
                timer = new Timer(gs);
                timer.Tick += new EventHandler(timer_Tick);
                timer.Interval = 10;
                timer.Enabled = true;
            }
        }

        /// <summary>
        /// Shows or hides the info strip below the grid and refreshes it for the current style,
        /// then looks up an optional fixed price. gbMain starts with two controls (grid1, plTop);
        /// the splitter and the TabControl are added once as indexes 2 and 3, and the code tells
        /// the states apart by that count.
        /// </summary>
        private void ShowInfo() {
            try {
                if (B == null) return;
                bool b = Func.ConvertFlg(GetAppSet("StyleInfoShow"));
                // First time the option is on: create the hidden splitter and tabs; a saved height
                // over 100 is reused, otherwise a third of the form height is used.
                if (b && gbMain.Controls.Count == 2) {
                    Splitter splitter1 = new Splitter();
                    splitter1.Dock = DockStyle.Bottom;
                    splitter1.SplitterMoved += new SplitterEventHandler(splitter1_SplitterMoved);
                    splitter1.Visible = false;
                    gbMain.Controls.Add(splitter1);
                    TabControl tabInfo = new TabControl();
                    tabInfo.Appearance = TabAppearance.FlatButtons;
                    tabInfo.Dock = DockStyle.Bottom;
                    tabInfo.Font = new Font("宋体", 11f);
                    tabInfo.Visible = false;
                    int i = Func.ConvertInt(GetAppSet("StyleInfoHeight"));
                    if (i > 100) tabInfo.Height = i; else tabInfo.Height = Height / 3;
                    tabInfo.SelectedIndexChanged += new EventHandler(tabInfo_SelectedIndexChanged);
                    tabInfo.DoubleClick += new EventHandler(tabInfo_DoubleClick);
                    gbMain.Controls.Add(tabInfo);
                } else if (gbMain.Controls.Count == 4) {
                    gbMain.Controls[2].Visible = gbMain.Controls[3].Visible = b;
                }
                if (selStyleId == 0) return;
                if (b && gbMain.Controls.Count == 4) {
                    TabControl tabInfo = (TabControl)gbMain.Controls[3];
                    // Pages are built only once per form. Each page's ToolTipText holds
                    // "tableid,fkid,colid" with an optional ",tempid" for a report page, which
                    // tabInfo_SelectedIndexChanged parses.
                    if (tabInfo.TabPages.Count == 0) {
                        if (Dest != null && Dest.C.FkId == (int)CT.UPPER || Orig != null && Orig.C.FkId == (int)CT.UPPER) {
                            AddPage("2360,309,0", "历史销售");
                            AddPage("2361,309,0", "历史销售-条码");
                        }
                        if (Func.HasProc("GETSTYLEINFODT")) {
                            foreach (DataRow dr in DB.ExecuteDataTable("GETSTYLEINFODT", UserId, B._PB.T.ID).Rows) {
                                // tempid is "," when the TEMPID column exists but its value is
                                // empty; that case is dropped so the id string keeps only three
                                // parts.
                                string tempid = dr.Table.Columns.Contains("TEMPID") ? "," + dr["TEMPID"] : "";
                                TabPage page = AddPage(dr["TABLEID"] + "," + dr["FKID"] + "," + dr["COLID"] + (tempid == "," ? "" : tempid), dr["dispname"].ToString());
                            }
                        }
                    }
                    // The strip stays hidden if no page could be added, and the selected page is
                    // loaded straight away because adding pages need not raise
                    // SelectedIndexChanged.
                    gbMain.Controls[2].Visible = gbMain.Controls[3].Visible = tabInfo.TabPages.Count > 0;
                    if (tabInfo.TabPages.Count > 0) tabInfo_SelectedIndexChanged(tabInfo, null);
                }
                if (Func.HasProc("GETMATRIXPRICE") && B._PB!=null)
                {
                    // A non-empty price for this style and document shows the price box with that
                    // value; an empty one hides and clears it.
                    string fPrice = DB.ExecuteScalar("GETMATRIXPRICE", selStyleId, B._PB.T.ID, B._PB._ItemId, UserId);
                    if(!Func.IsNull(fPrice))
                    {
                        txFPrice.Text = fPrice;
                        txFPrice.Visible = true;
                    }
                    else
                    {
                        txFPrice.Text = "";
                        txFPrice.Visible = false;
                    }
                }
            } catch (Exception e) {
                ShowWarning(e);
            }
        }

        /// <summary>
        /// Appends a tab page to the info TabControl and stores the id string in ToolTipText, so it
        /// must only be called once that control exists as gbMain.Controls[3].
        /// </summary>
        private TabPage AddPage(string ids, string name) {
            TabControl tabInfo = (TabControl)gbMain.Controls[3];
            TabPage page = new TabPage();
            page.Padding = new Padding(3);
            page.TabIndex = tabInfo.TabPages.Count + 1;
            page.ToolTipText = ids;
            page.Text = name;
            page.UseVisualStyleBackColor = true;
            tabInfo.Controls.Add(page);
            return page;
        }

        /// <summary>
        /// Saves the info strip height so ShowInfo can reuse it next time, provided it is over 100.
        /// </summary>
        private void splitter1_SplitterMoved(object sender, SplitterEventArgs e) {
            SetAppSet("StyleInfoHeight", gbMain.Controls[3].Height.ToString());
        }

        /// <summary>
        /// Builds a report viewer for a template-backed page only on the first visit, since later
        /// selections find the page already filled. $STOREID$, $ORIG$, $DEST$ and $STYLEID$ in the
        /// template SQL are replaced before the query is stored in the viewer's Tag for
        /// RdlcGrid.Search.
        /// </summary>
        private void AddRdlc(int tempid, string storeid, string orig, string dest, TabPage page) {
            if (page.Controls.Count == 0) {
                Template temp = new Template(tempid);
                ReportViewer viewer = new ReportViewer();
                viewer.ShowToolBar = false;
                viewer.Dock = DockStyle.Fill;
                viewer.ShowDocumentMapButton = false;
                viewer.Reset();
                viewer.LocalReport.LoadReportDefinition(new StringReader(temp.PXml));
                viewer.Tag = temp.PSql.Replace("$STOREID$", storeid).Replace("$ORIG$", orig).Replace("$DEST$", dest).Replace("$STYLEID$", selStyleId.ToString());
                page.Controls.Add(viewer);
                RdlcGrid.Search(userWait1, viewer, "", "");
            }
        }

        /// <summary>
        /// Resolves the panel's edit text to a store id by running a small block: it declares
        /// v_&lt;column&gt; as number(10), runs the panel's replacement fragment with bind index 1
        /// and returns the variable through :r_out.
        /// </summary>
        private string GetStoreId(PanelEx pl) {
            string v_colname = "v_" + pl.C.ColumnName;
            List<string> exe = new List<string>();
            exe.Add(pl.GetEditReplace(1));
            exe.Add(":r_out := " + v_colname + ";");
            string sql = string.Format("DECLARE\r\n{0}\r\nBEGIN\r\n{1}\r\nEND;", v_colname + " number(10);", Func.JoinX(exe));
            return DB.ExecuteScalarSql(sql, pl.GetEditVal());
        }

        /// <summary>
        /// Loads the selected info page. The page's id string decides between a report template, a
        /// Builder query filtered by store and style, or a stored procedure shown by AddData.
        /// </summary>
        private void tabInfo_SelectedIndexChanged(object sender, EventArgs e) {
            try {
                TabPage page = ((TabControl)sender).SelectedTab;
                string[] ids = page.ToolTipText.Split(',');
                int tableid = Func.ConvertInt(ids[0]);
                int fkid = Func.ConvertInt(ids[1]);
                int colid = Func.ConvertInt(ids[2]);

                string storeid = "";
                PanelEx pl = null;
                // The store is taken from the panel whose foreign key or column id matches the
                // page and whose memo ends with "库". Dest is checked first, so it wins when both
                // panels match.
                if (Dest != null && (Dest.C.FkId == fkid || Dest.C.ID == colid) && Dest.C.Memo.EndsWith("库"))
                    pl = Dest;
                else if (Orig != null && (Orig.C.FkId == fkid || Orig.C.ID == colid) && Orig.C.Memo.EndsWith("库"))
                    pl = Orig;
                if (pl != null) {
                    storeid = GetStoreId(pl);
                }

                // A fourth id means a report template; such pages get both store ids in addition
                // to the matched one.
                if (ids.Length > 3) {
                    string orig = Orig != null ? GetStoreId(Orig) : "";
                    string dest = Dest != null ? GetStoreId(Dest) : "";
                    AddRdlc(Func.ConvertInt(ids[3]), storeid, orig, dest, page);
                    return;
                }

                Table tab = FM.Tables[tableid];
                // Tables with the memo "所有店仓" are filtered by style alone, so they still work when
                // no store panel matches; any other table needs a store id, otherwise the page
                // gets an error label.
                bool styleonlysearch = tab.Memo == "所有店仓";
                string loading = tab.Loading;
                if (Func.IsNull(loading)) {
                    string where = "";
                    if (!Func.IsNull(storeid)) {
                        if (styleonlysearch) where = string.Format("{0}.STYLEID={1}", tab.RealTable, selStyleId);
                        else where = string.Format("{0}.STOREID={1} and {0}.STYLEID={2}", tab.RealTable, storeid, selStyleId);
                    } else {
                        if (styleonlysearch) where = string.Format("{0}.STYLEID={1}", tab.RealTable, selStyleId);
                        else AddError(page);
                    }
                    if (!Func.IsNull(where)) {
                        // The first visit creates a Builder and keeps it in page.Tag. Later visits
                        // swap the old filter text for the new one inside the three stored SQL
                        // strings and search again, so the earlier WHERE text must appear in them
                        // literally.
                        if (page.Tag == null) {
                            Builder b = new Builder(this, tableid, where, null);
                            b.GetEditSubInit(page);
                            b.DoSearch();
                            page.Tag = b;
                        } else {
                            Builder b = (Builder)page.Tag;
                            if (b._cascadeSql != where) {
                                string old = b._cascadeSql;
                                b._cascadeSql = where;
                                b.SQLS = b.SQLS.Replace(old, b._cascadeSql);
                                b.SQLP = b.SQLP.Replace(old, b._cascadeSql);
                                b.SQLE = b.SQLE.Replace(old, b._cascadeSql);
                            }
                            b.DoSearch(true);
                        }
                    }
                } else {
                    // A procedure table is called with two result sets expected: column
                    // definitions and data rows, which AddData turns into a grid.
                    DataSet ds = null;
                    if (!Func.IsNull(storeid)) {
                        if (styleonlysearch) ds = DB.ExecuteDataSetMT(loading, 2, UserId, tab.ID, selStyleId);
                        else ds = DB.ExecuteDataSetMT(loading, 2, UserId, tab.ID, storeid, selStyleId);
                    } else {
                        if (styleonlysearch) ds = DB.ExecuteDataSetMT(loading, 2, UserId, tab.ID, selStyleId);
                        else AddError(page);
                    }
                    if (ds != null) AddData(page, ds);
                }
            } catch (Exception ex) {
                ShowWarning(ex);
            }
        }

        /// <summary>
        /// Fills the page with a large centred message saying no store field could be linked.
        /// </summary>
        private void AddError(TabPage page) {
            Label label = new Label();
            label.Dock = DockStyle.Fill;
            label.Text = "关联不到店仓字段";
            label.TextAlign = ContentAlignment.MiddleCenter;
            label.Font = new Font("宋体", 18f);
            label.BackColor = Const.WHITE;
            page.Controls.Add(label);
        }

        /// <summary>
        /// Replaces the page's contents with a read-only grid. ds.Tables[0] lists one column per
        /// row (header text, then alignment: 0 right, 1 centre) and ds.Tables[1] holds the data.
        /// Field k of a data row goes to grid column k+1, because column 0 is hidden.
        /// </summary>
        private void AddData(TabPage page, DataSet ds) {
            page.Controls.Clear();
            Grid grid = new Grid();
            grid.DisplayFocusRect = false;
            grid.BackColor = Color.White;
            grid.SelectionBorderColor = Color.White;
            grid.BackColorBkg = Color.White;
            grid.BackColorSel = Const.READONLY;
            grid.BackColorActiveCellSel = Const.READONLY;
            grid.Locked = true;
            grid.ExtendLastCol = false;
            grid.MultiSelect = false;
            grid.PageSetup.PrintFixedRow = true;
            grid.AllowUserResizing = ResizeEnum.Both;
            grid.AllowUserSort = false;
            grid.Rows = 1;
            grid.Column(0).Visible = false;
            grid.SelectionMode = SelectionModeEnum.FreeCell;
            grid.Dock = DockStyle.Fill;
            grid.AutoRedraw = false;
            DataTable dt = ds.Tables[0];
            grid.Cols = dt.Rows.Count + 1;
            int i = 0;
            foreach (DataRow dr in dt.Rows) {
                grid.Cell(0, ++i).Text = dr[0].ToString();
                if (Func.ConvertInt(dr[1]) == 0) grid.Column(i).Alignment = AlignmentEnum.CenterRight;
                else if (Func.ConvertInt(dr[1]) == 1) grid.Column(i).Alignment = AlignmentEnum.CenterCenter;
            }
            DataTable dt1 = ds.Tables[1];
            grid.Rows = dt1.Rows.Count + 1;
            int j = 0;
            foreach (DataRow dr in dt1.Rows) {
                j++;
                for (int k = 0; k < dr.ItemArray.Length; k++) grid.Cell(j, k + 1).Text = dr[k].ToString();
            }
            // Redraw is off while the cells are filled; columns are auto-fitted before it is
            // turned back on.
            for (int k = 1; k < grid.Cols; k++) grid.Column(k).AutoFit();
            grid.AutoRedraw = true;
            grid.Refresh();
            page.Controls.Add(grid);
        }

        /// <summary>
        /// Toggles the info strip option, saves it as "1" or "0" and applies it at once through
        /// ShowInfo.
        /// </summary>
        private void btInfo_Click(object sender, EventArgs e) {
            ToolStripMenuItem item = (ToolStripMenuItem)sender;
            item.Checked = !item.Checked;
            item.Image = item.Checked ? global::Normetro.Frame.WinUI.Properties.Resources._checked : global::Normetro.Frame.WinUI.Properties.Resources._unchecked;
            SetAppSet("StyleInfoShow", item.Checked ? "1" : "0");
            ShowInfo();
        }

        /// <summary>
        /// Double-clicking an "输入量" label switches the default focus between that label and the
        /// first size cell. Double-clicking the total column of an input row (rows 5, 10, ...)
        /// rescales that row.
        /// </summary>
        private void grid1_DoubleClick(Object Sender, EventArgs e) {
            if (grid1.ActiveCell.Text == "输入量") {
                if (!INPUTQTY && ShowQuestion("是否默认定位到输入量？")) INPUTQTY = true;
                else if (INPUTQTY && ShowQuestion("是否默认定位到条码？")) INPUTQTY = false;
            } else if ((grid1.ActiveCell.Col == grid1.Cols - 1) && (grid1.ActiveCell.Row % 5 == 0)) {
                InputBox inputBox = new InputBox();
                inputBox.Label = "请输入新合计数，或倍数如*3";
                inputBox.Value = grid1.ActiveCell.Text;

                if (inputBox.Open()) {
                    int i = grid1.ActiveCell.Row;
                    decimal rate = 0;
                    // "*3" multiplies every size by 3. A plain number is divided by the current
                    // total: a total of 10 changed to 15 gives a rate of 1.5, so sizes 4 and 6
                    // become 6 and 9. With a current total of 0, only the "*" form gives a rate.
                    if (inputBox.Value.StartsWith("*")) rate = Func.ConvertMoney(inputBox.Value.Substring(1));
                    else if (Func.ConvertMoney(grid1.ActiveCell.Text) != 0) rate = Func.ConvertMoney(inputBox.Value) / Func.ConvertMoney(grid1.ActiveCell.Text);

                    if (rate > 0) {
                        // Only the size columns 3 to Cols-2 are scaled; the row total is then
                        // rebuilt by grid1_CellChanging.
                        for (int j = 3; j < grid1.Cols - 1; j++) {
                            FlexCell.Cell cell = grid1.Cell(i, j);
                            if (Func.IsDecimal(cell.Text)) cell.Text = (Func.ConvertMoney(cell.Text) * rate).ToString(ProtoFormat);
                        }
                        grid1_CellChanging(Sender, new Grid.CellChangingEventArgs(i, grid1.ActiveCell.Col));
                    } else ShowWarning("请输入正确数量或倍数");
                }
            }

        }

        /// <summary>
        /// Runs once: it turns itself off, puts the preset style into the edit box and searches.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e) {
            timer.Enabled = false;
            plStyle.Control.Text = Style;
            DoSearch();
        }

        /// <summary>
        /// Rebuilds all totals from the input rows (row i*5+5 for colour i). Each input row's total
        /// goes to the last column, each size's sum over colours goes to the bottom row, and the
        /// grand total goes to both the bottom-right cell and lbSum. Empty or non-numeric cells
        /// count as 0, and a zero row or column total is left blank.
        /// </summary>
        private void grid1_CellChanging(Object Sender, Grid.CellChangingEventArgs e) {
            if (e.Row == 0) return;
            decimal lnQtyS = 0;
            decimal lnQty = 0;
            for (int i = 0; i < clrs.Count; i++) {
                for (int j = 0; j < sizes.Count; j++)
                    lnQtyS += Func.ConvertMoney(grid1.Cell((i * 5) + 5, j + 3).Text, 0);
                grid1.Cell((i * 5) + 5, grid1.Cols - 1).Text = lnQtyS != 0 ? lnQtyS.ToString(ProtoFormat) : "";
                lnQty += lnQtyS;
                lnQtyS = 0;
            }
            decimal lnQtyH = 0;
            for (int j = 0; j < sizes.Count; j++) {
                for (int i = 0; i < clrs.Count; i++)
                    lnQtyH += Func.ConvertMoney(grid1.Cell((i * 5) + 5, j + 3).Text, 0);
                grid1.Cell(grid1.Rows - 1, j + 3).Text = lnQtyH != 0 ? lnQtyH.ToString(ProtoFormat) : "";
                lnQtyH = 0;
            }
            lbSum.Text = selStyleName + "　合计：" + lnQty.ToString(ProtoFormat);
            grid1.Cell(grid1.Rows - 1, grid1.Cols - 1).Text = lnQty.ToString(ProtoFormat);
        }

        /// <summary>
        /// Handles Enter and the arrow keys in editable cells; key presses on locked rows or
        /// columns are left to the grid.
        /// </summary>
        private void grid1_KeyDown(Object Sender, System.Windows.Forms.KeyEventArgs e) {
            int ln_row = grid1.ActiveCell.Row;
            int ln_col = grid1.ActiveCell.Col;
            if (grid1.Row(ln_row).Locked) return;
            if (grid1.Column(ln_col).Locked) return;
            // Enter either moves to the next input cell or submits at once, depending on the
            // MATENTERMOVE system flag.
            if (e.KeyCode == Keys.Return) {
                if (FM.GetSysFlg((int)CS.MATENTERMOVE))
                    grid1_Move(true);
                else
                    DoSkuAdd();
                e.Handled = true;
            } else if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down) {
                bool isdown = (e.KeyCode == Keys.Down);
                // Up and Down step over locked rows, which are the four status rows of each
                // colour, so focus jumps between input rows. At the first or last row the focus
                // stays where it is.
                while (true) {
                    if (isdown) ln_row += 1; else ln_row -= 1;
                    if (ln_row < 1 || ln_row > grid1.Rows - 1) {
                        break;
                    } else {
                        if (!grid1.Row(ln_row).Locked && !grid1.Column(ln_col).Locked) {
                            grid1.Cell(ln_row, ln_col).SetFocus();
                            break;
                        }
                    }
                }
                e.Handled = true;
            } else if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right) {
                grid1_Move(e.KeyCode == Keys.Right);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Steps left or right through columns 2 to Cols-2 of the current row, skipping locked
        /// cells. Past either end it wraps to the previous or next colour's input row (5 rows
        /// away). Running past the last colour submits through DoSkuAdd, and moving left from the
        /// first row stops.
        /// </summary>
        private void grid1_Move(bool right) {
            int L_COL_IN = 2;
            int ln_row = grid1.ActiveCell.Row;
            int ln_col = grid1.ActiveCell.Col;
            while (true) {
                if (right) ln_col += 1; else ln_col -= 1;
                if (ln_col < L_COL_IN) {
                    ln_row -= 5;
                    ln_col = grid1.Cols - 2;
                    if (ln_row <= 0) return;
                }
                if (ln_col > grid1.Cols - 2) {
                    ln_row += 5;
                    ln_col = L_COL_IN;
                    if (ln_row > grid1.Rows) {
                        DoSkuAdd();
                        return;
                    }
                }
                if (!grid1.Cell(ln_row, ln_col).Locked) {
                    grid1.Cell(ln_row, ln_col).SetFocus();
                    return;
                }
            }
        }

        /// <summary>
        /// A number typed into an "输入量" label cell is copied into every unlocked cell to its right
        /// in that row. The total column is locked, so only sizes that have a SKU get it: typing 2
        /// sets each of them to 2. The label text is then put back.
        /// </summary>
        private void grid1_CellChange(Object Sender, Grid.CellChangeEventArgs e) {
            FlexCell.Cell cell = grid1.Cell(e.Row, e.Col);
            if (((String)cell.Tag) == "输入量" && Func.IsDecimal(cell.Text)) {
                decimal data = Func.ConvertMoney(cell.Text, 0);
                for (int i = e.Col + 1; i < grid1.Cols; i++) {
                    if (!grid1.Cell(e.Row, i).Locked && !grid1.Column(i).Locked) {
                        int rate = 1;
                        if (rate != 0) grid1.Cell(e.Row, i).Text = (data * rate).ToString();
                    }
                }
                cell.Text = "输入量";
            }
        }

        /// <summary>
        /// Toggles one stock status. The saved mask keeps every checked item, while the visible
        /// mask counts only enabled ones, so a status whose store is missing stays hidden but
        /// remembered. Bits 1, 2, 4 and 8 then show or hide status rows 1 to 4 of each colour.
        /// </summary>
        private void others_Click(object sender, EventArgs e) {
            ToolStripMenuItem item = (ToolStripMenuItem)sender;
            item.Checked = !item.Checked;
            item.Image = item.Checked ? global::Normetro.Frame.WinUI.Properties.Resources._checked : global::Normetro.Frame.WinUI.Properties.Resources._unchecked;
            User.ShowStocks = ShowStocks(false);
            SetAppSet("ShowStocks", User.ShowStocks.ToString());
            int visible = ShowStocks(true);
            grid1.AutoRedraw = false;
            for (int i = 0; i < clrs.Count; i++)
                for (int j = 0; j < 4; j++) grid1.Row((i * 5) + j + 1).Visible = ((visible & (int)Math.Pow(2, j)) > 0);
            grid1.AutoRedraw = true;
            grid1.Refresh();
        }

        /// <summary>
        /// Returns a bitmask with bit i set for each checked drop-down item at position i; with
        /// enable true, disabled items are skipped.
        /// </summary>
        private int ShowStocks(bool enable) {
            int tmpvalue = 0;
            int i = 0;
            foreach (ToolStripMenuItem si in btOthers.DropDown.Items) {
                if (si.Checked && (si.Enabled || !enable)) tmpvalue |= (int)Math.Pow(2, i);
                i++;
            }
            return tmpvalue;
        }

        private void Search_KeyDown(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.Return) DoSearch();
        }

        /// <summary>
        /// Decimal places for quantities; the first read loads it from the database.
        /// </summary>
        public static int ProtoLength {
            get {
                ProtoInit();
                return PROTOLENGTH;
            }
        }

        public static string ProtoFormat {
            get {
                ProtoInit();
                return PROTOFORMAT;
            }
        }

        /// <summary>
        /// Loads precision and format together from one fixed syscolumn row and caches them for the
        /// whole process. A null custom format becomes "0", so quantities show as whole numbers by
        /// default.
        /// </summary>
        private static void ProtoInit() {
            if (PROTOLENGTH == -1 || PROTOFORMAT == null) {
                DataRow dr = Func.UI.DB.ExecuteDataRowStr("Select PRECISION,nvl(CUSTOMFORMAT,'0') CUSTOMFORMAT from syscolumn where id=4762");
                PROTOLENGTH = Func.ConvertInt(dr[0]);
                PROTOFORMAT = Func.ConvertStr(dr[1]);
            }
        }

        /// <summary>
        /// Reads the style and runs the matrix query on the wait overlay, then lays out the grid on
        /// the UI side. An empty style box does nothing.
        /// </summary>
        public void DoSearch() {
            selStyle = plStyle.GetEditVal();
            if (String.IsNullOrEmpty(selStyle)) return;
            FormMain.Instance.SetImage(selStyle, "STYLE");
            // dec collects PL/SQL declarations, exe the statements and val the bind values. val is
            // in the same order as the bind indexes handed to GetEditReplace: style 1, then Orig
            // and Dest as present.
            List<string> dec = new List<string>(); List<string> exe = new List<string>(); List<string> val = new List<string>();
            Hashtable qtys = new Hashtable();
            Hashtable ht = new Hashtable();
            // Clears the previous style's lists before the new ones are filled in the background.
            clrs.Clear(); sizes.Clear(); skus.Clear();
            // 声明变量
            dec.AddRange(new string[] { "p_orig number(10);", "p_dest number(10);" });
            int no = 1;
            PanelEx[] mains = new PanelEx[] { plStyle, Orig, Dest };
            foreach (PanelEx main in mains) {
                if (main == null) continue;
                Normetro.Frame.Common.Column col = main.C;
                string name = col.ColumnName.Replace(";", "_");
                dec.Add(string.Format("v_{0} number(10);", name));
                exe.Add(main.GetEditReplace(no++));
                // The store panels' resolved ids are copied into p_orig and p_dest; those stay
                // null when a panel is absent.
                if (main == Orig) exe.Add(string.Format("p_orig := v_{0};", name));
                else if (main == Dest) exe.Add(string.Format("p_dest := v_{0};", name));
                val.Add(main.GetEditVal());
            }
            bool canSave = true;
            userWait1.RunAync(() => {
                DataSet ds = null;
                // With POLAR set, the block only returns "style,orig,dest,tableid,itemid" as one
                // string, and GetMatrixGrid3 is then called with those five values. Otherwise the
                // block calls the procedure directly with four output cursors. Both paths expect
                // four result tables.
                if (Const.POLAR) {
                    string hb = B != null && B._PB != null ? B._PB.T.ID + "||','||" + B._PB._ItemId : "0||','||0";
                    exe.Add(":r_out := v_styleid||','||p_orig||','||p_dest||','||" + hb + ";");
                    string sql = string.Format("DECLARE\r\n{0}\r\nBEGIN\r\n{1}\r\nEND;", Func.JoinX(dec), Func.JoinX(exe));
                    string str = DB.ExecuteScalarSql(sql, val.ToArray());
                    ds = DB.ExecuteDataSetMT("GetMatrixGrid3", 4, str.Split(','));
                } else {
                    // Without a calling document, the table id and item id are both passed as 0.
                    string hb = B != null && B._PB != null ? B._PB.T.ID + "," + B._PB._ItemId : "0,0";
                    exe.Add("GetMatrixGrid3(v_styleid,p_orig,p_dest," + hb + ",:r_out1,:r_out2,:r_out3,:r_out4);");
                    string sql = string.Format("DECLARE\r\n{0}\r\nBEGIN\r\n{1}\r\nEND;", Func.JoinX(dec), Func.JoinX(exe));
                    ds = DB.ExecuteDataSetSqlMT(sql, 4, val.ToArray());
                }
                // Table 0 holds one row per SKU. Colours are kept unique in first-seen order, and
                // every SKU is stored under "clrid,sizeid".
                foreach (DataRow dr in ds.Tables[0].Rows) {
                    object clrid = dr["ClrId"];
                    object sizeid = dr["SizeId"];
                    if (!clrs.ContainsKey(clrid)) clrs.Add(clrid, dr["ClrFName"]);
                    skus.Add(clrid + "," + sizeid, dr["ID"]);
                }
                sizes.Clear();
                foreach (DataRow dr in ds.Tables[3].Rows)
                    sizes.Add(dr["SizeId"], dr["SizeFName"]);
                // Table 1 holds stock rows keyed by their first column (the SKU id). Hashtable.Add
                // throws on a repeated key, so that column must be unique.
                foreach (DataRow dr in ds.Tables[1].Rows)
                    ht.Add(dr[0], dr.ItemArray);
                // Table 2 must have at least one row: the style id and its display name.
                selStyleId = Func.ConvertInt(ds.Tables[2].Rows[0][0]);
                selStyleName = ds.Tables[2].Rows[0][1].ToString();
                if (B != null) {
                    Table t = FM.Tables[B.T.TableName.Replace("STYLE", "")];
                    // In style mode, the quantities already on the document are summed per SKU to
                    // prefill the input rows. For the retail-line table, rows with status 16 count
                    // as 1 each instead of their quantity.
                    if (IsStyleMode && t != null) {
                        if (t.ID == (int)CT.RETAILLINE) ds = DB.ExecuteDataSetStr(string.Format("select a.SkuId, sum(decode(status,16,1,a.QTY)) qty from TMPRETAILDT a, DefSku b where a.SkuId=b.ID and b.StyleId='{0}' and a.masterid='{1}' group by a.SkuId", selStyleId, B._PB._ItemId));
                        else ds = DB.ExecuteDataSetStr(string.Format("select a.SkuId, sum(a.{3}) qty from {0} a, DefSku b where a.SkuId=b.ID and b.StyleId='{1}' and a.masterid='{2}' group by a.SkuId", t.RealTable, selStyleId, B._PB._ItemId, t.ColQty));
                        foreach (DataRow dr in ds.Tables[0].Rows) qtys.Add(dr[0], dr[1]);
                        btContinue.Text = "连续编辑";
                        // Saving needs the parent to allow saving, the detail table to allow
                        // inserts and its quantity column to be editable.
                        canSave = B._PB.canSave && t.CanInsert;
                        if (!t.Columns[t.ColQty].IsModifyEdit) canSave = false;
                    }
                }
            }, () => {
                // canSave drives both the OK button and the barcode button; a style with no
                // colours leaves only the header row.
                btSku.Visible = btOK.Enabled = canSave;
                if (clrs.Count == 0) {
                    grid1.Rows = 1;
                    grid1.Cols = 3;
                    grid1.Refresh();
                } else {
                    LoadData(qtys, ht);
                    ShowInfo();
                }
            });
        }

        /// <summary>
        /// Rebuilds the whole grid for the loaded style. Columns: 0 hidden, 1 colour, 2 row label,
        /// 3 to 2+sizes for sizes, then the total. Rows: the header, five per colour, then the
        /// frozen totals row. With 2 colours and 3 sizes this gives 12 rows and 7 columns.
        /// </summary>
        private void LoadData(Hashtable qtys, Hashtable ht) {
            grid1.AutoRedraw = false;
            grid1.Rows = 1;
            grid1.Cols = 2 + 1;
            // Rows
            grid1.Rows = 1 + clrs.Count * 5;
            grid1.Rows = grid1.Rows + 1; // 合计
            grid1.FrozenBottomRows = 1;
            // Cols
            grid1.Cols = 3 + 1 + sizes.Count;
            grid1.Column(grid1.Cols - 1).Locked = true;
            grid1.Column(grid1.Cols - 1).Width = Func.Widths[2];
            // Colors
            grid1.Range(0, 1, 0, grid1.Cols - 1).ForeColor = Const.CHECKED;
            grid1.Range(0, grid1.Cols - 1, grid1.Rows - 1, grid1.Cols - 1).ForeColor = Const.CHECKED;
            grid1.Range(0, 1, grid1.Rows - 1, 1).ForeColor = Const.CHARGED;
            grid1.Cell(0, 2).ForeColor = Const.CHARGED;
            // Cells
            Cell cell = null;
            int visible = ShowStocks(true);
            // For each colour, the colour name cell is merged over its five rows. Rows 1 to 4 are
            // locked status rows with bit values 1, 2, 4 and 8, hidden when their bit is not in
            // the visible mask. Row 5 is the editable "输入量" row.
            for (int i = 0; i < clrs.Count; i++) {
                for (int j = 0; j < 5; j++) {
                    int lnRow = (i * 5) + j + 1;
                    if (j == 0) {
                        grid1.Range(lnRow, 1, lnRow + 4, 1).Merge();
                        grid1.Cell(lnRow, 1).Text = clrs[i].ToString();
                        grid1.Cell(lnRow, 1).WrapText = true;
                    }
                    if (j < 4) {
                        int value = Func.ConvertInt(Math.Pow(2, j));
                        grid1.Row(lnRow).Locked = true;
                        grid1.Cell(lnRow, 2).Text = StatusStock.GetText(value, false);
                        grid1.Row(lnRow).Visible = ((visible & value) > 0);
                    } else {
                        cell = grid1.Cell(lnRow, 2);
                        cell.Text = cell.Tag = "输入量";
                        cell.Alignment = AlignmentEnum.CenterRight;
                        cell.Mask = MaskEnum.Double;
                        grid1.Column(2).DecimalLength = ProtoLength;
                    }
                }
            }
            // Size headers break the line after each "]" so long names wrap, and the column width
            // grows with the precision.
            for (int i = 0; i < sizes.Count; i++) {
                cell = grid1.Cell(0, 3 + i);
                cell.WrapText = true;
                cell.Text = sizes[i].ToString().Replace("]", "]\r\n");
                cell.Alignment = AlignmentEnum.CenterRight;
                FlexCell.Column col = grid1.Column(3 + i);
                col.Width = (short)(Func.Widths[2] + ProtoLength * 5);
                col.Mask = MaskEnum.Double;
                col.DecimalLength = ProtoLength;
                col.FormatString = ProtoFormat;
            }
            for (int i = 0; i < clrs.Count; i++) {
                for (int j = 0; j < sizes.Count; j++) {
                    for (int k = 0; k < 5; k++) {
                        cell = grid1.Cell((i * 5) + k + 1, j + 3);
                        cell.Alignment = AlignmentEnum.CenterCenter;
                        string key = clrs.GetKey(i) + "," + sizes.GetKey(j);
                        object skuid = skus[key];
                        // Input cell: the Tag holds the SKU id that DoSkuAdd writes into the XML,
                        // and any existing document quantity is filled in. A combination without a
                        // SKU keeps the key as its Tag and is locked and greyed.
                        if (k == 4) {
                            if (skuid != null) {
                                cell.Tag = skuid.ToString();
                                if (qtys.ContainsKey(skuid)) cell.Text = Func.ConvertMoney(qtys[skuid]).ToString(ProtoFormat);
                            } else {
                                cell.Tag = key;
                                cell.Locked = true;
                                cell.BackColor = Const.CONTROL;
                            }
                        } else {
                            // Status cell: coloured by its status. Fields 1 to 4 of the stock row
                            // are the quantities for the four statuses; when the row is long
                            // enough, fields 5 to 8 are prices, shown as "qty/price" when not
                            // zero.
                            int value = Func.ConvertInt(Math.Pow(2, k));
                            cell.BackColor = Color.FromArgb(StatusStock[value].StatusColor);
                            if (skuid != null && ht.Count > 0) {
                                object[] rows = (object[])ht[skuid];
                                if (rows != null) {
                                    cell.Text = ShowQty(k, rows[k + 1]).ToString();
                                    cell.Text = cell.Text == "0" ? string.Empty : cell.Text;
                                    if (rows.Length > k + 1 + 4) {
                                        decimal price = Func.ConvertMoney(rows[k + 5], 0);
                                        if (price != 0) cell.Text = cell.Text + "/" + price.ToString(ProtoFormat);
                                    }
                                }
                            }
                        }
                    }
                }
                // Row totals for all five rows of the colour go into the last column, left blank
                // when zero.
                for (int k = 0; k < 5; k++) {
                    decimal lnQtySH = 0;
                    for (int j = 0; j < sizes.Count; j++)
                        lnQtySH += Func.ConvertMoney(grid1.Cell((i * 5) + k + 1, j + 3).Text, 0);
                    cell = grid1.Cell((i * 5) + k + 1, grid1.Cols - 1);
                    cell.Alignment = AlignmentEnum.CenterCenter;
                    if (lnQtySH != 0) cell.Text = lnQtySH.ToString(ProtoFormat);
                }
            }
            cell = grid1.Cell(0, grid1.Cols - 1);
            cell.Text = Func.StrConv("合计");
            cell.Alignment = AlignmentEnum.CenterRight;
            grid1.Column(grid1.Cols - 1).Width = (short)(Func.Widths[3] + ProtoLength * 5);
            cell = grid1.Cell(grid1.Rows - 1, 2);
            cell.Text = Func.StrConv("合计");
            cell.Alignment = AlignmentEnum.CenterRight;
            Range range = grid1.Range(grid1.Rows - 1, 1, grid1.Rows - 1, grid1.Cols - 1);
            range.Locked = true;
            range.Alignment = AlignmentEnum.CenterCenter;
            range.ForeColor = Color.Blue;
            grid1.AutoRedraw = true;
            grid1.Refresh();
            // Focus starts on the first colour's input row, on the label or the first size
            // depending on INPUTQTY.
            if (INPUTQTY) grid1.Cell(5, 2).SetFocus();
            else grid1.Cell(5, 3).SetFocus();
            grid1.Select();
            userWait1._active = grid1;
        }

        /// <summary>
        /// Lets the caller allow or block saving through the OK button, which DoSkuAdd checks
        /// first.
        /// </summary>
        public Boolean CanSave {
            get { return btOK.Enabled; }
            set { btOK.Enabled = value; }
        }
        /// <summary>
        /// Esc closes the form. Space or the keypad plus submits, unless the style box has focus,
        /// where those keys are used for typing.
        /// </summary>
        private void MatrixGrid_KeyUp(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.Escape) Close();
            else if (e.KeyCode == Keys.Space || e.KeyCode == Keys.Add) {
                if (!plStyle.Control.Focused)
                {
                    DoSkuAdd();
                }
            }
        }

        /// <summary>
        /// Dispatches toolbar clicks on the item name without its "bt" prefix; names that do not
        /// match a case are ignored.
        /// </summary>
        private void toolAct_ItemClicked(object sender, ToolStripItemClickedEventArgs e) {
            if (e.ClickedItem.Name.Length < 2) return;
            switch (e.ClickedItem.Name.Substring(2)) {
                case "Search":
                    DoSearch();
                    break;
                case "OK":
                    DoSkuAdd();
                    break;
                case "Close":
                    Close();
                    break;
                case "Continue":
                    btContinue.Checked = !btContinue.Checked;
                    btContinue.Image = btContinue.Checked ? global::Normetro.Frame.WinUI.Properties.Resources._checked : global::Normetro.Frame.WinUI.Properties.Resources._unchecked;
                    Const.CONTINUE = btContinue.Checked;
                    break;
                // Sets the global barcode-first flag and opens the parent's SKU input; B must not
                // be null here.
                case "Sku":
                    Const.SKUFIRST = true;
                    B.OpenMatrixSku();
                    break;
            }
        }

        /// <summary>
        /// Submits the input rows. The pending "输入量" value is applied first. Then each size cell
        /// becomes &lt;R&gt;&lt;S&gt;skuid&lt;/S&gt;&lt;Q&gt;qty&lt;/Q&gt;&lt;/R&gt; inside
        /// &lt;T&gt;. Nothing happens while OK is disabled or the grid has no colours or sizes.
        /// </summary>
        private void DoSkuAdd() {
            if (!btOK.Enabled) return;
            if (grid1 != null && grid1.ActiveCell != null)
                grid1_CellChange(grid1, new Grid.CellChangeEventArgs(grid1.ActiveCell.Row, grid1.ActiveCell.Col));
            Cell cell = null;
            StringBuilder sb = new StringBuilder();
            if (clrs.Count > 0 && sizes.Count > 0) {
                string xml = null;
                for (int i = 0; i < clrs.Count; i++) {
                    for (int j = 0; j < sizes.Count; j++) {
                        cell = grid1.Cell((i * 5) + 5, j + 3);
                        decimal data = Func.ConvertMoney(cell.Text, 0);
                        // Normally only non-zero quantities are sent; the retail table also sends
                        // cells that hold an explicit 0.
                        if (data != 0 || (B != null && B.T.ID == (int)CT.RETAIL && cell.Text.Length > 0)) // 追加单据允许0量
                            sb.AppendFormat("<R><S>{0}</S><Q>{1}</Q></R>", cell.Tag, Func.ConvertMoney(data, 0));
                    }
                }
                // An empty matrix is refused except in style mode, where sending no rows is
                // allowed.
                if (sb.Length == 0 && !IsStyleMode) {
                    ShowWarning("请输入数量！");
                    return;
                }
                xml = "<T>" + sb + "</T>";
                DataSet ds = Func.XML2DS(xml);
                if (B == null) { // 矩阵录入是弹出式菜单，无法返回新录入的Sku，仅返回XML即可
                    RESULT = ds;
                    DialogResult = DialogResult.OK;
                    Close();
                    return;
                }
                // If exactly one SKU was entered and the parent's OpenDisList handles it, the save
                // is skipped; a modal matrix returns Abort so the caller closes as well.
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count == 1) if (B.OpenDisList(Func.ConvertInt(ds.Tables[0].Rows[0][0]))) {
                        if (Modal) {
                            DialogResult = DialogResult.Abort; // 矩阵聚合规则，主对话框会关闭
                        }
                        return;
                    }
                string lsExecSaved = B._PB.ExecSaved();
                // Available is false while the price box is hidden. The price is formatted with
                // the invariant culture so the SQL always gets '.' as the decimal point.
                if (txFPrice.Available)
                {
                    if (!Func.IsDecimal(txFPrice.Text))
                    {
                        txFPrice.Focus();
                        txFPrice.SelectAll();
                        ShowWarning("请在价格栏输入数！");
                        return;
                    }
                    decimal fPrice = Func.ConvertMoney(txFPrice.Text);
                    lsExecSaved += string.Format("\r\nupdate {0} a set fprice={1} where masterid={2} and exists(select 1 from defsku b where b.styleid={3} and b.id=a.skuid);", B.T.RealTable.Replace("STYLE", ""), fPrice.ToString(System.Globalization.CultureInfo.InvariantCulture), B._PB._ItemId, selStyleId);
                }
                plStyle.Control.Focus();
                // The add statement is a template filled with the detail table, its saved-hook
                // SQL, the SKU and quantity columns, the style and the user, and it reads the XML
                // through a bind value. The returned id becomes the parent's selected row.
                userWait1.RunAync(() => {
                    string vars = "v_xml xmltype;v_id number(10);";
                    Table t = B.T;
                    string skuadd = B.IsSkuAdd2 ? TSQL.SKUADD2 : TSQL.SKUADD;
                    if (IsStyleMode) {
                        skuadd = TSQL.STYLEADD;
                        t = FM.Tables[B.T.TableName.Replace("STYLE", "")];
                    }
                    string exec = string.Format(skuadd, t.RealTable, CID, B._PB._ItemId, t.ExecSaved(1), t.ExecSaved(0), lsExecSaved,
                        t.ColSkuId, t.ColQty, selStyleId, UserId);
                    B.SelId = DB.ExecuteScalarSql(string.Format("DECLARE\r\n{0}\r\nBEGIN\r\n{1}\r\nEND;", vars, exec), xml);
                }, () => {
                    Func.Ding(true);
                    // Continuous mode clears the matrix and the style box for the next style and
                    // refreshes the parent if it is modal; otherwise the form closes with OK.
                    if (btContinue.Checked) {
                        clrs.Clear(); sizes.Clear(); skus.Clear();
                        grid1.Rows = 1;
                        grid1.Cols = 3;
                        plStyle.Control.Text = "";
                        if (Modal) B.DoSearch();
                    } else {
                        DialogResult = DialogResult.OK;
                        Close();
                    }
                });
            }
        }

        /// <summary>
        /// Formats stock quantity i (0 to 3) for display. Indexes 0 and 1 belong to the origin
        /// store and 2 and 3 to the destination. The value is passed through unchanged when both
        /// thresholds are 0.
        /// </summary>
        private object ShowQty(int i, object str) {
            if (P4080 != 0 || P4081 != 0) {
                decimal qty = Func.ConvertMoney(str, 0);
                // For example, with P4080 = 5 and an upper origin store, i = 0 shows "有" for 7 and
                // nothing for 3. When a negative threshold applies, the 0 returned is later
                // blanked by LoadData.
                if (ShowHave(i)) str = ShowHave(i, qty);
                else if (!ShowNull(i)) str = qty.ToString(ProtoFormat);
                else str = 0;
            }
            return str;
        }

        /// <summary>
        /// True when a positive threshold applies to the store behind index i: P4080 for upper
        /// stores, P4081 for visitable ones.
        /// </summary>
        private bool ShowHave(int i) {
            return i < 2 && (P4080 > 0 && OrigUpper || P4081 > 0 && OrigVisit) ||
                    i > 1 && (P4080 > 0 && DestUpper || P4081 > 0 && DestVisit);
        }

        /// <summary>
        /// Compares against P4080 when it is positive and the store is upper, otherwise against
        /// P4081 for a visitable store; the result is "有" when qty reaches the threshold and ""
        /// when it does not.
        /// </summary>
        private string ShowHave(int i, decimal qty) {
            if (P4080 > 0 && (i < 2 && OrigUpper || i > 1 && DestUpper)) return qty >= P4080 ? "有" : "";
            else if ((i < 2 && OrigVisit || i > 1 && DestVisit)) return qty >= P4081 ? "有" : "";
            return "";
        }

        /// <summary>
        /// True when a negative threshold applies to the store behind index i, which hides its
        /// figures.
        /// </summary>
        private bool ShowNull(int i) {
            return i < 2 && (P4080 < 0 && OrigUpper || P4081 < 0 && OrigVisit) ||
                    i > 1 && (P4080 < 0 && DestUpper || P4081 < 0 && DestVisit);
        }

        /// <summary>
        /// For super users, opens the edit form of the selected info page's Builder; report and
        /// procedure pages have no Builder and are skipped.
        /// </summary>
        private void tabInfo_DoubleClick(object sender, EventArgs e) {
            if (Func.IsSuper()) {
                TabControl tabInfo = (TabControl)sender;
                Builder b = tabInfo.SelectedTab.Tag as Builder;
                if (b == null) return;
                DataEdit dataedit = b.OpenEdit(550, b.T.ID);
                if (dataedit != null) dataedit.FormClosed += new FormClosedEventHandler(edit_FormClosed);
            }
        }

        private void edit_FormClosed(object sender, FormClosedEventArgs e) {
            DataEdit dataedit = (DataEdit)sender;
            // Removes the edited item's id from the parent's B.TS collection once its edit form
            // closes.
            B.TS.Remove(dataedit.ItemId);
        }
    }
}
