using System.Xml.Serialization;

namespace GaldaVio.SiTimingBase.CourseControlConfig {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class CourseControlConfigCourseControlTimePrecedences {
        
        private CourseControlTimePrecedence[] courseControlTimePrecedenceField;
        
        [System.Xml.Serialization.XmlElementAttribute("CourseControlTimePrecedence")]
        public CourseControlTimePrecedence[] CourseControlTimePrecedence {
            get {
                return this.courseControlTimePrecedenceField;
            }
            set {
                this.courseControlTimePrecedenceField = value;
            }
        }
    }
}
