/*
 * Shows a relay class read-only, with its name, mass start time and one status box per leg. It
 * also offers a modify view in the navigation panel, a delete sub-view and an action that forces
 * its results to be recalculated. The text boxes are built in DelayedBuild. The leg boxes are
 * created on demand in OpenViewShowData and reused across reopenings, and boxes beyond the current
 * leg count are hidden.
 */
using System.Collections.Generic;
using System.Drawing;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using RelayClassConfig = GaldaVio.SiTimingBase.RelayClassConfig;

namespace GaldaVio.SiTiming {
	public class RelayClassView : View<SiTiming, SiTimingDatabase, DataTableCacheGetRelayClass>, IDeleteSubView {
		private DeleteRelayClassView deleteView;
		private TextBoxText className;
		private TextBoxTime massStartTime;
		private List<TextBoxStatus> legs;

		public RelayClassView(SiTiming application, View parentView) : base(application, parentView, false) {
			this.deleteView = new DeleteRelayClassView(application, this);
			this.AddToNavigationPanel(new ModifyRelayClassView(application, this));
		}

		protected override void DelayedBuild() {
			this.className = new TextBoxText(this);
			this.className.Label = "Name";
			this.className.Enabled = false;

			this.massStartTime = new TextBoxTime(this);
			this.massStartTime.Label = "Mass Start Time";
			this.massStartTime.Enabled = false;

			this.legs = new List<TextBoxStatus>();
		}

		protected override Action[] Actions {
			get {
				return new List<Action>(base.Actions) {
					new Action("Recalculate Relay Class Results", "Refresh.gif", this.RecalcResults)
				}.ToArray();
			}
		}

		public override string GetName() {
			return "Relay Class";
		}

		protected override System.Type OpenViewCheckDataNotDeletedType {
			get {
				return typeof(RelayClass);
			}
		}

		protected override bool OpenViewFromChildReshowData {
			get {
				return true;
			}
		}

		protected override void OpenViewShowData() {
			base.OpenViewShowData();
			RelayClass relayClass = this.DataTableCacheGet.RelayClass;
			// The time format is set before the value so that the mass start time is shown in the
			// event's display format.
			this.massStartTime.TimeFormat = relayClass.Event.CombinedEvent.TimeFormatTimeOfDay(TimeFormatType.Display);
			this.className.Value = relayClass.Name;
			this.massStartTime.Value = relayClass.MassStartTime;

			for (int i = 1; i <= relayClass.NumLegs; i++) {
				// A box is added only when the list is exactly one short. For example, with 3
				// boxes and 5 legs, new boxes are added at i = 4 and i = 5.
				if (this.legs.Count == i - 1) {
					this.legs.Add(new TextBoxStatus(this));
				}
				RelayClassConfig.RelayLegConfig config = relayClass.GetLegConfig(i);
				this.legs[i-1].Label = "Leg " + i;
				string value = string.Empty;
				// The parallel-legs text is set first; an entry number then replaces it, so a leg
				// with both shows only "Entry n".
				if (config.Parallel > 1) {
					value = config.Parallel + " Parallel Legs - Changeover on " + (config.ChangeoverFirstFinisher ? "First" : "Last") + " finisher";
				}
				if (config.EntryNumber != null) {
					value = "Entry " + config.EntryNumber.Value;
				}
				Color? color = null;
				if (config.Colour != null) {
					color = Color.FromArgb(config.Colour.Value);
				}
				this.legs[i-1].Visible = true;
				this.legs[i-1].SetValue(value, color);
			}

			// This hides boxes left over from a class that had more legs. For example, with 5
			// boxes and 3 legs, indices 3 and 4 are hidden.
			for (int i = relayClass.NumLegs; i < this.legs.Count; i++) {
				this.legs[i].Visible = false;
			}
		}

		public View DeleteView {
			get {
				return this.deleteView;
			}
		}

		private void RecalcResults() {
			Recalculator.RecalcForceRelayClass(this.Application, this.DataTableCacheGet.RelayClass, null);
		}
	}
}
