// Stand-in for the user's fingers on the Android touch screen: the typed commands and what each one does.
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Stubs
{
    public static partial class StandInDevice
    {
        const string sHelp =
@"commands (X = the number the screen shows, an x:Name or the text; quote X when it has spaces):
  tap X [x2]        toolbar/menu item, button, tappable view or image (x2: the double-tap gesture), tab, switch, list row
  tap R:V           view V (name, text or number in the row's tap list) inside list row R
  type X text       entry or editor text (nothing after X clears it)
  pick X item       picker item by text or 1-based number
  date X 2024-12-31 date picker          time X 13:45   time picker
  toggle X [on|off] switch                select R       list row (selects it and raises ItemTapped)
  tab X             tab of a tabbed page    back          the hardware back button
  answer X          alert or action sheet button (text or number; `answer cancel` cancels)
  file <path>       answer a file request  photo <path>  answer a photo request
  show   help   quit";

        static void Execute(string sLine)
        {
            sLine = sLine.Trim();
            int i = sLine.IndexOf(' ');
            string sCmd = i < 0 ? sLine : sLine.Substring(0, i), sRest = i < 0 ? "" : sLine.Substring(i + 1).Trim();
            Render();   // the targets as the user sees them now
            Dialog d = TopDialog;
            switch (sCmd)
            {
                case "show": return;
                case "help": sNote = sHelp; return;
                case "back": Back(d); return;
                case "answer": Answer(d, sRest); return;
                case "file":
                case "photo":
                    if (d == null || d.Kind != sCmd) { sNote = $"? no {sCmd} request is waiting"; return; }
                    CloseDialog(d, sRest.Length == 0 ? null : System.IO.Path.GetFullPath(sRest.Trim('"')));
                    return;
            }
            if (d != null) { sNote = $"? the {d.Kind} waits for an answer first (answer, back)"; return; }
            string sAddr = sRest, sValue = "";
            if (sCmd == "type" || sCmd == "pick" || sCmd == "date" || sCmd == "time" || sCmd == "toggle" || sCmd == "tap")
                Split(sRest, out sAddr, out sValue);
            switch (sCmd)
            {
                case "tap": Tap(sAddr, sValue); break;
                case "select": Act(Find(sAddr, "row"), t => Select(t)); break;
                case "tab": Act(Find(sAddr, "tab"), t => ((MultiPage<Page>)((Page)t.Item).Parent).CurrentPage = (Page)t.Item); break;
                // The whole text is set in one step, where Android's keyboard changes Text once
                // for each typed character, so TextChanged comes once here, and Completed is never
                // raised.
                case "type": Act(Find(sAddr, "entry", "editor"), t => ((InputView)t.Item).Text = sValue); break;
                case "toggle": Act(Find(sAddr, "switch"), t => ((Switch)t.Item).IsToggled = sValue == "" ? !((Switch)t.Item).IsToggled : sValue == "on"); break;
                case "date": Act(Find(sAddr, "date"), t => ((DatePicker)t.Item).Date = DateTime.Parse(sValue, CultureInfo.InvariantCulture).Date); break;
                case "time": Act(Find(sAddr, "time"), t => ((TimePicker)t.Item).Time = TimeSpan.Parse(sValue, CultureInfo.InvariantCulture)); break;
                case "pick":
                    // SelectedIndex is set directly; no picker dialog opens as on Android, so
                    // there is nothing to cancel.
                    Act(Find(sAddr, "picker"), t =>
                    {
                        var pk = (Picker)t.Item;
                        int iNo = int.TryParse(sValue, out int n) && n >= 1 && n <= pk.Items.Count ? n - 1
                            : pk.Items.ToList().FindIndex(s => string.Equals(s, sValue, StringComparison.OrdinalIgnoreCase));
                        if (iNo < 0) sNote = $"? picker has no item '{sValue}'";
                        else pk.SelectedIndex = iNo;
                    });
                    break;
                default: sNote = $"? unknown command '{sCmd}' (help lists them)"; break;
            }
        }

        /// <summary>Splits "X rest" or "\"X with spaces\" rest".</summary>
        static void Split(string s, out string sAddr, out string sValue)
        {
            int i = s.StartsWith("\"") ? s.IndexOf('"', 1) : s.IndexOf(' ');
            sAddr = i < 0 ? s.Trim('"') : s.Substring(0, i + (s.StartsWith("\"") ? 1 : 0)).Trim('"');
            sValue = i < 0 ? "" : s.Substring(i + 1).Trim();
        }

        static void Act(Target t, Action<Target> action)
        {
            if (t == null) return;
            if (t.Item is VisualElement ve && !ve.IsEnabled) { sNote = "? it is disabled"; return; }
            action(t);
        }

        /// <summary>A target on the screen by number, x:Name or text (exact, then the start of the text).</summary>
        static Target Find(string sAddr, params string[] kinds)
        {
            var lst = lstTargets.Where(t => kinds.Length == 0 || kinds.Contains(t.Kind)).ToList();
            Target found = int.TryParse(sAddr, out int n) ? lst.FirstOrDefault(t => t.No == n)
                : lst.FirstOrDefault(t => t.Name == sAddr)
                ?? lst.FirstOrDefault(t => string.Equals(t.Name, sAddr, StringComparison.OrdinalIgnoreCase))
                ?? lst.FirstOrDefault(t => string.Equals(t.Text?.Trim(), sAddr, StringComparison.OrdinalIgnoreCase))
                ?? lst.FirstOrDefault(t => sAddr.Length > 0 && t.Text != null && t.Text.Trim().StartsWith(sAddr, StringComparison.OrdinalIgnoreCase));
            if (found == null) sNote = $"? nothing on the screen matches '{sAddr}'" + (kinds.Length > 0 ? $" ({string.Join("/", kinds)})" : "");
            return found;
        }

        static void Tap(string sAddr, string sValue)
        {
            int iTaps = sValue == "x2" ? 2 : 1;
            int iColon = sAddr.IndexOf(':');
            if (iColon > 0 && Find(sAddr.Substring(0, iColon), "row") is Target row)
            {
                string sSub = sAddr.Substring(iColon + 1);
                var views = RowViews((Cell)row.Item);
                View v = int.TryParse(sSub, out int k) && k >= 1 && k <= views.Count ? views[k - 1]
                    : views.FirstOrDefault(x => Describe(x) == sSub);
                if (v == null) { sNote = $"? row {row.No} has no '{sSub}' to tap"; return; }
                sNote = null;
                TapView(v, iTaps);
                return;
            }
            Act(Find(sAddr), t =>
            {
                switch (t.Item)
                {
                    case ToolbarItem ti:
                        if (ti.IsEnabled) ((IMenuItemController)ti).Activate();
                        else sNote = "? it is disabled";
                        break;
                    case Cell _: Select(t); break;
                    case Page p: ((MultiPage<Page>)p.Parent).CurrentPage = p; break;
                    case View v: TapView(v, iTaps); break;
                }
            });
        }

        static void TapView(View v, int iTaps)
        {
            if (!v.IsEnabled) { sNote = "? it is disabled"; return; }
            if (v is Button b) { ((IButtonController)b).SendPressed(); ((IButtonController)b).SendReleased(); ((IButtonController)b).SendClicked(); return; }
            if (v is Switch sw) { sw.IsToggled = !sw.IsToggled; return; }
            var taps = v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
            var fire = taps.Where(t => t.NumberOfTapsRequired == iTaps).ToList();
            // A single tap on a view whose recognizers all need more taps fires those needing the
            // fewest, which a real touch screen would not do.
            if (fire.Count == 0 && iTaps == 1) fire = taps.Where(t => t.NumberOfTapsRequired == taps.Min(x => x.NumberOfTapsRequired)).ToList();
            if (fire.Count == 0) sNote = "? that view takes no such tap";
            foreach (var t in fire) t.SendTapped(v);
        }

        static void Select(Target t)
        {
            var c = (IListViewController)t.List;
            if (t.Group >= 0) c.NotifyRowTapped(t.Group, t.Index, (Cell)t.Item);
            else c.NotifyRowTapped(t.Index, (Cell)t.Item);
        }

        static void Back(Dialog d)
        {
            if (d != null) { CloseDialog(d, null); return; }
            var lst = Chain();
            if (lst.Count == 0) return;
            if (lst[0].SendBackButtonPressed()) return;
            // When no page handles back and no modal page is open, Android finishes the activity;
            // this stub only prints a note and keeps every page shown, with no Disappearing sent.
            if (app.NavigationProxy.ModalStack.Count > 0) app.MainPage.Navigation.PopModalAsync();
            else Show("back: the app goes to the background (the device keeps showing it)");
        }

        static void Answer(Dialog d, string sAnswer)
        {
            if (d == null || d.Kind == "file" || d.Kind == "photo") { sNote = "? no alert or action sheet is waiting"; return; }
            string s = int.TryParse(sAnswer, out int n) && n >= 1 && n <= d.Buttons.Count ? d.Buttons[n - 1]
                : d.Buttons.FirstOrDefault(b => string.Equals(b, sAnswer, StringComparison.OrdinalIgnoreCase));
            if (s == null && string.Equals(sAnswer, "cancel", StringComparison.OrdinalIgnoreCase))
            {
                CloseDialog(d, null);
                return;
            }
            if (s == null) { sNote = $"? the {d.Kind} has no button '{sAnswer}'"; return; }
            CloseDialog(d, s);
        }
    }
}
