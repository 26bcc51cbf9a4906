/*
 * Counts participants whose safety cards are still outstanding and shows the totals by course or
 * by class. Refresh runs on open and on each mode change. It tallies the outstanding cards by the
 * ID of the card's course or class, and it counts cards with no class separately. It then lists
 * only those courses or classes that have a non-zero count, in the order the event returns them.
 */
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System;
using System.Collections.Generic;
namespace GaldaVio.SiTiming {
	public class SafetyCheckCourseClassSummary : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IRefreshView {
		private DropDownList<Mode> mode;
		private DataLabel outstandingCount;
		private GridNoData grid;
		public SafetyCheckCourseClassSummary(SiTiming application, View parentView)
			: base(application, parentView, false) { }
		protected override void DelayedBuild() {
			this.mode = new DropDownList<Mode>(this);
			this.mode.BlankMode = DropDownListBlankMode.AddBlankOption;
			this.mode.Data = new DropDownList<Mode>.DropDownListData[] {
				new DropDownList<Mode>.DropDownListData("Summary by Course", Mode.ByCourse),
				new DropDownList<Mode>.DropDownListData("Summary by Class", Mode.ByClass),
			};
			this.mode.ChangeDelegate = this.ChangeMode;
			this.outstandingCount = new DataLabel(this);
			this.grid = new GridNoData(this, 3);
			this.grid.setColumnWidths(100, 200, 100);
			this.grid.setColumnRightAlign(2, true);
		}
		public override string GetName() {
			return "Outstanding Summary by Course";
		}
		protected override void OpenViewShowData() {
			base.OpenViewShowData();
			this.Refresh();
		}
		private void ChangeMode() {
			this.Refresh();
		}
		public void Refresh() {
			Event theEvent = this.DataTableCacheGet.Event;
			Course[] courses = null;
			Class[] classes = null;
			// Any mode value other than ByCourse takes the by-class path.
			if (this.mode.Value == Mode.ByCourse) {
				courses = Course.GetCoursesForEvent(theEvent);
				this.grid.SetTitles("Course", "Classes", "Outstanding");
				this.grid.setColumnHide(1, false);
			}
			else {
				classes = Class.GetClassesForEvent(theEvent);
				this.grid.SetTitles("Class", string.Empty, "Outstanding");
				// The classes column has no meaning per class, so it is hidden; it is shown again
				// when switching back to by course.
				this.grid.setColumnHide(1, true);
			}
			// The header total counts every outstanding card, including those with no class.
			SafetyCard[] outstandingCards = SafetyCard.GetOutstandingCards(theEvent, false);
			this.outstandingCount.Text = outstandingCards.Length.ToString() + " Outstanding Participants";
			Dictionary<Guid, int> countByID = new Dictionary<Guid, int>();
			int unknownCount = 0;
			foreach (SafetyCard outstandingCard in outstandingCards) {
				if (outstandingCard.Class == null)
					unknownCount++;
				else {
					Guid id;
					// A card's course is reached through its class, so cards without a class
					// cannot be placed and are counted as unknown.
					if (this.mode.Value == Mode.ByCourse)
						id = outstandingCard.Class.Course.ID;
					else
						id = outstandingCard.Class.ID;
					if (!countByID.ContainsKey(id))
						countByID.Add(id, 0);
					countByID[id]++;
				}
			}
			List<GridNoData.GridNoDataRow> resultRows = new List<GridNoData.GridNoDataRow>();
			// The Unknown row comes first and appears only when at least one card has no class.
			// For example, two cards on course A and one with no class give "Unknown 1" followed
			// by "A 2".
			if (unknownCount > 0)
				resultRows.Add(new GridNoData.GridNoDataRow(new string[] { "Unknown", string.Empty, unknownCount.ToString() }));
			if (this.mode.Value == Mode.ByCourse) {
				foreach (Course countCourse in courses) {
					// Courses with no outstanding cards are left out; the Classes column lists
					// every class on the course, comma-separated.
					if (countByID.ContainsKey(countCourse.ID)) {
						List<string> classNames = new List<string>();
						foreach (Class countClass in Class.GetClassesForCourse(countCourse))
							classNames.Add(countClass.Name);
						resultRows.Add(new GridNoData.GridNoDataRow(new string[] { countCourse.Name, string.Join(", ", classNames.ToArray()), countByID[countCourse.ID].ToString() }));
					}
				}
			}
			else {
				foreach (Class countClass in classes) {
					if (countByID.ContainsKey(countClass.ID))
						resultRows.Add(new GridNoData.GridNoDataRow(new string[] { countClass.Name, string.Empty, countByID[countClass.ID].ToString() }));
				}
			}
			this.grid.SetData(resultRows.ToArray());
		}
		private enum Mode {
			ByCourse,
			ByClass,
		}
	}
}
