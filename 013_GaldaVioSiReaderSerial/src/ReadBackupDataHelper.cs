/*
 * Builds a grid row for backup data: rows from the first saved punch on are black with True.gif,
 * and earlier rows are gray with False.gif.
 */
using GaldaVio.WinBase;
using System.Drawing;

namespace GaldaVio.SiReaderSerial
{
	public static class ReadBackupDataHelper
	{
		public static Grid<T>.GridRow CreateBackupDataRow<T>(string[] cellTexts, bool foundFirst, T data)
		{
			Color color;
			if (foundFirst)
			{
				color = Color.Black;
			}
			else
			{
				color = Color.Gray;
			}
			string image;
			if (foundFirst)
			{
				image = "True.gif";
			}
			else
			{
				image = "False.gif";
			}
			Grid<T>.GridRow ret = new Grid<T>.GridRow(cellTexts, color, null, data);
			ret.DrillDownImage = image;
			return ret;
		}
	}
}
