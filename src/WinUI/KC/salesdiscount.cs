namespace Normetro.Frame.WinUI.KC {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempurl.org")]
    public class salesdiscount {
        
        private string discountapproveField;
        
        private string discountmodeField;
        
        private decimal discountvalueField;
        
        private decimal discountlessField;
        
        public string discountapprove {
            get {
                return this.discountapproveField;
            }
            set {
                this.discountapproveField = value;
            }
        }
        
        public string discountmode {
            get {
                return this.discountmodeField;
            }
            set {
                this.discountmodeField = value;
            }
        }
        
        public decimal discountvalue {
            get {
                return this.discountvalueField;
            }
            set {
                this.discountvalueField = value;
            }
        }
        
        public decimal discountless {
            get {
                return this.discountlessField;
            }
            set {
                this.discountlessField = value;
            }
        }
    }
}
