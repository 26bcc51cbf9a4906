/*
 * Polls a web API for each enabled device of the Eider type through the GSM receiver base class,
 * and adds an API key field. The key is loaded from the ini file when the view opens, saved when
 * polling starts or on a manual refresh, and locked while polling runs. On each poll every device
 * is queried twice, once for data and once for status, and the errors from both calls are merged
 * for the base to log.
 */
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming {
    /// <summary>
    /// A view for calling the Eider API and storing its data
    /// </summary>
    public class EiderReceiverView : GSMReceiverViewBase {
        /// <summary>
        /// Ini key under which the API key text is saved and read back.
        /// </summary>
        private const string EiderIniApiKey = "GPPApiKey";

        private EiderApiDecoder eiderApiDecoder;

        private TextBoxText apiKey;

        public EiderReceiverView(SiTiming application, View parentView) : base(application,parentView) {
            eiderApiDecoder = new EiderApiDecoder(application);
        }

        protected override TelemetryDevice.DeviceType DeviceType {
            get { return TelemetryDevice.DeviceType.Eider; }
        }

        protected override void DelayedBuild() {
            // The field must exist before OpenViewShowData or EnableControlsStartStop run, since
            // both use it without a null check.
            apiKey = new TextBoxText(this);
            apiKey.Label = "API Key";

            base.DelayedBuild();
        }

        protected override void OpenViewShowData() {
            base.OpenViewShowData();
            apiKey.Value = Application.GetIniSetting(EiderIniApiKey);
        }

        protected override void WriteToIni() {
            Application.WriteIniSetting(EiderIniApiKey, apiKey.Value);
        }

        protected override void EnableControlsStartStop(bool nowRunning) {
            apiKey.Enabled = !nowRunning;
        }

        protected override string[] CallAPI(TelemetryDevice device) {
            List<string> errors = new List<string>();

            // The data call runs first, then the status call. An exception in the first call skips
            // the second, and the base catches it for this device only.
            errors.AddRange(CallAPI(device, false));
            errors.AddRange(CallAPI(device, true));

            return errors.ToArray();
        }

        private string[] CallAPI(TelemetryDevice device, bool isStatus) {
            ProcessingResultWithCount result = eiderApiDecoder.CallApiAndProcess(apiKey.Value, device, isStatus);
            return result.Errors;
        }
    }
}
