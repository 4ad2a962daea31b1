namespace Normetro.Frame.WinUI.KC {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempurl.org")]
    public class postmalldailysalessummaryrequest {
        
        private requestheader headerField;
        
        private malldailysalessummary salessummaryField;
        
        public requestheader header {
            get {
                return this.headerField;
            }
            set {
                this.headerField = value;
            }
        }
        
        public malldailysalessummary salessummary {
            get {
                return this.salessummaryField;
            }
            set {
                this.salessummaryField = value;
            }
        }
    }
}
