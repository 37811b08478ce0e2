using Dalnonix.ZalnoRo.Client.Hmac;
using Dalnonix.ZalnoRo.Client.SingleKeyAuth;

namespace Dalnonix.ZalnoRo.Client.Core
{
    /// <summary>
    /// Client settings; both auth factories are optional.
    /// </summary>
    public class ZalnoRoClientOptions
    {
        /// <summary>
        /// Passed to IHttpClientFactory.Create, whose default there is 0.
        /// </summary>
        public int TimeoutInMilliseconds { get; set; }

        public IHttpClientFactory? ClientFactory { get; set; }

        /// <summary>
        /// HmacClientFactory is preferred, but optional.
        /// </summary>
        public IHmacClientFactory? HmacClientFactory { get; set; }

        /// <summary>
        /// SingleKeyClientFactory may be used instead, but is being deprecated.
        /// </summary>
        public ISingleKeyClientFactory? SingleKeyClientFactory { get; set; }
    }
}
