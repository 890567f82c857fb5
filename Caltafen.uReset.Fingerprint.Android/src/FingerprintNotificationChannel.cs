/*
 * Registers the high-importance notification channel that the Firebase messaging service posts to,
 * with public lock-screen visibility and chartreuse lights. It does this only on Android 8.0 (API
 * 26) and later; on older versions the method does nothing. The class is a ContextWrapper so it
 * can reach the notification system service through the wrapped context.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;
using Context = Android.Content.Context;

namespace Caltafen.uReset.Fingerprint.Android
{
    public class FingerprintNotificationChannel : ContextWrapper
    {
        /// <summary>
        /// Lets the Xamarin.Android runtime wrap an existing Java object handle.
        /// </summary>
        protected FingerprintNotificationChannel(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public FingerprintNotificationChannel(Context context) : base(context) { }

        public void CreateNotificationChannel()
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                var channel = new NotificationChannel("PUSH_NOTIFICATION_CHANNEL", "Push Notification Channel", NotificationImportance.High);
                channel.EnableLights(true);
                channel.LightColor = Xamarin.Forms.Color.Chartreuse.ToAndroid().ToArgb();
                channel.LockscreenVisibility = NotificationVisibility.Public;

                var manager = (NotificationManager)GetSystemService(NotificationService);
                // Creating a channel whose id already exists does not reset settings the user has
                // changed, so repeated calls keep those changes.
                manager.CreateNotificationChannel(channel);
            }
        }
    }
}
