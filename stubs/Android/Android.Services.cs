// Stands in for Android's system services the Fingerprint head calls (notifications, power, ringtones, the OS build and
// cancellation signals) and for Xamarin.Android.Net and Xamarin.Essentials: the notification manager prints what it is
// asked to show, and the power manager follows the phone's screen.
using System;
using System.Collections.Generic;
using System.Net.Http;
using Android.Content;
using Android.StandIn;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        M = 23,
        O = 26,
        Tiramisu = 33
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Fixed at API 33 here, where Android reports the device's own level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }

    public class CancellationSignal : Java.Lang.Object
    {
        public event EventHandler CancelEvent;

        public bool IsCanceled { get; private set; }

        public void Cancel()
        {
            if (IsCanceled)
            {
                return;
            }

            IsCanceled = true;
            CancelEvent?.Invoke(this, EventArgs.Empty);
        }
    }

    [Flags]
    public enum WakeLockFlags
    {
        ScreenBright = 0xa,
        Full = 0x1a,
        AcquireCausesWakeup = 0x10000000,
        OnAfterRelease = 0x20000000
    }

    public class PowerManager : Java.Lang.Object
    {
        public bool IsInteractive => Phone.Current.IsScreenOn;

        /// <summary>
        /// Only these two levels count as supported in this stub, while Android also supports the
        /// partial wake lock level.
        /// </summary>
        public bool IsWakeLockLevelSupported(int level) => (level & 0xffff) == (int)WakeLockFlags.ScreenBright || (level & 0xffff) == (int)WakeLockFlags.Full;

        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock(levelAndFlags);

        public class WakeLock : Java.Lang.Object
        {
            private readonly WakeLockFlags _flags;

            internal WakeLock(WakeLockFlags flags)
            {
                _flags = flags;
            }

            public void Acquire()
            {
                if ((_flags & WakeLockFlags.AcquireCausesWakeup) != 0)
                {
                    Phone.Current.TurnScreenOn();
                }
            }

            /// <summary>
            /// Does nothing here, so OnAfterRelease has no effect, while on Android releasing lets
            /// the screen turn off again.
            /// </summary>
            public void Release()
            {
            }
        }
    }
}

namespace Android.Media
{
    public enum RingtoneType
    {
        Ringtone = 1,
        Notification = 2
    }

    public static class RingtoneManager
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type) =>
            Android.Net.Uri.Parse("content://settings/system/" + (type == RingtoneType.Notification ? "notification_sound" : "ringtone"));
    }
}

namespace Android.App
{
    using Android.Graphics;

    public enum NotificationImportance
    {
        Default = 3,
        High = 4
    }

    public enum NotificationVisibility
    {
        Private = 0,
        Public = 1
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000,
        Immutable = 0x4000000
    }

    public class Service : ContextWrapper
    {
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public int LightColor { get; set; }
        public NotificationVisibility LockscreenVisibility { get; set; }
        public bool ShouldShowLights { get; private set; }

        public void EnableLights(bool lights) => ShouldShowLights = lights;
    }

    public class PendingIntent : Java.Lang.Object
    {
        private PendingIntent(Intent intent)
        {
            Intent = intent;
        }

        internal Intent Intent { get; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(intent);
    }

    public class Notification : Java.Lang.Object
    {
        public const string CategoryEvent = "event";

        internal Notification(string channelId, string title, string text)
        {
            ChannelId = channelId;
            Title = title;
            Text = text;
        }

        internal string ChannelId { get; }
        internal string Title { get; }
        internal string Text { get; }

        public class Builder : Java.Lang.Object
        {
            private readonly string _channelId;
            private string _title;
            private string _text;

            public Builder(Context context, string channelId)
            {
                _channelId = channelId;
            }

            /// <summary>
            /// These setters drop their values, so a notification built without a small icon still
            /// shows here, while Android rejects it.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetLargeIcon(Bitmap icon) => this;
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetContentIntent(PendingIntent intent) => this;
            public Builder SetCategory(string category) => this;

            public Builder SetContentTitle(string title)
            {
                _title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                _text = text;
                return this;
            }

            public Notification Build() => new Notification(_channelId, _title, _text);
        }
    }

    /// <summary>
    /// Shows a notification on a channel the app created; on another it is dropped, as Android 8
    /// and later do.
    /// </summary>
    public class NotificationManager : Java.Lang.Object
    {
        private readonly Dictionary<string, NotificationChannel> _channels = new Dictionary<string, NotificationChannel>();

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            // A channel whose id is already known is ignored, while Android updates that channel's
            // name from the new one.
            if (!_channels.ContainsKey(channel.Id))
            {
                _channels.Add(channel.Id, channel);
            }
        }

        public void Notify(int id, Notification notification)
        {
            // A notification with no channel id is still shown here, though Android 8 and later,
            // the level this stub reports, drops it.
            Phone.Current.Print(notification.ChannelId != null && !_channels.ContainsKey(notification.ChannelId)
                ? $"(a notification on the unknown channel {notification.ChannelId} is dropped)"
                : $"(notification: {notification.Title} - {notification.Text})");
        }
    }
}

namespace AndroidX.Core.App
{
    using Android.App;
    using Android.Graphics;

    public static class NotificationCompat
    {
        public const int VisibilityPublic = 1;
        public const int PriorityHigh = 1;

        /// <summary>
        /// Before channels, a notification carries no channel id.
        /// </summary>
        public class Builder : Java.Lang.Object
        {
            private readonly Notification.Builder _builder;

            public Builder(Android.Content.Context context)
            {
                _builder = new Notification.Builder(context, null);
            }

            public Builder SetSound(Android.Net.Uri sound) => this;
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetLargeIcon(Bitmap icon) => this;
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetContentIntent(PendingIntent intent) => this;
            public Builder SetVisibility(int visibility) => this;
            public Builder SetCategory(string category) => this;
            public Builder SetLights(int argb, int onMs, int offMs) => this;
            public Builder SetPriority(int priority) => this;

            public Builder SetContentTitle(string title)
            {
                _builder.SetContentTitle(title);
                return this;
            }

            public Builder SetContentText(string text)
            {
                _builder.SetContentText(text);
                return this;
            }

            public Notification Build() => _builder.Build();
        }
    }
}

namespace Xamarin.Android.Net
{
    /// <summary>
    /// Android's HTTP stack; here the framework's own handler does the work.
    /// </summary>
    public class AndroidClientHandler : HttpClientHandler
    {
    }
}

namespace Xamarin.Essentials
{
    public static class Platform
    {
    }
}
