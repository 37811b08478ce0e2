/*
 * Client exception fixed to status 403, with a default message.
 */
namespace Dalnonix.ZalnoRo.Client.Core
{
    public class ForbiddenException: ClientException
    {
        public ForbiddenException(string message = "The request is forbidden.")
            : base(403, message)
        {
        }
    }
}
