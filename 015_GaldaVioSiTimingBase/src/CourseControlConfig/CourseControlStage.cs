using System.Xml.Serialization;

namespace GaldaVio.SiTimingBase.CourseControlConfig {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class CourseControlStage {
        
        private string stageVoidWordField;
        
        private string sectorNameField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string StageVoidWord {
            get {
                if (string.IsNullOrEmpty(this.stageVoidWordField))
                    return string.Empty;
                return this.stageVoidWordField;
            }
            set {
                if (string.IsNullOrEmpty(value)) {
                    this.stageVoidWordField = null;
                    return;
                }
                this.stageVoidWordField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SectorName {
            get {
                if (string.IsNullOrEmpty(this.sectorNameField))
                    return string.Empty;
                return this.sectorNameField;
            }
            set {
                if (string.IsNullOrEmpty(value)) {
                    this.sectorNameField = null;
                    return;
                }
                this.sectorNameField = value;
            }
        }
    }
}
