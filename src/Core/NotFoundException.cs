/*
 * Client exception fixed to status 404, with a default message.
 */
namespace Dalnonix.ZalnoRo.Client.Core
{
    public class NotFoundException : ClientException
    {
        public NotFoundException(string message = "The requested item could not be found.")
            : base(404, message)
        {
        }
    }
}
