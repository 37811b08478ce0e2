/*
 * Wraps an underlying exception as a client failure with status code 0.
 */
namespace Dalnonix.ZalnoRo.Client.Core
{
    public class CommunicationException: ClientException
    {
        public CommunicationException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
