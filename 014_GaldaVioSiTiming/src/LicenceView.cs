/*
 * The licensing screen. RefreshLicences picks one of two modes from the stored licences and the
 * database's active licence. In key-entry mode, the nested LicenceKeyControl is shown and Save is
 * enabled. In selection mode, a dropdown of licences drives the Modify, Renew Online and Set
 * Active buttons and an expiry warning. The same key control class is reused by two child views.
 * AddLicenceView appears in the navigation panel. ModifyLicenceView opens from the Modify button
 * and can delete a licence. Because the view reshows its data on return from a child, the list
 * reloads after add, modify or delete.
 */
using System.Diagnostics;
using System.Drawing;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
	public partial class LicenceView : View<SiTiming, SiTimingDatabase, DataTableCacheGetSingleton>, ISaveView, INoLicenceRequiredView
	{
        /// <summary>
        /// Key-entry fields placed directly in this view; they are visible only in key-entry mode.
        /// </summary>
        private LicenceKeyControl<DataTableCacheGetSingleton> licenceControl;
        private Button saveButtonAtBottom;
		private TextBoxText activeLicence;
        private DropDownList<Licence> licenceSelected;
        private DataLabel warning;
        private Button modify;
        private Button onlineRenew;
        private Button setActive;
        private ModifyLicenceView modifyLicenceView;

        /// <summary>
        /// Only AddLicenceView is put in the navigation panel; ModifyLicenceView is kept in a field
        /// and reached through the Modify button.
        /// </summary>
        public LicenceView(SiTiming application, View parentView) : base(application, parentView, false)
		{
            AddToNavigationPanel(new AddLicenceView(application, this));
		    modifyLicenceView = new ModifyLicenceView(application, this);
		}

        protected override void DelayedBuild()
        {
            licenceControl = new LicenceKeyControl<DataTableCacheGetSingleton>(this, this);
            
            saveButtonAtBottom = new Button(this);
            saveButtonAtBottom.Text = "Save";
            saveButtonAtBottom.SetImage("Save.gif");
            saveButtonAtBottom.ClickDelegate = delegate { SaveFromButton(); };
            
            activeLicence = new TextBoxText(this);
            activeLicence.Label = "Active Licence";
            activeLicence.Enabled = false;
            activeLicence.Required = false;
            // Adds an empty label between the active licence box and the selection list.
            new Label(this);
            licenceSelected = new DropDownList<Licence>(this);
            licenceSelected.Label = "Select Licence";
            // The blank option means no licence starts selected, so Configure keeps the buttons
            // disabled until one is picked.
            licenceSelected.BlankMode = DropDownListBlankMode.AddBlankOption;
            // Each selection change re-runs Configure to update the buttons and the warning.
            licenceSelected.ChangeDelegate = ChangeActiveLicence;
            warning = new DataLabel(this);
            warning.ForeColour = Color.Red;

            LayoutPanel panel = new LayoutPanel(this, true);
            modify = new Button(panel);
            modify.Text = "Modify Licence";
            modify.ClickDelegate = delegate { this.LicenceModify(); };
            onlineRenew = new Button(panel);
            onlineRenew.Text = "Renew Online";
            onlineRenew.ClickDelegate = delegate { LaunchOnlineLicenceRenewal(); };
            setActive = new Button(panel);
            setActive.Text = "Set Active";
            setActive.ClickDelegate = delegate { SetActive(); };
        }
		public override string GetName()
		{
			return "Licensing";
		}

		/// <summary>
		/// True, so returning from the add or modify child runs OpenViewShowData again and reloads
		/// the licences.
		/// </summary>
		protected override bool OpenViewFromChildReshowData => true;

	    protected override void OpenViewShowData()
	    {
	        base.OpenViewShowData();
	        RefreshLicences();
	    }

	    private void RefreshLicences()
	    {
            // This placeholder stays only if no stored licence is flagged Active in the loop
            // below.
            if (Application.Database.ActiveLicence == null)
            {
                activeLicence.Value = "Database not licensed yet";
            }
	        Licence[] licences = Licence.GetAll(Application.Database);
	        // True means key-entry mode, false means selection mode; e.g. 0 licences gives true, 1
	        // active licence gives true, 1 licence with none active gives false, and 3 licences
	        // give false.
	        bool field;
	        field = true;
            if (licences.Length > 1)
	        {
	            field = false;
	        }
	        if (licences.Length == 1 && Application.Database.ActiveLicence == null)
	        {
	            field = false;
	        }
	        // The key control always shows the active licence, or clears when there is none,
	        // before its visibility is set.
	        this.licenceControl.ShowLicence(Application.Database.ActiveLicence);
            this.licenceControl.Visible = field;
            this.licenceControl.Required = field;
            saveButtonAtBottom.Visible = field;
            // One dropdown entry per stored licence; the expiry is appended in brackets when set,
            // and the same text fills the Active Licence box for the active one.
            DropDownList<Licence>.DropDownListData[] data = new DropDownList<Licence>.DropDownListData[licences.Length];
            int index = 0;
            foreach (Licence licence in licences)
            {
                string representation = licence.LicenceDetails.Representation;
                if (licence.LicenceDetails.Expiry != null)
                {
                    representation += " (" + licence.LicenceDetails.Expiry.Value.ToShortString() + ")";
                }
                data[index++] = new DropDownList<Licence>.DropDownListData(representation, licence);
                if (licence.Active)
                {
                    activeLicence.Value = representation;
                }
            }
           
            activeLicence.Visible = !field;
            licenceSelected.Data = data;
            licenceSelected.Visible = !field;
            licenceSelected.Required = !field;
            warning.Visible = !field;
            modify.Visible = !field;
            onlineRenew.Visible = !field;
            setActive.Visible = !field;
            // Applies the button and warning rules to the new list, then has the application
            // refresh its navigation panel and toolbar.
            Configure();
            Application.RefreshNavigationPanelAndToolbar();
        }

	    private void ChangeActiveLicence()
	    {
	        Configure();
	    }

	    private void SaveFromButton()
	    {
	        Application.DoAction(WinAction.Save);
	    }

        /// <summary>
        /// Modify needs a selection. Renew needs the selected licence to be expired or in its
        /// renewal period. Set Active needs a selection other than the active licence. The warning
        /// shows expired first, then renewal period, and is otherwise cleared.
        /// </summary>
        private void Configure()
        {
            modify.Enabled = licenceSelected.ValueSelected;
            onlineRenew.Enabled = licenceSelected.ValueSelected && (licenceSelected.Value.LicenceDetails.InRenewalPeriod || licenceSelected.Value.LicenceDetails.Expired);
            setActive.Enabled = licenceSelected.ValueSelected && licenceSelected.Value != Application.Database.ActiveLicence;
            if (!licenceSelected.ValueSelected)
            {
                warning.Clear();
                return;
            }
            if (licenceSelected.Value.LicenceDetails.Expired)
            {
                warning.Text = "Your licence has expired!";
                return;
            }
            if (licenceSelected.Value.LicenceDetails.InRenewalPeriod)
            {
                // This relies on Expiry having a value whenever InRenewalPeriod is true.
                warning.Text = "Your licence expires on " + licenceSelected.Value.LicenceDetails.Expiry.Value.ToShortString();
                return;
            }
            warning.Clear();
        }

	    /// <summary>
	    /// The callback given to the key control's Save; it reloads the list before confirming.
	    /// </summary>
	    private void AfterSaveLicence()
	    {
	        this.RefreshLicences();
	        Application.ShowMessage("Active licence updated.");
        }

	    private void LicenceModify()
	    {
            // The selected licence goes into DataTableCacheSetLicence before the modify view
            // opens, because that view shows DataTableCacheGet.Licence.
            new DataTableCacheSetLicence(this, licenceSelected.Value);
	        Application.OpenView(modifyLicenceView);
	    }

	    private void LaunchOnlineLicenceRenewal()
	    {
            // Null except in a development version, where the GaldavioBaseUrlOverride ini setting
            // is passed in to build the renewal URL.
            string url = null;
            if (Application.IsDevelopmentVersion)
	        {
                url = Application.GetIniSetting("GaldavioBaseUrlOverride");
            }
            // Process.Start hands the renewal URL to the system, which opens it outside the
            // application.
            Process.Start(licenceSelected.Value.LicenceDetails.OnlineLicenceRenewalUrl(url));
        }

        /// <summary>
        /// Save is available only in key-entry mode, when the key control is visible.
        /// </summary>
        public override bool SaveEnabled
		{
			get
			{
                return licenceControl.Visible;
			}
		}

		public void Save()
		{
		    // Saves into the current active licence, which is null when none is set, and then
		    // calls AfterSaveLicence.
		    licenceControl.Save(Application.Database.ActiveLicence, AfterSaveLicence);
		}

	    /// <summary>
	    /// Makes the selected licence active within the caller's transaction.
	    /// </summary>
	    private void SetSelectedLicenceActive(DataTransaction transaction)
	    {
	        Application.Database.SetActiveLicence(transaction, licenceSelected.Value);
	    }

        private partial class LicenceKeyControl<T> where T : DataTableCacheGetSingleton
        {
            private View<SiTiming, SiTimingDatabase, T> view;
            private TextBoxText name;
            private TextBoxText licenceKey;
            private TextBoxDate expires;
            private TextBoxText products;
            /// <summary>
            /// Tracks the last value set through Visible, since the getter cannot read it back from
            /// the four fields.
            /// </summary>
            private bool visible = true;

            public LicenceKeyControl(View<SiTiming, SiTimingDatabase, T> view, LayoutBase layoutBase)
            {
                this.view = view;
                name = new TextBoxText(layoutBase);
                name.Label = "Licensed Club/Organisation Name";
                licenceKey = new TextBoxText(layoutBase);
                licenceKey.Label = "Licence Key";
                licenceKey.Length = 39;
                expires = new TextBoxDate(layoutBase);
                expires.Label = "Expires";
                expires.Enabled = false;
                expires.Required = false;
                products = new TextBoxText(layoutBase);
                products.Label = "Products";
                products.Enabled = false;
                products.Required = false;
            }

            /// <summary>
            /// A null licence clears every field and hides expires and products; those two are
            /// read-only and only shown for an existing licence.
            /// </summary>
            public void ShowLicence(Licence licence)
            {
                if (licence != null)
                {
                    name.Value = licence.LicenceDetails.Club;
                    licenceKey.Value = licence.LicenceDetails.Key;
                    expires.Value = licence.LicenceDetails.Expiry;
                    products.Value = licence.LicenceDetails.ProductDetail;

                }
                else
                {
                    name.Clear();
                    licenceKey.Clear();
                    expires.Clear();
                    products.Clear();
                    expires.Visible = false;
                    products.Visible = false;
                }
            }

            public bool Visible
            {
                get { return visible; }
                // Applies the same visibility to all four fields; this runs after ShowLicence in
                // RefreshLicences, so it decides their final visibility there.
                set
                {
                    visible = value;
                    name.Visible = value;
                    licenceKey.Visible = value;
                    expires.Visible = value;
                    products.Visible = value;
                }
            }

            public bool Required
            {
                // Only name and key are made required, because expires and products are read-only.
                set
                {
                    name.Required = value;
                    licenceKey.Required = value;
                }
            }
        }

	    private partial class AddLicenceView : View<SiTiming, SiTimingDatabase, DataTableCacheGetSingleton>, ISaveView, INoLicenceRequiredView
	    {
	        /// <summary>
	        /// Key control for entering a new licence in the Add Licence Key child view.
	        /// </summary>
	        private LicenceKeyControl<DataTableCacheGetSingleton> licenceControl;

	        public AddLicenceView(SiTiming application, View parentView) : base(application, parentView, false)
	        {
	        }

	        protected override void DelayedBuild()
	        {
	            licenceControl = new LicenceKeyControl<DataTableCacheGetSingleton>(this, this);
	        }

	        public override string GetName()
	        {
	            return "Add Licence Key";
	        }

	        protected override void OpenViewShowData()
	        {
	            base.OpenViewShowData();
	            // Passing null starts the form with empty fields for a new key.
	            licenceControl.ShowLicence(null);
	        }
	    }

	    private partial class ModifyLicenceView : View<SiTiming, SiTimingDatabase, DataTableCacheGetLicence>, ISaveView, IDeleteView, INoLicenceRequiredView
	    {
	        private LicenceKeyControl<DataTableCacheGetLicence> licenceControl;

	        public ModifyLicenceView(SiTiming application, View parentView)
	            : base(application, parentView, false)
	        {
	        }

	        protected override void DelayedBuild()
	        {
	            licenceControl = new LicenceKeyControl<DataTableCacheGetLicence>(this, this);
	        }

	        public override string GetName()
	        {
	            return "Modify Licence Key";
	        }

	        protected override void OpenViewShowData()
	        {
	            base.OpenViewShowData();
	            // Loads the licence that LicenceView placed in the cache before opening this view.
	            licenceControl.ShowLicence(DataTableCacheGet.Licence);
	        }

	        /// <summary>
	        /// Deletes the cached licence. If it was the active one, the active licence is cleared
	        /// in the same transaction, so the database is never left pointing at a deleted
	        /// licence.
	        /// </summary>
	        private void Delete(DataTransaction transaction)
	        {
	            Licence licence = DataTableCacheGet.Licence;
	            licence.Delete(transaction, false);
	            if (Application.Database.ActiveLicence == licence)
	            {
	                Application.Database.SetActiveLicence(transaction, null);
	            }
	        }

	        /// <summary>
	        /// Tells the cache the licence is gone and closes the view, which returns to
	        /// LicenceView and makes it reload.
	        /// </summary>
	        private void AfterDelete()
	        {
	            DataTableCacheGet.LicenceDeleted();
	            Application.CloseView();
	        }
	    }
	}
}
