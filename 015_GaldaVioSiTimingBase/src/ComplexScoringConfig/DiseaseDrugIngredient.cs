namespace GaldaVio.SiTimingBase.ComplexScoringConfig {
  using System.Xml.Serialization;

  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
  [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
  public partial class DiseaseDrugIngredient {
      
      private string typeField;
      
      private decimal amountField;
      
      [System.Xml.Serialization.XmlAttributeAttribute()]
      public string Type {
          get {
              return this.typeField;
          }
          set {
              this.typeField = value;
          }
      }
      
      [System.Xml.Serialization.XmlAttributeAttribute()]
      public decimal Amount {
          get {
              return this.amountField;
          }
          set {
              this.amountField = value;
          }
      }
  }
}
