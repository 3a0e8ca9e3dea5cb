using System;

namespace MarketData.Utils
{
    /// <summary>
    /// The library's trace: each line goes to the console with its time, like the server's own logging.
    /// Lines above TraceLevel are left out.
    /// </summary>
    public class MarketDataTrace
    {
        public static LogLevel TraceLevel = LogLevel.DEBUG;

        public static void WriteLine(LogLevel logLevel, string message)
        {
            if (logLevel > TraceLevel) return;
            Console.WriteLine($"[{DateTime.Now:G}][{logLevel}] {message}");
        }

        public static void WriteLine(LogLevel logLevel, Exception exception)
        {
            WriteLine(logLevel, exception.ToString());
        }

        public static void WriteLine(string message)
        {
            WriteLine(LogLevel.DEBUG, message);
        }
    }
}

namespace MarketData
{
    /// <summary>
    /// The name the library's files call the trace by.
    /// </summary>
    public class MDTrace : Utils.MarketDataTrace
    {
    }
}
