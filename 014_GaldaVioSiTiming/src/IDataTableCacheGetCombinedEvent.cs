/*
 * Declares one read-only property through which an implementer supplies a CombinedEvent.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.Data;

namespace GaldaVio.SiTiming
{
	public interface IDataTableCacheGetCombinedEvent
	{
		CombinedEvent CombinedEvent
		{ get; }
	}
}
