using dNav.Tests.Support;
using Lanvilor.dNav.Interfaces.General;
using Xunit;

namespace dNav.Tests
{
    public class StartupTests
    {
        [Fact]
        public void EmptyDataFolderStartsTheInstallation()
        {
            string screen = PhoneProcess.Run(Installed.NewHome(), "");
            Assert.Contains("(InstallationPage) ====", screen);
        }

        [Fact]
        public void InstallIsRefusedByTheLicenceServer()
        {
            using var server = new BackendProcess(new { Configurations = BackendProcess.Configurations });
            string screen = PhoneProcess.Run(Installed.NewHome(), "pick countryPicker This machine\ntype licenseEntry 123456\ntype codeEntry 1234\ntap Register", server.Registry);
            Assert.Contains("[picker countryPicker 'Select Country': This machine; selected: This machine]", screen);
            Assert.EndsWith("The licence key and confirmation code were not accepted.", screen.Substring(0, screen.LastIndexOf("[button Register]")).TrimEnd());
            Assert.Contains("POST /backend/users/install", server.Log);
        }

        [Fact]
        public void InstalledUserStartsAtThePinPage()
        {
            string screen = PhoneProcess.Run(Installed.Home(Installed.Prescription(Regimen.Regimen1)), "");
            Assert.Contains("(PinEntryPage) ====", screen);
        }
    }
}
