/*
 * Shared base for relay monitor views, holding a vertical checkbox list of relay classes and one
 * of leg numbers. The leg list is rebuilt from the selected classes, so it only offers legs that
 * some chosen class has, and it keeps earlier leg choices that still exist. A class change
 * rebuilds the legs and then calls the abstract ChangeRelayClassOrLegs, a leg change calls it
 * directly, and both are skipped while the view is opening. The view refuses to show for a
 * non-relay event, reports nothing selected when either list is empty, adds a class label when
 * only some classes are chosen, and supplies team, category, class and next-leg columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using static GaldaVio.SiTimingBase.CommentaryData;

namespace GaldaVio.SiTiming
{
    public abstract class MonitorControlViewRelayBase : MonitorControlViewBase
    {
        #region Control s
        /// <summary>
        /// Classes and legs are protected so subclasses can read their values for radio controls
        /// and data queries.
        /// </summary>
        protected CheckBoxList<RelayClass> relayClasses;
        protected CheckBoxList<int> relayLegNumbers;
        #endregion

        public MonitorControlViewRelayBase(SiTiming application, WinBase.View parentView, bool testing)
            : base(application, parentView, testing)
        {
        }

        /// <summary>
        /// called once, when the view is first opened.
        /// controls should be created, not assigned values
        /// </summary>
        protected override void CreateSelectionControls()
        {
            #region relayClasses
            // The class list is capped at a height of 200, while the leg list has no cap.
            this.relayClasses = new CheckBoxList<RelayClass>(this, CheckBoxListStyle.Vertical);
            this.relayClasses.ChangeDelegate = new CheckBoxList<RelayClass>.CheckBoxListChangedDelegate(ChangeRelayClasses);
            this.relayClasses.MaxHeight = 200;
            this.relayClasses.Label = "Classes";
            #endregion relayClasses

            #region relayLegNos
            this.relayLegNumbers = new CheckBoxList<int>(this, CheckBoxListStyle.Vertical);
            this.relayLegNumbers.ChangeDelegate = new CheckBoxList<int>.CheckBoxListChangedDelegate(ChangeRelayLegNumbers);
            this.relayLegNumbers.Label = "Legs";
            #endregion
            
            // Both lists exist before the base controls are created, so base code that runs during
            // creation can see them.
            base.CreateSelectionControls();
        }

        private void ChangeRelayClasses()
        {
            if (!this.IsOpening)
            {
                // Legs are rebuilt before the subclass reacts, so it sees leg choices that match
                // the new classes.
                RefreshRelayLegs();

                ChangeRelayClassOrLegs();
            }
        }

        private void ChangeRelayLegNumbers()
        {
            if (!this.IsOpening)
            {
                ChangeRelayClassOrLegs();
            }
        }

        private void RefreshRelayClasses()
        {
            List<CheckBoxList<RelayClass>.CheckBoxListData> newData = new List<CheckBoxList<RelayClass>.CheckBoxListData>();
            // Every relay class of the event is listed unchecked, then the legs are rebuilt to
            // match.
            foreach (RelayClass relayClass in RelayClass.GetClassesForEvent(this.DataTableCacheGet.Event))
            {
                newData.Add(new CheckBoxList<RelayClass>.CheckBoxListData(relayClass.Name, relayClass, false));
            }
            this.relayClasses.Data = newData.ToArray();
            RefreshRelayLegs();
        }

        private void RefreshRelayLegs()
        {
            // Legs are the union of 1..NumLegs over the selected classes; for example, classes
            // with 3 and 4 legs give legs 1 to 4.
            List<int> allLegs = new List<int>();
            foreach (RelayClass relayClass in this.relayClasses.Value)
            {
                for (int legNo = 1; legNo <= relayClass.NumLegs; legNo++)
                {
                    if (!allLegs.Contains(legNo))
                    {
                        allLegs.Add(legNo);
                    }
                }
            }
            // Previously checked legs are kept only if still offered; for example, if leg 4 was
            // checked and the only 4-leg class is unselected, leg 4 disappears from both data and
            // value.
            List<int> value = new List<int>(this.relayLegNumbers.Value);
            List<CheckBoxList<int>.CheckBoxListData> newData = new List<CheckBoxList<int>.CheckBoxListData>();
            List<int> newValue = new List<int>();
            int[] sortedLegs = allLegs.ToArray();
            Array.Sort(sortedLegs);
            foreach (int legNo in sortedLegs)
            {
                // Each leg is labelled "Leg n" and starts unchecked; checks come only from
                // newValue.
                newData.Add(new CheckBoxList<int>.CheckBoxListData("Leg " + legNo.ToString(), legNo, false));
                if (value.Contains(legNo))
                {
                    newValue.Add(legNo);
                }
            }
            this.relayLegNumbers.Data = newData.ToArray();
            this.relayLegNumbers.Value = newValue.ToArray();
        }

        protected override bool CanShowView()
        {
            bool canShow = base.CanShowView();
            // A non-relay event can never show this view, whatever the base decides.
            if (!this.DataTableCacheGet.Event.IsRelay)
            {
                canShow = false;
            }
            return canShow;
        }

        protected override void InitialiseSelectionControls()
        {
            base.InitialiseSelectionControls();

            // Runs after the base initialise so the class list is filled from the current event.
            RefreshRelayClasses();
        }

        protected override void ConfigureSelectors()
        {
            base.ConfigureSelectors();

            this.relayClasses.Visible = !this.Application.IsFullScreen;
            this.relayLegNumbers.Visible = !this.Application.IsFullScreen;
        }

        protected abstract void ChangeRelayClassOrLegs();

        protected override bool NothingSelected
        {
            get
            {
                // Either list being empty counts as nothing selected, in addition to the base
                // conditions.
                return base.NothingSelected
                    || this.relayClasses.Value.Length == 0
                    || this.relayLegNumbers.Value.Length == 0;
            }
        }

        protected override string[] SelectionLabels
        {
            get 
            {
                List<string> selectionLabels = new List<string>(base.SelectionLabels);
                RelayClass[] selectedRelayClasses = this.relayClasses.Value;
                // A label is added only when some but not all classes are chosen; for example, one
                // of five gives "Class: A", two give "Classes: A, B", and none or all add nothing.
                if (selectedRelayClasses.Length > 0 && selectedRelayClasses.Length != this.relayClasses.Count)
                {
                    string selectedClassesLabel = "Class";
                    if (selectedRelayClasses.Length > 1)
                    {
                        selectedClassesLabel += "es";
                    }
                    selectedClassesLabel += ": " + CommonFunctions.GenericJoin<RelayClass>(", ", selectedRelayClasses,
                        delegate(RelayClass relayClass) { return relayClass.Name; });
                    selectionLabels.Add(selectedClassesLabel);
                }
                return selectionLabels.ToArray();
            }
        }

        protected override bool ColumnApplies(int columnNo)
        {
            if (columnNo == this.columns.TeamName.Number)
            {
                return true;
            }
            if (columnNo == this.columns.RelayCategory.Number)
            {
                // The relay category column applies only when the event defines a relay category
                // type.
                return this.DataTableCacheGet.Event.RelayCategoryType != null;
            }
            if (columnNo == this.columns.RelayClass.Number)
            {
                return true;
            }
            if (columnNo == this.columns.NextLeg.Number)
            {
                return true;
            }
            return base.ColumnApplies(columnNo);
        }

        protected override string ColumnValue(CommentaryData data, int columnNo)
        {
            if (columnNo == this.columns.TeamName.Number)
            {
                return data.EntryEvent.RelayTeam.TeamName;
            }
            if (columnNo == this.columns.RelayCategory.Number)
            {
                return data.EntryEvent.RelayTeam.Category;
            }
            if (columnNo == this.columns.RelayClass.Number)
            {
                return data.EntryEvent.RelayTeam.RelayClass.Name;
            }
            if (columnNo == this.columns.NextLeg.Number)
            {
                // On any leg but the last, the next leg's runners are shown, and parallel runners
                // on that leg are joined with "/".
                if (data.EntryEvent.RelayLegAndParallelNumber.LegNumber < data.EntryEvent.RelayTeam.RelayClass.NumLegs)
                {
                    return CommonFunctions.GenericJoin<EntryEvent>("/", data.EntryEvent.RelayTeam.GetAllEntryEventsForLegNumber(data.EntryEvent.RelayLegAndParallelNumber.LegNumber + 1),
                        delegate(EntryEvent entryEvent) { return entryEvent.Entry.NameForDisplay; });
                }
                else
                {
                    // On the last leg the team's entry master names are joined with ", " with the
                    // final name removed.
                    List<string> entryMasterNames = new List<string>(data.EntryEvent.RelayTeam.EntryMasterNames);
                    entryMasterNames.RemoveAt(entryMasterNames.Count - 1);
                    return String.Join(", ", entryMasterNames.ToArray());
                }
            }
            return base.ColumnValue(data, columnNo);
        }
    }
}
