// Stand-in for the phone and its Xamarin.Forms platform: one thread runs the app, this class plays
// the renderers' part for the top page (appearing, layout, alerts, taps) and prints it as text.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MobileApp;
using Octane.Xam.VideoPlayer;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

[assembly: Dependency(typeof(Phone.SystemResources))]
namespace Phone
{
    public class TextPhone : IPlatformServices
    {
        static readonly object alertSubscriber = new object();
        static readonly TimeSpan Quiet = TimeSpan.FromMilliseconds(150);
        static readonly TimeSpan Longest = TimeSpan.FromSeconds(10);
        readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        readonly StringBuilder output = new StringBuilder();
        readonly Thread thread;
        App app;
        Page shown;
        int running;

        public TextPhone()
        {
            thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new AppContext(this));
                foreach (var action in work.GetConsumingEnumerable())
                    Do(action);
            }) { IsBackground = true };
            thread.Start();
        }

        /// <summary>
        /// Starts a new App on a 360 x 640 screen, as the platform project does, and returns the screen.
        /// </summary>
        public string Start()
        {
            return OnAppThread(() =>
            {
                Device.PlatformServices = this;
                MessagingCenter.Unsubscribe<Page, AlertArguments>(alertSubscriber, Page.AlertSignalName);
                MessagingCenter.Subscribe<Page, AlertArguments>(alertSubscriber, Page.AlertSignalName, (page, alert) =>
                {
                    output.AppendLine($"Alert: {alert.Title} | {alert.Message} | {alert.Cancel}");
                    // On a device the alert stays up and its task completes only when a button is
                    // tapped; here it is only printed and answered false at once, which for a
                    // two-button alert is the cancel choice, so an awaiting page goes on in the
                    // same round.
                    alert.SetResult(false);
                });
                App.ScreenWidth = 360;
                App.ScreenHeight = 640;
                shown = null;
                app = new App();
                app.SendStart();
            });
        }

        /// <summary>
        /// Runs one command line and returns what it printed, the screen last.
        /// </summary>
        public string Run(string line)
        {
            return OnAppThread(() =>
            {
                var missing = Execute(line.Trim());
                if (missing != null)
                    output.AppendLine("No such item: " + missing);
            });
        }

        string OnAppThread(Action action)
        {
            string screen = null;
            using (var done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    Do(action);
                    var until = DateTime.UtcNow + Longest;
                    do
                    {
                        // The app's async void handlers still running wait for their work too.
                        while (work.TryTake(out var next, Quiet) || (running > 0 && DateTime.UtcNow < until))
                            if (next != null)
                                Do(next);
                        Show();
                    } while (work.Count > 0);
                    screen = Screen();
                    done.Set();
                });
                done.Wait();
            }
            return screen;
        }

        void Do(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                output.AppendLine("Error: " + e.Message);
            }
        }

        Page Top => app.MainPage is NavigationPage nav ? nav.CurrentPage : app.MainPage;

        /// <summary>
        /// What the renderers do for the top page: enable it, send appearing, lay it out.
        /// </summary>
        void Show()
        {
            var top = Top;
            Enable();
            if (top != shown)
            {
                shown?.SendDisappearing();
                shown = top;
                top.SendAppearing();
            }
            top.Layout(new Rectangle(0, 0, App.ScreenWidth, App.ScreenHeight));
            // Layout may replace content (LandingPage builds a new grid), so enable the new views too.
            Enable();
        }

        void Enable()
        {
            app.MainPage.IsPlatformEnabled = true;
            foreach (var element in ((IElementController)app.MainPage).Descendants().OfType<VisualElement>())
                element.IsPlatformEnabled = true;
        }

        string Screen()
        {
            var top = Top;
            output.AppendLine("== " + top.GetType().Name);
            Print(top, 0);
            foreach (var item in top.ToolbarItems)
                output.AppendLine("Toolbar: " + item.Text);
            var screen = output.ToString();
            output.Clear();
            return screen;
        }

        void Print(Element element, int depth)
        {
            var line = Describe(element);
            if (line != null)
            {
                if (element.Parent is Grid)
                    line += $" (row {Grid.GetRow(element)}, col {Grid.GetColumn(element)})";
                output.Append(' ', depth * 2).AppendLine(line);
            }
            if (element is ListView list)
            {
                foreach (var row in Rows(list))
                    output.Append(' ', depth * 2 + 2).AppendLine("Row: " + row);
                return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                Print(child, depth + 1);
        }

        static string Describe(Element element)
        {
            switch (element)
            {
                case Label label: return "Label: " + label.Text;
                case Button button: return "Button: " + button.Text;
                case Entry entry: return $"Entry {entry.StyleId}: " + (entry.IsPassword ? new string('*', (entry.Text ?? "").Length) : entry.Text);
                case Switch toggle: return $"Switch {toggle.StyleId}: " + (toggle.IsToggled ? "on" : "off");
                case Image image: return "Image: " + (image.Source as FileImageSource)?.File;
                case VideoPlayer video: return $"Video: {video.Source} {video.State}";
                default: return null;
            }
        }

        /// <summary>
        /// Each row built from the ItemTemplate with its item as BindingContext, as its labels' texts.
        /// </summary>
        static List<string> Rows(ListView list)
        {
            var rows = new List<string>();
            foreach (var item in list.ItemsSource ?? new object[0])
            {
                var cell = (Cell)list.ItemTemplate.CreateContent();
                cell.BindingContext = item;
                rows.Add(string.Join(" ", ((IElementController)cell).Descendants().OfType<Label>().Select(label => label.Text)));
            }
            return rows;
        }

        IEnumerable<T> OnScreen<T>() => ((IElementController)Top).Descendants().OfType<T>();

        /// <summary>
        /// Runs one command; returns null when done, else what it did not find.
        /// </summary>
        string Execute(string line)
        {
            var words = line.Split(new[] { ' ' }, 2);
            var rest = words.Length > 1 ? words[1] : "";
            switch (words[0])
            {
                case "type":
                    var typed = rest.Split(new[] { ' ' }, 2);
                    var entry = OnScreen<Entry>().FirstOrDefault(e => e.StyleId == typed[0]);
                    if (entry == null)
                        return typed[0];
                    entry.Text = typed.Length > 1 ? typed[1] : "";
                    return null;
                case "toggle":
                    var toggle = OnScreen<Switch>().FirstOrDefault(s => s.StyleId == rest);
                    if (toggle == null)
                        return rest;
                    toggle.IsToggled = !toggle.IsToggled;
                    return null;
                case "tap":
                    return Tap(rest) ? null : rest;
                case "back":
                    if (!(app.MainPage is NavigationPage nav) || nav.StackDepth < 2)
                        return line;
                    nav.PopAsync();
                    return null;
                case "size":
                    var size = rest.Split(' ');
                    App.ScreenWidth = double.Parse(size[0]);
                    App.ScreenHeight = double.Parse(size[1]);
                    return null;
                case "end":
                    var video = OnScreen<VideoPlayer>().FirstOrDefault();
                    video?.EndClip(TimeSpan.FromSeconds(double.Parse(rest)));
                    return video == null ? "video" : null;
                case "sleep":
                    app.SendSleep();
                    return null;
                case "resume":
                    app.SendResume();
                    return null;
                default:
                    return line;
            }
        }

        bool Tap(string text)
        {
            var button = OnScreen<Button>().FirstOrDefault(b => b.Text == text);
            if (button != null)
            {
                ((IButtonController)button).SendClicked();
                return true;
            }
            var item = Top.ToolbarItems.FirstOrDefault(t => t.Text == text);
            if (item != null)
            {
                ((IMenuItemController)item).Activate();
                return true;
            }
            foreach (var list in OnScreen<ListView>())
            {
                var index = Rows(list).IndexOf(text);
                if (index >= 0)
                {
                    ((IListViewController)list).NotifyRowTapped(index, null);
                    return true;
                }
            }
            return false;
        }

        // IPlatformServices: what the app and Xamarin.Forms ask of the platform.
        public bool IsInvokeRequired => Thread.CurrentThread != thread;
        public string RuntimePlatform => Device.Android;
        public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;
        public void BeginInvokeOnMainThread(Action action) => work.Add(action);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public void OpenUriAction(Uri uri) => output.AppendLine("Open: " + uri);
        /// <summary>
        /// Xamarin.Forms animations run on the ticker the platform supplies; this one supplies
        /// none, so starting any animation throws here instead of running.
        /// </summary>
        public Ticker CreateTicker() => throw new NotSupportedException();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        /// <summary>
        /// Every name gives Color.Default in this stub, where a real platform resolves system color
        /// names.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;
        /// <summary>
        /// Every native view measures 100 by 20 whatever its text or the constraints, where a real
        /// platform measures the native control, so layouts here show arrangement rather than true
        /// sizes.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));
        /// <summary>
        /// Fetching a stream and isolated storage both throw in this stub, where a real platform
        /// provides them.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        /// <summary>
        /// Quitting does nothing here, where a real platform closes the app.
        /// </summary>
        public void QuitApplication() { }

        /// <summary>
        /// A fixed size for each named size, ignoring the element type and useOldSizes, where a
        /// real platform reads its own font sizes.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                default: return 14;
            }
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => work.Add(() => { if (!callback()) timer.Dispose(); }), null, interval, interval);
        }

        /// <summary>
        /// Runs what the app posts on the app thread.
        /// </summary>
        class AppContext : SynchronizationContext
        {
            readonly TextPhone phone;

            public AppContext(TextPhone phone)
            {
                this.phone = phone;
            }

            public override void Post(SendOrPostCallback callback, object state) => phone.work.Add(() => callback(state));

            public override void Send(SendOrPostCallback callback, object state)
            {
                if (!phone.IsInvokeRequired)
                {
                    callback(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    Post(_ => { try { callback(state); } finally { done.Set(); } }, null);
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;

            public override void OperationStarted() => Interlocked.Increment(ref phone.running);

            public override void OperationCompleted() => Interlocked.Decrement(ref phone.running);
        }
    }

    /// <summary>
    /// The platform's system resources, which the Application constructor asks for: none here.
    /// </summary>
    public class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
