/*
 * Polls a service for devices of the ZhanlongSports type through the GSM receiver base, sending a
 * service address and an API key to ZhanlongSportsDecoder for each enabled device. Both settings
 * are read from the ini when the view opens, saved together when polling starts or on a manual
 * refresh, and locked while polling runs. Only the address control adds start questions before
 * polling.
 */
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// A view for calling the Zhanlong Sports API and storing its data
    /// </summary>
    public class ZhanlongSportsReceiverView : GSMReceiverViewBase
    {
        /// <summary>
        /// Ini key for the API key text. The address is kept under the key given to
        /// ServiceUrlControl.
        /// </summary>
        private const string ZhanlongSportsIniApiKey = "ZhanlongSportsApiKey";

        private ZhanlongSportsDecoder zhanlongSportsDecoder;

        private ServiceUrlControl serviceUrl;
        private TextBoxText apiKey;

        public ZhanlongSportsReceiverView(SiTiming application, View parentView) : base(application, parentView) {
            zhanlongSportsDecoder = new ZhanlongSportsDecoder(application);
        }

        protected override TelemetryDevice.DeviceType DeviceType
        {
            get { return TelemetryDevice.DeviceType.ZhanlongSports; }
        }

        protected override void DelayedBuild() {
            serviceUrl = new ServiceUrlControl(this, "ZhanlongSportsServiceUrl", "http://www.zhanlongsports.com/api/match/raw");
            // Created with the address before the base controls, because OpenViewShowData and
            // EnableControlsStartStop use both without a null check.
            apiKey = new TextBoxText(this);
            apiKey.Label = "API Key";

            base.DelayedBuild();
        }

        protected override void OpenViewShowData() {
            base.OpenViewShowData();

            serviceUrl.ReadFromIni();
            apiKey.Value = Application.GetIniSetting(ZhanlongSportsIniApiKey);
        }

        protected override MultipleQuestion[] StartQuestions() {
            List<MultipleQuestion> questions = new List<MultipleQuestion>(base.StartQuestions());
            questions.AddRange(serviceUrl.StartQuestions());
            return questions.ToArray();
        }

        protected override void WriteToIni() {
            serviceUrl.WriteToIni();
            // Saves both values, so a restart or reopen loads the last ones used.
            Application.WriteIniSetting(ZhanlongSportsIniApiKey, apiKey.Value);
        }

        protected override void EnableControlsStartStop(bool nowRunning) {
            serviceUrl.Enabled = !nowRunning;
            apiKey.Enabled = !nowRunning;
        }

        protected override string[] CallAPI(TelemetryDevice device) {
            // Values are read from the controls at call time. While polling they are locked, so
            // every poll sends the values saved at start.
            ProcessingResultWithCount result = zhanlongSportsDecoder.CallApiAndProcess(serviceUrl.Value, apiKey.Value, device);
            return result.Errors;
        }
    }
}
