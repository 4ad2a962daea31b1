/*
 * A WinForms user control for allocating quantities (配货), and as a base class for return screens,
 * against order lines per style, colour and size. OnLoad sets the mode's labels and builds three
 * grids: a style list, a size matrix for one style, and a flat list of every order line. When the
 * search button switches to data mode, GetData runs the PROC stored procedure in the background
 * and keeps three tables. These are the styles (dtStyle), per-SKU stock and order rows (dtTable)
 * and per-order/style/colour rows (dtStyleClr). Fill then renders the active tab from them. Cell
 * edits and the auto/clear buttons change Qty in dtTable and refresh the running fee totals FDoc
 * and FDest, and OnSave writes every non-zero allocation back in one PL/SQL block.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Normetro.Frame.Common;
using FlexCell;
using Column = FlexCell.Column;
using ComboBox = System.Windows.Forms.ComboBox;
using System.Collections.Generic;

namespace Normetro.Frame.WinUI
{
    /// <summary>
    /// 配货/退货操作界面；配货/退货模式类型的基类 
    /// </summary>
    public class BusRation : UserBase, ISubItem
    {
        #region UI
        protected TabControl tabControl1;
        protected TabPage tabPage1;
        protected Panel panel1;
        protected Button btAuto;
        protected Panel tClear;
        protected Splitter splitter1;
        protected Panel plStyle;
        protected TextBox txStyle;
        protected Grid gridStyle2;
        protected Button btSearch;
        protected ComboBox cbSort;
        protected CheckBox chkQtyLeft;
        protected CheckBox chkQtyPre;
        protected CheckBox chCond;
        protected NumericUpDown nDec;
        protected Button btSave;
        protected TabPage tabPage2;
        protected Button btClear;
        protected Button btExport;
        protected Grid grid;
        protected Grid grid2;
        /// <summary>
        /// Scratch references shared by many methods; each method assigns them before use, so no
        /// value carries meaning between calls.
        /// </summary>
        protected Cell cell;
        protected Column column;
        protected Range range;
        /// <summary>
        /// Style rows. The code reads column 0 as the style id, columns 1-3 as the cells of the
        /// style list, and column 5 as a flag that picks the style's text colour. A "Load" column
        /// is added on first display.
        /// </summary>
        protected DataTable dtStyle;
        /// <summary>
        /// Detail rows. IsDoc 0 rows carry the quantity available for a SKU, and IsDoc 1 rows are
        /// order lines with QtyPre, QtyLeft, the allocated Qty, FPrice, FAmount, FDoc, FDest and
        /// FeeCanTake.
        /// </summary>
        protected DataTable dtTable;
        /// <summary>
        /// One row per order, style and colour, shown in the list tab when sizes are hidden;
        /// FillStyleClr rebuilds its Qty from dtTable.
        /// </summary>
        protected DataTable dtStyleClr;
        /// <summary>
        /// Style id opened in the matrix; 0 means no style is open, and FillData then empties the
        /// matrix.
        /// </summary>
        protected int selGuid;
        /// <summary>
        /// Running counts of colour blocks and order blocks written so far, read through CurRow to
        /// find the next free matrix row.
        /// </summary>
        protected int iClr;
        protected int iDoc;
        /// <summary>
        /// Sizes of the open style, keyed by SizeId and holding SizeCode, in display order; the
        /// size at index i sits in matrix column 5 + i.
        /// </summary>
        protected FixedList sizes;
        protected CheckBox chkZero;
        protected CheckBox chkStyleClr;
        /// <summary>
        /// Comma-separated sort columns in the same order as the cbSort items; SelSort reorders
        /// them.
        /// </summary>
        protected string sorts;
        protected string theme;
        protected string qtyPre;
        protected string qtyLeft;
        protected string qtyDest;
        /// <summary>
        /// When true, an allocation above the order's unallocated quantity is checked and painted
        /// as REQUIRED.
        /// </summary>
        protected bool rationType;
        protected short docWidth;
        protected string sortSql = "";
        /// <summary>
        /// Static, so the last sort choice is kept for later instances of this exact class;
        /// subclasses store theirs elsewhere.
        /// </summary>
        protected static int SORTINDEX;
        /// <summary>
        /// Defaults of 1 (ask before accepting) are replaced in OnLoad. ShowInfo reads 1 as ask, 2
        /// as warn, and any other value as accept silently.
        /// </summary>
        protected int sysTake = 1;
        protected int sysStock = 1;
        protected int sysLeft = 1;
        /// <summary>
        /// Cell colours in order: available-stock row, ordered row, unallocated/stock row,
        /// allocation row.
        /// </summary>
        protected Color[] clrs = new Color[4];
        protected string PROC = "BusRation_Get";
        private string selClr = "";
        /// <summary>
        /// List-grid column of 可配. The next columns are ordered (+1), unallocated (+2), allocation
        /// (+3), price (+4) and amount (+5).
        /// </summary>
        private int colQty = 7;
        /// <summary>
        /// Shows stock instead of unallocated in the matrix's second order row; GetData only sets
        /// it for the BusRation type itself.
        /// </summary>
        private bool showStock = false;
        private bool showFour = false;

        public BusRation()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the two tab pages and the button strip. panel1 is added to the control, not to a
        /// tab, and is anchored over the tab headers. btClear and btAuto share btAuto_Click, and
        /// AutoFill tells them apart by the sender button.
        /// </summary>
        protected void InitializeComponent()
        {
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.tClear = new System.Windows.Forms.Panel();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.plStyle = new System.Windows.Forms.Panel();
            this.txStyle = new System.Windows.Forms.TextBox();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btExport = new System.Windows.Forms.Button();
            this.btClear = new System.Windows.Forms.Button();
            this.btAuto = new System.Windows.Forms.Button();
            this.nDec = new System.Windows.Forms.NumericUpDown();
            this.chkStyleClr = new System.Windows.Forms.CheckBox();
            this.chkZero = new System.Windows.Forms.CheckBox();
            this.chCond = new System.Windows.Forms.CheckBox();
            this.chkQtyLeft = new System.Windows.Forms.CheckBox();
            this.chkQtyPre = new System.Windows.Forms.CheckBox();
            this.cbSort = new System.Windows.Forms.ComboBox();
            this.btSave = new System.Windows.Forms.Button();
            this.btSearch = new System.Windows.Forms.Button();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.plStyle.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nDec)).BeginInit();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Appearance = System.Windows.Forms.TabAppearance.FlatButtons;
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Font = new System.Drawing.Font("宋体", 11F);
            this.tabControl1.Location = new System.Drawing.Point(0, 4);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(937, 496);
            this.tabControl1.TabIndex = 0;
            this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.tClear);
            this.tabPage1.Controls.Add(this.splitter1);
            this.tabPage1.Controls.Add(this.plStyle);
            this.tabPage1.Font = new System.Drawing.Font("宋体", 9F);
            this.tabPage1.Location = new System.Drawing.Point(4, 24);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(929, 468);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "款号模式";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // tClear
            // 
            this.tClear.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tClear.Location = new System.Drawing.Point(156, 3);
            this.tClear.Name = "tClear";
            this.tClear.Size = new System.Drawing.Size(770, 462);
            this.tClear.TabIndex = 2;
            // 
            // splitter1
            // 
            this.splitter1.Location = new System.Drawing.Point(153, 3);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(3, 462);
            this.splitter1.TabIndex = 1;
            this.splitter1.TabStop = false;
            // 
            // plStyle
            // 
            this.plStyle.Controls.Add(this.txStyle);
            this.plStyle.Dock = System.Windows.Forms.DockStyle.Left;
            this.plStyle.Location = new System.Drawing.Point(3, 3);
            this.plStyle.Name = "plStyle";
            this.plStyle.Size = new System.Drawing.Size(150, 462);
            this.plStyle.TabIndex = 0;
            // 
            // txStyle
            // 
            this.txStyle.Dock = System.Windows.Forms.DockStyle.Top;
            this.txStyle.Location = new System.Drawing.Point(0, 441);
            this.txStyle.Name = "txStyle";
            this.txStyle.Size = new System.Drawing.Size(150, 21);
            this.txStyle.TabIndex = 0;
            this.txStyle.TextChanged += new System.EventHandler(this.txStyle_TextChanged);
            // 
            // tabPage2
            // 
            this.tabPage2.Location = new System.Drawing.Point(4, 24);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Size = new System.Drawing.Size(929, 468);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "订单模式";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.Controls.Add(this.btExport);
            this.panel1.Controls.Add(this.btClear);
            this.panel1.Controls.Add(this.btAuto);
            this.panel1.Controls.Add(this.nDec);
            this.panel1.Controls.Add(this.chkStyleClr);
            this.panel1.Controls.Add(this.chkZero);
            this.panel1.Controls.Add(this.chCond);
            this.panel1.Controls.Add(this.chkQtyLeft);
            this.panel1.Controls.Add(this.chkQtyPre);
            this.panel1.Controls.Add(this.cbSort);
            this.panel1.Controls.Add(this.btSearch);
            this.panel1.Location = new System.Drawing.Point(160, 5);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(777, 24);
            this.panel1.TabIndex = 2;
            // 
            // btExport
            // 
            this.btExport.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btExport.Dock = System.Windows.Forms.DockStyle.Left;
            this.btExport.Location = new System.Drawing.Point(636, 0);
            this.btExport.Name = "btExport";
            this.btExport.Size = new System.Drawing.Size(45, 24);
            this.btExport.TabIndex = 0;
            this.btExport.Text = "btExport";
            this.btExport.UseVisualStyleBackColor = true;
            this.btExport.Click += new System.EventHandler(this.btExport_Click);
            // 
            // btClear
            // 
            this.btClear.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btClear.Dock = System.Windows.Forms.DockStyle.Left;
            this.btClear.Location = new System.Drawing.Point(571, 0);
            this.btClear.Name = "btClear";
            this.btClear.Size = new System.Drawing.Size(70, 24);
            this.btClear.TabIndex = 0;
            this.btClear.Text = "btClear";
            this.btClear.UseVisualStyleBackColor = true;
            this.btClear.Click += new System.EventHandler(this.btAuto_Click);
            // 
            // btAuto
            // 
            this.btAuto.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btAuto.Dock = System.Windows.Forms.DockStyle.Left;
            this.btAuto.Location = new System.Drawing.Point(506, 0);
            this.btAuto.Name = "btAuto";
            this.btAuto.Size = new System.Drawing.Size(70, 24);
            this.btAuto.TabIndex = 0;
            this.btAuto.Text = "btAuto";
            this.btAuto.UseVisualStyleBackColor = true;
            this.btAuto.Click += new System.EventHandler(this.btAuto_Click);
            // 
            // nDec
            // 
            this.nDec.Dock = System.Windows.Forms.DockStyle.Left;
            this.nDec.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.nDec.Location = new System.Drawing.Point(466, 0);
            this.nDec.Maximum = new decimal(new int[] {
            4,
            0,
            0,
            0});
            this.nDec.Name = "nDec";
            this.nDec.Size = new System.Drawing.Size(40, 21);
            this.nDec.TabIndex = 3;
            this.nDec.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.nDec.ValueChanged += new System.EventHandler(this.nDec_ValueChanged);
            // 
            // chkStyleClr
            // 
            this.chkStyleClr.AutoSize = true;
            this.chkStyleClr.Checked = true;
            this.chkStyleClr.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkStyleClr.Dock = System.Windows.Forms.DockStyle.Left;
            this.chkStyleClr.Location = new System.Drawing.Point(394, 0);
            this.chkStyleClr.Name = "chkStyleClr";
            this.chkStyleClr.Size = new System.Drawing.Size(72, 24);
            this.chkStyleClr.TabIndex = 5;
            this.chkStyleClr.Text = "显示尺寸";
            this.chkStyleClr.UseVisualStyleBackColor = true;
            this.chkStyleClr.CheckedChanged += new System.EventHandler(this.chk_CheckedChanged);
            // 
            // chkZero
            // 
            this.chkZero.AutoSize = true;
            this.chkZero.Checked = true;
            this.chkZero.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkZero.Dock = System.Windows.Forms.DockStyle.Left;
            this.chkZero.Location = new System.Drawing.Point(322, 0);
            this.chkZero.Name = "chkZero";
            this.chkZero.Size = new System.Drawing.Size(72, 24);
            this.chkZero.TabIndex = 2;
            this.chkZero.Text = "显示零配";
            this.chkZero.UseVisualStyleBackColor = true;
            this.chkZero.CheckedChanged += new System.EventHandler(this.chk_CheckedChanged);
            // 
            // chCond
            // 
            this.chCond.AutoSize = true;
            this.chCond.Checked = true;
            this.chCond.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chCond.Dock = System.Windows.Forms.DockStyle.Left;
            this.chCond.Location = new System.Drawing.Point(250, 0);
            this.chCond.Name = "chCond";
            this.chCond.Size = new System.Drawing.Size(72, 24);
            this.chCond.TabIndex = 2;
            this.chCond.Text = "显示条件";
            this.chCond.UseVisualStyleBackColor = true;
            this.chCond.CheckedChanged += new System.EventHandler(this.chk_CheckedChanged);
            // 
            // chkQtyLeft
            // 
            this.chkQtyLeft.AutoSize = true;
            this.chkQtyLeft.Checked = true;
            this.chkQtyLeft.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkQtyLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.chkQtyLeft.Location = new System.Drawing.Point(235, 0);
            this.chkQtyLeft.Name = "chkQtyLeft";
            this.chkQtyLeft.Size = new System.Drawing.Size(15, 24);
            this.chkQtyLeft.TabIndex = 2;
            this.chkQtyLeft.UseVisualStyleBackColor = true;
            this.chkQtyLeft.CheckedChanged += new System.EventHandler(this.chk_CheckedChanged);
            // 
            // chkQtyPre
            // 
            this.chkQtyPre.AutoSize = true;
            this.chkQtyPre.Checked = true;
            this.chkQtyPre.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkQtyPre.Dock = System.Windows.Forms.DockStyle.Left;
            this.chkQtyPre.Location = new System.Drawing.Point(220, 0);
            this.chkQtyPre.Name = "chkQtyPre";
            this.chkQtyPre.Size = new System.Drawing.Size(15, 24);
            this.chkQtyPre.TabIndex = 2;
            this.chkQtyPre.UseVisualStyleBackColor = true;
            this.chkQtyPre.CheckedChanged += new System.EventHandler(this.chk_CheckedChanged);
            // 
            // cbSort
            // 
            this.cbSort.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cbSort.Dock = System.Windows.Forms.DockStyle.Left;
            this.cbSort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbSort.FormattingEnabled = true;
            this.cbSort.Items.AddRange(new object[] {
            "按可提货额排",
            "按收货店仓排",
            "按订单编号排",
            "按发货日期排"});
            this.cbSort.Location = new System.Drawing.Point(120, 0);
            this.cbSort.Name = "cbSort";
            this.cbSort.Size = new System.Drawing.Size(100, 20);
            this.cbSort.TabIndex = 1;
            this.cbSort.SelectedIndexChanged += new System.EventHandler(this.cbSort_SelectedIndexChanged);
            // 
            // btSave
            // 
            this.btSave.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btSave.Dock = System.Windows.Forms.DockStyle.Left;
            this.btSave.Location = new System.Drawing.Point(70, 0);
            this.btSave.Name = "btSave";
            this.btSave.Size = new System.Drawing.Size(50, 24);
            this.btSave.TabIndex = 0;
            this.btSave.Text = Const.Save;
            this.btSave.UseVisualStyleBackColor = true;
            this.btSave.Click += new System.EventHandler(this.btSave_Click);
            // 
            // btSearch
            // 
            this.btSearch.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btSearch.Dock = System.Windows.Forms.DockStyle.Left;
            this.btSearch.Location = new System.Drawing.Point(0, 0);
            this.btSearch.Name = "btSearch";
            this.btSearch.Size = new System.Drawing.Size(70, 24);
            this.btSearch.TabIndex = 0;
            this.btSearch.Text = "btSearch";
            this.btSearch.UseVisualStyleBackColor = true;
            this.btSearch.Click += new System.EventHandler(this.btSearch_Click);
            // 
            // BusRation
            // 
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.tabControl1);
            this.Name = "BusRation";
            this.Padding = new System.Windows.Forms.Padding(0, 4, 0, 0);
            this.Size = new System.Drawing.Size(937, 500);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.plStyle.ResumeLayout(false);
            this.plStyle.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nDec)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Quantity format, read once from the field configuration and cached in a static field
        /// shared by all instances; an empty custom format falls back to "0".
        /// </summary>
        protected string FormatString
        {
            get
            {
                if (FORMATSTRING == null)
                {
                    FORMATSTRING = FM.Tables[153][4929].CustomFormat;
                    if (Func.IsNull(FORMATSTRING)) FORMATSTRING = "0";
                }
                return FORMATSTRING;
            }
        }

        /// <summary>
        /// -1 marks the precision as not yet read; once read, the value is kept for every later
        /// instance.
        /// </summary>
        protected int DecimalLength
        {
            get
            {
                if (DECIMALLENGTH == -1) DECIMALLENGTH = FM.Tables[153][4929].Precision;
                return DECIMALLENGTH;
            }
        }

        protected static string FORMATSTRING = null;
        protected static int DECIMALLENGTH = -1;

        /// <summary>
        /// Sets the captions and behaviour of allocation mode; subclasses override it for their own
        /// mode. It must run before CreateGrid, which uses theme, qtyPre, qtyLeft and docWidth for
        /// the list headers.
        /// </summary>
        protected virtual void GetString()
        {
            sorts = "FeeCanTake Desc,Store,MasterId,DateOut";
            theme = "配货";
            qtyPre = "订货";
            qtyLeft = "未配";
            qtyDest = "库存";
            chkQtyPre.Text = "显示订货";
            chkQtyLeft.Text = "显示未配";
            rationType = true;
            docWidth = 110;
            // Setting the index raises cbSort_SelectedIndexChanged and so Fill; dtTable is still
            // null here, so that call only clears the grids.
            cbSort.SelectedIndex = SORTINDEX;
        }

        /// <summary>
        /// 具体到明细店铺的时候是否显示订货/未配 还是未配/订货 
        /// </summary>
        /// <param name="showFour"></param>
        protected virtual void ShowFour(bool showFour)
        {
            // These labels name the matrix rows, which in four-value mode hold two numbers each,
            // such as "QtyLeft/QtyPre". chk_CheckedChanged finds rows by comparing the first label
            // with part of a checkbox caption.
            if (showFour)
            {
                qtyPre = "未/订";
                qtyLeft = "销/存";
                qtyDest = "销/存";
            }
            else
            {
                qtyPre = "订货";
                qtyLeft = "未配";
                qtyDest = "库存";
            }
        }

        public override void OnLoad()
        {
            // GetString comes first because the button captions and the grids built below depend
            // on theme and the quantity labels.
            GetString();
            btAuto.Text = "智能" + theme;
            btClear.Text = "清除" + theme;
            btExport.Text = Const.Export;
            btSearch.Text = Const.Search;
            sysTake = FM.GetSysInt(4001);
            sysStock = FM.GetSysInt(4002);
            sysLeft = FM.GetSysInt(4003);
            int i = 0;
            // Status colours fill clrs in the order the status details are listed.
            foreach (StatusDt statusDt in Func.UI.FM.Statuses[57].StatusDts) clrs[i++] = Color.FromArgb(statusDt.StatusColor);
            // Clears the form's default button, so Enter reaches the grid's key handler, which
            // moves to the next editable cell.
            Form.AcceptButton = null;
            CreateGrid();
            ShowItems();
        }

        /// <summary>
        /// Tag holds a flag that flips on each click: true means condition mode, false means data
        /// mode. In condition mode every other button strip control is disabled. When leaving
        /// condition mode, the refresh is passed as a delegate to DoSave instead of being run
        /// directly.
        /// </summary>
        private void btSearch_Click(object sender, EventArgs e)
        {
            bool flag = !Func.ConvertFlg(btSearch.Tag);
            btSearch.Tag = flag;
            if (!flag)
            {
                DataEdit.B.DoSave(delegate
                {
                    foreach (Control control in panel1.Controls) if (!control.Equals(btSearch)) control.Enabled = !flag;
                    ShowItems();
                });
            }
            else
            {
                foreach (Control control in panel1.Controls) if (!control.Equals(btSearch)) control.Enabled = !flag;
                ShowItems();
            }
        }

        private void ShowItems()
        {
            ShowItems(true);
        }

        /// <summary>
        /// In condition mode (flag true) the caption reads 查询, and the editable condition panels
        /// allowed to change are enabled unless marked ProcAlways. The builder's top and bottom
        /// panels stay visible in condition mode, or whenever chCond is checked. With changeStyle,
        /// data mode loads fresh data and condition mode clears it. chCond toggles pass false so
        /// that only the layout changes.
        /// </summary>
        private void ShowItems(bool changeStyle)
        {
            try
            {
                Builder builder = DataEdit.B;
                bool flag = Func.ConvertFlg(btSearch.Tag);
                btSearch.Text = flag ? "查询" : "重新查询";
                foreach (PanelEx ex in builder._editPanels) if (ex.C.HasPermis(PermisType.ModifyDisp))
                {
                    if (!ex.C.ProcAlways) ex.Control.Enabled = flag;
                }
                builder._plTop.Visible = builder._plBtm.Visible = flag || chCond.Checked;
                if (builder._plTop.Visible)
                {
                    // With the condition panels showing, the control docks to the top at a fixed
                    // height instead of filling the form.
                    Dock = DockStyle.Top;
                    AutoSize = false;
                    Height = builder.T.SubItem.ColWidth;
                }
                else Dock = DockStyle.Fill;
                if (changeStyle)
                {
                    if (!flag) GetData(); else ClearData();
                }
            }
            catch (Exception ex)
            {
                Form.ShowWarning(ex);
            }
        }

        /// <summary>
        /// Builds the style list, the size matrix and the order list. Matrix columns 1-4 are
        /// colour, receiver, order and row label, and FillData adds size, total, price and amount
        /// columns from column 5.
        /// </summary>
        protected virtual void CreateGrid()
        {

            Builder builder = new Builder();
            // Style list: hidden-width column 0 holds the style id, and the last row is a frozen
            // total row written by FilleStyle.
            gridStyle2 = builder.CreateGrid(true, new Grid());
            gridStyle2.MultiSelect = false;
            gridStyle2.AllowUserSort = false;
            gridStyle2.Locked = true;
            gridStyle2.Click += new Grid.ClickEventHandler(gridStyle_Click);
            gridStyle2.EnterRow += new Grid.EnterRowEventHandler(gridStyle2_EnterRow);
            gridStyle2.Dock = DockStyle.Fill;
            gridStyle2.Column(0).Width = 40;
            gridStyle2.Rows = 1;
            gridStyle2.Cols = 4;
            gridStyle2.FixedCols = 1;
            gridStyle2.FrozenBottomRows = 1;
            gridStyle2.Cell(0, 1).Text = "款号";
            gridStyle2.Cell(0, 2).Text = "品名";
            gridStyle2.Cell(0, 3).Text = "标准价";
            gridStyle2.Column(1).Width = 120;
            gridStyle2.Column(2).Width = 120;
            gridStyle2.Column(3).Width = 80;
            gridStyle2.Column(1).Locked = true;
            gridStyle2.Column(2).Locked = true;
            gridStyle2.Column(3).Locked = true;
            gridStyle2.Column(3).Alignment = AlignmentEnum.RightCenter;
            gridStyle2.Column(3).FormatString = "0.00";
            gridStyle2.ScrollBars = ScrollBarsEnum.Both;
            plStyle.Controls.Add(gridStyle2);
            plStyle.Controls.Add(txStyle);

            grid = builder.CreateGrid(false, new Grid());
            grid.Name = "Matrix";
            grid.Dock = DockStyle.Fill;
            grid.Locked = false;
            grid.AllowUserSort = false;
            grid.Column(0).Width = 0;
            grid.Rows = 1;
            grid.Cols = 5;
            grid.Row(0).Height = 30;
            string[] titles = new string[] { "颜色", "收货方", "订单", "尺寸" };
            short[] widths = new short[] { Func.Widths[0], 120, docWidth, 50 };
            for (int i = 0; i < 4; i++)
            {
                grid.Cell(0, i + 1).Text = titles[i];
                grid.Column(i + 1).Width = widths[i];
            }
            grid.Column(4).Alignment = AlignmentEnum.LeftCenter;
            grid.Column(4).Locked = true;
            grid.FixedCols = 0;
            // Keeps colour, receiver, order and row label in view while the size columns scroll.
            grid.FrozenCols = 4;
            grid.CellChange += new Grid.CellChangeEventHandler(grid_CellChange);
            grid.KeyDown += new Grid.KeyDownEventHandler(grid_KeyDown);
            grid.DoubleClick += new Grid.DoubleClickEventHandler(grid_DoubleClick);
            grid.Scroll += new Grid.ScrollEventHandler(grid_Scroll);
            grid.EnterRow += new Grid.EnterRowEventHandler(grid_EnterRow);
            tClear.Controls.Add(grid);

            grid2 = builder.CreateGrid(false, new Grid());
            grid2.Name = "List";
            grid2.Dock = DockStyle.Fill;
            grid2.Locked = false;
            grid2.AllowUserSort = false;
            grid2.Column(0).Width = 0;
            grid2.Rows = 1;
            grid2.Cols = 13;
            titles = new string[] { "", "收货方", "订单", "款号", "颜色", "尺寸", "可配", qtyPre, qtyLeft, theme, "单价", "金额"  };
            widths = new short[] { 0, 120, docWidth, 100, 80, 60, 60, 60, 60, 60, 80, 90 };
            // i runs 0-11 for columns 1-12. Columns 7-10 (i 6-9) are right-aligned quantities, and
            // columns 11-12 (i 10-11) use the money Format. For example, i = 9 is column 10, the
            // allocation column titled with theme.
            for (int i = 0; i < grid2.Cols - 1; i++)
            {
                grid2.Cell(0, i + 1).Text = titles[i];
                column = grid2.Column(i + 1);
                column.Width = widths[i];
                if (i > 5)
                {
                    column.Alignment = AlignmentEnum.RightCenter;
                    if (i < colQty + 3)
                    {
                        column.FormatString = FormatString;
                        column.DecimalLength = DecimalLength;
                        column.Mask = MaskEnum.Numeric;
                    }
                }
                if (i >= colQty + 3)
                {
                    column.Mask = MaskEnum.Numeric;
                    column.FormatString = Format;
                }
            }
            // Only the allocation column is editable; its header is painted blue to mark it.
            grid2.Column(colQty + 3).Locked = false;
            grid2.Cell(0, colQty + 3).ForeColor = Color.Blue;
            grid2.FixedCols = 0;
            grid2.FrozenCols = 6;
            grid2.CellChange += new Grid.CellChangeEventHandler(grid_CellChange);
            grid2.DoubleClick += new Grid.DoubleClickEventHandler(grid_DoubleClick);
            grid2.EnterRow += new Grid.EnterRowEventHandler(grid2_EnterRow);
            tabPage2.Controls.Add(grid2);
        }

        /// <summary>
        /// Scrolling and row entry both refresh row 1 (剩余) for the colour block that is in view.
        /// </summary>
        private void grid_Scroll(object Sender, EventArgs e)
        {
            ShowTop(grid.TopRow);
        }

        private void grid_EnterRow(object Sender, Grid.EnterRowEventArgs e)
        {
            ShowTop(e.Row);
        }

        /// <summary>
        /// Walks up from the given row to the nearest row with a colour in column 1, which is the
        /// first row of each colour block. Only when that colour differs from selClr, or row 1 is
        /// still blank, does it write the colour into row 1 and recompute the remaining quantities.
        /// </summary>
        private void ShowTop(int row)
        {
            try
            {
                for (int i = row; i > 0; i--)
                {
                    string clr = grid.Cell(i, 1).Text;
                    if (!Func.IsNull(clr))
                    {
                        if (!clr.Equals(selClr) || Func.IsNull(grid.Cell(1, 1).Text))
                        {
                            selClr = clr;
                            grid.Cell(1, 1).Text = selClr;
                            ShowTop();
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Form.ShowWarning(ex);
            }
        }

        /// <summary>
        /// For each size, takes the SKU of the selected style, colour and size from the available
        /// rows, then subtracts the quantity already allocated on order rows from the available
        /// quantity. For example, 20 available with allocations of 5 and 3 leaves 12. The sum over
        /// all sizes goes in the column after the last size.
        /// </summary>
        private void ShowTop()
        {
            if (Func.IsNull(selClr)) return;
            int iTotal = 0;
            for (int size = 0; size < sizes.Count; size++)
            {
                int sizeId = Func.ConvertInt(sizes.Keys[size]);
                int sku = Func.ConvertInt(dtTable.Compute("max(SkuId)", "IsDoc=0 and StyleID=" + selGuid + "  and SizeId=" + sizeId + " and Clr='" + selClr + "'"));
                int total = Func.ConvertInt(dtTable.Compute("Sum(QtyCan)", "IsDoc=0 and SkuId=" + sku));
                total -= Func.ConvertInt(dtTable.Compute("Sum(Qty)", "IsDoc=1 and SkuId=" + sku));
                Cell cell = grid.Cell(1, 5 + size);
                iTotal += total;
                cell.Text = total.ToString();
            }
            grid.Cell(1, 5 + sizes.Count).Text = iTotal.ToString();
        }

        private void gridStyle2_EnterRow(object Sender, Grid.EnterRowEventArgs e)
        {
            int iRow = gridStyle2.ActiveCell.Row;
            // The style is looked up by the style id in column 0, as the list may be filtered. The
            // footer total row has none and is skipped.
            if (iRow > 0)
            {
                DataRow[] drs = dtStyle.Select("STYLEID=" + Func.ConvertInt(gridStyle2.Cell(iRow, 0).Text));
                if (drs.Length > 0) FormMain.Instance.SetImage(drs[0]);
            }
        }

        /// <summary>
        /// head is the first editable column, and foot counts back from Cols to the last column
        /// visited. The handler acts only when the active cell's row and column are unlocked. Up
        /// and Down jump to the next unlocked cell in the same column and skip locked rows. Left,
        /// Right and Enter go through Grid_Move.
        /// </summary>
        public static void Grid_KeyDown(Grid grid, KeyEventArgs e, int head, int foot)
        {
            int iRow = grid.ActiveCell.Row;
            int iCol = grid.ActiveCell.Col;
            if (!grid.Row(iRow).Locked && !grid.Column(iCol).Locked)
            {
                if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down)
                {
                    bool down = e.KeyCode == Keys.Down;
                    while (true)
                    {
                        if (down) iRow++;
                        else iRow--;
                        // Stops at the header row and at the last row, leaving focus where it was.
                        if (iRow < 1 || iRow > grid.Rows - 1) break;
                        if (!grid.Row(iRow).Locked && !grid.Column(iCol).Locked && !grid.Cell(iRow, iCol).Locked)
                        {
                            grid.Cell(iRow, iCol).SetFocus();
                            break;
                        }
                    }
                    e.Handled = true;
                }
                else if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right)
                {
                    Grid_Move(grid, e.KeyCode == Keys.Right, head, foot);
                    e.Handled = true;
                }
                else if (e.KeyCode == Keys.Enter)
                {
                    Grid_Move(grid, true, head, foot);
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Steps one column at a time, wrapping to the last visited column of the previous row or
        /// to the head of the next row, until it reaches a cell that is unlocked at row, column and
        /// cell level. Past the first or last row it returns and focus stays put. For example, with
        /// 3 sizes the matrix has 11 columns, so head 5 and foot 3 visit columns 5-8. Column 8, the
        /// locked total, is skipped.
        /// </summary>
        private static void Grid_Move(Grid grid, bool right, int head, int foot)
        {
            int iRow = grid.ActiveCell.Row;
            int iCol = grid.ActiveCell.Col;
            while (true)
            {
                if (right) iCol++;
                else iCol--;
                if (iCol < head)
                {
                    iRow--;
                    iCol = grid.Cols - foot;
                    if (iRow <= 0) return;
                }
                if (iCol > grid.Cols - foot)
                {
                    iRow++;
                    iCol = head;
                    if (iRow >= grid.Rows) return;
                }
                if (!grid.Row(iRow).Locked && !grid.Column(iCol).Locked && !grid.Cell(iRow, iCol).Locked)
                {
                    grid.Cell(iRow, iCol).SetFocus();
                    return;
                }
            }
        }

        private void grid_KeyDown(object Sender, KeyEventArgs e)
        {
            // In the matrix, column 5 is the first size column, and foot 3 ends the walk at the
            // size-total column.
            Grid_KeyDown(grid, e, 5, 3);
        }

        /// <summary>
        /// Column 4 of the list holds the style code, so the picture is looked up by code rather
        /// than by id. Any exception is swallowed, so entering a row never shows a message.
        /// </summary>
        private void grid2_EnterRow(object Sender, Grid.EnterRowEventArgs e)
        {
            try
            {
                if (grid2.ActiveCell.Col == 4 && grid2.ActiveCell.Row > 0)
                {
                    DataRow[] dr = dtStyle.Select("Style='" + grid2.ActiveCell.Text + "'");
                    if (dr.Length > 0) FormMain.Instance.SetImage(dr[0]);
                }
            }
            catch { }
        }

        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            Fill();
        }

        /// <summary>
        /// A null dtTable means nothing has been loaded, or the data was cleared, so the grids are
        /// emptied instead. Otherwise tab 0 renders the matrix and tab 1 the list.
        /// </summary>
        private void Fill()
        {
            try
            {
                if (dtTable == null)
                {
                    ClearData();
                    return;
                }
                if (tabControl1.SelectedIndex == 0) FillData();
                else FillData2();
            }
            catch (Exception ex)
            {
                Form.ShowWarning(ex);
            }
        }

        /// <summary>
        /// Writes a subtotal row. A non-empty dest is an order id: the label spans columns 4-6 and
        /// the sums cover that order. An empty dest gives the grand total over all order rows,
        /// labelled from column 2. The allocation cell is locked, and CountList depends on that to
        /// find subtotal rows below an edited line.
        /// </summary>
        private void Compute2(int row, string dest)
        {
            int column = dest.Length > 0 ? 4 : 2;
            string filter = dest.Length > 0 ? "BespeakId=" + Func.Quot(dest) : "IsDoc='1'";
            grid2.Range(row, column, row, 6).Merge();
            grid2.Cell(row, column).Text = "合 计";
            grid2.Cell(row, column).Alignment = AlignmentEnum.LeftCenter;
            grid2.Cell(row, colQty).Text = dtTable.Compute("Sum(QtyCan)", filter).ToString();
            grid2.Cell(row, colQty + 1).Text = dtTable.Compute("Sum(QtyPre)", filter).ToString();
            grid2.Cell(row, colQty + 2).Text = dtTable.Compute("Sum(QtyLeft)", filter).ToString();
            grid2.Cell(row, colQty + 3).Text = dtTable.Compute("Sum(Qty)", filter).ToString();
            grid2.Cell(row, colQty + 3).Locked = true;
            grid2.Cell(row, colQty + 5).Text = dtTable.Compute("Sum(FAmount)", filter).ToString();
            grid2.Range(row, column, row, colQty + 5).FontBold = true;
        }

        private void FillData2()
        {
            // The sort is kept in sortSql for AutoFill, preferring SizeCol when the result has it.
            sortSql = dtTable.Columns.Contains("SizeCol") ? "SizeCol" : "SizeCode";
            sortSql = "IsDoc," + SelSort + ",Style,Clr," + sortSql;
            // With sizes hidden, the per-colour rows are listed and their allocation column is
            // locked after filling.
            DataTable dt = chkStyleClr.Checked ? dtTable : dtStyleClr;
            // An empty source returns before the grid is touched, so the previous contents remain.
            if (dt.Rows.Count == 0) return;
            DataRow[] dataRows = dt.Select("IsDoc='1'", "IsDoc," + SelSort + ",Style,Clr,SizeCode");
            grid2.AutoRedraw = false;
            grid2.Rows = 1;
            grid2.Cols = 13;
            // Two rows per line is room to spare for the subtotal rows; the count is trimmed after
            // the loop.
            grid2.Rows = dataRows.Length * 2 + 2;
            for (int c = 1; c < grid2.Cols; c++) grid2.Column(c).Locked = false;
            int iRow = 0;
            string dest = "";
            string bespeak = "";
            string style = "";
            string clr = "";
            foreach (DataRow dataRow in dataRows)
            {
                iRow++;
                string curDest = dataRow["Dest"].ToString();
                // On a change of receiver, the open order is closed with its subtotal, and the
                // receiver is written. Order, style and colour are reset so that all three are
                // written again. For example, rows A/o1, A/o1, A/o2, B/o3 produce o1 lines at rows
                // 1-2, an o1 subtotal at 3, o2 at 4, its subtotal at 5, and B with o3 at 6.
                if (!dest.Equals(curDest))
                {
                    if (bespeak.Length > 0)
                    {
                        Compute2(iRow, bespeak);
                        iRow++;
                    }
                    dest = curDest;
                    cell = grid2.Cell(iRow, 2);
                    SetText(cell, dataRow, true);
                    cell.Tag = dest;
                    bespeak = clr = style = "";
                }
                string curBespeak = dataRow["BespeakId"].ToString();
                if (!bespeak.Equals(curBespeak))
                {
                    if (bespeak.Length > 0)
                    {
                        Compute2(iRow, bespeak);
                        iRow++;
                    }
                    bespeak = curBespeak;
                    cell = grid2.Cell(iRow, 3);
                    SetText(cell, dataRow, false);
                    cell.Tag = bespeak;
                    style = clr = "";
                }
                string curStyle = dataRow["Style"].ToString();
                if (!style.Equals(curStyle))
                {
                    style = curStyle;
                    grid2.Cell(iRow, 4).Text = curStyle;
                    clr = "";
                }
                string curClr = dataRow["Clr"].ToString();
                if (!clr.Equals(curClr))
                {
                    clr = curClr;
                    grid2.Cell(iRow, 5).Text = curClr;
                    // A tag of "order,style,colour" lets a double-click on this cell auto-fill
                    // only that colour of that order.
                    grid2.Cell(iRow, 5).Tag = bespeak + "," + curStyle + "," + curClr;
                }
                grid2.Cell(iRow, 6).Text = dataRow["SizeCode"].ToString();
                grid2.Cell(iRow, colQty).Text = dataRow["QtyCan"].ToString();
                grid2.Cell(iRow, colQty + 1).Text = dataRow["QtyPre"].ToString();
                grid2.Cell(iRow, colQty + 2).Text = dataRow["QtyLeft"].ToString();
                cell = grid2.Cell(iRow, colQty + 3);
                decimal qty = Func.ConvertMoney(dataRow["Qty"]);
                cell.Text = qty.Equals(0) ? "" : qty.ToString();
                // The IDs value is what grid_CellChange splits by comma into SKU, order, a
                // receiver key and buyer.
                cell.Tag = dataRow["IDs"].ToString();
                // Zero lines are shown only while chkZero is checked.
                grid2.Row(iRow).Visible = !Func.IsZero(dataRow["Qty"]) || chkZero.Checked;
                grid2.Cell(iRow, colQty + 4).Text = dataRow["FPrice"].ToString();
                grid2.Cell(iRow, colQty + 5).Text = dataRow["FAmount"].ToString();
            }
            iRow++;
            // Closes the last order, then writes the grand total on the final row, which stays
            // frozen at the bottom.
            Compute2(iRow, bespeak);
            int i2 = iRow + 1;
            grid2.Rows = i2 + 1;
            Compute2(i2, "");
            grid2.FrozenBottomRows = 1;
            MergeRow(grid2);
            // Every column is locked except the one titled with theme, the only editable quantity.
            for (int c = 1; c < grid2.Cols; c++) if (!grid2.Cell(0, c).Text.Equals(theme)) grid2.Column(c).Locked = true;
            grid2.Column(colQty + 4).FormatString = grid2.Column(colQty + 5).FormatString = Format;
            grid2.Column(colQty + 3).Locked = !chkStyleClr.Checked;
            grid2.Refresh();
            grid2.AutoRedraw = true;
        }

        /// <summary>
        /// For each of columns 1-5, remembers the last row that had text or was already merged.
        /// When a later row in that column has text, the blank rows in between are merged into that
        /// block. This makes receiver, order, style, colour and size cells span their groups.
        /// </summary>
        private void MergeRow(Grid grid)
        {
            int[] ls = new int[5];
            string[] ss = new string[] { "", "", "", "", "" };
            for (int r = 1; r < grid.Rows; r++)
            {
                for (int c = 0; c < ls.Length; c++)
                {
                    cell = grid.Cell(r, c + 1);
                    if (cell.Text.Length > 0 || cell.MergeCell)
                    {
                        if (ls[c] > 0)
                        {
                            grid.Range(ls[c], c + 1, r - 1, c + 1).Merge();
                        }
                        ls[c] = r;
                        ss[c] = cell.Text;
                    }
                }
            }
        }

        /// <summary>
        /// 具体取数据
        /// </summary>
        /// <param name="styleid"></param>
        /// <param name="After"></param>
        private void GetData(int styleid, EventHandler After)
        {
            Builder builder = DataEdit.B;
            Table table = builder.T;
            string orig = builder.GetPanelVal("Orig");
            string dests = builder.GetPanelVal("Dests");
            string bespeaktypeId = builder.GetPanelVal("BespeakTypeId");
            string styleIds = builder.GetPanelVal("StyleIds");
            string beg = builder.GetPanelVal("DateBeg");
            string end = builder.GetPanelVal("DateEnd");
            string purIds = builder.GetPanelVal("PurIds");
            bool hasretail = Func.ConvertFlg(builder.GetPanelVal("HasRetail"));
            // The exact type-name check gives subclasses no stock row, whatever HasRetail holds.
            showStock = GetType().Name == "BusRation" ? hasretail : false;
            showFour = Func.ConvertFlg(builder.GetPanelVal("ShowFour"));
            ShowFour(showFour);
            DataSet ds = null;
            // The stored procedure runs in the background. The second delegate then passes the
            // DataSet to After as its sender argument, which is how GetDateAfter and
            // FillData(object, EventArgs) receive the result.
            UserWait.RunAync(delegate
            {
                ds = Form.DB.ExecuteTransMT(PROC, 3, DataEdit.TableId, DataEdit.ItemId, styleid);
            }, delegate
            {
                After(ds, null);
            });
        }

        /// <summary>
        /// A style id of 0 loads the first data set with GetDateAfter as its continuation.
        /// </summary>
        private void GetData()
        {
            GetData(0, GetDateAfter);
        }

        /// <summary>
        /// Expects tables in the order styles, details, style-colour rows. The FAmount expression
        /// Qty*FPrice keeps amounts current whenever Qty is written; for example, Qty 3 at 25.5
        /// gives 76.5.
        /// </summary>
        private void GetDateAfter(object sender, EventArgs e)
        {
            DataSet ds = (DataSet)sender;
            dtStyle = ds.Tables[0];
            dtTable = ds.Tables[1];
            dtStyleClr = ds.Tables[2];
            if (dtTable.Columns.Contains("FAmount")) dtTable.Columns["FAmount"].Expression = "Qty*FPrice";
            if (dtStyleClr.Columns.Contains("FAmount")) dtStyleClr.Columns["FAmount"].Expression = "Qty*FPrice";
            FilleStyle("");
            Fill();
        }

        /// <summary>
        /// Rows are reset to 1 before resizing so old cells are cleared. Two extra rows hold the
        /// header and the total line, which counts the filtered styles. Style text is black when
        /// column 5 of its row is set, otherwise it uses the DELETE colour.
        /// </summary>
        private void FilleStyle(string filter)
        {
            gridStyle2.AutoRedraw = false;
            DataRow[] dataRows = dtStyle.Select(filter);
            // The Load column marks styles whose detail has been fetched; GetAllStyle and OnSave
            // read it.
            if (!dtStyle.Columns.Contains("Load")) dtStyle.Columns.Add("Load", typeof(string));
            gridStyle2.Rows = 1;
            gridStyle2.Rows = dataRows.Length + 2;
            int iRow = 0;
            foreach (DataRow dataRow in dataRows)
            {
                iRow++;
                gridStyle2.Cell(iRow, 0).Text = dataRow[0].ToString();
                gridStyle2.Cell(iRow, 1).Text = dataRow[1].ToString();
                gridStyle2.Cell(iRow, 2).Text = dataRow[2].ToString();
                gridStyle2.Cell(iRow, 3).Text = dataRow[3].ToString();
                gridStyle2.Cell(iRow, 1).ForeColor = Func.ConvertFlg(dataRow[5]) ? Const.BLACK : Const.DELETE;
            }
            gridStyle2.Cell(dataRows.Length + 1, 0).Text = "";
            gridStyle2.Cell(dataRows.Length + 1, 1).Text = "合计：" + dataRows.Length;
            gridStyle2.Cell(dataRows.Length + 1, 1).ForeColor = Const.BLACK;
            gridStyle2.AutoRedraw = true;
            gridStyle2.Refresh();
        }

        /// <summary>
        /// Clicking the open style again changes nothing. Clicking another style opens it in the
        /// matrix, fetching its detail if needed, then sets column 5 of its row and paints the code
        /// black to mark it as seen.
        /// </summary>
        private void gridStyle_Click(object Sender, EventArgs e)
        {
            int guid = Func.ConvertInt(gridStyle2.Cell(gridStyle2.ActiveCell.Row, 0).Text);
            if (selGuid == guid)
            {
                selGuid = guid;
            }
            else
            {
                selGuid = guid;
                try
                {
                    FillData();
                    DataRow[] drs = dtStyle.Select("STYLEID=" + guid);
                    if (drs.Length > 0) drs[0][5] = "1";
                    gridStyle2.Cell(gridStyle2.ActiveCell.Row, 1).ForeColor = Const.BLACK;
                }
                catch (Exception ex)
                {
                    Form.ShowWarning(ex);
                }
            }
        }
        private void txStyle_TextChanged(object sender, EventArgs e)
        {
            // The search pattern from Func.StyleSearch takes the typed text as {0}.
            FilleStyle(string.Format(Func.StyleSearch(), txStyle.Text));
        }

        /// <summary>
        /// A style whose rows are not yet in dtTable is fetched first, and FillData runs as the
        /// continuation with the DataSet. Otherwise the matrix is filled at once from the data
        /// already held.
        /// </summary>
        private void FillData()
        {
            if (selGuid == 0) FillData(null, null);
            else
            {
                if (!dtTable.Columns.Contains("StyleId") || dtTable.Select("StyleId=" + selGuid).Length == 0) GetData(selGuid, FillData);
                else FillData(null, null);
            }
        }

        /// <summary>
        /// Matrix layout: row 0 headers, row 1 剩余, then per colour a 可配量 row, and per order three
        /// rows for ordered, unallocated or stock, and allocation. Columns 5 onward hold sizes,
        /// then total, price and amount. For example, 3 sizes give 11 columns: sizes in 5-7, total
        /// 8, price 9, amount 10.
        /// </summary>
        protected virtual void FillData(object sender, EventArgs e)
        {
            if (selGuid == 0)
            {
                grid.Rows = 1;
                grid.Cols = 5;
                return;
            }
            // When called as the continuation of a fetch, merges the new style's rows and sets the
            // amount expressions again.
            if (sender is DataSet)
            {
                DataSet ds = (DataSet)sender;
                dtTable.Merge(ds.Tables[1]);
                dtStyleClr.Merge(ds.Tables[2]);
                if (dtTable.Columns.Contains("FAmount")) dtTable.Columns["FAmount"].Expression = "Qty*FPrice";
                if (dtStyleClr.Columns.Contains("FAmount")) dtStyleClr.Columns["FAmount"].Expression = "Qty*FPrice";
            }
            sizes = new FixedList();
            string szie = dtTable.Columns.Contains("SizeCol") ? "SizeCol" : "SizeCode";
            DataRow[] dtSizes = dtTable.Select("StyleId=" + selGuid, szie);
            foreach (DataRow dataRow in dtSizes)
            {
                if (!sizes.ContainsKey(dataRow["SizeId"])) sizes.Add(dataRow["SizeId"], dataRow["SizeCode"]);
            }
            grid.AutoRedraw = false;
            grid.Rows = 1;
            grid.Cols = 5;
            // Three rows per detail row, plus headers and totals, is an upper bound; the count is
            // trimmed to the rows actually used once the loop ends.
            grid.Rows = dtSizes.Length * 3 + 5 + 1;
            grid.Cols = 8 + sizes.Count;
            grid.FrozenRows = 1;
            grid.Cell(1, 4).Text = "剩余";
            grid.Range(1, 1, 1, grid.Cols - 1).BackColor = Const.BGLABEL;
            for (int i = 0; i < sizes.Count; i++)
            {
                column = grid.Column(5 + i);
                column.Mask = MaskEnum.Numeric;
                column.DecimalLength = DecimalLength;
                column.FormatString = FormatString;
                column.Width = Func.Widths[2];
                column.Alignment = AlignmentEnum.RightCenter;
                cell = grid.Cell(0, 5 + i);
                cell.Text = sizes.Values[i].ToString().Replace("]", "]\r\n");
                cell.WrapText = true;
                cell.Alignment = AlignmentEnum.LeftCenter;
            }
            // Sorting by colour before IsDoc puts each colour's available row ahead of its order
            // rows, so the 可配量 line opens each colour block.
            sortSql = "Style,Clr,IsDoc," + SelSort + ",Sku";
            dtSizes = dtTable.Select("StyleId=" + selGuid, sortSql);
            iClr = 0; iDoc = 0;
            String curClr = "";
            String curDest = "";
            String curBespeak = "";
            for (int i = 1; i <= 3; i++) grid.Column(i).Locked = false;
            foreach (DataRow dataRow in dtSizes)
            {
                int iRow = CurRow;
                // Column of this row's size; sizes start at column 5.
                int iSize = sizes.IndexOfKey(dataRow["SizeId"]) + 5;
                if (Func.ConvertFlg(dataRow["IsDoc"]).Equals(false))
                {
                    // A new colour gets a new 可配量 row. Further sizes of the same colour step back
                    // one row, because CurRow has already moved past it.
                    if (!curClr.Equals(dataRow["Clr"]))
                    {
                        curClr = dataRow["Clr"].ToString();
                        grid.Cell(iRow, 1).Text = curClr;
                        // The space counts as text for the merge pass, so the receiver column
                        // starts a new block at each colour.
                        grid.Cell(iRow, 2).Text = " ";
                        grid.Cell(iRow, 4).Text = "可配量";
                        // Clearing curDest writes the receiver again under each colour.
                        curDest = "";
                        iClr++;
                    }
                    else iRow--;
                    grid.Cell(iRow, iSize).Text = dataRow["Qty"].ToString();
                    grid.Cell(iRow, iSize).BackColor = clrs[0];
                    continue;
                }
                string curDt = dataRow["Dest"].ToString();
                if (!curDest.Equals(curDt))
                {
                    curDest = curDt;
                    cell = grid.Cell(iRow, 2);
                    SetText(cell, dataRow, true);
                    cell.Tag = curDest;
                    cell.WrapText = true;
                    curBespeak = "";
                }
                string curBesk = dataRow["BespeakId"].ToString();
                // A new order takes three rows with its label merged across them. All its
                // allocation cells start locked, and only the sizes the order has are unlocked
                // below. The same order's next sizes step back three rows, because CurRow has
                // already moved past the block: first order at rows 3-5, CurRow 6, next size 6 - 3
                // = 3.
                if (!curBespeak.Equals(curBesk))
                {
                    curBespeak = curBesk;
                    grid.Range(iRow, 3, iRow + 2, 3).Merge();
                    cell = grid.Cell(iRow, 3);
                    SetText(cell, dataRow, false);
                    cell.Tag = curBespeak;
                    cell.WrapText = true;
                    grid.Cell(iRow, 4).Text = qtyPre;
                    grid.Cell(iRow + 1, 4).Text = showStock ? qtyDest : qtyLeft;
                    grid.Cell(iRow + 2, 4).Text = theme;
                    // Double-clicking this label auto-fills only this order's colour, through the
                    // three-part tag.
                    grid.Cell(iRow + 2, 4).Tag = curBesk + "," + dataRow["Style"] + "," + dataRow["Clr"];
                    for (int i = 0; i < sizes.Count; i++) grid.Cell(iRow + 2, 5 + i).Locked = true;
                    iDoc++;
                }
                else iRow -= 3;
                if (showFour)
                {
                    grid.Cell(iRow, iSize).Text = dataRow["QtyLeft"] + "/" + dataRow["QtyPre"];
                    grid.Cell(iRow + 1, iSize).Text = dataRow["QtyRetail"] + "/" + dataRow["QtyDest"];
                }
                else
                {
                    grid.Cell(iRow, iSize).Text = dataRow["QtyPre"].ToString();
                    grid.Cell(iRow + 1, iSize).Text = dataRow[showStock ? "QtyDest" : "QtyLeft"].ToString();
                }
                grid.Cell(iRow, iSize).BackColor = clrs[1];
                grid.Cell(iRow + 1, iSize).BackColor = clrs[2];
                cell = grid.Cell(iRow + 2, iSize);
                decimal qty = Func.ConvertMoney(dataRow["Qty"]);
                cell.Text = qty.Equals(0) ? "" : qty.ToString();
                cell.Tag = dataRow["IDs"].ToString();
                // An allocation above the unallocated quantity is painted REQUIRED in allocation
                // mode.
                cell.BackColor = rationType && Func.ConvertMoney(dataRow["Qty"]) > Func.ConvertMoney(dataRow["QtyLeft"]) ? Const.REQUIRED : clrs[3];
                cell.Locked = false;
                cell = grid.Cell(iRow + 2, sizes.Count + 6);
                // The price is taken from the first size of the order that reaches this row.
                if (cell.Text.Length == 0) cell.Text = dataRow["FPrice"].ToString();
                AfterFillData(iRow, dataRow);
            }
            // CurRow is now the first unused row, which becomes the grand total line.
            int curRow = CurRow;
            grid.Rows = curRow + 1;
            grid.Cell(curRow, 1).Text = "合 计";
            grid.Cell(curRow, 1).Alignment = AlignmentEnum.LeftCenter;
            grid.Range(curRow, 1, curRow, 3).Merge();
            grid.FrozenBottomRows = 1;
            int iR = 5 + sizes.Count;
            short[] widths = new short[] { 60, 60, 70 };
            string[] titles = new string[] { "合计", "订价", "金额" };
            range = grid.Range(0, iR, curRow, iR + 2);
            range.FontBold = true;
            range.ForeColor = Color.Blue;
            range = grid.Range(curRow, 1, curRow, iR);
            range.FontBold = true;
            range.ForeColor = Color.Blue;
            for (int i = 0; i <= 2; i++)
            {
                column = grid.Column(iR + i);
                column.Width = widths[i];
                column.Locked = true;
                column.Alignment = AlignmentEnum.RightCenter;
                column.Mask = MaskEnum.Numeric;
                if (i > 0) column.FormatString = Format;
                grid.Cell(0, iR + i).Text = titles[i];
            }
            // The size total is a plain count, while price and amount use the money Format.
            grid.Column(iR).FormatString = "0";
            // Merges colour and receiver cells down to the row before the next text or the total
            // row.
            int[] ls = new int[] { 0, 0 };
            for (int r = 1; r < grid.Rows; r++)
            {
                for (int c = 0; c <= 1; c++)
                {
                    if (grid.Cell(r, c + 1).Text.Length > 0 || r == curRow)
                    {
                        if (ls[c] > 0) grid.Range(ls[c], c + 1, r - 1, c + 1).Merge();
                        ls[c] = r;
                    }
                }
            }
            // Only allocation rows, labelled with theme, stay editable and get total and amount.
            // Every other row just sums its sizes.
            for (int r = 1; r < grid.Rows; r++)
            {
                grid.Row(r).Locked = !grid.Cell(r, 4).Text.Equals(theme);
                if (!grid.Row(r).Locked) CountRow(r);
                else
                {
                    decimal iTotal = 0;
                    for (int i = 0; i < sizes.Count; i++) iTotal += Func.ConvertMoney(grid.Cell(r, i + 5).Text);
                    grid.Cell(r, sizes.Count + 5).Text = iTotal.ToString();
                }
            }
            // -1 recomputes every size column of the total row, not a single edited column.
            CountCol(-1);
            // The label columns, unlocked for the filling loop, are locked again.
            for (int i = 1; i <= 3; i++) grid.Column(i).Locked = true;
            grid.Row(curRow).Locked = true;
            grid.Refresh();
            grid.AutoRedraw = true;
            grid.Focus();
            for (int i = 0; i < sizes.Count; i++) if (grid.Cell(4, i + 5) != null && !grid.Cell(4, i + 5).Locked)
            {
                grid.Cell(4, i + 5).SetFocus();
                break;
            }
            // Fills row 1 for the colour at the top of the view.
            grid_Scroll(null, null);
        }

        /// <summary>
        /// 填充后执行的方法
        /// </summary>
        /// <param name="row"></param>
        protected virtual void AfterFillData(int row, DataRow dr)
        {
        }

        /// <summary>
        /// Moves the chosen sort column to the front and keeps the others in order. For example,
        /// index 1 gives "Store,FeeCanTake Desc,MasterId,DateOut".
        /// </summary>
        private string SelSort
        {
            get
            {
                ArrayList sortArr = new ArrayList(sorts.Split(','));
                string res = sortArr[cbSort.SelectedIndex].ToString();
                sortArr.RemoveAt(cbSort.SelectedIndex);
                sortArr.Insert(0, res);
                return Func.ToArray(sortArr, ",");
            }
        }

        /// <summary>
        /// Sums the size cells of a matrix row into the total column and multiplies it by the price
        /// next to it. For example, 2, 0 and 3 at price 40 give 5 and 200.
        /// </summary>
        private void CountRow(int row)
        {
            decimal iTotal = 0;
            int cols = sizes.Count;
            for (int i = 0; i < cols; i++) iTotal += Func.ConvertMoney(grid.Cell(row, i + 5).Text);
            grid.Cell(row, cols + 5).Text = iTotal.ToString();
            decimal price = Func.ConvertMoney(grid.Cell(row, cols + 6).Text);
            grid.Cell(row, cols + 7).Text = (iTotal * price).ToString();
        }

        /// <summary>
        /// Adds up only unlocked rows, which after FillData are the allocation rows. With col -1
        /// every size column is summed; otherwise only col. The total count and amount are always
        /// recomputed, and the results go on the last row.
        /// </summary>
        private void CountCol(int col)
        {
            int iCol = sizes.Count;
            decimal iTotal = 0;
            decimal totalCount = 0;
            decimal totalFee = 0;
            decimal[] iSize = new decimal[iCol];
            int iRow = grid.Rows - 1;
            for (int r = 1; r < grid.Rows; r++) if (!grid.Row(r).Locked)
            {
                if (col == -1)
                {
                    for (int c = 0; c < iCol; c++) iSize[c] += Func.ConvertMoney(grid.Cell(r, c + 5).Text);
                }
                else iTotal += Func.ConvertMoney(grid.Cell(r, col).Text);
                totalCount += Func.ConvertMoney(grid.Cell(r, iCol + 5).Text);
                totalFee += Func.ConvertMoney(grid.Cell(r, iCol + 7).Text);
            }
            if (col == -1)
            {
                for (int c = 0; c < iCol; c++) grid.Cell(iRow, c + 5).Text = iSize[c].ToString();
            }
            else grid.Cell(iRow, col).Text = iTotal.ToString();
            grid.Cell(iRow, iCol + 5).Text = totalCount.ToString();
            grid.Cell(iRow, iCol + 7).Text = totalFee.ToString();
        }

        /// <summary>
        /// Adds the change in amount to the edited list row's amount column (column 12, colQty +
        /// 5). It then finds the first locked allocation cell below, the order's subtotal, and adds
        /// both changes. Finally it jumps so the loop also reaches the grand total on the last row.
        /// </summary>
        private void CountList(int row, decimal addQty, decimal addAmount)
        {
            int column = 12;
            cell = grid2.Cell(row, column);
            cell.Text = (Func.ConvertMoney(cell.Text) + addAmount).ToString();
            for (int i = row; i < grid2.Rows; i++)
            {
                cell = grid2.Cell(i, colQty + 3);
                if (cell.Locked)
                {
                    cell.Text = (Func.ConvertMoney(cell.Text) + addQty).ToString();
                    cell = grid2.Cell(i, column);
                    cell.Text = (Func.ConvertMoney(cell.Text) + addAmount).ToString();
                    if (i < grid2.Rows - 2) i = grid2.Rows - 2;
                }
            }
        }

        /// <summary>
        /// One row per colour block and three per order block, after the header and 剩余 rows. For
        /// example, 2 colours and 3 orders give 13.
        /// </summary>
        private int CurRow
        { get { return iClr * 1 + iDoc * 3 + 2; } }

        private void ClearData()
        {
            if (gridStyle2 != null) gridStyle2.Rows = 1;
            if (grid != null)
            {
                grid.Rows = 1;
                grid.Cols = 5;
            }
            if (grid2 != null)
            {
                grid2.Rows = 1;
                grid2.Cols = 13;
            }
            // A null dtTable is what Fill, AutoFill and OnSave treat as nothing loaded.
            selGuid = 0;
            dtTable = null;
        }

        /// <summary>
        /// Validates an edited allocation against three limits in turn, each using its setting
        /// through ShowInfo. If the edit is rejected, the previous quantity is restored. If it is
        /// accepted, Qty is written to the row, and the order and buyer totals (FDoc, FDest) plus
        /// the grid totals and labels are refreshed.
        /// </summary>
        protected virtual void grid_CellChange(object Sender, Grid.CellChangeEventArgs e)
        {
            Grid grid = (Grid)Sender;
            // AutoRedraw is off while the code fills the grid, so changes made during filling are
            // ignored. Row 0 is never an allocation, nor row 1 of the matrix (剩余).
            if (!grid.AutoRedraw || e.Row < (grid == grid2 ? 1 : 2)) return;
            cell = grid.ActiveCell;
            bool allow = true;
            bool warn = false;
            if (cell.Locked) return;
            decimal current = Func.ConvertMoney(cell.Text);
            // The tag holds SKU, order id, a key compared with receiver cell tags, and buyer, in
            // that order.
            string[] keys = cell.Tag.Split(',');
            string sku = keys[0];
            int bespeakid = Func.ConvertInt(keys[1]);
            int style = Func.ConvertInt(keys[2]);
            int buyer = Func.ConvertInt(keys[3]);
            decimal iTotal = 0;
            decimal iBespeak = 0;
            decimal iOtherBespeak = 0;
            DataRow[] dtRow;
            // Available quantity of the SKU, taken from its stock row.
            dtRow = dtTable.Select("IsDoc='0' and SkuId=" + sku);
            if (dtRow.Length > 0) iTotal = Func.ConvertMoney(dtRow[0]["Qty"]);
            dtRow = dtTable.Select("IsDoc='1' and SkuId=" + sku);
            DataRow curRow = null;
            decimal lastQty = 0;
            decimal balance = 0;
            decimal balance2 = 0;
            decimal fee = 0;
            // For this order's row it keeps the previous quantity, the unallocated quantity, the
            // new amount at this price and the buyer's fee limit. The quantities allocated to the
            // same SKU on other orders are added up.
            foreach (DataRow dr in dtRow)
            {
                if (Func.ConvertInt(dr["BespeakId"]) == bespeakid)
                {
                    curRow = dr;
                    lastQty = Func.ConvertMoney(dr["Qty"]);
                    iBespeak = Func.ConvertMoney(dr["QtyLeft"]);
                    balance = current * Func.ConvertMoney(dr["Fprice"]);
                    balance2 = Func.ConvertMoney(dr["FeeCanTake"]);
                }
                else
                {
                    iOtherBespeak += Func.ConvertMoney(dr["Qty"]);
                }
            }
            dtRow = dtTable.Select("BuyerId=" + Func.Quot(buyer));
            foreach (DataRow dr in dtRow)
            {
                // The buyer's allocated amount excludes the edited row, whose new amount is added
                // as balance.
                if (!dr.Equals(curRow)) fee += Func.ConvertMoney(dr["FAmount"]);
            }
            if (current > iBespeak && rationType)
            {
                int sys = sysLeft;
                string msg = theme + "量 {0} 大于未配量 {1}";
                allow = ShowInfo(ref warn, sys, msg, current.ToString(), iBespeak.ToString());
            }
            // For example, with 10 available and 6 allocated elsewhere, entering 5 makes 11, which
            // is over the limit.
            if (allow && iOtherBespeak + current > iTotal)
            {
                int sys = sysStock;
                string msg = "总" + theme + "量 {0} 大于可配量 {1}";
                allow = ShowInfo(ref warn, sys, msg, (iOtherBespeak + current).ToString(), iTotal.ToString());
            }
            // The fee limit is not checked when the buyer is the current user's own buyer.
            if (allow && fee + balance > balance2 && !User.BuyerId.Equals(buyer))
            {
                int sys = sysTake;
                string msg = "总" + theme + "金额 {0:" + Format + "} 大于可用金额 {1:" + Format + "}";
                allow = ShowInfo(ref warn, sys, msg, (fee + balance), balance2);
            }
            // Redraw stays off while cells are written, so the CellChange events they raise return
            // at once.
            grid.AutoRedraw = false;
            if (!allow) cell.Text = lastQty.ToString();
            else
            {
                // The order's amount before the change, so CountList gets the difference. For
                // example, 500 before and 560 after adds 60.
                decimal amount = Func.ConvertMoney(dtTable.Compute("sum(FAmount)", "BespeakId=" + Func.Quot(bespeakid)));
                curRow["Qty"] = current;
                cell.BackColor = warn ? Const.REQUIRED : clrs[3];
                object iresult = dtTable.Compute("sum(FAmount)", "BespeakId=" + Func.Quot(bespeakid));
                dtRow = dtTable.Select("BespeakId=" + Func.Quot(bespeakid));
                // Every row of the order gets the new order total, and every row of the buyer the
                // new buyer total; SetText shows these as 已配 and ￥.
                foreach (DataRow dr in dtRow) dr["FDoc"] = iresult;
                object fresult = dtTable.Compute("sum(FAmount)", "BuyerId=" + Func.Quot(buyer));
                dtRow = dtTable.Select("BuyerId=" + Func.Quot(buyer));
                foreach (DataRow dr in dtRow) dr["FDest"] = fresult;
                if (grid.Equals(this.grid))
                {
                    CountRow(e.Row);
                    CountCol(e.Col);
                }
                else CountList(e.Row, current - lastQty, Func.ConvertMoney(iresult) - amount);
                for (int i = 1; i < grid.Rows; i++)
                {
                    cell = grid.Cell(i, 2);
                    if (cell.Tag.Equals(style.ToString())) SetText(cell, curRow, true);
                    cell = grid.Cell(i, 3);
                    if (cell.Tag.Equals(bespeakid.ToString())) SetText(cell, curRow, false);
                }
            }
            grid.AutoRedraw = true;
            grid.Refresh();
            ShowTop();
        }

        /// <summary>
        /// Setting 1 asks the user, and a yes sets warn so the cell is painted REQUIRED. Setting 2
        /// returns whatever ShowWarning returns. Any other setting accepts without a message.
        /// </summary>
        private bool ShowInfo(ref bool warn, int sys, string msg, params object[] args)
        {
            msg = string.Format(msg, args);
            if (sys == 1)
            {
                bool flag = Form.ShowQuestion(msg + "，是否继续？");
                if (flag) warn = true;
                return flag;
            }
            else if (sys == 2) return Form.ShowWarning(msg);
            else return true;
        }

        private void chk_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox chk = (CheckBox)sender;
            if (sender.Equals(chCond))
                ShowItems(false);
            else if (sender.Equals(chkQtyPre) || sender.Equals(chkQtyLeft))
            {
                grid.AutoRedraw = false;
                // The caption minus its first two characters is compared with the row labels, for
                // example "显示订货" becomes "订货".
                for (int r = 1; r < grid.Rows; r++) if (grid.Cell(r, 4).Text.Equals(chk.Text.Substring(2))) grid.Row(r).Visible = chk.Checked;
                grid.Refresh();
                grid.AutoRedraw = true;
            }
            else if (sender.Equals(chkZero))
            {
                grid2.AutoRedraw = false;
                // A blank allocation is how FillData2 writes zero, so these rows follow the
                // checkbox.
                for (int r = 1; r < grid2.Rows; r++) if (grid2.Cell(r, colQty + 3).Text.Length == 0) grid2.Row(r).Visible = chkZero.Checked;
                grid2.Refresh();
                grid2.AutoRedraw = true;
            }
            else if (sender.Equals(chkStyleClr))
            {
                // Rebuilds the per-colour totals before refilling. The list's allocation column is
                // editable only in the size view, and zero rows are hidden again if needed.
                FillStyleClr();
                Fill();
                grid2.Column(colQty + 3).Locked = !chkStyleClr.Checked;
                if (!chkZero.Checked) chk_CheckedChanged(chkZero, e);
            }
        }

        /// <summary>
        /// When sizes are hidden, sums Qty over sizes for each order, style and colour, and copies
        /// that key's FDoc and FDest into dtStyleClr; for example, sizes with 2 and 3 give 5. Every
        /// dtStyleClr row needs a matching key in dtTable, or the dictionary lookup throws.
        /// </summary>
        private void FillStyleClr()
        {
            if (!chkStyleClr.Checked)
            {
                Dictionary<string, List<decimal>> dt = new Dictionary<string, List<decimal>>();
                foreach (DataRow dr in dtTable.Rows)
                {
                    string key = dr["BespeakId"] + "," + dr["StyleId"] + "," + dr["ClrId"];
                    if (!dt.ContainsKey(key)) dt.Add(key, new List<decimal>(new decimal[3]));
                    List<decimal> ma = dt[key];
                    ma[0] += Func.ConvertMoney(dr["Qty"]);
                    ma[1] = Func.ConvertMoney(dr["FDoc"]);
                    ma[2] = Func.ConvertMoney(dr["FDest"]);
                }
                foreach (DataRow dr in dtStyleClr.Rows)
                {
                    string key = dr["BespeakId"] + "," + dr["StyleId"] + "," + dr["ClrId"];
                    List<decimal> ma = dt[key];
                    dr["Qty"] = ma[0];
                    dr["FDoc"] = ma[1];
                    dr["FDest"] = ma[2];
                }
            }
        }

        private void cbSort_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The choice is kept in a static field, on this class for the exact BusRation type or
            // on BusRation0 for others, so the next instance opens with it.
            if (GetType().Name == "BusRation") SORTINDEX = cbSort.SelectedIndex;
            else BusRation0.SORTINDEX0 = cbSort.SelectedIndex;
            Fill();
        }

        private void nDec_ValueChanged(object sender, EventArgs e)
        {
            // A change in decimal places re-renders so the new Format applies.
            Fill();
        }

        /// <summary>
        /// A receiver cell shows the store name, then for other buyers 可用 with the fee limit,
        /// painted REQUIRED when the allocated amount exceeds it, then 已配 when non-zero. The two
        /// numbers are left-padded to the same width, so "1200.00" and "50.00" line up. An order
        /// cell shows the order number, the date and a ￥ amount when non-zero.
        /// </summary>
        private void SetText(Cell cur, DataRow dr, bool isDest)
        {
            if (isDest)
            {
                string curTake = Func.ConvertMoney(dr["FeeCanTake"]).ToString(Format);
                string curDest = Func.ConvertMoney(dr["FDest"]).ToString(Format);
                if (curTake.Length > curDest.Length) curDest = new string(' ', curTake.Length - curDest.Length) + curDest;
                else curTake = new string(' ', curDest.Length - curTake.Length) + curTake;
                string take = "";
                if (User.BuyerId != Func.ConvertInt(dr["BuyerId"]))
                {
                    cur.BackColor = Func.ConvertMoney(dr["FDest"]) > Func.ConvertMoney(dr["FeeCanTake"]) ? Const.REQUIRED : Color.White;
                    take = "\r\n可用：" + curTake;
                }
                else take = "";
                string text = dr["Store"] + take + (Func.ConvertMoney(dr["FDest"]).Equals(0) ? "" : "\r\n已配：" + curDest);
                cur.Text = text;
                cur.Text = dr["Store"] + take + (Func.ConvertMoney(dr["FDest"]).Equals(0) ? "" : "\r\n已配：" + curDest);
            }
            else
                cur.Text = dr["MasterId"] + "\r\n" + dr["DateOut"] + (Func.ConvertMoney(dr["FDoc"]).Equals(0) ? "" : "\r\n￥" + Func.ConvertMoney(dr["FDoc"]).ToString(Format));
            cur.WrapText = true;
        }

        private string Format
        {
            // nDec ranges 0-4, so for example 2 gives "0.00" and 0 gives "0".
            get { return nDec.Value == 0 ? "0" : "0." + new string('0', (int)nDec.Value); }
        }

        /// <summary>
        /// Serves both btAuto and btClear; AutoFill acts according to the sender button.
        /// </summary>
        private void btAuto_Click(object sender, EventArgs e)
        {
            try
            {
                AutoFill((Button)sender);
            }
            catch (Exception ex)
            {
                Func.ThrowExp(ex);
            }
        }

        private void btExport_Click(object sender, EventArgs e)
        {
            try
            {
                // The file name joins the local folder, mode, tab caption and a time suffix, and
                // the exported file is then opened.
                string file = Func.Local + theme + tabControl1.SelectedTab.Text + "_" + Const.NOWEXT + ".xls";
                if (tabControl1.SelectedIndex == 0) grid.ExportToExcel(file, true, true);
                else grid2.ExportToExcel(file, true, true);
                Form.ProcessStart(file);
            }
            catch (Exception ex)
            {
                Form.ShowWarning(ex);
            }
        }

        /// <summary>
        /// A cell whose tag has three parts (order, style, colour) auto-fills only that colour. The
        /// top row is restored afterwards because Fill rebuilds the grid. A double-click on the
        /// matrix size total of an allocation row offers to copy that row's size ratio to the other
        /// orders.
        /// </summary>
        private void grid_DoubleClick(object Sender, EventArgs e)
        {
            try
            {
                string key = "";
                int row = 0;
                bool fill = false;
                if (Sender.Equals(grid))
                {
                    key = grid.ActiveCell.Tag;
                    row = grid.TopRow;
                }
                else if (Sender.Equals(grid2))
                {
                    key = grid2.ActiveCell.Tag;
                    row = grid2.TopRow;
                    fill = true;
                }
                if (key.Split(',').Length == 3)
                {
                    AutoFill(btAuto, key);
                    if (fill)
                        grid2.TopRow = row;
                    else
                        grid.TopRow = row;
                }
                // Only the matrix of an opened style has sizes and an allocation total.
                if (!fill && sizes != null)
                {
                    int iRow = grid.ActiveCell.Row;
                    if (grid.ActiveCell.Col == sizes.Count + 5 && grid.Cell(iRow, 4).Text == theme)
                    {
                        if (Form.ShowQuestion("是否根据当前尺寸配比填充其他店铺的配货数量？")) AutoFillRat();
                    }
                }
            }
            catch (Exception ex)
            {
                Form.ShowWarning(ex);
            }
        }

        /// <summary>
        /// Uses the active row's per-size quantities as targets for every order line of the
        /// selected style. Each line's old allocation is cleared first. The target is then capped
        /// by the stock still unallocated and by the buyer's remaining fee. Lines are handled in
        /// sortSql order, so earlier lines get stock first, and each SKU's stock row must come
        /// before its order rows.
        /// </summary>
        private void AutoFillRat()
        {
            int ActiveCell = grid.ActiveCell.Row;
            Hashtable cizes = new Hashtable();//当前尺寸
            int i;
            for (i = 0; i < sizes.Count; i++)
            {
                cizes.Add(Func.ConvertInt(sizes.Keys[i]), grid.Cell(ActiveCell, 5 + i).Text);
            }

            string StyleId = gridStyle2.Cell(gridStyle2.ActiveCell.Row, 0).Text;
            string filter = "StyleId=" + StyleId;//款号筛选
            DecList qtyCan = new DecList();//可配单品量
            DecList qtyTake = new DecList();//可用金额
            DecList destList = new DecList();//已配金额
            DecList destBespeak = new DecList();//已配金额
            if (Func.IsNull(sortSql)) sortSql = "IsDoc," + SelSort + ",Sku";
            DataRow[] drs = dtTable.Select(filter, sortSql);//获取当前款号内明细
            DataRow dr;
            foreach (DataRow datarow in drs)
            {
                dr = datarow;
                if (Func.ConvertFlg(dr["IsDoc"]))//是订货数据
                {
                    qtyTake.Add(dr["BuyerId"], dr["FeeCanTake"]);
                    destList.Add(dr["BuyerId"], dr["FDest"]);
                    destBespeak.Add(dr["BespeakId"], dr["FDoc"]);
                    if (!Func.IsZero(dr["Qty"]))
                    {
                        destList[dr["BuyerId"]] -= Func.ConvertMoney(dr["FAmount"]);
                        destBespeak[dr["BespeakId"]] -= Func.ConvertMoney(dr["FAmount"]);
                        dr["Qty"] = 0;
                    }
                    decimal qty = 0;
                    int size = Func.ConvertInt(dr["SizeId"]);
                    // A size missing from the active row gets a target of 0.
                    if (cizes.ContainsKey(size))//判断尺寸是否被删除
                    {
                        qty = Func.ConvertMoney(cizes[size]);//获取当前尺寸所设置的数量
                    }
                    decimal iQty = Func.ConvertMoney(qtyCan[dr["SkuId"]]);//可配单品量
                    // Allocated elsewhere includes lines already filled in this pass. For example,
                    // 10 available and 7 allocated leaves 3, so a target of 5 becomes 3.
                    iQty -= Func.ConvertMoney(dtTable.Compute("Sum(Qty)", "IsDoc=1 and SkuId=" + Func.Quot(dr["SkuId"])));//真实可配量
                    if (0 <= iQty && iQty < qty) qty = iQty;
                    else if (0 > iQty) qty = 0;
                    if (!Func.IsZero(dr["FPrice"]) && User.BuyerId != Func.ConvertInt(dr["BuyerId"]) && !FM.GetSysFlg(4118))
                        iQty = Convert.ToDecimal(Math.Floor((Func.ConvertMoney(dr["FeeCanTake"]) - destList[dr["BuyerId"]]) / Func.ConvertMoney(dr["FPrice"])));
                    if (0 <= iQty && iQty < qty) qty = iQty;
                    else if (0 > iQty) qty = 0;
                    if (qty > 0)
                    {
                        dr["Qty"] = qty;
                        // After Qty is written, the FAmount expression returns the new amount,
                        // which keeps the running buyer and order totals in step.
                        destList[dr["BuyerId"]] += Func.ConvertMoney(dr["FAmount"]);
                        destBespeak[dr["BespeakId"]] += Func.ConvertMoney(dr["FAmount"]);
                    }
                }
                else qtyCan.Add(dr["SkuId"], dr["Qty"]);
            }
            // Writes the new buyer and order totals to every order row of the buyers touched,
            // including rows outside the style filter.
            foreach (DataRow datarow in dtTable.Rows)
            {
                dr = datarow;
                if (Func.ConvertFlg(dr["IsDoc"]) && destList.ContainsKey(dr["BuyerId"]))
                {
                    dr["FDest"] = destList[dr["BuyerId"]];
                    dr["FDoc"] = destBespeak[dr["BespeakId"]];
                }
            }
            FillStyleClr();
            Fill();
        }

        private bool AutoFill(Button sender)
        {
            return AutoFill(sender, "");
        }

        /// <summary>
        /// Works on all styles when no style is open or the list tab is shown; otherwise on the
        /// open style. With a three-part tag it works on one colour of one order. btClear zeroes
        /// allocations. btAuto fills only zero lines: start from the unallocated quantity, cap it
        /// by remaining stock and fee, and replace it with the AllQty panel value when that is
        /// positive. Returns true unless nothing is loaded.
        /// </summary>
        private bool AutoFill(Button sender, string styleClr)
        {
            if (dtTable == null) return false;
            bool all = selGuid == 0 || tabControl1.SelectedIndex == 1;
            string style = gridStyle2.Cell(gridStyle2.ActiveCell.Row, 1).Text;
            string styleid = gridStyle2.Cell(gridStyle2.ActiveCell.Row, 0).Text;
            string tip = "是否对 " + (all ? "所有款" : style) + " 进行" + sender.Text + "？";
            string filter = all ? "" : "StyleId=" + styleid;
            if (styleClr.Contains(","))
            {
                string[] clrParam = styleClr.Split(',');
                tip = string.Format("是否对 {0}款 {1} 进行{2}？", clrParam[1], clrParam[2], sender.Text);
                // BespeakId is null on stock rows, so they are included and qtyCan gets the SKU's
                // availability.
                filter = string.Format("(BespeakId='{0}' or BespeakId is null) and Style='{1}' and Clr='{2}'", clrParam);
            }
            if (dtTable == null || dtTable.Rows.Count == 0) return Form.ShowWarning("请先点击款号加载条码信息");
            if (Form.ShowQuestion(tip))
            {
                DecList qtyCan = new DecList();//可配单品量
                DecList qtyTake = new DecList();//可用金额
                DecList destList = new DecList();//已配金额
                DecList destBespeak = new DecList();//已配金额
                if (Func.IsNull(sortSql)) sortSql = "IsDoc," + SelSort + ",Sku";
                DataRow[] drs = dtTable.Select(filter, sortSql);//获取当前款号或全部款号，信息用作计算
                int showAllQty = Func.ConvertInt(DataEdit.B.GetPanelVal("AllQty"));
                DataRow dr;
                decimal qty, iQty, balance;
                foreach (DataRow datarow in drs)
                {
                    dr = datarow;
                    if (Func.ConvertFlg(dr["IsDoc"]))//是订货数据
                    {
                        qtyTake.Add(dr["BuyerId"], dr["FeeCanTake"]);
                        destList.Add(dr["BuyerId"], dr["FDest"]);
                        destBespeak.Add(dr["BespeakId"], dr["FDoc"]);
                        if (sender.Equals(btClear) && !Func.IsZero(dr["Qty"]))
                        {
                            destList[dr["BuyerId"]] -= Func.ConvertMoney(dr["FAmount"]);
                            destBespeak[dr["BespeakId"]] -= Func.ConvertMoney(dr["FAmount"]);
                            dr["Qty"] = 0;
                        }
                        else if (sender.Equals(btAuto) && Func.IsZero(dr["Qty"]))
                        {
                            qty = Func.ConvertMoney(dr["QtyLeft"]);
                            iQty = Func.ConvertMoney(qtyCan[dr["SkuId"]]);//可配单品量
                            iQty -= Func.ConvertMoney(dtTable.Compute("Sum(Qty)", "IsDoc=1 and SkuId=" + Func.Quot(dr["SkuId"])));//真实可配量
                            if (0 <= iQty && iQty < qty) qty = iQty;
                            else if (0 > iQty) qty = 0;
                            if (!Func.IsZero(dr["FPrice"]) && User.BuyerId != Func.ConvertInt(dr["BuyerId"]) && !FM.GetSysFlg(4118))
                                iQty = Convert.ToDecimal(Math.Floor((Func.ConvertMoney(dr["FeeCanTake"]) - destList[dr["BuyerId"]]) / Func.ConvertMoney(dr["FPrice"])));
                            if (0 <= iQty && iQty < qty) qty = iQty;
                            else if (0 > iQty) qty = 0;
                            if (showAllQty > 0) qty = showAllQty;
                            if (qty > 0)
                            {
                                dr["Qty"] = qty;
                                destList[dr["BuyerId"]] += Func.ConvertMoney(dr["FAmount"]);
                                destBespeak[dr["BespeakId"]] += Func.ConvertMoney(dr["FAmount"]);
                            }
                        }
                    }
                    else qtyCan.Add(dr["SkuId"], dr["Qty"]);
                }
                // Buyer and order totals are written back before the views are rebuilt from
                // dtTable.
                foreach (DataRow datarow in dtTable.Rows)
                {
                    dr = datarow;
                    if (Func.ConvertFlg(dr["IsDoc"]) && destList.ContainsKey(dr["BuyerId"]))
                    {
                        dr["FDest"] = destList[dr["BuyerId"]];
                        dr["FDoc"] = destBespeak[dr["BespeakId"]];
                    }
                }
                FillStyleClr();
                Fill();
            }
            return true;
        }

        private void btSave_Click(object sender, EventArgs e)
        {
            OnSave();
        }

        /// <summary>
        /// The control must be hosted in a DataEdit form; the cast fails otherwise.
        /// </summary>
        protected DataEdit DataEdit
        {
            get { return (DataEdit)ParentForm; }
        }

        /// <summary>
        /// Fetches the detail of every style not yet marked as loaded, merges it and marks it, all
        /// in the background. The style list is then redrawn with the current filter. Returns false
        /// when no data has been loaded yet.
        /// </summary>
        public bool GetAllStyle()
        {
            if (dtStyle != null)
            {
                Builder builder = DataEdit.B;
                Table table = builder.T;
                string orig = builder.GetPanelVal("Orig");
                string dests = builder.GetPanelVal("Dests");
                string bespeaktypeId = builder.GetPanelVal("BespeakTypeId");
                string styleIds = builder.GetPanelVal("StyleIds");
                string beg = builder.GetPanelVal("DateBeg");
                string end = builder.GetPanelVal("DateEnd");
                string purIds = builder.GetPanelVal("PurIds");
                bool hasretail = Func.ConvertFlg(builder.GetPanelVal("HasRetail"));
                UserWait.RunAync(delegate
                {
                    foreach (DataRow dr in dtStyle.Rows)
                    {
                        if (!Func.ConvertFlg(dr["Load"]))
                        {
                            int guid = Func.ConvertInt(dr["StyleID"]);
                            DataSet ds = Form.DB.ExecuteTransMT(PROC, 3, DataEdit.TableId, DataEdit.ItemId, guid);
                            dtTable.Merge(ds.Tables[1]);
                            dtStyleClr.Merge(ds.Tables[2]);
                            dr["Load"] = 1;
                        }
                    }
                    if (dtTable.Columns.Contains("FAmount")) dtTable.Columns["FAmount"].Expression = "Qty*FPrice";
                    if (dtStyleClr.Columns.Contains("FAmount")) dtStyleClr.Columns["FAmount"].Expression = "Qty*FPrice";
                }, delegate
                {
                    // The style list, as filtered now, shows every style loaded.
                    FilleStyle(string.Format(Func.StyleSearch(), txStyle.Text));
                });
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Saves only in data mode with data loaded and after confirmation. Old rows are deleted:
        /// all of this master's rows when every style is loaded, otherwise only those of the styles
        /// in dtTable. Then each non-zero order line is inserted and the type's own _Save procedure
        /// is called. All of this runs as one anonymous PL/SQL block. Returns false on decline or
        /// error.
        /// </summary>
        public virtual bool OnSave()
        {
            if (!Func.ConvertFlg(btSearch.Tag) && dtTable != null && Form.ShowQuestion("是否保存" + theme + "量？"))
            {
                try
                {
                    if (dtTable.Rows.Count > 0)
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.AppendLine("v_id := :p1;");
                        // A count of 0 styles without Load means every style's detail is held, so
                        // the whole allocation can be replaced.
                        if (Func.ConvertInt(dtStyle.Compute("Count(Style)", "Load is null")) == 0)
                        {
                            sb.AppendLine("delete busrationdt a where a.masterid=v_id;");
                        }
                        else
                        {
                            List<int> li = new List<int>();
                            foreach (DataRow stagedr in dtTable.DefaultView.ToTable(true, "StyleId").Rows)
                            {
                                li.Add(Func.ConvertInt(stagedr["StyleId"]));
                                // Ids go in batches of 1000 per IN list, the most an Oracle
                                // expression list takes.
                                if (li.Count == 1000)
                                {
                                    sb.AppendLine(string.Format("delete busrationdt a where a.masterid=v_id and exists (select 1 from defsku b where b.styleid in({0}) and a.skuid=b.id);", Func.Join(li)));
                                    li.Clear();
                                }
                            }
                            if (li.Count > 0)
                                sb.AppendLine(string.Format("delete busrationdt a where a.masterid=v_id and exists (select 1 from defsku b where b.styleid in({0}) and a.skuid=b.id);", Func.Join(li)));
                        }
                        foreach (DataRow dr in dtTable.Select("IsDoc='1' and Qty<>0"))
                        {
                            // Text values are quoted after doubling single quotes; the quantity
                            // goes in as a number.
                            sb.AppendFormat("insert into busrationdt(id,cid,masterid,bespeakid,skuid,qty)\r\nvalues(get_seq('busrationdt'),'{0}',v_id,'{1}','{2}','{3}');\r\n"
                                , SqlText(User.CID), SqlText(dr["bespeakid"]), SqlText(dr["skuid"]), Func.ConvertMoney(dr["qty"]));
                        }//生成订货信息SQL
                        // The procedure is named from the runtime type, for example
                        // BusRation_Save(v_id,0).
                        sb.AppendLine(GetType().Name + "_Save(v_id,0);");
                        // The ItemId is passed with the block, whose first line assigns :p1 to
                        // v_id.
                        Form.DB.ExecuteNonQueryStr(string.Format("DECLARE\r\n{0}\r\nBEGIN\r\n{1}\r\nEND;", "v_id number(10);", sb.ToString()), DataEdit.ItemId);
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    Form.ShowWarning(ex);
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Doubles single quotes so a value fits inside a SQL string literal, for example "a'b"
        /// becomes "a''b"; null gives an empty string.
        /// </summary>
        private static string SqlText(object value)
        {
            return value == null ? "" : value.ToString().Replace("'", "''");
        }
    }
}
