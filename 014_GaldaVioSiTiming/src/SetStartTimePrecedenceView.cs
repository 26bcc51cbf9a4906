/*
 * Lets the user edit the start time precedence of a course's start controls, with one editor for
 * each variant that has a start, and saves the values back in a transaction. StartsForDisplay
 * collects those start controls. Every other method indexes the parallel control lists by position
 * in that array. DelayedBuild creates the lists empty, and OpenViewShowData grows them to match
 * the current course and hides any extras. CopyFirstDown, SaveQuestions, ExtraValidation and
 * SaveStartControls read timePrecedenceEditors at those positions, so they depend on
 * OpenViewShowData having created enough editors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.Constants;
using GaldaVio.Data;

namespace GaldaVio.SiTiming
{
	public class SetStartTimePrecedenceView : View<SiTiming, SiTimingDatabase, DataTableCacheGetCourse>, ISaveView
	{
		/// <summary>
		/// When true, CanShowView refuses courses that have more than one variant.
		/// </summary>
		private bool isCourseVariantView;

		private TextBoxText courseName;
		/// <summary>
		/// Parallel to timePrecedenceEditors and blankLines: index i in each list belongs to the
		/// i-th entry of StartsForDisplay. The lists only ever grow.
		/// </summary>
		private List<TextBoxText> variantNames;
		private List<TimePrecedenceEditor<DataTableCacheGetCourse>> timePrecedenceEditors;
		private List<Label> blankLines;

		public SetStartTimePrecedenceView(SiTiming application, View parentView, bool isCourseVariantView)
			: base(application, parentView, false)
		{
			this.isCourseVariantView = isCourseVariantView;
		}

		protected override void DelayedBuild()
		{
			courseName = new TextBoxText(this);
			courseName.Label = "Course";
			courseName.Enabled = false;

			variantNames = new List<TextBoxText>();
			timePrecedenceEditors = new List<TimePrecedenceEditor<DataTableCacheGetCourse>>();
			blankLines = new List<Label>();
		}


		protected override Action[] Actions
		{
			get
			{
				List<Action> actions = new List<Action>(base.Actions);
				// Copying is only offered when there are at least two starts, because with one
				// start there is nothing to copy to.
				if (StartsForDisplay().Length > 1)
					actions.Add(new Action("Copy First Variant", "Copy.gif", CopyFirstDown));
				return actions.ToArray();
			}
		}

		public override string GetName()
		{
			return "Start Time Precedence";
		}

		protected override bool CanShowView()
		{
			bool result = base.CanShowView();
			if ( isCourseVariantView && base.DataTableCacheGet.Course.Variants.Length > 1 )
				result = false;
			// The view is also hidden when no variant has a start control, since there would be
			// nothing to edit.
			if (StartsForDisplay().Length == 0)
				result = false;
			return result;
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();

			Course course = base.DataTableCacheGet.Course;

			courseName.Value = course.Name;
			CourseControl[] startsForDisplay = StartsForDisplay();
			for (int i = 0; i < startsForDisplay.Length; i++)
			{
				// Controls are created on demand: when i equals Count, the lists are one short, so
				// one new set is appended. For example, if two sets already exist and there are
				// now three starts, i=0 and i=1 reuse them and i=2 appends a third.
				if (variantNames.Count == i)
				{
					TextBoxText variantName = new TextBoxText(this);
					variantName.Label = "Variant Name";
					variantName.Enabled = false;
					variantName.Required = false;
					variantNames.Add(variantName);
					timePrecedenceEditors.Add(new TimePrecedenceEditor<DataTableCacheGetCourse>(this));
					blankLines.Add(new Label(this));
				}
				variantNames[i].Value = startsForDisplay[i].CourseVariant.VariantName;
				timePrecedenceEditors[i].Value = startsForDisplay[i].TimePrecedence;
				// Variant names are only shown when there are several starts to tell apart.
				variantNames[i].Visible = startsForDisplay.Length > 1;
				timePrecedenceEditors[i].Visible = true;
				blankLines[i].Visible = true;
			}

			// Leftover controls from an earlier, larger course are hidden and their editor values
			// cleared.
			for (int i = startsForDisplay.Length; i < variantNames.Count; i++)
			{
				variantNames[i].Visible = false;
				timePrecedenceEditors[i].Value = null;
				timePrecedenceEditors[i].Visible = false;
				blankLines[i].Visible = false;
			}
		}

		private void CopyFirstDown()
		{
			Application.ShowQuestion("Copy the Start Precedence from the first Variant to all others?",
				() => RedrawSmoothly(() =>
				{
					int num = StartsForDisplay().Length;
					// Starts at 1 because editor 0 is the source. Only the editors change here;
					// nothing is stored until Save.
					for (int i = 1; i < num; i++)
					{
						timePrecedenceEditors[i].Value = timePrecedenceEditors[0].Value;
					}

				})
			);
		}

		public override MultipleQuestion[] SaveQuestions
		{
			get
			{
				Course course = base.DataTableCacheGet.Course;

				List<MultipleQuestion> result = new List<MultipleQuestion>(base.SaveQuestions);

				bool anyAllocatedWarning = false;
				bool anyRelayWarning = false;

				CourseControl[] startsForDisplay = StartsForDisplay();
				// Every start is checked, but each warning question is added at most once, however
				// many editors trigger it.
				for (int i = 0; i < startsForDisplay.Length; i++)
				{
					if (CourseControl.AllocatedStartTimesWarning(course.Event, 0, timePrecedenceEditors[i].Value))
						anyAllocatedWarning = true;
					if (CourseControl.RelayStartPrecedenceWarning(course.Event, 0, timePrecedenceEditors[i].Value))
						anyRelayWarning = true;
				}

				if (anyAllocatedWarning)
					result.Add(new MultipleQuestion("Event is set to use Allocated Start Times but Start Time Precedence does not include Allocated. Continue?", true));

				if (anyRelayWarning)
					result.Add(new MultipleQuestion("Start Time Precedence does not include both Relay Mass and Prior Leg Finish. Continue?", true));


				return result.ToArray();
			}
		}

		protected override bool ExtraValidation()
		{
			bool result = base.ExtraValidation();

			CourseControl[] startsForDisplay = StartsForDisplay();
			for (int i = 0; i < startsForDisplay.Length; i++)
			{
				// The second argument to Validate is true unless the start control's ControlType
				// has the Rejoin flag set.
				if (!timePrecedenceEditors[i].Validate(startsForDisplay[i].Number, !((startsForDisplay[i].ControlType & ControlType.Rejoin) == ControlType.Rejoin)))
					result = false;
			}

			return result;
		}

		/// <summary>
		/// Order follows Course.Variants. Variants whose StartControl is null are skipped, so
		/// position i need not equal the variant's index.
		/// </summary>
		private CourseControl[] StartsForDisplay()
		{
			List<CourseControl> starts = new List<CourseControl>();
			foreach (CourseVariant variant in base.DataTableCacheGet.Course.Variants)
			{
				CourseControl control = variant.StartControl;
				if (control != null)
					starts.Add(control);
			}
			return starts.ToArray();
		}

		public void Save()
		{
			// The base helper runs SaveStartControls inside a transaction.
			RunTransactionShowErrorOrClose(SaveStartControls);
		}

		private void SaveStartControls(DataTransaction transaction)
		{
			CourseControl[] startsForDisplay = StartsForDisplay();
			for (int i = 0; i < startsForDisplay.Length; i++)
			{
				// Each editor's value is written to its matching start control, and every control
				// is saved in the same shared transaction.
				startsForDisplay[i].TimePrecedence = timePrecedenceEditors[i].Value;
				startsForDisplay[i].Save(transaction, false, false);
			}
		}
	}
}
