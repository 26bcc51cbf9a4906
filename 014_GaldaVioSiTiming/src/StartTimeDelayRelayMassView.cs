/*
 * Shifts the mass start time of each relay class of the event that has one by the base class's
 * TimeAdjustment, with each class in its own transaction. Afterwards it rechecks those classes
 * through Recalculator. The view is hidden for events that are not relays.
 */
using System;
using System.Collections.Generic;

using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class StartTimeDelayRelayMassView : StartTimeDelayViewBase
    {
        public StartTimeDelayRelayMassView(SiTiming application, View parentView) : base(application, parentView)
        {

        }

        public override string GetName()
        {
            return "Relay Start Time Delay";
        }

        protected override bool CanShowView()
        {
            bool canShow = base.CanShowView();
            if (!base.DataTableCacheGet.Event.IsRelay)
            {
                canShow = false;
            }
            return canShow;
        }

        /// <summary>
        /// Classes without a mass start time are left out, so they are neither changed nor
        /// rechecked.
        /// </summary>
        private RelayClass[] GetRelayClassesWithMassStartTime()
        {
            List<RelayClass> relayClassesWithMassStart = new List<RelayClass>();
            foreach (RelayClass relayClass in RelayClass.GetClassesForEvent(base.DataTableCacheGet.Event))
            {
                if (relayClass.MassStartTime.HasValue)
                {
                    relayClassesWithMassStart.Add(relayClass);
                }
            }
            return relayClassesWithMassStart.ToArray();
        }

        protected override void DelayStartTimes(ProcessingResultWithCount result)
        {
            foreach (RelayClass relayClass in this.GetRelayClassesWithMassStartTime())
            {
                // DelayRelayClassTransaction gets the class from the cache set made here, not as
                // an argument. Removing the set after the transaction leaves the next class with
                // its own set. A failure adds the exception and a Failed count, and the loop
                // continues with the next class.
                DataTableCacheSetRelayClass setRelayClass = new DataTableCacheSetRelayClass(this, relayClass);
                base.RunTransaction(DelayRelayClassTransaction, delegate () { result.AddProcessed(ProcessingResultWithCount.CountType.Amended); }, delegate (Exception e) { result.AddError(e); result.AddProcessed(ProcessingResultWithCount.CountType.Failed); });
                setRelayClass.RemoveFromCache();
            }
        }

        protected override void Recalc()
        {
            // Rebuilds the list of classes with a mass start and hands it to the relay class
            // recheck.
            Recalculator.RecalcCheckRelayClasses(base.Application, GetRelayClassesWithMassStartTime(), null);
        }

        private void ChangeRelayClass(DataTransaction transaction, DataTableCacheGetRelayClass getRelayClass)
        {
            RelayClass rc = getRelayClass.RelayClass;
            rc.MassStartTime = rc.MassStartTime + base.TimeAdjustment;
            rc.Save(transaction, false, false);
        }

        private void DelayRelayClassTransaction(DataTransaction transaction)
        {
            this.ChangeRelayClass(transaction, new DataTableCacheGetRelayClass(this));
        }
    }
}
