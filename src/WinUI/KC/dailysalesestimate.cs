namespace Normetro.Frame.WinUI.KC {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempurl.org")]
    public class dailysalesestimate {
        
        private string localstorecodeField;
        
        private string txdate_yyyymmddField;
        
        private string txtime_hhmmssField;
        
        private string mallidField;
        
        private string storecodeField;
        
        private string tillidField;
        
        private string txdocnoField;
        
        private decimal estsalesqtyField;
        
        private decimal estsalesamtField;
        
        private int estdoccountField;
        
        private string cashierField;
        
        private string issuedate_yyyymmddField;
        
        private string remarksField;
        
        public string localstorecode {
            get {
                return this.localstorecodeField;
            }
            set {
                this.localstorecodeField = value;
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
        
        public string txdocno {
            get {
                return this.txdocnoField;
            }
            set {
                this.txdocnoField = value;
            }
        }
        
        public decimal estsalesqty {
            get {
                return this.estsalesqtyField;
            }
            set {
                this.estsalesqtyField = value;
            }
        }
        
        public decimal estsalesamt {
            get {
                return this.estsalesamtField;
            }
            set {
                this.estsalesamtField = value;
            }
        }
        
        public int estdoccount {
            get {
                return this.estdoccountField;
            }
            set {
                this.estdoccountField = value;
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
        
        public string issuedate_yyyymmdd {
            get {
                return this.issuedate_yyyymmddField;
            }
            set {
                this.issuedate_yyyymmddField = value;
            }
        }
        
        public string remarks {
            get {
                return this.remarksField;
            }
            set {
                this.remarksField = value;
            }
        }
    }
}
