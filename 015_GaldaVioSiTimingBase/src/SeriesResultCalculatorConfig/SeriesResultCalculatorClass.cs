#pragma warning disable 1591

namespace GaldaVio.SiTimingBase.SeriesResultCalculatorConfig {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class SeriesResultCalculatorClass : ISeriesResultCalculatorClass, INamedItem {
        
        private SeriesResultCalculatorClub seriesResultCalculatorClubField;
        
        private SeriesResultCalculatorScoreMethod seriesResultCalculatorScoreMethodField;
        
        private SeriesResultCalculatorClassEligibility entryEligibilityField;
        
        private SeriesResultCalculatorClassEligibility competitorEligibilityField;
        
        private SeriesResultCalculatorClassEligibility1 eligibilityField;
        
        private SeriesResultCalculatorClassEvent[] seriesResultCalculatorClassEventField;
        
        private SeriesResultCalculatorEventGrouping[] seriesResultCalculatorEventGroupingField;
        
        private SeriesResultCalculatorCategory seriesResultCalculatorCategoryField;
        
        private string nameField;
        
        private bool splitEntryField;

        private bool handicapResultsField;

        private int numEventsToCountField;
        
        private bool numEventsToCountFieldSpecified;

        public SeriesResultCalculatorClass() {
            this.splitEntryField = false;
            this.handicapResultsField = false;
        }

        /// <remarks/>
        public SeriesResultCalculatorClub SeriesResultCalculatorClub {
            get {
                return this.seriesResultCalculatorClubField;
            }
            set {
                this.seriesResultCalculatorClubField = value;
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
        public SeriesResultCalculatorClassEligibility EntryEligibility {
            get {
                return this.entryEligibilityField;
            }
            set {
                this.entryEligibilityField = value;
            }
        }

        /// <remarks/>
        public SeriesResultCalculatorClassEligibility CompetitorEligibility {
            get {
                return this.competitorEligibilityField;
            }
            set {
                this.competitorEligibilityField = value;
            }
        }

        /// <remarks/>
        public SeriesResultCalculatorClassEligibility1 Eligibility {
            get {
                return this.eligibilityField;
            }
            set {
                this.eligibilityField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SeriesResultCalculatorClassEvent")]
        public SeriesResultCalculatorClassEvent[] SeriesResultCalculatorClassEvent {
            get {
                return this.seriesResultCalculatorClassEventField;
            }
            set {
                this.seriesResultCalculatorClassEventField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SeriesResultCalculatorEventGrouping")]
        public SeriesResultCalculatorEventGrouping[] SeriesResultCalculatorEventGrouping {
            get {
                return this.seriesResultCalculatorEventGroupingField;
            }
            set {
                this.seriesResultCalculatorEventGroupingField = value;
            }
        }

        /// <remarks/>
        public SeriesResultCalculatorCategory SeriesResultCalculatorCategory {
            get {
                return this.seriesResultCalculatorCategoryField;
            }
            set {
                this.seriesResultCalculatorCategoryField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                if (string.IsNullOrEmpty(this.nameField)) {
                    return string.Empty;
                }
                return this.nameField;
            }
            set {
                if (string.IsNullOrEmpty(value)) {
                    this.nameField = null;
                    return;
                }
                this.nameField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool SplitEntry {
            get {
                return this.splitEntryField;
            }
            set {
                this.splitEntryField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool HandicapResults {
            get {
                return this.handicapResultsField;
            }
            set {
                this.handicapResultsField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? NumEventsToCount {
            get {
                if (!this.NumEventsToCountForXmlSerialiserSpecified) {
                    return null;
                }
                return this.NumEventsToCountForXmlSerialiser;
            }
            set {
                if (!value.HasValue) {
                    this.NumEventsToCountForXmlSerialiserSpecified = false;
                    return;
                }
                this.NumEventsToCountForXmlSerialiser = value.Value;
                this.NumEventsToCountForXmlSerialiserSpecified = true;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("NumEventsToCount")]
        public int NumEventsToCountForXmlSerialiser {
            get {
                return this.numEventsToCountField;
            }
            set {
                this.numEventsToCountField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NumEventsToCountForXmlSerialiserSpecified {
            get {
                return this.numEventsToCountFieldSpecified;
            }
            set {
                this.numEventsToCountFieldSpecified = value;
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
    public class SeriesResultCalculatorInterClub : ISeriesResultCalculatorClass, INamedItem {
        
        private SeriesResultCalculatorScoreMethod seriesResultCalculatorScoreMethodField;
        
        private SeriesResultCalculatorClassEvent[] seriesResultCalculatorClassEventField;
        
        private SeriesResultCalculatorEventGrouping[] seriesResultCalculatorEventGroupingField;
        
        private string nameField;
        
        private int numEventsToCountField;
        
        private bool numEventsToCountFieldSpecified;

        private bool rankByNumberCountingEventsField;

        private SeriesResultCalculatorDrawResolutionInterClub drawResolutionField;

        public SeriesResultCalculatorInterClub() {
            this.rankByNumberCountingEventsField = false;
            this.drawResolutionField = SeriesResultCalculatorDrawResolutionInterClub.None;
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
        [System.Xml.Serialization.XmlElementAttribute("SeriesResultCalculatorClassEvent")]
        public SeriesResultCalculatorClassEvent[] SeriesResultCalculatorClassEvent {
            get {
                return this.seriesResultCalculatorClassEventField;
            }
            set {
                this.seriesResultCalculatorClassEventField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SeriesResultCalculatorEventGrouping")]
        public SeriesResultCalculatorEventGrouping[] SeriesResultCalculatorEventGrouping {
            get {
                return this.seriesResultCalculatorEventGroupingField;
            }
            set {
                this.seriesResultCalculatorEventGroupingField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                if (string.IsNullOrEmpty(this.nameField)) {
                    return string.Empty;
                }
                return this.nameField;
            }
            set {
                if (string.IsNullOrEmpty(value)) {
                    this.nameField = null;
                    return;
                }
                this.nameField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? NumEventsToCount {
            get {
                if (!this.NumEventsToCountForXmlSerialiserSpecified) {
                    return null;
                }
                return this.NumEventsToCountForXmlSerialiser;
            }
            set {
                if (!value.HasValue) {
                    this.NumEventsToCountForXmlSerialiserSpecified = false;
                    return;
                }
                this.NumEventsToCountForXmlSerialiser = value.Value;
                this.NumEventsToCountForXmlSerialiserSpecified = true;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("NumEventsToCount")]
        public int NumEventsToCountForXmlSerialiser {
            get {
                return this.numEventsToCountField;
            }
            set {
                this.numEventsToCountField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NumEventsToCountForXmlSerialiserSpecified {
            get {
                return this.numEventsToCountFieldSpecified;
            }
            set {
                this.numEventsToCountFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool RankByNumberCountingEvents {
            get {
                return this.rankByNumberCountingEventsField;
            }
            set {
                this.rankByNumberCountingEventsField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(SeriesResultCalculatorDrawResolutionInterClub.None)]
        public SeriesResultCalculatorDrawResolutionInterClub DrawResolution {
            get {
                return this.drawResolutionField;
            }
            set {
                this.drawResolutionField = value;
            }
        }
        }
}

#pragma warning restore 1591
