/*
 * A base view that shows the cached entry event's representation in a disabled, optional text box,
 * refilled each time the view opens.
 */
using GaldaVio.Data;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
	public abstract class EntryEventViewBase : View<SiTiming>
	{
		private TextBoxText entryDetails;

		public EntryEventViewBase(SiTiming application, View parentView)
			: base(application, parentView)
		{
		}

		protected override void DelayedBuild()
		{
			entryDetails = CreateEntryDetailsTextBox();
			entryDetails.Label = "Entry";
			entryDetails.Required = false;
			entryDetails.Enabled = false;
		}

		/// <summary>
		/// Subclasses can override this to supply their own text box type; DelayedBuild then
		/// applies the label and read-only settings.
		/// </summary>
		protected virtual TextBoxText CreateEntryDetailsTextBox()
		{
			return new TextBoxText(this);
		}

		protected override void OpenView(bool closingChildView)
		{
			base.OpenView(closingChildView);
			ClearView();
			entryDetails.Value = DataTableCacheGet<EntryEvent>()
				.EntryEventRepresentation;
		}
	}
}
