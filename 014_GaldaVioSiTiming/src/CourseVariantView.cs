/*
 * Shows the details of the course variant held in the data cache and offers actions on it: copying
 * the variant, generating butterfly or figure-of-8 variants, and deleting either the variant or
 * the whole course. The layout depends on how many variants the course has: with one, the course
 * details show and the variant name is hidden; with several, the reverse. When the course can use
 * the stage control, that control replaces the plain control list. Nested views edit the variant
 * name and delete the variant, each reading the same cached variant and writing it inside a
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming {
	public partial class CourseVariantView : CourseViewBase<DataTableCacheGetCourseVariant>, IDeleteSubView {
		
		/// <summary>
		/// This is the delete target when the course has a single variant, so removing the last
		/// variant removes the course.
		/// </summary>
		DeleteCourseView<DataTableCacheGetCourseVariant> deleteCourseView;
		DeleteVariantView deleteVariantView;

		TextBoxText courseName;
		TextBoxText variantName;
		CourseDetailsControl courseDetailsControl;
		StageControl<DataTableCacheGetCourseVariant> stageControl;
		CourseControlsControl courseControlsControl;
		
		public CourseVariantView(SiTiming application, View parentView) : base(application, parentView, true) {
			deleteCourseView = new DeleteCourseSingleVariantView(application, this);
			deleteVariantView = new DeleteVariantView(application, this);
			AddToNavigationPanel(new AddControlBelowStageControlView(application, this));
			AddToNavigationPanel(new ModifyCourseView(application, this, true));
			AddToNavigationPanel(new ModifyVariantView(application, this));
			AddToNavigationPanel(new CourseControlsForStagesView(application, this));
			AddCourseViewsToNavigationPanel();
			AddToNavigationPanel(new ComplexScoringConfigImportView(Application, this));
			AddToNavigationPanel(new ScorePointsView(Application, this));
			AddToNavigationPanel(new StageVoidView(Application, this));
			AddToNavigationPanel(new HideCourseControlView(application, this));
			AddToNavigationPanel(new ScorePenaltyView(application, this));
			AddToNavigationPanel(new ETACourseView(application, this));
			AddToNavigationPanel(new LinearWithFreeOrderSectionsConfigView(application, this));
			AddToNavigationPanel(new MultiDisciplineScoreConfigView(application, this));
			AddToNavigationPanel(new LapConfigView(application, this));
			AddToNavigationPanel(new MapCourseVariantView(application, this));
			AddToNavigationPanel(new ExportMapView(application, this));
			AddToNavigationPanel(new ExportGPXCourseView(application, this));

			// The stage control gets a delegate rather than a value, so the course's journey-time
			// option is read from the cached variant on each call.
			stageControl = new StageControl<DataTableCacheGetCourseVariant>(this, true, GetShowJourneyTime);
			courseControlsControl = new CourseControlsControl(this);
		}

		protected override View.Action[] Actions {
			get {
				List<View.Action> actions = new List<View.Action>(base.Actions);
				CourseVariant variant = DataTableCacheGet.CourseVariant;

				// The variant actions appear only when the course permits variants; the
				// copy-course and recalculate actions come from the base list.
				if(variant.Course.VariantsAllowed) {
					actions.Add(new View.Action("Copy Variant", "Copy.gif", CopyVariant));
					actions.Add(new View.Action("Create Butterfly Variants", "Action.gif", CreateButterfly));
					actions.Add(new View.Action("Create Figure of 8 Variants", "Action.gif", CreateFigureOf8));
				}

				return actions.ToArray();
			}
		}

		protected override void DelayedBuild() {
			courseName = new TextBoxText(this) { Label = "Course Name", Enabled = false };
			variantName = new TextBoxText(this) { Label = "Variant Name", Enabled = false };
		
			courseDetailsControl = new CourseDetailsControl(this);
			stageControl.DelayedBuild();
			courseControlsControl.DelayedBuild();
		}

		public override string GetName() {
			// A null cached variant falls back to the single-course title. For example, a course
			// with three variants gives "Course Variant Details".
			if(DataTableCacheGet.CourseVariant == null || DataTableCacheGet.CourseVariant.Course.Variants.Length == 1) {
				return "Course Details";
			} else {
				return "Course Variant Details";
			}
		}
		
		protected override Type OpenViewCheckDataNotDeletedType {
			get {
				return typeof(CourseVariant);
			}
		}

		protected override bool OpenViewFromChildReshowData {
			get {
				return true;
			}
		}

		protected override void OpenViewShowData() {
			base.OpenViewShowData();
			ShowData();
		}

		void RefreshViewWhileOpen() {
			ClearView();
			ShowData();
			Application.RefreshNavigationPanelAndToolbar();
		}

		bool GetShowJourneyTime() {
			return DataTableCacheGet.CourseVariant.Course.StageOptions.ShowJourneyTime;
		}

		void ShowData() {
			CourseVariant variant = DataTableCacheGet.CourseVariant;
			courseName.Value = variant.Course.Name;
			variantName.Value = variant.VariantName;
			variantName.Visible = variant.Course.Variants.Length > 1;
			courseDetailsControl.ShowData(variant.Course);
			// Course details show only for a single-variant course, because CourseView opens this
			// view directly for such courses.
			courseDetailsControl.Visible = variant.Course.Variants.Length == 1;
			// Both this check and the one for the controls list call CanUseStageControl on the
			// same course, so exactly one of the two is visible. Configure runs only after
			// ShowData has loaded the course.
			stageControl.Visible = StageControl<DataTableCacheGetCourseVariant>.CanUseStageControl(variant.Course);
			if(stageControl.Visible) {
				stageControl.ShowData(variant.Course);
				stageControl.Configure();
			}
			courseControlsControl.ShowData(variant);
			courseControlsControl.Visible = !StageControl<DataTableCacheGetCourseVariant>.CanUseStageControl(variant.Course);
		}

		void CopyVariant() {
			Application.ShowQuestion("Copy this variant?", delegate {
				RunTransactionShowErrorOrClose(delegate(DataTransaction transaction) {
					CourseVariant original = DataTableCacheGet.CourseVariant;
					// A lone unnamed variant is first named "1", so the copy numbered below can be
					// told apart from it.
					if(original.Course.Variants.Length == 1 && String.IsNullOrEmpty(original.VariantName)) {
						original.VariantName = "1";
						original.Save(transaction, false, false);
					}
					// The new name is one more than the highest numeric variant name, and names
					// that do not parse are ignored. For example, names "1", "2" and "A" give a
					// maximum of 2, so the copy is named "3". A single unnamed variant becomes
					// "1", so its copy is "2".
					int maxVariant = 0;
					int result;
					foreach(CourseVariant existingVariant in original.Course.Variants) {
						if(Int32.TryParse(existingVariant.VariantName, out result)) {
							maxVariant = Math.Max(maxVariant, result);
						}
					}
					CourseVariant variant = new CourseVariant(original.Course, false);
					variant.VariantName = (maxVariant + 1).ToString();
					// Each control of the original is cloned onto the new variant. No per-control
					// save happens here; the SaveAndVariants call on the course at the end is the
					// write for this transaction.
					foreach(CourseControl courseControl in original.Controls) {
						CourseControl.Clone(variant, courseControl);
					}
					original.Course.SaveAndVariants(transaction);
				});
			}, null);
		}

		void CreateButterfly() {
			Application.ShowQuestion("Take this course and create variants based on Butterfly loops?", delegate {
				// Success is judged after the transaction by the variant count. If the helper
				// added nothing, the course still has one variant and an error is shown; otherwise
				// the view closes. An exception is logged wrapped with a note about course
				// compatibility.
				RunTransaction(delegate(DataTransaction transaction) {
					Course course = DataTableCacheGet.CourseVariant.Course;
					CourseConversionHelper.AddButterflyVariants(course);
					course.SaveAndVariants(transaction);
				}, delegate {
					if(DataTableCacheGet.CourseVariant.Course.Variants.Length == 1) {
						Application.ShowError("No extra variants created - it is likely your course is not compatible with Butterfly variants.");
					} else {
						Application.CloseView();
					}
				}, delegate(Exception e) {
					Application.LogException(new InvalidOperationException("An exception occurred. It is likely that your course is not compatible with Butterfly variants.", e));
				});
			}, null);
		}

		void CreateFigureOf8() {
			Application.ShowQuestion("Take this course and create variants based on Figure of 8 loops?", delegate {
				// Follows the same flow as CreateButterfly, using the figure-of-8 helper and
				// messages.
				RunTransaction(delegate(DataTransaction transaction) {
					Course course = DataTableCacheGet.CourseVariant.Course;
					CourseConversionHelper.AddFigureOf8Variants(course);
					course.SaveAndVariants(transaction);
				}, delegate {
					if(DataTableCacheGet.CourseVariant.Course.Variants.Length == 1) {
						Application.ShowError("No extra variants created - it is likely your course is not compatible with Figure of 8 variants.");
					} else {
						Application.CloseView();
					}
				}, delegate(Exception e) {
					Application.LogException(new InvalidOperationException("An exception occurred. It is likely that your course is not compatible with Figure of 8 variants.", e));
				});
			}, null);
		}

		/// <summary>
		/// The sub-view is chosen from the current course each time it is read, so the last
		/// remaining variant can only be removed by deleting the course.
		/// </summary>
		public View DeleteView {
			get {
				if(DataTableCacheGet.CourseVariant.Course.Variants.Length == 1) {
					return deleteCourseView;
				} else {
					return deleteVariantView;
				}
			}
		}

		partial class ModifyVariantView : View<SiTiming, SiTimingDatabase, DataTableCacheGetCourseVariant>, ISaveView {

			TextBoxText variantName;

			public ModifyVariantView(SiTiming application, View parentView) : base(application, parentView, false) {
			}

			protected override void DelayedBuild() {
				variantName = new TextBoxText(this) { Label = "Variant Name" };
				// The text box length is set to 10.
				variantName.Length = 10;
			}

			public override string GetName() {
				return "Modify Variant";
			}

			/// <summary>
			/// The view is hidden for a single-variant course, whose variant name is not shown.
			/// </summary>
			protected override bool CanShowView() {
				bool canShowView = base.CanShowView();
				if(DataTableCacheGet.CourseVariant.Course.Variants.Length == 1) {
					canShowView = false;
				}
				return canShowView;
			}

			protected override void OpenViewShowData() {
				base.OpenViewShowData();
				variantName.Value = DataTableCacheGet.CourseVariant.VariantName;
			}
			
			public void Save() {
				RunTransactionShowErrorOrClose(DelayedSave);
			}

			/// <summary>
			/// Writes the typed name back to the cached variant. It runs inside the transaction
			/// that Save starts through RunTransactionShowErrorOrClose.
			/// </summary>
			void DelayedSave(DataTransaction transaction) {
				CourseVariant courseVariant = DataTableCacheGet.CourseVariant;
				courseVariant.VariantName = variantName.Value;
				courseVariant.Save(transaction, false, false);
			}
		}

		partial class DeleteVariantView : View<SiTiming, SiTimingDatabase, DataTableCacheGetCourseVariant> {

			/// <summary>
			/// The deleted variant is cleared from the cache before the view closes.
			/// </summary>
			void VoidAndClose() {
				DataTableCacheGet.CourseVariantDeleted();
				Application.CloseView();
			}
			
			CheckBox deleteControlMasters;

			public DeleteVariantView(SiTiming application, View parentView) : base(application, parentView, false) {
			}

			protected override void DelayedBuild() {
				deleteControlMasters = new CheckBox(this);
				deleteControlMasters.Text = "Delete unused Control Masters?";

				Button delete = new Button(this);
				delete.Text = "Delete";
				delete.SetImage("Delete.gif");
				delete.ClickDelegate = Delete;
			}

			public override string GetName() {
				return "Delete Variant";
			}

			void Delete() {
				RunTransactionShowError(delegate(DataTransaction transaction) {
					CourseVariant variant = DataTableCacheGet.CourseVariant;
					// Masters are collected from each control before that control is deleted, and
					// duplicates are skipped so that each master is checked only once.
					List<ControlMaster> masters = new List<ControlMaster>();
					foreach(CourseControl courseControl in variant.Controls) {
						if(!masters.Contains(courseControl.ControlMaster)) {
							masters.Add(courseControl.ControlMaster);
						}
						courseControl.Delete(transaction, false);
					}
					variant.Delete(transaction, false);
					// After the variant is gone, a master is deleted only if the box is ticked and
					// GetCoursesWithControl finds no course still using it. On success,
					// VoidAndClose clears the cache and closes the view.
					if(deleteControlMasters.Value) {
						foreach(ControlMaster master in masters) {
							if(Course.GetCoursesWithControl(master).Length == 0) {
								master.DeleteAndCheckStopControl(transaction);
							}
						}
					}
				}, VoidAndClose);
			}
		}
	}
}
