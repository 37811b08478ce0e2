/*
 * Wraps an inner IRestClient in a client that signs requests.
 */
using Dalnonix.ZalnoRo.Client.Core;

namespace Dalnonix.ZalnoRo.Client.Hmac
{
    public interface IHmacClientFactory
    {
        IRestClient Create(IRestClient inner);
    }
}
