/*
 * Drives E4, the last screen of a glucose entry. It keeps an app-owned timeout running while the
 * page shows, and pauses it while a help page is pushed. It reads _transOutReason in OnAppearing
 * to tell a first showing from a return from help. Done, a timeout, or a help page that timed out
 * all lead to FinishEntry, which saves the reading and titrates. Control then returns to the main
 * page, or to the test harness in a demo scenario.
 */
using System;
using dNav.Common.Models;
using dNav.Model;
using dNav.Network;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace dNav.Screens.BGReading
{
    /// <summary>
    /// E4, the summary that ends a glucose entry. Done, or its timeout, saves the reading as
    /// final, titrates and goes home.
    /// </summary>
    public partial class SummaryPage : ContentPage
    {
        static readonly string CLASS = "SummaryPage";

        /// <summary>
        /// This is the stack that holds E1 to E4; help is pushed onto it so that its Back returns
        /// to this page.
        /// </summary>
        private readonly NavigationPage navPageForE1toE4;
        private readonly GlucoseEntryModel glucoseEntryModel;

        /// <summary>
        /// This flag is set while Help, Done or a timeout is being handled, and a call that arrives
        /// meanwhile does nothing. Only HelpPressed awaits, so only there can the flag stay set
        /// across another event.
        /// </summary>
        private bool isNavigating = false;
        /// <summary>
        /// Records why the page last left view, so OnAppearing can tell a first showing, a return
        /// from help and a repeated appearance apart.
        /// </summary>
        private LEFT_WHY _transOutReason = LEFT_WHY.NotShownYet;
        /// <summary>
        /// Holds the seconds already counted against the timeout, taken from the constructor
        /// argument. It is used only on the first non-demo showing and then zeroed.
        /// </summary>
        private double _secondsAlreadyDoneOnTimer;
        /// <summary>
        /// The help page is given this wrapper and sets it when it pops itself after its own
        /// timeout. Being a shared object, it lets the dialog's write be seen here.
        /// </summary>
        private ValueWrapper<bool> backWasSimulated = new ValueWrapper<bool>(false);

        public SummaryPage(NavigationPage navPageForE1toE4, GlucoseEntryModel glucoseEntryModel, double defaultHourOffset)
        {
            this.navPageForE1toE4 = navPageForE1toE4;
            this.glucoseEntryModel = glucoseEntryModel;
            _secondsAlreadyDoneOnTimer = defaultHourOffset;

            InitializeComponent();

            // This hides only the navigation bar's back arrow; the hardware back button is blocked
            // in OnBackButtonPressed.
            NavigationPage.SetHasBackButton(this, false);
            var pageModel = new SummaryPageModel(glucoseEntryModel);
            BindingContext = pageModel;
            Padding = pageModel.PagePadding;
        }

        /// <summary>
        /// Any tap restarts the E4 timeout from zero elapsed seconds, so the screen stays up while
        /// the user touches it.
        /// </summary>
        private void OnTapGestureRecognizerTapped(object sender, EventArgs args)
        {
            ((App)Application.Current).FormTimeout_ResetTimer(App.FORMS_WITH_TIMEOUT.E4, Constants.SummaryTimeoutInSeconds, 0.0, AppSaysIHaveTimedOut);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            App.DB.LogDebugIf(UserDTO.LOGBIT_PageFlow, CLASS, nameof(OnAppearing), $"from {_transOutReason}");

            // '4' is added on every appearance, so a help visit leaves 'h' followed by another '4'
            // in the sequence.
            glucoseEntryModel.AddScreenToSequence('4');
            if (_transOutReason == LEFT_WHY.NotShownYet)
            {
                if (glucoseEntryModel.IsDemoScenario)
                {
                    // A demo entry presses Done by itself, as E3 presses Next.
                    TimerManager.Shared.StartTimer(0.2, () => MainThread.BeginInvokeOnMainThread(() => OnDonePressed(this, EventArgs.Empty)));
                }
                else
                {
                    ((App)Application.Current).FormTimeout_StartTimer(App.FORMS_WITH_TIMEOUT.E4, Constants.SummaryTimeoutInSeconds, _secondsAlreadyDoneOnTimer, AppSaysIHaveTimedOut);
                    _secondsAlreadyDoneOnTimer = 0.0;
                }
            }
            else if (_transOutReason == LEFT_WHY.Help)
            {
                // Back from a help page that timed out counts as this screen timing out.
                if (backWasSimulated.Value)
                {
                    OnScreenDidTimeout(true);
                    return;
                }
                ((App)Application.Current).FormTimeout_StartTimer(App.FORMS_WITH_TIMEOUT.E4, Constants.SummaryTimeoutInSeconds, 0.0, AppSaysIHaveTimedOut);
            }
            // On any later appearance that is not from help, no timer is started and the one
            // already running keeps counting.
            _transOutReason = LEFT_WHY.StayingHere;
        }

        private async void HelpPressed(object sender, EventArgs e)
        {
            if (!isNavigating)
            {
                isNavigating = true;
                ((App)Application.Current).FormTimeout_CancelTimer(App.FORMS_WITH_TIMEOUT.E4);
                // Only 'h' is recorded when Help is pressed. A timeout that follows on the help
                // page adds 'T' when OnScreenDidTimeout runs on return.
                glucoseEntryModel.AddScreenToSequence('h');
                // The entry is saved as non-final before leaving, so what the user has entered so
                // far is stored while help shows.
                glucoseEntryModel.SaveToDatabase(false, false);
                // The flag is cleared first, so a value left from an earlier help visit cannot end
                // this visit as a timeout.
                backWasSimulated.Value = false;
                _transOutReason = LEFT_WHY.Help;

                await navPageForE1toE4.PushAsync(new DialogPage
                {
                    Title = ConfigConstants.All_HelpTitle,
                    MessagesDelimByPipe = ConfigConstants.E4_HelpMsg,
                    HasBackButton = true,
                    ContainingNavigation = navPageForE1toE4,
                    E1to7IAm = App.FORMS_WITH_TIMEOUT.E4_HELP,
                    SimulateBackAfterTheseNumSeconds = Constants.SummaryTimeoutInSeconds,
                    TellCallerThatBackWaSimulated = backWasSimulated
                }, Constants.AnimatedTransitionsBetweenScreens);

                // PushAsync completes once the help page is shown, not when it closes, so the flag
                // is released while help is still on screen.
                isNavigating = false;
            }
        }

        public void AppSaysIHaveTimedOut()
        {
            App.DB.LogDebugIf(UserDTO.LOGBIT_OnStartOnSleepOnResume, CLASS, nameof(AppSaysIHaveTimedOut), "App class said I timed out, app is in foreground");
            OnScreenDidTimeout(false);
        }

        private void OnDonePressed(object sender, EventArgs e)
        {
            if (!isNavigating)
            {
                isNavigating = true;
                ((App)Application.Current).FormTimeout_CancelTimer(App.FORMS_WITH_TIMEOUT.E4);
                _transOutReason = LEFT_WHY.Done;
                FinishEntry();
                if (glucoseEntryModel.IsDemoScenario)
                {
                    // A scenario run's entry ends by handing its reading to the running harness,
                    // which restores the main page and goes on to the next scenario.
                    var phe = new Common.PheDTO
                    {
                        Timestamp = glucoseEntryModel.EntryDateTime,
                        GlucoseMgPerDl = glucoseEntryModel.Glucose,
                        GlucoseEventType1up = (int)glucoseEntryModel.EntryEvent,
                        Carbs = glucoseEntryModel.Carbs,
                        RecommendedDose = glucoseEntryModel.RecommendedDose
                    };
                    // The returned task is discarded, so Done finishes without waiting for the
                    // harness to take the result.
                    _ = ((App)Application.Current).TestHarness.PostBackResult(glucoseEntryModel.Scenario1up, phe, null, glucoseEntryModel.RecommendedDose);
                }
                else
                {
                    ((App)Application.Current).RestoreMasterDetailPageToMainPage(@"E4-" + nameof(OnDonePressed));
                }
                isNavigating = false;
            }
        }

        private void OnScreenDidTimeout(bool CalledFromOnAppearing)
        {
            if (!isNavigating)
            {
                isNavigating = true;
                // 'T' marks that the entry ended by timeout rather than by Done.
                glucoseEntryModel.AddScreenToSequence('T');
                _transOutReason = LEFT_WHY.Timeout;
                FinishEntry();
                // Only the path from OnAppearing, the return from a timed-out help page, uses the
                // timer-based restore; a timeout from the app's timer restores at once.
                if (CalledFromOnAppearing)
                {
                    ((App)Application.Current).RestoreMasterDetailPageToMainPageUsingTimer(@"E4-" + nameof(OnScreenDidTimeout));
                }
                else
                {
                    ((App)Application.Current).RestoreMasterDetailPageToMainPage(@"E4-" + nameof(OnScreenDidTimeout));
                }
                isNavigating = false;
            }
        }

        /// <summary>
        /// Saves the reading as final, then titrates every untitrated reading.
        /// </summary>
        private void FinishEntry()
        {
            // Saving first puts this reading in the database before titration searches for
            // untitrated readings.
            glucoseEntryModel.SaveToDatabase(true, false);
            HeartbeatHelper.TitrateAnyUntitratedPHEs();
        }

        /// <summary>
        /// The hard back button is blocked: the reading is already taken, and only Done or the
        /// timeout leave this screen.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        protected void OnButtonPressedDown(object sender, EventArgs e)
        {
            // The device vibrates on press-down, before the button's click handler runs.
            Vibration.Vibrate(ConfigConstants.All_VibrateLengthMs);
        }

        /// <summary>
        /// NotShownYet is the value only before the first OnAppearing, StayingHere follows each
        /// appearance, and the other three are set when the page is left.
        /// </summary>
        enum LEFT_WHY
        {
            NotShownYet,
            StayingHere,
            Help,
            Done,
            Timeout
        }
    }
}
