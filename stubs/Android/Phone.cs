// Stand-in for the phone: its main thread (a looper that runs the app's queued work and timers),
// and a text screen driven by typed commands (DESIGN.md): after each command, once queued work has
// run and nothing more is pending for a short quiet time, it prints the page title, the Shell tabs,
// toolbar items, the visible texts in tree order, an open popup, a pending dialog and the HUD.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using DiagnosticListener = System.Diagnostics.DiagnosticListener;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Android.StandIn
{
    /// <summary>The main thread: runs posted work and timers one at a time.</summary>
    public sealed class MainLooper : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly List<(DateTime due, TimeSpan interval, Func<bool> tick)> timers = new List<(DateTime, TimeSpan, Func<bool>)>();
        readonly Thread thread;
        int operations;
        int pending;
        DateTime lastWork = DateTime.Now;
        int httpInFlight;
        volatile bool quit;
        readonly IDisposable listening;
        IDisposable httpListening;
        public Action<Exception> OnError;

        public MainLooper()
        {
            // Answers arrive on pool threads: enough of them are kept ready that none waits.
            ThreadPool.SetMinThreads(32, 32);
            // Requests in flight count as pending work, so the phone waits for their answers.
            listening = DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(listener =>
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    httpListening = listener.Subscribe(new Observer<KeyValuePair<string, object>>(e =>
                    {
                        if (e.Key == "System.Net.Http.Request") Interlocked.Increment(ref httpInFlight);
                        if (e.Key == "System.Net.Http.Response") Interlocked.Decrement(ref httpInFlight);
                        lastWork = DateTime.Now;
                    }));
            }));
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public bool IsMainThread => Thread.CurrentThread == thread;
        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        /// <summary>Queues work; it counts as pending from now until it has run.</summary>
        public void Post(Action action)
        {
            Interlocked.Increment(ref pending);
            queue.Add(action);
        }
        /// <summary>
        /// Counted so that WaitIdle asks for 200 ms of quiet instead of 30 while async void work is
        /// still open; the base SynchronizationContext does nothing here.
        /// </summary>
        public override void OperationStarted() => Interlocked.Increment(ref operations);
        public override void OperationCompleted() => Interlocked.Decrement(ref operations);
        /// <summary>
        /// Returns this same context, where the base class makes a new one, so every copy still
        /// posts to the one main thread.
        /// </summary>
        public override SynchronizationContext CreateCopy() => this;

        public override void Send(SendOrPostCallback d, object state)
        {
            // On the main thread the callback runs inline; from another thread it is queued, the
            // caller blocks until it has run, and an exception it threw is rethrown in the caller,
            // where the base class would simply run it on the calling thread.
            if (IsMainThread) { d(state); return; }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() => { try { d(state); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
            }
            if (error != null) throw error;
        }

        public T Run<T>(Func<T> f)
        {
            T result = default(T);
            Send(_ => result = f(), null);
            return result;
        }

        public void StartTimer(TimeSpan interval, Func<bool> tick)
        {
            lock (timers) timers.Add((DateTime.Now + interval, interval, tick));
        }

        void Loop()
        {
            SetSynchronizationContext(this);
            while (!quit)
            {
                // Waits at most 10 ms for work, so due timers still run while the queue is empty;
                // a timer can therefore fire that much late, or later while work runs.
                if (queue.TryTake(out var work, 10))
                {
                    // An exception from posted work is reported through OnError and the loop goes
                    // on, whereas an uncaught exception on Android's main thread ends the app.
                    try { work(); } catch (Exception e) { OnError?.Invoke(e); }
                    lastWork = DateTime.Now;
                    Interlocked.Decrement(ref pending);
                }
                List<(DateTime due, TimeSpan interval, Func<bool> tick)> due;
                lock (timers)
                {
                    due = timers.Where(t => t.due <= DateTime.Now).ToList();
                    timers.RemoveAll(t => t.due <= DateTime.Now);
                }
                foreach (var t in due)
                {
                    bool again = false;
                    // A timer that throws is reported and not started again, as if it had returned
                    // false.
                    try { again = t.tick(); } catch (Exception e) { OnError?.Invoke(e); }
                    if (again) StartTimer(t.interval, t.tick);
                }
            }
        }

        /// <summary>The phone is switched off: the thread ends.</summary>
        public void Quit()
        {
            quit = true;
            listening.Dispose();
            httpListening?.Dispose();
        }

        /// <summary>Waits until no work is queued, running or awaited, for a short quiet time.</summary>
        public void WaitIdle()
        {
            var start = DateTime.Now;
            while (DateTime.Now - start < TimeSpan.FromSeconds(20))
            {
                var quiet = DateTime.Now - lastWork;
                if (pending == 0 && httpInFlight <= 0
                    && quiet >= TimeSpan.FromMilliseconds(operations <= 0 ? 30 : 200))
                    return;
                Thread.Sleep(5);
            }
        }

        class Observer<T> : IObserver<T>
        {
            readonly Action<T> next;
            public Observer(Action<T> next) { this.next = next; }
            public void OnNext(T value) => next(value);
            public void OnError(Exception error) { }
            public void OnCompleted() { }
        }
    }

    /// <summary>The phone: its screen and the commands a user types.</summary>
    public class Phone
    {
        public static Phone Current { get; private set; }
        public MainLooper Looper { get; } = new MainLooper();
        public Xamarin.Forms.Application App { get; set; }
        public Android.App.ProgressDialog Progress { get; set; }
        public List<string> Toasts { get; } = new List<string>();
        public TaskCompletionSource<ZXing.Result> Scanner { get; set; }

        readonly List<object> dialogs = new List<object>();
        readonly List<string> events = new List<string>();
        readonly HashSet<VisualElement> hooked = new HashSet<VisualElement>();
        readonly HashSet<ItemsView> firedEmpty = new HashSet<ItemsView>();
        readonly Dictionary<ItemsView, Dictionary<object, View>> itemViews = new Dictionary<ItemsView, Dictionary<object, View>>();
        readonly Dictionary<ItemsView, IEnumerable> sources = new Dictionary<ItemsView, IEnumerable>();
        VisualElement picking;

        class Line
        {
            public string Text;
            public Element[] Chain;
            public Span Span;
        }

        readonly TextWriter console = Console.Out;

        public Phone()
        {
            Current = this;
            Looper.OnError = e => Event("XX 异常: " + e.GetType().Name + ": " + e.Message);
            Console.SetOut(new LineWriter(Event));
            Looper.Send(_ =>
            {
                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (p, a) => dialogs.Add(a));
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (p, a) => dialogs.Add(a));
                MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (p, a) => dialogs.Add(a));
            }, null);
        }

        /// <summary>Something the phone shows once, whichever thread reports it.</summary>
        void Event(string line)
        {
            lock (events) events.Add(line);
        }

        /// <summary>Runs one command and returns the screen after it.</summary>
        public string Do(string command)
        {
            var parts = (command ?? "").Trim().Split(new[] { ' ' }, 2);
            var rest = parts.Length > 1 ? parts[1].Trim() : "";
            string error = null;
            try
            {
                error = Looper.Run(() => Command(parts[0], rest));
            }
            catch (Exception e)
            {
                error = "XX 异常: " + e.Message;
            }
            var screen = Screen();
            return error == null ? screen : screen + error + "\n";
        }

        /// <summary>Closes the app as a phone does, after pause and stop, then switches the phone off.</summary>
        public void Quit()
        {
            Looper.Send(_ => AndroidSystem.ToBackground(), null);
            Looper.Quit();
            Console.SetOut(console);
        }

        /// <summary>Lets queued work finish, lays the screen out and prints it.</summary>
        public string Screen()
        {
            for (int i = 0; i < 10; i++)
            {
                Looper.WaitIdle();
                if (!Looper.Run(Layout))
                    break;
            }
            return Looper.Run(Render);
        }

        string Command(string verb, string rest)
        {
            if (verb != "tap") lastTapped = null;
            switch (verb)
            {
                case "": return null;
                case "tap": return Tap(rest);
                case "type": return Type(rest);
                case "search": return Search(rest);
                case "pick": return Pick(rest);
                case "swipe": return Swipe(rest);
                case "more": return More();
                case "refresh": return Refresh();
                case "back": return Back();
                case "tab": return SwitchTab(rest);
                case "answer": return Answer(rest);
                case "prompt": return AnswerPrompt(rest);
                case "scan":
                    var scanner = Scanner;
                    if (scanner == null) return "?? 没有在等扫码";
                    Scanner = null;
                    scanner.SetResult(new ZXing.Result(rest, null, null, ZXing.BarcodeFormat.QR_CODE));
                    return null;
                case "photo": return Plugin.Media.MediaImplementation.Answer(rest) ? null : "?? 没有在等照片";
                case "network":
                    Xamarin.Essentials.Connectivity.NetworkAccess = rest == "off" ? Xamarin.Essentials.NetworkAccess.None : Xamarin.Essentials.NetworkAccess.Internet;
                    return null;
                case "sleep": AndroidSystem.ToBackground(); return null;
                case "resume": AndroidSystem.Front?.PerformResume(); return null;
                default: return "?? 不认识的命令: " + verb;
            }
        }

        // ---------------- what is on screen ----------------

        Page MainPage => App?.MainPage;

        Page CurrentPage
        {
            get
            {
                var page = MainPage;
                while (true)
                {
                    if (page is Shell shell) page = shell.CurrentPage;
                    else if (page is NavigationPage nav) page = nav.CurrentPage;
                    else return page;
                }
            }
        }

        PopupPage Popup => PopupNavigation.Instance.PopupStack.LastOrDefault();

        /// <summary>What the page puts in the navigation bar.</summary>
        View TitleView => CurrentPage == null ? null : Shell.GetTitleView(CurrentPage) ?? NavigationPage.GetTitleView(CurrentPage);

        /// <summary>Every page the app holds: what a platform would render sooner or later.</summary>
        IEnumerable<Page> Pages()
        {
            if (MainPage is Shell shell)
                foreach (var section in shell.Items.SelectMany(i => i.Items))
                {
                    foreach (var content in section.Items)
                        if (((IShellContentController)content).Page is Page p) yield return p;
                    foreach (var p in section.Stack.Where(p => p != null)) yield return p;
                }
            else if (MainPage != null) yield return MainPage;
            foreach (var p in PopupNavigation.Instance.PopupStack) yield return p;
        }

        /// <summary>The platform's part: pages get a platform, focus requests are answered, and an
        /// empty list asks for its first items. Returns true when it set something going.</summary>
        bool Layout()
        {
            bool changed = false;
            foreach (var page in Pages().ToList())
            {
                if (!page.IsPlatformEnabled) { page.IsPlatformEnabled = true; changed = true; }
                foreach (var ve in All(page).OfType<VisualElement>().Where(hooked.Add))
                {
                    ve.FocusChangeRequested += OnFocusRequested;
                    if (ve is ItemsView list)
                        list.ScrollToRequested += (s, e) => Event($"[滚动到第{(e.Mode == ScrollToMode.Position ? e.Index + 1 : Items(list).ToList().IndexOf(e.Item) + 1)}项]");
                }
            }
            foreach (var list in Shown().OfType<ItemsView>().ToList())
            {
                bool empty = !Items(list).Any();
                if (!empty) { firedEmpty.Remove(list); continue; }
                if (list.RemainingItemsThreshold >= 0 && list.RemainingItemsThresholdReachedCommand != null && firedEmpty.Add(list))
                {
                    list.SendRemainingItemsThresholdReached();
                    changed = true;
                }
            }
            return changed;
        }

        void OnFocusRequested(object sender, VisualElement.FocusRequestArgs args)
        {
            var ve = (VisualElement)sender;
            // Every focus request is granted at once and the focus is set directly, with no native
            // control; a Picker or DatePicker that gains focus is held as the open chooser until
            // pick, back or answer 取消.
            args.Result = true;
            ve.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, args.Focus);
            if (args.Focus && (ve is Picker || ve is DatePicker)) picking = ve;
        }

        static IEnumerable<Element> All(Element e) =>
            new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(All));

        /// <summary>Every element shown on the screen, with or without text.</summary>
        IEnumerable<Element> Shown()
        {
            var lines = new List<Line>();
            var shown = new List<Element>();
            foreach (var root in new Element[] { Popup, TitleView, CurrentPage }.Where(r => r != null))
                Walk(root, new List<Element>(), lines, shown);
            return shown;
        }

        IEnumerable<Line> Visible()
        {
            var lines = new List<Line>();
            var page = CurrentPage;
            if (page != null)
            {
                foreach (var t in page.ToolbarItems)
                    lines.Add(new Line { Text = "[" + (t.Text ?? (t.IconImageSource as FileImageSource)?.File) + "]", Chain = new Element[] { page, t } });
                if (TitleView != null) Walk(TitleView, new List<Element>(), lines);
                Walk(page, new List<Element>(), lines);
            }
            return lines;
        }

        IEnumerable<Line> PopupLines()
        {
            var lines = new List<Line>();
            if (Popup != null) Walk(Popup, new List<Element>(), lines);
            return lines;
        }

        void Walk(Element e, List<Element> chain, List<Line> lines, List<Element> shown = null)
        {
            if (e is VisualElement ve && !ve.IsVisible) return;
            chain.Add(e);
            shown?.Add(e);
            if (e is Label label && label.FormattedText != null && label.FormattedText.Spans.Any(s => s.GestureRecognizers.Count > 0))
                lines.AddRange(label.FormattedText.Spans.Select(s => new Line { Text = s.Text, Chain = chain.ToArray(), Span = s }));
            else if (TextOf(e) is string text && text != "")
                lines.Add(new Line { Text = text, Chain = chain.ToArray() });
            foreach (var child in Children(e))
                Walk(child, chain, lines, shown);
            chain.RemoveAt(chain.Count - 1);
        }

        static string TextOf(Element e)
        {
            switch (e)
            {
                case Label l: return l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text;
                case Button b: return "[" + b.Text + "]";
                case SearchBar s: return $"[搜索 {s.Placeholder}: {s.Text}]";
                case Entry en: return $"[输入 {en.Placeholder}: {en.Text}]";
                case Editor ed: return $"[输入 {ed.Placeholder}: {ed.Text}]";
                case CheckBox c: return c.IsChecked ? "[x]" : "[ ]";
                case Switch sw: return sw.IsToggled ? "[开]" : "[关]";
                case Picker p: return $"[选择 {p.Title}: {p.SelectedItem}]";
                case DatePicker d: return $"[日期 {d.Date:yyyy-MM-dd}]";
                case Image i: return Source(i.Source);
                case View v when v.GetType().FullName == "FFImageLoading.Forms.CachedImage":
                    return Source((ImageSource)v.GetValue((BindableProperty)v.GetType().GetField("SourceProperty").GetValue(null)));
            }
            return null;
        }

        static string Source(ImageSource s) =>
            s is UriImageSource u ? $"[image: {u.Uri}]" : s is FileImageSource f ? $"[image: {f.File}]"
            : s is StreamImageSource r && Resource(r.Stream, 3) is string name ? $"[image: {name.Substring(name.IndexOf(".Images.") + 8)}]" : null;

        /// <summary>The name of the embedded picture a resource image source reads.</summary>
        static string Resource(object source, int depth)
        {
            var target = (source as Delegate)?.Target;
            if (target == null || depth == 0) return null;
            foreach (var field in target.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
            {
                var value = field.GetValue(target);
                if (value is string name && name.Contains(".Images.")) return name;
                if (Resource(value, depth - 1) is string found) return found;
            }
            return null;
        }

        IEnumerable<Element> Children(Element e)
        {
            if (e is ItemsView list) return ListChildren(list);
            return ((IElementController)e).LogicalChildren.OfType<VisualElement>();
        }

        static IEnumerable<object> Items(ItemsView list) => list.ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>();

        /// <summary>A list's header, items (by group when grouped), footer, or its empty view.</summary>
        IEnumerable<Element> ListChildren(ItemsView list)
        {
            var grouped = list is GroupableItemsView g && g.IsGrouped ? g : null;
            if (list is StructuredItemsView s && View(list, s.Header, s.HeaderTemplate, list.BindingContext, "header") is View header) yield return header;
            var items = Items(list).ToList();
            foreach (var item in items)
            {
                if (grouped != null)
                {
                    if (View(list, item, grouped.GroupHeaderTemplate, item, "gh") is View gh) yield return gh;
                    foreach (var child in ((IEnumerable)item).Cast<object>())
                        if (View(list, child, list.ItemTemplate, child, null) is View v) yield return v;
                    if (View(list, item, grouped.GroupFooterTemplate, item, "gf") is View gf) yield return gf;
                }
                else if (View(list, item, list.ItemTemplate, item, null) is View v) yield return v;
            }
            if (items.Count == 0 && View(list, list.EmptyView, list.EmptyViewTemplate, list.BindingContext, "empty") is View empty) yield return empty;
            if (list is StructuredItemsView f && View(list, f.Footer, f.FooterTemplate, list.BindingContext, "footer") is View footer) yield return footer;
        }

        /// <summary>The view a template makes for an item, made once and kept, as a platform's cells are.</summary>
        View View(ItemsView list, object content, DataTemplate template, object context, string role)
        {
            if (content == null && template == null) return null;
            if (content is View direct)
            {
                if (direct.Parent == null) list.AddLogicalChild(direct);
                return direct;
            }
            // Unlike a platform list, which recycles a few cells, one view is kept for each item
            // and role until ItemsSource is replaced or raises CollectionChanged, which clears the
            // remembered source so the next call builds every view afresh.
            if (!itemViews.TryGetValue(list, out var made) || sources[list] != list.ItemsSource)
            {
                // A list whose items change is bound afresh, as a platform rebinds its cells.
                itemViews[list] = made = new Dictionary<object, View>();
                sources[list] = list.ItemsSource;
                if (list.ItemsSource is INotifyCollectionChanged changing)
                    changing.CollectionChanged += (s, e) => { if (sources.TryGetValue(list, out var now) && now == s) sources[list] = null; };
            }
            // Role-tagged keys keep a group header or footer apart from an item that is the same
            // object, e.g. the group itself.
            var key = role == null ? content ?? "" : (object)(role, content ?? "");
            if (!made.TryGetValue(key, out var view))
            {
                if (template is DataTemplateSelector selector) template = selector.SelectTemplate(content, list);
                // A selector is resolved per item; without a template the item's text is shown in
                // a plain Label, which gets no binding context.
                view = template?.CreateContent() as View ?? new Label { Text = content?.ToString() };
                view.BindingContext = template == null ? null : context;
                list.AddLogicalChild(view);
                made[key] = view;
            }
            return view;
        }

        string Render()
        {
            var sb = new StringBuilder();
            if (Xamarin.Forms.Application.Current == null || AndroidSystem.Closed)
                sb.AppendLine(AndroidSystem.Closed ? "[应用已关闭]" : "[桌面]");
            else
            {
                var page = CurrentPage;
                sb.AppendLine("== " + (page?.Title ?? "") + " ==");
                if (MainPage is Shell shell && page != null && Shell.GetTabBarIsVisible(page))
                {
                    sb.AppendLine(string.Join(" ", shell.CurrentItem.Items.Select(s => s == shell.CurrentItem.CurrentItem ? $"<{s.Title}>" : s.Title)));
                    var section = shell.CurrentItem.CurrentItem;
                    if (section.Items.Count > 1 && section.Stack.Count <= 1)
                        sb.AppendLine(string.Join(" ", section.Items.Select(c => c == section.CurrentItem ? $"<{c.Title}>" : c.Title)));
                }
                foreach (var line in Visible()) sb.AppendLine(line.Text);
                if (Popup != null)
                {
                    sb.AppendLine("-- 弹窗 --");
                    foreach (var line in PopupLines()) sb.AppendLine(line.Text);
                }
            }
            if (picking != null)
                sb.AppendLine(picking is Picker p ? $"!! 选择 {p.Title}: {string.Join(" / ", p.Items)}" : "!! 选择日期");
            if (Scanner != null) sb.AppendLine("!! 扫码中");
            foreach (var d in dialogs)
                sb.AppendLine(d switch
                {
                    AlertArguments a => $"!! {a.Title} | {a.Message} | " + (a.Accept == null ? $"[{a.Cancel}]" : $"[{a.Accept}] [{a.Cancel}]"),
                    ActionSheetArguments s => $"!! {s.Title} | " + string.Join(" ", s.Buttons.Concat(new[] { s.Destruction, s.Cancel }).Where(b => b != null).Select(b => $"[{b}]")),
                    PromptArguments p => $"!! {p.Title} | {p.Message} | 输入: {p.Placeholder} | [{p.Accept}] [{p.Cancel}]",
                    _ => ""
                });
            if (Progress != null) sb.AppendLine("~ 加载中 " + Progress.Message);
            foreach (var t in Toasts) sb.AppendLine("~ " + t);
            Toasts.Clear();
            lock (events)
            {
                foreach (var e in events) sb.AppendLine("> " + e);
                events.Clear();
            }
            return sb.ToString();
        }

        // ---------------- commands ----------------

        IEnumerable<Line> Targets() => Popup != null ? PopupLines().Concat(Visible()) : Visible();

        Line Find(string text, out string error)
        {
            int n = 1;
            var words = text.Split(' ');
            if (words.Length > 1 && int.TryParse(words.Last(), out var nth)) { n = nth; text = string.Join(" ", words.Take(words.Length - 1)); }
            var lines = Targets().ToList();
            var line = (lines.Any(l => l.Text == text) ? lines.Where(l => l.Text == text) : lines.Where(l => l.Text.Contains(text))).Skip(n - 1).FirstOrDefault();
            error = line == null ? "?? 找不到: " + text : null;
            return line;
        }

        string Tap(string text)
        {
            var line = Find(text, out var error);
            if (line == null) return error;
            if (line.Span != null)
            {
                foreach (var tap in line.Span.GestureRecognizers.OfType<TapGestureRecognizer>()) tap.SendTapped((View)line.Chain.Last());
                return null;
            }
            for (int i = line.Chain.Length - 1; i >= 0; i--)
            {
                var e = line.Chain[i];
                if (i > 0 && line.Chain[i - 1] is Grid grid && Cover(grid, (View)e) is View cover) e = cover;
                if (Press(e)) return null;
                if (i > 0 && line.Chain[i - 1] is SelectableItemsView list && list.SelectionMode != SelectionMode.None)
                {
                    list.SelectedItem = e.BindingContext;
                    return null;
                }
            }
            return "?? 点了没有反应: " + text;
        }

        /// <summary>A later child of the same grid cell that takes taps lies over this one.</summary>
        static View Cover(Grid grid, View view)
        {
            var children = grid.Children.ToList();
            return children.Skip(children.IndexOf(view) + 1).FirstOrDefault(c => c.IsVisible
                && Grid.GetRow(c) == Grid.GetRow(view) && Grid.GetColumn(c) == Grid.GetColumn(view)
                && c.GestureRecognizers.OfType<TapGestureRecognizer>().Any());
        }

        static View lastTapped;

        static bool Press(Element e)
        {
            switch (e)
            {
                case ToolbarItem t: if (t.IsEnabled) ((IMenuItemController)t).Activate(); return true;
                case Button b: if (b.IsEnabled) b.SendClicked(); return true;
                case CheckBox c: if (c.IsEnabled) c.IsChecked = !c.IsChecked; return true;
                case Switch s: if (s.IsEnabled) s.IsToggled = !s.IsToggled; return true;
                case View v when v.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                    // A double tap is two taps in a row on the same view.
                    var taps = lastTapped == v ? 2 : 1;
                    lastTapped = taps == 2 ? null : v;
                    if (v.IsEnabled)
                        foreach (var tap in v.GestureRecognizers.OfType<TapGestureRecognizer>().Where(t => t.NumberOfTapsRequired <= taps).ToList()) tap.SendTapped(v);
                    return true;
            }
            return false;
        }

        static (string first, string rest) Split(string s)
        {
            var i = s.IndexOf(' ');
            return i < 0 ? (s, "") : (s.Substring(0, i), s.Substring(i + 1));
        }

        string Type(string rest)
        {
            var (field, value) = Split(rest);
            var input = Shown().FirstOrDefault(e =>
                e is InputView iv && ((iv.Placeholder ?? "").Contains(field) || (iv.Text ?? "").Contains(field)));
            if (input == null) return "?? 找不到输入框: " + field;
            var box = (InputView)input;
            // Text longer than MaxLength is cut to it, as the Android entry limits input.
            box.Text = value.Length > box.MaxLength ? value.Substring(0, box.MaxLength) : value;
            return null;
        }

        string Search(string text)
        {
            var bar = Shown().OfType<SearchBar>().FirstOrDefault();
            if (bar == null) return "?? 找不到搜索框";
            bar.Text = text;
            ((ISearchBarController)bar).OnSearchButtonPressed();
            return null;
        }

        string Pick(string rest)
        {
            var (field, value) = Split(rest);
            var target = Shown().FirstOrDefault(e => e is Picker p && (p.Title ?? "").Contains(field)) as VisualElement
                ?? picking ?? Shown().FirstOrDefault(e => e is Picker p && p.Items.Contains(value)) as VisualElement;
            if (target == null) return "?? 找不到选择框: " + field;
            if (target is Picker picker)
            {
                var index = picker.Items.IndexOf(value);
                if (index < 0) return "?? 没有选项: " + value;
                picker.SelectedIndex = index;
            }
            else if (target is DatePicker date)
                date.Date = DateTime.Parse(value);
            picking = null;
            target.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            return null;
        }

        string Swipe(string rest)
        {
            var i = rest.LastIndexOf(' ');
            if (i < 0) return "?? swipe TEXT ACTION";
            var line = Find(rest.Substring(0, i), out var error);
            if (line == null) return error;
            var swipe = line.Chain.OfType<SwipeView>().LastOrDefault();
            var item = swipe == null ? null : new[] { swipe.LeftItems, swipe.RightItems, swipe.TopItems, swipe.BottomItems }
                .SelectMany(x => x).OfType<SwipeItem>().FirstOrDefault(x => x.Text == rest.Substring(i + 1));
            if (item == null) return "?? 没有滑动操作: " + rest.Substring(i + 1);
            item.OnInvoked();
            return null;
        }

        string More()
        {
            var list = Shown().OfType<ItemsView>().FirstOrDefault(l => l.RemainingItemsThresholdReachedCommand != null);
            if (list == null) return "?? 没有可加载更多的列表";
            if (list.RemainingItemsThreshold >= 0) list.SendRemainingItemsThresholdReached();
            return null;
        }

        string Refresh()
        {
            var view = Shown().OfType<RefreshView>().FirstOrDefault();
            if (view == null) return "?? 没有可下拉刷新的列表";
            view.IsRefreshing = true;
            return null;
        }

        string Back()
        {
            if (dialogs.FirstOrDefault() is object dialog)
            {
                // The back key dismisses a dialog: an alert answers no, a sheet or prompt nothing.
                dialogs.Remove(dialog);
                (dialog as AlertArguments)?.SetResult(false);
                (dialog as ActionSheetArguments)?.SetResult(null);
                (dialog as PromptArguments)?.SetResult(null);
                return null;
            }
            if (picking != null) return Answer("取消");
            if (Popup != null) { PopupNavigation.Instance.PopAsync(); return null; }
            // When no page handles the back key the app only goes to the background here, pausing
            // and stopping its front activity without finishing it.
            if (MainPage != null && !MainPage.SendBackButtonPressed())
            {
                AndroidSystem.ToBackground();
                return "> [已回到桌面]";
            }
            return null;
        }

        string SwitchTab(string title)
        {
            if (!(MainPage is Shell shell)) return "?? 没有标签";
            var section = shell.CurrentItem.Items.FirstOrDefault(s => s.Title == title);
            if (section != null) { shell.CurrentItem.CurrentItem = section; return null; }
            var content = shell.CurrentItem.CurrentItem.Items.FirstOrDefault(c => c.Title == title);
            if (content == null) return "?? 没有标签: " + title;
            shell.CurrentItem.CurrentItem.CurrentItem = content;
            return null;
        }

        string Answer(string button)
        {
            var dialog = dialogs.FirstOrDefault();
            switch (dialog)
            {
                case AlertArguments a when button == a.Accept || button == a.Cancel:
                    dialogs.Remove(a);
                    a.SetResult(button == a.Accept);
                    return null;
                case ActionSheetArguments s when s.Buttons.Contains(button) || button == s.Cancel || button == s.Destruction:
                    dialogs.Remove(s);
                    s.SetResult(button);
                    return null;
                case PromptArguments p when button == p.Cancel:
                    dialogs.Remove(p);
                    p.SetResult(null);
                    return null;
            }
            if (dialog == null && picking != null && button == "取消")
            {
                var target = picking;
                picking = null;
                target.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
                return null;
            }
            return dialog == null ? "?? 没有对话框" : "?? 没有按钮: " + button;
        }

        string AnswerPrompt(string text)
        {
            if (!(dialogs.FirstOrDefault() is PromptArguments p)) return "?? 没有输入框对话框";
            dialogs.Remove(p);
            p.SetResult(text);
            return null;
        }

        /// <summary>Turns what the app writes to standard output into lines on the screen.</summary>
        class LineWriter : TextWriter
        {
            readonly Action<string> line;
            readonly StringBuilder current = new StringBuilder();
            public LineWriter(Action<string> line) { this.line = line; }
            public override Encoding Encoding => Encoding.UTF8;

            public override void Write(char value)
            {
                lock (current)
                {
                    // Only a newline ends a line; text written without one is held until the next
                    // newline, and a trailing carriage return is dropped.
                    if (value == '\n') { line(current.ToString().TrimEnd('\r')); current.Clear(); }
                    else current.Append(value);
                }
            }
        }
    }
}
