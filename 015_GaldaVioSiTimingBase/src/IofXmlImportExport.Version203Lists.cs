/*
 * Reads and writes IOF XML 2.0.3 entry, start and result lists for an event. Import walks each
 * club element and checks its short name against the event's club type. It then checks each Entry
 * inside the club for start number format, bib format and card numbers, and creates each surviving
 * entry in its own database transaction. Export builds the document through paired open and close
 * calls on one XML builder, so the order of those calls fixes the nesting. Every element opened
 * must be closed before its parent is closed.
 */
using System;
using System.Xml;
using System.Collections.Generic;

using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.Constants;
using GaldaVio.SiTimingBase.MembershipTypeConfig;
using GaldaVio.GPS;

namespace GaldaVio.SiTimingBase
{
	public static partial class IofXmlImportExport
	{
		private static partial class Version203
		{
			/// <summary>
			/// Imports individual entries grouped by club. An error stops the whole import only for
			/// a Combined Event or an unsupported mode. Otherwise errors are recorded on the result
			/// and processing continues entry by entry.
			/// </summary>
			public static void ImportEntryListIndividual(EntryEventKey entryEventKey, ProcessingResultWithCount result, XmlNodeList objClubs, EntriesImportModeExtended modeExtended)
			{
				// Checked before any mode handling, so a Combined Event never reaches DeleteAll
				// and nothing is deleted.
				if (!modeExtended.ShouldUpdateEntryMasters)
				{
					result.AddError("Invalid to use this version of IOF XML on a Combined Event.");
					return;
				}
				
				// For DeleteExistingThenAddAll, the import goes ahead only if DeleteAll returns
				// true. Any mode other than the two listed records an error and imports nothing.
				bool alwaysDoImport; switch (modeExtended.Mode)
				{
					case EntriesImportMode.DeleteExistingThenAddAll: alwaysDoImport = EntriesImportHelper.DeleteAll(entryEventKey.Event, result); break;
					case EntriesImportMode.AddAll: alwaysDoImport = true; break;
					default: alwaysDoImport = false; result.AddError("Invalid entries import mode for this version of IOF XML: " + modeExtended.Mode.ToString().FormatEnumName()); break;
				}
				
				if (alwaysDoImport)
				{
					// Created once per import and handed to every entry's creation step. The
					// duplicate-card check below reads this list, so it spans all clubs in the
					// file and not just the current entry.
					var importedCardNumbers = new List<int>();
					
					foreach (XmlElement clubElement in objClubs)
					{
						// Stays empty when the event has no club type configured, so club names in
						// the file are then ignored.
						var club = string.Empty;
						if (entryEventKey.Event.CombinedEvent.ClubType != null)
						{
							club = clubElement.getNodeValue("Club/ShortName");
							if (!string.IsNullOrEmpty(club))
							{
								// Too long is reported but not fatal. With MaxLength 3, "ABCDE"
								// becomes "ABC" and the entry is still imported.
								if (club.Length > entryEventKey.Event.CombinedEvent.ClubType.MaxLength)
								{
									result.AddError(entryEventKey.Event.CombinedEvent.ClubType.Label + " is too long and has been truncated: " + club);
									club = club.Substring(0, entryEventKey.Event.CombinedEvent.ClubType.MaxLength);
								}
								
								// Upper-casing comes before validation, so ValidateClub sees the
								// form that will be stored.
								if (entryEventKey.Event.CombinedEvent.ClubType.CapsLock)
									club = club.ToUpper();
								
								// An invalid club is blanked rather than skipping the entry; the
								// person is imported without a club.
								if (!ClubTypeConfigHelper.ValidateClub(entryEventKey.Event.CombinedEvent.ClubType, club))
								{
									result.AddError(entryEventKey.Event.CombinedEvent.ClubType.Label + " is invalid: " + club);
									club = string.Empty;
								}
							}
						}
						
						// Read once per club and passed to every entry in it. The value comes from
						// the value attribute of Club/CountryId.
						var countryFromClub = IofXmlImportExport.ConvertCountryCode(clubElement.getAttributeValue("Club/CountryId", "value"));
						
						foreach (XmlElement entryElement in clubElement.GetElementsByTagName("Entry"))
						{
							var skipEntry = false;
							
							// Bib colour is not carried by this format, so only the number is
							// checked.
							BibNumberAndColour entryMasterBibNumber = new BibNumberAndColour(entryElement.getNodeValue("StartNumber"), null);
							// Every check in this loop body runs even after an earlier one fails,
							// so each problem with an entry is reported before it is skipped.
							string entryMasterStartNumberResult = BibNumberTable.ValidateBibNumberFormatOnly(entryEventKey.Event.CombinedEvent.BibNumberTypeEntry, entryMasterBibNumber);
							if (!string.IsNullOrEmpty(entryMasterStartNumberResult))
							{
								result.AddError(entryMasterStartNumberResult);
								// True means this entry
								// fails a check and is skipped, not imported.
								skipEntry = true; // do not import
							}
							
							BibNumberAndColour entryEventBibNumber = new BibNumberAndColour(entryElement.getNodeValue("BibNumber"), null);
							string entryEventBibNumberResult = BibNumberTable.ValidateBibNumberFormatOnly(entryEventKey.Event.BibNumberTypeEntryEvent, entryEventBibNumber);
							if (!string.IsNullOrEmpty(entryEventBibNumberResult))
							{
								result.AddError(entryEventBibNumberResult);
								skipEntry = true; // do not import
							}

							// Only the cards that pass every check go into this list.
							var cardNumbers = new List<int>();
							foreach (XmlElement cardElement in entryElement.GetElementsByTagName("CCard"))
							{
								var siCardStr = cardElement.getNodeValue("CCardId");
								if (!string.IsNullOrEmpty(siCardStr))
								{
									int siCard;
									// A card that does not parse, or whose type the event does not
									// allow, is only dropped with an error; the entry is still
									// imported with its other cards. A card already in the shared
									// list rejects the whole entry.
									if (!CardNumber.TryParse(siCardStr, out siCard))
									{
										result.AddError("SI-Card not a valid number: " + siCardStr);
									}
									else if (!entryEventKey.Event.CardTypesAllowed.HasFlag(CardNumber.CardType(siCard).Value))
									{
										result.AddError("SI-Card is not an allowed type for this event: " + siCardStr);
									}
									else if (importedCardNumbers.Contains(siCard))
									{
										result.AddError(siCardStr + " already found in the file.");
										skipEntry = true; // do not import
									}
									else
									{
										cardNumbers.Add(siCard);
									}
								}
							}
							
							// Skipped entries are counted on the result, so the processed count
							// still covers every Entry element in the file.
							if (skipEntry)
							{
								result.AddProcessed(ProcessingResultWithCount.CountType.Skipped);
								continue;
							}
							
							// One transaction per entry: CreateEntry (IofXmlImportExport.Version203EntriesAndVersion30CourseData.cs) saves the
							// entry, its competitor, its event entry and its cards.
							EntryImportStatus importStatus = new EntryImportStatus { entryEventKey = entryEventKey, result = result };
							EntryCreation entryCreation = new EntryCreation
							{
								entryElementHolder = new EntryElementHolder { entryElement = entryElement },
								clubInfo = new ClubInfo { club = club, countryFromClub = countryFromClub },
								importedCards = new ImportedCards { importedCardNumbers = importedCardNumbers },
								importStatus = importStatus,
								entryMasterBibNumber = entryMasterBibNumber,
								entryEventBibNumber = entryEventBibNumber,
								cardNumbers = cardNumbers
							};
							// The import status object, shared with the creation step, supplies
							// the two methods given to RunTransaction; by their names they record
							// the entry's success or failure on the same result.
							entryEventKey.Event.Database.RunTransaction(entryCreation.CreateEntry, importStatus.AddSuccess, importStatus.AddFailure);
						}
					}
				}
			}
			
			/// <summary>
			/// Returns false only for two or more membership types, with an error. One type is
			/// returned as is. An empty array returns true with a null type, so callers must accept
			/// null as meaning no membership type.
			/// </summary>
			public static bool TryGetSingleMembershipType(ProcessingResult result, MembershipTypeConfig.MembershipTypeConfig[] membershipTypes, out MembershipTypeConfig.MembershipTypeConfig singleMembershipType)
			{
				if (membershipTypes.Length >= 2)
				{
					result.AddError("Version " + IofXmlImportExport.FormatVersionNumber(IofXmlImportExport.Version.TwoPointZeroPointThree) + " does not support multiple membership types.");
					singleMembershipType = null;
					return false;
				}
				if (membershipTypes.Length == 1)
				{
					singleMembershipType = membershipTypes[0];
					return true;
				}
				
				singleMembershipType = null;
				return true;
			}
			
			/// <summary>
			/// Builds an EntryList with one ClubEntry per club name. Individual entries come from
			/// the selected course classes. Relay teams are added only for relay events. Clubs are
			/// written in sorted order, and each one holds its individual entries first, then its
			/// relay teams.
			/// </summary>
			public static XmlDocument ExportEntryList(Event eventObj, MembershipTypeConfig.MembershipTypeConfig membershipType, ICourseClass[] selectedCourseClasses, RelayClass[] selectedRelayClasses, bool attemptGenderDobFromCategory)
			{
				var xml = new XML();
				// The root carries the xsi namespace and the schema location attribute in that
				// namespace.
				xml.openXmlElement("EntryList", null);
				xml.addNamespace("xsi", "http://www.w3.org/2001/XMLSchema-instance");
				xml.addAttribute("noNamespaceSchemaLocation", "IOFData.xsd", "xsi");
				
				xml.openXmlElement("IOFVersion", null);
				xml.addAttribute("version", "2.0.3");
				xml.closeXmlElement();
				
				// The list of club keys holds club names.
				// Individual entries and relay teams share the same key list, so a club with both
				// kinds gets a single ClubEntry holding both.
				var clubs = new List<CaseInsensitiveString>();
				// Maps each club to its individual entries in the order they were read. A null
				// class array leaves this empty, so only relay clubs can appear.
				var clubEntries = new Dictionary<CaseInsensitiveString, List<EntryEvent>>();
				if (selectedCourseClasses != null)
				{
					foreach (var courseClass in selectedCourseClasses)
					{
						foreach (var entry in courseClass.GetEntries())
						{
							var clubKey = new CaseInsensitiveString(entry.Entry.Club);
							if (!clubs.Contains(clubKey))
							{
								clubs.Add(clubKey);
							}
							if (!clubEntries.ContainsKey(clubKey))
							{
								clubEntries.Add(clubKey, new List<EntryEvent>());
							}
							clubEntries[clubKey].Add(entry);
						}
					}
				}
				
				{
					var relayClubTeams = new Dictionary<CaseInsensitiveString, List<RelayTeam>>();
					// Relay teams are gathered only when the event is a relay and classes were
					// passed; otherwise the dictionary stays empty and the relay block below
					// writes nothing.
					if (eventObj.IsRelay && selectedRelayClasses != null)
					{
						foreach (var relayClass in selectedRelayClasses)
						{
							foreach (var teamObject in RelayTeam.GetTeamsInClass(relayClass))
							{
								var clubKey = new CaseInsensitiveString(teamObject.Club);
								
								if (!clubs.Contains(clubKey))
								{
									clubs.Add(clubKey);
								}
								if (!relayClubTeams.ContainsKey(clubKey))
								{
									relayClubTeams.Add(clubKey, new List<RelayTeam>());
								}
								relayClubTeams[clubKey].Add(teamObject);
							}
						}
					}
					// Sort this clubs list by name
					var clubsSortedByName = clubs.ToArray();
					// Sorting uses CaseInsensitiveString's own comparison, and the dictionaries
					// are looked up with the same keys.
					Array.Sort(clubsSortedByName);
					
					foreach (var club in clubsSortedByName)
					{
						// Every club gets an empty ClubId and the fixed country value "other";
						// real country data is not exported here.
						xml.openXmlElement("ClubEntry", null);
						xml.openXmlElement("Club", null);
						xml.addXmlElement("ClubId", "");
						xml.addXmlElement("ShortName", club.Value);
						xml.openXmlElement("CountryId", null);
						xml.addAttribute("value", "other");
						xml.closeXmlElement();
						xml.closeXmlElement();
						
						if (clubEntries.ContainsKey(club))
						{
							foreach (var entry in clubEntries[club])
							{
								// nonCompetitor is Y when the entry is not competitive for
								// results, and N otherwise.
								xml.openXmlElement("Entry", null);
								if (!entry.GetCompetitive(CompetitiveFlags.Results))
								{
									xml.addAttribute("nonCompetitor", "Y");
								}
								else
								{
									xml.addAttribute("nonCompetitor", "N");
								}
								ExportPerson(xml, membershipType, entry.Entry, attemptGenderDobFromCategory);

								// An entry with no cards still gets one CCard with an empty id, so
								// every exported entry carries at least one CCard element.
								if (entry.SiCards.Length == 0)
								{
									xml.openXmlElement("CCard", null);
									xml.addXmlElement("CCardId", "");
									xml.openXmlElement("PunchingUnitType", null);
									xml.addAttribute("value", PunchingSystem);
									xml.closeXmlElement();
									xml.closeXmlElement();
								}
								else
								{
									foreach (var siCard in entry.SiCards)
									{
										xml.openXmlElement("CCard", null);
										xml.addXmlElement("CCardId", siCard.CardNumber.ToString());
										xml.openXmlElement("PunchingUnitType", null);
										xml.addAttribute("value", PunchingSystem);
										xml.closeXmlElement();
										xml.closeXmlElement();
									}
								}
								// EntryClass is omitted for an entry with no class.
								if (entry.Class != null)
								{
									xml.openXmlElement("EntryClass", null);
									xml.addXmlElement("ClassShortName", entry.Class.Name);
									xml.closeXmlElement();
								}
								
								// AllocationControl is written only when the event uses allocated
								// start times.
								if (eventObj.UseAllocatedStartTimes)
								{
									xml.openXmlElement("AllocationControl", null);
									
									xml.openXmlElement("AllocationControlType", null);
									// No preference, or Any, maps to "other". Middle, Punching and
									// Manual map to "normal". Early and VeryEarly map to
									// "earlyStart", and Late and VeryLate map to "lateStart". Any
									// other value throws, which ends the whole export without
									// returning a document.
									if (!entry.StartTimePref.HasValue || (entry.StartTimePref == StartTimePreference.Any) && entry.StartTimePref.HasValue)
									{
										xml.addAttribute("value", "other");
									}
									else if ((entry.StartTimePref == StartTimePreference.Middle) && entry.StartTimePref.HasValue)
									{
										xml.addAttribute("value", "normal");
									}
									else if ((entry.StartTimePref == StartTimePreference.Early) || (entry.StartTimePref == StartTimePreference.VeryEarly))
									{
										xml.addAttribute("value", "earlyStart");
									}
									else if ((entry.StartTimePref == StartTimePreference.Late) || (entry.StartTimePref == StartTimePreference.VeryLate))
									{
										xml.addAttribute("value", "lateStart");
									}
									else if ((entry.StartTimePref == StartTimePreference.Punching) || (entry.StartTimePref == StartTimePreference.Manual))
									{
										xml.addAttribute("value", "normal");
									}
									else
									{
										throw new System.ApplicationException("Unknown start time preference:" + entry.StartTimePref.Value.ToString());
									}
									xml.closeXmlElement();
									
									xml.closeXmlElement();
								}
								
								// EntryDate is always written with an empty Date.
								xml.openXmlElement("EntryDate", null);
								xml.addXmlElement("Date", "");
								xml.closeXmlElement();
								
								// Closes the Entry opened for this individual entry.
								xml.closeXmlElement();
							}
						}
						
						if (relayClubTeams.ContainsKey(club))
						{
							foreach (var team in relayClubTeams[club])
							{
								// A relay team is written as one Entry element holding every team
								// member.
								xml.openXmlElement("Entry", null);
								if (team.NonCompetitive)
								{
									xml.addAttribute("nonCompetitor", "Y");
								}
								else
								{
									xml.addAttribute("nonCompetitor", "N");
								}
								
								xml.addXmlElement("TeamName", team.TeamName);
								
								// Each member gets a person block and cards, then TeamSequence set
								// to the member's leg number.
								foreach (var entry in team.AllEntryEvents)
								{
									ExportPerson(xml, membershipType, entry.Entry, attemptGenderDobFromCategory);

									if (entry.SiCards.Length == 0)
									{
										xml.openXmlElement("CCard", null);
										xml.addXmlElement("CCardId", "");
										xml.openXmlElement("PunchingUnitType", null);
										xml.addAttribute("value", PunchingSystem);
										xml.closeXmlElement();
										xml.closeXmlElement();
									}
									else
									{
										foreach (var siCard in entry.SiCards)
										{
											xml.openXmlElement("CCard", null);
											xml.addXmlElement("CCardId", siCard.CardNumber.ToString());
											xml.openXmlElement("PunchingUnitType", null);
											xml.addAttribute("value", PunchingSystem);
											xml.closeXmlElement();
											xml.closeXmlElement();
										}
									}
									xml.addXmlElement("TeamSequence", entry.RelayLegAndParallelNumber.LegNumber.ToString());
								}
								// Unlike individual entries, a team always has EntryClass, taken
								// from its relay class.
								xml.openXmlElement("EntryClass", null);
								xml.addXmlElement("ClassShortName", team.RelayClass.Name);
								xml.closeXmlElement();
								
								xml.openXmlElement("EntryDate", null);
								xml.addXmlElement("Date", "");
								xml.closeXmlElement();

								xml.closeXmlElement();
							}
						}
						
						// Closes this club's ClubEntry after both its individual entries and its
						// relay teams.
						xml.closeXmlElement();
					}
					
					// Closes the EntryList root before the document is returned.
					xml.closeXmlElement();
					return xml.getXmlDocument();
				}
			}
			
			/// <summary>
			/// Builds a StartList with one ClassStart per selected class. Entries are written in
			/// start list time order.
			/// </summary>
			public static XmlDocument ExportStartList(Event eventObj, MembershipTypeConfig.MembershipTypeConfig membershipType, ICourseClass[] selectedCourseClasses, bool attemptGenderDobFromCategory)
			{
				var xml = new XML();
				xml.openXmlElement("StartList", null);
				xml.addNamespace("xsi", "http://www.w3.org/2001/XMLSchema-instance");
				xml.addAttribute("noNamespaceSchemaLocation", "IOFData.xsd", "xsi");
				
				xml.openXmlElement("IOFVersion", null);
				xml.addAttribute("version", "2.0.3");
				xml.closeXmlElement();
				
				foreach (var classData in selectedCourseClasses)
				{
					xml.openXmlElement("ClassStart", null);
					xml.addXmlElement("ClassShortName", classData.Name);
					
					var sortedEntries = classData.GetEntries();
					// Sorting happens on the array returned by GetEntries, using the
					// start-list-time order of the entry event sorter for this event.
					Array.Sort(sortedEntries, new EntryEvent.EntryEventSorter(eventObj, EntryEvent.SortOrder.StartListTime));
					
					foreach (EntryEvent entry in sortedEntries)
					{
						// Entries without a start list time are left out, and their class still
						// gets a ClassStart.
						if (entry.StartListTime.HasValue)
						{
							xml.openXmlElement("PersonStart", null);
							ExportPerson(xml, membershipType, entry.Entry, attemptGenderDobFromCategory);
							
							xml.openXmlElement("Club", null);
							xml.addXmlElement("ClubId", "");
							xml.addXmlElement("ShortName", entry.Entry.Club);
							xml.openXmlElement("CountryId", null);
							xml.addAttribute("value", "other");
							xml.closeXmlElement();
							xml.closeXmlElement();
							
							xml.openXmlElement("Start", null);
							
							// StartNumber comes from the entry's own bib and BibNumber from the
							// event entry's bib. Each is written only when its bib type is
							// configured and the number is non-empty.
							if (eventObj.CombinedEvent.BibNumberTypeEntry != null && !string.IsNullOrEmpty(entry.Entry.BibNumberAndColour.Number))
							{
								xml.addXmlElement("StartNumber", entry.Entry.BibNumberAndColour.Number);
							}
							if (eventObj.BibNumberTypeEntryEvent != null && !string.IsNullOrEmpty(entry.BibNumberAndColour.Number))
							{
								xml.addXmlElement("BibNumber", entry.BibNumberAndColour.Number);
							}
							
							if (entry.SiCards.Length == 0)
							{
								xml.openXmlElement("CCard", null);
								xml.addXmlElement("CCardId", "");
								xml.openXmlElement("PunchingUnitType", null);
								xml.addAttribute("value", PunchingSystem);
								xml.closeXmlElement();
								xml.closeXmlElement();
							}
							else
							{
								foreach (var siCard in entry.SiCards)
								{
									xml.openXmlElement("CCard", null);
									xml.addXmlElement("CCardId", siCard.CardNumber.ToString());
									xml.openXmlElement("PunchingUnitType", null);
									xml.addAttribute("value", PunchingSystem);
									xml.closeXmlElement();
									xml.closeXmlElement();
								}
							}
							
							xml.openXmlElement("StartTime", null);
							
							xml.openXmlElement("Clock", null);
							// The clock format attribute and the formatted time both use the
							// Display format type, so they describe the same text.
							xml.addAttribute("clockFormat", eventObj.CombinedEvent.TimeFormatTimeOfDay(TimeFormatType.Display));
							xml.addValue(eventObj.FormatTimespanTimeOfDay(TimeFormatType.Display, entry.StartListTime, false));
							xml.closeXmlElement();

							xml.closeXmlElement();

							// With a distance but no units the unit defaults to "km". With no
							// distance at all, CourseLength is written as "0" with no unit
							// attribute.
							if (classData.CourseDetails.Distance != null)
							{
								xml.openXmlElement("CourseLength", null);
								if (classData.CourseDetails.Distance.Units.HasValue)
								{
									xml.addAttribute("unit", classData.CourseDetails.Distance.Units.Value.ToString());
								}
								else
								{
									xml.addAttribute("unit", "km");
								}
								xml.addValue(classData.CourseDetails.Distance.Value.ToString());
								xml.closeXmlElement();
							}
							else
							{
								xml.addXmlElement("CourseLength", "0");
							}
							// Closes Start, then PersonStart.
							xml.closeXmlElement();
							
							xml.closeXmlElement();
						}
					}
					// Closes ClassStart once all of this class's entries are written.
					xml.closeXmlElement();
				}
				
				xml.closeXmlElement();
				return xml.getXmlDocument();
			}
			
			/// <summary>
			/// Builds a ResultList: event details first, then every relay class, then every course
			/// class. Either class array may be null, and that part is then skipped.
			/// </summary>
			public static XmlDocument ExportResultList(Event eventObj, MembershipTypeConfig.MembershipTypeConfig membershipType, CompetitiveFlags competitiveFlags, ICourseClass[] selectedCourseClasses, RelayClass[] selectedRelayClasses, bool attemptGenderDobFromCategory)
			{
				var xml = new XML();
				xml.openXmlElement("ResultList", null);
				xml.addNamespace("xsi", "http://www.w3.org/2001/XMLSchema-instance");
				xml.addAttribute("noNamespaceSchemaLocation", "IOFData.xsd", "xsi");
				
				xml.openXmlElement("IOFVersion", null);
				xml.addAttribute("version", "2.0.3");
				xml.closeXmlElement();
				
				// Event details are written once, before any class results.
				ExportEvent(xml, eventObj);
				
				if (selectedRelayClasses != null)
				{
					foreach (var relayClass in selectedRelayClasses)
					{
						ExportResultListRelayClass(xml, membershipType, relayClass, attemptGenderDobFromCategory);
					}
				}
				if (selectedCourseClasses != null)
				{
					foreach (var courseClass in selectedCourseClasses)
					{
						ExportResultListClass(xml, membershipType, competitiveFlags, courseClass, attemptGenderDobFromCategory);
					}
				}
				
				xml.closeXmlElement();
				return xml.getXmlDocument();
			}
			
			/// <summary>
			/// Writes one ClassResult for a course class. Entries come in the order GetResults
			/// returns them for the given competitive flags, and leg positions are not calculated.
			/// </summary>
			private static void ExportResultListClass(XML xml, MembershipTypeConfig.MembershipTypeConfig membershipType, CompetitiveFlags competitiveFlags, ICourseClass courseClass, bool attemptGenderDobFromCategory)
			{
				xml.openXmlElement("ClassResult", null);
				xml.addXmlElement("ClassShortName", courseClass.Name);
				
				var entries = EntryEvent.GetResults
				(
					courseClass, competitiveFlag: competitiveFlags,
					calcLegPositions: CalcLegPositions.No
				).ReturnValue;
				foreach (var entry in entries)
				{
					// Passes null as the leg, since individual class results have none.
					ExportPersonResult(xml, membershipType, competitiveFlags, attemptGenderDobFromCategory, entry, null);
				}

				xml.closeXmlElement();
			}
			
			/// <summary>
			/// Writes one ClassResult for a relay class, with a TeamResult for each team in the
			/// order RelayTeam.GetResults returns them, followed by each member's person result.
			/// </summary>
			private static void ExportResultListRelayClass(XML xml, MembershipTypeConfig.MembershipTypeConfig membershipType, RelayClass relayClass, bool attemptGenderDobFromCategory)
			{
				xml.openXmlElement("ClassResult", null);
				xml.addXmlElement("ClassShortName", relayClass.Name);
				
				foreach (var teamOnCourse in RelayTeam.GetResults(relayClass).ReturnValue)
				{
					xml.openXmlElement("TeamResult", null);
					xml.addXmlElement("TeamName", teamOnCourse.TeamName);
					
					xml.openXmlElement("CountryId", null);
					// A team with no country gets "other".
					if (!string.IsNullOrEmpty(teamOnCourse.Country))
					{
						xml.addAttribute("value", teamOnCourse.Country);
					}
					else
					{
						xml.addAttribute("value", "other");
					}
					xml.closeXmlElement();
					
					xml.addXmlElement("StartNumber", teamOnCourse.TeamNumber.ToString());
					
					var time = teamOnCourse.GetResultTime();
					// Time is left out entirely when the team has no result time.
					if (time != null)
					{
						xml.openXmlElement("Time", null);
						xml.addAttribute("timeFormat", relayClass.Event.CombinedEvent.TimeFormat(TimeFormatType.Display));
						xml.addValue(relayClass.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, time));
						xml.closeXmlElement();
					}
					
					// A position is written only when the team has a result and is competitive; a
					// non-competitive team with a result gets an empty ResultPosition.
					if (teamOnCourse.Position.GotResult && !teamOnCourse.NonCompetitive)
					{
						xml.addXmlElement("ResultPosition", teamOnCourse.Position.ToString());
					}
					else
					{
						xml.addXmlElement("ResultPosition", "");
					}
					xml.addXmlElementWithAttribute("TeamStatus", null, "value", Version203.IofXmlStatus(teamOnCourse));
					
					foreach (var entry in teamOnCourse.AllEntryEvents)
					{
						// Members are always exported with the Results flag, whatever flags the
						// caller passed, together with their leg number.
						ExportPersonResult(xml, membershipType, CompetitiveFlags.Results, attemptGenderDobFromCategory, entry, entry.RelayLegAndParallelNumber.LegNumber);
					}

					// Closes the TeamResult after all members.
					xml.closeXmlElement();
				}

				xml.closeXmlElement();
			}
		}
	}
}
