/*
 * Shows a results grid for one chosen result item of a course, such as a relay leg or a score
 * checkpoint, narrowed by course or class, categories, handicap and eligibility. Subclasses supply
 * the items per course, their sort order, the ordered results and the time text shown; columns,
 * filtering and selection tracking are handled here. Opening the view sizes the columns to the
 * event's visible custom fields, loads the courses, refills the item dropdown and then fills the
 * grid. A course or class change repeats both steps, while other selection changes only refill the
 * grid. The settingResultThingOnRefresh flag keeps the dropdown's own change event from running
 * while it is being refilled.
 */
using System.Collections.Generic;
using System.Linq;
using GaldaVio.WinBase;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
  public abstract class SingleResultsViewBase : View<SiTiming>, IRefreshView
  {
    /// <summary>
    /// Column layout built in OpenViewShowData; Refresh and the column helpers use it, so they need
    /// the view to have been opened first.
    /// </summary>
    private Columns columns;
    private CourseClassSelectionHelper courseClassSelectionHelper;
    private CourseClassResultsSelectionControl courseClassSelector;
    private DropDownList<string> resultThing; // will fill with leg/checkpoint/X-Y for relay/score
    private GridNoData results;
    /// <summary>
    /// True while RefreshResultsThings rewrites resultThing, so ChangeResultThing ignores the
    /// change events that rewrite fires.
    /// </summary>
    private bool settingResultThingOnRefresh;

    public SingleResultsViewBase( SiTiming application, View parentView ) : base( application, parentView, false ) {}

    protected override void DelayedBuild()
    {
      courseClassSelectionHelper = new CourseClassSelectionHelper();
      courseClassSelector = new CourseClassResultsSelectionControl( this, courseClassSelectionHelper );
      courseClassSelector.ChangeCourseClass = ChangeCourseClass;
      courseClassSelector.Selections.ChangeSelection = ChangeSelection;
      resultThing = new DropDownList<string>( this );
      resultThing.Label = ResultsName;
      resultThing.ChangeDelegate = ChangeResultThing;
      CreateExtraSelectionControls();
      // The grid starts with no custom field columns; OpenViewShowData redimensions it once the
      // event and its custom fields are known.
      results = new GridNoData( this, new Columns(0).NumberColumns );
    }

    protected abstract string ResultsName { get; } // see fields/methods below

    public override string GetName() {return "Single "+ResultsName+" Results";} // preferably with * as the last character - ideally same as the menu

    protected override void OpenViewShowData()
    {
      base.OpenViewShowData();
      Event eventObj = DataTableCacheGet<Event>();
      // Rebuilt on every open because the number of custom field columns follows the current
      // event's visible custom fields.
      columns = new Columns( eventObj.CombinedEvent.VisibleCustomFields.Length );
      results.Redimension( columns.NumberColumns );
      int[] columnWidths = new int[columns.NumberColumns];
      for ( int i = 0; i < columns.NumberColumns; i++ )
        columnWidths[i] = ColumnWidth( i );
      results.setColumnWidths( columnWidths );
      courseClassSelectionHelper.GetCourses( eventObj );
      courseClassSelector.Configure();
      // The dropdown must be refilled before Refresh, since Refresh reads resultThing.Value and
      // shows nothing when it is empty.
      RefreshResultsThings();
      Refresh();
    }

    private void ChangeCourseClass( ICourseClass courseClass ) // user changed course/class selection
    {
      RefreshResultsThings();
      Refresh();
    }

    private void ChangeSelection()
    {
      Refresh();
    }

    private void ChangeResultThing() // user changed results selection
    {
      // Only reacts to the user's own changes; a change made during RefreshResultsThings already
      // refreshes the extra controls there and is followed by the caller's Refresh.
      if ( !settingResultThingOnRefresh )
      {
        RefreshExtraSelectionControls( courseClassSelector.CourseClass, resultThing.Value );
        Refresh();
      }
    }

    private void RefreshResultsThings() // refresh resultThing to reflect available results based on course/class selection
    {
      settingResultThingOnRefresh = true;
      // The previous choice is kept only if some offered course still has it. Example: "Leg 2" was
      // chosen and the newly picked course offers only "Leg 1" and "Leg 3", so the value becomes
      // null and the grid stays empty until the user picks again.
      string currentValue = resultThing.Value; // keep this for after refresh
      List<string> resultsThings = new List<string>();
      Course[] courses;
      // With a course or class picked only its course is asked for items; otherwise every course
      // is, and an item offered by several courses is listed once.
      if ( courseClassSelector.CourseClass != null )
        courses = new Course[] {courseClassSelector.CourseClass.CourseDetails};
      else
        courses = courseClassSelectionHelper.AllCourses;
      bool foundCurrentValue = false;
      foreach ( Course course in courses )
        foreach ( string resultsThing in GetResultsThings( course ) )
        {
          if ( !resultsThings.Contains( resultsThing ) )
            resultsThings.Add( resultsThing );
          if ( !string.IsNullOrEmpty( currentValue ) && resultsThing == currentValue )
            foundCurrentValue = true;
        }
      string[] stringResultsThings = resultsThings.ToArray();
      // The multiple-courses flag lets the subclass sort differently when items from different
      // courses are merged.
      SortResultsThings( stringResultsThings, courses.Length > 1 );
      resultThing.SetDataDirect( stringResultsThings );
      if ( !foundCurrentValue )
        resultThing.Value = null;
      else
        resultThing.Value = currentValue;
      // Cleared before RefreshExtraSelectionControls so the extra controls see the final dropdown
      // value.
      settingResultThingOnRefresh = false;
      RefreshExtraSelectionControls( courseClassSelector.CourseClass, resultThing.Value );
    }

    public void Refresh() // refresh the rows based on current selections effective before/now
    {
      List<GridNoData.GridNoDataRow> rows = new List<GridNoData.GridNoDataRow>();
      // With no item chosen the grid is emptied and its titles and hidden columns stay as they
      // were.
      if ( !string.IsNullOrEmpty( resultThing.Value ) )
      {
        Event eventObj = DataTableCacheGet<Event>();
        string[] titles = new string[columns.NumberColumns];
        bool[] columnHides = new bool[columns.NumberColumns];
        for ( int i = 0; i < columns.NumberColumns; i++ )
        {
          titles[i] = ColumnTitle( eventObj, i );
          columnHides[i] = ! ColumnApplies( eventObj, i );
        }
        results.SetTitles( titles );
        results.SetColumnHides( columnHides );
        EntryEvent[] entries;
        // A picked course or class gives its entries filtered by the chosen categories; otherwise
        // entries come from every course that offers the chosen item, with no category filter.
        if ( courseClassSelector.CourseClass != null )
        {
          entries = courseClassSelector.CourseClass.GetEntries( null );
          entries = Entry.FilterCategories( entries, courseClassSelector.Selections.Categories );
        }
        else
        {
          List<EntryEvent> coursesEntries = new List<EntryEvent>();
          foreach ( Course course in courseClassSelectionHelper.AllCourses )
          {
            if ( new List<string>( GetResultsThings( course ) ).Contains( resultThing.Value ) )
              coursesEntries.AddRange( course.GetEntries( null ) );
          }
          entries = coursesEntries.ToArray();
        }
        // Both paths then get the handicap filter and, unless non-eligible entries are to be kept
        // as non-competitive, the eligibility filter on the selected field.
        if ( courseClassSelector.Selections.Handicap )
          entries = Entry.FilterHandicapOnly( entries );
        if ( courseClassSelector.Selections.Eligibility != null && !courseClassSelector.Selections.Eligibility.IncludeNonEligibleAsNonComp )
          entries = EntryEvent.FilterEntriesForNonEligible( entries, courseClassSelector.Selections.Eligibility.Field );
        // GetResults decides which entries appear and in what order; each one becomes a grid row.
        foreach ( EntryEvent entry in GetResults( entries, courseClassSelector.Selections.Handicap, courseClassSelector.Selections.Eligibility, resultThing.Value ) )
        {
          // Sized by the grid's own column count, which Redimension set to columns.NumberColumns
          // in OpenViewShowData.
          string[] cols = new string[results.getColumnCount()];
          for ( int i = 0; i < columns.NumberColumns; i++ )
            cols[i] = ColumnValue( entry, i );
          rows.Add( new GridNoData.GridNoDataRow( cols ) );
        }
      }
      results.SetData( rows.ToArray() );
    }

    /// <summary>
    /// All four column helpers test custom field columns first and then each fixed column by
    /// number; any other column number yields an empty title, false, zero width or an empty value.
    /// </summary>
    private string ColumnTitle( Event eventObj, int columnNo )
    {
      // GetRepeatPtrFromColumnNumber converts the grid column into an index into
      // VisibleCustomFields.
      if ( columns.CustomFields.ContainsColumnNo( columnNo ) )
        return eventObj.CombinedEvent.VisibleCustomFields[columns.CustomFields.GetRepeatPtrFromColumnNumber( columnNo )].CustomFieldName;
      else if ( columnNo == columns.Position.Number )
        return "Pos.";
      else if ( columnNo == columns.BibNumber.Number )
        return EntryEvent.BibNumberTypeLabel( eventObj, true );
      else if ( columnNo == columns.Name.Number )
        return "Name";
      else if ( columnNo == columns.Club.Number )
      {
        // Without a club type the title is blank, and ColumnApplies hides the column as well.
        if ( eventObj.CombinedEvent.ClubType != null )
          return eventObj.CombinedEvent.ClubType.Label;
        return string.Empty;
      }
      else if ( columnNo == columns.Country.Number )
        return "Country";
      else if ( columnNo == columns.Course.Number )
        return "Course";
      else if ( columnNo == columns.Class.Number )
        return "Class";
      else if ( columnNo == columns.Category.Number )
      {
        if ( eventObj.CombinedEvent.CategoryType != null )
          return eventObj.CombinedEvent.CategoryType.Label;
        return string.Empty;
      }
      else if ( columnNo == columns.Time.Number )
        return "Time";
      else if ( columnNo == columns.TimeBehind.Number )
        return "Behind";
      else
        return string.Empty;
    }

    /// <summary>
    /// A false result hides the column. The course column shows only when no course or class is
    /// picked and there is more than one course.
    /// </summary>
    private bool ColumnApplies( Event eventObj, int columnNo )
    {
      if ( columns.CustomFields.ContainsColumnNo( columnNo ) )
        return true;
      else if ( columnNo == columns.Position.Number )
        return true;
      else if ( columnNo == columns.BibNumber.Number )
        return eventObj.BibNumberApplies( true );
      else if ( columnNo == columns.Name.Number )
        return true;
      else if ( columnNo == columns.Club.Number )
        return eventObj.CombinedEvent.ClubType != null;
      else if ( columnNo == columns.Country.Number )
        return eventObj.CombinedEvent.UseCountry;
      else if ( columnNo == columns.Course.Number )
        return courseClassSelector.CourseClass == null && courseClassSelectionHelper.AllCourses.Length > 1;
      else if ( columnNo == columns.Class.Number )
      {
        // The class column, with nothing picked, shows only if any true classes exist; with a pick
        // it follows the selector's ShowClassName.
        if ( courseClassSelector.CourseClass == null )
          return Class.AreAnyTrueClasses( courseClassSelectionHelper.AllClasses );
        return courseClassSelector.ShowClassName;
      }
      else if ( columnNo == columns.Category.Number )
        return eventObj.CombinedEvent.CategoryType != null;
      else if ( columnNo == columns.Time.Number )
        return true;
      else if ( columnNo == columns.TimeBehind.Number )
        return true;
      else
        return false;
    }

    /// <summary>
    /// Widths handed to setColumnWidths once per open in OpenViewShowData.
    /// </summary>
    private int ColumnWidth( int columnNo )
    {
      if ( columns.CustomFields.ContainsColumnNo( columnNo ) )
        return 150;
      else if ( columnNo == columns.Position.Number )
        return 50;
      else if ( columnNo == columns.BibNumber.Number )
        return 60;
      else if ( columnNo == columns.Name.Number )
        return 150;
      else if ( columnNo == columns.Club.Number )
        return 150;
      else if ( columnNo == columns.Country.Number )
        return 50;
      else if ( columnNo == columns.Course.Number )
        return 60;
      else if ( columnNo == columns.Class.Number )
        return 60;
      else if ( columnNo == columns.Category.Number )
        return 60;
      else if ( columnNo == columns.Time.Number )
        return 100;
      else if ( columnNo == columns.TimeBehind.Number )
        return 100;
      else
        return 0;
    }

    private string ColumnValue( EntryEvent result, int columnNo )
    {
      if ( columns.CustomFields.ContainsColumnNo( columnNo ) )
        return result.Entry.GetManualValueAsString( result.Event.CombinedEvent.VisibleCustomFields[columns.CustomFields.GetRepeatPtrFromColumnNumber( columnNo )] );
      else if ( columnNo == columns.Position.Number )
      {
        // Entries without a position get a blank cell.
        if ( result.Position != null )
          return result.Position.ToString();
        return string.Empty;
      }
      else if ( columnNo == columns.BibNumber.Number )
        return result.BibNumberForDisplay( true ).Number;
      else if ( columnNo == columns.Name.Number )
        return result.Entry.NameForDisplay;
      else if ( columnNo == columns.Club.Number )
        return result.Club;
      else if ( columnNo == columns.Country.Number )
        return result.Country;
      else if ( columnNo == columns.Course.Number )
        return result.Class.Course.Name;
      else if ( columnNo == columns.Class.Number )
        return result.Class.Name;
      else if ( columnNo == columns.Category.Number )
        return result.Entry.Category;
      else if ( columnNo == columns.Time.Number )
        return GetResultTime( result, resultThing.Value );
      else if ( columnNo == columns.TimeBehind.Number )
        return result.Event.CombinedEvent.FormatTimeBehind( result.TimeBehind, TimeBehindSettings.lapPositionOnCourse );
      else
        return string.Empty;
    }

    /// <summary>
    /// Called per course in both RefreshResultsThings and Refresh; items are matched by plain
    /// string equality, so each course must return identical text for the same item.
    /// </summary>
    protected abstract string[] GetResultsThings( Course course ); // e.g. legs of a relay or checkpoints of a score
    protected abstract void SortResultsThings( string[] resultsThings, bool multipleCourses );
    protected abstract EntryEvent[] GetResults( EntryEvent[] results, bool isHandicap, EligibilityFieldResult eligibility, string resultThing );
    protected abstract string GetResultTime( EntryEvent result, string resultThing ); // relay leg time or score points scored

    /// <summary>
    /// The constructor order fixes the grid's column order: position, bib, name, club and country,
    /// then the custom fields, then course, class, category, time and time behind.
    /// </summary>
    private class Columns : ColumnsBase
    {
      public Columns( int numCustomFields ) : base( false )
      {
        Position = new Column( columns );
        BibNumber = new Column( columns );
        Name = new Column( columns );
        Club = new Column( columns );
        Country = new Column( columns );
        CustomFields = new RepeatingColumn( columns, numCustomFields );
        Course = new Column( columns );
        Class = new Column( columns );
        Category = new Column( columns );
        Time = new Column( columns );
        TimeBehind = new Column( columns );
      }

      public Column Position { get; private set; }
      public Column BibNumber { get; private set; }
      public Column Name { get; private set; }
      public Column Club { get; private set; }
      public Column Country { get; private set; }
      public RepeatingColumn CustomFields { get; private set; }
      public Column Course { get; private set; }
      public Column Class { get; private set; }
      public Column Category { get; private set; }
      public Column Time { get; private set; }
      public Column TimeBehind { get; private set; }
    }

    /// <summary>
    /// Called in DelayedBuild after the item dropdown is created and before the grid.
    /// </summary>
    protected virtual void CreateExtraSelectionControls() {} // optionally create some more controls to go with the other selection controls

    /// <summary>
    /// Called at the end of each RefreshResultsThings and when the user changes the item, with the
    /// picked course or class, which may be null, and the current item.
    /// </summary>
    protected virtual void RefreshExtraSelectionControls( ICourseClass selectedCourseClass, string selectedResultsThing ) {} // optionally handle the refresh of those controls
  }
}
