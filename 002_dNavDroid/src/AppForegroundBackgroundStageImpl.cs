/*
 * Reports whether this app's process is in the background by asking Android for the process's own
 * memory state and importance.
 */
using Android.App;
using dNav.Interfaces;

namespace dNav.Droid
{
    public class AppForegroundBackgroundStageImpl : IAppForegroundBackgroundState
    {
        public bool IsAppInBackground()
        {
            bool isInBackground;
            ActivityManager.RunningAppProcessInfo currentProcessInfo = new ActivityManager.RunningAppProcessInfo();
            ActivityManager.GetMyMemoryState(currentProcessInfo);
            // Any importance other than Foreground, including Visible, counts as background.
            isInBackground = (currentProcessInfo.Importance != Importance.Foreground);
            return isInBackground;
        }
    }
}
