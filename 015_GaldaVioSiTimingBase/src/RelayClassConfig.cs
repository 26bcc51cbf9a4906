namespace GaldaVio.SiTimingBase.RelayClassConfig
{
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class RelayClassConfig {
        
        [System.Xml.Serialization.XmlElementAttribute("RelayLapConfig")]
        public RelayLapConfig[] RelayLapConfig;
    }
}
