/*
 * Builds a cache key from the endpoint's lower-cased absolute URI plus both keys, so one endpoint
 * used with different credentials gets separate cached clients.
 */
using System;

namespace Dalnonix.ZalnoRo.Client
{
    public class AuthenticatingHttpClientCacheKey : HttpClientCacheKey
    {
        public AuthenticatingHttpClientCacheKey(Uri endpoint, string applicationKey, string secretKey)
            : base(KeyFor(endpoint, applicationKey, secretKey))
        {
        }

        private static string KeyFor(Uri endpoint, string applicationKey, string secretKey)
        {
            var uri = endpoint.AbsoluteUri.ToLowerInvariant();
            return $"{uri}:{applicationKey}:{secretKey}";
        }
    }
}
