namespace GaldaVio.SiTimingBase.ComplexScoringConfig {
    using System;
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class PortfolioSettings {
        
        private PortfolioSettingsGroupSettings groupSettingsField;
        
        private PortfolioSettingsTokenSettings tokenSettingsField;
        
        private PortfolioSettingsSubtractPurchasePrice subtractPurchasePriceField;
        
        private PortfolioSettingsImprovementSettings improvementSettingsField;
        
        private PortfolioSettingsMaxNumberCompaniesAtAnyTime maxNumberCompaniesAtAnyTimeField;
        
        private PortfolioSettingsPortfolioCompaniesInvestedInMultipliers portfolioCompaniesInvestedInMultipliersField;
        
        private PortfolioSettingsPortfolioRoleSettings portfolioRoleSettingsField;
        
        private PortfolioSettingsOwnedByFirstPunchComp ownedByFirstPunchCompField;
        
        private PortfolioSettingsAutomaticallySellAfterAllPunches automaticallySellAfterAllPunchesField;
        
        private PortfolioSettingsMarketAndSectorSettings marketAndSectorSettingsField;
        
        private PortfolioSettingsMinNumberDipped minNumberDippedField;
        
        private PortfolioCompany[] portfolioCompanyField;
        
        private bool allowPurchaseMoreThanOnceField;
        
        private int pointsSetNumberProfitField;
        
        private bool failedPurchasePunchInvalidField;
        
        private bool prohibitSaleImmediatelyAfterPurchaseField;
        
        private System.DateTime timeBetweenPurchasesToBeSamePurchaseField;

        private bool timeBetweenPurchasesToBeSamePurchaseFieldSpecified;

        private bool addFullSalePriceNotJustProfitField;
        
        private bool failedSaleRemovesAnywayField;
        
        private bool reportPurchasePricesField;
        
        private bool reportSalePricesField;
        
        private RoundingType roundingTypeField;
        
        private decimal roundingPrecisionField;
        
        private string defaultPortfolioRoleField;
        
        private string notPurchasedNoteField;
        
        private string alreadyPurchasedNoteField;
        
        private string alreadyGotRoleNoteField;
        
        private System.DateTime portfolioRoleMultiplierPurchaseCannotReuseWithinField;

        private bool portfolioRoleMultiplierPurchaseCannotReuseWithinFieldSpecified;
        
        public PortfolioSettings() {
            this.prohibitSaleImmediatelyAfterPurchaseField = false;
            this.addFullSalePriceNotJustProfitField = false;
            this.failedSaleRemovesAnywayField = false;
            this.reportPurchasePricesField = true;
            this.reportSalePricesField = true;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public PortfolioSettingsGroupSettings GroupSettings {
            get {
                return this.groupSettingsField;
            }
            set {
                this.groupSettingsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public PortfolioSettingsTokenSettings TokenSettings {
            get {
                return this.tokenSettingsField;
            }
            set {
                this.tokenSettingsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public PortfolioSettingsSubtractPurchasePrice SubtractPurchasePrice {
            get {
                return this.subtractPurchasePriceField;
            }
            set {
                this.subtractPurchasePriceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public PortfolioSettingsImprovementSettings ImprovementSettings {
            get {
                return this.improvementSettingsField;
            }
            set {
                this.improvementSettingsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public PortfolioSettingsMaxNumberCompaniesAtAnyTime MaxNumberCompaniesAtAnyTime {
            get {
                return this.maxNumberCompaniesAtAnyTimeField;
            }
            set {
                this.maxNumberCompaniesAtAnyTimeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public PortfolioSettingsPortfolioCompaniesInvestedInMultipliers PortfolioCompaniesInvestedInMultipliers {
            get {
                return this.portfolioCompaniesInvestedInMultipliersField;
            }
            set {
                this.portfolioCompaniesInvestedInMultipliersField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public PortfolioSettingsPortfolioRoleSettings PortfolioRoleSettings {
            get {
                return this.portfolioRoleSettingsField;
            }
            set {
                this.portfolioRoleSettingsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public PortfolioSettingsOwnedByFirstPunchComp OwnedByFirstPunchComp {
            get {
                return this.ownedByFirstPunchCompField;
            }
            set {
                this.ownedByFirstPunchCompField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public PortfolioSettingsAutomaticallySellAfterAllPunches AutomaticallySellAfterAllPunches {
            get {
                return this.automaticallySellAfterAllPunchesField;
            }
            set {
                this.automaticallySellAfterAllPunchesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public PortfolioSettingsMarketAndSectorSettings MarketAndSectorSettings {
            get {
                return this.marketAndSectorSettingsField;
            }
            set {
                this.marketAndSectorSettingsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public PortfolioSettingsMinNumberDipped MinNumberDipped {
            get {
                return this.minNumberDippedField;
            }
            set {
                this.minNumberDippedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PortfolioCompany")]
        public PortfolioCompany[] PortfolioCompany {
            get {
                return this.portfolioCompanyField;
            }
            set {
                this.portfolioCompanyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool AllowPurchaseMoreThanOnce {
            get {
                return this.allowPurchaseMoreThanOnceField;
            }
            set {
                this.allowPurchaseMoreThanOnceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PointsSetNumberProfit {
            get {
                return this.pointsSetNumberProfitField;
            }
            set {
                this.pointsSetNumberProfitField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool FailedPurchasePunchInvalid {
            get {
                return this.failedPurchasePunchInvalidField;
            }
            set {
                this.failedPurchasePunchInvalidField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool ProhibitSaleImmediatelyAfterPurchase {
            get {
                return this.prohibitSaleImmediatelyAfterPurchaseField;
            }
            set {
                this.prohibitSaleImmediatelyAfterPurchaseField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.TimeSpan> TimeBetweenPurchasesToBeSamePurchase {
            get {
                if(!timeBetweenPurchasesToBeSamePurchaseFieldSpecified) {
                    return null;
                }
                return this.timeBetweenPurchasesToBeSamePurchaseField.TimeOfDay;
            }
            set {
                this.timeBetweenPurchasesToBeSamePurchaseFieldSpecified = (value != null);
                if ((value == null)) {
                    return;
                }
                System.TimeSpan ts = value.Value;

                // Handle negative timespans
                bool isNegative = false;
                if (ts < System.TimeSpan.Zero) {
                    ts = -ts;
                    isNegative = true;
                }

                // How many days are in it?
                int days = (int)Math.Floor(ts.TotalDays);

                // Subtract all those days
                ts = ts - TimeSpan.FromDays(days);

                this.timeBetweenPurchasesToBeSamePurchaseField = DateTime.MinValue + ts;
                if (days > 0) {
                    throw new System.NotSupportedException("Times > 24hrs not allowed here.");
                }

                if (isNegative) {
                    throw new System.NotSupportedException("Negative times not allowed here.");
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("TimeBetweenPurchasesToBeSamePurchase")]
        public string TimeBetweenPurchasesToBeSamePurchaseForXmlSerialiser {
            get {
                if (!timeBetweenPurchasesToBeSamePurchaseFieldSpecified) {
                    return null;
                }
                return this.timeBetweenPurchasesToBeSamePurchaseField.TimeOfDay.ToString();
            }
            set {
                string t = value;
                if (!String.IsNullOrEmpty(t) && t.Contains("+"))
                    t = t.Substring(0, t.IndexOf("+"));

                this.timeBetweenPurchasesToBeSamePurchaseFieldSpecified = !string.IsNullOrEmpty(t);
                if (!string.IsNullOrEmpty(t)) {
                    this.timeBetweenPurchasesToBeSamePurchaseField = DateTime.MinValue + TimeSpan.Parse(t);
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool AddFullSalePriceNotJustProfit {
            get {
                return this.addFullSalePriceNotJustProfitField;
            }
            set {
                this.addFullSalePriceNotJustProfitField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool FailedSaleRemovesAnyway {
            get {
                return this.failedSaleRemovesAnywayField;
            }
            set {
                this.failedSaleRemovesAnywayField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool ReportPurchasePrices {
            get {
                return this.reportPurchasePricesField;
            }
            set {
                this.reportPurchasePricesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool ReportSalePrices {
            get {
                return this.reportSalePricesField;
            }
            set {
                this.reportSalePricesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public RoundingType RoundingType {
            get {
                return this.roundingTypeField;
            }
            set {
                this.roundingTypeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal RoundingPrecision {
            get {
                return this.roundingPrecisionField;
            }
            set {
                this.roundingPrecisionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DefaultPortfolioRole {
            get {
                return this.defaultPortfolioRoleField;
            }
            set {
                this.defaultPortfolioRoleField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NotPurchasedNote {
            get {
                return this.notPurchasedNoteField;
            }
            set {
                this.notPurchasedNoteField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AlreadyPurchasedNote {
            get {
                return this.alreadyPurchasedNoteField;
            }
            set {
                this.alreadyPurchasedNoteField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AlreadyGotRoleNote {
            get {
                return this.alreadyGotRoleNoteField;
            }
            set {
                this.alreadyGotRoleNoteField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.TimeSpan> PortfolioRoleMultiplierPurchaseCannotReuseWithin
        {
            get {
                if (!this.portfolioRoleMultiplierPurchaseCannotReuseWithinFieldSpecified) {
                    return null;
                }
                return this.portfolioRoleMultiplierPurchaseCannotReuseWithinField.TimeOfDay;
            }
            set {
                this.portfolioRoleMultiplierPurchaseCannotReuseWithinFieldSpecified = (value != null);
                if ((value == null)) {
                    return;
                }
                System.TimeSpan ts = value.Value;

                // Handle negative timespans
                bool isNegative = false;
                if (ts < System.TimeSpan.Zero) {
                    ts = -ts;
                    isNegative = true;
                }

                // How many days are in it?
                int days = (int)Math.Floor(ts.TotalDays);

                // Subtract all those days
                ts = ts - TimeSpan.FromDays(days);
                this.portfolioRoleMultiplierPurchaseCannotReuseWithinField = DateTime.MinValue + ts;
                if (days > 0) {
                    throw new System.NotSupportedException("Times > 24hrs not allowed here.");
                }

                if (isNegative) {
                    throw new System.NotSupportedException("Negative times not allowed here.");
                }
                
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("PortfolioRoleMultiplierPurchaseCannotReuseWithin")]
        public string PortfolioRoleMultiplierPurchaseCannotReuseWithinForXmlSerialiser {
            get {
                if (!this.portfolioRoleMultiplierPurchaseCannotReuseWithinFieldSpecified) {
                    return null;
                }
                return this.portfolioRoleMultiplierPurchaseCannotReuseWithinField.TimeOfDay.ToString();
            }
            set {
                string t = value;
                if (!String.IsNullOrEmpty(t) && t.Contains("+"))
                    t = t.Substring(0, t.IndexOf("+"));
                this.portfolioRoleMultiplierPurchaseCannotReuseWithinFieldSpecified = !string.IsNullOrEmpty(t);
                if (!string.IsNullOrEmpty(t)) {
                    this.portfolioRoleMultiplierPurchaseCannotReuseWithinField = DateTime.MinValue + TimeSpan.Parse(t);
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
    public partial class PortfolioSettingsGroupSettings {
        
        private PortfolioSettingsGroupSettingsGroup[] groupField;
        
        private string groupLabelField;
        
        private bool mustPurchaseWholeGroupBeforeNextField;
        
        private bool mustPurchaseGroupsInNumericalOrderField;
        
        private bool onlyOwnOneGroupAtATimeField;
        
        private bool cannotPurchaseGroupOnceSoldField;
        
        public PortfolioSettingsGroupSettings() {
            this.groupLabelField = "Group";
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Group", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public PortfolioSettingsGroupSettingsGroup[] Group {
            get {
                return this.groupField;
            }
            set {
                this.groupField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute("Group")]
        public string GroupLabel {
            get {
                return this.groupLabelField;
            }
            set {
                this.groupLabelField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool MustPurchaseWholeGroupBeforeNext {
            get {
                return this.mustPurchaseWholeGroupBeforeNextField;
            }
            set {
                this.mustPurchaseWholeGroupBeforeNextField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool MustPurchaseGroupsInNumericalOrder {
            get {
                return this.mustPurchaseGroupsInNumericalOrderField;
            }
            set {
                this.mustPurchaseGroupsInNumericalOrderField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool OnlyOwnOneGroupAtATime {
            get {
                return this.onlyOwnOneGroupAtATimeField;
            }
            set {
                this.onlyOwnOneGroupAtATimeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool CannotPurchaseGroupOnceSold {
            get {
                return this.cannotPurchaseGroupOnceSoldField;
            }
            set {
                this.cannotPurchaseGroupOnceSoldField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PortfolioSettingsGroupSettingsGroup {
        
        private PortfolioSettingsGroupSettingsGroupImprovement[] improvementField;
        
        private int numberField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Improvement", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public PortfolioSettingsGroupSettingsGroupImprovement[] Improvement {
            get {
                return this.improvementField;
            }
            set {
                this.improvementField = value;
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
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PortfolioSettingsGroupSettingsGroupImprovement {
        
        private decimal percentageField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Percentage {
            get {
                return this.percentageField;
            }
            set {
                this.percentageField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PortfolioSettingsTokenSettings {
        
        private int pointsSetNumberTokensField;
        
        private bool checkTokensOnPurchaseField;
        
        private decimal wholeTokenUsedOnPurchaseValueField;

        private bool wholeTokenUsedOnPurchaseValueFieldSpecified;
        
        public PortfolioSettingsTokenSettings() {
            this.checkTokensOnPurchaseField = true;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PointsSetNumberTokens {
            get {
                return this.pointsSetNumberTokensField;
            }
            set {
                this.pointsSetNumberTokensField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool CheckTokensOnPurchase {
            get {
                return this.checkTokensOnPurchaseField;
            }
            set {
                this.checkTokensOnPurchaseField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<decimal> WholeTokenUsedOnPurchaseValue {
            get {
                if (!this.WholeTokenUsedOnPurchaseValueForXmlSerialiserSpecified) {
                    return null;
                }
                return this.WholeTokenUsedOnPurchaseValueForXmlSerialiser;
            }
            set {
                if ((value == null)) {
                    this.WholeTokenUsedOnPurchaseValueForXmlSerialiserSpecified = false;
                    return;
                }
                this.WholeTokenUsedOnPurchaseValueForXmlSerialiser = value.Value;
                this.WholeTokenUsedOnPurchaseValueForXmlSerialiserSpecified = true;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("WholeTokenUsedOnPurchaseValue")]
        public decimal WholeTokenUsedOnPurchaseValueForXmlSerialiser {
            get {
                return this.wholeTokenUsedOnPurchaseValueField;
            }
            set {
                this.wholeTokenUsedOnPurchaseValueField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool WholeTokenUsedOnPurchaseValueForXmlSerialiserSpecified {
            get {
                return this.wholeTokenUsedOnPurchaseValueFieldSpecified;
            }
            set {
                this.wholeTokenUsedOnPurchaseValueFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PortfolioSettingsSubtractPurchasePrice {
        
        private int pointSetNumberField;
        
        private bool allowOverdrawnField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PointSetNumber {
            get {
                return this.pointSetNumberField;
            }
            set {
                this.pointSetNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool AllowOverdrawn {
            get {
                return this.allowOverdrawnField;
            }
            set {
                this.allowOverdrawnField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PortfolioSettingsImprovementSettings {
        
        private int minimumImprovementsField;
        
        private int maximumImprovementsField;
        
        private bool clearImprovementsOnSaleField;
        
        private bool reportImprovementValuesField;
        
        public PortfolioSettingsImprovementSettings() {
            this.minimumImprovementsField = 0;
            this.maximumImprovementsField = 9999;
            this.reportImprovementValuesField = true;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int MinimumImprovements {
            get {
                return this.minimumImprovementsField;
            }
            set {
                this.minimumImprovementsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(9999)]
        public int MaximumImprovements {
            get {
                return this.maximumImprovementsField;
            }
            set {
                this.maximumImprovementsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ClearImprovementsOnSale {
            get {
                return this.clearImprovementsOnSaleField;
            }
            set {
                this.clearImprovementsOnSaleField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool ReportImprovementValues {
            get {
                return this.reportImprovementValuesField;
            }
            set {
                this.reportImprovementValuesField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PortfolioSettingsMaxNumberCompaniesAtAnyTime {
        
        private int numberField;
        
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
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PortfolioSettingsPortfolioCompaniesInvestedInMultipliers {
        
        private PortfolioMultipliers portfolioMultipliersField;
        
        /// <remarks/>
        public PortfolioMultipliers PortfolioMultipliers {
            get {
                return this.portfolioMultipliersField;
            }
            set {
                this.portfolioMultipliersField = value;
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
    public partial class PortfolioMultipliers {
        
        private PortfolioMultiplier[] portfolioMultiplierField;
        
        private string descriptionField;
        
        private string labelField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PortfolioMultiplier")]
        public PortfolioMultiplier[] PortfolioMultiplier {
            get {
                return this.portfolioMultiplierField;
            }
            set {
                this.portfolioMultiplierField = value;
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
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Label {
            get {
                return this.labelField;
            }
            set {
                this.labelField = value;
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
    public partial class PortfolioMultiplier {
        
        private int numberField;
        
        private decimal multiplierPercentageField;
        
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
        public decimal MultiplierPercentage {
            get {
                return this.multiplierPercentageField;
            }
            set {
                this.multiplierPercentageField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PortfolioSettingsPortfolioRoleSettings {
        
        private PortfolioSettingsPortfolioRoleSettingsDisallowMultiplePurchasesSamePortfolioRole disallowMultiplePurchasesSamePortfolioRoleField;
        
        private PortfolioMultipliers portfolioMultipliersField;
        
        private string errorPurchaseIncorrectRoleField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public PortfolioSettingsPortfolioRoleSettingsDisallowMultiplePurchasesSamePortfolioRole DisallowMultiplePurchasesSamePortfolioRole {
            get {
                return this.disallowMultiplePurchasesSamePortfolioRoleField;
            }
            set {
                this.disallowMultiplePurchasesSamePortfolioRoleField = value;
            }
        }
        
        /// <remarks/>
        public PortfolioMultipliers PortfolioMultipliers {
            get {
                return this.portfolioMultipliersField;
            }
            set {
                this.portfolioMultipliersField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ErrorPurchaseIncorrectRole {
            get {
                return this.errorPurchaseIncorrectRoleField;
            }
            set {
                this.errorPurchaseIncorrectRoleField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PortfolioSettingsPortfolioRoleSettingsDisallowMultiplePurchasesSamePortfolioRole {
        
        private string errorField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Error {
            get {
                return this.errorField;
            }
            set {
                this.errorField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PortfolioSettingsOwnedByFirstPunchComp {
        
        private int maxNumberCompaniesPerCompField;

        private bool maxNumberCompaniesPerCompFieldSpecified;

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<int> MaxNumberCompaniesPerComp
        {
            get {
                if (!this.MaxNumberCompaniesPerCompForXmlSerialiserSpecified) {
                    return null;
                }
                return this.MaxNumberCompaniesPerCompForXmlSerialiser;
            }
            set {
                if ((value == null)) {
                    this.MaxNumberCompaniesPerCompForXmlSerialiserSpecified = false;
                    return;
                }
                this.MaxNumberCompaniesPerCompForXmlSerialiser = value.Value;
                this.MaxNumberCompaniesPerCompForXmlSerialiserSpecified = true;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("MaxNumberCompaniesPerComp")]
        public int MaxNumberCompaniesPerCompForXmlSerialiser {
            get {
                return this.maxNumberCompaniesPerCompField;
            }
            set {
                this.maxNumberCompaniesPerCompField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaxNumberCompaniesPerCompForXmlSerialiserSpecified {
            get {
                return this.maxNumberCompaniesPerCompFieldSpecified;
            }
            set {
                this.maxNumberCompaniesPerCompFieldSpecified = value;
            }
        }
    }
}
