namespace Normetro.Frame.WinUI.KC {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempurl.org")]
    public class postesalescreaterequest {
        
        private requestheader headerField;
        
        private esaleshdr esalestotalField;
        
        private esalesitem[] esalesitemsField;
        
        private esalestender[] esalestendersField;
        
        public requestheader header {
            get {
                return this.headerField;
            }
            set {
                this.headerField = value;
            }
        }
        
        public esaleshdr esalestotal {
            get {
                return this.esalestotalField;
            }
            set {
                this.esalestotalField = value;
            }
        }
        
        public esalesitem[] esalesitems {
            get {
                return this.esalesitemsField;
            }
            set {
                this.esalesitemsField = value;
            }
        }
        
        public esalestender[] esalestenders {
            get {
                return this.esalestendersField;
            }
            set {
                this.esalestendersField = value;
            }
        }
    }
}
