/*
 * Turns an HmacMessage into a signed HmacDeclaration.
 */
namespace Dalnonix.ZalnoRo.Client.Hmac
{
    public interface IHmacDeclarationFactory
    {
        HmacDeclaration Create(HmacMessage message);
    }
}
