/*
 * Computes a signature string for an HmacMessage.
 */
namespace Dalnonix.ZalnoRo.Client.Hmac
{
    public interface IHmacAlgorithm
    {
        string Compute(HmacMessage message);
    }
}
