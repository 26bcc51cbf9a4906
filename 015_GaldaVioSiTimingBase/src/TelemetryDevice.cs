using System;
using System.Collections.Generic;
using System.Text;
using GaldaVio.Data;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
  /// <summary>
  /// Wrapper around the TelemetryDevice table to create and edit.
  /// </summary>
  public class TelemetryDevice : DataTable<SiTimingDatabase>
  {
    #region Constants

    /// <summary>
    /// Type of device.
    /// </summary>
    public enum DeviceType
    {
      /// <summary>
      /// Osprey messaging device.  (Defunct.)
      /// </summary>
      Osprey = 0,

      /// <summary>
      /// Eider database, old server.
      /// </summary>
      EiderOldServer = 1,

      /// <summary>
      /// Center web service in old format.  (Defunct.)
      /// </summary>
      SiCenterOld = 2,

      /// <summary>
      /// ROC tracker.
      /// </summary>
      ROC = 3,

      /// <summary>
      /// Zhanlong Sports API.
      /// </summary>
      ZhanlongSports = 4,

      /// <summary>
      /// BlueBox telemetry receiver.
      /// </summary>
      OResultsBlueBox = 5,

      /// <summary>
      /// Eider database, new server.
      /// </summary>
      EiderNewServer = 6,

      /// <summary>
      /// Center web service using an LTE modem.
      /// </summary>
      SiCenterLteModem = 7,

      /// <summary>
      /// Center web service using an event ID.
      /// </summary>
      SiCenterEventID = 8,

      /// <summary>
      /// Center web service using a username.
      /// </summary>
      SiCenterUsername = 9
    }

    /// <summary>
    /// Database limit
    /// </summary>
    public const int DescriptionLength = 50;

    /// <summary>
    /// All the From Time fields are in a TIME storage format only
    /// </summary>
    public const string TimeFromTimeFormat = "HH:MM:SS";

    #endregion

    /// <summary>
    /// Name of the "Serial Number" value for each type of device.
    /// </summary>
    /// <param name="type">Telemetry type supplier as an enum.</param>
    /// <returns>Text name.</returns>
    public static string DeviceSerialNumberName(DeviceType type)
    {
      // Types with no case of their own, ZhanlongSports among them, fall through to the generic
      // "Number" label.
      switch (type) 
      {
        default:
          return "Number";
        case DeviceType.Osprey: 
          return "SIM Phone No.";
        case DeviceType.EiderOldServer: 
        case DeviceType.EiderNewServer: 
          return "IMEI";
        case DeviceType.ROC: 
          return "MAC Address";
        case DeviceType.OResultsBlueBox:
        case DeviceType.ZhanlongSports:
        case DeviceType.SiCenterOld:
        case DeviceType.SiCenterEventID:
          return "Event ID";
        case DeviceType.SiCenterLteModem:
          return "Modem Serial Number";
        case DeviceType.SiCenterUsername:
          return "Username";
      }
    }

    /// <summary>
    /// Find a single device by ID.
    /// </summary>
    /// <param name="eventObj">Event beginning at.</param>
    /// <param name="id">ID of Device to look up.</param>
    /// <returns>Found device or null if not found.</returns>
    public static TelemetryDevice GetById(GaldaVio.SiTimingBase.Event eventObj, Guid id)
    {
      // The factory ties each row it builds to the given event, because the event's clock is
      // needed to encode and decode dates.
      return GetRowById<TelemetryDevice>(eventObj.Database, id, delegate() { return new TelemetryDevice(eventObj); }, null);
    }

    /// <summary>
    /// Get a list of all devices that can be telemetry senders for an event.
    /// </summary>
    /// <param name="eventObj">Event beginning at.</param>
    /// <returns>Array of list found at that event.</returns>
    public static TelemetryDevice[] GetForEvent(Event eventObj)
    {
      SqlBuilder query = new SqlBuilder();

      TelemetryDevice table = new TelemetryDevice(eventObj);
      query.AddSimpleSelect(table);
      query.Append(" WHERE ");
      query.AddWhereEquals(table.eventId, eventObj.ID);
      // The result is ordered by description so the list reads in display order.
      query.Append(" ORDER BY " + table.description.SqlName);

      return GetDataSet<TelemetryDevice>(eventObj.Database, query, delegate() { return new TelemetryDevice(eventObj); });
    }

    /// <summary>
    /// Get a list of all devices of a particular type that can be telemetry senders for an event.
    /// </summary>
    /// <param name="eventObj">Event beginning at.</param>
    /// <param name="type">Telemetry type supplier as an enum.</param>
    /// <param name="push">Whether push or pull devices are wanted.</param>
    /// <returns>Array of list found at that event.</returns>
    public static TelemetryDevice[] GetByType(Event eventObj, DeviceType type, bool push)
    {
      SqlBuilder query = new SqlBuilder();

      TelemetryDevice table = new TelemetryDevice(eventObj);
      query.AddSimpleSelect(table);
      query.Append(" WHERE ");
      query.AddWhereEquals(table.eventId, eventObj.ID);
      query.Append(" AND ");
      query.AddWhereEquals(table.deviceType, type);
      query.Append(" AND ");
      query.AddWhereEquals(table.push, push);
      query.Append (" ORDER BY " + table.description.SqlName);

      return GetDataSet<TelemetryDevice>(eventObj.Database, query, delegate() { return new TelemetryDevice(eventObj); });
    }


    /// <summary>
    /// Get the first device of a given type and number.
    /// </summary>
    /// <param name="eventObj">Event to fetch device for.</param>
    /// <param name="type">Type of unit.</param>
    /// <param name="serialNumber">Unique inductively programmed serial number of unit.</param>
    /// <returns>Device info or null if not found.</returns>
    public static TelemetryDevice GetBySerialNumber(Event eventObj, DeviceType type, string serialNumber)
    {
      SqlBuilder query = new SqlBuilder();

      TelemetryDevice table = new TelemetryDevice(eventObj);
      query.AddSimpleSelect(table);
      query.Append(" WHERE ");
      query.AddWhereEquals(table.eventId, eventObj.ID);
      query.Append(" AND ");
      query.AddWhereEquals(table.deviceType, type);
      query.Append(" AND ");
      query.AddWhereEquals(table.serialNumber, serialNumber);

      TelemetryDevice[] many = GetDataSet<TelemetryDevice>(eventObj.Database, query, delegate() { return new TelemetryDevice(eventObj); });

      // Zero matches and duplicate matches both return null, so a duplicated serial number makes
      // that device unfindable here.
      if (many.Length == 1)
      {
        return many[0];     // Expect just one
      }
      else
      {
        return null;        // Expect not to find, or garbled data with two
      }
    }

    /// <summary>
    /// Get all devices that could send data to any current event on this server.
    /// </summary>
    /// <param name="database">Database to search within.</param>
    /// <returns>Array of devices.</returns>
    public static TelemetryDevice[] GetAllOpenPull(SiTimingDatabase database)
    {
      List<TelemetryDevice> devices = new List<TelemetryDevice>();

      // Most events (unless dismissed) are open - check each one
      foreach (Event eventObj in CombinedEvent.GetEventsOpenOnline(database))
      {
        foreach (TelemetryDevice device in GetForEvent(eventObj))
        {
          // Disabled devices and devices that push their data are skipped, because only pulled
          // devices are polled.
          if (! device.Disabled && ! device.Push)
          {
            // Don't add the same device to multiple events
            bool already = false;
            foreach (TelemetryDevice seen in devices)
            {
              // Devices are matched on serial number alone and not on type, so the first event
              // listed keeps a device that several open events share.
              if (seen.SerialNumber == device.SerialNumber)
              {
                already = true;
                break;
              }
            }

            // Remember, beccause this is a candidate to do a telemetry pull
            if (! already)
            {
              devices.Add(device);
            }
          }
        }
      }

      return devices.ToArray();
    }

    /// <summary>
    /// A description of the type of device.
    /// </summary>
    /// <param name="type">Device type enum value.</param>
    /// <returns>Descriptive text.</returns>
    public static string DeviceTypeToString(DeviceType type)
    {
      switch (type)
      {
        case DeviceType.SiCenterOld:
          return "Center Old";
        case DeviceType.SiCenterLteModem:
          return "Center LTE Modem ID";
        case DeviceType.SiCenterEventID:
          return "Center Event ID";
        case DeviceType.SiCenterUsername:
          return "Center Username";
        default:
          // Types without a fixed label use their enum name passed through FormatEnumName.
          return CommonFunctions.FormatEnumName (type.ToString());
      }
    }

    /// <summary>
    /// Check if a serial number could be from a particular type of device. 
    /// </summary>
    /// <param name="type">Type of unit.</param>
    /// <param name="serialNumber">Unique inductively programmed serial number of unit.</param>
    /// <returns>True if the serial number is plausible for the device type.</returns>
    public static bool ValidateSerialNumber(DeviceType type, string serialNumber)
    {
      long number;

      switch (type)
      {
        default:
          // Types without a rule, including SiCenterUsername and the defunct types, accept any
          // serial number.
          return true;
        case DeviceType.EiderOldServer:
        case DeviceType.EiderNewServer:
          // 15 digit IMEI
          return ((serialNumber.Length == 15) && long.TryParse (serialNumber, out number));
        case DeviceType.ROC:
          // MAC without colons
          return ((serialNumber.Length == 12) && long.TryParse(serialNumber, System.Globalization.NumberStyles.HexNumber, null, out number));
        case DeviceType.ZhanlongSports:
        case DeviceType.OResultsBlueBox:
        case DeviceType.SiCenterEventID:
          // Any text that parses as a long is accepted, with no length check.
          return long.TryParse (serialNumber, out number);
        case DeviceType.SiCenterLteModem:
          // 7 digits starting with a 9
          return (serialNumber.Length == 7) && (serialNumber.Substring(0,1) == "9") && CommonFunctions.IsInt32(serialNumber);
      }
    }

    /// <summary>
    /// Whether an updates since time is required for a device.
    /// </summary>
    /// <param name="type">Device to check.</param>
    /// <returns>True if required.</returns>
    public static bool NeedFromDateTime(DeviceType type)
    {
      switch (type)
      {
        default:
          return false;
        case DeviceType.EiderOldServer:
        case DeviceType.ROC:
        case DeviceType.OResultsBlueBox:
        case DeviceType.EiderNewServer:
        case DeviceType.SiCenterLteModem:
        case DeviceType.SiCenterEventID:
        case DeviceType.SiCenterUsername:
          return true;
      }
    }

    /// <summary>
    /// If a device can push data to us, or data can only be pulled.
    /// </summary>
    /// <param name="type">Device to check.</param>
    /// <returns>True if can push, false if data can only be pulled.</returns>
    public static bool CanPush(DeviceType type)
    {
      switch (type)
      {
        case DeviceType.EiderNewServer:
          // Only EiderNewServer can push, and the Push flag is shown in the display text only for
          // types that can push.
          return true;
        default:
          return false;
      }
    }

    /// <summary>
    /// Whether a device type can issue a "gets updates on object and information on telemetry devices alive and battery function".
    /// </summary>
    /// <param name="type">Device to check.</param>
    /// <returns>True if required.</returns>
    public static bool GetStatusRecords(DeviceType type)
    {
      switch (type)
      {
        default:
          return false;
        case DeviceType.EiderOldServer:
        case DeviceType.ROC:
        case DeviceType.EiderNewServer:
        case DeviceType.SiCenterLteModem:
          return true;
      }
    }

    /// <summary>
    /// Whether a device type can issue a "gets updates on battery function".
    /// </summary>
    /// <param name="type">Device to check.</param>
    /// <returns>True if required.</returns>
    public static bool GetBatteryInfo(DeviceType type)
    {
      switch (type)
      {
        default:
          return false;
        case DeviceType.EiderOldServer:
        case DeviceType.EiderNewServer:
        case DeviceType.SiCenterLteModem:
          return true;
      }
    }

    /// <summary>
    /// Whether a device type can issue a call to get all raw data to dump into a CSV file.
    /// </summary>
    /// <param name="type">Device to check.</param>
    /// <returns>True if required.</returns>
    public static bool CanDoExportPacketsCSV(DeviceType type)
    {
      switch (type)
      {
        default:
          return false;
        case DeviceType.EiderOldServer:
        case DeviceType.EiderNewServer:
        case DeviceType.SiCenterLteModem:
          return true;
      }
    }

    /// <summary>
    /// List all device types in standard combo box order.
    /// </summary>
    /// <param name="includeDefunct">If true, defunct types are included.</param>
    /// <returns>List of enums in order.</returns>
    public static DeviceType[] StandardOrder (bool includeDefunct)
    {
      List<DeviceType> l = new List<DeviceType>();

      // The order here is the order shown in combo boxes, and the defunct types are listed last
      // and only when asked for.
      l.Add(DeviceType.EiderNewServer);
      l.Add(DeviceType.EiderOldServer);
      l.Add(DeviceType.SiCenterLteModem);
      l.Add(DeviceType.SiCenterEventID);
      l.Add(DeviceType.SiCenterUsername);
      l.Add(DeviceType.ROC);
      l.Add(DeviceType.ZhanlongSports);
      l.Add(DeviceType.OResultsBlueBox);
      if (includeDefunct)
      {
        l.Add(DeviceType.SiCenterOld);
        l.Add(DeviceType.Osprey);
      }

      return l.ToArray();
    }

    private Event eventObj;             // Event containing competition clock (and this record), for Date En-/De-Coding
    
    // Columns
    private DataFieldGuid eventId;      // Guid to tell which competition comes along with this data (was StageID).
    private DataFieldInt deviceType;    // See Type enum - only integer to ease serialisation
    private DataFieldString serialNumber;   // Unique serial number of the unit (or Osprey SIM card phone number)
    private DataFieldStringNullable description;    // Nice name for display
    private DataFieldDateTimeNullable fromDateTime;  // Get updates since date/time for this device
    private DataFieldBoolean disabled;  // Device no longer in use
    private DataFieldBoolean push;      // Allow the device to send data to me.  Otherwise data is pulled from the server.

    // Indeces
    private DataIndex index1;           // All devices attached to a competition event.

    /// <summary>
    /// Create a reference.
    /// </summary>
    /// <param name="eventObj">Competition this device works within.</param>
    public TelemetryDevice(GaldaVio.SiTimingBase.Event eventObj)
      : base(eventObj.Database, "TelemetryDevice", true)
    {
      // Parent
      this.eventObj = eventObj;

      // Columns
      this.eventId = new DataFieldGuid(this, "EventID", eventObj);
      this.eventId.SetOldName("StageID", 180);
      // The event id is filled in at construction, so every query built from this instance is
      // already scoped to the event.
      this.eventId.Value = eventObj.ID;
      this.deviceType = new DataFieldInt(this, "DeviceType", null, false);
      // The column is 20 characters wide, which leaves room for a 15-character IMEI.
      this.serialNumber = new DataFieldString(this, "SerialNumber", 20, false);    // eg. an IMEI is 15 chars
      this.description = new DataFieldStringNullable(this, "Description", DescriptionLength, false);
      this.fromDateTime = new DataFieldDateTimeNullable(this, "FromDateTime");
      this.disabled = new DataFieldBoolean(this, "Disabled", false, false);
      // The Push column is created by patch 348, so it must stay in step with the patch list in
      // GetPatches.
      this.push = new DataFieldBoolean(this, "Push", false, false);
      this.push.PatchNumberCreated = 348;

      // Indeces
      this.index1 = new DataIndex(this, 1, true, this.eventId);
    }

    /// <summary>
    /// Get the competition clock this end user device operates within.
    /// </summary>
    protected override DataTable ParentObject
    {
      get 
      {
        return eventObj;
      }
    }

    /// <summary>
    /// Primary clock this device is working for.
    /// </summary>
    public Event Event
    {
      get 
      {
        return eventObj;
      }
    }

    /// <summary>
    /// Don't allow restore of telemetry device records for skeleton events like TIMER
    /// </summary>
    /// <returns>True if the record should be restored.</returns>
    protected override bool ShouldRestoreRecord()
    {
      // Skeleton restores skip telemetry devices, and any other restore defers to the base rule.
      if (this.Event.CombinedEvent.SkeletonRestore)
      {
        return false;
      }
      else
      {
        return base.ShouldRestoreRecord();
      }
    }
    
    /// <summary>
    /// All child objects.
    /// </summary>
    public override DataCollection[] Collections
    {
      get
      {
        return new DataCollection[] 
        {
          new DataCollection(
            delegate () { return new TelemetryReceipt(this); },
            delegate () { return TelemetryReceipt.GetAllForDevice(this); },
            delegate (Guid id) { return TelemetryReceipt.GetById(this, id); }
          )
        };
      }
    }

    /// <summary>
    /// Human-readable description.
    /// </summary>
    public override string RecordRepresentation
    {
      get
      {
        StringBuilder display = new StringBuilder();

        display.Append (this.Description);
        display.Append (" (");
        display.Append (DeviceTypeToString (this.Type));
        display.Append (" ");
        display.Append (this.SerialNumber);
        if (CanPush (this.Type))
        {
          if (this.Push)
          {
            display.Append (" PUSH");
          }
          else
          {
            display.Append (" PULL");
          }
        }
        display.Append (")");

        return display.ToString();
      }
    }

    /// <summary>
    /// Type of unit.
    /// </summary>
    public DeviceType Type
    {
      get
      {
        // The stored integer is cast without a check, so an unknown number becomes an enum value
        // that has no case in the switches above.
        return (DeviceType) this.deviceType.Value;
      }
      set
      {
        this.deviceType.Value = (int) value;
      }
    }

    /// <summary>
    /// Unique inductively programmed serial number of unit.
    /// </summary>
    public string SerialNumber
    {
      get
      {
        return this.serialNumber.Value;
      }
      set
      {
        this.serialNumber.Value = value;
      }
    }

    /// <summary>
    /// Convenient description.
    /// </summary>
    public string Description
    {
      get
      {
        return this.description.Value;
      }
      set
      {
        this.description.Value = value;
      }
    }

    /// <summary>
    /// Time from which to pull telemetry updates from the device (or null if not relevant)
    /// </summary>
    public DateTime? FromDateTime
    {
      get
      {
        return this.fromDateTime.Value;
      }
      set
      {
        this.fromDateTime.Value = value;
      }
    }

    /// <summary>
    /// Whether this device is nolonger allowed to be used with the HUB.
    /// </summary>
    public bool Disabled
    {
      get
      {
        return this.disabled.Value;
      }
      set
      {
        this.disabled.Value = value;
      }
    }

    /// <summary>
    /// Whether data will be pushed to us or only independently pollable elsewhere..
    /// </summary>
    public bool Push
    {
      get
      {
        return this.push.Value;
      }
      set
      {
        this.push.Value = value;
      }
    }
    
 
    /// <summary>
    /// Validate data before saving.
    /// </summary>
    protected override void SaveValidate()
    {
      base.SaveValidate();

      // Defunct device types cannot be added any more
      if ((! this.IsRestoring) && this.IsNewRecord)
      {
        switch (this.Type)
        {
          case DeviceType.Osprey:
          case DeviceType.SiCenterOld:
            throw new InvalidOperationException("Cannot add " + this.Type.ToString() + " devices now.");

          default: 
            break;
        }
      }
    }

    /// <summary>
    /// Get a list of all the patches applied to the database.
    /// </summary>
    /// <returns>List of patch actions.</returns>
    protected override Database.Patch[] GetPatches()
    {
      List<Database.Patch> patches = new List<Database.Patch>(base.GetPatches());

      // The patch number must match the PatchNumberCreated set on the push field in the
      // constructor.
      patches.Add(CreatePatch (348, this.push.CreateField));

      return patches.ToArray();
    }

    /// <summary>
    /// Allow prototype generation of child classes.
    /// </summary>
    internal class TelemetryDevicePrototype
    {
      private TelemetryDevice proto;

      /// <summary>
      /// Create table in empty state and assign to event.
      /// </summary>
      /// <param name="eventObj">Competition to assign device in work to.</param>
      public TelemetryDevicePrototype(Event eventObj)
      {
        // The prototype row is built with no data, so it can be used to reach column definitions
        // such as DeviceType and SerialNumber.
        this.proto = new TelemetryDevice(eventObj);
      }

      /// <summary>
      /// Prototype without any data.
      /// </summary>
      public TelemetryDevice Prototype
      {
        get
        {
          return this.proto;
        }
      }

      /// <summary>
      /// Device type column.
      /// </summary>
      public DataField DeviceType
      {
        get
        {
          return this.proto.deviceType;
        }
      }

      /// <summary>
      /// Serial number column.
      /// </summary>
      public DataField SerialNumber
      {
        get
        {
          return this.proto.serialNumber;
        }
      }
    }
  }
}
