/*
 * Implementers expose a single read-only Download, with no other members.
 */
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
    public interface IDataTableCacheGetDownload
    {
        Download Download { get; }
    }
}
