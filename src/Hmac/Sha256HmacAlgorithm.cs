/*
 * Signs the message's UTF-8 bytes with HMAC-SHA256 under the secret given at construction and
 * returns the 32-byte result as base64. A new HMAC instance is created and disposed on each call.
 */
using System.Security.Cryptography;

namespace Dalnonix.ZalnoRo.Client.Hmac
{
    public class Sha256HmacAlgorithm : IHmacAlgorithm
    {
        private readonly byte[] secret;

        public Sha256HmacAlgorithm(byte[] secret)
        {
            this.secret = secret ?? throw new ArgumentNullException(nameof(secret));
        }

        public string Compute(HmacMessage message)
        {
            using (var hmac = new HMACSHA256(secret))
            {
                var result = hmac.ComputeHash(message.ToBytes());
                return Convert.ToBase64String(result);
            }
        }
    }
}
