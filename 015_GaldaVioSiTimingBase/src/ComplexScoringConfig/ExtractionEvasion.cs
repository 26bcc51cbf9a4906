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
    public class ExtractionEvasion {
        
        private string worldField;

        private int securityField;

        [System.Xml.Serialization.XmlAttributeAttribute]
        public string World {
            get {
                if (string.IsNullOrEmpty(this.worldField)) {
                    return string.Empty;
                }
                return this.worldField;
            }
            set {
                if (string.IsNullOrEmpty(value)) {
                    this.worldField = null;
                    return;
                }
                this.worldField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Security {
            get {
                return this.securityField;
            }
            set {
                this.securityField = value;
            }
        }
    }
}
