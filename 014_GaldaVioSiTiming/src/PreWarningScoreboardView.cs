/*
 * Shows a scoreboard of recent punches limited to the one control the user picks from a drop-down
 * of the event's control masters. CreateSelectionControls adds the drop-down after the base
 * selection controls, and OpenViewShowData fills it before the base shows data.
 * GetControlMasterForRecent passes the selection back to the base class, and the title adds the
 * control's long name only when a control is picked.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming {
	public class PreWarningScoreboardView : SiTimingRecentPunchScoreboardExtended {
		private static Columns columns = new Columns();
		private DropDownList<ControlMaster> preWarningControl;

		public PreWarningScoreboardView(SiTiming application, View parentView, bool testing) : base(application, parentView, columns, testing) {
		}

		protected override Label[] CreateSelectionControls(ScoreboardControl scoreboardControl) {
			Label[] labelSet = base.CreateSelectionControls(scoreboardControl);
			
			this.preWarningControl = new DropDownList<ControlMaster>(this);
			this.preWarningControl.BlankMode = DropDownListBlankMode.AddBlankOption;
			this.preWarningControl.Label = "Pre-Warning Control";
			return labelSet;
		}

		public override string GetName() {
			string name = "Pre-Warning Scoreboard";
			if (this.testing) {
				name += " (Test)";
			}
			return name;
		}

		protected override void OpenViewShowData() {
			// The list is filled before base.OpenViewShowData runs, so any call to
			// GetControlMasterForRecent during the base call reads a populated list.
			this.preWarningControl.SetDataDirect(this.DataTableCacheGet.Event.ControlMasters);
			base.OpenViewShowData();
		}

		protected override ControlMaster GetControlMasterForRecent() {
			return this.preWarningControl.Value;
		}

		protected override string ScoreboardTitle {
			get {
				string title = "Recents visits to ";
				if (this.preWarningControl.Value != null) {
					title += this.DataTableCacheGet.Event.ControlNamingModel.ControlMasterNameLong(this.preWarningControl.Value);
				}
				return title;
			}
		}
	}
}
