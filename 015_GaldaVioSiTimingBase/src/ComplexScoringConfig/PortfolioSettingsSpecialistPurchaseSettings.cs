namespace GaldaVio.SiTimingBase.ComplexScoringConfig {
    using System;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PortfolioSettingsSpecialistPurchaseSettings {
        /// <remarks/>
        public PortfolioSettingsSpecialistPurchaseSettings() {
            this.allowMultiplePurchasesSamePortfolioRoleField = false;
        }

        private PortfolioMultipliers portfolioMultipliersField;

        private bool allowMultiplePurchasesSamePortfolioRoleField;

        private string errorMultiplePurchasesField;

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
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool AllowMultiplePurchasesSamePortfolioRole {
            get {
                return this.allowMultiplePurchasesSamePortfolioRoleField;
            }
            set {
                this.allowMultiplePurchasesSamePortfolioRoleField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ErrorMultiplePurchases {
            get {
                return this.errorMultiplePurchasesField;
            }
            set {
                this.errorMultiplePurchasesField = value;
            }
        }
    }
}
