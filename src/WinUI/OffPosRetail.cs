/*
 * Single-instance list of the offline till's bills, read through OffPosMain.SDF. The constructor
 * builds the layout by hand, and OnLoad defines both grids through OffPosMain.CreateGrid and
 * searches for today. OnSearch fills the upper grid from busretail with totals and marks bills not
 * yet uploaded. Entering a row, or a new search, reloads the lower grid with that bill's lines
 * from busretaildt. Upload is delegated to OffPosMain.DoUpload with this form's wait control.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
    /// <summary>
    /// 单机零售单列表：本机 PosRetail 库（OffPosMain.SDF）中按日期查询已结零售单，显示上传状态和明细，可上传未上传的单据。
    /// </summary>
    public class OffPosRetail : FormBase
    {
        private static OffPosRetail _instance;

        private GroupBox gbMain;
        private ToolStrip toolAct;
        private ToolStripLabel lbDate;
        private ToolStripTextBox txDate1;
        private ToolStripLabel lbTo;
        private ToolStripTextBox txDate2;
        private ToolStripButton btSearch;
        private ToolStripButton btUp;
        private ToolStripButton btClose;
        private SplitContainer split;
        private FlexCell.Grid grid1;
        private FlexCell.Grid grid2;
        private Label lbSum;
        private Panel plChild;
        private Normetro.Frame.Common.UserWait userWait1;
        private DataTable dtMaster;

        public OffPosRetail()
        {
            gbMain = new GroupBox();
            toolAct = new ToolStrip();
            lbDate = new ToolStripLabel("日期：");
            txDate1 = new ToolStripTextBox();
            lbTo = new ToolStripLabel("至");
            txDate2 = new ToolStripTextBox();
            btSearch = new ToolStripButton();
            btUp = new ToolStripButton();
            btClose = new ToolStripButton();
            split = new SplitContainer();
            grid1 = new FlexCell.Grid();
            grid2 = new FlexCell.Grid();
            lbSum = new Label();
            plChild = new Panel();
            userWait1 = new Normetro.Frame.Common.UserWait();
            SuspendLayout();
            toolAct.AutoSize = false;
            toolAct.Size = new Size(780, 32);
            toolAct.GripStyle = ToolStripGripStyle.Hidden;
            toolAct.BackColor = SystemColors.Window;
            toolAct.Font = new Font("宋体", 10.5F);
            toolAct.Name = "toolAct";
            txDate1.Size = new Size(90, 25);
            txDate2.Size = new Size(90, 25);
            txDate1.TextBox.MinimumSize = txDate2.TextBox.MinimumSize = new Size(90, 0);
            btSearch.Image = Properties.Resources.searchor;
            btSearch.Name = "btSearch";
            btSearch.Text = Const.Search;
            btUp.Image = Properties.Resources.export;
            btUp.Name = "btUp";
            btUp.Text = "上传";
            btClose.Image = Properties.Resources.close;
            btClose.Name = "btClose";
            btClose.Text = "关闭";
            toolAct.Items.AddRange(new ToolStripItem[] { lbDate, txDate1, lbTo, txDate2, btSearch, new ToolStripSeparator(), btUp,
                new ToolStripSeparator(), btClose });
            toolAct.ItemClicked += new ToolStripItemClickedEventHandler(toolAct_ItemClicked);
            split.Dock = DockStyle.Fill;
            split.Orientation = Orientation.Horizontal;
            // The upper pane holds the bills and the lower pane the lines of the selected bill.
            split.SplitterDistance = 260;
            split.Panel1.Controls.Add(grid1);
            split.Panel2.Controls.Add(grid2);
            grid1.Dock = DockStyle.Fill;
            grid1.Name = "grid1";
            grid2.Dock = DockStyle.Fill;
            grid2.Name = "grid2";
            lbSum.Dock = DockStyle.Bottom;
            lbSum.Height = 24;
            lbSum.ForeColor = Color.Red;
            lbSum.TextAlign = ContentAlignment.MiddleLeft;
            gbMain.Controls.Add(split);
            gbMain.Controls.Add(lbSum);
            // Docked controls are laid out from the last added back. So toolAct takes the top,
            // lbSum the bottom, and split fills what remains.
            gbMain.Controls.Add(toolAct);
            gbMain.Dock = DockStyle.Fill;
            gbMain.Padding = new Padding(8, 3, 8, 8);
            gbMain.Name = "gbMain";
            gbMain.Text = "零售单";
            plChild.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            plChild.Location = new Point(3, 3);
            plChild.Size = new Size(794, 554);
            plChild.Name = "plChild";
            plChild.Visible = false;
            userWait1.Anchor = plChild.Anchor;
            userWait1.BackColor = Color.Transparent;
            userWait1.Location = new Point(3, 3);
            userWait1.Size = new Size(794, 554);
            userWait1.Name = "userWait1";
            // plChild and userWait1 cover the whole form but start hidden.
            userWait1.Visible = false;
            BackColor = SystemColors.Window;
            ClientSize = new Size(800, 560);
            Controls.Add(gbMain);
            Controls.Add(plChild);
            Controls.Add(userWait1);
            Font = new Font("宋体", 10F);
            Name = "OffPosRetail";
            Padding = new Padding(3);
            Text = "零售单";
            ResumeLayout(false);
        }

        public static OffPosRetail Instance
        {
            get
            {
                // The form is rebuilt only when missing or disposed, so every caller shares one
                // open list.
                if (_instance == null || _instance.IsDisposed) _instance = new OffPosRetail();
                return _instance;
            }
        }

        public override void OnLoad()
        {
            try
            {
                Icon = GetIcon("others.ico");
                // Both bounds default to today in yyyyMMdd, the format billdate is compared in.
                txDate1.Text = txDate2.Text = DateTime.Today.ToString("yyyyMMdd");
                OffPosMain pos = OffPosMain.Instance;
                // Each grid gets parallel arrays with one entry per column: caption, width, a
                // numeric code and a display format.
                pos.CreateGrid(grid1,
                    new string[] { "单号", "日期", "店铺", "VIP", "营业员", "数量", "金额", "收银员", "收银时间", "上传" },
                    new int[] { 190, 80, 80, 100, 100, 60, 90, 80, 150, 50 },
                    new int[] { 0, 0, 0, 0, 0, 8, 8, 0, 0, 4 },
                    new string[] { "", "", "", "", "", "0", "0.00", "", "", "" });
                pos.CreateGrid(grid2,
                    new string[] { "条码", "品名", "款号", "零售价", "成交价", "数量", "金额", "状态" },
                    new int[] { 150, 150, 100, 80, 80, 60, 90, 60 },
                    new int[] { 0, 0, 0, 8, 8, 8, 8, 0 },
                    new string[] { "", "", "", "0.00", "0.00", "0", "0.00", "" });
                grid1.EnterRow += new FlexCell.Grid.EnterRowEventHandler(grid1_EnterRow);
                OnSearch();
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
        }

        /// <summary>按日期范围查询已结零售单</summary>
        public void OnSearch()
        {
            try
            {
                // Bounds are reduced to integers first, so only integer text reaches the query. A
                // start that converts to 0 sets no lower limit, and an end of 0 is widened to
                // 99999999.
                string d1 = Func.ConvertInt(txDate1.Text).ToString(), d2 = Func.ConvertInt(txDate2.Text).ToString();
                if (d2 == "0") d2 = "99999999";
                // billdate is compared as text, so the bounds behave numerically only when both
                // sides have eight digits. Only status 2 and isdel 0 rows are listed, newest
                // masterid first.
                dtMaster = OffPosMain.Instance.SDF.ExecuteDataSet(
                    "select masterid, billdate, store, vipno, emps, qty, famount, submiter, convert(nchar(19),submitdate,120) submitdate, isup from busretail where status=2 and isdel=0 and billdate>='{0}' and billdate<='{1}' order by masterid desc",
                    d1, d2).Tables[0];
                // Redraw is off while the cells are filled, and is turned back on with a refresh
                // at the end.
                grid1.AutoRedraw = false;
                grid1.Rows = 1;
                // Setting Rows to 1 first drops the old data rows and keeps the header. One grid
                // row per bill is then added.
                grid1.Rows = dtMaster.Rows.Count + 1;
                decimal qty = 0, amt = 0; int notUp = 0;
                for (int i = 0; i < dtMaster.Rows.Count; i++)
                {
                    DataRow dr = dtMaster.Rows[i];
                    // Grid rows and columns start at 1 after the header. The first nine query
                    // columns map to grid columns 1 to 9 in select order.
                    for (int j = 0; j < 9; j++) grid1.Cell(i + 1, j + 1).Text = Func.ConvertStr(dr[j]);
                    bool up = Func.ConvertFlg(dr["isup"]);
                    grid1.Cell(i + 1, 10).Text = up ? "是" : "否";
                    // Bills not uploaded are counted and drawn red across all ten columns.
                    if (!up) { notUp++; grid1.Range(i + 1, 1, i + 1, 10).ForeColor = Color.Red; }
                    qty += Func.ConvertMoney(dr["qty"]);
                    amt += Func.ConvertMoney(dr["famount"]);
                }
                grid1.AutoRedraw = true;
                grid1.Refresh();
                // E.g. three bills with quantities 2, 1 and 4, one of them not uploaded, read 共 3
                // 单，数量 7 … 未上传 1 单.
                lbSum.Text = string.Format("共 {0} 单，数量 {1:0}，金额 {2:0.00}，未上传 {3} 单", dtMaster.Rows.Count, qty, amt, notUp);
                // The lower grid follows the first (newest) bill, or is emptied when nothing
                // matched.
                ShowDetail(dtMaster.Rows.Count > 0 ? Func.ConvertStr(dtMaster.Rows[0][0]) : null);
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
        }

        private void grid1_EnterRow(object Sender, FlexCell.Grid.EnterRowEventArgs e)
        {
            // Grid row 1 is dtMaster row 0. The header row and rows beyond the data are ignored.
            if (dtMaster != null && e.Row > 0 && e.Row <= dtMaster.Rows.Count)
                ShowDetail(Func.ConvertStr(dtMaster.Rows[e.Row - 1][0]));
        }

        private void ShowDetail(string masterId)
        {
            grid2.AutoRedraw = false;
            // Clears the old lines first, so a null ID leaves only the header.
            grid2.Rows = 1;
            if (masterId != null)
            {
                // Single quotes are doubled so the ID stays inside the SQL string literal.
                DataTable dt = OffPosMain.Instance.SDF.ExecuteDataSet(
                    "select sku, skuname, style, dprice, fprice, qty, famount, status from busretaildt where masterid='{0}' order by id",
                    masterId.Replace("'", "''")).Tables[0];
                grid2.Rows = dt.Rows.Count + 1;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    for (int j = 0; j < 7; j++) grid2.Cell(i + 1, j + 1).Text = Func.ConvertStr(dt.Rows[i][j]);
                    int st = Func.ConvertInt(dt.Rows[i][7]);
                    // Status text comes from Func.GetStatus with OffPosMain.S_RETAILRET: true
                    // shows 退货, otherwise 正常.
                    grid2.Cell(i + 1, 8).Text = Func.GetStatus(OffPosMain.S_RETAILRET, st) ? "退货" : "正常";
                }
            }
            grid2.AutoRedraw = true;
            grid2.Refresh();
        }

        private void toolAct_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // No search runs after uploading, so the 上传 column changes only on the next search.
            if (e.ClickedItem == btSearch) OnSearch();
            else if (e.ClickedItem == btUp) OffPosMain.Instance.DoUpload(userWait1);
            else if (e.ClickedItem == btClose) Close();
        }
    }
}
