/*
 * Signs a message with the injected algorithm and returns a declaration that repeats the message's
 * key, timestamp and nonce alongside the signature.
 */
namespace Dalnonix.ZalnoRo.Client.Hmac
{
    public class DefaultHmacDeclarationFactory: IHmacDeclarationFactory
    {
        private readonly IHmacAlgorithm hmacAlgorithm;

        public DefaultHmacDeclarationFactory(IHmacAlgorithm hmacAlgorithm)
        {
            this.hmacAlgorithm = hmacAlgorithm ?? throw new ArgumentNullException(nameof(hmacAlgorithm));
        }

        public HmacDeclaration Create(HmacMessage message)
        {
            string signature = hmacAlgorithm.Compute(message);
            return new HmacDeclaration(message.ApplicationKey, message.Timestamp, message.Nonce, signature);
        }
    }
}
