namespace GaldaVio.SiTimingBase.ComplexScoringConfig {
  using System.Xml.Serialization;

  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
  public partial class DiseaseSettingsRegion {
      
      private string nameField;
      
      private int populationField;
      
      private int initialPopulationInfectedField;
      
      private decimal initialInfectionRateField;
      
      private decimal vaccineReduceInfectionRateByField;
      
      [System.Xml.Serialization.XmlAttributeAttribute()]
      public string Name {
          get {
              return this.nameField;
          }
          set {
              this.nameField = value;
          }
      }
      
      [System.Xml.Serialization.XmlAttributeAttribute()]
      public int Population {
          get {
              return this.populationField;
          }
          set {
              this.populationField = value;
          }
      }
      
      [System.Xml.Serialization.XmlAttributeAttribute()]
      public int InitialPopulationInfected {
          get {
              return this.initialPopulationInfectedField;
          }
          set {
              this.initialPopulationInfectedField = value;
          }
      }
      
      [System.Xml.Serialization.XmlAttributeAttribute()]
      public decimal InitialInfectionRate {
          get {
              return this.initialInfectionRateField;
          }
          set {
              this.initialInfectionRateField = value;
          }
      }
      
      [System.Xml.Serialization.XmlAttributeAttribute()]
      public decimal VaccineReduceInfectionRateBy {
          get {
              return this.vaccineReduceInfectionRateByField;
          }
          set {
              this.vaccineReduceInfectionRateByField = value;
          }
      }
  }
}
