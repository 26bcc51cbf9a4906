/*
 * Builds printed entry lists for an event. PrintEntries sorts every entry on the event, splits the
 * sorted run into groups by class, course, envelope or club (or one group for name and bib order),
 * and each group decides its own columns, titles, line layout and rows.
 * SiTimingPrintJobParticipant and its nested ParticipantGroup supply the shared bib, name, club,
 * country or flag, category and competitor-name columns, plus line wrapping that can stack Club
 * under Name. PrintEntriesBase adds class, course, SI-card, custom-field and per-competitor column
 * blocks. A group's column objects must exist before any ColumnApplies, ColumnTitle or LineToAddTo
 * call, because those methods compare against each column's Number.
 */
using System;
using System.Collections.Generic;

using GaldaVio.Base;
using GaldaVio.Data;

namespace GaldaVio.SiTimingBase
{
	public abstract class SiTimingPrintJobParticipant : SiTimingPrintJobEvent
	{
		/// <summary>
		/// Picks between the text Country column and the Flag image column; ParticipantGroup reads
		/// it by casting PrintJob.
		/// </summary>
		private bool printFlags;

		public SiTimingPrintJobParticipant(Application application, PrintJobParameters printJobParameters, Event eventObj, bool printFlags)
			: base(application, printJobParameters, eventObj)
		{
			this.printFlags = printFlags;
		}

		protected class EntriesParameters
		{
			/// <summary>
			/// Makes two passes. The first collects the names of visible custom fields with a
			/// non-empty manual value on at least one entry, and the largest competitor count. The
			/// second keeps the visible fields, in configured order, whose name was collected.
			/// Example: visible A, B, C where only B is ever filled gives CustomFieldsToPrint [B].
			/// With no results, no fields are kept and MaxCompetitors is 0.
			/// </summary>
			public static EntriesParameters Get(CombinedEvent combinedEvent, IGotEntry[] results)
			{
				List<string> customFieldNamesEvent = new List<string>();
				int maxCompetitorsOnEvent = 0;

				foreach (IGotEntry result in results)
				{
					foreach (CustomFieldsConfig.CustomFieldEvent custEvent in combinedEvent.VisibleCustomFields)
					{
						// Once any entry has shown a value for a field name, the remaining entries
						// are not checked for that name.
						if (!customFieldNamesEvent.Contains(custEvent.CustomFieldName))
						{
							string value = result.Entry.GetManualValueAsString(custEvent);

							if (!string.IsNullOrEmpty(value))
								customFieldNamesEvent.Add(custEvent.CustomFieldName);
						}
					}

					maxCompetitorsOnEvent = Math.Max(maxCompetitorsOnEvent, result.Entry.Competitors.Length);
				}

				List<CustomFieldsConfig.CustomFieldEvent> customFieldsToPrint = new List<CustomFieldsConfig.CustomFieldEvent>();

				// Matching is by name, so the output follows configuration order rather than the
				// order in which names were found.
				foreach (CustomFieldsConfig.CustomFieldEvent custEvent in combinedEvent.VisibleCustomFields)
				{
					if (customFieldNamesEvent.Contains(custEvent.CustomFieldName))
						customFieldsToPrint.Add(custEvent);
				}

				return new EntriesParameters(customFieldsToPrint.ToArray(), maxCompetitorsOnEvent);
			}

			private CustomFieldsConfig.CustomFieldEvent[] customFieldsToPrint;
			private int maxCompetitors;

			private EntriesParameters(CustomFieldsConfig.CustomFieldEvent[] customFieldsToPrint, int maxCompetitors)
			{
				this.customFieldsToPrint = customFieldsToPrint;
				this.maxCompetitors = maxCompetitors;
			}

			public CustomFieldsConfig.CustomFieldEvent[] CustomFieldsToPrint
			{
				get { return customFieldsToPrint; }
			}

			public int MaxCompetitors
			{
				get { return maxCompetitors; }
			}
		}

		protected abstract class ParticipantGroup<T1> : StandardFormatPrintJob.StandardFormatGroup<T1> where T1 : SiTimingPrintJobParticipant
		{
			private string bibNumberTypeLabel;
			private bool printCompetitorNames;
			private int maxNumCompetitors;
			private int nameLeft;

			protected Column BibNumber { get; private set; }

			protected Column Name { get; private set; }

			protected Column Club { get; private set; }

			protected Column Country { get; private set; }

			protected Column Flag { get; private set; }

			protected Column Category { get; private set; }

			protected Column CompetitorNames { get; set; }

			public ParticipantGroup(T1 printJob, string title, string bibNumberTypeLabel, bool printCompetitorNames, int maxNumCompetitors)
				: base(printJob, title)
			{
				this.bibNumberTypeLabel = bibNumberTypeLabel;
				this.printCompetitorNames = printCompetitorNames;
				this.maxNumCompetitors = maxNumCompetitors;
			}

			protected void CreateBasicColumns()
			{
				// Category is created here, but at this level ColumnApplies falls through to false
				// for it; PrintEntriesBaseGroup decides when it appears.
				BibNumber = new Column(columns);
				Name = new Column(columns);
				Club = new Column(columns);
				Country = new Column(columns);
				Flag = new Column(columns);
				Category = new Column(columns);
			}

			protected override bool ColumnApplies(int columnNo)
			{
				// Country and Flag exclude each other through printFlags, and both need the event
				// to use countries. Name always applies. A column not listed here falls to false.
				if (columnNo == BibNumber.Number)
					return !string.IsNullOrEmpty(bibNumberTypeLabel);
				else if (columnNo == Name.Number)
					return true;
				else if (columnNo == Club.Number)
					return PrintJob.eventObj.CombinedEvent.ClubType != null && PrintJob.eventObj.CombinedEvent.ClubType.Print;
				else if (columnNo == Country.Number)
					return !((SiTimingPrintJobParticipant)PrintJob).printFlags && PrintJob.eventObj.CombinedEvent.UseCountry;
				else if (columnNo == Flag.Number)
					return ((SiTimingPrintJobParticipant)PrintJob).printFlags && PrintJob.eventObj.CombinedEvent.UseCountry;
				else if (columnNo == CompetitorNames.Number)
					return printCompetitorNames;

				return false;
			}

			protected override Alignment ColumnAlign(int colNo)
			{
				// The flag image and the category are centred; every other column is left-aligned.
				if (colNo == Flag.Number)
					return Alignment.Centre;

				if (colNo == Category.Number)
					return Alignment.Centre;
				else
					return Alignment.Left;
			}

			protected override int? ColumnImageWidth(int columnNo)
			{
				// Gives the flag image cell a fixed width of 12; other columns keep the base
				// width.
				if (columnNo == Flag.Number)
					return 12;
				else
					return base.ColumnImageWidth(columnNo);
			}

			protected override string ColumnTitle(int colNo)
			{
				// Name gets no title at this level, so it returns the empty string. For
				// CompetitorNames, maxNumCompetitors of 1 gives "Competitor", and 0 or 2 or more
				// gives "Competitors".
				if (colNo == BibNumber.Number)
					return bibNumberTypeLabel;
				else if (colNo == Club.Number)
					return PrintJob.eventObj.CombinedEvent.ClubType != null ? PrintJob.eventObj.CombinedEvent.ClubType.Label : null;
				else if (colNo == Country.Number)
					return "Country";
				else if (colNo == Flag.Number)
					return string.Empty;
				else if(colNo == Category.Number)
					return PrintJob.eventObj.CombinedEvent.CategoryType.LabelForPrinting;
				else if (colNo == CompetitorNames.Number)
					return "Competitor" + (maxNumCompetitors == 1 ? string.Empty : "s");

				return string.Empty;
			}

			protected override int LineToAddTo(int columnNo)
			{
				// Starting from the base choice, moves the column down one line at a time until
				// its width fits within the page width on that line.
				int lineNo = base.LineToAddTo(columnNo);

				while (LineWidth(lineNo) + GetColumnWidthLayout(columnNo) > PrintJob.PageWidth)
					++lineNo;

				if (columnNo == Name.Number)
					nameLeft = LineWidth(0);

				// Only when the full layout, minus columns that always sit on their own lines, is
				// wider than the page does Club go onto a fresh line under Name.
				if (TotalWidth - WidthForcedSeparateLines > PrintJob.PageWidth && columnNo == Club.Number && ColumnApplies(Name.Number))
				{
					// Moves down at most one line. If that line is also occupied, no merge happens
					// and Club stays there.
					if (LineWidth(lineNo) != 0)
						++lineNo;

					if (LineWidth(lineNo) == 0)
					{
						bool merge = true;
						int clubWidth = GetColumnWidthLayout(columnNo);
						int nameWidth = GetColumnWidthLayout(Name.Number);

						if (clubWidth > nameWidth)
						{
							int width = LineWidth(GetColumnLineNo(Name.Number)) + clubWidth - nameWidth;

							if (width > PrintJob.PageWidth)
								merge = false;
						}

						if (merge)
						{
							// Both columns get the larger width, so Club lines up exactly under
							// Name.
							int allowedWidth = Math.Max(clubWidth, nameWidth);
							AddSpacer(lineNo, nameLeft);
							AdjustColumnWidthLayout(Name.Number, allowedWidth);
							AdjustColumnWidthLayout(columnNo, allowedWidth);
						}
					}
				}

				return lineNo;
			}

			/// <summary>
			/// Width of columns that are always placed on their own lines, left out of the overflow
			/// test in LineToAddTo; zero at this level.
			/// </summary>
			protected virtual int WidthForcedSeparateLines
			{
				get { return 0; }
			}

            /// <summary>
            /// Holds the per-row club, country, flag and competitor names. The flag filename is
            /// looked up only for a non-empty country and otherwise stays null.
            /// </summary>
            protected abstract class ParticipantGroupRow<T2> : GroupRow<T2> where T2 : ParticipantGroup<T1>
			{
				private string club;
				private string country;
				private string flagImage;
				private string[] competitorNames;

				public ParticipantGroupRow(T2 group, string club, string country, string[] competitorNames)
					: base(group)
				{
					this.club = club;
					this.country = country;

					if (!string.IsNullOrEmpty(country))
						flagImage = FlagsHelper.GetFlagFilename(country);

					this.competitorNames = competitorNames;
				}

				public override string ColumnValue(int colNo)
				{
					if (colNo == Group.Club.Number)
						return club;
					else if (colNo == Group.Flag.Number)
						return flagImage;
					else if (colNo == Group.Country.Number)
						return country;
					else if (colNo == Group.CompetitorNames.Number)
						return string.Join(", ", competitorNames);

					return string.Empty;
				}
			}
		}
	}

	public abstract class PrintEntriesBase : SiTimingPrintJobParticipant
	{
		public PrintEntriesBase(Application application, PrintJobParameters printJobParameters, Event eventObj, bool printFlags)
			: base(application, printJobParameters, eventObj, printFlags)
		{
		}

		protected abstract class PrintEntriesBaseGroup<T1> : ParticipantGroup<T1> where T1 : PrintEntriesBase
		{
			/// <summary>
			/// Returns null when bibs belong to competitors, which turns off the entry-level
			/// BibNumber column; those bibs appear in the per-competitor block instead.
			/// </summary>
			private static string BibNumberTypeLabel(Event eventObj)
			{
				if (eventObj.CombinedEvent.BibNumberTypeCompetitor != null)
					return null;

				return EntryEvent.BibNumberTypeLabel(eventObj, true);
			}

			/// <summary>
			/// Per-competitor blocks are used when cards go to specific competitors or bibs are per
			/// competitor. The constructor then switches off the joined CompetitorNames column.
			/// </summary>
			private static bool UseCompColumns(Event eventObj)
			{
				return eventObj.CombinedEvent.CardAllocation.SpecificCompetitor || eventObj.CombinedEvent.BibNumberTypeCompetitor != null;
			}

			private EntriesParameters entriesParameters;
			private EntryEvent[] entries;
			private bool gotTrueClasses;
			private int maxSiCards;
			private int maxSiCardsPerCompetitor;
			/// <summary>
			/// Highest line used by any non-competitor column, so competitor blocks can start below
			/// it.
			/// </summary>
			private int maxLineNumberNotCompetitors;

			protected Column Class { get; set; }

			protected Column Course { get; set; }

			protected Column SiCards { get; set; }

			protected RepeatingColumn CustomFields { get; private set; }

			protected RepeatingColumnPattern Competitors { get; private set; }

			/// <summary>
			/// Scans entries once to find whether any class prints its name, the most cards on one
			/// entry, and, when cards belong to competitors, the most cards held by one competitor
			/// in one entry.
			/// </summary>
			public PrintEntriesBaseGroup(T1 printJob, string title, EntriesParameters entriesParameters, EntryEvent[] entries)
				: base(printJob, title, BibNumberTypeLabel(printJob.eventObj), printJob.eventObj.CombinedEvent.NameStyleType.ShowCompetitorNames(entries) && !UseCompColumns(printJob.eventObj), entriesParameters.MaxCompetitors)
			{
				this.entriesParameters = entriesParameters;
				this.entries = entries;

				gotTrueClasses = false;
				maxSiCards = 0;
				maxSiCardsPerCompetitor = 0;

				foreach (EntryEvent entry in entries)
				{
					if (entry.Class != null && entry.Class.ShouldPrintClassName)
						gotTrueClasses = true;

					maxSiCards = Math.Max(maxSiCards, entry.SiCards.Length);

					if (printJob.eventObj.CombinedEvent.CardAllocation.SpecificCompetitor)
					{
						// A new dictionary for each entry keeps counts from adding up across
						// entries. Example: cards for A, A, B give A=2 and B=1, so the maximum is
						// 2.
						Dictionary<Competitor, int> siCardCountPerCompetitor = new Dictionary<Competitor, int>();

						foreach (SiCard siCard in entry.SiCards)
						{
							if (!siCardCountPerCompetitor.ContainsKey(siCard.Competitor))
								siCardCountPerCompetitor.Add(siCard.Competitor, 0);

							++siCardCountPerCompetitor[siCard.Competitor];
							maxSiCardsPerCompetitor = Math.Max(maxSiCardsPerCompetitor, siCardCountPerCompetitor[siCard.Competitor]);
						}
					}
				}
			}

			protected void CreateCustomFieldColumns()
			{
				CustomFields = new RepeatingColumn(columns, entriesParameters.CustomFieldsToPrint.Length);
			}

			protected void CreateCompetitorsColumns()
			{
				// Repeats a pattern of three columns once per possible competitor: position 0 is
				// the name, 1 the SI-card and 2 the bib.
				Competitors = new RepeatingColumnPattern(columns, entriesParameters.MaxCompetitors, 3);
			}

			public EntryEvent[] Entries
			{
				get { return entries; }
			}

			protected override bool ColumnApplies(int colNo)
			{
				if (Competitors.ContainsColumnNo(colNo))
				{
					// Competitor blocks apply only with two or more competitors and per-competitor
					// data. Each pattern position then depends on its own event setting.
					if (entriesParameters.MaxCompetitors < 2 || UseCompColumns(PrintJob.eventObj) == false)
						return false;

					switch (Competitors.GetPointersFromColumnNumber(colNo).PatternPtr)
					{
						case 0:
							return PrintJob.eventObj.CombinedEvent.NameStyleType.UseCompetitorNames;

						case 1:
							return PrintJob.eventObj.CombinedEvent.CardAllocation.SpecificCompetitor;

						case 2:
							return PrintJob.eventObj.CombinedEvent.BibNumberTypeCompetitor != null ? true : false;

						default:
							return false;
					}
				}
				else if (CustomFields.ContainsColumnNo(colNo))
					return true;
				else if (colNo == Category.Number)
					return PrintJob.eventObj.CombinedEvent.CategoryType != null;
				else if (colNo == SiCards.Number)
					return !PrintJob.eventObj.CombinedEvent.CardAllocation.SpecificCompetitor || entriesParameters.MaxCompetitors < 2;
				else if (colNo == Class.Number)
					return gotTrueClasses;
				else if (colNo == Course.Number)
					return true;
				else
					return base.ColumnApplies(colNo);
			}

			protected override string ColumnTitle(int colNo)
			{
				if (Competitors.ContainsColumnNo(colNo))
				{
					RepeatingColumnPattern.Pointers pointers = Competitors.GetPointersFromColumnNumber(colNo);
					// Competitor columns are numbered from 1 by repeat index, so the second
					// competitor's columns end in "2".
					string number = (pointers.RepeatPtr + 1).ToString(); 

					switch (pointers.PatternPtr)
					{
						case 0:
							return "Name " + number;

						case 1:
							// When no competitor holds more than one card the title is just
							// "SI-Card" with no number. Otherwise it becomes, for example,
							// "SI-Cards 2".
							return "SI-Card" + (maxSiCardsPerCompetitor == 1 ? string.Empty : "s " + number);

						case 2:
							return "Bib No. " + number;

						default: return string.Empty;
					}
				}
				else if (CustomFields.ContainsColumnNo(colNo))
					return entriesParameters.CustomFieldsToPrint[CustomFields.GetRepeatPtrFromColumnNumber(colNo)].CustomFieldName;
				else if (colNo == Name.Number)
					return "Name";
				else if (colNo == SiCards.Number)
					return "SI-Card" + (maxSiCards == 1 ? string.Empty : "s");
				else if (colNo == Class.Number)
					return "Class";
				else if (colNo == Course.Number)
					return "Course";
				else
					return base.ColumnTitle(colNo);
			}

			protected override int LineToAddTo(int columnNo)
			{
				int lineNo = base.LineToAddTo(columnNo);

				if (Competitors.ContainsColumnNo(columnNo))
					lineNo = Competitors.GetPointersFromColumnNumber(columnNo).RepeatPtr + 1 + maxLineNumberNotCompetitors;
				else
					maxLineNumberNotCompetitors = Math.Max(maxLineNumberNotCompetitors, lineNo);

				return lineNo;
			}

			protected override int WidthForcedSeparateLines
			{
				get
				{
					int total = base.WidthForcedSeparateLines;

					// Adds the widths of applicable competitor columns, which always sit on their
					// own lines, so the Club merge test ignores them.
					for (int i = 0; i < Competitors.NumberRepeats; ++i)
					{
						for (int j = 0; j < Competitors.NumberInPattern; ++j)
						{
							Column column = Competitors.GetColumn(i, j);

							if (ColumnApplies(column.Number) == true)
								total += GetColumnWidthLayout(column.Number);
						}
					}

					return total;
				}
			}

			protected override int[][] ColumnWidthGroupings
			{
				get
				{
					List<int[]> result = new List<int[]>(base.ColumnWidthGroupings);

					// Force vertical alignment of competitor blocks
					for (int i = 0; i < Competitors.NumberInPattern; ++i)
					{
						int[] block = new int[Competitors.NumberRepeats];

						for (int j = 0; j < Competitors.NumberRepeats; ++j)
							block[j] = Competitors.GetColumn(j, i).Number;

						result.Add(block);
					}

					return result.ToArray();
				}
			}

			protected abstract class PrintEntriesBaseGroupRow<T2> : ParticipantGroupRow<T2> where T2 : PrintEntriesBaseGroup<T1>
			{
				protected EntryEvent entry;

				public PrintEntriesBaseGroupRow(T2 group, EntryEvent entry)
					: base(group, entry.Club, entry.Country, entry.Entry.CompetitorNamesForDisplay)
				{
					this.entry = entry;
				}

				public override string ColumnValue(int colNo)
				{
					if (Group.Competitors.ContainsColumnNo(colNo))
					{
						RepeatingColumnPattern.Pointers pointers = Group.Competitors.GetPointersFromColumnNumber(colNo);
						Competitor[] competitors = entry.Entry.Competitors;
						// Entries with fewer competitors than the group's maximum get blank cells
						// in the extra blocks.
						if (pointers.RepeatPtr >= competitors.Length)
							return string.Empty;
						Competitor competitor = competitors[pointers.RepeatPtr];
						switch (pointers.PatternPtr)
						{
							case 0:
								return competitor.NameForDisplay;
							case 1:
								// Collects the cards whose competitor is this competitor. If none
								// match, the cell reads "Hire".
								List<string> cardNumbers = new List<string>();
								foreach (SiCard siCard in entry.SiCards)
									if (siCard.Competitor == competitor)
										cardNumbers.Add(siCard.CardNumber.ToString());
								return cardNumbers.Count == 0 ? "Hire" : string.Join(", ", cardNumbers);
							case 2:
								return competitor.BibNumberForDisplay(true).Number;
							default:
								return string.Empty;
						}
					}
					else if (Group.CustomFields.ContainsColumnNo(colNo))
						return entry.Entry.GetManualValueAsString(Group.entriesParameters.CustomFieldsToPrint[Group.CustomFields.GetRepeatPtrFromColumnNumber(colNo)]);
					else if (colNo == Group.BibNumber.Number)
						return entry.BibNumberForDisplay(true).Number;
					else if (colNo == Group.Name.Number)
						return entry.Entry.NameForDisplay;
					else if (colNo == Group.Category.Number)
						return entry.Entry.Category;
					else if (colNo == Group.SiCards.Number)
						return string.Join(", ", entry.CardNumbersForDisplay);
					else if (colNo == Group.Class.Number)
						return entry.Class != null ? entry.Class.Name : string.Empty;
					else if (colNo == Group.Course.Number)
						return entry.Class != null ? entry.Class.Course.Name : string.Empty;
					else
						return base.ColumnValue(colNo);
				}
			}
		}
	}

	public class PrintEntries : PrintEntriesBase
	{
		private EntryEvent.SortOrder sortOrder;
		private bool gotEnvelopeNumbers;

		public PrintEntries(Application application, PrintJobParameters printJobParameters, Event eventObj, bool printFlags, EntryEvent.SortOrder sortOrder)
			: base(application, printJobParameters, eventObj, printFlags)
		{
			this.sortOrder = sortOrder;
		}

		protected override string[] Titles
		{
			get
			{
				// Adds "Entries" after the base titles.
				return new List<string>(base.Titles)
				{
					"Entries"
				}.ToArray();
			}
		}

		protected override PrintReportBase.Group[] Groups
		{
			get
			{
				// Entries are sorted so that equal grouping keys sit next to each other before
				// they are cut into groups.
				EntryEvent[] entries = EntryEvent.GetAllEntriesOnEvent(eventObj);

				// The second sort key is left at the enum's default value.
				EntryEvent.SortOrder[] sortOrders = new EntryEvent.SortOrder[2];
				sortOrders[0] = sortOrder;

				Array.Sort(entries, new EntryEvent.EntryEventSorter(eventObj, sortOrders));

				// Must be set before any group is built, since every PrintEntriesGroup reads it
				// for the EnvelopeNumber column across the whole event.
				gotEnvelopeNumbers = false;

				foreach (EntryEvent entry in entries)
				{
					if (entry.Entry.EnvelopeNumber.HasValue)
					{
						gotEnvelopeNumbers = true;
						break;
					}
				}

				string lastValue = null;
				List<EntryEvent> entryPrintGroup = new List<EntryEvent>();
				List<PrintEntriesGroup> groups = new List<PrintEntriesGroup>();

				foreach (EntryEvent entry in entries)
				{
					string value = "";

					// The key becomes the group title. Entries without a class get an empty key.
					// Name and BibNumber orders give every entry an empty key, so there is one
					// untitled group. An unlisted order throws.
					switch (sortOrder)
					{
						case EntryEvent.SortOrder.Class:
							if (entry.Class != null)
								value = entry.Class.Name;
							break;

						case EntryEvent.SortOrder.Course:
							if (entry.Class != null)
								value = entry.Class.Course.Name;
							break;

						case EntryEvent.SortOrder.EnvelopeNumber:
							if (entry.Entry.EnvelopeNumber != null)
								value += "Envelope " + entry.Entry.EnvelopeNumber.Value;

							break;

						case EntryEvent.SortOrder.Club:
							value = entry.Club;
							break;

						case EntryEvent.SortOrder.Name:
						case EntryEvent.SortOrder.BibNumber:
							value = string.Empty;
							break;

						default:
							throw new ApplicationException("Unknown order by.");
					}

					// Before the first entry lastValue is null, so the first entry always opens a
					// group. Example: sorted classes A, A, B give group "A" with 2 rows and group
					// "B" with 1.
					if (lastValue == null || value != lastValue)
					{
						if (entryPrintGroup.Count != 0)
							groups.Add(new PrintEntriesGroup(this, lastValue, entryPrintGroup.ToArray()));

						// The finished run was already copied by ToArray, so clearing the list
						// does not empty the built group.
						entryPrintGroup.Clear();
						lastValue = value;
					}

					entryPrintGroup.Add(entry);
				}

				// Flushes the last run, which the loop never closes.
				if (entryPrintGroup.Count != 0)
					groups.Add(new PrintEntriesGroup(this, lastValue, entryPrintGroup.ToArray()));

				return groups.ToArray();
			}
		}

		#region PrintEntriesGroup

		private class PrintEntriesGroup : PrintEntriesBaseGroup<PrintEntries>
		{
			private Column EnvelopeNumber { get; set; }

			/// <summary>
			/// EntriesParameters is computed from this group's entries alone. CompetitorNames is
			/// assigned before any base ColumnApplies call needs it, and the competitor columns are
			/// created last, as LineToAddTo expects.
			/// </summary>
			public PrintEntriesGroup(PrintEntries printJob, string title, EntryEvent[] entries)
				: base(printJob, title, EntriesParameters.Get(printJob.eventObj.CombinedEvent, entries), entries)
			{
				CreateBasicColumns();
				SiCards = new Column(columns);
				CreateCustomFieldColumns();
				Class = new Column(columns);
				Course = new Column(columns);
				EnvelopeNumber = new Column(columns);
				CompetitorNames = new Column(columns);
				CreateCompetitorsColumns();
			}

			protected override bool ColumnApplies(int colNo)
			{
				// Shown in every group whenever any entry on the event has an envelope number,
				// even if none in this group does.
				if (colNo == EnvelopeNumber.Number)
					return PrintJob.gotEnvelopeNumbers;

				return base.ColumnApplies(colNo);
			}

			protected override string ColumnTitle(int colNo)
			{
				if (colNo == EnvelopeNumber.Number)
					return "Envelope Number";

				return base.ColumnTitle(colNo);
			}

			protected override GroupRow[] Rows
			{
				get
				{
					// One row per entry, in the sorted order kept from Groups.
					List<PrintEntriesGroupRow> grps = new List<PrintEntriesGroupRow>();

					foreach (EntryEvent entry in Entries)
						grps.Add(new PrintEntriesGroupRow(this, entry));

					return grps.ToArray();
				}
			}

			#region PrintEntriesGroupRow

			private class PrintEntriesGroupRow : PrintEntriesBaseGroupRow<PrintEntries.PrintEntriesGroup>
			{
				public PrintEntriesGroupRow(PrintEntries.PrintEntriesGroup group, EntryEvent entry)
					: base(group, entry)
				{
				}

				public override string ColumnValue(int colNo)
				{
					// An entry without an envelope number prints an empty cell.
					if (colNo == Group.EnvelopeNumber.Number)
						return entry.Entry.EnvelopeNumber != null ? entry.Entry.EnvelopeNumber.Value.ToString() : string.Empty;
					else
						return base.ColumnValue(colNo);
				}
			}

			#endregion
		}

		#endregion
	}
}
