using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Normetro.Frame.Common;
using Normetro.Frame.WinUI;
using OutsideApis;
using Xunit;

namespace WinUI.Tests
{
    /// <summary>
    /// The qiakr product sync, from the 洽客 menu's lists (modules 28002-28005) and their 其他
    /// actions, against the qiakr stand-in (stubs/OutsideApis/QiakrApi.cs) on ports 18440-18449.
    /// </summary>
    public class QiakrSyncTests
    {
        public QiakrSyncTests() { Backstage.SignIn(); }

        static FormBase Ui { get { return (FormBase)Func.UI; } }

        static string Scalar(string sql, params object[] args) { return Func.ConvertStr(Ui.DB.ExecuteScalarStr(sql, args)); }
        static void Exec(string sql, params object[] args) { Ui.DB.ExecuteNonQueryStr(sql, args); }

        /// <summary>A qiakr account with two brands, two families (their norms 1 and 2) and three stores, two of them the company's.</summary>
        static QiakrApi NewQiakr(int port)
        {
            QiakrApi qk = new QiakrApi(port, "QKAPP", "QKSECRET");
            qk.Brands.Add(new JObject { ["id"] = 101, ["brandName"] = "洽客自营" });
            qk.Brands.Add(new JObject { ["id"] = 102, ["brandName"] = "城市轻装" });
            qk.Categories.Add(new JObject { ["categoryFamilyId"] = 1, ["categoryFamilyName"] = "上装", ["familyPriority"] = "1",
                ["categorySecondaryList"] = new JArray(new JObject { ["categorySecondaryId"] = 11, ["categorySecondaryName"] = "T恤" },
                    new JObject { ["categorySecondaryId"] = 12, ["categorySecondaryName"] = "衬衫" }) });
            qk.Categories.Add(new JObject { ["categoryFamilyId"] = 2, ["categoryFamilyName"] = "下装", ["familyPriority"] = "2",
                ["categorySecondaryList"] = new JArray(new JObject { ["categorySecondaryId"] = 21, ["categorySecondaryName"] = "长裤" }) });
            foreach (int f in new[] { 1, 2 })
            {
                qk.Norms.Add(new JObject { ["categoryId"] = f, ["normsId"] = 1, ["normsName"] = "颜色" });
                qk.Norms.Add(new JObject { ["categoryId"] = f, ["normsId"] = 2, ["normsName"] = f == 1 ? "尺码" : "腰围" });
            }
            qk.Stores.Add(new JObject { ["id"] = 9001, ["name"] = "洽客南京路店", ["extCode"] = "S01" });
            qk.Stores.Add(new JObject { ["id"] = 9002, ["name"] = "洽客淮海路店", ["extCode"] = "S02" });
            qk.Stores.Add(new JObject { ["id"] = 9003, ["name"] = "洽客快闪店", ["extCode"] = "" });
            FormBase.SetAppSet("QKURL", qk.ApiBase);
            Exec("update sysparm set parmvalue=case parmcode when 3401 then 'QKAPP' when 3402 then 'QKSECRET' else '' end where cid=1 and parmcode in (3401,3402,3403,3404)");
            return qk;
        }

        /// <summary>
        /// Clicks the list's 其他 menu item of that text, on the row of the style when one is named (picked in
        /// the same step, so a reload can't move the row first); the step ends when the action has run.
        /// </summary>
        static bool Other(FormMain main, int modId, string text, string style = null)
        {
            if (AdminTests.LoadedList(main, modId) == null || (style != null && !Pick(main, modId, style))) return false;
            ToolStripDropDownItem others = (ToolStripDropDownItem)Gui.Tool(AdminTests.LoadedList(main, modId), "btOthers");
            others.DropDownItems.Cast<ToolStripItem>().First(i => i.Text == text).PerformClick();
            return true;
        }

        /// <summary>Makes the grid row showing the style the list's active row (a plain click selects it).</summary>
        static bool Pick(FormMain main, int modId, string style)
        {
            DataList l = AdminTests.LoadedList(main, modId);
            if (l == null || l.B.DataTable == null) return false;
            // Grid columns are the data table's columns offset by two.
            int col = l.B.DataTable.Columns.IndexOf(l.B.GetFx("STYLE")) + 2;
            FlexCell.Grid g = UiScript.Find<FlexCell.Grid>(l, "grid1");
            for (int r = 1; r < g.Rows; r++)
                if (g.Cell(r, col).Text == style)
                {
                    g.Cell(r, col).SetFocus();
                    return g.ActiveCell.Row == r;
                }
            return false;
        }

        static string[] Paths(QiakrApi qk) { lock (qk.Requests) return qk.Requests.Select(r => r.Path.Substring(r.Path.IndexOf("/external/") + 10)).ToArray(); }

        /// <summary>
        /// 洽客品牌 - 下载品牌, 洽客品类 - 下载品类, 洽客门店 - 下载门店: the account's brands (page by page of
        /// 1000, until an empty page), its categories under their families with each family's norms, and its
        /// stores reach the server's tables; the lists show them by id, as their sort setting says.
        /// </summary>
        [Fact]
        public void BrandsCategoriesWithNormsAndStoresAreDownloaded()
        {
            Exec("delete from qkbrand; delete from qkcategory; delete from qkproductnorms; delete from qkstore");
            string listed = null;
            using (QiakrApi qk = NewQiakr(18440))
            {
                try
                {
                    AdminTests.RunMain(28002, (main, u) => u
                        .Then(() => AdminTests.LoadedList(main, 28002) != null)
                        .Then(() => Other(main, 28002, "下载品牌"))
                        .Then(() => AdminTests.LoadedList(main, 28002) != null && main.OpenModule(28003))
                        .Then(() => AdminTests.LoadedList(main, 28003) != null)
                        .Then(() => Other(main, 28003, "下载品类"))
                        .Then(() => AdminTests.LoadedList(main, 28003) != null && main.OpenModule(28004))
                        .Then(() => AdminTests.LoadedList(main, 28004) != null)
                        .Then(() => Other(main, 28004, "下载门店"))
                        .Then(() => AdminTests.LoadedList(main, 28004) != null && AdminTests.LoadedList(main, 28004).B.DataTable.Rows.Count == 3)
                        .Then(() => listed = string.Join(",", AdminTests.LoadedList(main, 28004).B.DataTable.Rows.Cast<DataRow>().Select(r => r[0]))));
                }
                finally { FormBase.SetAppSet("QKURL", ""); }

                Assert.Equal(new[] { "thirdPlatform/getAccessToken.json", "brand/getBrandList.json", "brand/getBrandList.json",
                    "category/getCategoryList.json", "stock/getProductNorms.json", "stock/getProductNorms.json", "store/getSupplierStores.json" }, Paths(qk));
                Assert.Contains("\"index\":\"1000\"", qk.Requests[2].Body);
                Assert.Equal("101 洽客自营,102 城市轻装", Scalar("select string_agg(id || ' ' || brandname, ',' order by id) from qkbrand"));
                Assert.Equal("11 1上装 T恤,12 1上装 衬衫,21 2下装 长裤",
                    Scalar("select string_agg(id || ' ' || familyid || familyname || ' ' || categoryname, ',' order by id) from qkcategory"));
                Assert.Equal("1:1颜色,1:2尺码,2:1颜色,2:2腰围", Scalar("select string_agg(categoryid || ':' || normsid || normsname, ',' order by categoryid, normsid) from qkproductnorms"));
                Assert.Equal("9001,9002,9003", listed);
                Assert.Equal("9001 S01 南京路店,9002 S02 淮海路店,9003  ", Scalar("select string_agg(id || ' ' || extcode || ' ' || coalesce(storename, ''), ',' order by id) from qkstorelist where cid=1"));
            }
        }

        /// <summary>
        /// 洽客商品 - 上传款式 on the row of S2601: the style with its SKUs (colour, size, the stock of the
        /// supplier's store W01, price) is created at qiakr and the style keeps qiakr's product and stock ids;
        /// uploaded again after a price and name change, qiakr answers 款号重复 and the product is updated in place.
        /// </summary>
        [Fact]
        public void StyleWithItsSkusIsUploadedThenUpdated()
        {
            Exec("update qkproduct set productid=null, stockid=null, error='' where id=11");
            using (QiakrApi qk = NewQiakr(18441))
            {
                try
                {
                    AdminTests.RunMain(28005, (main, u) => u
                        .Then(() => Other(main, 28005, "上传款式", "S2601"))
                        .Then(() => Scalar("select productid from qkproduct where id=11") != "")
                        .Then(() =>
                        {
                            Exec("update defsku set rprice=89 where id=101");
                            Exec("update defstyle set stylename='圆领短袖T恤' where id=11");
                        })
                        .Then(() => Other(main, 28005, "上传款式", "S2601"))
                        .Then(() => Paths(qk).Length == 6 && Pick(main, 28005, "S2601")));
                }
                finally
                {
                    FormBase.SetAppSet("QKURL", "");
                    Exec("update defsku set rprice=99 where id=101");
                    Exec("update defstyle set stylename='圆领T恤' where id=11");
                }

                Assert.Equal(new[] { "thirdPlatform/getAccessToken.json", "stock/createSupplierStock.json", "stock/getSupplierStockByProductInfo.json",
                    "stock/createSupplierStock.json", "stock/updateSupplierStock.json", "stock/getSupplierStockByProductInfo.json" }, Paths(qk));
                JObject p = Assert.Single(qk.Products);
                Assert.Equal("S2601|圆领短袖T恤|11|101|99", string.Join("|", p["productCode"], p["productName"], p["categorySecondaryId"], p["brandId"], p["tagPrice"]));
                Assert.Equal(new[] { "白色/S/20/89", "白色/M/15/99", "白色/L/0/99", "黑色/S/8/99", "黑色/M/0/99", "黑色/L/0/99" },
                    p["stockSkuList"].Select(s => s["norms1Value"] + "/" + s["norms2Value"] + "/" + s["skuCount"] + "/" + s["skuPrice"]).ToArray());
                Assert.Equal(p["productId"] + "|" + p["stockId"] + "|", Scalar("select productid || '|' || stockid || '|' || error from qkproduct where id=11"));
            }
        }

        /// <summary>
        /// 洽客商品 on an uploaded style: 库存价格到总仓和门店 asks for the one product and the two qiakr stores
        /// that are the company's (S01, S02), then sends the supplier's stock (W01) and each store's stock with
        /// the prices; 上架到门店 puts it on those stores' shelves and 下架到门店 takes it off again.
        /// </summary>
        [Fact]
        public void StockPricesAndShelvesReachTheStores()
        {
            Exec("delete from qkstore where cid=1");
            Exec("insert into qkstore(cid, id, name, extcode) values (1, 9001, '洽客南京路店', 'S01'), (1, 9002, '洽客淮海路店', 'S02'), (1, 9003, '洽客快闪店', '')");
            Exec("update qkproduct set productid=5001, stockid=5002, error='' where id=11");
            using (QiakrApi qk = NewQiakr(18442))
            {
                qk.Products.Add(new JObject
                {
                    ["productId"] = 5001, ["stockId"] = 5002, ["productCode"] = "S2601",
                    ["stockSkuList"] = new JArray(new[] { "01-S", "01-M", "01-L", "02-S", "02-M", "02-L" }
                        .Select(s => new JObject { ["shapeCode"] = "S2601-" + s, ["skuCount"] = "0", ["skuPrice"] = "1" })),
                    ["storeStockList"] = new JArray(), ["shelfStoreIds"] = new JArray()
                });
                List<string> asked = new List<string>();
                string shelvesUp = null;
                try
                {
                    AdminTests.RunMain(28005, (main, u) => u
                        .Then(() => Pick(main, 28005, "S2601"))
                        .Then(() => { Gui.AnswerYes(asked, "1 个商品更新", 20); return Other(main, 28005, "库存价格到总仓和门店", "S2601"); })
                        .Then(() => Pick(main, 28005, "S2601"))
                        .Then(() => { Gui.AnswerYes(asked, "1 个商品要上架", 20); return Other(main, 28005, "上架到门店", "S2601"); })
                        .Then(() => shelvesUp = string.Join(",", qk.Products[0]["shelfStoreIds"]))
                        .Then(() => Pick(main, 28005, "S2601"))
                        .Then(() => { Gui.AnswerYes(asked, "1 个商品要下架", 20); return Other(main, 28005, "下架到门店", "S2601"); }));
                }
                finally { FormBase.SetAppSet("QKURL", ""); }

                Assert.Equal(new[] { "1 个商品更新库存价格到 2 个门店？", "1 个商品要上架到 2 个门店？", "1 个商品要下架到 2 个门店？" }, asked);
                JObject p = qk.Products[0];
                Assert.Equal(new[] { "20/99", "15/99", "0/99", "8/99", "0/99", "0/99" },
                    p["stockSkuList"].Select(s => s["skuCount"] + "/" + s["skuPrice"]).ToArray());
                Assert.Equal(12, p["storeStockList"].Count());
                Assert.Equal("9001/2/99", string.Join(",", p["storeStockList"].Where(s => (string)s["shapeCode"] == "S2601-01-S" && (string)s["skuCount"] != "0")
                    .Select(s => s["storeId"] + "/" + s["skuCount"] + "/" + s["skuPrice"])));
                Assert.Equal("9001,9002", shelvesUp);
                Assert.Contains("\"stockIdList\":\"5002\",\"storeIdList\":\"9001_9002\",\"off\":\"1\"", qk.Requests.Last().Body);
            }
        }
        /// <summary>
        /// Refusals on 洽客商品: T100 has no qiakr category, so qiakr refuses its upload and the style keeps
        /// the error; S2602 was never uploaded, so it has no stock to send (没有选中的商品！, no call); and
        /// a stock upload that qiakr refuses (a SKU it does not have) goes to the qiakr log (洽客日志). Given
        /// its 洽客品类 and 洽客品牌 in 修改 (from the downloaded lists), T100 is then uploaded.
        /// </summary>
        [Fact]
        public void RefusalsAreKeptOnTheStyleOrInTheQiakrLog()
        {
            Exec("delete from qkproduct where id=1");
            Exec("update qkproduct set productid=null, stockid=null, error='' where id=12");
            Exec("update qkproduct set productid=5001, stockid=5002, error='' where id=11");
            Exec("delete from syslog where tableid=738");
            Exec("insert into qkbrand(id, brandname) values (101, '洽客自营') on conflict do nothing");
            Exec("insert into qkcategory(id, familyid, familyname, categoryname) values (11, 1, '上装', 'T恤') on conflict do nothing");
            using (QiakrApi qk = NewQiakr(18443))
            {
                qk.Products.Add(new JObject
                {
                    ["productId"] = 5001, ["stockId"] = 5002, ["productCode"] = "S2601",
                    ["stockSkuList"] = new JArray(new[] { "01-S", "01-M", "01-L", "02-S", "02-M" }
                        .Select(s => new JObject { ["shapeCode"] = "S2601-" + s, ["skuCount"] = "0", ["skuPrice"] = "1" })),
                    ["storeStockList"] = new JArray(), ["shelfStoreIds"] = new JArray()
                });
                List<string> asked = new List<string>();
                UiScript ui;
                string error = null;
                DataEdit edit = null;
                try
                {
                    ui = AdminTests.RunMain(28005, (main, u) => u
                        .Then(() => Other(main, 28005, "上传款式", "T100"))
                        .Then(() => error = Scalar("select error from qkproduct where id=1"))
                        .Then(() => Other(main, 28005, "库存价格到总仓", "S2602"))
                        .Then(() => Pick(main, 28005, "S2601"))
                        .Then(() => { Gui.AnswerYes(asked, "1 个商品更新库存价格到总仓", 20); return Other(main, 28005, "库存价格到总仓", "S2601"); })
                        .Then(() => Pick(main, 28005, "T100") && Gui.Tool(AdminTests.LoadedList(main, 28005), "btUpdate").Available)
                        .Then(() => Gui.Click(Gui.Tool(AdminTests.LoadedList(main, 28005), "btUpdate")))
                        .Then(() => (edit = Gui.All<DataEdit>(AdminTests.LoadedList(main, 28005)).FirstOrDefault(e => e.Visible && e.B != null)) != null
                            && DocHelperTests.EditBox(edit, "CATEGORYID") != null)
                        .Then(() =>
                        {
                            DocHelperTests.EditBox(edit, "CATEGORYID").Text = "T恤";
                            DocHelperTests.EditBox(edit, "BRANDID").Text = "洽客自营";
                            Gui.Click(Gui.Tool(edit, "btSave"));
                        })
                        .Then(() => Scalar("select categoryid || ',' || brandid from qkproduct where id=1") == "11,101")
                        .Then(() => Gui.Click(Gui.Tool(edit, "btClose")))
                        .Then(() => Other(main, 28005, "上传款式", "T100"))
                        .Then(() => Scalar("select productid from qkproduct where id=1") != ""));
                }
                finally { FormBase.SetAppSet("QKURL", ""); Exec("delete from qkproduct where id=1"); }

                Assert.Equal("品类  不存在", error);
                Assert.Equal("没有选中的商品！", ui.Messages[0]);
                Assert.Equal(new[] { "1 个商品更新库存价格到总仓？" }, asked);
                Assert.Equal("总仓S2601 圆领T恤 的商品 商品条码 S2601-02-L 不存在", Scalar("select masterid from syslog where tableid=738 and action='上传库存'"));
                Assert.Equal(new[] { "thirdPlatform/getAccessToken.json", "stock/createSupplierStock.json", "stock/batchUpdateSupplierStock.json",
                    "stock/createSupplierStock.json", "stock/getSupplierStockByProductInfo.json" }, Paths(qk));
                Assert.All(qk.Products[0]["stockSkuList"], s => Assert.Equal("0", (string)s["skuCount"]));
                Assert.Equal("T100|11|101", string.Join("|", qk.Products[1]["productCode"], qk.Products[1]["categorySecondaryId"], qk.Products[1]["brandId"]));
            }
        }
    }
}
