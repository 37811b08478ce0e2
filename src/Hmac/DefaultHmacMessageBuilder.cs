/*
 * Assembles the HmacMessage to be signed through a chain of Add calls, each rejecting null and
 * returning the same builder. ToMessage requires an application key and a method. It fills any
 * other unset part with a default: the current epoch-millisecond timestamp, a new nonce, an MD5
 * hash of the body (zero bytes when none was added) and an empty target. The members are virtual
 * so a subclass can replace a step, such as the hash.
 */
using System.Security.Cryptography;

namespace Dalnonix.ZalnoRo.Client.Hmac
{
    public class DefaultHmacMessageBuilder
    {
        protected string ApplicationKey { get; private set; }

        protected string Target { get; private set; }

        protected string Method { get; private set; }

        protected byte[] Body { get; private set; }

        /// <summary>
        /// Set by AddRequestHash. When present it is used as-is and the body is not hashed.
        /// </summary>
        protected byte[] requestHash { get; private set; }

        protected string Nonce { get; private set; }

        protected string Timestamp { get; private set; }

        public virtual DefaultHmacMessageBuilder AddApplicationKey(string appKey)
        {
            ApplicationKey = appKey ?? throw new ArgumentNullException(nameof(appKey));
            return this;
        }

        public virtual DefaultHmacMessageBuilder AddTarget(Uri requestUri)
        {
            var value = requestUri?.PathAndQuery ?? throw new ArgumentNullException(nameof(requestUri));

            Target = value;
            return this;
        }

        public virtual DefaultHmacMessageBuilder AddTarget(string target)
        {
            Target = target ?? throw new ArgumentNullException(nameof(target));
            return this;
        }

        public virtual DefaultHmacMessageBuilder AddMethod(string requestMethod)
        {
            Method = requestMethod ?? throw new ArgumentNullException(nameof(requestMethod));
            return this;
        }

        public virtual DefaultHmacMessageBuilder AddBody(byte[] requestBody)
        {
            Body = requestBody ?? throw new ArgumentNullException(nameof(requestBody));
            return this;
        }

        public virtual DefaultHmacMessageBuilder AddRequestHash(byte[] requestHash)
        {
            this.requestHash = requestHash ?? throw new ArgumentNullException(nameof(requestHash));
            return this;
        }

        public virtual DefaultHmacMessageBuilder AddNonce(string nonce)
        {
            Nonce = nonce ?? throw new ArgumentNullException(nameof(nonce));
            return this;
        }

        public virtual DefaultHmacMessageBuilder AddTimestamp(string timestamp)
        {
            Timestamp = timestamp ?? throw new ArgumentNullException(nameof(timestamp));
            return this;
        }

        public virtual HmacMessage ToMessage()
        {
            // Runs before any defaults are filled, so a missing key or method throws
            // InvalidOperationException.
            AssertMessageComponents();

            // The timestamp and nonce are generated anew on every call when not set, so two
            // ToMessage calls produce different messages.
            var timestamp = Timestamp ?? GenerateTimestamp();
            var nonce = Nonce ?? GenerateNonce();
            // A supplied request hash takes precedence over the body. Otherwise the body is
            // hashed, and a missing body counts as zero bytes.
            var requestHash = this.requestHash ?? Hash(Body ?? new byte[0]);
            var target = Target ?? string.Empty;
            // Upper-casing makes "post" and "POST" sign identically.
            var requestMethod = Method.ToUpperInvariant();

            return new HmacMessage(ApplicationKey, timestamp, nonce, target, requestMethod, requestHash);
        }

        private void AssertMessageComponents()
        {
            if (ApplicationKey == null)
            {
                throw new InvalidOperationException("An application key is required to build an HmacMessage.");
            }
            if (Method == null)
            {
                throw new InvalidOperationException("A request method is required to build an HmacMessage.");
            }
        }

        protected virtual byte[] Hash(byte[] content)
        {
            using (var hash = MD5.Create())
            {
                return hash.ComputeHash(content);
            }
        }

        private static string GenerateTimestamp()
        {
            // E.g. one second after the epoch gives "1000".
            return DateTime.UtcNow.AsMillisecondsFromUnixEpoch().ToString();
        }

        private static string GenerateNonce()
        {
            // The "N" format gives 32 hex digits with no hyphens.
            return Guid.NewGuid().ToString("N");
        }
    }
}
