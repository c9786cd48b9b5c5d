/*
 * Unlocks the app either when the user types three answers that match the stored security answers
 * or when the backend reports a PIN reset for this user. While the page is shown, a 5-second
 * periodic task polls the server, giving up after five unsuccessful checks or when the app is in
 * the background. A confirmed reset is acknowledged to the server, the stored SecurityPreference
 * is blanked, and the app resumes. The hardware back button is swallowed, so the page is left only
 * through one of these paths.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using Xamarin.Essentials;
using dNav.Network;

namespace dNav.Screens.PINEntry
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PINResetPage : ContentPage
    {
        private readonly string CLASS = "PinResetPage";

        /// <summary>
        /// Loaded once in the constructor; the poll skips its work while this is null.
        /// </summary>
        private readonly Database.UserDemographic user;
        /// <summary>
        /// Cancels the running poll loop; null when no loop is active.
        /// </summary>
        private CancellationTokenSource _timerCts;
        bool isNavigating;
        private const int _NUM_TIMES_TO_CHECK = 5;
        /// <summary>
        /// Remaining failed checks before polling stops; reset to five on every appearance.
        /// </summary>
        private int numTimesToCheckForPinReset;

        public PINResetPage()
        {
            InitializeComponent();
            user = App.Database.GetUserDemographic();
        }

        void ResetPIN_Clicked(object sender, EventArgs e)
        {
            // Guards against re-entry while a resume is in progress.
            if (!isNavigating)
            {
                isNavigating = true;
                resetPIN.IsEnabled = false;
                // Exact string comparison, so case and spacing must match the stored answers.
                if (user.SecurityAnswer1 == entry1.Text &&
                    user.SecurityAnswer2 == entry2.Text &&
                    user.SecurityAnswer3 == entry3.Text)
                {
                    ((App)Application.Current).ResumeWhereUserWasOrStartHomePage(true);
                }
                else
                {
                    invalidEntryLabel.IsVisible = true;
                    // Not awaited; the scroll just brings the error label into view.
                    scrollview1.ScrollToAsync(invalidEntryLabel, ScrollToPosition.Start, false);
                }
                isNavigating = false;
                resetPIN.IsEnabled = true;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Cancels any earlier loop first so re-appearing never runs two polls at once.
            StopTimer();
            numTimesToCheckForPinReset = _NUM_TIMES_TO_CHECK;
            _timerCts = TaskManager.PeriodicAsync(TimeSpan.FromSeconds(5), CheckForPINResetAsync);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            StopTimer();
        }

        protected override bool OnBackButtonPressed()
        {
            var METHOD = "OnBackButtonPressed(device back)";
            var LOGBIT = Common.Models.UserDTO.LOGBIT_OnStartOnSleepOnResume;
            var logMsg = $"BLOCKING hard button exit of app, Current stack: {((App)Application.Current).GetNamesOfCurrentStackOfPages()}";
            App.DB.LogDebugIf(LOGBIT, CLASS, METHOD, logMsg);

            // Returning true consumes the press, keeping the user on this page.
            return true;
        }

        private void StopTimer()
        {
            // Safe to call repeatedly: after the first call the field is null.
            _timerCts?.Cancel();
            _timerCts = null;
        }

        private async Task CheckForPINResetAsync(CancellationToken cancelToken)
        {
            var METHOD = "CheckForPINResetAsync";
            var LOGBIT = Common.Models.UserDTO.LOGBIT_OnStartOnSleepOnResume;

            // With five allowed, five failed checks bring this to 0 and the sixth tick stops the
            // timer.
            if (numTimesToCheckForPinReset <= 0)
            {
                StopTimer();
                return;
            }

            if (user == null)
            {
                return;
            }

            if (cancelToken.IsCancellationRequested)
            {
                return;
            }

            try
            {
                if (DependencyService.Get<Interfaces.IAppForegroundBackgroundState>().IsAppInBackground())
                {
                    App.DB.LogInfoIf(LOGBIT, CLASS, METHOD, "Exit PIN reset b/c dep svc says NOT in fg");
                    StopTimer();
                    return;
                }
            }
            catch (Exception ex)
            {
                var msg = $"Error trying to use the dependency service to check background thread, ex={ex}, {ex.Message}";
                if (!App.HaveLoggediOSBackgroundErrorYet)
                {
                    App.DB.LogError(CLASS, METHOD, msg);
                    App.HaveLoggediOSBackgroundErrorYet = true;
                }
            }

            var pinResetApiResponse = await BackendHelper.AttemptGetPINResetStatusAsync(user.LanvilorID);
            // Both a failed call and a "no reset" answer count against the limit.
            if (pinResetApiResponse.Success == true && pinResetApiResponse.Result == true)
            {
                StopTimer();
                await ClearPINReset();
            }
            else
            {
                numTimesToCheckForPinReset = numTimesToCheckForPinReset - 1;
            }
        }

        private async Task ClearPINReset()
        {
            ApiResponse apiResponse = await BackendHelper.AttemptPostClearPINResetAsync(user.LanvilorID);
            // The local reset still goes ahead when the server acknowledgement fails.
            if (apiResponse.Success == false)
            {
                var METHOD = "ClearPINReset";
                var msg = $"Unable to *tell* server that I got the PIN reset and did it... but I did clear it!";
                App.DB.LogError(CLASS, METHOD, msg);
            }

            // The database update and navigation run on the UI thread because this continuation
            // may resume elsewhere.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                user.SecurityPreference = "";
                App.Database.UpdateUserDemographic(user);
                ((App)Application.Current).ResumeWhereUserWasOrStartHomePage(true);
            });

        }

        protected void OnButtonPressedDown(object sender, EventArgs e)
        {
            // Gives haptic feedback as soon as the button is pressed, before the click fires.
            Vibration.Vibrate(ConfigConstants.All_VibrateLengthMs);
        }
    }
}
