/*
 * Operator-attended card download view that adds a clock label to the download behaviour of
 * DownloadCardViewBase. On each data check it reads the reader's last station time and keeps it
 * when its DateTime changes. It then shows the local time shifted by that reading's Difference, so
 * the operator can compare it with the timing stations.
 */
using GaldaVio.Base;
using GaldaVio.WinBase;
using System;

namespace GaldaVio.SiTiming
{
    /// <summary>Download Card View</summary>
    public class DownloadCardView : DownloadCardViewBase
    {
        private DataLabel tickingClock;
        private StationTime lastStationTime;

        /// <summary>Download Card View</summary>
        public DownloadCardView(SiTiming application, View parentView)
            : base(application, parentView, false, ParticipantInteraction.Present)
        {}

        /// <summary>Create the control, after the db connection.</summary>
        protected override void CreateOtherDownloadCardControls()
        {
            tickingClock = new DataLabel(this);
            tickingClock.SetFont(Label.FontType.Default, System.Drawing.Color.Black);
        }

        /// <summary>Get the view's name</summary>
        public override string GetName()
        {
            return "Download SI-Cards";
        }

        /// <summary>Called before the connection is made</summary>
        protected override void PreConnect()
        {
            base.PreConnect();
            // Both values at DateTime.MinValue act as a starting marker that any real reading with
            // a different DateTime replaces; CheckForData dereferences this field, so it relies on
            // this having run first.
            lastStationTime = new StationTime(DateTime.MinValue, DateTime.MinValue);
        }

        /// <summary>Called to check for card data</summary>
        protected override void CheckForData()
        {
            StationTime newStationTime = Reader.GetLastTime();
            if (newStationTime != null)
            {
                if (newStationTime.DateTime != lastStationTime.DateTime)
                {
                    lastStationTime = newStationTime;
                }

                // The label is refreshed on every check, even when the reading is unchanged, using
                // the stored offset.
                tickingClock.Text = "Download time: " + (DateTime.Now + lastStationTime.Difference).ToString() + " (this should match the time set in the timing stations)";
            }

            base.CheckForData();
        }
    }
}
