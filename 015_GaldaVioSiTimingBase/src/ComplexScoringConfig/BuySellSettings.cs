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
    public class BuySellSettings {

        private BuySellSettingsPeriod[] periodField;

        private BuySellSettingsItem[] itemField;

        private BuySellSettingsSaleType[] saleTypeField;

        private BuySellSettingsJV[] jvField;

        private int pointsSetNumberField;

        private string manualValueFinalProfitAdjustField;

        public BuySellSettings() {
            this.pointsSetNumberField = 0;
        }

        [System.Xml.Serialization.XmlElementAttribute("Period", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public BuySellSettingsPeriod[] Period {
            get {
                return this.periodField;
            }
            set {
                this.periodField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Item", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public BuySellSettingsItem[] Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("SaleType", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public BuySellSettingsSaleType[] SaleType {
            get {
                return this.saleTypeField;
            }
            set {
                this.saleTypeField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("JV", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public BuySellSettingsJV[] JV {
            get {
                return this.jvField;
            }
            set {
                this.jvField = value;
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
        public string ManualValueFinalProfitAdjust {
            get {
                return this.manualValueFinalProfitAdjustField;
            }
            set {
                this.manualValueFinalProfitAdjustField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class BuySellSettingsPeriod {

        private System.DateTime periodEndField;

        [System.Xml.Serialization.XmlIgnore]
        public System.TimeSpan PeriodEnd
        {
            get { return this.periodEndField.TimeOfDay; }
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

                this.periodEndField = System.DateTime.MinValue + val;

                if (days > 0)
                    throw new System.NotSupportedException("Times > 24hrs not allowed here.");

                if (is_negative)
                    throw new System.NotSupportedException("Negative times not allowed here.");
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("PeriodEnd")]
        public string PeriodEndForXmlSerialiser
        {
            get { return this.periodEndField.TimeOfDay.ToString(); }
            set
            {
                var val = value;

                if (!string.IsNullOrEmpty(val) && val.Contains("+"))     // Also remove timezone info if it's there.
                    val = val.Substring(0, val.IndexOf("+"));

                this.periodEndField = System.DateTime.MinValue + System.TimeSpan.Parse(val);
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class BuySellSettingsItem {

        private BuySellSettingsItemPeriod[] periodField;

        private BuySellSettingsItemDepreciation[] depreciationField;

        private string itemNameField;

        private int maxPurchasesField;

        [System.Xml.Serialization.XmlElementAttribute("Period", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public BuySellSettingsItemPeriod[] Period {
            get {
                return this.periodField;
            }
            set {
                this.periodField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Depreciation", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public BuySellSettingsItemDepreciation[] Depreciation {
            get {
                return this.depreciationField;
            }
            set {
                this.depreciationField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ItemName {
            get {
                return this.itemNameField;
            }
            set {
                this.itemNameField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MaxPurchases {
            get {
                return this.maxPurchasesField;
            }
            set {
                this.maxPurchasesField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class BuySellSettingsItemPeriod {

        private decimal buyValueField;

        private decimal sellValueField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal BuyValue {
            get {
                return this.buyValueField;
            }
            set {
                this.buyValueField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal SellValue {
            get {
                return this.sellValueField;
            }
            set {
                this.sellValueField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class BuySellSettingsItemDepreciation {

        private int periodsField;

        private decimal decreasePercentageField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Periods {
            get {
                return this.periodsField;
            }
            set {
                this.periodsField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal DecreasePercentage {
            get {
                return this.decreasePercentageField;
            }
            set {
                this.decreasePercentageField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class BuySellSettingsSaleType {

        private string nameField;

        private decimal premiumPercentageField;

        private int maxUsesPerPeriodField;

        private bool maxUsesPerPeriodFieldSpecified;

        private int maxQuantityPerPeriodField;

        private bool maxQuantityPerPeriodFieldSpecified;

        private int maxQuantityPerPeriodPerTypeField;

        private bool maxQuantityPerPeriodPerTypeFieldSpecified;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal PremiumPercentage {
            get {
                return this.premiumPercentageField;
            }
            set {
                this.premiumPercentageField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public int? MaxUsesPerPeriod
        {
            get
            {
                if (!this.MaxUsesPerPeriodForXmlSerialiserSpecified)
                    return null;

                return this.MaxUsesPerPeriodForXmlSerialiser;
            }
            set
            {
                if (value == null)
                    this.MaxUsesPerPeriodForXmlSerialiserSpecified = false;
                else
                {
                    this.MaxUsesPerPeriodForXmlSerialiser = value.Value;
                    this.MaxUsesPerPeriodForXmlSerialiserSpecified = true;
                }
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("MaxUsesPerPeriod")]
        public int MaxUsesPerPeriodForXmlSerialiser {
            get {
                return this.maxUsesPerPeriodField;
            }
            set {
                this.maxUsesPerPeriodField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaxUsesPerPeriodForXmlSerialiserSpecified {
            get {
                return this.maxUsesPerPeriodFieldSpecified;
            }
            set {
                this.maxUsesPerPeriodFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public int? MaxQuantityPerPeriod
        {
            get
            {
                if (!this.MaxQuantityPerPeriodForXmlSerialiserSpecified)
                    return null;

                return this.MaxQuantityPerPeriodForXmlSerialiser;
            }
            set
            {
                if (value == null)
                    this.MaxQuantityPerPeriodForXmlSerialiserSpecified = false;
                else
                {
                    this.MaxQuantityPerPeriodForXmlSerialiser = value.Value;
                    this.MaxQuantityPerPeriodForXmlSerialiserSpecified = true;
                }
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("MaxQuantityPerPeriod")]
        public int MaxQuantityPerPeriodForXmlSerialiser {
            get {
                return this.maxQuantityPerPeriodField;
            }
            set {
                this.maxQuantityPerPeriodField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaxQuantityPerPeriodForXmlSerialiserSpecified {
            get {
                return this.maxQuantityPerPeriodFieldSpecified;
            }
            set {
                this.maxQuantityPerPeriodFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public int? MaxQuantityPerPeriodPerType
        {
            get
            {
                if (!this.MaxQuantityPerPeriodPerTypeForXmlSerialiserSpecified)
                    return null;

                return this.MaxQuantityPerPeriodPerTypeForXmlSerialiser;
            }
            set
            {
                if (value == null)
                    this.MaxQuantityPerPeriodPerTypeForXmlSerialiserSpecified = false;
                else
                {
                    this.MaxQuantityPerPeriodPerTypeForXmlSerialiser = value.Value;
                    this.MaxQuantityPerPeriodPerTypeForXmlSerialiserSpecified = true;
                }
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("MaxQuantityPerPeriodPerType")]
        public int MaxQuantityPerPeriodPerTypeForXmlSerialiser {
            get {
                return this.maxQuantityPerPeriodPerTypeField;
            }
            set {
                this.maxQuantityPerPeriodPerTypeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaxQuantityPerPeriodPerTypeForXmlSerialiserSpecified {
            get {
                return this.maxQuantityPerPeriodPerTypeFieldSpecified;
            }
            set {
                this.maxQuantityPerPeriodPerTypeFieldSpecified = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class BuySellSettingsJV {

        private string descriptionField;

        private decimal immediateProfitCostPercentageField;

        private bool immediateProfitCostPercentageFieldSpecified;

        private decimal futureProfitIncreasePercentageField;

        private bool futureProfitIncreasePercentageFieldSpecified;

        private decimal finalProfitChangePercentageField;

        private bool finalProfitChangePercentageFieldSpecified;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public decimal? ImmediateProfitCostPercentage
        {
            get
            {
                if (!this.ImmediateProfitCostPercentageForXmlSerialiserSpecified)
                    return null;

                return this.ImmediateProfitCostPercentageForXmlSerialiser;
            }
            set
            {
                if (value == null)
                    this.ImmediateProfitCostPercentageForXmlSerialiserSpecified = false;
                else
                {
                    this.ImmediateProfitCostPercentageForXmlSerialiser = value.Value;
                    this.ImmediateProfitCostPercentageForXmlSerialiserSpecified = true;
                }
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("ImmediateProfitCostPercentage")]
        public decimal ImmediateProfitCostPercentageForXmlSerialiser {
            get {
                return this.immediateProfitCostPercentageField;
            }
            set {
                this.immediateProfitCostPercentageField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ImmediateProfitCostPercentageForXmlSerialiserSpecified {
            get {
                return this.immediateProfitCostPercentageFieldSpecified;
            }
            set {
                this.immediateProfitCostPercentageFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public decimal? FutureProfitIncreasePercentage
        {
            get
            {
                if (!this.FutureProfitIncreasePercentageForXmlSerialiserSpecified)
                    return null;

                return this.FutureProfitIncreasePercentageForXmlSerialiser;
            }
            set
            {
                if (value == null)
                    this.FutureProfitIncreasePercentageForXmlSerialiserSpecified = false;
                else
                {
                    this.FutureProfitIncreasePercentageForXmlSerialiser = value.Value;
                    this.FutureProfitIncreasePercentageForXmlSerialiserSpecified = true;
                }
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("FutureProfitIncreasePercentage")]
        public decimal FutureProfitIncreasePercentageForXmlSerialiser {
            get {
                return this.futureProfitIncreasePercentageField;
            }
            set {
                this.futureProfitIncreasePercentageField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FutureProfitIncreasePercentageForXmlSerialiserSpecified {
            get {
                return this.futureProfitIncreasePercentageFieldSpecified;
            }
            set {
                this.futureProfitIncreasePercentageFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public decimal? FinalProfitChangePercentage
        {
            get
            {
                if (!this.FinalProfitChangePercentageForXmlSerialiserSpecified)
                    return null;

                return this.FinalProfitChangePercentageForXmlSerialiser;
            }
            set
            {
                if (value == null)
                    this.FinalProfitChangePercentageForXmlSerialiserSpecified = false;
                else
                {
                    this.FinalProfitChangePercentageForXmlSerialiser = value.Value;
                    this.FinalProfitChangePercentageForXmlSerialiserSpecified = true;
                }
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("FinalProfitChangePercentage")]
        public decimal FinalProfitChangePercentageForXmlSerialiser {
            get {
                return this.finalProfitChangePercentageField;
            }
            set {
                this.finalProfitChangePercentageField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FinalProfitChangePercentageForXmlSerialiserSpecified {
            get {
                return this.finalProfitChangePercentageFieldSpecified;
            }
            set {
                this.finalProfitChangePercentageFieldSpecified = value;
            }
        }
    }
}
