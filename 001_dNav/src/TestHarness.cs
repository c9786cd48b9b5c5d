/*
 * Runs a set of test scenarios one at a time against the dosing logic and reports each outcome,
 * then a final result, to the backend. BeginTests labels the user, posts the phone configuration
 * and calls Next. Next loads the chosen scenario's history and either calculates a dose or updates
 * a dosage. PostBackResult reports it, and the success or failure handler updates scenarioStatus
 * and schedules Next again. scenarioStatus is the only state that decides what runs next. Every
 * method except the constructor swallows all exceptions, so a throw before Next is scheduled ends
 * the run there.
 */
using dNav.Common;
using dNav.Interfaces;
using dNav.Network;
using dNav.TitrationIntegrationHelper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace dNav
{
    public class TestHarness
    {
        /// <summary>
        /// Static, so it counts BeginTests calls across all harness instances in the process; it
        /// feeds the "Run" part of the user label.
        /// </summary>
        private static int _numScenariosRun = 0;

        /// <summary>
        /// Run identifier sent with the config post, each scenario result and the final result, and
        /// shown in the user label.
        /// </summary>
        private readonly int runScenario1up;

        /// <summary>
        /// Maps each scenario to its tries left: it starts at 3, and 0 means finished. Next runs
        /// the first entry above 0 and ends the run once every entry is 0.
        /// </summary>
        private readonly Dictionary<ScenarioDTO, int> scenarioStatus = new Dictionary<ScenarioDTO, int>();

        /// <summary>
        /// Read once at construction from the stored user and sent with the SaaS state reset.
        /// </summary>
        private readonly int lanvilorID;
        /// <summary>
        /// Set in BeginTests and read by Next to decide whether a UD scenario first pushes its
        /// history to the cloud, so BeginTests must run before Next.
        /// </summary>
        private TitrationLocation titrationLocation;

        public TestHarness(int runScenario1up, IEnumerable<ScenarioDTO> scenarios)
        {
            this.runScenario1up = runScenario1up;

            // Throws if no user demographic is stored; the constructor has no catch, so the
            // exception reaches the caller.
            this.lanvilorID = App.Database.GetUserDemographic().LanvilorID;

            var listedScenarios = scenarios.ToList();

            // Dictionary.Add throws ArgumentException if the same scenario appears twice in the
            // input, since each one is a key.
            foreach (var scenario in listedScenarios)
                scenarioStatus.Add(scenario, 3); // 3 tries allowed

            // Assumption - user is not overwriting any of these shared values
            // because if they are using UpdateDosage, they won't have access to the
            // TestHarness
            Constants.AnimatedTransitionsBetweenScreens = false;
        }

        public async Task BeginTests()
        {
            try
            {
                // A second BeginTests in the same process reports Run 2, and so on.
                _numScenariosRun++; // for this session only

                var user = App.Database.GetUserDemographic();
                if(user != null)
                {
                    // For example, ID 42 on the second run of scenario 7 gives "HBD# 42, Run 2,
                    // Scen 7"; Next appends " DONE" to the same pattern at the end.
                    var hbdName = $"HBD# {user.LanvilorID}, Run {_numScenariosRun}, Scen {runScenario1up}";
                    user.CallMeThis = hbdName;
                    App.Database.UpdateUserDemographic(user);
                }

                var config = new PhoneConfigDTO
                {
                    PhoneAppBuild = DependencyService.Get<Interfaces.IAppVersion>().Build.ToString(),
                    PhoneAppOS = Device.RuntimePlatform
                };

                // Reads the user again rather than reusing user above, so a missing user throws
                // here and the catch skips the whole run.
                titrationLocation = App.Database.GetUserDemographic().TitrationLocation;
                // Get the info we need for the Cloud API and add it to the post. 
                if (titrationLocation == TitrationLocation.InCloud)
                {
                    // Waited on synchronously. It runs on a worker thread, because this runs on
                    // the main thread, which would otherwise wait for its own continuation.
                    var apiInfo = Task.Run(() => SAASHelper.AttemptGetApiInfo()).GetAwaiter().GetResult();
                    // When no API info comes back, the config is posted without the SaaS fields.
                    if (apiInfo != null)
                    {
                        // Convert.ToDateTime throws FormatException on an unparsable Deployed
                        // string, which ends BeginTests before the config is posted.
                        config.SaaSApiDeployed = Convert.ToDateTime(apiInfo.APIInfo.Deployed);
                        config.SaaSApiVersion = apiInfo.APIInfo.Version;
                        config.SaaSApiResults = JsonConvert.SerializeObject(apiInfo);
                    }
                 }

                // The config is posted up to three times in total; the third attempt's result is
                // not checked, and Next runs whatever it returns.
                var configResult = await BackendHelper.PostRunScenarioConfig(runScenario1up, config);
                if (!configResult.Success)
                {
                    TimerManager.Delay(500, 1500);
                    configResult = await BackendHelper.PostRunScenarioConfig(runScenario1up, config);
                    if (!configResult.Success)
                    {
                        TimerManager.Delay(500, 1500);
                        await BackendHelper.PostRunScenarioConfig(runScenario1up, config);
                    }
                }

                // Starts the first scenario; later scenarios are started from the result handlers,
                // not from here.
                await Next();
            }
            catch { }
        }

        /// <summary>
        /// Runs one step of the scenario loop. If every scenario is at 0, it posts the final
        /// result, clears history, relabels the user, clears App.TestHarnessIsRunning and restores
        /// the main page. Otherwise it runs the first scenario with tries left.
        /// </summary>
        public async Task Next()
        {
            try
            {
                // All returns true on an empty dictionary, so a harness built with no scenarios
                // goes straight to the final result.
                if (scenarioStatus.All(a => a.Value == 0)) // all done?
                {
                    // Like the config post, up to three attempts, with the last result unchecked.
                    var finalResult = await BackendHelper.PostRunScenarioResult(runScenario1up);
                    if (!finalResult.Success)
                    {
                        TimerManager.Delay(500, 1500);
                        finalResult = await BackendHelper.PostRunScenarioResult(runScenario1up);
                        if (!finalResult.Success)
                        {
                            TimerManager.Delay(500, 1500);
                            await BackendHelper.PostRunScenarioResult(runScenario1up);
                        }
                    }

                    // Clear the user data libraries
                    App.Database.ClearIDFAndPHEHistories();

                    var user = App.Database.GetUserDemographic();
                    if (user != null)
                    {
                        var hbdName = $"HBD# {user.LanvilorID}, Run {_numScenariosRun}, Scen {runScenario1up} DONE";
                        user.CallMeThis = hbdName;
                        App.Database.UpdateUserDemographic(user);
                    }

                    // Cleared only here, when every scenario is finished; a run that stops early
                    // leaves it as it was.
                    App.TestHarnessIsRunning = false;

                    ((App)App.Current).RestoreMasterDetailPageToMainPage("TestHarness-Next");
                    // Returning here matters: past this point First would throw, because no entry
                    // is above 0.
                    return;
                }

                // Dictionary enumeration order decides which pending scenario runs next; a
                // scenario that failed is picked again until its tries reach 0.
                var myPair = scenarioStatus.First(f => f.Value > 0);
                var scenario = myPair.Key;

                // Each scenario starts from empty IDF and PHE histories so data from the previous
                // scenario cannot affect it.
                App.Database.ClearIDFAndPHEHistories();

                // Get all the IDFs first
                PopulateUserIDFHistory(scenario.IDFs);

                // Perform specific scenario op
                switch (scenario.CDorUD)
                {
                    // The GUI path swaps the main page. The summary screen that ends the entry
                    // hands the result back through PostBackResult, which calls Next.
                    case "CD": // this guy calculates a dose
                        // If we're here, then there is a CD scenario definition, so only 1 PHE for this scenario. 
                        // Just get the dose as another part of the test harness running itself.
                        // if we have a return value defined, run the test via GUI, otherwise automatically.
                        if (scenario.ReturnValue >= 0)
                            EnterPHEViaGUIAsync(scenario);
                        else
                            await EnterPHEBypassingGUI(scenario);
                        // Neither branch updates scenarioStatus here; that happens once
                        // PostBackResult gets a reply.
                        break;
                    case "UD": // this guy updates a dosage
                        // The whole PHE list is stored, including the last entry, which is also
                        // used to build the request below.
                        PopulateUserPHEHistory(scenario.PHEs);

                        // The cloud copy of the state is reset and waited on before UpdateDosage
                        // runs, so both sides see the same history.
                        if (titrationLocation == TitrationLocation.InCloud)
                            PopulateSaaSUserData(scenario);

                        // Only last PHE in list for UD
                        var lastPHE = scenario.PHEs.Last();

                        // The 1-up event number is cast straight to the enum, so it must match the
                        // enum's numeric values.
                        var eventType = (Lanvilor.dNav.Interfaces.General.PatientHistoryEventType)lastPHE.GlucoseEventType1up;

                        // Nullable source values become 0 before the short cast. Values outside
                        // the short range wrap instead of throwing, since this is not a checked
                        // context.
                        var request = new UpdateDosageRequest
                        {
                            Carbs = (short)(lastPHE.Carbs ?? 0),
                            EventType = eventType,
                            Dose = (short)(lastPHE.RecommendedDose ?? 0),
                            RecommendedDose = (short)(lastPHE.RecommendedDose ?? 0),
                            Glucose = (short)lastPHE.GlucoseMgPerDl,
                            TimeOfReading = scenario.NowDtm, // this is the time on the phone when the update dosage is called
                            PHETimestamp = lastPHE.Timestamp, // this is the time the user select when doing the update dosage
                            TitrationLocation = App.Database.GetUserDemographic().TitrationLocation
                        };

                        // The regimen of the last scenario IDF decides which request fields stay
                        // set; an empty IDF list throws here and the catch ends this step.
                        var actualRegimen = (Lanvilor.dNav.Interfaces.General.Regimen)scenario.IDFs.Last().Regimen;

                        // If we're entering an event that doesn't use a dose, correct for it here.
                        // The values in the scenario are used in other places and not the same thing
                        // as the request values.
                        if (!Constants.IsDosingEventForRegimen(eventType, actualRegimen))
                        {
                            // Dose and RecommendedDose are cleared together whenever the event is
                            // not a dosing event for the regimen.
                            request.Dose = null;
                            request.RecommendedDose = null;
                        }

                        // Carbs stay in the request only for Regimen4; every other regimen sends
                        // null.
                        if (actualRegimen != Lanvilor.dNav.Interfaces.General.Regimen.Regimen4)
                        {
                            request.Carbs = null;
                        }

                        // Runs synchronously, so result is complete before the IDFs are copied out
                        // of it.
                        var result = TitrationRelay.UpdateDosageAsyncREALLYSYNC(request);

                        var idfDTOs = new List<IdfDTO>();

                        // A null result or null AIDFs yields an empty list, not null, so the
                        // posted result always carries a list on this path.
                        if (result?.AIDFs != null)
                        {
                            foreach (var resultIDF in result.AIDFs)
                            {
                                idfDTOs.Add(new IdfDTO
                                {
                                    Scenario1up = scenario.Scenario1up,
                                    Timestamp = resultIDF.Timestamp,
                                    Regimen = (int)resultIDF.Regimen,
                                    IsExternal = resultIDF.IsExternalIdf,
                                    IsPartial = resultIDF.IsPartialIdf,
                                    BasalDrug1up = resultIDF.LongActingInsulinDrugType,
                                    BolusDrug1up = resultIDF.ShortActingInsulinDrugType,
                                    PreMixedDrug1up = resultIDF.PremixedInsulinDrugType,
                                    LongActingDose = resultIDF.LongActingDose,
                                    BreakfastDose = resultIDF.BreakfastDose,
                                    LunchDose = resultIDF.LunchDose,
                                    DinnerDose = resultIDF.DinnerDose,
                                    CorrectionFactor = resultIDF.CorrectionFactor,
                                    BreakfastCarbRatio = resultIDF.BreakfastCarbRatio,
                                    LunchCarbRatio = resultIDF.LunchCarbRatio,
                                    DinnerCarbRatio = resultIDF.DinnerCarbRatio
                                });
                            }
                        }

                        // When result or its Result is null, 255 is reported as the return value.
                        await PostBackResult(scenario.Scenario1up, lastPHE, idfDTOs, result?.Result ?? 255);
                        // A CDorUD value other than "CD" or "UD" matches no case, so nothing posts
                        // a result and nothing schedules another Next.
                        break;
                }
            }
            catch {}
        }

        /// <summary>
        /// Builds a NewStateDTO from the scenario's history and has the SaaS side reset to it,
        /// waiting for completion. Any exception is swallowed, so UpdateDosage then runs against
        /// whatever state the cloud already had.
        /// </summary>
        private void PopulateSaaSUserData(ScenarioDTO scenario)
        {
            try
            {
                var allIDFs = new List<IdfDTOSaaS>();
                // Only IDFs whose IsResultOfTitration equals false are sent; any other IDF is left
                // out of the cloud state.
                foreach (var idf in scenario.IDFs)
                {
                    // Inside this block, a null IsPartial is treated as not partial, so the IDF
                    // is sent as a full update.
                    if (idf.IsResultOfTitration == false)
                    {
                        var saaSIDF = new IdfDTOSaaS
                        {
                            BreakfastCarbRatio = idf.BreakfastCarbRatio,
                            BreakfastDose = idf.BreakfastDose,
                            CorrectionFactor = (int?)idf.CorrectionFactor,
                            DinnerCarbRatio = idf.DinnerCarbRatio,
                            DinnerDose = idf.DinnerDose,
                            IsExternalIdf = idf.IsExternal,
                            IsFullUpdate = !(idf.IsPartial ?? false),
                            IsIgnoreMe = false,
                            LongActingDose = idf.LongActingDose,
                            LongActingDrugType = idf.BasalDrug1up,
                            LunchCarbRatio = idf.LunchCarbRatio,
                            LunchDose = idf.LunchDose,
                            PreMixedDrugType = idf.PreMixedDrug1up,
                            Regimen = idf.Regimen,
                            ShortActingInsulinDrugType = idf.BolusDrug1up,
                            Timestamp = idf.Timestamp
                        };
                        allIDFs.Add(saaSIDF);
                    }
                }

                var allPHEs = new List<PheDTOSaaS>();
                // All PHEs except the last are sent; the last one goes to the cloud as the
                // UpdateDosage request, not as history.
                foreach (var phe in scenario.PHEs)
                {
                    // The object casts force a reference comparison, so only the last instance is
                    // skipped even if another PHE has equal values. Last is re-evaluated on every
                    // pass, and an empty list simply skips the loop.
                    if ((object)phe != (object)scenario.PHEs.Last())
                    {
                        // Dose takes RecommendedDose too. Enum.GetName yields null for a number
                        // that is not a defined event type.
                        var saaSPHE = new PheDTOSaaS
                        {
                            Carbs = phe.Carbs,
                            Dose = phe.RecommendedDose,
                            Glucose = phe.GlucoseMgPerDl,
                            RecommendedDose = phe.RecommendedDose,
                            Timestamp = phe.Timestamp,
                            Type = Enum.GetName(typeof(Lanvilor.dNav.Interfaces.General.PatientHistoryEventType),
                                phe.GlucoseEventType1up)
                        };
                        allPHEs.Add(saaSPHE);
                    }
                }
                
                var newState = new NewStateDTO
                {
                    LanvilorID = lanvilorID,
                    Scenario1up = scenario.Scenario1up,
                    ExtraData = scenario.TestNumber,
                    IDFs = allIDFs,
                    PHEs = allPHEs
                };
                // Waited on synchronously, on a worker thread as above, so the reset finishes
                // before the UpdateDosage call.
                Task.Run(() => SAASHelper.ConfigResetState(newState)).GetAwaiter().GetResult();
            }
            catch {}
        }

        /// <summary>
        /// Replaces the main page with the glucose entry flow for the scenario's first PHE and
        /// returns at once. It does not wait for the user or the result.
        /// </summary>
        private void EnterPHEViaGUIAsync(ScenarioDTO scenario)
        {
            try
            {
                // Only the first PHE is entered; an empty list throws and the catch leaves the
                // current page in place.
                var phe = scenario.PHEs.First();
                // Nullable carbs become 0. ScreenSequence "T" and Scenario1up are how the entry
                // screens recognise a harness run.
                var enterBGVM = new Model.GlucoseEntryModel
                {
                    ScreenSequence = "T",   // used to undo navigation specifically here
                    IsDemoScenario = true,
                    Scenario1up = scenario.Scenario1up,
                    IsFromCloud = false,
                    Glucose = (short)phe.GlucoseMgPerDl,
                    EntryDateTime = phe.Timestamp,
                    EntryEvent = (Lanvilor.dNav.Interfaces.General.PatientHistoryEventType)phe.GlucoseEventType1up,
                    Carbs = (short)(phe.Carbs ?? 0)
                };
                var enterBGPage = new Screens.BGReading.EnterGlucoseDateTimePage(enterBGVM);
                var navPageForE1toE4 = new NavigationPage(enterBGPage);
                // The page keeps a reference to its own NavigationPage so later screens in the
                // flow can push onto it.
                enterBGPage.SetMyNavigationPage(navPageForE1toE4);

                // The page swap is marshalled to the main thread because Next can be reached from
                // a timer callback.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    ((App)App.Current).MainPage = navPageForE1toE4;
                });
            }
            catch { }
        }

        /// <summary>
        /// Calculates the dose for the scenario's first PHE directly, without screens, and reports
        /// it with no IDFs.
        /// </summary>
        private async Task EnterPHEBypassingGUI(ScenarioDTO scenario)
        {
            try
            {
                // The dose is calculated against the newest IDF in the database, which Next has
                // just filled from the scenario.
                var activeIDF = App.Database.GetMostRecentIDF();

                var phe = scenario.PHEs.First();

                var recommendedDoseResult = TitrationRelay.CalculateDoseAsyncREALLYSYNC(new CalculateDoseRequest
                {
                    Glucose = (short)phe.GlucoseMgPerDl,
                    Carbs = (short)(phe.Carbs ?? 0),
                    EventType = (Lanvilor.dNav.Interfaces.General.PatientHistoryEventType)phe.GlucoseEventType1up,
                    ActiveIDF = activeIDF,
                    TimeOfReading = scenario.NowDtm
                });

                // Writes the dose back into the scenario's own PHE object, so the posted PHE
                // carries it as its RecommendedDose.
                phe.RecommendedDose = recommendedDoseResult.Dose;

                // Null IDFs here, unlike the UD path, which always sends a list.
                await PostBackResult(scenario.Scenario1up, phe, null, recommendedDoseResult.Dose);
            }
            catch { }
        }

        /// <summary>
        /// This converts IdfDTOs into a proper IDF and adds them to the database 
        /// </summary>
        /// <param name="idfHistory">The idf history.</param>
        public static void PopulateUserIDFHistory(IEnumerable<IdfDTO> idfHistory)
        {
            try
            {
                // Each DTO becomes one row. A throw part way through leaves the earlier rows added
                // and silently skips the rest.
                foreach (var idfDTO in idfHistory) // oldest to newest
                {
                    // Missing drug types and doses become 0. Both sync timestamps are set to now,
                    // so these rows are stored as already synced.
                    var idf = new Database.IDF
                    {
                        Regimen = (Lanvilor.dNav.Interfaces.General.Regimen)idfDTO.Regimen,
                        IsResultOfTitration = idfDTO.IsResultOfTitration,
                        IsExternalIdf = idfDTO.IsExternal,
                        IsPartialIdf = idfDTO.IsPartial ?? false,
                        LongActingInsulinDrugType = idfDTO.BasalDrug1up ?? 0,
                        ShortActingInsulinDrugType = idfDTO.BolusDrug1up ?? 0,
                        PremixedInsulinDrugType = idfDTO.PreMixedDrug1up ?? 0,
                        LongActingDose = (short)(idfDTO.LongActingDose ?? 0),
                        BreakfastDose = (short)(idfDTO.BreakfastDose ?? 0),
                        LunchDose = (short)(idfDTO.LunchDose ?? 0),
                        DinnerDose = (short)(idfDTO.DinnerDose ?? 0),
                        CorrectionFactor = (short)(idfDTO.CorrectionFactor ?? 0),
                        BreakfastCarbRatio = (short)(idfDTO.BreakfastCarbRatio ?? 0),
                        LunchCarbRatio = (short)(idfDTO.LunchCarbRatio ?? 0),
                        DinnerCarbRatio = (short)(idfDTO.DinnerCarbRatio ?? 0),
                        Timestamp = idfDTO.Timestamp,
                        SyncedToServerUTC = System.DateTime.UtcNow,
                        SyncedToServerSaaSUTC = System.DateTime.UtcNow
                    };
                    App.Database.AddIDF(idf);
                }
            }
            catch { }
        }

        /// <summary>
        /// This converts PheDTOs into a proper PHE and adds them to the database 
        /// </summary>
        /// <param name="pheHistory">The phe history.</param>
        public static void PopulateUserPHEHistory(IEnumerable<PheDTO> pheHistory)
        {
            try
            {
                // A throw part way through leaves the earlier PHEs stored and skips the rest.
                foreach (var pheDTO in pheHistory) // oldest to newest
                {
                    // HasBeenUsedWithUpdateDosage is true and IsWaitToSendBcNotFinalizedYet is
                    // false, so these seeded events are stored as already processed.
                    var phe = new Database.PHE
                    {
                        Carbs = (short)(pheDTO.Carbs ?? 0),
                        EventType = (Lanvilor.dNav.Interfaces.General.PatientHistoryEventType)pheDTO.GlucoseEventType1up,
                        Glucose = (short)pheDTO.GlucoseMgPerDl,
                        Timestamp = pheDTO.Timestamp,
                        HasBeenUsedWithUpdateDosage = true, 
                        IsWaitToSendBcNotFinalizedYet = false
                    };
                    App.Database.AddPHE(phe);
                }
            }
            catch { }
        }

        /// <summary>
        /// Called by the bypass and UD paths and, per the comment in Next, by the GUI summary
        /// screen. It posts one scenario's outcome and passes the reply to the matching handler,
        /// which schedules the next step.
        /// </summary>
        public async Task PostBackResult(int scenario1up, PheDTO pheDTO, List<IdfDTO> idfDTOs, int returnValue)
        {
            try
            {
                var resultDTO = new ResultDTO
                {
                    PHE = pheDTO,
                    IDFs = idfDTOs,
                    ReturnValue = returnValue
                };

                // The main page is restored below whether or not this post succeeded.
                var result = await BackendHelper.PostScenarioResult(scenario1up, runScenario1up, resultDTO);

                ((App)App.Current).RestoreMasterDetailPageToMainPage("TestHarness-PostBackResult");

                // result.Result is handed to the handlers as a scenario number, and they look it
                // up in scenarioStatus. If it matches no scenario, First throws, the catch
                // swallows it, and Next is never scheduled.
                if (result.Success)
                    OnPostScenarioResultSuccess(result.Result);
                else
                    OnPostScenarioResultFailure(result.Result);
            }
            catch { }
        }

        private void OnPostScenarioResultSuccess(int scenario1up)
        {
            try
            {
                // The first scenario with that number is marked; scenarios sharing a number would
                // all resolve to that one entry.
                var key = scenarioStatus.
                    First(f => f.Key.Scenario1up == scenario1up).Key;
                // Once every entry reaches 0, Next posts the final result.
                scenarioStatus[key] = 0;  // 0 = successful test

                // Next is scheduled on the shared timer instead of being awaited here.
                TimerManager.Shared.StartTimer(0.015, async () =>
                {
                    await Next();
                }, false);
            }
            catch { }
        }

        /// <summary>
        /// Uses up one try of the scenario and schedules Next, which picks the same scenario again
        /// while it has tries left.
        /// </summary>
        private void OnPostScenarioResultFailure(int scenario1up)
        {
            try
            {
                var key = scenarioStatus.
                    First(f => f.Key.Scenario1up == scenario1up).Key;
                var value = scenarioStatus[key];

                // Negative counts are flipped before the decrement, so -2 becomes 2 and then 1.
                if (value < 0)
                    value = -value; // normalize to be the positive number of tries left
                // From 3 the count goes 3 to 2 to 1 to 0. At 0 the scenario counts as finished,
                // the same as a success, and Next moves on.
                value--; // how many tries remaining

                scenarioStatus[key] = value;

                TimerManager.Shared.StartTimer(0.015, async () =>
                {
                    await Next();
                }, false);
            }
            catch { }
        }
    }
}
