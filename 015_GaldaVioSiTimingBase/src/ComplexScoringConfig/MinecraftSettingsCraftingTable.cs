namespace GaldaVio.SiTimingBase.ComplexScoringConfig {
  using System.Xml.Serialization;

  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
  public partial class MinecraftSettingsCraftingTable {
      
      private MinecraftMaterial materialField;
      
      private int quantityField;
      
      [System.Xml.Serialization.XmlAttributeAttribute()]
      public MinecraftMaterial Material {
          get {
              return this.materialField;
          }
          set {
              this.materialField = value;
          }
      }
      
      [System.Xml.Serialization.XmlAttributeAttribute()]
      public int Quantity {
          get {
              return this.quantityField;
          }
          set {
              this.quantityField = value;
          }
      }
  }
}
