using System;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase.TimeOffsetConfig
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class TimeOffset
    {
        private System.DateTime timeField;

        private int daysField;

        private bool isNegativeField;

        private int stationModeField;

        private bool stationModeFieldSpecified;

        private int electronicCodeField;

        private bool electronicCodeFieldSpecified;

        private int serialNumberField;

        private bool serialNumberFieldSpecified;

        public TimeOffset()
        {
            this.daysField = 0;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan Time
        {
            get
            {
                TimeSpan ts = this.timeField.TimeOfDay;
                ts += TimeSpan.FromDays(this.Days);
                if (this.IsNegative)
                {
                    ts = -ts;
                }
                return ts;
            }
            set
            {
                TimeSpan ts = value;
                bool isNegative = false;
                if (ts < TimeSpan.Zero)
                {
                    ts = -ts;
                    isNegative = true;
                }
                int days = (int)Math.Floor(ts.TotalDays);
                ts -= TimeSpan.FromDays(days);
                this.timeField = DateTime.MinValue + ts;
                this.Days = days;
                this.IsNegative = isNegative;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="Time")]
        public string TimeForXmlSerialiser
        {
            get
            {
                return timeField.TimeOfDay.ToString();
            }
            set
            {
                String tempValue = value;
                // Remove timezone if present.
                if (!String.IsNullOrEmpty(tempValue) && tempValue.Contains("+"))
                {
                    tempValue = tempValue.Substring(0, tempValue.IndexOf("+"));
                }
                this.timeField = DateTime.MinValue + TimeSpan.Parse(tempValue);
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int Days
        {
            get
            {
                return this.daysField;
            }
            set
            {
                this.daysField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool IsNegative
        {
            get
            {
                return this.isNegativeField;
            }
            set
            {
                this.isNegativeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public Nullable<StationMode> StationMode
        {
            get
            {
                if (!this.StationModeForXmlSerialiserSpecified)
                {
                    return null;
                }
                return (StationMode)this.StationModeForXmlSerialiser;
            }
            set
            {
                if (!value.HasValue)
                {
                    this.StationModeForXmlSerialiserSpecified = false;
                    return;
                }
                this.StationModeForXmlSerialiser = (int)value.Value;
                this.StationModeForXmlSerialiserSpecified = true;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="StationMode")]
        public int StationModeForXmlSerialiser
        {
            get
            {
                return this.stationModeField;
            }
            set
            {
                this.stationModeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StationModeForXmlSerialiserSpecified
        {
            get
            {
                return this.stationModeFieldSpecified;
            }
            set
            {
                this.stationModeFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public Nullable<int> ElectronicCode
        {
            get
            {
                if (!this.ElectronicCodeForXmlSerialiserSpecified)
                {
                    return null;
                }
                return this.ElectronicCodeForXmlSerialiser;
            }
            set
            {
                if (!value.HasValue)
                {
                    this.ElectronicCodeForXmlSerialiserSpecified = false;
                    return;
                }
                this.ElectronicCodeForXmlSerialiser = value.Value;
                this.ElectronicCodeForXmlSerialiserSpecified = true;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="ElectronicCode")]
        public int ElectronicCodeForXmlSerialiser
        {
            get
            {
                return this.electronicCodeField;
            }
            set
            {
                this.electronicCodeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ElectronicCodeForXmlSerialiserSpecified
        {
            get
            {
                return this.electronicCodeFieldSpecified;
            }
            set
            {
                this.electronicCodeFieldSpecified = value;
            }
        }
      
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public Nullable<int> SerialNumber
        {
            get
            {
                if (!this.SerialNumberForXmlSerialiserSpecified)
                {
                    return null;
                }
                return this.SerialNumberForXmlSerialiser;
            }
            set
            {
                if (!value.HasValue)
                {
                    this.SerialNumberForXmlSerialiserSpecified = false;
                    return;
                }
                this.SerialNumberForXmlSerialiser = value.Value;
                this.SerialNumberForXmlSerialiserSpecified = true;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="SerialNumber")]
        public int SerialNumberForXmlSerialiser
        {
            get
            {
                return this.serialNumberField;
            }
            set
            {
                this.serialNumberField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SerialNumberForXmlSerialiserSpecified
        {
            get
            {
                return this.serialNumberFieldSpecified;
            }
            set
            {
                this.serialNumberFieldSpecified = value;
            }
        }
    }
}
