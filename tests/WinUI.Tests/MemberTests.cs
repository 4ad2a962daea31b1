using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Normetro.Frame.Common;
using Normetro.Frame.WinUI;
using OutsideApis;
using Xunit;
using static WinUI.Tests.Gui;

namespace WinUI.Tests
{
    /// <summary>
    /// Members, their top-ups and addresses, store rights, card making, SMS triggers and coupons,
    /// on the stand-in server's seed stubs/AppServer/sql/A3_members.sql, each started from its module.
    /// </summary>
    public class MemberTests
    {
        static FormBase Ui { get { return (FormBase)Func.UI; } }

        static string Scalar(string sql, params object[] args) { return Ui.DB.ExecuteScalarStr(sql, args); }

        /// <summary>Shows a fresh main window, opens module mod from it as its menu does and plays the steps.</summary>
        static UiScript RunModule(int mod, Action<FormMain, UiScript> steps)
        {
            FieldInfo f = typeof(FormMain).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic);
            FormMain old = (FormMain)f.GetValue(null);
            if (old != null && !old.IsDisposed) old.Dispose();
            f.SetValue(null, null);
            FormMain main = FormMain.Instance;
            UiScript ui = new UiScript();
            ui.Then(() => main.Visible).Then(() => main.OpenModule(mod));
            steps(main, ui);
            ui.Then(() => main.Close());
            // What the windows' wait overlays show, kept each second while the main window is open.
            string waits = "";
            Timer t = new Timer { Interval = 1000 };
            t.Tick += delegate { if (!main.IsDisposed) waits = Waits(main); };
            main.Shown += delegate { t.Start(); };
            main.FormClosed += delegate { t.Stop(); };
            try { ui.Run(() => main.ShowDialog(), 40000); }
            catch (TimeoutException e) { throw new TimeoutException(e.Message + "; messages: " + string.Join(" | ", ui.Messages) + "; waits: " + waits); }
            finally { t.Dispose(); }
            ui.Messages.Remove("是否要退出系统？");
            return ui;
        }

        /// <summary>The errors shown on the wait overlays of the open windows (what a timed-out script left).</summary>
        static string Waits(Control root)
        {
            List<string> l = new List<string>();
            foreach (UserWait w in All<UserWait>(root).Where(x => x.Visible))
            {
                Control[] msg = w.Controls.Find("txMsg", true);
                l.Add(w.Parent.GetType().Name + ":" + (msg.Length > 0 ? msg[0].Text : "?"));
            }
            return string.Join(" | ", l);
        }

        static DataList ModuleDoc(int modId)
        {
            foreach (Form f in Application.OpenForms)
                if (f is DataList && ((DataList)f).ModuleId == modId && f.Visible) return (DataList)f;
            return null;
        }

        static bool Idle(FormBase f) { return !UiScript.Find<UserWait>(f, "userWait1").Visible; }

        /// <summary>The module's list, once loaded, selects the row showing text and opens it with 修改; true once done.</summary>
        static bool OpenDoc(int mod, string text)
        {
            DataList l = ModuleDoc(mod);
            if (l == null || l.B == null || l.B.DataTable == null || !Idle(l)) return false;
            FlexCell.Grid g = UiScript.Find<FlexCell.Grid>(l, "grid1");
            for (int r = 1; r < g.Rows; r++)
                for (int c = 1; c < g.Cols; c++)
                    if (g.Cell(r, c).Text == text)
                    {
                        g.Cell(r, c).SetFocus();
                        Click(Tool(l, "btUpdate"));
                        return true;
                    }
            return false;
        }

        /// <summary>The loaded edit form of table tableId under root (a module's list or the till), else null.</summary>
        static DataEdit Edit(Control root, int tableId)
        {
            DataEdit e = root == null ? null : All<DataEdit>(root).FirstOrDefault(x => !x.IsDisposed && x.Visible && x.B != null && x.B.T != null && x.B.T.ID == tableId);
            return e != null && Idle(e) ? e : null;
        }

        static Control Box(DataEdit e, string column)
        {
            PanelEx p = All<PanelEx>(e).FirstOrDefault(x => x.C.ColumnName == column);
            return p == null ? null : p.Control;
        }

        /// <summary>The 其他 item of that text under root.</summary>
        static ToolStripItem Other(Control root, string text)
        {
            foreach (ToolStrip ts in All<ToolStrip>(root))
                foreach (ToolStripItem it in ts.Items)
                {
                    ToolStripDropDownItem dd = it as ToolStripDropDownItem;
                    if (dd != null)
                        foreach (ToolStripItem sub in dd.DropDownItems)
                            if (sub.Text == text) return sub;
                }
            return null;
        }

        /// <summary>The loaded selector under root, else null.</summary>
        static Selector Sel(Control root)
        {
            Selector s = root == null ? null : All<Selector>(root).FirstOrDefault(x => x.Visible);
            return s != null && s.B != null && s.B.DataTable != null && Idle(s) ? s : null;
        }

        /// <summary>Picks the selector's row whose column has the value and confirms it.</summary>
        static void Pick(Selector s, string column, string value)
        {
            DataTable dt = s.B.DataTable;
            string fx = s.B.GetFx(column);
            int r = 0;
            for (int i = 0; i < dt.Rows.Count; i++)
                if (Func.ConvertStr(dt.Rows[i][dt.Columns.Contains(fx) ? fx : column]) == value) r = i + 1;
            Assert.True(r > 0, value);
            UiScript.Find<FlexCell.Grid>(s, "grid1").Cell(r, 1).SetFocus();
            UiScript.Find<Button>(s, "btOK").PerformClick();
        }

        /// <summary>The till (module 728) on store S01, as PosTests opens it, on a new bill.</summary>
        static void Till()
        {
            Backstage.SignIn();
            FormBase.SetAppSet("Store", "S01");
            FormBase.SetAppSet("StoreNo", "A");
            FormBase.SetAppSet("StoreName", "南京路店");
            Ui.DB.ExecuteNonQueryStr("update tmpretail set status=1 where status=0");
        }

        static bool TillReady(ref PosMain pm)
        {
            pm = PosMain.Instance;
            return pm != null && pm.B2 != null && pm.B2.DataTable != null;
        }

        // ------------------------------------------------------------------ members

        /// <summary>
        /// On the till (module 728) the cashier types a mobile that is no member (F12): the warning, then 其他 -
        /// VIP新增/修改 (TMPRETAIL_VIP) opens the member form 338 with the number as card and mobile; saved with a
        /// name, the till shows the new member on its bill. The same item then opens the member in the till's
        /// form 1127, where the changed name is saved and shown.
        /// </summary>
        [Fact]
        public void TillAddsAMemberFromTheScannedNumberThenChangesIt()
        {
            Till();
            PosMain pm = null;
            PosInput input = null;
            DataEdit add = null, edit = null;
            string prefilled = null, shownNew = null, shownChanged = null;
            int bill = 0;
            UiScript ui = RunModule(728, (main, u) => u
                .Then(() => TillReady(ref pm))
                .Then(() => { pm.Activate(); bill = pm.ItemId; pm.ItemClicked("F12"); })
                .Then(() => (input = All<PosInput>(pm).FirstOrDefault(x => x.Visible)) != null)
                .Then(() => { input.txInput.Text = "13900000026"; UiScript.Find<Button>(input, "btOK").PerformClick(); })
                .ThenMessage()
                .Then(() => UiScript.Find<Button>(input, "btCancel").PerformClick())
                .Then(() => Other(pm, "VIP新增/修改").PerformClick())
                .Then(() => (add = Edit(pm, 338)) != null && Box(add, "VIPNO").Text != "")
                .Then(() =>
                {
                    prefilled = Box(add, "VIPNO").Text + "/" + Box(add, "MOBIL").Text;
                    Box(add, "VIPNAME").Text = "赵女士";
                    Click(Tool(add, "btSave"));
                })
                .Then(() => add.B._ItemId > 0 && Idle(add))
                .Then(() => Click(Tool(add, "btClose")))
                .Then(() => (shownNew = UiScript.Find<Label>(pm, "lbVip").Text).Contains("赵女士"))
                .Then(() => Other(pm, "VIP新增/修改").PerformClick())
                .Then(() => (edit = Edit(pm, 1127)) != null && Box(edit, "VIPNAME").Text == "赵女士")
                .Then(() => { Box(edit, "VIPNAME").Text = "赵丽"; Click(Tool(edit, "btSave")); })
                .Then(() => Scalar("select vipname from defvip where vipno='13900000026'") == "赵丽" && Idle(edit))
                .Then(() => Click(Tool(edit, "btClose")))
                .Then(() => (shownChanged = UiScript.Find<Label>(pm, "lbVip").Text).Contains("赵丽")));

            Assert.Equal(new[] { "找不到VIP：13900000026" }, ui.Messages.ToArray());
            Assert.Equal("13900000026/13900000026", prefilled);
            Assert.Equal("VIP：13900000026 赵女士", shownNew);
            Assert.Equal("VIP：13900000026 赵丽", shownChanged);
            DataRow v = Ui.DB.ExecuteDataRowStr("select id, mobil, cid from defvip where vipno='13900000026'");
            Assert.Equal("13900000026", v["MOBIL"]);
            Assert.Equal(Func.ConvertStr(v["ID"]), Scalar("select vipid from tmpretail where id=:1", bill));
        }

        /// <summary>
        /// 会员资料 (module 26002): 新增 a member with card number only; once saved, 其他 - 卡号作手机号
        /// (DEFVIP_SETMOBIL) copies the card number into the mobile, which is saved.
        /// </summary>
        [Fact]
        public void MemberListAddsAMemberAndTakesTheCardNumberAsMobile()
        {
            Backstage.SignIn();
            DataEdit e = null;
            UiScript ui = RunModule(26002, (main, u) => u
                .Then(() => ModuleDoc(26002) != null && ModuleDoc(26002).B.DataTable != null && Idle(ModuleDoc(26002)))
                .Then(() => Click(Tool(ModuleDoc(26002), "btInsert")))
                .Then(() => (e = Edit(ModuleDoc(26002), 338)) != null && Box(e, "VIPNO") != null)
                .Then(() =>
                {
                    Box(e, "VIPNO").Text = "18800000026";
                    Box(e, "VIPNAME").Text = "周先生";
                    Click(Tool(e, "btSave"));
                })
                .Then(() => e.B._ItemId > 0 && Idle(e) && Other(e, "卡号作手机号") != null)
                .Then(() => Other(e, "卡号作手机号").PerformClick())
                .Then(() => Box(e, "MOBIL").Text == "18800000026")
                .Then(() => Click(Tool(e, "btSave")))
                .Then(() => Scalar("select mobil from defvip where vipno='18800000026'") == "18800000026" && Idle(e))
                .Then(() => Click(Tool(e, "btClose"))));

            Assert.Empty(ui.Messages);
            Assert.Equal("周先生", Scalar("select vipname from defvip where vipno='18800000026'"));
        }

        /// <summary>
        /// 充值 on the till's lines bar (member V0001 and salesperson 王芳 on the bill) opens 会员充值 (table
        /// 2053) with the bill's store, member and salesperson (VipAmtAdj_Init); the 500 paid is booked onto
        /// the member's balance.
        /// </summary>
        [Fact]
        public void TillTopUpTakesTheBillsMemberAndBooksTheAmount()
        {
            Till();
            decimal before = Func.ConvertMoney(Scalar("select balance from defvip where id=1"));
            PosMain pm = null;
            DataEdit adj = null;
            string shown = null;
            UiScript ui = RunModule(728, (main, u) => u
                .Then(() => TillReady(ref pm))
                .Then(() =>
                {
                    pm.Activate();
                    Ui.DB.ExecuteNonQueryStr("update tmpretail set vipid=1 where id=:1", pm.ItemId);
                    Ui.DB.ExecuteNonQuery("TmpRetail_SetEmps", pm.ItemId, "<T><R><E>2</E><D>100</D></R></T>");
                    Click(Tool(pm, "btVipAmtAdj"));
                })
                .Then(() => (adj = Edit(pm, 2053)) != null && Box(adj, "VIPID").Text != "")
                .Then(() =>
                {
                    shown = Box(adj, "STOREID").Text + "/" + Box(adj, "VIPID").Text + "/" + Box(adj, "EMPID").Text;
                    Box(adj, "AMOUNT").Text = "500";
                    Click(Tool(adj, "btSave"));
                })
                .Then(() => adj.B._ItemId > 0 && Idle(adj))
                .Then(() => Click(Tool(adj, "btClose")))
                .Then(() => adj.IsDisposed || !adj.Visible));

            Assert.Empty(ui.Messages);
            Assert.Equal("南京路店/V0001/王芳", shown);
            DataRow r = Ui.DB.ExecuteDataRowStr("select storeid, vipid, empid, amount from vipamtadj where id=:1", adj.B._ItemId);
            Assert.Equal("1/1/2/500", r["STOREID"] + "/" + r["VIPID"] + "/" + r["EMPID"] + "/" + Func.ConvertMoney(r["AMOUNT"]).ToString("0"));
            Assert.Equal(before + 500m, Func.ConvertMoney(Scalar("select balance from defvip where id=1")));
        }

        // ------------------------------------------------------------------ addresses of the 全渠道下单 order

        /// <summary>
        /// 全渠道下单 (module 1604), order QD0001 of member V0001: 其他 - 新增收货地址 (QDRETAIL_ADDR_ADD) opens the
        /// address form 2330 with the member; the saved address fills the order's receiver, phone and address
        /// (DEFVIPADDRESS_Get2), which the order saves.
        /// </summary>
        [Fact]
        public void OrderAddsAMembersAddressAndTakesIt()
        {
            Backstage.SignIn();
            DataEdit order = null, addr = null;
            string member = null;
            UiScript ui = RunModule(1604, (main, u) => u
                .Then(() => OpenDoc(1604, "QD0001"))
                .Then(() => (order = Edit(ModuleDoc(1604), 2604)) != null && Other(order, "新增收货地址") != null)
                .Then(() => Other(order, "新增收货地址").PerformClick())
                .Then(() => (addr = Edit(order, 2330)) != null && Box(addr, "VIPID").Text != "")
                .Then(() =>
                {
                    member = Box(addr, "VIPID").Text;
                    Box(addr, "RECEIVER").Text = "陈小姐";
                    Box(addr, "TEL").Text = "13900000261";
                    Box(addr, "ADDRESS").Text = "杭州市西湖区文三路1号";
                    Click(Tool(addr, "btSave"));
                })
                .Then(() => addr.B._ItemId > 0 && Idle(addr))
                .Then(() => Click(Tool(addr, "btClose")))
                .Then(() => Box(order, "ADDRESS").Text == "杭州市西湖区文三路1号")
                .Then(() => Click(Tool(order, "btSave")))
                .Then(() => Scalar("select address from qdretail where id=1") == "杭州市西湖区文三路1号" && Idle(order))
                .Then(() => Click(Tool(order, "btClose"))));

            Assert.Empty(ui.Messages);
            Assert.Equal("V0001", member);
            Assert.Equal("1|陈小姐|13900000261", Scalar("select vipid || '|' || receiver || '|' || tel from defvipaddress where address='杭州市西湖区文三路1号'"));
            Assert.Equal("陈小姐|13900000261", Scalar("select receiver || '|' || tel from qdretail where id=1"));
        }

        /// <summary>
        /// 全渠道下单 (module 1604), order QD0001: 其他 - 选择收货地址 (QDRETAIL_ADDR) lists only the addresses of the
        /// order's member (V0001, not V0002's); the one picked fills the order, which saves it.
        /// </summary>
        [Fact]
        public void OrderPicksOneOfItsMembersAddresses()
        {
            Backstage.SignIn();
            Ui.DB.ExecuteNonQueryStr("insert into defvipaddress(id, cid, vipid, receiver, tel, address) values (2691, 1, 2, '林先生', '13800000002', '南京市鼓楼区中山路2号') on conflict do nothing");
            DataEdit order = null;
            Selector sel = null;
            int listed = 0;
            string others = null;
            UiScript ui = RunModule(1604, (main, u) => u
                .Then(() => OpenDoc(1604, "QD0001"))
                .Then(() => (order = Edit(ModuleDoc(1604), 2604)) != null && Other(order, "选择收货地址") != null)
                .Then(() => Other(order, "选择收货地址").PerformClick())
                .Then(() => (sel = Sel(order)) != null)
                .Then(() =>
                {
                    listed = sel.B.DataTable.Rows.Count;
                    others = Scalar("select count(1) from defvipaddress where vipid=1");
                    Pick(sel, "ADDRESS", "上海市黄浦区南京东路100号");
                })
                .Then(() => Box(order, "ADDRESS").Text == "上海市黄浦区南京东路100号")
                .Then(() => Click(Tool(order, "btSave")))
                .Then(() => Scalar("select address from qdretail where id=1") == "上海市黄浦区南京东路100号" && Idle(order))
                .Then(() => Click(Tool(order, "btClose"))));

            Assert.Empty(ui.Messages);
            Assert.Equal(others, listed.ToString());
            Assert.Equal("陈女士|13800000001", Scalar("select receiver || '|' || tel from qdretail where id=1"));
        }

        // ------------------------------------------------------------------ 店仓权限

        /// <summary>
        /// 店铺 (module 26006), store 淮海路店 (user 000 only): 其他 - 复制店仓权限 (DEFSTORE_COPYPPERS) with 南京路店
        /// picked gives it 南京路店's users, and its page 店仓权限 shows them once the copy is done.
        /// </summary>
        [Fact]
        public void StoreTakesTheRightsOfThePickedStore()
        {
            Backstage.SignIn();
            Ui.DB.ExecuteNonQueryStr("delete from sysuserstore where storeid=2 and userid<>1");
            DataEdit store = null;
            int users = 0, before = 0;
            UiScript ui = RunModule(26006, (main, u) => u
                .Then(() => OpenDoc(26006, "淮海路店"))
                .Then(() => (store = Edit(ModuleDoc(26006), 311)) != null && Other(store, "复制店仓权限") != null)
                .Then(() => (before = Users(store)) == 1)
                .Then(() => Other(store, "复制店仓权限").PerformClick())
                .Then(() => Sel(store) != null)
                .Then(() => Pick(Sel(store), "STORENAME", "南京路店"))
                .Then(() => Scalar("select string_agg(userid::text, ',' order by userid) from sysuserstore where storeid=2") == "1,18")
                .Then(() => (users = Users(store)) == 2 && Idle(store))
                .Then(() => Click(Tool(store, "btClose"))));

            Assert.Empty(ui.Messages);
            Assert.Equal(1, before);
            Assert.Equal(2, users);
            Assert.Equal("1,18", Scalar("select string_agg(userid::text, ',' order by userid) from sysuserstore where storeid=2"));
            Assert.Equal("1,18", Scalar("select string_agg(userid::text, ',' order by userid) from sysuserstore where storeid=1"));
        }

        /// <summary>The rows the edit form's page (sub-table) of that name shows, once loaded (else null).</summary>
        static DataTable Page(DataEdit e, string name)
        {
            TabPage p = All<TabPage>(e).FirstOrDefault(x => x.Text == name);
            if (p != null && ((TabControl)p.Parent).SelectedTab != p) ((TabControl)p.Parent).SelectedTab = p;
            SubTable sub = p == null ? null : p.Tag as SubTable;
            return sub == null || sub.B == null ? null : sub.B.DataTable;
        }

        static int Users(DataEdit e)
        {
            DataTable dt = Page(e, "店仓权限");
            return dt == null ? -1 : dt.Rows.Count;
        }

        /// <summary>
        /// 用户 (module 10221), user 001 (no store): 其他 - 复制店仓权限 (SYSUSER_COPYPPERS, the user selector 554)
        /// with user 000 picked gives 001 the stores of 000, which its page 店仓权限 then shows; the stores' own
        /// rights stay as they were.
        /// </summary>
        [Fact]
        public void UserTakesTheStoresOfThePickedUser()
        {
            Backstage.SignIn();
            const string of001 = "from sysuserstore where userid=(select id from sysuser where usercode='001')";
            Ui.DB.ExecuteNonQueryStr("delete " + of001);
            string stores = Scalar("select string_agg(storeid || ':' || userid, ',' order by storeid, userid) from sysuserstore");
            DataEdit user = null;
            int before = -1, after = 0;
            try
            {
            UiScript ui = RunModule(10221, (main, u) => u
                .Then(() => OpenDoc(10221, "001"))
                .Then(() => (user = Edit(ModuleDoc(10221), 530)) != null && Other(user, "复制店仓权限") != null)
                .Then(() => (before = Users(user)) == 0)
                .Then(() => Other(user, "复制店仓权限").PerformClick())
                .Then(() => Sel(user) != null && Sel(user).B.T.ID == 554)
                .Then(() => Pick(Sel(user), "USERCODE", "000"))
                .Then(() => Scalar("select string_agg(storeid::text, ',' order by storeid) " + of001) == "1,2")
                .Then(() => (after = Users(user)) == 2 && Idle(user))
                .Then(() => Click(Tool(user, "btClose"))));

            Assert.Empty(ui.Messages);
            Assert.Equal(0, before);
            Assert.Equal(2, after);
            Assert.Equal("1,2", Scalar("select string_agg(storeid::text, ',' order by storeid) from sysuserstore where userid=1"));
            Assert.Equal(stores, Scalar("select string_agg(storeid || ':' || userid, ',' order by storeid, userid) from sysuserstore where userid<>(select id from sysuser where usercode='001')"));
            }
            finally { Ui.DB.ExecuteNonQueryStr("delete " + of001); }
        }

        // ------------------------------------------------------------------ 制卡

        /// <summary>
        /// 制卡单 (module 26003), ZK0001 (3 cards of 200): 其他 - 制卡 (DEFCARDMAKE_HCE) opens PosCardMake; two card
        /// numbers typed (as the reader types them) open those stored-value cards with 200 each and move to the
        /// next card; a number that is already a card is refused. Closing shows the numbers on the page of cards.
        /// </summary>
        [Fact]
        public void CardMakingBindsCardNumbersToTheDocumentsCards()
        {
            Backstage.SignIn();
            DataEdit doc = null;
            PosCardMake make = null;
            DataTable cards = null;
            int rows = 0;
            UiScript ui = RunModule(26003, (main, u) => u
                .Then(() => OpenDoc(26003, "ZK0001"))
                .Then(() => (doc = Edit(ModuleDoc(26003), 2601)) != null && Other(doc, "制卡") != null)
                .Then(() => Other(doc, "制卡").PerformClick())
                .Then(() => (make = All<PosCardMake>(doc).FirstOrDefault(x => x.Visible)) != null
                            && ((DataGridView)Field(make, "grid")).Rows.Count == 3)
                .Then(() =>
                {
                    rows = ((DataGridView)Field(make, "grid")).Rows.Count;
                    Swipe(make, "hc26001");
                    Swipe(make, "HC26002");
                    Swipe(make, "C0001");
                })
                .ThenMessage()
                .Then(() => make.Close())
                .Then(() => Idle(doc) && (cards = Page(doc, "卡号")) != null && cards.Rows.Count == 3
                            && cards.Rows.Cast<DataRow>().Any(r => r.ItemArray.Contains("HC26002")))
                .Then(() => Click(Tool(doc, "btClose"))));

            Assert.Equal(3, rows);
            Assert.Equal(new[] { "卡号 C0001 已存在！" }, ui.Messages.ToArray());
            Assert.Equal("1:HC26001,2:HC26002,3:", Scalar("select string_agg(seq || ':' || cardno, ',' order by seq) from defcardmakedt where masterid=1"));
            Assert.Equal("HC26001:200:6:1,HC26002:200:6:1", Scalar("select string_agg(docno || ':' || amount::int || ':' || paytypeid || ':' || status, ',' order by docno) from defcard where docno like 'HC26%'"));
            Assert.Equal("300", Scalar("select amount::int from defcard where docno='C0001'"));
        }

        static object Field(object o, string name)
        {
            return o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
        }

        /// <summary>A card read into PosCardMake's box: its number, then Enter.</summary>
        static void Swipe(PosCardMake make, string no)
        {
            TextBox tx = (TextBox)Field(make, "txCard");
            tx.Text = no;
            typeof(PosCardMake).GetMethod("txCard_KeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(make, new object[] { tx, new KeyEventArgs(Keys.Return) });
        }

        // ------------------------------------------------------------------ SMS

        /// <summary>
        /// 会员充值 (module 1990), a top-up of member V0001: 其他 - 短信通知 (SMSTRIG) runs the top-up's trigger
        /// (GetSmsTrig2, SmsTrig_VipAmtAdj): the member's message with the amounts and balance goes to the SMS
        /// platform (SmsSends), which keeps it with the member's number.
        /// </summary>
        [Fact]
        public void TopUpTriggerSendsTheMembersMessage()
        {
            Backstage.SignIn();
            Ui.DB.ExecuteNonQueryStr("insert into vipamtadj(id, cid, storeid, vipid, empid, amount, remark) values (2690, 1, 1, 1, 1, 100, '短信测试') on conflict do nothing");
            DataEdit adj = null;
            UiScript ui = RunModule(1990, (main, u) => u
                .Then(() => OpenDoc(1990, "短信测试"))
                .Then(() => (adj = Edit(ModuleDoc(1990), 2053)) != null && Other(adj, "短信通知") != null)
                .Then(() => Other(adj, "短信通知").PerformClick())
                .Then(() => Scalar("select count(1) from smssend where docid=2690 and status=1") == "1" && Idle(adj))
                .Then(() => Click(Tool(adj, "btClose"))));

            Assert.Empty(ui.Messages);
            string balance = Func.ConvertMoney(Scalar("select balance from defvip where id=1")).ToString("0.00");
            DataRow m = Ui.DB.ExecuteDataRowStr("select mobile, content from smssend where docid=2690");
            Assert.Equal("13800000001", m["MOBILE"]);
            Assert.Equal("尊敬的陈女士，您已充值100.00元，当前余额" + balance + "元。", m["CONTENT"]);
        }

        /// <summary>
        /// The trigger's rules, on a top-up of a member without a mobile (module 1990): 短信通知 queues and sends
        /// nothing and says nothing; with the trigger switched off it warns that no trigger is set.
        /// </summary>
        [Fact]
        public void TopUpTriggerSendsNothingWithoutMobileAndWarnsWithoutTrigger()
        {
            Backstage.SignIn();
            Ui.DB.ExecuteNonQueryStr("insert into defvip(id, cid, vipno, vipname, mobil) values (2692, 1, 'V2692', '无手机', '') on conflict do nothing");
            Ui.DB.ExecuteNonQueryStr("insert into vipamtadj(id, cid, storeid, vipid, amount, remark) values (2693, 1, 1, 2692, 10, '无手机充值') on conflict do nothing");
            DataEdit adj = null;
            int queued = -1;
            try
            {
                UiScript ui = RunModule(1990, (main, u) => u
                    .Then(() => OpenDoc(1990, "无手机充值"))
                    .Then(() => (adj = Edit(ModuleDoc(1990), 2053)) != null && Other(adj, "短信通知") != null)
                    .Then(() => Other(adj, "短信通知").PerformClick())
                    .Then(() => Idle(adj))
                    .Then(() =>
                    {
                        queued = Func.ConvertInt(Scalar("select count(1) from smssend where docid=2693"));
                        Ui.DB.ExecuteNonQueryStr("update smstrig set isuse=0 where id=1");
                        Other(adj, "短信通知").PerformClick();
                    })
                    .ThenMessage()
                    .Then(() => Click(Tool(adj, "btClose"))));

                Assert.Equal(0, queued);
                Assert.Equal(new[] { "没有相关的单据触发消息设置，请先到消息平台中设置！" }, ui.Messages.ToArray());
            }
            finally { Ui.DB.ExecuteNonQueryStr("update smstrig set isuse=1 where id=1"); }
        }

        /// <summary>
        /// A top-up must book money: 新增 on 会员充值 (module 1990) with the amount 0 is refused by the server and
        /// the member's balance stays as it was.
        /// </summary>
        [Fact]
        public void TopUpOfNothingIsRefused()
        {
            Backstage.SignIn();
            string before = Scalar("select balance from defvip where id=2");
            DataEdit adj = null;
            string error = null;
            UiScript ui = RunModule(1990, (main, u) => u
                .Then(() => ModuleDoc(1990) != null && ModuleDoc(1990).B.DataTable != null && Idle(ModuleDoc(1990)))
                .Then(() => Click(Tool(ModuleDoc(1990), "btInsert")))
                .Then(() => (adj = Edit(ModuleDoc(1990), 2053)) != null && Box(adj, "AMOUNT") != null)
                .Then(() =>
                {
                    Box(adj, "STOREID").Text = "南京路店";
                    Box(adj, "VIPID").Text = "V0002";
                    Box(adj, "AMOUNT").Text = "0";
                    Click(Tool(adj, "btSave"));
                })
                .Then(() => (error = Waits(adj)) != "" || u.Messages.Count > 0)
                .Then(() => Click(Tool(adj, "btClose"))));

            Assert.Contains("充值金额必须大于0！", error + string.Join(" | ", ui.Messages));
            Assert.Equal(before, Scalar("select balance from defvip where id=2"));
            Assert.Equal("0", Scalar("select count(1) from vipamtadj where vipid=2"));
        }

        // ------------------------------------------------------------------ coupons

        /// <summary>
        /// 发券单 (module 26004), FQ0001 (coupon CP100 for V0001 and V0002): 其他 - 发券 (MLGIFT) asks the loyalty
        /// service (stand-in, parameters 3455-3457) for each member's coupon; the serials it issued are kept on
        /// the lines (GetMLGIFTDt) and the document is issued. A second 发券 issues nothing more.
        /// </summary>
        [Fact]
        public void CouponDocumentIssuesEachMembersCouponAtTheLoyaltyService()
        {
            Backstage.SignIn();
            using (YbsLoyalty ybs = new YbsLoyalty(18420, "YBSAPP", "YBSSECRET"))
            try
            {
                Ui.DB.ExecuteNonQueryStr("update sysparm set parmvalue=case parmcode when 3455 then :1 when 3456 then 'YBSAPP' else 'YBSSECRET' end where cid=1 and parmcode in (3455, 3456, 3457)", ybs.Address);
                Ui.FM.RemoveVar(3455, 3456, 3457);   // as the main window's 刷新 after a change of parameters
                DataEdit doc = null;
                UiScript ui = RunModule(26004, (main, u) => u
                    .Then(() => OpenDoc(26004, "FQ0001"))
                    .Then(() => (doc = Edit(ModuleDoc(26004), 2602)) != null && Other(doc, "发券") != null)
                    .Then(() => Other(doc, "发券").PerformClick())
                    .Then(() => Scalar("select status from mlgift where id=1") == "1" && Idle(doc))
                    .Then(() => Other(doc, "发券").PerformClick())
                    .Then(() => Idle(doc))
                    .Then(() => Click(Tool(doc, "btClose"))));

                Assert.Empty(ui.Messages);
                Assert.Equal(2, ybs.Coupons.Count);
                string valid = Scalar("select to_char(datebeg, 'YYYY-MM-DD') || ':' || to_char(dateend, 'YYYY-MM-DD') from mlgift where id=1");
                Assert.Equal("V0001:CP100:" + valid + ",V0002:CP100:" + valid,
                    string.Join(",", ybs.Coupons.Select(c => c["memberNo"] + ":" + c["masterId"] + ":" + c["startTime"] + ":" + c["validityDate"])));
                Assert.Equal(string.Join(",", ybs.Coupons.Select(c => (string)c["UnderLineSN"])),
                    Scalar("select string_agg(underlinesn, ',' order by vipid) from mlgiftdt where masterid=1"));
            }
            finally
            {
                Ui.DB.ExecuteNonQueryStr("update sysparm set parmvalue='' where cid=1 and parmcode in (3455, 3456, 3457)");
                Ui.FM.RemoveVar(3455, 3456, 3457);   // as the main window's 刷新 after a change of parameters
            }
        }

        /// <summary>
        /// The service checks the signature: with a secret (3457) that is not the app's, 发券 on FQ2694, whose
        /// member V0001 is put on with 新增 on its 发券明细 page, gets the service's refusal, no coupon is issued
        /// and the line keeps no serial.
        /// </summary>
        [Fact]
        public void CouponWithAWrongSecretIsRefusedByTheLoyaltyService()
        {
            Backstage.SignIn();
            Ui.DB.ExecuteNonQueryStr("insert into mlgift(id, cid, docno, couponid, datebeg, dateend) values (2694, 1, 'FQ2694', 'CP200', current_date, current_date + 30) on conflict do nothing");
            Ui.DB.ExecuteNonQueryStr("delete from mlgiftdt where masterid=2694");
            using (YbsLoyalty ybs = new YbsLoyalty(18421, "YBSAPP", "YBSSECRET"))
            try
            {
                Ui.DB.ExecuteNonQueryStr("update sysparm set parmvalue=case parmcode when 3455 then :1 when 3456 then 'YBSAPP' else 'OTHER' end where cid=1 and parmcode in (3455, 3456, 3457)", ybs.Address);
                Ui.FM.RemoveVar(3455, 3456, 3457);   // as the main window's 刷新 after a change of parameters
                DataEdit doc = null, line = null;
                FlexCell.Grid page = null;
                UiScript ui = RunModule(26004, (main, u) => u
                    .Then(() => OpenDoc(26004, "FQ2694"))
                    .Then(() => (doc = Edit(ModuleDoc(26004), 2602)) != null && (page = DocHelperTests.Page(doc, "发券明细")) != null)
                    .Then(() => Tool(page.Parent, "toolInsert").Available)
                    .Then(() => Click(Tool(page.Parent, "toolInsert")))
                    .Then(() => (line = Edit(ModuleDoc(26004), 2609)) != null && Box(line, "VIPID") != null)
                    .Then(() => { Box(line, "VIPID").Text = "V0001"; Click(Tool(line, "btSave")); })
                    .Then(() => Scalar("select count(1) from mlgiftdt where masterid=2694 and vipid=1") == "1")
                    .Then(() => Click(Tool(line, "btClose")))
                    .Then(() => Other(doc, "发券").PerformClick())
                    .Then(() => ybs.Requests.Count == 1 && Idle(doc))
                    .Then(() => Click(Tool(doc, "btClose"))));

                Assert.Empty(ybs.Coupons);
                Assert.Equal("", Scalar("select coalesce(underlinesn, '') from mlgiftdt where masterid=2694"));
                Assert.Equal("0", Scalar("select status from mlgift where id=2694"));
            }
            finally
            {
                Ui.DB.ExecuteNonQueryStr("update sysparm set parmvalue='' where cid=1 and parmcode in (3455, 3456, 3457)");
                Ui.FM.RemoveVar(3455, 3456, 3457);   // as the main window's 刷新 after a change of parameters
            }
        }
    }
}
