/*
 * Client exception fixed to status 500, with a default message.
 */
namespace Dalnonix.ZalnoRo.Client.Core
{
    public class ServiceErrorException: ClientException
    {
        public ServiceErrorException(string message = "An unexpected error has occurred.")
            : base(500, message)
        {
        }
    }
}
