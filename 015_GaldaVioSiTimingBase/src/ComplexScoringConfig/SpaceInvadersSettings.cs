namespace GaldaVio.SiTimingBase.ComplexScoringConfig
{
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class SpaceInvadersSettings
    {
        private SpaceInvadersSettingsMoveControlRevisits moveControlRevisitsField;
        private SpaceInvadersSettingsCrackshotBonus crackshotBonusField;
        private SpaceInvadersSettingsLevelReachedCheck[] levelReachedCheckField;
        private SpaceInvadersSettingsLevel[] levelField;
        private bool invalidRevisitShootPointSameLevelField;
        private int movesRequiredBeforeShotField;
        private int maxiumumNumberNewGamesPerDifficultyField;

        public SpaceInvadersSettings()
        {
            invalidRevisitShootPointSameLevelField = true;
            movesRequiredBeforeShotField = 1;
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public SpaceInvadersSettingsMoveControlRevisits MoveControlRevisits
        {
            get {
                return this.moveControlRevisitsField;
            }
            set {
                this.moveControlRevisitsField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public SpaceInvadersSettingsCrackshotBonus CrackshotBonus
        {
            get {
                return this.crackshotBonusField;
            }
            set {
                this.crackshotBonusField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("LevelReachedCheck", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public SpaceInvadersSettingsLevelReachedCheck[] LevelReachedCheck
        {
            get {
                return this.levelReachedCheckField;
            }
            set {
                this.levelReachedCheckField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Level", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public SpaceInvadersSettingsLevel[] Level
        {
            get {
                return this.levelField;
            }
            set {
                this.levelField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool InvalidRevisitShootPointSameLevel {
            get {
                return this.invalidRevisitShootPointSameLevelField;
            }
            set {
                this.invalidRevisitShootPointSameLevelField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(1)]
        public int MovesRequiredBeforeShot {
            get {
                return this.movesRequiredBeforeShotField;
            }
            set {
                this.movesRequiredBeforeShotField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MaxiumumNumberNewGamesPerDifficulty {
            get {
                return this.maxiumumNumberNewGamesPerDifficultyField;
            }
            set {
                this.maxiumumNumberNewGamesPerDifficultyField = value;
            }
        }
    }

    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class SpaceInvadersSettingsMoveControlRevisits
    {
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        private int numberOtherMoveControlsBeforeRevisitField;
        private bool punchInvalidField;

        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints
        {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int NumberOtherMoveControlsBeforeRevisit
        {
            get {
                return this.numberOtherMoveControlsBeforeRevisitField;
            }
            set {
                this.numberOtherMoveControlsBeforeRevisitField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool PunchInvalid
        {
            get {
                return this.punchInvalidField;
            }
            set {
                this.punchInvalidField = value;
            }
        }
    }

    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class SpaceInvadersSettingsCrackshotBonus
    {
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        private System.DateTime timeLimitField;
        private int maximumNumberField;
        private bool maximumNumberFieldSpecified;
        private string noteField;

        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints
        {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan TimeLimit
        {
            get {
                return this.timeLimitField.TimeOfDay;
            }
            set {
                System.TimeSpan timeValue = value;
                bool isNegative = false;
                if (timeValue < System.TimeSpan.Zero) {
                    timeValue = -timeValue;
                    isNegative = true;
                }

                int days = (int) System.Math.Floor(timeValue.TotalDays);
                timeValue -= System.TimeSpan.FromDays(days);
    
                this.timeLimitField = System.DateTime.MinValue + timeValue;

                if (days > 0) {
                    throw new System.NotSupportedException("Times > 24hrs not allowed here.");
                }
                if (isNegative) {
                    throw new System.NotSupportedException("Negative times not allowed here.");
                }
            }
        }
    
        [System.Xml.Serialization.XmlAttributeAttribute("TimeLimit")]
        public string TimeLimitForXmlSerialiser
        {
            get {
                return this.timeLimitField.TimeOfDay.ToString();
            }
            set {
                string timeString = value;
                if (!string.IsNullOrEmpty(timeString) && timeString.Contains("+")) {
                    timeString = timeString.Substring(0, timeString.IndexOf("+"));
                }
                this.timeLimitField = System.DateTime.MinValue + System.TimeSpan.Parse(timeString);
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<int> MaximumNumber
        {
            get {
                if (!this.MaximumNumberForXmlSerialiserSpecified) {
                    return null;
                } else {
                    return this.MaximumNumberForXmlSerialiser;
                }
            }
            set {
                if (value.HasValue == false) {
                    this.MaximumNumberForXmlSerialiserSpecified = false;
                } else {
                    this.MaximumNumberForXmlSerialiser = value.Value;
                    this.MaximumNumberForXmlSerialiserSpecified = true;
                }
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("MaximumNumber")]
        public int MaximumNumberForXmlSerialiser {
            get {
                return this.maximumNumberField;
            }
            set {
                this.maximumNumberField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaximumNumberForXmlSerialiserSpecified {
            get {
                return this.maximumNumberFieldSpecified;
            }
            set {
                this.maximumNumberFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Note {
            get {
                return this.noteField;
            }
            set {
                this.noteField = value;
            }
        }
    }

    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class SpaceInvadersSettingsLevelReachedCheck
    {
        private SpaceInvadersSettingsLevelReachedCheckDifficultyAndLevelSet[] difficultyAndLevelSetField;
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        private string noteField;

        [System.Xml.Serialization.XmlElementAttribute("DifficultyAndLevelSet", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public SpaceInvadersSettingsLevelReachedCheckDifficultyAndLevelSet[] DifficultyAndLevelSet
        {
            get {
                return this.difficultyAndLevelSetField;
            }
            set {
                this.difficultyAndLevelSetField = value;
            }
        }

        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints
        {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Note {
            get {
                return this.noteField;
            }
            set {
                this.noteField = value;
            }
        }
    }

    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class SpaceInvadersSettingsLevelReachedCheckDifficultyAndLevelSet
    {
        private SpaceInvadersDifficultyAndLevel[] spaceInvadersDifficultyAndLevelField;
        private bool mustHaveDoneEachLevelFasterField;

        [System.Xml.Serialization.XmlElementAttribute("SpaceInvadersDifficultyAndLevel")]
        public SpaceInvadersDifficultyAndLevel[] SpaceInvadersDifficultyAndLevel
        {
            get {
                return this.spaceInvadersDifficultyAndLevelField;
            }
            set {
                this.spaceInvadersDifficultyAndLevelField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool MustHaveDoneEachLevelFaster {
            get {
                return this.mustHaveDoneEachLevelFasterField;
            }
            set {
                this.mustHaveDoneEachLevelFasterField = value;
            }
        }
    }

    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class SpaceInvadersSettingsLevel
    {
        private SpaceInvadersSettingsLevelDifficulty[] difficultyField;
        private string levelNameField;

        [System.Xml.Serialization.XmlElementAttribute("Difficulty", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public SpaceInvadersSettingsLevelDifficulty[] Difficulty
        {
            get {
                return this.difficultyField;
            }
            set {
                this.difficultyField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LevelName {
            get {
                return this.levelNameField;
            }
            set {
                this.levelNameField = value;
            }
        }
    }

    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class SpaceInvadersSettingsLevelDifficulty
    {
        private SpaceInvadersSettingsLevelDifficultyAllLevelsDoneFaster allLevelsDoneFasterField;
        private SpaceInvadersSettingsLevelDifficultyAnyLevelDoneSlower anyLevelDoneSlowerField;
        private string difficultyNameField;
        private int invadersField;

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public SpaceInvadersSettingsLevelDifficultyAllLevelsDoneFaster AllLevelsDoneFaster
        {
            get {
                return this.allLevelsDoneFasterField;
            }
            set {
                this.allLevelsDoneFasterField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public SpaceInvadersSettingsLevelDifficultyAnyLevelDoneSlower AnyLevelDoneSlower
        {
            get {
                return this.anyLevelDoneSlowerField;
            }
            set {
                this.anyLevelDoneSlowerField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DifficultyName {
            get {
                return this.difficultyNameField;
            }
            set {
                this.difficultyNameField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Invaders {
            get {
                return this.invadersField;
            }
            set {
                this.invadersField = value;
            }
        }
    }

    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class SpaceInvadersSettingsLevelDifficultyAllLevelsDoneFaster
    {
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;

        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints
        {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
    }

    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class SpaceInvadersSettingsLevelDifficultyAnyLevelDoneSlower
    {
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;

        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints
        {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
    }
}
