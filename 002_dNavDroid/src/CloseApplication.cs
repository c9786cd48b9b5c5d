/*
 * Ends the app at once by killing its own process by its id.
 */
using Android.OS;
using dNav.Interfaces;

namespace dNav.Droid
{
    public class CloseApplication : ICloseApplication
    {
        public void CloseTheApplication()
        {
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
        }
    }
}
