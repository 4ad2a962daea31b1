/*
 * Syncs one store's ERP data with a remote open platform using JSON over HTTP. It loads the
 * store's credentials and paging limits from the database and keeps a two-hour access token valid,
 * saving each new token back to the database. It then pushes products, stock and VIP levels out,
 * or pulls retail orders, members, brands, categories and stores in. Every remote call goes
 * through the generic PostHttp, which builds the address, attaches appId and the current token,
 * serializes the request and deserializes the reply. Pulled data goes to stored procedures as the
 * response object's string form, and outcomes are written to the system log through Logger. The
 * static methods at the end are entry points that build a fresh instance on each run.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Net;
using System.IO;
using System.Threading;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{

    /// <summary>
    /// 洽客接口帮助类
    /// </summary>
    public class QKHelper
    {
        /// <summary>门店编码
        /// </summary>
        public int CID;
        /// <summary>洽客ID，平台给的标识ID
        /// </summary>
        public string QKID;
        /// <summary>开放平台分配给合作伙伴的应用ID
        /// </summary>
        public string AppId;
        /// <summary>开放平台分配给合作伙伴的应用对应的Secret
        /// </summary>
        public string AppSecret;
        /// <summary>访问令牌，有效期为2小时，过期可以跟getAccessToken.json获取近期有效的accessToken，频繁
        /// 访问会触发频控机制，减少到每1~2小时访问一次的周期
        /// </summary>
        public string AccessToken;
        /// <summary>Token过期日期
        /// </summary>
        private DateTime TokenExpires;
        /// <summary>获取最大页数
        /// </summary>
        public int PageMax;
        /// <summary>每页获取行数
        /// </summary>
        public int PageSize;
        /// <summary>会员门店(会员资料来源在哪获取)
        /// </summary>
        public string VipStore;
        /// <summary>
        /// Supplied by the caller and used for every stored procedure call and every log entry, so
        /// Logger also depends on it.
        /// </summary>
        IDataProvider DB;
        /// <summary>洽客开放平台接口地址
        /// </summary>
        public string URL = Func.IsNull(FormBase.GetAppSet("QKURL")) ? "http://api.qiakr.com/external/" : FormBase.GetAppSet("QKURL");

        /// <summary>构造函数
        /// </summary>
        /// <param name="cid">门店</param>
        /// <param name="db">数据访问</param>
        public QKHelper(int cid, IDataProvider db)
        {
            // Failures in the lookup, the row access or the token request are only logged, and the
            // instance keeps whatever fields were set before the error.
            try
            {
                DB = db;
                CID = cid;
                DataSet dsw = DB.ExecuteDataSet("SysParm_GetQK", cid);
                DataRow dr = dsw.Tables[0].Rows[0];
                // The row's CID column replaces the cid argument, so later calls use the store
                // code the procedure returns. The other columns are read by position, so the
                // procedure must return QKID, AppId, AppSecret, token, expiry, page max and page
                // size in that order, with VipStore at position 8.
                CID = Func.ConvertInt(dr["CID"]);
                QKID = Func.ConvertStr(dr[0]);
                AppId = Func.ConvertStr(dr[1]);
                AppSecret = Func.ConvertStr(dr[2]);
                AccessToken = Func.ConvertStr(dr[3]);
                TokenExpires = Func.ConvertDate(dr[4]);
                PageMax = Func.ConvertInt(dr[5]);
                PageSize = Func.ConvertInt(dr[6]);
                VipStore = Func.ConvertStr(dr[8]);
                // Runs after the saved token and expiry are loaded, so a still-valid stored token
                // is reused and a new one is requested only when needed.
                GetAccessToken();
            }

            catch (Exception exp)
            {
                Logger("创建洽客接口实例", exp.Message);
            }
        }

        /// <summary>获取洽客访问令牌
        /// </summary>
        public string GetAccessToken()
        {
            // A new token is requested only when none is held or the stored expiry has passed;
            // otherwise the cached token is returned without a network call.
            if (string.IsNullOrEmpty(AccessToken) || DateTime.Now > TokenExpires)
            {
                // Cleared first so that a failed request leaves the token empty, which makes the
                // next call try again.
                AccessToken = "";
                qk_basein req = new qk_basein();
                req.appId = AppId;
                req.appSecret = AppSecret;
                // The expiry is set two hours ahead before the request is sent, to match the token
                // lifetime noted on AccessToken; this value is also what gets saved.
                TokenExpires = DateTime.Now.AddHours(2);
                // PostHttp adds no query string for this path, so it does not call back into
                // GetAccessToken.
                qk_baseout rsp = PostHttp<qk_baseout>("thirdPlatform/getAccessToken.json", req);
                if (rsp.code == 0)
                {
                    AccessToken = rsp.accessToken;
                    // Saves the token and its expiry in one anonymous PL/SQL-style block: :1 binds
                    // CID, :2 the token written under parmcode 3403, and :3 the formatted expiry
                    // under 3404. The next instance's constructor reads them back.
                    DB.ExecuteScalarSql(string.Format("DECLARE\r\n{0}\r\nBEGIN\r\n{1}\r\nEND;",
                        "v_cid number(10);", "v_cid :=:1;update sysparm set parmvalue=:2 where cid=v_cid and parmcode=3403;update sysparm set parmvalue=:3 where cid=v_cid and parmcode=3404; :r_out := v_cid;"), CID, AccessToken, TokenExpires.ToString("yyyy-MM-dd HH:mm:ss"));
                    Logger("获取洽客令牌", "获取成功");
                    return AccessToken;
                }
                else
                {
                    // On a nonzero code the platform message is logged and the empty token is
                    // returned, so requests carry an empty accessToken until a refresh succeeds.
                    Logger("获取洽客令牌", rsp.msg);
                }
            }
            return AccessToken;
        }

        /// <summary>更新洽客平台的款式信息
        /// </summary>
        /// <param name="id">款式ID</param>
        public void SetProduct(string id)
        {
            // Any failure, from the lookup to the final save, is recorded by calling
            // QKProduct_SetId with zero ids and the error text.
            try
            {
                // Table 0 holds the single style row for the id and table 1 holds its SKUs, one
                // row per colour and size.
                DataSet dsw = DB.ExecuteDataSetMT("QKProduct_GetId", 2, id);
                DataRow dr = dsw.Tables[0].Rows[0];
                qk_productin req = new qk_productin();
                req.queryProductCode = dr["productCode"].ToString();
                req.productCode = dr["productCode"].ToString();
                req.productName = dr["productName"].ToString();
                req.categorySecondaryId = dr["categorySecondaryId"].ToString();
                req.tagPrice = dr["tagPrice"].ToString();
                // The two norms ids are fixed, and each SKU's norms1Value carries colour while
                // norms2Value carries size, so this pairing must stay in step.
                req.norms1Id = "1";
                req.norms2Id = "2";
                req.brandId = dr["brandId"].ToString();
                req.limitCount = dr["limitCount"].ToString();
                req.limitDelivery = dr["limitDelivery"].ToString();
                req.commissionType = dr["commissionType"].ToString();
                req.commissionRate = dr["commissionRate"].ToString();
                req.commissionValue = dr["commissionValue"].ToString();
                req.couponDisable = dr["couponDisable"].ToString();
                //获取sku列表
                List<qk_stockSku> list = new List<qk_stockSku>();
                qk_stockSku sku;
                foreach (DataRow row in dsw.Tables[1].Rows)
                {
                    sku = new qk_stockSku();
                    sku.norms1Value = row["ClrName"].ToString();
                    sku.norms2Value = row["SizeName"].ToString();
                    sku.skuCount = row["Qty"].ToString();
                    sku.shapeCode = row["Sku"].ToString();
                    // The SKU code fills both shapeCode and skuExternalSid.
                    sku.skuExternalSid = row["Sku"].ToString();
                    sku.skuPrice = row["RPrice"].ToString();
                    list.Add(sku);
                }
                req.stockSkuList = list.ToArray();
                qk_productout rsp = PostHttp<qk_productout>("stock/createSupplierStock.json", req);
                // Creation is tried first. When the platform rejects it with a message containing
                // 款号重复, the same request goes to the update endpoint, so one call handles both new
                // and existing styles.
                if (rsp.code != 0 && rsp.msg.Contains("款号重复")) rsp = PostHttp<qk_productout>("stock/updateSupplierStock.json", req); 
                if (rsp.code != 0) Func.ThrowExp(rsp.msg);
                // The productId returned by create or update is used to look up the supplier stock
                // record. Its stockId is then stored with the productId through QKProduct_SetId,
                // with a null error.
                qk_productout rsp2 = PostHttp<qk_productout>("stock/getSupplierStockByProductInfo.json", "{\"productId\":\"" + rsp.productId + "\"}");
                if (rsp2.code != 0) Func.ThrowExp(rsp2.msg);
                if (rsp2.supplierStock == null) Func.ThrowExp("库位ID找不到！");
                DB.ExecuteNonQuery("QKProduct_SetId", id, rsp.productId, rsp2.supplierStock.stockId, null);
            }
            catch (Exception exp)
            {
                DB.ExecuteNonQuery("QKProduct_SetId", id, 0, 0, exp.Message);
            }
        }

        /// <summary>核销线上继购优惠券
        /// </summary>
        /// <param name="code">优惠券码</param>
        /// <returns>错误信息，成功时为空</returns>
        public string UseCard(string code)
        {
            try
            {
                // One barcode is wrapped in a single-element couponList because the endpoint takes
                // a list.
                string url = "coupon/batchChargeOffBarCode.json";
                qk_couponin req = new qk_couponin();
                qk_coupon item = new qk_coupon();
                item.barCode = code;
                req.couponList = new qk_coupon[] { item };
                qk_baseout2 rsp = PostHttp<qk_baseout2>(url, req);
                // Returns an empty string on success and the platform or exception message
                // otherwise, so callers only test for an empty result.
                if (rsp.code != 0) return rsp.msg.ToString();
                else return "";
            }
            catch (Exception exp)
            {
                return exp.Message;
            }
        }

        /// <summary>上传或ERP变更的VIP类型
        /// </summary>
        public void SetVipType(DateTime lastTime, DateTime endTime)
        {
            // The memo labels log entries with the time window; an endTime of tomorrow's midnight,
            // which the static entry points pass, is shown as 到 现在.
            string memo = "从 " + lastTime.ToString("yyyy-MM-dd HH:mm:ss");
            memo += endTime == DateTime.Today.AddDays(1) ? " 到 现在" : " 到 " +
            endTime.ToString("yyyy-MM-dd HH:mm:ss");
            try
            {
                // Five seconds are taken off the start so records changed right at the previous
                // run's boundary are picked up again.
                DataSet dsw = DB.ExecuteDataSet("QKVipType_Set", CID,
                   lastTime.AddSeconds(-5), endTime);
                if (dsw.Tables.Count > 0)
                {//上传
                    string url = "customer/batchUpdateCustomerVipLevel.json";
                    List<qk_viptype> list = new List<qk_viptype>();
                    // Rows are sent in batches of at most 200. The private overload empties the
                    // list after each send, so 450 rows produce requests of 200, 200 and 50.
                    foreach (DataRow dr in dsw.Tables[0].Rows)
                    {
                        qk_viptype item = new qk_viptype();
                        item.customerPhone = dr["mobil"].ToString();
                        item.vipLevel = dr["extcode"].ToString();
                        item.remark = "ERP变更";
                        list.Add(item);
                        if (list.Count >= 200) //洽客规定 < = 最大条数 200 条
                        {
                            SetVipType(list, url, memo);
                        }
                    }
                    // Sends what is left after the last full batch. It is skipped when the count
                    // is an exact multiple of 200, because the list is then already empty.
                    if (list.Count > 0)
                    {
                        SetVipType(list, url, memo);
                    }
                }
            }
            catch (Exception exp)
            {
                Logger("上传VIP类型变更", memo + " " + exp.Message);
            }
        }

        /// <summary>上传VIP类型变更
        /// </summary>
        private void SetVipType(List<qk_viptype> viptypes, string url, string memo)
        {
            try
            {
                // The list is copied to an array and then cleared, so the caller can refill the
                // same list for the next batch whatever this request returns.
                qk_viptypein req = new qk_viptypein();
                req.customerVipLevelList = viptypes.ToArray();
                viptypes.Clear();
                qk_baseout2 rsp = PostHttp<qk_baseout2>(url, req);
                // A failed batch is logged here and not rethrown, so the caller goes on with the
                // remaining batches.
                if (rsp.code != 0) Func.ThrowExp(rsp.msg.ToString());
                else
                    Logger("上传VIP类型变更", memo + " 中的 " + req.customerVipLevelList.Length + " 条");
            }
            catch (Exception exp)
            {
                Logger("上传VIP类型变更", memo + " " + exp.Message);
            }
        }
        
        /// <summary>上传库存
        /// </summary>
        public void SetStock(DateTime lastTime, DateTime endTime)
        {
            string memo = "从 " + lastTime.ToString("yyyy-MM-dd HH:mm:ss");
            memo += endTime == DateTime.Today.AddDays(1) ? " 到 现在" : " 到 " +
            endTime.ToString("yyyy-MM-dd HH:mm:ss");
            try
            {
                // The procedure can return two tables; each is sent on its own, and its endpoint
                // is chosen from its own columns.
                DataSet dsw = DB.ExecuteDataSetMT("QKStock_Set", 2, CID,
                   lastTime.AddSeconds(-5), endTime);
                if (dsw.Tables.Count > 0) SetStock(dsw.Tables[0], memo);
                if (dsw.Tables.Count > 1) SetStock(dsw.Tables[1], memo);
            }
            catch (Exception exp)
            {
                Logger("上传库存", memo + " " + exp.Message);
            }
        }
        /// <summary>上传库存
        /// </summary>
        public void SetStock(DataTable dt, string memo)
        {
            // A StoreId column marks store-level stock; tables without it go to the supplier
            // warehouse endpoint. Column name lookup in a DataTable ignores case, so the row is
            // read as Storeid.
            bool isStore = dt.Columns.Contains("StoreId");
            string url = isStore ? "stock/batchUpdateStoreStock.json" :
                      "stock/batchUpdateSupplierStock.json";
            memo = (isStore ? "门店" : "总仓") + memo;
            List<qk_stockinSku> list = new List<qk_stockinSku>();
            qk_stockinSku item;
            foreach (DataRow dr in dt.Rows)
            {
                item = new qk_stockinSku();
                item.shapeCode = dr["Sku"].ToString();
                item.skuCount = dr["Qty"].ToString();
                item.skuPrice = dr["RPrice"].ToString();
                if (isStore) item.storeId = dr["Storeid"].ToString();
                list.Add(item);
                // Batches hold at most 1000 SKUs, so 2500 rows give requests of 1000, 1000 and
                // 500.
                if (list.Count >= 1000)//洽客规定 < = 最大条数 1000 条
                {
                    SetStock(list, url, memo);
                }
            }
            // Sends the remainder; the list is already empty when the row count is a multiple of
            // 1000.
            if (list.Count > 0)
            {
                SetStock(list, url, memo);
            }
        }
        /// <summary>上传库存
        /// </summary>
        private void SetStock(List<qk_stockinSku> skus, string url, string memo)
        {
            try
            {
                qk_stockin req = new qk_stockin();
                req.stockSkuList = skus.ToArray();
                // Cleared after copying for the same reason as in the VIP batch overload.
                skus.Clear();
                qk_baseout rsp = PostHttp<qk_baseout>(url, req);
                if (rsp.code != 0) Func.ThrowExp(rsp.msg);
                else Logger("上传库存", memo + " 中的 " + req.stockSkuList.Length + " 条");
            }
            catch (Exception exp)
            {
                // Each failed batch calls SysService_Back with CID and 3410 before logging. The
                // error is not rethrown, so later batches still go out.
                DB.ExecuteNonQuery("SysService_Back", CID, 3410);
                Logger("上传库存", memo + " " + exp.Message);
            }
        }

        /// <summary>获取零售单
        /// </summary>
        public void GetRetail(DateTime lastTime, DateTime endTime)
        {
            string memo = "从 " + lastTime.ToString("yyyy-MM-dd HH:mm:ss");
            memo += endTime == DateTime.Today.AddDays(1) ? " 到 现在" : " 到 " +
            endTime.ToString("yyyy-MM-dd HH:mm:ss");
            try
            {
                qk_retailin req = new qk_retailin();
                // Five seconds of overlap again, with times sent as yyyyMMddHHmmss. payTimeTo
                // stays unset when the window is open-ended.
                req.payTimeFrom = lastTime.AddSeconds(-5).ToString("yyyyMMddHHmmss");
                if (endTime != DateTime.Today.AddDays(1)) req.payTimeTo = endTime.ToString("yyyyMMddHHmmss");
                req.length = PageSize.ToString();
                // Offset paging: with a PageSize of 50 the index values are 0, 50, 100 and so on,
                // for at most PageMax pages.
                for (int i = 0; i < PageMax; i++)
                {
                    req.index = (PageSize * i).ToString();
                    try
                    {
                        qk_retail rsp = PostHttp<qk_retail>("order/getOrderList.json", req);
                        if (rsp.code == 0)
                        {
                            int count = rsp.orderList.Length;
                            if (count > 0)
                            {
                                // Each non-empty page goes to QKRetail_Get as the response
                                // object's string form.
                                DB.ExecuteNonQuery("QKRetail_Get", CID, rsp.ToString());
                                Logger("获取零售单", memo + " 中的 " + count + " 条");
                            }
                            // A page shorter than PageSize is the last one, so the loop stops; a
                            // full page leads to the next request unless PageMax is reached.
                            if (count < PageSize)
                            {
                                break;
                            }
                        }
                        else Func.ThrowExp(rsp.msg);
                    }
                    catch (Exception exp)
                    {
                        // Logs the failing page number and rethrows, which ends paging so no later
                        // pages are fetched.
                        Logger("获取零售单", "调用 " + req.payTimeFrom + " 第" + i + "页 " + exp.Message);
                        throw;
                    }
                }
            }
            catch (Exception exp)
            {
                // Any failure calls SysService_Back with CID and 3400 before the window is logged.
                DB.ExecuteNonQuery("SysService_Back", CID, 3400);
                Logger("获取零售单", memo + " " + exp.Message);
            }
        }
        /// <summary>获取VIP
        /// </summary>
        public void GetVip(DateTime lastTime, DateTime endTime,  string phone)
        {
            // Nothing is fetched when no VIP source store is configured.
            if (Func.IsNull(VipStore)) return;
            string memo = "从 " + lastTime.ToString("yyyy-MM-dd HH:mm:ss");
            memo += endTime == DateTime.Today.AddDays(1) ? " 到 现在" : " 到 " +
            endTime.ToString("yyyy-MM-dd HH:mm:ss");
            try
            {
                qk_vipin req = new qk_vipin();
                // Without a phone the time window filters the list. With a phone only that
                // customer is queried and updateTimeFrom stays unset, so it is blank in the page
                // log.
                if (Func.IsNull(phone))
                {
                    req.updateTimeFrom = lastTime.AddSeconds(-5).ToString("yyyyMMddHHmmss");
                    if (endTime != DateTime.Today.AddDays(1)) req.updateTimeTo = endTime.ToString("yyyyMMddHHmmss");
                }
                else
                    req.customerPhone = phone;
                req.length = PageSize.ToString();
                for (int i = 0; i < PageMax; i++)
                {
                    req.index = (PageSize * i).ToString();
                    try
                    {
                        qk_vip rsp = PostHttp<qk_vip>("customer/getCustomerList.json", req);
                        if (rsp.code == 0)
                        {
                            // Same paging and stop rule as GetRetail, with each non-empty page
                            // passed to QKVip_Get.
                            int count = rsp.customerList.Length;
                            if (count > 0)
                            {
                                DB.ExecuteNonQuery("QKVip_Get", CID, rsp.ToString());
                                Logger("获取VIP", memo + " 中的 " + count + " 条");
                            }
                            if (count < PageSize)
                            {
                                break;
                            }
                        }
                        else Func.ThrowExp(rsp.msg);
                    }
                    catch (Exception exp)
                    {
                        Logger("获取VIP", "调用 " + req.updateTimeFrom + " 第" + i + "页 " + exp.Message);
                        throw;
                    }
                }
            }
            catch (Exception exp)
            {
                // Failures are reported the same way as in GetRetail, with SysService_Back called
                // using 3400.
                DB.ExecuteNonQuery("SysService_Back", CID, 3400);
                Logger("获取VIP", memo + " " + exp.Message);
            }
        }

        
        /// <summary>测试
        /// </summary>
        public void Test()
        {
            // Builds full addresses by hand with a fixed appId and calls the string overload
            // directly, so the configured URL and AppId are not used here.
            string url1 = "http://api.qiakr.com/external/stock/getSupplierStockByProductInfo.json?appId=YOUR_APP_ID&accessToken=" + GetAccessToken();
            string re1 = PostHttp(url1, "{\"productCode\": \"001\"}");
            string url2 = "http://api.qiakr.com/external/order/getOrderList.json?appId=YOUR_APP_ID&accessToken=" + GetAccessToken();
            string re2 = PostHttp(url2, "{\"payTimeFrom\": \"20160329164924\",\"payTimeTo\": \"20160329164925\"}");
            DateTime now = new DateTime(635948669640000000);
            long tt = 14592357900000000;
            DateTime dt1 = new DateTime(1970, 1, 1).AddTicks(tt);
            TimeSpan ts = new TimeSpan(14592413640000000);
            DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            DateTime dt2 = startTime.Add(ts);
        }
        /// <summary>获取品牌
        /// </summary>
        public void GetBrand()
        {
            try
            {
                for (int i = 0; i < PageMax; i++)
                {
                    // Pages are a fixed 1000 brands each, so the index runs 0, 1000, 2000 and so
                    // on, for at most PageMax pages.
                    int index = 1000 * i;
                    qk_brand rsp = PostHttp<qk_brand>("brand/getBrandList.json", 
                        "{\"fuzzyKeyword\":null,\"index\":\"" + index + "\",\"length\":\"1000\"}");
                    // Looping stops at the first empty page or error code. The message is logged
                    // in both cases, so an empty successful page also writes a log entry.
                    if (rsp.code == 0 && rsp.brandList.Length>0)
                    {
                        DB.ExecuteNonQuery("QKBrand_Get", rsp.ToString());
                    }
                    else
                    {
                        Logger("获取品牌", rsp.msg);
                        break;
                    }
                }
            }
            catch (Exception exp)
            {
                Logger("获取品牌", exp.Message);
            }
        }
        /// <summary>获取品类
        /// </summary>
        public void GetCategory()
        {
            try
            {
                // All categories come back in one request with a null fuzzyKeyword.
                qk_category rsp = PostHttp<qk_category>("category/getCategoryList.json", "{\"fuzzyKeyword\":null}");
                if (rsp.code == 0 && rsp.categoryList.Length > 0)
                {
                    DB.ExecuteNonQuery("QKCATEGORY_Get", rsp.ToString());
                    //品类规格
                    List<qk_productNormsList> list = new List<qk_productNormsList>();
                    // Makes one extra request per category for its norms and tags each norm item
                    // with that category's categoryFamilyId. The collected items are saved in a
                    // single QKProductNorms_Get call, serialized by Func.Serialize.
                    foreach (qk_categoryList row in rsp.categoryList)
                    {
                        qk_productNorms rsp1 = PostHttp<qk_productNorms>("stock/getProductNorms.json",
                            "{\"categoryId\":\"" + row.categoryFamilyId + "\"}");
                        foreach (qk_productNormsList item in rsp1.productNormsList)
                        {
                            item.categoryId=row.categoryFamilyId; 
                            list.Add(item);
                        }
                    }
                    qk_productNorms Norms = new qk_productNorms();
                    Norms.productNormsList = list.ToArray();
                    DB.ExecuteNonQuery("QKProductNorms_Get", Func.Serialize(Norms));
                }
                else
                {
                    Logger("获取品类", rsp.msg);
                }
            }
            catch (Exception exp)
            {
                Logger("获取品类", exp.Message);
            }
        }
        /// <summary>获取门店
        /// </summary>
        public void GetStore()
        {
            try
            {
                // A null value is serialized by Json.NET to the literal null, which becomes the
                // request body.
                qk_store rsp = PostHttp<qk_store>("store/getSupplierStores.json", null);
                if (rsp.code == 0 && rsp.storeList.Length > 0)
                {
                    DB.ExecuteNonQuery("QKStore_Get", CID, rsp.ToString());
                }
                else
                {
                    Logger("获取门店", rsp.msg);
                }
            }
            catch (Exception exp)
            {
                Logger("获取门店", exp.Message);
            }
        }
        /// <summary>
        /// Writes one syslog_add row with CID, the fixed code 738, the action label, the message
        /// and the machine name. It has no catch, so a database error here reaches the caller.
        /// </summary>
        public void Logger(string action, string masterid)
        {
            DB.ExecuteNonQuery("syslog_add", CID, 738, action, masterid, Func.MachineName);
        }

        
        /// <summary>向洽客平台发送Http请求
        /// </summary>
        /// <param name="url">地址 如 thirdPlatform/getAccessToken.json</param>
        /// <param name="value">传的内容对象</param>
        /// <returns></returns>
        public T PostHttp<T>(string url, object value)
        {
            // The token path gets only the base URL. Every other path also gets appId and a token
            // from GetAccessToken, which may itself post to the token endpoint first. For example,
            // order/getOrderList.json becomes URL + order/getOrderList.json?appId=…&accessToken=….
            if (url == "thirdPlatform/getAccessToken.json")
                url = URL + url;
            else
                url = string.Format("{3}{0}?appId={1}&accessToken={2}",
                url, AppId, GetAccessToken(), URL);
            // String values are sent unchanged as raw JSON; any other object is serialized
            // compactly by Json.NET.
            string jsons = (value is string) ? value.ToString() : Newtonsoft.Json.JsonConvert.SerializeObject(value,
                Newtonsoft.Json.Formatting.None);
            jsons = PostHttp(url, jsons);
            // The reply text is deserialized straight into T, and callers then check its code
            // field.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(jsons);
        }
        /// <summary>向洽客平台发送Http请求
        /// </summary>
        /// <param name="url">地址</param>
        /// <param name="body">传入内容</param>
        /// <returns>返回内容</returns>
        public string PostHttp(string url, string body)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.ContentType = "application/json";
            request.Method = "POST";
            // Times out after 20000 ms; a timeout throws a WebException that reaches the caller.
            request.Timeout = 20000;
            // ContentLength is the UTF-8 byte count, not the character count, so Chinese text in
            // the body is sent in full.
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(body);
            request.ContentLength = bytes.Length;
            using (Stream requestStream = request.GetRequestStream()) requestStream.Write(bytes, 0, bytes.Length);
            // For a non-success HTTP status, GetResponse throws a WebException, which reaches the
            // catch blocks of the calling methods.
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            StreamReader sr = new StreamReader(response.GetResponseStream());
            string outStr = sr.ReadToEnd();
            response.Close();
            sr.Close();
            request.Abort();
            response.Close();
            return outStr;
        }

        #region 对外接口
        /// <summary>获取零售单
        /// </summary>
        /// <param name="cid">门店</param>
        /// <param name="autoId">Sys_Service ID</param>
        public static void GetRetail(int cid, DateTime last, int autoId, IDataProvider db)
        {
            // A new instance reloads configuration and the token on every run. The end time of
            // tomorrow's midnight makes the window open-ended, so payTimeTo is not sent.
            QKHelper qk = new QKHelper(cid, db);
            qk.GetRetail(last, DateTime.Today.AddDays(1));
        }
        /// <summary>上传库存
        /// </summary>
        /// <param name="cid">门店</param>
        /// <param name="autoId">Sys_Service ID</param>
        public static void SetStock(int cid, DateTime last, int autoId, IDataProvider db)
        {
            // Same pattern for stock: fresh instance, with the window running from last to now.
            QKHelper qk = new QKHelper(cid, db);
            qk.SetStock(last, DateTime.Today.AddDays(1));
        }
        /// <summary>上传VIP类型变更
        /// </summary>
        /// <param name="cid">门店</param>
        /// <param name="autoId">Sys_Service ID</param>
        public static void SetVipType(int cid, DateTime last, int autoId, IDataProvider db)
        {
            // Same pattern for VIP level changes, with the window running from last to now.
            QKHelper qk = new QKHelper(cid, db);
            qk.SetVipType(last, DateTime.Today.AddDays(1));
        }
        /// <summary>获取VIP
        /// </summary>
        /// <param name="cid">门店</param>
        /// <param name="autoId">Sys_Service ID</param>
        public static void GetVip(int cid, DateTime last, int autoId, IDataProvider db)
        {
            // An empty phone makes GetVip filter by the time window and not query a single
            // customer.
            QKHelper qk = new QKHelper(cid, db);
            qk.GetVip(last, DateTime.Today.AddDays(1),  "");
        }

        #endregion
    }
}
