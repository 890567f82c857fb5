/*
 * Answers POST and GET calls in memory by matching the request URI against the V2 action names.
 * After a delay, each call picks a canned value, serializes it with Json.NET and deserializes it
 * into the type the caller asked for. A URI that matches no known action throws. Each call and
 * each successful return is traced.
 */
using Newtonsoft.Json;
using Caltafen.uReset.Mobile.Services;
using Caltafen.uReset.Entities;
using System;
using System.Threading.Tasks;

namespace Caltafen.uReset.Fingerprint
{
    public class FakeFingerprintWebApiClient : IWebApiClient
    {
        /// <summary>
        /// The checks run in order on a substring match, so the first action name found in the URI
        /// decides the reply. For example, a URI containing both completion names gets the
        /// enrollment status.
        /// </summary>
        public async Task<TOut> PostAsync<TIn, TOut>(Uri uri, TIn entity)
        {
            await Task.Delay(TimeSpan.FromSeconds(2));

            Tracer.Instance.LogMessage($"WebApiClient POST for url: {uri}");

            if (uri.ToString().Contains(FingerprintEndpointConstants.V2.Actions.CompleteEnrollment))
            {
                // The JSON round trip turns the enum status into TOut. TOut must be readable from
                // whatever the enum serializes to, or deserialization throws.
                var serializedString = JsonConvert.SerializeObject(FingerprintEnrollmentStatus.Enrolled);

                Tracer.Instance.LogMessage("WebApiClient POST return");

                return JsonConvert.DeserializeObject<TOut>(serializedString);
            }

            if (uri.ToString().Contains(FingerprintEndpointConstants.V2.Actions.CompleteAuthentication))
            {
                var serializedString = JsonConvert.SerializeObject(FingerprintAuthenticationStatus.Authenticated);

                Tracer.Instance.LogMessage("WebApiClient POST return");

                return JsonConvert.DeserializeObject<TOut>(serializedString);
            }
            
            throw new Exception("PostAsync Fake");
        }

        public async Task<T> GetAsync<T>(Uri uri)
        {
            await Task.Delay(TimeSpan.FromSeconds(1));

            Tracer.Instance.LogMessage($"WebApiClient GET for url: {uri}");

            if (uri.ToString().Contains(FingerprintEndpointConstants.V2.Actions.StartAuthentication))
            {
                // StartAuthentication gets an enrollment information result with status Ok and a
                // fixed string to sign.
                var data = new FingerprintEnrollmentInformationResult(FingerprintEnrollmentStatus.Ok,"ThisIsSomeDataToSign");
                var serializedString = JsonConvert.SerializeObject(data);

                Tracer.Instance.LogMessage("WebApiClient GET return");

                return JsonConvert.DeserializeObject<T>(serializedString);
            }

            if (uri.ToString().Contains(FingerprintEndpointConstants.V2.Actions.PingAuthentication))
            {
                // Both ping actions return the JSON string "OK", so T must deserialize from a JSON
                // string.
                var serializedString = JsonConvert.SerializeObject("OK");

                Tracer.Instance.LogMessage("WebApiClient GET return");

                return JsonConvert.DeserializeObject<T>(serializedString);
            }
            if (uri.ToString().Contains(FingerprintEndpointConstants.V2.Actions.PingEnrollment))
            {
                var serializedString = JsonConvert.SerializeObject("OK");

                Tracer.Instance.LogMessage("WebApiClient GET return");

                return JsonConvert.DeserializeObject<T>(serializedString);
            }

            throw new Exception("GetAsync Fake");
        }
    }
}
