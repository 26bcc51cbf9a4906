using System;
using System.Text;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
  /// <summary>
  /// One record that was downloaded.
  /// </summary>
  public sealed class TelemetryPacket
  {
    // Properties
    private bool isStatus;                // True for a status record, false for a punch
    /// <summary>
    /// Packet numbers rise strictly for each device, so a number at or below the last one seen for
    /// that device marks a packet already received.
    /// </summary>
    private long packetNumber;      // Strictly increasing monotonically for each device
    /// <summary>
    /// The time is taken from the server in GMT, so the device's own clock setting plays no part in
    /// it.
    /// </summary>
    private DateTime sent;          // Always GMT on the server - ignore what the physical device clock had been set to
    private string raw;                   // Original text for debug
    private string error;                 // or null
    /// <summary>
    /// This is null for status records and for packets that could not be decoded, in which case
    /// Error explains why.
    /// </summary>
    private PunchData punch;              // Could be null if not a punch or damaged
    private string batteryStatus;         // If IsStatus, device supports battery display, and device provides battery information, else null

    /// <summary>
    /// Create a record for storage or display.
    /// </summary>
    /// <param name="isStatus">True for a status record, false for a punch.</param>
    /// <param name="packetNumber">Strictly increasing monotonically for each device.</param>
    /// <param name="sent">Always GMT on the server - ignore what the physical device clock had been set to.</param>
    /// <param name="raw">Original text for debug.</param>
    /// <param name="error">Explanation of error, or null if parsed ok.</param>
    /// <param name="punch">Decoded punch.</param>
    /// <param name="batteryStatus">Statt of battery, or null if not relevant.</param>
    public TelemetryPacket(bool isStatus, long packetNumber, DateTime sent, string raw, string error, PunchData punch, string batteryStatus)
    {
      this.isStatus = isStatus;
      this.packetNumber = packetNumber;
      this.sent = sent;
      this.raw = raw;
      this.error = error;
      this.punch = punch;
      this.batteryStatus = batteryStatus;
    }

    /// <summary>
    /// True for a status record, false for a punch.
    /// </summary>
    public bool IsStatus
    {
      get
      {
        return this.isStatus;
      }
    }

    /// <summary>
    /// Strictly increasing monotonically for each device.
    /// </summary>
    public long PacketNumber
    {
      get
      {
        return this.packetNumber;
      }
    }

    /// <summary>
    /// Always GMT on the server - ignore what the physical device clock had been set to.
    /// </summary>
    public DateTime Sent
    {
      get
      {
        return this.sent;
      }
    }

    /// <summary>
    /// Original text for debug.
    /// </summary>
    public string Raw
    {
      get
      {
        return this.raw;
      }
    }

    /// <summary>
    /// Explanation of error, or null if parsed ok.
    /// </summary>
    public string Error
    {
      get
      {
        return this.error;
      }
    }

    /// <summary>
    /// Decoded punch.
    /// </summary>
    public PunchData Punch
    {
      get
      {
        return this.punch;
      }
    }

    /// <summary>
    /// Battery status, or null if not relevant.
    /// </summary>
    public string BatteryStatus
    {
      get
      {
        return this.batteryStatus;
      }
    }  
    
    /// <summary>
    /// Human-readable version.
    /// </summary>
    /// <returns>Display text.</returns>
    public override string ToString()
    {
      StringBuilder display = new StringBuilder();

      // Summary of what it is
      display.Append(this.IsStatus ? "Status" : "Data");
      display.Append (" Packet ");
      display.Append (this.PacketNumber.ToString());
      display.Append ("; ");
      
      // Final state - page can always show raw data separately
      if (! string.IsNullOrEmpty (this.BatteryStatus))
      {
        display.Append (this.BatteryStatus);
      }
      if (this.Punch != null)
      {
        display.Append (this.Punch.ToString());
      }
      if (! string.IsNullOrEmpty (this.Error))
      {
        // Details of the failure to create a punch
        display.Append (this.Error);
      }

      return display.ToString();
    }

  }  
}
