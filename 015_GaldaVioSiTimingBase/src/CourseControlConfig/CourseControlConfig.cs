namespace GaldaVio.SiTimingBase.CourseControlConfig
{
    using System.Xml.Serialization;
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.CodeDom.Compiler;
    using System.Xml;
    
    [GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true)]
    [XmlRootAttribute(Namespace="", IsNullable=false)]
    public class CourseControlConfig
    {
        [XmlAttribute(Namespace = "http://www.w3.org/2001/XMLSchema-instance")]
        public string noNamespaceSchemaLocation = "CourseControlConfig.xsd";
        
        private CourseControlTimeLimit courseControlTimeLimitField;
        
        private CourseControlMultiRun courseControlMultiRunField;
        
        private CourseControlETA courseControlETAField;
        
        private CourseControlStage courseControlStageField;
        
        private CourseControlConfigCourseControlTimePrecedences courseControlTimePrecedencesField;
        
        private System.DateTime blockPunchesBeforeField;
        
        private bool blockPunchesBeforeFieldSpecified;
        
        private int blockPunchesBeforeDaysField;
        
        private System.DateTime blockPunchesAfterField;
        
        private bool blockPunchesAfterFieldSpecified;
        
        private int blockPunchesAfterDaysField;

        public CourseControlConfig()
        {
            this.blockPunchesBeforeDaysField = 0;
            this.blockPunchesAfterDaysField = 0;
        }

        public CourseControlTimeLimit CourseControlTimeLimit
        {
            get
            {
                return this.courseControlTimeLimitField;
            }
            set
            {
                this.courseControlTimeLimitField = value;
            }
        }
        
        public CourseControlMultiRun CourseControlMultiRun
        {
            get
            {
                return this.courseControlMultiRunField;
            }
            set
            {
                this.courseControlMultiRunField = value;
            }
        }
        
        public CourseControlETA CourseControlETA
        {
            get
            {
                return this.courseControlETAField;
            }
            set
            {
                this.courseControlETAField = value;
            }
        }
        
        public CourseControlStage CourseControlStage
        {
            get
            {
                return this.courseControlStageField;
            }
            set
            {
                this.courseControlStageField = value;
            }
        }
        
        public CourseControlConfigCourseControlTimePrecedences CourseControlTimePrecedences
        {
            get
            {
                return this.courseControlTimePrecedencesField;
            }
            set
            {
                this.courseControlTimePrecedencesField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public TimeSpan? BlockPunchesBefore
        {
            get
            {
                if (!blockPunchesBeforeFieldSpecified)
                {
                    return null;
                }

                TimeSpan t = blockPunchesBeforeField.TimeOfDay;
                t += TimeSpan.FromDays(this.BlockPunchesBeforeDays);
                return t;
            }
            set
            {
                blockPunchesBeforeFieldSpecified = (value != null);

                if (value == null)
                {
                    this.BlockPunchesBeforeDays = 0;
                    return;
                }

                TimeSpan v = value.Value;
                bool neg = false;

                if (v < TimeSpan.Zero)
                {
                    v = -v;
                    neg = true;
                }

                int days = (int)Math.Floor(v.TotalDays);
                v -= TimeSpan.FromDays(days);
                this.blockPunchesBeforeField = DateTime.MinValue + v;
                this.BlockPunchesBeforeDays = days;

                if (neg)
                {
                    throw new System.NotSupportedException("Negative times not allowed here.");
                }
            }
        }

        [System.Xml.Serialization.XmlAttribute("BlockPunchesBefore")]
        public string BlockPunchesBeforeForXmlSerialiser
        {
            get
            {
                if (!blockPunchesBeforeFieldSpecified)
                {
                    return null;
                }
                return this.blockPunchesBeforeField.TimeOfDay.ToString();
            }
            set
            {
                string v = value;

                if (!string.IsNullOrEmpty(v))
                {
                    if (v.Contains("+"))
                    {
                        v = v.Substring(0, v.IndexOf("+"));
                    }
                }

                this.blockPunchesBeforeFieldSpecified = (!string.IsNullOrEmpty(v));
                if (!string.IsNullOrEmpty(v))
                {
                    this.blockPunchesBeforeField = DateTime.MinValue + TimeSpan.Parse(v);
                }
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [DefaultValue(0)]
        public int BlockPunchesBeforeDays
        {
            get
            {
                return this.blockPunchesBeforeDaysField;
            }
            set
            {
                this.blockPunchesBeforeDaysField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public TimeSpan? BlockPunchesAfter
        {
            get
            {
                if (!blockPunchesAfterFieldSpecified)
                {
                    return null;
                }

                TimeSpan t = blockPunchesAfterField.TimeOfDay;
                t += TimeSpan.FromDays(this.BlockPunchesAfterDays);
                return t;
            }
            set
            {
                blockPunchesAfterFieldSpecified = (value != null);

                if (value == null)
                {
                    this.BlockPunchesAfterDays = 0;
                    return;
                }

                TimeSpan v = value.Value;
                bool neg = false;

                if (v < TimeSpan.Zero)
                {
                    v = -v;
                    neg = true;
                }

                int days = (int)Math.Floor(v.TotalDays);
                v -= TimeSpan.FromDays(days);
                this.blockPunchesAfterField = DateTime.MinValue + v;
                this.BlockPunchesAfterDays = days;

                if (neg)
                {
                    throw new System.NotSupportedException("Negative times not allowed here.");
                }
            }
        }

        [System.Xml.Serialization.XmlAttribute("BlockPunchesAfter")]
        public string BlockPunchesAfterForXmlSerialiser
        {
            get
            {
                if (!blockPunchesAfterFieldSpecified)
                {
                    return null;
                }
                return this.blockPunchesAfterField.TimeOfDay.ToString();
            }
            set
            {
                string v = value;

                if (!string.IsNullOrEmpty(v))
                {
                    if (v.Contains("+"))
                    {
                        v = v.Substring(0, v.IndexOf("+"));
                    }
                }

                this.blockPunchesAfterFieldSpecified = (!string.IsNullOrEmpty(v));
                if (!string.IsNullOrEmpty(v))
                {
                    this.blockPunchesAfterField = DateTime.MinValue + TimeSpan.Parse(v);
                }
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [DefaultValue(0)]
        public int BlockPunchesAfterDays
        {
            get
            {
                return this.blockPunchesAfterDaysField;
            }
            set
            {
                this.blockPunchesAfterDaysField = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true)]
    [XmlRootAttribute(Namespace="", IsNullable=false)]
    public class CourseControlTimeLimit
    {
        private CourseControlScorePenalty[] courseControlScorePenaltyField;
        
        private System.DateTime timeLimitField;
        
        private int timeLimitDaysField;
        
        private bool timeLimitIsSinceLastField;
        
        private bool timeLimitIsTimeOfDayField;

        public CourseControlTimeLimit()
        {
            this.timeLimitDaysField = 0;
            this.timeLimitIsSinceLastField = false;
            this.timeLimitIsTimeOfDayField = false;
        }

        [System.Xml.Serialization.XmlElementAttribute("CourseControlScorePenalty")]
        public CourseControlScorePenalty[] CourseControlScorePenalty
        {
            get
            {
                return this.courseControlScorePenaltyField;
            }
            set
            {
                this.courseControlScorePenaltyField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public TimeSpan TimeLimit
        {
            get
            {
                TimeSpan t = timeLimitField.TimeOfDay;
                t += TimeSpan.FromDays(this.TimeLimitDays);
                return t;
            }
            set
            {
                TimeSpan v = value;
                bool neg = false;

                if (v < TimeSpan.Zero)
                {
                    v = -v;
                    neg = true;
                }

                int days = (int)Math.Floor(v.TotalDays);
                v -= TimeSpan.FromDays(days);
                this.timeLimitField = DateTime.MinValue + v;
                this.TimeLimitDays = days;

                if (neg)
                {
                    throw new System.NotSupportedException("Negative times not allowed here.");
                }
            }
        }

        [System.Xml.Serialization.XmlAttribute("TimeLimit")]
        public string TimeLimitForXmlSerialiser
        {
            get
            {
                return this.timeLimitField.TimeOfDay.ToString();
            }
            set
            {
                string v = value;

                if (!string.IsNullOrEmpty(v))
                {
                    if (v.Contains("+"))
                    {
                        v = v.Substring(0, v.IndexOf("+"));
                    }
                }

                this.timeLimitField = DateTime.MinValue + TimeSpan.Parse(v);
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [DefaultValue(0)]
        public int TimeLimitDays
        {
            get
            {
                return this.timeLimitDaysField;
            }
            set
            {
                this.timeLimitDaysField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [DefaultValue(false)]
        public bool TimeLimitIsSinceLast
        {
            get
            {
                return this.timeLimitIsSinceLastField;
            }
            set
            {
                this.timeLimitIsSinceLastField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [DefaultValue(false)]
        public bool TimeLimitIsTimeOfDay
        {
            get
            {
                return this.timeLimitIsTimeOfDayField;
            }
            set
            {
                this.timeLimitIsTimeOfDayField = value;
            }
        }
    }
}
