/*
 * Builds the splits printout for an event and for one entry. PrintSplitsBase appends an empty
 * title line, hides all logos when the event's PrintLogo splits option is off, and offers footer
 * helpers that put a gap between footer blocks. PrintSplitsEntryBase fills titles, header and
 * footer from the entry: name and bib, relay team, club, category, eligibility and custom fields,
 * class, course and variant, then the overall combined result, current positions, advertising and
 * finally the base footer. The splits options are fixed in the constructor, filtered to those that
 * apply to the event, and read when the footer is built.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.Base.Measurements;

namespace GaldaVio.SiTimingBase
{
	public abstract class PrintSplitsBase : SiTimingPrintJobEvent
	{
		public PrintSplitsBase(Application application, PrintJobParameters printJobParameters, Event eventObj)
			: base(application, printJobParameters, eventObj)
		{
		}

		protected override bool HeaderAndFooterArePerPage
		{
			get { return false; }
		}

		protected override string[] Titles
		{
			get
			{
				// Add empty title line (for the entry details in the derived class splits per entry).
				return new List<string>(base.Titles) { string.Empty }.ToArray();
			}
		}

		/// <summary>
		/// Shared by every AddFooterGap call on this job: the first block added gets no gap, each
		/// later one a leading Gap.
		/// </summary>
		bool doneFirstFooterItem = false;

		/// <summary>
		/// Call just before adding a block: blocks A, B, C come out as A, Gap, B, Gap, C.
		/// </summary>
		protected void AddFooterGap(List<Item[]> footerToAddTo)
		{
			if (doneFirstFooterItem)
				footerToAddTo.Add(Gap);
			else
				doneFirstFooterItem = true;
		}

		/// <summary>
		/// Adds the text advert and then the image advert, each only if present and each placed
		/// through AddFooterGap.
		/// </summary>
		protected void AddAdvertising(List<Item[]> footerToAddTo)
		{
			if (!string.IsNullOrEmpty(eventObj.SplitsAdvertising))
			{
				AddFooterGap(footerToAddTo);
				footerToAddTo.Add(Item.CreateFullWidthText(GridFont, eventObj.SplitsAdvertising, Alignment.Left, true));
			}

			{
				Image advertisingImage = EventLogo.GetLogoImage(eventObj, EventLogo.LogoType.SplitsAdvertising);

				if (advertisingImage != null)
				{
					AddFooterGap(footerToAddTo);
					footerToAddTo.Add(Item.CreateFullWidthImage(advertisingImage, Alignment.Centre, true));
				}
			}
		}

		protected override Image ImageHeaderBanner
		{
			get
			{
				// With the option off, all four logo properties return null, including the generic
				// fallback below.
				if (!eventObj.GetSplitsPrintOption(SplitsPrintOptions.PrintLogo))
					return null;

				Image image = base.ImageHeaderBanner;

				// The generic banner from the application resources is used only on narrow paper;
				// wide paper with no event logo gets no banner.
				if (image == null && NarrowPaper)
				{
					// No logo. Print Generic Banner
					return Image.FromStream(Application.GetResourceStream("SplitsPrintLogo.png"));
				}

				return image;
			}
		}

		protected override Image ImageHeaderLeft
		{
			get
			{
				if (!eventObj.GetSplitsPrintOption(SplitsPrintOptions.PrintLogo))
					return null;
				return base.ImageHeaderLeft;
			}
		}

		protected override Image ImageHeaderRight
		{
			get
			{
				if (!eventObj.GetSplitsPrintOption(SplitsPrintOptions.PrintLogo))
					return null;
				return base.ImageHeaderRight;
			}
		}

		protected override Image ImageFooter
		{
			get
			{
				if (!eventObj.GetSplitsPrintOption(SplitsPrintOptions.PrintLogo))
					return null;
				return base.ImageFooter;
			}
		}
	}

	public abstract class PrintSplitsEntryBase : PrintSplitsBase
	{
		protected EntryEvent entry;
		protected InterimResultSettings irs;
		protected SplitsPrintOptions splitsPrintOptionsToUse;

		protected abstract string VariantName { get; }

		/// <summary>
		/// A supplied override replaces the event's options entirely before filtering.
		/// </summary>
		public PrintSplitsEntryBase(Application application, PrintJobParameters printJobParameters, EntryEvent entry, InterimResultSettings irs, SplitsPrintOptions? splitsPrintOptionsOverride)
			: base(application, printJobParameters, entry.Event)
		{
			this.entry = entry;
			this.irs = irs;

			if (splitsPrintOptionsOverride.HasValue)
				splitsPrintOptionsToUse = splitsPrintOptionsOverride.Value;
			else
				splitsPrintOptionsToUse = entry.Event.AllSplitsPrintOptions;

			// Clears each set flag that does not apply to the event; the set check before XOR
			// means XOR can only clear, e.g. a set CombinedEventResult the event cannot use is
			// removed.
			foreach (SplitsPrintOptions splitsPrintOption in Enum.GetValues(typeof(SplitsPrintOptions)))
			{
				if ((splitsPrintOptionsToUse & splitsPrintOption) != 0 && !SplitsPrintOptionsConstants.Applies(entry.Event, splitsPrintOption))
					splitsPrintOptionsToUse ^= splitsPrintOption;
			}
		}

		protected override string[] Titles
		{
			get
			{
				List<string> text = new List<string>(base.Titles);

				{
					// A null display name adds no name line at all, and so no n/c marker.
					string bibAndName = entry.Entry.NameForDisplay;

					if (bibAndName != null)
					{
						if (!NarrowPaper)
						{
							// Wide paper puts the bib before the name, e.g. "101 - Name"; narrow
							// paper shows the bib as a header item instead.
							string bibNumber = entry.BibNumberForDisplay(true).Number;

							if (!string.IsNullOrEmpty(bibNumber))
								bibAndName = bibNumber + " - " + bibAndName;
						}

						// " n/c" marks an entry that is not competitive for results.
						if (!entry.GetCompetitive(CompetitiveFlags.Results))
							bibAndName += " n/c";

						text.Add(bibAndName);
					}
				}

				if (entry.Event.IsRelay)
				{
					string name = entry.RelayTeam.TeamName;

					if (entry.RelayTeam.NonCompetitive)
						name += " n/c";

					text.Add(name);
				}

				return text.ToArray();
			}
		}

		protected override Item[][] Header
		{
			get
			{
				// Starts from the base header, then adds the label/value block, then the class and
				// course block.
				List<Item[]> header = new List<Item[]>(base.Header);

				List<KeyValuePair<string, string>> items = new List<KeyValuePair<string,string>>();

				if (NarrowPaper && eventObj.BibNumberApplies(true))
					items.Add(new KeyValuePair<string, string>(EntryEvent.BibNumberTypeLabel(eventObj, true), entry.BibNumberForDisplay(true).Number));

				if (entry.Event.CombinedEvent.ClubType != null)
					items.Add(new KeyValuePair<string, string>(entry.Event.CombinedEvent.ClubType.Label, entry.Club));

				if (entry.Event.CombinedEvent.UseCountry)
					items.Add(new KeyValuePair<string, string>("Country", entry.Country));

				if (entry.Event.CombinedEvent.CategoryType != null)
					items.Add(new KeyValuePair<string, string>(entry.Event.CombinedEvent.CategoryType.Label, entry.Entry.Category));

				if (entry.Event.IsRelay && entry.Event.RelayCategoryType != null)
					items.Add(new KeyValuePair<string, string>(entry.Event.RelayCategoryType.Label, entry.RelayTeam.Category));

				// An eligibility field is listed, with "Y", only when the entry is eligible; the
				// rest are left out.
				foreach (EligibilityConfig.EligibilityField eligibilityField in entry.Event.CombinedEvent.Eligibility)
				{
					if (entry.Entry.GetEligibility(eligibilityField))
						items.Add(new KeyValuePair<string, string>(eligibilityField.Name, "Y"));
				}

				// Shown only when handicap results apply to the class and the entry has a
				// handicap.
				if (HandicapTypeHelper.HandicapResultsApply(entry.Class) != 0 && entry.Entry.Handicap != null)
					items.Add(new KeyValuePair<string, string>(HandicapTypeHelper.HandicapName(entry.Class), entry.Entry.Handicap.Value.ToString()));

				foreach (CustomFieldsConfig.CustomFieldEvent customFieldDef in entry.Event.CombinedEvent.FilterCustomFields(CustomFieldsConfig.Visibility.Splits))
				{
					string valueAsString = entry.Entry.GetManualValueAsString(customFieldDef);
					// Custom fields with an empty or null value are skipped.
					if (!string.IsNullOrEmpty(valueAsString))
						items.Add(new KeyValuePair<string, string>(customFieldDef.CustomFieldName, valueAsString));
				}

				header.AddRange(FormatHeaderItems(GridFont, false, items.ToArray()));

				if (NarrowPaper)
					header.Add(Gap);

				{
					List<KeyValuePair<string, string>> table1Items = new List<KeyValuePair<string,string>>();

					// A relay entry can get two "Class" items, the relay class and the individual
					// class.
					if (entry.Event.IsRelay)
						table1Items.Add(new KeyValuePair<string, string>("Class", entry.RelayTeam.RelayClass.Name));
					if (entry.Class.ShouldPrintClassName)
						table1Items.Add(new KeyValuePair<string, string>("Class", entry.Class.Name));

					bool courseIncluded = false;

					// The course and its distance and climb appear only when the event has more
					// than one course.
					if (Course.CourseCount(entry.Event) > 1)
					{
						table1Items.Add(new KeyValuePair<string, string>("Course", entry.Class.Course.Name));
						courseIncluded = true;
					}
					// The variant appears only when the course has more than one variant; its text
					// comes from the subclass's VariantName.
					if (entry.Class.Course.Variants.Length > 1)
						table1Items.Add(new KeyValuePair<string, string>("Variant", VariantName));

					header.AddRange(FormatHeaderItems(MinorTitleFont, false, table1Items.ToArray()));

					if (courseIncluded)
					{
						string distanceClimb = MeasurementsHelper.MeasurementsToString(entry.Class.Course.Distance, entry.Class.Course.Climb);
						if (!string.IsNullOrEmpty(distanceClimb))
							header.Add(Item.CreateFullWidthText(GridFont, distanceClimb, Alignment.Left, false));
					}
				}

				return header.ToArray();
			}
		}

		/// <summary>
		/// Wide paper gives one line joining pairs with "; ", e.g. "Club: X; Country: Y", and
		/// ignores gridStyle. Narrow paper gives one line per pair, either "Key: Value" at full
		/// width or, in grid style, a 120-wide label column and a value column taking the rest of
		/// the page width.
		/// </summary>
		protected Item[][] FormatHeaderItems(Font font, bool gridStyle, KeyValuePair<string, string>[] items)
		{
			List<Item[]> lines = new List<Item[]>();

			if (!NarrowPaper)
			{
				lines.Add(Item.CreateFullWidthText(font, CommonFunctions.GenericJoin("; ", items,
					delegate(KeyValuePair<string, string> item)
					{
						return item.Key + ": " + item.Value;
					}),
					Alignment.Left, true));
			}
			else
			{
				foreach (KeyValuePair<string, string> item in items)
				{
					if (!gridStyle)
					{
						lines.Add(Item.CreateFullWidthText(font, item.Key + ": " + item.Value,
								Alignment.Left, true));
					}
					else
					{
						lines.Add(new Item[]
							{
								Item.CreateText(font, item.Key + ":", Alignment.Left, 120, false),
								Item.CreateText(font, item.Value, Alignment.Left, this.PageWidth - 120, false)
							});
					}
				}
			}

			return lines.ToArray();
		}

		protected override Item[][] Footer
		{
			get
			{
				List<Item[]> footer = new List<Item[]>();

				// The overall block needs the option, combined results being available and a
				// non-null combined result.
				bool printOverallResult = ((splitsPrintOptionsToUse & SplitsPrintOptions.CombinedEventResult) != 0);

				// Computed with the filtered options, so only applicable flags shape the position
				// details.
				CurrentPositionDetails currentPosition = entry.GetCurrentPosition(irs, true, splitsPrintOptionsToUse);

				if (printOverallResult && CombinedEventClass.CombinedResultsAvailable(entry.Event))
				{
					CombinedEventResult result = entry.CombinedEventResultClass;

					if (result != null)
					{
						string overallTitle = "Overall";

						if (!result.GetCompetitive(CompetitiveFlags.Results))
							overallTitle += " n/c";

						footer.Add(Item.CreateFullWidthText(MinorTitleFont, overallTitle, Alignment.Left, false));
						footer.Add(Item.CreateFullWidthText(MinorTitleFont, "Class: " + result.CombinedEventClass.Name, Alignment.Left, false));

						AddFooterGap(footer);

						// The total line comes first, then the handicap-adjusted total when
						// handicap results apply and the entry has a handicap.
						footer.Add(Item.CreateFullWidthText(MinorTitleFont, result.CombinedEventClass.LabelForTotal + ": " + result.OverallResultDisplay(false, null), Alignment.Left, false));

						if (HandicapTypeHelper.HandicapResultsApply(result.CombinedEventClass) != 0 && entry.Entry.Handicap != null)
							footer.Add(Item.CreateFullWidthText(MinorTitleFont, HandicapTypeHelper.HandicapName(result.CombinedEventClass) + " " + result.CombinedEventClass.LabelForTotal + ": " + result.OverallResultDisplay(true, null), Alignment.Left, false));
					}
				}

				if (currentPosition != null)
				{
					// Each position detail adds a gap-separated pair of lines: the position and
					// the leader.
					foreach (CurrentPositionDetails.PositionDetail positionDetail in currentPosition.AllPositionDetails)
					{
						AddFooterGap(footer);

						footer.Add(Item.CreateFullWidthText(GridFont, positionDetail.PositionString(currentPosition, false), Alignment.Left, true));
						footer.Add(Item.CreateFullWidthText(GridFont, positionDetail.LeaderString, Alignment.Left, true));
					}
				}

				// Advertising follows the positions, and the base footer is always added last.
				AddAdvertising(footer);

				footer.AddRange(base.Footer);

				return footer.ToArray();
			}
		}
	}
}
