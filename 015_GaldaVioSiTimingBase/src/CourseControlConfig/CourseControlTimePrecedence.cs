using System;
using System.Xml.Serialization;

namespace GaldaVio.SiTimingBase.CourseControlConfig {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class CourseControlTimePrecedence {
        
        private CourseControlTimePrecedenceMiniMassStart[] miniMassStartField;
        
        private TimePrecedence sourceField;
        
        private TimePrecedencePriority priorityField;
        
        private System.DateTime massStartTimeTimeField;
        
        private bool massStartTimeTimeFieldSpecified;
        
        private int massStartTimeDaysField;
        
        private bool allocatedTimesUniqueField;
        
        public CourseControlTimePrecedence() {
            this.priorityField = TimePrecedencePriority.Never;
            this.massStartTimeDaysField = 0;
            this.allocatedTimesUniqueField = false;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("MiniMassStart")]
        public CourseControlTimePrecedenceMiniMassStart[] MiniMassStart {
            get {
                return this.miniMassStartField;
            }
            set {
                this.miniMassStartField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public TimePrecedence Source {
            get {
                return this.sourceField;
            }
            set {
                this.sourceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(TimePrecedencePriority.Never)]
        public TimePrecedencePriority Priority {
            get {
                return this.priorityField;
            }
            set {
                this.priorityField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan? MassStartTime {
            get {
                if (!this.massStartTimeTimeFieldSpecified) return null;

                System.TimeSpan ret = this.massStartTimeTimeField.TimeOfDay;
                ret += TimeSpan.FromDays(this.MassStartTimeDays);
                return ret;
            }
            set {
                this.massStartTimeTimeFieldSpecified = (value != null);
                if (value == null) {
                    this.MassStartTimeDays = 0;
                    return;
                }
                System.TimeSpan val = value.Value;
                bool isNegative = false;
                if (val < TimeSpan.Zero) {
                    val = -val;
                    isNegative = true;
                }
                int day = (int)(Math.Floor(val.TotalDays));
                val -= TimeSpan.FromDays(day);
                this.massStartTimeTimeField = DateTime.MinValue + val;
                this.MassStartTimeDays = day;
                if (isNegative) throw new NotSupportedException("Negative times not allowed here.");
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("MassStartTimeTime")]
        public string MassStartTimeTimeForXmlSerialiser {
            get {
                if (!this.massStartTimeTimeFieldSpecified) return null;
                return this.massStartTimeTimeField.TimeOfDay.ToString();
            }
            set {
                string val = value;
                if (!String.IsNullOrEmpty(val) && val.Contains("+")) { // remove +x.y from times
                    val = val.Substring(0, val.IndexOf("+"));
                }
                this.massStartTimeTimeFieldSpecified = !String.IsNullOrEmpty(val);
                if (!String.IsNullOrEmpty(val)) {
                    this.massStartTimeTimeField = DateTime.MinValue + TimeSpan.Parse(val);
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int MassStartTimeDays {
            get {
                return this.massStartTimeDaysField;
            }
            set {
                this.massStartTimeDaysField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool AllocatedTimesUnique {
            get {
                return this.allocatedTimesUniqueField;
            }
            set {
                this.allocatedTimesUniqueField = value;
            }
        }
    }
}
