/*
 * Runs background work that titrates local PHE records through TitrationRelay, posts unsynced PHEs
 * and IDFs to the backend, and posts chosen subsets of the local database as debug dumps. The
 * public starters all go through TryToSendWaitingPHEsAndIDFsAndDebugDBToServer_Starter. It records
 * one send loop in the shared static CancellationTokenSource and Task fields and starts a new loop
 * only when none is recorded or the recorded one has faulted. It also launches a separate,
 * untracked dump task when asked. The send loop titrates, then syncs PHEs and IDFs on a timer
 * until a deadline passes or enough clean passes are made. A static Mutex keeps the
 * fire-and-forget titration entry and the loop from titrating at the same time.
 */
namespace dNav.Network
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using Lanvilor.dNav.Interfaces.UpdateDosage;
    using TitrationIntegrationHelper;

    /// <summary>
    /// Holds only static members, so all callers share one titration mutex and one tracked send
    /// loop.
    /// </summary>
    internal class HeartbeatHelper
    {
        /// <summary>
        /// Tag passed as the class argument of every App.DB.Log and LogDebugIf call made here.
        /// </summary>
        private static readonly string CLASS = "HeartbeatHelper";
        /// <summary>
        /// Shared by every DoAnyNeededTitrating caller. A Mutex belongs to the thread that took it,
        /// which is why that method takes and releases it within one synchronous call.
        /// </summary>
        private static readonly Mutex titrateMutex = new Mutex();
        /// <summary>
        /// A non-null value means a send loop is recorded as running. _Starter sets it, and the
        /// loop clears it when it ends normally. Its token cancels the loop's delays and ends the
        /// loop's while condition.
        /// </summary>
        private static CancellationTokenSource _ctsPHEnIDFthread = null;
        /// <summary>
        /// The Task of the recorded send loop. _Starter reads its Status to tell a faulted loop,
        /// which must be replaced, from one that is still alive.
        /// </summary>
        private static Task _taskPHEnIDFthread = null;

        /// <summary>
        /// The body is empty, so each DBG_HELPER call only builds its message string and has no
        /// other effect.
        /// </summary>
        private static void DBG_HELPER(string msg)
        {
        }

        /// <summary>
        /// Returns at once. The titration runs on a thread-pool task, so the synchronous titration
        /// relay never blocks the caller's thread.
        /// </summary>
        public static void TitrateAnyUntitratedPHEs()
        {
            string ME = "TitrateAnyUntitratedPHEs";
            if (App.TestHarnessIsRunning)
            {
                return;
            }

            // Nothing awaits this task, so any exception must be caught inside it. The catch below
            // logs it as Critical.
            Task.Run(() =>
            {
                try
                {
                    DoAnyNeededTitrating(App.Database, ME);
                }
                catch (Exception ee)
                {
                    string msg = $"TitrateAnyUntitratedPHEs caught exception: {ee}";
                    App.DB.Log(CLASS, nameof(TitrateAnyUntitratedPHEs), Database.Severity.Critical, msg);
                }
            });
        }

        /// <summary>
        /// This must run on a thread other than the Main UI thread, as Sync http interface will freeze the program.
        /// </summary>
        /// <param name="theDB"></param>
        /// <returns></returns>
        private static bool DoAnyNeededTitrating(Database.dNavDatabase theDB, string debugMsg)
        {
            // Tracks whether WaitOne succeeded, so the finally block releases only a mutex this
            // call actually owns.
            bool mutexWasTaken = false;
            // Starts true and turns false only when TryUpdateDosage reports failure. A caught
            // exception is logged but does not change it.
            bool handledCleanly = true;
            if (App.TestHarnessIsRunning)
            {
                return handledCleanly;
            }

            try
            {
                // Blocks with no timeout until any other titration run finishes. Two runs
                // therefore never read the same untitrated PHEs and submit them twice.
                titrateMutex.WaitOne(); // serialize my work
                mutexWasTaken = true;
                
                // Loads the PHEs the database reports as untitrated. TryUpdateDosage still skips
                // any whose HasBeenUsedWithUpdateDosage flag is set.
                List<Database.PHE> phesToTitrate = theDB.GetUnTitratedPHEs();
                DBG_HELPER($"{debugMsg}: {phesToTitrate.Count}");

                if (phesToTitrate.Count > 0)
                {
                    ApiResponse tupResults = TryUpdateDosage(theDB, phesToTitrate);
                    if (!tupResults.Success)
                    {
                        handledCleanly = false;
                        // don't log, it's done inside
                    }
                }
            }
            catch (Exception ee)
            {
                string msg = $"DoAnyNeededTitrating (called from {debugMsg}) caught exception: {ee}";
                App.DB.Log(CLASS, nameof(DoAnyNeededTitrating), Database.Severity.Critical, msg);
            }
            finally
            {
                // Releasing on the same thread that called WaitOne is required for a Mutex.
                // Keeping the release in finally frees the mutex after an exception too.
                if (mutexWasTaken) { titrateMutex.ReleaseMutex(); }
            }

            return handledCleanly;
        }

        /// <summary>
        /// Uses the timings from ConfigConstants and dumps only the daily app-use and level-1/2/3
        /// message-log subsets. The dump is marked as not requested by the server.
        /// </summary>
        public static void TryToSendWaitingPHEsAndIDFsAndDebugDBToServer() // defaults
        {
            TryToSendWaitingPHEsAndIDFsAndDebugDBToServer_Starter(
                ConfigConstants.SendPHEsIDFsAndDB_AfterXSeconds,
                ConfigConstants.SendPHEsIDFsAndDB_EveryXSeconds,
                ConfigConstants.SendPHEsIDFsAndDB_TryForXSeconds,
                ConfigConstants.SendPHEsIDFsAndDB_XRedundantTries,
                true,
               Common.Models.UserDTO.SUBSET_APP_USE_DAILY | Common.Models.UserDTO.SUBSET_MSG_LOG_1Fat2Crit3Err,
               false
                );
        }
        /// <summary>
        /// This will call the version that passes along the specificSubset to the TryToDebugDumpDBToServer method.
        /// </summary>
        /// <param name="specificSubsetToDebugDumpAsWell"></param>
        /// <param name="didServerRequestTheDump"></param>
        public static void TryToSendWaitingPHEsAndIDFsAndDebugDBToServer(int specificSubsetToDebugDumpAsWell, bool didServerRequestTheDump)
        {
            // Same timings as the parameterless overload, but the caller chooses the dump bits. A
            // value of 0 makes TryToDebugDumpDBToServer_Work dump its full-DB bit set.
            TryToSendWaitingPHEsAndIDFsAndDebugDBToServer_Starter(
                ConfigConstants.SendPHEsIDFsAndDB_AfterXSeconds,
                ConfigConstants.SendPHEsIDFsAndDB_EveryXSeconds,
                ConfigConstants.SendPHEsIDFsAndDB_TryForXSeconds,
                ConfigConstants.SendPHEsIDFsAndDB_XRedundantTries,
                true,
                specificSubsetToDebugDumpAsWell,
                didServerRequestTheDump
                );
        }
        /// <summary>
        /// Starts sending right away, and dumps the full DB as well.
        /// </summary>
        /// <param name="didServerRequestTheDump"></param>
        public static void TryToImmediatelyDumpDBbcStartupFailing(bool didServerRequestTheDump)
        {
            // Starts at once and retries every 3 seconds for up to 5*60 = 300 seconds, with 5
            // redundant attempts. Subset 0 makes the dump worker select its full-DB bit set.
            TryToSendWaitingPHEsAndIDFsAndDebugDBToServer_Starter(
                0,
                3,
                5*60,
                5,
                true,
                0,
                didServerRequestTheDump
                );
        }
        /// <summary>
        /// Same immediate timings as the overload above, but the dump is limited to the given
        /// subset bits.
        /// </summary>
        public static void TryToImmediatelyDumpDBbcStartupFailing(int limitDumpToThisSpecificSubset, bool didServerRequestTheDump)
        {
            TryToSendWaitingPHEsAndIDFsAndDebugDBToServer_Starter(
                0, 3, 5 * 60, 5, true,
                limitDumpToThisSpecificSubset, didServerRequestTheDump);
        }

        /// <summary>
        /// Every public overload ends here. The send loop and the optional dump are started
        /// independently, so a request can be ignored for the send loop and still schedule a dump.
        /// </summary>
        private static void TryToSendWaitingPHEsAndIDFsAndDebugDBToServer_Starter(
            double startAfterXSecs, double tryEveryXSeconds, double tryForXSecondsTotal, int redundantAttempts,
            bool alsoDumpDBSubset, int specificSubsetToDebugDump, bool didServerRequestTheDump)
        {
            if (App.TestHarnessIsRunning)
            {
                return;
            }
            
            // A recorded loop is only replaced if its Task has faulted. A running or waiting loop
            // is left alone, and this call's timing arguments are not applied to it.
            if (_ctsPHEnIDFthread != null)
            {
                // If it's faulted, say so, then release and re-start -- otherwise just continue w/existing thread
                if (_taskPHEnIDFthread.Status == TaskStatus.Faulted)
                {
                    // Builds one log entry from the AggregateException: its message, the
                    // inner-exception count, and each inner exception's message and stack trace.
                    string msg = "TryToSendWaitingPHEsAndIDFsAndDebugDBToServer exception: ";
                    AggregateException aex = _taskPHEnIDFthread.Exception;
                    if (aex != null)
                    {
                        msg += $"ex={aex.Message}, #InnerEx={aex.InnerExceptions.Count}\n";
                        for (int i = 0; i < aex.InnerExceptions.Count; i++)
                        {
                            msg += $"InnerEx{i}msg={aex.InnerExceptions[i].Message}\n";
                            msg += $"InnerEx{i}st={aex.InnerExceptions[i].StackTrace}\n";
                        }
                    }
                    App.DB.Log(CLASS, nameof(TryToSendWaitingPHEsAndIDFsAndDebugDBToServer), Database.Severity.Critical, msg);
                    // Clearing both fields lets the check below start a fresh loop in this same
                    // call.
                    _taskPHEnIDFthread = null;
                    _ctsPHEnIDFthread = null;
                }

                DBG_HELPER($"EXITING TryToSendWaitingPHEsAndIDFsAndDebugDBToServer b/c ALREADY RUNNING");
            }

            // Reached with a null field either because no loop was recorded or because a faulted
            // one was just cleared.
            if (_ctsPHEnIDFthread == null)
            {
                // The new source must be assigned before the worker starts, because the worker
                // reads _ctsPHEnIDFthread.Token for its delays and loop test.
                _ctsPHEnIDFthread = new CancellationTokenSource();
                _taskPHEnIDFthread = TryToSendWaitingPHEsAndIDFsAndDebugDBToServer_Work(
                    startAfterXSecs,
                    tryEveryXSeconds,
                    tryForXSecondsTotal,
                    redundantAttempts
                    );
            }
            else
            {
                DBG_HELPER("NOTE: THIS REQUEST TO SEND IS BEING IGNORED");
            }

            // Every caller in this class passes true. Each dump runs as its own Task, not recorded
            // in the static fields, so several dumps can be in flight at once.
            if (alsoDumpDBSubset)
            {
                TryToDebugDumpDBToServer(
                        startAfterXSecs,
                        tryEveryXSeconds,
                        tryForXSecondsTotal,
                        redundantAttempts,
                        specificSubsetToDebugDump,
                        didServerRequestTheDump
                        );
            }
        }

        /// <summary>
        /// Returns the Task.Run task at once. The lambda runs the timed loop, and _Starter keeps
        /// the task to check for faults on a later call.
        /// </summary>
        private static Task TryToSendWaitingPHEsAndIDFsAndDebugDBToServer_Work(
            double startAfterXSecs, double tryEveryXSeconds, double tryForXSecondsTotal, int redundantAttempts)
        {
            string ME = "TryToSendWaitingPHEsAndIDFsAndDebugDBToServer_Work";
            return Task.Run(async () =>
            {
                if (App.TestHarnessIsRunning)
                {
                    return;
                }
                // The deadline is taken when the task starts, before the initial delay. The start
                // delay therefore counts against tryForXSecondsTotal.
                DateTime stopNow = DateTime.UtcNow.AddSeconds(tryForXSecondsTotal);
                DBG_HELPER($"TryToSendWaitingPHEsAndIDFsAndDebugDBToServer_Work(run in {startAfterXSecs} every {tryEveryXSeconds} till {stopNow}");

                Database.dNavDatabase theDB = App.Database;
                Database.UserDemographic myDemog = theDB.GetUserDemographic();

                // Only delayed starts titrate before waiting. The immediate-dump overloads pass 0,
                // so they skip this and titrate on the loop's first pass.
                if (startAfterXSecs > 0)
                {
                    // Start by calling /titrate if any reside locally:
                    if (myDemog.AlgorithmRunLocation == 1)
                    {
                        // A failure here is not acted on, because the loop below titrates again on
                        // every pass.
                        if (DoAnyNeededTitrating(theDB, debugMsg: ME + ".AboveLoop") == false)
                        {
                            DBG_HELPER("PHEs failed to send to titration engine");
                            // Whatever, no reason to NOT send PHEs and/or debugDB just because titration failed.
                        }
                    }
                }

                // The delay's token cancels the wait. The empty ContinueWith turns a cancelled
                // delay into a normal completion, so awaiting it never throws
                // TaskCanceledException.
                await Task
                    .Delay((int)(startAfterXSecs * 1000), _ctsPHEnIDFthread.Token)
                    .ContinueWith(task => { });

                // Ends on cancellation or at the deadline. A clean pass with no redundant attempts
                // left also breaks out early.
                while (!_ctsPHEnIDFthread.IsCancellationRequested && DateTime.UtcNow < stopNow)
                {
                    if (App.TestHarnessIsRunning)
                    {
                        return;
                    }
                    DBG_HELPER($"Gonna check for stuff to send: {DateTime.UtcNow}");
                    // Starts true. Any failed titration, PHE sync or IDF sync in this pass turns
                    // it false, and then the pass does not count toward finishing.
                    bool canExit = true;

                    if (DoAnyNeededTitrating(theDB, debugMsg: ME + ".InLoop") == false)
                    {
                        canExit = false;
                        DBG_HELPER("PHEs failed to send to titration engine");
                    }

                    // Read after titration, so PHE changes written by TryUpdateDosage in this pass
                    // go out in the same sync.
                    List<Database.PHE> phesUnsynced = theDB.GetUnsyncedPHEs(); // what's locally pending that I'll migrate to the cloud now.
                    DBG_HELPER($"PHEs to send: {phesUnsynced.Count}");
                    if (phesUnsynced.Count > 0)
                    {
                        ApiResponse response = await SyncPHEsFromPhoneToCloud(theDB, phesUnsynced);
                        if (!response.Success)
                        {
                            canExit = false;
                            DBG_HELPER("PHEs failed to send");
                        }
                    }

                    // Also read after titration, so IDFs created by SaveResultIDF in this pass are
                    // included.
                    List<Database.IDF> idfsUnsynced = theDB.GetUnsyncedIDFs();
                    DBG_HELPER($"IDFs to send: {idfsUnsynced.Count}");
                    if (idfsUnsynced.Count > 0)
                    {
                        ApiResponse response = await SyncIDFsFromPhoneToCloud(theDB, idfsUnsynced);
                        if (!response.Success)
                        {
                            canExit = false;
                            DBG_HELPER("IDFs failed to send");
                        }
                    }

                    // A clean pass with redundantAttempts still above 0 uses one up and keeps
                    // looping. Failed passes use none. For example, redundantAttempts = 5 needs
                    // six clean passes before the break, time permitting.
                    if (canExit)
                    {
                        if (redundantAttempts > 0)
                        {
                            DBG_HELPER($"Still have {redundantAttempts} redundant attempts to try, so will stay and do that");
                            redundantAttempts--;
                        }
                        else
                        {
                            DBG_HELPER($"Exiting {nameof(TryToSendWaitingPHEsAndIDFsAndDebugDBToServer_Work)}()");
                            break;
                        }
                    }

                    // Wait x seconds until armed to check for new PHEs or IDFs
                    await Task
                        .Delay((int)(tryEveryXSeconds * 1000), _ctsPHEnIDFthread.Token)
                        .ContinueWith(task => { });
                }
                // Clearing both fields marks that no loop is running, so the next _Starter call
                // starts a new one.
                _ctsPHEnIDFthread = null;
                _taskPHEnIDFthread = null;
                DBG_HELPER("reset _ctsPHEnIDFthread, _taskPHEnIDFthread to null");
            });
        } // TryToSend...ToServer_Work()

        /// <summary>
        /// Sends PHEs one at a time in list order and stops at the first failure. PHEs already sent
        /// keep their SyncedToServerUTC stamp, and the rest are left for a later pass.
        /// </summary>
        private static async Task<ApiResponse> SyncPHEsFromPhoneToCloud(Database.dNavDatabase theDB, List<Database.PHE> PHEsToSend)
        {
            if (App.TestHarnessIsRunning)
            {
                return ApiResponse.Succeeded();
            }
            foreach (Database.PHE pheToSend in PHEsToSend)
            {
                ApiResponse phesendResponse =  await SyncPHEFromPhoneToCloud(theDB, pheToSend);
                if (!phesendResponse.Success)
                {
                    return ApiResponse.Failed();
                }
            }

            return ApiResponse.Succeeded();
        }

        /// <summary>
        /// Maps the PHE onto a GlucoseEventDTO and posts it. Carbs and both dose values are cast to
        /// int, and PushToPhoneStatus is chosen by IsIgnoreMe.
        /// </summary>
        private static async Task<ApiResponse> SyncPHEFromPhoneToCloud(Database.dNavDatabase theDB, Database.PHE unsyncedPHE)
        {
            Common.Models.GlucoseEventDTO pheBody = new Common.Models.GlucoseEventDTO
            {
                PushGlucose1up = unsyncedPHE.PushGlucose1up,
                GlucoseEventDtm = unsyncedPHE.Timestamp,
                GlucoseMgPerDl = unsyncedPHE.Glucose,
                GlucoseEventType1up = (int)unsyncedPHE.EventType,
                IsIgnoreMe = unsyncedPHE.IsIgnoreMe,
                PushToPhoneStatus = unsyncedPHE.IsIgnoreMe ? 194 : 193,
                R4_CarbsToBeEaten = ((int)unsyncedPHE.Carbs),
                DoseUnitsRecommended = ((int)unsyncedPHE.InsulinDoseRecommended),
                DoseUnitsTaken = ((int)unsyncedPHE.InsulinDose),
                AppFingerprint = dNav.App.AppFingerprint,
                ScreenSequence = unsyncedPHE.ScreenSequence,
                UpdateDosageCalledTimestampUTC = unsyncedPHE.UpdateDosageCalledTimestampUTC,
                UpdateDosageGeneratedIDFsCount = unsyncedPHE.UpdateDosageGeneratedIDFsCount,
                RowCreateDtmUTC_Phone = unsyncedPHE.RowCreateDtmUTC_Phone,
                RowUpdateDtmUTC_Phone = unsyncedPHE.RowUpdateDtmUTC_Phone,
            };
            pheBody.SetMyAIDF(unsyncedPHE.MyAIDF);

            // The user's LanvilorID is read from the demographic row on each call.
            if ((await BackendHelper.AttemptPostUserGlucose(theDB.GetUserDemographic().LanvilorID, pheBody)).Success)
            {
                DBG_HELPER($"Successfully syncd PHE with LocalID: {unsyncedPHE.LocalID}");
                // Only a successful post stamps and saves the PHE. A failed post leaves the local
                // row unchanged.
                unsyncedPHE.SyncedToServerUTC = DateTime.UtcNow;
                theDB.UpdatePHE(unsyncedPHE);
                return ApiResponse.Succeeded();
            }

            DBG_HELPER($"Failed to sync PHE with LocalID: {unsyncedPHE.LocalID}");
            return ApiResponse.Failed();
        }

        // IDF
        private static async Task<ApiResponse> SyncIDFsFromPhoneToCloud(Database.dNavDatabase theDB, List<Database.IDF> IDFsToSend)
        {
            foreach (Database.IDF IDFtoSend in IDFsToSend)
            {
                // Checked inside the loop, so it stops at the first IDF. An empty list falls
                // through to Succeeded without reaching this check.
                if (App.TestHarnessIsRunning)
                {
                    return ApiResponse.Succeeded();
                }

                var pushPrescriptionDTO = new Common.Models.PushPrescriptionDTO(IDFtoSend);
                Database.IDF IDFAfterSync = IDFtoSend;
                bool hadError = false;

                // The continuation reads task.Result. If the post task itself faults, that read
                // throws, the awaited continuation faults, and the exception leaves this method
                // and the send loop.
                await BackendHelper.AttemptPostPrescriptionAsync(theDB.GetUserDemographic().LanvilorID, IDFtoSend.PushPrescription1up, pushPrescriptionDTO).ContinueWith(task =>
                {
                    if (task.Result.Success)
                    {
                        DBG_HELPER($"Successfully syncd IDF with LocalID: {IDFAfterSync.LocalID}");
                        IDFAfterSync.SyncedToServerUTC = DateTime.UtcNow;
                        theDB.UpdateIDF(IDFAfterSync);
                    }
                    else
                    {
                        hadError = true;
                        DBG_HELPER($"Failed to sync IDF with LocalID: {IDFAfterSync.LocalID}");
                    }
                });
                // hadError is set inside the continuation. The await above finishes only after the
                // continuation has run, so the value read here is final.
                if (hadError) { return ApiResponse.Failed(); }
            }
            return ApiResponse.Succeeded();
        }

        /// <summary>
        /// Returns Failed as soon as the relay gives a null result, leaving later PHEs untouched
        /// for the next run. Other unrecognised results skip only that PHE, which stays eligible
        /// for another try.
        /// </summary>
        private static ApiResponse TryUpdateDosage(Database.dNavDatabase theDB, List<Database.PHE> PHEsToTitrate)
        {
            foreach (Database.PHE pheToTitrate in PHEsToTitrate)
            {
                if (!pheToTitrate.HasBeenUsedWithUpdateDosage)
                {
                    UpdateDosageRequest reqUpdateTheDose = BuildUpdateDosageRequest(theDB, pheToTitrate);
                    // A blocking call. This is why every caller of DoAnyNeededTitrating runs on a
                    // background task.
                    UpdateDosageResult resUpdatedTheDose = TitrationRelay.UpdateDosageAsyncREALLYSYNC(reqUpdateTheDose);

                    if (resUpdatedTheDose == null)
                    {
                        return ApiResponse.Failed();        // no need to log - it's done internally
                    }

                    // Cloud titration stamps the new IDFs' SaaS sync time with now. Otherwise they
                    // get a DateTime with zero ticks.
                    DateTime setIDFsSaaSSyncTimeOrNull = reqUpdateTheDose.TitrationLocation == TitrationLocation.InCloud
                        ? DateTime.UtcNow : new DateTime(0);

                    // Counts the IDFs saved from this result. It is stored on the PHE as
                    // UpdateDosageGeneratedIDFsCount and is 0, 1 or 2.
                    int showAifsCountCreated = 0;
                    if (resUpdatedTheDose.Result == 1 /* Lanvilor.dNav.Interfaces.UpdateDosage.IResults.CODE_FOR_SUCCESS */ && resUpdatedTheDose.AIDFs != null)
                    {
                        if (resUpdatedTheDose.AIDFs.Count > 0)
                        {
                            // With two or more entries, the one at index 1 is saved before the one
                            // at index 0. Entries past index 1 are not saved.
                            if (resUpdatedTheDose.AIDFs.Count > 1)
                            {
                                IIdf snack = resUpdatedTheDose.AIDFs[1];
                                SaveResultIDF(theDB, snack, setIDFsSaaSSyncTimeOrNull);
                                showAifsCountCreated++;
                            }
                            IIdf idf = resUpdatedTheDose.AIDFs[0];
                            SaveResultIDF(theDB, idf, setIDFsSaaSSyncTimeOrNull);
                            showAifsCountCreated++;
                        }
                    }
                    else if (resUpdatedTheDose.Result == 255)
                    {
                        pheToTitrate.IsIgnoreMe = true;
                    }
                    
                    // Only results 0, 1 and 255 mark the PHE as used and persist it. For example,
                    // result 1 with two IDFs records the call time and a count of 2.
                    if (resUpdatedTheDose.Result == 0 || resUpdatedTheDose.Result == 1 || resUpdatedTheDose.Result == 255)
                    {
                        pheToTitrate.HasBeenUsedWithUpdateDosage = true;
                        pheToTitrate.UpdateDosageCalledTimestampUTC = DateTime.UtcNow;
                        pheToTitrate.UpdateDosageGeneratedIDFsCount = showAifsCountCreated;
                        theDB.UpdatePHE(pheToTitrate);
                    }
                }
            }
            return ApiResponse.Succeeded();
        }

        // Put all the simple-pass-throughs in here, then worry about handling the anomaly cases in TryUpdateDosage
        private static UpdateDosageRequest BuildUpdateDosageRequest(Database.dNavDatabase theDB, Database.PHE pHE)
        {
            UpdateDosageRequest factoryRequest = new UpdateDosageRequest()
            {
                Carbs = 		  (short)pHE.Carbs,
                Dose = 			  (short)pHE.InsulinDose,
                RecommendedDose = (short)pHE.InsulinDoseRecommended,
                EventType = 	  pHE.EventType,
                Glucose = 		  pHE.Glucose,
                TimeOfReading =	  pHE.Timestamp,
                PHETimestamp =    pHE.Timestamp,
                TitrationLocation = theDB.GetUserDemographic().TitrationLocation
            };
            // Only TimeOfReading moves forward. For example, a PHE at 08:00:00 yields
            // TimeOfReading 08:00:01, while PHETimestamp keeps 08:00:00.
            factoryRequest.TimeOfReading = factoryRequest.TimeOfReading.AddSeconds(1);     // offset by 1 for subsequent titration events, as requested.

            // Dose and RecommendedDose are sent only when Constants.IsDosingEventForRegimen
            // accepts this event type and regimen.
            if (!Constants.IsDosingEventForRegimen(pHE.EventType, pHE.Regimen))
            {
                factoryRequest.Dose = null;
                factoryRequest.RecommendedDose = null;
            }
            // Carbs are sent only for Regimen4. Every other regimen sends null carbs.
            if (pHE.Regimen != Lanvilor.dNav.Interfaces.General.Regimen.Regimen4)
            {
                factoryRequest.Carbs = null;
            }

            return factoryRequest;
        }

        /// <summary>
        /// Wraps a titration-produced IIdf as a local IDF, flagged as a titration result and
        /// stamped with the app fingerprint and creation time, then adds it. A null idf adds
        /// nothing.
        /// </summary>
        private static void SaveResultIDF(Database.dNavDatabase theDB, IIdf idf, DateTime setSaaSSyncTime)
        {
            if (idf != null)
            {
                Database.IDF myIDF = new Database.IDF(idf)
                {
                    IsResultOfTitration = true,
                    AppFingrprint = App.AppFingerprint,
                    RowCreateDtmUTC_Phone = DateTime.UtcNow,
                    SyncedToServerSaaSUTC = setSaaSSyncTime
                };
                theDB.AddIDF(myIDF);
            }
        }

        /// <summary>
        /// Runs a retry loop on its own Task.Run task. Its delays take no cancellation token, so
        /// the send loop's token does not stop it.
        /// </summary>
        public static Task TryToDebugDumpDBToServer(double startAfterXSecs, double tryEveryXSeconds, double tryForXSecondsTotal, int redundantAttempts,
                int specificSubset, bool didServerRequestTheDump)
        {
            return Task.Run(async () =>
            {
                if (App.TestHarnessIsRunning)
                {
                    return;
                }
                int numFailedAttempts = 0;

                // As in the send loop, the deadline covers the initial delay as well as the
                // retries.
                DateTime stopNow = DateTime.UtcNow.AddSeconds(tryForXSecondsTotal);
                DBG_HELPER($"TryToSendWaitingPHEsAndIDFsAndDebugDBToServer_Work(run in {startAfterXSecs} every {tryEveryXSeconds} till {stopNow}");

                await Task.Delay((int)(startAfterXSecs * 1000))
                        .ContinueWith(task => { });

                while (DateTime.UtcNow < stopNow)
                {
                    if (App.TestHarnessIsRunning)
                    {
                        break;
                    }

                    DBG_HELPER($"Gonna send debug dump for {Common.Models.UserDTO.FormatBits(specificSubset)} to send, now: {DateTime.UtcNow}");
                    Database.dNavDatabase theDB = App.Database;
                    theDB.GetUserDemographic();

                    // Looks a little strange, but that is the flow.
                    ApiResponse<int> tupResults = await TryToDebugDumpDBToServer_Work(theDB, specificSubset, didServerRequestTheDump);
                    if (!tupResults.Success)
                    {
                        // On failure, the worker returns the bits this round tried to send, so the
                        // next attempt sends them again.
                        specificSubset = tupResults.Result;
                        numFailedAttempts++;
                        // There are other failures, like those already cascaded to/from the next levels down, and app content issues
                    }
                    else
                    {
                        specificSubset = tupResults.Result;
                        numFailedAttempts = 0; // reset IFF we succeeded w/just now, to give it a fair attempt next time
                    }
                    // Zero means nothing is left to send, either because every round succeeded or
                    // because the worker found no content.
                    if (specificSubset == 0)
                    {
                        DBG_HELPER($"Exiting {nameof(TryToSendWaitingPHEsAndIDFsAndDebugDBToServer_Work)}()");
                        break;
                    }
                    // The dump stops once failures reach redundantAttempts. For example, with 5 it
                    // gives up after the fifth consecutive failure, or earlier at the deadline.
                    // With 0 it stops after the first failure.
                    if (numFailedAttempts < redundantAttempts)
                    {
                        DBG_HELPER($"Only have {numFailedAttempts} redundant attempts to try, so will stay and do that after waiting");
                        // Wait x seconds until armed to send another fulll DB. No rush, not like they change much.
                        await Task.Delay((int)(tryEveryXSeconds * 1000))
                            .ContinueWith(task => { });
                    }
                    else
                    {
                        break;
                    }
                }
            });
        } // TryToDebugDumpDBToServer()

        /// <summary>
        /// Sends the database in rounds. GetEntireDBDTO fills a DTO for the requested bits and
        /// reports in itemsNotSentBits what it left out, and the loop sends those bits next. Local
        /// rows change only after a successful post.
        /// </summary>
        private static async Task<ApiResponse<int>> TryToDebugDumpDBToServer_Work(Database.dNavDatabase theDB, int specificSubset, bool didServerRequestTheDump)
        {
            string ME = nameof(TryToDebugDumpDBToServer_Work);
            // Gates the LogDebugIf and LogWarnIf calls below, so those entries are written only
            // when this log bit is enabled.
            int bit = Common.Models.UserDTO.LOGBIT_HB_DumpDB;
            Database.UserDemographic user = theDB.GetUserDemographic();

            int subset = 0;
            // Zero asks for the full set below. SUBSET_DRUG is not part of that set.
            if (specificSubset == 0)
            {
                subset =
                   Common.Models.UserDTO.SUBSET_DEMOGRAPHIC |
                   Common.Models.UserDTO.SUBSET_PUSHED_BG |
                   Common.Models.UserDTO.SUBSET_PHE |
                   Common.Models.UserDTO.SUBSET_IDF |
                   Common.Models.UserDTO.SUBSET_MSG_LOG |
                   Common.Models.UserDTO.SUBSET_APP_USE_DETAIL |
                   Common.Models.UserDTO.SUBSET_APP_USE_DAILY |
                   Common.Models.UserDTO.SUBSET_MSG_LOG_1Fat2Crit3Err; // Full DB
            }
            else
            {
                subset = specificSubset;
            }

            while (subset > 0)
            {
                string startStatement = $"{ME}. Do DbgDump (sending {Common.Models.UserDTO.FormatBits(subset)})";
                DBG_HELPER(startStatement);
                theDB.LogDebugIf(bit, CLASS, ME, startStatement);
                Database.dNavDatabase.PhoneAppDatabaseDTO fullDbDto = theDB.GetEntireDBDTO(subset);

                if (didServerRequestTheDump)
                {
                    // Sends the caller's original bits, not this round's subset, so every round of
                    // a server-requested dump reports the same request.
                    fullDbDto.bitsServerRequested = specificSubset;
                }

                // Decides whether there is anything to post. Demographics and drugs count only
                // when the caller's specificSubset names them, so a full dump (specificSubset 0)
                // with only demographic rows counts as empty.
                if ((fullDbDto.appUseDetails?.Count > 0) ||
                    (fullDbDto.appUseDaily?.Count > 0) ||
                    (fullDbDto.userDemographics?.Count > 0 && (specificSubset & Common.Models.UserDTO.SUBSET_DEMOGRAPHIC) > 0) ||
                    ((fullDbDto.drugs?.Count > 0 || fullDbDto.basalDrugs?.Count > 0 || fullDbDto.bolusDrugs?.Count > 0 || fullDbDto.preMixedDrugs?.Count > 0) && (specificSubset & Common.Models.UserDTO.SUBSET_DRUG) > 0) ||
                    (fullDbDto.phes?.Count > 0) ||
                    (fullDbDto.normalizedIdfs?.Count > 0 || fullDbDto.numIDFsInNormalizedIdfs > 0) ||
                    (fullDbDto.pushedBGinfos?.Count > 0) ||
                    (fullDbDto.classList?.Count > 0) || (fullDbDto.methodList?.Count > 0) || (fullDbDto.messageList?.Count > 0) || (fullDbDto.loggedMessages?.Count > 0) ||
                    fullDbDto.itemsNotSentBits > 0)
                {
                    string next = "DB DTO ready to send";
                    theDB.LogDebugIf(bit, CLASS, ME, next);
                }
                else
                {
                    DBG_HELPER("Nothing from GetEntireDBDTO to send!!!");
                    // Reports success with no bits left, so the caller stops retrying without
                    // posting.
                    return ApiResponse<int>.Succeeded(0);
                }

                // Send it all up... and if there's a problem, who cares -- as it's just a debug dump anyway.
                if ((await BackendHelper.AttemptPostDebugDumpDB(user.LanvilorID, fullDbDto)).Success)
                {
                    string next = $"DbgDump send SUCCEEDED" + (fullDbDto.itemsNotSentBits == 0 ? "" : $", more bits to send{Common.Models.UserDTO.FormatBits(fullDbDto.itemsNotSentBits)}");
                    theDB.LogDebugIf(bit, CLASS, ME, next);

                    // When both log bits are set, as in the full set, only the SUBSET_MSG_LOG
                    // branch runs.
                    if (fullDbDto.loggedMessages != null)
                    {
                        if ((subset & Common.Models.UserDTO.SUBSET_MSG_LOG) != 0)
                        {
                            int howManyItemsInList = fullDbDto.loggedMessages.Count;
                            if (howManyItemsInList > 0)
                            {
                                DBG_HELPER($"{ME} about to delete {howManyItemsInList} Log.Messages records");
                                int rowIdIndex = fullDbDto.loggedMessages[howManyItemsInList - 1].ID; // delete from 180 thru 199, from a list with 20 entries 180..199
                                // Deletes every log row with an ID at or below the last listed
                                // entry's ID, on the basis that the list is in ascending ID order.
                                int rowsDeleted = theDB.DeleteLogMessagesAtOrBelowThisID(rowIdIndex);
                                theDB.LogDebugIf(bit, CLASS, ME, $"Del log IDs to {rowIdIndex}, ({rowsDeleted} records)");
                            }
                        }
                        else if ((subset & Common.Models.UserDTO.SUBSET_MSG_LOG_1Fat2Crit3Err) != 0)
                        {
                            // The level-1/2/3 log rows are not deleted. The highest ID sent is
                            // saved as an app preference instead.
                            int maxIDsent = 0;
                            foreach (Database.PhLogDTO phLogDTO in fullDbDto.loggedMessages)
                            {
                                if (phLogDTO.ID > maxIDsent) { maxIDsent = phLogDTO.ID; }
                            }
                            if (maxIDsent > 0)
                            {
                                theDB.LogDebugIf(bit, CLASS, ME, $"Heartbeat proactively sent Fatal/Critical/Warn messages!!! - Back from that, indicating ID={maxIDsent} Log.Messages record was sent");
                                App.Database.SetAppPreference_LastLocalIDOfLevel123SendToServer(maxIDsent);
                            }
                        }
                    }

                    if (fullDbDto.appUseDetails != null)
                    {
                        int howManyItemsInList = fullDbDto.appUseDetails.Count;
                        if (howManyItemsInList > 0)
                        {
                            // The first and last list entries bound the delete range. For example,
                            // entries 40..55 delete local rows 40 through 55.
                            int fromLocalID = fullDbDto.appUseDetails[0].ID;
                            int toLocalID = fullDbDto.appUseDetails[howManyItemsInList - 1].ID;
                            DBG_HELPER($"{ME} about to delete {howManyItemsInList} AppUseDetails records");
                            theDB.DeleteAggregatedAppUseDetailsRecords(fromLocalID, toLocalID);
                            theDB.LogDebugIf(bit, CLASS, ME, $"Del already-aggregated AppUseDetails {fromLocalID}..{toLocalID}");
                        }
                    }

                    if (fullDbDto.appUseDaily != null)
                    {
                        int howManyItemsInList = fullDbDto.appUseDaily.Count;
                        if (howManyItemsInList > 0)
                        {
                            int fromLocalID = fullDbDto.appUseDaily[0].ID;
                            int toLocalID = fullDbDto.appUseDaily[howManyItemsInList - 1].ID;
                            DBG_HELPER($"{ME} about to mark {fromLocalID}..{toLocalID} AppUseDaily records as sent");
                            // Daily rows are marked as sent, not deleted, and the whole sent list
                            // is passed in.
                            theDB.MarkAppUseDailyRecordsAsSentToServer(fullDbDto.appUseDaily);
                            theDB.LogDebugIf(bit, CLASS, ME, $"Marked AppUseDaily {fromLocalID}..{toLocalID}");
                        }
                    }
                    if (fullDbDto.normalizedIdfs != null && fullDbDto.numIDFsInNormalizedIdfs > 0)
                    {
                        StringBuilder sb = new StringBuilder();
                        // Only the first numIDFsInNormalizedIdfs entries are flagged. Each ID gets
                        // a leading comma, and ToString(1, Length-1) drops the first one, so
                        // ",5,6" becomes "5,6".
                        for (int i = 0; i < fullDbDto.numIDFsInNormalizedIdfs; i++)
                        {
                            sb.Append($",{fullDbDto.normalizedIdfs[i].ID}");
                            // Because i starts at 0, the first flush happens at i = 10 with 11
                            // IDs, and each later flush carries 10.
                            if (i > 0 && i % 10 == 0)
                            {
                                theDB.SetIsSendAsDebugDumpFlagOnIDFs(sb.ToString(1, sb.Length-1));
                                sb.Clear();
                            }
                        }
                        // Flushes any IDs left over from the last batch. After a Clear the length
                        // is 0, so an empty buffer is skipped.
                        if (sb.Length > 1)
                        {
                            theDB.SetIsSendAsDebugDumpFlagOnIDFs(sb.ToString(1, sb.Length - 1));
                        }
                    }
                    if (fullDbDto.phes != null)
                    {
                        StringBuilder sb = new StringBuilder();
                        int count = 0;
                        foreach (Database.PHEdto phe in fullDbDto.phes)
                        {
                            sb.Append($",{phe.ID}");
                            // The pre-increment flushes after every 10th PHE, and the block below
                            // sends the remainder.
                            if ((++count % 10) == 0)
                            {
                                theDB.SetIsSendAsDebugDumpFlagOnPHEs(sb.ToString(1, sb.Length - 1));
                                sb.Clear();
                            }
                        }
                        if (sb.Length > 1)
                        {
                            theDB.SetIsSendAsDebugDumpFlagOnPHEs(sb.ToString(1, sb.Length - 1));
                        }
                    }
                    if (fullDbDto.pushedBGinfos != null)
                    {
                        StringBuilder sb = new StringBuilder();
                        int count = 0;
                        foreach (Database.BGdto bg in fullDbDto.pushedBGinfos)
                        {
                            // The local ID is the low 32 bits of D. For example, D =
                            // 0x0000000500000007 gives 7. These IDs are flushed in batches of 5.
                            int localID = (int)(bg.D & 0xffffffff);
                            sb.Append($",{localID}");
                            if ((++count % 5) == 0)
                            {
                                theDB.SetIsSendAsDebugDumpFlagOnPushedBGInfos(sb.ToString(1, sb.Length - 1));
                                sb.Clear();
                            }
                        }
                        if (sb.Length > 1)
                        {
                            theDB.SetIsSendAsDebugDumpFlagOnPushedBGInfos(sb.ToString(1, sb.Length - 1));
                        }
                    }

                    // Non-zero means GetEntireDBDTO left some bits out of this round, so the loop
                    // posts again with just those bits.
                    if (fullDbDto.itemsNotSentBits != 0)
                    {
                        DBG_HELPER($"{ME} sent some things, AND have more to send so goto-ing back up to ping server again");
                        subset = fullDbDto.itemsNotSentBits;
                    }
                    else
                    {
                       DBG_HELPER($"{ME} Successfully sent DB");
                        subset = 0;
                    }
                }
                else
                {
                    DBG_HELPER($"{ME} failed to send anything, {fullDbDto.itemsNotSentBits} = {Common.Models.UserDTO.FormatBits(fullDbDto.itemsNotSentBits)} is left");
                    theDB.LogWarnIf(bit, CLASS, ME, $"DbgDump send FAILED (so made no SQLite changes, and will try again next time app starts)");
                    // Returns the bits of this round so the caller retries exactly what failed.
                    // Rounds that already succeeded keep their local changes.
                    return ApiResponse<int>.Failed(subset);
                }
            }

            return ApiResponse<int>.Succeeded(0);
        }
    } // class HeartbeatHelper
}	// namespace dNav.Network
