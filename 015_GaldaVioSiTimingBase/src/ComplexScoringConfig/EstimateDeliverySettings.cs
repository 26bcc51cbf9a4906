namespace GaldaVio.SiTimingBase.ComplexScoringConfig {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class EstimateDeliverySettings {
        
        private EstimateDeliverySettingsDeliveryBonus[] deliveryBonusField;
        
        private EstimateDeliverySettingsSynchronisedBonus[] synchronisedBonusField;
        
        private EstimateDeliverySettingsEstimateAccuracy[] estimateAccuracyField;
        
        private string estimateManualValuePrefixField;
        
        private int minDeliveriesForNotFailField;
        
        private double priorityDeliveryMultiplierField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("DeliveryBonus", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public EstimateDeliverySettingsDeliveryBonus[] DeliveryBonus {
            get {
                return this.deliveryBonusField;
            }
            set {
                this.deliveryBonusField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SynchronisedBonus", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public EstimateDeliverySettingsSynchronisedBonus[] SynchronisedBonus {
            get {
                return this.synchronisedBonusField;
            }
            set {
                this.synchronisedBonusField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("EstimateAccuracy", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public EstimateDeliverySettingsEstimateAccuracy[] EstimateAccuracy {
            get {
                return this.estimateAccuracyField;
            }
            set {
                this.estimateAccuracyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string EstimateManualValuePrefix {
            get {
                return this.estimateManualValuePrefixField;
            }
            set {
                this.estimateManualValuePrefixField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MinDeliveriesForNotFail {
            get {
                return this.minDeliveriesForNotFailField;
            }
            set {
                this.minDeliveriesForNotFailField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double PriorityDeliveryMultiplier {
            get {
                return this.priorityDeliveryMultiplierField;
            }
            set {
                this.priorityDeliveryMultiplierField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class EstimateDeliverySettingsDeliveryBonus {
        
        private int deliveryNumberField;
        
        private System.DateTime bonusTimeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int DeliveryNumber {
            get {
                return this.deliveryNumberField;
            }
            set {
                this.deliveryNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan BonusTime {
            get {
                return this.bonusTimeField.TimeOfDay;
            }
            set {
                System.TimeSpan value2 = value;
                bool flag2 = false;
                if ((value2 < System.TimeSpan.Zero)) {
                    value2 = -(value2);
                    flag2 = true;
                }
                int val = ((int)(System.Math.Floor(value2.TotalDays)));
                value2 = (value2 - System.TimeSpan.FromDays(val));
                this.bonusTimeField = (System.DateTime.MinValue + value2);
                if ((val > 0)) {
                    throw new System.NotSupportedException("Times > 24hrs not allowed here.");
                }
                if (flag2) {
                    throw new System.NotSupportedException("Negative times not allowed here.");
                }
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("BonusTime")]
        public string BonusTimeForXmlSerialiser {
            get {
                return BonusTime.ToString();
            }
            set {
                string val = value;
                if (!string.IsNullOrEmpty(val) && val.Contains("+")) val = val.Substring(0, val.IndexOf("+"));
                this.bonusTimeField = (System.DateTime.MinValue + System.TimeSpan.Parse(val));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class EstimateDeliverySettingsSynchronisedBonus {
        
        private System.DateTime toField;
        
        private System.DateTime bonusTimeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan To {
            get {
                return this.toField.TimeOfDay;
            }
            set {
                System.TimeSpan value2 = value;
                bool flag2 = false;
                if ((value2 < System.TimeSpan.Zero)) {
                    value2 = -(value2);
                    flag2 = true;
                }
                int val = ((int)(System.Math.Floor(value2.TotalDays)));
                value2 = (value2 - System.TimeSpan.FromDays(val));
                this.toField = (System.DateTime.MinValue + value2);
                if ((val > 0)) {
                    throw new System.NotSupportedException("Times > 24hrs not allowed here.");
                }
                if (flag2) {
                    throw new System.NotSupportedException("Negative times not allowed here.");
                }
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("To")]
        public string ToForXmlSerialiser {
            get {
                return To.ToString();
            }
            set {
                string val = value;
                if (!string.IsNullOrEmpty(val) && val.Contains("+")) val = val.Substring(0, val.IndexOf("+"));
                this.toField = (System.DateTime.MinValue + System.TimeSpan.Parse(val));
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan BonusTime {
            get {
                return this.bonusTimeField.TimeOfDay;
            }
            set {
                System.TimeSpan value2 = value;
                bool flag2 = false;
                if ((value2 < System.TimeSpan.Zero)) {
                    value2 = -(value2);
                    flag2 = true;
                }
                int val = ((int)(System.Math.Floor(value2.TotalDays)));
                value2 = (value2 - System.TimeSpan.FromDays(val));
                this.bonusTimeField = (System.DateTime.MinValue + value2);
                if ((val > 0)) {
                    throw new System.NotSupportedException("Times > 24hrs not allowed here.");
                }
                if (flag2) {
                    throw new System.NotSupportedException("Negative times not allowed here.");
                }
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("BonusTime")]
        public string BonusTimeForXmlSerialiser {
            get {
                return BonusTime.ToString();
            }
            set {
                string val = value;
                if (!string.IsNullOrEmpty(val) && val.Contains("+")) val = val.Substring(0, val.IndexOf("+"));
                this.bonusTimeField = (System.DateTime.MinValue + System.TimeSpan.Parse(val));
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class EstimateDeliverySettingsEstimateAccuracy {
        
        private System.DateTime toField;
        
        private int percentageKeptField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan To {
            get {
                return this.toField.TimeOfDay;
            }
            set {
                System.TimeSpan value2 = value;
                bool flag2 = false;
                if ((value2 < System.TimeSpan.Zero)) {
                    value2 = -(value2);
                    flag2 = true;
                }
                int val = ((int)(System.Math.Floor(value2.TotalDays)));
                value2 = (value2 - System.TimeSpan.FromDays(val));
                this.toField = (System.DateTime.MinValue + value2);
                if ((val > 0)) {
                    throw new System.NotSupportedException("Times > 24hrs not allowed here.");
                }
                if (flag2) {
                    throw new System.NotSupportedException("Negative times not allowed here.");
                }
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("To")]
        public string ToForXmlSerialiser {
            get {
                return To.ToString();
            }
            set {
                string val = value;
                if (!string.IsNullOrEmpty(val) && val.Contains("+")) val = val.Substring(0, val.IndexOf("+"));
                this.toField = (System.DateTime.MinValue + System.TimeSpan.Parse(val));
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PercentageKept {
            get {
                return this.percentageKeptField;
            }
            set {
                this.percentageKeptField = value;
            }
        }
    }
}
