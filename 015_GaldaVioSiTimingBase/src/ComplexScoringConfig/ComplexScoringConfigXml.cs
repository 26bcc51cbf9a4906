namespace GaldaVio.SiTimingBase.ComplexScoringConfig {
    using System;
    using System.Xml.Serialization;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PortfolioSettingsAutomaticallySellAfterAllPunches {
        
        private System.DateTime sellAtTimeField;
        
        private bool sellAtTimeFieldSpecified;
        
        private decimal multiplierField;
        
        public PortfolioSettingsAutomaticallySellAfterAllPunches() {
            this.multiplierField = ((decimal)(1));
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.TimeSpan> SellAtTime {
            get {
                if (this.sellAtTimeFieldSpecified == false)
                    return null;
                return this.sellAtTimeField.TimeOfDay;
            }
            set {
                this.sellAtTimeFieldSpecified = value.HasValue;
                if (!value.HasValue)
                    return;
                TimeSpan ts = value.Value;
                bool neg = false;
                if (ts < TimeSpan.Zero)
                {
                    ts = -ts;
                    neg = true;
                }
                int days = (int)Math.Floor(ts.TotalDays);
                ts -= TimeSpan.FromDays(days);
                this.sellAtTimeField = DateTime.MinValue + ts;
                if (days > 0)
                {
                    throw new NotSupportedException("Times > 24hrs not allowed here.");
                }
                if (neg)
                {
                    throw new NotSupportedException("Negative times not allowed here.");
                }
            }
        }
        [XmlAttribute("SellAtTime")]
        public string SellAtTimeForXmlSerialiser { 
            get
            {
                return this.sellAtTimeFieldSpecified ? this.sellAtTimeField.TimeOfDay.ToString() : null;
            }
            set
            {
                string str = value;
                if (!String.IsNullOrEmpty(str))
                {
                    const string plus = "+";
                    if (str.Contains(plus))
                    {
                        str = str.Substring(0, str.IndexOf(plus) - 1);
                    }
                }

                this.sellAtTimeFieldSpecified = !String.IsNullOrEmpty(str);
                if (!String.IsNullOrEmpty(str))
                {
                    this.sellAtTimeField = DateTime.MinValue + TimeSpan.Parse(str);
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(typeof(decimal), "1")]
        public decimal Multiplier {
            get {
                return this.multiplierField;
            }
            set {
                this.multiplierField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PortfolioSettingsMarketAndSectorSettings {
        
        private PortfolioSettingsMarketAndSectorSettingsMarket[] marketField;
        
        private bool priceGraphStartsAtPurchaseField;
        
        [System.Xml.Serialization.XmlElementAttribute("Market", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public PortfolioSettingsMarketAndSectorSettingsMarket[] Market {
            get {
                return this.marketField;
            }
            set {
                this.marketField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool PriceGraphStartsAtPurchase {
            get {
                return this.priceGraphStartsAtPurchaseField;
            }
            set {
                this.priceGraphStartsAtPurchaseField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PortfolioSettingsMarketAndSectorSettingsMarket {
        
        private PortfolioSettingsMarketAndSectorSettingsMarketSector[] sectorField;
        
        private string nameField;
        
        [System.Xml.Serialization.XmlElementAttribute("Sector", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public PortfolioSettingsMarketAndSectorSettingsMarketSector[] Sector {
            get {
                return this.sectorField;
            }
            set {
                this.sectorField = value;
            }
        }
        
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PortfolioSettingsMarketAndSectorSettingsMarketSector {
        
        private object[] itemsField;
        
        private string nameField;
        
        [System.Xml.Serialization.XmlElementAttribute("TimeBand", typeof(PortfolioSettingsMarketAndSectorSettingsMarketSectorTimeBand), Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlElementAttribute("PriceGraphGroupOrder", typeof(PortfolioSettingsMarketAndSectorSettingsMarketSectorPriceGraphGroupOrder), Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public object[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
        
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PortfolioSettingsMarketAndSectorSettingsMarketSectorPriceGraphGroupOrder {
        
        private PortfolioSettingsMarketAndSectorSettingsMarketSectorPriceGraphGroupOrderGraphLine[] graphLineField;
        
        private decimal startingValueField;
        
        [System.Xml.Serialization.XmlElementAttribute("GraphLine", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public PortfolioSettingsMarketAndSectorSettingsMarketSectorPriceGraphGroupOrderGraphLine[] GraphLine {
            get {
                return this.graphLineField;
            }
            set {
                this.graphLineField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal StartingValue {
            get {
                return this.startingValueField;
            }
            set {
                this.startingValueField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PortfolioSettingsMarketAndSectorSettingsMarketSectorPriceGraphGroupOrderGraphLine {
        
        private System.DateTime fromField;
        
        private System.DateTime toField;
        
        private decimal ratePerMinuteField;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan From {
            get {
                return this.fromField.TimeOfDay;
            }
            set {
                TimeSpan ts = value;
                bool neg = false;
                if (ts < TimeSpan.Zero)
                {
                    ts = -ts;
                    neg = true;
                }
                int days = (int)Math.Floor(ts.TotalDays);
                ts -= TimeSpan.FromDays(days);
                this.fromField = DateTime.MinValue + ts;
                if (days > 0)
                {
                    throw new NotSupportedException("Times > 24hrs not allowed here.");
                }
                if (neg)
                {
                    throw new NotSupportedException("Negative times not allowed here.");
                }
            }
        }

        [XmlAttribute("From")]
        public string FromForXmlSerialiser
        {
            get
            {
                return this.fromField.TimeOfDay.ToString();
            }
            set
            {
                string str = value;
                if (!String.IsNullOrEmpty(str))
                {
                    const string plus = "+";
                    if (str.Contains(plus))
                    {
                        str = str.Substring(0, str.IndexOf(plus) - 1);
                    }
                }

                this.fromField = DateTime.MinValue + TimeSpan.Parse(str);
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan To {
            get {
                return this.toField.TimeOfDay;
            }
            set {
                TimeSpan ts = value;
                bool neg = false;
                if (ts < TimeSpan.Zero)
                {
                    ts = -ts;
                    neg = true;
                }
                int days = (int)Math.Floor(ts.TotalDays);
                ts -= TimeSpan.FromDays(days);
                this.toField = DateTime.MinValue + ts;
                if (days > 0)
                {
                    throw new NotSupportedException("Times > 24hrs not allowed here.");
                }
                if (neg)
                {
                    throw new NotSupportedException("Negative times not allowed here.");
                }
            }
        }
        [XmlAttribute("To")]
        public string ToForXmlSerialiser
        {
            get
            {
                return this.toField.TimeOfDay.ToString();
            }
            set
            {
                string str = value;
                if (!String.IsNullOrEmpty(str))
                {
                    const string plus = "+";
                    if (str.Contains(plus))
                    {
                        str = str.Substring(0, str.IndexOf(plus) - 1);
                    }
                }
                this.toField = DateTime.MinValue + TimeSpan.Parse(str);
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal RatePerMinute {
            get {
                return this.ratePerMinuteField;
            }
            set {
                this.ratePerMinuteField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PortfolioSettingsMarketAndSectorSettingsMarketSectorTimeBand {
        
        private OpenBand openBandField;
        
        private decimal valueField;
        
        public OpenBand OpenBand {
            get {
                return this.openBandField;
            }
            set {
                this.openBandField = value;
            }
        }
        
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PortfolioSettingsMinNumberDipped {
        
        private PortfolioMultipliers portfolioMultipliersField;
        
        public PortfolioMultipliers PortfolioMultipliers {
            get {
                return this.portfolioMultipliersField;
            }
            set {
                this.portfolioMultipliersField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class PortfolioCompany {
        
        private object itemField;
        
        private string nameField;
        
        private int groupField;
        
        private bool groupFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute("PortfolioLinearPrice", typeof(PortfolioCompanyPortfolioLinearPrice), Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlElementAttribute("PortfolioSector", typeof(PortfolioCompanyPortfolioSector), Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlElementAttribute("PortfolioTimeBands", typeof(PortfolioCompanyPortfolioTimeBands), Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public object Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<int> Group {
            get {
                if (this.GroupForXmlSerialiserSpecified == false)
                    return null;
                return this.GroupForXmlSerialiser;
            }
            set {
                if (!value.HasValue) {
                    this.GroupForXmlSerialiserSpecified = false;
                    return;
                }
                this.GroupForXmlSerialiser = value.Value;
                this.GroupForXmlSerialiserSpecified = true;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("Group")]
        public int GroupForXmlSerialiser {
            get {
                return this.groupField;
            }
            set {
                this.groupField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool GroupForXmlSerialiserSpecified {
            get {
                return this.groupFieldSpecified;
            }
            set {
                this.groupFieldSpecified = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PortfolioCompanyPortfolioLinearPrice {
        
        private decimal startingValueField;
        
        private decimal gainForFullTimeLimitField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal StartingValue {
            get {
                return this.startingValueField;
            }
            set {
                this.startingValueField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal GainForFullTimeLimit {
            get {
                return this.gainForFullTimeLimitField;
            }
            set {
                this.gainForFullTimeLimitField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PortfolioCompanyPortfolioSector {
        
        private string nameField;
        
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PortfolioCompanyPortfolioTimeBands {
        
        private PortfolioCompanyPortfolioTimeBandsPortfolioTimeBand[] portfolioTimeBandField;
        
        [System.Xml.Serialization.XmlElementAttribute("PortfolioTimeBand", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public PortfolioCompanyPortfolioTimeBandsPortfolioTimeBand[] PortfolioTimeBand {
            get {
                return this.portfolioTimeBandField;
            }
            set {
                this.portfolioTimeBandField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PortfolioCompanyPortfolioTimeBandsPortfolioTimeBand {
        
        private System.DateTime fromField;
        
        private System.DateTime toField;
        
        private decimal valueField;
        
        private decimal buyValueField;
        
        private bool buyValueFieldSpecified;
        
        private decimal sellPercentageField;
        
        private bool sellPercentageFieldSpecified;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan From {
            get {
                return this.fromField.TimeOfDay;
            }
            set {
                TimeSpan ts = value;
                bool neg = false;
                if (ts < TimeSpan.Zero)
                {
                    ts = -ts;
                    neg = true;
                }
                int days = (int)Math.Floor(ts.TotalDays);
                ts -= TimeSpan.FromDays(days);
                this.fromField = DateTime.MinValue + ts;
                if (days > 0)
                {
                    throw new NotSupportedException("Times > 24hrs not allowed here.");
                }
                if (neg)
                {
                    throw new NotSupportedException("Negative times not allowed here.");
                }
            }
        }
        [XmlAttribute("From")]
        public string FromForXmlSerialiser
        {
            get
            {
                return this.fromField.TimeOfDay.ToString();
            }
            set
            {
                string str = value;
                if (!String.IsNullOrEmpty(str))
                {
                    const string plus = "+";
                    if (str.Contains(plus))
                    {
                        str = str.Substring(0, str.IndexOf(plus) - 1);
                    }
                }

                this.fromField = DateTime.MinValue + TimeSpan.Parse(str);
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan To {
            get {
                return this.toField.TimeOfDay;
            }
            set {
                TimeSpan ts = value;
                bool neg = false;
                if (ts < TimeSpan.Zero)
                {
                    ts = -ts;
                    neg = true;
                }
                int days = (int)Math.Floor(ts.TotalDays);
                ts -= TimeSpan.FromDays(days);
                this.toField = DateTime.MinValue + ts;
                if (days > 0)
                {
                    throw new NotSupportedException("Times > 24hrs not allowed here.");
                }
                if (neg)
                {
                    throw new NotSupportedException("Negative times not allowed here.");
                }
            }
        }

        [XmlAttribute("To")]
        public string ToForXmlSerialiser
        {
            get
            {
                return this.toField.TimeOfDay.ToString();
            }
            set
            {
                string str = value;
                if (!String.IsNullOrEmpty(str))
                {
                    const string plus = "+";
                    if (str.Contains(plus))
                    {
                        str = str.Substring(0, str.IndexOf(plus) - 1);
                    }
                }

                this.toField = DateTime.MinValue + TimeSpan.Parse(str);
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<decimal> BuyValue {
            get {
                if (this.BuyValueForXmlSerialiserSpecified == false)
                    return null;
                return this.BuyValueForXmlSerialiser;
            }
            set {
                if (!value.HasValue)
                {
                    this.BuyValueForXmlSerialiserSpecified = false;
                    return;
                }
                this.BuyValueForXmlSerialiser = value.Value;
                this.BuyValueForXmlSerialiserSpecified = true;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("BuyValue")]
        public decimal BuyValueForXmlSerialiser
        {
            get {
                return this.buyValueField;
            }
            set {
                this.buyValueField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BuyValueForXmlSerialiserSpecified {
            get {
                return this.buyValueFieldSpecified;
            }
            set {
                this.buyValueFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<decimal> SellPercentage {
            get {
                if (this.SellPercentageForXmlSerialiserSpecified == false)
                    return null;
                return this.SellPercentageForXmlSerialiser;
            }
            set {
                if (!value.HasValue)
                {
                    this.SellPercentageForXmlSerialiserSpecified = false;
                    return;
                }
                this.SellPercentageForXmlSerialiser = value.Value;
                this.SellPercentageForXmlSerialiserSpecified = true;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("SellPercentage")]
        public decimal SellPercentageForXmlSerialiser {
            get {
                return this.sellPercentageField;
            }
            set {
                this.sellPercentageField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SellPercentageForXmlSerialiserSpecified {
            get {
                return this.sellPercentageFieldSpecified;
            }
            set {
                this.sellPercentageFieldSpecified = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class StarSettings {
        
        private int starSettingsNumberField;
        
        private int controlsBetweenResetsField;
        
        private string notResetLegendField;
        
        private bool perCardField;
        
        private bool startResetField;

        private bool punchWithoutResetInvalidField;

        private System.DateTime punchWithoutResetPenaltyField;
        
        private bool punchWithoutResetPenaltyFieldSpecified;

        private System.DateTime punchWithoutResetOneOffPenaltyField;

        private bool punchWithoutResetOneOffPenaltyFieldSpecified;

        private bool exportSplitTimesField;
        
        public StarSettings() {
            this.starSettingsNumberField = 0;
            this.startResetField = true;
            this.punchWithoutResetInvalidField = false;
            this.exportSplitTimesField = false;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int StarSettingsNumber {
            get {
                return this.starSettingsNumberField;
            }
            set {
                this.starSettingsNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int ControlsBetweenResets {
            get {
                return this.controlsBetweenResetsField;
            }
            set {
                this.controlsBetweenResetsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NotResetLegend {
            get {
                return this.notResetLegendField;
            }
            set {
                this.notResetLegendField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool PerCard {
            get {
                return this.perCardField;
            }
            set {
                this.perCardField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool StartReset {
            get {
                return this.startResetField;
            }
            set {
                this.startResetField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool PunchWithoutResetInvalid {
            get {
                return this.punchWithoutResetInvalidField;
            }
            set {
                this.punchWithoutResetInvalidField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.TimeSpan> PunchWithoutResetPenalty {
            get {
                if (this.punchWithoutResetPenaltyFieldSpecified == false)
                    return null;
                return this.punchWithoutResetPenaltyField.TimeOfDay;
            }
            set {
                this.punchWithoutResetPenaltyFieldSpecified = value.HasValue;
                if (!value.HasValue)
                    return;
                TimeSpan ts = value.Value;
                bool neg = false;
                if (ts < TimeSpan.Zero)
                {
                    ts = -ts;
                    neg = true;
                }
                int days = (int)Math.Floor(ts.TotalDays);
                ts -= TimeSpan.FromDays(days);
                this.punchWithoutResetPenaltyField = DateTime.MinValue + ts;
                if (days > 0)
                {
                    throw new NotSupportedException("Times > 24hrs not allowed here.");
                }
                if (neg)
                {
                    throw new NotSupportedException("Negative times not allowed here.");
                }
            }
        }
        [XmlAttribute("PunchWithoutResetPenalty")]
        public string PunchWithoutResetPenaltyForXmlSerialiser
        {
            get
            {
                return this.punchWithoutResetPenaltyFieldSpecified ? this.punchWithoutResetPenaltyField.TimeOfDay.ToString() : null;
            }
            set
            {
                string str = value;
                if (!String.IsNullOrEmpty(str))
                {
                    const string plus = "+";
                    if (str.Contains(plus))
                    {
                        str = str.Substring(0, str.IndexOf(plus) - 1);
                    }
                }

                this.punchWithoutResetPenaltyFieldSpecified = !String.IsNullOrEmpty(str);
                if (!String.IsNullOrEmpty(str))
                {
                    this.punchWithoutResetPenaltyField = DateTime.MinValue + TimeSpan.Parse(str);
                }
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.TimeSpan> PunchWithoutResetOneOffPenalty {
            get {
                if (this.punchWithoutResetOneOffPenaltyFieldSpecified == false)
                    return null;
                return this.punchWithoutResetOneOffPenaltyField.TimeOfDay;
            }
            set {
                this.punchWithoutResetOneOffPenaltyFieldSpecified = value.HasValue;
                if (!value.HasValue)
                    return;
                TimeSpan ts = value.Value;
                bool neg = false;
                if (ts < TimeSpan.Zero)
                {
                    ts = -ts;
                    neg = true;
                }
                int days = (int)Math.Floor(ts.TotalDays);
                ts -= TimeSpan.FromDays(days);
                this.punchWithoutResetOneOffPenaltyField = DateTime.MinValue + ts;
                if (days > 0)
                {
                    throw new NotSupportedException("Times > 24hrs not allowed here.");
                }
                if (neg)
                {
                    throw new NotSupportedException("Negative times not allowed here.");
                }
            }
        }
        [XmlAttribute("PunchWithoutResetOneOffPenalty")]
        public string PunchWithoutResetOneOffPenaltyForXmlSerialiser
        {
            get
            {
                return this.punchWithoutResetOneOffPenaltyFieldSpecified ? this.punchWithoutResetOneOffPenaltyField.TimeOfDay.ToString() : null;
            }
            set
            {
                string str = value;
                if (!String.IsNullOrEmpty(str))
                {
                    const string plus = "+";
                    if (str.Contains(plus))
                    {
                        str = str.Substring(0, str.IndexOf(plus) - 1);
                    }
                }

                this.punchWithoutResetOneOffPenaltyFieldSpecified = !String.IsNullOrEmpty(str);
                if (!String.IsNullOrEmpty(str))
                {
                    this.punchWithoutResetOneOffPenaltyField = DateTime.MinValue + TimeSpan.Parse(str);
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool ExportSplitTimes {
            get {
                return this.exportSplitTimesField;
            }
            set {
                this.exportSplitTimesField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class ControlGroup {
        
        private ControlGroupActive controlGroupActiveField;
        
        private ControlGroupNumberOfVisits controlGroupNumberOfVisitsField;
        
        private ControlGroupCapPoints[] controlGroupCapPointsField;
        
        private string groupNameField;
        
        public ControlGroupActive ControlGroupActive {
            get {
                return this.controlGroupActiveField;
            }
            set {
                this.controlGroupActiveField = value;
            }
        }
        
        public ControlGroupNumberOfVisits ControlGroupNumberOfVisits {
            get {
                return this.controlGroupNumberOfVisitsField;
            }
            set {
                this.controlGroupNumberOfVisitsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ControlGroupCapPoints")]
        public ControlGroupCapPoints[] ControlGroupCapPoints {
            get {
                return this.controlGroupCapPointsField;
            }
            set {
                this.controlGroupCapPointsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string GroupName {
            get {
                return this.groupNameField;
            }
            set {
                this.groupNameField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class ControlGroupActive {
        
        private bool alwaysActiveField;
        
        private string manualValueFieldNameField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool AlwaysActive {
            get {
                return this.alwaysActiveField;
            }
            set {
                this.alwaysActiveField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ManualValueFieldName {
            get {
                return this.manualValueFieldNameField;
            }
            set {
                this.manualValueFieldNameField = value;
            }
        }
    }
}
