/*
 * Shared base for views that poll a remote service for the telemetry devices of one type in the
 * current event. An AutoRefreshController drives the cycle. Starting saves settings through
 * WriteToIni and locks the subclass controls. Each refresh reloads cached data, calls the subclass
 * CallAPI for every enabled device, writes any errors to the log window and redraws the device
 * grid. Subclasses supply the device type, ini saving, control locking and the per-device call,
 * and may add start questions. The view is hidden when the event has no devices of that type.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming {
    /// <summary>
    /// A base view for any device with a GSM connection
    /// </summary>
    public abstract class GSMReceiverViewBase : View<SiTiming>, IEventInProgressView {
        private AutoRefreshController refreshController;
        private LogWindow logWindow;
        private Grid<TelemetryDevice> devices;

        public GSMReceiverViewBase(SiTiming application, View parentView) : base(application,parentView) {
        }

        protected abstract TelemetryDevice.DeviceType DeviceType { get; }

        protected override void DelayedBuild() {
            refreshController = new AutoRefreshController(this);
            refreshController.SetRange(30, 2, 120, 2);
            refreshController.StartStop = StartStop;
            refreshController.StartQuestions = StartQuestions;
            refreshController.Refresh = CheckForMessages;

            logWindow = new LogWindow(this, true);
            logWindow.Label = "Error Log";
            logWindow.SetHeight(100);

            devices = new Grid<TelemetryDevice>(this, 5);
            // Five titles match the five columns given to the grid. RefreshGrid fills cells by the
            // same indices, 0 to 4.
            devices.SetTitles(TelemetryDevice.DeviceSerialNumberName(DeviceType), "Description", "Last Sent", "Last Status", "Num Packets");
            devices.setColumnWidths(100, 150, 150, 250, 80);
            // Column 4 holds the packet count, so it is right-aligned as a number.
            devices.setColumnRightAlign(4, true);
        }

        public override string GetName() {
            // The name comes from the subclass device type, so subclasses need not override
            // GetName.
            return CommonFunctions.FormatEnumName(DeviceType.ToString()) + " Receiver";
        }

        protected override bool CanShowView() {
            bool canShow = base.CanShowView();

            if (TelemetryDevice.GetForEvent(DataTableCacheGet<Event>(), DeviceType).Length == 0) { canShow = false; }

            return canShow;
        }

        protected override void OpenViewShowData() {
            base.OpenViewShowData();

            // On open the grid is drawn from stored data only, with no API call, and the subclass
            // controls are unlocked because polling is not running yet.
            RefreshGrid(false);
            EnableControlsStartStop(false);
        }

        protected override string CloseViewQuestion {
            get {
                if (refreshController.Running) {
                    return "Stop collecting data?";
                } else {
                    return base.CloseViewQuestion;
                }
            }
        }

        private void StartStop(bool nowRunning) {
            // On start the current settings are saved. The subclass then locks or unlocks its
            // controls to match the running state.
            if (nowRunning) { WriteToIni(); }

            EnableControlsStartStop(nowRunning);
        }

        private bool CheckForMessages(bool fromTimer) {
            // Timer refreshes skip saving. A manual refresh first saves whatever is in the
            // subclass controls.
            if (!fromTimer) { WriteToIni(); }

            // The cache is refreshed before devices are read, so devices added, removed or
            // disabled since the last poll are seen.
            DataTableCacheRefresh();
            RefreshGrid(true);

            return false;
        }

        private void RefreshGrid(bool andCheckForMessages) {
            TelemetryDevice[] devices = TelemetryDevice.GetForEvent(DataTableCacheGet<Event>(), DeviceType);

            if (andCheckForMessages) {
                // API errors go to the log first. The grid is then rebuilt from stored receipts,
                // so the counts include data just fetched.
                string[] errors = CallService(devices);
                foreach (string s in errors) {
                    logWindow.LogMessage(s);
                }
            }

            List<Grid<TelemetryDevice>.GridRow> rows = new List<Grid<TelemetryDevice>.GridRow>();
            foreach (TelemetryDevice device in devices) {
                Color? forecolor = null;
                // Disabled devices stay listed in grey, but CallService skips them.
                if (device.Disabled) { forecolor = Color.Gray; }

                // Here this.devices is the grid field; the local devices array hides it.
                string[] row = new string[this.devices.getColumnCount()];
                row[0] = device.SerialNumber;
                row[1] = device.Description;
                row[2] = TelemetryReceipt.LastData(device);
                row[3] = TelemetryReceipt.LastStatus(device);
                row[4] = TelemetryReceipt.ReceiptCount(device, false, false).ToString();

                rows.Add(new Grid<TelemetryDevice>.GridRow(row, forecolor, null, device));
            }
            this.devices.SetData(rows.ToArray());
        }

        private string[] CallService(TelemetryDevice[] devices) {
            List<string> errors = new List<string>();

            foreach (TelemetryDevice device in devices) {
                if (!device.Disabled) {
                    try {
                        errors.AddRange(CallAPI(device));
                    } catch (Exception ex) {
                        errors.Add(Application.ExceptionMessage(ex));
                        Application.LogExceptionNonVocal(ex);
                    }
                }
            }

            return errors.ToArray();
        }

        protected virtual MultipleQuestion[] StartQuestions() {
            // Default adds no questions. Subclasses append their own to this list.
            return new MultipleQuestion[] { };
        }

        protected abstract void WriteToIni();
        protected abstract void EnableControlsStartStop(bool nowRunning);
        protected abstract string[] CallAPI(TelemetryDevice device);
    }
}
