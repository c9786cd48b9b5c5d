/*
 * Prepares data folders for the app's database. Home fills a new folder through WithDatabase with
 * drugs, constant sets, one endpoint configuration, a user with PIN 1234, and an optional
 * prescription built by Prescription. WithDatabase points the app's database at the folder, runs
 * the caller's work, then closes the connection and clears the singletons that cache it. One lock
 * covers every call because the environment variable and the singletons belong to the whole
 * process, so only one folder is open at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using dNav;
using dNav.Common.Models;
using dNav.Database;
using dNav.Droid;
using dNav.Interfaces;
using Lanvilor.dNav.Interfaces.General;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace dNav.Tests.Support
{
    /// <summary>
    /// Writes the state that a successful install leaves, with the app's own dNavDatabase calls in
    /// InstallationPage's order, into a data folder of the test's own. The licence server always
    /// refuses, so tests begin behind it here.
    /// </summary>
    public static class Installed
    {
        /// <summary>
        /// The user number that server URLs carry as /users/7/.
        /// </summary>
        public const int LanvilorID = 7;
        public const int Pin = 1234;
        /// <summary>An install stores DateTime.UtcNow.Ticks as its fingerprint.</summary>
        public static readonly long Fingerprint = new DateTime(2026, 12, 1, 0, 0, 0, DateTimeKind.Utc).Ticks;
        /// <summary>
        /// Drug numbers that tests also pass in prescription and scenario DTOs.
        /// </summary>
        public const int BasalDrug = 111, BolusDrug = 136, PremixedDrug = 161;
        private static readonly object Gate = new object();

        public static string NewHome()
        {
            // Each call makes a new, uniquely named folder under the temp directory.
            return Directory.CreateTempSubdirectory("dnav-").FullName;
        }

        /// <summary>A fresh data folder holding an installed user on this prescription.</summary>
        public static string Home(IDF prescription, string backendUrl = "http://127.0.0.1:9/backend/", int licenceLevel = 0, int? algorithmRunLocation = 1)
        {
            string home = NewHome();
            WithDatabase(home, db =>
            {
                // Three drug types come first, then one basal, one bolus and one premixed drug
                // tied to them. The type names are the ones instruction pages show.
                db.EnsureDrugInDB(1, "Longacting");
                db.EnsureDrugInDB(2, "Mealtime");
                db.EnsureDrugInDB(3, "Mix");
                db.EnsureBasalDrugInDB(BasalDrug, 1);
                db.EnsureBolusDrugInDB(BolusDrug, 2);
                db.EnsurePreMixedDrugInDB(PremixedDrug, 3);
                // The constant sets come from Data/ConstantSets.json next to the test build.
                ConfigConstants.LoadConfigConstantSetsIntoDBAtLicenseKeyRegistration(
                    JsonConvert.DeserializeObject<List<ConstantSetDTO>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "ConstantSets.json"))));
                db.SetAppPreference_AppFingerPrint(Fingerprint);
                db.DeleteOldWebServiceEndpointsConfig();
                // One configuration named This machine. The SaaS address comes from the backend
                // one with /backend/ replaced by /saas/.
                db.InsertWebServiceEndpointsConfig(new WebServiceEndpointsConfig
                {
                    WebServicesConfiguration1up = 1, DevStageProd = 3, DisplayOrder = 1, DisplayName = "This machine", UDISuffix = "T",
                    BackendWebServiceAPI = backendUrl, SaaSWebServiceAPI = backendUrl.Replace("/backend/", "/saas/"),
                    BackendAPIKey = "backend-key", SaaSAPIKey = "saas-key", DetailsText = "", SelectConfigLabelText = "Country",
                    LicCodeLabelText = "Licence key", ConfKeyLabelText = "Confirmation code"
                });
                var user = new UserDemographic();
                // UpdateIfNeeded fills the record from the DTO. An algorithmRunLocation of 2 is
                // the value the cloud tests use.
                user.UpdateIfNeeded(new UserDTO
                {
                    LanvilorID = LanvilorID, FirstName = "Pat", LastName = "Doe", IsLicenseActive = true, LicenseKey = "123456", ConfirmationCode = "1234",
                    DOB = new DateTime(1960, 5, 1), LicenseLevelForDemoTestFunctionality = licenceLevel, AlgorithmRunLocation = algorithmRunLocation,
                    SharableUniqueIDForSAASUser = "saas-7", PhoneNumber = "555"
                });
                // PIN entry is the security preference, and the security answers start empty.
                user.SecurityPreference = Constants.PreferPINEntry;
                user.PIN = Pin;
                user.SecurityAnswer1 = user.SecurityAnswer2 = user.SecurityAnswer3 = "";
                // History is cleared before the user and the optional prescription are added, so
                // the folder holds only these.
                db.ClearIDFAndPHEHistories();
                db.AddUserDemographic(user);
                if (prescription != null) db.AddIDF(prescription);
            });
            return home;
        }

        /// <summary>A prescription as the server would push it, a day old.</summary>
        public static IDF Prescription(Regimen regimen)
        {
            // Regimen 2 gets only the premixed drug, every other regimen the basal drug, and
            // regimen 3 and above the bolus drug as well. All doses are set for every regimen, so
            // with regimen 1, Longacting shows 20 units.
            return new IDF
            {
                Regimen = regimen, Timestamp = DateTime.Now.AddDays(-1), IsExternalIdf = true, IsFullUpdate = true, SyncedToServerUTC = DateTime.UtcNow,
                LongActingInsulinDrugType = regimen == Regimen.Regimen2 ? 0 : BasalDrug,
                ShortActingInsulinDrugType = regimen >= Regimen.Regimen3 ? BolusDrug : 0,
                PremixedInsulinDrugType = regimen == Regimen.Regimen2 ? PremixedDrug : 0,
                LongActingDose = 20, BreakfastDose = 10, LunchDose = 8, DinnerDose = 12, CorrectionFactor = 30,
                BreakfastCarbRatio = 15, LunchCarbRatio = 12, DinnerCarbRatio = 10
            };
        }

        /// <summary>
        /// Runs work against the app's database in that data folder, then lets the database go so
        /// that the next folder gets its own.
        /// </summary>
        public static void WithDatabase(string home, Action<dNavDatabase> work)
        {
            // Gate serialises calls, since the environment variable and the singletons below are
            // process-wide.
            lock (Gate)
            {
                // The app's database for this call is opened in the folder named by this variable.
                Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", home);
                // Forms is initialised only once per process.
                if (!Forms.IsInitialized) Forms.Init(null, null);
                // The services are registered before the database instance is requested.
                DependencyService.Register<IDataService, DataService>();
                DependencyService.Register<IAppVersion, AppVersionHelper>();
                dNavDatabase db = dNavDatabase.GetDatabaseInstance();
                try
                {
                    // As the app's start does: the user's keys cached, a usage record open.
                    db.GetUserDemographic();
                    db.StartUsageCounter();
                    work(db);
                }
                finally
                {
                    ((SQLite.SQLiteConnection)typeof(dNavDatabase).GetField("database", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(db)).Close();
                    // The connection, reached through its private field, is closed so the file is
                    // released. Both cached references are then cleared so the next call starts
                    // from a new instance for its own folder.
                    typeof(dNavDatabase).GetField("_dNavDatabaseSingleton", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
                    typeof(App).GetField("_dNavDatabaseSingleton", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
                }
            }
        }
    }
}
