/*
 * Client exception fixed to status 408, with a default timeout message.
 */
namespace Dalnonix.ZalnoRo.Client.Core
{
    public class TimeoutException: ClientException
    {
        public TimeoutException(string message = "The server did not send a request in the time provided by the client.")
            : base(408, message)
        {
        }
    }
}
