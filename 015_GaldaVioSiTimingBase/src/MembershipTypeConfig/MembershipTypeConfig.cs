using System;
using System.Xml.Serialization;

#pragma warning disable 1591

namespace GaldaVio.SiTimingBase.MembershipTypeConfig
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class MembershipTypeConfigs {
        
        private MembershipTypeConfig[] membershipTypeConfigField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("MembershipTypeConfig")]
        public MembershipTypeConfig[] MembershipTypeConfig {
            get {
                return this.membershipTypeConfigField;
            }
            set {
                this.membershipTypeConfigField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class MembershipTypeConfig {
        
        private MembershipTypeConfigLevels levelsField;
        
        private string nameField;
        
        private string formatField;
        
        private RequiredField membershipNumberRequiredField;

        private string iofXmlTypeField;

        [System.Xml.Serialization.XmlAttributeAttribute(Namespace="http://www.w3.org/2001/XMLSchema-instance")]
        public string noNamespaceSchemaLocation = "MembershipTypeConfig.xsd";

        public MembershipTypeConfig() {
            this.membershipNumberRequiredField = RequiredField.BlankOK;
        }
        
        /// <remarks/>
        public MembershipTypeConfigLevels Levels {
            get {
                return this.levelsField;
            }
            set {
                this.levelsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                if (String.IsNullOrEmpty(this.nameField)) {
                    return string.Empty;
                }
                return this.nameField;
            }
            set {
                if (String.IsNullOrEmpty(value)) {
                    this.nameField = null;
                } else {
                    this.nameField = value;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Format {
            get {
                if (String.IsNullOrEmpty(this.formatField)) {
                    return string.Empty;
                }
                return this.formatField;
            }
            set {
                if (String.IsNullOrEmpty(value)) {
                    this.formatField = null;
                } else {
                    this.formatField = value;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(RequiredField.BlankOK)]
        public RequiredField MembershipNumberRequired {
            get {
                return this.membershipNumberRequiredField;
            }
            set {
                this.membershipNumberRequiredField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string IofXmlType {
            get {
                if (String.IsNullOrEmpty(this.iofXmlTypeField)) {
                    return string.Empty;
                }
                return this.iofXmlTypeField;
            }
            set {
                if (String.IsNullOrEmpty(value)) {
                    this.iofXmlTypeField = null;
                } else {
                    this.iofXmlTypeField = value;
                }
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public partial class MembershipTypeConfigLevels {
        
        private MembershipLevel[] membershipLevelField;
        
        private string separatorField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("MembershipLevel")]
        public MembershipLevel[] MembershipLevel {
            get {
                return this.membershipLevelField;
            }
            set {
                this.membershipLevelField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Separator {
            get {
                if (String.IsNullOrEmpty(this.separatorField)) {
                    return string.Empty;
                }
                return this.separatorField;
            }
            set {
                if (String.IsNullOrEmpty(value)) {
                    this.separatorField = null;
                } else {
                    this.separatorField = value;
                }
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class MembershipLevel {
        
        private string levelCodeField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LevelCode {
            get {
                if (String.IsNullOrEmpty(this.levelCodeField)) {
                    return string.Empty;
                }
                return this.levelCodeField;
            }
            set {
                if (String.IsNullOrEmpty(value)) {
                    this.levelCodeField = null;
                } else {
                    this.levelCodeField = value;
                }
            }
        }
    }
}

#pragma warning restore 1591
