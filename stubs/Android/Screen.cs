// Stand-in for the phone's screen: what Xamarin.Forms.Platform.Android shows of the pages, and the user's commands on it (DESIGN.md §3).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Android.App;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace DrateRix.Stubs
{
    public static partial class Phone
    {
        static readonly object NoRenderer = new object();
        static readonly ConditionalWeakTable<VisualElement, object> Natives = new ConditionalWeakTable<VisualElement, object>();

        sealed class Item
        {
            internal string Id, Name, Line;
            internal Element Element;
            internal ListView List;
            internal int Group, Index;
            internal List<string> Texts = new List<string>();
        }

        #region Platform

        // The pages on screen (outermost first; a flyout's both sides are mounted) and the chain the user sees.
        static (List<Page> Mounted, List<Page> Showing) Pages()
        {
            var mounted = new List<Page>();
            var showing = new List<Page>();
            void Mount(Page p, bool shown)
            {
                if (p == null)
                    return;
                mounted.Add(p);
                if (shown)
                    showing.Add(p);
                if (p is FlyoutPage f)
                {
                    Mount(f.Flyout, shown && f.IsPresented);
                    Mount(f.Detail, shown && !f.IsPresented);
                }
                else if (p is IPageContainer<Page> c)
                    Mount(c.CurrentPage, shown);
            }
            // The app shows no modal pages.
            Mount(Application.Current?.MainPage, true);
            return (mounted, showing);
        }

        // What a platform does as pages come and go: Disappearing, renderers for every element, Appearing, layout.
        static void Sync()
        {
            var (mounted, _) = Pages();
            var changed = false;
            foreach (var gone in Appeared.Where(p => !mounted.Contains(p)).ToList())
            {
                Appeared.Remove(gone);
                gone.SendDisappearing();
                changed = true;
            }
            foreach (var page in mounted)
                Visit(page, false, e =>
                {
                    if (!(e is VisualElement v))
                        return;
                    if (!v.IsPlatformEnabled)
                    {
                        v.IsPlatformEnabled = true;
                        changed = true;
                    }
                    Native(v);
                });
            foreach (var page in mounted.Where(p => !Appeared.Contains(p)).ToList())
            {
                Appeared.Add(page);
                page.SendAppearing();
                // Unlike a platform, which lays pages out again whenever the screen size changes,
                // this stub lays a page out only when it first appears with no width.
                if (page.Width <= 0)
                    page.Layout(new Rectangle(0, 0, WidthPx / Density, HeightPx / Density));
                changed = true;
            }
            if (changed)
                Touch();
        }

        // The element's renderer (made once through the Registrar); its native control's right edge is where
        // the element is laid out.
        static IVisualElementRenderer Native(VisualElement e)
        {
            var r = Natives.GetValue(e, x =>
            {
                var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(x);
                renderer?.SetElement(x);
                return (object)renderer ?? NoRenderer;
            }) as IVisualElementRenderer;
            if (r is INativeControl { NativeControl: { } v })
            {
                var left = 0.0;
                for (Element p = e; p is VisualElement pv; p = p.Parent)
                    left += pv.X;
                // Unlike an Android layout pass, only the right edge is set here, from the X
                // offsets summed up the parents; Y, height and the left edge are left as they
                // were.
                v.Right = e.Width > 0 ? (int)((left + e.Width) * Density) : WidthPx;
            }
            return r;
        }

        static void Visit(Element e, bool visibleOnly, Action<Element> f)
        {
            if (e == null || visibleOnly && e is VisualElement ve && !ve.IsVisible)
                return;
            f(e);
            if (e is Page && !(e is ContentPage))
                return;
            if (e is ListView lv)
            {
                Visit(((IListViewController)lv).HeaderElement, visibleOnly, f);
                foreach (var (cell, _, _) in Rows(lv))
                    Visit(cell, visibleOnly, f);
                Visit(((IListViewController)lv).FooterElement, visibleOnly, f);
                return;
            }
            if (e is ViewCell vc)
            {
                Visit(vc.View, visibleOnly, f);
                return;
            }
            foreach (var child in ((IElementController)e).LogicalChildren.ToList())
                Visit(child, visibleOnly, f);
        }

        // A list's rows: group headers come as cells with index -1.
        static IEnumerable<(Cell Cell, int Group, int Index)> Rows(ListView lv)
        {
            ITemplatedItemsList<Cell> items = lv.TemplatedItems;
            if (!lv.IsGroupingEnabled)
            {
                for (var i = 0; i < items.Count; i++)
                    yield return (items[i], 0, i);
                yield break;
            }
            for (var g = 0; g < items.Count; g++)
            {
                var group = items.GetGroup(g);
                if (group.HeaderContent != null)
                    yield return (group.HeaderContent, g, -1);
                for (var i = 0; i < group.Count; i++)
                    yield return (group[i], g, i);
            }
        }

        #endregion

        #region Screen

        static string Text(string s) => (s ?? "").Replace("\r", "").Replace("\n", " / ").Trim();

        // A label's text as the screen shows it: what its TextView holds, "(greyed)" when its colour hardly
        // stands out from the background behind it (contrast under 2:1).
        static string LabelText(Label l)
        {
            var text = Text(((LabelRenderer)Native(l)).Control.Text);
            Element back = l.Parent;
            while (back != null && !(back is VisualElement ve && ve.BackgroundColor != Color.Default))
                back = back.Parent;
            if (text.Length == 0 || l.TextColor == Color.Default || back == null)
                return text;
            double Lum(Color c) => 0.2126 * Math.Pow(c.R, 2.2) + 0.7152 * Math.Pow(c.G, 2.2) + 0.0722 * Math.Pow(c.B, 2.2) + 0.05;
            var (a, b) = (Lum(l.TextColor), Lum(((VisualElement)back).BackgroundColor));
            return Math.Max(a, b) / Math.Min(a, b) < 2 ? text + " (greyed)" : text;
        }

        static string ImageName(ImageSource source) => source switch
        {
            FileImageSource f => f.File,
            UriImageSource u => Path.GetFileName(u.Uri?.AbsolutePath ?? ""),
            null => null,
            _ => "image",
        };

        // The texts a user reads on a list row (the app's cells hold labels and images): labels as their
        // TextView shows them, images.
        static void Texts(Element e, List<string> acc) => Visit(e, true, x =>
        {
            switch (x)
            {
                case Label l:
                    acc.Add(LabelText(l));
                    break;
                case TextCell t:
                    acc.Add(Text(t.Text));
                    acc.Add(Text(t.Detail));
                    break;
                case View v when v.GetType().GetProperty("Source")?.GetValue(v) is ImageSource src:
                    acc.Add($"({ImageName(src)})");
                    break;
            }
            acc.RemoveAll(string.IsNullOrEmpty);
        });

        static List<Item> Items(List<Page> showing)
        {
            var items = new List<Item>();
            var n = 0;
            Item Add(Element e, string kind, string value)
            {
                var item = new Item { Id = (++n).ToString(), Element = e, Name = e.StyleId };
                item.Line = $"#{item.Id} {kind}{(e.StyleId != null ? " " + e.StyleId : "")}{(value != null ? ": " + value : "")}"
                    + (e is VisualElement ve && !ve.IsEnabled ? " (disabled)" : "");
                items.Add(item);
                return item;
            }
            void Walk(Element e)
            {
                if (e == null || e is VisualElement ve && !ve.IsVisible)
                    return;
                switch (e)
                {
                    case Label l:
                        var text = LabelText(l);
                        if (text.Length > 0)
                            Add(l, "Label", text).Texts.Add(text);
                        return;
                    case Button b:
                        // Android's buttons show their text in capitals.
                        Add(b, "Button", Text(b.Text).ToUpper()).Texts.Add(Text(b.Text));
                        return;
                    case Entry en:
                        var et = ((EntryRenderer)Native(en)).Control;
                        var shown = et.Shown;
                        Add(en, "Entry", (et.TransformationMethod != null && shown.Length > 0 ? shown : $"\"{shown}\"")
                            + (shown.Length == 0 && !string.IsNullOrEmpty(en.Placeholder) ? $" ({en.Placeholder})" : ""));
                        return;
                    case Editor ed:
                        Add(ed, "Editor", $"\"{Text(ed.Text)}\"");
                        return;
                    case SearchBar sb:
                        Add(sb, "SearchBar", $"\"{sb.Text}\"");
                        return;
                    case Switch sw:
                        var sc = ((SwitchRenderer)Native(sw)).Control;
                        Add(sw, "Switch", sw.IsToggled ? sc.TextOn : sc.TextOff);
                        return;
                    case Picker pk:
                        Add(pk, "Picker", $"{((PickerRenderer)Native(pk)).Control.Text} [{string.Join(" | ", pk.Items)}]");
                        return;
                    case DatePicker dp:
                        Add(dp, "DatePicker", ((DatePickerRenderer)Native(dp)).Control.Text);
                        return;
                    case ActivityIndicator ai:
                        if (ai.IsRunning)
                            Add(ai, "ActivityIndicator", "running");
                        return;
                    case WebView wv:
                        var web = ((WebViewRenderer)Native(wv)).Control;
                        var page = Add(wv, "WebView", web.Url ?? (wv.Source as UrlWebViewSource)?.Url);
                        if (web.PageText != null)
                            page.Line += string.Concat(new[] { web.Title }.Concat(web.PageText.Split('\n'))
                                .Where(l => l.Trim().Length > 0).Take(20).Select(l => "\n   " + l.Trim()));
                        return;
                    case ListView lv:
                        Walk(((IListViewController)lv).HeaderElement);
                        var rows = Rows(lv).ToList();
                        var list = Add(lv, "List", $"{rows.Count(r => r.Index >= 0)} rows");
                        var m = 0;
                        foreach (var (cell, g, i) in rows)
                        {
                            var row = new Item { List = lv, Element = cell, Group = g, Index = i };
                            Texts(cell, row.Texts);
                            if (i < 0)
                                items.Add(new Item { Element = cell, Line = $"   -- {string.Join(" · ", row.Texts)} --" });
                            else
                            {
                                row.Id = $"{list.Id}.{++m}";
                                row.Line = $"   #{row.Id} {string.Join(" · ", row.Texts)}";
                                items.Add(row);
                            }
                        }
                        Walk(((IListViewController)lv).FooterElement);
                        return;
                    case View map when map.GetType().GetProperty("Pins")?.GetValue(map) is ICollection pins:
                        Add(map, map.GetType().Name, $"{pins.Count} pins");
                        return;
                    case View img when img.GetType().GetProperty("Source")?.GetValue(img) is ImageSource src:
                        if (img.StyleId != null || img.GestureRecognizers.Count > 0 || src is FileImageSource)
                            Add(img, "Image", ImageName(src));
                        return;
                }
                if (e is Page && !(e is ContentPage))
                    return;
                foreach (var child in ((IElementController)e).LogicalChildren.ToList())
                    Walk(child);
            }
            Walk(showing.LastOrDefault());
            foreach (var tabs in showing.OfType<MultiPage<Page>>())
                foreach (var tab in tabs.Children)
                    items.Add(new Item { Id = (++n).ToString(), Element = tab, Name = tab.Title, Line = $"#{n} " + (tab == tabs.CurrentPage ? $"[{tab.Title}]" : tab.Title) });
            if (showing.Any(p => p is NavigationPage))
                foreach (var t in showing.SelectMany(p => p.ToolbarItems).ToList())
                {
                    var name = t.StyleId ?? t.Name ?? t.Text;
                    var icon = ImageName(t.IconImageSource);
                    items.Add(new Item
                    {
                        Id = (++n).ToString(), Element = t, Name = name,
                        Line = $"#{n} {name}" + (string.IsNullOrEmpty(icon) ? "" : $" ({icon})") + (t.IsEnabled ? "" : " (disabled)"),
                    });
                }
            return items;
        }

        static string Screen()
        {
            var (_, showing) = Pages();
            var page = showing.LastOrDefault();
            var sb = new StringBuilder();
            sb.Append($"== {page?.Title} [{page?.GetType().Name}] ==   network: {(PhoneState.IsConnected ? "on" : "off")}   badge: {PhoneState.Badge}\n");
            var items = Items(showing);
            foreach (var item in items.Where(i => !(i.Element is ToolbarItem) && !(i.Element is Page)))
                sb.Append(item.Line).Append('\n');
            // Tabs come before the toolbar in the items, and so on the screen.
            foreach (var bar in items.Where(i => i.Element is Page || i.Element is ToolbarItem).GroupBy(i => i.Element is Page ? "tabs: " : "toolbar: "))
                sb.Append(bar.Key).Append(string.Join("  ", bar.Select(i => i.Line))).Append('\n');
            List<string> last;
            lock (PhoneState.Events)
            {
                last = PhoneState.Events.ToList();
                PhoneState.Events.Clear();
            }
            lock (Dialogs)
                last.AddRange(Dialogs.Select(d => d.Line + string.Concat(d.Buttons.Select(b => $" [{b}]"))));
            if (last.Count > 0)
                sb.Append(string.Join(" | ", last)).Append('\n');
            return sb.ToString();
        }

        #endregion

        #region Commands

        static Item Find(string target, bool byText)
        {
            var items = Items(Pages().Showing);
            var id = target.TrimStart('#');
            return items.FirstOrDefault(i => i.Id == id)
                ?? items.FirstOrDefault(i => i.Name == target)
                ?? items.FirstOrDefault(i => string.Equals(i.Name, target, StringComparison.OrdinalIgnoreCase))
                ?? (byText ? items.FirstOrDefault(i => i.Texts.Any(t => string.Equals(t.Replace(" (greyed)", ""), target, StringComparison.OrdinalIgnoreCase))) : null)
                ?? throw new InvalidOperationException($"no {target} on the screen");
        }

        static T Find<T>(string target) where T : Element
            => Find(target, false).Element as T ?? throw new InvalidOperationException($"{target} is not a {typeof(T).Name}");

        static void Command(string verb, string rest)
        {
            var args = rest.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            var arg = args.Length > 1 ? args[1] : "";
            switch (verb)
            {
                case "screen":
                    break;
                case "tap":
                    Tap(Find(rest, true));
                    break;
                case "type":
                    var input = Find<InputView>(args[0]);
                    if (!input.IsEnabled)
                        throw new InvalidOperationException($"{args[0]} is disabled");
                    if ((Native(input) as INativeControl)?.NativeControl is EditText editText)
                        editText.Text = arg;
                    else
                        ((IElementController)input).SetValueFromRenderer(InputView.TextProperty, arg);
                    break;
                case "enter":
                    // Only the app's entries handle Completed.
                    (Find(args[0], false).Element as IEntryController)?.SendCompleted();
                    break;
                case "toggle":
                    if (Find(args[0], false).Element is Switch sw && Native(sw) is SwitchRenderer sr)
                        sr.Control.Checked = !sr.Control.Checked;
                    break;
                case "pick":
                    ((IElementController)Find<Picker>(args[0])).SetValueFromRenderer(Picker.SelectedIndexProperty, int.Parse(arg));
                    break;
                case "date":
                    ((IElementController)Find<DatePicker>(args[0])).SetValueFromRenderer(DatePicker.DateProperty, DateTime.ParseExact(arg, "yyyy-MM-dd", CultureInfo.InvariantCulture));
                    break;
                case "reveal":
                    var et = ((EntryRenderer)Native(Find<Entry>(args[0]))).Control;
                    et.DispatchTouchEvent(new Android.Views.MotionEvent(Android.Views.MotionEventActions.Up, et.Right - 1));
                    break;
                case "back":
                    Back();
                    break;
                case "menu":
                    var flyout = Pages().Mounted.OfType<FlyoutPage>().LastOrDefault();
                    if (flyout != null)
                        flyout.IsPresented = !flyout.IsPresented;
                    break;
                case "answer":
                    Dialog dialog;
                    lock (Dialogs)
                    {
                        dialog = Dialogs.LastOrDefault(d => d.Buttons.Any(b => string.Equals(b, rest, StringComparison.OrdinalIgnoreCase)))
                            ?? throw new InvalidOperationException($"no dialog with {rest}");
                        Dialogs.Remove(dialog);
                    }
                    dialog.Answer(dialog.Buttons.First(b => string.Equals(b, rest, StringComparison.OrdinalIgnoreCase)));
                    break;
                case "network":
                    PhoneState.SetNetwork(rest == "on");
                    break;
                case "gps":
                    var fix = rest == "off" ? null : rest.Split(' ').Select(s => (double?)double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                    PhoneState.Latitude = fix?[0];
                    PhoneState.Longitude = fix?[1];
                    break;
                case "camera":
                    PhoneState.NextPhoto = Path.GetFullPath(rest);
                    break;
                case "open":
                    Notification notification;
                    lock (NotificationManager.Instance.Active)
                    {
                        var key = int.Parse(rest);
                        if (!NotificationManager.Instance.Active.Remove(key, out notification))
                            throw new InvalidOperationException($"no notification {rest}");
                    }
                    notification.ContentIntent?.Send();
                    break;
                default:
                    throw new InvalidOperationException($"unknown command {verb}");
            }
        }

        static void Tap(Item item)
        {
            switch (item.Element)
            {
                case Cell cell:
                    item.List.NotifyRowTapped(item.Group, item.Index, cell);
                    return;
                case Page tab when tab.Parent is MultiPage<Page> tabs:
                    tabs.CurrentPage = tab;
                    return;
                case ToolbarItem t:
                    if (t.IsEnabled)
                        ((IMenuItemController)t).Activate();
                    return;
                case Button b:
                    if (b.IsEnabled)
                        ((IButtonController)b).SendClicked();
                    return;
            }
            for (var e = item.Element; e != null; e = e.Parent)
            {
                // A later child of the same grid cell that takes taps lies on top and takes the tap.
                if (e is View under && e.Parent is Grid grid)
                    e = grid.Children.SkipWhile(c => c != under).Skip(1).LastOrDefault(c => c.IsVisible && !c.InputTransparent
                        && c.GestureRecognizers.OfType<TapGestureRecognizer>().Any()
                        && Grid.GetRow(c) == Grid.GetRow(under) && Grid.GetColumn(c) == Grid.GetColumn(under)) ?? e;
                if (e is View v && v.IsEnabled && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                {
                    foreach (var g in v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        g.SendTapped(v);
                    return;
                }
            }
        }

        // Back closes a dialog, then the menu, then goes back in the app; past its first page the app goes to the background.
        static void Back()
        {
            Dialog dialog;
            lock (Dialogs)
            {
                dialog = Dialogs.LastOrDefault();
                Dialogs.Remove(dialog);
            }
            if (dialog != null)
            {
                dialog.Answer(dialog.Buttons.Last());
                return;
            }
            var flyout = Pages().Showing.OfType<FlyoutPage>().LastOrDefault(f => f.IsPresented);
            if (flyout != null)
                flyout.IsPresented = false;
            else if (Application.Current?.MainPage?.SendBackButtonPressed() != true)
                Event("back: the app goes to the background");
        }

        #endregion
    }
}
