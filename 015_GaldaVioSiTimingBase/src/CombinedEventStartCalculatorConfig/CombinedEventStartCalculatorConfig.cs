using System;

namespace GaldaVio.SiTimingBase.CombinedEventStartCalculatorConfig
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class CombinedEventStartCalculatorConfig {
        
        private CourseClass[] courseClassField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("CourseClass")]
        public CourseClass[] CourseClass {
            get {
                return this.courseClassField;
            }
            set {
                this.courseClassField = value;
            }
        }
        [System.Xml.Serialization.XmlAttributeAttribute(Namespace="http://www.w3.org/2001/XMLSchema-instance")]
        public string noNamespaceSchemaLocation = "CombinedEventStartCalculatorConfig.xsd";
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class CourseClass {
        
        private object itemField;
        
        private string descriptionField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Finals", typeof(Finals))]
        [System.Xml.Serialization.XmlElementAttribute("OrderedStart", typeof(OrderedStart))]
        [System.Xml.Serialization.XmlElementAttribute("ChasingStart", typeof(ChasingStart))]
        public object Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Description {
            get {
                return string.IsNullOrEmpty(this.descriptionField) ? string.Empty : this.descriptionField;
            }
            set {
                this.descriptionField = string.IsNullOrEmpty(value) ? null : value;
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
    public class ChasingStart {
        
        private CourseClassName courseClassNameField;
        
        private EntryFilter entryFilterField;
        
        private object itemField;
        
        private System.DateTime chasingDurationField;
        
        private AfterAllocation afterAllocationField;
        
        private BibAllocation bibAllocationField;
        
        /// <remarks/>
        public CourseClassName CourseClassName {
            get {
                return this.courseClassNameField;
            }
            set {
                this.courseClassNameField = value;
            }
        }
        
        /// <remarks/>
        public EntryFilter EntryFilter {
            get {
                return this.entryFilterField;
            }
            set {
                this.entryFilterField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BaseTime", typeof(ChasingStartBaseTime))]
        [System.Xml.Serialization.XmlElementAttribute("StartTime", typeof(ChasingStartStartTime))]
        public object Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan ChasingDuration
        {
            get
            {
                return chasingDurationField.TimeOfDay;
            }
            set
            {
                System.TimeSpan toSet = value;

                // Check for and strip any day component of time.
                bool isNegative = false;
                if (toSet < TimeSpan.Zero)
                {
                    toSet = -toSet;
                    isNegative = true;
                }
                int numDays = (int)Math.Floor(toSet.TotalDays);
                toSet -= TimeSpan.FromDays(numDays);
                chasingDurationField = DateTime.MinValue + toSet;
                if (numDays > 0)
                    throw new NotSupportedException("Times > 24hrs not allowed here.");
                if (isNegative)
                    throw new NotSupportedException("Negative times not allowed here.");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ChasingDuration")]
        public string ChasingDurationForXmlSerialiser {
            get
            {
                return chasingDurationField.TimeOfDay.ToString();
            }
            set
            {
                string toSet = value;
                if (!string.IsNullOrEmpty(toSet) && toSet.Contains("+"))
                    toSet = toSet.Substring(0, toSet.IndexOf("+"));
                chasingDurationField = DateTime.MinValue + TimeSpan.Parse(toSet);
            }
        }
        
        /// <remarks/>
        public AfterAllocation AfterAllocation {
            get {
                return this.afterAllocationField;
            }
            set {
                this.afterAllocationField = value;
            }
        }
        
        /// <remarks/>
        public BibAllocation BibAllocation {
            get {
                return this.bibAllocationField;
            }
            set {
                this.bibAllocationField = value;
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
    public class CourseClassName {
        
        private string nameField;
        
        private string combinedEventCourseClassNameOverrideField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return string.IsNullOrEmpty(this.nameField) ? string.Empty : this.nameField;
            }
            set {
                this.nameField = string.IsNullOrEmpty(value) ? null : value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string CombinedEventCourseClassNameOverride {
            get {
                return string.IsNullOrEmpty(this.combinedEventCourseClassNameOverrideField) ? string.Empty : this.combinedEventCourseClassNameOverrideField;
            }
            set {
                this.combinedEventCourseClassNameOverrideField = string.IsNullOrEmpty(value) ? null : value;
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
    public class EntryFilter {
        
        private string categoryField;
        
        private bool handicapField;
        
        private string eligibilityLetterField;
        
        private bool excludeCombinedEventNonStartersField;

        /// <remarks/>
        public EntryFilter() {
            this.handicapField = false;
            this.excludeCombinedEventNonStartersField = false;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Category {
            get {
                return string.IsNullOrEmpty(this.categoryField) ? string.Empty : this.categoryField;
            }
            set {
                this.categoryField = string.IsNullOrEmpty(value) ? null : value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool Handicap {
            get {
                return this.handicapField;
            }
            set {
                this.handicapField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string EligibilityLetter {
            get {
                return string.IsNullOrEmpty(this.eligibilityLetterField) ? string.Empty : this.eligibilityLetterField;
            }
            set {
                this.eligibilityLetterField = string.IsNullOrEmpty(value) ? null : value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool ExcludeCombinedEventNonStarters {
            get {
                return this.excludeCombinedEventNonStartersField;
            }
            set {
                this.excludeCombinedEventNonStartersField = value;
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
    public class AfterAllocation {
        
        private object itemField;
        
        private ItemChoiceType itemElementNameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("IntervalTime", typeof(IntervalTime))]
        [System.Xml.Serialization.XmlElementAttribute("MassStart", typeof(AfterAllocationMassStart))]
        [System.Xml.Serialization.XmlElementAttribute("PunchStart", typeof(object))]
        [System.Xml.Serialization.XmlElementAttribute("UseExistingAllocation", typeof(object))]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemElementName")]
        public object Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ItemChoiceType ItemElementName {
            get {
                return this.itemElementNameField;
            }
            set {
                this.itemElementNameField = value;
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
    public class IntervalTime {
        
        private object itemField;
        
        private System.DateTime intervalField;
        
        private IntervalTimeGaps gapsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("FirstOrLastStart", typeof(FirstOrLastStart))]
        [System.Xml.Serialization.XmlElementAttribute("RelativeToCourseClass", typeof(RelativeToCourseClass))]
        public object Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan Interval
        {
            get
            {
                return intervalField.TimeOfDay;
            }
            set
            {
                System.TimeSpan toSet = value;

                // Check for and strip any day component of time.
                bool isNegative = false;
                if (toSet < TimeSpan.Zero)
                {
                    toSet = -toSet;
                    isNegative = true;
                }
                int numDays = (int)Math.Floor(toSet.TotalDays);
                toSet -= TimeSpan.FromDays(numDays);
                intervalField = DateTime.MinValue + toSet;
                if (numDays > 0)
                    throw new NotSupportedException("Times > 24hrs not allowed here.");
                if (isNegative)
                    throw new NotSupportedException("Negative times not allowed here.");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Interval")]
        public string IntervalForXmlSerialiser {
            get
            {
                return intervalField.TimeOfDay.ToString();
            }
            set
            {
                string toSet = value;
                if (!string.IsNullOrEmpty(toSet) && toSet.Contains("+"))
                    toSet = toSet.Substring(0, toSet.IndexOf("+"));
                intervalField = DateTime.MinValue + TimeSpan.Parse(toSet);
            }
        }
        
        /// <remarks/>
        public IntervalTimeGaps Gaps {
            get {
                return this.gapsField;
            }
            set {
                this.gapsField = value;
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
    public class FirstOrLastStart {
        
        private bool isLastStartField;
        
        private System.DateTime timeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool IsLastStart {
            get {
                return this.isLastStartField;
            }
            set {
                this.isLastStartField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan Time
        {
            get
            {
                return timeField.TimeOfDay;
            }
            set
            {
                System.TimeSpan toSet = value;

                // Check for and strip any day component of time.
                bool isNegative = false;
                if (toSet < TimeSpan.Zero)
                {
                    toSet = -toSet;
                    isNegative = true;
                }
                int numDays = (int)Math.Floor(toSet.TotalDays);
                toSet -= TimeSpan.FromDays(numDays);
                timeField = DateTime.MinValue + toSet;
                if (numDays > 0)
                    throw new NotSupportedException("Times > 24hrs not allowed here.");
                if (isNegative)
                    throw new NotSupportedException("Negative times not allowed here.");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("Time")]
        public string TimeForXmlSerialiser {
            get
            {
                return timeField.TimeOfDay.ToString();
            }
            set
            {
                string toSet = value;
                if (!string.IsNullOrEmpty(toSet) && toSet.Contains("+"))
                    toSet = toSet.Substring(0, toSet.IndexOf("+"));
                timeField = DateTime.MinValue + TimeSpan.Parse(toSet);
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
    public class RelativeToCourseClass {
        
        private bool isBeforeField;
        
        private string courseClassNameField;
        
        private System.DateTime gapField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool IsBefore {
            get {
                return this.isBeforeField;
            }
            set {
                this.isBeforeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string CourseClassName {
            get {
                return string.IsNullOrEmpty(this.courseClassNameField) ? string.Empty : this.courseClassNameField;
            }
            set {
                this.courseClassNameField = string.IsNullOrEmpty(value) ? null : value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan Gap
        {
            get
            {
                return gapField.TimeOfDay;
            }
            set
            {
                System.TimeSpan toSet = value;

                // Check for and strip any day component of time.
                bool isNegative = false;
                if (toSet < TimeSpan.Zero)
                {
                    toSet = -toSet;
                    isNegative = true;
                }
                int numDays = (int)Math.Floor(toSet.TotalDays);
                toSet -= TimeSpan.FromDays(numDays);
                gapField = DateTime.MinValue + toSet;
                if (numDays > 0)
                    throw new NotSupportedException("Times > 24hrs not allowed here.");
                if (isNegative)
                    throw new NotSupportedException("Negative times not allowed here.");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("Gap")]
        public string GapForXmlSerialiser {
            get
            {
                return gapField.TimeOfDay.ToString();
            }
            set
            {
                string toSet = value;
                if (!string.IsNullOrEmpty(toSet) && toSet.Contains("+"))
                    toSet = toSet.Substring(0, toSet.IndexOf("+"));
                gapField = DateTime.MinValue + TimeSpan.Parse(toSet);
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class IntervalTimeGaps {
        
        private IntervalTimeGapsGap[] gapField;
        
        private bool fromLastStartField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Gap")]
        public IntervalTimeGapsGap[] Gap {
            get {
                return this.gapField;
            }
            set {
                this.gapField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool FromLastStart {
            get {
                return this.fromLastStartField;
            }
            set {
                this.fromLastStartField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class IntervalTimeGapsGap {
        
        private int orderNumberField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int OrderNumber {
            get {
                return this.orderNumberField;
            }
            set {
                this.orderNumberField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class AfterAllocationMassStart {
        
        private System.DateTime timeField;

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan Time
        {
            get
            {
                return timeField.TimeOfDay;
            }
            set
            {
                System.TimeSpan toSet = value;

                // Check for and strip any day component of time.
                bool isNegative = false;
                if (toSet < TimeSpan.Zero)
                {
                    toSet = -toSet;
                    isNegative = true;
                }
                int numDays = (int)Math.Floor(toSet.TotalDays);
                toSet -= TimeSpan.FromDays(numDays);
                timeField = DateTime.MinValue + toSet;
                if (numDays > 0)
                    throw new NotSupportedException("Times > 24hrs not allowed here.");
                if (isNegative)
                    throw new NotSupportedException("Negative times not allowed here.");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("Time")]
        public string TimeForXmlSerialiser {
            get
            {
                return timeField.TimeOfDay.ToString();
            }
            set
            {
                string toSet = value;
                if (!string.IsNullOrEmpty(toSet) && toSet.Contains("+"))
                    toSet = toSet.Substring(0, toSet.IndexOf("+"));
                timeField = DateTime.MinValue + TimeSpan.Parse(toSet);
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
    public class BibAllocation {
        
        private bool lowestNumberLastField;
        
        private int lowestNumberField;
        
        private string prefixField;
        
        private int leadingZerosToLengthField;
        
        private bool leadingZerosToLengthFieldSpecified;
        
        private bool continuesAfterAllocationField;
        
        private string colourField;

        /// <remarks/>
        public BibAllocation() {
            this.lowestNumberField = 1;
            this.continuesAfterAllocationField = false;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool LowestNumberLast {
            get {
                return this.lowestNumberLastField;
            }
            set {
                this.lowestNumberLastField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(1)]
        public int LowestNumber {
            get {
                return this.lowestNumberField;
            }
            set {
                this.lowestNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Prefix {
            get {
                return string.IsNullOrEmpty(this.prefixField) ? string.Empty : this.prefixField;
            }
            set {
                this.prefixField = string.IsNullOrEmpty(value) ? null : value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? LeadingZerosToLength
        {
            get
            {
                if (this.LeadingZerosToLengthForXmlSerialiserSpecified)
                    return this.LeadingZerosToLengthForXmlSerialiser;
                return null;
            }
            set
            {
                if (value.HasValue)
                {
                    this.LeadingZerosToLengthForXmlSerialiser = value.Value;
                    this.LeadingZerosToLengthForXmlSerialiserSpecified = true;
                }
                else
                    this.LeadingZerosToLengthForXmlSerialiserSpecified = false;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("LeadingZerosToLength")]
        public int LeadingZerosToLengthForXmlSerialiser {
            get {
                return this.leadingZerosToLengthField;
            }
            set {
                this.leadingZerosToLengthField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LeadingZerosToLengthForXmlSerialiserSpecified {
            get {
                return this.leadingZerosToLengthFieldSpecified;
            }
            set {
                this.leadingZerosToLengthFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool ContinuesAfterAllocation {
            get {
                return this.continuesAfterAllocationField;
            }
            set {
                this.continuesAfterAllocationField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Colour {
            get {
                return string.IsNullOrEmpty(this.colourField) ? string.Empty : this.colourField;
            }
            set {
                this.colourField = string.IsNullOrEmpty(value) ? null : value;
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
    public class Finals {
        
        private string[] qualifierCourseClassField;
        
        private FinalCourseClass[] finalCourseClassField;
        
        private string eligibilityLetterForNumberInFinalsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("QualifierCourseClass")]
        public string[] QualifierCourseClass {
            get {
                return this.qualifierCourseClassField;
            }
            set {
                this.qualifierCourseClassField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("FinalCourseClass")]
        public FinalCourseClass[] FinalCourseClass {
            get {
                return this.finalCourseClassField;
            }
            set {
                this.finalCourseClassField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string EligibilityLetterForNumberInFinals {
            get {
                return string.IsNullOrEmpty(this.eligibilityLetterForNumberInFinalsField) ? string.Empty : this.eligibilityLetterForNumberInFinalsField;
            }
            set {
                this.eligibilityLetterForNumberInFinalsField = string.IsNullOrEmpty(value) ? null : value;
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
    public class FinalCourseClass {
        
        private string nameField;
        
        private IntervalTime intervalTimeField;
        
        private BibAllocation bibAllocationField;
        
        private int numberInFinalField;
        
        /// <remarks/>
        public string Name {
            get {
                return string.IsNullOrEmpty(this.nameField) ? string.Empty : this.nameField;
            }
            set {
                this.nameField = string.IsNullOrEmpty(value) ? null : value;
            }
        }
        
        /// <remarks/>
        public IntervalTime IntervalTime {
            get {
                return this.intervalTimeField;
            }
            set {
                this.intervalTimeField = value;
            }
        }
        
        /// <remarks/>
        public BibAllocation BibAllocation {
            get {
                return this.bibAllocationField;
            }
            set {
                this.bibAllocationField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int NumberInFinal {
            get {
                return this.numberInFinalField;
            }
            set {
                this.numberInFinalField = value;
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
    public class OrderedStart {
        
        private CourseClassName courseClassNameField;
        
        private EntryFilter entryFilterField;
        
        private IntervalTime intervalTimeField;
        
        private AllocationLimit allocationLimitField;
        
        private BibAllocation bibAllocationField;
        
        private Order orderField;
        
        /// <remarks/>
        public CourseClassName CourseClassName {
            get {
                return this.courseClassNameField;
            }
            set {
                this.courseClassNameField = value;
            }
        }
        
        /// <remarks/>
        public EntryFilter EntryFilter {
            get {
                return this.entryFilterField;
            }
            set {
                this.entryFilterField = value;
            }
        }
        
        /// <remarks/>
        public IntervalTime IntervalTime {
            get {
                return this.intervalTimeField;
            }
            set {
                this.intervalTimeField = value;
            }
        }
        
        /// <remarks/>
        public AllocationLimit AllocationLimit {
            get {
                return this.allocationLimitField;
            }
            set {
                this.allocationLimitField = value;
            }
        }
        
        /// <remarks/>
        public BibAllocation BibAllocation {
            get {
                return this.bibAllocationField;
            }
            set {
                this.bibAllocationField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public Order Order {
            get {
                return this.orderField;
            }
            set {
                this.orderField = value;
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
    public class AllocationLimit {
        
        private int limitField;
        
        private AfterAllocation afterAllocationField;
        
        /// <remarks/>
        public int Limit {
            get {
                return this.limitField;
            }
            set {
                this.limitField = value;
            }
        }
        
        /// <remarks/>
        public AfterAllocation AfterAllocation {
            get {
                return this.afterAllocationField;
            }
            set {
                this.afterAllocationField = value;
            }
        }
    }
}
