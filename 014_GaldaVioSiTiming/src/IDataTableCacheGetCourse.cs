/*
 * Declares one read-only property through which an implementer supplies a Course.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.Data;

namespace GaldaVio.SiTiming
{
	public interface IDataTableCacheGetCourse
	{
		Course Course
		{ get; }
	}
}
