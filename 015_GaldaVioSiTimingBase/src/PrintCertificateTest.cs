/*
 * Prints a single alignment test page for an event's certificate layout, using sample values in
 * place of real results. One dummy object stands in as the only result, so exactly one page is
 * built, and DrawAlignmentBoxes is turned on. GetItemText fills each item type with fixed sample
 * text or with the longest course, class, award standard or relay class name in the event. This
 * lets the layout be checked against the widest text it may need to hold.
 */
using System;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
	public class PrintCertificateTest : PrintCertificateBase<object>
	{
		public static void Test(Application application, ConnectionString printer, Event eventObj)
		{
			// GetPrintJobParameters checks the layout, so a missing layout throws before the job
			// is built. Unlike the result printers, no check is made on the combined-event flag.
			PrintCertificateTest printTest = new PrintCertificateTest(application, GetPrintJobParameters(application, printer, null, "Test", eventObj), eventObj);

			printTest.Print();
		}

		PrintCertificateTest(Application application, PrintJobParameters printJobParameters, Event eventObj)
			: base(application, printJobParameters, eventObj, new[] { new object() })
		{
		}

		/// <summary>
		/// Turns on the half-page boxes that CreatePage draws, so the printed edges show the layout
		/// adjustment.
		/// </summary>
		protected override bool DrawAlignmentBoxes
		{
			get
			{
				return true;
			}
		}

		protected override string GetItemText(object result, object item)
		{
			if(item is CertificateLayout.CertificateItemName)
				return "Sample Tester";
			// Longest by character count, with the first name of a given length winning ties. An
			// event with no courses gives an empty string, which leaves the item off the page.
			if(item is CertificateLayout.CertificateItemCourse)
			{
				// Find longest course name.
				string maxLenResult = string.Empty;
				foreach(Course course in Course.GetCoursesForEvent(eventObj))
				{
					if(course.Name.Length > maxLenResult.Length)
						maxLenResult = course.Name;
				}
				return maxLenResult;
			}
			if(item is CertificateLayout.CertificateItemClass)
			{
				// Find longest class name.
				string maxLenResult = string.Empty;
				foreach(Class cls in Class.GetClassesForEvent(eventObj))
				{
					if(cls.Name.Length > maxLenResult.Length)
						maxLenResult = cls.Name;
				}
				return maxLenResult;
			}
			if(item is CertificateLayout.CertificateItemTime)
			{
				TimeSpan elapsedTime;
				// Relay events get a leg-length sample of 44 minutes 3.21 seconds; other events
				// get 5 hours 4 minutes 3.21 seconds.
				if(eventObj.IsRelay)
					elapsedTime = new TimeSpan(0, 0, 44, 3, 210);
				else
					elapsedTime = new TimeSpan(0, 5, 4, 3, 210);

				return TimeFunctions.TimeSpanToTime(elapsedTime, (item as CertificateLayout.CertificateItemTime).Format, false);
			}
			// Scans every award standard of every course and keeps the longest, so the widest
			// award text is tried.
			if(item is CertificateLayout.CertificateItemAwardLevel)
			{
				string maxLenResult = string.Empty;
				foreach(Course course in Course.GetCoursesForEvent(eventObj))
				{
					foreach(AwardLevel awardLevel in AwardLevel.GetAwardLevelsForCourse(course))
					{
						if(awardLevel.Standard.Length > maxLenResult.Length)
							maxLenResult = awardLevel.Standard;
					}
				}
				return maxLenResult;
			}
			if(item is CertificateLayout.CertificateItemAverageSpeed)
				return "15";
			if(item is CertificateLayout.CertificateItemSplit)
			{
				TimeSpan elapsedTime = new TimeSpan(0, 1, 2, 3, 450);

				return TimeFunctions.TimeSpanToTime(elapsedTime, (item as CertificateLayout.CertificateItemSplit).Format, false);
			}
			if(item is CertificateLayout.CertificateItemCategory)
			{
				// Uses the first valid category of the event's category type, or null when there
				// is no type or no categories.
				if((eventObj.CombinedEvent.CategoryType != null) && (eventObj.CombinedEvent.CategoryType.ValidCategories.Length > 0))
					return eventObj.CombinedEvent.CategoryType.ValidCategories[0];
				else
					return null;
			}
			if(item is CertificateLayout.CertificateItemClub)
			{
				if(eventObj.CombinedEvent.ClubType != null)
				{
					// Short sample club text when the club field allows at most 10 characters, a
					// longer one otherwise.
					if(eventObj.CombinedEvent.ClubType.MaxLength <= 10)
						return "EXOC";
					else
						return "Example Valley Runners";
				}
				else
					return null;
			}
			if(item is CertificateLayout.CertificateItemScore)
				return "567";
			if(item is CertificateLayout.CertificateItemLaps)
				return "12";
			if(item is CertificateLayout.CertificateItemPosition)
			{
				CertificateLayout.CertificateItemPosition positionItem = item as CertificateLayout.CertificateItemPosition;

				// A fixed sample position detail is fed through PositionText, so the item's
				// position type formatting runs as for real results.
				CurrentPositionDetails.PositionDetail posDetail = new CurrentPositionDetails.PositionDetail(positionItem.Course,
					"Course",
					new CategoryResultsCategories("FV40"),
					false,
					null,
					Position.ActualPosition(12, false, 12, 200),
					string.Empty
					);

				return PositionText(positionItem, new[] {
					posDetail
				});
			}
			if(item is CertificateLayout.CertificateItemCompetitorName)
			{
				if(eventObj.CombinedEvent.NameStyleType.UseCompetitorNames)
				{
					// Appends the item's competitor order; order 2, for example, prints
					// "Competitor Name2".
					return "Competitor Name" + (item as CertificateLayout.CertificateItemCompetitorName).CompetitorOrder.ToString();
				}
				else
					return null;
			}
			if(item is CertificateLayout.CertificateItemComplexScoringExportColumn)
			{
				return (item as CertificateLayout.CertificateItemComplexScoringExportColumn).ColumnTitle + " Value";
			}
			if(item is CertificateLayout.CertificateItemRelayClass)
			{
				if(eventObj.IsRelay)
				{
					// Find longest class name.
					string maxLenResult = string.Empty;
					foreach(RelayClass cls in RelayClass.GetClassesForEvent(eventObj))
					{
						if(cls.Name.Length > maxLenResult.Length)
							maxLenResult = cls.Name;
					}
					return maxLenResult;
				}
				else
					return null;
			}
			if(item is CertificateLayout.CertificateItemRelayTeamName)
			{
				if(eventObj.IsRelay)
					return "Example Relay Team";
				else
					return null;
			}
			if(item is CertificateLayout.CertificateItemRelayTeamNumber)
			{
				if(eventObj.IsRelay)
					return "301";
				else
					return null;
			}
			if(item is CertificateLayout.CertificateItemRelayLegAndParallelNumber)
			{
				if(eventObj.IsRelay)
					return "3";
				else
					return null;
			}
			if(item is CertificateLayout.CertificateItemRelayTime)
			{
				if(eventObj.IsRelay)
				{
					TimeSpan elapsedTime = new TimeSpan(0, 1, 54, 23, 710);

					return TimeFunctions.TimeSpanToTime(elapsedTime, (item as CertificateLayout.CertificateItemRelayTime).Format, false);
				}
				else
					return null;
			}
			// Event name, date and free text come from the base class, as for real certificates.
			return base.GetItemText(result, item);
		}
	}
}
