using System;
using System.Xml.Serialization;

namespace GaldaVio.SiTimingBase.ComplexScoringConfig {
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class WaterLevelSettingsReservoirWaterInflowValue {
        
        private int minutesField;

        private int increaseWaterField;

        [System.Xml.Serialization.XmlAttributeAttribute]
        public int Minutes {
            get {
                return this.minutesField;
            }
            set {
                this.minutesField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int IncreaseWater {
            get {
                return this.increaseWaterField;
            }
            set {
                this.increaseWaterField = value;
            }
        }
    }
}
