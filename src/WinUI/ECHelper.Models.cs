/*
 * Request and response shapes exchanged as JSON with the e-commerce interface, serialized with
 * Json.NET. Every request class derives from gy_req, so appkey, sessionkey and method go with each
 * call, and the query classes add paging through gy_basein. The attribute drops null reference
 * fields only. The int fields are value types, so they are always written, as 0 when unset.
 * Responses derive from gy_baseout and keep returned records as raw JObjects.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Normetro.Frame.WinUI
{
    // 管易接口的请求与返回（ECHelper 使用）。请求里未赋值的字段不发送。

    /// <summary>
    /// 请求公共部分
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class gy_req
    {
        public string appkey;
        public string sessionkey;
        public string method;
    }

    /// <summary>
    /// 分页查询
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class gy_basein : gy_req
    {
        /// <summary>
        /// page_no and page_size are ints, so a request that never sets them still sends 0 for
        /// both.
        /// </summary>
        public int page_no;
        public int page_size;
        public string code;
    }

    /// <summary>
    /// 查询订单
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class gy_ordersin : gy_basein
    {
        /// <summary>
        /// date_type and order_state are always sent, so a query that means "any" must still decide
        /// what 0 means to the server.
        /// </summary>
        public int date_type;
        public string start_date;
        public string end_date;
        public int order_state;
        public string warehouse_code;
    }

    /// <summary>
    /// 查询发货单
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class gy_deliverysin : gy_basein
    {
        public string start_create;
        public string end_create;
        public string start_delivery_date;
        public string end_delivery_date;
        /// <summary>
        /// delivery, like receive and cancel in gy_returnin, is an int and always serialized.
        /// </summary>
        public int delivery;
        public string warehouse_code;
    }

    /// <summary>
    /// 查询退货单
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class gy_returnin : gy_basein
    {
        public string start_create;
        public string end_create;
        public string in_begin_time;
        public string in_end_time;
        public int receive;
        public int cancel;
        public string warehousein_code;
    }

    /// <summary>
    /// 盘点单
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class gy_count : gy_req
    {
        public string warehouse_code;
        public string type_code;
        public string note;
        public gy_countdt[] details;
    }
    /// <summary>
    /// The detail classes carry no null-handling attribute, so their null strings follow the
    /// serializer's settings instead of being dropped by an attribute.
    /// </summary>
    public class gy_countdt
    {
        public string item_code;
        public string sku_code;
        /// <summary>
        /// qty is an int and is written even when 0.
        /// </summary>
        public int qty;
    }

    /// <summary>
    /// 库存调整单
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class gy_adjust : gy_req
    {
        public string warehouse_code;
        public string order_type;
        public string note;
        public gy_adjustdt[] detail_list;
    }
    public class gy_adjustdt
    {
        public string item_code;
        public string sku_code;
        public int qty;
    }

    /// <summary>
    /// 发货单状态回写
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class gy_retailup : gy_req
    {
        public string code;
        public string express_code;
        public string mail_no;
        public gy_retailupdt[] deliverys_state_paramlist;
    }
    public class gy_retailupdt
    {
        public string area_id;
        /// <summary>
        /// Without a JsonProperty rename, this field is serialized under the key Operator with a
        /// capital O.
        /// </summary>
        public string Operator;
        public string operator_date;
    }

    /// <summary>
    /// 退货单审核
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class gy_returnup : gy_req
    {
        public string code;
        public string warehouse_code;
        public string express_code;
        public string express_no;
    }

    /// <summary>
    /// 商品
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class gy_style : gy_req
    {
        public string code;
        public string name;
        /// <summary>
        /// Prices are strings here, so the caller decides their text format before sending.
        /// </summary>
        public string sales_price;
        public gy_sku[] skus;
    }
    public class gy_sku
    {
        public string sku_code;
        public string sku_name;
        public string sku_sales_price;
    }

    /// <summary>
    /// 商品条码
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class gy_barcode : gy_req
    {
        public string item_code;
        public string sku_code;
        public string barcode;
    }

    /// <summary>
    /// 返回公共部分。ToString 给出整个返回的 JSON，交给存储过程解析。
    /// </summary>
    public class gy_baseout
    {
        /// <summary>
        /// These fields come back on every response type, because the response classes below all
        /// inherit them.
        /// </summary>
        public bool success;
        public string errorCode;
        public string errorDesc;
        public string subErrorDesc;
        public string code;

        public override string ToString()
        {
            // SerializeObject uses the runtime type, so on a gy_orders this writes the common
            // fields and the orders array together.
            return JsonConvert.SerializeObject(this, Formatting.None);
        }
    }

    /// <summary>
    /// 返回的记录原样保留（JObject），过程按接口字段名读取。
    /// </summary>
    public class gy_areas : gy_baseout { public JObject[] sysAreas; }
    public class gy_wares : gy_baseout { public JObject[] warehouses; }
    public class gy_orders : gy_baseout { public JObject[] orders; }
    public class gy_deliverys : gy_baseout { public JObject[] deliverys; }
    public class gy_returns : gy_baseout { public JObject[] tradeReturns; }
}
