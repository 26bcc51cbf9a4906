/*
 * An abstract control whose ButtonWidth lets a horizontal layout give label-less buttons their own
 * widths.
 */
using System.Windows.Forms;

namespace GaldaVio.WinBase
{
	public abstract class ButtonBase : Control
	{
		internal abstract int ButtonWidth
		{
			get;
		}

		public ButtonBase(LayoutBase layoutBase)
			: base(layoutBase)
		{
		}
	}
}
