/*
 * Builds a simplified relay monitor whose radio controls are every interim-result control master
 * of the event, whatever classes or legs are chosen. Because of this, neither class, leg nor
 * radio-control changes need any extra work here. RefreshData passes the radio-control, class and
 * leg selections to GetDataRelayClassesSimple, without stored result cache or category results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.SiTimingBase;
using static GaldaVio.SiTimingBase.CommentaryData;

namespace GaldaVio.SiTiming
{
    public class MonitorControlViewRelaySimple : MonitorControlViewRelayBase
    {
        public MonitorControlViewRelaySimple(SiTiming application, WinBase.View parentView, bool testing)
            : base(application, parentView, testing)
        {
        }

        protected override ControlMasterInterimResultVisit[] GetRadioControls(out bool selectionMade)
        {
            // Always true because the list does not depend on class or leg choices; the base
            // NothingSelected still checks both lists.
            selectionMade = true;

            List<ControlMasterInterimResultVisit> allRadioControls = new List<ControlMasterInterimResultVisit>();
            foreach (ControlMaster controlMaster in this.DataTableCacheGet.Event.GetControlMastersInterimResults())
            {
                // Each control master is wrapped as a visit with the constant arguments false and
                // null.
                allRadioControls.Add(new ControlMasterInterimResultVisit(controlMaster, false, null));
            }

            return allRadioControls.ToArray();
        }

        protected override void ChangeRelayClassOrLegs()
        {
        }

        // radio controls do not vary with council or category setting for relay view, so no need to refresh radio controls - nor to call here
        protected override void ChangeRadioControls()
        {
        }

        protected override string ViewName
        {
            get
            {
                // The suffix separates this view's name from the full relay view.
                return base.ViewName + " Simple";
            }
        }

        protected override CommentaryData[] RefreshData(TimeSpan refreshTime, TimeSpan recentIsAfter)
        {
            return CommentaryData.GetDataRelayClassesSimple(refreshTime, recentIsAfter, this.radioControls.Value, this.relayClasses.Value, this.relayLegNumbers.Value); 

        }
    }
}
