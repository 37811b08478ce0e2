/*
 * Base exception for client failures, carrying an HTTP status code. The wrapping constructor sets
 * the code to 0, meaning no HTTP status applies.
 */
namespace Dalnonix.ZalnoRo.Client.Core
{
    public class ClientException: Exception
    {
        public ClientException(int statusCode)
        {
            StatusCode = statusCode;
        }

        public ClientException(int statusCode, string message)
            : base(message)
        {
            StatusCode = statusCode;
        }

        public ClientException(string message, Exception inner)
            : base(message, inner)
        {
            StatusCode = 0;
        }

        public int StatusCode { get; private set; }
    }
}
