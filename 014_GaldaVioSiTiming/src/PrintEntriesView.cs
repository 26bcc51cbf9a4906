/*
 * Prints the event's entries in an order the user picks. DelayedBuild adds a sort drop-down after
 * the base controls, and OpenViewShowData fills it with only the sort orders that apply to the
 * current event. Print passes the chosen order and the inherited flags setting to the entries
 * print job.
 */
using System.Collections.Generic;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using GaldaVio.Base;

namespace GaldaVio.SiTiming
{
    public class PrintEntriesView : PrintParticipantViewBase
    {
        /// <summary>
        /// Recomputed each time data is shown; it decides whether sorting by class is offered.
        /// </summary>
        private bool anyTrueClasses;
        private DropDownList<EntryEvent.SortOrder> sortBy;

        public PrintEntriesView(SiTiming application, View parentView)
            : base(application, parentView, "Entries")
        { }

        protected override void DelayedBuild()
        {
            base.DelayedBuild();
            sortBy = new DropDownList<EntryEvent.SortOrder>(this);
            // Set to pick the first entry on clear. That entry is Class when it was offered and
            // Category otherwise.
            sortBy.BlankMode = DropDownListBlankMode.PickFirstOnClear;
            sortBy.Label = "Sort by";
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            Event eventObj = DataTableCacheGet.Event;
            anyTrueClasses = Class.AreAnyTrueClasses(Class.GetClassesForEvent(eventObj));
            // Options are added in a fixed order. Category and Name are always present, and the
            // others appear only when the event supports them. For example, an event with no true
            // classes, no bib numbers and no allocated start times offers only Category, any Club
            // option and Name.
            List <DropDownList<EntryEvent.SortOrder>.DropDownListData> data = new List<DropDownList<EntryEvent.SortOrder>.DropDownListData>();
            if (anyTrueClasses)
                data.Add(new DropDownList<EntryEvent.SortOrder>.DropDownListData(EntryEvent.SortOrder.Class));
            data.Add(new DropDownList<EntryEvent.SortOrder>
                .DropDownListData(EntryEvent.SortOrder.Category));
            if (eventObj.BibNumberApplies(true))
                data.Add(new DropDownList<EntryEvent.SortOrder>
                    .DropDownListData(EntryEvent.SortOrder.BibNumber));
            if (eventObj.UseAllocatedStartTimes)
                data.Add(new DropDownList<EntryEvent.SortOrder>
                    .DropDownListData(EntryEvent.SortOrder.AllocatedStartTime));
            // The club option is labelled with the club type's own label.
            if (eventObj.CombinedEvent.ClubType != null)
                data.Add(new DropDownList<EntryEvent.SortOrder>
                    .DropDownListData(eventObj.CombinedEvent.ClubType.Label, EntryEvent.SortOrder.Club));
            data.Add(new DropDownList<EntryEvent.SortOrder>
                .DropDownListData(EntryEvent.SortOrder.Name));
            sortBy.Data = data.ToArray();
        }

        protected override PrintJobBase Print(PrintJobParameters printJobParameters)
        {
            return new PrintEntries(Application, printJobParameters, DataTableCacheGet.Event, 
                PrintFlags, sortBy.Value);
        }
    }
}
