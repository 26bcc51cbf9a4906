/*
 * Sends queued outgoing messages through each registered media sender and counts the results per
 * message type. SendMessages visits the senders in the order AddMediaSender added them and fetches
 * the matching unsent, unexpired MessageQueue rows from the database. It opens a sender's service
 * only when there is something to send, and marks each finished message in its own database
 * transaction. The nested MessageSendStatus keeps two counters per type and builds the summary
 * text.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Data;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
    public class MessageSendController
    {
        private Base.Application application;
        private SiTimingDatabase database;
        /// <summary>
        /// Filled by AddMediaSender with no duplicate check, so a sender added twice is visited
        /// twice.
        /// </summary>
        private List<MediaMessageSenderBase> mediaSenders=new List<MediaMessageSenderBase>();

        public MessageSendController(Base.Application application, SiTimingDatabase database)
        {
            this.application = application;
            this.database = database;
        }

        public void AddMediaSender(MediaMessageSenderBase sender)
        {
            mediaSenders.Add(sender);
        }

        public MessageSendStatus SendMessages(Database.TransactionFailDelegate failDelegate)
        {
            MessageSendController.MessageSendStatus status = new MessageSendController.MessageSendStatus();

            foreach (MediaMessageSenderBase sender in mediaSenders)
            {
                MessageQueue[] messages = MessageQueue.GetUnsentUnexpiredMessages(database, sender.MessageType);
                // Skipping empty batches avoids opening and closing a service that has nothing to
                // send.
                if (messages.Length != 0)
                {
                    sender.OpenService();
                    foreach (MessageQueue message in messages)
                    {
                        MessageSentStatus sentStatus = sender.SendMessage(message);
                        // The exception is only reported here. The message is still counted and,
                        // unless a retry is needed, still marked.
                        if (sentStatus.Exception != null && failDelegate != null)
                        {
                            failDelegate(sentStatus.Exception);
                        }

                        status.AddMessage(message.MessageType, sentStatus);
                        // Messages that need a retry are left unmarked, so this call leaves their
                        // queue row untouched.
                        if (!sentStatus.NeedRetry)
                        {
                            database.RunTransaction(
                                (t) =>
                                {
                                    // Records both outcomes: a failed send that needs no retry is
                                    // marked with SentOK false and the text from sentStatus.Error.
                                    message.MarkAsSent(t, sentStatus.SentOK, sentStatus.Error(application));
                                },
                                null, failDelegate);
                        }
                    }
                    sender.CloseService();
                }
            }
            return status;
        }

        public class MessageSendStatus
        {
            private Dictionary<Base.SocialMedia.SocialMediaType, int> messagesSent = new Dictionary<Base.SocialMedia.SocialMediaType, int>();
            private Dictionary<Base.SocialMedia.SocialMediaType, int> messagesNotSent = new Dictionary<Base.SocialMedia.SocialMediaType, int>();
            
            public MessageSendStatus()
            {

            }

            public void AddMessage(SocialMedia.SocialMediaType smt, MessageSentStatus status)
            {
                // Both dictionaries get a zero entry the first time a type appears, so they always
                // share the same keys and the increments below never hit a missing key.
                if (!messagesSent.ContainsKey(smt))
                {
                    messagesSent.Add(smt, 0);
                    messagesNotSent.Add(smt, 0);
                }

                if (status.SentOK)
                {
                    messagesSent[smt]++;
                }
                else
                {
                    messagesNotSent[smt]++;
                }
            }

            public string SentDescription
            {
                get
                {
                    string description = MediaMessageSenderBase.SentDescription(messagesSent, "sent");
                    // The not-sent part is appended only when at least one failure was counted;
                    // for example, 3 sent and 0 failed yields just the sent text.
                    if (this.NotSentAny)
                    {
                        description = description + " " + MediaMessageSenderBase.SentDescription(messagesNotSent, "NOT sent");
                    }

                    return description;
                }
            }

            public bool SentAny
            {
                get
                {
                    foreach (var kvp in messagesSent)
                    {
                        if (kvp.Value > 0)
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }

            public bool NotSentAny
            {
                get
                {
                    foreach (var kvp in messagesNotSent)
                    {
                        if (kvp.Value > 0)
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }
        }
    }
}
