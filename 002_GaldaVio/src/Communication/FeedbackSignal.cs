namespace GaldaVio.Communication
{
  /// <summary>
  /// Defines the feedback signal.
  /// </summary>
  public enum FeedbackSignal
  {
    /// <summary>
    /// The feedback signal is not set.
    /// </summary>
    NotSet = -1,
    /// <summary>
    /// Use the default feedback signal which depends on the station mode.
    /// </summary>
    Default = 0,
    /// <summary>
    /// Use the short feedback signal.
    /// </summary>
    Short = 1,
    /// <summary>
    /// Use the long feedback signal.
    /// </summary>
    Long = 2,
    /// <summary>
    /// Use blink only, no sound feedback signal.
    /// </summary>
    BlinkOnly = 3,
    Unknown = 16, DisableAll, LongBeep, ShortBeep, Vibration
  }
}
