// Stands in for the phone itself: it starts activities from intents, runs their lifecycle and the main thread, asks
// for permissions, opens the camera, and uses the console (or a test's lines) as its screen and touch.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using ZXing;
using ZXing.Mobile;

namespace Android.StandIn
{
    public sealed partial class Phone
    {
        public const int ScreenWidthPixels = 1080;
        public const int ScreenHeightPixels = 2340;
        public const float Density = 2.75f;

        private static readonly List<CameraResolution> CameraResolutions = new List<CameraResolution>
        {
            new CameraResolution { Width = 1920, Height = 1080 },
            new CameraResolution { Width = 1280, Height = 720 },
            new CameraResolution { Width = 640, Height = 480 }
        };

        private readonly List<Activity> _activities = new List<Activity>();
        private readonly HashSet<string> _grantedPermissions = new HashSet<string>();
        private Action<string> _lineWaiter;
        private Assembly _app;
        private bool _off;

        public Phone(TextWriter screen = null)
        {
            Screen = screen ?? Console.Out;
            Current = this;
            AndroidEnvironment.Reset();
            ApplicationContext = new Android.App.Application();
            MainThread = new MainThread(Crash, Refresh);
        }

        public static Phone Current { get; private set; }

        public TextWriter Screen { get; }

        public Context ApplicationContext { get; }

        public MainThread MainThread { get; }

        /// <summary>
        /// Permissions the user refuses when the app asks for them; any other is granted.
        /// </summary>
        public HashSet<string> RefusedPermissions { get; } = new HashSet<string>();

        public Activity Foreground => _activities.LastOrDefault();

        public bool IsOff => _off;

        /// <summary>
        /// Starts the app's launcher activity, or, with a link, the activity whose filter takes it.
        /// </summary>
        public void Launch(Assembly app, string link = null, Android.OS.Bundle extras = null)
        {
            _app = app;
            var intent = link == null ? new Intent(Intent.ActionMain) : new Intent(Intent.ActionView, Android.Net.Uri.Parse(link));
            CopyExtras(extras, intent);
            var type = link == null
                ? app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                : Resolve(intent) ?? throw new ArgumentException("No activity takes " + link);
            MainThread.Post(() => Start(type, intent));
        }

        /// <summary>
        /// Runs a piece of work on the main thread, as the app's own code would be run there.
        /// </summary>
        public void Post(Action work) => MainThread.Post(work);

        /// <summary>
        /// Hands a line to the phone as the user would type it.
        /// </summary>
        public void Input(string line) => MainThread.PostInput(() => Handle(line));

        /// <summary>
        /// True while the camera or a prompt waits for the next line.
        /// </summary>
        public bool IsAsking => _lineWaiter != null;

        public bool RunUntil(Func<bool> condition, TimeSpan timeout)
        {
            MainThread.RunUntil(() => _off || condition(), timeout);
            return condition();
        }

        /// <summary>
        /// Runs the phone on the console until the app is closed or `quit` is typed.
        /// </summary>
        public void Run()
        {
            Task.Run(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                {
                    Input(line);
                }

                Input("quit");
            });
            MainThread.RunUntil(() => _off, TimeSpan.FromDays(3650));
        }

        public void Stop() => _off = true;

        internal Permission CheckPermission(string permission) =>
            _grantedPermissions.Contains(permission) ? Permission.Granted : Permission.Denied;

        /// <summary>
        /// Asks the user, who grants unless told to refuse, and answers through the activity.
        /// </summary>
        internal void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            MainThread.Post(() =>
            {
                var results = permissions.Select(p =>
                {
                    var granted = !RefusedPermissions.Contains(p);
                    if (granted)
                    {
                        _grantedPermissions.Add(p);
                    }

                    Print($"(the app asks for {p}: {(granted ? "granted" : "refused")})");
                    return granted ? Permission.Granted : Permission.Denied;
                }).ToArray();
                activity.OnRequestPermissionsResult(requestCode, permissions, results);
            });
        }

        /// <summary>
        /// The camera: the next line is what it sees, a QR code holding that text; an empty line
        /// cancels.
        /// </summary>
        internal Task<Result> Scan(MobileBarcodeScanningOptions options)
        {
            var resolution = options?.CameraResolutionSelector?.Invoke(CameraResolutions.ToList()) ?? CameraResolutions[0];
            var source = new TaskCompletionSource<Result>();
            MainThread.Post(() =>
            {
                Print($"(the camera is open at {resolution.Width}x{resolution.Height}: type what it sees, an empty line cancels)");
                ReadLine(line => source.SetResult(string.IsNullOrEmpty(line) ? null : new Result(line, null, null, BarcodeFormat.QR_CODE)));
            });
            return source.Task;
        }

        /// <summary>
        /// The next line goes to the reader instead of being a command.
        /// </summary>
        internal void ReadLine(Action<string> reader) => _lineWaiter = reader;

        internal void Print(string text) => Screen.WriteLine(text);

        internal void Finished(Activity activity)
        {
            activity.PerformPause();
            _activities.Remove(activity);
            if (_activities.Count == 0)
            {
                Print("(the app is closed)");
                Stop();
            }
            else
            {
                Foreground.PerformResume();
            }
        }

        private void Start(Type type, Intent intent)
        {
            var top = Foreground;
            if (top != null && top.GetType() == type && type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode == LaunchMode.SingleTop)
            {
                top.PerformPause();
                top.PerformNewIntent(intent);
                top.PerformResume();
                return;
            }

            top?.PerformPause();
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            _activities.Add(activity);
            activity.PerformCreate();
            activity.PerformResume();
        }

        /// <summary>
        /// The activity whose intent filter takes the link, or null.
        /// </summary>
        private Type Resolve(Intent intent)
        {
            return (_app ?? Foreground?.GetType().Assembly)?.GetTypes().FirstOrDefault(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f =>
                f.Actions.Contains(intent.Action) &&
                string.Equals(f.DataScheme, intent.Data?.Scheme, StringComparison.OrdinalIgnoreCase) &&
                (f.DataHosts == null || f.DataHosts.Contains(intent.Data?.Host, StringComparer.OrdinalIgnoreCase))));
        }

        private static void CopyExtras(Android.OS.Bundle extras, Intent intent)
        {
            foreach (var key in extras?.KeySet() ?? new string[0])
            {
                intent.PutExtra(key, extras.GetString(key));
            }
        }

        private void Handle(string line)
        {
            if (_lineWaiter != null)
            {
                var reader = _lineWaiter;
                _lineWaiter = null;
                reader(line);
                return;
            }

            var command = line.Trim();
            var space = command.IndexOf(' ');
            var verb = space < 0 ? command : command.Substring(0, space);
            var argument = space < 0 ? string.Empty : command.Substring(space + 1).Trim();
            switch (verb)
            {
                case "":
                    return;
                case "tap":
                    Tap(argument);
                    break;
                case "type":
                    TypeText(argument);
                    break;
                case "back":
                    Back();
                    break;
                case "link":
                    var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(argument));
                    var type = Resolve(intent);
                    if (type == null)
                    {
                        Print("(no app takes " + argument + ")");
                    }
                    else
                    {
                        Start(type, intent);
                    }

                    break;
                case "sleep":
                    Foreground?.PerformPause();
                    IsScreenOn = false;
                    break;
                case "resume":
                    TurnScreenOn();
                    Foreground?.PerformResume();
                    break;
                case "push":
                    Push(argument);
                    break;
                case "newtoken":
                    Task.Run(() => NewPushToken());
                    break;
                case "show":
                    _shownText = null;
                    break;
                case "quit":
                    Stop();
                    break;
                default:
                    Print("(commands: tap X, type X=value, back, link <uri>, push <title>|<body>, newtoken, sleep, resume, show, quit)");
                    break;
            }
        }

        /// <summary>
        /// Work on the main thread threw: the app's handler may take it, else the app crashes.
        /// </summary>
        private void Crash(Exception exception)
        {
            if (AndroidEnvironment.Raise(exception))
            {
                return;
            }

            Print("(the app has crashed: " + exception.GetType() + ": " + exception.Message + ")");
            Stop();
            throw new InvalidOperationException("The app crashed", exception);
        }
    }
}
