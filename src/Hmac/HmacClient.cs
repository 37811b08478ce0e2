/*
 * Decorates another IRestClient by adding an HMAC Authorization header to each outgoing request
 * and then passing the request on. Endpoint lookup and response handling go straight to the inner
 * client. The signed message covers the app key, the method, the request URI's original string, a
 * generated timestamp and nonce, and an MD5 hash of the body bytes.
 */
using System.Net.Http.Headers;
using Dalnonix.ZalnoRo.Client.Core;

namespace Dalnonix.ZalnoRo.Client.Hmac
{
    public class HmacClient: IRestClient
    {
        private readonly IHmacDeclarationFactory hmacDeclarationFactory;
        private readonly string appKey;
        private readonly IRestClient inner;

        public HmacClient(IRestClient inner, IHmacDeclarationFactory hmacDeclarationFactory, string appKey)
        {
            this.inner = inner;
            this.hmacDeclarationFactory = hmacDeclarationFactory;
            this.appKey = appKey;
        }

        public Uri GetEndPoint()
        {
            return inner.GetEndPoint();
        }

        public Task<T> HandleResponse<T>(HttpResponseMessage responseMessage)
        {
            return inner.HandleResponse<T>(responseMessage);
        }
        public Task HandleResponse(HttpResponseMessage responseMessage)
        {
            return inner.HandleResponse(responseMessage);
        }

        public async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request)
        {
            var hmacMessage = await GetHmacMessage(request);
            var hmacDeclaration = hmacDeclarationFactory.Create(hmacMessage);
            // The header reads "epi-hmac key:timestamp:nonce:signature". The signature must be
            // computed before sending because it depends on the body.
            request.Headers.Authorization = new AuthenticationHeaderValue("epi-hmac", hmacDeclaration.ToString());
            // Only this overload adds the Turnstile-Version header. The overload that takes a
            // cancellation token does not.
            request.Headers.Add("Turnstile-Version", "2.0");
            
            return await inner.SendAsync(request);
        }

        public async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var hmacMessage = await GetHmacMessage(request);
            var hmacDeclaration = hmacDeclarationFactory.Create(hmacMessage);
            request.Headers.Authorization = new AuthenticationHeaderValue("epi-hmac", hmacDeclaration.ToString());

            return await inner.SendAsync(request, cancellationToken);
        }

        private async Task<HmacMessage> GetHmacMessage(HttpRequestMessage request)
        {
            // Reads the body so its hash can be signed. A request with no content is hashed as
            // zero bytes.
            var content = request.Content == null ? new byte[0] : await request.Content.ReadAsByteArrayAsync();

            return new DefaultHmacMessageBuilder()
                .AddApplicationKey(appKey)
                .AddTarget(request.RequestUri.OriginalString)
                .AddMethod(request.Method.ToString())
                .AddBody(content)
                .ToMessage();
        }
    }
}
