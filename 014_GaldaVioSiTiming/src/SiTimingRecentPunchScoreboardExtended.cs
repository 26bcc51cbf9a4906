/*
 * Abstract scoreboard of recent punches that adds columns for time of day, bib, relay team, name,
 * competitor, club, country flag, course, class and categories. A Columns object numbers the
 * columns; the instance passed to the constructor gives the base its column count. Each override
 * uses that instance to map a column number to a width, title, alignment or value.
 * OpenViewShowData caches course and class facts about the event before calling the base.
 * EnabledColumns combines those cached facts with event settings to choose the visible columns,
 * and GetResult turns one punch into a row.
 */
using GaldaVio.WinBase;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.Data;
using System.Collections.Generic;
using System.Linq;

namespace GaldaVio.SiTiming
{
	public abstract class SiTimingRecentPunchScoreboardExtended : SiTimingRecentPunchScoreboard
	{
		/// <summary>
		/// Each column is registered with the base collection as it is built, and NumberColumns
		/// from this object sizes the scoreboard and each result row.
		/// </summary>
		public class Columns : ColumnsBase
		{
			public Column TimeOfDay { get; private set; }
			public Column BibNumber { get; private set; }
			public Column RelayTeam { get; private set; }
			public Column Name { get; private set; }
			public Column Competitor { get; private set; }
			public Column Club { get; private set; }
			public Column Country { get; private set; }
			public Column Course { get; private set; }
			public Column Class { get; private set; }
			public Column RelayClass { get; private set; }
			public Column Category { get; private set; }
			public Column RelayCategory { get; private set; }

			public Columns():base(false)
			{
				TimeOfDay = new Column(columns);
				BibNumber = new Column(columns);
				RelayTeam = new Column(columns);
				Name = new Column(columns);
				Competitor = new Column(columns);
				Club = new Column(columns);
				Country = new Column(columns);
				Course = new Column(columns);
				Class = new Column(columns);
				RelayClass = new Column(columns);
				Category = new Column(columns);
				RelayCategory = new Column(columns);
			}
		}

		/// <summary>
		/// The same numbering the subclass passed in. Every lookup below compares a column number
		/// against it.
		/// </summary>
		private Columns columns;

		// cache
		private bool moreThanOneCourse;
		private bool anyTrueClasses;

		public SiTimingRecentPunchScoreboardExtended( SiTiming application, View parentView, Columns columns, bool testing ) : base( application, parentView, columns.NumberColumns, testing )
		{
			this.columns = columns;
		}

		protected override void OpenViewShowData()
		{
			Event e = DataTableCacheGet.Event;
			Course[] courses = Course.GetCoursesForEvent( e );
			Class[] classes = Class.GetClassesForEventFast( e, courses );

			// The test is !=1, so an event with zero courses also counts here, and the Course
			// column is shown.
			moreThanOneCourse = courses.Length!=1;
			anyTrueClasses = Class.AreAnyTrueClasses( classes );

			// The flags are set before the base call so that any later EnabledColumns call sees
			// values for the current event.
			base.OpenViewShowData();
		}

		/// <summary>
		/// Default widths in the scoreboard's units. Club width depends on the combined event, and
		/// any unmatched column gets 100.
		/// </summary>
		protected override int GetDefaultWidth( int columnNo )
		{
			if( columnNo == columns.TimeOfDay.Number ) return 10;
			if( columnNo == columns.BibNumber.Number ) return 8;
			if( columnNo == columns.RelayTeam.Number ) return 19;
			if( columnNo == columns.Name.Number ) return 19;
			if( columnNo == columns.Competitor.Number ) return 19;
			if( columnNo == columns.Club.Number ) return SiTimingScoreboard.DefaultClubWidth( DataTableCacheGet.Event.CombinedEvent );
			if( columnNo == columns.Country.Number ) return 3;
			if( columnNo == columns.Course.Number ) return 11;
			if( columnNo == columns.Class.Number ) return 11;
			if( columnNo == columns.RelayClass.Number ) return 11;
			if( columnNo == columns.Category.Number ) return 6;
			if( columnNo == columns.RelayCategory.Number ) return 11;
			return 100;
		}

		protected override bool GetRightAlign( int columnNo )
		{
			if( columnNo == columns.TimeOfDay.Number ) return true;
			return false;
		}

		protected override string GetColumnNameForColumnSelector( int columnNo )
		{
			if( columnNo == columns.TimeOfDay.Number ) return "Time of Day";
			if( columnNo == columns.BibNumber.Number ) return SiCard.BibNumberTypeLabel( DataTableCacheGet.Event, true );
			if( columnNo == columns.RelayTeam.Number ) return "Team Name";
			if( columnNo == columns.Name.Number ) return "Name";
			if( columnNo == columns.Competitor.Number ) return "Competitor";
			// Club and category labels come from the event's types and are empty when the type is
			// absent.
			if( columnNo == columns.Club.Number ) return DataTableCacheGet.Event.CombinedEvent.ClubType!=null ? DataTableCacheGet.Event.CombinedEvent.ClubType.Label : string.Empty;
			if( columnNo == columns.Country.Number ) return "Country";
			if( columnNo == columns.Course.Number ) return "Course";
			if( columnNo == columns.Class.Number ) return "Class";
			if( columnNo == columns.RelayClass.Number ) return "Relay Class";
			if( columnNo == columns.Category.Number ) return DataTableCacheGet.Event.CombinedEvent.CategoryType!=null ? DataTableCacheGet.Event.CombinedEvent.CategoryType.Label : string.Empty;
			// Named only for relay events that have a relay category type.
			if( columnNo == columns.RelayCategory.Number ) return DataTableCacheGet.Event.IsRelay && DataTableCacheGet.Event.RelayCategoryType!=null ? DataTableCacheGet.Event.RelayCategoryType.Label : string.Empty;
			return string.Empty;
		}

		protected override string Title( int columnNo )
		{
			// The country column shows a flag image, so its heading is blank while the column
			// selector still lists "Country".
			if( columnNo == columns.Country.Number ) return string.Empty;
			return base.Title( columnNo );
		}

		protected override ScoreboardParameters GetParameters
		{
			get
			{
				ScoreboardParameters parameters = base.GetParameters;
				// Marks the country column as an image, matching the flag filename that GetResult
				// puts in it.
				parameters.ImageColumns = new int[]{ columns.Country.Number };
				return parameters;
			}
		}

		protected override ScoreboardResult[] GetResult( PunchBaseToSiCard punch )
		{
			// A null return gives no row for a punch whose card is not linked.
			if( punch.SiCard == null ) return null;
			// Cells not set stay null. Examples are relay columns for individual events, Course
			// and Class when the entry has no class, and Competitor when there is none.
			ScoreboardResult[] newLine = new ScoreboardResult[columns.NumberColumns];
			newLine[columns.TimeOfDay.Number] = new ScoreboardResult( punch.SiCard.EntryEvent.Event.FormatTimespanTimeOfDay(TimeFormatType.Display,punch.Punch.CalculatedTimeOfDay,false) );
			newLine[columns.BibNumber.Number] = new ScoreboardResult( punch.SiCard.BibNumberForDisplay(true).Number );
			if( punch.SiCard.EntryEvent.Event.IsRelay )
			{
				newLine[columns.RelayTeam.Number] = new ScoreboardResult( punch.SiCard.EntryEvent.RelayTeam.TeamName );
				newLine[columns.RelayClass.Number] = new ScoreboardResult( punch.SiCard.EntryEvent.RelayTeam.RelayClass.Name );
				newLine[columns.RelayCategory.Number] = new ScoreboardResult( punch.SiCard.EntryEvent.RelayTeam.Category );
			}
			newLine[columns.Name.Number] = new ScoreboardResult( punch.SiCard.EntryEvent.Entry.NameForDisplay );
			if( punch.SiCard.Competitor != null ) newLine[columns.Competitor.Number] = new ScoreboardResult( punch.SiCard.Competitor.CompetitorRepresentation(true) );
			newLine[columns.Club.Number] = new ScoreboardResult( punch.SiCard.EntryEvent.Club );
			// Holds a flag image filename rather than the country text, to go with ImageColumns.
			newLine[columns.Country.Number] = new ScoreboardResult( FlagsHelper.GetFlagFilename( punch.SiCard.EntryEvent.Country ) );
			if( punch.SiCard.EntryEvent.Class != null )
			{
				newLine[columns.Course.Number] = new ScoreboardResult( punch.SiCard.EntryEvent.Class.Course.Name );
				newLine[columns.Class.Number] = new ScoreboardResult( punch.SiCard.EntryEvent.Class.Name );
			}
			newLine[columns.Category.Number] = new ScoreboardResult( punch.SiCard.EntryEvent.Entry.Category );
			return newLine;
		}

		protected override int[] EnabledColumns()
		{
			// Time of day and name are always shown. Relay events show team and relay class in
			// place of course and class. Course appears only when the event does not have exactly
			// one course, and Class only when true classes exist.
			List<int> result = new List<int>();
			result.Add( columns.TimeOfDay.Number );
			result.Add( columns.Name.Number );
			if( DataTableCacheGet.Event.BibNumberApplies(true) ) result.Add( columns.BibNumber.Number );
			if( DataTableCacheGet.Event.IsRelay )
			{
				result.Add( columns.RelayTeam.Number );
				result.Add( columns.RelayClass.Number );
				if( DataTableCacheGet.Event.RelayCategoryType!=null ) result.Add( columns.RelayCategory.Number );
			}
			else
			{
				if( moreThanOneCourse ) result.Add( columns.Course.Number );
				if( anyTrueClasses ) result.Add( columns.Class.Number );
			}
			if( DataTableCacheGet.Event.CombinedEvent.ClubType!=null ) result.Add( columns.Club.Number );
			if( DataTableCacheGet.Event.CombinedEvent.UseCountry ) result.Add( columns.Country.Number );
			if( DataTableCacheGet.Event.CombinedEvent.CategoryType!=null ) result.Add( columns.Category.Number );
			if( DataTableCacheGet.Event.CanShowCompetitorRepresentationOnSplit ) result.Add( columns.Competitor.Number );
			return result.ToArray();
		}
	}
}
