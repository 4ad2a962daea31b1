/*
 * Synchronises a local database with a remote e-commerce ERP service through a signed
 * JSON-over-HTTP API. The constructor loads the settings and the active warehouse and store lists
 * for one company ID. Each Get method pages through remote records per warehouse and passes each
 * page as text to a stored procedure. Each Set method claims queued documents from a local table,
 * posts them, and marks the row status 4 on success or status 8 with an error message cut to 200
 * characters. When a secondary HttpProvider is configured, records are also relayed between it and
 * the local database. The static methods create a new helper and run one job over a window that
 * ends one hour after the current time.
 */
using Normetro.Frame.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace Normetro.Frame.WinUI
{
    /// <summary>
    /// 洽客接口
    /// </summary>
    public class ECHelper
    {
        /// <summary>
        /// Company ID used in every stored-procedure call. The constructor sets it from its
        /// argument, and Init then overwrites it with column 11 of the settings row.
        /// </summary>
        public int CID;
        public string URL;
        public string AppKey;
        public string AppSecret;
        public string SessionKey;
        /// <summary>
        /// PageMax caps how many pages or queue batches most loops will process. PageSize is sent
        /// as page_size and is also the threshold for stopping: a page shorter than PageSize is
        /// treated as the last one.
        /// </summary>
        public int PageMax, PageSize;
        /// <summary>
        /// A negative value disables the matching download (GetOrder, GetRetail, GetReturn).
        /// Otherwise the value is sent as the state or filter field of that request.
        /// </summary>
        public int OrderType, RetailType, ReturnType;
        /// <summary>
        /// Switches for SetStyle, SetRetailUp and SetStockUp. Each of those methods returns at once
        /// when its flag is false.
        /// </summary>
        public bool UpStyle, RetailUp, StockUp;
        /// <summary>
        /// If either of these is empty, SetAdj (AdjType) or SetAdjPand (AdjPandType) does nothing.
        /// AdjPandType is also the count type of every document that SetPandImp uploads, including
        /// uploads started by SetStockUp.
        /// </summary>
        public string AdjType, AdjPandType;

        /// <summary>
        /// Created only when settings column 8 is set and column 9 holds a URL. While it is null,
        /// each download or upload falls back to a stored procedure that builds the local queue
        /// itself.
        /// </summary>
        private HttpProvider ecapi; //电商接口
        private IDataProvider DB;
        /// <summary>
        /// ecware, ecstore and ecisqd are filled together from the same rows, so index n in each
        /// list refers to the same warehouse record. GetRetail depends on that pairing.
        /// </summary>
        private List<string> ecware = new List<string>();   //仓库代码
        private List<string> ecstore = new List<string>();  //店铺代码
        private List<string> ecisqd = new List<string>();   //销售发货单
        #region 初始化
        /// <summary>
        /// 创建洽客接口实例
        /// </summary>
        public ECHelper(int cid, IDataProvider db)
        {
            try
            {
                // DB is assigned first so that Logger still works if loading the settings fails.
                // Any exception is only logged, which can leave a partly configured instance
                // behind.
                DB = db; CID = cid;
                DataSet ds = DB.ExecuteDataSet("SysParm_GetEC", cid);
                // Only the first row of the settings result is used.
                Init(ds.Tables[0].Rows[0]);
            }
            catch (Exception ex)
            {
                Logger("创建洽客接口实例", ex.Message);
            }
        }
        /// <summary>
        /// 设置必要参数
        /// </summary>
        private void Init(DataRow dr)
        {
            try
            {
                // Columns are read by position, so the column order returned by SysParm_GetEC must
                // match these indexes exactly.
                URL = Func.ConvertStr(dr[0]);
                AppKey = Func.ConvertStr(dr[1]);
                AppSecret = Func.ConvertStr(dr[2]);
                SessionKey = Func.ConvertStr(dr[3]);
                PageMax = Func.ConvertInt(dr[4]);
                PageSize = Func.ConvertInt(dr[5]);
                OrderType = Func.ConvertInt(dr[6]);
                RetailType = Func.ConvertInt(dr[7]);
                if (Func.ConvertFlg(dr[8]) && Func.ConvertStr(dr[9]).Length > 0)
                {
                    // The secondary provider's endpoint and token come from columns 9 and 10 of
                    // the same settings row.
                    ecapi = new HttpProvider();
                    ecapi.POSTURL = Func.ConvertStr(dr[9]);
                    ecapi.TOKEN = Func.ConvertStr(dr[10]);
                }
                CID= Func.ConvertInt(dr[11]);
                ReturnType= Func.ConvertInt(dr[12]);
                AdjType = Func.ConvertStr(dr[13]);
                UpStyle = Func.ConvertFlg(dr[15]);
                AdjPandType = Func.ConvertStr(dr[16]);
                RetailUp = Func.ConvertFlg(dr[17]);
                StockUp = Func.ConvertFlg(dr[18]);

                // Loads the non-deleted warehouse mappings for this company. Each row supplies a
                // warehouse code, a store code and a flag that GetRetail compares with "1".
                DataSet ds = DB.ExecuteDataSetStr("select code, store, isqd from ecware where cid=:1 and isdel=0", CID);
                foreach (DataRow dr1 in ds.Tables[0].Rows)
                {
                    ecware.Add(dr1[0].ToString());
                    ecstore.Add(dr1[1].ToString());
                    ecisqd.Add(dr1[2].ToString()); 
                }
            }
            catch (Exception ex)
            {
                Logger("创建电商接口实例", ex.Message);
            }
        }
        #endregion
        #region 获取基础资料
        /// <summary>
        /// 获取省市区
        /// </summary>
        public void GetArea()
        {
            try
            {
                // Downloads areas page by page and saves each non-empty page through ECArea_Get.
                gy_basein rtn = new gy_basein();
                rtn.appkey = AppKey;
                rtn.sessionkey = SessionKey;
                rtn.method = "gy.erp.area.get";
                rtn.page_size = PageSize;

                // This loop has no PageMax cap. It stops only when a page returns fewer than
                // PageSize areas, or when a request throws and the outer catch ends the method.
                for (int i = 1;; i++)
                {
                    rtn.page_no = i;
                    gy_areas rtns = PostHttp<gy_areas>(rtn);
                    if (rtns.sysAreas.Length > 0)
                    {
                        //更新数据库
                        DB.ExecuteNonQuery("ECArea_Get", CID, rtns.ToString());
                    }
                    // Example with PageSize 100 and 230 areas: pages 1 and 2 return 100 each, page
                    // 3 returns 30 and the loop ends. With exactly 200 areas, page 3 returns 0,
                    // nothing is saved, and the loop ends.
                    if (rtns.sysAreas.Length < rtn.page_size) break;
                }
            }
            catch (Exception ex)
            {
                Logger("获取省市区", ex.Message);
            }
        }
        /// <summary>
        /// 获取仓库
        /// </summary>
        /// <param name="code">指定代码（不指定，扫描所有）</param>
        public void GetWare(string code)
        {
            try
            {
                gy_basein rtn = new gy_basein();
                rtn.appkey = AppKey;
                rtn.sessionkey = SessionKey;
                rtn.method = "gy.erp.warehouse.get";
                rtn.page_size = PageSize;
                // If a code is given, only that warehouse is requested; otherwise all warehouses
                // are paged through.
                if (!Func.IsNull(code)) rtn.code = code;

                // Pages until a short page or until PageMax pages have been read.
                for (int i = 1; i <= PageMax; i++)
                {
                    rtn.page_no = i;
                    gy_wares rtns = PostHttp<gy_wares>(rtn);
                    if (rtns.warehouses.Length > 0)
                    {
                        //更新数据库
                        DB.ExecuteNonQuery("ECWare_Get", CID, rtns.ToString());
                        Logger("获取仓库", rtns.warehouses.Length + " 条");
                    }
                    if (rtns.warehouses.Length < rtn.page_size) break;
                }
            }
            catch (Exception ex)
            {
                Logger("获取仓库", (code != null ? "代码：" + code : "") + ex.Message);
            }
        }
        #endregion
        #region 下载商品的实时库存
        /// <summary>
        /// 下载商品的实时库存
        /// </summary>
        public void SetPandExcel(DateTime lastTime, DateTime endTime, string selStore)
        {
            try
            {
                // Reads through the secondary provider when one is configured, otherwise directly
                // from the local database, using the same call shape for both.
                IDataProvider db = DB;
                if (ecapi != null) { db = ecapi; }
                
                DataSet ds = new DataSet();
                ds = db.PostHttp("ExecuteDataSet", 180, "ECAPI_GETPAND", "01").data;
                if (ds.Tables.Count > 0)
                {
                    // The export is written under the application's Local folder with the NOWEXT
                    // suffix in its name, then opened with the default program. Nothing is written
                    // if no table comes back.
                    string fileName = Func.RootDir + "\\Local\\电商库存" + Const.NOWEXT + ".xlsx";
                    UIFunc.SetExcel(ds, fileName);
                    Func.UI.ProcessStart(fileName);
                }
            }
            catch (Exception ex)
            {
                Logger("下载库存", ex.Message);
            }
        }

        #endregion
        #region 定时下载商品的实时库存（同时只能一个账户处理）
        /// <summary>
        /// 下载某时间段商品的库存，DateTime.Now.AddDays(-10)
        /// </summary>
        public void SetAdjPand(DateTime lastTime, DateTime endTime)
        {
            // Passing an empty store selects every configured store.
            SetAdjPand(lastTime, endTime, "");
        }
        /// <summary>
        /// 下载某时间段商品的库存
        /// </summary>
        public void SetAdjPand(DateTime lastTime, DateTime endTime, string selStore)
        {
            try
            {
                // Stock-count sync is switched off when no count type is configured.
                if (string.IsNullOrEmpty(AdjPandType)) return;
                //下载
                if (ecapi != null)
                {
                    foreach (string store in ecstore)
                    {
                        // An empty selStore matches every store; any other value handles only that
                        // store.
                        if (selStore == "" || selStore == store)
                        {
                            // Fetches stock that changed in the window for one store. Stores with
                            // no rows are skipped so that no empty document is created.
                            DataSet ds = ecapi.PostHttp("ExecuteDataSet", 1200, "ECAPI_GETPAND", lastTime, endTime, store).data;//某时间段有变动的库存
                            if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                            {
                                continue;
                            }
                            // Readable label for the document, for example "2024-01-01 08:00:00 到
                            // 2024-01-01 09:00:00 有变动的库存", which is stored as the document's
                            // master text.
                            string masterid = lastTime.ToString("yyyy-MM-dd HH:mm:ss") + " 到 " + endTime.ToString("yyyy-MM-dd HH:mm:ss") + " 有变动的库存";
                            DB.ExecuteNonQuery("ECPAND_SETDS", CID, store, masterid, Func.GetXml(ds));
                        }
                    }
                }
                else DB.ExecuteNonQuery("ECPAND_CREATE", CID, 1, lastTime, endTime, Func.Join(ecstore));
                //上传
                SetPandImp();
            }
            catch (Exception ex)
            {
                Logger("获取当前库存", ex.Message);
            }
        }
        /// <summary>
        /// Claims and uploads up to PageMax count documents, one per iteration. Each ECPAND_GET
        /// call returns two tables: table 0 holds the header in its first row and table 1 holds
        /// that document's lines. Errors from ECPAND_GET itself are outside the try block and go up
        /// to the caller.
        /// </summary>
        public void SetPandImp()
        {
            for (int i = 1; i <= PageMax; i++)
            {
                DataSet ds = DB.ExecuteTransMT("ECPAND_GET", 2, CID);
                // An empty queue ends the upload early.
                if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0) return;
                DataRow dr = ds.Tables[0].Rows[0];
                int id = Func.ConvertInt(dr["id"]);
                try
                {
                    gy_count rtn = new gy_count();
                    rtn.appkey = AppKey;
                    rtn.sessionkey = SessionKey;
                    rtn.method = "gy.erp.stock.count.add";
                    rtn.warehouse_code = dr["warehouse_code"].ToString();
                    rtn.type_code = AdjPandType;
                    rtn.note = Func.ConvertStr(dr["note"]);
                    //添加明细
                    List<gy_countdt> rtndts = new List<gy_countdt>();
                    foreach (DataRow dr1 in ds.Tables[1].Rows)
                    {
                        gy_countdt rtndt = new gy_countdt();
                        rtndt.item_code = dr1["style"].ToString();
                        rtndt.sku_code = dr1["sku"].ToString();
                        // The quantity sent for each line is the value in the qty column.
                        rtndt.qty = Func.ConvertInt(dr1["qty"]);//余数
                        rtndts.Add(rtndt);
                    }
                    // A document with no lines is not sent; it is marked failed with this message
                    // instead.
                    if (rtndts.Count == 0) Func.ThrowExp("单据没有明细！");
                    rtn.details = rtndts.ToArray();
                    gy_baseout rtnRes = PostHttp<gy_baseout>(rtn);
                    if (rtnRes.success)
                    {
                        // On success, stores the document code returned by the remote side and the
                        // creation time. Status 4 marks the row done.
                        DB.ExecuteNonQueryStr("update ecpand set status=4, code=:1, create_date=sysdate where id=:2", rtnRes.code, id);
                    }
                    else Func.ThrowExp(rtnRes.errorDesc);
                }
                catch (Exception ex)
                {
                    // Any failure marks only this document with status 8, keeping the first 200
                    // characters of the message, and the loop moves on to the next one.
                    DB.ExecuteNonQueryStr("update ecpand set status=8, errmsg=substr(:1,1,200) where id=:2", ex.Message, id);
                }
            }
        }
        #endregion
        #region 库存变更
        /// <summary>
        /// 下载调整单
        /// </summary>
        public void SetAdj(DateTime lastTime, DateTime endTime, string code)
        {
            try
            {
                // Adjustment sync is switched off when no adjustment type is configured.
                if (string.IsNullOrEmpty(AdjType)) return;
                DataSet ds, ds1;
                //下载
                if (ecapi != null)
                {
                    // Lists the adjustment documents in the window (or the one with the given
                    // code) for the configured stores. Each returned row is then fetched in full.
                    ds = ecapi.ExecuteDataSet("ECAPI_GETADJID", lastTime, endTime, code, Func.Join(ecstore));
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        // dr[0] and dr[1] are the two keys returned by ECAPI_GETADJID. An
                        // empty result skips only that document.
                        ds1 = ecapi.ExecuteDataSetMT("ECAPI_GETADJ", 2, dr[0], dr[1]);
                        if (ds1.Tables.Count == 0 || ds1.Tables[0].Rows.Count == 0)
                        {
                            continue;
                        }
                        // A document is saved only when the fetch returns both a header table and
                        // at least one detail line.
                        if (ds1.Tables.Count == 2 && ds1.Tables[1].Rows.Count > 0) DB.ExecuteNonQuery("ECADJ_SETDS", CID, Func.GetXml(ds1));
                    }
                }
                else DB.ExecuteNonQuery("ECADJ_CREATE", CID, lastTime, endTime, code, Func.Join(ecstore));
                // Each ECADJ_GET batch can hold several headers in table 0, with all their lines
                // in table 1. The lines are matched to their header through the Masterid column.
                for (int i = 1; i <= PageMax; i++)
                {
                    ds1 = DB.ExecuteTransMT("ECADJ_GET", 2, CID);
                    // Stops when the batch is missing its detail table or has no headers left.
                    if (ds1.Tables.Count < 2 || ds1.Tables[0].Rows.Count == 0)
                    {
                        break;
                    }
                    // Adds the Masterid column if it is missing, so the Select below does not
                    // throw. In that case no lines match, and each document fails with the
                    // no-lines message.
                    if (ds1.Tables[1].Columns.Contains("Masterid") == false) ds1.Tables[1].Columns.Add("Masterid");
                    foreach (DataRow dr in ds1.Tables[0].Rows)
                    {
                        int id = Func.ConvertInt(dr["id"]);
                        try
                        {
                            gy_adjust rtn = new gy_adjust();
                            rtn.appkey = AppKey;
                            rtn.sessionkey = SessionKey;
                            rtn.method = "gy.erp.stock.adjust.add";
                            rtn.warehouse_code = dr["warehouse_code"].ToString();
                            rtn.order_type = AdjType;
                            rtn.note = dr["note"].ToString();
                            //添加明细
                            List<gy_adjustdt> rtndts = new List<gy_adjustdt>();
                            // Func.Quot wraps the header ID for the filter expression. Column
                            // lookup on a DataRow ignores case, so "ID" and "id" refer to the same
                            // column here.
                            foreach (DataRow dr1 in ds1.Tables[1].Select("Masterid=" + Func.Quot(dr["ID"])))
                            {
                                gy_adjustdt rtndt = new gy_adjustdt();
                                rtndt.item_code = dr1["style"].ToString();
                                rtndt.sku_code = dr1["sku"].ToString();
                                rtndt.qty = Func.ConvertInt(dr1["qty"]);
                                rtndts.Add(rtndt);
                            }
                            if (rtndts.Count == 0) Func.ThrowExp("单据没有明细！");
                            rtn.detail_list = rtndts.ToArray();
                            gy_baseout rtnRes = PostHttp<gy_baseout>(rtn);
                            if (rtnRes.success)
                            {
                                DB.ExecuteNonQueryStr("update ecadj set status=4, code=:1, create_date=sysdate where id=:2", rtnRes.code, id);
                            }
                            else Func.ThrowExp(rtnRes.errorDesc);
                        }
                        catch (Exception ex)
                        {
                            // A failure marks only this document with status 8; the remaining
                            // headers in the batch are still processed.
                            DB.ExecuteNonQueryStr("update ecadj set status=8, errmsg=substr(:1,1,200) where id=:2", ex.Message, id);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger("获取库存变更", (code != null ? "代码：" + code : "") + ex.Message);
            }
        }
        #endregion
        #region 反馈订单状态
        /// <summary>
        /// 传发货单/退货单信息（发货/收货）
        /// </summary>
        public void SetRetailUp(string code)
        {
            try
            {
                // Runs two passes in order, shipments first and then returns. Each pass claims up
                // to PageMax batches from its queue.
                if (!RetailUp) return;
                DataSet ds;
                for (int i = 1; i <= PageMax; i++)
                {
                    // Passes code through to the procedure, which decides which pending shipments
                    // to return in the batch.
                    ds = DB.ExecuteTrans("ECRetailUp_GET", CID, code);
                    if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                    {
                        break;
                    }
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        int id = Func.ConvertInt(dr["id"]);
                        try
                        {
                            //发货
                            gy_retailup rtn = new gy_retailup();
                            rtn.appkey = AppKey;
                            rtn.sessionkey = SessionKey;
                            rtn.method = "gy.erp.trade.deliverys.update";
                            rtn.code = dr["code"].ToString();
                            rtn.express_code = dr["express_code"].ToString();
                            rtn.mail_no = dr["mail_no"].ToString();
                            List<gy_retailupdt> rtndts = new List<gy_retailupdt>();
                            // Each shipment carries exactly one state entry. Its Operator property
                            // is sent as "operator", because PostHttp lowercases that name in the
                            // body.
                            gy_retailupdt rtndt = new gy_retailupdt();
                            rtndt.area_id = dr["area_id"].ToString();
                            rtndt.Operator = dr["Operator"].ToString();
                            rtndt.operator_date = dr["operator_date"].ToString();
                            rtndts.Add(rtndt);
                            rtn.deliverys_state_paramlist = rtndts.ToArray();
                            gy_baseout rtnRes = PostHttp<gy_baseout>(rtn);
                            // Status 4 marks success; a rejected request throws and is recorded
                            // below with status 8.
                            if (rtnRes.success) DB.ExecuteNonQueryStr("update ecretailup set status=4 where id=:1", id);
                            else Func.ThrowExp(rtnRes.errorDesc);
                        }
                        catch (Exception ex)
                        {
                            DB.ExecuteNonQueryStr("update ecretailup set status=8, errmsg=substr(:1,1,200) where id=:2", ex.Message, id);
                        }
                    }

                }
                // The returns pass runs even if the shipment pass processed nothing.
                for (int i = 1; i <= PageMax; i++)
                {
                    // Same batching pattern as the shipment pass, applied to the returns-receipt
                    // queue.
                    ds = DB.ExecuteTrans("ECReturnUp_GET", CID, code);
                    if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                    {
                        break;
                    }
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        int id = Func.ConvertInt(dr["id"]);
                        try
                        {
                            //收货
                            gy_returnup rtn = new gy_returnup();
                            rtn.appkey = AppKey;
                            rtn.sessionkey = SessionKey;
                            // Approves the return on the remote side, using the receiving
                            // warehouse and the courier details of the local record.
                            rtn.method = "gy.erp.trade.return.approve";
                            rtn.code = dr["code"].ToString();
                            rtn.warehouse_code = dr["warehouse_code"].ToString();
                            rtn.express_code = dr["express_code"].ToString();
                            rtn.express_no = dr["express_no"].ToString();
                            gy_baseout rtnRes = PostHttp<gy_baseout>(rtn);
                            if (rtnRes.success) DB.ExecuteNonQueryStr("update ecreturnup set status=4 where id=:1", id);
                            else Func.ThrowExp(rtnRes.errorDesc);
                        }
                        catch (Exception ex)
                        {
                            // A failure marks only this return with status 8, keeping the first
                            // 200 characters of the message.
                            DB.ExecuteNonQueryStr("update ecreturnup set status=8, errmsg=substr(:1,1,200) where id=:2", ex.Message, id);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger("上传发货收货反馈", (code != null ? "代码：" + code : "") + ex.Message);
            }
        }
        //库存比对
        public void SetStockUp()
        {
            try
            {
                // Stock comparison is switched off unless StockUp is set.
                if (!StockUp) return;

                // The procedure prepares difference documents in the count queue. SetPandImp then
                // uploads them using the AdjPandType count type.
                DB.ExecuteNonQuery("ECStockUp_GET", CID);
                SetPandImp(); //上传差异
            }
            catch (Exception ex)
            {
                Logger("上传库存反馈", ex.Message);
            }
        }
        #endregion
        #region 下载商品资料（手动，定时下载需关闭手动）
        /// <summary>
        /// 下载商品资料
        /// </summary>
        public void SetStyle(DateTime lastTime, DateTime endTime, string code)
        {
            try
            {
                // Product upload is switched off unless UpStyle is set.
                if (!UpStyle) return;
                DataSet ds;
                //下载
                if (ecapi != null)
                {
                    // Pulls products from the secondary provider, passing the page number i, until
                    // an empty batch comes back or 1000 batches have been read.
                    for (int i = 1; i <= 1000; i++)
                    {
                        ds = ecapi.ExecuteTransMT("ECAPI_GETSTYLE", 2, lastTime, endTime, code, i);
                        if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                        {
                            break;
                        }
                        DB.ExecuteNonQuery("ECSTYLE_SETDS", CID, Func.GetXml(ds));
                        // When a specific product code is requested, one batch is enough.
                        if (!Func.IsNull(code)) break; 
                    }
                }
                else DB.ExecuteNonQuery("ECSTYLE_CREATE", CID, lastTime, endTime, code); 
                for (int i = 1; i <= PageMax; i++)
                {
                    // Each ECSTYLE_GET batch returns products in table 0 and their SKUs in table
                    // 1. The SKUs are matched to a product by the Style column.
                    ds = DB.ExecuteTransMT("ECSTYLE_GET", 2, CID);
                    if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                    {
                        break;
                    }
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        int id = Func.ConvertInt(dr["id"]);
                        try
                        {
                            //商品推送
                            gy_style rtn = new gy_style();
                            rtn.appkey = AppKey;
                            rtn.sessionkey = SessionKey;
                            rtn.method = "gy.erp.item.add";
                            rtn.code = dr["style"].ToString();
                            rtn.name = dr["stylename"].ToString();
                            // The product's dprice is also used as the sales price of every one of
                            // its SKUs.
                            rtn.sales_price = dr["dprice"].ToString();
                            //添加明细
                            List<gy_sku> rtndts = new List<gy_sku>();
                            DataRow[] drs = ds.Tables[1].Select("Style=" + Func.Quot(dr["Style"]));
                            foreach (DataRow dr1 in drs)
                            {
                                gy_sku rtndt = new gy_sku();
                                rtndt.sku_code = dr1["sku"].ToString();
                                // Replaces every ASCII "+" in the SKU name with the full-width "＋"
                                // before sending.
                                rtndt.sku_name = dr1["clrsize"].ToString().Replace("+", "＋");
                                rtndt.sku_sales_price = dr["dprice"].ToString();
                                rtndts.Add(rtndt);
                            }
                            rtn.skus = rtndts.ToArray();
                            //上传
                            gy_baseout rtnRes = null;
                            try
                            {
                                // Tries to add the product first. If that request throws,
                                // including when the remote side rejects it, the same payload is
                                // sent again as an update.
                                rtnRes = PostHttp<gy_baseout>(rtn);
                                // Barcodes are registered only after the add or update succeeds.
                                // SetBarCode handles its own errors, so a barcode failure never
                                // starts the update fallback.
                                SetBarCode(rtn.code, drs);
                            }
                            catch (Exception)
                            {
                                try
                                {
                                    rtn.method = "gy.erp.item.update";
                                    rtnRes = PostHttp<gy_baseout>(rtn);
                                    SetBarCode(rtn.code, drs);
                                }
                                catch (Exception ex1)
                                {
                                    // Passes the update failure to the outer catch, which marks
                                    // the product status 8.
                                    Func.ThrowExp(ex1);
                                }
                            }
                            if (rtnRes.success) DB.ExecuteNonQueryStr("update ecstyle set status=4 where id=:1", id);
                            else Func.ThrowExp(rtnRes.errorDesc);

                        }
                        catch (Exception ex)
                        {
                            DB.ExecuteNonQueryStr("update ecstyle set status=8, errmsg=substr(:1,1,200) where id=:2", ex.Message, id);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger("获取商品", (code != null ? "代码：" + code : "") + ex.Message);
            }
        }
        /// <summary>
        /// Registers one barcode per SKU, using the SKU code as both the SKU code and the barcode.
        /// A single request object is reused and overwritten for each row.
        /// </summary>
        private void SetBarCode(string style, DataRow[] drs)
        {
            try
            {
                gy_barcode rtn1 = new gy_barcode();
                rtn1.appkey = AppKey;
                rtn1.sessionkey = SessionKey;
                rtn1.method = "gy.erp.item.barcode.add";
                foreach (DataRow dr1 in drs)
                {
                    rtn1.item_code = style;
                    rtn1.sku_code = rtn1.barcode = dr1["sku"].ToString();
                    gy_baseout rtn1Res1 = PostHttp<gy_baseout>(rtn1);
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }
        #endregion
        #region 下载订单
        /// <summary>
        /// 下载订单
        /// </summary>
        public void GetOrder(DateTime lastTime, DateTime endTime, string code)
        {
            try
            {
                // A negative OrderType disables order download.
                if (OrderType < 0) return;

                gy_ordersin rtn = new gy_ordersin();
                rtn.appkey = AppKey;
                rtn.sessionkey = SessionKey;
                rtn.method = "gy.erp.trade.get";
                // Without a code, the search uses a date window (date_type 0). With a code, only
                // that order is requested.
                if (Func.IsNull(code))
                {
                    rtn.date_type = 0;
                    // Starts the window one second before lastTime, so it overlaps the previous
                    // end by a second. For example, 10:00:00 becomes 09:59:59.
                    rtn.start_date = lastTime.AddSeconds(-1).ToString("yyyy-MM-dd HH:mm:ss");
                    rtn.end_date = endTime.ToString("yyyy-MM-dd HH:mm:ss");
                }
                else rtn.code = code;
                rtn.page_size = PageSize;
                rtn.order_state = OrderType;//定义好的型号
                //获取出货单
                foreach (string ware in ecware)
                {
                    rtn.warehouse_code = ware;
                    for (int i = 1; i <= PageMax; i++)
                    {
                        rtn.page_no = i;
                        gy_orders rtns = null;
                        try
                        {
                            rtns = PostHttp<gy_orders>(rtn);
                        }
                        catch (Exception ex)
                        {
                            // A failed page is logged and skipped, and paging continues with the
                            // next page number.
                            Logger("获取订单", "调用管易 " + rtn.start_date + " 第" + i + "页 " + ex.Message);
                            continue;
                        }
                        // A response with no order list stops this warehouse only; the other
                        // warehouses are still queried.
                        if (rtns.orders == null)
                        {
                            Logger("获取订单", ware + " 仓库有异常");
                            break;
                        }
                        if (rtns.orders.Length > 0)
                        {
                            //更新数据库
                            DB.ExecuteNonQuery("ECRetail_Get", CID, rtns.ToString());
                            Logger("获取订单", ware + " 仓库 " + rtns.orders.Length + "条");
                        }
                        if (rtns.orders.Length < rtn.page_size) break;
                    }
                }
                // Relays up to 100 queued records, one per iteration, to the secondary provider.
                // Each one is marked status 4 once sent.
                if (ecapi != null)
                {
                    for (int i = 1; i <= 100; i++)
                    {
                        int id = 0;
                        try
                        {
                            DataSet ds = DB.ExecuteTransMT("ECRETAIL_GETID", 2, CID);
                            if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                            {
                                break;
                            }
                            id = Func.ConvertInt(ds.Tables[0].Rows[0][0]);
                            ecapi.ExecuteNonQuery("ECAPI_SETRETAIL", Func.GetXml(ds));
                            DB.ExecuteNonQueryStr("update ecretail set status=4 where id=:1", id);
                        }
                        catch (Exception ex)
                        {
                            // If relaying fails, the record is marked status 8 with the message,
                            // and the next iteration continues.
                            DB.ExecuteNonQueryStr("update ecretail set status=8, errmsg=substr(:1,1,200) where id=:2", ex.Message, id);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger("获取订单", (code != null ? "代码：" + code : "") + ex.Message);
            }
        }
        /// <summary>
        /// 下载发货单
        /// </summary>
        public void GetRetail(DateTime lastTime, DateTime endTime, string code)
        {
            // Reads current shipments rather than history.
            GetRetail(lastTime, endTime, code, false);
        }
        public void GetRetail(DateTime lastTime, DateTime endTime, string code, bool isHis)
        {
            try
            {
                if (RetailType < 0) return;

                gy_deliverysin rtn = new gy_deliverysin();
                rtn.appkey = AppKey;
                rtn.sessionkey = SessionKey;
                // isHis chooses between the history endpoint and the current shipments endpoint.
                // The other parameters are the same for both.
                if (isHis) rtn.method = "gy.erp.trade.deliverys.history.get";
                else rtn.method = "gy.erp.trade.deliverys.get";
                string datetime = "";
                if (Func.IsNull(code))
                {
                    // RetailType 0 filters by creation time; any other non-negative value filters
                    // by delivery date. Both windows start one second before lastTime.
                    if (RetailType == 0)
                    {
                        rtn.start_create = lastTime.AddSeconds(-1).ToString("yyyy-MM-dd HH:mm:ss");
                        rtn.end_create = endTime.ToString("yyyy-MM-dd HH:mm:ss");
                        // Kept only so that failed-page log lines show which window was being
                        // read.
                        datetime = rtn.start_create;
                    }
                    else
                    {
                        rtn.start_delivery_date = lastTime.AddSeconds(-1).ToString("yyyy-MM-dd HH:mm:ss");
                        rtn.end_delivery_date = endTime.ToString("yyyy-MM-dd HH:mm:ss");
                        datetime = rtn.start_delivery_date;
                    }
                }
                else rtn.code = code;
                rtn.page_size = PageSize;
                rtn.delivery = RetailType;
                //获取出货单
                int iswh = 0;
                foreach (string ware in ecware)
                {
                    rtn.warehouse_code = ware;
                    // Warehouses flagged "1" are always queried with delivery 0. The others use
                    // RetailType. iswh keeps ecisqd aligned with ecware by position.
                    if (ecisqd[iswh] == "1") rtn.delivery = 0;
                    else rtn.delivery = RetailType;
                    iswh++;
                    for (int i = 1; i <= PageMax; i++)
                    {
                        rtn.page_no = i;
                        gy_deliverys rtns = null;
                        try
                        {
                            rtns = PostHttp<gy_deliverys>(rtn);
                        }
                        catch (Exception ex)
                        {
                            Logger("获取发货单", "调用管易 " + datetime + " 第" + i + "页 " + ex.Message);
                            continue;
                        }
                        // A missing shipment list ends paging for this warehouse only.
                        if (rtns.deliverys == null)
                        {
                            Logger("获取发货单", ware + " 仓库" + "有异常");
                            break;
                        }
                        if (rtns.deliverys.Length > 0)
                        {
                            //更新数据库
                            DB.ExecuteNonQuery("ECRetail_Get", CID, rtns.ToString());
                            Logger("获取发货单", ware + " 仓库 " + rtns.deliverys.Length + "条");
                        }
                        // Example with PageSize 50 and 120 shipments: pages return 50, 50 and 20,
                        // and the short third page stops this warehouse.
                        if (rtns.deliverys.Length < rtn.page_size) break;
                    }
                }
                // Same relay step as in GetOrder, draining the shared ECRETAIL_GETID queue.
                if (ecapi != null)
                {
                    for (int i = 1; i <= 100; i++)
                    {
                        int id = 0;
                        try
                        {
                            DataSet ds = DB.ExecuteTransMT("ECRETAIL_GETID", 2, CID);
                            if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                            {
                                break;
                            }
                            id = Func.ConvertInt(ds.Tables[0].Rows[0][0]);
                            ecapi.ExecuteNonQuery("ECAPI_SETRETAIL", Func.GetXml(ds));
                            DB.ExecuteNonQueryStr("update ecretail set status=4 where id=:1", id);
                        }
                        catch (Exception ex)
                        {
                            DB.ExecuteNonQueryStr("update ecretail set status=8, errmsg=substr(:1,1,200) where id=:2", ex.Message, id);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger("获取发货单", (code != "" ? "代码：" + code : "") + ex.Message);
            }
        }
        #endregion
        #region 下载退货单
        /// <summary>
        /// 下载退货单
        /// </summary>
        public void GetReturn(DateTime lastTime, DateTime endTime, string code)
        {
            try
            {
                // A negative ReturnType disables return download.
                if (ReturnType < 0) return;

                gy_returnin rtn = new gy_returnin();
                rtn.appkey = AppKey;
                rtn.sessionkey = SessionKey;
                rtn.method = "gy.erp.trade.return.get";
                string datetime = "";
                if (Func.IsNull(code))
                {
                    // ReturnType 0 filters by creation time; any other non-negative value filters
                    // by warehouse-in time. Both windows start one second early.
                    if (ReturnType == 0)
                    {
                        rtn.start_create = lastTime.AddSeconds(-1).ToString("yyyy-MM-dd HH:mm:ss");
                        rtn.end_create = endTime.ToString("yyyy-MM-dd HH:mm:ss");
                        datetime = rtn.start_create;
                    }
                    else
                    {
                        rtn.in_begin_time = lastTime.AddSeconds(-1).ToString("yyyy-MM-dd HH:mm:ss");
                        rtn.in_end_time = endTime.ToString("yyyy-MM-dd HH:mm:ss");
                        datetime = rtn.in_begin_time;
                    }
                }
                else rtn.code = code;
                rtn.page_size = PageSize;
                rtn.receive = ReturnType;
                // Sends cancel as 0 with every request.
                rtn.cancel = 0;//不取回
                //获取出货单
                foreach (string ware in ecware)
                {
                    // Returns are filtered by the receiving warehouse, which is a different field
                    // from the one used for shipments.
                    rtn.warehousein_code = ware;
                    for (int i = 1; i <= PageMax; i++)
                    {
                        rtn.page_no = i;
                        gy_returns rtns = null;
                        try
                        {
                            rtns = PostHttp<gy_returns>(rtn);
                        }
                        catch (Exception ex)
                        {
                            Logger("获取退货单", "调用管易 " + datetime + " 第" + i + "页 " + ex.Message);
                            continue;
                        }
                        if (rtns.tradeReturns == null)
                        {
                            // The log line includes the response's error text, which helps explain
                            // why the list is missing.
                            Logger("获取退货单", ware + " 仓库有异常" + rtns.errorDesc);
                            break;
                        }
                        if (rtns.tradeReturns.Length > 0)
                        {
                            //更新数据库
                            DB.ExecuteNonQuery("ECReturn_Get", CID, rtns.ToString());
                            Logger("获取退货单", ware + " 仓库 " + rtns.tradeReturns.Length + "条");
                        }
                        if (rtns.tradeReturns.Length < rtn.page_size) break;
                    }
                }
                if (ecapi != null)
                {
                    for (int i = 1; i <= 100; i++)
                    {
                        int id = 0;
                        try
                        {
                            // Returns have their own queue, but they are sent to the secondary
                            // provider through the same ECAPI_SETRETAIL procedure as shipments.
                            DataSet ds = DB.ExecuteTransMT("ECReturn_GETID", 2, CID);
                            if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                            {
                                break;
                            }
                            id = Func.ConvertInt(ds.Tables[0].Rows[0][0]);
                            ecapi.ExecuteNonQuery("ECAPI_SETRETAIL", Func.GetXml(ds));
                            DB.ExecuteNonQueryStr("update ecreturn set status=4 where id=:1", id);
                        }
                        catch (Exception ex)
                        {
                            DB.ExecuteNonQueryStr("update ecreturn set status=8, errmsg=substr(:1,1,200) where id=:2", ex.Message, id);
                        }
            }
        }
    }
    catch (Exception ex)
    {
        Logger("获取退货单", (code != null ? "代码：" + code : "") + ex.Message);
    }
}
#endregion

#region 自动日志
/// <summary>
/// Writes one system-log row for this company. The masterid parameter carries free message text,
/// and the machine name is added to it.
/// </summary>
public void Logger(string action, string masterid)
{
    DB.ExecuteNonQuery("syslog_add", CID, 842, action, masterid, Func.MachineName);
}
#endregion
#region 通讯
/// <summary>
/// 发送请求(专用)
/// </summary>
public T PostHttp<T>(object value)
{
    // Uses the throwing form, so any response the remote side rejects raises an exception instead
    // of being returned.
    return PostHttp<T>(value, true);
}
public T PostHttp<T>(object value, bool isThrow)
{
    // A string is assumed to be JSON already; any other value is serialized to compact JSON.
    string body = value is string ? value.ToString() : Newtonsoft.Json.JsonConvert.SerializeObject(value, Newtonsoft.Json.Formatting.None);
    // Removes escaped CR and LF sequences, then renames every "Operator" in the body to
    // "operator". This also changes that word inside any text values.
    body = body.Replace(@"\u000d", "").Replace(@"\u000a", "").Replace("Operator", "operator");
    string sign = gy_sign(body);
    // The signature is computed over the body without the sign field, then added as the last
    // field. For example, {"a":1} becomes {"a":1,"sign":"…"}.
    body = body.TrimEnd('}') + "," + "\"sign\":\"" + sign + "\"}";
    body = PostHttp(body);
    //判断是否请求成功
    gy_baseout rtn = Newtonsoft.Json.JsonConvert.DeserializeObject<gy_baseout>(body);
    // The reply is read twice: first as the base result to check success, then as T. With isThrow
    // false, a failed reply is still returned as T.
    if (!rtn.success && isThrow) Func.ThrowExp(rtn.errorDesc + "：" + rtn.subErrorDesc);
    return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(body);
}
public string PostHttp(string body)
{
    //发送请求数据到服务
    HttpWebRequest req = (HttpWebRequest)WebRequest.Create(URL);
    req.ContentType = "application/json";
    req.Method = "POST";
    // The timeout is 20000 milliseconds, which is 20 seconds. Timeouts and HTTP errors come up
    // from GetResponse as exceptions.
    req.Timeout = 20000;
    byte[] data = Encoding.UTF8.GetBytes(body);
    req.ContentLength = data.Length;
    // The body is sent as UTF-8, and ContentLength is set from the encoded byte count rather than
    // the string length.
    using (Stream reqStream = req.GetRequestStream()) reqStream.Write(data, 0, data.Length);
    using (HttpWebResponse rsp = (HttpWebResponse)req.GetResponse())
    using (StreamReader read = new StreamReader(rsp.GetResponseStream()))
    {
        string response = read.ReadToEnd();
        rsp.Close();
        read.Close();
        req.Abort();
        rsp.Close();
        return response;
    }
}
/// <summary>
/// 管易接口签名
/// </summary>
public string gy_sign(string json)
{
    // The signature input is the app secret, then the JSON, then the secret again. Any change to
    // the body after signing would no longer match the signature.
    StringBuilder sb = new StringBuilder();
    sb.Append(AppSecret);
    sb.Append(json);
    sb.Append(AppSecret);
    return GetMd5(sb.ToString());
}
private string GetMd5(string input)
{
    MD5 md5 = MD5.Create();
    byte[] bytes = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
    StringBuilder sb = new StringBuilder();
    for (int i = 0; i < bytes.Length; i++)
    {
        // "X2" writes each of the 16 MD5 bytes as two uppercase hex digits, giving a 32-character
        // string.
        sb.Append(bytes[i].ToString("X2"));
    }
    return sb.ToString().ToUpper();
}
#endregion

#region 自动下载订单
/// <summary>
/// 下载发货单
/// </summary>
public static void GetRetail(int cid, DateTime last, int autoId, IDataProvider db)
{
    // Each scheduled run builds a fresh helper, so settings and warehouse lists are reloaded from
    // the database every time.
    ECHelper ec = new ECHelper(cid, db);
    // The window runs from last to one hour after now, and the empty code selects a window query.
    ec.GetRetail(last, DateTime.Now.AddHours(1), "");
}
/// <summary>
/// 下载虚拟订单
/// </summary>
public static void GetOrder(int cid, DateTime last, int autoId, IDataProvider db)
{
    ECHelper ec = new ECHelper(cid, db);
    // Runs an order download over the same window, last to one hour after now.
    ec.GetOrder(last, DateTime.Now.AddHours(1), "");
}
/// <summary>
/// 下载退货单(指定类型)
/// </summary>
public static void GetReturn(int cid, DateTime last, int autoId, IDataProvider db)
{
    ECHelper ec = new ECHelper(cid, db);
    // Runs a return download over the same window.
    ec.GetReturn(last, DateTime.Now.AddHours(1), "");
}
#endregion
#region 自动上传资料
/// <summary>
/// 上传商品资料
/// </summary>
public static void SetStyle(int cid, DateTime last, int autoId, IDataProvider db)
{
    ECHelper ec = new ECHelper(cid, db);
    // Runs the product upload over the same window. The download step uses the window only when
    // the secondary provider is configured.
    ec.SetStyle(last, DateTime.Now.AddHours(1), "");
}
/// <summary>
/// 上传库存变更
/// </summary>
public static void SetAdj(int cid, DateTime last, int autoId, IDataProvider db)
{
    ECHelper ec = new ECHelper(cid, db);
    // Runs the adjustment download and upload over the same window.
    ec.SetAdj(last, DateTime.Now.AddHours(1), "");
}
/// <summary>
/// 上传库存
/// </summary>
public static void SetAdjPand(int cid, DateTime last, int autoId, IDataProvider db)
{
    ECHelper ec = new ECHelper(cid, db);
    // Runs the stock-count download and upload for all stores, because the empty store selects
    // every store.
    ec.SetAdjPand(last, DateTime.Now.AddHours(1), "");
}
/// <summary>
/// 上传发货单
/// </summary>
public static void SetRetailUp(int cid, DateTime last, int autoId, IDataProvider db)
{
    ECHelper ec = new ECHelper(cid, db);
    // Has no time window; it drains the pending shipment and return queues.
    ec.SetRetailUp("");
}
#endregion

    }
}
