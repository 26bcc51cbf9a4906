namespace GaldaVio.SiTimingBase.RelayClassConfig {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class RelayLapConfig {
        
        private int lapNumberField;
        
        private int membersPerLapField;
        
        private bool changeoverFirstFinisherField;
        
        public RelayLapConfig() {
            this.changeoverFirstFinisherField = false;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int LapNumber {
            get {
                return this.lapNumberField;
            }
            set {
                this.lapNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MembersPerLap {
            get {
                return this.membersPerLapField;
            }
            set {
                this.membersPerLapField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool ChangeoverFirstFinisher {
            get {
                return this.changeoverFirstFinisherField;
            }
            set {
                this.changeoverFirstFinisherField = value;
            }
        }
    }
}
