namespace GaldaVio.SiTimingBase.ComplexScoringConfig {
  using System.ComponentModel;
  using System.Xml.Serialization;

  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
  public partial class MinecraftSettingsEndoChallenge {
      
      private BonusPenaltyRange[] bonusPenaltyRangeField;
      
      private int pointsSetNumberField;
      
      public MinecraftSettingsEndoChallenge() {
          this.pointsSetNumberField = 0;
      }
      
      [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyRange")]
      public BonusPenaltyRange[] BonusPenaltyRange {
          get {
              return this.bonusPenaltyRangeField;
          }
          set {
              this.bonusPenaltyRangeField = value;
          }
      }
      
      [System.Xml.Serialization.XmlAttributeAttribute()]
      [DefaultValueAttribute(0)]
      public int PointsSetNumber {
          get {
              return this.pointsSetNumberField;
          }
          set {
              this.pointsSetNumberField = value;
          }
      }
  }
}
