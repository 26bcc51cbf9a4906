/*
 * Gives a coarse compass direction between two points as up to two letters: N or S from the Y
 * change, then E or W from the X change. An axis whose change is within Margin adds no letter. So
 * moving from (0,0) to (0.001, 0.000005) gives "E", and Heading.None gives an empty string.
 */
using System;
using System.Linq;

namespace GaldaVio.GPS
{
	public class Heading
	{
		const double Margin = 0.00001;
		public static Heading None
		{
			get { return new Heading(); }
		}
        public static Heading CalcHeading(PointDouble from, PointDouble to)
		{
			var result = new Heading();
			var yDifference = to.Y - from.Y;
			if (Math.Abs(yDifference) > Margin)
			{
				result.isNorth = (yDifference > 0);
			}
			var xDifference = to.X - from.X;
			if (Math.Abs(xDifference) > Margin)
			{
				result.isEast = (xDifference > 0);
			}
			return result;
		}
		bool? isNorth = null;
		bool? isEast = null;
		private Heading()
		{ }
		public override string ToString()
		{
			String result = String.Empty;
			if (isNorth != null)
			{
				result += isNorth.Value ? "N" : "S";
			}
			if (isEast != null)
			{
				result += isEast.Value ? "E" : "W";
			}
			return result;
		}
	}
}
