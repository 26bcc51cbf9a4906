/*
 * Arranges layout items inside a WinForms panel, either stacked top to bottom or side by side.
 * Each LayoutBase owns one panel, created once by CreatePanel. Controls and nested layouts
 * register through AddLayoutItem. DoResize first counts the visible items, then positions each one
 * and returns the height used. A View is itself a LayoutBase and scrolls vertically, while nested
 * layouts grow their panel to fit their content.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace GaldaVio.WinBase
{
	public abstract class LayoutItem
	{
		/// <summary>
		/// yControlMargin is the extra vertical gap the parent layout leaves below this item.
		/// </summary>
		public LayoutItem(int yControlMargin)
		{
			this.yControlMargin = yControlMargin;
		}

		internal abstract int DoResize(Rectangle bounds);
		int yControlMargin;
		internal int YControlMargin
		{
			get
			{
				return yControlMargin;
			}
		}

		internal abstract bool HasVisibleControls();
	}

	public abstract class LayoutBase : LayoutItem
	{
		internal const int XControlsMargin = 5;

		bool horizontalFlow;
		System.Windows.Forms.Panel viewPanel;

		public LayoutBase(bool horizontalFlow)
			: base(0)
		{
			this.horizontalFlow = horizontalFlow;
		}

		internal System.Windows.Forms.Panel CreatePanel(WinApplication application)
		{
			if (viewPanel != null)
			{
				// Each layout owns exactly one panel, so a second call throws.
				throw new NotSupportedException("Already created panel!");
			}
			viewPanel = new System.Windows.Forms.Panel();
			application.AddActionsToControl(viewPanel);
			return viewPanel;
		}

		List<LayoutItem> layoutItems = new List<LayoutItem>();
		internal void AddLayoutItem(LayoutItem layoutItem)
		{
			layoutItems.Add(layoutItem);
		}

		internal void AddWinformsControls(params System.Windows.Forms.Control[] controls)
		{
			foreach (var control in controls)
			{
				ContainingView.Application.AddActionsToControl(control);
				viewPanel.Controls.Add(control);
			}
			ContainingView.ResizeIfNeeded();
		}

		/// <summary>
		/// Recurses into nested layouts, so the result holds every control at any depth, in
		/// registration order.
		/// </summary>
		protected Control[] Controls
		{
			get
			{
				List<Control> controls = new List<Control>();
				foreach (LayoutItem layoutItem in layoutItems)
				{
					if (layoutItem is Control)
					{
						controls.Add(layoutItem as Control);
					}
					if (layoutItem is LayoutBase)
					{
						controls.AddRange((layoutItem as LayoutBase).Controls);
					}
				}
				return controls.ToArray();
			}
		}


		internal abstract View ContainingView
		{
			get;
		}

		internal sealed override int DoResize(Rectangle bounds)
		{
			viewPanel.AutoScroll = false;
			viewPanel.Location = bounds.Location;
			viewPanel.Width = bounds.Width;
			if (ShouldScrollVertically)
			{
				viewPanel.Height = bounds.Height;
			}
			int rControlWidth = bounds.Width - LeftMargin - RightMargin;
			int nShowing = 0;
			// Buttons get their own widths only in a horizontal layout where every visible item is
			// a button without a label. Any other visible item switches the layout to equal
			// shares.
			bool specificButtonWidths = horizontalFlow;
			int buttonWidths = 0;
			foreach (LayoutItem layoutItem in layoutItems)
			{
				if (layoutItem.HasVisibleControls())
				{
					nShowing++;
					ButtonBase button = layoutItem as ButtonBase;
					if (button != null && string.IsNullOrEmpty(button.Label))
					{
						buttonWidths += button.ButtonWidth;
					}
					else
					{
						specificButtonWidths = false;
					}
				}
			}
			// Example: a usable width of 310 with 3 visible items loses two 5-pixel gaps, giving
			// (310 - 10) / 3 = 100 per item.
			if (horizontalFlow && nShowing > 0)
			{
				rControlWidth -= XControlsMargin * (nShowing - 1);
				rControlWidth /= nShowing;
			}

			int totalRightSoFar = 0;
			int controlXMargin = 0;
			int controlYMargin = 0;
			foreach (LayoutItem layoutItem in layoutItems)
			{
				if (!layoutItem.HasVisibleControls())
				{
					// Hidden items still receive a zero rectangle so that they hide their own
					// label and alert button.
					layoutItem.DoResize(new Rectangle(0, 0, 0, 0));
				}
				else
				{
					ButtonBase button = layoutItem as ButtonBase;
					int controlWidth;
					if (!specificButtonWidths)
					{
						controlWidth = rControlWidth;
					}
					else
					{
						controlWidth = button.ButtonWidth;
					}
					// Adding AutoScrollPosition, which is zero or negative, keeps items in place
					// within scrolled content. The height passed is the space remaining below the
					// items already placed.
					int height = layoutItem.DoResize(new Rectangle(controlXMargin + viewPanel.AutoScrollPosition.X + LeftMargin, controlYMargin + viewPanel.AutoScrollPosition.Y + TopMargin, controlWidth, bounds.Height - TopMargin - BottomMargin - controlYMargin));
					// Vertical flow adds each item's height and gap to a running total. Horizontal
					// flow keeps the tallest item and moves right for the next one.
					if (!horizontalFlow)
					{
						controlYMargin += height + layoutItem.YControlMargin;
						totalRightSoFar = controlYMargin;
					}
					else
					{
						totalRightSoFar = Math.Max(totalRightSoFar, height + layoutItem.YControlMargin);
						controlXMargin += controlWidth + XControlsMargin;
					}
				}
			}
			totalRightSoFar += BottomMargin;
			// Nested layouts size their panel to the content, while a view keeps the height it was
			// given and scrolls instead.
			if (!ShouldScrollVertically)
			{
				viewPanel.Height = totalRightSoFar;
			}
			else
			{
				viewPanel.AutoScroll = true;
			}
			return totalRightSoFar;
		}

		internal override bool HasVisibleControls()
		{
			foreach (var control in Controls)
			{
				if (control.Visible)
					return true;
			}
			return false;
		}

		bool ShouldScrollVertically
		{
			get
			{
				// Only a view scrolls; nested layouts never do.
				return this is View;
			}
		}

		protected abstract int TopMargin { get; }

		protected abstract int BottomMargin { get; }

		protected abstract int LeftMargin { get; }

		protected abstract int RightMargin { get; }
	}
}
