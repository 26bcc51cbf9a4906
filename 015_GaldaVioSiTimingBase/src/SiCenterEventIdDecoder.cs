/*
 * A SiCenter decoder variant that identifies its source through the "eventId" parameter and
 * reports no device status, so every status pull returns an empty telemetry packet array.
 */
using GaldaVio.Base;
using GaldaVio.Data;

namespace GaldaVio.SiTimingBase
{
    public class SiCenterEventIdDecoder : SiCenterDecoderBase
    {
        public SiCenterEventIdDecoder(Application application, SiTimingDatabase database, Database.TransactionReloadDataDelegate reloadData)
            : base(application, database, reloadData)
        { }

        protected override string ParameterNameForSerialNumber
        {
            get { return "eventId"; }
        }

        protected override TelemetryPacket[] PullStatusPackets(string serviceUrl, GetDevice getDevice)
        {
            return new TelemetryPacket[] { };
        }
    }
}
