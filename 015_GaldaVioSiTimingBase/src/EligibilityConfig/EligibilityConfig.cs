using System;
using System.Xml.Serialization;

namespace GaldaVio.SiTimingBase.EligibilityConfig
{
	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
	[System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
	public class EligibilityFields
	{

		private EligibilityField[] eligibilityFieldField;

		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("EligibilityField")]
		public EligibilityField[] EligibilityField
		{
			get
			{
				return this.eligibilityFieldField;
			}
			set
			{
				this.eligibilityFieldField = value;
			}
		}
	}


	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
	[System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
	public class EligibilityField : INamedItem
	{

		private Int32 numberField;

		private String nameField;

		private String letterField;

		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public Int32 Number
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

		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public String Name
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

		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public String Letter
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

		public override String ToString()
		{
			return Name;
		}
	}
}
