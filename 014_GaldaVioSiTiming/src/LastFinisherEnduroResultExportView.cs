/*
 * Uploads live enduro results whenever a new finisher is shown, and logs each upload's outcome.
 * The base last-finisher view calls ShowResults with the course or class results. Each upload
 * holds the last finisher plus the top N entries, built with the membership type picked on screen
 * and sent to the upload URL entered among the connection controls. The connection controls are
 * created before DelayedBuild makes the log window. OpenView resets the top N count and reloads
 * the membership types each time the view opens.
 */
using GaldaVio.SiTimingBase;
using System;
using System.Collections.Generic;

namespace GaldaVio.SiTiming
{
    public class LastFinisherEnduroResultExportView : LastFinisherFastViewBase, ICourseTypeRestrictedView
    {
        /// <summary>
        /// Seconds to wait for an upload; ShowResults multiplies it by 1000 before passing it on,
        /// so 10 becomes 10000.
        /// </summary>
        private const int TimeoutSeconds = 10;

        private WinBase.TextBoxText serviceURL;
        private RecentScoreboardControl recentScoreboardControl;
        private WinBase.TopNControl topN;
        private WinBase.ComboBox<MembershipType> membershipType;
        private WinBase.LogWindow logWindow;

        public LastFinisherEnduroResultExportView(SiTiming application, WinBase.View parentView, bool isRadio)
            : base(application, parentView, isRadio)
        {
            // Created here rather than with the other controls because both
            // CreateExtraConnectControls and the RecentScoreboardControl property need it.
            recentScoreboardControl = new RecentScoreboardControl(this);
        }

        protected override WinBase.SerialPortReaderViewBase<SiTiming>.ConnectionControl[] CreateExtraConnectControls()
        {
            // Keeps the base controls first and appends the upload settings after them.
            var controls = new List<WinBase.SerialPortReaderViewBase<SiTiming>.ConnectionControl>(base.CreateExtraConnectControls());

            serviceURL = new WinBase.TextBoxText(this);
            serviceURL.Label = "Upload URL";
            controls.Add(new WinBase.SerialPortReaderViewBase<SiTiming>.ConnectionControl(serviceURL, 1));

            controls.AddRange(recentScoreboardControl.CreateControls(null));

            topN = new WinBase.TopNControl(this);
            controls.Add(new WinBase.SerialPortReaderViewBase<SiTiming>.ConnectionControl(topN, 1));

            membershipType = EnduroResultLoaderViewBase.CreateMembershipTypeCombo(this);
            controls.Add(new WinBase.SerialPortReaderViewBase<SiTiming>.ConnectionControl(membershipType, 1));

            return controls.ToArray();
        }

        protected override void DelayedBuild()
        {
            base.DelayedBuild();

            logWindow = new WinBase.LogWindow(this, true);
            logWindow.MaxMessagesToDisplay = 50;
        }

        protected override WinBase.View.Action[] Actions
        {
            get
            {
                var actions = new List<WinBase.View.Action>(base.Actions);
                // Adds an action that shows the sample JSON file for the upload schema.
                actions.Add(Application.ShowSampleFile("enduroresult.json", "JSON schema"));
                return actions.ToArray();
            }
        }

        public bool CourseAllowed(SiTimingBase.Course course)
        {
            // Only courses that use stages can be picked for this view.
            return course.UseStages;
        }

        protected override void OpenView(bool closingChildView)
        {
            base.OpenView(closingChildView);

            // Resets top N to 20 on every open, so an earlier change to the count is discarded.
            topN.Value = 20;
            EnduroResultLoaderViewBase.RefreshMembershipTypes(this, membershipType);
        }

        protected override RecentScoreboardControl RecentScoreboardControl
        {
            get
            {
                return recentScoreboardControl;
            }
        }

        protected override void ShowResults(CourseClassResultsSet resultsSet, InterimResultSettings irs, EntryEvent[] results, EntryEvent lastFinisher)
        {
            // Nothing is uploaded unless there is both a result list and a last finisher.
            if (results != null && lastFinisher != null)
            {
                // True only when the results belong to a Course and not to some other course
                // class.
                bool useCourseDetails = resultsSet.CourseClass is Course;

                // Refreshes the cached tables so the helper reads current event data.
                DataTableCacheRefresh();

                EnduroResultHelper help = new EnduroResultHelper(DataTableCacheGet<SiTimingBase.Event>(), membershipType.Value);
                EnduroResultHelper.CourseInformationCache cache = new EnduroResultHelper.CourseInformationCache(resultsSet.CourseClass.CourseDetails);

                // The last finisher goes in first, so it is always part of the upload even if it
                // falls outside the top N.
                help.AddResultAlreadyWithPosition(cache, irs, useCourseDetails, lastFinisher);
                
                foreach (EntryEvent entry in RecentScoreboardControl.GetResultHelper(irs).ReturnTopN(results, topN.Value))
                {
                    // Skips the last finisher here because it was already added above, so it is
                    // not sent twice.
                    if (entry != lastFinisher)
                    {
                        help.AddResultAlreadyWithPosition(cache, irs, useCourseDetails, entry);
                    }
                }

                try
                {
                    string theResult = EnduroResultLoaderView.Upload(help, serviceURL.Value, TimeoutSeconds * 1000, false);
                    logWindow.LogMessage(theResult);
                }
                catch (Exception ex)
                {
                    Application.LogExceptionNonVocal(ex);
                    // Line breaks in the message become spaces so each failure takes one line in
                    // the log.
                    logWindow.LogMessage(Application.ExceptionMessage(ex).Replace("\r\n", " "));
                }
            }
        }
    }
}
