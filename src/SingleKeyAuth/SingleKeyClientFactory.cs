/*
 * Wraps an inner IRestClient in a SingleKeyClient that carries the key given at construction. A
 * null key is rejected in the constructor, before any client is created.
 */
using Dalnonix.ZalnoRo.Client.Core;

namespace Dalnonix.ZalnoRo.Client.SingleKeyAuth
{
    public class SingleKeyClientFactory: ISingleKeyClientFactory
    {
        protected readonly string singleKey;
        public SingleKeyClientFactory(string singleKey)
        {
            this.singleKey = singleKey ?? throw new ArgumentNullException(nameof(singleKey));
        }

        public IRestClient Create(IRestClient inner)
        {
            return new SingleKeyClient(inner, singleKey);
        }
    }
}
