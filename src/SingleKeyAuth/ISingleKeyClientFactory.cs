/*
 * Wraps an inner IRestClient in a client that uses a single key.
 */
using Dalnonix.ZalnoRo.Client.Core;

namespace Dalnonix.ZalnoRo.Client.SingleKeyAuth
{
    public interface ISingleKeyClientFactory
    {
        IRestClient Create(IRestClient inner);
    }
}
