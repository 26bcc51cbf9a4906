using System;
using System.Collections.Generic;

using GaldaVio.Base;
using GaldaVio.Data;

namespace GaldaVio.SiTimingBase
{
	public class SiCardDownload : SiCardXrefBase
	{
		private Download download = null;
		private DataFieldGuid downloadId = null;
		private DataIndex index1;
		private DataIndex index2;

		public static SiCard SiCardShouldBe(Download download)
		{
			// Returns the card use a download should be paired with, or null when none fits.
			SiCard[] possibleSiCards = EntryEvent.GetCardUses(download.Event, download.CardNumber);
			if (possibleSiCards.Length == 0)
				return null;
			else if (!download.Event.AllowCardReuse)
			{
				// Not checking this downloads status as it might be already loaded, and not yet saved to datebase
				if (download.Event.NumberDownloads == NumberDownloads.Multiple || possibleSiCards[0].NumberDownloads == 0)
					return possibleSiCards[0];
				else
					return null;
			}
			else
				return SiCardShouldBe(possibleSiCards);
		}

		/// <summary>
		/// Loads every download pairing stored for this card. The rows come back through the loaded
		/// records rather than a return value, and a card not yet saved has none to load.
		/// </summary>
		internal static void GetForSiCard(SiCard siCard)
		{
			if (!siCard.IsNewRecord)
			{
				SqlBuilder sql = new SqlBuilder();

				SiCardDownload proto = new SiCardDownload(siCard);
				sql.AddSimpleSelect(proto);

				sql.Append(" WHERE ");
				sql.AddWhereEquals(proto.siCardId, siCard.ID);

				GetDataSet<SiCardDownload>(siCard.Database, sql, delegate () { return new SiCardDownload(siCard); }, null, null);
			}
			return;
		}

		/// <summary>
		/// Returns the stored pairing for this download, or null. Only the first row is used; the
		/// unique index on DownloadID allows at most one.
		/// </summary>
		public static SiCardDownload GetForDownload(Download download)
		{
			SqlBuilder sql = new SqlBuilder();

			SiCardDownload proto = new SiCardDownload(download);
			sql.AddSimpleSelect(proto);

			sql.Append(" WHERE ");
			sql.AddWhereEquals(proto.downloadId, download.ID);

			SiCardDownload[] siCardDownloads = GetDataSet<SiCardDownload>(download.Database, sql, delegate () { return new SiCardDownload(download); }, null, null);
			if (siCardDownloads.Length > 0)
				return siCardDownloads[0];
			else
				return null;
		}

		// We need public constructor as we cannot know a priori whether the
		// Download or SiCard entity was first created
		public SiCardDownload(SiCard siCard, Download download) : this(download.Event)
		{
			this.siCard = siCard;
			this.siCardId.Value = siCard.ID;
			this.download = download;
			this.downloadId.Value = download.ID;

			// Registers the pairing on the card straight away, so the card sees it before anything
			// is saved.
			siCard.AddDownload(this);
		}

		// Used in code to reload from a parent entity
		internal SiCardDownload(SiCard siCard) : this(siCard.EntryEvent.Event)
		{
			this.siCard = siCard;
			this.siCardId.Value = siCard.ID;
		}

		private SiCardDownload(Download download) : this(download.Event)
		{
			this.download = download;
			this.downloadId.Value = download.ID;
		}

		// This is an offline constructor only and should not pay attention to
		// what the live setting is. This allows us to generate a stable Prototype
		// instance from which to construct Datafield lookup references
		private SiCardDownload(Event eventObj) : base(eventObj.Database, "SiCardDownload")
		{
			siCardId = new DataFieldGuid(this, "SiCardID", new SiCard(new EntryEvent(eventObj)));
			downloadId = new DataFieldGuid(this, "DownloadID", new Download(eventObj));

			// The record's own ID is appended to both indexes, so they stay unique while a card
			// use holds several downloads.
			index1 = new DataIndex(this, 1, true, siCardId);
			index2 = new DataIndex(this, 2, true, downloadId);
		}

		internal class SiCardDownloadPrototype
		{
			private SiCardDownload proto;

			public SiCardDownloadPrototype(Download download)
			{
				proto = new SiCardDownload(download);
			}

			public SiCardDownload Prototype { get { return proto; } }
			public DataField Id { get { return proto.IDField; } }
			public DataFieldGuid SiCardId { get { return proto.siCardId; } }
			public DataFieldGuid DownloadId { get { return proto.downloadId; } }
		}

		public override string RecordRepresentation
		{
			get { return DownloadDataHelper.ToString(this.Download); }
		}

		public Download Download
		{
			get { return this.download; }
		}

		/// <summary>
		/// Fills in whichever side was not supplied by the constructor that loaded the record.
		/// </summary>
		protected override void AfterLoadRecord()
		{
			base.AfterLoadRecord();

			if (this.download == null)
			{
				this.download = Download.GetByIdFast(this.siCard.EntryEvent.Event, this.downloadId.Value);
				// While restoring, a pairing whose download cannot be found is not added to the
				// card; SaveValidate then rejects it as an inconsistent backup.
				if (!this.IsRestoring || this.download != null)
					this.SiCard.AddDownload(this);
			}
			if (this.siCard == null)
			{
				this.siCard = EntryEvent.GetSiCardById(this.download.Event, this.siCardId.Value);
				this.siCard.DownloadLoadedFrom = this;
			}
		}

		protected override void SaveValidate()
		{
			base.SaveValidate();
			// This check must come before the card number comparison, which would otherwise fail
			// on a null download.
			if (this.IsRestoring && this.download == null)
				throw new InvalidOperationException("Download missing, inconsistent backup set.");
			if (this.download.CardNumber != this.siCard.CardNumber)
				throw new InvalidOperationException("Download and SiCard number must match!");

			SiCardDownload dbOtherPairing = SiCardDownload.GetForDownload(this.download);
			if (dbOtherPairing != null && dbOtherPairing != this)
				throw new InvalidOperationException("Download already assigned.");

			// In one-download events, a download whose status is not Ok is rejected when the card
			// already holds another pairing.
			if (this.download.Event.NumberDownloads == NumberDownloads.One && this.download.DownloadStatus != PunchDataStatus.Ok)
				foreach(SiCardDownload scd in SiCard.Downloads(false))
					if (scd != this)
						throw new ApplicationException("SI-Card " + this.download.CardNumber.ToString() + " already has a download.");
		}

		protected override void RemoveFromCollections()
		{
			base.RemoveFromCollections();
			this.SiCard.RemoveDownload(this);
			// Do not remove from Download list as we do not want to deal with reassigned downloads remaining in a pairing
		}

		protected override void ActionRecalculations(DataTransaction transaction, ActionRecalculationsType type)
		{
			base.ActionRecalculations(transaction, type);

			// Saving the card recalculates it against the changed pairing; skipped while its entry
			// event is being restored.
			if (!this.SiCard.EntryEvent.IsRestoring)
				this.SiCard.Save(transaction, false, false);
		}

		protected override Database.Patch[] GetPatches()
		{
			List<Database.Patch> patches = new List<Database.Patch>(base.GetPatches());
			// Patch 221 creates the table and 222 copies over the links the Download table already
			// held in its SiCardID column; the copy needs the table to exist, so the order
			// matters.
			patches.Add(CreatePatch(221, CreateTable));
			patches.Add(CreatePatch(222, InsertFromDownloadTableSQL));
			return patches.ToArray();
		}

		private string InsertFromDownloadTableSQL()
		{
			List<string> fields = new List<string>();
			fields.Add(this.IDField.Name);
			fields.Add(this.siCardId.Name);
			fields.Add(this.downloadId.Name);
			return "INSERT INTO " + this.TableName + " (" + String.Join(", ", fields.ToArray()) + ") " +
				"SELECT NewID(), SiCardID, ID FROM Download WHERE SiCardID IS NOT NULL";
		}
	}
}
