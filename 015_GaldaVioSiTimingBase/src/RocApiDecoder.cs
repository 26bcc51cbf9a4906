using GaldaVio.Base;
using GaldaVio.Data;
using static GaldaVio.Data.Database;

namespace GaldaVio.SiTimingBase
{
	/// <summary>
	/// ROC API decoder
	/// </summary>
	public class RocApiDecoder : RocApiDecoderBase
	{
		public RocApiDecoder(Application application, SiTimingDatabase database, TransactionReloadDataDelegate reloadData) : base(application, database, reloadData)
		{
		}

		/// <summary>
		/// Returns default service URL.  null if there is no default.
		/// </summary>
		public override string DefaultServiceUrl(bool isPush)
		{
			// Default endpoint for the ROC service; push and pull use the same URL.
			return "http://roc.olresultat.se/getpunches_v4.php";
		}
	}

	/// <summary>
	/// o-Results BlueBox decoder
	/// </summary>
	public class OResultsBlueBoxDecoder : RocApiDecoderBase
	{
		public OResultsBlueBoxDecoder(Application application, SiTimingDatabase database, TransactionReloadDataDelegate reloadData) : base(application, database, reloadData)
		{
		}

		/// <summary>
		/// Returns default service URL.  null if there is no default.
		/// </summary>
		public override string DefaultServiceUrl(bool isPush)
		{
			// Default endpoint for the o-Results BlueBox service. It is read with the same ROC CSV
			// format as the base decoder.
			return "https://api.oresults.eu/roc";
		}
	}
}
