using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Normetro.Frame.Common;
using Normetro.Frame.WinUI;
using OutsideApis;
using Xunit;
using static WinUI.Tests.Gui;

namespace WinUI.Tests
{
    /// <summary>
    /// The online shop (微商城) orders, messages, mini-program templates and the CRM helpers, opened
    /// from 业务管理 - 微商城 against the stand-in server (sql/A4_wsc.sql) and the outside stand-ins of
    /// stubs/OutsideApis on 18430-18439 (WeChat, the address recognition service).
    /// </summary>
    public class ShopOrderTests
    {
        const int Orders = 27011, Messages = 27012, Templates = 27013, Crm = 27014;

        public ShopOrderTests() { Backstage.SignIn(); }

        static FormBase Ui { get { return (FormBase)Func.UI; } }

        static string Scalar(string sql, params object[] args) { return Func.ConvertStr(Ui.DB.ExecuteScalarStr(sql, args)); }
        static void Exec(string sql, params object[] args) { Ui.DB.ExecuteNonQueryStr(sql, args); }
        static void Parm(int code, string value) { Exec("update sysparm set parmvalue=:1 where cid=1 and parmcode=:2", value, code); }

        /// <summary>Every control of type T in the open windows (the windows themselves included).</summary>
        static IEnumerable<T> Everywhere<T>() where T : Control
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
            {
                if (f is T) yield return (T)(Control)f;
                foreach (T c in All<T>(f)) yield return c;
            }
        }

        static bool Loaded(Control c) { return !UiScript.Find<UserWait>(c, "userWait1").Visible; }

        /// <summary>The list's row of record id focused, as a click on it leaves it.</summary>
        static void Focus(DataList l, int id)
        {
            DataTable dt = l.B.DataTable;
            for (int i = 0; i < dt.Rows.Count; i++)
                if (Func.ConvertInt(dt.Rows[i][0]) == id) { UiScript.Find<FlexCell.Grid>(l, "grid1").Cell(i + 1, 3).SetFocus(); return; }
            throw new ArgumentException("no row " + id);
        }

        /// <summary>其他 - text on a list or form (posted, so that the boxes it opens leave the script running).</summary>
        static void Other(Control form, string text)
        {
            ToolStripItem it = ((ToolStripDropDownButton)Tool(form, "btOthers")).DropDownItems.Cast<ToolStripItem>().First(i => i.Text == text);
            form.BeginInvoke((Action)it.PerformClick);
        }

        /// <summary>Types value into the open InputBox and presses OK (false while none is open).</summary>
        static bool Answer(string value, List<string> labels = null)
        {
            InputBox box = Application.OpenForms.OfType<InputBox>().FirstOrDefault(f => f.Visible);
            if (box == null) return false;
            if (labels != null) labels.Add(box.Label);
            box.Value = value;
            UiScript.Find<Button>(box, "btnOK").PerformClick();
            return true;
        }

        /// <summary>A module's list from the menu, once loaded, with record id focused; then the steps.</summary>
        static UiScript OnList(int mod, int id, Action<FormMain, Func<DataList>, UiScript> steps)
        {
            return AdminTests.RunMain(mod, (main, u) =>
            {
                u.Then(() => AdminTests.LoadedList(main, mod) != null && AdminTests.LoadedList(main, mod).B.DataTable != null)
                 .Then(() => { if (id > 0) Focus(AdminTests.LoadedList(main, mod), id); });
                steps(main, () => AdminTests.LoadedList(main, mod), u);
            });
        }

        /// <summary>微商城订单 (module 27011): the order's row, 修改, its form once loaded; then the steps.</summary>
        static UiScript OnOrder(int id, Action<Func<DataEdit>, UiScript> steps)
        {
            DataEdit edit = null;
            return OnList(Orders, id, (main, list, u) =>
            {
                u.Then(() => Click(Tool(list(), "btUpdate")))
                 .Then(() => (edit = Everywhere<DataEdit>().FirstOrDefault(e => e.Visible && e.B != null && e.B.T != null && e.B.T.ID == 2702 && e.B._ItemId == id)) != null
                             && Loaded(edit));
                steps(() => edit, u);
            });
        }

        static string Panel(Control form, string column) { return All<PanelEx>(form).First(p => p.C.ColumnName == column).Control.Text; }

        static void SetPanel(Control form, string column, string text) { All<PanelEx>(form).First(p => p.C.ColumnName == column).Control.Text = text; }

        static void ResetOrders()
        {
            Exec("update wsorder set status=case id when 1 then 1 when 2 then 2 else 4 end, payno=0, postfee=case id when 1 then 10 else 0 end, adjamt=0,"
                + " remark='', trafficid=case id when 3 then 1 end, trafficno=case id when 3 then 'SF1000000001' else '' end, addrtext='',"
                + " receiver=case id when 1 then '张三' when 2 then '李四' else '王五' end, districtid=case id when 1 then 1 when 2 then 3 else 4 end,"
                + " address=case id when 1 then '南京东路100号' when 2 then '文三路1号' else '中山路8号' end, mobil='1380000000'||id where id in (1, 2, 3)");
            Exec("delete from epay_paid where masterid like 'WS26120100%'");
        }

        /// <summary>
        /// 接口测试 (module 10214) offers wscapi 微商城接口; 调用接口 posts its sample (the company's code and key, api
        /// wsc_getToken) to the server's wscapi.ashx, which fetches the mini-program's token from WeChat for the
        /// appid and secret of parameters 4800/4801 (at the address of 4804), keeps it and answers it.
        /// </summary>
        [Fact]
        public void ApiTestCallsWscapiForTheMiniProgramToken()
        {
            using (WeChatApi wx = new WeChatApi(18430, "WXAPP", "WXSECRET"))
            {
                wx.MiniApps["WXMINI"] = "MINISECRET";
                Parm(4800, "WXMINI"); Parm(4801, "MINISECRET"); Parm(4802, ""); Parm(4803, ""); Parm(4804, wx.Url);
                DataRow btn = Ui.DB.ExecuteDataRow("GetSameMod", 10214, Ui.UserId);
                FormBase f = (FormBase)Ui.CreateInstance(btn["ModuleDiag"].ToString());
                f.ModuleId = 10214;
                string answer = null;
                UiScript ui = new UiScript();
                ui.Then(() => f.Visible && UiScript.Find<ComboBox>(f, "cbApi").Items.Count > 0)
                  .Then(() =>
                  {
                      ComboBox cb = UiScript.Find<ComboBox>(f, "cbApi");
                      cb.SelectedIndex = cb.Items.Cast<object>().Select(o => o.ToString()).ToList().IndexOf("wscapi 微商城接口");
                      UiScript.Find<Button>(f, "btApi").PerformClick();
                  })
                  .Then(() => (answer = UiScript.Find<TextBox>(f, "txOut").Text) != "")
                  .Then(() => f.Close());
                ui.Run(() => f.Open());

                JObject got = JObject.Parse(answer);
                Assert.Equal("200", (string)got["code"]);
                Assert.Equal("/cgi-bin/token", wx.Requests.Single().Path);
                Assert.Equal("WXMINI", wx.Requests[0].Arg("appid"));
                Assert.Equal((string)got["access_token"], Scalar("select parmvalue from sysparm where cid=1 and parmcode=4802"));
            }
        }

        /// <summary>商城留言 (module 27012): 其他 - 留言回复 on a message saves the reply typed, by whom, and marks it replied.</summary>
        [Fact]
        public void ReplyIsSavedOnTheMessage()
        {
            Exec("update wsctm set reply='', replyid=null, status=0 where id=2");
            OnList(Messages, 2, (main, list, u) => u
                .Then(() => Other(list(), "留言回复"))
                .Then(() => Answer("可以开发票，请留下抬头"))
                .Then(() => Scalar("select status from wsctm where id=2") == "1" && list() != null));

            Assert.Equal("可以开发票，请留下抬头|1", Scalar("select reply || '|' || replyid from wsctm where id=2"));
            Assert.Equal("", Scalar("select reply from wsctm where id=1"));
        }

        /// <summary>
        /// 小程序模板 (module 27013): 其他 - 下载模板 gets the mini-program's token from the server (wscapi wsc_getToken), lists
        /// the account's templates at WeChat (wxaapi/newtmpl/gettemplate) and saves each; a second download updates them.
        /// </summary>
        [Fact]
        public void TemplatesAreDownloadedFromWeChat()
        {
            using (WeChatApi wx = new WeChatApi(18431, "WXAPP", "WXSECRET"))
            {
                wx.MiniApps["WXMINI"] = "MINISECRET";
                wx.Templates.Add(new JObject { ["priTmplId"] = "T-SHIP", ["title"] = "订单发货通知", ["type"] = 2, ["content"] = "单号:{{character_string1.DATA}}", ["example"] = "单号:SF1" });
                wx.Templates.Add(new JObject { ["priTmplId"] = "T-PAID", ["title"] = "支付成功通知", ["type"] = 3, ["content"] = "金额:{{amount1.DATA}}", ["example"] = "金额:1元" });
                Parm(4800, "WXMINI"); Parm(4801, "MINISECRET"); Parm(4802, ""); Parm(4803, ""); Parm(4804, wx.Url);
                FormBase.SetAppSet("WXURL", wx.Url);
                Exec("delete from wxmitemp");
                try
                {
                    OnList(Templates, 0, (main, list, u) => u
                        .Then(() => Other(list(), "下载模板"))
                        .Then(() => Scalar("select count(*) from wxmitemp") == "2" && list() != null));
                }
                finally { FormBase.SetAppSet("WXURL", ""); }

                Assert.Equal("T-PAID|支付成功通知|3|金额:1元,T-SHIP|订单发货通知|2|单号:SF1",
                    Scalar("select string_agg(pritmplid || '|' || title || '|' || type || '|' || example, ',' order by pritmplid) from wxmitemp"));
                Assert.Equal(new[] { "/cgi-bin/token", "/wxaapi/newtmpl/gettemplate" }, wx.Requests.Select(r => r.Path).ToArray());
            }
        }

        /// <summary>
        /// The server keeps the mini-program's token until it expires, so a second 下载模板 asks WeChat only for the
        /// templates; with a wrong secret (and no kept token) the download stops at 获取小程序令牌失败 with WeChat's
        /// answer, saving nothing.
        /// </summary>
        [Fact]
        public void MiniProgramTokenIsKeptAndAWrongSecretIsRefused()
        {
            using (WeChatApi wx = new WeChatApi(18434, "WXAPP", "WXSECRET"))
            {
                wx.MiniApps["WXMINI"] = "MINISECRET";
                wx.Templates.Add(new JObject { ["priTmplId"] = "T-SHIP", ["title"] = "订单发货通知", ["type"] = 2, ["content"] = "单号:{{character_string1.DATA}}", ["example"] = "单号:SF1" });
                Parm(4800, "WXMINI"); Parm(4801, "WRONG"); Parm(4802, ""); Parm(4803, ""); Parm(4804, wx.Url);
                FormBase.SetAppSet("WXURL", wx.Url);
                Exec("delete from wxmitemp");
                UiScript ui;
                try
                {
                    ui = OnList(Templates, 0, (main, list, u) => u
                        .Then(() => Other(list(), "下载模板"))
                        .ThenMessage()
                        .Then(() => Parm(4801, "MINISECRET"))
                        .Then(() => Other(list(), "下载模板"))
                        .Then(() => Scalar("select count(*) from wxmitemp") == "1" && list() != null)
                        .Then(() => Exec("delete from wxmitemp"))
                        .Then(() => Other(list(), "下载模板"))
                        .Then(() => Scalar("select count(*) from wxmitemp") == "1" && list() != null));
                }
                finally { FormBase.SetAppSet("WXURL", ""); }

                Assert.Contains("获取小程序令牌失败：微信接口：invalid appsecret", ui.Messages[0]);
                Assert.Equal(new[] { "/cgi-bin/token", "/cgi-bin/token", "/wxaapi/newtmpl/gettemplate", "/wxaapi/newtmpl/gettemplate" },
                    wx.Requests.Select(r => r.Path).ToArray());
            }
        }

        /// <summary>
        /// 企业微信设置 (module 27014): 其他 - 获取令牌 gets a token from WeChat Work (qyapi cgi-bin/gettoken) for each of the
        /// company's two applications (CRMCONFIG_GETQY) and keeps it with its expiry (CRMCONFIG_SETQY).
        /// </summary>
        [Fact]
        public void WeChatWorkTokensAreFetchedAndKept()
        {
            using (WeChatApi wx = new WeChatApi(18432, "WXAPP", "WXSECRET"))
            {
                wx.Corps.Add("WWCORP S1");
                wx.Corps.Add("WWCORP S2");
                Exec("update crmconfig set corpid='WWCORP', secret=case kind when 1 then 'S1' else 'S2' end, token='', expires='' where cid=1");
                FormBase.SetAppSet("WXURL", wx.Url);
                try
                {
                    OnList(Crm, 0, (main, list, u) => u
                        .Then(() => Other(list(), "获取令牌"))
                        .Then(() => wx.Requests.Count == 2 && Scalar("select count(*) from crmconfig where token<>''") == "2"));
                }
                finally { FormBase.SetAppSet("WXURL", ""); }

                Assert.Equal(new[] { "S1", "S2" }, wx.Requests.Select(r => r.Arg("corpsecret")).ToArray());
                Assert.True(wx.Requests.All(r => r.Path == "/cgi-bin/gettoken" && r.Arg("corpid") == "WWCORP"));
                Assert.Equal("2", Scalar("select count(distinct token) from crmconfig where cid=1 and expires > to_char(localtimestamp + interval '1 hour', 'YYYY-MM-DD HH24:MI:SS')"));
            }
        }

        /// <summary>The order's 其他 - 卖家备注 saves the text typed into the box, which shows the remark there was.</summary>
        [Fact]
        public void SellerRemarkIsSaved()
        {
            ResetOrders();
            Exec("update wsorder set remark='旧备注' where id=1");
            InputBox box = null;
            string shown = null;
            OnOrder(1, (edit, u) => u
                .Then(() => Other(edit(), "卖家备注"))
                .Then(() => (box = Application.OpenForms.OfType<InputBox>().FirstOrDefault(f => f.Visible)) != null)
                .Then(() => { shown = box.Value; return Answer("周末前发货"); })
                .Then(() => Scalar("select remark from wsorder where id=1") == "周末前发货"));

            Assert.Equal("旧备注", shown);
            Assert.Equal("1", Scalar("select modifyid from wsorder where id=1"));
        }

        /// <summary>The order's 其他 - 修改地址 opens its address form (table 2409); what is saved there is the order's address, which the order's form then shows.</summary>
        [Fact]
        public void AddressFormSavesTheOrdersAddress()
        {
            ResetOrders();
            DataEdit addr = null;
            string shown = null;
            OnOrder(1, (edit, u) => u
                .Then(() => Other(edit(), "修改地址"))
                .Then(() => (addr = Everywhere<DataEdit>().FirstOrDefault(e => e.Visible && e.B != null && e.B.T != null && e.B.T.ID == 2409)) != null && Loaded(addr)
                            && Panel(addr, "RECEIVER") == "张三")
                .Then(() =>
                {
                    SetPanel(addr, "RECEIVER", "张小三");
                    SetPanel(addr, "ADDRESS", "南京东路200号");
                    Click(Tool(addr, "btSave"));
                })
                .Then(() => Scalar("select receiver || address from wsorder where id=1") == "张小三南京东路200号" && Loaded(addr))
                .Then(() => addr.Close())
                .Then(() => Loaded(edit()) && (shown = Panel(edit(), "RECEIVER")) == "张小三"));

            Assert.Equal("张小三", shown);
            Assert.Equal("1", Scalar("select districtid from wsorder where id=1"));
        }

        /// <summary>
        /// 智能地址 in the address form: the pasted text goes to the address recognition service (token for parameters
        /// 6010/6011, kept in 6012/6013), whose answer fills the receiver, mobile, area (the company's, by its county
        /// code: 朝阳区 of 长春, not of 北京) and street; 保存 saves them on the order.
        /// </summary>
        [Fact]
        public void AddressRecognitionFillsTheAddressForm()
        {
            ResetOrders();
            using (AddressApi aip = new AddressApi(18433, "AIPKEY", "AIPSECRET"))
            {
                aip.Areas.Add(new JObject { ["province"] = "北京市", ["city"] = "北京市", ["county"] = "朝阳区", ["county_code"] = "110105" });
                aip.Areas.Add(new JObject { ["province"] = "吉林省", ["city"] = "长春市", ["county"] = "朝阳区", ["county_code"] = "220104" });
                Parm(6010, "AIPKEY"); Parm(6011, "AIPSECRET"); Parm(6012, ""); Parm(6013, "");
                FormBase.SetAppSet("AIPURL", aip.Url);
                DataEdit addr = null;
                try
                {
                    OnOrder(2, (edit, u) => u
                        .Then(() => Other(edit(), "修改地址"))
                        .Then(() => (addr = Everywhere<DataEdit>().FirstOrDefault(e => e.Visible && e.B != null && e.B.T != null && e.B.T.ID == 2409)) != null && Loaded(addr))
                        .Then(() =>
                        {
                            SetPanel(addr, "ADDRTEXT", "赵六，13912345678，吉林省长春市朝阳区人民大街88号");
                            Other(addr, "智能地址");
                        })
                        .Then(() => Panel(addr, "RECEIVER") == "赵六")
                        .Then(() => Click(Tool(addr, "btSave")))
                        .Then(() => Scalar("select receiver from wsorder where id=2") == "赵六" && Loaded(addr))
                        .Then(() => addr.Close()));
                }
                finally { FormBase.SetAppSet("AIPURL", ""); }

                Assert.Equal("赵六|13912345678|6|人民大街88号", Scalar("select receiver||'|'||mobil||'|'||districtid||'|'||address from wsorder where id=2"));
                Assert.Equal(new[] { "/oauth/2.0/token", "/rpc/2.0/nlp/v1/address" }, aip.Requests.Select(r => r.Path).ToArray());
                Assert.StartsWith("24.", Scalar("select parmvalue from sysparm where cid=1 and parmcode=6012"));
            }
        }

        /// <summary>The order's 其他 - 复制地址 puts the area, street, mobile and receiver on the clipboard.</summary>
        [Fact]
        public void AddressIsCopiedToTheClipboard()
        {
            ResetOrders();
            string copied = null;
            UiScript ui = OnOrder(2, (edit, u) => u
                .Then(() => Other(edit(), "复制地址"))
                .ThenMessage()
                .Then(() => { copied = Clipboard.GetText(); }));

            Assert.Equal("复制成功", ui.Messages[0]);
            Assert.Equal("浙江省 杭州市 西湖区 文三路1号,13800000002,李四", copied);
        }

        /// <summary>
        /// The order's 其他 - 物流方式/单号 on a paid order: the carrier typed (its code) and then the tracking number are
        /// saved, and the order is shipped.
        /// </summary>
        [Fact]
        public void CarrierAndTrackingNumberShipTheOrder()
        {
            ResetOrders();
            List<string> labels = new List<string>();
            OnOrder(2, (edit, u) => u
                .Then(() => Other(edit(), "物流方式/单号"))
                .Then(() => Answer("yto", labels))
                .Then(() => Answer("YT8800001", labels))
                .Then(() => Scalar("select trafficno from wsorder where id=2") == "YT8800001"));

            Assert.Equal(new[] { "请修改物流方式", "请修改物流单号" }, labels.ToArray());
            Assert.Equal("2|4", Scalar("select trafficid || '|' || status from wsorder where id=2"));
        }

        /// <summary>
        /// The order's 其他 - 改运费 on an unpaid order: the payment is voided first (the gateway's refusal is only logged,
        /// log 2391), then the freight typed is saved and the new total goes under a new payment number; the order's
        /// form shows them in yuan and fen.
        /// </summary>
        [Fact]
        public void FreightChangeVoidsThePaymentAndSavesTheFreight()
        {
            ResetOrders();
            Exec("delete from syslog where tableid=2391");
            string shown = null;
            OnOrder(1, (edit, u) => u
                .Then(() => Other(edit(), "改运费"))
                .Then(() => Answer("15.5"))
                .Then(() => Scalar("select postfee from wsorder where id=1") == "15.50")
                .Then(() => (shown = Panel(edit(), "POSTFEE") + "|" + Panel(edit(), "AMOUNT")) != "10|408"));

            Assert.Equal("15.5|413.5", shown);
            Assert.Equal("413.50|1", Scalar("select amount || '|' || payno from wsorder where id=1"));
            Assert.Contains("支付网关未接入：微信.Void", Scalar("select masterid from syslog where tableid=2391 and action='微商城订单改价作废原支付'"));
        }

        /// <summary>The order's 其他 - 改价: the rise or cut typed (here a cut of 8) is saved after the payment's void, the total follows.</summary>
        [Fact]
        public void PriceAdjustmentIsSaved()
        {
            ResetOrders();
            OnOrder(1, (edit, u) => u
                .Then(() => Other(edit(), "改价"))
                .Then(() => Answer("-8"))
                .Then(() => Scalar("select adjamt from wsorder where id=1") == "-8.00"));

            Assert.Equal("400.00|1", Scalar("select amount || '|' || payno from wsorder where id=1"));
        }

        /// <summary>
        /// What the order's actions refuse, shown as the server's message: a price change on a paid order, an unknown
        /// carrier, a tracking number for an unpaid order; nothing of it is saved.
        /// </summary>
        [Fact]
        public void OrderActionsRefuseWhatTheOrderDoesNotAllow()
        {
            ResetOrders();
            UiScript paid = OnOrder(2, (edit, u) => u
                .Then(() => Other(edit(), "改价"))
                .Then(() => Answer("-10"))
                .ThenMessage()
                .Then(() => Other(edit(), "物流方式/单号"))
                .Then(() => Answer("邮政"))
                .ThenMessage());
            UiScript unpaid = OnOrder(1, (edit, u) => u
                .Then(() => Other(edit(), "物流方式/单号"))
                .Then(() => Answer("SF"))
                .Then(() => Answer("SF2000000001"))
                .ThenMessage());

            Assert.Contains("订单 WS2612010002 已付款，不能改价", paid.Messages[0]);
            Assert.Contains("物流方式 邮政 不存在", paid.Messages[1]);
            Assert.Contains("订单 WS2612010001 未付款，不能发货", unpaid.Messages[0]);
            Assert.Equal("0.00|0||2", Scalar("select adjamt || '|' || payno || '|' || coalesce(trafficid::text, '') || '|' || status from wsorder where id=2"));
            Assert.Equal("1||1", Scalar("select trafficid || '|' || trafficno || '|' || status from wsorder where id=1"));
        }

        /// <summary>
        /// 支付查询 on the order list asks the server's wscapi (wsc_orderQuery) about the order's payment: unpaid it says
        /// so; once the gateway has the payment (the test's own record) for the whole amount, the order is paid.
        /// </summary>
        [Fact]
        public void PaymentQueryMarksThePaidOrderPaid()
        {
            ResetOrders();
            Exec("update wsorder set status=16, payno=1 where id=1");
            Parm(4800, "WXMINI");
            UiScript ui = OnList(Orders, 1, (main, list, u) => u
                .Then(() => Other(list(), "支付查询"))
                .ThenMessage()
                .Then(() => Exec("insert into epay_paid(masterid, amount) values ('WS2612010001-1', 408)"))
                .Then(() => Other(list(), "支付查询"))
                .Then(() => Scalar("select status from wsorder where id=1") == "2" && list() != null));

            Assert.Equal("订单 WS2612010001-1 未支付", ui.Messages[0]);
            Assert.NotEqual("", Scalar("select paytime from wsorder where id=1"));
        }

        /// <summary>
        /// The order's 其他 - 物流跟踪 opens the server's page WebMobile/Vip/GetTraffic.aspx for the order (in the system
        /// browser, of which there is none here, so the address ends in the warning), which shows its logistics data.
        /// </summary>
        [Fact]
        public void TrackingPageShowsTheOrdersLogistics()
        {
            ResetOrders();
            UiScript ui = OnOrder(3, (edit, u) => u
                .Then(() => Other(edit(), "物流跟踪"))
                .ThenMessage());

            string url = ui.Messages[0].Split('\r', '\n')[0];
            Assert.Equal(Ui.DB.POSTURL + "/WebMobile/Vip/GetTraffic.aspx?tableid=2702&id=3", url);
            string page;
            using (WebClient wc = new WebClient { Encoding = Encoding.UTF8 }) page = wc.DownloadString(url);
            Assert.Contains("<td>物流单号</td><td>SF1000000001</td>", page);
            Assert.Contains("<td>物流方式</td><td>顺丰速运</td>", page);
            Assert.Contains("江苏省 南京市 玄武区 中山路8号", page);
        }
    }
}
