// Stand-in for Android.App of Mono.Android: the application context, activities and services with
// their lifecycle, the process importance, and notifications, which are printed.
using Android.Content;
using Android.OS;
using Android.Views;
using System;

namespace Android.App
{
    public class Application : ContextWrapper
    {
        /// <summary>The application context; the host sets it before the activity is created.</summary>
        public static Context Context { get; set; } = new Application();
    }

    public class Activity : ContextWrapper
    {
        public Window Window { get; } = new Window();

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        /// <summary>The device back key when nothing consumed it: the activity finishes and goes to the background.</summary>
        public virtual void OnBackPressed()
        {
            PerformPause();
            PerformStop();
        }

        // What the system calls, as Android's instrumentation does.
        public void PerformCreate(Bundle savedInstanceState)
        {
            // The app's personal folder is its data folder, which here is HOME.
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Environment.GetEnvironmentVariable("HOME"));
            OnCreate(savedInstanceState);
        }
        public void PerformStart() { OnStart(); ActivityManager.CurrentImportance = Importance.Foreground; }
        public void PerformRestart() { OnRestart(); PerformStart(); }
        public void PerformResume() { OnResume(); }
        public void PerformPause() { OnPause(); }
        public void PerformStop() { ActivityManager.CurrentImportance = Importance.Background; OnStop(); }
    }

    public class Service : ContextWrapper
    {
    }

    public enum Importance
    {
        Foreground = 100,
        Background = 400
    }

    public class ActivityManager
    {
        /// <summary>The importance of this process: foreground while an activity is started.</summary>
        public static Importance CurrentImportance { get; set; } = Importance.Background;

        public class RunningAppProcessInfo
        {
            public Importance Importance { get; internal set; }
        }

        public static void GetMyMemoryState(RunningAppProcessInfo outState)
        {
            // This reports only the value that PerformStart and PerformStop set, where Android
            // fills in the process's actual state.
            outState.Importance = CurrentImportance;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        Mutable = 0x02000000,
        UpdateCurrent = 0x08000000
    }

    public class PendingIntent
    {
        public Intent Intent { get; private set; }
        public PendingIntentFlags Flags { get; private set; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            // The context and requestCode are ignored and each call makes a new object. Android
            // instead matches an existing pending intent by request code and intent, and
            // UpdateCurrent updates the match.
            return new PendingIntent { Intent = intent, Flags = flags };
        }
    }

    public enum NotificationImportance
    {
        Default = 3
    }

    public class NotificationChannel
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) { }
    }

    public class Notification
    {
        public string ChannelId { get; private set; }
        public int SmallIcon { get; private set; }
        public string Title { get; private set; }
        public string Text { get; private set; }
        public bool AutoCancel { get; private set; }
        public PendingIntent ContentIntent { get; private set; }

        public class Builder
        {
            private readonly Notification n = new Notification();
            public Builder(Context context) { }
            public Builder(Context context, string channelId) { n.ChannelId = channelId; }
            public Builder SetSmallIcon(int icon) { n.SmallIcon = icon; return this; }
            public Builder SetContentTitle(string title) { n.Title = title; return this; }
            public Builder SetContentText(string text) { n.Text = text; return this; }
            public Builder SetAutoCancel(bool autoCancel) { n.AutoCancel = autoCancel; return this; }
            public Builder SetContentIntent(PendingIntent intent) { n.ContentIntent = intent; return this; }
            public Notification Build() { return n; }
        }
    }

    /// <summary>
    /// Shows a notification by printing it.
    /// </summary>
    public class NotificationManager
    {
        private static readonly NotificationManager Shared = new NotificationManager();

        public static NotificationManager FromContext(Context context) { return Shared; }

        /// <summary>
        /// The channel is not registered here, and Notify prints every notification whatever its
        /// channel. On Android, a notification for an unregistered channel is not shown.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
        }

        public void Notify(int id, Notification notification)
        {
            Console.WriteLine($"[notification {id}] {notification.Title}: {notification.Text} (opens {notification.ContentIntent?.Intent?.Component?.Name})");
        }
    }
}
