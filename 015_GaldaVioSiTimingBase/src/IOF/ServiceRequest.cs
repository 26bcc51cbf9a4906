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
    public class ServiceRequest {
        
        private Id idField;
        
        private Service serviceField;
        
        private double requestedQuantityField;
        
        private double deliveredQuantityField;

        private bool deliveredQuantityFieldSpecified;
        
        private string commentField;
        
        private AssignedFee[] assignedFeeField;
        
        private Extensions extensionsField;
        
        private System.DateTime modifyTimeField;
        
        private bool modifyTimeFieldSpecified;
        
        public Id Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        public Service Service {
            get {
                return this.serviceField;
            }
            set {
                this.serviceField = value;
            }
        }
        
        public double RequestedQuantity {
            get {
                return this.requestedQuantityField;
            }
            set {
                this.requestedQuantityField = value;
            }
        }

        [XmlIgnoreAttribute()]
        public System.Nullable<double> DeliveredQuantity
        {
            get
            {
                if ((this.DeliveredQuantityForXmlSerialiserSpecified == false))
                {
                    return new System.Nullable<double>();
                }
                return new System.Nullable<double>(this.DeliveredQuantityForXmlSerialiser);
            }
            set
            {
                if ((value.HasValue == false))
                {
                    this.DeliveredQuantityForXmlSerialiserSpecified = false;
                    return;
                }
                this.DeliveredQuantityForXmlSerialiser = ((double)(value.Value));
                this.DeliveredQuantityForXmlSerialiserSpecified = true;
            }
        }

        [XmlElementAttribute("DeliveredQuantity")]
        public double DeliveredQuantityForXmlSerialiser
        {
            get
            {
                return this.deliveredQuantityField;
            }
            set
            {
                this.deliveredQuantityField = value;
            }
        }

        [XmlIgnoreAttribute()]
        public bool DeliveredQuantityForXmlSerialiserSpecified
        {
            get
            {
                return this.deliveredQuantityFieldSpecified;
            }
            set
            {
                this.deliveredQuantityFieldSpecified = value;
            }
        }
        
        public string Comment {
            get {
                return this.commentField;
            }
            set {
                this.commentField = value;
            }
        }
        
        [XmlElementAttribute("AssignedFee")]
        public AssignedFee[] AssignedFee {
            get {
                return this.assignedFeeField;
            }
            set {
                this.assignedFeeField = value;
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
