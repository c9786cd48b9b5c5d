/*
 * Runs the carbohydrate-entry step of a glucose entry flow: the user types a carb count, which is
 * parsed into the page model, and Next calculates a dose and pushes the following screen onto a
 * shared navigation stack. A private reason field records why the page was last left. OnAppearing
 * reads it to decide whether to focus the input, restart the inactivity timer, auto-advance a demo
 * entry or go home after a timed-out help dialog, and then sets it to StayingHere. The typing and
 * value-change handlers reset the app-level E2_5 timer only in StayingHere, and that timer's
 * expiry calls AppSaysIHaveTimedOut. An isNavigating flag keeps the help, back and next handlers
 * from overlapping.
 */
using Lanvilor.dNav.Algolib.CalcDose;
using Lanvilor.dNav.Interfaces.General;
using System;
using System.Threading.Tasks;
using dNav.Model;
using dNav.TitrationIntegrationHelper;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace dNav.Screens.BGReading
{
    public partial class EnterCarbsPage : ContentPage
    {
        /// <summary>
        /// Class tag passed to every LogDebugIf call on this page.
        /// </summary>
        private static readonly string CLASS = "EnterCarbsPage";

        /// <summary>
        /// Navigation stack shared with the neighbouring steps; every push and pop from this page
        /// goes through it.
        /// </summary>
        readonly NavigationPage navPageForE1toE4;
        readonly GlucoseEntryModel glucoseEntryModel;
        /// <summary>
        /// Why the page was last left. OnAppearing switches on it, and StayingHere is the only
        /// value that lets typing reset the timer.
        /// </summary>
        private enum LEFT_WHY { NotShownYet, Next, Help, Back, Timeout, StayingHere };
        EnterCarbsPageModel pageModel;
        /// <summary>
        /// Set while a help, back or next action runs; a second tap that arrives meanwhile is
        /// ignored.
        /// </summary>
        bool isNavigating;
        LEFT_WHY _transOutReason;

        /// <summary>
        /// Stores the reason that the next OnAppearing and the timer-reset handlers read.
        /// </summary>
        void SetTransOutReason(LEFT_WHY why, String ME, String extraDebug = "")
        {
            _transOutReason = why;
        }
        //=========================================================
        protected readonly ValueWrapper<bool> backWasSimulated = new ValueWrapper<bool>(false);
        //=========================================================
        public EnterCarbsPage(NavigationPage navigation, 
                              GlucoseEntryModel glucoseEntryModel)
        {
            this.navPageForE1toE4 = navigation;
            this.glucoseEntryModel = glucoseEntryModel;

            // Runs InitializeComponent and wires the page model, so the constructor must finish
            // before any handler fires.
            Initialize();
        }
        //=========================================================
        void Initialize()
        {
            InitializeComponent();
            // The XAML supplies the binding context; anything other than an EnterCarbsPageModel
            // here throws on the cast.
            pageModel = (EnterCarbsPageModel)this.BindingContext;
            this.Padding = pageModel.PagePadding;
            pageModel.scrollView1 = ScrollView1;
            pageModel.CarbsInput = glucoseEntryModel.CarbsInput;
            // Lets the page model ask the page to reset the inactivity timer, subject to the
            // StayingHere check in OneOfTheEnteredValuesChanged.
            pageModel.TellViewToResetE2_5Timer = new Action(OneOfTheEnteredValuesChanged);
            pageModel.carbsEntry = carbsEntry;
            pageModel.errMsgLabel = ErrMsgLabel;
            // Progress bar for step 3 of steps 2 to 5, shaped by the regimen, the entry event and
            // whether glucose is low.
            pageModel.ProgressBar = ProgressBarHelper.GetProgressBarForSteps2Thru5(3, glucoseEntryModel.Regimen,
                                                                                  glucoseEntryModel.EntryEvent,
                                                                                  glucoseEntryModel.IsLowGlucose);

            // Hides the navigation bar's back arrow; leaving backwards goes through OnBackPressed
            // or the hardware back handler, which cancel the timer first.
            Xamarin.Forms.NavigationPage.SetHasBackButton(this, false);

            if (glucoseEntryModel.IsDemoScenario)
            {
                //
                // For demo purposes we just want this page to blast through
                //
                MainThread.BeginInvokeOnMainThread(() => 
                {
                    // Fills in the demo carb value and parses it straight away; Next itself is
                    // triggered later by OnAppearing.
                    carbsEntry.Text = $"{glucoseEntryModel.Carbs}";
                    OnUserFinishedEnteringCarbs(null, null); 
                });
            }


        }
        //=========================================================
        void OnTapGestureRecognizerTapped(object sender, EventArgs args)
        {
            ((App)App.Current).FormTimeout_ResetTimer(App.FORMS_WITH_TIMEOUT.E2_5,
                                         Constants.E1E2E2_5E5TimeoutInSeconds, 0,
                                         this.AppSaysIHaveTimedOut);
        }
        //=========================================================
        async void HelpPressed(object sender, EventArgs e)
        {
            // The flag is cleared once the help page's push completes, not when the dialog closes.
            if (!isNavigating)
            {
                isNavigating = true;
                ((App)App.Current).FormTimeout_CancelTimer(App.FORMS_WITH_TIMEOUT.E2_5);

                // Records 'h' in the screen sequence, as OnAppearing records 'c' for this page.
                glucoseEntryModel.AddScreenToSequence('h');
                glucoseEntryModel.UpdateStatusOfPushedBG(Common.Enums.PushToPhoneStatusXTRA.E2_5_Help);

                // Clears any value left from an earlier help visit, so that returning from a help
                // dialog the user closed does not send them home.
                backWasSimulated.Value = false;

                SetTransOutReason(LEFT_WHY.Help, "HelpPressed");

                // The dialog counts down the same timeout length and reports a simulated back
                // through backWasSimulated.
                await navPageForE1toE4.PushAsync(new DialogPage()
                {
                    Title = ConfigConstants.All_HelpTitle,
                    Message = ConfigConstants.E25_HelpMsg,
                    HasBackButton = true,
                    ContainingNavigation = navPageForE1toE4,
                    E1to7IAm = App.FORMS_WITH_TIMEOUT.E2_5_HELP,
                    SimulateBackAfterTheseNumSeconds = Constants.E1E2E2_5E5TimeoutInSeconds,
                    TellCallerThatBackWaSimulated = backWasSimulated
                }, Constants.AnimatedTransitionsBetweenScreens);

                isNavigating = false;
            }
        }
        //=========================================================
        protected override void OnAppearing()
        {
            var ME = "OnAppearing";
            int logBit = Common.Models.UserDTO.LOGBIT_LorveRexBlackoutResumeSleep;

            base.OnAppearing();
            // The same steps run on every appearance, both the first one and a return from help or
            // a later screen.
            App.DB.LogDebugIf(logBit, CLASS, ME, "After base.OnAppearing()");

            // Called on every appearance, before the sequence and push status are updated.
            glucoseEntryModel.DeleteFromDatabase();
            glucoseEntryModel.AddScreenToSequence('c');
            glucoseEntryModel.UpdateStatusOfPushedBG(Common.Enums.PushToPhoneStatusXTRA.E2_5);

            switch (_transOutReason)
            {
                // First appearance: a demo entry advances by itself, and otherwise the user gets
                // focus and a fresh inactivity timer.
                case LEFT_WHY.NotShownYet:
                    {
                        if (glucoseEntryModel.IsDemoScenario)
                        {
                            //
                            // For demo purposes we just want this page to blast through
                            //
                            TimerManager.Shared.StartTimer(0.2, async () => { await MainThread.InvokeOnMainThreadAsync(async () => { await OnNextPressedAsync(this, new EventArgs()); }); }, false);
                        }
                        else
                        {
                            carbsEntry.Focus();
                            ((App)App.Current).FormTimeout_StartTimer(App.FORMS_WITH_TIMEOUT.E2_5,
                                                                     Constants.E1E2E2_5E5TimeoutInSeconds, 0,
                                                                     this.AppSaysIHaveTimedOut);
                        }
                    }
                    break;

                case LEFT_WHY.Help:
                    {
                        // True means the help dialog timed out on its own, so this page gives up
                        // too and the user is sent home.
                        if (backWasSimulated.Value)
                        {
                            ((App)App.Current).FormTimeout_CancelTimer(App.FORMS_WITH_TIMEOUT.E2_5);
                            SetTransOutReason(LEFT_WHY.Timeout, ME, $"To Home Page b/c Help timed out");
                            ((App)App.Current).RestoreMasterDetailPageToMainPageUsingTimer($"E2.5-Help Timed out");
                            // Returns before the reason becomes StayingHere, so the reason stays
                            // Timeout and typing no longer resets the timer.
                            return;
                        }
                        else
                        {
                            ((App)App.Current).FormTimeout_StartTimer(App.FORMS_WITH_TIMEOUT.E2_5,
                                                                    Constants.E1E2E2_5E5TimeoutInSeconds, 0,
                                                                    this.AppSaysIHaveTimedOut);
                        }
                    }
                    break;

                // Back from a later screen: Next cancelled the timer before pushing, so it is
                // started again here.
                case LEFT_WHY.Next:
                    {
                        ((App)App.Current).FormTimeout_StartTimer(App.FORMS_WITH_TIMEOUT.E2_5,
                                                                 Constants.E1E2E2_5E5TimeoutInSeconds, 0,
                                                                 this.AppSaysIHaveTimedOut);
                        carbsEntry.Focus();
                    }
                    break;

                // Back, Timeout and StayingHere only move focus to the input.
                default:
                    {
                        carbsEntry.Focus();
                    }
                    break;
            }

            // From here on, the typing handlers reset the inactivity timer.
            SetTransOutReason(LEFT_WHY.StayingHere, ME);
        }
        //=========================================================
        protected override void OnDisappearing()
        {
            var ME = "OnDisappearing";
            int logBit = Common.Models.UserDTO.LOGBIT_LorveRexBlackoutResumeSleep;

            base.OnDisappearing();
            // Only logs; the inactivity timer is not touched when the page disappears.
            App.DB.LogDebugIf(logBit, CLASS, ME, "Logging OnDisappearing to help triage LorveRex OnResume/OnSleep");
        }
        //=========================================================
        public void AppSaysIHaveTimedOut()
        {
            // Registered as the E2_5 timer's expiry callback whenever this page starts or resets
            // that timer.
            var ME = "AppSaysIHaveTimedOut";
            int logBit = Common.Models.UserDTO.LOGBIT_OnStartOnSleepOnResume | Common.Models.UserDTO.LOGBIT_LorveRexBlackoutResumeSleep;

            App.DB.LogDebugIf(logBit, CLASS, ME, "App clas said I timed out, app is in foreground");
            // Setting Timeout stops the typing handlers from restarting the timer while the app
            // returns to its main page.
            SetTransOutReason(LEFT_WHY.Timeout, "AppSaysIHaveTimedOut", "Will set MainPage to home");
            ((App)App.Current).RestoreMasterDetailPageToMainPage("E2 b/c AppSaysIHaveTimedOut() called");
        }
        //=========================================================
        protected override bool OnBackButtonPressed()
        {
            // Hardware back: cancels the timer and records Back, then leaves the pop to the base
            // implementation.
            if (!isNavigating)
            {
                isNavigating = true;

                // Try to disable back button 
                MainThread.BeginInvokeOnMainThread(() => { btnBack.IsEnabled = false; });

                ((App)App.Current).FormTimeout_CancelTimer(App.FORMS_WITH_TIMEOUT.E2_5);

                // The flag is cleared before the base handler runs, so it guards only this block.
                SetTransOutReason(LEFT_WHY.Back, "OnBackPressed", $"PopAsync-ing back to E2");
                isNavigating = false;

                // Reenable it at Back button completes
                MainThread.BeginInvokeOnMainThread(() => { btnBack.IsEnabled = true; });
            }

            return base.OnBackButtonPressed();
        }
        //=========================================================
        protected async void OnBackPressed(object sender, EventArgs e)
        {
            // On-screen back button: disables itself, cancels the timer and pops back to the
            // previous step.
            if (!isNavigating)
            {
                isNavigating = true;

                // Try to disable back button 
                MainThread.BeginInvokeOnMainThread(() => { btnBack.IsEnabled = false; });

                ((App)App.Current).FormTimeout_CancelTimer(App.FORMS_WITH_TIMEOUT.E2_5);

                SetTransOutReason(LEFT_WHY.Back, "OnBackPressed", $"PopAsync-ing back to E2");
                // The flag stays set until the pop completes, so repeated taps during the pop are
                // ignored.
                await navPageForE1toE4.PopAsync();
                isNavigating = false;

                // Reenable it at Back button completes
                MainThread.BeginInvokeOnMainThread(() => { btnBack.IsEnabled = true; });
            }
        }
        //=========================================================
        public void OneOfTheEnteredValuesChanged()
        {
            // Called by the page model through TellViewToResetE2_5Timer; it has no effect while
            // the page is leaving or has timed out.
            if (_transOutReason == LEFT_WHY.StayingHere) 
            {         
                ((App)App.Current).FormTimeout_ResetTimer(App.FORMS_WITH_TIMEOUT.E2_5,
                                             Constants.E1E2E2_5E5TimeoutInSeconds, 0, 
                                             this.AppSaysIHaveTimedOut);
            }
        }
        //=========================================================
        void CarbsEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each keystroke both keeps the session alive and parses the text again, so
            // pageModel.Carbs follows the entry as it is typed.
            if (_transOutReason == LEFT_WHY.StayingHere) 
            {         
                ((App)App.Current).FormTimeout_ResetTimer(App.FORMS_WITH_TIMEOUT.E2_5,
                                             Constants.E1E2E2_5E5TimeoutInSeconds, 0, 
                                             this.AppSaysIHaveTimedOut);
            }
            ParseCarbs();
        }

        //=========================================================
        void OnUserFinishedEnteringCarbs(object sender, EventArgs e)
        {
            // Also called directly by the demo path in Initialize, before OnAppearing has set
            // StayingHere, so that call skips the timer reset.
            if (_transOutReason == LEFT_WHY.StayingHere) 
            {         
                ((App)App.Current).FormTimeout_ResetTimer(App.FORMS_WITH_TIMEOUT.E2_5,
                                             Constants.E1E2E2_5E5TimeoutInSeconds, 0, 
                                             this.AppSaysIHaveTimedOut);
            }
            ParseCarbs();
        }
        //=========================================================
        void ParseCarbs()
        {
            string carbsStr = carbsEntry.Text;

            // Empty or null text only clears IsCarbsValid and leaves pageModel.Carbs at its
            // previous value.
            if (string.IsNullOrEmpty(carbsStr))
            {
                pageModel.IsCarbsValid = false;
            }
            else
            {
                // TryParse's result is ignored: text that is not a number, or is out of Int16
                // range, gives 0; for example "abc" or "40000" sets Carbs to 0.
                Int16.TryParse(carbsStr, out Int16 carbsInt);

                pageModel.Carbs = carbsInt;
            }
        }
        //=========================================================
        protected async void OnNextPressed(object sender, EventArgs e)
        {
            // Async void wrapper for the button event; the demo timer awaits OnNextPressedAsync
            // directly.
            await OnNextPressedAsync(sender, e);
        }

        protected async Task OnNextPressedAsync(object sender, EventArgs e)
        {
            if (!isNavigating)
            {
                isNavigating = true;
                // Busy flag for the view, set on the main thread and cleared in the finally block.
                MainThread.BeginInvokeOnMainThread(() => { pageModel.IsDoingNextButtonClick = true; });
                // A demo entry starts this page's timer too when it comes back from help or a later screen.
                ((App)App.Current).FormTimeout_CancelTimer(App.FORMS_WITH_TIMEOUT.E2_5);

                try
                {
                    // Copies the parsed carbs into the shared model that the following pages
                    // receive.
                    glucoseEntryModel.Carbs = pageModel.Carbs;
                    PatientHistoryEventType eventType = glucoseEntryModel.EntryEvent;
                    DateTime bgReadingTime = glucoseEntryModel.EntryDateTime;

                    // Zeroed before the calculation, so a failed calculation leaves both doses at
                    // 0.
                    glucoseEntryModel.RecommendedDose = 0;
                    glucoseEntryModel.DoseTakenByUser = 0;
                    // Runs the dose calculation synchronously from the model's glucose, reading
                    // time, event type and carbs; success is tested on its result.
                    var theDose = CalculateDoseHelper.Shared.CalculateDoseAsyncREALLYSYNC(glucoseEntryModel.MyAIDF,
                                                                                          bgReadingTime,
                                                                                          glucoseEntryModel.Glucose,
                                                                                          eventType,
                                                                                          pageModel.Carbs);
                    // On failure the page stays put with no push. Setting StayingHere lets typing
                    // reset the inactivity timer again, and the timer cancelled above starts again.
                    if (!theDose.Success)
                    {
                        SetTransOutReason(LEFT_WHY.StayingHere, "OnNextPressedAsync", $"Error w/Calc Dose so staying here");
                        if (!glucoseEntryModel.IsDemoScenario)
                            ((App)App.Current).FormTimeout_StartTimer(App.FORMS_WITH_TIMEOUT.E2_5,
                                                                     Constants.E1E2E2_5E5TimeoutInSeconds, 0,
                                                                     this.AppSaysIHaveTimedOut);
                        // Returning here still runs the finally block, which clears isNavigating
                        // and the busy flag.
                        return;
                    }

                    // The calculated dose is stored both as the recommendation and as the user's
                    // starting value for later screens.
                    glucoseEntryModel.DoseTakenByUser = theDose.Dose;
                    glucoseEntryModel.RecommendedDose = theDose.Dose;

                    // Checks run in order: an already recommended dose comes first, then a dosage
                    // update, then the regimen's dosing rule. Each branch sets Next before
                    // pushing, so a later return restarts the timer.
                    if (CalculateDoseHelper.Shared.IsDoseAlreadyRecommended)
                    {
                        SetTransOutReason(LEFT_WHY.Next, "OnNextPressedAsync", $"PushAsync-ing DosAlrRec");
                        var pageToPushNext = new DoseAlreadyRecommendedPage(navPageForE1toE4, glucoseEntryModel);
                        await MainThread.InvokeOnMainThreadAsync(async () => { await navPageForE1toE4.PushAsync(pageToPushNext, Constants.AnimatedTransitionsBetweenScreens); });
                        return;
                    }
                    if (CalculateDoseHelper.Shared.IsDosageUpdateSinceLastDose)
                    {
                        SetTransOutReason(LEFT_WHY.Next, "OnNextPressedAsync", $"PushAsync-ing DosUpdted");
                        var pageToPushNext = new DosageUpdatedPage(navPageForE1toE4, glucoseEntryModel, false);
                        await MainThread.InvokeOnMainThreadAsync(async () => { await navPageForE1toE4.PushAsync(pageToPushNext, Constants.AnimatedTransitionsBetweenScreens); });
                        return;
                    }

                    // Dosing events go to the recommended-dose screen, and all other events go
                    // straight to the summary.
                    if (Constants.IsDosingEventForRegimen(eventType, glucoseEntryModel.Regimen))
                    {
                        SetTransOutReason(LEFT_WHY.Next, "OnNextPressedAsync", $"PushAsync-ing E3");
                        var pageToPushNext = new RecommendedDosePage(navPageForE1toE4, glucoseEntryModel, 0d);
                        await MainThread.InvokeOnMainThreadAsync(async () => { await navPageForE1toE4.PushAsync(pageToPushNext, Constants.AnimatedTransitionsBetweenScreens); });
                    }
                    else
                    {
                        // If Non Dosing event skip to E4
                        SetTransOutReason(LEFT_WHY.Next, "OnNextPressedAsync", $"PushAsync-ing E4");
                        var pageToPushNext = new SummaryPage(navPageForE1toE4, glucoseEntryModel, 0d);
                        await MainThread.InvokeOnMainThreadAsync(async () => { await navPageForE1toE4.PushAsync(pageToPushNext, Constants.AnimatedTransitionsBetweenScreens); });
                    }
                }
                finally
                {
                    // Runs on success, on early return and on an exception, so the page never
                    // stays locked in navigation.
                    isNavigating = false;
                    MainThread.BeginInvokeOnMainThread(() => { pageModel.IsDoingNextButtonClick = false; });
                }
            }
        }
        //=========================================================
        protected void OnButtonPressedDown(object sender, EventArgs e)
        {
            // Haptic feedback of the configured length when a button is pressed down.
            Vibration.Vibrate(ConfigConstants.All_VibrateLengthMs);
        }
    }
}
