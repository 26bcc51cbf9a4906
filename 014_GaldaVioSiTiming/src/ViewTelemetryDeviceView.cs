/*
 * Shows one telemetry device taken from the cache, with a count of its received packets, and lets
 * the user clear its receipts or delete it. The constructor fills the navigation panel with a
 * modify view, one push view for each device type in standard order that can push, and an export
 * view. RefreshStats is used both when the data is shown and after Clear Down, so the packet count
 * is read again once receipts change.
 */
using GaldaVio.Data;
using static GaldaVio.Data.Database;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GaldaVio.SiTiming
{
  public partial class ViewTelemetryDeviceView : View<SiTiming, SiTimingDatabase, DataTableCacheGetTelemetryDevice>, IDeleteView
  {
    private DataLabel device;
    private DataLabel packetCount;

    public ViewTelemetryDeviceView(SiTiming application, View parentView)
      : base(application, parentView, false)
    {
      AddToNavigationPanel(new ModifyTelemetryDeviceView(application, this));
      foreach (TelemetryDevice.DeviceType type in TelemetryDevice.StandardOrder(false))
      {
        // Only types for which CanPush is true get a push view, so the panel may hold fewer push
        // views than there are types.
        if (TelemetryDevice.CanPush(type))
          AddToNavigationPanel(new TelemetryReceiverPushView(application, this, type));
      }
      AddToNavigationPanel(new TelemetryDeviceExportView(application, this));
    }

    protected override Action[] Actions
    {
      get
      {
        return
          new List<Action>(base.Actions)
          {
            new Action("Clear Down", "Action.gif", ClearDown),
          }
          .ToArray();
      }
    }

    public override string GetName()
    {
      return "View Telemetry Device";
    }

    protected override Type OpenViewCheckDataNotDeletedType { get { return typeof(TelemetryDevice); } }
    /// <summary>
    /// This is true so the data is shown again on return from a child view such as the modify view.
    /// </summary>
    protected override bool OpenViewFromChildReshowData { get { return true; } }

    protected override void OpenViewShowData()
    {
      base.OpenViewShowData();
      RefreshStats();
    }

    private void RefreshStats()
    {
      TelemetryDevice d = DataTableCacheGet.TelemetryDevice();
      device.Text = d.RecordRepresentation;
      packetCount.Text = TelemetryReceipt.ReceiptCount(d, false, false) + " packets received";
    }

    private void ClearDown()
    {
      // Nothing is removed until the user confirms. After the transaction, the second delegate
      // recounts packets and reports success.
      Application.ShowSuperQuestion(
        "Remove all receipts for this " + TelemetryDevice.DeviceTypeToString(DataTableCacheGet.TelemetryDevice().Type) + "?",
        delegate ()
        {
          RunTransactionShowError(
            delegate (DataTransaction transaction)
            {
              TelemetryReceipt.ClearDown(transaction, DataTableCacheGet.TelemetryDevice());
            },
            delegate ()
            {
              RefreshStats();
              Application.ShowMessage("Receipts cleared down.");
            });
        });
    }

    public void Delete()
    {
      RunTransactionDeleteShowErrorOrClose(
        delegate (DataTransaction transaction)
        {
          TelemetryDevice d = DataTableCacheGet.TelemetryDevice();
          // Receipts are cleared in the same transaction, before the device itself is deleted.
          // TelemetryDeviceDeleted is passed on as the delete callback.
          TelemetryReceipt.ClearDown(transaction, d);
          d.Delete(transaction, false);
        },
        DataTableCacheGet.TelemetryDeviceDeleted);
    }
  }
}
