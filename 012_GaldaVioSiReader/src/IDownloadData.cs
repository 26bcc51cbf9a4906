/*
 * One card download: card number, all punches, status, completeness flag.
 */
namespace GaldaVio.Base
{
	public interface IDownloadData
	{
		int CardNumber { get; }
		IPunchData[] AllPunches { get; }
		PunchDataStatus DownloadStatus { get; }

		bool Incomplete { get; }
	}
}
