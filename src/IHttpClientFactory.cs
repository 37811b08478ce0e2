/*
 * Creates an HttpClient for a base address. The timeout defaults to 0.
 */
namespace Dalnonix.ZalnoRo.Client
{
    public interface IHttpClientFactory
    {
        HttpClient Create(Uri serviceBaseAddress, int timeoutInMilliseconds = 0);
    }
}
