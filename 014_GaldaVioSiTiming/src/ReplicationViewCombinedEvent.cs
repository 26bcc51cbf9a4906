/*
 * Gives the replication screen for a combined event, and needs the LiveSpectatorView licence
 * product. It plugs into the replication base class by naming the parent object, the query
 * parameter name, the default service address and the push/pull direction. All of these are read
 * from the cached CombinedEvent. It adds two queue actions to the base actions. Each asks for
 * confirmation, runs inside a database transaction, refreshes the statistics on success and sends
 * failures to the exception log.
 */
using GaldaVio.WinBase;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.Data;

namespace GaldaVio.SiTiming
{
  public class ReplicationViewCombinedEvent : ReplicationViewBase<SiTiming, SiTimingDatabase>, ILicenceRestrictedView
  {
    /// <summary>
    /// When false, the view appears only for combined events that are a single event.
    /// </summary>
    private bool isCombinedEventView;

    public ReplicationViewCombinedEvent(SiTiming application, View parentView, bool isCombinedEventView) : base(application, parentView)
    {
      this.isCombinedEventView = isCombinedEventView;
    }

    public override string GetName()
    {
      return "Replicator";
    }

    protected override View.Action[] Actions
    {
      get
      {
        // Copies the base actions so the two queue actions are added after them without changing
        // the base array.
        List<View.Action> actions = new List<View.Action>(base.Actions);
        actions.Add(new View.Action("Reset Queue for this Event", "Action.gif", new View.ActionDelegate(ResetQueueContext)));
        actions.Add(new View.Action("Clear Queue for this Event", "DeleteAll.gif", new View.ActionDelegate(ClearQueueContext)));
        return actions.ToArray();
      }
    }

    public LicenceDetails.Products LicenceProductRequired()
    {
      return LicenceDetails.Products.LiveSpectatorView;
    }
    protected override bool CanShowView()
    {
      bool returnValue = base.CanShowView();
      // A combined event with no replication mode set never shows this view.
      if (DataTableCacheGet<CombinedEvent>().ReplicationMode.HasValue == false)
        returnValue = false;
      if (isCombinedEventView == false && DataTableCacheGet<CombinedEvent>().IsSingleEvent == false)
        returnValue = false;
      return returnValue;
    }

    protected override void OpenViewShowData()
    {
      base.OpenViewShowData();
      // Shows the statistics as soon as the view opens, not only after a queue action.
      this.ShowStatistics();
    }
    private void ClearQueueContext()
    {
      // The prompt warns that clearing cannot be undone; the reset action's prompt gives no such
      // warning.
      Application.ShowQuestion("Clear down the queue for this Event? (NO UNDO POSSIBLE)", () =>
      {
        Application.Database.RunTransaction(
          //TRANSACTION
          (DataTransaction transaction) =>
          {
            // Works on the queue of the cached combined event only, inside the transaction passed
            // in by RunTransaction.
            ReplicationQueue.ClearQueue(DataTableCacheGet<CombinedEvent>(), transaction);
          },
          //SUCCESS
          () =>
          {
            // Refreshed only after the transaction succeeds, so the figures shown match what was
            // committed.
            ShowStatistics();
            Application.ShowMessage("Queue cleared.");
          },
          //FAIL
          Application.LogException
        );
      }

     );
    }
    private void ResetQueueContext()
    {
      Application.ShowQuestion("Reset the queue for this Event?", () =>
      {
        Application.Database.RunTransaction(
          //TRANSACTION
          (DataTransaction transaction) =>
          {
            ReplicationQueue.ResetQueue(DataTableCacheGet<CombinedEvent>(), transaction);
          },
          //SUCCESS
          () =>
          {
            ShowStatistics();
            Application.ShowMessage("Queue reset.");
          },
          //FAIL
          Application.LogException
        );
      }
     );
    }

    /// <summary>
    /// The base class uses this fixed address as its default service address.
    /// </summary>
    protected override string DefaultServiceUrl
    {
      get
      {
        return "https://live.replication.example/home/combinedevent/replication.service";
      }
    }
    /// <summary>
    /// Name under which the base class passes the combined event's id to the service.
    /// </summary>
    protected override string ParentObjectParameterName
    {
      get
      {
        return "combinedeventid";
      }
    }
    protected override void RefreshParentObject()
    {
      // Reloads the cached data so that later parent-object reads return current values.
      DataTableCacheRefresh();
    }
    protected override DataTable ParentObject
    {
      get
      {
        return DataTableCacheGet<CombinedEvent>();
      }
    }
    protected override bool IsPushUpReplication
    {
      get
      {
        return (DataTableCacheGet<CombinedEvent>().IsPushUpReplication);
      }
    }
    protected override bool IsPullDownReplication
    {
      get
      {
        return (DataTableCacheGet<CombinedEvent>().IsPullDownReplication);
      }
    }
  }
}
