using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using dNav.Common.Models;
using dNav.Model;
using dNav.TitrationIntegrationHelper;
using System.Threading.Tasks;

namespace dNav.Screens.BGReading
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DoseAlreadyRecommendedPage : ContentPage
    {
        #region FIELDS

        private readonly NavigationPage navPageForE1toE4;
        private readonly GlucoseEntryModel glucoseEntryModel;

        private bool isNavigating;

        private readonly string CLASS = "DoseAlreadyRecommendedPage";

        enum LEFT_WHY { NotShownYet, Next, Timeout, StayingHere };
        private LEFT_WHY _transOutReason;
        private void SetTransOutReason(LEFT_WHY why, string ME, string extraDebug = "") { _transOutReason = why; }

        #endregion FIELDS

        #region CONSTRUCTOR, ONAPPEARING, ON DISAPPEARING
                /// <summary>
                /// C T O R
                /// </summary>
                /// <param name="navigation"></param>
                /// <param name="glucoseEntryModel"></param>
        public DoseAlreadyRecommendedPage(NavigationPage navigation, GlucoseEntryModel glucoseEntryModel)
        {
            this.navPageForE1toE4 = navigation;
            this.glucoseEntryModel = glucoseEntryModel;

            Initialize();
        }

        private void Initialize()
        {
            InitializeComponent();
            // The toolbar back arrow is hidden as well, matching the blocked device back button.
            NavigationPage.SetHasBackButton(this, false);

            // The entry event is turned into its configured display name and put into the E6
            // message template.
            string configifiedEventName = ConfigConstants.GetConfigifiedStringNameForEvent(glucoseEntryModel.EntryEvent);
            string msg = string.Format(ConfigConstants.E6_Message, configifiedEventName);
            DoseAlreadyRecommendedPageModel vm = (DoseAlreadyRecommendedPageModel)BindingContext;
            vm.Message = msg;
            // Padding comes from the view model built by the XAML BindingContext, so
            // InitializeComponent must run before the cast above.
            Padding = vm.PagePadding;
        }

        void OnTapGestureRecognizerTapped(object sender, System.EventArgs args)
        {
            App app = (App)App.Current;
            // Any tap on the grid or message restarts the 15-second E6 timeout, so the page only
            // times out after 15 seconds with no touch.
            app.FormTimeout_ResetTimer(App.FORMS_WITH_TIMEOUT.E6, Constants.DoseAlreadyRecommendedTimeBeforeTransitioningInSeconds, 0d, new Action(this.AppSaysIHaveTimedOut));
        }

        protected override void OnAppearing()
        {
            string ME = "OnAppearing";

            int LOGGING = UserDTO.LOGBIT_BioTelBlackoutResumeSleep;

            base.OnAppearing();
            App.DB.LogDebugIf(LOGGING, this.CLASS, ME, "After base.OnAppearing()");
            glucoseEntryModel.AddScreenToSequence('r');
            // _transOutReason starts as NotShownYet, so only the first appearance starts the demo
            // auto-advance or the E6 timeout; later appearances (such as returning from
            // background) must not restart them.
            if (_transOutReason == LEFT_WHY.NotShownYet)
            {
                if (glucoseEntryModel.IsDemoScenario)
                {
                    // Demo runs skip the 15-second form timeout and press Next automatically after
                    // 0.2 seconds, going through the same guarded path as a real tap.
                    TimerManager.Shared.StartTimer(0.2, async () =>
                    {
                        await MainThread.InvokeOnMainThreadAsync(async () => {
                            await this.OnNextPressedAsync(this, new EventArgs());
                        });
                    });
                }
                else
                {
                    App app = (App)App.Current;
                    app.FormTimeout_StartTimer(App.FORMS_WITH_TIMEOUT.E6, Constants.DoseAlreadyRecommendedTimeBeforeTransitioningInSeconds, 0d, new Action(this.AppSaysIHaveTimedOut));
                }
            }
            else
            {
                // A timeout while backgrounded already set Timeout and scheduled the move to the
                // summary, so this appearance returns early and leaves the reason unchanged.
                if (_transOutReason == LEFT_WHY.Timeout)
                {
                    string MSG = "E6 timed out with app not the foreground app";
                    App.DB.LogDebugIf(LOGGING, this.CLASS, ME, MSG);
                    return;
                }
                else if (_transOutReason != LEFT_WHY.StayingHere)
                {
                    string MSG = string.Format("Not sure why OnAppearing happened w/_transOutReason={0} != LEFT_WHY.StayingHere... dev error???", _transOutReason);
                    App.DB.LogWarnIf(LOGGING, this.CLASS, ME, MSG);
                }
            }
            // Set after the first appearance so a later OnAppearing with StayingHere is treated as
            // expected and does not start a second timer or demo advance.
            SetTransOutReason(LEFT_WHY.StayingHere, ME, "");
        }

        protected override void OnDisappearing()
        {
            string ME = "OnDisappearing";
            int LOGGING = UserDTO.LOGBIT_BioTelBlackoutResumeSleep;
            App.DB.LogDebugIf(LOGGING, this.CLASS, ME, "Logging OnDisappearing to help triage BioTel OnResume/OnSleep");
            base.OnDisappearing();
        }
        #endregion CONSTRUCTOR, ONAPPEARING, ON DISAPPEARING

        #region APP SAYS I TIMED OUT, NEXT BUTTON PRESSED, DEVICE BACK BUTTON

        /// <summary>
        /// This is called by app if there's a timeout while app is in Foreground. Remember
        ///  if app is in Background, when the app is resumed then the BasePage will take care
        ///  of telling us about the timeout
        /// </summary>
        public void AppSaysIHaveTimedOut()
        {
            const string ME = "AppSaysIHaveTimedOut";
            int LOGGING = UserDTO.LOGBIT_OnStartOnSleepOnResume | UserDTO.LOGBIT_BioTelBlackoutResumeSleep;
            App.DB.LogDebugIf(LOGGING, this.CLASS, ME, "App class said I timed out, while app is in fg");
            // Recorded before navigating so that an OnAppearing during the move to the summary
            // takes the early return instead of restarting the timeout.
            SetTransOutReason(LEFT_WHY.Timeout, "AppSaysIHaveTimedOut", "Will push E4");
            isNavigating = true;
            MainThread.BeginInvokeOnMainThread(() => btnNext.IsEnabled = false);

            glucoseEntryModel.AddScreenToSequence('t');
            SummaryPage E4 = new SummaryPage(navPageForE1toE4, glucoseEntryModel, 0);
            // NOTE that this was called from ticking timer via App.ForceGoTo_AssumingTimedOut()
            //   which is complicated because App needs to inform this page that timeout happened but if
            //   we are in BG State where 2 pages are up (E2 and then E6) then whichever page called
            //   App.FormTimeout_StartTimer() is the ScreenUnderTimeout, this page in this case...
            //
            // Now since we got called immediately after that timer-ticker called us, we can go to next screen
            //  but just in case it gets stuck somehow and doesn't go to E4 as we want we will also setup a
            //  ticker to make it happen, just not gonna tell User currently looking at this page
            TimerManager.Shared.StartTimer(0.001, async () => {
                await MainThread.InvokeOnMainThreadAsync(async () => {
                    await navPageForE1toE4.PushAsync(E4, Constants.AnimatedTransitionsBetweenScreens);
                    // This page is removed only after the summary has been pushed, so the
                    // navigation stack is never left without a visible page.
                    navPageForE1toE4.Navigation.RemovePage(this);
                });
            });
        }

        /// <summary>
        /// Just like AppSaysIHaveTimedOut() except that the app is NOT in the Foreground and the
        /// app passes us number of seconds we should log in our log as how long PAST the timeout the
        /// app actually was reactivated
        /// </summary>
        public void AppSaysGoToE4(double pastTimeroutNumberOfSeconds)
        {
            const string ME = "AppSaysGoToE4";
            int LOGGING = UserDTO.LOGBIT_OnStartOnSleepOnResume | UserDTO.LOGBIT_BioTelBlackoutResumeSleep;
            App.DB.LogDebugIf(LOGGING, this.CLASS, ME, string.Format("App class said I timed out (by extra {0} seconds) with app NOT in fg...heading to E4", pastTimeroutNumberOfSeconds));
            SetTransOutReason(LEFT_WHY.Timeout, "AppSaysIHaveTimedOut", "Will go on to E4");
            isNavigating = true;
            MainThread.BeginInvokeOnMainThread(() => btnNext.IsEnabled = false);

            glucoseEntryModel.AddScreenToSequence('t');
            // Unlike the foreground timeout, which passes 0, the seconds past the timeout are
            // handed to the summary page.
            SummaryPage E4 = new SummaryPage(navPageForE1toE4, glucoseEntryModel, pastTimeroutNumberOfSeconds);
            TimerManager.Shared.StartTimer(0.001, async () => {
                await MainThread.InvokeOnMainThreadAsync(async () => {
                    await navPageForE1toE4.PushAsync(E4, Constants.AnimatedTransitionsBetweenScreens);
                    navPageForE1toE4.Navigation.RemovePage(this);
                    });
            });
        }


        /// <summary>
        /// As outlined in defect 2306, to prevent crashes due to low memory
        ///   spec for this version says there is no back button anywhere in app
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            string ME = "OnBackButtonPressed(device back)";
            int LOGGING = UserDTO.LOGBIT_PageFlow;
            const string MSG = "BLOCKING hard back button";

            App.DB.LogDebugIf(LOGGING, this.CLASS, ME, MSG);

            // Returning true consumes the device back button, so this page can only be left by
            // Next or by the timeout.
            return true;
        }
        /// <summary>
        /// Whether user pressed next or we did it ourselves via the demo timer, this code should work
        /// </summary>
        protected async void OnNextPressed(object sender, EventArgs e)
        {
            await OnNextPressedAsync(sender, e);
        }
        protected async Task OnNextPressedAsync(object sender, EventArgs e)
        {
            // isNavigating stops a second tap, or the demo timer together with a tap, from pushing
            // two pages or removing this page twice.
            if (!isNavigating)
            {
                isNavigating = true;
                // If this is multiple button taps on the Next btn, after the 1st tap we no longer need to listen to timer
                MainThread.BeginInvokeOnMainThread(() => btnNext.IsEnabled = false);
                if (!glucoseEntryModel.IsDemoScenario)
                {
                    App app = (App)App.Current;
                    // The E6 timeout is cancelled before navigating so the timer cannot also push
                    // the summary page. Demo runs never started it.
                    app.FormTimeout_CancelTimer(App.FORMS_WITH_TIMEOUT.E6);
                }
                CalculateDoseHelper cd = CalculateDoseHelper.Shared;
                // When the dosage was updated since the last dose, the updated-dosage screen (E7)
                // comes first; otherwise the recommended-dose screen (E3) is shown.
                if (cd.IsDosageUpdateSinceLastDose)
                {
                    SetTransOutReason(LEFT_WHY.Next, "OnNextPressedAsync", "PushAsync-ing E7");
                    // COMING FROM HISTORY RECALC
                    DosageUpdatedPage E7 = new DosageUpdatedPage(navPageForE1toE4, glucoseEntryModel, TimeoutTakesUserToSummary: true);
                    // 2021-0929-0937 Wrapping the next 2 lines because we see exception "java.lang.SecurityException: Rejecting package <app package>; Unknown calling package:"
                    //   which we believe is because PushAsync raises INavigatedFrom interface in current active page (stops keyboard) while
                    //   code continues executing other things. Specifically, we believe doing RemovePage() right after PushAsync is causing the
                    //   crash. The invokeONMainThreadAsync is supposed to make this wait until Keyboard is done before we continue executing
                    //   so there won't be a race condition.
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        await navPageForE1toE4.PushAsync(E7, Constants.AnimatedTransitionsBetweenScreens);
                        // RemovePage comes only after the awaited PushAsync, so the new page is on
                        // the stack before this one leaves it.
                        navPageForE1toE4.Navigation.RemovePage(this);
                    });
                    // The flag is cleared after navigation on this branch, but the button stays
                    // disabled because this page has already left the stack.
                    isNavigating = false;
                    return;
                }
                SetTransOutReason(LEFT_WHY.Next, "OnNextPressedAsync", "PushAsync-ing E3");
                RecommendedDosePage E3 = new RecommendedDosePage(navPageForE1toE4, glucoseEntryModel, 0);
                    // 2021-0929-0937 Wrapping the next 2 lines because we see exception "java.lang.SecurityException: Rejecting package <app package>; Unknown calling package:"
                    //   which we believe is because PushAsync raises INavigatedFrom interface in current active page (stops keyboard) while
                    //   code continues executing other things. Specifically, we believe doing RemovePage() right after PushAsync is causing the
                    //   crash. The invokeONMainThreadAsync is supposed to make this wait until Keyboard is done before we continue executing
                    //   so there won't be a race condition.
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                       await navPageForE1toE4.PushAsync(E3, Constants.AnimatedTransitionsBetweenScreens);
                       navPageForE1toE4.Navigation.RemovePage(this);
                    });
                isNavigating = false;
                // The button is enabled again only on the E3 path, after this page has been
                // removed from navigation.
                MainThread.BeginInvokeOnMainThread(() => btnNext.IsEnabled = true);
            }
        }

        #endregion APP SAYS I TIMED OUT, NEXT BUTTON PRESSED, DEVICE BACK BUTTON

        #region MISC

        protected void OnButtonPressedDown(object sender, EventArgs e)
        {
            // Vibrates on press-down, before Clicked fires, so the user feels feedback even if
            // navigation is slow.
            Vibration.Vibrate(ConfigConstants.All_VibrateLengthMs);
        }
        #endregion MISC
    }
}
