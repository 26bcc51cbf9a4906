namespace GaldaVio.Communication
{
  /// <summary>
  /// Defines the working period.
  /// </summary>
  public enum WorkingPeriod
  {
    /// <summary>
    /// The working period is not set.
    /// </summary>
    NotSet = 0,
    /// <summary>
    /// Preset mode.
    /// </summary>
    PresetMode = 1,
    /// <summary>
    /// Active mode.
    /// </summary>
    Active = 2,
    /// <summary>
    /// Prepared mode.
    /// </summary>
    Prepared = 3,
    /// <summary>
    /// Basic mode.
    /// </summary>
    BasicMode = 4,
    /// <summary>
    /// Standby mode (battery is not empty).
    /// </summary>
    Standby = 5,
    /// <summary>
    /// Finished mode (battery is empty).
    /// </summary>
    Finished = 6,
  }
}
