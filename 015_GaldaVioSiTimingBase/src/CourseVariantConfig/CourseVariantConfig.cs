using System.CodeDom;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.ComponentModel;
using System;

namespace GaldaVio.SiTimingBase.CourseVariantConfig
{
	[GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
	[SerializableAttribute()]
	[DebuggerStepThroughAttribute()]
	[DesignerCategoryAttribute("code")]
	[XmlTypeAttribute(AnonymousType = true)]
	[XmlRootAttribute(Namespace = "", IsNullable = false)]
	public class CourseVariantConfig
	{

		[XmlArrayItemAttribute("FreeOrderSectionConfig", IsNullable = false)]
		public LinearWithFreeOrderSectionsConfigFreeOrderSectionConfig[] LinearWithFreeOrderSectionsConfig { get; set; }

		public MultiDisciplineScoreConfig MultiDisciplineScoreConfig { get; set; }

		[XmlElementAttribute("LapConfig")]
		public LapConfig[] LapConfig { get; set; }

		[XmlAttributeAttribute(Namespace = "http://www.w3.org/2001/XMLSchema-instance")]
		public string noNamespaceSchemaLocation = "CourseVariantConfig.xsd";

		public CourseVariantConfig()
		{
		}
	}
}
