/*
 * Maps licence rows of an SiTimingDatabase (club, key, active flag) and keeps a LicenceDetails
 * built from club and key in step with them, rebuilt after each load and by ChangeClubAndKey.
 * Saving checks the key with LicenceDetails.IsValidLicence and refuses an active row while another
 * active row exists. GetActiveLicence expects exactly one active row and returns null otherwise.
 */
using System;
using GaldaVio.Data;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
    public class Licence : DataTable<SiTimingDatabase>
    {
        public static Licence GetById(SiTimingDatabase database, Guid id)
        {
            return DataTable.GetRowById(database, id, delegate () { return new Licence(database); });
        }

        public static Licence[] GetAll(SiTimingDatabase database)
        {
            var sqlBuilder = new DataTable.SqlBuilder();
            var dummyObj = new Licence(database);
            sqlBuilder.AddSimpleSelect(dummyObj);

            var licences = GetDataSet(database, sqlBuilder, delegate () { return new Licence(database); });

            // Licences expiring later come first, and equal expiries fall back to club name in
            // ascending order; Expiry.Value is read on both sides, so each loaded licence is
            // expected to have an expiry.
            Array.Sort(licences, (x, y) =>
            {
                int result = -x.LicenceDetails.Expiry.Value.CompareTo(y.LicenceDetails.Expiry.Value);
                if (result == 0)
                {
                    result = x.LicenceDetails.Club.CompareTo(y.LicenceDetails.Club);
                }

                return result;
            });

            return licences;
        }

        public static Licence GetActiveLicence(SiTimingDatabase database)
        {
            var sqlBuilder = new DataTable.SqlBuilder();
            var dummyObj = new Licence(database);
            sqlBuilder.AddSimpleSelect(dummyObj);

            sqlBuilder.Append(" WHERE ");
            sqlBuilder.AddWhereEquals(dummyObj.active, true);

            var licences = GetDataSet(database, sqlBuilder, delegate () { return new Licence(database); });
            // Zero active rows and more than one both give null rather than picking one.
            if (licences.Length == 1)
            {
                return licences[0];
            }

            return null;
        }

        public Licence(SiTimingDatabase database)
            : base(database, "Licence", true)
        {
            this.club = new DataFieldString(this, "Club", ClubLength, false);
            // The key column holds at most 39 characters; the club column length is ClubLength.
            this.key = new DataFieldString(this, "LicenceKey", 39, false);
            this.active = new DataFieldBoolean(this, "Active", false, false);
        }

        public const int ClubLength = 50;

        public override DataTable.DataCollection[] Collections
        {
            get { return null; }
        }

        protected override DataTable ParentObject
        {
            get { return null; }
        }

        /// <summary>
        /// Without this, LicenceDetails stays null for a loaded row, and both RecordRepresentation
        /// and SaveValidate read it.
        /// </summary>
        protected override void AfterLoadRecord()
        {
            base.AfterLoadRecord();

            this.licenceDetails = new Base.LicenceDetails(this.club.Value, this.key.Value);
        }

        /// <summary>
        /// Only changes the in-memory fields and details; nothing is written until a save.
        /// </summary>
        public void ChangeClubAndKey(string club, string key)
        {
            this.club.Value = club;
            this.key.Value = key;
            this.licenceDetails = new Base.LicenceDetails(this.club.Value, this.key.Value);
        }

        public LicenceDetails LicenceDetails
        {
            get
            {
                return this.licenceDetails;
            }
        }

        public bool Active
        {
            get
            {
                return this.active.Value;
            }
        }

        public override string RecordRepresentation
        {
            get
            {
                return this.LicenceDetails.Representation;
            }
        }

        internal void SetActiveAndSave(DataTransaction transaction, bool active)
        {
            this.active.Value = active;
            this.Save(transaction, false, false);
        }

        /// <summary>
        /// An invalid key throws ApplicationException before the active check. For an active row,
        /// all rows are read back with GetAll, and any active one that is not this same object
        /// makes the save throw InvalidOperationException.
        /// </summary>
        protected override void SaveValidate()
        {
            base.SaveValidate();

            if (!this.LicenceDetails.IsValidLicence)
            {
                throw new ApplicationException("Invalid licence key.");
            }

            if (this.Active)
            {
                // Ensure no other active rows.
                var allOthers = GetAll(this.Database);
                foreach (var other in allOthers)
                {
                    if (other != this && other.Active)
                    {
                        throw new InvalidOperationException("Cannot have two active licences.");
                    }
                }
            }
        }

        private DataFieldString club;
        private DataFieldString key;
        private DataFieldBoolean active;
        private LicenceDetails licenceDetails;
    }
}
