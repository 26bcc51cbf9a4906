namespace GaldaVio.SiTimingBase.ClassRequirementsConfig {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class ClassRequirementsClassRequirementAge {
        
        private AgeAt ageAtField;
        
        private AgeRequirement ageRequirementField;
        
        private EntryAge entryAgeField;
        
        public ClassRequirementsClassRequirementAge() {
            this.entryAgeField = EntryAge.Minimum;
        }
        
        /// <remarks/>
        public AgeAt AgeAt {
            get {
                return this.ageAtField;
            }
            set {
                this.ageAtField = value;
            }
        }
        
        /// <remarks/>
        public AgeRequirement AgeRequirement {
            get {
                return this.ageRequirementField;
            }
            set {
                this.ageRequirementField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(EntryAge.Minimum)]
        public EntryAge EntryAge {
            get {
                return this.entryAgeField;
            }
            set {
                this.entryAgeField = value;
            }
        }
    }
}
