// Stand-in for Android.OS, Android.Views, Android.Widget and Android.Runtime of Mono.Android: the
// device build facts, the process (killing it ends the program), bundles, views and the keyboard.
using System;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        Kitkat = 19,
        Lollipop = 21,
        M = 23,
        N = 24,
        O = 26,
        P = 28,
        Q = 29,
        R = 30,
        S = 31,
        Tiramisu = 33
    }

    public static class Build
    {
        public static string Manufacturer => "dNav";
        public static string Model => "phone stand-in";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
            public static string Release => "13";
        }
    }

    public class Bundle
    {
    }

    public interface IBinder
    {
    }

    public static class Process
    {
        /// <summary>What ending the process does; the program exits unless a host sets its own.</summary>
        public static Action<int> Killer { get; set; } = pid => Environment.Exit(0);

        public static int MyPid() => Environment.ProcessId;

        public static void KillProcess(int pid)
        {
            Console.WriteLine($"[process {pid} killed]");
            Killer(pid);
        }
    }
}

namespace Android.Views
{
    public enum TextAlignment
    {
        Inherit = 0,
        ViewStart = 5,
        ViewEnd = 6
    }

    public class View
    {
        private class Token : Android.OS.IBinder { }

        public Android.OS.IBinder WindowToken { get; } = new Token();
        public TextAlignment TextAlignment { get; set; }
    }

    public class Window
    {
        public View DecorView { get; } = new View();
    }
}

namespace Android.Views.InputMethods
{
    [Flags]
    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1,
        NotAlways = 2
    }

    public class InputMethodManager : Java.Lang.Object
    {
        internal static readonly InputMethodManager Shared = new InputMethodManager();

        /// <summary>How many times the soft keyboard was hidden.</summary>
        public static int HideCount { get; private set; }

        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags)
        {
            HideCount++;
            return true;
        }
    }
}

namespace Android.Widget
{
    public class TextView : Android.Views.View
    {
    }

    public class EditText : TextView
    {
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception e) { Exception = e; }
        public Exception Exception { get; }
        public bool Handled { get; set; }
    }

    public static class AndroidEnvironment
    {
        /// <summary>Raised for an exception that escapes the UI thread, before the app is ended.</summary>
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        internal static bool Raise(Exception e)
        {
            var args = new RaiseThrowableEventArgs(e);
            UnhandledExceptionRaiser?.Invoke(null, args);
            return args.Handled;
        }
    }
}
