/*
 * Builds a checklist tree of an event's setup, entries, timing data and results, for display in a
 * tree control. LoadWorkflow makes one WorkflowData snapshot per call and one top-level node per
 * phase, then passes both to GetWorkflowItems. GetWorkflowItems feeds each check, written as an
 * inline WorkflowProcess, to WorkflowRun. Each check reports problems through a callback and
 * returns a display name, or null to be left out of the tree. WorkflowRun turns the name and
 * errors into a green or red node and may attach Help, Mark Done / Mark Not Done and View actions.
 * Marking an item done writes its name into the event's config inside a database transaction, then
 * calls workflowReload.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using GaldaVio.Data;
using ClubTypeConfig = GaldaVio.SiTimingBase.ClubTypeConfig;
using CourseControlConfig = GaldaVio.SiTimingBase.CourseControlConfig;
using EventConfig = GaldaVio.SiTimingBase.EventConfig;
using MembershipTypeConfig = GaldaVio.SiTimingBase.MembershipTypeConfig;
using StartTimeAllocatorConfig = GaldaVio.SiTimingBase.StartTimeAllocatorConfig;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// Holds no tree state between calls: every LoadWorkflow call builds a fresh node array from
    /// the current database state. The fields only supply the host view, the reload callback and
    /// the drill-down targets.
    /// </summary>
    public class Workflow
    {
        /// <summary>
        /// Host view. Supplies the cached Singleton and Event read by LoadWorkflow, and the
        /// Application that the tree actions use for help, database transactions, exception logging
        /// and opening views.
        /// </summary>
        private View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent> view;
        /// <summary>
        /// Called after a Mark Done or Mark Not Done transaction ends, whether it succeeded or
        /// failed, so that the tree can be rebuilt from the saved config.
        /// </summary>
        private WorkflowReload workflowReload;

        // Other views
        private ListEntriesView listEntriesView;
        /// <summary>
        /// Drill-down target for the unidentified downloads item. That item passes no
        /// pre-drill-down, so the view opens without search criteria being set first.
        /// </summary>
        private UnidentifiedDownloadAllocationView unidentifiedDownloadAllocationView;
        /// <summary>
        /// Drill-down target for the unidentified punches item; its search criteria are set just
        /// before it opens.
        /// </summary>
        private ManagePunchesView managePunchesView;

        /// <summary>
        /// Only stores its arguments. Nothing is loaded and no node is built until LoadWorkflow is
        /// called.
        /// </summary>
        public Workflow(View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent> view, WorkflowReload workflowReload, ListEntriesView listEntriesView,
            UnidentifiedDownloadAllocationView unidentifiedDownloadAllocationView, ManagePunchesView managePunchesView)
        {
            this.view = view;
            this.workflowReload = workflowReload;
            this.listEntriesView = listEntriesView;
            this.unidentifiedDownloadAllocationView = unidentifiedDownloadAllocationView;
            this.managePunchesView = managePunchesView;
        }

        /// <summary>
        /// Returns one root node per WorkflowPhase, each holding that phase's checks as children.
        /// Calling it again rebuilds everything from a new WorkflowData, so results always reflect
        /// the data at the time of the call.
        /// </summary>
        public Tree.TreeNode[] LoadWorkflow()
        {
            List<Tree.TreeNode> nodes = new List<Tree.TreeNode>();
            // Entries, courses and classes are loaded once here and shared by every check in every
            // phase, rather than each check querying them itself.
            WorkflowData workflowData = new WorkflowData(view.DataTableCacheGet.Singleton, view.DataTableCacheGet.Event);
            // Enum.GetValues returns the members sorted by underlying value, so the phases appear
            // as PreEvent, Entries, Event, PostEvent, the order they are declared in.
            foreach (WorkflowPhase phase in (WorkflowPhase[])Enum.GetValues(typeof(WorkflowPhase)))
            {
                Tree.TreeNode node = new Tree.TreeNode(CommonFunctions.FormatEnumName(phase.ToString()));
                // Each phase starts out green and collapsed. WorkflowRun turns it red and expanded
                // when any of its checks is incomplete, and nothing turns it back to green, so one
                // failing check is enough to flag the whole phase.
                StyleNode(node, true);
                nodes.Add(node);
                GetWorkflowItems(node, phase, workflowData);
            }
            return nodes.ToArray();
        }

        /// <summary>
        /// The complete flag picks colour, icon and expansion together: complete gives green,
        /// True.gif and collapsed; incomplete gives red, False.gif and expanded, so problems are
        /// open when the tree first shows.
        /// </summary>
        private static void StyleNode(Tree.TreeNode node, bool complete)
        {
            node.ForeColour = complete ? System.Drawing.Color.Green : System.Drawing.Color.Red;
            node.Image = complete ? "True.gif" : "False.gif";
            node.ExpandedInitially = !complete;
        }

        /// <summary>
        /// Callback Workflow uses to ask its owner for a fresh tree after a Mark Done or Mark Not
        /// Done change has been saved.
        /// </summary>
        public delegate void WorkflowReload();

        /// <summary>
        /// One problem reported by a check. Error is both the text shown and the grouping key:
        /// WorkflowRun merges errors with equal Error text into one child node. HelpId, when set,
        /// adds a Help action. MoreInfo, when set, adds a detail line under the merged node.
        /// </summary>
        public class WorkflowItemError
        {
            public WorkflowItemError(string error, string helpId = null, string moreInfo = null)
            {
                Error = error;
                HelpId = helpId;
                MoreInfo = moreInfo;
            }
            public string Error { get; private set; }
            public string HelpId { get; private set; }
            public string MoreInfo { get; private set; }
        }

        /// <summary>
        /// The order of these members sets the order of the phase nodes, and each member's
        /// formatted name becomes its phase node's label.
        /// </summary>
        enum WorkflowPhase
        {
            PreEvent,
            Entries,
            Event,
            PostEvent
        }

        /// <summary>
        /// Checks that can be marked done by hand. The member name, through ToString, is what gets
        /// saved in the event's WorkflowItemComplete config and compared when loading, so renaming
        /// a member loses every saved mark under the old name.
        /// </summary>
        enum ManualCompleteName
        {
            CombinedEventClassConfig,
            LazyPunching,
            CompetitorNamesRelay,
            MembershipTypes,
            IgnorePunchesNotFromThisEvent,
            ControlMasters,
            Courses,
            BlockPunches,
            Country,
            ClassNotMeetingGenderOrAgeRequirements,
            TimeOffsets,
            LostBrokenSiCards,
            Unclassified,
            UnidentifiedDownloads,
            UnidentifiedPunches
        }

        /// <summary>
        /// Handed to each check so it can report problems without seeing WorkflowRun's error list.
        /// </summary>
        delegate void WorkflowAddError(WorkflowItemError error);

        /// <summary>
        /// Each check returns its node label, or null or empty to leave the item out of the tree
        /// entirely; any errors it reported are then thrown away.
        /// </summary>
        delegate string WorkflowProcess(WorkflowAddError addError);

        /// <summary>
        /// Runs just before a drill-down view is opened, typically to put a filter on that view.
        /// </summary>
        delegate void WorkflowPreDrillDown();

        /// <summary>
        /// Snapshot of one event's data, loaded once per LoadWorkflow call and read by every check.
        /// </summary>
        private class WorkflowData
        {
            public WorkflowData(Singleton singleton, SiTimingBase.Event eventObj)
            {
                Singleton = singleton;
                Event = eventObj;
                // Courses are loaded first because the class query below is given them.
                Courses = Course.GetCoursesForEvent(eventObj);
                Classes = Class.GetClassesForEventFast(eventObj, Courses);
                AllEntries = EntryEvent.GetAllEntriesOnEvent(eventObj);
                // The relay collections are filled only for relay events and stay null otherwise.
                // Every check that reads RelayClasses or AllRelayTeams first tests Event.IsRelay
                // or returns early, and any new check must do the same.
                if (eventObj.IsRelay)
                {
                    RelayClasses = RelayClass.GetClassesForEvent(eventObj);
                    AllRelayTeams = RelayTeam.GetAllTeams(eventObj);
                }
            }

            public Singleton Singleton { get; private set; }
            public SiTimingBase.Event Event { get; private set; }
            public Course[] Courses { get; private set; }
            public Class[] Classes { get; private set; }
            public EntryEvent[] AllEntries { get; private set; }
            public RelayClass[] RelayClasses { get; private set; }
            public RelayTeam[] AllRelayTeams { get; private set; }
            /// <summary>
            /// Builds a new combined array on every read, courses first and then classes, for code
            /// that validates both kinds through ICourseClass.
            /// </summary>
            public ICourseClass[] CourseAndClasses {
                get
                {
                    List<ICourseClass> courseAndClasses = new List<ICourseClass>();
                    courseAndClasses.AddRange(Courses);
                    courseAndClasses.AddRange(Classes);
                    return courseAndClasses.ToArray();
                }
            }
        }

        /// <summary>
        /// Runs one check and, unless the check opts out, appends one child node to phaseNode. The
        /// node's colour comes from the errors reported and any manual mark. manualCompleteName
        /// enables Mark Done / Mark Not Done. drillDownView enables a View action, and preDrillDown
        /// runs just before that view opens.
        /// </summary>
        private void WorkflowRun(Tree.TreeNode phaseNode, WorkflowData workflowData, ManualCompleteName? manualCompleteName, View drillDownView, WorkflowProcess process,
            WorkflowPreDrillDown preDrillDown = null)
        {
            // All process(es) need to return empty string (and no error) if node is disabled - e.g. for relay or manualEvent

            if (preDrillDown != null && drillDownView == null)
            {
                // A pre-drill-down hook on its own would never run, since the View action that
                // calls it exists only when there is a drill-down view.
                throw new ArgumentException("Must have a drill down view if got a pre drill down.");
            }

            List<WorkflowItemError> errors = new List<WorkflowItemError>();
            // The check is called synchronously, and the anonymous method appends each reported
            // error to the local list, so all errors are in hand when the call returns.
            string name = process(delegate (WorkflowItemError error) {
                errors.Add(error);
            });
            // An opted-out check adds no node and does not affect the phase colour, even if it
            // reported errors before returning null.
            if (String.IsNullOrEmpty(name))
            {
                return;
            }

            bool isValid = errors.Count == 0;
            bool isMarkedAsComplete = false;
            // A manual mark counts only for checks that have a ManualCompleteName. The event's
            // list is null when nothing is marked, which the Mark Not Done action keeps true by
            // saving null rather than an empty array.
            if (manualCompleteName.HasValue && workflowData.Event.Config.WorkflowItemComplete != null)
            {
                foreach (EventConfig.EventConfigWorkflowItemComplete workflowItemComplex in workflowData.Event.Config.WorkflowItemComplete)
                {
                    if (workflowItemComplex.Name == manualCompleteName.Value.ToString())
                    {
                        isMarkedAsComplete = true;
                        break;
                    }
                }
            }

            // A check with errors is still drawn green when it has been marked done by hand.
            // Example: Time Offsets always reports one error when offsets exist, so it shows red
            // until someone marks it done.
            bool complete = isValid || isMarkedAsComplete;
            if (!complete)
            {
                // Only the incomplete case touches the phase node. Because LoadWorkflow starts
                // each phase green, a later complete check cannot undo an earlier red one.
                StyleNode(phaseNode, false);
            }

            Tree.TreeNode processNode = new Tree.TreeNode(name);
            StyleNode(processNode, complete);

            // Records the Error texts already shown so that each distinct text gets one child
            // node, in order of first appearance.
            List<string> errorStrings = new List<string>();
            foreach (WorkflowItemError error in errors)
            {
                if (!errorStrings.Contains(error.Error))
                {
                    // Child nodes take the colour of the whole check, so a manually completed
                    // check shows its remaining errors in green.
                    Tree.TreeNode innerProcessNode = new Tree.TreeNode(error.Error);
                    StyleNode(innerProcessNode, complete);
                    if (!String.IsNullOrEmpty(error.HelpId))
                    {
                        // The Help action uses the HelpId of the first error with this text; any
                        // other HelpIds under the same text are not offered.
                        innerProcessNode.AddAction(new Tree.TreeAction("Help", "Help.gif", delegate()
                        {
                            view.Application.LaunchHelp(error.HelpId);
                        }));
                    }
                    processNode.AddChildNode(innerProcessNode);
                    // Goes back over the full list so that every error sharing this text
                    // contributes its MoreInfo line. Example: three membership types missing from
                    // the archive report the same text and become one node with three names under
                    // it.
                    foreach (WorkflowItemError moreInfoError in errors)
                    {
                        if (moreInfoError.Error == error.Error && !string.IsNullOrEmpty(moreInfoError.MoreInfo))
                        {
                            Tree.TreeNode moreInfoNode = new Tree.TreeNode(moreInfoError.MoreInfo);
                            StyleNode(moreInfoNode, complete);
                            innerProcessNode.AddChildNode(moreInfoNode);
                        }
                    }
                    errorStrings.Add(error.Error);
                }
            }

            // The done/not-done actions appear only while the check still has errors. Once a
            // marked check's errors are gone, neither action is offered and its name stays in the
            // saved config.
            if (manualCompleteName.HasValue && !isValid)
            {
                if (!isMarkedAsComplete)
                {
                    // Offered only while the item is not yet marked, so the name appended below
                    // cannot already be in the list.
                    processNode.AddAction(new Tree.TreeAction("Mark Done", "True.gif", delegate ()
                    {
                        view.Application.Database.RunTransaction(delegate (DataTransaction transaction)
                        {
                            // Add to event's autom mark as done items
                            List<EventConfig.EventConfigWorkflowItemComplete> workflowItemCompletes = new List<EventConfig.EventConfigWorkflowItemComplete>();
                            // The saved list is copied into a new list and the array is replaced
                            // as a whole, rather than being changed in place.
                            if (workflowData.Event.Config.WorkflowItemComplete != null)
                            {
                                workflowItemCompletes.AddRange(workflowData.Event.Config.WorkflowItemComplete);
                            }
                            EventConfig.EventConfigWorkflowItemComplete workflowItemComplete = new EventConfig.EventConfigWorkflowItemComplete();
                            workflowItemComplete.Name = manualCompleteName.Value.ToString();
                            workflowItemCompletes.Add(workflowItemComplete);
                            workflowData.Event.Config.WorkflowItemComplete = workflowItemCompletes.ToArray();
                            // Runs inside RunTransaction. The next callback runs on success and
                            // the one after on failure; both call workflowReload so the tree
                            // matches what was actually saved.
                            workflowData.Event.Save(transaction, false);
                        }, delegate ()
                        {
                            // Reload workflow
                            workflowReload();
                        }, delegate (Exception e)
                        {
                            // The error is logged rather than shown, and the tree is reloaded
                            // either way.
                            view.Application.LogException(e);
                            workflowReload();
                        });
                    }));
                }
                else
                {
                    // This branch is reached only when isMarkedAsComplete was true, and that
                    // required WorkflowItemComplete to be non-null when the tree was built; the
                    // loop below depends on that.
                    processNode.AddAction(new Tree.TreeAction("Mark Not Done", "False.gif", delegate ()
                    {
                        view.Application.Database.RunTransaction(delegate (DataTransaction transaction)
                        {
                            // Remove from event's autom mark as done items
                            List<EventConfig.EventConfigWorkflowItemComplete> workflowItemCompletes = new List<EventConfig.EventConfigWorkflowItemComplete>();
                            foreach (EventConfig.EventConfigWorkflowItemComplete workflowItemComplete in workflowData.Event.Config.WorkflowItemComplete)
                            {
                                // Drops every saved entry carrying this check's name, including
                                // any repeats, and keeps the rest in their order.
                                if (workflowItemComplete.Name != manualCompleteName.Value.ToString())
                                {
                                    workflowItemCompletes.Add(workflowItemComplete);
                                }
                            }
                            if (workflowItemCompletes.Count == 0)
                            {
                                // An empty result is saved as null, which is the "nothing marked"
                                // state tested by the null checks when building and when marking
                                // done.
                                workflowData.Event.Config.WorkflowItemComplete = null;
                            }
                            else
                            {
                                workflowData.Event.Config.WorkflowItemComplete = workflowItemCompletes.ToArray();
                            }
                            workflowData.Event.Save(transaction, false);
                        }, delegate ()
                        {
                            // Reload workflow
                            workflowReload();
                        }, delegate (Exception e)
                        {
                            view.Application.LogException(e);
                            workflowReload();
                        });
                    }));
                }
            }

            // The View action is added only if the application agrees the view can be shown or
            // opened at the time the tree is built.
            if (drillDownView != null && view.Application.CheckViewForShowOrOpen(drillDownView, false))
            {
                processNode.AddAction(new Tree.TreeAction("View", "Forward.gif", delegate()
                {
                    // For the entry list checks this sets the filter that matches the problem, so
                    // the list opens already narrowed to the offending entries.
                    if (preDrillDown != null)
                    {
                        preDrillDown();
                    }
                    view.Application.OpenView(drillDownView);
                }));
            }

            // The node is attached last, after its children and actions are in place.
            phaseNode.AddChildNode(processNode);
        }

        /// <summary>
        /// Adds every check belonging to one phase. Within a phase, nodes appear in the order the
        /// WorkflowRun calls are written below. Checks read only workflowData and the event, apart
        /// from the database-backed queries some of them make.
        /// </summary>
        private void GetWorkflowItems(Tree.TreeNode parentNode, WorkflowPhase phase, WorkflowData workflowData)
        {
            switch (phase)
            {
                case (WorkflowPhase.PreEvent):
                {
                    WorkflowProcess combinedEventClassConfigTask = null;
                    // The inline assignment stores the same anonymous method in the local variable
                    // that is passed to WorkflowRun. This pattern repeats for every check.
                    WorkflowRun(parentNode, workflowData, ManualCompleteName.CombinedEventClassConfig, null, combinedEventClassConfigTask = delegate(WorkflowAddError addError)
                    {
                        // Combined event class config
                        if (workflowData.Event.IsSingleEventAndSingleCoursePerEntry || workflowData.Event.IsRelay)
                        {
                            // Skipped for single-event, single-course-per-entry setups and for
                            // relays, where this mapping check does not apply.
                            return null;
                        }
                        // The same combined-event mapping is computed twice, with false and then
                        // true, and the two error lists are labelled as class and course errors.
                        // Each message becomes a detail line under its label.
                        foreach (string error in CombinedEventClass.GetCoursesClassesForEntries(workflowData.Event.CombinedEvent, false).Errors)
                        {
                            addError(new WorkflowItemError("Class Config Error", "290C183E-9FFA-4AC0-8410-E9B003F43B0D", error));
                        }
                        foreach (string error in CombinedEventClass.GetCoursesClassesForEntries(workflowData.Event.CombinedEvent, true).Errors)
                        {
                            addError(new WorkflowItemError("Course Config Error", "290C183E-9FFA-4AC0-8410-E9B003F43B0D", error));
                        }
                        return "Combined Event Course/Class Configuration";
                    });
                    WorkflowProcess lazyPunchingTask = null;
                    // Checks whether lazy punching could work. It returns "Lazy Punching" even
                    // when no errors are found, so a green node means either lazy punching is on
                    // or nothing blocks it.
                    WorkflowRun(parentNode, workflowData, ManualCompleteName.LazyPunching, null, lazyPunchingTask = delegate (WorkflowAddError addError)
                    {
                        // Lazy punching
                        if (workflowData.Event.CombinedEvent.MaxNumberCompetitors == 1)
                        {
                            // Only applies to two or more competitors per entry
                            return null;
                        }
                        // Blockers are looked for only when lazy punching is off; once it is on,
                        // the item is always green.
                        if (!workflowData.Event.LazyPunching)
                        {
                            // Per-entry card allocation blocks lazy punching unless it is one card
                            // only. The message includes the allocation's legend for the event's
                            // maximum competitor count.
                            if (workflowData.Event.CombinedEvent.CardAllocation.PerEntry && !workflowData.Event.CombinedEvent.CardAllocation.OneOnly)
                            {
                                addError(new WorkflowItemError("Disabled - Card Allocation is " + workflowData.Event.CombinedEvent.CardAllocation.Legend(workflowData.Event.CombinedEvent.MaxNumberCompetitors), "9F21559D-C059-42E5-A734-8B321DFCB72B"));
                            }
                            // Every laps-based course is reported separately, with its name as the
                            // detail, under one merged node.
                            foreach (Course course in workflowData.Courses)
                            {
                                if (course.ResultMethod == ResultMethod.Laps)
                                {
                                    addError(new WorkflowItemError("Disabled - Laps Based course", "9F21559D-C059-42E5-A734-8B321DFCB72B", course.Name));
                                }
                            }
                        }
                        return "Lazy Punching";
                    });
                    WorkflowProcess splitsPrintingTask = null;
                    // Checks that each chosen splits print option has the data it prints from. No
                    // manual completion is offered, so this item stays red until the settings are
                    // fixed.
                    WorkflowRun(parentNode, workflowData, null, null, splitsPrintingTask = delegate(WorkflowAddError addError)
                    {
                        // Check at least 1 split printing option checked - based on available classes (if not manual) and CombinedEventClass cardLookupMethods
                        if (workflowData.Event.AllSplitsPrintOptions == SplitsPrintOptions.None)
                        {
                            return null;
                        }
                        // Each selected option is expanded into positions, and each position is
                        // checked against the classes, category results and handicap settings it
                        // relies on.
                        foreach (SplitsPrintOptionPosition option in SplitsPrintOptionPosition.FromSplitsPrintOptions(workflowData.Event, workflowData.Event.AllSplitsPrintOptions))
                        {
                            // A position that is neither combined-event-wide nor course-based
                            // needs at least one true class. Repeats of this error for several
                            // positions merge into one node, since they carry no detail.
                            if (!option.IsCombinedEvent && !option.IsCourse && !Class.AreAnyTrueClasses(workflowData.Classes))
                            {
                                addError(new WorkflowItemError("No classes", "D80807D0-CFFE-49CF-B3FA-11FA04798482"));
                            }
                            if (option.IsCategory)
                            {
                                if (!workflowData.Event.CombinedEvent.CategoryResultsType.HasValue)
                                {
                                    addError(new WorkflowItemError("No category results", "D80807D0-CFFE-49CF-B3FA-11FA04798482"));
                                }
                            }
                            if (option.IsHandicap && !workflowData.Event.CombinedEvent.AnyGotHandicapTypeConfig)
                            {
                                addError(new WorkflowItemError("No handicap results", "D80807D0-CFFE-49CF-B3FA-11FA04798482"));
                            }
                        }
                        return "Splits Print Options";
                    });
                    WorkflowProcess bibNumberTypeTask = null;
                    // Validates bib number settings. The item is left out unless at least one of
                    // the three bib number types (entry, competitor, entry-event) is configured.
                    WorkflowRun(parentNode, workflowData, null, null, bibNumberTypeTask = delegate (WorkflowAddError addError)
                    {
                        // Validate any bib number config
                        if (workflowData.Event.CombinedEvent.BibNumberTypeEntry == null && workflowData.Event.CombinedEvent.BibNumberTypeCompetitor == null && workflowData.Event.BibNumberTypeEntryEvent == null)
                        {
                            return null;
                        }
                        // The three auto-converted checks share one message text and differ only
                        // in the label passed as detail. Up to three labels can therefore appear
                        // under a single node.
                        if (workflowData.Event.CombinedEvent.BibNumberTypeEntry != null && workflowData.Event.CombinedEvent.BibNumberTypeEntry.AutoConverted)
                        {
                            addError(new WorkflowItemError("Configuration is still auto-converted", "C3EA358F-65D0-4D06-A9BD-A7D3CA9D03D4", workflowData.Event.CombinedEvent.BibNumberTypeEntry.Label));
                        }
                        if (workflowData.Event.CombinedEvent.BibNumberTypeCompetitor != null && workflowData.Event.CombinedEvent.BibNumberTypeCompetitor.AutoConverted)
                        {
                            addError(new WorkflowItemError("Configuration is still auto-converted", "C3EA358F-65D0-4D06-A9BD-A7D3CA9D03D4", workflowData.Event.CombinedEvent.BibNumberTypeCompetitor.Label));
                        }
                        if (workflowData.Event.BibNumberTypeEntryEvent != null && workflowData.Event.BibNumberTypeEntryEvent.AutoConverted)
                        {
                            addError(new WorkflowItemError("Configuration is still auto-converted", "C3EA358F-65D0-4D06-A9BD-A7D3CA9D03D4", workflowData.Event.BibNumberTypeEntryEvent.Label));
                        }
                        return "Bib Number Types";
                    });
                    WorkflowProcess categoryTypeTask = null;
                    // Leaves the item out when no category type is set. A category type whose
                    // AutoConvertedFrom is filled in is reported along with the type it was
                    // converted from.
                    WorkflowRun(parentNode, workflowData, null, null, categoryTypeTask = delegate (WorkflowAddError addError)
                    {
                        // Category type
                        if (workflowData.Event.CombinedEvent.CategoryType == null)
                        {
                            return null;
                        }
                        if (!String.IsNullOrEmpty(workflowData.Event.CombinedEvent.CategoryType.AutoConvertedFrom))
                        {
                            addError(new WorkflowItemError("Configuration is still auto-converted from old type " + workflowData.Event.CombinedEvent.CategoryType.AutoConvertedFrom, "F9C7CA2A-C011-4F99-9FC5-14246A5F6F55"));
                        }
                        return "Category Type Configuration";
                    });
                    WorkflowProcess clubTypeTask = null;
                    // Validates the club type setup: it needs club data on entries and, for
                    // Eventor results output, a fixed club list with IDs.
                    WorkflowRun(parentNode, workflowData, null, null, clubTypeTask = delegate (WorkflowAddError addError)
                    {
                        // Club type
                        if (workflowData.Event.CombinedEvent.ClubType == null)
                        {
                            return null;
                        }
                        // An event with no entries yet is not reported here. The loop stops at the
                        // first entry with a club, so the error fires only if every entry's club
                        // is empty.
                        if (workflowData.AllEntries.Length > 0)
                        {
                            bool gotClub = false;
                            foreach (EntryEvent entryEvent in workflowData.AllEntries)
                            {
                                if (!String.IsNullOrEmpty(entryEvent.Club))
                                {
                                    gotClub = true;
                                    break;
                                }
                            }
                            if (!gotClub)
                            {
                                addError(new WorkflowItemError("No entries have a club specified", "D655C239-5679-46CC-9BA6-60AA551A6752"));
                            }
                        }
                        if (workflowData.Event.CombinedEvent.GetSpecialResultsFormat(SpecialResultsFormats.Eventor))
                        {
                            // For Eventor output there must be a club list with clubs in it. When
                            // there is, each club lacking an ID is listed by name under one node.
                            if (workflowData.Event.CombinedEvent.ClubType.ClubList == null || workflowData.Event.CombinedEvent.ClubType.ClubList.Club == null)
                            {
                                addError(new WorkflowItemError("Eventor requires a fixed list of clubs with IDs", "FCACA0D8-2875-4459-A58F-DB64F6A72CBB"));
                            }
                            else
                            {
                                foreach (ClubTypeConfig.Club club in workflowData.Event.CombinedEvent.ClubType.ClubList.Club)
                                {
                                    if (String.IsNullOrEmpty(club.ID))
                                    {
                                        addError(new WorkflowItemError("Club does not have ID", "FCACA0D8-2875-4459-A58F-DB64F6A72CBB", club.Name));
                                    }
                                }
                            }
                        }
                        return "Club Type Configuration";
                    });
                    WorkflowProcess nameStyleTask = null;
                    // Returns a name only after reporting an error, so this item never shows as
                    // green: it appears, red, only while the name style is still auto-converted.
                    WorkflowRun(parentNode, workflowData, null, null, nameStyleTask = delegate (WorkflowAddError addError)
                    {
                        // Auto converted name type NameStyle
                        if (String.IsNullOrEmpty(workflowData.Event.CombinedEvent.NameStyleConfig.AutoConvertedFrom))
                        {
                            return null;
                        }
                        addError(new WorkflowItemError("Configuration is still auto-converted from old type " + CommonFunctions.FormatEnumName(workflowData.Event.CombinedEvent.NameStyleConfig.AutoConvertedFrom), "99CB1038-8470-43EE-BE35-3FAC0E8BDB61"));
                        return "Competitor Names";
                    });
                    WorkflowProcess nameStyleRelayTask = null;
                    // Shown only for relays, and only when NameStyleRelayError returns a message;
                    // that message becomes the error text. Like the item above, it appears only in
                    // the red state, though it can be marked done.
                    WorkflowRun(parentNode, workflowData, ManualCompleteName.CompetitorNamesRelay, null, nameStyleRelayTask = delegate(WorkflowAddError addError)
                    {
                        // Auto converted name type NameStyle Relay
                        if (!workflowData.Event.IsRelay)
                        {
                            return null;
                        }
                        string nameStyleRelayError = workflowData.Event.CombinedEvent.NameStyleRelayError();
                        if (String.IsNullOrEmpty(nameStyleRelayError))
                        {
                            return null;
                        }
                        addError(new WorkflowItemError(nameStyleRelayError, "99CB1038-8470-43EE-BE35-3FAC0E8BDB61"));
                        return "Competitor Names Relay";
                    });
                    WorkflowProcess membershipTypesTask = null;
                    // Each event membership type is looked up by name among the Singleton's card
                    // archive membership types, then compared in full with
                    // MembershipTypeHelper.AreEqual.
                    WorkflowRun(parentNode, workflowData, ManualCompleteName.MembershipTypes, null, membershipTypesTask = delegate (WorkflowAddError addError)
                    {
                        // Validate any membership types
                        if (workflowData.Event.CombinedEvent.MembershipTypes.Length == 0)
                        {
                            return null;
                        }
                        foreach (MembershipTypeConfig.MembershipTypeConfig membershipType in workflowData.Event.CombinedEvent.MembershipTypes)
                        {
                            // Array.Find returns null when no archive type has the same name,
                            // which selects the "does not exist" error rather than the "not
                            // identical" one.
                            MembershipTypeConfig.MembershipTypeConfig cardArchiveMembershipType = Array.Find(workflowData.Singleton.CardArchiveMembershipTypesAll, delegate (MembershipTypeConfig.MembershipTypeConfig findMembershipType)
                            {
                                return findMembershipType.Name == membershipType.Name;
                            });
                            if (cardArchiveMembershipType == null)
                            {
                                addError(new WorkflowItemError("Membership Type does not exist in the SI-Card Archive", "B6FB334F-CFC8-48C5-8490-78A9E73BD674", membershipType.Name));
                            }
                            else if (!MembershipTypeHelper.AreEqual(membershipType, cardArchiveMembershipType))
                            {
                                addError(new WorkflowItemError("Membership Type exists in the SI-Card Archive but is not identical", "B6FB334F-CFC8-48C5-8490-78A9E73BD674", membershipType.Name));
                            }
                        }
                        return "Membership Types";
                    });
                    WorkflowProcess handicapTypeConfigTask = null;
                    // Validates handicap settings, but only when raw handicap config text exists.
                    // Parse errors are reported without a help id, so those nodes have no Help
                    // action.
                    WorkflowRun(parentNode, workflowData, null, null, handicapTypeConfigTask = delegate (WorkflowAddError addError)
                    {
                        // Validate handicap type config and that we have handicap
                        if (String.IsNullOrEmpty(workflowData.Event.HandicapTypeConfigRaw))
                        {
                            return null;
                        }
                        foreach (string error in workflowData.Event.HandicapTypeErrors)
                        {
                            addError(new WorkflowItemError(error));
                        }
                        // The checks below need the parsed config; when parsing failed, only the
                        // parse errors above are reported.
                        if (workflowData.Event.HandicapTypeConfig != null)
                        {
                            // Auto converted name type HandicapType
                            if (!String.IsNullOrEmpty(workflowData.Event.HandicapTypeConfig.AutoConvertedFrom))
                            {
                                addError(new WorkflowItemError("Configuration is still auto-converted from old type " + workflowData.Event.HandicapTypeConfig.AutoConvertedFrom, "6917840F-56E5-42B8-9573-CD4589C81CCB"));
                            }
                            // Validation runs against all courses and all classes together, using
                            // the combined CourseAndClasses array.
                            foreach (string error in HandicapTypeHelper.Validate(workflowData.Event.HandicapTypeConfig, workflowData.CourseAndClasses))
                            {
                                addError(new WorkflowItemError(error, "6917840F-56E5-42B8-9573-CD4589C81CCB"));
                            }
                        }
                        // Skipped when there are no entries. Otherwise it requires at least one
                        // entry with a handicap, and it flags each handicapped entry whose class,
                        // and that class's course, both have HandicapResultType.None.
                        if (workflowData.AllEntries.Length > 0)
                        {
                            bool gotHandicap = false;
                            foreach (EntryEvent entryEvent in workflowData.AllEntries)
                            {
                                if (entryEvent.Entry.Handicap.HasValue)
                                {
                                    gotHandicap = true;
                                    // Entries without a class are not flagged, and neither are
                                    // entries when the handicap config failed to parse.
                                    // RecordRepresentationLong names each flagged entry in the
                                    // detail.
                                    if (entryEvent.Class != null && workflowData.Event.HandicapTypeConfig != null && HandicapTypeHelper.HandicapResultsApply(entryEvent.Class) == HandicapTypeHelper.HandicapResultType.None && HandicapTypeHelper.HandicapResultsApply(entryEvent.Class.Course) == HandicapTypeHelper.HandicapResultType.None)
                                    {
                                        addError(new WorkflowItemError("Handicap on entry for not applicable course/class", "6917840F-56E5-42B8-9573-CD4589C81CCB", entryEvent.RecordRepresentationLong));
                                    }
                                }
                            }
                            if (!gotHandicap)
                            {
                                addError(new WorkflowItemError("No Handicap on any entries", "6917840F-56E5-42B8-9573-CD4589C81CCB"));
                            }
                        }
                        return "Handicap Type";
                    });
                    WorkflowProcess interClubConfigTask = null;
                    // Runs only when raw inter-club config exists. It reports both the config's
                    // own errors and those found by an InterClubCalculator built for the event,
                    // under one help id.
                    WorkflowRun(parentNode, workflowData, null, null, interClubConfigTask = delegate(WorkflowAddError addError)
                    {
                        // Validate inter-club config
                        if (String.IsNullOrEmpty(workflowData.Event.InterClubConfigRaw))
                        {
                            return null;
                        }
                        foreach (string error in workflowData.Event.InterClubConfigErrors)
                        {
                            addError(new WorkflowItemError(error, "D07D3ECF-9332-4866-A8D6-1AFE1D51D1F5"));
                        }
                        foreach (string error in new InterClubCalculator(workflowData.Event).ConfigErrors)
                        {
                            addError(new WorkflowItemError(error, "D07D3ECF-9332-4866-A8D6-1AFE1D51D1F5"));
                        }
                        return "Inter-Club Configuration";
                    });
                    WorkflowProcess startTimeCalculatorTask = null;
                    // Reports the errors of the combined event start time calculator config, when
                    // that config has raw text.
                    WorkflowRun(parentNode, workflowData, null, null, startTimeCalculatorTask = delegate (WorkflowAddError addError)
                    {
                        // Validate start time calculator
                        if (String.IsNullOrEmpty(workflowData.Event.CombinedEventStartTimeCalculatorConfigRaw))
                        {
                            return null;
                        }
                        foreach (string error in workflowData.Event.CombinedEventStartTimeCalculatorConfigErrors)
                        {
                            addError(new WorkflowItemError(error, "6D68C27A-8966-4A8B-B156-45A2C8C3389A"));
                        }
                        return "Combined Event Start Calculator Configuration";
                    });
                    WorkflowProcess startTimeAllocatorTask = null;
                    // Besides config errors, it checks that surname-based start separation is only
                    // used when competitor names are on.
                    WorkflowRun(parentNode, workflowData, null, null, startTimeAllocatorTask = delegate(WorkflowAddError addError)
                    {
                        // Validate start time allocator
                        if (String.IsNullOrEmpty(workflowData.Event.StartTimeAllocatorConfigRaw))
                        {
                            return null;
                        }
                        foreach (string error in workflowData.Event.StartTimeAllocatorConfigErrors)
                        {
                            addError(new WorkflowItemError(error, "E9BBC8FE-9566-474A-99BD-1C90DB131287"));
                        }
                        // Separation rules are gathered only when the config parsed and the name
                        // style does not use competitor names, the one case in which a surname
                        // rule cannot work.
                        if (workflowData.Event.StartTimeAllocatorConfig != null && !workflowData.Event.CombinedEvent.NameStyleType.UseCompetitorNames)
                        {
                            List<StartTimeAllocatorConfig.MinimumSeparation> minimumSeparations = new List<StartTimeAllocatorConfig.MinimumSeparation>();
                            // Rules come from the global allocation rules and from each configured
                            // course, and any of these lists may be null.
                            if (workflowData.Event.StartTimeAllocatorConfig.AllocationRules.MinimumSeparation != null)
                            {
                                minimumSeparations.AddRange(workflowData.Event.StartTimeAllocatorConfig.AllocationRules.MinimumSeparation);
                            }
                            if (workflowData.Event.StartTimeAllocatorConfig.Course != null)
                            {
                                foreach (StartTimeAllocatorConfig.Course course in workflowData.Event.StartTimeAllocatorConfig.Course)
                                {
                                    if (course.AllocationRules.MinimumSeparation != null)
                                    {
                                        minimumSeparations.AddRange(course.AllocationRules.MinimumSeparation);
                                    }
                                }
                            }
                            foreach (StartTimeAllocatorConfig.MinimumSeparation minimumSeparation in minimumSeparations)
                            {
                                // Each surname rule raises the same detail-less error, so several
                                // such rules still show as one node.
                                if (minimumSeparation.Type == StartTimeAllocatorConfig.MinimumSeparationType.Surname)
                                {
                                    addError(new WorkflowItemError("Competitor names must be turned on for Surname separation rule", "E9BBC8FE-9566-474A-99BD-1C90DB131287"));
                                }
                            }
                        }
                        return "Start Time Allocator Configuration";
                    });
                    WorkflowProcess seriesTask = null;
                    // Applies only to events with a series name. A missing config is reported on
                    // its own; otherwise the config's errors and a SeriesResultCalculator's errors
                    // are both listed.
                    WorkflowRun(parentNode, workflowData, null, null, seriesTask = delegate(WorkflowAddError addError)
                    {
                        // Validate series config
                        if (String.IsNullOrEmpty(workflowData.Event.SeriesName))
                        {
                            return null;
                        }
                        if (String.IsNullOrEmpty(workflowData.Event.SeriesConfigRaw))
                        {
                            addError(new WorkflowItemError("Config missing", "36826BF0-68ED-43F2-A015-EEAFDF42B3EE"));
                        }
                        else
                        {
                            foreach (string error in workflowData.Event.SeriesConfigErrors)
                            {
                                addError(new WorkflowItemError(error, "36826BF0-68ED-43F2-A015-EEAFDF42B3EE"));
                            }
                            foreach (string error in (new SeriesResultCalculator(view.Application, workflowData.Event).ConfigErrors))
                            {
                                addError(new WorkflowItemError(error, "36826BF0-68ED-43F2-A015-EEAFDF42B3EE"));
                            }
                        }
                        return "Series Configuration";
                    });
                    WorkflowProcess certificatesTask = null;
                    // Considered when any of a layout, automatic printing on download, or a
                    // background is set. The item is left out when none are.
                    WorkflowRun(parentNode, workflowData, null, null, certificatesTask = delegate (WorkflowAddError addError)
                    {
                        // Validate certificate layout if needed
                        if (String.IsNullOrEmpty(workflowData.Event.CertificateLayoutRaw) && !workflowData.Event.GetSplitsPrintOption(SplitsPrintOptions.AutomaticOnDownload) && workflowData.Event.CertificateBackground == null)
                        {
                            return null;
                        }
                        // With a layout present only its errors are checked. Without one, printing
                        // on download and a background are each reported, because neither can work
                        // without a layout.
                        if (!String.IsNullOrEmpty(workflowData.Event.CertificateLayoutRaw))
                        {
                            foreach (string error in workflowData.Event.CertificateLayoutErrors)
                            {
                                addError(new WorkflowItemError("Invalid Layout", "F0AD5BF2-BCD9-4622-8599-D78C92CC9FE6", error));
                            }
                        }
                        else
                        {
                            if (workflowData.Event.GetSplitsPrintOption(SplitsPrintOptions.AutomaticOnDownload))
                            {
                                addError(new WorkflowItemError("You cannot print on download without a layout.", "F0AD5BF2-BCD9-4622-8599-D78C92CC9FE6"));
                            }
                            if (workflowData.Event.CertificateBackground != null)
                            {
                                addError(new WorkflowItemError("Background set but no layout.", "F0AD5BF2-BCD9-4622-8599-D78C92CC9FE6"));
                            }
                        }
                        return "Certificate Printing";
                    });
                    WorkflowProcess activityReportingTask = null;
                    // When activity reporting is turned on, it checks that at least one course
                    // control on any course variant has a non-blank activity.
                    WorkflowRun(parentNode, workflowData, null, null, activityReportingTask = delegate (WorkflowAddError addError)
                    {
                        // Validate activity reporting usage
                        if (!workflowData.Event.GetActivityOption(ActivityOptions.UseActivityReporting))
                        {
                            return null;
                        }
                        bool gotActivityForALeg = false;
                        foreach (Course course in workflowData.Courses)
                        {
                            foreach (CourseVariant courseVariant in course.Variants)
                            {
                                foreach (CourseControl courseControl in courseVariant.Controls)
                                {
                                    // Only the flag matters after the loops, so it is enough that
                                    // it is set true once anywhere.
                                    if (courseControl.ActivitiesExcludeBlanks.Length > 0)
                                    {
                                        gotActivityForALeg = true;
                                        break;
                                    }
                                }
                            }
                        }
                        if (!gotActivityForALeg)
                        {
                            addError(new WorkflowItemError("No Activities defined", "0DA34C21-7F1E-4D4E-93F2-0402C7C770D4"));
                        }
                        return "Activity Reporting";
                    });
                    WorkflowProcess controlNamingModelTask = null;
                    // Applies when the control naming model allows course-specific control
                    // descriptions. If at least one course control's description differs from its
                    // control master's, the item is left out.
                    WorkflowRun(parentNode, workflowData, null, null, controlNamingModelTask = delegate (WorkflowAddError addError)
                    {
                        // Validate control naming model usage
                        if (!workflowData.Event.ControlNamingModel.AllowCourseControlDescription)
                        {
                            return null;
                        }
                        bool gotCourseSpecificDescription = false;
                        foreach (Course course in workflowData.Courses)
                        {
                            foreach (CourseVariant courseVariant in course.Variants)
                            {
                                foreach (CourseControl courseControl in courseVariant.Controls)
                                {
                                    if (!String.IsNullOrEmpty(courseControl.Description) && courseControl.Description != courseControl.ControlMaster.Description)
                                    {
                                        gotCourseSpecificDescription = true;
                                        break;
                                    }
                                }
                            }
                        }
                        // Appears only when the option is on but unused, so, like the name style
                        // item, it is never drawn green.
                        if (gotCourseSpecificDescription)
                        {
                            return null;
                        }
                        addError(new WorkflowItemError("Course Control Descriptions not required", "C6A0578B-8DD1-4F3F-AA49-98A1CE0BFD30"));
                        return "Control Naming Model";
                    });
                    WorkflowProcess autoDownloadCardMatchTask = null;
                    // Applies when automatic card matching on download is on. It reports if the
                    // event's other settings make the chosen mode impossible, and separately if
                    // the card archive holds no owned cards.
                    WorkflowRun(parentNode, workflowData, null, null, autoDownloadCardMatchTask = delegate (WorkflowAddError addError)
                    {
                        // Validate option usable
                        if (workflowData.Event.AutoDownloadCardMatch == CardMatchMode.None)
                        {
                            return null;
                        }
                        if (!workflowData.Event.AutoDownloadCardMatchPossible(workflowData.Event.AutoDownloadCardMatch))
                        {
                            addError(new WorkflowItemError("AutoDownload Card Match turned on but not possible because of other event settings (Number Competitors, Name Style, Allow Card Re-use)", "08DF7383-696F-4240-A42E-F70E38BFEE7B"));
                        }
                        if (CardArchive.RecordsInArchive(workflowData.Event.Database, CardArchiveStatus.Owned) == 0)
                        {
                            addError(new WorkflowItemError("AutoDownload Card Match turned on but Archive does not contain any owned cards", "08DF7383-696F-4240-A42E-F70E38BFEE7B"));
                        }
                        return "AutoDownload Card Match";
                    });
                    WorkflowProcess ignorePunchesTask = null;
                    // Applies when the event ignores punches not from this event. On a single
                    // (non-combined) event this is reported as unlikely to be needed, which can be
                    // marked done by hand.
                    WorkflowRun(parentNode, workflowData, ManualCompleteName.IgnorePunchesNotFromThisEvent, null, ignorePunchesTask = delegate (WorkflowAddError addError)
                    {
                        // Validate usage
                        if (!workflowData.Event.IgnorePunchesNotFromThisEvent)
                        {
                            return null;
                        }
                        if (workflowData.Event.CombinedEvent.IsSingleEvent)
                        {
                            addError(new WorkflowItemError("Ignore punches very unlikely to be needed unless a Combined Event", "8A1883A8-FD17-4E38-95FF-8D501E8857F2"));
                        }
                        return "Ignore Punches not from this Event";
                    });
                    WorkflowProcess controlMastersTask = null;
                    // Checks control masters in two passes. The first pass walks every master's
                    // station configs (stop control, duplicate station mode/code, card readout
                    // (RDO) and print stations). The second walks course controls for missing
                    // codes and repeated identifier controls.
                    WorkflowRun(parentNode, workflowData, ManualCompleteName.ControlMasters, null, controlMastersTask = delegate (WorkflowAddError addError)
                    {
                        // Validate control masters
                        bool gotControlStop = false;
                        int controlCodes = 0;
                        int controlCodesMandatory = 0;
                        List<ControlMaster> dupeRDOs = new List<ControlMaster>();
                        // Maps each station config seen so far to the first master holding it,
                        // with keys compared however StationConfigCourse defines equality for a
                        // dictionary. A later master with an equal config puts both masters on the
                        // duplicate list.
                        Dictionary<StationConfigCourse, ControlMaster> duplicatedStationModes = new Dictionary<StationConfigCourse, ControlMaster>();
                        List<ControlMaster> duplicatedStationModesControlMasters = new List<ControlMaster>();
                        foreach (ControlMaster controlMaster in workflowData.Event.ControlMasters)
                        {
                            if (controlMaster.StopControl)
                            {
                                gotControlStop = true;
                            }
                            // Per-master flags, so each master is counted at most once below,
                            // however many readout or print stations it has.
                            bool cardReadOut = false;
                            bool printControl = false;
                            foreach (StationConfigCourse stationModeEntry in controlMaster.Stations)
                            {
                                // Check for duplicate station modes in courses
                                if (duplicatedStationModes.ContainsKey(stationModeEntry))
                                {
                                    if (!duplicatedStationModesControlMasters.Contains(duplicatedStationModes[stationModeEntry]))
                                    {
                                        duplicatedStationModesControlMasters.Add(duplicatedStationModes[stationModeEntry]);
                                    }
                                    if (!duplicatedStationModesControlMasters.Contains(controlMaster))
                                    {
                                        duplicatedStationModesControlMasters.Add(controlMaster);
                                    }
                                }
                                else
                                {
                                    duplicatedStationModes.Add(stationModeEntry, controlMaster);
                                }

                                // Check for unique cards at a control where cards are read out via RDO or downloaded and printed when passed over
                                if (stationModeEntry.StationMode != null)
                                {
                                    if (stationModeEntry.StationMode == StationMode.CardReadOut)
                                    {
                                        cardReadOut = true;
                                        // An RDO station without a control code puts its master on
                                        // dupeRDOs once. Those masters are reported only when more
                                        // than one master does card readout.
                                        if (stationModeEntry.ControlCode == null && !dupeRDOs.Contains(controlMaster))
                                        {
                                            dupeRDOs.Add(controlMaster);
                                        }
                                    }
                                }
                                if (stationModeEntry.StationMode != null)
                                {
                                    if (stationModeEntry.StationMode == StationMode.PrintControl)
                                    {
                                        printControl = true;
                                    }
                                }
                            }
                            // controlCodes counts masters with any RDO station, and
                            // controlCodesMandatory counts masters with an RDO or a print station.
                            // Example: A has RDO without a code, B has RDO with a code, C has
                            // print: the counts are 2 and 3, and A is reported as an RDO with no
                            // code.
                            if (cardReadOut)
                            {
                                controlCodes++;
                            }
                            if (cardReadOut || printControl)
                            {
                                controlCodesMandatory++;
                            }
                            if (cardReadOut)
                            {
                                if (printControl)
                                {
                                    addError(new WorkflowItemError("RDO and Print on same control - now not advised", "C6A6864C-0608-4FC8-9D97-4E51AED1B589", controlMaster.PublishedCode));
                                }
                            }
                        }
                        foreach (ControlMaster duplicateControlMaster in duplicatedStationModesControlMasters)
                        {
                            addError(new WorkflowItemError("Duplicate station mode/code", "52CDE1D2-850C-423A-8812-CB5F2A8DD948", duplicateControlMaster.PublishedCode));
                        }

                        // Output any check results
                        if (!gotControlStop)
                        {
                            addError(new WorkflowItemError("No stop control", "68EB7D56-B3F2-49EE-8ABA-6182640BCC84"));
                        }
                        // Having no RDO or print control is only a problem when the event expects
                        // downloads.
                        if (controlCodesMandatory == 0 && workflowData.Event.NumberDownloads != NumberDownloads.Zero)
                        {
                            addError(new WorkflowItemError("No RDO or Print control", "DB8257C1-4CC5-46B5-ADB1-1DD448AF140C"));
                        }
                        // With a single RDO master, a missing code is accepted; it only matters
                        // when there are several.
                        if (controlCodes > 1)
                        {
                            foreach (ControlMaster controlMaster in dupeRDOs)
                            {
                                addError(new WorkflowItemError("RDO control with no code specified", "FBCEF9A1-74B2-4D4A-AA5D-8108FFA8AB71", controlMaster.PublishedCode));
                            }
                        }

                        // Tracks masters already reported as lacking a code, so a master used on
                        // many course controls is reported once.
                        List<ControlMaster> bothUsedController = new List<ControlMaster>();
                        Dictionary<ControlMaster, List<string>> identifierControlMasters = new Dictionary<ControlMaster, List<string>>();
                        foreach (Course course in workflowData.Courses)
                        {
                            foreach (CourseVariant courseVariant in course.Variants)
                            {
                                foreach (CourseControl courseControl in courseVariant.Controls)
                                {
                                    // Check for controls used in course that do not have a code assigned for non-download use
                                    if (workflowData.Event.UseNonDownloadData != UseNonDownloadData.No)
                                    {
                                        if (!bothUsedController.Contains(courseControl.ControlMaster))
                                        {
                                            bool got = false;
                                            foreach (StationConfigCourse stationConfig in courseControl.ControlMaster.Stations)
                                            {
                                                if (stationConfig.ControlCode == null)
                                                {
                                                    got = true;
                                                    break;
                                                }
                                            }

                                            if (got)
                                            {
                                                bothUsedController.Add(courseControl.ControlMaster);
                                                addError(new WorkflowItemError("No code (using non-download data)", "EED58EDA-5E15-4A7D-97B7-402C01910178", courseControl.ControlMaster.PublishedCode));
                                            }
                                        }
                                    }

                                    // Check for controls used more than once a course as identifer controls
                                    if (courseControl.IdentifierControl)
                                    {
                                        if (!identifierControlMasters.ContainsKey(courseControl.ControlMaster))
                                        {
                                            identifierControlMasters.Add(courseControl.ControlMaster, new List<string>());
                                        }
                                        identifierControlMasters[courseControl.ControlMaster].Add(CourseControlMoreInfoForWorkflow(courseVariant, courseControl.Number));
                                    }
                                }
                            }
                        }
                        foreach (ControlMaster controlMaster in identifierControlMasters.Keys)
                        {
                            // A master used as an identifier more than once, on any mix of
                            // variants, is reported once. Its long name is followed by all its
                            // places, joined with "; ".
                            if (identifierControlMasters[controlMaster].Count > 1)
                            {
                                addError(new WorkflowItemError("Identifier control used more than once", "B873A6B6-6B9B-4A88-A402-9D7125034707", workflowData.Event.ControlNamingModel.ControlMasterNameLong(controlMaster) + ": " + String.Join("; ", identifierControlMasters[controlMaster].ToArray())));
                            }
                        }

                        return "Control Masters";
                    });
                    WorkflowProcess courseTask = null;
                    // Validates every course, its variants and their controls. Most problems carry
                    // a detail mark that names the variant, the control number, its published code
                    // and, when present, its description.
                    WorkflowRun(parentNode, workflowData, ManualCompleteName.Courses, null, courseTask = delegate(WorkflowAddError addError)
                    {
                        // Validate courses
                        if (workflowData.Courses.Length == 0)
                        {
                            addError(new WorkflowItemError("No courses", "6F1C1EEF-C847-484E-913E-D4766C71BDF5"));
                        }
                        else
                        {
                            foreach (Course course in workflowData.Courses)
                            {
                                // Complex scoring config errors need to be added out here (rather than in Course.Save) because the configId
                                // can be wrong (not saved) at that point
                                if (course.ComplexScoring && !String.IsNullOrEmpty(course.ComplexScoringConfigRaw) && course.ComplexScoringConfigErrors.Length > 0)
                                {
                                    // The course name is added only when there are several
                                    // courses, since with one course the prefix would add nothing.
                                    string moreInfo = String.Empty;
                                    if (workflowData.Courses.Length > 1)
                                    {
                                        moreInfo = course.Name + ": ";
                                    }
                                    foreach (string error in course.ComplexScoringConfigErrors)
                                    {
                                        addError(new WorkflowItemError("Complex scoring config error", "42362745-8FD5-4304-8855-0EE44FAAB811", moreInfo + error));
                                    }
                                }
                                // Classes on this course
                                Class[] courseClasses = Array.FindAll(workflowData.Classes, delegate (Class classObj) { return classObj.Course == course; });
                                foreach (CourseVariant courseVariant in course.Variants)
                                {
                                    // Starts from a copy of the control numbers every variant is
                                    // expected to contain; numbers found on the variant are
                                    // removed, and whatever is left afterwards is checked as
                                    // missing.
                                    List<int> unusedExpectedControls = new List<int>(Course.ControlNumbersForWorkflowCheck);
                                    int countOptionalControls = 0;
                                    int freeOrderLinarControlNumber = 0;
                                    bool afterFreeOrderType = false;
                                    bool afterFreeOrderTypeWithPenalty = false;
                                    foreach (CourseControl courseControl in courseVariant.Controls)
                                    {
                                        // Check for expected control
                                        if (unusedExpectedControls.Contains(courseControl.Number))
                                        {
                                            unusedExpectedControls.Remove(courseControl.Number);
                                        }

                                        // Count optional controls (used later to decide if can be a points course)
                                        if ((courseControl.ControlType & ControlType.Optional) > 0)
                                        {
                                            countOptionalControls++;
                                        }

                                        // Build extra details mark
                                        string moreInfoMark = CourseControlMoreInfoForWorkflow(courseVariant, courseControl.Number) + " " + courseControl.ControlMaster.PublishedCode;
                                        if (!String.IsNullOrEmpty(courseControl.ControlMaster.Description))
                                        {
                                            moreInfoMark += " " + courseControl.ControlMaster.Description;
                                        }

                                        // Check for class mass start time when class precedence
                                        foreach (CourseControlConfig.CourseControlTimePrecedence courseControlTimePrecedence in courseControl.TimePrecedence)
                                        {
                                            // Each time precedence source has its own rule. Mass
                                            // needs a mass start time; MiniMass needs at least one
                                            // mini-mass start, each with a time set; ClassMass
                                            // needs a mass start time on every class on this
                                            // course.
                                            switch (courseControlTimePrecedence.Source)
                                            {
                                                case TimePrecedence.Mass:
                                                    {
                                                        // Class start time precedence still within course must have a start time entered
                                                        if (courseControlTimePrecedence.MassStartTime == null)
                                                        {
                                                            addError(new WorkflowItemError("Mass start time not set", "7593DE27-2A51-4960-8CBB-1A8A1A3A5520", moreInfoMark));
                                                        }
                                                    }
                                                    break;
                                                case TimePrecedence.MiniMass:
                                                    {
                                                        // Starts as failed so that a null or empty mini-mass
                                                        // list is reported too; it is cleared only when the
                                                        // list exists, and set again if any entry lacks a
                                                        // time.
                                                        bool failedMiniMassStart = true;
                                                        if (courseControlTimePrecedence.MiniMassStart != null && courseControlTimePrecedence.MiniMassStart.Length > 0)
                                                        {
                                                            failedMiniMassStart = false;
                                                            foreach (CourseControlConfig.CourseControlTimePrecedenceMiniMassStart courseControlTimePrecedenceMiniMassStart in courseControlTimePrecedence.MiniMassStart)
                                                            {
                                                                if (courseControlTimePrecedenceMiniMassStart.MassStartTime == null)
                                                                {
                                                                    failedMiniMassStart = true;
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                        if (failedMiniMassStart)
                                                        {
                                                            addError(new WorkflowItemError("No Mini-Mass start times added", "D2B75C74-F210-4714-ACAF-2ADB7F19D784", moreInfoMark));
                                                        }
                                                    }
                                                    break;
                                                case TimePrecedence.ClassMass:
                                                    {
                                                        // Class start time precedence still within course but all classes must have a start time entered
                                                        foreach(Class classCheck in courseClasses)
                                                        {
                                                            if (classCheck.MassStartTime == null)
                                                            {
                                                                addError(new WorkflowItemError("Class Mass start time not set", "D2C2DED3-C31A-4049-B037-8BAEA7A24250", classCheck.Name + " " + moreInfoMark));
                                                            }
                                                        }
                                                    }
                                                    break;
                                            }
                                        }

                                        // Check warning results
                                        foreach (CourseControl.Warning warning in CourseControl.GetWarnings(courseVariant, courseClasses, courseControl.Number, courseControl.ControlType, courseControl.ControlMaster.StationsConfig, courseControl.ControlMaster.BeaconMiniMassStartWindow, courseControl.ExcludeFromTime, courseControl.ActivitiesExcludeBlanks, courseControl.ScorePoints == 0, courseControl.TimePrecedence, courseControl.ControlMaster.StopControl))
                                        {
                                                addError(new WorkflowItemError(warning.WorkflowError, warning.WorkflowHelpId, warning.GetWorkflowMoreInfo(moreInfoMark)));
                                        }

                                        // Check options for stage controls (previously this check was performed at the class level, now it is done at the
                                        // course level as it reflect a better understanding of stages)
                                        if ((courseControl.ControlType & ControlType.Optional) > 0)
                                        {
                                            if (courseControl.IsStageStart || courseControl.IsStageFinish)
                                            {
                                                addError(new WorkflowItemError("Stage starts and finishes should be mandatory", "2B5D5E1E-DBDE-419F-B7D6-3BE923DFD0E9", moreInfoMark));
                                            }
                                        }

                                        // Points based course errors
                                        if (!course.ComplexScoring && course.ResultMethod == ResultMethod.Points && courseControl.Number == CourseControl.FinishControlNumber)
                                        {
                                            // Check precense of time limit for points courses
                                            if (courseControl.TimeLimitConfig == null)
                                            {
                                                addError(new WorkflowItemError("Points based course has no time limit", "E5F2E1D6-3D58-417E-9496-0B12D830EDD7", moreInfoMark));
                                            }
                                            else if (courseControl.TimeLimitConfig.CourseControlScorePenalty == null || courseControl.TimeLimitConfig.CourseControlScorePenalty.Length == 0)
                                            {
                                                // Check precense of penalties for points courses
                                                addError(new WorkflowItemError("Points based course has no penalties", "C0BF4BF6-C6A5-4B28-B2B2-EEE79E1DE1A5", moreInfoMark));
                                            }
                                        }

                                        // Stage starts and/or finishes must be flagged as... therefore config should only be on stage start or missing
                                        bool okForStage = course.UseStages && (String.IsNullOrEmpty(courseControl.StageName) || courseControl.IsStageStart);
                                        switch (courseControl.ExcludeFromTime)
                                        {
                                            case CourseControl.LegTimeExcluded.Excluded:
                                                okForStage = !okForStage;
                                                break;
                                            default:
                                                okForStage = true;
                                                break;
                                        }
                                        if (!okForStage)
                                        {
                                            addError(new WorkflowItemError("Unexpected leg excluded type", "4FA7935A-6D11-4901-BF19-8C684743C594", moreInfoMark + " " + CommonFunctions.FormatEnumName(courseControl.ExcludeFromTime.ToString())));
                                        }

                                        // Validate multi-run enabled in the right place
                                        if (course.UseStages)
                                        {
                                            if (courseControl.MultiRunConfig != null)
                                            {
                                                if (!courseControl.IsStageFinish)
                                                {
                                                    addError(new WorkflowItemError("Multi-Run settings not on Stage Finish", "BDB79B59-556C-4F33-8AC2-518D95C8CA71", moreInfoMark));
                                                }
                                            }
                                        }

                                        // Validate sector name on sector leg start/finish
                                        if (course.UseStages)
                                        {
                                            if (!String.IsNullOrEmpty(courseControl.StageConfig.SectorName))
                                            {
                                                if (courseControl.StageSectorLeg == null)
                                                {
                                                    addError(new WorkflowItemError("Sector Name set not on a Sector", "EA3FF1C6-B153-465C-ADF9-45AAC15027B3", moreInfoMark));
                                                }
                                            }
                                        }

                                        // Complex scoring config errors need to be added out here (rather than in CourseControl.Save) because the configId
                                        // can be wrong (not saved) at that point
                                        if (course.ComplexScoring && !String.IsNullOrEmpty(courseControl.ComplexScoringConfigRaw) && courseControl.ComplexScoringConfigErrors.Length > 0)
                                        {
                                            foreach (string error in courseControl.ComplexScoringConfigErrors)
                                            {
                                                addError(new WorkflowItemError("Complex scoring config error", "42362745-8FD5-4304-8855-0EE44FAAB811", moreInfoMark + ": " + error));
                                            }
                                        }

                                        // Linear / Free Order Cut off precedence
                                        if ((courseControl.ControlType & ControlType.None) > 0)
                                        {
                                            if (!afterFreeOrderType)
                                            {
                                                // Entries past the end of the section list set no
                                                // penalty, but the section index still advances.
                                                if (courseVariant.CourseVariantConfig.LinearWithFreeOrderSectionsConfig != null && courseVariant.CourseVariantConfig.LinearWithFreeOrderSectionsConfig.Length > freeOrderLinarControlNumber)
                                                {
                                                    if (courseVariant.CourseVariantConfig.LinearWithFreeOrderSectionsConfig[freeOrderLinarControlNumber].PenaltyPerMissing.HasValue)
                                                    {
                                                        afterFreeOrderTypeWithPenalty = true;
                                                    }
                                                }
                                                freeOrderLinarControlNumber++;
                                            }
                                            afterFreeOrderType = true;
                                        }
                                        else
                                        {
                                            afterFreeOrderTypeWithPenalty = false;
                                            afterFreeOrderType = false;
                                        }
                                    }
                                    // Numbers left here never appeared on the variant. Each is
                                    // reported only if ShouldHaveControl returns a non-empty
                                    // string for it, so some expected numbers may legitimately be
                                    // absent.
                                    foreach (int unusedExpectedControl in unusedExpectedControls)
                                    {
                                        string error = courseVariant.ShouldHaveControl(unusedExpectedControl, false);
                                        if (!String.IsNullOrEmpty(error))
                                        {
                                            addError(new WorkflowItemError("Missing Expected Control", "3101B489-C1A0-4A91-A46E-4A597E2A0ADD", CourseControlMoreInfoForWorkflow(courseVariant, unusedExpectedControl)));
                                        }
                                    }
                                    if (course.ResultMethod == ResultMethod.Points && countOptionalControls == 0)
                                    {
                                        addError(new WorkflowItemError("No optional points controls", "B4B4F1FF-6112-464A-B900-E3F22CA25BD2", course.Name));
                                    }
                                    // Still set after the last control means the variant ends
                                    // inside a section with a missing-control penalty, with no
                                    // control after it.
                                    if (afterFreeOrderTypeWithPenalty)
                                    {
                                        addError(new WorkflowItemError("Penalty for missing free order section controls need a linear control following", "FE808DCE-2618-47C9-8518-08168DC3D304", courseVariant.VariantNameIncCourse));
                                    }
                                }
                                // Checked after the variants, once per course.
                                if (courseClasses.Length == 0)
                                {
                                    addError(new WorkflowItemError("Course has no classes", "D6828E1A-02BB-482B-9F47-C9A7A979C204", course.Name));
                                }
                            }
                        }
                        return "Courses";
                    });
                    WorkflowProcess relayClassesTask = null;
                    // Only for relays. It needs at least one relay class, and every relay class
                    // needs a mass start time, each missing one being listed by class name.
                    WorkflowRun(parentNode, workflowData, null, null, relayClassesTask = delegate (WorkflowAddError addError)
                    {
                        // Validate relay classes
                        if (!workflowData.Event.IsRelay)
                        {
                            return null;
                        }
                        if (workflowData.RelayClasses.Length == 0)
                        {
                            addError(new WorkflowItemError("No relay classes", "6DF02FCF-D5EC-405A-96AA-3E70D3420B27"));
                        }
                        else
                        {
                            foreach (RelayClass relayClass in workflowData.RelayClasses)
                            {
                                if (relayClass.MassStartTime == null)
                                {
                                    addError(new WorkflowItemError("Mass start time not set", "90DE518C-E9F1-4179-A477-C7C32C9542B2", relayClass.Name));
                                }
                            }
                        }
                        return "Relay Classes"; ;
                    });
                    WorkflowProcess blockPunchesTask = null;
                    // Counts block-punch settings: one for the event-level setting, plus one for
                    // each before and each after setting on every course control. Nothing is shown
                    // when the count is zero, so this item only appears red, as a reminder to mark
                    // done by hand.
                    WorkflowRun(parentNode, workflowData, ManualCompleteName.BlockPunches, null, blockPunchesTask = delegate (WorkflowAddError addError)
                    {
                        // Are there any block punches config
                        int usageCount = 0;
                        if (workflowData.Event.BlockPunchesBefore != null)
                        {
                            usageCount++;
                        }
                        foreach (Course course in workflowData.Courses)
                        {
                            foreach (CourseVariant courseVariant in course.Variants)
                            {
                                foreach (CourseControl courseControl in courseVariant.Controls)
                                {
                                    if (courseControl.BlockPunchesBefore != null)
                                    {
                                        usageCount++;
                                    }
                                    if (courseControl.BlockPunchesAfter != null)
                                    {
                                        usageCount++;
                                    }
                                }
                            }
                        }
                        if (usageCount == 0)
                        {
                            return null;
                        }
                        addError(new WorkflowItemError(usageCount.ToString() + " Block Punches Before/After exist" + (usageCount == 1 ? "s" : String.Empty), "21634E7F-E83D-4014-8F96-EC5679C9803A"));
                        return "Block Punches"; ;
                    });
                    break;
                }
                case (WorkflowPhase.Entries):
                {
                    WorkflowProcess entriesTask = null;
                    // Individual events need at least one entry; relays skip this, and their teams
                    // are checked by the next item instead.
                    WorkflowRun(parentNode, workflowData, null, null, entriesTask = delegate (WorkflowAddError addError)
                    {
                        // Validate entries
                        if (workflowData.Event.IsRelay)
                        {
                            return null;
                        }
                        if (workflowData.AllEntries.Length == 0)
                        {
                            addError(new WorkflowItemError("No entries", "5E2ABF59-4761-458F-B476-76AF2EA8A094"));
                        }
                        return "Entries";
                    });
                    WorkflowProcess relayTeamsTask = null;
                    // Relay counterpart of the entries check, requiring at least one team.
                    WorkflowRun(parentNode, workflowData, null, null, relayTeamsTask = delegate (WorkflowAddError addError)
                    {
                        // Validate relay teams
                        if (!workflowData.Event.IsRelay)
                        {
                            return null;
                        }
                        if (workflowData.AllRelayTeams.Length == 0)
                        {
                            addError(new WorkflowItemError("No teams", "B80F6F71-D2AC-4075-9EBA-BFFE0ED5B912"));
                        }
                        return "Relay Teams";
                    });
                    WorkflowProcess categoryTask = null;
                    // Counts entries with no category and tallies invalid categories by value.
                    // Example: three entries with invalid category X give one detail line, "X
                    // (3)". The View action opens the entry list filtered to missing or invalid
                    // categories.
                    WorkflowRun(parentNode, workflowData, null, listEntriesView, categoryTask = delegate (WorkflowAddError addError)
                    {
                        // Validate category
                        if (workflowData.Event.CombinedEvent.CategoryType == null)
                        {
                            return null;
                        }
                        int missingCategory = 0;
                        Dictionary<string, int> invalidCategories = new Dictionary<string, int>();
                        foreach (EntryEvent entryEvent in workflowData.AllEntries)
                        {
                            if (String.IsNullOrEmpty(entryEvent.Entry.Category))
                            {
                                missingCategory++;
                            }
                            else if (!workflowData.Event.CombinedEvent.CategoryType.ValidCategory(entryEvent.Entry.Category))
                            {
                                if (!invalidCategories.ContainsKey(entryEvent.Entry.Category))
                                {
                                    invalidCategories.Add(entryEvent.Entry.Category, 0);
                                }
                                invalidCategories[entryEvent.Entry.Category]++;
                            }
                        }
                        foreach (string key in invalidCategories.Keys)
                        {
                            addError(new WorkflowItemError("Invalid " + workflowData.Event.CombinedEvent.CategoryType.Label, "BDE63FD6-1ECE-4297-9A68-356313D2740A", key + " (" + invalidCategories[key].ToString() + ")"));
                        }
                        // Missing categories are an error unless the category type says a blank is
                        // fine; invalid values are reported either way.
                        if (missingCategory > 0 && workflowData.Event.CombinedEvent.CategoryType.CategoryRequired != RequiredField.BlankOK)
                        {
                            addError(new WorkflowItemError(missingCategory.ToString() + " missing " + workflowData.Event.CombinedEvent.CategoryType.Label, "BDE63FD6-1ECE-4297-9A68-356313D2740A"));
                        }
                        // The label of the configured category type is part of the node name, so
                        // the item's title follows the event's own wording.
                        return workflowData.Event.CombinedEvent.CategoryType.Label + " Validation";
                    }, delegate()
                    {
                        listEntriesView.SetSearchCriteria(new ListEntriesView.SearchCriteria(null, null, null, ListEntriesView.EventFilterOptions.MissingOrInvalidCategory));
                    });
                    WorkflowProcess relayCategoryTask = null;
                    // Same counting as the category check above, but over relay teams and the
                    // event's relay category type, and skipped for non-relay events or when no
                    // relay category type is set.
                    WorkflowRun(parentNode, workflowData, null, listEntriesView, relayCategoryTask = delegate (WorkflowAddError addError)
                    {
                        // Validate category
                        if (!workflowData.Event.IsRelay || workflowData.Event.RelayCategoryType == null)
                        {
                            return null;
                        }
                        int missingCategory = 0;
                        Dictionary<string, int> invalidCategories = new Dictionary<string, int>();
                        foreach (RelayTeam relayTeam in workflowData.AllRelayTeams)
                        {
                            if (String.IsNullOrEmpty(relayTeam.Category))
                            {
                                missingCategory++;
                            }
                            else if (!workflowData.Event.RelayCategoryType.ValidCategory(relayTeam.Category))
                            {
                                if (!invalidCategories.ContainsKey(relayTeam.Category))
                                {
                                    invalidCategories.Add(relayTeam.Category, 0);
                                }
                                invalidCategories[relayTeam.Category]++;
                            }
                        }
                        foreach (string key in invalidCategories.Keys)
                        {
                            addError(new WorkflowItemError("Invalid " + workflowData.Event.RelayCategoryType.Label, "D55D70E9-C536-4592-B02B-94B2584ED863", key + " (" + invalidCategories[key].ToString() + ")"));
                        }
                        if (missingCategory > 0 && workflowData.Event.RelayCategoryType.CategoryRequired != RequiredField.BlankOK)
                        {
                            addError(new WorkflowItemError(missingCategory.ToString() + " missing " + workflowData.Event.RelayCategoryType.Label, "D55D70E9-C536-4592-B02B-94B2584ED863"));
                        }
                        return "Relay " + workflowData.Event.RelayCategoryType.Label;
                    }, delegate()
                    {
                        listEntriesView.SetSearchCriteria(new ListEntriesView.SearchCriteria(null, null, null, ListEntriesView.EventFilterOptions.MissingOrInvalidCategory));
                    });
                    WorkflowProcess clubTask = null;
                    // Validates clubs on relay teams, or on entries for other events, against the
                    // club type. The View action opens the entry list filtered to missing or
                    // invalid clubs.
                    WorkflowRun(parentNode, workflowData, null, listEntriesView, clubTask = delegate(WorkflowAddError addError)
                    {
                        // Validate club
                        if (workflowData.Event.CombinedEvent.ClubType == null)
                        {
                            return null;
                        }
                        // Validation runs if a club list exists that is not ID-lookup-only, or if
                        // clubs are not optional. When neither applies, the item is left out.
                        bool checkValidity = false;
                        if (workflowData.Event.CombinedEvent.ClubType.ClubList != null && !workflowData.Event.CombinedEvent.ClubType.ClubList.IDLookupOnly)
                        {
                            checkValidity = true;
                        }
                        if (workflowData.Event.CombinedEvent.ClubType.ClubRequired != RequiredField.BlankOK)
                        {
                            checkValidity = true;
                        }
                        if (!checkValidity)
                        {
                            return null;
                        }
                        int missingClubCount = 0;
                        Dictionary<string, int> invalidClubs = new Dictionary<string, int>();
                        if (workflowData.Event.IsRelay)
                        {
                            foreach (RelayTeam relayTeam in workflowData.AllRelayTeams)
                            {
                                if (String.IsNullOrEmpty(relayTeam.Club))
                                {
                                    missingClubCount++;
                                }
                                else if (!ClubTypeConfigHelper.ValidateClub(workflowData.Event.CombinedEvent.ClubType, relayTeam.Club))
                                {
                                    if (!invalidClubs.ContainsKey(relayTeam.Club))
                                    {
                                        invalidClubs.Add(relayTeam.Club, 0);
                                    }
                                    invalidClubs[relayTeam.Club]++;
                                }
                            }
                        }
                        else
                        {
                            foreach (EntryEvent entryEvent in workflowData.AllEntries)
                            {
                                if (String.IsNullOrEmpty(entryEvent.Entry.Club))
                                {
                                    missingClubCount++;
                                }
                                else if (!ClubTypeConfigHelper.ValidateClub(workflowData.Event.CombinedEvent.ClubType, entryEvent.Entry.Club))
                                {
                                    if (!invalidClubs.ContainsKey(entryEvent.Entry.Club))
                                    {
                                        invalidClubs.Add(entryEvent.Entry.Club, 0);
                                    }
                                    invalidClubs[entryEvent.Entry.Club]++;
                                }
                            }
                        }
                        foreach (string key in invalidClubs.Keys)
                        {
                            addError(new WorkflowItemError("Invalid " + workflowData.Event.CombinedEvent.ClubType.Label,
                                "0BB9D1C0-C42E-4B4F-A637-0A143E33EF7C", key + " (" + invalidClubs[key].ToString() + ")"));
                        }
                        // Missing clubs are reported only when the club type does not allow
                        // blanks; invalid values are reported whenever validation runs.
                        if (missingClubCount > 0 && workflowData.Event.CombinedEvent.ClubType.ClubRequired != RequiredField.BlankOK)
                        {
                            addError(new WorkflowItemError(missingClubCount.ToString() + " missing " + workflowData.Event.CombinedEvent.ClubType.Label,
                                "0BB9D1C0-C42E-4B4F-A637-0A143E33EF7C"));
                        }
                        return workflowData.Event.CombinedEvent.ClubType.Label + " Validation";
                    }, delegate()
                    {
                        listEntriesView.SetSearchCriteria(new ListEntriesView.SearchCriteria(null, null, null, ListEntriesView.EventFilterOptions.MissingOrInvalidClub));
                    });
                    WorkflowProcess countryTask = null;
                    // When countries are used, each team's or entry's country code is checked with
                    // FlagsHelper.ValidCountry. Unlike clubs and categories, a missing code is
                    // always reported, and the item can be marked done by hand.
                    WorkflowRun(parentNode, workflowData, ManualCompleteName.Country, listEntriesView, countryTask = delegate (WorkflowAddError addError)
                    {
                        // Validate country
                        if (!workflowData.Event.CombinedEvent.UseCountry)
                        {
                            return null;
                        }
                        int missingCountryCount = 0;
                        Dictionary<string, int> invalidCountries = new Dictionary<string, int>();
                        if (workflowData.Event.IsRelay)
                        {
                            foreach (RelayTeam relayTeam in workflowData.AllRelayTeams)
                            {
                                if (String.IsNullOrEmpty(relayTeam.Country))
                                {
                                    missingCountryCount++;
                                }
                                else if (!FlagsHelper.ValidCountry(relayTeam.Country))
                                {
                                    if (!invalidCountries.ContainsKey(relayTeam.Country))
                                    {
                                        invalidCountries.Add(relayTeam.Country, 0);
                                    }
                                    invalidCountries[relayTeam.Country]++;
                                }
                            }
                        }
                        else
                        {
                            foreach (EntryEvent entryEvent in workflowData.AllEntries)
                            {
                                if (String.IsNullOrEmpty(entryEvent.Country))
                                {
                                    missingCountryCount++;
                                }
                                else if (!FlagsHelper.ValidCountry(entryEvent.Country))
                                {
                                    if (!invalidCountries.ContainsKey(entryEvent.Country))
                                    {
                                        invalidCountries.Add(entryEvent.Country, 0);
                                    }
                                    invalidCountries[entryEvent.Country]++;
                                }
                            }
                        }
                        foreach (string key in invalidCountries.Keys)
                        {
                            addError(new WorkflowItemError("Unkown Country Code", "174535D8-67B1-4929-83A1-FDB4E2184006", key + " (" + invalidCountries[key].ToString() + ")"));
                        }
                        if (missingCountryCount > 0)
                        {
                            addError(new WorkflowItemError(missingCountryCount.ToString() + " missing Country Code(s)", "174535D8-67B1-4929-83A1-FDB4E2184006"));
                        }
                        return "Country Validation";
                    }, delegate()
                    {
                        listEntriesView.SetSearchCriteria(new ListEntriesView.SearchCriteria(null, null, null, ListEntriesView.EventFilterOptions.MissingOrInvalidCountryCode));
                    });
                    WorkflowProcess membershipTypesTask = null;
                    // For every membership type that requires a number, counts competitors, not
                    // entries, without one. Example: one entry with two competitors who both lack
                    // the number adds 2 to the count.
                    WorkflowRun(parentNode, workflowData, null, null, membershipTypesTask = delegate (WorkflowAddError addError)
                    {
                        if (workflowData.Event.CombinedEvent.MembershipTypes.Length == 0)
                        {
                            return null;
                        }
                        foreach (MembershipTypeConfig.MembershipTypeConfig membershipType in workflowData.Event.CombinedEvent.MembershipTypes)
                        {
                            if (membershipType.MembershipNumberRequired != RequiredField.BlankOK)
                            {
                                int errorCountMembershipNumberMissing = 0;
                                foreach (EntryEvent entryEvent in workflowData.AllEntries)
                                {
                                    foreach (Competitor competitor in entryEvent.Entry.Competitors)
                                    {
                                        if (String.IsNullOrEmpty(competitor.GetMembershipNumber(membershipType)))
                                        {
                                            errorCountMembershipNumberMissing++;
                                        }
                                    }
                                }
                                if (errorCountMembershipNumberMissing > 0)
                                {
                                    addError(new WorkflowItemError(errorCountMembershipNumberMissing.ToString() + " missing " + MembershipTypeHelper.MembershipNumberName(membershipType), "3760553A-8FD3-48D0-8F0D-8BD4DAB023B8"));
                                }
                            }
                        }
                        return "Membership Types Validation";
                    });
                    WorkflowProcess classRequirementTask = null;
                    // Counts entries whose assigned class's gender and age requirements are not
                    // met by their competitors. Skipped when no class has requirements or the
                    // event does not record gender and date of birth.
                    WorkflowRun(parentNode, workflowData, ManualCompleteName.ClassNotMeetingGenderOrAgeRequirements, listEntriesView, classRequirementTask = delegate (WorkflowAddError addError)
                    {
                        // Check class gender/age requirements
                        if (!Class.AnyClassesWithRequirements(workflowData.Classes) || !workflowData.Event.CombinedEvent.UseGenderDOB)
                        {
                            return null;
                        }
                        int failingCount = 0;
                        foreach (EntryEvent entryEvent in workflowData.AllEntries)
                        {
                            // Builds one GenderDateOfBirth per competitor so the class can judge
                            // the whole entry at once.
                            GenderDateOfBirth[] gdobarr = new GenderDateOfBirth[entryEvent.Entry.Competitors.Length];
                            for(int i = 0; i < entryEvent.Entry.Competitors.Length; i++)
                            {
                                gdobarr[i] = new GenderDateOfBirth(entryEvent.Entry.Competitors[i].Gender, entryEvent.Entry.Competitors[i].DateOfBirth);
                            }
                            // Entries with no class are not counted here.
                            if (entryEvent.Class != null && !entryEvent.Class.RequirementsMet(gdobarr))
                            {
                                failingCount++;
                            }
                        }
                        if (failingCount > 0)
                        {
                            addError(new WorkflowItemError(failingCount.ToString() + " entries not meeting gender or age requirements of their assigned Class", "22C64AED-2D37-40DD-B5F9-BDCC58ACC747"));
                        }
                        return "Class Gender/Age Requirements";
                    }, delegate()
                    {
                        listEntriesView.SetSearchCriteria(new ListEntriesView.SearchCriteria(null, null, null, ListEntriesView.EventFilterOptions.ClassAssignedNotMeetingGenderOrAgeRequirements));
                    });
                    break;
                }
                case (WorkflowPhase.Event):
                {
                    WorkflowProcess punchRegistrationTask = null;
                    // Applies only when a control master with published code "REG" exists, and
                    // requires at least one non-download punch recorded at it.
                    WorkflowRun(parentNode, workflowData, null, null, punchRegistrationTask = delegate (WorkflowAddError addError)
                    {
                        // Validate punch registration
                        ControlMaster controlMasterReg = workflowData.Event.GetControlMasterByPublishedCode("REG");
                        if (controlMasterReg == null)
                        {
                            return null;
                        }
                        if (NonDownloadPunch.GetAllAtControlMaster(controlMasterReg).Length == 0)
                        {
                            addError(new WorkflowItemError("No punches", "5F786EE3-4842-4C71-A293-CF39A474BE49"));
                        }
                        return "Punch Registration";
                    });
                    WorkflowProcess downloadTask = null;
                    // When non-download data is used, needs at least one non-download punch at any
                    // control master other than "REG". The loop stops at the first master with
                    // punches.
                    WorkflowRun(parentNode, workflowData, null, null, downloadTask = delegate (WorkflowAddError addError)
                    {
                        // Validate punches collected
                        if (workflowData.Event.UseNonDownloadData == UseNonDownloadData.No)
                        {
                            return null;
                        }
                        bool got = false;
                        foreach (ControlMaster controlMaster in workflowData.Event.ControlMasters)
                        {
                            if (controlMaster.PublishedCode != "REG" && NonDownloadPunch.GetAllAtControlMaster(controlMaster).Length > 0)
                            {
                                got = true;
                                break;
                            }
                        }
                        if (!got)
                        {
                            addError(new WorkflowItemError("No punches", "31E7889F-3ED5-4B48-B0F9-027BD11B4C4A"));
                        }
                        return "Collect Punches";
                    });
                    WorkflowProcess downloadSiTask = null;
                    // Needs at least one SI-Card download for the event, unless the event is set
                    // to expect no downloads.
                    WorkflowRun(parentNode, workflowData, null, null, downloadSiTask = delegate (WorkflowAddError addError)
                    {
                        // Validate downloads
                        if (workflowData.Event.NumberDownloads == NumberDownloads.Zero)
                        {
                            return null;
                        }
                        if (Download.GetDownloadCountEvent(workflowData.Event) == 0)
                        {
                            addError(new WorkflowItemError("No downloads", "07A50DF0-3F97-4A32-AAE4-3620B664EA0D"));
                        }
                        return "Download SI-Cards";
                    });
                    WorkflowProcess safetyCheckTask = null;
                    // Not run for manual events. It reports the outstanding count from
                    // SafetyCard.OutstandingCount and, separately, the absence of any non-download
                    // punches for the event.
                    WorkflowRun(parentNode, workflowData, null, null, safetyCheckTask = delegate (WorkflowAddError addError)
                    {
                        // Validate safety check
                        if (workflowData.Event.ManualEvent)
                        {
                            return null;
                        }
                        int outstandingCount = SafetyCard.OutstandingCount(workflowData.Event);
                        if (outstandingCount > 0)
                        {
                            addError(new WorkflowItemError(outstandingCount.ToString() + " outstanding", "638FDD9E-CA75-4A00-B062-B676A48CC4D4"));
                        }
                        if (NonDownloadPunch.GetPunchCountEvent(workflowData.Event) == 0)
                        {
                            addError(new WorkflowItemError("No non-download punch data", "DCEF2240-0B74-424B-8B3A-99FEA9BCB50A"));
                        }
                        return "Safety Check";
                    });
                    WorkflowProcess registrationNotesTask = null;
                    // Groups identical registration note texts and counts them. The item appears
                    // only when some entry has notes; there is no manual completion, so it stays
                    // red while notes exist.
                    WorkflowRun(parentNode, workflowData, null, null, registrationNotesTask = delegate (WorkflowAddError addError)
                    {
                        // Registration Notes
                        Dictionary<string, int> registrationNotes = new Dictionary<string, int>();
                        foreach (EntryEvent entryEvent in workflowData.AllEntries)
                        {
                            if (!String.IsNullOrEmpty(entryEvent.Entry.RegistrationNotes))
                            {
                                if (!registrationNotes.ContainsKey(entryEvent.Entry.RegistrationNotes))
                                {
                                    registrationNotes.Add(entryEvent.Entry.RegistrationNotes, 0);
                                }
                                registrationNotes[entryEvent.Entry.RegistrationNotes]++;
                            }
                        }
                        if (registrationNotes.Count == 0)
                        {
                            return null;
                        }
                        // Each distinct note becomes a detail line under "Outstanding", with
                        // "(xN)" added when N entries share it. Example: the same note on four
                        // entries gives the note text followed by " (x4)".
                        string key;
                        foreach (string keyEach in registrationNotes.Keys)
                        {
                            key = keyEach;
                            if (registrationNotes[keyEach] > 1)
                            {
                                key += " (x" + registrationNotes[keyEach].ToString() + ")";
                            }
                            addError(new WorkflowItemError("Outstanding", "B40E7F94-3139-4B14-9FEE-0C9C6A8A09E0", key));
                        }
                        return "Registration Notes";
                    });
                    WorkflowProcess partDownloadModeFlaggedTask = null;
                    // Counts part-downloaded entries and appears only when there are some. The
                    // View action opens the entry list filtered to that result status.
                    WorkflowRun(parentNode, workflowData, null, listEntriesView, partDownloadModeFlaggedTask = delegate (WorkflowAddError addError)
                    {
                        // Are any of the entries part-downloaded
                        int partDownload = 0;
                        foreach (EntryEvent entryEvent in workflowData.AllEntries)
                        {
                            if (entryEvent.PartDownloaded)
                            {
                                partDownload++;
                            }
                        }
                        if (partDownload == 0)
                        {
                            return null;
                        }
                        addError(new WorkflowItemError(partDownload.ToString() + " part downloaded entries", "E545C3DA-DDFE-45AA-944A-93B0949DB6D3"));
                        return "Part Downloaded Entries";
                    }, delegate()
                    {
                        listEntriesView.SetSearchCriteria(new ListEntriesView.SearchCriteria(null, null, ListEntriesView.ResultStatus.PartDownloaded));
                    });
                    WorkflowProcess unidentifiedDownloadTask = null;
                    // Reports the number of unidentified downloads and how many distinct card
                    // numbers they come from. Example: five downloads from three cards give "5
                    // unidentified downloads (3 unique SI-Cards)".
                    WorkflowRun(parentNode, workflowData, ManualCompleteName.UnidentifiedDownloads, unidentifiedDownloadAllocationView, unidentifiedDownloadTask = delegate (WorkflowAddError addError)
                    {
                        // Are there any unidentified downloads
                        Download[] downloads = Download.GetUnidentified(workflowData.Event);
                        if (downloads.Length == 0)
                        {
                            return null;
                        }
                        // A list with Contains keeps each card number once, so its count is the
                        // number of distinct cards.
                        List<int> cardNumbers = new List<int>();
                        foreach (Download download in downloads)
                        {
                            if (!cardNumbers.Contains(download.CardNumber))
                            {
                                cardNumbers.Add(download.CardNumber);
                            }
                        }
                        addError(new WorkflowItemError(downloads.Length.ToString() + " unidentified downloads (" + cardNumbers.Count.ToString() + " unique SI-Cards)", "AFA737BD-8BA7-4921-BC70-9E1D00F3697E"));
                        return "Unidentified Downloads";
                    });
                    WorkflowProcess invalidManualDataTask = null;
                    // Lists the card number of each manual download that has no punches, as detail
                    // lines under one node.
                    WorkflowRun(parentNode, workflowData, null, null, invalidManualDataTask = delegate (WorkflowAddError addError)
                    {
                        // Are there any manual downloads with no punches
                        Download[] downloads = Download.GetManualDownloadsNoPunches(workflowData.Event);
                        if (downloads.Length == 0)
                        {
                            return null;
                        }
                        foreach (Download download in downloads)
                        {
                            addError(new WorkflowItemError("Manual download with no punches", "95995DC5-2A9C-4071-B24A-5F26E746B51B", download.CardNumber.ToString()));
                        }
                        return "Invalid Manual Downloads";
                    });
                    WorkflowProcess unidentifiedPunchesTask = null;
                    // Counts unidentified non-download punches and the distinct cards they come
                    // from, as above. The View action sets the punch view's search criteria with
                    // true before opening it.
                    WorkflowRun(parentNode, workflowData, ManualCompleteName.UnidentifiedPunches, managePunchesView, unidentifiedPunchesTask = delegate (WorkflowAddError addError)
                    {
                        // Are there any unidentified punches
                        NonDownloadPunch[] punches = NonDownloadPunch.GetUnidentified(workflowData.Event, false, false);
                        if (punches.Length == 0)
                        {
                            return null;
                        }
                        List<int> cardNumbers = new List<int>();
                        foreach (NonDownloadPunch punch in punches)
                        {
                            if (!cardNumbers.Contains(punch.CardNumber))
                            {
                                cardNumbers.Add(punch.CardNumber);
                            }
                        }
                        addError(new WorkflowItemError(punches.Length.ToString() + " unidentified punches (" + cardNumbers.Count.ToString() + " unique SI-Cards)", "7C886A82-CDA4-4151-86A8-BAEFD7587EB9"));
                        return "Unidentified Punches";
                    }, delegate()
                    {
                        managePunchesView.SetSearchCriteria(new ManageSiDataViewBase<NonDownloadPunch>.SearchCriteria(true));
                    });
                    WorkflowProcess timeOffsetsTask = null;
                    // Appears only when time offsets exist, showing their count; it stays red
                    // until it is marked done by hand.
                    WorkflowRun(parentNode, workflowData, ManualCompleteName.TimeOffsets, null, timeOffsetsTask = delegate (WorkflowAddError addError)
                    {
                        // Are there any time offsets
                        if (workflowData.Event.TimeOffsets.Length == 0)
                        {
                            return null;
                        }
                        addError(new WorkflowItemError(workflowData.Event.TimeOffsets.Length.ToString() + " Time Offset" + (workflowData.Event.TimeOffsets.Length > 1 ? "s exist" : " exists"), "7EFE2BE7-930D-488E-9EA9-A453A46A76A7"));
                        return "Time Offsets";
                    });
                    break;
                }
                case (WorkflowPhase.PostEvent):
                {
                    WorkflowProcess lostBrokenCardsTask = null;
                    // Counts lost or broken card entries, as returned by
                    // EntryEvent.GetLostCardEntries, and appears only when there are any.
                    WorkflowRun(parentNode, workflowData, ManualCompleteName.LostBrokenSiCards, null, lostBrokenCardsTask = delegate (WorkflowAddError addError)
                    {
                        // Are there any lost or broken cards included
                        int lostCount = EntryEvent.GetLostCardEntries(workflowData.Event).Length;
                        if (lostCount == 0)
                        {
                            return null;
                        }
                        addError(new WorkflowItemError(lostCount.ToString() + " lost/broken SI-Cards", "1F1B9389-C530-4683-B9E8-69B02543C386"));
                        return "Lost/Broken SI-Cards";
                    });
                    WorkflowProcess resultCalculationNoClassTask = null;
                    // Counts entries with no class whose result could still be calculated
                    // (CanCalcResult(false)). The View action opens the entry list filtered to
                    // those entries.
                    WorkflowRun(parentNode, workflowData, null, listEntriesView, resultCalculationNoClassTask = delegate (WorkflowAddError addError)
                    {
                        // Validate that all category entry results have classes
                        int noClass = 0;
                        foreach (EntryEvent entryEvent in workflowData.AllEntries)
                        {
                            if (entryEvent.Class == null && entryEvent.CanCalcResult(false))
                            {
                                noClass++;
                            }
                        }
                        if (noClass == 0)
                        {
                            return null;
                        }
                        addError(new WorkflowItemError(noClass.ToString() + " entries with result data but no class", "73ED3C1A-EAF9-4585-B9DA-3F8C24211ABB"));
                        return "Results with no Course/Class";
                    }, delegate()
                    {
                        listEntriesView.SetSearchCriteria(new ListEntriesView.SearchCriteria(null, null, ListEntriesView.ResultStatus.ResultDataNoClass));
                    });
                    WorkflowProcess complexScoringTask = null;
                    // Collects each class, once, on a complex-scoring course that has an entry
                    // whose result calculation needs co-ordination, and lists those classes by
                    // name.
                    WorkflowRun(parentNode, workflowData, null, null, complexScoringTask = delegate (WorkflowAddError addError)
                    {
                        // Check for classes needing complex scoring co-ordination
                        List<Class> complexScore = new List<Class>();
                        foreach (EntryEvent entryEvent in workflowData.AllEntries)
                        {
                            if (entryEvent.Class != null && entryEvent.Class.Course.ComplexScoring && entryEvent.ResultCalculationError == EntryEvent.ResultCalculationErrorType.ComplexScoringCoordinationRequired && !complexScore.Contains(entryEvent.Class))
                            {
                                complexScore.Add(entryEvent.Class);
                            }
                        }
                        if (complexScore.Count == 0)
                        {
                            return null;
                        }
                        foreach (Class classObj in complexScore)
                        {
                            addError(new WorkflowItemError("Class requires co-ordination", "28A8DAE0-FDB9-46E1-B3AE-D5F502A25C48", classObj.Name));
                        }
                        return "Complex Scoring";
                    });
                    WorkflowProcess resultCalculationErrorTask = null;
                    // Counts entries whose result calculation error is GeneralException; other
                    // error types are not counted here.
                    WorkflowRun(parentNode, workflowData, null, null, resultCalculationErrorTask = delegate (WorkflowAddError addError)
                    {
                        // Check for entries whose result failed to calculate
                        int noResult = 0;
                        foreach (EntryEvent entryEvent in workflowData.AllEntries)
                        {
                            if (entryEvent.ResultCalculationError == EntryEvent.ResultCalculationErrorType.GeneralException)
                            {
                                noResult++;
                            }
                        }
                        if (noResult == 0)
                        {
                            return null;
                        }
                        addError(new WorkflowItemError(noResult.ToString() + " entries have failed to have a result calculated", "D43805E1-99AF-42AD-9581-CA25295BE804"));
                        return "Result Calculation Errors";
                    });
                    WorkflowProcess unclassifiedTask = null;
                    // Counts unclassified entries through EntryEvent.EntryCount, with a null
                    // second argument, and appears only when there are any; it can be marked done
                    // by hand.
                    WorkflowRun(parentNode, workflowData, ManualCompleteName.Unclassified, null, unclassifiedTask = delegate (WorkflowAddError addError)
                    {
                        // Check not unclassified
                        int unclassified = EntryEvent.EntryCount(workflowData.Event, null, ResultLevel.Unclassified);
                        if (unclassified == 0)
                        {
                            return null;
                        }
                        addError(new WorkflowItemError(unclassified.ToString() + " unclassified", "2B3F23C0-CA0A-4896-B96D-FBD4C396BAED"));
                        return "Check Unclassified";
                    });
                    WorkflowProcess finalTask = null;
                    // Always returns its name, so it is the one PostEvent item that is always
                    // present: green once the event is marked final for results, red while results
                    // are provisional.
                    WorkflowRun(parentNode, workflowData, null, null, finalTask = delegate (WorkflowAddError addError)
                    {
                        // Check event marked as finalised
                        if (!workflowData.Event.FinalForResults)
                        {
                            addError(new WorkflowItemError("Results still provisional", "697C4EFD-B91B-4887-8817-39FCA83BD625"));
                        }
                        return "Finalise Results";
                    });
                    break;
                }
            }
        }

        /// <summary>
        /// Shared label for a place on a course: the variant's name including its course, then the
        /// control number as CourseControl presents it. Used for identifier control places, control
        /// detail marks and missing expected controls.
        /// </summary>
        private static string CourseControlMoreInfoForWorkflow(CourseVariant courseVariant, int controlNumber)
        {
            return courseVariant.VariantNameIncCourse + " " + CourseControl.ConvertNumberForPresentation(controlNumber);
        }
    }
}
