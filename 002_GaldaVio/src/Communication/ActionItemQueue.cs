using System;
using System.Collections.Generic;

namespace GaldaVio.Communication
{
    /// <summary>
    /// Command queue whose head, Actions[0], is the current action. LastResumeableAction remembers
    /// the latest resumable head so it can be resumed after a failure.
    /// </summary>
    public sealed class ActionItemQueue
    {
        public List<ActionItem> Actions { get; private set; }
        public ActionItem LastResumeableAction { get; set; }

        public ActionItem CurrentAction
        {
            get
            {
                if (Actions == null || Actions.Count == 0)
                    return null;

                return Actions[0];
            }
        }

        /// <summary>
        /// Counts every insert and is reset only by Clear, so it grows with total additions rather
        /// than tracking the true peak length.
        /// </summary>
        public int ActionsPeakCount = 0;

        public ActionItemQueue()
        {
            Actions = new List<ActionItem>();
            LastResumeableAction = null;
        }

        /// <summary>
        /// LastResumeableAction is not cleared here and still points to the old item.
        /// </summary>
        public void Clear()
        {
            ActionsPeakCount = 0;
            Actions = new List<ActionItem>();
        }

        /// <summary>
        /// The removed item stays as LastResumeableAction when the new head cannot be resumed.
        /// </summary>
        public void RemoveCurrent()
        {
            if (Actions == null || Actions.Count == 0)
                return;

            //remove the current item
            Actions.RemoveAt(0);

            //set new LastResumeableAction
            if (Actions == null || Actions.Count == 0)
                LastResumeableAction = null; //no more item in current queue
            else if (Actions[0].AllowResume) //new current is a resumeable item
                LastResumeableAction = Actions[0];
        }

        /// <summary>
        /// An index past the end appends the item instead of throwing. A negative index still
        /// throws from List.Insert.
        /// </summary>
        public void InsertAt(int index, ActionItem item)
        {
            ActionsPeakCount++;

            //insert new item at the given index or add it at the end of current queue
            if (Actions.Count >= index)
                Actions.Insert(index, item);
            else
                Actions.Add(item);

            //special case: if the new item becomes the current action then set LastResumeableAction to it
            if (index == 0 && item.AllowResume)
                LastResumeableAction = item;
        }

        public void Enqueue(ActionItem item)
        {
            ActionsPeakCount++;

            //add new item at the end of current queue
            Actions.Add(item);

            //special case: if the new item becomes the current action then set LastResumeableAction to it
            if (Actions.Count == 1 && item.AllowResume)
                LastResumeableAction = item;
        }
    }

    public sealed class ActionItem
    {
        public Command Command { get; set; }
        public int TimeoutMs { get; set; }
        public Instruction Instruction { get; set; }
        public string Description { get; set; }
        public int MaxRetryCount { get; set; }
        public int RetryWaitTimeMs { get; set; }
        public bool AllowResume { get; set; }

        /// <summary>
        /// Defaults are 10 retries with a 200 ms wait, and TimeoutMs is 0 unless a constructor sets
        /// it.
        /// </summary>
        public ActionItem()
        {
            MaxRetryCount = 10;
            RetryWaitTimeMs = 200;
        }

        public ActionItem(Command command, int timeoutMs) : this()
        {
            Command = command;
            TimeoutMs = timeoutMs;
        }

        /// <summary>
        /// An action that waits for no reply (TimeoutMs 0), such as the acknowledge beep.
        /// </summary>
        public ActionItem(Command command, Instruction instruction) : this()
        {
            Command = command;
            Instruction = instruction;
        }

        public ActionItem(Command command, Instruction instruction, int timeoutMs) : this()
        {
            Command = command;
            Instruction = instruction;
            TimeoutMs = timeoutMs;
        }

        public ActionItem(Command command, Instruction instruction, string description, int timeoutMs, int maxRetryCount) : this()
        {
            Command = command;
            Instruction = instruction;
            Description = description;
            TimeoutMs = timeoutMs;
            MaxRetryCount = maxRetryCount;
        }

        /// <summary>
        /// Shows the command and its frame as hex, without the 0xFF prefix.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}: {1}",
                Command,
                Instruction != null ? BitConverter.ToString(Instruction.GetCompleteInstruction()) : "(empty)");
        }
    }
}
