namespace Normetro.Frame.WinUI.KC {
    using System.Xml.Serialization;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempurl.org")]
    public class esalesitem {
        
        private int linenoField;
        
        private string itemcodeField;
        
        private decimal qtyField;
        
        private decimal discountamountField;
        
        private decimal netamountField;
        
        private decimal bonusearnField;
        
        private string extendparamField;
        
        private string salesitemremarkField;
        
        public int lineno {
            get {
                return this.linenoField;
            }
            set {
                this.linenoField = value;
            }
        }
        
        public string itemcode {
            get {
                return this.itemcodeField;
            }
            set {
                this.itemcodeField = value;
            }
        }
        
        public decimal qty {
            get {
                return this.qtyField;
            }
            set {
                this.qtyField = value;
            }
        }
        
        public decimal discountamount {
            get {
                return this.discountamountField;
            }
            set {
                this.discountamountField = value;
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
        
        public decimal bonusearn {
            get {
                return this.bonusearnField;
            }
            set {
                this.bonusearnField = value;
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
        
        public string salesitemremark {
            get {
                return this.salesitemremarkField;
            }
            set {
                this.salesitemremarkField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempurl.org")]
    public class esaleshdr {
        
        private string txdate_yyyymmddField;
        
        private string txtime_hhmmssField;
        
        private string mallidField;
        
        private string storecodeField;
        
        private string tillidField;
        
        private string txdocnoField;
        
        private string cashierField;
        
        private string vipcodeField;
        
        private string salesmanField;
        
        private decimal netqtyField;
        
        private decimal netamountField;

        private string extendparamField;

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
        
        public string txdocno {
            get {
                return this.txdocnoField;
            }
            set {
                this.txdocnoField = value;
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
        
        public decimal netqty {
            get {
                return this.netqtyField;
            }
            set {
                this.netqtyField = value;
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
        
        public string extendparam {
            get {
                return this.extendparamField;
            }
            set {
                this.extendparamField = value;
            }
        }
    }
}
