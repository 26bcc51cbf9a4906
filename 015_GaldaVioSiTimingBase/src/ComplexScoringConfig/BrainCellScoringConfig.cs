using System;
using System.Linq;
using GaldaVio.Data;

namespace GaldaVio.SiTimingBase.ComplexScoringConfig
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public partial class BrainCellTime
    {
        /// <remarks/>
        public BrainCellTime()
        {
            this.nameField = "Brain Cell";
            this.optionalField = false;
        }

        private BrainCellTimeMinTimeAfterIncorrect minTimeAfterIncorrectField;

        private BrainCellTimeCorrectTimeTakenBonusOrPenalty correctTimeTakenBonusOrPenaltyField;

        private int cellField;

        private System.DateTime notDippedPenaltyField;

        private System.DateTime minTimeField;

        private bool minTimeFieldSpecified;

        private System.DateTime minTimeWithGetOutOfJailField;

        private bool minTimeWithGetOutOfJailFieldSpecified;

        private System.DateTime notMinTimePenaltyField;

        private bool notMinTimePenaltyFieldSpecified;

        private string nameField;

        private bool optionalField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public BrainCellTimeMinTimeAfterIncorrect MinTimeAfterIncorrect
        {
            get
            {
                return this.minTimeAfterIncorrectField;
            }
            set
            {
                this.minTimeAfterIncorrectField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public BrainCellTimeCorrectTimeTakenBonusOrPenalty CorrectTimeTakenBonusOrPenalty
        {
            get
            {
                return this.correctTimeTakenBonusOrPenaltyField;
            }
            set
            {
                this.correctTimeTakenBonusOrPenaltyField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Cell
        {
            get
            {
                return this.cellField;
            }
            set
            {
                this.cellField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan NotDippedPenalty
        {
            get
            {
                return this.notDippedPenaltyField.TimeOfDay;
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

                this.notDippedPenaltyField = DateTime.MinValue + setVal;

                if (days > 0)
                {
                    throw new NotSupportedException("Times > 24hrs not allowed here.");
                }

                if (isNeg)
                {
                    throw new NotSupportedException("Negative times not allowed here.");
                }
            }
        }

        [System.Xml.Serialization.XmlAttribute("NotDippedPenalty")]
        public string NotDippedPenaltyForXmlSerialiser
        {
            get
            {
                return notDippedPenaltyField.TimeOfDay.ToString();
            }
            set
            {
                // The formatter can write negative times as <XmlTime>-23:34:00.0261368+05:17</XmlTime>
                string timeString = value;
                if ((timeString != null) && (timeString.Contains("+")))
                {
                    timeString = timeString.Substring(0, timeString.IndexOf("+"));
                }

                this.notDippedPenaltyField = DateTime.MinValue + TimeSpan.Parse(timeString);
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.TimeSpan> MinTime
        {
            get
            {
                if ((this.minTimeFieldSpecified == false))
                {
                    return null;
                }
                else
                {
                    return this.minTimeField.TimeOfDay;
                }
            }
            set
            {
                this.minTimeFieldSpecified = value.HasValue;
                if (value.HasValue)
                {
                    System.TimeSpan setVal = value.Value;

                    bool isNeg = false;
                    if (setVal < TimeSpan.Zero)
                    {
                        setVal = -setVal;
                        isNeg = true;
                    }

                    int days = (int)Math.Floor(setVal.TotalDays);

                    setVal -= TimeSpan.FromDays(days);

                    this.minTimeField = DateTime.MinValue + setVal;

                    if (days > 0)
                    {
                        throw new NotSupportedException("Times > 24hrs not allowed here.");
                    }

                    if (isNeg)
                    {
                        throw new NotSupportedException("Negative times not allowed here.");
                    }
                }
            }
        }

        [System.Xml.Serialization.XmlAttribute("MinTime")]
        public string MinTimeForXmlSerialiser
        {
            get
            {
                if ((this.minTimeFieldSpecified == false))
                {
                    return null;
                }
                else
                {
                    return minTimeField.TimeOfDay.ToString();
                }
            }
            set
            {
                // The formatter can write negative times as <XmlTime>-23:34:00.0261368+05:17</XmlTime>
                string timeString = value;
                if ((timeString != null) && (timeString.Contains("+")))
                {
                    timeString = timeString.Substring(0, timeString.IndexOf("+"));
                }

                this.minTimeFieldSpecified = !String.IsNullOrEmpty(timeString);

                if (!String.IsNullOrEmpty(timeString))
                {
                    this.minTimeField = DateTime.MinValue + TimeSpan.Parse(timeString);
                }
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.TimeSpan> MinTimeWithGetOutOfJail
        {
            get
            {
                if ((this.minTimeWithGetOutOfJailFieldSpecified == false))
                {
                    return null;
                }
                else
                {
                    return this.minTimeWithGetOutOfJailField.TimeOfDay;
                }
            }
            set
            {
                this.minTimeWithGetOutOfJailFieldSpecified = value.HasValue;
                if (value.HasValue)
                {
                    System.TimeSpan setVal = value.Value;

                    bool isNeg = false;
                    if (setVal < TimeSpan.Zero)
                    {
                        setVal = -setVal;
                        isNeg = true;
                    }

                    int days = (int)Math.Floor(setVal.TotalDays);

                    setVal -= TimeSpan.FromDays(days);

                    this.minTimeWithGetOutOfJailField = DateTime.MinValue + setVal;

                    if (days > 0)
                    {
                        throw new NotSupportedException("Times > 24hrs not allowed here.");
                    }

                    if (isNeg)
                    {
                        throw new NotSupportedException("Negative times not allowed here.");
                    }
                }
            }
        }

        [System.Xml.Serialization.XmlAttribute("MinTimeWithGetOutOfJail")]
        public string MinTimeWithGetOutOfJailForXmlSerialiser
        {
            get
            {
                if ((this.minTimeWithGetOutOfJailFieldSpecified == false))
                {
                    return null;
                }
                else
                {
                    return minTimeWithGetOutOfJailField.TimeOfDay.ToString();
                }
            }
            set
            {
                // The formatter can write negative times as <XmlTime>-23:34:00.0261368+05:17</XmlTime>
                string timeString = value;
                if ((timeString != null) && (timeString.Contains("+")))
                {
                    timeString = timeString.Substring(0, timeString.IndexOf("+"));
                }

                this.minTimeWithGetOutOfJailFieldSpecified = !String.IsNullOrEmpty(timeString);

                if (!String.IsNullOrEmpty(timeString))
                {
                    this.minTimeWithGetOutOfJailField = DateTime.MinValue + TimeSpan.Parse(timeString);
                }
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.TimeSpan> NotMinTimePenalty
        {
            get
            {
                if ((this.notMinTimePenaltyFieldSpecified == false))
                {
                    return null;
                }
                else
                {
                    return this.notMinTimePenaltyField.TimeOfDay;
                }
            }
            set
            {
                this.notMinTimePenaltyFieldSpecified = value.HasValue;
                if (value.HasValue)
                {
                    System.TimeSpan setVal = value.Value;

                    bool isNeg = false;
                    if (setVal < TimeSpan.Zero)
                    {
                        setVal = -setVal;
                        isNeg = true;
                    }

                    int days = (int)Math.Floor(setVal.TotalDays);

                    setVal -= TimeSpan.FromDays(days);

                    this.notMinTimePenaltyField = DateTime.MinValue + setVal;

                    if (days > 0)
                    {
                        throw new NotSupportedException("Times > 24hrs not allowed here.");
                    }

                    if (isNeg)
                    {
                        throw new NotSupportedException("Negative times not allowed here.");
                    }
                }
            }
        }

        [System.Xml.Serialization.XmlAttribute("NotMinTimePenalty")]
        public string NotMinTimePenaltyForXmlSerialiser
        {
            get
            {
                if ((this.notMinTimePenaltyFieldSpecified == false))
                {
                    return null;
                }
                else
                {
                    return notMinTimePenaltyField.TimeOfDay.ToString();
                }
            }
            set
            {
                // The formatter can write negative times as <XmlTime>-23:34:00.0261368+05:17</XmlTime>
                string timeString = value;
                if ((timeString != null) && (timeString.Contains("+")))
                {
                    timeString = timeString.Substring(0, timeString.IndexOf("+"));
                }

                this.notMinTimePenaltyFieldSpecified = !String.IsNullOrEmpty(timeString);

                if (!String.IsNullOrEmpty(timeString))
                {
                    this.notMinTimePenaltyField = DateTime.MinValue + TimeSpan.Parse(timeString);
                }
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute("Brain Cell")]
        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool Optional
        {
            get
            {
                return this.optionalField;
            }
            set
            {
                this.optionalField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public partial class BrainCellTimeMinTimeAfterIncorrect
    {
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;

        private System.DateTime minTimeField;

        /// <remarks/>
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints
        {
            get
            {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set
            {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan MinTime
        {
            get
            {
                return this.minTimeField.TimeOfDay;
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

                this.minTimeField = DateTime.MinValue + setVal;

                if (days > 0)
                {
                    throw new NotSupportedException("Times > 24hrs not allowed here.");
                }

                if (isNeg)
                {
                    throw new NotSupportedException("Negative times not allowed here.");
                }
            }
        }

        [System.Xml.Serialization.XmlAttribute("MinTime")]
        public string MinTimeForXmlSerialiser
        {
            get
            {
                return minTimeField.TimeOfDay.ToString();
            }
            set
            {
                // The formatter can write negative times as <XmlTime>-23:34:00.0261368+05:17</XmlTime>
                string timeString = value;
                if ((timeString != null) && (timeString.Contains("+")))
                {
                    timeString = timeString.Substring(0, timeString.IndexOf("+"));
                }
                this.minTimeField = DateTime.MinValue + TimeSpan.Parse(timeString);
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public partial class BrainCellTimeCorrectTimeTakenBonusOrPenalty
    {
        /// <remarks/>
        public BrainCellTimeCorrectTimeTakenBonusOrPenalty()
        {
            this.onlyApplyFirstField = false;
        }

        private TimeBandControl[] timeBandControlField;

        private bool onlyApplyFirstField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TimeBandControl")]
        public TimeBandControl[] TimeBandControl
        {
            get
            {
                return this.timeBandControlField;
            }
            set
            {
                this.timeBandControlField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool OnlyApplyFirst
        {
            get
            {
                return this.onlyApplyFirstField;
            }
            set
            {
                this.onlyApplyFirstField = value;
            }
        }
    }
}
