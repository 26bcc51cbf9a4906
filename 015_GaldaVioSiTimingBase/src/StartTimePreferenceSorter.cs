using System;

namespace GaldaVio.SiTimingBase
{
  /// <summary>
  /// Sorter for StartTimePreference. SSS-309
  /// </summary>
  public static class StartTimePreferenceSorter
  {

    /// <summary>
    /// Compare two StartTimePreference.
    /// </summary>
    /// <param name="x">First to compare.</param>
    /// <param name="y">To compare with.</param>
    /// <returns>
    /// Number less than zero negative if x preferred to y.
    /// Number greater than zero if x less preferred to y.
    /// Zero if equal.
    /// </returns>
    public static int Compare(StartTimePreference x, StartTimePreference y)
    {
      // Preferences are ranked by block number alone, so Any, Punching and Manual tie with each
      // other at 0 and sort ahead of VeryEarly.
      return NominalBlockNumber(x).CompareTo(NominalBlockNumber(y));
    }

    private static int NominalBlockNumber (StartTimePreference pref)
    {
      switch (pref)
      {
        case StartTimePreference.Any:
        case StartTimePreference.Punching:
        case StartTimePreference.Manual:
          return 0;
        case StartTimePreference.VeryEarly:
          return 1;
        case StartTimePreference.Early:
          return 2;
        case StartTimePreference.Middle:
          return 3;
        case StartTimePreference.Late:
          return 4;
        case StartTimePreference.VeryLate:
          return 5;
        default:
          // An enum value added without a case here makes every comparison that involves it throw,
          // so a new preference must be given a block number.
          throw new ApplicationException("Unknown start time preference: " + pref.ToString());
      }
    }
  }
}
