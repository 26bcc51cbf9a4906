namespace GaldaVio.SiTimingBase.HTMLExportConfig {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    public enum HTMLExportColourStandards {
        
        /// <remarks/>
        None,
        
        /// <remarks/>
        SingleStandard,
        
        /// <remarks/>
        SeparateMensAndWomensStandards,
    }
}
