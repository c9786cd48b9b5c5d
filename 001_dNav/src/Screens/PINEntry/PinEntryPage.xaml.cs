using System;
using System.Threading;
using System.Threading.Tasks;
using dNav.Common;
using dNav.Common.Models;
using dNav.Database;
using dNav.Interfaces;
using dNav.Network;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace dNav.Screens.PINEntry
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PinEntryPage : ContentPage
    {
        private readonly string CLASS = nameof(PinEntryPage);

        private NavigationPage _navPageWithMeAsRootPage = null;

        public void SetMyNavigationPage(NavigationPage navPageWithHomePageAsRootPage)
        {
            _navPageWithMeAsRootPage = navPageWithHomePageAsRootPage;
        }

        private readonly UserDemographic user;
        private CancellationTokenSource _timerCts;
        private bool isNavigating = false;

        /// <summary>
        /// 5 times * 5 seconds before we time out when waiting for a reset
        /// </summary>
        private const int _NUM_TIMES_TO_CHECK = 5;

        /// <summary>
        /// Counter to count down the time to check for a PIN reset
        /// </summary>
        private int numTimesToCheckForPinReset;

        /// <summary>
        /// Static, so the count is shared by all instances; each constructor sets it back to zero.
        /// </summary>
        private static int tapCount;

        public PinEntryPage()
        {
            InitializeComponent();

            user = App.Database.GetUserDemographic();

            VersionLabel.Text = DependencyService.Get<IAppVersion>().GetVersionAndBuildStringUsingFormat(ConfigConstants.All_VersionInfoText);

            // Left empty when there is no stored user or the ID is not positive.
            ShowLanvilorIDHere.Text = (user != null && user.LanvilorID > 0) ? user.LanvilorID.ToString() : "";

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += PinEntryTapped;

            VersionLabel.GestureRecognizers.Add(tapGestureRecognizer);

            tapCount = 0;
        }

        private void PinEntryTapped(object sender, EventArgs e)
        {
            // Ten taps on the version label reveal the ID; once shown it stays shown.
            tapCount += 1;

            //if it is not 10 or has already been made visible...leave
            if (!(tapCount >= 10) || ShowLanvilorIDHere.IsVisible == true)
                return;

            ShowLanvilorIDHere.IsVisible = true;
        }

        /// <summary>
        /// Called when this page appears.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            pinEntry.Focus();
            
            // Cancel any poller left from an earlier appearance so only one runs, then restart the
            // retry budget.
            StopTimer();            
            numTimesToCheckForPinReset = _NUM_TIMES_TO_CHECK;
            _timerCts = TaskManager.PeriodicAsync(TimeSpan.FromSeconds(5), CheckForPINResetAsync);
        }

        /// <summary>
        /// Called when this page disappears.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            
            StopTimer();            
        }
        
        /// <summary>
        /// Called when the back button is pressed (hardware back button on Android devices).
        /// The exit is blocked and logged.
        /// Returns true so the back navigation is not performed.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            string METHOD = nameof(OnBackButtonPressed) + "(device back)";
            int BIT = UserDTO.LOGBIT_OnStartOnSleepOnResume;
            string msg = "BLOCKING hard button exit of app, Current stack: " + ((App)Application.Current).GetNamesOfCurrentStackOfPages();
            App.DB.LogDebugIf(BIT, CLASS, METHOD, msg);

            // Returning true consumes the back press, so this page cannot be left with the
            // hardware button.
            return true;
        }

        private void StopTimer()
        {            
            _timerCts?.Cancel();
            _timerCts = null;
        }

        /// <summary>
        /// Check to see if PIN reset is complete.  If, we shut down the timer,
        /// and attempt to SEND that we got the reset complete our back to our
        /// back-end server.
        /// </summary>
        /// <param name="cancelToken"></param>
        /// <returns></returns>
        private async Task CheckForPINResetAsync(CancellationToken cancelToken)
        {
            string METHOD = nameof(CheckForPINResetAsync);
            int BIT = UserDTO.LOGBIT_OnStartOnSleepOnResume;


            // Budget check runs at the start of each tick: five unsuccessful checks at 5 seconds
            // apart use it up, and the sixth tick stops the timer, about 30 seconds in all.
            if (numTimesToCheckForPinReset <= 0)
            {
                StopTimer();
                return;
            }

            // Returns without spending the budget, so with no stored user the poller keeps ticking
            // until the page disappears.
            if (user == null)
                return;

            if (cancelToken.IsCancellationRequested)
                return;

            //1st attempt to see if app is still in foreground
            try
            {
                if (DependencyService.Get<IAppForegroundBackgroundState>().IsAppInBackground())
                {
                    //if we're no longer the tab in focus...there is NO ui, thread and we shouldn't 
                    // be updating the db (from the background thread)
                    string msg = "Exit PIN entry b/c dep svc says NOT in fg";
                    App.DB.LogInfoIf(BIT, CLASS, METHOD, msg);
                    StopTimer();
                    return;
                }
            }
            catch (Exception iosEx)
            {
                string msg = $"Error trying to use the dependency service to check background thread, ex={iosEx}, {iosEx.Message}";

                // Only log the first time.  Otherwise we get spammed, because the IsAppInBackground just gets the exception over and over.
                if (!App.HaveLoggediOSBackgroundErrorYet)
                {
                    App.DB.LogError(CLASS, METHOD, msg);
                    App.HaveLoggediOSBackgroundErrorYet = true;
                }
            }

            ApiResponse<bool> response = await BackendHelper.AttemptGetPINResetStatusAsync(user.LanvilorID);
            // Only a successful call reporting true counts as a completed reset; failed calls and
            // false results both spend one check.
            if (response.Success && response.Result)
            {
                // Stopped before awaiting the clear, so the timer is cancelled while the post
                // runs.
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
            ApiResponse response = await BackendHelper.AttemptPostClearPINResetAsync(user.LanvilorID);
           
            // A failed post is only logged; the local reset below still runs.
            if (!response.Success)
            {
                string METHOD = nameof(ClearPINReset);
                string msg = "Unable to *tell* server that I got the PIN reset and did it... but I did clear it!";
                App.DB.LogError(CLASS, METHOD, msg);
            }

            // The user record and the navigation are changed on the main thread, because this
            // method runs from the timer callback.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                user.SecurityPreference = "";
                App.Database.UpdateUserDemographic(user);
                ((App)App.Current).ResumeWhereUserWasOrStartHomePage(true);
            });
        }

        private async void ForgotPinButton_Clicked(object sender, EventArgs e)
        {
            // The flag and the disabled button keep a double tap from pushing two pages while the
            // awaits run.
            if (!isNavigating)
            {
                isNavigating = true;
                forgotPinButton.IsEnabled = false;

                // Reset needs all three security answers; if any is blank, an explanation dialog
                // is shown instead.
                if (string.IsNullOrWhiteSpace(user.SecurityAnswer1) || string.IsNullOrWhiteSpace(user.SecurityAnswer2) || string.IsNullOrWhiteSpace(user.SecurityAnswer3))
                {
                    await Navigation.PushAsync(new DialogPage()
                    {
                        ContainingNavigation = (NavigationPage)Application.Current.MainPage,
                        Title = ConfigConstants.PinEntry_ForgotPinNotAvailableTitleText,
                        Message = ConfigConstants.PinEntry_ForgotPinNotAvailableMessageText,
                        HasBackButton = true
                    }, Constants.AnimatedTransitionsBetweenScreens);
                }
                else
                {
                    //This is so we don't kick the user out of the app when waiting for reset.
                    StopTimer();

                    var page = new PINResetPage();                    
                    // Requires SetMyNavigationPage to have been called first; the field starts as
                    // null.
                    await _navPageWithMeAsRootPage.PushAsync(page);
                }

                isNavigating = false;
                forgotPinButton.IsEnabled = true;
            }
        }

        private void PinEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The PIN is checked only at exactly four characters; any other length hides the error
            // label.
            if (pinEntry.Text != null && pinEntry.Text.Length == 4)
            {
                // Compared as a number, so leading zeros drop out: "0123" parses to 123 and
                // matches a stored PIN of 123.
                if (!string.IsNullOrWhiteSpace(pinEntry.Text) && int.TryParse(pinEntry.Text, out int enteredPin) && user.PIN == enteredPin)
                {
                    StopTimer();
                    ((App)Application.Current).ResumeWhereUserWasOrStartHomePage(true);
                    return;
                }
                else
                {
                    invalidPinLabel.IsVisible = true;
                    scrollview1.ScrollToAsync(invalidPinLabel, ScrollToPosition.Start, false);
                    pinEntry.Focus();
                }
            }
            else
                invalidPinLabel.IsVisible = false;
        }
        
        protected void OnButtonPressedDown(object sender, EventArgs e)
        {
            Vibration.Vibrate(ConfigConstants.All_VibrateLengthMs);
        }

    }
}
