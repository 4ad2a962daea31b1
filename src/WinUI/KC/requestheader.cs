namespace Normetro.Frame.WinUI.KC {
    using System.Xml.Serialization;
    
    
    /// <summary>
    /// Header of every request to the mall sales service; no caller sets any of its fields.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempurl.org")]
    public class requestheader {
    }
}
