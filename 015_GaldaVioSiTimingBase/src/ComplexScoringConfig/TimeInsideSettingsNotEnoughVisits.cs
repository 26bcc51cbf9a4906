namespace GaldaVio.SiTimingBase.ComplexScoringConfig {

  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
  public partial class TimeInsideSettingsNotEnoughVisits {
      
      private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
      
      public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
          get {
              return this.bonusPenaltyTimeOrPointsField;
          }
          set {
              this.bonusPenaltyTimeOrPointsField = value;
          }
      }
  }
}
