using System;

namespace GaldaVio.Communication
{
  /// <summary>
  /// Defines a station signal mask.
  /// </summary>
  [Serializable]
  public struct StationSignalMask
  {
    /// <summary>
    /// Acoustic signal.
    /// </summary>
    public bool AcousticSignal;
    /// <summary>
    /// Optical signal.
    /// </summary>
    public bool OpticalSignal;
    /// <summary>
    /// Flip display.
    /// </summary>
    public bool FlipDisplay;
  }
}
