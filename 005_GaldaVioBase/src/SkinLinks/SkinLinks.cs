using System.Xml.Serialization;

namespace GaldaVio.Base.SkinLinks
{
    /// <summary>
    /// The extra links an HTML results skin shows at the top of each page (schema SkinLinks.xsd),
    /// as the event stores them in an XML field.
    /// </summary>
    [XmlType(AnonymousType = true)]
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class SkinLinks
    {
        [XmlElement("SkinLink")]
        public SkinLink[] SkinLink { get; set; }
    }

    [XmlType(AnonymousType = true)]
    public class SkinLink
    {
        [XmlAttribute]
        public string Text { get; set; }

        [XmlAttribute]
        public string Url { get; set; }
    }
}
