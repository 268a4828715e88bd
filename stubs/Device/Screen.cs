// Stand-in for Android's window and the Xamarin.Forms Android platform: which page is on top (modal first),
// page appearing/disappearing, the alerts and action sheets, and the screen drawn as text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Stubs
{
    public static partial class StandInDevice
    {
        /// <summary>An alert, action sheet, file or photo request waiting for the user; Answer(null) cancels.</summary>
        class Dialog { public string Kind, Title, Message; public List<string> Buttons = new List<string>(); public Action<string> Answer; }

        /// <summary>Something on the screen the user can address by its number, name or text.</summary>
        class Target { public int No; public string Kind, Name, Text; public object Item; public ListView List; public int Group = -1, Index; }

        static readonly List<Dialog> lstDialogs = new List<Dialog>();
        static Application app;
        static List<Page> lstShown = new List<Page>();
        static readonly HashSet<object> hooked = new HashSet<object>();
        static bool bUpdating;
        static string sNote;
        static readonly PropertyInfo piPlatformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

        static bool WaitsForUser { get { lock (lstDialogs) return lstDialogs.Count > 0; } }

        static Dialog TopDialog { get { lock (lstDialogs) return lstDialogs.LastOrDefault(); } }

        static void AddDialog(Dialog d) { lock (lstDialogs) lstDialogs.Add(d); }

        static void CloseDialog(Dialog d, string sAnswer)
        {
            lock (lstDialogs) lstDialogs.Remove(d);
            d.Answer(sAnswer);
        }

        /// <summary>Puts the app on the screen (FormsAppCompatActivity.LoadApplication).</summary>
        internal static void ShowApp(Application application)
        {
            app = application;
            if (hooked.Add(typeof(MessagingCenter)))
            {
                MessagingCenter.Subscribe<Page, AlertArguments>(hooked, "Xamarin.SendAlert", (p, a) => AddDialog(new Dialog
                {
                    Kind = "alert", Title = a.Title, Message = a.Message,
                    Buttons = new[] { a.Cancel, a.Accept }.Where(s => s != null).ToList(),
                    Answer = s => a.SetResult(s != null && s == a.Accept)
                }));
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(hooked, "Xamarin.ShowActionSheet", (p, a) => AddDialog(new Dialog
                {
                    Kind = "action sheet", Title = a.Title,
                    Buttons = new[] { a.Destruction }.Concat(a.Buttons ?? new string[0]).Concat(new[] { a.Cancel }).Where(s => s != null).ToList(),
                    Answer = s => a.SetResult(s)
                }));
            }
            UpdatePages();
        }

        /// <summary>The pages on the screen from the top window down to the innermost shown page.</summary>
        static List<Page> Chain()
        {
            var lst = new List<Page>();
            Page p = app?.NavigationProxy.ModalStack.LastOrDefault() ?? app?.MainPage;
            while (p != null && !lst.Contains(p))
            {
                lst.Add(p);
                p = (p as IPageContainer<Page>)?.CurrentPage;
            }
            return lst;
        }

        /// <summary>Enables the shown pages for the platform and sends Disappearing/Appearing when the shown pages change.</summary>
        static void UpdatePages()
        {
            if (app == null || bUpdating) return;
            bUpdating = true;
            try
            {
                Hook(app);
                for (int i = 0; i < 10; i++)
                {
                    var lst = Chain();
                    foreach (Page p in lst)
                    {
                        Hook(p);
                        // Pages are only marked as enabled for the platform through reflection;
                        // unlike Xamarin.Forms on Android, no renderer or native view is created
                        // behind any page or view.
                        if (!p.IsPlatformEnabled) piPlatformEnabled.SetValue(p, true);
                    }
                    // Each shown page fills the portrait screen (in dp) and lays out its views.
                    foreach (VisualElement v in lst.OfType<ContentPage>().SelectMany(p => p.Descendants()).OfType<VisualElement>().Where(v => !v.IsPlatformEnabled)) piPlatformEnabled.SetValue(v, true);
                    // A page is laid out only while its width is still zero or less, at one fixed
                    // portrait size; the stub has no rotation or window resize, where Android lays
                    // the pages out again whenever the window changes.
                    foreach (Page p in lst.Where(p => p.Width <= 0)) p.Layout(new Rectangle(0, 0, StandInScreen.WidthPixels / StandInScreen.Density, StandInScreen.HeightPixels / StandInScreen.Density));
                    if (lst.SequenceEqual(lstShown)) break;
                    var lstOld = lstShown;
                    lstShown = lst;
                    foreach (Page p in lstOld.Except(lst).Reverse()) p.SendDisappearing();
                    foreach (Page p in lst.Except(lstOld)) p.SendAppearing();
                }
            }
            finally { bUpdating = false; }
        }

        /// <summary>The shown pages disappear while the activity is paused and appear again when it resumes.</summary>
        internal static void SendShownPages(bool bAppearing)
        {
            foreach (Page p in bAppearing ? lstShown : Enumerable.Reverse(lstShown))
                if (bAppearing) p.SendAppearing(); else p.SendDisappearing();
        }

        static void Hook(object o)
        {
            if (!hooked.Add(o)) return;
            if (o is Application a) { a.ModalPushed += (s, e) => UpdatePages(); a.ModalPopped += (s, e) => UpdatePages(); a.PropertyChanged += (s, e) => UpdatePages(); }
            if (o is NavigationPage n) { n.Pushed += (s, e) => UpdatePages(); n.Popped += (s, e) => UpdatePages(); n.PoppedToRoot += (s, e) => UpdatePages(); }
            if (o is MultiPage<Page> m) m.CurrentPageChanged += (s, e) => UpdatePages();
        }

        // ---- the screen as text ----

        static List<Target> lstTargets = new List<Target>();
        static StringBuilder sb;
        static Dictionary<object, string> dicNames;

        static string Render()
        {
            UpdatePages();
            sb = new StringBuilder();
            lstTargets = new List<Target>();
            if (sNote != null) { sb.AppendLine(sNote); sNote = null; }
            var lst = Chain();
            if (lst.Count == 0) { sb.AppendLine("(no app on the screen)"); return sb.ToString(); }
            Page leaf = lst.Last();
            dicNames = Names(leaf);
            int iNav = lst.FindIndex(p => p is NavigationPage);
            Page titled = lst.Skip(iNav + 1).FirstOrDefault(p => !(p is NavigationPage));
            sb.AppendLine($"==== {(iNav >= 0 ? titled?.Title : "(no title bar)")} ====  ({leaf.GetType().Name}{(lst.Count > 1 && app.NavigationProxy.ModalStack.Count > 0 ? ", modal" : "")})");
            if (iNav >= 0)
            {
                // Android's action bar: the shown pages' toolbar items, primary ones as buttons, secondary ones in the menu.
                var items = lst.Skip(iNav + 1).SelectMany(p => p.ToolbarItems).OrderBy(t => t.Priority).ToList();
                Line("toolbar:", items.Where(t => t.Order != ToolbarItemOrder.Secondary));
                Line("menu:", items.Where(t => t.Order == ToolbarItemOrder.Secondary));
            }
            foreach (var tp in lst.OfType<MultiPage<Page>>())
                sb.AppendLine("tabs: " + string.Join("  ", tp.Children.Select(c => Add("tab", c, null, c.Title) + c.Title + (c == tp.CurrentPage ? " *" : ""))));
            if (leaf is ContentPage cp && cp.Content != null) View(cp.Content);
            Dialog d = TopDialog;
            if (d != null)
            {
                sb.AppendLine($"---- {d.Kind}: {d.Title} ----");
                if (!string.IsNullOrEmpty(d.Message)) sb.AppendLine(d.Message);
                if (d.Kind == "file" || d.Kind == "photo") sb.AppendLine($"(answer with: {d.Kind} <path>, or back to cancel)");
                else sb.AppendLine("answer: " + string.Join("  ", d.Buttons.Select((s, i) => $"[{i + 1}] {s}")));
            }
            return sb.ToString();
        }

        static void Line(string sLabel, IEnumerable<ToolbarItem> items)
        {
            var a = items.Select(t => string.IsNullOrEmpty(t.Text) ? (t, (t.IconImageSource as FileImageSource)?.File) : (t, t.Text))
                .Select(p => Add("toolbar", p.t, p.t.StyleId, p.Item2) + p.Item2 + (p.t.IsEnabled ? "" : " (disabled)")).ToList();
            if (a.Count > 0) sb.AppendLine(sLabel + " " + string.Join("  ", a));
        }

        /// <summary>Numbers an addressable thing and returns its "[n] ".</summary>
        static string Add(string sKind, object item, string sName, string sText, ListView list = null, int iGroup = -1, int iIndex = 0)
        {
            var t = new Target { No = lstTargets.Count + 1, Kind = sKind, Item = item, Name = sName, Text = sText, List = list, Group = iGroup, Index = iIndex };
            lstTargets.Add(t);
            return $"[{t.No}] ";
        }

        /// <summary>x:Name of the views: the page's fields (XamlG), else StyleId.</summary>
        static Dictionary<object, string> Names(Page page)
        {
            var dic = new Dictionary<object, string>();
            for (Type t = page.GetType(); t != null && t != typeof(Page); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (typeof(Element).IsAssignableFrom(f.FieldType) && f.GetValue(page) is Element e && !dic.ContainsKey(e))
                        dic[e] = f.Name;
            return dic;
        }

        static string NameOf(Element e) => e == null ? null : dicNames.TryGetValue(e, out string s) ? s : e.StyleId;

        static string Named(string sKind, Element e) { string s = NameOf(e); return s == null ? sKind : sKind + " " + s; }

        static bool Tappable(View v) => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        static string LabelText(Label l) => l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text;

        static IEnumerable<Element> Kids(Element e)
        {
            if (e is Grid g) return g.Children.OrderBy(Grid.GetRow).ThenBy(Grid.GetColumn);
            if (e is ILayoutController lc) return lc.Children;
            return Enumerable.Empty<Element>();
        }

        static void View(View v)
        {
            if (!v.IsVisible) return;
            string sDis = v.IsEnabled ? "" : " (disabled)";
            string sName = NameOf(v);
            switch (v)
            {
                case Label l:
                    string s = LabelText(l);
                    if (Tappable(l)) sb.AppendLine($"  {Add("tap", l, sName, s)}{Named("label", l)}: {s}");
                    else if (!string.IsNullOrEmpty(s)) sb.AppendLine($"  {Named("label", l)}: {s}");
                    return;
                case Entry en:
                    sb.AppendLine($"  {Add("entry", en, sName, en.Placeholder)}{Named("entry", en)}: \"{(en.IsPassword ? new string('•', (en.Text ?? "").Length) : en.Text)}\"{(string.IsNullOrEmpty(en.Text) && !string.IsNullOrEmpty(en.Placeholder) ? $" ({en.Placeholder})" : "")}{sDis}");
                    return;
                case Editor ed:
                    sb.AppendLine($"  {Add("editor", ed, sName, ed.Placeholder)}{Named("editor", ed)}: \"{ed.Text}\"{sDis}");
                    return;
                case Picker pk:
                    string sItem = pk.SelectedIndex >= 0 && pk.SelectedIndex < pk.Items.Count ? pk.Items[pk.SelectedIndex] : "";
                    sb.AppendLine($"  {Add("picker", pk, sName, pk.Title)}{Named("picker", pk)}{(string.IsNullOrEmpty(pk.Title) ? "" : $" ({pk.Title})")}: {sItem}  {{{string.Join("|", pk.Items)}}}{sDis}");
                    return;
                case DatePicker dp:
                    sb.AppendLine($"  {Add("date", dp, sName, null)}{Named("date", dp)}: {dp.Date:yyyy-MM-dd}{sDis}");
                    return;
                case TimePicker tp:
                    sb.AppendLine($"  {Add("time", tp, sName, null)}{Named("time", tp)}: {tp.Time:hh\\:mm}{sDis}");
                    return;
                case Switch sw:
                    sb.AppendLine($"  {Add("switch", sw, sName, null)}{Named("switch", sw)}: {(sw.IsToggled ? "on" : "off")}{sDis}");
                    return;
                case Button b:
                    sb.AppendLine($"  {Add("button", b, sName, b.Text)}{Named("button", b)}: {b.Text}{sDis}");
                    return;
                case Slider sl:
                    sb.AppendLine($"  {Named("slider", sl)}: {sl.Value}");
                    return;
                case Image im:
                    if (Tappable(im)) sb.AppendLine($"  {Add("tap", im, sName, null)}{Named("image", im)}{Taps(im)}: {(im.Source as FileImageSource)?.File ?? im.Source?.GetType().Name}");
                    else if (im.GestureRecognizers.OfType<PinchGestureRecognizer>().Any()) sb.AppendLine($"  {Named("image", im)} (pinch to zoom): {(im.Source as FileImageSource)?.File ?? im.Source?.GetType().Name}");
                    return;
                case ActivityIndicator ai:
                    if (ai.IsRunning) sb.AppendLine("  (busy)");
                    return;
                case WebView wv:
                    sb.AppendLine($"  {Named("web view", wv)}: {(wv.Source as UrlWebViewSource)?.Url ?? wv.GetType().GetProperty("Uri")?.GetValue(wv)}"); // a custom web view's Uri is loaded by its renderer
                    return;
                case ListView lv:
                    List(lv, sName);
                    return;
            }
            if (v.GetType().GetProperty("Series")?.GetValue(v) is IEnumerable series)
            {
                Chart(v, series);
                return;
            }
            if (Tappable(v)) sb.AppendLine($"  {Add("tap", v, sName, null)}{Named(v.GetType().Name, v)}{Taps(v)}: {string.Join(" | ", Texts(v))}");
            foreach (var k in Kids(v).OfType<View>()) View(k);
        }

        static string Taps(View v) => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any(t => t.NumberOfTapsRequired == 1) ? "" : " (double-tap)";

        /// <summary>The texts shown inside a view (a list row, a tappable layout).</summary>
        static IEnumerable<string> Texts(Element e)
        {
            if (e is VisualElement ve && !ve.IsVisible) yield break;
            string s = e is Label l ? LabelText(l) : e is Entry en ? en.Text : e is Editor ed ? ed.Text : e is Button b ? b.Text
                : e is Switch sw ? (sw.IsToggled ? "on" : "off") : e is Picker pk && pk.SelectedIndex >= 0 && pk.SelectedIndex < pk.Items.Count ? pk.Items[pk.SelectedIndex] : null;
            if (!string.IsNullOrEmpty(s)) yield return s;
            foreach (var k in Kids(e))
                foreach (string t in Texts(k)) yield return t;
        }

        /// <summary>The views inside a list row that take a tap.</summary>
        static List<View> RowViews(Cell c)
        {
            var lst = new List<View>();
            void Walk(Element e)
            {
                if (e is View v && v.IsVisible && (Tappable(v) || v is Button || v is Switch)) lst.Add(v);
                foreach (var k in Kids(e)) Walk(k);
            }
            if (c is ViewCell vc && vc.View != null) Walk(vc.View);
            return lst;
        }

        /// <summary>A view inside a row: its x:Name, else its text or image file.</summary>
        static string Describe(View v) => new[] { NameOf(v), (v as Button)?.Text, ((v as Image)?.Source as FileImageSource)?.File }.FirstOrDefault(s => !string.IsNullOrEmpty(s)) ?? v.GetType().Name.ToLowerInvariant();

        static string CellText(Cell c)
        {
            if (c is TextCell tc) return string.Join(" | ", new[] { tc.Text, tc.Detail }.Where(s => !string.IsNullOrEmpty(s)));
            if (c is ViewCell vc && vc.View != null) return string.Join(" | ", Texts(vc.View));
            return c?.BindingContext?.ToString();
        }

        static void List(ListView lv, string sName)
        {
            var til = ((ITemplatedItemsView<Cell>)lv).TemplatedItems;
            sb.AppendLine($"  {Named("list", lv)}:");
            void Row(Cell c, int iGroup, int i)
            {
                var views = RowViews(c);
                string sSub = views.Count == 0 ? "" : "   (tap: " + string.Join(", ", views.Select((v, k) => $"{k + 1} {Describe(v)}")) + ")";
                string sText = CellText(c);
                sb.AppendLine($"    {Add("row", c, null, sText, lv, iGroup, i)}{sText}{(c.BindingContext != null && c.BindingContext == lv.SelectedItem ? "  *" : "")}{sSub}");
            }
            if (lv.IsGroupingEnabled)
                for (int g = 0; g < til.Count; g++)
                {
                    var grp = til.GetGroup(g);
                    sb.AppendLine($"    -- {(grp.HeaderContent != null ? CellText(grp.HeaderContent) : grp.Name)} --");
                    for (int i = 0; i < grp.Count; i++) Row(grp[i], g, i);
                }
            else
                for (int i = 0; i < til.Count; i++) Row(til[i], -1, i);
        }

        /// <summary>A chart (any view with a Series list): each series' title and its points' public values.</summary>
        static void Chart(View v, IEnumerable series)
        {
            sb.AppendLine($"  {Named("chart", v)}:");
            foreach (object s in series)
            {
                string sTitle = new[] { "Title", "Label", "Name", "Legend" }.Select(p => s.GetType().GetProperty(p)?.GetValue(s) as string).FirstOrDefault(t => t != null);
                sb.AppendLine($"    series {sTitle} ({s.GetType().GetProperty("Type")?.GetValue(s)}):");
                foreach (PropertyInfo p in s.GetType().GetProperties().Where(p => p.PropertyType != typeof(string) && typeof(IEnumerable).IsAssignableFrom(p.PropertyType) && p.GetIndexParameters().Length == 0))
                    if (p.GetValue(s) is IEnumerable points)
                        foreach (object pt in points)
                            sb.AppendLine("      " + (Simple(pt) ? pt.ToString() : string.Join(", ", pt.GetType().GetProperties()
                                .Where(q => q.CanRead && q.GetIndexParameters().Length == 0 && Simple(q.PropertyType)).Select(q => $"{q.Name}={q.GetValue(pt)}"))));
            }
        }

        static bool Simple(object o) => o == null || Simple(o.GetType());
        static bool Simple(Type t) => (t = Nullable.GetUnderlyingType(t) ?? t).IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime) || t == typeof(TimeSpan);
    }
}
