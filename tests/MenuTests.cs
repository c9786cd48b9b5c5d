/*
 * Drives the installed app through JobRun.Start with scripts of newline-separated commands, then
 * checks the text each menu page renders. run.After returns the screens after a given command and
 * run.Last the final screen. Restarts run PhoneProcess.Run on the same run.Home, so anything the
 * app stored, such as the chosen set, must outlast the process. Installed.WithDatabase can add
 * data between the two runs.
 */
using dNav.Common;
using dNav.Tests.Support;
using Lanvilor.dNav.Interfaces.General;
using Xunit;

namespace dNav.Tests
{
    /// <summary>
    /// The menu's pages, from home.
    /// </summary>
    public class MenuTests
    {
        /// <summary>
        /// Matches Installed.Pin, so every script gets past the PIN page first.
        /// </summary>
        private const string Pin = "type pinEntry 1234\n";
        /// <summary>
        /// Five taps on Config in the About page bring up the Config picker.
        /// </summary>
        private const string Config = "tap Config\ntap Config\ntap Config\ntap Config\ntap Config\n";
        private const string Reading = "tap Enter glucose\ntype glucoseEntry 150\ntap Next\ntap Bedtime\ntap Next\ntap Next\ntap Done\n";

        [Fact]
        public void PrescriptionLogbookScheduleAndAboutShowTheUsersData()
        {
            // Regimen2 installs a premixed prescription of 10 units at breakfast and 12 at dinner,
            // which the instructions and the logbook row then show.
            JobRun run = JobRun.Start(Regimen.Regimen2, Pin + "tap Enter glucose\ntype glucoseEntry 150\ntap Next\ntap Dinner\ntap Next\ntap Next\ntap Done\nwait 3\n"
                + "menu\ntap Insulin instructions\nback\nmenu\ntap Logbook\nback\nmenu\ntap Titration schedule\nback\nmenu\ntap About\n"
                + Config + "pick Config picker instruction Plain");
            Assert.Contains("Mix\nBreakfast\n10 units\nDinner\n12 units", run.After("tap Insulin instructions"));
            Assert.Contains("Dinner 150 mg/dL 12 units", run.After("tap Logbook"));
            Assert.Contains("Pat: take Mix at breakfast and dinner.", run.After("tap Titration schedule"));
            Assert.Contains("[row] Last sync label Today", run.After("tap About"));
            // The second argument starts After at the fifth tap of Config, where the picker first
            // appears with Default selected.
            Assert.Contains("[picker 'Config picker instruction': Default | Plain; selected: Default]", run.After("tap Config", 5));
            Assert.Contains("==== Config changed title (DialogPage) ====\nConfig changed message", run.Last);
            // The other set is in effect after a restart on the same data folder. Ignored readings are
            // neither shown nor counted as left: 16 of 21 readings are kept, 10 shown.
            Installed.WithDatabase(run.Home, db =>
            {
                // i % 4 == 0 marks i = 0, 4, 8, 12 and 16 as ignored, so 15 of these 20 hourly
                // readings from two days back count, plus the dinner reading from the first run.
                for (int i = 0; i < 20; i++)
                    db.AddPHE(new dNav.Database.PHE { Timestamp = System.DateTime.Now.AddDays(-2).AddHours(-i), EventType = PatientHistoryEventType.Other, Glucose = 100, IsIgnoreMe = i % 4 == 0 });
            });
            string restarted = PhoneProcess.Run(run.Home, Pin + "menu\ntap Logbook\nback\nmenu\ntap About\n" + Config + "tap Close me");
            // 16 kept readings minus the 10 shown leaves the 6 in this row.
            Assert.Contains("Other 100 mg/dL\n[row] Last 6 readings", restarted);
            // About now shows the Plain set next to version 1.3, build 92.
            Assert.Contains("Plain 1.3 (92)", restarted);
            // Close me ends the process, and the output records it as killed.
            Assert.Contains("killed]", restarted);
        }

        [Fact]
        public void CallMeNameIsShownOnHome()
        {
            // The name saved under Refer to me as appears in the profile row and as the welcome
            // name on home.
            JobRun run = JobRun.Start(Regimen.Regimen1, Pin + "menu\ntap User profile\ntap Refer to me as\ntype callMeEntry Patty\ntap saveButton\nback");
            Assert.Contains("[row] Refer to me as Patty", run.After("tap saveButton"));
            Assert.Contains("Welcome\nPatty", run.Last);
        }

        [Fact]
        public void ReleasedLicenceWipesTheUser()
        {
            JobRun run = JobRun.Start(Regimen.Regimen1, Pin + "menu\ntap User profile\ntap Release licence\ntap Next\ntype licenseEntry 123456\ntype codeEntry 1234\ntap Release licence");
            // Releasing takes the licence key and confirmation code that Installed stored. A later
            // start on the same folder opens the installation page, so the user is gone.
            Assert.Contains("==== Release licence (DialogPage) ====\n[image dnav_logo]\n  \nWorked", run.Last);
            Assert.Contains("(InstallationPage) ====", PhoneProcess.Run(run.Home, ""));
        }

        [Fact]
        public void SecuritySettingsTurnThePinOff()
        {
            JobRun run = JobRun.Start(Regimen.Regimen1, Pin + "menu\ntap Security settings\ntoggle Use pin\ntap Save");
            // Only the next start's first screen, up to the first "\n----", is checked. With the
            // PIN off, that screen is home and not the PIN page.
            Assert.Contains("(HomePage) ====", PhoneProcess.Run(run.Home, "").Split("\n----")[0]);
        }

        [Fact]
        public void DemoScenarioLoadsItsDataAndSetTimeOpensTheDateSettings()
        {
            var user = new ServerUser();
            // The app fetches demo scenarios by this level, which the dictionary below keys as 1.
            user.User.LicenseLevelForDemoTestFunctionality = 1;
            var scenarios = new System.Collections.Generic.Dictionary<int, ScenarioDTO[]>
            {
                [1] = new[]
                {
                    new ScenarioDTO
                    {
                        // Regimen 2 with 14 and 16 units replaces the installed 10 and 12, as the
                        // instructions check below.
                        Scenario1up = 3, CDorUD = "UD", Name = "N1 premixed", TestNumber = "N1", NowDtm = System.DateTime.Now,
                        IDFs = new[] { new IdfDTO { Scenario1up = 3, Timestamp = System.DateTime.Now.AddDays(-2), Regimen = 2, IsExternal = true, IsPartial = false, PreMixedDrug1up = Installed.PremixedDrug, BreakfastDose = 14, DinnerDose = 16 } },
                        PHEs = new PheDTO[0]
                    }
                }
            };
            // answer Ok accepts the dialog after Set up demo data. Set time opens Android's date
            // settings as a new task.
            JobRun run = JobRun.Start(Regimen.Regimen1, Pin + "menu\ntap Demo\ntap N1 premixed\ntap Set up demo data\nanswer Ok\nmenu\ntap Insulin instructions\nback\nmenu\ntap Set time", user, scenariosByLevel: scenarios);
            Assert.Contains("Mix\nBreakfast\n14 units\nDinner\n16 units", run.After("tap Insulin instructions"));
            Assert.Contains("[start activity] android.settings.DATE_SETTINGS flags=NewTask", run.Screens);
            Assert.Contains("GET /backend/scenarios/level/1", run.ServerLog);
        }
    }
}
