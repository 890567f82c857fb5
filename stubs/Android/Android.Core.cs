// Stands in for Android (Mono.Android): the Java object root, contexts, intents, bundles, the runtime hooks and the
// attributes the activities carry, with the members the heads call.
using System;
using System.Collections.Generic;
using Android.StandIn;

namespace Java.Lang
{
    public class Object
    {
    }

    public class RuntimeException : System.Exception
    {
        public RuntimeException(string message, System.Exception cause) : base(message, cause)
        {
        }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer,
        TransferLocalRef
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Field)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers { get; set; }
    }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }

        public bool Handled { get; set; }
    }

    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        /// <summary>
        /// Offers an exception from the main thread to the app; true when a handler took it.
        /// </summary>
        internal static bool Raise(Exception exception)
        {
            var args = new RaiseThrowableEventArgs(exception);
            UnhandledExceptionRaiser?.Invoke(null, args);
            return args.Handled;
        }

        /// <summary>
        /// A new phone is a new process: no handler of an earlier one stays.
        /// </summary>
        internal static void Reset()
        {
            UnhandledExceptionRaiser = null;
        }
    }

    public static class ResourceIdManager
    {
        /// <summary>
        /// The ids are compiled into the app's Resource class, so there is nothing to update.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }

    public static class Extensions
    {
        /// <summary>
        /// A Java object of another type gives null in this stub, unlike Mono.Android, whose
        /// JavaCast throws InvalidCastException.
        /// </summary>
        public static T JavaCast<T>(this Java.Lang.Object instance) where T : class
        {
            return instance as T;
        }
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; internal set; }
    }

    /// <summary>
    /// Logcat: the phone keeps it out of the screen.
    /// </summary>
    public static class Log
    {
        public static int Verbose(string tag, string msg) => Write("V", tag, msg);

        public static int Debug(string tag, string msg) => Write("D", tag, msg);

        private static int Write(string level, string tag, string msg)
        {
            System.Diagnostics.Debug.WriteLine($"{level}/{tag}: {msg}");
            // This stub returns the message's character count, with 0 for a null message;
            // Android's Log returns the bytes written and throws on a null message.
            return msg?.Length ?? 0;
        }
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics { Density = Phone.Density };
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public enum ScreenOrientation
    {
        Portrait = 1
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string _text;

        private Uri(string text)
        {
            _text = text;
            var schemeEnd = text.IndexOf("://", StringComparison.Ordinal);
            // A string without "://" leaves Scheme and Host null in this stub, while Android's
            // Uri.parse takes the scheme up to the first colon, as in "tel:123".
            if (schemeEnd < 0)
            {
                return;
            }

            Scheme = text.Substring(0, schemeEnd);
            var hostStart = schemeEnd + 3;
            var hostEnd = text.IndexOfAny(new[] { '/', '?', '#' }, hostStart);
            Host = hostEnd < 0 ? text.Substring(hostStart) : text.Substring(hostStart, hostEnd - hostStart);
        }

        public string Scheme { get; }

        public string Host { get; }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => _text;
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public void PutString(string key, string value) => _values[key] = value;

        public string GetString(string key) => _values.TryGetValue(key, out var value) ? value : null;

        public ICollection<string> KeySet() => _values.Keys;
    }
}

namespace Android
{
    public sealed class Manifest
    {
        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA";
        }
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x4000000
    }

    public abstract class Context : Java.Lang.Object
    {
        public const string ClipboardService = "clipboard";
        public const string NotificationService = "notification";
        public const string PowerService = "power";

        public virtual Context ApplicationContext => Phone.Current.ApplicationContext;

        public virtual Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();

        public virtual Java.Lang.Object GetSystemService(string name) => Phone.Current.GetSystemService(name);
    }

    public class ContextWrapper : Context
    {
        protected ContextWrapper(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
        {
        }

        /// <summary>
        /// The base context is ignored in this stub; Android's ContextWrapper forwards its calls to
        /// it, whereas here every context goes to Phone.Current.
        /// </summary>
        public ContextWrapper(Context baseContext)
        {
        }

        protected ContextWrapper()
        {
        }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";

        private Android.OS.Bundle _extras;

        public Intent(string action, Android.Net.Uri uri = null)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public string Action { get; }

        public Android.Net.Uri Data { get; }

        public string DataString => Data?.ToString();

        /// <summary>
        /// Null until an extra is put, as on Android.
        /// </summary>
        public Android.OS.Bundle Extras => _extras;

        public ActivityFlags Flags { get; private set; }

        internal Type Component { get; }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            (_extras ?? (_extras = new Android.OS.Bundle())).PutString(name, value);
            return this;
        }
    }

    public class ClipData : Java.Lang.Object
    {
        private readonly Item _item;

        private ClipData(string label, string text)
        {
            Label = label;
            _item = new Item(text);
        }

        public string Label { get; }

        public static ClipData NewPlainText(string label, string text) => new ClipData(label, text);

        /// <summary>
        /// The index is ignored and the single item returned; Android throws for an index past the
        /// item count.
        /// </summary>
        public Item GetItemAt(int index) => _item;

        public class Item : Java.Lang.Object
        {
            public Item(string text)
            {
                Text = text;
            }

            public string Text { get; }
        }
    }

    public class ClipboardManager : Java.Lang.Object
    {
        public ClipData PrimaryClip { get; set; }
    }
}

namespace Android.App
{
    using Android.Content;
    using Android.Content.PM;
    using Android.OS;

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public string Name { get; set; }
        public bool NoHistory { get; set; }
        public bool Exported { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string DataScheme { get; set; }
        public string[] DataHosts { get; set; }
        public string[] Categories { get; set; }
    }

    public class Application : ContextWrapper
    {
        public static Context Context => Phone.Current.ApplicationContext;
    }

    public class Activity : ContextWrapper
    {
        public Intent Intent { get; set; }

        public bool IsFinishing { get; private set; }

        internal int ThemeId { get; private set; }

        internal bool IsResumed { get; private set; }

        /// <summary>
        /// The Xamarin.Forms application the activity loaded, if any.
        /// </summary>
        internal Xamarin.Forms.Application FormsApplication { get; private set; }

        private bool _formsApplicationStarted;

        public virtual void SetTheme(int resId)
        {
            // Only the id is recorded in this stub; Android applies the theme to the activity.
            ThemeId = resId;
        }

        public void Finish()
        {
            IsFinishing = true;
            Phone.Current.Finished(this);
        }

        public void FinishAndRemoveTask() => Finish();

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Permission[] grantResults)
        {
        }

        /// <summary>
        /// What the Forms activities' LoadApplication does: the app becomes the current one and
        /// this activity shows its MainPage.
        /// </summary>
        internal void LoadFormsApplication(Xamarin.Forms.Application application)
        {
            FormsApplication = application;
            Xamarin.Forms.Application.Current = application;
        }

        internal void PerformCreate() => OnCreate(null);

        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);

        /// <summary>
        /// Started and resumed: the loaded app gets its Start the first time and its Resume after
        /// a pause, as the Xamarin.Forms activities send them.
        /// </summary>
        internal void PerformResume()
        {
            if (IsResumed || IsFinishing)
            {
                return;
            }

            IsResumed = true;
            if (FormsApplication == null)
            {
                return;
            }

            if (_formsApplicationStarted)
            {
                FormsApplication.SendResume();
            }
            else
            {
                _formsApplicationStarted = true;
                FormsApplication.SendStart();
            }
        }

        internal void PerformPause()
        {
            if (!IsResumed)
            {
                return;
            }

            IsResumed = false;
            FormsApplication?.SendSleep();
        }
    }
}
