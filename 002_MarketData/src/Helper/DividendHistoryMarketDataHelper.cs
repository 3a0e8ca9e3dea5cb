using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;

using MarketData.MarketDataModel;
using MarketData.Utils;
using MarketData.DataAccess;
using System.Net.Http;
using Newtonsoft.Json;

namespace MarketData.Helper
{
    /// <summary>
    /// Carries a symbol, an optional Modified time and the done event for one dividend-history work
    /// item.
    /// </summary>
    public class DividendHistoryThreadHelper : ThreadHelper
    {
        public DividendHistoryThreadHelper()
            : base()
        {
            // empty ctor
        } // DividendHistoryThreadHelper

        public DividendHistoryThreadHelper(string symbol, ManualResetEvent resetEvent)
            : this()
        {
            this.Symbol = symbol;
            this.ResetEvent = resetEvent;
        } // DividendHistoryThreadHelper

        public DividendHistoryThreadHelper(string symbol, DateTime modified, ManualResetEvent resetEvent)
            : this()
        {
            this.Symbol = symbol;
            this.Modified = modified;
            this.ResetEvent = resetEvent;
        } // DividendHistoryThreadHelper
    } // DividendHistoryThreadHelper

    /// <summary>
    /// Refreshes dividend histories in batches of up to MaxThreads pool work items, waiting for
    /// each batch to finish before taking the next.
    /// </summary>
    public class DividendHistoryMarketDataHelper
    {
        /// <summary>
        /// Batch size, e.g. 25 symbols run as batches of 10, 10 and 5.
        /// </summary>
        private static int MaxThreads = 10;						// simultaneous requests at the same time

        private List<string> symbols;							// list of symbols to update
        private int currentIndex = 0;
        private static Random generator = new Random();
        /// <summary>
        /// Counts successful symbols across all instances. It is incremented from pool threads with
        /// ++, which is not atomic.
        /// </summary>
        static int successHits = 0;
        /// <summary>
        /// Pause between queueing items in the full run, so a batch of 10 takes about 10 seconds
        /// just to queue.
        /// </summary>
        static int WAIT_TIME_MS = 1000;

 
        public DividendHistoryMarketDataHelper()
        {
            // empty ctor

        } // DividendHistoryMarketDataHelper  

        public static int NextRandom(int min, int max)
        {
            return generator.Next(min, max);
        }

        /// <summary>
        /// Refreshes one symbol without the pause between requests, since there is only one.
        /// </summary>
        public bool UpdateDividendHistory(string symbol)
        {
            Profiler profiler = new Profiler();

            try
            {
                symbols = new List<string>();
                symbols.Add(symbol);
                currentIndex = 0;

                // Process the queue in "queue" of "MaxThreads" items at a time, 
                // wait for all threads to complete, and then move to the next batch.
                while (true)
                {
                    List<string> activeList = GetQueueSymbols();
                    if (activeList == null || activeList.Count == 0)
                    {
                        // We have processed all symbols in the queue.
                        break;
                    }

                    // One manual reset event for each thread, so we can wait until all threads complete.
                    ManualResetEvent[] doneEvents = new ManualResetEvent[activeList.Count];
                    for (int i = 0; i < doneEvents.Length; ++i)
                    {
                        doneEvents[i] = new ManualResetEvent(false);
                    }

                    for (int i = 0; i < activeList.Count; ++i)
                    {
                        ThreadHelper m = new DividendHistoryThreadHelper(activeList[i], doneEvents[i]);
                        ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadPoolCallbackLoadDividendHistory), m);
                    }

                    // All threads queued up.  Wait until all events are set to finish the queue item.
                    MDTrace.WriteLine(LogLevel.DEBUG, "Load dividend history, waiting for queued items to complete.");
                    WaitHandle[] waitHandles = doneEvents;
                    WaitHandle.WaitAll(waitHandles);

                } //while(true)

                return true;
            }
            finally
            {
                MDTrace.WriteLine(LogLevel.DEBUG, $"[UpdateDividendHistory]End, total took {profiler.End()}(ms)");
            }

        } // UpdateDividendHistory

        /// <summary>
        /// Update the dividend history
        /// </summary>
        /// <returns></returns>
        public bool UpdateDividendHistory()
        {
            Profiler profiler = new Profiler();

            try
            {
                // Every priced symbol is refreshed, with no session skipping.
                symbols = PricingDA.GetSymbols();
                currentIndex = 0;

                // Process the queue in "queue" of "MaxThreads" items at a time, 
                // wait for all threads to complete, and then move to the next batch.
                while (true)
                {
                    List<string> activeList = GetQueueSymbols();
                    if(activeList == null || activeList.Count == 0)
                    {
                        // We have processed all symbols in the queue.
                        break;
                    }

                    // One manual reset event for each thread, so we can wait until all threads complete.
                    ManualResetEvent[] doneEvents = new ManualResetEvent[activeList.Count];
                    for(int i = 0; i < doneEvents.Length; ++i)
                    {
                        doneEvents[i] = new ManualResetEvent(false);
                    }

                    for(int i = 0; i < activeList.Count; ++i)
                    {
                        ThreadHelper m = new DividendHistoryThreadHelper(activeList[i], doneEvents[i]);
                        ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadPoolCallbackLoadDividendHistory), m);

                        // Slow the requests down
                        try { Thread.Sleep(WAIT_TIME_MS); } catch (Exception) { }
                    }

                    // All threads queued up.  Wait until all events are set to finish the queue item.
                    MDTrace.WriteLine(LogLevel.DEBUG, "Load dividend history, waiting for queued items to complete.");
                    WaitHandle[] waitHandles = doneEvents;
                    WaitHandle.WaitAll(waitHandles);

                } //while(true)

                return true;
            }
            finally
            {
                MDTrace.WriteLine(LogLevel.DEBUG, $"[UpdateDividendHistory]End, total took {profiler.End()}(ms)");
            }

        } // UpdateDividendHistory

        /// <summary>
        /// Returns the next slice of at most MaxThreads symbols. Once the end is passed it returns
        /// an empty list, which stops the loop.
        /// </summary>
        private List<string> GetQueueSymbols()
        {
            // Prepare the queue items
            List<string> activeList = new List<string>();
            for(int i = currentIndex; i < currentIndex + MaxThreads && i < symbols.Count; ++i)
            {
                activeList.Add(symbols[i]);
            }

            currentIndex = currentIndex + MaxThreads;
            return activeList;

        } // GetQueueSymbols

        /// <summary>
        /// ThreadPoolCallbackLoadDividendHistory
        /// </summary>
        public void ThreadPoolCallbackLoadDividendHistory(Object threadHelperContext)
        {
            DividendHistoryThreadHelper dividendHistortThreadHelper = (DividendHistoryThreadHelper)threadHelperContext;

            // The event is set in finally, so a failure in the update still releases WaitAll; the
            // exception is logged and does not reach the pool thread.
            try
            {
                MDTrace.WriteLine(LogLevel.DEBUG, $"Load dividend history, Thread {Thread.CurrentThread.ManagedThreadId} started for {dividendHistortThreadHelper.Symbol}...");

                if (UpdateDividendHistoryEx(dividendHistortThreadHelper.Symbol))
                    successHits++;

                MDTrace.WriteLine(LogLevel.DEBUG, $"Load dividend history, Thread {Thread.CurrentThread.ManagedThreadId} ended for {dividendHistortThreadHelper.Symbol}");
            }
            catch (Exception exception)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, $"Load dividend history, Thread {Thread.CurrentThread.ManagedThreadId} failed for {dividendHistortThreadHelper.Symbol}: {exception}");
            }
            finally
            {
                dividendHistortThreadHelper.ResetEvent.Set();
            }

        } // ThreadPoolCallbackLoadDividendHistory

        /// <summary>
        /// 
        /// </summary>
        /// <param name="symbol"></param>
        public static bool UpdateDividendHistoryEx(string symbol)
        {
            MDTrace.WriteLine(LogLevel.DEBUG, "Retrieving dividend history for " + symbol);
            DividendHistory dividendHistory = MarketDataHelper.GetDividendHistory(symbol);
            if (dividendHistory == null || dividendHistory.Count == 0)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, "Unable to retrieve dividend history for " + symbol);
                return false;
            }
            else
            {
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Got {0} dividend history records for {1}", dividendHistory.Count, symbol));
                MDTrace.WriteLine(LogLevel.DEBUG, "Adding...");

                if(DividendHistoryDA.InsertOrUpdate(dividendHistory))
                    MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Added {0} dividend history records for {1}", dividendHistory.Count, symbol));
                else
                    MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Failed to update dividend history for {0}", symbol));
            }

            return true;

        } // UpdateDividendHistoryEx
        
    } // DividendHistoryMarketDataHelper
}
