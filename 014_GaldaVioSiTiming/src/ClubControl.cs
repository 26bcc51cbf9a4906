using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Data;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
	/// <summary>
	/// A database viewcontrol abstraction of a combination (competitor and data cache),
	/// for the club type and id information of the competitor. Effectively a single control
	/// made up of two.
	/// </summary>
	public class ClubControl<T> where T : DataTableCacheGetCombinedEvent
	{
		private View<SiTiming, SiTimingDatabase, T> view; // the view

		// local flag, to say we're configured to be active any time - if not, return null when trying to find club type
		private bool active;

		// controls
		private TextBoxText clubFree;
		private DropDownList<string> clubFixed;
		private Button clubFixedRefresh;

		/// <summary>
		/// Construct the club number pseudo-control, in a container prepared for it
		/// </summary>
		public ClubControl(View<SiTiming, SiTimingDatabase, T> view, LayoutBase layoutBase)
		{
			this.view = view;

			// plain text
			clubFree = new TextBoxText(layoutBase);
			clubFree.Required = false;

			// the layout
			LayoutPanel lp = new LayoutPanel(layoutBase, true); // vertical, so the refresh button is below the list

			// then a comboy...
			clubFixed = new DropDownList<string>(lp);
			clubFixed.Required = false;
			clubFixed.BlankMode = DropDownListBlankMode.AddBlankOption;
			clubFixed.GetData = GetClubFixedData;

			// and below a refresh
			clubFixedRefresh = new Button(lp);
			clubFixedRefresh.SetImage("Refresh.gif");
			clubFixedRefresh.ClickDelegate = ClubFixedRefresh;
		}

		/// <summary>
		/// Configure the control, and initial display
		/// </summary>
		public void Configure(bool active = true)
		{
			this.active = active;
			ConfigureInternal();
		}

		private void ConfigureInternal()
		{
			// Exactly one of the two entry controls is shown at a time; both hide when there is no
			// club type, including when the control was configured inactive.
			clubFree.Visible = ClubType != null && !UseClubFixed;
			clubFixed.Visible = ClubType != null && UseClubFixed;
			clubFixedRefresh.Visible = clubFixed.Visible;

			if (ClubType != null)
			{
				// the labels
				clubFree.Label = ClubType.Label;
				clubFixed.Label = ClubType.Label;
				clubFixedRefresh.Text = "Refresh " + ClubType.Label + " List";

				// the settings of the free control
				clubFree.CapsLock = ClubType.CapsLock;
				clubFree.Length = ClubType.MaxLength;

				// get the combo contents
				string oldValueFixed = clubFixed.Value;
				clubFixed.RefreshData();
				if (!string.IsNullOrEmpty(oldValueFixed) && Array.Exists(clubFixed.Data, findValue => findValue.Data == oldValueFixed))
				{
					clubFixed.Value = oldValueFixed; // restore old value, if it still exists
				}
			}
		}

		private DropDownList<string>.DropDownListData[] GetClubFixedData()
		{
			List<DropDownList<string>.DropDownListData> list = new List<DropDownList<string>.DropDownListData>();

			// any clubs
			if (ClubType != null && ClubType.ClubList != null && ClubType.ClubList.Club != null)
			{
				foreach (SiTimingBase.ClubTypeConfig.Club club in ClubType.ClubList.Club)
				{
					list.Add(new DropDownList<string>.DropDownListData(club.Name));
				}
			}

			return list.ToArray();
		}

		private void ClubFixedRefresh()
		{
			// The cache is refreshed before reconfiguring so that ClubType and the list are read
			// from the new data.
			view.DataTableCacheRefresh();
			ConfigureInternal();
		}

		/// <summary>
		/// Read afresh from the view's cache on every use, so labels, visibility and which control
		/// holds the value follow the latest cache contents.
		/// </summary>
		private SiTimingBase.ClubTypeConfig.ClubTypeConfig ClubType
		{
			get
			{
				if (!active) { return null; } // are we active? if not, no club!
				T cache = view.DataTableCacheGet;
				return cache.CombinedEvent.ClubType;
			}
		}

		private bool UseClubFixed
		{
			get
			{
				// A club list marked for ID lookup only still uses free text, as does a club type
				// with no list.
				return ClubType != null && ClubType.ClubList != null && !ClubType.ClubList.IDLookupOnly;
			}
		}

		/// <summary>
		/// Goes to whichever control UseClubFixed selects at the time of the call, so a value set
		/// before a club type change is not carried over to the other control.
		/// </summary>
		public string Value
		{
			get
			{
				// get the appropriate control's value
				if (UseClubFixed)
				{
					return clubFixed.Value;
				}
				else
				{
					return clubFree.Value;
				}
			}

			set
			{
				// set the appropriate control's value
				if (UseClubFixed)
				{
					clubFixed.Value = value;
				}
				else
				{
					clubFree.Value = value;
				}
			}
		}

		public bool Enabled
		{
			set
			{
				if (UseClubFixed)
				{
					clubFixed.Enabled = value;
				}
				else
				{
					clubFree.Enabled = value;
				}
			}
		}

		/// <summary>
		/// Returns the logic of the club, for saving
		/// </summary>
		public MultipleQuestion[] SaveQuestions
		{
			get
			{
				List<MultipleQuestion> saveQuestions = new List<MultipleQuestion>();

				// club?
				if (ClubType != null && ClubType.ClubRequired == RequiredField.ShouldHave && string.IsNullOrEmpty(Value))
				{
					saveQuestions.Add(new MultipleQuestion(ClubType.Label + " has been left blank. Continue?", true, null, null));
				}

				return saveQuestions.ToArray();
			}
		}
	}
}
