using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace GaldaVio.SiTimingBase.CategoryTypeConfig {
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class CategoryTypeConfig {
        
        private CategoryMapping[] categoryMappingField;
        
        private string labelField;
        
        private string labelPrintingField;
        
        private bool capsLockField;
        
        private RequiredField categoryRequiredField;
        
        private int openAgeField;
        
        private int openMinYearsField;
        
        private string autoConvertedFromField;

        [XmlAttribute(Namespace="http://www.w3.org/2001/XMLSchema-instance")]
        public string noNamespaceSchemaLocation = "CategoryTypeConfig.xsd";
        
        /// <remarks/>
        public CategoryTypeConfig() {
            this.capsLockField = true;
            this.categoryRequiredField = RequiredField.ShouldHave;
            this.openAgeField = 26;
            this.openMinYearsField = 5;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("CategoryMapping")]
        public CategoryMapping[] CategoryMapping {
            get {
                return this.categoryMappingField;
            }
            set {
                this.categoryMappingField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Label {
            get {
                return this.labelField;
            }
            set {
                this.labelField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LabelPrinting {
            get {
                return this.labelPrintingField;
            }
            set {
                this.labelPrintingField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool CapsLock {
            get {
                return this.capsLockField;
            }
            set {
                this.capsLockField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(RequiredField.ShouldHave)]
        public RequiredField CategoryRequired {
            get {
                return this.categoryRequiredField;
            }
            set {
                this.categoryRequiredField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(26)]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int OpenAge {
            get {
                return this.openAgeField;
            }
            set {
                this.openAgeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(5)]
        public int OpenMinYears {
            get {
                return this.openMinYearsField;
            }
            set {
                this.openMinYearsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AutoConvertedFrom {
            get {
                return this.autoConvertedFromField;
            }
            set {
                this.autoConvertedFromField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class CategoryMapping {
        
        private GenderMappings genderMappingsField;
        
        private AgeMappings ageMappingsField;
        
        private string adhocCategoryCodeField;
        
        /// <remarks/>
        public GenderMappings GenderMappings {
            get {
                return this.genderMappingsField;
            }
            set {
                this.genderMappingsField = value;
            }
        }
        
        /// <remarks/>
        public AgeMappings AgeMappings {
            get {
                return this.ageMappingsField;
            }
            set {
                this.ageMappingsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AdhocCategoryCode {
            get {
                return this.adhocCategoryCodeField;
            }
            set {
                this.adhocCategoryCodeField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class GenderMappings {
        
        private GenderMapping[] genderMappingField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("GenderMapping")]
        public GenderMapping[] GenderMapping {
            get {
                return this.genderMappingField;
            }
            set {
                this.genderMappingField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class GenderMapping {
        
        private GenderRequirement[] genderRequirementField;
        
        private string resultingGenderCodeField;
        
        private bool genderCodeLastField;
        
        /// <remarks/>
        public GenderMapping() {
            this.genderCodeLastField = false;
        }
        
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
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ResultingGenderCode {
            get {
                return this.resultingGenderCodeField;
            }
            set {
                this.resultingGenderCodeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool GenderCodeLast {
            get {
                return this.genderCodeLastField;
            }
            set {
                this.genderCodeLastField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class AgeMappings {
        
        private AgeAt ageAtField;
        
        private AgeMapping[] ageMappingField;
        
        private EntryAge entryAgeField;
        
        /// <remarks/>
        public AgeMappings() {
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
        [System.Xml.Serialization.XmlElementAttribute("AgeMapping")]
        public AgeMapping[] AgeMapping {
            get {
                return this.ageMappingField;
            }
            set {
                this.ageMappingField = value;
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class AgeMapping {
        
        private object itemField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("AgeBand", typeof(AgeMappingAgeBand))]
        [System.Xml.Serialization.XmlElementAttribute("AgeFixedCode", typeof(AgeMappingAgeFixedCode))]
        public object Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class AgeMappingAgeBand {
        
        private AgeRequirement ageRequirementField;
        
        private int bandYearsField;
        
        private bool useTopAgeField;
        
        private int mathsField;
        
        private string prefixField;
        
        private string suffixField;
        
        /// <remarks/>
        public AgeMappingAgeBand() {
            this.useTopAgeField = false;
            this.mathsField = 0;
            this.prefixField = "";
            this.suffixField = "";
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
        public int BandYears {
            get {
                return this.bandYearsField;
            }
            set {
                this.bandYearsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool UseTopAge {
            get {
                return this.useTopAgeField;
            }
            set {
                this.useTopAgeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int Maths {
            get {
                return this.mathsField;
            }
            set {
                this.mathsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute("")]
        public string Prefix {
            get {
                return this.prefixField;
            }
            set {
                this.prefixField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute("")]
        public string Suffix {
            get {
                return this.suffixField;
            }
            set {
                this.suffixField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class AgeMappingAgeFixedCode {
        
        private AgeRequirement ageRequirementField;
        
        private string resultingAgeCodeField;
        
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
        public string ResultingAgeCode {
            get {
                return this.resultingAgeCodeField;
            }
            set {
                this.resultingAgeCodeField = value;
            }
        }
    }
}
