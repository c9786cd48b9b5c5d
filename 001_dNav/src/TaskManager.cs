/*
 * Schedules delegates on thread-pool tasks and returns a CancellationTokenSource as the only
 * handle for stopping them. The Delay methods wait once and then run the action. The DelayPeriodic
 * methods wait before each run, and the Periodic methods run first and wait after. Cancelling the
 * returned source makes the pending Task.Delay throw, which ends the task without another run.
 * HeartbeatVariable instead runs an endless loop whose period steps through a list of stages and
 * reports progress through App.SetHeartbeatCountLabel; ResetHeartbeat restarts it from the first
 * stage through the shared _heartbeatResetAction field.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace dNav
{
    public static class TaskManager
    {
        public static CancellationTokenSource Delay(TimeSpan interval, Action taskAction)
        {
            var cts = new CancellationTokenSource();
            var task = Task.Run(async () =>
            {
                // If the token is cancelled during the wait, Task.Delay throws a
                // TaskCanceledException, so the lambda ends here and the action never runs. The
                // check below covers a cancel that lands after the delay finishes.
                await Task.Delay(interval, cts.Token);
                if (!cts.IsCancellationRequested)
                {
                    taskAction();
                }
            }); // DO NOT ADD .ContinueWith(.., TaskScheduler.FromCurrentSynchronizationContext());
            return cts;
        }

        public static CancellationTokenSource DelayAsync(TimeSpan interval, Func<Task> taskAction)
        {
            var cts = new CancellationTokenSource();
            var task = Task.Run(async () =>
            {
                await Task.Delay(interval, cts.Token);
                if (!cts.IsCancellationRequested)
                {
                    await taskAction();
                }
            }); // DO NOT ADD .ContinueWith(.., TaskScheduler.FromCurrentSynchronizationContext());
            return cts;
        }

        public static CancellationTokenSource DelayAsync(TimeSpan interval, Func<CancellationToken, Task> taskAction)
        {
            var cts = new CancellationTokenSource();
            var task = Task.Run(async () =>
            {
                await Task.Delay(interval, cts.Token);
                if (!cts.IsCancellationRequested)
                {
                    // The same token is handed to the action so it can stop its own work when the
                    // caller cancels.
                    await taskAction(cts.Token);
                }
            }); // DO NOT ADD .ContinueWith(.., TaskScheduler.FromCurrentSynchronizationContext());
            return cts;
        }

        public static CancellationTokenSource DelayPeriodic(TimeSpan interval, Action taskAction)
        {
            var cts = new CancellationTokenSource();
            var task = Task.Run(async () =>
            {
                while (!cts.IsCancellationRequested)
                {
                    // Waits before every run, so the first call comes one interval after the
                    // start; with a zero interval the action runs back to back.
                    await Task.Delay(interval, cts.Token);
                    if (!cts.IsCancellationRequested)
                    {
                        taskAction();
                    }
                }
            }); // DO NOT ADD .ContinueWith(.., TaskScheduler.FromCurrentSynchronizationContext());
            return cts;
        }

        public static CancellationTokenSource DelayPeriodicAsync(TimeSpan interval, Func<Task> taskAction)
        {
            var cts = new CancellationTokenSource();
            var task = Task.Run(async () =>
            {
                while (!cts.IsCancellationRequested)
                {
                    await Task.Delay(interval, cts.Token);
                    if (!cts.IsCancellationRequested)
                    {
                        // The next wait starts only after the awaited action completes, so the gap
                        // between starts is the interval plus the action's run time.
                        await taskAction();
                    }
                }
            }); // DO NOT ADD .ContinueWith(.., TaskScheduler.FromCurrentSynchronizationContext());
            return cts;
        }
        public static CancellationTokenSource DelayPeriodicAsync(TimeSpan interval, Func<CancellationToken, Task> taskAction)
        {
            var cts = new CancellationTokenSource();
            var task = Task.Run(async () =>
            {
                while (!cts.IsCancellationRequested)
                {
                    await Task.Delay(interval, cts.Token);
                    if (!cts.IsCancellationRequested)
                    {
                        await taskAction(cts.Token);
                    }
                }
            }); // DO NOT ADD .ContinueWith(.., TaskScheduler.FromCurrentSynchronizationContext());
            return cts;
        }

        public static CancellationTokenSource Periodic(TimeSpan interval, Action taskAction)
        {
            var cts = new CancellationTokenSource();
            var task = Task.Run(async () =>
            {
                while (!cts.IsCancellationRequested)
                {
                    // Runs at once, before any wait; a cancel after a run makes the next
                    // Task.Delay throw immediately, so no further run happens.
                    taskAction();
                    await Task.Delay(interval, cts.Token);
                }
            }); // DO NOT ADD .ContinueWith(.., TaskScheduler.FromCurrentSynchronizationContext());

            return cts;
        }

        public static CancellationTokenSource PeriodicAsync(TimeSpan interval, Func<Task> taskAction)
        {
            var cts = new CancellationTokenSource(); // DO NOT ADD .ContinueWith(.., TaskScheduler.FromCurrentSynchronizationContext());
            var task = Task.Run(async () =>
            {
                while (!cts.IsCancellationRequested)
                {
                    await taskAction();
                    await Task.Delay(interval, cts.Token);
                }
            });

            return cts;
        }
        public static CancellationTokenSource PeriodicAsync(TimeSpan interval, Func<CancellationToken, Task> taskAction)
        {
            var cts = new CancellationTokenSource();
            var task = Task.Run(async () =>
            {
                while (!cts.IsCancellationRequested)
                {
                    await taskAction(cts.Token);
                    await Task.Delay(interval, cts.Token);
                }
            }); // DO NOT ADD .ContinueWith(.., TaskScheduler.FromCurrentSynchronizationContext());

            return cts;
        }

        /// <summary>
        /// Each HeartbeatVariable call replaces this delegate, so ResetHeartbeat only affects the
        /// most recently started heartbeat and does nothing before the first one.
        /// </summary>
        private static Action _heartbeatResetAction;

        public static void ResetHeartbeat()
        {
            _heartbeatResetAction?.Invoke();
        }


        /// <summary>
        /// Executes a heartbeat every period specified by the timespans.
        /// </summary>
        /// <param name="intervals">List of periods for each 'digit' pair</param>
        /// <param name="taskAction">an ACTION returning a STRING</param>
        public static Task HeartbeatVariable(List<KeyValuePair<TimeSpan, TimeSpan>> intervals, Func<int, int, Task<string>> taskAction)
        {
            ThrowIfInvalidIntervals(intervals);
            var cts = new CancellationTokenSource(); // this is cancelled every time a call to Reset is made.

            // The lambda captures the variable cts, not its current value, so after the loop swaps
            // in a fresh source this still cancels the new one.
            _heartbeatResetAction = () => cts.Cancel();

            var task = Task.Run(async () =>
            {
                string heartbeatLabel = "";
                int index = 0;
                int countAtIndex = 0;
                // Key is the wait between runs and Value is how long to stay at a stage. Example:
                // [(1s, 10s), (5s, 60s)] runs every second until at least 10 seconds have passed,
                // then every 5 seconds; the last stage is never left.
                var nextIntervalAt = DateTimeOffset.Now + intervals[index].Value;

                // The loop has no exit, so the returned task ends only if an exception escapes it,
                // such as one thrown by taskAction.
                while (true)
                {
                    // Reset path: goes back to stage 0 and replaces the cancelled source, because
                    // a cancelled token stays cancelled.
                    if (cts.IsCancellationRequested)
                    {
                        index = 0;
                        countAtIndex = 0;
                        nextIntervalAt = DateTimeOffset.Now + intervals[index].Value;
                        cts = new CancellationTokenSource();
                        continue;
                    }
                    // The label reads stage-run, e.g. "1-3.." while the fourth run at stage 1 is
                    // in progress, then "1-3 " followed by the action's result.
                    heartbeatLabel = $"{index}-{countAtIndex}..";
                    App.SetHeartbeatCountLabel(heartbeatLabel);
                    string taskExecutedResult = await taskAction(index, countAtIndex);
                    heartbeatLabel = $"{index}-{countAtIndex} {taskExecutedResult}";
                    App.SetHeartbeatCountLabel(heartbeatLabel);
                    countAtIndex++;
                    // The empty continuation absorbs the cancellation, so a reset ends the wait
                    // early instead of ending the task. A reset made while taskAction was running
                    // makes this wait finish at once.
                    await Task.Delay(intervals[index].Key, cts.Token).ContinueWith(t => { });
                    if (cts.IsCancellationRequested)
                    {
                        continue;
                    }
                    // Stages advance only right after a wait, so the switch happens at the first
                    // check past nextIntervalAt, not exactly on it.
                    if (index < intervals.Count - 1 && DateTimeOffset.Now >= nextIntervalAt)
                    {
                        index++;
                        countAtIndex = 0;
                        nextIntervalAt = DateTimeOffset.Now + intervals[index].Value;
                    }
                }
            });
            return task;
        }

        /// <summary>
        /// Runs before any task starts so a bad list throws to the caller. Zero durations pass, and
        /// an empty list is rejected because stage 0 is read unconditionally.
        /// </summary>
        private static void ThrowIfInvalidIntervals(List<KeyValuePair<TimeSpan, TimeSpan>> intervals)
        {
            if (intervals == null)
            {
                throw new ArgumentNullException("intervals");
            }
            if (intervals.Count == 0)
            {
                throw new ArgumentException("No intervals specified for periodic task.");
            }
            foreach (var interval in intervals)
            {
                if (interval.Key < TimeSpan.Zero || interval.Value < TimeSpan.Zero)
                {
                    throw new ArgumentException("Negative intervals specified for periodic task.");
                }
            }
        }
    }
}
