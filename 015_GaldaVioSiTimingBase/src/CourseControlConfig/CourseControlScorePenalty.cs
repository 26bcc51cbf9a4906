using System;
using System.Xml.Serialization;

namespace GaldaVio.SiTimingBase.CourseControlConfig {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class CourseControlScorePenalty {
        
        private bool isBonusField;
        
        private System.DateTime fromField;
        
        private bool fromIsNegativeField;
        
        private System.DateTime toField;
        
        private bool toFieldSpecified;
        
        private bool toIsNegativeField;
        
        private System.DateTime repeatField;
        
        private bool repeatFieldSpecified;
        
        private decimal pointsLostOrGainedField;
        
        private bool pointsLostOrGainedFieldSpecified;
        
        private decimal pointsRequiredField;
        
        private bool pointsRequiredFieldSpecified;
        
        public CourseControlScorePenalty() {
            this.fromIsNegativeField = false;
            this.toIsNegativeField = false;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool IsBonus {
            get {
                return this.isBonusField;
            }
            set {
                this.isBonusField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan From {
            get {
                System.TimeSpan ret = this.fromField.TimeOfDay;
                if (this.FromIsNegative) {
                    ret = -ret;
                }
                return ret;
            }
            set {
                System.TimeSpan val = value;
                bool isNegative = false;
                if (val < TimeSpan.Zero) {
                    val = -val;
                    isNegative = true;
                }
                int day = (int)(Math.Floor(val.TotalDays));
                val -= TimeSpan.FromDays(day);
                this.fromField = DateTime.MinValue + val;
                if (day > 0) throw new NotSupportedException("Times > 24hrs not allowed here.");
                this.FromIsNegative = isNegative;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("From")]
        public string FromForXmlSerialiser {
            get {
                return this.fromField.TimeOfDay.ToString();
            }
            set {
                string val = value;
                if (!String.IsNullOrEmpty(val) && val.Contains("+")) { // remove +x.y from times
                    val = val.Substring(0, val.IndexOf("+"));
                }
                this.fromField = DateTime.MinValue + TimeSpan.Parse(val);
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool FromIsNegative {
            get {
                return this.fromIsNegativeField;
            }
            set {
                this.fromIsNegativeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan? To {
            get {
                if (!this.toFieldSpecified) return null;

                System.TimeSpan ret = this.toField.TimeOfDay;
                if (this.ToIsNegative) {
                    ret = -ret;
                }
                return ret;
            }
            set {
                this.toFieldSpecified = (value != null);
                if (value == null) {
                    this.ToIsNegative = false;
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
                this.toField = DateTime.MinValue + val;
                if (day > 0) throw new NotSupportedException("Times > 24hrs not allowed here.");
                this.ToIsNegative = isNegative;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("To")]
        public string ToForXmlSerialiser {
            get {
                if (!this.toFieldSpecified) return null;
                return this.toField.TimeOfDay.ToString();
            }
            set {
                string val = value;
                if (!String.IsNullOrEmpty(val) && val.Contains("+")) { // remove +x.y from times
                    val = val.Substring(0, val.IndexOf("+"));
                }
                this.toFieldSpecified = !String.IsNullOrEmpty(val);
                if (!String.IsNullOrEmpty(val)) {
                    this.toField = DateTime.MinValue + TimeSpan.Parse(val);
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool ToIsNegative {
            get {
                return this.toIsNegativeField;
            }
            set {
                this.toIsNegativeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan? Repeat {
            get {
                if (!this.repeatFieldSpecified) return null;

                return this.repeatField.TimeOfDay;
            }
            set {
                this.repeatFieldSpecified = (value != null);
                if (value == null) {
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
                this.repeatField = DateTime.MinValue + val;
                if (day > 0) throw new NotSupportedException("Times > 24hrs not allowed here.");
                if (isNegative) throw new NotSupportedException("Negative times not allowed here.");
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("Repeat")]
        public string RepeatForXmlSerialiser {
            get {
                if (!this.repeatFieldSpecified) return null;
                return this.repeatField.TimeOfDay.ToString();
            }
            set {
                string val = value;
                if (!String.IsNullOrEmpty(val) && val.Contains("+")) { // remove +x.y from times
                    val = val.Substring(0, val.IndexOf("+"));
                }
                this.repeatFieldSpecified = !String.IsNullOrEmpty(val);
                if (!String.IsNullOrEmpty(val)) {
                    this.repeatField = DateTime.MinValue + TimeSpan.Parse(val);
                }
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? PointsLostOrGained {
            get {
                if (!this.PointsLostOrGainedForXmlSerialiserSpecified) return null;
                return this.PointsLostOrGainedForXmlSerialiser;
            }
            set {
                if (value == null) {
                    this.PointsLostOrGainedForXmlSerialiserSpecified = false;
                    return;
                }
                this.PointsLostOrGainedForXmlSerialiser = value.Value;
                this.PointsLostOrGainedForXmlSerialiserSpecified = true;
            }
        }
        
        
        
        [System.Xml.Serialization.XmlAttributeAttribute("PointsLostOrGained")]
        public decimal PointsLostOrGainedForXmlSerialiser {
            get {
                return this.pointsLostOrGainedField;
            }
            set {
                this.pointsLostOrGainedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PointsLostOrGainedForXmlSerialiserSpecified {
            get {
                return this.pointsLostOrGainedFieldSpecified;
            }
            set {
                this.pointsLostOrGainedFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? PointsRequired {
            get {
                if (!this.PointsRequiredForXmlSerialiserSpecified) return null;
                return this.PointsRequiredForXmlSerialiser;
            }
            set {
                if (value == null) {
                    this.PointsRequiredForXmlSerialiserSpecified = false;
                    return;
                }
                this.PointsRequiredForXmlSerialiser = value.Value;
                this.PointsRequiredForXmlSerialiserSpecified = true;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("PointsRequired")]
        public decimal PointsRequiredForXmlSerialiser {
            get {
                return this.pointsRequiredField;
            }
            set {
                this.pointsRequiredField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PointsRequiredForXmlSerialiserSpecified {
            get {
                return this.pointsRequiredFieldSpecified;
            }
            set {
                this.pointsRequiredFieldSpecified = value;
            }
        }
    }
}
