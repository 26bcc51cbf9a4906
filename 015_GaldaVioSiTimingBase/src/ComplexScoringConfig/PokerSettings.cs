namespace GaldaVio.SiTimingBase.ComplexScoringConfig {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class PokerSettings {
        
        private PokerHandBonus[] pokerHandBonusField;
        
        private PokerPhase[] pokerPhaseField;
        
        private PokerSettingsAscendingHandsBonus ascendingHandsBonusField;
        
        private System.DateTime phase1StartField;
        
        private int minCardsDifferentPerPhaseField;
        
        private int deckPointVisitsPerPhaseField;
        
        private int deckPointVisitsPerPhasePerCompField;
        
        private bool noBonusForLastPhaseIfNotFinishedField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PokerHandBonus")]
        public PokerHandBonus[] PokerHandBonus {
            get {
                return this.pokerHandBonusField;
            }
            set {
                this.pokerHandBonusField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PokerPhase")]
        public PokerPhase[] PokerPhase {
            get {
                return this.pokerPhaseField;
            }
            set {
                this.pokerPhaseField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public PokerSettingsAscendingHandsBonus AscendingHandsBonus {
            get {
                return this.ascendingHandsBonusField;
            }
            set {
                this.ascendingHandsBonusField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan Phase1Start {
            get {
                return this.phase1StartField.TimeOfDay;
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
                this.phase1StartField = (System.DateTime.MinValue + value2);
                if ((val > 0)) {
                    throw new System.NotSupportedException("Times > 24hrs not allowed here.");
                }
                if (flag2) {
                    throw new System.NotSupportedException("Negative times not allowed here.");
                }
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("Phase1Start")]
        public string Phase1StartForXmlSerialiser {
            get {
                return Phase1Start.ToString();
            }
            set {
                string val = value;
                if (!string.IsNullOrEmpty(val) && val.Contains("+")) val = val.Substring(0, val.IndexOf("+"));
                this.phase1StartField = (System.DateTime.MinValue + System.TimeSpan.Parse(val));
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MinCardsDifferentPerPhase {
            get {
                return this.minCardsDifferentPerPhaseField;
            }
            set {
                this.minCardsDifferentPerPhaseField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int DeckPointVisitsPerPhase {
            get {
                return this.deckPointVisitsPerPhaseField;
            }
            set {
                this.deckPointVisitsPerPhaseField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int DeckPointVisitsPerPhasePerComp {
            get {
                return this.deckPointVisitsPerPhasePerCompField;
            }
            set {
                this.deckPointVisitsPerPhasePerCompField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool NoBonusForLastPhaseIfNotFinished {
            get {
                return this.noBonusForLastPhaseIfNotFinishedField;
            }
            set {
                this.noBonusForLastPhaseIfNotFinishedField = value;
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
    public class PokerHandBonus {
        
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class PokerPhase {
        
        private PokerPhaseBetWon[] betWonField;
        
        private System.DateTime phaseEndField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BetWon", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public PokerPhaseBetWon[] BetWon {
            get {
                return this.betWonField;
            }
            set {
                this.betWonField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan PhaseEnd {
            get {
                return this.phaseEndField.TimeOfDay;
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
                this.phaseEndField = (System.DateTime.MinValue + value2);
                if ((val > 0)) {
                    throw new System.NotSupportedException("Times > 24hrs not allowed here.");
                }
                if (flag2) {
                    throw new System.NotSupportedException("Negative times not allowed here.");
                }
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("PhaseEnd")]
        public string PhaseEndForXmlSerialiser {
            get {
                return PhaseEnd.ToString();
            }
            set {
                string val = value;
                if (!string.IsNullOrEmpty(val) && val.Contains("+")) val = val.Substring(0, val.IndexOf("+"));
                this.phaseEndField = (System.DateTime.MinValue + System.TimeSpan.Parse(val));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class PokerPhaseBetWon {
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        private PokerHandType handField;
        
        private int phaseBetPlacedInField;
        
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
        public PokerHandType Hand {
            get {
                return this.handField;
            }
            set {
                this.handField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PhaseBetPlacedIn {
            get {
                return this.phaseBetPlacedInField;
            }
            set {
                this.phaseBetPlacedInField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class PokerSettingsAscendingHandsBonus {
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        private string descriptionField;
        
        /// <remarks/>
        public PokerSettingsAscendingHandsBonus() {
            this.descriptionField = "Ascending Hands";
        }
        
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
        [System.ComponentModel.DefaultValueAttribute("Ascending Hands")]
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
    }
}
