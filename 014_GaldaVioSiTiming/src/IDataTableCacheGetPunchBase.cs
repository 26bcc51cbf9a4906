/*
 * Declares one read-only Punch property, typed as the implementer's chosen PunchBase subtype T.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.Data;

namespace GaldaVio.SiTiming
{
	public interface IDataTableCacheGetPunchBase<T>
			where T: PunchBase
	{
		T Punch
		{ get; }
	}
}
