/*
 * Shows one entry of a combined event, read-only, and lets the user drill into its per-event
 * entries. The constructor creates the child entry-event view and the delete view once and adds
 * four views to the navigation panel. Controls are built later, in DelayedBuild. When the cached
 * entry resolves to a single entry event, this view is skipped: OpenChildViewAuto moves straight
 * to the entry-event view and OpenParentViewAuto returns true. Otherwise OpenViewShowData fills
 * the shared entry fields through the base class and redraws up to two grids of entry events.
 */
using System;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using GaldaVio.Data;
using GaldaVio.Constants;

namespace GaldaVio.SiTiming
{
  public class ViewEntryMasterView : ViewEntryViewBase<DataTableCacheGetEventAndEntry>, IDeleteSubView
  {
    private ViewEntryEventView viewEntryEventView;
    private DeleteEntryMasterView deleteView;
    private Grid<EntryEvent> combinedEventEntries;
    private Grid<EntryEvent> multipleEventEntries;

    public ViewEntryMasterView(SiTiming application, View parentView)
      : base(application, parentView)
    {
      viewEntryEventView = new ViewEntryEventView(application, this);
      deleteView = new DeleteEntryMasterView(application, this);

      this.AddToNavigationPanel(new AddEntryToCombinedEventEntryView(application, this));
      this.AddToNavigationPanel(new ModifyCombinedEventEntryView(application, this));
      this.AddToNavigationPanel(new CombineEntriesView(this.Application, this, true));
      this.AddToNavigationPanel(new SocialMediaView(this.Application, this, true));
    }

    protected override void DelayedBuild()
    {
      this.BuildEntryMasterControls();

      // Only the current-event grid below gets a drill-down delegate, so only its rows lead to
      // ViewEntryEvent.
      this.combinedEventEntries = new Grid<EntryEvent>(this, 1);

      this.multipleEventEntries = new Grid<EntryEvent>(this, 1);
      this.multipleEventEntries.DrillDownDelegate = this.ViewEntryEvent;
    }

    public override string GetName()
    {
      return "View Combined Event Entry";
    }

    protected override bool ShowBreadcrumb
    {
      // The breadcrumb is hidden in the case where OpenChildViewAuto bypasses this view, which is
      // when the entry has exactly one entry event.
      get { return ((this.DataTableCacheGet.Entry != null) && (this.Application.GetEntryEventSingle<DataTableCacheGetEventAndEntry>(this) == null)); }
    }

    protected override Type OpenViewCheckDataNotDeletedType
    {
      get { return typeof(Entry); }
    }

    protected override View OpenChildViewAuto()
    {
      EntryEvent entryEvent = this.Application.GetEntryEventSingle<DataTableCacheGetEventAndEntry>(this);

      if (entryEvent != null)
      {
        // The constructor call's result is discarded, so it is made only for its effect on this
        // view's cached data, which the child view then reads.
        new DataTableCacheSetEntryEventOnly(this, entryEvent);

        return this.viewEntryEventView;
      }

      return base.OpenChildViewAuto();
    }

    protected override bool OpenParentViewAuto()
    {
      if (this.Application.GetEntryEventSingle<DataTableCacheGetEventAndEntry>(this) != null)
      {
        return true;
      }

      return base.OpenParentViewAuto();
    }

    protected override void OpenViewShowData()
    {
      base.OpenViewShowData();

      this.ShowEntryMasterData();

      Event evt = this.DataTableCacheGet.Event;

      // The combined grid lists every event in the combined event, so it is pointless for a single
      // event. The second grid lists only the current event's entry events and appears when more
      // than one course per entry is allowed, e.g. MaximumCoursesPerEntryToUse 2.
      this.combinedEventEntries.Visible = !evt.CombinedEvent.IsSingleEvent;

      if (!evt.CombinedEvent.IsSingleEvent)
      {
        this.RedrawEntryEventsGrid(this.combinedEventEntries, false);
      }

      this.multipleEventEntries.Visible = (evt.MaximumCoursesPerEntryToUse > 1);

      if (evt.MaximumCoursesPerEntryToUse > 1)
      {
        this.RedrawEntryEventsGrid(this.multipleEventEntries, true);
      }
    }

    /// <summary>
    /// Drill-down target. The cache is set before OpenView so that the child view shows the clicked
    /// row's entry event.
    /// </summary>
    private void ViewEntryEvent(EntryEvent entryEvent)
    {
      new DataTableCacheSetEntryEventOnly(this, entryEvent);

      this.Application.OpenView(this.viewEntryEventView);
    }

    public View DeleteView
    {
      get { return this.deleteView; }
    }
  }
}
