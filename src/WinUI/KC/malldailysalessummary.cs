namespace Normetro.Frame.WinUI.KC {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempurl.org")]
    public class malldailysalessummary {
        
        private string mallstorecodeField;
        
        private string mallidField;
        
        private string txdate_yyyymmddField;
        
        private string txtime_hhmmssField;
        
        private decimal ttlsalesqtyField;
        
        private decimal ttlsalesamtField;
        
        private int ttldoccountField;
        
        private int salesstorecountField;
        
        private int missuploadcountField;
        
        private int storemodifycountField;
        
        private string remarksField;
        
        public string mallstorecode {
            get {
                return this.mallstorecodeField;
            }
            set {
                this.mallstorecodeField = value;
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
        
        public decimal ttlsalesqty {
            get {
                return this.ttlsalesqtyField;
            }
            set {
                this.ttlsalesqtyField = value;
            }
        }
        
        public decimal ttlsalesamt {
            get {
                return this.ttlsalesamtField;
            }
            set {
                this.ttlsalesamtField = value;
            }
        }
        
        public int ttldoccount {
            get {
                return this.ttldoccountField;
            }
            set {
                this.ttldoccountField = value;
            }
        }
        
        public int salesstorecount {
            get {
                return this.salesstorecountField;
            }
            set {
                this.salesstorecountField = value;
            }
        }
        
        public int missuploadcount {
            get {
                return this.missuploadcountField;
            }
            set {
                this.missuploadcountField = value;
            }
        }
        
        public int storemodifycount {
            get {
                return this.storemodifycountField;
            }
            set {
                this.storemodifycountField = value;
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
