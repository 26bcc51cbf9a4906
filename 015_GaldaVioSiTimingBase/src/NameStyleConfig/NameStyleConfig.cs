using System;
using System.Xml.Serialization;

namespace GaldaVio.SiTimingBase.NameStyleConfig {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class NameStyleConfig {
        
        private NameStyleConfigUseCompetitorNames useCompetitorNamesField;

        private string autoConvertedFromField;

        [System.Xml.Serialization.XmlAttributeAttribute(Namespace="http://www.w3.org/2001/XMLSchema-instance")]
        public string noNamespaceSchemaLocation = "NameStyleConfig.xsd";
        
        public NameStyleConfigUseCompetitorNames UseCompetitorNames {
            get {
                return this.useCompetitorNamesField;
            }
            set {
                this.useCompetitorNamesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AutoConvertedFrom {
            get {
                return this.autoConvertedFromField;
            }
            set {
                this.autoConvertedFromField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class NameStyleConfigUseCompetitorNames {
        
        private CompetitorNameStyle competitorNameStyleField;

        private EntryNameStyle[] entryNameStyleField;
        
        public CompetitorNameStyle CompetitorNameStyle {
            get {
                return this.competitorNameStyleField;
            }
            set {
                this.competitorNameStyleField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("EntryNameStyle")]
        public EntryNameStyle[] EntryNameStyle {
            get {
                return this.entryNameStyleField;
            }
            set {
                this.entryNameStyleField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class CompetitorNameStyle {
        
        private CompetitorNameStyleForename forenameField;

        private CompetitorNameStyleSurname surnameField;

        private bool surnameFirstField;

        private string separatorField;
        
        public CompetitorNameStyleForename Forename {
            get {
                return this.forenameField;
            }
            set {
                this.forenameField = value;
            }
        }
        
        public CompetitorNameStyleSurname Surname {
            get {
                return this.surnameField;
            }
            set {
                this.surnameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool SurnameFirst {
            get {
                return this.surnameFirstField;
            }
            set {
                this.surnameFirstField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Separator {
            get {
                return this.separatorField;
            }
            set {
                this.separatorField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class CompetitorNameStyleForename : ICompetitorNamePart  {
        
        private bool capsLockField;

        private bool initialOnlyField;

        public CompetitorNameStyleForename() {
            this.capsLockField = false;
            this.initialOnlyField = false;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool CapsLock {
            get {
                return this.capsLockField;
            }
            set {
                this.capsLockField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool InitialOnly {
            get {
                return this.initialOnlyField;
            }
            set {
                this.initialOnlyField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class CompetitorNameStyleSurname: ICompetitorNamePart  {
        
        private bool capsLockField;

        private bool initialOnlyField;

        public CompetitorNameStyleSurname() {
            this.capsLockField = false;
            this.initialOnlyField = false;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool CapsLock {
            get {
                return this.capsLockField;
            }
            set {
                this.capsLockField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool InitialOnly {
            get {
                return this.initialOnlyField;
            }
            set {
                this.initialOnlyField = value;
            }
        }
    }
 
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class EntryNameStyle {

        private int numberCompetitorsField;

        private bool numberCompetitorsFieldSpecified;

        private EntryNameStyleType typeField;

        private string separatorField;

        private bool showCompetitorNamesResultsField;

        public EntryNameStyle() {
            this.showCompetitorNamesResultsField = true;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public Nullable<int> NumberCompetitors {
            get {
                if ((this.NumberCompetitorsForXmlSerialiserSpecified == false)) {
                    return new Nullable<int>();
                }
                return this.NumberCompetitorsForXmlSerialiser;
            }
            set {
                if ((value.HasValue == false)) {
                    this.NumberCompetitorsForXmlSerialiserSpecified = false;
                }
                else {
                    this.NumberCompetitorsForXmlSerialiser = value.Value;
                    this.NumberCompetitorsForXmlSerialiserSpecified = true;
                }
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("NumberCompetitors")]
        public int NumberCompetitorsForXmlSerialiser {
            get {
                return this.numberCompetitorsField;
            }
            set {
                this.numberCompetitorsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NumberCompetitorsForXmlSerialiserSpecified {
            get {
                return this.numberCompetitorsFieldSpecified;
            }
            set {
                this.numberCompetitorsFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public EntryNameStyleType Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Separator {
            get {
                return this.separatorField;
            }
            set {
                this.separatorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool ShowCompetitorNamesResults {
            get {
                return this.showCompetitorNamesResultsField;
            }
            set {
                this.showCompetitorNamesResultsField = value;
            }
        }
    }
}
