using System;
using System.Linq;
using System.Threading.Tasks;

namespace Caltafen.uReset.Fingerprint
{
    /// <summary>
    /// Simple interface to post a find a resource on the web.
    /// </summary>
    public interface IWebApiClient
    {
        /// <summary>
        /// Perform a POST action on the supplied URI, and return the output as the supplied resource type
        /// </summary>
        /// <typeparam name="TIn">The type of the objected being POSTed</typeparam>
        /// <typeparam name="TOut">The type of the object being returned</typeparam>
        /// <param name="uri">The URI to post to</param>
        /// <param name="entity">The TIn object to post</param>
        /// <returns>The object returned as TOut</returns>
        Task<TOut> PostAsync<TIn, TOut>(Uri uri, TIn entity);

        /// <summary>
        /// Perform a GET action on the supplied URI, and return the output as the supplied resource type
        /// </summary>
        /// <typeparam name="T">Type of the object being returned</typeparam>
        /// <param name="uri">The URI to get data from</param>
        /// <returns>The object returned as T</returns>
        Task<T> GetAsync<T>(Uri uri);
    }
}
