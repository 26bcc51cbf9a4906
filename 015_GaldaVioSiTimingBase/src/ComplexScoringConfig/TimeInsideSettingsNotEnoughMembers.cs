namespace GaldaVio.SiTimingBase.ComplexScoringConfig {
  using System.Xml.Serialization;

  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
  public partial class TimeInsideSettingsNotEnoughMembers {
      
      private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
      
      private bool applyPerMemberOverField;
      
      public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
          get {
              return this.bonusPenaltyTimeOrPointsField;
          }
          set {
              this.bonusPenaltyTimeOrPointsField = value;
          }
      }
      
      [System.Xml.Serialization.XmlAttributeAttribute()]
      public bool ApplyPerMemberOver {
          get {
              return this.applyPerMemberOverField;
          }
          set {
              this.applyPerMemberOverField = value;
          }
      }
  }
}
