/*
 * Transport contract. HmacClient implements it by signing each request and passing all other calls
 * to an inner instance.
 */
namespace Dalnonix.ZalnoRo.Client.Core
{
    public interface IRestClient
    {
        Uri GetEndPoint();
        Task<HttpResponseMessage> SendAsync(HttpRequestMessage request);
        Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken);
        Task<T> HandleResponse<T>(HttpResponseMessage response);
        Task HandleResponse(HttpResponseMessage response);
    }
}
