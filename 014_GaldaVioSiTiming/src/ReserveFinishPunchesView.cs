/*
 * Prints a report of SI cards whose downloads contain both a normal finish punch and a reserve
 * finish punch. The view adds a checkbox to the standard print view and reads its value when the
 * print job is created. The job adds its own title and one group. That group defines five columns,
 * sorts the event's entries and scans every download of every card. Each matching download becomes
 * one row, which shows the entry, the card and both finish times in the event's display format.
 * When the checkbox is ticked, only SIAC cards are reported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.WinBase;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
  public class ReserveFinishPunchesView : PrintViewBase<SiTiming>
  {
    private CheckBox siacOnly;

    public ReserveFinishPunchesView(SiTiming application, View parentView)
      : base(application, parentView, "Reserve Finish Punches")
    { 
    }

    protected override void DelayedBuild()
    {
      base.DelayedBuild();
      siacOnly = new CheckBox(this);
      siacOnly.Text = "Report SIACs only (i.e. exclude Card 10 and 11)?";
    }

    protected override PrintJobBase Print(PrintJobParameters printJobParameters)
    {
      // The checkbox value is taken now, so changing it later does not affect a job already
      // created.
      return new PrintReserveFinishPunches(Application, printJobParameters, DataTableCacheGet<Event>(), siacOnly.Value);
    }

    private class PrintReserveFinishPunches : SiTimingPrintJobEvent
    {
      /// <summary>
      /// Copy of the checkbox value taken when the job was created.
      /// </summary>
      private bool siacOnly;
      public PrintReserveFinishPunches(Base.Application application, PrintJobParameters printJobParameters, Event eventObj, bool siacOnly)
        : base(application, printJobParameters, eventObj)
      {
        this.siacOnly = siacOnly;
      }
      protected override string[] Titles
      {
        get
        {
          // Adds to the base titles instead of replacing them.
          List<string> titles = new List<string>(base.Titles);
          titles.Add("Reserve Finish Punches");
          return titles.ToArray();
        }
      }

      protected override PrintReportBase.Group[] Groups
      {
        get
        {
          PrintReportBase.Group[] groups = new PrintReportBase.Group[]{
          new ReserveFinishGroup(this),
          };
          return groups;
        }
      }

      private class ReserveFinishGroup : StandardFormatPrintJob.StandardFormatGroup<PrintReserveFinishPunches>
      {
        private Base.Column RaceNumber { get; set; }
        private Base.Column Name { get; set; }
        private Base.Column SiCard { get; set; }
        private Base.Column ReserveTime { get; set; }
        private Base.Column FinishTime { get; set; }

        /// <summary>
        /// Column numbers follow the order of construction: race number, name, card, reserve time,
        /// then finish time.
        /// </summary>
        public ReserveFinishGroup(PrintReserveFinishPunches printJob)
          : base(printJob, null)
        {
          RaceNumber = new Base.Column(columns);
          Name = new Base.Column(columns);
          SiCard = new Base.Column(columns);
          ReserveTime = new Base.Column(columns);
          FinishTime = new Base.Column(columns);
        }

        protected override bool ColumnApplies(int columnNo)
        {
          if (columnNo == RaceNumber.Number)
          {
            // The race number column is dropped when the event has no race number type.
            if (PrintJob.eventObj.RaceNumberType == null)
              return false;
          }
          return true;
        }
        protected override Alignment ColumnAlign(int columnNo)
        {
          // Only the two time columns are right-aligned.
          if (columnNo == ReserveTime.Number || columnNo == FinishTime.Number)
            return Alignment.Right;
          return Alignment.Left;
        }
        protected override string ColumnTitle(int columnNo)
        {
          if (columnNo == RaceNumber.Number)
            return "No.";
          if (columnNo == Name.Number)
            return "Name";
          if (columnNo == SiCard.Number)
            return "SI-Card";
          if (columnNo == ReserveTime.Number)
            return "Reserve Time";
          if (columnNo == FinishTime.Number)
            return "Finish Time";
          return String.Empty;
        }
        protected override Group.GroupRow[] Rows
        {

          get
          {
            List<ReserveFinishGroupRow> rows = new List<ReserveFinishGroupRow>();
            // Order the entries to print the report
            EntryEvent.SortOrder sortOrder;
            // Sorts by bib number when the event uses race numbers and by class otherwise,
            // matching whether the race number column is shown.
            if (PrintJob.eventObj.RaceNumberType != null)
              sortOrder = EntryEvent.SortOrder.BibNumber;
            else
              sortOrder = EntryEvent.SortOrder.Class;
            EntryEvent[] entryEvents = EntryEvent.GetAllEntriesOnEventSiCardJoin(PrintJob.eventObj);
            Array.Sort(entryEvents, new EntryEvent.EntryEventSorter(PrintJob.eventObj, new EntryEvent.SortOrder[] { sortOrder }));
            foreach (EntryEvent entryEvent in entryEvents)
            {
              foreach (SiCard siCard in entryEvent.SiCards)
              {
                // Each download is checked separately, so one card can give several rows.
                foreach (SiCardDownload siCardDownload in siCard.Downloads(false))
                {
                  // Both are reset for each download, so punches from one download never pair with
                  // punches from another.
                  DownloadPunch finishPunch = null, finishReserve = null;

                  // Loop through the punches seeing if we have a finish and reserve
                  foreach (DownloadPunch punch in siCardDownload.Download.AllPunchesAsPunch)
                  {
                    // Missing punches, punches with no station mode, and punches at non-finish
                    // stations are all skipped.
                    if (punch.PunchStatus == PunchDataStatus.Missing)
                      continue;
                    if (punch.PunchStationMode.HasValue == false)
                      continue;
                    if (punch.PunchStationMode != StationMode.Finish)
                      continue;
                    // A later punch of the same kind replaces an earlier one. With two reserve
                    // finishes, only the last in AllPunchesAsPunch order is printed.
                    if (punch.Reserve)
                      finishReserve = punch;
                    else
                      finishPunch = punch;
                  }

                  // If both finish and reserve then we have a match so print
                  if (finishReserve != null && finishPunch != null)
                  {
                    bool print = false;
                    if (PrintJob.siacOnly == false)
                      print = true;
                    else if (CardNumber.CardTypeIs(siCard.CardNumber, CardType.SIAC) == true)
                      print = true;
                    if (print == true)
                      rows.Add(new ReserveFinishGroupRow(this, siCard, finishReserve, finishPunch));
                  }
                }
              }
            }
            return rows.ToArray();
          }
        }

        private class ReserveFinishGroupRow : Group<PrintReserveFinishPunches>.GroupRow<ReserveFinishGroup>
        {

          /// <summary>
          /// Supplies both the card number and, through its EntryEvent, the race number and name.
          /// </summary>
          private SiCard sicard;
          private DownloadPunch finishReserve;
          private DownloadPunch finishPunch;

          public ReserveFinishGroupRow(ReserveFinishGroup group, SiCard sicard, DownloadPunch finishReserve, DownloadPunch finishPunch)
            : base(group)
          {
            this.sicard = sicard;
            this.finishReserve = finishReserve;
            this.finishPunch = finishPunch;
          }

          public override string ColumnValue(int columnNo)
          {

            if (columnNo == Group.RaceNumber.Number)
              return sicard.EntryEvent.RaceNumberForDisplay;
            if (columnNo == Group.Name.Number)
              return sicard.EntryEvent.Entry.NameForDisplay;
            if (columnNo == Group.SiCard.Number)
              return sicard.CardNumber.ToString();
            // Both times are the punches' calculated time of day, formatted with the event's
            // display format.
            if (columnNo == Group.ReserveTime.Number)
              return Group.PrintJob.eventObj.FormatTimespanTimeOfDay(TimeFormatType.Display, finishReserve.CalculatedTimeOfDay.Value, false);
            if (columnNo == Group.FinishTime.Number)
              return Group.PrintJob.eventObj.FormatTimespanTimeOfDay(TimeFormatType.Display, finishPunch.CalculatedTimeOfDay.Value, false);
            return String.Empty;
          }
        }

      }
    }
  }
}
