/*
 * Replaces every BMBO membership in the card archive with the rows of a membership CSV file.
 * Import reads the file and first removes all existing BMBO memberships in one transaction. Only
 * if that removal succeeds does it go through the rows: it builds each membership number from the
 * number and type columns, checks an optional SI-Card against the archive, and saves a card
 * archive entry plus a new BMBO membership in a transaction of its own. Row problems and
 * transaction failures are collected in the returned ProcessingResult. The progress object, when
 * given, has its maximum set to the row count and is moved on by row number.
 */
using System;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;

namespace GaldaVio.SiTimingBase
{
    public static class ImportBMBOArchive
    {
        public static ProcessingResult Import(Application application,
                                              SiTimingDatabase database,
                                              ICSVProgress progress,
                                              string filename,
                                              CSV.FileDetails fileDetails)
        {
            MembershipTypeConfig.MembershipTypeConfig bmboMembershipType = MembershipTypeHelper.GetStandardType(MembershipTypeHelper.Standard.BMBO);

            // The expected column count comes from the number of Columns members, so adding a
            // member there changes the width the file is read with.
            CSV csv = CSV.Read(filename,
                               Enum.GetValues(typeof(Columns)).Length,
                               true,
                               fileDetails,
                               new int[] { 0, 1, 2 });

            ProcessingResult result = new ProcessingResult(application, "Import of BMBO Membership file");

            if (progress != null)
            {
                progress.Maximum = csv.Rows.Length;
            }

            // Remove all existing memberships of this type before importing

            bool removeOldSucceeded = true;

            // The removal is a separate transaction that runs before any row is imported; the
            // failure delegate clears removeOldSucceeded, which skips the whole import rather than
            // adding rows on top of a partly cleared set.
            database.RunTransaction(
                delegate(DataTransaction transaction)
                {
                    foreach (CardArchive ca in CardArchive.FindAllByMembershipType(database, bmboMembershipType))
                    {
                        // An entry with no card is deleted together with all its memberships. An
                        // entry that holds a card is kept and loses only its BMBO membership.
                        if (ca.Status == CardArchiveStatus.NoCard)
                        {
                            ca.DeleteAndMemberships(transaction);
                        }
                        else
                        {
                            ca.GetCardArchiveMembership(bmboMembershipType).Delete(transaction, false);
                        }
                    }
                },
                null,
                delegate(Exception e)
                {
                    result.AddError(e);
                    application.LogExceptionNonVocal(e);
                    removeOldSucceeded = false;
                });

            if (removeOldSucceeded)
            {
                // Declared once outside the loop as the out target for Date.TryParse, and copied
                // into the per-row dob only when parsing succeeds.
                Date parsedDob = default(Date);

                foreach (CSV.Row row in csv.Rows)
                {
                    if (!CSV.IsLineEmpty(row))
                    {
                        // The type column must be present, because its first character becomes
                        // part of the membership number below and Substring(0, 1) needs at least
                        // one character.
                        if (String.IsNullOrEmpty(row.Contents[(int)Columns.MembershipType]))
                        {
                            result.AddError("No membership type.", row);
                        }
                        else
                        {
                            // For example, number 1234 and type "adult" give "1234/A": the first
                            // letter of the type is appended after a slash and the whole value is
                            // upper-cased before validation.
                            string bmboNo = (row.Contents[(int)Columns.BMBONumber] + "/" + row.Contents[(int)Columns.MembershipType].Substring(0, 1)).ToUpper();

                            if (!MembershipTypeHelper.Validate(bmboMembershipType, bmboNo))
                            {
                                result.AddError("Invalid BMBO number,", row);
                            }
                            else
                            {
                                int? siCard = null;
                                string cardText = row.Contents[(int)Columns.SiCard];
                                // Blank or whitespace-only card text means no card. Text that
                                // fails to parse is reported, but the row is still imported
                                // without a card. A parsed card number of 0 is also treated as no
                                // card.
                                if (!String.IsNullOrEmpty(cardText) && cardText.Trim() != string.Empty)
                                {
                                    int cardNumber;
                                    if (!CardNumber.TryParse(cardText.Trim(), out cardNumber))
                                    {
                                        result.AddError("SI-Card " + cardText.Trim() + " is not valid.", row);
                                    }
                                    else if (cardNumber != 0)
                                    {
                                        siCard = cardNumber;
                                    }
                                }

                                Date? dob = null;
                                // An empty or unparseable date of birth leaves dob null without
                                // reporting an error.
                                if (row.Contents[(int)Columns.DOB] != "" && Date.TryParse(row.Contents[(int)Columns.DOB], out parsedDob))
                                {
                                    dob = parsedDob;
                                }

                                CardArchive cardArchive = null;

                                // A card that is already in the archive is reused only when it is
                                // Owned and has no BMBO membership yet. Otherwise the row is
                                // reported, and it continues with both the card and the entry
                                // cleared, so it is saved as a new NoCard entry.
                                if (siCard != null)
                                {
                                    cardArchive = CardArchive.FindByCardNumber(database, siCard.Value);
                                    if (cardArchive != null)
                                    {
                                        if (cardArchive.Status != CardArchiveStatus.Owned)
                                        {
                                            result.AddError("SI-Card " + siCard + " is marked as " + CommonFunctions.FormatEnumName(cardArchive.Status.ToString()), row);
                                            cardArchive = null;
                                            siCard = null;
                                        }
                                        else if (cardArchive.GetCardArchiveMembership(bmboMembershipType) != null)
                                        {
                                            result.AddError("Duplicate SI-Card Number: " + siCard, row);
                                            cardArchive = null;
                                            siCard = null;
                                        }
                                    }
                                }

                                // The status is derived from whether a usable card survived the
                                // checks above: Owned with a card, NoCard without.
                                CardArchiveStatus cardStatus = CardArchiveStatus.NoCard;
                                if (siCard != null)
                                {
                                    cardStatus = CardArchiveStatus.Owned;
                                }

                                // A fresh entry is created when no card was given, the card was
                                // not in the archive, or the found entry was rejected above.
                                if (cardArchive == null)
                                {
                                    cardArchive = new CardArchive(database, siCard);
                                }

                                database.RunTransaction(
                                    delegate(DataTransaction transaction)
                                    {
                                        cardArchive.Status = cardStatus;
                                        cardArchive.ForenameSurname = new ForenameSurname(row.Contents[(int)Columns.Forename],
                                                                                          row.Contents[(int)Columns.Surname]);
                                        cardArchive.DateOfBirth = dob;

                                        // Enum.IsDefined matches the text against Gender names
                                        // case-sensitively, so the ignoreCase flag on Enum.Parse
                                        // never widens what is accepted; any other text, including
                                        // an empty cell, clears Gender.
                                        if (Enum.IsDefined(typeof(Gender), row.Contents[(int)Columns.Sex]))
                                        {
                                            cardArchive.Gender = (Gender)Enum.Parse(typeof(Gender), row.Contents[(int)Columns.Sex], true);
                                        }
                                        else
                                        {
                                            cardArchive.Gender = null;
                                        }

                                        // The entry is saved first, and then a new BMBO membership
                                        // for it is saved in the same transaction, so a failure in
                                        // either step is reported against this row.
                                        cardArchive.Save(transaction, false, false);

                                        var membership = new CardArchiveMembership(cardArchive,
                                                                                   bmboMembershipType.Name);
                                        membership.MembershipNumber = bmboNo;
                                        membership.Club = row.Contents[(int)Columns.Club];
                                        membership.Save(transaction, false, false);
                                    },
                                    null,
                                    delegate(Exception e)
                                    {
                                        result.AddError(e, row);
                                    });
                            }
                        }
                    }

                    // Progress moves on for every row, including empty and rejected ones, so it
                    // reaches the row count at the end.
                    if (progress != null)
                    {
                        progress.Value = row.RowNumber;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Positions of the fields in each row, cast to int to index row.Contents. The member count
        /// also sets the column count passed to CSV.Read.
        /// </summary>
        private enum Columns
        {
            BMBONumber = 0,
            Forename = 1,
            Surname = 2,
            MembershipType = 3,
            Sex = 4,
            Age = 5,
            DOB = 6,
            Email = 7,
            Phone = 8,
            Club = 9,
            SiCard = 10,
        }
    }
}
