// Part of the phone stand-in: the current screen as text, and finding the views that commands name.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Phone
{
    /// <summary>
    /// One thing on screen: its text as shown, its name (x:Name) if it has one, and the element.
    /// </summary>
    public class Item
    {
        public string Text;
        /// <summary>Views inside a list or table row: they can be named in commands, but the row shows them.</summary>
        public bool InRow;
        public string Name;
        public object Element;
        public override string ToString() => Text;
    }

    public static class Screen
    {
        /// <summary>The page the user sees: the innermost page on screen, or the menu while it is open.</summary>
        public static Page Current()
        {
            List<Page> pages = PageTracker.OnScreen();
            MasterDetailPage md = pages.OfType<MasterDetailPage>().LastOrDefault();
            if (md != null && md.IsPresented) return md.Master;
            return pages.LastOrDefault(p => !(p is IPageContainer<Page>) && !(p is MasterDetailPage) && !(md != null && p == md.Master)) ?? pages.LastOrDefault();
        }

        /// <summary>Everything on the current screen, in layout order.</summary>
        public static List<Item> Items()
        {
            var items = new List<Item>();
            Page page = Current();
            if (page == null) return items;
            Dictionary<object, string> names = NamesOn(page);
            foreach (ToolbarItem t in page.ToolbarItems) items.Add(new Item { Text = $"[toolbar {t.Text}]", Name = t.Text, Element = t });
            if (page is ContentPage cp) Walk(cp.Content, names, items);
            return items;
        }

        public static string Render()
        {
            var sb = new StringBuilder();
            Page page = Current();
            sb.AppendLine($"==== {page?.Title} ({page?.GetType().Name}) ====");
            foreach (Item item in Items().Where(i => !i.InRow)) sb.AppendLine(item.Text);
            foreach (object alert in PageTracker.Alerts)
            {
                if (alert is AlertArguments a) sb.AppendLine($"[alert {a.Title}] {a.Message} [answer: {string.Join(" / ", new[] { a.Accept, a.Cancel }.Where(x => x != null))}]");
                if (alert is ActionSheetArguments s) sb.AppendLine($"[action sheet {s.Title}] [answer: {string.Join(" / ", s.Buttons.Concat(new[] { s.Destruction, s.Cancel }).Where(x => x != null))}]");
            }
            sb.Append("----");
            return sb.ToString();
        }

        private static Dictionary<object, string> NamesOn(Page page)
        {
            var names = new Dictionary<object, string>();
            for (System.Type t = page.GetType(); t != null && t != typeof(Page); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    if (typeof(Element).IsAssignableFrom(f.FieldType) && f.GetValue(page) is object value && !names.ContainsKey(value)) names[value] = f.Name;
                }
            }
            return names;
        }

        private static void Walk(object node, Dictionary<object, string> names, List<Item> items)
        {
            if (node is VisualElement ve && !ve.IsVisible) return;
            names.TryGetValue(node ?? "", out string name);
            string label = name != null ? name + " " : "";
            switch (node)
            {
                case null:
                    return;
                case Label l:
                    string text = l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text;
                    if (!string.IsNullOrEmpty(text)) items.Add(new Item { Text = text, Name = name, Element = l });
                    return;
                case Entry e:
                    items.Add(new Item { Text = $"[entry {label}'{e.Placeholder}': {e.Text}]" + (e.IsEnabled ? "" : " (disabled)"), Name = name, Element = e });
                    return;
                case Button b:
                    string caption = string.IsNullOrEmpty(b.Text) ? (b.ImageSource as FileImageSource)?.File ?? name : b.Text;
                    items.Add(new Item { Text = $"[button {caption}]" + (b.IsEnabled ? "" : " (disabled)"), Name = name, Element = b });
                    return;
                case Picker p:
                    IEnumerable pickerItems = (IEnumerable)p.ItemsSource ?? p.Items;
                    string Display(object o) => p.ItemDisplayBinding == null ? o?.ToString() : Bound(o, ((Binding)p.ItemDisplayBinding).Path);
                    items.Add(new Item { Text = $"[picker {label}'{p.Title}': {string.Join(" | ", pickerItems.Cast<object>().Select(Display))}; selected: {Display(p.SelectedItem)}]", Name = name, Element = p });
                    return;
                case DatePicker d:
                    items.Add(new Item { Text = $"[date {label}{d.Date:yyyy-MM-dd}]", Name = name, Element = d });
                    return;
                case TimePicker t:
                    items.Add(new Item { Text = $"[time {label}{t.Time:hh\\:mm}]", Name = name, Element = t });
                    return;
                case Switch s:
                    items.Add(new Item { Text = $"[switch {label}{(s.IsToggled ? "on" : "off")}]", Name = name, Element = s });
                    return;
                case Image i:
                    items.Add(new Item { Text = $"[image {(i.Source as FileImageSource)?.File}]", Name = name, Element = i });
                    return;
                case ListView lv:
                    foreach (Cell cell in ((ITemplatedItemsView<Cell>)lv).TemplatedItems) WalkCell(cell, names, items, lv);
                    return;
                case TableView tv:
                    foreach (TableSection section in tv.Root)
                    {
                        if (!string.IsNullOrEmpty(section.Title)) items.Add(new Item { Text = section.Title });
                        foreach (Cell cell in section) WalkCell(cell, names, items, tv);
                    }
                    return;
                case ScrollView sv:
                    Walk(sv.Content, names, items);
                    return;
                case ContentView cv:
                    Walk(cv.Content, names, items);
                    return;
                case Grid g:
                    foreach (View child in g.Children.OrderBy(Grid.GetRow).ThenBy(Grid.GetColumn)) Walk(child, names, items);
                    return;
                case Layout<View> layout:
                    foreach (View child in layout.Children) Walk(child, names, items);
                    return;
            }
        }

        private static void WalkCell(Cell cell, Dictionary<object, string> names, List<Item> items, View owner)
        {
            if (cell is TextCell tc)
            {
                items.Add(new Item { Text = $"[row] {tc.Text} {tc.Detail}".TrimEnd(), Element = cell });
            }
            else if (cell is ViewCell vc)
            {
                var inner = new List<Item>();
                Walk(vc.View, names, inner);
                items.Add(new Item { Text = "[row] " + string.Join(" ", inner.Select(i => i.Text)), Element = cell });
                foreach (Item i in inner) i.InRow = true;
                items.AddRange(inner);
            }
        }

        private static string Bound(object o, string path)
        {
            foreach (string part in path.Split('.')) o = o?.GetType().GetProperty(part)?.GetValue(o);
            return o?.ToString();
        }

        /// <summary>
        /// The view that a command names: by x:Name, by its text, or by an entry's placeholder;
        /// among the preferred kind first, wherever it sits.
        /// </summary>
        public static Item Find(string what, System.Func<Item, bool> preferred = null)
        {
            List<Item> items = Items();
            return (preferred == null ? null : Match(items.Where(preferred).ToList(), what)) ?? Match(items, what);
        }

        private static Item Match(List<Item> items, string what)
        {
            return items.FirstOrDefault(i => i.Name == what)
                ?? items.FirstOrDefault(i => i.Element is Entry e && e.Placeholder == what)
                ?? items.FirstOrDefault(i => i.Element is Button && i.Text == $"[button {what}]")
                ?? items.FirstOrDefault(i => i.Element is Label l && l.Text == what)
                ?? items.FirstOrDefault(i => i.Element is Cell && i.Text.Contains(what))
                ?? items.FirstOrDefault(i => i.Text.Contains(what));
        }
    }
}
