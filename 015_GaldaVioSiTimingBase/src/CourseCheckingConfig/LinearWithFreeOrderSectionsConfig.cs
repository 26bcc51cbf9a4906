using System;
using System.Linq;
using GaldaVio.Constants;
using GaldaVio.Data;

namespace GaldaVio.SiTimingBase.CourseCheckingConfig
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class LinearWithFreeOrderSectionsConfig {
        
        private LinearWithFreeOrderSectionsConfigFreeOrderSectionConfig[] freeOrderSectionConfigField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("FreeOrderSectionConfig")]
        public LinearWithFreeOrderSectionsConfigFreeOrderSectionConfig[] FreeOrderSectionConfig {
            get {
                return this.freeOrderSectionConfigField;
            }
            set {
                this.freeOrderSectionConfigField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class LinearWithFreeOrderSectionsConfigFreeOrderSectionConfig
    {
        /// <remarks/>
        public LinearWithFreeOrderSectionsConfigFreeOrderSectionConfig()
        {
            this.minimumOptionalControlsField = 0;
        }

        private string sectionNameField;

        private int minimumOptionalControlsField;

        private System.DateTime penaltyPerMissingField;

        private bool penaltyPerMissingFieldSpecified;

        private System.DateTime bonusPerExtraField;

        private bool bonusPerExtraFieldSpecified;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SectionName
        {
            get
            {
                return this.sectionNameField;
            }
            set
            {
                this.sectionNameField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int MinimumOptionalControls
        {
            get
            {
                return this.minimumOptionalControlsField;
            }
            set
            {
                this.minimumOptionalControlsField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnore()]
        public System.Nullable<System.TimeSpan> PenaltyPerMissing
        {
            get
            {
                if ((this.penaltyPerMissingFieldSpecified == false))
                {
                    return null;
                }
                else
                {
                    return penaltyPerMissingField.TimeOfDay;
                }
            }
            set
            {
                this.penaltyPerMissingFieldSpecified = value.HasValue;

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

                    this.penaltyPerMissingField = DateTime.MinValue + setVal;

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

        [System.Xml.Serialization.XmlAttribute("PenaltyPerMissing")]
        public string PenaltyPerMissingForXmlSerialiser
        {
            get
            {
                if ((this.penaltyPerMissingFieldSpecified == false))
                {
                    return null;
                }
                else
                {
                    return penaltyPerMissingField.TimeOfDay.ToString();
                }
            }
            set
            {
                string timeString = value;
                if ((timeString != null) && (timeString.Contains("+")))
                {
                    timeString = timeString.Substring(0, timeString.IndexOf("+"));
                }

                this.penaltyPerMissingFieldSpecified = !String.IsNullOrEmpty(timeString);

                if (!String.IsNullOrEmpty(timeString))
                {
                    this.penaltyPerMissingField = DateTime.MinValue + TimeSpan.Parse(timeString);
                }
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.TimeSpan> BonusPerExtra
        {
            get
            {
                if ((this.bonusPerExtraFieldSpecified == false))
                {
                    return null;
                }
                else
                {
                    return bonusPerExtraField.TimeOfDay;
                }
            }
            set
            {
                this.bonusPerExtraFieldSpecified = value.HasValue;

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

                    this.bonusPerExtraField = DateTime.MinValue + setVal;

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

        [System.Xml.Serialization.XmlAttribute("BonusPerExtra")]
        public string BonusPerExtraForXmlSerialiser
        {
            get
            {
                if ((this.bonusPerExtraFieldSpecified == false))
                {
                    return null;
                }
                else
                {
                    return bonusPerExtraField.TimeOfDay.ToString();
                }
            }
            set
            {
                string timeString = value;
                if ((timeString != null) && (timeString.Contains("+")))
                {
                    timeString = timeString.Substring(0, timeString.IndexOf("+"));
                }

                this.bonusPerExtraFieldSpecified = !String.IsNullOrEmpty(timeString);

                if (!String.IsNullOrEmpty(timeString))
                {
                    this.bonusPerExtraField = DateTime.MinValue + TimeSpan.Parse(timeString);
                }
            }
        }
    }
}
