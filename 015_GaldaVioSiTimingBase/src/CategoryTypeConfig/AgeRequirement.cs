using System.Xml.Serialization;

namespace GaldaVio.SiTimingBase.CategoryTypeConfig {

  /// <remarks/>
  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
  [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
  public class AgeRequirement
  {

    private int minAgeField;

    private int maxAgeField;

    public AgeRequirement()
    {
      this.minAgeField = 0;
      this.maxAgeField = 99;
    }
    

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(0)]
    public int MinAge
    {
      get
      {
        return this.minAgeField;
      }
      set
      {
        this.minAgeField = value;
      }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(99)]
    public int MaxAge
    {
      get
      {
        return this.maxAgeField;
      }
      set
      {
        this.maxAgeField = value;
      }
    }
  }    
}
