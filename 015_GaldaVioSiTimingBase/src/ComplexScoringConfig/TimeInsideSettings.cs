namespace GaldaVio.SiTimingBase.ComplexScoringConfig {
  using System.Xml.Serialization;

  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
  [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
  public partial class TimeInsideSettings {
      
      private TimeInsideSettingsNotEnoughMembers notEnoughMembersField;
      
      private TimeInsideSettingsNotEnoughVisits notEnoughVisitsField;
      
      private TimeLimitBonusOrPenalty[] tooLongInsideField;
      
      private TimeInsideSettingsStartWithoutFinish startWithoutFinishField;
      
      private TimeInsideSettingsFinishWithoutStart finishWithoutStartField;
      
      private TimeInsideSettingsUnusedTimeToBonus unusedTimeToBonusField;
      
      private bool timeStartFinishPerCompField;
      
      private System.DateTime initialTimeField;
      
      private int initialMembersField;
      
      private int initialVisitsField;
      
      private int maxMembersField;
      
      private bool maxMembersFieldSpecified;
      
      private System.DateTime penaltyCapField;
      
      private bool penaltyCapFieldSpecified;
      
      [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
      public TimeInsideSettingsNotEnoughMembers NotEnoughMembers {
          get {
              return this.notEnoughMembersField;
          }
          set {
              this.notEnoughMembersField = value;
          }
      }
      
      [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
      public TimeInsideSettingsNotEnoughVisits NotEnoughVisits {
          get {
              return this.notEnoughVisitsField;
          }
          set {
              this.notEnoughVisitsField = value;
          }
      }
      
      [System.Xml.Serialization.XmlArrayAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
      [System.Xml.Serialization.XmlArrayItemAttribute("TimeLimitBonusOrPenalty", IsNullable=false)]
      public TimeLimitBonusOrPenalty[] TooLongInside {
          get {
              return this.tooLongInsideField;
          }
          set {
              this.tooLongInsideField = value;
          }
      }
      
      [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
      public TimeInsideSettingsStartWithoutFinish StartWithoutFinish {
          get {
              return this.startWithoutFinishField;
          }
          set {
              this.startWithoutFinishField = value;
          }
      }
      
      [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
      public TimeInsideSettingsFinishWithoutStart FinishWithoutStart {
          get {
              return this.finishWithoutStartField;
          }
          set {
              this.finishWithoutStartField = value;
          }
      }
      
      [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
      public TimeInsideSettingsUnusedTimeToBonus UnusedTimeToBonus {
          get {
              return this.unusedTimeToBonusField;
          }
          set {
              this.unusedTimeToBonusField = value;
          }
      }
      
      [System.Xml.Serialization.XmlAttributeAttribute()]
      public bool TimeStartFinishPerComp {
          get {
              return this.timeStartFinishPerCompField;
          }
          set {
              this.timeStartFinishPerCompField = value;
          }
      }
      
      [System.Xml.Serialization.XmlIgnore()]
      public System.TimeSpan InitialTime {
          get {
              return this.initialTimeField.TimeOfDay;
          }
          set {
              var tmp = value;
              var isNegative = false;
              if (tmp < System.TimeSpan.Zero) {
                  tmp = -tmp;
                  isNegative = true;
              }
              var days = (int)System.Math.Floor(tmp.TotalDays);
              tmp -= System.TimeSpan.FromDays(days);
              this.initialTimeField = System.DateTime.MinValue + tmp;
              if (days > 0) {
                  throw new System.NotSupportedException("Times > 24hrs not allowed here.");
              }
              if (isNegative)
              {
                  throw new System.NotSupportedException("Negative times not allowed here.");
              }
          }
      }

      [System.Xml.Serialization.XmlAttributeAttribute("InitialTime")]
      public string InitialTimeForXmlSerialiser {
          get {
              return this.initialTimeField.TimeOfDay.ToString();
          }
          set {
              var tmp = value;
              if (!string.IsNullOrEmpty(tmp) && tmp.Contains("+")) {
                  tmp = tmp.Substring(0, tmp.IndexOf("+"));
              }
              this.initialTimeField = System.DateTime.MinValue + System.TimeSpan.Parse(tmp);
          }
      }
      
      [System.Xml.Serialization.XmlAttributeAttribute()]
      public int InitialMembers {
          get {
              return this.initialMembersField;
          }
          set {
              this.initialMembersField = value;
          }
      }
      
      [System.Xml.Serialization.XmlAttributeAttribute()]
      public int InitialVisits {
          get {
              return this.initialVisitsField;
          }
          set {
              this.initialVisitsField = value;
          }
      }
      
      [System.Xml.Serialization.XmlIgnore()]
      public int? MaxMembers {
          get {
              return this.MaxMembersForXmlSerialiserSpecified
                  ? this.MaxMembersForXmlSerialiser
                  : new int?();
          }
          set {
              if (value == null) {
                  this.MaxMembersForXmlSerialiserSpecified = false;
              }
              else {
                  this.MaxMembersForXmlSerialiser = value.Value;
                  this.MaxMembersForXmlSerialiserSpecified = true;
              }
          }
      }

      [System.Xml.Serialization.XmlAttributeAttribute("MaxMembers")]
      public int MaxMembersForXmlSerialiser {
          get {
              return this.maxMembersField;
          }
          set {
              this.maxMembersField = value;
          }
      }
      
      [System.Xml.Serialization.XmlIgnore()]
      public bool MaxMembersForXmlSerialiserSpecified {
          get {
              return this.maxMembersFieldSpecified;
          }
          set {
              this.maxMembersFieldSpecified = value;
          }
      }
      
      [System.Xml.Serialization.XmlIgnore()]
      public System.TimeSpan? PenaltyCap {
          get {
              return this.penaltyCapFieldSpecified
                  ? this.penaltyCapField.TimeOfDay
                  : new System.TimeSpan?();
          }
          set {
              this.penaltyCapFieldSpecified = value != null;
              if (value == null) {
                  return;
              }
              var tmp = value.Value;
              var isNegative = false;
              if (tmp < System.TimeSpan.Zero) {
                  tmp = -tmp;
                  isNegative = true;
              }
              var days = (int)System.Math.Floor(tmp.TotalDays);
              tmp -= System.TimeSpan.FromDays(days);
              this.penaltyCapField = System.DateTime.MinValue + tmp;
              if (days > 0) {
                  throw new System.NotSupportedException("Times > 24hrs not allowed here.");
              }
              if (isNegative) {
                  throw new System.NotSupportedException("Negative times not allowed here.");
              }
          }
      }

      [System.Xml.Serialization.XmlAttributeAttribute("PenaltyCap")]
      public string PenaltyCapForXmlSerialiser {
          get {
              return this.PenaltyCap == null
                  ? null
                  : this.penaltyCapField.TimeOfDay.ToString();
          }
          set {
              var tmp = value;
              if (!string.IsNullOrEmpty(tmp) && tmp.Contains("+")) {
                  tmp = tmp.Substring(0, tmp.IndexOf("+"));
              }
              this.penaltyCapFieldSpecified = !string.IsNullOrEmpty(tmp);
              if (!string.IsNullOrEmpty(tmp)) {
                  this.penaltyCapField = System.DateTime.MinValue + System.TimeSpan.Parse(tmp);
              }
          }
      }
  }
}
