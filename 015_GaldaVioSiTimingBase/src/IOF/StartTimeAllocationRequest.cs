namespace GaldaVio.SiTimingBase.IOF {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
    public class StartTimeAllocationRequest {
        
        private Organisation organisationField;
        
        private Person personField;
        
        private StartTimeAllocationRequestType typeField;

        public StartTimeAllocationRequest() {
            this.typeField = StartTimeAllocationRequestType.Normal;
        }

        public Organisation Organisation {
            get {
                return this.organisationField;
            }
            set {
                this.organisationField = value;
            }
        }
        
        public Person Person {
            get {
                return this.personField;
            }
            set {
                this.personField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(StartTimeAllocationRequestType.Normal)]
        public StartTimeAllocationRequestType type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
    }
}
