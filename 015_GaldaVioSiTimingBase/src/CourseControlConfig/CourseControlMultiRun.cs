using System.Xml.Serialization;

namespace GaldaVio.SiTimingBase.CourseControlConfig {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class CourseControlMultiRun {
        
        private int runsToCountField;
        
        private int maximumRunsField;
        
        private bool maximumRunsFieldSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int RunsToCount {
            get {
                return this.runsToCountField;
            }
            set {
                this.runsToCountField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? MaximumRuns {
            get {
                if (!this.MaximumRunsForXmlSerialiserSpecified) return null;
                return this.MaximumRunsForXmlSerialiser;
            }
            set {
                if (value == null) {
                    this.MaximumRunsForXmlSerialiserSpecified = false;
                    return;
                }
                this.MaximumRunsForXmlSerialiser = value.Value;
                this.MaximumRunsForXmlSerialiserSpecified = true;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("MaximumRuns")]
        public int MaximumRunsForXmlSerialiser {
            get {
                return this.maximumRunsField;
            }
            set {
                this.maximumRunsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaximumRunsForXmlSerialiserSpecified {
            get {
                return this.maximumRunsFieldSpecified;
            }
            set {
                this.maximumRunsFieldSpecified = value;
            }
        }
    }
}
