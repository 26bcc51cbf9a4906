namespace GaldaVio.SiTimingBase.ComplexScoringConfig
{
	using System.Xml.Serialization;

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
public partial class ComplexScoringConfig {
    
    private EventSettings eventSettingsField;
    
    private Control[] controlField;
    
    /// <remarks/>
    public EventSettings EventSettings {
        get {
            return this.eventSettingsField;
        }
        set {
            this.eventSettingsField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("Control")]
    public Control[] Control {
        get {
            return this.controlField;
        }
        set {
            this.controlField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute(Namespace="http://www.w3.org/2001/XMLSchema-instance")]
    public string noNamespaceSchemaLocation = "ComplexScoringConfig.xsd";
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
public partial class EventSettings {
    
    private CourseSettings courseSettingsField;

    private int teamMembersField;

    private bool teamMembersFieldSpecified;

    private System.DateTime punchWindowField;
    
    private bool useNonDownloadDataField;
    
    private bool multipleDownloadsField;

    private bool ignorePunchesNotFromThisEventField;

    public EventSettings() {
        this.useNonDownloadDataField = false;
        this.multipleDownloadsField = false;
    }
    
    /// <remarks/>
    public CourseSettings CourseSettings {
        get {
            return this.courseSettingsField;
        }
        set {
            this.courseSettingsField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public int? TeamMembers {
        get {
            if ((this.TeamMembersForXmlSerialiserSpecified == false)) {
                return null;
            }
            else {
                return this.TeamMembersForXmlSerialiser;
            }
        }
        set {
            if ((value == null)) {
                this.TeamMembersForXmlSerialiserSpecified = false;
            }
            else {
                this.TeamMembersForXmlSerialiser = value.Value;
                this.TeamMembersForXmlSerialiserSpecified = true;
            }
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("TeamMembers")]
    public int TeamMembersForXmlSerialiser {
        get {
            return this.teamMembersField;
        }
        set {
            this.teamMembersField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool TeamMembersForXmlSerialiserSpecified {
        get {
            return this.teamMembersFieldSpecified;
        }
        set {
            this.teamMembersFieldSpecified = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public System.TimeSpan PunchWindow {
        get {
            return this.punchWindowField.TimeOfDay;
        }
        set {
            System.TimeSpan val = value;
            bool isNegative = false;
            if (val < System.TimeSpan.Zero)
            {
            	val = -val;
            	isNegative = true;
            }
            int days = (int)System.Math.Floor(val.TotalDays);
            // SetDateTime will barf on 24:00:00
            val -= System.TimeSpan.FromDays(days);
            this.punchWindowField = System.DateTime.MinValue + val;
            if (days > 0)
            {
            	throw new System.NotSupportedException("Times > 24hrs not allowed here.");
            }
            if (isNegative)
            {
            	throw new System.NotSupportedException("Negative times not allowed here.");
            }
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("PunchWindow")]
    public string PunchWindowForXmlSerialiser
    {
        get
        {
            return this.punchWindowField.TimeOfDay.ToString();
        }
        set
        {
            string str = value;
            if (!string.IsNullOrEmpty(str) && str.Contains("+"))
            {
                str = str.Substring(0, str.IndexOf("+"));
            }
            this.punchWindowField = System.DateTime.MinValue + System.TimeSpan.Parse(str);
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(false)]
    public bool UseNonDownloadData {
        get {
            return this.useNonDownloadDataField;
        }
        set {
            this.useNonDownloadDataField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(false)]
    public bool MultipleDownloads {
        get {
            return this.multipleDownloadsField;
        }
        set {
            this.multipleDownloadsField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool IgnorePunchesNotFromThisEvent {
        get {
            return this.ignorePunchesNotFromThisEventField;
        }
        set {
            this.ignorePunchesNotFromThisEventField = value;
        }
    }
}
}
