/*
 * Drains punches from a serial-port reader, saves each as a non-download punch inside a retried
 * transaction, and links it to an SI card when one can be resolved. The entry of the last such
 * card becomes the last finisher, and its results set is shown through the abstract ShowResults.
 * Three fields cache the current results set, its interim settings and its sorted results across
 * CheckForData calls. OpenView must run first, because it resets that cache and builds the columns
 * used by the scoreboard and NumberColumns.
 */
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System.Collections.Generic;

namespace GaldaVio.SiTiming
{
  public abstract class LastFinisherFastViewBase : SerialPortReaderView<SiTiming>
  {
    private readonly bool isRadio;

    /// <summary>
    /// Compared with != against each new results set to decide whether the cached results can be
    /// merged or must be reloaded.
    /// </summary>
    private GaldaVio.SiTimingBase.CourseClassResultsSet previousResultsFor;
    private GaldaVio.SiTimingBase.InterimResultSettings previousInterimResults;
    /// <summary>
    /// OpenView starts this as an empty array, and CheckForData sets it to null when the last
    /// finisher has no results set.
    /// </summary>
    private EntryEvent[] previousResults;

    private EventScoreboardControl.ColumnsBasic columns;

    private LogWindow logWindow;

    protected abstract RecentScoreboardControl RecentScoreboardControl { get; }

    public LastFinisherFastViewBase(SiTiming application, View parentView, bool isRadio)
      : base(application, parentView, false, isRadio, false, null, "Stop collecting data?")
    {
      this.isRadio = isRadio;
    }

    protected override void DelayedBuild()
    {
      base.DelayedBuild();

      this.logWindow = new LogWindow(this, false); // so user can see what's going on
      this.logWindow.MaxMessagesToDisplay = 50;
      this.logWindow.SetHeight(100);
    }

    public override string GetName()
    {
      var result = "Last Finisher ";
      if (!this.isRadio)
        return result + "Autosend/SRR";
      else
        return result + "Radio";
    }

    protected override void OpenView(bool closingChildView)
    {
      var @event = this.DataTableCacheGet<Event>();

      this.previousResultsFor = null;
      this.previousInterimResults = null;
      this.previousResults = new EntryEvent[0];

      RecentScoreboardControl.CourseClassSelectionHelper.GetCourses(@event);
      this.columns = new EventScoreboardControl.ColumnsBasic(@event, RecentScoreboardControl.CourseClassSelectionHelper.AllCourses, true);

      this.RecentScoreboardControl.OpenControl(this.columns);

      base.OpenView(closingChildView);
    }

    /// <summary>
    /// Columns are built only in OpenView, so reading this earlier dereferences a null field.
    /// </summary>
    protected int NumberColumns
    {
      get { return this.columns.NumberColumns; }
    }

    protected override HardwareIncorrect CheckMasterCorrect(ConfigBase masterConfig)
    {
      return HardwareIncorrect.AutoSendCheck(masterConfig);
    }

    protected override bool TimeCheckAccurate
    {
      get { return true; }
    }

    protected override void PortOpened(ConfigBase masterConfig)
    {
      base.Reader.WaitForAutosend();
    }

    protected override void CheckForData()
    {
      PunchData punchData;
      EntryEvent lastFinisher = null;
      // The loop empties the reader's queue, and lastFinisher ends as the card from the last punch
      // whose transaction success callback resolved a card.
      while ((punchData = this.Reader.GetNextPunch()) != null)
      {
        #region Save to database 

        SiCard siCard = null;

        this.logWindow.LogMessage(PunchDataHelper.ToString(punchData));

        Application.ClearMessages(); // so don't get too many
        this.DataTableCacheRefresh();

        this.Application.Database.RunTransactionWithRetries(transaction =>
        {
          // The Event is read from the cache refreshed just above, so each punch is saved against
          // current event data.
          var nonDownloadedPunch = new NonDownloadPunch(this.DataTableCacheGet<Event>(), punchData);
          nonDownloadedPunch.Save(transaction, false, false);

          siCard = SiCardNonDownloadPunch.SiCardShouldBe(nonDownloadedPunch);
          if (siCard != null)
          {
            var siCardNonDownloadPunch = new SiCardNonDownloadPunch(siCard, nonDownloadedPunch);
            siCardNonDownloadPunch.Save(transaction, false, false);
          }
        },
          null,
          () =>
          {
            if (siCard != null)
            {
              lastFinisher = siCard.EntryEvent;
            }
          },
          this.Application.LogException);

        #endregion
      }

      // note: if anybody downloads they are not likely to be the last finisher and will be ignored, which is what we want
      if (lastFinisher == null)
      {
        // No punch in this batch resolved to a card, so the cache is left untouched and only the
        // subclass hook runs.
        this.NoLastFinisher(); // we might want to see punch data anyway
        return;
      }

      var resultsFor = this.RecentScoreboardControl.GetResultsSet(lastFinisher);

      EntryEvent[] results = null;
      bool newResultsSet = false;

      if (resultsFor != null)
      {
        // does not matter a jot if classes shared or not
        if (this.previousResultsFor == null || this.previousResultsFor != resultsFor)
        {
          this.previousResultsFor = resultsFor;
          this.previousInterimResults = this.RecentScoreboardControl.InterimResults.GetResultSettings(resultsFor.CourseClass);
          this.previousResults = this.RecentScoreboardControl.GetResults(resultsFor, this.previousInterimResults);
          results = this.previousResults;
          newResultsSet = true;
        }
        else
        {
          // Remove then Add keeps each entry once, so cached [A,B] with finisher B becomes [A,B]
          // holding B's new data before re-sorting. The cache cannot be null here, because a null
          // cache also leaves previousResultsFor null, which sends the call to the reload branch.
          var resultsList = new List<EntryEvent>(this.previousResults);
          resultsList.Remove(lastFinisher); // so this SiCard punch replaces any old one for this SiCard
          resultsList.Add(lastFinisher);

          results = resultsList.ToArray();

          // now sort
          if (resultsFor.CourseClass.CourseDetails.CanDoTimeBehind(this.previousInterimResults != null))
          {
            // interim or not doesn't matter
            this.RecentScoreboardControl.GetResultHelper(this.previousInterimResults).SortAndSetPositionsAndTimeBehind(results);
          }
          else
          {
            // interim or not doesn't matter
            this.RecentScoreboardControl.GetResultHelper(this.previousInterimResults).SortAndSetPositions(results);
          }
        }
      }

      // This runs even when resultsFor is null, in which case results is also null.
      this.ShowResults(resultsFor, this.previousInterimResults, results, lastFinisher);
      
      // After an incremental merge, the cache is reloaded from the control, so the next merge
      // starts from stored results rather than the locally sorted array.
      if (!newResultsSet)
      {
        // this needs to be here rather than in the if resultsNull above to ensure shared single non-course class seen
        if (resultsFor == null)
        {
          this.previousResultsFor = null;
          this.previousInterimResults = null;
          this.previousResults = null;
        }
        else
        {
          this.previousResultsFor = resultsFor;
          this.previousInterimResults = this.RecentScoreboardControl.InterimResults.GetResultSettings(resultsFor.CourseClass);
          this.previousResults = this.RecentScoreboardControl.GetResults(resultsFor, this.previousInterimResults);
        }
      }
    }

    /// <summary>
    /// The default does nothing. Subclasses may override it to show punch data when no finisher was
    /// found.
    /// </summary>
    protected virtual void NoLastFinisher()
    {
    }

    /// <summary>
    /// Implementations must handle a null resultsSet and null results when the finisher has no
    /// results set.
    /// </summary>
    protected abstract void ShowResults(SiTimingBase.CourseClassResultsSet resultsSet,
                                        SiTimingBase.InterimResultSettings irs, EntryEvent[] results, EntryEvent lastFinisher);
  }
}
