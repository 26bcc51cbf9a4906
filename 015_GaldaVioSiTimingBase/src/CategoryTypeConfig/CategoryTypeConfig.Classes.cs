using System.Xml.Serialization;

namespace GaldaVio.SiTimingBase.CategoryTypeConfig {
  /// <remarks/>
  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
  [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
  public class GenderRequirement
  {
    private Gender genderField;

    private int minNumberField;

    private int maxNumberField;

    public GenderRequirement()
    {
      this.minNumberField = 1;
      this.maxNumberField = 99;
    }


    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public Gender Gender
    {
      get
      {
        return this.genderField;
      }
      set
      {
        this.genderField = value;
      }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(1)]
    public int MinNumber
    {
      get
      {
        return this.minNumberField;
      }
      set
      {
        this.minNumberField = value;
      }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(99)]
    public int MaxNumber
    {
      get
      {
        return this.maxNumberField;
      }
      set
      {
        this.maxNumberField = value;
      }
    }
  }
}
