/*
 * Explicit values 0 to 2 fix the stored number of each option.
 */
namespace GaldaVio.SiTimingBase
{
	public enum DisqReasonModel
	{
		Orienteering = 0,
		DNFOnly = 1,
		DNFOnlyIncludeDNS = 2
	}
}
