using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace GaldaVio.SiTimingBase.HTMLExportConfig
{

[GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
[SerializableAttribute()]
[DebuggerStepThroughAttribute()]
[DesignerCategoryAttribute("code")]
[XmlTypeAttribute(AnonymousType = true)]
[XmlRootAttribute(Namespace = "", IsNullable = false)]
public partial class HTMLExportConfigs {
    
    private HTMLExportConfig[] hTMLExportConfigField;
    
    [XmlElementAttribute("HTMLExportConfig")]
    public HTMLExportConfig[] HTMLExportConfig {
        get {
            return this.hTMLExportConfigField;
        }
        set {
            this.hTMLExportConfigField = value;
        }
    }
}

[GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
[SerializableAttribute()]
[DebuggerStepThroughAttribute()]
[DesignerCategoryAttribute("code")]
[XmlTypeAttribute(AnonymousType = true)]
[XmlRootAttribute(Namespace = "", IsNullable = false)]
public partial class HTMLExportConfig {
    
    private HTMLExportConfigSettings settingsField;
    
    private HTMLExportCombinedEvent hTMLExportCombinedEventField;
    
    private HTMLExportEvent[] hTMLExportEventField;
    
    private string nameField;
    
    public HTMLExportConfigSettings Settings {
        get {
            return this.settingsField;
        }
        set {
            this.settingsField = value;
        }
    }
    
    public HTMLExportCombinedEvent HTMLExportCombinedEvent {
        get {
            return this.hTMLExportCombinedEventField;
        }
        set {
            this.hTMLExportCombinedEventField = value;
        }
    }
    
    [XmlElementAttribute("HTMLExportEvent")]
    public HTMLExportEvent[] HTMLExportEvent {
        get {
            return this.hTMLExportEventField;
        }
        set {
            this.hTMLExportEventField = value;
        }
    }
    
    [XmlAttributeAttribute()]
    public string Name {
        get {
            if (string.IsNullOrEmpty(this.nameField)) {
                return "";
            }
            else {
                return this.nameField;
            }
        }
        set {
            if (string.IsNullOrEmpty(value)) {
                this.nameField = null;
            }
            else {
                this.nameField = value;
            }
        }
    }
    
    [XmlAttributeAttribute(Namespace="http://www.w3.org/2001/XMLSchema-instance")]
    public string noNamespaceSchemaLocation = "HTMLExportConfig.xsd";
}

[GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
[SerializableAttribute()]
[DebuggerStepThroughAttribute()]
[DesignerCategoryAttribute("code")]
[XmlTypeAttribute(AnonymousType = true)]
public partial class HTMLExportConfigSettings {
    
    private HTMLExportConfigSettingsAjax ajaxField;
    
    private HTMLExportLinkTo[] hTMLExportLinkToField;
    
    private string eventNotStartedMessageField;
    
    public HTMLExportConfigSettingsAjax Ajax {
        get {
            return this.ajaxField;
        }
        set {
            this.ajaxField = value;
        }
    }
    
    [XmlElementAttribute("HTMLExportLinkTo")]
    public HTMLExportLinkTo[] HTMLExportLinkTo {
        get {
            return this.hTMLExportLinkToField;
        }
        set {
            this.hTMLExportLinkToField = value;
        }
    }
    
    [XmlAttributeAttribute()]
    public string EventNotStartedMessage {
        get {
            if (string.IsNullOrEmpty(this.eventNotStartedMessageField)) {
                return "";
            }
            else {
                return this.eventNotStartedMessageField;
            }
        }
        set {
            if (string.IsNullOrEmpty(value)) {
                this.eventNotStartedMessageField = null;
            }
            else {
                this.eventNotStartedMessageField = value;
            }
        }
    }
}
}
