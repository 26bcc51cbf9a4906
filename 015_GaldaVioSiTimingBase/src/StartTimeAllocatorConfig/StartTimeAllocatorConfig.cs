namespace GaldaVio.SiTimingBase.StartTimeAllocatorConfig {
    using System;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class StartTimeAllocatorConfig {
        
        private AllocationRules allocationRuleField;
        
        private Start[] startField;
        
        private Course[] courseField;
        
        private int maximumNumberConsecutiveStartersAnyCourseField = 0;
        
        private bool maximumNumberConsecutiveStartersAnyCourseFieldSpecified = false;
        
        /// <remarks/>
        public AllocationRules AllocationRules {
            get {
                return this.allocationRuleField;
            }
            set {
                this.allocationRuleField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Start")]
        public Start[] Start {
            get {
                return this.startField;
            }
            set {
                this.startField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Course")]
        public Course[] Course {
            get {
                return this.courseField;
            }
            set {
                this.courseField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? MaximumNumberConsecutiveStartersAnyCourse {
            get {
                if ((this.MaximumNumberConsecutiveStartersAnyCourseForXmlSerialiserSpecified == false))
                {
                    return null;
                }
                else
                {
                    return this.MaximumNumberConsecutiveStartersAnyCourseForXmlSerialiser;
                }
            }
            set {
                if ((value == null))
                {
                    this.MaximumNumberConsecutiveStartersAnyCourseForXmlSerialiserSpecified = false;
                }
                else
                {
                    this.MaximumNumberConsecutiveStartersAnyCourseForXmlSerialiser = value.Value;
                    this.MaximumNumberConsecutiveStartersAnyCourseForXmlSerialiserSpecified = true;
                }
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("MaximumNumberConsecutiveStartersAnyCourse")]
        public int MaximumNumberConsecutiveStartersAnyCourseForXmlSerialiser {
            get {
                return this.maximumNumberConsecutiveStartersAnyCourseField;
            }
            set {
                this.maximumNumberConsecutiveStartersAnyCourseField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaximumNumberConsecutiveStartersAnyCourseForXmlSerialiserSpecified {
            get {
                return this.maximumNumberConsecutiveStartersAnyCourseFieldSpecified;
            }
            set {
                this.maximumNumberConsecutiveStartersAnyCourseFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(Namespace="http://www.w3.org/2001/XMLSchema-instance")]
        public string noNamespaceSchemaLocation = "StartTimeAllocatorConfig.xsd";
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class AllocationRules {
        
        private StartTimeRange[] startTimeRangeField;
        
        private MinimumSeparation[] minimumSeparationField;
        
        private AllocationAction actionField;

        public AllocationRules()
        {
            this.actionField = AllocationAction.Allocate;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("StartTimeRange")]
        public StartTimeRange[] StartTimeRange {
            get {
                return this.startTimeRangeField;
            }
            set {
                this.startTimeRangeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("MinimumSeparation")]
        public MinimumSeparation[] MinimumSeparation {
            get {
                return this.minimumSeparationField;
            }
            set {
                this.minimumSeparationField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(AllocationAction.Allocate)]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public AllocationAction Action {
            get {
                return this.actionField;
            }
            set {
                this.actionField = value;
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
    public class StartTimeRange {
        
        private object[] itemsField;
        
        private System.DateTime firstTimeField;
        
        private System.DateTime lastTimeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Class", typeof(Class))]
        [System.Xml.Serialization.XmlElementAttribute("MinutePatternRepeat", typeof(MinutePatternRepeat))]
        public object[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan FirstTime {
            get {
                return this.firstTimeField.TimeOfDay;
            }
            set {
                System.TimeSpan newValue = value;
                
                bool isNegative = false;
                if (newValue < System.TimeSpan.Zero) {
                    newValue = -newValue;
                    isNegative = true;
                }
                
                int numberOfDays = (int)System.Math.Floor(newValue.TotalDays);
                newValue -= System.TimeSpan.FromDays(numberOfDays);
                
                this.firstTimeField = System.DateTime.MinValue + newValue;
                
                if (numberOfDays > 0)
                    throw new System.NotSupportedException("Times > 24hrs not allowed here.");
                if (isNegative)
                    throw new System.NotSupportedException("Negative times not allowed here.");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("FirstTime")]
        public string FirstTimeForXmlSerialiser {
            get {
                return this.firstTimeField.TimeOfDay.ToString();
            }
            set {
                string str = value;
                
                // Remove any timezone info
                if (!String.IsNullOrEmpty(str) && str.Contains("+"))
                    str = str.Substring(0, str.IndexOf("+"));
                
                this.firstTimeField = System.DateTime.MinValue + System.TimeSpan.Parse(str);
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan LastTime {
            get {
                return this.lastTimeField.TimeOfDay;
            }
            set {
                System.TimeSpan newValue = value;
                
                bool isNegative = false;
                if (newValue < System.TimeSpan.Zero) {
                    newValue = -newValue;
                    isNegative = true;
                }
                
                int numberOfDays = (int)System.Math.Floor(newValue.TotalDays);
                newValue -= System.TimeSpan.FromDays(numberOfDays);
                
                this.lastTimeField = System.DateTime.MinValue + newValue;
                
                if (numberOfDays > 0)
                    throw new System.NotSupportedException("Times > 24hrs not allowed here.");
                if (isNegative)
                    throw new System.NotSupportedException("Negative times not allowed here.");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("LastTime")]
        public string LastTimeForXmlSerialiser {
            get {
                return this.lastTimeField.TimeOfDay.ToString();
            }
            set {
                string str = value;
                
                // Remove any timezone info
                if (!String.IsNullOrEmpty(str) && str.Contains("+"))
                    str = str.Substring(0, str.IndexOf("+"));
                
                this.lastTimeField = System.DateTime.MinValue + System.TimeSpan.Parse(str);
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
    public class Class {
        private string nameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                if (String.IsNullOrEmpty(this.nameField))
                    return String.Empty;
                return this.nameField;
            }
            set {
                if (String.IsNullOrEmpty(value))
                    this.nameField = null;
                else
                    this.nameField = value;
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
    public class MinutePatternRepeat {
        private Class[] classField;
        
        private bool allocateField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Class")]
        public Class[] Class {
            get {
                return this.classField;
            }
            set {
                this.classField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Allocate {
            get {
                return this.allocateField;
            }
            set {
                this.allocateField = value;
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
    public class MinimumSeparation {
        private Class[] classField;
        
        private MinimumSeparationType typeField;
        
        private System.DateTime separationField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Class")]
        public Class[] Class {
            get {
                return this.classField;
            }
            set {
                this.classField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public MinimumSeparationType Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan Separation {
            get {
                return this.separationField.TimeOfDay;
            }
            set {
                System.TimeSpan newValue = value;
                
                bool isNegative = false;
                if (newValue < System.TimeSpan.Zero) {
                    newValue = -newValue;
                    isNegative = true;
                }
                
                int numberOfDays = (int)System.Math.Floor(newValue.TotalDays);
                newValue -= System.TimeSpan.FromDays(numberOfDays);
                
                this.separationField = System.DateTime.MinValue + newValue;
                
                if (numberOfDays > 0)
                    throw new System.NotSupportedException("Times > 24hrs not allowed here.");
                if (isNegative)
                    throw new System.NotSupportedException("Negative times not allowed here.");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("Separation")]
        public string SeparationForXmlSerialiser {
            get {
                return this.separationField.TimeOfDay.ToString();
            }
            set {
                string str = value;
                
                // Remove any timezone info
                if (!String.IsNullOrEmpty(str) && str.Contains("+"))
                    str = str.Substring(0, str.IndexOf("+"));
                
                this.separationField = System.DateTime.MinValue + System.TimeSpan.Parse(str);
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
    public class Start {
        
        private string nameField;

        private int maximumNumberAtOnceField = 0;

        private bool maximumNumberAtOnceFieldSpecified = false;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                if (String.IsNullOrEmpty(this.nameField))
                    return String.Empty;
                return this.nameField;
            }
            set {
                if (String.IsNullOrEmpty(value))
                    this.nameField = null;
                else
                    this.nameField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? MaximumNumberAtOnce
        {
            get
            {
                if ((this.MaximumNumberAtOnceForXmlSerialiserSpecified == false))
                {
                    return null;
                }
                else
                {
                    return this.MaximumNumberAtOnceForXmlSerialiser;
                }
            }
            set
            {
                if ((value == null))
                {
                    this.MaximumNumberAtOnceForXmlSerialiserSpecified = false;
                }
                else
                {
                    this.MaximumNumberAtOnceForXmlSerialiser = value.Value;
                    this.MaximumNumberAtOnceForXmlSerialiserSpecified = true;
                }
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("MaximumNumberAtOnce")]
        public int MaximumNumberAtOnceForXmlSerialiser
        {
            get
            {
                return this.maximumNumberAtOnceField;
            }
            set
            {
                this.maximumNumberAtOnceField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaximumNumberAtOnceForXmlSerialiserSpecified
        {
            get
            {
                return this.maximumNumberAtOnceFieldSpecified;
            }
            set
            {
                this.maximumNumberAtOnceFieldSpecified = value;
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
    public class Course {
        
        private AllocationRules allocationRuleField;
        
        private CourseCourseToAllocateWith[] courseToAllocateWithField;
        
        private CourseClassGrouping[] classGroupingField;
        
        private string nameField;
        
        /// <remarks/>
        public AllocationRules AllocationRules {
            get {
                return this.allocationRuleField;
            }
            set {
                this.allocationRuleField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("CourseToAllocateWith")]
        public CourseCourseToAllocateWith[] CourseToAllocateWith {
            get {
                return this.courseToAllocateWithField;
            }
            set {
                this.courseToAllocateWithField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ClassGrouping")]
        public CourseClassGrouping[] ClassGrouping {
            get {
                return this.classGroupingField;
            }
            set {
                this.classGroupingField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                if (String.IsNullOrEmpty(this.nameField))
                    return String.Empty;
                return this.nameField;
            }
            set {
                if (String.IsNullOrEmpty(value))
                    this.nameField = null;
                else
                    this.nameField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class CourseCourseToAllocateWith {
        private string nameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                if (String.IsNullOrEmpty(this.nameField))
                    return String.Empty;
                return this.nameField;
            }
            set {
                if (String.IsNullOrEmpty(value))
                    this.nameField = null;
                else
                    this.nameField = value;
            }
        }
    }
}
