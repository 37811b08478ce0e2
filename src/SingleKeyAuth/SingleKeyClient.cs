/*
 * Wraps another REST client so that each outgoing request carries a single-key Authorization
 * header and a Turnstile-Version header before it is passed on. Endpoint lookup and response
 * handling go straight to the wrapped client unchanged.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Dalnonix.ZalnoRo.Client.Core;

namespace Dalnonix.ZalnoRo.Client.SingleKeyAuth
{
    public class SingleKeyClient : IRestClient
    {
        public readonly IRestClient inner;
        public readonly string singleKey;

        /// <summary>
        /// A null client or a null key throws ArgumentNullException, but an empty key passes this
        /// check.
        /// </summary>
        public SingleKeyClient(IRestClient inner, string singleKey)
        {
            this.inner = inner ?? throw new ArgumentNullException(nameof(inner));
            this.singleKey = singleKey ?? throw new ArgumentNullException(nameof(singleKey));
        }

        public Uri GetEndPoint()
        {
            return inner.GetEndPoint();
        }

        public Task<T> HandleResponse<T>(HttpResponseMessage response)
        {
            return inner.HandleResponse<T>(response);
        }

        public Task HandleResponse(HttpResponseMessage response)
        {
            return inner.HandleResponse(response);
        }

        /// <summary>
        /// Sets the headers on the caller's request object itself. Authorization uses the scheme
        /// epi-single with the key as its parameter, so the header reads "epi-single &lt;key&gt;".
        /// </summary>
        public async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request)
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("epi-single", singleKey);
            request.Headers.Add("Turnstile-Version", "2.0");
            return await inner.SendAsync(request).ConfigureAwait(false);
        }

        /// <summary>
        /// Follows the same header steps as the overload above and hands the cancellation token
        /// through to the wrapped client.
        /// </summary>
        public async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("epi-single", singleKey);
            request.Headers.Add("Turnstile-Version", "2.0");
            return await inner.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }
    }
}
