using System;

namespace GaldaVio.Communication
{
  /// <summary>
  /// SIAC mode and tss value.
  /// </summary>
  [Serializable]
  public struct SiacModeTss
  {
    /// <summary>
    /// Mode as integer value.
    /// </summary>
    public int Mode;
    /// <summary>
    /// Tss as integer value in seconds.
    /// </summary>
    public int Tss;
  }
}
