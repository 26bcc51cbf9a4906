/*
 * Plain value holder: a maximum, a contiguous count, missing numbers.
 */
namespace GaldaVio.SiTimingBase
{
	public struct ContiguousPacketStatus
  {
		public int Max;
		public int Contiguous;
		public int[] Missing;
	}
}
