namespace GaldaVio.SiTimingBase.EventConfig {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class EventConfig {
        
        private EventConfigScoreboardConfig[] scoreboardConfigField;
        
        private EventConfigWorkflowItemComplete[] workflowItemCompleteField;
        
        private EventConfigHireCardOrganisation[] hireCardOrganisationField;
        
        private string eventSecondTitleField;
        
        private string combinedEventSecondTitleField;
        
        private string eventTitleShortForCombinedResultsField;
        
        private int printEventResultsPercentageFontSizeField;
        
        private int printCombinedEventResultsPercentageFontSizeField;
        
        private int printRelayResultsPercentageFontSizeField;
        
        private bool printEventResultsLandscapeField;
        
        private bool printCombinedEventResultsLandscapeField;
        
        private bool printRelayResultsLandscapeField;
        
        private string mapRunEventNameField;
        
        private int siCenterEventIdField;
        
        private bool siCenterEventIdFieldSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute(Namespace="http://www.w3.org/2001/XMLSchema-instance")]
        public string noNamespaceSchemaLocation = "EventConfig.xsd";
        
        public EventConfig() {
            this.printEventResultsPercentageFontSizeField = 100;
            this.printCombinedEventResultsPercentageFontSizeField = 100;
            this.printRelayResultsPercentageFontSizeField = 100;
            this.printEventResultsLandscapeField = false;
            this.printCombinedEventResultsLandscapeField = false;
            this.printRelayResultsLandscapeField = false;
        }

        [System.Xml.Serialization.XmlElementAttribute("ScoreboardConfig")]
        public EventConfigScoreboardConfig[] ScoreboardConfig {
            get {
                return this.scoreboardConfigField;
            }
            set {
                this.scoreboardConfigField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("WorkflowItemComplete")]
        public EventConfigWorkflowItemComplete[] WorkflowItemComplete {
            get {
                return this.workflowItemCompleteField;
            }
            set {
                this.workflowItemCompleteField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("HireCardOrganisation")]
        public EventConfigHireCardOrganisation[] HireCardOrganisation {
            get {
                return this.hireCardOrganisationField;
            }
            set {
                this.hireCardOrganisationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string EventSecondTitle {
            get {
                return this.eventSecondTitleField;
            }
            set {
                this.eventSecondTitleField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string CombinedEventSecondTitle {
            get {
                return this.combinedEventSecondTitleField;
            }
            set {
                this.combinedEventSecondTitleField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string EventTitleShortForCombinedResults {
            get {
                return this.eventTitleShortForCombinedResultsField;
            }
            set {
                this.eventTitleShortForCombinedResultsField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(100)]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PrintEventResultsPercentageFontSize {
            get {
                return this.printEventResultsPercentageFontSizeField;
            }
            set {
                this.printEventResultsPercentageFontSizeField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(100)]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PrintCombinedEventResultsPercentageFontSize {
            get {
                return this.printCombinedEventResultsPercentageFontSizeField;
            }
            set {
                this.printCombinedEventResultsPercentageFontSizeField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(100)]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PrintRelayResultsPercentageFontSize {
            get {
                return this.printRelayResultsPercentageFontSizeField;
            }
            set {
                this.printRelayResultsPercentageFontSizeField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(false)]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool PrintEventResultsLandscape {
            get {
                return this.printEventResultsLandscapeField;
            }
            set {
                this.printEventResultsLandscapeField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(false)]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool PrintCombinedEventResultsLandscape {
            get {
                return this.printCombinedEventResultsLandscapeField;
            }
            set {
                this.printCombinedEventResultsLandscapeField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(false)]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool PrintRelayResultsLandscape {
            get {
                return this.printRelayResultsLandscapeField;
            }
            set {
                this.printRelayResultsLandscapeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string MapRunEventName {
            get {
                return this.mapRunEventNameField;
            }
            set {
                this.mapRunEventNameField = value;
            }
        }
        
        // https://stackoverflow.com/questions/2475588/xmlserializer-ignore-attribute-based-on-conditional-logic
        [System.Xml.Serialization.XmlIgnore]
        public int? SiCenterEventId {
            get {
                if (!this.SiCenterEventIdForXmlSerialiserSpecified) {
                    return null;
                }
                return this.SiCenterEventIdForXmlSerialiser;
            }
            set {
                if (value == null) {
                    this.SiCenterEventIdForXmlSerialiserSpecified = false;
                } else {
                    this.SiCenterEventIdForXmlSerialiser = value.Value;
                    this.SiCenterEventIdForXmlSerialiserSpecified = true;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("SiCenterEventId")]
        public int SiCenterEventIdForXmlSerialiser {
            get {
                return this.siCenterEventIdField;
            }
            set {
                this.siCenterEventIdField = value;
            }
        }

        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SiCenterEventIdForXmlSerialiserSpecified {
            get {
                return this.siCenterEventIdFieldSpecified;
            }
            set {
                this.siCenterEventIdFieldSpecified = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class EventConfigScoreboardConfig {
        private string typeField;
        
        private string configSerialisedField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ConfigSerialised {
            get {
                return this.configSerialisedField;
            }
            set {
                this.configSerialisedField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class EventConfigWorkflowItemComplete {
        private string nameField;
        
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class EventConfigHireCardOrganisation {
        private string nameField;
        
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
}
