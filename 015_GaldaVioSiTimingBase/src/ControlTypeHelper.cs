using System;
using System.Linq;
using System.Text;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
  /// <summary>
  /// Helper methods for the control type flags.
  /// </summary>
  public static class ControlTypeHelper
  {
    /// <summary>
    /// Convert from a control type value to a description.
    /// </summary>
    public static string ControlTypeToString(ControlType controlType)
    {
      // Each group of flags yields one word and the first match wins: Optional beats Possible,
      // Segment beats FreeOrder. With no flag set the result is "Mandatory Linear".
      StringBuilder ret = new StringBuilder();
      if ((controlType & ControlType.Optional) > 0)
        ret.Append("Optional");
      else if ((controlType & ControlType.Possible) > 0)
        ret.Append("Possible");
      else
        ret.Append("Mandatory");
      if ((controlType & ControlType.Segment) > 0)
        ret.Append(" Segment");
      else if ((controlType & ControlType.FreeOrder) > 0)
        ret.Append(" Free Order");
      else
        ret.Append(" Linear");
      if ((controlType & ControlType.TimePenalty) > 0)
        ret.Append(" Time Penalty");
      if ((controlType & ControlType.TimeBonus) > 0)
        ret.Append(" Time Bonus");
      // The Transition flag is shown with the word "Transition".
      if ((controlType & ControlType.Transition) > 0)
        ret.Append(" Transition");
      if ((controlType & ControlType.Lap) > 0)
        ret.Append(" Lap");
      if ((controlType & ControlType.Rejoin) > 0)
        ret.Append(" Rejoin");
      return ret.ToString();
    }
  }
}
