/*
 * Wraps one HttpClient, built by the factory for a fixed endpoint and time-out, behind SendAsync
 * and HandleResponse. SendAsync only moves the request and turns transport failures into Core
 * exceptions. HandleResponse then judges the status code: a success returns at once, and each
 * failure becomes a typed exception. The generic HandleResponse parses the body as JSON only after
 * that check passes. So a caller sends first and then hands the response to one of the
 * HandleResponse overloads.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading;
using System.Threading.Tasks;
using Dalnonix.ZalnoRo.Client.Core;
using TimeoutException = Dalnonix.ZalnoRo.Client.Core.TimeoutException;

namespace Dalnonix.ZalnoRo.Client
{
    /// <summary>
    /// Base client that the auth wrappers decorate: sends through the factory's HttpClient and
    /// turns failures into the Core exceptions.
    /// </summary>
    public class RestClient : IRestClient
    {
        /// <summary>
        /// Created once in the constructor and reused for every request; this class never disposes
        /// it.
        /// </summary>
        private readonly HttpClient httpClient;
        private readonly Uri endpoint;

        public RestClient(IHttpClientFactory factory, Uri endpoint, int timeoutInMilliseconds)
        {
            // The null check runs before factory.Create, so the factory never receives a null
            // endpoint.
            this.endpoint = endpoint ?? throw new ArgumentNullException(nameof(endpoint));
            this.httpClient = factory.Create(endpoint, timeoutInMilliseconds);
        }

        public Uri GetEndPoint()
        {
            return endpoint;
        }

        public Task<HttpResponseMessage> SendAsync(HttpRequestMessage request)
        {
            // Without a caller token, only the HttpClient's own time-out can end a hung request.
            return SendAsync(request, CancellationToken.None);
        }

        /// <summary>
        /// An HttpClient time-out becomes the Core TimeoutException, the one error the retry
        /// policies retry; a cancellation by the caller's token stays as it is.
        /// </summary>
        public async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            try
            {
                return await httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
            }
            catch (TaskCanceledException) when (!cancellationToken.IsCancellationRequested)
            {
                throw new TimeoutException();
            }
            catch (HttpRequestException exception)
            {
                // A failed connection, such as a refused port, keeps the original exception as
                // InnerException and names the endpoint in the message. Any other exception type
                // passes through unchanged.
                throw new CommunicationException($"The service at {endpoint} could not be reached.", exception);
            }
        }

        public async Task<T> HandleResponse<T>(HttpResponseMessage response)
        {
            await HandleResponse(response).ConfigureAwait(false);
            // An explicit JsonMediaTypeFormatter is passed, so the body is always read as JSON.
            return await response.Content.ReadAsAsync<T>(new[] { new JsonMediaTypeFormatter() }).ConfigureAwait(false);
        }

        public async Task HandleResponse(HttpResponseMessage response)
        {
            if (response.IsSuccessStatusCode)
            {
                return;
            }
            // The body is read only for failures, and only the 400 and default cases use it.
            var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            switch (response.StatusCode)
            {
                case HttpStatusCode.BadRequest:
                    throw new ValidationException(body);
                case HttpStatusCode.Unauthorized:
                    throw new NotAuthorizedException();
                case HttpStatusCode.Forbidden:
                    throw new ForbiddenException();
                case HttpStatusCode.NotFound:
                    throw new NotFoundException();
                case HttpStatusCode.RequestTimeout:
                    // A server-side 408 maps to the same TimeoutException as a client-side
                    // time-out.
                    throw new TimeoutException();
                case HttpStatusCode.InternalServerError:
                    throw new ServiceErrorException();
                default:
                    // Any other failure keeps its numeric code and body; a 409 Conflict, for
                    // example, becomes ClientException(409, body).
                    throw new ClientException((int)response.StatusCode, body);
            }
        }
    }
}
