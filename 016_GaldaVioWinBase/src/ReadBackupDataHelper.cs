/*
 * Builds a grid row for a backup punch, drawn black with a True image from the chosen first punch
 * onward and grey with a False image before it.
 */
using GaldaVio.Base;
using System.Drawing;

namespace GaldaVio.WinBase
{
  public static class ReadBackupDataHelper
  {
    public static Grid<T>.GridRow CreateBackupDataRow<T>(string[] cellTexts, bool foundFirst, T data)
    {
      return new Grid<T>.GridRow(cellTexts, foundFirst ? Color.Black : Color.Gray, null, data)
      {
        DrillDownImage = foundFirst ? "True.gif" : "False.gif"
      };
    }
  }
}
