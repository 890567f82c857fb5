/*
 * Sends GET and POST requests through WebApiClient using a native Android client handler. Each
 * call creates its own handler and disposes it when the call ends. A proxy is set on the handler
 * only when the system default proxy maps the target to a different address.
 */
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Android.Content;
using Android.Gms.Common;
using AndroidOsBuild = Android.OS.Build;
using Firebase;
using Firebase.Messaging;
using Java.Lang;
using Platform = Xamarin.Essentials.Platform;
using Xamarin.Android.Net;

[assembly: Xamarin.Forms.Dependency(typeof(Caltafen.uReset.Fingerprint.Android.AndroidWebApiClient))]
namespace Caltafen.uReset.Fingerprint.Android
{
    public class AndroidWebApiClient : IWebApiClient
    {
        public AndroidWebApiClient()
        {
            // An idle time of zero makes ServicePointManager close idle connections at once. It is
            // a process-wide setting, applied again each time an instance is created.
            ServicePointManager.MaxServicePointIdleTime = 0;
        }

        public async Task<TOut> PostAsync<TIn, TOut>(System.Uri uri, TIn entity)
        {
            using var clientHandler = new AndroidClientHandler();
            if (UseProxy(uri, out var proxyUri))
            {
                clientHandler.Proxy = new WebProxy(proxyUri);
            }

            var client = new WebApiClient(clientHandler);
            return await client.PostAsync<TIn, TOut>(uri, entity);
        }

        public async Task<T> GetAsync<T>(System.Uri uri)
        {
            using var clientHandler = new AndroidClientHandler();
            if (UseProxy(uri, out var proxyUri))
            {
                clientHandler.Proxy = new WebProxy(proxyUri);
            }

            var client = new WebApiClient(clientHandler);
            return await client.GetAsync<T>(uri);
        }

        private static bool UseProxy(System.Uri uri, out System.Uri proxyAddress)
        {
            var defaultProxy = WebProxy.CreateDefaultProxy();
            var proxyUri = defaultProxy?.GetProxy(uri);
            // GetProxy returns the target itself when no proxy applies, so a result with the same
            // host and path means a direct connection. A null default proxy also yields false.
            if (proxyUri == null || (uri.Host == proxyUri.Host && uri.AbsolutePath == proxyUri.AbsolutePath))
            {
                proxyAddress = null;
                return false;
            }

            proxyAddress = proxyUri;
            return true;
        }
    }
}
