/*
 * Treats two punches as duplicates when Siid, CodeNumber, OperatingMode and PunchDateTime all
 * match. The hash XORs the same four fields, so equal punches hash alike.
 */
using System.Collections.Generic;

namespace GaldaVio
{
	public class DistinctCardPunchDataComparer : IEqualityComparer<CardPunchData>
	{
		public bool Equals(CardPunchData x, CardPunchData y)
		{
			if(x == null && y == null) return true;
			if(x == null || y == null) return false;

			return x.Siid == y.Siid &&
					x.CodeNumber == y.CodeNumber &&
					x.OperatingMode == y.OperatingMode &&
					x.PunchDateTime == y.PunchDateTime;
		}

		public int GetHashCode(CardPunchData obj)
		{
			return obj.Siid.GetHashCode() ^ obj.CodeNumber.GetHashCode() ^ obj.OperatingMode.GetHashCode() ^ obj.PunchDateTime.GetHashCode();
		}
	}

}
