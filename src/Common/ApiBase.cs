/*
 * Defines the plain data shapes exchanged with outside systems: api_basein carries the request
 * parameters and api_baseout carries the success flag, error and message of a reply. Reply classes
 * derive from api_baseout and add an array of records. Request-side and record classes derive from
 * api_basein, so a record such as api_vip, api_style or api_retail also carries every request
 * field. Both bases turn themselves into text through Func.Serialize, and the free x1 to x20
 * strings on each side give room for extra values without changing the shape.
 */
using System;


namespace Normetro.Frame.Common
{
    //以下代码是 API 请求与返回的基类

    public class api_basein
    {
		public string appid;///"机构",
		public string appkey;///"秘钥",
        public string url;/// "基于请求路径", //旧版ERP用到
		public string buyer;///: "品牌",
		public string api;///string//业务:订货（ORDER）,大类（CLASS）,小类（TYPE）,库存（STOCK）,吊牌价（TAGPRICE）,折扣（DISCOUNT）,商品（GOODS）,分类（CATEGORY）
		public int cid;/// int /商品可选的分类维度: 1=性别,2=季节,3=年度,4=品类,5=系列,6=颜色,7=上下装,8=热销,9=品牌,10=单品,12=二级分类,13=三级分类,14=四级分类,15=五级分类,16=六级分类,17=七级分类,18=八级分类,19=九级分类 ,20=十级分类 ,128=标签  必须  int
        public string method;///请求方法: PUT=覆盖更新,GET=列表 POST=创建  PATCH=合并更新 PURGE=删除 一般GET和POST方式较多
        /// <summary>
        /// Paging values are strings, so the caller supplies the exact text to send, for example
        /// "1" and "100", and nothing here checks that they are numbers.
        /// </summary>
        public string pageno;
        public string pagesize;
        public string code;///string/编号

        public string status;
		public string modifybeg;/// string //修改起始日期,为空表示首次下载,格式"yyyy-MM-dd HH:mm:ss",建议格式只到小时
		public string modifyend;/// string /修改结束日期
		/// <summary>
		/// This class gives x1 to x20 no meaning of its own; they are free string slots that travel
		/// with every request subclass.
		/// </summary>
		public string x1;
		public string x2;
        public string x3;
        public string x4;
        public string x5;
        public string x6;
        public string x7;
        public string x8;
        public string x9;
        public string x10;
        public string x11;
        public string x12;
        public string x13;
        public string x14;
        public string x15;
        public string x16;
        public string x17;
        public string x18;
        public string x19;
        public string x20;

        /// <summary>
        /// Serializes the object, then renames the runtime type. GetType() returns the subclass, so
        /// for an api_stockin every occurrence of "api_stockin&gt;" becomes "T&gt;". Every subclass
        /// therefore comes out under the same name T rather than its own class name. The replace
        /// runs over the whole serialized text, not only the root name.
        /// </summary>
        public override string ToString()
        {
            return Func.Serialize(this).Replace(this.GetType().Name + ">", "T>");
        }
    }

    public class api_baseout
    {
        /// <summary>
        /// success starts as true, so a reply counts as successful unless code sets it to false
        /// before sending.
        /// </summary>
        public bool success = true;///: 如果成功则返回true,否则返回false
        public string error;///string: 如果失败则返回错误代码
        public string msg;///string: 如果失败则返回错误消息
        public string x1;///x1: 比如：服务器版本
        public string x2;
        public string x3;
        public string x4;
        public string x5;
        public string x6;///自定义返回项,字符串类型
        public string x7;
        public string x8;
        public string x9;
        public string x10;
        public string x11;
        public string x12;
        public string x13;
        public string x14;
        public string x15;
        public string x16;
        public string x17;
        public string x18;
        public string x19;///自定义返回项,字符串类型
        public string x20;///自定义返回项,字符串类型

        public override string ToString()
        { 
	        // Unlike api_basein.ToString, the type name is left exactly as Func.Serialize writes
	        // it.
	        return Func.Serialize(this);
        }
    }

    public class api_udpate: api_basein
    {
        /// <summary>
        /// Each api_item is one key/value pair, so a new field can be sent by adding a pair rather
        /// than a member to this class.
        /// </summary>
        public api_item[] items;//为表示层宏传过来的数据， key列叫什么，value列是什么；可随时增加同步字段，，精简了数据传递
    }
    public class api_item
    {
        public string key;
        public string value;
    }
    //以下是U8财务系统特有
    public class api_fobin: api_basein
    {
        public string month;//对U8而言，月份采用了YYYY_MM的方式
        public string style;
        /// <summary>
        /// This buyer is a separate field from the inherited api_basein.buyer. Code that holds the
        /// object as api_basein reads and writes the inherited one, not this one.
        /// </summary>
        public string buyer;
    }

    public class api_fobs : api_baseout
    {
        /// <summary>
        /// The shared success, error and msg come from api_baseout; the records themselves sit in
        /// fobs.
        /// </summary>
        public api_fob[] fobs;
    }

    public class api_fob
    {
        public string style;
        public string buyer;
        /// <summary>
        /// Kept as decimal, so rates such as 0.9 or 0.7 hold their exact base-ten value.
        /// </summary>
        public decimal fob;//如果是折扣则1折，0.9，2折0.8，进行变算：XX货是3折： 1-0.8
    }

    //以下是直接U8库存查询的时候用
    public class api_stockin : api_basein
    {
        /// <summary>
        /// These narrow the inherited request to one store and one sku; both are plain strings with
        /// no check in this class.
        /// </summary>
        public string store;
        public string sku;
    }

    public class api_stocks : api_baseout
    {
        public api_stock[] stocks;
    }

    public class api_stock
    {
        public string store;

        public string sku;
        public string style;

        public int qty; //原来返回的qtyin
        public int qtyout;
        /// <summary>
        /// For qty 10 and qtyout 3 the relation gives qtyin 7. Nothing in this class computes it,
        /// so whoever fills the record must set it.
        /// </summary>
        public int qtyin; //新生成的=qty-qtyout
        public string x1;//样板代码无所谓，客户喜欢哪些字段自己进行加
        public string x2;
        public string x3;
    }

    //直接外部库存查询使用
    public class api_stockexts : api_basein
    {
        /// <summary>
        /// Unlike the other record arrays, this one sits on a request type, so the stock list goes
        /// inward together with appid, appkey and the other request fields.
        /// </summary>
        public api_stockext[] stocks;
    }

    public class api_stockext
    {
        public string sku;
        public int qty;
    }

    //以下是代表会员用的
    public class api_vips : api_baseout
    {
        public api_vip[] vips;
    }

    /// <summary>
    /// Derives from api_basein rather than a plain record base, so each member record also carries
    /// the request fields. Its ToString renames its type to T.
    /// </summary>
    public class api_vip : api_basein
    {
        public string vipno;
        public string vipname;
        public decimal discount;//会员折数:1,9.8折；2，9.5折
        public decimal expdis;//预留，待未来扩展使用
        public string viptype;
        public string viptypename;

        public string store;//建档店铺
        public string storename;
        public string vipfrom;//会员来源
        public string sex;
        public string cardno;

        public string birthday;
        public string adddate;//入会日期
        public string validdate;//会员到期
        public decimal tamount;
        public string phone;

        public string mobil;
        public string email;
        public string post;
        public string address;
        public string receiver;

        public string emp;//入会导购员
        public string empname;
        public bool canretail;//允许普通零售使用
        public bool canbatch;//确认通过批量销售使用
        public bool freeze;

        //以下为统计数据
        public decimal tcnt;
        /// <summary>
        /// These totals are plain fields; nothing in this class keeps them in step with the other
        /// members.
        /// </summary>
        public decimal totlecost;
        public decimal totlecount;
        public decimal totlecountadd;
        public decimal totleamount;

        public string createtime;
        public string modifytime;
        public string firstretail;
        public string ecname;
        public string lastday;
        public string createid;
        public string modifyid;
        public bool isdel;
    }

    public class api_styles : api_baseout
    {
        public api_style[] styles;
    }

    //api_style,api_sku表示是  接收来自外部的代表类，而下方的(代表商品/款)负责打包好外传，两个各自具有自己的自定义模型
    public class api_style : api_basein
    {
        public string style;///商品编码
        public string stylename;///商品名称
		public string serialno;///中性商品编码

		public string rulename;///: 尺码种类: S,M,L, 30,31 等
		public string styletypename;///: 商品的款式
		public string sizegname;///：尺码组编号

		public string provide;///： 供应商

		/// <summary>
		/// attrib1 to attrib20 each pair a display name with its code in the matching attribNcode
		/// field. Slots 11 to 20 have no fixed meaning here.
		/// </summary>
		public string attrib1;///：品牌
		public string attrib1code;
		public string attrib2;///： 季节
		public string attrib2code;
		public string attrib3;///： 年度
		public string attrib3code;
		public string attrib4;///: 性别
		public string attrib4code;
		public string attrib5;///:  大类
		public string attrib5code;
		public string attrib6;///: 品类
		public string attrib6code;
		public string attrib7;///:  小类
		public string attrib7code;
		public string attrib8;///: 波段
		public string attrib8code;
		public string attrib9;///销售类型
		public string attrib9code;
		public string attrib10;//上下装
		public string attrib10code;
		public string attrib11;
		public string attrib11code;
		public string attrib12;
		public string attrib12code;
		public string attrib13;
		public string attrib13code;
		public string attrib14;
		public string attrib14code;
		public string attrib15;
		public string attrib15code;
		public string attrib16;
		public string attrib16code;
		public string attrib17;
		public string attrib17code;
		public string attrib18;
		public string attrib18code;
		public string attrib19;
		public string attrib19code;
		public string attrib20;
		public string attrib20code;

		/// <summary>
		/// Both prices are decimals, so a zero value is also what an unset price reads as; noprice
		/// below marks goods whose zero tag price is deliberate.
		/// </summary>
		public decimal dprice;///： 吊牌价
		public decimal dprice2;///： 实际价
		public string unit;///单位
		public string marketdate;///上市日期
		public string createtime;///： 创建时间
		public string modifytime;///: 修改时间
		public string createid;///: 创建人
		public string modifyid;///: 修改人
		public decimal fob;///: 起订价
		public decimal purprice;///: 采购价
		public string remark;///: 备注
		public bool nostock;//不参与库存：概念是没做控制的库存
		public bool isms;//是否发送到mes系统
		public bool isdel;//逻辑删除
		public bool isec;
		public bool noprice;//零吊牌价的商品：特别适合赠品类的精细管理：用于：退赠品可以退，但不会走入退货的逻辑里去
		public string fab1;//面料
		public string fab2;
		public string fab3;
		public string qbcode;//外部编码
		public string gbcode;
		public string barcode;

		public string image1;///图片	

        /// <summary>
        /// Each style nests its own sku rows, so a style reply has the shape api_styles, then
        /// styles, then skus inside each style.
        /// </summary>
        public api_sku[] skus; ///商品规格
    }

    public class api_sku
    {
        public string sku;///:商品规格
		public string clrcode;


		public string clrname;///: 规格名称
		public string sizecode;
		public string sizename;
		public string skuout;///: 外部单品码
    }
    
    //从外部平台下载的零售单--三表合一
    public class api_retails : api_baseout
    {
        public api_retail[] retails;
    }

    public class api_retail:api_basein
    {
        public string masterid;///: 单据编码
		public string billdate;///: 单据日期
		public string store;
		public string storename;
		public string vipno;///: 会员
		public string vipname;

		public string mobil;
		public int qty;///: 数量
		public decimal ramount;///: 实收金额
		public decimal famount;///: 吊牌金额
		public string remark;///: 备注

		public string statusret;//user,mall.h5,one,wx,alipay
		public bool isanti;//反结算
		public bool isbatch;//来自于判定单
		public string orgno;//来源单原单展示
		public string antino;//被反结算单

		public string emps;//导购员记，以后在判断单会用到
		public decimal postfee;//快递费用
		public string orig;///：来源

		public string emp;///: 业务员: 导购
		public string empname;
		public string dep;///: 部门
		public string depname;

		public string createtime;///: 创建时间
		public string submiter;
		public string submitdate;///: 审核日期

        /// <summary>
        /// The header, detail lines, payments and guide staff of one receipt travel in one object.
        /// They are arrays on the header rather than separate replies, so one retail record is
        /// complete on its own.
        /// </summary>
        public api_retaildt[] dts; 	//零售单明细说明
        public api_retailpay[] pays;//支付情况--其实应该提取出去
        public api_retailemp[] empx;
        //实施的时候，比如移动端的销售，该单有什么导购员都在里边
        public api_ms[] ms; //定制化的类
    }
}
