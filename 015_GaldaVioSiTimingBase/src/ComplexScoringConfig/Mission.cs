namespace GaldaVio.SiTimingBase.ComplexScoringConfig {
    using System;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class Mission {
        /// <remarks/>
        public Mission() {
            this.allowReattemptMissionsField = true;
            this.exitMissionAlwaysRequiredField = false;
        }

        private MissionPoint[] missionPointField;

        private TimeControl timeControlField;

        private int missionNumberField;

        private bool allowReattemptMissionsField;

        private bool exitMissionAlwaysRequiredField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("MissionPoint")]
        public MissionPoint[] MissionPoint {
            get {
                return this.missionPointField;
            }
            set {
                this.missionPointField = value;
            }
        }

        /// <remarks/>
        public TimeControl TimeControl {
            get {
                return this.timeControlField;
            }
            set {
                this.timeControlField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MissionNumber {
            get {
                return this.missionNumberField;
            }
            set {
                this.missionNumberField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool AllowReattemptMissions {
            get {
                return this.allowReattemptMissionsField;
            }
            set {
                this.allowReattemptMissionsField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool ExitMissionAlwaysRequired {
            get {
                return this.exitMissionAlwaysRequiredField;
            }
            set {
                this.exitMissionAlwaysRequiredField = value;
            }
        }
    }
}
