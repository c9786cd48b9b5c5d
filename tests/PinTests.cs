/*
 * Checks the PIN page at start and on resume. It also checks a reset through security answers in a
 * second process on the same folder, and a reset ordered by the server through the heartbeat.
 */
using dNav.Tests.Support;
using Lanvilor.dNav.Interfaces.General;
using Xunit;

namespace dNav.Tests
{
    public class PinTests
    {
        [Fact]
        public void WrongPinIsRefusedAndTheRightOneOpensHome()
        {
            // Only 1234 matches Installed.Pin. 9999 is refused with a message, and the script
            // still ends on home.
            JobRun run = JobRun.Start(Regimen.Regimen1, "type pinEntry 9999\ntype pinEntry 12.4\ntype pinEntry 1234");
            Assert.Contains("Invalid PIN", run.After("type pinEntry 9999"));
            // Four characters that are not all digits are no PIN; the entry keeps the digits.
            Assert.DoesNotContain("\n! ", run.Screens);
            Assert.Contains("(HomePage)", run.Last);
        }

        [Fact]
        public void ResumingAsksForThePinAgain()
        {
            // Away from an empty E1's Help, the PIN leads home.
            JobRun run = JobRun.Start(Regimen.Regimen1, "type pinEntry 1234\ntap Enter glucose\ntap Help\nsleep\nresume\ntype pinEntry 1234");
            // Resuming after sleep puts the PIN page back before any other screen.
            Assert.Contains("(PinEntryPage)", run.After("resume"));
            Assert.Contains("(HomePage)", run.Last);
        }

        [Fact]
        public void SecurityAnswersResetAForgottenPin()
        {
            // The three answers saved here are typed back on the next start's Forgot PIN page.
            JobRun run = JobRun.Start(Regimen.Regimen1, "type pinEntry 1234\nmenu\ntap Security settings\ntype securityAnswer1 11\ntype securityAnswer2 22\ntype securityAnswer3 33\ntap Save");
            string screens = PhoneProcess.Run(run.Home, "tap Forgot PIN\ntype entry1 11\ntype entry2 22\ntype entry3 33\ntap Log in");
            Assert.Contains("(PINResetPage)", screens);
            // Only text after the last echoed "> tap Log in" is searched, so the home page found
            // is the one the reset reached.
            Assert.Contains("(HomePage)", screens.Substring(screens.LastIndexOf("> tap Log in")));
        }

        [Fact]
        public void ServerSideResetSkipsThePin()
        {
            // The heartbeat carries PinReset, and the app confirms it with a POST for user 7, the
            // installed LanvilorID.
            JobRun run = JobRun.Start(Regimen.Regimen1, "wait 1", new ServerUser { PinReset = true });
            Assert.Contains("(HomePage)", run.Last);
            Assert.Contains("POST /backend/users/7/pinreset true", run.ServerLog);
        }
    }
}
