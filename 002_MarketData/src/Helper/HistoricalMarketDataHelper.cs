using MarketData.DataAccess;
using MarketData.MarketDataModel;
using MarketData.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace MarketData.Helper
{
    /// <summary>
    /// Loads historical time series for symbols in batches of at most MaxThreads, queued on the
    /// thread pool. Each batch must finish before the next is queued. One instance holds one cursor
    /// and symbol list, so it should run one load at a time.
    /// </summary>
    public class HistoricalMarketDataHelper
    {
        static int MaxThreads = 25;
        private List<string> symbols;
        private int currentIndex = 0;

        public HistoricalMarketDataHelper()
        {
        }

        public bool LoadHistorical(string symbol)
        {
            var profiler = new Profiler();
            try
            {
                symbols = new List<string>();
                symbols.Add(symbol);
                currentIndex = 0;
                while (true)
                {
                    // This local hides the symbols field, so the loop works on one batch while
                    // GetQueueSymbols still reads the full list held in the field.
                    var symbols = GetQueueSymbols();
                    if (symbols == null || symbols.Count == 0)
                        break;

                    ManualResetEvent[] resetEvents = new ManualResetEvent[symbols.Count];
                    for (int i = 0; i < resetEvents.Length; i++)
                    {
                        resetEvents[i] = new ManualResetEvent(false);
                    }

                    for (int i = 0; i < symbols.Count; i++)
                    {
                        var threadHelper = new ThreadHelper(symbols[i], resetEvents[i]);
                        System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadPoolCallbackLoadHistorical), threadHelper);
                    }

                    MDTrace.WriteLine(LogLevel.DEBUG, "Load Historical, waiting for queued items to complete.");
                    WaitHandle[] waitHandles = resetEvents;
                    // WaitAll accepts at most 64 handles; batches are capped at MaxThreads (25
                    // here, 10 for insider loads), which stays below that limit.
                    WaitHandle.WaitAll(waitHandles);
                }

                return true;
            }
            finally
            {
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format("[LoadHistorical]End, total took {0}(ms)", profiler.End()));
            }
        }

        public bool LoadHistorical()
        {
            var profiler = new Profiler();
            try
            {
                // Replaces any previous list and resets the cursor so the whole symbol set is
                // walked from the start.
                symbols = PricingDA.GetSymbols();
                currentIndex = 0;
                while (true)
                {
                    var symbols = GetQueueSymbols();
                    if (symbols == null || symbols.Count == 0)
                        break;

                    ManualResetEvent[] resetEvents = new ManualResetEvent[symbols.Count];
                    for (int i = 0; i < resetEvents.Length; i++)
                    {
                        resetEvents[i] = new ManualResetEvent(false);
                    }

                    for (int i = 0; i < symbols.Count; i++)
                    {
                        var threadHelper = new ThreadHelper(symbols[i], resetEvents[i]);
                        System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadPoolCallbackLoadHistorical), threadHelper);
                    }

                    MDTrace.WriteLine(LogLevel.DEBUG, "Load Historical, waiting for queued items to complete.");
                    WaitHandle[] waitHandles = resetEvents;
                    WaitHandle.WaitAll(waitHandles);
                }

                return true;
            }
            finally
            {
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format("[LoadHistorical]End, total took {0}(ms)", profiler.End()));
            }
        }

        private List<string> GetQueueSymbols()
        {
            var syms = new List<string>();
            int i = currentIndex;
            // Takes at most MaxThreads symbols starting at currentIndex. With 60 symbols and
            // MaxThreads 25, successive calls return 25, 25, 10 and then an empty list, which ends
            // the caller's loop.
            for (; i < (currentIndex + MaxThreads) && i < symbols.Count; i++)
            {
                syms.Add(symbols[i]);
            }

            // Advancing the shared cursor here is what moves the caller to the next batch. Calls
            // are made only from the caller's single loop thread, never from worker callbacks.
            currentIndex = i;
            return syms;
        }

        public void ThreadPoolCallbackLoadHistorical(Object threadHelperContext)
        {
            var threadHelper = (ThreadHelper)threadHelperContext;
            try
            {
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format("Load Historical, Thread {0} started for {1}...", Thread.CurrentThread.ManagedThreadId, threadHelper.Symbol));
                LoadHistoricalEx(threadHelper.Symbol);
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format("Load Historical, Thread {0} ended for {1}", Thread.CurrentThread.ManagedThreadId, threadHelper.Symbol));
            }
            catch (Exception exception)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format("Load Historical, Thread {0} failed for {1}: {2}", Thread.CurrentThread.ManagedThreadId, threadHelper.Symbol, exception.ToString()));
            }
            finally
            {
                // Set sits in finally so the waiting loop is released even when the load throws;
                // otherwise WaitAll would block for the whole batch.
                threadHelper.ResetEvent.Set();
            }
        }

        /// <summary>
        /// Fetches every time series type for the symbol and inserts each non-empty collection. A
        /// null or empty result means nothing is written.
        /// </summary>
        public static void LoadHistoricalEx(string symbol)
        {
            MDTrace.WriteLine(LogLevel.DEBUG, "Loading time series data values for '" + symbol + "'");
            var result = MarketDataHelper.GetHistoricalValues(symbol);

            if (result == null || result.Count == 0)
            {
            }
            else
            {
                var identifiers = new List<TimeSeriesElement.ElementType>(result.Keys);

                for(int i=0; i< identifiers.Count; i++)
                {
                    var timeSeriesCollection = result[identifiers[i]];
                    if(timeSeriesCollection == null || timeSeriesCollection.Count == 0)
                        MDTrace.WriteLine(LogLevel.DEBUG, "Unable to retrieve time series values for '" + symbol + "'");
                    else
                        HistoricalDA.InsertTimeSeries(timeSeriesCollection);
                }
            }
        }
    }
}
