using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;
using Xunit;

// The tests share pseudo-terminals, one window thread, the environment's APPDATA and the local servers:
// they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GaldaVio.Tests
{
    /// <summary>
    /// The one thread that runs windows and controls, one after another: under Mono the completions of
    /// the views' timers (BackgroundWorker) go to the first thread that ran a window, as in a program,
    /// which has only one.
    /// </summary>
    internal static class WindowThread
    {
        private static readonly BlockingCollection<Action> Work = Start();

        private static BlockingCollection<Action> Start()
        {
            BlockingCollection<Action> work = new BlockingCollection<Action>();
            Thread thread = new Thread(() => { foreach (Action action in work.GetConsumingEnumerable()) { action(); } });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return work;
        }

        public static void Post(Action action) { Work.Add(action); }

        /// <summary>Runs the action on the window thread and waits for it, passing on what it throws.</summary>
        public static void Run(Action action)
        {
            Exception failure = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                Work.Add(() => { try { action(); } catch (Exception e) { failure = e; } finally { done.Set(); } });
                done.Wait();
            }
            if (failure != null) { ExceptionDispatchInfo.Capture(failure).Throw(); }
        }
    }
}
