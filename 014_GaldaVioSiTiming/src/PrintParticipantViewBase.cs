/*
 * Base class for participant print views. It adds an optional checkbox for printing flags in place
 * of country codes, and the checkbox is visible only when ShowPrintFlags is true.
 */
using System;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public abstract class PrintParticipantViewBase : PrintViewBase<SiTiming, SiTimingDatabase, 
        DataTableCacheGetEvent>
    {
        private CheckBox printFlags;

        public PrintParticipantViewBase(SiTiming application, View parentView, string jobName)
            : base(application, parentView, jobName)
        { }

        protected override void DelayedBuild()
        {
            base.DelayedBuild();
            printFlags = new CheckBox(this);
            printFlags.Text = "Print Flags instead of Country Codes?";
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            printFlags.Visible = ShowPrintFlags;
        }

        protected bool PrintFlags
        {
            // A checked box counts only while the option is shown, so derived jobs receive false
            // whenever it is hidden.
            get { return ShowPrintFlags && printFlags.Value; }
        }

        /// <summary>
        /// Overridable, so a derived view can change when the option is offered; by default it
        /// follows the combined event's UseCountry setting.
        /// </summary>
        protected virtual bool ShowPrintFlags
        {
            get { return DataTableCacheGet.Event.CombinedEvent.UseCountry; }
        }
    }
}
