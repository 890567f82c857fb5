/*
 * Sends a refreshed push-notification token to the server and stores it locally. It loads the
 * saved settings. Only when a token was stored before and differs from the new one does it post
 * both tokens and the user id to the UpdatePushToken action under the saved URL. The settings are
 * rewritten only if the server reports success. Every exception is caught and logged, so callers
 * never see a failure.
 */
using Caltafen.Fingerprint;
using Caltafen.Fingerprint.Models;
using Caltafen.uReset.Mobile.Services;
using System;
using Xamarin.Forms;

namespace Caltafen.uReset.Fingerprint
{
    public class FingerprintPushTokenUpdater
    {
        public static void UpdatePushTokenOnServer(string newToken)
        {
            try
            {
                var settings = MobileApplicationServices<FingerprintSettings>.Instance.IsolatedStoragePersister.Load();
                var oldToken = settings?.DevicePushNotificationToken;

                // With no settings or no stored token, nothing is sent or saved.
                if (!string.IsNullOrEmpty(oldToken))
                {
                    Tracer.Instance.LogMessage("Token has refreshed, Old Token: " + oldToken + ", new token: " + newToken);

                    // Token has changed, need to post to server
                    if (!oldToken.Equals(newToken))
                    {
                        Tracer.Instance.LogMessage("Resolve the web api client");
                        var webApiClient = DependencyService.Get<IWebApiClient>();

                        Tracer.Instance.LogMessage("Update token on server. Old Token: " + oldToken + ", new Token: " + newToken);
                        var fingerprintUpdatePushTokenRequest = new FingerprintUpdatePushTokenRequest(oldToken, newToken, settings.UserId,string.Empty);
                        var updatePushTokenUri = new Uri(settings.Url + "/" + FingerprintEndpointConstants.V2.Actions.UpdatePushToken);

                        // .Result blocks the calling thread until the POST finishes. A faulted
                        // task surfaces as an AggregateException, which the catch below logs.
                        var fingerprintUpdatePushTokenResult = webApiClient
                            .PostAsync<FingerprintUpdatePushTokenRequest, FingerprintUpdatePushTokenResult>(updatePushTokenUri, fingerprintUpdatePushTokenRequest).Result;

                        if (fingerprintUpdatePushTokenResult.SuccessfullyUpdatedPushToken)
                        {
                            // The new settings keep the saved URL and user id and take the new
                            // token.
                            var newSettings = new FingerprintSettings(settings.Url, settings.UserId, newToken);
                            MobileApplicationServices<FingerprintSettings>.Instance.IsolatedStoragePersister.Save(newSettings);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.Instance.LogMessage("Exception occured when trying to update registered push notification token. Exception message: '" + ex.Message + "', Stack Trace: '" + ex.StackTrace + "'");
            }
        }
    }
}
