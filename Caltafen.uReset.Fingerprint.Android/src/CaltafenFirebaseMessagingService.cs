/*
 * Receives Firebase Cloud Messaging events and turns data messages that carry a title and a body
 * into a system notification that opens MainActivity. When the screen is off, HandleIntent wraps
 * the base processing in a screen wake lock. The base processing dispatches to OnMessageReceived,
 * which passes the fields to ShowNotificationDialog. On API 26 and later, ShowNotificationDialog
 * posts through the channel id that FingerprintNotificationChannel creates; on older versions it
 * configures sound and lights per notification. New tokens go to the server through
 * FingerprintPushTokenUpdater.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Gms.Extensions;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Util;
using AndroidX.Core.App;
using Firebase.Messaging;
using Caltafen.uReset.Mobile.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;

namespace Caltafen.uReset.Fingerprint.Android
{
    /// <summary>
    /// With Exported = false, other apps cannot start the service. The intent filter lets Firebase
    /// deliver messaging events to it.
    /// </summary>
    [Service(Exported = false), IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class CaltafenFirebaseMessagingService : FirebaseMessagingService
    {
        // Apart from exceptions, base.HandleIntent runs exactly once on each of the three paths:
        // screen on or unknown, wake lock held, or no wake lock.
        public override void HandleIntent(Intent p0)
        {
            Tracer.Instance.LogMessage("Handle Intent in FirebaseMessagingService");
            Log.Verbose("Caltafen", "Handle Intent in FirebaseMessagingService");

            var powerManager = (PowerManager)GetSystemService(PowerService);

            if(powerManager == null)
            {
                Log.Verbose("Caltafen", "PowerManager is null");
            }

            var interactive = powerManager?.IsInteractive;
            // A missing PowerManager makes interactive null, which is handled like a screen that
            // is on. The else branch therefore always has a non-null powerManager.
            if (!interactive.HasValue || interactive.Value)
            {
                Log.Verbose("Caltafen", "The screen is on, do not aquire a Wake Lock");
                base.HandleIntent(p0);
            }
            else
            {
                // Check that Wake Lock is supported in the current Android operating system
                var wakeLockSupported = powerManager?.IsWakeLockLevelSupported((int)(WakeLockFlags.ScreenBright | WakeLockFlags.OnAfterRelease));

                // The answer is only logged. The wake lock below is created whether or not this
                // level is supported.
                if(wakeLockSupported.Value == true)
                {
                    Log.Verbose("Caltafen", "The device supports the current Wake Lock Level");
                }

                // Full with AcquireCausesWakeup turns the screen on when the lock is acquired.
                // OnAfterRelease keeps the screen on briefly after release.
                var wakeLock = powerManager?.NewWakeLock(WakeLockFlags.Full | WakeLockFlags.AcquireCausesWakeup | WakeLockFlags.OnAfterRelease, "CaltafenFingerprint");

                if(wakeLock != null)
                {
                    Log.Verbose("Caltafen", "Wake Lock is created");
                    
                    wakeLock.Acquire();
                    Log.Verbose("Caltafen", "Wake Lock is acquired");

                    // The base processing runs synchronously while the lock is held, so the device
                    // stays awake until the message has been dispatched.
                    base.HandleIntent(p0);
                    Log.Verbose("Caltafen", "Continue to handle intent in base class");

                    wakeLock.Release();
                    Log.Verbose("Caltafen", "Wake Lock is released");
                }
                else
                {
                    Log.Verbose("Caltafen", "Wake Lock is null");
                    base.HandleIntent(p0);
                }
            }
        }

        // Deletes the current Firebase token. Any exception is logged with its stack trace and
        // swallowed rather than rethrown.
        static async Task ForceUpdateDeviceToken()
        {
            try
            {
                await FirebaseMessaging.Instance.DeleteToken().AsAsync();
            }
            catch (Exception ex)
            {
                Tracer.Instance.LogMessage($"Message: {ex.Message}, \r\n{ex.StackTrace}");
            }
        }

        public override void OnNewToken(string p0)
        {
            // Firebase calls this when a token is issued or rotated. The server update is started
            // before the base call.
            FingerprintPushTokenUpdater.UpdatePushTokenOnServer(p0);
            base.OnNewToken(p0);
        }

        /// <summary>
        /// Receives a message and shows a notification with title and message.
        /// Normal OnMessageReceived returns !just! a Notification, without sound, not wakes up the device and so on.
        /// </summary>
        /// <param name="message"></param>
        public override void OnMessageReceived(RemoteMessage message)
        {
            // Only the data payload is read. A message that lacks either key produces no
            // notification at all.
            Log.Verbose("Caltafen", "OnMessageReceived");

            var parameters = message.Data;

            if (parameters.ContainsKey("title") && parameters.ContainsKey("body"))
            {
                var titleString = parameters["title"];
                var messageString = parameters["body"];

                ShowNotificationDialog(titleString, messageString);
            }
        }

        public void ShowNotificationDialog(string title, string message)
        {
            Tracer.Instance.LogMessage($"Received message, Title: '{title}', Message: '{message}'");

            Intent intent = new Intent(this, typeof(MainActivity));
            // If MainActivity is already in the task, ClearTop removes the activities above it
            // instead of stacking another copy.
            intent.AddFlags(ActivityFlags.ClearTop);

            // With OneShot, the pending intent can be sent only once. With Immutable, the receiver
            // cannot alter the wrapped intent.
            var pendingIntent = PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.Immutable | PendingIntentFlags.OneShot);

            Notification createdNotification;

            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                Tracer.Instance.LogMessage($"Android version is Oreo or higher, creating notification builder for notification channel");
                createdNotification = CreateNotificationForApiLevel26AndLater(title, message, pendingIntent);
            }
            else
            {
                Tracer.Instance.LogMessage($"Android version is lower than Oreo, creating notification builder");
                createdNotification = CreateNotificationForPreApiLevel26(title, message, pendingIntent);
            }

            // The API 26+ builder returns null after logging an exception, and in that case
            // nothing is shown.
            if (createdNotification == null)
                return;

            var notificationManager = (NotificationManager)GetSystemService(NotificationService);
            // The notification id is fixed at 1, so a new message replaces one that is still
            // displayed instead of adding a second.
            notificationManager.Notify(1, createdNotification);
        }

        private Notification CreateNotificationForApiLevel26AndLater(string title, string message,
            PendingIntent pendingIntent)
        {
            try
            {

                // The channel id must match the one FingerprintNotificationChannel registers. On
                // API 26 and later, sound, lights and importance come from that channel, not from
                // this builder.
                var notificationBuilder = new Notification.Builder(this,
                        "PUSH_NOTIFICATION_CHANNEL").SetSmallIcon(Resource.Drawable
                        .notification_icon)
                    .SetLargeIcon(BitmapFactory.DecodeResource(Resources, Resource.Drawable.notification_icon))
                    .SetContentTitle(title)
                    .SetContentText(message)
                    .SetAutoCancel(true)
                    .SetContentIntent(pendingIntent)
                    //With the category tag, we separate a normal bell notification from a alert notification, because 
                    //we don't want an alert to be display when device is locked.
                    .SetCategory(Notification.CategoryEvent);

                return notificationBuilder.Build();
            }
            catch (Exception ex)
            {
                Tracer.Instance.LogMessage($"An exception occured with the message: {ex.Message}, \r\n Stack Trace: {ex.StackTrace} ");
                return null;
            }
        }

        private Notification CreateNotificationForPreApiLevel26(string title, string message,
            PendingIntent pendingIntent)
        {
            // Before API 26 there are no channels, so sound, light colour, visibility and priority
            // are set on each notification here.
            var defaultSoundUri = RingtoneManager.GetDefaultUri(RingtoneType.Notification);

            // This is the same chartreuse as the channel's light colour. SetLights below blinks it
            // 2000 ms on and 1500 ms off.
            var color = Xamarin.Forms.Color.Chartreuse.ToAndroid().ToArgb();

            var notificationBuilder = new NotificationCompat.Builder(this).SetSound(defaultSoundUri)
                .SetSmallIcon(Resource.Drawable.notification_icon)
                .SetLargeIcon(BitmapFactory.DecodeResource(Resources, Resource.Drawable.notification_icon))
                .SetContentTitle(title)
                .SetContentText(message)
                .SetAutoCancel(true)
                .SetContentIntent(pendingIntent)
                .SetVisibility(NotificationCompat.VisibilityPublic)
                //With the category tag, we separate a normal bell notification from a alert notification, because 
                //we don't want an alert to be display when device is locked.
                .SetCategory(Notification.CategoryEvent)
                .SetLights(color, 2000, 1500)
                .SetPriority(NotificationCompat.PriorityHigh);

            return notificationBuilder.Build();
        }
    }
}
