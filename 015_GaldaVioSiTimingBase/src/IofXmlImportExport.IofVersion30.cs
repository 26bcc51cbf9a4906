/*
 * Builds an IOF 3.0 start list as an XML document from an event's selected relay and individual
 * classes. ExportStartList exports the event element first, then adds one ClassStart per selected
 * relay class (teams, each with per-member leg starts), then one per selected course class
 * (individual starts sorted by start-list time), and passes the assembled StartList to ToXml.
 * Person and club elements come from ExportPerson and ExportClub, which all receive the same
 * ProcessingResult. Start times are built by adding a time-of-day offset to the event date.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.GPS;
using GaldaVio.SiTimingBase.IOF;
using GaldaVio.SiTimingBase.MembershipTypeConfig;
using ClassSchema = GaldaVio.SiTimingBase.IOF.Class;

namespace GaldaVio.SiTimingBase
{
	public static partial class IofXmlImportExport
	{
		private static partial class Version30
		{
			/// <summary>
			/// Either class array may be null or empty, in which case that section is skipped;
			/// relay classes always come before course classes in the output, and with both empty
			/// the start list has an empty ClassStart array.
			/// </summary>
			public static XmlDocument ExportStartList(Application application, Event eventObj, MembershipTypeConfig.MembershipTypeConfig[] membershipTypes,
				ProcessingResult result, RelayClass[] selectedRelayClasses, ICourseClass[] selectedCourseClasses,
				bool attemptGenderDobFromCategory,
				bool eventorVersion, bool includeCombinedEventDetails)
			{
				StartList outputXml = new StartList();
				outputXml.Event = ExportEvent(eventObj, includeCombinedEventDetails);
				List<ClassStart> classStarts = new List<ClassStart>();
				if (selectedRelayClasses != null && selectedRelayClasses.Length > 0)
				{
					foreach (RelayClass relayClass in selectedRelayClasses)
					{
						ClassStart classStart = new ClassStart();
						classStart.Class = new GaldaVio.SiTimingBase.IOF.Class();
						classStart.Class.Name = relayClass.Name;
						List<Leg> legs = new List<Leg>();
						// Legs are numbered from 1 to NumLegs inclusive, giving one Leg element
						// per leg; maxNumberOfCompetitors is set only for parallel legs, so
						// Parallel 2 writes "2" and Parallel 1 leaves it unset.
						for (int legNum = 1; legNum <= relayClass.NumLegs; legNum++)
						{
							RelayClassConfig.RelayLegConfig legConfig = relayClass.GetLegConfig(legNum);
							Leg leg = new Leg();
							if (legConfig.Parallel > 1)
							{
								leg.maxNumberOfCompetitors = legConfig.Parallel.ToString();
							}
							legs.Add(leg);
						}
						classStart.Class.Leg = legs.ToArray();
						List<TeamStart> teamStarts = new List<TeamStart>();
						foreach (RelayTeam team in RelayTeam.GetTeamsInClass(relayClass))
						{
							TeamStart teamStart = new TeamStart();
							// EntryId is written only when the team has an entry-system id.
							if (team.EntrySystemId != null)
							{
								teamStart.EntryId = new Id();
								teamStart.EntryId.Value = team.EntrySystemId.Value.ToString();
							}
							teamStart.BibNumber = team.TeamNumber.ToString();
							teamStart.Name = team.TeamName;
							// ExportClub can return null, in which case the team is written
							// without an Organisation.
							Organisation organisation = ExportClub(eventObj, result, team.Club, eventorVersion);
							if (organisation != null)
							{
								teamStart.Organisation = new Organisation[] {organisation};
							}
							List<TeamMemberStart> teamMemberStarts = new List<TeamMemberStart>();
							foreach (EntryEvent entry in team.AllEntryEvents)
							{
								TeamMemberStart teamMemberStart = new TeamMemberStart();
								teamMemberStart.Person =
									ExportPerson(membershipTypes, result, entry.Entry, attemptGenderDobFromCategory, eventorVersion);
								// Each team member gets exactly one race start, for the leg it is
								// entered on.
								teamMemberStart.Start = new TeamMemberRaceStart[1];
								teamMemberStart.Start[0] = new TeamMemberRaceStart();
								teamMemberStart.Start[0].Leg = entry.RelayLegAndParallelNumber.LegNumber.ToString();
								// LegOrder is written only on parallel legs: a member on leg 3,
								// parallel number 2 gets Leg "3" and LegOrder "2", while on a
								// non-parallel leg only Leg "3" is written.
								if (relayClass.GetLegConfig(entry.RelayLegAndParallelNumber.LegNumber).Parallel > 1)
								{
									teamMemberStart.Start[0].LegOrder = entry.RelayLegAndParallelNumber.ParallelNumber.ToString();
								}
								teamMemberStart.Start[0].BibNumber = entry.BibNumberForDisplay(true).Number;
								// Only first-leg runners get a start time, taken from the mass
								// start as event date plus the MassStartTime offset; later legs
								// are written without one.
								if (relayClass.MassStartTime != null && entry.RelayLegAndParallelNumber.LegNumber == 1)
								{
									teamMemberStart.Start[0].StartTime = eventObj.Date + relayClass.MassStartTime.Value;
								}
                                // Course details are added only when the entry has a class. Length
                                // and climb are set only when the measurement converts to metres;
                                // MeasurementToMetres is called once to test and again for the
                                // value.
                                if (entry.Class != null)
                                {
	                                teamMemberStart.Start[0].Course = new SimpleCourse();
	                                teamMemberStart.Start[0].Course.Name = entry.Class.Course.Name;
	                                if (entry.Class.Course.Distance != null)
	                                {
		                                if (MeasurementsHelper.MeasurementToMetres(entry.Class.Course.Distance) != null)
		                                {
			                                teamMemberStart.Start[0].Course.Length =
				                                MeasurementsHelper.MeasurementToMetres(entry.Class.Course.Distance).Value;
		                                }
	                                }
	                                if (entry.Class.Course.Climb != null)
	                                {
		                                if (MeasurementsHelper.MeasurementToMetres(entry.Class.Course.Climb) != null)
		                                {
			                                teamMemberStart.Start[0].Course.Climb =
				                                MeasurementsHelper.MeasurementToMetres(entry.Class.Course.Climb).Value;
		                                }
	                                }
	                                // NumberOfControls is written only when the course has exactly
	                                // one variant, using that variant's count of controls between
	                                // start and finish.
	                                if (entry.Class.Course.Variants.Length == 1)
	                                {
		                                teamMemberStart.Start[0].Course.NumberOfControls =
			                                entry.Class.Course.Variants[0].CountControlsBetweenStartAndFinish.ToString();
	                                }
                                }

                                List<ControlCard> controlCards = new List<ControlCard>();
								// Each SiCard becomes one ControlCard tagged with the shared
								// PunchingSystem; an entry with no cards gets an empty array.
								foreach (SiCard siCard in entry.SiCards)
								{
									ControlCard controlCard = new ControlCard();
									controlCard.punchingSystem = PunchingSystem;
									controlCard.Value = siCard.CardNumber.ToString();
									controlCards.Add(controlCard);
								}
								teamMemberStart.Start[0].ControlCard = controlCards.ToArray();
								teamMemberStarts.Add(teamMemberStart);
							}
							teamStart.TeamMemberStart = teamMemberStarts.ToArray();
							teamStarts.Add(teamStart);
						}

						classStart.TeamStart = teamStarts.ToArray();
						classStarts.Add(classStart);
					}
				}
				if (selectedCourseClasses != null && selectedCourseClasses.Length > 0)
				{
					foreach (ICourseClass courseClass in selectedCourseClasses)
					{
						ClassStart classStart = new ClassStart();
						classStart.Class = new GaldaVio.SiTimingBase.IOF.Class();
						classStart.Class.Name = courseClass.Name;
						List<PersonStart> personStarts = new List<PersonStart>();
						// Entries are sorted in place by start-list time with the class's event,
						// so persons appear in start order.
						EntryEvent[] entries = courseClass.GetEntries(null);
						Array.Sort(entries,
							new EntryEvent.EntryEventSorter(courseClass.Event,
								new EntryEvent.SortOrder[] {EntryEvent.SortOrder.StartListTime}));
						foreach (EntryEvent entry in entries)
						{
							PersonStart personStart = new PersonStart();
							personStart.Person = ExportPerson(membershipTypes, result, entry.Entry, attemptGenderDobFromCategory, eventorVersion);
							personStart.Organisation = ExportClub(eventObj, result, entry.Entry.Club, eventorVersion);
							PersonRaceStart start = new PersonRaceStart();
							// raceNumber is written only for a combined event that is not a single
							// event, and only when includeCombinedEventDetails is set.
							if (!entry.Event.CombinedEvent.IsSingleEvent)
							{
								if (includeCombinedEventDetails)
								{
									start.raceNumber = entry.Event.CombinedEventOrder.ToString();
								}
							}
							// Bib numbers are written only when the event's BibNumberApplies(true)
							// returns true.
							if (courseClass.Event.BibNumberApplies(true))
							{
								start.BibNumber = entry.BibNumberForDisplay(true).Number;
							}
							List<ControlCard> controlCards = new List<ControlCard>();
							foreach (SiCard siCard in entry.SiCards)
							{
								ControlCard controlCard = new ControlCard();
								controlCard.punchingSystem = PunchingSystem;
								controlCard.Value = siCard.CardNumber.ToString();
								controlCards.Add(controlCard);
							}
							start.ControlCard = controlCards.ToArray();
							// Entries with no start-list time get no StartTime; otherwise an
							// offset of 10:30 on the event date gives a start at 10:30 on that
							// day.
							if (entry.StartListTime != null)
							{
								start.StartTime = eventObj.Date + entry.StartListTime.Value;
							}
							personStart.Start = new PersonRaceStart[] {start};
							personStarts.Add(personStart);
						}
						classStart.PersonStart = personStarts.ToArray();
						classStarts.Add(classStart);
					}
				}
				outputXml.ClassStart = classStarts.ToArray();
				// The finished StartList object is turned into the returned XmlDocument by ToXml.
				return ToXml(application, outputXml);
			}
		}
	}
}
