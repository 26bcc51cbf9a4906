namespace GaldaVio.SiTimingBase.HTMLExportConfig {
    using System.Xml.Serialization;
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class HTMLExportCombinedEvent {
        
        private HTMLExportCombinedEventSettings settingsField;
        
        private HTMLExportNamedItem[] classesField;
        
        private HTMLExportNamedItem[] coursesField;
        
        private HTMLExportSeries hTMLExportSeriesField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Settings")]
        public HTMLExportCombinedEventSettings Settings {
            get {
                return this.settingsField;
            }
            set {
                this.settingsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Classes")]
        public HTMLExportNamedItem[] Classes {
            get {
                return this.classesField;
            }
            set {
                this.classesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Courses")]
        public HTMLExportNamedItem[] Courses {
            get {
                return this.coursesField;
            }
            set {
                this.coursesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("HTMLExportSeries")]
        public HTMLExportSeries HTMLExportSeries {
            get {
                return this.hTMLExportSeriesField;
            }
            set {
                this.hTMLExportSeriesField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class HTMLExportCombinedEventSettings {
        
        private HTMLExportResultSettings hTMLExportResultSettingsField;
        
        private HTMLExportLinkTo[] hTMLExportLinkToField;
        
        private HTMLExportCombinedEventSettingsClassSettings classSettingsField;
        
        private HTMLExportCombinedEventSettingsCourseSettings courseSettingsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("HTMLExportResultSettings")]
        public HTMLExportResultSettings HTMLExportResultSettings {
            get {
                return this.hTMLExportResultSettingsField;
            }
            set {
                this.hTMLExportResultSettingsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("HTMLExportLinkTo")]
        public HTMLExportLinkTo[] HTMLExportLinkTo {
            get {
                return this.hTMLExportLinkToField;
            }
            set {
                this.hTMLExportLinkToField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ClassSettings")]
        public HTMLExportCombinedEventSettingsClassSettings ClassSettings {
            get {
                return this.classSettingsField;
            }
            set {
                this.classSettingsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("CourseSettings")]
        public HTMLExportCombinedEventSettingsCourseSettings CourseSettings {
            get {
                return this.courseSettingsField;
            }
            set {
                this.courseSettingsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class HTMLExportCombinedEventSettingsClassSettings {
        
        private HTMLExportCourseClassSettings hTMLExportCourseClassSettingsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("HTMLExportCourseClassSettings")]
        public HTMLExportCourseClassSettings HTMLExportCourseClassSettings {
            get {
                return this.hTMLExportCourseClassSettingsField;
            }
            set {
                this.hTMLExportCourseClassSettingsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class HTMLExportCombinedEventSettingsCourseSettings {
        
        private HTMLExportCourseClassSettings hTMLExportCourseClassSettingsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("HTMLExportCourseClassSettings")]
        public HTMLExportCourseClassSettings HTMLExportCourseClassSettings {
            get {
                return this.hTMLExportCourseClassSettingsField;
            }
            set {
                this.hTMLExportCourseClassSettingsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class HTMLExportConfigSettingsAjax {
        
        private int autoRefreshSecondsField;
        
        private bool autoRefreshSecondsFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? AutoRefreshSeconds {
            get {
                if ((this.AutoRefreshSecondsForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.AutoRefreshSecondsForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.AutoRefreshSecondsForXmlSerialiserSpecified = false;
                }
                else {
                    this.AutoRefreshSecondsForXmlSerialiser = value.Value;
                    this.AutoRefreshSecondsForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("AutoRefreshSeconds")]
        public int AutoRefreshSecondsForXmlSerialiser {
            get {
                return this.autoRefreshSecondsField;
            }
            set {
                this.autoRefreshSecondsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AutoRefreshSecondsForXmlSerialiserSpecified {
            get {
                return this.autoRefreshSecondsFieldSpecified;
            }
            set {
                this.autoRefreshSecondsFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class HTMLExportCourseClassSettings {
        
        private HTMLExportEligibilitySettings hTMLExportEligibilitySettingsField;
        
        private bool categoryResultsField;
        
        private bool handicapResultsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("HTMLExportEligibilitySettings")]
        public HTMLExportEligibilitySettings HTMLExportEligibilitySettings {
            get {
                return this.hTMLExportEligibilitySettingsField;
            }
            set {
                this.hTMLExportEligibilitySettingsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool CategoryResults {
            get {
                return this.categoryResultsField;
            }
            set {
                this.categoryResultsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool HandicapResults {
            get {
                return this.handicapResultsField;
            }
            set {
                this.handicapResultsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class HTMLExportEligibilitySettings {
        
        private HTMLExportNamedItem[] hTMLExportNamedItemField;
        
        private bool includeNonEligibleAsNonCompField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("HTMLExportNamedItem")]
        public HTMLExportNamedItem[] HTMLExportNamedItem {
            get {
                return this.hTMLExportNamedItemField;
            }
            set {
                this.hTMLExportNamedItemField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool IncludeNonEligibleAsNonComp {
            get {
                return this.includeNonEligibleAsNonCompField;
            }
            set {
                this.includeNonEligibleAsNonCompField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class HTMLExportEvent {
        
        private HTMLExportEventSettings settingsField;
        
        private HTMLExportNamedItem[] classesField;
        
        private HTMLExportNamedItem[] coursesField;
        
        private HTMLExportNamedItem[] relayClassesField;
        
        private HTMLExportSeries hTMLExportSeriesField;
        
        private HTMLExportEventInterClub interClubField;
        
        private HTMLExportEventSingleLegTime[] singleLegTimeField;
        
        private int combinedEventOrderField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Settings")]
        public HTMLExportEventSettings Settings {
            get {
                return this.settingsField;
            }
            set {
                this.settingsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Classes")]
        public HTMLExportNamedItem[] Classes {
            get {
                return this.classesField;
            }
            set {
                this.classesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Courses")]
        public HTMLExportNamedItem[] Courses {
            get {
                return this.coursesField;
            }
            set {
                this.coursesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("RelayClasses")]
        public HTMLExportNamedItem[] RelayClasses {
            get {
                return this.relayClassesField;
            }
            set {
                this.relayClassesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("HTMLExportSeries")]
        public HTMLExportSeries HTMLExportSeries {
            get {
                return this.hTMLExportSeriesField;
            }
            set {
                this.hTMLExportSeriesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("InterClub")]
        public HTMLExportEventInterClub InterClub {
            get {
                return this.interClubField;
            }
            set {
                this.interClubField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SingleLegTime")]
        public HTMLExportEventSingleLegTime[] SingleLegTime {
            get {
                return this.singleLegTimeField;
            }
            set {
                this.singleLegTimeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int CombinedEventOrder {
            get {
                return this.combinedEventOrderField;
            }
            set {
                this.combinedEventOrderField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class HTMLExportEventInterClub {
        
        private HTMLExportNamedItem[] interClubTrophiesField;
        
        private bool classBreakdownField;
        
        private bool teamBreakdownField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("InterClubTrophies")]
        public HTMLExportNamedItem[] InterClubTrophies {
            get {
                return this.interClubTrophiesField;
            }
            set {
                this.interClubTrophiesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ClassBreakdown {
            get {
                return this.classBreakdownField;
            }
            set {
                this.classBreakdownField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool TeamBreakdown {
            get {
                return this.teamBreakdownField;
            }
            set {
                this.teamBreakdownField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class HTMLExportEventSettings {
        
        private HTMLExportResultSettings hTMLExportResultSettingsField;
        
        private HTMLExportLinkTo[] hTMLExportLinkToField;
        
        private HTMLExportEventSettingsInterimResults interimResultsField;
        
        private HTMLExportEventSettingsClassSettings classSettingsField;
        
        private HTMLExportEventSettingsCourseSettings courseSettingsField;
        
        private HTMLExportEventSettingsRelayClassSettings relayClassSettingsField;
        
        private HTMLExportSplits splitTimesField;
        
        private HTMLExportStageTimes stageTimesField;
        
        private bool lapTimesField;
        
        private bool fastestLapsField;
        
        private bool timeLimitsField;
        
        private bool pointsMatricesField;
        
        private bool activityTimesField;
        
        private BadgeStandardsExport badgeStandardsField;
        
        private ColourStandardsExport colourStandardsField;
        
        private bool relayInterimField;
        
        private bool startTimesField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("HTMLExportResultSettings")]
        public HTMLExportResultSettings HTMLExportResultSettings {
            get {
                return this.hTMLExportResultSettingsField;
            }
            set {
                this.hTMLExportResultSettingsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("HTMLExportLinkTo")]
        public HTMLExportLinkTo[] HTMLExportLinkTo {
            get {
                return this.hTMLExportLinkToField;
            }
            set {
                this.hTMLExportLinkToField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("InterimResults")]
        public HTMLExportEventSettingsInterimResults InterimResults {
            get {
                return this.interimResultsField;
            }
            set {
                this.interimResultsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ClassSettings")]
        public HTMLExportEventSettingsClassSettings ClassSettings {
            get {
                return this.classSettingsField;
            }
            set {
                this.classSettingsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("CourseSettings")]
        public HTMLExportEventSettingsCourseSettings CourseSettings {
            get {
                return this.courseSettingsField;
            }
            set {
                this.courseSettingsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("RelayClassSettings")]
        public HTMLExportEventSettingsRelayClassSettings RelayClassSettings {
            get {
                return this.relayClassSettingsField;
            }
            set {
                this.relayClassSettingsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public HTMLExportSplits SplitTimes {
            get {
                return this.splitTimesField;
            }
            set {
                this.splitTimesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public HTMLExportStageTimes StageTimes {
            get {
                return this.stageTimesField;
            }
            set {
                this.stageTimesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool LapTimes {
            get {
                return this.lapTimesField;
            }
            set {
                this.lapTimesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool FastestLaps {
            get {
                return this.fastestLapsField;
            }
            set {
                this.fastestLapsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool TimeLimits {
            get {
                return this.timeLimitsField;
            }
            set {
                this.timeLimitsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool PointsMatrices {
            get {
                return this.pointsMatricesField;
            }
            set {
                this.pointsMatricesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ActivityTimes {
            get {
                return this.activityTimesField;
            }
            set {
                this.activityTimesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public BadgeStandardsExport BadgeStandards {
            get {
                return this.badgeStandardsField;
            }
            set {
                this.badgeStandardsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ColourStandardsExport ColourStandards {
            get {
                return this.colourStandardsField;
            }
            set {
                this.colourStandardsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool RelayInterim {
            get {
                return this.relayInterimField;
            }
            set {
                this.relayInterimField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool StartTimes {
            get {
                return this.startTimesField;
            }
            set {
                this.startTimesField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class HTMLExportEventSettingsClassSettings {
        
        private HTMLExportCourseClassSettings hTMLExportCourseClassSettingsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("HTMLExportCourseClassSettings")]
        public HTMLExportCourseClassSettings HTMLExportCourseClassSettings {
            get {
                return this.hTMLExportCourseClassSettingsField;
            }
            set {
                this.hTMLExportCourseClassSettingsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class HTMLExportEventSettingsCourseSettings {
        
        private HTMLExportCourseClassSettings hTMLExportCourseClassSettingsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("HTMLExportCourseClassSettings")]
        public HTMLExportCourseClassSettings HTMLExportCourseClassSettings {
            get {
                return this.hTMLExportCourseClassSettingsField;
            }
            set {
                this.hTMLExportCourseClassSettingsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class HTMLExportEventSettingsRelayClassSettings {
        
        private HTMLExportCourseClassSettings hTMLExportCourseClassSettingsField;
        
        private bool resultsPDFField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("HTMLExportCourseClassSettings")]
        public HTMLExportCourseClassSettings HTMLExportCourseClassSettings {
            get {
                return this.hTMLExportCourseClassSettingsField;
            }
            set {
                this.hTMLExportCourseClassSettingsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ResultsPDF {
            get {
                return this.resultsPDFField;
            }
            set {
                this.resultsPDFField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class HTMLExportEventSettingsInterimResults {
        
        private HTMLExportEventSettingsInterimResultsControlMasterInterimResultVisit controlMasterInterimResultVisitField;
        
        private bool validatedField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ControlMasterInterimResultVisit")]
        public HTMLExportEventSettingsInterimResultsControlMasterInterimResultVisit ControlMasterInterimResultVisit {
            get {
                return this.controlMasterInterimResultVisitField;
            }
            set {
                this.controlMasterInterimResultVisitField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Validated {
            get {
                return this.validatedField;
            }
            set {
                this.validatedField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class HTMLExportEventSettingsInterimResultsControlMasterInterimResultVisit {
        
        private string publishedCodeField;
        
        private int visitNumberField;
        
        private bool visitNumberFieldSpecified;
        
        private bool isFinishField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PublishedCode {
            get {
                return this.publishedCodeField;
            }
            set {
                this.publishedCodeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? VisitNumber {
            get {
                if ((this.VisitNumberForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.VisitNumberForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.VisitNumberForXmlSerialiserSpecified = false;
                }
                else {
                    this.VisitNumberForXmlSerialiser = value.Value;
                    this.VisitNumberForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("VisitNumber")]
        public int VisitNumberForXmlSerialiser {
            get {
                return this.visitNumberField;
            }
            set {
                this.visitNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool VisitNumberForXmlSerialiserSpecified {
            get {
                return this.visitNumberFieldSpecified;
            }
            set {
                this.visitNumberFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool IsFinish {
            get {
                return this.isFinishField;
            }
            set {
                this.isFinishField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class HTMLExportEventSingleLegTime {
        
        private HTMLExportEventSingleLegTimeControlMaster[] controlMasterField;
        
        private string descriptionField;
        
        private bool excludeUnclassifiedField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ControlMaster")]
        public HTMLExportEventSingleLegTimeControlMaster[] ControlMaster {
            get {
                return this.controlMasterField;
            }
            set {
                this.controlMasterField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ExcludeUnclassified {
            get {
                return this.excludeUnclassifiedField;
            }
            set {
                this.excludeUnclassifiedField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class HTMLExportEventSingleLegTimeControlMaster {
        
        private string publishedCodeField;
        
        private bool isToField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PublishedCode {
            get {
                return this.publishedCodeField;
            }
            set {
                this.publishedCodeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool IsTo {
            get {
                return this.isToField;
            }
            set {
                this.isToField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class HTMLExportNamedItem {
        
        private string nameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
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
    public partial class HTMLExportResultSettings {
        
        private bool resultsPDFField;
        
        private string certificateURLField;
        
        private string photosURLField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ResultsPDF {
            get {
                return this.resultsPDFField;
            }
            set {
                this.resultsPDFField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string CertificateURL {
            get {
                return this.certificateURLField;
            }
            set {
                this.certificateURLField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PhotosURL {
            get {
                return this.photosURLField;
            }
            set {
                this.photosURLField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class HTMLExportSeries {
        
        private HTMLExportNamedItem[] seriesClassesField;
        
        private bool hideMembershipNumbersField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SeriesClasses")]
        public HTMLExportNamedItem[] SeriesClasses {
            get {
                return this.seriesClassesField;
            }
            set {
                this.seriesClassesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool HideMembershipNumbers {
            get {
                return this.hideMembershipNumbersField;
            }
            set {
                this.hideMembershipNumbersField = value;
            }
        }
    }
}
