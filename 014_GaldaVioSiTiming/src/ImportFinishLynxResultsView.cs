/*
 * Imports a comma-separated results file for one class: the header row carries a class number, a
 * class name and a start time, and each data row carries a position, a number and a time taken.
 * ReadFile maps the header's class number onto the event's relay or individual class list and
 * stores the start time as that class's mass start time when it has changed. For each row it then
 * finds the matching team or entry and replaces that entry's external finish time and position
 * values. Header problems end the import and bad rows are skipped, with each problem written to
 * the view's log window; exceptions that escape are logged the same way through LogException.
 */
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System;

namespace GaldaVio.SiTiming
{
	//------------------ IMPORT FINISHLYNX RESULTS VIEW ------------------

	public class ImportFinishLynxResultsView : View<SiTiming>, IReadFileView
	{
		private TextBoxBrowseFile filename;
		private LogWindow logWindow;

		// Constructor

		public ImportFinishLynxResultsView(SiTiming application, View parentView)
			: base(application, parentView, false)
		{
		}

		/// <summary>
		/// Builds a file picker limited to .lif files, a button bound to the read-file action, and
		/// the log window that ReadFile and LogException write to.
		/// </summary>
		protected override void DelayedBuild()
		{
			filename = new TextBoxBrowseFile(this, true);
				filename.Label = "Filename";
				filename.SetFileExtension(new string[] { ".lif" });
			
			
			Button read = new Button(this);
				read.SetAction(WinAction.ReadFile);
			
			logWindow = new LogWindow(this, true);
		}

		public override string GetName()
		{
			return "Import FinishLynx Results File";
		}
	
		/// <summary>
		/// Hides the view unless the event uses bib numbers and takes times from an external
		/// source, because rows are matched by bib or team number and stored as external finish
		/// values.
		/// </summary>
		protected override bool CanShowView()
		{
			bool returnValue = base.CanShowView();
			Event theEvent = DataTableCacheGet<Event>();
			
			if (!theEvent.BibNumberApplies(true) || !theEvent.ExternalSourceTimes)
			{
				returnValue = false;
			}
			
			return returnValue;
		}

		/// <summary>
		/// Checks run in sequence and each failure logs a message and stops at that point, so a bad
		/// header ends the import while a bad row only skips that row.
		/// </summary>
		public void ReadFile()
		{
			if (ValidateView())
			{
				try
				{
					// Fields are read by fixed position: titles 0, 3 and 10 hold the class number,
					// class name and start time; row fields 0, 1 and 6 hold position, number and
					// time taken.
					CSV csv = CSV.Read(filename.Value, 11, true, new CSV.FileDetails(",", "\""), null);
					int classNum;
					
					if (!int.TryParse(csv.Titles[0], out classNum))
					{
						logWindow.LogMessage("Non-numeric class number.");
					}
					else if (classNum < 101)
					{
						logWindow.LogMessage("Class number lower than first class expected.");
					}
					else
					{
						// Class numbers in the file start at 101, so subtracting 101 gives a
						// zero-based index; for example a title of "103" selects classes[2].
						classNum -= 101;
						TimeSpan startTime;
						
						if(!TimeSpan.TryParse(csv.Titles[10], out startTime))
						{
							logWindow.LogMessage("Start time cannot be parsed.");
						}
						else
						{
							// Round to ensure we save the right rounded value to database, or we are likely
							// to accidentally import the file again next time just because rounding has occurred
							// in the background.
							startTime = TimeSpan.FromMilliseconds((int)Math.Round(startTime.TotalMilliseconds));
							
							// Only one of these is set, depending on whether the event is a relay;
							// when the needed one stays null, the row loop below matches nothing
							// and logs nothing for the rows.
							Class classObj = null;
							RelayClass relayClass = null;
							
							if (DataTableCacheGet<Event>().IsRelay)
							{
								Event theEvent = DataTableCacheGet<Event>();
								RelayClass[] classes = RelayClass.GetClassesForEvent(theEvent);

								// The index must be in range and the file's class name must equal
								// the class's name exactly, so a file from a different class list
								// is rejected rather than applied to the wrong class.
								if (classes.Length <= classNum)
								{
									logWindow.LogMessage("Class number higher than number of classes.");
								}
								else if (classes[classNum].Name != csv.Titles[3])
								{
									logWindow.LogMessage("Class names do not match.");
								}
								else
								{
									relayClass = classes[classNum];

									// Saving only when the mass start time is missing or different
									// means re-importing the same file leaves the class untouched
									// and triggers no recalculation.
									if (!relayClass.MassStartTime.HasValue || relayClass.MassStartTime.Value != startTime)
									{
										application.Database.RunTransactionWithRetries(
											delegate (DataTransaction transaction)
											{
												relayClass.MassStartTime = startTime;
												relayClass.Save(transaction);
											},
											delegate ()
											{
												// Refreshes the cache and reassigns the captured
												// relayClass to a copy read by ID; if this delegate
												// runs, the recalc below and the row loop use that
												// copy.
												DataTableCacheRefresh();
												relayClass = RelayClass.GetById(DataTableCacheGet<Event>(), relayClass.ID);
											},
											delegate ()
											{
												relayClass.Recalc(LogException);
												logWindow.LogMessage(classes[classNum].Name + " mass start time added.");
											},
											LogException);
									}
								}
							}
							else
							{
								Event theEvent = DataTableCacheGet<Event>();
								Class[] classes = Class.GetClassesForEvent(theEvent);

								if (classes.Length <= classNum)
								{
									logWindow.LogMessage("Class number higher than number of classes.");
								}
								else if (classes[classNum].Name != csv.Titles[3])
								{
									logWindow.LogMessage("Class names do not match.");
								}
								else
								{
									classObj = classes[classNum];

									// Same rule as the relay branch: save and recalculate only
									// when the mass start time is new or changed.
									if (!classObj.MassStartTime.HasValue || classObj.MassStartTime.Value != startTime)
									{
										application.Database.RunTransactionWithRetries(
											delegate (DataTransaction transaction)
											{
												classObj.MassStartTime = startTime;
												classObj.Save(transaction);
											},
											delegate ()
											{
												DataTableCacheRefresh();
												classObj = Class.GetById(DataTableCacheGet<Event>(), classObj.ID);
											},
											delegate ()
											{
												classObj.Recalc(LogException);
												logWindow.LogMessage(classObj.Name + " mass start time added.");
											},
											LogException);
									}
								}
							}

							foreach(CSV.Row row in csv.Rows)
							{
								// The minutes form is tried first and the hours form second, so
								// both short and hour-long times are accepted; a row failing both
								// is logged and skipped.
								TimeSpan? timeTaken = row.Contents[6].ParseTimeSpan("MM:SS.FFF");
								
								if (!timeTaken.HasValue)
									timeTaken = row.Contents[6].ParseTimeSpan("HH:MM:SS.FFF");

								if (!timeTaken.HasValue)
								{
									logWindow.LogMessage("Time taken cannot be parsed row " + row.RowNumber + ".");
								}
								else
								{
									int number;
									
									if (!int.TryParse(row.Contents[1], out number))
									{
										logWindow.LogMessage("Number cannot be parsed row " + row.RowNumber + ".");
									}
									else
									{
										int position;
										
										if(!int.TryParse(row.Contents[0], out position))
										{
											logWindow.LogMessage("Position cannot be parsed row " + row.RowNumber + ".");
										}
										else
										{
											EntryEvent entryEvent = null;

											if (DataTableCacheGet<Event>().IsRelay)
											{
												if (relayClass != null)
												{
													// For relays the number is a team number within the
													// class, and the result goes on the team's entry for
													// leg NumLegs, parallel number 1.
													RelayTeam relayTeam = RelayTeam.GetTeamByClassAndTeamNumber(relayClass, number);

													if (relayTeam == null)
													{
														logWindow.LogMessage("Cannot find team " + number);
													}
													else
													{
														entryEvent = relayTeam.GetEntryEvent(new RelayClass.LegAndParallelNumber(relayClass.NumLegs, 1));
													}
												}
											}
											else
											{
												if (classObj != null)
												{
													// Bib numbers are looked up across the whole event,
													// so the class check keeps the first entry with that
													// bib that belongs to the class named in the header.
													foreach (EntryEvent entry in EntryEvent.FindByBibNumber(DataTableCacheGet<Event>(), number.ToString()))
													{
														if (entry.Class != null && entry.Class == classObj)
														{
															entryEvent = entry;
															break;
														}
													}

													if (entryEvent == null)
													{
														logWindow.LogMessage("Cannot find entry " + number);
													}
												}
											}
											
											if (entryEvent != null)
											{
												application.Database.RunTransactionWithRetries
													(
													delegate (DataTransaction transaction)
													{
														// Existing ExternalFinishTime and
														// ExternalFinishPosition values are removed before
														// the new ones are added, so the entry keeps only
														// the latest imported pair.
														ManualValue.IManualValue manualValue;
														
														manualValue = entryEvent.GetManualValue("ExternalFinishTime");
														
														if (manualValue != null)
														{
															entryEvent.RemoveManualValue(manualValue);
														}

														manualValue = entryEvent.GetManualValue("ExternalFinishPosition");
														
														if (manualValue != null)
														{
															entryEvent.RemoveManualValue(manualValue);
														}
														
														ManualValue.ManualValueTimeOfDay timeValue = new ManualValue.ManualValueTimeOfDay();
														timeValue.Name = "ExternalFinishTime";
														// The finish is stored as a time of day, start plus
														// time taken; for example a 10:00:00 start and
														// 01:23.456 taken give 10:01:23.456.
														timeValue.Value = startTime + timeTaken.Value;
														entryEvent.AddManualValue(timeValue);
														
														ManualValue.ManualValueInteger intValue = new ManualValue.ManualValueInteger();
														intValue.Name = "ExternalFinishPosition";
														intValue.Value = position;
														entryEvent.AddManualValue(intValue);

														entryEvent.Save(transaction);
													},
													delegate ()
													{
														DataTableCacheRefresh();
														entryEvent = EntryEvent.GetById(DataTableCacheGet<Event>(), entryEvent.ID);
													},
													delegate ()
													{
														// The message names the relay team for relay events
														// and the entry otherwise, with the position
														// formatted by SmartPosition.
														if (DataTableCacheGet<Event>().IsRelay)
														{
															logWindow.LogMessage(relayClass.Name + " - " +
																position.SmartPosition() + " - " +
																entryEvent.RelayTeam.RecordRepresentation +
																" finish time updated.");
														}
														else
														{
															logWindow.LogMessage(classObj.Name + " - " +
																position.SmartPosition() + " - " +
																entryEvent.Entry.RecordRepresentation +
																" finish time updated.");
														}
													},
													LogException
													);
											}
										}
									}
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					// Any exception escaping the steps above ends the import for the remaining
					// rows and is reported the same way as transaction failures.
					LogException(ex);
				}
			}
		}
		
		/// <summary>
		/// Records the exception through the application's non-vocal logger and also shows its
		/// message in this view's log window; it serves as the failure handler for every
		/// transaction and Recalc call here.
		/// </summary>
		private void LogException(Exception e)
		{
			application.LogExceptionNonVocal(e);
			logWindow.LogMessage(application.ExceptionMessage(e));
		}		
	}
}
