// Stand-in for the qiakr mall/CRM open API (…/external/<path>.json, JSON POST): issues an access token for
// the app's id+secret and answers customer/getCustomerList.json from the members added to it (by phone, or
// by the update time window against each member's updateTime). The supplier's brands (paged), categories
// with their norms and stores are its own data; products uploaded with stock/createSupplierStock.json are
// kept (a taken product code answers 款号重复, updateSupplierStock.json replaces one), and it keeps the
// stock and prices, store stock and store shelves the batch and allocate calls send.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace OutsideApis
{
    /// <summary>
    /// Every call except getAccessToken must carry appId and the issued token as query arguments.
    /// The path after /external/ then picks a handler, and every handler runs under the Products
    /// lock. Customers and brands are paged by index, counted from 0, and length, which defaults to
    /// 20; fuzzyKeyword matches by substring. New products take productId and stockId from one
    /// counter, so the first product gets 1001 and 1002. An update keeps those ids, the store stock
    /// and the shelves. Batch stock updates check every item before changing any. A store stock
    /// entry replaces any earlier one for the same store and shapeCode.
    /// </summary>
    public class QiakrApi : StandIn
    {
        public readonly string AppId, AppSecret;
        public readonly List<JObject> Customers = new List<JObject>();
        /// <summary>{id, brandName}</summary>
        public readonly List<JObject> Brands = new List<JObject>();
        /// <summary>{categoryFamilyId, categoryFamilyName, familyPriority, categorySecondaryList: [{categorySecondaryId, categorySecondaryName}]}</summary>
        public readonly List<JObject> Categories = new List<JObject>();
        /// <summary>{categoryId (the family), normsId, normsName}</summary>
        public readonly List<JObject> Norms = new List<JObject>();
        /// <summary>{id, name, extCode}</summary>
        public readonly List<JObject> Stores = new List<JObject>();
        /// <summary>The products as uploaded, with productId, stockId, storeStockList [{storeId, shapeCode, skuCount, skuPrice}], shelfStoreIds.</summary>
        public readonly List<JObject> Products = new List<JObject>();
        private readonly string _token = Guid.NewGuid().ToString("N");
        private int _nextId = 1000;

        public QiakrApi(int port, string appId, string appSecret) : base(port) { AppId = appId; AppSecret = appSecret; }

        /// <summary>The setting value the client uses as its API base.</summary>
        public string ApiBase { get { return Url + "external/"; } }

        protected override string Answer(Request req)
        {
            // store/getSupplierStores.json is posted with the body null.
            JObject q = (string.IsNullOrEmpty(req.Body) ? null : JToken.Parse(req.Body)) as JObject ?? new JObject();
            if (req.Path.EndsWith("/thirdPlatform/getAccessToken.json"))
            {
                if ((string)q["appId"] != AppId || (string)q["appSecret"] != AppSecret) return Fail(10001, "appId 或 appSecret 错误");
                return new JObject { ["code"] = 0, ["msg"] = "", ["accessToken"] = _token }.ToString();
            }
            if (req.Arg("appId") != AppId || req.Arg("accessToken") != _token) return Fail(10002, "accessToken 无效");
            string path = req.Path.Substring(req.Path.IndexOf("/external/") + 10);
            lock (Products)
                switch (path)
                {
                    case "customer/getCustomerList.json": return CustomerList(q);
                    case "brand/getBrandList.json": return BrandList(q);
                    case "category/getCategoryList.json": return Ok("categoryList", new JArray(Categories.Where(c => Match(q, (string)c["categoryFamilyName"]))));
                    case "stock/getProductNorms.json": return Ok("productNormsList", new JArray(Norms.Where(n => (string)n["categoryId"] == (string)q["categoryId"])));
                    case "store/getSupplierStores.json": return Ok("storeList", new JArray(Stores));
                    case "stock/createSupplierStock.json": return SaveProduct(q, false);
                    case "stock/updateSupplierStock.json": return SaveProduct(q, true);
                    case "stock/getSupplierStockByProductInfo.json": return StockOf(q);
                    case "stock/batchUpdateSupplierStock.json": return UpdateStock(q, false);
                    case "stock/batchUpdateStoreStock.json": return UpdateStock(q, true);
                    case "stock/allocateToStore.json": return Allocate(q);
                }
            return Fail(404, "接口不存在");
        }

        private string CustomerList(JObject q)
        {
            IEnumerable<JObject> hit;
            lock (Customers) hit = Customers.ToList();
            string phone = (string)q["customerPhone"];
            if (!string.IsNullOrEmpty(phone)) hit = hit.Where(c => phone.Split(',').Contains((string)c["customerPhone"]));
            // Times are yyyyMMddHHmmss, so they compare as text; a window keeps the members updated within it.
            string from = (string)q["updateTimeFrom"], to = (string)q["updateTimeTo"];
            if (!string.IsNullOrEmpty(from)) hit = hit.Where(c => string.CompareOrdinal((string)c["updateTime"], from) >= 0);
            if (!string.IsNullOrEmpty(to)) hit = hit.Where(c => string.CompareOrdinal((string)c["updateTime"], to) <= 0);
            int index = int.Parse((string)q["index"] ?? "0"), length = int.Parse((string)q["length"] ?? "20");
            return new JObject { ["code"] = 0, ["msg"] = "", ["countAll"] = hit.Count(), ["customerList"] = new JArray(hit.Skip(index).Take(length)) }.ToString();
        }

        private string BrandList(JObject q)
        {
            int index = int.Parse((string)q["index"] ?? "0"), length = int.Parse((string)q["length"] ?? "20");
            return Ok("brandList", new JArray(Brands.Where(b => Match(q, (string)b["brandName"])).Skip(index).Take(length)));
        }

        private static bool Match(JObject q, string name)
        {
            string key = (string)q["fuzzyKeyword"];
            return string.IsNullOrEmpty(key) || (name ?? "").Contains(key);
        }

        /// <summary>Create (the code must be free) or update (the product of queryProductCode) a supplier product with its SKUs.</summary>
        private string SaveProduct(JObject q, bool update)
        {
            JObject family = Categories.FirstOrDefault(c => ((JArray)c["categorySecondaryList"] ?? new JArray())
                .Any(s => (string)s["categorySecondaryId"] == (string)q["categorySecondaryId"]));
            if (family == null) return Fail(20001, "品类 " + q["categorySecondaryId"] + " 不存在");
            if (!Brands.Any(b => (string)b["id"] == (string)q["brandId"])) return Fail(20002, "品牌 " + q["brandId"] + " 不存在");
            foreach (string norms in new[] { (string)q["norms1Id"], (string)q["norms2Id"] })
                if (!Norms.Any(n => (string)n["categoryId"] == (string)family["categoryFamilyId"] && (string)n["normsId"] == norms))
                    return Fail(20003, "规格 " + norms + " 不属于品类 " + family["categoryFamilyName"]);
            JArray skus = (JArray)q["stockSkuList"] ?? new JArray();
            if (skus.Count == 0) return Fail(20004, "没有SKU");
            JObject old = Products.FirstOrDefault(x => (string)x["productCode"] == (string)(update ? q["queryProductCode"] : q["productCode"]));
            if (!update && old != null) return Fail(20005, "款号重复：" + q["productCode"]);
            if (update && old == null) return Fail(20006, "商品 " + q["queryProductCode"] + " 不存在");
            JObject p = (JObject)q.DeepClone();
            foreach (string k in new[] { "appId", "appSecret", "accessToken", "queryProductCode" }) p.Remove(k);
            if (old == null)
            {
                p["productId"] = ++_nextId;
                p["stockId"] = ++_nextId;
                p["storeStockList"] = new JArray();
                p["shelfStoreIds"] = new JArray();
                Products.Add(p);
            }
            else
            {
                foreach (string k in new[] { "productId", "stockId", "storeStockList", "shelfStoreIds" }) p[k] = old[k];
                Products[Products.IndexOf(old)] = p;
            }
            return new JObject { ["code"] = 0, ["msg"] = "", ["productId"] = p["productId"] }.ToString();
        }

        private string StockOf(JObject q)
        {
            JObject p = Products.FirstOrDefault(x => (string)x["productId"] == (string)q["productId"]
                || (q["productCode"] != null && (string)x["productCode"] == (string)q["productCode"]));
            JObject o = new JObject { ["code"] = 0, ["msg"] = "" };
            if (p != null) o["supplierStock"] = new JObject { ["productId"] = p["productId"], ["stockId"] = p["stockId"] };
            return o.ToString();
        }

        /// <summary>Stock and price of SKUs by shapeCode: of the supplier (its own SKU) or of a store; all or none.</summary>
        private string UpdateStock(JObject q, bool store)
        {
            JArray list = (JArray)q["stockSkuList"] ?? new JArray();
            var hits = new List<Tuple<JObject, JObject, JObject>>();
            foreach (JObject item in list)
            {
                JObject p = Products.FirstOrDefault(x => x["stockSkuList"].Any(s => (string)s["shapeCode"] == (string)item["shapeCode"]));
                if (p == null) return Fail(20011, "商品条码 " + item["shapeCode"] + " 不存在");
                if (store && !Stores.Any(s => (string)s["id"] == (string)item["storeId"])) return Fail(20012, "门店 " + item["storeId"] + " 不存在");
                hits.Add(Tuple.Create(p, (JObject)p["stockSkuList"].First(s => (string)s["shapeCode"] == (string)item["shapeCode"]), item));
            }
            foreach (var h in hits)
            {
                if (!store)
                {
                    h.Item2["skuCount"] = h.Item3["skuCount"];
                    h.Item2["skuPrice"] = h.Item3["skuPrice"];
                    continue;
                }
                JArray ss = (JArray)h.Item1["storeStockList"];
                JToken old = ss.FirstOrDefault(s => (string)s["storeId"] == (string)h.Item3["storeId"] && (string)s["shapeCode"] == (string)h.Item3["shapeCode"]);
                if (old != null) old.Remove();
                ss.Add(new JObject { ["storeId"] = h.Item3["storeId"], ["shapeCode"] = h.Item3["shapeCode"], ["skuCount"] = h.Item3["skuCount"], ["skuPrice"] = h.Item3["skuPrice"] });
            }
            return new JObject { ["code"] = 0, ["msg"] = "" }.ToString();
        }

        /// <summary>Puts the stocks (ids joined by _) on the shelves of the stores (off 0), or takes them off (off 1).</summary>
        private string Allocate(JObject q)
        {
            string[] stocks = ((string)q["stockIdList"] ?? "").Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
            string[] stores = ((string)q["storeIdList"] ?? "").Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
            if (stocks.Length == 0 || stores.Length == 0) return Fail(20021, "商品或门店为空");
            List<JObject> ps = new List<JObject>();
            foreach (string s in stocks)
            {
                JObject p = Products.FirstOrDefault(x => (string)x["stockId"] == s);
                if (p == null) return Fail(20022, "库位 " + s + " 不存在");
                ps.Add(p);
            }
            foreach (string s in stores)
                if (!Stores.Any(x => (string)x["id"] == s)) return Fail(20012, "门店 " + s + " 不存在");
            bool off = (string)q["off"] == "1";
            foreach (JObject p in ps)
            {
                JArray on = (JArray)p["shelfStoreIds"];
                foreach (string s in stores)
                {
                    JToken had = on.FirstOrDefault(x => (string)x == s);
                    if (off && had != null) had.Remove();
                    if (!off && had == null) on.Add(s);
                }
            }
            return new JObject { ["code"] = 0, ["msg"] = "" }.ToString();
        }

        private static string Ok(string name, JArray list) { return new JObject { ["code"] = 0, ["msg"] = "", [name] = list }.ToString(); }

        private static string Fail(int code, string msg) { return new JObject { ["code"] = code, ["msg"] = msg }.ToString(); }
    }
}
