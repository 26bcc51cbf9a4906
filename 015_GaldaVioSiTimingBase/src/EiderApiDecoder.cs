/*
 * Fetches punch or status packets for one telemetry device from a web API, turns each CSV line
 * into a TelemetryPacket and passes the batch to TelemetryReceipt.ProcessPackets.
 * CallApiAndProcess builds the query from the stored highest packet number, reads the response as
 * CSV and sends each line to ProcessPunchPacket or ProcessStatusPacket depending on the isStatus
 * flag. Punch payloads are hex text decoded by a nested EiderSiReader, which ExportReceiptsCSV
 * also reuses to rebuild a readable export from stored receipts.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
  public class EiderApiDecoder
  {
    private const string
    GetPacketURL
     = "http://eider.gpprojects.net/www/get_packet.php";
    private const string
    GetStatusURL
     = "http://eider.gpprojects.net/www/get_status.php";
    /// <summary>
    /// Members are listed in CSV column order: each ordinal is cast to an int column index, and the
    /// member count is the expected column count.
    /// </summary>
    private enum
    PunchPacketColumns
    { PACKET, id, type, packet, localpackettime, serial, packettime, receivetime, eventID, timezone };
    private enum
    StatusPacketColumns
    { STATUS, id, charger, battery, lat, lon, localstatustime, serial, statustime, eventID, timezone };
    /// <summary>
    /// Bit flags, so one charger value can carry several states; 3, for example, sets both USB and
    /// PowerOK.
    /// </summary>
    [Flags]
    private enum
    EiderChargingStatus
    { USB = 1, PowerOK = 2, Disconnected = 4, Critical = 8 };

    private Application
    application;
    private EiderSiReader
    siReader;
    public EiderApiDecoder(Application
    application)
    {
      this.application = application;
      siReader = new EiderSiReader(application);
    }
    public ProcessingResultWithCount CallApiAndProcess(string
    apiKey, TelemetryDevice
    device, bool
    isStatus)
    {
      string
      url = (isStatus ? GetStatusURL : GetPacketURL) + "?apikey=" + apiKey;
      url = url + "&serial=" + device.SerialNumber;
      // Passes the highest packet number already held for this device within the event as the
      // start id.
      url = url + "&startid=" + TelemetryReceipt.GetHighestPacketNumberWithinEvent(device, isStatus).ToString();
      if (device.FromDateTime.HasValue)
      {
        // FromDateTime is taken as local time and sent as UTC in year-month-day hour:minute:second
        // form.
        var
        dateFrom = TimeZone.CurrentTimeZone.ToUniversalTime(device.FromDateTime.Value);
        url = url + "&starttime=" + dateFrom.ToString("yyyy-MM-dd HH:mm:ss");
      }
      var
      request = (HttpWebRequest)WebRequest.Create(url);
      request.KeepAlive = false;
      // The timeout is in milliseconds, so this is ten seconds.
      request.Timeout = 10000;
      request.Method = "GET";
      var
      packetRecords = new List<TelemetryPacket>();
      using (var
      response = CommonFunctions.GetWebResponse(request, HttpStatusCode.OK))
      {
        int
        expectedColumns;
        if (isStatus)
        {
          expectedColumns = Enum.GetValues(typeof(EiderApiDecoder.StatusPacketColumns)).Length;
        }
        else
        {
          expectedColumns = Enum.GetValues(typeof(EiderApiDecoder.PunchPacketColumns)).Length;
        }
        CSV
        csv;
        using (var
        stream = response.GetResponseStream())
        {
          csv = CSV.Read(stream, expectedColumns, false, new CSV.FileDetails(",", "\"", System.Text.Encoding.UTF8), null);
        }
        bool
        firstLine = false; // Mustn't have header row
        foreach (var
        line in csv.Lines)
        {
          if (!CSV.IsLineEmpty(line))
          {
            // An ERROR line carries its message in the second column; the access-rules message
            // stops reading and keeps the packets gathered so far, while any other message throws
            // and nothing is processed.
            if (line[0] == "ERROR")
            {
              if (line[1] == "No access rules defined")
              {
                break;  // Ignore these missing accesses
              }

              throw new ApplicationException(line[1]);
            }
            else
            {
              // The first non-empty, non-ERROR line only sets the flag and yields no packet; every
              // later line becomes one.
              if (firstLine == false)
              {
                firstLine = true;
              }
              else
              {
                if (isStatus)
                {                  
                  packetRecords.Add(ProcessStatusPacket(line));
                }
                else
                {
                  packetRecords.Add(ProcessPunchPacket(line));
                }
              }
            }
          }
        }
      }
      return TelemetryReceipt.ProcessPackets(application, device, packetRecords.ToArray());
    }
    /// <summary>
    /// The text is read as a UTC time and shifted to the machine's local time zone.
    /// </summary>
    private DateTime
    ParseUTCDateTime(string
    input)
    {
      var
      utc = DateTime.Parse(input);
      return TimeZone.CurrentTimeZone.ToLocalTime(utc);
    }
    /// <summary>
    /// Only a type column of si is decoded; any other type still yields a packet, carrying an error
    /// and a null punch, so it is passed on with the rest.
    /// </summary>
    private TelemetryPacket
    ProcessPunchPacket(string[]
    line)
    {
      var
      rawData = line[(int)EiderApiDecoder.PunchPacketColumns.packet];
      string
      error = null;
      PunchData
      punchData = null;
      if (line[(int)EiderApiDecoder.PunchPacketColumns.type] != "si")
      {
        error = "Not GaldaVio packet";
      }
      else
      {
        var
        tempResult = siReader.ProcessData(rawData);
        punchData = tempResult.Punch;
        error = tempResult.Error;
      }
      return new TelemetryPacket(false, int.Parse(line[(int)EiderApiDecoder.PunchPacketColumns.id]), ParseUTCDateTime(line[(int)EiderApiDecoder.PunchPacketColumns.localpackettime]), rawData, error, punchData, null);
    }
    private TelemetryPacket
    ProcessStatusPacket(string[]
    line)
    {
      // For battery 150 and charger 0 this builds 60% On Battery: 150 passes the >147 test, and no
      // flag bit is set.
      var
      rawData = line[(int)EiderApiDecoder.StatusPacketColumns.battery];
      var
      batteryPercentage = BatteryPercentageFromValue(int.Parse(rawData));
      var
      chargerStatus = (EiderApiDecoder.EiderChargingStatus)int.Parse(line[(int)EiderApiDecoder.StatusPacketColumns.charger]);
      var
      displayText = batteryPercentage.ToString() + "% " + EiderChargingStatusToString(chargerStatus);
      return new TelemetryPacket(true, int.Parse(line[(int)EiderApiDecoder.StatusPacketColumns.id]), ParseUTCDateTime(line[(int)EiderApiDecoder.StatusPacketColumns.localstatustime]), string.Empty, null, null, displayText);
    }
    private static string
    EiderChargingStatusToString(EiderApiDecoder.EiderChargingStatus
    chargingValue)
    {
      var
      sources = new List<string>();
      // Each defined flag present in the value adds its formatted name, and the names are joined
      // with a plus; bits above 8 are ignored.
      foreach (EiderApiDecoder.EiderChargingStatus status in Enum.GetValues(typeof(EiderApiDecoder.EiderChargingStatus)))
      {
        if ((status & chargingValue) > 0)
        {
          sources.Add(CommonFunctions.FormatEnumName(status.ToString()));
        }
      }
      if (sources.Count > 0)
      {
        return string.Join(" + ", sources.ToArray());
      }
      return "On Battery";
    }
    /// <summary>
    /// Steps: above 155 gives 100, 152 to 155 gives 80, 148 to 151 gives 60, 146 and 147 give 40,
    /// 144 and 145 give 20, anything lower gives 0.
    /// </summary>
    private static int
    BatteryPercentageFromValue(int
    value)
    {
      if (value > 155)
      {
        return 100;
      }
      if (value > 151)
      {
        return 80;
      }
      if (value > 147)
      {
        return 60;
      }
      if (value > 145)
      {
        return 40;
      }
      if (value > 143)
      {
        return 20;
      }
      return 0;
    }
    /// <summary>
    /// Re-decodes each stored receipt's raw text with the same reader; card, control code and time
    /// are filled only when a punch decodes, and the error column is set on every line.
    /// </summary>
    public CSV
    ExportReceiptsCSV(TelemetryDevice
    device)
    {
      var
      result = new CSV(5);
      result.Titles = new string[] { "Packet No", "SI-Card", "Control Code", "Punch Time", "Error" };
      foreach (var
      receipt in TelemetryReceipt.ExportReceipts(device, false))
      {
        var
        decoded = siReader.ProcessData(receipt.Raw);
        var
        line = result.CreateLineTemplate();
        line[0] = receipt.PacketNumber.ToString();
        if (decoded.Punch != null)
        {
          line[1] = decoded.Punch.CardNumber.ToString();
          if (decoded.Punch.ControlCode.HasValue)
          {
            line[2] = decoded.Punch.ControlCode.Value.ToString();
          }
          if (decoded.Punch.PunchDateTime != null)
          {
            line[3] = decoded.Punch.PunchDateTime.ToString();
          }
        }
        line[4] = decoded.Error;
        result.AddLine(line);
      }
      return result;
    }
    private class EiderSiReader : TelemetrySiReader
    {
      public EiderSiReader(Application
      application)
        : base(application)
      {
      }
      /// <summary>
      /// Decodes hex text two characters at a time, so 1A0F gives bytes 0x1A and 0x0F; an odd
      /// trailing character is dropped, and non-hex text throws FormatException.
      /// </summary>
      public TelemetrySiReader.PunchDataAndError ProcessData(string data)
      {
        var
        asBytes = new List<byte>();
        for (int
        i = 0; i < data.Length/2; i++)
        {
          asBytes.Add(byte.Parse(data.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber));
        }

        return ProcessDataInternal(asBytes.ToArray());
      }
      /// <summary>
      /// Chooses IncludePunch_Battery where the base uses IncludeNone; the base constructor reads
      /// it when it builds its HardwareReader.
      /// </summary>
      protected override SiacStatusPunches IncludeSiacStatusPunches
      {
        get
        {
          return SiacStatusPunches.IncludePunch_Battery;
        }
      }
    }
  }
}
