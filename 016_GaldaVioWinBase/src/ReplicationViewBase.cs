/*
 * Replicates the data of one parent record between the local database and a remote web service,
 * showing queue statistics, the last raw message and a log. DelayedBuild creates the controls, and
 * OpenViewShowData fills them from the database and the parent object. The AutoRefreshController
 * calls Replicate, which queues a background loop. Each pass of the loop either pushes up one
 * queued local message or, when none is queued and pull-down is enabled, pulls one message down;
 * the loop repeats while a pass succeeds and replication is still running. Subclasses supply the
 * parent object, its request parameter name, the default service URL and which directions are
 * enabled.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Collections.Specialized;

using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.Data.Replication;

namespace GaldaVio.WinBase
{
    /// <summary>
    /// T1 is the application type, whose database is of type T2; the view reads the database ID and
    /// runs its transactions through Application.Database.
    /// </summary>
    public abstract class ReplicationViewBase<T1, T2> : View<T1>, IRefreshView where T1 : WinDataApplication<T2> where T2 : Database
    {
        /// <summary>
        /// Default passed to the ServiceUrlControl, which reads and writes the URL under the
        /// "ReplicationServiceUrl" ini key.
        /// </summary>
        protected abstract string DefaultServiceUrl { get; }
        /// <summary>
        /// Name of the request field that carries ParentObject.ID; it is sent on both push-up and
        /// pull-down calls.
        /// </summary>
        protected abstract string ParentObjectParameterName { get; }
        /// <summary>
        /// Called at the start of every Replicate call and again inside each pull-down transaction,
        /// before ParentObject is used.
        /// </summary>
        protected abstract void RefreshParentObject();
        protected abstract DataTable ParentObject { get; }
        /// <summary>
        /// If both direction flags are false, Replicate only logs that there is nothing to
        /// replicate.
        /// </summary>
        protected abstract bool IsPushUpReplication { get; }
        protected abstract bool IsPullDownReplication { get; }

        public ReplicationViewBase(T1 application, View parentView)
            : base(application, parentView, false)
        {
        }

        /// <summary>
        /// Holds one label per ReplicationQueue.Statistic value, all added in DelayedBuild;
        /// ShowStatistics indexes it by every enum value, so it needs DelayedBuild to have run
        /// first.
        /// </summary>
        private Dictionary<ReplicationQueue.Statistic, DataLabel> statistics = new Dictionary<ReplicationQueue.Statistic, DataLabel>();
        private TextBoxText databaseId;
        private TextBoxText contextId;
        private ServiceUrlControl serviceUrl;
        private SpinBox timeOut;
        private AutoRefreshController refresh;
        private TextBoxText lastMessage;
        private LogWindow logWindow;

        protected override void DelayedBuild()
        {
            this.databaseId = new TextBoxText(this);
            this.databaseId.Label = "Local Database ID";
            this.databaseId.Enabled = false;

            this.contextId = new TextBoxText(this);
            this.contextId.Enabled = false;

            // The URL is read from the ini file when the view opens and written back when
            // replication starts.
            this.serviceUrl = new ServiceUrlControl(this, "ReplicationServiceUrl", DefaultServiceUrl);

            // Its value is passed as the timeout to every web service call made by Replicate.
            this.timeOut = new SpinBox(this);
            this.timeOut.Text = "Timeout - having started a succesful conversation with the Service this is the maximum number of minutes this client will wait for the Service to finish and return a result.";
            this.timeOut.SetRange(1, 1, 10, 1);

            // Wires the timer: Replicate does each refresh, StartStopTimer runs on start and stop,
            // and StartQuestions supplies the questions asked before starting.
            this.refresh = new AutoRefreshController(this, false, true);
            this.refresh.StartStopName = "Replication";
            this.refresh.SetRange(5, 1, 300, 1);
            this.refresh.Refresh = this.Replicate;
            this.refresh.StartStop = this.StartStopTimer;
            this.refresh.StartQuestions = this.StartQuestions;

            LayoutPanel panel = new LayoutPanel(this, true);
            // Adds the labels in enum order, so the panel shows the statistics in the order the
            // enum declares them.
            foreach (ReplicationQueue.Statistic statistic in Enum.GetValues(typeof(ReplicationQueue.Statistic)))
            {
                // Each label holds a count followed by the statistic name, as set by
                // ShowStatistics.
                DataLabel statisticDisplay = new DataLabel(panel);
                statisticDisplay.SetFont(Label.FontType.Title);
                this.statistics.Add(statistic, statisticDisplay);
            }

            new Label(this).Text = "Last Message:";
            this.lastMessage = new TextBoxText(this);
            this.lastMessage.Enabled = false;
            this.lastMessage.Length = Int32.MaxValue;
            this.lastMessage.Height = 120;
            this.lastMessage.Required = false;

            new Label(this).Text = "Log:";
            this.logWindow = new LogWindow(this, true);
            // The log window shows at most 200 messages.
            this.logWindow.MaxMessagesToDisplay = 200;
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            
            this.databaseId.Value = this.Application.Database.DatabaseId.ToString();
            
            // The label is built from the parent table's readable name, for example a table named
            // "Site" gives "Site ID".
            this.contextId.Label = this.ParentObject.ReadableTableName + " ID";
            this.contextId.Value = this.ParentObject.ID.ToString();

            this.serviceUrl.ReadFromIni();

            // Puts the controls into the stopped state, so the service URL can be edited when the
            // view opens.
            this.StartStopTimer(false);
        }

        protected internal override View.Action[] Actions
        {
            get
            {
                List<View.Action> actions = new List<View.Action>(base.Actions);
                // Adds the "Delete Top 1" action, which removes the next message waiting to be
                // pushed up.
                actions.Add(new View.Action("Delete Top 1", "Delete.gif", this.DeleteTop1));
                return actions.ToArray();
            }
        }

        protected internal override string CloseViewQuestion
        {
            get
            {
                // While replication is running, closing the view asks whether to stop it first.
                if (this.refresh.Running)
                {
                    return "Stop replication?";
                }
                return base.CloseViewQuestion;
            }
        }

        private MultipleQuestion[] StartQuestions()
        {
            return this.serviceUrl.StartQuestions();
        }

        /// <summary>
        /// Locks the service URL while replication runs. On start it saves the URL to the ini file,
        /// so the value in use is the one reopened next time.
        /// </summary>
        protected virtual void StartStopTimer(bool running)
        {
            this.serviceUrl.Enabled = !running;
            if (running)
            {
                this.serviceUrl.WriteToIni();
            }
        }

        /// <summary>
        /// Returns false without starting any background work when there is nothing to do.
        /// Otherwise it queues the replication loop and returns true straight away, and
        /// refresh.EndAsyncronousRefresh is called when the loop ends.
        /// </summary>
        private bool Replicate(bool fromTimer)
        {
            this.RefreshParentObject();
            // Leaves early only when pull-down is off and either push-up is off or the Unsent
            // count is zero or less. For example, push-up only with 0 unsent logs "Nothing to
            // replicate."; with pull-down on it always goes on, because the remote side may have
            // messages.
            if (this.IsPullDownReplication == false
                && (this.IsPushUpReplication == false || ReplicationQueue.GetStatistic(this.ParentObject, ReplicationQueue.Statistic.Unsent) <= 0))
            {
                this.logWindow.LogMessage("Nothing to replicate.");
                ShowStatistics();
                return false;
            }

            this.Application.BackgroundProcess("Replicating", delegate()
            {
                ReplicationResult result;
                // Each pass handles a single message. With push-up only and 3 unsent messages,
                // passes one to three succeed and pass four ends with NothingToReplicate.
                do
                {
                    ReplicationQueue nextPushUp = null;
                    if (this.IsPushUpReplication)
                    {
                        // Push-up takes priority: pull-down is tried only when no local message is
                        // waiting to be sent.
                        nextPushUp = ReplicationQueue.GetNextRecordToPushUp(this.ParentObject);
                    }
                    if (nextPushUp == null && this.IsPullDownReplication==false)
                    {
                        this.logWindow.LogMessage("Nothing more to replicate.");
                        result = ReplicationResult.NothingToReplicate;
                    }
                    else
                    {
                        try
                        {
                            if (nextPushUp != null)
                            {
                                this.logWindow.LogMessage("Attempting push up.");
                                // Shows the raw text of the message being sent, for diagnosis.
                                lastMessage.Value = nextPushUp.RawMessage;

                                NameValueCollection fields = new NameValueCollection();
                                fields.Add(this.ParentObjectParameterName, this.ParentObject.ID.ToString());
                                fields.Add("replicationdirection", ReplicationHelper.Direction.up.ToString());

                                ReplicationQueueMessage pushUpMessage = nextPushUp.MessageToSend;
                                // Stays Int32.MinValue if the response is not an integer, and that
                                // value is what MarkAsSent then receives.
                                int remoteQueueOrder = Int32.MinValue;

                                WebServiceResult wsResult = WebServiceResult.CallGaldaVioWebService(this.serviceUrl.Value, this.timeOut.Value, fields, null,
                                    delegate(Stream requestStream)
                                    {
                                        // The request body is the message serialised as XML. The
                                        // writer is disposed before the content type is returned.
                                        using (TextWriter textWriter = new StreamWriter(requestStream))
                                        {
                                            XmlSerialisationHelper.Serialise(textWriter, pushUpMessage);
                                        }
                                        return ("text/xml");
                                    },
                                    delegate(StreamReader responseStream)
                                    {
                                        string remoteQueueOrderString = responseStream.ReadToEnd();
                                        // A successful push-up response body is expected to hold
                                        // just the remote queue order as an integer.
                                        if (Int32.TryParse(remoteQueueOrderString, out remoteQueueOrder) == false)
                                        {
                                            this.logWindow.LogMessage("Invalid remote queue order returned: " + remoteQueueOrderString);
                                        }
                                    }//delegate(StreamReader responseStream)
                                    );
                                if (wsResult.Success == false)
                                {
                                    this.logWindow.LogMessage("Remote database failed to process replication message:\r\n" + String.Join("\r\n", wsResult.Messages));
                                    result = ReplicationResult.RemoteFail;
                                }
                                else
                                {
                                    this.logWindow.LogMessage("Successful contact with Service.");

                                    bool markedAsSent = false;
                                    // markedAsSent is set only by the success delegate, so a
                                    // failed transaction is logged through LogException and the
                                    // pass ends with LocalFail.
                                    this.Application.Database.RunTransaction(delegate(DataTransaction transaction)
                                    {
                                        nextPushUp.MarkAsSent(transaction, remoteQueueOrder);
                                    }, delegate() { markedAsSent = true; }, this.Application.LogException);
                                    if (markedAsSent)
                                    {
                                        this.logWindow.LogMessage("Pushed up one record.");
                                        result = ReplicationResult.Success;
                                    }
                                    else
                                    {
                                        this.logWindow.LogMessage("Local database failed to mark replication message as sent.");
                                        result = ReplicationResult.LocalFail;
                                    }
                                }
                            }
                            else
                            {
                                this.logWindow.LogMessage("Attempting pull down.");
                                // Besides the parent ID and direction, a pull-down sends the local
                                // database ID and the last queue order from GetLastQueueOrder.
                                NameValueCollection fields2 = new NameValueCollection();
                                fields2.Add(this.ParentObjectParameterName, this.ParentObject.ID.ToString());
                                fields2.Add("replicationdirection", ReplicationHelper.Direction.down.ToString());
                                fields2.Add("sourcedatabaseid", this.Application.Database.DatabaseId.ToString());
                                fields2.Add("lastqueueorder", ReplicationQueue.GetLastQueueOrder(this.ParentObject).ToString());

                                ReplicationQueueMessage pullDownMessage = null;
                                // No request body delegate is passed; only the response is read,
                                // as an XML ReplicationQueueMessage.
                                WebServiceResult wsResult2 = WebServiceResult.CallGaldaVioWebService(this.serviceUrl.Value, this.timeOut.Value, fields2, null, null,
                                    delegate(StreamReader responseStream)
                                    {
                                        pullDownMessage = XmlSerialisationHelper.Deserialise<ReplicationQueueMessage>(responseStream);
                                    });
                                if (wsResult2.Success == false)
                                {
                                    this.logWindow.LogMessage("Remote database failed to process replication message:\r\n" + String.Join("\r\n", wsResult2.Messages));
                                    result = ReplicationResult.RemoteFail;
                                }
                                else
                                {
                                    this.logWindow.LogMessage("Successful contact with Service.");
                                    // A successful call that returns no message ends the loop with
                                    // NothingToReplicate.
                                    if (pullDownMessage == null)
                                    {
                                        this.logWindow.LogMessage("Nothing to pull down.");
                                        result = ReplicationResult.NothingToReplicate;
                                    }
                                    else
                                    {
                                        try
                                        {
                                            bool transactionSuccess = false;
                                            // The transaction's success and failure delegates set
                                            // transactionSuccess and log, so a rolled-back restore
                                            // becomes LocalFail instead of an exception.
                                            this.Application.Database.RunTransaction(transaction =>
                                                {
                                                    // Refreshes the parent inside the transaction so the
                                                    // restore works on its current state.
                                                    this.RefreshParentObject();
                                                    DataTable.ReplicationRestorePullDown(this.ParentObject, transaction, pullDownMessage);
                                                },
                                                () =>
                                                {
                                                    this.logWindow.LogMessage("Pulled down one record.");
                                                    transactionSuccess = true;
                                                },
                                                e =>
                                                {
                                                    this.logWindow.LogMessage("Local database failed to process replication message:\r\n" + Application.ExceptionMessage(e));
                                                    this.Application.LogExceptionNonVocal(e);
                                                });
                                            if (transactionSuccess)
                                            {
                                                result = ReplicationResult.Success;
                                            }
                                            else
                                            {
                                                result = ReplicationResult.LocalFail;
                                            }
                                        }
                                        catch (Exception e2)
                                        {
                                            this.logWindow.LogMessage("Exception on deserialise of replication record:\r\n" + Application.ExceptionMessage(e2));
                                            this.Application.LogExceptionNonVocal(e2);
                                            result = ReplicationResult.LocalFail;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception e3)
                        {
                            this.logWindow.LogMessage("General exception:\r\n" + Application.ExceptionMessage(e3));
                            this.Application.LogExceptionNonVocal(e3);
                            result = ReplicationResult.LocalFail;
                        }
                    }
                    // Statistics are updated after every pass, including failed ones.
                    ShowStatistics();
                } while (result == ReplicationResult.Success && refresh.Running);
            }, 
            refresh.EndAsyncronousRefresh, 
            Application.LogException);

            return true;
        }

        /// <summary>
        /// Used through IRefreshView; it updates only the statistic labels, not the other fields.
        /// </summary>
        public void Refresh()
        {
            ShowStatistics();
        }

        /// <summary>
        /// Each label reads as count then formatted name, for example 5 followed by the formatted
        /// name of Unsent.
        /// </summary>
        protected void ShowStatistics()
        {
            foreach (ReplicationQueue.Statistic statistic in Enum.GetValues(typeof(ReplicationQueue.Statistic)))
            {
                this.statistics[statistic].Text = ReplicationQueue.GetStatistic(this.ParentObject, statistic).ToString() + " " + 
                    CommonFunctions.FormatEnumName(statistic.ToString());
            }
        }

        /// <summary>
        /// Lets the user discard the message Replicate would push up next, after a confirmation
        /// showing its contents.
        /// </summary>
        private void DeleteTop1()
        {
            if (ValidateView() == false)
            {
                return;
            }

            // Picks the same record a push-up pass would send next, so the one deleted is the one
            // that would be sent.
            ReplicationQueue top1 = ReplicationQueue.GetNextRecordToPushUp(this.ParentObject);
            if (top1 == null)
            {
                Application.ShowMessage("No messages!");
                return;
            }
            // Counts identical lines across all records, so a line that appears three times is
            // shown once with " (x3)" after it. Lines keep the order in which they were first
            // added.
            Dictionary<string, int> lines = new Dictionary<string, int>();
            foreach (ReplicationRecord record in top1.MessageToSend.ReplicationCollection.ReplicationRecord)
            {
                string[] newLines = ReplicationHelper.ReplicationRecordToStrings(record);
                foreach (string s in newLines)
                {
                    if (lines.ContainsKey(s) == false)
                    {
                        lines.Add(s, 0);
                    }
                    lines[s]++;
                }
            }
            StringBuilder text = new StringBuilder();
            foreach (string line in lines.Keys)
            {
                text.Append(line);
                if (lines[line] > 1)
                {
                    text.Append(" (x");
                    text.Append(lines[line]);
                    text.Append(")");
                }
                text.AppendLine();
            }

            // The delete runs in a transaction only if the user confirms. On success the
            // statistics are updated and a message is shown; on failure the exception goes to
            // Application.LogException.
            Application.ShowQuestion("Delete this record? (NO UNDO POSSIBLE)\r\n\r\n" + text.ToString(), delegate()
            {
                Database.TransactionFailDelegate transactionFail = this.Application.LogException;
                Database.TransactionSuccessDelegate transactionSuccess = delegate()
                {
                    ShowStatistics();
                    this.Application.ShowMessage("Message deleted.");
                };

                this.Application.Database.RunTransaction(delegate(DataTransaction transaction)
                {
                    top1.Delete(transaction, false);
                }, transactionSuccess, transactionFail);
            }, null);
        }

        /// <summary>
        /// Outcome of one pass of the replication loop; only Success lets the loop continue.
        /// </summary>
        private enum ReplicationResult
        {
            NothingToReplicate,
            Success,
            RemoteFail,
            LocalFail
        }
    }
}
