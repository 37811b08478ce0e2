/*
 * Hands out one HttpClient per cache key, creating it through the wrapped factory the first time
 * and reusing it afterwards. The cache is a static dictionary, so every instance in the process
 * shares it.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Http;

namespace Dalnonix.ZalnoRo.Client
{
    public class CachingHttpClientFactory: IHttpClientFactory
    {
        private static readonly ConcurrentDictionary<string, HttpClient> clients;
        private readonly IHttpClientFactory innerFactory;
        private readonly Func<Uri, HttpClientCacheKey> createCacheKey;

        static CachingHttpClientFactory()
        {
            clients = new ConcurrentDictionary<string, HttpClient>();
        }

        public CachingHttpClientFactory(IHttpClientFactory innerFactory, Func<Uri, HttpClientCacheKey> createCacheKey)
        {
            this.innerFactory = innerFactory ?? throw new ArgumentNullException(nameof(innerFactory));
            this.createCacheKey = createCacheKey ?? throw new ArgumentNullException(nameof(createCacheKey));
        }
        public HttpClient Create(Uri endpoint, int timeoutInMilliseconds = 0)
        {
            var cacheKey = createCacheKey(endpoint);
            // The timeout is not part of the key, so the first Create for a key fixes that
            // client's timeout and later calls get the same client whatever timeout they pass;
            // under a race, GetOrAdd may run the factory more than once but stores only one
            // client.
            return clients.GetOrAdd(cacheKey.ToString(), (string key) =>
            {
                return innerFactory.Create(endpoint, timeoutInMilliseconds);
            });
        }
    }
}
