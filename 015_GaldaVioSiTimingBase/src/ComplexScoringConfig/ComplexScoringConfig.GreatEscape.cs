using System;
using System.Linq;
using System.Xml.Serialization;

namespace GaldaVio.SiTimingBase.ComplexScoringConfig {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class GreatEscapeSettings {

        private GreatEscapeChallenge[] greatEscapeChallengeField;

        private int pointsSetNumberField;

        private int numberOfWildCardsField;

        public GreatEscapeSettings() {
            this.pointsSetNumberField = ((int)(0));
            this.numberOfWildCardsField = ((int)(0));
        }

        [System.Xml.Serialization.XmlElementAttribute("GreatEscapeChallenge")]
        public GreatEscapeChallenge[] GreatEscapeChallenge {
            get {
                return this.greatEscapeChallengeField;
            }
            set {
                this.greatEscapeChallengeField = value;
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

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int NumberOfWildCards {
            get {
                return this.numberOfWildCardsField;
            }
            set {
                this.numberOfWildCardsField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class GreatEscapeChallenge {

        private GreatEscapeLateFinishPenalty greatEscapeLateFinishPenaltyField;

        private GreatEscapeChallengeTimeBonus[] greatEscapeChallengeTimeBonusField;

        private RankingTime rankingTimeField;

        private ProRataPointsToPoints proRataPointsToPointsField;

        private int challengeField;

        private string manualValueFieldForPointsField;

        private string manualValueFieldForNotesField;

        private string manualValueFieldForApplyChallengeTimeBonusField;

        public GreatEscapeLateFinishPenalty GreatEscapeLateFinishPenalty {
            get {
                return this.greatEscapeLateFinishPenaltyField;
            }
            set {
                this.greatEscapeLateFinishPenaltyField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("GreatEscapeChallengeTimeBonus")]
        public GreatEscapeChallengeTimeBonus[] GreatEscapeChallengeTimeBonus {
            get {
                return this.greatEscapeChallengeTimeBonusField;
            }
            set {
                this.greatEscapeChallengeTimeBonusField = value;
            }
        }

        public RankingTime RankingTime {
            get {
                return this.rankingTimeField;
            }
            set {
                this.rankingTimeField = value;
            }
        }

        public ProRataPointsToPoints ProRataPointsToPoints {
            get {
                return this.proRataPointsToPointsField;
            }
            set {
                this.proRataPointsToPointsField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Challenge {
            get {
                return this.challengeField;
            }
            set {
                this.challengeField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ManualValueFieldForPoints {
            get {
                return this.manualValueFieldForPointsField;
            }
            set {
                this.manualValueFieldForPointsField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ManualValueFieldForNotes {
            get {
                return this.manualValueFieldForNotesField;
            }
            set {
                this.manualValueFieldForNotesField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ManualValueFieldForApplyChallengeTimeBonus {
            get {
                return this.manualValueFieldForApplyChallengeTimeBonusField;
            }
            set {
                this.manualValueFieldForApplyChallengeTimeBonusField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class GreatEscapeLateFinishPenalty {

        private System.DateTime timeLimitField;

        private int secondsField;

        private int pointsField;

        private bool allowNegativeField;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public TimeSpan TimeLimit {
            get {
                return this.timeLimitField.TimeOfDay;
            }
            set {
                TimeSpan val = value;
                bool overNegative = false;
                if (val < TimeSpan.Zero) {
                    val = -val;
                    overNegative = true;
                }
                int overDays = (int)Math.Floor(val.TotalDays);
                val -= TimeSpan.FromDays(overDays);
                this.timeLimitField = DateTime.MinValue + val;
                if (overDays > 0)
                    throw new NotSupportedException("Times > 24hrs not allowed here.");
                if (overNegative)
                    throw new NotSupportedException("Negative times not allowed here.");
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("TimeLimit")]
        public string TimeLimitForXmlSerialiser {
            get {
                return this.timeLimitField.TimeOfDay.ToString();
            }
            set {
                var val = value;
                if (!string.IsNullOrEmpty(val) && val.Contains("+"))
                    val = val.Substring(0, val.IndexOf("+"));
                this.timeLimitField = DateTime.MinValue + TimeSpan.Parse(val);
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Seconds {
            get {
                return this.secondsField;
            }
            set {
                this.secondsField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Points {
            get {
                return this.pointsField;
            }
            set {
                this.pointsField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool AllowNegative {
            get {
                return this.allowNegativeField;
            }
            set {
                this.allowNegativeField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class GreatEscapeChallengeTimeBonus {

        private System.DateTime timeField;

        private int pointsField;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public TimeSpan Time {
            get {
                return this.timeField.TimeOfDay;
            }
            set {
                TimeSpan val = value;
                bool overNegative = false;
                if (val < TimeSpan.Zero) {
                    val = -val;
                    overNegative = true;
                }
                int overDays = (int)Math.Floor(val.TotalDays);
                val -= TimeSpan.FromDays(overDays);
                this.timeField = DateTime.MinValue + val;
                if (overDays > 0)
                    throw new NotSupportedException("Times > 24hrs not allowed here.");
                if (overNegative)
                    throw new NotSupportedException("Negative times not allowed here.");
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("Time")]
        public string TimeForXmlSerialiser {
            get {
                return this.timeField.TimeOfDay.ToString();
            }
            set {
                var val = value;
                if (!string.IsNullOrEmpty(val) && val.Contains("+"))
                    val = val.Substring(0, val.IndexOf("+"));
                this.timeField = DateTime.MinValue + TimeSpan.Parse(val);
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Points {
            get {
                return this.pointsField;
            }
            set {
                this.pointsField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class GreatEscapeControl {

        private TimeoutStartControl timeoutStartControlField;

        private TimeoutEndControl timeoutEndControlField;

        private int challengeField;

        private GreatEscapeChallengeTime timingField;

        private bool timingFieldSpecified;

        private bool applyChallengeTimeBonusField;

        private bool applyChallengeTimeBonusFieldSpecified;

        private int wildCardPercentageField;

        private bool wildCardPercentageFieldSpecified;

        public TimeoutStartControl TimeoutStartControl {
            get {
                return this.timeoutStartControlField;
            }
            set {
                this.timeoutStartControlField = value;
            }
        }

        public TimeoutEndControl TimeoutEndControl {
            get {
                return this.timeoutEndControlField;
            }
            set {
                this.timeoutEndControlField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Challenge {
            get {
                return this.challengeField;
            }
            set {
                this.challengeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public GreatEscapeChallengeTime? Timing {
            get {
                if (this.TimingForXmlSerialiserSpecified)
                    return this.TimingForXmlSerialiser;
                return null;
            }
            set {
                if (value == null) {
                    this.TimingForXmlSerialiserSpecified = false;
                    return;
                }
                this.TimingForXmlSerialiser = value.Value;
                this.TimingForXmlSerialiserSpecified = true;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("Timing")]
        public GreatEscapeChallengeTime TimingForXmlSerialiser {
            get {
                return this.timingField;
            }
            set {
                this.timingField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TimingForXmlSerialiserSpecified {
            get {
                return this.timingFieldSpecified;
            }
            set {
                this.timingFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool? ApplyChallengeTimeBonus {
            get {
                if (this.ApplyChallengeTimeBonusForXmlSerialiserSpecified)
                    return this.ApplyChallengeTimeBonusForXmlSerialiser;
                return null;
            }
            set {
                if (value == null) {
                    this.ApplyChallengeTimeBonusForXmlSerialiserSpecified = false;
                    return;
                }
                this.ApplyChallengeTimeBonusForXmlSerialiser = value.Value;
                this.ApplyChallengeTimeBonusForXmlSerialiserSpecified = true;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("ApplyChallengeTimeBonus")]
        public bool ApplyChallengeTimeBonusForXmlSerialiser {
            get {
                return this.applyChallengeTimeBonusField;
            }
            set {
                this.applyChallengeTimeBonusField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ApplyChallengeTimeBonusForXmlSerialiserSpecified {
            get {
                return this.applyChallengeTimeBonusFieldSpecified;
            }
            set {
                this.applyChallengeTimeBonusFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? WildCardPercentage {
            get {
                if (this.WildCardPercentageForXmlSerialiserSpecified)
                    return this.WildCardPercentageForXmlSerialiser;
                return null;
            }
            set {
                if (value == null) {
                    this.WildCardPercentageForXmlSerialiserSpecified = false;
                    return;
                }
                this.WildCardPercentageForXmlSerialiser = value.Value;
                this.WildCardPercentageForXmlSerialiserSpecified = true;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("WildCardPercentage")]
        public int WildCardPercentageForXmlSerialiser {
            get {
                return this.wildCardPercentageField;
            }
            set {
                this.wildCardPercentageField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool WildCardPercentageForXmlSerialiserSpecified {
            get {
                return this.wildCardPercentageFieldSpecified;
            }
            set {
                this.wildCardPercentageFieldSpecified = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    public enum GreatEscapeChallengeTime {

        Start,

        During,

        Finish,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    public enum RoundingType {

        Floor,

        Round,

        Ceiling,
    }

}
