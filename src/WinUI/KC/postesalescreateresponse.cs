/*
 * XML-serializable response holding one header element of type responseheader. The public property
 * wraps the private field, which XmlSerializer needs to read and write it.
 */
namespace Normetro.Frame.WinUI.KC {
    using System.Xml.Serialization;
    
    
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempurl.org")]
    public class postesalescreateresponse {
        
        private responseheader headerField;
        
        public responseheader header {
            get {
                return this.headerField;
            }
            set {
                this.headerField = value;
            }
        }
    }
}
