/*
 * Shows the recommended dose for a glucose entry and lets the user adjust the dose they are
 * taking. From here the user can move on to a summary page, go back, open help, or time out to the
 * home page. The entry is saved to the database when the page is built and on every dose change,
 * and going back deletes it. An App-level per-form timer is started when the page appears, reset
 * by taps and dose changes, and cancelled before each navigation. _transOutReason records why the
 * page was last left, so OnAppearing can tell a first showing from a return, and isNavigating
 * keeps navigations from overlapping.
 */
#nullable enable

using System;
using dNav.Common.Enums;
using dNav.Common.Models;
using dNav.Database;
using dNav.Model;
using dNav.Network;
using Lanvilor.dNav.Interfaces.General;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace dNav.Screens.BGReading
{
    public partial class RecommendedDosePage : ContentPage
    {
        static readonly string CLASS = "RecommendedDosePage";

        /// <summary>
        /// Records why the page is being left; OnAppearing reads this value on the next showing to
        /// choose between first-time and return handling.
        /// </summary>
        void SetTransOutReason(Screens.BGReading.RecommendedDosePage.LEFT_WHY why, string ME, string extraDebug = "")
        {
            _transOutReason = why;
        }

        /// <summary>
        /// The navigation stack shared by the entry flow: help and the summary page are pushed onto
        /// it, and the on-screen back button pops from it.
        /// </summary>
        private NavigationPage navPageForE1toE4;
        private GlucoseEntryModel glucoseEntryModel;
        RecommendedDosePageModel pageModel;

        /// <summary>
        /// Set while a navigation or timeout is in progress; the handlers below do nothing while it
        /// is true, so double taps cannot push or pop twice.
        /// </summary>
        private bool isNavigating = false;
        /// <summary>
        /// Starts at NotShownYet so the first OnAppearing can tell that it is the first showing.
        /// </summary>
        private LEFT_WHY _transOutReason = LEFT_WHY.NotShownYet;

        /// <summary>
        /// Seconds already used on the timer before this page was built. They are passed as the
        /// offset when the timer first starts and then zeroed, so later starts get the full
        /// timeout.
        /// </summary>
        private double _secondsAlreadyDoneOnTimer;
        /// <summary>
        /// Shared with the help DialogPage, which sets it to true when it simulates a back press
        /// after its own timeout; OnAppearing reads it after help closes.
        /// </summary>
        private ValueWrapper<bool> backWasSimulated = new ValueWrapper<bool>(false);


        public RecommendedDosePage(NavigationPage navigation, GlucoseEntryModel glucoseEntryModel, double secondsIntoTimer)
        {
            navPageForE1toE4 = navigation;
            this.glucoseEntryModel = glucoseEntryModel;
            _secondsAlreadyDoneOnTimer = secondsIntoTimer;
            Initialize();
        }

        /// <summary>
        /// Late init for page
        /// </summary>
        private void Initialize()
        {
            InitializeComponent();

            NavigationPage.SetHasBackButton(this, false);

            // The binding context comes from the XAML loaded by InitializeComponent, so this cast
            // only works after that call.
            pageModel = BindingContext as RecommendedDosePageModel;
            Padding = pageModel.PagePadding;
            // Regimen 4 has one more step (carbs) before this screen, which is why this screen is step 4
            // there and step 3 otherwise.
            int regimenStep = glucoseEntryModel.Regimen == Regimen.Regimen4 ? 4 : 3;
            // For example, a Regimen4 entry shows the progress bar at step 4 and any other regimen
            // at step 3.
            pageModel.ProgressBar = ProgressBarHelper.GetProgressBarForSteps2Thru5(regimenStep, glucoseEntryModel.Regimen, glucoseEntryModel.EntryEvent, false);
            pageModel.TitleText = String.Format(ConfigConstants.E3_Title, ConfigConstants.GetConfigifiedStringNameForEvent(glucoseEntryModel.EntryEvent));

            // The page model starts from the entry's values; after this, dose edits flow from the
            // page model back to the entry.
            pageModel.Drug = glucoseEntryModel.Drug;
            pageModel.RecommendedDose = glucoseEntryModel.RecommendedDose;
            pageModel.DoseUserIsTaking = glucoseEntryModel.DoseTakenByUser;

            // A first, non-finalized save, so the entry exists in the database as soon as this
            // screen is built.
            glucoseEntryModel.SaveToDatabase(false, false);
        }

        /// <summary>
        /// Any tap on the page counts as activity and restarts the full timeout with no offset.
        /// </summary>
        private void OnTapGestureRecognizerTapped(object sender, EventArgs args)
        {
            ((App) Application.Current).FormTimeout_ResetTimer(App.FORMS_WITH_TIMEOUT.E3, Constants.RecommendedDoseTimeoutInSeconds, 0.0, AppSaysIHaveTimedOut);
        }

        /// <summary>
        /// Cancels this page's timer while help is open; the help dialog runs its own timeout.
        /// </summary>
        private async void HelpPressed(object sender, EventArgs e)
        {
            if (!isNavigating)
            {
                isNavigating = true;

                ((App) Application.Current).FormTimeout_CancelTimer(App.FORMS_WITH_TIMEOUT.E3);

                // 'h' is added to the entry's screen sequence to record the help visit, and the
                // entry is saved.
                glucoseEntryModel.AddScreenToSequence('h');
                glucoseEntryModel.SaveToDatabase(false, false);

                // Cleared before each push, so only this help visit's result decides whether
                // OnAppearing treats the return as a timeout.
                backWasSimulated.Value = false;

                SetTransOutReason(LEFT_WHY.Help, nameof(HelpPressed));

                // The dialog gets the same timeout length. If that time passes, it simulates back
                // and sets backWasSimulated, and this page then times out when it reappears.
                await navPageForE1toE4.PushAsync(new DialogPage
                {
                    Title = ConfigConstants.All_HelpTitle,
                    MessagesDelimByPipe = ConfigConstants.E3_HelpMsg,
                    HasBackButton = true,
                    ContainingNavigation = navPageForE1toE4,
                    E1to7IAm = App.FORMS_WITH_TIMEOUT.E3_HELP,
                    SimulateBackAfterTheseNumSeconds = Constants.RecommendedDoseTimeoutInSeconds,
                    TellCallerThatBackWaSimulated = backWasSimulated
                }, Constants.AnimatedTransitionsBetweenScreens);

                isNavigating = false;
            }
        }

        /// <summary>
        /// Restarts the timeout, lowers the page model's dose by one, copies it into the entry, and
        /// saves, so the stored dose follows every press.
        /// </summary>
        private void DecrementUserDose(object sender, EventArgs e)
        {
            if (!isNavigating)
            {
                ((App) Application.Current).FormTimeout_ResetTimer(App.FORMS_WITH_TIMEOUT.E3, Constants.RecommendedDoseTimeoutInSeconds, 0.0, AppSaysIHaveTimedOut);

                --pageModel.DoseUserIsTaking;
                glucoseEntryModel.DoseTakenByUser = pageModel.DoseUserIsTaking;

                glucoseEntryModel.SaveToDatabase(false, false);
            }
        }

        /// <summary>
        /// Works like DecrementUserDose but raises the dose by one.
        /// </summary>
        private void IncrementUserDose(object sender, EventArgs e)
        {
            if (!isNavigating)
            {
                ((App) Application.Current).FormTimeout_ResetTimer(App.FORMS_WITH_TIMEOUT.E3, Constants.RecommendedDoseTimeoutInSeconds, 0.0, AppSaysIHaveTimedOut);

                ++pageModel.DoseUserIsTaking;
                glucoseEntryModel.DoseTakenByUser = pageModel.DoseUserIsTaking;

                glucoseEntryModel.SaveToDatabase(false, false);
            }
        }

        protected override void OnAppearing()
        {
			string ME = nameof(OnAppearing);
			int MYBITMASK = UserDTO.LOGBIT_BioTelBlackoutResumeSleep;

			base.OnAppearing();
            
			App.DB.LogDebugIf(MYBITMASK, CLASS, ME, $"After base.OnAppearing()");

			// '3' is added on every appearance, so returns from help or the summary page also show
			// up in the sequence.
			glucoseEntryModel.AddScreenToSequence('3');
            if (_transOutReason == LEFT_WHY.NotShownYet)
            {
                //      First time through screen
                if (glucoseEntryModel.IsDemoScenario)
                {
                    // A demo entry gets no timeout on its first showing; after 0.2 seconds it
                    // presses Next by itself on the main thread, as OnNextPressedAsync requires.
                    TimerManager.Shared.StartTimer(0.2, async () =>
                    {
						await MainThread.InvokeOnMainThreadAsync(async () =>
						{
							await OnNextPressedAsync(this, new EventArgs());
                        });
                    }, false);
                }
                else
                {
                    ((App) Application.Current).FormTimeout_StartTimer(App.FORMS_WITH_TIMEOUT.E3, Constants.RecommendedDoseTimeoutInSeconds, _secondsAlreadyDoneOnTimer, AppSaysIHaveTimedOut);
                    _secondsAlreadyDoneOnTimer = 0.0;
                }
            }
            else
            {
                // Help was left by its own timeout, not by the user, so this page times out too.
                // The call passes true so the App uses its timer-based restore.
                if (_transOutReason == LEFT_WHY.Help && backWasSimulated.Value == true)
                {
                    //          We left E3 after being in help for 3 minutes or more.
                    //          Score E3 to timeouts
                    //          Set masterdetail.detail to home page
                    SetTransOutReason(LEFT_WHY.Timeout, nameof(OnAppearing), "To Home Page b/c Help timed out");
                    OnScreenDidTimeout(true);
                    return;
                }

                // After a return from help or from the summary page, the timer restarts from zero,
                // with no carried-over seconds.
                if (_transOutReason == LEFT_WHY.Help)
                {
                    ((App) Application.Current).FormTimeout_StartTimer(App.FORMS_WITH_TIMEOUT.E3, Constants.RecommendedDoseTimeoutInSeconds, 0.0, AppSaysIHaveTimedOut);
                }
                else if (_transOutReason == LEFT_WHY.Next)
                {
                    ((App) Application.Current).FormTimeout_StartTimer(App.FORMS_WITH_TIMEOUT.E3, Constants.RecommendedDoseTimeoutInSeconds, 0.0, AppSaysIHaveTimedOut);
                }
            }

            // From this point the page is showing, so a later OnAppearing counts as a return, not
            // a first showing.
            SetTransOutReason(LEFT_WHY.StayingHere, nameof(OnAppearing));

            if (!glucoseEntryModel.IsDemoScenario)
            {
                // Saves the entry as non-finalized and marks any pushed reading as accepted; demo
                // entries skip this.
                SavePHE(false);
            }
        }


		protected override void OnDisappearing()
		{
			string ME = nameof(OnDisappearing);
			int MYBITMASK = UserDTO.LOGBIT_BioTelBlackoutResumeSleep;

            base.OnDisappearing();

			App.DB.LogDebugIf(MYBITMASK, CLASS, ME, $"Logging OnDisappearing to help triage BioTel OnResume/OnSleep");
		}

		/// <summary>
		/// Called by the App when this form's timer runs out while the app is in the foreground.
		/// </summary>
		public void AppSaysIHaveTimedOut()
        {
			string ME = nameof(AppSaysIHaveTimedOut);
			int MYBITMASK = UserDTO.LOGBIT_OnStartOnSleepOnResume | UserDTO.LOGBIT_BioTelBlackoutResumeSleep;

			App.DB.LogDebugIf(MYBITMASK, CLASS, ME, "App clas said I timed out, app is in foreground");

            SetTransOutReason(LEFT_WHY.Timeout, nameof(AppSaysIHaveTimedOut), "Will set MainPage to home");
            OnScreenDidTimeout(false);
        }

        /// <summary>
        /// The hardware back button cancels the timer and deletes the entry, and the base call then
        /// handles the pop; its result is returned even when isNavigating blocked the body.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (!isNavigating)
            {
                isNavigating = true;

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    btnBack.IsEnabled = false;
                });

                ((App) Application.Current).FormTimeout_CancelTimer(App.FORMS_WITH_TIMEOUT.E3);

                SetTransOutReason(LEFT_WHY.Back, nameof(OnBackButtonPressed), "PopAsync-ing back to E2");
                glucoseEntryModel.DeleteFromDatabase();

                isNavigating = false;

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    btnBack.IsEnabled = true;
                });
            }

            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// The on-screen back button does the same as the hardware back and then pops explicitly
        /// back to the previous screen.
        /// </summary>
        protected async void OnBackPressed(object sender, EventArgs e)
        {
            if (!isNavigating)
            {
                isNavigating = true;

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    btnBack.IsEnabled = false;
                });

                ((App) Application.Current).FormTimeout_CancelTimer(App.FORMS_WITH_TIMEOUT.E3);

                SetTransOutReason(LEFT_WHY.Back, nameof(OnBackPressed), "PopAsync-ing back to E2");
                glucoseEntryModel.DeleteFromDatabase();
                await navPageForE1toE4.PopAsync();

                isNavigating = false;

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    btnBack.IsEnabled = true;
                });
            }
        }

        /// <summary>
        /// This is separated out so that the demo functions can control the timing. this must be called from the main UI thread.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        protected async void OnNextPressed(object sender, EventArgs e)
        {
            await OnNextPressedAsync(sender, e);
        }
        
        /// <summary>
        /// This is separated out so that the demo functions can control the timing.
        /// Must be called from the main UI thread.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        protected async System.Threading.Tasks.Task OnNextPressedAsync(object sender, EventArgs e)
        {
            // Cancels the timer, saves, then pushes a new summary page with zero seconds used; the
            // button is disabled until the push completes.
            if (!isNavigating)
            {
                isNavigating = true;

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    btnNext.IsEnabled = false;
                });

                // A demo entry starts this screen's timer too when it comes back from help or the summary.
                ((App) Application.Current).FormTimeout_CancelTimer(App.FORMS_WITH_TIMEOUT.E3);

                SavePHE(false);

                SetTransOutReason(LEFT_WHY.Next, nameof(OnNextPressedAsync), "PushAsync-ing E4");

                var summaryPage = new SummaryPage(navPageForE1toE4, glucoseEntryModel, 0.0);
                await navPageForE1toE4.PushAsync(summaryPage, Constants.AnimatedTransitionsBetweenScreens);

                isNavigating = false;

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    btnNext.IsEnabled = true;
                });
            }
        }

        /// <summary>
        /// Adds 'T' to the sequence, saves the entry as finalized, and returns to the home page.
        /// The reason is then set to Next, replacing the Timeout set by the callers.
        /// </summary>
        private void OnScreenDidTimeout(bool CalledFromOnAppearing)
        {
            if (!isNavigating)
            {
                isNavigating = true;

                glucoseEntryModel.AddScreenToSequence('T');
                SavePHE(true);
                SetTransOutReason(LEFT_WHY.Next, nameof(OnScreenDidTimeout), "Timing out back to Home Page");

                // From OnAppearing, the App's timer-based restore is used; otherwise the page is
                // restored at once.
                if (CalledFromOnAppearing)
                {
                            ((App) Application.Current).RestoreMasterDetailPageToMainPageUsingTimer(@"E3-" + nameof(OnScreenDidTimeout));
                        }
                        else
                        {
                            ((App) Application.Current).RestoreMasterDetailPageToMainPage(@"E3-" + nameof(OnScreenDidTimeout));
                        }

                isNavigating = false;
            }
        }

        /// <summary>
        /// Copies the current dose into the entry and saves it with the given finalized flag. When
        /// finalized, any untitrated entries are titrated.
        /// </summary>
        private void SavePHE(bool pheIsFinalized)
        {
			string ME = nameof(SavePHE);
			int MYBITMASK = UserDTO.LOGBIT_ProcessPushedBG;

			glucoseEntryModel.DoseTakenByUser = pageModel.DoseUserIsTaking;
            glucoseEntryModel.SaveToDatabase(pheIsFinalized, false);

            if (pheIsFinalized)
			{
				HeartbeatHelper.TitrateAnyUntitratedPHEs();
			}


			// Mark the pushed BG as accepted
			if (glucoseEntryModel.PushGlucose1Up > 0)
			{
				PushedBGInfo pbgi = App.Database.GetPushedBGInfo(glucoseEntryModel.PushGlucose1Up);
				if (pbgi != null)
				{
					pbgi.PushToPhoneStatus = (int) PushStatus.Accepted;
					pbgi.AcceptRejectUTC = DateTime.UtcNow;
					App.Database.UpdatePushedBGInfo(pbgi);
					App.DB.LogDebugIf(MYBITMASK, CLASS, ME, $"Set PushToStatus=193=Accepted for BG {pbgi.PushGlucose1up}");
				}
			}
        }


        protected void OnButtonPressedDown(object sender, EventArgs e)
        {
            // Vibrates when a button is pressed down, before its click handler runs.
            Vibration.Vibrate(ConfigConstants.All_VibrateLengthMs);
        }

        /// <summary>
        /// The reason recorded by SetTransOutReason for the page's last exit, read in OnAppearing.
        /// </summary>
        enum LEFT_WHY
        {
            NotShownYet,
            Next,
            Help,
            Back,
            Timeout,
            StayingHere,
        }
    }
}
