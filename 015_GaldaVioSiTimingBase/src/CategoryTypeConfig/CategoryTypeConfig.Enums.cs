namespace GaldaVio.SiTimingBase.CategoryTypeConfig {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    public enum CategoryEntryAge {
        
        /// <remarks/>
        Minimum,
        
        /// <remarks/>
        Average,
        
        /// <remarks/>
        Maximum,
    }
}
