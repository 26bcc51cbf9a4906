using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// TV feed for individual events: one row per competitor at each radio control of their
    /// course, with the finish positions of their class.
    /// </summary>
    public class TvFeedView : TvFeedViewBase<EntryEvent>
    {
        private TvFeedCourseCache courseCache;
        /// <summary>
        /// Kept from the last GetEntries call so finish positions are worked out against the same
        /// stored results. It is null until GetEntries has run.
        /// </summary>
        private Dictionary<Guid, StoredResultCacheItem> storedResultCache;

        public TvFeedView(SiTiming application, View parentView, bool testing)
            : base(application, parentView, testing)
        {
        }

        protected override bool CanShowView()
        {
            bool ok = base.CanShowView();
            // Relay events are refused because this feed gives one row per individual entry and
            // never fills in a leg.
            if (this.DataTableCacheGet.Event.IsRelay) ok = false;
            return ok;
        }

        protected override void StartCaching()
        {
            // Courses are read once here. Courses added later give no radio controls and no
            // identifier controls until the feed is started again.
            this.courseCache = new TvFeedCourseCache(this.DataTableCacheGet.Event);
        }

        protected override EntryEvent[] GetEntries(Dictionary<Guid, StoredResultCacheItem> storedResultCache)
        {
            this.storedResultCache = storedResultCache;
            List<EntryEvent> entries = new List<EntryEvent>();
            foreach (Class classObj in Class.GetClassesForEvent(this.DataTableCacheGet.Event))
            {
                entries.AddRange(EntryEvent.GetEntriesByClass(classObj, storedResultCache));
            }
            return entries.ToArray();
        }

        protected override EntryEvent[] GetEntryEvents(EntryEvent entry)
        {
            // In an individual event each entry is its own single entry event.
            return new EntryEvent[] { entry };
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
        /// Positions are worked out per class, over every entry of the class.
        /// </summary>
        protected override EntryEvent[] GetResultsAtFinish(EntryEvent[] entries)
        {
            List<EntryEvent> results = new List<EntryEvent>();
            foreach (Class classObj in Class.GetClassesForEvent(this.DataTableCacheGet.Event))
            {
                // Results come from every class of the event, not from the entries passed in, so
                // positions count all competitors of a class.
                results.AddRange(EntryEvent.GetResults(classObj, storedResultCache: this.storedResultCache).ReturnValue);
            }
            return results.ToArray();
        }

        protected override EntryEvent GetEntryEventForResultAtFinish(EntryEvent result)
        {
            return result;
        }

        protected override string BibNumberForDisplay(EntryEvent entry)
        {
            // A missing bib number is shown as an empty string, so the feed never gets null.
            return entry.BibNumberForDisplay(true).Number ?? string.Empty;
        }

        /// <summary>
        /// Individual rows have no leg.
        /// </summary>
        protected override string RelayLegNumber(EntryEvent entryEvent)
        {
            return string.Empty;
        }

        protected override Position Position(EntryEvent result)
        {
            return result.Position;
        }

        protected override string EntryLegend(EntryEvent entryEvent)
        {
            return entryEvent.RecordRepresentationLong;
        }
    }

    /// <summary>
    /// The radio controls (as commentary interim results) and identifier controls of each course of
    /// the event, read once when a TV feed starts.
    /// </summary>
    internal class TvFeedCourseCache
    {
        private Dictionary<Guid, InterimResultSettings[]> interimResultSettings = new Dictionary<Guid, InterimResultSettings[]>();
        private Dictionary<Guid, ControlMaster[]> identifierControls = new Dictionary<Guid, ControlMaster[]>();

        public TvFeedCourseCache(Event eventObj)
        {
            foreach (Course course in Course.GetCoursesForEvent(eventObj))
            {
                List<InterimResultSettings> settings = new List<InterimResultSettings>();
                foreach (ControlMasterInterimResultVisit visit in course.ControlMasterInterimResultVisits(false))
                {
                    settings.Add(SiTimingBase.InterimResultSettings.CreateForCommentary(visit));
                }
                // Dictionary.Add throws if the same course ID comes twice.
                this.interimResultSettings.Add(course.ID, settings.ToArray());

                List<ControlMaster> controls = new List<ControlMaster>();
                foreach (CourseVariant variant in course.Variants)
                {
                    foreach (CourseControl courseControl in variant.Controls)
                    {
                        // A control used by several variants, or more than once in one variant, is
                        // listed once. The list keeps the order in which each control first
                        // appears.
                        if (courseControl.IdentifierControl && !controls.Contains(courseControl.ControlMaster))
                        {
                            controls.Add(courseControl.ControlMaster);
                        }
                    }
                }
                this.identifierControls.Add(course.ID, controls.ToArray());
            }
        }

        /// <summary>
        /// An entry with no class, or on a course added since the feed started, has none.
        /// </summary>
        public InterimResultSettings[] SettingsFor(EntryEvent entryEvent)
        {
            InterimResultSettings[] settings;
            // Class is checked for null before its course is read.
            if (entryEvent.Class == null || !this.interimResultSettings.TryGetValue(entryEvent.Class.Course.ID, out settings))
            {
                return new InterimResultSettings[0];
            }
            return settings;
        }

        public ControlMaster[] IdentifierControlsFor(EntryEvent entryEvent)
        {
            ControlMaster[] controls;
            if (entryEvent.Class == null || !this.identifierControls.TryGetValue(entryEvent.Class.Course.ID, out controls))
            {
                return new ControlMaster[0];
            }
            return controls;
        }
    }
}
