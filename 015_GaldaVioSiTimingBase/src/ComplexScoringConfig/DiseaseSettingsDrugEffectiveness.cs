namespace GaldaVio.SiTimingBase.ComplexScoringConfig {
  using System.Xml.Serialization;

  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
  public partial class DiseaseSettingsDrugEffectiveness {
      
      private int numberBloodSamplesField;
      
      private int populationCuredField;
      
      [System.Xml.Serialization.XmlAttributeAttribute()]
      public int NumberBloodSamples {
          get {
              return this.numberBloodSamplesField;
          }
          set {
              this.numberBloodSamplesField = value;
          }
      }
      
      [System.Xml.Serialization.XmlAttributeAttribute()]
      public int PopulationCured {
          get {
              return this.populationCuredField;
          }
          set {
              this.populationCuredField = value;
          }
      }
  }
}
