namespace GaldaVio.SiTimingBase.SeriesResultCalculatorConfig {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class SeriesResultCalculatorConfig {
        
        private SeriesResultCalculatorClass[] seriesResultCalculatorClassField;
        
        private SeriesResultCalculatorInterClub[] seriesResultCalculatorInterClubField;

        private SeriesResultCalculatorScoreMethod seriesResultCalculatorScoreMethodField;
        
        private SeriesResultCalculatorEvent[] seriesResultCalculatorEventField;
        
        private SeriesResultCalculatorDrawResolution seriesResultCalculatorDrawResolutionField;
        
        private string membershipTypeField;
        
        private int numEventsToCountField;
        
        private bool rankByNumberCountingEventsField;
        
        private int decimalPlacesField;
        
        private string unitsField;
        
        private int minEventsField;
        
        private bool minEventsFieldSpecified;
        
        private string eventsToCountLegendField;
        
        [System.Xml.Serialization.XmlAttribute(Namespace="http://www.w3.org/2001/XMLSchema-instance")]
        public string noNamespaceSchemaLocation = "SeriesResultCalculatorConfig.xsd";

        public SeriesResultCalculatorConfig() {
            this.rankByNumberCountingEventsField = false;
            this.decimalPlacesField = 0;
            this.unitsField = "pts";
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SeriesResultCalculatorClass")]
        public SeriesResultCalculatorClass[] SeriesResultCalculatorClass {
            get {
                return this.seriesResultCalculatorClassField;
            }
            set {
                this.seriesResultCalculatorClassField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SeriesResultCalculatorInterClub")]
        public SeriesResultCalculatorInterClub[] SeriesResultCalculatorInterClub {
            get {
                return this.seriesResultCalculatorInterClubField;
            }
            set {
                this.seriesResultCalculatorInterClubField = value;
            }
        }

        /// <remarks/>
        public SeriesResultCalculatorScoreMethod SeriesResultCalculatorScoreMethod {
            get {
                return this.seriesResultCalculatorScoreMethodField;
            }
            set {
                this.seriesResultCalculatorScoreMethodField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SeriesResultCalculatorEvent")]
        public SeriesResultCalculatorEvent[] SeriesResultCalculatorEvent {
            get {
                return this.seriesResultCalculatorEventField;
            }
            set {
                this.seriesResultCalculatorEventField = value;
            }
        }
        
        /// <remarks/>
        public SeriesResultCalculatorDrawResolution SeriesResultCalculatorDrawResolution {
            get {
                return this.seriesResultCalculatorDrawResolutionField;
            }
            set {
                this.seriesResultCalculatorDrawResolutionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string MembershipType {
            get {
                if ((string.IsNullOrEmpty(this.membershipTypeField))) {
                    return string.Empty;
                }
                else {
                    return this.membershipTypeField;
                }
            }
            set {
                if ((string.IsNullOrEmpty(value))) {
                    this.membershipTypeField = null;
                }
                else {
                    this.membershipTypeField = value;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int NumEventsToCount {
            get {
                return this.numEventsToCountField;
            }
            set {
                this.numEventsToCountField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(false)]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool RankByNumberCountingEvents {
            get {
                return this.rankByNumberCountingEventsField;
            }
            set {
                this.rankByNumberCountingEventsField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(0)]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int DecimalPlaces {
            get {
                return this.decimalPlacesField;
            }
            set {
                this.decimalPlacesField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute("pts")]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Units {
            get {
                if ((string.IsNullOrEmpty(this.unitsField))) {
                    return string.Empty;
                }
                else {
                    return this.unitsField;
                }
            }
            set {
                if ((string.IsNullOrEmpty(value))) {
                    this.unitsField = null;
                }
                else {
                    this.unitsField = value;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? MinEvents {
            get {
                if ((this.MinEventsForXmlSerialiserSpecified == false)) {
                    return null;
                }
                return this.MinEventsForXmlSerialiser;
            }
            set {
                if ((value == null)) {
                    this.MinEventsForXmlSerialiserSpecified = false;
                    return;
                }
                this.MinEventsForXmlSerialiser = value.Value;
                this.MinEventsForXmlSerialiserSpecified = true;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("MinEvents")]
        public int MinEventsForXmlSerialiser {
            get {
                return this.minEventsField;
            }
            set {
                this.minEventsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MinEventsForXmlSerialiserSpecified {
            get {
                return this.minEventsFieldSpecified;
            }
            set {
                this.minEventsFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string EventsToCountLegend {
            get {
                if ((string.IsNullOrEmpty(this.eventsToCountLegendField))) {
                    return string.Empty;
                }
                else {
                    return this.eventsToCountLegendField;
                }
            }
            set {
                if ((string.IsNullOrEmpty(value))) {
                    this.eventsToCountLegendField = null;
                }
                else {
                    this.eventsToCountLegendField = value;
                }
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
    public partial class SeriesResultCalculatorClub {
        
        private int bestNField;
        
        private bool excludeIncompleteTeamsField;
        
        private SeriesResultCalculatorClubScoreType scoreTypeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int BestN {
            get {
                return this.bestNField;
            }
            set {
                this.bestNField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ExcludeIncompleteTeams {
            get {
                return this.excludeIncompleteTeamsField;
            }
            set {
                this.excludeIncompleteTeamsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public SeriesResultCalculatorClubScoreType ScoreType {
            get {
                return this.scoreTypeField;
            }
            set {
                this.scoreTypeField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SeriesResultCalculatorClassEligibility {
        
        private AgeAt ageAtField;
        
        private Gender genderField;
        
        private bool genderFieldSpecified;
        
        private int minAgeField;
        
        private bool minAgeFieldSpecified;
        
        private int maxAgeField;
        
        private bool maxAgeFieldSpecified;
        
        private SeriesResultCalculatorClassEventDateType eventDateTypeField;

        public SeriesResultCalculatorClassEligibility() {
            this.eventDateTypeField = SeriesResultCalculatorClassEventDateType.First;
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
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public Gender? Gender {
            get {
                if ((this.GenderForXmlSerialiserSpecified == false)) {
                    return null;
                }
                return this.GenderForXmlSerialiser;
            }
            set {
                if ((value == null)) {
                    this.GenderForXmlSerialiserSpecified = false;
                    return;
                }
                this.GenderForXmlSerialiser = value.Value;
                this.GenderForXmlSerialiserSpecified = true;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("Gender")]
        public Gender GenderForXmlSerialiser {
            get {
                return this.genderField;
            }
            set {
                this.genderField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool GenderForXmlSerialiserSpecified {
            get {
                return this.genderFieldSpecified;
            }
            set {
                this.genderFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? MinAge {
            get {
                if ((this.MinAgeForXmlSerialiserSpecified == false)) {
                    return null;
                }
                return this.MinAgeForXmlSerialiser;
            }
            set {
                if ((value == null)) {
                    this.MinAgeForXmlSerialiserSpecified = false;
                    return;
                }
                this.MinAgeForXmlSerialiser = value.Value;
                this.MinAgeForXmlSerialiserSpecified = true;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("MinAge")]
        public int MinAgeForXmlSerialiser {
            get {
                return this.minAgeField;
            }
            set {
                this.minAgeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MinAgeForXmlSerialiserSpecified {
            get {
                return this.minAgeFieldSpecified;
            }
            set {
                this.minAgeFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? MaxAge {
            get {
                if ((this.MaxAgeForXmlSerialiserSpecified == false)) {
                    return null;
                }
                return this.MaxAgeForXmlSerialiser;
            }
            set {
                if ((value == null)) {
                    this.MaxAgeForXmlSerialiserSpecified = false;
                    return;
                }
                this.MaxAgeForXmlSerialiser = value.Value;
                this.MaxAgeForXmlSerialiserSpecified = true;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("MaxAge")]
        public int MaxAgeForXmlSerialiser {
            get {
                return this.maxAgeField;
            }
            set {
                this.maxAgeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaxAgeForXmlSerialiserSpecified {
            get {
                return this.maxAgeFieldSpecified;
            }
            set {
                this.maxAgeFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(SeriesResultCalculatorClassEventDateType.First)]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public SeriesResultCalculatorClassEventDateType EventDateType {
            get {
                return this.eventDateTypeField;
            }
            set {
                this.eventDateTypeField = value;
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
    public partial class SeriesResultCalculatorScoreMethod {
        
        private object itemField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SeriesResultCalculatorPositionTable", typeof(SeriesResultCalculatorPositionTable))]
        [System.Xml.Serialization.XmlElementAttribute("SeriesResultCalculatorPercentageTimeBehind", typeof(SeriesResultCalculatorPercentageTimeBehind))]
        [System.Xml.Serialization.XmlElementAttribute("SeriesResultCalculatorScoreRatio", typeof(SeriesResultCalculatorScoreRatio))]
        [System.Xml.Serialization.XmlElementAttribute("SeriesResultCalculatorUseResult", typeof(SeriesResultCalculatorUseResult))]
        public object Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
    }
}
