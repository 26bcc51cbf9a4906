/*
 * Waits for SI-Card downloads through a master station. For each download it shows the card's
 * battery status, logs the download and passes it to a subclass to save. It adds two SIAC options.
 * One is a connect-time checkbox to ensure SIACs switch off, which also adds a confirmation
 * question at connect. The other is a checkbox that skips the voltage reading, which is reset
 * after every download so it covers only the next one. The voltage choice reaches the reader as a
 * delegate, so it is evaluated when the reader calls it rather than once at port open.
 */
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.Constants;
using System.Drawing;
using GaldaVio.GPS;

namespace GaldaVio.WinBase
{
  public abstract class DownloadViewBase<T1, T2, T3> :
    SerialPortReaderView<T1, T2, T3>
      where T1 : WinDataApplication<T2>
      where T2 : Database
      where T3 : View.DataTableCacheGetBase
  {
    bool acknowledgeImmediate;
    bool dontOfferDontReadVoltage;
    public DownloadViewBase(T1 application, View parentView, bool acknowledgeImmediate, bool autoHide = false, bool dontOfferDontReadVoltage = false) : 
      base(application, parentView, progressBar: true, autoHide: autoHide, closeViewPortOpenQuestion: "Stop downloading SI-Cards?")
    {
      this.acknowledgeImmediate = acknowledgeImmediate;
      this.dontOfferDontReadVoltage = dontOfferDontReadVoltage;
    }

    CheckBox switchOffSiac;
    CheckBox dontReadSiacVoltage;
    protected override SerialPortConnectionControl[] CreateExtraConnectControls()
    {
      var result = new List<SerialPortConnectionControl>(base.CreateExtraConnectControls());
      switchOffSiac = new CheckBox(this);
      switchOffSiac.Text = "Ensure SIAC Switch Off?";
      // This checkbox is disabled once connected, and the lambda ties it to whether SIAC cards are
      // allowed.
      result.Add(new SerialPortConnectionControl(switchOffSiac, SerialPortConnectionControlEnabledType.DisableOnConnect, () => CardTypeSiacAllowed));
      return result.ToArray();
    }

    DataLabel batteryLevel;
    protected override void DelayedBuild()
    {
      base.DelayedBuild();

      // The voltage checkbox may not exist, which is why other methods test dontReadSiacVoltage
      // for null.
      if (!dontOfferDontReadVoltage)
      {
        dontReadSiacVoltage = new CheckBox(this);
        dontReadSiacVoltage.ChangeDelegate = ChangeDontReadSiacVoltage;
        dontReadSiacVoltage.Text = "Don't read voltage on next SIAC download? (If you have a SIAC which repeatedly fails to download, then it might be the battery is in a state where reading the voltage causes the communication to be broken, this can be accompanied with 3 beeps.)";
      }

      batteryLevel = new DataLabel(this);
      batteryLevel.SetFont(Label.FontType.Big);
    }

    void ChangeDontReadSiacVoltage()
    {
      // While the box is ticked the battery label shows a red warning; unticking it clears the
      // label.
      if (!dontReadSiacVoltage.Value)
        batteryLevel.Clear();
      else
        batteryLevel.SetText("DO NOT read voltage on next download", Color.Red);
    }

    protected override void OpenViewShowData()
    {
      base.OpenViewShowData();
      // Visibility is set again on every open from CardTypeSiacAllowed.
      if (dontReadSiacVoltage != null)
        dontReadSiacVoltage.Visible = CardTypeSiacAllowed;
      batteryLevel.Visible = CardTypeSiacAllowed;
    }

    protected override MultipleQuestion[] ConnectQuestions
    {
      get
      {
        var questions = new List<MultipleQuestion>(base.ConnectQuestions);
        // The extra confirmation is asked only when SIACs are allowed and the switch-off box is
        // ticked.
        if (CardTypeSiacAllowed && switchOffSiac.Value)
          questions.Add(new MultipleQuestion("Are you sure you want to switch off all SIACs?"));
        return questions.ToArray();
      }
    }

    protected override HardwareIncorrect CheckMasterCorrect(ConfigBase masterConfig)
    {
      var hardwareIncorrect = HardwareIncorrect.MasterStationCheck(masterConfig, false);
      if(hardwareIncorrect == null)
        hardwareIncorrect = HardwareIncorrect.DownloadCheck(masterConfig as BS789Config, GetAllowedStationConfig(), false);
      return hardwareIncorrect;
    }

    protected override void PortOpened(ConfigBase masterConfig)
    {
      // ShouldReadSiacVoltage is passed as a method, so the reader gets the checkbox state at the
      // time it calls it.
      Reader.WaitForDownload(acknowledgeImmediate, switchOffSiac.Value, ShouldReadSiacVoltage);
    }

    bool ShouldReadSiacVoltage()
    {
      // With no checkbox the voltage is always read.
      return dontReadSiacVoltage == null || !dontReadSiacVoltage.Value;
    }

    /// <summary>
    /// Attempt get to a download, handing events
    /// </summary>
    protected override void CheckForData()
    {
      var downloadData = Reader.GetNextDownload();
      if (downloadData != null)
      {
        Application.ClearMessages();
        // Unticked after each download, so the skip applies to a single card only.
        if (dontReadSiacVoltage != null)
          dontReadSiacVoltage.Value = false;
                  
        CardBatteryLevel.BatteryStatus? cardBatteryStatus = CardBatteryLevel.GetBatteryStatus(downloadData);
        // With no battery status for this download, the previous card's message is cleared rather
        // than left showing.
        if (cardBatteryStatus == null)
          batteryLevel.Clear();
        else
          batteryLevel.SetText(CardBatteryLevel.BatteryMessage(downloadData.CardNumber.ToString(), cardBatteryStatus, BatteryMessageForParticipant),
            CardBatteryLevel.BatteryStatusColour(cardBatteryStatus));

        Application.LogDownload(downloadData);

        SaveDownload(downloadData);
      }
    }

    /// <summary>
    /// Lets a subclass preset the switch-off option.
    /// </summary>
    protected void SetSwitchOffSiac(bool value)
    {
      switchOffSiac.Value = value;
    }

    protected abstract bool CardTypeSiacAllowed { get; }

    protected abstract void SaveDownload(DownloadData downloadData);

    protected virtual StationConfigCourse[] GetAllowedStationConfig()
    {
      return GetAllowedDownloadConfig(false);
    }

    /// <summary>
    /// False by default; the value is passed to CardBatteryLevel.BatteryMessage when the battery
    /// text is built.
    /// </summary>
    protected virtual bool BatteryMessageForParticipant => false;
  }
}
