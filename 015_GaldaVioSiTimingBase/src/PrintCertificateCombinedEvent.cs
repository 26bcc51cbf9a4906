/*
 * Prints combined-event certificates, one page per CombinedEventResult, to a printer or a PDF
 * stream. The static entry points drop results that are not OK over all events before building the
 * job, so a batch with none OK prints nothing. The constructor rejects layouts not marked for
 * combined events, and also combined events that are single events. GetItemText resolves course,
 * class, time, score, laps and position items from the combined result and passes any other item
 * to the entry-level base.
 */
using System;
using System.IO;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
	public class PrintCertificateCombinedEvent : PrintCertificateEntryBase<CombinedEventResult>
	{
		public static void Print(Application application, ConnectionString printer, Event eventObj, CombinedEventResult result)
		{
			if(ResultOK(result))
				new PrintCertificateCombinedEvent(application, GetPrintJobParameters(application, printer, null, result.Entry.NameForDisplay, eventObj), eventObj, new[] { result }).Print();
		}

		public static void PDF(Application application, Stream pdfStream, Event eventObj, CombinedEventResult result)
		{
			if(ResultOK(result))
				new PrintCertificateCombinedEvent(application, GetPrintJobParameters(application, null, pdfStream, result.Entry.NameForDisplay, eventObj), eventObj, new[] { result }).Print();
		}

		public static void PrintBatch(Application application, ConnectionString printer, Event eventObj, CombinedEventResult[] results)
		{
			CombinedEventResult[] okResults = Array.FindAll(results, delegate(CombinedEventResult findResult) { return ResultOK(findResult); });
			if(okResults.Length > 0)
				new PrintCertificateCombinedEvent(application, GetPrintJobParameters(application, printer, null, "Batch", eventObj), eventObj, okResults).Print();
		}

		/// <summary>
		/// A result qualifies only when OKOverallAllEvents is set; a single print of any other
		/// result is skipped silently.
		/// </summary>
		static bool ResultOK(CombinedEventResult combinedEventResult)
		{
			return combinedEventResult.OKOverallAllEvents;
		}

		PrintCertificateCombinedEvent(Application application, PrintJobParameters printJobParameters, Event eventObj, CombinedEventResult[] results)
			: base(application, printJobParameters, eventObj, results)
		{
			// Runs after the base constructor has stored the fields, so an invalid layout throws
			// before any page is built.
			CheckConfig(eventObj);

			if(!eventObj.CertificateLayout.CombinedEvent)
				throw new InvalidOperationException("Cannot print a Combined Event result without a Combined Event certificate layout!");
			if(eventObj.CombinedEvent.IsSingleEvent)
				throw new InvalidOperationException("Cannot print a Combined Event result for a Single Event!");
		}

		protected override string GetItemText(CombinedEventResult result, object item)
		{
			if(item is CertificateLayout.CertificateItemCourse)
			{
				CombinedEventClass cec = GetCourseOrClass(result, true);
				if(cec != null)
					return cec.Name;
				else
					return null;
			}
			if(item is CertificateLayout.CertificateItemClass)
			{
				CombinedEventClass cec = GetCourseOrClass(result, false);
				if(cec != null)
					return cec.Name;
				else
					return null;
			}
			// Time is shown only when the representative course uses time or live-event-monitor
			// scoring and a total time exists; a missing representative course gives null.
			if(item is CertificateLayout.CertificateItemTime)
			{
				// Print only for time-based events
				if(result.CombinedEventClass.CourseForRepresentation == null)
					return null;
				ResultMethod resultMethod = result.CombinedEventClass.CourseForRepresentation.ResultMethod;
				if(resultMethod == ResultMethod.Time || resultMethod == ResultMethod.LiveEventMonitor)
				{
					if(result.TotalTime() == null)
						return null;
					else
						return TimeFunctions.TimeSpanToTime(result.TotalTime(), (item as CertificateLayout.CertificateItemTime).Format, false);
				}
				else
					return null;
			}
			// Score and laps use the same overall result display, chosen by the representative
			// course's result method; any other method gives null.
			if(item is CertificateLayout.CertificateItemScore)
			{
				// Print only for points-based events
				return (result.CombinedEventClass.CourseForRepresentation != null
					&& result.CombinedEventClass.CourseForRepresentation.ResultMethod == ResultMethod.Points) ?
						result.OverallResultDisplay(false) : null;
			}
			if(item is CertificateLayout.CertificateItemLaps)
			{
				// Print only for laps-based events
				return (result.CombinedEventClass.CourseForRepresentation != null
					&& result.CombinedEventClass.CourseForRepresentation.ResultMethod == ResultMethod.Laps) ?
						result.OverallResultDisplay(false) : null;
			}
			// When no matching course or class is found, no positions are added and PositionText
			// returns an empty string, so the item is omitted.
			if(item is CertificateLayout.CertificateItemPosition)
			{
				CertificateLayout.CertificateItemPosition positionItem = item as CertificateLayout.CertificateItemPosition;

				CurrentPositionDetails positionDetails = new CurrentPositionDetails(null);
				CombinedEventClass cec = GetCourseOrClass(result, positionItem.Course);
				if(cec != null)
					positionDetails.AddCurrentPositionCombinedEvent(result.Entry, cec, positionItem.Category, positionItem.Handicap, false);

				return PositionText(positionItem, positionDetails.AllPositionDetails);
			}
			return base.GetItemText(result, item);
		}

		/// <summary>
		/// Returns the result's own combined class when it already has the wanted basis (course or
		/// class). Otherwise it takes the entry's possible classes of that basis, but only when
		/// there is exactly one. None or several give null, so the course or class item prints
		/// nothing.
		/// </summary>
		CombinedEventClass GetCourseOrClass(CombinedEventResult result, bool wantCourseBased)
		{
			if(wantCourseBased == result.CombinedEventClass.CourseBased)
				return result.CombinedEventClass;
			CombinedEventClass[] possibleClasses = result.Entry.PossibleClassesForResults(eventObj, wantCourseBased);
			if(possibleClasses.Length == 1)
				return possibleClasses[0];
			return null;
		}
	}
}
