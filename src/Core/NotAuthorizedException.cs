/*
 * Client exception fixed to status 401, with a default message.
 */
namespace Dalnonix.ZalnoRo.Client.Core
{
    public class NotAuthorizedException : ClientException
    {
        public NotAuthorizedException(string message = "This client is not authorized.")
            : base(401, message)
        {
        }
    }
}
