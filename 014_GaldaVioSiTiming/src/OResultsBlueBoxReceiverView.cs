/*
 * Polls a service for devices of the OResultsBlueBox type through the GSM receiver base, with the
 * service address held in a ServiceUrlControl that has its own ini key and a built-in default. The
 * address is read from the ini on open, saved when polling starts or on a manual refresh, and
 * locked while polling runs. Its start questions are asked along with the base questions before
 * polling starts.
 */
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming {
    /// <summary>
    /// A view for calling the oResults Blue Box API and storing its data
    /// </summary>
    public class OResultsBlueBoxReceiverView : GSMReceiverViewBase {
        private RocApiDecoder rocApiDecoder;

        private ServiceUrlControl serviceUrl;

        public OResultsBlueBoxReceiverView(SiTiming application, View parentView) : base(application, parentView) {
            rocApiDecoder = new RocApiDecoder(Application);
        }

        protected override TelemetryDevice.DeviceType DeviceType {
            get { return TelemetryDevice.DeviceType.OResultsBlueBox; }
        }

        protected override void DelayedBuild() {
            serviceUrl = new ServiceUrlControl(this, "OResultsBlueBoxServiceUrl", "https://api.oresults.eu/roc");

            base.DelayedBuild();
        }

        protected override void OpenViewShowData() {
            base.OpenViewShowData();
            serviceUrl.ReadFromIni();
        }

        protected override MultipleQuestion[] StartQuestions() {
            List<MultipleQuestion> questions = new List<MultipleQuestion>(base.StartQuestions());
            questions.AddRange(serviceUrl.StartQuestions());
            return questions.ToArray();
        }

        protected override void WriteToIni() {
            serviceUrl.WriteToIni();
        }

        protected override void EnableControlsStartStop(bool nowRunning) {
            serviceUrl.Enabled = !nowRunning;
        }

        protected override string[] CallAPI(TelemetryDevice device) {
            // Uses the same decoder class as RocReceiverView; only the device type and the address
            // differ. Only the errors are kept, for the base to log.
            ProcessingResultWithCount result = rocApiDecoder.CallApiAndProcess(serviceUrl.Value, device);
            return result.Errors;
        }
    }
}
