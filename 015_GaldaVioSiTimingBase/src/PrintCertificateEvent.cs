/*
 * Prints single-event certificates for EntryEvent results, to a printer or a PDF stream. Print and
 * PDF check the layout first. A combined-event layout sends the result's combined result to
 * PrintCertificateCombinedEvent instead; otherwise only results with result data and no
 * disqualification print. PrintBatch filters the same way but does not reroute, so a combined
 * layout there makes the constructor throw. GetItemText resolves course, class, time, award,
 * speed, splits, score, laps, positions, complex scoring columns and relay details, returning null
 * where the class, result method or relay status does not apply.
 */
using System;
using System.IO;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
	public class PrintCertificateEvent : PrintCertificateEntryBase<EntryEvent>
	{
		/// <summary>
		/// Holds the same array passed to the base class, kept here so complex scoring export
		/// columns can be computed over the whole job.
		/// </summary>
		readonly EntryEvent[] results;
		/// <summary>
		/// Set after the first complex scoring lookup, so the job-wide column calculation runs at
		/// most once.
		/// </summary>
		bool gotComplexExportColumns = false;

		public static void Print(Application application, ConnectionString printer, EntryEvent result)
		{
			CheckConfig(result.Event);

			if(result.Event.CertificateLayout.CombinedEvent)
			{
				// Some Combined Event layouts can work when printed with the component Course/Class-based results!
				CombinedEventResult combinedResult = result.CombinedEventResultClass;
				// No combined result means no certificate, and no error is raised.
				if(combinedResult != null)
					PrintCertificateCombinedEvent.Print(application, printer, result.Event, combinedResult);
			}
			else
			{
				if (ResultOK(result))
					new PrintCertificateEvent(application, GetPrintJobParameters(application, printer, null, result.Entry.NameForDisplay, result.Event), result.Event, new[] { result }).Print();
			}
		}

		public static void PDF(Application application, Stream pdfStream, EntryEvent result)
		{
			CheckConfig(result.Event);

			if(result.Event.CertificateLayout.CombinedEvent)
			{
				// Some Combined Event layouts can work when printed with the component Course/Class-based results!
				CombinedEventResult combinedResult = result.CombinedEventResultClass;
				if(combinedResult != null)
					PrintCertificateCombinedEvent.PDF(application, pdfStream, result.Event, combinedResult);
			}
			else
			{
				if(ResultOK(result))
					new PrintCertificateEvent(application, GetPrintJobParameters(application, null, pdfStream, result.Entry.NameForDisplay, result.Event), result.Event, new[] { result }).Print();
			}
		}

		public static void PrintBatch(Application application, ConnectionString printer, Event eventObj, EntryEvent[] results)
		{
			EntryEvent[] okResults = Array.FindAll(results, delegate(EntryEvent findResult) { return ResultOK(findResult); });
			if(okResults.Length > 0)
				new PrintCertificateEvent(application, GetPrintJobParameters(application, printer, null, "Batch", eventObj), eventObj, okResults).Print();
		}

		/// <summary>
		/// Needs result data and no disqualification. Entries failing this are skipped in single
		/// prints and filtered out of batches.
		/// </summary>
		static bool ResultOK(EntryEvent result)
		{
			return result.GotResultData && !result.Result.Disq;
		}

		PrintCertificateEvent(Application application, PrintJobParameters printJobParameters, Event eventObj, EntryEvent[] results)
			: base(application, printJobParameters, eventObj, results)
		{
			this.results = results;
			CheckConfig(eventObj);

			if(eventObj.CertificateLayout.CombinedEvent)
				throw new InvalidOperationException("Cannot print an Event result with a Combined Event certificate layout!");
		}

		protected override string GetItemText(EntryEvent result, object item)
		{
			if(item is CertificateLayout.CertificateItemCourse)
				return (result.Class == null) ? null : result.Class.Course.Name;
			if(item is CertificateLayout.CertificateItemClass)
				return (result.Class == null) ? null : result.Class.Name;
			// Time appears only for time or live-event-monitor courses with a total time; a
			// missing class also gives null.
			if(item is CertificateLayout.CertificateItemTime)
			{
				// Print only for time-based events
				if(result.Class == null)
					return null;
				ResultMethod resultMethod = result.Class.Course.ResultMethod;
				if(resultMethod == ResultMethod.Time || resultMethod == ResultMethod.LiveEventMonitor)
				{
					TimeSpan? elapsedTime = result.Result.TotalTime;
					if(elapsedTime == null)
						return null;
					else
						return TimeFunctions.TimeSpanToTime(result.Result.TotalTime, (item as CertificateLayout.CertificateItemTime).Format, false);
				}
				else
					return null;
			}
			if(item is CertificateLayout.CertificateItemAwardLevel)
				return (result.Class == null) ? null : AwardLevel.GetAwardLevel(result);
			if(item is CertificateLayout.CertificateItemAverageSpeed)
			{
				// Rounded to a whole number with Math.Round's default banker's rounding: 14.6
				// gives "15" and 14.5 gives "14".
				double? speed = (result.Class == null) ? null : result.AverageSpeed;
				if(speed == null)
					return null;
				else
					return Math.Round((double)speed).ToString();
			}
			// Walks the splits in order, ignoring those without a course control number or with
			// published sequence "*". The first split with the From code sets the start time, and
			// the first with the To code ends the search. For example, From at 10:05:00 and To at
			// 10:12:30 print 7:30 in the item's format. If To comes before From, or a time is
			// missing, the item is null.
			if(item is CertificateLayout.CertificateItemSplit)
			{
				CertificateLayout.CertificateItemSplit split = item as CertificateLayout.CertificateItemSplit;

				string from = split.From;
				string to = split.To;
				string format = split.Format;

				TimeSpan? fromTimeSpan = null;
				foreach(StoredSplit storedSplit in result.Result.Splits)
				{
					if(storedSplit.CourseControlNumber != null
						&& storedSplit.PublishedSequence != "*")
					{
						if(storedSplit.PublishedCode == from && fromTimeSpan == null)
							fromTimeSpan = storedSplit.TimeOfDay;
						if(storedSplit.PublishedCode == to)
						{
							if((fromTimeSpan != null) && (storedSplit.TimeOfDay != null))
								return GaldaVio.Base.TimeFunctions.TimeSpanToTime(storedSplit.TimeOfDay - fromTimeSpan, format, false);
							else
								return null;
						}
					}
				}
				return null;
			}
			// Score and laps are formatted by the course, and only when its result method matches;
			// otherwise they give null.
			if(item is CertificateLayout.CertificateItemScore)
				return (result.Class != null && result.Class.Course.ResultMethod == ResultMethod.Points) ? result.Class.Course.FormatPoints(result.Result.FinalScore, true) : null;
			if(item is CertificateLayout.CertificateItemLaps)
				return (result.Class != null && result.Class.Course.ResultMethod == ResultMethod.Laps) ? result.Class.Course.FormatPoints(result.Result.LapsScore, true) : null;
			if(item is CertificateLayout.CertificateItemPosition)
			{
				CertificateLayout.CertificateItemPosition positionItem = item as CertificateLayout.CertificateItemPosition;

				if(result.Class == null)
					return null;

				// The item's Course flag ranks the entry within its course rather than its class,
				// against all entries of that course or class.
				ICourseClass courseClassObj = (positionItem.Course) ? (ICourseClass)result.Class.Course : result.Class;

				CurrentPositionDetails positionDetails = new CurrentPositionDetails(null);
				positionDetails.AddCurrentPositionEvent(result, courseClassObj, positionItem.Category, positionItem.Handicap,
							courseClassObj.GetEntries(null));

				return PositionText(positionItem, positionDetails.AllPositionDetails);
			}
			if(item is CertificateLayout.CertificateItemComplexScoringExportColumn)
			{
				CertificateLayout.CertificateItemComplexScoringExportColumn complexScoringExportColumn = item as CertificateLayout.CertificateItemComplexScoringExportColumn;
				if(result.Class != null && result.Class.CourseDetails.ComplexScoring)
				{
					// GetExportColumns runs over all results of the job before the first
					// per-result column lookup, and only once.
					if(!gotComplexExportColumns)
					{
						CalculatedResult.GetExportColumns(results);
						gotComplexExportColumns = true;
					}
					ExportColumn exportColumn = result.GetComplexScoringResultExportColumn(complexScoringExportColumn.ColumnTitle);
					if(exportColumn != null)
					{
						return exportColumn.Value(TimeFormatType.Display, false);
					}
				}
				return null;
			}
			// Relay items read the entry's relay team and give null for non-relay events.
			if(item is CertificateLayout.CertificateItemRelayClass)
			{
				if(eventObj.IsRelay)
					return result.RelayTeam.RelayClass.Name;
				else
					return null;
			}
			if(item is CertificateLayout.CertificateItemRelayTeamName)
			{
				if(eventObj.IsRelay)
					return result.RelayTeam.TeamName;
				else
					return null;
			}
			if(item is CertificateLayout.CertificateItemRelayTeamNumber)
			{
				if(eventObj.IsRelay)
					return result.RelayTeam.TeamNumber.ToString();
				else
					return null;
			}
			if(item is CertificateLayout.CertificateItemRelayLegAndParallelNumber)
			{
				if(eventObj.IsRelay)
					return result.RelayLegAndParallelNumber.Legend(result.RelayTeam.RelayClass);
				else
					return null;
			}
			if(item is CertificateLayout.CertificateItemRelayTime)
			{
				if(eventObj.IsRelay)
				{
					TimeSpan? elapsedTime = result.RelayTeam.GetResultTime(result.RelayLegAndParallelNumber.LegNumber);
					if(elapsedTime == null)
						return null;
					else
						return TimeFunctions.TimeSpanToTime(elapsedTime, (item as CertificateLayout.CertificateItemRelayTime).Format, false);
				}
				else
					return null;
			}

			return base.GetItemText(result, item);
		}
	}
}
