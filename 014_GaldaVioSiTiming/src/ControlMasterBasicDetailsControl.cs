/*
 * Edits the basic details of a control master: published code, description, optional short
 * description and a growable list of station rows. Each row holds a mode drop-down, an electronic
 * code box and a remove button. Rows are only ever added to the list; removing or clearing marks
 * them inactive and blank, and adding reuses an inactive row after the last active one before
 * creating a new row. StationsConfig gathers the values of active rows that have a mode selected,
 * and it feeds validation, save warnings and UpdateControlMaster. An optional callback runs when
 * the published code box is left with a changed value.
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
    public class ControlMasterBasicDetailsControl<T> : IControl where T : DataTableCacheGetEvent
    {
        /// <summary>
        /// Called with no arguments after the published code box is left holding a value different
        /// from the one it had on entry.
        /// </summary>
        public delegate void ChangePublishedCode();

        private View<SiTiming, SiTimingDatabase, T> view;

        private ChangePublishedCode changePublishedCode;
        private string publishedCodeOnEnter;
        /// <summary>
        /// Guards against re-entry: if the callback leads to the box being left again, the callback
        /// is not run a second time.
        /// </summary>
        private bool callingChangePublishedCode;

        private TextBoxText publishedCode;
        private TextBoxText description;
        private TextBoxText shortDescription;
        private LayoutPanel stationsPanel;
        private List<StationRow> stationRows;
        private Button addStation;
        /// <summary>
        /// Remembered so that rows appended later by ShowControlMaster take the current enabled
        /// state.
        /// </summary>
        private bool enabled = true;

        // CONSTRUCTOR

        public ControlMasterBasicDetailsControl(View<SiTiming, SiTimingDatabase, T> view, ChangePublishedCode changePublishedCode = null)
        {
            this.view = view;

            this.changePublishedCode = changePublishedCode;

            publishedCode = new TextBoxText(view);
            publishedCode.Label = "Published Code";
            // At most 3 characters. SaveQuestions uses this value to look up an existing control
            // master.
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

        // EVENTS

        private void EnterPublishedCode(TextBox textBox)
        {
            publishedCodeOnEnter = publishedCode.Value;
        }

        private void ExitPublishedCode(TextBox textBox)
        {
            if (publishedCode.Value != publishedCodeOnEnter && changePublishedCode != null && !callingChangePublishedCode)
            {
                callingChangePublishedCode = true;
                changePublishedCode();
                callingChangePublishedCode = false;
            }
        }

        /// <summary>
        /// Reuses the first inactive row that comes after the last active one, and appends a new
        /// row if none does. Example: for rows [active, inactive, active, inactive, inactive], the
        /// third row resets the candidate, so the fourth row is reused. Inactive gaps before an
        /// active row are skipped, which keeps the new row after every active one.
        /// </summary>
        private void AddStation()
        {
            StationRow newStationRow = null;
            foreach (StationRow row in stationRows)
            {
                if (row.Active)
                {
                    newStationRow = null; // reset as if this row is active then the row we are looking for must be later, so reset row
                }
                else if (newStationRow == null)
                {
                    newStationRow = row; // this row is first inactive
                }
            }
            if (newStationRow == null)
            {
                newStationRow = new StationRow(stationsPanel);
                stationRows.Add(newStationRow);
            }
            newStationRow.Active = true;
        }

        // CONFIGURE

        public void Configure()
        {
            Event eventt = view.DataTableCacheGet.Event;
            // The short description box is shown only when the event's control naming model allows
            // it. SaveQuestions checks this visibility before comparing the short description.
            shortDescription.Visible = eventt.ControlNamingModel.AllowShortDescription;
        }

        // PUBLIC

        public void ClearStationRows()
        {
            // Leaves exactly one active, blank row: a row is created if there are none, and every
            // other row is deactivated but kept.
            if (stationRows.Count == 0)
            {
                stationRows.Add(new StationRow(stationsPanel));
            }
            for (int i = 0; i < stationRows.Count; i++)
            {
                stationRows[i].Active = (i == 0);
                stationRows[i].Value = null;
            }
        }

        public void ShowControlMaster(string publishedCode, string description, string shortDescription, ControlMasterConfig.Station[] stations)
        {
            this.publishedCode.Value = publishedCode;
            this.description.Value = description;
            this.shortDescription.Value = shortDescription;

            // Rows are reused by index. Because i grows by one each pass, the check appends
            // exactly one row whenever the stations outnumber the rows. Example: with 2 rows and 3
            // stations, a third row is added. Rows beyond stations.Length are blanked and
            // deactivated by the next loop.
            for (int i = 0; i < stations.Length; i++)
            {
                if (i == stationRows.Count)
                {
                    stationRows.Add(new StationRow(stationsPanel));
                    stationRows[i].Enabled = enabled;
                }
                stationRows[i].Value = stations[i];
                stationRows[i].Active = true;
            }
            for (int i = stations.Length; i < stationRows.Count; i++)
            {
                stationRows[i].Value = null;
                stationRows[i].Active = false;
            }
        }

        public bool Validate(string publishedCodeValidationError)
        {
            bool valid = true;

            // The supplied error is set on the published code box only when it is non-empty.
            if (!string.IsNullOrEmpty(publishedCodeValidationError))
            {
                publishedCode.ValidationError = publishedCodeValidationError;
            }

            // Each active row is checked against the mode/code pairs of the rows before it, so
            // only the later of two duplicates is flagged. A row joins the list after its own
            // check, and only when it has a mode selected.
            List<StationConfigCourse> sccAdded = new List<StationConfigCourse>();
            foreach (StationRow stationRow in stationRows)
            {
                if (stationRow.Active)
                {
                    if (!stationRow.Validate(sccAdded.ToArray()))
                    {
                        valid = false;
                    }
                    ControlMasterConfig.Station station = stationRow.Value;
                    if (station != null)
                    {
                        sccAdded.Add(ControlMaster.StationConfigToStationConfigCourse(station));
                    }
                }
            }

            return valid;
        }

        public MultipleQuestion[] SaveQuestions(bool warnForChanges)
        {
            List<MultipleQuestion> questions = new List<MultipleQuestion>();

            Event eventt = view.DataTableCacheGet.Event;
            ControlMasterConfig.Station[] stationConfigs = StationsConfig;

            foreach (ControlMasterConfig.Station station in stationConfigs)
            {
                // Adds one question per station that has no code when the event uses non-download
                // data, so three such stations give three questions.
                if (eventt.UseNonDownloadData != UseNonDownloadData.No && station.ElectronicCode == null)
                {
                    questions.Add(new MultipleQuestion("It is strongly advised to enter a code when using non download data.\r\n\r\nDo you want to continue anyway?", true));
                }
                // For events allowing SI-Card 5, codes from 256 up are checked for another station
                // holding the code minus 256. Example: code 300 looks for 44. If no station has
                // 44, a question about saving without 44 is added.
                if (eventt.CardTypesAllowed.HasFlag(CardType.SiCard5) && station.ElectronicCode.HasValue && station.ElectronicCode >= 256)
                {
                    int added256 = station.ElectronicCode.Value - 256;
                    bool found = false;
                    foreach (ControlMasterConfig.Station s in stationConfigs)
                    {
                        if (s.ElectronicCode.HasValue && s.ElectronicCode == added256)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found) // not got added256 anywhere else so false positive, ask if shouldn't be added
                    {
                        questions.Add(new MultipleQuestion("SI-Card 5s and control code > 255 will not work. You should set-up alternative code of " + added256 + ".\r\n\r\nSave without added " + added256 + "? (see help for more info)", true));
                    }
                }
            }

            // When an existing control master has the entered published code, these differences
            // together add a single question: description, visible short description, station
            // count, or any station's mode/code.
            if (warnForChanges)
            {
                ControlMaster controlMaster = view.DataTableCacheGet.Event.GetControlMasterByPublishedCode(publishedCode.Value);
                if (controlMaster != null)
                {
                    bool warn = false;
                    if (description.Value != controlMaster.Description)
                    {
                        warn = true;
                    }
                    if (shortDescription.Visible && shortDescription.Value != controlMaster.ShortDescription)
                    {
                        warn = true;
                    }
                    ControlMasterConfig.Station[] oldStationConfigs = controlMaster.StationsConfig;
                    ControlMasterConfig.Station[] newStationConfigs = StationsConfig;
                    if (oldStationConfigs.Length != newStationConfigs.Length)
                    {
                        warn = true;
                    }
                    else
                    {
                        for (int i = 0; i < newStationConfigs.Length; i++)
                        {
                            // Stations are compared pairwise by index after each is converted with
                            // StationConfigToStationConfigCourse.
                            if (ControlMaster.StationConfigToStationConfigCourse(oldStationConfigs[i]) != ControlMaster.StationConfigToStationConfigCourse(newStationConfigs[i]))
                            {
                                warn = true;
                                break;
                            }
                        }
                    }
                    if (warn)
                    {
                        questions.Add(new MultipleQuestion("You have changed some of the values for Control Master " + controlMaster.PublishedCode + ". Continue?", true));
                    }
                }
            }
            return questions.ToArray();
        }

        /// <summary>
        /// Overwrites all four fields of the given control master. Active rows with no mode
        /// selected are left out of the station list.
        /// </summary>
        public void UpdateControlMaster(ControlMaster controlMaster)
        {
            controlMaster.PublishedCode = publishedCode.Value;
            controlMaster.Description = description.Value;
            controlMaster.ShortDescription = shortDescription.Value;
            controlMaster.StationsConfig = StationsConfig;
        }

        public string PublishedCode
        {
            get
            {
                return publishedCode.Value;
            }
        }

        /// <summary>
        /// Value returns null for inactive rows and rows without a mode, so such rows are dropped
        /// and the array can be empty.
        /// </summary>
        public ControlMasterConfig.Station[] StationsConfig
        {
            get
            {
                List<ControlMasterConfig.Station> stations = new List<ControlMasterConfig.Station>();
                foreach (StationRow stationRow in stationRows)
                {
                    if (stationRow.Active)
                    {
                        ControlMasterConfig.Station station = stationRow.Value;
                        if (station != null)
                        {
                            stations.Add(station);
                        }
                    }
                }
                return stations.ToArray();
            }
        }

        public bool Enabled
        {
            set
            {
                enabled = value;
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
        /// Setting this also overrides the short description visibility chosen by Configure until
        /// Configure runs again.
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
        /// One station line in its own panel. It is shown only when both the outer Visible value
        /// and Active are true, so an inactive row stays hidden even while the control is visible.
        /// </summary>
        private class StationRow : IControl
        {
            private DropDownList<StationMode> stationMode;
            private TextBoxInteger electronicCode;
            private Button removeStation;

            private bool active;
            private bool visible = true;

            // CONSTRUCTOR

            public StationRow(LayoutBase layoutBase)
            {
                LayoutPanel lp = new LayoutPanel(layoutBase, true);

                stationMode = new DropDownList<StationMode>(lp);
                stationMode.Label = "Mode/Code";
                stationMode.BlankMode = DropDownListBlankMode.AddBlankOption;
                stationMode.SetDataDirect(StationModeConstants.StandardOrder);

                electronicCode = new TextBoxInteger(lp);
                electronicCode.SetMinValue(0);
                // Codes are limited to 0 to 511. Values from 256 up feed the SI-Card 5 check in
                // SaveQuestions.
                electronicCode.SetMaxValue(511);
                electronicCode.Required = false;

                removeStation = new Button(lp);
                removeStation.Text = "Remove Station";
                removeStation.SetImage("Minus.gif");
                removeStation.ClickDelegate = RemoveStation;
            }

            // IControl Interface STUFF

            public bool Visible
            {
                set
                {
                    visible = value;
                    ConfigureControls();
                }
            }

            // EVENT

            private void RemoveStation()
            {
                // The row is hidden and blanked but stays in the list, so AddStation can reuse it.
                this.Active = false;
                this.Value = null;
            }

            // PUBLIC

            public bool Active
            {
                get
                {
                    return active;
                }
                set
                {
                    active = value;
                    ConfigureControls();
                }
            }

            private void ConfigureControls()
            {
                stationMode.Visible = (visible && this.Active);
                // The mode is required only while the row is in use.
                stationMode.Required = this.Active;

                electronicCode.Visible = visible && this.Active;
                removeStation.Visible = visible && this.Active;
            }

            public bool Validate(StationConfigCourse[] sccSoFar)
            {
                bool valid = true;

                // Rows with no mode selected pass. The Control mode needs a code; otherwise the
                // mode/code pair must not match an earlier row.
                if (stationMode.ValueSelected)
                {
                    if (stationMode.Value == StationMode.Control && !electronicCode.Value.HasValue)
                    {
                        electronicCode.ValidationError = "You must enter a code for controls.";
                        valid = false;
                    }
                    else
                    {
                        if (sccSoFar.Length > 0)
                        {
                            // check if this is a duplicate entry by stuffing the stationConfigs into a list and compare
                            List<StationConfigCourse> list = new List<StationConfigCourse>(sccSoFar);
                            if (list.Contains(ControlMaster.StationConfigToStationConfigCourse(this.Value)))
                            {
                                electronicCode.ValidationError = "This is a duplicate mode/code.";
                                valid = false;
                            }
                        }
                    }
                }

                return valid;
            }

            /// <summary>
            /// The getter gives null for inactive rows and for rows with no mode. The setter clears
            /// both boxes on null. For a station with no mode, it clears the mode but still sets
            /// the code.
            /// </summary>
            public ControlMasterConfig.Station Value
            {
                get
                {
                    ControlMasterConfig.Station station = null;
                    if (Active && stationMode.ValueSelected)
                    {
                        station = new ControlMasterConfig.Station();
                        station.StationMode = stationMode.Value;
                        station.ElectronicCode = electronicCode.Value;
                    }
                    return station;
                }
                set
                {
                    if (value != null && value.StationMode != null)
                    {
                        stationMode.Value = value.StationMode.Value;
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
        }
    }
}
