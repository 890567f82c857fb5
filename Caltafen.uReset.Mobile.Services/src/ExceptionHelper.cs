using System.Net;

namespace Caltafen.uReset.Mobile.Services
{
    public static class ExceptionHelper
    {
        /// <summary>
        /// A message for the user when the server answered a request with an HTTP error.
        /// </summary>
        public static string GetErrorMessageForWebExceptionAsResponse(HttpWebResponse response, string url, string baseUrl)
        {
            return $"The server at {baseUrl} answered {(int)response.StatusCode} ({response.StatusDescription}) for the request to {url}";
        }
    }
}
