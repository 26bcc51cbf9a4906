/*
 * Builds the desktop views that collect telemetry punches from devices of one type by pulling them
 * from a service, and shows those devices' collection status. TelemetryDeviceRecevierControl<T>
 * owns the service URL and API key inputs and the log windows for one device type and push/pull
 * mode, and passes pull/push calls to a decoder created for that type. TelemetryDeviceStatusGrid
 * draws one row per device and hides columns that no device needs. TelemetryReceiverPullView ties
 * the two to an auto-refresh controller: each refresh reloads the data cache, pulls for every
 * enabled device of the type, logs the results and redraws the grid. The control's
 * CreateConnectControls must run before any method that touches the decoder, URL or key, and
 * CreateLogControls must run before logging.
 */
namespace GaldaVio
{
  namespace SiTiming
  {
    /// <summary>
    /// Per-device-type connection and logging controls for a receiver view, whose settings are
    /// stored in ini keys derived from the device type and the push flag.
    /// </summary>
    public class TelemetryDeviceRecevierControl<T> where T: DataTableCacheGetEvent
    {
      /// <summary>
      /// Only stores its arguments; no controls or decoder exist until the view's build step calls
      /// CreateConnectControls and CreateLogControls.
      /// </summary>
      public TelemetryDeviceRecevierControl(WinBase.View<SiTiming, SiTimingBase.SiTimingDatabase, T> view, SiTimingBase.TelemetryDevice.DeviceType deviceType, bool isPush)
      {
        this.view = view;
        this.deviceType = deviceType;
        this.isPush = isPush;
      }

      public SiTimingBase.TelemetryDevice.DeviceType DeviceType {get{ return deviceType;}}

      public void CreateConnectControls()
      {
        // The decoder is created first because the service URL control below takes its default
        // from it; view.TransactionReloadData is handed in as the decoder's reload delegate.
        decoder = SiTimingBase.TelemetryReceipt.TelemetryDeviceDecoderBase.CreateDecoder(view.Application, view.Application.Database, new Data.Database.TransactionReloadDataDelegate(view.TransactionReloadData), deviceType);

        // The ini key comes from IniServiceUrl, and the fallback URL is the decoder's default for
        // the current push or pull mode.
        serviceUrl = new WinBase.ServiceUrlControl(view, IniServiceUrl, decoder.DefaultServiceUrl(isPush));

        apiKey = new WinBase.TextBoxText(view);
        apiKey.Label = "API Key";
      }

      /// <summary>
      /// Errors and punches go to separate windows, and the punch window displays at most the last
      /// 50 messages.
      /// </summary>
      public void CreateLogControls()
      {
        errorWindow = new WinBase.LogWindow(view, true);
        errorWindow.Label = "Error Log";
        errorWindow.SetHeight(100);

        punchWindow = new WinBase.LogWindow(view, true);
        punchWindow.Label = "Punches";
        punchWindow.MaxMessagesToDisplay = 50;
        punchWindow.SetHeight(100);
      }

      /// <summary>
      /// Example: in push mode the name is the type string plus " Receiver Push"; in pull mode "
      /// Pull" is added only for a type that CanPush, otherwise the name ends at " Receiver".
      /// </summary>
      public string GetName()
      {
        System.Text.StringBuilder name = new System.Text.StringBuilder();
        name.Append(SiTimingBase.TelemetryDevice.DeviceTypeToString(deviceType));
        name.Append(" Receiver");

        if(isPush)
        {
          name.Append(" Push");
        }
        else
        {
          if(SiTimingBase.TelemetryDevice.CanPush(deviceType))
          {
            name.Append(" Pull");
          }
        }

        return name.ToString();
      }

      /// <summary>
      /// Visibility and the required flag both follow the decoder, so a type without a URL or key
      /// neither shows nor demands it; stored values are loaded only for inputs that apply.
      /// </summary>
      public void OpenViewShowData()
      {
        serviceUrl.Visible = decoder.ServiceUrlApplies;
        serviceUrl.Required = decoder.ServiceUrlApplies;
        if(decoder.ServiceUrlApplies)
        {
          serviceUrl.ReadFromIni();
        }

        apiKey.Visible = decoder.ApiKeyApplies;
        apiKey.Required = decoder.ApiKeyApplies;
        if(decoder.ApiKeyApplies)
        {
          apiKey.Value = view.Application.GetIniSetting(IniApiKey);
        }
      }

      /// <summary>
      /// Only the service URL control contributes questions before starting; the API key adds none.
      /// </summary>
      public WinBase.MultipleQuestion[] StartQuestions()
      {
        System.Collections.Generic.List<WinBase.MultipleQuestion> questions = new System.Collections.Generic.List<WinBase.MultipleQuestion>();

        questions.AddRange(serviceUrl.StartQuestions());

        return questions.ToArray();        
      }

      /// <summary>
      /// Uses the same conditions as OpenViewShowData, so ini values for inputs that don't apply to
      /// this type are left untouched.
      /// </summary>
      public void WriteToIni()
      {
        if(decoder.ServiceUrlApplies)
        {
          serviceUrl.WriteToIni();
        }

        if(decoder.ApiKeyApplies)
        {
          view.Application.WriteIniSetting(IniApiKey, apiKey.Value);
        }
      }

      /// <summary>
      /// Both inputs are locked while collection runs and unlocked when it stops.
      /// </summary>
      public void EnableControlsStartStop(bool nowRunning)
      {
        serviceUrl.Enabled = !nowRunning;
        apiKey.Enabled = !nowRunning;
      }

      public void LogError(string error)
      {
        errorWindow.LogMessage(error);
      }

      /// <summary>
      /// Each error string becomes one message in the error window and each punch string one
      /// message in the punch window.
      /// </summary>
      public void LogReceipt(SiTimingBase.TelemetryPacketProcessingResultWithCount result)
      {
        foreach(string e in result.Errors)
        {
          errorWindow.LogMessage(e);
        }

        foreach(string p in result.Punches)
        {
          punchWindow.LogMessage(p);
        }
      }

      /// <summary>
      /// Passes the current URL and key values even when the inputs are hidden; getDevice goes to
      /// the decoder unchanged.
      /// </summary>
      public SiTimingBase.TelemetryPacketProcessingResultWithCount Pull(SiTimingBase.TelemetryReceipt.TelemetryDeviceDecoderBase.GetDevice getDevice)
      {
        return decoder.Pull(serviceUrl.Value, apiKey.Value, getDevice);
      }

      public SiTimingBase.TelemetryReceipt.TelemetryDeviceDecoderBase.PushInformation Push(SiTimingBase.TelemetryReceipt.TelemetryDeviceDecoderBase.GetDevice getDevice)
      {
        return decoder.Push(serviceUrl.Value, apiKey.Value, getDevice);
      }
      
      /// <summary>
      /// The default key is the enum name plus "ServiceUrl", with "Push" added in push mode. ROC
      /// then gets one key for both modes, EiderNewServer gets separate push and pull keys, and the
      /// three SiCenter types share "LTEModemServiceUrl", so they read and write the same stored
      /// URL.
      /// </summary>
      string IniServiceUrl 
      {
        get 
        {
          string result = deviceType.ToString() + "ServiceUrl";
          if(isPush)
          {
            result += "Push";
          }

          switch(deviceType)
          {
            case SiTimingBase.TelemetryDevice.DeviceType.ROC:
              result = "RocServiceUrl";
              break;
            case SiTimingBase.TelemetryDevice.DeviceType.EiderNewServer:
              if(isPush)
              {
                result = "EiderPushServiceUrl";
              }
              else
              {
                result = "EiderPullServiceUrl";
              }
              break;
            case SiTimingBase.TelemetryDevice.DeviceType.SiCenterLteModem:
            case SiTimingBase.TelemetryDevice.DeviceType.SiCenterEventID:
            case SiTimingBase.TelemetryDevice.DeviceType.SiCenterUsername:
              result = "LTEModemServiceUrl";
              break;
          }

          return result;
        }
      }

      /// <summary>
      /// The default key is the enum name plus "ApiKey" and does not depend on push mode; Osprey
      /// and EiderNewServer are mapped to fixed key names instead.
      /// </summary>
      string IniApiKey 
      {
        get 
        {
          string result = deviceType.ToString() + "ApiKey";

          switch(deviceType)
          {
            case SiTimingBase.TelemetryDevice.DeviceType.Osprey:
              result = "GPPApiKey";
              break;
            case SiTimingBase.TelemetryDevice.DeviceType.EiderNewServer:
              result = "EiderApiKey";
              break;
          }

          return result;
        }
      }



      private WinBase.View<SiTiming, SiTimingBase.SiTimingDatabase, T> view;
      private SiTimingBase.TelemetryDevice.DeviceType deviceType;
      private bool isPush;

      /// <summary>
      /// Null until CreateConnectControls runs.
      /// </summary>
      private SiTimingBase.TelemetryReceipt.TelemetryDeviceDecoderBase decoder;

      protected WinBase.ServiceUrlControl serviceUrl;

      protected WinBase.TextBoxText apiKey;

      private WinBase.LogWindow errorWindow;
      private WinBase.LogWindow punchWindow;
    }

    /// <summary>
    /// Grid of telemetry devices, one row per device. Columns with no useful content are hidden,
    /// and the serial number column title is built from the device types shown.
    /// </summary>
    public class TelemetryDeviceStatusGrid
    {
      /// <summary>
      /// When all rows share one device type, the device type column is hidden because
      /// ColumnApplies returns false for it.
      /// </summary>
      public TelemetryDeviceStatusGrid(WinBase.View<SiTiming, SiTimingBase.SiTimingDatabase, DataTableCacheGetEvent> view, bool singleDeviceType)
      {
        this.singleDeviceType = singleDeviceType;

        columns = new Columns();
        devices = new WinBase.Grid<SiTimingBase.TelemetryDevice>(view, columns.NumberColumns);
      }

      /// <summary>
      /// Hides start from ColumnApplies, and the status, battery and error columns are then
      /// unhidden as soon as any device needs them, so such a column stays hidden only if no row
      /// qualifies.
      /// </summary>
      public void ShowData(SiTimingBase.TelemetryDevice[] devices)
      {
        string[] columTitles = new string[columns.NumberColumns];
        int[] columnWidths = new int[columns.NumberColumns];
        bool[] hides = new bool[columns.NumberColumns];
        bool[] rightAligns = new bool[columns.NumberColumns];

        for(int col = 0; col < columns.NumberColumns; ++col)
        {
          columTitles[col] = ColumnTitle(col);
          columnWidths[col] = ColumnWidth(col);
          hides[col] = !ColumnApplies(col);
          rightAligns[col] = ColumnRightAlign(col);
        }

        // Collects distinct serial number labels in first-seen order for the column title.
        System.Collections.Generic.List<string> serialNumbers = new System.Collections.Generic.List<string>();
        System.Collections.Generic.List<WinBase.Grid<SiTimingBase.TelemetryDevice>.GridRow> rows = new System.Collections.Generic.List<WinBase.Grid<SiTimingBase.TelemetryDevice>.GridRow>();
        foreach(SiTimingBase.TelemetryDevice device in devices)
        {
          string serialNumberName = SiTimingBase.TelemetryDevice.DeviceSerialNumberName(device.Type);
          if(!serialNumbers.Contains(serialNumberName))
          {
            serialNumbers.Add(serialNumberName);
          }
          if(SiTimingBase.TelemetryDevice.GetStatusRecords(device.Type))
          {
            hides[columns.LastSentStatus.Number] = false;
          }
          if(SiTimingBase.TelemetryDevice.GetBatteryInfo(device.Type))
          {
            hides[columns.LastBattery.Number] = false;
          }
          // Computed once per device and reused both for the hide decision and for the NumErrors
          // cell through ColumnValue.
          int errorCount = SiTimingBase.TelemetryReceipt.ReceiptCount(device, false, true);
          if(errorCount > 0)
          {
            hides[columns.NumErrors.Number] = false;
          }

          SiTimingBase.TelemetryReceiptInfo receiptInfo = SiTimingBase.TelemetryReceipt.GetReceiptInfo(device);

          // Disabled devices are drawn gray; null keeps the grid's default color.
          System.Nullable<System.Drawing.Color> cellColor = null;
          if(device.Disabled)
          {
            cellColor = System.Drawing.Color.Gray;
          }

          string[] cellValues = new string[columns.NumberColumns];
          for(int col = 0; col < columns.NumberColumns; ++col)
          {
            cellValues[col] = ColumnValue(device, errorCount, receiptInfo, col);
          }
          
          // The device itself is attached to its row.
          rows.Add(new WinBase.Grid<SiTimingBase.TelemetryDevice>.GridRow(cellValues, cellColor, null, device));
        }

        // Example: devices whose types use the labels "A" and "B" give the title "A/B"; with no
        // devices the title is empty.
        columTitles[columns.SerialNumber.Number] = string.Join("/", serialNumbers.ToArray());

        this.devices.SetTitles(columTitles);
        this.devices.setColumnWidths(columnWidths);
        this.devices.SetColumnHides(hides);
        this.devices.SetColumnRightAligns(rightAligns);
        this.devices.SetData(rows.ToArray());
      }

      /// <summary>
      /// Each lookup matches columnNo against a column's Number; an unknown number gets an empty
      /// title, a width of 0, and is hidden and left-aligned by the helpers below.
      /// </summary>
      string ColumnTitle(int columnNo)
      {
        if(columnNo == columns.DeviceType.Number) return "Device Type";
        if(columnNo == columns.SerialNumber.Number) return string.Empty;
        if(columnNo == columns.Description.Number) return "Description";
        if(columnNo == columns.LastSentPunch.Number) return "Last Collection Time Punch";
        if(columnNo == columns.LastSentStatus.Number) return "Last Collection Time Status";
        if(columnNo == columns.LastBattery.Number) return "Last Battery";
        if(columnNo == columns.NumPackets.Number) return "Num Punches";
        if(columnNo == columns.NumErrors.Number) return "Num Errors";
        return string.Empty;
      }

      int ColumnWidth(int columnNo)
      {
        if(columnNo == columns.DeviceType.Number) return 130;
        if(columnNo == columns.SerialNumber.Number) return 100;
        if(columnNo == columns.Description.Number) return 150;
        if(columnNo == columns.LastSentPunch.Number) return 150;
        if(columnNo == columns.LastSentStatus.Number) return 150;
        if(columnNo == columns.LastBattery.Number) return 100;
        if(columnNo == columns.NumPackets.Number) return 80;
        if(columnNo == columns.NumErrors.Number) return 80;
        return 0;
      }

      /// <summary>
      /// Status, battery and error columns are hidden by default and are shown only when ShowData
      /// finds a device that needs them.
      /// </summary>
      bool ColumnApplies(int columnNo)
      {
        if(columnNo == columns.DeviceType.Number) return !singleDeviceType;
        if(columnNo == columns.SerialNumber.Number) return true;
        if(columnNo == columns.Description.Number) return true;
        if(columnNo == columns.LastSentPunch.Number) return true; 
        if(columnNo == columns.LastSentStatus.Number) return false;
        if(columnNo == columns.LastBattery.Number) return false;
        if(columnNo == columns.NumPackets.Number) return true;
        if(columnNo == columns.NumErrors.Number) return false;
        return false;
      }

      bool ColumnRightAlign(int columnNo)
      {
        if(columnNo == columns.NumPackets.Number || columnNo == columns.NumErrors.Number)
        {
          return true;
        }
        return false;
      }


      /// <summary>
      /// In the device type cell, " PUSH" or " PULL" is added only for types that CanPush, matching
      /// how GetName labels modes.
      /// </summary>
      string ColumnValue(SiTimingBase.TelemetryDevice device, int errorCount, SiTimingBase.TelemetryReceiptInfo receiptInfo, int columnNo)
      {
        if(columnNo == columns.DeviceType.Number)
        {
          string type = SiTimingBase.TelemetryDevice.DeviceTypeToString(device.Type);
          if(SiTimingBase.TelemetryDevice.CanPush(device.Type))
          {
            if(device.Push)
            {
              type += " PUSH";
            }
            else
            {
              type += " PULL";
            }
          }
          return type;
        }
        if(columnNo == columns.SerialNumber.Number) return device.SerialNumber;
        if(columnNo == columns.Description.Number) return device.Description;
        if(columnNo == columns.LastSentPunch.Number) return receiptInfo.LastSentPunch;
        if(columnNo == columns.LastSentStatus.Number) return receiptInfo.LastSentStatus;
        if(columnNo == columns.LastBattery.Number) return receiptInfo.BatteryInfo;
        // Unlike the error count, the punch count is queried here each time a cell is built.
        if(columnNo == columns.NumPackets.Number) return(SiTimingBase.TelemetryReceipt.ReceiptCount(device, false, false)).ToString();;
        if(columnNo == columns.NumErrors.Number) return(errorCount).ToString();
        return string.Empty;
      }


      /// <summary>
      /// Each Column is created with the base's columns collection, which also supplies
      /// NumberColumns, so every column must be set up here.
      /// </summary>
      private class Columns : Base.ColumnsBase
      {
        public Columns() : base(false)
        {
          DeviceType = new Base.Column(columns);
          SerialNumber = new Base.Column(columns);
          Description = new Base.Column(columns);
          LastSentPunch = new Base.Column(columns);
          LastSentStatus = new Base.Column(columns);
          LastBattery = new Base.Column(columns);
          NumPackets = new Base.Column(columns);
          NumErrors = new Base.Column(columns);
        }

        public Base.Column DeviceType {get; private set;}
        public Base.Column SerialNumber {get; private set;}
        public Base.Column Description {get; private set;}
        public Base.Column LastSentPunch {get; private set;}
        public Base.Column LastSentStatus {get; private set;}
        public Base.Column LastBattery {get; private set;}
        public Base.Column NumPackets {get; private set;}
        public Base.Column NumErrors {get; private set;}
      }


      private bool singleDeviceType;

      private Columns columns;
      private WinBase.Grid<SiTimingBase.TelemetryDevice> devices;
    }

    /// <summary>
    /// Pull-mode receiver view: it builds its control with isPush false and polls the service on
    /// the refresh controller's timer or on demand.
    /// </summary>
    public class TelemetryReceiverPullView : WinBase.View<SiTiming, SiTimingBase.SiTimingDatabase, DataTableCacheGetEvent>, IEventInProgressView
    {
      public TelemetryReceiverPullView(SiTiming application, WinBase.View parentView, SiTimingBase.TelemetryDevice.DeviceType deviceType) : base(application, parentView, false)
      {
        telemetryDeviceReceiver = new TelemetryDeviceRecevierControl<DataTableCacheGetEvent>(this, deviceType, false);
      }

      /// <summary>
      /// The connect controls are built first so the URL control exists before the controller can
      /// call StartQuestions; the log windows and grid follow.
      /// </summary>
      protected override void DelayedBuild()
      {
        telemetryDeviceReceiver.CreateConnectControls();

        refreshController = new WinBase.AutoRefreshController(this, false, false);
        refreshController.SetRange(10, 1, 120, 1);
        refreshController.StartStop = StartStop;
        refreshController.StartQuestions = telemetryDeviceReceiver.StartQuestions;
        refreshController.Refresh = CheckForMessages;

        telemetryDeviceReceiver.CreateLogControls();

        devices = new TelemetryDeviceStatusGrid(this, true);
      }

      public override string GetName()
      {
        return telemetryDeviceReceiver.GetName();
      }

      /// <summary>
      /// The view is not offered when the current event has no devices of this type.
      /// </summary>
      protected override bool CanShowView()
      {
        bool result = base.CanShowView();

        if(SiTimingBase.TelemetryDevice.GetByType(DataTableCacheGet.Event, telemetryDeviceReceiver.DeviceType, false).Length == 0)
        {
          result = false;
        }
        return result;
      }

      /// <summary>
      /// The first display only redraws the grid without pulling, and the inputs start unlocked.
      /// </summary>
      protected override void OpenViewShowData()
      {
        base.OpenViewShowData();
        telemetryDeviceReceiver.OpenViewShowData();

        RefreshGrid(false);
        EnableControlsStartStop(false);
      }

      /// <summary>
      /// While collection is running, closing asks for confirmation first.
      /// </summary>
      protected override string CloseViewQuestion 
      {
        get 
        {
          if(refreshController.Running)
          {
            return "Stop collecting data?";
          }
          return base.CloseViewQuestion;
        }
      }

      /// <summary>
      /// Settings are saved when collection starts so the next opening restores them.
      /// </summary>
      void StartStop(bool nowRunning)
      {
        if(nowRunning)
        {
          telemetryDeviceReceiver.WriteToIni();
        }
        EnableControlsStartStop(nowRunning);
      }

      void EnableControlsStartStop(bool nowRunning)
      {
        telemetryDeviceReceiver.EnableControlsStartStop(nowRunning);
      }

      /// <summary>
      /// A manual refresh also saves the settings; timer refreshes skip this, because the inputs
      /// are locked while running.
      /// </summary>
      bool CheckForMessages(bool fromTimer)
      {
        if(!fromTimer)
        {
          telemetryDeviceReceiver.WriteToIni();
        }

        // The cache is refreshed before pulling, so the device list and receipt counts reflect the
        // latest data.
        DataTableCacheRefresh();

        RefreshGrid(true);

        return false;
      }

      /// <summary>
      /// With andCheckForMessages false, the grid is only redrawn.
      /// </summary>
      void RefreshGrid(bool andCheckForMessages)
      {
        SiTimingBase.TelemetryDevice[] devices;
        devices = SiTimingBase.TelemetryDevice.GetByType(DataTableCacheGet.Event, telemetryDeviceReceiver.DeviceType, false);

        if(andCheckForMessages)
        {
          foreach(SiTimingBase.TelemetryDevice device in devices)
          {
            if(!device.Disabled)
            {
              // dc puts this device into the cache so that dcg.TelemetryDevice refers to it during
              // Pull. RemoveFromCache sits outside the try, so it runs after success and after a
              // caught exception alike; a failing device is logged and the loop moves on.
              DataTableCacheSetTelemetryDevice dc = new DataTableCacheSetTelemetryDevice(this, device);
              DataTableCacheGetTelemetryDevice dcg = new DataTableCacheGetTelemetryDevice(this);
              try
              {
                SiTimingBase.TelemetryPacketProcessingResultWithCount result = telemetryDeviceReceiver.Pull(dcg.TelemetryDevice);
                telemetryDeviceReceiver.LogReceipt(result);
              }
              catch(System.Exception ex)
              {
                telemetryDeviceReceiver.LogError(Application.ExceptionMessage(ex));
                Application.LogExceptionNonVocal(ex);
              }
              dc.RemoveFromCache();
            }
          }
        }

        // The grid uses the device list fetched before pulling, but receipt counts are read in
        // ShowData, so they include the punches just pulled.
        this.devices.ShowData(devices);
      }


      private TelemetryDeviceRecevierControl<DataTableCacheGetEvent> telemetryDeviceReceiver;
      private WinBase.AutoRefreshController refreshController;
      private TelemetryDeviceStatusGrid devices;
    }
  }
}
