/*
 * Edits one existing control master and adds Delete plus two actions that make it optional or
 * mandatory on every course using it. OpenViewShowData fills the shared form from the cached
 * record. SaveQuestions and DeleteQuestions add confirmations when the record would stop being a
 * control, or the event would lose its last stop control or last RDO station. Save writes the form
 * back and recalculates the event, while Delete is refused as long as any course uses the record.
 * SetOptional changes course controls in one transaction and recalculates only the courses it
 * changed.
 */
using GaldaVio.SiTimingBase;
using System;
using System.Collections.Generic;
using System.Linq;
using WinBase = GaldaVio.WinBase;
using ControlMasterConfig = GaldaVio.SiTimingBase.ControlMasterConfig;

namespace GaldaVio.SiTiming
{
    public class ModifyControlMasterView : AddModifyControlMasterViewBase<DataTableCacheGetControlMaster>, WinBase.ISaveView, WinBase.IDeleteView
    {
        public ModifyControlMasterView(SiTiming application, WinBase.View parentView)
            : base(application, parentView)
        {
        }

        protected override Action[] Actions
        {
            get
            {
                // Keeps the base actions and appends Optional and Mandatory, both using the same
                // icon.
                List<Action> actions = new List<Action>(base.Actions);
                actions.Add(new WinBase.View.Action("Optional", "Action.gif", Optional));
                actions.Add(new WinBase.View.Action("Mandatory", "Action.gif", Mandatory));
                return actions.ToArray();
            }
        }

        public override string GetName()
        {
            return "Modify Master Control";
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            ControlMaster controlMaster = DataTableCacheGet.ControlMaster;
            // The station configuration goes to the basic details control, whose rows the base
            // call has just cleared.
            basicDetails.ShowControlMaster(controlMaster.PublishedCode, controlMaster.Description, controlMaster.ShortDescription, controlMaster.StationsConfig);
            stopControl.Value = controlMaster.StopControl;
            suppressSplit.Value = controlMaster.SuppressSplit;
            radioControl.Value = controlMaster.InterimResults;
            punchWindow.Value = controlMaster.PunchWindow;
            useMinTimes.Value = controlMaster.UseMinTimesOverride;
            stationLabel.Value = controlMaster.Label;
            threeLetterWord.Value = controlMaster.ThreeLetterWord;
            numberStations.Value = controlMaster.NumberStations;
            stationFittingNotes.Value = controlMaster.StationFittingNotes;
            beaconMiniMassStartWindow.Value = controlMaster.BeaconMiniMassStartWindow;
            // Coordinates are copied only when the record has a point; with none, the x and y
            // boxes are not set here.
            if (controlMaster.LonLat != null)
            {
                x.ValueAsDouble = controlMaster.LonLat.X;
                y.ValueAsDouble = controlMaster.LonLat.Y;
            }
        }

        protected override bool IsDuplicateControlMaster(ControlMaster duplicateFound)
        {
            // The record being edited may keep its own code, so only a different record with that
            // code is a clash.
            return DataTableCacheGet.ControlMaster != duplicateFound;
        }

        public override WinBase.MultipleQuestion[] SaveQuestions
        {
            get
            {
                List<WinBase.MultipleQuestion> list = new List<WinBase.MultipleQuestion>(base.SaveQuestions);

                ControlMaster controlMaster = DataTableCacheGet.ControlMaster;
                // Applies only when the saved record currently has a Control-mode station; the
                // edited rows are then scanned for any row still in Control mode, and rows with no
                // mode are skipped.
                if (controlMaster.ContainsStationCourseMatch(new Base.StationConfigCourse(Base.StationMode.Control)))
                {
                    // see if still a control
                    bool stillControl = false;
                    foreach (ControlMasterConfig.Station station in basicDetails.StationsConfig)
                    {
                        if(station.StationMode != null)
                        {
                            if(station.StationMode.Value == Base.StationMode.Control)
                            {
                                stillControl = true;
                                break;
                            }
                        }
                    }
                    if (!stillControl)
                    {
                        list.Add(new WinBase.MultipleQuestion("This Control Master is no longer a control. Are you sure?", true));
                    }
                }

                // Unticking Stop Control warns only when no other control master in the event is a
                // stop control, e.g. with two stop controls there is no question, with one there
                // is.
                if (controlMaster.StopControl && !stopControl.Value)
                {
                    bool exists = false;
                    foreach (ControlMaster testControlMaster in controlMaster.Event.ControlMasters)
                    {
                        if (testControlMaster != controlMaster && testControlMaster.StopControl)
                        {
                            exists = true;
                            break;
                        }
                    }
                    if (!exists)
                    {
                        list.Add(new WinBase.MultipleQuestion("You are changing the only Stop Control to not be a Stop Control. This will mean all participants will always be Active. Continue?", true));
                    }
                }

                return list.ToArray();
            }
        }

        public void Save()
        {
            // The form is written onto the cached record itself, then the event is recalculated
            // with no follow-up callback.
            RunTransactionShowError(transactionIn =>
            {
                UpdateControlMaster(transactionIn, DataTableCacheGet.ControlMaster);
            },
            () => Recalc(null));
        }

        public override WinBase.MultipleQuestion[] DeleteQuestions
        {
            get
            {
                List<WinBase.MultipleQuestion> list = new List<WinBase.MultipleQuestion>(base.DeleteQuestions);
                ControlMaster controlMaster = DataTableCacheGet.ControlMaster;
                // Same only-stop-control test as in SaveQuestions, applied to deletion.
                if (controlMaster.StopControl)
                {
                    bool exists = false;
                    foreach (ControlMaster testControlMaster in controlMaster.Event.ControlMasters)
                    {
                        if (testControlMaster != controlMaster && testControlMaster.StopControl)
                        {
                            exists = true;
                            break;
                        }
                    }
                    if (!exists)
                    {
                        list.Add(new WinBase.MultipleQuestion("This Control Master is the last Stop Control. Deleting this will mean all participants will always be Active. Continue?", true));
                    }
                }
                // The RDO check applies only when this record has an RDO-mode station and the
                // event's NumberDownloads is not Zero; it warns when no other control master has
                // one.
                Base.StationConfigCourse matchToTest = new Base.StationConfigCourse(Base.StationMode.RDO);
                if (controlMaster.ContainsStationCourseMatch(matchToTest) && controlMaster.Event.NumberDownloads != SiTimingBase.NumberDownloads.Zero)
                {
                    bool exists = false;
                    foreach (ControlMaster testControlMaster in controlMaster.Event.ControlMasters)
                    {
                        if (testControlMaster != controlMaster && testControlMaster.ContainsStationCourseMatch(matchToTest))
                        {
                            exists = true;
                            break;
                        }
                    }
                    if (!exists)
                    {
                        list.Add(new WinBase.MultipleQuestion("This Control Master is the last RDO. Deleting this will mean you cannot download SI-Cards. Continue?", true));
                    }
                }
                return list.ToArray();
            }
        }

        public void Delete()
        {
            // Any course using this record blocks deletion with an error, and no transaction is
            // started.
            if (Course.GetCoursesWithControl(DataTableCacheGet.ControlMaster).Length > 0)
            {
                Application.ShowError("This Control Master is in use on one or more courses and therefore cannot be deleted.");
            }
            else
            {
                // Deletion runs through DeleteAndCheckStopControl inside a transaction, with
                // ControlMasterDeleted also handed to the helper.
                RunTransactionDeleteShowErrorOrClose(transaction =>
                {
                    DataTableCacheGet.ControlMaster.DeleteAndCheckStopControl(transaction);
                },
                DataTableCacheGet.ControlMasterDeleted);
            }
        }

        private void Optional()
        {
            // Asks first; SetOptional runs only from the confirmation callback.
            Application.ShowQuestion("For each course this control is used on this will make its visit optional. Continue?", () =>
            {
                SetOptional(true);
            });
        }

        private void Mandatory()
        {
            Application.ShowQuestion("For each course this control is used on this will make its visit mandatory (i.e. not optional). Continue?", () =>
            {
                SetOptional(false);
            });
        }

        private void SetOptional(bool optional)
        {
            // Created outside the transaction so that both delegates share it: filled while
            // saving, then read afterwards to choose the follow-up.
            List<Course> coursesAffected = new List<Course>();
            RunTransactionShowError(transaction =>
            {
                ControlMaster controlMaster = DataTableCacheGet.ControlMaster;
                // Walks each course of the event, each of its variants and each control, changing
                // only controls that point at this record and saving each changed control on its
                // own in the same transaction.
                foreach (Course course in Course.GetCoursesForEvent(controlMaster.Event))
                {
                    bool changed = false;
                    foreach (CourseVariant courseVariant in course.Variants)
                    {
                        foreach (CourseControl courseControl in courseVariant.Controls)
                        {
                            if (courseControl.ControlMaster == controlMaster)
                            {
                                if (optional)
                                {
                                    // Optional is treated as a flag bit: OR sets it only when
                                    // clear, and the other branch uses XOR only when the bit is
                                    // set, so XOR always clears it and other flags are kept.
                                    if ((courseControl.ControlType & ControlType.Optional) == 0)
                                    {
                                        courseControl.ControlType |=  ControlType.Optional;
                                        courseControl.Save(transaction, false, false);
                                        changed = true;
                                    }
                                }
                                else
                                {
                                    if ((courseControl.ControlType & ControlType.Optional) > 0)
                                    {
                                        courseControl.ControlType ^= ControlType.Optional;
                                        courseControl.Save(transaction, false, false);
                                        changed = true;
                                    }
                                }
                            }
                        }
                    }
                    // A course is listed once, however many of its controls changed.
                    if(changed)
                        coursesAffected.Add(course);
                }
            },
            () =>
            {
                // An empty list gives the not-used error, which also appears when every use
                // already had the requested state; otherwise only the changed courses are
                // recalculated and the count is reported, e.g. "on 3 courses."
                if (coursesAffected.Count == 0)
                    Application.ShowError("This control is not used on any courses.");
                else
                    Recalculator.RecalcCheckCourses(Application, coursesAffected.ToArray(), () => Application.ShowMessage("Updated control to be optional/mandatory on " + coursesAffected.Count + " courses."));
            });
        }
    }
}
