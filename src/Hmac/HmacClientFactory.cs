/*
 * Creates signing clients. The app key goes to HmacClient, and the base64 secret is decoded on
 * each Create call and wrapped in an HMAC-SHA256 algorithm and declaration factory. A secret that
 * is not valid base64 raises ArgumentException when Create is called, not at construction.
 */
using System.Security.Cryptography;
using Dalnonix.ZalnoRo.Client.Core;

namespace Dalnonix.ZalnoRo.Client.Hmac
{
    public class HmacClientFactory: IHmacClientFactory
    {
        protected string appKey;
        protected string secretKey;

        public HmacClientFactory(string appKey, string secretKey)
        {
            this.appKey = appKey ?? throw new ArgumentNullException(nameof(appKey));
            this.secretKey = secretKey ?? throw new ArgumentNullException(nameof(secretKey));
        }

        public IRestClient Create(IRestClient inner)
        {
            var secret = GetSecretKeyAsBytes(secretKey);

            return new HmacClient(inner, new DefaultHmacDeclarationFactory(new Sha256HmacAlgorithm(secret)), appKey);
        }

        private static byte[] GetSecretKeyAsBytes(string key)
        {
            try
            {
                return Convert.FromBase64String(key);
            }
            catch (FormatException exception)
            {
                // Rethrows as ArgumentException and keeps the FormatException as the inner
                // exception.
                throw new ArgumentException("key contains a string of invalid format.", nameof(key), exception);
            }
        }
    }
}
