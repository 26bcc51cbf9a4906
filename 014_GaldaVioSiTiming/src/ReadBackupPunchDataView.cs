/*
 * Provides the view that reads backup punch memory from stations as master or slave and saves it.
 * It adds a report log that is hidden when the view opens, connects or enters slave mode, and is
 * shown only after a save completes, with that save's result. The save runs through the
 * application's background processor, and any exception is passed to its exception logger.
 */
using System;
using GaldaVio.Base;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
    public class ReadBackupPunchDataView : ReadBackupDataViewBase<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IEventInProgressView
    {
        /// <summary>
        /// Created in DelayedBuild; shown only after a save, with that save's report.
        /// </summary>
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
            // Base controls are built first, so the log is added after them.
            base.DelayedBuild();

            #region log
            this.log = new LogWindowReportable(this);
            #endregion
        }

        #endregion Delayed build

        public override string GetName()
        {
            const string name = "Read Punches";
            // The name records whether the view runs as slave or master.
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
            // The log from any earlier save is hidden when the view opens, when it connects and
            // when it enters slave mode.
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
            // Delegates to the base helper for the station configurations this view accepts.
            return GetAllowedPunchDataConfig(true, true, true);
        }

        protected override void SavePunches(ConfigBase stationConfig, PunchData[] punchDatas)
        {
            // Declared outside the delegates so the completion delegate can show what the work
            // delegate stored.
            ProcessingResultWithCount result = null;

            // The save runs in the background; result is assigned there and shown once it ends.
            this.Application.BackgroundProcess("Saving Backup Data to Memory",
                delegate()
                {
                    result = NonDownloadPunch.SaveBackupMemory(this.Application, this.DataTableCacheGet.Event, stationConfig, punchDatas);
                },
                delegate()
                {
                    // The log becomes visible only here, after the save, and shows that save's
                    // report.
                    this.log.Visible = true;
                    this.log.ShowReport(result);
                },
                this.Application.LogException);
        }
    }
}
