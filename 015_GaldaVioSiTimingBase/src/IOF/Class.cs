namespace GaldaVio.SiTimingBase.IOF {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
    public class Class {
        
        private Id idField;
        
        private string nameField;
        
        private string shortNameField;
        
        private ClassType[] classTypeField;
        
        private Leg[] legField;
        
        private Fee[] teamFeeField;
        
        private Fee[] feeField;
        
        private EventClassStatus statusField;
        
        private RaceClass[] raceClassField;
        
        private Class tooFewEntriesSubstituteClassField;
        
        private Class tooManyEntriesSubstituteClassField;
        
        private Extensions extensionsField;
        
        private string minAgeField;
        
        private string maxAgeField;
        
        private ClassSex sexField;
        
        private string minNumberOfTeamMembersField;
        
        private string maxNumberOfTeamMembersField;
        
        private string minTeamAgeField;
        
        private string maxTeamAgeField;
        
        private string numberOfCompetitorsField;
        
        private string maxNumberOfCompetitorsField;
        
        private ClassResultListMode resultListModeField;
        
        private System.DateTime modifyTimeField;
        
        private bool modifyTimeFieldSpecified;
        
        public Class() {
            this.statusField = EventClassStatus.Normal;
            this.sexField = ClassSex.B;
            this.minNumberOfTeamMembersField = "1";
            this.maxNumberOfTeamMembersField = "1";
            this.resultListModeField = ClassResultListMode.Default;
        }
        
        public Id Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        public string ShortName {
            get {
                return this.shortNameField;
            }
            set {
                this.shortNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ClassType")]
        public ClassType[] ClassType {
            get {
                return this.classTypeField;
            }
            set {
                this.classTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Leg")]
        public Leg[] Leg {
            get {
                return this.legField;
            }
            set {
                this.legField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("TeamFee")]
        public Fee[] TeamFee {
            get {
                return this.teamFeeField;
            }
            set {
                this.teamFeeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Fee")]
        public Fee[] Fee {
            get {
                return this.feeField;
            }
            set {
                this.feeField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(EventClassStatus.Normal)]
        public EventClassStatus Status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("RaceClass")]
        public RaceClass[] RaceClass {
            get {
                return this.raceClassField;
            }
            set {
                this.raceClassField = value;
            }
        }
        
        public Class TooFewEntriesSubstituteClass {
            get {
                return this.tooFewEntriesSubstituteClassField;
            }
            set {
                this.tooFewEntriesSubstituteClassField = value;
            }
        }
        
        public Class TooManyEntriesSubstituteClass {
            get {
                return this.tooManyEntriesSubstituteClassField;
            }
            set {
                this.tooManyEntriesSubstituteClassField = value;
            }
        }
        
        public Extensions Extensions {
            get {
                return this.extensionsField;
            }
            set {
                this.extensionsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
        public string minAge {
            get {
                return this.minAgeField;
            }
            set {
                this.minAgeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
        public string maxAge {
            get {
                return this.maxAgeField;
            }
            set {
                this.maxAgeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(ClassSex.B)]
        public ClassSex sex {
            get {
                return this.sexField;
            }
            set {
                this.sexField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
        [System.ComponentModel.DefaultValueAttribute("1")]
        public string minNumberOfTeamMembers {
            get {
                return this.minNumberOfTeamMembersField;
            }
            set {
                this.minNumberOfTeamMembersField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
        [System.ComponentModel.DefaultValueAttribute("1")]
        public string maxNumberOfTeamMembers {
            get {
                return this.maxNumberOfTeamMembersField;
            }
            set {
                this.maxNumberOfTeamMembersField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
        public string minTeamAge {
            get {
                return this.minTeamAgeField;
            }
            set {
                this.minTeamAgeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
        public string maxTeamAge {
            get {
                return this.maxTeamAgeField;
            }
            set {
                this.maxTeamAgeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
        public string numberOfCompetitors {
            get {
                return this.numberOfCompetitorsField;
            }
            set {
                this.numberOfCompetitorsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
        public string maxNumberOfCompetitors {
            get {
                return this.maxNumberOfCompetitorsField;
            }
            set {
                this.maxNumberOfCompetitorsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(ClassResultListMode.Default)]
        public ClassResultListMode resultListMode {
            get {
                return this.resultListModeField;
            }
            set {
                this.resultListModeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.DateTime> modifyTime {
            get {
                if (this.modifyTimeFieldSpecified) {
                    return new System.Nullable<System.DateTime>(this.modifyTimeField);
                }
                else {
                    return new System.Nullable<System.DateTime>();
                }
            }
            set {
                if (value.HasValue) {
                    this.modifyTimeField = value.Value;
                    this.modifyTimeFieldSpecified = true;
                }
                else {
                    this.modifyTimeFieldSpecified = false;
                }
            }
        }

        [System.Xml.Serialization.XmlAttribute("modifyTime")]
        public System.DateTime modifyTimeForXmlSerialiser {
            get {
                return this.modifyTimeField;
            }
            set {
                this.modifyTimeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool modifyTimeForXmlSerialiserSpecified {
            get {
                return this.modifyTimeFieldSpecified;
            }
            set {
                this.modifyTimeFieldSpecified = value;
            }
        }
    }
}
