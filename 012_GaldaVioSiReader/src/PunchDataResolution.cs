/*
 * Three resolutions with implicit values 0, 1 and 2, in declared order.
 */
namespace GaldaVio.SiReader
{
	public enum PunchDataResolution
	{
		TwelveHr,
		FourWeek,
		FullDate,
	}
}
