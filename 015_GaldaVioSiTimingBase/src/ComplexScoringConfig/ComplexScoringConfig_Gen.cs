namespace GaldaVio.SiTimingBase.ComplexScoringConfig {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class TaskSettings {
        
        private TaskPoint[] taskPointField;
        
        private string taskNameField;
        
        private int minTasksField;
        
        private System.DateTime penaltyPerTaskShortField;
        
        private decimal pointsForAllTasksField;
        
        private int pointsSetNumberField;

        public TaskSettings() {
            this.pointsSetNumberField = 0;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("TaskPoint")]
        public TaskPoint[] TaskPoint {
            get {
                return this.taskPointField;
            }
            set {
                this.taskPointField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TaskName {
            get {
                return this.taskNameField;
            }
            set {
                this.taskNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MinTasks {
            get {
                return this.minTasksField;
            }
            set {
                this.minTasksField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan PenaltyPerTaskShort {
            get {
				return this.penaltyPerTaskShortField.TimeOfDay;
			}
            set {
				System.TimeSpan timeSpan = value;
				bool neg = false;
				if (timeSpan < System.TimeSpan.Zero) {
					timeSpan = -timeSpan;
					neg = true;
				}
				int days = (int)System.Math.Floor(timeSpan.TotalDays);
				timeSpan -= System.TimeSpan.FromDays(days);
				this.penaltyPerTaskShortField = System.DateTime.MinValue + timeSpan;
				// A DateTime does not really support days, so we have to check this here:
				if (days > 0)
					throw new System.NotSupportedException("Times > 24hrs not allowed here.");
				if (neg)
					throw new System.NotSupportedException("Negative times not allowed here.");
			}
        }

        [System.Xml.Serialization.XmlAttributeAttribute("PenaltyPerTaskShort")]
        public string PenaltyPerTaskShortForXmlSerialiser {
            get {
				return this.penaltyPerTaskShortField.TimeOfDay.ToString();
			}
            set {
				string timeString = value;
				if (!string.IsNullOrEmpty(timeString) && (timeString.Contains("+"))) { 
					// [+01:00] in the end was sometimes appended?!, remove it
					timeString = timeString.Substring(0, timeString.IndexOf("+"));
				}
                this.penaltyPerTaskShortField = System.DateTime.MinValue + System.TimeSpan.Parse(timeString);
			}
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal PointsForAllTasks {
            get {
                return this.pointsForAllTasksField;
            }
            set {
                this.pointsForAllTasksField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int PointsSetNumber {
            get {
                return this.pointsSetNumberField;
            }
            set {
                this.pointsSetNumberField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class TaskPoint {
        
        private int numberField;
        
        private int lastNDipsField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Number {
            get {
                return this.numberField;
            }
            set {
                this.numberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int LastNDips {
            get {
                return this.lastNDipsField;
            }
            set {
                this.lastNDipsField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class PointsDrainSettings {
        
        private PointsDrainItem[] pointsDrainItemField;
        
        private string questionNameField;
        
        private string answerNameField;
        
        private decimal drainAmountPerWholeMinuteField;
        
        private int pointsSetNumberField;

        public PointsDrainSettings() {
            this.pointsSetNumberField = 0;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("PointsDrainItem")]
        public PointsDrainItem[] PointsDrainItem {
            get {
                return this.pointsDrainItemField;
            }
            set {
                this.pointsDrainItemField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string QuestionName {
            get {
                return this.questionNameField;
            }
            set {
                this.questionNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AnswerName {
            get {
                return this.answerNameField;
            }
            set {
                this.answerNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal DrainAmountPerWholeMinute {
            get {
                return this.drainAmountPerWholeMinuteField;
            }
            set {
                this.drainAmountPerWholeMinuteField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int PointsSetNumber {
            get {
                return this.pointsSetNumberField;
            }
            set {
                this.pointsSetNumberField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class PointsDrainItem {
        
        private PointsDeposit[] pointsDepositField;
        
        private int pointNoField;
        
        private string currencyField;
        
        private decimal exchangeRateField;
        
        private decimal initialBalanceField;
        
        [System.Xml.Serialization.XmlElementAttribute("PointsDeposit")]
        public PointsDeposit[] PointsDeposit {
            get {
                return this.pointsDepositField;
            }
            set {
                this.pointsDepositField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PointNo {
            get {
                return this.pointNoField;
            }
            set {
                this.pointNoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Currency {
            get {
                return this.currencyField;
            }
            set {
                this.currencyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal ExchangeRate {
            get {
                return this.exchangeRateField;
            }
            set {
                this.exchangeRateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal InitialBalance {
            get {
                return this.initialBalanceField;
            }
            set {
                this.initialBalanceField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class PointsDeposit {
        
        private System.DateTime timeField;
        
        private decimal amountField;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan Time {
            get {
				return this.timeField.TimeOfDay;
			}
            set {
				System.TimeSpan timeSpan = value;
				bool neg = false;
				if (timeSpan < System.TimeSpan.Zero) {
					timeSpan = -timeSpan;
					neg = true;
				}
				int days = (int)System.Math.Floor(timeSpan.TotalDays);
				timeSpan -= System.TimeSpan.FromDays(days);
				this.timeField = System.DateTime.MinValue + timeSpan;
				// A DateTime does not really support days, so we have to check this here:
				if (days > 0)
					throw new System.NotSupportedException("Times > 24hrs not allowed here.");
				if (neg)
					throw new System.NotSupportedException("Negative times not allowed here.");
			}
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("Time")]
        public string TimeForXmlSerialiser {
            get {
				return this.timeField.TimeOfDay.ToString();
			}
            set {
				string timeString = value;
				if (!string.IsNullOrEmpty(timeString) && (timeString.Contains("+"))) { 
					// [+01:00] in the end was sometimes appended?!, remove it
					timeString = timeString.Substring(0, timeString.IndexOf("+"));
				}
                this.timeField = System.DateTime.MinValue + System.TimeSpan.Parse(timeString);
			}
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Amount {
            get {
                return this.amountField;
            }
            set {
                this.amountField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class LunchBreakSettings
    {
        private System.DateTime minLunchBreakField;
        private System.DateTime penaltyField;
        private System.DateTime earliestInField;
        private bool earliestInFieldSpecified;
        private System.DateTime earliestOutField;
        private bool earliestOutFieldSpecified;
        private System.DateTime latestInField;
        private bool latestInFieldSpecified;
        private System.DateTime latestOutField;
        private bool latestOutFieldSpecified;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan MinLunchBreak
        {
            get
            {
                return this.minLunchBreakField.TimeOfDay;
            }
            set
            {
                System.TimeSpan timeSpan = value;
                bool neg = false;
                if (timeSpan < System.TimeSpan.Zero)
                {
                    timeSpan = -timeSpan;
                    neg = true;
                }
                int days = (int)System.Math.Floor(timeSpan.TotalDays);
                timeSpan -= System.TimeSpan.FromDays(days);
                this.minLunchBreakField = System.DateTime.MinValue + timeSpan;
                // A DateTime does not really support days, so we have to check this here:
                if (days > 0)
                    throw new System.NotSupportedException("Times > 24hrs not allowed here.");
                if (neg)
                    throw new System.NotSupportedException("Negative times not allowed here.");
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("MinLunchBreak")]
        public string MinLunchBreakForXmlSerialiser
        {
            get
            {
                return this.minLunchBreakField.TimeOfDay.ToString();
            }
            set
            {
                string timeString = value;
                if (!string.IsNullOrEmpty(timeString) && (timeString.Contains("+")))
                {
                    // [+01:00] in the end was sometimes appended?!, remove it
                    timeString = timeString.Substring(0, timeString.IndexOf("+"));
                }
                this.minLunchBreakField = System.DateTime.MinValue + System.TimeSpan.Parse(timeString);
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan Penalty
        {
            get
            {
                return this.penaltyField.TimeOfDay;
            }
            set
            {
                System.TimeSpan timeSpan = value;
                bool neg = false;
                if (timeSpan < System.TimeSpan.Zero)
                {
                    timeSpan = -timeSpan;
                    neg = true;
                }
                int days = (int)System.Math.Floor(timeSpan.TotalDays);
                timeSpan -= System.TimeSpan.FromDays(days);
                this.penaltyField = System.DateTime.MinValue + timeSpan;
                // A DateTime does not really support days, so we have to check this here:
                if (days > 0)
                    throw new System.NotSupportedException("Times > 24hrs not allowed here.");
                if (neg)
                    throw new System.NotSupportedException("Negative times not allowed here.");
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("Penalty")]
        public string PenaltyForXmlSerialiser
        {
            get
            {
                return this.penaltyField.TimeOfDay.ToString();
            }
            set
            {
                string timeString = value;
                if (!string.IsNullOrEmpty(timeString) && (timeString.Contains("+")))
                {
                    // [+01:00] in the end was sometimes appended?!, remove it
                    timeString = timeString.Substring(0, timeString.IndexOf("+"));
                }
                this.penaltyField = System.DateTime.MinValue + System.TimeSpan.Parse(timeString);
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.TimeSpan> EarliestIn
        {
            get
            {
                if (!this.earliestInFieldSpecified)
                {
                    return null;
                }

                return this.earliestInField.TimeOfDay;
            }
            set
            {
                this.earliestInFieldSpecified = value.HasValue;
                if (!value.HasValue)
                    return;

                System.TimeSpan timeSpan = value.Value;
                bool neg = false;
                if (timeSpan < System.TimeSpan.Zero)
                {
                    timeSpan = -timeSpan;
                    neg = true;
                }
                int days = (int)System.Math.Floor(timeSpan.TotalDays);
                timeSpan -= System.TimeSpan.FromDays(days);
                this.earliestInField = System.DateTime.MinValue + timeSpan;
                // A DateTime does not really support days, so we have to check this here:
                if (days > 0)
                    throw new System.NotSupportedException("Times > 24hrs not allowed here.");
                if (neg)
                    throw new System.NotSupportedException("Negative times not allowed here.");
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("EarliestIn")]
        public string EarliestInForXmlSerialiser
        {
            get
            {
                if (!this.earliestInFieldSpecified)
                {
                    return null;
                }
                return this.earliestInField.TimeOfDay.ToString();
            }
            set
            {
                string timeString = value;
                if (!string.IsNullOrEmpty(timeString) && (timeString.Contains("+")))
                {
                    // [+01:00] in the end was sometimes appended?!, remove it
                    timeString = timeString.Substring(0, timeString.IndexOf("+"));
                }
                this.earliestInFieldSpecified = !string.IsNullOrEmpty(timeString);
                if (!string.IsNullOrEmpty(timeString))
                    this.earliestInField = System.DateTime.MinValue + System.TimeSpan.Parse(timeString);
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.TimeSpan> EarliestOut
        {
            get
            {
                if (!this.earliestOutFieldSpecified)
                {
                    return null;
                }

                return this.earliestOutField.TimeOfDay;
            }
            set
            {
                this.earliestOutFieldSpecified = value.HasValue;
                if (!value.HasValue)
                    return;

                System.TimeSpan timeSpan = value.Value;
                bool neg = false;
                if (timeSpan < System.TimeSpan.Zero)
                {
                    timeSpan = -timeSpan;
                    neg = true;
                }
                int days = (int)System.Math.Floor(timeSpan.TotalDays);
                timeSpan -= System.TimeSpan.FromDays(days);
                this.earliestOutField = System.DateTime.MinValue + timeSpan;
                // A DateTime does not really support days, so we have to check this here:
                if (days > 0)
                    throw new System.NotSupportedException("Times > 24hrs not allowed here.");
                if (neg)
                    throw new System.NotSupportedException("Negative times not allowed here.");
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("EarliestOut")]
        public string EarliestOutForXmlSerialiser
        {
            get
            {
                if (!this.earliestOutFieldSpecified)
                {
                    return null;
                }
                return this.earliestOutField.TimeOfDay.ToString();
            }
            set
            {
                string timeString = value;
                if (!string.IsNullOrEmpty(timeString) && (timeString.Contains("+")))
                {
                    // [+01:00] in the end was sometimes appended?!, remove it
                    timeString = timeString.Substring(0, timeString.IndexOf("+"));
                }
                this.earliestOutFieldSpecified = !string.IsNullOrEmpty(timeString);
                if (!string.IsNullOrEmpty(timeString))
                    this.earliestOutField = System.DateTime.MinValue + System.TimeSpan.Parse(timeString);
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.TimeSpan> LatestIn
        {
            get
            {
                if (!this.latestInFieldSpecified)
                {
                    return null;
                }

                return this.latestInField.TimeOfDay;
            }
            set
            {
                this.latestInFieldSpecified = value.HasValue;
                if (!value.HasValue)
                    return;

                System.TimeSpan timeSpan = value.Value;
                bool neg = false;
                if (timeSpan < System.TimeSpan.Zero)
                {
                    timeSpan = -timeSpan;
                    neg = true;
                }
                int days = (int)System.Math.Floor(timeSpan.TotalDays);
                timeSpan -= System.TimeSpan.FromDays(days);
                this.latestInField = System.DateTime.MinValue + timeSpan;
                // A DateTime does not really support days, so we have to check this here:
                if (days > 0)
                    throw new System.NotSupportedException("Times > 24hrs not allowed here.");
                if (neg)
                    throw new System.NotSupportedException("Negative times not allowed here.");
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("LatestIn")]
        public string LatestInForXmlSerialiser
        {
            get
            {
                if (!this.latestInFieldSpecified)
                {
                    return null;
                }
                return this.latestInField.TimeOfDay.ToString();
            }
            set
            {
                string timeString = value;
                if (!string.IsNullOrEmpty(timeString) && (timeString.Contains("+")))
                {
                    // [+01:00] in the end was sometimes appended?!, remove it
                    timeString = timeString.Substring(0, timeString.IndexOf("+"));
                }
                this.latestInFieldSpecified = !string.IsNullOrEmpty(timeString);
                if (!string.IsNullOrEmpty(timeString))
                    this.latestInField = System.DateTime.MinValue + System.TimeSpan.Parse(timeString);
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.TimeSpan> LatestOut
        {
            get
            {
                if (!this.latestOutFieldSpecified)
                {
                    return null;
                }

                return this.latestOutField.TimeOfDay;
            }
            set
            {
                this.latestOutFieldSpecified = value.HasValue;
                if (!value.HasValue)
                    return;

                System.TimeSpan timeSpan = value.Value;
                bool neg = false;
                if (timeSpan < System.TimeSpan.Zero)
                {
                    timeSpan = -timeSpan;
                    neg = true;
                }
                int days = (int)System.Math.Floor(timeSpan.TotalDays);
                timeSpan -= System.TimeSpan.FromDays(days);
                this.latestOutField = System.DateTime.MinValue + timeSpan;
                // A DateTime does not really support days, so we have to check this here:
                if (days > 0)
                    throw new System.NotSupportedException("Times > 24hrs not allowed here.");
                if (neg)
                    throw new System.NotSupportedException("Negative times not allowed here.");
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("LatestOut")]
        public string LatestOutForXmlSerialiser
        {
            get
            {
                if (!this.latestOutFieldSpecified)
                {
                    return null;
                }
                return this.latestOutField.TimeOfDay.ToString();
            }
            set
            {
                string timeString = value;
                if (!string.IsNullOrEmpty(timeString) && (timeString.Contains("+")))
                {
                    // [+01:00] in the end was sometimes appended?!, remove it
                    timeString = timeString.Substring(0, timeString.IndexOf("+"));
                }
                this.latestOutFieldSpecified = !string.IsNullOrEmpty(timeString);
                if (!string.IsNullOrEmpty(timeString))
                    this.latestOutField = System.DateTime.MinValue + System.TimeSpan.Parse(timeString);
            }
        }
    }
}
