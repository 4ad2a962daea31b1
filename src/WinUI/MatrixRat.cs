/*
 * Runs a matrix entry form: a style is chosen, its colors and RatId entries are loaded from the
 * database, and quantities are typed into a color-by-RatId grid. DoSearch builds a PL/SQL block
 * from the style, origin and destination pickers and runs it asynchronously through userWait1. It
 * fills the clrs and sizes lists plus the stock and existing-quantity tables, then LoadData lays
 * them out as five grid rows per color. The keyboard handlers, the running totals and ShowRat all
 * rely on that five-row layout. DoSkuAdd turns the non-zero input cells into XML and saves them in
 * one SQL block, then either clears the grid for the next style or closes.
 */
using System;
using System.Data;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Collections;
using Normetro.Frame.Common;
using Normetro.Frame.WinUI.Properties;
using FlexCell;
namespace Normetro.Frame.WinUI
{
    /// <summary>
    /// Grid layout used by every method: row 0 is the header, and each color c takes rows c*5+1 to
    /// c*5+4 for the four locked stock-status rows and row c*5+5 for input. Column 0 is hidden,
    /// column 1 holds the color name, column 2 holds the status label or input placeholder, columns
    /// 3 to Cols-2 hold the RatId entries, and the last column holds totals.
    /// </summary>
    public class MatrixRat : FormBase
    {
        private System.Windows.Forms.Panel plChild;
        private UserWait userWait1;
        private System.Windows.Forms.Panel plTop;
        private ToolStrip toolAct;
        private ToolStripLabel lbRat;
        private ToolStripTextBox txRat;
        private ToolStripButton btRat;
        private ToolStripButton btSearch;
        private ToolStripButton btClose;
        private ToolStripButton btContinue;
        private ToolStripDropDownButton btOthers;
        /// <summary>
        /// Raw value read from the style picker; DoSearch returns early while it is empty.
        /// </summary>
        private string selStyle = "";
        /// <summary>
        /// Style name from the third result table; it prefixes the total shown in lbSum.
        /// </summary>
        private string selStyleName = "";
        private Grid grid1;
        private GroupBox gbMain;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton btOK;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripSeparator toolStripSeparator3;
        /// <summary>
        /// Starts true and is not changed in this class, so DoSearch always loads saved quantities
        /// and DoSkuAdd accepts an empty matrix.
        /// </summary>
        private bool IsStyleMode = true;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripLabel lbSum;
        /// <summary>
        /// Optional origin and destination pickers set by the caller; when one is null its stock
        /// menu items stay disabled and it is left out of the query block.
        /// </summary>
        public PanelEx Orig;
        public PanelEx Dest;
        private PanelEx plStyle;
        /// <summary>
        /// Preset style text; when set, OnLoad starts a timer that fills the picker and searches.
        /// </summary>
        public string Style;
        private int selStyleId;
        /// <summary>
        /// Ordered keyed lists of color ids and RatIds; an index here is the grid position, so
        /// 'clrs' index 2 maps to input row 15.
        /// </summary>
        private FixedList clrs;
        private FixedList sizes;
        /// <summary>
        /// System integers read in OnLoad; when both are zero ShowQty passes stock values through
        /// unchanged, while positive or negative values switch on the '有' display or the zero
        /// display.
        /// </summary>
        private int P4080, P4081;
        /// <summary>
        /// Derived in OnLoad from the picker's foreign table: Upper when the table is
        /// DEFSTOREUPPER, Visit when its name does not start with DEFSTOREMY.
        /// </summary>
        private bool OrigUpper;
        private bool OrigVisit;
        private bool DestUpper;
        private bool DestVisit;
        private Status StatusStock;
        private ToolStripSeparator toolStripSeparator6;
        private ToolStripButton btSku;
        private ToolStripSeparator toolStripSeparator5;
        public DataSet RESULT;
        public MatrixRat()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Layout: gbMain fills the form with the plTop toolbar docked on top and grid1 filling the
        /// rest, and userWait1 is a hidden overlay. Every toolbar button name starts with "bt",
        /// because toolAct_ItemClicked dispatches on the name after those two characters.
        /// </summary>
        private void InitializeComponent()
        {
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
            this.btRat = new System.Windows.Forms.ToolStripButton();
            this.lbRat = new System.Windows.Forms.ToolStripLabel();
            this.txRat = new System.Windows.Forms.ToolStripTextBox();
            this.btClose = new System.Windows.Forms.ToolStripButton();
            this.btOthers = new System.Windows.Forms.ToolStripDropDownButton();
            this.btContinue = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.lbSum = new System.Windows.Forms.ToolStripLabel();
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
            this.grid1.GridColor = System.Drawing.Color.FromArgb(192, 192, 192);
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
            new System.Windows.Forms.ToolStripSeparator(),
            this.lbRat,
            this.txRat,
            this.btRat,
            this.btOthers,
            this.toolStripSeparator6,
            this.btContinue,
            this.toolStripSeparator4,
            this.lbSum});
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
            // lbRat
            // 
            this.lbRat.AutoSize = true;
            this.lbRat.Name = "lbRat";
            this.lbRat.Text = "配码";
            // 
            // txRat
            // 
            this.txRat.AutoSize = false;
            this.txRat.Name = "txRat";
            this.txRat.Size = new System.Drawing.Size(60, 27);
            this.txRat.TextBoxTextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.txRat.Text = "";
            this.txRat.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txRat_KeyDown);
            // 
            // btRat
            // 
            this.btRat.AutoSize = false;
            this.btRat.Image = global::Normetro.Frame.WinUI.Properties.Resources._unchecked;
            this.btRat.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btRat.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btRat.Name = "btRat";
            this.btRat.Size = new System.Drawing.Size(70, 27);
            this.btRat.Text = "有库存";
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
            this.Text = "配码矩阵输入";
            this.gbMain.ResumeLayout(false);
            this.plTop.ResumeLayout(false);
            this.toolAct.ResumeLayout(false);
            this.toolAct.PerformLayout();
            this.ResumeLayout(false);

        }
        /// <summary>
        /// Builder creates grid1 and the column that drives the style picker, so it has to run
        /// before plStyle is built from its STYLEID column. The picker is docked left inside plTop,
        /// and pressing Enter in it runs DoSearch.
        /// </summary>
        public override void OnLoad()
        {
            Builder B = new Builder(this, (int)CT.MATRIXSQLSP);
            B.CreateGrid(false, grid1);
            Normetro.Frame.Common.Column C = B.T["STYLEID"];

            plStyle = new PanelEx(B, C);
            plStyle.GetEdit("");
            plStyle.Control.KeyUp += new KeyEventHandler(Search_KeyDown);
            plStyle.Dock = DockStyle.Left;
            plTop.Controls.Add(plStyle);

            StatusStock = FM.Statuses[(int)CS.IN];

            P4080 = FM.GetSysInt((int)CS.ORIGONLY);
            P4081 = FM.GetSysInt((int)CS.DESTONLY);

            clrs = new FixedList();
            sizes = new FixedList();

            string tab;
            // Each side sets its Upper and Visit flags only when its picker exists; otherwise they
            // stay false and ShowHave never reports '有' for that side.
            if (Orig != null)
            {
                tab = Orig.C.ForeignTable.TableName;
                OrigUpper = (tab == "DEFSTOREUPPER");
                OrigVisit = !tab.StartsWith("DEFSTOREMY");
            }
            if (Dest != null)
            {
                tab = Dest.C.ForeignTable.TableName;
                DestUpper = (tab == "DEFSTOREUPPER");
                DestVisit = !tab.StartsWith("DEFSTOREMY");
            }

            ToolStripMenuItem t;
            // One checkable menu item per stock status, in StatusStock order. ShowStocks later
            // uses each item's position as its bit index, so this order has to match the status
            // rows in LoadData. Items whose value is 2 or less need Orig, and the rest need Dest.
            foreach (StatusDt st in StatusStock.Children)
            {
                t = new ToolStripMenuItem(st.StatusName, Resources._unchecked, new EventHandler(others_Click));  
                t.ImageScaling = ToolStripItemImageScaling.None;
                t.Checked = (User.ShowStocks & st.StatusValue) > 0;
                t.Image = t.Checked ? Resources._checked : Resources._unchecked;
                t.Enabled = (st.StatusValue <= 2 ? Orig : Dest) != null;
                btOthers.DropDown.Items.Add(t);
            }

            // Before any search the grid is just the header row with the hidden key column, the
            // color column and the ratio column, and the first two columns are frozen.
            grid1.AllowUserSort = false;
            grid1.Locked = false;
            grid1.Column(0).Width = 0;
            grid1.Rows = 1;
            grid1.Cols = 3;
            grid1.Column(2).Locked = false;
            grid1.Column(1).Locked = true;
            grid1.FixedCols = 0;
            grid1.FrozenCols = 2;
            grid1.Row(0).Height = 36;
            grid1.Cell(0, 1).Text = "颜色";
            grid1.Cell(0, 2).Text = "配码";
            grid1.Column(1).Width = Func.Widths[0];
            grid1.Column(2).Width = Func.Widths[1];
            grid1.Cell(0, 2).Alignment = AlignmentEnum.RightCenter;
            grid1.CellChanging += new Grid.CellChangingEventHandler(grid1_CellChanging);
            grid1.KeyDown += new Grid.KeyDownEventHandler(grid1_KeyDown);
            grid1.CellChange += new Grid.CellChangeEventHandler(grid1_CellChange);

            plStyle.Control.Focus();
            KeyPreview = true;
            this.KeyUp += new KeyEventHandler(MatrixGrid_KeyUp);
            // Syncs the Continue toggle with the shared Const.CONTINUE flag by simulating a click,
            // which also updates its image.
            if (Const.CONTINUE && !btContinue.Checked) btContinue.PerformClick();

            // 预设样式
            if (!Func.IsNull(Style))
            {
                timer = new Timer(components);
                timer.Tick += new EventHandler(timer_Tick);
                timer.Interval = 10;
                timer.Enabled = true;
            }
        }

        private Timer timer;

        void timer_Tick(object sender, EventArgs e)
        {
            timer.Enabled = false;
            plStyle.Control.Text = Style;
            DoSearch();
        }

        /// <summary>
        /// Recomputes each color's input-row total in the last column and the grand total in lbSum.
        /// It returns early for the header and for the totals column, which this handler writes
        /// itself.
        /// </summary>
        void grid1_CellChanging(object Sender, Grid.CellChangingEventArgs e)
        {
            if (e.Row == 0) return;
            if (e.Col == grid1.Cols - 1) return;
            decimal q1 = 0, qR = 0;
            for (int r = 0; r < clrs.Count; r++)
            {
                // Input rows sit at r*5+5 and RatId cells run from column 3, so color 0 sums row
                // 5, columns 3 to 3+sizes.Count-1.
                for (int c = 0; c < this.sizes.Count; c++) q1 += Func.ConvertMoney(grid1.Cell(r * 5 + 5, c + 3).Text);
                if (q1 != 0) grid1.Cell(r * 5 + 5, grid1.Cols - 1).Text = q1.ToString(ProtoFormat);
                qR += q1;
                q1 = 0;
            }
            lbSum.Text = this.selStyleName + "\u3000合计：" + qR.ToString(ProtoFormat);
        }
        /// <summary>
        /// Works only on editable cells. Enter either moves to the next cell or submits, depending
        /// on the MATENTERMOVE system flag. Up and Down skip locked rows, which in practice jumps
        /// five rows between input rows. Left and Right use grid1_Move.
        /// </summary>
        void grid1_KeyDown(object Sender, KeyEventArgs e)
        {
            int r = grid1.ActiveCell.Row, c = grid1.ActiveCell.Col;
            if (!grid1.Row(r).Locked && !grid1.Column(c).Locked)
            {
                if (e.KeyCode == Keys.Return)
                {
                    if (FM.GetSysFlg((int)CS.MATENTERMOVE)) grid1_Move(true);
                    else DoSkuAdd();
                    e.Handled = true;
                }
                else if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down)
                {
                    bool down = e.KeyCode == Keys.Down;
                    while (true)
                    {
                        if (down) r++; else r--;
                        if (r < 1 || r > grid1.Rows - 1) break;
                        if (!grid1.Row(r).Locked && !grid1.Column(c).Locked)
                        {
                            grid1.Cell(r, c).SetFocus(); 
                            break;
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
        /// <summary>
        /// Moves across the RatId columns and wraps to the neighboring color's input row. For
        /// example, moving right from (5, Cols-2) lands on (10, 3). It stops without moving when
        /// the wrap passes the first or last color.
        /// </summary>
        void grid1_Move(bool right)
        {
            int r = grid1.ActiveCell.Row, c = grid1.ActiveCell.Col;
            while (true)
            {
                if (right) c++; else c--;
                if (c < 3)
                {
                    r -= 5;
                    c = grid1.Cols - 2;
                    if (r <= 0) return;
                }
                if (c > grid1.Cols - 2)
                {
                    r += 5;
                    c = 3;
                    if (r > grid1.Rows) return;
                }
                if (!grid1.Cell(r, c).Locked)
                {
                    grid1.Cell(r, c).SetFocus();
                    return;
                }
            }            
        }
        /// <summary>
        /// Typing a number into a color's '输入量' cell fills that quantity into every unlocked,
        /// editable cell to its right on the same row. The placeholder text is then restored so the
        /// cell is ready for the next fill.
        /// </summary>
        void grid1_CellChange(object Sender, Grid.CellChangeEventArgs e)
        {
            Cell C = grid1.Cell(e.Row, e.Col);
            if (C.Tag == "输入量" && Func.IsDecimal(C.Text))
            {
                decimal q1 = Func.ConvertMoney(C.Text);
                for (int c = e.Col + 1; c < grid1.Cols; c++)
                    if (!grid1.Cell(e.Row, c).Locked && !grid1.Column(c).Locked)
                    {
                        int r = 1;
                        if (r!=0)
                        grid1.Cell(e.Row, c).Text = (q1 * r).ToString();
                    }                
                C.Text = "输入量";
            }            
        }
        /// <summary>
        /// Toggles a stock status. User.ShowStocks keeps every checked item, even disabled ones,
        /// but row visibility uses only items that are both checked and enabled. For example, with
        /// items 0 and 2 active, show is 5, so rows 1 and 3 of each color are visible.
        /// </summary>
        void others_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem t = (ToolStripMenuItem)sender;
            t.Checked = !t.Checked;
            t.Image = t.Checked ? Resources._checked : Resources._unchecked;
            User.ShowStocks = ShowStocks(false);
            int show = ShowStocks(true);
            grid1.AutoRedraw = false;
            for (int r = 0; r < clrs.Count; r++)
            {
                for (int c = 0; c < 4; c++)
                    grid1.Row(r * 5 + c + 1).Visible = (show & (int)Math.Pow(2, c)) > 0;
            }
            grid1.AutoRedraw = true;
            grid1.Refresh();
        }
        /// <summary>
        /// Builds a bitmask from the dropdown items, with bit 2^position for each checked item;
        /// when enable is true, disabled items are left out. The foreach casts every dropdown item
        /// to ToolStripMenuItem.
        /// </summary>
        int ShowStocks(bool enable)
        {
            int show = 0, c = 0;
            foreach (ToolStripMenuItem t in btOthers.DropDown.Items)
            {
                if (t.Checked && !(enable && !t.Enabled))
                    show |= (int)(Math.Pow(2, c));
                c++;
            }
            return show;
        }
        void Search_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return) DoSearch();
        }
        /// <summary>
        /// Decimal places used by the quantity columns; the 0 and "0" defaults give whole numbers,
        /// and a subclass can override both.
        /// </summary>
        protected virtual int ProtoLength
        {
            get { return 0; }
        }
        protected virtual string ProtoFormat
        {
            get { return "0"; }
        }
        /// <summary>
        /// Collects the picker values as bind values and wraps each picker's replacement SQL in one
        /// PL/SQL block. Names of the form v_&lt;column&gt; are declared, and the Orig and Dest
        /// values are copied into p_orig and p_dest. Column names have ';' replaced by '_' so they
        /// form valid identifiers.
        /// </summary>
        public void DoSearch()// MatrixRat
        {
            selStyle = plStyle.GetEditVal();
            if (string.IsNullOrEmpty(selStyle)) return;
            FormMain.Instance.SetImage(selStyle, "STYLE");
            List<string> dec = new List<string>(new string[] { "p_orig number(10);", "p_dest number(10);" });
            List<string> exe = new List<string>();
            List<string> val = new List<string>();
            Hashtable qtys = new Hashtable();
            Hashtable ht = new Hashtable();
            clrs.Clear(); sizes.Clear();
            int i = 1;

            foreach (PanelEx p in new PanelEx[] { plStyle, Orig, Dest })
            {
                if (p == null) continue;
                Normetro.Frame.Common.Column C = p.C;
                string name = C.ColumnName.Replace(";", "_");
                dec.Add(string.Format("v_{0} number(10);", name));
                exe.Add(p.GetEditReplace(i++));
                if (p == Orig) exe.Add(string.Format("p_orig := v_{0};", name));
                else if (p == Dest) exe.Add(string.Format("p_dest := v_{0};", name));
                val.Add(p.GetEditVal());
            }
            bool canSave = true;
            // The first delegate runs the database work through userWait1. The second delegate
            // updates the controls once loading is finished, so grid changes stay out of the first
            // delegate.
            userWait1.RunAync(delegate //异步方法
            {
                DataSet DS = null;
                string S;
                // In the POLAR branch a scalar query returns "style,orig,dest,user" as one
                // comma-joined string, which is split into the arguments for GetMatrixRat. In the
                // other branch the block calls GetMatrixRat directly with three output cursors.
                // Both branches expect three tables back.
                if (Const.POLAR)
                {
                    exe.Add(":r_out := v_styleid||','||p_orig||','||p_dest||','||" + UserId + ";");
                    S = string.Format("DECLARE\r\n{0}\r\nBEGIN\r\n{1}\r\nEND;", Func.JoinX(dec), Func.JoinX(exe));
                    S = DB.ExecuteScalarSql(S, val.ToArray());
                    DS = DB.ExecuteDataSetMT("GetMatrixRat", 3, S.Split(','));
                }
                else
                {
                    exe.Add("GetMatrixRat(v_styleid,p_orig,p_dest," + UserId + ",:r_out1,:r_out2,:r_out3);");
                    S = string.Format("DECLARE\r\n{0}\r\nBEGIN\r\n{1}\r\nEND;", Func.JoinX(dec), Func.JoinX(exe));
                    DS = DB.ExecuteDataSetSqlMT(S, 3, val.ToArray());
                }
                DataRow R;
                object clrid, ratid;
                // Table 0 lists each color and RatId pair; duplicates are skipped, so each key
                // enters the lists once, in first-seen order.
                foreach (DataRow row in DS.Tables[0].Rows) //衣服各颜色
                {
                    R = row;
                    clrid = R["ClrId"]; ratid = R["RatId"];
                    if (!clrs.ContainsKey(clrid)) clrs.Add(clrid, R["ClrFName"]);
                    if (!sizes.ContainsKey(ratid)) sizes.Add(ratid, R["RatName"]);
                }

                // Table 1 rows are keyed by their first column and hold the whole row. LoadData
                // reads item r+1 for status row r.
                foreach (DataRow row in DS.Tables[1].Rows) //衣服各颜色的库存数,特殊数
                {
                    R = row;
                    ht.Add(R[0], R.ItemArray);
                }

                // Table 2 returns the resolved style id and name in its first row.
                selStyleId = Func.ConvertInt(DS.Tables[2].Rows[0][0]);
                selStyleName = DS.Tables[2].Rows[0][1].ToString();
                Table tab = FM.Tables[B.T.TableName.Replace("STYLE", "")];
                if (IsStyleMode)
                {
                    // Saved quantities are keyed by the string "styleid,clrid,ratid", for example
                    // "12,3,7", which matches the Tag LoadData gives each input cell. When no
                    // matching table is found, qtys stays empty and canSave stays true.
                    if (tab != null)
                    {
                        DS = DB.ExecuteDataSetStr(string.Format("select styleid||','||clrid||','||ratid, {3} qty from {0} where StyleId='{1}' and masterid='{2}'",
                            tab.RealTable, selStyleId, B._PB._ItemId, tab.ColQty));
                        foreach (DataRow row in DS.Tables[0].Rows) //衣服各颜色
                        {
                            R = row;
                            qtys.Add(R[0], R[1]);
                        }
                        btContinue.Text = "连续编辑";
                        canSave = B._PB.canSave && tab.CanInsert;
                    }
                }
            }, delegate // 加载完成
            {
                // btOK and btSku follow canSave. When the search finds no colors the grid goes
                // back to its empty header, and otherwise the RatId filter is reapplied after
                // loading.
                btSku.Visible = btOK.Enabled = canSave;
                if (clrs.Count == 0)
                {
                    grid1.Rows = 1;
                    grid1.Cols = 3;
                    grid1.Refresh();
                }
                else
                {
                    LoadData(qtys, ht);
                    if (txRat.Text != "" || btRat.Checked) ShowRat();
                }
            });
        }
        /// <summary>
        /// Shrinking the grid to 1x3 first clears the previous style before resizing to 1+colors*5
        /// rows and 4+RatIds columns.
        /// </summary>
        void LoadData(Hashtable qtys, Hashtable ht)
        {
            grid1.AutoRedraw = false;
            grid1.Rows = 1;
            grid1.Cols = 3;
            grid1.Rows = 1 + clrs.Count * 5;
            grid1.Cols = 4 + sizes.Count;
            grid1.Column(grid1.Cols - 1).Locked = true;
            
            grid1.Column(grid1.Cols - 1).Width = Func.Widths[2];
            grid1.Range(0, 1, 0, grid1.Cols - 1).ForeColor = Const.CHECKED;
            grid1.Range(0, grid1.Cols - 1, grid1.Rows - 1, grid1.Cols - 1).ForeColor = Const.CHECKED;
            grid1.Range(0, 1, grid1.Rows - 1, 1).ForeColor = Const.CHARGED;
            grid1.Cell(0, 2).ForeColor = Const.CHARGED;

            Cell C = null;

            int show = ShowStocks(true);

            for (int c = 0; c < clrs.Count; c++)
            {
                for (int s = 0; s < 5; s++)
                {
                    // Status rows are locked, labelled from StatusStock with bit 2^s, and shown
                    // only when that bit is in the active mask.
                    int r = c * 5 + s + 2 - 1;
                    if (s < 4)
                    {
                        int st = Func.ConvertInt(Math.Pow(2, s));
                        grid1.Row(r).Locked = true;
                        grid1.Cell(r, 2).Text = StatusStock.GetText(st, false);
                        grid1.Row(r).Visible = (show & st) > 0;
                    }
                    else
                    {
                        grid1.Cell(r, 1).Text = this.clrs[c].ToString();
                        C = grid1.Cell(r, 2);
                        C.Text = C.Tag = "输入量";
                        C.Alignment = AlignmentEnum.CenterCenter;
                        C.Mask = MaskEnum.CurrentMask;
                        grid1.Column(2).DecimalLength = ProtoLength;
                    }
                }
            }
            for (int c = 0; c < sizes.Count; c++)
            {
                C = grid1.Cell(0, 3 + c);
                C.WrapText = true;
                // Breaks the header after each ']' so long RatId names wrap within the column.
                C.Text = this.sizes[c].ToString().Replace("]", "]\r\n");
                C.Alignment = AlignmentEnum.CenterCenter;
                FlexCell.Column colx = grid1.Column(3 + c);
                
                // Column width grows with the decimal places; for example, ProtoLength 2 gives
                // Widths[2]+30.
                colx.Width = (short)(Func.Widths[2] + (short)(ProtoLength * 5 + 20));
                colx.Mask =MaskEnum.CurrentMask;
                colx.DecimalLength = ProtoLength;
                colx.FormatString = ProtoFormat;
            }
            
            for (int c = 0; c < clrs.Count; c++)
            {
                for (int s = 0; s < this.sizes.Count; s++)
                {
                    for (int r = 0; r < 5; r++)
                    {
                        C = grid1.Cell(c * 5 + r + 1, s + 3);
                        C.Alignment = AlignmentEnum.RightCenter;
                        string sz = clrs.GetKey(c) + "," + sizes.GetKey(s);
                        object P = selStyleId + "," + sz;
                        // The input row's Tag keeps the key DoSkuAdd splits later; its text is the
                        // saved quantity when one exists.
                        if (r == 4)
                        {
                            if (P != null) 
                            {
                                C.Tag = P.ToString();
                                if (qtys.ContainsKey(P)) C.Text = Func.ConvertMoney(qtys[P]).ToString(ProtoFormat);
                            }
                            else
                            {
                                C.Tag = sz;
                                C.Locked = true;
                                C.BackColor = Const.CONTROL;
                            }
                        }
                        else
                        {
                            // Status row r uses the color of status 2^r and takes its value from
                            // item r+1 of the stock row. ShowQty may turn it into '有' or 0, and a
                            // zero is shown as blank.
                            int st = Func.ConvertInt(Math.Pow(2, r));                            
                            C.BackColor = Color.FromArgb(StatusStock[st].StatusColor);
                            if (P != null && ht.Count > 0)
                            {
                                object[] o = (object[])ht[P];
                                if (o != null)
                                {
                                    C.Text = ShowQty(r, o[r + 1]).ToString();
                                    C.Text = C.Text == "0" ? string.Empty : C.Text;
                                }
                            }
                        }
                    }
                }
                // Fills the totals column for all five rows of this color; zero totals stay blank.
                for (int r = 0; r < 5; r++)
                {
                    decimal Qty = 0;
                    for (int s = 0; s < this.sizes.Count; s++) Qty += Func.ConvertMoney(grid1.Cell(c * 5 + r + 1, s + 3).Text);
                    C = grid1.Cell(c * 5 + r + 1, grid1.Cols - 1);
                    C.Alignment = AlignmentEnum.RightCenter;
                    if (Qty != 0) C.Text = Qty.ToString(ProtoFormat);
                }                
            }

            C = grid1.Cell(0, grid1.Cols - 1);
            C.Text = Func.StrConv("合计");
            C.Alignment = AlignmentEnum.CenterCenter;
            
            grid1.Column(grid1.Cols - 1).Width = (short)(Func.Widths[3] + (short)(ProtoLength * 5));
            
            grid1.AutoRedraw = true;
            grid1.Refresh();
            // Focus starts on the first color's input row at its first RatId column.
            grid1.Cell(5, 3).SetFocus();
            grid1.Select();
            userWait1._active = grid1;
        }        
        public bool CanSave
        {
            get
            {
                return this.btOK.Enabled;
            }
            set
            {
                this.btOK.Enabled = value;
            }
        }
        void MatrixGrid_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape) Close(); 
        }
        private void txRat_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                this.ShowRat();
            }
        }
        /// <summary>
        /// A RatId column stays visible when the filter text is empty or appears in its header.
        /// With btRat checked, the column also needs at least one non-blank stock cell across all
        /// colors, including status rows that are currently hidden.
        /// </summary>
        void ShowRat()
        {
            string S = txRat.Text.Trim();
            grid1.AutoRedraw = false;
            for (int c = 0; c < sizes.Count; c++)
            {
                Cell T = grid1.Cell(0, 3 + c);
                bool bl = (S == "" || T.Text.Contains(S));
                if (bl && btRat.Checked)
                {
                    bool hv = false;
                    for (int r = 0; r < clrs.Count; r++)
                    {
                        for (int s = 0; s < 4; s++)
                        {
                            T = grid1.Cell(r * 5 + s + 1, 3 + c);
                            if (T.Text != "")
                            {
                                hv = true;
                                break;
                            }
                        }
                        if (hv) break;                        
                    }
                    if(!hv) bl = false;
                }
                grid1.Column(3 + c).Visible = bl;
            }
            grid1.AutoRedraw = true;
            grid1.Refresh();
        }
        private void toolAct_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Dispatches on the item name without its "bt" prefix. Separators, labels and btOthers
            // match no case, so clicking them does nothing.
            switch (e.ClickedItem.Name.Substring(2))
            {
                case "Search":
                    DoSearch();
                    break;
                case "OK":
                    DoSkuAdd();
                    break;
                case "Close":
                    this.Close();
                    break;
                case "Continue":
                    btContinue.Checked = !btContinue.Checked;
                    btContinue.Image = btContinue.Checked ? Resources._checked : Resources._unchecked;
                    Const.CONTINUE = btContinue.Checked;
                    break;
                case "Rat":
                    btRat.Checked = !btRat.Checked;
                    btRat.Image = btRat.Checked ? Resources._checked : Resources._unchecked;
                    ShowRat();
                    break;
            }
        }
        /// <summary>
        /// Writes one &lt;R&gt; element per non-zero input cell, with the color and RatId taken
        /// from the cell Tag "style,clr,rat". For example, Tag "12,3,7" with quantity 4 gives
        /// &lt;R&gt;&lt;C&gt;3&lt;/C&gt;&lt;R&gt;7&lt;/R&gt;&lt;Q&gt;4&lt;/Q&gt;&lt;/R&gt;. The
        /// warning appears only when nothing was entered and style mode is off.
        /// </summary>
        void DoSkuAdd() //返回输出
        {
            Cell C = null;
            StringBuilder sb = new StringBuilder();
            if (clrs.Count > 0 && sizes.Count > 0)
            {
                for (int c = 0; c < clrs.Count; c++)
                {
                    for (int s = 0; s < this.sizes.Count; s++)
                    {
                        C = grid1.Cell(c * 5 + 5, s + 3);
                        decimal qty = Func.ConvertMoney(C.Text);
                        if (qty != 0)
                        {
                            string [] P = C.Tag.Split(',');
                            sb.AppendFormat("<R><C>{0}</C><R>{1}</R><Q>{2}</Q></R>", P[1], P[2], Func.ConvertMoney(qty));
                        }
                    }
                }

                if (sb.Length == 0 && !IsStyleMode)
                {
                    ShowWarning("请输入数量！");
                    return;
                }
                string xml = "<T>" + sb + "</T>";
                plStyle.Control.Focus();
                // RATSTYLEADD is filled with the target table, ids, save hooks, quantity column
                // and style id, and the XML is passed as the bind value. The scalar result becomes
                // B.SelId.
                userWait1.RunAync(delegate
                {
                    string X = "v_xml xmltype;v_id number(10);";
                    Table tab = B.T;
                    string S = TSQL.RATSTYLEADD;
                    S = string.Format(S, tab.RealTable, CID, B._PB._ItemId, tab.ExecSaved(1), tab.ExecSaved(0), B._PB.ExecSaved(), tab.ColQty, selStyleId);
                    B.SelId = DB.ExecuteScalarSql(string.Format("DECLARE\r\n{0}\r\nBEGIN\r\n{1}\r\nEND;", X, S), xml);
                }, delegate
                {
                    Func.Ding(true);
                    // In continue mode the lists, grid and picker text are cleared for the next
                    // style, and otherwise the form closes.
                    if (btContinue.Checked)
                    {
                        clrs.Clear();
                        sizes.Clear();
                        grid1.Rows = 1;
                        grid1.Cols = 3;
                        plStyle.Control.Text = "";
                    }
                    else Close();
                });
                
            }
        }
        /// <summary>
        /// Index i is the status row: 0 and 1 are origin stock and 2 and 3 are destination stock.
        /// It returns '有' or blank, a formatted number, or 0, which the caller shows as blank.
        /// </summary>
        object ShowQty(int i,object str)
        {
            if (P4080 != 0 || P4081 != 0)
            {
                decimal qty = Func.ConvertMoney(str);
                if (this.ShowHave(i))
                {
                    str = this.ShowHave(i, qty);
                }
                else if (!this.ShowNull(i))
                {
                    str = qty.ToString(ProtoFormat);
                }
                else str = 0;
            }
            return str;
        }
        bool ShowHave(int i) //获取是否显示“有”
        {
            return (i < 2 && ((P4080 > 0 && OrigUpper) || (P4081 > 0 && OrigVisit))) || (i > 1 && ((P4080 > 0 && DestUpper) || (P4081 > 0 && DestVisit)));
        }
        /// <summary>
        /// The P4080 threshold applies to an Upper side and P4081 to a Visit side, with Upper
        /// checked first. For example, with P4080 5 and Orig Upper, quantity 7 in row 0 gives '有'
        /// and 3 gives blank.
        /// </summary>
        string ShowHave(int i, decimal qty) //若该款色码数量不低于系统参数设置的数量，显示“有”
        {
            return (P4080 > 0 && (i < 2 && OrigUpper || i > 1 && DestUpper)) ? (qty >= P4080 ? "有" : "") :
                (i < 2 && OrigVisit || i > 1 && DestVisit) ? (qty >= P4081 ? "有" : "") : "";
        }
        /// <summary>
        /// Negative settings mean the value is shown as blank for that side rather than as a
        /// number.
        /// </summary>
        bool ShowNull(int i) //获取是否显示默认“0”
        {
            return (i < 2 && ((P4080 < 0 && OrigUpper) || (P4081 < 0 && OrigVisit))) || (i > 1 && ((P4080 < 0 && DestUpper) || (P4081 < 0 && DestVisit)));
        }
    }
}
