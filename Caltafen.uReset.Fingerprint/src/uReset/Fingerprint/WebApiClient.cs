/*
 * Sends JSON requests to a web API and turns JSON responses into typed objects. PostAsync and
 * GetAsync each build a fresh HttpClient on the shared handler and send the request.
 * ThrowForErrorStatus turns any non-success answer into a WebException; otherwise the whole body
 * is read as text and deserialized. A transport failure raised as HttpRequestException is logged
 * and replaced by NoInternetConnectionException. Every other exception, including the WebException
 * for error statuses, is logged and rethrown unchanged.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Net.Http.Headers;
using System.Threading.Tasks;

using Newtonsoft.Json;
using Caltafen.uReset.Mobile.Services;

namespace Caltafen.uReset.Fingerprint
{
    public class WebApiClient
    {
        /// <summary>
        /// The caller supplies this handler and every request reuses it; nothing in this class
        /// disposes it.
        /// </summary>
        private readonly HttpClientHandler _httpClientHandler;

        public WebApiClient(HttpClientHandler httpClientHandler)
        {
            _httpClientHandler = httpClientHandler;
        }

        public async Task<TOut> PostAsync<TIn, TOut>(Uri uri, TIn entity)
        {
            try
            {
                // Passing false for disposeHandler keeps the shared handler usable after this
                // short-lived client is disposed at the end of the call.
                using (var httpClient = new HttpClient(_httpClientHandler, false))
                {
                    // The Accept header has to be added on each call, because each call builds a
                    // new client with empty default headers.
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                    // For some reason, object serialization doesn't work with HttpMethod + Content =
                    // Content header is not added, therefore a corresponding server exception raises.
                    // Therefore StringContent is used add to the request.
                    // Also, type of the content should be supplied, because default is: "tex/plain"
                    var postData = JsonConvert.SerializeObject(entity);
                    
                    var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, uri)
                    {
                        Content = new StringContent(postData, Encoding.UTF8, "application/json")
                    };

                    var httpResponse = await httpClient.SendAsync(httpRequestMessage);
                    // The status is checked before the body is read, so an error body is never
                    // deserialized into TOut.
                    ThrowForErrorStatus(httpResponse);

                    using (var stream = await httpResponse.Content.ReadAsStreamAsync())
                    {
                        var sr = new StreamReader(stream);
                        var serializedItem = await sr.ReadToEndAsync();
                        return JsonConvert.DeserializeObject<TOut>(serializedItem);
                    }
                }
            }
            catch (HttpRequestException exception)
            {
                Tracer.Instance.LogMessage(
                    $"Web Api client exception: {exception.GetType()}, most likely no internet: {exception.Message}," +
                    $"HrResult: {exception.HResult}");

                // The original exception is only logged; callers receive a
                // NoInternetConnectionException that does not carry it.
                throw new NoInternetConnectionException();
            }
            catch (Exception exception)
            {
                // The WebException from ThrowForErrorStatus lands here rather than in the block
                // above, as do JSON deserialization errors.
                Tracer.Instance.LogMessage(
                    $"Web Api client exception: {exception.GetType()}, {exception.Message}");
                throw; // Rethrows the exception with the original stack trace
            }
        }

        public async Task<T> GetAsync<T>(Uri uri)
        {
            try
            {
                // As in PostAsync, false keeps the shared handler alive after this client is
                // disposed.
                using (var httpClient = new HttpClient(_httpClientHandler, false))
                {
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                    var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);

                    var httpResponse = await httpClient.SendAsync(httpRequestMessage);
                    // The status is checked before deserializing, so an error response is never
                    // parsed as T.
                    ThrowForErrorStatus(httpResponse);

                    using (var stream = await httpResponse.Content.ReadAsStreamAsync())
                    {
                        var sr = new StreamReader(stream);
                        var serializedItem = await sr.ReadToEndAsync();
                        return JsonConvert.DeserializeObject<T>(serializedItem);
                    }
                }
            }
            catch (HttpRequestException exception)
            {
                Tracer.Instance.LogMessage(
                    $"Web Api client exception: {exception.GetType()}, most likely no internet: {exception.Message}," +
                    $"HrResult: {exception.HResult}");
                
                // The HttpRequestException itself is not passed on, only logged above.
                throw new NoInternetConnectionException();
            }
            catch (Exception exception)
            {
                Tracer.Instance.LogMessage(
                    $"Web Api client exception: {exception.GetType()}, {exception.Message}");

                // Unlike PostAsync, the GET path also logs one level of inner exception; deeper
                // levels are not logged.
                if (exception.InnerException != null)
                {
                    Tracer.Instance.LogMessage(
                        $"Web Api client exception: {exception.InnerException.GetType()}, {exception.InnerException.Message}");
                }                
                throw; // Rethrows the exception with the original stack trace
            } 
        }

        /// <summary>
        /// An error answer is a failure, not a result; callers catch it as a WebException.
        /// </summary>
        private static void ThrowForErrorStatus(HttpResponseMessage httpResponse)
        {
            // IsSuccessStatusCode is true only for codes 200 to 299. For example, a 404 answer
            // with reason "Not Found" produces the message "The server answered 404 (Not Found)".
            if (!httpResponse.IsSuccessStatusCode)
            {
                // The WebException uses ProtocolError, and it is not an HttpRequestException. The
                // callers' general catch block therefore rethrows it instead of reporting a
                // missing connection.
                throw new WebException($"The server answered {(int)httpResponse.StatusCode} ({httpResponse.ReasonPhrase})", WebExceptionStatus.ProtocolError);
            }
        }
    }
}
