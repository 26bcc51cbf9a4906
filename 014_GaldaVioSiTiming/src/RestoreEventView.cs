/*
 * Adds event-specific choices to a generic restore screen: an optional event GUID, whether to
 * insert a copy, and how much of the event to restore. GetCollections turns the ticked boxes into
 * a restore extent, and licence checks decide whether replication data and the web-service
 * download source are offered. The GUID, club and key go into the download parameters, and
 * FindRecordTopLevel adds the chosen restore type's check on top of the base one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.WinBase;
using GaldaVio.Data;
using System.Collections.Specialized;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
	public class RestoreEventView : RestoreView<SiTiming, SiTimingDatabase, DataTableCacheGetSingleton>
	{
		private TextBoxText combinedEventId;

		private DropDownList<DeleteHelper.RestoreType> restoreType;

		private CheckBox skeleton;
		private CheckBox wholeEvent;
		private CheckBox includeReplicationRecords;

		public RestoreEventView(SiTiming application, View parentView, AfterRestoreDelegate afterRestore)
			: base(application, parentView, afterRestore)
		{
		}

		protected override DataTable.DataCollection[] GetCollections()
		{
			CombinedEvent.RestoreType collectionExtentToRestore;

			// Chooses the widest extent allowed: replication records count only under a
			// CombinedEvents licence; otherwise a ticked whole-event box gives WholeEvent, and
			// anything else falls back to Skeleton.
			if (CanIncludeReplicationRecords() && includeReplicationRecords.Value)
				collectionExtentToRestore = CombinedEvent.RestoreType.FullIncludeReplicationRecords;
			else if (wholeEvent.Value)
				collectionExtentToRestore = CombinedEvent.RestoreType.WholeEvent;
			else
				collectionExtentToRestore = CombinedEvent.RestoreType.Skeleton;

			return Application.Database.GetCollections(collectionExtentToRestore);
		}

		protected override void CreateExtraReadControls()
		{
			base.CreateExtraReadControls();

			combinedEventId = new TextBoxText(this);
			combinedEventId.Label = "Event ID";

			restoreType = new DropDownList<DeleteHelper.RestoreType>(this);
			restoreType.Label = "Restore Type";
			// Changing the restore type or the whole-event box calls Configure to refresh the
			// controls.
			restoreType.ChangeDelegate = ChangeRestoreType;
			restoreType.BlankMode = DropDownListBlankMode.PickFirstOnClear;
			// The list holds every RestoreType value.
			restoreType.SetDataDirect(((DeleteHelper.RestoreType[])Enum.GetValues(typeof(DeleteHelper.RestoreType))));

			new Label(this).Text = "Restore Items:";

			skeleton = new CheckBox(this);
			skeleton.Text = "Event details and course information";

			wholeEvent = new CheckBox(this);
			wholeEvent.Text = "Entries, downloads, punches and telemetry information";
			wholeEvent.ChangeDelegate = ChangeWholeEvent;

			includeReplicationRecords = new CheckBox(this);
			includeReplicationRecords.Text = "Replication data";
		}

		private void ChangeRestoreType()
		{
			Configure();
		}

		private void ChangeWholeEvent()
		{
			Configure();
		}

		protected override bool ExtraValidation()
		{
			bool ok = base.ExtraValidation();

			Guid g;
			// An empty ID passes; any other text must parse as a GUID.
			if (!string.IsNullOrEmpty(combinedEventId.Value) && !Guid.TryParse(combinedEventId.Value, out g))
			{
				combinedEventId.ValidationError = "Please enter a valid GUID.";
				ok = false;
			}

			return ok;
		}

		protected override RestoreSource[] AllowedSources()
		{
			if (Application.Database.ActiveLicence.LicenceDetails.LicensedProduct(Base.LicenceDetails.Products.Licence))
			{
				// The web-service download source is added to the base sources only under a
				// Licence licence.
				return new List<RestoreSource>(base.AllowedSources()) { 
					RestoreSource.WebServiceDownload
				}.ToArray();
			}

			return base.AllowedSources();
		}

		private bool CanIncludeReplicationRecords()
		{
			return Application.Database.ActiveLicence.LicenceDetails.LicensedProduct(Base.LicenceDetails.Products.CombinedEvents);
		}

		protected override string DefaultServiceURL
		{
			get
			{
				return "https://live.events.example/home/combinedevent/backupdownload.service";
			}
		}

		protected override NameValueCollection GetWebServiceParameters()
		{
			NameValueCollection nvc = base.GetWebServiceParameters();

			// Sends the licence's club and key with the event ID, which may be empty.
			nvc.Add("club", Application.Database.ActiveLicence.LicenceDetails.Club);
			nvc.Add("key", Application.Database.ActiveLicence.LicenceDetails.Key);
			nvc.Add("combinedeventid", combinedEventId.Value);

			return nvc;
		}

		protected override bool InsertCopy
		{
			get
			{
				// Only the Insert restore type restores as a new copy.
				return restoreType.Value == DeleteHelper.RestoreType.Insert;
			}
		}

		protected override bool FindRecordTopLevel(DataTable existingRecord, Database.TransactionFailDelegate transactionFail)
		{
			bool ok = base.FindRecordTopLevel(existingRecord, transactionFail);

			// With &= the DeleteHelper check runs even when the base check already failed, and the
			// result is false if either fails.
			ok &= DeleteHelper.RestoreFindRecordTopLevel(Application, existingRecord, transactionFail, restoreType.Value);

			return ok;
		}
	}
}
