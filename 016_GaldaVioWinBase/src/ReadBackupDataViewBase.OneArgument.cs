/*
 * Reads the punch backup from a station's memory over a master station, either directly or through
 * a slave. It lists the punches in a grid and lets the user save or discard them. After a read, it
 * looks for where the last day appears to start and suggests that punch as the first one to save.
 * The user can choose a different starting punch by drilling down in the grid. The punches field
 * is non-null only while a read is unsaved, and that state blocks closing the view without a
 * prompt, and blocks another read, until Save or DiscardPunches clears it. RedrawPunches shows or
 * hides the controls from this shared state.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.Constants;

namespace GaldaVio.WinBase
{
    public abstract class ReadBackupDataViewBase<T> : SerialPortReaderView<T>
        where T : WinApplication
    {
        private bool slave;
        private ConfigBase stationConfig;
        /// <summary>
        /// Null when nothing is pending. Non-null holds a read that has not been saved yet.
        /// </summary>
        private PunchData[] punches;
        /// <summary>
        /// The first punch to save, where this punch and every later one are kept. Null means all
        /// punches are saved.
        /// </summary>
        private PunchData punchFrom;
        private Button save;
        private Button discard;
        private TextBoxText station;
        private Grid<PunchData> grid;

        public ReadBackupDataViewBase(T application, View parentView, bool slave)
            : base(application, parentView, true, false, false, slave ? SlaveDetails : null, null)
        {
            this.slave = slave;
        }

        protected override void DelayedBuild()
        {
            base.DelayedBuild();

            LayoutPanel layoutPanel = new LayoutPanel(this, true);
            save = new Button(layoutPanel);
            save.Text = "Save Punches";
            save.SetImage("Save.gif");
            save.ClickDelegate = Save;
            discard = new Button(layoutPanel);
            discard.Text = "Discard Punches";
            discard.ClickDelegate = DiscardPunches;
            station = new TextBoxText(this);
            station.Label = "Station";
            station.Enabled = false;
            station.Required = false;
            grid = new Grid<PunchData>(this, 3);
            grid.DrillDownDelegate = SelectPunchFrom;
            grid.setColumnWidths(new int[] { 60, 150, 70 });
            grid.SetTitles(new string[] { "No.", "Date/Day/Time", "SI-Card" });
        }

        protected bool Slave
        {
            get { return slave; }
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            // Each opening starts with no pending punches and no station shown.
            DiscardPunches();
        }

        override protected internal string CloseViewQuestion
        {
            get
            {
                // Pending punches replace the base close question with a warning that they will be
                // discarded.
                if (punches == null)
                {
                    return base.CloseViewQuestion;
                }
                return "There are punches that have been read but not saved. Discard?";
            }
        }

        private void SelectPunchFrom(PunchData punch)
        {
            // Choosing a grid row makes that punch the start of the saved range, and the grid is
            // redrawn to show the new range.
            this.punchFrom = punch;
            RedrawPunches();
        }

        protected override HardwareIncorrect CheckMasterCorrect(ConfigBase masterConfig)
        {
            StationConfigBase stationConfig = masterConfig as StationConfigBase;
            if (stationConfig != null)
            {
                // A slave is accepted unless the master is a BS11Config. Its course check happens
                // later in SlaveFunction against the slave's own config.
                if (slave)
                {
                    if (stationConfig is BS11Config)
                    {
                        return new HardwareIncorrect("Cannot read slave with BS11.", null);
                    }
                    return null;
                }
                else
                {
                    string downloadConfigCheck = CheckStationConfigCourse(
                        stationConfig,
                        GetAllowedStationConfig());
                    if (!string.IsNullOrEmpty(downloadConfigCheck))
                    {
                        return new HardwareIncorrect(downloadConfigCheck, null);
                    }
                    return null;
                }
            }

            // Any config that is not a StationConfigBase is rejected. A dongle gets its own
            // message, and any other type is named in the message.
            if (masterConfig is DongleConfig)
            {
                return new HardwareIncorrect("Cannot read backup of SRR Dongle.", null);
            }

            return new HardwareIncorrect("Unknown config class: " + masterConfig.GetType(), null);
        }

        protected override bool ExtraValidation()
        {
            bool success = base.ExtraValidation();

            // Reading again while punches are pending would overwrite them, so validation fails
            // until they are saved or discarded.
            if (punches != null)
            {
                grid.ValidationError = "You must save or discard these unsaved punches before reading again.";
                success = false;
            }

            return success;
        }

        private void DiscardPunches()
        {
            stationConfig = null;
            punches = null;
            RedrawPunches();
        }

        protected override void PortOpened(ConfigBase masterConfig)
        {
            if (!slave)
            {
                this.stationConfig = masterConfig;

                // The redraw happens before the read, so the station field appears while the data
                // is still arriving.
                RedrawPunches();

                Reader.ReadPunchDataBackup();
            }
        }

        protected override void CheckForData()
        {
            // This local variable hides the field. An empty read leaves the field unchanged.
            PunchData[] punches = Reader.GetBackupPunchData();
            if (punches != null)
            {
                if (punches.Length == 0)
                {
                    Application.ShowMessage("Station memory empty.");
                }
                else
                {
                    this.punches = punches;
                    // The suggestion is recalculated from scratch for each new read.
                    this.punchFrom = null;
                    PunchDateTime lastPdt = null;
                    foreach (PunchData punchData in punches)
                    {
                        if (punchData.PunchDateTime != null)
                        {
                            // Each punch is compared with the last punch that had a date and time.
                            // Punches without one are skipped and do not reset the comparison.
                            if (lastPdt != null)
                            {
                                // When Date is set, only the date is compared. Day and time of day
                                // are checked only for punches without a Date.
                                if (punchData.PunchDateTime.Date.HasValue)
                                {
                                    // Date is broken out properly - use that if it's different
                                    if (punchData.PunchDateTime.Date != lastPdt.Date)
                                    {
                                        punchFrom = punchData;
                                    }
                                }
                                else if (punchData.PunchDateTime.Day != lastPdt.Day)
                                {
                                    punchFrom = punchData;
                                }
                                else if (punchData.PunchDateTime.TimeOfDay < lastPdt.TimeOfDay)
                                {
                                    punchFrom = punchData;
                                }
                            }
                            // punchFrom is overwritten at each boundary found, so it ends at the
                            // start of the last day.
                            lastPdt = punchData.PunchDateTime;
                        }
                    }
                    RedrawPunches();

                    if (this.punchFrom != null)
                    {
                        Application.ShowMessage("There appears to be data from more than one day in this station. The punch at the start of what appears to be the last day has been suggested for you.");
                    }
                }
                // Every completed read ends the session, whether or not punches were found.
                if (slave)
                {
                    SlaveFunctionFinish();
                }
                else
                {
                    ClosePorts();
                }
            }
        }

        private void RedrawPunches()
        {
            // Every control is shown or hidden from the current state, so this can be called after
            // any change.
            this.station.Visible = this.stationConfig != null;
            this.grid.Visible = this.punches != null;
            this.save.Visible = this.punches != null;
            this.discard.Visible = this.punches != null;

            if (this.stationConfig != null && this.stationConfig is StationConfigBase)
            {
                this.station.Value = ((StationConfigBase)this.stationConfig).ToStationConfigCourse().ToString(true, true);
            }

            List<Grid<PunchData>.GridRow> rows = new List<Grid<PunchData>.GridRow>();
            if (this.punches != null)
            {
                // The flag turns on at punchFrom and then stays on. When punchFrom is null it is
                // on from the first row, so each row learns whether it falls in the saved range.
                bool first = false;
                foreach (PunchData punch in this.punches)
                {
                    if (IsFirst(punch))
                    {
                        first = true;
                    }
                    string[] columns = new string[grid.getColumnCount()];
                    if (punch.MemorySlot != null)
                    {
                        columns[0] = punch.MemorySlot.ToString();
                    }
                    if (punch.PunchDateTime != null)
                    {
                        columns[1] = punch.PunchDateTime.ToString();
                    }
                    else if (!string.IsNullOrEmpty(punch.ErrorCode))
                    {
                        columns[1] = "Err" + punch.ErrorCode;
                    }
                    columns[2] = punch.CardNumber.ToString();
                    rows.Add(ReadBackupDataHelper.CreateBackupDataRow(columns, first, punch));
                }
                // The grid data is replaced only when punches exist. Otherwise the grid is simply
                // hidden.
                this.grid.SetData(rows.ToArray());
            }
        }

        private void Save()
        {
            List<PunchData> punches = new List<PunchData>();
            // Uses the same flag logic as RedrawPunches, so the rows marked in the grid are the
            // rows that are saved.
            bool first = false;
            foreach (PunchData punch in this.punches)
            {
                if (IsFirst(punch))
                {
                    first = true;
                }
                if(first) punches.Add(punch);
            }
            SavePunches(this.stationConfig, punches.ToArray());
            // Discarding after the save clears the pending state, so closing the view or reading
            // again no longer asks the user.
            DiscardPunches();

        }

        private bool IsFirst(PunchData punch)
        {
            // Compares references, so only the exact punch object selected or suggested counts.
            return punchFrom == null || punchFrom == punch;
        }

        protected override bool SlaveFunction(BS789Config slaveConfig)
        {
            bool success = base.SlaveFunction(slaveConfig);

            string stationConfigCoursCheck = CheckStationConfigCourse(
                slaveConfig,
                GetAllowedStationConfig());
            if (!string.IsNullOrEmpty(stationConfigCoursCheck))
            {
                Application.ShowError(stationConfigCoursCheck);
            }
            else
            {
                // The slave's config, not the master's, is stored and shown as the station.
                stationConfig = slaveConfig;
                RedrawPunches();
                Reader.ReadPunchDataBackup();
                success = true;
            }

            return success;
        }

        private static readonly SlaveFunctionDetails SlaveDetails = 
            new SlaveFunctionDetails("Read Station Memory", "Read.gif");

        protected abstract void SavePunches(ConfigBase stationConfig, PunchData[] punchData);
        protected abstract StationConfigCourse[] GetAllowedStationConfig();
    }
}
