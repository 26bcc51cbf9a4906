/*
 * Fills the add form for the current course variant with defaults and saves a new course control.
 * SetDefaults takes the variant's next control number, and treats 0 as a start: control type None
 * and start-style time precedence. Any other number gets the first listed control type. Save
 * writes the control in a transaction and then recalculates. The recalc callback closes the view
 * after the finish number is saved; otherwise it clears the form and control-master station rows
 * and reruns SetDefaults so the following number is offered.
 */
using System.Diagnostics.CodeAnalysis;

using GaldaVio.Base;
using GaldaVio.Data;
using static GaldaVio.Data.Database;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using CourseControlConfig = GaldaVio.SiTimingBase.CourseControlConfig;

namespace GaldaVio.SiTiming
{
	public class AddControlView : AddModifyControlViewBase<DataTableCacheGetCourseVariant>, ISaveView
	{
		public AddControlView(SiTiming application, View parentView)
			: base(application, parentView)
		{
		}

		public override string GetName()
		{
			return "Add/Insert Course Control";
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();
			SetDefaults();
		}

		private void SetDefaults()
		{
			CourseVariant courseVariant = DataTableCacheGet.CourseVariant;

			int objNumber = courseVariant.NextControlNumber;

			_objNumber.Value = CourseControl.ConvertNumberForPresentation(objNumber);

			RefreshControlTypes();
			// Number 0 is handled as the start control, so it gets no control type rather than the
			// first one in the list.
			if (objNumber == 0)
				controlType.Value = ControlType.None;
			else
				controlType.Value = controlType.Data[0].Data;

			// defaults for start
			timePrecedenceEditor.Value = new CourseControlConfig.CourseControlTimePrecedence[] { TimePrecedenceHelper.CreatePunchingPrecedence(CourseControlConfig.TimePrecedencePriority.Never) };

			if (objNumber == 0)
			{
				if (courseVariant.Course.Event.IsRelay)
					// any leg start, use first punch.
					timePrecedenceEditor.Value = TimePrecedenceHelper.RelayDefaultStartPrecedenceOrder();

				// For a start, a precedence shared by the other start controls overrides the never
				// and relay defaults when CommonPrecedence returns non-null.
				CourseControlConfig.CourseControlTimePrecedence[] commonPrecedence = TimePrecedenceHelper.CommonPrecedence(OtherStartControls());

				if (commonPrecedence != null)
					timePrecedenceEditor.Value = commonPrecedence;
			}

			ConfigureControls();
		}

		protected override bool IsDuplicateCourseControl(CourseControl duplicateFound)
		{
			// No point in offering to change a possible duplicate since the new
			// control number may also be duplicated.
			return true;
		}

		/// <summary>
		/// Always false here, unlike the modify view, which compares the entered number against the
		/// stored one.
		/// </summary>
		protected override bool ChangedNumber
		{
			get { return false; }
		}

		public void Save()
		{
			RunTransactionShowError(
				delegate(DataTransaction transaction)
				{
					UpdateCourseControl(
						transaction,
						CascadeDuplicate,
						new CourseControl(DataTableCacheGet.CourseVariant, false));
				},
				delegate
				{
					Recalc(
						delegate
						{
							// The entered value is compared in presentation form, so saving the
							// finish control ends the add sequence.
							if (_objNumber.Value == CourseControl.ConvertNumberForPresentation(CourseControl.FinishControlNumber))
							{
								Application.CloseView();
							}
							else
							{
								ClearView();
								controlMaster.ClearStationRows();
								SetDefaults();
							}
						});
				});
		}
	}
}
