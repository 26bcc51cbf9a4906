/*
 * Holds the query parameter name for a combined event id.
 */
namespace GaldaVio.Constants
{
	public static class RalteRelConstantsGlobal
	{
		public const string CombinedEventIdParameter = "combinedeventid";
	}

}
