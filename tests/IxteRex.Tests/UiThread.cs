/*
 * Each run gets a new thread whose SynchronizationContext queues every posted callback. The thread
 * runs those callbacks until the action's task ends, then rethrows the task's failure into the
 * Task returned to the caller.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace IxteRex.Tests
{
    // Runs the app's code as its UI thread does: on one thread that takes every continuation back.
    public static class UiThread
    {
        private sealed class Context : SynchronizationContext
        {
            /// <summary>
            /// The thread runs these callbacks in order. CompleteAdding ends that loop.
            /// </summary>
            public readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();

            public override void Post(SendOrPostCallback d, object state)
            {
                // Add throws InvalidOperationException once CompleteAdding has been called.
                try { Queue.Add(() => d(state)); }
                catch (InvalidOperationException) { } // posted after the run ended
            }
        }

        public static Task Run(Func<Task> action)
        {
            var done = new TaskCompletionSource<bool>();
            var thread = new Thread(() =>
            {
                var context = new Context();
                SynchronizationContext.SetSynchronizationContext(context);
                try
                {
                    var task = action();
                    // This runs on the thread pool, not the queue, so it can end the loop even
                    // while the thread is waiting for work.
                    task.ContinueWith(t => context.Queue.CompleteAdding(), TaskScheduler.Default);
                    foreach (var work in context.Queue.GetConsumingEnumerable())
                        work();
                    // If the action failed, this throws its exception, and the catch below passes
                    // it to the caller.
                    task.GetAwaiter().GetResult();
                    done.SetResult(true);
                }
                catch (Exception ex)
                {
                    done.TrySetException(ex);
                }
            });
            thread.Start();
            return done.Task;
        }
    }
}
