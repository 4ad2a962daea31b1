/*
 * Provides a window for searching SKU records and adding the chosen ones through
 * OffPosMain.Instance. OnLoad builds the grid. Pressing Enter or the Search button runs OnSearch,
 * which fills _Table and the grid from the same query. The OK button or a double-click gathers
 * SKUs and passes them to OKClose. OKClose looks each SKU up in _Table, so a search must come
 * first. Closing the window always calls DtSave and SetFocus on the main object, and Instance
 * recreates the form once a closed one is disposed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Data.SqlClient;
using FlexCell;
using Newtonsoft.Json;
using LitJson;
using Oracle.DataAccess.Client;

using Normetro.Frame;
using Normetro.Frame.Common;
using Normetro.Frame.WinUI;
using ICSharpCode.SharpZipLib.Zip;

namespace Normetro.Frame.WinUI
{
	public class OffPosAddSku : FormBase
    {
        private Panel plChild;
        private Normetro.Frame.Common.UserWait userWait1;
        private Panel panel1;
        private Label label6;
        private Label label3;
        private Label label5;
        private Label label1;
        private TextBox txStyle;
        private TextBox txAttrib;
        private TextBox txDPrice;
        private TextBox txSkuName;
        private TextBox txSku;
        private Label label7;
        private ToolStrip toolAct;
        private ToolStripButton btSelAll;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripButton btSearch;
        private ToolStripSeparator toolStripButton3;
        private ToolStripButton btMax;
        private ToolStripButton btOK;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripButton btClose;
        private Grid grid1;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton btContinue;
        private GroupBox gbMain;
        /// <summary>
        /// Result of the latest search; OKClose finds each selected SKU's row here, so grid rows
        /// and this table must come from the same query.
        /// </summary>
        private DataTable _Table;
		/// <summary>
		/// State of the select-all toggle; flipped on each click and not reset when a new search
		/// refills the grid.
		/// </summary>
		private bool selAll = false;
		private static OffPosAddSku instance;
		public OffPosAddSku()
		{
			InitializeComponent();
		}

        #region 组件设计器生成的代码
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OffPosAddSku));
            this.gbMain = new System.Windows.Forms.GroupBox();
            this.grid1 = new FlexCell.Grid();
            this.toolAct = new System.Windows.Forms.ToolStrip();
            this.btSelAll = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btSearch = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton3 = new System.Windows.Forms.ToolStripSeparator();
            this.btMax = new System.Windows.Forms.ToolStripButton();
            this.btOK = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.btClose = new System.Windows.Forms.ToolStripButton();
            this.panel1 = new System.Windows.Forms.Panel();
            this.label6 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.txStyle = new System.Windows.Forms.TextBox();
            this.txAttrib = new System.Windows.Forms.TextBox();
            this.txDPrice = new System.Windows.Forms.TextBox();
            this.txSkuName = new System.Windows.Forms.TextBox();
            this.txSku = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.plChild = new System.Windows.Forms.Panel();
            this.userWait1 = new Normetro.Frame.Common.UserWait();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btContinue = new System.Windows.Forms.ToolStripButton();
            this.gbMain.SuspendLayout();
            this.toolAct.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbMain
            // 
            this.gbMain.Controls.Add(this.grid1);
            this.gbMain.Controls.Add(this.toolAct);
            this.gbMain.Controls.Add(this.panel1);
            this.gbMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbMain.Location = new System.Drawing.Point(3, 3);
            this.gbMain.Name = "gbMain";
            this.gbMain.Padding = new System.Windows.Forms.Padding(8, 3, 8, 8);
            this.gbMain.Size = new System.Drawing.Size(841, 421);
            this.gbMain.TabIndex = 8;
            this.gbMain.TabStop = false;
            this.gbMain.Text = Func.StrConv("添加条码");
            // 
            // grid1
            // 
            this.grid1.CheckedImage = ((System.Drawing.Bitmap)(resources.GetObject("grid1.CheckedImage")));
            this.grid1.DefaultFont = new System.Drawing.Font("宋体", 9F);
            this.grid1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid1.Font = new System.Drawing.Font("宋体", 10F);
            this.grid1.GridColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
            this.grid1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.grid1.Location = new System.Drawing.Point(8, 117);
            this.grid1.Name = "grid1";
            this.grid1.Size = new System.Drawing.Size(825, 296);
            this.grid1.TabIndex = 6;
            this.grid1.UncheckedImage = ((System.Drawing.Bitmap)(resources.GetObject("grid1.UncheckedImage")));
            // 
            // toolAct
            // 
            this.toolAct.AutoSize = false;
            this.toolAct.BackColor = System.Drawing.SystemColors.Window;
            this.toolAct.Font = new System.Drawing.Font("宋体", 10F);
            this.toolAct.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolAct.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btSelAll,
            this.toolStripSeparator2,
            this.btSearch,
            this.toolStripButton3,
            this.btOK,
            this.toolStripSeparator5,
            this.btClose,
            this.toolStripSeparator1,
            this.btContinue,
            new System.Windows.Forms.ToolStripSeparator(),
            this.btMax});
            this.toolAct.Location = new System.Drawing.Point(8, 87);
            this.toolAct.Name = "toolAct";
            this.toolAct.Size = new System.Drawing.Size(825, 30);
            this.toolAct.TabIndex = 5;
            this.toolAct.Text = "tools";
            this.toolAct.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolAct_ItemClicked);
            // 
            // btSelAll
            // 
            this.btSelAll.Image = global::Normetro.Frame.WinUI.Properties.Resources._unchecked;
            this.btSelAll.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btSelAll.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btSelAll.Name = "btSelAll";
            this.btSelAll.Size = new System.Drawing.Size(50, 27);
            this.btSelAll.Text = Func.StrConv("全选");
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 30);
            // 
            // btSearch
            // 
            this.btSearch.Image = global::Normetro.Frame.WinUI.Properties.Resources.searchor;
            this.btSearch.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btSearch.Name = "btSearch";
            this.btSearch.Text = Func.StrConv("查询");
            this.btSearch.Size = new System.Drawing.Size(55, 27);
            // 
            // toolStripButton3
            // 
            this.toolStripButton3.Name = "toolStripButton3";
            this.toolStripButton3.Size = new System.Drawing.Size(6, 30);
            // 
            // btMax
            // 
            this.btMax.Image = global::Normetro.Frame.WinUI.Properties.Resources.max;
            this.btMax.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btMax.Name = "btMax";
            this.btMax.Size = new System.Drawing.Size(23, 27);
            // 
            // btOK
            // 
            this.btOK.Image = global::Normetro.Frame.WinUI.Properties.Resources.ok;
            this.btOK.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btOK.Name = "btOK";
            this.btOK.Text = Func.StrConv("确定");
            this.btOK.Size = new System.Drawing.Size(55, 27);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 30);
            // 
            // btClose
            // 
            this.btClose.Image = global::Normetro.Frame.WinUI.Properties.Resources.close;
            this.btClose.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btClose.Name = "btClose";
            this.btClose.Size = new System.Drawing.Size(55, 27);
            this.btClose.Text = Func.StrConv("关闭");
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.label6);
            this.panel1.Controls.Add(this.label3);
            this.panel1.Controls.Add(this.label5);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.txStyle);
            this.panel1.Controls.Add(this.txAttrib);
            this.panel1.Controls.Add(this.txDPrice);
            this.panel1.Controls.Add(this.txSkuName);
            this.panel1.Controls.Add(this.txSku);
            this.panel1.Controls.Add(this.label7);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(8, 19);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(825, 68);
            this.panel1.TabIndex = 1;
            // 
            // label6
            // 
            this.label6.Font = new System.Drawing.Font("宋体", 11F);
            this.label6.Location = new System.Drawing.Point(480, 0);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(72, 30);
            this.label6.TabIndex = 6;
            this.label6.Text = Func.StrConv("品名") + "：";
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label3
            // 
            this.label3.Font = new System.Drawing.Font("宋体", 11F);
            this.label3.Location = new System.Drawing.Point(240, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(72, 30);
            this.label3.TabIndex = 7;
            this.label3.Text = Func.StrConv("款号") + "：";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label5
            // 
            this.label5.Font = new System.Drawing.Font("宋体", 11F);
            this.label5.Location = new System.Drawing.Point(240, 32);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(72, 30);
            this.label5.TabIndex = 4;
            this.label5.Text = Func.StrConv("属性") + "：";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("宋体", 11F);
            this.label1.Location = new System.Drawing.Point(0, 31);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(72, 30);
            this.label1.TabIndex = 5;
            this.label1.Text = Func.StrConv("标准价") + "：";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // txStyle
            // 
            this.txStyle.BackColor = System.Drawing.SystemColors.Window;
            this.txStyle.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txStyle.Font = new System.Drawing.Font("宋体", 11.25F);
            this.txStyle.Location = new System.Drawing.Point(312, 5);
            this.txStyle.Name = "txStyle";
            this.txStyle.Size = new System.Drawing.Size(168, 25);
            this.txStyle.TabIndex = 9;
            // 
            // txAttrib
            // 
            this.txAttrib.BackColor = System.Drawing.SystemColors.Window;
            this.txAttrib.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txAttrib.Font = new System.Drawing.Font("宋体", 11.25F);
            this.txAttrib.Location = new System.Drawing.Point(312, 36);
            this.txAttrib.Name = "txAttrib";
            this.txAttrib.Size = new System.Drawing.Size(168, 25);
            this.txAttrib.TabIndex = 6;
            // 
            // txDPrice
            // 
            this.txDPrice.BackColor = System.Drawing.SystemColors.Window;
            this.txDPrice.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txDPrice.Font = new System.Drawing.Font("宋体", 11.25F);
            this.txDPrice.Location = new System.Drawing.Point(72, 36);
            this.txDPrice.Name = "txDPrice";
            this.txDPrice.Size = new System.Drawing.Size(168, 25);
            this.txDPrice.TabIndex = 5;
            // 
            // txSkuName
            // 
            this.txSkuName.BackColor = System.Drawing.SystemColors.Window;
            this.txSkuName.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txSkuName.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.txSkuName.Font = new System.Drawing.Font("宋体", 11.25F);
            this.txSkuName.Location = new System.Drawing.Point(552, 5);
            this.txSkuName.Name = "txSkuName";
            this.txSkuName.Size = new System.Drawing.Size(168, 25);
            this.txSkuName.TabIndex = 4;
            // 
            // txSku
            // 
            this.txSku.BackColor = System.Drawing.SystemColors.Window;
            this.txSku.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txSku.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.txSku.Font = new System.Drawing.Font("宋体", 11.25F);
            this.txSku.Location = new System.Drawing.Point(72, 5);
            this.txSku.Name = "txSku";
            this.txSku.Size = new System.Drawing.Size(168, 25);
            this.txSku.TabIndex = 1;
            // 
            // label7
            // 
            this.label7.Font = new System.Drawing.Font("宋体", 11F);
            this.label7.Location = new System.Drawing.Point(0, 0);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(72, 30);
            this.label7.TabIndex = 2;
            this.label7.Text = Func.StrConv("条码") + "：";
            this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // plChild
            // 
            this.plChild.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.plChild.Location = new System.Drawing.Point(11, 22);
            this.plChild.Name = "plChild";
            this.plChild.Size = new System.Drawing.Size(825, 394);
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
            this.userWait1.Size = new System.Drawing.Size(835, 415);
            this.userWait1.TabIndex = 12;
            this.userWait1.Visible = false;
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 30);
            // 
            // btContinue
            // 
            this.btContinue.Image = global::Normetro.Frame.WinUI.Properties.Resources._unchecked;
            this.btContinue.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btContinue.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btContinue.Name = "btContinue";
            this.btContinue.Size = new System.Drawing.Size(78, 27);
            this.btContinue.Text = Func.StrConv("连续");
            // 
            // OffPosAddSku
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(7, 16);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(847, 427);
            this.Controls.Add(this.gbMain);
            this.Controls.Add(this.userWait1);
            this.Controls.Add(this.plChild);
            this.Font = new System.Drawing.Font("宋体", 10F);
            this.Name = "OffPosAddSku";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Text = Func.StrConv("添加条码");
            this.KeyDown += new KeyEventHandler(OffPosAddSku_KeyDown);
            this.gbMain.ResumeLayout(false);
            this.toolAct.ResumeLayout(false);
            this.toolAct.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        public override void OnLoad()
		{
            // Titles, widths, percents and default values are parallel arrays with one entry per
            // field the search query returns; titles are translated only when Func.Lang is set.
            string[] cols = new string[] {"", "条码", "款号", "品名", "标准价", "属性" };
            if (!Func.IsNull(Func.Lang))
            {
                for (var i = 0; i < cols.Length; i++) cols[i] = Func.StrConv(cols[i]);
            }
            var widths = new int[] { 26, 150, 130, 200, 100, 120 };
            var percents = new int[] { 10, 6, 6, 6, 14, 10 };
            var defaultvalues = new string[] { "", "", "", "", "0.00", "" };
            OffPosMain.Instance.CreateGrid(grid1, cols, widths, percents, defaultvalues);

            // Grid column 1 receives the query's chk value, so it becomes an editable checkbox;
            // column 2 then holds the SKU.
            grid1.Column(1).CellType = CellTypeEnum.CheckBox;
            grid1.Column(1).Locked = false;

            grid1.DoubleClick += grid1_DoubleClick;

            txSku.Focus();

            // KeyPreview lets Enter pressed in any filter box reach OffPosAddSku_KeyDown.
            this.KeyPreview = true;
        }

        private void OnSearch()
		{
            // Each non-empty field appends an " and" clause after "1=1", so any combination works;
            // quotes are doubled. Example: SKU "A1" alone gives " and sku like '%A1%'". Price is
            // an exact match, not a like.
            string where = "";
            if (txSku.Text != "") where += " and sku like '%" + txSku.Text.Replace("'", "''") + "%'";
            if (txStyle.Text != "") where += " and style like '%" + txStyle.Text.Replace("'", "''") + "%'";
            if (txSkuName.Text != "") where += " and SkuName like '%" + txSkuName.Text.Replace("'", "''") + "%'";
            if (txDPrice.Text != "") where += " and DPrice = '" + txDPrice.Text.Replace("'", "''") + "'";
            if (txAttrib.Text != "") where += " and attrib like '%" + txAttrib.Text.Replace("'", "''") + "%'";
            // At most 1000 rows; the constant 0 for chk makes every row start unchecked.
            _Table = OffPosMain.Instance.SDB.ExecuteDataSet("select top (1000) 0 chk, sku,style,SkuName,DPrice,attrib from defsku a where 1=1 {0} order by sku", where).Tables[0];
            // Setting Rows to 1 keeps only the header row, clearing the previous results.
            grid1.Rows = 1;
            // Redraw is switched off while rows are added, then the grid is refreshed once.
            grid1.AutoRedraw = false;
            foreach (DataRow dr in _Table.Rows)
            {
                var items = new List<object>(dr.ItemArray);
                // Field values are joined with tabs in query order, one grid row per DataRow.
                grid1.AddItem(String.Join("\t", items.ConvertAll(x => x.ToString()).ToArray()), false);
            }
            grid1.AutoRedraw = true;
            grid1.Refresh();
        }

        private void toolAct_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            try
            {
                // Dispatches on the item name minus its two-letter prefix, e.g. "btContinue" gives
                // "Continue".
                switch (e.ClickedItem.Name.Substring(2))
                {
                    case "Continue":
                        var tb = (ToolStripButton)e.ClickedItem;
                        // OKClose reads this Checked state to decide whether to close.
                        tb.Checked = !tb.Checked;
                        tb.Image = tb.Checked ? Normetro.Frame.WinUI.Properties.Resources._checked : Normetro.Frame.WinUI.Properties.Resources._unchecked;
                        break;
                    case "SelAll":
                        selAll = !selAll;
                        e.ClickedItem.Image = selAll ? Normetro.Frame.WinUI.Properties.Resources._checked : Normetro.Frame.WinUI.Properties.Resources._unchecked;
                        // Rows start at 1 because row 0 is the header.
                        for (var i = 1; i < grid1.Rows; i++) grid1.Cell(i, 1).Text = selAll ? "1" : "0";
                        break;
                    case "Search": OnSearch(); break;
                    // Reading SelIds also clears the checkboxes it collects.
                    case "OK": OKClose(SelIds); break;
                    case "Max": panel1.Visible = !panel1.Visible; break;
                    case "Close": Close(); break;
                }
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
        }

        /// <summary>
        /// Builds one insert per SKU with om.GetInsertSql and sends them joined by ";" in a single
        /// ExecuteNonQuery. Two ids give "sql1;sql2". An empty list only shows a warning and
        /// returns its result.
        /// </summary>
        private bool OKClose(List<String> ids)
        {
            if (ids.Count == 0) return ShowWarning("请选择要添加的条码！");
            OffPosMain om = OffPosMain.Instance;
            var sqlList = new List<String>();
            foreach (var id in ids)
            {
                var dr = _Table.Select("SKU='" + id.Replace("'", "''") + "'")[0];
                sqlList.Add(om.GetInsertSql(dr, id, 1));
            }
            om.SDF.ExecuteNonQuery(Func.Join(sqlList, ";"));

            Func.Ding(true);
            // With Continue checked the window stays open for further picks.
            if (!btContinue.Checked) Close(); // 关闭窗口
            return true;
        }

        /// <summary>
        /// Runs on every close path, including after OK.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            OffPosMain om = OffPosMain.Instance;
            om.DtSave(null, 0); // 保存销售单
            om.SetFocus();
            base.OnClosing(e);
        }
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
        }

        private void grid1_DoubleClick(object Sender, System.EventArgs e)
        {
            try
            {
                var ids = new List<String>();
                // The header row is skipped, so double-clicking it leaves the list empty and
                // OKClose warns.
                if (grid1.ActiveCell.Row > 0) ids.Add(grid1.Cell(grid1.ActiveCell.Row, 2).Text); // SKU
                OKClose(ids);
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
        }

        /// <summary>
        /// 获取选择的列表
        /// </summary>
        private List<string> SelIds
        {
            get
            {
                // Collects SKUs from checked rows and unchecks them. If none are checked, it falls
                // back to the active data row: with nothing checked and row 3 active, it returns
                // that row's SKU.
                var ids = new List<String>();
                for (var i = 1; i < grid1.Rows; i++)
                {
                    if (grid1.Cell(i, 1).Text == "1")
                    {
                        ids.Add(grid1.Cell(i, 2).Text); // Sku
                        grid1.Cell(i, 1).Text = "0"; // 清除选择状态
                    }
                }
                if (ids.Count == 0 && grid1.ActiveCell.Row > 0 && grid1.ActiveCell.Row < grid1.Rows) ids.Add(grid1.Cell(grid1.ActiveCell.Row, 2).Text); // Sku
                return ids;
            }
        }

		#region static

        public static OffPosAddSku Instance
        {
            get
            {
                // A closed form is disposed, so a new one is created rather than reused.
                if (instance == null || instance.IsDisposed) instance = new OffPosAddSku();
                return OffPosAddSku.instance;
            }
        }
        #endregion

        private void OffPosAddSku_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter reruns the search with the current filters.
            if (e.KeyCode == Keys.Enter)
            {
                OnSearch();
            }
        }
    }
}
