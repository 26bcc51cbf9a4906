namespace GaldaVio.SiTimingBase.InterClubConfig {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class InterClubTrophy {
        
        private InterClubResolveDraw[] interClubResolveDrawField;
        
        private InterClubLiveEventMonitorOptions interClubLiveEventMonitorOptionsField;
        
        private InterClubClubs interClubClubsField;
        
        private InterClubClass[] interClubClassField;
        
        private InterClubContainerClass[] interClubContainerClassField;
        
        private string nameField;
        
        private int scorersField;
        
        private int minScorersField;
        
        private bool minScorersFieldSpecified;
        
        private bool highestWinsField;
        
        private bool useBestScoresField;
        
        private bool multipleTeamsPerClubField;
        
        private int minInterClubClassesField;
        
        private int minInterClubContainerClassesField;
        
        private InterClubTeamTotalType totalTypeField;
        
        private bool sortByTeamSizeBeforeScoreField;
        
        public InterClubTrophy() {
            this.useBestScoresField = true;
            this.minInterClubClassesField = ((int)(0));
            this.minInterClubContainerClassesField = ((int)(0));
            this.totalTypeField = InterClubTeamTotalType.Total;
            this.sortByTeamSizeBeforeScoreField = false;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("InterClubResolveDraw")]
        public InterClubResolveDraw[] InterClubResolveDraw {
            get {
                return this.interClubResolveDrawField;
            }
            set {
                this.interClubResolveDrawField = value;
            }
        }
        
        public InterClubLiveEventMonitorOptions InterClubLiveEventMonitorOptions {
            get {
                return this.interClubLiveEventMonitorOptionsField;
            }
            set {
                this.interClubLiveEventMonitorOptionsField = value;
            }
        }
        
        public InterClubClubs InterClubClubs {
            get {
                return this.interClubClubsField;
            }
            set {
                this.interClubClubsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("InterClubClass")]
        public InterClubClass[] InterClubClass {
            get {
                return this.interClubClassField;
            }
            set {
                this.interClubClassField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("InterClubContainerClass")]
        public InterClubContainerClass[] InterClubContainerClass {
            get {
                return this.interClubContainerClassField;
            }
            set {
                this.interClubContainerClassField = value;
            }
        }
        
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
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Scorers {
            get {
                return this.scorersField;
            }
            set {
                this.scorersField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? MinScorers {
            get {
                if ((this.MinScorersForXmlSerialiserSpecified == false)) {
                    return ((int?)(null));
                }
                return this.MinScorersForXmlSerialiser;
            }
            set {
                if ((value == null)) {
                    this.MinScorersForXmlSerialiserSpecified = false;
                }
                else {
                    this.MinScorersForXmlSerialiser = ((int)(value));
                    this.MinScorersForXmlSerialiserSpecified = true;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("MinScorers")]
        public int MinScorersForXmlSerialiser {
            get {
                return this.minScorersField;
            }
            set {
                this.minScorersField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MinScorersForXmlSerialiserSpecified {
            get {
                return this.minScorersFieldSpecified;
            }
            set {
                this.minScorersFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool HighestWins {
            get {
                return this.highestWinsField;
            }
            set {
                this.highestWinsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool UseBestScores {
            get {
                return this.useBestScoresField;
            }
            set {
                this.useBestScoresField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool MultipleTeamsPerClub {
            get {
                return this.multipleTeamsPerClubField;
            }
            set {
                this.multipleTeamsPerClubField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int MinInterClubClasses {
            get {
                return this.minInterClubClassesField;
            }
            set {
                this.minInterClubClassesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int MinInterClubContainerClasses {
            get {
                return this.minInterClubContainerClassesField;
            }
            set {
                this.minInterClubContainerClassesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(InterClubTeamTotalType.Total)]
        public InterClubTeamTotalType TotalType {
            get {
                return this.totalTypeField;
            }
            set {
                this.totalTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool SortByTeamSizeBeforeScore {
            get {
                return this.sortByTeamSizeBeforeScoreField;
            }
            set {
                this.sortByTeamSizeBeforeScoreField = value;
            }
        }

        public override string ToString() {
            return Name;
        }
    }
}
