using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
	/// <summary>
	/// The other half of the downloads screen: its construction (grid columns, sort orders, the
	/// details view that a row opens) and the restore of a deleted download.
	/// </summary>
	public partial class ManageDownloadsView
	{
		public ManageDownloadsView(SiTiming application, View parentView)
			: base(application, parentView, new int[] { 60, 60, 70, 90, 120, 90, 80, 60, 200 }, "View.gif",
				new SortOrder[] { SortOrder.Time, SortOrder.SiCard, SortOrder.DownloadStationCode, SortOrder.NumberControlPunches })
		{
			downloadDetailsView = new ManageDownloadDetailsView(application, this);
		}

		private partial class ManageDownloadDetailsView
		{
			private void RestoreDownloadConfirmed()
			{
				RunTransactionShowError(RestoreDownloadTransaction, Application.CloseView);
			}
		}
	}
}
