/*
 * Lists the event's control masters in a six-column grid, one row per master. Each row shows the
 * master's codes, a comma-joined summary of its settings and every course variant that uses it.
 * The modify and delete-unused views are built once in the constructor and reused. Drilling into a
 * row stores the chosen master in the data cache and then opens the modify view, while the extra
 * action opens the delete-unused view. Other control-related views are registered in the
 * navigation panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
	public class ControlMastersView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>
	{
		#region Private Variables

		ModifyControlMasterView modifyView;
		DeleteUnusedControlMastersView deleteUnusedView;

		#endregion

		#region Constructors and Overrides

		public ControlMastersView(SiTiming application, View parentView)
			: base(application, parentView, false)
		{
			// Kept in fields rather than added to the navigation panel: modifyView is reached only
			// through drill-down and deleteUnusedView only through the Actions entry.
			modifyView = new ModifyControlMasterView(application, this);
			deleteUnusedView = new DeleteUnusedControlMastersView(application, this);
			AddToNavigationPanel(new AddControlMasterView(application, this));
			AddToNavigationPanel(new StationSummaryView(application, this));
			AddToNavigationPanel(new PrintControlProgrammingListView(application, this));
			AddToNavigationPanel(new ControlProgrammingView(application, this));
			AddToNavigationPanel(new ControlProgrammingCheckView(application, this));
			AddToNavigationPanel(new MapControlMastersView(application, this));
			AddToNavigationPanel(new ImportGPXControlMastersView(application, this));
		}

		protected override Action[] Actions
		{
			get
			{
				// Adds one action after the base actions, labelled with the delete-unused view's
				// own name.
				return new List<Action>(base.Actions)
					{
						new Action(deleteUnusedView.GetName(), "DeleteAll.gif", delegate
						{
							Application.OpenView(deleteUnusedView);
						})
					}.ToArray();
			}
		}

		#endregion

		#region Grid

		Grid<ControlMaster> grid;

		protected override void DelayedBuild()
		{
			grid = new Grid<ControlMaster>(this, 6);
			grid.setColumnWidths(100, 200, 100, 150, 200, 500);
			grid.SetTitles("Published Code", "Description", "Short", "Electronic Code(s)", "Settings", "Courses");
			grid.DrillDownDelegate = new Grid<ControlMaster>.GridDrillDownDelegate(DrillDown);
		}

		public override string GetName()
		{
			return "Control Master List";
		}

		#endregion

		protected override bool OpenViewFromChildReshowData
		{
			get
			{
				return true;
			}
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();
			Event eventObj = DataTableCacheGet.Event;

			// Column 2 is the "Short" column, hidden when the event's naming model does not allow
			// short descriptions.
			grid.setColumnHide(2, !eventObj.ControlNamingModel.AllowShortDescription);

			Course[] courses = Course.GetCoursesForEvent(eventObj);

			List<Grid<ControlMaster>.GridRow> gridData = new List<Grid<ControlMaster>.GridRow>();
			foreach (ControlMaster cm in eventObj.ControlMasters)
			{
				string[] row = new string[grid.getColumnCount()];
				row[0] = cm.PublishedCode;
				row[1] = cm.Description;
				row[2] = cm.ShortDescription;
				row[3] = cm.StationsToString();
				List<string> settings = new List<string>();
				if (cm.StopControl)
				{
					settings.Add("Stop");
				}
				if (cm.SuppressSplit)
				{
					settings.Add("Suppress");
				}
				if (cm.InterimResults)
				{
					settings.Add("Interim");
				}
				// Optional settings are listed only when set, so a master with none gets an empty
				// Settings cell.
				if (cm.PunchWindow != null)
				{
					settings.Add("Window: " + eventObj.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, cm.PunchWindow.Value));
				}
				if (cm.UseMinTimesOverride != null)
				{
					settings.Add(cm.UseMinTimesOverride.Value ? "Use First Punch" : "Use Last Punch");
				}
				if (cm.BeaconMiniMassStartWindow != null)
				{
					settings.Add("Beacon MMS: " + eventObj.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, cm.BeaconMiniMassStartWindow.Value));
				}
				row[4] = string.Join(", ", settings.ToArray());
				List<string> usedOnCourses = new List<string>();
				// For each master, every control of every variant of every course is scanned and
				// matched by reference. A master used twice in one variant gets two entries, each
				// the variant name followed by the number in brackets.
				foreach (Course c in courses)
				{
					foreach (CourseVariant cv in c.Variants)
					{
						foreach (CourseControl cc in cv.Controls)
						{
							if (cc.ControlMaster == cm)
							{
								string use = cv.VariantNameIncCourse;
								use += " (";
								// The published number is used when set; otherwise the control's
								// number is converted by ConvertNumberForPresentation.
								if (cc.PublishedNumber != null)
								{
									use += cc.PublishedNumber.Value.ToString();
								}
								else
								{
									use += CourseControl.ConvertNumberForPresentation(cc.Number);
								}
								use += ")";
								usedOnCourses.Add(use);
							}
						}
					}
				}
				row[5] = string.Join(", ", usedOnCourses.ToArray());
				gridData.Add(new Grid<ControlMaster>.GridRow(row, cm));
			}
			grid.SetData(gridData.ToArray());
		}

		private void DrillDown(ControlMaster controlMaster)
		{
			// The cache-set object is not kept. It is constructed with the selected master before
			// OpenView, so the modify view opens on that master.
			new DataTableCacheSetControlMaster<DataTableCacheGetEvent>(this, controlMaster);
			Application.OpenView(modifyView);
		}
	}
}
