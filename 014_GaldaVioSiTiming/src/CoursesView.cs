/*
 * Lists the current event's courses in a grid with method, size, start details, entry counts and
 * printable class names, and hosts navigation to many course-related child views. Opening the view
 * reloads the list through RefreshCourseList. Drilling into a row pairs the course with this view
 * and opens one shared CourseView. Two actions delete courses: one opens a delete-all view, and
 * the other removes, course by course, every course whose classes have no entries. Nested views
 * back up the event's control masters, courses and classes, and restore such a backup into an
 * event that has no courses.
 */
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System;
using System.Collections.Generic;
using GaldaVio.Data.Replication;
using System.IO;
using GaldaVio.Data;

namespace GaldaVio.SiTiming
{
    public class CoursesView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>
    {
        /// <summary>
        /// Built once in the constructor and opened from the delete-all action.
        /// </summary>
        private DeleteAllCoursesView deleteView;
        /// <summary>
        /// Shared detail view, reused for every drill-down.
        /// </summary>
        private CourseView _objCourseView;
        /// <summary>
        /// Nine-column course grid, created in DelayedBuild.
        /// </summary>
        private Grid<Course> _objCourseList;

        public CoursesView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
            deleteView = new DeleteAllCoursesView(application, this);
            _objCourseView = new CourseView(application, this);
            AddToNavigationPanel(new AddCourseView(application, this));
            AddToNavigationPanel(new ImportExcelCourseDataView(application, this));
            AddToNavigationPanel(new ExportExcelCourseDataView(application, this));
            AddToNavigationPanel(new IofXmlImportCourseDataView(application, this));
            AddToNavigationPanel(new IofXmlExportCourseDataView(application, this));
            AddToNavigationPanel(new ControlMastersView(application, this));
            AddToNavigationPanel(new CourseSortView(application, this));
            AddToNavigationPanel(new ImportAwardLevelsView(application, this));
            AddToNavigationPanel(new StartTimePrecedencesView(application, this));
            AddToNavigationPanel(new DownloadMassStartTimeView(application, this));
            AddToNavigationPanel(new ColourCalcOverrideViewCourse(application, this));
            AddToNavigationPanel(new UKOLOverrideView(application, this));
            AddToNavigationPanel(new ClassesEventView(application, this));
            AddToNavigationPanel(new ImportCsvClassesView(application, this, false));
            AddToNavigationPanel(new RelayClassesView(application, this));
            AddToNavigationPanel(new StartTimeDelayRelayMassView(application, this));
            AddToNavigationPanel(new BackupCoursesView(application, this));
            AddToNavigationPanel(new RestoreCoursesView(application, this));
            AddToNavigationPanel(new PrintCoursesView(application, this));
            AddToNavigationPanel(new CombinedEventCoursesView(application, this));
        }

        protected override void DelayedBuild()
        {
            // Column 8 (Classes) starts visible; RefreshCourseList hides it when no course has a
            // printable class name.
            _objCourseList = new Grid<Course>(this, 9);
            _objCourseList.setColumnWidths(new int[] { 200, 130, 100, 60, 150, 100, 120, 60, 450 });
            _objCourseList.SetTitles(new string[] { "Name", "Method", "Distance/Climb", "Controls", "Start Precedence", "Start Name", "Entries", "Finishers", "Classes" });
            _objCourseList.DrillDownDelegate = this.DrillDown;
        }

        public override string GetName()
        {
            return "Courses";
        }

        protected override bool OpenViewFromChildReshowData { get { return true; } }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            // Runs after the base call, so the grid is rebuilt each time the view shows data.
            this.RefreshCourseList();
        }

        private void RefreshCourseList()
        {
            List<Grid<Course>.GridRow> rows = new List<Grid<Course>.GridRow>();

            // Becomes true as soon as any course has at least one printable class name, and then
            // keeps the Classes column visible.
            bool showClasses = false;
            foreach (Course course in Course.GetCoursesForEvent(this.DataTableCacheGet.Event))
            {
                List<string> classList = new List<string>();
                int entryCount = 0;
                int finisherCount = 0;

                // Every class of the course adds to both counts, but only classes with
                // ShouldPrintClassName contribute names.
                foreach (Class cls in Class.GetClassesForCourse(course))
                {
                    if (cls.ShouldPrintClassName)
                    {
                        classList.Add(cls.Name);
                    }
                    entryCount += EntryEvent.EntryCount(course.Event, cls, ResultLevel.Result);
                    finisherCount += EntryEvent.EntryCount(course.Event, cls, ResultLevel.Result);
                }

                string[] fields = new string[_objCourseList.getColumnCount()];
                fields[0] = course.Name;
                fields[1] = course.ResultMethodExtraOptions.Legend;
                // A course with more than one variant gets " (Variants)" after its method legend,
                // for example "Score (Variants)".
                if (course.Variants.Length > 1)
                {
                    fields[1] += " (Variants)";
                }
                fields[2] = MeasurementsHelper.MeasurementsToString(course.Distance, course.Climb);
                // The control count is taken from the first variant only.
                fields[3] = course.FirstVariant.CountControlsBetweenStartAndFinish.ToString();
                fields[4] = course.StartPrecedenceForDisplay;
                // Start Name stays empty when CommonStartControlAllVariants returns null.
                ControlMaster commonControlMaster = course.CommonStartControlAllVariants;
                if (commonControlMaster != null)
                {
                    fields[5] = commonControlMaster.Description;
                }
                fields[6] = entryCount.ToString();
                fields[7] = finisherCount.ToString();
                if (classList.Count > 0)
                {
                    fields[8] = string.Join(", ", classList.ToArray());
                    showClasses = true;
                }
                rows.Add(new Grid<Course>.GridRow(fields, course));
            }

            // Decided after the loop, since any single course can make the column needed.
            _objCourseList.setColumnHide(8, !showClasses);
            _objCourseList.SetData(rows.ToArray());
        }

        private void DrillDown(Course course)
        {
            // The cache object is created and not stored, just before the course view opens,
            // pairing this view with the chosen course.
            new DataTableCacheSetCourse(this, course);
            this.Application.OpenView(_objCourseView);
        }

        protected override Action[] Actions
        {
            get
            {
                // Keeps the base actions and appends the two delete actions after them.
                return new List<Action>(base.Actions)
                {
                    new Action( deleteView.GetName(), "DeleteAll.gif", delegate() { this.Application.OpenView(deleteView); } ),
                    new Action( "Delete All Unused Courses", "DeleteAll.gif", DeleteUnused)
                }.ToArray();
            }
        }

        private void DeleteUnused()
        {
            // Nothing is deleted unless the question is confirmed; the delegate holds the whole
            // deletion pass.
            this.Application.ShowQuestion("Delete all courses with no entries?",
                delegate()
                {
                    int doneCount = 0;
                    bool hadException = false;
                    foreach (Course course in Course.GetCoursesForEvent(this.DataTableCacheGet.Event))
                    {
                        // Read once and reused both for the entry check and for the deletions
                        // inside the transaction.
                        Class[] classes = Class.GetClassesForCourse(course);

                        bool hasEntries = false;
                        foreach (Class cls in classes)
                        {
                            // Stops at the first class with a positive entry count; that course is
                            // then kept.
                            if (EntryEvent.EntryCount(cls.Event, cls, ResultLevel.Result) > 0)
                            {
                                hasEntries = true;
                                break;
                            }
                        }

                        if (!hasEntries)
                        {
                            // Each unused course gets its own RunTransaction call. The second
                            // delegate counts a success and the third records a failure. For
                            // example, 5 courses of which 2 have no entries produce "2 courses
                            // deleted.".
                            this.Application.Database.RunTransaction(
                                delegate(DataTransaction transaction)
                                {
                                    // Within the transaction the course's classes and award levels
                                    // are deleted first, then the course with its variants.
                                    foreach (Class cls in classes)
                                    {
                                        cls.Delete(transaction, false);
                                    }

                                    foreach (AwardLevel awardLevel in AwardLevel.GetAwardLevelsForCourse(course))
                                    {
                                        awardLevel.Delete(transaction, false);
                                    }

                                    course.DeleteAndVariants(transaction);
                                },
                                delegate()
                                {
                                    doneCount++;
                                },
                                delegate(Exception e) 
                                {
                                    hadException = true;
                                    this.Application.LogException(e);
                                }
                            );

                            // After the first failed course the loop stops, and no count message
                            // is shown.
                            if (hadException)
                            {
                                break;
                            }
                        }
                    }

                    if (!hadException)
                    {
                        this.Application.ShowMessage(doneCount.ToString() + " courses deleted.");
                    }

                    // Runs whether or not a failure occurred, so the grid reflects whatever was
                    // deleted.
                    this.RefreshCourseList();
                }
            );
        }

        /// <summary>
        /// Supplies the tables to back up: the event's control masters, then its courses, then its
        /// classes.
        /// </summary>
        private class BackupCoursesView : BackupViewBase<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>
        {
            public BackupCoursesView(SiTiming application, View parentView)
                : base(application, parentView)
            {
            }

            protected override string BackupItemName
            {
                get
                {
                    return "Courses";
                }
            }

            protected override DataTable[] BackupItems
            {
                get
                {
                    // The cache is refreshed before Event is read, so the backup is built from
                    // freshly read data.
                    this.DataTableCacheRefresh();
                    Event evnt = this.DataTableCacheGet.Event;

                    List<DataTable> items = new List<DataTable>();

                    items.AddRange(evnt.ControlMasters);

                    items.AddRange(Course.GetCoursesForEvent(evnt));
                    items.AddRange(Class.GetClassesForEvent(evnt));

                    return items.ToArray();
                }
            }
        }

        /// <summary>
        /// Restores a courses backup. Opening is refused while courses exist, or while control
        /// masters exist that are not made up entirely of stations in the two modes checked below.
        /// </summary>
        private class RestoreCoursesView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IReadFileView
        {
            private TextBoxBrowseFile filename;

            public RestoreCoursesView(SiTiming application, View parentView)
                : base(application, parentView, false)
            {
            }

            protected override void DelayedBuild()
            {
                // The browse box is the file source for ReadFile; the button below is wired to the
                // read-file action.
                filename = new TextBoxBrowseFile(this, true);
                filename.Label = "Filename";
                // Accepts .zip or .xml, matching ReadTextFileWhichMightBeZipped below.
                filename.SetFileExtension(new string[] { ".zip", ".xml" });

                Button button = new Button(this);
                button.SetAction(WinAction.ReadFile);
            }

            public override string GetName()
            {
                return "Restore Courses";
            }

            /// <summary>
            /// Either refusal below replaces any error from the base check. An event with no
            /// control masters passes, because the flag starts true.
            /// </summary>
            protected override string CanOpenViewError()
            {
                string error = base.CanOpenViewError();

                Event evnt = this.DataTableCacheGet.Event;
                Course[] courses = Course.GetCoursesForEvent(evnt);
                if (courses.Length > 0)
                {
                    error = "You can\'t restore a set of courses when some courses already exist, as there may be conflicts.";
                }
                else
                {
                    bool hasForceRunningControl = true;

                    foreach (ControlMaster controlMaster in evnt.ControlMasters)
                    {
                        // A master with no stations blocks the restore.
                        if (controlMaster.Stations.Length == 0)
                        {
                            hasForceRunningControl = false;
                            break;
                        }

                        bool hasForceRunningControlMaster = true;
                        foreach (StationConfigCourse config in controlMaster.Stations)
                        {
                            // A station counts only if its mode is set to FinishedCourseControl or
                            // MissedRunningFinish. Any other station, including one with a null
                            // mode, blocks the restore.
                            if (config.StationMode != null && ((config.StationMode.Value == StationMode.FinishedCourseControl) || (config.StationMode.Value == StationMode.MissedRunningFinish)))
                            {
                                continue;
                            }

                            hasForceRunningControlMaster = false;
                            break;
                        }

                        if (!hasForceRunningControlMaster)
                        {
                            hasForceRunningControl = false;
                            break;
                        }
                    }

                    if (!hasForceRunningControl)
                    {
                        error = "You can\'t restore a set of courses while control masters exist, as there may be conflicts.";
                    }
                }

                return error;
            }

            public void ReadFile()
            {
                // A failed view validation returns before any file is read.
                if (!ValidateView())
                {
                    return;
                }
                System.Exception transactionException = null;
                ReplicationCollection collection = null;
                // The reader delegate fills collection; if it is still null afterwards, an
                // ApplicationException is thrown before the database is touched.
                XmlSerialisationHelper.ReadTextFileWhichMightBeZipped(filename.Value,
                    delegate(TextReader textReader)
                    {
                        collection = XmlSerialisationHelper.Deserialise<ReplicationCollection>(textReader);
                    }
                );

                if (collection == null)
                {
                    throw new System.ApplicationException("Couldn\'t deserialise backup!");
                }
                
                // In one transaction the remaining control masters are deleted before the backup
                // records are restored. No success delegate is passed, and a failure is only
                // captured here and logged below.
                this.Application.Database.RunTransaction(
                    delegate(DataTransaction transaction)
                    {
                        Event evnt = this.DataTableCacheGet.Event;

                        foreach (ControlMaster controlMaster in evnt.ControlMasters)
                        {
                            controlMaster.Delete(transaction, false);
                        }

                        DataTable.RestoreExistingTransaction(this.Application.Database, evnt.Collections, collection.ReplicationRecord, transaction, true);
                    }
                    , null,
                    delegate(System.Exception e)
                    {
                        transactionException = e;
                    }
                );
                if (transactionException != null)
                {
                    this.Application.LogException(transactionException);
                }
                else
                {
                    // After a successful restore the event's control masters are checked, and when
                    // none is a stop control a note is added to the message.
                    string message = "Restore complete.";
                    bool stopFound = false;
                    foreach (ControlMaster controlMaster in this.DataTableCacheGet.Event.ControlMasters)
                    {
                        if (controlMaster.StopControl)
                        {
                            stopFound = true;
                            break;
                        }
                    }
                    if (!stopFound)
                    {
                        message += " Note you do not have any control which has been set as a stop control.";
                    }
                    this.Application.ShowMessage(message);
                }
            }
        }
    }
}
