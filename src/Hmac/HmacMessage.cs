/*
 * Holds the request parts to be signed and gives the exact string and UTF-8 bytes that the HMAC is
 * computed over.
 */
namespace Dalnonix.ZalnoRo.Client.Hmac
{
    public class HmacMessage
    {
        private readonly string requestHashAsBase64;

        public HmacMessage(string appKey, string timestamp, string nonce, string requestTarget, string requestMethod, byte[] requestHash)
        {
            ApplicationKey = appKey ?? throw new ArgumentNullException(nameof(appKey));
            Timestamp = timestamp ?? throw new ArgumentNullException(nameof(timestamp));
            Nonce = nonce ?? throw new ArgumentNullException(nameof(nonce));
            RequestTarget = requestTarget ?? throw new ArgumentNullException(nameof(requestTarget));
            RequestMethod = requestMethod ?? throw new ArgumentNullException(nameof(requestMethod));
            RequestHash = requestHash ?? throw new ArgumentNullException(nameof(requestHash));

            // The base64 is computed once here. Changing the hash array's contents afterward does
            // not change ToString.
            requestHashAsBase64 = Convert.ToBase64String(RequestHash);
        }

        public string ApplicationKey { get; private set; }

        public string Nonce { get; private set; }

        public string Timestamp { get; private set; }

        public string RequestTarget { get; private set; }

        public string RequestMethod { get; private set; }

        public byte[] RequestHash { get; private set; }

        public override string ToString()
        {
            // Concatenates the parts with no separators in this order: key, method, target,
            // timestamp, nonce, hash. E.g. "k", "POST", "/a", "1000", "n" and the hash give
            // "kPOST/a1000n" followed by the base64.
            return $"{ApplicationKey}{RequestMethod}{RequestTarget}{Timestamp}{Nonce}{requestHashAsBase64}";
        }

        public byte[] ToBytes()
        {
            return System.Text.Encoding.UTF8.GetBytes(ToString());
        }

        /// <summary>
        /// RequestHash is not checked here; the constructor only guards it against null.
        /// </summary>
        public virtual bool IsWellFormed()
        {
            return !string.IsNullOrWhiteSpace(ApplicationKey) &&
                !string.IsNullOrWhiteSpace(Timestamp) &&
                !string.IsNullOrWhiteSpace(Nonce) &&
                !string.IsNullOrWhiteSpace(RequestTarget) &&
                !string.IsNullOrWhiteSpace(RequestMethod);
        }
    }
}
