// Stand-in for Java.Lang, Java.Text, Java.Util, Play Services' clock, Firebase Messaging and the
// current-activity plugin: the called members only.
using System;
using System.Collections.Generic;

namespace Java.Lang
{
    public class Object
    {
    }

    public static class JavaSystem
    {
        public static long CurrentTimeMillis() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }
}

namespace Java.Util
{
    public class Date
    {
        public Date(long millis) { Millis = millis; }
        public long Millis { get; }
    }

    public class Locale
    {
        public static Locale Us { get; } = new Locale();
    }
}

namespace Java.Text
{
    /// <summary>
    /// Formats a date in local time; the pattern letters used here mean the same in .NET, which
    /// writes Latin digits in every locale.
    /// </summary>
    public class SimpleDateFormat
    {
        private readonly string pattern;
        public SimpleDateFormat(string pattern, Java.Util.Locale locale) { this.pattern = pattern; }
        public string Format(Java.Util.Date date) => DateTimeOffset.FromUnixTimeMilliseconds(date.Millis).LocalDateTime.ToString(pattern);
    }
}

namespace Android.Gms.Common.Util
{
    public interface IClock
    {
        long CurrentTimeMillis();
    }

    public class DefaultClock : IClock
    {
        public static IClock Instance { get; } = new DefaultClock();
        public long CurrentTimeMillis() => Java.Lang.JavaSystem.CurrentTimeMillis();
    }
}

namespace Firebase.Messaging
{
    public class RemoteMessage
    {
        private readonly Notification notification;

        /// <summary>A message as Firebase delivers it: a notification body, data, or both.</summary>
        public RemoteMessage(string notificationBody, IDictionary<string, string> data)
        {
            notification = notificationBody == null ? null : new Notification(notificationBody);
            Data = data ?? new Dictionary<string, string>();
        }

        public IDictionary<string, string> Data { get; }

        /// <summary>Null for a data-only message.</summary>
        public Notification GetNotification() => notification;

        public class Notification
        {
            public Notification(string body) { Body = body; }
            public string Body { get; }
        }
    }

    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnMessageReceived(RemoteMessage message) { }
        public virtual void OnNewToken(string token) { }
    }
}

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Android.App.Activity Activity { get; set; }
        void Init(Android.App.Activity activity, Android.OS.Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        private class CurrentActivityImplementation : ICurrentActivity
        {
            public Android.App.Activity Activity { get; set; }
            public void Init(Android.App.Activity activity, Android.OS.Bundle bundle) { Activity = activity; }
        }

        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();
    }
}
