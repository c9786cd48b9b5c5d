/*
 * Shows the E7 dosage-updated message and decides where the flow goes next. A Next tap, the app's
 * E7 timeout or the demo auto-advance each push a following page onto the shared navigation page
 * and then remove this page from its stack. The app object drives the timeout through two public
 * entry points: one for when the timer fires in the foreground, and one for when it is found
 * expired with the app in the background, which passes along the extra seconds. A leave-reason
 * field records why the page was last shown or left, so OnAppearing can tell a first showing,
 * which starts the timer, from a reappearance. A small bindable model supplies styling values and
 * a message formatted with the event name.
 */
using dNav.Model;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using dNav.Common.Models;

namespace dNav.Screens.BGReading
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DosageUpdatedPage
	{
		/// <summary>
		/// Navigation page shared by the E-series screens; every push to E3 or E4 goes through it,
		/// and each new page is handed the same instance.
		/// </summary>
		private readonly NavigationPage navPageForE1toE4;
		private readonly GlucoseEntryModel glucoseEntryModel;
		/// <summary>
		/// Set while a transition is under way so a repeated Next tap does not push a second page;
		/// the timeout paths set it and do not clear it.
		/// </summary>
		private bool isNavigating;
		/// <summary>
		/// When true, a timeout jumps to SummaryPage (E4); otherwise it goes to RecommendedDosePage
		/// (E3). Next always goes to E3.
		/// </summary>
		private readonly bool _timeoutTakesUserToSummary;

		//--- May 2021, E7's timeouts are diff when 1st timeout goes passthru BioTel 
		private enum LEFT_WHY { NotShownYet, Next, Timeout, StayingHere };
		/// <summary>
		/// Starts as NotShownYet, the enum default, which is what makes the first OnAppearing start
		/// the timer.
		/// </summary>
		private LEFT_WHY _transOutReason;
		private void SetTransOutReason(LEFT_WHY why, string ME, string extraDebug = "")
		{
		   _transOutReason = why;
		}
		private readonly string CLASS = "DosageUpdatedPage";
		public DosageUpdatedPage (NavigationPage navigation, GlucoseEntryModel glucoseEntryModel, bool TimeoutTakesUserToSummary)
		{
			navPageForE1toE4 = navigation;
			this.glucoseEntryModel = glucoseEntryModel;
         _timeoutTakesUserToSummary = TimeoutTakesUserToSummary;

			InitializeComponent ();

			// Hides the navigation bar's back arrow; the hardware back button is blocked
			// separately in OnBackButtonPressed.
			NavigationPage.SetHasBackButton(this, false);

			// The cast expects the XAML loaded by InitializeComponent to have set BindingContext
			// to a DosageUpdatedPageModel; if it is unset, the Message assignment below throws.
			var pageModel = (DosageUpdatedPageModel)BindingContext;

			// Set the message.
			pageModel.Message = string.Format (ConfigConstants.E7_Message, glucoseEntryModel.EventName);

			Padding = pageModel.PagePadding;
		}

		/// <summary>
		/// Any tap on the page restarts the E7 countdown with the full
		/// DosageUpdatedTimeBeforeTransitioningInSeconds, so the user keeps the page while
		/// interacting with it.
		/// </summary>
		private void OnTapGestureRecognizerTapped (object sender, EventArgs args)
		{
            App XFmainApp = (App)Application.Current;

            XFmainApp.FormTimeout_ResetTimer(App.FORMS_WITH_TIMEOUT.E7,
                Constants.DosageUpdatedTimeBeforeTransitioningInSeconds,
                0,
                AppSaysIHaveTimedOut);
        }

		protected override void OnAppearing()
		{
			string ME = "OnAppearing";
			int LOGBIT = UserDTO.LOGBIT_BioTelBlackoutResumeSleep;
			base.OnAppearing();

			App.DB.LogDebugIf(LOGBIT, CLASS, ME, "After base.OnAppearing()");

            // Records 'u' in the entry's screen sequence on every appearance, reappearances
            // included.
            glucoseEntryModel.AddScreenToSequence('u');

            if (_transOutReason == LEFT_WHY.NotShownYet)
            {

                // Demo runs skip the app timeout and auto-advance after 0.2 seconds through the
                // same path as a Next tap.
                if (glucoseEntryModel.IsDemoScenario)
                {
                    TimerManager.Shared.StartTimer(0.2, async () =>
                    {
                        // Must be executed in the main thread.
                        await MainThread.InvokeOnMainThreadAsync(async () =>
                        {
                            await OnNextPressedAsync(this, new EventArgs());
                        });
                    });
                }
                else
                {
                    ((App)Application.Current).FormTimeout_StartTimer(App.FORMS_WITH_TIMEOUT.E7,
                    Constants.DosageUpdatedTimeBeforeTransitioningInSeconds,
                    0,
                    () =>
            {
                // Runs when the app's E7 timer expires with the app in the foreground.
                AppSaysIHaveTimedOut();
            });
                }
            }
            else if (_transOutReason == LEFT_WHY.Timeout)
            {//not sure why under BioTel we would get OnAppearing due to BioTel screen blocking, but...
                // The page was left by a timeout and the app object pushes the next page, so this
                // returns early without marking StayingHere.
                string WaitMsg = "E7 timed out with app not the foreground app";
                App.DB.LogDebugIf(LOGBIT, CLASS, ME, WaitMsg);
                //--- do nothing and await pushes from the App.cs after BioTel disposes itself
                return;
            }
            else if (_transOutReason != LEFT_WHY.StayingHere)
            {
                // Any other reason here, such as Next, is logged as unexpected, and the page then
                // goes on to mark itself as staying.
                string err = string.Format("Not sure why OnAppearing happened w/_transOutReason={0} != LEFT_WHY.StayingHere... dev error???", _transOutReason);
                App.DB.LogWarnIf(LOGBIT, CLASS, ME, err);
            }

            //--- Must call last as above code needs to know why it's being displayed (timeout vs next vs ???)
            SetTransOutReason(LEFT_WHY.StayingHere, ME);

        }//onappearing
        /// <summary>
        /// Only logs; it neither changes the leave reason nor cancels the timer.
        /// </summary>
        protected override void OnDisappearing()
        {
            string ME = "OnDisappearing";
            int LOGBIT = UserDTO.LOGBIT_BioTelBlackoutResumeSleep;
            App.DB.LogDebugIf(LOGBIT, CLASS, ME, "Logging OnDisappearing to help triage BioTel OnResume/OnSleep");
            base.OnDisappearing();
        }//OnDisappearing

        /// <summary>
        /// Foreground timeout entry: builds the next page with zero overdue seconds.
        /// </summary>
        public void AppSaysIHaveTimedOut()
        {
            string ME = "AppSaysIHaveTimedOut";
            int LOGBIT = UserDTO.LOGBIT_OnStartOnSleepOnResume | UserDTO.LOGBIT_BioTelBlackoutResumeSleep;
            App.DB.LogDebugIf(LOGBIT, CLASS, ME, "App class said I timed out, while app is in fg");

            SetTransOutReason(LEFT_WHY.Timeout, "AppSaysIHaveTimedOut", "Will push " + (_timeoutTakesUserToSummary ? "E4" : "E3"));
            isNavigating = true;
            // Marshalled to the main thread so the button update works from whatever thread the
            // app's timer calls back on.
            MainThread.BeginInvokeOnMainThread(() => btnNext.IsEnabled = false);

            // 't' marks in the screen sequence that the page was left by timeout rather than by
            // Next.
            glucoseEntryModel.AddScreenToSequence('t');

            ContentPage E3orE4;
            if (_timeoutTakesUserToSummary)
            {
                E3orE4 = new SummaryPage(navPageForE1toE4, glucoseEntryModel, 0);
            }
            else
            {
                E3orE4 = new RecommendedDosePage(navPageForE1toE4, glucoseEntryModel, 0);
            }

            // The push is deferred through a 1 ms timer and then run on the main thread. The new
            // page goes on first and this one is removed after, so this page is no longer on top
            // when it is taken out.
            TimerManager.Shared.StartTimer(0.001, async () =>
            {
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await navPageForE1toE4.PushAsync(E3orE4, Constants.AnimatedTransitionsBetweenScreens);
                    navPageForE1toE4.Navigation.RemovePage(this);
                });
            });
        }//appSaysIHaveTimedOut

        /// <summary>
        /// Background timeout entry: same as AppSaysIHaveTimedOut, but it forwards how many seconds
        /// past the timeout had elapsed (e.g. 12.5) to the next page's constructor.
        /// </summary>
        public void AppSaysGoToE3orE4(double pastTimeroutNumberOfSeconds)
        {
            string ME = "AppSaysGoToE4";
            int LOGBIT = UserDTO.LOGBIT_OnStartOnSleepOnResume | UserDTO.LOGBIT_BioTelBlackoutResumeSleep;
            App.DB.LogDebugIf(LOGBIT, CLASS, ME, $"App class said I timed out (by extra {pastTimeroutNumberOfSeconds} seconds) with app NOT in fg...heading to {(_timeoutTakesUserToSummary ? "E4" : "E3")}");

            SetTransOutReason(LEFT_WHY.Timeout, "AppSaysIHaveTimedOut", "Will go on to " + (_timeoutTakesUserToSummary ? "E4" : "E3"));
            isNavigating = true;
            MainThread.BeginInvokeOnMainThread(() => btnNext.IsEnabled = false);

            glucoseEntryModel.AddScreenToSequence('t');

            ContentPage E3orE4;
            if (_timeoutTakesUserToSummary)
            {
                E3orE4 = new SummaryPage(navPageForE1toE4, glucoseEntryModel, pastTimeroutNumberOfSeconds);
            }
            else
            {
                E3orE4 = new RecommendedDosePage(navPageForE1toE4, glucoseEntryModel, pastTimeroutNumberOfSeconds);
            }

            TimerManager.Shared.StartTimer(0.001, async () =>
            {
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await navPageForE1toE4.PushAsync(E3orE4, Constants.AnimatedTransitionsBetweenScreens);
                    navPageForE1toE4.Navigation.RemovePage(this);
                });
            });
        }//AppSaysGoToE3orE4

        /// <summary>
        /// Event-handler signature for the XAML button; the work is in OnNextPressedAsync, which
        /// the demo timer also calls directly.
        /// </summary>
        protected async void OnNextPressed(object sender, EventArgs e)
		{
			await OnNextPressedAsync(sender, e);
		}

		protected async Task OnNextPressedAsync(object sender, EventArgs e)
		{
			// A second call while a push is running, or after a timeout has set the flag, does
			// nothing.
			if(!isNavigating)
			{
				isNavigating = true;
				MainThread.BeginInvokeOnMainThread(() => btnNext.IsEnabled = false);

            //If this is not a demo scenario, cancel the timeout
            if (!glucoseEntryModel.IsDemoScenario)
            {
                // Demo runs never started the app timer (see OnAppearing), so there is nothing to
                // cancel for them.
                App XFmainApp = (App)Application.Current;
                XFmainApp.FormTimeout_CancelTimer(App.FORMS_WITH_TIMEOUT.E7);
            }

            // Set before the push so that a later OnAppearing of this instance sees Next rather
            // than NotShownYet.
            SetTransOutReason(LEFT_WHY.Next, "OnNextPressedAsync", "PushAsync-ing E3");
            var E3 = new RecommendedDosePage(navPageForE1toE4, glucoseEntryModel, 0);
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await navPageForE1toE4.PushAsync(E3, Constants.AnimatedTransitionsBetweenScreens);
                navPageForE1toE4.Navigation.RemovePage(this);
            });

            // Clears the guard and re-enables Next only after the push and removal have completed.
            isNavigating = false;
				MainThread.BeginInvokeOnMainThread(() => btnNext.IsEnabled = true);
			}//if(!isNavigating)
    }//OnNextPressedAsync

        /// <summary>
        /// Returning true tells Xamarin.Forms the hardware back press was handled, so the page
        /// stays where it is.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            string ME = "OnBackButtonPressed(device back)";
            int LOGBIT = UserDTO.LOGBIT_PageFlow;
            string msg = "BLOCKING hard back button";
            App.DB.LogDebugIf(LOGBIT, CLASS, ME, msg);

            return true;//hard button back blocked...soft button back still works
        }

        /// <summary>
        /// Gives a vibration of the configured length when the button is pressed down.
        /// </summary>
        protected void OnButtonPressedDown(object sender, EventArgs e)
        {
            // Need to use ConfigConstants option since this modifies variable on this device (on phones, these are configured during attached debugging only)
            Vibration.Vibrate(ConfigConstants.All_VibrateLengthMs);
        }
    }

    /// <summary>
    /// Binding source for the page. The styling properties read ConfigConstants on every get, and
    /// only Message raises PropertyChanged. So a Message set after binding updates the view, while
    /// the other values are only picked up when they are read.
    /// </summary>
    public class DosageUpdatedPageModel : INotifyPropertyChanged
    {
        private string _message;

        public Color BackgroundColor
        {
            get { return ConfigConstants.All_BackgroundColor; }
        }

        public double ButtonFontSize
        {
            get { return ConfigConstants.E1to4_BackNextDoneFontSize; }
        }

        public string NextText
        {
            get { return ConfigConstants.E1to4_NextText; }
        }

        public Thickness PagePadding
        {
            get { return ConfigConstants.E1to4_PagePadding; }
        }

        /// <summary>
        /// Virtual so a subclass can supply a different message size.
        /// </summary>
        public virtual double MessageFontSize
        {
            get { return ConfigConstants.E7_MessageFontSize; }
        }

        /// <summary>
        /// E7 (and E6) lead on to E3, so they take E3's row spacing.
        /// </summary>
        public int TopGridRowSpacing => ConfigConstants.E3_TopGridRowSpacing;

        public string Message
        {
            set
            {
                _message = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Message"));
                }
            }
            get { return _message; }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
