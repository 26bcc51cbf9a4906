using System;

namespace GaldaVio.SiTimingBase.InterClubConfig {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class InterClubConfig {
        
        private InterClubTrophy[] interClubTrophyField;
        
        private bool showCategoryField;

        private bool resultsPriorityField;

        private bool showScorersNamesOnlyField;
        
        [System.Xml.Serialization.XmlAttributeAttribute(Namespace="http://www.w3.org/2001/XMLSchema-instance")]
        public string noNamespaceSchemaLocation="InterClubConfig.xsd";
        public InterClubConfig() {
            this.showCategoryField = false;
            this.resultsPriorityField = false;
            this.showScorersNamesOnlyField = true;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("InterClubTrophy")]
        public InterClubTrophy[] InterClubTrophy {
            get {
                return this.interClubTrophyField;
            }
            set {
                this.interClubTrophyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool ShowCategory {
            get {
                return this.showCategoryField;
            }
            set {
                this.showCategoryField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool ResultsPriority {
            get {
                return this.resultsPriorityField;
            }
            set {
                this.resultsPriorityField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool ShowScorersNamesOnly {
            get {
                return this.showScorersNamesOnlyField;
            }
            set {
                this.showScorersNamesOnlyField = value;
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
    public class InterClubResolveDraw {
        
        private InterClubResolveDrawType typeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public InterClubResolveDrawType Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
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
    public class InterClubLiveEventMonitorOptions {
        private bool excludeStoppedField;

        private bool sortByTeamSizeBeforeTimeField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ExcludeStopped {
            get {
                return this.excludeStoppedField;
            }
            set {
                this.excludeStoppedField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool SortByTeamSizeBeforeTime
        {
            get
            {
                return this.sortByTeamSizeBeforeTimeField;
            }
            set
            {
                this.sortByTeamSizeBeforeTimeField = value;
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
    public class InterClubClubs {
        
        private string[] interClubClubField;
        
        private bool excludeField;

        public InterClubClubs() {
            this.excludeField = false;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("InterClubClub")]
        public string[] InterClubClub {
            get {
                return this.interClubClubField;
            }
            set {
                this.interClubClubField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool Exclude {
            get {
                return this.excludeField;
            }
            set {
                this.excludeField = value;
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
    public class InterClubClass {
        
        private object itemField;
        
        private string[] interClubCategoryField;
        
        private InterClubClassInterClubEligibility interClubEligibilityField;
        
        private string nameField;
        
        private string courseClassNameField;
        
        private int maxScorersField;
        
        private int minResultsField;
        
        private bool minResultsFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("InterClubUsePosition", typeof(InterClubUsePosition))]
        [System.Xml.Serialization.XmlElementAttribute("InterClubStageTime", typeof(InterClubStageTime))]
        [System.Xml.Serialization.XmlElementAttribute("InterClubScorePerPosition", typeof(InterClubScorePerPosition))]
        [System.Xml.Serialization.XmlElementAttribute("InterClubUseResult", typeof(InterClubUseResult))]
        [System.Xml.Serialization.XmlElementAttribute("InterClubScoreForPosition", typeof(InterClubScoreForPosition))]
        public object Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("InterClubCategory")]
        public string[] InterClubCategory {
            get {
                return this.interClubCategoryField;
            }
            set {
                this.interClubCategoryField = value;
            }
        }
        
        /// <remarks/>
        public InterClubClassInterClubEligibility InterClubEligibility {
            get {
                return this.interClubEligibilityField;
            }
            set {
                this.interClubEligibilityField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                if (string.IsNullOrEmpty(nameField))
                    return string.Empty; // return something to make it consistant
                return this.nameField;
            }
            set {
                if (string.IsNullOrEmpty(value))
                    this.nameField = null; // remove it for niceness in the serialisation of the xml
                else
                    this.nameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string CourseClassName {
            get {
                if (string.IsNullOrEmpty(courseClassNameField))
                    return string.Empty; // return something to make it consistant
                return this.courseClassNameField;
            }
            set {
                if (string.IsNullOrEmpty(value))
                    this.courseClassNameField = null; // remove it for niceness in the serialisation of the xml
                else
                    this.courseClassNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MaxScorers {
            get {
                return this.maxScorersField;
            }
            set {
                this.maxScorersField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public Nullable<int> MinResults {
            get {
                if (!this.MinResultsForXmlSerialiserSpecified)
                    return null;
                else
                    return this.MinResultsForXmlSerialiser;
            }
            set {
                if (value == null)
                    this.MinResultsForXmlSerialiserSpecified = false;
                else
                {
                    this.MinResultsForXmlSerialiser = value.Value;
                    this.MinResultsForXmlSerialiserSpecified = true;
                }
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("MinResults")]
        public int MinResultsForXmlSerialiser
        {
            get
            {
                return this.minResultsField;
            }
            set
            {
                this.minResultsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MinResultsForXmlSerialiserSpecified {
            get {
                return this.minResultsFieldSpecified;
            }
            set {
                this.minResultsFieldSpecified = value;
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
    public class InterClubScoreForPosition {
        
        private InterClubScoreForPositionPosition[] positionField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Position")]
        public InterClubScoreForPositionPosition[] Position {
            get {
                return this.positionField;
            }
            set {
                this.positionField = value;
            }
        }
    }
}
