/*
 * Declares one read-only property through which an implementer supplies an Event.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.Data;

namespace GaldaVio.SiTiming
{
	public interface IDataTableCacheGetEvent
	{
		Event Event
		{ get; }
	}
}
