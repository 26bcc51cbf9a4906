/*
 * Bit flags for activity handling, where Off means no flag is set and the two other values can be
 * combined.
 */
using System;
using System.Xml.Serialization;

namespace GaldaVio.SiTimingBase
{
	[Flags]
	public enum ActivityOptions
	{
		/// <remarks/>
		Off = 0,
		/// <remarks/>
		UseActivityReporting = 1,
        /// <remarks/>
        SortActivitiesAlphabetically = 16,
	}

}
