namespace Normetro.Frame.WinUI.KC {
    using System.Xml.Serialization;
    
    
    /// <summary>
    /// Header of every response of the mall sales service; the client reads none of its fields.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempurl.org")]
    public class responseheader {
    }
}
