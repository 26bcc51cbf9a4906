namespace GaldaVio.Data.Replication {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class ReplicationCollection {
        
        private ReplicationRecord[] replicationRecordField;

        private string applicationVersionField;

        [System.Xml.Serialization.XmlElementAttribute("ReplicationRecord")]
        public ReplicationRecord[] ReplicationRecord {
            get {
                return this.replicationRecordField;
            }
            set {
                this.replicationRecordField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ApplicationVersion {
            get {
                return this.applicationVersionField;
            }
            set {
                this.applicationVersionField = value;
            }
        }
    }
}
