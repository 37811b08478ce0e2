/*
 * Temperature choices, sent by name through the converter on AIArgs.
 */
namespace Dalnonix.ZalnoRo.Client.Core
{
    public enum Temperature
    {
        DEFAULT,
        MIN,
        MAX
    }
}
