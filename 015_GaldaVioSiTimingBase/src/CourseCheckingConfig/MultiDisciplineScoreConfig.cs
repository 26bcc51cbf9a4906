namespace GaldaVio.SiTimingBase.CourseCheckingConfig {
    using System;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class MultiDisciplineScoreConfig {
        
        private MultiDisciplineScoreConfigDiscipline[] disciplineField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Discipline")]
        public MultiDisciplineScoreConfigDiscipline[] Discipline {
            get {
                return this.disciplineField;
            }
            set {
                this.disciplineField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class MultiDisciplineScoreConfigDiscipline {
        /// <remarks/>
        public MultiDisciplineScoreConfigDiscipline() {
            this.minAttemptsField = 1;
            this.maxAttemptsField = 1;
            this.minControlsField = 1;
        }

        private MultiDisciplineScoreConfigDisciplineTimeLimit timeLimitField;

        private string nameField;

        private int minAttemptsField;

        private int maxAttemptsField;

        private int minControlsField;

        /// <remarks/>
        public MultiDisciplineScoreConfigDisciplineTimeLimit TimeLimit {
            get {
                return this.timeLimitField;
            }
            set {
                this.timeLimitField = value;
            }
        }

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

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(1)]
        public int MinAttempts {
            get {
                return this.minAttemptsField;
            }
            set {
                this.minAttemptsField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(1)]
        public int MaxAttempts {
            get {
                return this.maxAttemptsField;
            }
            set {
                this.maxAttemptsField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(1)]
        public int MinControls {
            get {
                return this.minControlsField;
            }
            set {
                this.minControlsField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class MultiDisciplineScoreConfigDisciplineTimeLimit {
        /// <remarks/>
        public MultiDisciplineScoreConfigDisciplineTimeLimit() {
            this.timeDaysField = 0;
        }

        private System.DateTime timeField;

        private int timeDaysField;

        private decimal penaltyField;

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan Time  {
            get {
                // this is ignored for the xml serialiser by adding 
                // the property below
                var timePart = timeField.TimeOfDay;
                timePart += TimeSpan.FromDays(TimeDays);
                return timePart;
            }
            set
            {
                System.TimeSpan setVal = value;

                bool isNeg = false;
                if (setVal < TimeSpan.Zero)
                {
                    setVal = -setVal;
                    isNeg = true;
                }

                int days = (int)Math.Floor(setVal.TotalDays);
                setVal -= TimeSpan.FromDays(days);

                this.timeField = DateTime.MinValue + setVal;
                this.TimeDays = days;

                if (isNeg)
                {
                    throw new NotSupportedException("Negative times not allowed here.");
                }
            }
        }

        [System.Xml.Serialization.XmlAttribute("Time")]
        public string TimeForXmlSerialiser
        {
            get
            {
                return timeField.TimeOfDay.ToString();
            }
            set
            {
                string timeString = value;
                if ((timeString != null) && (timeString.Contains("+")))
                {
                    timeString = timeString.Substring(0, timeString.IndexOf("+"));
                }

                this.timeField = DateTime.MinValue + TimeSpan.Parse(timeString);
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int TimeDays {
            get {
                return this.timeDaysField;
            }
            set {
                this.timeDaysField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Penalty {
            get {
                return this.penaltyField;
            }
            set {
                this.penaltyField = value;
            }
        }
    }
}
