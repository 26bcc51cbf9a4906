using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// TV feed for relays: one row per runner at each radio control of their leg, keyed by team
    /// number and leg, with the team's finish position in its relay class.
    /// </summary>
    public class TvFeedRelayView : TvFeedViewBase<RelayTeam>
    {
        private TvFeedCourseCache courseCache;
        private Class[] classes;

        public TvFeedRelayView(SiTiming application, View parentView, bool testing)
            : base(application, parentView, testing)
        {
        }

        public override string GetName()
        {
            // If the base name does not contain "TV Feed", it is returned unchanged.
            return base.GetName().Replace("TV Feed", "TV Feed Relay");
        }

        protected override bool CanShowView()
        {
            bool ok = base.CanShowView();
            if (!this.DataTableCacheGet.Event.IsRelay) ok = false;
            return ok;
        }

        protected override void StartCaching()
        {
            Event eventObj = this.DataTableCacheGet.Event;
            this.courseCache = new TvFeedCourseCache(eventObj);
            // The class list is read once here and reused by GetEntries, so teams are built with
            // their classes preloaded.
            this.classes = Class.GetClassesForEvent(eventObj);
        }

        protected override RelayTeam[] GetEntries(Dictionary<Guid, StoredResultCacheItem> storedResultCache)
        {
            List<RelayTeam> teams = new List<RelayTeam>();
            foreach (RelayClass relayClass in RelayClass.GetClassesForEvent(this.DataTableCacheGet.Event))
            {
                // Teams from every relay class go into one list, and positions are worked out
                // later per class.
                teams.AddRange(RelayTeam.GetRelayTeamsWithClassPreloaded(relayClass, this.classes, storedResultCache));
            }
            return teams.ToArray();
        }

        protected override EntryEvent[] GetEntryEvents(RelayTeam entry)
        {
            return entry.AllEntryEvents;
        }

        protected override ControlMaster[] GetIdentifierControlsForEntryEvent(EntryEvent entryEvent)
        {
            return this.courseCache.IdentifierControlsFor(entryEvent);
        }

        protected override InterimResultSettings[] GetInterimResultSettingsForEntryEvent(EntryEvent entryEvent)
        {
            return this.courseCache.SettingsFor(entryEvent);
        }

        /// <summary>
        /// Team positions are worked out per relay class, over the teams already read.
        /// </summary>
        protected override RelayTeam[] GetResultsAtFinish(RelayTeam[] entries)
        {
            List<RelayTeam> results = new List<RelayTeam>();
            foreach (RelayClass relayClass in RelayClass.GetClassesForEvent(this.DataTableCacheGet.Event))
            {
                // Ranking only the teams of this class keeps positions from mixing across relay
                // classes.
                RelayTeam[] teamsInClass = Array.FindAll(entries, team => team.RelayClass == relayClass);
                // Results come out grouped in relay class order.
                results.AddRange(RelayTeam.GetResults(relayClass, entries: teamsInClass).ReturnValue);
            }
            return results.ToArray();
        }

        /// <summary>
        /// The team's result at the finish is that of its last leg.
        /// </summary>
        protected override EntryEvent GetEntryEventForResultAtFinish(RelayTeam result)
        {
            // Legs are numbered from 1, so NumLegs is the last leg. For example, a 3-leg relay
            // uses leg 3.
            return result.GetResultForLegNumber(result.RelayClass.NumLegs);
        }

        protected override string BibNumberForDisplay(RelayTeam entry)
        {
            // The team number stands in for the bib number.
            return entry.TeamNumber.ToString();
        }

        protected override string RelayLegNumber(EntryEvent entryEvent)
        {
            // Only the leg number is given, so parallel runners on one leg share the same value.
            return entryEvent.RelayLegAndParallelNumber.LegNumber.ToString();
        }

        protected override Position Position(RelayTeam result)
        {
            return result.Position;
        }

        protected override string EntryLegend(EntryEvent entryEvent)
        {
            // For example, team 12 on leg 3 gives "12-3" followed by the runner's name.
            return entryEvent.RelayTeam.TeamNumber + "-" + entryEvent.RelayLegAndParallelNumber.LegNumber + " " + entryEvent.Entry.NameForDisplay;
        }
    }
}
