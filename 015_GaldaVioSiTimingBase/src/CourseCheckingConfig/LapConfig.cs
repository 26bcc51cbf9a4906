namespace GaldaVio.SiTimingBase.CourseCheckingConfig {
    using System;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class LapConfig {
        /// <remarks/>
        public LapConfig() {
            this.fastestLapsDontIncludeFirstField = false;
            this.lapScoreField = 1M;
        }

        private string lapSectionNameField;

        private int numberLapsField;

        private bool numberLapsFieldSpecified;

        private bool fastestLapsDontIncludeFirstField;

        private System.DateTime minLapTimeField;

        private bool minLapTimeFieldSpecified;

        private decimal lapScoreField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LapSectionName {
            get {
                return this.lapSectionNameField;
            }
            set {
                this.lapSectionNameField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<int> NumberLaps {
            get {
                if ((this.NumberLapsForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.NumberLapsForXmlSerialiser;
                }
            }
            set {
                if ((value.HasValue == false)) {
                    this.NumberLapsForXmlSerialiserSpecified = false;
                }
                else {
                    this.NumberLapsForXmlSerialiser = value.Value;
                    this.NumberLapsForXmlSerialiserSpecified = true;
                }
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("NumberLaps")]
        public int NumberLapsForXmlSerialiser {
            get {
                return this.numberLapsField;
            }
            set {
                this.numberLapsField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NumberLapsForXmlSerialiserSpecified {
            get {
                return this.numberLapsFieldSpecified;
            }
            set {
                this.numberLapsFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool FastestLapsDontIncludeFirst {
            get {
                return this.fastestLapsDontIncludeFirstField;
            }
            set {
                this.fastestLapsDontIncludeFirstField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.TimeSpan> MinLapTime {
            get {
                if ((this.minLapTimeFieldSpecified == false)) {
                    return null;
                }
                else {
                    return this.minLapTimeField.TimeOfDay;
                }
            }
            set {
                this.minLapTimeFieldSpecified = value.HasValue;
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

                    this.minLapTimeField = DateTime.MinValue + setVal;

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

        [System.Xml.Serialization.XmlAttributeAttribute("MinLapTime")]
        public string MinLapTimeForXmlSerialiser {
            get {
                if ((this.minLapTimeFieldSpecified == false)) {
                    return null;
                }
                else {
                    return minLapTimeField.TimeOfDay.ToString();
                }
            }
            set {
                string timeString = value;
                if ((timeString != null) && (timeString.Contains("+"))) {
                    timeString = timeString.Substring(0, timeString.IndexOf("+"));
                }

                this.minLapTimeFieldSpecified = !String.IsNullOrEmpty(timeString);

                if (!String.IsNullOrEmpty(timeString))
                {
                    this.minLapTimeField = DateTime.MinValue + TimeSpan.Parse(timeString);
                }
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(typeof(decimal), "1")]
        public decimal LapScore {
            get {
                return this.lapScoreField;
            }
            set {
                this.lapScoreField = value;
            }
        }
    }
}
