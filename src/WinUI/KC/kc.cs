namespace Normetro.Frame.WinUI.KC {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.ComponentModel;
    using System.Data;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempurl.org")]
    public partial class salestender {
        
        private int linenoField;
        
        private string tendercodeField;
        
        private short tendertypeField;
        
        private short tendercategoryField;
        
        private decimal payamountField;
        
        private decimal baseamountField;
        
        private decimal excessamountField;
        
        private string extendparamField;
        
        private string remarkField;
        
        /// <remarks/>
        public int lineno {
            get {
                return this.linenoField;
            }
            set {
                this.linenoField = value;
            }
        }
        
        /// <remarks/>
        public string tendercode {
            get {
                return this.tendercodeField;
            }
            set {
                this.tendercodeField = value;
            }
        }
        
        /// <remarks/>
        public short tendertype {
            get {
                return this.tendertypeField;
            }
            set {
                this.tendertypeField = value;
            }
        }
        
        /// <remarks/>
        public short tendercategory {
            get {
                return this.tendercategoryField;
            }
            set {
                this.tendercategoryField = value;
            }
        }
        
        /// <remarks/>
        public decimal payamount {
            get {
                return this.payamountField;
            }
            set {
                this.payamountField = value;
            }
        }
        
        /// <remarks/>
        public decimal baseamount {
            get {
                return this.baseamountField;
            }
            set {
                this.baseamountField = value;
            }
        }
        
        /// <remarks/>
        public decimal excessamount {
            get {
                return this.excessamountField;
            }
            set {
                this.excessamountField = value;
            }
        }
        
        /// <remarks/>
        public string extendparam {
            get {
                return this.extendparamField;
            }
            set {
                this.extendparamField = value;
            }
        }
        
        /// <remarks/>
        public string remark {
            get {
                return this.remarkField;
            }
            set {
                this.remarkField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempurl.org")]
    public partial class salestax {
        
        private decimal taxrateField;
        
        private decimal taxamountField;
        
        /// <remarks/>
        public decimal taxrate {
            get {
                return this.taxrateField;
            }
            set {
                this.taxrateField = value;
            }
        }
        
        /// <remarks/>
        public decimal taxamount {
            get {
                return this.taxamountField;
            }
            set {
                this.taxamountField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempurl.org")]
    public partial class salespromtion {
        
        private string promotionidField;
        
        private decimal promotionuseqtyField;
        
        private decimal promotionlessField;
        
        private decimal promotionpkgcountField;
        
        /// <remarks/>
        public string promotionid {
            get {
                return this.promotionidField;
            }
            set {
                this.promotionidField = value;
            }
        }
        
        /// <remarks/>
        public decimal promotionuseqty {
            get {
                return this.promotionuseqtyField;
            }
            set {
                this.promotionuseqtyField = value;
            }
        }
        
        /// <remarks/>
        public decimal promotionless {
            get {
                return this.promotionlessField;
            }
            set {
                this.promotionlessField = value;
            }
        }
        
        /// <remarks/>
        public decimal promotionpkgcount {
            get {
                return this.promotionpkgcountField;
            }
            set {
                this.promotionpkgcountField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempurl.org")]
    public partial class salesitem {
        
        private string iscounteritemcodeField;
        
        private int linenoField;
        
        private string storecodeField;
        
        private string mallitemcodeField;
        
        private string counteritemcodeField;
        
        private string itemcodeField;
        
        private string plucodeField;
        
        private string colorcodeField;
        
        private string sizecodeField;
        
        private string itemlotnumField;
        
        private string serialnumField;
        
        private string isdepositField;
        
        private string iswholesaleField;
        
        private short invttypeField;
        
        private decimal qtyField;
        
        private decimal exstk2salesField;
        
        private decimal originalpriceField;
        
        private decimal sellingpriceField;
        
        private string pricemodeField;
        
        private string priceapproveField;
        
        private string couponnumberField;
        
        private string coupongroupField;
        
        private string coupontypeField;
        
        private salesdiscount[] itemdiscountField;
        
        private decimal vipdiscountpercentField;
        
        private decimal vipdiscountlessField;
        
        private salespromtion[] promotionField;
        
        private decimal totaldiscountless1Field;
        
        private decimal totaldiscountless2Field;
        
        private decimal totaldiscountlessField;
        
        private salestax[] taxField;
        
        private decimal netamountField;
        
        private decimal bonusearnField;
        
        private string salesitemremarkField;
        
        private string refundreasoncodeField;
        
        private string extendparamField;
        
        /// <remarks/>
        public string iscounteritemcode {
            get {
                return this.iscounteritemcodeField;
            }
            set {
                this.iscounteritemcodeField = value;
            }
        }
        
        /// <remarks/>
        public int lineno {
            get {
                return this.linenoField;
            }
            set {
                this.linenoField = value;
            }
        }
        
        /// <remarks/>
        public string storecode {
            get {
                return this.storecodeField;
            }
            set {
                this.storecodeField = value;
            }
        }
        
        /// <remarks/>
        public string mallitemcode {
            get {
                return this.mallitemcodeField;
            }
            set {
                this.mallitemcodeField = value;
            }
        }
        
        /// <remarks/>
        public string counteritemcode {
            get {
                return this.counteritemcodeField;
            }
            set {
                this.counteritemcodeField = value;
            }
        }
        
        /// <remarks/>
        public string itemcode {
            get {
                return this.itemcodeField;
            }
            set {
                this.itemcodeField = value;
            }
        }
        
        /// <remarks/>
        public string plucode {
            get {
                return this.plucodeField;
            }
            set {
                this.plucodeField = value;
            }
        }
        
        /// <remarks/>
        public string colorcode {
            get {
                return this.colorcodeField;
            }
            set {
                this.colorcodeField = value;
            }
        }
        
        /// <remarks/>
        public string sizecode {
            get {
                return this.sizecodeField;
            }
            set {
                this.sizecodeField = value;
            }
        }
        
        /// <remarks/>
        public string itemlotnum {
            get {
                return this.itemlotnumField;
            }
            set {
                this.itemlotnumField = value;
            }
        }
        
        /// <remarks/>
        public string serialnum {
            get {
                return this.serialnumField;
            }
            set {
                this.serialnumField = value;
            }
        }
        
        /// <remarks/>
        public string isdeposit {
            get {
                return this.isdepositField;
            }
            set {
                this.isdepositField = value;
            }
        }
        
        /// <remarks/>
        public string iswholesale {
            get {
                return this.iswholesaleField;
            }
            set {
                this.iswholesaleField = value;
            }
        }
        
        /// <remarks/>
        public short invttype {
            get {
                return this.invttypeField;
            }
            set {
                this.invttypeField = value;
            }
        }
        
        /// <remarks/>
        public decimal qty {
            get {
                return this.qtyField;
            }
            set {
                this.qtyField = value;
            }
        }
        
        /// <remarks/>
        public decimal exstk2sales {
            get {
                return this.exstk2salesField;
            }
            set {
                this.exstk2salesField = value;
            }
        }
        
        /// <remarks/>
        public decimal originalprice {
            get {
                return this.originalpriceField;
            }
            set {
                this.originalpriceField = value;
            }
        }
        
        /// <remarks/>
        public decimal sellingprice {
            get {
                return this.sellingpriceField;
            }
            set {
                this.sellingpriceField = value;
            }
        }
        
        /// <remarks/>
        public string pricemode {
            get {
                return this.pricemodeField;
            }
            set {
                this.pricemodeField = value;
            }
        }
        
        /// <remarks/>
        public string priceapprove {
            get {
                return this.priceapproveField;
            }
            set {
                this.priceapproveField = value;
            }
        }
        
        /// <remarks/>
        public string couponnumber {
            get {
                return this.couponnumberField;
            }
            set {
                this.couponnumberField = value;
            }
        }
        
        /// <remarks/>
        public string coupongroup {
            get {
                return this.coupongroupField;
            }
            set {
                this.coupongroupField = value;
            }
        }
        
        /// <remarks/>
        public string coupontype {
            get {
                return this.coupontypeField;
            }
            set {
                this.coupontypeField = value;
            }
        }
        
        /// <remarks/>
        public salesdiscount[] itemdiscount {
            get {
                return this.itemdiscountField;
            }
            set {
                this.itemdiscountField = value;
            }
        }
        
        /// <remarks/>
        public decimal vipdiscountpercent {
            get {
                return this.vipdiscountpercentField;
            }
            set {
                this.vipdiscountpercentField = value;
            }
        }
        
        /// <remarks/>
        public decimal vipdiscountless {
            get {
                return this.vipdiscountlessField;
            }
            set {
                this.vipdiscountlessField = value;
            }
        }
        
        /// <remarks/>
        public salespromtion[] promotion {
            get {
                return this.promotionField;
            }
            set {
                this.promotionField = value;
            }
        }
        
        /// <remarks/>
        public decimal totaldiscountless1 {
            get {
                return this.totaldiscountless1Field;
            }
            set {
                this.totaldiscountless1Field = value;
            }
        }
        
        /// <remarks/>
        public decimal totaldiscountless2 {
            get {
                return this.totaldiscountless2Field;
            }
            set {
                this.totaldiscountless2Field = value;
            }
        }
        
        /// <remarks/>
        public decimal totaldiscountless {
            get {
                return this.totaldiscountlessField;
            }
            set {
                this.totaldiscountlessField = value;
            }
        }
        
        /// <remarks/>
        public salestax[] tax {
            get {
                return this.taxField;
            }
            set {
                this.taxField = value;
            }
        }
        
        /// <remarks/>
        public decimal netamount {
            get {
                return this.netamountField;
            }
            set {
                this.netamountField = value;
            }
        }
        
        /// <remarks/>
        public decimal bonusearn {
            get {
                return this.bonusearnField;
            }
            set {
                this.bonusearnField = value;
            }
        }
        
        /// <remarks/>
        public string salesitemremark {
            get {
                return this.salesitemremarkField;
            }
            set {
                this.salesitemremarkField = value;
            }
        }
        
        /// <remarks/>
        public string refundreasoncode {
            get {
                return this.refundreasoncodeField;
            }
            set {
                this.refundreasoncodeField = value;
            }
        }
        
        /// <remarks/>
        public string extendparam {
            get {
                return this.extendparamField;
            }
            set {
                this.extendparamField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class test_a_plus_bCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal test_a_plus_bCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class getversionCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal getversionCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class getcompanynameCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal getcompanynameCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class postsalescreateCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal postsalescreateCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public postsalescreateresponse Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((postsalescreateresponse)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class postdailysalessummaryCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal postdailysalessummaryCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public postdailysalessummaryresponse Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((postdailysalessummaryresponse)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class postdailysalessummary2CompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal postdailysalessummary2CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public postdailysalessummary2response Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((postdailysalessummary2response)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class postdailysalesestimatecreateCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal postdailysalesestimatecreateCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public postdailysalesestimatecreateresponse Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((postdailysalesestimatecreateresponse)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class postmalldailysalessummaryCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal postmalldailysalessummaryCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public postmalldailysalessummaryresponse Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((postmalldailysalessummaryresponse)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class postesalescreateCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal postesalescreateCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public postesalescreateresponse Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((postesalescreateresponse)(this.results[0]));
            }
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
public delegate void processdataCompletedEventHandler(object sender, processdataCompletedEventArgs e);

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
public delegate void testconnectCompletedEventHandler(object sender, testconnectCompletedEventArgs e);

namespace Normetro.Frame.Common {
    using System;
    using System.Collections.Generic;
    using System.Data;
    
    
    /// <summary>
    ///Barcode 的摘要说明
    ///</summary>
    internal interface IBarcode {
        
        string Encoded_Value { get; }
        
        string RawData { get; }
        
        List<string> Errors { get; }
    }
    
    /// <summary>
    ///数据提供者类的接口定义
    ///</summary>
    public interface IDataProvider {
        
        string POSTURL {
            get;
            set;
        }
        
        string POSTURLServer {
            get;
            set;
        }

        /// <summary>
        /// 服务器IP地址
        /// </summary>
        string POSTURLHost
        {
            get;
            set;
        }

        string TOKEN
        {
            get;
            set;
        }
        
        void SetPostUrl(string url);
        
        /// <summary>
        /// 连接用户标识
        /// </summary>
        string ConnUser { get; }
        
        /// <summary>
        /// 连接字符串
        /// </summary>
        string ConnectionString { get; }

        #region 数据访问方法

        /// <summary>
        /// 执行SQL语句或存储过程，返回查询的第一行第一列的值，其他返回null
        /// </summary>
        /// <param name="proc">存储过程名或SQL语句</param>
        /// <param name="args">可变长参数列表</param>
        /// <returns>首行首列的数据</returns>
        string ExecuteScalar(string proc, params object[] args);

        /// <summary>
        /// 执行SQL语句，返回查询的第一行第一列的值，其他返回null
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="args">可变长参数列表</param>
        /// <returns>返回首行首列的数据</returns>
        string ExecuteScalarStr(string sql, params object[] args);

        /// <summary>
        /// 执行SQL语句，返回查询的第一行第一列的值，其他返回null
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="args">可变长参数列表</param>
        /// <returns>返回首行首列的数据</returns>
        string ExecuteScalarSql(string sql, params object[] args);

        /// <summary>
        /// 执行存储过程，返回执行完存储过程间所有SET NOCOUNT OFF下DML操作的影响数
        /// </summary>
        /// <param name="proc">存储过程名</param>
        /// <param name="args">可变长参数列表</param>
        /// <returns>执行完存储过程间所有SET NOCOUNT OFF下DML操作的影响数</returns>
        int ExecuteNonQuery(string proc, params object[] args);

        /// <summary>
        /// 执行SQL语句，返回SQL语句执行时所有SET NOCOUNT OFF下DML操作的影响数
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="args">可变长参数列表</param>
        /// <returns></returns>
        int ExecuteNonQueryStr(string sql, params object[] args);

        /// <summary>
        /// 执行指定的存储过程，返回IDataReader
        /// 注: 由于使用DataReader方式效率最高,故特提供此方法
        ///     但是DataReader总保持数据库连结,因此使用时请尽快关闭
        /// </summary>
        /// <param name="proc">存储过程及参数列表</param>
        /// <param name="args">可变长参数列表</param>
        /// <returns>返回IDataReader</returns>
        IDataReader ExecuteReader(string proc, params object[] args);

        /// <summary>
        /// 执行SQL语句,返回IDataReader
        /// 注: 由于使用DataReader方式效率最高,故特提供此方法
        ///     但是DataReader总保持数据库连结,因此使用时请尽快关闭
        /// </summary>
        /// <param name="sql">SQL语句及参数列表</param>
        /// <param name="args">可变长参数列表</param>
        /// <returns>返回IDataReader</returns>
        IDataReader ExecuteReaderStr(string sql, params object[] args);

        /// <summary>
        /// 执行指定的存储过程，返回DataSet
        /// </summary>
        /// <param name="proc">存储过程及参数列表</param>
        /// <param name="args">可变长参数列表</param>
        /// <returns>返回数据集</returns>
        DataSet ExecuteDataSet(string proc, params object[] args);

        /// <summary>
        /// 执行指定的存储过程，返回DataTable
        /// </summary>
        /// <param name="proc">存储过程及参数列表</param>
        /// <param name="args">可变长参数列表</param>
        /// <returns></returns>
        DataTable ExecuteDataTable(string proc, params object[] args);

        /// <summary>
        /// 执行SQL语句，返回DataTable
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="args">可变长参数列表</param>
        /// <returns>返回数据集</returns>
        DataTable ExecuteDataTableStr(string sql, params object[] args);

        /// <summary>
        /// 执行指定的存储过程,返回DataSet
        /// </summary>
        /// <param name="proc">存储过程及参数列表</param>
        /// <param name="rsts">存储过程的返回数据集个数</param>
        /// <param name="args">可变长参数列表</param>
        /// <returns>返回数据集</returns>
        DataSet ExecuteDataSetMT(string proc, int rsts, params object[] args);

        /// <summary>
        /// 执行SQL语句,返回DataSet,SQL语句必须为单条SELECT语句
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="args">可变长参数列表</param>
        /// <returns>返回数据集</returns>
        DataSet ExecuteDataSetStr(string sql, params object[] args);

        /// <summary>
        /// 执行SQL语句,返回DataSet,SQL语句必须为单条SELECT语句
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <returns>返回数据集</returns>
        DataSet ExecuteDataSetStrMT(string sql);

        /// <summary>
        /// 执行SQL语句,返回DataSet
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="args">可变长参数列表</param>
        /// <returns>返回数据集</returns>
        DataSet ExecuteDataSetSql(string sql, params object[] args);

        /// <summary>
        /// 执行SQL语句,返回DataSet
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="rsts">存储过程的返回数据集个数</param>
        /// <param name="args">可变长参数列表</param>
        /// <returns>返回数据集</returns>
        DataSet ExecuteDataSetSqlMT(string sql, int rsts, params object[] args);

        /// <summary>
        /// 执行指定的存储过程,返回DataRow
        /// </summary>
        /// <param name="proc">存储过程及参数列表</param>
        /// <param name="args">可长变参数列表</param>
        /// <returns>返回数据行</returns>
        DataRow ExecuteDataRow(string proc, params object[] args);

        /// <summary>
        /// 执行SQL语句,返回DataRow;等价于执行存储过程,返回DataRow
        /// </summary>
        /// <param name="sql">存储过程及参数列表</param>
        /// <param name="args"></param>
        /// <returns>返回数据行</returns>
        DataRow ExecuteDataRowStr(string sql, params object[] args);

        /// <summary>
        /// 执行SQL语句,返回DataRow
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="args">可变长参数列表</param>
        /// <returns>返回数据行</returns>
        DataRow ExecuteDataRowSql(string sql, params object[] args);

        /// <summary>
        /// 执行指定的存储过程,返回DataSet
        /// </summary>
        /// <param name="proc">存储过程及参数列表</param>
        /// <param name="args">可变长参数列表</param>
        /// <returns></returns>
        DataSet ExecuteTrans(string proc, params object[] args);

        /// <summary>
        /// 执行指定的存储过程,返回DataSet
        /// </summary>
        /// <param name="proc">存储过程及参数列表</param>
        /// <param name="rsts">存储过程的返回数据集个数</param>
        /// <param name="args">可变长参数列表</param>
        /// <returns>返回数据集</returns>
        DataSet ExecuteTransMT(string proc, int rsts, params object[] args);

        /// <summary>
        /// 执行SQL语句,返回DataSet
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="args">可变长参数列表</param>
        /// <returns>返回数据集</returns>
        DataSet ExecuteTransSql(string sql, params object[] args);

        /// <summary>
        /// 执行SQL语句,返回DataSet,SQL语句必须为存储过程或单条SELECT语句
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="rsts">存储过程的返回数据集个数</param>
        /// <param name="args">可变长参数列表</param>
        /// <returns>返回数据集</returns>
        DataSet ExecuteTransSqlMT(string sql, int rsts, params object[] args);

        #endregion

        #region 网络请求方法

        /// <summary>
        /// 网络请求,查询
        /// </summary>
        /// <param name="type">数据类型,为"sql"或"proc"</param>
        /// <param name="query">查询语句或存储过程名称</param>
        /// <param name="args">参数列表</param>
        /// <returns>执行结果</returns>
        JsonOut PostHttp(string type, string query, params object[] args);

        JsonOut PostHttp(string type, int timeout, string query, params object[] args);

        /// <summary>
        /// 网络请求,存储过程,多结果集
        /// </summary>
        /// <param name="type">数据类型,此处应为"proc:rs1number"</param>
        /// <param name="query">存储过程名称</param>
        /// <param name="rsts">返回结果集数量</param>
        /// <param name="args">参数列表</param>
        /// <returns>执行结果</returns>
        JsonOut PostHttpMT(string type, string query, int rsts, params object[] args);

        #endregion

        DateTime GetTimeStamp();
        DateTime GetDate();
        
        string GetSysVar(int code, int cid);
        
        void SetSysVar(int code, int cid, string val);
        
        DataTable GetSysVars(string codes, int cid);
        
        DataTable GetUserVars(string codes, int userid);

        /// <summary>
        /// 绑定待保存的数据集，ExecSaveSQL 把其中的改动写回数据库
        /// </summary>
        void BindData(DataSet ds);

        void ExecSaveSQL();

        /// <summary>
        /// 执行存储过程，错误信息放入 msg 而不抛出
        /// </summary>
        void Execute(string proc, object[] args, ref string msg);
        
        int TimeOut {
            get;
            set;
        }
    }

    [Flags()]
    public enum ActionType {
        
        Search = 1,
        
        Insert = 8,
        
        Update = 16,
        
        Delete = 32,
        
        Submit = 64,
        
        Unsubmit = 128,
        
        Revert = 256,
        
        Export = 512,
        
        ImpAnti = 1024,
    
        None = 0,

        NA = 2,

        NotExists = 4,
    }
    
    public enum AggrType {
        
        DCSum = 1,
        
        DCCount = 2,
        
        DCAvg = 4,
        
        DCMax = 8,
        
        DCMin = 16,
    }
    
    public enum AlignmentPositions {
        
        CENTER = 0,
        
        LEFT = 1,
        
        RIGHT = 2,
    }
    
    public enum BackType {
        
        Prevs = 1,
        
        First = 2,
        
        Every = 4,
    }

    public delegate bool ClickEventHandler(object sender, ClickArgs e);
    
    public delegate void CloseHandler(string msg);
    
    public enum CompareType {
        
        Big = 1,
        
        BigEqu = 2,
        
        Small = 3,
        
        SmallEqu = 4,
        
        Equal = 5,
        
        NotEqu = 6,
        
        Include = 7,
        
        NotInclude = 8,
        
        StartsWith = 9,
        
        EndsWith = 10,
        
        StartsNotWith = 11,
        
        EndsNotWith = 12,
    }
    
    [Flags()]
    public enum ContentType {
        
        Custom = 1,
        
        List = 2,
        
        Cube = 4,
    }
    
    public enum ControlType {
        
        Label = 1,
        
        TextBox = 2,
        
        Button = 4,
        
        ListBox = 8,
        
        ComboBox = 16,
        
        DateTimePicker = 32,
        
        CheckBox = 64,
        
        NumericUpDown = 128,
        
        GroupBox = 256,
        
        ListView = 512,
        
        RichText = 1024,
    }
    
    public enum DataType {
        
        String = 1,
        
        Decimal = 2,
        
        DateTime = 4,
        
        Boolean = 8,
        
        Guid = 16,
        
        Status = 32,
        
        HyperLink = 64,
    }
    
    public enum DateTimeFormat {
        
        Long = 1,
        
        Short = 2,
        
        Time = 4,
        
        Custom = 8,
    }
    
    public enum EditType {
        
        Default = 0,
        
        OK = 1,
        
        Cancel = 2,
        
        Apply = 3,
        
        Submit = 4,
        
        Unsubmit = 5,
        
        Print = 6,
    }
    
    [Flags()]
    public enum FieldType {
        
        CREATEID = 1,
        
        CREATETIME = 2,
        
        MODIFYID = 4,
        
        MODIFYTIME = 8,
        
        ISDEL = 16,
    }
    
    [Flags()]
    public enum InputType {
        
        Null = 1,
        
        Input = 2,
        
        ForeignKey = 4,
        
        DocNo = 8,
        
        SubItem = 16,
        
        Status = 32,
        
        Others = 64,
        
        Copy = 128,
        
        Enum = 256,
        
        Custom = 512,
        
        Filter = 1024,
    
        Date = 2048,
    }
    
    public enum JoinType {
        
        LEFT_JOIN = 1,
        
        RIGHT_JOIN = 2,
        
        INNER_JOIN = 4,
        
        FULL_JOIN = 8,
    }
    
    public enum LabelPositions {
        
        TOPLEFT = 0,
        
        TOPCENTER = 1,
        
        TOPRIGHT = 2,
        
        BOTTOMLEFT = 3,
        
        BOTTOMCENTER = 4,
        
        BOTTOMRIGHT = 5,
    }
    
    public enum Limitproprice {
        
        Null = 0,
        
        Desc = 1,
        
        Asc = 2,
        
        Bottom = 4,
        
        Top = 8,
    }
    
    public enum MatrixType {
        
        Style = 0,
        
        Sku = 1,
        
        SerialNo = 2,
    }
    
    public enum MatrixTypeMat {
        
        MatGrp = 0,
        
        Mat = 1,
        
        SerialNo = 2,
    }
    
    public enum MemberType {
        
        Head = 1,
        
        Shop = 2,
        
        User = 4,
        
        Custom = 8,
    }
    
    
    /// <summary>
    /// 菜单类型枚举类
    /// </summary>
    public enum MenuType {
        
        File = 0,
        
        Refresh = 1,
        
        Profile = 2,
        
        ChangePswd = 3,
        
        Relogin = 4,
        
        Security = 5,
        
        Message = 6,
        
        SSO = 7,
        
        Emax = 8,
        
        Exit = 9,
        
        Windows = 10,
        
        Cascade = 11,
        
        ArrangeIcons = 12,
        
        TileHorizontal = 13,
        
        TileVertical = 14,
        
        MenuTree = 15,
        
        PosMain = 16,
        
        CloseAll = 17,
        
        Help = 18,
        
        Contents = 19,
        
        Register = 20,
        
        Upgrade = 21,
        
        Contact = 22,
        
        PosImage = 23,
        
        DbProc = 24,
        
        PosZ = 25,
        
        PosX = 26,
        
        PosM = 27,
        
        PosA = 28,
        
        PosS = 29,
        
        PosD = 30,
        
        PosO = 31,
        
        PosI = 32,
        
        PosN = 33,
        
        PosStatus = 34,
        
        PosR = 35,
        
        PosT = 36,
        
        PosY = 37,
        
        PosU = 38,
        
        PosQ = 39,
        
        PosW = 40,
        
        PosE = 41,
        
        About = 42,
        
        Ribbon = 43,
        
        Toolbar = 44,
        
        Online = 45,
        
        eShop = 46,
        
        eShopRetail = 47,
        
        eShopStock = 48,
        
        LdBase = 49,
        
        LdStock = 50,
        
        LdRetail = 51,
        
        UpRetail = 52,
        
        LdAdd = 53,
        
        LdAll = 54,
        
        LdDel = 55,

        LdBak = 56,

        LdAuto = 57,

        PosReg = 58,
    }
    
    public enum OrientType {
        
        DCHidden = 1,
        
        DCColumn = 2,
        
        DCRow = 4,
        
        DCData = 8,
        
        DCPage = 16,
    
        Data = DCData,
    }
    
    /// <summary>
    /// 权限类型枚举类
    /// </summary>
    [Flags()]
    public enum PermisType {
        
        InsertDisp = 1,
        
        InsertEdit = 2,
        
        ModifyDisp = 4,
        
        ModifyEdit = 8,
        
        ListDisp = 16,
        
        ListEdit = 32,
        
        SearchDisp = 64,
        
        LineEnd = 256,
        
        Unique = 512,
        
        LineBeg = 1024,
        
        Letter = 2048,
        
        MergSame = 4096,
        
        HyperLink = 8192,
        
        FrozenCols = 16384,
        
        DefEdit = 32768,
        
        DefLast = 65536,
        
        NoExport = 131072,
        
        APPLIST = 262144,
    
        Edit = InsertDisp | InsertEdit | ModifyDisp | ModifyEdit | ListDisp | ListEdit,

        // 只在列表中显示、不可录入（引用订单的库存列）
        Inv = ListDisp,
    }
    
    
    /// <summary>
    /// 文件类型枚举类
    /// </summary>
    public enum ProFileType {
        
        Sql = 0,
        
        Rpt = 1,
    }
    
    /// <summary>
    /// 属性类型
    /// </summary>
    [Flags()]
    public enum PropType {
        
        Horizontal = 1,
        
        LabelColon = 2,
        
        LabelShow = 4,
        
        Multi = 8,
        
        TmpSql = 16,
        
        Required = 32,
        
        ProcAlways = 64,
        
        ProcCheck = 128,
        
        ProcClose = 256,
        
        ProcSave = 512,
        
        NoDrop = 1024,
        
        Scan = 2048,
        
        NoForeign = 4096,
        
        ImportKey = 8192,
    
        // 字段取 SummaryExpr 计算（同 TmpSql，见 Column.FullName）
        Summary = TmpSql,
    }
    
    public enum RSAType {
        
        RSA = 0,
        
        RSA2 = 1,
    }
    
    public enum RefType {
        
        Noaction = 1,
        
        Cascade = 2,
        
        Setnull = 4,
    }
    
    public enum RetailType {
        
        Retail = 1,
        
        RetailFull = 2,
        
        RetailZero = 4,
        
        RetailRet = 8,

        RetailOrd = 16,

        RetailOrdAcp = 32,

        RetailOrdRej = 64,
    
        Normal = Retail,

        Full = RetailFull,

        Gift = RetailZero,

        Return = RetailRet,

        Order = RetailOrd,
    }
    
    public enum RibbonSize {
        
        Small = 0,
        
        Medium = 1,
        
        Large = 2,
    }
    
    public enum SaveTypes {
        
        JPG = 0,
        
        BMP = 1,
        
        PNG = 2,
        
        GIF = 3,
        
        TIFF = 4,
        
        UNSPECIFIED = 5,
    }
    
    public enum SearchType {
        
        Like = 0,
        
        Exact = 1,
        
        StartsWith = 2,
        
        EndsWith = 3,
    }
    
    /// <summary>
    /// 选择类型枚举类
    /// </summary>
    public enum SelectType {
        
        Null = 1,
        
        Cascade = 2,
        
        DispFilter = 4,
        
        SubItem = 8,
        
        Detail = 16,
        
        SysColor = 32,
    }
    
    public enum SerializeType {
        
        Binary = 0,
        
        Soap = 1,
        
        Xml = 2,
    }
    
    public enum Severity {
        
        Unspecified = 0,
        
        Information = 1,
        
        Warning = 2,
        
        Error = 3,
    }
    
    /// <summary>
    /// 界面类型枚举类
    /// </summary>
    public enum ShapeType {
        
        FuncMin = 1,
        
        Normal = 2,
        
        FuncMax = 3,
        
        Replace = 4,
    }
    
    public enum ShowType {
        
        Summary = 2,
        
        WrapText = 64,
        
        Print = 128,
        
        BusPrint = 256,
        
        Matrix = 512,
        
        Mass = 1024,
        
        NoSort = 2048,
        
        MasterCode = 4096,
        
        MultiIndex = 16384,
        
        ComboAll = 32768,
        
        NoImport = 65536,
    }
    
    /// <summary>
    /// 签核显示方式
    /// </summary>
    public enum SignDispType {
        
        DispAll = 1,
        
        DispSelf = 2,
        
        DispNode = 4,
    }
    
    /// <summary>
    /// 签核类型枚举
    /// </summary>
    public enum SignType {
        
        Disabled = 0,
        
        Enabled = 1,
        
        Must = 2,
    }
    
    public enum SourceField {

        /// <summary>
        /// 基表字段
        /// </summary>
        Entity = 0,
        
        /// <summary>
        /// 虚拟字段
        /// </summary>
        Virtual = 1,
    }
    /// <summary>
    /// 数据来源类型
    /// </summary>
    [Flags()]
    public enum SourceType {
        
        Table = 1,
        
        View = 2,
        
        Refer = 4,
        
        Copy = 8,
    }
    [Flags()]
    public enum StepType {
        
        New = 1,
        
        Todo = 2,
        
        Hang = 4,
        
        Next = 8,
        
        Back = 16,
        
        Skip = 32,
    }
    
    /// <summary>
    /// 同步类型枚举
    /// </summary>
    public enum SyncType {
        
        Disabled = 0,
        
        Enabled = 1,
        
        Must = 2,
    }
    
    public enum ToolBarType {
        
        Select = 256,
        
        Insert = 512,
        
        Update = 768,
        
        SaveAll = 1024,
        
        Delete = 1280,
        
        Revert = 1536,
        
        Submit = 1792,
        
        Unsubmit = 2048,
        
        Switch = 4096,
        
        GoUp = 4097,
        
        GoDown = 4098,
        
        Filter = 4352,
        
        Print = 4608,
        
        PageSetup = 4609,
        
        PrintPreview = 4610,
        
        PrintReady = 4611,
        
        Export = 4864,
        
        ExportToHTML = 4865,
        
        ExportToExcel = 4866,
        
        ExportToPDF = 4867,
        
        ExportToData = 4868,
        
        ExportToCube = 4869,
        
        ExportToPrint = 4870,
        
        Erase = 4873,
        
        Import = 5120,
        
        ImportBox = 5121,
        
        ImpCopy = 5122,
        
        ImpUncopy = 5123,
        
        ImpAnti = 5124,

        Others = 8192,

        Collapse = 8448,

        Expand = 8704,

        Close = 8960,
    }
}
