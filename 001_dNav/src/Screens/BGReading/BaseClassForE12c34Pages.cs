/*
 * Gives pages a 180-second inactivity timeout whose start point can be backdated, so time already
 * spent on an earlier screen carries over. StartTimer resets that point and starts a check every
 * 500 ms. Once the limit passes, the check records 'T' in the shared glucose entry model's screen
 * sequence and runs the subclass's OnScreenTimedOut on the main thread. Leaving the page cancels
 * the check.
 */
using System;
using System.Timers;
using dNav.Model;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace dNav.Screens.BGReading
{
    public abstract class BaseClassForE12c34Pages : ContentPage
    {
        #region timing

        protected GlucoseEntryModel _MyGlucoseEntryModel;
        DateTimeOffset _lastInteractedTime = DateTimeOffset.Now;
        private System.Threading.CancellationTokenSource _timeoutCts;
        protected double _secondsAlreadyDoneOnTimer;

        protected readonly ValueWrapper<bool> backWasSimulated = new ValueWrapper<bool>(false);


        protected abstract System.Threading.Tasks.Task OnScreenTimedOut(Object sender, System.EventArgs e);

        protected void StartTimer(double secondsAlreadyDoneOnTimer)
        {
            // Cancelling first means that calling StartTimer again does not leave an earlier
            // periodic check running.
            TurnOffTimer();
            UpdateTimeout(secondsAlreadyDoneOnTimer);
            _timeoutCts = TaskManager.PeriodicAsync(TimeSpan.FromMilliseconds(500), CheckScreenTimeoutAsync);
        }

        protected void TurnTimerBackOn()
        {
            // Unlike StartTimer, this neither cancels an existing check nor resets the start
            // point, so elapsed time keeps counting from before the timer was turned off.
            _timeoutCts = TaskManager.PeriodicAsync(TimeSpan.FromMilliseconds(500), CheckScreenTimeoutAsync);
        }

        protected void UpdateTimeout(double secondsAlreadyDoneOnTimer)
        {
            // Backdates the start point: passing 60 means the 180-second limit is reached 120
            // seconds from now.
            _lastInteractedTime = DateTimeOffset.Now.AddSeconds(-secondsAlreadyDoneOnTimer);
        }

        protected void TurnOffTimer()
        {
            _timeoutCts?.Cancel();
            _timeoutCts = null;
        }

        protected async System.Threading.Tasks.Task<bool> CheckScreenTimeoutAsync()
        {
            if (DateTimeOffset.Now - _lastInteractedTime > TimeSpan.FromSeconds(180))
            {
                _MyGlucoseEntryModel.AddScreenToSequence('T');
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await OnScreenTimedOut(this, new EventArgs());
                });
                return true;
            }
            return false;
        }
        #endregion //timing

        public BaseClassForE12c34Pages(GlucoseEntryModel glucoseEntryModel, double secondsIntoTimer)
        {
            _MyGlucoseEntryModel = glucoseEntryModel;
            _secondsAlreadyDoneOnTimer = secondsIntoTimer;
        }

        protected override void OnDisappearing()
        {
            TurnOffTimer();
            base.OnDisappearing();
        }
    }
}
