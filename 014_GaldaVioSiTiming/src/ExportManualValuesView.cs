/*
 * Exports manual values of entries to a CSV file through a view holding a filename control and a
 * write button, both created in DelayedBuild. WriteFile passes a callback to the filename control
 * that builds the CSV: a title row, then one row per entry that has at least one manual value. The
 * prototypes, the descriptions flag and the course selection come from members inherited from the
 * base view. Each row is keyed by bib number when the event uses bib numbers, otherwise by the
 * entry's first SI-Card number.
 */
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System;
using System.Linq;
using System.Windows.Forms;
using View = GaldaVio.WinBase.View;
using Button = GaldaVio.WinBase.Button;
using ManualValue = GaldaVio.SiTimingBase.ManualValue;

namespace GaldaVio.SiTiming
{
	public class ExportManualValuesView : ImportExportManualValuesViewBase, IWriteFileView
	{
		/// <summary>
		/// Assigned only in DelayedBuild, so WriteFile depends on the view having been built first.
		/// </summary>
		CsvControl filename;

		public ExportManualValuesView(SiTiming application, View parentView)
			: base(application, parentView)
		{
		}

		protected override void DelayedBuild()
		{
			base.DelayedBuild();

			filename = new CsvControl(this, false);
			filename.Label = "Filename";

			Button button = new Button(this);
			button.SetAction(WinAction.WriteFile);
		}

		public override string GetName()
		{
			return "Export Additional Values";
		}

		public void WriteFile()
		{
			filename.WriteFile(NameCommon, () =>
			{
				Event anEvent = DataTableCacheGet<Event>(); // we need to get the event while still in the UI thread, so do not use anEvent = GetEvent(); for this anywhere inside ExportCsv
				ManualValuePrototype[] mvps = manualValuePrototype.Value;
				Columns cs = new Columns(mvps.Length, descriptions.Value);

				CSV csv = new CSV(cs.NumberColumns);

				string[] template = csv.CreateLineTemplate();
				// The key column's title follows the same bib-number test that later chooses each
				// row's key value and the sort order.
				if (anEvent.BibNumberApplies(false))
				{
					template[cs.Key.Number] = EntryEvent.BibNumberTypeLabel(anEvent, false);
				}
				else
				{
					template[cs.Key.Number] = "SI-Card Number";
				}

				for (int i = 0; i < mvps.Length; i++)
				{
					// Prototype i fills column GetColumn(i), and its description, when enabled,
					// fills GetColumn(i, true).
					template[cs.Fields.GetColumn(i).Number] = mvps[i].Name;
					if (descriptions.Value)
					{
						template[cs.Fields.GetColumn(i, true).Number] = mvps[i].Name + " Description";
					}
				}
				csv.Titles = template;

				EntryEvent[] entries;

				if (course.ValueSelected)
				{
					entries = EntryEvent.GetEntriesByCourse(course.Value);
				}
				else
				{
					entries = EntryEvent.GetAllEntriesOnEventSiCardJoin(anEvent);
				}

				if (anEvent.BibNumberApplies(false))
				{
					Array.Sort(entries, new EntryEvent.EntryEventSorter(anEvent, EntryEvent.SortOrder.BibNumber));
				}
				else
				{
					Array.Sort(entries, new EntryEvent.EntryEventSorter(anEvent, EntryEvent.SortOrder.Category));
				}

				foreach (EntryEvent entryEvent in entries)
				{
					string[] line = csv.CreateLineTemplate();
					bool lineHasManualValues = false;

					for (int i = 0; i < mvps.Length; i++)
					{
						ManualValue.IManualValue mv;
						// IsEntryEvent chooses whether the value is read from the entry-event or
						// from its underlying entry.
						if (mvps[i].IsEntryEvent)
						{
							mv = entryEvent.GetManualValue(mvps[i].Name);
						}
						else
						{
							mv = entryEvent.Entry.GetManualValue(mvps[i].Name);
						}

						if (mv != null)
						{
							lineHasManualValues = true;
							line[cs.Fields.GetColumn(i).Number] = mv.StringValue(TimeFormatType.Display, anEvent, true);
							if (descriptions.Value)
							{
								line[cs.Fields.GetColumn(i, true).Number] = mv.Description;
							}
						}
					}

					// An entry with none of the listed values is left out, so a row is keyed only
					// when it is written.
					if (lineHasManualValues)
					{
						if (anEvent.BibNumberApplies(false))
						{
							line[cs.Key.Number] = entryEvent.BibNumberForDisplay(false).Number;
						}
						else
						{
							// Throwing here aborts the whole export, not just this entry.
							if (entryEvent.SiCards.Length == 0)
							{
								throw new InvalidOperationException("Cannot export entry because there are no bib numbers and entry has no SI-Cards.");
							}
							line[cs.Key.Number] = entryEvent.SiCards[0].CardNumber.ToString();
						}
						csv.AddLine(line);
					}
				}

				return csv;
			});
		}
	}
}
