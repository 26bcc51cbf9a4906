/*
 * Builds a CSV of every course's results for the Sky Running World Series. The view shows only
 * when the combined event has that special results format enabled. The Columns class fixes the
 * column set and adjusts the titles, and it adds a block of split columns sized to the course with
 * the most split-reporting controls. For each result, WriteFile asks GetCellValue for every column
 * and then overwrites the split cells with elapsed times. City, country of residence and e-mail
 * come from the entry's custom fields.
 */
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
	public class ExportSkyRunningWorldSeriesView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IWriteFileView
	{
		/// <summary>
		/// Custom field names, read through ManualValuePrototype.CustomFieldName.
		/// </summary>
		private const string CountryCustomFieldName = "CountryResidenceIOC";
		private const string EmailCustomFieldName = "EmailAddress";
		private CsvControl filename;

		public ExportSkyRunningWorldSeriesView(SiTiming application, View parentView)
			: base(application, parentView, false)
		{

		}

		protected override void DelayedBuild()
		{
			filename = new CsvControl(this, false, ";");
			filename.Label = "Filename";

			Button save = new Button(this);
			save.SetAction(WinAction.WriteFile);
		}

		public override string GetName()
		{
			return "Sky Running World Series Export";
		}

		/// <summary>
		/// Keeps the base decision, but hides the view whenever the event lacks the Sky Running
		/// World Series results format.
		/// </summary>
		protected override bool CanShowView()
		{
			bool canShowView = base.CanShowView();
			if (!DataTableCacheGet.Event.CombinedEvent.GetSpecialResultsFormat(SpecialResultsFormats.SkyRunningWorldSeries))
			{
				canShowView = false;
			}
			return canShowView;
		}

		/// <summary>
		/// Each column is created against the shared columns collection in the order written in the
		/// constructor. The split block comes last, after Bonus.
		/// </summary>
		private class Columns : ColumnsBase
		{
			public Column Pos { get; private set; }
			public Column No { get; private set; }
			public Column Service1 { get; private set; }
			public Column Name { get; private set; }
			public Column FirstName { get; private set; }
			public Column City { get; private set; }
			public Column ClubTeam { get; private set; }
			public Column Service2 { get; private set; }
			public Column Country { get; private set; }
			public Column Nationality { get; private set; }
			public Column Service3 { get; private set; }
			public Column Year { get; private set; }
			public Column Month { get; private set; }
			public Column Day { get; private set; }
			public Column Address { get; private set; }
			public Column ZIP { get; private set; }
			public Column Phone { get; private set; }
			public Column Email { get; private set; }
			public Column Gender { get; private set; }
			public Column Service4 { get; private set; }
			public Column Service5 { get; private set; }
			public Column Language { get; private set; }
			public Column Licence { get; private set; }
			public Column VOID { get; private set; }
			public Column TotalTime { get; private set; }
			public Column SWSID { get; private set; }
			public Column Points { get; private set; }
			public Column Bonus { get; private set; }

			public RepeatingColumn Splits { get; private set; }

			public Columns(int maxSplitTimes)
				:base(false)
			{
				this.Pos = new Column(this.columns);
				this.No = new Column(this.columns);
				this.Service1 = new Column(this.columns);
				this.Name = new Column(this.columns);
				this.FirstName = new Column(this.columns);
				this.City = new Column(this.columns);
				this.ClubTeam = new Column(this.columns);
				this.Service2 = new Column(this.columns);
				this.Country = new Column(this.columns);
				this.Nationality = new Column(this.columns);
				this.Service3 = new Column(this.columns);
				this.Year = new Column(this.columns);
				this.Month = new Column(this.columns);
				this.Day = new Column(this.columns);
				this.Address = new Column(this.columns);
				this.ZIP = new Column(this.columns);
				this.Phone = new Column(this.columns);
				this.Email = new Column(this.columns);
				this.Gender = new Column(this.columns);
				this.Service4 = new Column(this.columns);
				this.Service5 = new Column(this.columns);
				this.Language = new Column(this.columns);
				this.Licence = new Column(this.columns);
				this.VOID = new Column(this.columns);
				this.TotalTime = new Column(this.columns);
				this.SWSID = new Column(this.columns);
				this.Points = new Column(this.columns);
				this.Bonus = new Column(this.columns);

				// One repeating column per split, maxSplitTimes wide, so every row has room for
				// the longest course.
				Splits = new RepeatingColumn(this.columns, maxSplitTimes);
			}

			/// <summary>
			/// Adjusts the base titles. Any title containing "Service" is wrapped in brackets, so
			/// "Service1" becomes "[Service1]". Pos and No get a trailing dot. FirstName loses its
			/// spaces. Club / Team, E-mail and SWS-ID get fixed titles.
			/// </summary>
			protected override string ColumnTitle(Column col)
			{
				string title = base.ColumnTitle(col);
				if (title.Contains("Service"))
				{
					title = "[" + title + "]";
				}
				if (col == Pos || col == No)
				{
					title += ".";
				}
				if (col == FirstName)
				{
					title = title.Replace(" ", "");
				}
				if (col == ClubTeam)
				{
					title = "Club / Team";
				}
				if (col == Email)
				{
					title = "E-mail";
				}
				if (col == SWSID)
				{
					title = "SWS-ID";
				}
				return title;
			}
		}

		/// <summary>
		/// One line per result of every course, the split columns holding the elapsed time at
		/// each split-reporting control of the course, in course order.
		/// </summary>
		public void WriteFile()
		{
			filename.WriteFile(GetName(), delegate
			{
				Course[] courses = Course.GetCoursesForEvent(DataTableCacheGet.Event);
				int maxSplitTimes = 0;
				foreach (Course course in courses)
				{
					// The maximum split-reporting count over all courses sizes the repeating split
					// block.
					maxSplitTimes = System.Math.Max(maxSplitTimes, course.SplitsReportingCourse(null, false).Length);
				}
				Columns columns = new Columns(maxSplitTimes);
				CSV csv = new CSV(columns.NumberColumns);
				csv.AddLine(columns.Titles);
				foreach (Course course in courses)
				{
					CourseControl[] splitControls = course.SplitsReportingCourse(null, false);
					foreach (EntryEvent result in EntryEvent.GetResults(course).ReturnValue)
					{
						string[] line = csv.CreateLineTemplate();
						// Fills every cell, split cells included, which GetCellValue returns blank
						// so the loop below can fill them.
						for (int colNo = 0; colNo < columns.NumberColumns; colNo++)
						{
							line[colNo] = GetCellValue(result, columns, colNo);
						}
						for (int i = 0; i < splitControls.Length; i++)
						{
							// Takes the first split at this control that has a total, then breaks.
							// A control with no such split leaves its cell blank.
							foreach (StoredSplit split in result.Result.Splits)
							{
								if (split.CourseControlNumber != null && split.CourseControlNumber == splitControls[i].Number && split.Total != null)
								{
									// The i-th split control maps to the i-th repeating column.
									// The elapsed total is written with fractional seconds, like
									// the total time.
									line[columns.Splits.GetColumn(i).Number] = TimeFunctions.TimeSpanToTime(split.Total.Value, "HH:MM:SS.FFF", false);
									break;
								}
							}
						}
						csv.AddLine(line);
					}
				}
				return csv;
			});
		}

		/// <summary>
		/// Maps a column index to its text by testing the columns one at a time. Split columns and
		/// any index that matches no column give an empty string. Several columns always hold a
		/// constant or stay blank.
		/// </summary>
		private string GetCellValue(EntryEvent result, Columns columns, int colNo)
		{
			if (columns.Splits.ContainsColumnNo(colNo))
			{
				return string.Empty;
			}

			// Pos
			if (colNo == columns.Pos.Number)
			{
				if (result.Position != null && result.Position.GotResult)
				{
					int position = result.Position.PositionOrdinal;
					return position.ToString();
				}
				return string.Empty;
			}

			// No
			if (colNo == columns.No.Number)
			{
				return result.BibNumberForDisplay(true).Number;
			}

			// Service1
			if (colNo == columns.Service1.Number)
			{
				// Service1 is always "0".
				return "0";
			}

			// Name
			if (colNo == columns.Name.Number)
			{
				// Surname and forename come from the entry's first competitor.
				return result.Entry.Competitors[0].ForenameSurname.Surname;
			}

			// First name
			if (colNo == columns.FirstName.Number)
			{
				return result.Entry.Competitors[0].ForenameSurname.Forename;
			}

			// City
			if (colNo == columns.City.Number)
			{
				return result.Entry.GetManualValueAsString(TimeFormatType.Display, ManualValuePrototype.CustomFieldName("City"));
			}

			// Club / Team
			if (colNo == columns.ClubTeam.Number)
			{
				return result.Entry.Club;
			}

			// Service 2
			if (colNo == columns.Service2.Number)
			{
				return string.Empty;
			}

			// Country
			if (colNo == columns.Country.Number)
			{
				return result.Entry.GetManualValueAsString(TimeFormatType.Display, ManualValuePrototype.CustomFieldName(CountryCustomFieldName));
			}

			// Nationality (aka Club Country)
			if (colNo == columns.Nationality.Number)
			{
				return result.Entry.Country;
			}

			// Service 3
			if (colNo == columns.Service3.Number)
			{
				// Service3 writes "Men" or "Women" from the first competitor's gender. Any other
				// or unset gender gives a blank cell.
				if (result.Entry.Competitors[0].Gender != null)
				{
					switch (result.Entry.Competitors[0].Gender.Value)
					{
						case Gender.Male:
							return "Men";
						case Gender.Female:
							return "Women";
						default:
							return string.Empty;
					}
				}
				return string.Empty;
			}

			// Year
			if (colNo == columns.Year.Number)
			{
				// The date-of-birth parts are written without padding, so a birth in March gives
				// Month "3".
				if (result.Entry.Competitors[0].DateOfBirth != null)
				{
					int year = result.Entry.Competitors[0].DateOfBirth.Value.Year;
					return year.ToString();
				}
				return string.Empty;
			}

			// Month
			if (colNo == columns.Month.Number)
			{
				if (result.Entry.Competitors[0].DateOfBirth != null)
				{
					int month = result.Entry.Competitors[0].DateOfBirth.Value.Month;
					return month.ToString();
				}
				return string.Empty;
			}

			// Day
			if (colNo == columns.Day.Number)
			{
				if (result.Entry.Competitors[0].DateOfBirth != null)
				{
					return result.Entry.Competitors[0].DateOfBirth.Value.Day.ToString();
				}
				return string.Empty;
			}

			// Address
			if (colNo == columns.Address.Number)
			{
				return string.Empty;
			}

			// ZIP
			if (colNo == columns.ZIP.Number)
			{
				return string.Empty;
			}

			// Phone
			if (colNo == columns.Phone.Number)
			{
				return string.Empty;
			}

			// E-mail address
			if (colNo == columns.Email.Number)
			{
				return result.Entry.GetManualValueAsString(TimeFormatType.Display, ManualValuePrototype.CustomFieldName(EmailCustomFieldName));
			}

			// Gender
			if (colNo == columns.Gender.Number)
			{
				// The Gender column uses the words "Homme" and "Femme", unlike Service3.
				if (result.Entry.Competitors[0].Gender != null)
				{
					switch (result.Entry.Competitors[0].Gender.Value)
					{
						case Gender.Male:
							return "Homme";
						case Gender.Female:
							return "Femme";
						default:
							return string.Empty;
					}
				}
				return string.Empty;
			}

			// Service 4
			if (colNo == columns.Service4.Number)
			{
				return string.Empty;
			}

			// Service 5
			if (colNo == columns.Service5.Number)
			{
				// Service5 holds the constant "OUI" on every row.
				return "OUI";
			}

			// Language
			if (colNo == columns.Language.Number)
			{
				return string.Empty;
			}

			// Licence
			if (colNo == columns.Licence.Number)
			{
				return string.Empty;
			}

			// VOID
			if (colNo == columns.VOID.Number)
			{
				return string.Empty;
			}

			// Total Time
			if (colNo == columns.TotalTime.Number)
			{
				// Total time uses the same HH:MM:SS.FFF format as the splits and is blank when
				// there is no total.
				if (result.Result.TotalTime != null)
				{
					return TimeFunctions.TimeSpanToTime(result.Result.TotalTime.Value, "HH:MM:SS.FFF", false);
				}
				return string.Empty;
			}

			// SWSID
			if (colNo == columns.SWSID.Number)
			{
				return string.Empty;
			}

			// Points
			if (colNo == columns.Points.Number)
			{
				return string.Empty;
			}

			// Bonus
			if (colNo == columns.Bonus.Number)
			{
				return string.Empty;
			}

			// Fallback for an index that matches no named column.
			return string.Empty;
		}
	}
}
