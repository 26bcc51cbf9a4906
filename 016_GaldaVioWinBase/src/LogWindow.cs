/*
 * A read-only text box that keeps a bounded queue of log lines and shows them newest first,
 * optionally prefixed by the time of day. Every LogMessage or clear rebuilds the whole text from
 * the queue.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GaldaVio.Base;

namespace GaldaVio.WinBase
{
    public class LogWindow : TextBoxText
    {
        private bool addTimeToMessage;
        private int height;
        private int maxMessages = int.MaxValue;

        public LogWindow(LayoutBase layoutBase, bool addTimeToMessage = false)
            : base(layoutBase)
        {
            this.addTimeToMessage = addTimeToMessage;
            // Disabled so the user cannot edit it; a Length of int.MaxValue keeps the base length
            // check from ever failing.
            Enabled = false;
            Length = int.MaxValue;
            Required = false;
            // This class's GetHeight returns this field and ignores the base Height setter, so the
            // reported height is 0 until SetHeight is called.
            height = 0;
        }

        protected override int GetHeight()
        {
            return height;
        }

        public void SetHeight(int height)
        {
            this.height = height;
        }

        public int MaxMessagesToDisplay
        {
            set
            {
                maxMessages = value;
            }
        }

        private Queue<string> messages = new Queue<string>();

        public void LogMessage(string message)
        {
            // we may have a few too many messages
            while (messages.Count >= maxMessages)
            {
                // Dequeues oldest first so that, after the enqueue below, the queue holds at most
                // maxMessages: with a cap of 3 and [a,b,c], logging d leaves [b,c,d].
                messages.Dequeue();
            }

            string messageWithTime;
            // Empty or null messages are queued without a timestamp.
            if (addTimeToMessage && !String.IsNullOrEmpty(message))
            {
                messageWithTime = TimeFunctions.TimeSpanToTime(DateTime.Now.TimeOfDay, "HH:MM:SS", false) + ": " + message;
            }
            else
            {
                messageWithTime = message;
            }
            messages.Enqueue(messageWithTime);

            Refresh();
        }

        protected override void DoClear()
        {
            messages.Clear();
            Refresh();
        }

        private void Refresh()
        {
            List<string> listMessages = new List<string>();
            foreach (string message in messages)
            {
                listMessages.Add(message);
            }
            string[] nMessages = listMessages.ToArray();
            // Queue order is oldest first, so reversing puts the newest line on top: [b,c,d] shows
            // as d, c, b on separate lines.
            Array.Reverse(nMessages);
            Value = String.Join("\r\n", nMessages);
        }
    }
}
