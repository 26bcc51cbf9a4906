/*
 * Adds the items that need the result's entry: display name, category, club and the name of a
 * competitor by order. Category, club and competitor names are shown only when the event's
 * combined-event settings use them; other items defer to the event-level handling.
 */
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
	public abstract class PrintCertificateEntryBase<T> : PrintCertificateBase<T>
		where T : IGotEntry
	{
		protected PrintCertificateEntryBase(Application application, PrintJobParameters printJobParameters, Event eventObj, T[] results)
			: base(application, printJobParameters, eventObj, results)
		{
		}

		protected override string GetItemText(T result, object item)
		{
			if(item is CertificateLayout.CertificateItemName)
				return result.Entry.NameForDisplay;
			if(item is CertificateLayout.CertificateItemCategory)
				return (eventObj.CombinedEvent.CategoryType == null) ? null : result.Entry.Category;
			if(item is CertificateLayout.CertificateItemClub)
				return (eventObj.CombinedEvent.ClubType == null) ? null : result.Entry.Club;
			if(item is CertificateLayout.CertificateItemCompetitorName)
			{
				if(eventObj.CombinedEvent.NameStyleType.UseCompetitorNames)
				{
					CertificateLayout.CertificateItemCompetitorName competitorItem = item as CertificateLayout.CertificateItemCompetitorName;

					// The first competitor whose CompetitorOrder matches the item's order is
					// printed; no match gives null.
					foreach(Competitor competitor in result.Entry.Competitors)
					{
						if(competitor.CompetitorOrder == competitorItem.CompetitorOrder)
							return competitor.NameForDisplay;
					}
				}
				return null;
			}
			return base.GetItemText(result, item);
		}
	}
}
