using System;

namespace GaldaVio.Communication
{
  /// <summary>
  /// SIAC mode 3 and 4 radio flags.
  /// </summary>
  [Serializable]
  public struct SiacRadioFlags
  {
    /// <summary>
    /// Send all punches.
    /// </summary>
    public bool SendAll;
    /// <summary>
    /// Send the last punch.
    /// </summary>
    public bool SendLast;
    /// <summary>
    /// Send all new punches since the last send.
    /// </summary>
    public bool SendAllNew;
  }
}
