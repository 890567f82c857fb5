using System;
using System.Collections.Generic;

namespace Caltafen.uReset.Mobile.Services
{
    public static class UrlParser
    {
        /// <summary>
        /// The query of a link as a dictionary with unescaped values. Only the first '?' and the
        /// first '=' of each pair split, so values may hold "://" themselves; a link without a
        /// query gives an empty dictionary.
        /// </summary>
        public static Dictionary<string, string> GetQueryParameters(string url)
        {
            var parameters = new Dictionary<string, string>();
            var queryStart = url?.IndexOf('?') ?? -1;
            if (queryStart < 0)
            {
                return parameters;
            }

            foreach (var pair in url.Substring(queryStart + 1).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var separator = pair.IndexOf('=');
                var key = separator < 0 ? pair : pair.Substring(0, separator);
                var value = separator < 0 ? string.Empty : pair.Substring(separator + 1);
                parameters[Uri.UnescapeDataString(key)] = Uri.UnescapeDataString(value);
            }

            return parameters;
        }
    }
}
