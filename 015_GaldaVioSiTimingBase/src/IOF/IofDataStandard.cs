namespace GaldaVio.SiTimingBase.IOF {
    
    // Classes of the IOF XML 3.0 data standard (IOF.xsd) that the other files of this folder and
    // the import/export use, with the standard's element and attribute names.
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.orienteering.org/datastandard/3.0")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.orienteering.org/datastandard/3.0", IsNullable=false)]
    public class EntryList : BaseMessageElement {
        
        private Event eventField;
        
        private TeamEntry[] teamEntryField;
        
        private PersonEntry[] personEntryField;
        
        private Extensions extensionsField;
        
        public Event Event {
            get {
                return this.eventField;
            }
            set {
                this.eventField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("TeamEntry")]
        public TeamEntry[] TeamEntry {
            get {
                return this.teamEntryField;
            }
            set {
                this.teamEntryField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("PersonEntry")]
        public PersonEntry[] PersonEntry {
            get {
                return this.personEntryField;
            }
            set {
                this.personEntryField = value;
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
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.orienteering.org/datastandard/3.0")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.orienteering.org/datastandard/3.0", IsNullable=false)]
    public class StartList : BaseMessageElement {
        
        private Event eventField;
        
        private ClassStart[] classStartField;
        
        private Extensions extensionsField;
        
        public Event Event {
            get {
                return this.eventField;
            }
            set {
                this.eventField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ClassStart")]
        public ClassStart[] ClassStart {
            get {
                return this.classStartField;
            }
            set {
                this.classStartField = value;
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
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.orienteering.org/datastandard/3.0")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.orienteering.org/datastandard/3.0", IsNullable=false)]
    public class ResultList : BaseMessageElement {
        
        private Event eventField;
        
        private ClassResult[] classResultField;
        
        private Extensions extensionsField;
        
        private ResultListStatus statusField;
        
        public Event Event {
            get {
                return this.eventField;
            }
            set {
                this.eventField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ClassResult")]
        public ClassResult[] ClassResult {
            get {
                return this.classResultField;
            }
            set {
                this.classResultField = value;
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
        public ResultListStatus status {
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
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.orienteering.org/datastandard/3.0")]
    public enum ResultListStatus {
        
        /// <remarks/>
        Complete,
        
        /// <remarks/>
        Delta,
        
        /// <remarks/>
        Snapshot,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.orienteering.org/datastandard/3.0")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.orienteering.org/datastandard/3.0", IsNullable=false)]
    public class CourseData : BaseMessageElement {
        
        private Event eventField;
        
        private RaceCourseData[] raceCourseDataField;
        
        private Extensions extensionsField;
        
        public Event Event {
            get {
                return this.eventField;
            }
            set {
                this.eventField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("RaceCourseData")]
        public RaceCourseData[] RaceCourseData {
            get {
                return this.raceCourseDataField;
            }
            set {
                this.raceCourseDataField = value;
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
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.orienteering.org/datastandard/3.0")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.orienteering.org/datastandard/3.0", IsNullable=false)]
    public class OrganisationList : BaseMessageElement {
        
        private Organisation[] organisationField;
        
        private Extensions extensionsField;
        
        [System.Xml.Serialization.XmlElementAttribute("Organisation")]
        public Organisation[] Organisation {
            get {
                return this.organisationField;
            }
            set {
                this.organisationField = value;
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
    public class Organisation {
        
        private Id idField;
        
        private string nameField;
        
        private string shortNameField;
        
        private Country countryField;
        
        private Address[] addressField;
        
        private Contact[] contactField;
        
        private GeoPosition positionField;
        
        private Extensions extensionsField;
        
        private OrganisationType typeField;
        
        private bool typeFieldSpecified;
        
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
        
        public string ShortName {
            get {
                return this.shortNameField;
            }
            set {
                this.shortNameField = value;
            }
        }
        
        public Country Country {
            get {
                return this.countryField;
            }
            set {
                this.countryField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Address")]
        public Address[] Address {
            get {
                return this.addressField;
            }
            set {
                this.addressField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Contact")]
        public Contact[] Contact {
            get {
                return this.contactField;
            }
            set {
                this.contactField = value;
            }
        }
        
        public GeoPosition Position {
            get {
                return this.positionField;
            }
            set {
                this.positionField = value;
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
        public OrganisationType? type {
            get {
                if ((this.typeForXmlSerialiserSpecified == false)) {
                    return new System.Nullable<OrganisationType>();
                }
                return new System.Nullable<OrganisationType>(this.typeForXmlSerialiser);
            }
            set {
                if ((value.HasValue == false)) {
                    this.typeForXmlSerialiserSpecified = false;
                    return;
                }
                this.typeForXmlSerialiser = value.Value;
                this.typeForXmlSerialiserSpecified = true;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("type")]
        public OrganisationType typeForXmlSerialiser {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool typeForXmlSerialiserSpecified {
            get {
                return this.typeFieldSpecified;
            }
            set {
                this.typeFieldSpecified = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.orienteering.org/datastandard/3.0")]
    public enum OrganisationType {
        
        /// <remarks/>
        IOF,
        
        /// <remarks/>
        IOFRegion,
        
        /// <remarks/>
        NationalFederation,
        
        /// <remarks/>
        NationalRegion,
        
        /// <remarks/>
        Club,
        
        /// <remarks/>
        School,
        
        /// <remarks/>
        Company,
        
        /// <remarks/>
        Military,
        
        /// <remarks/>
        Other,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
    public class Country {
        
        private string codeField;
        
        private string valueField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string code {
            get {
                return this.codeField;
            }
            set {
                this.codeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
    public class Address {
        
        private string careOfField;
        
        private string streetField;
        
        private string zipCodeField;
        
        private string cityField;
        
        private string stateField;
        
        private Country countryField;
        
        private string typeField;
        
        public string CareOf {
            get {
                return this.careOfField;
            }
            set {
                this.careOfField = value;
            }
        }
        
        public string Street {
            get {
                return this.streetField;
            }
            set {
                this.streetField = value;
            }
        }
        
        public string ZipCode {
            get {
                return this.zipCodeField;
            }
            set {
                this.zipCodeField = value;
            }
        }
        
        public string City {
            get {
                return this.cityField;
            }
            set {
                this.cityField = value;
            }
        }
        
        public string State {
            get {
                return this.stateField;
            }
            set {
                this.stateField = value;
            }
        }
        
        public Country Country {
            get {
                return this.countryField;
            }
            set {
                this.countryField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
    public class Contact {
        
        private ContactType typeField;
        
        private string valueField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ContactType type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
    public class GeoPosition {
        
        private double lngField;
        
        private double latField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double lng {
            get {
                return this.lngField;
            }
            set {
                this.lngField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double lat {
            get {
                return this.latField;
            }
            set {
                this.latField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
    public class Role {
        
        private Person personField;
        
        private string typeField;
        
        public Person Person {
            get {
                return this.personField;
            }
            set {
                this.personField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
    public class Account {
        
        private string typeField;
        
        private string valueField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
    public class Image {
        
        private string mediaTypeField;
        
        private byte[] valueField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string mediaType {
            get {
                return this.mediaTypeField;
            }
            set {
                this.mediaTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlTextAttribute(DataType="base64Binary")]
        public byte[] Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
    public class Score {
        
        private string typeField;
        
        private double valueField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlTextAttribute()]
        public double Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
    public class AssignedFee {
        
        private Fee feeField;
        
        private Amount paidAmountField;
        
        public Fee Fee {
            get {
                return this.feeField;
            }
            set {
                this.feeField = value;
            }
        }
        
        public Amount PaidAmount {
            get {
                return this.paidAmountField;
            }
            set {
                this.paidAmountField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
    public class DateAndOptionalTime {
        
        private System.DateTime dateField;
        
        private bool dateFieldSpecified;
        
        private string timeField;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public GaldaVio.Constants.Date? Date {
            get {
                if ((this.dateFieldSpecified == false)) {
                    return new System.Nullable<GaldaVio.Constants.Date>();
                }
                return new GaldaVio.Constants.Date(this.dateField);
            }
            set {
                this.dateFieldSpecified = value.HasValue;
                if (value.HasValue) {
                    this.dateField = value.Value.ToDateTime();
                }
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Date")]
        public string DateForXmlSerialiser {
            get {
                if (!this.dateFieldSpecified) {
                    return null;
                }
                return this.dateField.Year.ToString("0000") + "-" + this.dateField.Month.ToString("00") + "-" + this.dateField.Day.ToString("00");
            }
            set {
                this.dateFieldSpecified = !string.IsNullOrEmpty(value);
                if (!string.IsNullOrEmpty(value)) {
                    this.dateField = new System.DateTime(int.Parse(value.Substring(0,4)), int.Parse(value.Substring(5, 2)), int.Parse(value.Substring(8, 2)));
                }
            }
        }
        
        public string Time {
            get {
                return this.timeField;
            }
            set {
                this.timeField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
    public class OverallResult {
        
        private double timeField;
        
        private bool timeFieldSpecified;
        
        private double timeBehindField;
        
        private bool timeBehindFieldSpecified;
        
        private string positionField;
        
        private ResultStatus statusField;
        
        private Score[] scoreField;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public double? Time {
            get {
                if ((this.TimeForXmlSerialiserSpecified == false)) {
                    return new System.Nullable<double>();
                }
                return new System.Nullable<double>(this.TimeForXmlSerialiser);
            }
            set {
                if ((value.HasValue == false)) {
                    this.TimeForXmlSerialiserSpecified = false;
                    return;
                }
                this.TimeForXmlSerialiser = value.Value;
                this.TimeForXmlSerialiserSpecified = true;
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
        public double? TimeBehind {
            get {
                if ((this.TimeBehindForXmlSerialiserSpecified == false)) {
                    return new System.Nullable<double>();
                }
                return new System.Nullable<double>(this.TimeBehindForXmlSerialiser);
            }
            set {
                if ((value.HasValue == false)) {
                    this.TimeBehindForXmlSerialiserSpecified = false;
                    return;
                }
                this.TimeBehindForXmlSerialiser = value.Value;
                this.TimeBehindForXmlSerialiserSpecified = true;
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
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
    public class TeamMemberRaceResult : IRaceResult {
        
        private string legField;
        
        private string bibNumberField;
        
        private System.DateTime startTimeField;
        
        private bool startTimeFieldSpecified;
        
        private System.DateTime finishTimeField;
        
        private bool finishTimeFieldSpecified;
        
        private double timeField;
        
        private bool timeFieldSpecified;
        
        private TeamMemberRaceResultPosition[] positionField;
        
        private ResultStatus statusField;
        
        private OverallResult overallResultField;
        
        private SplitTime[] splitTimeField;
        
        public string Leg {
            get {
                return this.legField;
            }
            set {
                this.legField = value;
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
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.DateTime? StartTime {
            get {
                if ((this.StartTimeForXmlSerialiserSpecified == false)) {
                    return new System.Nullable<System.DateTime>();
                }
                return new System.Nullable<System.DateTime>(this.StartTimeForXmlSerialiser);
            }
            set {
                if ((value.HasValue == false)) {
                    this.StartTimeForXmlSerialiserSpecified = false;
                    return;
                }
                this.StartTimeForXmlSerialiser = value.Value;
                this.StartTimeForXmlSerialiserSpecified = true;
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
        public System.DateTime? FinishTime {
            get {
                if ((this.FinishTimeForXmlSerialiserSpecified == false)) {
                    return new System.Nullable<System.DateTime>();
                }
                return new System.Nullable<System.DateTime>(this.FinishTimeForXmlSerialiser);
            }
            set {
                if ((value.HasValue == false)) {
                    this.FinishTimeForXmlSerialiserSpecified = false;
                    return;
                }
                this.FinishTimeForXmlSerialiser = value.Value;
                this.FinishTimeForXmlSerialiserSpecified = true;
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
        public double? Time {
            get {
                if ((this.TimeForXmlSerialiserSpecified == false)) {
                    return new System.Nullable<double>();
                }
                return new System.Nullable<double>(this.TimeForXmlSerialiser);
            }
            set {
                if ((value.HasValue == false)) {
                    this.TimeForXmlSerialiserSpecified = false;
                    return;
                }
                this.TimeForXmlSerialiser = value.Value;
                this.TimeForXmlSerialiserSpecified = true;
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
        
        [System.Xml.Serialization.XmlElementAttribute("Position")]
        public TeamMemberRaceResultPosition[] Position {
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
        
        public OverallResult OverallResult {
            get {
                return this.overallResultField;
            }
            set {
                this.overallResultField = value;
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
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
    public class TeamMemberRaceResultPosition {
        
        private TeamMemberRaceResultPositionType typeField;
        
        private string valueField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public TeamMemberRaceResultPositionType type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.orienteering.org/datastandard/3.0")]
    public enum TeamMemberRaceResultPositionType {
        
        /// <remarks/>
        Leg,
        
        /// <remarks/>
        Course,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
    public class TeamEntryPerson {
        
        private Person personField;
        
        private Organisation organisationField;
        
        private string legField;
        
        private string legOrderField;
        
        private ControlCard[] controlCardField;
        
        private Score[] scoreField;
        
        private AssignedFee[] assignedFeeField;
        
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
        
        public string Leg {
            get {
                return this.legField;
            }
            set {
                this.legField = value;
            }
        }
        
        public string LegOrder {
            get {
                return this.legOrderField;
            }
            set {
                this.legOrderField = value;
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
        
        [System.Xml.Serialization.XmlElementAttribute("Score")]
        public Score[] Score {
            get {
                return this.scoreField;
            }
            set {
                this.scoreField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("AssignedFee")]
        public AssignedFee[] AssignedFee {
            get {
                return this.assignedFeeField;
            }
            set {
                this.assignedFeeField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
    public enum ResultStatus {
        
        /// <remarks/>
        OK,
        
        /// <remarks/>
        Finished,
        
        /// <remarks/>
        MissingPunch,
        
        /// <remarks/>
        Disqualified,
        
        /// <remarks/>
        DidNotFinish,
        
        /// <remarks/>
        Active,
        
        /// <remarks/>
        Inactive,
        
        /// <remarks/>
        OverTime,
        
        /// <remarks/>
        SportingWithdrawal,
        
        /// <remarks/>
        NotCompeting,
        
        /// <remarks/>
        Moved,
        
        /// <remarks/>
        MovedUp,
        
        /// <remarks/>
        DidNotStart,
        
        /// <remarks/>
        DidNotEnter,
        
        /// <remarks/>
        Cancelled,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.orienteering.org/datastandard/3.0")]
    public enum SplitTimeStatus {
        
        /// <remarks/>
        OK,
        
        /// <remarks/>
        Missing,
        
        /// <remarks/>
        Additional,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.orienteering.org/datastandard/3.0")]
    public enum PersonSex {
        
        /// <remarks/>
        F,
        
        /// <remarks/>
        M,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
    public enum RaceClassStatus {
        
        /// <remarks/>
        StartTimesNotAllocated,
        
        /// <remarks/>
        StartTimesAllocated,
        
        /// <remarks/>
        NotUsed,
        
        /// <remarks/>
        Completed,
        
        /// <remarks/>
        Invalidated,
        
        /// <remarks/>
        InvalidatedNoFee,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
    public enum RaceDiscipline {
        
        /// <remarks/>
        Sprint,
        
        /// <remarks/>
        Middle,
        
        /// <remarks/>
        Long,
        
        /// <remarks/>
        Ultralong,
        
        /// <remarks/>
        Other,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.orienteering.org/datastandard/3.0")]
    public enum StartTimeAllocationRequestType {
        
        /// <remarks/>
        Normal,
        
        /// <remarks/>
        ExactStartTime,
        
        /// <remarks/>
        NotBeforeStartTime,
        
        /// <remarks/>
        NotAfterStartTime,
        
        /// <remarks/>
        GroupedWith,
        
        /// <remarks/>
        SeparatedFrom,
        
        /// <remarks/>
        DifferentStartTime,
    }
}
