using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Diagnostics;
using GaldaVio.Constants;

namespace GaldaVio.SiTimingBase.IOF
{
    [GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
    public class Person {
        
        private Id[] idField;
        
        private PersonName nameField;
        
        private System.DateTime birthDateField;
        
        private bool birthDateFieldSpecified;
        
        private Country nationalityField;
        
        private Address[] addressField;
        
        private Contact[] contactField;
        
        private Extensions extensionsField;
        
        private PersonSex sexField;
        
        private bool sexFieldSpecified;
        
        private System.DateTime modifyTimeField;
        
        private bool modifyTimeFieldSpecified;
        
        [XmlElementAttribute("Id")]
        public Id[] Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        public PersonName Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        [XmlIgnoreAttribute()]
        public GaldaVio.Constants.Date? BirthDate {
            get {
                if ((this.birthDateFieldSpecified == false)) {
                    return new System.Nullable<GaldaVio.Constants.Date>();
                }
                return new GaldaVio.Constants.Date(this.birthDateField);
            }
            set {
                this.birthDateFieldSpecified = value.HasValue;
                if (value.HasValue) {
                    this.birthDateField = value.Value.ToDateTime();
                }
            }
        }

        [XmlElementAttribute("BirthDate")]
        public string BirthDateForXmlSerialiser {
            get {
                if (!this.birthDateFieldSpecified) {
                    return null;
                }
                return this.birthDateField.Year.ToString("0000") + "-" + this.birthDateField.Month.ToString("00") + "-" + this.birthDateField.Day.ToString("00");
            }
            set {
                this.birthDateFieldSpecified = !string.IsNullOrEmpty(value);
                if (!string.IsNullOrEmpty(value)) {
                    this.birthDateField = new System.DateTime(int.Parse(value.Substring(0,4)), int.Parse(value.Substring(5, 2)), int.Parse(value.Substring(8, 2)));
                }
            }
        }
        
        public Country Nationality {
            get {
                return this.nationalityField;
            }
            set {
                this.nationalityField = value;
            }
        }
        
        [XmlElementAttribute("Address")]
        public Address[] Address {
            get {
                return this.addressField;
            }
            set {
                this.addressField = value;
            }
        }
        
        [XmlElementAttribute("Contact")]
        public Contact[] Contact {
            get {
                return this.contactField;
            }
            set {
                this.contactField = value;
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
        
        [XmlIgnoreAttribute()]
        public PersonSex? sex {
            get {
                if ((this.sexFieldSpecified == false)) {
                    return new System.Nullable<PersonSex>();
                }
                return new System.Nullable<PersonSex>(this.sexForXmlSerialiser);
            }
            set {
                if ((value.HasValue == false)) {
                    this.sexForXmlSerialiserSpecified = false;
                    return;
                }
                this.sexForXmlSerialiser = value.Value;
                this.sexForXmlSerialiserSpecified = true;
            }
        }
        
        [XmlAttributeAttribute("sex")]
        public PersonSex sexForXmlSerialiser {
            get {
                return this.sexField;
            }
            set {
                this.sexField = value;
            }
        }
        
        [XmlIgnoreAttribute()]
        public bool sexForXmlSerialiserSpecified {
            get {
                return this.sexFieldSpecified;
            }
            set {
                this.sexFieldSpecified = value;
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
