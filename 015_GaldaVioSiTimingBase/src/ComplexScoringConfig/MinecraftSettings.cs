namespace GaldaVio.SiTimingBase.ComplexScoringConfig {
  using System.Xml.Serialization;

  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
  [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
  public partial class MinecraftSettings {
      
      private MinecraftSettingsCraftingTable craftingTableField;
      
      private MinecraftSettingsNotBuiltType notBuiltTypeField;
      
      private MinecraftSettingsEndoChallenge endoChallengeField;
      
      private MinecraftSettingsObject[] objectField;
      
      [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
      public MinecraftSettingsCraftingTable CraftingTable {
          get {
              return this.craftingTableField;
          }
          set {
              this.craftingTableField = value;
          }
      }
      
      [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
      public MinecraftSettingsNotBuiltType NotBuiltType {
          get {
              return this.notBuiltTypeField;
          }
          set {
              this.notBuiltTypeField = value;
          }
      }
      
      [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
      public MinecraftSettingsEndoChallenge EndoChallenge {
          get {
              return this.endoChallengeField;
          }
          set {
              this.endoChallengeField = value;
          }
      }
      
      [System.Xml.Serialization.XmlElementAttribute("Object", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
      public MinecraftSettingsObject[] Object {
          get {
              return this.objectField;
          }
          set {
              this.objectField = value;
          }
      }
  }
}
