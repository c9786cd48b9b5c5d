/*
 * Loads a ServerUser with pushed prescriptions, glucose readings, scenario runs, version
 * requirements or a device token. A "wait" step lets the app's heartbeat fetch them, and the tests
 * check both the screens and the requests in run.ServerLog. User 7 in every URL is
 * Installed.LanvilorID. The prescription from Installed.Prescription sets the baseline, so an
 * unchanged regimen 1 shows 20 units of Longacting at bedtime. Cloud cases set
 * AlgorithmRunLocation to 2, and their requests then go to the /saas/ addresses.
 */
using System;
using System.Collections.Generic;
using dNav.Common;
using dNav.Common.Models;
using dNav.Tests.Support;
using Lanvilor.dNav.Interfaces.General;
using Xunit;

namespace dNav.Tests
{
    /// <summary>
    /// What the backend hands the app through the heartbeat, and what the app sends back.
    /// </summary>
    public class ServerJobTests
    {
        /// <summary>
        /// Same PIN as Installed.Pin, typed first in every script.
        /// </summary>
        private const string Pin = "type pinEntry 1234\n";

        /// <summary>
        /// One prescription, number 31, for regimen 1 with 24 units of the basal drug. The user
        /// must type its confirmation code 5678 before the choice buttons appear.
        /// </summary>
        private static ServerUser PushingPrescription()
        {
            var user = new ServerUser();
            user.PushPrescriptions.Add(new PushPrescriptionDTO { PushPrescription1up = 31, Regimen = 1, R1_BasalDrug1up = Installed.BasalDrug, R1_DailyDoseUnits = 24, ConfirmationCode = "5678", PrescriptionDate = DateTime.Now, IsExternal = true });
            return user;
        }

        [Fact]
        public void PushedPrescriptionIsConfirmedAndAccepted()
        {
            // wait 2 gives the heartbeat time to deliver the push and open the confirmation page.
            JobRun run = JobRun.Start(Regimen.Regimen1, Pin + "wait 2\ntype confirmationCodeEntry 5678\ntap Accept\nmenu\ntap Insulin instructions", PushingPrescription());
            Assert.Contains("(ConfirmPrescriptionPage)", run.After("wait 2"));
            // With the right code, the page shows the new 24 units and both choices.
            Assert.Contains("Longacting\nBedtime\n24 units\n[button Reject]\n[button Accept]", run.After("type confirmationCodeEntry 5678"));
            Assert.Contains("Longacting\nBedtime\n24 units", run.Last);
            // Accepting posts to the prescription's own number, 31, with Accept true. The
            // instructions then move from 20 to 24 units.
            Assert.Contains("POST /backend/users/7/prescription/31", run.ServerLog);
            Assert.Contains("\"Accept\":true", run.ServerLog);
        }

        [Fact]
        public void PushedPrescriptionRejectedLeavesTheOldOne()
        {
            JobRun run = JobRun.Start(Regimen.Regimen1, Pin + "wait 2\ntype confirmationCodeEntry 0000\ntype confirmationCodeEntry 5678\ntap Reject\nmenu\ntap Insulin instructions", PushingPrescription());
            // A wrong code shows no Accept button, so the script types the right code next.
            Assert.DoesNotContain("[button Accept]", run.After("type confirmationCodeEntry 0000"));
            // 20 units is the installed prescription, which stays after the rejection.
            Assert.Contains("Longacting\nBedtime\n20 units", run.Last);
            Assert.Contains("\"Accept\":false", run.ServerLog);
        }

        [Fact]
        public void PushedGlucoseOpensReadOnlyAndAnOlderOneIsRejected()
        {
            var user = new ServerUser();
            // Reading 51 is current at 165. Reading 52 is five minutes older at 140 and comes
            // after it.
            user.PushGlucose.Add(new PushGlucoseDTO { dNavUser1up = Installed.LanvilorID, PushGlucose1up = 51, GlucoseDateUTC = DateTime.UtcNow, GlucoseMgPerDl = 165 });
            user.PushGlucose.Add(new PushGlucoseDTO { dNavUser1up = Installed.LanvilorID, PushGlucose1up = 52, GlucoseDateUTC = DateTime.UtcNow.AddMinutes(-5), GlucoseMgPerDl = 140 });
            // The first reading opens the entry read-only. The script completes it as a bedtime
            // reading, and wait 3 lets the older reading be handled.
            JobRun run = JobRun.Start(Regimen.Regimen1, Pin + "wait 2\ntap Next\ntap Bedtime\ntap Next\ntap Next\ntap Done\nwait 3", user);
            Assert.Contains("[entry glucoseEntry '1234': 165] (disabled)", run.After("wait 2"));
            Assert.Contains("==== Glucose not used (DialogPage) ====\nThe reading from today", run.Last);
            Assert.Contains("older than your latest one.", run.Last);
            // The older reading is reported back by its number, 52, with status 197.
            Assert.Contains("\"PushGlucose1up\":52", run.ServerLog);
            Assert.Contains("\"PushToPhoneStatus\":197", run.ServerLog);
        }

        [Fact]
        public void CloudTitrationRunsOnTheSaasSide()
        {
            var user = new ServerUser();
            user.User.AlgorithmRunLocation = 2;
            // Regimen 3 adds mealtime insulin. The breakfast reading of 50 is posted to the cloud
            // side, after a reset of the user's state there.
            JobRun run = JobRun.Start(Regimen.Regimen3, Pin + "wait 2\ntap Enter glucose\ntype glucoseEntry 50\ntap Next\ntap Breakfast\ntap Next\ntap Next\ntap Done\nwait 2\nmenu\ntap Insulin instructions", user);
            Assert.Contains("POST /saas/Config/ResetState/7", run.ServerLog);
            Assert.Contains("POST /saas/PHEs?Id=7 {\"Type\":\"Breakfast\",\"Glucose\":50", run.ServerLog);
            // The long-acting dose comes back as 18, down from the installed 20.
            Assert.Contains("Longacting\nBedtime\n18 units\nMealtime", run.Last);
        }

        [Fact]
        public void ServerRunScenarioIsRunAndReported()
        {
            // Run 9 carries two scenarios. Scenario 4 is a UD case with a regimen 1 prescription
            // and a reading of 50. Scenario 5 is a CD case with a regimen 4 prescription and a
            // lunch reading.
            var user = new ServerUser
            {
                RunScenario = new RunScenarioDTO
                {
                    RunScenario1up = 9,
                    Scenarios = new[]
                    {
                        new ScenarioDTO
                        {
                            Scenario1up = 4, CDorUD = "UD", Name = "T1 low", TestNumber = "T1", NowDtm = new DateTime(2026, 12, 2, 8, 0, 1),
                            IDFs = new[] { new IdfDTO { Scenario1up = 4, Timestamp = new DateTime(2026, 12, 1, 8, 0, 0), Regimen = 1, IsExternal = true, IsPartial = false, BasalDrug1up = Installed.BasalDrug, LongActingDose = 20 } },
                            PHEs = new[] { new PheDTO { Timestamp = new DateTime(2026, 12, 2, 8, 0, 0), GlucoseMgPerDl = 50, GlucoseEventType1up = 1 } }
                        },
                        new ScenarioDTO
                        {
                            Scenario1up = 5, CDorUD = "CD", Name = "T2 lunch", TestNumber = "T2", NowDtm = DateTime.Now, ReturnValue = 0,
                            IDFs = new[] { new IdfDTO { Scenario1up = 5, Timestamp = DateTime.Now.AddDays(-1), Regimen = 4, IsExternal = true, IsPartial = false, BasalDrug1up = Installed.BasalDrug, BolusDrug1up = Installed.BolusDrug, LongActingDose = 20, LunchCarbRatio = 10, BreakfastCarbRatio = 15, DinnerCarbRatio = 15, CorrectionFactor = 50 } },
                            PHEs = new[] { new PheDTO { Timestamp = DateTime.Now.AddMinutes(-1), GlucoseMgPerDl = 220, GlucoseEventType1up = (int)PatientHistoryEventType.Lunch, Carbs = 55 } }
                        }
                    }
                }
            };
            // wait 8 covers the config request, both scenario results and the finish call.
            JobRun run = JobRun.Start(Regimen.Regimen1, Pin + "wait 8", user);
            Assert.Contains("POST /backend/scenarios/run/9/config", run.ServerLog);
            Assert.Contains("POST /backend/scenarios/4/run/9/result", run.ServerLog);
            // Scenario 4 lowers its 20-unit dose to 18 after the reading of 50.
            Assert.Contains("\"LongActingDose\":18", run.ServerLog);
            // The CD scenario runs through the entry screens: 55 g / 10 + (220 - 120) / 50 = 7.5, so 8 units.
            Assert.Contains("POST /backend/scenarios/5/run/9/result", run.ServerLog);
            // The ReturnValue sent as 0 comes back as the computed 8.
            Assert.Contains("\"RecommendedDose\":8},\"IDFs\":null,\"ReturnValue\":8", run.ServerLog);
            Assert.Contains("POST /backend/scenarios/run/9/finish", run.ServerLog);
            // After the finish, the stored user's CallMeThis holds a completion text naming user 7
            // and run 9.
            Installed.WithDatabase(run.Home, db => Assert.Equal("HBD# 7, Run 1, Scen 9 DONE", db.GetUserDemographic().CallMeThis));
        }

        [Fact]
        public void CloudScenarioSendsItsStartingStateFirst()
        {
            var user = new ServerUser();
            user.User.AlgorithmRunLocation = 2;
            user.RunScenario = new RunScenarioDTO
            {
                RunScenario1up = 9,
                Scenarios = new[]
                {
                    new ScenarioDTO
                    {
                        Scenario1up = 4, CDorUD = "UD", Name = "T1 low", TestNumber = "T1", NowDtm = new DateTime(2026, 12, 2, 8, 0, 1),
                        // A prescription that does not say whether it is partial is sent as a full one.
                        IDFs = new[] { new IdfDTO { Scenario1up = 4, Timestamp = new DateTime(2026, 12, 1, 8, 0, 0), Regimen = 1, IsExternal = true, BasalDrug1up = Installed.BasalDrug, LongActingDose = 20 } },
                        PHEs = new[] { new PheDTO { Timestamp = new DateTime(2026, 12, 2, 8, 0, 0), GlucoseMgPerDl = 50, GlucoseEventType1up = 1 } }
                    }
                }
            };
            JobRun run = JobRun.Start(Regimen.Regimen1, Pin + "wait 6", user, localRunLocation: 2);
            // The reset carries the scenario number 4 and its test number T1 as query values.
            Assert.Contains("POST /saas/Config/ResetState/7?Id=7&Scenario1up=4&ExtraData=T1", run.ServerLog);
            Assert.Contains("\"IsFullUpdate\":true", run.ServerLog);
        }

        [Fact]
        public void OldBuildsAreToldToUpdate()
        {
            // appVersionReqs holds two version and build pairs, and the app is 1.3 build 92. Here
            // the first pair, 1.4 build 95, is above it, so the update is forced.
            JobRun forced = JobRun.Start(Regimen.Regimen1, Pin + "wait 2", appVersionReqs: "1.4|95|1.4|95");
            // Appending "\n" lets the message match with its trailing newline even when it ends
            // the screen.
            Assert.Contains("This version (1.3, build 92) is no longer supported. Please update to 1.4 (build 95).\n", forced.Last + "\n");
            // A forced update offers no button to go on.
            Assert.DoesNotContain("[button", forced.Last);
            // The first pair, 1.0 build 50, is below 92, so only the second pair asks for an
            // update. Back dismisses that request and returns home.
            JobRun recommended = JobRun.Start(Regimen.Regimen1, Pin + "wait 2\ntap Back", appVersionReqs: "1.0|50|1.4|95");
            Assert.Contains("Please update d-Nav from 1.3 (build 92) to 1.4 (build 95).\n[button Back]", recommended.After("wait 2"));
            Assert.Contains("(HomePage)", recommended.Last);
        }

        [Fact]
        public void PushMessageIsShownAndANewTokenIsRegistered()
        {
            // token gives the app a push token before the PIN. The heartbeat after wait 1
            // registers it as an Android device, and push shows a notification that opens
            // MainActivity.
            JobRun run = JobRun.Start(Regimen.Regimen1, "token tok-1\n" + Pin + "wait 1\npush Time to check your glucose");
            Assert.Contains("[notification 0] d-Nav: Time to check your glucose (opens MainActivity)", run.Screens);
            Assert.Contains("POST /backend/users/7/device/register {\"Token\":\"tok-1\",\"IsAndroid\":true}", run.ServerLog);
        }
    }
}
