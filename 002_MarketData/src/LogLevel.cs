/*
 * Log levels passed to MDTrace.WriteLine; INFO, DEBUG and VERBOSE are distinct bits.
 */
namespace MarketData
{
    public enum LogLevel : uint
    {
        NONE = 0,
        INFO = 2,
        DEBUG = 4,
        VERBOSE = 8
    }
}
