/*
 * Edits the per-section lap settings of a course variant. Header labels are built once. Each lap
 * section gets one LapSectionControl row, created on demand and reused across openings, and rows
 * beyond the variant's current section count are hidden rather than removed. The visible fields
 * depend on the course's result method: Laps courses show the fastest-lap checkbox and lap score,
 * while others show the number of laps. Save builds a LapConfig from each visible row, replaces
 * the variant's lap configuration and saves it in a transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.CourseVariantConfig;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
	public class LapConfigView : View<SiTiming, SiTimingDatabase, DataTableCacheGetCourseVariant>, ISaveView
	{
		Label sectionNameLabel;
		Label numberLapsLabel;
		/// <summary>
		/// This label has no text. It is shown only for Laps courses, as the header slot above the
		/// fastest-lap checkbox column.
		/// </summary>
		Label fastestLapsDontIncludeFirstLabelPlaceholder;
		Label minLapTimeLabel;
		Label lapScoreLabel;
		List<LapSectionControl> lapSectionControls;

		public LapConfigView(SiTiming application, View parentView) :
			base(application, parentView, false)
		{
		}

		protected override void DelayedBuild()
		{
			LayoutPanel panel = new LayoutPanel(this, true);

			// Labels, for display only
			this.sectionNameLabel = new Label(panel);
			this.sectionNameLabel.Text = "Section Name";

			this.numberLapsLabel = new Label(panel);
			this.numberLapsLabel.Text = "Number Laps";

			this.fastestLapsDontIncludeFirstLabelPlaceholder = new Label(panel);

			this.minLapTimeLabel = new Label(panel);
			this.minLapTimeLabel.Text = "Minimum Lap Time";

			this.lapScoreLabel = new Label(panel);
			this.lapScoreLabel.Text = "Lap Score";

			// List of lap config controls in CV configuration
			this.lapSectionControls = new List<LapSectionControl>();
		}

		public override string GetName()
		{
			return "Lap Section Settings";
		}

		/// <summary>
		/// The view is offered only for courses with a single variant where the LapConfig element
		/// applies to the variant.
		/// </summary>
		protected override bool CanShowView()
		{
			bool can = base.CanShowView();

			CourseVariant variant = this.DataTableCacheGet.CourseVariant;
			if(variant.Course.Variants.Length > 1 ||
				!variant.CourseVariantConfigElementApplies(typeof(LapConfig)))
			{
				can = false;
			}

			return can;
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();

			CourseVariant variant = this.DataTableCacheGet.CourseVariant;

			this.numberLapsLabel.Visible = variant.Course.ResultMethod != ResultMethod.Laps;
			this.fastestLapsDontIncludeFirstLabelPlaceholder.Visible = variant.Course.ResultMethod == ResultMethod.Laps;
			this.lapScoreLabel.Visible = variant.Course.ResultMethod == ResultMethod.Laps;

			// Rows are appended only when the index reaches the current count. For example, 3
			// sections on first opening creates 3 rows; a later opening with 2 sections refreshes
			// rows 0 and 1 and hides row 2, and 4 sections would add one row.
			int numberSections = variant.NumberLapSections;
			for(int a = 0; a < numberSections; a++)
			{
				if(a == this.lapSectionControls.Count)
				{
					this.lapSectionControls.Add(new LapSectionControl(this));
				}

				this.lapSectionControls[a].Visible = true;
				this.lapSectionControls[a].Config = variant.GetLapConfig(a);
			}

			// Hidden rows keep their old values but are skipped by Save, so sections no longer
			// present are dropped.
			for(int a = numberSections; a < this.lapSectionControls.Count; a++)
			{
				this.lapSectionControls[a].Visible = false;
			}
		}

		class LapSectionControl : LayoutPanel
		{
			LapConfigView view;
			TextBoxText sectionName;
			TextBoxInteger numberLaps;
			CheckBox fastestLapsDontIncludeFirst;
			TextBoxTime minLapTime;
			TextBoxDecimal lapScore;

			public LapSectionControl(LapConfigView view) :
				base(view, true)
			{
				this.view = view;

				this.sectionName = new TextBoxText(this);

				this.numberLaps = new TextBoxInteger(this);
				this.numberLaps.Required = false;

				this.fastestLapsDontIncludeFirst = new CheckBox(this);
				this.fastestLapsDontIncludeFirst.Text = "Don't include first lap when showing fastest laps?";

				this.minLapTime = new TextBoxTime(this);
				this.minLapTime.Required = false;

				this.lapScore = new TextBoxDecimal(this);
			}

			/// <summary>
			/// The getter reads sectionName, which is always set to the value last assigned. Save
			/// relies on this to pick the rows that count.
			/// </summary>
			public bool Visible
			{
				get
				{
					return this.sectionName.Visible;
				}
				set
				{
					CourseVariant variant = this.view.DataTableCacheGet.CourseVariant;

					this.sectionName.Visible = value;
					// Each field's Required flag follows its visibility, so hidden fields do not
					// take part in validation.
					this.sectionName.Required = this.sectionName.Visible;
					this.numberLaps.Visible = value && variant.Course.ResultMethod != ResultMethod.Laps;
					this.numberLaps.Required = this.numberLaps.Visible;
					this.fastestLapsDontIncludeFirst.Visible = value && variant.Course.ResultMethod == ResultMethod.Laps;
					this.minLapTime.Visible = value;
					// The time format is refreshed from the combined event each time visibility is
					// set.
					this.minLapTime.TimeFormat = variant.Course.Event.CombinedEvent.TimeFormat(TimeFormatType.Display);
					this.lapScore.Visible = value && variant.Course.ResultMethod == ResultMethod.Laps;
					this.lapScore.Required = this.lapScore.Visible;
				}
			}

			public LapConfig Config
			{
				// Fields hidden for the course's result method are left at the new LapConfig's
				// values. numberLaps and lapScore are unwrapped only when visible, which is also
				// when they are marked Required.
				get
				{
					LapConfig c = new LapConfig();
					c.LapSectionName = this.sectionName.Value;

					if(this.numberLaps.Visible)
					{
						c.NumberLaps = this.numberLaps.Value.Value;
					}

					if(this.fastestLapsDontIncludeFirst.Visible)
					{
						c.FastestLapsDontIncludeFirst = this.fastestLapsDontIncludeFirst.Value;
					}

					c.MinLapTime = this.minLapTime.Value;

					if(this.lapScore.Visible)
					{
						c.LapScore = this.lapScore.Value.Value;
					}

					return c;
				}

				set
				{
					// All fields are loaded whatever their visibility, so switching visibility
					// later shows the stored values.
					this.sectionName.Value = value.LapSectionName;
					this.numberLaps.Value = value.NumberLaps;
					this.fastestLapsDontIncludeFirst.Value = value.FastestLapsDontIncludeFirst;
					this.minLapTime.Value = value.MinLapTime;
					this.lapScore.Value = value.LapScore;
				}
			}
		}

		public void Save()
		{
			// Passes the overload that takes a DataTransaction, which does the actual writing.
			RunTransactionShowErrorOrClose(Save);
		}

		void Save(DataTransaction transaction)
		{
			CourseVariant variant = this.DataTableCacheGet.CourseVariant;

			List<LapConfig> lapConfigs = new List<LapConfig>();

			foreach(LapSectionControl control in this.lapSectionControls)
			{
				if(control.Visible)
				{
					lapConfigs.Add(control.Config);
				}
			}

			// The whole array is replaced, so its length becomes the number of visible rows.
			variant.CourseVariantConfig.LapConfig = lapConfigs.ToArray();

			variant.Save(transaction, false, false);
		}
	}
}
