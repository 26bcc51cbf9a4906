/*
 * Polls a service for devices of the SiCenter type through the GSM receiver base, sending a
 * service address and an API key to SiCenterDecoder for each enabled device. Both settings are
 * loaded from the ini on open, saved together when polling starts or on a manual refresh, and
 * locked while polling runs. Only the address control adds start questions.
 */
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming {
    public class SiCenterReceiverView : GSMReceiverViewBase {
        /// <summary>
        /// Ini key for the API key. The address is stored under its own key inside
        /// ServiceUrlControl.
        /// </summary>
        private const string SiCenterIniApiKey = "SiGSMApiKey";

        private SiCenterDecoder siCenterDecoder;

        private ServiceUrlControl serviceUrl;
        private TextBoxText apiKey;

        public SiCenterReceiverView(SiTiming application, View parentView) : base(application, parentView) {
            siCenterDecoder = new SiCenterDecoder(application);
        }

        protected override TelemetryDevice.DeviceType DeviceType {
            get { return TelemetryDevice.DeviceType.SiCenter; }
        }

        protected override void DelayedBuild() {
            serviceUrl = new ServiceUrlControl(this, "SiGSMServiceUrl", "https://stamps-service.example/stamps/soap");
            // Both controls must exist before OpenViewShowData or EnableControlsStartStop run,
            // since both use them without a null check.
            apiKey = new TextBoxText(this);
            apiKey.Label = "API Key";

            base.DelayedBuild();
        }

        protected override void OpenViewShowData() {
            base.OpenViewShowData();

            serviceUrl.ReadFromIni();
            apiKey.Value = Application.GetIniSetting(SiCenterIniApiKey);
        }

        protected override MultipleQuestion[] StartQuestions() {
            List<MultipleQuestion> questions = new List<MultipleQuestion>(base.StartQuestions());
            questions.AddRange(serviceUrl.StartQuestions());
            return questions.ToArray();
        }

        protected override void WriteToIni() {
            serviceUrl.WriteToIni();
            Application.WriteIniSetting(SiCenterIniApiKey, apiKey.Value);
        }

        protected override void EnableControlsStartStop(bool nowRunning) {
            serviceUrl.Enabled = !nowRunning;
            apiKey.Enabled = !nowRunning;
        }

        protected override string[] CallAPI(TelemetryDevice device) {
            // Address and key are read from the controls at call time. Since they are locked while
            // polling, every poll uses the values saved at start.
            ProcessingResultWithCount result = siCenterDecoder.CallApiAndProcess(serviceUrl.Value, apiKey.Value, device);
            return result.Errors;
        }
    }
}
