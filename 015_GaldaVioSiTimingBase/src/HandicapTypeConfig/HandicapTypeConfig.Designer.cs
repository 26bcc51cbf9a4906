namespace GaldaVio.SiTimingBase.HandicapTypeConfig {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class HandicapTypeConfig {
        
        private HandicapTypeResultMethod[] handicapTypeResultMethodField;
        
        private string autoConvertedFromField;
        
        [System.Xml.Serialization.XmlElementAttribute("HandicapTypeResultMethod")]
        public HandicapTypeResultMethod[] HandicapTypeResultMethod {
            get {
                return this.handicapTypeResultMethodField;
            }
            set {
                this.handicapTypeResultMethodField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AutoConvertedFrom {
            get {
                if ((this.autoConvertedFromField == null)) {
                    return System.String.Empty;
                }
                else {
                    return this.autoConvertedFromField;
                }
            }
            set {
                if (string.IsNullOrEmpty(value)) {
                    this.autoConvertedFromField = null;
                }
                else {
                    this.autoConvertedFromField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(Namespace="http://www.w3.org/2001/XMLSchema-instance")]
        public string noNamespaceSchemaLocation = "HandicapTypeConfig.xsd";
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class HandicapTypeResultMethod {
        
        private object[] handicapToFactorField;
        
        private HandicapTypeResultMethodCourseClass[] courseClassField;
        
        private string handicapNameField;
        
        private ResultMethod resultMethodField;
        
        private bool handicapResultsOnlyField;
        
        private string factorLabelField;
        
        private string factorFormatField;
        
        private HandicapFactorType factorTypeField;
        
        private int floorHandicapNearestMultipleField;
        
        private bool floorHandicapNearestMultipleFieldSpecified;
        
        private decimal hiddenFinalMultiplyField;
        
        private bool hiddenFinalMultiplyFieldSpecified;
        
        private decimal hiddenFinalDivideField;
        
        private bool hiddenFinalDivideFieldSpecified;
        
        private ComplexScoringConfig.RoundingType roundingTypeField;
        
        private decimal roundingPrecisionField;
        
        public HandicapTypeResultMethod() {
            this.handicapResultsOnlyField = false;
            this.roundingTypeField = ComplexScoringConfig.RoundingType.Ceiling;
            this.roundingPrecisionField = ((decimal)(1));
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Multiply", typeof(HandicapTypeResultMethodMultiply), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Add", typeof(HandicapTypeResultMethodAdd), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Reciprocal", typeof(HandicapTypeResultMethodReciprocal), IsNullable=false)]
        public object[] HandicapToFactor {
            get {
                return this.handicapToFactorField;
            }
            set {
                this.handicapToFactorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("CourseClass")]
        public HandicapTypeResultMethodCourseClass[] CourseClass {
            get {
                return this.courseClassField;
            }
            set {
                this.courseClassField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string HandicapName {
            get {
                if ((this.handicapNameField == null)) {
                    return System.String.Empty;
                }
                else {
                    return this.handicapNameField;
                }
            }
            set {
                if (string.IsNullOrEmpty(value)) {
                    this.handicapNameField = null;
                }
                else {
                    this.handicapNameField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ResultMethod ResultMethod {
            get {
                return this.resultMethodField;
            }
            set {
                this.resultMethodField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool HandicapResultsOnly {
            get {
                return this.handicapResultsOnlyField;
            }
            set {
                this.handicapResultsOnlyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FactorLabel {
            get {
                if ((this.factorLabelField == null)) {
                    return System.String.Empty;
                }
                else {
                    return this.factorLabelField;
                }
            }
            set {
                if (string.IsNullOrEmpty(value)) {
                    this.factorLabelField = null;
                }
                else {
                    this.factorLabelField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FactorFormat {
            get {
                if ((this.factorFormatField == null)) {
                    return System.String.Empty;
                }
                else {
                    return this.factorFormatField;
                }
            }
            set {
                if (string.IsNullOrEmpty(value)) {
                    this.factorFormatField = null;
                }
                else {
                    this.factorFormatField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public HandicapFactorType FactorType {
            get {
                return this.factorTypeField;
            }
            set {
                this.factorTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? FloorHandicapNearestMultiple {
            get {
                if ((this.FloorHandicapNearestMultipleForXmlSerialiserSpecified == false)) {
                    return new System.Nullable<int>();
                }
                return this.FloorHandicapNearestMultipleForXmlSerialiser;
            }
            set {
                if ((value.HasValue == false)) {
                    this.FloorHandicapNearestMultipleForXmlSerialiserSpecified = false;
                    return;
                }
                this.FloorHandicapNearestMultipleForXmlSerialiser = value.Value;
                this.FloorHandicapNearestMultipleForXmlSerialiserSpecified = true;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("FloorHandicapNearestMultiple")]
        public int FloorHandicapNearestMultipleForXmlSerialiser {
            get {
                return this.floorHandicapNearestMultipleField;
            }
            set {
                this.floorHandicapNearestMultipleField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FloorHandicapNearestMultipleForXmlSerialiserSpecified {
            get {
                return this.floorHandicapNearestMultipleFieldSpecified;
            }
            set {
                this.floorHandicapNearestMultipleFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? HiddenFinalMultiply {
            get {
                if ((this.HiddenFinalMultiplyForXmlSerialiserSpecified == false)) {
                    return new System.Nullable<decimal>();
                }
                return this.HiddenFinalMultiplyForXmlSerialiser;
            }
            set {
                if ((value.HasValue == false)) {
                    this.HiddenFinalMultiplyForXmlSerialiserSpecified = false;
                    return;
                }
                this.HiddenFinalMultiplyForXmlSerialiser = value.Value;
                this.HiddenFinalMultiplyForXmlSerialiserSpecified = true;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("HiddenFinalMultiply")]
        public decimal HiddenFinalMultiplyForXmlSerialiser {
            get {
                return this.hiddenFinalMultiplyField;
            }
            set {
                this.hiddenFinalMultiplyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HiddenFinalMultiplyForXmlSerialiserSpecified {
            get {
                return this.hiddenFinalMultiplyFieldSpecified;
            }
            set {
                this.hiddenFinalMultiplyFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? HiddenFinalDivide {
            get {
                if ((this.HiddenFinalDivideForXmlSerialiserSpecified == false)) {
                    return new System.Nullable<decimal>();
                }
                return this.HiddenFinalDivideForXmlSerialiser;
            }
            set {
                if ((value.HasValue == false)) {
                    this.HiddenFinalDivideForXmlSerialiserSpecified = false;
                    return;
                }
                this.HiddenFinalDivideForXmlSerialiser = value.Value;
                this.HiddenFinalDivideForXmlSerialiserSpecified = true;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("HiddenFinalDivide")]
        public decimal HiddenFinalDivideForXmlSerialiser {
            get {
                return this.hiddenFinalDivideField;
            }
            set {
                this.hiddenFinalDivideField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HiddenFinalDivideForXmlSerialiserSpecified {
            get {
                return this.hiddenFinalDivideFieldSpecified;
            }
            set {
                this.hiddenFinalDivideFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(ComplexScoringConfig.RoundingType.Ceiling)]
        public ComplexScoringConfig.RoundingType RoundingType {
            get {
                return this.roundingTypeField;
            }
            set {
                this.roundingTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(typeof(decimal), "1")]
        public decimal RoundingPrecision {
            get {
                return this.roundingPrecisionField;
            }
            set {
                this.roundingPrecisionField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class HandicapTypeResultMethodAdd {
        
        private decimal valueField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class HandicapTypeResultMethodMultiply {
        
        private decimal valueField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class HandicapTypeResultMethodReciprocal {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class HandicapTypeResultMethodCourseClass {
        
        private string nameField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                if ((this.nameField == null)) {
                    return System.String.Empty;
                }
                else {
                    return this.nameField;
                }
            }
            set {
                if (string.IsNullOrEmpty(value)) {
                    this.nameField = null;
                }
                else {
                    this.nameField = value;
                }
            }
        }
    }
}
