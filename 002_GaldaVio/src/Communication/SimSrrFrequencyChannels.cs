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
    // The configuration program's names for the two channels of its list ("0 - Red", "1 - Blue"),
    // which it writes and reads back; they stand before Red and Blue, where the runtime's search of
    // the sorted names leaves those their own names for ToString.
    Frequency287_930_MHz = Red, Frequency610_255_MHz = Blue, Frequency2465 = Blue,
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
  }
}
