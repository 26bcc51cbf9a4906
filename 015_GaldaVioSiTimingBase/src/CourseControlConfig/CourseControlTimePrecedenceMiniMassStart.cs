using System;
using System.Xml.Serialization;

namespace GaldaVio.SiTimingBase.CourseControlConfig {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class CourseControlTimePrecedenceMiniMassStart {
        
        private System.DateTime massStartTimeTimeField;
        
        private bool massStartTimeTimeFieldSpecified;
        
        private int massStartTimeDaysField;
        
        private string waveNameField;
        
        private System.DateTime windowFromTimeField;
        
        private bool windowFromTimeFieldSpecified;
        
        private int windowFromDaysField;
        
        private System.DateTime windowToTimeField;
        
        private bool windowToTimeFieldSpecified;
        
        private int windowToDaysField;
        
        public CourseControlTimePrecedenceMiniMassStart() {
            this.massStartTimeDaysField = 0;
            this.windowFromDaysField = 0;
            this.windowToDaysField = 0;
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
        public string WaveName {
            get {
                if (string.IsNullOrEmpty(this.waveNameField))
                    return string.Empty;
                return this.waveNameField;
            }
            set {
                if (string.IsNullOrEmpty(value)) {
                    this.waveNameField = null;
                    return;
                }
                this.waveNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan? WindowFrom {
            get {
                if (!this.windowFromTimeFieldSpecified) return null;

                System.TimeSpan ret = this.windowFromTimeField.TimeOfDay;
                ret += TimeSpan.FromDays(this.WindowFromDays);
                return ret;
            }
            set {
                this.windowFromTimeFieldSpecified = (value != null);
                if (value == null) {
                    this.WindowFromDays = 0;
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
                this.windowFromTimeField = DateTime.MinValue + val;
                this.WindowFromDays = day;
                if (isNegative) throw new NotSupportedException("Negative times not allowed here.");
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("WindowFromTime")]
        public string WindowFromTimeForXmlSerialiser {
            get {
                if (!this.windowFromTimeFieldSpecified) return null;
                return this.windowFromTimeField.TimeOfDay.ToString();
            }
            set {
                string val = value;
                if (!String.IsNullOrEmpty(val) && val.Contains("+")) { // remove +x.y from times
                    val = val.Substring(0, val.IndexOf("+"));
                }
                this.windowFromTimeFieldSpecified = !String.IsNullOrEmpty(val);
                if (!String.IsNullOrEmpty(val)) {
                    this.windowFromTimeField = DateTime.MinValue + TimeSpan.Parse(val);
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int WindowFromDays {
            get {
                return this.windowFromDaysField;
            }
            set {
                this.windowFromDaysField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan? WindowTo {
            get {
                if (!this.windowToTimeFieldSpecified) return null;

                System.TimeSpan ret = this.windowToTimeField.TimeOfDay;
                ret += TimeSpan.FromDays(this.WindowToDays);
                return ret;
            }
            set {
                this.windowToTimeFieldSpecified = (value != null);
                if (value == null) {
                    this.WindowToDays = 0;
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
                this.windowToTimeField = DateTime.MinValue + val;
                this.WindowToDays = day;
                if (isNegative) throw new NotSupportedException("Negative times not allowed here.");
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("WindowToTime")]
        public string WindowToTimeForXmlSerialiser {
            get {
                if (!this.windowToTimeFieldSpecified) return null;
                return this.windowToTimeField.TimeOfDay.ToString();
            }
            set {
                string val = value;
                if (!String.IsNullOrEmpty(val) && val.Contains("+")) { // remove +x.y from times
                    val = val.Substring(0, val.IndexOf("+"));
                }
                this.windowToTimeFieldSpecified = !String.IsNullOrEmpty(val);
                if (!String.IsNullOrEmpty(val)) {
                    this.windowToTimeField = DateTime.MinValue + TimeSpan.Parse(val);
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int WindowToDays {
            get {
                return this.windowToDaysField;
            }
            set {
                this.windowToDaysField = value;
            }
        }
    }
}
