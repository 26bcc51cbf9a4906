namespace GaldaVio.SiTimingBase.CourseConfig
{
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class CourseConfig
    {
        
        private TimeOptions timeOptionsField;
        
        public TimeOptions TimeOptions
        {
            get
            {
                return this.timeOptionsField;
            }
            set
            {
                this.timeOptionsField = value;
            }
        }
        
        private PointsOptions pointsOptionsField;
        
        public PointsOptions PointsOptions
        {
            get
            {
                return this.pointsOptionsField;
            }
            set
            {
                this.pointsOptionsField = value;
            }
        }
        
        private StageOptions stageOptionsField;
        
        public StageOptions StageOptions
        {
            get
            {
                return this.stageOptionsField;
            }
            set
            {
                this.stageOptionsField = value;
            }
        }
        
        [XmlAttribute(Namespace = "http://www.w3.org/2001/XMLSchema-instance")]
        public string noNamespaceSchemaLocation = "CourseConfig.xsd";
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class TimeOptions
    {
        private bool sortDNFByControlReachedField;

        public TimeOptions()
        {
            this.sortDNFByControlReachedField = false;
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool SortDNFByControlReached
        {
            get
            {
                return this.sortDNFByControlReachedField;
            }
            set
            {
                this.sortDNFByControlReachedField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class PointsOptions
    {
        private PointsDrawResolution drawResolutionField;

        public PointsOptions()
        {
            this.drawResolutionField = PointsDrawResolution.Time;
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(PointsDrawResolution.Time)]
        public PointsDrawResolution DrawResolution
        {
            get
            {
                return this.drawResolutionField;
            }
            set
            {
                this.drawResolutionField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class StageOptions
    {
        private bool resolveDrawsStagesReverseOrderField;

        private bool showJourneyTimeField;

        public StageOptions()
        {
            this.resolveDrawsStagesReverseOrderField = false;
            this.showJourneyTimeField = false;
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool ResolveDrawsStagesReverseOrder
        {
            get
            {
                return this.resolveDrawsStagesReverseOrderField;
            }
            set
            {
                this.resolveDrawsStagesReverseOrderField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool ShowJourneyTime
        {
            get
            {
                return this.showJourneyTimeField;
            }
            set
            {
                this.showJourneyTimeField = value;
            }
        }
    }
}
