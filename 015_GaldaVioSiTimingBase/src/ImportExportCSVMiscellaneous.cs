/*
 * Converts genders to and from one-letter CSV codes, parses time-of-day text for an event, detects
 * XML markup in a field, and imports relay gaffle assignments. The gaffle import matches each CSV
 * row to a relay class by name, ignoring case, then to a team by its number. If the team is
 * missing, it is created along with its entries. Each leg and parallel slot is then given a class
 * looked up by name. Each row runs in its own database transaction: the success callback counts
 * the row as added or updated, the failure callback counts it as an error, and all messages
 * collect in one ProcessingResultWithCount.
 */
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GaldaVio.SiTimingBase
{
    public static class ImportExportCSVMiscellaneous
    {
        /// <summary>
        /// Only the three listed Gender values have a code; any other value throws, so a new enum
        /// member needs a case here before it can be exported.
        /// </summary>
        public static string GenderToString(Gender gender)
        {
            switch (gender)
            {
                case Gender.Male:
                    return "M";
                case Gender.Female:
                    return "F";
                case Gender.Nonbinary:
                    return "X";
                default:
                    throw new ApplicationException("Unknown gender: " + gender.ToString());
            }
        }

        /// <summary>
        /// The reverse mapping ignores case and accepts extra aliases (W and L for female, N for
        /// nonbinary). Unknown text returns null rather than throwing, so the caller decides how to
        /// handle it. genderString must not be null, because ToUpper is called on it.
        /// </summary>
        public static Gender? GenderFromString(string genderString)
        {
            switch (genderString.ToUpper())
            {
                case "M":
                    return Gender.Male;
                case "F":
                case "W": // Women
                case "L":
                    return Gender.Female;
                case "X":
                case "N": // NB
                    return Gender.Nonbinary;
                default:
                    return null;
            }
        }

        public static TimeSpan? ParseTimeOfDay(Event eventObj, string input)
        {
            // Try to parse as a normal time string.
            TimeSpan? output = TimeFunctions.ParseTimeSpan(input, eventObj.CombinedEvent.TimeFormatTimeOfDay(TimeFormatType.Calculation));

            // If that failed, try to parse as a date time.
            DateTime parsedDateTime;
            // The date-time fallback is tried only when the time-format parse returned null; if
            // both fail, the method returns null.
            if (!output.HasValue && DateTime.TryParse(input, out parsedDateTime))
            {
                // A full date-time becomes an offset from the event's date. For example, 10:30 on
                // the event day gives 10:30, 10:30 on the following day gives 34:30, and a time on
                // the previous day gives a negative span.
                output = parsedDateTime - eventObj.Date;
            }

            return output;
        }

        /// <summary>
        /// This is a plain substring test on the raw field text, so any field containing one of
        /// these markers is reported as XML.
        /// </summary>
        public static bool IsXml(string field)
        {
            // It is impossible for a valid piece of ready-to-read CSV to contain one of these.
            return field.Contains("<?xml") || field.Contains("/>") || field.Contains("</");
        }

        public static ProcessingResultWithCount ImportRelayGaffles(Application application, Event eventObj,
            CSV.CsvOrExcelDetails fileDetails)
        {
            var result = new ProcessingResultWithCount(application, "Import Relay Gaffles",
                ProcessingResultWithCount.CountType.Added, ProcessingResultWithCount.CountType.Updated, ProcessingResultWithCount.CountType.Errors);

            // Build a hash of classes with the (lower case) name as key.
            var relayClassHash = new Dictionary<string, RelayClass>();
            // The CSV width is taken from the class with the most entry events, so rows for
            // classes with fewer legs carry trailing columns.
            int maxLegs = 0;
            foreach (RelayClass relayClass in RelayClass.GetClassesForEvent(eventObj))
            {
                // Dictionary.Add throws if two relay classes in the event have names that differ
                // only by case.
                relayClassHash.Add(relayClass.Name.ToLower(), relayClass);
                maxLegs = Math.Max(maxLegs, relayClass.NumEntryEvents);
            }

            // CSV will have 2 + num legs columns.
            CSV csv = CSV.Read(fileDetails, 2 + maxLegs);

            // On each line in CSV read in.
            foreach (CSV.Row csvRow in csv.Rows)
            {
                if (CSV.IsLineEmpty(csvRow))
                {
                    continue;
                }

                // Find out which class this line is intended for.
                string classKeyForThisLine = csvRow.Contents[0].ToLower();
                // An unknown class name counts the row as an error and skips it before any
                // transaction starts.
                if (!relayClassHash.ContainsKey(classKeyForThisLine))
                {
                    result.AddError("Cannot find relay class: " + csvRow.Contents[0], csvRow);
                    result.AddProcessed(ProcessingResultWithCount.CountType.Errors);
                    continue;
                }

                RelayClass relayClass = relayClassHash[classKeyForThisLine];

                // This flag is set inside the transaction delegate and read by the success
                // delegate to decide between Added and Updated.
                bool inserting = false;
                eventObj.Database.RunTransaction(delegate (DataTransaction transaction)
                {
                    // Find or create a team.
                    int teamNumber = int.Parse(csvRow.Contents[1]);
                    // int.Parse throws inside the transaction if the team-number column is not
                    // numeric.
                    RelayTeam teamObj = RelayTeam.GetTeamByClassAndTeamNumber(relayClass, teamNumber);
                    if (teamObj == null)
                    {
                        inserting = true;
                        teamObj = new RelayTeam(relayClass);

                        teamObj.TeamNumber = teamNumber;
                        teamObj.TeamName = "Team " + teamNumber.ToString();
                        teamObj.NonCompetitive = false;

                        teamObj.Save(transaction);

                        // The new team is saved first, then given entries for its legs, so that
                        // GetEntryEvent below finds an entry for each slot.
                        teamObj.CreateOrRemoveEntriesForNumLegs(transaction);
                    }

                    // Process each leg.
                    int csvFieldPointer = 0;
                    // Gaffle columns are read in leg order, with each leg's parallel slots next to
                    // each other. For example, a leg 1 with one slot and a leg 2 with two slots
                    // read columns 2, 3 and 4.
                    for (int leg = 1; leg <= relayClass.NumLegs; leg++)
                    {
                        for (int parallel = 1; parallel <= relayClass.GetLegConfig(leg).Parallel; parallel++)
                        {
                            RelayClass.LegAndParallelNumber legAndParallelNumber =
                                new RelayClass.LegAndParallelNumber(leg, parallel);
                            // For team 5, second slot, in class Men, the description reads "5-2
                            // (Men)".
                            string description = csvRow.Contents[1] + "-" + (csvFieldPointer + 1).ToString() + " (" + csvRow.Contents[0] + ")";

                            string gaffleName = csvRow.Contents[2 + csvFieldPointer];
                            // A blank or unknown gaffle name is only reported. The other slots are
                            // still saved, and the row still counts as added or updated.
                            if (string.IsNullOrEmpty(gaffleName))
                            {
                                result.AddError("Gaffle name not specified for competitor: " + description, csvRow);
                            }
                            else
                            {
                                Class gaffleClass = Class.GetByName(eventObj, gaffleName);
                                if (gaffleClass == null)
                                {
                                    result.AddError("Gaffle not found for competitor: " + description, csvRow);
                                }
                                else
                                {
                                    EntryEvent entryEvent = teamObj.GetEntryEvent(legAndParallelNumber);
                                    entryEvent.Class = gaffleClass;
                                    entryEvent.Save(transaction);
                                }
                            }

                            csvFieldPointer++;
                        }
                    }

                    // Check for too many fields in this CSV line.
                    for (int pointer = csvFieldPointer + 2; pointer < csvRow.Contents.Length; pointer++)
                    {
                        // Non-empty columns beyond this class's slots are reported; such columns
                        // exist because the CSV width follows the class with the most legs.
                        if (!string.IsNullOrEmpty(csvRow.Contents[pointer]))
                        {
                            result.AddError("Too many legs specified for team: " + csvRow.Contents[1] + " (" + csvRow.Contents[0] + ")", csvRow);
                        }
                    }
                }, delegate ()
                {
                    if (!inserting)
                    {
                        result.AddProcessed(ProcessingResultWithCount.CountType.Updated);
                    }
                    else
                    {
                        result.AddProcessed(ProcessingResultWithCount.CountType.Added);
                    }
                }, delegate (Exception transactionFailureException)
                {
                    // A row whose transaction fails is counted as an error, and the exception is
                    // added to the messages.
                    result.AddProcessed(ProcessingResultWithCount.CountType.Errors);
                    result.AddError(transactionFailureException);
                });
            }

            return result;
        }
    }
}
