// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init puts platform services into Xamarin.Forms
// that run everything on one UI thread with a queue; FormsAppCompatActivity loads the application
// and sends it start, sleep and resume as the real one does; pages that are on screen get their
// appearing and disappearing, and their alerts and action sheets are kept until the host answers.
using Android.Content;
using Android.OS;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo();
            // The idiom is fixed to Phone here, where Xamarin.Forms on Android picks it from the
            // device's screen.
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            Internals.Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            PageTracker.Start();
            IsInitialized = true;
        }

        private class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// The UI thread: one thread that runs posted work in order, and fires Device timers.
    /// </summary>
    public sealed class UiThread : SynchronizationContext
    {
        private class Timer
        {
            public TimeSpan Due;
            public TimeSpan Interval;
            public Func<bool> Callback;
        }

        public static UiThread Main { get; } = new UiThread();

        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly List<Timer> timers = new List<Timer>();
        private readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        private readonly Thread thread;
        private int busy;
        private long lastActivityTicks;

        /// <summary>Runs after each piece of work, so the screen follows what the work changed.</summary>
        public event Action AfterWork;

        private UiThread()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "UI thread" };
            thread.Start();
            System.Diagnostics.DiagnosticListener.AllListeners.Subscribe(new NetworkWatch(this));
        }

        private int requestsInFlight;

        /// <summary>Counts the app's web requests in flight, so that waiting for quiet includes them.</summary>
        private class NetworkWatch : IObserver<System.Diagnostics.DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            private readonly UiThread ui;
            public NetworkWatch(UiThread ui) { this.ui = ui; }
            public void OnNext(System.Diagnostics.DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener") listener.Subscribe(this, name => name.StartsWith("System.Net.Http.HttpRequestOut"));
            }
            public void OnNext(KeyValuePair<string, object> e)
            {
                if (e.Key.EndsWith(".Start")) Interlocked.Increment(ref ui.requestsInFlight);
                if (e.Key.EndsWith(".Stop")) Interlocked.Decrement(ref ui.requestsInFlight);
                Interlocked.Exchange(ref ui.lastActivityTicks, DateTime.UtcNow.Ticks);
            }
            public void OnError(Exception error) { }
            public void OnCompleted() { }
        }

        public bool IsCurrent => Thread.CurrentThread == thread;

        private TimeSpan Now => clock.Elapsed;

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => { d(state); return 0; });

        public void Post(Action work)
        {
            Interlocked.Increment(ref busy);
            queue.Add(work);
        }

        /// <summary>Runs work on the UI thread and waits for its result.</summary>
        public T Invoke<T>(Func<T> work)
        {
            if (IsCurrent) return work();
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try { done.SetResult(work()); }
                catch (Exception e) { done.SetException(e); }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        public void Invoke(Action work) => Invoke(() => { work(); return 0; });

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (timers) timers.Add(new Timer { Due = Now + interval, Interval = interval, Callback = callback });
        }

        /// <summary>
        /// Waits until the UI thread and the network have had nothing to do for a quiet spell, or
        /// the limit passes.
        /// </summary>
        public void WaitIdle(int quietMs = 300, int limitMs = 15000)
        {
            var limit = System.Diagnostics.Stopwatch.StartNew();
            while (limit.ElapsedMilliseconds < limitMs)
            {
                long sinceActivity = (DateTime.UtcNow.Ticks - Interlocked.Read(ref lastActivityTicks)) / TimeSpan.TicksPerMillisecond;
                if (Volatile.Read(ref busy) == 0 && Volatile.Read(ref requestsInFlight) == 0 && sinceActivity >= quietMs) return;
                Thread.Sleep(20);
            }
        }

        private void Loop()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                if (queue.TryTake(out Action work, 20))
                {
                    Run(work);
                    Interlocked.Decrement(ref busy);
                }
                Timer dueTimer;
                lock (timers)
                {
                    dueTimer = timers.OrderBy(t => t.Due).FirstOrDefault(t => t.Due <= Now);
                    if (dueTimer != null) timers.Remove(dueTimer);
                }
                if (dueTimer != null)
                {
                    Run(() =>
                    {
                        if (dueTimer.Callback())
                        {
                            lock (timers) { dueTimer.Due = Now + dueTimer.Interval; timers.Add(dueTimer); }
                        }
                    });
                }
            }
        }

        private void Run(Action work)
        {
            Interlocked.Exchange(ref lastActivityTicks, DateTime.UtcNow.Ticks);
            try
            {
                work();
                AfterWork?.Invoke();
            }
            catch (Exception e)
            {
                // As on a device: the app's handler sees it, then the app is ended.
                if (!global::Android.Runtime.AndroidEnvironment.Raise(e))
                {
                    Console.WriteLine("[crash] " + e);
                    global::Android.OS.Process.KillProcess(global::Android.OS.Process.MyPid());
                }
            }
            Interlocked.Exchange(ref lastActivityTicks, DateTime.UtcNow.Ticks);
        }
    }

    internal class AndroidPlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !UiThread.Main.IsCurrent;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// The theme is always Light here, where Android reports the theme the device is set to.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => UiThread.Main.Post(action);
        public void StartTimer(TimeSpan interval, Func<bool> callback) => UiThread.Main.StartTimer(interval, callback);
        public Ticker CreateTicker() => new NoTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(input)));
        /// <summary>
        /// Every named size is 14 here, whatever the size and element type, where the platform maps
        /// each NamedSize to its own value.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
        public Color GetNamedColor(string name) => Color.Default;
        /// <summary>
        /// The cancellationToken is ignored here, so cancelling does not stop the request, unlike
        /// the platform version, which passes the token on.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new System.Net.Http.HttpClient().GetStreamAsync(uri);
        /// <summary>
        /// This throws here, where the platform returns the app's isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        /// <summary>
        /// The URI is only printed, where Android starts an activity to open it.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine($"[open] {uri}");
        public void QuitApplication() => global::Android.OS.Process.KillProcess(global::Android.OS.Process.MyPid());
        /// <summary>
        /// Every view measures 100 by 20 whatever the constraints, where renderers measure the
        /// native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));

        /// <summary>Nothing is drawn, so animations have no frames to tick.</summary>
        private class NoTicker : Ticker
        {
            protected override void EnableTimer() { }
            protected override void DisableTimer() { }
        }
    }

    internal class AndroidDeviceInfo : Internals.DeviceInfo
    {
        /// <summary>
        /// The screen is a fixed 1080 by 1920 at scale 3, where the platform reads the device's
        /// display.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    /// <summary>
    /// Keeps track of the pages on screen, as the renderers would: each gets IsPlatformEnabled and
    /// its appearing and disappearing; their alerts and action sheets wait in Alerts for an answer.
    /// </summary>
    public static class PageTracker
    {
        private static readonly PropertyInfo IsPlatformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        private static List<Page> shown = new List<Page>();
        private static bool started;

        /// <summary>Open alerts (AlertArguments) and action sheets (ActionSheetArguments), newest last.</summary>
        public static List<object> Alerts { get; } = new List<object>();

        internal static void Start()
        {
            if (started) return;
            started = true;
            MessagingCenter.Subscribe<Page, AlertArguments>(Alerts, Page.AlertSignalName, (page, args) => Alerts.Add(args));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(Alerts, Page.ActionSheetSignalName, (page, args) => Alerts.Add(args));
            UiThread.Main.AfterWork += Update;
        }

        /// <summary>The pages now on screen, outermost first.</summary>
        public static List<Page> OnScreen()
        {
            var pages = new List<Page>();
            Page page = Application.Current?.MainPage;
            if (page != null && page.Navigation.ModalStack.Count > 0) page = page.Navigation.ModalStack.Last();
            while (page != null)
            {
                pages.Add(page);
                if (page is MasterDetailPage md)
                {
                    if (md.Master != null) pages.Add(md.Master);
                    page = md.Detail;
                }
                else if (page is IPageContainer<Page> container) page = container.CurrentPage;
                else page = null;
            }
            return pages;
        }

        private static void Update()
        {
            Alerts.RemoveAll(a => (a as AlertArguments)?.Result.Task.IsCompleted ?? ((ActionSheetArguments)a).Result.Task.IsCompleted);
            List<Page> now = OnScreen();
            foreach (Page page in now) IsPlatformEnabled.SetValue(page, true);
            foreach (Page gone in shown.Where(p => !now.Contains(p)).Reverse()) gone.SendDisappearing();
            List<Page> added = now.Where(p => !shown.Contains(p)).ToList();
            shown = now;
            foreach (Page page in added) page.SendAppearing();
        }
    }

    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        private Application application;
        private bool started;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            global::Android.App.Application.Context = this;
        }

        protected void LoadApplication(Application application)
        {
            this.application = application;
            Application.SetCurrentApplication(application);
        }

        protected override void OnStart()
        {
            if (started) return;
            started = true;
            application?.SendStart();
        }

        protected override void OnStop() => application?.SendSleep();
        protected override void OnRestart() => application?.SendResume();

        /// <summary>The page decides first; if it doesn't consume the key, the activity goes to the background.</summary>
        public override void OnBackPressed()
        {
            if (application?.MainPage?.SendBackButtonPressed() == true) return;
            base.OnBackPressed();
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public class DatePickerRenderer
    {
        public DatePickerRenderer(Context context) { }
        public global::Android.Widget.EditText Control { get; private set; }
        /// <summary>
        /// The argument e is ignored, so the EditText made here never shows the element's date,
        /// where the platform renderer fills its control from e.NewElement.
        /// </summary>
        protected virtual void OnElementChanged(ElementChangedEventArgs<DatePicker> e) { Control = Control ?? new global::Android.Widget.EditText(); }
    }

    public class TimePickerRenderer
    {
        public TimePickerRenderer(Context context) { }
        public global::Android.Widget.EditText Control { get; private set; }
        protected virtual void OnElementChanged(ElementChangedEventArgs<TimePicker> e) { Control = Control ?? new global::Android.Widget.EditText(); }
    }
}
