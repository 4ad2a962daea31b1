/*
 * Declares plain data classes that only carry values: every member is a public field, and there
 * are no methods, constructors or checks. Most types come in pairs: a plural class deriving from
 * api_baseout holds one array of a singular record class deriving from api_basein, as api_sales
 * holds api_sale[]. Document records nest api_ms arrays and typed detail arrays (api_dt, api_dt2,
 * api_dt3, api_outdt, api_indt). api_defpaytype, api_deffeetype, api_viplog and the ybs_ classes
 * have no base class. Unset fields keep C# defaults: null strings and arrays, zero numbers, false
 * flags.
 */
namespace Normetro.Frame.Common
{
	/// <summary>
	/// Has no base class. paytype and paytypename sit side by side as separate strings, and nothing
	/// keeps the name in step with the code.
	/// </summary>
	public class api_retailpay
	{
		public string paytype;
		public string paytypename;
		/// <summary>
		/// A decimal holding exact base-10 values, so sums of several payments do not pick up
		/// binary rounding error.
		/// </summary>
		public decimal amount;
		public string docno;
	}
	public class api_retailemp
	{
		public string emp;
		public string empname;
		/// <summary>
		/// The discount is a bare decimal. Nothing here limits its range or says whether it is a
		/// rate or an amount, so any value, including a negative one, is kept as given.
		/// </summary>
		public decimal discount;
	}
	/// <summary>
	/// This is the shared element type of the ms arrays in api_adj, api_tran, api_sale, api_salret,
	/// api_pur, api_purret and api_outin. A change to its fields reaches all seven.
	/// </summary>
	public class api_ms
	{
		public string sku;
		public string mastercode;
		public string mastercode2;
		/// <summary>
		/// Like most times in this file, createtime is a string with no format enforced.
		/// </summary>
		public string createtime;
	}
    /// <summary>
    /// The password is kept as an ordinary string field, so it stays readable in memory for as long
    /// as the object lives.
    /// </summary>
    public class api_login: api_basein
	{
		public string usercode;
		public string password;
		public string source;
	}
	/// <summary>
	/// A document is identified by the pair doctype and masterid. The other three fields are free
	/// strings, so any value of execute is kept as given.
	/// </summary>
	public class api_execute : api_basein
	{
		public string doctype;
		public string masterid;
		public string execute;
        public string submiter;
        public string submitdate;
	}
	public class api_counts:api_baseout
	{
		/// <summary>
		/// This is null until assigned. Code that reads it must tell a null array apart from an
		/// empty one, because the class does not turn one into the other.
		/// </summary>
		public api_count[] counts;
	}
	public class api_count:api_basein
	{
		public string masterid;
		public string billdate;
		public string vipno;
		public string counttype;
		/// <summary>
		/// All four f-fields are independent decimals. None is computed from the others, so for
		/// example famount is not held equal to fcost times fcount.
		/// </summary>
		public decimal fcost;
		public decimal fscale;
		public decimal fcount;
		public decimal famount;
		public string remark;
		public string retailno;
        public string submiter;
        public string submitdate;
	}
	public class api_adjs : api_baseout
	{
		public api_adj[] adjs;
	}
	/// <summary>
	/// Code/name pairs such as store and storename are separate fields. Updating one does not
	/// update the other.
	/// </summary>
	public class api_adj:api_basein
	{
		public string masterid;
		public string billdate;
		public string adjtype;
		public string store;public string storename;
		/// <summary>
		/// qty is an int while amount is a decimal, so fractional quantities cannot be stored here.
		/// This split recurs in every document record below.
		/// </summary>
		public int qty;
		public decimal amount;
		public string remark;
		/// <summary>
		/// A bool defaults to false, so a record built without setting isanti reads as not anti.
		/// </summary>
		public bool isanti;
		public string createid;public string createtime;
        public string submiter;
        public string submitdate;
		/// <summary>
		/// Uses api_dt2 like api_tran, while api_pand uses api_dt3 and the sale and purchase
		/// records use api_dt. Detail arrays are not interchangeable between these records.
		/// </summary>
		public api_dt2[] dts;
		public api_ms[] ms;
    }
	public class api_pands : api_baseout
	{
		public api_pand[] pands;
	}
	public class api_pand:api_basein
	{
		public string masterid;
		public string billdate;
		public string pandtype;
		public string store;public string storename;
		public int qty;
		public decimal amount;
		public string remark;
		public bool isanti;
		public string createid;public string createtime;
        public string submiter;
        public string submitdate;
		public api_dt3[] dts;
	}
	public class api_trans : api_baseout
	{
		public api_tran[] trans;
	}
	/// <summary>
	/// This record holds four actor/date pairs (create, submit, charge, accept) as strings. Nothing
	/// here checks that the dates run in order or that a date is set only when its actor is set.
	/// </summary>
	public class api_tran:api_basein
	{
		public string masterid;
		public string billdate;
		public string dateout;
		public string datein;
		public string trantype;
		public string bespeak;
		public string orig;public string origname;
		public string dest;public string destname;
		public int qty;
		public decimal amount;
		public string remark;
		public string diffremark;
		public string diffremarkin;
		public string trafficremark;
		public string traffic;
		public string trafficno;
		public bool isanti;
		public string emp;public string empname;
		public string dep;public string depname;
		public string createid;public string createtime;
        public string submiter;public string submitdate;
		public string chargeer;public string chargedate;
		public string accepter;public string acceptdate;
		public api_dt2[] dts;
		public api_ms[] ms;
	}
	public class api_sales : api_baseout
	{
		public api_sale[] sales;
	}
	/// <summary>
	/// orderrate, amount and famount are separate decimals. No field is derived from the others
	/// inside this class.
	/// </summary>
	public class api_sale:api_basein
	{
		public string masterid;
		public string billdate;
		public string dateout;
		public string datein;
		public string saletype;
		public string distype; //dmode
		public string bespeak;
        public string orig; public string origname;
        public string dest; public string destname;
		public int qty;
		public decimal amount;
        public decimal famount;
		public decimal orderrate;
		public string remark;
		public string diffremark;
		public string trafficremark;
		public string traffic;
		public string trafficno;
		public bool isanti;
		public string emp;public string empname;
		public string dep;public string depname;
		public string createid;public string createtime;
        public string submiter;	public string submitdate;
		public string chargeer;	public string chargedate;
		public api_dt[] dts;
		public api_ms[] ms;
	}
	public class api_salrets : api_baseout
	{
		public api_salret[] salrets;
	}
	/// <summary>
	/// Matches api_sale field for field, except that the type field is salrettype and it adds
	/// diffremarkin plus the accepter/acceptdate pair.
	/// </summary>
	public class api_salret:api_basein
	{
		public string masterid;
		public string billdate;
		public string dateout;
		public string datein;
		public string salrettype;
		public string distype; //dmode
		public string bespeak;
        public string orig; public string origname;
        public string dest; public string destname;
		public int qty;
		public decimal amount;
        public decimal famount;
        public string remark;
		public string diffremark;
		public string diffremarkin;
		public string trafficremark;
		public string traffic;
		public string trafficno;
		public bool isanti;
		public string emp;public string empname;
		public string dep;public string depname;
		public string createid;public string createtime;
        public string submiter;public string submitdate;
		public string chargeer;public string chargedate;
		public string accepter;public string acceptdate;
		public api_dt[] dts;
		public api_ms[] ms;
	}
	public class api_purs : api_baseout
	{
		public api_pur[] purs;
	}
	/// <summary>
	/// Has datein and accepter but no dateout or chargeer, and no createid. api_purret has the
	/// opposite pairs, so the two cannot be mapped onto each other field for field.
	/// </summary>
	public class api_pur:api_basein
	{
		public string masterid;
		public string billdate;
		public string datein;
		public string purtype;
		public string plan;
		public string provide;public string providename;
		public string store;public string storename;
		public int qty;
		public decimal amount;
        public decimal famount;
        public string remark;
		public string diffremarkin;
		public string trafficremark;
		public string traffic;
		public string trafficno;
		public bool isanti;
		public string emp;public string empname;
		public string dep;public string depname;
		public string createtime;
        public string submiter;public string submitdate;
		public string accepter;public string acceptdate;
		public api_dt[] dts;
		public api_ms[] ms;
	}
	public class api_purrets : api_baseout
	{
		public api_purret[] purrets;
	}
	/// <summary>
	/// Has dateout and the chargeer/chargedate pair, where api_pur has datein and
	/// accepter/acceptdate.
	/// </summary>
	public class api_purret:api_basein
	{
		public string masterid;
		public string billdate;
		public string dateout;
		public string purrettype;
		public string plan;
		public string provide;public string providename;
		public string store;public string storename;
		public int qty;
		public decimal amount;
        public decimal famount;
        public string remark;
		public string diffremark;
		public string trafficremark;
		public string traffic;
		public string trafficno;
		public bool isanti;
		public string emp;public string empname;
		public string dep;public string depname;
		public string createtime;
        public string submiter;public string submitdate;
		public string chargeer;public string chargedate;
		public api_dt[] dts;
		public api_ms[] ms;
	}
	public class api_accbuyers : api_baseout
	{
		public api_accbuyer[] buyers;
	}
	public class api_accbuyer:api_basein
	{
		public string masterid;
		public string billdate;
		public string buyer;public string buyername;
		public string feetype;public string feetypename;
		public string paytype;public string paytypename;
		public decimal amount;
		/// <summary>
		/// orderamount is a second decimal next to amount. Neither is bounded by the other.
		/// </summary>
		public decimal orderamount;
		public string store;public string storename;
		public string origpaytype;public string origpaytypename;
		public string orig;public string origname;
		public string distype;
		public string emp;public string empname;
		public string dep;public string depname;
		public string remark;
		public bool isanti;
		public string createtime;
        public string submiter;public string submitdate;
	}
	
	public class api_accprovides : api_baseout
	{
		public api_accprovide[] provides;
	}
	/// <summary>
	/// Like api_accbuyer but with provide in place of buyer, and without orderamount or the orig
	/// and origpaytype pairs.
	/// </summary>
	public class api_accprovide:api_basein
	{
		public string masterid;
		public string billdate;
		public string provide;public string providename;
		public string feetype;public string feetypename;
		public string paytype;public string paytypename;
		public decimal amount;
		public string store;public string storename;
		public string emp;public string empname;
		public string dep;public string depname;
		public string remark;
		public bool isanti;
		public string createtime;
        public string submiter;public string submitdate;
	}
	
	public class api_defdeps : api_baseout
	{
		public api_defdep[] deps;
	}
	/// <summary>
	/// Every reference, such as pdep, emp and ass, is a code string with its name string beside it.
	/// No object links tie records together.
	/// </summary>
	public class api_defdep:api_basein
	{
		public string dep;
		public string depname;
		public string pdep;public string pdepname;
		public string emp;public string empname;
		public string ass;public string assname;
		public string createtime;
		public string modifytime;
	}
	public class api_defemps : api_baseout
	{
		public api_defemp[] emps;
	}
	public class api_defemp:api_basein
	{
		public string emp;
		public string empname;
		public string dep;public string depname;
		public string buyer;public string buyername;
        public string store; public string storename;
		public string duty;
        public string birthday;
		public string sex;
		public bool issaler;
		public bool isgm;
		public string adddate;
        public string turndate;
		/// <summary>
		/// isleft is a bool kept apart from the leftdate string, so the two can disagree: true with
		/// no date, or a date with false.
		/// </summary>
		public bool isleft;
		public string leftdate;
		public string mobil;
		public string post;
		public string remark;
		public string createtime;
		public string modifytime;
	}
	public class api_defbuyers : api_baseout
	{
		public api_defbuyer[] buyers;
	}
	/// <summary>
	/// Has modifytime as well as createtime. Both are strings, and nothing requires modifytime to
	/// come later.
	/// </summary>
	public class api_defbuyer:api_basein
	{
		public string buyer;public string buyername;
		public string orgtype;
		public string pbuyer;public string pbuyername;
		public string buyertype;public string buyertypename;
		public string fullname;
		public string remark;
		public string createtime;
		public string modifytime;
	}
	
	public class api_defprovides : api_baseout
	{
		public api_defprovide[] provides;
	}
	public class api_defprovide:api_basein
	{
		public string provide;
		public string providename;
		public string providetype;public string providetypename;
		public string fullname;
		public string address;
		public string phone;
		public string linkman;
		public string remark;
		public string createtime;
		public string modifytime;
	}
	public class api_defstores : api_baseout
	{
		public api_defstore[] stores;
	}
	public class api_defstore:api_basein
	{
		/// <summary>
		/// The address is split into code/name pairs for province, city and district plus a free
		/// address string. Nothing checks that they agree.
		/// </summary>
		public string store;
		public string storename;
		public string buyer;public string buyername;
		public string storetype;public string storetypename;
		public string storeflag;public string storeflagname;
		public string area;public string areaname;
		public string dep;public string depname;
		public string province;public string provincename;
		public string city;public string cityname;
		public string district;public string districtname;
		public string address;
		public string phone;
		public string linkman;
		public string remark;
		public string createtime;
		public string modifytime;
	}
	public class api_defpaytypes : api_baseout
	{
		public api_defpaytype[] paytypes;
	}
	/// <summary>
	/// Unlike the other def records, it has no base class. Its seven bool flags all start false.
	/// </summary>
	public class api_defpaytype
	{
		public string paytype;
		public string paytypename;
		public bool issystem;
		public bool isacc;
		public bool ispos;
		public bool isinn;
		public bool iscount;
		public bool isbonus;
		public bool isret;
		public string extcode;
		public string createtime;
		public string modifytime;
	}
	public class api_deffeetypes : api_baseout
	{
		public api_deffeetype[] feetypes;
	}
	public class api_deffeetype
	{
		public string feetype;
		public string feetypename;
		/// <summary>
		/// isadd and ismin are separate bools. Nothing stops both being true or both false.
		/// </summary>
		public bool isadd;
		public bool ismin;
		public bool issystem;
		public string feetypegrp;
		public string createtime;
		public string modifytime;
	}
     
    public class api_defgifts : api_baseout
    {
        public api_defgift[] defgifts;
    }
    public class api_defgift : api_basein
    {
        public string masterid;
        public decimal amount;
        public int qty;
		public string receiver;
        /// <summary>
        /// billdate and dateend are ints, while every other date in this file is a string. Code
        /// that copies dates between records must convert them.
        /// </summary>
        public int billdate;
        public int dateend;
        public decimal mindis;
        /// <summary>
        /// lefts and status are plain ints. Any range or set of allowed values lives outside this
        /// class.
        /// </summary>
        public int lefts;
        public string remark;

        public decimal mincnt;
        public decimal minfamt;

        public int status;
        public string createtime;
        public string modifytime;
        public string createid;
        public string modifyid;
        public bool isdel;
    }

    public class api_defgiftdts : api_baseout
    {
        public api_defgiftdt[] defgiftdts;
    }
    public class api_defgiftdt : api_basein
    {
        public string docno;

        public string innno;
        public string masterid;
        public decimal amount;
        public string vipno;
        public string retail;

        public bool locked;
        public string createid;

        /// <summary>
        /// This record uses createdate where other records use createtime. Code that maps by name
        /// must handle the two spellings.
        /// </summary>
        public string createdate;
        public string memo;
        public bool isdel;
    }

    public class api_viplogs : api_baseout
    {
        public api_viplog[] viplogs;
    }
    /// <summary>
    /// A plain record with no base class. viplogs arrays carry it directly.
    /// </summary>
    public class api_viplog
    {
        public string vipno;
        public string origviptype;
        public string destviptype;
        public string retailno;
        public string createtime;
    }
    public class api_outs : api_baseout
    {
        /// <summary>
        /// api_outs and api_ins share the element type api_outin and differ only in the name of the
        /// array field.
        /// </summary>
        public api_outin[] outs;
    }
    public class api_ins : api_baseout
    {
        public api_outin[] ins;
    }
	public class api_outin:api_basein
	{
		public string doctype;
		public string masterid; 
		public string billdate;
		public string dateout; 
		public string datein; 
        public string orig; public string origname;
        public string dest; public string destname;
		public string refno; 
		public int qty;
		/// <summary>
		/// qtyout and qtyin are strings, while qty is an int. In the same way, amountout and
		/// amountin are strings beside the decimal amount, so they need parsing before any
		/// arithmetic.
		/// </summary>
		public string qtyout; 
		public string qtyin; 
		public decimal amount;
		public string amountout; 
		public string amountin; 
		public string remark; 
		public string trafficremark; 
		public string traffic; 
		public string trafficno; 
		public string diffremark; 
		public string diffremarkin; 
		public string picked;
		public bool isanti;
		public string submiter; 
		public string submitdate; 
		public string chargeer; 
		public string chargedate; 
		public string accepter;
		public string acceptdate; 
        public string createtime; 
		public string modifytime; 
		/// <summary>
		/// One record can hold both an outdts and an indts array. Either can be null independently.
		/// </summary>
		public api_outdt[] outdts;
		public api_indt[] indts;
		public api_ms[] ms;
	}
    //卡券发放
    public class ybs_rst
    {
        /// <summary>
        /// Success, ErrorMsg and Data are PascalCase, unlike the lowercase fields elsewhere. A
        /// case-sensitive field mapper would need these exact spellings.
        /// </summary>
        public bool Success;
        public string ErrorMsg;
        /// <summary>
        /// Data stays null unless it is assigned, so read Success before reaching into
        /// Data.UnderLineSN.
        /// </summary>
        public ybs_AddCoupon Data;
    }
    //卡券发放
    public class ybs_AddCoupon
    {
        /// <summary>
        /// UnderLineSN is the only value the nested result carries.
        /// </summary>
        public string UnderLineSN;
    }
	//卡券发放
    public class ybs_cardno
    {
		/// <summary>
		/// Unlike ybs_rst, this result is flat: an int code, two message strings and cardNo sit
		/// beside Success, with no nested Data object.
		/// </summary>
		public bool Success;
		public int code;
		public string ErrorMsg;
		public string sub_msg;
		public string cardNo;
    }

}
