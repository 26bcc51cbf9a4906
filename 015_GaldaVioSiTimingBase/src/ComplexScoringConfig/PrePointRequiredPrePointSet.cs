using System;
using System.Xml.Serialization;

namespace GaldaVio.SiTimingBase.ComplexScoringConfig
{
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class PrePointRequiredPrePointSet {
        
        private PrePointControl[] prePointControlField;

        [System.Xml.Serialization.XmlElementAttribute("PrePointControl")]
        public PrePointControl[] PrePointControl {
            get {
                return this.prePointControlField;
            }
            set {
                this.prePointControlField = value;
            }
        }
    }
}
