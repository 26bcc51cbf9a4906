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
    public class Connect4Settings {

        private Connect4SettingsMinDropsCompetitor minDropsCompetitorField;

        private Connect4SettingsMaxDropsBeforeOpponent maxDropsBeforeOpponentField;

        private Connect4SettingsTeamLineBonuses teamLineBonusesField;

        private string[] opponentDropColumnLettersField;

        private int columnsField;

        private int rowsField;

        private int numberToMakeALineField;

        private System.DateTime expertModeFirstField;

        private System.DateTime exportModeFrequencyField;

        private System.DateTime expertModeLastField;

        private bool startWithDiscField;

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Connect4SettingsMinDropsCompetitor MinDropsCompetitor {
            get {
                return this.minDropsCompetitorField;
            }
            set {
                this.minDropsCompetitorField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Connect4SettingsMaxDropsBeforeOpponent MaxDropsBeforeOpponent {
            get {
                return this.maxDropsBeforeOpponentField;
            }
            set {
                this.maxDropsBeforeOpponentField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Connect4SettingsTeamLineBonuses TeamLineBonuses {
            get {
                return this.teamLineBonusesField;
            }
            set {
                this.teamLineBonusesField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("OpponentDropColumnLetters", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string[] OpponentDropColumnLetters {
            get {
                return this.opponentDropColumnLettersField;
            }
            set {
                this.opponentDropColumnLettersField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Columns {
            get {
                return this.columnsField;
            }
            set {
                this.columnsField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Rows {
            get {
                return this.rowsField;
            }
            set {
                this.rowsField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int NumberToMakeALine {
            get {
                return this.numberToMakeALineField;
            }
            set {
                this.numberToMakeALineField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public System.TimeSpan ExpertModeFirst
        {
            get { return this.expertModeFirstField.TimeOfDay; }
            set
            {
                var val = value;
                var is_negative = false;

                if (val < System.TimeSpan.Zero)
                {
                    val = -val;
                    is_negative = true;
                }

                var days = (int)System.Math.Floor(val.TotalDays);
                val -= System.TimeSpan.FromDays(days);

                this.expertModeFirstField = System.DateTime.MinValue + val;

                if (days > 0)
                    throw new System.NotSupportedException("Times > 24hrs not allowed here.");

                if (is_negative)
                    throw new System.NotSupportedException("Negative times not allowed here.");
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("ExpertModeFirst")]
        public string ExpertModeFirstForXmlSerialiser
        {
            get { return this.expertModeFirstField.TimeOfDay.ToString(); }
            set
            {
                var val = value;

                if (!string.IsNullOrEmpty(val) && val.Contains("+"))     // Also remove timezone info if it's there.
                    val = val.Substring(0, val.IndexOf("+"));

                this.expertModeFirstField = System.DateTime.MinValue + System.TimeSpan.Parse(val);
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public System.TimeSpan ExportModeFrequency
        {
            get { return this.exportModeFrequencyField.TimeOfDay; }
            set
            {
                var val = value;
                var is_negative = false;

                if (val < System.TimeSpan.Zero)
                {
                    val = -val;
                    is_negative = true;
                }

                var days = (int)System.Math.Floor(val.TotalDays);
                val -= System.TimeSpan.FromDays(days);

                this.exportModeFrequencyField = System.DateTime.MinValue + val;

                if (days > 0)
                    throw new System.NotSupportedException("Times > 24hrs not allowed here.");

                if (is_negative)
                    throw new System.NotSupportedException("Negative times not allowed here.");
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("ExportModeFrequency")]
        public string ExportModeFrequencyForXmlSerialiser
        {
            get { return this.exportModeFrequencyField.TimeOfDay.ToString(); }
            set
            {
                var val = value;

                if (!string.IsNullOrEmpty(val) && val.Contains("+"))     // Also remove timezone info if it's there.
                    val = val.Substring(0, val.IndexOf("+"));

                this.exportModeFrequencyField = System.DateTime.MinValue + System.TimeSpan.Parse(val);
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public System.TimeSpan ExpertModeLast
        {
            get { return this.expertModeLastField.TimeOfDay; }
            set
            {
                var val = value;
                var is_negative = false;

                if (val < System.TimeSpan.Zero)
                {
                    val = -val;
                    is_negative = true;
                }

                var days = (int)System.Math.Floor(val.TotalDays);
                val -= System.TimeSpan.FromDays(days);

                this.expertModeLastField = System.DateTime.MinValue + val;

                if (days > 0)
                    throw new System.NotSupportedException("Times > 24hrs not allowed here.");

                if (is_negative)
                    throw new System.NotSupportedException("Negative times not allowed here.");
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("ExpertModeLast")]
        public string ExpertModeLastForXmlSerialiser
        {
            get { return this.expertModeLastField.TimeOfDay.ToString(); }
            set
            {
                var val = value;

                if (!string.IsNullOrEmpty(val) && val.Contains("+"))     // Also remove timezone info if it's there.
                    val = val.Substring(0, val.IndexOf("+"));

                this.expertModeLastField = System.DateTime.MinValue + System.TimeSpan.Parse(val);
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool StartWithDisc {
            get {
                return this.startWithDiscField;
            }
            set {
                this.startWithDiscField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class Connect4SettingsMinDropsCompetitor {

        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;

        private int minDropsField;

        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MinDrops {
            get {
                return this.minDropsField;
            }
            set {
                this.minDropsField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class Connect4SettingsMaxDropsBeforeOpponent {

        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;

        private int maxDropsField;

        public Connect4SettingsMaxDropsBeforeOpponent() {
            this.maxDropsField = 1;
        }

        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(1)]
        public int MaxDrops {
            get {
                return this.maxDropsField;
            }
            set {
                this.maxDropsField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class Connect4SettingsTeamLineBonuses {

        private Connect4SettingsTeamLineBonusesTeamLineBonus[] teamLineBonusField;

        private int lineTypeInARowModField;

        private bool lineTypeInARowModFieldSpecified;

        [System.Xml.Serialization.XmlElementAttribute("TeamLineBonus", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Connect4SettingsTeamLineBonusesTeamLineBonus[] TeamLineBonus {
            get {
                return this.teamLineBonusField;
            }
            set {
                this.teamLineBonusField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public int? LineTypeInARowMod
        {
            get
            {
                if (!this.LineTypeInARowModForXmlSerialiserSpecified)
                    return null;

                return this.LineTypeInARowModForXmlSerialiser;
            }
            set
            {
                if (value == null)
                    this.LineTypeInARowModForXmlSerialiserSpecified = false;
                else
                {
                    this.LineTypeInARowModForXmlSerialiser = value.Value;
                    this.LineTypeInARowModForXmlSerialiserSpecified = true;
                }
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("LineTypeInARowMod")]
        public int LineTypeInARowModForXmlSerialiser {
            get {
                return this.lineTypeInARowModField;
            }
            set {
                this.lineTypeInARowModField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LineTypeInARowModForXmlSerialiserSpecified {
            get {
                return this.lineTypeInARowModFieldSpecified;
            }
            set {
                this.lineTypeInARowModFieldSpecified = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class Connect4SettingsTeamLineBonusesTeamLineBonus {

        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;

        private Connect4Mode modeField;

        private Connect4LineType lineTypeField;

        private bool jokerField;

        private int lineTypeInARowField;

        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public Connect4Mode Mode {
            get {
                return this.modeField;
            }
            set {
                this.modeField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public Connect4LineType LineType {
            get {
                return this.lineTypeField;
            }
            set {
                this.lineTypeField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Joker {
            get {
                return this.jokerField;
            }
            set {
                this.jokerField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int LineTypeInARow {
            get {
                return this.lineTypeInARowField;
            }
            set {
                this.lineTypeInARowField = value;
            }
        }
    }
}
