/*
 * Decides whether personal details, such as membership data, may be kept for a card archive
 * status: NoCard, Owned and LostOwned allow them, and Hire and LostHire do not.
 */
namespace GaldaVio.SiTimingBase
{
  using System;

  public static class CardArchiveStatusHelper
  {
    public static bool PersonalDetailsApply(this CardArchiveStatus status)
    {
      switch (status)
      {
        case CardArchiveStatus.NoCard:
        case CardArchiveStatus.Owned:
        case CardArchiveStatus.LostOwned:
          return true;

        case CardArchiveStatus.Hire:
        case CardArchiveStatus.LostHire:
          return false;

        default:
          // Any other value throws instead of falling back to a default.
          throw new InvalidOperationException("Unknown Card Archive Status: " + status.ToString());
      }
    }
  }
}
