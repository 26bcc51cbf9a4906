namespace GaldaVio.SiTimingBase.ComplexScoringConfig {
  using System.Xml.Serialization;

  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
  [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
  public partial class TimeLimitTotal {
      
      private RankingTime rankingTimeField;
      
      private int[] timeLimitNumberField;
      
      private string descriptionField;
      
      public RankingTime RankingTime {
          get {
              return this.rankingTimeField;
          }
          set {
              this.rankingTimeField = value;
          }
      }
      
      [System.Xml.Serialization.XmlElementAttribute("TimeLimitNumber", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
      public int[] TimeLimitNumber {
          get {
              return this.timeLimitNumberField;
          }
          set {
              this.timeLimitNumberField = value;
          }
      }
      
      [System.Xml.Serialization.XmlAttributeAttribute()]
      public string Description {
          get {
              return this.descriptionField;
          }
          set {
              this.descriptionField = value;
          }
      }
  }
}
