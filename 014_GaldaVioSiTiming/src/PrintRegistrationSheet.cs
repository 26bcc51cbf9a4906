/*
 * Builds a printable registration sheet for the current event: the view's Print creates a job
 * holding one table group that lists every entry joined with its SI-Card numbers. The group loads
 * and sorts the entries once in its constructor and checks them to decide which optional columns
 * to show. Each row object then returns cell text by column number. Every cell is bordered and
 * left-aligned, and the Signed column is always left blank.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PdfSharp.Drawing;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.WinBase;


namespace GaldaVio.SiTiming {
  public class PrintRegistrationSheetView : PrintViewBase<SiTiming, SiTimingDatabase, DataTableCacheGetEvent> {
    public PrintRegistrationSheetView(SiTiming application, View parentView) : base(application, parentView, "Registration Sheet") {}
    protected override PrintJobBase Print(PrintJobParameters printJobParameters) {
      // Passes the event cached by the view's data cache, so the sheet covers the event the view
      // is showing.
      return new PrintRegistrationSheet(Application, printJobParameters, DataTableCacheGet.Event);
    }

    private class PrintRegistrationSheet : SiTimingPrintJobEvent {
      public PrintRegistrationSheet(Application application, PrintJobParameters printJobParameters, Event eventObj) : base(application, printJobParameters, eventObj) {}
      
      /// <summary>
      /// Keeps every title the base job supplies and appends the sheet name after them.
      /// </summary>
      protected override string[] Titles {
        get {
          List<string> titles = new List<string>(base.Titles);
          titles.Add("Registration Sheet");
          return titles.ToArray();
        }
      }

      /// <summary>
      /// The whole sheet is one group. Each read of this property builds a new group, and that
      /// group's constructor reloads and re-sorts the entries.
      /// </summary>
      protected override Group[] Groups {
        get {
          return new RegistrationSheetGroup[] { new RegistrationSheetGroup(this) };
        }
      }
      
      private class RegistrationSheetGroup : StandardFormatGroup<PrintRegistrationSheet> {
        private EntryEvent[] entries;
        private bool gotTrueClasses;

        private Column BibNumber {get; set;}
        private Column Name {get; set;}
        private Column SiCards {get; set;}
        private Column Class {get; set;}
        private Column RegistrationNotes {get; set;}
        private Column Signed {get; set;}

        public RegistrationSheetGroup(PrintRegistrationSheet printJob) : base(printJob, null) {
          BibNumber = new Column(columns);
          Name = new Column(columns);
          SiCards = new Column(columns);
          Class = new Column(columns);
          RegistrationNotes = new Column(columns);
          Signed = new Column(columns);
          
          // Entries are loaded once here and reused by Rows, so a group that already exists does
          // not pick up later data changes.
          entries = EntryEvent.GetAllEntriesOnEventSiCardJoin(PrintJob.eventObj);

          // The sort key is the bib number when the event uses bibs, otherwise the name. Only this
          // one order is passed to the sorter, so ties are settled by whatever the sorter does
          // with equal keys.
          EntryEvent.SortOrder primarySortOrder = PrintJob.eventObj.BibNumberApplies(true) ? EntryEvent.SortOrder.BibNumber : EntryEvent.SortOrder.Name;
          Array.Sort(entries, new EntryEvent.EntryEventSorter(PrintJob.eventObj, new EntryEvent.SortOrder[] { primarySortOrder }));

          // The scan stops at the first entry whose class should print its name. If no entry has
          // one, for example when every entry has a null class, the flag stays false and the Class
          // column is hidden.
          gotTrueClasses = false;
          foreach (EntryEvent entry in entries) {
            if (entry.Class != null && entry.Class.ShouldPrintClassName) {
              gotTrueClasses = true;
              break;
            }
          }
        }

        protected override PrintJobBase.Borders ColumnBordersTitle(int columnNo) {
          return PrintJobBase.Borders.All;
        }

        protected override PrintJobBase.Borders ColumnBordersCell(int columnNo) {
          return PrintJobBase.Borders.All;
        }
                
        protected override Group.GroupRow[] Rows {
          get {
            List<RegistrationSheetGroupRow> rows = new List<RegistrationSheetGroupRow>();
            foreach (EntryEvent entry in entries) {
              rows.Add(new RegistrationSheetGroupRow(this, entry));
            }
            return rows.ToArray();
          }
        }

        /// <summary>
        /// Only the bib and Class columns can drop out. Every other column shows, including Signed,
        /// whose cells are always blank.
        /// </summary>
        protected override bool ColumnApplies(int columnNo) {
          if (columnNo == BibNumber.Number) {
            return PrintJob.eventObj.BibNumberApplies(true);
          } else if (columnNo == Class.Number) {
            return gotTrueClasses;
          }
          return true;
        }

        protected override Alignment ColumnAlign(int columnNo) {
          return Alignment.Left;
        }
        
        /// <summary>
        /// Signed cells never hold text, so this minimum of 160 keeps them wide. All other columns
        /// use the base sizing.
        /// </summary>
        protected override int? ColumnMinWidth(int columnNo) {
          if (columnNo == Signed.Number) {
            return 160;
          } else {
            return base.ColumnMinWidth(columnNo);
          }
        }
        
        protected override string ColumnTitle(int columnNo) {
          if (columnNo == BibNumber.Number) {
            // The bib column's title comes from the event's bib number type label rather than from
            // a fixed string.
            return EntryEvent.BibNumberTypeLabel(PrintJob.eventObj, true);
          } else if (columnNo == Name.Number) {
            return "Name(s)";
          } else if (columnNo == SiCards.Number) {
            return "SI-Card(s)";
          } else if (columnNo == Class.Number) {
            return "Class";
          } else if (columnNo == RegistrationNotes.Number) {
            return "Registration Notes";
          } else if (columnNo == Signed.Number) {
            return "Signed";
          } else {
            return string.Empty;
          }
        }
        
        private class RegistrationSheetGroupRow : GroupRow<RegistrationSheetGroup> {
          private EntryEvent entry;

          public RegistrationSheetGroupRow(RegistrationSheetGroup group, EntryEvent entry) : base(group) {
            this.entry = entry;
          }

          public override string ColumnValue(int columnNo) {
            if (columnNo == Group.BibNumber.Number) {
              return entry.BibNumberForDisplay(true).Number;
            } else if (columnNo == Group.Name.Number) {
              return entry.Entry.NameForDisplay;
            } else if (columnNo == Group.SiCards.Number) {
              // An entry with several cards shows them as, for example, "12345 | 67890". A single
              // card shows as just its number.
              return string.Join(" | ", entry.CardNumbersForDisplay);
            } else if (columnNo == Group.Class.Number) {
              if (entry.Class != null) {
                return entry.Class.Name;
              } else {
                return string.Empty;
              }
            } else if (columnNo == Group.RegistrationNotes.Number) {
              return entry.Entry.RegistrationNotes;
            } else if (columnNo == Group.Signed.Number) {
              // The Signed column is always printed empty.
              return string.Empty;
            } else {
              return string.Empty;
            }
          }
        }
      }
    }
  }
}
