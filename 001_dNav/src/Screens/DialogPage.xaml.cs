/*
 * Shows a message page with optional Back and Next buttons, whose text, layout and button
 * visibility are pushed through write-only properties into the DialogPageModel bound to the page.
 * On its first appearance the page can start an app-level form timer. When that timer fires, it
 * simulates Back or Next, whichever delay is longer, and flags the caller through a shared
 * ValueWrapper. Timer and button paths both funnel into the same guarded async handlers, which
 * cancel the timer, then pop, push, return to the main page or wipe the license, and clear
 * App.IsInDialogBox. Taps on the page restart the timer, and the device back button is always
 * swallowed.
 */
using System;
using Lanvilor.dNav.Algolib.CalcDose;
using Lanvilor.dNav.Algolib.UpdateDosage;
using Lanvilor.dNav.Interfaces.General;
using dNav.Common.Models;
using dNav.Network;
using dNav.Screens.Installation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;


using System.Threading.Tasks;

namespace dNav.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogPage : ContentPage
    {
        /// <summary>
        /// Navigation stack that Back pops and Next pushes onto; when null, both buttons only reset
        /// the page's flags without moving.
        /// </summary>
        public NavigationPage ContainingNavigation;
        /// <summary>
        /// Page pushed by Next; used only when ContainingNavigation is set.
        /// </summary>
        public ContentPage NextPage;
        /// <summary>
        /// When true, Next removes this dialog from the stack right after pushing NextPage, so
        /// going back from NextPage skips it.
        /// </summary>
        public bool ShouldRemoveFromStack;
        /// <summary>
        /// Set for the span of one Back or Next handling so that a second tap, or a timer firing
        /// meanwhile, is ignored instead of navigating twice.
        /// </summary>
        private bool isNavigating = false;
        /// <summary>
        /// These write-only setters forward straight to the page model, which the bindings read;
        /// they rely on pageModel, assigned in the constructor.
        /// </summary>
        public bool IsLogoVisible { set { pageModel.IsLogoVisible = value; } }
        public String Message { set { pageModel.Message = value; } }
        public String MessagesDelimByPipe { set { pageModel.MessagesDelimByPipe = value; } }
        /// <summary>
        /// Stored in the model's HorTextAlignDelimByPipe.
        /// </summary>
        public String MessageSpacingDelimByPipe { set { pageModel.HorTextAlignDelimByPipe = value; } }
        public String MessageFontDelimByPipe { set { pageModel.FontSizeDelimByPipe = value; } }
        public double MessageSpacing { set { pageModel.MsgSpacing = value; } }
        public bool HasBackButton { set { pageModel.IsBackVisible = value; } }
        public bool HasNextButton { set { pageModel.IsNextVisible = value; } }
        public bool ReturnToHomePageWhenBackPressed { get; set; }
        public bool WipeLicenseKeyWhenNextPressed { get; set; }

        /// <summary>
        /// Passed to the app's form timer calls as this page's key; None leaves the timer off
        /// whatever the simulate delays are.
        /// </summary>
        public App.FORMS_WITH_TIMEOUT E1to7IAm { get; set; }

        #region This x seconds only pages
        // When this is set to a value > 0
        // the caller is assuming this dialog box captures Next or Back button events
        // but limited to this many seconds after OnAppearing() is called
        private int _TimeoutInSeconds;
        /// <summary>
        /// Passed as the starting count whenever the timer is started or reset.
        /// </summary>
        private readonly int _startAt0 = 0;
        /// <summary>
        /// Handler the timer calls when it fires; stays null when no timer was started, which is
        /// how Back, Next and taps know whether there is a timer to cancel or reset.
        /// </summary>
        private Action _NotifyMeMethod;
        #endregion This x seconds only pages

        private readonly DialogPageModel pageModel;
        public bool StayOnThisDialogPageTillRestart { get; set; }
        private readonly String CLASS = "DialogPage";

        #region Timeout View
        // Simulate Back if no touch in that TO
        private int _simulateBackInThisNumSeconds;
        // Simulate Next in that TO which is greater than back
        private int _simulateNextInThisNumSeconds;
        /// <summary>
        /// Caller-owned flags set to true just before a timeout drives Back or Next, letting the
        /// caller tell a simulated press from a real one; the matching one must be supplied before
        /// its timeout can fire.
        /// </summary>
        private ValueWrapper<Boolean> callersBackWasSimulatedBoolean;
        private ValueWrapper<Boolean> callersNextWasSimulatedBoolean;
        /// <summary>
        /// Starts as NotShownYet so only the first OnAppearing starts a timer; OnAppearing then
        /// sets StayingHere, and Back, Next or a timeout overwrite it.
        /// </summary>
        private LEFT_WHY _transOutReason = LEFT_WHY.NotShownYet;
        private enum LEFT_WHY
        {
            NotShownYet = 0,
            Next = 1,
            Back = 2,
            Timeout = 3,
            StayingHere = 4
        }

        public int SimulateBackAfterTheseNumSeconds { set { _simulateBackInThisNumSeconds = value; } }
        public int SimulateNextAfterTheseNumSeconds { set { _simulateNextInThisNumSeconds = value; } }
        public ValueWrapper<Boolean> TellCallerThatBackWaSimulated { set { callersBackWasSimulatedBoolean = value; } }
        public ValueWrapper<Boolean> TellCallerThatNextWaSimulated { set { callersNextWasSimulatedBoolean = value; } }

        /// <summary>
        /// Only the latest value is kept; the method name and debug text are not recorded.
        /// </summary>
        private void SetTransOutReason(LEFT_WHY why, String ME, String extraDebug = "")
        {
            // Possible that OnAppearing will have marked this as NotShownYet or Timeout,
            // until OnDisappearing is executed. Don't log anymore b/c ordering is jumbled.
            _transOutReason = why;
        }
        #endregion

        #region 23May2021 - OnResume OnSleep for W9 for v3.24.301+

        protected override void OnAppearing()
        {
            String MethodName = "OnAppearing";
            int Flag = UserDTO.LOGBIT_OnStartOnSleepOnResume | UserDTO.LOGBIT_LorveRexBlackoutResumeSleep;

            base.OnAppearing();
            App.DB.LogDebugIf(Flag, CLASS, MethodName, "After base.OnAppearing()");

            // Should be NotShownYet or StayingHere but if not then log it
            if (LEFT_WHY.NotShownYet == _transOutReason)
            {
                // The timer runs only for pages tagged with a form identity and at least one
                // positive simulate delay.
                if (App.FORMS_WITH_TIMEOUT.None != E1to7IAm)
                {
                    if ((_simulateBackInThisNumSeconds > 0) || (_simulateNextInThisNumSeconds > 0))
                    {
                        // The longer delay wins and decides which button is simulated; ties go to
                        // Back. For example Back 30 and Next 60 arm a 60-second Next, while Back
                        // 30 with Next 30 or Next 0 arms a 30-second Back.
                        if (_simulateNextInThisNumSeconds > _simulateBackInThisNumSeconds)
                        {
                            _TimeoutInSeconds = _simulateNextInThisNumSeconds;
                            _NotifyMeMethod = AppSaysNextHasTimedOut;
                        }
                        else
                        {
                            _TimeoutInSeconds = _simulateBackInThisNumSeconds;
                            _NotifyMeMethod = AppSaysBackHasTimedOut;
                        }
                        ((App)App.Current).FormTimeout_StartTimer(E1to7IAm, _TimeoutInSeconds, _startAt0, _NotifyMeMethod);
                    }
                }
            }
            else
            if (LEFT_WHY.StayingHere != _transOutReason)
            {
                // Reached when the page reappears after Back, Next or a timeout, for instance when
                // NextPage is popped; no timer is restarted then.
                String MethodNameDebug = String.Format("Not sure why OnAppearing happened w/_transOutReason={0} != LEFT_WHY.StayingHere... dev error???", _transOutReason);
                App.DB.LogWarnIf(Flag, CLASS, MethodName, MethodNameDebug);
            }

            // Marks the page as shown so a later OnAppearing neither restarts the timer nor takes
            // the first-show branch.
            SetTransOutReason(LEFT_WHY.StayingHere, MethodName, "");
        }

        protected override void OnDisappearing()
        {
            String MethodName = "OnDisappearing";
            int Flag = UserDTO.LOGBIT_LorveRexBlackoutResumeSleep;
            App.DB.LogDebugIf(Flag, CLASS, MethodName, "Logging OnDisappearing to help triage LorveRex OnResume/OnSleep");
            base.OnDisappearing();
        }
        #endregion

        public DialogPage()
        {
            // Raised at construction and cleared by the Back, Next or E5 timeout paths that leave
            // the page.
            App.IsInDialogBox = true;
            InitializeComponent();
            // The page model comes from BindingContext once InitializeComponent has run; the
            // forwarding setters depend on it.
            pageModel = (DialogPageModel)BindingContext;
            Padding = pageModel.PagePadding;

            // Hides the navigation bar back arrow so only btnBack can go back.
            NavigationPage.SetHasBackButton(this, false);
        }
        /// <summary>
        /// Timer callback for a Back timeout: marks the timeout, flags the caller, then runs the
        /// normal Back path, which records Back as the final reason and cancels the timer.
        /// </summary>
        public void AppSaysBackHasTimedOut()
        {
            String MethodName = "AppSaysBackHasTimedOut";
            int Flag = UserDTO.LOGBIT_OnStartOnSleepOnResume | UserDTO.LOGBIT_LorveRexBlackoutResumeSleep;
            App.DB.LogDebugIf(Flag, CLASS, MethodName, "App clas said I timed out, app is in foreground");
            SetTransOutReason(LEFT_WHY.Timeout, "AppSaysIHaveTimedOut", "Will call the back button");
            callersBackWasSimulatedBoolean.Value = true;
            OnBackPressed(this, new EventArgs());
        }

        public void AppSaysNextHasTimedOut()
        {
            String MethodName = "AppSaysNextHasTimedOut";
            int Flag = UserDTO.LOGBIT_OnStartOnSleepOnResume | UserDTO.LOGBIT_LorveRexBlackoutResumeSleep;
            App.DB.LogDebugIf(Flag, CLASS, MethodName, "App clas said I timed out, app is in foreground");


            // A DialogPageAsE5 handles its Next timeout itself: it tags the glucose entry with
            // 't', saves it, titrates pending entries and returns to the main page without calling
            // OnNextPressed or touching the caller's Next flag.
            DialogPageAsE5 _E5asDialogPage = this as DialogPageAsE5;
            if (_E5asDialogPage != null)
            {
                // An E5 that timed out is marked as titration due so policy doesn't stop us from titrating
                _E5asDialogPage.glucoseEntryModelIfE5.AddScreenToSequence('t');
                _E5asDialogPage.glucoseEntryModelIfE5.SaveToDatabase(true, false);
                HeartbeatHelper.TitrateAnyUntitratedPHEs();

                SetTransOutReason(LEFT_WHY.Timeout, "AppSaysIHaveTimedOut", "B/c I'm E5 I go back to main");
                ((App)Application.Current).RestoreMasterDetailPageToMainPage("E5 b/c AppSaysIHaveTimedOut() called");
                App.IsInDialogBox = false;
                return;
            }
            SetTransOutReason(LEFT_WHY.Timeout, "AppSaysIHaveTimedOut", "Will call the next button");
            callersNextWasSimulatedBoolean.Value = true;
            OnNextPressed(this, new EventArgs());
        }

        /// <summary>
        /// async void wrapper so the XAML Clicked event and the timer callback can reach the
        /// awaitable handler.
        /// </summary>
        private async void OnBackPressed(object sender, EventArgs e)
        {
            await OnBackPressedAsync(sender, e);
        }

        protected async Task OnBackPressedAsync(object sender, EventArgs e)
        {
            if (isNavigating == false)
            {
                isNavigating = true;
                MainThread.BeginInvokeOnMainThread(() => { btnBack.IsEnabled = false; });
                // _NotifyMeMethod is non-null only if OnAppearing armed a timer, so the cancel
                // call is skipped otherwise.
                if (_NotifyMeMethod != null)
                {
                    ((App)App.Current).FormTimeout_CancelTimer(E1to7IAm);
                }

                String Log = (ReturnToHomePageWhenBackPressed) ? "Calling restore to MainPage" : "PopAsync-ing back to caller";
                SetTransOutReason(LEFT_WHY.Back, "OnBackPressed", Log);

                if (ReturnToHomePageWhenBackPressed)
                {
                    ((App)App.Current).RestoreMasterDetailPageToMainPage("DialogPage");
                }
                else 
                {
                    // The pop runs on the main thread and is awaited, so the flags below are reset
                    // only after it completes.
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        if (ContainingNavigation != null)
                        {
                            await ContainingNavigation.PopAsync();
                        }
                    });
                }
                App.IsInDialogBox = false;
                isNavigating = false;
                MainThread.BeginInvokeOnMainThread(() => { btnBack.IsEnabled = true; });
            }
        }

        /// <summary>
        /// Returning true consumes the device back button, so leaving this page goes only through
        /// btnBack, btnNext or a timeout.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            String ME = "OnBackButtonPressed(device back)";
            int Flag = UserDTO.LOGBIT_PageFlow;
            String Presently = "BLOCKING hard back button";
            App.DB.LogDebugIf(Flag, CLASS, ME, Presently);
            return true;
        }

        private async void OnNextPressed(object sender, EventArgs e)
        {
            await OnNextPressedAsync(sender, e);
        }

        protected async Task OnNextPressedAsync(object sender, EventArgs e)
        {
            if (isNavigating == false)
            {
                isNavigating = true;
                MainThread.BeginInvokeOnMainThread(() => { btnNext.IsEnabled = false; });
                if (_NotifyMeMethod != null)
                {
                    ((App)App.Current).FormTimeout_CancelTimer(E1to7IAm);
                }

                String Log = (WipeLicenseKeyWhenNextPressed) ? "Wiping DB" : "PopAsync-ing back to caller";
                SetTransOutReason(LEFT_WHY.Next, "OnNextPressed", Log);

                if (WipeLicenseKeyWhenNextPressed)
                {
                    // After the wipe the method returns early, leaving isNavigating true and
                    // btnNext disabled, so this page ignores further Back and Next presses.
                    ReleaseLicensePage.ExecuteTheWipe(App.DB, ConfigConstants.Install_LicenseOnAnotherDeviceWNext);
                    return;
                }

                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    if (ContainingNavigation != null)
                    {
                        await ContainingNavigation.PushAsync(NextPage, Constants.AnimatedTransitionsBetweenScreens);
                    }
                    // Removal follows the completed push, so this page is no longer the visible
                    // one when it is taken off the stack.
                    if (true == ShouldRemoveFromStack)
                    {
                        ContainingNavigation?.Navigation.RemovePage(this);
                    }
                });
                App.IsInDialogBox = false;
                isNavigating = false;
                MainThread.BeginInvokeOnMainThread(() => { btnNext.IsEnabled = true; });
            }
        }

        /// <summary>
        /// Any tap restarts the countdown with the same timeout and handler, so a user touching the
        /// screen keeps it from timing out; with no timer armed nothing happens.
        /// </summary>
        private void OnTapGestureRecognizerTapped(object sender, EventArgs args)
        {
            // Could use Timer.Change(dueTime, period) and abandon these 2 lines
            if (_NotifyMeMethod != null)
            {
                ((App)App.Current).FormTimeout_ResetTimer(E1to7IAm, _TimeoutInSeconds, _startAt0, _NotifyMeMethod);
            }
        }

        /// <summary>
        /// Gives tactile feedback for ConfigConstants.All_VibrateLengthMs as soon as a button is
        /// pressed, before its click handler runs.
        /// </summary>
        protected void OnButtonPressedDown(object sender, EventArgs e)
        {
            // This approach fits MVVM, although Override of OnButtonPressed also possible
            Vibration.Vibrate(ConfigConstants.All_VibrateLengthMs);
        }
    }
}
