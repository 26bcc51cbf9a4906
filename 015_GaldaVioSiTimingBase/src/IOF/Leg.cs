namespace GaldaVio.SiTimingBase.IOF {
    using System.Xml.Serialization;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
    public class Leg {
        
        private string nameField;
        
        private Extensions extensionsField;
        
        private string minNumberOfCompetitorsField;
        
        private string maxNumberOfCompetitorsField;
        
        public Leg() {
            this.minNumberOfCompetitorsField = "1";
            this.maxNumberOfCompetitorsField = "1";
        }

        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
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
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
        [System.ComponentModel.DefaultValueAttribute("1")]
        public string minNumberOfCompetitors {
            get {
                return this.minNumberOfCompetitorsField;
            }
            set {
                this.minNumberOfCompetitorsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
        [System.ComponentModel.DefaultValueAttribute("1")]
        public string maxNumberOfCompetitors {
            get {
                return this.maxNumberOfCompetitorsField;
            }
            set {
                this.maxNumberOfCompetitorsField = value;
            }
        }
    }
}
