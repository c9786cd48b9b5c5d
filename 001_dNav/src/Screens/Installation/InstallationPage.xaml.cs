/*
 * Runs the app's first-run setup screen, which either registers a new install against a chosen
 * backend or migrates an older local database. The constructor picks the path from the database
 * version found at startup. A new install first loads endpoint configurations from the global
 * registry. The user then registers with a license key and confirmation code, which stores drug
 * catalogs, constant sets, the chosen endpoint, the user, prescription history (or one newly
 * fetched prescription) and glucose history, in that order. Every success path ends by pushing
 * InstallationSuccessPage onto the page given to SetMyNavigationPage, so that must be set before
 * any flow finishes. UI changes from background work go through MainThread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using dNav.Behaviors;
using dNav.Common.Models;
using dNav.Database;
using dNav.Interfaces;
using dNav.Network;
using Lanvilor.dNav.Interfaces.General;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using dNavDatabase = dNav.Database.dNavDatabase;
using MainThread = Xamarin.Essentials.MainThread;
using NavigationPage = Xamarin.Forms.NavigationPage;
using Page = Xamarin.Forms.Page;
using Vibration = Xamarin.Essentials.Vibration;

namespace dNav.Screens.Installation {
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class InstallationPage : ContentPage {
        /// <summary>
        /// Class name passed as the first argument to every log call in this page.
        /// </summary>
        private readonly string CLASS = "InstallationPage";

        /// <summary>
        /// Set once in the constructor to one of the two constants below. OnRetryButtonClicked
        /// reads it to decide which flow to run again.
        /// </summary>
        private readonly int _installStyle;
        private readonly int INSTALL_IS_NEW = 1;
        private readonly int INSTALL_IS_UPGRADE = 2;

        /// <summary>
        /// Reveal the STAGE configurations at this amount of logo taps - within this length of time
        /// </summary>
        private readonly int
            numTapsRequired = 25;

        /// <summary>
        /// LogoTapped measures this against the time since the previous tap, not since the first
        /// one. So each gap between taps must be under 10000 ms, and the run as a whole may last
        /// longer.
        /// </summary>
        private readonly int tapsWithinXms = 10000; // 25 taps on screen within 10 seconds

        /// <summary>
        /// Database version read at startup. The upgrade path shows it in its first message and
        /// passes it to InstallationSuccessPage; a new install passes 0 instead.
        /// </summary>
        private int _upgradingFromThisVersion;
        /// <summary>
        /// Stays null until SetMyNavigationPage is called. Both the registration path and the
        /// upgrade path push their result page onto it.
        /// </summary>
        private NavigationPage _navPageWithMeAsRootPage;
        /// <summary>
        /// Taken from the XAML BindingContext after InitializeComponent. It holds the config list,
        /// the selected config, the entered key and code, and the message texts.
        /// </summary>
        private readonly InstallationPageModel pageModel;
        /// <summary>
        /// Stays 0 until registration succeeds. The prescription fallback and the post-prescription
        /// glucose fetch read this field rather than taking a parameter.
        /// </summary>
        int LanvilorID = 0;

        /// <summary>
        /// Unfiltered registry list, kept so that unlocking STAGE entries can rebuild the visible
        /// list without another network call.
        /// </summary>
        private List<WebServicesConfigurationDTO> _configsFromGlobalEndpointService;

        /// <summary>
        /// Turned on by the logo tap sequence and never turned off on this page.
        /// </summary>
        private bool _showSTAGEConfigs = false;

        #region VersionNumberbuildNumberTapSecretKeyStuff
        /// <summary>
        /// Null means no tap run is in progress, so the next tap is treated as inside the window.
        /// </summary>
        private DateTime? lastTap = null;
        private int tapCount = 0;

        /// <summary>
        /// Counts every logo tap and is never reset, unlike tapCount.
        /// </summary>
        private int tapCountForShowingKeyboard = 0;

        #endregion VersionNumberbuildNumberTapSecretKeyStuff

        /// <summary>
        /// Must be called before a registration or upgrade completes, because their final PushAsync
        /// uses this page.
        /// </summary>
        public void SetMyNavigationPage(NavigationPage navPageWithHomePageAsRootPage)
        {
            _navPageWithMeAsRootPage = navPageWithHomePageAsRootPage;
        }

        /// <summary>
        /// Returns null when the registry list has not arrived. Otherwise it drops STAGE entries
        /// unless they are unlocked and sorts by DisplayOrder, ascending and stable. Example: PROD
        /// with order 3, STAGE with order 1 and DEV with order 2, while locked, gives [DEV, PROD].
        /// </summary>
        private List<WebServicesConfigurationDTO> ComputeConfigList()
        {
            if (null == _configsFromGlobalEndpointService)
            {
                return null;
            }

            return _configsFromGlobalEndpointService
                .Where(c => _showSTAGEConfigs || c.DevStageProd != WebServicesConfigurationDTO.ENV.STAGE)
                .OrderBy(c => c.DisplayOrder)
                .ToList();
        }

        #region ConstructorEventHandlers

        /// <summary>
        /// The constructor cannot await, so both network flows are queued through
        /// TaskManager.DelayAsync with a 0.015 s delay instead of being run inline.
        /// </summary>
        public InstallationPage()
        {
            var ME = "InstallationPage";
            dNavDatabase theDB = dNavDatabase.GetDatabaseInstance();
            theDB.LogDebug(CLASS, ME, "Got to constructor");

            InitializeComponent();
            // The cast assumes the XAML sets an InstallationPageModel as BindingContext.
            // Everything else in the page dereferences pageModel.
            this.pageModel = (InstallationPageModel) BindingContext;
            versionLabel.Text = DependencyService.Get<IAppVersion>().GetVersionAndBuildStringUsingFormat(ConfigConstants.All_VersionInfoText);
            _upgradingFromThisVersion = theDB.DBVersionAtAppStartup;

            // Versions 53 through 89 inclusive take the upgrade path. For example, 54 upgrades,
            // while 0 or 90 start a new install.
            if (53 <= theDB.DBVersionAtAppStartup && theDB.DBVersionAtAppStartup < 90) {
                _installStyle = INSTALL_IS_UPGRADE;
                // The upgrade needs no country choice or register button, because it reuses the
                // key and code already stored in the database.
                countryLabel.IsVisible = false;
                countryPicker.IsVisible = false;
                registerButton.IsVisible = false;

                // The early return skips adding the tap recognizer, so logo taps do nothing in
                // upgrade mode.
                TaskManager.DelayAsync(TimeSpan.FromSeconds(0.015), async () => await UpgradeFrom53or54ToCurrent());
                return;
            } 
            else {
                _installStyle = INSTALL_IS_NEW;
                // We get here if the status is set, but not in the range we want for this release
                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                // The hidden STAGE unlock and the keyboard toggle exist only in new-install mode.
                tapGestureRecognizer.Tapped += LogoTapped;
                lanvilorLogo.GestureRecognizers.Add(tapGestureRecognizer);
                
                // The registry is fetched only when the model has no list yet. After a failure,
                // the retry button fetches again.
                if (pageModel.ConfigList == null)
                {
                    TaskManager.DelayAsync(TimeSpan.FromSeconds(0.015), async () => await GetConfigsFromGlobalRegistry());
                }
            }
        }

        /// <summary>
        /// Does two independent things per tap. From the 10th tap on, it switches the license
        /// keyboard: odd counts give Numeric and even counts give Text, so tap 10 gives Text, 11
        /// Numeric and 12 Text. It also counts a timed run toward unlocking STAGE configs.
        /// </summary>
        private void LogoTapped(object sender, EventArgs e)
        {
            tapCountForShowingKeyboard++;
            if (tapCountForShowingKeyboard >= 10)
            {
                if (1 == tapCountForShowingKeyboard % 2)
                {
                    licenseEntry.Keyboard = Keyboard.Numeric;
                } 
                else
                {
                    licenseEntry.Keyboard = Keyboard.Text;
                }
            }

            // The tap stays in the current run when it is the first tap or comes within
            // tapsWithinXms of the previous one. Trace: tap 1 sets tapCount to 1, and each timely
            // tap adds one. Tap 25 finds tapCount equal to 24, which is numTapsRequired-1, so it
            // unlocks.
            if (!lastTap.HasValue || (DateTime.UtcNow - lastTap.Value).TotalMilliseconds < tapsWithinXms)
            {
                //this is the pause in tapping interval
                if (tapCount == (numTapsRequired-1))
                {
                    // The counters below reset even when pageModel is null, so the run must be
                    // repeated.
                    if (pageModel != null)
                    {
                        _showSTAGEConfigs = true;
                        var list = ComputeConfigList();
                        // Filters the cached registry list again. If the registry has not answered
                        // yet, ComputeConfigList returns null and ConfigList is set to null.
                        pageModel.ConfigList = list;
                    }

                    // Resets so another full run is needed. Unlocking again only repeats the same
                    // filtering.
                    tapCount = 0;
                    lastTap = null;
                }
                else
                {
                    tapCount++;
                    lastTap = DateTime.UtcNow;
                }
            }
            else
            {
                // The gap was too long, so this tap starts a new run as its first tap rather than
                // clearing the count to zero.
                tapCount = 1;
                lastTap = DateTime.UtcNow;
            }
        }

        #endregion

        #region OverriddenMethods

        /// <summary>
        /// Applies 20 units of padding on each side, adjusted for the iOS safe area. The insets are
        /// also stored in Constants.iOSSafeArea for other code.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            var p = new Thickness(20);
            Constants.iOSSafeArea = this.On<Xamarin.Forms.PlatformConfiguration.iOS>().SafeAreaInsets();
            this.Padding = Constants.AdjustForSafeArea(p);
        }

        /// <summary>
        /// Hides the retry button and error text before the call, so only the result of this
        /// attempt shows. There are three outcomes: a non-empty filtered list shows the register
        /// button, a null list shows the unreachable message, and an empty list shows the
        /// zero-configs message.
        /// </summary>
        private async Task GetConfigsFromGlobalRegistry()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                this.retryButton.IsEnabled = false;
                this.retryButton.IsVisible = false;
                registrationFailureMessageSA.IsVisible = false;
                this.registrationFailureMessageLabel.IsVisible = false;
                this.registrationFailureMessageLabel.Text = "";
            });

            ApiResponse<List<WebServicesConfigurationDTO>> response = await WebServicesConfigHelper.AttemptGetGlobalRegistryListOfWebserviceEndpoints();

            if (response.Success)
            {
                // Cached before filtering, so a later STAGE unlock can rebuild the list from it.
                _configsFromGlobalEndpointService = response.Result;
                List<WebServicesConfigurationDTO> configs = ComputeConfigList();
                
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // ConfigList is bound to the UI, so it is assigned on the main thread.
                    pageModel.ConfigList = configs;
                });

                // With a null list, the null-conditional comparison is false and falls through to
                // the null branch. A registry list made only of STAGE entries filters to zero and
                // shows the zero-configs message.
                if (configs?.Count > 0)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        registerButton.IsVisible = true;
                    });
                }
                else if (configs == null)
                {
                    ShowErrorWithGlobalRegistryCall(ConfigConstants.Install_CantReachGlobalRegistryText);
                } 
                else if (configs.Count == 0)
                {
                    ShowErrorWithGlobalRegistryCall(ConfigConstants.Install_GlobalRegistrySaid0Configs);
                
                } 
            } 
            else
            {
                ShowErrorWithGlobalRegistryCall(ConfigConstants.Install_CantReachGlobalRegistryText);
            }
        }

        /// <summary>
        /// Shows the message and the retry button together. Retry is the only way out of this state
        /// in new-install mode.
        /// </summary>
        private void ShowErrorWithGlobalRegistryCall(String msg)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                registrationFailureMessageLabel.Text = msg;
                registrationFailureMessageLabel.IsVisible = true;
                registrationFailureMessageSA.IsVisible = true;
                retryButton.IsVisible = true;
                retryButton.IsEnabled = true;
            });
        }

        /// <summary>
        /// Returning true consumes the hardware back button, so the user cannot leave setup this
        /// way. The current page stack is logged.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            string ME = "OnBackButtonPressed(device back)"; 
            App.DB.LogDebugIf(UserDTO.LOGBIT_OnStartOnSleepOnResume, CLASS, ME, "BLOCKING hard back button, Current stack: " + (Xamarin.Forms.Application.Current as App)?.GetNamesOfCurrentStackOfPages());
            return true;
        }

        /// <summary>
        /// In new-install mode, this hides retry and fetches the registry list again. In upgrade
        /// mode, it reruns the upgrade after about one second, and the upgrade hides the retry
        /// button itself.
        /// </summary>
        public void OnRetryButtonClicked(object sender, EventArgs error)
        {
            registrationFailureMessageLabel.Text = "";
            registrationFailureMessageLabel.IsVisible = false;
            registrationFailureMessageSA.IsVisible = false;
            if (_installStyle == INSTALL_IS_NEW)
            {
                retryButton.IsVisible = false;
                retryButton.IsEnabled = false;
                TaskManager.DelayAsync(TimeSpan.FromSeconds(0.015), async () => await GetConfigsFromGlobalRegistry());
                return;
            }
            TaskManager.DelayAsync(TimeSpan.FromSeconds(1.015), async () => await UpgradeFrom53or54ToCurrent());
        }

        /// <summary>
        /// Disables the key and code entries and the register command before queuing the work, so a
        /// second tap cannot send a second registration. ReenableControlsAndShowMessage turns them
        /// back on when a failure occurs.
        /// </summary>
        public void OnRegisterButtonClicked(object sender, EventArgs error)
        {
            licenseEntry.IsEnabled = false;
            codeEntry.IsEnabled = false;
            pageModel.IsRegisterEnabled = false;

            registrationFailureMessageLabel.Text = "";
            registrationFailureMessageLabel.IsVisible = false;
            registrationFailureMessageSA.IsVisible = false;

            TaskManager.DelayAsync(TimeSpan.FromSeconds(0.015), async () => await OnRegisterButtonClicked_Work());
            DBG_MSG("Queued the register attempt");
        }

        /// <summary>
        /// Posts the installation to the backend of the selected config. On success it stores the
        /// drug catalogs and constant sets, then the endpoint config and user data, and then hands
        /// off to the demographic, prescription and glucose steps.
        /// </summary>
        private async Task OnRegisterButtonClicked_Work()
        {
            String myDI_Str = ", DI.Mod=" + DeviceInfo.Model + ",mfr=" + DeviceInfo.Manufacturer + ",nm=" + DeviceInfo.Name + ",Plat=" + DeviceInfo.Platform
                              + ",V=" + DeviceInfo.VersionString + ",Idm=" + DeviceInfo.Idiom + ",Typ=" + DeviceInfo.DeviceType;
            // Current UTC ticks identify this install. The same value goes to the backend here,
            // but it becomes App.AppFingerprint only after the constant sets load.
            long fingerprint = DateTime.UtcNow.Ticks;

            // SelectedConfig is dereferenced without a check, so registration assumes a config has
            // been picked.
            var installDTO = new InstallDTO
            {
                InstallationKey = pageModel.LicenseKey, ConfirmationCode = pageModel.ConfirmationCode, 
                WebServicesConfiguration1up = pageModel.SelectedConfig.WebServicesConfiguration1up,
                ConfigDisplayName = pageModel.SelectedConfig.DisplayName
            };
        
            // Cleared either when the glucose import finishes or in ReenableControlsAndShowMessage
            // on failure.
            IsBusy = true;
            string URLforWebService = pageModel.SelectedConfig.BackendWebServiceAPI;
            string APIKeyForWebServiceAccess = pageModel.SelectedConfig.BackendAPIKey;
            var response = await BackendHelper.AttemptPostInstallationAsync(installDTO, fingerprint,
                myDI_Str, URLforWebService, APIKeyForWebServiceAccess);
            if (response.Success)
            {
                dNavDatabase theDB = dNavDatabase.GetDatabaseInstance();

                // Each catalog is null-checked on its own, so a missing list is skipped. Plain
                // drugs are stored before the basal, bolus and pre-mixed entries, which each carry
                // a Drug1up.
                if (response.Result.Drugs != null)
                {
                    foreach (Drug drug in response.Result.Drugs)
                    {
                        theDB.EnsureDrugInDB(drug.Drug1up, drug.Name);
                    }
                }

                if (response.Result.BasalDrugs != null)
                {
                    foreach (BasalDrug drug in response.Result.BasalDrugs)
                    {
                        theDB.EnsureBasalDrugInDB(drug.BasalDrug1up, drug.Drug1up);
                    }
                }

                if (response.Result.BolusDrugs != null)
                {
                    foreach (BolusDrug drug in response.Result.BolusDrugs)
                    {
                        theDB.EnsureBolusDrugInDB(drug.BolusDrug1up, drug.Drug1up);
                    }
                }

                if (response.Result.PreMixedDrugs != null)
                {
                    foreach (PreMixedDrug drug in response.Result.PreMixedDrugs)
                    {
                        theDB.EnsurePreMixedDrugInDB(drug.PreMixedDrug1up, drug.Drug1up);
                    }
                }

                Constants.iOSSafeArea = this.On<Xamarin.Forms.PlatformConfiguration.iOS>().SafeAreaInsets();
                // If the constant sets fail to load, no fingerprint, endpoint config or user is
                // written, and the entries come back on for another attempt.
                if (!ConfigConstants.LoadConfigConstantSetsIntoDBAtLicenseKeyRegistration(response.Result.ConstantSetDTOs))
                {
                    ReenableControlsAndShowMessage(pageModel.ErrorTryingToRegisterText);
                }
                else
                {
                    App.AppFingerprint = fingerprint;
                    var userDemographic = response.Result.AuthenticatedUserDTO;
                    // Kept in the field for OnGetUserPrescriptionHistoryFailure and
                    // OnPostPrescriptionSuccess, which do not receive the id.
                    LanvilorID = userDemographic.LanvilorID;

                    // Save the config we used to register this user (phone)
                    WebServicesConfigurationDTO config = this.pageModel.SelectedConfig;
                    WebServiceEndpointsConfig wsConfig = new WebServiceEndpointsConfig{
                        WebServicesConfiguration1up = config.WebServicesConfiguration1up,
                        DevStageProd = (int) config.DevStageProd,
                        DisplayOrder = config.DisplayOrder,
                        DisplayName = config.DisplayName,
                        UDISuffix = config.UDISuffix,
                        BackendWebServiceAPI = config.BackendWebServiceAPI,
                        SaaSWebServiceAPI = config.SaaSWebServiceAPI,
                        BackendAPIKey = config.BackendAPIKey,
                        SaaSAPIKey = config.SaaSAPIKey,
                        DetailsText = config.DetailsText,
                        SelectConfigLabelText = config.SelectConfigLabelText,
                        LicCodeLabelText = config.LicCodeLabelText,
                        ConfKeyLabelText = config.ConfKeyLabelText
                    };
                    // Deleting before inserting leaves only the config used for this registration.
                    theDB.DeleteOldWebServiceEndpointsConfig();
                    theDB.InsertWebServiceEndpointsConfig(wsConfig);
                    theDB.ClearIDFAndPHEHistories();

                    // Old user and pushed glucose data are removed before
                    // OnGetUserDemographicSuccess adds the new user.
                    theDB.DeleteOldUserDemographic();
                    theDB.DeleteOldPushedBGInfo();

                    await OnGetUserDemographicSuccess(userDemographic);
                }
            }
            else
            {
                ReenableControlsAndShowMessage(pageModel.CouldNotReachEndpointText);
            }
        }

        /// <summary>
        /// An inactive license stops here with a message. The endpoint config and constant sets
        /// stored by the caller stay in place. Otherwise it stores the user and then chooses, by
        /// the result of the prescription history call, whether to import that history or to fetch
        /// a new prescription.
        /// </summary>
        private async Task OnGetUserDemographicSuccess(UserDTO dto)
        {
            if (!dto.IsLicenseActive)
            {
                ReenableControlsAndShowMessage(pageModel.LicenseIsNotActiveText);
                return;
            }

            var userDemographic = new UserDemographic();
            userDemographic.UpdateIfNeeded(dto);
            userDemographic.SecurityPreference = Constants.PreferPINEntry;

            try
            {
                // The PIN is the numeric confirmation code. A non-numeric code such as "A12", or
                // one too large for an int, makes int.Parse throw, and the PIN becomes 1234.
                userDemographic.PIN = int.Parse(pageModel.ConfirmationCode);
            }
            catch
            {
                userDemographic.PIN = 1234;
            }

            userDemographic.SecurityAnswer1 = "";
            userDemographic.SecurityAnswer2 = "";
            userDemographic.SecurityAnswer3 = "";

            // The histories are cleared again before the user row is added. The caller already
            // cleared them once.
            App.Database.ClearIDFAndPHEHistories();
            App.Database.AddUserDemographic(userDemographic);

            var response = await BackendHelper.AttemptGetUserPrescriptionHistoryAsync(dto.LanvilorID);

            if (response.Success)
            {
                await OnGetUserPrescriptionHistorySuccess(dto.LanvilorID, response.Result);
            }
            else
            {
                await OnGetUserPrescriptionHistoryFailure();
            }
        }

        /// <summary>
        /// Imports the server's prescriptions oldest first, then fetches glucose history. The cloud
        /// check reads the user just stored by OnGetUserDemographicSuccess.
        /// </summary>
        private async Task OnGetUserPrescriptionHistorySuccess(int lanvilorID, List<PrescriptionDTO> IDFHistoryDTO)
        {
            bool isCloudBased = false;
            if (App.Database.GetUserDemographic().TitrationLocation == TitrationIntegrationHelper.TitrationLocation.InCloud)
            {
                isCloudBased = true;
            }

            // Sorted by PrescriptionDate ascending; rows with no date sort first.
            var idfHistoryDTO = IDFHistoryDTO.OrderBy(i => i.PrescriptionDate).ToList();

            var numIdfRows = idfHistoryDTO.Count();
            foreach (var prescriptionDTO in idfHistoryDTO)
            {
                // Missing flags read as false. So a row with no IsExternal becomes internal and
                // marked as a result of titration, and a row with no IsPartial becomes a full
                // update.
                var idf = new IDF
                {
                    IsResultOfTitration = !prescriptionDTO.IsExternal.GetValueOrDefault(),
                    Regimen = (Regimen)prescriptionDTO.Regimen,
                    PushPrescription1up = prescriptionDTO.PushPrescription1up.GetValueOrDefault(),
                    Timestamp = prescriptionDTO.PrescriptionDate.GetValueOrDefault(),
                    IsIgnoreMe = prescriptionDTO.IsIgnoreMe.GetValueOrDefault(),
                    IsExternalIdf = prescriptionDTO.IsExternal.GetValueOrDefault(),
                    IsInternalIdf = !prescriptionDTO.IsExternal.GetValueOrDefault(),
                    IsPartialIdf = prescriptionDTO.IsPartial.GetValueOrDefault(),
                    IsFullUpdate = !prescriptionDTO.IsPartial.GetValueOrDefault(),
                    AppFingrprint = prescriptionDTO.AppFingerprint,
                    RowCreateDtmUTC_Phone = prescriptionDTO.RowCreateDtmUTC_Phone.GetValueOrDefault(),
                    RowUpdateDtmUTC_Phone = prescriptionDTO.RowUpdateDtmUTC_Phone.GetValueOrDefault(),
                    SyncedToServerUTC = DateTime.UtcNow
                };

                // Marks SaaS sync only for cloud users with more than one row. With 3 rows, every
                // row gets the SaaS timestamp; with 1 row, it stays unset.
                if (isCloudBased && (numIdfRows > 1))
                {
                    idf.SyncedToServerSaaSUTC = idf.SyncedToServerUTC;
                }

                // Each regimen copies only its own prefixed fields. Missing values become 0, and
                // each is cast to short.
                switch (idf.Regimen)
                {
                    case Regimen.Regimen1:
                        idf.LongActingInsulinDrugType = prescriptionDTO.R1_BasalDrug1up.GetValueOrDefault();
                        idf.LongActingDose = (short) prescriptionDTO.R1_DailyDoseUnits.GetValueOrDefault();
                        break;

                    case Regimen.Regimen2:
                        idf.PremixedInsulinDrugType = prescriptionDTO.R2_PreMixedDrug1up.GetValueOrDefault();
                        idf.BreakfastDose = (short) prescriptionDTO.R2_BkDoseUnits.GetValueOrDefault();
                        idf.DinnerDose = (short) prescriptionDTO.R2_DinDoseUnits.GetValueOrDefault();
                        break;

                    case Regimen.Regimen3:
                        idf.LongActingInsulinDrugType = prescriptionDTO.R3_BasalDrug1up.GetValueOrDefault();
                        idf.LongActingDose = (short) prescriptionDTO.R3_BasalDoseUnits.GetValueOrDefault();
                        idf.ShortActingInsulinDrugType = prescriptionDTO.R3_BolusDrug1up.GetValueOrDefault();
                        idf.BreakfastDose = (short) prescriptionDTO.R3_BkDoseUnits.GetValueOrDefault();
                        idf.LunchDose = (short) prescriptionDTO.R3_LunDoseUnits.GetValueOrDefault();
                        idf.DinnerDose = (short) prescriptionDTO.R3_DinDoseUnits.GetValueOrDefault();
                        idf.CorrectionFactor = (short) prescriptionDTO.R3_CorrectionFactor.GetValueOrDefault();
                        break;

                    case Regimen.Regimen4:
                        idf.LongActingInsulinDrugType = prescriptionDTO.R4_BasalDrug1up.GetValueOrDefault();
                        idf.LongActingDose = (short) prescriptionDTO.R4_BasalDoseUnits.GetValueOrDefault();
                        idf.ShortActingInsulinDrugType = prescriptionDTO.R4_BolusDrug1up.GetValueOrDefault();
                        idf.BreakfastCarbRatio = (short) prescriptionDTO.R4_BkCarbRatio.GetValueOrDefault();
                        idf.LunchCarbRatio = (short) prescriptionDTO.R4_LunCarbRatio.GetValueOrDefault();
                        idf.DinnerCarbRatio = (short) prescriptionDTO.R4_DinCarbRatio.GetValueOrDefault();
                        idf.CorrectionFactor = (short) prescriptionDTO.R4_CorrectionFactor.GetValueOrDefault();
                        break;

                    // An unknown regimen returns from the whole method, not just the loop. Rows
                    // already added stay, later rows are skipped, glucose history is not fetched,
                    // and no page or message is shown.
                    default:
                        return;
                }

                App.Database.AddIDF(idf);
            }
            
            var response = await BackendHelper.AttemptGetUserGlucoseAsync(lanvilorID);

            if (response.Success)
            {
                var glucoseHistory = response.Result;
                await OnGetUserGlucoseHistorySuccess(glucoseHistory);
            }
            else
            {
                ShowTryAgainLaterMessage();
            }
        }

        /// <summary>
        /// Imports glucose events oldest first, then clears IsBusy and pushes the success page with
        /// 0 and true. Both prescription paths end here.
        /// </summary>
        private async Task OnGetUserGlucoseHistorySuccess(List<GlucoseEventDTO> glucoseHistory)
        {
            var sortedGlucoseHistory = glucoseHistory.OrderBy(gh => gh.GlucoseEventDtm).ToList();

            foreach (var glucoseEvenDTO in sortedGlucoseHistory)
            {
                // Every imported event is marked as already used with update dosage. Missing carbs
                // and doses become 0.
                var phe = new PHE
                {
                    Timestamp = glucoseEvenDTO.GlucoseEventDtm,
                    EventType = (PatientHistoryEventType)glucoseEvenDTO.GlucoseEventType1up,
                    Glucose = (short) glucoseEvenDTO.GlucoseMgPerDl,
                    Carbs = (short) glucoseEvenDTO.R4_CarbsToBeEaten.GetValueOrDefault(),
                    InsulinDose = (short) glucoseEvenDTO.DoseUnitsTaken.GetValueOrDefault(),
                    IsHe = glucoseEvenDTO.IsHE,
                    IsNtHe = glucoseEvenDTO.IsNtHE,
                    IsShe = glucoseEvenDTO.IsSHE,
                    IsMealEvent = glucoseEvenDTO.IsMealEvent,
                    IsIgnoreMe = glucoseEvenDTO.IsIgnoreMe,
                    InsulinDoseRecommended = (short) glucoseEvenDTO.DoseUnitsRecommended.GetValueOrDefault(),
                    PushGlucose1up = glucoseEvenDTO.PushGlucose1up.GetValueOrDefault(),
                    SyncedToServerUTC = DateTime.UtcNow,
                    // can't occur during the first time they enter any glucose event, so this will always be false
                    IsWaitToSendBcNotFinalizedYet = false,

                    HasBeenUsedWithUpdateDosage = true,
                    ScreenSequence = glucoseEvenDTO.ScreenSequence
                };

                phe.SetMyAIDF(glucoseEvenDTO.MyAIDF);

                // The three timestamps are copied only when the server sent them; otherwise the
                // PHE keeps its own value.
                if (glucoseEvenDTO.RowCreateDtmUTC_Phone.HasValue)
                {
                    phe.RowCreateDtmUTC_Phone = glucoseEvenDTO.RowCreateDtmUTC_Phone.Value;
                }

                if (glucoseEvenDTO.RowUpdateDtmUTC_Phone.HasValue)
                {
                    phe.RowUpdateDtmUTC_Phone = glucoseEvenDTO.RowUpdateDtmUTC_Phone.Value;
                }

                if (glucoseEvenDTO.UpdateDosageCalledTimestampUTC.HasValue)
                {
                    phe.UpdateDosageCalledTimestampUTC = glucoseEvenDTO.UpdateDosageCalledTimestampUTC.Value;
                }
                
                // A missing count is stored as 0.
                phe.UpdateDosageGeneratedIDFsCount = glucoseEvenDTO.UpdateDosageGeneratedIDFsCount ?? 0;

                App.Database.AddPHE(phe);
            }
            IsBusy = false;

            // A new install passes 0 as the version, which separates it from the upgrade path.
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await _navPageWithMeAsRootPage.PushAsync(new InstallationSuccessPage(0, true));
            });
        }

        private async Task OnGetUserPrescriptionHistoryFailure()
        {
            // This uses the LanvilorID field that OnRegisterButtonClicked_Work set from the
            // authenticated user, not a parameter.
            var response = await BackendHelper.AttemptGetUserNewPrescriptionAsync(LanvilorID);

            // The fetched prescription is marked accepted now, dated with the fixed device clock
            // when IFixDateTime is registered (else the local time, with kind Unspecified), and
            // stamped with the fingerprint committed during registration.
            if (response.Success)
            {
                IFixDateTime fixDtm = DependencyService.Get<IFixDateTime>();
                var prescriptionDTO = response.Result;
                prescriptionDTO.Accept = true;
                prescriptionDTO.AcceptRejectUTC = DateTime.UtcNow;
                prescriptionDTO.PrescriptionDate = DateTime.SpecifyKind(fixDtm != null ? fixDtm.Now : DateTime.Now, DateTimeKind.Unspecified);
                prescriptionDTO.AppFingerprint = App.AppFingerprint;
                prescriptionDTO.RowCreateDtmUTC_Phone = DateTime.UtcNow;

                // Same catalog order as registration: plain drugs first, then the entries that
                // reference them.
                if (response.Result.drugs != null)
                {
                    foreach (var drug in response.Result.drugs)
                    {
                        App.Database.EnsureDrugInDB(drug.Drug1up, drug.Name);
                    }
                }

                if (response.Result.basalDrugs != null)
                {
                    foreach (var drug in response.Result.basalDrugs)
                    {
                        App.Database.EnsureBasalDrugInDB(drug.BasalDrug1up, drug.Drug1up);
                    }
                }

                if (response.Result.bolusDrugs != null)
                {
                    foreach (var drug in response.Result.bolusDrugs)
                    {
                        App.Database.EnsureBolusDrugInDB(drug.BolusDrug1up, drug.Drug1up);
                    }
                }

                if (response.Result.preMixedDrugs != null)
                {
                    foreach (var drug in response.Result.preMixedDrugs)
                    {
                        App.Database.EnsurePreMixedDrugInDB(drug.PreMixedDrug1up, drug.Drug1up);
                    }
                }

                // The IDF is stored locally before the POST, so it stays even if the POST fails.
                var idf = prescriptionDTO.ToIDF();
                App.Database.AddIDF(idf);

                // A missing PushPrescription1up is sent as 0.
                var response1 = await BackendHelper.AttemptPostPrescriptionAsync(LanvilorID, prescriptionDTO.PushPrescription1up.GetValueOrDefault(), prescriptionDTO);

                if (response1.Success)
                {
                    await OnPostPrescriptionSuccess(prescriptionDTO, idf);
                }
                else
                {
                    ShowTryAgainLaterMessage();
                }
            }
            else
            {
                ShowTryAgainLaterMessage();
            }
        }

        /// <summary>
        /// The caller always sets Accept to true, so along this path the IDF's sync time is
        /// refreshed. The glucose step then runs exactly as it does after a history import.
        /// </summary>
        private async Task OnPostPrescriptionSuccess(PushPrescriptionDTO pushedPrescription, IDF idf)
        {
            if (pushedPrescription.Accept)
            {
                idf.SyncedToServerUTC = DateTime.UtcNow;
                App.Database.UpdateIDF(idf);
            }

            var response = await BackendHelper.AttemptGetUserGlucoseAsync(LanvilorID);

            if (response.Success)
            {
                var glucoseHistory = response.Result;
                await OnGetUserGlucoseHistorySuccess(glucoseHistory);
            }
            else
            {
                ShowTryAgainLaterMessage();
            }
        }

        /// <summary>
        /// Every network failure after registration starts shows the same register error text.
        /// </summary>
        private void ShowTryAgainLaterMessage()
        {
            ReenableControlsAndShowMessage(pageModel.ErrorTryingToRegisterText);
        }
        
        /// <summary>
        /// Reverses what OnRegisterButtonClicked disabled and clears IsBusy. It then scrolls so the
        /// message is visible. The retry button stays as it was.
        /// </summary>
        private void ReenableControlsAndShowMessage(string message) {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                licenseEntry.IsEnabled = true;
                codeEntry.IsEnabled = true;
                pageModel.IsRegisterEnabled = true;
                IsBusy = false;
                registrationFailureMessageLabel.Text = message;
                registrationFailureMessageLabel.IsVisible = true;
                registrationFailureMessageSA.IsVisible = true;
                scrollview1.ScrollToAsync(registrationFailureMessageLabel, ScrollToPosition.MakeVisible, false);
            });
        }

        /// <summary>
        /// Vibrates on every press. For the button whose StyleId is "registerButton", it also hides
        /// retry so a pending registry retry cannot be tapped mid-registration.
        /// </summary>
        protected void OnButtonPressedDown(object sender, EventArgs e)
        {
            /* This gives the user a visual and a tactile cue that the button is being pressed */
            Vibration.Vibrate( ConfigConstants.All_VibrateLengthMs);
            if (sender is Button button)
            {
                if ("registerButton".Equals(button.StyleId))
                {
                    this.retryButton.IsVisible = false;
                    retryButton.IsEnabled = false;
                }
            }
        }

        #endregion

        #region PrivateMethods ------------------------------------------------

        /// <summary>
        /// Each call replaces the label text, so when several calls are queued in a row, the last
        /// one is what stays visible.
        /// </summary>
        private void SetUpgradeMessageLabel(string msg)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                UpgradeMessageLabel.Text = msg;
                if (false == UpgradeMessageLabel.IsVisible)
                {
                    UpgradeMessageLabel.IsVisible = true;
                }
            });
        }
        /// <summary>
        /// Fetches the registry list, upgrades the local database, and reads the stored id, key,
        /// code and fingerprint. It then tries each config in registry order, unsorted and
        /// unfiltered. The first config whose heartbeat succeeds is used to register again, refresh
        /// drugs and styles, save the endpoint, and push a success page with true. If none succeed,
        /// the page is pushed with false.
        /// </summary>
        private async Task UpgradeFrom53or54ToCurrent()
        {
            string ME = "UpgradeFrom53or54ToCurrent";
            MainThread.BeginInvokeOnMainThread(() =>
            {
                retryButton.IsVisible = false;
                retryButton.IsEnabled = false;
            });

            // Formatted with the old version and 90, but the next call replaces this text straight
            // away.
            String s1 = String.Format(ConfigConstants.Install_GetListFromGlobalRegistry, _upgradingFromThisVersion, 90);
            SetUpgradeMessageLabel(s1);

            SetUpgradeMessageLabel(ConfigConstants.Install_DBUpgradedToV1_2);

            // Waits synchronously on the registry call and takes its list. A null list shows the
            // registry error and brings back retry before the database is touched.
            List<WebServicesConfigurationDTO> response = WebServicesConfigHelper.AttemptGetGlobalRegistryListOfWebserviceEndpoints().Result.Result;

            if (response == null)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    UpgradeMessageLabel.Text = ConfigConstants.Install_CantHitGlobalRegistry;
                    UpgradeMessageLabel.IsVisible = true;
                    registrationFailureMessageLabel.Text = "";
                    registrationFailureMessageLabel.IsVisible = false;
                    registrationFailureMessageSA.IsVisible = false;
                    retryButton.IsVisible = true;
                    retryButton.IsEnabled = true;
                });
                return;
            }

            // UpgradeDB runs only once a registry list is in hand. The key, code and fingerprint
            // are read after it.
            dNavDatabase theDB = dNavDatabase.GetDatabaseInstance();
            // Note: UpgradeDB already set a few parts of the user config that we need...
            theDB.UpgradeDB();
            SetUpgradeMessageLabel(ConfigConstants.Install_DBUpgradedToV1_2);
            int lanvilorID = theDB.GetUserDemographic().LanvilorID;
            string lk = theDB.User_LicenseKey;
            string cc = theDB.User_ConfirmationCode;
            long fp = theDB.AppFingerprint;

            App.DB.LogDebug(CLASS, ME, string.Format("Gonna try upgrading this: LanvilorID={0}. fp (will be changed)={1}", 
                lanvilorID, fp));
            
            foreach (WebServicesConfigurationDTO cfg in response)
            {
                String s2 = string.Format(ConfigConstants.Install_CheckingConfigX, cfg.DisplayName);
                SetUpgradeMessageLabel(s2);
                // Each heartbeat is awaited synchronously with the stored credentials against this
                // config.
                ApiResponse<HeartbeatDTO> response1 = WebServicesConfigHelper.AttemptLicKeyConfCdAgainstGetHeartbeatInfoAsync(lanvilorID, lk, cc, fp, cfg).Result;
                String dbg_info = "Check config 1up=" + cfg.WebServicesConfiguration1up + ", DisplayName=" + cfg.DisplayName;
                String dbg_info2 = "";                 
                // A successful heartbeat with a null DTO ends the whole upgrade with a message. No
                // other config is tried, and the retry button is not shown.
                if (response1.Success)
                {
                    HeartbeatDTO heartbeatDTO = response1.Result;
                    if (heartbeatDTO == null)
                    {
                        theDB.LogFatal(CLASS, ME,dbg_info + ": response.Success, but heartbeatDTO is null!!");
                        SetUpgradeMessageLabel(ConfigConstants.Install_HeartbeatHadBogusDTO);
                        return;
                    } 
                    
                    theDB.LogDebug(CLASS, ME,dbg_info +": response.Success");
                    String myDI_Str = ", DI.Mod=" + DeviceInfo.Model + ",mfr=" + DeviceInfo.Manufacturer + ",nm=" + DeviceInfo.Name + ",Plat=" + DeviceInfo.Platform
                                              + ",V=" + DeviceInfo.VersionString + ",Idm=" + DeviceInfo.Idiom + ",Typ=" + DeviceInfo.DeviceType;
                    // Each config gets a new fingerprint, which becomes App.AppFingerprint only
                    // after styles load.
                    var fingerprint = DateTime.UtcNow.Ticks;
                    var installDTO = new InstallDTO
                      {
                          InstallationKey = lk, ConfirmationCode = cc,
                          WebServicesConfiguration1up = cfg.WebServicesConfiguration1up,
                          ConfigDisplayName = cfg.DisplayName
                      };

                    string URLforWebService = cfg.BackendWebServiceAPI;
                    string APIKeyForWebServiceAccess = cfg.BackendAPIKey;
                    SetUpgradeMessageLabel(ConfigConstants.Install_DownloadingConfigInfo);
                    theDB.LogDebug(CLASS, ME, string.Format("Calling AttemptPostInstallationAsync() with InstallDTO={0}", installDTO));
                    ApiResponse<InstallSuccessDTO> response2 = await BackendHelper.AttemptPostInstallationAsync(installDTO, fingerprint, myDI_Str, URLforWebService, APIKeyForWebServiceAccess);
                    // Once a heartbeat has succeeded, any later failure returns with a message and
                    // does not try the next config.
                    if (!response2.Success)
                    {
                        theDB.LogFatal(CLASS, ME,"Error calling AttemptPostInstallationAsync to register AppFingeprint and get Style/Layout configs");
                        SetUpgradeMessageLabel(ConfigConstants.Install_DownloadingConfigInfoError);
                        return;
                    }
                    SetUpgradeMessageLabel(ConfigConstants.Install_UpdateDrugInfoIfNeeded);
                    if (response2.Result.Drugs != null)
                        {
                        foreach (Drug drug in response2.Result.Drugs)
                        {
                            theDB.EnsureDrugInDB(drug.Drug1up, drug.Name);
                        }
                    }

                    if (response2.Result.BasalDrugs != null)
                    {
                        foreach (BasalDrug drug in response2.Result.BasalDrugs)
                        {
                            theDB.EnsureBasalDrugInDB(drug.BasalDrug1up, drug.Drug1up);
                        }
                    }

                    if (response2.Result.BolusDrugs != null)
                    {
                        foreach (BolusDrug drug in response2.Result.BolusDrugs)
                        {
                            theDB.EnsureBolusDrugInDB(drug.BolusDrug1up, drug.Drug1up);
                        }
                    }

                    if (response2.Result.PreMixedDrugs != null)
                    {
                        foreach (PreMixedDrug drug in response2.Result.PreMixedDrugs)
                        {
                            theDB.EnsurePreMixedDrugInDB(drug.PreMixedDrug1up, drug.Drug1up);
                        }
                    }

                    SetUpgradeMessageLabel(ConfigConstants.Install_UpdatingStyles);
                    //////////
                    // Styles //
                    //////////
                    if (!ConfigConstants.LoadConfigConstantSetsIntoDBAtLicenseKeyRegistration(response2.Result.ConstantSetDTOs))
                    {
                        theDB.LogFatal(CLASS, ME, "Error trying to load configuration sets into the DB at License Key Registration time");
                        SetUpgradeMessageLabel(ConfigConstants.Install_UpdatingStylesError);
                        return;
                    }

                    App.AppFingerprint = fingerprint;

                    var newCfg = new WebServiceEndpointsConfig{
                        WebServicesConfiguration1up = cfg.WebServicesConfiguration1up,
                        DevStageProd = (int) cfg.DevStageProd,
                        DisplayOrder = cfg.DisplayOrder,
                        DisplayName = cfg.DisplayName,
                        UDISuffix = cfg.UDISuffix,
                        BackendWebServiceAPI = cfg.BackendWebServiceAPI,
                        SaaSWebServiceAPI = cfg.SaaSWebServiceAPI,
                        BackendAPIKey = cfg.BackendAPIKey,
                        SaaSAPIKey = cfg.SaaSAPIKey,
                        DetailsText = cfg.DetailsText,
                        SelectConfigLabelText = cfg.SelectConfigLabelText,
                        LicCodeLabelText = cfg.LicCodeLabelText,
                        ConfKeyLabelText = cfg.ConfKeyLabelText
                    };
                    // Deleting before inserting leaves only the config that worked.
                    theDB.DeleteOldWebServiceEndpointsConfig();
                    theDB.LogDebug(CLASS, ME, "called: DeleteOldWebServiceEndpointsConfig()");
                    theDB.InsertWebServiceEndpointsConfig(newCfg);
                    theDB.LogDebug(CLASS, ME, "called: InsertWebServiceEndpointsConfig(" + newCfg + ")");
                    theDB.LogDebug(CLASS, ME, "About to set MainPage=InstallationSuccessPage");
                    // Passes the old version and true; the return ends the loop at the first
                    // working config.
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        await _navPageWithMeAsRootPage.PushAsync(new InstallationSuccessPage(_upgradingFromThisVersion, true));
                    });
                    return;
                } 
                else 
                {
                    // A failed heartbeat only logs and moves on to the next config in the list.
                    String msg = dbg_info +": response != success... move to next config";
                    DBG_MSG(msg);
                    App.DB.LogDebug(CLASS, ME, dbg_info2);
                }
            }
            // Reached when every heartbeat failed or the registry list was empty. The success page
            // is then pushed with false.
            String dbg_err = "Unable to make any config work with license key and confirmation code";
            DBG_MSG(dbg_err);
            App.DB.LogError(CLASS, ME, dbg_err);
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await _navPageWithMeAsRootPage.PushAsync(new InstallationSuccessPage(_upgradingFromThisVersion, false));
            });


        }

        /// <summary>
        /// Writes to debug output only while a debugger is attached; otherwise the message is
        /// dropped.
        /// </summary>
        private void DBG_MSG(String s)
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                System.Diagnostics.Debug.WriteLine("Debugger Status: ["+ s + "]");
            }
        }


        #endregion
    }
}
