/*
 * Client exception fixed to status 400. The caller must supply the message.
 */
namespace Dalnonix.ZalnoRo.Client.Core
{
    public class ValidationException: ClientException
    {
        public ValidationException(string message)
            : base(400, message)
        {
        }
    }
}
