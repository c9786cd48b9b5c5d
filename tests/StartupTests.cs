/*
 * Starts the app process on prepared data folders and checks which page start-up stops at:
 * installation, the PIN or a licence dialog. Most cases run once with PhoneProcess.Run and read
 * the whole screen log. Some run again on the same folder to show that a wipe or a disabled
 * licence was stored. Cases that need the licence server start their own BackendProcess, pass its
 * Registry address, and then check what it logged.
 */
using System;
using System.IO;
using dNav.Tests.Support;
using Lanvilor.dNav.Interfaces.General;
using Xunit;

namespace dNav.Tests
{
    /// <summary>
    /// What MainActivity starts and the start-up checks that stop it.
    /// </summary>
    public class StartupTests
    {
        [Fact]
        public void EmptyDataFolderStartsTheInstallation()
        {
            // A fresh temp folder holds no database, so even after back the installation page is
            // shown.
            string screen = PhoneProcess.Run(Installed.NewHome(), "back");
            // Only text after the echoed "> back" is searched.
            Assert.Contains("(InstallationPage) ====", screen.Substring(screen.IndexOf("> back")));
            Assert.DoesNotContain("\n! ", screen);
        }

        [Fact]
        public void InstallIsRefusedByTheLicenceServer()
        {
            // The server knows the configurations but no users, so the install request fails.
            using var server = new BackendProcess(new { Configurations = BackendProcess.Configurations });
            // This machine is the stock configuration's display name. The key and code are the
            // same ones Installed stores.
            string screen = PhoneProcess.Run(Installed.NewHome(), "pick countryPicker This machine\ntype licenseEntry 123456\ntype codeEntry 1234\ntap Register", server.Registry);
            Assert.Contains("[picker countryPicker 'Select Country': This machine; selected: This machine]", screen);
            // The text before the last Register button must end with the refusal, so the message
            // sits right above the button.
            Assert.EndsWith("The licence key and confirmation code were not accepted.", screen.Substring(0, screen.LastIndexOf("[button Register]")).TrimEnd());
            Assert.Contains("POST /backend/users/install", server.Log);
        }

        [Fact]
        public void InstalledUserStartsAtThePinPage()
        {
            // A stored user with the PIN preference leads straight to the PIN page.
            string screen = PhoneProcess.Run(Installed.Home(Installed.Prescription(Regimen.Regimen1)), "");
            Assert.Contains("(PinEntryPage) ====", screen);
        }

        [Fact]
        public void OldDatabaseIsUpgradedWithItsStoredKeysAndTheInstallIsRefused()
        {
            // The server knows user 7, so the heartbeat made with the stored keys succeeds, but
            // the install request is still refused.
            using var server = new BackendProcess(new { Configurations = BackendProcess.Configurations, Users = new[] { new ServerUser() } });
            string screen = PhoneProcess.Run(OldHome(), "wait 1", server.Registry);
            Assert.Contains("(InstallationPage) ====", screen);
            Assert.Contains("GET /backend/users/7/Heartbeat/", server.Log);
            Assert.Contains("/987/654/", server.Log);
            Assert.Contains("POST /backend/users/install", server.Log);
            // The page reached offers no Register button.
            Assert.DoesNotContain("[button Register]", screen);
        }

        [Fact]
        public void OldDatabaseWhoseKeyNoServerKnowsEndsOnTheFailurePage()
        {
            using var server = new BackendProcess(new { Configurations = BackendProcess.Configurations });
            string screen = PhoneProcess.Run(OldHome(), "wait 1", server.Registry);
            // With no user on the server, the upgrade ends on the success page showing a
            // connection error.
            Assert.Contains("(InstallationSuccessPage) ====\n[image dnav_logo]\nError connecting to d-Nav server.", screen);
        }

        /// <summary>A data folder holding a build-53 database: its user table alone, with the stored keys.</summary>
        private static string OldHome()
        {
            string home = Installed.NewHome();
            // The file is written directly through SQLite and not through the app's database
            // class, so only the user table exists when the app opens it.
            using var old = new SQLite.SQLiteConnection(Path.Combine(home, "sqlcipher.db"));
            old.CreateTable<dNav.Database.UserDemographic>();
            // An active licence for user 7, with the key and code Installed also uses.
            old.Insert(new dNav.Database.UserDemographic { LanvilorID = Installed.LanvilorID, LicenseKey = "123456", ConfirmationCode = "1234", IsLicenseActive = true });
            return home;
        }

        [Fact]
        public void NoUserStopsAtTheLicenceIssue()
        {
            string home = Installed.Home(Installed.Prescription(Regimen.Regimen1));
            // Removing the user row after install leaves a prescription but no user, so start-up
            // stops on the licence dialog.
            Installed.WithDatabase(home, db => db.DeleteOldUserDemographic());
            string screen = PhoneProcess.Run(home, "");
            Assert.Contains("==== License issue (DialogPage) ====\n[image dnav_logo]\n  \nLicense doesnt exist", screen);
        }

        [Fact]
        public void LicenceOnAnotherDeviceWipesThisOne()
        {
            var user = new ServerUser();
            // One tick off the installed fingerprint is enough for the server's record to point to
            // another device.
            user.User.AppFingerprint = Installed.Fingerprint + 1;
            JobRun run = JobRun.Start(Regimen.Regimen1, "type pinEntry 1234\nwait 2", user);
            Assert.Contains("[image dnav_logo]\n  \nLicense on another device\n[button Next]", run.After("wait 2"));
            // A restart stops at the same page before the PIN, and its Next wipes this install.
            string restarted = PhoneProcess.Run(run.Home, "tap Next");
            // StartsWith makes the dialog the very first screen of the restart, ahead of the PIN
            // page.
            Assert.StartsWith("==== License issue (DialogPage) ====\n[image dnav_logo]\n  \nLicense on another device\n[button Next]", restarted);
            // The third start finds the install wiped.
            Assert.Contains("(InstallationPage) ====", PhoneProcess.Run(run.Home, ""));
        }

        [Fact]
        public void DisabledLicenceStopsTheApp()
        {
            var user = new ServerUser();
            // An inactive licence on the server shows the disabled dialog after the heartbeat.
            user.User.IsLicenseActive = false;
            JobRun run = JobRun.Start(Regimen.Regimen1, "type pinEntry 1234\nwait 2", user);
            Assert.Contains("==== License issue (DialogPage) ====\n[image dnav_logo]\n  \nLicense is disabled", run.Last);
            // The restart with no script shows it again, so the state was stored.
            Assert.Contains("License is disabled", PhoneProcess.Run(run.Home, ""));
        }

        [Fact]
        public void UnreadableDatabaseEndsTheAppAndLeavesACrashLog()
        {
            string home = Installed.NewHome();
            // Text in place of the database makes opening it fail with SQLite's "file is not a
            // database".
            File.WriteAllText(Path.Combine(home, "sqlcipher.db"), "this is not a database file, not even close to one");
            PhoneProcess.Run(home, "");
            // The crash log is written into the data folder as dNavDroidCrash1.log.
            Assert.Contains("file is not a database", File.ReadAllText(Path.Combine(home, "dNavDroidCrash1.log")));
        }
    }
}
