/*
 * Builds https URIs from a host, a path and an optional query, then percent-encodes square
 * brackets in the result.
 */
using System;

namespace RevitPlugin.Validators
{
    class BuildUri
    {
        public static Uri GetUri(string host, string path, string query = null)
        {
            var builder = new UriBuilder();
            builder.Host = host;
            builder.Scheme = "https";
            builder.Path = path;
            // A null query leaves the query empty; an empty string is still assigned.
            if (query != null)
            {
                builder.Query = query;
            }

            return ApplyAdditionalUrlMapping(builder.Uri);
        }


        private static Uri ApplyAdditionalUrlMapping(Uri requestUri)
        {
            // Brackets are replaced across the whole URI text, e.g. a path "/f[1]" becomes
            // "/f%5B1%5D".
            return new Uri(requestUri.ToString().Replace("[", "%5B").Replace("]", "%5D"));
        }
    }
}
