// The phone's screen and finger: prints the page on top and acts on it as a user would (used by the host and by tests).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Android.App;
using Android.Gms.Maps.Model;
using LanroRen.Droid;
using Rg.Plugins.Popup.Pages;
using SignaturePad.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Platform.Android;

namespace AndroidHost
{
    public sealed class Phone
    {
        public const string Help = "commands: tap <target> | type <target> <text> | toggle <target> | pick <target> <number, text or dd.MM.yyyy> | slide <target> <value> | "
            + "menu <row> <action> | refresh | back | answer <button> | sign [<target>] | map tap <lat> <lon> | map zoom <lat> <lon> <radius km> | "
            + "map info <pin label> | wait <seconds> | quit   (a target is an x:Name, a visible text or image name, a row number n, "
            + "n.k for the k-th control of row n as printed, or n.X for the control named or labelled X in row n; quote texts with spaces)";

        private static readonly TimeSpan MaxPump = TimeSpan.FromSeconds(30);
        private readonly TextWriter output;

        public Phone(TextWriter output)
        {
            this.output = output ?? TextWriter.Null;
        }

        public MainActivity Activity { get; private set; }

        /// <summary>Boots the phone on the device folder (it becomes HOME, the app's data folder) and starts MainActivity as Android does.</summary>
        public void Start(string deviceFolder)
        {
            var home = Path.GetFullPath(deviceFolder);
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", home);

            MainLoop.Install();
            MainLoop.UnhandledException += ShowError;
            Instrumentation.Reset();
            Instrumentation.Shown += output.WriteLine;
            MessagingCenter.ClearSubscribers();

            Activity = new MainActivity { Intent = new Android.Content.Intent(Android.Content.Intent.ActionMain) };
            MainLoop.Post(() => Instrumentation.CallActivityOnCreate(Activity, null));
            MainLoop.Post(() => Instrumentation.CallActivityOnResume(Activity));
            MainLoop.Pump(MaxPump);
        }

        public void Quit()
        {
            if (Activity != null && Activity.IsResumed)
            {
                // Only the pause callback is posted; on a device, leaving the activity goes on to
                // OnStop after OnPause.
                MainLoop.Post(() => Instrumentation.CallActivityOnPause(Activity));
                MainLoop.Pump(MaxPump);
            }
            MainLoop.UnhandledException -= ShowError;
            Instrumentation.Shown -= output.WriteLine;
        }

        private void ShowError(Exception ex) => output.WriteLine("Error: " + ex.GetBaseException().Message);

        /// <summary>Runs one command, then lets the app work until it is idle. False for quit.</summary>
        public bool Do(string command)
        {
            var words = Split(command);
            if (words.Count == 0)
            {
                return true;
            }
            var verb = words[0].ToLowerInvariant();
            if (verb == "quit")
            {
                return false;
            }
            try
            {
                if (verb == "wait")
                {
                    MainLoop.RunUntil(() => false, TimeSpan.FromSeconds(Number(Arg(words, 1))));
                    return true;
                }
                Act(verb, words);
            }
            catch (Exception ex)
            {
                output.WriteLine("Error: " + ex.Message);
            }
            MainLoop.Pump(MaxPump);
            return true;
        }

        private void Act(string verb, List<string> words)
        {
            // On a device a modal dialog silently swallows touches meant for the page below; here
            // any command but answer fails with an error instead.
            if (verb != "answer" && Activity?.PendingDialogs.Count > 0)
            {
                throw new InvalidOperationException("a dialog is open: answer it first");
            }
            switch (verb)
            {
                case "tap":
                    Tap(Usable(Find(Arg(words, 1))));
                    break;
                case "type":
                    TypeInto(Usable(Find(Arg(words, 1), t => t is InputView || t is SearchBar || t is EntryCell)), string.Join(" ", words.Skip(2)));
                    break;
                case "toggle":
                    Toggle(Usable(Find(Arg(words, 1), t => t is Switch || t is SwitchCell)));
                    break;
                case "pick":
                    Pick(Usable(Find(Arg(words, 1), t => t is Picker || t is DatePicker)), string.Join(" ", words.Skip(2)));
                    break;
                case "slide":
                    (Usable(Find(Arg(words, 1), t => t is Slider)) as Slider ?? throw new InvalidOperationException("not a slider")).Value = Number(Arg(words, 2));
                    break;
                case "menu":
                    var cell = ListItem(Arg(words, 1));
                    var text = string.Join(" ", words.Skip(2));
                    var action = cell.ContextActions.FirstOrDefault(a => a.Text == text) ?? throw new InvalidOperationException("no context action " + text);
                    action.Activate();
                    break;
                case "refresh":
                    var list = Items().Select(i => i.Thing).OfType<ListView>().FirstOrDefault(l => l.IsPullToRefreshEnabled) ?? throw new InvalidOperationException("no list to refresh");
                    list.Refresh();
                    break;
                case "back":
                    Back();
                    break;
                case "answer":
                    if (!Activity.AnswerDialog(string.Join(" ", words.Skip(1))))
                    {
                        throw new InvalidOperationException("no open dialog has that button");
                    }
                    break;
                case "sign":
                    var pad = (words.Count > 1 ? Find(words[1], t => t is SignaturePadView) : Items().Select(i => i.Thing).OfType<SignaturePadView>().FirstOrDefault()) as SignaturePadView ?? throw new InvalidOperationException("not a signature pad");
                    pad.Draw(new[] { new Point(10, 40), new Point(40, 10), new Point(70, 45), new Point(110, 15), new Point(150, 40) });
                    break;
                case "map":
                    MapAct(Arg(words, 1), words);
                    break;
                default:
                    output.WriteLine(Help);
                    break;
            }
        }

        /// <summary>A control the user cannot use (disabled) refuses the finger.</summary>
        private static object Usable(object target)
        {
            if ((IsControl(target) && target is VisualElement v && !v.IsEnabled) || (target is Cell c && !c.IsEnabled))
            {
                throw new InvalidOperationException(target.GetType().Name + " is disabled");
            }
            return target;
        }

        private static bool IsControl(object thing)
        {
            return thing is Button || thing is Switch || thing is InputView || thing is SearchBar || thing is Picker
                || thing is DatePicker || thing is Slider || thing is SignaturePadView;
        }

        private void Tap(object target)
        {
            switch (target)
            {
                case MenuItem item:
                    item.Activate();
                    return;
                case Button button:
                    // A real touch raises Pressed and Released before Clicked; here only Clicked
                    // and the button's command are triggered.
                    button.SendClicked();
                    return;
                case Switch sw:
                    sw.IsToggled = !sw.IsToggled;
                    return;
            }
            for (var e = target as Element; e != null; e = e.Parent)
            {
                // The first tap recognizer on the nearest view up the parent chain fires once,
                // whatever its NumberOfTapsRequired; a device would need that many taps.
                var gesture = (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (gesture != null)
                {
                    gesture.SendTapped((View)e);
                    return;
                }
                if (e is Cell cell)
                {
                    if (cell.Parent is ListView list)
                    {
                        list.TapItem(cell.BindingContext);
                    }
                    else
                    {
                        cell.OnTapped();
                    }
                    return;
                }
            }
            throw new InvalidOperationException("nothing to tap there");
        }

        private static void TypeInto(object target, string text)
        {
            switch (target)
            {
                case InputView input:
                    // A device changes Text key by key, raising TextChanged each time and
                    // inserting at the cursor; here the whole text replaces the old one in a
                    // single change, then Completed is raised as Enter would.
                    input.Text = text;
                    input.SendCompleted();
                    break;
                case SearchBar search:
                    search.Text = text;
                    search.OnSearchButtonPressed();
                    break;
                case EntryCell cell:
                    cell.Text = text;
                    cell.SendCompleted();
                    break;
                default:
                    throw new InvalidOperationException("cannot type into that");
            }
        }

        private static void Toggle(object target)
        {
            switch (target)
            {
                case Switch sw:
                    sw.IsToggled = !sw.IsToggled;
                    break;
                case SwitchCell cell:
                    cell.On = !cell.On;
                    break;
                default:
                    throw new InvalidOperationException("not a switch");
            }
        }

        private static void Pick(object target, string choice)
        {
            if (target is DatePicker datePicker)
            {
                datePicker.Date = DateTime.ParseExact(choice, "dd.MM.yyyy", CultureInfo.InvariantCulture);
                return;
            }
            var picker = target as Picker ?? throw new InvalidOperationException("not a picker");
            int index = int.TryParse(choice, out var number) ? number - 1 : picker.Items.IndexOf(choice);
            if (index < 0 || index >= picker.Items.Count)
            {
                throw new InvalidOperationException("no such choice");
            }
            picker.SelectedIndex = index;
        }

        private void Back()
        {
            var page = Xamarin.Forms.Internals.Screen.TopPage;
            if (page == null || page.SendBackButtonPressed())
            {
                return;
            }
            if (page is PopupPage)
            {
                Rg.Plugins.Popup.Services.PopupNavigation.PopAsync();
            }
            else if (page.Navigation.ModalStack.Count > 0)
            {
                page.Navigation.PopModalAsync();
            }
            else if (page.Navigation.NavigationStack.Count > 1)
            {
                page.Navigation.PopAsync();
            }
            else
            {
                // On a device, when no page handles back on the first page, the activity's default
                // back handling runs and closes it; here only this note is printed.
                output.WriteLine("(first page: back would close the app; use quit)");
            }
        }

        private void MapAct(string what, List<string> words)
        {
            var map = Items().Select(i => i.Thing).OfType<Map>().FirstOrDefault() ?? throw new InvalidOperationException("no map on the page");
            var google = GoogleMapOf(map) ?? throw new InvalidOperationException("the map is not ready");
            switch (what)
            {
                case "tap":
                    google.PerformMapClick(new LatLng(Number(Arg(words, 2)), Number(Arg(words, 3))));
                    break;
                case "zoom":
                    var center = new Position(Number(Arg(words, 2)), Number(Arg(words, 3)));
                    map.MoveToRegion(MapSpan.FromCenterAndRadius(center, Distance.FromKilometers(Number(Arg(words, 4)))));
                    break;
                case "info":
                    var label = string.Join(" ", words.Skip(2));
                    var marker = google.Markers.FirstOrDefault(m => m.Visible && m.Title == label) ?? throw new InvalidOperationException("no pin " + label);
                    google.PerformMarkerClick(marker);
                    google.PerformInfoWindowClick();
                    break;
                default:
                    throw new InvalidOperationException("map tap|zoom|info");
            }
        }

        private static Android.Gms.Maps.GoogleMap GoogleMapOf(Map map)
        {
            return (Platform.GetRenderer(map) as Xamarin.Forms.Maps.Android.MapRenderer)?.Control?.GoogleMap;
        }

        // ---- what the screen shows ----

        private sealed class Item
        {
            public object Thing;
            public string Line;
            public int Depth;
            public int Number;
            public int Row;
            public string Address;
            public List<string> Texts = new List<string>();
        }

        /// <summary>The page on top, its toolbar, its visible elements, and the open dialog.</summary>
        public string Screen()
        {
            var page = Xamarin.Forms.Internals.Screen.TopPage;
            var text = new StringBuilder();
            if (page == null)
            {
                return "(no page)";
            }
            text.Append("=== ").Append(page is PopupPage ? "Popup" : "Page").Append(": ").Append(page.Title).Append(" (").Append(page.GetType().Name).AppendLine(") ===");
            foreach (var item in Items().Where(i => i.Line != null))
            {
                text.Append(new string(' ', 2 + 2 * item.Depth)).AppendLine(item.Line);
            }
            foreach (var dialog in Activity?.PendingDialogs ?? new object[0])
            {
                if (dialog is AlertArguments alert)
                {
                    text.AppendLine($"--- Alert: {alert.Title}: {alert.Message} " + Buttons(alert.Accept, alert.Cancel));
                }
                else if (dialog is ActionSheetArguments sheet)
                {
                    text.AppendLine($"--- Choice: {sheet.Title} " + Buttons(sheet.Buttons.Concat(new[] { sheet.Destruction, sheet.Cancel }).ToArray()));
                }
            }
            return text.ToString().TrimEnd();
        }

        private static string Buttons(params string[] buttons) => string.Join(" ", buttons.Where(b => !string.IsNullOrEmpty(b)).Select(b => "[" + b + "]"));

        private List<Item> Items()
        {
            var items = new List<Item>();
            var page = Xamarin.Forms.Internals.Screen.TopPage;
            if (page == null)
            {
                return items;
            }
            var toolbar = page.ToolbarItems.ToList();
            if (toolbar.Count > 0)
            {
                var names = toolbar.Select(t => (string.IsNullOrEmpty(t.Text) ? t.Icon?.File : t.Text) + (string.IsNullOrEmpty(t.XName) ? "" : " #" + t.XName));
                items.Add(new Item { Line = "Toolbar: " + Buttons(names.ToArray()) });
                items.AddRange(toolbar.Select(t => new Item { Thing = t, Texts = { t.Text, t.Icon?.File } }));
            }
            var number = 0;
            Walk(page, 0, items, ref number);
            return items;
        }

        private static void Walk(Element element, int depth, List<Item> items, ref int number)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            var item = Describe(element);
            if (item != null)
            {
                item.Depth = depth;
                items.Add(item);
            }
            var inner = item?.Line != null ? depth + 1 : depth;
            switch (element)
            {
                case ListView list:
                    Walk(list.HeaderElement, inner, items, ref number);
                    var headers = list.CreatedGroupHeaders;
                    object group = null;
                    foreach (var cell in list.CreatedCells)
                    {
                        var cellGroup = list.GroupOf(cell);
                        if (list.IsGroupingEnabled && !ReferenceEquals(cellGroup, group))
                        {
                            group = cellGroup;
                            var header = headers.FirstOrDefault(h => ReferenceEquals(h.BindingContext, group));
                            items.Add(new Item { Depth = inner, Line = "[" + string.Join(" | ", header != null ? CellTexts(header) : new List<string> { group?.ToString() }) + "]" });
                        }
                        Row(cell, inner, items, ref number);
                    }
                    Walk(list.FooterElement, inner, items, ref number);
                    return;
                case TableView table:
                    foreach (var section in table.Root ?? new TableRoot())
                    {
                        if (!string.IsNullOrEmpty(section.Title))
                        {
                            items.Add(new Item { Depth = inner, Line = "[" + section.Title + "]" });
                        }
                        foreach (var cell in section)
                        {
                            Row(cell, inner, items, ref number);
                        }
                    }
                    return;
                case ViewCell viewCell:
                    Walk(viewCell.View, inner, items, ref number);
                    return;
                case Cell _:
                    return;
            }
            if (element != null)
            {
                foreach (var child in element.LogicalChildren)
                {
                    Walk(child, inner, items, ref number);
                }
            }
        }

        /// <summary>A row of a list or table: its number and texts on one line, below it its controls numbered n.k.</summary>
        private static void Row(Cell cell, int depth, List<Item> items, ref int number)
        {
            var row = ++number;
            var inside = new List<Item>();
            var nested = 0;
            if (cell is ViewCell viewCell)
            {
                Walk(viewCell.View, 0, inside, ref nested);
            }
            var texts = cell is ViewCell ? inside.Where(i => i.Line != null && !IsControl(i.Thing)).Select(TextOf).ToList() : CellTexts(cell);
            var line = new StringBuilder(row + ".");
            if (texts.Count > 0)
            {
                line.Append(' ').Append(string.Join(" | ", texts));
            }
            if (!string.IsNullOrEmpty(cell.XName))
            {
                line.Append("  #").Append(cell.XName);
            }
            if (!cell.IsEnabled)
            {
                line.Append(" (disabled)");
            }
            if (cell.ContextActions.Count > 0)
            {
                line.Append("  (menu: ").Append(string.Join(", ", cell.ContextActions.Select(a => a.Text))).Append(')');
            }
            items.Add(new Item { Thing = cell, Depth = depth, Number = row, Row = row, Texts = texts, Line = line.ToString() });
            var k = 0;
            foreach (var item in inside)
            {
                item.Row = row;
                if (item.Line != null && IsControl(item.Thing))
                {
                    item.Address = row + "." + ++k;
                    item.Line = item.Address + " " + item.Line;
                    item.Depth = depth + 1;
                }
                else
                {
                    item.Line = null;
                }
                items.Add(item);
            }
        }

        private static string TextOf(Item item)
        {
            switch (item.Thing)
            {
                case Label label:
                    return OneLine(label.Text);
                case Image image:
                    return SourceName(image.Source);
                default:
                    return item.Line.Substring(item.Line.IndexOf(':') + 1).Trim();
            }
        }

        private static Item Describe(Element element)
        {
            string name = string.IsNullOrEmpty(element?.XName) ? "" : "#" + element.XName;
            string extra = element is VisualElement v && !v.IsEnabled ? " (disabled)" : "";
            if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
            {
                extra += " (tap)";
            }
            var item = new Item { Thing = element };
            switch (element)
            {
                case Label label:
                    if (string.IsNullOrWhiteSpace(label.Text))
                    {
                        return item;
                    }
                    item.Texts.Add(label.Text);
                    item.Line = $"Label{name}: {OneLine(label.Text)}{extra}";
                    break;
                case Entry entry:
                    item.Texts.Add(entry.Placeholder);
                    item.Line = $"Entry{name} [{entry.Placeholder}]: \"{(entry.IsPassword ? Stars(entry.Text) : entry.Text)}\"{extra}";
                    break;
                case Editor editor:
                    item.Texts.Add(editor.Placeholder);
                    item.Line = $"Editor{name} [{editor.Placeholder}]: \"{OneLine(editor.Text)}\"{extra}";
                    break;
                case SearchBar search:
                    item.Texts.Add(search.Placeholder);
                    item.Line = $"SearchBar{name} [{search.Placeholder}]: \"{search.Text}\"{extra}";
                    break;
                case Button button:
                    var face = string.IsNullOrEmpty(button.Text) ? button.Image?.File : button.Text;
                    item.Texts.Add(face);
                    item.Line = $"Button{name}: [{face}]{extra}";
                    break;
                case Switch sw:
                    item.Line = $"Switch{name}: {(sw.IsToggled ? "on" : "off")}{extra}";
                    break;
                case Slider slider:
                    item.Line = FormattableString.Invariant($"Slider{name}: {slider.Value:0.##} ({slider.Minimum:0.##}..{slider.Maximum:0.##}){extra}");
                    break;
                case Picker picker:
                    item.Texts.Add(picker.Title);
                    var selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "-";
                    item.Line = $"Picker{name} [{picker.Title}]: {selected}  (choices: {string.Join(" | ", picker.Items.Select((c, i) => (i + 1) + ":" + c))}){extra}";
                    break;
                case DatePicker date:
                    item.Line = $"DatePicker{name}: {date.Date.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture)}{extra}";
                    break;
                case Image image:
                    if (image.Source == null)
                    {
                        return item;
                    }
                    item.Texts.Add(SourceName(image.Source));
                    item.Line = $"Image{name}: {SourceName(image.Source)}{extra}";
                    break;
                case ActivityIndicator busy:
                    item.Line = busy.IsRunning ? $"ActivityIndicator{name}: running" : null;
                    break;
                case SignaturePadView pad:
                    item.Line = $"SignaturePad{name}: {(pad.IsBlank ? "blank" : "signed")}{extra}";
                    return item;
                case Map map:
                    item.Line = $"Map{name}: {MapState(map)}{extra}";
                    break;
                case ListView _:
                case TableView _:
                    item.Line = element.GetType().Name + name + ":" + extra;
                    break;
                case TextCell textCell:
                    item.Texts.AddRange(CellTexts(textCell));
                    item.Line = $"Cell{name}: {string.Join(" | ", item.Texts)}{extra}";
                    break;
                case SwitchCell switchCell:
                    item.Texts.Add(switchCell.Text);
                    item.Line = $"SwitchCell{name}: {switchCell.Text}: {(switchCell.On ? "on" : "off")}";
                    break;
                case EntryCell entryCell:
                    item.Texts.Add(entryCell.Label);
                    item.Line = $"EntryCell{name}: {entryCell.Label}: \"{entryCell.Text}\"";
                    break;
                case ViewCell _:
                    break;
                default:
                    if (name.Length == 0)
                    {
                        return item;
                    }
                    break;
            }
            return item;
        }

        private static List<string> CellTexts(Cell cell)
        {
            switch (cell)
            {
                case TextCell text:
                    return new[] { text.Text, text.Detail }.Where(t => !string.IsNullOrEmpty(t)).ToList();
                case SwitchCell sw:
                    return new List<string> { sw.Text + ": " + (sw.On ? "on" : "off") };
                case EntryCell entry:
                    return new List<string> { entry.Label + ": " + entry.Text };
                case ViewCell viewCell:
                    var items = new List<Item>();
                    var number = 0;
                    Walk(viewCell.View, 0, items, ref number);
                    return items.Where(i => i.Line != null).Select(TextOf).ToList();
                default:
                    return new List<string>();
            }
        }

        private static string MapState(Map map)
        {
            var google = GoogleMapOf(map);
            if (google == null)
            {
                return "(loading)";
            }
            var camera = google.CameraPosition;
            var text = new StringBuilder(FormattableString.Invariant($"camera {camera.Target.Latitude:0.#####},{camera.Target.Longitude:0.#####} zoom {camera.Zoom:0.#}"));
            foreach (var marker in google.Markers.Where(m => m.Visible))
            {
                text.Append(FormattableString.Invariant($"; pin \"{marker.Title}\" {marker.Snippet} at {marker.Position.Latitude:0.#####},{marker.Position.Longitude:0.#####}"));
            }
            if (google.InfoWindowView != null)
            {
                var texts = (google.InfoWindowView as Android.Views.ViewGroup)?.Children.OfType<Android.Widget.TextView>().Select(t => t.Text);
                text.Append("; info window: ").Append(string.Join(" / ", texts ?? new string[0]));
            }
            return text.ToString();
        }

        private static string SourceName(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file:
                    return file.File;
                case StreamImageSource stream:
                    return stream.Name;
                default:
                    return source.GetType().Name;
            }
        }

        private static string Stars(string text) => new string('*', text?.Length ?? 0);

        private static string OneLine(string text) => (text ?? "").Replace("\r", "").Replace("\n", " / ");

        // ---- finding a target ----

        /// <summary>The element named or labelled so; when a kind of control is wanted and a label was found, the control in the label's cell, else the next one after it.</summary>
        private object Find(string target, Func<object, bool> wanted = null)
        {
            var items = Items().Where(i => i.Thing != null).ToList();
            if (int.TryParse(target, out _))
            {
                return ListItem(target);
            }
            Item found = null;
            var dot = target.IndexOf('.');
            if (dot > 0 && int.TryParse(target.Substring(0, dot), out var row))
            {
                var rest = target.Substring(dot + 1);
                found = items.FirstOrDefault(i => i.Address == target) ?? (int.TryParse(rest, out _) && items.Any(i => i.Row == row)
                    ? throw new InvalidOperationException("row " + row + " has no control " + rest)
                    : Match(items.Where(i => i.Row == row && !(i.Thing is Cell)), rest));
            }
            found = found ?? Match(items, target) ?? throw new InvalidOperationException("nothing called \"" + target + "\" on the screen");
            if (wanted == null || wanted(found.Thing))
            {
                return found.Thing;
            }
            var cell = CellOf(found.Thing);
            var control = (cell == null ? null : items.FirstOrDefault(i => wanted(i.Thing) && CellOf(i.Thing) == cell))
                ?? items.Skip(items.IndexOf(found) + 1).FirstOrDefault(i => wanted(i.Thing));
            return control?.Thing ?? found.Thing;
        }

        private static Item Match(IEnumerable<Item> items, string target)
        {
            return items.FirstOrDefault(i => (i.Thing as Element)?.XName == target)
                ?? items.FirstOrDefault(i => i.Texts.Any(t => string.Equals(t?.Trim(), target, StringComparison.OrdinalIgnoreCase)))
                ?? items.FirstOrDefault(i => i.Texts.Any(t => t != null && t.IndexOf(target, StringComparison.OrdinalIgnoreCase) >= 0));
        }

        private static Cell CellOf(object thing)
        {
            for (var e = thing as Element; e != null; e = e.Parent)
            {
                if (e is Cell cell)
                {
                    return cell;
                }
            }
            return null;
        }

        private Cell ListItem(string number)
        {
            var n = int.Parse(number, CultureInfo.InvariantCulture);
            return Items().FirstOrDefault(i => i.Number == n)?.Thing as Cell ?? throw new InvalidOperationException("no list item " + number);
        }

        private static string Arg(List<string> words, int index)
        {
            return index < words.Count ? words[index] : throw new InvalidOperationException("missing argument; " + Help);
        }

        private static double Number(string text) => double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);

        private static List<string> Split(string command)
        {
            var words = new List<string>();
            var word = new StringBuilder();
            bool quoted = false, any = false;
            foreach (var c in command)
            {
                if (c == '"')
                {
                    quoted = !quoted;
                    any = true;
                }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (any)
                    {
                        words.Add(word.ToString());
                    }
                    word.Clear();
                    any = false;
                }
                else
                {
                    word.Append(c);
                    any = true;
                }
            }
            if (any)
            {
                words.Add(word.ToString());
            }
            return words;
        }
    }
}
