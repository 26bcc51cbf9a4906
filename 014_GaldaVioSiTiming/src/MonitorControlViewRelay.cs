/*
 * Builds the relay monitor view. On initialise it caches, for each relay class and each leg, the
 * radio controls common to that leg's teams, and GetRadioControls merges the cached lists for the
 * chosen classes and legs. A class or leg change refreshes the radio-control list. A
 * category-results checkbox appears only when the event defines both a relay category type and a
 * category results type. RefreshData passes the stored result cache, selections and that flag to
 * GetDataRelayClasses, and the Behind column always applies and is shown as approximate.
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
    public class MonitorControlViewRelay : MonitorControlViewRelayBase
    {
        // controller
        private bool relayCategoryResultsAvailable;
        /// <summary>
        /// Keyed by relay class and then by leg number from 1 to the class's NumLegs; filled in
        /// InitialiseSelectionControls.
        /// </summary>
        private Dictionary<RelayClass, Dictionary<int, ControlMasterInterimResultVisit[]>> radioControlCourses;
        
        #region Controls
        private CheckBox relayCategoryResults;
        #endregion Controls

        public MonitorControlViewRelay(SiTiming application, WinBase.View parentView, bool testing)
            : base(application, parentView, testing)
        {
        }

        protected override void CreateSelectionControls()
        {
            // this.radioControls are created in base.CreateSelectionControls(), so do it before the radioControlCourseClasses declaration
            base.CreateSelectionControls();

            // The cache starts empty here and is filled on initialise, once the class list has its
            // data.
            radioControlCourses = new Dictionary<RelayClass, Dictionary<int, ControlMasterInterimResultVisit[]>>();

            #region relayCategoryResults
            // Its text is set on initialise from the event's relay category label.
            this.relayCategoryResults = new CheckBox(this);
            #endregion
        }

        protected override ControlMasterInterimResultVisit[] GetRadioControls(out bool selectionMade)
        {
            // Needs at least one class and one leg selected.
            selectionMade = relayClasses.Value.Length > 0 && relayLegNumbers.Value.Length > 0;

            List<ControlMasterInterimResultVisit> allRadioControls = new List<ControlMasterInterimResultVisit>();
            foreach (RelayClass relayClass in this.relayClasses.Value)
            {
                foreach (int legNo in this.relayLegNumbers.Value)
                {
                    // A selected leg can exceed a class's leg count when another selected class
                    // has more legs, e.g. leg 4 with a 3-leg class and a 4-leg class both chosen,
                    // so missing legs are skipped.
                    if (this.radioControlCourses[relayClass].ContainsKey(legNo))
                    {
                        foreach (ControlMasterInterimResultVisit controlMasterInterimResultVisit in this.radioControlCourses[relayClass][legNo])
                        {
                            // A visit shared by several classes or legs is added once, in
                            // first-seen order.
                            if (!allRadioControls.Contains(controlMasterInterimResultVisit))
                            {
                                allRadioControls.Add(controlMasterInterimResultVisit);
                            }
                        }
                    }
                }
            }

            return allRadioControls.ToArray();
        }

        /// <summary>
        /// parent function calls ConfigureSelectors();
        /// this function should take what's needed from the radio controls and apply it to the columns
        /// </summary>
        protected override void ChangeRelayClassOrLegs()
        {
            this.radioControls.RefreshData();
        }

        protected override void ChangeRadioControls()
        {
        }

        protected override void InitialiseSelectionControls()
        {
            base.InitialiseSelectionControls();

            Event _event = this.DataTableCacheGet.Event;

            if (_event.RelayCategoryType != null)
            {
                // Without a category type the checkbox keeps no label text, but it is also never
                // shown because availability requires that type.
                this.relayCategoryResults.Text = _event.RelayCategoryType.Label + " Results";
            }

            relayCategoryResultsAvailable = _event.RelayCategoryType != null && _event.RelayCategoryResultsType != null;

            // Cleared so a repeat initialise rebuilds the cache; the classes come from
            // relayClasses.Data, which the base initialise has just filled.
            this.radioControlCourses.Clear();
            // All classes are loaded once and passed to each team lookup instead of being fetched
            // per relay class.
            Class[] allClasses = Class.GetClassesForEventFast(_event, Course.GetCoursesForEvent(_event));
            foreach (CheckBoxList<RelayClass>.CheckBoxListData checkBoxListData in this.relayClasses.Data)
            {
                this.radioControlCourses.Add(checkBoxListData.Data, new Dictionary<int, ControlMasterInterimResultVisit[]>());
                RelayTeam[] teams = RelayTeam.GetRelayTeamsWithClassPreloaded(checkBoxListData.Data, allClasses, null);
                for (int legNumber = 1; legNumber <= checkBoxListData.Data.NumLegs; legNumber++)
                {
                    // Each leg gets the radio course common to that leg across the class's teams.
                    this.radioControlCourses[checkBoxListData.Data].Add(legNumber, CommentaryData.GetCommonRadioRelayCourse(teams, legNumber));
                }
            }
        }

        /// <summary>
        /// Controls all other than radioControls
        /// </summary>
        protected override void ConfigureSelectors()
        {
            base.ConfigureSelectors();
            // Shown only outside full screen and when category results are available.
            this.relayCategoryResults.Visible = !this.Application.IsFullScreen && this.relayCategoryResultsAvailable;
        }

        protected override CommentaryData[] RefreshData(TimeSpan refreshTime, TimeSpan recentIsAfter)
        {
            // Category results are requested only when available and checked, so a ticked box on
            // an event without them has no effect.
            return CommentaryData.GetDataRelayClasses(refreshTime, recentIsAfter, this.storedResultCache, this.radioControls.Value, this.relayClasses.Value, this.relayLegNumbers.Value, relayCategoryResultsAvailable && this.relayCategoryResults.Value).ReturnValue;
        }

        protected override bool ColumnApplies(int columnNo)
        {
            if (columnNo == this.columns.Result.Number)
            {
                return true;
            }
            if (columnNo == this.columns.Behind.Number)
            {
                // Unlike the individual view, Behind applies here without checking whether courses
                // can do time behinds.
                return true;
            }
            return base.ColumnApplies(columnNo);
        }

        protected override string ColumnValue(CommentaryData data, int columnNo)
        {
            if (columnNo == this.columns.Behind.Number)
            {
                // Relay time-behinds are always formatted as approximate.
                return data.EntryEvent.Event.CombinedEvent.FormatTimeBehind(data.TimeBehind, TimeBehindSettings.Approximate);
            }
            return base.ColumnValue(data, columnNo);
        }
    }
}
