using System;
using System.Xml.Serialization;

namespace GaldaVio.SiTimingBase
{
	[Serializable()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
	public enum BadgeStandardsExport
	{
		/// <remarks/>
		None,
		/// <remarks/>
		LevelA,
		/// <remarks/>
		LevelB,
	}
}
