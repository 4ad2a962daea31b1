/*
 * Runs an online point-of-sale screen around one open retail bill. OnLoad reads the cashier store
 * from app settings, asking for one first if none is set. It then gets or creates the bill through
 * TmpRetail_Create and builds B for the master table and B2 for the detail grid, filtered by
 * MASTERID=ItemId. Function keys and toolbar clicks both go through ItemClicked, which opens child
 * dialogs with OpenChild. When an input, edit, promotion or payment dialog closes, the bill is
 * reloaded with SetEdit, or a new one is opened, so the header labels and grid show what the child
 * wrote. Instance exposes the open screen to those dialogs.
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
    /// 联网 POS 零售：主表 TMPRETAIL（B，表 707）+ 明细 TMPRETAILDT（B2，表 708，列表由 Builder 生成）。
    /// 功能键同单机 OffPosMain：F1 工具栏、F2 新单、F3 营业员、F4 换购、F5 付款、F6 改价、F7 改数量、F8 改金额、F9 打折、F11 日期、F12 VIP。
    /// 其他：零售单表的自定义动作（如 VIP新增/修改）。
    /// StatusDt 为扫入明细的状态：1 正常、8 退货、32 取货、64 退订。
    /// </summary>
    public class PosMain : FormBase
    {
        public const int TMPRETAIL = 707;

        /// <summary>
        /// Set in OnLoad, and cleared on dispose only if it still points at this form, so disposing
        /// an older screen keeps a newer one registered.
        /// </summary>
        public static PosMain Instance { get; set; }

        #region 窗口部件
        private GroupBox gbMain;
        private Panel plTop;
        private TabControl tabSubItem;
        private TabPage tabPage1;
        private Panel plFoot;
        private ToolStrip tool1;
        private Panel plChild;
        private Normetro.Frame.Common.UserWait userWait1;
        /// <summary>
        /// Each label keeps its caption in Tag, and display code writes Tag plus the value, so the
        /// caption survives every update.
        /// </summary>
        private Label lbStore, lbMasterId, lbBillDate, lbVip, lbEmps, lbStatus, lbAmount;
        #endregion

        #region 成员
        /// <summary>
        /// Detail builder. It is null until OnLoad completes, and ItemClicked and SetEdit test for
        /// that before using it.
        /// </summary>
        public Builder B2;
        /// <summary>
        /// Generated field names of the detail columns, looked up once after B2 exists.
        /// </summary>
        public FX FX;
        /// <summary>
        /// Id of the tmpretail row being edited. SetEdit keeps B2's list filter and B._ItemId in
        /// step with it.
        /// </summary>
        public int ItemId;
        public int VipId;
        public int StoreId;
        public string Store = "";
        public string StoreNo = "";
        public string StoreName = "";
        public string VipNo = "";
        public string VipMobil = "";
        /// <summary>VIP 输入框中找不到会员的卡号或手机号（VIP新增时带入）</summary>
        public string VipKey = "";
        public string BillDate = "";
        public decimal FAmount;
        public decimal Qty;
        public int StatusDt = 1;
        /// <summary>预约模式：显示取货、退订按钮</summary>
        public bool PosOrder;
        private PosInput inVip, inEmp;
        private PosDate posDate;
        #endregion

        public PosMain()
        {
            InitializeComponent();
            Disposed += delegate { if (Instance == this) Instance = null; };
        }

        private Label NewInfo(string name, string text, int width)
        {
            Label lb = new Label();
            lb.Name = name;
            lb.AutoSize = false;
            lb.Size = new Size(width, 28);
            lb.Dock = DockStyle.Left;
            lb.TextAlign = ContentAlignment.MiddleLeft;
            lb.Font = new Font("宋体", 11F);
            lb.Tag = text;
            lb.Text = text;
            return lb;
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.gbMain = new GroupBox();
            this.plTop = new Panel();
            this.tabSubItem = new TabControl();
            this.tabPage1 = new TabPage();
            this.plFoot = new Panel();
            this.tool1 = new ToolStrip();
            this.plChild = new Panel();
            this.userWait1 = new Normetro.Frame.Common.UserWait();
            this.lbStore = NewInfo("lbStore", "店铺：", 200);
            this.lbMasterId = NewInfo("lbMasterId", "单号：", 220);
            this.lbBillDate = NewInfo("lbBillDate", "日期：", 130);
            this.lbVip = NewInfo("lbVip", "VIP：", 180);
            this.lbEmps = NewInfo("lbEmps", "营业员：", 180);
            this.lbStatus = NewInfo("lbStatus", "状态：", 100);
            this.lbAmount = NewInfo("lbAmount", "金额：", 160);
            this.lbAmount.ForeColor = Color.Red;
            this.lbAmount.Font = new Font("宋体", 14F, FontStyle.Bold);
            this.lbAmount.AutoSize = true; // as wide as the amount
            this.gbMain.SuspendLayout();
            this.plTop.SuspendLayout();
            this.SuspendLayout();
            // plTop：单据信息（Dock=Left 从后往前排）
            this.plTop.Dock = DockStyle.Top;
            this.plTop.Name = "plTop";
            this.plTop.Size = new Size(800, 30);
            this.plTop.Controls.AddRange(new Control[] { lbAmount, lbStatus, lbEmps, lbVip, lbBillDate, lbMasterId, lbStore });
            // tabSubItem：零售明细（扫码条、明细表格和导航条由 Builder.GetEditSubInit 生成）
            this.tabSubItem.Dock = DockStyle.Fill;
            this.tabSubItem.Name = "tabSubItem";
            this.tabSubItem.Controls.Add(this.tabPage1);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Text = "零售明细";
            this.tabPage1.BackColor = SystemColors.Window;
            // plFoot：功能键
            this.plFoot.Dock = DockStyle.Bottom;
            this.plFoot.Name = "plFoot";
            this.plFoot.Size = new Size(800, 45);
            this.plFoot.Controls.Add(this.tool1);
            this.tool1.Dock = DockStyle.Fill;
            this.tool1.AutoSize = false;
            this.tool1.Font = new Font("宋体", 11F);
            this.tool1.GripStyle = ToolStripGripStyle.Hidden;
            this.tool1.Name = "tool1";
            string[,] keys = { { "F2", "新单" }, { "F3", "营业员" }, { "F4", "换购" }, { "F5", "付款" }, { "F6", "改价" }, { "F7", "改数量" },
                { "F8", "改金额" }, { "F9", "打折" }, { "F11", "日期" }, { "F12", "VIP" } };
            for (int i = 0; i < keys.GetLength(0); i++)
            {
                ToolStripButton bt = new ToolStripButton();
                bt.Name = "bt" + keys[i, 0];
                bt.Text = keys[i, 0] + " " + Func.StrConv(keys[i, 1]);
                this.tool1.Items.Add(bt);
                this.tool1.Items.Add(new ToolStripSeparator());
            }
            this.tool1.ItemClicked += new ToolStripItemClickedEventHandler(this.tool1_ItemClicked);
            // gbMain
            this.gbMain.Controls.Add(this.tabSubItem);
            this.gbMain.Controls.Add(this.plTop);
            this.gbMain.Controls.Add(this.plFoot);
            this.gbMain.Dock = DockStyle.Fill;
            this.gbMain.Name = "gbMain";
            this.gbMain.Padding = new Padding(8, 3, 8, 8);
            this.gbMain.Text = "零售";
            // plChild
            this.plChild.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.plChild.Location = new Point(5, 16);
            this.plChild.Name = "plChild";
            this.plChild.Size = new Size(790, 580);
            this.plChild.Visible = false;
            // userWait1
            this.userWait1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.userWait1.BackColor = Color.Transparent;
            this.userWait1.Location = new Point(3, 3);
            this.userWait1.Name = "userWait1";
            this.userWait1.Size = new Size(794, 594);
            this.userWait1.Visible = false;
            // PosMain
            this.AutoScaleBaseSize = new Size(7, 16);
            this.BackColor = SystemColors.Window;
            this.ClientSize = new Size(800, 600);
            this.Controls.Add(this.gbMain);
            this.Controls.Add(this.plChild);
            this.Controls.Add(this.userWait1);
            this.Font = new Font("宋体", 10F);
            this.Name = "PosMain";
            this.Padding = new Padding(3);
            this.Text = "零售";
            this.KeyPreview = true;
            this.KeyDown += new KeyEventHandler(this.PosMain_KeyDown);
            this.plTop.ResumeLayout(false);
            this.gbMain.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #region 载入
        public override void OnLoad()
        {
            try
            {
                Instance = this;
                Func.POSShow(-1);
                Store = GetAppSet("Store");
                StoreNo = GetAppSet("StoreNo");
                StoreName = GetAppSet("StoreName");
                if (Func.IsNull(Store))
                {
                    // 没有指定收银店铺时先选择
                    btStore_Click(null, null);
                    // Loading stops here. The store dialog's close handler calls OnLoad again
                    // while B2 is still null.
                    return;
                }
                // max(id) yields a single id even if several rows share the store code.
                StoreId = Func.ConvertInt(DB.ExecuteScalarStr("select max(id) from defstore where store=:1 and cid=:2", Store, CID));
                lbStore.Text = lbStore.Tag + (Func.IsNull(StoreName) ? Store : StoreName);
                BillDate = DateTime.Today.ToString("yyyyMMdd");

                // The bill id must exist before the builders are made, because MasterFilter embeds
                // it in B2's list condition.
                ItemId = NewBill();
                B = new Builder(this, TableId > 0 ? TableId : TMPRETAIL);
                B._ItemId = ItemId;
                B.canSave = true;
                B2 = new Builder(this, TSQL.TMPRETAILDT, MasterFilter(), B);
                B2.GetEditSubInit(tabPage1);
                // After each detail search, the total and the image window are refreshed.
                B2.AfterSearch += delegate { ShowAmount(); ShowImages(); };
                FX = new FX();
                FX.Qty = B2.GetFx("QTY");
                FX.RPrice = B2.GetFx("RPRICE");
                FX.RAmount = B2.GetFx("RAMOUNT");
                FX.FAmount = B2.GetFx("FAMOUNT");
                FX.Status = B2.GetFx("STATUS");
                FX.OrgMId = B2.GetFx("ORGMID");
                FX.Discount = B2.GetFx("DISCOUNT");
                FX.DisId = B2.GetFx("DISID");
                FX.NoPrice = B2.GetFx("NOPRICE");
                // With an empty old list, only the buttons in the user's setting are hidden.
                HideTool("");
                AddOthers();
                // ItemId already equals this id, so SetEdit skips the filter swap and just loads
                // the header and detail.
                SetEdit(ItemId);
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
        }

        /// <summary>其他：零售单表（B）修改时显示的自定义动作（如 VIP新增/修改），同编辑界面的其他菜单</summary>
        private void AddOthers()
        {
            // Stops a second Others menu being added when loading runs again.
            if (tool1.Items.ContainsKey("btOthers")) return;
            ToolStripDropDownButton others = new ToolStripDropDownButton(Func.StrConv("其他"));
            others.Name = "btOthers";
            foreach (Column c in B.T.Columns)
                if (c.InputType == InputType.Others && c.IsModifyDisp)
                {
                    // A fresh copy per iteration makes each menu item call item_Click with its own
                    // column.
                    Column col = c;
                    ToolStripMenuItem it = new ToolStripMenuItem(col.DispName);
                    it.Tag = col;
                    it.Click += delegate { B.item_Click(col.DispName, col); };
                    others.DropDownItems.Add(it);
                }
            // The menu is added only when at least one column qualifies.
            if (others.DropDownItems.Count > 0) tool1.Items.Add(others);
        }

        private string MasterFilter()
        {
            Table t = FM.Tables[TSQL.TMPRETAILDT];
            // Falls back to the literal TMPRETAILDT.MASTERID when the table definition lacks the
            // column. Example: ItemId 57 gives TMPRETAILDT.MASTERID=57.
            string name = t != null && t.ContainsName("MASTERID") ? t["MASTERID"].FullName : "TMPRETAILDT.MASTERID";
            return name + "=" + ItemId;
        }

        /// <summary>本收银员本机未结的零售单，没有时新建，返回 TMPRETAIL.ID</summary>
        private int NewBill()
        {
            return Func.ConvertInt(DB.ExecuteScalar("TmpRetail_Create", CID, StoreId, StoreNo, UserId, BillDate));
        }
        #endregion

        #region 单据显示
        /// <summary>载入零售单 id：主表信息和明细</summary>
        public void SetEdit(int id)
        {
            try
            {
                if (id != ItemId && B2 != null)
                {
                    // 明细改看另一张单：替换列表语句中的主表条件（同 Builder 切换子表的方式）
                    string old = B2._cascadeSql;
                    ItemId = id;
                    string now = MasterFilter();
                    if (!Func.IsNull(old))
                    {
                        B2.SQLS = B2.SQLS.Replace(old, now);
                        B2.SQLP = B2.SQLP.Replace(old, now);
                        B2.SQLE = B2.SQLE.Replace(old, now);
                    }
                    B2._cascadeSql = now;
                }
                // Set again for the first load, when the block above is skipped.
                ItemId = id;
                if (B != null) B._ItemId = id;

                DataRow dr = DB.ExecuteDataRowStr("select * from tmpretail where id=:1", id);
                if (dr != null)
                {
                    // Columns the row lacks read as empty through Get instead of throwing.
                    MasterId = Get(dr, "MASTERID");
                    if (!Func.IsNull(Get(dr, "BILLDATE"))) ShowDate(Get(dr, "BILLDATE"));
                    FAmount = Func.ConvertMoney(Get(dr, "FAMOUNT"));
                    Qty = Func.ConvertMoney(Get(dr, "QTY"));
                    VipId = Func.ConvertInt(Get(dr, "VIPID"));
                    lbEmps.Text = lbEmps.Tag + Get(dr, "EMPS");
                }
                lbMasterId.Text = lbMasterId.Tag + Func.ConvertStr(MasterId);
                // The VIP row comes from GetPosVipById2; an id of 0 clears the VIP label and
                // fields.
                ShowVip(VipId == 0 ? null : DB.ExecuteDataRow("GetPosVipById2", VipId, ItemId));
                ShowStatus();
                // DoSearch reloads the grid, and through AfterSearch that recomputes the total and
                // refreshes the images.
                if (B2 != null) B2.DoSearch();
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
        }

        private static string Get(DataRow dr, string col)
        {
            return dr.Table.Columns.Contains(col) ? Func.ConvertStr(dr[col]) : "";
        }

        private void ShowAmount()
        {
            // The total is recomputed from non-deleted grid rows when the FAMOUNT field exists;
            // otherwise the header value read by SetEdit is shown. Example: rows of 30 and 20.5
            // plus a deleted row of 10 give 50.5.
            if (B2 != null && B2.DataTable != null && !Func.IsNull(FX.FAmount) && B2.DataTable.Columns.Contains(FX.FAmount))
            {
                decimal amt = 0;
                foreach (DataRow r in B2.DataTable.Rows)
                    if (r.RowState != DataRowState.Deleted) amt += Func.ConvertMoney(r[FX.FAmount]);
                FAmount = amt;
            }
            lbAmount.Text = lbAmount.Tag + Func.ToRMB(FAmount);
            Func.POSShow(2, FAmount);
        }

        /// <summary>本单商品的款号交给商品图片窗口（Ctrl+Q）</summary>
        private void ShowImages()
        {
            List<string> styles = new List<string>();
            // The distinct styles of the saved detail, sorted and joined with commas (for example
            // A1,B2), are the format PosImages.SetImage splits.
            foreach (DataRow r in DB.ExecuteDataSetStr("select distinct k.style from tmpretaildt d, defskuview k where k.id=d.skuid and d.masterid=:1 order by k.style", ItemId).Tables[0].Rows)
                styles.Add(Func.ConvertStr(r[0]));
            FormMain.Instance.SetImages(Func.Join(styles, ","), "STYLE");
        }

        private void ShowStatus()
        {
            string s = "正常";
            if (StatusDt == 8) s = "退货";
            else if (StatusDt == 32) s = "取货";
            else if (StatusDt == 64) s = "退订";
            lbStatus.Text = lbStatus.Tag + Func.StrConv(s);
            // Any state other than normal is shown in red.
            lbStatus.ForeColor = StatusDt == 1 ? Color.Black : Color.Red;
        }

        public object MasterId { get; set; }

        /// <summary>显示 VIP（GetPosVipById2 的行，null 为清除）</summary>
        public void ShowVip(DataRow dr)
        {
            if (dr == null)
            {
                VipId = 0;
                VipNo = VipMobil = "";
                // Tag alone restores the bare caption.
                lbVip.Text = lbVip.Tag.ToString();
                return;
            }
            if (dr.Table.Columns.Contains("ID")) VipId = Func.ConvertInt(dr["ID"]);
            // Showing a found VIP clears the pending unmatched key.
            VipKey = "";
            VipNo = Get(dr, "VIPNO");
            VipMobil = Get(dr, "MOBIL");
            string name = Get(dr, "VIPNAME");
            // VIPNAME is preferred; NAME is used when VIPNAME is empty or missing.
            if (name == "") name = Get(dr, "NAME");
            lbVip.Text = lbVip.Tag + VipNo + (name == "" ? "" : " " + name);
        }

        /// <summary>营业员分摊写入当前零售单</summary>
        public void ShowEmps(Dictionary<string, decimal> emps, string name)
        {
            // Splits are sent as <T><R><E>id</E><D>share</D></R>…</T>, and Escape stops ids
            // containing markup characters from breaking the XML. Example: E01 at 60 and E02 at 40
            // give two R elements. A null map still sends an empty <T></T>.
            System.Text.StringBuilder xml = new System.Text.StringBuilder("<T>");
            if (emps != null)
                foreach (KeyValuePair<string, decimal> kv in emps)
                    xml.AppendFormat("<R><E>{0}</E><D>{1}</D></R>", System.Security.SecurityElement.Escape(kv.Key), kv.Value);
            xml.Append("</T>");
            DB.ExecuteNonQuery("TmpRetail_SetEmps", ItemId, xml.ToString());
            lbEmps.Text = lbEmps.Tag + name;
        }

        /// <summary>显示营业日期（yyyyMMdd）</summary>
        public void ShowDate(string date)
        {
            BillDate = date;
            lbBillDate.Text = lbBillDate.Tag + date;
        }
        #endregion

        #region 功能键
        private void tool1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Stripping the bt prefix lets toolbar clicks reach ItemClicked with the same key
            // names as the keyboard, e.g. btF5 becomes F5. btOthers becomes Others, which matches
            // no case.
            if (e.ClickedItem.Name.StartsWith("bt")) ItemClicked(e.ClickedItem.Name.Substring(2));
        }

        private void PosMain_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode >= Keys.F1 && e.KeyCode <= Keys.F12 && !e.Alt && !e.Control)
            {
                // Function keys act only when no child form occupies plChild.
                if (!plChild.Visible || plChild.Controls.Count == 0)
                {
                    ItemClicked(e.KeyCode.ToString());
                    e.Handled = true;
                }
            }
        }

        /// <summary>执行功能键 F1..F12</summary>
        public void ItemClicked(string fn)
        {
            try
            {
                // Nothing runs before OnLoad has built B2, for example while the store is still
                // unset.
                if (B2 == null) return;
                switch (fn)
                {
                    case "F1": plFoot.Visible = !plFoot.Visible; break;
                    case "F2": F2(); break;
                    case "F3": OpenInput(ref inEmp, POSInputType.Emp); break;
                    case "F4": F4(); break;
                    case "F5": F5(); break;
                    case "F6": OpenEdit(Keys.F6); break;
                    case "F7": OpenEdit(Keys.F7); break;
                    case "F8": OpenEdit(Keys.F8); break;
                    case "F9": OpenEdit(Keys.F9); break;
                    case "F11":
                        // The date dialog is reused until it is disposed, and it gets the current
                        // date after it opens.
                        if (posDate == null || posDate.IsDisposed) posDate = new PosDate();
                        OpenChild(posDate);
                        posDate.LoadDate(BillDate);
                        break;
                    case "F12": OpenInput(ref inVip, POSInputType.VIP); break;
                }
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
        }

        /// <summary>开新单（当前单没有明细时沿用）</summary>
        private void F2()
        {
            StatusDt = 1;
            SetEdit(NewBill());
            Func.POSShow(0);
        }

        private void OpenInput(ref PosInput input, POSInputType type)
        {
            if (input == null || input.IsDisposed) input = new PosInput(type);
            PosInput x = input;
            // Child_FormClosed unsubscribes itself, so a reused dialog is subscribed once per
            // opening without piling up handlers.
            x.FormClosed += Child_FormClosed;
            OpenChild(x);
        }

        private void OpenEdit(Keys type)
        {
            // Select() returns only rows that are not deleted.
            DataRow[] rows = B2.DataTable == null ? new DataRow[0] : B2.DataTable.Select();
            if (rows.Length == 0) { ShowWarning("没有商品！"); return; }
            DataRow row = null;
            // A failure reading ActiveRow counts as no selection. F9 can go on without a selected
            // row.
            try { row = B2.ActiveRow; } catch { }
            if (row == null && type != Keys.F9) { ShowWarning("请选择商品！"); return; }
            PosEdit edit = new PosEdit(type);
            edit.FormClosed += Child_FormClosed;
            OpenChild(edit);
            edit.LoadData(rows, row);
        }

        /// <summary>换购：本单够得上的换购促销（GetPosDisEx 的第一个）在 DisEditEx 中扫入换购商品</summary>
        private void F4()
        {
            // Only the first promotion the procedure returns is offered.
            DataRow dr = DB.ExecuteDataRow("GetPosDisEx", ItemId);
            if (dr == null) { ShowWarning("本单没有可参加的换购促销！"); return; }
            DisEditEx dis = new DisEditEx();
            dis.DISID = Func.ConvertInt(dr["ID"]);
            dis.DISNAME = Func.ConvertStr(dr["DISNAME"]);
            dis.SCALE = Func.ConvertInt(dr["SCALE"]);
            dis.FormClosed += Child_FormClosed;
            OpenChild(dis);
        }

        private void F5()
        {
            // Recalculating first makes the amount passed to payment match the grid.
            ShowAmount();
            if (B2.DataTable == null || B2.DataTable.Rows.Count == 0) { ShowWarning("没有商品！"); return; }
            PosPay pay = new PosPay();
            pay.ItemId = ItemId;
            pay.MasterId = Func.ConvertStr(MasterId);
            pay.FAmount = FAmount;
            pay.FormClosed += delegate
            {
                // Only a completed payment starts the next bill; cancelling leaves the current
                // bill open.
                if (pay.DialogResult == DialogResult.OK)
                {
                    // 付款成功：开下一单
                    F2();
                }
            };
            OpenChild(pay);
        }

        private void Child_FormClosed(object sender, FormClosedEventArgs e)
        {
            ((Form)sender).FormClosed -= Child_FormClosed;
            // Reloads the current bill so the labels and grid show what the child wrote.
            SetEdit(ItemId);
        }
        #endregion

        #region 工具条按钮（Builder.Commands 调用）
        /// <summary>切换收银店铺</summary>
        public void btStore_Click(object sender, EventArgs e)
        {
            PosStore store = new PosStore();
            store.FormClosed += delegate
            {
                if (store.DialogResult == DialogResult.OK)
                {
                    // 店铺改了：重新载入
                    if (B2 == null) OnLoad();
                    else
                    {
                        // The same lookups as OnLoad, followed by a new bill for the new store.
                        Store = GetAppSet("Store");
                        StoreNo = GetAppSet("StoreNo");
                        StoreName = GetAppSet("StoreName");
                        StoreId = Func.ConvertInt(DB.ExecuteScalarStr("select max(id) from defstore where store=:1 and cid=:2", Store, CID));
                        lbStore.Text = lbStore.Tag + (Func.IsNull(StoreName) ? Store : StoreName);
                        F2();
                    }
                }
            };
            OpenChild(store);
        }

        /// <summary>退货登记：扫入的商品记为退货，再点回到正常</summary>
        public void btRet_Click(object sender, EventArgs e)
        {
            // Toggle: 1 goes to 8 and 8 back to 1; from 32 or 64 it goes straight to 8.
            StatusDt = StatusDt == 8 ? 1 : 8;
            ShowStatus();
        }

        /// <summary>预约取货(32)/退订(64)，再点回到正常</summary>
        public void btOrd_Click(int status)
        {
            // Example: status 32 when already 32 returns to 1; from 8 it switches directly to 32.
            StatusDt = StatusDt == status ? 1 : status;
            ShowStatus();
        }

        /// <summary>
        /// 挂单（btTmpOrd）：保留当前单开新单；取单（btTmpOrdPay）、取单退货（btTmpOrdRet）：从本店挂起的单中选择载入。
        /// </summary>
        public void btTmpOrder(string name)
        {
            if (name == "btTmpOrd")
            {
                DB.ExecuteNonQuery("TmpRetail_Hang", ItemId, UserId);
                F2();
                return;
            }
            Selector sel = new Selector();
            sel.Multi = false;
            sel.TableId = TableId > 0 ? TableId : TMPRETAIL;
            // Lists only this store's other bills; the bill being edited is excluded.
            sel.Cascade = "TMPRETAIL.STOREID=" + StoreId + " AND TMPRETAIL.ID<>" + ItemId;
            sel.FormClosing += delegate
            {
                // ActiveIndex is used as the bill id and must be positive to load anything.
                if (sel.DialogResult == DialogResult.OK && sel.ActiveIndex > 0)
                {
                    // Retrieving a bill for return switches the status to return (8); any other
                    // retrieval resets it to normal.
                    StatusDt = name == "btTmpOrdRet" ? 8 : 1;
                    SetEdit(sel.ActiveIndex);
                }
            };
            OpenChild(sel);
        }

        /// <summary>
        /// 按用户设置 Const.USERPOSTOOL（逗号分隔的按钮名）隐藏明细导航条上的按钮，old 为原来隐藏的按钮（先恢复）。
        /// </summary>
        public void HideTool(string old)
        {
            if (B2 == null || B2._Navi == null) return;
            // An empty setting hides nothing.
            List<string> hide = new List<string>(Func.IsNull(Const.USERPOSTOOL) ? new string[0] : Const.USERPOSTOOL.Split(','));
            if (!Func.IsNull(old))
                foreach (string n in old.Split(','))
                    if (B2._Navi.Items.ContainsKey(n) && !hide.Contains(n)) B2._Navi.Items[n].Visible = true;
            foreach (string n in hide)
                if (B2._Navi.Items.ContainsKey(n)) B2._Navi.Items[n].Visible = false;
        }
        #endregion
    }
}
