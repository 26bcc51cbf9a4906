namespace GaldaVio.SiTimingBase.IOF {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
    public class EntryReceiver {
        
        private Address[] addressField;
        
        private Contact[] contactField;
        
        [System.Xml.Serialization.XmlElementAttribute("Address")]
        public Address[] Address {
            get {
                return this.addressField;
            }
            set {
                this.addressField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Contact")]
        public Contact[] Contact {
            get {
                return this.contactField;
            }
            set {
                this.contactField = value;
            }
        }
    }
}
