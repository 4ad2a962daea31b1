using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Normetro.Frame.Common;
using Normetro.Frame.WinUI;
using OutsideApis;
using Xunit;

namespace WinUI.Tests
{
    /// <summary>
    /// The automatic service console (AutoSvr, AutoSvrItem) and the integrations, against the
    /// stand-in application server and the outside-service stand-ins in stubs/OutsideApis (ports 18210-18220;
    /// the server reaches the YZ gateway on 18220 at the company's saved address, yzapi.url).
    /// </summary>
    [Collection("auto")]
    public class AutoTests
    {
        public AutoTests() { Backstage.SignIn(); }

        static FormBase Ui { get { return (FormBase)Func.UI; } }

        static string Scalar(string sql, params object[] args) { return Func.ConvertStr(Ui.DB.ExecuteScalarStr(sql, args)); }
        static void Exec(string sql, params object[] args) { Ui.DB.ExecuteNonQueryStr(sql, args); }

        /// <summary>As FormMain.OpenModule: the module row (GetSameMod), the ModuleDiag class, its ids and caption.</summary>
        static FormBase OpenModule(int modId)
        {
            DataRow btn = Ui.DB.ExecuteDataRow("GetSameMod", modId, Ui.UserId);
            FormBase f = (FormBase)Ui.CreateInstance(btn["ModuleDiag"].ToString());
            f.ModuleId = modId;
            f.Text = Func.StrConv(btn["DispName"].ToString());
            return f;
        }

        /// <summary>
        /// AutoSvrItem tells its timer thread from the UI thread by IsBackground (the program's UI thread
        /// is the foreground main thread), so its windows are driven from a foreground STA thread here.
        /// </summary>
        static void OnUiThread(Action body)
        {
            Exception err = null;
            System.Threading.Thread t = new System.Threading.Thread(() => { try { body(); } catch (Exception e) { err = e; } });
            t.SetApartmentState(System.Threading.ApartmentState.STA);
            t.IsBackground = false;
            t.Start();
            t.Join();
            if (err != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(err).Throw();
        }

        static string Text(Form f, string name) { return UiScript.Find<TextBox>(f, name).Text; }

        /// <summary>
        /// One company window of the console: OnLoad's CheckLogAuto is refused (licence), so the test sets
        /// what a successful CheckLogAuto gives (ID, Token) and starts the schedule as OnLoad would.
        /// Returns the log box text after the first run.
        /// </summary>
        static string RunItemOnce(Action<AutoSvrItem> check = null)
        {
            AutoSvrItem item = new AutoSvrItem { SVR = Backstage.Url + "000001" };
            string log = null;
            UiScript ui = new UiScript();
            ui.Then(() => item.Visible)
              .Then(() =>
              {
                  Assert.Contains("拒绝登录", Text(item, "txOut"));
                  item.CID = 1;
                  item.DB.TOKEN = Backstage.Token;
                  typeof(AutoSvrItem).GetMethod("Start", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(item, null);
                  log = Text(item, "txOut");
                  if (check != null) check(item);
                  item.Close();
              });
            OnUiThread(() => ui.Run(() => item.ShowDialog(), 25000));
            return log;
        }

        /// <summary>
        /// README command `mono WinUI.exe -auto`: the program opens the console with one window per AUTOSVR
        /// entry (server + 6-digit company); that window's login (CheckLogAuto) is refused by the licence
        /// check, which it logs to ../Log/SVC_<date>_<company>.sql.
        /// </summary>
        [Fact]
        public void AutoArgumentStartsConsoleWhoseLoginIsRefused()
        {
            string root = Path.Combine(Path.GetTempPath(), "autosvr-" + Guid.NewGuid().ToString("N")), bin = Path.Combine(root, "bin");
            Directory.CreateDirectory(bin);
            foreach (string f in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
                if (f.EndsWith(".dll") || f.EndsWith("WinUI.exe") || f.EndsWith("WinUI.exe.config")) File.Copy(f, Path.Combine(bin, Path.GetFileName(f)));
            string cfg = Path.Combine(bin, "WinUI.exe.config");
            XDocument x = XDocument.Load(cfg);
            x.Root.Element("appSettings").Add(new XElement("add", new XAttribute("key", "AUTOSVR"), new XAttribute("value", Backstage.Url + "000001")));
            x.Save(cfg);
            Process p = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(bin, "WinUI.exe") + "\" -auto") { UseShellExecute = false });
            string log = Path.Combine(root, "Log", "SVC_" + DateTime.Now.ToString("yyyyMMdd") + "_000001.sql"), text = "";
            try
            {
                for (int i = 0; i < 200 && !text.Contains("加载信息"); i++)
                {
                    System.Threading.Thread.Sleep(100);
                    if (File.Exists(log)) text = File.ReadAllText(log);
                }
                Assert.False(p.HasExited);
            }
            finally { if (!p.HasExited) p.Kill(); p.WaitForExit(); }
            Assert.Contains("加载信息", text);
            Assert.Contains("许可服务器不可用，拒绝登录", text);
            Directory.Delete(root, true);
        }

        /// <summary>
        /// One run of the schedule: the job `ECHelper.GetOrder()` pulls the shop's orders of its window
        /// from the e-commerce stand-in into the server (ECRetail_Get); the procedure job ECRETAIL_CHECK
        /// then checks them; the console logs both and the job list shows the new run times.
        /// </summary>
        [Fact]
        public void ScheduledJobsPullOrdersThenRunProcedure()
        {
            using (GuanyiApi gy = new GuanyiApi(18210, "AK1", "SK1", "SECRET1"))
            {
                string now = DateTime.Now.AddHours(-2).ToString("yyyy-MM-dd HH:mm:ss");
                gy.Orders.Add(Order("SO1001", now, "WH01", 100m, Line("A001", "A001-01", 2, 50m)));
                gy.Orders.Add(Order("SO1002", now, "WH01", 90m, Line("A002", "A002-01", 1, 80m)));
                gy.Orders.Add(Order("SO0999", DateTime.Now.AddDays(-3).ToString("yyyy-MM-dd HH:mm:ss"), "WH01", 10m, Line("A003", "A003-01", 1, 10m)));
                Exec("update ecparm set url=:1, appkey=:2, sessionkey=:3, appsecret=:4 where cid=1", gy.Url + "rest/erp_open", "AK1", "SK1", "SECRET1");
                Exec("delete from ecretail where cid=1");
                Exec("update defauto set lasttime=null, status=case when id in (1,2) then 1 else 0 end where cid=1");

                string[] listed = null;
                string log = RunItemOnce(item => listed = UiScript.Find<ListBox>(item, "lsAuto").Items.Cast<object>().Select(o => o.ToString()).ToArray());

                Assert.Contains("下载电商订单：", log);
                Assert.Contains("审核电商订单：", log);
                Assert.Equal(2, log.Split(new[] { "执行成功" }, StringSplitOptions.None).Length - 1);
                JObject sent = JObject.Parse(gy.Requests[0].Body);
                Assert.Equal("gy.erp.trade.get", (string)sent["method"]);
                Assert.Equal("WH01", (string)sent["warehouse_code"]);
                Assert.Equal("2", Scalar("select count(*) from ecretail where cid=1"));
                Assert.Equal("2", Scalar("select status from ecretail where code='SO1001'"));
                Assert.Equal("1", Scalar("select status from ecretail where code='SO1002'"));
                Assert.Equal("2", Scalar("select count(*) from ecretaildt d join ecretail e on e.id=d.retailid where e.code in ('SO1001','SO1002')"));
                Assert.Contains("SO1002 明细合计 80", Scalar("select masterid from syslog where id=(select max(id) from syslog where action='审核订单')"));
                Assert.Equal("WH01 仓库 2条", Scalar("select masterid from syslog where id=(select max(id) from syslog where action='获取订单')"));
                Assert.Equal(2, listed.Length);
                Assert.DoesNotContain(listed, s => s.Contains("未执行"));
            }
        }

        static JObject Order(string code, string time, string ware, decimal amount, params JObject[] lines)
        {
            return new JObject { ["code"] = code, ["shop_code"] = "TM01", ["warehouse_code"] = ware, ["vip_code"] = "V" + code,
                ["createtime"] = time, ["amount"] = amount, ["details"] = new JArray(lines) };
        }
        static JObject Line(string item, string sku, int qty, decimal price)
        {
            return new JObject { ["item_code"] = item, ["sku_code"] = sku, ["qty"] = qty, ["price"] = price, ["amount"] = qty * price };
        }

        /// <summary>
        /// The rules the schedule rests on. Times: a job is due once its span has passed since its last
        /// run, a daily job once its time of day has come and it hasn't run since; a run moves the
        /// window on and DEFAUTO_Back puts it back. Signatures: a code `Cls.M()` needs a public static
        /// M(int, DateTime, int, IDataProvider); a missing class or method and a failing procedure are
        /// logged, and the failed window is put back. The shop refuses a request signed with the
        /// wrong secret, which is logged and stores nothing.
        /// </summary>
        [Fact]
        public void ScheduleTimesAndJobSignatures()
        {
            Exec("update defauto set status=0 where cid=1");
            Exec("insert into defauto(id,cid,code,name,spanmin,runat,lasttime) values(91,1,'X','五分钟',5,null,localtimestamp(0)-interval '2 minute')");
            Exec("insert into defauto(id,cid,code,name,spanmin,runat,lasttime) values(92,1,'X','十分钟前',5,null,localtimestamp(0)-interval '10 minute')");
            Exec("insert into defauto(id,cid,code,name,spanmin,runat,lasttime) values(93,1,'X','每日已执行',0,'00:00',date_trunc('day',localtimestamp(0))+interval '1 second')");
            Exec("insert into defauto(id,cid,code,name,spanmin,runat,lasttime) values(94,1,'X','每日未执行',0,'00:00',date_trunc('day',localtimestamp(0))-interval '1 hour')");
            try
            {
                DataTable due = Ui.DB.ExecuteDataTable("DefAuto_Run", 1);
                Assert.Equal(new[] { 92, 94 }, due.Rows.Cast<DataRow>().Select(r => Func.ConvertInt(r["id"])).ToArray());
                DateTime was = Func.ConvertDate(due.Rows[0]["lasttime"]);
                Assert.InRange((DateTime.Now - was).TotalMinutes, 9, 11);
                Assert.Empty(Ui.DB.ExecuteDataTable("DefAuto_Run", 1).Rows.Cast<DataRow>());
                Ui.DB.ExecuteNonQuery("DEFAUTO_Back", 92);
                Assert.Equal(92, Func.ConvertInt(Ui.DB.ExecuteDataTable("DefAuto_Run", 1).Rows[0]["id"]));

                Exec("delete from defauto where id between 91 and 94");
                Exec("insert into defauto(id,cid,code,name,spanmin) values(95,1,'Normetro.Frame.WinUI.ECHelper.NoSuchJob()','无此方法',5)");
                Exec("insert into defauto(id,cid,code,name,spanmin) values(96,1,'Normetro.Frame.WinUI.NoSuchClass.Run()','无此类',5)");
                Exec("insert into defauto(id,cid,code,name,spanmin,lasttime) values(97,1,'NOSUCH_PROC','坏过程',5,localtimestamp(0)-interval '1 hour')");
                Exec("insert into defauto(id,cid,code,name,spanmin) values(98,1,'Normetro.Frame.WinUI.ECHelper.GetOrder()','签名错',5)");
                Exec("update ecparm set url=:1, appkey='AK1', sessionkey='SK1', appsecret='WRONG' where cid=1", "http://127.0.0.1:18211/rest/erp_open");
                Exec("delete from ecretail where cid=1");
                string log;
                using (new GuanyiApi(18211, "AK1", "SK1", "SECRET1")) log = RunItemOnce();

                Assert.Contains("找不到类 Normetro.Frame.WinUI.ECHelper 的静态函数 NoSuchJob", log);
                Assert.Contains("找不到类 Normetro.Frame.WinUI.NoSuchClass", log);
                Assert.Contains("坏过程：", log);
                Assert.Contains("NOSUCH_PROC", log);
                Assert.Equal("60", Scalar("select round(extract(epoch from localtimestamp(0)-lasttime)/60) from defauto where id=97"));
                Assert.Contains("签名错误", Scalar("select masterid from syslog where id=(select max(id) from syslog where action='获取订单')"));
                Assert.Equal("0", Scalar("select count(*) from ecretail where cid=1"));
            }
            finally { Exec("delete from defauto where id > 90"); }
        }

        /// <summary>
        /// 洽客接口 (QKTest): a member looked up by phone (获取VIP) comes from the qiakr stand-in into the
        /// server, after the form got and stored an access token for the app's id and secret; without a phone
        /// the members updated within the window from 开始 to 结束 come.
        /// </summary>
        [Fact]
        public void QiakrMemberQueryByPhone()
        {
            using (QiakrApi qk = new QiakrApi(18212, "QKAPP", "QKSECRET"))
            {
                qk.Customers.Add(new JObject { ["customerPhone"] = "13800000001", ["customerName"] = "张三", ["vipLevel"] = "金卡", ["gender"] = "1" });
                qk.Customers.Add(new JObject { ["customerPhone"] = "13800000002", ["customerName"] = "李四", ["updateTime"] = DateTime.Today.AddDays(-2).ToString("yyyyMMdd120000") });
                qk.Customers.Add(new JObject { ["customerPhone"] = "13800000003", ["updateTime"] = DateTime.Today.AddDays(-5).ToString("yyyyMMdd120000") });
                qk.Customers.Add(new JObject { ["customerPhone"] = "13800000004", ["updateTime"] = DateTime.Now.ToString("yyyyMMddHHmmss") });
                FormBase.SetAppSet("QKURL", qk.ApiBase);
                Exec("update sysparm set parmvalue=case parmcode when 3401 then 'QKAPP' when 3402 then 'QKSECRET' when 3408 then '001' else '' end where cid=1 and parmcode in (3401,3402,3403,3404,3408)");
                Exec("delete from qkvip");
                try
                {
                    FormBase f = OpenModule(10215);
                    UiScript ui = new UiScript();
                    ui.Then(() => f.Visible)
                      .Then(() =>
                      {
                          UiScript.Find<TextBox>(f, "txCode").Text = "13800000001";
                          UiScript.Find<Button>(f, "btGetVip").PerformClick();
                          UiScript.Find<TextBox>(f, "txCode").Text = "";
                          UiScript.Find<DateTimePicker>(f, "dtBeg").Value = DateTime.Today.AddDays(-3);
                          UiScript.Find<DateTimePicker>(f, "dtEnd").Value = DateTime.Today.AddDays(-1);
                          UiScript.Find<Button>(f, "btGetVip").PerformClick();
                          f.Close();
                      });
                    ui.Run(() => f.ShowDialog(), 25000);
                }
                finally { FormBase.SetAppSet("QKURL", ""); }

                Assert.Equal("张三", Scalar("select vipname from qkvip where mobil='13800000001'"));
                Assert.Equal("金卡", Scalar("select viplevel from qkvip where mobil='13800000001'"));
                Assert.Equal("13800000001,13800000002", Scalar("select string_agg(mobil, ',' order by mobil) from qkvip"));
                Assert.Contains("\"customerPhone\":\"13800000001\"", qk.Requests[qk.Requests.Count - 2].Body);
                Assert.False(Func.IsNull(Scalar("select parmvalue from sysparm where cid=1 and parmcode=3403")));
            }
        }

        /// <summary>
        /// 获取素材 in the 其他 menu of the WeChat image list (module 10218, opened from the main window): after
        /// the date asked for, the account's token is fetched from the WeChat stand-in for its appid and secret
        /// and stored (3602), then the image materials are copied in, newest first (as the stand-in lists
        /// them), up to the first one older than the date.
        /// </summary>
        [Fact]
        public void WeChatImagesNewerThanTheDateAreCopied()
        {
            using (WeChatApi wx = new WeChatApi(18214, "WXAPP", "WXSECRET"))
            {
                long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                foreach (var m in new[] { new { id = "M1", age = 0 }, new { id = "M2", age = 5 * 86400 }, new { id = "M3", age = 3600 } })
                    wx.Images.Add(new JObject { ["media_id"] = m.id, ["name"] = m.id + ".jpg", ["url"] = wx.Url + m.id, ["update_time"] = now - m.age });
                FormBase.SetAppSet("WXURL", wx.Url);
                Exec("update sysparm set parmvalue=case parmcode when 3600 then 'WXAPP' when 3601 then 'WXSECRET' else '' end where cid=1 and parmcode between 3600 and 3603");
                Exec("delete from wximage");
                try
                {
                    AdminTests.RunMain(10218, (main, u) => u
                        .Then(() => AdminTests.LoadedList(main, 10218) != null)
                        .Then(() =>
                        {
                            ToolStripDropDownButton others = (ToolStripDropDownButton)UiScript.Find<ToolStrip>(AdminTests.LoadedList(main, 10218), "toolAct").Items["btOthers"];
                            ToolStripItem get = others.DropDownItems.Cast<ToolStripItem>().First(i => i.Text == "获取素材");
                            main.BeginInvoke((Action)get.PerformClick);
                        })
                        .Then(() =>
                        {
                            InputBox box = Application.OpenForms.OfType<InputBox>().FirstOrDefault(f => f.Visible);
                            if (box == null) return false;
                            box.Value = DateTime.Today.AddDays(-2).ToString("yyyy-MM-dd");
                            UiScript.Find<Button>(box, "btnOK").PerformClick();
                            return true;
                        })
                        .Then(() => wx.Requests.Count >= 6 && AdminTests.LoadedList(main, 10218) != null));
                }
                finally { FormBase.SetAppSet("WXURL", ""); }

                Assert.Equal("M1,M3", Scalar("select string_agg(media_id, ',' order by media_id) from wximage"));
                Assert.Equal("M1.jpg|" + wx.Url + "M1", Scalar("select name || '|' || url from wximage where media_id='M1'"));
                Assert.NotEqual("", Scalar("select parmvalue from sysparm where cid=1 and parmcode=3602"));
                Assert.Equal(new[] { "/cgi-bin/token", "/cgi-bin/draft/count", "/cgi-bin/material/get_materialcount", "/cgi-bin/material/batchget_material", "/cgi-bin/material/batchget_material", "/cgi-bin/material/batchget_material" },
                    wx.Requests.Select(r => r.Path).ToArray());
            }
        }

        /// <summary>
        /// U8接口 (U8Test), 上传调整单: a submitted stock adjustment is posted to the U8 EAI stand-in as an
        /// other-out voucher (storeout) with its lines, then audited, and so is a submitted stock count with
        /// the lines whose count differs from the book; posting the same window again is refused as already there.
        /// </summary>
        [Fact]
        public void U8PostsAdjustmentVoucherAndAuditsIt()
        {
            using (U8Eai u8 = new U8Eai(18213))
            {
                Exec("update sysparm set parmvalue=:1 where cid=1 and parmcode=3330", u8.ImportUrl);
                Exec("delete from syslog where tableid=1582");
                for (int run = 0; run < 2; run++)
                {
                    FormBase f = OpenModule(10216);
                    UiScript ui = new UiScript();
                    ui.Then(() => f.Visible)
                      .Then(() =>
                      {
                          UiScript.Find<DateTimePicker>(f, "dtBeg").Value = DateTime.Today;
                          UiScript.Find<Button>(f, "btSetAdj").PerformClick();
                          f.Close();
                      });
                    ui.Run(() => f.ShowDialog(), 25000);
                }

                Assert.Equal(2, u8.Docs.Count);
                U8Doc doc = u8.Docs[0], pand = u8.Docs[1];
                Assert.Equal("storeout", doc.RootTag);
                Assert.True(doc.Audited);
                Assert.Equal("501", (string)doc.Xml.Descendants("code").First());
                Assert.Equal(new[] { "A001-01", "A002-01" }, doc.Xml.Descendants("inventorycode").Select(e => (string)e).ToArray());
                Assert.Equal("demo", (string)doc.Xml.Descendants("maker").First());
                Assert.True(pand.Audited);
                Assert.Equal("601", pand.Code);
                Assert.Equal(new[] { "A001-01:3", "A003-01:-1" }, pand.Xml.Descendants("entry").Select(e => e.Element("inventorycode").Value + ":" + e.Element("quantity").Value).ToArray());
                Assert.Contains("999", u8.Requests[0].Body);
                Assert.Equal("2", Scalar("select count(*) from syslog where tableid=1582 and action='上传调整单审核成功'"));
                Assert.Equal("2", Scalar("select count(*) from syslog where tableid=1582 and action='上传调整单' and masterid in ('501已存在','601已存在')"));
                // The log the form opens after each action (U8接口日志, module 1562) lists both.
                string[] shown = null;
                AdminTests.RunMain(1562, (main, u) => u
                    .Then(() => AdminTests.LoadedList(main, 1562) != null)
                    .Then(() =>
                    {
                        FlexCell.Grid g = UiScript.Find<FlexCell.Grid>(AdminTests.LoadedList(main, 1562), "grid1");
                        shown = Enumerable.Range(1, g.Rows - 1).SelectMany(r => Enumerable.Range(0, g.Cols).Select(c => g.Cell(r, c).Text)).ToArray();
                    }));
                Assert.Contains("上传调整单审核成功", shown);
                Assert.Contains("501已存在", shown);
            }
        }

        /// <summary>
        /// 物流接口 (YTZTest, module 10223) with the logistics gateway of sysvar 3350 and key 3351: 上传条码 for style
        /// S2601 posts each of its SKUs signed; 上传出库单 for shop order SO9001 posts it with its line and marks it
        /// accepted; both are logged in 物流接口日志 (table 1742). 接口测试 then gets the order's state from the server.
        /// </summary>
        [Fact]
        public void LogisticsUploadsProductsAndAnOrder()
        {
            using (YtzGateway ytz = new YtzGateway(18218, "YTZKEY"))
            {
                Exec("update sysparm set parmvalue=case parmcode when 3350 then :1 else 'YTZKEY' end where cid=1 and parmcode in (3350, 3351)", ytz.Url + "ytz");
                Exec("delete from syslog where tableid=1742");
                Exec("insert into ecretail(cid, code, amount, receiver, mobile, province, city, district, address) values (1, 'SO9001', 198, '王五', '13900000009', '上海', '上海市', '黄浦区', '南京东路1号')");
                Exec("insert into ecretaildt(retailid, item_code, sku_code, qty, price, amount) select id, 'S2601', 'S2601-01-S', 2, 99, 198 from ecretail where code='SO9001'");
                try
                {
                    string[] logged = null;
                    string state = null;
                    UiScript ui = AdminTests.RunMain(10223, (main, u) => u
                        .Then(() => main.dockPanel().Documents.OfType<YTZTest>().Any())
                        .Then(() =>
                        {
                            YTZTest f = main.dockPanel().Documents.OfType<YTZTest>().First();
                            UiScript.Find<TextBox>(f, "txCode").Text = "S2601";
                            UiScript.Find<Button>(f, "btUp").PerformClick();
                        })
                        .Then(() => AdminTests.LoadedList(main, 1695) != null)
                        .Then(() =>
                        {
                            // The log opened in front of the form; the user goes back to it.
                            YTZTest f = main.dockPanel().Documents.OfType<YTZTest>().First();
                            f.Activate();
                            UiScript.Find<TextBox>(f, "txCode").Text = "SO9001";
                            UiScript.Find<Button>(f, "btSetOut").PerformClick();
                        })
                        .Then(() => AdminTests.LoadedList(main, 1695) != null)
                        .Then(() =>
                        {
                            FlexCell.Grid g = UiScript.Find<FlexCell.Grid>(AdminTests.LoadedList(main, 1695), "grid1");
                            logged = Enumerable.Range(1, g.Rows - 1).SelectMany(r => Enumerable.Range(0, g.Cols).Select(c => g.Cell(r, c).Text)).ToArray();
                            return logged.Contains("上传出库单成功");
                        })
                        .Then(() =>
                        {
                            // 接口测试 asks the server's ytzapi.ashx for the order, signed the same way.
                            YTZTest f = main.dockPanel().Documents.OfType<YTZTest>().First();
                            f.Activate();
                            UiScript.Find<TextBox>(f, "txIn").Text = "<OrderInfo><orderCode>SO9001</orderCode></OrderInfo>";
                            UiScript.Find<Button>(f, "btApi").PerformClick();
                            state = UiScript.Find<TextBox>(f, "txOut").Text;
                        }));

                    Assert.Equal(new[] { "是否要退出系统？" }, ui.Messages.ToArray());
                    string[] skus = ytz.Docs.Where(d => d.Name == "ProductInfo").Select(d => (string)d.Element("sp_code")).ToArray();
                    Assert.Equal(Scalar("select string_agg(sku, ',' order by sku) from defskuview where style='S2601'"), string.Join(",", skus));
                    System.Xml.Linq.XElement order = ytz.Docs.Single(d => d.Name == "OrderInfo");
                    Assert.Equal("SO9001|王五|S2601-01-S|2", (string)order.Element("orderCode") + "|" + (string)order.Descendants("name").First()
                        + "|" + (string)order.Descendants("itemSkuCode").Single() + "|" + (string)order.Descendants("itemQuantity").Single());
                    Assert.Equal("4", Scalar("select status2 from ecretail where code='SO9001'"));
                    Assert.Equal("<response><Success>true</Success><code>SO9001</code><status2>4</status2><ErrorMessage></ErrorMessage></response>", state);
                    Assert.Equal(skus.Length.ToString(), Scalar("select count(*) from syslog where tableid=1742 and action='上传条码成功'"));
                    Assert.Equal("SO9001", Scalar("select masterid from syslog where tableid=1742 and action='上传出库单成功'"));
                }
                finally
                {
                    Exec("delete from ecretail where code='SO9001'");
                    Exec("update sysparm set parmvalue='' where cid=1 and parmcode in (3350, 3351)");
                }
            }
        }

        /// <summary>
        /// 有赞接口 (YZAPI) as opened from the menu: picks a query, lets the form post its request text and
        /// returns the response box; message boxes shown on the way are in messages.
        /// </summary>
        static string YzQuery(int index, out List<string> messages)
        {
            FormBase f = OpenModule(10217);
            string shown = null;
            UiScript ui = new UiScript();
            ui.Then(() => f.Visible)
              .Then(() =>
              {
                  UiScript.Find<ComboBox>(f, "cbMain").SelectedIndex = index;
                  UiScript.Find<Button>(f, "btnGo").PerformClick();
                  shown = UiScript.Find<RichTextBox>(f, "rtResponse").Text;
                  f.Close();
              });
            ui.Run(() => f.ShowDialog(), 25000);
            messages = ui.Messages;
            return shown;
        }

        static void YzKey(string appId, string url, string key)
        {
            Exec("delete from yzapi where cid=1");
            Exec("insert into yzapi(id,cid,appid,url,pkey) values(1,1,:1,:2,:3)", appId, url, key);
        }

        /// <summary>
        /// 有赞接口 (YZAPI), 会员查询 by phone: the form's request goes through the application server (PostYZ),
        /// which posts it to the YZ gateway stand-in at the company's saved address (not the server's YZUrl),
        /// signed with the company's app id and key; the member comes back into the response box.
        /// </summary>
        [Fact]
        public void YzMemberQueryThroughServer()
        {
            using (YzGateway yz = new YzGateway(18220, "YZAPP"))
            {
                yz.Members.Add(new JObject { ["mobile"] = "13800000001", ["outOpenId"] = "V0001", ["name"] = "王五", ["levelName"] = "银卡", ["points"] = 120 });
                yz.Members.Add(new JObject { ["mobile"] = "13800000002", ["outOpenId"] = "V0002", ["name"] = "赵六" });
                YzKey("YZAPP", yz.UrlFormat, yz.PrivateKey);
                List<string> messages;
                string shown = YzQuery(1, out messages);

                Assert.Empty(messages);
                Assert.Contains("MemberReverseQueryRest", shown);
                Assert.Contains("王五", shown);
                Assert.Contains("V0001", shown);
                Assert.DoesNotContain("赵六", shown);
                Request sent = Assert.Single(yz.Requests);
                Assert.Equal("/open/gateway/MemberReverseQueryRest/v1", sent.Path);
                Assert.Equal("13800000001", (string)JObject.Parse(sent.Body)["mobile"]);
                Assert.Equal("YZAPP", sent.Headers["app-id"]);
            }
        }

        /// <summary>
        /// The signature the YZ gateway rests on: headers app-id, sign-type RSA, ts and sign = SHA1withRSA of
        /// "app-id=..&amp;sign-type=RSA&amp;ts=.." under the app's key, as YZAPI.GetHeader makes them. A key
        /// or app id the gateway doesn't know is refused and the form shows why; with no key set the
        /// server refuses before posting.
        /// </summary>
        [Fact]
        public void YzSignatureRules()
        {
            using (YzGateway yz = new YzGateway(18220, "YZAPP"))
            {
                System.Net.WebHeaderCollection h = YZAPI.GetHeader("YZAPP", yz.PrivateKey);
                Assert.Equal("RSA", h["sign-type"]);
                Assert.Null(yz.CheckSign(h["app-id"], h["sign-type"], h["ts"], h["sign"]));
                h = YZAPI.GetHeader("YZAPP", YzGateway.OtherKey());
                Assert.Equal("签名错误", yz.CheckSign(h["app-id"], h["sign-type"], h["ts"], h["sign"]));

                yz.Members.Add(new JObject { ["mobile"] = "13800000001", ["outOpenId"] = "V0001", ["name"] = "王五" });
                List<string> messages;
                YzKey("YZAPP", yz.UrlFormat, YzGateway.OtherKey());
                string shown = YzQuery(1, out messages);
                Assert.Contains("签名错误", shown);
                Assert.DoesNotContain("王五", shown);

                YzKey("OTHER", yz.UrlFormat, yz.PrivateKey);
                shown = YzQuery(1, out messages);
                Assert.Contains("app-id 无效", shown);
                Assert.DoesNotContain("王五", shown);

                YzKey("YZAPP", yz.UrlFormat, "");
                YzQuery(1, out messages);
                Assert.Contains("未设置有赞接口秘钥", Assert.Single(messages));
                Assert.Equal(2, yz.Requests.Count);
            }
        }
    }
}
