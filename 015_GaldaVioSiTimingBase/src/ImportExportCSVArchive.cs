/*
 * Imports card archive entries from a CSV file or stream, and exports SIAC card details as CSV.
 * Both public ImportArchive overloads go to ImportArchiveInternal. It checks each row's member
 * number, card number, label, gender and date of birth, then in a per-row transaction updates or
 * creates a CardArchive entry and its membership of the given type, counting rows as Added,
 * Updated or Failed. Whether existing records are looked up and replaced is decided once, before
 * the rows, by checking whether the archive is empty. The exports lay out their columns with
 * ColumnsBase subclasses: SiacInfoColumns adds the shared SIAC columns and their titles, and
 * FillInSiacInfo writes those cells for each punch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;

namespace GaldaVio.SiTimingBase
{
    public static class ImportExportCSVArchive
    {
        /// <summary>
        /// Reads from a named file; the stream argument passed on is null.
        /// </summary>
        public static ProcessingResultWithCount ImportArchive(Application application,
                                                              SiTimingDatabase database,
                                                              MembershipTypeConfig.MembershipTypeConfig membershipTypeInFile,
                                                              ICSVProgress progress,
                                                              string filename,
                                                              CSV.FileDetails fileDetails)
        {
            return ImportArchiveInternal(application,
                                         database,
                                         membershipTypeInFile,
                                         progress,
                                         filename,
                                         null,
                                         fileDetails);
        }

        /// <summary>
        /// Reads from an already open stream; the file name passed on is null, so the stream branch
        /// is taken.
        /// </summary>
        public static ProcessingResultWithCount ImportArchive(Application application,
                                                              SiTimingDatabase database,
                                                              MembershipTypeConfig.MembershipTypeConfig membershipTypeInFile,
                                                              ICSVProgress progress,
                                                              Stream stream,
                                                              CSV.FileDetails fileDetails)
        {

            return ImportArchiveInternal(application,
                                         database,
                                         membershipTypeInFile,
                                         progress,
                                         null,
                                         stream,
                                         fileDetails);
        }



        /// <summary>
        /// A non-empty filename takes priority; otherwise the stream is read. When
        /// membershipTypeInFile is null, the rows are imported with no membership data at all.
        /// </summary>
        private static ProcessingResultWithCount ImportArchiveInternal(Application application,
                                                                       SiTimingDatabase database,
                                                                       MembershipTypeConfig.MembershipTypeConfig membershipTypeInFile,
                                                                       ICSVProgress progress,
                                                                       string filename,
                                                                       Stream stream,
                                                                       CSV.FileDetails fileDetails)
        {

            // The column layout object supplies both the column count for reading and each field's
            // position within a row.
            ArchiveColumns columns = new ArchiveColumns();

            CSV csv;

            if (!string.IsNullOrEmpty(filename))
            {
                csv = CSV.Read(filename,
                               columns.NumberColumns,
                               true,
                               fileDetails,
                               null);
            }
            else
            {
                csv = CSV.Read(stream,
                               columns.NumberColumns,
                               true,
                               fileDetails,
                               null);
            }

            // The three count types are the only outcomes recorded per row: Added or Updated by
            // the success delegate, Failed by the error delegate.
            ProcessingResultWithCount result = new ProcessingResultWithCount(application,
                                                                             "Import of Archive",
                                                                             ProcessingResultWithCount.CountType.Added,
                                                                             ProcessingResultWithCount.CountType.Updated,
                                                                             ProcessingResultWithCount.CountType.Failed);
            
            // First check if we have an empty archive

            bool noUpdate = (CardArchive.RecordsInArchive(database, null) == 0);

            // Member numbers already imported in this run. A later row with the same number must
            // not delete the entries the earlier row just saved, so the clean-up inside the
            // transaction skips numbers in this list.
            var memberNosAdded = new List<String>();

            if (progress != null)
            {
                progress.Maximum = csv.Rows.Length;
            }

            foreach (CSV.Row row in csv.Rows)
            {
                if (!CSV.IsLineEmpty(row))
                {
                    int cardNumber;


                    // The number is upper-cased before validation. An invalid number is reported
                    // and cleared to null, so the row is still imported but without a membership
                    // number.
                    string memberNo = row.Contents[columns.MemberNo.Number].ToUpper();
                    if ((membershipTypeInFile != null) && !String.IsNullOrEmpty(memberNo) && !MembershipTypeHelper.Validate(membershipTypeInFile, memberNo))
                    {
                        result.AddError("Invalid " + MembershipTypeHelper.MembershipNumberName(membershipTypeInFile) + ": " + memberNo, row);
                        memberNo = null;
                    }

                    int? siCard = null;
                    // A card number that fails to parse is reported, and the row carries on as a
                    // NoCard entry.
                    if (!String.IsNullOrEmpty(row.Contents[columns.CardNumber.Number]))
                    {
                        if (CardNumber.TryParse(row.Contents[columns.CardNumber.Number], out cardNumber))
                        {
                            siCard = cardNumber;
                        }
                        else
                        {
                            result.AddError("SI-Card not a valid number: " + row.Contents[columns.CardNumber.Number], row);
                        }
                    }

                    int? cardLabel = null;
                    // An empty label cell simply leaves cardLabel null.
                    if (!String.IsNullOrEmpty(row.Contents[columns.CardLabel.Number]))
                    {
                        // A non-numeric label is reported, and the row is still imported without it.
                        int label;
                        if (int.TryParse(row.Contents[columns.CardLabel.Number], out label))
                        {
                            cardLabel = label;
                        }
                        else
                        {
                            result.AddError("Card label not a valid number: " + row.Contents[columns.CardLabel.Number], row);
                        }
                    }


                    // An empty surname marks the row as an organisation. Gender and date of birth
                    // are then ignored, the Name column replaces forename and surname, and a lost
                    // card becomes LostHire rather than LostOwned.
                    bool isOrganisation = String.IsNullOrEmpty(row.Contents[columns.Surname.Number]);

                    Gender? gender = null;
                    Date? dob = null;

                    if (!isOrganisation)
                    {

                        if (!String.IsNullOrEmpty(row.Contents[columns.Gender.Number]))
                        {
                            // GenderFromString returns null for text it cannot map; that is
                            // reported and the row imports with no gender.
                            gender = ImportExportCSVMiscellaneous.GenderFromString(row.Contents[columns.Gender.Number]);
                            if (gender == null)
                            {
                                result.AddError("Cannot convert gender: "+row.Contents[columns.Gender.Number], row);
                            }
                        }

                        if (!String.IsNullOrEmpty(row.Contents[columns.DateOfBirth.Number]))
                        {
                            try
                            {
                                // A two-digit value is read as a year in the 1900s and moved
                                // forward one century when that would put the birth more than 99
                                // years before the current year. The result is the first of
                                // January of that year.
                                if (row.Contents[columns.DateOfBirth.Number].Length == 2)
                                {
                                    int yearOfBirth = int.Parse(row.Contents[columns.DateOfBirth.Number]);
                                    if (yearOfBirth < 100)
                                    {
                                        yearOfBirth = yearOfBirth + 1900;
                                        if ((DateTime.Now.Year - yearOfBirth) > 99)
                                        {
                                            yearOfBirth = yearOfBirth + 100;
                                        }
                                    }
                                    dob = new Date(yearOfBirth, 1, 1);
                                }
                                else if (row.Contents[columns.DateOfBirth.Number].Length == 4)
                                {
                                    // A four-digit value is taken as a year of birth and stored as
                                    // the first of January of that year. Any other length is
                                    // parsed as a full date.
                                    dob = new Date(int.Parse(row.Contents[columns.DateOfBirth.Number]), 1, 1);
                                }
                                else
                                {
                                    dob = Date.Parse(row.Contents[columns.DateOfBirth.Number]);
                                }
                            }
                            catch (FormatException)
                            {
                                // Only FormatException is caught here; after a failed conversion
                                // dob stays null and the row is still imported.
                                result.AddError("Cannot convert date of birth: "+row.Contents[columns.DateOfBirth.Number], row);
                            }

                        }
                    }

                    string strClub = row.Contents[columns.Club.Number];
                    string country = row.Contents[columns.Country.Number];

                    // Without a card the status is NoCard. With a card it is Owned, unless the
                    // status cell exactly matches HiredText (Hire) or LostText (LostHire for an
                    // organisation, LostOwned for a person). The match is case-sensitive, and any
                    // other text keeps Owned.
                    CardArchiveStatus cardStatus = CardArchiveStatus.NoCard;
                    if (siCard != null)
                    {
                        cardStatus = CardArchiveStatus.Owned;
                        var status = row.Contents[columns.CardStatus.Number];
                        if (!String.IsNullOrEmpty(status))
                        {
                            if (status == HiredText)
                            {
                                cardStatus = CardArchiveStatus.Hire;
                            }
                            else if (status == LostText)
                            {
                                if (isOrganisation)
                                {
                                    cardStatus = CardArchiveStatus.LostHire;
                                }
                                else
                                {
                                    cardStatus = CardArchiveStatus.LostOwned;
                                }
                            }

                        }
                    }

                    // Club or member number data in a file imported without a membership type is
                    // reported. The entry is still saved, but no membership is created for it,
                    // because the membership step below needs a type.
                    if (membershipTypeInFile == null)
                    {
                        if (!String.IsNullOrEmpty(strClub) || !String.IsNullOrEmpty(memberNo))
                        {
                            result.AddError("Unexpected membership information.", row);
                        }
                    }

                    // Set inside the transaction and read by the success delegate to choose
                    // between the Added and Updated counts.
                    bool newRecord = false;

                    database.RunTransaction(
                        delegate(DataTransaction transaction)
                        {
                            // We need to remove the old archive information for the
                            // given member no if we are updating

                            if (!noUpdate && (membershipTypeInFile != null) && (!String.IsNullOrEmpty(memberNo)) && (!memberNosAdded.Contains(memberNo)))
                            {
                                // When updating, every entry carrying this member number is
                                // cleared before the row is applied, so the file's row replaces
                                // them. An entry with no card is deleted outright; any other entry
                                // loses only the membership of this type.
                                foreach (CardArchive ca in CardArchive.FindByMembershipNumber(database, membershipTypeInFile, memberNo))
                                {
                                    if (ca.Status == CardArchiveStatus.NoCard)
                                    {
                                        ca.DeleteAndMemberships(transaction);
                                    }
                                    else
                                    {
                                        ca.GetCardArchiveMembership(membershipTypeInFile).Delete(transaction, false);
                                    }
                                }

                            }




                            // On an empty archive no lookup by card number is made, so every row
                            // creates a new entry.
                            CardArchive cardArchiveEntry = null;

                            if (!noUpdate && siCard != null)
                            {
                                cardArchiveEntry = CardArchive.FindByCardNumber(database, (int)siCard);
                            }

                            if (cardArchiveEntry == null)
                            {
                                cardArchiveEntry = new CardArchive(database,
                                                                   siCard);
                                newRecord = true;
                            }

                            // Every field is overwritten on an existing entry, so a value missing
                            // from the file clears the stored one; for example, an empty gender
                            // cell sets Gender back to null.
                            cardArchiveEntry.Status = cardStatus;
                            cardArchiveEntry.CardLabel = cardLabel;

                            // Exactly one of OrganisationName and ForenameSurname is set, and the
                            // other is cleared, so an entry can switch between an organisation and
                            // a person.
                            if (isOrganisation)
                            {
                                cardArchiveEntry.OrganisationName = row.Contents[columns.Name.Number];
                                cardArchiveEntry.ForenameSurname = null;
                            }
                            else
                            {
                                cardArchiveEntry.ForenameSurname = new ForenameSurname(row.Contents[columns.Forename.Number],
                                                                                       row.Contents[columns.Surname.Number]);
                                cardArchiveEntry.OrganisationName = null;
                            }

                            cardArchiveEntry.Gender = gender;
                            cardArchiveEntry.DateOfBirth = dob;
                            cardArchiveEntry.Country = country;

                            cardArchiveEntry.Save(transaction, false, false);

                            // After the save, when updating, an organisation loses every
                            // membership. A person loses only the existing membership of the
                            // file's type, which keeps the new one from being added next to an old
                            // one.
                            if (!noUpdate)
                            {
                                if (isOrganisation)
                                {
                                    foreach (CardArchiveMembership membership in cardArchiveEntry.CardArchiveMemberships)
                                    {
                                        membership.Delete(transaction, false);
                                    }
                                }
                                else if (membershipTypeInFile != null)
                                {
                                    var membership = cardArchiveEntry.GetCardArchiveMembership(membershipTypeInFile);
                                    if (membership != null)
                                    {
                                        membership.Delete(transaction, false);
                                    }
                                }
                            }


                            if (membershipTypeInFile != null)
                            {
                                // A membership is created only when a number or a club is present.
                                // The number may still be null here after failed validation, while
                                // the club is kept.
                                if ((!String.IsNullOrEmpty(memberNo)) ||
                                    (!String.IsNullOrEmpty(strClub)))
                                {
                                    var memberships = new CardArchiveMembership (cardArchiveEntry,
                                                                                 membershipTypeInFile.Name);

                                    if (memberNo != null)
                                    {
                                        memberships.MembershipNumber = memberNo.ToString();
                                    }

                                    memberships.Club = strClub;
                                    memberships.Save(transaction, false, false);

                                }
                            }

                        },
                        () =>
                        {
                            // The success delegate counts the row and records its member number,
                            // which protects the entries it saved from being cleared by later rows
                            // with the same number.
                            if (newRecord)
                            {
                                result.AddProcessed(ProcessingResultWithCount.CountType.Added);
                            }
                            else
                            {
                                result.AddProcessed(ProcessingResultWithCount.CountType.Updated);
                            }
                            
                            if (!String.IsNullOrEmpty(memberNo) && !memberNosAdded.Contains(memberNo))
                            {
                                memberNosAdded.Add(memberNo);
                            }

                        },
                        delegate(Exception e)
                        {
                            // A failed transaction is both reported against the row and counted as
                            // Failed.
                            result.AddError(e, row);
                            result.AddProcessed(ProcessingResultWithCount.CountType.Failed);
                        });

                }
                // Progress moves on for every row, including empty ones.
                if (progress != null)
                {
                    progress.Value = row.RowNumber;
                }
            }

            return result;
        }

        /// <summary>
        /// Column layout shared by the archive import and the battery export. Each Column is
        /// created against the columns list of ColumnsBase, and cells are always reached through a
        /// Column's Number, never a fixed index.
        /// </summary>
        private class ArchiveColumns : ColumnsBase
        {
            public ArchiveColumns()
                : base(false)
            {
                CardNumber = new Column(columns);
                CardLabel = new Column(columns);
                CardStatus = new Column(columns);
                Name = new Column(columns);
                Gender = new Column(columns);
                DateOfBirth = new Column(columns);
                MemberNo = new Column(columns);
                Club = new Column(columns);
                Country = new Column(columns);
                Forename = new Column(columns);
                Surname = new Column(columns);
            }

            public Column CardNumber { get; private set; }
            public Column CardLabel { get; private set; }
            public Column CardStatus { get; private set; }
            public Column Name { get; private set; }
            public Column Gender { get; private set; }
            public Column DateOfBirth { get; private set; }
            public Column MemberNo { get; private set; }
            public Column Club { get; private set; }
            public Column Country { get; private set; }
            public Column Forename { get; private set; }
            public Column Surname { get; private set; }

        }

        /// <summary>
        /// The import compares the status cell exactly against these texts, and the battery-level
        /// export writes HiredText into every row.
        /// </summary>
        private const string HiredText = "Hired";
        private const string LostText = "Lost";

        /// <summary>
        /// Each punch becomes one row marked as hired to cardOwner, with its SIAC cells filled in.
        /// No event date is passed, so the battery status is worked out with a null comparison
        /// date.
        /// </summary>
        public static CSV ExportArchiveDetailsWithBatteryLevels(IPunchData[] punches, String cardOwner)
        {
            var columns = new ArchiveColumnsWithSiacInfo();

            var csv = new CSV(columns.NumberColumns);
            csv.Titles = columns.Titles;

            foreach (IPunchData punch in punches)
            {
                string[] row = csv.CreateLineTemplate();
                row[columns.CardNumber.Number] = punch.CardNumber.ToString();
                row[columns.CardStatus.Number] = HiredText;
                row[columns.Name.Number] = cardOwner;
                FillInSiacInfo(row, columns.SiacInfo, punch, null);
                csv.AddLine(row);
            }

            return csv;
        }

        /// <summary>
        /// Adds the SIAC columns to the archive layout. The base constructor runs first, so the
        /// SIAC columns are created after all the archive columns.
        /// </summary>
        private class ArchiveColumnsWithSiacInfo : ArchiveColumns
        {
            public ArchiveColumnsWithSiacInfo()
            {
                SiacInfo = new SiacInfoColumns(columns);
            }

            public SiacInfoColumns SiacInfo { get; private set; }

            /// <summary>
            /// SIAC columns take their titles from SiacInfoColumns; any column it doesn't own
            /// returns null there and falls back to the base title.
            /// </summary>
            protected override string ColumnTitle(Column col)
            {
                string result = SiacInfo.ColumnTitle(col.Number);
                if (String.IsNullOrEmpty(result))
                {
                    result = base.ColumnTitle(col);
                }
                return result;
            }

        }


        #region ExportSiacStatusData

        /// <summary>
        /// Layout for the event SIAC export: card number, then the SIAC columns, then the control
        /// master column.
        /// </summary>
        private class SiacStatusDataColumns : ColumnsBase
        {
            public SiacStatusDataColumns()
                : base(false)
            {
                CardNumber = new Column(columns);
                SiacInfo = new SiacInfoColumns(columns);
                ControlMaster = new Column(columns);
            }

            public Column CardNumber { get; private set; }
            public SiacInfoColumns SiacInfo { get; private set; }
            public Column ControlMaster { get; private set; }

            /// <summary>
            /// Same title lookup as in ArchiveColumnsWithSiacInfo: SIAC titles first, then the base
            /// title.
            /// </summary>
            protected override string ColumnTitle(Column col)
            {
                string result = SiacInfo.ColumnTitle(col.Number);
                if (String.IsNullOrEmpty(result))
                {
                    result = base.ColumnTitle(col);
                }
                return result;
            }

        }

        /// <summary>
        /// Writes one row for each downloaded punch record and each non-download punch that carries
        /// a SIAC voltage. Downloads come first, then the non-download punches, and the battery
        /// status is judged against the event date.
        /// </summary>
        public static CSV ExportSiacStatusData(Event eventObj)
        {

            var columns = new SiacStatusDataColumns();

            var csv = new CSV(columns.NumberColumns);
            csv.Titles = columns.Titles;

            foreach (Download download in Download.GetAllForEventFast(eventObj))
            {
                IPunchData punch = download.RDOPunch;
                // Downloads without RDO punch data, and punches without a voltage, produce no row.
                if (punch != null)
                {
                    if (punch.SiacVoltage != null)
                    {
                        string[] row = csv.CreateLineTemplate();
                        row[columns.CardNumber.Number] = punch.CardNumber.ToString();
                        FillInSiacInfo(row, columns.SiacInfo, punch, eventObj.Date);

                        row[columns.ControlMaster.Number] = ControlMasterInfo(eventObj, punch);

                        csv.AddLine(row);
                    }
                }
            }

            foreach (NonDownloadPunch ndPunch in NonDownloadPunch.GetAllForEvent(eventObj))
            {
                if (ndPunch.SiacVoltage != null)
                {
                    string[] row = csv.CreateLineTemplate();
                    row[columns.CardNumber.Number] = ndPunch.CardNumber.ToString();
                    FillInSiacInfo(row, columns.SiacInfo, ndPunch, eventObj.Date);

                    row[columns.ControlMaster.Number] = ControlMasterInfo(eventObj, ndPunch);

                    csv.AddLine(row);
                }
            }
            return csv;

        }
        #endregion


        /// <summary>
        /// Adds six SIAC columns to the given list and maps their numbers to fixed titles.
        /// ColumnTitle returns null for any number it doesn't own, which the callers treat as the
        /// signal to use the base title.
        /// </summary>
        private class SiacInfoColumns
        {
            public SiacInfoColumns(System.Collections.Generic.List<Column> columns)
            {
                Voltage = new Column(columns);
                SW = new Column(columns);
                HW = new Column(columns);
                BatteryDate = new Column(columns);
                ClearCount = new Column(columns);
                BatteryStatus = new Column(columns);
            }

            public Column Voltage { get; private set; }
            public Column SW { get; private set; }
            public Column HW { get; private set; }
            public Column BatteryDate { get; private set; }
            public Column ClearCount { get; private set; }
            public Column BatteryStatus { get; private set; }


            public string ColumnTitle(int columnNo)
            {
                if (columnNo == Voltage.Number)
                {
                    return "Voltage";
                }
                if (columnNo == SW.Number)
                {
                    return "SW";
                }
                if (columnNo == HW.Number)
                {
                    return "HW";
                }
                if (columnNo == BatteryDate.Number)
                {
                    return "BatteryDate";
                }
                if (columnNo == ClearCount.Number)
                {
                    return "ClearCount";
                }
                if (columnNo == BatteryStatus.Number)
                {
                    return "BatteryStatus";
                }
                return null;
            }

        }


        /// <summary>
        /// Fills only the values the punch actually has; missing ones leave the template's cell as
        /// it was. The battery status comes from CardBatteryLevel using the optional comparison
        /// date, and its enum name is formatted for display.
        /// </summary>
        private static void FillInSiacInfo(string[] row, SiacInfoColumns columns, IPunchData punch, Date? dateForBatteryComparison)
        {
            if (punch.SiacVoltage != null)
            {
                row[columns.Voltage.Number] = punch.SiacVoltage.Value.ToString();
            }

            if (!String.IsNullOrEmpty(punch.SiacSoftwareVersion))
            {
                row[columns.SW.Number] = punch.SiacSoftwareVersion;
            }

            if (!String.IsNullOrEmpty(punch.SiacHardwareVersion))
            {
                row[columns.HW.Number] = punch.SiacHardwareVersion;
            }

            if (punch.SiacBatteryDate != null)
            {
                row[columns.BatteryDate.Number] = punch.SiacBatteryDate.Value.ToShortString();
            }

            if (punch.SiacClearCount != null)
            {
                row[columns.ClearCount.Number] = punch.SiacClearCount.Value.ToString();
            }

            CardBatteryLevel.BatteryStatus? status = CardBatteryLevel.GetBatteryStatus(punch, dateForBatteryComparison);

            if (status != null)
            {
                row[columns.BatteryStatus.Number] = CommonFunctions.FormatEnumName(status.Value.ToString());
            }
        }

        /// <summary>
        /// Returns an empty string when the punch has no station configuration. Otherwise it
        /// returns the published code of the event's control master for that station, or the
        /// station configuration's own text when the event has no control master for it.
        /// </summary>
        private static string ControlMasterInfo(Event eventObj, IPunchData punch)
        {
            var stationConfig = PunchDataHelper.GetStationConfigCourse(punch);
            if (stationConfig == null)
            {
                return string.Empty;

            }

            ControlMaster controlMaster = eventObj.GetControlMasterForStation(stationConfig);

            if (controlMaster != null)
            {
                return controlMaster.PublishedCode;
            }

            return stationConfig.ToString(true, false);
        }
    }

}
