// Stands in for Xamarin.Forms.Platform.Android: Forms.Init, the Forms activities and the platform services, which run
// Xamarin.Forms on the phone's main thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.StandIn;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static partial class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static Context Context { get; private set; }

        /// <summary>
        /// Points Xamarin.Forms at this phone, with the app's assemblies (the activity's and all it
        /// references) as the ones scanned for [assembly: Dependency] and renderers.
        /// </summary>
        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            var assemblies = AppAssemblies(activity.GetType().Assembly);
            Device.PlatformServices = new PhonePlatformServices(Phone.Current, assemblies);
            Device.Info = new PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            ResetDependencyService();
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            InitRenderers();
            IsInitialized = true;
        }

        static partial void InitRenderers();

        private static Assembly[] AppAssemblies(Assembly app)
        {
            var found = new Dictionary<string, Assembly>();
            var pending = new Stack<Assembly>(new[] { app, typeof(Forms).Assembly });
            while (pending.Count > 0)
            {
                var assembly = pending.Pop();
                if (found.ContainsKey(assembly.FullName))
                {
                    continue;
                }

                found.Add(assembly.FullName, assembly);
                foreach (var reference in assembly.GetReferencedAssemblies())
                {
                    try
                    {
                        pending.Push(Assembly.Load(reference));
                    }
                    catch (FileNotFoundException)
                    {
                        // A reference the app never loads is not part of it on the phone either.
                    }
                }
            }

            return found.Values.ToArray();
        }

        /// <summary>
        /// One process runs one app: what an earlier app registered is forgotten.
        /// </summary>
        private static void ResetDependencyService()
        {
            var type = typeof(DependencyService);
            const BindingFlags Static = BindingFlags.NonPublic | BindingFlags.Static;
            type.GetField("s_initialized", Static).SetValue(null, false);
            ((System.Collections.IList)type.GetField("DependencyTypes", Static).GetValue(null)).Clear();
            ((System.Collections.IDictionary)type.GetField("DependencyImplementations", Static).GetValue(null)).Clear();
        }
    }

    internal sealed class PhonePlatformServices : IPlatformServices
    {
        private readonly Phone _phone;
        private readonly Assembly[] _assemblies;

        public PhonePlatformServices(Phone phone, Assembly[] assemblies)
        {
            _phone = phone;
            _assemblies = assemblies;
        }

        public bool IsInvokeRequired => !_phone.MainThread.IsCurrent;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light, where Android's platform reports Dark when the phone is in dark mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => _phone.MainThread.Post(action);

        public Ticker CreateTicker() => new PhoneTicker(_phone.MainThread);

        public Assembly[] GetAssemblies() => _assemblies;

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// Android's text sizes, in scaled pixels.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Medium: return 16;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        /// <summary>
        /// Every name gives Color.Default, where the library looks the name up among Android's
        /// colors.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await new HttpClient().GetAsync(uri, cancellationToken);
            return await response.Content.ReadAsStreamAsync();
        }

        /// <summary>
        /// This throws, where the library gives the app's isolated store for Forms' image cache.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("The phone keeps no Forms image cache");

        public void OpenUriAction(Uri uri) => _phone.Print("(opens " + uri + ")");

        public void StartTimer(TimeSpan interval, Func<bool> callback) => _phone.MainThread.StartTimer(interval, callback);

        public void QuitApplication() => _phone.Stop();

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            throw new NotSupportedException("The phone lays out no native views");
    }

    internal sealed class PhoneDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(Phone.ScreenWidthPixels, Phone.ScreenHeightPixels);

        public override Size ScaledScreenSize => new Size(Phone.ScreenWidthPixels / Phone.Density, Phone.ScreenHeightPixels / Phone.Density);

        public override double ScalingFactor => Phone.Density;
    }

    /// <summary>
    /// Animation frames, every 16 ms on the main thread while animations run.
    /// </summary>
    internal sealed class PhoneTicker : Ticker
    {
        private readonly MainThread _mainThread;
        private int _run;

        public PhoneTicker(MainThread mainThread)
        {
            _mainThread = mainThread;
        }

        protected override void EnableTimer()
        {
            var run = ++_run;
            _mainThread.StartTimer(TimeSpan.FromMilliseconds(16), () =>
            {
                if (run != _run)
                {
                    return false;
                }

                SendSignals(-1);
                return run == _run;
            });
        }

        protected override void DisableTimer() => _run++;
    }

    internal sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>
        /// An empty dictionary, where the library's provider fills it with the Device.Styles styles
        /// such as BodyStyle and TitleStyle, so a DynamicResource on those keys finds nothing here.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsApplicationActivity : global::Android.App.Activity
    {
        protected void LoadApplication(Xamarin.Forms.Application application) => LoadFormsApplication(application);
    }

    public class FormsAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        protected void LoadApplication(Xamarin.Forms.Application application) => LoadFormsApplication(application);
    }
}

namespace AndroidX.Fragment.App
{
    public class FragmentActivity : global::Android.App.Activity
    {
        public AndroidX.Lifecycle.Lifecycle Lifecycle => new AndroidX.Lifecycle.ActivityLifecycle(this);
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
    }
}
