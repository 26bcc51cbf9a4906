using System;
using System.Xml.Serialization;

namespace GaldaVio.SiTimingBase.ComplexScoringConfig {
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class PointsToTimePointsPerPenaltyMinute {
        
        private decimal pointsPerPenaltyMinuteField;

        private PointsPerPenaltyIfNegativeType pointsPerPenaltyIfNegativeField;

        public PointsToTimePointsPerPenaltyMinute() {
            this.pointsPerPenaltyIfNegativeField = PointsPerPenaltyIfNegativeType.Penalty;
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal PointsPerPenaltyMinute {
            get {
                return this.pointsPerPenaltyMinuteField;
            }
            set {
                this.pointsPerPenaltyMinuteField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(PointsPerPenaltyIfNegativeType.Penalty)]
        public PointsPerPenaltyIfNegativeType PointsPerPenaltyIfNegative {
            get {
                return this.pointsPerPenaltyIfNegativeField;
            }
            set {
                this.pointsPerPenaltyIfNegativeField = value;
            }
        }
    }
}
