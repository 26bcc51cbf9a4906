#pragma warning disable 1591

namespace GaldaVio.SiTimingBase.InterClubConfig {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class InterClubScoreForPositionPosition {
        
        private int positionField;
        
        private decimal valueField;
        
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
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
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
    public class InterClubScorePerPosition {
        
        private decimal scoreFirstField;
        
        private bool descendingField;
        
        private decimal scorePerPositionField;
        
        private bool scoreNonCountersField;
        
        private InterClubScorePerPositionEqualPlace equalPlaceField;
        
        private decimal worstScoreField;
        
        private decimal dNFScoreField;

        private bool dNFScoreFieldSpecified;
        
        public InterClubScorePerPosition() {
            this.scoreNonCountersField = true;
            this.equalPlaceField = InterClubScorePerPositionEqualPlace.Highest;
            this.worstScoreField = ((decimal)(0));
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal ScoreFirst {
            get {
                return this.scoreFirstField;
            }
            set {
                this.scoreFirstField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Descending {
            get {
                return this.descendingField;
            }
            set {
                this.descendingField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal ScorePerPosition {
            get {
                return this.scorePerPositionField;
            }
            set {
                this.scorePerPositionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool ScoreNonCounters {
            get {
                return this.scoreNonCountersField;
            }
            set {
                this.scoreNonCountersField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(InterClubScorePerPositionEqualPlace.Highest)]
        public InterClubScorePerPositionEqualPlace EqualPlace {
            get {
                return this.equalPlaceField;
            }
            set {
                this.equalPlaceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(typeof(decimal), "0")]
        public decimal WorstScore {
            get {
                return this.worstScoreField;
            }
            set {
                this.worstScoreField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? DNFScore {
            get {
                return DNFScoreForXmlSerialiserSpecified ? (decimal?)DNFScoreForXmlSerialiser : null;
            }
            set {
                if (value == null)
                {
                    DNFScoreForXmlSerialiserSpecified = false;
                }
                else
                {
                    DNFScoreForXmlSerialiser = value.Value;
                    DNFScoreForXmlSerialiserSpecified = true;
                }
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("DNFScore")]
        public decimal DNFScoreForXmlSerialiser {
            get {
                return this.dNFScoreField;
            }
            set {
                this.dNFScoreField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore()]
        public bool DNFScoreForXmlSerialiserSpecified {
            get {
                return this.dNFScoreFieldSpecified;
            }
            set {
                this.dNFScoreFieldSpecified = value;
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
    public class InterClubStageTime {
        
        private string stageNameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string StageName {
            get {
                return null == this.stageNameField ? string.Empty : this.stageNameField;
            }
            set {
                if (string.IsNullOrEmpty(value)) {
                    this.stageNameField = null;
                } else {
                    this.stageNameField = value;
                }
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
    public class InterClubUsePosition {
        
        private PositionType positionTypeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public PositionType PositionType {
            get {
                return this.positionTypeField;
            }
            set {
                this.positionTypeField = value;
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
    public class InterClubUseResult {
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class InterClubClassInterClubEligibility {
        
        private string letterField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Letter {
            get {
                return null == this.letterField ? string.Empty : this.letterField;
            }
            set {
                if (string.IsNullOrEmpty(value)) {
                    this.letterField = null;
                } else {
                    this.letterField = value;
                }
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
    public class InterClubContainerClass {
        
        private string[] interClubClassNameField;
        
        private int maxScorersField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("InterClubClassName")]
        public string[] InterClubClassName {
            get {
                return this.interClubClassNameField;
            }
            set {
                this.interClubClassNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MaxScorers {
            get {
                return this.maxScorersField;
            }
            set {
                this.maxScorersField = value;
            }
        }
    }
}
