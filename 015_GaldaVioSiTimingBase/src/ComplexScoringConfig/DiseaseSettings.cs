namespace GaldaVio.SiTimingBase.ComplexScoringConfig {
  using System.Xml.Serialization;

  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
  [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
  public partial class DiseaseSettings {
      
      private DiseaseSettingsRegion[] regionField;
      
      private DiseaseSettingsDrugEffectiveness[] drugEffectivenessField;
      
      private DiseaseDrugIngredient[] diseaseDrugIngredientField;
      
      private RankingPoints rankingPointsField;
      
      private System.DateTime populationInfectionTakenEveryField;
      
      private System.DateTime finalPopulationTakenAtField;
      
      private int numberBloodSamplesDeliveredBeforeCollectIngredientsField;
      
      private int numberBloodSamplesDeliveredToNotFailField;
      
      private bool onceCuredNoReinfectionField;
      
      private string populationFormatField;
      
      [System.Xml.Serialization.XmlElementAttribute("Region", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
      public DiseaseSettingsRegion[] Region {
          get {
              return this.regionField;
          }
          set {
              this.regionField = value;
          }
      }
      
      [System.Xml.Serialization.XmlElementAttribute("DrugEffectiveness", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
      public DiseaseSettingsDrugEffectiveness[] DrugEffectiveness {
          get {
              return this.drugEffectivenessField;
          }
          set {
              this.drugEffectivenessField = value;
          }
      }
      
      [System.Xml.Serialization.XmlElementAttribute("DiseaseDrugIngredient")]
      public DiseaseDrugIngredient[] DiseaseDrugIngredient {
          get {
              return this.diseaseDrugIngredientField;
          }
          set {
              this.diseaseDrugIngredientField = value;
          }
      }
      
      public RankingPoints RankingPoints {
          get {
              return this.rankingPointsField;
          }
          set {
              this.rankingPointsField = value;
          }
      }
      
      [System.Xml.Serialization.XmlIgnore()]
      public System.TimeSpan PopulationInfectionTakenEvery {
          get {
              return this.populationInfectionTakenEveryField.TimeOfDay;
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
              this.populationInfectionTakenEveryField = System.DateTime.MinValue + tmp;
              if (days > 0) {
                  throw new System.NotSupportedException("Times > 24hrs not allowed here.");
              }
              if (isNegative)
              {
                  throw new System.NotSupportedException("Negative times not allowed here.");
              }
          }
      }

      [System.Xml.Serialization.XmlAttributeAttribute("PopulationInfectionTakenEvery")]
      public string PopulationInfectionTakenEveryForXmlSerialiser {
          get {
              return this.populationInfectionTakenEveryField.TimeOfDay.ToString();
          }
          set {
              var tmp = value;
              if (!string.IsNullOrEmpty(tmp) && tmp.Contains("+")) {
                  tmp = tmp.Substring(0, tmp.IndexOf("+"));
              }
              this.populationInfectionTakenEveryField = System.DateTime.MinValue + System.TimeSpan.Parse(tmp);
          }
      }
      
      [System.Xml.Serialization.XmlIgnore()]
      public System.TimeSpan FinalPopulationTakenAt {
          get {
              return this.finalPopulationTakenAtField.TimeOfDay;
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
              this.finalPopulationTakenAtField = System.DateTime.MinValue + tmp;
              if (days > 0) {
                  throw new System.NotSupportedException("Times > 24hrs not allowed here.");
              }
              if (isNegative)
              {
                  throw new System.NotSupportedException("Negative times not allowed here.");
              }
          }
      }

      [System.Xml.Serialization.XmlAttributeAttribute("FinalPopulationTakenAt")]
      public string FinalPopulationTakenAtForXmlSerialiser {
          get {
              return this.finalPopulationTakenAtField.TimeOfDay.ToString();
          }
          set {
              var tmp = value;
              if (!string.IsNullOrEmpty(tmp) && tmp.Contains("+")) {
                  tmp = tmp.Substring(0, tmp.IndexOf("+"));
              }
              this.finalPopulationTakenAtField = System.DateTime.MinValue + System.TimeSpan.Parse(tmp);
          }
      }
      
      [System.Xml.Serialization.XmlAttributeAttribute()]
      public int NumberBloodSamplesDeliveredBeforeCollectIngredients {
          get {
              return this.numberBloodSamplesDeliveredBeforeCollectIngredientsField;
          }
          set {
              this.numberBloodSamplesDeliveredBeforeCollectIngredientsField = value;
          }
      }
      
      [System.Xml.Serialization.XmlAttributeAttribute()]
      public int NumberBloodSamplesDeliveredToNotFail {
          get {
              return this.numberBloodSamplesDeliveredToNotFailField;
          }
          set {
              this.numberBloodSamplesDeliveredToNotFailField = value;
          }
      }
      
      [System.Xml.Serialization.XmlAttributeAttribute()]
      public bool OnceCuredNoReinfection {
          get {
              return this.onceCuredNoReinfectionField;
          }
          set {
              this.onceCuredNoReinfectionField = value;
          }
      }
      
      [System.Xml.Serialization.XmlAttributeAttribute()]
      public string PopulationFormat {
          get {
              return this.populationFormatField;
          }
          set {
              this.populationFormatField = value;
          }
      }
  }
}
