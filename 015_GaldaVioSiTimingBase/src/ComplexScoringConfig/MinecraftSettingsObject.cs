namespace GaldaVio.SiTimingBase.ComplexScoringConfig {
  using System.Xml.Serialization;

  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
  public partial class MinecraftSettingsObject {
      
      private MinecraftSettingsObjectSequence[] sequenceField;
      
      private MinecraftSettingsObjectBuiltCraftingTable builtCraftingTableField;
      
      private MinecraftSettingsObjectNotBuiltCraftingTable notBuiltCraftingTableField;
      
      private string nameField;
      
      private MinecraftObjectType typeField;
      
      [System.Xml.Serialization.XmlElementAttribute("Sequence", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
      public MinecraftSettingsObjectSequence[] Sequence {
          get {
              return this.sequenceField;
          }
          set {
              this.sequenceField = value;
          }
      }
      
      [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
      public MinecraftSettingsObjectBuiltCraftingTable BuiltCraftingTable {
          get {
              return this.builtCraftingTableField;
          }
          set {
              this.builtCraftingTableField = value;
          }
      }
      
      [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
      public MinecraftSettingsObjectNotBuiltCraftingTable NotBuiltCraftingTable {
          get {
              return this.notBuiltCraftingTableField;
          }
          set {
              this.notBuiltCraftingTableField = value;
          }
      }
      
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
      public MinecraftObjectType Type {
          get {
              return this.typeField;
          }
          set {
              this.typeField = value;
          }
      }
  }
}
