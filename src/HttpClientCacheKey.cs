/*
 * Keeps only the Base64 text of the SHA-256 hash of a string's UTF-8 bytes, and ToString returns
 * that hash; subclasses may replace the hashing by overriding GenerateHash.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Dalnonix.ZalnoRo.Client
{
    public class HttpClientCacheKey
    {
        private readonly string hash;

        public HttpClientCacheKey(string value)
        {
            this.hash = GenerateHash(value);
        }

        public override string ToString()
        {
            return hash;
        }

        protected virtual string GenerateHash(string value)
        {
            using var sha256 = SHA256.Create();
            var data = Encoding.UTF8.GetBytes(value);
            return Convert.ToBase64String(sha256.ComputeHash(data));
        }
    }
}
