/*
 * Starts the Android app. OnCreate first hooks two unhandled-exception sources to a crash-file
 * writer, then initialises Xamarin.Forms and its plugins and registers the platform services. It
 * then loads either the installer or the main application, depending on whether a backend endpoint
 * is stored. The two renderer attributes map the shared date and time pickers to their Android
 * renderers.
 */
using System;
using System.IO;
using Android.App;
using Android.OS;
using Android.Runtime;
using dNav.Database;
using dNav.Droid.Renderers;
using dNav.Interfaces;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(dNav.Controls.VALNORIODatePicker), typeof(VALNORIODatePickerRenderer))]
[assembly: ExportRenderer(typeof(dNav.Controls.VALNORIOTimePicker), typeof(VALNORIOTimePickerRenderer))]

namespace dNav.Droid
{
    /// <summary>
    /// MainLauncher makes this the activity started from the launcher icon.
    /// </summary>
    [Activity(Label = "d-Nav", MainLauncher = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Exceptions raised through the Android runtime come in here; the AppDomain handler
            // below catches the rest.
            AndroidEnvironment.UnhandledExceptionRaiser += (sender, e) => WriteCrashLog(e.Exception);
            // If the thrown object is not an Exception, 'as' gives null and the file holds only
            // the timestamp and a space.
            AppDomain.CurrentDomain.UnhandledException += (sender, e) => WriteCrashLog(e.ExceptionObject as Exception);

            // Forms.Init must run before LoadApplication and before DependencyService or the
            // renderers are used.
            Forms.Init(this, savedInstanceState);
            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);

            // There are no [assembly: Dependency] attributes, so the services are registered here,
            // before the app's OnStart asks for them.
            DependencyService.Register<IDataService, DataService>();
            DependencyService.Register<IAppVersion, AppVersionHelper>();
            DependencyService.Register<IFixDateTime, FixDateTime>();
            DependencyService.Register<IPushTokenHelper, PushTokenHelper>();
            DependencyService.Register<IAppForegroundBackgroundState, AppForegroundBackgroundStageImpl>();
            DependencyService.Register<IKeyboardHelper, KeyboardHelper>();
            DependencyService.Register<ICloseApplication, CloseApplication>();

            // Until a backend endpoint is stored, the app is not installed yet.
            if (dNavDatabase.BackendWebServiceEndpoint.Length == 0)
            {
                LoadApplication(new AppDoInstall());
            }
            else
            {
                LoadApplication(new App());
            }
        }

        /// <summary>
        /// Writes the exception into the first free dNavDroidCrash{1..9}.log, which App.OnStart logs
        /// as fatal and deletes on the next start.
        /// </summary>
        private static void WriteCrashLog(Exception exception)
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // There are only nine slots; once all nine files exist, further crashes are not
            // written.
            for (int fileNumber = 1; fileNumber <= 9; fileNumber++)
            {
                string path = Path.Combine(folder, $"dNavDroidCrash{fileNumber}.log");
                if (!File.Exists(path))
                {
                    // The time is written as UTC in round-trip 'O' format, followed by the
                    // exception's ToString with its stack trace.
                    File.WriteAllText(path, $"{DateTime.UtcNow:O} {exception}");
                    return;
                }
            }
        }
    }
}
