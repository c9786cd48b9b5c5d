/*
 * Runs the app's lifecycle and its single form-timeout timer. OnStart checks the database and its
 * version, and OnStart and OnResume both go through license gates before routing to PIN entry or
 * back to where the user was. OnSleep saves the current MainPage and pauses the timeout check,
 * leaving the tracked form and its start time in place so that time away still counts. On return,
 * ResumeWhereUserWasOrStartHomePage matches the top of the saved navigation stack against known
 * page patterns. It then either goes home, cancelling timers and finalizing entries, or restores
 * the page and restarts the check. Every timeout method shares one TrackFormTimeout instance
 * guarded by its mutex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using dNav.Common.Models;
using dNav.Database;
using dNav.Interfaces;
using dNav.Network;
using dNav.Screens;
using dNav.Screens._NavStarter;
using dNav.Screens.BGReading;
using dNav.Screens.Menu;
using dNav.Screens.PINEntry;

using System.Diagnostics;
using Xamarin.Essentials;

namespace dNav
{
	[XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class App : Application
    {
        /// <summary>
        /// Class tag passed to every log call made from this class.
        /// </summary>
        private static readonly string CLASS = "App";

        public static bool HaveNotedALaterBuildExistsSinceStartup = false;
		public static bool HaveLoggediOSBackgroundErrorYet { get; set; } = false;

		/// <summary>
		/// The RootPage that TransitionToHome creates; the RestoreMasterDetailPage methods put this
		/// same instance back as MainPage instead of building a new one.
		/// </summary>
		public RootPage rootPage;

		/// <summary>
		/// These three read straight through to the database on every access; nothing is cached
		/// here.
		/// </summary>
		public static string LicenseKey        { get { return DB.User_LicenseKey; } }
		public static string ConfirmationCode  { get { return DB.User_ConfirmationCode; } }
		public static string SharableUniqueIDForSAASUser { get { return DB.User_SharableUniqueIDForSAASUser; } }


		/// <summary>
		/// Filled on first access to Database. If GetDatabaseInstance returns null, the field stays
		/// null, so the next access tries again, and the lifecycle overrides treat a null DB as
		/// having no database.
		/// </summary>
		private static dNavDatabase _dNavDatabaseSingleton;
		public static dNavDatabase Database {
			get {
				if (_dNavDatabaseSingleton == null) { _dNavDatabaseSingleton = dNavDatabase.GetDatabaseInstance(); }
				return _dNavDatabaseSingleton;
			}
		}

		/// <summary>
		/// Shorter alias that returns the same instance as Database.
		/// </summary>
		public static dNavDatabase DB { get { return Database; } }


		/// <summary>
		/// The page to return to after sleep or PIN entry. OnSleep sets it when MainPage is a
		/// RootPage or a NavigationPage whose bottom page is not PinEntryPage. OnStartOrResume also
		/// sets it when PIN entry is preferred and nothing was saved yet.
		/// ResumeWhereUserWasOrStartHomePage reads it to choose between home and restore.
		/// </summary>
		private Page SavedMainPageWhenAppHadOnSleep = null;


		/// <summary>
		/// IsInDialogBox is forced back to false when ResumeWhereUserWasOrStartHomePage routes
		/// home.
		/// </summary>
		public static bool IsInHamburgerMenuScreen { get; set; }
		public static bool IsInDialogBox           { get; set; }
		public static bool IsInE1234               { get; set; }
		public static bool IsHeartbeatRunning      { get; set; }

		public static bool TestHarnessIsRunning    { get; set; }

		public TestHarness TestHarness { get; set; } 




		/// <summary>
		/// Cleared to false by OnStart and OnSleep.
		/// </summary>
		public static bool HomePageOnAppearingDoneSinceLastOnSleep { get; set; }


		// -------------------------- form timeout tracking --------------------------
		private readonly TrackFormTimeout trackFormTimeout       = new TrackFormTimeout ();

		/// <summary>
		/// The forms that can own the single timeout. None means nothing is tracked, and
		/// HasFormTimedOut always reports false for it.
		/// </summary>
		public enum FORMS_WITH_TIMEOUT
		{
			None, 
			E1, E1_HELP, 
			E2, E2_HELP, 
			E2_5, E2_5_HELP,
			E3, E3_HELP, 
			E4, E4_HELP,
			E5, 
			E6,
			E7
		}

		/// <summary>
		/// State for the one form whose timeout is tracked at a time. The class takes no lock
		/// itself; the App methods take MyMutex around every read-modify-write, and any method
		/// ending in _ASSUMESCallerHASMutex must be called with the mutex already held.
		/// </summary>
		private class TrackFormTimeout
		{
			/// <summary>
			/// When false, FormTimeout_ResetTimer returns at once without touching state. OnSleep
			/// clears it; the restore path of ResumeWhereUserWasOrStartHomePage and
			/// StartingE1SoHonorFormActivityNow set it again.
			/// </summary>
			public bool   HonorEventActivityFromForms { get; set; }

			/// <summary>
			/// An unnamed System.Threading.Mutex is owned by the thread that acquires it and is
			/// re-entrant. Each WaitOne must be matched by a ReleaseMutex on the same thread, which
			/// is why every method here pairs them inside one call.
			/// </summary>
			public Mutex MyMutex { get; }

			/// <summary>
			/// Cancellation source for the 500 ms periodic check started by TaskManager.Periodic;
			/// null means no periodic check is running.
			/// </summary>
			public CancellationTokenSource TimerCts { get; set; }


			public FORMS_WITH_TIMEOUT CurrentForm            { get; set; }

			/// <summary>
			/// The enum member name for logging, for example "E2_5".
			/// </summary>
			public string CurrentFormAsString {
				get { return Enum.GetName (typeof (FORMS_WITH_TIMEOUT), CurrentForm); }
			}


			/// <summary>
			/// Called once by FormTimeout_CheckIfWaitingFormHasTimedOut when the tracked form's
			/// time runs out.
			/// </summary>
			public Action NotifyMeHereAction                 { get; set; }

			/// <summary>
			/// Start of the current timeout window. Starting or resetting sets it to now minus the
			/// seconds already used, so the elapsed count can begin partway through.
			/// </summary>
			public DateTimeOffset LastInteractedTime         { get; set; }


			public double TimeoutInSeconds                   { get; set; }

			/// <summary>
			/// After a reset this is measured from the default DateTimeOffset and is therefore
			/// huge; HasFormTimedOut guards against that by returning false for None or a zero
			/// timeout.
			/// </summary>
			public double NumSecondsElapsed {
				get {
						return (DateTimeOffset.Now - LastInteractedTime).TotalSeconds;
					}
			}

			/// <summary>
			/// The comparison is strict. With TimeoutInSeconds 180, an elapsed time of 200 s
			/// reports true, while exactly 180 s still reports false.
			/// </summary>
			public bool HasFormTimedOut {
				get { 
					if ((CurrentForm == FORMS_WITH_TIMEOUT.None) || (TimeoutInSeconds == 0))
						return false;
					if (NumSecondsElapsed > TimeoutInSeconds)
						return true;
					return false;
				}
			}

			/// <summary>
			/// Cancelling TimerCts stops the periodic check, so after any reset a later start has
			/// to create a new one.
			/// </summary>
			public void ResetBackToNothingTracked_ASSUMESCallerHASMutex ()
			{
				// don't acquire mutex... caller already has it
				if (TimerCts != null) { TimerCts.Cancel (); }
				TimerCts            = null;

				// Setting None and 0 together makes HasFormTimedOut false, whatever
				// LastInteractedTime holds.
				CurrentForm         = App.FORMS_WITH_TIMEOUT.None;
				TimeoutInSeconds    = 0;
				NotifyMeHereAction  = null;
				LastInteractedTime  = new DateTimeOffset (); // default
			}

			/// <summary>
			/// Calls the reset without taking the mutex, because no other thread can reach the
			/// object during construction and TimerCts is still null.
			/// </summary>
			public TrackFormTimeout () 
			{
				MyMutex = new Mutex ();
				ResetBackToNothingTracked_ASSUMESCallerHASMutex ();
			}
		}


		/// <summary>
		/// Loads the XAML, then hooks page appear and disappear events for page-flow logging.
		/// </summary>
		public App ()
		{
			InitializeComponent ();

			PageAppearing    += OnPageAppearing;
			PageDisappearing += OnPageDisappearing;

		}

		/// <summary>
		/// Wraps a page in a NavigationPage with the shared background and nav-bar colours; it is
		/// styled the same way as CreateNavPageForNavigationWithNoBackButton.
		/// </summary>
		public NavigationPage CreateNavPageForEmptyBottomPageNavigation (SitsOnEmptyBottomPageContentPage realPage)
		{
			NavigationPage navPage = new NavigationPage (realPage);
			navPage.BackgroundColor    = ConfigConstants.All_BackgroundColor;
			navPage.BarTextColor       = ConfigConstants.All_NavBarTextColor;
			navPage.BarBackgroundColor = ConfigConstants.All_NavBarBackgroundColor;
			return navPage;
		}

		/// <summary>
		/// Used for every stay-until-restart error dialog and for the PIN page, each becoming the
		/// whole MainPage.
		/// </summary>
		public NavigationPage CreateNavPageForNavigationWithNoBackButton (ContentPage realPage)
		{
			NavigationPage navPage = new NavigationPage (realPage);
			navPage.BackgroundColor    = ConfigConstants.All_BackgroundColor;
			navPage.BarTextColor       = ConfigConstants.All_NavBarTextColor;
			navPage.BarBackgroundColor = ConfigConstants.All_NavBarBackgroundColor;
			return navPage;
		}

		/// <summary>
		/// The swap is queued on the main thread and not awaited, so this returns before MainPage
		/// actually changes.
		/// </summary>
		public void RestoreMasterDetailPageToMainPage (string caller)
		{
			const string ME = "RestoreMasterDetailPageToMainPage";

			DB.LogDebugIf (UserDTO.LOGBIT_PopBackToHomePageAsync, CLASS, ME, "Called from " + caller);
			MainThread.InvokeOnMainThreadAsync (() => { MainPage = rootPage; });
		}

		/// <summary>
		/// Same swap, but only after a 0.015 s (15 ms) timer elapses, and then queued onto the main
		/// thread.
		/// </summary>
		public void RestoreMasterDetailPageToMainPageUsingTimer (string caller)
		{
			const string ME = "RestoreMasterDetailPageToMainPageUsingTimer";

			DB.LogDebugIf (UserDTO.LOGBIT_PopBackToHomePageAsync, CLASS, ME, "Called from " + caller);
			TimerManager.Shared.StartTimer (0.015, () => {
				MainThread.InvokeOnMainThreadAsync (() => { MainPage = rootPage; });
			}, false);
		}

		/// <summary>
		/// The CLASS and ME parameters hide the field and carry the caller's log tags. The message
		/// is built before the swap is queued, so it shows the page about to be restored.
		/// </summary>
		public void RestoreSavedMainPageWhenAppHadOnSleepToMainPage (int bits, string CLASS, string ME, string ssPrefix)
		{
			string logMsg = ssPrefix + ", SavedMainPageWhenAppHadOnSleep=" + ShowInfoOnMainPageThatWasSavedWhenAppHadOnSleep ();
			DB.LogDebugIf (bits, CLASS, ME, logMsg);
			MainThread.BeginInvokeOnMainThread (() => { MainPage = SavedMainPageWhenAppHadOnSleep; });
		}

		/// <summary>
		/// Order matters. Fatal-error files are read first but logged and deleted only once the
		/// database exists and has the right version; otherwise an error dialog is shown and the
		/// method returns, skipping base.OnStart. After that it loads constants, restores the
		/// heartbeat failure count, finalizes waiting entries and hands over to OnStartOrResume.
		/// </summary>
		protected override void OnStart ()
		{
			const string ME = "OnStart";

			List<Tuple<string, string>> fatalErrorFiles = null;
			// DependencyService.Get returns null when no implementation is registered, so
			// fatal-error handling is skipped in that case.
			var dataService = DependencyService.Get<IDataService>();
			if (dataService != null) {
				fatalErrorFiles = dataService.GetFatalErrorMessageFileContents ();
			}

			// Without a database, the app stays on a dialog page flagged
			// StayOnThisDialogPageTillRestart, and nothing else in startup runs.
			if (DB == null) {
				DialogPage noDatabase = new DialogPage () {
					Title                           = ConfigConstants.Startup_ErrorStarting,
					MessagesDelimByPipe             = ConfigConstants.Startup_DBNotAvailable,
					StayOnThisDialogPageTillRestart = true
				};
				NavigationPage noDatabaseNavigationPage = CreateNavPageForNavigationWithNoBackButton (noDatabase);
				MainThread.BeginInvokeOnMainThread (() => { MainPage = noDatabaseNavigationPage; });
				return;
			}

			// The version error text is placed into the Startup_DBUpdateFailed template through
			// String.Format.
			if (DB.DBVersionIsCorrect == false) {
				string updateFailedMsg = String.Format (ConfigConstants.Startup_DBUpdateFailed, DB.DBVersionErrorString);
				DialogPage updateFailed = new DialogPage () {
					Title                           = ConfigConstants.Startup_ErrorStarting,
					MessagesDelimByPipe             = updateFailedMsg,
					StayOnThisDialogPageTillRestart = true
				};
				NavigationPage updateFailedNavigationPage = CreateNavPageForNavigationWithNoBackButton (updateFailed);
				MainThread.BeginInvokeOnMainThread (() => { MainPage = updateFailedNavigationPage; });
				return;
			}

			// Each file's name and contents go into the fatal log, and then the whole list is
			// deleted in one call, so files are removed only after they have been logged.
			if (fatalErrorFiles != null) {
				foreach (Tuple<string, string> fatalErrorFile in fatalErrorFiles) {
					string fatalMsg = "File: " + fatalErrorFile.Item1 + ", Contents: " + fatalErrorFile.Item2;
					DB.LogFatal (CLASS, ME, fatalMsg);
				}
				dataService.DeleteFatalErrorMessageFiless (fatalErrorFiles);
			}

			HomePageOnAppearingDoneSinceLastOnSleep = false;

			DB.LogDebugIf (UserDTO.LOGBIT_TrackHomePgSinceOnSleep, CLASS, ME, "HomePageOnAppearingDoneSinceLastOnSleep = false");

			System.Diagnostics.Stopwatch stopW = new System.Diagnostics.Stopwatch ();
			stopW.Start ();

			base.OnStart ();
			// Constants are loaded only after both database checks pass.
			ConfigConstants.LoadConstants ();
			var appVersion = DependencyService.Get<IAppVersion>();
			if (appVersion != null) {
				appVersion.NotificationString = ConfigConstants.All_NotificationMessageText;
			}

			// Restores the count that OnSleepStuffToDoWhenWeCloseAppOurselves saved into app
			// preferences on the way out.
			Database.HeartbeatFailuresSinceASuccessCount = NumHBAttemptsSinceLastSync;		// get back from app preferences

			String pingLogString = "=================================== MainPage = " + (MainPage==null? "<null>" : MainPage.GetType().FullName) + 
				" ===================================";
			DB.LogDebug (CLASS, ME, pingLogString);

			// Any entries still waiting for finalization from the last run become final before any
			// screen is shown.
			int numMarkedFinal = DB.MarkAllWaitForFinalizationPHEsAsNowFinal ();
			if (numMarkedFinal > 0) {
				DB.LogDebug (CLASS, ME, String.Format ("{0} PHEs marked final at app start", numMarkedFinal));
			}

			// The false argument changes only the wording of OnStartOrResume's log messages.
			OnStartOrResume (false);

			stopW.Stop ();
		}

		/// <summary>
		/// With no database, only the base call runs. Otherwise the periodic timeout check is
		/// stopped and reset requests are no longer honoured, but the tracked form and its window
		/// start are kept, so the time spent away is measured on resume.
		/// </summary>
		protected override void OnSleep ()
		{
			if (DB == null) { base.OnSleep (); return; }

			// Logs the page-flow event with the type name of the current MainPage.
			DBG_PAGEFLOW ("App.OnSleep", DISAPPEAR, "MainPage=" + MainPage.GetType().Name);

			const string ME = "OnSleep";

			HomePageOnAppearingDoneSinceLastOnSleep = false;

			FormTimeout_StopThreadWithTimer ();
			trackFormTimeout.HonorEventActivityFromForms = false;
			DB.LogDebugIf (UserDTO.LOGBIT_TrackHomePgSinceOnSleep, CLASS, ME, "HomePageOnAppearingDoneSinceLastOnSleep = false");


			base.OnSleep ();

			// A RootPage or an ordinary NavigationPage is saved. A NavigationPage whose bottom
			// page is PinEntryPage is not saved, so the earlier saved page survives and PIN entry
			// leads back to it. Any other MainPage type is logged as critical and nothing is
			// saved.
			if (MainPage is RootPage) {
				string logMsg = "Saving MainPage b/c RootPage";
				if (SavedMainPageWhenAppHadOnSleep != null) {
					logMsg += " (was " + ShowInfoOnMainPageThatWasSavedWhenAppHadOnSleep () + ")";
				}
				SavedMainPageWhenAppHadOnSleep = MainPage;
			
				logMsg += " of " + GetNamesOfCurrentStackOfPages ();
				DB.LogDebugIf (UserDTO.LOGBIT_OnStartOnSleepOnResume, CLASS, ME, logMsg);
			} 
			else if (MainPage is NavigationPage) {
				// Stack depth, checked before indexing the bottom page.
				int asdf = ((NavigationPage) MainPage).Navigation.NavigationStack.Count;
				if ((asdf > 0) && ((NavigationPage) MainPage).Navigation.NavigationStack[0] is PinEntryPage) {
					string logMsg2 = "OnSleep w/MainPage showing PINEntryPage so NOT setting SavedMainPageWhenAppHadOnSleep" + 
									 ((SavedMainPageWhenAppHadOnSleep==null)? " (==null now)" : 
									 							" (now is " + ShowInfoOnMainPageThatWasSavedWhenAppHadOnSleep() + ")");
					DB.LogDebugIf (UserDTO.LOGBIT_OnStartOnSleepOnResume, CLASS, ME, logMsg2);
					logMsg2 = GetNamesOfCurrentStackOfPages ();
					DB.LogDebugIf (UserDTO.LOGBIT_OnStartOnSleepOnResume, CLASS, ME, logMsg2);
				} else {
					string logMsg2 = "Saving MainPage b/c NOT RootPage";
					if (SavedMainPageWhenAppHadOnSleep != null) {
						logMsg2 += " (was " + ShowInfoOnMainPageThatWasSavedWhenAppHadOnSleep() + ")";
					}
					SavedMainPageWhenAppHadOnSleep = MainPage;

					logMsg2 += " of " + GetNamesOfCurrentStackOfPages ();
					DB.LogDebugIf (UserDTO.LOGBIT_OnStartOnSleepOnResume, CLASS, ME, logMsg2);
				}
			} 
			else {
				String logMsg = "MainPage type=" + MainPage.GetType ().FullName + " != RootPage or NavigationPage... DEVELOPER ERROR";
				DB.LogCritical (CLASS, ME, logMsg);
			}

			// Runs after the save decision, for every MainPage type.
			OnSleepStuffToDoWhenWeCloseAppOurselves ();
		}

		/// <summary>
		/// Shared by OnSleep and TryToForceAppToClose so both stop the usage counter and persist
		/// the heartbeat failure count before the app goes away; OnStart reads that count back.
		/// </summary>
		public void OnSleepStuffToDoWhenWeCloseAppOurselves()
		{
			Database.StopUsageCounter ();

			// save this for next time, because any Heartbeat attempts *this* time don't matter...
			NumHBAttemptsSinceLastSync = Database.HeartbeatFailuresSinceASuccessCount;		// save to app Preferences for next time
		}

		/// <summary>
		/// Does nothing at all when no ICloseApplication implementation is registered; otherwise it
		/// saves state first and then asks the platform to close.
		/// </summary>
		public void TryToForceAppToClose()
		{
			var forceCloseApp = DependencyService.Get <ICloseApplication>();
			if (forceCloseApp != null) {
				OnSleepStuffToDoWhenWeCloseAppOurselves ();
				if (forceCloseApp != null) {
					forceCloseApp.CloseTheApplication ();
				}
			}
		}


		/// <summary>
		/// With no database, only the base call runs; otherwise the shared gates in OnStartOrResume
		/// run with isResuming true.
		/// </summary>
		protected override void OnResume ()
		{
			const string ME = "OnResume";

			if (DB == null) { base.OnResume (); return; }

			System.Diagnostics.Stopwatch stopW = new System.Diagnostics.Stopwatch ();
			stopW.Start ();

			base.OnResume ();

			string logMsg = "MainPage = " + (MainPage==null? "<null>" : MainPage.GetType().FullName) + 
							", SavedMainPageWhenAppHadOnSleep = " + (SavedMainPageWhenAppHadOnSleep==null? "<null>" : SavedMainPageWhenAppHadOnSleep.GetType().FullName);
			DB.LogDebugIf (UserDTO.LOGBIT_OnStartOnSleepOnResume, CLASS, ME, logMsg);

			OnStartOrResume (true);

			stopW.Stop ();
		}


		/// <summary>
		/// Starts the usage counter, which OnSleepStuffToDoWhenWeCloseAppOurselves stops, and then
		/// runs a series of gates. Each failing gate replaces MainPage with a stay-until-restart
		/// dialog and returns. The gates are: no user demographic; a later install holding a larger
		/// fingerprint; and an inactive license that is still inactive, or that reports another
		/// device's fingerprint, after asking the server. Once past the gates, it routes to PIN
		/// entry or resumes.
		/// </summary>
		private void OnStartOrResume (bool isResuming)
		{
			const string ME = "OnStartOrResume";

			Database.StartUsageCounter ();

			UserDemographic ud = Database.GetUserDemographic ();
			if (ud == null) {
				DialogPage startupFailed = new DialogPage () { IsLogoVisible = true,
					Title                       = ConfigConstants.Install_LicenseIssue,
					MessagesDelimByPipe         = ConfigConstants.Install_LicenseDoesntExist,
					StayOnThisDialogPageTillRestart = true
				};
				NavigationPage navPage1 = CreateNavPageForNavigationWithNoBackButton (startupFailed);
				MainThread.BeginInvokeOnMainThread (() => { MainPage = navPage1; });
				return;
			}

			// Example: AppFingerprint 700000 and AppFingerprintOfLaterInstalledDevice 750000 shows
			// the dialog; an AppFingerprint of 500000 skips this gate whatever the other value is.
			if ((App.AppFingerprint > 600000) && (App.AppFingerprintOfLaterInstalledDevice > App.AppFingerprint)) {
				DialogPage startupFailed = new DialogPage () {
					IsLogoVisible               = true,
					Title                       = ConfigConstants.Install_LicenseIssue,
					MessagesDelimByPipe         = ConfigConstants.Install_LicenseOnAnotherDevice,
					StayOnThisDialogPageTillRestart = true,
					HasNextButton               = true,
					WipeLicenseKeyWhenNextPressed = true
				};
				var navPage = ((App)Application.Current).CreateNavPageForNavigationWithNoBackButton (startupFailed);
				MainThread.BeginInvokeOnMainThread (() => { ((App)Application.Current).MainPage = navPage; });

				HeartbeatHelper.TryToImmediatelyDumpDBbcStartupFailing (false);
				return;
			}

			// The server is asked only when the local license is inactive, so the fingerprint
			// check against the server response happens only on this path.
			if (ud.IsLicenseActive == false) {
				UserDTO serverResponse = null;
				// Only a successful response is applied, and UpdateIfNeeded may turn
				// IsLicenseActive true. On failure serverResponse stays null, so the license test
				// that follows sees only the local state.
				var aResponse = BackendHelper.AttemptGetUserDemographic (ud.LanvilorID);
				if (aResponse.Success) {
					serverResponse = aResponse.Result;
					ud.UpdateIfNeeded (serverResponse);
				}
				if (ud.IsLicenseActive == false) {
					DialogPage licenseIssue = new DialogPage () {
						IsLogoVisible                   = true,
						Title                           = ConfigConstants.Install_LicenseIssue,
						MessagesDelimByPipe             = ConfigConstants.Install_LicenseIsDisabled,
						StayOnThisDialogPageTillRestart = true
					};
					NavigationPage licenseIssueNavigationPage = CreateNavPageForNavigationWithNoBackButton (licenseIssue);
					MainThread.BeginInvokeOnMainThread (() => { MainPage = licenseIssueNavigationPage; });

					// send the server a debug dump if it asked for one
					if (serverResponse != null && serverResponse.SendRequestDebugDumpOfDB == true) {
						HeartbeatHelper.TryToImmediatelyDumpDBbcStartupFailing (serverResponse.RequestDebugDumpSubsetOnly, true);
					}
					return;
				}
				// Reached only when the license is now active; a fingerprint reported by the
				// server that differs from this install's gets the same dialog as the
				// later-install gate.
				if (serverResponse != null && serverResponse.AppFingerprint != App.AppFingerprint) {
					DialogPage onMultipleDevices = new DialogPage () {
						IsLogoVisible               = true,
						Title                       = ConfigConstants.Install_LicenseIssue,
						MessagesDelimByPipe         = ConfigConstants.Install_LicenseOnAnotherDevice,
						StayOnThisDialogPageTillRestart = true,
						HasNextButton               = true,
						WipeLicenseKeyWhenNextPressed = true
					};
					NavigationPage onMultipleDevicesNavigationPage = CreateNavPageForNavigationWithNoBackButton (onMultipleDevices);
					MainThread.BeginInvokeOnMainThread (() => { MainPage = onMultipleDevicesNavigationPage; });

					HeartbeatHelper.TryToImmediatelyDumpDBbcStartupFailing (false);
					return;
				}
			}

			// If nothing was saved but MainPage is a RootPage or NavigationPage, it is saved
			// first. TransitionToPINEntry then replaces MainPage, and without the save the page
			// the user was on would be lost after PIN entry.
			if ((ud.SecurityPreference != null) && (ud.SecurityPreference == Constants.PreferPINEntry)) {
				bool savedMainPageNow = false;

				if (SavedMainPageWhenAppHadOnSleep == null && MainPage != null) {
					// maybe they killed the app instead of "resuming it"
					if ((MainPage is RootPage) || (MainPage is NavigationPage)) {
						SavedMainPageWhenAppHadOnSleep = MainPage;

						string logMsg3 = "OnSleep WAS NOT CALLED: " + (isResuming ? "OnResume()" : "OnStart()") +
							", no saved main page, so to PIN, but MainPage is dNav.Screens.Menu.RootPage so saving it.";
						DB.LogDebugIf (UserDTO.LOGBIT_OnStartOnSleepOnResume, CLASS, ME, logMsg3);
						savedMainPageNow = true;
					}
				}
				if (savedMainPageNow == false) {
					string logMsg = (isResuming ? "OnResume()" : "OnStart()") + " to PIN";
					DB.LogDebugIf (UserDTO.LOGBIT_OnStartOnSleepOnResume, CLASS, ME, logMsg);
				}

				TransitionToPINEntry ();

			} else {
				string logMsg = (isResuming ? "OnResume()" : "OnStart()") + " no PIN, resuming";
				DB.LogDebugIf(UserDTO.LOGBIT_OnStartOnSleepOnResume, CLASS, ME, logMsg);
				// Without a PIN preference the resume logic runs at once, with false so that the
				// saved page is left in place instead of being reassigned.
				ResumeWhereUserWasOrStartHomePage (false);
			}
		}



		/// <summary>
		/// Each call creates a new RootPage and replaces the field right away, while the MainPage
		/// swap is only queued on the main thread.
		/// </summary>
		public void TransitionToHome()
		{
			const string ME = "TransitionToHome";

			rootPage = new RootPage ();

			MainThread.BeginInvokeOnMainThread (() => { MainPage = rootPage; });

			DB.LogDebugIf (UserDTO.LOGBIT_TransitionToHome | UserDTO.LOGBIT_TrackMainPage,	CLASS, ME, "Created new RootPage instance, Set MainPage=RootPage");
		}

		/// <summary>
		/// Builds a one-line log description of the current MainPage's stack. For a RootPage the
		/// static RootPage.RootNavigation is described; for a NavigationPage the result looks like
		/// "MainPage type X (RootPage=Y) w/2 pages: 0=A 1=B".
		/// </summary>
		public string GetNamesOfCurrentStackOfPages ()
		{
			string theStack;

			Page myPg = ((App) Application.Current).MainPage;
			if (myPg is RootPage) {
				NavigationPage navPage = RootPage.RootNavigation;
				theStack = GetNamesOfCurrentStackOfPagesOnThisNavigation (navPage);
			} 
			else if (myPg is NavigationPage) {
				NavigationPage navPage = (NavigationPage) myPg;

				int count = navPage.Navigation.NavigationStack.Count;
				// When RootPage is null, the "(RootPage=...)" part is left out of the string.
				var rootPg= navPage.RootPage;	// Shows "" or " (RootPage=" + rootPg.GetType().FullName + ") "
				theStack = String.Format ("MainPage type {0} {1}w/{2} pages:", myPg.GetType ().FullName, rootPg==null? "" : "(RootPage="+rootPg.GetType().FullName + ") ", count);
				for (int i = 0; i < count; i++) {
					Page aPage = myPg.Navigation.NavigationStack [i];
					theStack += String.Format (" {0}={1}", i, aPage.GetType ().FullName);
				}
			} 
			else {
				// Any other MainPage type is described only by its full type name.
				theStack = "GetNamesOfCurrentStackOfPages() " + 
								"does not recognize SavedMainPageWhenAppHadOnSleep as RootPage or NavigationPage. "+
								"Type=" + myPg.GetType().FullName;
			}
			return theStack;
		}

		/// <summary>
		/// Needs a non-null navPage whose RootPage is set, because the RootPage type name is read
		/// before the loop. Pages are listed from the bottom at index 0 to the top.
		/// </summary>
		public string GetNamesOfCurrentStackOfPagesOnThisNavigation (NavigationPage navPage)
		{
			int count = navPage.Navigation.NavigationStack.Count;
			var rootPg = navPage.RootPage;
			var theStack = String.Format ("Pages on NavigationPage (RootPage={0}): {1} pages:", rootPg.GetType().FullName, count);
			for (int i = 0; i < count; i++) {
				Page aPage = navPage.Navigation.NavigationStack [i];
				theStack += String.Format (" {0}={1}", i, aPage.GetType ().FullName);
			}
			return theStack;
		}

		/// <summary>
		/// Returns "" when nothing is saved. For a saved RootPage it adds the stack of that
		/// instance's own _navigation, giving a result such as "Type, Pages on NavigationPage ...)
		/// ".
		/// </summary>
		private string ShowInfoOnMainPageThatWasSavedWhenAppHadOnSleep()
		{
			string infoStr = "";

			if (SavedMainPageWhenAppHadOnSleep != null) {
				string subPageInfo = "";

				var rootPgToInspect = SavedMainPageWhenAppHadOnSleep as RootPage;
				if (rootPgToInspect != null) {
					var navPage = rootPgToInspect._navigation;
					subPageInfo = ", " + GetNamesOfCurrentStackOfPagesOnThisNavigation (navPage);
				}
				infoStr = SavedMainPageWhenAppHadOnSleep.GetType().FullName + subPageInfo + ") ";
			}

			return infoStr;
		}

		/// <summary>
		/// Starts a background send, then goes home if nothing is saved or RootPage.RootNavigation
		/// is null. Otherwise it checks the top of the saved stack against known patterns in a
		/// fixed order. The first match sets needCheckE1_DidItTimeOut, which skips every later
		/// pattern. routeHomeDialog then decides between going home, which means cancelling timers
		/// and finalizing, and restoring the saved page with the timer running again.
		/// </summary>
		public void ResumeWhereUserWasOrStartHomePage(bool calledFromPINEntryOrReset)
		{
			const string ME = "ResumeWhereUserWasOrStartHomePage";

			// This is not awaited and runs whichever branch is taken below.
			HeartbeatHelper.TryToSendWaitingPHEsAndIDFsAndDebugDBToServer ();		// don't wait for result

			bool promptUserToDismissAppAndPutItBackInForeground = false;
			if (SavedMainPageWhenAppHadOnSleep == null) {
				DB.LogDebugIf (UserDTO.LOGBIT_WhereToResumeLogic, CLASS, ME, "case 1: app start-->to home");
				promptUserToDismissAppAndPutItBackInForeground = true;
			}

			if (promptUserToDismissAppAndPutItBackInForeground == false) {
				// Even a saved NavigationPage is abandoned for home when RootPage has no
				// navigation.
				if (RootPage.RootNavigation == null) {
					DB.LogDebugIf (UserDTO.LOGBIT_WhereToResumeLogic, CLASS, ME, "case 3b: no RootPage.Navigation-->to home");
					promptUserToDismissAppAndPutItBackInForeground = true;
				}
			}


			if (promptUserToDismissAppAndPutItBackInForeground == true) {
				TransitionToHome ();
			}
			else {
				// dissect SavedMainPageWhenAppHadOnSleep - either RootPage or NavigationPage
				bool routeHomeDialog               = false;
				bool wasOnDialogBoxAway            = false;
				EnterGlucoseDateTimePage e1to        = null;
				string debugMsg                    = "<null>";
				bool needCheckE1_DidItTimeOut        = false;


				NavigationPage navPage;
				// For a saved RootPage the static RootPage.RootNavigation is inspected, not the
				// saved instance's own navigation.
				if (SavedMainPageWhenAppHadOnSleep is RootPage) 
					navPage = RootPage.RootNavigation;
				else {
					NavigationPage aNav = SavedMainPageWhenAppHadOnSleep as NavigationPage;
					if (aNav != null) {
						navPage = aNav;
					}
					else {
						String logMsg = "Error in ResumeWhereUserWasOrStartHomePage, saved MainPage not root or NavigationPage, stack=" + ShowInfoOnMainPageThatWasSavedWhenAppHadOnSleep();
						DB.LogCritical (CLASS, ME, logMsg);
						TransitionToHome();
						return;
					}
				}

				// Index count-1 is the top page and index 0 is the bottom, so each pattern below
				// reads downward from the top.
				int count = navPage.Navigation.NavigationStack.Count;
				string logMsg3 = String.Format ("navPage.Navigation.NavigationStack.Count = {0} ", count);
				for (int i = 0; i < count; i++) {
					logMsg3 += String.Format ("{0}={1}, ", i, navPage.Navigation.NavigationStack[i].GetType().FullName);
				}
				DB.LogDebugIf (UserDTO.LOGBIT_WhereToResumeLogic, CLASS, ME, logMsg3);


				double numSecondsAwayFromApp = 0;
				double numSecondsAwayFromDialogBox = 0;
				DoseAlreadyRecommendedPage doseAlreadyRecommendedPage = null;
				DosageUpdatedPage dosageUpdatedPage                   = null;


				// An empty stack is logged as critical and sends the user home instead.
				if (count > 0) {
					// E6
					DoseAlreadyRecommendedPage e6 = navPage.Navigation.NavigationStack [count - 1] as DoseAlreadyRecommendedPage;
					if (e6 != null) {
						var e1 = navPage.Navigation.NavigationStack [0] as EnterGlucoseDateTimePage;
						if (e1 != null) {
							if (trackFormTimeout.HasFormTimedOut) {
								numSecondsAwayFromApp = trackFormTimeout.NumSecondsElapsed;
								if (numSecondsAwayFromApp > 180+15) {
									e1to			    = e1;
									debugMsg		    = String.Format ("away from E6 {0}s > {1}s", numSecondsAwayFromApp, 15);
									routeHomeDialog	    = true;
								}
								else {
									// Drops the E6 timeout first so the periodic check cannot fire
									// its notify action while the page moves on; the cancel is
									// ignored if another form is tracked.
									FormTimeout_CancelTimer (FORMS_WITH_TIMEOUT.E6);
									doseAlreadyRecommendedPage  = e6;
									numSecondsAwayFromDialogBox = numSecondsAwayFromApp - 15;
								}
							}
							// Set even when not timed out, so later patterns are skipped and the
							// page is simply restored with the timer restarted.
							needCheckE1_DidItTimeOut       = true;
						}
					}

					// E7
					if (needCheckE1_DidItTimeOut == false) {
						// Same handling as the pattern above, for a DosageUpdatedPage on top; the
						// leftover seconds go to AppSaysGoToE3orE4.
						DosageUpdatedPage e7 = navPage.Navigation.NavigationStack [count - 1] as DosageUpdatedPage;
						if (e7 != null) {
							var e1 = navPage.Navigation.NavigationStack [0] as EnterGlucoseDateTimePage;
							if (e1 != null) {
								if (trackFormTimeout.HasFormTimedOut) {
									numSecondsAwayFromApp = trackFormTimeout.NumSecondsElapsed;
									if (numSecondsAwayFromApp > 180+15) {
										e1to			    = e1;
										debugMsg		    = String.Format ("away from E7 {0}s > {1}s", numSecondsAwayFromApp, 15);
										routeHomeDialog	    = true;
									}
									else {
										FormTimeout_CancelTimer (FORMS_WITH_TIMEOUT.E7);
										dosageUpdatedPage           = e7;
										numSecondsAwayFromDialogBox = numSecondsAwayFromApp - 15;
									}
								}
								needCheckE1_DidItTimeOut       = true;
							}
						}
					}

					// E1
					if (needCheckE1_DidItTimeOut == false) {
						// An EnterGlucoseDateTimePage on top. A timeout goes home and cancels
						// through that page. An empty entry also goes home, but e1to stays null,
						// so no cancel call is made.
						EnterGlucoseDateTimePage e1 = navPage.Navigation.NavigationStack [count - 1] as EnterGlucoseDateTimePage;
						if (e1 != null) {
							if (trackFormTimeout.HasFormTimedOut) {
								e1to = e1;
								debugMsg		    = String.Format ("away from E1 {0}s > {1}s", trackFormTimeout.NumSecondsElapsed, 180);
								routeHomeDialog     = true;
							}
							else if (e1.IsGlucoseEntryEmpty) {
								debugMsg = "E1 had no entry";
								routeHomeDialog     = true;
							}
							needCheckE1_DidItTimeOut    = true;
						}
					}

					// E1-Help
					if ((needCheckE1_DidItTimeOut == false) && (count > 1) && (navPage.Navigation.NavigationStack[count-1] is DialogPage)) {
						EnterGlucoseDateTimePage e1Help = navPage.Navigation.NavigationStack[count-2] as EnterGlucoseDateTimePage;
						if (e1Help != null) {
							if (trackFormTimeout.HasFormTimedOut) {
								e1to = e1Help;
								debugMsg		    = String.Format ("away from E1-Help {0}s > {1}s", trackFormTimeout.NumSecondsElapsed, 180);
								routeHomeDialog     = true;
								wasOnDialogBoxAway  = true;
							} else if (e1Help.IsGlucoseEntryEmpty) {
								debugMsg = "E1 no entry, then help";
								routeHomeDialog     = true;
							}
							needCheckE1_DidItTimeOut    = true;
						}
					}

					// E2
					if ((needCheckE1_DidItTimeOut == false) && (navPage.Navigation.NavigationStack[count-1] is SelectEventPage)) {
						EnterGlucoseDateTimePage e2 = navPage.Navigation.NavigationStack[count-2] as EnterGlucoseDateTimePage;
						if (e2 != null) {
							if (trackFormTimeout.HasFormTimedOut) {
								e1to = e2;
								debugMsg		    = String.Format ("Interaction on E2 {0}s > {1}s", trackFormTimeout.NumSecondsElapsed, 180);
								routeHomeDialog     = true;
							}
							needCheckE1_DidItTimeOut    = true;
						}
					}

					// E5
					if ((needCheckE1_DidItTimeOut == false) && (count > 2) && (navPage.Navigation.NavigationStack[count-1] is DialogPageAsE5)) {
						if (trackFormTimeout.HasFormTimedOut) {
							e1to = null;
							debugMsg		    = String.Format ("away from E5 {0}s > {1}s", trackFormTimeout.NumSecondsElapsed, 180);
							routeHomeDialog     = true;
							wasOnDialogBoxAway  = true;
						}
						needCheckE1_DidItTimeOut    = true;
					}

					// E2-Help
					if ((needCheckE1_DidItTimeOut == false) && (count > 2) && (navPage.Navigation.NavigationStack[count-1] is DialogPage) && (navPage.Navigation.NavigationStack[count-2] is SelectEventPage)) {
						EnterGlucoseDateTimePage e2Help = navPage.Navigation.NavigationStack[count-3] as EnterGlucoseDateTimePage;
						if (e2Help != null) {
							if (trackFormTimeout.HasFormTimedOut) {
								e1to = e2Help;
								debugMsg		    = String.Format ("away from E2-Help {0}s > {1}s", trackFormTimeout.NumSecondsElapsed, 180);
								routeHomeDialog     = true;
								wasOnDialogBoxAway  = true;
							}
							needCheckE1_DidItTimeOut    = true;
						}
					}

					// E2.5
					if ((needCheckE1_DidItTimeOut == false) && (count > 2) && (navPage.Navigation.NavigationStack[count-1] is EnterCarbsPage)) {
						EnterGlucoseDateTimePage e2point5ThatLooksLikeE1 = navPage.Navigation.NavigationStack[count-3] as EnterGlucoseDateTimePage;
						if (e2point5ThatLooksLikeE1 != null) {
							if (trackFormTimeout.HasFormTimedOut) {
								e1to = e2point5ThatLooksLikeE1;
								debugMsg		    = String.Format ("away from E2.5 {0}s > {1}s", trackFormTimeout.NumSecondsElapsed, 180);
								routeHomeDialog     = true;
							}
							needCheckE1_DidItTimeOut    = true;
						}
					}

					// E2.5-Help
					if ((needCheckE1_DidItTimeOut == false) && (count > 3) && (navPage.Navigation.NavigationStack[count-1] is DialogPage) && (navPage.Navigation.NavigationStack[count-2] is EnterCarbsPage)) {
						EnterGlucoseDateTimePage e2point5ThatLooksLikeE1Help = navPage.Navigation.NavigationStack[count-4] as EnterGlucoseDateTimePage;
						if (e2point5ThatLooksLikeE1Help != null) {
							if (trackFormTimeout.HasFormTimedOut) {
								e1to = e2point5ThatLooksLikeE1Help;
								debugMsg		    = String.Format ("away from E2.5 {0}s > {1}s", trackFormTimeout.NumSecondsElapsed, 180);
								routeHomeDialog     = true;
								wasOnDialogBoxAway  = true;
							}
							needCheckE1_DidItTimeOut    = true;
						}
					}

					// e3: timeout the same, and go to home when it times out
					if ((needCheckE1_DidItTimeOut == false) && (count > 2) && (navPage.Navigation.NavigationStack[count-1] is RecommendedDosePage)) {
						if (trackFormTimeout.HasFormTimedOut) {
							e1to = null;
							debugMsg		    = String.Format ("away from E3 {0}s > {1}s", trackFormTimeout.NumSecondsElapsed, 180);
							routeHomeDialog     = true;
						}
						needCheckE1_DidItTimeOut    = true;
					}

					// E3-Help
					if ((needCheckE1_DidItTimeOut == false) && (count > 3) && (navPage.Navigation.NavigationStack[count-1] is DialogPage) && (navPage.Navigation.NavigationStack[count-2] is RecommendedDosePage)) {
						if (trackFormTimeout.HasFormTimedOut) {
							e1to = null;
							debugMsg		    = String.Format ("away from E3-Help {0}s > {1}s", trackFormTimeout.NumSecondsElapsed, 180);
							routeHomeDialog     = true;
							wasOnDialogBoxAway  = true;
						}
						needCheckE1_DidItTimeOut    = true;
					}

					// E4
					if ((needCheckE1_DidItTimeOut == false) && (count > 2) && (navPage.Navigation.NavigationStack[count-1] is SummaryPage)) {
						if (trackFormTimeout.HasFormTimedOut) {
							e1to = null;
							debugMsg		    = String.Format ("away from E4 {0}s > {1}s", trackFormTimeout.NumSecondsElapsed, 180);
							routeHomeDialog     = true;
						}
						needCheckE1_DidItTimeOut    = true;
					}

					// E4-Help
					if ((needCheckE1_DidItTimeOut == false) && (count > 3) && (navPage.Navigation.NavigationStack[count-1] is DialogPage) && (navPage.Navigation.NavigationStack[count-2] is SummaryPage)) {
						if (trackFormTimeout.HasFormTimedOut) {
							e1to = null;
							debugMsg		    = String.Format ("away from E4-Help {0}s > {1}s", trackFormTimeout.NumSecondsElapsed, 180);
							routeHomeDialog     = true;
							wasOnDialogBoxAway  = true;
						}
						needCheckE1_DidItTimeOut    = true;
					}

					// Example log line: "#=3, secsElapsed=200 > timer=180, toHome=Y, CancE1,
					// debugMsg=...".
					if (needCheckE1_DidItTimeOut == true) {
						string logMsg = String.Format ("#={0}, secsElapsed={1} > timer={2}, toHome={3}, {4}, debugMsg=\"{5}\"", count, trackFormTimeout.NumSecondsElapsed, trackFormTimeout.TimeoutInSeconds, routeHomeDialog?"Y":"N", e1to==null?"":"CancE1", debugMsg);
						DB.LogDebugIf (UserDTO.LOGBIT_WhereToResumeLogic, CLASS, ME, logMsg);
					}
					else {
						// No pattern matched. A stay-until-restart dialog on top is only logged,
						// and routeHomeDialog is forced false so the saved page comes back as it
						// was.
						DialogPage dialogBoxOnTop = navPage.Navigation.NavigationStack [count - 1] as DialogPage;
						if ((dialogBoxOnTop != null) && (dialogBoxOnTop.StayOnThisDialogPageTillRestart == true)) {
							string logMsg = "case 2 or 3a: from pin (after delay)-->set MainPage to DialogBox to keep, (SavedMainPageWhenAppHadOnSleep=" + ShowInfoOnMainPageThatWasSavedWhenAppHadOnSleep() + ")";
							DB.LogDebugIf (UserDTO.LOGBIT_WhereToResumeLogic | UserDTO.LOGBIT_TrackMainPage, CLASS, ME, logMsg);
						}
						routeHomeDialog = false;
					}
				} else {
					string stuffStr = "Error in ResumeWhereUserWasOrStartHomePage, saved MainPage has 0 pages on it, type=" + navPage.GetType ().FullName;
					DB.LogCritical (CLASS, ME, stuffStr);
					TransitionToHome ();
					return;
				}

				// Going home clears every timeout, cancels the pushed entry through the matched
				// page when there is one, finalizes waiting entries, puts back the existing
				// rootPage and clears IsInDialogBox.
				if (routeHomeDialog == true) {
					FormTimeout_CancelAnyActiveTimer ();

					if (e1to != null) {
						string debugStr = "ResumeWhereUserWasOrStartHomePage (heading to home b/c \"" + debugMsg + "\", " + (calledFromPINEntryOrReset ? "had PIN" : "no pin") + ")";
						// Returns how many pushed entries were cancelled, and that number is
						// logged.
						var numCancelled = e1to.CancelPushedBGIfWeAreHereBcOfPushedBG (debugStr);
						DB.LogDebugIf (UserDTO.LOGBIT_WhereToResumeLogic, CLASS, ME, 
							String.Format ("Cancelled PushGlucose1up={0} b/c away from app on screen \"{1}\" ", numCancelled, debugMsg));
					}
					else {
						DB.LogDebugIf (UserDTO.LOGBIT_WhereToResumeLogic, CLASS, ME, "Back to home b/c away from app on screen \"" + debugMsg + "\" ");
					}

					int numMarkedFinal = DB.MarkAllWaitForFinalizationPHEsAsNowFinal ();
					if (numMarkedFinal > 0) {
						DB.LogDebug (CLASS, ME, String.Format ("{0} PHEs marked final at resume", numMarkedFinal));
					}

					// Both branches make the same call; calledFromPINEntryOrReset changes only the
					// log text.
					if (calledFromPINEntryOrReset) {
						RestoreMasterDetailPageToMainPage ("case 3b: from pin (after delay)-->set MainPage, trans to home");
					}
					else {
						RestoreMasterDetailPageToMainPage ("case 2: resume (after delay) no pin-->trans to home");
					}

					// IsInDialogBox is cleared whether or not a dialog was on top;
					// wasOnDialogBoxAway only picks between a debug and an error log.
					if (IsInDialogBox) {
						if (wasOnDialogBoxAway)
							DB.LogDebugIf (UserDTO.LOGBIT_TrackIsInDialogBox, CLASS, ME, "Reset IsInDialogBox=false, b/c killed one");
						else
							DB.LogError (CLASS, ME, "UNEXPECTECTLY Reset IsInDialogBox=false, b/c did NOT kill dialog box");

						IsInDialogBox = false;
					}
				}
				else {
					// After PIN entry, MainPage is the PIN page, so the saved page has to be put
					// back. Without PIN, MainPage is still the saved page and is left untouched.
					if (calledFromPINEntryOrReset) {
						RestoreSavedMainPageWhenAppHadOnSleepToMainPage ((UserDTO.LOGBIT_WhereToResumeLogic | UserDTO.LOGBIT_TrackMainPage),
																		 CLASS,
																		 ME,
																		 "case 3b: from pin -->reset MainPage=");
					}
					else {
						DB.LogDebugIf (UserDTO.LOGBIT_WhereToResumeLogic, CLASS, ME, "case 2: no pin -->leave MainPage");
					}

					// E6 and E7 had their timeouts cancelled above and receive the leftover
					// seconds instead. In every other case the periodic check that OnSleep stopped
					// is restarted, keeping the tracked form and its window start.
					if (doseAlreadyRecommendedPage != null) {
						doseAlreadyRecommendedPage.AppSaysGoToE4 (numSecondsAwayFromDialogBox);
					}
					else if (dosageUpdatedPage != null) {
						dosageUpdatedPage.AppSaysGoToE3orE4 (numSecondsAwayFromDialogBox);
					}
					else {
						FormTimeout_StartThreadWithTimerIfNeeded ();
					}

					// Reset requests are honoured again only now, after the timer state has been
					// settled.
					trackFormTimeout.HonorEventActivityFromForms = true;
				}
			}
		}

		/// <summary>
		/// Sets the flag directly, without the mutex.
		/// </summary>
		public void StartingE1SoHonorFormActivityNow()
		{
			trackFormTimeout.HonorEventActivityFromForms = true;
		}

		/// <summary>
		/// Under the mutex. If a different form is tracked, it is reset, which cancels its periodic
		/// check and drops its action, and then the new form starts. The same form is only logged
		/// and keeps its current window. Example: timerLength 180 and numSecondsIntoTimeout 30 put
		/// the window start 30 s in the past, so the timeout fires about 150 s later.
		/// </summary>
		public void FormTimeout_StartTimer (FORMS_WITH_TIMEOUT form, double timerLength, double numSecondsIntoTimeout, Action notifyMeHere)
		{
			const string ME = "FormTimeout_StartTimer";

			trackFormTimeout.MyMutex.WaitOne ();

			if ((trackFormTimeout.CurrentForm != FORMS_WITH_TIMEOUT.None) && (trackFormTimeout.CurrentForm != form)) {
				string msg = String.Format ("STARTING Form={0}, but {1} is actually on...waiting from {2}, now={3} ({4} seconds).. so CANCELING IT",
					form, trackFormTimeout.CurrentFormAsString, trackFormTimeout.LastInteractedTime, DateTimeOffset.Now, trackFormTimeout.NumSecondsElapsed);
				trackFormTimeout.ResetBackToNothingTracked_ASSUMESCallerHASMutex ();

				DB.LogWarnIf (UserDTO.LOGBIT_E1to4TimerActions, CLASS, ME, msg);
			}

			// After the reset above, CurrentForm is None, so only a repeated start of the same
			// form reaches this warning.
			if (trackFormTimeout.CurrentForm == form) {
				string msg = String.Format ("STARTING Form={0} called but it's ALREADY the current form...waiting from {1}, now={2} ({3} seconds)... Seems developer error",
					form, trackFormTimeout.LastInteractedTime, DateTimeOffset.Now, trackFormTimeout.NumSecondsElapsed);
				DB.LogWarnIf (UserDTO.LOGBIT_E1to4TimerActions, CLASS, ME, msg);
			}

			if (trackFormTimeout.CurrentForm == FORMS_WITH_TIMEOUT.None) {
				trackFormTimeout.CurrentForm         = form;
				trackFormTimeout.TimeoutInSeconds    = timerLength;
				trackFormTimeout.LastInteractedTime  = DateTimeOffset.Now.AddSeconds (-numSecondsIntoTimeout);
				trackFormTimeout.NotifyMeHereAction  = notifyMeHere;

				if (trackFormTimeout.TimerCts == null) {
					// A 500 ms period means a timeout is noticed up to about half a second after
					// it expires. A periodic check is created only when none is running.
					trackFormTimeout.TimerCts = TaskManager.Periodic (TimeSpan.FromMilliseconds (500), FormTimeout_CheckIfWaitingFormHasTimedOut);
					string logMsg = String.Format ("STARTED Form={0} - Says form={1} for {2}s [{3}, now={4}] ({5} seconds)",
						form, trackFormTimeout.CurrentFormAsString, trackFormTimeout.TimeoutInSeconds, trackFormTimeout.LastInteractedTime, DateTimeOffset.Now, trackFormTimeout.NumSecondsElapsed);
				}
				else {
					string msg = String.Format ("STARTING Form={0} attempted, but trackFormTimeout.TimerCts did not ==null... Seems developer error", 
						form);
					DB.LogWarnIf (UserDTO.LOGBIT_E1to4TimerActions, CLASS, ME, msg);
				}
			}

			trackFormTimeout.MyMutex.ReleaseMutex ();
		}

		/// <summary>
		/// Ignored entirely while honouring is off. Under the mutex, only a request for the form
		/// currently tracked changes anything; a request when nothing is tracked, or when another
		/// form is tracked, is logged and dropped.
		/// </summary>
		public void FormTimeout_ResetTimer (FORMS_WITH_TIMEOUT form, double timerLength, double numSecondsIntoTimeout, Action notifyMeHere)
		{
			const string ME = "FormTimeout_ResetTimer";

			if (trackFormTimeout.HonorEventActivityFromForms == false) {
				string logMsg = String.Format ("Got reset request when NOT honoring timer resets for form={0}/len={1}/{2}secs-into-it, with this current state...{3} waiting from {4}, now={5} ({6} seconds)...  Ignoring this request to reset b/c app not back from OnSleep()", 
					form, timerLength, numSecondsIntoTimeout, trackFormTimeout.CurrentFormAsString, trackFormTimeout.LastInteractedTime, DateTimeOffset.Now, trackFormTimeout.NumSecondsElapsed);
				DB.LogDebugIf (UserDTO.LOGBIT_E1to4TimerActions, CLASS, ME, logMsg);
				return;
			}

			trackFormTimeout.MyMutex.WaitOne ();

			if (trackFormTimeout.CurrentForm == FORMS_WITH_TIMEOUT.None) {
				if (form == FORMS_WITH_TIMEOUT.E1) {
					string logMsg = "Reset request for E1 with *no form* actively waiting - likely bc user was in data entry when timer went off, and finishing entry called reset...which is being ignored... DEV ERROR";
					DB.LogDebugIf (UserDTO.LOGBIT_E1to4TimerActions, CLASS, ME, logMsg);
				}
				else if (form == FORMS_WITH_TIMEOUT.E2_5) {
					string logMsg = "Reset request for E2.5 with *no form* actively waiting - likely bc user was in data entry when timer went off, and finishing entry called reset...which is being ignored... DEV ERROR";
					DB.LogDebugIf (UserDTO.LOGBIT_E1to4TimerActions, CLASS, ME, logMsg);
				}
				else {
					string logMsg = String.Format ("Got reset request for form={0}/len={1}/{2}secs-into-it, but NO FORM is actively waiting...{3} waiting from {4}, now={5} ({6} seconds)... dev error or race condition??  Ignoring this request to reset",
						form, timerLength, numSecondsIntoTimeout, trackFormTimeout.CurrentFormAsString, trackFormTimeout.LastInteractedTime, DateTimeOffset.Now, trackFormTimeout.NumSecondsElapsed);
					DB.LogWarnIf (UserDTO.LOGBIT_E1to4TimerActions, CLASS, ME, logMsg);
				}
			}
			else if (trackFormTimeout.CurrentForm != form) {
				string logMsg = String.Format ("Got reset request for form={0}/len={1}/{2}secs-into-it, but ANOTHER form is actively waiting...{3} waiting from {4}, now={5} ({6} seconds)... dev error or race condition??  Ignoring this request to reset",
						form, timerLength, numSecondsIntoTimeout, trackFormTimeout.CurrentFormAsString, trackFormTimeout.LastInteractedTime, DateTimeOffset.Now, trackFormTimeout.NumSecondsElapsed);
				DB.LogWarnIf (UserDTO.LOGBIT_E1to4TimerActions, CLASS, ME, logMsg);
			}
			else {
				string logMsg = String.Format ("Got reset request for form={0}/len={1}/{2}secs-into-it, will update from...{3} waiting from {4}, now={5} ({6} seconds)",
					form, timerLength, numSecondsIntoTimeout, trackFormTimeout.CurrentFormAsString, trackFormTimeout.LastInteractedTime, DateTimeOffset.Now, trackFormTimeout.NumSecondsElapsed);

				trackFormTimeout.CurrentForm         = form;
				trackFormTimeout.TimeoutInSeconds    = timerLength;
				// Moving the window start restarts the countdown. For example,
				// numSecondsIntoTimeout 0 with length 180 gives a full 180 s from now.
				trackFormTimeout.LastInteractedTime  = DateTimeOffset.Now.AddSeconds (-numSecondsIntoTimeout);		// this is really the only thing that needs reset... currentform and length ARE the same...
				trackFormTimeout.NotifyMeHereAction  = notifyMeHere;
			}

			trackFormTimeout.MyMutex.ReleaseMutex ();
		}

		/// <summary>
		/// Ignored when a different form is tracked. When this form or nothing is tracked,
		/// everything is reset and the periodic check is cancelled.
		/// </summary>
		public void FormTimeout_CancelTimer (FORMS_WITH_TIMEOUT form)
		{
			const string ME = "FormTimeout_CancelTimer";

			trackFormTimeout.MyMutex.WaitOne ();

			if ((trackFormTimeout.CurrentForm != FORMS_WITH_TIMEOUT.None) && (trackFormTimeout.CurrentForm != form)) {
				string msg = String.Format ("Got cancel request for form={0}, but ANOTHER form is actively waiting...{1} waiting from {2}, now={3} ({4} seconds)... dev error or race condition??  Ignoring this request to cancel",
						form, trackFormTimeout.CurrentFormAsString, trackFormTimeout.LastInteractedTime, DateTimeOffset.Now, trackFormTimeout.NumSecondsElapsed);
				DB.LogWarnIf (UserDTO.LOGBIT_E1to4TimerActions, CLASS, ME, msg);
			}
			else {
				string logMsg = String.Format ("Got cancel request for form={0}, killing at {1}, now={2} ({3} seconds)",
					form, trackFormTimeout.LastInteractedTime, DateTimeOffset.Now, trackFormTimeout.NumSecondsElapsed);

				trackFormTimeout.ResetBackToNothingTracked_ASSUMESCallerHASMutex ();

				logMsg = String.Format ("Got cancel request for form={0}, after killing current says Form={1}, {2}, now={3} ({4} seconds)",
					form, trackFormTimeout.CurrentFormAsString, trackFormTimeout.LastInteractedTime, DateTimeOffset.Now, trackFormTimeout.NumSecondsElapsed);
			}

			trackFormTimeout.MyMutex.ReleaseMutex ();
		}

		/// <summary>
		/// Clears the tracked form and cancels the periodic check no matter which form owns it.
		/// </summary>
		public void FormTimeout_CancelAnyActiveTimer ()
		{
			trackFormTimeout.MyMutex.WaitOne ();

			// clear timers no matter what forms are tracking... we're restarting the GUI...
			trackFormTimeout.ResetBackToNothingTracked_ASSUMESCallerHASMutex ();

			trackFormTimeout.MyMutex.ReleaseMutex ();
		}

		/// <summary>
		/// The periodic callback. With nothing tracked, the reset cancels its own periodic check,
		/// so it stops itself. When the timeout expires, state is reset before the action runs, so
		/// the action fires once and the check stops. Because the mutex is re-entrant, an action on
		/// this same thread can call other FormTimeout methods.
		/// </summary>
		private void FormTimeout_CheckIfWaitingFormHasTimedOut ()
		{
			trackFormTimeout.MyMutex.WaitOne ();

			if (trackFormTimeout.CurrentForm == FORMS_WITH_TIMEOUT.None) {
				trackFormTimeout.ResetBackToNothingTracked_ASSUMESCallerHASMutex ();
			}
			else if (trackFormTimeout.HasFormTimedOut) {
				// The reset sets NotifyMeHereAction to null, so the action is copied to a local
				// first.
				Action saveItIsntNullWHenProcessIsLost = trackFormTimeout.NotifyMeHereAction;
				trackFormTimeout.ResetBackToNothingTracked_ASSUMESCallerHASMutex ();
				saveItIsntNullWHenProcessIsLost ();
			}

			trackFormTimeout.MyMutex.ReleaseMutex ();
		}

		/// <summary>
		/// Cancels and clears only TimerCts. CurrentForm, TimeoutInSeconds and LastInteractedTime
		/// stay, so the time spent asleep counts toward the timeout on resume. Any exception from
		/// Cancel is logged, and the finally block clears the source either way.
		/// </summary>
		private void FormTimeout_StopThreadWithTimer ()
		{
			trackFormTimeout.MyMutex.WaitOne ();

			if (trackFormTimeout.TimerCts != null) {
				try {
					trackFormTimeout.TimerCts.Cancel ();
				} 
				catch (Exception m) {
					const string MMM = "FormTimeout_StopThreadWithTimer";
					string logMsg = String.Format ("Error calling TimerCts.Cancel(), ex={0}", m);

					string moreinfo1 = "";
					if (m is ObjectDisposedException) {
						moreinfo1 = ", TimerCts was already disposed...hmm, was MyMutex not working or used right?";
					}

					string moreinfo2 = "";
					if (m is AggregateException) {
						moreinfo2 = String.Format (", {0}", m);
					}

					DB.LogDebugIf (UserDTO.LOGBIT_E1to4TimerActions, CLASS, MMM, logMsg + moreinfo1 + moreinfo2);
				}
				finally {
					trackFormTimeout.TimerCts = null;
				}
			}

			trackFormTimeout.MyMutex.ReleaseMutex ();
		}
		/// <summary>
		/// Starts a periodic check only when none is running, without looking at CurrentForm. With
		/// nothing tracked, the first tick resets and stops it again.
		/// </summary>
		private void FormTimeout_StartThreadWithTimerIfNeeded ()
		{
			const string ME = "FormTimeout_StartThreadWithTimerIfNeeded";

			trackFormTimeout.MyMutex.WaitOne ();

			if (trackFormTimeout.TimerCts != null) {
				DB.LogDebugIf (UserDTO.LOGBIT_OnStartOnSleepOnResume | UserDTO.LOGBIT_WhereToResumeLogic, CLASS, ME, 
					"Routine called, but timer is already running for " + trackFormTimeout.CurrentFormAsString);
			}
			else {
				try {
					trackFormTimeout.TimerCts = TaskManager.Periodic (TimeSpan.FromMilliseconds (500), FormTimeout_CheckIfWaitingFormHasTimedOut);
				} 
				catch (Exception m) {
					string logMsg = String.Format ("Error setting TimerCts and starting timer again, ex={0}", m);
					DB.LogDebugIf (UserDTO.LOGBIT_OnStartOnSleepOnResume | UserDTO.LOGBIT_WhereToResumeLogic, CLASS, ME, logMsg);
				}
			}

			trackFormTimeout.MyMutex.ReleaseMutex ();
		}
		// ------------------------------------------------------------


		public void TransitionToPINEntry()
		{
			const string ME = "TransitionToPINEntry";

			PinEntryPage pinEnt = new PinEntryPage ();
			NavigationPage navigationPage = CreateNavPageForNavigationWithNoBackButton (pinEnt);
			pinEnt.SetMyNavigationPage (navigationPage);

			DB.LogDebugIf(UserDTO.LOGBIT_TrackMainPage, CLASS, ME, "Set MainPage=PinEntryPage");
			MainThread.BeginInvokeOnMainThread (() => { MainPage = navigationPage; });
		}

		/// <summary>
		/// Searches the full drug list for the first drug whose Drug1up matches.
		/// </summary>
		public static Drug GetDrug(int drug1up)
		{
			return Database.GetAllDrugs ().Find (d => d.Drug1up == drug1up);
		}
			
		public static BasalDrug GetBasalDrug (int basalDrug1up)
		{
			return Database.GetAllBasalDrugs().Find(d => d.BasalDrug1up == basalDrug1up);
		}

		public static BolusDrug GetBolusDrug (int bolusDrug1up)
		{
			return Database.GetAllBolusDrugs().Find(d => d.BolusDrug1up == bolusDrug1up);
		}

		public static PreMixedDrug GetPreMixedDrug(int preMixedDrug1up)
		{
			return Database.GetAllPreMixedDrugs().Find(d => d.PreMixedDrug1up == preMixedDrug1up);
		}

		/// <summary>
		/// Uses GetDrug and reads Name from the drug it found.
		/// </summary>
		public static string GetDrugName(int drug1up)
		{
			return GetDrug(drug1up).Name;
		}



		/// <summary>
		/// These pass through to the database: getters read stored values and setters write app
		/// preferences through DB.
		/// </summary>
		public static long AppFingerprint                     { get { return DB.AppFingerprint;                    } set { DB.SetAppPreference_AppFingerPrint (value); } }

		public static DateTime LastSyncWithServerUTC          { get { return DB.LastSyncWithServerUTC;             } set { DB.SetAppPreference_LastSyncWithServerUTC (value); } }
		/// <summary>
		/// Written by OnSleepStuffToDoWhenWeCloseAppOurselves and read back in OnStart into the
		/// database's heartbeat failure count.
		/// </summary>
		public static int NumHBAttemptsSinceLastSync          { get { return DB.NumHBAttemptsSinceLastSync;        } set { DB.SetAppPreference_NumHBAttemptsSinceLastSync (value); } }
		public static int SwitchTitrateLocationResult         { get { return DB.SwitchTitrateLocationResult;       } set { DB.SetAppPreference_SwitchTitrateLocationResult (value); } }

		public static string TellServerAboutUpgrade           { get { return DB.TellServerAboutUpgrade;            } set { DB.SetAppPreference_TellServerAboutUpgrade (value); } }

		public static long AppFingerprintOfLaterInstalledDevice { get { return DB.AppFingerprintOfLaterInstalledDevice; } set { DB.SetAppPreference_AppFingerprintOfLaterInstalledDevice (value); } }


		/// <summary>
		/// Set by whichever page displays the count; while it is null, SetHeartbeatCountLabel does
		/// nothing.
		/// </summary>
		public static Xamarin.Forms.Label ShowHeartbeatCountLabel { get; set; }

		public static void SetHeartbeatCountLabel(string textToSet)
		{
			// Copied to a local so the queued action updates the label present at call time, even
			// if the property changes before the main thread runs it.
			var lbl = ShowHeartbeatCountLabel;
			if (lbl != null) {
				// Example: textToSet "3" sets the text to Home_WelcomeText followed by " hb 3".
				Device.BeginInvokeOnMainThread (() => { lbl.Text = ConfigConstants.Home_WelcomeText + " hb " + textToSet; });
			}
		}



		/// <summary>
		/// Logs the type name of each page as it appears or disappears, through DBG_PAGEFLOW.
		/// </summary>
		public void OnPageAppearing (object sender, Page page)
		{
			DBG_PAGEFLOW ("App.OnPageAppearing", APPEAR, page.GetType().Name);
		}
		public void OnPageDisappearing (object sender, Page page)
		{
			DBG_PAGEFLOW ("App.OnPageDisappearing", DISAPPEAR, page.GetType().Name);
		}

		private readonly string APPEAR = "APPEAR";
		private readonly string DISAPPEAR = "DISAPPEAR";
		private readonly string SHOWME = "**************************** PAGE FLOW ******************";

		/// <summary>
		/// Logs under LOGBIT_PageFlow with method as the log tag; the null-conditional call makes
		/// it do nothing while the database is null.
		/// </summary>
		private void DBG_PAGEFLOW(string method, string doWhat, string msg)
		{
			int LOG_BIT = UserDTO.LOGBIT_PageFlow;
			DB?.LogDebugIf (LOG_BIT, CLASS, method, msg);
		}
	}
}
