namespace GaldaVio.SiTimingBase.ComplexScoringConfig {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class TribePointSettingsRanking {
        
        private int positionField;
        
        private System.DateTime bonusField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Position {
            get {
                return this.positionField;
            }
            set {
                this.positionField = value;
            }
        }

        /// <remarks/>
        [XmlIgnore]
        public System.TimeSpan Bonus {
            get {
              return bonusField.TimeOfDay;
            }
            set {
              System.TimeSpan bonus = value;
              bool isNegative = false;
              if (bonus < System.TimeSpan.Zero)
              {
                bonus = -bonus;
                isNegative = true;
              }
              int days = (int)System.Math.Floor(bonus.TotalDays);
              bonus -= System.TimeSpan.FromDays(days);
              bonusField = System.DateTime.MinValue + bonus;
              if (days > 0)
              {
                throw new System.NotSupportedException("Times > 24hrs not allowed here.");
              }
              if (isNegative)
              {
                throw new System.NotSupportedException("Negative times not allowed here.");
              }
            }
        }

        [XmlAttributeAttribute("Bonus")]
        public string BonusForXmlSerialiser
        {
          get
          {
            return bonusField.TimeOfDay.ToString();
          }
          set
          {
            string localBonus = value;
            if (!string.IsNullOrEmpty(localBonus) && localBonus.Contains("+"))
            {
              // Keep only the HH:MM:SS part
              localBonus = localBonus.Substring(0, localBonus.IndexOf("+"));
            }
            bonusField = System.DateTime.MinValue + System.TimeSpan.Parse(localBonus);
          }
        }

    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class PokerBankControl {
        
        private PokerBankControlPokerHand[] pokerHandField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PokerHand", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public PokerBankControlPokerHand[] PokerHand {
            get {
                return this.pokerHandField;
            }
            set {
                this.pokerHandField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class PokerBankControlPokerHand {
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        private PokerHandType typeField;
        
        /// <remarks/>
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public PokerHandType Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
    }
}
