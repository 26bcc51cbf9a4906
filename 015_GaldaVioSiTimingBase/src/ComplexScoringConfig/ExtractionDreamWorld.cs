using System;
using System.Xml.Serialization;

namespace GaldaVio.SiTimingBase.ComplexScoringConfig
{
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class ExtractionDreamWorld {
        
        private TimeControl timeControlField;

        private string worldField;

        public TimeControl TimeControl {
            get {
                return this.timeControlField;
            }
            set {
                this.timeControlField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute]
        public string World
        {
            get
            {
                if (string.IsNullOrEmpty(this.worldField))
                {
                    return string.Empty;
                }
                return this.worldField;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    this.worldField = null;
                    return;
                }
                this.worldField = value;
            }
        }
    }
}
