/*
 * Declares one read-only property through which an implementer supplies a CardArchive.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.Data;

namespace GaldaVio.SiTiming
{
	public interface IDataTableCacheGetCardArchive
	{
		CardArchive CardArchive
		{ get; }
	}
}
