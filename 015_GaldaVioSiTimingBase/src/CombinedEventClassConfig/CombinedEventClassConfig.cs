namespace GaldaVio.SiTimingBase.CombinedEventClassConfig {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class CombinedEventClassConfig {
        [System.Xml.Serialization.XmlAttributeAttribute(Namespace="http://www.w3.org/2001/XMLSchema-instance")]
        public string noNamespaceSchemaLocation = "CombinedEventClassConfig.xsd";
        
        private CombinedEventClassConfigEvents eventsField;
        
        private OverallClass[] overallClassField;
        
        private bool addAutomaticOverallClassesField;
        
        public CombinedEventClassConfig() {
            this.addAutomaticOverallClassesField = false;
        }
        
        public CombinedEventClassConfigEvents Events {
            get {
                return this.eventsField;
            }
            set {
                this.eventsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("OverallClass")]
        public OverallClass[] OverallClass {
            get {
                return this.overallClassField;
            }
            set {
                this.overallClassField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool AddAutomaticOverallClasses {
            get {
                return this.addAutomaticOverallClassesField;
            }
            set {
                this.addAutomaticOverallClassesField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class CombinedEventClassConfigEvents {
        
        private CombinedEventClassConfigEventsEvent[] eventField;
        
        [System.Xml.Serialization.XmlElementAttribute("Event")]
        public CombinedEventClassConfigEventsEvent[] Event {
            get {
                return this.eventField;
            }
            set {
                this.eventField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class CombinedEventClassConfigEventsEvent {
        
        private int eventNumberField;
        
        private string titleOverrideField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int EventNumber {
            get {
                return this.eventNumberField;
            }
            set {
                this.eventNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TitleOverride {
            get {
                return this.titleOverrideField;
            }
            set {
                this.titleOverrideField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class OverallClass {
        
        private object itemField;
        
        private EventCourseClass[] eventCourseClassField;
        
        private string nameField;
        
        private int eventsToCountField;
        
        private bool eventsToCountFieldSpecified;
        
        private bool courseBasedField;
        
        private bool noResultsField;
        
        private bool includeCombinedAfterEveryEventField;
        
        public OverallClass() {
            this.courseBasedField = false;
            this.noResultsField = false;
            this.includeCombinedAfterEveryEventField = false;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("StandardDeviation", typeof(OverallClassStandardDeviation))]
        [System.Xml.Serialization.XmlElementAttribute("ComplexScoringTotal", typeof(OverallClassComplexScoringTotal))]
        [System.Xml.Serialization.XmlElementAttribute("TotalPosition", typeof(OverallClassTotalPosition))]
        public object Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("EventCourseClass")]
        public EventCourseClass[] EventCourseClass {
            get {
                return this.eventCourseClassField;
            }
            set {
                this.eventCourseClassField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? EventsToCount {
            get {
                if (this.EventsToCountForXmlSerialiserSpecified) {
                    return EventsToCountForXmlSerialiser;
                }
                else {
                    return null;
                }
            }
            set {
                if (value.HasValue) {
                    EventsToCountForXmlSerialiser = value.Value;
                    EventsToCountForXmlSerialiserSpecified = true;
                }
                else {
                    EventsToCountForXmlSerialiserSpecified = false;
                }
            }
        }
        [System.Xml.Serialization.XmlAttributeAttribute("EventsToCount")]
        public int EventsToCountForXmlSerialiser {
            get {
                return this.eventsToCountField;
            }
            set {
                this.eventsToCountField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EventsToCountForXmlSerialiserSpecified {
            get {
                return this.eventsToCountFieldSpecified;
            }
            set {
                this.eventsToCountFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool CourseBased {
            get {
                return this.courseBasedField;
            }
            set {
                this.courseBasedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool NoResults {
            get {
                return this.noResultsField;
            }
            set {
                this.noResultsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool IncludeCombinedAfterEveryEvent {
            get {
                return this.includeCombinedAfterEveryEventField;
            }
            set {
                this.includeCombinedAfterEveryEventField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class OverallClassComplexScoringTotal {
        
        private string columnTitlePointsField;
        
        private bool lowestWinsField;
        
        private string columnTitleNoResultField;
        
        private string formatField;
        
        public OverallClassComplexScoringTotal() {
            this.lowestWinsField = false;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ColumnTitlePoints {
            get {
                return this.columnTitlePointsField;
            }
            set {
                this.columnTitlePointsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool LowestWins {
            get {
                return this.lowestWinsField;
            }
            set {
                this.lowestWinsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ColumnTitleNoResult {
            get {
                return this.columnTitleNoResultField;
            }
            set {
                this.columnTitleNoResultField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Format {
            get {
                return this.formatField;
            }
            set {
                this.formatField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class OverallClassStandardDeviation {
        
        private int percentageFinishersIncludedInMeanField;
        
        private int meanScoreField;
        
        private int standardDeviationScoreField;
        
        private bool useCourseResultsField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PercentageFinishersIncludedInMean {
            get {
                return this.percentageFinishersIncludedInMeanField;
            }
            set {
                this.percentageFinishersIncludedInMeanField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MeanScore {
            get {
                return this.meanScoreField;
            }
            set {
                this.meanScoreField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int StandardDeviationScore {
            get {
                return this.standardDeviationScoreField;
            }
            set {
                this.standardDeviationScoreField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool UseCourseResults {
            get {
                return this.useCourseResultsField;
            }
            set {
                this.useCourseResultsField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class OverallClassTotalPosition {
        
        private int positionForNoResultField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PositionForNoResult {
            get {
                return this.positionForNoResultField;
            }
            set {
                this.positionForNoResultField = value;
            }
        }
    }
}
