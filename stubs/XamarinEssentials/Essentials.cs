// Stand-in for Xamarin.Essentials on Android: the main thread is the stand-in's UI thread,
// preferences are kept in a file in the data folder, and the device and app facts come from the
// Android stand-in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        /// <summary>
        /// Does nothing in this stub; Xamarin.Essentials keeps the activity it is given so that
        /// later calls can reach the current activity.
        /// </summary>
        public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle) { }
    }

    public static class MainThread
    {
        public static bool IsMainThread => UiThread.Main.IsCurrent;

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread) action();
            else UiThread.Main.Post(action);
        }

        public static Task InvokeOnMainThreadAsync(Action action)
        {
            return InvokeOnMainThreadAsync(() => { action(); return Task.CompletedTask; });
        }

        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask)
        {
            if (IsMainThread) return funcTask();
            var done = new TaskCompletionSource<bool>();
            UiThread.Main.Post(async () =>
            {
                try { await funcTask(); done.SetResult(true); }
                catch (Exception e) { done.SetException(e); }
            });
            return done.Task;
        }
    }

    /// <summary>
    /// Preferences kept as Android keeps them: shared_prefs/NAME.xml in the data folder.
    /// </summary>
    public static class Preferences
    {
        private static readonly object Gate = new object();

        private static string PathOf(string sharedName) => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "shared_prefs", sharedName + ".xml");

        private static string Read(string key, string sharedName)
        {
            lock (Gate)
            {
                string path = PathOf(sharedName);
                return File.Exists(path) ? XElement.Load(path).Elements("item").FirstOrDefault(e => (string)e.Attribute("name") == key)?.Value : null;
            }
        }

        public static bool ContainsKey(string key, string sharedName) => Read(key, sharedName) != null;

        public static string Get(string key, string defaultValue, string sharedName) => Read(key, sharedName) ?? defaultValue;
        public static bool Get(string key, bool defaultValue, string sharedName) => Read(key, sharedName) is string s ? bool.Parse(s) : defaultValue;
        public static int Get(string key, int defaultValue, string sharedName) => Read(key, sharedName) is string s ? int.Parse(s, CultureInfo.InvariantCulture) : defaultValue;
        public static long Get(string key, long defaultValue, string sharedName) => Read(key, sharedName) is string s ? long.Parse(s, CultureInfo.InvariantCulture) : defaultValue;
        public static DateTime Get(string key, DateTime defaultValue, string sharedName) => Read(key, sharedName) is string s ? DateTime.FromBinary(long.Parse(s, CultureInfo.InvariantCulture)) : defaultValue;

        public static void Set(string key, string value, string sharedName)
        {
            lock (Gate)
            {
                string path = PathOf(sharedName);
                XElement map = File.Exists(path) ? XElement.Load(path) : new XElement("map");
                map.Elements("item").Where(e => (string)e.Attribute("name") == key).Remove();
                if (value != null) map.Add(new XElement("item", new XAttribute("name", key), value));
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                map.Save(path);
            }
        }
    }

    public enum DeviceType
    {
        Virtual = 2
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string name;
        private DevicePlatform(string name) { this.name = name; }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform Unknown { get; } = new DevicePlatform("Unknown");

        public bool Equals(DevicePlatform other) => name == other.name;
        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);
        public override int GetHashCode() => name?.GetHashCode() ?? 0;
        public override string ToString() => name ?? "";
        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public readonly struct DeviceIdiom
    {
        private readonly string name;
        private DeviceIdiom(string name) { this.name = name; }
        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");
        public override string ToString() => name ?? "";
    }

    public static class DeviceInfo
    {
        public static string Model => Android.OS.Build.Model;
        public static string Manufacturer => Android.OS.Build.Manufacturer;
        public static string Name => Android.OS.Build.Model;
        public static string VersionString => Android.OS.Build.VERSION.Release;
        public static DevicePlatform Platform => DevicePlatform.Android;
        /// <summary>
        /// Always Phone here, unlike Xamarin.Essentials, which works the idiom out from the device.
        /// </summary>
        public static DeviceIdiom Idiom => DeviceIdiom.Phone;
        /// <summary>
        /// Always Virtual here; Xamarin.Essentials tells an emulator from a physical device by the
        /// build facts.
        /// </summary>
        public static DeviceType DeviceType => DeviceType.Virtual;
    }

    public static class AppInfo
    {
        private static Android.Content.PM.PackageInfo Package => Android.App.Application.Context.PackageManager.GetPackageInfo(Android.App.Application.Context.PackageName, Android.Content.PM.PackageInfoFlags.None);

        /// <summary>
        /// A fixed name in this stub; Xamarin.Essentials reads the application's label.
        /// </summary>
        public static string Name => "d-Nav";
        public static string VersionString => Package?.VersionName;
        public static string BuildString => Package?.LongVersionCode.ToString(CultureInfo.InvariantCulture);
    }

    public static class Vibration
    {
        /// <summary>
        /// Does nothing here; Xamarin.Essentials vibrates the device for the given number of
        /// milliseconds.
        /// </summary>
        public static void Vibrate(double duration) { }
    }
}
