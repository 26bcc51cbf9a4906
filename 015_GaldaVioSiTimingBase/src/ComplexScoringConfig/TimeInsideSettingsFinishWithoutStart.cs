namespace GaldaVio.SiTimingBase.ComplexScoringConfig {
  using System.Xml.Serialization;

  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
  public partial class TimeInsideSettingsFinishWithoutStart {
      
      private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
      
      private System.DateTime timeAssumedField;
      
      private bool timeAssumedFieldSpecified;
      
      public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
          get {
              return this.bonusPenaltyTimeOrPointsField;
          }
          set {
              this.bonusPenaltyTimeOrPointsField = value;
          }
      }
      
      [System.Xml.Serialization.XmlIgnore()]
      public System.TimeSpan? TimeAssumed {
          get {
              return this.timeAssumedFieldSpecified
                  ? this.timeAssumedField.TimeOfDay
                  : new System.TimeSpan?();
          }
          set {
              this.timeAssumedFieldSpecified = value != null;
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
              this.timeAssumedField = System.DateTime.MinValue + tmp;
              if (days > 0) {
                  throw new System.NotSupportedException("Times > 24hrs not allowed here.");
              }
              if (isNegative) {
                  throw new System.NotSupportedException("Negative times not allowed here.");
              }
          }
      }

      [System.Xml.Serialization.XmlAttributeAttribute("TimeAssumed")]
      public string TimeAssumedForXmlSerialiser {
          get {
              return this.TimeAssumed == null
                  ? null
                  : this.timeAssumedField.TimeOfDay.ToString();
          }
          set {
              var tmp = value;
              if (!string.IsNullOrEmpty(tmp) && tmp.Contains("+")) {
                  tmp = tmp.Substring(0, tmp.IndexOf("+"));
              }
              this.timeAssumedFieldSpecified = !string.IsNullOrEmpty(tmp);
              if (!string.IsNullOrEmpty(tmp)) {
                  this.timeAssumedField = System.DateTime.MinValue + System.TimeSpan.Parse(tmp);
              }
          }
      }
  }
}
