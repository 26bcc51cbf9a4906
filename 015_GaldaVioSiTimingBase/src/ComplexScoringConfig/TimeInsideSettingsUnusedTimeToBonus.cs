namespace GaldaVio.SiTimingBase.ComplexScoringConfig {
  using System.Xml.Serialization;

  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
  public partial class TimeInsideSettingsUnusedTimeToBonus {
      
      private PrePointRequired[] prePointRequiredField;
      
      [System.Xml.Serialization.XmlElementAttribute("PrePointRequired")]
      public PrePointRequired[] PrePointRequired {
          get {
              return this.prePointRequiredField;
          }
          set {
              this.prePointRequiredField = value;
          }
      }
  }
}
