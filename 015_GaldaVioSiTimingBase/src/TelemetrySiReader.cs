/*
 * Base for telemetry punch decoders: a subclass passes raw bytes to ProcessDataInternal, which
 * feeds its HardwareReader and returns one punch with a display error. Two virtual properties tune
 * that reader.
 */
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
  public abstract class TelemetrySiReader
  {
    Application
    application;
    HardwareReader
    hardwareReader;

    public TelemetrySiReader(Application application)
    {
      this.application = application;
      // The virtual properties are read inside the base constructor, so overrides run before any
      // subclass constructor body and must not rely on subclass fields.
      this.hardwareReader = new HardwareReader(IncludeSiacStatusPunches, DLEAlreadyStripped);
    }

    protected PunchDataAndError ProcessDataInternal(byte[] data)
    {
      this.hardwareReader.ProcessInput(data);
      var decoded = this.hardwareReader.GetNextPunch();
      var error = this.hardwareReader.GetNextError();
      string errorToShow = null;
      if (error != null)
      {
        errorToShow = error.MessageToShow(application);
      }
      else
      {
        // When there is no reader error and no punch, a message quoting the input bytes is still
        // produced.
        if (decoded == null)
        {
          errorToShow = "Can't make punch data from record: " + GaldaVio.Base.CommonFunctions.BytesToString(data);
        }
      }
      return new PunchDataAndError(decoded, errorToShow);
    }
    public class PunchDataAndError
    {
      private PunchData punchData;
      private string error;
      public PunchDataAndError(PunchData punchData, string error)
      {
        this.punchData = punchData;
        this.error = error;
      }
      public PunchData Punch
      {
        get
        {
          return punchData;
        }
      }
      public string Error
      {
        get
        {
          return error;
        }
      }
    }
    protected virtual SiacStatusPunches IncludeSiacStatusPunches
    {
      get
      {
        return SiacStatusPunches.IncludeNone;
      }
    }
    protected virtual bool DLEAlreadyStripped
    {
      get
      {
        return false;
      }
    }
  }
}
