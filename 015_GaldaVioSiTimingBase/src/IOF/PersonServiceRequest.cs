namespace GaldaVio.SiTimingBase.IOF {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    
    
    [GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
    public class PersonServiceRequest {
        
        private Person personField;
        
        private ServiceRequest[] serviceRequestField;
        
        public Person Person {
            get {
                return this.personField;
            }
            set {
                this.personField = value;
            }
        }
        
        [XmlElementAttribute("ServiceRequest")]
        public ServiceRequest[] ServiceRequest {
            get {
                return this.serviceRequestField;
            }
            set {
                this.serviceRequestField = value;
            }
        }
    }
}
