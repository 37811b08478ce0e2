/*
 * Holds the four parts of an HMAC authorization value and converts them to and from the
 * colon-joined form key:timestamp:nonce:signature.
 */
namespace Dalnonix.ZalnoRo.Client.Hmac
{
    public class HmacDeclaration
    {
        public HmacDeclaration(string appKey, string timestamp, string nonce, string signature)
        {
            ApplicationKey = appKey ?? throw new ArgumentNullException(nameof(appKey));
            Timestamp = timestamp ?? throw new ArgumentNullException(nameof(timestamp));
            Nonce = nonce ?? throw new ArgumentNullException(nameof(nonce));
            Signature = signature ?? throw new ArgumentNullException(nameof(signature));
        }

        public string ApplicationKey { get; private set; }

        public string Timestamp { get; private set; }

        public string Nonce { get; private set; }

        public string Signature { get; private set; }

        public override string ToString()
        {
            return $"{ApplicationKey}:{Timestamp}:{Nonce}:{Signature}";
        }

        /// <summary>
        /// Shared sentinel that Parse returns for input it cannot split into four parts.
        /// </summary>
        public static readonly HmacDeclaration None = new(string.Empty, string.Empty, string.Empty, string.Empty);

        public static HmacDeclaration Parse(string input)
        {
            HmacDeclaration result = None;
            // Input with other than exactly four pieces, e.g. "a:b:c" or "a:b:c:d:e", yields None.
            string[] pieces = input.Split(new string[] { ":" }, StringSplitOptions.None);
            if (pieces.Length == 4)
            {
                result = new HmacDeclaration(pieces[0], pieces[1], pieces[2], pieces[3]);
            }

            return result;
        }

        public bool IsWellFormed()
        {
            // The comparison with None is by reference, so a parsed "::::"-style value is a
            // separate object. It still fails the whitespace checks that follow.
            return this != None &&
                !string.IsNullOrWhiteSpace(ApplicationKey) &&
                !string.IsNullOrWhiteSpace(Timestamp) &&
                !string.IsNullOrWhiteSpace(Nonce) &&
                !string.IsNullOrWhiteSpace(Signature);
        }
    }
}
