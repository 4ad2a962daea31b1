using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Normetro.Frame.Common;
using Normetro.Frame.WinUI;
using WeifenLuo.WinFormsUI.Docking;
using Xunit;
using static WinUI.Tests.Gui;

namespace WinUI.Tests
{
    /// <summary>
    /// Module lists and edit forms: the supplier list (module 10291, table 1020 DEFSUPPLY of
    /// stubs/AppServer/sql/20_lists.sql) opened by FormMain.OpenModule, searched, edited in DataEdit,
    /// deleted, submitted and unsubmitted from its toolbar, and its user's columns set.
    /// </summary>
    public class ListTests
    {
        const int ModId = 10291;
        /// <summary>The customer list (module 10111, table 1001 DEFCUSTOM of stubs/AppServer/seed.sql).</summary>
        const int Customers = 10111;

        // ------------------------------------------------------------------ jobs

        /// <summary>A condition typed into the search bar narrows the list; the count and page queries carry it.</summary>
        [Fact]
        public void SearchWithConditionNarrowsTheList()
        {
            string[][] after = null;
            string sqlx = null, sqlE = null;
            Run((main, ui) => ui
                .Then(() => Loaded(main) >= 4)
                .Then(() =>
                {
                    SearchBox(List(main), "NAME").Text = "纺织";
                    Click(Tool(List(main), "btSearch"));
                })
                .Then(() => Loaded(main) == 1)
                .Then(() =>
                {
                    after = Rows(List(main));
                    sqlx = UiScript.Find<TextBox>(List(main), "txSqlx").Text;
                    sqlE = List(main).B._SqlE;
                }));

            Assert.Equal(new[] { "S001", "上海纺织厂", "华东", "021-1111", "已审核" }, after[0]);
            Assert.Contains("供应商名称", sqlx);
            Assert.Contains("DEFSUPPLY.NAME LIKE '%纺织%'", sqlE);
        }

        /// <summary>
        /// 新增 opens the edit form in the list, its fields under their captions; saving with the required name
        /// empty shows the form's own warning, then the filled record is saved and listed.
        /// </summary>
        [Fact]
        public void InsertInEditFormSavesAndShowsInList()
        {
            int before = 0;
            string caption = null;
            string[][] rows = null;
            UiScript run = Run((main, ui) => ui
                .Then(() => (before = Loaded(main)) >= 4)
                .Then(() => Click(Tool(List(main), "btInsert")))
                .Then(() => Edit(main) != null && EditBox(Edit(main), "NAME") != null)
                .Then(() =>
                {
                    caption = EditBox(Edit(main), "NAME").Parent.Controls.OfType<Label>().Select(l => l.Width > 0 ? l.Text : "").First();
                    EditBox(Edit(main), "CODE").Text = "S105";
                    Click(Tool(Edit(main), "btSave"));
                })
                .ThenMessage()
                .Then(() =>
                {
                    EditBox(Edit(main), "NAME").Text = "苏州印染厂";
                    EditBox(Edit(main), "TEL").Text = "0512-5555";
                    Click(Tool(Edit(main), "btSave"));
                })
                .Then(() => Edit(main).B._ItemId > 0)
                .Then(() => Click(Tool(Edit(main), "btClose")))
                .Then(() => Loaded(main) == before + 1)
                .Then(() => rows = Rows(List(main))));

            Assert.Equal("供应商名称", caption);
            Assert.Equal("供应商名称不能为空！", run.Messages[0]);
            Assert.Contains(rows, r => r[0] == "S105" && r[1] == "苏州印染厂" && r[3] == "0512-5555" && r[4] == "未审核");
        }

        /// <summary>
        /// 新增 on the customer list saved with every field empty: the database's refusal is shown and the form
        /// stays a new record; with a code typed the next 保存 inserts the customer.
        /// </summary>
        [Fact]
        public void CustomerSavedEmptyIsRefusedAndStaysNew()
        {
            string refusal = null, saved = null;
            bool stillNew = false;
            try
            {
                Run((main, ui) => ui
                    .Then(() => Loaded(main, Customers) >= 4)
                    .Then(() => Click(Tool(List(main, Customers), "btInsert")))
                    .Then(() => Edit(main, Customers) != null && EditBox(Edit(main, Customers), "CODE") != null)
                    .Then(() => Click(Tool(Edit(main, Customers), "btSave")))
                    .Then(() => (refusal = WaitError(Edit(main, Customers))) != null)
                    .Then(() =>
                    {
                        stillNew = Edit(main, Customers).B._IsAdd && Edit(main, Customers).B._ItemId == 0;
                        UiScript.Find<Button>(UiScript.Find<UserWait>(Edit(main, Customers), "userWait1"), "btClose").PerformClick();
                        EditBox(Edit(main, Customers), "CODE").Text = "K701";
                        Click(Tool(Edit(main, Customers), "btSave"));
                    })
                    .Then(() => Edit(main, Customers).B._ItemId > 0)
                    .Then(() => saved = Func.UI.DB.ExecuteScalarStr("select count(*) from defcustom where code=:1", "K701")), Customers);
            }
            finally { Func.UI.DB.ExecuteNonQueryStr("delete from defcustom where code=:1", "K701"); }

            Assert.Contains("violates not-null constraint", refusal);
            Assert.True(stillNew);
            Assert.Equal("1", saved);
        }

        /// <summary>修改 on a selected row opens it in the edit form; the changed field is saved and listed.</summary>
        [Fact]
        public void UpdateInEditFormChangesTheRow()
        {
            string[][] rows = null;
            string code = null;
            Run((main, ui) => ui
                .Then(() => Loaded(main) >= 4)
                .Then(() => { Select(List(main), "S003"); Click(Tool(List(main), "btUpdate")); })
                .Then(() => Edit(main) != null && EditBox(Edit(main), "TEL") != null && EditBox(Edit(main), "TEL").Text != "")
                .Then(() =>
                {
                    code = EditBox(Edit(main), "CODE").Text;
                    EditBox(Edit(main), "TEL").Text = "010-9999";
                    Click(Tool(Edit(main), "btSave"));
                })
                .Then(() => !UiScript.Find<UserWait>(Edit(main), "userWait1").Visible)
                .Then(() => Click(Tool(Edit(main), "btClose")))
                .Then(() => Loaded(main) >= 4 && Rows(List(main)).Any(r => r[0] == "S003" && r[3] == "010-9999"))
                .Then(() => rows = Rows(List(main))));

            Assert.Equal("S003", code);
            Assert.Contains(rows, r => r[0] == "S003" && r[1] == "北京布业" && r[3] == "010-9999");
        }

        /// <summary>删除 on a selected row asks first; answered yes, the record is gone from the list and the table.</summary>
        [Fact]
        public void DeleteSelectedRowRemovesIt()
        {
            Backstage.SignIn();
            Func.UI.DB.ExecuteNonQueryStr("delete from defsupply where id=:1", 901);
            Func.UI.DB.ExecuteNonQueryStr("insert into defsupply(id, cid, code, name, areaid, tel, status) values (:1, 1, 'S901', '待删供应商', 2, '', 1)", 901);
            List<string> asked = new List<string>();
            string[][] rows = null;
            Run((main, ui) => ui
                .Then(() => Loaded(main) >= 5)
                .Then(() => { Select(List(main), "S901"); AnswerYes(asked); Click(Tool(List(main), "btDelete")); })
                .Then(() => Loaded(main) >= 4 && Status(List(main), "S901") == null)
                .Then(() => rows = Rows(List(main))));

            Assert.Equal(new[] { "确定要 删除 选中的 1 项？" }, asked);
            Assert.DoesNotContain(rows, r => r[0] == "S901");
            Assert.Contains(rows, r => r[0] == "S004");
            Assert.Equal("0", Func.UI.DB.ExecuteScalarStr("select count(*) from defsupply where code=:1", "S901"));
        }

        /// <summary>
        /// 审核 on a selected row asks first and runs the table's submit procedure: the row shows 已审核;
        /// 反审核 (the unsubmit procedure) takes it back to 未审核.
        /// </summary>
        [Fact]
        public void SubmitThenUnsubmitSelectedRow()
        {
            List<string> asked = new List<string>();
            string submitted = null, texts = null;
            Run((main, ui) => ui
                .Then(() => Loaded(main) >= 4 && Status(List(main), "S002") == "未审核")
                .Then(() =>
                {
                    texts = Tool(List(main), "btSubmit").Text + "/" + Tool(List(main), "btUnsubmit").Text;
                    Select(List(main), "S002");
                    AnswerYes(asked);
                    Click(Tool(List(main), "btSubmit"));
                })
                .Then(() => Loaded(main) >= 4 && (submitted = Status(List(main), "S002")) == "已审核")
                .Then(() => { Select(List(main), "S002"); AnswerYes(asked); Click(Tool(List(main), "btUnsubmit")); })
                .Then(() => Loaded(main) >= 4 && Status(List(main), "S002") == "未审核"));

            Assert.Equal("审核/反审核", texts);
            Assert.Equal("已审核", submitted);
            Assert.Equal(new[] { "确定要 审核 选中的 1 项？", "确定要 反审核 选中的 1 项？" }, asked);
            Assert.Equal("1", Func.UI.DB.ExecuteScalarStr("select status from defsupply where code=:1", "S002"));
        }

        /// <summary>
        /// 审核 of an already submitted row: the submit procedure refuses it, the row stays, and the
        /// refusal comes back in the batch block's message (built with Oracle's ||, where NULL is '').
        /// </summary>
        [Fact]
        public void SubmitOfASubmittedRowShowsTheRefusal()
        {
            List<string> asked = new List<string>();
            string refusal = null;
            Run((main, u) => u
                .Then(() => Loaded(main) >= 4 && Status(List(main), "S001") == "已审核")
                .Then(() => { Select(List(main), "S001"); AnswerYes(asked); Click(Tool(List(main), "btSubmit")); })
                .Then(() => (refusal = WaitError(List(main))) != null));

            Assert.Equal(new[] { "确定要 审核 选中的 1 项？" }, asked);
            Assert.Contains("状态为 未审核 才能审核！", refusal);
            Assert.Equal("2", Func.UI.DB.ExecuteScalarStr("select status from defsupply where code=:1", "S001"));
        }

        /// <summary>
        /// 25 customers at 20 行/页: the navigator counts them and offers page 2, whose 下一页 shows rows 21-25 (by code, the list's sort).
        /// </summary>
        [Fact]
        public void RowCountAndNextPage()
        {
            Backstage.SignIn();
            Func.UI.DB.ExecuteNonQueryStr("delete from defcustom where id between 801 and 821");
            for (int i = 801; i <= 821; i++)
                Func.UI.DB.ExecuteNonQueryStr("insert into defcustom(id, cid, code, name, status) values (:1, 1, :2, :3, 1)", i, "C" + i, "分页客户" + i);
            string first = null, second = null;
            bool nextOn = false, nextOff = true;
            string[][] page2 = null;
            try
            {
                Run((main, ui) => ui
                    .Then(() => Loaded(main, Customers) == 20)
                    .Then(() =>
                    {
                        first = Tool(List(main, Customers), "toolSum").Text;
                        nextOn = Tool(List(main, Customers), "toolNext").Enabled;
                        Click(Tool(List(main, Customers), "toolNext"));
                    })
                    .Then(() => Loaded(main, Customers) == 5)
                    .Then(() =>
                    {
                        second = Tool(List(main, Customers), "toolSum").Text;
                        nextOff = Tool(List(main, Customers), "toolNext").Enabled;
                        page2 = Rows(List(main, Customers));
                    }), Customers);
            }
            finally { Func.UI.DB.ExecuteNonQueryStr("delete from defcustom where id between 801 and 821"); }

            Assert.Equal("共有 25 条，1/2 页", first);
            Assert.True(nextOn);
            Assert.Equal("共有 25 条，2/2 页", second);
            Assert.False(nextOff);
            Assert.Equal(new[] { "C817", "C818", "C819", "C820", "C821" }, page2.Select(r => r[0]).ToArray());
        }

        /// <summary>
        /// 其他 - 自定义列 opens the user's columns (UserCol) in the list; unticking 列表可见 of 电话 and
        /// saving drops that column from the list once the window closes; the list so built anew opens
        /// its table definition once on a super user's double-click; 删除 (answered yes) goes back to
        /// the table's own columns.
        /// </summary>
        [Fact]
        public void UserColumnsHideAColumnUntilDeleted()
        {
            string[] names = null, heads = null, headsBack = null;
            List<string> asked = new List<string>();
            int designers = 0, had = 0;
            // A designer opened over another in the list's panel leaves that one open outside it.
            Func<List<DataEdit>> defs = () => Application.OpenForms.OfType<DataEdit>().Where(e => !e.IsDisposed && e.TableId == 550).ToList();
            try
            {
                Run((main, ui) => ui
                    .Then(() => Loaded(main) >= 4)
                    .Then(() => ((ToolStripDropDownButton)Tool(List(main), "btOthers")).DropDownItems["btUserCol"].PerformClick())
                    .Then(() => Cols(main) != null)
                    .Then(() =>
                    {
                        FlexCell.Grid g = UiScript.Find<FlexCell.Grid>(Cols(main), "grid");
                        names = Enumerable.Range(1, g.Rows - 1).Select(r => g.Cell(r, 2).Text).ToArray();
                        g.Cell(Array.IndexOf(names, "电话") + 1, 3).Text = "0";
                        Click(Tool(Cols(main), "btSave"));
                    })
                    .Then(() => Cols(main).DialogResult == DialogResult.OK)
                    .Then(() => Click(Tool(Cols(main), "btClose")))
                    .Then(() => Cols(main) == null && Loaded(main) >= 4 && Heads(List(main)).Length > 0 && !Heads(List(main)).Contains("电话"))
                    .Then(() =>
                    {
                        heads = Heads(List(main));
                        had = defs().Count;
                        typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(List(main), new object[] { EventArgs.Empty });
                    })
                    .Then(() => defs().Count > had && defs().All(e => e.B != null && e.B.T != null && !UiScript.Find<UserWait>(e, "userWait1").Visible))
                    .Then(() => { designers = defs().Count - had; defs().ForEach(e => e.Close()); })
                    .Then(() => defs().Count == 0 && Loaded(main) >= 4)
                    .Then(() => ((ToolStripDropDownButton)Tool(List(main), "btOthers")).DropDownItems["btUserCol"].PerformClick())
                    .Then(() => Cols(main) != null && Tool(Cols(main), "btDelete").Visible)
                    .Then(() => { AnswerYes(asked); Click(Tool(Cols(main), "btDelete")); })
                    .Then(() => Cols(main) == null && Loaded(main) >= 4 && Heads(List(main)).Contains("电话"))
                    .Then(() => headsBack = Heads(List(main))));
            }
            finally
            {
                Func.UI.DB.ExecuteNonQueryStr("delete from sysusercol where userid=:1 and tableid=:2", 1, 1020);
            }

            Assert.Equal(new[] { "供应商编码", "供应商名称", "区域", "电话", "状态" }, names);
            Assert.Equal(new[] { "供应商编码", "供应商名称", "区域", "状态" }, heads);
            Assert.Equal(1, designers);
            Assert.Equal(new[] { "是否要删除改表的字段配置？" }, asked);
            Assert.Equal(new[] { "供应商编码", "供应商名称", "区域", "电话", "状态" }, headsBack);
        }

        /// <summary>
        /// In the edit form's 联系人 page (sub-table DEFSUPPLYCT of S004), 批量设置 (BatchEdit, opened from
        /// the page's navigator) offers the grid's editable fields and sets 电话 of both contact rows
        /// in one go (统一修改); 保存 then stores both rows. Copying 联系人 into 电话 with 只修改选中行 ticked
        /// changes no row while none was changed.
        /// </summary>
        [Fact]
        public void BatchEditSetsTwoContactRows()
        {
            string[] fields = null, before = null, copied = null, after = null;
            string error = null;
            // 批量设置 is modal: it is filled and closed from inside its own loop. 电话 takes value, on the changed rows
            // only when onlyChanged.
            Action<FormMain, bool, string> batch = (main, onlyChanged, value) =>
            {
                WhenShown<BatchEdit>(b =>
                {
                    UiScript.Find<CheckBox>(b, "ckSel").Checked = onlyChanged;
                    ComboBox field = UiScript.Find<ComboBox>(b, "cbField");
                    fields = field.Items.Cast<object>().Select(o => o.ToString()).ToArray();
                    field.SelectedIndex = Array.IndexOf(fields, "电话");
                    UiScript.Find<TextBox>(b, "txValue").Text = value;
                    Click(Tool(b, "btUpdate"));
                });
                Click(Tool(SubGrid(Edit(main)).Parent, "toolBatch"));
            };
            Run((main, ui) => ui
                .Then(() => Loaded(main) >= 4)
                .Then(() => { Select(List(main), "S004"); Click(Tool(List(main), "btUpdate")); })
                .Then(() => Edit(main) != null && SubGrid(Edit(main)) != null && SubGrid(Edit(main)).Rows >= 4)
                .Then(() =>
                {
                    before = Tels(SubGrid(Edit(main)));
                    batch(main, true, "联系人");
                })
                .Then(() => Batch() == null)
                .Then(() =>
                {
                    copied = Tels(SubGrid(Edit(main)));
                    batch(main, false, "0571-9000");
                })
                .Then(() => Batch() == null)
                .Then(() =>
                {
                    after = Tels(SubGrid(Edit(main)));
                    Click(Tool(Edit(main), "btSave"));
                })
                .Then(() => !UiScript.Find<UserWait>(Edit(main), "userWait1").Visible || WaitError(Edit(main)) != null)
                .Then(() =>
                {
                    error = WaitError(Edit(main));
                    Click(Tool(Edit(main), "btClose"));
                }));

            Assert.Equal(new[] { "联系人", "电话" }, fields);
            Assert.Equal(new[] { "0571-1002", "0571-1001" }, before);
            Assert.Equal(before, copied);
            Assert.Equal(new[] { "0571-9000", "0571-9000" }, after);
            Assert.Null(error);
            Assert.Equal("0571-9000|0571-9000", Func.UI.DB.ExecuteScalarStr(
                "select string_agg(tel, '|' order by id) from defsupplyct where masterid=(select id from defsupply where code=:1)", "S004"));
            Func.UI.DB.ExecuteNonQueryStr("update defsupplyct set tel=case id when 1 then '0571-1001' else '0571-1002' end where id in (1, 2)");
        }

        /// <summary>
        /// 导入 on the customer list: the import window (SysImport) lists the user's import records of the
        /// table; its 导入 picks a UTF-8 CSV whose header is the columns' display names, TransBox uploads it
        /// and the server imports its rows (the status by its name): the summary is shown, the import list
        /// shows the record and the customer list the new customers.
        /// </summary>
        [Fact]
        public void ImportLoadsACsvIntoTheCustomerList()
        {
            string dir = Path.Combine(Path.GetTempPath(), "import-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string name = "customers_" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".csv", csv = Path.Combine(dir, name);
            File.WriteAllText(csv, "客户编码,客户名称,状态\r\nC901,东海贸易,正常\r\nC902,西湖商行,停用\r\n", new UTF8Encoding(true));
            SysImport imp = null;
            string before = null, record = null;
            string[][] rows = null;
            try
            {
                Backstage.SignIn();
                before = Func.UI.DB.ExecuteScalarStr("select count(*) from sysimport");
                UiScript ui = Run((main, u) => u
                    .Then(() => Loaded(main, Customers) >= 4)
                    .Then(() => Click(Tool(List(main, Customers), "btImport")))
                    .Then(() => (imp = All<SysImport>(List(main, Customers)).FirstOrDefault(x => x.Visible)) != null && imp.B2 != null
                        && !UiScript.Find<UserWait>(imp, "userWait1").Visible)
                    // The file dialog is modal: it is opened outside the step and answered by the next one.
                    .Then(() => imp.BeginInvoke(new Action(() => Click(Tool(imp, "btImport")))))
                    .Then(() => AdminTests.PickFile(csv))
                    .ThenMessage()
                    .Then(() => !UiScript.Find<UserWait>(imp, "userWait1").Visible && Grid(imp).Rows > 1
                        && (record = Grid(imp).Cell(1, 5).Text + "|" + Grid(imp).Cell(1, 6).Text) != "|")
                    .Then(() => imp.Close())
                    .Then(() => Loaded(main, Customers) >= 6)
                    .Then(() => rows = Rows(List(main, Customers))), Customers);

                Assert.Equal("共有 2 条，成功 2 条", ui.Messages[0]);
                Assert.Equal(name + "|共有 2 条，成功 2 条", record);
                Assert.Contains(rows, r => r[0] == "C901" && r[1] == "东海贸易" && r[2] == "正常");
                Assert.Contains(rows, r => r[0] == "C902" && r[1] == "西湖商行" && r[2] == "停用");
                Assert.Equal((Func.ConvertInt(before) + 1).ToString(), Func.UI.DB.ExecuteScalarStr("select count(*) from sysimport"));
            }
            finally
            {
                Func.UI.DB.ExecuteNonQueryStr("delete from defcustom where code in ('C901', 'C902')");
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// 费用单 (module 20141) lists an amount in yuan and fen: FY0004 of 455.50 shows as 455.5, not rounded to the yuan.
        /// </summary>
        [Fact]
        public void FeeListShowsAmountsInFen()
        {
            Backstage.SignIn();
            Func.UI.DB.ExecuteNonQueryStr("delete from busfee where id=94701");
            Func.UI.DB.ExecuteNonQueryStr("insert into busfee(id, cid, billno, amount, memo, status) values (94701, 1, 'FY0004', 455.5, '招待费', 1)");
            string[] row = null;
            try
            {
                Run((main, u) => u
                    .Then(() => Loaded(main, 20141) >= 4)
                    .Then(() => (row = Rows(List(main, 20141)).FirstOrDefault(r => r[0] == "FY0004")) != null), 20141);
            }
            finally { Func.UI.DB.ExecuteNonQueryStr("delete from busfee where id=94701"); }

            Assert.Equal("455.5", row[1]);
        }

        /// <summary>
        /// 供应商列表's multi-status box: its drop-down closes as a drop-down does, when the user presses the
        /// mouse elsewhere (on the list's grid) after a search, and when the list closes while it is open.
        /// </summary>
        [Fact]
        public void MultiStatusDropDownClosesOnAClickElsewhereAndWithItsList()
        {
            Form drop = null;
            bool afterClick = true, afterClose = true;
            Func<Form> popup = () => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Controls.OfType<CheckedListBox>().Any());
            Run((main, u) => u
                .Then(() => Loaded(main) >= 4)
                .Then(() => { SetSearch(List(main), "STATUS", "未审核"); Click(Tool(List(main), "btSearch")); })
                .Then(() => Loaded(main) >= 0 && (drop = popup()) != null)
                .Then(() => Press(Grid(List(main))))
                .Then(() =>
                {
                    afterClick = drop.Visible;
                    ((ComboBox)UiScript.Find<Panel>(List(main), "plSearch").Controls.OfType<PanelEx>().First(p => p.C.ColumnName == "STATUS").Control).DroppedDown = true;
                })
                .Then(() => popup() != null)
                .Then(() => List(main).Close())
                .Then(() => List(main) == null || List(main).IsDisposed)
                .Then(() => { afterClose = drop.Visible; }));

            Assert.False(afterClick);
            Assert.False(afterClose);
        }

        /// <summary>A mouse press and release on the control as the windowing system posts them.</summary>
        static void Press(Control c)
        {
            Type msg = typeof(Form).Assembly.GetType("System.Windows.Forms.Msg");
            MethodInfo post = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUI").GetMethod("PostMessage", BindingFlags.NonPublic | BindingFlags.Static,
                null, new[] { typeof(IntPtr), msg, typeof(IntPtr), typeof(IntPtr) }, null);
            IntPtr at = (IntPtr)((10 << 16) | 10);
            post.Invoke(null, new object[] { c.Handle, Enum.ToObject(msg, 0x201), (IntPtr)1, at });
            post.Invoke(null, new object[] { c.Handle, Enum.ToObject(msg, 0x202), IntPtr.Zero, at });
        }

        // ------------------------------------------------------------------ rules

        /// <summary>
        /// The rules the list and edit jobs rest on. Search conditions (PanelEx.GetCodeSql, Builder.GetSearchSql):
        /// a trailing % matches from the left, a blank-separated list is an OR of equal values (of more than 100, IN lists), != excludes,
        /// the panels join with AND, a foreign key is searched by the referenced name or code, a status by
        /// the value of its name, a multi-status box by the item clicked in its drop-down. Status limits (Table.StatusLimit, Builder.DoBatch, the edit form's
        /// buttons): a submitted record is neither deleted nor submitted again, and opens read-only.
        /// </summary>
        [Fact]
        public void SearchConditionsAndStatusLimits()
        {
            Dictionary<string, string[]> found = new Dictionary<string, string[]>();
            Dictionary<string, string> sql = new Dictionary<string, string>(), title = new Dictionary<string, string>();
            List<string> asked = new List<string>();
            string editTitle = null, refusal = null;
            bool saveShown = true, deleteShown = true;
            UiScript ui = Run((main, u) =>
            {
                u.Then(() => Loaded(main) >= 4);
                Action<string, string, string, string, string> step = (key, code, name, area, status) =>
                {
                    string before = null;
                    u.Then(() =>
                    {
                        DataList l = List(main);
                        SetSearch(l, "CODE", code); SetSearch(l, "NAME", name); SetSearch(l, "AREAID", area); SetSearch(l, "STATUS", status);
                        before = l.B._SqlE;
                        Click(Tool(l, "btSearch"));
                    }).Then(() =>
                    {
                        DataList l = List(main);
                        // A search the database refuses is kept as its error (closed), for the assertion to show.
                        string err = WaitError(l);
                        if (err != null) { found[key] = new[] { err }; sql[key] = title[key] = ""; UiScript.Find<Button>(l, "btClose").PerformClick(); return true; }
                        if (Loaded(main) < 0 || l.B._SqlE == before) return false;
                        found[key] = Rows(l).Select(r => r[0]).OrderBy(c => c).ToArray();
                        sql[key] = l.B._SqlE;
                        title[key] = UiScript.Find<TextBox>(l, "txSqlx").Text;
                        return true;
                    });
                };
                step("left", "S00%", "", "", "");
                step("list", "S001 S003", "", "", "");
                // More than 100 values (pasted codes, most of them unknown) are searched as IN lists.
                step("many", string.Join(" ", new[] { "S001", "S003" }.Concat(Enumerable.Range(1, 99).Select(i => "S7" + i.ToString("00")))), "", "", "");
                step("not", "!=S001", "布", "", "");
                step("area", "", "", "华南", "");
                step("areacode", "", "", "A03", "");
                step("status", "", "", "", "已审核");
                // S001 is submitted (已审核): 删除 is refused inside the batch with its reason (审核: its own test), the row stays.
                u.Then(() => { Select(List(main), "S001"); AnswerYes(asked); Click(Tool(List(main), "btDelete")); })
                 .Then(() => (refusal = WaitError(List(main))) != null)
                 .Then(() => UiScript.Find<Button>(List(main), "btClose").PerformClick())
                 .Then(() => WaitError(List(main)) == null && Loaded(main) >= 1 && Status(List(main), "S001") == "已审核")
                 .Then(() => { Select(List(main), "S001"); Click(Tool(List(main), "btUpdate")); })
                 .Then(() => Edit(main) != null && EditBox(Edit(main), "NAME") != null && EditBox(Edit(main), "NAME").Text != "")
                 .Then(() =>
                 {
                     editTitle = UiScript.Find<GroupBox>(Edit(main), "gbMain").Text;
                     saveShown = Tool(Edit(main), "btSave").Visible;
                     deleteShown = Tool(Edit(main), "btDelete").Visible;
                     Click(Tool(Edit(main), "btClose"));
                 });
            });

            Assert.Equal(new[] { "S001", "S002", "S003", "S004" }, found["left"]);
            Assert.Contains("DEFSUPPLY.CODE LIKE 'S00%'", sql["left"]);
            Assert.Contains("供应商编码 左匹配 S00", title["left"]);
            Assert.Equal(new[] { "S001", "S003" }, found["list"]);
            Assert.Contains("供应商编码 匹配 S001 或者 供应商编码 匹配 S003", title["list"]);
            Assert.Equal(new[] { "S001", "S003" }, found["many"]);
            Assert.Contains("DEFSUPPLY.CODE IN ('S001','S003','S701'", sql["many"]);
            Assert.Equal(new[] { "S003" }, found["not"]);
            Assert.Contains(" 并且 ", title["not"]);
            Assert.Equal(new[] { "S002" }, found["area"]);
            Assert.Contains("t1.NAME", sql["area"]);
            Assert.Equal(new[] { "S003" }, found["areacode"]);
            Assert.Contains("t1.CODE", sql["areacode"]);
            Assert.Equal(new[] { "S001" }, found["status"]);
            // Status values without a 3 are flags (Statuses.IsMulti): searched bit by bit.
            Assert.Contains("BITAND(DEFSUPPLY.STATUS,2)>0", sql["status"]);
            Assert.Equal(new[] { "确定要 删除 选中的 1 项？" }, asked);
            Assert.Contains("单据已提交，不能删除！", refusal);
            Assert.Equal("2", Func.UI.DB.ExecuteScalarStr("select status from defsupply where code=:1", "S001"));
            Assert.Equal("供应商 - 查询", editTitle);
            Assert.False(saveShown);
            Assert.False(deleteShown);
        }

        /// <summary>
        /// The server's import rules (SysImport, as TSQL.IMPORT): each row on its own, so a row that fails
        /// (an unknown status, an empty required code) is reported in sysimportdt with its row number in the
        /// file while the others import; a row whose code exists updates that customer instead of adding
        /// another; a header that names no column of the table refuses the file.
        /// </summary>
        [Fact]
        public void ImportReportsBadRowsByNumberAndUpdatesExistingCodes()
        {
            Backstage.SignIn();
            string remote = "\\" + FormBase.User.Company + "\\IMPORT\\rules_" + Guid.NewGuid().ToString("N") + ".csv";
            string local = Path.Combine(Path.GetTempPath(), "rules_" + Guid.NewGuid().ToString("N") + ".csv");
            // As SysImport does it: the file goes up through the MTOM file service, then the server imports it.
            Func<string, JsonOut> import = text =>
            {
                File.WriteAllText(local, text, new UTF8Encoding(true));
                Normetro.Frame.WinUI.Transfer.FileTransferUpload up = new Normetro.Frame.WinUI.Transfer.FileTransferUpload { Guid = remote, LocalFilePath = local };
                Exception failed = null;
                up.RunWorkerCompleted += (o, e) => failed = e.Error;
                up.RunWorkerSync(new System.ComponentModel.DoWorkEventArgs(0L));
                if (failed != null) throw failed;
                return Func.UI.DB.PostHttp("SysImport", 600, "", 0, Func.UI.UserId, 1001, 0, "", remote, "rules.csv");
            };
            try
            {
                JsonOut jout = import("客户编码,客户名称,状态\n\"C911\",\"新客户,一号\",正常\nC912,坏状态,作废\nC002,南方百货商场,停用\n,没有编码,正常\n");
                string id = Func.UI.DB.ExecuteScalarStr("select max(id) from sysimport");
                Assert.Equal("共有 4 条，成功 2 条，失败 2 条\n详细失败信息打开导入记录和 日志\n" + id, jout.scale);
                Assert.Equal("3:状态【作废】不是可选的值|5:客户编码不能为空！", Func.UI.DB.ExecuteScalarStr(
                    "select string_agg(rowno || ':' || errmsg, '|' order by rowno) from sysimportdt where masterid=:1", id));
                Assert.Equal("4|4|2|rules.csv", Func.UI.DB.ExecuteScalarStr("select status || '|' || rowsnum || '|' || errnum || '|' || filename from sysimport where id=:1", id));
                Assert.Equal("新客户,一号", Func.UI.DB.ExecuteScalarStr("select name from defcustom where code='C911'"));
                Assert.Equal("0", Func.UI.DB.ExecuteScalarStr("select count(*) from defcustom where code='C912'"));
                Assert.Equal("1|南方百货商场|0", Func.UI.DB.ExecuteScalarStr("select count(*) || '|' || max(name) || '|' || max(status) from defcustom where code='C002'"));

                Exception bad = Assert.ThrowsAny<Exception>(() => import("编码,客户名称\nC913,错列\n"));
                Assert.Contains("第1行的列【编码】不是客户可导入的字段", bad.Message);
            }
            finally
            {
                Func.UI.DB.ExecuteNonQueryStr("delete from defcustom where code in ('C911', 'C912', 'C913')");
                Func.UI.DB.ExecuteNonQueryStr("update defcustom set name='南方百货', status=1 where code='C002'");
                File.Delete(local);
            }
        }

        // ------------------------------------------------------------------ helpers

        /// <summary>
        /// Signs in, shows a fresh main window, opens the module as its menu tree does
        /// (FormMain.OpenModule) and plays the steps; message boxes are read into the script.
        /// </summary>
        static UiScript Run(Action<FormMain, UiScript> steps, int mod = ModId)
        {
            Backstage.SignIn();
            FieldInfo f = typeof(FormMain).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic);
            FormMain old = (FormMain)f.GetValue(null);
            if (old != null && !old.IsDisposed) old.Dispose();
            f.SetValue(null, null);
            FormMain main = FormMain.Instance;
            UiScript ui = new UiScript();
            ui.Then(() => main.Visible).Then(() => { main.OpenModule(mod); });
            steps(main, ui);
            ui.Then(() => main.Close());
            System.Threading.ThreadExceptionEventHandler h = (o, e) => Console.WriteLine("THREADEXC " + e.Exception);
            Application.ThreadException += h;
            try { ui.Run(() => main.ShowDialog(), 25000); }
            catch (TimeoutException e) { throw new TimeoutException(e.Message + "; messages: " + string.Join(" | ", ui.Messages)); }
            finally { Application.ThreadException -= h; }
            return ui;
        }

        static DataList List(FormMain main, int mod = ModId)
        {
            DockPanel dock = (DockPanel)typeof(FormMain).GetField("dockPanel1", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(main);
            return dock.Documents.OfType<DataList>().FirstOrDefault(d => d.ModuleId == mod);
        }

        static FlexCell.Grid Grid(FormBase form) { return UiScript.Find<FlexCell.Grid>(form, "grid1"); }

        /// <summary>The list has loaded (its wait overlay is down) and shows n data rows.</summary>
        /// <summary>The number of data rows once the list has loaded (its wait overlay is down), else -1.</summary>
        static int Loaded(FormMain main, int mod = ModId)
        {
            DataList l = List(main, mod);
            if (l == null || l.B == null || l.B.T == null) return -1;
            string err = WaitError(l);
            if (err != null) throw new InvalidOperationException(err);
            return UiScript.Find<UserWait>(l, "userWait1").Visible ? -1 : Grid(l).Rows - 2;
        }

        /// <summary>The text of a wait overlay that shows an error (its close button is up), else null.</summary>
        static string WaitError(FormBase form)
        {
            UserWait w = UiScript.Find<UserWait>(form, "userWait1");
            return w.Visible && UiScript.Find<Button>(w, "btClose").Visible ? UiScript.Find<TextBox>(w, "txMsg").Text : null;
        }

        /// <summary>Data rows of the list grid: the shown columns from 4 on (code, name, area, phone, status).</summary>
        static string[][] Rows(DataList l)
        {
            FlexCell.Grid g = Grid(l);
            List<string[]> rows = new List<string[]>();
            for (int r = 1; r < g.Rows - 1; r++)
            {
                List<string> cells = new List<string>();
                for (int c = 4; c < g.Cols; c++) cells.Add(g.Cell(r, c).Text);
                rows.Add(cells.ToArray());
            }
            return rows.ToArray();
        }

        /// <summary>Clicks the row of a code, as a user selects it.</summary>
        static void Select(DataList l, string code)
        {
            FlexCell.Grid g = Grid(l);
            for (int r = 1; r < g.Rows - 1; r++)
                if (g.Cell(r, 4).Text == code) { g.Cell(r, 5).SetFocus(); return; }
            throw new ArgumentException(code);
        }

        static string Status(DataList l, string code)
        {
            string[] row = Rows(l).FirstOrDefault(r => r[0] == code);
            return row == null ? null : row[4];
        }

        /// <summary>Types a search value into a column's box of the search bar (a combo picks the item of that text).</summary>
        static void SetSearch(DataList l, string column, string text)
        {
            Control c = UiScript.Find<Panel>(l, "plSearch").Controls.OfType<PanelEx>().First(p => p.C.ColumnName == column).Control;
            if (c is PresentationControls.CheckBoxComboBox && text != "")
            {
                // A multi-status box: its drop-down lists the statuses and the item is clicked there.
                ((ComboBox)c).DroppedDown = true;
                CheckedListBox drop = null;
                for (DateTime end = DateTime.Now.AddSeconds(5); drop == null && DateTime.Now < end; Application.DoEvents())
                    drop = Application.OpenForms.Cast<Form>().SelectMany(f => f.Controls.OfType<CheckedListBox>()).FirstOrDefault(x => x.Visible);
                System.Drawing.Rectangle r = drop.GetItemRectangle(drop.Items.Cast<object>().Select(drop.GetItemText).ToList().IndexOf(text));
                MouseEventArgs at = new MouseEventArgs(MouseButtons.Left, 1, r.X + 8, r.Y + r.Height / 2, 0);
                foreach (string m in new[] { "OnMouseDown", "OnMouseUp" })
                    typeof(Control).GetMethod(m, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(drop, new object[] { at });
                return;
            }
            ComboBox cb = c as ComboBox;
            if (cb != null && cb.DropDownStyle == ComboBoxStyle.DropDownList)
                cb.SelectedIndex = text == "" ? -1 : cb.Items.Cast<object>().Select(cb.GetItemText).ToList().IndexOf(text);
            else
                c.Text = text;
        }

        /// <summary>The open user's-columns window of the list, else null.</summary>
        static UserCol Cols(FormMain main)
        {
            DataList l = List(main);
            return l == null ? null : All<UserCol>(l).FirstOrDefault(c => !c.IsDisposed && c.Visible);
        }

        /// <summary>Header texts of the list grid's shown columns from 4 on.</summary>
        static string[] Heads(DataList l)
        {
            FlexCell.Grid g = Grid(l);
            return Enumerable.Range(4, Math.Max(0, g.Cols - 4)).Where(c => g.Column(c).Visible && g.Column(c).Width > 0).Select(c => g.Cell(0, c).Text).ToArray();
        }

        /// <summary>The grid of the edit form's first sub-table page, else null.</summary>
        static FlexCell.Grid SubGrid(DataEdit e)
        {
            return All<TabPage>(e).SelectMany(p => p.Controls.OfType<FlexCell.Grid>()).FirstOrDefault();
        }

        /// <summary>The 电话 cells of a contact grid's data rows (column 5).</summary>
        static string[] Tels(FlexCell.Grid g)
        {
            return Enumerable.Range(1, g.Rows - 2).Select(r => g.Cell(r, 5).Text).ToArray();
        }

        static BatchEdit Batch()
        {
            return Application.OpenForms.OfType<BatchEdit>().FirstOrDefault(b => b.Visible);
        }

        /// <summary>
        /// Plays act on the next modal window of type T once it shows (a timer ticks inside its loop),
        /// then closes it; gives up after 10 s.
        /// </summary>
        static void WhenShown<T>(Action<T> act) where T : Form
        {
            Timer t = new Timer { Interval = 50 };
            DateTime end = DateTime.Now.AddSeconds(10);
            t.Tick += delegate
            {
                T f = Application.OpenForms.OfType<T>().FirstOrDefault(x => x.Visible);
                if (f == null && DateTime.Now < end) return;
                t.Dispose();
                if (f == null) return;
                try { act(f); }
                finally { f.Close(); }
            };
            t.Start();
        }

        internal static TextBox SearchBox(DataList l, string column)
        {
            return (TextBox)UiScript.Find<Panel>(l, "plSearch").Controls.OfType<PanelEx>().First(p => p.C.ColumnName == column).Control;
        }

        static DataEdit Edit(FormMain main, int mod = ModId)
        {
            DataList l = List(main, mod);
            return l == null ? null : All<DataEdit>(l).FirstOrDefault(e => !e.IsDisposed && e.Visible);
        }

        static Control EditBox(DataEdit e, string column)
        {
            PanelEx p = All<PanelEx>(e).FirstOrDefault(x => x.C.ColumnName == column);
            return p == null ? null : p.Control;
        }
    }
}
