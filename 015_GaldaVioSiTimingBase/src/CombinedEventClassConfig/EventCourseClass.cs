namespace GaldaVio.SiTimingBase.CombinedEventClassConfig {
    using System;
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class EventCourseClass {

        private string nameField;
        private bool includeEventField;

        private bool excludeIfNotCompetedField;

        private bool showPositionImprovementFromField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool IncludeEvent {
            get {
                return includeEventField;
            }
            set {
                includeEventField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool ExcludeIfNotCompeted {
            get {
                return excludeIfNotCompetedField;
            }
            set {
                excludeIfNotCompetedField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool ShowPositionImprovementFrom {
            get {
                return this.showPositionImprovementFromField;
            }
            set {
                this.showPositionImprovementFromField = value;
            }
        }

        public EventCourseClass() {
            this.includeEventField = true;
            this.excludeIfNotCompetedField = false;
            this.showPositionImprovementFromField = false;
        }
    }
}
