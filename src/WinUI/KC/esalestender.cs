namespace Normetro.Frame.WinUI.KC {
    using System.Xml.Serialization;
    
    
    /// <summary>
    /// Tender (payment) line of an e-sales order; no caller sets any of its fields.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempurl.org")]
    public class esalestender {
    }
}
