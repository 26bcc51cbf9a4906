/*
 * Lists the variants of the cached course in a grid, each with its published control codes, beside
 * the course details. A course with a single variant is skipped: opening it caches that variant
 * and goes straight to the variant view, and coming back moves on to the parent. Drilling into a
 * grid row caches that variant and opens the same variant view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Data;
using GaldaVio.Data.Replication;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming {
	public class CourseView : CourseViewBase<DataTableCacheGetCourse>, IDeleteSubView {
		
		CourseVariantView variantView;
		DeleteCourseWithVariantsView deleteView;

		TextBoxText courseName;
		CourseDetailsControl courseDetailsControl;
		Grid<CourseVariant> variants;
		
		public CourseView(SiTiming application, View parentView) : base(application, parentView, false) {
			variantView = new CourseVariantView(application, this);
			deleteView = new DeleteCourseWithVariantsView(application, this);
			AddToNavigationPanel(new ModifyCourseView(application, this, false));
			AddCourseViewsToNavigationPanel();
		}

		protected override void DelayedBuild() {
			courseName = new TextBoxText(this) { Label = "Name", Enabled = false };
			courseDetailsControl = new CourseDetailsControl(this);
			
			variants = new Grid<CourseVariant>(this, 2);
			variants.SetTitles(new string[] { "Variant Name", "Controls" });
			variants.setColumnWidths(new int[] { 100, 800 });
			variants.DrillDownDelegate = ShowVariant;
		}

		public override string GetName() {
			return "Course Variants";
		}

		protected override bool ShowBreadcrumb {
			get {
				// This level appears in the breadcrumb only when the course has several variants,
				// which matches the skip for single-variant courses.
				return DataTableCacheGet.Course != null && DataTableCacheGet.Course.Variants.Length > 1;
			}
		}

		protected override Type OpenViewCheckDataNotDeletedType {
			get {
				return typeof(Course);
			}
		}

		protected override View OpenChildViewAuto() {
			Course course = DataTableCacheGet.Course;
			if(course.Variants.Length == 1) {
				// The only variant is cached before the view is returned, because
				// CourseVariantView reads its variant from the cache when it opens.
				new DataTableCacheSetCourseVariant(this, course.Variants[0]);
				return variantView;
			} else {
				return base.OpenChildViewAuto();
			}
		}

		protected override bool OpenParentViewAuto() {
			if(DataTableCacheGet.Course.Variants.Length == 1)
				return true;
			else
				return base.OpenParentViewAuto();
		}

		protected override bool OpenViewFromChildReshowData {
			get {
				return true;
			}
		}

		protected override void OpenViewShowData() {
			base.OpenViewShowData();
			Course course = DataTableCacheGet.Course;
			courseName.Value = course.Name;
			courseDetailsControl.ShowData(course);
			List<Grid<CourseVariant>.GridRow> rows = new List<Grid<CourseVariant>.GridRow>();
			// The second column joins the published codes in the variant's control order, for
			// example "31, 45, 102". The row carries the variant for drill-down.
			foreach(CourseVariant variant in course.Variants) {
				List<String> mapCodes = new List<String>();
				foreach(CourseControl courseControl in variant.Controls) {
					mapCodes.Add(courseControl.ControlMaster.PublishedCode);
				}
				rows.Add(new Grid<CourseVariant>.GridRow(new string[] { variant.VariantName, String.Join(", ", mapCodes.ToArray()) }, variant));
			}
			variants.SetData(rows.ToArray());
		}

		void ShowVariant(CourseVariant variant) {
			new DataTableCacheSetCourseVariant(this, variant);
			Application.OpenView(variantView);
		}

		public View DeleteView {
			get {
				return deleteView;
			}
		}
	}
}
