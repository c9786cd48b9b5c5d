using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace dNav
{
    public class TimerManager
    {
        public static TimerManager Shared = new TimerManager();

        /// <summary>
        /// Blocks for a random delay of msMin to msMax milliseconds.
        /// Does nothing if msMin or msMax is below 1 or msMin is greater than msMax.
        /// </summary>
        public static void Delay(int msMin, int msMax)
        {
            if(msMin <1 || msMax < 1 || msMin>msMax)
            {
                return; 
            }
            // Blocks the calling thread; on the UI thread this can deadlock or freeze the app.
            Task.Delay(randomGenerator.Next(msMin, msMax + 1)).Wait();
        }

        /// <summary>
        /// This is the async version of the above. A blocking wait on the main thread can cause a deadlock,
        /// so prefer: await DelayAsync()
        /// </summary>
        public static async Task DelayAsync(int msMin, int msMax)
        {
            if (msMin < 1 || msMax < 1 || msMin > msMax)
            {
                return;
            }
            await Task.Delay(randomGenerator.Next(msMin, msMax + 1));
        }

        private static readonly System.Random randomGenerator = new System.Random();
        private int _nextHandle;
        /// <summary>
        /// Entries are never removed, so each started timer leaves one entry behind. Not
        /// thread-safe; use it from the UI thread.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<int, bool> shouldTimerComplete = new System.Collections.Generic.Dictionary<int, bool>();

        private TimerManager()
        {
        }

        private int NextHandle
        {
            get
            {
                _nextHandle++;
                return _nextHandle;
            }
        }

        /// <summary>
        /// Returns a handle for StopTimer. Handles start at 1 and never repeat within a run.
        /// </summary>
        public int StartTimer(double seconds, Action doWhenFinished, bool repeats = false)
        {
            var handleToTimer = NextHandle;
            shouldTimerComplete.Add(handleToTimer, true);
            Device.StartTimer(TimeSpan.FromSeconds(seconds),
                () =>
                {
                    // Stopping only takes effect at the next tick, because Device.StartTimer
                    // cannot be cancelled from outside.
                    if (!shouldTimerComplete[handleToTimer])
                    {
                        return false;
                    }
                    doWhenFinished();
                    // Returning true asks Device.StartTimer to fire again after the same interval.
                    return repeats;
                });
            return handleToTimer;
        }

        public void StopTimer(int handleToTimer)
        {
            if (shouldTimerComplete.ContainsKey(handleToTimer))
            {
                shouldTimerComplete[handleToTimer] = false;
            }
        }
    }
}
