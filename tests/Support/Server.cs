using System;
using System.Collections.Generic;
using System.Linq;
using dNav.Common;
using dNav.Common.Models;

namespace dNav.Tests.Support
{
    /// <summary>A user of the server stand-in's data file, with what it pushes.</summary>
    public class ServerUser
    {
        /// <summary>
        /// The default user takes its id and fingerprint from Installed, the same class that builds
        /// the home folder in Start.
        /// </summary>
        public UserDTO User = new UserDTO
        {
            LanvilorID = Installed.LanvilorID, LicenseKey = "123456", ConfirmationCode = "1234", IsLicenseActive = true, SharableUniqueIDForSAASUser = "saas-7",
            AppFingerprint = Installed.Fingerprint, FirstName = "Pat", LastName = "Doe", DOB = new DateTime(1960, 5, 1), AlgorithmRunLocation = 1, PhoneNumber = "555"
        };
        public bool PinReset;
        public List<PushPrescriptionDTO> PushPrescriptions = new List<PushPrescriptionDTO>();
        public List<PushGlucoseDTO> PushGlucose = new List<PushGlucoseDTO>();
        public RunScenarioDTO RunScenario;
    }

    /// <summary>
    /// A job run: the server stand-in with this user, the installed app on this prescription, and
    /// the phone stand-in typing the commands after the PIN.
    /// </summary>
    public class JobRun
    {
        public string Screens;
        public string ServerLog;
        public string Home;

        public static JobRun Start(Lanvilor.dNav.Interfaces.General.Regimen regimen, string commands, ServerUser user = null, string appVersionReqs = "", object scenariosByLevel = null, int? localRunLocation = 1)
        {
            user = user ?? new ServerUser();
            // The server lives only inside Start; the phone run and the read of server.Log both
            // happen before the using disposes it.
            using var server = new BackendProcess(new
            {
                Configurations = BackendProcess.Configurations,
                Users = new[] { user },
                AppVersionReqs = appVersionReqs,
                ScenariosByLevel = scenariosByLevel ?? new object(),
                Drugs = new { Basal = new[] { Installed.BasalDrug }, Bolus = new[] { Installed.BolusDrug }, Premixed = new[] { Installed.PremixedDrug } }
            });
            // The license level passed to the home folder is read from the user's DTO; the default
            // DTO leaves that field at its default value.
            string home = Installed.Home(Installed.Prescription(regimen), server.Backend, user.User.LicenseLevelForDemoTestFunctionality, localRunLocation);
            return new JobRun { Home = home, Screens = PhoneProcess.Run(home, commands, server.Registry), ServerLog = server.Log };
        }

        /// <summary>The screen shown after the nth time the given command was typed.</summary>
        public string After(string command, int nth = 1)
        {
            // Starting at -1 makes the first search begin at index 0. Each later pass searches
            // just past the previous match, so nth=2 finds the second echoed "> command" line.
            int at = -1;
            for (int n = 0; n < nth; n++)
            {
                at = Screens.IndexOf("> " + command + "\n", at + 1);
                if (at < 0) throw new ArgumentException($"'{command}' was not run {nth} times:\n{Screens}");
            }
            // The screen starts at the first "====" after the echoed command and ends just before
            // the following "\n----".
            int start = Screens.IndexOf("====", at);
            return Screens.Substring(start, Screens.IndexOf("\n----", start) - start);
        }

        /// <summary>The last screen.</summary>
        public string Last
        {
            get
            {
                // The +1 skips the newline, so the slice begins at the "====" of the final screen.
                int start = Screens.LastIndexOf("\n====") + 1;
                return Screens.Substring(start, Screens.IndexOf("\n----", start) - start);
            }
        }
    }
}
