/*
 * Moves the allocated start times of entries by the base class's TimeAdjustment, only for courses
 * whose common start control is ticked in a list. OpenViewShowData fills that list with the
 * distinct common start controls of the event's courses, sorted. DelayStartTimes then walks each
 * matching course's entries in start-time order and changes each entry in its own transaction,
 * counting amended and failed entries in the result. The view is hidden for events that do not use
 * allocated start times.
 */
using System;
using System.Collections.Generic;

using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class StartTimeDelayAllocatedView : StartTimeDelayViewBase
    {
        private CheckBoxList<ControlMaster> starts;

        public StartTimeDelayAllocatedView(SiTiming application, View parentView) : base(application, parentView)
        {

        }

        protected override void DelayedBuild()
        {
            this.starts = new CheckBoxList<ControlMaster>(this, CheckBoxListStyle.Vertical);
            this.starts.Label = "Start Control Masters";
            base.DelayedBuild();
        }

        public override string GetName()
        {
            return "Start Time Delay";
        }

        protected override bool CanShowView()
        {
            bool canShow = base.CanShowView();
            if (!base.DataTableCacheGet.Event.UseAllocatedStartTimes)
            {
                canShow = false;
            }
            return canShow;
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            // Several courses can share one start control, so each control is added once; a course
            // with no common start across all its variants adds nothing.
            List<ControlMaster> startControlMasters = new List<ControlMaster>();
            foreach (Course course in Course.GetCoursesForEvent(base.DataTableCacheGet.Event))
            {
                ControlMaster startControlMaster = course.CommonStartControlAllVariants;
                if (startControlMaster != null)
                {
                    if (!startControlMasters.Contains(startControlMaster))
                    {
                        startControlMasters.Add(startControlMaster);
                    }
                }
            }

            ControlMaster[] startControlMastersArray = startControlMasters.ToArray();
            Array.Sort(startControlMastersArray, ControlMaster.Compare);
            this.starts.SetDataDirect(startControlMastersArray);
        }

        protected override void DelayStartTimes(ProcessingResultWithCount result)
        {
            Event theEvent = base.DataTableCacheGet.Event;
            EntryEvent.EntryEventSorter originalSorter = new EntryEvent.EntryEventSorter(theEvent, EntryEvent.SortOrder.AllocatedStartTime);
            foreach (Course course in Course.GetCoursesForEvent(theEvent))
            {
                ControlMaster startForCourse = course.CommonStartControlAllVariants;
                // A course is processed only if it has a common start control and that control is
                // among the ticked ones.
                if ((startForCourse != null) && (Array.Exists(this.starts.Value, delegate (ControlMaster findStart) { return findStart == startForCourse; })))
                {
                    EntryEvent[] allEntries = EntryEvent.GetEntriesByCourse(course);
                    Array.Sort(allEntries, originalSorter);
                    // Entries are sorted by allocated start, earliest first, and a positive
                    // adjustment reverses that so the latest start moves first. For starts 10:00
                    // and 10:02 with +2 minutes, 10:02 becomes 10:04 before 10:00 becomes 10:02,
                    // so the two never hold the same time.
                    if (base.TimeAdjustment > TimeSpan.Zero)
                    {
                        Array.Reverse(allEntries);
                    }
                    foreach (EntryEvent ee in allEntries)
                    {
                        // Entries without an allocated start are skipped and are not counted in
                        // the result.
                        if (ee.AllocatedStartTime.HasValue)
                        {
                            // The transaction gets no entry argument; DelayEntryTransaction reads
                            // the entry from the cache sets made here for ee. These sets are
                            // removed after the transaction, so the next entry gets fresh ones. A
                            // failing entry records its exception and a Failed count, and the loop
                            // goes on.
                            View.DataTableCacheSetBase[] setEntryAndEntries = DataTableCacheSetEntryAndEntryEvent<DataTableCacheGetEvent>.SetEntryAndEntryEvent(this, ee);
                            base.RunTransaction(DelayEntryTransaction, delegate () { result.AddProcessed(ProcessingResultWithCount.CountType.Amended); }, delegate (Exception e) { result.AddError(e); result.AddProcessed(ProcessingResultWithCount.CountType.Failed); });
                            foreach (View.DataTableCacheSetBase set in setEntryAndEntries)
                            {
                                set.RemoveFromCache();
                            }

                        }
                    }
                }
            }
        }

        protected override void Recalc()
        {
        }

        private void ChangeEntry(DataTransaction transaction, DataTableCacheGetEntryEvent getEntryEvent)
        {
            EntryEvent ee = getEntryEvent.EntryEvent;
            ee.AllocatedStartTime = ee.AllocatedStartTime + base.TimeAdjustment;
            ee.Save(transaction, false, false);
        }

        private void DelayEntryTransaction(DataTransaction transaction)
        {
            this.ChangeEntry(transaction, new DataTableCacheGetEntryEvent(this));
        }


    }
}
