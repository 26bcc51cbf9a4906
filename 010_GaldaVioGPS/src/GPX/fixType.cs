namespace GaldaVio.GPS.GPX
{
    /// <summary>
    /// Type of GPS fix of a GPX point, as the GPX 1.1 schema names them.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.topografix.com/GPX/1/1")]
    public enum fixType {
        
        none,
        
        [System.Xml.Serialization.XmlEnumAttribute("2d")]
        Item2d,
        
        [System.Xml.Serialization.XmlEnumAttribute("3d")]
        Item3d,
        
        dgps,
        
        pps,
    }
}
