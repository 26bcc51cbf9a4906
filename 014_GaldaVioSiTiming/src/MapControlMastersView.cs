/*
 * Shows the event's control masters on a map and lets a right-click add a new control master at
 * the clicked point. Its code is one above the highest numeric published code. OpenViewShowData
 * rebuilds the list and that maximum from the event; the add path saves the new master, then
 * updates both and redraws the map.
 */
namespace GaldaVio.SiTiming {
	using System;
	using System.Collections.Generic;
	using GaldaVio.Base;
	using GaldaVio.Data;
	using GaldaVio.Constants;
	using GaldaVio.GPS;
	using GaldaVio.WinBase;
	using GaldaVio.SiTimingBase;
	
	public class MapControlMastersView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, ILicenceRestrictedView {

		private MapControlWithMapSelector mapControlWithMapSelector;

		List<ControlMaster> controlMasters = new List<ControlMaster>();
		/// <summary>
		/// Highest published code that parses as an integer; codes that are not numbers are
		/// ignored.
		/// </summary>
		private int maxCode = 0;

		public MapControlMastersView(SiTiming application, View parentView) : base(application, parentView, false) {}

		protected override void DelayedBuild() {
			this.mapControlWithMapSelector = new MapControlWithMapSelector(this);
			this.mapControlWithMapSelector.RightClick = this.RightClick;
		}

		public override string GetName() {
			return "Map Control Masters";
		}

		public LicenceDetails.Products LicenceProductRequired() {
			return LicenceDetails.Products.MapControl;
		}

		protected override void OpenViewShowData() {
			base.OpenViewShowData();

			this.controlMasters.Clear();
			this.maxCode = 0;
			foreach(ControlMaster controlMaster in this.DataTableCacheGet.Event.ControlMasters) {
				this.controlMasters.Add(controlMaster);
				int tempCode;
				// For example, codes "31", "45" and "X" give 45, so the next master is offered
				// code 46.
				if(Int32.TryParse(controlMaster.PublishedCode, out tempCode) && tempCode > this.maxCode) {
					this.maxCode = tempCode;
				}
			}
			// True sets the map's initial view from the masters when the view opens.
			this.mapControlWithMapSelector.SetMapFeatures(this.controlMasters.ToArray(), true);
			this.mapControlWithMapSelector.RefreshMap();
		}

		private void RightClick(PointDouble lonLat) {
			this.Application.ShowQuestion("Add a new control master with code "+(this.maxCode+1)+"?", delegate(){
				ControlMaster newMaster = null;
				this.RunTransactionShowError(delegate(DataTransaction transaction) {
					//ControlMaster
					newMaster = new ControlMaster(this.DataTableCacheGet.Event);
					newMaster.PublishedCode = (this.maxCode+1).ToString();
					newMaster.LonLat = lonLat;
					newMaster.Save(transaction);
				},delegate() {
					// The second delegate updates the local list and counter and redraws, passing
					// false so the map's initial view is left as it is.
					this.maxCode++;
					this.controlMasters.Add(newMaster);
					this.mapControlWithMapSelector.SetMapFeatures(this.controlMasters.ToArray(), false);
					this.mapControlWithMapSelector.RefreshMap();
				});
			}, null);
		}
	}
}
