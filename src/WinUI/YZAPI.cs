/*
 * A WinForms tester and a set of static helpers that send JSON requests to a remote member,
 * voucher, stored-value card and order gateway. On the form, the operator picks a scene from
 * cbMain, edits a JSON body in rtRequest and posts it; doRequest logs every step into sb, and that
 * log is shown in rtResponse. The static methods build request bodies from database rows and pass
 * them to PostYZ. PostYZ either forwards the call through an HttpProvider, or finds appid, url and
 * key for a login token, signs the request and posts it itself. UploadYZ is the settlement entry
 * point: it settles each payment line of a retail document, then uploads the document as a sale or
 * a refund, and Success judges every reply.
 */
using Normetro.Frame.Common;
using LitJson;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace Normetro.Frame.WinUI {
    public partial class YZAPI : FormBase {


        /// <summary>
        /// Refund header template. {0} is outBizNo, {1} is outTid, {2} is refundFee and {3} is
        /// requestId. Doubled braces become literal braces under string.Format. The single quotes
        /// are turned into double quotes before formatting.
        /// </summary>
        const string JSRET = @"{{
    'fullRefundTag': false,
    'outBizNo': '{0}',
    'outTid': '{1}',
    'refundFee': {2},
    'requestId': '{3}',
'desc': '退货'
}}";

        /// <summary>
        /// Refund line template, filled positionally from a row's ItemArray, so the columns must
        /// come in the order refundOutOid, refundItemNum, refundFee.
        /// </summary>
        const string JSRETDT = @"{{
    'refundOutOid': '{0}',
    'refundItemNum': {1},    
    'refundFee': {2}
}}";

        /// <summary>
        /// Sale line template, also filled positionally from ItemArray, so the item rows need at
        /// least seven columns in this order; fewer columns make string.Format throw.
        /// </summary>
        const string JSRETAILDT = @"{{
      'outOid': '{0}',
      'itemNo': '{1}',
      'skuNo': '{2}',
      'title': '{3}',
      'price': '{4}',
      'discountPrice': '{5}',
      'num': {6}
    }}";


        /// <summary>
        /// Sale header template. {2} fills both payTime and created, and {4} fills all three
        /// payment fields. {5} and {6} are left unquoted so that the cent amounts computed in
        /// UploadYZ stay JSON numbers.
        /// </summary>
        const string JSRETAIL = @"{{
  'buyerInfo': {{
    'outOpenId': '{0}'
  }},
  'remarkInfo': {{
    'tradeMemo': '',
    'buyerMessage': ''
  }},
  'promotions': {{}},
  'openSource': {{
    'tradeChannel': {{
      'commonChannel': 'POS'
    }},
    'tradeMark': 'POS'
  }},
  'orderInfo': {{
    'outTid': '{1}',
    'status': 'SUCCESS',
    'payTime': {2},
    'created': {2}
  }},
  'orderExtra': {{
    'bizIdentity': 'CRM'
  }},
  'sellerInfo': {{
    'outStoreId': '{3}'
  }},
  'payInfo': {{
    'realPayment': '{4}',
    'totalFee': '{4}',
    'payment': '{4}',
    'postFee': '0',
    'deductionRealPay': {5},
    'deductionPay': {6}
  }},
  'crmExtension': {{
    'isHistoryOrder': 0
  }}
}}";

        /// <summary>
        /// Defaults that the constructor replaces with the yzapi row for CID; baseUrl is a format
        /// string whose {0} takes the scene name.
        /// </summary>
        string appId = "YOUR_APP_ID";
        string baseUrl = "https://gateway.example/open/gateway/{0}/v1";
        string privateKey = "";

        /// <summary>
        /// initData must run before initComBox because the combo binds itemDict. The yzapi check
        /// then ensures that the row read at the end exists.
        /// </summary>
        public YZAPI() {
            InitializeComponent();

            initData();

            initComBox();

            // A missing row for this CID is inserted with only id and cid, so the fields read
            // below can be empty until the settings entry fills them.
            DataTable dt0 = DB.ExecuteDataTableStr("select * from yzapi where cid=:1", new object[] { CID });
            if (dt0.Rows.Count == 0) {
                DB.ExecuteNonQueryStr("insert into yzapi(id,cid) values(get_seq('yzapi'),:1)", new object[] { CID });
            }
            DataRow dr0 = DB.ExecuteDataRowStr("select * from yzapi where cid=:1", new object[] { CID });
            appId = dr0["appId"].ToString();
            baseUrl = dr0["url"].ToString();
            privateKey = dr0["pkey"].ToString();
        }



        /// <summary>
        /// Binding a Dictionary through BindingSource exposes KeyValuePair items: the Chinese label
        /// (Key) is displayed and the scene code (Value) becomes SelectedValue.
        /// </summary>
        private void initComBox() {

            cbMain.DataSource = new BindingSource(itemDict, null);
            cbMain.DisplayMember = "Key";
            cbMain.ValueMember = "Value";
        }


        /// <summary>
        /// Index 0 is the settings entry, the first pair added in initData. The three input boxes
        /// are chained, so cancelling one keeps the values already saved and skips the rest. Saved
        /// values reach the appId, baseUrl and privateKey fields only when the constructor runs
        /// again.
        /// </summary>
        private void btnGo_Click(object sender, EventArgs e) {
            try {
                if (cbMain.SelectedIndex == 0) {
                    DataRow dr0 = DB.ExecuteDataRowStr("select * from yzapi where cid=:1", new object[] { CID });
                    var txt = new InputBox();
                    txt.Label = "设置有赞接口APPID";
                    txt.Value = dr0["appid"].ToString();
                    if (txt.Open()) {
                        DB.ExecuteNonQueryStr("update yzapi set appid=:1 where cid=:2", new object[] { txt.Value, CID });
                        txt = new InputBox();
                        txt.Label = "设置有赞接口地址";
                        txt.Value = dr0["url"].ToString();
                        if (txt.Open()) {
                            DB.ExecuteNonQueryStr("update yzapi set url=:1 where cid=:2", new object[] { txt.Value, CID });
                            txt = new InputBox();
                            txt.Label = "设置有赞接口秘钥";
                            txt.Value = dr0["pkey"].ToString();
                            if (txt.Open()) {
                                DB.ExecuteNonQueryStr("update yzapi set pkey=:1 where cid=:2", new object[] { txt.Value, CID });
                            }
                        }
                    }
                }
                else {
                    // The display text serves as the log description, and the scene code picks the
                    // URL and the fallback body.
                    string method = cbMain.Text;
                    var code = cbMain.SelectedValue as string;
                    string json = rtRequest.Text;
                    // An empty request box falls back to the stored sample body. If none exists,
                    // parsing fails and the exception ends in ShowWarning.
                    if (string.IsNullOrEmpty(json)) jsonMap.TryGetValue(code, out json);
                    string result = doRequest(code, json, method);

                    // doRequest rebuilt sb for this call, so the box shows the whole step log for
                    // this request rather than only the raw result.
                    rtResponse.Text = sb.ToString();
                }
            } catch (Exception ex) {
                ShowWarning(ex);
            }
        }

        /// <summary>
        /// The settings entry also has a string value (""), but jsonMap has no key for it, so
        /// showParams clears the request box.
        /// </summary>
        private void cbMain_SelectedIndexChanged(object sender, EventArgs e) {
            object value = cbMain.SelectedValue;
            if (value is string) {
                showParams(value as string);
            }
        }

        /// <summary>
        /// Parsing and re-serialising reindents the sample body; any failure, including a missing
        /// template, leaves the box empty.
        /// </summary>
        private void showParams(string name) {
            try {
                string json;
                jsonMap.TryGetValue(name, out json);
                JObject obj = JObject.Parse(json);
                rtRequest.Text = obj.ToString();
            } catch (Exception) {
                rtRequest.Text = "";
            }
        }

        /// <summary>
        /// Shared log buffer, replaced at the start of each doRequest, so it holds only the latest
        /// request's trace.
        /// </summary>
        StringBuilder sb = new StringBuilder();

        /// <summary>
        /// Maps the label shown in the combo to the scene code used in the URL and in jsonMap; the
        /// settings entry maps to "".
        /// </summary>
        Dictionary<string, string> itemDict = new Dictionary<string, string>();


        /// <summary>
        /// Maps scene code to a sample body; keys must match the values in itemDict for showParams
        /// and the fallback to find them.
        /// </summary>
        Dictionary<string, string> jsonMap = new Dictionary<string, string>();

        /// <summary>
        /// Labels and samples are added only once, from the constructor; a second call would throw
        /// on duplicate keys.
        /// </summary>
        private void initData() {
            itemDict.Add("接口参数设置", "");
            itemDict.Add("会员查询", "MemberReverseQueryRest");
            itemDict.Add("查询会员码", "MemberReverseDecodeRest");
            itemDict.Add("查询买家优惠券列表", "VoucherReverseQueryListRest");
            itemDict.Add("查询该张优惠券的优惠详情", "VoucherReverseQueryDiscountRest");
            itemDict.Add("优惠券冻结", "VoucherReverseFrozenRest");
            itemDict.Add("优惠券解冻", "VoucherReverseUnFrozenRest");
            itemDict.Add("优惠券预核销", "VoucherReversePreVerifyRest");
            itemDict.Add("优惠券退券", "VoucherReverseVerifyRefundRest");
            itemDict.Add("储值卡信息查询", "ValueCardReverseQueryRest");
            itemDict.Add("储值卡支付", "ValueCardReversePayRest");
            itemDict.Add("储值卡支付结果查询", "ValueCardReversePayQueryRest");
            itemDict.Add("储值卡退款", "ValueCardReverseRefundRest");
            itemDict.Add("储值卡退款结果查询", "ValueCardReverseRefundQueryRest");
            itemDict.Add("导购档案更新（含新建）", "OuterGuideInfoUpdateRest");
            itemDict.Add("创建外部订单", "OutOrderCreateRest");
            itemDict.Add("外部订单退货", "OutOrderRefundRest");

            jsonMap.Add("MemberReverseQueryRest", @"{
       ""mobile"":""13800000001""
    }");
            jsonMap.Add("MemberReverseDecodeRest", @"{
        ""keyword"":""N097572247361112735950444627897887""
    }");
            jsonMap.Add("VoucherReverseQueryListRest", @"{
        ""mobile"":""13800000001"",
        ""outStoreCode"":""MK001"",
        ""status"":0
    }");
            jsonMap.Add("VoucherReverseQueryDiscountRest", @"    {
        ""orderItemList"":[{
        	""itemId"":""test1"",
        	""orderItemId"":""1"",
        	""price"":3100,
        	""num"":1,
        	""skuNo"":""test1"",
        	""promotionalPrice"":0
        }],
        ""outStoreCode"":""MK001"",
        ""mobile"":""13800000002"",
        ""couponNo"":""12762849487"",
        ""orderNo"":""test230807001""
        }");
            jsonMap.Add("VoucherReverseFrozenRest", @"{
        ""orderItemList"":[{
        	""itemId"":""test1"",
        	""orderItemId"":""1"",
        	""price"":3100,
        	""num"":1,
        	""skuNo"":""test1"",
        	""promotionalPrice"":0
        }],
        ""outStoreCode"":""MK001"",
        ""mobile"":""13800000002"",
        ""couponNo"":""12762849487"",
        ""orderNo"":""test230807002""
        }");
            jsonMap.Add("VoucherReverseUnFrozenRest", @"{
        ""outStoreCode"":""MK001"",
        ""mobile"":""13800000002"",
        ""couponNo"":""12762849487"",
        ""orderNo"":""test230807001""
    }");
            jsonMap.Add("VoucherReversePreVerifyRest", @"{
        ""outStoreCode"":""MK001"",
        ""mobile"":""13800000002"",
        ""couponNo"":""12762849487"",
        ""orderNo"":""test230807002""
    }");
            jsonMap.Add("VoucherReverseVerifyRefundRest", @"{
  ""couponNo"": ""ZAN551328585448"",
  ""orderNo"": ""test230818004""
}");
            jsonMap.Add("ValueCardReverseQueryRest", @" {
       ""outOpenId"":""13800000004"",
       ""mobile"":""13800000003"",
       ""cardNo"":""310204216199441""
    }");
            jsonMap.Add("ValueCardReversePayRest", @"{
        ""mobile"": ""13800000003"",
        ""cardNos"": [
            ""310204216199441""
        ],
        ""amount"": 1,
        ""goodsName"": ""TestBuyer"",
        ""payRequestNo"": ""TEST23081516100001"",
        ""payMode"": 1,
        ""remark"": ""TestBuyer"",
        ""operator"":""Tester""
    }");
            jsonMap.Add("ValueCardReversePayQueryRest", @"{
        ""payRequestNo"": ""TEST23081516100001""
    }");
            jsonMap.Add("ValueCardReverseRefundRest", @"{
        ""operator"": ""Tester"",
        ""refundRequestNo"": ""Refund23081600001"",
        ""amount"": 1,
        ""payRequestNo"": ""TEST23081516100001"",
        ""remark"": ""TestBuyer""
    }");
            jsonMap.Add("ValueCardReverseRefundQueryRest", @"{
		""refundRequestNo"": ""Refund23081600001""
    }");
            jsonMap.Add("OuterGuideInfoUpdateRest", @"{
		""outStoreId"": ""MK001"",
		""outOpenId"": ""guide-test-002"",
		""mobile"": ""15000000001"",
		""nickName"": ""Tester"",
		""status"": ""enable""
    }");
            // payTime and created are in milliseconds since the Unix epoch, the same form GetTS
            // produces for real uploads.
            jsonMap.Add("OutOrderCreateRest", @"{
        ""buyerInfo"": {
            ""outOpenId"": ""13800000002""
        },
        ""remarkInfo"": {
            ""tradeMemo"": """",
            ""buyerMessage"": """"
        },
        ""promotions"": {},
        ""openSource"": {
            ""tradeChannel"": {
                ""commonChannel"": ""POS""
            },
            ""tradeMark"": ""POS""
        },
        ""orderInfo"": {
            ""outTid"": ""test230814001"",
            ""status"": ""SUCCESS"",
            ""payTime"": 1692242411882,
            ""created"": 1692242411882
        },
        ""subOrders"": [{
            ""outOid"": ""1"",
            ""itemNo"": ""test1"",
            ""skuNo"": ""test1"",
            ""title"": ""测试商品"",
            ""price"": ""31"",
            ""discountPrice"": ""31"",
            ""num"": 1
        }],
        ""orderExtra"": {
            ""bizIdentity"": ""CRM""
        },
        ""sellerInfo"": {
            ""outStoreId"": ""MK002""
        },
        ""payInfo"": {
            ""realPayment"": ""31"",
            ""totalFee"": ""31"",
            ""payment"": ""31"",
            ""postFee"": ""0"",
            ""deductionRealPay"": 3100,
            ""deductionPay"": 0
        },
        ""crmExtension"": {
            ""isHistoryOrder"": 0
        }
    }");
            jsonMap.Add("OutOrderRefundRest", @"{
    ""appId"": ""YOUR_APP_ID"",
    ""fullRefundTag"": false,
    ""outBizNo"": ""refund230809001"",
    ""outTid"": ""test230808001"",
    ""refundFee"": 3100,
    ""refundItems"": [{
        ""refundItemNum"": 1,
        ""refundOutOid"": ""1"",
        ""refundFee"": 3100
    }],
    ""rootKdtId"": 0
}");
        }



        /// <summary>
        /// Every log line goes both to the on-screen buffer and to the debugger output.
        /// </summary>
        void print(string msg) {
            sb.AppendLine(msg);
            Debug.WriteLine(msg);
        }


        /// <summary>
        /// JObject.FromObject accepts object-shaped values only, so a reply that parses to an array
        /// or a scalar throws here.
        /// </summary>
        void printJson(object json) {
            string str = JObject.FromObject(json).ToString();
            print(str);
        }

        void printHeaders(WebHeaderCollection headers) {
            var json = new JObject();
            printJson(json);
        }

        /// <summary>
        /// Invalid JSON in the request box throws before any log line is written, because
        /// deserialising happens first.
        /// </summary>
        string doRequest(string scene, string json, string desc = "") {
            return doRequest(scene, Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(json), desc);
        }

        /// <summary>
        /// The URL built here is only logged; PostYZ reads its own URL from the database. PostYZ
        /// gets a null token, so it throws unless DB is an HttpProvider. The raw reply is logged
        /// before JObject.Parse, so a non-object reply still shows its text before the error.
        /// </summary>
        string doRequest(string scene, JObject json, string desc = "") {
            sb = new StringBuilder();

            string url = string.Format(baseUrl, scene);
            if (!string.IsNullOrEmpty(desc)) {
                print("\n==========desc=============\n");
                print(desc);
            }
            print("\n===========url=============\n");
            print(url);
            print("\n==========params===========\n");
            printJson(json);

            string result = PostYZ(DB, Newtonsoft.Json.JsonConvert.SerializeObject(json), scene, null).ToJson();
            print("\n=======raw response========\n");
            print(result);
            print("\n==========response=========\n");
            printJson(JObject.Parse(result));
            if (!string.IsNullOrEmpty(desc))
                print(desc);
            print("\n===========done============\n");

            return result;
        }

        /// <summary>
        /// Runs apos_getdt for the document. When giftamt is given, a constant-expression column
        /// itemPreferentialValue is added. skuId, num, price and promotionalPrice are dropped if
        /// present, so each voucher's item list carries fewer fields than GetRetailDt's.
        /// </summary>
        public static LitJson.JsonData GetRetailDtGift(IDataProvider db, string id, string giftamt) {
            var retdt = new LitJson.JsonData();
            var dbdt = db.ExecuteDataTable("apos_getdt", new object[] { id });
            if (!Func.IsNull(giftamt)) dbdt.Columns.Add("itemPreferentialValue", typeof(string), giftamt);
            string[] rems = new string[] { "skuId", "num", "price", "promotionalPrice" };
            foreach (string x in rems) {
                if (dbdt.Columns.Contains(x)) dbdt.Columns.Remove(x);
            }
            retdt = Func.DT2JSON(dbdt, true, false);
            return retdt;
        }
        /// <summary>
        /// isExg adds a useExchangeCoupon column whose expression is "true", so every item row
        /// carries useExchangeCoupon = true.
        /// </summary>
        public static LitJson.JsonData GetRetailDt(IDataProvider db, string id, bool isExg = false) {
            var retdt = new LitJson.JsonData();
            var dbdt = db.ExecuteDataTable("apos_getdt", new object[] { id });
            if (isExg) dbdt.Columns.Add("useExchangeCoupon", typeof(bool), "true");
            retdt = Func.DT2JSON(dbdt, true, false);
            return retdt;
        }

        /// <summary>
        /// Builds one voucher entry per comma-separated coupon number, each with the same item
        /// list, and checks them together against the discount scene. Nothing is returned on
        /// success; a failure passes the remote message to Func.ThrowExp.
        /// </summary>
        public static void CheckGifts(IDataProvider db, string id, string nos, string token = null) {
            var row = db.ExecuteDataRowStr("select c.store, b.mobil, a.masterid, a.famount, a.qty from tmpretail a, defvip b, defstore c where a.id=:1 and a.vipid=b.id and a.storeid=c.id", id);
            string store = row["store"].ToString();
            var root = JsonMapper.ToObject("{\"outStoreCode\":\"" + store + "\", \"mobile\":\"" + row["mobil"] + "\", \"orderNo\":\"" + row["masterid"] + "\"}");

            var gifts = new JsonData();
            gifts.SetJsonType(JsonType.Array);
            foreach (string no in nos.Split(',')) {
                var gift = new JsonData();
                gift["couponNo"] = no;
                gift["orderItemList"] = GetRetailDtGift(db, id, "");
                gifts.Add(gift);
            }
            root["voucherGoodsPreferentialInfoList"] = gifts;
            root["orderItemList"] = GetRetailDt(db, id);

            var vipout = PostYZ(db, root.ToJson(), "VoucherReverseQueryDiscountRest", token);
            if (!Success(vipout)) Func.ThrowExp("无效：" + vipout["message"].ToString());
        }
        /// <summary>
        /// For type "3", the document must hold exactly one unit and the store code is replaced by
        /// "0000". The result is either a reason or error text, or "有效：可抵扣 " followed by the
        /// comma-separated fields discount, coupon number, discount and maxDiscount.
        /// </summary>
        public static string CheckGift(IDataProvider db, string id, string no, string type, string token = null) {
            var row = db.ExecuteDataRowStr("select c.store, b.mobil, a.masterid, a.famount, a.qty from tmpretail a, defvip b, defstore c where a.id=:1 and a.vipid=b.id and a.storeid=c.id", id);
            if (type == "3" && Func.ConvertInt(row["qty"]) != 1) return "使用兑换券的单据只能有一件兑换商品";
            string store = type == "3" ? "0000" : row["store"].ToString();
            var root = JsonMapper.ToObject("{\"outStoreCode\":\"" + store + "\", \"mobile\":\"" + row["mobil"] + "\", \"couponNo\":\"" + no + "\", \"orderNo\":\"" + row["masterid"] + "\"}");
            root["orderItemList"] = GetRetailDt(db, id, type == "3");

            var vipout = PostYZ(db, root.ToJson(), "VoucherReverseQueryDiscountRest", token);
            if (Success(vipout)) {
                var data = vipout["data"];
                // available is compared as lowercase text, so any value other than "false" counts
                // as usable.
                if (data["available"].ToString().ToLower().Equals("false")) return data["reason"].ToString();
                decimal amount = Func.ConvertMoney(row["famount"]);
                decimal disc = Func.ConvertMoney(data["voucherValue"].ToString());
                string modeType = data["preferentialMode"].ToString();
                // Mode 2 is a percentage: with famount 100 and voucherValue 85, disc = 100 -
                // 100*85/100 = 15. Mode 1 converts cents, so 500 becomes 5. Mode 3 covers the
                // whole amount. Any other mode keeps voucherValue unchanged.
                switch (modeType) {
                    case "2":
                        disc = Func.Round(amount - amount * disc / 100, 2);
                        break;
                    case "1":
                        disc /= 100;
                        break;
                    case "3":
                        disc = amount;
                        break;
                }
                return "有效：可抵扣 " + disc + "," + no + "," + disc + "," + data["maxDiscount"].ToString();
            }
            else return vipout["message"].ToString();
        }

        /// <summary>
        /// Only vouchers with status 1 are requested. Keys are "couponNo,mode" so that GiftPay can
        /// recover each coupon's mode. A failed query returns an empty dictionary. A repeated key
        /// makes Add throw.
        /// </summary>
        public static Dictionary<string, string> GetGifts(IDataProvider db, string mobil, string token = null) {
            var gifts = new Dictionary<string, string>();
            var giftout = PostYZ(db, "{\"mobile\":\"" + mobil + "\", \"status\":1, \"verifychanneltype\":\"ALL\"}", "VoucherReverseQueryListRest", token);
            if (Success(giftout)) {
                foreach (JsonData item in giftout["data"]["vouchers"]) {
                    string desc = item["title"].ToString();
                    string no = item["couponNo"].ToString();
                    string modeType = item["preferentialMode"].ToString();
                    // Mode 2 shows the raw discount value, and mode 1 shows the face value
                    // converted from cents, for example 2000 as 20.
                    if (modeType == "2")
                        desc = desc + "，折扣：" + item["value"].ToString();
                    else if (modeType == "1")
                        desc = desc + "，面值：" + (Func.ConvertMoney(item["value"].ToString()) / 100);

                    gifts.Add(no + "," + modeType, desc);
                }
            }
            return gifts;
        }

        /// <summary>
        /// Input longer than 13 characters is treated as a dynamic member code and decoded into a
        /// mobile number, plus outOpenId when the reply has one. Shorter input is accepted only
        /// when GetParm2(3955, cid) returns "11"; otherwise the member code is demanded. Returns
        /// the resolved mobile, or the input unchanged.
        /// </summary>
        public static string GetVip(IDataProvider db, string mobil, string cid, string token = null) {
            string vip = mobil;
            string outOpenId = "";
            if (mobil.Length > 13) {
                var dcout = PostYZ(db, "{\"keyword\":\"" + mobil + "\"}", "MemberReverseDecodeRest", token);
                if (Success(dcout)) {
                    vip = dcout["data"]["mobile"].ToString();
                    if (Func.HasJsonVal(dcout["data"], "outOpenId")) outOpenId = Func.ConvertStr(dcout["data"]["outOpenId"]);
                }
                else Func.ThrowExp(dcout["message"].ToString());
            }
            else {
                if (db.ExecuteScalarStr("select GetParm2(3955,:1) s from dual", cid) != "11") Func.ThrowExp("请输入会员动态码");
            }


            // Balance and points are synced only for a value of exactly 11 characters; any other
            // length is returned without touching defvip.
            if (vip.Length == 11) {   // 手机号
                var amtout = PostYZ(db, "{\"mobile\":\"" + vip + "\"}", "ValueCardReverseQueryRest", token);
                if (Success(amtout)) {  // 同步余额
                    var data = amtout["data"]["valueCardReverseQueryDetails"];
                    if (data != null) {
                        // Only the first card is used; a denomination of 12345 cents is stored as
                        // 123.45. The update skips rows that already hold that amount.
                        decimal amt = Func.ConvertMoney(data[0]["denomination"].ToString()) / 100;
                        db.ExecuteNonQueryStr("update defvip set TOTLEAMOUNT=:1 where cid=:2 and mobil=:3 and TOTLEAMOUNT!=:1", amt, cid, vip);
                    }
                }
                // Without a decoded outOpenId, the largest vipno on file for this mobile is used;
                // if that is empty too, the points sync is skipped.
                if (outOpenId.Length == 0) outOpenId = db.ExecuteScalarStr("select max(vipno) from defvip where cid=:1 and mobil=:2", cid, vip);
                if (outOpenId.Length > 0) {
                    var ptout = PostYZ(db, "{\"outOpenId\":\"" + outOpenId + "\"}", "PointReverseQueryRest", token);
                    if (Success(ptout)) {
                        int cnt = Func.ConvertInt(ptout["data"]["yzCurrentAmount"].ToString());
                        db.ExecuteNonQueryStr("update defvip set TOTLECOUNT=:1 where cid=:2 and mobil=:3 and TOTLECOUNT!=:1", cnt, cid, vip);
                    }
                }
            }
            return vip;
        }
        /// <summary>
        /// Pays from the member's first card. The amount is sent in cents, for example 12.5 becomes
        /// 1250.0. masterid becomes payRequestNo, which CardPayRet later quotes as orig. Returns
        /// true only after the pay call succeeds; either failed call hands its message to
        /// Func.ThrowExp.
        /// </summary>
        public static bool CardPay(IDataProvider db, string mobil, decimal amt, string masterid, string opr, string token = null) {
            var cardout = PostYZ(db, "{\"mobile\":\"" + mobil + "\"}", "ValueCardReverseQueryRest", token);
            if (Success(cardout)) {
                var cardNo = cardout["data"]["valueCardReverseQueryDetails"][0]["cardNo"].ToString();
                string json = "{{\"mobile\":\"{0}\",\"cardNos\":\"{1}\",\"amount\":{2},\"goodsName\":\"POS零售\",\"payRequestNo\":\"{3}\",\"operator\":\"{4}\"}}";
                json = string.Format(json, mobil, cardNo, amt * 100, masterid, opr);
                var payout = PostYZ(db, json, "ValueCardReversePayRest", token);
                if (Success(payout)) return true;
                Func.ThrowExp(payout["message"].ToString());
            }
            else Func.ThrowExp(cardout["message"].ToString());

            return false;
        }

        /// <summary>
        /// Refunds against the original payment's request number (orig), using this document's
        /// masterid as refundRequestNo. amt must be positive and is sent in cents.
        /// </summary>
        public static bool CardPayRet(IDataProvider db, string orig, decimal amt, string masterid, string opr, string token = null) {
            string json = "{{\"payRequestNo\":\"{0}\",\"amount\":{1},\"remark\":\"POS退款\",\"refundRequestNo\":\"{2}\",\"operator\":\"{3}\"}}";
            json = string.Format(json, orig, amt * 100, masterid, opr);
            var payout = PostYZ(db, json, "ValueCardReverseRefundRest", token);
            if (Success(payout)) return true;
            Func.ThrowExp(payout["message"].ToString());
            return false;
        }

        /// <summary>
        /// Looks up each coupon's mode in GetGifts. The inner break stops at the first key match,
        /// but the outer loop keeps overwriting type, so the last matched coupon decides it.
        /// Unmatched coupons leave type as "". The coupons are frozen first and pre-verified only
        /// after the freeze succeeds.
        /// </summary>
        public static bool GiftPay(IDataProvider db, string id, string mobil, string docno, string masterid, string store, string token = null) {
            var gifts = GetGifts(db, mobil, token);
            string type = "";
            foreach (string temp in docno.Split(',')) {
                string no = temp;
                foreach (var item in gifts.Keys) {
                    if (item.StartsWith(no + ","))
                    {
                        type = item.Split(',')[1];
                        break;
                    }
                }
            }



            // Type "3" uses store code "0000", as in CheckGift.
            if (type == "3") store = "0000";
            string json = "{{\"mobile\":\"{0}\",\"couponNo\":\"{1}\",\"orderNo\":\"{2}\",\"outStoreCode\":\"{3}\"}}";
            json = string.Format(json, mobil, docno, masterid, store);
            var root = JsonMapper.ToObject(json);
            // Several coupons are allowed only when type is "1". The body is rebuilt without
            // couponNo and lists every coupon with its item list under voucherInfoList.
            if (docno.Contains(","))   // 优惠券
            {
                if (type != "1") Func.ThrowExp("满减券才能叠加");

                json = "{{\"mobile\":\"{0}\",\"orderNo\":\"{1}\",\"outStoreCode\":\"{2}\"}}";
                json = string.Format(json, mobil, masterid, store);
                root = JsonMapper.ToObject(json);

                var giftList = new JsonData();
                giftList.SetJsonType(JsonType.Array);
                foreach (string temp in docno.Split(',')) {
                    string no = temp;
                    var gift = new JsonData();
                    gift["couponNo"] = no;
                    gift["orderItemList"] = GetRetailDtGift(db, id, "");
                    giftList.Add(gift);
                }
                root["voucherInfoList"] = giftList;
                // The pre-verify body is captured here, so it carries voucherInfoList but neither
                // voucherGoodsPreferentialInfoList nor orderItemList; only the freeze body gets
                // those.
                json = root.ToJson();
                root["voucherGoodsPreferentialInfoList"] = giftList;
            }

            // For a single coupon, json was built before this line, so pre-verify sends just
            // mobile, coupon, order number and store, while freeze also gets the items.
            root["orderItemList"] = GetRetailDt(db, id, type == "3");
            var itemout = PostYZ(db, root.ToJson(), "VoucherReverseFrozenRest", token);
            if (Success(itemout)) {
                itemout = PostYZ(db, json, "VoucherReversePreVerifyRest", token);
                if (Success(itemout)) return true;
                Func.ThrowExp(itemout["message"].ToString());
            }
            else Func.ThrowExp(itemout["message"].ToString());
            return false;
        }

        /// <summary>
        /// Reverses a coupon's verification, identified by the coupon number and this document's
        /// masterid.
        /// </summary>
        public static bool GiftPayRet(IDataProvider db, string id, string docno, string masterid, string token = null) {
            string json = "{{\"couponNo\":\"{0}\",\"orderNo\":\"{1}\"}}";
            json = string.Format(json, docno, masterid);
            var giftout = PostYZ(db, json, "VoucherReverseVerifyRefundRest", token);
            if (Success(giftout)) return true;
            Func.ThrowExp(giftout["message"].ToString());
            return false;
        }

        /// <summary>
        /// jsout.scale holds the rounding amount, optionally followed by a status, for example
        /// "0.3" or "0.3,x". Payments are stored through apos_addpay before settlement and upload,
        /// and tmpretail_submit runs last. Errors while settling payments are raised outside the
        /// inner try block and propagate, skipping the submit; upload errors are only logged.
        /// </summary>
        public static void UploadYZ(IDataProvider db, XmlDocument xml, JsonOut jsout) {
            string id = Func.GetXmlStr(xml, "id");
            string token = Func.GetXmlStr(xml, "token");
            string[] fs = Func.Split(jsout.scale);
            decimal fmaling = Func.ConvertMoney(fs[0]);
            string status = fs.Length > 1 ? fs[1] : "";
            db.ExecuteNonQuery("apos_addpay", xml, fmaling, status);
            UploadYZ(db, id, token);
            db.ExecuteNonQuery("tmpretail_submit", id, "");
        }

        /// <summary>
        /// The sign of cnt picks the scene: -50 sends 50 to PointReverseDecreaseRest, and 50 sends
        /// it to PointReverseIncreaseRest. The amount goes out as a quoted string.
        /// </summary>
        public static bool JFPay(IDataProvider db, string vipno, decimal cnt, string masterid, string opr, string token = null) {
            string json = "{{\"outOpenId\":\"{0}\",\"amount\":\"{1}\",\"bizValue\":\"{2}\",\"remark\":\"POS零售\",\"operateTime\":\"{3}\",\"operatorName\":\"{4}\"}}";
            json = string.Format(json, vipno, Math.Abs(cnt), masterid, GetTS(), opr);
            var payout = PostYZ(db, json, cnt > 0 ? "PointReverseIncreaseRest" : "PointReverseDecreaseRest", token);
            if (Success(payout)) return true;
            Func.ThrowExp(payout["message"].ToString());
            return false;
        }

        /// <summary>
        /// apos_uploadyz returns three tables: the header row (table 0), item rows in template
        /// column order (table 1) and payment rows (table 2). Each payment line is settled first,
        /// and then the document is uploaded.
        /// </summary>
        public static void UploadYZ(IDataProvider db, string id, string token = null) {
            DataSet ds = db.ExecuteDataSetMT("apos_uploadyz", 3, id);
            DataRow dr = ds.Tables[0].Rows[0];
            string vipno = Func.ConvertStr(dr["vipno"]);
            string mobil = Func.ConvertStr(dr["mobil"]);
            string masterid = dr["masterid"].ToString();
            string store = dr["store"].ToString();
            string orig = dr["orig"].ToString();
            string opr = dr["username"].ToString();
            decimal amt = Func.ConvertMoney(dr["famount"]);
            // 支付
            decimal amt0 = 0m;
            foreach (DataRow ldr in ds.Tables[2].Rows) {
                decimal amt1 = Func.ConvertMoney(ldr["amount"]);
                int type = Func.ConvertInt(ldr["paytype"]);
                string docno = Func.ConvertStr(ldr["docno"]);
                decimal cnt = Func.ConvertMoney(ldr["cnt"]);

                // amt0 sums every payment line, whatever its type, and feeds the deduction fields
                // below.
                amt0 += amt1;
                // Paytype 60 with a positive amount pays by card and with a negative one refunds
                // by card. Type 61 does the same with coupons, and type 62 moves points whenever
                // cnt is nonzero.
                if (type == 60 && amt1 != 0) {
                    if (amt1 > 0) CardPay(db, mobil, amt1, masterid, opr, token);
                    else CardPayRet(db, orig, -amt1, masterid, opr, token);
                } else if (type == 61) {
                    if (amt1 > 0) GiftPay(db, id, mobil, docno, masterid, store, token);
                    else GiftPayRet(db, id, docno, masterid, token);
                } else if (type == 62 && cnt != 0) {
                    JFPay(db, vipno, cnt, masterid, opr, token);
                }
            }

            // 上传
            try {
                var postout = new JsonData();
                string json;
                JsonData root;
                // A positive total is uploaded as a sale. With amt 100 and amt0 30,
                // deductionRealPay is (100-30)*100 = 7000, deductionPay is 3000, and the three
                // payment fields read 100.
                if (amt > 0)   // 补差 退货先上传才方便
                {
                    json = JSRETAIL.Replace("'", "\"");
                    json = string.Format(json, vipno, masterid, GetTS(), store, amt, (amt - amt0) * 100, amt0 * 100);
                    root = JsonMapper.ToObject(json);
                    var items = new JsonData();
                    items.SetJsonType(JsonType.Array);
                    foreach (DataRow item in ds.Tables[1].Rows) {
                        items.Add(JsonMapper.ToObject(string.Format(JSRETAILDT.Replace("'", "\""), item.ItemArray)));
                    }
                    root["subOrders"] = items;
                    postout = PostYZ(db, root.ToJson(), "OutOrderCreateRest", token);
                    if (!Success(postout)) Func.ThrowExp("零售单 " + postout["message"]);
                }
                else {
                    json = JSRET.Replace("'", "\"");
                    // A zero or negative total goes to the refund branch; amt -25 gives refundFee
                    // 2500, and requestId is the current timestamp.
                    json = string.Format(json, masterid, orig, -amt * 100, GetTS());
                    root = JsonMapper.ToObject(json);
                    var items = new JsonData();
                    items.SetJsonType(JsonType.Array);
                    foreach (DataRow item in ds.Tables[1].Rows) {
                        items.Add(JsonMapper.ToObject(string.Format(JSRETDT.Replace("'", "\""), item.ItemArray)));
                    }
                    root["refundItems"] = items;
                    postout = PostYZ(db, root.ToJson(), "OutOrderRefundRest", token);
                    if (!Success(postout)) Func.ThrowExp("退货单 " + postout["message"]);
                }

                // isup is set only when the upload succeeded. Any exception in this block,
                // including the ThrowExp calls above, is written to the debug log and swallowed.
                if (Success(postout)) db.ExecuteNonQueryStr("update tmpretail set isup=1 where id=:2", id);
            }
            catch (Exception ex) {
                Func.LogDebug("有赞上传：" + ex.Message);
            }
        }


        /// <summary>
        /// A reply without a success key counts as failure; otherwise Func.ConvertFlg decides.
        /// </summary>
        public static bool Success(JsonData qyout) {
            return Func.HasJsonVal(qyout, "success") && Func.ConvertFlg(Func.GetJsonVal(qyout, "success"));
        }

        /// <summary>
        /// Through an HttpProvider, the query and scene are forwarded to the server's PostYZ
        /// handler and the reply's scale text is parsed. Otherwise a token is required: it selects
        /// appid, url and key through syslogin, and the url's {0} takes the scene name. A reply
        /// that is not valid JSON makes JsonMapper throw.
        /// </summary>
        public static JsonData PostYZ(IDataProvider db, string query, string method, string token = null) {
            if (db is HttpProvider) {
                return JsonMapper.ToObject(db.PostHttp("PostYZ", query, method).scale);
            }

            if (Func.IsNull(token)) Func.ThrowExp("token 缺少");
            DataTable dt = db.ExecuteDataTableStr("select a.appid,a.url,a.pkey from yzapi a, syslogin b where a.cid=b.cid and b.token=:1", token);
            if (dt.Rows.Count == 0) Func.ThrowExp("token 失效");
            DataRow dr = dt.Rows[0];
            string URL = string.Format(dr["url"].ToString(), method);
            WebHeaderCollection headers = GetHeader(dr["appid"].ToString(), dr["pkey"].ToString());

            Func.LogDebug("有赞api - " + URL + "\r\n请求：" + query);
            string res = post(URL, query, headers);
            Func.LogDebug("有赞api - " + URL + "\r\n返回：" + res);
            return JsonMapper.ToObject(res);
        }

        /// <summary>
        /// DateTime.ToLocalTime treats the Unspecified-kind epoch as UTC, so subtracting it from
        /// local now gives milliseconds since the Unix epoch.
        /// </summary>
        public static long GetTS() {
            DateTime startTime = new DateTime(1970, 1, 1);
            DateTime getTime = DateTime.Now;
            return (long)(getTime - startTime.ToLocalTime()).TotalMilliseconds;
        }

        /// <summary>
        /// The signed text and the ts header come from a single GetTS call; calling GetTS twice
        /// could make them differ.
        /// </summary>
        public static WebHeaderCollection GetHeader(string appId, string privateKey) {
            var ts = GetTS();
            var sdata = $"app-id={appId}&sign-type=RSA&ts={ts}";
            var sign = YZSign.Sign(sdata, privateKey, "UTF-8");
            WebHeaderCollection webHeaderCollection = new WebHeaderCollection();
            webHeaderCollection.Add("app-id", appId);
            webHeaderCollection.Add("sign-type", "RSA");
            webHeaderCollection.Add("ts", ts + "");
            webHeaderCollection.Add("sign", sign);

            return webHeaderCollection;
        }

        /// <summary>
        /// Sets TLS 1.2 for the whole process through ServicePointManager, allows 20 seconds, and
        /// sends the body as UTF-8 with ContentLength set before writing. A non-success HTTP status
        /// makes GetResponse throw WebException, so callers never receive the error body.
        /// </summary>
        public static string post(string url, string data, WebHeaderCollection headers = null) {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            if (headers != null) {
                request.Headers = headers;
            }
            request.ContentType = "application/json";
            request.Method = "POST";
            request.Timeout = 20000;
            byte[] dataArray = Encoding.UTF8.GetBytes(data);
            request.ContentLength = dataArray.Length;
            Stream writer = request.GetRequestStream();
            writer.Write(dataArray, 0, dataArray.Length);
            writer.Close();

            // 获取响应
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            StreamReader stream = new StreamReader(response.GetResponseStream());
            string ret = stream.ReadToEnd();
            // 释放资源
            response.Close();
            stream.Close();
            request.Abort();

            return ret;
        }
    }
}
