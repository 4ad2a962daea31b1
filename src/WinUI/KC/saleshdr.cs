namespace Normetro.Frame.WinUI.KC {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempurl.org")]
    public class saleshdr {
        
        private string localstorecodeField;
        
        private string reservedocnoField;
        
        private string txdate_yyyymmddField;
        
        private string txtime_hhmmssField;
        
        private string mallidField;
        
        private string storecodeField;
        
        private string tillidField;
        
        private string salestypeField;
        
        private string txdocnoField;
        
        private string orgtxdate_yyyymmddField;
        
        private string orgstorecodeField;
        
        private string orgtillidField;
        
        private string orgtxdocnoField;
        
        private string mallitemcodeField;
        
        private string cashierField;
        
        private string vipcodeField;
        
        private string salesmanField;
        
        private string demographiccodeField;
        
        private string demographicdataField;
        
        private decimal netqtyField;
        
        private decimal originalamountField;
        
        private decimal sellingamountField;
        
        private string couponnumberField;
        
        private string coupongroupField;
        
        private string coupontypeField;
        
        private short couponqtyField;
        
        private salesdiscount[] totaldiscountField;
        
        private decimal ttltaxamount1Field;
        
        private decimal ttltaxamount2Field;
        
        private decimal netamountField;
        
        private decimal paidamountField;
        
        private decimal changeamountField;
        
        private string priceincludetaxField;
        
        private string shoptaxgroupField;
        
        private string extendparamField;
        
        private string invoicetitleField;
        
        private string invoicecontentField;
        
        private string issuebyField;
        
        private string issuedate_yyyymmddField;
        
        private string issuetime_hhmmssField;
        
        private string ecordernoField;
        
        private string buyerremarkField;
        
        private string orderremarkField;
        
        private string statusField;
        
        private string ttpossalesdocnoField;
        
        public string localstorecode {
            get {
                return this.localstorecodeField;
            }
            set {
                this.localstorecodeField = value;
            }
        }
        
        public string reservedocno {
            get {
                return this.reservedocnoField;
            }
            set {
                this.reservedocnoField = value;
            }
        }
        
        public string txdate_yyyymmdd {
            get {
                return this.txdate_yyyymmddField;
            }
            set {
                this.txdate_yyyymmddField = value;
            }
        }
        
        public string txtime_hhmmss {
            get {
                return this.txtime_hhmmssField;
            }
            set {
                this.txtime_hhmmssField = value;
            }
        }
        
        public string mallid {
            get {
                return this.mallidField;
            }
            set {
                this.mallidField = value;
            }
        }
        
        public string storecode {
            get {
                return this.storecodeField;
            }
            set {
                this.storecodeField = value;
            }
        }
        
        public string tillid {
            get {
                return this.tillidField;
            }
            set {
                this.tillidField = value;
            }
        }
        
        public string salestype {
            get {
                return this.salestypeField;
            }
            set {
                this.salestypeField = value;
            }
        }
        
        public string txdocno {
            get {
                return this.txdocnoField;
            }
            set {
                this.txdocnoField = value;
            }
        }
        
        public string orgtxdate_yyyymmdd {
            get {
                return this.orgtxdate_yyyymmddField;
            }
            set {
                this.orgtxdate_yyyymmddField = value;
            }
        }
        
        public string orgstorecode {
            get {
                return this.orgstorecodeField;
            }
            set {
                this.orgstorecodeField = value;
            }
        }
        
        public string orgtillid {
            get {
                return this.orgtillidField;
            }
            set {
                this.orgtillidField = value;
            }
        }
        
        public string orgtxdocno {
            get {
                return this.orgtxdocnoField;
            }
            set {
                this.orgtxdocnoField = value;
            }
        }
        
        public string mallitemcode {
            get {
                return this.mallitemcodeField;
            }
            set {
                this.mallitemcodeField = value;
            }
        }
        
        public string cashier {
            get {
                return this.cashierField;
            }
            set {
                this.cashierField = value;
            }
        }
        
        public string vipcode {
            get {
                return this.vipcodeField;
            }
            set {
                this.vipcodeField = value;
            }
        }
        
        public string salesman {
            get {
                return this.salesmanField;
            }
            set {
                this.salesmanField = value;
            }
        }
        
        public string demographiccode {
            get {
                return this.demographiccodeField;
            }
            set {
                this.demographiccodeField = value;
            }
        }
        
        public string demographicdata {
            get {
                return this.demographicdataField;
            }
            set {
                this.demographicdataField = value;
            }
        }
        
        public decimal netqty {
            get {
                return this.netqtyField;
            }
            set {
                this.netqtyField = value;
            }
        }
        
        public decimal originalamount {
            get {
                return this.originalamountField;
            }
            set {
                this.originalamountField = value;
            }
        }
        
        public decimal sellingamount {
            get {
                return this.sellingamountField;
            }
            set {
                this.sellingamountField = value;
            }
        }
        
        public string couponnumber {
            get {
                return this.couponnumberField;
            }
            set {
                this.couponnumberField = value;
            }
        }
        
        public string coupongroup {
            get {
                return this.coupongroupField;
            }
            set {
                this.coupongroupField = value;
            }
        }
        
        public string coupontype {
            get {
                return this.coupontypeField;
            }
            set {
                this.coupontypeField = value;
            }
        }
        
        public short couponqty {
            get {
                return this.couponqtyField;
            }
            set {
                this.couponqtyField = value;
            }
        }
        
        public salesdiscount[] totaldiscount {
            get {
                return this.totaldiscountField;
            }
            set {
                this.totaldiscountField = value;
            }
        }
        
        public decimal ttltaxamount1 {
            get {
                return this.ttltaxamount1Field;
            }
            set {
                this.ttltaxamount1Field = value;
            }
        }
        
        public decimal ttltaxamount2 {
            get {
                return this.ttltaxamount2Field;
            }
            set {
                this.ttltaxamount2Field = value;
            }
        }
        
        public decimal netamount {
            get {
                return this.netamountField;
            }
            set {
                this.netamountField = value;
            }
        }
        
        public decimal paidamount {
            get {
                return this.paidamountField;
            }
            set {
                this.paidamountField = value;
            }
        }
        
        public decimal changeamount {
            get {
                return this.changeamountField;
            }
            set {
                this.changeamountField = value;
            }
        }
        
        public string priceincludetax {
            get {
                return this.priceincludetaxField;
            }
            set {
                this.priceincludetaxField = value;
            }
        }
        
        public string shoptaxgroup {
            get {
                return this.shoptaxgroupField;
            }
            set {
                this.shoptaxgroupField = value;
            }
        }
        
        public string extendparam {
            get {
                return this.extendparamField;
            }
            set {
                this.extendparamField = value;
            }
        }
        
        public string invoicetitle {
            get {
                return this.invoicetitleField;
            }
            set {
                this.invoicetitleField = value;
            }
        }
        
        public string invoicecontent {
            get {
                return this.invoicecontentField;
            }
            set {
                this.invoicecontentField = value;
            }
        }
        
        public string issueby {
            get {
                return this.issuebyField;
            }
            set {
                this.issuebyField = value;
            }
        }
        
        public string issuedate_yyyymmdd {
            get {
                return this.issuedate_yyyymmddField;
            }
            set {
                this.issuedate_yyyymmddField = value;
            }
        }
        
        public string issuetime_hhmmss {
            get {
                return this.issuetime_hhmmssField;
            }
            set {
                this.issuetime_hhmmssField = value;
            }
        }
        
        public string ecorderno {
            get {
                return this.ecordernoField;
            }
            set {
                this.ecordernoField = value;
            }
        }
        
        public string buyerremark {
            get {
                return this.buyerremarkField;
            }
            set {
                this.buyerremarkField = value;
            }
        }
        
        public string orderremark {
            get {
                return this.orderremarkField;
            }
            set {
                this.orderremarkField = value;
            }
        }
        
        public string status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        public string ttpossalesdocno {
            get {
                return this.ttpossalesdocnoField;
            }
            set {
                this.ttpossalesdocnoField = value;
            }
        }
    }
}
