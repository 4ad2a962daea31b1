using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using fyiReporting.RdlDesign;
using Normetro.Frame.Common;
using Normetro.Frame.WinUI;
using OutsideApis;
using Xunit;
using static WinUI.Tests.Gui;

namespace WinUI.Tests
{
    /// <summary>
    /// System tools, print templates and company administration (stubs/AppServer/sql/A1_systools.sql):
    /// the 其他 actions of the template list (打印设置), the table designer, the style and goods-receipt lists,
    /// the role, currency and company lists, each started from its module as a user does.
    /// </summary>
    public class SysToolTests
    {
        public SysToolTests() { Backstage.SignIn(); }

        static FormBase Ui { get { return (FormBase)Func.UI; } }

        static string Scalar(string sql, params object[] args) { return Ui.DB.ExecuteScalarStr(sql, args); }

        // ------------------------------------------------------------------ 1. print templates

        /// <summary>
        /// The customer list's 打印设置 lists the table's templates (717); with 客户标签 chosen, 其他 - 模板预览 shows
        /// it on the customer the list was on, and the two report designer downloads open their address (no
        /// browser here: the code's warning names it).
        /// </summary>
        [Fact]
        public void TemplateListPreviewsTheTemplateOnTheDocumentAndOpensTheDesignerDownloads()
        {
            List<RdlcViewer> viewers = null;
            UiScript ui = OnTemplates(2, (main, temps, u) => u
                .Then(() => Others(temps(), "模板预览"))
                .Then(() => (viewers = All<RdlcViewer>(main)).Count == 1)
                .Then(() => Others(temps(), "下载报表设计器"))
                .ThenMessage()
                .Then(() => Others(temps(), "下载报表设计器(LP)"))
                .ThenMessage()
                .Then(() => viewers[0].Close()));

            Assert.Equal("客户标签", viewers[0].Template.PName);
            Assert.Equal(2, viewers[0]._ItemId);
            string[] said = Said(ui);
            Assert.Equal(2, said.Length);
            Assert.StartsWith("http://reports.example/eboss_yun/server/ReportViewer.exe\r\n", said[0]);
            Assert.StartsWith("http://reports.example/eboss_yun/server/ReportViewerLP.exe\r\n", said[1]);
        }

        /// <summary>
        /// 修改 on 客户标签: the template's text is a box of many lines, in which 其他 - 定位数据集 selects the &lt;DataSets&gt;; 其他 - 模板设计器
        /// opens the designer on the template (GetTempDesign), whose 保存 stores the edited RDL in the template
        /// and, answered 是, closes it.
        /// </summary>
        [Fact]
        public void TemplateFormLocatesItsDataSetsAndTheDesignerSavesTheEditedTemplate()
        {
            string pxml = Scalar("select pxml from systemplate where id=:1", 502);
            DataEdit edit = null;
            RdlDesigner designer = null;
            string selected = null, given = null;
            int lines = 0;
            List<string> asked = new List<string>();
            try
            {
                UiScript ui = OnTemplates(2, (main, temps, u) => u
                    .Then(() => Click(Tool(temps(), "btUpdate")))
                    .Then(() => (edit = All<DataEdit>(main).Find(e => e.Visible && e.B != null && e.B._ItemId == 5020)) != null
                                && !UiScript.Find<UserWait>(edit, "userWait1").Visible)
                    .Then(() =>
                    {
                        Others(edit, "定位数据集");
                        TextBox box = (TextBox)All<PanelEx>(edit).First(p => p.C.ColumnName == "PXML").Control;
                        selected = box.SelectedText;
                        lines = box.Multiline ? box.Height / box.Font.Height : 1;
                    })
                    .Then(() => main.BeginInvoke(new Action(() => Others(edit, "模板设计器"))))
                    .Then(() => (designer = Application.OpenForms.OfType<RdlDesigner>().FirstOrDefault(f => f.Visible)) != null)
                    .Then(() =>
                    {
                        TextBox text = All<TextBox>(designer).First();
                        given = text.Text;
                        text.Text = given.Replace("</Report>", "<Description>设计器修改</Description></Report>");
                        AnswerYes(asked, "保存成功");
                        main.BeginInvoke(new Action(All<Button>(designer).First(b => b.Text == "保存").PerformClick));
                    })
                    .Then(() => designer.IsDisposed || !designer.Visible)
                    .Then(() => edit.Close()));

                Assert.Empty(Said(ui));
                Assert.Equal("<DataSets>", selected);
                Assert.True(lines >= 10, lines + " lines");
                Assert.Equal(pxml.Replace("\r\n", "\n"), given.Replace("\r\n", "\n"));
                Assert.Equal(new[] { "保存成功，是否关闭设计器？" }, asked.ToArray());
                Assert.Contains("<Description>设计器修改</Description></Report>", Scalar("select pxml from systemplate where id=:1", 502));
            }
            finally
            {
                Ui.DB.ExecuteNonQueryStr("update systemplate set pxml=:1 where id=:2", pxml, 502);
                if (designer != null && !designer.IsDisposed) designer.Dispose();
            }
        }

        // ------------------------------------------------------------------ 2. table scripts

        /// <summary>
        /// The table designer of the customer list (a super user's double-click): 其他 - 生成建表脚本 makes the
        /// create script from the table's metadata and the alter script of what the database's table lacks (a
        /// column the designer added, not the existing columns or the existing code index); both are kept on
        /// the table's row and shown.
        /// </summary>
        [Fact]
        public void TableDesignerMakesTheCreateScriptAndTheAlterScriptOfWhatTheTableLacks()
        {
            DataEdit def = null;
            string shown = null;
            Ui.DB.ExecuteNonQueryStr("insert into syscolumn(id, tableid, columnname, dispname, fullname, permistype, inputtype, controltype, datatype, labeltext, \"precision\", sortid) values (2400099, 1001, 'CONTACT', '联系人', 'DEFCUSTOM.CONTACT', 2, 2, 2, 1, '联系人', 30, 9)");
            try
            {
                AdminTests.RunMain(10111, (main, u) => u
                    .Then(() => AdminTests.LoadedList(main, 10111) != null)
                    .Then(() => typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(AdminTests.LoadedList(main, 10111), new object[] { EventArgs.Empty }))
                    .Then(() => (def = All<DataEdit>(main).FirstOrDefault(e => e.Visible && e.B != null && e.B.T != null && e.B.T.ID == 550)) != null && !UiScript.Find<UserWait>(def, "userWait1").Visible)
                    .Then(() => Others(def, "生成建表脚本"))
                    .Then(() => (shown = All<PanelEx>(def).First(p => p.C.ColumnName == "MODIFYSQL").Control.Text).Contains("CONTACT"))
                    .Then(() => def.Close()));

                string create = Scalar("select createsql from systable where id=1001"), modify = Scalar("select modifysql from systable where id=1001");
                Assert.StartsWith("CREATE TABLE DEFCUSTOM (\r\n\"ID\" NUMBER(10) NOT NULL,\r\n\"CID\" NUMBER(10) NOT NULL,\r\n", create);
                Assert.Contains("\"CONTACT\" NVARCHAR2(30)", create);
                Assert.Contains("CREATE INDEX IX_DEFCUSTOM_CODE ON DEFCUSTOM(CODE)", create);
                Assert.Contains("alter table DEFCUSTOM\r\n add \"CONTACT\" NVARCHAR2(30)", modify);
                foreach (string have in new[] { "\"ID\"", "\"CID\"", "\"CODE\"", "\"NAME\"", "IX_DEFCUSTOM_CODE ON" })
                    Assert.DoesNotContain(have, modify);
                Assert.Equal(modify.Replace("\r\n", "\n"), shown.Replace("\r\n", "\n"));
            }
            finally
            {
                Ui.DB.ExecuteNonQueryStr("delete from syscolumn where id=2400099");
                Ui.DB.ExecuteNonQueryStr("update systable set createsql='', modifysql='' where id=1001");
                Ui.FM.Tables.Remove(1001);
            }
        }

        // ------------------------------------------------------------------ 3. pictures and files by name

        /// <summary>
        /// 款式图片 - 其他 - 批量导入图片: a picture named after a style goes up through the file service (under its
        /// own name) and becomes that style's picture; one numbered (2), picked with it and before it, becomes its
        /// second picture (DEFSTYLEIMG's IMAGE2).
        /// </summary>
        [Fact]
        public void StyleListImportsAPictureNamedAfterTheStyle()
        {
            string dir = NewDir();
            string pic = Path.Combine(dir, "S2602.jpg"), pic2 = Path.Combine(dir, "S2602(2).jpg");
            using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(120, 80))
            {
                bmp.Save(pic, System.Drawing.Imaging.ImageFormat.Jpeg);
                bmp.Save(pic2, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
            string image = Scalar("select image1 from defstyle where style='S2602'"), path = Scalar("select image1_path from defstyle where style='S2602'");
            try
            {
                UiScript ui = AdminTests.RunMain(24002, (main, u) => u
                    .Then(() => AdminTests.LoadedList(main, 24002) != null)
                    .Then(() => main.BeginInvoke(new Action(() => Others(AdminTests.LoadedList(main, 24002), "批量导入图片"))))
                    .Then(() => AdminTests.PickFile(Path.Combine(dir, "S2602(2).jpg"), Path.Combine(dir, "S2602.jpg")))
                    .Then(() => Scalar("select image1_path from defstyle where style='S2602'") == "\\000001\\DEFSTYLE\\S2602.jpg"
                        && Scalar("select count(1) from defstyleimg where image2_path is not null") == "1" && !Application.OpenForms.OfType<TransBox>().Any()));

                Assert.Empty(Said(ui));
                Assert.Equal("S2602(2).jpg|\\000001\\DEFSTYLEIMG\\S2602(2).jpg", Scalar("select i.image2 || '|' || i.image2_path from defstyleimg i join defstyle s on s.id = i.styleid where s.style='S2602'"));
                Assert.Equal("S2602.jpg", Scalar("select image1 from defstyle where style='S2602'"));
                Assert.Equal("\\000001\\DEFSTYLE\\S2602.jpg", Scalar("select image1_path from defstyle where style='S2602'"));
                Assert.Equal("1", Scalar("select count(1) from defstyle where image1_path like '%S2602.jpg'"));
                byte[] served = Served("000001/DEFSTYLE/S2602.jpg");
                Assert.True(served.Length > 2 && served[0] == 0xFF && served[1] == 0xD8, "the server serves the style's picture");
            }
            finally
            {
                Ui.DB.ExecuteNonQueryStr("update defstyle set image1=:1, image1_path=:2 where style='S2602'", image, path);
                Ui.DB.ExecuteNonQueryStr("update defstyleimg set image2=null, image2_path=null");
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// 进货单 - 其他 - 导入文件: files named &lt;receipt number&gt;(count), picked in one dialog, go up into the
        /// column's folder each under its own name and are recorded against their receipts with the count
        /// (Images_IMP); 单据文件 lists them.
        /// </summary>
        [Fact]
        public void GoodsReceiptListImportsFilesNamedAfterTheReceipts()
        {
            string dir = NewDir();
            string file = Path.Combine(dir, "JH0002(3).txt"), file1 = Path.Combine(dir, "JH0001(4).txt");
            File.WriteAllText(file, "送货单扫描 " + Guid.NewGuid());
            File.WriteAllText(file1, "送货单 " + Guid.NewGuid());
            string listed = null;
            try
            {
                UiScript ui = AdminTests.RunMain(20121, (main, u) => u
                    .Then(() => AdminTests.LoadedList(main, 20121) != null)
                    .Then(() => main.BeginInvoke(new Action(() => Others(AdminTests.LoadedList(main, 20121), "导入文件"))))
                    .Then(() => AdminTests.PickFile(file, file1))
                    .Then(() => Scalar("select count(1) from busfile") == "2" && !Application.OpenForms.OfType<TransBox>().Any())
                    .Then(() => main.OpenModule(24003))
                    .Then(() => AdminTests.LoadedList(main, 24003) != null)
                    .Then(() => Click(Tool(AdminTests.LoadedList(main, 24003), "btSearch")))
                    .Then(() => (listed = GridText(AdminTests.LoadedList(main, 24003))).Contains("JH0002(3).txt")));

                Assert.Empty(Said(ui));
                Assert.Equal("1|JH0001|JH0001(4).txt|4 2|JH0002|JH0002(3).txt|3", Scalar("select string_agg(docid || '|' || docno || '|' || filename || '|' || qty, ' ' order by docid) from busfile"));
                foreach (string f in new[] { file, file1 })
                {
                    string path = Scalar("select filename_path from busfile where filename=:1", Path.GetFileName(f));
                    Assert.Matches(@"^\\000001\\BUSFILE\\\d{14}(_\d+)?\.txt$", path);
                    Assert.Equal(File.ReadAllBytes(f), Served(path.TrimStart('\\').Replace('\\', '/')));
                }
            }
            finally
            {
                Ui.DB.ExecuteNonQueryStr("delete from busfile");
                Directory.Delete(dir, true);
            }
        }

        // ------------------------------------------------------------------ 4. roles, caches, currencies

        /// <summary>
        /// 角色 - 其他 - 复制角色 with the code of the other 账套: its roles come over with their grants (a role of
        /// the same code takes the source's name and grants; a deleted role stays behind); an unknown code is refused.
        /// </summary>
        [Fact]
        public void RoleListCopiesTheRolesOfAnotherAccountSet()
        {
            try
            {
                UiScript ui = AdminTests.RunMain(10219, (main, u) => u
                    .Then(() => AdminTests.LoadedList(main, 10219) != null)
                    .Then(() => main.BeginInvoke(new Action(() => Others(AdminTests.LoadedList(main, 10219), "复制角色"))))
                    .Then(() => Fill("000002"))
                    .Then(() => Scalar("select count(1) from sysrole where cid=1 and code='R03'") == "1")
                    .Then(() => main.BeginInvoke(new Action(() => Others(AdminTests.LoadedList(main, 10219), "复制角色"))))
                    .Then(() => Fill("999999"))
                    .ThenMessage());

                Assert.Equal(new[] { "账套 999999 不存在" }, Said(ui).Select(m => m.Split('\n')[0].Trim()).ToArray());
                Assert.Equal("R01:店长(分公司):10111=569,20121=1|R02:收银员:10111=513|R03:仓管:20121=17", Roles());
            }
            finally
            {
                Ui.DB.ExecuteNonQueryStr("delete from syspermis where organtype=2 and organid in (select id from sysrole where cid=1 and code not in ('R02'))");
                Ui.DB.ExecuteNonQueryStr("delete from sysrole where cid=1 and code not in ('R01', 'R02')");
                Ui.DB.ExecuteNonQueryStr("update sysrole set name='店长' where id=1001");
            }
        }

        /// <summary>
        /// 公司 - 其他 - 清除缓存 / 清除CRM缓存 send the signed-in company's code; the stand-in server keeps no cache,
        /// so it clears nothing and records that it was asked.
        /// </summary>
        [Fact]
        public void CompanyListAsksTheServerToClearTheCompanysCaches()
        {
            Ui.DB.ExecuteNonQueryStr("delete from syslog where action like 'CLEAR_%'");
            UiScript ui = AdminTests.RunMain(24005, (main, u) => u
                .Then(() => AdminTests.LoadedList(main, 24005) != null)
                .Then(() => Others(AdminTests.LoadedList(main, 24005), "清除缓存"))
                .Then(() => Others(AdminTests.LoadedList(main, 24005), "清除CRM缓存"))
                .Then(() => Scalar("select count(1) from syslog where action like 'CLEAR_%'") == "2"));

            Assert.Empty(Said(ui));
            Assert.Equal("1:CLEAR_CRMREDIS:应用服务器无缓存，未清除|1:CLEAR_REDIS:应用服务器无缓存，未清除",
                Scalar("select string_agg(cid || ':' || action || ':' || masterid, '|' order by action) from syslog where action like 'CLEAR_%'"));
        }

        /// <summary>
        /// 币种 - 其他 - 获取汇率: each currency in use gets its rates from the rate service (the stand-in, by the
        /// settings RateApiUrl / RateApiKey); one the service does not know is warned about and the others still
        /// update; a deleted currency is not asked for.
        /// </summary>
        [Fact]
        public void CurrencyListFetchesTheRatesOfItsCurrencies()
        {
            RateService rates = new RateService(18400, "RK24");
            rates.Add("USD", "美元", 7.1m);
            rates.Add("EUR", "欧元", 7.8m);
            rates.Add("GBP", "英镑", 9.2m);
            string url = FormBase.GetAppSet("RateApiUrl"), key = FormBase.GetAppSet("RateApiKey");
            try
            {
                FormBase.SetAppSet("RateApiUrl", rates.UrlFormat);
                FormBase.SetAppSet("RateApiKey", rates.Key);
                UiScript ui = AdminTests.RunMain(24004, (main, u) => u
                    .Then(() => AdminTests.LoadedList(main, 24004) != null)
                    .Then(() => Others(AdminTests.LoadedList(main, 24004), "获取汇率"))
                    .Then(() => Scalar("select count(1) from defcurrency where exchange > 0") == "2"));

                Assert.Equal(new[] { "TWD查询不到汇率相关信息" }, Said(ui));
                Assert.Equal("EUR:7.800000:0.128205|GBP:0.000000:0.000000|TWD:0.000000:0.000000|USD:7.100000:0.140845",
                    Scalar("select string_agg(ccode || ':' || exchange || ':' || exchange2, '|' order by ccode) from defcurrency"));
                Assert.Equal(new[] { "EUR", "TWD", "USD" }, rates.Requests.Select(r => r.Arg("from")).OrderBy(c => c).ToArray());
            }
            finally
            {
                FormBase.SetAppSet("RateApiUrl", url);
                FormBase.SetAppSet("RateApiKey", key);
                rates.Dispose();
                Ui.DB.ExecuteNonQueryStr("update defcurrency set exchange=0, exchange2=0");
            }
        }

        // ------------------------------------------------------------------ 5. companies

        /// <summary>
        /// The registration and company-login checks of 公司 and 公司(全部) refuse whatever key is typed: 注册码 finds
        /// no server request that takes a key (or, for a company on its own server, no login there: CheckLogin
        /// refuses), 登录该公司 and 管理公司 know no key that matches.
        /// </summary>
        [Fact]
        public void CompanyRegistrationAndLoginChecksRefuse()
        {
            Ui.DB.ExecuteNonQueryStr("update syscompanyall set url=:1 where id=1", Backstage.Url);
            try
            {
                UiScript ui = AdminTests.RunMain(24005, (main, u) =>
                {
                    u.Then(() => AdminTests.LoadedList(main, 24005) != null);
                    Check(main, u, 24005, "注册码");
                    Check(main, u, 24005, "登录该公司");
                    Check(main, u, 24005, "管理公司");
                    u.Then(() => main.OpenModule(24006)).Then(() => AdminTests.LoadedList(main, 24006) != null)
                     .Then(() => Click(Tool(AdminTests.LoadedList(main, 24006), "btSearch")))
                     .Then(() => RowOf(AdminTests.LoadedList(main, 24006), 1) > 0)
                     .Then(() => AdminTests.LoadedList(main, 24006).B.Grid.Cell(RowOf(AdminTests.LoadedList(main, 24006), 1), 3).SetFocus());
                    Check(main, u, 24006, "注册码");
                    Check(main, u, 24006, "登录该公司");
                    Check(main, u, 24006, "管理公司");
                });

                string[] first = Said(ui).Select(m => m.Split('\n')[0].Trim()).ToArray();
                Assert.Equal(new[] { "应用服务器未实现请求类型 SYSCOMPANY_REGCODE", "密码错误，请重试！", "密码错误，请重试！",
                    "许可服务器不可用，拒绝登录", "密码错误，请重试！", "密码错误，请重试！" }, first);
            }
            finally { Ui.DB.ExecuteNonQueryStr("update syscompanyall set url='127.0.0.1:18080' where id=1"); }
        }

        /// <summary>
        /// 公司 - 其他 - 修改公司ID on a company: an id that is taken is refused with the database's message; the id
        /// typed then is given to it (its number follows).
        /// </summary>
        [Fact]
        public void CompanyListRenumbersACompany()
        {
            try
            {
                UiScript ui = AdminTests.RunMain(24005, (main, u) => u
                    .Then(() => AdminTests.LoadedList(main, 24005) != null)
                    .Then(() => Click(Tool(AdminTests.LoadedList(main, 24005), "btSearch")))
                    .Then(() => RowOf(AdminTests.LoadedList(main, 24005), 3) > 0)
                    .Then(() => AdminTests.LoadedList(main, 24005).B.Grid.Cell(RowOf(AdminTests.LoadedList(main, 24005), 3), 3).SetFocus())
                    .Then(() => main.BeginInvoke(new Action(() => Others(AdminTests.LoadedList(main, 24005), "修改公司ID"))))
                    .Then(() => Fill("2"))
                    .ThenMessage()
                    .Then(() => main.BeginInvoke(new Action(() => Others(AdminTests.LoadedList(main, 24005), "修改公司ID"))))
                    .Then(() => Fill("33"))
                    .Then(() => Scalar("select count(1) from syscompany where id=33") == "1"));

                Assert.Contains("duplicate key value", Assert.Single(Said(ui)));
                Assert.Equal("000003:33", Scalar("select code || ':' || no from syscompany where id=33"));
                Assert.Equal("0", Scalar("select count(1) from syscompany where id=3"));
            }
            finally { Ui.DB.ExecuteNonQueryStr("update syscompany set id=3, no=3 where id=33"); }
        }

        // ------------------------------------------------------------------ helpers

        /// <summary>What the program said, without the question the main window asks when it closes.</summary>
        static string[] Said(UiScript ui) { return ui.Messages.Where(m => m != "是否要退出系统？").ToArray(); }

        /// <summary>One check of a company list: the action, a key typed into its box, its answer awaited.</summary>
        static void Check(FormMain main, UiScript u, int modId, string action)
        {
            u.Then(() => main.BeginInvoke(new Action(() => Others(AdminTests.LoadedList(main, modId), action))))
             .Then(() => Fill("KEY-" + Guid.NewGuid().ToString("N").Substring(0, 8)))
             .ThenMessage();
        }

        /// <summary>
        /// Runs the main window on the customer list, searches, selects customer <paramref name="id"/>, opens
        /// 打印设置 (the templates of table 1001) and selects 客户标签 (row 5020) there, then plays the steps.
        /// </summary>
        static UiScript OnTemplates(int id, Func<FormMain, Func<DataList>, UiScript, UiScript> steps)
        {
            DataList temps = null;
            return AdminTests.RunMain(10111, (main, u) =>
            {
                Func<DataList> list = () => AdminTests.LoadedList(main, 10111);
                u.Then(() => list() != null)
                 .Then(() => Click(Tool(list(), "btSearch")))
                 .Then(() => RowOf(list(), id) > 0)
                 .Then(() => list().B.Grid.Cell(RowOf(list(), id), 3).SetFocus())
                 .Then(() => Click(Tool(list(), "btPrintSet")))
                 .Then(() => (temps = All<DataList>(list()).Find(l => l.TableId == 717)) != null && temps.B != null && Tool(temps, "btSearch") != null)
                 .Then(() => Click(Tool(temps, "btSearch")))
                 .Then(() => RowOf(temps, 5020) > 0)
                 .Then(() => temps.B.Grid.Cell(RowOf(temps, 5020), 3).SetFocus());
                steps(main, () => temps, u);
                u.Then(() => { temps.Close(); list().Close(); });
            });
        }

        /// <summary>Clicks the item with that text in the 其他 menu of a list or edit form.</summary>
        static void Others(Control form, string text)
        {
            foreach (ToolStripItem it in ((ToolStripDropDownItem)Tool(form, "btOthers")).DropDownItems)
                if (it.Text == text) { it.PerformClick(); return; }
            throw new ArgumentException("其他 has no " + text);
        }

        /// <summary>Types value into the input box that is showing and presses 确定.</summary>
        static bool Fill(string value)
        {
            InputBox box = Application.OpenForms.OfType<InputBox>().FirstOrDefault(f => f.Visible);
            if (box == null) return false;
            box.txtInput.Text = value;
            UiScript.Find<Button>(box, "btnOK").PerformClick();
            return true;
        }

        static int RowOf(DataList list, int id)
        {
            if (list == null || list.B == null || list.B.Grid == null) return 0;
            for (int r = 1; r < list.B.Grid.Rows - 1; r++)
                if (list.B.Grid.Cell(r, 2).Text == id.ToString()) return r;
            return 0;
        }

        static string GridText(DataList list)
        {
            StringBuilder sb = new StringBuilder();
            for (int r = 1; r < list.B.Grid.Rows; r++)
                for (int c = 1; c < list.B.Grid.Cols; c++) sb.Append(list.B.Grid.Cell(r, c).Text).Append('\t');
            return sb.ToString();
        }

        /// <summary>The roles of company 1 with their grants: code:name:module=actions,...|...</summary>
        static string Roles()
        {
            return Scalar("select string_agg(x, '|' order by x) from (select r.code || ':' || r.name || ':' || coalesce((select string_agg(p.moduleid || '=' || p.actiontype, ',' order by p.moduleid) from syspermis p where p.organid = r.id and p.organtype = 2), '') x from sysrole r where r.cid = 1 and r.isdel = 0) t");
        }

        static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "i24-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>The bytes the server serves for a stored file, none while it has none.</summary>
        static byte[] Served(string path)
        {
            try { return new WebClient().DownloadData(((HttpProvider)Ui.DB).POSTURL + "/" + path); }
            catch (WebException) { return new byte[0]; }
        }
    }
}
