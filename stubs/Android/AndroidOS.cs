// Stand-in for Android.OS, Android.Views, Android.Widget and Android.Runtime of Mono.Android: the
// device build facts, the process (killing it ends the program), bundles, views and the keyboard.
using System;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        O = 26,
        P = 28,
        S = 31,
        Tiramisu = 33
    }

    public static class Build
    {
        /// <summary>
        /// These build facts are fixed here, where Android reports the device's own.
        /// </summary>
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
        public static int MyPid() => Environment.ProcessId;

        public static void KillProcess(int pid)
        {
            Console.WriteLine($"[process {pid} killed]");
            // The pid is only printed: whatever process it names, this program exits with code 0.
            Environment.Exit(0);
        }
    }
}

namespace Android.Views
{
    public enum TextAlignment
    {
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
        NotAlways = 2
    }

    public class InputMethodManager : Java.Lang.Object
    {
        internal static readonly InputMethodManager Shared = new InputMethodManager();

        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags)
        {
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
