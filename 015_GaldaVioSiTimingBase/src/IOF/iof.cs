namespace GaldaVio.SiTimingBase.IOF {
    using System.Xml.Serialization;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SimpleRaceCourse))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
    public class SimpleCourse {
        private Id idField;
        private string nameField;
        private string courseFamilyField;
        private double lengthField;
        private bool lengthFieldSpecified;
        private double climbField;
        private bool climbFieldSpecified;
        private string numberOfControlsField;
        
        public Id Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        public string CourseFamily {
            get {
                return this.courseFamilyField;
            }
            set {
                this.courseFamilyField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public double? Length
        {
            get
            {
                if (this.LengthForXmlSerialiserSpecified)
                {
                    return this.lengthField;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (value == null)
                {
                    this.LengthForXmlSerialiserSpecified = false;
                }
                else
                {
                    this.lengthField = value.Value;
                    this.LengthForXmlSerialiserSpecified = true;
                }
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Length")]
        public double LengthForXmlSerialiser {
            get {
                return this.lengthField;
            }
            set {
                this.lengthField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LengthForXmlSerialiserSpecified {
            get {
                return this.lengthFieldSpecified;
            }
            set {
                this.lengthFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public double? Climb
        {
            get
            {
                if (this.ClimbForXmlSerialiserSpecified)
                {
                    return this.climbField;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (value == null)
                {
                    this.ClimbForXmlSerialiserSpecified = false;
                }
                else
                {
                    this.climbField = value.Value;
                    this.ClimbForXmlSerialiserSpecified = true;
                }
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Climb")]
        public double ClimbForXmlSerialiser {
            get {
                return this.climbField;
            }
            set {
                this.climbField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ClimbForXmlSerialiserSpecified {
            get {
                return this.climbFieldSpecified;
            }
            set {
                this.climbFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
        public string NumberOfControls {
            get {
                return this.numberOfControlsField;
            }
            set {
                this.numberOfControlsField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
    public class SimpleRaceCourse : SimpleCourse {
        private string raceNumberField;
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
        public string raceNumber {
            get {
                return this.raceNumberField;
            }
            set {
                this.raceNumberField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
    public class SplitTime {
        private string controlCodeField;
        private double timeField;
        private bool timeFieldSpecified;
        private Extensions extensionsField;
        private SplitTimeStatus statusField;
        
        public SplitTime() {
            this.statusField = SplitTimeStatus.OK;
        }
        
        public string ControlCode {
            get {
                return this.controlCodeField;
            }
            set {
                this.controlCodeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public double? Time
        {
            get
            {
                if (this.TimeForXmlSerialiserSpecified)
                {
                    return this.timeField;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (value == null)
                {
                    this.TimeForXmlSerialiserSpecified = false;
                }
                else
                {
                    this.timeField = value.Value;
                    this.TimeForXmlSerialiserSpecified = true;
                }
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Time")]
        public double TimeForXmlSerialiser {
            get {
                return this.timeField;
            }
            set {
                this.timeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TimeForXmlSerialiserSpecified {
            get {
                return this.timeFieldSpecified;
            }
            set {
                this.timeFieldSpecified = value;
            }
        }
        
        public Extensions Extensions {
            get {
                return this.extensionsField;
            }
            set {
                this.extensionsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(SplitTimeStatus.OK)]
        public SplitTimeStatus status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
    public class ControlAnswer {
        private string answerField;
        private string correctAnswerField;
        private double timeField;
        private bool timeFieldSpecified;
        private Extensions extensionsField;
        
        public string Answer {
            get {
                return this.answerField;
            }
            set {
                this.answerField = value;
            }
        }
        
        public string CorrectAnswer {
            get {
                return this.correctAnswerField;
            }
            set {
                this.correctAnswerField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public double? Time
        {
            get
            {
                if (this.TimeForXmlSerialiserSpecified)
                {
                    return this.timeField;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (value == null)
                {
                    this.TimeForXmlSerialiserSpecified = false;
                }
                else
                {
                    this.timeField = value.Value;
                    this.TimeForXmlSerialiserSpecified = true;
                }
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Time")]
        public double TimeForXmlSerialiser {
            get {
                return this.timeField;
            }
            set {
                this.timeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TimeForXmlSerialiserSpecified {
            get {
                return this.timeFieldSpecified;
            }
            set {
                this.timeFieldSpecified = value;
            }
        }
        
        public Extensions Extensions {
            get {
                return this.extensionsField;
            }
            set {
                this.extensionsField = value;
            }
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    public class Route
    {

        private byte[] valueField;

        [System.Xml.Serialization.XmlTextAttribute(DataType = "base64Binary")]
        public byte[] Value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    public class ControlCard
    {

        private string punchingSystemField;

        private System.DateTime modifyTimeField;

        private bool modifyTimeFieldSpecified;

        private string valueField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string punchingSystem
        {
            get
            {
                return this.punchingSystemField;
            }
            set
            {
                this.punchingSystemField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.DateTime? modifyTime
        {
            get
            {
                if (this.modifyTimeForXmlSerialiserSpecified)
                {
                    return this.modifyTimeField;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (value == null)
                {
                    this.modifyTimeForXmlSerialiserSpecified = false;
                }
                else
                {
                    this.modifyTimeField = value.Value;
                    this.modifyTimeForXmlSerialiserSpecified = true;
                }
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("modifyTime")]
        public System.DateTime modifyTimeForXmlSerialiser
        {
            get
            {
                return this.modifyTimeField;
            }
            set
            {
                this.modifyTimeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool modifyTimeForXmlSerialiserSpecified
        {
            get
            {
                return this.modifyTimeFieldSpecified;
            }
            set
            {
                this.modifyTimeFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
    public class TeamMemberResult {
        private Id entryIdField;
        private Person personField;
        private Organisation organisationField;
        private TeamMemberRaceResult[] resultField;
        private Extensions extensionsField;
        private System.DateTime modifyTimeField;
        private bool modifyTimeFieldSpecified;
        
        public Id EntryId {
            get {
                return this.entryIdField;
            }
            set {
                this.entryIdField = value;
            }
        }
        
        public Person Person {
            get {
                return this.personField;
            }
            set {
                this.personField = value;
            }
        }
        
        public Organisation Organisation {
            get {
                return this.organisationField;
            }
            set {
                this.organisationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Result")]
        public TeamMemberRaceResult[] Result {
            get {
                return this.resultField;
            }
            set {
                this.resultField = value;
            }
        }
        
        public Extensions Extensions {
            get {
                return this.extensionsField;
            }
            set {
                this.extensionsField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.DateTime? modifyTime
        {
            get
            {
                if (this.modifyTimeForXmlSerialiserSpecified)
                {
                    return this.modifyTimeField;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (value == null)
                {
                    this.modifyTimeForXmlSerialiserSpecified = false;
                }
                else
                {
                    this.modifyTimeField = value.Value;
                    this.modifyTimeForXmlSerialiserSpecified = true;
                }
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("modifyTime")]
        public System.DateTime modifyTimeForXmlSerialiser {
            get {
                return this.modifyTimeField;
            }
            set {
                this.modifyTimeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool modifyTimeForXmlSerialiserSpecified {
            get {
                return this.modifyTimeFieldSpecified;
            }
            set {
                this.modifyTimeFieldSpecified = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
    public class TeamResult {
        private Id entryIdField;
        private string nameField;
        private Organisation[] organisationField;
        private string bibNumberField;
        private TeamMemberResult[] teamMemberResultField;
        private AssignedFee[] assignedFeeField;
        private ServiceRequest[] serviceRequestField;
        private Extensions extensionsField;
        
        public Id EntryId {
            get {
                return this.entryIdField;
            }
            set {
                this.entryIdField = value;
            }
        }
        
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Organisation")]
        public Organisation[] Organisation {
            get {
                return this.organisationField;
            }
            set {
                this.organisationField = value;
            }
        }
        
        public string BibNumber {
            get {
                return this.bibNumberField;
            }
            set {
                this.bibNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("TeamMemberResult")]
        public TeamMemberResult[] TeamMemberResult {
            get {
                return this.teamMemberResultField;
            }
            set {
                this.teamMemberResultField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("AssignedFee")]
        public AssignedFee[] AssignedFee
        {
            get
            {
                return this.assignedFeeField;
            }
            set
            {
                this.assignedFeeField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("ServiceRequest")]
        public ServiceRequest[] ServiceRequest
        {
            get
            {
                return this.serviceRequestField;
            }
            set
            {
                this.serviceRequestField = value;
            }
        }
        
        public Extensions Extensions {
            get {
                return this.extensionsField;
            }
            set {
                this.extensionsField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
    public class PersonRaceResult : IRaceResult {
        private string bibNumberField;
        private System.DateTime startTimeField;
        private bool startTimeFieldSpecified;
        private System.DateTime finishTimeField;
        private bool finishTimeFieldSpecified;
        private double timeField;
        private bool timeFieldSpecified;
        private double timeBehindField;
        private bool timeBehindFieldSpecified;
        private string positionField;
        private ResultStatus statusField;
        private Score[] scoreField;
        private OverallResult overallResultField;
        private SimpleCourse courseField;
        private SplitTime[] splitTimeField;
        private ControlAnswer[] controlAnswerField;
        private Route routeField;
        private ControlCard[] controlCardField;
        private AssignedFee[] assignedFeeField;
        private ServiceRequest[] serviceRequestField;
        private Extensions extensionsField;
        private string raceNumberField;
        
        public string BibNumber {
            get {
                return this.bibNumberField;
            }
            set {
                this.bibNumberField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.DateTime? StartTime
        {
            get
            {
                if (this.StartTimeForXmlSerialiserSpecified)
                {
                    return this.startTimeField;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (value == null)
                {
                    this.StartTimeForXmlSerialiserSpecified = false;
                }
                else
                {
                    this.startTimeField = value.Value;
                    this.StartTimeForXmlSerialiserSpecified = true;
                }
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("StartTime")]
        public System.DateTime StartTimeForXmlSerialiser {
            get {
                return this.startTimeField;
            }
            set {
                this.startTimeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StartTimeForXmlSerialiserSpecified {
            get {
                return this.startTimeFieldSpecified;
            }
            set {
                this.startTimeFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.DateTime? FinishTime
        {
            get
            {
                if (this.FinishTimeForXmlSerialiserSpecified)
                {
                    return this.finishTimeField;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (value == null)
                {
                    this.FinishTimeForXmlSerialiserSpecified = false;
                }
                else
                {
                    this.finishTimeField = value.Value;
                    this.FinishTimeForXmlSerialiserSpecified = true;
                }
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("FinishTime")]
        public System.DateTime FinishTimeForXmlSerialiser {
            get {
                return this.finishTimeField;
            }
            set {
                this.finishTimeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FinishTimeForXmlSerialiserSpecified {
            get {
                return this.finishTimeFieldSpecified;
            }
            set {
                this.finishTimeFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public double? Time
        {
            get
            {
                if (this.TimeForXmlSerialiserSpecified)
                {
                    return this.timeField;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (value == null)
                {
                    this.TimeForXmlSerialiserSpecified = false;
                }
                else
                {
                    this.timeField = value.Value;
                    this.TimeForXmlSerialiserSpecified = true;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Time")]
        public double TimeForXmlSerialiser {
            get {
                return this.timeField;
            }
            set {
                this.timeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TimeForXmlSerialiserSpecified {
            get {
                return this.timeFieldSpecified;
            }
            set {
                this.timeFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public double? TimeBehind
        {
            get
            {
                if (this.TimeBehindForXmlSerialiserSpecified)
                {
                    return this.timeBehindField;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (value == null)
                {
                    this.TimeBehindForXmlSerialiserSpecified = false;
                }
                else
                {
                    this.timeBehindField = value.Value;
                    this.TimeBehindForXmlSerialiserSpecified = true;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("TimeBehind")]
        public double TimeBehindForXmlSerialiser {
            get {
                return this.timeBehindField;
            }
            set {
                this.timeBehindField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TimeBehindForXmlSerialiserSpecified {
            get {
                return this.timeBehindFieldSpecified;
            }
            set {
                this.timeBehindFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
        public string Position {
            get {
                return this.positionField;
            }
            set {
                this.positionField = value;
            }
        }
        
        public ResultStatus Status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Score")]
        public Score[] Score {
            get {
                return this.scoreField;
            }
            set {
                this.scoreField = value;
            }
        }
        
        public OverallResult OverallResult {
            get {
                return this.overallResultField;
            }
            set {
                this.overallResultField = value;
            }
        }
        
        public SimpleCourse Course {
            get {
                return this.courseField;
            }
            set {
                this.courseField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("SplitTime")]
        public SplitTime[] SplitTime {
            get {
                return this.splitTimeField;
            }
            set {
                this.splitTimeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ControlAnswer")]
        public ControlAnswer[] ControlAnswer {
            get {
                return this.controlAnswerField;
            }
            set {
                this.controlAnswerField = value;
            }
        }
        
        public Route Route {
            get {
                return this.routeField;
            }
            set {
                this.routeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ControlCard")]
        public ControlCard[] ControlCard {
            get {
                return this.controlCardField;
            }
            set {
                this.controlCardField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("AssignedFee")]
        public AssignedFee[] AssignedFee
        {
            get
            {
                return this.assignedFeeField;
            }
            set
            {
                this.assignedFeeField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("ServiceRequest")]
        public ServiceRequest[] ServiceRequest
        {
            get
            {
                return this.serviceRequestField;
            }
            set
            {
                this.serviceRequestField = value;
            }
        }
        
        public Extensions Extensions {
            get {
                return this.extensionsField;
            }
            set {
                this.extensionsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
        public string raceNumber {
            get {
                return this.raceNumberField;
            }
            set {
                this.raceNumberField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
    public class PersonResult {
        private Id entryIdField;
        private Person personField;
        private Organisation organisationField;
        private PersonRaceResult[] resultField;
        private Extensions extensionsField;
        private System.DateTime modifyTimeField;
        private bool modifyTimeFieldSpecified;
        
        public Id EntryId {
            get {
                return this.entryIdField;
            }
            set {
                this.entryIdField = value;
            }
        }
        
        public Person Person {
            get {
                return this.personField;
            }
            set {
                this.personField = value;
            }
        }
        
        public Organisation Organisation {
            get {
                return this.organisationField;
            }
            set {
                this.organisationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Result")]
        public PersonRaceResult[] Result {
            get {
                return this.resultField;
            }
            set {
                this.resultField = value;
            }
        }
        
        public Extensions Extensions {
            get {
                return this.extensionsField;
            }
            set {
                this.extensionsField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.DateTime? modifyTime
        {
            get
            {
                if (this.modifyTimeForXmlSerialiserSpecified)
                {
                    return this.modifyTimeField;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (value == null)
                {
                    this.modifyTimeForXmlSerialiserSpecified = false;
                }
                else
                {
                    this.modifyTimeField = value.Value;
                    this.modifyTimeForXmlSerialiserSpecified = true;
                }
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("modifyTime")]
        public System.DateTime modifyTimeForXmlSerialiser {
            get {
                return this.modifyTimeField;
            }
            set {
                this.modifyTimeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool modifyTimeForXmlSerialiserSpecified {
            get {
                return this.modifyTimeFieldSpecified;
            }
            set {
                this.modifyTimeFieldSpecified = value;
            }
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    public class ClassResult
    {

        private Class classField;

        private SimpleRaceCourse[] courseField;

        private PersonResult[] personResultField;

        private TeamResult[] teamResultField;

        private Extensions extensionsField;

        private double timeResolutionField;

        private System.DateTime modifyTimeField;

        private bool modifyTimeFieldSpecified;

        public ClassResult() {
            this.timeResolutionField = 1D;
        }

        public Class Class
        {
            get
            {
                return this.classField;
            }
            set
            {
                this.classField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Course")]
        public SimpleRaceCourse[] Course
        {
            get
            {
                return this.courseField;
            }
            set
            {
                this.courseField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("PersonResult")]
        public PersonResult[] PersonResult
        {
            get
            {
                return this.personResultField;
            }
            set
            {
                this.personResultField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("TeamResult")]
        public TeamResult[] TeamResult
        {
            get
            {
                return this.teamResultField;
            }
            set
            {
                this.teamResultField = value;
            }
        }

        public Extensions Extensions
        {
            get
            {
                return this.extensionsField;
            }
            set
            {
                this.extensionsField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(1D)]
        public double timeResolution
        {
            get
            {
                return this.timeResolutionField;
            }
            set
            {
                this.timeResolutionField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.DateTime? modifyTime
        {
            get
            {
                if (this.modifyTimeForXmlSerialiserSpecified)
                {
                    return this.modifyTimeField;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (value == null)
                {
                    this.modifyTimeForXmlSerialiserSpecified = false;
                }
                else
                {
                    this.modifyTimeField = value.Value;
                    this.modifyTimeForXmlSerialiserSpecified = true;
                }
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("modifyTime")]
        public System.DateTime modifyTimeForXmlSerialiser
        {
            get
            {
                return this.modifyTimeField;
            }
            set
            {
                this.modifyTimeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool modifyTimeForXmlSerialiserSpecified
        {
            get
            {
                return this.modifyTimeFieldSpecified;
            }
            set
            {
                this.modifyTimeFieldSpecified = value;
            }
        }
    }
}
