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
        public void InstalledUserStartsAtThePinPage()
        {
            string screen = PhoneProcess.Run(Installed.Home(Installed.Prescription(Regimen.Regimen1)), "");
            Assert.Contains("(PinEntryPage) ====", screen);
        }
    }
}
