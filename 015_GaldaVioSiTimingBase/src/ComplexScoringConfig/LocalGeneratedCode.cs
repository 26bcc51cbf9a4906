using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace GaldaVio.SiTimingBase.ComplexScoringConfig
{
    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    [DebuggerStepThrough]
    [XmlType(AnonymousType = true)]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [DesignerCategory("code")]
    public class BatonRelayLegFinishControl
    {
        private string legNumberField;

        [XmlAttribute]
        public string LegNumber
        {
            get { return this.legNumberField; }
            set { this.legNumberField = value; }
        }
    }

    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    [DebuggerStepThrough]
    [XmlType(AnonymousType = true)]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [DesignerCategory("code")]
    public class SnookerControl
    {
        private OpenBand openBandField;

        private SnookerColour colourField;

        private decimal pointsField;

        private bool pointsFieldSpecified;

        private int pointsSetNumberField;

        public SnookerControl()
        {
            this.pointsSetNumberField = 0;
        }

        public OpenBand OpenBand
        {
            get { return this.openBandField; }
            set { this.openBandField = value; }
        }

        [XmlAttribute]
        public SnookerColour Colour
        {
            get { return this.colourField; }
            set { this.colourField = value; }
        }

        [XmlIgnore]
        public decimal? Points
        {
            get
            {
                return PointsForXmlSerialiserSpecified ? this.PointsForXmlSerialiser
                            : new decimal?();
            }
            set
            {
                if (value == null)
                {
                    PointsForXmlSerialiserSpecified = false;
                }
                else
                {
                    this.PointsForXmlSerialiser = value.Value;
                    PointsForXmlSerialiserSpecified = true;
                }
            }
        }

        [XmlAttribute("Points")]
        public decimal PointsForXmlSerialiser
        {
            get { return this.pointsField; }
            set { this.pointsField = value; }
        }

        [XmlIgnore]
        public bool PointsForXmlSerialiserSpecified
        {
            get { return this.pointsFieldSpecified; }
            set { this.pointsFieldSpecified = value; }
        }

        [XmlAttribute]
        [DefaultValue(0)]
        public int PointsSetNumber
        {
            get { return this.pointsSetNumberField; }
            set { this.pointsSetNumberField = value; }
        }
    }

    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    [DebuggerStepThrough]
    [XmlType(AnonymousType = true)]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [DesignerCategory("code")]
    public class TeamSequenceControl
    {
        private string groupNameField;

        private string controlNameField;

        [XmlAttribute]
        public string GroupName
        {
            get { return this.groupNameField; }
            set { this.groupNameField = value; }
        }

        [XmlAttribute]
        public string ControlName
        {
            get { return this.controlNameField; }
            set { this.controlNameField = value; }
        }
    }

    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    [DebuggerStepThrough]
    [XmlType(AnonymousType = true)]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [DesignerCategory("code")]
    public class BonusPerVisitPerPointsControl
    {
        private BonusPerVisitPerPointsControlVisit[] visitField;

        private int pointsSetNumberField;

        public BonusPerVisitPerPointsControl()
        {
            this.pointsSetNumberField = 0;
        }

        [XmlElement("Visit", Form = XmlSchemaForm.Unqualified)]
        public BonusPerVisitPerPointsControlVisit[] Visit
        {
            get { return this.visitField; }
            set { this.visitField = value; }
        }

        [XmlAttribute]
        [DefaultValue(0)]
        public int PointsSetNumber
        {
            get { return this.pointsSetNumberField; }
            set { this.pointsSetNumberField = value; }
        }
    }

    [Serializable]
    [DebuggerStepThrough]
    [XmlType(AnonymousType = true)]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [DesignerCategory("code")]
    public class BonusPerVisitPerPointsControlVisit
    {
        private BonusPenaltyRange[] bonusPenaltyRangeField;

        private int visitNumberField;

        private string printOnResultsLabelField;

        [XmlElement("BonusPenaltyRange")]
        public BonusPenaltyRange[] BonusPenaltyRange
        {
            get { return this.bonusPenaltyRangeField; }
            set { this.bonusPenaltyRangeField = value; }
        }

        [XmlAttribute]
        public int VisitNumber
        {
            get { return this.visitNumberField; }
            set { this.visitNumberField = value; }
        }

        [XmlAttribute]
        public string PrintOnResultsLabel
        {
            get { return this.printOnResultsLabelField; }
            set { this.printOnResultsLabelField = value; }
        }
    }

    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    [DebuggerStepThrough]
    [XmlType(AnonymousType = true)]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [DesignerCategory("code")]
    public class PointsSetMinScoreUpLevelControl
    {
        private int pointsSetNumberField;

        public PointsSetMinScoreUpLevelControl()
        {
            this.pointsSetNumberField = 0;
        }

        [DefaultValue(0)]
        [XmlAttribute]
        public int PointsSetNumber
        {
            get { return this.pointsSetNumberField; }
            set { this.pointsSetNumberField = value; }
        }
    }

    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    [DebuggerStepThrough]
    [XmlType(AnonymousType = true)]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [DesignerCategory("code")]
    public class ConsultancyChallengeLevelSelectionControl
    {
        private ConsultancyChallengeLevel levelField;

        [XmlAttribute]
        public ConsultancyChallengeLevel Level
        {
            get { return this.levelField; }
            set { this.levelField = value; }
        }
    }

    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    [DebuggerStepThrough]
    [XmlType(AnonymousType = true)]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [DesignerCategory("code")]
    public class ConsultancyChallengeStartControl
    {
        private ConsultancyChallengeStartControlPointsRequired[] pointsRequiredField;

        private int challengeNumberField;

        [XmlElement("PointsRequired", Form = XmlSchemaForm.Unqualified)]
        public ConsultancyChallengeStartControlPointsRequired[] PointsRequired
        {
            get { return this.pointsRequiredField; }
            set { this.pointsRequiredField = value; }
        }

        [XmlAttribute]
        public int ChallengeNumber
        {
            get { return this.challengeNumberField; }
            set { this.challengeNumberField = value; }
        }
    }

    [Serializable]
    [DebuggerStepThrough]
    [XmlType(AnonymousType = true)]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [DesignerCategory("code")]
    public class ConsultancyChallengeStartControlPointsRequired
    {
        private ConsultancyChallengeLevel levelField;

        private decimal pointsField;

        [XmlAttribute]
        public ConsultancyChallengeLevel Level
        {
            get { return this.levelField; }
            set { this.levelField = value; }
        }

        [XmlAttribute]
        public decimal Points
        {
            get { return this.pointsField; }
            set { this.pointsField = value; }
        }
    }

    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    [DebuggerStepThrough]
    [XmlType(AnonymousType = true)]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [DesignerCategory("code")]
    public class ConsultancyChallengeFinishControl
    {
        private ConsultancyChallengeFinishControlBonus[] bonusField;

        private int challengeNumberField;

        [XmlElement("Bonus", Form = XmlSchemaForm.Unqualified)]
        public ConsultancyChallengeFinishControlBonus[] Bonus
        {
            get { return this.bonusField; }
            set { this.bonusField = value; }
        }

        [XmlAttribute]
        public int ChallengeNumber
        {
            get { return this.challengeNumberField; }
            set { this.challengeNumberField = value; }
        }
    }

    [Serializable]
    [DebuggerStepThrough]
    [XmlType(AnonymousType = true)]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [DesignerCategory("code")]
    public class ConsultancyChallengeFinishControlBonus
    {
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;

        private ConsultancyChallengeLevel levelField;

        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints
        {
            get { return this.bonusPenaltyTimeOrPointsField; }
            set { this.bonusPenaltyTimeOrPointsField = value; }
        }

        [XmlAttribute]
        public ConsultancyChallengeLevel Level
        {
            get { return this.levelField; }
            set { this.levelField = value; }
        }
    }

    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    [DebuggerStepThrough]
    [XmlType(AnonymousType = true)]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [DesignerCategory("code")]
    public class DiseaseCollectionControl
    {
        private object itemField;

        private int numberToCollectField;

        private DateTime punchWindowField;

        [XmlElement("BloodSample", typeof(DiseaseCollectionControlBloodSample), Form = XmlSchemaForm.Unqualified)]
        [XmlElement("DiseaseDrugIngredient", typeof(DiseaseDrugIngredient))]
        public object Item
        {
            get { return this.itemField; }
            set { this.itemField = value; }
        }

        [XmlAttribute]
        public int NumberToCollect
        {
            get { return this.numberToCollectField; }
            set { this.numberToCollectField = value; }
        }

        [XmlIgnore]
        public TimeSpan PunchWindow
        {
            get
            {
                return this.punchWindowField.TimeOfDay;
            }
            set
            {
                TimeSpan timeSpan = value;
                var isNeg = false;
                if (timeSpan < TimeSpan.Zero)
                {
                    timeSpan = -timeSpan;
                    isNeg = true;
                }
                var days = (int)Math.Floor(timeSpan.TotalDays);
                timeSpan = timeSpan - TimeSpan.FromDays(days);
                this.punchWindowField = DateTime.MinValue + timeSpan;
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

        [XmlAttribute("PunchWindow")]
        public string PunchWindowForXmlSerialiser
        {
            get
            {
                return this.punchWindowField.TimeOfDay.ToString();
            }
            set
            {
                var toConvert = value;
                if (!string.IsNullOrEmpty(toConvert) && toConvert.Contains("+"))
                {
                    toConvert = toConvert.Substring(0, toConvert.IndexOf("+"));
                }
                this.punchWindowField = DateTime.MinValue + TimeSpan.Parse(toConvert);
            }
        }
    }

    [Serializable]
    [DebuggerStepThrough]
    [XmlType(AnonymousType = true)]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [DesignerCategory("code")]
    public class DiseaseCollectionControlBloodSample
    {
        private string labelField;

        [XmlAttribute]
        public string Label
        {
            get { return this.labelField; }
            set { this.labelField = value; }
        }
    }

    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    [DebuggerStepThrough]
    [XmlType(AnonymousType = true)]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [DesignerCategory("code")]
    public class DiseaseVaccineControl
    {
        private string regionField;

        [XmlAttribute]
        public string Region
        {
            get { return this.regionField; }
            set { this.regionField = value; }
        }
    }

    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    [DebuggerStepThrough]
    [XmlType(AnonymousType = true)]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [DesignerCategory("code")]
    public class TimeInsideStartOrFinishControl
    {
        private bool isFinishField;

        [XmlAttribute]
        public bool IsFinish
        {
            get { return this.isFinishField; }
            set { this.isFinishField = value; }
        }
    }

    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    [DebuggerStepThrough]
    [XmlType(AnonymousType = true)]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [DesignerCategory("code")]
    public class TimeInsideIncreaseControl
    {
        private DateTime timeIncreaseField;

        private bool timeIncreaseFieldSpecified;

        private int membersIncreaseField;

        private bool membersIncreaseFieldSpecified;

        private int visitsIncreaseField;

        private bool visitsIncreaseFieldSpecified;

        [XmlIgnore]
        public TimeSpan? TimeIncrease
        {
            get
            {
                if (this.timeIncreaseFieldSpecified == false)
                {
                    return new TimeSpan?();
                }
                else
                {
                    return new TimeSpan?(this.timeIncreaseField.TimeOfDay);
                }
            }
            set
            {
                this.timeIncreaseFieldSpecified = value != null;
                if (value == null)
                {
                    return;
                }
                TimeSpan timeSpan = value.Value;
                var isNeg = false;
                if (timeSpan < TimeSpan.Zero)
                {
                    timeSpan = -timeSpan;
                    isNeg = true;
                }
                var days = (int)Math.Floor(timeSpan.TotalDays);
                timeSpan = timeSpan - TimeSpan.FromDays(days);
                this.timeIncreaseField = DateTime.MinValue + timeSpan;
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

        [XmlAttribute("TimeIncrease")]
        public string TimeIncreaseForXmlSerialiser
        {
            get
            {
                if (this.timeIncreaseFieldSpecified == false)
                {
                    return null;
                }
                return this.timeIncreaseField.TimeOfDay.ToString();
            }
            set
            {
                var toConvert = value;
                if (!string.IsNullOrEmpty(toConvert) && toConvert.Contains("+"))
                {
                    toConvert = toConvert.Substring(0, toConvert.IndexOf("+"));
                }
                this.timeIncreaseFieldSpecified = !string.IsNullOrEmpty(toConvert);
                if (!string.IsNullOrEmpty(toConvert))
                {
                    this.timeIncreaseField = DateTime.MinValue + TimeSpan.Parse(toConvert);
                }
            }
        }

        [XmlIgnore]
        public int? MembersIncrease
        {
            get
            {
                return MembersIncreaseForXmlSerialiserSpecified ? this.MembersIncreaseForXmlSerialiser
                            : new int?();
            }
            set
            {
                if (value == null)
                {
                    MembersIncreaseForXmlSerialiserSpecified = false;
                }
                else
                {
                    this.MembersIncreaseForXmlSerialiser = value.Value;
                    MembersIncreaseForXmlSerialiserSpecified = true;
                }
            }
        }

        [XmlAttribute("MembersIncrease")]
        public int MembersIncreaseForXmlSerialiser
        {
            get { return this.membersIncreaseField; }
            set { this.membersIncreaseField = value; }
        }

        [XmlIgnore]
        public bool MembersIncreaseForXmlSerialiserSpecified
        {
            get { return this.membersIncreaseFieldSpecified; }
            set { this.membersIncreaseFieldSpecified = value; }
        }

        [XmlIgnore]
        public int? VisitsIncrease
        {
            get
            {
                return VisitsIncreaseForXmlSerialiserSpecified ? this.VisitsIncreaseForXmlSerialiser
                            : new int?();
            }
            set
            {
                if (value == null)
                {
                    VisitsIncreaseForXmlSerialiserSpecified = false;
                }
                else
                {
                    this.VisitsIncreaseForXmlSerialiser = value.Value;
                    VisitsIncreaseForXmlSerialiserSpecified = true;
                }
            }
        }

        [XmlAttribute("VisitsIncrease")]
        public int VisitsIncreaseForXmlSerialiser
        {
            get { return this.visitsIncreaseField; }
            set { this.visitsIncreaseField = value; }
        }

        [XmlIgnore]
        public bool VisitsIncreaseForXmlSerialiserSpecified
        {
            get { return this.visitsIncreaseFieldSpecified; }
            set { this.visitsIncreaseFieldSpecified = value; }
        }
    }

    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    [DebuggerStepThrough]
    [XmlType(AnonymousType = true)]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [DesignerCategory("code")]
    public class MinecraftControl
    {
        private MinecraftMaterial materialField;

        private int quantityField;

        [XmlAttribute]
        public MinecraftMaterial Material
        {
            get { return this.materialField; }
            set { this.materialField = value; }
        }

        [XmlAttribute]
        public int Quantity
        {
            get { return this.quantityField; }
            set { this.quantityField = value; }
        }
    }

    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    [DebuggerStepThrough]
    [XmlType(AnonymousType = true)]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [DesignerCategory("code")]
    public class MinecraftConversionControl
    {
        private MinecraftMaterial materialInField;

        private MinecraftMaterial materialOutField;

        private int quantityOutField;

        [XmlAttribute]
        public MinecraftMaterial MaterialIn
        {
            get { return this.materialInField; }
            set { this.materialInField = value; }
        }

        [XmlAttribute]
        public MinecraftMaterial MaterialOut
        {
            get { return this.materialOutField; }
            set { this.materialOutField = value; }
        }

        [XmlAttribute]
        public int QuantityOut
        {
            get { return this.quantityOutField; }
            set { this.quantityOutField = value; }
        }
    }

    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    [DebuggerStepThrough]
    [XmlType(AnonymousType = true)]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [DesignerCategory("code")]
    public class MinecraftObjectControl
    {
        private string objectNameField;

        [XmlAttribute]
        public string ObjectName
        {
            get { return this.objectNameField; }
            set { this.objectNameField = value; }
        }
    }

    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    [DebuggerStepThrough]
    [XmlType(AnonymousType = true)]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [DesignerCategory("code")]
    public class BuySellControl
    {
        private string itemNameField;

        private int quantityField;

        private string saleTypeField;

        [XmlAttribute]
        public string ItemName
        {
            get { return this.itemNameField; }
            set { this.itemNameField = value; }
        }

        [XmlAttribute]
        public int Quantity
        {
            get { return this.quantityField; }
            set { this.quantityField = value; }
        }

        [XmlAttribute]
        public string SaleType
        {
            get { return this.saleTypeField; }
            set { this.saleTypeField = value; }
        }
    }

    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    [DebuggerStepThrough]
    [XmlType(AnonymousType = true)]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [DesignerCategory("code")]
    public class BuySellImprovementControl
    {
        private string itemNameField;

        private decimal increaseValueField;

        [XmlAttribute]
        public string ItemName
        {
            get { return this.itemNameField; }
            set { this.itemNameField = value; }
        }

        [XmlAttribute]
        public decimal IncreaseValue
        {
            get { return this.increaseValueField; }
            set { this.increaseValueField = value; }
        }
    }

    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    [DebuggerStepThrough]
    [XmlType(AnonymousType = true)]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [DesignerCategory("code")]
    public class BuySellJVControl
    {
        private int jVCoordinationNumberField;

        private bool jVCoordinationNumberFieldSpecified;

        [XmlIgnore]
        public int? JVCoordinationNumber
        {
            get
            {
                return JVCoordinationNumberForXmlSerialiserSpecified ? this.JVCoordinationNumberForXmlSerialiser
                            : new int?();
            }
            set
            {
                if (value == null)
                {
                    JVCoordinationNumberForXmlSerialiserSpecified = false;
                }
                else
                {
                    this.JVCoordinationNumberForXmlSerialiser = value.Value;
                    JVCoordinationNumberForXmlSerialiserSpecified = true;
                }
            }
        }

        [XmlAttribute("JVCoordinationNumber")]
        public int JVCoordinationNumberForXmlSerialiser
        {
            get { return this.jVCoordinationNumberField; }
            set { this.jVCoordinationNumberField = value; }
        }

        [XmlIgnore]
        public bool JVCoordinationNumberForXmlSerialiserSpecified
        {
            get { return this.jVCoordinationNumberFieldSpecified; }
            set { this.jVCoordinationNumberFieldSpecified = value; }
        }
    }

    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    [DebuggerStepThrough]
    [XmlType(AnonymousType = true)]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [DesignerCategory("code")]
    public class BonusControlBasedOnFinishTime
    {
        private TimeBandControl[] timeBandControlField;

        [XmlElement("TimeBandControl")]
        public TimeBandControl[] TimeBandControl
        {
            get { return this.timeBandControlField; }
            set { this.timeBandControlField = value; }
        }
    }

    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    [DebuggerStepThrough]
    [XmlType(AnonymousType = true)]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [DesignerCategory("code")]
    public class ClassBasedBonus
    {
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;

        private string classNameField;

        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints
        {
            get { return this.bonusPenaltyTimeOrPointsField; }
            set { this.bonusPenaltyTimeOrPointsField = value; }
        }

        [XmlAttribute]
        public string ClassName
        {
            get { return this.classNameField; }
            set { this.classNameField = value; }
        }
    }

    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    [DebuggerStepThrough]
    [XmlType(AnonymousType = true)]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [DesignerCategory("code")]
    public class Connect4Reset
    {
        private Connect4ResetMinDropsGame minDropsGameField;

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public Connect4ResetMinDropsGame MinDropsGame
        {
            get { return this.minDropsGameField; }
            set { this.minDropsGameField = value; }
        }
    }

    [Serializable]
    [DebuggerStepThrough]
    [XmlType(AnonymousType = true)]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [DesignerCategory("code")]
    public class Connect4ResetMinDropsGame
    {
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;

        private int minDropsField;

        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints
        {
            get { return this.bonusPenaltyTimeOrPointsField; }
            set { this.bonusPenaltyTimeOrPointsField = value; }
        }

        [XmlAttribute]
        public int MinDrops
        {
            get { return this.minDropsField; }
            set { this.minDropsField = value; }
        }
    }

    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    [DebuggerStepThrough]
    [XmlType(AnonymousType = true)]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [DesignerCategory("code")]
    public class Connect4Column
    {
        private string columnLetterField;

        [XmlAttribute]
        public string ColumnLetter
        {
            get { return this.columnLetterField; }
            set { this.columnLetterField = value; }
        }
    }

    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    [DebuggerStepThrough]
    [XmlType(AnonymousType = true)]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [DesignerCategory("code")]
    public class Connect4SelectMode
    {
        private Connect4Mode modeField;

        [XmlAttribute]
        public Connect4Mode Mode
        {
            get { return this.modeField; }
            set { this.modeField = value; }
        }
    }
}
