/*
 * Exposes the push registration token that the messaging service saved in shared preferences. It
 * also flags the platform as Android.
 */
using Android.App;
using Android.Content;
using Android.OS;
using dNav.Droid;
using Firebase.Messaging;
using System.Text;

namespace dNav.Droid
{
    public class PushTokenHelper : IPushTokenHelper
    {
        public string PushToken
        {
            get
            {
                var context = Android.App.Application.Context;
                var prefs = context.GetSharedPreferences("instance_token", FileCreationMode.Private);
                // Returns "" until a token has been stored.
                string token = prefs.GetString("pushToken", "");
                return token;
            }
        }

        public bool IsAndroid
        {
            get { return true; }
        }
    }
}
