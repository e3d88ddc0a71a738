/*
 * Runs test actions one at a time on a single background STA thread. Run queues a wrapper on the
 * blocking collection, and the thread started by the static constructor takes the items in order.
 * The caller then waits for its own item and rethrows any exception that item caught.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace BMSUpgrade.Tests
{
    /// <summary>
    /// Runs every WinForms test on one STA thread, as Mono's WinForms expects.
    /// </summary>
    internal static class UiThread
    {
        private static readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();

        static UiThread()
        {
            var thread = new Thread(() => { foreach (Action action in Work.GetConsumingEnumerable()) action(); }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static void Run(Action action)
        {
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Work.Add(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            // Capture keeps the exception's original stack trace on the rethrow.
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }
    }
}
