using System;
using System.Xml.Serialization;


namespace GaldaVio.SiTimingBase
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class EligibilityField : INamedItem
    {
        private int numberField;

        private string nameField;

        private string letterField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Number
        {
            get
            {
                return this.numberField;
            }
            set
            {
                this.numberField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Letter
        {
            get
            {
                return this.letterField;
            }
            set
            {
                this.letterField = value;
            }
        }

        public override string ToString()
        {
            return this.Name;
        }
    }


}
