/*
 * Builds a new HttpClient for a base address on every call, with no caching and an optional
 * timeout. For loopback addresses its handler accepts any server certificate, while other hosts
 * keep default certificate validation. Subclasses can change which hosts get that handling by
 * overriding IsTrustedHost.
 */
using System;
using System.Net.Http;

namespace Dalnonix.ZalnoRo.Client
{
    /// <summary>
    /// Factory that override default http SSL security
    /// This does not affect "real" devl servers, 
    /// It will only apply to localhost/loopback QA servers
    /// </summary>
    public class HttpClientFactory : IHttpClientFactory
    {
        public HttpClient Create(Uri serviceBaseAddress, int timeoutInMilliseconds = 0)
        {
            if(serviceBaseAddress == null)
            {
                throw new ArgumentNullException(nameof(serviceBaseAddress));
            }

            var handler = this.CreateBaseHandler(serviceBaseAddress);

            var client = new HttpClient(handler)
            {
                BaseAddress = serviceBaseAddress
            };

            // Zero or a negative value keeps HttpClient's default of 100 seconds; for example,
            // 5000 gives a five-second timeout.
            if (timeoutInMilliseconds > 0)
            {
                client.Timeout = TimeSpan.FromMilliseconds(timeoutInMilliseconds);
            }
            return client;
        }

        private HttpClientHandler CreateBaseHandler(Uri serviceBaseAddress) 
        {
            var handler = new HttpClientHandler();
            if (IsTrustedHost(serviceBaseAddress))
            {
                // The callback returns true for every certificate and every error, so the TLS
                // handshake succeeds whatever certificate the server presents.
                handler.ServerCertificateCustomValidationCallback = (sender, certificate, chain, certificateErrors) =>
                {
                    return true;
                };
            }

            return handler;
        }

        protected virtual bool IsTrustedHost(Uri requestUri)
        {
            return requestUri.IsLoopback; 
        }
    }
}
