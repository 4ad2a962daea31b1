/*
 * Declares the request and response shapes exchanged with an external service: classes under the
 * input marker hold query or upload fields, and classes under the output marker hold results.
 * Requests that need credentials derive from qk_basein, and most results derive from qk_baseout,
 * which adds a status code, a message and an access token to each list. Two property setters fill
 * links in child rows as an array is assigned: order items get the order's freshly made guid, and
 * secondary categories get the family id. The classes keep no shared state; ToString on the two
 * base types returns Func.Serialize of the instance.
 */
using System;
using Normetro.Frame.Common;

namespace Normetro.Frame.Common
{
    //输入
    public class qk_basein
    {
        public string appId;
        public string appSecret;
        public string accessToken;

        public override string ToString()
        {
            return Func.Serialize(this);
        }
    }

    /// <summary>
    /// Paging and filter values such as index and length are held as strings, so the caller formats
    /// any numbers or times.
    /// </summary>
    public class qk_vipin : qk_basein
    {
        public string createTimeFrom;
        public string createTimeTo;
        public string updateTimeFrom;
        public string updateTimeTo;
        public string customerPhone;
        public string index;
        public string length;
    }

    public class qk_retailin : qk_basein
    {
        public string payTimeFrom;
        public string payTimeTo;
        public string pickupTimeFrom;
        public string pickupTimeTo;
        public string storeId;
        public string status;
        public string deliveryType;
        public string index;
        public string length;
    }

    public class qk_productin : qk_basein
    {
        public string queryProductCode;
        public string productName;
        public string productCode;
        public string categorySecondaryId;
        public string tagPrice;
        public string norms1Id;
        public string norms2Id;
        public string brandId;
        public string limitCount;
        public string limitDelivery;
        public string commissionType;
        public string commissionRate;
        public string commissionValue;
        public string couponDisable;
        public qk_stockSku[] stockSkuList;
    }
    public class qk_stockSku
    {
        public string norms1Value;
        public string norms2Value;
        public string skuCount;
        public string shapeCode;
        public string skuExternalSid;
        public string skuPrice;
        public string storeId;
    }


    /// <summary>
    /// Unlike the other request types, this one, the member-level list and the coupon list do not
    /// derive from qk_basein, so they carry no credential fields themselves.
    /// </summary>
    public class qk_stockin
    {
        public qk_stockinSku[] stockSkuList;
    }
    public class qk_stockinSku
    {
        public string skuCount;
        public string shapeCode;
        public string skuPrice;
        public string storeId;
    }

    public class qk_viptypein
    {
        public qk_viptype[] customerVipLevelList;
    }
    public class qk_viptype
    {
        public string customerPhone;
        public string vipLevel;
        public string remark;
    }

    public class qk_couponin
    {
        public qk_coupon[] couponList;
    }
    public class qk_coupon
    {
        public string barCode;
    }

    //输出
    public class qk_baseout
    {
        public int code;
        public string msg;
        public string accessToken;

        public override string ToString()
        {
            return Func.Serialize(this);
        }
    }

    /// <summary>
    /// Same layout as qk_baseout except that msg is typed object, so it can hold a message that is
    /// not a plain string.
    /// </summary>
    public class qk_baseout2
    {
        public int code;
        public object msg;
        public string accessToken;

        public override string ToString()
        {
            return Func.Serialize(this);
        }
    }

    public class qk_store : qk_baseout
    {
        public qk_storeList[] storeList;
    }


    public class qk_storeList
    {
        public int id;
        public string name;
        public string extCode;
    }

    public class qk_vip : qk_baseout
    {
        public int countAll;
        public qk_viplist[] customerList;
    }

    public class qk_viplist
    {
        public string customerPhone;
        public string customerName;
        public string wechatName;
        public string birthday;
        public string customerWeixinOpenId;
        public string vipLevel;
        public string gender;
    }

    public class qk_retail : qk_baseout
    {
        public int countAll;
        public qk_orderList[] orderList;
    }

    /// <summary>
    /// One order in a qk_retail result; guid is not one of the order's own values but is made
    /// locally when orderItemList is assigned.
    /// </summary>
    public class qk_orderList
    {
        private qk_orderItemList[] _items;
        public string guid;
        public string orderCode;
        public string salesId;
        public string salesName;
        public string salesPhone;
        public int storeId;
        public string storeName;
        public int buyWay;
        public int status;
        public string customerWeixinOpenId;
        public int customerId;
        public string customerName;
        public string customerMessage;
        public string receivePersonName;
        public string receiveMobile;
        public string receiveAddress;
        public int deliveryType;
        public string expressCompany;
        public string expressCode;
        public decimal payment;
        public decimal postFee;
        public int payType;
        public Int64 gmtCreate;
        public Int64 payTime;
        public string couponName;
        public string couponValue;
        public string certifyPhone;
        public string remark;

        #region 网络数据

        /// <summary>
        /// Each assignment replaces guid with a new 32-digit hex string (format "N", no hyphens)
        /// and copies it into masterid of every item, so items can be joined back to their order.
        /// Setting guid directly afterwards breaks that match, and assigning a null array throws in
        /// the loop after _items and guid have already been replaced.
        /// </summary>
        public qk_orderItemList[] orderItemList
        {
            get
            {
                return _items;
            }
            set
            {
                _items = value;
                guid = System.Guid.NewGuid().ToString("N");
                foreach (qk_orderItemList item in _items)
                {
                    item.masterid = guid;
                }
            }
        }
        #endregion
    }

    public class qk_orderItemList
    {
        public string masterid;
        public string skuExternalSid;
        public int shoppingCount;
        public string productName;
        public string norms1Value;
        public string norms2Value;
        public decimal skuPrice;
        public decimal payment;
        public decimal totalFee;
    }

    public class qk_brand : qk_baseout
    {
        public qk_brandList[] brandList;
    }

    public class qk_brandList
    {
        public int id;
        public string brandName;
    }

    public class qk_category : qk_baseout
    {
        public qk_categoryList[] categoryList;
    }

    /// <summary>
    /// A category family whose secondary categories are linked back to it by the setter below.
    /// </summary>
    public class qk_categoryList
    {
        private qk_categorySecondaryList[] _items;
        public int categoryFamilyId;
        public string categoryFamilyName;
        public string familyPriority;

        #region 网络数据

        /// <summary>
        /// The setter copies whatever categoryFamilyId holds at that moment, so the family id must
        /// be assigned first: with categoryFamilyId 5 already set, a list of three children gets 5
        /// in each, but if the list comes first every child keeps 0.
        /// </summary>
        public qk_categorySecondaryList[] categorySecondaryList
        {
            get
            {
                return _items;
            }
            set
            {
                _items = value;
                foreach (qk_categorySecondaryList item in _items)
                {
                    item.categoryFamilyId = categoryFamilyId;
                }
            }
        }
        #endregion
    }
    public class qk_categorySecondaryList
    {
        public int categoryFamilyId;
        public int categorySecondaryId;
        public string categorySecondaryName;
    }

    public class qk_productNorms
    {
        public qk_productNormsList[] productNormsList;
    }
    public class qk_productNormsList
    {
        public int categoryId;
        public int normsId;
        public string normsName;
    }


    /// <summary>
    /// Result of a product upload, carrying the new product id and its stock record.
    /// </summary>
    public class qk_productout : qk_baseout
    {
        public int productId;
        public qk_supplierStock supplierStock;
    }
    public class qk_supplierStock
    {
        public int productId;
        public int stockId;
    }
}
