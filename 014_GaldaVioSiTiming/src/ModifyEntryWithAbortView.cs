using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using GaldaVio.Data;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// View that allows you to modify an Entry and abort if time should be edited.
    /// </summary>
    public class ModifyEntryWithAbortView : ModifyEntryView
    {
        private AborterControl aborterControl;

        /// <summary>
        /// Initialises a new instance of the ModifyEntryWithAbortView class.
        /// </summary>
        public ModifyEntryWithAbortView(SiTiming application, View parentView, IAborter aborter)
            : base(application, parentView)
        {
            // Always wraps the given aborter; this class has no null check.
            this.aborterControl = new AborterControl(aborter);
        }

        /// <summary>
        /// </summary>
        protected override void DelayedBuild()
        {
            base.DelayedBuild();
            // The card number is fixed for this record, so both card inputs are read-only and skip
            // is shown.
            cardSingle.Enabled = false;
            cardsMultiple.Enabled = false;
            skip.Visible = true;
        }

        /// <summary>
        /// </summary>
        protected override void BuildExtraControls(LayoutPanel buttonsRow)
        {
            base.BuildExtraControls(buttonsRow);
            // The abort buttons are added after the base buttons in the same row.
            aborterControl.BuildExtraControls(buttonsRow);
        }

        /// <summary>
        /// </summary>
        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            // The aborter is shown after the base has filled the form.
            aborterControl.OpenViewShowData();
        }
    }
}
