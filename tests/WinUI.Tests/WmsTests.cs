using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Normetro.Frame.Common;
using Normetro.Frame.WinUI;
using Xunit;
using static WinUI.Tests.Gui;

namespace WinUI.Tests
{
    /// <summary>
    /// The WMS middle platform (中台) from the menu 业务管理 - 仓储中台: the WMS in and out orders'
    /// steps and uploads, the downloads from the 中台, and the out orders' boxes and packing lists, against
    /// the stand-in server (stubs/AppServer/sql/A6_wms.sql), which is also the 中台 under its own account
    /// (company parameters 4534/4535, pointed here at this run's server).
    /// </summary>
    public class WmsTests
    {
        const int ModIn = 29003, ModOut = 29004, ModPre = 29005, ModProIn = 29006, ModAccMin = 29007, ModStyle = 29008, ModSupply = 10291;

        static IDataProvider DB { get { return Func.UI.DB; } }

        static string Scalar(string sql, params object[] args)
        {
            return Func.ConvertStr(DB.ExecuteScalarStr(sql, args));
        }

        /// <summary>Signs in and points the company's 中台 address at this run's server.</summary>
        static void SignIn()
        {
            Backstage.SignIn();
            DB.ExecuteNonQueryStr("update sysparm set parmvalue=:1 where cid=1 and parmcode=4534", "http://" + Backstage.Url + "/eBoss_YUN");
        }

        /// <summary>An in order as downloaded: header of that status and upload state, lines (SKU id, qty, received).</summary>
        static int InOrder(string code, int status, int wback, params decimal[] lines)
        {
            DB.ExecuteNonQueryStr("delete from wmsin where masterid=:1", code);
            int id = Func.ConvertInt(Scalar("select get_seq('WMSIN') from dual"));
            DB.ExecuteNonQueryStr("insert into wmsin(id, cid, masterid, doctype, storeid, status, wback) values (:1, 1, :2, '采购入库', 3, :3, :4)", id, code, status, wback);
            for (int i = 0; i < lines.Length; i += 3)
                DB.ExecuteNonQueryStr("insert into wmsindt(id, cid, masterid, skuid, qty, qtyin) values (get_seq('WMSINDT'), 1, :1, :2, :3, :4)", id, lines[i], lines[i + 1], lines[i + 2]);
            DB.ExecuteNonQueryStr("delete from wmsapi_uploaddt where uploadid in (select id from wmsapi_upload where code=:1)", code);
            DB.ExecuteNonQueryStr("delete from wmsapi_upload where code=:1", code);
            return id;
        }

        /// <summary>An out order: header of that status, lines (SKU id, qty).</summary>
        static int OutOrder(string code, int status, params decimal[] lines)
        {
            DB.ExecuteNonQueryStr("delete from wmsout where masterid=:1", code);
            int id = Func.ConvertInt(Scalar("select get_seq('WMSOUT') from dual"));
            DB.ExecuteNonQueryStr("insert into wmsout(id, cid, masterid, doctype, storeid, status) values (:1, 1, :2, '销售出库', 3, :3)", id, code, status);
            for (int i = 0; i < lines.Length; i += 2)
                DB.ExecuteNonQueryStr("insert into wmsoutdt(id, cid, masterid, skuid, qty) values (get_seq('WMSOUTDT'), 1, :1, :2, :3)", id, lines[i], lines[i + 1]);
            DB.ExecuteNonQueryStr("delete from wmsapi_uploaddt where uploadid in (select id from wmsapi_upload where code=:1)", code);
            DB.ExecuteNonQueryStr("delete from wmsapi_upload where code=:1", code);
            return id;
        }

        /// <summary>What the 中台 keeps of the uploads of order code: "isin|diff|sku:qty,...".</summary>
        static string Uploaded(string code)
        {
            return Scalar("select max(u.isin || '|' || u.diffremark || '|' || (select string_agg(d.sku || ':' || d.qty::int, ',' order by d.sku) from wmsapi_uploaddt d where d.uploadid = u.id)) from wmsapi_upload u where u.code=:1", code);
        }

        // ------------------------------------------------------------------ in and out orders

        /// <summary>开始收货 on a downloaded in order (WMSIN_DO2): it is being received, each line's received quantity starts at its quantity; nothing is uploaded.</summary>
        [Fact]
        public void StartReceivingFillsTheReceivedQuantities()
        {
            SignIn();
            int id = InOrder("RK2901", 1, 0, 1, 10, 0, 2, 5, 0);
            UiScript ui = RunModule(ModIn, (main, u) => u
              .Then(() => FocusRow(ModIn, "RK2901"))
              .Then(() => Other(List(ModIn), "开始收货"))
              .Then(() => Scalar("select status from wmsin where id=:1", id) == "2" && Loaded(List(ModIn))));

            Assert.Empty(ui.Messages);
            Assert.Equal("1:10:10 2:5:5", Scalar("select string_agg(skuid || ':' || qty::int || ':' || qtyin::int, ' ' order by skuid) from wmsindt where masterid=:1", id));
            Assert.Equal("0", Scalar("select wback from wmsin where id=:1", id));
            Assert.Equal("", Uploaded("RK2901"));
        }

        /// <summary>
        /// 收货完成 (WMSIN_DO4) on the ticked RK2901 and RK2902: each order is done with its difference remark, then
        /// uploaded to the 中台 (WMSAPI_SET, flag 3525) with its own received lines, and marked uploaded (4).
        /// </summary>
        [Fact]
        public void FinishReceivingUploadsEachTickedOrder()
        {
            SignIn();
            int id = InOrder("RK2901", 2, 0, 1, 10, 10, 2, 5, 4), id2 = InOrder("RK2902", 2, 0, 3, 2, 2);
            UiScript ui = RunModule(ModIn, (main, u) => u
              .Then(() => FocusRow(ModIn, "RK2901"))
              .Then(() => { DocHelperTests.Tick(List(ModIn), "RK2901"); DocHelperTests.Tick(List(ModIn), "RK2902"); Other(List(ModIn), "收货完成"); })
              .Then(() => Loaded(List(ModIn)) || WaitError(List(ModIn)) != null));

            Assert.Empty(ui.Messages);
            Assert.Equal("4|4|T100-01-L:5/4 4|4|", Scalar("select string_agg(status || '|' || wback || '|' || coalesce(diffremarkin, ''), ' ' order by masterid) from wmsin where id in (:1, :2)", id, id2));
            Assert.Equal("1|T100-01-L:5/4|T100-01-L:4,T100-01-M:10", Uploaded("RK2901"));
            Assert.Equal("1||J200-02-30:2", Uploaded("RK2902"));
        }

        /// <summary>收货完成 on an order not yet being received: the step refuses it, so nothing is uploaded and the order stays as it was.</summary>
        [Fact]
        public void RefusedStepUploadsNothing()
        {
            SignIn();
            int id = InOrder("RK2901", 1, 0, 1, 10, 0);
            string shown = null;
            UiScript ui = RunModule(ModIn, (main, u) => u
              .Then(() => FocusRow(ModIn, "RK2901"))
              .Then(() => Other(List(ModIn), "收货完成"))
              .Then(() => (shown = WaitError(List(ModIn))) != null));

            Assert.Contains("请先开始收货", shown);
            Assert.Equal("1|0", Scalar("select status || '|' || wback from wmsin where id=:1", id));
            Assert.Equal("", Uploaded("RK2901"));
        }

        /// <summary>
        /// 出库完成 (WMSOUT_DO4) on the ticked CK2901 and CK2800: the lines of each ship in full and both are done;
        /// CK2901 is uploaded as an out order (wback2 4), CK2800, which the 中台 does not know, is marked failed (8)
        /// and logged as itself.
        /// </summary>
        [Fact]
        public void FinishShippingUploadsEachTickedOrder()
        {
            SignIn();
            int id = OutOrder("CK2901", 1, 1, 3, 3, 4), id2 = OutOrder("CK2800", 1, 4, 2);
            DB.ExecuteNonQueryStr("delete from syslog where tableid=767");
            string shown = null;
            UiScript ui = RunModule(ModOut, (main, u) => u
              .Then(() => FocusRow(ModOut, "CK2901"))
              .Then(() => { DocHelperTests.Tick(List(ModOut), "CK2901"); DocHelperTests.Tick(List(ModOut), "CK2800"); Other(List(ModOut), "出库完成"); })
              .Then(() => Loaded(List(ModOut)) || (shown = WaitError(List(ModOut))) != null));

            Assert.Contains("上传分销异常：CK2800 中台无此单据 CK2800", shown + string.Join(" ", ui.Messages));
            Assert.Equal("4|4| 4|8|", Scalar("select string_agg(status || '|' || wback2 || '|' || coalesce(diffremark, ''), ' ' order by masterid desc) from wmsout where id in (:1, :2)", id, id2));
            Assert.Equal("0||J200-02-30:4,T100-01-M:3", Uploaded("CK2901"));
            Assert.Equal("上传分销|CK2800 中台无此单据 CK2800", Scalar("select string_agg(action || '|' || masterid, ' ') from syslog where tableid=767"));
        }

        /// <summary>重新上传 (WMSIN_BACK) of an in order whose upload failed (8): sent again, no step runs, marked 4.</summary>
        [Fact]
        public void ResendOfAnInOrderUploadsItAgain()
        {
            SignIn();
            int id = InOrder("RK2902", 4, 8, 3, 2, 1);
            UiScript ui = RunModule(ModIn, (main, u) => u
              .Then(() => FocusRow(ModIn, "RK2902"))
              .Then(() => Other(List(ModIn), "重新上传"))
              .Then(() => Scalar("select wback from wmsin where id=:1", id) == "4" && Loaded(List(ModIn))));

            Assert.Empty(ui.Messages);
            Assert.Equal("4", Scalar("select status from wmsin where id=:1", id));
            Assert.Equal("1||J200-02-30:1", Uploaded("RK2902"));
        }

        /// <summary>
        /// 重新上传 (WMSOUT_BACK) of an out order the 中台 does not know (CK2800, entered here): the 中台 refuses it,
        /// so it is marked failed (8), the 上传分销 log line (767) names it, and the user sees the error.
        /// </summary>
        [Fact]
        public void RefusedUploadIsMarkedFailedAndLogged()
        {
            SignIn();
            int id = OutOrder("CK2800", 4, 4, 2);
            DB.ExecuteNonQueryStr("delete from syslog where tableid=767");
            string shown = null;
            UiScript ui = RunModule(ModOut, (main, u) => u
              .Then(() => FocusRow(ModOut, "CK2800"))
              .Then(() => Other(List(ModOut), "重新上传"))
              .Then(() => (shown = WaitError(List(ModOut))) != null));

            Assert.Contains("上传分销异常：CK2800 中台无此单据 CK2800", shown);
            Assert.Equal("8", Scalar("select wback2 from wmsout where id=:1", id));
            Assert.Equal("上传分销|CK2800 中台无此单据 CK2800", Scalar("select action || '|' || masterid from syslog where tableid=767"));
            Assert.Equal("", Uploaded("CK2800"));
        }

        // ------------------------------------------------------------------ downloads

        /// <summary>
        /// 中台下载款号 on the style list (WMSSTYLE_GET): the styles the 中台 changed since the last download
        /// (apiGetStyle) land with their brand and SKUs, older ones do not, and the download time moves on.
        /// </summary>
        [Fact]
        public void StyleDownloadTakesTheStylesChangedSinceLastTime()
        {
            SignIn();
            DropStyles("W2901", "W2902");
            DB.ExecuteNonQueryStr("update sysparm set parmvalue=to_char(sysdate - interval '7' day, 'yyyy-mm-dd hh24:mi:ss') where cid=1 and code='apiGetStyle'");
            List<string> asked = new List<string>();
            UiScript ui = RunModule(ModStyle, (main, u) => u
              .Then(() => Loaded(List(ModStyle)))
              .Then(() => { AnswerYes(asked, "确定要"); Other(List(ModStyle), "中台下载款号"); })
              .Then(() => Scalar("select count(*) from syspara where code='apiGetStyle' and value > to_char(sysdate - interval '1' hour, 'yyyy-mm-dd hh24:mi:ss')") == "1"));

            Assert.Empty(ui.Messages);
            Assert.Equal("W2901 中台衬衫 中台品牌: W2901-01-L 159, W2901-01-M 159", StyleOf("W2901"));
            Assert.Equal("", StyleOf("W2902"));
        }

        /// <summary>按款号下载 (WMSSTYLE_GETID): the typed style lands with its brand and SKUs, whenever it changed.</summary>
        [Fact]
        public void StyleDownloadByCodeTakesTheTypedStyle()
        {
            SignIn();
            DropStyles("W2902");
            List<string> asked = new List<string>();
            UiScript ui = RunModule(ModStyle, (main, u) => u
              .Then(() => Loaded(List(ModStyle)))
              .Then(() => { AnswerYes(asked, "确定要"); Later(main, () => Other(List(ModStyle), "按款号下载")); })
              .Then(() => Input("W2902"))
              .Then(() => StyleOf("W2902") != "" && Loaded(List(ModStyle))));

            Assert.Empty(ui.Messages);
            Assert.Equal("W2902 中台外套 中台二线: W2902-02-L 459", StyleOf("W2902"));
        }

        /// <summary>
        /// 下载入库单 on the in-order list (WMSAPI_GET, the list's record 0 = in orders): the 中台's in orders
        /// changed since parameter 4536 land with their lines, an older one does not, and 4536 moves on.
        /// </summary>
        [Fact]
        public void InOrderDownloadTakesTheOrdersSinceLastTime()
        {
            SignIn();
            DB.ExecuteNonQueryStr("delete from wmsin where masterid in ('RK2901', 'RK2902', 'RK2800')");
            DB.ExecuteNonQueryStr("update sysparm set parmvalue=to_char(sysdate - interval '7' day, 'yyyy-mm-dd hh24:mi:ss') where cid=1 and parmcode=4536");
            List<string> asked = new List<string>();
            UiScript ui = RunModule(ModIn, (main, u) => u
              .Then(() => Loaded(List(ModIn)))
              .Then(() => { AnswerYes(asked, "确定要"); Other(List(ModIn), "下载入库单"); })
              .Then(() => Scalar("select count(*) from sysparm where cid=1 and parmcode=4536 and parmvalue > to_char(sysdate - interval '1' hour, 'yyyy-mm-dd hh24:mi:ss')") == "1"));

            Assert.Empty(ui.Messages);
            Assert.Equal("RK2901 采购入库 1:10,2:5; RK2902 退货入库 3:2", Scalar("select string_agg(a.masterid || ' ' || a.doctype || ' ' || (select string_agg(d.skuid || ':' || d.qty::int, ',' order by d.skuid) from wmsindt d where d.masterid = a.id), '; ' order by a.masterid) from wmsin a where a.masterid like 'RK2%'"));
        }

        /// <summary>按单号下载出库单 on the out-order list with an order current (WMSAPI_GETID, record ≠ 0 = out orders): the typed order lands with its lines.</summary>
        [Fact]
        public void OutOrderDownloadByNumberTakesTheTypedOrder()
        {
            SignIn();
            DB.ExecuteNonQueryStr("delete from wmsout where masterid='CK2901'");
            UiScript ui = RunModule(ModOut, (main, u) => u
              .Then(() => FocusRow(ModOut, "CK2800"))
              .Then(() => Later(main, () => Other(List(ModOut), "按单号下载出库单")))
              .Then(() => Input("CK2901"))
              .Then(() => FindRow(List(ModOut), "CK2901") > 0));

            Assert.Empty(ui.Messages);
            Assert.Equal("销售出库 W01: 1:3,3:4", Scalar("select a.doctype || ' ' || s.store || ': ' || (select string_agg(d.skuid || ':' || d.qty::int, ',' order by d.skuid) from wmsoutdt d where d.masterid = a.id) from wmsout a join defstore s on s.id = a.storeid where a.masterid='CK2901'"));
            Assert.Equal("0", Scalar("select count(*) from wmsin where masterid='CK2901'"));
        }

        /// <summary>下载预配单 (WMSAPI_GETNOSUB): the typed 预配单 lands with its period (yyyyMM of its date) and its lines from the 中台.</summary>
        [Fact]
        public void PreAllocationDownloadTakesTheTypedOrder()
        {
            SignIn();
            DB.ExecuteNonQueryStr("delete from t_preallocate");
            UiScript ui = RunModule(ModPre, (main, u) => u
              .Then(() => Loaded(List(ModPre)))
              .Then(() => Later(main, () => Other(List(ModPre), "下载预配单")))
              .Then(() => Input("YP2901"))
              .Then(() => FindRow(List(ModPre), "YP2901") > 0));

            Assert.Empty(ui.Messages);
            Assert.Equal("2026-11-28 202611 S01 7: J200-02-30:1,T100-01-M:6", Scalar("select a.d_date || ' ' || a.fyearperiod || ' ' || a.fstore || ' ' || a.fqty::int || ': ' || (select string_agg(d.sku || ':' || d.qty::int, ',' order by d.sku) from t_preallocatedt d where d.masterid = a.id) from t_preallocate a"));
        }

        /// <summary>下载调拨入库单 (BUSPROIN_GET): from the time in parameter 4539 (the box's default), the 中台's newer transfers land in their store with their lines.</summary>
        [Fact]
        public void TransferDownloadTakesTheTransfersSinceTheGivenTime()
        {
            SignIn();
            DB.ExecuteNonQueryStr("delete from busproin");
            DB.ExecuteNonQueryStr("update sysparm set parmvalue=to_char(sysdate - interval '7' day, 'yyyy-mm-dd hh24:mi:ss') where cid=1 and parmcode=4539");
            UiScript ui = RunModule(ModProIn, (main, u) => u
              .Then(() => Loaded(List(ModProIn)))
              .Then(() => Later(main, () => Other(List(ModProIn), "下载调拨入库单")))
              .Then(() => Input(null))
              .Then(() => Scalar("select count(*) from busproin") != "0"));

            Assert.Empty(ui.Messages);
            Assert.Equal("DB2901 W01 S01 8: 2:8", Transfers());
        }

        /// <summary>按单号下载调拨入库单 (BUSPROIN_GETID): the typed transfer lands, however old.</summary>
        [Fact]
        public void TransferDownloadByNumberTakesTheTypedTransfer()
        {
            SignIn();
            DB.ExecuteNonQueryStr("delete from busproin");
            UiScript ui = RunModule(ModProIn, (main, u) => u
              .Then(() => Loaded(List(ModProIn)))
              .Then(() => Later(main, () => Other(List(ModProIn), "按单号下载调拨入库单")))
              .Then(() => Input("DB2800"))
              .Then(() => Scalar("select count(*) from busproin") != "0"));

            Assert.Empty(ui.Messages);
            Assert.Equal("DB2800 W01 S02 1: 3:1", Transfers());
        }

        /// <summary>
        /// 下载物料采购单 (ACCPROVIDEMIN_GET): the box starts at the time of the last one taken over (WL2800), and
        /// the 中台's newer 物料采购单 land as taken over (status 2) with their lines and amounts.
        /// </summary>
        [Fact]
        public void MaterialPurchaseDownloadStartsAfterTheLastOne()
        {
            SignIn();
            DB.ExecuteNonQueryStr("delete from accprovidemin where billno <> 'WL2800'");
            string from = null;
            UiScript ui = RunModule(ModAccMin, (main, u) => u
              .Then(() => Loaded(List(ModAccMin)))
              .Then(() => Later(main, () => Other(List(ModAccMin), "下载物料采购单")))
              .Then(() => { InputBox ib = Open<InputBox>(); if (ib == null) return false; from = ib.Value; return Input(null); })
              .Then(() => Scalar("select count(*) from accprovidemin") == "3"));

            Assert.Empty(ui.Messages);
            Assert.Equal(Scalar("select to_char(createtime, 'yyyy-mm-dd hh24:mi:ss') from accprovidemin where billno='WL2800'"), from);
            Assert.Equal("WL2800 200 10; WL2901 1500 150; WL2902 50 175", MaterialPurchases());
        }

        /// <summary>按单号下载物料采购单 (ACCPROVIDEMIN_GETID): the typed one lands.</summary>
        [Fact]
        public void MaterialPurchaseDownloadByNumberTakesTheTypedOne()
        {
            SignIn();
            DB.ExecuteNonQueryStr("delete from accprovidemin where billno <> 'WL2800'");
            UiScript ui = RunModule(ModAccMin, (main, u) => u
              .Then(() => Loaded(List(ModAccMin)))
              .Then(() => Later(main, () => Other(List(ModAccMin), "按单号下载物料采购单")))
              .Then(() => Input("WL2902"))
              .Then(() => Scalar("select count(*) from accprovidemin") == "2"));

            Assert.Empty(ui.Messages);
            Assert.Equal("WL2800 200 10; WL2902 50 175", MaterialPurchases());
        }

        // ------------------------------------------------------------------ uploads of styles and suppliers

        /// <summary>款号上传 (DEFSTYLE_SET) asks about the selected styles and uploads nothing (its work is empty).</summary>
        [Fact]
        public void StyleUploadAsksAboutTheSelectedStyles()
        {
            SignIn();
            string styles = Scalar("select count(*) from defstyle");
            List<string> asked = new List<string>();
            UiScript ui = RunModule(ModStyle, (main, u) => u
              .Then(() => FocusRow(ModStyle, "T100"))
              .Then(() => { AnswerYes(asked, "确定要"); AnswerYes(asked, "是否上传", 4); Other(List(ModStyle), "款号上传"); })
              .Then(() => asked.Count == 2 && Loaded(List(ModStyle))));

            Assert.Empty(ui.Messages);
            Assert.Equal("是否上传 1 个款号？", asked[1]);
            Assert.Equal(styles, Scalar("select count(*) from defstyle"));
        }

        /// <summary>供应商上传 on the supplier list (DEFPROVIDE_SET) asks about the selected suppliers and uploads nothing.</summary>
        [Fact]
        public void SupplierUploadAsksAboutTheSelectedSuppliers()
        {
            SignIn();
            List<string> asked = new List<string>();
            UiScript ui = RunModule(ModSupply, (main, u) => u
              .Then(() => Loaded(List(ModSupply)) && UiScript.Find<FlexCell.Grid>(List(ModSupply), "grid1").Rows > 2)
              .Then(() => { UiScript.Find<FlexCell.Grid>(List(ModSupply), "grid1").Cell(1, 2).SetFocus(); })
              .Then(() => { AnswerYes(asked, "确定要"); AnswerYes(asked, "是否上传", 4); Other(List(ModSupply), "供应商上传"); })
              .Then(() => asked.Count == 2 && Loaded(List(ModSupply))));

            Assert.Empty(ui.Messages);
            Assert.Equal("是否上传 1 个供应商？", asked[1]);
        }

        // ------------------------------------------------------------------ boxes and packing lists

        /// <summary>
        /// 生成装箱单 in the out order's edit form (WMSOUT_BOXADD): one box per style of its lines; done again, it
        /// asks to replace the boxes there and makes them anew.
        /// </summary>
        [Fact]
        public void MakeBoxesPacksEachStyleInABox()
        {
            SignIn();
            int id = OutOrder("CK2901", 1, 1, 3, 2, 1, 3, 4);
            List<string> asked = new List<string>();
            string first = null;
            UiScript ui = RunModule(ModOut, (main, u) => u
              .Then(() => OpenDoc(ModOut, "CK2901"))
              .Then(() => Doc(ModOut) != null)
              .Then(() => Other(Doc(ModOut), "生成装箱单"))
              .Then(() => (first = BoxIds(id)) != "")
              .Then(() => { AnswerYes(asked, "已存在"); Other(Doc(ModOut), "生成装箱单"); })
              .Then(() => BoxIds(id) != first && Doc(ModOut) != null));

            Assert.Equal(new[] { "已存在 2 箱单，是否删除后重新生成？" }, asked.ToArray());
            Assert.Equal("CK2901-1 4: 3:4; CK2901-2 4: 1:3,2:1", Boxes(id));
            Assert.Equal("2", Scalar("select count(*) from wmsoutbox where outid=:1", id));
        }

        /// <summary>打印所选箱单 (WMSOUT_BOXSEL) on the 装箱单 page: the preview shows the lines of the ticked box only.</summary>
        [Fact]
        public void PrintOfTheChosenBoxShowsItsLines()
        {
            SignIn();
            int id = OutOrder("CK2901", 1, 1, 3, 2, 1, 3, 4);
            DB.ExecuteNonQuery("WMSOUT_BOXADD", id, 1);
            List<RdlcViewer> viewers = null;
            FlexCell.Grid page = null;
            UiScript ui = RunModule(ModOut, (main, u) => u
              .Then(() => OpenDoc(ModOut, "CK2901"))
              .Then(() => Doc(ModOut) != null && (page = Page(Doc(ModOut), "装箱单")) != null && page.Rows > 3)
              .Then(() => { page.Cell(FindRow(page, "CK2901-2"), 2).SetFocus(); Other(Doc(ModOut), "打印所选箱单"); })
              .Then(() => (viewers = All<RdlcViewer>(main)).Count == 1 && viewers[0].Visible));

            Assert.Empty(ui.Messages);
            Assert.Equal("CK2901 CK2901-2 T100-01-L 1; CK2901 CK2901-2 T100-01-M 3", Rows(viewers[0]));
        }

        /// <summary>打印整单箱单 (WMSOUT_BOXALL): the preview shows every box of the order with its lines.</summary>
        [Fact]
        public void PrintOfTheWholeOrderShowsAllItsBoxes()
        {
            SignIn();
            int id = OutOrder("CK2901", 1, 1, 3, 2, 1, 3, 4);
            DB.ExecuteNonQuery("WMSOUT_BOXADD", id, 1);
            List<RdlcViewer> viewers = null;
            UiScript ui = RunModule(ModOut, (main, u) => u
              .Then(() => OpenDoc(ModOut, "CK2901"))
              .Then(() => Doc(ModOut) != null)
              .Then(() => Other(Doc(ModOut), "打印整单箱单"))
              .Then(() => (viewers = All<RdlcViewer>(main)).Count == 1 && viewers[0].Visible));

            Assert.Empty(ui.Messages);
            Assert.Equal("CK2901 CK2901-1 J200-02-30 4; CK2901 CK2901-2 T100-01-L 1; CK2901 CK2901-2 T100-01-M 3", Rows(viewers[0]));
        }

        // ------------------------------------------------------------------ helpers

        static void DropStyles(params string[] styles)
        {
            foreach (string s in styles)
            {
                DB.ExecuteNonQueryStr("delete from defsku where styleid in (select id from defstyle where style=:1)", s);
                DB.ExecuteNonQueryStr("delete from defstyle where style=:1", s);
            }
        }

        /// <summary>"style name brand: sku price, ..." of a style here, or "".</summary>
        static string StyleOf(string style)
        {
            return Scalar("select max(s.style || ' ' || s.stylename || ' ' || coalesce(b.brandname, '') || ': ' || (select string_agg(k.sku || ' ' || k.rprice::int, ', ' order by k.sku) from defsku k where k.styleid = s.id)) from defstyle s left join defbrand b on b.id = s.brandid where s.style=:1", style);
        }

        static string Transfers()
        {
            return Scalar("select string_agg(a.billno || ' ' || a.fromstore || ' ' || s.store || ' ' || a.qty::int || ': ' || (select string_agg(d.skuid || ':' || d.qty::int, ',' order by d.skuid) from busproindt d where d.masterid = a.id), '; ' order by a.billno) from busproin a join defstore s on s.id = a.storeid");
        }

        static string MaterialPurchases()
        {
            return Scalar("select string_agg(a.billno || ' ' || (select sum(d.qty)::int from accprovidemindt d where d.masterid = a.id) || ' ' || a.amount::int, '; ' order by a.billno) from accprovidemin a where a.status = 2 and a.remark like '由物料采购单%'");
        }

        /// <summary>"boxno qty: sku:qty,...; ..." of an out order's boxes.</summary>
        static string Boxes(int outId)
        {
            return Scalar("select string_agg(b.boxno || ' ' || b.qty::int || ': ' || (select string_agg(d.skuid || ':' || d.qty::int, ',' order by d.skuid) from wmsoutboxdt d where d.masterid = b.id), '; ' order by b.boxno) from wmsoutbox b where b.outid=:1", outId);
        }

        static string BoxIds(int outId)
        {
            return Scalar("select string_agg(id::text, ',' order by id) from wmsoutbox where outid=:1", outId);
        }

        /// <summary>The rows of a preview's data as "col col ...; ...".</summary>
        static string Rows(RdlcViewer v)
        {
            DataSet ds = (DataSet)typeof(RdlcViewer).GetField("_data", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(v);
            return string.Join("; ", ds.Tables[0].Rows.Cast<DataRow>().Select(r => string.Join(" ", r.ItemArray.Select(x => Func.ConvertStr(x) is string s && decimal.TryParse(s, out decimal d) ? d.ToString("0.##") : Func.ConvertStr(x)))));
        }

        /// <summary>Answers the open input box with text (null keeps its value) and OK; false while none is open.</summary>
        static bool Input(string text)
        {
            InputBox ib = Open<InputBox>();
            if (ib == null) return false;
            if (text != null) ib.txtInput.Text = text;
            UiScript.Find<Button>(ib, "btnOK").PerformClick();
            return true;
        }

        /// <summary>Signs in, shows a fresh main window, opens module mod as its menu does and plays the steps.</summary>
        static UiScript RunModule(int mod, Action<FormMain, UiScript> steps)
        {
            FormMain main = MainWindowTests.NewMain();
            UiScript ui = new UiScript();
            ui.Then(() => main.Visible).Then(() => main.OpenModule(mod));
            steps(main, ui);
            ui.Then(() => main.Close());
            ui.Run(() => main.ShowDialog(), 40000);
            ui.Messages.Remove("是否要退出系统？");
            return ui;
        }

        static DataList List(int modId)
        {
            foreach (Form f in Application.OpenForms)
                if (f is DataList && ((DataList)f).ModuleId == modId && f.Visible) return (DataList)f;
            return null;
        }

        static bool Loaded(Form f)
        {
            return f != null && (!(f is DataList) || ((DataList)f).B != null) && !UiScript.Find<UserWait>(f, "userWait1").Visible;
        }

        /// <summary>The grid row showing text, else -1.</summary>
        static int FindRow(FlexCell.Grid g, string text)
        {
            for (int r = 1; r < g.Rows; r++)
                for (int c = 1; c < g.Cols; c++)
                    if (g.Cell(r, c).Text == text) return r;
            return -1;
        }

        static int FindRow(DataList l, string text)
        {
            return Loaded(l) ? FindRow(UiScript.Find<FlexCell.Grid>(l, "grid1"), text) : -1;
        }

        /// <summary>Once the module's list has loaded, makes the row showing text the current one; true once done.</summary>
        static bool FocusRow(int mod, string text)
        {
            DataList l = List(mod);
            int r = FindRow(l, text);
            if (r < 0) return false;
            UiScript.Find<FlexCell.Grid>(l, "grid1").Cell(r, 2).SetFocus();
            return true;
        }

        /// <summary>The list's row showing text, opened with 修改; true once done.</summary>
        static bool OpenDoc(int mod, string text)
        {
            if (!FocusRow(mod, text)) return false;
            Click(Tool(List(mod), "btUpdate"));
            return true;
        }

        /// <summary>The open edit form of the module's list once it has loaded, else null.</summary>
        static DataEdit Doc(int mod)
        {
            DataList l = List(mod);
            DataEdit e = l == null ? null : All<DataEdit>(l).Concat(Application.OpenForms.OfType<DataEdit>()).FirstOrDefault(x => !x.IsDisposed && x.Visible);
            return e != null && e.B != null && !UiScript.Find<UserWait>(e, "userWait1").Visible ? e : null;
        }

        /// <summary>The grid of the edit form's page of that name once it has loaded, else null.</summary>
        static FlexCell.Grid Page(DataEdit e, string name)
        {
            TabPage p = All<TabPage>(e).FirstOrDefault(x => x.Text == name);
            if (p == null) return null;
            ((TabControl)p.Parent).SelectedTab = p;
            SubTable sub = p.Tag as SubTable;
            return sub != null && sub.B != null && sub.B.DataTable != null ? p.Controls.OfType<FlexCell.Grid>().FirstOrDefault() : null;
        }

        /// <summary>Clicks the item of that text in a 其他 drop-down under root.</summary>
        static void Other(Control root, string text)
        {
            foreach (ToolStrip ts in All<ToolStrip>(root))
                foreach (ToolStripItem it in ts.Items)
                {
                    ToolStripDropDownItem dd = it as ToolStripDropDownItem;
                    if (dd == null) continue;
                    foreach (ToolStripItem sub in dd.DropDownItems)
                        if (sub.Text == text) { sub.PerformClick(); return; }
                }
            throw new InvalidOperationException("no item " + text);
        }

        static T Open<T>() where T : Form
        {
            foreach (Form f in Application.OpenForms)
                if (f is T && f.Visible) return (T)f;
            return null;
        }

        static void Later(Control c, Action act)
        {
            c.BeginInvoke(act);
        }

        /// <summary>The text of a window's wait overlay when it shows an error, else null.</summary>
        static string WaitError(Form form)
        {
            if (form == null) return null;
            Control[] w = form.Controls.Find("userWait1", true);
            if (w.Length == 0 || !w[0].Visible) return null;
            Control[] close = w[0].Controls.Find("btClose", true), msg = w[0].Controls.Find("txMsg", true);
            return close.Length > 0 && close[0].Visible && msg.Length > 0 ? msg[0].Text : null;
        }
    }
}
