using System.Xml.Serialization;

namespace GaldaVio.SiTimingBase.CourseControlConfig {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class CourseControlETA {
        
        private double factoredDistanceKmField;
        
        private double stdDevMinKmField;
        
        private double fastSpeedMinKmField;
        
        private double slowSpeedMinKmField;
        
        private double fastStdDevMinKmField;
        
        private double slowStdDevMinKmField;
        
        private double minimumMinKmField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double FactoredDistanceKm {
            get {
                return this.factoredDistanceKmField;
            }
            set {
                this.factoredDistanceKmField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double StdDevMinKm {
            get {
                return this.stdDevMinKmField;
            }
            set {
                this.stdDevMinKmField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double FastSpeedMinKm {
            get {
                return this.fastSpeedMinKmField;
            }
            set {
                this.fastSpeedMinKmField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double SlowSpeedMinKm {
            get {
                return this.slowSpeedMinKmField;
            }
            set {
                this.slowSpeedMinKmField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double FastStdDevMinKm {
            get {
                return this.fastStdDevMinKmField;
            }
            set {
                this.fastStdDevMinKmField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double SlowStdDevMinKm {
            get {
                return this.slowStdDevMinKmField;
            }
            set {
                this.slowStdDevMinKmField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double MinimumMinKm {
            get {
                return this.minimumMinKmField;
            }
            set {
                this.minimumMinKmField = value;
            }
        }
    }
}
