/*
 * Drives the first screen of a blood-glucose entry flow: it collects a reading with its date and
 * time, or shows a cloud-pushed reading read-only, then pushes the event-selection page onto a
 * caller-supplied navigation page. The page model from the XAML binding context holds the entered
 * values and validation state, while this code-behind runs an app-level form timeout, keyboard
 * focus and a navigation guard. _transOutReason records why the page was last left, so OnAppearing
 * can tell a first showing from a return and restart the timer to match. Leaving by back, device
 * back or timeout restores the main page and, for cloud readings, records the pushed reading as
 * rejected locally and on the backend. SetMyNavigationPage must be called before Next or Help,
 * since both push onto that page.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using dNav.Behaviors;
using dNav.Common.Enums;
using dNav.Database;
using dNav.Model;
using dNav.Network;
using dNav.Common.Models;

namespace dNav.Screens.BGReading
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EnterGlucoseDateTimePage : ContentPage
    {
        /// <summary>
        /// Class names passed to the debug logger; the suffixed variants separate pushed-reading,
        /// manual-entry and all-path log lines.
        /// </summary>
        private static readonly string CLASS = "EnterGlucoseDateTimePage";
        private static readonly string CLASSpush = "EnterGlucoseDateTimePage-PushBG";
        private static readonly string CLASSmanual = "EnterGlucoseDateTimePage-Manual";
        private static readonly string CLASSall = "EnterGlucoseDateTimePage-All";

        /// <summary>
        /// Stack that holds this flow's pages; Help and Next push onto it, so it must be assigned
        /// through SetMyNavigationPage before either runs.
        /// </summary>
        private NavigationPage navPageForE1toE4;
        /// <summary>
        /// Reading built across the flow; the same instance goes to SelectEventPage, so later
        /// screens see the glucose, date/time and screen sequence recorded here.
        /// </summary>
        private readonly GlucoseEntryModel glucoseEntryModel;
        private EnterGlucoseDateTimePageModel pageModel;
        /// <summary>
        /// Re-entrancy guard shared by the back, help and next handlers: while one navigation is in
        /// progress the others return without acting, which stops a double tap pushing two pages.
        /// </summary>
        private bool isNavigating = false;

        /// <summary>
        /// NotShownYet holds only before the first OnAppearing; StayingHere is set once the page is
        /// visible and settled.
        /// </summary>
        private enum LEFT_WHY { NotShownYet, Next, Help, Back, Timeout, StayingHere };
        private LEFT_WHY _transOutReason = LEFT_WHY.NotShownYet;
        /// <summary>
        /// Records the reason read by OnAppearing and by the timer-reset handlers, which reset the
        /// timeout only while the reason is StayingHere.
        /// </summary>
        private void SetTransOutReason(LEFT_WHY why, string ME, string extraDebug = "")
        {
            _transOutReason = why;
        }

        // needed to avoid making the caller close the Help screen--just pop back silently
        protected readonly ValueWrapper<bool> backWasSimulated = new ValueWrapper<bool>(false);

        /// <summary>
        /// Starts the flow with a caller-built entry, such as a demo or cloud-pushed reading;
        /// App.IsInE1234 is set before Initialize builds the page.
        /// </summary>
        public EnterGlucoseDateTimePage(GlucoseEntryModel glucoseEntry)
        {
            this.glucoseEntryModel = glucoseEntry;
            App.IsInE1234 = true;
            App.DB.LogDebugIf(UserDTO.LOGBIT_TrackingIsIn1234, CLASS, "ctor", $"Set IsIn1234=True");

            Initialize();
        }

        /// <summary>
        /// Manual-entry default: sequence starts with "B", not a demo and not from the cloud, so
        /// the user types every value.
        /// </summary>
        public EnterGlucoseDateTimePage()
        {
            this.glucoseEntryModel = new GlucoseEntryModel
            {
                ScreenSequence = "B",
                IsDemoScenario = false,
                IsFromCloud = false
            };
            App.IsInE1234 = true;
            App.DB.LogDebugIf(UserDTO.LOGBIT_TrackingIsIn1234, CLASS, "dflt ctor", $"Set IsIn1234=True");
            Initialize();
        }

        public void SetMyNavigationPage(NavigationPage navigation)
        {
            navPageForE1toE4 = navigation;
        }

        private void Initialize()
        {
            InitializeComponent();
            // The cast requires the XAML to declare an EnterGlucoseDateTimePageModel as its
            // binding context.
            pageModel = (EnterGlucoseDateTimePageModel)BindingContext;
            // The page model calls back here when a bound value changes, which resets the E1
            // timeout while the user stays on the page.
            pageModel.TellViewToResetE1Timer = OneOfTheEnteredValuesChanged;
            this.Padding = pageModel.PagePadding;

            bool ret1 = NavigationPage.GetHasBackButton(this);
            bool ret2 = NavigationPage.GetHasNavigationBar(this);
            // With no bar back button, leaving goes through OnBackPressed or OnBackButtonPressed,
            // which cancel the timer and handle pushed readings.
            NavigationPage.SetHasBackButton(this, false);
            ret1 = NavigationPage.GetHasBackButton(this);
            ret2 = NavigationPage.GetHasNavigationBar(this);

            if (glucoseEntryModel.IsFromCloud)
            {
                // A cloud reading is held in mg/dL; when the app displays mmol/L it is converted
                // to a string for the entry, otherwise the integer is shown as is.
                if (ConfigConstants.All_BGUnitOfMeasure == ConfigConstants.BG_CONCENTRATION_UNIT.MMOL_L)
                {
                    pageModel.GlucoseInput =  Constants.BGinMgPerDLIntoMmolPerLString(glucoseEntryModel.Glucose);
                }
                else
                {
                    pageModel.GlucoseInput = $"{glucoseEntryModel.Glucose}";
                }
            }
            // Hands the page model the controls it scrolls, writes errors into and validates;
            // glucoseEntry here is the XAML Entry control, not glucoseEntryModel.
            pageModel.scrollView1 = ScrollView1;
            pageModel.errMsgLabel = ErrMsgLabel;
            pageModel.glucoseEntry = this.glucoseEntry;
            pageModel.dateTimeError = DateTimeError;
            pageModel.ProgressBar = ProgressBarHelper.GetProgressBarForStep1(glucoseEntryModel.Regimen);

            // Cloud readings are shown read-only, with the pushed date/time split into the date
            // and time values.
            if (glucoseEntryModel.IsFromCloud)
            {
                pageModel.IsEditingAllowed = false;
                pageModel.EntryDate = glucoseEntryModel.EntryDateTime.Date;
                pageModel.EntryTime = glucoseEntryModel.EntryDateTime.TimeOfDay;
            }

            if (glucoseEntryModel.IsDemoScenario)
            {
                // Enter data for user, don't let them muck around with it before moving on
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    glucoseEntry.Text = $"{glucoseEntryModel.Glucose}";
                    readingDate.Date = glucoseEntryModel.EntryDateTime;
                    readingTime.Time = new TimeSpan(
                        glucoseEntryModel.EntryDateTime.Hour,
                        glucoseEntryModel.EntryDateTime.Minute,
                        glucoseEntryModel.EntryDateTime.Second);
                });
            }

        }

        private void DBG_HEARTBEAT(string stepName)
        {
        }

        /// <summary>
        /// Any tap on the page resets the form timeout.
        /// </summary>
        private void OnTapGestureRecognizerTapped(object sender, EventArgs args)
        {
            ((App)App.Current).FormTimeout_ResetTimer(App.FORMS_WITH_TIMEOUT.E1, Constants.E1E2E2_5E5TimeoutInSeconds, 0,
                AppSaysIHaveTimedOut);
        }

        /// <summary>
        /// Helper function to check if the Glucose Entry has a value.
        /// </summary>
        public bool IsGlucoseEntryEmpty
        {
            get
            {
                // Reads the control text rather than the page model, so it reflects the value
                // before binding catches up; null and "" both count as empty.
                return glucoseEntry.Text == null || glucoseEntry.Text.Length == 0;
            }
        }

        /// <summary>
        /// Logs when the page disappears.
        /// </summary>
        protected override void OnDisappearing()
        {
            string ME = "OnDisappearing";
            int LOGBIT = UserDTO.LOGBIT_LorveRexBlackoutResumeSleep;

            base.OnDisappearing();
            App.DB.LogDebugIf(LOGBIT, CLASS, ME, $"Logging OnDisappearing to help triage LorveRex OnResume/OnSleep");
        }

        protected override async void OnAppearing()
        {
            string ME = "OnAppearing";
            int LOGBIT = UserDTO.LOGBIT_ProcessPushedBG | UserDTO.LOGBIT_LorveRexBlackoutResumeSleep;
            bool isFirstTimeInE1FromHBPushingBG = false;

            // Called on every showing, including returns from help or the next screen, so the
            // sequence records each visit.
            glucoseEntryModel.AddScreenToSequence('1');
            base.OnAppearing();
            App.DB.LogDebugIf(LOGBIT, CLASSall, ME, "After base.OnAppearing(), stack=" + 
                ((App)Application.Current).GetNamesOfCurrentStackOfPages());

            // First showing: a positive PushGlucose1Up marks a reading pushed from the cloud,
            // whose status is updated here and which later stops the heartbeat.
            if (_transOutReason == LEFT_WHY.NotShownYet) {
                if (glucoseEntryModel.PushGlucose1Up > 0) {
                    glucoseEntryModel.UpdateStatusOfPushedBG(PushToPhoneStatusXTRA.E1_FirstTime);
                    isFirstTimeInE1FromHBPushingBG = true;
                } else {
                    App.DB.LogDebugIf(LOGBIT, CLASSmanual, ME, "stack=" + ((App)Application.Current).GetNamesOfCurrentStackOfPages());
                }

                // Demo runs skip input and the timer and go straight to Next; the early return
                // leaves the reason at Next, as set by OnNextPressedAsync, rather than
                // StayingHere.
                if (glucoseEntryModel.IsDemoScenario) {
                    // no User input; just move on to E2

                    await MainThread.InvokeOnMainThreadAsync(async () => {
                        await OnNextPressedAsync(this, new EventArgs());
                    });
                    return;
                }

                ((App)Application.Current).FormTimeout_StartTimer(App.FORMS_WITH_TIMEOUT.E1, Constants.E1E2E2_5E5TimeoutInSeconds, 0, AppSaysIHaveTimedOut);

                // Focus is set before StartingE1SoHonorFormActivityNow is called.
                await MakeSureBGEntryIsInFocus();
                ((App)Application.Current).StartingE1SoHonorFormActivityNow();   

            } else {
                // coming back to E1

                glucoseEntryModel.UpdateStatusOfPushedBG(PushToPhoneStatusXTRA.E1_Again);

                // Help closed itself after its own timeout: the reason becomes Timeout and
                // OnBackPressed runs from a 0.015 timer callback instead of directly inside
                // OnAppearing.
                if (_transOutReason == LEFT_WHY.Help && backWasSimulated) {

                    SetTransOutReason(LEFT_WHY.Timeout, ME, "To Home Page b/c Help timed out");

                    TimerManager.Shared.StartTimer(.015, () => {
                        OnBackPressed(this, new EventArgs());
                    });

                    return;
                }

                // A return from help restarts the timer without refocusing; a return from the next
                // screen restarts it and refocuses; any other reason only refocuses and leaves the
                // timer stopped.
                if (_transOutReason == LEFT_WHY.Help) {
                    // returned from Help, restart TM
                    ((App)Application.Current).FormTimeout_StartTimer(App.FORMS_WITH_TIMEOUT.E1, Constants.E1E2E2_5E5TimeoutInSeconds, 0, AppSaysIHaveTimedOut);

                } else if (_transOutReason == LEFT_WHY.Next) {
                    // returned from E2, restart TM
                    ((App)Application.Current).FormTimeout_StartTimer(App.FORMS_WITH_TIMEOUT.E1, Constants.E1E2E2_5E5TimeoutInSeconds, 0, AppSaysIHaveTimedOut);
                    await MakeSureBGEntryIsInFocus();

                } else {
                    await MakeSureBGEntryIsInFocus();
                }
            }

            // From here the timer-reset handlers take effect, since each checks for StayingHere.
            SetTransOutReason(LEFT_WHY.StayingHere, ME);
            // The heartbeat flag is cleared only on the first showing of a pushed reading, not on
            // returns.
            if (isFirstTimeInE1FromHBPushingBG) {
                DBG_HEARTBEAT("Setting App.IsHeartbeatRunning=false in E1 being shown");
                App.DB.LogDebugIf(UserDTO.LOGBIT_TrackIsHeartbeatRunning, CLASSpush, ME, $"Set App.IsHeartbeatRunning=false");
                App.IsHeartbeatRunning = false;
            }

            // Checked on every showing; a false value means it was cleared while this flow was
            // open, so it is logged and set again.
            if (!App.IsInE1234) {
                App.DB.LogWarnIf(UserDTO.LOGBIT_TrackingIsIn1234, CLASS, ME, $"UNEXPECTEDLY had to set IsIn1234=True");
                 App.IsInE1234 = true;
            }
        }

        /// <summary>
        /// On Android with editing allowed, focus waits 250 ms on the main thread so the keyboard
        /// appears; elsewhere focus is immediate. Read-only cloud readings get no focus.
        /// </summary>
        private async Task MakeSureBGEntryIsInFocus()
        {
            // android has to have a delay before you can focus or the keyboard will not show up. For some reason.
            if (DependencyService.Get<IPushTokenHelper>().IsAndroid && pageModel.IsEditingAllowed)
            {
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await Task.Delay(250);
                    glucoseEntry.Focus();
                });
            }
            else if (pageModel.IsEditingAllowed)
            {
                glucoseEntry.Focus();
            }
        }

        /// <summary>
        /// Callback given to every start and reset of the E1 timer; marks Timeout and reuses
        /// OnBackPressed to return home.
        /// </summary>
        public void AppSaysIHaveTimedOut()
        {
            string ME = "AppSaysIHaveTimedOut";
            int LOGBIT = UserDTO.LOGBIT_OnStartOnSleepOnResume | UserDTO.LOGBIT_LorveRexBlackoutResumeSleep;

            App.DB.LogDebugIf(LOGBIT, CLASS, ME, $"App clas said I timed out, app is in foreground");
            SetTransOutReason(LEFT_WHY.Timeout, ME, "Will set MainPage to home");
            OnBackPressed(this, new EventArgs());
        }

        protected override bool OnBackButtonPressed()
        {
            // Always returns true, so the platform never pops this page itself; the app restores
            // its main page instead.
            if (isNavigating) return true; // Consume the button press
            isNavigating = true;

            ((App)Application.Current).FormTimeout_CancelTimer(App.FORMS_WITH_TIMEOUT.E1);
            SetTransOutReason(LEFT_WHY.Back, "OnBackButtonPressed", "Heading back to Home Page");

            CancelPushedBGIfWeAreHereBcOfPushedBG("E1 OnBackPressed");

            ((App)Application.Current).RestoreMasterDetailPageToMainPage("E1-DeviceBackButton");
            isNavigating = false;
            return true;
        }

        /// <summary>
        /// Cancels the E1 timer while help is shown; help runs its own timeout and reports through
        /// backWasSimulated, and OnAppearing restarts the E1 timer on return.
        /// </summary>
        private async void HelpPressed(object sender, EventArgs e)
        {
            if (isNavigating) return;
            isNavigating = true;

            ((App)Application.Current).FormTimeout_CancelTimer(App.FORMS_WITH_TIMEOUT.E1);

            glucoseEntryModel.AddScreenToSequence('h');
            glucoseEntryModel.UpdateStatusOfPushedBG(PushToPhoneStatusXTRA.E1_Help);

            // Cleared before each push so a true left from an earlier help visit cannot send
            // OnAppearing home.
            backWasSimulated.Value = false;
            SetTransOutReason(LEFT_WHY.Help, "HelpPressed", "");

            await navPageForE1toE4.PushAsync(new DialogPage
            {
                Title = ConfigConstants.All_HelpTitle,
                MessagesDelimByPipe = ConfigConstants.E1_HelpMsg,
                HasBackButton = true,
                ContainingNavigation = navPageForE1toE4,

                E1to7IAm = App.FORMS_WITH_TIMEOUT.E1_HELP,
                SimulateBackAfterTheseNumSeconds = Constants.E1E2E2_5E5TimeoutInSeconds,
                TellCallerThatBackWaSimulated = backWasSimulated
            }, Constants.AnimatedTransitionsBetweenScreens);

            // Cleared once PushAsync completes, that is when help is shown, not when it closes.
            isNavigating = false;
        }

        /// <summary>
        /// Resets the form timeout while the user is on this form.
        /// </summary>
        public void OneOfTheEnteredValuesChanged()
        {
            // Ignored unless the page is the settled, visible one, so changes before the first
            // showing or during a transition don't restart the timeout.
            if (_transOutReason == LEFT_WHY.StayingHere) {
                ((App)Application.Current).FormTimeout_ResetTimer(App.FORMS_WITH_TIMEOUT.E1, Constants.E1E2E2_5E5TimeoutInSeconds, 0, AppSaysIHaveTimedOut);
            }
        }

        private void GlucoseEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Typing counts as activity, so the timeout restarts on each change while the user
            // stays here.
            if (_transOutReason == LEFT_WHY.StayingHere) {
                ((App)Application.Current).FormTimeout_ResetTimer(App.FORMS_WITH_TIMEOUT.E1, Constants.E1E2E2_5E5TimeoutInSeconds, 0, AppSaysIHaveTimedOut);
            }

            if (string.IsNullOrEmpty(glucoseEntry.Text))
            {
                // This is to overcome a behavioral issue with the glucoseEntry Entry control.
                // When a user removes data from the entry control the binding value is not
                // updated promptly.
                pageModel.IsGlucoseValid = false;
                return;
            } 

            pageModel.ValidateGlucose();
        }

        /// <summary>
        /// Called when the glucose entry loses focus.
        /// </summary>
        private void OnUserFinishedEnteringGlucose(object sender, EventArgs e)
        {
            // Same reset and validation as GlucoseEntry_TextChanged, run again when focus leaves
            // the entry.
            if (_transOutReason == LEFT_WHY.StayingHere) {
                ((App)Application.Current).FormTimeout_ResetTimer(App.FORMS_WITH_TIMEOUT.E1, Constants.E1E2E2_5E5TimeoutInSeconds, 0, AppSaysIHaveTimedOut);
            }

            if (string.IsNullOrEmpty(glucoseEntry.Text))
            {
                // This is to overcome a behavioral issue with the glucoseEntry Entry control.
                // When a user removes data from the entry control the binding value is not
                // updated promptly.
                pageModel.IsGlucoseValid = false;
                return;
            }

            pageModel.ValidateGlucose();
        }

        /// <summary>
        /// Navigate back to the Home screen, aka Main Page screen.
        /// </summary>
        protected void OnBackPressed(object sender, EventArgs e)
        {
            // Shared by the app back button, AppSaysIHaveTimedOut and the help-timeout path in
            // OnAppearing; the reason set here is Back in each case.
            if (isNavigating) return;
            isNavigating = true;

            // Posted to the main thread because callers include the timeout callback and
            // TimerManager, not only the button tap.
            MainThread.BeginInvokeOnMainThread(() => btnBack.IsEnabled = false);

            ((App)Application.Current).FormTimeout_CancelTimer(App.FORMS_WITH_TIMEOUT.E1);
            SetTransOutReason(LEFT_WHY.Back, "OnBackButtonPressed", "Heading back to Home Page");

            CancelPushedBGIfWeAreHereBcOfPushedBG("E1 OnBackPressed");

            ((App)Application.Current).RestoreMasterDetailPageToMainPage("E1-AppBackButton");
            isNavigating = false;

            MainThread.BeginInvokeOnMainThread(() => btnBack.IsEnabled = true);
        }

        /// <summary>
        /// Returns 0 without acting for non-cloud readings. For a cloud reading it stamps the
        /// stored pushed record with status 194 and the UTC accept/reject time, then posts an
        /// IsIgnoreMe event with the same status to the backend one second later, returning
        /// PushGlucose1Up.
        /// </summary>
        public int CancelPushedBGIfWeAreHereBcOfPushedBG(string callerName)
        {
            string ME = "CancelPushedBGIfWeAreHereBcOfPushedBG";
            int LOGBIT = UserDTO.LOGBIT_ProcessPushedBG;

            if (!glucoseEntryModel.IsFromCloud) {
                return 0;
            }

            PushedBGInfo pushedBGInfo = App.Database.GetPushedBGInfo(glucoseEntryModel.PushGlucose1Up);
            // A missing local record is skipped, but the backend post below still happens.
            if (pushedBGInfo != null) {
                pushedBGInfo.PushToPhoneStatus = 194;
                pushedBGInfo.AcceptRejectUTC = DateTime.UtcNow;
                App.Database.UpdatePushedBGInfo(pushedBGInfo);
                App.DB.LogDebugIf(LOGBIT, CLASS, ME,
                    $"Set PushToStatus=194=Rejected for BG={pushedBGInfo.GlucoseMgPerDl}, 1up={pushedBGInfo.PushGlucose1up} (called by '{callerName}')");
            }

            GlucoseEventDTO dto = new GlucoseEventDTO {
                PushGlucose1up = glucoseEntryModel.PushGlucose1Up,
                GlucoseEventDtm = glucoseEntryModel.EntryDateTime,
                GlucoseMgPerDl = glucoseEntryModel.Glucose,
                GlucoseEventType1up = (int)glucoseEntryModel.EntryEvent,
                IsIgnoreMe = true,
                PushToPhoneStatus = 194,
                AppFingerprint = App.AppFingerprint,
                ScreenSequence = glucoseEntryModel.ScreenSequence
            };
            dto.SetMyAIDF(glucoseEntryModel.MyAIDF);

            // give the app one second to post the PushToCloud
            TaskManager.DelayAsync(TimeSpan.FromSeconds(1), async () => {
                await BackendHelper.AttemptPostUserGlucose(App.Database.GetUserDemographic().LanvilorID, dto);
            });

            return glucoseEntryModel.PushGlucose1Up;
        }

        /// <summary>
        /// async void wrapper for the XAML click event; demo runs call OnNextPressedAsync directly
        /// so they can await it.
        /// </summary>
        protected async void OnNextPressed(object sender, EventArgs e)
        {
            await OnNextPressedAsync(sender, e);
        }

        protected async Task OnNextPressedAsync(object sender, EventArgs e)
        {
            if (isNavigating) return;
            isNavigating = true;

            // Disable all buttons -- prevent from being double clicked
            // Must use BeginInvokeOnMainThread otherwise we hit a deadlock on Android
            MainThread.BeginInvokeOnMainThread(() => 
            {
                // Bound flag that disables the buttons until the push finishes.
                pageModel.IsDoingNextButtonClick = true;
            });

            // A demo entry starts this screen's timer too when it comes back from help or E2. The
            // demo's AIDF is left as set.
            ((App)Application.Current).FormTimeout_CancelTimer(App.FORMS_WITH_TIMEOUT.E1);
            if (!glucoseEntryModel.IsDemoScenario) {
                // get latest AIDF in case it changed b/w popup open and user taps Next
                glucoseEntryModel.GetLatestAIDFInCaseItChanged();
            }

            SetTransOutReason(LEFT_WHY.Next, "OnNextPressedAsync", "PushAsync-ing E2");

            // Non-cloud entries, manual or demo, copy the page model's values into the reading,
            // with glucose taken in mg/dL; cloud readings keep their pushed values.
            if (!glucoseEntryModel.IsFromCloud)
            {
                glucoseEntryModel.Glucose = pageModel.BGEntryInMgPerDL;
                glucoseEntryModel.EntryDateTime = pageModel.EntryDateTime;
            }

            // The next page shares this reading and navigation page; because the reason is Next,
            // coming back to this page restarts the timer and refocuses.
            SelectEventPage E2 = new SelectEventPage(navPageForE1toE4, glucoseEntryModel);
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await navPageForE1toE4.PushAsync(E2, Constants.AnimatedTransitionsBetweenScreens);
            });

            // Cleared after PushAsync completes, so once the next page is shown this page's
            // handlers accept input again on return.
            isNavigating = false;

            // Re-enable all buttons; must use BeginInvokeOnMainThread to avoid a deadlock on Android
            MainThread.BeginInvokeOnMainThread(() => 
            {
                pageModel.IsDoingNextButtonClick = false;
            });
        }

        /// <summary>
        /// Vibrate for a small amount of time when buttons are pressed.
        /// </summary>
        protected void OnButtonPressedDown(object sender, EventArgs e)
        {
            Vibration.Vibrate(ConfigConstants.All_VibrateLengthMs);
        }
    }
}
