/*
 * Prints safety-check tables for the current event: outstanding participants, lost or broken
 * SI-Cards, and non-starters. Two views share one job class; each creates the job, calls one
 * loader, and returns null instead of a job when every list is empty. The job's constructor
 * computes the course count and whether any true classes exist, and Groups then emits one table
 * group per non-empty list. Column logic is layered: the shared group base decides visibility and
 * titles from event settings, a middle class adds a Note column, and each concrete group creates
 * its columns and builds rows that map column numbers to cell text.
 */
using System.Collections.Generic;
using System.Linq;
using PdfSharp.Drawing;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.SiTimingBase;
using GaldaVio.Data;
using GaldaVio.WinBase;


namespace GaldaVio.SiTiming {
  /// <summary>
  /// Both safety-check print views derive from this abstract view. It passes the job name to the
  /// base and hosts the shared job class.
  /// </summary>
  public abstract class PrintSafetyCheckViewBase : PrintViewBase<SiTiming, SiTimingDatabase, DataTableCacheGetEvent> {
    public PrintSafetyCheckViewBase(SiTiming application, View parentView, string printJobName) : base(application, parentView, printJobName) {}

    protected class PrintSafetyCheck : SiTimingPrintJobEvent {
      /// <summary>
      /// The lists start as empty arrays rather than null, so NothingToPrint and Groups can read
      /// the lengths of lists whose loader was never called.
      /// </summary>
      private SafetyCard[] outstanding = new SafetyCard[0];
      private SiCard[] lostCards = new SiCard[0];
      private NonStarter[] nonStarters = new NonStarter[0];
      /// <summary>
      /// Set once in the constructor. The groups read it to decide whether the course/class column
      /// shows, what it is titled, and whether FormatClass adds a course name.
      /// </summary>
      private int numberCourses;
      private bool anyTrueClasses;
      /// <summary>
      /// Stays false unless AddOutstanding finds a non-empty safety note. It controls the Note
      /// column of the outstanding and lost-card groups.
      /// </summary>
      private bool anyNotes;
      
      /// <summary>
      /// Courses and classes are loaded once here. Every group and row then reads the cached count
      /// and flag instead of querying again.
      /// </summary>
      public PrintSafetyCheck(Application application, PrintJobParameters printJobParameters, Event eventObj) : base(application, printJobParameters, eventObj) {
        Course[] courses = Course.GetCoursesForEvent(this.eventObj);
        Class[] classes = Class.GetClassesForEventFast(this.eventObj, courses);

        numberCourses = courses.Length;
        anyTrueClasses = Class.AreAnyTrueClasses(classes);
      }

      /// <summary>
      /// Must run before Groups is read, because both the outstanding rows and the anyNotes flag
      /// come from this call. The loop stops at the first non-empty note: notes of null, "" and
      /// "Injured" set anyNotes on the third card.
      /// </summary>
      public void AddOutstanding(SafetyCard.SortOrder[] sortOrder) {
        outstanding = SafetyCard.GetOutstandingCards(eventObj, false, sortOrder);

        foreach (SafetyCard outstandingObj in outstanding) {
          if (!string.IsNullOrEmpty(outstandingObj.SafetyNotes)) {
            anyNotes = true;
            break;
          }
        }
      }

      public void AddNonStarters() {
        nonStarters = EntryEvent.GetNonStarters(eventObj);
      }

      /// <summary>
      /// True only when all three lists are empty. The views use this to return null rather than a
      /// job with no groups.
      /// </summary>
      public bool NothingToPrint {
        get {
          return outstanding.Length == 0 && lostCards.Length == 0 && nonStarters.Length == 0;
        }
      }
      
      /// <summary>
      /// A group is built only for a non-empty list, so an empty list prints neither a table nor a
      /// title. The order is fixed: outstanding, lost cards, then non-starters.
      /// </summary>
      protected override Group[] Groups {
        get {
          List<Group> groups = new List<Group>();
          if (outstanding.Length > 0) {
            groups.Add(new OutstandingGroup(this));
          }
          if (lostCards.Length > 0) {
            groups.Add(new LostCardGroup(this));
          }
          if (nonStarters.Length > 0) {
            groups.Add(new NonStartersGroup(this));
          }
          return groups.ToArray();
        }
      }


      /// <summary>
      /// Shared base for all three tables. Only SiCard is created here. Each concrete group's
      /// constructor assigns the other column properties, and ColumnApplies and ColumnTitle read
      /// .Number from every one of them, so all must be set.
      /// </summary>
      private abstract class SafetyCheckGroupBase : StandardFormatGroup<PrintSafetyCheck> {
        protected Column SiCard { get; private set; }
        protected Column BibNumber { get; set; }
        protected Column Name { get; set; }
        protected Column Category { get; set; }
        protected Column Club { get; set; }
        protected Column Country { get; set; }
        protected Column CourseClass { get; set; }

        public SafetyCheckGroupBase(PrintSafetyCheck printJob, string title) : base(printJob, title) {
          SiCard = new Column(columns);
        }

        /// <summary>
        /// Hides the SI-Card column on narrow paper and the bib column when the event does not use
        /// bibs. Category and club are hidden when the combined event has no such type, and country
        /// when it is turned off. Any column number not matched here returns false.
        /// </summary>
        protected override bool ColumnApplies(int columnNo) {
          if (columnNo == SiCard.Number) {
            return !PrintJob.NarrowPaper;
          } else if (columnNo == BibNumber.Number) {
            return PrintJob.eventObj.BibNumberApplies(false);
          } else if (columnNo == Name.Number) {
            return true;
          } else if (columnNo == Category.Number) {
            return PrintJob.eventObj.CombinedEvent.CategoryType != null;
          } else if (columnNo == Club.Number) {
            return PrintJob.eventObj.CombinedEvent.ClubType != null;
          } else if (columnNo == Country.Number) {
            return PrintJob.eventObj.CombinedEvent.UseCountry;
          } else if (columnNo == CourseClass.Number) {
            // One course with no printable class names hides this column. Two or more courses, or
            // any true class, shows it.
            return PrintJob.numberCourses > 1 || PrintJob.anyTrueClasses;
          }
          return false;
        }

        protected override string ColumnTitle(int columnNo) {
          if (columnNo == SiCard.Number) {
            return "SI-Card";
          } else if (columnNo == BibNumber.Number) {
            return SiTimingBase.SiCard.BibNumberTypeLabel(PrintJob.eventObj, false);
          } else if (columnNo == Name.Number) {
            return "Name";
          } else if (columnNo == Category.Number) {
            return PrintJob.eventObj.CombinedEvent.CategoryType.LabelForPrinting;
          } else if (columnNo == Club.Number) {
            return PrintJob.eventObj.CombinedEvent.ClubType.Label;
          } else if (columnNo == Country.Number) {
            return "Country";
          } else if (columnNo == CourseClass.Number) {
            if (!PrintJob.anyTrueClasses) {
              return "Course";
            } else if (PrintJob.numberCourses > 1) {
              return "Course/Class";
            } else {
              return "Class";
            }
          } else {
            return string.Empty;
          }
        }

        protected override Alignment ColumnAlign(int columnNo) {
          return Alignment.Left;
        }
        
        /// <summary>
        /// Joins the course name and, when ShouldPrintClassName is set, the class name with "/".
        /// Course "Long" with printable class "M21" gives "Long/M21". The same course with a class
        /// whose name should not print gives "Long". A null class gives an empty string.
        /// </summary>
        protected string FormatClass(Class classObj) {
          List<string> result = new List<string>();
          if (classObj != null) {
            if (PrintJob.numberCourses > 0) {
              result.Add(classObj.Course.Name);
            }
            if (classObj.ShouldPrintClassName) {
              result.Add(classObj.Name);
            }
          }
          return string.Join("/", result.ToArray());
        }

        /// <summary>
        /// On narrow paper the SI-Card column is hidden, so a blank name is replaced by the card
        /// number to keep the row identifiable. On wide paper a blank name stays blank.
        /// </summary>
        protected string FormatName(string name, int cardNumber) {
          if (!string.IsNullOrEmpty(name)) {
            return name;
          } else if (PrintJob.NarrowPaper) {
            return cardNumber.ToString();
          } else {
            return string.Empty;
          }
        }
      }

      /// <summary>
      /// Adds the Note column for the outstanding and lost-card tables. Because it depends on
      /// anyNotes, it appears only when AddOutstanding found at least one note.
      /// </summary>
      private abstract class LostOrOustandingGroupBase : SafetyCheckGroupBase {
        protected Column Note { get; set; }
        public LostOrOustandingGroupBase(PrintSafetyCheck printJob, string title) : base(printJob, title) {}

        protected override bool ColumnApplies(int columnNo) {
          if (columnNo == Note.Number) {
            return PrintJob.anyNotes;
          } else {
            return base.ColumnApplies(columnNo);
          }
        }

        protected override string ColumnTitle(int columnNo) {
          if (columnNo == Note.Number) {
            return "Note";
          } else {
            return base.ColumnTitle(columnNo);
          }
        }
      }

      private class OutstandingGroup : LostOrOustandingGroupBase {

        /// <summary>
        /// Assigns every column property that the base classes compare against, plus this table's
        /// own Time, Station and Source columns. SiCard was already created by the base
        /// constructor.
        /// </summary>
        public OutstandingGroup(PrintSafetyCheck printJob) : base(printJob, "Outstanding Participants") {
          Time = new Column(columns);
          Station = new Column(columns);
          Source = new Column(columns);
          BibNumber = new Column(columns);
          Name = new Column(columns);
          Category = new Column(columns);
          Club = new Column(columns);
          Country = new Column(columns);
          CourseClass = new Column(columns);
          Note = new Column(columns);
        }

        private Column Time { get; set; }
        private Column Station { get; set; }
        private Column Source { get; set; }

        protected override Group.GroupRow[] Rows {
          get {
            List<OutstandingGroupRow> rows = new List<OutstandingGroupRow>();
            foreach (SafetyCard outstanding in PrintJob.outstanding) {
              rows.Add(new OutstandingGroupRow(this, outstanding));
            }
            return rows.ToArray();
          }
        }

        /// <summary>
        /// Time and Station drop out on narrow paper, like the SI-Card column. Source always shows.
        /// Every other column falls back to the base rules.
        /// </summary>
        protected override bool ColumnApplies(int columnNo) {
          if (columnNo == Time.Number) {
            return !PrintJob.NarrowPaper;
          } else if (columnNo == Station.Number) {
            return !PrintJob.NarrowPaper;
          } else if (columnNo == Source.Number) {
            return true;
          }
          return base.ColumnApplies(columnNo);
        }

        protected override string ColumnTitle(int columnNo) {
          if (columnNo == Time.Number) {
            return "Time";
          } else if (columnNo == Station.Number) {
            return "Station";
          } else if (columnNo == Source.Number) {
            return "Source";
          }
          return base.ColumnTitle(columnNo);
        }

        private class OutstandingGroupRow : GroupRow<OutstandingGroup> {
          private SafetyCard outstanding;
          
          public OutstandingGroupRow(OutstandingGroup group, SafetyCard outstanding) : base(group) {
            this.outstanding = outstanding;
          }
          
          public override string ColumnValue(int columnNo) {
            if (columnNo == Group.SiCard.Number) {
              return outstanding.CardNumber.ToString();
            } else if (columnNo == Group.Time.Number) {
              // The time of the card's last punch as display text. The Station branch below names
              // the control of that same punch.
              return outstanding.LastPunch.CalculatedTimeOfDaySafety(TimeFormatType.Display, false);
            } else if (columnNo == Group.Station.Number) {
              return SafetyCard.ControlLegend(outstanding.LastPunch, Group.PrintJob.eventObj);
            } else if (columnNo == Group.Source.Number) {
              return outstanding.Source;
            } else if (columnNo == Group.BibNumber.Number) {
              return outstanding.BibNumberForDisplay(false).Number;
            } else if (columnNo == Group.Name.Number) {
              // Uses FormatName, so on narrow paper an unnamed card still shows its card number
              // here.
              return Group.FormatName(outstanding.NameForDisplay, outstanding.CardNumber);
            } else if (columnNo == Group.Category.Number) {
              return outstanding.Category;
            } else if (columnNo == Group.Club.Number) {
              return outstanding.Club;
            } else if (columnNo == Group.Country.Number) {
              return outstanding.Country;
            } else if (columnNo == Group.CourseClass.Number) {
              return Group.FormatClass(outstanding.Class);
            } else if (columnNo == Group.Note.Number) {
              return outstanding.SafetyNotes;
            } else {
              return string.Empty;
            }
          }
        }
      }
      
      /// <summary>
      /// Has no Time, Station or Source columns. Its Note column and all other column rules come
      /// from LostOrOustandingGroupBase.
      /// </summary>
      private class LostCardGroup : LostOrOustandingGroupBase {
        
        public LostCardGroup(PrintSafetyCheck printJob) : base(printJob, "Lost/Broken SI-Cards") {
          BibNumber = new Column(columns);
          Name = new Column(columns);
          Category = new Column(columns);
          Club = new Column(columns);
          Country = new Column(columns);
          CourseClass = new Column(columns);
          Note = new Column(columns);
        }
        
        protected override Group.GroupRow[] Rows {
          get {
            List<LostCardGroupRow> rows = new List<LostCardGroupRow>();
            foreach (SiCard lostCard in PrintJob.lostCards) {
              rows.Add(new LostCardGroupRow(this, lostCard));
            }
            return rows.ToArray();
          }
        }

        private class LostCardGroupRow : GroupRow<LostCardGroup> {
          private SiCard lostCard;
          
          public LostCardGroupRow(LostCardGroup group, SiCard lostCard) : base(group) {
            this.lostCard = lostCard;
          }
          
          /// <summary>
          /// Apart from the card and bib numbers, every value comes through the card's EntryEvent.
          /// The note shown is the entry's safety comment rather than a safety-card note.
          /// </summary>
          public override string ColumnValue(int columnNo) {
            if (columnNo == Group.SiCard.Number) {
              return lostCard.CardNumber.ToString();
            } else if (columnNo == Group.BibNumber.Number) {
              return lostCard.BibNumberForDisplay(false).Number;
            } else if (columnNo == Group.Name.Number) {
              return Group.FormatName(lostCard.EntryEvent.Entry.NameForDisplay, lostCard.CardNumber);
            } else if (columnNo == Group.Category.Number) {
              return lostCard.EntryEvent.Entry.Category;
            } else if (columnNo == Group.Club.Number) {
              return lostCard.EntryEvent.Club;
            } else if (columnNo == Group.Country.Number) {
              return lostCard.EntryEvent.Country;
            } else if (columnNo == Group.CourseClass.Number) {
              return Group.FormatClass(lostCard.EntryEvent.Class);
            } else if (columnNo == Group.Note.Number) {
              return lostCard.EntryEvent.SafetyComment;
            } else {
              return string.Empty;
            }
          }
        }
      }

      /// <summary>
      /// This table has no Note column, so the class derives directly from SafetyCheckGroupBase.
      /// </summary>
      private class NonStartersGroup : SafetyCheckGroupBase {
        
        public NonStartersGroup(PrintSafetyCheck printJob) : base(printJob, "Non-Starters") {
          BibNumber = new Column(columns);
          Name = new Column(columns);
          Category = new Column(columns);
          Club = new Column(columns);
          Country = new Column(columns);
          CourseClass = new Column(columns);
        }

        /// <summary>
        /// Replaces the base narrow-paper rule for the SI-Card column. It shows only when the card
        /// allocation has both SpecificCompetitor and OneOnly set, whatever the paper width.
        /// </summary>
        protected override bool ColumnApplies(int columnNo) {
          if (columnNo == SiCard.Number) {
            return PrintJob.eventObj.CombinedEvent.CardAllocation.SpecificCompetitor && PrintJob.eventObj.CombinedEvent.CardAllocation.OneOnly;
          }
          return base.ColumnApplies(columnNo);
        }

        protected override Group.GroupRow[] Rows {
          get {
            List<NonStartersGroupRow> rows = new List<NonStartersGroupRow>();
            foreach (NonStarter nonStarter in PrintJob.nonStarters) {
              rows.Add(new NonStartersGroupRow(this, nonStarter));
            }
            return rows.ToArray();
          }
        }
        
        private class NonStartersGroupRow : GroupRow<NonStartersGroup> {
          private NonStarter nonStarter;

          public NonStartersGroupRow(NonStartersGroup group, NonStarter nonStarter) : base(group) {
            this.nonStarter = nonStarter;
          }
          
          public override string ColumnValue(int columnNo) {
            if (columnNo == Group.SiCard.Number) {
              // Joins all of the non-starter's card numbers with "/", for example "123/456".
              return string.Join("/", nonStarter.CardNumbersForDisplay);
            } else if (columnNo == Group.BibNumber.Number) {
              return nonStarter.BibNumber.Number;
            } else if (columnNo == Group.Name.Number) {
              // The name is printed as is, without FormatName's card-number fallback.
              return nonStarter.Name;
            } else if (columnNo == Group.Category.Number) {
              return nonStarter.EntryEvent.Entry.Category;
            } else if (columnNo == Group.Club.Number) {
              return nonStarter.EntryEvent.Club;
            } else if (columnNo == Group.Country.Number) {
              return nonStarter.EntryEvent.Country;
            } else if (columnNo == Group.CourseClass.Number) {
              return Group.FormatClass(nonStarter.EntryEvent.Class);
            } else {
              return string.Empty;
            }
          }
        }
      }
    }
  }
  
  public class PrintSafetyCheckView : PrintSafetyCheckViewBase {
    private DropDownList<SafetyCard.SortOrder[]> sortBy;

    public PrintSafetyCheckView(SiTiming application, View parentView) : base(application, parentView, "Outstanding Participants") {}

    protected override void DelayedBuild() {
      base.DelayedBuild();
      sortBy = new DropDownList<SafetyCard.SortOrder[]>(this);
      sortBy.BlankMode = DropDownListBlankMode.PickFirstOnClear;
      sortBy.Label = "Sort by";
    }

    protected override void OpenViewShowData() {
      base.OpenViewShowData();
      // The sort choices are loaded each time the view opens, for the cached event. The chosen
      // SortOrder array is passed to AddOutstanding when printing.
      sortBy.Data = Application.GetStandardSafetyCheckSortOrderData(DataTableCacheGet.Event);
    }

    /// <summary>
    /// Only the outstanding list is loaded, so this job prints at most the outstanding table. It
    /// returns null when no cards are outstanding.
    /// </summary>
    protected override PrintJobBase Print(PrintJobParameters printJobParameters) {
      PrintSafetyCheck result = new PrintSafetyCheck(Application, printJobParameters, DataTableCacheGet.Event);
      result.AddOutstanding(sortBy.Value);
      if (result.NothingToPrint) {
        return null;
      } else {
        return result;
      }
    }
  }


  public class PrintNonStartersView : PrintSafetyCheckViewBase {
    public PrintNonStartersView(SiTiming application, View parentView) : base(application, parentView, "Non-Starters") {}

    /// <summary>
    /// Only non-starters are loaded, so this job prints at most the non-starters table. It returns
    /// null when there are none.
    /// </summary>
    protected override PrintJobBase Print(PrintJobParameters printJobParameters) {
      PrintSafetyCheck result = new PrintSafetyCheck(Application, printJobParameters, DataTableCacheGet.Event);
      result.AddNonStarters();
      if (result.NothingToPrint) {
        return null;
      } else {
        return result;
      }
    }
  }
}
