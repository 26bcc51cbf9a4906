/*
 * Lists three race numbering settings: none, numbers, or unique numbers.
 */
namespace GaldaVio.SiTimingBase
{
	public enum RaceNumbers
	{
		NoRaceNumbers,
		RaceNumbers,
		UniqueRaceNumbers
	}
}
