using System;
using System.Collections.Generic;
using System.Data;

namespace Normetro.Frame.Common
{
    /// <summary>
    /// 微信支付请求/结果参数：按键名排序的键值表，Success/ErrMsg 为调用结果。
    /// </summary>
    public class WxPayData
    {
        private readonly SortedDictionary<string, object> _values = new SortedDictionary<string, object>();

        public bool Success;
        public string ErrMsg;

        public void SetValue(string key, object value)
        {
            _values[key] = value;
        }

        public object GetValue(string key)
        {
            object v;
            return _values.TryGetValue(key, out v) ? v : null;
        }

        public bool IsSet(string key)
        {
            return _values.ContainsKey(key) && _values[key] != null;
        }
    }

    /// <summary>
    /// 微信支付门店配置。The store's row comes from GETEPAY_WX (门店收款) or GetEPayWSC_WX (微商城),
    /// like VspPayConfig. Payment calls do not go to WeChat from here: Refund goes through the
    /// application server's EPAY service ("微信.Refund"), which holds the merchant key and certificate.
    /// </summary>
    public class WxPayConfig
    {
        public string APPID;
        public string MCHID;
        public string SUB_MCHID;
        public string MEMO;
        public string STORE;

        private readonly IDataProvider _db;
        private readonly int _storeId;
        private readonly bool _isWSC;

        /// <param name="db">数据提供者</param>
        /// <param name="storeId">收款门店</param>
        /// <param name="isWSC">微商城收款</param>
        /// <param name="forRefund">用于退款：商户号必须已设置</param>
        /// <param name="isClient">客户端调用（退款经应用服务器 EPAY）</param>
        public WxPayConfig(IDataProvider db, int storeId, bool isWSC, bool forRefund, bool isClient)
        {
            _db = db;
            _storeId = storeId;
            _isWSC = isWSC;
            DataRow dr = db.ExecuteDataRow(isWSC ? "GetEPayWSC_WX" : "GETEPAY_WX", storeId);
            if (dr != null) LoadData(dr);
            if (forRefund && string.IsNullOrEmpty(MCHID))
                Func.ThrowExp("【微信支付】门店未设置商户号，请到收支定义中设置！");
        }

        /// <summary>Every column is optional; missing ones stay null.</summary>
        public void LoadData(DataRow dr)
        {
            APPID = Col(dr, "APPID");
            MCHID = Col(dr, "MCHID");
            SUB_MCHID = Col(dr, "SUB_MCHID");
            MEMO = Col(dr, "MEMO");
            STORE = Col(dr, "STORE");
        }

        private static string Col(DataRow dr, string name)
        {
            return dr.Table.Columns.Contains(name) ? Func.ConvertStr(dr[name]) : null;
        }

        /// <summary>
        /// 申请退款。req holds out_trade_no, total_fee and refund_fee (in cents), out_refund_no and
        /// op_user_id. Sent as EPAY "微信.Refund" with (原单号, 原金额, 退款单号, 退款金额, 门店, 微商城 1/0),
        /// amounts in yuan, the same arguments PosWxPay sends. scale of the reply is kept as "result".
        /// </summary>
        public WxPayData Refund(WxPayData req, int timeoutSec)
        {
            WxPayData res = new WxPayData();
            foreach (string key in new[] { "out_trade_no", "out_refund_no", "total_fee", "refund_fee" })
            {
                if (!req.IsSet(key))
                {
                    res.ErrMsg = "退款申请缺少参数 " + key;
                    return res;
                }
            }
            decimal total = Func.ConvertMoney(req.GetValue("total_fee")) / 100m;
            decimal refund = Func.ConvertMoney(req.GetValue("refund_fee")) / 100m;
            JsonOut jout;
            try
            {
                jout = _db.PostHttp("EPAY", timeoutSec, "微信.Refund",
                    Convert.ToString(req.GetValue("out_trade_no")), total,
                    Convert.ToString(req.GetValue("out_refund_no")), refund,
                    _storeId, _isWSC ? 1 : 0);
            }
            catch (Exception ex)
            {
                res.ErrMsg = ex.Message;
                return res;
            }
            if (jout == null)
            {
                res.ErrMsg = "退款需经应用服务器办理，当前连接不支持";
                return res;
            }
            res.Success = jout.success;
            res.ErrMsg = jout.success ? null : (string.IsNullOrEmpty(jout.error) ? "退款失败" : jout.error);
            res.SetValue("result", jout.scale);
            return res;
        }
    }
}
