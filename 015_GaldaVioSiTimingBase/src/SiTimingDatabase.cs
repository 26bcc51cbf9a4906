/*
 * Database subclass for the timing data. It lists the record collections used for backup and
 * restore, and it rejects databases and backups from the older v2 layout. It caches the database
 * id and the active licence while a connection is open, and it answers licence checks for saving,
 * event features, result methods and result formats. The constructor wires the replication queue
 * and admin-user data information to CombinedEvent. The licence is loaded on open and cleared on
 * close; the feature checks read it through ActiveLicence, so they need a licence to be present.
 */
using System;
using System.Data.SqlClient;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;
using static GaldaVio.Data.ReplicationQueue;
using static GaldaVio.Data.DataTable;

namespace GaldaVio.SiTimingBase
{
	public class SiTimingDatabase : Database
	{
        Licence activeLicence;
        /// <summary>
        /// This holds a cached copy of the singleton record's database id; null means it has not
        /// been read yet, and closing the database resets it.
        /// </summary>
        Guid? databaseId = null;

        public SiTimingDatabase(bool masterDbForReplication)
        {
            // Both DataInformation properties are static, so the last SiTimingDatabase constructed
            // sets them for every instance; masterDbForReplication is passed straight to the
            // replication queue.
            ReplicationQueue.DataInformation = new ReplicationQueueDataInformation(masterDbForReplication, new SiTimingBase.CombinedEvent(this));

            AdminUser<SiTimingDatabase>.DataInformation = new AdminUser<SiTimingDatabase>.AdminUserDataInformation(new SiTimingBase.CombinedEvent(this), CombinedEvent.GetById, CombinedEvent.GetAll);
        }

		public override int Version
		{
            get { return ApplicationNames.RalteRelDatabasePatchNumber; }
		}

        public override int MinimumRequirementPatchNumber
        {
            get { return 216; }
        }

        public override DataCollection[] Collections
        {
            // The default collection set restores everything, including replication records.
            get { return GetCollections(CombinedEvent.RestoreType.FullIncludeReplicationRecords); }
        }

        /// <summary>
        /// Each entry supplies a factory for an empty prototype, a fetch-all delegate and a
        /// fetch-by-id delegate. Only the CombinedEvent prototype is given the requested restore
        /// type; the other entries don't receive it.
        /// </summary>
        public DataCollection[] GetCollections( SiTimingBase.CombinedEvent.RestoreType restoreType )
        {
            // The Singleton entry wraps its one record as a one-element array, and its lookup by
            // id returns null unless the id equals that record's id.
            return new DataCollection[]
			{
				new DataCollection (
					delegate { CombinedEvent prottype = new CombinedEvent( this ); prottype.SetRestoreType( restoreType ); return prottype; }, 
					delegate { return SiTimingBase.CombinedEvent.GetAll( this ); }, 
					delegate( Guid id ) { return SiTimingBase.CombinedEvent.GetById( this, id ); } ),

                new DataCollection (
					delegate { return new CardArchive( this ); }, 
					delegate { return CardArchive.GetAll( this ); }, 
					delegate( Guid id ) { return CardArchive.GetById( this, id ); } ),

                new DataCollection (
					delegate { return new MessageQueue( this ); }, 
					delegate { return MessageQueue.GetAll( this ); }, 
					delegate( Guid id ) { return MessageQueue.GetById( this, id ); } ),

				new DataCollection (
					delegate { return new Licence( this ); }, 
					delegate { return Licence.GetAll( this ); }, 
					delegate( Guid id ) { return Licence.GetById( this, id ); } ),

				new DataCollection (
					delegate { return new Singleton( this ); },
					delegate { return new Singleton[] { Singleton.GetSingleton( this ) }; },
					delegate( Guid id ) { Singleton single = Singleton.GetSingleton( this ); if( single.ID == id ) { return single; } return null; } ),

                new DataCollection (
					delegate { return new AdminUser<SiTimingDatabase>( this ); },
					delegate { return AdminUser<SiTimingDatabase>.GetAllUsers( this ); },
					delegate( Guid id ) { return AdminUser<SiTimingDatabase>.GetById( this, id ); } ),
			};
        }

        public override void CheckDatabaseIsNotForWrongSoftware()
        {
            base.CheckDatabaseIsNotForWrongSoftware();

            // A table named OspreyReceipt marks a v2 database, so the connection is refused even
            // after the base checks pass.
            if (this.CheckTableExists("OspreyReceipt"))
            {
                throw new ApplicationException("You are trying to connect to a v2 database with v4 software - they are not compatible.\r\n\r\nYou must create a new database for use with v4 software.");
            }
        }

        public override string CantFindCollectionForRestoreMessage(string tableName)
        {
            // The tables MultiDay and Event belong to v2 backups and get their own message; any
            // other unknown table falls back to the base message.
            switch (tableName)
            {
                case "MultiDay":
                case "Event":
                    return "This looks like a v2 backup. You cannot restore that here - you must restore using v2 in to a v2 database then import into v4 from there.";
                default:
                    return base.CantFindCollectionForRestoreMessage(tableName);
            }
        }
    
        protected override String DatabaseExistsTableName
        {
            get
            {
                return (new CardArchive(this)).TableName;
            }
        }

        protected override void OpenedOrClosed( bool nowOpen )
        {
            base.OpenedOrClosed( nowOpen );
            if( nowOpen )
            {
                this.activeLicence = Licence.GetActiveLicence( this );
            }
            else
            {
                // Clearing both caches on close makes the next open read them again from the new
                // connection.
                this.databaseId = null;
                this.activeLicence = null;
            }
        }

        public override Guid DatabaseId
        {
            get
            {
                // The id is read once from the singleton record and then served from the cache
                // until the database closes.
                if (!this.databaseId.HasValue)
                {
                    this.databaseId = Singleton.GetSingleton(this).DatabaseId;
                }
                return this.databaseId.Value;
            }
        }

        public Licence ActiveLicence
        {
            get { return this.activeLicence; }
        }

        public void SetActiveLicence( DataTransaction transaction, Licence licence )
        {
            // Every other active licence is deactivated in the same transaction, leaving at most
            // the given one active; passing null deactivates all of them and clears the cache.
            foreach( Licence l in Licence.GetAll( this ) )
            {
                if( l != licence && l.Active )
                {
                    l.SetActiveAndSave( transaction, false );
                }
            }
            if( licence != null )
            {
                licence.SetActiveAndSave( transaction, true );
            }
            // The cached licence is set here whatever the transaction's outcome.
            this.activeLicence = licence;
        }

        public String LicenseeText
        {
            get
            {
                if( ActiveLicence == null ) { return null; }
                return "Licensed to: " + ActiveLicence.LicenceDetails.Club;
            }
        }

        /// <summary>
        /// This throws instead of returning a flag. The checks run in order, so a missing licence
        /// is reported before a missing expiry. A date equal to the expiry still passes, because
        /// only Expiry &lt; date fails.
        /// </summary>
        public void CheckDateForSave( Date date, String tableName )
        {
            if( ActiveLicence == null )
            {
                throw new ApplicationException( "Cannot save " + tableName + " as no licence." );
            }
            if( ActiveLicence.LicenceDetails.Expiry == null )
            {
                throw new ApplicationException( "Cannot save " + tableName + " as no licence expiry." );
            }
            if( ActiveLicence.LicenceDetails.Expiry.Value < date )
            {
                throw new ApplicationException( "Cannot save " + tableName + " as licence has expired." );
            }
        }

        public bool CombinedEventIsLicensed( CombinedEvent combinedEvent )
        {
            // Display formats with three or more millisecond decimal places, such as 12:34.567,
            // need the thousandths product.
            if (TimeFunctions.NumberDecimalPlacesMilliseconds(combinedEvent.TimeFormat(TimeFormatType.Display)) >= 3 && !TimeFormatDisplayThousandthsLicensed)
            {
                return false;
            }

            // Every course of every event is checked, and the first unlicensed feature returns
            // false. For example, a Laps course needs StripLaps, while any non-Laps course,
            // including a LiveEventMonitor one, also needs StripTimePoints or Advanced.
            foreach (Event e in combinedEvent.Events)
            {
                foreach (Course c in Course.GetCoursesForEvent(e))
                {
                    if (c.ComplexScoring && !ActiveLicence.LicenceDetails.LicensedProduct(LicenceDetails.Products.Advanced))
                    {
                        return false;
                    }
                    if (c.ResultMethod == ResultMethod.Laps && !ActiveLicence.LicenceDetails.LicensedProduct(LicenceDetails.Products.StripLaps))
                    {
                        return false;
                    }
                    if (c.ResultMethod == ResultMethod.LiveEventMonitor && !ActiveLicence.LicenceDetails.LicensedProduct(LicenceDetails.Products.LiveEventMonitor))
                    {
                        return false;
                    }
                    if (c.ResultMethod != ResultMethod.Laps && !ActiveLicence.LicenceDetails.LicensedProduct(LicenceDetails.Products.StripTimePoints) && !ActiveLicence.LicenceDetails.LicensedProduct(LicenceDetails.Products.Advanced))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public bool TimeFormatDisplayThousandthsLicensed
        {
            get
            {
                return ActiveLicence.LicenceDetails.LicensedProduct(LicenceDetails.Products.FinishTimeThousands);
            }
        }

        public bool ResultMethodIsLicensed(ResultMethodExtraOptions method )
        {
            // Complex scoring needs Advanced whatever the method. After that, Time and Points
            // accept either StripTimePoints or Advanced, and methods not listed are allowed.
            if (method.ComplexScoring && !ActiveLicence.LicenceDetails.LicensedProduct(LicenceDetails.Products.Advanced))
            {
                return false;
            }
            switch (method.Method)
            {
                case ResultMethod.Time:
                case ResultMethod.Points:
                    return ActiveLicence.LicenceDetails.LicensedProduct(LicenceDetails.Products.StripTimePoints) || ActiveLicence.LicenceDetails.LicensedProduct(LicenceDetails.Products.Advanced);
                case ResultMethod.Laps:
                    return ActiveLicence.LicenceDetails.LicensedProduct(LicenceDetails.Products.StripLaps);
                case ResultMethod.LiveEventMonitor:
                    return ActiveLicence.LicenceDetails.LicensedProduct(LicenceDetails.Products.LiveEventMonitor);
                default:
                    return true;
            }
        }

        public bool SpecialResultsFormatIsLicensed(SpecialResultsFormats formats)
        {
            // This is a flag test: any format set that includes the IOFSubSecond bit needs
            // Advanced, and all other bits pass.
            if ((formats & SpecialResultsFormats.IOFSubSecond) > 0 && !ActiveLicence.LicenceDetails.LicensedProduct(LicenceDetails.Products.Advanced))
            {
                return false;
            }
            return true;
        }
    }
}
