using System;
using System.Collections.Generic;
using System.Linq;
using dNav.Common;
using dNav.Common.Models;
using dNav.Network;
using dNav.Tests.Support;
using Lanvilor.dNav.Interfaces.General;
using Xunit;

namespace dNav.Tests
{
    /// <summary>
    /// The app's own web calls against the server stand-in, from a data folder that points at it.
    /// </summary>
    public class BackendTests : IClassFixture<BackendTests.Server>
    {
        /// <summary>
        /// xUnit builds one instance for the whole class and disposes it after the last test, so
        /// data one test leaves on the server, such as the posted glucose reading, is still there
        /// for the others.
        /// </summary>
        public class Server : IDisposable
        {
            public readonly BackendProcess Backend;
            public readonly string Home;

            public Server()
            {
                Backend = new BackendProcess(new
                {
                    Configurations = BackendProcess.Configurations,
                    Users = new[]
                    {
                        new
                        {
                            // The user's ID is Installed.LanvilorID, so heartbeat, glucose and
                            // SaaS calls made with that ID find this user, while the heartbeat for
                            // 99 further down fails because no such user was seeded.
                            User = new UserDTO { LanvilorID = Installed.LanvilorID, LicenseKey = "123456", ConfirmationCode = "1234", IsLicenseActive = true, SharableUniqueIDForSAASUser = "saas-7", AppFingerprint = Installed.Fingerprint },
                            PushPrescriptions = new[] { new PushPrescriptionDTO { PushPrescription1up = 31, Regimen = 1, R1_BasalDrug1up = Installed.BasalDrug, R1_DailyDoseUnits = 24, ConfirmationCode = "5678", PrescriptionDate = DateTime.UtcNow } }
                        }
                    },
                    Drugs = new { Basal = new[] { Installed.BasalDrug }, Bolus = new[] { Installed.BolusDrug }, Premixed = new[] { Installed.PremixedDrug } }
                });
                // Setting the variable changes the whole test process, so it stays in force for
                // every later test in this process, not only for this class.
                Environment.SetEnvironmentVariable("DNAV_GLOBAL_REGISTRY", Backend.Registry);
                Home = Installed.Home(Installed.Prescription(Regimen.Regimen1), Backend.Backend);
            }

            public void Dispose() => Backend.Dispose();
        }

        private readonly Server server;

        public BackendTests(Server server) => this.server = server;

        /// <summary>
        /// The task runs inside WithDatabase on the fixture's folder and is waited on
        /// synchronously; GetAwaiter().GetResult() rethrows the task's own exception rather than an
        /// AggregateException, so a failing helper fails the test with its real error.
        /// </summary>
        private T Call<T>(Func<System.Threading.Tasks.Task<T>> call)
        {
            T result = default;
            Installed.WithDatabase(server.Home, db => result = call().GetAwaiter().GetResult());
            return result;
        }

        [Fact]
        public void RegistryListsTheStandInsConfiguration()
        {
            // The helper is passed as a method group, which fits Func<Task<T>> because it takes no
            // arguments.
            var list = Call(WebServicesConfigHelper.AttemptGetGlobalRegistryListOfWebserviceEndpoints);
            Assert.True(list.Success);
            Assert.Equal(server.Backend.Backend, Assert.Single(list.Result).BackendWebServiceAPI);
        }

        [Fact]
        public void InstallIsRefused()
        {
            var install = Call(() => BackendHelper.AttemptPostInstallationAsync(new InstallDTO { InstallationKey = "123456", ConfirmationCode = "1234" }, 1, "env", server.Backend.Backend, "backend-key"));
            Assert.False(install.Success);
            // The failure alone could come from any fault, so the log check proves that the
            // request really reached the install endpoint before being refused.
            Assert.Contains("POST /backend/users/install", server.Backend.Log);
        }

        [Fact]
        public void HeartbeatHandsOutAPushedPrescriptionOnce()
        {
            var first = Call(() => BackendHelper.AttemptGetHeartbeatInfoAsync(Installed.LanvilorID, 0, 0, "0"));
            // Both calls use the same user; the test pins that prescription 31 arrives with the
            // first heartbeat and is no longer there on the second, so it relies on no other test
            // in the class calling the heartbeat before it.
            var second = Call(() => BackendHelper.AttemptGetHeartbeatInfoAsync(Installed.LanvilorID, 0, 1, "0"));
            Assert.Equal(31, first.Result.pushPrescriptionDTO.PushPrescription1up);
            Assert.True(first.Result.userDTO.IsLicenseActive);
            Assert.Null(second.Result.pushPrescriptionDTO);
            Assert.False(Call(() => BackendHelper.AttemptGetHeartbeatInfoAsync(99, 0, 0, "0")).Success);
        }

        [Fact]
        public void PostedGlucoseIsReadBack()
        {
            // The reading time is a fixed DateTime with unspecified kind, and the read-back below
            // matches it by plain DateTime equality together with the 142 mg/dL value.
            var reading = new GlucoseEventDTO { dNavUser1up = Installed.LanvilorID, GlucoseMgPerDl = 142, GlucoseEventType1up = 1, GlucoseEventDtm = new DateTime(2026, 12, 1, 7, 30, 0) };
            Assert.True(Call(() => BackendHelper.AttemptPostUserGlucose(Installed.LanvilorID, reading)).Success);
            var history = Call(() => BackendHelper.AttemptGetUserGlucoseAsync(Installed.LanvilorID));
            Assert.Contains(history.Result, g => g.GlucoseMgPerDl == 142 && g.GlucoseEventDtm == reading.GlucoseEventDtm);
        }

        [Fact]
        public void SaasTitratesAReadingWithTheLibrary()
        {
            var start = new DateTime(2026, 11, 1, 8, 0, 0);
            Call(async () =>
            {
                await SAASHelper.ConfigResetState(new NewStateDTO
                {
                    LanvilorID = Installed.LanvilorID, Scenario1up = -1234, ExtraData = "",
                    IDFs = new List<IdfDTOSaaS> { new IdfDTOSaaS { Regimen = 1, IsFullUpdate = true, IsExternalIdf = true, LongActingDrugType = Installed.BasalDrug, LongActingDose = 20, Timestamp = start } },
                    PHEs = new List<PheDTOSaaS>()
                });
                // Call needs a result type, so the reset lambda returns a dummy 0 that is ignored.
                return 0;
            });
            // Worked case: the reset leaves a 20-unit long-acting dose at start, and a breakfast
            // reading of 50 one day later makes the library issue one new dose of 18 units, a
            // 2-unit cut on the long-acting component.
            PheResultDTO result = Call(() => SAASHelper.GetUpdateDosage(new PheDTOSaaS { Type = "Breakfast", Glucose = 50, Timestamp = start.AddDays(1), TimeOfReading = start.AddDays(1) }));
            Assert.Equal("DOSE_OK", result.getDoseStatus);
            Assert.True(result.newAIDFGenerated);
            Assert.Equal(18, result.newAIDFs.Single().LongActingDose);
            Assert.Equal("LA", result.newAIDFs.Single().SheImpactedThisDoseComponent);
        }
    }
}
