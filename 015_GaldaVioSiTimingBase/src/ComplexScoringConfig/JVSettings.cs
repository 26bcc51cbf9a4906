namespace GaldaVio.SiTimingBase.ComplexScoringConfig
{
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class JVSettings
    {
        private JVSettingsNumberOtherTeamsInJV numberOtherTeamsInJVField;
        private JVSettingsMaxNumberJVWithEachOtherTeam maxNumberJVWithEachOtherTeamField;
        private int jVCoordinationNumberField;
        private string descriptionField;
        private System.DateTime timeWindowField;

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public JVSettingsNumberOtherTeamsInJV NumberOtherTeamsInJV
        {
            get {
                return this.numberOtherTeamsInJVField;
            }
            set {
                this.numberOtherTeamsInJVField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public JVSettingsMaxNumberJVWithEachOtherTeam MaxNumberJVWithEachOtherTeam
        {
            get {
                return this.maxNumberJVWithEachOtherTeamField;
            }
            set {
                this.maxNumberJVWithEachOtherTeamField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int JVCoordinationNumber
        {
            get {
                return this.jVCoordinationNumberField;
            }
            set {
                this.jVCoordinationNumberField = value;
            }
        }

        public JVSettings()
        {
            descriptionField = "JV";
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute("JV")]
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan TimeWindow {
            get {
                return this.timeWindowField.TimeOfDay;
            }
            set {
                System.TimeSpan timeValue = value;
                bool isNegative = false;
                if (timeValue < System.TimeSpan.Zero) {
                    timeValue = -timeValue;
                    isNegative = true;
                }

                int days = (int) System.Math.Floor(timeValue.TotalDays);
                timeValue -= System.TimeSpan.FromDays (days);
    
                this.timeWindowField = System.DateTime.MinValue + timeValue;

                if (days > 0) {
                    throw new System.NotSupportedException("Times > 24hrs not allowed here.");
                }
                if (isNegative) {
                    throw new System.NotSupportedException("Negative times not allowed here.");
                }
            }
        }
    
        [System.Xml.Serialization.XmlAttributeAttribute("TimeWindow")]
        public string TimeWindowForXmlSerialiser {
            get {
                return this.timeWindowField.TimeOfDay.ToString();
            }
            set {
                string timeString = value;
                if (!string.IsNullOrEmpty(timeString) && timeString.Contains("+")) {
                    timeString = timeString.Substring(0, timeString.IndexOf("+"));
                }
                this.timeWindowField = System.DateTime.MinValue + System.TimeSpan.Parse(timeString);
            }
        }
    }

    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class JVSettingsNumberOtherTeamsInJV
    {
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        private int numberField;

        public JVSettingsNumberOtherTeamsInJV()
        {
            numberField = 1;
        }

        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(1)]
        public int Number {
            get {
                return this.numberField;
            }
            set {
                this.numberField = value;
            }
        }
    }

    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class JVSettingsMaxNumberJVWithEachOtherTeam
    {
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        private int numberField;

        public JVSettingsMaxNumberJVWithEachOtherTeam()
        {
            numberField = 1;
        }

        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(1)]
        public int Number {
            get {
                return this.numberField;
            }
            set {
                this.numberField = value;
            }
        }
    }
}
