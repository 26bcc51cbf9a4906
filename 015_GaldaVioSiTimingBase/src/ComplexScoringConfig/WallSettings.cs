namespace GaldaVio.SiTimingBase.ComplexScoringConfig
{
    [System.Serializable]
    [System.Diagnostics.DebuggerStepThrough]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.0.30319.18020")]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class WallSettings
    {
        private WallSettingsWall[] wallField;
        private WallSettingsWave[] waveField;
        private WallSettingsWallBreached wallBreachedField;
        private WallSettingsResourceWallLevel[] resourceWallLevelField;
        private WallSettingsResourceWeight[] resourceWeightField;
        private WallSettingsResourceLocationDistance[] resourceLocationDistanceField;
        private WallSettingsResourceCarryingCapacity[] resourceCarryingCapacityField;
        private string resourceCarryingCapacityFormatField;
        private bool prohibitShuttleRunningField;

        [System.Xml.Serialization.XmlElementAttribute("Wall", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public WallSettingsWall[] Wall
        {
            get
            {
                return this.wallField;
            }
            set
            {
                this.wallField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Wave", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public WallSettingsWave[] Wave
        {
            get
            {
                return this.waveField;
            }
            set
            {
                this.waveField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public WallSettingsWallBreached WallBreached
        {
            get
            {
                return this.wallBreachedField;
            }
            set
            {
                this.wallBreachedField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("ResourceWallLevel", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public WallSettingsResourceWallLevel[] ResourceWallLevel
        {
            get
            {
                return this.resourceWallLevelField;
            }
            set
            {
                this.resourceWallLevelField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("ResourceWeight", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public WallSettingsResourceWeight[] ResourceWeight
        {
            get
            {
                return this.resourceWeightField;
            }
            set
            {
                this.resourceWeightField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("ResourceLocationDistance", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public WallSettingsResourceLocationDistance[] ResourceLocationDistance
        {
            get
            {
                return this.resourceLocationDistanceField;
            }
            set
            {
                this.resourceLocationDistanceField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("ResourceCarryingCapacity", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public WallSettingsResourceCarryingCapacity[] ResourceCarryingCapacity
        {
            get
            {
                return this.resourceCarryingCapacityField;
            }
            set
            {
                this.resourceCarryingCapacityField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ResourceCarryingCapacityFormat
        {
            get
            {
                return this.resourceCarryingCapacityFormatField;
            }
            set
            {
                this.resourceCarryingCapacityFormatField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ProhibitShuttleRunning
        {
            get
            {
                return this.prohibitShuttleRunningField;
            }
            set
            {
                this.prohibitShuttleRunningField = value;
            }
        }
    }

    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class WallSettingsWall
    {
        private string wallNameField;
        private int openingValueField;

        public WallSettingsWall()
        {
            openingValueField = 0;
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string WallName
        {
            get
            {
                return this.wallNameField;
            }
            set
            {
                this.wallNameField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int OpeningValue
        {
            get
            {
                return this.openingValueField;
            }
            set
            {
                this.openingValueField = value;
            }
        }
    }

    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class WallSettingsWave
    {
        private WallSettingsWaveDamage[] damageField;
        private System.DateTime timeField;

        [System.Xml.Serialization.XmlElementAttribute("Damage", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public WallSettingsWaveDamage[] Damage
        {
            get
            {
                return this.damageField;
            }
            set
            {
                this.damageField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan Time
        {
            get
            {
                return this.timeField.TimeOfDay;
            }
            set
            {
                System.TimeSpan timeValue = value;
                bool isNegative = false;
                if (timeValue < System.TimeSpan.Zero) {
                    timeValue = -timeValue;
                    isNegative = true;
                }

                int days = (int) System.Math.Floor(timeValue.TotalDays);
                timeValue -= System.TimeSpan.FromDays(days);
    
                this.timeField = System.DateTime.MinValue + timeValue;

                if (days > 0) {
                    throw new System.NotSupportedException("Times > 24hrs not allowed here.");
                }
                if (isNegative) {
                    throw new System.NotSupportedException("Negative times not allowed here.");
                }
            }
        }
    
        [System.Xml.Serialization.XmlAttribute("Time")]
        public string TimeForXmlSerialiser
        {
            get
            {
                return this.timeField.TimeOfDay.ToString();
            }
            set
            {
                string timeString = value;
                if (!string.IsNullOrEmpty(timeString) && timeString.Contains("+")) {
                    timeString = timeString.Substring(0, timeString.IndexOf("+"));
                }
                this.timeField = System.DateTime.MinValue + System.TimeSpan.Parse(timeString);
            }
        }
    }

    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class WallSettingsWaveDamage
    {
        private string wallNameField;
        private int valueField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string WallName
        {
            get
            {
                return this.wallNameField;
            }
            set
            {
                this.wallNameField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }
    }

    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class WallSettingsWallBreached
    {
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;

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

    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class WallSettingsResourceWallLevel
    {
        private string resourceNameField;
        private int wallLevelField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ResourceName
        {
            get
            {
                return this.resourceNameField;
            }
            set
            {
                this.resourceNameField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int WallLevel
        {
            get
            {
                return this.wallLevelField;
            }
            set
            {
                this.wallLevelField = value;
            }
        }
    }

    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class WallSettingsResourceWeight
    {
        private string resourceNameField;
        private int weightField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ResourceName
        {
            get
            {
                return this.resourceNameField;
            }
            set
            {
                this.resourceNameField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Weight
        {
            get
            {
                return this.weightField;
            }
            set
            {
                this.weightField = value;
            }
        }
    }

    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class WallSettingsResourceLocationDistance
    {
        private string resourceLocationAField;
        private string resourceLocationBField;
        private decimal distanceField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ResourceLocationA
        {
            get {
                return this.resourceLocationAField;
            }
            set {
                this.resourceLocationAField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ResourceLocationB
        {
            get {
                return this.resourceLocationBField;
            }
            set {
                this.resourceLocationBField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Distance
        {
            get {
                return this.distanceField;
            }
            set {
                this.distanceField = value;
            }
        }
    }

    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class WallSettingsResourceCarryingCapacity
    {
        private decimal fromField;
        private decimal toField;
        private decimal multiplierField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal From {
            get {
                return this.fromField;
            }
            set {
                this.fromField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal To {
            get {
                return this.toField;
            }
            set {
                this.toField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Multiplier {
            get {
                return this.multiplierField;
            }
            set {
                this.multiplierField = value;
            }
        }
    }
}
