/*
 * Removes a combined event or a single event together with everything that belongs to it, and
 * separately wipes the SI card timing data (downloads and non-download punches) of an event while
 * keeping its entries. Deletion runs from dependent records up to the owning record, usually one
 * database transaction per child record, so a failure is reported through the fail delegate while
 * deletions already committed stay in place. SI data removal walks entries by entry order,
 * recalculates each entry in the same transaction, and gathers counts and distinct error messages
 * into a DeleteSiDataResults report.
 */
using GaldaVio.Data;
using GaldaVio.GPS;

namespace GaldaVio.SiTimingBase
{
	public static class DeleteHelper
	{
		/// <summary>
		/// Chooses how RestoreFindRecordTopLevel treats a combined event that is already in the
		/// target database.
		/// </summary>
		public enum RestoreType
		{
			Insert,
			InsertCopy,
			DeleteThenInsertLazy,
			DeleteThenInsertStrict
		}

		/// <summary>
		/// Returns false only after reporting a failure through failDelegate. A record that is null
		/// or not a CombinedEvent counts as absent. InsertCopy matches no case, so it returns true
		/// and does nothing. The lazy mode deletes if present and is silent if absent, while the
		/// strict mode fails when nothing is found.
		/// </summary>
		public static bool RestoreFindRecordTopLevel(Base.Application application, DataTable existingRecord, Database.TransactionFailDelegate failDelegate, RestoreType restoreType)
		{
			bool retVal = true;

			CombinedEvent existingCombinedEvent = existingRecord as CombinedEvent;
			switch (restoreType)
			{
				case RestoreType.Insert:
					if (existingCombinedEvent != null)
					{
						failDelegate(new System.InvalidOperationException(existingCombinedEvent.Name + " already exists in this database."));
						retVal = false;
					}
					break;

				case RestoreType.DeleteThenInsertLazy:
					if (existingCombinedEvent != null)
					{
						DeleteCombinedEvent(application, existingCombinedEvent, failDelegate);
					}
					break;

				case RestoreType.DeleteThenInsertStrict:
					if (existingCombinedEvent != null)
					{
						DeleteCombinedEvent(application, existingCombinedEvent, failDelegate);
					}
					else
					{
						failDelegate(new System.InvalidOperationException("Cannot find existing event to delete."));
						retVal = false;
					}
					break;
			}

			return retVal;
		}

		public static void DeleteCombinedEvent(Base.Application application, CombinedEvent combinedEvent, Database.TransactionFailDelegate failDelegate, Database.TransactionSuccessDelegate combinedEventDeleteSuccess = null)
		{
			// The check runs before anything is deleted, so a replicated combined event is left
			// untouched and the exception reaches the caller instead of failDelegate.
			if (combinedEvent.ReplicationMode.HasValue)
			{
				throw new System.ApplicationException("Event cannot be deleted as replication is enabled.");
			}
			// Child events go first, then entries with their competitors, then replication queue
			// items, and the combined event itself goes last, so no deleted row is still
			// referenced by a remaining one.
			foreach (Event eventObj in combinedEvent.Events)
			{
				DeleteEvent(application, eventObj, failDelegate);
			}
			foreach (var item in Entry.GetAllEntriesOnCombinedEvent(combinedEvent))
			{
				combinedEvent.Database.RunTransaction(
					delegate (DataTransaction transaction)
					{
						foreach (Competitor competitor in item.Competitors)
						{
							competitor.Delete(transaction);
						}
						item.Delete(transaction);
					}, null, failDelegate);
			}
			foreach (var item in ReplicationQueue.GetAllForContext(combinedEvent))
			{
				combinedEvent.Database.RunTransaction(
					delegate (DataTransaction transaction)
					{
						item.Delete(transaction);
					}, null, failDelegate);
			}
			// combinedEventDeleteSuccess is attached only to this last transaction, so it runs
			// after the combined event row itself is deleted.
			combinedEvent.Database.RunTransaction(
				delegate (DataTransaction transaction)
				{
					combinedEvent.Delete(transaction);
				}, combinedEventDeleteSuccess, failDelegate);
		}

		/// <summary>
		/// Deletes dependents in the order telemetry, relay teams and classes, entries with their
		/// SI cards, unattached SI data, courses with their classes and award levels, control
		/// masters, logos, and finally the event. eventDeleteSuccess fires only for that final
		/// delete.
		/// </summary>
		public static void DeleteEvent(Base.Application application, Event eventObj, Database.TransactionFailDelegate failDelegate, Database.TransactionSuccessDelegate eventDeleteSuccess = null)
		{
			foreach (TelemetryDevice device in TelemetryDevice.GetForEvent(eventObj))
			{
				eventObj.Database.RunTransaction(
					delegate (DataTransaction transaction)
					{
						// Receipts are cleared inside the same transaction just before their
						// device is deleted.
						TelemetryReceipt.ClearDown(transaction, device);
						device.Delete(transaction);
					}, null, failDelegate);
			}
			foreach (RelayClass relayClass in RelayClass.GetClassesForEvent(eventObj))
			{
				foreach (RelayTeam relayTeam in RelayTeam.GetTeamsInClass(relayClass))
				{
					eventObj.Database.RunTransaction(
						delegate (DataTransaction transaction)
						{
							// SI cards and their downloads and punches are removed before the team
							// and its entries, because DeleteSiCards works from each entry's card
							// list.
							foreach (EntryEvent entry in relayTeam.AllEntryEvents)
							{
								DeleteSiCards(application, transaction, entry);
							}
							relayTeam.DeleteAndEntries(transaction);
						}, null, failDelegate);
				}
				// The relay class is deleted in its own transaction only after all of its teams.
				eventObj.Database.RunTransaction(
					delegate (DataTransaction transaction)
					{
						relayClass.Delete(transaction);
					}, null, failDelegate);
			}
			foreach (EntryEvent entryEvent in EntryEvent.GetAllEntriesOnEventSiCardJoin(eventObj))
			{
				eventObj.Database.RunTransaction(
					delegate (DataTransaction transaction)
					{
						DeleteSiCards(application, transaction, entryEvent);
						entryEvent.Delete(transaction);
					}, null, failDelegate);
			}
			// Runs after the entries are gone, so it picks up the downloads and punches that were
			// never linked to an entry's card.
			DeleteUnattachedSiData(application, eventObj, failDelegate);
			foreach (Course course in Course.GetCoursesForEvent(eventObj))
			{
				eventObj.Database.RunTransaction(
					delegate (DataTransaction transaction)
					{
						foreach (Class classObj in Class.GetClassesForCourse(course))
						{
							classObj.Delete(transaction);
						}
						foreach (AwardLevel awardLevel in AwardLevel.GetAwardLevelsForCourse(course))
						{
							awardLevel.Delete(transaction);
						}
						course.DeleteAndVariants(transaction);
					}, null, failDelegate);
			}
			foreach (ControlMaster controlMaster in eventObj.ControlMasters)
			{
				eventObj.Database.RunTransaction(
					delegate (DataTransaction transaction)
					{
						controlMaster.Delete(transaction);
					}, null, failDelegate);
			}
			foreach (EventLogo logo in EventLogo.GetAllLogos(eventObj))
			{
				eventObj.Database.RunTransaction(
					delegate (DataTransaction transaction)
					{
						logo.Delete(transaction);
					}, null, failDelegate);
			}
			eventObj.Database.RunTransaction(
				delegate (DataTransaction transaction)
				{
					eventObj.Delete(transaction);
				}, eventDeleteSuccess, failDelegate);
		}

		/// <summary>
		/// Collects counts of deleted downloads and non-download punches plus distinct error
		/// messages, and formats them through Report.
		/// </summary>
		public class DeleteSiDataResults : Base.IReportable
		{
			private Base.Application application;
			private int downloadCount = 0;
			private int nonDownloadPunchCount = 0;
			private System.Collections.Generic.List<string> errors = new System.Collections.Generic.List<string>();

			public DeleteSiDataResults(Base.Application application)
			{
				this.application = application;
			}

			public void AddError(System.Exception e)
			{
				// intentionally do not need to record context, as context is from completely different database
				// and user will only care about underlying problem, not all the details of where
				application.LogExceptionNonVocal(e);
				// The duplicate check makes repeated failures of the same kind appear only once in
				// the report.
				string messageBody = application.ExceptionMessage(e);
				if (!this.errors.Contains(messageBody))
				{
					this.errors.Add(messageBody);
				}
			}

			public void AddOther(DeleteSiDataResults other)
			{
				this.downloadCount += other.downloadCount;
				this.nonDownloadPunchCount += other.nonDownloadPunchCount;
				// Merged errors are appended as they are, without the duplicate check that
				// AddError applies.
				this.errors.AddRange(other.errors);
			}

			public void AddDownload()
			{
				this.downloadCount++;
			}

			public void AddNonDownloadPunch()
			{
				this.nonDownloadPunchCount++;
			}

			public string Report()
			{
				System.Text.StringBuilder retVal = new System.Text.StringBuilder();
				retVal.AppendLine(this.downloadCount.ToString() + " downloads deleted.");
				retVal.AppendLine(this.nonDownloadPunchCount.ToString() + " non download punches deleted.");
				if (this.errors.Count > 0)
				{
					retVal.AppendLine("The following errors occurred:");
					foreach (string item in this.errors)
					{
						retVal.AppendLine(item);
					}
				}
				return retVal.ToString();
			}

			public string[] Errors
			{
				get
				{
					// Returns a new array, so callers cannot change the internal list.
					return this.errors.ToArray();
				}
			}
		}

		/// <summary>
		/// Processes entries from the event's highest entry order down to 1, and only entries whose
		/// EntryOrder equals the current value. For example, with a maximum of 3, order-3 entries
		/// are cleared first, then 2, then 1. Leftover unattached data is removed at the end, and
		/// its failures go through retVal.AddError into the same report.
		/// </summary>
		public static DeleteSiDataResults DeleteAllSiData(Base.Application application, Event eventObj)
		{
			DeleteSiDataResults retVal = new DeleteSiDataResults(application);
			int maximumCoursesPerEntryToUse = eventObj.MaximumCoursesPerEntryToUse;
			while (maximumCoursesPerEntryToUse >= 1) // some entries might have no courses
			{
				foreach (Class classObj in Class.GetClassesForEvent(eventObj))
				{
					DeleteSiDataFromEntries(application, EntryEvent.GetEntriesByClass(classObj, null), maximumCoursesPerEntryToUse, retVal);
				}
				DeleteSiDataFromEntries(application, EntryEvent.GetEntriesNoClass(eventObj), maximumCoursesPerEntryToUse, retVal);
				maximumCoursesPerEntryToUse--;
			}
			retVal.AddOther(DeleteUnattachedSiData(application, eventObj, retVal.AddError));
			return retVal;
		}

		/// <summary>
		/// Each punch or download is deleted in its own transaction, and its counter only rises
		/// through the success delegate, so failed deletions are not counted.
		/// </summary>
		private static DeleteSiDataResults DeleteUnattachedSiData(Base.Application application, Event eventObj, Database.TransactionFailDelegate failDelegate)
		{
			DeleteSiDataResults retVal = new DeleteSiDataResults(application);
			foreach (NonDownloadPunch punch in NonDownloadPunch.GetAllForEvent(eventObj))
			{
				eventObj.Database.RunTransaction(delegate (DataTransaction transaction) { punch.Delete(transaction, true); }, retVal.AddNonDownloadPunch, failDelegate);
			}
			foreach (Download download in Download.GetAllForEvent(eventObj))
			{
				eventObj.Database.RunTransaction(download.DeleteAndPunches, retVal.AddDownload, failDelegate);
			}
			return retVal;
		}

		/// <summary>
		/// Works inside the caller's transaction: the linked downloads and punches are removed
		/// first, then the cards themselves.
		/// </summary>
		private static void DeleteSiCards(Base.Application application, DataTransaction transaction, EntryEvent entryEvent)
		{
			DeleteSiDataFromEntry(application, transaction, entryEvent);
			foreach (SiCard siCard in entryEvent.SiCards)
			{
				siCard.Delete(transaction, true);
			}
		}

		private static void DeleteSiDataFromEntries(Base.Application application, EntryEvent[] entries, int entryOrder, DeleteSiDataResults results)
		{
			foreach (EntryEvent entryEvent in entries)
			{
				// note this should not be handed off to a background thread
				if (entryEvent.EntryOrder == entryOrder)
				{
					DeleteSiDataResults resultsThisEntry = null;
					entryEvent.Database.RunTransaction(
						delegate (DataTransaction transaction)
						{
							// resultsThisEntry is assigned inside the transaction but merged only
							// in the success delegate, so counts from a failed transaction are
							// dropped.
							resultsThisEntry = DeleteSiDataFromEntry(application, transaction, entryEvent);
							// The recalculation shares the transaction, so the entry's results
							// change only if the deletion commits.
							entryEvent.Recalc(transaction);
						},
						delegate { results.AddOther(resultsThisEntry); },
						results.AddError);
				}
			}
		}

		// does NOT recalc the single pair, since there can be multiple pairs per transaction
		private static DeleteSiDataResults DeleteSiDataFromEntry(Base.Application application, DataTransaction transaction, EntryEvent entryEvent)
		{
			// For each card, the link row is deleted before the punch or download it points to,
			// and each pair adds one to the matching counter.
			DeleteSiDataResults retVal = new DeleteSiDataResults(application);
			foreach (SiCard siCard in entryEvent.SiCards)
			{
				foreach (SiCardNonDownloadPunch siCardNonDownloadPunch in siCard.PunchesNonDownload(true))
				{
					siCardNonDownloadPunch.Delete(transaction, true);
					siCardNonDownloadPunch.NonDownloadPunch.Delete(transaction, true);
					retVal.AddNonDownloadPunch();
				}
				foreach (SiCardDownload siCardDownload in siCard.Downloads(true))
				{
					siCardDownload.Delete(transaction, true);
					siCardDownload.Download.DeleteAndPunches(transaction);
					retVal.AddDownload();
				}
			}
			return retVal;
		}
	}
}
