using dNav.Common.Models;
using dNav.Network;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace dNav
{
    public static class PushNotificationManager
    {
        /// <summary>
        /// This will will send a new token to the server every time the app starts. 
        /// This is to account for cases where if an app is removed from the the Android
        /// "Always running in Background" for a very long period of time, the token seems to
        /// reset in Firebase, and not get sent to the server. 
        /// 
        /// With this method, every time the app starts, if there is a token, it will send
        /// the token to the server. I guess this ensures that the server will always have
        /// the correct token for daily sync.
        /// </summary>
        /// <returns></returns>
        public async static Task UpdatePushTokenIfNeeded()
        {
            // Without a user there is no ID to post against, so nothing is saved or sent.
            var user = App.Database.GetUserDemographic();
            if (user == null)
                return;

            // Get latest token and system
            var pushToken = DependencyService.Get<IPushTokenHelper>().PushToken;
            var isAndroid = DependencyService.Get<IPushTokenHelper>().IsAndroid;

            // With no token, the saved value is left as it is and nothing is posted.
            if (string.IsNullOrEmpty(pushToken))
                return;

            // Get what was saved before 
            var oldPushToken = Preferences.Get(Constants.OldPushTokenPropertyKey, "",
                Constants.PREFERENCES_sharedName);

            // Are they the same?
            if (pushToken == oldPushToken)
                return;

            // Save it
            Preferences.Set(Constants.OldPushTokenPropertyKey, pushToken, 
                Constants.PREFERENCES_sharedName);

            // Send it to the server
            var newDevice = new DeviceDTO() { Token = pushToken, IsAndroid = isAndroid };
            // The token is saved before posting. If the post fails, the saved value is cleared so
            // the next call sees a mismatch and posts again.
            var result = await BackendHelper.AttemptPostDeviceAsync(user.LanvilorID, newDevice);

            // Ok?
            if (result.Success)
                return;

            // Not Ok - they will try next time
            Preferences.Set(Constants.OldPushTokenPropertyKey, "",
                Constants.PREFERENCES_sharedName);
        }
    }
}
