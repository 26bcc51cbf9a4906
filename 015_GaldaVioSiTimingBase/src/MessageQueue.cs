/*
 * Stores outgoing messages as database rows and hands them out in send order. QueueMessage writes
 * a row with no sent time. GetUnsentUnexpiredMessages reads the rows that still lack a sent time,
 * ordered by priority then queue time, and drops expired ones. MarkAsSent then stamps a row so it
 * is not picked up again. ClearQueue removes every row, and GetPatches carries the table's schema
 * changes.
 */
using System;
using System.Collections.Generic;

using GaldaVio.Base;
using GaldaVio.Data;

namespace GaldaVio.SiTimingBase {

	public class MessageQueue : DataTable<SiTimingDatabase> {

		/// <summary>
		/// A lower number sorts first in the unsent query, so Top messages come out before Low
		/// ones.
		/// </summary>
		public enum Priorty {

			Top = 0,
			High = 1,
			Normal = 2,
			Low = 3,
		}

		/// <summary>
		/// Length limit shared by the text columns; MarkAsSent cuts error text to this many
		/// characters.
		/// </summary>
		private const int ErrorLength = 255;

		#region Database fields

		private DataFieldInt messageType;
		private DataFieldInt priority;
		private DataFieldDateTime queued;
		private DataFieldDateTimeNullable sent;
		private DataFieldString accountId;
		private DataFieldString messageBody;
		private DataFieldStringNullable token;
		private DataFieldStringNullable secret;
		private DataFieldDateTimeNullable expiry;
		private DataFieldBooleanNullable sentOk;
		private DataFieldStringNullable error;

		#endregion

		private DataIndex index1;

		internal static MessageQueue GetById(SiTimingDatabase database, Guid id) {

			return DataTable.GetRowById<MessageQueue>(database, id, delegate() { return new MessageQueue(database); }, null);
		}

		internal static MessageQueue[] GetAll(SiTimingDatabase database) {

			DataTable.SqlBuilder sql = new DataTable.SqlBuilder();

			MessageQueue messageQueue = new MessageQueue(database);

			sql.AddSimpleSelect(messageQueue);

			return GetDataSet<MessageQueue>(database, sql, delegate() { return new MessageQueue(database); }, null, null);
		}

		/// <summary>
		/// The row is created with Sent left null, which is what makes it visible to
		/// GetAllUnsentMessages. It is saved inside the caller's transaction.
		/// </summary>
		public static void QueueMessage(SiTimingDatabase database, DataTransaction transaction, string accountId, string messageBody, Priorty priority, DateTime? expiry) {

			MessageQueue message = new MessageQueue(database);

			message.accountId.Value = accountId;
			message.messageBody.Value = messageBody;
			message.priority.Value = (int)priority;
			message.expiry.Value = expiry;
			message.queued.Value = DateTime.Now;

			message.Save(transaction, false, false);
		}

		private static MessageQueue[] GetAllUnsentMessages(SiTimingDatabase database) {

			DataTable.SqlBuilder sql = new DataTable.SqlBuilder();

			MessageQueue messageQueue = new MessageQueue(database);

			sql.AddSimpleSelect(messageQueue);

			sql.Append(" WHERE ");

			// A row is unsent while Sent is null. Expiry is not filtered here but in
			// GetUnsentUnexpiredMessages.
			sql.AddWhereEquals(messageQueue.sent, null);

			sql.Append(" ORDER BY " + messageQueue.priority.SqlName + ", " + messageQueue.queued.SqlName);

			return GetDataSet<MessageQueue>(database, sql, delegate() { return new MessageQueue(database); }, null, null);
		}

		public static MessageQueue[] GetUnsentUnexpiredMessages(SiTimingDatabase database) {

			List<MessageQueue> retVal = new List<MessageQueue>();

			foreach (MessageQueue message in GetAllUnsentMessages(database)) {

				if (message.expiry.Value != null) {
				
					// Only an expiry strictly before now skips the message, and a null expiry
					// never expires.
					if (message.expiry.Value.Value < DateTime.Now) {

						continue;
					}
				}

				retVal.Add(message);
			}

			return retVal.ToArray();
		}

		public static ProcessingResultWithCount ClearQueue(Application application, SiTimingDatabase database) {

			ProcessingResultWithCount retVal = new ProcessingResultWithCount(application, "Clear Message Queue", ProcessingResultWithCount.CountType.Removed, ProcessingResultWithCount.CountType.Error);

			// Each message is deleted in its own transaction, so a failure is counted as an Error
			// and the remaining deletes still run.
			foreach (MessageQueue message in MessageQueue.GetAll(database)) {

				database.RunTransaction(
					
					delegate(DataTransaction transaction) { 
					
						message.Delete(transaction, false); 
					}, 
					
					delegate() { 

						retVal.AddProcessed(ProcessingResultWithCount.CountType.Removed); 
					}, 
					
					delegate(Exception e) { 

						retVal.AddError(e); 
						
						retVal.AddProcessed(ProcessingResultWithCount.CountType.Error); 
				});
			}

			return retVal;
		}

		/// <summary>
		/// Strips spaces and normalises the prefix. "00" must be tested before "0": "0044 123"
		/// gives "44123" through the "00" branch, whereas the "0" branch would yield "44044123".
		/// Other examples: "0123 456" becomes "44123456", and "+44 123" becomes "44123". A null
		/// input throws.
		/// </summary>
		public static string ConvertNumberToStandardFormat(string mobileNumber) {

			string retVal = mobileNumber.Replace(" ", "");

			if (retVal.StartsWith("+"))
				return retVal.Substring(1);

			if (retVal.StartsWith("00"))
				return retVal.Substring(2);

			if (retVal.StartsWith("0"))
				return "44" + retVal.Substring(1);

			return retVal;
		}

		internal MessageQueue(SiTimingDatabase database) : base(database, "MessageQueue", true) {

			this.messageType		= new DataFieldInt(this, "MessageType");
			this.messageType.PatchNumberRetired = 308;
			this.priority			= new DataFieldInt(this, "Priority");
			this.queued				= new DataFieldDateTime(this, "Queued");
			this.sent				= new DataFieldDateTimeNullable(this, "Sent");
			this.accountId			= new DataFieldString(this, "AccountId", ErrorLength, false);
			this.messageBody		= new DataFieldString(this, "MessageBody", ErrorLength, false);
			this.token				= new DataFieldStringNullable(this, "Token", ErrorLength, false);
			this.token.PatchNumberRetired = 292;
			this.secret				= new DataFieldStringNullable(this, "Secret", ErrorLength, false);
			this.secret.PatchNumberRetired = 292;
			this.expiry				= new DataFieldDateTimeNullable(this, "Expiry");
			this.sentOk				= new DataFieldBooleanNullable(this, "SentOK");
			this.error				= new DataFieldStringNullable(this, "Error", ErrorLength);

			// Index over Sent, Priority and Queued, the columns the unsent query filters and sorts
			// on.
			this.index1 = new DataIndex(this, 1, true, this.sent, this.priority, this.queued);

			return;
		}

		/// <summary>
		/// This table has no child collections, parent row or record text.
		/// </summary>
		public override DataCollection[] Collections {
			
			get { 
				
				return null; 
			}
		}

		protected override DataTable ParentObject {
			
			get { 
		
				return null; 
			}
		}

		public override string RecordRepresentation {
			
			get { 
				return null; 
			}
		}

		public string AccountId {
			get {
				return this.accountId.Value;
			}
		}

		public string MessageBody {
			get {
				return this.messageBody.Value;
			}
		}

		/// <summary>
		/// Sent is set even when sending failed, so a failed message also leaves the unsent list;
		/// SentOk records the outcome.
		/// </summary>
		public void MarkAsSent(DataTransaction transaction, bool sentOK, string error) {

			this.sent.Value = DateTime.Now;

			this.sentOk.Value = sentOK;

			if (error != null && error.Length > ErrorLength) {

				this.error.Value = error.Substring(0, ErrorLength);
			}
			else {
				this.error.Value = error;
			}

			this.Save(transaction, false, false);
		}

		protected override Database.Patch[] GetPatches() {

			// The base class's patches are kept, and this table's patches are appended after them.
			List<Database.Patch> retVal = new List<Database.Patch>(base.GetPatches());

			retVal.Add(this.CreatePatch(292, delegate(DataTransaction transaction) {
			
				this.token.DropField(transaction);
				this.secret.DropField(transaction);
			}));

			// Removes every row whose MessageType is not 0 before that column is dropped in patch
			// 309.
			retVal.Add(this.CreatePatch(307, delegate() {
			
				return "DELETE FROM " + this.TableName + " WHERE " + this.messageType.SqlName + " <> " + 0.ToString();
			}));

			// Index1 is dropped in 308 and recreated in 310, around the MessageType drop in 309.
			retVal.Add(this.CreatePatch(308, this.index1.DropIndex));

			retVal.Add(this.CreatePatch(309, this.messageType.DropField));

			retVal.Add(this.CreatePatch(310, this.index1.CreateIndex));

			return retVal.ToArray();
		}

	}

}
