/*
 * Label whose clear empties its text and removes its status circle; the base Label's clear does
 * nothing.
 */
using Drawing = System.Drawing;

namespace GaldaVio.WinBase
{
    public class DataLabel : Label
    {
        public DataLabel(LayoutBase layoutBase)
            : base(layoutBase)
        {
        }

        protected override void DoClear()
        {
            base.DoClear();
            this.Text = "";
            this.StatusColour = null;
        }
    }
}
