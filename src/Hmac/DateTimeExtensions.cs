/*
 * Converts a DateTime to rounded milliseconds since the Unix epoch. Subtract ignores Kind, so the
 * value should already be UTC.
 */
namespace Dalnonix.ZalnoRo.Client.Hmac
{
    public static class DateTimeExtensions
    {
        static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static ulong AsMillisecondsFromUnixEpoch(this DateTime dateTime)
        {
            return Convert.ToUInt64(dateTime.Subtract(UnixEpoch).TotalMilliseconds);
        }
    }
}
