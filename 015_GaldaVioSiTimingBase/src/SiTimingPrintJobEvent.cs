/*
 * Supplies event-specific header content to the generic print job: title lines, logos and whether
 * the job time is printed, all read from the Event given at construction. Logo properties pick a
 * logo type by paper width, and ask EventLogo for the combined-event use only when a subclass
 * overrides IsCombinedEventPrint to true.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.Base.Measurements;

namespace GaldaVio.SiTimingBase
{
	// The class that ties the parameters for a print job to the generic print job (that doesn't know anything about events etc.).
	public abstract class SiTimingPrintJobEvent : SiTimingPrintJob
	{
		protected Event eventObj;

		public SiTimingPrintJobEvent(Application application, PrintJobParameters printJobParameters, Event eventObj)
			: base(application, printJobParameters, eventObj.Database)
		{
			this.eventObj = eventObj;
		}

		protected override string[] Titles
		{
			get
			{
				// Always two title lines: the event name, then the date or a configured second
				// title.
				List<string> titles = new List<string>();

				{
					string nameString = eventObj.CombinedEvent.Name;

					// Example: combined event "Spring Series" with stage "Day 2" gives "Spring
					// Series - Day 2"; a single event shows only the combined name.
					if (!eventObj.CombinedEvent.IsSingleEvent)
						nameString += " - " + eventObj.Name;

					titles.Add(nameString);
				}

				{
					// The formatted date is the default; a non-empty configured second title
					// replaces it, taken from the combined or per-event setting according to
					// IsCombinedEventPrint.
					string dateString = eventObj.Date.ToString("MMMM dd, yyyy");

					if (IsCombinedEventPrint)
					{
						if (!string.IsNullOrEmpty(eventObj.Config.CombinedEventSecondTitle))
							dateString = eventObj.Config.CombinedEventSecondTitle;
					}
					else
					{
						if (!string.IsNullOrEmpty(eventObj.Config.EventSecondTitle))
							dateString = eventObj.Config.EventSecondTitle;
					}

					titles.Add(dateString);
				}

				return titles.ToArray();
			}
		}

		protected override Image ImageHeaderBanner
		{
			get
			{
				// Narrow paper gets the narrow banner and, in the properties below, no left, right
				// or footer images.
				if (!NarrowPaper)
					return EventLogo.GetLogoImage(eventObj, EventLogo.LogoType.PrintHeaderBanner, SpecificUseForLogos);
				else
					return EventLogo.GetLogoImage(eventObj, EventLogo.LogoType.PrintBannerNarrow, SpecificUseForLogos);
			}
		}

		protected override Image ImageHeaderLeft
		{
			get
			{
				if (!NarrowPaper)
					return EventLogo.GetLogoImage(eventObj, EventLogo.LogoType.PrintHeaderLeft, SpecificUseForLogos);
				else
					return null;
			}
		}

		protected override Image ImageHeaderRight
		{
			get
			{
				if (!NarrowPaper)
					return EventLogo.GetLogoImage(eventObj, EventLogo.LogoType.PrintHeaderRight, SpecificUseForLogos);
				else
					return null;
			}
		}

		protected override Image ImageFooter
		{
			get
			{
				if (!NarrowPaper)
					return EventLogo.GetLogoImage(eventObj, EventLogo.LogoType.PrintFooter, SpecificUseForLogos);
				else
					return null;
			}
		}

		/// <summary>
		/// Passes null unless this is a combined-event print.
		/// </summary>
		private EventLogo.LogoSpecificUse? SpecificUseForLogos
		{
			get
			{
				if (IsCombinedEventPrint)
					return EventLogo.LogoSpecificUse.CombinedEvent;
				else
					return null;
			}
		}

		protected override bool IncludeJobTime
		{
			get
			{
				// The job time is printed only while the event is not marked final for results.
				return !eventObj.FinalForResults;
			}
		}

		protected virtual bool IsCombinedEventPrint
		{
			get { return false; }
		}
	}
}
