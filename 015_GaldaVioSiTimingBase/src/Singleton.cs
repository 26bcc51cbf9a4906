/*
 * One-row table holding settings for the whole database: the date and result of the last
 * new-version check, the database id and optional custom membership types for the card archive.
 * The row always uses the fixed SingletonId. AfterTableCreation saves a default row, GetSingleton
 * reads it back and DeleteValidate refuses deletion. The custom membership types are stored as XML
 * added by patch 371, and CardArchiveMembershipTypesAll combines them with the standard types.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Constants;
using GaldaVio.Data;

namespace GaldaVio.SiTimingBase
{
	public class Singleton : DataTable<SiTimingDatabase>
	{
		private static readonly Guid SingletonId = new Guid( "C9ADA819-B459-40DC-B833-E80988DA01A2" );

		private const int NewVersionCheckEveryDays = 7;

		private DataFieldDate lastCheck;
		private DataFieldStringNullable latestVersion;
		private DataFieldGuid databaseId;

        private DataFieldXml<MembershipTypeConfig.MembershipTypeConfigs> cardArchiveMembershipTypes;

		public static Singleton GetSingleton( SiTimingDatabase database )
		{
			DataTable.SqlBuilder builder = new DataTable.SqlBuilder();
			Singleton instance = new Singleton( database );
			builder.AddSimpleSelect( instance );
			// This selects the table and takes the first row, so it relies on the row created in
			// AfterTableCreation existing.
			return GetDataSet<Singleton>( database, builder, delegate { return new Singleton( database ); }, null, null )[ 0 ];
		}
       
		public Singleton( SiTimingDatabase database )
			: base( database, "Singleton", SingletonId )
		{
			// The default last-check date lies far in the past, so a new row reports a version
			// check as both due and overdue.
			this.lastCheck = new DataFieldDate( this, "LastCheck", new Date( 2000, 1, 1 ), false );
			this.latestVersion = new DataFieldStringNullable( this, "LatestVersion", 20, false );
			this.databaseId = new DataFieldGuid( this, "DatabaseId", true );
            this.cardArchiveMembershipTypes = new DataFieldXml<MembershipTypeConfig.MembershipTypeConfigs>(this, "CardArchiveMembershipTypes", "MembershipTypeConfig.xsd", null, null);
            // This marks the XML field as introduced by patch 371, matching the patch registered
            // in GetPatches.
            this.cardArchiveMembershipTypes.PatchNumberCreated = 371;
		}

		protected override DataTable ParentObject
		{
			get { return null; }
		}

		public override DataTable.DataCollection[] Collections
		{
			get { return null; }
		}

		public override string RecordRepresentation
		{
			get { return null; }
		}

		public Date LastCheck
		{
			get { return this.lastCheck.Value; }
		}

		public Version LatestVersion
		{
			get
			{
				// An empty or null stored string means no known version; otherwise Version.Parse
				// throws on a malformed string.
				if( String.IsNullOrEmpty( this.latestVersion.Value ) )
				{
					return null;
				}
				return Version.Parse( this.latestVersion.Value );
			}
		}

		public void NewVersion( DataTransaction transaction, Version version )
		{
			if( version == null )
			{
				this.latestVersion.Value = null;
			}
			else
			{
				this.latestVersion.Value = version.ToString();
			}
			// The check date is stamped even when version is null, so recording no version still
			// resets the due and overdue clock.
			this.lastCheck.Value = Date.Today;
            base.Save(transaction, false, false);
		}

        public bool NewVersionCheckDue
        {
            // A check is due after 7 days and overdue after 14; for example, a last check on day 0
            // is due from day 8, because the comparison is strict.
            get { return LastCheck.AddDays( NewVersionCheckEveryDays ) < Date.Today; }
        }

        public bool NewVersionCheckOverdue
        {
            get { return LastCheck.AddDays( NewVersionCheckEveryDays * 2 ) < Date.Today; }
        }

		public Guid DatabaseId
		{
			get { return this.databaseId.Value; }
		}

        public MembershipTypeConfig.MembershipTypeConfig[] CardArchiveMembershipTypesCustom
        {
            get
            {
                if (cardArchiveMembershipTypes.Value == null)
                {
                    return new MembershipTypeConfig.MembershipTypeConfig[] { };
                }
                return cardArchiveMembershipTypes.Value.MembershipTypeConfig;
            }
            set
            {
                // Null or empty arrays are stored as a null XML value, which the getter turns back
                // into an empty array, so an empty set round-trips as empty.
                if (value == null || value.Length == 0)
                {
                    cardArchiveMembershipTypes.Value = null;
                    return;
                }
                cardArchiveMembershipTypes.Value = new MembershipTypeConfig.MembershipTypeConfigs();
                cardArchiveMembershipTypes.Value.MembershipTypeConfig = value;        
            }
        }

        public MembershipTypeConfig.MembershipTypeConfig[] CardArchiveMembershipTypesAll
        {
            get
            {
                List<MembershipTypeConfig.MembershipTypeConfig> all = new List<MembershipTypeConfig.MembershipTypeConfig>();

                // The standard types come first, one per enum value in Enum.GetValues order,
                // followed by the custom ones.
                foreach (MembershipTypeHelper.Standard t in Enum.GetValues(typeof(MembershipTypeHelper.Standard)))
                {
                    all.Add(MembershipTypeHelper.GetStandardType(t));
                }

                all.AddRange(CardArchiveMembershipTypesCustom);

                return all.ToArray();
            }
        }

		protected override void DeleteValidate()
		{
			throw new ApplicationException( "Cannot delete singleton." );
		}

		protected override void AfterTableCreation( DataTransaction transaction )
		{
			base.AfterTableCreation( transaction );
			new Singleton( Database ).Save( transaction, false, false );
		}

        protected override Database.Patch[] GetPatches()
        {
            return new List<Database.Patch>(base.GetPatches()) {
                CreatePatch(371, this.cardArchiveMembershipTypes.CreateField )
            }.ToArray();
        }
    }
}
