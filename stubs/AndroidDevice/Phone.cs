// Stand-in for the Android phone: installs the app (the referenced Android head), starts the activity marked
// MainLauncher on the main thread (Android.OS.Looper.MainLooper, run on a thread of its own), prints
// `screen: <Page>` on every page change and `alert:`/`sheet:` for dialogs, and is the touch screen and the
// device's buttons and settings: the commands of DESIGN.md's Device table. Tests drive it in-process.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using XPlatform = Xamarin.Forms.Platform.Android.Platform;

namespace AndroidDevice
{
    /// <summary>
    /// The phone. One main thread per process; Launch starts the app anew on it.
    /// </summary>
    public sealed class Phone
    {
        static readonly object _gate = new object();
        static readonly List<object> _dialogs = new List<object>();
        static Thread _mainThread;
        static Phone _current;
        readonly List<string> _log = new List<string>();

        /// <summary>
        /// Name of the page on screen.
        /// </summary>
        public string Screen => XPlatform.ShownPage?.GetType().Name;

        /// <summary>
        /// Every line the phone's screen log showed since Launch.
        /// </summary>
        public IReadOnlyList<string> Log
        {
            get { lock (_log) return _log.ToArray(); }
        }

        public void Launch()
        {
            lock (_gate)
            {
                if (_mainThread == null)
                {
                    Console.SetOut(new ScreenLog(Console.Out));
                    XPlatform.PageShown += page => Console.WriteLine($"screen: {page.GetType().Name}");
                    MessagingCenter.Subscribe<Page, AlertArguments>(_gate, Page.AlertSignalName, (page, alert) => Open(alert,
                        $"alert: {string.Join(" | ", new[] { alert.Title, alert.Message, alert.Accept, alert.Cancel }.Where(s => s != null))}"));
                    MessagingCenter.Subscribe<Page, ActionSheetArguments>(_gate, Page.ActionSheetSignalName, (page, sheet) => Open(sheet,
                        $"sheet: {string.Join(" | ", new[] { sheet.Title, sheet.Destruction }.Concat(sheet.Buttons).Append(sheet.Cancel).Where(s => s != null))}"));
                    _mainThread = new Thread(Looper.MainLooper.Loop) { IsBackground = true, Name = "main" };
                    _mainThread.Start();
                }
                _current = this;
                _dialogs.Clear();
            }
            OnMain(() =>
            {
                var activity = Activator.CreateInstance(FindLauncher());
                activity.GetType().GetMethod("OnCreate", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                    .Invoke(activity, new object[] { null });
            });
            Settle();
        }

        /// <summary>
        /// Runs one command line; what it does shows on the screen log.
        /// </summary>
        public void Run(string line)
        {
            var parts = line.Trim().Split(' ', 2);
            var args = parts.Length > 1 ? parts[1].Trim() : "";
            try
            {
                switch (parts[0])
                {
                    case "": return;
                    case "show": OnMain(Show); break;
                    case "tap": OnMain(() => Tap(args)); break;
                    case "type": OnMain(() => Type(args)); break;
                    case "pick": OnMain(() => Pick(args)); break;
                    case "date": OnMain(() => Date(args)); break;
                    case "answer": OnMain(() => Answer(args)); break;
                    case "back": OnMain(Back); break;
                    case "swipe": OnMain(() => Swipe(args == "down")); break;
                    case "drag": OnMain(() => Drag(args)); break;
                    case "stage": Plugin.Media.DeviceGallery.StagedFile = args.Length == 0 ? null : Path.GetFullPath(args); break;
                    case "open": OnMain(() => Xamarin.Forms.Application.Current.SendOnAppLinkRequestReceived(new Uri(args))); break;
                    case "notify": OnMain(() => Plugin.PushNotification.DevicePush.Open(Notification(args))); break;
                    case "offline": Xamarin.Essentials.DeviceState.NetworkAccess = Xamarin.Essentials.NetworkAccess.None; break;
                    case "online": Xamarin.Essentials.DeviceState.NetworkAccess = Xamarin.Essentials.NetworkAccess.Internet; break;
                    case "wait": Thread.Sleep(TimeSpan.FromSeconds(double.Parse(args, CultureInfo.InvariantCulture))); break;
                    case "quit": Settle(); Looper.MainLooper.Quit(); return;
                    default: Console.WriteLine($"unknown command: {parts[0]}"); return;
                }
            }
            catch (Exception e)
            {
                e = e is TargetInvocationException ? e.InnerException : e;
                Console.WriteLine($"error: {e.GetType().Name}: {e.Message}");
            }
            Settle();
        }

        /// <summary>
        /// Waits until the condition holds (checked on the main thread), at most the timeout.
        /// </summary>
        public bool WaitFor(Func<bool> condition, double seconds = 10)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            var met = false;
            while (true)
            {
                OnMain(() => met = condition());
                if (met || DateTime.UtcNow >= end)
                {
                    return met;
                }
                Thread.Sleep(20);
            }
        }

        public bool WaitForScreen(string page, double seconds = 10) => WaitFor(() => Screen == page, seconds);

        /// <summary>
        /// Runs the action on the main thread and waits for it.
        /// </summary>
        public static void OnMain(Action action) => Looper.MainLooper.Send(_ => action(), null);

        /// <summary>
        /// Lets the work that the last command queued on the main thread run.
        /// </summary>
        static void Settle()
        {
            for (var i = 0; i < 3; i++)
            {
                Thread.Sleep(30);
                OnMain(() => { });
            }
        }

        static Type FindLauncher()
        {
            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
            {
                Assembly assembly;
                try
                {
                    assembly = Assembly.Load(AssemblyName.GetAssemblyName(file));
                }
                catch (BadImageFormatException)
                {
                    continue;
                }
                if (assembly.GetReferencedAssemblies().Any(a => a.Name == "Mono.Android"))
                {
                    var launcher = assembly.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t)
                        && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
                    if (launcher != null)
                    {
                        return launcher;
                    }
                }
            }
            throw new InvalidOperationException("No app with a MainLauncher activity is installed.");
        }

        static void Open(object dialog, string line)
        {
            lock (_gate)
            {
                _dialogs.Add(dialog);
            }
            Console.WriteLine(line);
        }

        /// <summary>
        /// "ACTION [name=value]...": the notification's data holds "action" and "parameters", a JSON list of
        /// {"ParameterName", "Value"} pairs (the app's ActionParameterModel).
        /// </summary>
        static IDictionary<string, object> Notification(string args)
        {
            var words = args.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var parameters = words.Skip(1).Select(w => w.Split('=', 2))
                .Select(p => new Dictionary<string, string> { ["ParameterName"] = p[0], ["Value"] = p.Length > 1 ? p[1] : "" });
            return new Dictionary<string, object> { ["action"] = words.FirstOrDefault(), ["parameters"] = System.Text.Json.JsonSerializer.Serialize(parameters) };
        }

        /// <summary>
        /// An element on screen, with the list item whose template drew it.
        /// </summary>
        sealed class Node
        {
            public Element Element;
            public SelectableItemsView List;
            public object Item;
            public string Text;
        }

        /// <summary>
        /// The pages on screen, top first: the top modal page (a popup) over the main page's top page.
        /// </summary>
        static IEnumerable<Page> Pages()
        {
            var app = Xamarin.Forms.Application.Current;
            return app.NavigationProxy.ModalStack.Reverse().Append(app.MainPage).Where(p => p != null).Select(Top)
                .Take(app.NavigationProxy.ModalStack.Count > 0 ? 2 : 1);
        }

        static Page Top(Page page)
        {
            while (page is IPageContainer<Page> container && container.CurrentPage != null && container.CurrentPage != page)
            {
                page = container.CurrentPage;
            }
            return page;
        }

        static List<Node> Visible()
        {
            var nodes = new List<Node>();
            foreach (var page in Pages())
            {
                Walk(page, null, null, nodes);
            }
            return nodes;
        }

        static void Walk(Element element, SelectableItemsView list, object item, List<Node> nodes)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            nodes.Add(new Node { Element = element, List = list, Item = item });
            if (element is Label label && label.FormattedText != null)
            {
                nodes.AddRange(label.FormattedText.Spans.Select(s => new Node { Element = s, List = list, Item = item }));
            }
            if (element is ItemsView items)
            {
                WalkItems(items, nodes);
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                Walk(child, list, item, nodes);
            }
        }

        /// <summary>
        /// A list shows its header, its items through the item template (or as text), or its empty view, then
        /// its footer; a carousel shows only its current item.
        /// </summary>
        static void WalkItems(ItemsView view, List<Node> nodes)
        {
            var list = view as SelectableItemsView;
            var structured = view as StructuredItemsView;
            var groups = view as GroupableItemsView;
            var items = (view.ItemsSource ?? Array.Empty<object>()).Cast<object>().ToList();
            if (view is CarouselView carousel && items.Count > 0)
            {
                items = new List<object> { carousel.CurrentItem ?? items[Math.Clamp(carousel.Position, 0, items.Count - 1)] };
            }
            Draw(structured?.Header, structured?.HeaderTemplate, view, null, null, nodes);
            if (items.Count == 0)
            {
                Draw(view.EmptyView, view.EmptyViewTemplate, view, null, null, nodes);
            }
            foreach (var item in items)
            {
                if (groups?.IsGrouped == true)
                {
                    Draw(item, groups.GroupHeaderTemplate, view, null, null, nodes);
                    foreach (var child in ((IEnumerable)item).Cast<object>())
                    {
                        Draw(child, view.ItemTemplate, view, list, child, nodes, true);
                    }
                    Draw(item, groups.GroupFooterTemplate, view, null, null, nodes);
                }
                else
                {
                    Draw(item, view.ItemTemplate, view, list, item, nodes, true);
                }
            }
            Draw(structured?.Footer, structured?.FooterTemplate, view, null, null, nodes);
        }

        static void Draw(object value, DataTemplate template, ItemsView view, SelectableItemsView list, object item, List<Node> nodes, bool asText = false)
        {
            if (template is DataTemplateSelector selector)
            {
                template = selector.SelectTemplate(value, view);
            }
            var drawn = template == null || (value == null && asText) ? null : template.CreateContent() as View;
            if (drawn != null)
            {
                drawn.BindingContext = value ?? view.BindingContext;
                drawn.Parent = view;
                Walk(drawn, list, item, nodes);
            }
            else if (value is View shown)
            {
                Walk(shown, list, item, nodes);
            }
            else if ((value is string || asText) && value != null)
            {
                nodes.Add(new Node { List = list, Item = item, Text = value.ToString() });
            }
        }

        static string Name(Element element) => element?.StyleId ?? ImageName(element);

        /// <summary>
        /// An image or video view without x:Name is known by its file name: "crown" for ".../Svg.crown.svg?assembly=...".
        /// </summary>
        static string ImageName(Element element)
        {
            var source = element is Layout ? null : element?.GetType().GetProperty("Source")?.GetValue(element);
            var file = (source as FileImageSource)?.File ?? (source as UriImageSource)?.Uri.OriginalString.Split('?')[0] ?? source as string;
            return file == null ? null : Path.GetFileNameWithoutExtension(file).Split('.').Last();
        }

        static string TextOf(Node node)
        {
            switch (node.Element)
            {
                case null: return node.Text;
                case Label label: return label.Text ?? (label.FormattedText == null ? null : string.Concat(label.FormattedText.Spans.Select(s => s.Text)));
                case Span span: return span.Text;
                case Button button: return button.Text;
                default: return null;
            }
        }

        static bool Same(string text, string wanted) => text != null && string.Equals(text.Trim(), wanted.Trim(), StringComparison.OrdinalIgnoreCase);

        static void Show()
        {
            foreach (var node in Visible())
            {
                var line = Describe(node);
                if (!string.IsNullOrWhiteSpace(line))
                {
                    Console.WriteLine("  " + line);
                }
            }
            lock (_gate)
            {
                foreach (var dialog in _dialogs)
                {
                    Console.WriteLine(dialog is AlertArguments alert ? $"  alert: {alert.Title} | {alert.Message}" : $"  sheet: {((ActionSheetArguments)dialog).Title}");
                }
            }
        }

        static string Describe(Node node)
        {
            switch (node.Element)
            {
                case null: return $"item: {node.Text}";
                case Button button: return $"button: {button.Text ?? Name(button)}";
                case Label label: return string.IsNullOrWhiteSpace(TextOf(node)) ? null : $"label: {TextOf(node)}";
                case Entry entry: return $"entry: {Name(entry)} | {entry.Placeholder} | {(entry.IsPassword ? new string('•', entry.Text?.Length ?? 0) : entry.Text)}";
                case Editor editor: return $"entry: {Name(editor)} | {editor.Placeholder} | {editor.Text}";
                case Picker picker: return $"picker: {Name(picker)} | {picker.Title} | {(picker.SelectedIndex < 0 ? null : picker.Items[picker.SelectedIndex])}";
                case DatePicker date: return $"date: {Name(date)} | {date.Date:yyyy-MM-dd}";
                case CheckBox check: return $"check: {Name(check)} | {(check.IsChecked ? "on" : "off")}";
                case WebView web: return $"web: {(web.Source as UrlWebViewSource)?.Url}";
                case View view when view.GestureRecognizers.Count > 0 && ImageName(view) != null: return $"image: {ImageName(view)}";
                default: return null;
            }
        }

        /// <summary>
        /// A disabled view takes the touches of everything in it, as its Android renderer does.
        /// </summary>
        static bool Enabled(Element element) => element == null || (!(element is VisualElement visual) || visual.IsEnabled) && Enabled(element.Parent);

        static void Tap(string target)
        {
            var nodes = Visible();
            var button = nodes.Select(n => n.Element).OfType<Button>().FirstOrDefault(b => Same(b.Text, target) || Same(Name(b), target));
            if (button != null)
            {
                if (Enabled(button))
                {
                    // Only Clicked, and with it the button's Command, is raised here. A touch on a
                    // Button on a device also raises Pressed and Released.
                    button.SendClicked();
                }
                return;
            }
            var node = nodes.FirstOrDefault(n => Same(TextOf(n), target)) ?? nodes.FirstOrDefault(n => Same(Name(n.Element), target));
            if (node == null)
            {
                Console.WriteLine($"tap: no \"{target}\" on {Pages().First().GetType().Name}");
                return;
            }
            if (!Enabled(node.Element))
            {
                return;
            }
            if (node.Element is CheckBox check)
            {
                check.IsChecked = !check.IsChecked;
                return;
            }
            for (var element = node.Element; element != null; element = element.Parent)
            {
                var gestures = element is Span span ? span.GestureRecognizers : (element as View)?.GestureRecognizers;
                var tap = gestures?.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (tap != null)
                {
                    if (tap.Command != null)
                    {
                        if (tap.Command.CanExecute(tap.CommandParameter))
                        {
                            tap.Command.Execute(tap.CommandParameter);
                        }
                    }
                    else
                    {
                        tap.SendTapped(element as View ?? node.Element.Parent as View);
                    }
                    return;
                }
                if (element == node.List)
                {
                    break;
                }
            }
            if (node.List != null && node.List.SelectionMode != SelectionMode.None)
            {
                node.List.SelectedItem = node.Item;
            }
        }

        /// <summary>
        /// Splits "key rest" where key is one of the element's keys (x:Name, placeholder or title), the longest first.
        /// </summary>
        static (T, string) Find<T>(string args, Func<T, string[]> keys) where T : Element
        {
            var found = Visible().Select(n => n.Element).OfType<T>()
                .SelectMany(e => keys(e).Where(k => !string.IsNullOrEmpty(k)).Select(k => (e, k)))
                .Where(p => args.Equals(p.k, StringComparison.OrdinalIgnoreCase) || args.StartsWith(p.k + " ", StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(p => p.k.Length).FirstOrDefault();
            if (found.e == null)
            {
                Console.WriteLine($"no {typeof(T).Name} for \"{args}\" on {Pages().First().GetType().Name}");
            }
            return (found.e, found.e == null ? null : args.Substring(found.k.Length).Trim());
        }

        static void Type(string args)
        {
            var (input, text) = Find<InputView>(args, e => new[] { Name(e), (e as Entry)?.Placeholder ?? (e as Editor)?.Placeholder });
            if (input != null)
            {
                // Typing sets the whole Text in one step, replacing what was there. On a device
                // the keyboard edits the field one character at a time, so TextChanged fires once
                // per keystroke there but only once here.
                input.Text = text;
            }
        }

        static void Pick(string args)
        {
            var (picker, text) = Find<Picker>(args, e => new[] { Name(e), e.Title });
            if (picker == null)
            {
                return;
            }
            var index = picker.Items.ToList().FindIndex(i => Same(i, text));
            if (index < 0)
            {
                Console.WriteLine($"pick: no \"{text}\" in {Name(picker)}");
                return;
            }
            picker.SelectedIndex = index;
        }

        static void Date(string args)
        {
            var (picker, text) = Find<DatePicker>(args, e => new[] { Name(e) });
            if (picker != null)
            {
                picker.Date = DateTime.ParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture);
            }
        }

        static void Answer(string button)
        {
            lock (_gate)
            {
                for (var i = _dialogs.Count - 1; i >= 0; i--)
                {
                    if (_dialogs[i] is AlertArguments alert && (Same(alert.Accept, button) || Same(alert.Cancel, button)))
                    {
                        _dialogs.RemoveAt(i);
                        alert.SetResult(Same(alert.Accept, button));
                        return;
                    }
                    var sheet = _dialogs[i] as ActionSheetArguments;
                    var choice = sheet?.Buttons.Append(sheet.Cancel).Append(sheet.Destruction).FirstOrDefault(b => Same(b, button));
                    if (choice != null)
                    {
                        _dialogs.RemoveAt(i);
                        sheet.SetResult(choice);
                        return;
                    }
                }
            }
            Console.WriteLine($"answer: no dialog shows \"{button}\"");
        }

        /// <summary>
        /// Swipe up: a carousel moves to its next item, else the list scrolls to its end. Swipe down: a carousel
        /// moves back, else the page is pulled to refresh. The list is told when few items remain, as its renderer does.
        /// </summary>
        static void Swipe(bool down)
        {
            var elements = Visible().Select(n => n.Element).ToList();
            var list = elements.OfType<ItemsView>().FirstOrDefault(v => v is CarouselView) ?? elements.OfType<ItemsView>().FirstOrDefault();
            var items = (list?.ItemsSource ?? Array.Empty<object>()).Cast<object>().ToList();
            var index = items.Count - 1;
            if (list is CarouselView carousel && items.Count > 0)
            {
                var at = items.IndexOf(carousel.CurrentItem);
                index = Math.Clamp((at < 0 ? carousel.Position : at) + (down ? -1 : 1), 0, items.Count - 1);
                ((IElementController)carousel).SetValueFromRenderer(CarouselView.CurrentItemProperty, items[index]);
                ((IElementController)carousel).SetValueFromRenderer(CarouselView.PositionProperty, index);
            }
            else if (down)
            {
                var refresh = elements.OfType<RefreshView>().FirstOrDefault(r => r.IsEnabled);
                if (refresh != null)
                {
                    refresh.IsRefreshing = true;
                }
                return;
            }
            if (!down && list != null && list.RemainingItemsThreshold >= 0 && items.Count - 1 - index <= list.RemainingItemsThreshold)
            {
                list.SendRemainingItemsThresholdReached();
            }
        }

        /// <summary>
        /// "drag &lt;text or x:Name&gt; &lt;dx&gt;": a finger drags the element dx pixels sideways; the nearest pan
        /// gesture on it or its parents gets the start, one move and the end.
        /// </summary>
        static void Drag(string args)
        {
            var split = args.LastIndexOf(' ');
            var target = split < 0 ? args : args.Substring(0, split);
            var nodes = Visible();
            var node = nodes.FirstOrDefault(n => Same(TextOf(n), target)) ?? nodes.FirstOrDefault(n => Same(Name(n.Element), target));
            for (var element = node?.Element; element != null; element = element.Parent)
            {
                var pan = (element as View)?.GestureRecognizers.OfType<PanGestureRecognizer>().FirstOrDefault();
                if (pan != null)
                {
                    // The drag sends a single Running update that carries the whole dx. A finger
                    // moving on a device sends a stream of intermediate pan updates between the
                    // start and the completion.
                    pan.SendPanStarted(element, 1);
                    pan.SendPan(element, double.Parse(args.Substring(split + 1), CultureInfo.InvariantCulture), 0, 1);
                    pan.SendPanCompleted(element, 1);
                    return;
                }
            }
            Console.WriteLine($"drag: nothing to drag at \"{target}\" on {Pages().First().GetType().Name}");
        }

        /// <summary>
        /// The back button closes a dialog, else the top popup or page; on the first page the app goes to the background.
        /// </summary>
        static void Back()
        {
            lock (_gate)
            {
                if (_dialogs.Count > 0)
                {
                    var dialog = _dialogs[_dialogs.Count - 1];
                    _dialogs.RemoveAt(_dialogs.Count - 1);
                    (dialog as AlertArguments)?.SetResult(false);
                    (dialog as ActionSheetArguments)?.SetResult((dialog as ActionSheetArguments).Cancel);
                    return;
                }
            }
            var app = Xamarin.Forms.Application.Current;
            var modals = app.NavigationProxy.ModalStack;
            if (modals.Count > 0)
            {
                if (!modals[modals.Count - 1].SendBackButtonPressed())
                {
                    app.NavigationProxy.PopModalAsync();
                }
                return;
            }
            if (app.MainPage?.SendBackButtonPressed() != true)
            {
                Console.WriteLine("app: in the background");
                app.SendSleep();
            }
        }

        /// <summary>
        /// Standard output, keeping each line for the phone's Log as well.
        /// </summary>
        sealed class ScreenLog : TextWriter
        {
            readonly TextWriter _screen;
            readonly StringBuilder _line = new StringBuilder();

            public ScreenLog(TextWriter screen)
            {
                _screen = screen;
            }

            public override Encoding Encoding => _screen.Encoding;

            public override void Write(char value)
            {
                _screen.Write(value);
                if (value == '\n')
                {
                    var phone = _current;
                    lock (phone._log)
                    {
                        phone._log.Add(_line.ToString().TrimEnd('\r'));
                    }
                    _line.Clear();
                }
                else
                {
                    _line.Append(value);
                }
            }

            public override void Flush() => _screen.Flush();
        }
    }
}
