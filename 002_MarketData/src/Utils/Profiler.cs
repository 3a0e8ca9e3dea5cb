/*
 * Measures elapsed milliseconds from the system tick count. totalTime times the whole run, from
 * construction or Reset until End. elapsedTime times one lap, from Start until Stop.
 */
namespace MarketData.Utils
{
    public class Profiler
    {
        // Environment.TickCount is the same millisecond count, and runs under Mono as well.
        private static uint GetTickCount() { return (uint)System.Environment.TickCount; }
        
        /// <summary>
        /// Holds the start tick after Start and the lap length after Stop, so Split only gives a
        /// lap time between Start and Stop.
        /// </summary>
        private uint elapsedTime;
        private uint totalTime;

        public Profiler()
        {
            totalTime = Profiler.GetTickCount();
            this.Start();
        }

        public void Reset()
        {
            totalTime = Profiler.GetTickCount();
            this.Start();
        }

        public void Start()
        {
            elapsedTime = Profiler.GetTickCount();
        }

        public uint Stop()
        {
            // Unsigned subtraction keeps the difference correct across a tick-count wraparound,
            // for intervals under about 49.7 days.
            return elapsedTime = Profiler.GetTickCount() - elapsedTime;
        }

        public uint End()
        {
            // Like Stop, this overwrites the stored start tick with the duration, so Reset must
            // run before End is used again.
            return totalTime = Profiler.GetTickCount() - totalTime;
        }

        public uint Split()
        {
            return Profiler.GetTickCount() - elapsedTime;
        }
    }
}
