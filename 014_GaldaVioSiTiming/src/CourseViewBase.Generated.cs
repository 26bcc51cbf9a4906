/*
 * Serves as the base for course and course-variant views. It adds shared navigation sub-views,
 * copy-course and recalculate actions, and a read-only course details block. The
 * isCourseVariantView flag is passed to each shared sub-view, and in a variant view it limits the
 * course-level actions to single-variant courses. Copying restores a backup record of the course
 * into the same event inside a transaction, then shows a message and closes. CourseDetailsControl
 * creates its fields once, fills them from a course, and reapplies visibility whenever the data or
 * the outer visible flag changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using CourseControlConfig = GaldaVio.SiTimingBase.CourseControlConfig;

namespace GaldaVio.SiTiming {
	public abstract partial class CourseViewBase<T> : View<SiTiming, SiTimingDatabase, T> where T : DataTableCacheGetCourse {
		
		bool isCourseVariantView;
		
		public CourseViewBase(SiTiming application, View parentView, bool isCourseVariantView) : base(application, parentView, false) {
			this.isCourseVariantView = isCourseVariantView;
		}

		protected void AddCourseViewsToNavigationPanel() {
			AddToNavigationPanel(new ClassesCourseView(Application, this, isCourseVariantView));
			AddToNavigationPanel(new AwardLevelsView(Application, this, isCourseVariantView));
			AddToNavigationPanel(new SetStartTimePrecedenceView(Application, this, isCourseVariantView));
		}

		protected override View.Action[] Actions {
			get {
				List<View.Action> actions = new List<View.Action>(base.Actions);
				// A course view always gets these actions; a variant view gets them only when its
				// course has a single variant.
				if(!isCourseVariantView || DataTableCacheGet.Course.Variants.Length == 1) {
					actions.Add(new View.Action("Copy Course", "Copy.gif", CopyCourse));
					actions.Add(new View.Action("Recalculate Course Results", "Refresh.gif", RecalcResults));
				}
				return actions.ToArray();
			}
		}

		void CopyCourse() {
			Application.ShowQuestion("Create a copy of this course in the same event?", CopyCourseConfirmed, null);
		}

		void RecalcResults() {
			Recalculator.RecalcForceCourse(Application, DataTableCacheGet.Course, null);
		}

		/// <summary>
		/// The copy is made by restoring a backup of the course (with its variants and controls)
		/// into the same event as new records.
		/// </summary>
		void CopyCourseConfirmed() {
			RunTransactionShowError(delegate(DataTransaction transaction) {
				Course course = DataTableCacheGet.Course;
				DataTable.RestoreExistingTransaction(Application.Database, course.Event.Collections, new GaldaVio.Data.Replication.ReplicationRecord[] { course.Backup() }, transaction, true);
			}, CopyCourseDone);
		}

		void CopyCourseDone() {
			Application.ShowMessage("Course copied.");
			Application.CloseView();
		}

		protected class CourseDetailsControl {

			/// <summary>
			/// The block starts visible. The two should-show flags gate individual fields and are
			/// recomputed on every ShowData.
			/// </summary>
			bool visible = true;
			bool shouldShowTimeLimit;
			bool shouldShowClasses;

			TextBoxText method;
			TextBoxText distance;
			TextBoxText climb;
			TextBoxText startPrecedence;
			TextBoxText timeLimitAndPenalties;
			TextBoxText options;
			TextBoxText classes;

			public CourseDetailsControl(CourseViewBase<T> view) {
				method = new TextBoxText(view) { Label = "Method", Enabled = false };
				distance = new TextBoxText(view) { Label = "Distance", Enabled = false };
				climb = new TextBoxText(view) { Label = "Climb", Enabled = false };
				startPrecedence = new TextBoxText(view) { Label = "Start Precedence", Enabled = false };
				timeLimitAndPenalties = new TextBoxText(view) { Label = "Time Limit", Enabled = false };
				options = new TextBoxText(view) { Label = "Options", Enabled = false };
				classes = new TextBoxText(view) { Label = "Classes", Enabled = false };
			}

			public void ShowData(Course course) {
				method.Value = course.ResultMethodExtraOptions.Legend;
				distance.Value = GaldaVio.Base.MeasurementsHelper.MeasurementToString(course.Distance);
				climb.Value = GaldaVio.Base.MeasurementsHelper.MeasurementToString(course.Climb);
				startPrecedence.Value = course.StartPrecedenceForDisplay;
				options.Value = course.OptionsSummary;

				// Only show time limit and penalities if the course has only one variant.
				shouldShowTimeLimit = false;
				// The time limit row is used only for time-method courses with one variant, and it
				// reads that variant's finish control. With no finish control or no time-limit
				// config, the row stays visible but empty.
				if(course.ResultMethod == ResultMethod.Time && course.Variants.Length == 1) {
					shouldShowTimeLimit = true;
					CourseControl finish = course.Variants[0].FinishControl;
					if(finish != null && finish.TimeLimitConfig != null) {
						string penalties = string.Empty;
						if(finish.TimeLimitConfig.CourseControlScorePenalty != null) {
							List<string> values = new List<string>();
							foreach(CourseControlConfig.CourseControlScorePenalty scorePenalty in finish.TimeLimitConfig.CourseControlScorePenalty) {
								values.Add(CourseControl.PenaltyDescription(course.Event, scorePenalty));
							}
							// Penalty descriptions are joined with "; " and placed in brackets
							// after the formatted time limit.
							penalties = " [Penalties: " + string.Join("; ", values.ToArray()) + "]";
						}
						timeLimitAndPenalties.Value = course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, finish.TimeLimitConfig.TimeLimit) + penalties;
					} else {
						timeLimitAndPenalties.Value = string.Empty;
					}
				}

				shouldShowClasses = false;
				List<string> classNames = new List<string>();
				// Every class name is listed, but the row shows only if at least one class has
				// ShouldPrintClassName set.
				foreach(Class aClass in Class.GetClassesForCourse(course)) {
					classNames.Add(aClass.Name);
					if(aClass.ShouldPrintClassName)
						shouldShowClasses = true;
				}
				classes.Value = string.Join(", ", classNames.ToArray());
				// Configure is reapplied so the new flags take effect even when Visible is not set
				// again.
				Configure();
			}

			public bool Visible {
				set {
					visible = value;
					Configure();
				}
			}

			/// <summary>
			/// Every field follows the outer visible flag; the time limit and classes fields also
			/// need their per-course flags.
			/// </summary>
			void Configure() {
				method.Visible = visible;
				distance.Visible = visible;
				climb.Visible = visible;
				startPrecedence.Visible = visible;
				timeLimitAndPenalties.Visible = visible && shouldShowTimeLimit;
				options.Visible = visible;
				classes.Visible = visible && shouldShowClasses;
			}
		}
	}
}
