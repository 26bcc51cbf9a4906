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
    public class ExtractionMark {
        
        private TimeControl timeControlField;

        private ExtractionCode[] extractionCodeField;

        private string nameField;

        private int securityField;

        public TimeControl TimeControl {
            get {
                return this.timeControlField;
            }
            set {
                this.timeControlField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("ExtractionCode")]
        public ExtractionCode[] ExtractionCode {
            get {
                return this.extractionCodeField;
            }
            set {
                this.extractionCodeField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute]
        public string Name
        {
            get
            {
                if (string.IsNullOrEmpty(this.nameField))
                {
                    return string.Empty;
                }
                return this.nameField;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    this.nameField = null;
                    return;
                }
                this.nameField = value;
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
