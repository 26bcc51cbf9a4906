/*
 * Edits one control master: its published code, a description, an optional short description and a
 * variable list of station rows, each a mode with an optional electronic code. Station rows are
 * never deleted; removing or clearing one hides and blanks it, and later additions reuse such
 * rows. Callers fill the fields with ShowControlMaster, check them with Validate, collect
 * confirmation questions with SaveQuestions and write them back with UpdateControlMaster, while
 * ControlMasterChanged grades the edits against a stored control master. Leaving the published
 * code field after changing its value runs the optional callback given to the constructor.
 */
using System;
using System.Collections.Generic;

using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using ControlMasterConfig = GaldaVio.SiTimingBase.ControlMasterConfig;

namespace GaldaVio.SiTiming
{
    public class ControlMasterBasicDetailsControl : IControl
    {
        /// <summary>
        /// Callback run when the user leaves the published code field with a value different from
        /// the one it had on entry.
        /// </summary>
        public delegate void ChangePublishedCode();

        private View<SiTiming> view;
        private ChangePublishedCode changePublishedCode;
        /// <summary>
        /// Value of the published code when the field gained focus, so the exit handler can tell
        /// whether it was edited.
        /// </summary>
        private string publishedCodeOnEnter;
        /// <summary>
        /// Set while the callback runs, so an exit from the field raised during that call does not
        /// start a second, nested call.
        /// </summary>
        private bool callingChangePublishedCode = false;
        private TextBoxText publishedCode;
        private TextBoxText description;
        private TextBoxText shortDescription;
        private LayoutPanel stationsPanel;
        /// <summary>
        /// Grows but never shrinks; inactive rows stay here hidden and are reused by AddStation,
        /// ClearStationRows and ShowControlMaster.
        /// </summary>
        private List<StationRow> stationRows;
        private Button addStation;

        /// <summary>
        /// The callback may be null, in which case edits to the published code trigger nothing.
        /// </summary>
        public ControlMasterBasicDetailsControl(View<SiTiming> view, ChangePublishedCode changePublishedCode = null)
        {
            this.view = view;
            this.changePublishedCode = changePublishedCode;

            publishedCode = new TextBoxText(view);
            publishedCode.Label = "Published Code";
            publishedCode.Length = 3;
            publishedCode.EntryDelegate = EnterPublishedCode;
            publishedCode.ExitDelegate = ExitPublishedCode;
            description = new TextBoxText(view);
            description.Label = "Description";
            description.Length = 50;
            description.Required = false;
            shortDescription = new TextBoxText(view);
            shortDescription.Label = "Short Description";
            shortDescription.Length = 20;
            shortDescription.Required = false;
            stationsPanel = new LayoutPanel(view, false);
            stationRows = new List<StationRow>();
            addStation = new Button(view);
            addStation.Text = "Add Station";
            addStation.SetImage("Plus.gif");
            addStation.ClickDelegate = AddStation;
        }

        private void EnterPublishedCode(TextBox textBox)
        {
            publishedCodeOnEnter = publishedCode.Value;
        }
        
        private void ExitPublishedCode(TextBox textBox)
        {
            // Example: entering with "101", typing "102" and leaving calls the callback once;
            // leaving with "101" unchanged calls nothing.
            if ((publishedCode.Value != publishedCodeOnEnter) && (changePublishedCode != null) && !callingChangePublishedCode)
            {
                callingChangePublishedCode = true;
                changePublishedCode();
                callingChangePublishedCode = false;
            }
        }

        /// <summary>
        /// Picks the first inactive row that comes after the last active row, because any active
        /// row resets the choice, so gaps between active rows are not filled. Example: rows
        /// [active, inactive, active, inactive, inactive] pick row 3; rows that are all active, or
        /// no rows, get a new row appended to the panel.
        /// </summary>
        private void AddStation()
        {
            StationRow stationRowToUse = null;
            foreach (StationRow stationRow in stationRows)
            {
                if (stationRow.Active)
                {
                    stationRowToUse = null;
                }
                else if (stationRowToUse == null)
                {
                    stationRowToUse = stationRow;
                }
            }
            if (stationRowToUse == null)
            {
                stationRowToUse = new StationRow(stationsPanel);
                stationRows.Add(stationRowToUse);
            }
            stationRowToUse.Active = true;
        }

        /// <summary>
        /// Reads the cached Event, so one must be in the view's cache; the short description is
        /// shown only if the event's naming model allows it, which also decides whether
        /// ControlMasterChanged compares it.
        /// </summary>
        public void Configure()
        {
            Event theEvent = view.DataTableCacheGet<Event>();

            shortDescription.Visible = theEvent.ControlNamingModel.AllowShortDescription;
        }

        /// <summary>
        /// Leaves exactly one active, blank row at index 0, creating it if the list is empty; every
        /// other row is hidden and blanked.
        /// </summary>
        public void ClearStationRows()
        {
            if (stationRows.Count == 0)
            {
                stationRows.Add(new StationRow(stationsPanel));
            }
            for (int index = 0; index < stationRows.Count; index++)
            {
                stationRows[index].Active = index == 0;
                stationRows[index].Value = null;
            }
        }

        /// <summary>
        /// Rows are added only when the station count exceeds the existing rows. Example: with 3
        /// rows and 1 station, row 0 is filled and active, rows 1 and 2 are blanked and hidden. The
        /// stations array must not be null.
        /// </summary>
        public void ShowControlMaster(string publishedCode, string description, string shortDescription, ControlMasterConfig.Station[] stations)
        {
            this.publishedCode.Value = publishedCode;
            this.description.Value = description;
            this.shortDescription.Value = shortDescription;
            for (int stationIndex = 0; stationIndex < stations.Length; stationIndex++)
            {
                if (stationIndex == stationRows.Count)
                {
                    stationRows.Add(new StationRow(stationsPanel));
                }
                stationRows[stationIndex].Value = stations[stationIndex];
                stationRows[stationIndex].Active = true;
            }
            for (int stationIndex = stations.Length; stationIndex < stationRows.Count; stationIndex++)
            {
                stationRows[stationIndex].Value = null;
                stationRows[stationIndex].Active = false;
            }
        }

        /// <summary>
        /// The published code error is worked out by the caller and only displayed here; an empty
        /// or null string means no error. Every active row is checked, even after a failure, so all
        /// errors show at once.
        /// </summary>
        public bool Validate(string publishedCodeValidationError)
        {
            bool result = true;
            if (!String.IsNullOrEmpty(publishedCodeValidationError))
            {
                publishedCode.ValidationError = publishedCodeValidationError;
                result = false;
            }
            // Mode/code pairs of earlier active rows; each row is checked against these, so a
            // duplicate is flagged on the later of the two rows. Rows with no mode selected add
            // nothing.
            List<StationConfigCourse> sccSoFar = new List<StationConfigCourse>();
            foreach (StationRow stationRow in stationRows)
            {
                if (stationRow.Active)
                {
                    if (!stationRow.Validate(sccSoFar.ToArray()))
                    {
                        result = false;
                    }
                    if (stationRow.Value != null)
                    {
                        sccSoFar.Add(ControlMaster.StationConfigToStationConfigCourse(stationRow.Value));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns warnings for the caller to confirm before saving, or an empty array when there
        /// are none; it blocks nothing itself.
        /// </summary>
        public MultipleQuestion[] SaveQuestions(bool warnForChanges)
        {
            List<MultipleQuestion> multipleQuestions = new List<MultipleQuestion>();
            Event theEvent = view.DataTableCacheGet<Event>();
            ControlMasterConfig.Station[] stationsConfig = StationsConfig;
            foreach (ControlMasterConfig.Station stationConfig in stationsConfig)
            {
                // Any setting other than No counts as using non download data, and then every
                // station without a code gets its own question.
                if (theEvent.UseNonDownloadData != UseNonDownloadData.No)
                {
                    if (stationConfig.ElectronicCode == null)
                    {
                        multipleQuestions.Add(new MultipleQuestion("It is strongly advised to enter a code when using non download data.\r\n\r\nDo you want to continue anyway?", true));
                    }
                }
                // Only codes above 255 are checked, and only when the event allows SI-Card 5
                // cards.
                if (theEvent.CardTypesAllowed.HasFlag(CardType.SiCard5))
                {
                    if (stationConfig.ElectronicCode != null)
                    {
                        if (stationConfig.ElectronicCode > 255)
                        {
                            // Example: code 300 gives 44, and the question is added unless some
                            // station, possibly this one, has code 44. Row input caps codes at
                            // 511, so the result lies from 0 to 255.
                            int extraStationId = (int)stationConfig.ElectronicCode - 256;
                            bool found = false;
                            foreach (ControlMasterConfig.Station otherStationConfig in stationsConfig)
                            {
                                if (otherStationConfig.ElectronicCode != null)
                                {
                                    if (otherStationConfig.ElectronicCode == extraStationId)
                                    {
                                        found = true;
                                        break;
                                    }
                                }
                            }
                            if (!found)
                            {
                                multipleQuestions.Add(new MultipleQuestion($"SI-Card 5s and control code > 255 will not work. You should set-up alternative code of " + extraStationId + ".\r\n\r\nSave without added " + extraStationId +"? (see help for more info)", true));
                            }
                        }
                    }
                }
            }
            if (warnForChanges)
            {
                // The stored control master is looked up by the code now in the field; if the code
                // was changed to one with no match, no change question is added.
                ControlMaster controlMaster = view.DataTableCacheGet<Event>().GetControlMasterByPublishedCode(publishedCode.Value);
                if ((controlMaster != null) && (ControlMasterChanged(controlMaster) != ChangeType.None))
                {
                    multipleQuestions.Add(new MultipleQuestion("You have changed some of the values for Control Master " + controlMaster.PublishedCode + ". Continue?", true));
                }
            }
            return multipleQuestions.ToArray();
        }

        public void UpdateControlMaster(ControlMaster controlMaster)
        {
            controlMaster.PublishedCode = publishedCode.Value;
            controlMaster.Description = description.Value;
            controlMaster.ShortDescription = shortDescription.Value;
            controlMaster.StationsConfig = StationsConfig;
        }

        public string PublishedCode
        {
            get { return publishedCode.Value; }
        }
 
        /// <summary>
        /// Built fresh on each read from the active rows with a selected mode, in row order; hidden
        /// or mode-less rows are left out.
        /// </summary>
        public ControlMasterConfig.Station[] StationsConfig
        {
            get
            {
                List<ControlMasterConfig.Station> configs = new List<ControlMasterConfig.Station>();
                foreach (StationRow stationRow in stationRows)
                {
                    if (stationRow.Active)
                    {
                        ControlMasterConfig.Station stationConfig = stationRow.Value;
                        if (stationConfig != null)
                        {
                            configs.Add(stationConfig);
                        }
                    }
                }
                return configs.ToArray();
            }
        }

        /// <summary>
        /// RecalcWithTimes outranks Recalc; ControlMasterChanged returns only the highest that
        /// applies.
        /// </summary>
        public enum ChangeType
        {
            None,
            Recalc,
            RecalcWithTimes
        }

        /// <summary>
        /// Compares the edited values with the stored control master. Description, visible short
        /// description and the ordered station list decide Recalc; a separate order-free comparison
        /// of just the Sprinter and Sprinter312 stations decides RecalcWithTimes. Example: adding a
        /// Control station gives Recalc, changing a Sprinter station's code gives RecalcWithTimes.
        /// </summary>
        public ChangeType ControlMasterChanged(ControlMaster controlMaster)
        {
            bool recalc = false;
            if (description.Value != controlMaster.Description)
            {
                recalc = true;
            }
            // A hidden short description is ignored, so a stale stored value does not count as a
            // change.
            if ((shortDescription.Visible) && (shortDescription.Value != controlMaster.ShortDescription))
            {
                recalc = true;
            }
            ControlMasterConfig.Station[] csCurrent = controlMaster.StationsConfig;
            ControlMasterConfig.Station[] csNew = StationsConfig;
            // Stations are compared position by position, so the same stations in a new order
            // still give Recalc.
            if (csNew.Length != csCurrent.Length)
            {
                recalc = true;
            }
            else
            {
                for (int i = 0; i < csNew.Length; i++)
                {
                    if (ControlMaster.StationConfigToStationConfigCourse(csCurrent[i]) != ControlMaster.StationConfigToStationConfigCourse(csNew[i]))
                    {
                        recalc = true;
                        break;
                    }
                }
            }

            // New sprinter stations, in the same converted form as the stored SprinterStations for
            // comparison.
            List<StationConfigCourse> sccAfter = new List<StationConfigCourse>();
            foreach (ControlMasterConfig.Station station in csNew)
            {
                if (station.StationMode != null)
                {
                    StationMode sm = (StationMode)station.StationMode;
                    if ((sm == StationMode.Sprinter) || (sm == StationMode.Sprinter312))
                    {
                        sccAfter.Add(ControlMaster.StationConfigToStationConfigCourse(station));
                    }
                }
            }
            bool timeChanged = false;
            StationConfigCourse[] stationConfigCourses = controlMaster.SprinterStations;
            // Equal counts plus every stored sprinter station present in the new list means no
            // time change, whatever the order.
            if (stationConfigCourses.Length != sccAfter.Count)
            {
                timeChanged = true;
            }
            else
            {
                foreach (StationConfigCourse scc in stationConfigCourses)
                {
                    if (!sccAfter.Contains(scc))
                    {
                        timeChanged = true;
                        break;
                    }
                }
            }

            if (timeChanged)
            {
                return ChangeType.RecalcWithTimes;
            }
            if (recalc)
            {
                return ChangeType.Recalc;
            }
            return ChangeType.None;
        }

        /// <summary>
        /// Reaches only rows that exist at the time it is set.
        /// </summary>
        public bool Enabled
        {
            set
            {
                publishedCode.Enabled = value;
                description.Enabled = value;
                shortDescription.Enabled = value;
                foreach (StationRow stationRow in stationRows)
                {
                    stationRow.Enabled = value;
                }
                addStation.Enabled = value;
            }
        }

        /// <summary>
        /// Also sets the short description field, overwriting the visibility chosen by Configure,
        /// and is passed down to every existing row.
        /// </summary>
        public bool Visible
        {
            set
            {
                publishedCode.Visible = value;
                description.Visible = value;
                shortDescription.Visible = value;
                foreach (StationRow stationRow in stationRows)
                {
                    stationRow.Visible = value;
                }
                addStation.Visible = value;
            }
        }

        /// <summary>
        /// One station line: a mode drop-down, an optional code box and a remove button inside its
        /// own panel. A new row starts inactive, and its controls are arranged only once Active or
        /// Visible is set.
        /// </summary>
        private class StationRow : IControl
        {
            /// <summary>
            /// Visibility asked for from outside, kept apart from active so a hidden row is not
            /// shown when activated, and the reverse.
            /// </summary>
            private bool visible = true;
            private bool active;
            private DropDownList<StationMode> stationMode;
            private TextBoxInteger electronicCode;
            private Button removeStation;

            public StationRow(LayoutBase layoutBase)
            {
                LayoutPanel dataRow = new LayoutPanel(layoutBase, true);
                stationMode = new DropDownList<StationMode>(dataRow);
                stationMode.Label = "Mode/Code";
                stationMode.BlankMode = DropDownListBlankMode.PickFirstOnClear;
                stationMode.SetDataDirect(StationModeConstants.StandardOrder);
                electronicCode = new TextBoxInteger(dataRow);
                electronicCode.SetMinValue(0);
                // Codes from 0 to 511; SaveQuestions warns about codes above 255 for SI-Card 5
                // events.
                electronicCode.SetMaxValue(511);
                electronicCode.Required = false;
                removeStation = new Button(dataRow);
                removeStation.Text = "Remove Station";
                removeStation.SetImage("Minus.gif");
                removeStation.ClickDelegate = RemoveStation;
            }

            /// <summary>
            /// Hides and blanks the row but keeps it in the owner's list, so AddStation can reuse
            /// it.
            /// </summary>
            private void RemoveStation()
            {
                Active = false;
                Value = null;
            }

            public bool Active
            {
                get { return active; }
                set
                {
                    active = value;
                    ConfigureControls();
                }
            }

            /// <summary>
            /// Controls show only when the row is both visible and active, and a mode is required
            /// only on active rows, so hidden rows never block validation.
            /// </summary>
            private void ConfigureControls()
            {
                stationMode.Visible = visible && Active;
                stationMode.Required = Active;
                electronicCode.Visible = visible && Active;
                removeStation.Visible = visible && Active;
            }

            /// <summary>
            /// Called only for active rows, so Value is not null when a mode is selected. A Control
            /// without a code fails, and the duplicate check is then skipped; rows with no mode
            /// always pass here.
            /// </summary>
            public bool Validate(StationConfigCourse[] sccSoFar)
            {
                bool result = true;
                if (stationMode.ValueSelected)
                {
                    if ((stationMode.Value == StationMode.Control) && (electronicCode.Value == null))
                    {
                        electronicCode.ValidationError = "You must enter a code for controls.";
                        result = false;
                    }
                    else if (sccSoFar.Length > 0)
                    {
                        // Equality is decided by StationConfigCourse, so two rows with the same
                        // mode and code count as duplicates.
                        if (new List<StationConfigCourse>(sccSoFar).Contains(ControlMaster.StationConfigToStationConfigCourse(Value)))
                        {
                            electronicCode.ValidationError = "This is a duplicate mode/code.";
                            result = false;
                        }
                    }
                }
                return result;
            }

            public ControlMasterConfig.Station Value
            {
                // Null when the row is inactive or no mode is chosen; otherwise a new Station each
                // time, whose code may be null.
                get
                {
                    ControlMasterConfig.Station result = null;
                    if ((Active) && (stationMode.ValueSelected))
                    {
                        result = new ControlMasterConfig.Station();
                        result.StationMode = stationMode.Value;
                        result.ElectronicCode = electronicCode.Value;
                    }
                    return result;
                }
                set
                {
                    // Null clears both fields; a station with no mode clears the drop-down but
                    // still sets the code.
                    if ((value != null) && (value.StationMode != null))
                    {
                        stationMode.Value = (StationMode)value.StationMode;
                    }
                    else
                    {
                        stationMode.Clear();
                    }
                    if (value != null)
                    {
                        electronicCode.Value = value.ElectronicCode;
                    }
                    else
                    {
                        electronicCode.Clear();
                    }
                }
            }

            public bool Enabled
            {
                set
                {
                    stationMode.Enabled = value;
                    electronicCode.Enabled = value;
                    removeStation.Enabled = value;
                }
            }

            public bool Visible
            {
                set
                {
                    visible = value;
                    ConfigureControls();
                }
            }


        }
    }
}
