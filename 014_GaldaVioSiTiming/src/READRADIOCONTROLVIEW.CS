namespace GaldaVio.SiTiming
{
	using Base;
	using Data;
	using WinBase;
	using static Data.Database;

	public class ReadRadioControlView : ReadRadioControlViewBase<SiTiming, SiTimingBase.SiTimingDatabase, DataTableCacheGetEvent>, IEventInProgressView
	{
		public ReadRadioControlView(SiTiming application, View parentView, bool isRadio) : base(application, parentView, isRadio)
		{
		}

		protected override void SavePunch(PunchData punchData)
		{
			this.Application.ClearMessages();

			this.DataTableCacheRefresh();

			this.RunTransactionShowError(delegate(DataTransaction transaction) {
				NonDownloadPunchSave.Save(transaction, this.DataTableCacheGet.Event, punchData);
				}, null);
		}

		protected override StationConfigCourse[] GetAllowedStationConfig()
		{
			return GetAllowedPunchDataConfig(true, true, true);
		}
	}
}
