/*
 * Supplies the Firebase Cloud Messaging registration token to the shared code through the Forms
 * dependency service. GetPushNotificationToken first calls IsPushNotificationEstablished. That
 * check needs a Firebase app for MainActivity.Instance, a non-null messaging instance and a
 * non-empty token. Only after it passes is the token fetched again and returned. Exceptions thrown
 * inside either token fetch are logged and become false or an empty string instead of propagating.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Gms.Extensions;
using Android.Util;
using Firebase;
using Firebase.Messaging;
using Caltafen.uReset.Mobile.Services;
using Caltafen.uReset.Mobile.Services.Interface;

[assembly: Xamarin.Forms.Dependency(typeof(Caltafen.uReset.Fingerprint.Android.AndroidPushNotificationProvider))]
namespace Caltafen.uReset.Fingerprint.Android
{
    public class AndroidPushNotificationProvider : IPushNotificationProvider
    {
        #region IPushNotificationProvider Implementation
        public async Task<string> GetPushNotificationToken()
        {
            var pushEnabled = await IsPushNotificationEstablished();

            if (pushEnabled)
            {
                try
                {
                    // GetToken returns a Java task: AsAsync makes it awaitable, and ToString
                    // yields the token text.
                    var token = (await FirebaseMessaging.Instance.GetToken().AsAsync()).ToString();

                    Tracer.Instance.LogMessage("Push notification is enabled.");
                    return token;
                }
                catch (Exception ex)
                {
                    Tracer.Instance.LogMessage($"Exception when trying to get token, exception message: {ex.Message}");
                    Log.Verbose("Caltafen", $"Exception when trying to get token, exception message: {ex.Message}");
                }
            }

            // Reached both when the check failed and after a failed fetch, so the caller gets an
            // empty string in either case.
            Tracer.Instance.LogMessage("Push notification is not enabled");
            return string.Empty;
        }

        public async Task<bool> IsPushNotificationEstablished()
        {
            // An empty list means Firebase was never initialised for this context. The method then
            // returns before touching FirebaseMessaging. This call sits outside the try, so its
            // exceptions are not caught here.
            var appList = FirebaseApp.GetApps(MainActivity.Instance);
            if (!appList.Any())
            {
                Log.Verbose("Caltafen", "No Firebase app could be found.");
                return false;
            }

            try
            {
                if (FirebaseMessaging.Instance == null)
                {
                    Log.Verbose("Caltafen",
                        "The FirebaseInstanceId instance is null.");
                    return false;
                }

                var token = (await FirebaseMessaging.Instance.GetToken().AsAsync()).ToString();
                // A null or empty token counts as not established, even though the fetch itself
                // succeeded.
                if (string.IsNullOrEmpty(token))
                {
                    Log.Verbose("Caltafen",
                        "No Firebase token was found.");
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                Tracer.Instance.LogMessage($"Exception when trying to get token, exception message: {ex.Message}");
                Log.Verbose("Caltafen", $"Exception when trying to get token, exception message: {ex.Message}");

                return false;
            }
        }
        #endregion
    }

}
