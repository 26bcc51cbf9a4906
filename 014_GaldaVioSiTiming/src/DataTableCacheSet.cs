/*
 * Refreshes single cached records by id, one class per table type, each reading from the parent
 * object currently held by the view's get-cache. Singleton and CombinedEvent come straight from
 * the database. Entry and Event come from the combined event. EntryEvent, ControlMaster and Course
 * come from the event. CourseVariant comes from the course, and CourseControl from the course
 * variant. The generic constraints tie each class to views whose get-cache exposes that parent.
 * Each DoRefresh returns null when the parent is missing or, for the list searches, when no id
 * matches.
 */
namespace GaldaVio.SiTiming {

  using Data;
  using SiTimingBase;
  using WinBase;

  /// <summary>
  /// T1 is the view's get-cache type and T2 the table type; typeof(T2) and the table go to the
  /// base, and the database is taken from the view's application once, at construction.
  /// </summary>
  public abstract class DataTableCacheSetBaseSiTiming<T1, T2> : View.DataTableCacheSetBase where T1 : View.DataTableCacheGetBase where T2 : DataTable {
    public DataTableCacheSetBaseSiTiming(View<SiTiming, SiTimingDatabase, T1> view, T2 table)
      : base(view, typeof(T2), table) {
      Database = view.Application.Database;
    }

    public SiTimingDatabase Database { get; private set; }

  }

  public class DataTableCacheSetSingleton : DataTableCacheSetBaseSiTiming<DataTableCacheGetNoDatabase, Singleton> {
    public DataTableCacheSetSingleton(View<SiTiming, SiTimingDatabase, DataTableCacheGetNoDatabase> view, Singleton singleton) : base(view, singleton) {

    }

    /// <summary>
    /// The id is ignored, because there is one singleton per database.
    /// </summary>
    protected override DataTable DoRefresh(System.Guid id) {
      return Singleton.GetSingleton(Database);
    }

  }

  public class DataTableCacheSetCombinedEvent : DataTableCacheSetBaseSiTiming<DataTableCacheGetSingleton, CombinedEvent> {

    public DataTableCacheSetCombinedEvent(View<SiTiming, SiTimingDatabase, DataTableCacheGetSingleton> view, CombinedEvent combinedEvent) : base(view, combinedEvent) {

    }

    /// <summary>
    /// Looked up by id straight from the database, since a combined event has no cached parent.
    /// </summary>
    protected override DataTable DoRefresh(System.Guid id) {
      return CombinedEvent.GetById(Database, id);
    }

  }

  public class DataTableCacheSetEntry<T> : DataTableCacheSetBaseSiTiming<T, Entry> where T : DataTableCacheGetCombinedEvent {

    /// <summary>
    /// Stored as the base get type; the constraint on T guarantees the view's cache converts to it.
    /// </summary>
    private DataTableCacheGetCombinedEvent dataTableCacheGet;

    public DataTableCacheSetEntry(View<SiTiming, SiTimingDatabase, T> view, Entry entry) : base(view, entry) {
      dataTableCacheGet = view.DataTableCacheGet;
    }

    /// <summary>
    /// The parent is read at refresh time rather than in the constructor, so the lookup follows
    /// whichever combined event the view currently holds; with none, the result is null.
    /// </summary>
    protected override DataTable DoRefresh(System.Guid id) {
      CombinedEvent combinedEvent = dataTableCacheGet.CombinedEvent;
      if (null == combinedEvent) {
        return null;
      }
      return Entry.GetById(combinedEvent, id);
    }

  }

  public class DataTableCacheSetEvent<T> : DataTableCacheSetBaseSiTiming<T, Event> where T : DataTableCacheGetCombinedEvent {

    private DataTableCacheGetCombinedEvent dataTableCacheGet;

    public DataTableCacheSetEvent(View<SiTiming, SiTimingDatabase, T> view, Event eventObj) : base(view, eventObj) {
      dataTableCacheGet = view.DataTableCacheGet;
    }

    /// <summary>
    /// Finds the event inside the view's current combined event; with none, the result is null.
    /// </summary>
    protected override DataTable DoRefresh(System.Guid id) {
      CombinedEvent combinedEvent = dataTableCacheGet.CombinedEvent;
      if (null == combinedEvent) {
        return null;
      }
      return combinedEvent.GetEventById(id);
    }

  }

  /// <summary>
  /// Shared EntryEvent lookup from the view's current event; the two subclasses differ only in
  /// which views and companion refreshes they take.
  /// </summary>
  public abstract class DataTableCacheSetEntryEventBase<T> : DataTableCacheSetBaseSiTiming<T, EntryEvent> where T : DataTableCacheGetEvent {

    private DataTableCacheGetEvent dataTableCacheGet;

    public DataTableCacheSetEntryEventBase(View<SiTiming, SiTimingDatabase, T> view, EntryEvent entryEvent) : base(view, entryEvent) {
      dataTableCacheGet = view.DataTableCacheGet;
    }

    protected override DataTable DoRefresh(System.Guid id) {
      Event eventObj = dataTableCacheGet.Event;
      if (null == eventObj) {
        return null;
      }
      return EntryEvent.GetById(eventObj, id);
    }

  }

  public class DataTableCacheSetEntryAndEntryEvent<T> : DataTableCacheSetEntryEventBase<T> where T : DataTableCacheGetEvent {

    /// <summary>
    /// Returns the entry refresh first and then the entry-event refresh, so the entry that owns the
    /// entry event is refreshed too; the entry is taken from entryEvent at call time.
    /// </summary>
    public static View.DataTableCacheSetBase[] SetEntryAndEntryEvent(View<SiTiming, SiTimingDatabase, T> view, EntryEvent entryEvent) {
      return new View.DataTableCacheSetBase[] {
          new DataTableCacheSetEntry<T>(view, entryEvent.Entry),
          new DataTableCacheSetEntryAndEntryEvent<T>(view, entryEvent)
        };
    }

    /// <summary>
    /// Private, so the class is only built through SetEntryAndEntryEvent, always paired with its
    /// entry refresh.
    /// </summary>
    private DataTableCacheSetEntryAndEntryEvent(View<SiTiming, SiTimingDatabase, T> view, EntryEvent entryEvent) : base(view, entryEvent) {

    }

  }

  /// <summary>
  /// EntryEvent refresh alone, fixed to views whose cache is DataTableCacheGetEventAndEntry.
  /// </summary>
  public class DataTableCacheSetEntryEventOnly : DataTableCacheSetEntryEventBase<DataTableCacheGetEventAndEntry> {

    public DataTableCacheSetEntryEventOnly(View<SiTiming, SiTimingDatabase, DataTableCacheGetEventAndEntry> view, EntryEvent entryEvent) : base(view, entryEvent) {

    }

  }

  public class DataTableCacheSetControlMaster<T> : DataTableCacheSetBaseSiTiming<T, ControlMaster> where T : DataTableCacheGetEvent {

    private DataTableCacheGetEvent dataTableCacheGet;

    public DataTableCacheSetControlMaster(View<SiTiming, SiTimingDatabase, T> view, ControlMaster controlMaster) : base(view, controlMaster) {
      dataTableCacheGet = view.DataTableCacheGet;
    }

    /// <summary>
    /// Finds the control master inside the view's current event; with no event, the result is null.
    /// </summary>
    protected override DataTable DoRefresh(System.Guid id) {
      Event eventObj = dataTableCacheGet.Event;
      if (null == eventObj) {
        return null;
      }
      return eventObj.GetControlMasterById(id);
    }

  }

  public class DataTableCacheSetCourse : DataTableCacheSetBaseSiTiming<DataTableCacheGetEvent, Course> {

    private DataTableCacheGetEvent dataTableCacheGet;

    public DataTableCacheSetCourse(View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent> view, Course course) : base(view, course) {
      dataTableCacheGet = view.DataTableCacheGet;
    }

    /// <summary>
    /// Finds the course within the view's current event; with no event, the result is null.
    /// </summary>
    protected override DataTable DoRefresh(System.Guid id) {
      Event eventObj = dataTableCacheGet.Event;
      if (null == eventObj) {
        return null;
      }
      return Course.GetById(eventObj, id);
    }

  }

  public class DataTableCacheSetCourseVariant : DataTableCacheSetBaseSiTiming<DataTableCacheGetCourse, CourseVariant> {

    private DataTableCacheGetCourse dataTableCacheGet;

    public DataTableCacheSetCourseVariant(View<SiTiming, SiTimingDatabase, DataTableCacheGetCourse> view, CourseVariant courseVariant) : base(view, courseVariant) {
      dataTableCacheGet = view.DataTableCacheGet;
    }

    /// <summary>
    /// Linear search of the current course's variants; an id with no match returns null, just as a
    /// missing course does.
    /// </summary>
    protected override DataTable DoRefresh(System.Guid id) {
      Course course = dataTableCacheGet.Course;
      if (null == course) {
        return null;
      }
      foreach (CourseVariant cv in course.Variants) {
        if (cv.ID == id) {
          return cv;
        }
      }
      return null;
    }

  }

  public class DataTableCacheSetCourseControl : DataTableCacheSetBaseSiTiming<DataTableCacheGetCourseVariant, CourseControl> {

    private DataTableCacheGetCourseVariant dataTableCacheGet;

    public DataTableCacheSetCourseControl(View<SiTiming, SiTimingDatabase, DataTableCacheGetCourseVariant> view, CourseControl courseControl) : base(view, courseControl) {
      dataTableCacheGet = view.DataTableCacheGet;
    }

    /// <summary>
    /// Linear search of the current variant's controls; an id with no match, or no variant, returns
    /// null.
    /// </summary>
    protected override DataTable DoRefresh(System.Guid id) {
      CourseVariant courseVariant = dataTableCacheGet.CourseVariant;
      if (null == courseVariant) {
        return null;
      }
      foreach (CourseControl cc in courseVariant.Controls) {
        if (cc.ID == id) {
          return cc;
        }
      }
      return null;
    }

  }

}
