/*
 * Collects punches that an SRR dongle sends in autosend mode and groups them by card until a
 * card's full set of records has arrived. It then builds one download from that card's ordinary
 * punches, adds a download punch made up here, and passes the result to a subclass to save.
 * PortOpened must run first: it stores the dongle serial and picks the station config for the
 * download punch, and it closes the ports if no config is found. A red label shows each pending
 * card's progress. Once a card completes, its further punches are ignored for ten seconds.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.Constants;
using System.Drawing;
using GaldaVio.GPS;

namespace GaldaVio.WinBase
{
  public abstract class DongleDownloadViewBase<T1, T2, T3> :
    SerialPortReaderView<T1, T2, T3>
      where T1 : WinDataApplication<T2>
      where T2 : Database
      where T3 : View.DataTableCacheGetBase
  {
    public DongleDownloadViewBase(T1 application, View parentView)
      : base(application, parentView, closeViewPortOpenQuestion: "Stop downloading SI-Cards?")
    {
    }

    protected override void DelayedBuild()
    {
      base.DelayedBuild();

      // Built after base.DelayedBuild, and before any call to RefreshPendingMonitor, which writes
      // to this label.
      pendingMonitor = new DataLabel(this);
      pendingMonitor.SetFont(Label.FontType.Big, Color.Red);
    }

    protected override void OpenViewShowData()
    {
      base.OpenViewShowData();
      // Both dictionaries are emptied on each open, so partial cards or recent completions from an
      // earlier session cannot affect new punches.
      pendingPunches.Clear();
      recentDongleDownloads.Clear();
      RefreshPendingMonitor();
    }

    protected abstract StationConfigCourse[] GetAllowedStationConfig();

    protected override HardwareIncorrect CheckMasterCorrect(ConfigBase masterConfig)
    {
      // Only a DongleConfig can pass; AutoSendCheck then decides whether it is acceptable.
      if (masterConfig is DongleConfig)
        return HardwareIncorrect.AutoSendCheck(masterConfig);
      return new HardwareIncorrect("Only SRR Dongle allowed here.", null);
    }

    int dongleSerialNumber;
    StationConfigCourse sccForDongleDownloadPunch;
    protected override void PortOpened(ConfigBase masterConfig)
    {
      // Stored so every download punch built in CheckForData carries this dongle's serial number.
      dongleSerialNumber = ((DongleConfig)masterConfig).SerialNumber;
      sccForDongleDownloadPunch = PickBestAllowedConfig(GetAllowedStationConfig());
      // Without a config there is no control code or station mode for the download punch, so
      // reading is stopped before it begins.
      if (sccForDongleDownloadPunch == null)
      {
        Application.ShowError("Not enough information to write a download punch.");
        ClosePorts();
        return;
      }

      Reader.WaitForAutosend(SiacStatusPunches.detached);
    }

    /// <summary>
    /// Maps card number to a map of visited order to punch. The inner key means a record sent twice
    /// for the same position is stored only once.
    /// </summary>
    Dictionary<int, Dictionary<int, PunchData>> pendingPunches = new Dictionary<int, Dictionary<int, PunchData>>();
    /// <summary>
    /// A card that completed within this window has its later punches dropped, e.g. a card
    /// completed at 12:00:00 is ignored until after 12:00:10.
    /// </summary>
    static TimeSpan RecentDongleDownloadWithin = TimeSpan.FromSeconds(10);
    Dictionary<int, DateTime> recentDongleDownloads = new Dictionary<int, DateTime>();
    DataLabel pendingMonitor;
    protected override void CheckForData()
    {
      var pd = Reader.GetNextPunch();
      if(pd != null)
      {
        // Both values are needed: VisitedOrder is the inner key and TotalPunches decides when a
        // card is complete.
        if(pd.TotalPunches == null || pd.VisitedOrder == null)
        {
          Application.ShowError("Punch is not from SRR Dongle, or Beacon is not in all records mode.");
          return;
        }

        // Expired card numbers are collected first and removed afterwards, because a Dictionary
        // cannot be changed while its Keys are being enumerated.
        List<int> removeRecent = new List<int>();
        foreach (int cardNumber in recentDongleDownloads.Keys)
          if (recentDongleDownloads[cardNumber] + RecentDongleDownloadWithin < DateTime.Now)
            removeRecent.Add(cardNumber);
        foreach (var removeCardNumber in removeRecent)
          recentDongleDownloads.Remove(removeCardNumber);

        if (!recentDongleDownloads.ContainsKey(pd.CardNumber))
        {
          if (!pendingPunches.ContainsKey(pd.CardNumber))
            pendingPunches.Add(pd.CardNumber, new Dictionary<int, PunchData>());

          if (!pendingPunches[pd.CardNumber].ContainsKey(pd.VisitedOrder.Value))
          {
            pendingPunches[pd.CardNumber].Add(pd.VisitedOrder.Value, pd);

            // A card completes when it holds as many distinct visited orders as the punch's total,
            // e.g. total 5 and orders 1 to 5 received means the fifth distinct record completes
            // it.
            if (pendingPunches[pd.CardNumber].Count == pd.TotalPunches &&
                pd.TotalPunches != null)
            {
              var now = DateTime.Now;
              var dd = new DownloadData(pd.CardNumber, PunchDataStatus.OK, false);
              foreach (var punch in pendingPunches[pd.CardNumber].Values)
              {
                // Only punches whose SiacStatusPunch is none go into the download; status punches
                // are left out.
                if(punch.SiacStatusPunch == SiacStatusPunches.none)
                  dd.AddPunch(punch);
              }
              // Timestamped with the current local time and stamped with the chosen config's
              // control code and station mode.
              var dongleDownloadPunch = new PunchData(dd.CardNumber, new PunchDateTime(now.TimeOfDay, new Date(now)), sccForDongleDownloadPunch.ControlCode, sccForDongleDownloadPunch.StationMode);
              dongleDownloadPunch.SerialNumber = dongleSerialNumber;
              dd.AddPunch(dongleDownloadPunch);
              // Removed before the refresh so the finished card drops off the label.
              pendingPunches.Remove(pd.CardNumber);
              RefreshPendingMonitor();

              // Add cannot hit a duplicate key here, since the card was confirmed absent from
              // recentDongleDownloads above.
              recentDongleDownloads.Add(pd.CardNumber, DateTime.Now);

              Application.ClearMessages();
              Application.LogDownload(dd);

              SaveDownload(dd);
            }
            else
              RefreshPendingMonitor();
          }
        }
      }
    }

    void RefreshPendingMonitor()
    {
      try
      {
        var displayExpected = new List<string>();
        // Each card is shown as "card count/total", e.g. "12345 3/5", with entries joined by "; ".
        foreach (var cardNumber in pendingPunches.Keys)
        {
          int totalExpected = -1;
          foreach (var punch in pendingPunches[cardNumber].Values) // Any punch has total, or none of them have
          {
            totalExpected = punch.TotalPunches.Value;
            break;
          }
          displayExpected.Add(cardNumber.ToString() + " " +
            pendingPunches[cardNumber].Count + "/" + totalExpected.ToString());
        }
        pendingMonitor.Text = String.Join("; ", displayExpected.ToArray());
      }
      catch (Exception ex)
      {
        // Any failure while building the text is logged through LogExceptionNonVocal rather than
        // thrown, so punch handling in CheckForData carries on.
        Application.LogExceptionNonVocal(ex);
      }
    }

    protected abstract void SaveDownload(DownloadData downloadData);
  }
}
