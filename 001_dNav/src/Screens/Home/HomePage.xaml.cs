/*
 * Drives the app's home screen and its periodic server heartbeat. The constructor styles labels
 * from ConfigConstants. OnAppearing refreshes the user name and last-test labels, then starts or
 * resets one static heartbeat task, which TaskManager.HeartbeatVariable builds from four
 * frequency/length pairs and the Heartbeat callback. Each Heartbeat run passes a chain of guards,
 * pings the backend, and then acts on the reply: an update prompt, license dialogs, a test
 * harness, a pushed prescription, a pushed glucose reading or a debug dump. The App flags
 * IsHeartbeatRunning, IsInE1234 and HomePageOnAppearingDoneSinceLastOnSleep are shared with other
 * pages. WaitForMainPage polls them so that no page is swapped in while the user is busy
 * elsewhere.
 */
using dNav.Common;
using dNav.Common.Models;
using dNav.Database;
using dNav.Interfaces;
using Lanvilor.dNav.Interfaces.UpdateDosage;
using dNav.Model;
using dNav.Network;
using dNav.Screens.BGReading;
using dNav.Screens.Menu;
using dNav.Screens.Prescription;
using dNav.TitrationIntegrationHelper;
using Lanvilor.dNav.Interfaces.General;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace dNav.Screens.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        /// <summary>
        /// Demographic record cached by LoadUserInfo on every OnAppearing. It stays null when the
        /// database returns none, and then the labels keep whatever text they already had.
        /// </summary>
        UserDemographic user;
        /// <summary>
        /// Re-entry guard for OnEnterSugarButtonPressed. The handler sets it on entry and clears it
        /// at the end of both of its branches.
        /// </summary>
        bool isNavigating = false;
        /// <summary>
        /// Read from the database on every access instead of from the cached user field, so each
        /// heartbeat ping sends the ID from the current record.
        /// </summary>
        private int LanvilorID
        {
            get
            {
                // Calls GetUserDemographic each time, so every heartbeat ping costs one database
                // read for this value.
                return App.Database.GetUserDemographic().LanvilorID;
            }
        }
        /// <summary>
        /// Class name passed as the source to every log call in this page.
        /// </summary>
        private static readonly string CLASS = "HomePage";
        /// <summary>
        /// Static, so only one heartbeat loop exists no matter how many HomePage instances appear.
        /// OnAppearing inspects its Status and replaces it when it has faulted, run to completion
        /// or been cancelled.
        /// </summary>
        private static Task _threadPeriodicallyCallingHearbeat = null;

        //used solely for dbg_heartbeat
        private static int _runningHBInterval = -1234;
        /// <summary>
        /// Together with _runningHBInterval, this holds the interval index and count of the
        /// Heartbeat run that last set App.IsHeartbeatRunning. A rejected run reports both in its
        /// "in HB x-y" result, and a value of 0/0 marks the first ping. Both go back to -1234 when
        /// a faulted loop is discarded.
        /// </summary>
        private static int _runningHBCount = -1234;
        /// <summary>
        /// Constructor of the home page of the application
        /// </summary>
        public HomePage()
	    {
		    // Must run first: the named XAML elements used below (OverallGrid, SLrow0, the labels
		    // and EnterSugarButton) only exist after it.
		    InitializeComponent();

            // Colors change only when this config flag is set. The font sizes below are always
            // applied.
            if (ConfigConstants.Home_ChangeColors)
            {
                OverallGrid.BackgroundColor = ConfigConstants.Home_GridColor;
                SLrow0.BackgroundColor = ConfigConstants.Home_ColorChange1;
                SLrow4.BackgroundColor = ConfigConstants.Home_ColorChange1;
                welcomeLabel.BackgroundColor = ConfigConstants.Home_ColorChange2;
                callMeLabel.BackgroundColor = ConfigConstants.Home_ColorChange3;
                EnterSugarButton.BackgroundColor = ConfigConstants.Home_ColorChange1;
                lastTestLabel.BackgroundColor = ConfigConstants.Home_ColorChange2;
                lastTestEventLabel.BackgroundColor = ConfigConstants.Home_ColorChange3;
                lastTestDayLabel.BackgroundColor = ConfigConstants.Home_ColorChange2;
                lastTestTimestampLabel.BackgroundColor = ConfigConstants.Home_ColorChange3;
            }

            welcomeLabel.FontSize = ConfigConstants.Home_WelcomeFontSize;
            callMeLabel.FontSize = ConfigConstants.Home_CallMeFontSize;
            EnterSugarButton.FontSize= ConfigConstants.Home_BloodButtonFontSize;
            lastTestLabel.FontSize = ConfigConstants.Home_LastTestLabelFontSize;
            lastTestEventLabel.FontSize = ConfigConstants.Home_LastTestEventLabelFontSize;
            // In combined mode LoadUserInfo puts the day name into lastTestEventLabel, so the
            // separate day label stays hidden. LoadUserInfo sets the same visibility again when it
            // fills the labels.
            if (ConfigConstants.Home_CombineDayAndEvent)
            {
                lastTestDayLabel.IsVisible = false;
            }
            else
            {
                lastTestDayLabel.IsVisible = true;
                lastTestDayLabel.FontSize = ConfigConstants.Home_LastTestDayLabelFontSize;
            }
            lastTestTimestampLabel.FontSize = ConfigConstants.Home_LastTestTimeLabelFontSize;
        }
        /// <summary>
        /// Runs every time home becomes visible. It refreshes user data, then makes sure exactly
        /// one live heartbeat task exists. It marks the home page as appeared last, because
        /// Heartbeat and WaitForMainPage both wait on that flag.
        /// </summary>
        protected override void OnAppearing()
        {
            const string METHODNAME = "OnAppearing";
            int LOGBITS = UserDTO.LOGBIT_HomePageEvents;
            int LOGBITS2 = UserDTO.LOGBIT_TrackHomePgSinceOnSleep;
            int LOGBITS3 = UserDTO.LOGBIT_TrackInHamburgerScreen;
            int LOGBITS4 = UserDTO.LOGBIT_TrackIsHeartbeatRunning;
            // LOGBITS to LOGBITS4 pick which debug categories each log line belongs to. LogDebugIf
            // presumably writes only when the matching bits are enabled.
            App.DB.LogDebugIf(LOGBITS, CLASS, METHODNAME, "SOOnAppearing, before base.OnAppearing even");

            base.OnAppearing();
            ((App)Application.Current).rootPage.IsGestureEnabled = true;
            LoadUserInfo();


            App.DB.LogDebugIf(LOGBITS3, CLASS, METHODNAME, "Set App.IsInHamburgerMenuScreen=false");
            // Clearing this flag satisfies one of the conditions WaitForMainPage polls for. A
            // heartbeat waiting to show a dialog can proceed once the user is back home.
            App.IsInHamburgerMenuScreen = false;

            // Restores the button whenever home reappears, independent of the reset inside
            // OnEnterSugarButtonPressed.
            EnterSugarButton.IsEnabled = true;


            // A faulted heartbeat task is logged as critical and discarded so a fresh loop can be
            // started below. The pushed-glucose whitebox check in Heartbeat deliberately throws to
            // reach this path.
            if (_threadPeriodicallyCallingHearbeat != null)
            {
                if (_threadPeriodicallyCallingHearbeat.Status == TaskStatus.Faulted)
                {
                    string s = "Heartbeat exception: ";
                    var ex = _threadPeriodicallyCallingHearbeat.Exception;
                    if (ex != null)
                    {
                        // Builds one message holding the aggregate exception's text and its
                        // inner-exception count, then one message and one stack-trace line per
                        // inner exception. For example, a fault with one inner exception produces
                        // three lines.
                        s += string.Format("ex={0}, #InnerEx={1}\n", 
                            ex.Message,
                            ex.InnerExceptions.Count);
                        for (int i=0; i< ex.InnerExceptions.Count; i++)
                        {
                            s += string.Format("InnerEx{0}msg={1}\n", i, ex.InnerExceptions[i].Message);
                            s += string.Format("InnerEx{0}st={1}\n", i, ex.InnerExceptions[i].StackTrace);
                        }
                    }
                    App.DB.Log(CLASS, "OnAppearing", Severity.Critical, s);

                    App.DB.LogDebugIf(LOGBITS4, CLASS, METHODNAME, "Set App.IsHeartbeatRunning=false");
                    // The dead loop may have died while holding the flag. Clearing it stops the
                    // new loop's first Heartbeat from exiting as "in HB".
                    App.IsHeartbeatRunning = false;
                    _runningHBInterval = -1234;
                    _runningHBCount = -1234;
                    _threadPeriodicallyCallingHearbeat = null;
                }
            }
            // A loop that finished or was cancelled is not expected. It is logged as an error and
            // dropped, so the null check below starts a new one.
            if (_threadPeriodicallyCallingHearbeat != null)
            {
                if (_threadPeriodicallyCallingHearbeat.Status == TaskStatus.RanToCompletion ||
                    _threadPeriodicallyCallingHearbeat.Status == TaskStatus.Canceled)
                {
                    // Turns the status into a readable label for the log. Only the two statuses
                    // tested above can reach this point.
                    string status = (_threadPeriodicallyCallingHearbeat.Status == TaskStatus.RanToCompletion) ? "5=RanToCompletion" : "6=Canceled";
                    App.DB.LogError(CLASS, METHODNAME, "Somehow the _threadPeriodicallyCallingHearbeat had unexpected status: " + status);
                    _threadPeriodicallyCallingHearbeat = null;
                }
            }
            // Starts the loop with four (frequency, length) pairs taken from Constants, and passes
            // Heartbeat as the callback that TaskManager invokes with an interval index and count.
            // The returned task is kept so later OnAppearing calls can check its health.
            if (_threadPeriodicallyCallingHearbeat== null)
            {
                _threadPeriodicallyCallingHearbeat = TaskManager.HeartbeatVariable
                    (new List<KeyValuePair<TimeSpan, TimeSpan>>() {
                         new KeyValuePair<TimeSpan, TimeSpan>(Constants.Interval1Frequency, Constants.Interval1Length),
                         new KeyValuePair<TimeSpan, TimeSpan>(Constants.Interval2Frequency, Constants.Interval2Length),
                         new KeyValuePair<TimeSpan, TimeSpan>(Constants.Interval3Frequency, Constants.Interval3Length),
                         new KeyValuePair<TimeSpan, TimeSpan>(Constants.Interval4Frequency,Constants.Interval4Length) 
                   }, Heartbeat);
            }
            else
            {
                // A healthy loop already exists, so it is reset instead of duplicated.
                TaskManager.ResetHeartbeat();
            }

            App.DB.LogDebugIf(LOGBITS | LOGBITS2, CLASS, METHODNAME, "EOOnAppearing, HomePageOnAppearingDoneSinceLastOnSleep = true");
            // Set last, after the labels and heartbeat are in place. Until this is true, Heartbeat
            // returns "~fg" and WaitForMainPage keeps polling.
            App.HomePageOnAppearingDoneSinceLastOnSleep = true;

            // Reaching home means any glucose-entry flow has ended, so the flag that blocks
            // WaitForMainPage is cleared.
            App.IsInE1234 = false;
        }


        /// <summary>
        /// Only logs the current page stack before the base handler runs. No heartbeat state is
        /// touched when home is hidden.
        /// </summary>
        protected override void OnDisappearing()
        {
            const string METHODNAME = "OnDisappearing";
            int LOGBITS = UserDTO.LOGBIT_HomePageEvents;
            string s = "Current stack: " + ((App) App.Current).GetNamesOfCurrentStackOfPages();
            DBG_HEARTBEAT(s);
            App.DB.LogDebugIf(LOGBITS, CLASS, METHODNAME, s );
            base.OnDisappearing();
        }

        /// <summary>
        /// Returning true consumes the Android hardware back press. Home is never popped, and back
        /// cannot leave the app from this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            const string METHODNAME = "OnBackButtonPressed(device back)";
            int LOGBITS = UserDTO.LOGBIT_HomePageEvents;
            string s = "BLOCKING hard button exit of app, Current stack: " + ((App)App.Current).GetNamesOfCurrentStackOfPages();
            DBG_HEARTBEAT(s);
            App.DB.LogDebugIf(LOGBITS, CLASS, METHODNAME, s );
            //code to execute when android hardware button is pressed
            return true;  //is handled - do not go further with the behavior
        }
        /// <summary>
        /// Loads the user's demographic info to the home page
        /// </summary>
        private void LoadUserInfo()
        {
            // Reads the stored demographic record. With none stored, the method returns before
            // touching labels and before the push-token check at the end.
            user = App.Database.GetUserDemographic();
            if (user == null)
                return;
            // Uses the preferred name, or the first name when CallMeThis is null or empty.
            callMeLabel.Text = (!String.IsNullOrEmpty(user.CallMeThis)) ? user.CallMeThis : user.FirstName;
            // When the shown name starts with "HBD# ", welcomeLabel is handed to
            // App.ShowHeartbeatCountLabel. Any other name clears that reference.
            if (callMeLabel.Text.StartsWith("HBD# "))
            {
                App.ShowHeartbeatCountLabel = welcomeLabel;
            }
            else
            {
                App.ShowHeartbeatCountLabel = null;
            }
            //setting the patients most recent test data
            PHE recent = App.Database.GetMostRecentPHE();
            // Labels are updated only when at least one PHE exists. Otherwise they keep their XAML
            // text.
            if (recent != null)
            {
                DateTime ts = recent.Timestamp;
                // Combined mode writes, for example, "Breakfast, Monday" into one label, using the
                // event name and the DayOfWeek of the stored timestamp.
                if (ConfigConstants.Home_CombineDayAndEvent)
                {
                    lastTestEventLabel.Text = String.Format("{0}, {1}", recent.EventName, ts.DayOfWeek);
                    lastTestDayLabel.IsVisible = false;
                }
                else
                {
                    lastTestEventLabel.Text = recent.EventName;
                    lastTestDayLabel.Text = ts.DayOfWeek.ToString();
                    lastTestDayLabel.IsVisible = true;
                }
                // Format string comes from config, so the timestamp layout is changed there and
                // not here.
                lastTestTimestampLabel.Text = ts.ToString(ConfigConstants.Home_LastTestTimestampTemplateText);
            }
            // Runs on every appearance, after the early return for a missing user record.
            PushNotificationManager.UpdatePushTokenIfNeeded();  //should be a tiny check or no-op
        }

        private void DBG_HEARTBEAT(string stepName)
        {
        }

        /// <summary>
        /// One heartbeat step, called by the TaskManager loop with its interval index and count. It
        /// returns a short status string. Guards run first (test harness, already running, home not
        /// appeared, app in background). It then claims IsHeartbeatRunning, pings the server and
        /// handles the reply in priority order. Version prompts, test scenarios and license
        /// problems end the run early. A pushed prescription or pushed glucose hands control to
        /// another page. The end of the run clears IsHeartbeatRunning on most paths; the
        /// update-required, license and fingerprint paths leave it set so later runs exit as "in
        /// HB".
        /// </summary>
        private async Task<string> Heartbeat(int IntervalIndexCurrentlyIn, int CountAtInterval)
        {
            // Identifies this run in logs. For example, interval 2 and count 5 give "2-5".
            string HBNum = string.Format("{0}-{1}", IntervalIndexCurrentlyIn, CountAtInterval);
            const string METHODNAME = "Heartbeat ";
            string logging = METHODNAME + HBNum;
            string hbRetVal = "";
            App.DB.LogDebugIf(UserDTO.LOGBIT_HB_Start_n_Result, CLASS, logging, "START " + HBNum);
            int LOGBITS = UserDTO.LOGBIT_HB_PrePing_n_Wrapup;
            // Guard order matters: none of these early exits has claimed IsHeartbeatRunning yet,
            // so none of them needs to release it.
            if (App.TestHarnessIsRunning)
            {
                hbRetVal = "Exit b/c in test harness, ret='in TH'";
                DBG_HEARTBEAT(hbRetVal);
                App.DB.LogDebugIf(LOGBITS, CLASS, logging, hbRetVal);
                return "in TH";
            }
            // Another run still holds the flag, for example one waiting in WaitForMainPage. This
            // run exits and reports which interval and count owns the flag.
            if (App.IsHeartbeatRunning)
            {
                hbRetVal = string.Format("Exit b/c in HB #{0}-{1}, ret='in HB'", _runningHBInterval, _runningHBCount);
                DBG_HEARTBEAT(hbRetVal);
                App.DB.LogDebugIf(LOGBITS | UserDTO.LOGBIT_TrackIsHeartbeatRunning, CLASS, logging, hbRetVal);
                return string.Format("in HB {0}-{1}", _runningHBInterval, _runningHBCount);
            }
            // Cleared on the background path below and set again by OnAppearing. While it is
            // false, every run ends here without pinging.
            if (!App.HomePageOnAppearingDoneSinceLastOnSleep)
            {
                hbRetVal = "Exit b/c HomePage not OnAppearing() since last OnSleep, ret='in ~fg'";
                DBG_HEARTBEAT(hbRetVal);
                App.DB.LogDebugIf(LOGBITS, CLASS, logging, hbRetVal);
                return "~fg";
            }

            //--------------------------------------------------- If the app is in the background no reason
            //to do anything else.  Also, no other way to express this in .NET Standard... just to keep iOS from
            // doing a lot of startup etc. 
            try
            {
                bool modalIsInBackgound = false;
                // IMPORTANT!  On Android - once we get such a message saying we're in bg, it sets
                // the HaveLoggediOSBackgroundError which is a horribly named flag to say we're in
                // the background - which eventually keeps further heartbeats from starting etc.
                // So for android - that is all we want, thus don't call DependencyService again
                // just to keep from flooding the log with the message "ConfigUpdateBroadcastReceiver.IsAppInBackground()"
                // Second note - by not doing this, eventually the heartbeat task will stop on Android.
                if (!App.HaveLoggediOSBackgroundErrorYet)
                {
                    modalIsInBackgound = DependencyService.Get<IAppForegroundBackgroundState>().IsAppInBackground();
                }
                if (modalIsInBackgound)
                {
                    hbRetVal = "Exit b/c dep svc says NOT in fg, ret='~fg2'";
                    DBG_HEARTBEAT(hbRetVal);
                    App.DB.LogInfoIf(LOGBITS, CLASS, logging, hbRetVal);
                    App.DB.LogDebugIf(UserDTO.LOGBIT_TrackHomePgSinceOnSleep, CLASS, logging, "HomePageOnAppearingDoneSinceLastOnSleep = false");
                    App.HomePageOnAppearingDoneSinceLastOnSleep = false; // so next timer won't try to continue...
                    return "~fg2";
                }
            } catch (Exception ex)
            {
                // The dependency service could not answer. The run logs the error and continues as
                // if in the foreground, and the flag set below skips the check on later runs.
                hbRetVal = string.Format("Error trying to use the dependency service to check background thread, ex={0}, {1}", ex, ex.Message);
                DBG_HEARTBEAT(hbRetVal);
                App.DB.LogError(CLASS, logging, hbRetVal);
                App.HaveLoggediOSBackgroundErrorYet = true; // so we can at least RUN on simulator
            }

            // Claims the single-run lock before any await. Every later exit must either clear it
            // or deliberately leave it set to freeze further runs.
            App.IsHeartbeatRunning = true;
            _runningHBInterval = IntervalIndexCurrentlyIn;
            _runningHBCount = CountAtInterval;
            App.DB.LogDebugIf(UserDTO.LOGBIT_TrackIsHeartbeatRunning, CLASS, logging, "Set App.IsHeartbeatRunning=true, Wait then ping");


            hbRetVal = "Heartbeat starting...calling WaitForMainPage **************************************************IntervalIn-Count=" + HBNum;
            DBG_HEARTBEAT(hbRetVal);
            App.DB.LogDebugIf(LOGBITS, CLASS, logging, hbRetVal);
            // Waits until the user is idle on the home screen. That can take a long time, and the
            // lock stays held meanwhile.
            await WaitForMainPage(" HB " + HBNum + ", pre-ping");


            //--------------------------------------------------- check for TellServerAboutUpgrade and try to tell SAAS
            string upgradefp = App.TellServerAboutUpgrade;
            // A pending upgrade notice is posted with the license key and confirmation code.
            if (upgradefp != null && upgradefp != "")
            {
                var app = DependencyService.Get<IAppVersion>();
                // Extra data is the stored notice followed by the platform name, a comma and the
                // host phone environment text.
                string extraData = upgradefp + Xamarin.Forms.Device.RuntimePlatform + ", " + app.HostPhoneEnvironment;
                long appFP = App.AppFingerprint;
                var attempt = await BackendHelper.AttemptPostInstallationAsync(new InstallDTO()
                {
                    InstallationKey = App.LicenseKey,
                    ConfirmationCode = App.ConfirmationCode
                }, appFP, extraData);
                // The notice is cleared only on success. After a failed post it stays set and is
                // retried on the next run.
                if (attempt.Success)
                {
                    App.TellServerAboutUpgrade = "";
                }
            }

            //--------------------------------------------------- attempt HeartbeatAsync
            string pingInfo = "";
            string extraDebugInfo = "";
            HeartbeatDTO heartbeat = null;

            // A pending titration-switch outcome (1, 2 or -1, set further below) is sent as a
            // string on this ping. A value of 0 is sent as an empty string.
            int switchResult = App.SwitchTitrateLocationResult;
            if (extraDebugInfo != "")
            {
                hbRetVal = "Skip HB " + HBNum + " ping " + extraDebugInfo;
                DBG_HEARTBEAT(hbRetVal);
                App.DB.LogDebugIf(LOGBITS, CLASS, logging, hbRetVal);
                heartbeat = null;
            }
            else
            {
                hbRetVal = "Do HB " + HBNum + " ping" + pingInfo;
                DBG_HEARTBEAT(hbRetVal);
                App.DB.LogDebugIf(LOGBITS, CLASS, logging, hbRetVal);

                // The interval index and count are forwarded so the server can see which step of
                // the schedule this ping belongs to.
                var response = await BackendHelper.AttemptGetHeartbeatInfoAsync(LanvilorID, IntervalIndexCurrentlyIn, CountAtInterval, switchResult == 0 ? "" : string.Format("{0}", switchResult));

                if (response.Success)//A "Success" means a http success, the IsSuccessStatusCode property is true if the caller got 200,201,204
                {

                    heartbeat = response.Result;
                    // Any HTTP success updates the last-sync time, even when the body parsed to a
                    // null DTO.
                    App.LastSyncWithServerUTC = DateTime.UtcNow;
                    if (heartbeat == null)
                        hbRetVal = "HB response.Success, but heartbeatDTO is null!!";
                    else
                    {
                        hbRetVal = "HB resp.Succ ";
                        // Builds a one-line summary listing each optional part of the reply, for
                        // the log written just after.
                        if (heartbeat.runScenarioDTO != null) hbRetVal += string.Format("(runScenarioDTO with 1up={0})", heartbeat.runScenarioDTO.RunScenario1up);
                        if (heartbeat.userDTO != null && !heartbeat.userDTO.IsLicenseActive) hbRetVal += "(license deactivated)";
                        if (heartbeat.pushPrescriptionDTO != null) hbRetVal += string.Format("(pushed IDF1up={0})", heartbeat.pushPrescriptionDTO.PushPrescription1up);
                        if (heartbeat.pushGlucoseDTO != null) hbRetVal += string.Format("(pushed BG1up={0})", heartbeat.pushGlucoseDTO.PushGlucose1up);
                        if (heartbeat.userDTO != null && heartbeat.userDTO.SendRequestDebugDumpOfDB) hbRetVal += "(DbgDump " + UserDTO.FormatBits(heartbeat.userDTO.RequestDebugDumpSubsetOnly) + ")";
                    }
                    DBG_HEARTBEAT(hbRetVal);
                    App.DB.LogDebugIf(UserDTO.LOGBIT_HB_Start_n_Result, CLASS, logging, hbRetVal);
                    // Successes and failures are counted per interval index, in the two calls on
                    // either branch.
                    App.Database.IncrementSuccessfulHeartbeat(IntervalIndexCurrentlyIn);
                    // The switch outcome has now reached the server, so it is cleared and not
                    // repeated on later pings.
                    if (switchResult != 0)
                    {
                        App.SwitchTitrateLocationResult = 0;
                    }
                    // Only the run with interval 0 and count 0 flushes pending PHEs, IDFs and the
                    // debug DB to the server.
                    if (_runningHBInterval == 0 && _runningHBCount == 0)
                    {   //only do this once at app startup...
                        HeartbeatHelper.TryToSendWaitingPHEsAndIDFsAndDebugDBToServer();
                    }
                }
                else
                {
                    // Offline or an HTTP error: heartbeat stays null, so every reply-driven block
                    // below is skipped and the run ends with "done".
                    heartbeat = null;
                    hbRetVal = "HB resp!=Succ (prob offline)";
                    DBG_HEARTBEAT(hbRetVal);
                    App.DB.LogDebugIf(UserDTO.LOGBIT_HB_Start_n_Result, CLASS, logging, hbRetVal);
                    App.Database.IncrementFailedHeartbeat(IntervalIndexCurrentlyIn);
                }


            }
            // A missing reply gives 0 for both values, which skips the whole version check.
            int minSupported = heartbeat?.MinSupportedBuildNum ?? 0;
            int preferred = heartbeat?.PreferredBuildNum ?? 0;
            if (minSupported > 0 || preferred > 0)
            {
                var app = DependencyService.Get<IAppVersion>();
                string versionOfRunningApp = app?.Version ?? "";
                int buildOfRunningApp = app?.Build ?? 0;
                // A build number of 0 (unknown) disables both checks. Example: running build 120
                // with a minimum of 125 forces the must-update dialog.
                if (minSupported > 0 && buildOfRunningApp > 0 && minSupported > buildOfRunningApp)
                {
                    string hbMessage = string.Format(ConfigConstants.All_MustUpdateDNavApp, versionOfRunningApp, buildOfRunningApp, heartbeat.MinSupportedVersionString, heartbeat.MinSupportedBuildNum);
                    DialogPage dialog = new DialogPage()
                    {
                        IsLogoVisible = true,
                        Title = ConfigConstants.All_UpdateDNavTitle,
                        MessagesDelimByPipe = hbMessage,
                        StayOnThisDialogPageTillRestart = true
                    };
                    // The dialog is wrapped in a navigation page without a back button, and the
                    // app's main page is replaced with it, so the user cannot return to home.
                    NavigationPage navPageForYouMustUpdate = ((App)Application.Current).CreateNavPageForNavigationWithNoBackButton(dialog);
                    // MainPage is assigned on the UI thread because Heartbeat runs from a
                    // background task.
                    Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() => {
                        ((App)Application.Current).MainPage = navPageForYouMustUpdate;
                    });
                    hbRetVal = "HB 0a. Back from showing 'app needs update' so exiting heartbeat LEAVING IsHeartBeatRunning=TRUE to prevent anything else from happening, ret='~lic'";
                    DBG_HEARTBEAT(hbRetVal);
                    App.DB.LogWarnIf(UserDTO.LOGBIT_HB_Steps12 | UserDTO.LOGBIT_TrackIsHeartbeatRunning, CLASS, logging, hbRetVal);
                    HeartbeatHelper.TryToImmediatelyDumpDBbcStartupFailing(false);  //async
                    // Left set, so every later Heartbeat exits as "in HB" while the must-update
                    // page is shown.
                    App.IsHeartbeatRunning = true;
                    return "~0b";
                }
                else if (!App.HaveNotedALaterBuildExistsSinceStartup && preferred > 0 && buildOfRunningApp > 0 && preferred > buildOfRunningApp)
                {
                    // Recommend-only case. Example: build 120 with a preferred build of 130 and no
                    // higher minimum. This happens at most once per app start because of the flag
                    // set below.
                    var hbMessage = string.Format(ConfigConstants.All_RecommendUpdatingDNavApp, versionOfRunningApp, buildOfRunningApp, heartbeat.PreferredVersionString, heartbeat.PreferredBuildNum); ;
                    DialogPage dialog = new DialogPage()
                    {
                        IsLogoVisible = true,
                        Title = ConfigConstants.All_UpdateDNavTitle,
                        MessagesDelimByPipe = hbMessage,
                        StayOnThisDialogPageTillRestart = true,

                        HasBackButton = true,
                        ReturnToHomePageWhenBackPressed = true
                    };
                    // Unlike the must-update page, this dialog has a back button that returns to
                    // the home page.
                    NavigationPage navPageForYouShouldUpdate = ((App)Application.Current).CreateNavPageForNavigationWithNoBackButton(dialog);
                    Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() => {
                        ((App)Application.Current).MainPage = navPageForYouShouldUpdate;
                    });
                    App.HaveNotedALaterBuildExistsSinceStartup = true;  // so heartbeat doesn't keep reminding the user...
                    hbRetVal = "HB 0b. Back from showing 'app recommends update' so exiting heartbeat LEAVING IsHeartBeatRunning=TRUE to prevent anything else from happening, ret='~lic'";
                    DBG_HEARTBEAT(hbRetVal);
                    App.DB.LogWarnIf(UserDTO.LOGBIT_HB_Steps12 | UserDTO.LOGBIT_TrackIsHeartbeatRunning, CLASS, logging, hbRetVal);
                    HeartbeatHelper.TryToImmediatelyDumpDBbcStartupFailing(false);  //async
                    // Released here, so heartbeats keep running after the user dismisses the
                    // recommendation.
                    App.IsHeartbeatRunning = false;
                    return "~0b";
                }
            }

            //--------------------------------------------------- If the user wants to trigger a test scenario,
            if (heartbeat != null && heartbeat.runScenarioDTO != null)
            { //we'll jump in here...1up is the scenario
                hbRetVal = "HB 1. Starting test harness";
                DBG_HEARTBEAT(hbRetVal);
                App.DB.LogDebug(CLASS, logging, hbRetVal);
                // Runs the server-requested scenario after waiting for the home screen.
                // TestHarnessIsRunning then makes later heartbeats exit as "in TH".
                await OnGetDemoRunScenariosByUser_RunTheTests(heartbeat.runScenarioDTO);
                hbRetVal = "Starting test harness - returned.  Setting IsHeartbeatRunning=false (but TH is running), ret='did TH'";
                DBG_HEARTBEAT(hbRetVal);
                App.DB.LogDebug(CLASS, logging, hbRetVal);
                App.DB.LogDebugIf(UserDTO.LOGBIT_TrackIsHeartbeatRunning, CLASS, logging, "HB.1 Set App.IsHeartbeatRunning=false");
                // Cleared because the harness, not this run, now drives the app.
                App.IsHeartbeatRunning = false;
                return "did TH";
            }

            //--------------------------------------------------- the next checks depend on us actually connecting to the server;
            UserDTO userDTO = null;
            // userDTO stays null when offline. The blocks below then fall through, and the run
            // ends with "done".
            if (heartbeat != null)
            {
                userDTO = heartbeat.userDTO;
            }
            // A successful reply without a user section ends the run with an error and releases
            // the lock.
            if (heartbeat != null && userDTO == null)
            {
                hbRetVal = "HB 2. userDTO came back null, so exiting heartbeat with no action (this is a goofy state!!), IsHeartBeatRunning=false, ret='~userDTO'";
                DBG_HEARTBEAT(hbRetVal);
                App.DB.LogError(CLASS, logging, hbRetVal);
                App.DB.LogDebugIf(UserDTO.LOGBIT_TrackIsHeartbeatRunning, CLASS, logging, "HB.2 Set App.IsHeartbeatRunning=false");
                App.IsHeartbeatRunning = false;
                return "~userDTO"; //note heartbeat.Success but userDTO==null should NOT ever happen...
            }
            else if (userDTO != null)
            {
                //--------------------------------------------------- if the user switches between InCloud vs InPhone titration locations
                //NOTE UserDemographic finds existing rec in db, or else makes a new blank one that WILL then be filled in...
                var user = App.Database.GetUserDemographic(); //load it from db so we're mutating the db record...
                // Compares the stored titration location with the server's AlgorithmRunLocation,
                // where 1 means phone and 2 means cloud. The chosen outcome is sent on the next
                // ping through SwitchTitrateLocationResult.
                if (user.TitrationLocation == TitrationLocation.InCloud &&
                        userDTO.AlgorithmRunLocation == 1)      //on phone
                {
                    App.DB.LogInfo(CLASS, logging, "HB 2a. server says switch from InCloud to OnPhone titration");
                    App.SwitchTitrateLocationResult = 1;    //pass up next time
                }
                else if (user.TitrationLocation == TitrationLocation.OnPhone &&
                        userDTO.AlgorithmRunLocation == 2)      //in cloud
                {
                    App.DB.LogInfo(CLASS, logging, "HB 2b. Server says switch from OnPhone to InCloud titration");
                    // Moving to cloud titration first uploads local IDFs and PHEs. The switch is
                    // reported as 2 only if that upload succeeds.
                    if (await SendCurrentIDFnPHElistsToSaaS(userDTO))
                    {
                        App.SwitchTitrateLocationResult = 2;   //pass up next time
                    }
                    else
                    {
                        App.DB.LogCritical(CLASS, logging, "Attempted switch failed...resetting to In Phone");
                        // On a failed upload the DTO is rewritten to 1 (phone) before
                        // UpdateIfNeeded receives it, and -1 is reported on the next ping.
                        userDTO.AlgorithmRunLocation = 1;
                        App.SwitchTitrateLocationResult = -1;
                    }
                }
                // Applies the server's user data to the record just loaded from the database,
                // after any AlgorithmRunLocation rewrite above.
                user.UpdateIfNeeded(userDTO);

                //--------------------------------------------------- if the user's license has expired, show a page so it is obvious which action they need to take
                if (!userDTO.IsLicenseActive)
                {
                    // An inactive license replaces the app with a dialog that stays until restart,
                    // once the user is idle on home.
                    hbRetVal = "HB 2c. User license is inactive, so waiting for main page (now " + ((App)Application.Current).GetNamesOfCurrentStackOfPages() + ") and then will transition to message in DP..." + HBNum;
                    DBG_HEARTBEAT(hbRetVal);
                    App.DB.LogWarnIf(UserDTO.LOGBIT_HB_Steps12, CLASS, logging, hbRetVal);
                    await WaitForMainPage(" HB " + HBNum + ", pre install");
                    hbRetVal = "HB 2c. On main page, so showing message and exiting heartbeat";
                    DBG_HEARTBEAT(hbRetVal);
                    App.DB.LogWarnIf(UserDTO.LOGBIT_HB_Steps12, CLASS, logging, hbRetVal);
                    DialogPage dialogpage = new DialogPage()
                    {
                        IsLogoVisible = true,
                        Title = ConfigConstants.Install_LicenseIssue,
                        MessagesDelimByPipe = ConfigConstants.Install_LicenseIsDisabled,
                        StayOnThisDialogPageTillRestart = true
                    };
                    NavigationPage navPageForLicenseIsDisabledDialog = ((App)Application.Current).CreateNavPageForNavigationWithNoBackButton(dialogpage);
                    Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() => {
                        ((App)Application.Current).MainPage = navPageForLicenseIsDisabledDialog;
                    });
                    hbRetVal = "HB 2c. Back from showing 'license is disabled' so exiting heartbeat LEAVING IsHeartBeatRunning=TRUE to prevent anything else from happening, ret='~lic'";
                    DBG_HEARTBEAT(hbRetVal);
                    App.DB.LogWarnIf(UserDTO.LOGBIT_HB_Steps12 | UserDTO.LOGBIT_TrackIsHeartbeatRunning, CLASS, logging, hbRetVal);
                    // Sends pending local data before the run exits.
                    HeartbeatHelper.TryToSendWaitingPHEsAndIDFsAndDebugDBToServer();
                    // Left set, so no further heartbeat acts while the license dialog is shown.
                    App.IsHeartbeatRunning = true;
                    return "~lic";
                }

                //--------------------------------------------------- if the user had switched to a different phone app at a later time (such that the current phone's data is then out-of-date), show a special page telling the user that...
                long? fingerprintFromServer = userDTO.AppFingerprint;
                // A newer fingerprint on the server means the license was later installed on
                // another device. Example: server 500 and this app 400 leads to the dialog; a null
                // server value never does.
                long fingerprintOfRunningApp = App.AppFingerprint;
                if (fingerprintFromServer.GetValueOrDefault() > fingerprintOfRunningApp && fingerprintFromServer != null)
                {
                    hbRetVal = "HB 2d. User license installed on another phone later, so waiting for main page (now " + ((App)Application.Current).GetNamesOfCurrentStackOfPages() + ") and then will transition to message in DP..." + HBNum;
                    DBG_HEARTBEAT(hbRetVal);
                    App.DB.LogWarnIf(UserDTO.LOGBIT_HB_Steps12, CLASS, logging, hbRetVal);
                    await WaitForMainPage(" HB " + HBNum + ", pre install2");
                    hbRetVal = "HB 2d. On main page, so showing message and exiting heartbeat";
                    DBG_HEARTBEAT(hbRetVal);
                    App.DB.LogWarnIf(UserDTO.LOGBIT_HB_Steps12, CLASS, logging, hbRetVal);
                    fingerprintFromServer = userDTO.AppFingerprint; //I previously made it nullable so it MUST have value here
                    // Stores the other device's fingerprint for other code to read once the dialog
                    // is showing.
                    App.AppFingerprintOfLaterInstalledDevice = fingerprintFromServer.Value;
                    DialogPage dialogpage = new DialogPage()
                    {
                        IsLogoVisible = true,
                        Title = ConfigConstants.Install_LicenseIssue,
                        MessagesDelimByPipe = ConfigConstants.Install_LicenseOnAnotherDevice,
                        StayOnThisDialogPageTillRestart = true,

                        HasNextButton = true,
                        WipeLicenseKeyWhenNextPressed = true,
                    };
                    // This dialog's Next button is configured to wipe the license key, through
                    // WipeLicenseKeyWhenNextPressed.
                    NavigationPage navPageForLicenseIssueWithNext = ((App)Application.Current).CreateNavPageForNavigationWithNoBackButton(dialogpage);
                    Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() => {
                        ((App)Application.Current).MainPage = navPageForLicenseIssueWithNext;
                    });
                    hbRetVal = "HB 2d. Back from TransitionToInstall() so exiting heartbeat LEAVING IsHeartBeatRunning=TRUE, to prevent anything else from happening, ret='bad FP'";
                    DBG_HEARTBEAT(hbRetVal);
                    App.DB.LogWarnIf(UserDTO.LOGBIT_HB_Steps12 | UserDTO.LOGBIT_TrackIsHeartbeatRunning, CLASS, logging, hbRetVal);
                    HeartbeatHelper.TryToImmediatelyDumpDBbcStartupFailing(false);  //async
                    // Left set, so heartbeats stop acting while this page is up.
                    App.IsHeartbeatRunning = true;
                    return "bad FP";
                }
            }

            //--------------------------------------------------- If prescription changes have been made, push ze button
            if (heartbeat != null && heartbeat.pushPrescriptionDTO != null)
            {
                hbRetVal = string.Format("HB 4. Recvd ext IDF 1up={0}", heartbeat.pushPrescriptionDTO.PushPrescription1up);
                DBG_HEARTBEAT(hbRetVal);
                App.DB.LogInfoIf(UserDTO.LOGBIT_ProcessPushedIDF, CLASS, logging, hbRetVal);

                // Each non-null drug list is added to the database, general drugs before basal,
                // bolus and pre-mixed entries, which carry a Drug1up of their own. All four steps
                // run before the confirmation page is built.
                IEnumerable<Drug> IdfDrugs = heartbeat.pushPrescriptionDTO.drugs;
                if (IdfDrugs != null)
                {
                    foreach (Drug drug in IdfDrugs)
                    {
                        App.Database.EnsureDrugInDB(drug.Drug1up, drug.Name);
                    }
                }
                IEnumerable<BasalDrug> IdfBasalDrugs = heartbeat.pushPrescriptionDTO.basalDrugs;
                if (IdfBasalDrugs != null)
                {
                    foreach (BasalDrug drug in IdfBasalDrugs)
                    {
                        App.Database.EnsureBasalDrugInDB(drug.BasalDrug1up, drug.Drug1up);
                    }
                }
                IEnumerable<BolusDrug> IdfBolusDrugs = heartbeat.pushPrescriptionDTO.bolusDrugs;
                if (IdfBolusDrugs != null)
                {
                    foreach (BolusDrug drug in IdfBolusDrugs)
                    {
                        App.Database.EnsureBolusDrugInDB(drug.BolusDrug1up, drug.Drug1up);
                    }
                }
                IEnumerable<PreMixedDrug> IdfPreMixedDrugs = heartbeat.pushPrescriptionDTO.preMixedDrugs;
                if (IdfPreMixedDrugs != null)
                {
                    foreach (PreMixedDrug drug in IdfPreMixedDrugs)
                    {
                        App.Database.EnsurePreMixedDrugInDB(drug.PreMixedDrug1up, drug.Drug1up);
                    }
                }

                // Shows the pushed prescription for confirmation. This path returns without
                // clearing IsHeartbeatRunning.
                await AttemptGetUserNewPrescriptionAsync_ShowNewOne(heartbeat.pushPrescriptionDTO);
                hbRetVal = string.Format("Exiting HB but new IDF={0} is shown & it turns off App.IsHeartbeatRunning, ret='got IDF'", heartbeat.pushPrescriptionDTO);
                DBG_HEARTBEAT(hbRetVal);
                App.DB.LogDebugIf(UserDTO.LOGBIT_ProcessPushedIDF, CLASS, logging, hbRetVal);
                return "got IDF";
            }

            // Becomes true only when a pushed reading actually opens the glucose-entry page. It
            // decides below whether the lock is released.
            bool doingShowBGReading = false;
            if (heartbeat != null && heartbeat.pushGlucoseDTO != null)
            {

                //WHITEBOX TEST FOR OnAppearing() checking for heartbeat exception and thus kicking off again...
                if (heartbeat.pushGlucoseDTO.GlucoseDateUTC.HasValue && heartbeat.pushGlucoseDTO.GlucoseDateUTC.Value.Hour == 1)
                {
                    // Whitebox hook: a pushed reading dated 01:02:03 UTC with a value of -123
                    // throws, faulting the task so OnAppearing's restart path can be exercised.
                    if (heartbeat.pushGlucoseDTO.GlucoseDateUTC.Value.Minute == 2)
                    {
                        if (heartbeat.pushGlucoseDTO.GlucoseDateUTC.Value.Second == 3)
                        {
                            if (heartbeat.pushGlucoseDTO.GlucoseMgPerDl == -123)
                            {
                                var shit = "HB 5test. Whitebox testing the restart of the heartbeat thread, killing " + HBNum;
                                App.DB.LogError(CLASS, logging, shit);
                                throw new ArgumentOutOfRangeException(hbRetVal);
                            }
                        }
                    }
                }


                App.IsInE1234 = true; //NOTE BUT it is only truly in here if the showBGReading general method says so.
                hbRetVal = string.Format("HB 5. Recvd pushed BG {0}, BG={1}, setting IsIn1234=true", heartbeat.pushGlucoseDTO.PushGlucose1up, heartbeat.pushGlucoseDTO.GlucoseMgPerDl);
                DBG_HEARTBEAT(hbRetVal);
                App.DB.LogDebugIf(UserDTO.LOGBIT_ProcessPushedBG | UserDTO.LOGBIT_TrackingIsIn1234, CLASS, logging, hbRetVal);

                // Counts this as an automatic glucose entry before knowing whether the reading
                // will be shown or rejected.
                App.Database.AddBGEntryStyle(AppUseDetails.BGEntryStyle.AUTO_E1);

                // Returns true only when the glucose-entry page was opened. Already-seen, stale or
                // undated readings return false.
                doingShowBGReading = await AttemptGetUserNewGlucoseAsync_ShowBGReading(heartbeat.pushGlucoseDTO);
                if (!doingShowBGReading)   //it wasn't actually pushed b/c they'd already seen it; or it was already being pushed by someone else (other device) meanwhile
                {
                    hbRetVal = string.Format("HB 5ret. Set IsIn1234=false, HB had pushed BG that must have been rejected {0}", heartbeat.pushGlucoseDTO.PushGlucose1up);
                    DBG_HEARTBEAT(hbRetVal);
                    App.DB.LogDebugIf(UserDTO.LOGBIT_ProcessPushedBG | UserDTO.LOGBIT_TrackingIsIn1234, CLASS, logging, hbRetVal);
                    App.IsInE1234 = false;
                }
                else
                {
                    hbRetVal = string.Format("HB 5ret. pushed BG {0} - back with doingShowBGReading={1}", heartbeat.pushGlucoseDTO.PushGlucose1up, doingShowBGReading);
                    DBG_HEARTBEAT(hbRetVal);
                    App.DB.LogDebugIf(UserDTO.LOGBIT_ProcessPushedBG, CLASS, logging, hbRetVal);
                }
            }

            //--------------------------------------------------- If the cloud user requests that their state be sent up to the cloud, do this to help tech support / design testing...

            int logWhat = UserDTO.LOGBIT_HB_DumpDB;
            // Server-requested database dump. It runs independently of the prescription and
            // glucose handling above.
            if (userDTO != null && userDTO.SendRequestDebugDumpOfDB)
            {
                int whatSubsetToDump = 0;
                if (userDTO.RequestDebugDumpSubsetOnly == 0)    //0 means all subsets
                {
                    // A request of 0 expands to the six subsets listed here. Any other value is
                    // used as the bitmask exactly as sent.
                    whatSubsetToDump = UserDTO.SUBSET_DEMOGRAPHIC | UserDTO.SUBSET_PUSHED_BG | UserDTO.SUBSET_PHE |
                                UserDTO.SUBSET_IDF | UserDTO.SUBSET_APP_USE_DAILY | UserDTO.SUBSET_MSG_LOG_1Fat2Crit3Err;
                    hbRetVal = "HB 6. Do DbgDump (no subset, so sending " + UserDTO.FormatBits(whatSubsetToDump) + ")";
                    DBG_HEARTBEAT(hbRetVal);
                    App.DB.LogDebugIf(logWhat, CLASS, logging, hbRetVal);
                }
                else
                {
                    whatSubsetToDump = userDTO.RequestDebugDumpSubsetOnly;
                    hbRetVal = "HB 6. Do DbgDump (" + UserDTO.FormatBits(whatSubsetToDump) + ")";
                    DBG_HEARTBEAT(hbRetVal);
                    App.DB.LogDebugIf(logWhat, CLASS, logging, hbRetVal);
                }
                // Started without awaiting, per its trailing note. The run continues at once.
                HeartbeatHelper.TryToImmediatelyDumpDBbcStartupFailing(whatSubsetToDump, true);  //async
            }


            // When the glucose page was opened, the lock is not released here.
            if (!doingShowBGReading)
            {
                // Log pruning runs only on the run with interval 2 and count 5, keeping at most
                // 30,000 log rows.
                if (2 == IntervalIndexCurrentlyIn && 5 == CountAtInterval)
                {
                    DBG_HEARTBEAT("Calling PruneLogMessagesTable");
                    int deleted = App.Database.PruneLogMessagesTable(30000);
                    DBG_HEARTBEAT(string.Format("Calling PruneLogMessagesTable returned, {0} rows deleted", deleted));
                    App.DB.LogWarn(CLASS, logging, string.Format("Pruned to max 30,000 msgs remain (deleted {0})", deleted));
                }
                hbRetVal = "HB exit, set IsHeartBeatRunning=false, ret='Done'";
                DBG_HEARTBEAT(hbRetVal);
                App.DB.LogDebugIf(UserDTO.LOGBIT_HB_PrePing_n_Wrapup | UserDTO.LOGBIT_TrackIsHeartbeatRunning, CLASS, logging, hbRetVal);
                App.IsHeartbeatRunning = false;
                return "done";
            }
            else
            {
                // The glucose-entry flow has taken over, so the run exits without changing
                // IsHeartbeatRunning.
                hbRetVal = string.Format("Heartbeat exiting, IsHeartBeatRunning={0} b/c doing pushedBG via E1 {1}, ret='got BG'", App.IsHeartbeatRunning, heartbeat.pushGlucoseDTO.PushGlucose1up);
                DBG_HEARTBEAT(hbRetVal);
                App.DB.LogDebugIf(UserDTO.LOGBIT_ProcessPushedBG | UserDTO.LOGBIT_TrackIsHeartbeatRunning, CLASS, logging, hbRetVal);
                return "got BG";
            }
        }

        
        /// <summary>
        /// Polls every 500 ms until the app is idle on home: the main page is the RootPage with
        /// empty navigation and modal stacks, no hamburger or dialog is open, no glucose entry is
        /// in progress unless ignored, and OnAppearing has run since the last sleep. There is no
        /// timeout, so a caller can wait indefinitely.
        /// </summary>
        private async Task WaitForMainPage(string callerInfo, bool ignoreIsInE1234Check = false)
        {
            while (true)
            {
                Page pageNow = ((App)Application.Current).MainPage;
                // ignoreIsInE1234Check exists for the pushed-glucose path. Heartbeat sets
                // IsInE1234 before calling it, and without the override that condition would never
                // become true.
                if (pageNow is RootPage &&
                    pageNow.Navigation.NavigationStack.Count == 0 &&
                    pageNow.Navigation.ModalStack.Count == 0 &&
                    !App.IsInHamburgerMenuScreen &&
                    !App.IsInDialogBox &&
                    (!App.IsInE1234 || ignoreIsInE1234Check) &&
                    App.HomePageOnAppearingDoneSinceLastOnSleep
                    )
                {
                    DBG_HEARTBEAT("WaitForMaingPage returning");
                    break;
                }

                await Task.Delay(500);
            }
        }





        /// <summary>
        /// Uploads local IDFs and PHEs to start cloud titration. On success it stamps one shared
        /// UTC time on every record the two queries returned. It returns whether the upload
        /// succeeded.
        /// </summary>
        private async Task<bool> SendCurrentIDFnPHElistsToSaaS(UserDTO userDTO)
        {
            //CAUSES EXTRA WORK b/c we don't check if ALGO without handshake was ever run, but META issue is that we can get stuck where ALGO wasn't run
            var markThemSyncedNowDtmUtc = DateTime.UtcNow;
            // Stays false until the first external IDF is seen. Until then, IDFs older than the
            // look-back cutoff are still included.
            bool lookForNonIDFPHEs = false;
            IFixDateTime fixdateTimeService = DependencyService.Get<IFixDateTime>();
            // Cutoff is 35 days before now, taken from the IFixDateTime service when one is
            // registered and from the system clock otherwise.
            var startLookBackIDFTimestamp = ((fixdateTimeService != null) ?
                                                    fixdateTimeService.Now :
                                                    DateTime.Now).AddDays(-35);
            //----------
            var idfDTOs = new List<IdfDTOSaaS>();
            var allIDFs = App.Database.GetAllIDFsDesc();
            foreach (IIdf idfexp in allIDFs)
            {
                // IDFs are newest first. Example: an IDF 1 day old, an external one 40 days old,
                // then one 50 days old. The first two are sent, and the flag set by the external
                // one drops the third.
                if (idfexp.Timestamp < startLookBackIDFTimestamp && lookForNonIDFPHEs)
                {
                    continue;
                }
                if (idfexp.IsExternalIdf)
                {
                    lookForNonIDFPHEs = true;
                }
                IdfDTOSaaS idf = new IdfDTOSaaS()
                {
                    BreakfastCarbRatio = (Int32)idfexp.BreakfastCarbRatio,
                    BreakfastDose = (Int32)idfexp.BreakfastDose,
                    CorrectionFactor = (Int32)idfexp.CorrectionFactor,
                    DinnerCarbRatio = (Int32)idfexp.DinnerCarbRatio,
                    DinnerDose = (Int32)idfexp.DinnerDose,
                    IsExternalIdf = idfexp.IsExternalIdf,
                    IsFullUpdate = !idfexp.IsPartialIdf,
                    IsIgnoreMe = idfexp.IsIgnoreMe,
                    LongActingDose = (Int32)idfexp.LongActingDose,
                    LongActingDrugType = (Int32)idfexp.LongActingInsulinDrugType,
                    LunchCarbRatio = (Int32)idfexp.LunchCarbRatio,
                    LunchDose = (Int32)idfexp.LunchDose,
                    PreMixedDrugType = (Int32)idfexp.PremixedInsulinDrugType,
                    Regimen = (int)idfexp.Regimen,
                    ShortActingInsulinDrugType = (Int32)idfexp.ShortActingInsulinDrugType,
                    Timestamp = idfexp.Timestamp
                };
                idfDTOs.Add(idf);
            }
            //----------
            var pheDTOs = new List<PheDTOSaaS>();
            // Passes false, and records are marked synced below only after the server accepts the
            // upload.
            var allPHEs = App.Database.GetAllPHEs(false); //we may call SaaS more than once so if set True aware we mark syncedOnPhone when got on server
            foreach (PHE phe in allPHEs)
            {
                // PHEs older than the cutoff are never sent, unlike the IDF rule above.
                if (phe.Timestamp < startLookBackIDFTimestamp)
                {
                    continue;
                }
                PheDTOSaaS dto = new PheDTOSaaS()
                {
                    Carbs = (Int32)phe.Carbs,
                    Dose = (Int32)phe.InsulinDose,
                    Glucose = phe.Glucose,
                    RecommendedDose = (Int32)phe.InsulinDoseRecommended,
                    Timestamp = phe.Timestamp,
                    IsIgnoreMe = phe.IsIgnoreMe,
                    Type = Enum.GetName(typeof(PatientHistoryEventType), phe.EventType)
                };
                pheDTOs.Add(dto);
            }
            //----------
            var saasResponse = await SAASHelper.SendSaaSPatientIDFnPHEStartState(new NewStateDTO()
            {
                LanvilorID = userDTO.LanvilorID,
                Scenario1up = -1234,   //this means do not attempt to run a scenario on server...NO actually should NEVER occur since we are in InCloud only...
                ExtraData = "-5678",   //meaningless during alg inputs
                IDFs = idfDTOs,
                PHEs = pheDTOs
            });
            // The sync stamp is written to every IDF and PHE the queries returned, including ones
            // the look-back filter left out of the upload.
            if (saasResponse.Success)
            {
                //--------------------------------------------- mark all these as synced to server
                foreach (IDF idf1 in allIDFs)
                {
                    idf1.SyncedToServerSaaSUTC = markThemSyncedNowDtmUtc;
                    App.Database.UpdateIDF(idf1);
                }
                foreach (PHE phe in allPHEs)
                {
                    phe.SyncedToServerUTC = markThemSyncedNowDtmUtc;
                    App.Database.UpdatePHE(phe);
                }
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Waits for idle home, then marks the harness as running before starting it. Any heartbeat
        /// that fires meanwhile exits as "in TH".
        /// </summary>
        private async Task OnGetDemoRunScenariosByUser_RunTheTests(RunScenarioDTO runScenarioDTO)
        {
            await WaitForMainPage("Run demo/tests");

            App.TestHarnessIsRunning = true;
            //NOTE! holy cow - had to put this in the app b/c OnAppearing for HomePage was being called after scenarios already ran.

            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                //----------------------------------------------------------------------------
                ((App)Application.Current).TestHarness = new TestHarness(runScenarioDTO.RunScenario1up, runScenarioDTO.Scenarios);
                // The harness is created and started on the UI thread because it drives pages.
                // This task completes when BeginTests does.
                await ((App)Application.Current).TestHarness.BeginTests();
            });
        }


        /// <summary>
        /// Handles the elements to happen when the button to enter new blood sugar is pressed
        /// </summary><param name="sender"></param>
        /// <param name="e"></param>
        public  void OnEnterSugarButtonPressed(object sender, EventArgs e)
        {
            // Ignores presses while a previous press is still being handled. The button is also
            // disabled until the end of the handler.
            if (!isNavigating)
            {
                isNavigating = true;
                EnterSugarButton.IsEnabled = false;
                const string METHODNAME = "OnEnterSugarButtonPressed";
                int LOGBITS1 = UserDTO.LOGBIT_ProcessManualBG;
                int LOGBITS2 = UserDTO.LOGBIT_TrackingIsIn1234;
                // Set before the page is built, so WaitForMainPage holds back heartbeat pages
                // during manual glucose entry.
                App.IsInE1234 = true;
                string s; 
                {
                    s = "Set IsIn1234=true";
                    DBG_HEARTBEAT(s);
                    App.DB.LogDebugIf(LOGBITS1 | LOGBITS2, CLASS, METHODNAME, s); //no real log rest of this step
                }
                //-------------------------------------
                if (App.Database.GetMostRecentIDF() != null)	//means that patient has entered prescription
                {


                    // The glucose-entry page can only open when at least one IDF exists. Otherwise
                    // the flag is rolled back below.
                    EnterGlucoseDateTimePage glucosePage = new EnterGlucoseDateTimePage();
                    NavigationPage navPageForE1toE4 = ((App)Application.Current).CreateNavPageForNavigationWithNoBackButton(glucosePage);
                    // See comments on this method to see why setting this BreakEarlyBecauseChangeContentOfIsInE1234_PageHasBeenPushed
                    // I am doing for E1 to E4 - because E1 is the only guy that changes IsInE1234 by switching the page out from under E2-E4.
                    glucosePage.SetMyNavigationPage(navPageForE1toE4);

                    // Records this as a manual entry, matching the automatic entry style recorded
                    // for pushed readings.
                    App.Database.AddBGEntryStyle(AppUseDetails.BGEntryStyle.MANUAL_E1);
                    App.DB.LogDebugIf(LOGBITS1, CLASS, METHODNAME, "Replacing onto: " + ((App)Application.Current).GetNamesOfCurrentStackOfPages());

                    // The page swap is queued on the UI thread, so the flags below are reset
                    // before the new page actually appears.
                    Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() => {
                        ((App)Application.Current).MainPage =  navPageForE1toE4;
                    });
                }
                else
                {
                    // Without a prescription nothing is opened, so the glucose-entry flag is
                    // cleared again.
                    s = "Set IsIn1234=false, b/c no prescription so can't show pushed BG";
                    DBG_HEARTBEAT(s);
                    App.DB.LogWarnIf(LOGBITS1 | LOGBITS2, CLASS, METHODNAME, s); //note warn - this shouldn't the user's fault
                    App.IsInE1234 = false;
                }
                // Both branches end here, so the button is usable again even though the app may be
                // switching pages.
                isNavigating = false;
                EnterSugarButton.IsEnabled = true;
            }
        }
        /// <summary>
        /// Shows a pushed prescription for confirmation once the user is idle on home. Because this
        /// wait does not ignore IsInE1234, an active glucose entry delays it.
        /// </summary>
        private async Task AttemptGetUserNewPrescriptionAsync_ShowNewOne(PushPrescriptionDTO dto)
        {
            const string METHODNAME = "AttemptGetUserNewPrescriptionAsync_ShowNewOne";
            App.DB.LogDebugIf(UserDTO.LOGBIT_ProcessPushedIDF, CLASS, METHODNAME, "Calling WaitForMainPage() then showing IDF");
            await WaitForMainPage("Show pushed IDF");
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                // The page is built from the DTO converted to an IDF, plus the confirmation code
                // the server sent.
                ConfirmPrescriptionPage prescriptionPage = new ConfirmPrescriptionPage(dto.ToIDF(), dto.ConfirmationCode);
                NavigationPage navPageForPushedIDF = ((App)Application.Current).CreateNavPageForNavigationWithNoBackButton(prescriptionPage);
                // See comments on this method to see why setting this BreakEarlyBecauseChangeContentOfIsInE1234_PageHasBeenPushed
                // I am doing for E1 to E4 - because E1 is the only guy that changes IsInE1234 by switching the page out from under E2-E4.
                prescriptionPage.SetMyNavigationPage(navPageForPushedIDF);
                // Assignment is queued from inside the main-thread lambda, so the awaited call can
                // return before the new page is live.
                Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                {
                    ((App)Application.Current).MainPage = navPageForPushedIDF;
                });
            });
        }

        /// <summary>
        /// Handles one pushed glucose reading and records its progress in
        /// PushedBGInfo.PushToPhoneStatus: 0 when saved, 1 when newer than the latest PHE, 2 after
        /// the age check, 3 after the wait, 4 when the page is being set up. Rejections use 197
        /// (older than the latest PHE) or 196 (older than ten minutes), report to the server and
        /// show a dialog. It returns true only when the glucose-entry page opens.
        /// </summary>
        private async Task<bool> AttemptGetUserNewGlucoseAsync_ShowBGReading(PushGlucoseDTO dto)
        {
            //NOTE this method assumes we DO NOT NEED TO DELETE anything locally, b/c.  so AttemptGetUserNewPrescriptionAsync_ShowNewOne is split ooddly.
            //SO PLUS - we don't yet have an E4 to replace the BG chosen for
            string ME = "AttemptGetUserNewGlucoseAsync_ShowBGReading";
            int LOGBITS = UserDTO.LOGBIT_ProcessPushedBG;
            // A reading without a date, or dated DateTime.MinValue, is dropped before anything is
            // stored.
            if (dto.GlucoseDateUTC == null || dto.GlucoseDateUTC == DateTime.MinValue)
            {
                DBG_HEARTBEAT("PUSH BG: returning b/c PushGlucoseDTO has no value or date == MinValue");
                return false;
            }
            //PUT THIS CODE IN TO REMEDY BIG ISSUE OF OK BY latest IN HAND
            // Hmm...it won't exactly remedy...b/c we need to re-show the latest blood if they came in late...
            //      but it's also WEIRD for us to tell them that their latest blood got auto-rejected &
            //     simultaneously say that they went WITHOUT their prescription (we now tell them after the latest prescription changed because of voiding the old).
            var theBGRecAlreadySeen = App.Database.GetPushedBGInfo(dto.PushGlucose1up);
            // The same PushGlucose1up was already stored, so the server is told it was handled,
            // with the related PHE when one exists, and nothing is shown.
            if (theBGRecAlreadySeen != null && theBGRecAlreadySeen.PushGlucose1up == dto.PushGlucose1up)
            {
                // tell them we saw it...
                var phe = App.Database.GetPHEThatCameFromPushGlucose1up(dto.PushGlucose1up);
                BGwithOptPHEDTO bgWithOptPHEDTO = new BGwithOptPHEDTO()
                {
                    bgDto = new BGdto(theBGRecAlreadySeen),
                    pheDto = (phe == null) ? null : new PHEdto(phe)
                };
                DBG_HEARTBEAT(string.Format("PUSH BG: gonna tell server we saw it already: {0}", dto.PushGlucose1up));
                await BackendHelper.AttemptPostPushedBGAlreadyHandled(App.Database.GetUserDemographic().LanvilorID,bgWithOptPHEDTO);
                DBG_HEARTBEAT(string.Format("PUSH BG: back from telling server we saw it already: {0}", dto.PushGlucose1up));
                return false;
            }

            // Saved with status 0 before any checks, so every later step updates this same record.
            PushedBGInfo newPushedBG = new PushedBGInfo()
            {
                dNavUser1up = dto.dNavUser1up,
                GlucoseDateUTC = DateTime.SpecifyKind((DateTime)dto.GlucoseDateUTC, DateTimeKind.Utc),
                GlucoseMgPerDl = dto.GlucoseMgPerDl,
                PushGlucose1up = dto.PushGlucose1up,
                PushToPhoneStatus = 0

            };
            App.Database.AddPushedBGInfo(newPushedBG);
            DBG_HEARTBEAT("PUSH BG: PushToStatus=0");
            App.DB.LogDebugIf(LOGBITS, CLASS, ME, string.Format("Set PushToStatus=0 for BG {0}", newPushedBG.PushGlucose1up));

            // The pushed UTC time is converted to local wall-clock time with Unspecified kind, the
            // same form as now below, and this value is compared against the stored PHE timestamp.
            DateTime pushedGlucoseTimestamp = DateTime.SpecifyKind(((DateTime)dto.GlucoseDateUTC).ToLocalTime(), DateTimeKind.Unspecified);
            PHE mostRecentPHE = App.Database.GetMostRecentPHE();
            DateTime now = DateTime.SpecifyKind(DateTime.UtcNow.ToLocalTime(), DateTimeKind.Unspecified);

            string infoMsg;

            //-------------------------------------
            if (mostRecentPHE != null)
            {
                // Compares with the latest PHE plus one second. Example: with a PHE at 08:00:00, a
                // reading at 08:00:00.5 is rejected and one at 08:00:01 passes.
                if (pushedGlucoseTimestamp.CompareTo(mostRecentPHE.Timestamp.AddSeconds(1)) < 0)
                {
                    // Status 197 is saved locally and also sent to the server in the ignored
                    // glucose event below.
                    newPushedBG.PushToPhoneStatus = 197;    //auto-reject b/c older than latest in app
                    App.Database.UpdatePushedBGInfo(newPushedBG);
                    App.DB.LogWarnIf(LOGBITS, CLASS, ME, string.Format("Set PushToStatus=197=AutoRejectBcOlderThanLatestInApp for BG {0}", newPushedBG.PushGlucose1up));

                    var bg = new GlucoseEventDTO()
                    {
                        PushGlucose1up = dto.PushGlucose1up,
                        GlucoseEventDtm = (DateTime)dto.GlucoseDateUTC,
                        IsIgnoreMe = true,
                        PushToPhoneStatus = 197,
                        IsHE = false,
                        IsNtHE = false,
                        IsSHE = false,
                        AppFingerprint = App.AppFingerprint,
                        ScreenSequence = ""
                    };
                    //~~~~~~~~~~~ populate aIDF which might be null upon some calls but is now also part of the NodeBGModel sent to server.
                    var latestIDF = App.Database.GetMostRecentIDF();
                    // Attaches the most recent IDF, which may be null, to the event before
                    // posting.
                    bg.SetMyAIDF(latestIDF);
                    await BackendHelper.AttemptPostUserGlucose(App.Database.GetUserDemographic().LanvilorID, bg);



                    infoMsg = "";
                    // Picks the "today" or "earlier" message by comparing calendar dates in local
                    // time.
                    if (pushedGlucoseTimestamp.Date == now.Date)
                    {
                        infoMsg = string.Format(ConfigConstants.Home_Push197NotLatest_Today, pushedGlucoseTimestamp);
                    }
                    else
                    {
                        infoMsg = string.Format(ConfigConstants.Home_Push197NotLatest_Earlier, pushedGlucoseTimestamp);
                    }

                    // Ignores IsInE1234, which Heartbeat set before calling this method.
                    await WaitForMainPage("Show autoreject not latest", true);
                    var dialogPage = new DialogPage()
                    {
                        Title = ConfigConstants.Home_196n7MessageTitleText,
                        Message = infoMsg,
                        HasBackButton = true,
                        ReturnToHomePageWhenBackPressed = true
                    };
                    NavigationPage navForDialogPage = ((App)Application.Current).CreateNavPageForNavigationWithNoBackButton(dialogPage);
                    // The dialog gets a reference to its own navigation page.
                    dialogPage.ContainingNavigation = navForDialogPage;
                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        ((App)Application.Current).MainPage =  navForDialogPage;
                    });
                    // The rejection dialog is shown, but false tells Heartbeat no glucose entry is
                    // running, so it clears IsInE1234 and releases the lock.
                    return false;//no user flow should be affected :)
                }
            }

            //---------------------
            newPushedBG.PushToPhoneStatus = 1;
            // Passed the latest-PHE check. Status 1 is saved before the age check.
            App.Database.UpdatePushedBGInfo(newPushedBG);
            DBG_HEARTBEAT("PUSH BG: PushToStatus=1");
            App.DB.LogDebugIf(LOGBITS, CLASS, ME, string.Format("Set PushToStatus=1 for BG {0}", newPushedBG.PushGlucose1up));

            // Example: at 09:00 local, a reading taken at 08:49 is older than 08:50 and is
            // auto-rejected with 196.
            DateTime tenMinutesAgo = DateTime.SpecifyKind(DateTime.UtcNow.ToLocalTime(), DateTimeKind.Unspecified).AddMinutes(-10);
            if (pushedGlucoseTimestamp.CompareTo(tenMinutesAgo) < 0)
            {
                // Mirrors the 197 path: status saved, ignored event posted with the latest IDF,
                // then a dialog shown.
                newPushedBG.PushToPhoneStatus = 196;    //auto-reject b/c older than 10 minutes
                App.Database.UpdatePushedBGInfo(newPushedBG);
                App.DB.LogWarnIf(LOGBITS, CLASS, ME, string.Format("Set PushToStatus=196=AutoRejectBcOlderthan10Min for BG {0}", newPushedBG.PushGlucose1up));

                var bg = new GlucoseEventDTO()
                {
                    PushGlucose1up = dto.PushGlucose1up,
                    GlucoseEventDtm = (DateTime)dto.GlucoseDateUTC,
                    IsIgnoreMe = true,
                    PushToPhoneStatus = 196,
                    IsHE = false,
                    IsNtHE = false,
                    IsSHE = false,
                    AppFingerprint = App.AppFingerprint,
                    ScreenSequence = ""
                };
                //~~~~~~~~~~~ populate aIDF which might be null upon some calls but is now also part of the NodeBGModel sent to server.
                var latestIDF = App.Database.GetMostRecentIDF();
                bg.SetMyAIDF(latestIDF);
                await BackendHelper.AttemptPostUserGlucose(App.Database.GetUserDemographic().LanvilorID, bg);


                infoMsg = "";
                if (pushedGlucoseTimestamp.Date == now.Date)
                {
                    infoMsg = string.Format(ConfigConstants.Home_Push196Over10Min_Today, pushedGlucoseTimestamp);
                }
                else
                {
                    infoMsg = string.Format(ConfigConstants.Home_Push196Over10Min_Earlier, pushedGlucoseTimestamp);
                }

                // Again ignores IsInE1234, for the same reason as the 197 path.
                await WaitForMainPage("show autoreject 10min",true);
                var dialogPage = new DialogPage()
                {
                    Title = ConfigConstants.Home_196n7MessageTitleText,
                    Message = infoMsg,
                    HasBackButton = true,
                    ReturnToHomePageWhenBackPressed = true
                };
                NavigationPage navForDialogPage = ((App)Application.Current).CreateNavPageForNavigationWithNoBackButton(dialogPage);
                dialogPage.ContainingNavigation = navForDialogPage;
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    ((App)Application.Current).MainPage = navForDialogPage;
                });
                return false;//no user flow should be affected :)
            }
            //----- else
            newPushedBG.PushToPhoneStatus = 2;
            // Both checks passed. Status 2 marks the reading as accepted for display.
            App.Database.UpdatePushedBGInfo(newPushedBG);
            DBG_HEARTBEAT("PUSH BG: PushToStatus=2");
            App.DB.LogDebugIf(LOGBITS, CLASS, ME, string.Format("Set PushToStatus=2 for BG {0}", newPushedBG.PushGlucose1up)); //should be last log line in this...


            // Model for the pre-filled entry page, marked as coming from the cloud and keeping the
            // push ID. The glucose value is cast to short.
            GlucoseEntryModel model = new GlucoseEntryModel()
            {
                ScreenSequence = "C",
                IsDemoScenario = false,
                IsFromCloud = true,
                Glucose = (short)dto.GlucoseMgPerDl,
                EntryDateTime = pushedGlucoseTimestamp,
                PushGlucose1Up = dto.PushGlucose1up
            };

            DBG_HEARTBEAT("PUSH BG: Calling WaitForMainPage");
            // Waits for idle home even though IsInE1234 is already set by the caller.
            await WaitForMainPage("push BG", true);      //NOW WAIT FOR THE MAIN PAGE
            DBG_HEARTBEAT("PUSH BG: Back from WaitForMainPage");
                // Status 3 means the wait finished and the page is about to be built.
                newPushedBG.PushToPhoneStatus = 3;
                App.Database.UpdatePushedBGInfo(newPushedBG);
                DBG_HEARTBEAT("PUSH BG: PushToStatus=3");
            App.DB.LogDebugIf(LOGBITS, CLASS, ME, string.Format("Set PushToStatus=3 for BG {0}", newPushedBG.PushGlucose1up));
            //and kind of at this point, we're committed - need to MainThread.InvokeOnMainThreadAsync for thread, assign to MainPage (which before made a new navpage) and then WaitForMainPage while pushed...

            //--------------- during this call it might block for a few page-view-lifecycles - i think it's okay though..
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // Status 4 is written on the UI thread just before the entry page is created.
                newPushedBG.PushToPhoneStatus = 4;
                App.Database.UpdatePushedBGInfo(newPushedBG);
                DBG_HEARTBEAT("PUSH BG: PushToStatus=4");
                string ME2 = "AttemptGetUserNewGlucoseAsync_ShowBGReading MainThread.InvokeOn..";
                App.DB.LogDebugIf(LOGBITS, CLASS, ME2, string.Format("Set PushToStatus=4 for BG {0}", newPushedBG.PushGlucose1up));

                App.DB.LogDebugIf(LOGBITS, CLASS, ME2, "Pushing to: " + ((App)Application.Current).GetNamesOfCurrentStackOfPages());

                //ISSUE if cloud sends same pushedBG within ~1s BG entry detects same BG entry as already existing and doesn't display it
                EnterGlucoseDateTimePage glucosePage = new EnterGlucoseDateTimePage(model);
                // The E1 page gets its own navigation page, which then replaces the app's main
                // page.
                NavigationPage navPageForE1toE4 = ((App)Application.Current).CreateNavPageForNavigationWithNoBackButton(glucosePage);
                // See comments on this method to see why setting this BreakEarlyBecauseChangeContentOfIsInE1234_PageHasBeenPushed
                // I am doing for E1 to E4 - because E1 is the only guy that changes IsInE1234 by switching the page out from under E2-E4.
                glucosePage.SetMyNavigationPage(navPageForE1toE4);
                DBG_HEARTBEAT("PUSH BG: One last WaitForMainPage");
                // Checks home is still idle after the hop onto the UI thread. The poll awaits
                // Task.Delay, so the UI thread is not blocked while it waits.
                await WaitForMainPage("push BG", true);      //MORE - WAIT FOR THE MAIN PAGE AGAIN!
                DBG_HEARTBEAT("PUSH BG: Back one last WaitForMainPage, about to call Push Async");

                // The swap is queued, so this method can return true before the entry page is
                // visible.
                Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() => {
                    ((App)Application.Current).MainPage = navPageForE1toE4;
                });
                DBG_HEARTBEAT("PUSH BG: Back from PushAsync");
            });


            //-------------- and now if no exception, return true so Instrinsic note is displayed...
            DBG_HEARTBEAT("PUSH BG: Returning true");
            // True makes Heartbeat keep IsInE1234 set and leave the lock alone while the entry
            // flow runs.
            return true;
        }


        /// <summary>
        /// Generates haptic and visual responses when a button is pressed - works for ALL of the buttons in the app due to this.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void OnButtonPressedDown(object sender, EventArgs e)
        {
            // Vibrates for the configured number of milliseconds on each press-down event wired to
            // this handler.
            Vibration.Vibrate(ConfigConstants.All_VibrateLengthMs);
        }
    }
}
