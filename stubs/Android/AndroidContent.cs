// Stand-in for Android.Content and Android.Content.PM of Mono.Android: contexts, intents, shared
// preferences kept as XML files under the data folder, and the package manager, which reads the
// package name, versionName and versionCode from the AndroidManifest.xml beside the program.
using Android.Content.PM;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";

        public virtual Context ApplicationContext => Android.App.Application.Context;
        public virtual string PackageName => PackageManager.Manifest.Attribute("package")?.Value;
        public virtual PackageManager PackageManager { get; } = new PackageManager();
        /// <summary>No resources are built here, so the manifest names no icon and Icon is 0.</summary>
        public virtual ApplicationInfo ApplicationInfo { get; } = new ApplicationInfo();

        /// <summary>Intents started here are printed.</summary>
        public virtual void StartActivity(Intent intent)
        {
            Console.WriteLine($"[start activity] {intent.Action ?? intent.Component?.Name} flags={intent.Flags}");
        }

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            // Only input_method gives a service; any other name gives null, where Android returns
            // the named system service.
            return name == InputMethodService ? Android.Views.InputMethods.InputMethodManager.Shared : null;
        }

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            // The mode is ignored and each call builds a new object, where Android returns one
            // cached instance per file name.
            return new XmlSharedPreferences(name);
        }
    }

    public class ContextWrapper : Context
    {
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x04000000,
        NewTask = 0x10000000
    }

    public enum FileCreationMode
    {
        Private = 0
    }

    public class Intent
    {
        public Intent(string action) { Action = action; }
        public Intent(Context packageContext, Type type) { Component = type; }

        public string Action { get; }
        public Type Component { get; }
        public ActivityFlags Flags { get; private set; }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        void Apply();
    }

    /// <summary>
    /// A preference file as Android keeps it: shared_prefs/NAME.xml in the data folder.
    /// </summary>
    internal class XmlSharedPreferences : ISharedPreferences, ISharedPreferencesEditor
    {
        private readonly string path;
        private readonly Dictionary<string, string> pending = new Dictionary<string, string>();

        public XmlSharedPreferences(string name)
        {
            path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "shared_prefs", name + ".xml");
        }

        private XElement Load() => File.Exists(path) ? XElement.Load(path) : new XElement("map");

        public string GetString(string key, string defValue)
        {
            return Load().Elements("string").FirstOrDefault(e => (string)e.Attribute("name") == key)?.Value ?? defValue;
        }

        /// <summary>
        /// Edit returns this same object, so puts from separate Edit calls collect in one pending
        /// set, where Android gives each call its own editor. Apply also writes the file before
        /// returning, while Android's apply writes to disk in the background.
        /// </summary>
        public ISharedPreferencesEditor Edit() => this;

        public ISharedPreferencesEditor PutString(string key, string value)
        {
            pending[key] = value;
            return this;
        }

        public void Apply()
        {
            XElement map = Load();
            foreach (var kv in pending)
            {
                map.Elements("string").Where(e => (string)e.Attribute("name") == kv.Key).Remove();
                map.Add(new XElement("string", new XAttribute("name", kv.Key), kv.Value));
            }
            pending.Clear();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            map.Save(path);
        }
    }
}

namespace Android.Content.PM
{
    public enum PackageInfoFlags
    {
        None = 0
    }

    public class PackageInfo
    {
        public string VersionName { get; internal set; }
        public long LongVersionCode { get; internal set; }
        [Obsolete("deprecated: use LongVersionCode")]
        public int VersionCode => (int)LongVersionCode;
    }

    public class ApplicationInfo
    {
        public int Icon { get; internal set; }
    }

    public class PackageManager
    {
        private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        /// <summary>The manifest element of AndroidManifest.xml beside the program.</summary>
        internal static XElement Manifest => XElement.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml"));

        public sealed class PackageInfoFlags
        {
            private PackageInfoFlags() { }
            public static PackageInfoFlags Of(long value) => new PackageInfoFlags();
        }

        public PackageInfo GetPackageInfo(string packageName, PackageManager.PackageInfoFlags flags) => GetPackageInfo(packageName, Android.Content.PM.PackageInfoFlags.None);

        public PackageInfo GetPackageInfo(string packageName, Android.Content.PM.PackageInfoFlags flags)
        {
            XElement manifest = Manifest;
            // A different package name gives null here, where Android throws
            // PackageManager.NameNotFoundException.
            if ((string)manifest.Attribute("package") != packageName)
            {
                return null;
            }
            return new PackageInfo
            {
                VersionName = (string)manifest.Attribute(AndroidNs + "versionName"),
                LongVersionCode = long.Parse((string)manifest.Attribute(AndroidNs + "versionCode"))
            };
        }
    }
}
