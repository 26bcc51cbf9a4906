/*
 * Describes a nullable results type as text of the form 'Gender X, Age Y', and returns an empty
 * string for null.
 */
namespace GaldaVio.SiTimingBase
{
  using System.Text;

  public static class CategoryResultsTypeHelper
  {
    public static string CategoryResultsTypeToString(this CategoryResultsType? type)
    {
      if (!type.HasValue)
      {
        return string.Empty;
      }

      StringBuilder sb = new StringBuilder();
      sb.Append("Gender ");
      // Without the GenderOpenPlusStrict flag the gender part reads 'Strict'.
      if ((type.Value & CategoryResultsType.GenderOpenPlusStrict) > 0)
      {
        sb.Append("Open");
      }
      else
      {
        sb.Append("Strict");
      }
      sb.Append(", Age ");
      // AgePlus takes precedence: when both age flags are set, the text says 'Plus'. With neither
      // flag set, it says 'Strict'.
      if ((type.Value & CategoryResultsType.AgePlus) > 0)
      {
        sb.Append("Plus");
      }
      else if ((type.Value & CategoryResultsType.AgeOpenAndStrict) > 0)
      {
        sb.Append("Open and Strict");
      }
      else
      {
        sb.Append("Strict");
      }
      return sb.ToString();
    }
  }
}
