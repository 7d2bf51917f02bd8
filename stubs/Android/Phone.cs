// Stand-in for the phone itself: its main thread, activity start, the Forms platform's page and dialog handling, push, and the screen (DESIGN.md §3).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Firebase.Messaging;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DrateRix.Stubs
{
    public static partial class Phone
    {
        internal const double Density = 3;
        internal const int WidthPx = 1080, HeightPx = 1920;
        const string MessagingEvent = "com.google.firebase.MESSAGING_EVENT";

        static readonly BlockingCollection<(Action Action, bool Quiet)> Queue = new BlockingCollection<(Action, bool)>();
        static readonly HashSet<Page> Appeared = new HashSet<Page>();
        static readonly List<Dialog> Dialogs = new List<Dialog>();
        static readonly object Subscriber = new object();
        static Thread _main;
        static int _pending, _httpInFlight, _asyncVoid;
        static long _lastActivity;

        // The app's assembly: the one holding the launcher activity.
        internal static Assembly App { get; private set; }

        internal static bool OnMainThread => Thread.CurrentThread == _main;

        sealed class Dialog
        {
            internal string Line;
            internal string[] Buttons;
            internal Action<string> Answer;
        }

        // Boots the phone (once per process) and starts the app's launcher activity; returns the first screen.
        public static string Start()
        {
            if (_main == null)
                Boot();
            lock (Dialogs)
                Dialogs.Clear();
            // Handlers of the app before, left awaiting a dialog, no longer count.
            Interlocked.Exchange(ref _asyncVoid, 0);
            lock (PhoneState.Events)
                PhoneState.Events.Clear();
            var launcher = LoadReferences(null).SelectMany(a => a.GetTypes())
                .First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            App = launcher.Assembly;
            // The app's personal folder (SpecialFolder.Personal, MyDocuments) is the phone's home, as on Android.
            var dirs = Path.Combine(Environment.GetEnvironmentVariable("XDG_CONFIG_HOME") ?? Path.Combine(Home, ".config"), "user-dirs.dirs");
            if (!File.Exists(dirs))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(dirs));
                File.WriteAllText(dirs, "XDG_DOCUMENTS_DIR=\"$HOME/.\"\n");
            }
            StartActivity(new Intent(null, launcher));
            var token = Path.Combine(Home, ".fcm_token");
            if (!File.Exists(token))
            {
                var fcm = Guid.NewGuid().ToString("N") + ":" + Guid.NewGuid().ToString("N");
                File.WriteAllText(token, fcm);
                foreach (var service in Services())
                    Task.Run(() => service.OnNewToken(fcm)).Wait();
            }
            WaitIdle();
            return Invoke(Screen);
        }

        // Runs one command line on the main thread, waits until the app is idle and returns the screen.
        public static string Run(string command)
        {
            var words = command.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            var verb = words.FirstOrDefault() ?? "screen";
            var rest = words.Length > 1 ? words[1].Trim() : "";
            try
            {
                switch (verb)
                {
                    case "push":
                        var data = System.Text.RegularExpressions.Regex.Matches(rest, "(\\w+)=(\"([^\"]*)\"|\\S*)")
                            .ToDictionary(m => m.Groups[1].Value, m => m.Groups[3].Success ? m.Groups[3].Value : m.Groups[2].Value);
                        foreach (var service in Services())
                            Task.Run(() => service.OnMessageReceived(new RemoteMessage(data))).Wait();
                        break;
                    case "wait":
                        Thread.Sleep(TimeSpan.FromSeconds(double.Parse(rest, System.Globalization.CultureInfo.InvariantCulture)));
                        break;
                    case "restart":
                        // The app again from its launcher activity; the phone keeps its state (network, GPS, badge, home).
                        return Start();
                    case "quit":
                        return null;
                    default:
                        Invoke(() => Command(verb, rest));
                        break;
                }
            }
            catch (Exception ex)
            {
                Event($"{verb}: {ex.GetBaseException().Message}");
            }
            WaitIdle();
            return Invoke(Screen);
        }

        static string Home => Environment.GetEnvironmentVariable("HOME") ?? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

        internal static void Event(string line)
        {
            lock (PhoneState.Events)
                PhoneState.Events.Add(line);
            Touch();
        }

        static void Touch() => Interlocked.Exchange(ref _lastActivity, Stopwatch.GetTimestamp());

        #region Main thread

        static void Boot()
        {
            _main = new Thread(MainLoop) { IsBackground = true, Name = "main" };
            _main.Start();
            DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(listener =>
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(new Observer<KeyValuePair<string, object>>(e =>
                    {
                        if (e.Key.EndsWith(".Start"))
                        {
                            // With the network off no connection gets out of the phone.
                            if (!PhoneState.IsConnected)
                                throw new System.Net.Http.HttpRequestException("Network is unreachable");
                            Interlocked.Increment(ref _httpInFlight);
                        }
                        else if (e.Key.EndsWith(".Stop"))
                            Interlocked.Decrement(ref _httpInFlight);
                        Touch();
                    }), (name, a, b) => name.StartsWith("System.Net.Http.HttpRequestOut"));
            }));
            // Alerts and action sheets are not drawn as Forms on Android draws them: each is
            // queued in Dialogs, and its awaiting task gets a result only when Answer is called;
            // an alert gives true only for the accept button when its text differs from the cancel
            // button's.
            MessagingCenter.Subscribe<Page, AlertArguments>(Subscriber, "Xamarin.SendAlert", (page, a) => Show(new Dialog
            {
                Line = $"ALERT {a.Title}: {a.Message}",
                Buttons = new[] { a.Accept, a.Cancel }.Where(b => b != null).ToArray(),
                Answer = b => a.SetResult(b == a.Accept && b != a.Cancel),
            }));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(Subscriber, "Xamarin.ShowActionSheet", (page, a) => Show(new Dialog
            {
                Line = $"SHEET {a.Title}:",
                Buttons = a.Buttons.Concat(new[] { a.Destruction, a.Cancel }).Where(b => b != null).ToArray(),
                Answer = a.SetResult,
            }));
        }

        static void Show(Dialog dialog)
        {
            lock (Dialogs)
                Dialogs.Add(dialog);
            Touch();
        }

        static void MainLoop()
        {
            SynchronizationContext.SetSynchronizationContext(new MainContext());
            foreach (var (action, quiet) in Queue.GetConsumingEnumerable())
            {
                if (!quiet)
                    Touch();
                try
                {
                    action();
                    if (Queue.Count == 0)
                        Sync();
                }
                catch (Exception ex)
                {
                    // Unlike Android, where an uncaught exception on the main thread ends the
                    // process after this log line, the loop records an app error event and goes on
                    // to the next action.
                    Console.Error.WriteLine("E/AndroidRuntime: FATAL EXCEPTION: main\n" + ex);
                    Event($"app error: {ex.GetBaseException().GetType().Name}: {ex.GetBaseException().Message}");
                }
                finally
                {
                    Interlocked.Decrement(ref _pending);
                    if (!quiet)
                        Touch();
                }
            }
        }

        internal static void Post(Action action, bool quiet = false)
        {
            Interlocked.Increment(ref _pending);
            Queue.Add((action, quiet));
        }

        static T Invoke<T>(Func<T> func, bool quiet = false)
        {
            if (OnMainThread)
                return func();
            var tcs = new TaskCompletionSource<T>();
            Post(() =>
            {
                try { tcs.SetResult(func()); }
                catch (Exception ex) { tcs.SetException(ex); }
            }, quiet);
            return tcs.Task.GetAwaiter().GetResult();
        }

        static void Invoke(Action action, bool quiet = false) => Invoke(() => { action(); return 0; }, quiet);

        // Idle: nothing on the main thread, no request in flight and no async void method of the main thread
        // running (unless a dialog awaits the user) for half a second (at most a minute).
        static void WaitIdle()
        {
            var deadline = Stopwatch.GetTimestamp() + Stopwatch.Frequency * 60;
            while (Stopwatch.GetTimestamp() < deadline)
            {
                var sync = Task.Run(() => Invoke(Sync, true));
                sync.Wait(TimeSpan.FromSeconds(1));
                var quietFor = Stopwatch.GetTimestamp() - Interlocked.Read(ref _lastActivity);
                bool awaitsUser;
                lock (Dialogs)
                    awaitsUser = Dialogs.Count > 0;
                if (sync.IsCompleted && _pending == 0 && _httpInFlight == 0 && (_asyncVoid <= 0 || awaitsUser) && quietFor >= Stopwatch.Frequency / 2)
                    return;
                Thread.Sleep(50);
            }
        }

        sealed class MainContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Phone.Post(() => d(state));
            // An async void method (an event handler) started on the main thread, and its end.
            public override void OperationStarted() => Interlocked.Increment(ref _asyncVoid);
            public override void OperationCompleted() => Interlocked.Decrement(ref _asyncVoid);
        }

        sealed class Observer<T> : IObserver<T>
        {
            readonly Action<T> _next;

            internal Observer(Action<T> next) { _next = next; }

            public void OnNext(T value) => _next(value);
            public void OnError(Exception error) { }
            public void OnCompleted() { }
        }

        #endregion

        #region Activities and push

        // Loads the given assembly (or every one beside the phone) and all they reference; returns those built on the phone's API.
        internal static List<Assembly> LoadReferences(Assembly root)
        {
            bool OnPhone(Assembly a) => a.GetReferencedAssemblies().Any(r => r.Name == typeof(Phone).Assembly.GetName().Name);
            var roots = root != null ? new[] { root } : Directory.GetFiles(AppContext.BaseDirectory, "*.dll")
                .Select(f => { try { return Assembly.Load(AssemblyName.GetAssemblyName(f)); } catch { return null; } })
                .Where(a => a != null && OnPhone(a));
            var seen = new List<Assembly>();
            var todo = new Stack<Assembly>(roots);
            while (todo.Count > 0)
            {
                var a = todo.Pop();
                if (seen.Contains(a))
                    continue;
                seen.Add(a);
                foreach (var r in a.GetReferencedAssemblies())
                    try { todo.Push(Assembly.Load(r)); } catch { }
            }
            return seen.Where(OnPhone).ToList();
        }

        internal static void StartActivity(Intent intent)
        {
            // An intent without a component is not resolved to another app's activity as on
            // Android (a browser for a web address, say); it is only recorded as an event.
            if (intent.Component == null)
            {
                Event($"opens {intent.Data}");
                return;
            }
            Post(() =>
            {
                var activity = (Android.App.Activity)Activator.CreateInstance(intent.Component);
                activity.Intent = intent;
                activity.Create();
            });
        }

        // The app's services that take Firebase messages, one instance each time as Android makes them.
        static IEnumerable<FirebaseMessagingService> Services() => App.GetTypes()
            .Where(t => typeof(FirebaseMessagingService).IsAssignableFrom(t) && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(MessagingEvent)))
            .Select(t => (FirebaseMessagingService)Activator.CreateInstance(t));

        internal static void Load(Application application)
        {
            foreach (var page in Appeared.ToList())
                page.SendDisappearing();
            Appeared.Clear();
            application.SendStart();
        }

        #endregion
    }
}
