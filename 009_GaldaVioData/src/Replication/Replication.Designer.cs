#pragma warning disable 1591

namespace GaldaVio.Data.Replication {
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class ReplicationRecord {
        
        private ReplicationField[] replicationFieldField;
        
        private ReplicationRecord[] replicationRecord1Field;
        
        private string tableNameField;
        
        private string idField;
        
        private ReplicationType typeField;
        
        private bool dontRecalculateFieldsField;
        
        private bool dontActionRecalculationsField;
        
        private string actionField;
        
        public ReplicationRecord() {
            this.dontRecalculateFieldsField = false;
            this.dontActionRecalculationsField = false;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ReplicationField")]
        public ReplicationField[] ReplicationField {
            get {
                return this.replicationFieldField;
            }
            set {
                this.replicationFieldField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ReplicationRecord")]
        public ReplicationRecord[] ReplicationRecord1 {
            get {
                return this.replicationRecord1Field;
            }
            set {
                this.replicationRecord1Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TableName {
            get {
                return this.tableNameField;
            }
            set {
                this.tableNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ReplicationType Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool DontRecalculateFields {
            get {
                return this.dontRecalculateFieldsField;
            }
            set {
                this.dontRecalculateFieldsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool DontActionRecalculations {
            get {
                return this.dontActionRecalculationsField;
            }
            set {
                this.dontActionRecalculationsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Action {
            get {
                return this.actionField;
            }
            set {
                this.actionField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class ReplicationField {
        
        private string nameField;
        
        private string valueField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class ReplicationQueueMessage {
        
        private ReplicationCollection replicationCollectionField;
        
        private string idField;
        
        private string sourceDatabaseIDField;
        
        private string sourceCreatedField;
        
        private int queueOrderField;
        
        /// <remarks/>
        public ReplicationCollection ReplicationCollection {
            get {
                return this.replicationCollectionField;
            }
            set {
                this.replicationCollectionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SourceDatabaseID {
            get {
                return this.sourceDatabaseIDField;
            }
            set {
                this.sourceDatabaseIDField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SourceCreated {
            get {
                return this.sourceCreatedField;
            }
            set {
                this.sourceCreatedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int QueueOrder {
            get {
                return this.queueOrderField;
            }
            set {
                this.queueOrderField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    public enum ReplicationType {
        
        /// <remarks/>
        Insert,
        
        /// <remarks/>
        Modify,
        
        /// <remarks/>
        Delete,
        
        /// <remarks/>
        Context,
    }
}

#pragma warning restore 1591
