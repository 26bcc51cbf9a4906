/*
 * Polls a service for devices of the Roc type through the GSM receiver base. Once per poll, each
 * enabled device and the address from a ServiceUrlControl are passed to RocApiDecoder. The address
 * is read from the ini on open, saved when polling starts or on a manual refresh, and locked while
 * polling runs. Its start questions are appended to the base ones.
 */
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming {
    /// <summary>
    /// A view for calling the Rogaining on Cloud API and storing its data
    /// </summary>
    public class RocReceiverView : GSMReceiverViewBase {
        private RocApiDecoder rocApiDecoder;

        private ServiceUrlControl serviceUrl;

        public RocReceiverView(SiTiming application, View parentView) : base(application,parentView) {
            rocApiDecoder = new RocApiDecoder(Application);
        }

        protected override TelemetryDevice.DeviceType DeviceType {
            get { return TelemetryDevice.DeviceType.Roc; }
        }

        protected override void DelayedBuild() {
            serviceUrl = new ServiceUrlControl(this, "RocServiceUrl", "http://roc.olresultat.se/getpunches_v4.php");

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
            // Only the errors from the result are kept; the base view writes them to its error
            // log.
            ProcessingResultWithCount result = rocApiDecoder.CallApiAndProcess(serviceUrl.Value, device);
            return result.Errors;
        }
    }
}
