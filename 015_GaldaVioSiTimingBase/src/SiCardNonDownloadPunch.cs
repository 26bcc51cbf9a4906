/*
 * Links a non-download punch to the SI-Card use it belongs to, stored as a cross-reference row
 * with one GUID column for each side. SiCardShouldBe picks the card use for a punch, and
 * GetForSiCard and GetForNonDownloadPunch load existing links by either key, using a throwaway
 * prototype only to supply column names for the SQL. After a row loads, AfterLoadRecord fills in
 * whichever side is missing and registers the link with the card. SaveValidate checks that card
 * numbers match and that the punch has no other link, and ActionRecalculations re-saves the card
 * unless it is being restored. Two schema patches create the table and then fill it from the punch
 * table's SiCardID column.
 */
using System;
using System.Collections.Generic;

using GaldaVio.Base;
using GaldaVio.Data;

namespace GaldaVio.SiTimingBase
{
	public class SiCardNonDownloadPunch : SiCardXrefBase
	{
		private NonDownloadPunch nonDownloadPunch = null;
		private DataFieldGuid nonDownloadPunchId = null;
		private DataIndex index1;
		private DataIndex index2;

		/// <summary>
		/// Returns null for card number 0 or when the number has no card uses. Without card reuse,
		/// the first use from GetCardUses is taken. With reuse, the punch time is matched against
		/// downloaded uses before falling back to the shared base rule.
		/// </summary>
		public static SiCard SiCardShouldBe(NonDownloadPunch nonDownloadPunch)
		{
			// Ignore timing point only/traininig punches which have no SiCard
			if (nonDownloadPunch.CardNumber == 0)
				return null;
			SiCard[] possibleSiCards = EntryEvent.GetCardUses(nonDownloadPunch.Event, nonDownloadPunch.CardNumber);
			if (possibleSiCards.Length == 0)
				return null;
			else if (!nonDownloadPunch.Event.AllowCardReuse)
				// Not checking this downloads status as it might be already loaded, and not yet saved to datebase
				return possibleSiCards[0];
			else
			{
				// The time may still be null, and then only the base rule applies.
				TimeSpan? punchTOD = nonDownloadPunch.CalculatedTimeOfDayApproxIfNull;
				if (punchTOD != null)
				{
					SiCard preciseStart = null;
					// Keeps the downloaded use with the earliest last download that, plus the
					// grace period, is still later than the punch. For example, with uses last
					// downloaded at 10:00 and 11:00, a punch at 10:30 and a grace period under 30
					// minutes, only 11:00 qualifies.
					foreach(SiCard siCard in possibleSiCards)
						if (siCard.NumberDownloads > 0 && siCard.LastDownload != null
							&& (((TimeSpan)siCard.LastDownload) + PunchDataHelper.SafetyGracePeriod) > punchTOD
							&& (preciseStart == null || ((TimeSpan)siCard.LastDownload) < preciseStart.LastDownload))
							preciseStart = siCard;
					if (preciseStart != null)
						return preciseStart;
				}
				// Reached when there is no punch time or no downloaded use qualifies. The base
				// rule only considers uses without downloads.
				return SiCardShouldBe(possibleSiCards);
			}
		}

		/// <summary>
		/// Returns nothing because each loaded record attaches itself to the card through AddPunch
		/// in AfterLoadRecord. A new card has no stored rows, so the query is skipped.
		/// </summary>
		internal static void GetForSiCard(SiCard siCard)
		{
			if (!siCard.IsNewRecord)
			{
				SqlBuilder sql = new SqlBuilder();

				// The factory delegate builds one record per result row, each bound to this same
				// card object.
				SiCardNonDownloadPunch proto = new SiCardNonDownloadPunch(siCard);
				sql.AddSimpleSelect(proto);

				sql.Append(" WHERE ");
				sql.AddWhereEquals(proto.siCardId, siCard.ID);

				GetDataSet<SiCardNonDownloadPunch>(siCard.Database, sql, delegate () { return new SiCardNonDownloadPunch(siCard); }, null, null);
			}
			return;
		}

		/// <summary>
		/// Returns the first stored link for this punch, or null. SaveValidate uses it to catch a
		/// punch that is already linked elsewhere.
		/// </summary>
		public static SiCardNonDownloadPunch GetForNonDownloadPunch(NonDownloadPunch nonDownloadPunch)
		{
			SqlBuilder sql = new SqlBuilder();

			SiCardNonDownloadPunch proto = new SiCardNonDownloadPunch(nonDownloadPunch);
			sql.AddSimpleSelect(proto);

			sql.Append(" WHERE ");
			sql.AddWhereEquals(proto.nonDownloadPunchId, nonDownloadPunch.ID);

			SiCardNonDownloadPunch[] SiCardNonDownloadPunchs = GetDataSet<SiCardNonDownloadPunch>(nonDownloadPunch.Database, sql, delegate () { return new SiCardNonDownloadPunch(nonDownloadPunch); }, null, null);
			if (SiCardNonDownloadPunchs.Length > 0)
				return SiCardNonDownloadPunchs[0];
			else
				return null;
		}

		// We need public constructor as we cannot know a priori whether the
		// NonDownloadPunch or SiCard entity was first created
		public SiCardNonDownloadPunch(SiCard siCard, NonDownloadPunch nonDownloadPunch) : this(nonDownloadPunch.Event)
		{
			this.siCard = siCard;
			this.siCardId.Value = siCard.ID;
			this.nonDownloadPunch = nonDownloadPunch;
			this.nonDownloadPunchId.Value = nonDownloadPunch.ID;

			// Registers the link at once, because AfterLoadRecord only registers links that come
			// from loading.
			siCard.AddPunch(this);
		}

		// Used in code to reload from a parent entity
		internal SiCardNonDownloadPunch(SiCard siCard) : this(siCard.EntryEvent.Event)
		{
			this.siCard = siCard;
			this.siCardId.Value = siCard.ID;
		}

		/// <summary>
		/// Leaves the card side null, so AfterLoadRecord looks the card up by its stored ID.
		/// </summary>
		private SiCardNonDownloadPunch(NonDownloadPunch nonDownloadPunch) : this(nonDownloadPunch.Event)
		{
			this.nonDownloadPunch = nonDownloadPunch;
			this.nonDownloadPunchId.Value = nonDownloadPunch.ID;
		}

		// This is an offline constructor only and should not pay attention to
		// what the live setting is. This allows us to generate a stable Prototype
		// instance from which to construct Datafield lookup references
		private SiCardNonDownloadPunch(Event eventObj) : base(eventObj.Database, "SiCardNonDownloadPunch")
		{
			siCardId = new DataFieldGuid(this, "SiCardID", new SiCard(new EntryEvent(eventObj)));
			nonDownloadPunchId = new DataFieldGuid(this, "NonDownloadPunchID", new NonDownloadPunch(eventObj));

			// The record's own ID is appended to both indexes, so they stay unique while a card
			// use holds many punches.
			index1 = new DataIndex(this, 1, true, siCardId);
			index2 = new DataIndex(this, 2, true, nonDownloadPunchId);
		}

		/// <summary>
		/// Gives code outside this class access to the prototype's field objects, so it can query
		/// this table without reaching private members.
		/// </summary>
		internal class SiCardNonDownloadPunchPrototype
		{
			private SiCardNonDownloadPunch proto;

			public SiCardNonDownloadPunchPrototype(NonDownloadPunch nonDownloadPunch)
			{
				proto = new SiCardNonDownloadPunch(nonDownloadPunch);
			}

			public SiCardNonDownloadPunch Prototype { get { return proto; } }
			public DataField Id { get { return proto.IDField; } }
			public DataFieldGuid SiCardId { get { return proto.siCardId; } }
			public DataFieldGuid NonDownloadPunchId { get { return proto.nonDownloadPunchId; } }
		}

		public override string RecordRepresentation
		{
			get { return PunchDataHelper.ToString(this.NonDownloadPunch); }
		}

		public NonDownloadPunch NonDownloadPunch
		{
			get { return this.nonDownloadPunch; }
		}

		/// <summary>
		/// The null side shows which constructor created the record: loading by card leaves the
		/// punch null, and loading by punch leaves the card null.
		/// </summary>
		protected override void AfterLoadRecord()
		{
			base.AfterLoadRecord();

			if (this.nonDownloadPunch == null)
			{
				this.nonDownloadPunch = NonDownloadPunch.GetById(this.SiCard.EntryEvent.Event, this.nonDownloadPunchId.Value);
				// During a restore, a punch that cannot be found is not registered with the card,
				// and SaveValidate then rejects the record as an inconsistent backup.
				if (!this.IsRestoring || this.nonDownloadPunch != null)
					this.SiCard.AddPunch(this);
			}
			if (this.siCard == null)
			{
				this.siCard = EntryEvent.GetSiCardById(this.nonDownloadPunch.Event, this.siCardId.Value);
				// Records on the card which link it was reached through.
				this.siCard.PunchLoadedFrom = this;
			}
		}

		protected override void SaveValidate()
		{
			base.SaveValidate();
			if (this.IsRestoring && this.nonDownloadPunch == null)
				throw new InvalidOperationException("Non-Download Punch missing, inconsistent backup set.");
			if (this.nonDownloadPunch.CardNumber != this.siCard.CardNumber)
				throw new InvalidOperationException("Non-Download Punch and SiCard number must match!");

			// This is a database query, so it also sees links saved by other record objects.
			SiCardNonDownloadPunch dbOtherPairing = SiCardNonDownloadPunch.GetForNonDownloadPunch(this.nonDownloadPunch);
			if (dbOtherPairing != null && dbOtherPairing != this)
				throw new InvalidOperationException("Non-Download Punch already assigned.");
		}

		/// <summary>
		/// The card is the only list this record is removed from.
		/// </summary>
		protected override void RemoveFromCollections()
		{
			base.RemoveFromCollections();
			this.SiCard.RemovePunch(this);
			// Do not remove from NonDownloadPunch list as we do not want to deal with reassigned NonDownloadPunchs remaining in a pairing
		}

		/// <summary>
		/// Passes the open transaction and this link to the event's retired-field conversion.
		/// </summary>
		protected override void ConvertOldFieldsPostSave(DataTransaction transaction)
		{
			base.ConvertOldFieldsPostSave(transaction);
			this.NonDownloadPunch.Event.RetiredFields.MoveMiniMassStartTimeToManualIfNeeded(transaction, this);
		}

		protected override void ActionRecalculations(DataTransaction transaction, ActionRecalculationsType type)
		{
			base.ActionRecalculations(transaction, type);

			// While the card's entry event is restoring, the card is not re-saved from here.
			if (!this.SiCard.EntryEvent.IsRestoring)
				this.SiCard.Save(transaction, false, false);
		}

		/// <summary>
		/// Patch 225 must come before 226, because the insert needs the table to exist.
		/// </summary>
		protected override Database.Patch[] GetPatches()
		{
			List<Database.Patch> patches = new List<Database.Patch>(base.GetPatches());
			patches.Add(CreatePatch(225, CreateTable));
			patches.Add(CreatePatch(226, InsertFromNonDownloadPunchTableSQL));
			return patches.ToArray();
		}

		/// <summary>
		/// Each punch row with a non-null SiCardID becomes one link. NewID() supplies the link's
		/// own ID, and the punch's ID fills NonDownloadPunchID, in the same column order as the
		/// field list.
		/// </summary>
		private string InsertFromNonDownloadPunchTableSQL()
		{
			List<string> fields = new List<string>();
			fields.Add(this.IDField.Name);
			fields.Add(this.siCardId.Name);
			fields.Add(this.nonDownloadPunchId.Name);
			return "INSERT INTO " + this.TableName + " (" + String.Join(", ", fields.ToArray()) + ") " +
				"SELECT NewID(), SiCardID, ID FROM NonDownloadPunch WHERE SiCardID IS NOT NULL";
		}
	}
}
