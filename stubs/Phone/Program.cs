// Stand-in for the phone: it creates MainActivity and starts it as Android does, then shows the
// current page as text and takes typed commands from standard input, one per line.
using Android.App;
using dNav.Droid;
using dNav.Droid.FCMClient;
using Firebase.Messaging;
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Phone
{
    public static class Program
    {
        private const string Help = "commands: tap WHAT | type WHAT TEXT | pick WHAT ITEM | toggle WHAT | answer BUTTON | back | menu | sleep | resume | wait SECONDS | push TEXT | token TEXT | quit";
        private static MainActivity activity;

        public static int Main()
        {
            UiThread ui = UiThread.Main;
            ui.Invoke(() =>
            {
                activity = new MainActivity();
                activity.PerformCreate(null);
                activity.PerformStart();
                activity.PerformResume();
            });
            ui.WaitIdle();
            Console.WriteLine(ui.Invoke(Screen.Render));

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                Console.WriteLine("> " + line);
                if (line == "quit") break;
                try
                {
                    Run(line);
                }
                catch (Exception e)
                {
                    Console.WriteLine("! " + (e.InnerException ?? e).Message);
                }
                ui.WaitIdle();
                Console.WriteLine(ui.Invoke(Screen.Render));
            }
            return 0;
        }

        private static void Run(string line)
        {
            string[] parts = line.Split(' ', 2);
            string verb = parts[0];
            string rest = parts.Length > 1 ? parts[1] : "";
            UiThread ui = UiThread.Main;
            switch (verb)
            {
                case "tap": ui.Invoke(() => Tap(rest)); break;
                case "type": ui.Invoke(() => TypeInto(rest)); break;
                case "pick": ui.Invoke(() => Pick(rest)); break;
                case "toggle": ui.Invoke(() => Toggle(rest)); break;
                case "answer": ui.Invoke(() => Answer(rest)); break;
                case "back": ui.Invoke(() => activity.OnBackPressed()); break;
                case "menu": ui.Invoke(() => { var md = PageTracker.OnScreen().OfType<MasterDetailPage>().Last(); md.IsPresented = !md.IsPresented; }); break;
                case "sleep": ui.Invoke(() => { activity.PerformPause(); activity.PerformStop(); }); break;
                case "resume": ui.Invoke(() => { activity.PerformRestart(); activity.PerformResume(); }); break;
                case "wait": Thread.Sleep(TimeSpan.FromSeconds(double.Parse(rest, System.Globalization.CultureInfo.InvariantCulture))); break;
                case "push": Task.Run(() => new MyFirebaseMessagingService().OnMessageReceived(new RemoteMessage(rest, null))).Wait(); break;
                case "token": Task.Run(() => new MyFirebaseMessagingService().OnNewToken(rest)).Wait(); break;
                default: Console.WriteLine(Help); break;
            }
        }

        private static Item Found(string what) => Screen.Find(what) ?? throw new ArgumentException($"nothing on screen is '{what}'");

        /// <summary>
        /// Splits "WHAT TEXT", where WHAT is an x:Name on screen, or else the longest prefix that
        /// names something, of the preferred kind first.
        /// </summary>
        private static (Item, string) Target(string rest, Func<Item, bool> preferred = null)
        {
            string[] words = rest.Split(' ');
            Item named = Screen.Items().FirstOrDefault(i => i.Name == words[0]);
            if (named != null) return (named, string.Join(' ', words.Skip(1)));
            for (int n = words.Length; n > 0; n--)
            {
                Item item = Screen.Find(string.Join(' ', words.Take(n)), preferred);
                if (item != null) return (item, string.Join(' ', words.Skip(n)));
            }
            throw new ArgumentException($"nothing on screen is named in '{rest}'");
        }

        private static void Tap(string what)
        {
            Item item = Found(what);
            switch (item.Element)
            {
                case Button b:
                    // A tap on a disabled button is reported as an error here, whereas on a device
                    // a disabled Xamarin.Forms button would just ignore it and raise no Clicked.
                    if (!b.IsEnabled) throw new InvalidOperationException("that button is disabled");
                    ((IButtonController)b).SendPressed();
                    ((IButtonController)b).SendReleased();
                    ((IButtonController)b).SendClicked();
                    return;
                case ToolbarItem t:
                    ((IMenuItemController)t).Activate();
                    return;
                case Cell c:
                    TapRow(c);
                    return;
                case View v:
                    for (Element e = v; e != null; e = e.Parent)
                    {
                        if (e is View withGesture && withGesture.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer tap)
                        {
                            tap.SendTapped(withGesture);
                            return;
                        }
                        if (e.Parent is Cell row)
                        {
                            TapRow(row);
                            return;
                        }
                    }
                    throw new InvalidOperationException("nothing happens when that is tapped");
            }
        }

        /// <summary>A finger on a list or table row: the view under it that reacts, then the row itself.</summary>
        private static void TapRow(Cell c)
        {
            if (c is ViewCell vc && TapGestureIn(vc.View) is (View tapped, TapGestureRecognizer rowTap)) rowTap.SendTapped(tapped);
            if (c.Parent is ListView lv)
            {
                var cells = ((ITemplatedItemsView<Cell>)lv).TemplatedItems;
                lv.NotifyRowTapped(0, cells.IndexOf(c), c);
            }
            else
            {
                typeof(Cell).GetMethod("OnTapped", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, null);
            }
        }

        /// <summary>The first view in this tree that reacts to a tap, as a finger on the row would find it.</summary>
        private static (View, TapGestureRecognizer)? TapGestureIn(View view)
        {
            if (view == null) return null;
            if (view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer tap) return (view, tap);
            foreach (View child in (view as Layout)?.Children.OfType<View>() ?? Enumerable.Empty<View>())
            {
                if (TapGestureIn(child) is (View, TapGestureRecognizer) found) return found;
            }
            return null;
        }

        private static readonly BindablePropertyKey IsFocusedKey = (BindablePropertyKey)typeof(VisualElement).GetField("IsFocusedPropertyKey", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).GetValue(null);

        private static void TypeInto(string rest)
        {
            (Item item, string text) = Target(rest);
            var entry = (InputView)item.Element;
            // A disabled entry is reported as an error here, whereas on a device it would just not
            // take focus or input.
            if (!entry.IsEnabled) throw new InvalidOperationException("that entry is disabled");
            entry.SetValue(IsFocusedKey, true);
            // The whole text replaces the old text in one assignment, so TextChanged is raised
            // once, whereas typing on a device inserts at the cursor and raises it for each
            // keystroke.
            entry.Text = text;
            // Completed is sent after every typed text here, whereas on a device an Entry raises
            // Completed only when the keyboard's return key is pressed.
            entry.SetValue(IsFocusedKey, false);
            (entry as Entry)?.SendCompleted();
        }

        private static void Pick(string rest)
        {
            (Item item, string choice) = Target(rest, i => i.Element is Picker || i.Element is DatePicker || i.Element is TimePicker);
            switch (item.Element)
            {
                case Picker p:
                    var list = ((System.Collections.IEnumerable)p.ItemsSource ?? p.Items).Cast<object>().ToList();
                    int index = list.FindIndex(o => item.Text.Contains(choice) && (o?.ToString() == choice || Display(p, o) == choice));
                    if (index < 0) throw new ArgumentException($"'{choice}' is not an item");
                    p.SelectedIndex = index;
                    return;
                case DatePicker d:
                    d.Date = DateTime.Parse(choice, System.Globalization.CultureInfo.InvariantCulture);
                    return;
                case TimePicker t:
                    t.Time = TimeSpan.Parse(choice, System.Globalization.CultureInfo.InvariantCulture);
                    return;
                default:
                    throw new InvalidOperationException("that is not a picker");
            }
        }

        private static string Display(Picker p, object o)
        {
            if (p.ItemDisplayBinding is Binding b) return o?.GetType().GetProperty(b.Path)?.GetValue(o)?.ToString();
            return o?.ToString();
        }

        /// <summary>A switch by name, or the first switch after the label that names it.</summary>
        private static void Toggle(string what)
        {
            var items = Screen.Items();
            Item named = Found(what);
            var s = named.Element as Switch ?? (Switch)items.Skip(items.FindIndex(i => i.Element == named.Element)).First(i => i.Element is Switch).Element;
            s.IsToggled = !s.IsToggled;
        }

        private static void Answer(string button)
        {
            object alert = PageTracker.Alerts.LastOrDefault() ?? throw new InvalidOperationException("no alert is open");
            PageTracker.Alerts.Remove(alert);
            // Any answer other than the accept text resolves an alert as if cancel were pressed,
            // and an action sheet takes any text as its choice, whereas a device offers only the
            // dialog's own buttons.
            if (alert is AlertArguments a) a.SetResult(button == a.Accept);
            else ((ActionSheetArguments)alert).SetResult(button);
        }
    }
}
