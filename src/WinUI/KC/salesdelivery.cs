namespace Normetro.Frame.WinUI.KC {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempurl.org")]
    public class salesdelivery {
        
        private string receiver_nameField;
        
        private string receiver_countryField;
        
        private string receiver_provinceField;
        
        private string receiver_cityField;
        
        private string receiver_districtField;
        
        private string receiver_address1Field;
        
        private string receiver_address2Field;
        
        private string receiver_address3Field;
        
        private string receiver_address4Field;
        
        private string receiver_postalField;
        
        private string receiver_mobileField;
        
        private string receiver_phoneField;
        
        private string logisticscompanyField;
        
        private string logisticsdocnoField;
        
        private string expectdeliverydate_yyyymmddField;
        
        private string deliveryremarksField;
        
        public string receiver_name {
            get {
                return this.receiver_nameField;
            }
            set {
                this.receiver_nameField = value;
            }
        }
        
        public string receiver_country {
            get {
                return this.receiver_countryField;
            }
            set {
                this.receiver_countryField = value;
            }
        }
        
        public string receiver_province {
            get {
                return this.receiver_provinceField;
            }
            set {
                this.receiver_provinceField = value;
            }
        }
        
        public string receiver_city {
            get {
                return this.receiver_cityField;
            }
            set {
                this.receiver_cityField = value;
            }
        }
        
        public string receiver_district {
            get {
                return this.receiver_districtField;
            }
            set {
                this.receiver_districtField = value;
            }
        }
        
        public string receiver_address1 {
            get {
                return this.receiver_address1Field;
            }
            set {
                this.receiver_address1Field = value;
            }
        }
        
        public string receiver_address2 {
            get {
                return this.receiver_address2Field;
            }
            set {
                this.receiver_address2Field = value;
            }
        }
        
        public string receiver_address3 {
            get {
                return this.receiver_address3Field;
            }
            set {
                this.receiver_address3Field = value;
            }
        }
        
        public string receiver_address4 {
            get {
                return this.receiver_address4Field;
            }
            set {
                this.receiver_address4Field = value;
            }
        }
        
        public string receiver_postal {
            get {
                return this.receiver_postalField;
            }
            set {
                this.receiver_postalField = value;
            }
        }
        
        public string receiver_mobile {
            get {
                return this.receiver_mobileField;
            }
            set {
                this.receiver_mobileField = value;
            }
        }
        
        public string receiver_phone {
            get {
                return this.receiver_phoneField;
            }
            set {
                this.receiver_phoneField = value;
            }
        }
        
        public string logisticscompany {
            get {
                return this.logisticscompanyField;
            }
            set {
                this.logisticscompanyField = value;
            }
        }
        
        public string logisticsdocno {
            get {
                return this.logisticsdocnoField;
            }
            set {
                this.logisticsdocnoField = value;
            }
        }
        
        public string expectdeliverydate_yyyymmdd {
            get {
                return this.expectdeliverydate_yyyymmddField;
            }
            set {
                this.expectdeliverydate_yyyymmddField = value;
            }
        }
        
        public string deliveryremarks {
            get {
                return this.deliveryremarksField;
            }
            set {
                this.deliveryremarksField = value;
            }
        }
    }
}
