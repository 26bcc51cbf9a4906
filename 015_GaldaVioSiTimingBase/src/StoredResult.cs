/*
 * A serializable value type that pairs a variant name with its stored splits.
 */
using System;

namespace GaldaVio.SiTimingBase
{
	[Serializable]
	public struct StoredResult
	{
		public string VariantName;
		public StoredSplit[] Splits;
	}
}
