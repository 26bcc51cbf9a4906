/*
 * Four views share this file. StationHealthCheckView runs the user's chosen checks on a station
 * read over a serial port, shows each result as a coloured label and collects one log row per
 * station, which WriteFile can later save as CSV. The checks run as a chain: StartCheck runs the
 * check at one index of the selection, and FinishCheck records it and calls StartCheck for the
 * next index, either directly or from an asynchronous reader callback. After the last check the
 * row is logged, and the view either closes the ports (master) or turns the station off and
 * signals slave completion. StationSummaryView counts stations by fitting notes for control
 * masters whose stations are not all Normal or Reserve. TelemetryDeviceExportView exports a
 * device's packet receipts through a type-specific decoder, and TelemetryDevicesView lists an
 * event's devices and opens the detail view on drill-down.
 */
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.WinBase;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace GaldaVio.SiTiming
{
    public class StationHealthCheckView : SerialPortReaderView<SiTiming, SiTimingBase.SiTimingDatabase, DataTableCacheGetNoDatabase>, IWriteFileView, INoDatabaseConnectionRequiredView
    {
        /// <summary>
        /// Passed with a true flag to TimeFunctions.TimeSpanToTime to format the signed clock
        /// difference in the ClockAccuracy result.
        /// </summary>
        private const string AccuracyFormat = "HH:MM:SS.FFF";

        /// <summary>
        /// Each value is a distinct bit, so a selection can be held as one combined value
        /// (ValueFlags) and LogLine.Actions can OR its keys together. Enum.GetValues order decides
        /// which checks are offered, which result labels exist and the order of the CSV columns.
        /// </summary>
        [Flags]
        private enum CheckActions
        {
            Voltage = 1 << 0,
            BatteryDate = 1 << 1,
            Firmware = 1 << 2,
            Configuration = 1 << 3,
            WorkingTime = 1 << 4,
            ClearBackup = 1 << 5,
            ClockAccuracy = 1 << 6,
            SetClock = 1 << 7
        }

        /// <summary>
        /// In ClockAccuracy, a difference whose absolute value is more than this turns red. A
        /// difference of exactly one second still shows green, because the test is strictly
        /// greater.
        /// </summary>
        private static readonly TimeSpan MaxTimeDiffCheck = TimeSpan.FromSeconds(1);

        /// <summary>
        /// One CSV row per checked station. It holds the serial number and each action's bare
        /// result text, without the enum-name prefix or help text that the on-screen label gets.
        /// </summary>
        private class LogLine
        {
            private int serialNumber;
            private Dictionary<CheckActions, string> actionsToResult = new Dictionary<CheckActions, string>();

            public LogLine(int serialNumber)
            {
                this.serialNumber = serialNumber;
            }

            public void AddResult(CheckActions action, string result)
            {
                // Dictionary.Add throws if the same action is recorded twice on one row, so each
                // action may appear only once per station run.
                this.actionsToResult.Add(action, result);
            }

            public CheckActions Actions
            {
                get
                {
                    // ORs every recorded action. For example, Voltage (1) and Firmware (4) give 5.
                    // A row with no results gives 0.
                    CheckActions actions = 0;
                    foreach (CheckActions action in this.actionsToResult.Keys)
                    {
                        actions |= action;
                    }

                    return actions;
                }
            }

            /// <summary>
            /// Column 0 is the serial number and column 1+i holds the result for actionColumns[i].
            /// Actions this row never recorded stay null, so rows from runs with different
            /// selections still line up under one header. For example, columns [Voltage, Firmware]
            /// and a row holding only Firmware give [serial, null, text].
            /// </summary>
            public string[] ToCsv(CheckActions[] actionColumns)
            {
                string[] line = new string[1 + actionColumns.Length];
                line[0] = this.serialNumber.ToString();

                for (int i = 0; i < actionColumns.Length; i++)
                {
                    if (this.actionsToResult.ContainsKey(actionColumns[i]))
                        line[1 + i] = this.actionsToResult[actionColumns[i]];
                }

                return line;
            }
        }

        /// <summary>
        /// Passed to the base constructor only in slave mode; the master variant passes null.
        /// </summary>
        private static readonly SlaveFunctionDetails SlaveDetails = new SlaveFunctionDetails("Check", "Read.gif");

        private bool slave;

        /// <summary>
        /// The chain reads this selection by index (Value[actionPtr]) for the whole run, both in
        /// StartCheck and again in FinishCheck.
        /// </summary>
        private CheckBoxList<CheckActions> actions;
        private Label checkPcTime;
        private TextBoxTime offset;

        /// <summary>
        /// Holds one label for every CheckActions value, built up front. PortOpened then shows only
        /// the labels for the selected checks.
        /// </summary>
        private Dictionary<CheckActions, DataLabel> results;
        private CsvControl filename;
        private Button write;
        /// <summary>
        /// Gathers one row per station whose checks all completed, across several stations. It is
        /// cleared only when the view is reopened, and WriteFile exports its contents.
        /// </summary>
        private List<LogLine> log;

        public StationHealthCheckView(SiTiming application, View parentView, bool slave)
            : base(application, parentView, false, false, false, slave ? StationHealthCheckView.SlaveDetails : null)
        {
            this.slave = slave;
        }

        /// <summary>
        /// Both the check list and the offset box are registered as DisableOnConnect. The check
        /// chain re-reads the selection by index, and the clock checks read the offset.
        /// </summary>
        protected override SerialPortConnectionControl[] CreateExtraConnectControls()
        {
            List<SerialPortConnectionControl> controls = new List<SerialPortConnectionControl>(base.CreateExtraConnectControls());

            this.actions = new CheckBoxList<CheckActions>(this, CheckBoxListStyle.Vertical);
            this.actions.Label = "Check";
            this.actions.ChangeDelegate = ChangeActions;
            // Offers every enum value as a checkbox.
            this.actions.SetDataDirect((CheckActions[])Enum.GetValues(typeof(CheckActions)));
            controls.Add(new SerialPortConnectionControl(this.actions, SerialPortConnectionControlEnabledType.DisableOnConnect));

            // This warning is not added to the returned controls. ConfigureCheckPcTime shows or
            // hides it as the selection changes.
            this.checkPcTime = new Label(this);
            this.checkPcTime.SetFont(Label.FontType.Big, System.Drawing.Color.Red);
            this.checkPcTime.Text = "Please check your PC has the correct time before proceeding!";

            this.offset = new TextBoxTime(this);
            this.offset.Label = "TimeZone Offset";
            controls.Add(new SerialPortConnectionControl(this.offset, SerialPortConnectionControlEnabledType.DisableOnConnect));

            return controls.ToArray();
        }


        protected override void DelayedBuild()
        {
            base.DelayedBuild();

            this.results = new Dictionary<CheckActions, DataLabel>();

            foreach (CheckActions action in Enum.GetValues(typeof(CheckActions)))
            {
                DataLabel l = new DataLabel(this);
                l.SetFont(Label.FontType.Title);
                this.results.Add(action, l);
            }

            this.filename = new CsvControl(this, false);
            this.filename.Label = "Filename";

            this.write = new Button(this);
            this.write.SetAction(WinAction.WriteFile);

            this.log = new List<LogLine>();
        }

        public override string GetName()
        {
            return string.Format("Station Health Check {0}", this.slave ? "(Slave)" : "(Master)");
        }

        /// <summary>
        /// Reopening starts a fresh session: the log is emptied and the time-zone offset is reset
        /// to zero and re-enabled.
        /// </summary>
        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            ConfigureCheckPcTime();
            this.log.Clear();
            this.offset.Value = TimeSpan.Zero;
            this.offset.Enabled = true;
        }

        private void ChangeActions()
        {
            ConfigureCheckPcTime();  
        }

        private void ConfigureCheckPcTime()
        {
            // The label is visible when the selection includes ClockAccuracy or SetClock, the two
            // checks that deal with the station clock.
            this.checkPcTime.Visible = (this.actions.ValueFlags & (CheckActions.ClockAccuracy | CheckActions.SetClock)) != 0;
        }

        /// <summary>
        /// Required is turned off before connecting and again before slave mode, and turned back on
        /// only in WriteFile. That way a filename is demanded only when writing.
        /// </summary>
        protected override void PreConnect()
        {
            base.PreConnect();

            this.filename.Required = false;
        }

        protected override void PreSlave()
        {
            base.PreSlave();

            this.filename.Required = false;
        }

        /// <summary>
        /// At least one check must be selected, because StartCheck indexes Value[0]
        /// unconditionally.
        /// </summary>
        protected override bool ExtraValidation()
        {
            bool result = base.ExtraValidation();

            if (this.actions.Value.Length == 0)
            {
                this.actions.ValidationError = "You must select at least one check.";
                result = false;
            }

            return result;
        }

        protected override HardwareIncorrect CheckMasterCorrect(ConfigBase masterConfig)
        {
            return HardwareIncorrect.MasterStationCheck(masterConfig, !this.slave);
        }


        /// <summary>
        /// The base time check on connect applies only in slave mode; the master never does it.
        /// </summary>
        protected override bool CheckTimeOnConnect
        {
            get
            {
                return this.slave && base.CheckTimeOnConnect;
            }
        }

        /// <summary>
        /// Shows the result label for each selected action. The `&gt; 0` test works because every
        /// value is a single positive bit.
        /// </summary>
        protected override void PortOpened(ConfigBase masterConfig)
        {
            CheckActions actions = this.actions.ValueFlags;
            foreach (CheckActions action in Enum.GetValues(typeof(CheckActions)))
            {
                this.results[action].Visible = (actions & action) > 0;
            }

            if (!this.slave)
            {
                // this only satisfies compiler, because it checks HardwareIncorrect
                CheckStation(masterConfig as StationConfigBase);
            }
        }

        /// <summary>
        /// Every station handled in slave mode gets a full check run. Slave completion is signalled
        /// later through SlaveFunctionFinish, once the station is turned off.
        /// </summary>
        protected override bool SlaveFunction(BS789Config slaveConfig)
        {
            base.SlaveFunction(slaveConfig);

            CheckStation(slaveConfig);

            return true;
        }

        protected override bool TimeCheckAccurate
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Each station gets a new log row, and the chain starts at the first selected check.
        /// </summary>
        private void CheckStation(StationConfigBase config)
        {
            LogLine logLine = new LogLine(config.SerialNumber);

            this.StartCheck(config, logLine, 0);
        }

        /// <summary>
        /// Each case ends in FinishCheck, which advances the chain. The synchronous checks call it
        /// directly, so a run made only of them recurses once per check. ClearBackup, ClockAccuracy
        /// and SetClock call it from a reader callback, and the chain stalls if that callback never
        /// comes.
        /// </summary>
        private void StartCheck(StationConfigBase config, LogLine logLine, int actionPtr)
        {
            CheckActions action = this.actions.Value[actionPtr];
            switch (action)
            {
                case CheckActions.Voltage:
                    {
                        string helpText = null;

                        // A null threshold means no change voltage is known for this station,
                        // which gives yellow. A reading at or below the threshold gives red plus
                        // the passivation hint. For example, a threshold of 2.9 with a reading of
                        // 2.90 is red, and 2.95 is green.
                        double? volts = StationTypeHelper.ChangeBatteryVoltage(config);

                        Color colour;
                        if (!volts.HasValue)
                            colour = Color.Yellow;
                        else if (config.BatteryVoltage <= volts.Value)
                        {
                            colour = Color.Red;
                            helpText = "(See help about Passivation)";
                        }
                        else
                            colour = Color.Green;

                        // The voltage is shown with two decimals plus "v", for example "3.05v".
                        this.FinishCheck(config, logLine, actionPtr, config.BatteryVoltage.ToString("0.00") + "v", colour, helpText);
                    }
                    break;
                case CheckActions.BatteryDate:
                    {
                        int? years = StationTypeHelper.ChangeBatteryYears(config);

                        Color colour;
                        if (!years.HasValue)
                            colour = Color.Yellow;
                        else
                        {
                            // The battery date plus the allowed number of years gives the
                            // replacement deadline. For example, with years = 10, a deadline
                            // before today is red, and a deadline of today or later is green.
                            Date minBatteryDate = config.BatteryDate;
                            minBatteryDate = minBatteryDate.AddYears(years.Value);

                            if (minBatteryDate < Date.Today)
                                colour = Color.Red;
                            else
                                colour = Color.Green;
                        }

                        this.FinishCheck(config, logLine, actionPtr, config.BatteryDate.ToShortString(), colour);
                    }
                    break;
                case CheckActions.Firmware:
                    {
                        int latestFirmware = StationTypeHelper.LatestFirmware(config);
                        Color colour;

                        // Firmware older than the latest known version is red and newer is yellow;
                        // only an exact match is green.
                        if (config.SoftwareVersion < latestFirmware)
                            colour = Color.Red;
                        else if (config.SoftwareVersion > latestFirmware)
                            colour = Color.Yellow;
                        else
                            colour = Color.Green;

                        this.FinishCheck(config, logLine, actionPtr, config.SoftwareVersion.ToString(), colour);
                    }
                    break;
                case CheckActions.Configuration:
                    // Shows the station type with its legend, coloured by station mode rather than
                    // by pass or fail.
                    this.FinishCheck(config, logLine, actionPtr, string.Format("{0} {1}", config.StationType, config.Legend(true)), StationModeConstants.GetStationModeColour(config.StationMode.StationMode));
                    break;
                case CheckActions.WorkingTime:
                    // This is information only, so it is always shown in black.
                    this.FinishCheck(config, logLine, actionPtr, TimeFunctions.TimeSpanToTime(config.WorkingTime, "HH:MM:SS"), Color.Black);
                    break;
                case CheckActions.ClearBackup:
                    this.Reader.ClearBackup(delegate(bool success)
                        {
                            this.FinishCheck(config, logLine, actionPtr, success ? "Success" : "Fail", success ? Color.Green : Color.Red);
                        }
                    );
                    break;
                case CheckActions.ClockAccuracy:
                    this.Reader.GetTime(delegate(TimeSpan? timeDiff)
                        {
                            string text;
                            Color colour;

                            if (!timeDiff.HasValue)
                            {
                                text = "Fail";
                                colour = Color.Red;
                            }
                            else
                            {
                                // The reported difference is corrected by the entered time-zone
                                // offset before it is judged. For example, a reported 1:00:00.4
                                // with a 1:00:00 offset leaves 0.4s, which is green, while
                                // 1:00:01.2 leaves 1.2s, which is red.
                                TimeSpan difference = timeDiff.Value - this.offset.Value.Value;
                                text = TimeFunctions.TimeSpanToTime(difference, StationHealthCheckView.AccuracyFormat, true);
                                colour = TimeFunctions.Abs(difference) > MaxTimeDiffCheck ? Color.Red : Color.Green;
                            }

                            this.FinishCheck(config, logLine, actionPtr, text, colour);
                        }
                    );
                    break;
                case CheckActions.SetClock:
                    // The station clock is set using the entered offset. Any returned difference
                    // counts as success; its value is not shown.
                    this.Reader.SetTime(this.offset.Value.Value, delegate(TimeSpan? difference)
                        {
                            this.FinishCheck(config, logLine, actionPtr, difference.HasValue ? "Success" : "Fail", difference.HasValue ? Color.Green : Color.Red);
                        }
                    );
                    break;
                default:
                    // Reached only for a value with no case. All eight current values have one.
                    throw new InvalidOperationException("Don't know how to do action: " + action.ToString());
            }
        }

        /// <summary>
        /// The action is looked up again from actionPtr, so the selection must not change during a
        /// run. The label gets the formatted action name, the text and any help text. The log row
        /// gets only the text.
        /// </summary>
        private void FinishCheck(StationConfigBase config, LogLine logLine, int actionPtr, string text, Color colour, string helpText = null)
        {
            CheckActions action = this.actions.Value[actionPtr];
            string resultText = string.Format("{0}: {1}", CommonFunctions.FormatEnumName(action.ToString()), text);
            if (!string.IsNullOrEmpty(helpText))
                resultText += " " + helpText;

            this.results[action].SetText(resultText, colour);

            logLine.AddResult(action, text);

            // For example, with three checks selected, indices 0, 1 and 2 run in turn. After index
            // 2 there is no next check and the run finishes.
            if (actionPtr < this.actions.Value.Length - 1)
                StartCheck(config, logLine, ++actionPtr);
            else
            {
                // A row is logged only once every selected check has finished, so a run that
                // stalls adds nothing.
                this.log.Add(logLine);

                // The master closes its ports at once. The slave turns the station off and signals
                // completion whether or not that turn-off succeeds.
                if (!this.slave)
                    this.ClosePorts();
                else
                    this.Reader.TurnOffStation(delegate(bool success) { this.SlaveFunctionFinish(); });
            }
        }

        /// <summary>
        /// Columns are the union of actions recorded on any logged row, in enum order, so every
        /// station's results fit under one header. For example, if station A has Voltage and
        /// station B has Firmware, the columns are Serial No, Voltage, Firmware, and A's Firmware
        /// cell stays empty. Any exception raised while building or saving the file is logged, not
        /// rethrown.
        /// </summary>
        public void WriteFile()
        {
            this.filename.Required = true;

            if (this.ValidateView())
            {
                try
                {

                CheckActions actions = 0;
                foreach (LogLine line in this.log)
                {
                    actions |= line.Actions;
                }

                List<CheckActions> chosenActions = new List<CheckActions>();
                foreach (CheckActions action in Enum.GetValues(typeof(CheckActions)))
                {
                    if ((actions & action) > 0)
                        chosenActions.Add(action);
                }

                CheckActions[] chosenActionsArray = chosenActions.ToArray();

                // The CSV width is one serial-number column plus one column per chosen action,
                // matching the row length from LogLine.ToCsv.
                CSV csv = new CSV(1 + chosenActionsArray.Length);
                List<string> csvHeaders = new List<string>();
                csvHeaders.Add("Serial No");
                foreach (CheckActions action in chosenActionsArray)
                {
                    csvHeaders.Add(CommonFunctions.FormatEnumName(action.ToString()));
                }
                csv.Titles = csvHeaders.ToArray();

                foreach (LogLine line in this.log)
                {
                    csv.AddLine(line.ToCsv(chosenActionsArray));
                }

                    this.filename.Save(csv);
                    Application.ShowMessage("File written.");

                }
                catch (Exception e)
                {
                    Application.LogException(e);
                }
            }
        }
    }

    /// <summary>
    /// Lists, for each fitting-notes text, how many stations belong to control masters that have
    /// stations outside Normal and Reserve mode.
    /// </summary>
    public class StationSummaryView : View<SiTiming, SiTimingBase.SiTimingDatabase, DataTableCacheGetEvent>
    {
        private GridNoData grid;

        public StationSummaryView(SiTiming application, View parentView)
            : base(application, parentView, false) 
        {
        }

        protected override void DelayedBuild()
        {
            this.grid = new GridNoData(this, 2);
        }

        public override string GetName()
        {
            return "Station Summary";
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            Dictionary<string, int> extraInformationTypeToStationCount = new Dictionary<string,int>();

            foreach (SiTimingBase.ControlMaster contMaster in this.DataTableCacheGet.Event.ControlMasters)
            {
                if (contMaster.Stations.Length > 0)
                {
                    // not all ok
                    if (contMaster.StationsFilterAllowed(StationMode.Normal, StationMode.Reserve).Length != contMaster.Stations.Length)
                    {
                        string extraInformationType = "<none>";
                        if (!String.IsNullOrEmpty(contMaster.StationFittingNotes))
                            extraInformationType = contMaster.StationFittingNotes;

                        if (!extraInformationTypeToStationCount.ContainsKey(extraInformationType))
                            extraInformationTypeToStationCount.Add(extraInformationType, 0);
                        // Adds the master's NumberStations, not the length of its Stations array.
                        // For example, two masters noted "X" with 2 and 3 stations give X: 5.
                        extraInformationTypeToStationCount[extraInformationType] += contMaster.NumberStations;
                    }
                }
            }

            List<GridNoData.GridNoDataRow> rows = new List<GridNoData.GridNoDataRow>();

            // Rows appear in the dictionary's enumeration order; no sorting is done.
            foreach (string extraInformationType in extraInformationTypeToStationCount.Keys)
            {
                rows.Add(new GridNoData.GridNoDataRow(extraInformationType, extraInformationTypeToStationCount[extraInformationType].ToString()));
            }

            this.grid.SetData(rows.ToArray());
        }
    }

    /// <summary>
    /// Saves a telemetry device's received packets as CSV. CanShowView hides this view for device
    /// types that cannot do the export.
    /// </summary>
    public class TelemetryDeviceExportView : View<SiTiming, SiTimingBase.SiTimingDatabase, DataTableCacheGetTelemetryDevice>, IWriteFileView
    {
        private const string ExportName = "Packets CSV";

        private CsvControl filename;

        public TelemetryDeviceExportView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            this.filename = new CsvControl(this, false);
            this.filename.Label = "Filename";            

            Button write = new Button(this);
            write.SetAction(WinAction.WriteFile);
        }

        public override string GetName()
        {
            return "Export Packets CSV";
        }

        protected override bool CanShowView()
        {
            bool result = base.CanShowView();
            if (!SiTimingBase.TelemetryDevice.CanDoExportPacketsCSV(this.DataTableCacheGet.TelemetryDevice().Type))
                result = false;
            return result;
        }

        public void WriteFile()
        {
            // Hands the export name and the CSV builder to the filename control; the builder runs
            // only through that call.
            this.filename.WriteFile(ExportName, this.ExportPacketsCSV);
        }

        private CSV ExportPacketsCSV()
        {
            // A decoder for the current device's type does the actual export. The TelemetryDevice
            // accessor is passed to it uncalled, unlike the call made here to get the type.
            SiTimingBase.TelemetryReceipt.TelemetryDeviceDecoderBase decoder = SiTimingBase.TelemetryReceipt.TelemetryDeviceDecoderBase.CreateDecoder(this.Application, this.Application.Database, this.TransactionReloadData, this.DataTableCacheGet.TelemetryDevice().Type);
            return decoder.ExportReceiptsCSV(this.DataTableCacheGet.TelemetryDevice);
        }
    }

    /// <summary>
    /// Lists the event's telemetry devices. A drill-down selects a device and opens its detail
    /// view, and a child for adding devices sits on the navigation panel.
    /// </summary>
    public class TelemetryDevicesView : View<SiTiming, SiTimingBase.SiTimingDatabase, DataTableCacheGetEvent>
    {
        private ViewTelemetryDeviceView telemetryDeviceView;

        private Grid<SiTimingBase.TelemetryDevice> devices;

        public TelemetryDevicesView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
            this.AddToNavigationPanel(new AddTelemetryDeviceView(application, this));

            this.telemetryDeviceView = new ViewTelemetryDeviceView(application, this);
        }

        protected override void DelayedBuild()
        {
            this.devices = new Grid<SiTimingBase.TelemetryDevice>(this, 5);
            this.devices.setColumnWidths(200, 150, 300, 150, 60);
            this.devices.SetTitles("Type", "Number", "Description", "From Date/Time", "Disabled");
            this.devices.DrillDownDelegate = ModifyDevice;
        }

        public override string GetName()
        {
            return "Telemetry Devices";
        }

        /// <summary>
        /// Returning true makes the list rebuild when coming back from a child view, so added or
        /// changed devices show up.
        /// </summary>
        protected override bool OpenViewFromChildReshowData
        {
            get
            {
                return true;
            }
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            List<Grid<SiTimingBase.TelemetryDevice>.GridRow> data = new List<Grid<SiTimingBase.TelemetryDevice>.GridRow>();

            foreach (SiTimingBase.TelemetryDevice device in SiTimingBase.TelemetryDevice.GetForEvent(this.DataTableCacheGet.Event))
            {
                // The row array is sized from the grid's column count. The date column stays null
                // when the device has no from date/time.
                string[] line = new string[this.devices.getColumnCount()];

                line[0] = SiTimingBase.TelemetryDevice.DeviceTypeToString(device.Type);
                // The PUSH or PULL suffix is added only for types that can push; other types show
                // just their type name.
                if (SiTimingBase.TelemetryDevice.CanPush(device.Type))
                {
                    if (device.Push)
                        line[0] += " PUSH";
                    else
                        line[0] += " PULL";
                }

                line[1] = device.SerialNumber;
                line[2] = device.Description;
                if (device.FromDateTime != null)
                    line[3] = device.FromDateTime.Value.ToString();
                line[4] = device.Disabled ? "Y" : "N";

                data.Add(new Grid<SiTimingBase.TelemetryDevice>.GridRow(line, device));
            }

            this.devices.SetData(data.ToArray());
        }

        private void ModifyDevice(SiTimingBase.TelemetryDevice device)
        {
            // The cache-set object is built for its effect on this view before opening the detail
            // view, and the instance is not kept.
            new DataTableCacheSetTelemetryDevice(this, device);
            Application.OpenView(this.telemetryDeviceView);
        }
    }
}
