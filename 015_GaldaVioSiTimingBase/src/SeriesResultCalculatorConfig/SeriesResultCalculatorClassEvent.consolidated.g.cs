namespace GaldaVio.SiTimingBase.SeriesResultCalculatorConfig {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class SeriesResultCalculatorClassEvent {
        
        private SeriesResultCalculatorScoreMethod seriesResultCalculatorScoreMethodField;
        
        private SeriesResultCalculatorClassEventCourseClass[] courseClassField;
        
        private int eventNumberField;
        
        private bool includeEventField;
        
        private string classNameField;
        
        private bool compulsoryEventField;
        
        private bool eventMustCountField;

        public SeriesResultCalculatorClassEvent() {
            this.includeEventField = true;
            this.compulsoryEventField = false;
            this.eventMustCountField = false;
        }
        
        /// <remarks/>
        public SeriesResultCalculatorScoreMethod SeriesResultCalculatorScoreMethod {
            get {
                return this.seriesResultCalculatorScoreMethodField;
            }
            set {
                this.seriesResultCalculatorScoreMethodField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("CourseClass")]
        public SeriesResultCalculatorClassEventCourseClass[] CourseClass {
            get {
                return this.courseClassField;
            }
            set {
                this.courseClassField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int EventNumber {
            get {
                return this.eventNumberField;
            }
            set {
                this.eventNumberField = value;
            }
        }

        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(true)]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool IncludeEvent {
            get {
                return this.includeEventField;
            }
            set {
                this.includeEventField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ClassName {
            get {
                if ((string.IsNullOrEmpty(this.classNameField))) {
                    return string.Empty;
                }
                else {
                    return this.classNameField;
                }
            }
            set {
                if ((string.IsNullOrEmpty(value))) {
                    this.classNameField = null;
                }
                else {
                    this.classNameField = value;
                }
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(false)]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool CompulsoryEvent {
            get {
                return this.compulsoryEventField;
            }
            set {
                this.compulsoryEventField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(false)]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool EventMustCount {
            get {
                return this.eventMustCountField;
            }
            set {
                this.eventMustCountField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SeriesResultCalculatorClassEventCourseClass {
        
        private string nameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                if ((string.IsNullOrEmpty(this.nameField))) {
                    return string.Empty;
                }
                else {
                    return this.nameField;
                }
            }
            set {
                if ((string.IsNullOrEmpty(value))) {
                    this.nameField = null;
                }
                else {
                    this.nameField = value;
                }
            }
        }
    }
}
