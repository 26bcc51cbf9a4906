using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Diagnostics;

namespace GaldaVio.SiTimingBase.IOF
{
    [GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
    public class Fee {
        
        private Id idField;
        
        private LanguageString[] nameField;
        
        private Amount amountField;
        
        private Amount taxableAmountField;
        
        private double percentageField;

        private bool percentageFieldSpecified;
        
        private double taxablePercentageField;

        private bool taxablePercentageFieldSpecified;
        
        private System.DateTime validFromTimeField;

        private bool validFromTimeFieldSpecified;
        
        private System.DateTime validToTimeField;

        private bool validToTimeFieldSpecified;
        
        private System.DateTime fromDateOfBirthField;

        private bool fromDateOfBirthFieldSpecified;
        
        private System.DateTime toDateOfBirthField;

        private bool toDateOfBirthFieldSpecified;
        
        private Extensions extensionsField;
        
        private FeeType typeField;
        
        private System.DateTime modifyTimeField;
        
        private bool modifyTimeFieldSpecified;
        
        public Fee() {
            this.typeField = FeeType.Normal;
        }
        
        public Id Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        [XmlElementAttribute("Name")]
        public LanguageString[] Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        public Amount Amount {
            get {
                return this.amountField;
            }
            set {
                this.amountField = value;
            }
        }
        
        public Amount TaxableAmount {
            get {
                return this.taxableAmountField;
            }
            set {
                this.taxableAmountField = value;
            }
        }

        [XmlIgnoreAttribute()]
        public System.Nullable<double> Percentage
        {
            get
            {
                if ((this.PercentageForXmlSerialiserSpecified == false))
                {
                    return new System.Nullable<double>();
                }
                return new System.Nullable<double>(this.PercentageForXmlSerialiser);
            }
            set
            {
                if ((value.HasValue == false))
                {
                    this.PercentageForXmlSerialiserSpecified = false;
                    return;
                }
                this.PercentageForXmlSerialiser = ((double)(value.Value));
                this.PercentageForXmlSerialiserSpecified = true;
            }
        }

        [XmlElementAttribute("Percentage")]
        public double PercentageForXmlSerialiser
        {
            get
            {
                return this.percentageField;
            }
            set
            {
                this.percentageField = value;
            }
        }

        [XmlIgnoreAttribute()]
        public bool PercentageForXmlSerialiserSpecified
        {
            get
            {
                return this.percentageFieldSpecified;
            }
            set
            {
                this.percentageFieldSpecified = value;
            }
        }
        
        [XmlIgnoreAttribute()]
        public System.Nullable<double> TaxablePercentage
        {
            get
            {
                if ((this.TaxablePercentageForXmlSerialiserSpecified == false))
                {
                    return new System.Nullable<double>();
                }
                return new System.Nullable<double>(this.TaxablePercentageForXmlSerialiser);
            }
            set
            {
                if ((value.HasValue == false))
                {
                    this.TaxablePercentageForXmlSerialiserSpecified = false;
                    return;
                }
                this.TaxablePercentageForXmlSerialiser = ((double)(value.Value));
                this.TaxablePercentageForXmlSerialiserSpecified = true;
            }
        }

        [XmlElementAttribute("TaxablePercentage")]
        public double TaxablePercentageForXmlSerialiser
        {
            get
            {
                return this.taxablePercentageField;
            }
            set
            {
                this.taxablePercentageField = value;
            }
        }

        [XmlIgnoreAttribute()]
        public bool TaxablePercentageForXmlSerialiserSpecified
        {
            get
            {
                return this.taxablePercentageFieldSpecified;
            }
            set
            {
                this.taxablePercentageFieldSpecified = value;
            }
        }

        [XmlIgnoreAttribute()]
        public System.Nullable<System.DateTime> ValidFromTime
        {
            get
            {
                if ((this.ValidFromTimeForXmlSerialiserSpecified == false))
                {
                    return new System.Nullable<System.DateTime>();
                }
                return new System.Nullable<System.DateTime>(this.ValidFromTimeForXmlSerialiser);
            }
            set
            {
                if ((value.HasValue == false))
                {
                    this.ValidFromTimeForXmlSerialiserSpecified = false;
                    return;
                }
                this.ValidFromTimeForXmlSerialiser = value.Value;
                this.ValidFromTimeForXmlSerialiserSpecified = true;
            }
        }

        [XmlElementAttribute("ValidFromTime")]
        public System.DateTime ValidFromTimeForXmlSerialiser
        {
            get
            {
                return this.validFromTimeField;
            }
            set
            {
                this.validFromTimeField = value;
            }
        }

        [XmlIgnoreAttribute()]
        public bool ValidFromTimeForXmlSerialiserSpecified
        {
            get
            {
                return this.validFromTimeFieldSpecified;
            }
            set
            {
                this.validFromTimeFieldSpecified = value;
            }
        }

        [XmlIgnoreAttribute()]
        public System.Nullable<System.DateTime> ValidToTime
        {
            get
            {
                if ((this.ValidToTimeForXmlSerialiserSpecified == false))
                {
                    return new System.Nullable<System.DateTime>();
                }
                return new System.Nullable<System.DateTime>(this.ValidToTimeForXmlSerialiser);
            }
            set
            {
                if ((value.HasValue == false))
                {
                    this.ValidToTimeForXmlSerialiserSpecified = false;
                    return;
                }
                this.ValidToTimeForXmlSerialiser = value.Value;
                this.ValidToTimeForXmlSerialiserSpecified = true;
            }
        }

        [XmlElementAttribute("ValidToTime")]
        public System.DateTime ValidToTimeForXmlSerialiser
        {
            get
            {
                return this.validToTimeField;
            }
            set
            {
                this.validToTimeField = value;
            }
        }

        [XmlIgnoreAttribute()]
        public bool ValidToTimeForXmlSerialiserSpecified
        {
            get
            {
                return this.validToTimeFieldSpecified;
            }
            set
            {
                this.validToTimeFieldSpecified = value;
            }
        }
        
        [XmlIgnoreAttribute()]
        public GaldaVio.Constants.Date? FromDateOfBirth {
            get {
                if ((this.fromDateOfBirthFieldSpecified == false)) {
                    return new System.Nullable<GaldaVio.Constants.Date>();
                }
                return new GaldaVio.Constants.Date(this.fromDateOfBirthField);
            }
            set {
                this.fromDateOfBirthFieldSpecified = value.HasValue;
                if (value.HasValue) {
                    this.fromDateOfBirthField = value.Value.ToDateTime();
                }
            }
        }

        [XmlElementAttribute("FromDateOfBirth")]
        public string FromDateOfBirthForXmlSerialiser {
            get {
                if (!this.fromDateOfBirthFieldSpecified) {
                    return null;
                }
                return this.fromDateOfBirthField.Year.ToString("0000") + "-" + this.fromDateOfBirthField.Month.ToString("00") + "-" + this.fromDateOfBirthField.Day.ToString("00");
            }
            set {
                this.fromDateOfBirthFieldSpecified = !string.IsNullOrEmpty(value);
                if (!string.IsNullOrEmpty(value)) {
                    this.fromDateOfBirthField = new System.DateTime(int.Parse(value.Substring(0, 4)), int.Parse(value.Substring(5, 2)), int.Parse(value.Substring(8, 2)));
                }
            }
        }
        
        [XmlIgnoreAttribute()]
        public GaldaVio.Constants.Date? ToDateOfBirth {
            get {
                if ((this.toDateOfBirthFieldSpecified == false)) {
                    return new System.Nullable<GaldaVio.Constants.Date>();
                }
                return new GaldaVio.Constants.Date(this.toDateOfBirthField);
            }
            set {
                this.toDateOfBirthFieldSpecified = value.HasValue;
                if (value.HasValue) {
                    this.toDateOfBirthField = value.Value.ToDateTime();
                }
            }
        }

        [XmlElementAttribute("ToDateOfBirth")]
        public string ToDateOfBirthForXmlSerialiser {
            get {
                if (!this.toDateOfBirthFieldSpecified) {
                    return null;
                }
                return this.toDateOfBirthField.Year.ToString("0000") + "-" + this.toDateOfBirthField.Month.ToString("00") + "-" + this.toDateOfBirthField.Day.ToString("00");
            }
            set {
                this.toDateOfBirthFieldSpecified = !string.IsNullOrEmpty(value);
                if (!string.IsNullOrEmpty(value)) {
                    this.toDateOfBirthField = new System.DateTime(int.Parse(value.Substring(0, 4)), int.Parse(value.Substring(5, 2)), int.Parse(value.Substring(8, 2)));
                }
            }
        }
        
        public Extensions Extensions {
            get {
                return this.extensionsField;
            }
            set {
                this.extensionsField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(FeeType.Normal)]
        [XmlAttributeAttribute()]
        public FeeType type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        [XmlIgnoreAttribute()]
        public System.Nullable<System.DateTime> modifyTime {
            get {
                if ((this.modifyTimeFieldSpecified == false)) {
                    return new System.Nullable<System.DateTime>();
                }
                return new System.Nullable<System.DateTime>(this.modifyTimeForXmlSerialiser);
            }
            set {
                if ((value.HasValue == false)) {
                    this.modifyTimeForXmlSerialiserSpecified = false;
                    return;
                }
                this.modifyTimeForXmlSerialiser = value.Value;
                this.modifyTimeForXmlSerialiserSpecified = true;
            }
        }
        
        [XmlAttributeAttribute("modifyTime")]
        public System.DateTime modifyTimeForXmlSerialiser {
            get {
                return this.modifyTimeField;
            }
            set {
                this.modifyTimeField = value;
            }
        }
        
        [XmlIgnoreAttribute()]
        public bool modifyTimeForXmlSerialiserSpecified {
            get {
                return this.modifyTimeFieldSpecified;
            }
            set {
                this.modifyTimeFieldSpecified = value;
            }
        }
    }
}
