/*
 * Reads and writes the orienteering CSV layouts defined here. ImportOE and ImportMT turn rows into
 * entries, competitors, entry events and SI cards, and ExportOE, ExportRoutegadgetRelay and
 * ExportOS turn stored results back into rows. The nested column classes fix where each field
 * sits: imports read row.Contents at those positions, and exports fill string arrays at the same
 * positions. Each import row has its bib format checked first, then is built and saved in one
 * database transaction, with outcomes counted on a shared ProcessingResultWithCount. The OE and
 * relay exports first scan every result to size the repeating control columns, then write one line
 * per result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.SiTimingBase.ClubTypeConfig;

namespace GaldaVio.SiTimingBase
{
	public static class ImportExportOEFunctions
	{
		/// <summary>
		/// Pattern passed to TimeFunctions for clock times: start times on import, and start and
		/// finish punches on export.
		/// </summary>
		private const string TimeFormat = "HH:MM:SS";

		/// <summary>
		/// Imports one OE row per entry for a single event, returning per-row success and fail
		/// counts plus any messages. textFieldAgeClassIn and numFieldEnvelopeNumberIn are 1-based
		/// picks among the three Text and three Num columns. For example, 2 selects Text2 as the
		/// category source. Null means that source is not used.
		/// </summary>
		public static ProcessingResultWithCount ImportOE(Application application, Event eventObj, string filename, CSV.FileDetails fileDetails, int? textFieldAgeClassIn, int? numFieldEnvelopeNumberIn)
		{
			ProcessingResultWithCount result = new ProcessingResultWithCount(application, "OE File", ProcessingResultWithCount.CountType.Success, ProcessingResultWithCount.CountType.Fail);
			OEColumns columns = new OEColumns();
			// The column count comes from the same layout object that supplies the indexes, so
			// each row is read with the OE width.
			CSV csv = CSV.Read(filename, columns.NumColumns, true, fileDetails);
			foreach (CSV.Row row in csv.Rows)
			{
				if (!CSV.IsLineEmpty(row))
				{
					bool ok = true;
					// The bib is trimmed and checked for format only, before any database work. A
					// bad bib fails the row outright, and no transaction is started for it.
					BibNumberAndColour bibNumberEntryMaster = new BibNumberAndColour(row.Contents[columns.Stno.Number].Trim(), null);
					string bibError = BibNumberTable.ValidateBibNumberFormatOnly(eventObj.CombinedEvent.BibNumberTypeEntry, bibNumberEntryMaster);
					if (!string.IsNullOrEmpty(bibError))
					{
						result.AddError(bibError);
						ok = false;
					}
					if (!ok)
						result.AddProcessed(ProcessingResultWithCount.CountType.Fail);
					else
					eventObj.Database.RunTransaction(delegate (DataTransaction transaction)
					{
						Entry entry = new Entry(eventObj.CombinedEvent);
						Competitor competitor = new Competitor(entry, 1);
						// The single EntryEvent uses leg key 1 against the selected event, and its
						// Entry is the entry built above.
						EntryEvent entryEvent = new EntryEvent(entry, new EntryEventKey(eventObj, 1));
						entry.Club = ImportClub(result, row, eventObj.CombinedEvent.ClubType, row.Contents[columns.City.Number]);
						if (eventObj.CombinedEvent.UseCountry)
							entry.Country = row.Contents[columns.Nat.Number];

						// Any non-empty value other than "0" in the nc column makes the entry
						// non-competitive. ExportOE writes "0" or "X" here, so its output reads
						// back the same way.
						if (!string.IsNullOrEmpty(row.Contents[columns.nc.Number]) && row.Contents[columns.nc.Number] != "0")
							entryEvent.Competitive = 0;

						EntriesImportHelper.ImportSoloName(entry, new ForenameSurname(row.Contents[columns.FirstName.Number], row.Contents[columns.Surname.Number]));

						if (!string.IsNullOrEmpty(row.Contents[columns.S.Number]))
						{
							switch (row.Contents[columns.S.Number])
							{
								case "M":
									{ competitor.Gender = Gender.Male; break; }
								case "F":
									{ competitor.Gender = Gender.Female; break; }
								default:
									{ result.AddError("Invalid gender: " + row.Contents[columns.S.Number], row); break; }
							}
						}
						if (!string.IsNullOrEmpty(row.Contents[columns.YB.Number]))
						{
							// A bare year becomes 1 January of that year. For example, "1985"
							// gives 1985-01-01, which is then used for category derivation below.
							int intYear;
							if (int.TryParse(row.Contents[columns.YB.Number], out intYear))
								competitor.DateOfBirth = new Date(intYear, 1, 1);
							else result.AddError("Invalid year of birth: " + row.Contents[columns.YB.Number], row);
						}

						if (eventObj.CombinedEvent.CategoryType != null)
						{
							// The chosen Text column must be non-empty and valid for the event's
							// category type before it is stored. Otherwise an error is recorded
							// and the category stays empty.
							if (textFieldAgeClassIn.HasValue && !string.IsNullOrEmpty(row.Contents[columns.Text.Columns[textFieldAgeClassIn.Value - 1].Number]))
							{
								if (eventObj.CombinedEvent.CategoryType.ValidCategory(row.Contents[columns.Text.Columns[textFieldAgeClassIn.Value - 1].Number]))
									entryEvent.Entry.Category = row.Contents[columns.Text.Columns[textFieldAgeClassIn.Value - 1].Number];
								else
									result.AddError("Invalid " + eventObj.CombinedEvent.CategoryType.Label + ": " + row.Contents[columns.Text.Columns[textFieldAgeClassIn.Value - 1].Number], row);
							}
							// If no valid category came from the file, one is derived from the
							// gender and date of birth parsed above, measured at DateForAge. That
							// is why gender and year are parsed first.
							if (string.IsNullOrEmpty(entryEvent.Entry.Category))
								entryEvent.Entry.Category = eventObj.CombinedEvent.CategoryType.CategoryFromGenderDateOfBirth(eventObj.CombinedEvent.DateForAge, competitor.Gender, competitor.DateOfBirth);
						}



						ImportMembershipNumber(result, row, competitor, row.Contents[columns.DatabaseId.Number]);

						entryEvent.Entry.BibNumberAndColour = bibNumberEntryMaster;
						// Card checks may reassign an existing card inside this same transaction,
						// so the transaction is passed in along with the entry event that gets the
						// new card.
						ImportSiCard(transaction, result, row, competitor, entryEvent, row.Contents[columns.Chip.Number], false);

						entryEvent.AllocatedStartTime = OEStartTime(eventObj, row.Contents[columns.Start.Number]);
						entryEvent.StartTimePref = OEStartTimePref(row.Contents[columns.Block.Number]);
						// Envelope numbers that fail int.TryParse are skipped silently, with no
						// error message.
						if (numFieldEnvelopeNumberIn.HasValue)
						{
							int envelopeNumber;
							if (int.TryParse(row.Contents[columns.Num.Columns[numFieldEnvelopeNumberIn.Value - 1].Number], out envelopeNumber))
								entry.EnvelopeNumber = envelopeNumber;
						}

						// A blank class name leaves the class unset. A non-blank name that matches
						// no class of this event adds an error but still saves the entry.
						if (row.Contents[columns.Short.Number].Trim() != "")
						{
							Class class1 = Class.GetByName(eventObj, row.Contents[columns.Short.Number]);
							if (class1 == null)
								result.AddError("Cannot find class " + row.Contents[columns.Short.Number] + ".");
							else
								entryEvent.Class = class1;
						}

						// Save order follows dependency: the entry first, then its competitor and
						// entry event, then the cards attached to that entry event.
						entry.Save(transaction);
						competitor.Save(transaction);
						entryEvent.Save(transaction);

						foreach (SiCard c in entryEvent.SiCards)
						{
							// IsNewRecord is read before saving, because saving may change it.
							// Only cards that were new go on to look for existing downloads.
							bool isNew = c.IsNewRecord;
							c.Save(transaction);
							if (isNew)
								c.FindDownloads(transaction);
						}
							
					}, () => result.AddProcessed(ProcessingResultWithCount.CountType.Success), e => 
					{
						result.AddProcessed(ProcessingResultWithCount.CountType.Fail);
						result.AddError(e);
						result.Failed = true;
					});
				}
			}
			return result;
		}

		/// <summary>
		/// Imports a multi-event file where one row can enter the same person into up to six events
		/// of a combined event. Each event's entered mark, nc flag, start time, start block and
		/// card have their own columns. The entry, competitor, category, club and envelope number
		/// are shared by every event.
		/// </summary>
		public static ProcessingResultWithCount ImportMT(Application application, CombinedEvent combinedEvent, string filename, CSV.FileDetails fileDetails, int? textFieldAgeClassIn, int? numFieldEnvelopeNumberIn)
		{
			ProcessingResultWithCount result = new ProcessingResultWithCount(application, "MT File", ProcessingResultWithCount.CountType.Success, ProcessingResultWithCount.CountType.Fail);
			MTColumns columns = new MTColumns();
			CSV csv = CSV.Read(filename, columns.NumColumns, true, fileDetails);
			foreach (CSV.Row row in csv.Rows)
			{
				if (!CSV.IsLineEmpty(row))
				{
					bool ok = true;
					BibNumberAndColour bibNumberEntryMaster = new BibNumberAndColour(row.Contents[columns.Stno.Number].Trim(), null);
					string bibError = BibNumberTable.ValidateBibNumberFormatOnly(combinedEvent.BibNumberTypeEntry, bibNumberEntryMaster);
					if (!string.IsNullOrEmpty(bibError))
					{
						result.AddError(bibError);
						ok = false;
					}
					if (!ok)
					{
						result.AddProcessed(ProcessingResultWithCount.CountType.Fail);
						// Unlike ImportOE, a row with a bad bib skips the transaction with
						// continue. The count result is the same.
						continue;
					}
					bool anySkipped = false;
					combinedEvent.Database.RunTransaction(delegate (DataTransaction transaction)
					{
						Entry entry = new Entry(combinedEvent);
						Competitor competitor = new Competitor(entry, 1);
						entry.BibNumberAndColour = bibNumberEntryMaster;
						EntriesImportHelper.ImportSoloName(entry, new ForenameSurname(row.Contents[columns.FirstName.Number], row.Contents[columns.Surname.Number]));
						entry.Club = ImportClub(result, row, combinedEvent.ClubType, row.Contents[columns.City.Number]);
						if (combinedEvent.UseCountry)
							entry.Country = row.Contents[columns.Nat.Number];

						if (!string.IsNullOrEmpty(row.Contents[columns.S.Number]))
						{
							switch (row.Contents[columns.S.Number])
							{
								case "M":
									{ competitor.Gender = Gender.Male; break; }
								case "F":
									{ competitor.Gender = Gender.Female; break; }
								default:
									{ result.AddError("Invalid gender: " + row.Contents[columns.S.Number], row); break; }
							}
						}

						if (!string.IsNullOrEmpty(row.Contents[columns.YB.Number]))
						{
							int intYear;
							if (int.TryParse(row.Contents[columns.YB.Number], out intYear))
								competitor.DateOfBirth = new Date(intYear, 1, 1);
							else result.AddError("Invalid year of birth: " + row.Contents[columns.YB.Number], row);
						}

						if (combinedEvent.CategoryType != null)
						{
							if (textFieldAgeClassIn.HasValue && !string.IsNullOrEmpty(row.Contents[columns.Text.Columns[textFieldAgeClassIn.Value - 1].Number]))
							{
								if (combinedEvent.CategoryType.ValidCategory(row.Contents[columns.Text.Columns[textFieldAgeClassIn.Value - 1].Number]))
									entry.Category = row.Contents[columns.Text.Columns[textFieldAgeClassIn.Value - 1].Number];
								else
									result.AddError("Invalid " + combinedEvent.CategoryType.Label + ": " + row.Contents[columns.Text.Columns[textFieldAgeClassIn.Value - 1].Number], row);
							}
							if (string.IsNullOrEmpty(entry.Category))
								entry.Category = combinedEvent.CategoryType.CategoryFromGenderDateOfBirth(combinedEvent.DateForAge, competitor.Gender, competitor.DateOfBirth);
						}

						ImportMembershipNumber(result, row, competitor, row.Contents[columns.DatabaseId.Number]);

						if (numFieldEnvelopeNumberIn.HasValue)
						{
							int envelopeNumber;
							if (int.TryParse(row.Contents[columns.Num.Columns[numFieldEnvelopeNumberIn.Value - 1].Number], out envelopeNumber))
								entry.EnvelopeNumber = envelopeNumber;
						}

						// The entry and competitor are saved before the per-event loop, because
						// each EntryEvent created there belongs to this entry.
						entry.Save(transaction);
						competitor.Save(transaction);

						// Only as many events as both the combined event and the six MT column
						// groups allow are checked. For example, a combined event with 4 events
						// reads event columns 0 to 3, and the last two groups are ignored.
						for (int count = 0; count < Math.Min(combinedEvent.Events.Length, MTColumns.NumberEvents); count++)
						{
							// An event is entered only when its Entries cell is exactly "X". Any
							// other value, including lower case, creates no EntryEvent for that
							// event.
							if (row.Contents[columns.Entries.Columns[count].Number] == "X")
							{
								EntryEvent result1 = new EntryEvent(entry, new EntryEventKey(combinedEvent.Events[count], 1));

								// Events is a five-column pattern repeated per event. Pattern slot
								// 0 holds that event's nc flag and slot 1 its start time.
								if (!string.IsNullOrEmpty(row.Contents[columns.Events.GetColumn(count, 0).Number]) && row.Contents[columns.Events.GetColumn(count, 0).Number] != "0")
									result1.Competitive = 0;

								ImportSiCard(transaction, result, row, competitor, result1, row.Contents[columns.Chips.Columns[count].Number], true);

								result1.AllocatedStartTime = OEStartTime(combinedEvent.Events[count], row.Contents[columns.Events.GetColumn(count, 1).Number]);
								result1.StartTimePref = OEStartTimePref(row.Contents[columns.Blocks.Columns[count].Number]);

								if (row.Contents[columns.Short.Number].Trim() != "")
								{
									// The same Short class name is looked up separately in each
									// entered event, and the error message names the event that
									// lacks it.
									Class class1 = Class.GetByName(combinedEvent.Events[count], row.Contents[columns.Short.Number]);
									if (class1 == null)
										result.AddError(MTEventMessage(combinedEvent.Events[count], "Cannot find class " + row.Contents[columns.Short.Number] + "."));
									else
										result1.Class = class1;
								}

								result1.Save(transaction);
								foreach (SiCard c in result1.SiCards)
								{
									bool isNew = c.IsNewRecord;
									c.Save(transaction);
									if (isNew)
										c.FindDownloads(transaction);
								}
							}
						}
					}, () => { if (anySkipped) result.AddProcessed(ProcessingResultWithCount.CountType.Fail);  else result.AddProcessed(ProcessingResultWithCount.CountType.Success); }, e => { result.AddProcessed(ProcessingResultWithCount.CountType.Fail); result.Failed = true; });
				}
			}
			return result;
		}

		/// <summary>
		/// Appends the event name in brackets, so that messages from a multi-event row say which
		/// event they refer to.
		/// </summary>
		private static string MTEventMessage(Event eventObj, string basicError)
		{
			return basicError + " (" + eventObj.Name + ")";
		}

		/// <summary>
		/// Returns the club text to store, cut to the club type's maximum length and upper-cased
		/// when CapsLock is set. Truncation only warns, while failing ValidateClub records an
		/// error. For example, with MaxLength 3, "ABCD" becomes "ABC" with a warning and is then
		/// validated.
		/// </summary>
		private static string ImportClub(ProcessingResultWithCount result, CSV.Row row, ClubTypeConfig.ClubTypeConfig clubType, string input)
		{
			string club = string.Empty;
			if (clubType != null && !string.IsNullOrEmpty(input))
			{
				// This holds the club value being built. It comes back empty
				// when the club is invalid or no club type is set.
				club = input;
				if (club.Length > clubType.MaxLength)
				{
					result.AddError(clubType.Label + " is too long and has been truncated: " + input, row);
					club = club.Substring(0, clubType.MaxLength);
				}
				if (clubType.CapsLock)
					club = club.ToUpper();

				if (!ClubTypeConfigHelper.ValidateClub(clubType, club))
				{
					result.AddError(clubType.Label + " is invalid: " + input, row);
					club = string.Empty;
				}
			}
			return club;
		}

		private static void ImportMembershipNumber(ProcessingResultWithCount result, CSV.Row row, Competitor compMaster, string membershipNumber)
		{
			// Only the event's first membership type is read or set. With no membership types, the
			// cell is ignored.
			if (compMaster.Entry.CombinedEvent.MembershipTypes.Length > 0)
			{
				if (string.IsNullOrEmpty(membershipNumber))
				{
					// A missing number is reported only when the type marks it ShouldHave. An
					// empty number is still stored below.
					if (compMaster.Entry.CombinedEvent.MembershipTypes[0].MembershipNumberRequired == RequiredField.ShouldHave)
						result.AddError(MembershipTypeHelper.MembershipNumberName(compMaster.Entry.CombinedEvent.MembershipTypes[0]) + " missing.", row);
				}
				else if (!MembershipTypeHelper.Validate(compMaster.Entry.CombinedEvent.MembershipTypes[0], membershipNumber))
				{
					result.AddError(MembershipTypeHelper.MembershipNumberName(compMaster.Entry.CombinedEvent.MembershipTypes[0]) + " invalid.", row);
					// An invalid number is reported and then stored as empty, so the invalid text
					// is not kept.
					membershipNumber = string.Empty;
				}
				compMaster.SetMembershipNumber(compMaster.Entry.CombinedEvent.MembershipTypes[0], membershipNumber);
			}
		}


		/// <summary>
		/// Checks a card cell in order: parse, allowed card type for the event, then existing uses.
		/// Only a card that passes all three gets a new SiCard on the entry event. The caller saves
		/// the event's cards after the entry event itself. fromMT adds the event name to every
		/// message.
		/// </summary>
		private static void ImportSiCard(DataTransaction transaction, ProcessingResultWithCount result, CSV.Row row, Competitor competitor, EntryEvent entryEvent, string cardNumberCell, bool fromMT)
		{
			if (!string.IsNullOrEmpty(cardNumberCell))
			{
				int cn;
				// An empty cell skips everything below, so the entry simply has no card.
				if (!CardNumber.TryParse(cardNumberCell, out cn))
				{
					string message = "SI-Card " + cardNumberCell + " is not valid.";
					if (fromMT)
						message = MTEventMessage(entryEvent.Event, message);
					result.AddError(message, row);
				}
				else if (!entryEvent.Event.CardTypesAllowed.HasFlag(CardNumber.CardType(cn).Value))
				{
					string message = "SI-Card " + cardNumberCell + " is not an allowed type for this event.";
					if (fromMT)
						message = MTEventMessage(entryEvent.Event, message);
					result.AddError(message, row);
				}
				else
				{
					// The helper looks at where this card number is already used for this entry
					// event. Its Error stops the card from being added.
					SiCardUsesHelper siCardUsesHelper = new SiCardUsesHelper(entryEvent, cn, true, false);
					if (!string.IsNullOrEmpty(siCardUsesHelper.Error))
					{
						string message = siCardUsesHelper.Error;
						if (fromMT)
							message = MTEventMessage(entryEvent.Event, message);
						result.AddError(message, row);
					}
					else
					{
						// A card that could be reassigned is reported as a message and then
						// reassigned within the transaction before it is attached here, so the row
						// still goes ahead.
						if (siCardUsesHelper.GotSiCardCouldBeReassigned)
						{
							string message = siCardUsesHelper.ReassignSiCardMessage;
							if (fromMT)
								message = MTEventMessage(entryEvent.Event, message);
							result.AddError(message, row);
							siCardUsesHelper.ReassignSiCards(transaction);
						}

						SiCard c = new SiCard(entryEvent, cn);
						// The card is tied to the competitor only when the event allocates cards
						// to specific competitors.
						if (entryEvent.Event.CombinedEvent.CardAllocation.SpecificCompetitor)
							c.Competitor = competitor;
					}
				}
			}
		}

		/// <summary>
		/// Parses a clock start time. A zero time is treated as no start time when the event's
		/// earliest punch is after midnight. For example, "00:00:00" with an earliest punch of
		/// 09:00 gives null.
		/// </summary>
		private static TimeSpan? OEStartTime(Event eventObj, string startTimeCell)
		{
			TimeSpan? startTime = null;
			if (!string.IsNullOrEmpty(startTimeCell))
			{
				startTime = TimeFunctions.ParseTimeSpan(startTimeCell, TimeFormat);
				if (startTime.HasValue && startTime.Value == TimeSpan.Zero && eventObj.EarliestPunch > TimeSpan.Zero)
					startTime = null;
			}
			return startTime;
		}

		/// <summary>
		/// Maps the block number 1 to 5 to VeryEarly through VeryLate. Blank, non-numeric or
		/// out-of-range values such as 0 or 6 give null.
		/// </summary>
		private static StartTimePreference? OEStartTimePref(string blockCell)
		{
			int x;
			if (string.IsNullOrEmpty(blockCell) || !int.TryParse(blockCell, out x))
				return null;
			switch (x)
			{
				case 1:
					return StartTimePreference.VeryEarly;
				case 2:
					return StartTimePreference.Early;

				case 3:
					return StartTimePreference.Middle;

				case 4:
					return StartTimePreference.Late;

				case 5:
					return StartTimePreference.VeryLate;

			}
			return null;
		}






		/// <summary>
		/// Shared OE column layout. The constructor creates columns in file order, and the two
		/// abstract hooks insert the card columns and the per-event columns at their fixed places.
		/// The hooks run from this base constructor, so the overrides must only create columns.
		/// </summary>
		private abstract class OEColumnsBase : ColumnsBase
		{
			public Column Stno { get; private set; }
			protected abstract void CreateChipsColumns();
			public Column DatabaseId { get; private set; }
			public Column Surname { get; private set; }
			public Column FirstName { get; private set; }
			public Column YB { get; private set; }
			public Column S { get; private set; }

			protected abstract void CreateEventsColumns();
			public Column ClubNo { get; private set; }
			public Column ClName { get; private set; }
			public Column City { get; private set; }
			public Column Nat { get; private set; }
			public Column Clno { get; private set; }
			public Column Short { get; private set; }
			public Column Long { get; private set; }
			public RepeatingColumn Num { get; private set; }
			public RepeatingColumn Text { get; private set; }

			public Column AdrName { get; private set; }
			public Column Street { get; private set; }
			public Column Line2 { get; private set; }
			public Column Zip { get; private set; }
			public Column City2 { get; private set; }
			public Column Phone { get; private set; }
			public Column Fax { get; private set; }
			public Column EMail { get; private set; }
			public Column IdClub { get; private set; }

			public Column Rented { get; private set; }
			public Column Startfee { get; private set; }
			public Column Paid { get; private set; }

			public OEColumnsBase() : base(false)
			{
				Stno = new Column(columns);
				CreateChipsColumns();
				DatabaseId = new Column(columns);

				Surname = new Column(columns);
				FirstName = new Column(columns);
				YB = new Column(columns);
				S = new Column(columns);
				CreateEventsColumns();

				ClubNo = new Column(columns);
				ClName = new Column(columns);
				City = new Column(columns);
				Nat = new Column(columns);
				Clno = new Column(columns);
				Short = new Column(columns);
				Long = new Column(columns);

				// Three Num and three Text columns. The import options pick one of them by a
				// 1-based number.
				Num = new RepeatingColumn(columns, 3);
				Text = new RepeatingColumn(columns, 3);

				AdrName = new Column(columns);
				Street = new Column(columns);
				Line2 = new Column(columns);
				Zip = new Column(columns);
				City2 = new Column(columns);
				Phone = new Column(columns);
				Fax = new Column(columns);
				EMail = new Column(columns);
				IdClub = new Column(columns);

				Rented = new Column(columns);
				Startfee = new Column(columns);
				Paid = new Column(columns);
			}

			/// <summary>
			/// Total columns registered so far, used as the CSV width. For results layouts this
			/// includes the columns added by the subclass constructor.
			/// </summary>
			public int NumColumns
			{ get { return columns.Count; } }

			/// <summary>
			/// Gives punctuated titles for the columns whose property names differ from the file
			/// heading. Other columns fall back to the base title, passed through FormatEnumName.
			/// </summary>
			protected override string ColumnTitle(Column col)
			{
				if (col == FirstName) return "First name";
				if (col == ClubNo) return "Club no.";
				if (col == ClName) return "Cl.name";
				if (col == Clno) return "Cl. no.";
				if (col == AdrName) return "Adr. name";
				if (col == City2) return "City";
				if (col == EMail) return "EMail";
				if (col == IdClub) return "Id/Club";
				if (col == Startfee) return "Start fee";
				return CommonFunctions.FormatEnumName(base.ColumnTitle(col));
			}

		}

		/// <summary>
		/// Single-event layout: one card column in the hook, and block, nc, start, finish, time and
		/// classifier in the events hook.
		/// </summary>
		private class OEColumns : OEColumnsBase
		{
			public Column Chip { get; private set; }
			public Column Block { get; private set; }
			public Column nc { get; private set; }
			public Column Start { get; private set; }
			public Column Finish { get; private set; }
			public Column Time { get; private set; }
			public Column Classifier { get; private set; }

			protected override void CreateChipsColumns()
			{
				Chip = new Column(columns);
			}
			protected override void CreateEventsColumns()
			{
				Block = new Column(columns);
				nc = new Column(columns);
				Start = new Column(columns);
				Finish = new Column(columns);
				Time = new Column(columns);
				Classifier = new Column(columns);
			}

			protected override string ColumnTitle(Column col)
			{
				return base.ColumnTitle(col);
			}

		}

		/// <summary>
		/// Results layout: the OE columns followed by course details, placing, start and finish
		/// punches, then code and elapsed pairs for each control, and a trailing blank column.
		/// </summary>
		private class OEColumnsResults : OEColumns
		{
			/// <summary>
			/// Results files always have room for at least 11 control pairs, even when no result
			/// reaches that many controls.
			/// </summary>
			private static int MinControls = 11;

			public Column CourseNo { get; private set; }
			new public Column Course { get; private set; }
			public Column km { get; private set; }
			public Column m { get; private set; }
			public Column CourseControls { get; private set; }
			public Column Pl { get; private set; }
			public Column StartPunch { get; private set; }
			public Column FinishPunch { get; private set; }
			public RepeatingColumnPattern Controls { get; private set; }
			private Column Blank { get; set; }

			public OEColumnsResults(int maxControls)
				: base()
			{
				CourseNo = new Column(columns);
				Course = new Column(columns);
				km = new Column(columns);
				m = new Column(columns);
				CourseControls = new Column(columns);
				Pl = new Column(columns);
				StartPunch = new Column(columns);
				FinishPunch = new Column(columns);
				// Two columns per control, with slot 0 for the control code and slot 1 for the
				// elapsed time. For example, maxControls 14 gives 14 pairs (28 columns), and
				// maxControls 5 still gives 11 pairs.
				Controls = new RepeatingColumnPattern(columns, Math.Max(MinControls, maxControls), 2);
				Blank = new Column(columns);
			}

			protected override string ColumnTitle(Column col)
			{
				// Only the first ten pairs get numbered titles such as Control1 and Punch1. Pair
				// 11 titles its code column "(may be more) ...", and every later control column
				// has an empty title.
				if (Controls.ContainsColumnNo(col.Number))
				{
					RepeatingColumnPattern.Pointers pointer = Controls.GetPointersFromColumnNumber(col.Number);
					if (pointer.RepeatPtr < 10)
						return (pointer.PatternPtr == 0 ? "Control" : "Punch") + (pointer.RepeatPtr + 1).ToString();
					else if (pointer.RepeatPtr == 10 && pointer.PatternPtr == 0)
						return "(may be more) ...";
					else
						return string.Empty;
				}
				if (col == CourseNo) return "Course no.";
				if (col == CourseControls) return "Course controls";
				if (col == StartPunch) return "Start punch";
				if (col == FinishPunch) return "Finish punch";
				if (col == Blank) return string.Empty;
				return base.ColumnTitle(col);
			}
		}

		/// <summary>
		/// Multi-event layout for six events: per-event card columns where the single card column
		/// would be, plus per-event block, entered mark and five-slot event groups in the events
		/// hook.
		/// </summary>
		private class MTColumns : OEColumnsBase
		{
			public const int NumberEvents = 6;
			public RepeatingColumn Chips { get; private set; }
			public RepeatingColumn Blocks { get; private set; }
			public RepeatingColumn Entries { get; private set; }
			public RepeatingColumnPattern Events { get; private set; }

			protected override void CreateChipsColumns()
			{
				Chips = new RepeatingColumn(columns, NumberEvents);
			}
			protected override void CreateEventsColumns()
			{
				Blocks = new RepeatingColumn(columns, NumberEvents);
				Entries = new RepeatingColumn(columns, NumberEvents);
				Events = new RepeatingColumnPattern(columns, NumberEvents, 5);
			}
		}



		/// <summary>
		/// Writes one results line per result for every course or class that has scored results.
		/// Time courses without stages always qualify, points courses qualify only with
		/// includeScore, and laps or monitor courses never qualify. With courseBased, the rows are
		/// grouped by course. Otherwise they are grouped by class, and classes on the same course
		/// share that course's number.
		/// </summary>
		public static CSV ExportOE(Event eventObj, CompetitiveFlags competitiveFlags = CompetitiveFlags.Results, bool includeScore = false, bool courseBased = false, bool excludedLegsUseTimeNullSplit = false, bool includeClubName = false, MembershipTypeConfig.MembershipTypeConfig[] membershipTypes = null, bool ukolCourseNameSwap = false)
		{
			MembershipTypeConfig.MembershipTypeConfig[] returnMembershipTypes = membershipTypes;
			// When no membership types are passed in, the event's first type is used if it has
			// one. Otherwise DatabaseId is left blank.
			if (returnMembershipTypes == null)
			{
				if (eventObj.CombinedEvent.MembershipTypes.Length > 0)
					returnMembershipTypes = new[] { eventObj.CombinedEvent.MembershipTypes[0] };
			}
			Dictionary<ICourseClass, int> controlCols = new Dictionary<ICourseClass, int>();
			Course[] allCourses = Course.GetCoursesForEvent(eventObj);
			Class[] allClasses = Class.GetClassesForEventFast(eventObj, allCourses);
			int controlColCnt = 0;
			foreach (Course course in allCourses)
			{
				bool gotScore;
				switch (course.ResultMethod)
				{
					case ResultMethod.Time:
						gotScore = !course.UseStages; break;
					case ResultMethod.Points:
						gotScore = includeScore; break;
					case ResultMethod.Laps:
					case ResultMethod.LiveEventMonitor:
						gotScore = false; break;
					default:
						// Any result method not listed here stops the export with an exception.
						throw new ApplicationException("Unknown result method.");
				}
				if (gotScore)
				{
					// The course number counts only qualifying courses. For example, if courses A,
					// B and C qualify except B, A gets 1 and C gets 2, and every class on C also
					// gets 2.
					controlColCnt++;
					if (courseBased)
						controlCols.Add(course, controlColCnt);
					else foreach (Class class1 in allClasses)
					{
						if (class1.Course == course)
							controlCols.Add(class1, controlColCnt);
					}
				}
			}

			UKOLHelper ukolHelper = null;
			if (ukolCourseNameSwap)
				ukolHelper = new UKOLHelper(eventObj);

			//first loop to get result from db and work out columns
			OEColumnsResults columns;
			int maxControls = 0;
			Dictionary<ICourseClass, EntryEvent[]> resultSets = new Dictionary<ICourseClass, EntryEvent[]>();
			foreach (ICourseClass classOrCourse in controlCols.Keys)
			{
				resultSets.Add(classOrCourse, EntryEvent.GetResults(classOrCourse, null, null, null, false, false, false, null, CalcLegPositions.No, false, false, null, false, false, null, false, null, null, competitiveFlags, null).ReturnValue);
				foreach (EntryEvent result in resultSets[classOrCourse])
				{
					int cnt = 0;
					foreach (StoredSplit split in result.Result.Splits)
					{
						if (IncludeSplitAsControl(split))
							cnt++;
					}
					// The widest result sets the number of control pairs for the whole file, so
					// every line has the same layout.
					maxControls = Math.Max(maxControls, cnt);
				}
			}
			columns = new OEColumnsResults(maxControls);

			CSV csv = new CSV(columns.NumColumns);
			csv.Titles = columns.Titles;
			int controlCol = 0;
			foreach (ICourseClass classOrCourse in controlCols.Keys)
			{
				// Cl. no. is the group's position in the output, counting from 1. It differs from
				// Course no. when several classes share a course.
				controlCol++;
				string courseName = classOrCourse.CourseDetails.Name;
				if (ukolHelper != null)
					courseName = ukolHelper.GetCourseNameForUKOL(classOrCourse.CourseDetails);
				foreach (EntryEvent result in resultSets[classOrCourse])
				{
					string[] cells = ExportOEEntryEventCommon(result, columns, excludedLegsUseTimeNullSplit);
					cells[columns.Clno.Number] = controlCol.ToString();
					cells[columns.Short.Number] = classOrCourse.Name;
					cells[columns.Long.Number] = classOrCourse.Name;
					cells[columns.CourseNo.Number] = controlCols[classOrCourse].ToString();
					cells[columns.Course.Number] = courseName;
					// "0" means competitive under the given flags and "X" means non-competitive,
					// matching what ImportOE reads back.
					cells[columns.nc.Number] = result.GetCompetitive(competitiveFlags) ? "0" : "X";
					if (result.Position != null && result.Position.GotResult)
						cells[columns.Pl.Number] = result.Position.PositionOrdinal.ToString();
					if (includeClubName)
						cells[columns.ClName.Number] = result.Entry.Club;
					// DatabaseId is filled only for single-competitor entries, with the first
					// non-blank number across the chosen membership types.
					if (returnMembershipTypes != null && result.Entry.Competitors.Length == 1)
						cells[columns.DatabaseId.Number] = MembershipTypeHelper.GetFirstNonBlankMembershipNumber(returnMembershipTypes, result.Entry.Competitors[0]);
					
					csv.AddLine(cells);
				}
			}

			return csv;
		}

		/// <summary>
		/// Relay results in the same OE results layout: one line per leg runner for each team. The
		/// class name is used for the class and the course columns, and Cl. no. and Course no. both
		/// hold the class's position.
		/// </summary>
		public static CSV ExportRoutegadgetRelay(Event eventObj, bool excludedLegsUseTimeNullSplit)
		{
			int maxControls = 0;

			Dictionary<RelayClass, RelayTeam[]> resultSets = new Dictionary<RelayClass, RelayTeam[]>();
			foreach (RelayClass relayClass in RelayClass.GetClassesForEvent(eventObj))
			{
				resultSets.Add(relayClass, RelayTeam.GetResults(relayClass).ReturnValue);
				foreach (RelayTeam team in resultSets[relayClass])
				{
					foreach (EntryEvent result in team.AllEntryEvents)
					{
						// Only legs with result data count toward the control width. Lines are
						// then written for legs that should appear in results.
						if (result.GotResultData)
						{
							int cnt = 0;
							foreach (StoredSplit split in result.Result.Splits)
							{
								if (IncludeSplitAsControl(split))
									cnt++;
							}
							maxControls = Math.Max(maxControls, cnt);
						}
					}
				}
			}

			OEColumnsResults columns = new OEColumnsResults(maxControls);
			CSV csv = new CSV(columns.NumColumns);
			csv.Titles = columns.Titles;
			int controlCol = 0;
			foreach (RelayClass relayClass in resultSets.Keys)
			{
				controlCol++;
				foreach (RelayTeam team in resultSets[relayClass])
				{
					foreach (EntryEvent result in team.AllEntryEvents)
					{
						if (result.ShouldAppearInResults(false))
						{
							string[] cells = ExportOEEntryEventCommon(result, columns, excludedLegsUseTimeNullSplit);
							cells[columns.Clno.Number] = controlCol.ToString();
							cells[columns.Short.Number] = relayClass.Name;
							cells[columns.Long.Number] = relayClass.Name;
							cells[columns.CourseNo.Number] = controlCol.ToString();
							cells[columns.Course.Number] = relayClass.Name;
							// Placing and the non-competitive flag come from the team, not the leg
							// runner. Teams without a placing get "999".
							cells[columns.nc.Number] = team.NonCompetitive ? "X" : "0";
							if (team.Position != null && team.Position.GotResult)
								cells[columns.Pl.Number] = team.Position.PositionOrdinal.ToString();
							else
								cells[columns.Pl.Number] = "999";
							csv.AddLine(cells);
						}
					}
				}
			}

			return csv;
		}
		


		/// <summary>
		/// Fills the columns shared by both result exports: bib, first card, name, year, gender,
		/// total time, classifier, club, country, course length and climb, category and the control
		/// pairs. The callers then add grouping, placing and nc.
		/// </summary>
		private static string[] ExportOEEntryEventCommon(EntryEvent result, OEColumnsResults columns, bool excludedLegsUseTimeNullSplit)
		{
			string[] cells = new string[columns.NumberColumns];
			cells[columns.Stno.Number] = result.BibNumberForDisplay(true).Number;

			if (result.SiCards.Length > 0)
				cells[columns.Chip.Number] = result.SiCards[0].CardNumber.ToString();

			// Separate surname and first name are written only for single-competitor entries in
			// events that use competitor names. Otherwise the display name goes in Surname.
			if (result.Event.CombinedEvent.NameStyleType.UseCompetitorNames && result.Entry.Competitors.Length == 1)
			{
				cells[columns.Surname.Number] = result.Entry.Competitors[0].ForenameSurname.Surname;
				cells[columns.FirstName.Number] = result.Entry.Competitors[0].ForenameSurname.Forename;
			}
			else
				cells[columns.Surname.Number] = result.Entry.NameForDisplay;

			if (result.Entry.Competitors.Length == 1)
			{
				GenderDateOfBirth competitor = result.Entry.CompetitorGenderDOBs[0];
				if (competitor.DateOfBirth != null)
					cells[columns.YB.Number] = competitor.DateOfBirth.Value.Year.ToString().Substring(2);
				if (competitor.Gender.HasValue)
				{
					switch (competitor.Gender.Value)
					{
						case Gender.Female:
							{ cells[columns.S.Number] = "F"; break; }
						case Gender.Male:
							{ cells[columns.S.Number] = "M"; break; }
						default:
							{ break; }
					}
				}
			}

			if (result.Result.TotalTime != null)
				cells[columns.Time.Number] = FormatOETime(result.Result.TotalTime.Value);

			// Classifier "3" marks a disqualified result and "0" any other. ClubNo is always "1",
			// and the club text goes in City.
			cells[columns.Classifier.Number] = result.Result.Disq ? "3" : "0";
			cells[columns.ClubNo.Number] = "1";
			cells[columns.City.Number] = result.Entry.Club;

			cells[columns.Nat.Number] = result.Entry.Country;
			if (result.Class != null)
			{
				if (result.Class.CourseDetails.Distance != null)
					cells[columns.km.Number] = result.Class.CourseDetails.Distance.Value.ToString();
				if (result.Class.CourseDetails.Climb != null)
					cells[columns.m.Number] = result.Class.CourseDetails.Climb.Value.ToString();
			}

			// The category always goes to Text1, whichever Text column an import used.
			cells[columns.Text.Columns[0].Number] = result.Entry.Category;

			int i = 0;
			TimeSpan excludedTimeCumulative = TimeSpan.Zero;
			TimeSpan? finishTime = null;
			TimeSpan? lastElapsed = null;
			foreach (StoredSplit split in result.Result.Splits)
			{
				// Start and finish splits only supply times of day. Only splits passing
				// IncludeSplitAsControl become control pairs, indexed by i in order of appearance.
				if (split.CourseControlNumber != null)
				{
					if (split.CourseControlNumber.Value == CourseControl.StartControlNumber)
					{
						if (split.TimeOfDay != null)
						{
							cells[columns.Start.Number] = TimeFunctions.TimeSpanToTime(split.TimeOfDay.Value, TimeFormat, false);
							cells[columns.StartPunch.Number] = TimeFunctions.TimeSpanToTime(split.TimeOfDay.Value, TimeFormat, false);
						}
					}
					if (split.CourseControlNumber.Value == CourseControl.FinishControlNumber)
					{
						if (split.TimeOfDay != null)
							finishTime = split.TimeOfDay.Value;
					}
					if (IncludeSplitAsControl(split))
					{
						cells[columns.Controls.GetColumn(i, 0).Number] = split.PublishedCode;
						// Excluded time builds up only when excludedLegsUseTimeNullSplit is set.
						// It includes this control's own excluded time before its elapsed time is
						// written.
						if (split.ExcludedTime != null)
						{
							if (excludedLegsUseTimeNullSplit)
								excludedTimeCumulative = excludedTimeCumulative.Add(split.ExcludedTime.Value);
						}
						TimeSpan? thisElapsed = split.Elapsed;
						// A control with no elapsed time takes the previous control's time unless
						// the split is disqualified.
						if (thisElapsed == null && lastElapsed != null && !split.Disq)
							thisElapsed = lastElapsed;
						if (thisElapsed != null)
							cells[columns.Controls.GetColumn(i, 1).Number] = FormatOETime(thisElapsed.Value - excludedTimeCumulative);
						lastElapsed = thisElapsed;
						i++;
					}
				}
			}
			// Course controls holds the number of pairs actually written for this result, which
			// can be fewer than the file's pair columns.
			cells[columns.CourseControls.Number] = i.ToString();
			if (finishTime != null)
			{
				// The finish clock time also has the total excluded time taken off, so it lines up
				// with the adjusted control times.
				cells[columns.Finish.Number] = TimeFunctions.TimeSpanToTime(finishTime.Value - excludedTimeCumulative, TimeFormat, false);
				cells[columns.FinishPunch.Number] = TimeFunctions.TimeSpanToTime(finishTime.Value - excludedTimeCumulative, TimeFormat, false);
			}

			return cells;
		}

		/// <summary>
		/// A split counts as a control only if its control number lies strictly between the start
		/// and finish numbers and its published sequence is not "*".
		/// </summary>
		private static bool IncludeSplitAsControl(StoredSplit split)
		{
			return split.CourseControlNumber != null && split.CourseControlNumber.Value > CourseControl.StartControlNumber && split.CourseControlNumber.Value < CourseControl.FinishControlNumber && split.PublishedSequence != "*";
		}

		/// <summary>
		/// Formats a duration as minutes and seconds, so runs of an hour or more keep counting
		/// minutes past 59.
		/// </summary>
		private static string FormatOETime(TimeSpan? time)
		{
			return TimeFunctions.TimeSpanToTime(time, "MMM:SS");
		}




		/// <summary>
		/// Relay team export with one line per team: 23 team columns, then 11 columns per leg, then
		/// a "(may be more)" column and placing. The width allows for at least three legs, or for
		/// the longest relay class. The header row spells out exactly three leg groups.
		/// </summary>
		public static CSV ExportOS(Event eventObj)
		{
			int maxLegs = 3;
			RelayClass[] classes = RelayClass.GetClassesForEvent(eventObj);
			foreach (RelayClass relayClass in classes)
				maxLegs = Math.Max(maxLegs, relayClass.NumLegs);

			// Width is 23 team columns, 11 per leg and 2 trailing columns. For example, with three
			// legs that is 58 columns, with placing at index 57.
			CSV csv = new CSV(25 + maxLegs * 11);

			csv.AddPartLine(new[] { "Stno", "Descr", "Block", "nc", "Start", "Time", "Classifier", "Club no.", "Cl.name", "City", "Nat", "Cl. no.", "Short", "Long", "Legs", "Num1", "Num2", "Num3", "Text1", "Text2", "Text3", "Start fee", "Paid", "Surname", "First name", "YB", "S", "Start", "Finish", "Time", "Classifier", "SI card", "Rented", "Database Id", "Surname", "First name", "YB", "S", "Start", "Finish", "Time", "Classifier", "SI card", "Rented", "Database Id", "Surname", "First name", "YB", "S", "Start", "Finish", "Time", "Classifier", "SI card", "Rented", "Database Id", "(may be more) ...", "Pl" });

			int clno = 1;
			Dictionary<string, int> clubNumbers = new Dictionary<string, int>();
			foreach (RelayClass relayClass in classes)
			{
				foreach (RelayTeam team in RelayTeam.GetResults(relayClass).ReturnValue)
				{
					string[] cells = csv.CreateLineTemplate();

					cells[0] = team.TeamNumber.ToString();
					cells[3] = team.NonCompetitive ? "X" : "0";
					cells[4] = TimeFunctions.TimeSpanToTime(relayClass.MassStartTime, TimeFormat, false);
					TimeSpan? teamTime = team.GetResultTime((RelayInterimResultSettings)null);
					if (teamTime != null)
						cells[5] = FormatOETime(teamTime);
					cells[6] = team.GetTeamStatus(null) == RelayTeam.Status.ok ? "0" : "3";
					if (team.Position != null && team.Position.GotResult)
						cells[24 + relayClass.NumLegs * 11] = team.Position.PositionOrdinal.ToString();

					cells[7] = "1";
					cells[9] = team.Club;
					cells[10] = team.Country;
					// Descr numbers the teams of each club in order across all classes, because
					// the dictionary is not reset per class. For example, a club's first team gets
					// 1 and its next team gets 2.
					if (!clubNumbers.ContainsKey(team.Club))
						clubNumbers.Add(team.Club, 0);
					cells[1] = (++clubNumbers[team.Club]).ToString();
					cells[11] = clno.ToString();
					cells[12] = relayClass.Name;
					cells[13] = relayClass.Name;
					cells[14] = relayClass.NumLegs.ToString();
					for (int cnt = 1; cnt <= relayClass.NumLegs; cnt++)
					{
						EntryEvent result = team.GetResultForLegNumber(cnt);
						// Leg groups start at 23 + (leg − 1) × 11. Offsets 0 to 10 hold surname,
						// first name, year, gender, start, finish, time, classifier, card, rented
						// and database id. For example, leg 2 starts at index 34.
						if (eventObj.CombinedEvent.NameStyleType.UseCompetitorNames && result.Entry.Competitors.Length == 1)
						{
							cells[23 + (cnt - 1) * 11] = result.Entry.Competitors[0].ForenameSurname.Surname;
							cells[23 + (cnt - 1) * 11 + 1] = result.Entry.Competitors[0].ForenameSurname.Forename;
						}
						else
							cells[23 + (cnt - 1) * 11] = result.Entry.NameForDisplay;

						if (result.Entry.Competitors.Length == 1)
						{
							GenderDateOfBirth competitor = result.Entry.CompetitorGenderDOBs[0];
							if (competitor.DateOfBirth.HasValue)
								cells[23 + (cnt - 1) * 11 + 2] = (competitor.DateOfBirth.Value.Year % 100).ToString();

							if (competitor.Gender != null)
							{
								switch (competitor.Gender.Value)
								{
									case Gender.Female:
										// Female runners are written as "W" here, while the other
										// exports use "F".
										cells[23 + (cnt - 1) * 11 + 3] = "W"; break;
									case Gender.Male:
										cells[23 + (cnt - 1) * 11 + 3] = "M"; break;
								}
							}
						}

						if (result.GotResultData)
						{
							foreach (StoredSplit split in result.Result.Splits)
							{
								if (split.CourseControlNumber != null && split.CourseControlNumber.Value == CourseControl.StartControlNumber)
								{
									if (split.TimeOfDay != null)
										cells[23 + (cnt - 1) * 11 + 4] = TimeFunctions.TimeSpanToTime(split.TimeOfDay.Value, TimeFormat, false);
								}
								if (split.CourseControlNumber != null && split.CourseControlNumber.Value == CourseControl.FinishControlNumber)
								{
									if (split.TimeOfDay != null)
										cells[23 + (cnt - 1) * 11 + 5] = TimeFunctions.TimeSpanToTime(split.TimeOfDay.Value, TimeFormat, false);
								}
							}
							if (result.Result.TotalTime != null)
								cells[23 + (cnt - 1) * 11 + 6] = FormatOETime(result.Result.TotalTime);
							cells[23 + (cnt - 1) * 11 + 7] = result.Result.Disq ? "3" : "0";
						}
						if (result.SiCards.Length > 0)
						{
							cells[23 + (cnt - 1) * 11 + 8] = result.SiCards[0].CardNumber.ToString();
							// When a card is present, its Rented column is always written as "0".
							cells[23 + (cnt - 1) * 11 + 9] = "0";
						}
						// The database id uses the event's first membership type and is filled
						// only for single-competitor legs.
						if (eventObj.CombinedEvent.MembershipTypes.Length > 0 && result.Entry.Competitors.Length == 1)
							cells[23 + (cnt - 1) * 11 + 10] = result.Entry.Competitors[0].GetMembershipNumber(eventObj.CombinedEvent.MembershipTypes[0]);
					}
					csv.AddLine(cells);
				}
				// Cl. no. goes up once per relay class, so every team in the same class shares the
				// number.
				clno++;
			}

			return csv;
		}
	}
}
