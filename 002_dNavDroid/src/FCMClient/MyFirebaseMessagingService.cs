/*
 * Receives Firebase Cloud Messaging pushes and shows each one as a system notification that opens
 * MainActivity. The text comes from the notification body or from a data entry whose key contains
 * "body". Failing that, it uses the static NotificationString set through AppVersionHelper, and
 * failing that, a fixed message. New registration tokens are saved in the "instance_token" shared
 * preferences under "pushToken", where PushTokenHelper reads them back.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Firebase.Messaging;
using System;
using System.Collections.Generic;

namespace dNav.Droid.FCMClient
{
    [Service(Exported = false), IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class MyFirebaseMessagingService : FirebaseMessagingService
    {
        const string CHANNEL_NAME = "d-Nav";

        public static string NotificationString { get; set; }

        public override void OnMessageReceived(RemoteMessage message)
        {
            string possibleMsg = "";
            try
            {
                // A data-only message has no notification part, so this access throws and control
                // moves to the data payload.
                possibleMsg = message.GetNotification().Body;
            }
            catch (System.Exception)
            {
                try
                {
                    IDictionary<string, string> data = message.Data;

                    foreach (KeyValuePair<string, string> item in data)
                    {
                        string key = item.Key;
                        // The match is case-sensitive and checks substrings. If several keys
                        // match, the last one enumerated wins.
                        if (key.Contains("body"))
                        {
                            possibleMsg = item.Value;
                        }
                    }
                }
                catch (System.Exception)
                {
                    // If the data payload cannot be read either, possibleMsg stays empty and the
                    // fallback text is used.
                    ;
                }
            }
            
            ShowAGenericNotification(possibleMsg);
        }

        void ShowAGenericNotification(string possibleMsg)
        {
            var intent = new Intent(this, typeof(MainActivity));
            intent.AddFlags(ActivityFlags.ClearTop);
            PendingIntentFlags pendingFlags = PendingIntentFlags.UpdateCurrent;
            // Android 12 (S) and later require an explicit mutability flag on a PendingIntent.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.S)
            {
                pendingFlags = pendingFlags | PendingIntentFlags.Mutable;
            }
            var pendingIntent = PendingIntent.GetActivity(this, 0, intent, pendingFlags);

            //Try to get it from message
            string strMsg = possibleMsg;
            if (String.IsNullOrEmpty(strMsg))
            {
                strMsg = NotificationString;
                if (String.IsNullOrEmpty(strMsg))
                {
                    strMsg = "New data received. Open d-Nav to view your data.";
                }
            }

            Android.App.Notification.Builder notificationBuilder;
            NotificationManager notificationManager = NotificationManager.FromContext(this);
            // Android 8 (O) and later require a channel. Creating a channel that already exists
            // does not duplicate it, so this runs on every message.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                NotificationChannel notificationChannel = new NotificationChannel(
                    CHANNEL_NAME,
                    CHANNEL_NAME,
                    NotificationImportance.Default);
                notificationManager.CreateNotificationChannel(notificationChannel);
                notificationBuilder = new Android.App.Notification.Builder(
                    this,
                    CHANNEL_NAME);
            }
            else
            {
                notificationBuilder = new Android.App.Notification.Builder(this);
            }
            notificationBuilder = notificationBuilder
                .SetSmallIcon(ApplicationInfo.Icon)
                .SetContentTitle(CHANNEL_NAME)
                .SetContentText(strMsg)
                .SetAutoCancel(true)
                .SetContentIntent(pendingIntent);

            // Notification id 0 is always used, so each new push replaces the one already shown.
            notificationManager.Notify(0, notificationBuilder.Build());
        }

        public override void OnNewToken(string p0)
        {
            base.OnNewToken(p0);
            var prefs = this.GetSharedPreferences("instance_token", FileCreationMode.Private);
            // Apply writes asynchronously, and PushTokenHelper later reads the same file and key.
            prefs.Edit().PutString("pushToken", p0).Apply();
        }
    }
}
