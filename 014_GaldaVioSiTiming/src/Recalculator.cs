/*
 * Starts recalculation of results for events, combined events, courses, classes or relay classes.
 * Each static entry point builds a Recalculator from three things: a need flag, a success callback
 * and a question text. It then hands Recalculate a delegate that calls Recalc on the chosen
 * objects. The Force methods pass null as the need flag. The Check methods pass a bool worked out
 * from whether events have started or hold result data. Every Recalc call gets LogException as its
 * error callback, and this feeds one shared ProcessingResult. ShowResults reads that result to
 * show either grouped errors or a completion message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GaldaVio.Data;
using static GaldaVio.Data.Database;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public partial class Recalculator
    {
        /// <summary>
        /// Walks every event inside every combined event that GetAllFast returns. The false flag,
        /// which RecalcForceEvent passes as recalcTimes, leaves punch times alone.
        /// </summary>
        public static void RecalcForceAllEvents(SiTiming application, WinApplication.WorkerSuccessDelegate successDelegate)
        {
            Recalculator recalc = new Recalculator(application, null, successDelegate, "Recalculate all results for all Events and Combined Events - this could take a very long time!");
            recalc.Recalculate(delegate {
                foreach (CombinedEvent combinedEvent in CombinedEvent.GetAllFast(application.Database))
                {
                    foreach (Event eventObj in combinedEvent.Events)
                    {
                        eventObj.Recalc(recalc.LogException, false);
                    }
                }
            });
        }
        public static void RecalcForceCombinedEvent(SiTiming application, CombinedEvent combinedEvent, WinApplication.WorkerSuccessDelegate successDelegate)
        {
            Recalculator recalc = new Recalculator(application, null, successDelegate, "Recalculate all results for the Combined Event?");
            recalc.Recalculate(delegate
            {
                foreach (Event eventObj in combinedEvent.Events)
                {
                    eventObj.Recalc(recalc.LogException, false);
                }
            });
        }
        /// <summary>
        /// Only started events are recalculated, and the true flag includes punch times. The need
        /// flag is true only when the time format changed and at least one event has started. For
        /// example, with the format changed and two events of which one started, the flag is true
        /// and only that one event is recalculated.
        /// </summary>
        public static void RecalcCheckCombinedEvent(SiTiming application, CombinedEvent combinedEvent, bool timeFormatChanged, WinApplication.WorkerSuccessDelegate successDelegate)
        {
            List<Event> eventsFiltered = new List<Event>();
            foreach (Event eventObj in combinedEvent.Events)
            {
                if (eventObj.EventStarted)
                    eventsFiltered.Add(eventObj);
            }
            string message;
            // The wording depends on whether the combined event holds a single event.
            if (combinedEvent.IsSingleEvent)
                message = "This change requires a recalculation of all punch times and results on the event. Perform a recalculation now?";
            else
                message = "This change requires a recalculation of all punch times and results on all the events within the Combined Event. Perform a recalculation now?";
            Recalculator recalc = new Recalculator(application, timeFormatChanged && eventsFiltered.Count > 0, successDelegate, message);
            recalc.Recalculate(delegate
            {
                foreach (Event eventObj in eventsFiltered)
                {
                    eventObj.Recalc(recalc.LogException, true);
                }
            });
        }
        public static void RecalcDueToSerialisationErrorEvents(SiTiming application, Event[] events, WinApplication.WorkerSuccessDelegate successDelegate)
        {
            // Neither a need flag nor a question text is given.
            Recalculator recalc = new Recalculator(application, null, successDelegate, null);
            recalc.Recalculate(delegate
            {
                foreach (Event eventObj in events)
                {
                    eventObj.Recalc(recalc.LogException, false);
                }
            });
        }
        public static void RecalcForceEvent<T>(View<SiTiming, SiTimingDatabase, T> view, bool recalcTimes, WinApplication.WorkerSuccessDelegate successDelegate) where T : DataTableCacheGetEvent
        {
            // When recalcTimes is true the text reads "Recalculate all punch times and results?".
            // Otherwise it reads "Recalculate all results?".
            Recalculator recalc = new Recalculator(view.Application, null, successDelegate, "Recalculate all" + (recalcTimes ? " punch times and" : string.Empty) + " results?");
            recalc.Recalculate(delegate
            {
                // The cache is read when the delegate runs, not when the method is called.
                T tableCacheGet = view.DataTableCacheGet;
                tableCacheGet.Event.Recalc(recalc.LogException, recalcTimes);
            });
        }
        public static void RecalcCheckEvent<T>(View<SiTiming, SiTimingDatabase, T> view, WinApplication.WorkerSuccessDelegate successDelegate) where T : DataTableCacheGetEvent
        {
            // Recalculation is needed only if the event has started and reports RecalcRequired.
            // RecalcRequiredTimes sets both the question wording and whether punch times are
            // recalculated.
            Recalculator recalc = new Recalculator(view.Application, view.DataTableCacheGet.Event.EventStarted && view.DataTableCacheGet.Event.RecalcRequired, successDelegate,
                "This change requires a recalculation of all" + (view.DataTableCacheGet.Event.RecalcRequiredTimes ? " punch times and" : string.Empty) + " results on the event. Perform a recalculation now?");
            recalc.Recalculate(delegate
            {
                T tableCacheGet = view.DataTableCacheGet;
                tableCacheGet.Event.Recalc(recalc.LogException, view.DataTableCacheGet.Event.RecalcRequiredTimes);
            });
        }
        public static void RecalcForceCourse(SiTiming application, Course course, WinApplication.WorkerSuccessDelegate successDelegate)
        {
            Recalculator recalc = new Recalculator(application, null, successDelegate, "Recalculate all results for this course?");
            recalc.Recalculate(delegate {
                course.Recalc(recalc.LogException);
            });
        }
        public static void RecalcCheckCourse<T>(View<SiTiming, SiTimingDatabase, T> view, WinApplication.WorkerSuccessDelegate successDelegate) where T : DataTableCacheGetCourse
        {
            // Recalculation is needed only when the course has result data.
            Recalculator recalc = new Recalculator(view.Application, EntryEvent.GotResultDataCourse(view.DataTableCacheGet.Course), successDelegate, "This change requires a recalculation of all results on this course. Perform a recalculation now?");
            recalc.Recalculate(delegate
            {
                T tableCacheGet = view.DataTableCacheGet;
                tableCacheGet.Course.Recalc(recalc.LogException);
            });
        }
        public static void RecalcCheckCourses(SiTiming application, Course[] courses, WinApplication.WorkerSuccessDelegate successDelegate)
        {
            // Only courses with result data are kept, and the count in the question follows that
            // filtered list. For example, 1 course gives "1 course" and 3 give "3 courses". With 0
            // courses the text reads "0 courses" and the flag is false.
            List<Course> coursesFiltered = new List<Course>();
            foreach (Course course in courses)
            {
                if (EntryEvent.GotResultDataCourse(course))
                    coursesFiltered.Add(course);
            }
            Recalculator recalc = new Recalculator(application, coursesFiltered.Count > 0, successDelegate, "This change requires a recalculation of all results on " + coursesFiltered.Count + " course" + (coursesFiltered.Count != 1 ? "s" : string.Empty) + ". Perform a recalculation now?");
            recalc.Recalculate(delegate
            {
                foreach (Course course in coursesFiltered)
                {
                    course.Recalc(recalc.LogException);
                }
            });
        }
        public static void RecalcCheckClass(SiTiming application, Class classObj, bool needRecalculate, WinApplication.WorkerSuccessDelegate successDelegate)
        {
            // Recalculation is needed only when the caller asks for it and EntryCount, called for
            // this class with ResultLevel.NoData, is above zero.
            Recalculator recalc = new Recalculator(application, needRecalculate && EntryEvent.EntryCount(classObj.Event, classObj, ResultLevel.NoData) > 0, successDelegate, "This change requires a recalculation of all results on this class. Perform a recalculation now?");
            recalc.Recalculate(delegate {
                classObj.Recalc(recalc.LogException);
            });
        }
        public static void RecalcForceRelayClass(SiTiming application, RelayClass relayClass, WinApplication.WorkerSuccessDelegate successDelegate)
        {
            Recalculator recalc = new Recalculator(application, null, successDelegate, "Recalculate all results for this relay class?");
            recalc.Recalculate(delegate
            {
                relayClass.Recalc(recalc.LogException);
            });
        }
        public static void RecalcCheckRelayClass(SiTiming application, RelayClass relayClass, bool needRecalculate, WinApplication.WorkerSuccessDelegate successDelegate)
        {
            // Recalculation is needed only when the caller asks for it and the relay class's event
            // has started.
            Recalculator recalc = new Recalculator(application, needRecalculate && relayClass.Event.EventStarted, successDelegate, "This change requires a recalculation of all results on this relay class. Perform a recalculation now?");
            recalc.Recalculate(delegate
            {
                relayClass.Recalc(recalc.LogException);
            });
        }
        public static void RecalcCheckRelayClasses(SiTiming application, RelayClass[] relayClasses, WinApplication.WorkerSuccessDelegate successDelegate)
        {
            // The started check looks only at the first element's event. An empty array gives
            // false and the text "0 relay classes".
            Recalculator recalc = new Recalculator(application, relayClasses.Length > 0 && relayClasses[0].Event.EventStarted, successDelegate, "This change requires a recalculation of all results on " + relayClasses.Length + " relay class" + (relayClasses.Length != 1 ? "es" : string.Empty) + ". Perform a recalculation now?");
            recalc.Recalculate(delegate {
                foreach (RelayClass relayClass in relayClasses)
                {
                    relayClass.Recalc(recalc.LogException);
                }
            });
        }

        private delegate void QuestionDelegate(string question, WinApplication.YesOrNoDelegate yesDelegate, WinApplication.YesOrNoDelegate noDelegate);

        private SiTiming application;
        /// <summary>
        /// This is null for the Force methods and a computed bool for the Check methods.
        /// </summary>
        private bool? recalcNeeded;
        private WinApplication.WorkerSuccessDelegate successDelegate;
        private string question;

        /// <summary>
        /// Gathers the errors from every Recalc call made with LogException for this instance.
        /// </summary>
        private ProcessingResult result;

        private Recalculator(SiTiming application, bool? recalcNeeded, WinApplication.WorkerSuccessDelegate successDelegate, string question)
        {
            this.application = application;
            this.recalcNeeded = recalcNeeded;
            this.question = question;
            this.successDelegate = successDelegate;

            this.result = new ProcessingResult(this.application, "Recalculation");
        }
        /// <summary>
        /// Every Recalc call gets this as its error callback. It records the error and sets Failed,
        /// so ShowResults reports failure and skips the success callback.
        /// </summary>
        private void LogException(Exception e)
        {
            result.AddError(e);
            result.Failed = true;
        }
        private void RunSuccessDelegate()
        {
            if (this.successDelegate != null)
                this.successDelegate();
        }
        /// <summary>
        /// On failure, identical error strings are counted and shown once each. For example, errors
        /// A, A, B produce "2 occurrences of: A" followed by "B". On success, a completion message
        /// is shown and then the success callback runs.
        /// </summary>
        private void ShowResults()
        {
            if (result.Failed)
            {
                Dictionary<string, int> errorsGrouped = new Dictionary<string, int>();
                foreach (string error in result.Errors)
                {
                    if (!errorsGrouped.ContainsKey(error))
                    {
                        // The count starts at zero and the next line increments it, so a first
                        // occurrence is counted as 1.
                        errorsGrouped.Add(error, 0);
                    }
                    errorsGrouped[error]++;
                }
                {
                    StringBuilder message = new StringBuilder();
                    message.AppendLine("Recalculation FAILED!");
                    foreach (string error in errorsGrouped.Keys)
                    {
                        // An error that occurs once is shown without a count prefix.
                        if (errorsGrouped[error] > 1)
                        {
                            message.Append(errorsGrouped[error]);
                            message.Append(" occurrences of: ");
                        }
                        message.AppendLine(error);
                    }
                    this.application.ShowError(message.ToString());
                }
            }
            else
            {
                this.application.ShowMessage("Recalculation complete.");
                if (this.successDelegate != null)
                    this.successDelegate();
            }
        }
    }
}
