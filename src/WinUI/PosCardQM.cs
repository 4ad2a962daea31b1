/*
 * A point-of-sale card screen that checks and redeems a voucher code for the selected VIP, plus
 * plain data classes that mirror member, coupon, QR code and channel records. btChk_Click
 * validates the entered code and rejects one already used on the current bill. It then calls
 * DB.PostHttp with "Check" and fills in the redeemable amount. GetVerify later confirms the
 * redemption with "Verify" for a positive amount. QMGet and ToJson are standalone helpers for an
 * authenticated GET and for serialization. The data classes hold no logic: each property only
 * reads and writes its backing field.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Normetro.Frame.Common;
using System.Net;
using System.IO;
using Newtonsoft.Json;
using LitJson;

namespace Normetro.Frame.WinUI
{
    public class PosCardQM : PosCard
    {
        public override void OnLoad()
        {
            // base.OnLoad runs first, so the relabelling below overrides whatever the base card
            // screen set.
            base.OnLoad();
            lbPrice.Text = "面值：";
            btChk.Text = "核销";
            // Normal casing stops the text box from converting typed letters, so the code keeps
            // the case it was entered in.
            txDocNo.CharacterCasing = CharacterCasing.Normal;
        }

        protected override void btChk_Click(object sender, EventArgs e)
        {
            // Both guards return before any network call, so an empty code or a missing VIP (VipId
            // of 0) never reaches the server.
            if (txDocNo.Text.Length == 0)
            {
                ShowWarning("请输入" + lbDocNo.Text);
                return;
            }
            if (PosMain.Instance.VipId == 0)
            {
                ShowWarning("请先选择VIP");
                return;
            }

            try
            {
                // Each Triobject in posPay.ArPayed carries an already-used code in Second, and
                // First is named in the message. The trimmed input is compared for exact,
                // case-sensitive equality. A match throws, so control lands in the catch below and
                // the duplicate is shown in red without any request being sent.
                foreach (Triobject temp in posPay.ArPayed)
                    if (txDocNo.Text.Trim().Equals(temp.Second))
                        Func.ThrowExp("无效：本单已用 " + temp.First);
                // The "Check" request sends the item, the VIP, the code from GetDocNo and needPay.
                // The reply's scale is the largest amount this code may cover.
                JsonOut jout = DB.PostHttp("PostQM", "Check", PosMain.Instance.ItemId, PosMain.Instance.VipId, GetDocNo(), needPay);
                // maxPrice is updated before GetMax is called, so the amount box starts from the
                // new limit.
                maxPrice = Func.ConvertMoney(jout.scale); nPrice.Value = GetMax();
                // OK appears only after a successful check. Making it the accept button lets Enter
                // confirm the redemption straight away.
                btOK.Visible = true; btOK.Focus(); this.AcceptButton = btOK;
                // On success the reply's error text is still shown, in black, as the result
                // message. Failures reach the catch, which shows the message from Func.GetErrMsg
                // in red.
                lbRst.Text = jout.error; lbRst.ForeColor = Color.Black;
            }
            catch (Exception ex) { Exception inner = Func.GetInner(ex); lbRst.ForeColor = Color.Red; lbRst.Text = Func.GetErrMsg(ex); }
        }

        /// <summary>
        /// Only a positive amount sends a "Verify" request, and its success flag becomes the
        /// result. A zero or negative amount counts as verified without a request. Any exception
        /// shows a warning and returns false, so callers get false rather than an exception.
        /// </summary>
        public override bool GetVerify(decimal amt, string docNo)
        {
            try
            {
                if (amt > 0)
                {
                    JsonOut jout = DB.PostHttp("PostQM", "Verify", PosMain.Instance.ItemId, PosMain.Instance.VipId, docNo);
                    return jout.success;
                }
                return true;
            }
            catch (Exception ex) { ShowWarning(ex); return false; }
        } //使用优惠券


        //Get请求，获取响应,地址和header
        private static string QMGet(String url)
        {
            string ret = "";
            // The cast to HttpWebRequest holds for http and https urls. The url must be complete,
            // because nothing is prepended to it here.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            // Every request carries QMTOKEN in the x-access-token header.
            request.Headers["x-access-token"] = QMTOKEN;
            //设置https的访问安全 在HttpWebRequest请求之前加上
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            // The TLS 1.2 setting just above is process-wide in ServicePointManager and must come
            // before GetResponse opens the connection. GetResponse throws a WebException for error
            // status codes, and QMGet lets that exception propagate to the caller.
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            Stream dataStream = response.GetResponseStream();
            // The finally block closes the stream even if reading throws. Closing it again after
            // the reader's using block is harmless.
            try
            {
                using (StreamReader reader = new StreamReader(dataStream))
                {
                    // The whole body is read as text, using StreamReader's default UTF-8 decoding
                    // with byte-order-mark detection.
                    ret = reader.ReadToEnd();
                }
            }
            finally
            {
                dataStream.Close();
            }
            return ret;
        }

        /// <summary>
        /// This uses default JsonConvert settings: properties are written under their declared
        /// names, and unset reference properties appear as null.
        /// </summary>
        public static string ToJson(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        /// <summary>
        /// QMGet sends this value as the x-access-token header on every request.
        /// </summary>
        public const string QMTOKEN = "YOUR_ACCESS_TOKEN";
        /// <summary>
        /// QMGet takes a complete url and does not add this base address itself.
        /// </summary>
        public const string QMURL= "https://business-api.maiscrm.com";
    }

    //会员api类型

    public class Member
    {
        //会员ID	
        private string id_Field;
        //会员姓名	
        private string name_Field;
        //手机号	
        private string phone_Field;
        //昵称	
        private string nickname_Field;
        //头像	
        private string avatar_Field;

        /// <summary>
        /// Property names stay in lower case so that JsonConvert writes the same keys the API uses.
        /// Reading through Newtonsoft also matches them case-insensitively.
        /// </summary>
        public string id
        {
            get
            {
                return this.id_Field;
            }
            set
            {
                this.id_Field = value;
            }
        }

        public string name
        {
            get
            {
                return this.name_Field;
            }
            set
            {
                this.name_Field = value;
            }
        }

        /// <summary>
        /// The phone number is kept as a string, so leading zeros and a plus sign survive a round
        /// trip.
        /// </summary>
        public string phone
        {
            get
            {
                return this.phone_Field;
            }
            set
            {
                this.phone_Field = value;
            }
        }

        public string nickname
        {
            get
            {
                return this.nickname_Field;
            }
            set
            {
                this.nickname_Field = value;
            }
        }

        public string avatar
        {
            get
            {
                return this.avatar_Field;
            }
            set
            {
                this.avatar_Field = value;
            }
        }


    }

    //卖券api类型

    public class DiscountCondition
    {

        //消费条件（满多少X元使用）（0：无门槛）	
        private decimal valueField;

        /// <summary>
        /// The value is wrapped in its own class so it maps a JSON object of the form {"value": n}
        /// rather than a bare number.
        /// </summary>
        public decimal value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }
    }

    public class DiscountAmount
    {

        //折扣额度	
        private decimal valueField;

        /// <summary>
        /// A decimal keeps fractional discount amounts exact, with no binary rounding.
        /// </summary>
        public decimal value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }
    }

    public class ReductionAmount
    {

        //减免额度	
        private int valueField;

        /// <summary>
        /// Unlike the decimal in DiscountAmount, this holds an int, so it only carries whole
        /// amounts.
        /// </summary>
        public int value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }
    }

    public class Source
    {

        //邀请人会员ID 	
        private string fromField;

        //来源资源ID 	
        private string idField;

        //来源渠道ID，参考下方关于渠道的详细介绍 	
        private string channelIdField;

        //OpenAPIID	
        private string appIdField;

        /// <summary>
        /// from is a contextual keyword in C#, so it is valid as a property name outside query
        /// expressions.
        /// </summary>
        public string from
        {
            get
            {
                return this.fromField;
            }
            set
            {
                this.fromField = value;
            }
        }

        public string id
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }
        public string channelId
        {
            get
            {
                return this.channelIdField;
            }
            set
            {
                this.channelIdField = value;
            }
        }
        public string appId
        {
            get
            {
                return this.appIdField;
            }
            set
            {
                this.appIdField = value;
            }
        }
    }

    public class applicableDmsStore
    {

        //可用DMS门店	
        private System.Collections.Generic.List<string> includedIdsField;

        /// <summary>
        /// There is no initializer, so this list is null until it is assigned or read from JSON
        /// that contains it. Callers must check for null before iterating.
        /// </summary>
        public System.Collections.Generic.List<string> includedIds
        {
            get
            {
                return this.includedIdsField;
            }
            set
            {
                this.includedIdsField = value;
            }
        }
    }
    public class Coupon
    {

        //会员编号	
        private string memberIdField;

        //id	
        private string idField;

        //卡券标题	
        private string titleField;

        //卡券图片URL	
        private string picUrlField;

        //有效期-若timeType为2则有天数，返回时间戳	
        private int startTimeField;

        //timeType为1则会多一個截止时间	
        private int endTimeField;

        //timeType		
        private string timeTypeField;

        //卡券领取状态 0未领取 1已领取	
        private string statusField;

        //卡券类型 计次 1计次：面（产品）2计次：优惠券 3计次：抵用： 打折券（抵用:满多少元折扣）满减券（抵用：满多少元减xx元） 降价券（抵用：立减xx元） 4卡储值 5计时 6	
        private string typeField;

        //领取限制 1线上2线下3不限	
        private string receiveTypeField;

        //discountAmount	
        private DiscountAmount discountAmountField;

        //discountCondition	
        private DiscountCondition discountConditionField;

        //reductionAmount	
        private ReductionAmount reductionAmountField;

        //是否可线下自行核销1不可核销2可核销	
        private string isSelfRedemptionField;

        //适用商品中的部分商品ID	
        private string applicableProductIdField;

        //可用门店 1-不限门店 3-指定门店	
        private string applicableStoreField;

        //适用地区	
        private string applicableAreaField;

        //本卡券使用须知	
        private string usageNoteField;

        //applicableDmsStore	
        private applicableDmsStore applicableDmsStoreField;

        //是否需限制在首次入账店使用 0-不限制，1-限制	
        private string shouldRedeemInIssuedStoreField;

        //适用商品 1-不限 2-指定商品	
        private string applicableProductField;

        //卡券描述	
        private string descriptionField;

        //温馨提示	
        private string tipField;

        //客服电话	
        private string phoneField;

        //随机红包开始	
        private string redpackMinAmountField;

        //随机红包结束	
        private string redpackMaxAmountField;

        //固定红包	
        private string redpackAmountField;

        //备注	
        private string remarksField;

        //applicableCategoryIds	
        private System.Collections.Generic.List<string> applicableCategoryIdsField;

        //赠品	
        private string presentField;

        //每天限制核销数量(ps:为0时不限制)	
        private int dailyRedeemedLimitField;

        //卡券可用渠道类型 1不限 2指定	
        private string availableChannelTypeField;

        private string applicableMethodField;

        //是否允许同其他卡券同时使用	
        private string canUsedWithOthersField;

        //是否已延期 0未延期	
        private string hasPostponedField;

        //卡券来源标识	
        private Source sourceField;

        //可用订货系统	
        private string ApplicableDistributorField;

        //门店类型	
        private string ApplicableStoreTypeField;

        //门店级别	
        private string ApplicableStoreLevelField;

        //是否允许同类型叠加	
        private string superpositionTypeField;

        private string maxDiscountAmountField;

        private System.Collections.Generic.List<string> periodLimitsField;

        //卡券在线购买运费计算方式	
        private string deliveryFeeTypeField;

        //可用品牌	
        private System.Collections.Generic.List<string> applicableBrandIdsField;

        //适用商品标签	
        private string applicableProductTagField;

        public string memberId
        {
            get
            {
                return this.memberIdField;
            }
            set
            {
                this.memberIdField = value;
            }
        }

        public string id
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }

        public string title
        {
            get
            {
                return this.titleField;
            }
            set
            {
                this.titleField = value;
            }
        }

        public string picUrl
        {
            get
            {
                return this.picUrlField;
            }
            set
            {
                this.picUrlField = value;
            }
        }

        /// <summary>
        /// The timestamp is stored as an int, so values above 2,147,483,647 cannot be held.
        /// </summary>
        public int startTime
        {
            get
            {
                return this.startTimeField;
            }
            set
            {
                this.startTimeField = value;
            }
        }

        public int endTime
        {
            get
            {
                return this.endTimeField;
            }
            set
            {
                this.endTimeField = value;
            }
        }

        /// <summary>
        /// Codes such as timeType are strings, so comparisons must use string literals like "1" and
        /// not numbers.
        /// </summary>
        public string timeType
        {
            get
            {
                return this.timeTypeField;
            }
            set
            {
                this.timeTypeField = value;
            }
        }

        /// <summary>
        /// As with timeType, the received status must be compared with "0" or "1" as strings.
        /// </summary>
        public string status
        {
            get
            {
                return this.statusField;
            }
            set
            {
                this.statusField = value;
            }
        }

        /// <summary>
        /// type is a string code; any arithmetic or range checks on it need a parse first.
        /// </summary>
        public string type
        {
            get
            {
                return this.typeField;
            }
            set
            {
                this.typeField = value;
            }
        }

        public string receiveType
        {
            get
            {
                return this.receiveTypeField;
            }
            set
            {
                this.receiveTypeField = value;
            }
        }

        /// <summary>
        /// The nested amount objects are null when the JSON omits them, so check them before
        /// reading value.
        /// </summary>
        public DiscountAmount discountAmount
        {
            get
            {
                return this.discountAmountField;
            }
            set
            {
                this.discountAmountField = value;
            }
        }

        public DiscountCondition discountCondition
        {
            get
            {
                return this.discountConditionField;
            }
            set
            {
                this.discountConditionField = value;
            }
        }

        public ReductionAmount reductionAmount
        {
            get
            {
                return this.reductionAmountField;
            }
            set
            {
                this.reductionAmountField = value;
            }
        }

        public string isSelfRedemption
        {
            get
            {
                return this.isSelfRedemptionField;
            }
            set
            {
                this.isSelfRedemptionField = value;
            }
        }

        public string applicableProductId
        {
            get
            {
                return this.applicableProductIdField;
            }
            set
            {
                this.applicableProductIdField = value;
            }
        }
        /// <summary>
        /// applicableStore decides whether applicableDmsStore matters: the store list only applies
        /// for the specified-store code.
        /// </summary>
        public string applicableStore
        {
            get
            {
                return this.applicableStoreField;
            }
            set
            {
                this.applicableStoreField = value;
            }
        }

        public string applicableArea
        {
            get
            {
                return this.applicableAreaField;
            }
            set
            {
                this.applicableAreaField = value;
            }
        }

        public string usageNote
        {
            get
            {
                return this.usageNoteField;
            }
            set
            {
                this.usageNoteField = value;
            }
        }

        public applicableDmsStore applicableDmsStore
        {
            get
            {
                return this.applicableDmsStoreField;
            }
            set
            {
                this.applicableDmsStoreField = value;
            }
        }

        public string shouldRedeemInIssuedStore
        {
            get
            {
                return this.shouldRedeemInIssuedStoreField;
            }
            set
            {
                this.shouldRedeemInIssuedStoreField = value;
            }
        }

        public string applicableProduct
        {
            get
            {
                return this.applicableProductField;
            }
            set
            {
                this.applicableProductField = value;
            }
        }

        public string description
        {
            get
            {
                return this.descriptionField;
            }
            set
            {
                this.descriptionField = value;
            }
        }

        public string tip
        {
            get
            {
                return this.tipField;
            }
            set
            {
                this.tipField = value;
            }
        }

        public string phone
        {
            get
            {
                return this.phoneField;
            }
            set
            {
                this.phoneField = value;
            }
        }

        public string redpackMinAmount
        {
            get
            {
                return this.redpackMinAmountField;
            }
            set
            {
                this.redpackMinAmountField = value;
            }
        }
        public string redpackMaxAmount
        {
            get
            {
                return this.redpackMaxAmountField;
            }
            set
            {
                this.redpackMaxAmountField = value;
            }
        }

        public string redpackAmount
        {
            get
            {
                return this.redpackAmountField;
            }
            set
            {
                this.redpackAmountField = value;
            }
        }

        public string remarks
        {
            get
            {
                return this.remarksField;
            }
            set
            {
                this.remarksField = value;
            }
        }

        /// <summary>
        /// The category, period and brand lists have no initializer, so they are null unless the
        /// source JSON supplied them.
        /// </summary>
        public System.Collections.Generic.List<string> applicableCategoryIds
        {
            get
            {
                return this.applicableCategoryIdsField;
            }
            set
            {
                this.applicableCategoryIdsField = value;
            }
        }

        public string present
        {
            get
            {
                return this.presentField;
            }
            set
            {
                this.presentField = value;
            }
        }

        /// <summary>
        /// An int, unlike most codes here, so a JSON number maps to it directly with no string
        /// parsing.
        /// </summary>
        public int dailyRedeemedLimit
        {
            get
            {
                return this.dailyRedeemedLimitField;
            }
            set
            {
                this.dailyRedeemedLimitField = value;
            }
        }

        public string availableChannelType
        {
            get
            {
                return this.availableChannelTypeField;
            }
            set
            {
                this.availableChannelTypeField = value;
            }
        }

        public string applicableMethod
        {
            get
            {
                return this.applicableMethodField;
            }
            set
            {
                this.applicableMethodField = value;
            }
        }

        public string canUsedWithOthers
        {
            get
            {
                return this.canUsedWithOthersField;
            }
            set
            {
                this.canUsedWithOthersField = value;
            }
        }

        public string hasPostponed
        {
            get
            {
                return this.hasPostponedField;
            }
            set
            {
                this.hasPostponedField = value;
            }
        }

        public Source source
        {
            get
            {
                return this.sourceField;
            }
            set
            {
                this.sourceField = value;
            }
        }

        /// <summary>
        /// The capitalised name is written as "ApplicableDistributor" by ToJson, unlike the
        /// lower-case keys around it.
        /// </summary>
        public string ApplicableDistributor
        {
            get
            {
                return this.ApplicableDistributorField;
            }
            set
            {
                this.ApplicableDistributorField = value;
            }
        }

        public string ApplicableStoreType
        {
            get
            {
                return this.ApplicableStoreTypeField;
            }
            set
            {
                this.ApplicableStoreTypeField = value;
            }
        }

        public string ApplicableStoreLevel
        {
            get
            {
                return this.ApplicableStoreLevelField;
            }
            set
            {
                this.ApplicableStoreLevelField = value;
            }
        }

        public string superpositionType
        {
            get
            {
                return this.superpositionTypeField;
            }
            set
            {
                this.superpositionTypeField = value;
            }
        }

        /// <summary>
        /// The maximum discount is kept as a string, unlike the decimal in DiscountAmount, so it
        /// must be parsed before any arithmetic.
        /// </summary>
        public string maxDiscountAmount
        {
            get
            {
                return this.maxDiscountAmountField;
            }
            set
            {
                this.maxDiscountAmountField = value;
            }
        }

        /// <summary>
        /// Each period limit arrives as a plain string, and this class applies no structure to it.
        /// </summary>
        public System.Collections.Generic.List<string> periodLimits
        {
            get
            {
                return this.periodLimitsField;
            }
            set
            {
                this.periodLimitsField = value;
            }
        }

        public string deliveryFeeType
        {
            get
            {
                return this.deliveryFeeTypeField;
            }
            set
            {
                this.deliveryFeeTypeField = value;
            }
        }

        public System.Collections.Generic.List<string> applicableBrandIds
        {
            get
            {
                return this.applicableBrandIdsField;
            }
            set
            {
                this.applicableBrandIdsField = value;
            }
        }

        public string applicableProductTag
        {
            get
            {
                return this.applicableProductTagField;
            }
            set
            {
                this.applicableProductTagField = value;
            }
        }
    }


    public class Qrcode
    {

        //url	
        private string urlField;
        /// <summary>
        /// This holds only the address string; no image data is stored here.
        /// </summary>
        public string url
        {
            get
            {
                return this.urlField;
            }
            set
            {
                this.urlField = value;
            }
        }
    }

    public class Channel
    {

        //渠道id	
        private string channelIdField;

        //渠道名称	
        private string nameField;

        //渠道备注	
        private string originField;

        //渠道类型 0导购邀请 1主动分享 2系统 3APP端 4PC端 5红包裂变	
        private string typeField;

        /// <summary>
        /// This is the identifier that Source.channelId refers to.
        /// </summary>
        public string channelId
        {
            get
            {
                return this.channelIdField;
            }
            set
            {
                this.channelIdField = value;
            }
        }

        public string name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        public string origin
        {
            get
            {
                return this.originField;
            }
            set
            {
                this.originField = value;
            }
        }

        /// <summary>
        /// The channel type is a string code, so compare it with "0" to "5" as strings.
        /// </summary>
        public string type
        {
            get
            {
                return this.typeField;
            }
            set
            {
                this.typeField = value;
            }
        }
    }
}
