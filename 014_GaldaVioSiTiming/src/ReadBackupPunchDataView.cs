using System;
using GaldaVio.Base;
using GaldaVio.WinBase;
using GaldaVio.PDFReport;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// Reads punch data back from station memory, saves it, and shows a report of what was saved.
    /// </summary>
    public class ReadBackupPunchDataView : ReadBackupDataViewBase<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IEventInProgressView
    {
        private LogWindowReportable log;

        public ReadBackupPunchDataView(SiTiming application, View parentView, bool slave)
            : base(application, parentView, slave)
        {
        }

        #region Delayed build

        #region Member variables
        #region Controls
        #endregion Controls

        #endregion Member variables

        /// <summary>
        /// create those controls that don't affect appearance
        /// </summary>
        protected override void DelayedBuild()
        {
            base.DelayedBuild();

            #region log
            this.log = new LogWindowReportable(this);
            #endregion
        }

        #endregion Delayed build

        public override string GetName()
        {
            const string name = "Read Punches";
            if (this.Slave)
            {
                return name + " (Slave)";
            }
            else
            {
                return name + " (Master)";
            }
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            // The log is hidden at each stage that starts a new read so an earlier report is not
            // shown with new data.
            this.log.Visible = false;
        }

        protected override void PreConnect()
        {
            base.PreConnect();
            this.log.Visible = false;
        }

        protected override void PreSlave()
        {
            base.PreSlave();
            this.log.Visible = false;
        }

        protected override StationConfigCourse[] GetAllowedStationConfig()
        {
            // Passes true for all three options of the allowed punch-data station configurations.
            return GetAllowedPunchDataConfig(true, true, true);
        }

        protected override void FinishProcessDataPunchData(ConfigBase stationConfig, PunchData[] punchDatas)
        {
            ProcessingResultWithCount result = null;

            // The save runs inside the waiting display; result is assigned in the delegate and is
            // read once ShowWaiting returns.
            this.Application.WaitingControl.ShowWaiting("Saving Backup Data to Memory", 1,
                delegate()
                {
                    result = NonDownloadPunch.SaveBackupMemory(this.Application, this.DataTableCacheGet.Event, stationConfig, punchDatas);
                });

            this.log.Visible = true;
            this.log.ShowReport(result);
        }
    }
}
