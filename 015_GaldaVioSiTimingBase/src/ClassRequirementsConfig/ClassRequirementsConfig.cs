using System;
using System.Xml.Serialization;

namespace GaldaVio.SiTimingBase.ClassRequirementsConfig {
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class ClassRequirements {
        
        private ClassRequirementsClassRequirementGender classRequirementGenderField;
        
        private ClassRequirementsClassRequirementAge classRequirementAgeField;

        /// <remarks/>
        public ClassRequirementsClassRequirementGender ClassRequirementGender {
            get {
                return this.classRequirementGenderField;
            }
            set {
                this.classRequirementGenderField = value;
            }
        }
        
        /// <remarks/>
        public ClassRequirementsClassRequirementAge ClassRequirementAge {
            get {
                return this.classRequirementAgeField;
            }
            set {
                this.classRequirementAgeField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class ClassRequirementsClassRequirementGender {
        
        private GenderRequirement[] genderRequirementField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("GenderRequirement")]
        public GenderRequirement[] GenderRequirement {
            get {
                return this.genderRequirementField;
            }
            set {
                this.genderRequirementField = value;
            }
        }
    }
}
