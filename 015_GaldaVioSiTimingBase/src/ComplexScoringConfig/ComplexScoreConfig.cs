namespace GaldaVio.SiTimingBase.ComplexScoringConfig {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class EstimateRaceSettings {
        
        private EstimateRace[] estimateRaceField;
        
        private System.DateTime penaltyBandField;
        
        private System.DateTime penaltyAmountField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("EstimateRace")]
        public EstimateRace[] EstimateRace {
            get {
                return this.estimateRaceField;
            }
            set {
                this.estimateRaceField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnore()]
        public System.TimeSpan PenaltyBand
        {
            get
            {
                return this.penaltyBandField.TimeOfDay;
            }
            set
            {
                System.TimeSpan v = value;
                bool n = false;
                if (v < System.TimeSpan.Zero)
                {
                    v = -v;
                    n = true;
                }
                int days = (int)System.Math.Floor(v.TotalDays);
                v -= System.TimeSpan.FromDays(days);
                this.penaltyBandField = System.DateTime.MinValue + v;
                if (days > 0)
                {
                    throw new System.NotSupportedException("Times > 24hrs not allowed here.");
                }
                if (n)
                {
                    throw new System.NotSupportedException("Negative times not allowed here.");
                }
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("PenaltyBand")]
        public string PenaltyBandForXmlSerialiser
        {
            get
            {
                return this.penaltyBandField.TimeOfDay.ToString();
            }
            set
            {
                string s = value;
                if (!string.IsNullOrEmpty(s) && s.Contains("+"))
                {
                    s = s.Substring(0, s.IndexOf("+"));
                }
                this.penaltyBandField = System.DateTime.MinValue + System.TimeSpan.Parse(s);
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnore()]
        public System.TimeSpan PenaltyAmount
        {
            get
            {
                return this.penaltyAmountField.TimeOfDay;
            }
            set
            {
                System.TimeSpan v = value;
                bool n = false;
                if (v < System.TimeSpan.Zero)
                {
                    v = -v;
                    n = true;
                }
                int days = (int)System.Math.Floor(v.TotalDays);
                v -= System.TimeSpan.FromDays(days);
                this.penaltyAmountField = System.DateTime.MinValue + v;
                if (days > 0)
                {
                    throw new System.NotSupportedException("Times > 24hrs not allowed here.");
                }
                if (n)
                {
                    throw new System.NotSupportedException("Negative times not allowed here.");
                }
            }
        }

		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute("PenaltyAmount")]
		public string PenaltyAmountForXmlSerialiser
		{
			get
			{
				return this.penaltyAmountField.TimeOfDay.ToString();
			}
			set
			{
				string s = value;
				if (!string.IsNullOrEmpty(s) && s.Contains("+"))
				{
					s = s.Substring(0, s.IndexOf("+"));
				}
				this.penaltyAmountField = System.DateTime.MinValue + System.TimeSpan.Parse(s);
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
    public class EstimateRace {
        
        private EstimateRaceLevel[] estimateRaceLevelField;
        
        private Discipline[] disciplineField;
        
        private int numberField;
        
        private string nameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("EstimateRaceLevel")]
        public EstimateRaceLevel[] EstimateRaceLevel {
            get {
                return this.estimateRaceLevelField;
            }
            set {
                this.estimateRaceLevelField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Discipline")]
        public Discipline[] Discipline {
            get {
                return this.disciplineField;
            }
            set {
                this.disciplineField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Number {
            get {
                return this.numberField;
            }
            set {
                this.numberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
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
    public class EstimateRaceLevel {
        
        private string nameField;
        
        private System.DateTime timeField;
        
        private System.DateTime bonusField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnore()]
        public System.TimeSpan Time
        {
            get
            {
                return this.timeField.TimeOfDay;
            }
            set
            {
                System.TimeSpan v = value;
                bool n = false;
                if (v < System.TimeSpan.Zero)
                {
                    v = -v;
                    n = true;
                }
                int days = (int)System.Math.Floor(v.TotalDays);
                v -= System.TimeSpan.FromDays(days);
                this.timeField = System.DateTime.MinValue + v;
                if (days > 0)
                {
                    throw new System.NotSupportedException("Times > 24hrs not allowed here.");
                }
                if (n)
                {
                    throw new System.NotSupportedException("Negative times not allowed here.");
                }
            }
        }

		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute("Time")]
		public string TimeForXmlSerialiser
		{
			get
			{
				return this.timeField.TimeOfDay.ToString();
			}
			set
			{
				string s = value;
				if (!string.IsNullOrEmpty(s) && s.Contains("+"))
				{
					s = s.Substring(0, s.IndexOf("+"));
				}
				this.timeField = System.DateTime.MinValue + System.TimeSpan.Parse(s);
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.XmlIgnore()]
		public System.TimeSpan Bonus
        {
            get
            {
                return this.bonusField.TimeOfDay;
            }
            set
            {
                System.TimeSpan v = value;
                bool n = false;
                if (v < System.TimeSpan.Zero)
                {
                    v = -v;
                    n = true;
                }
                int days = (int)System.Math.Floor(v.TotalDays);
                v -= System.TimeSpan.FromDays(days);
                this.bonusField = System.DateTime.MinValue + v;
                if (days > 0)
                {
                    throw new System.NotSupportedException("Times > 24hrs not allowed here.");
                }
                if (n)
                {
                    throw new System.NotSupportedException("Negative times not allowed here.");
                }
            }
        }

		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute("Bonus")]
		public string BonusForXmlSerialiser
		{
			get
			{
				return this.bonusField.TimeOfDay.ToString();
			}
			set
			{
				string s = value;
				if (!string.IsNullOrEmpty(s) && s.Contains("+"))
				{
					s = s.Substring(0, s.IndexOf("+"));
				}
				this.bonusField = System.DateTime.MinValue + System.TimeSpan.Parse(s);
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
    public class Discipline {
        
        private string nameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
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
    public class BuildSettings {
        
        private TimeBandControl[] timeBandControlField;
        
        private RankingTime rankingTimeField;
        
        private NumberOfVisits[] numberOfVisitsField;
        
        private BuildManualValues buildManualValuesField;
        
        private bool longestTimeIsCloseField;
        
        public BuildSettings()
        {
            this.longestTimeIsCloseField = false;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TimeBandControl")]
        public TimeBandControl[] TimeBandControl {
            get {
                return this.timeBandControlField;
            }
            set {
                this.timeBandControlField = value;
            }
        }
        
        /// <remarks/>
        public RankingTime RankingTime {
            get {
                return this.rankingTimeField;
            }
            set {
                this.rankingTimeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("NumberOfVisits")]
        public NumberOfVisits[] NumberOfVisits {
            get {
                return this.numberOfVisitsField;
            }
            set {
                this.numberOfVisitsField = value;
            }
        }
        
        /// <remarks/>
        public BuildManualValues BuildManualValues {
            get {
                return this.buildManualValuesField;
            }
            set {
                this.buildManualValuesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool LongestTimeIsClose {
            get {
                return this.longestTimeIsCloseField;
            }
            set {
                this.longestTimeIsCloseField = value;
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
    public class NumberOfVisits {
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        private int visitFromField;
        
        private int visitToField;
        
        private string descriptionField;
        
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
        public int VisitFrom {
            get {
                return this.visitFromField;
            }
            set {
                this.visitFromField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int VisitTo {
            get {
                return this.visitToField;
            }
            set {
                this.visitToField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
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
    public class BuildManualValues {
        
        private BuildManualValue[] buildManualValueField;
        
        private string manualValueFieldField;
        
        private string manualValueFieldForReceivedField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BuildManualValue")]
        public BuildManualValue[] BuildManualValue {
            get {
                return this.buildManualValueField;
            }
            set {
                this.buildManualValueField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ManualValueField {
            get {
                return this.manualValueFieldField;
            }
            set {
                this.manualValueFieldField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ManualValueFieldForReceived {
            get {
                return this.manualValueFieldForReceivedField;
            }
            set {
                this.manualValueFieldForReceivedField = value;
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
    public class BuildManualValue {
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        private decimal valueFromField;
        
        private decimal valueToField;
        
        private bool successField;
        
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
        public decimal ValueFrom {
            get {
                return this.valueFromField;
            }
            set {
                this.valueFromField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal ValueTo {
            get {
                return this.valueToField;
            }
            set {
                this.valueToField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Success {
            get {
                return this.successField;
            }
            set {
                this.successField = value;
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
    public class BrainCellSettings {
        
        private BrainCellSettingsIncorrectOrder incorrectOrderField;
        
        private BrainCellSettingsBrainCell[] brainCellField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public BrainCellSettingsIncorrectOrder IncorrectOrder {
            get {
                return this.incorrectOrderField;
            }
            set {
                this.incorrectOrderField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BrainCell", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public BrainCellSettingsBrainCell[] BrainCell {
            get {
                return this.brainCellField;
            }
            set {
                this.brainCellField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class BrainCellSettingsIncorrectOrder {
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;

        /// <remarks/>
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints
        {
            get
            {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set
            {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class BrainCellSettingsBrainCell {
        
        private BrainCellSettingsBrainCellNotVisitedPenalty notVisitedPenaltyField;
        
        private BrainCellSettingsBrainCellMinTimeAfterIncorrect minTimeAfterIncorrectField;
        
        private BrainCellSettingsBrainCellCorrectTimeTakenBonusOrPenalty correctTimeTakenBonusOrPenaltyField;
        
        private BrainCellSettingsBrainCellTimeUpTooEarlyPenalty timeUpTooEarlyPenaltyField;
        
        private int brainCellNumberField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public BrainCellSettingsBrainCellNotVisitedPenalty NotVisitedPenalty {
            get {
                return this.notVisitedPenaltyField;
            }
            set {
                this.notVisitedPenaltyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public BrainCellSettingsBrainCellMinTimeAfterIncorrect MinTimeAfterIncorrect {
            get {
                return this.minTimeAfterIncorrectField;
            }
            set {
                this.minTimeAfterIncorrectField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public BrainCellSettingsBrainCellCorrectTimeTakenBonusOrPenalty CorrectTimeTakenBonusOrPenalty {
            get {
                return this.correctTimeTakenBonusOrPenaltyField;
            }
            set {
                this.correctTimeTakenBonusOrPenaltyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public BrainCellSettingsBrainCellTimeUpTooEarlyPenalty TimeUpTooEarlyPenalty {
            get {
                return this.timeUpTooEarlyPenaltyField;
            }
            set {
                this.timeUpTooEarlyPenaltyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int BrainCellNumber {
            get {
                return this.brainCellNumberField;
            }
            set {
                this.brainCellNumberField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class BrainCellSettingsBrainCellNotVisitedPenalty {
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;

        /// <remarks/>
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints
        {
            get
            {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set
            {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class BrainCellSettingsBrainCellMinTimeAfterIncorrect {
        
        private TimeBandControl[] timeBandControlField;

        private System.DateTime minTimeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TimeBandControl")]
        public TimeBandControl[] TimeBandControl
        {
            get
            {
                return this.timeBandControlField;
            }
            set
            {
                this.timeBandControlField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnore()]
        public System.TimeSpan MinTime
        {
            get
            {
                return this.minTimeField.TimeOfDay;
            }
            set
            {
                System.TimeSpan v = value;
                bool n = false;
                if (v < System.TimeSpan.Zero)
                {
                    v = -v;
                    n = true;
                }
                int days = (int)System.Math.Floor(v.TotalDays);
                v -= System.TimeSpan.FromDays(days);
                this.minTimeField = System.DateTime.MinValue + v;
                if (days > 0)
                {
                    throw new System.NotSupportedException("Times > 24hrs not allowed here.");
                }
                if (n)
                {
                    throw new System.NotSupportedException("Negative times not allowed here.");
                }
            }
        }

		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute("MinTime")]
		public string MinTimeForXmlSerialiser
		{
			get
			{
				return this.minTimeField.TimeOfDay.ToString();
			}
			set
			{
				string s = value;
				if (!string.IsNullOrEmpty(s) && s.Contains("+"))
				{
					s = s.Substring(0, s.IndexOf("+"));
				}
				this.minTimeField = System.DateTime.MinValue + System.TimeSpan.Parse(s);
			}
		}
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class BrainCellSettingsBrainCellCorrectTimeTakenBonusOrPenalty {
        
        private TimeBandControl[] timeBandControlField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TimeBandControl")]
        public TimeBandControl[] TimeBandControl {
            get {
                return this.timeBandControlField;
            }
            set {
                this.timeBandControlField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class BrainCellSettingsBrainCellTimeUpTooEarlyPenalty {
        
        private TimeBandControl[] timeBandControlField;

        private System.DateTime minTimeField;  

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TimeBandControl")]
        public TimeBandControl[] TimeBandControl
        {
            get
            {
                return this.timeBandControlField;
            }
            set
            {
                this.timeBandControlField = value;
            }
        }              

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnore()]
        public System.TimeSpan MinTime
        {
            get
            {
                return this.minTimeField.TimeOfDay;
            }
            set
            {
                System.TimeSpan v = value;
                bool n = false;
                if (v < System.TimeSpan.Zero)
                {
                    v = -v;
                    n = true;
                }
                int days = (int)System.Math.Floor(v.TotalDays);
                v -= System.TimeSpan.FromDays(days);
                this.minTimeField = System.DateTime.MinValue + v;
                if (days > 0)
                {
                    throw new System.NotSupportedException("Times > 24hrs not allowed here.");
                }
                if (n)
                {
                    throw new System.NotSupportedException("Negative times not allowed here.");
                }
            }
        }

		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute("MinTime")]
		public string MinTimeForXmlSerialiser
		{
			get
			{
				return this.minTimeField.TimeOfDay.ToString();
			}
			set
			{
				string s = value;
				if (!string.IsNullOrEmpty(s) && s.Contains("+"))
				{
					s = s.Substring(0, s.IndexOf("+"));
				}
				this.minTimeField = System.DateTime.MinValue + System.TimeSpan.Parse(s);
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
    public class CluedoSettings {
        
        private CluedoSettingsIncorrectMurder incorrectMurderField;
        
        private CluedoSettingsTooManyMurders tooManyMurdersField;
        
        private CluedoSettingsNotStartedAnyMurders notStartedAnyMurdersField;
        
        private int numMurdersField;
        
        private int maxConcurrentMurdersField;
        
        private bool useChiefInspectorRoleField;
        
        private bool warrantMustBeWhileCurrentField;
        
        private string chiefInspectorNameField;
        
        private string murderNameField;

        private string warrantNameField;

        private string policeHQNameField;

        private string arrestNameField;
        
        public CluedoSettings()
        {
            this.maxConcurrentMurdersField = 1;
            this.chiefInspectorNameField = "CI";
            this.murderNameField = "Murder";
            this.warrantNameField = "Warrant";
            this.policeHQNameField = "PHQ";
            this.arrestNameField = "Arrest";
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public CluedoSettingsIncorrectMurder IncorrectMurder {
            get {
                return this.incorrectMurderField;
            }
            set {
                this.incorrectMurderField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public CluedoSettingsTooManyMurders TooManyMurders {
            get {
                return this.tooManyMurdersField;
            }
            set {
                this.tooManyMurdersField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public CluedoSettingsNotStartedAnyMurders NotStartedAnyMurders {
            get {
                return this.notStartedAnyMurdersField;
            }
            set {
                this.notStartedAnyMurdersField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int NumMurders {
            get {
                return this.numMurdersField;
            }
            set {
                this.numMurdersField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(1)]
        public int MaxConcurrentMurders {
            get {
                return this.maxConcurrentMurdersField;
            }
            set {
                this.maxConcurrentMurdersField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool UseChiefInspectorRole {
            get {
                return this.useChiefInspectorRoleField;
            }
            set {
                this.useChiefInspectorRoleField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool WarrantMustBeWhileCurrent {
            get {
                return this.warrantMustBeWhileCurrentField;
            }
            set {
                this.warrantMustBeWhileCurrentField = value;
            }
        }
        
        /// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute("CI")]
        public string ChiefInspectorName {
            get {
                return this.chiefInspectorNameField;
            }
            set {
                this.chiefInspectorNameField = value;
            }
        }
        
        /// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute("Murder")]
        public string MurderName {
            get {
                return this.murderNameField;
            }
            set {
                this.murderNameField = value;
            }
        }

        /// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute("Warrant")]
        public string WarrantName {
            get {
                return this.warrantNameField;
            }
            set {
                this.warrantNameField = value;
            }
        }

        /// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute("PHQ")]
        public string PoliceHQName {
            get {
                return this.policeHQNameField;
            }
            set {
                this.policeHQNameField = value;
            }
        }

        /// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute("Arrest")]
        public string ArrestName {
            get {
                return this.arrestNameField;
            }
            set {
                this.arrestNameField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class CluedoSettingsIncorrectMurder {
        private CluedoPenalty cluedoPenaltyField;

        /// <remarks/>
        public CluedoPenalty CluedoPenalty
        {
            get
            {
                return this.cluedoPenaltyField;
            }
            set
            {
                this.cluedoPenaltyField = value;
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
    public class CluedoPenalty {
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        private bool punchInvalidField;
        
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
        public bool PunchInvalid {
            get {
                return this.punchInvalidField;
            }
            set {
                this.punchInvalidField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class CluedoSettingsTooManyMurders {
        private CluedoPenalty cluedoPenaltyField;

        /// <remarks/>
        public CluedoPenalty CluedoPenalty
        {
            get
            {
                return this.cluedoPenaltyField;
            }
            set
            {
                this.cluedoPenaltyField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class CluedoSettingsNotStartedAnyMurders {
        private CluedoPenalty cluedoPenaltyField;

        /// <remarks/>
        public CluedoPenalty CluedoPenalty
        {
            get
            {
                return this.cluedoPenaltyField;
            }
            set
            {
                this.cluedoPenaltyField = value;
            }
        }
    }
}
