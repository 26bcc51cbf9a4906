using System;

namespace GaldaVio.Communication
{
  /// <summary>
  /// Defines SIM-SRR frequency channels.
  /// </summary>
  public enum SimSrrFrequencyChannels
  {
    /// <summary>
    /// The frequency channel is not set.
    /// </summary>
    NotSet = -1,
    /// <summary>
    /// Frequency channel 1 (red).
    /// </summary>
    Red = 0,
    /// <summary>
    /// Frequency channel 2 (blue).
    /// </summary>
    Blue = 1,
    /// <summary>
    /// Frequency channel 3 (yellow).
    /// </summary>
    [Obsolete]
    Yellow = 2,
    /// <summary>
    /// Frequency channel 4 (green).
    /// </summary>
    [Obsolete]
    Green = 3,
    NotSetOrInvalid = -2,
    Frequency287_930_MHz = 16, Frequency610_255_MHz, Frequency2465
  }
}
