/*
 * Fetches insider transactions for one or more symbols on thread-pool threads and saves them
 * through InsiderTransactionDA. Each public loader stores its symbol list and resets a shared
 * cursor. It then repeatedly takes the next batch of up to MaxThreads symbols from GetQueueSymbols
 * and queues one callback per symbol, each with its own ManualResetEvent. It blocks in
 * WaitHandle.WaitAll until every callback in that batch has signalled. The year-filtered loader
 * also drops symbols already in its UpdateManager's entries, and adds each symbol whose load
 * completes. The list and cursor are instance fields, so one instance should run only one load at
 * a time.
 */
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
    /// Work item for the year-filtered load. Besides the symbol and reset event kept by
    /// ThreadHelper, it carries the cutoff year that ThreadPoolCallbackYearGreaterEqual passes on
    /// to the loader.
    /// </summary>
    public class InsiderTransactionThreadHelper : ThreadHelper
    {
        public InsiderTransactionThreadHelper(string symbol, ManualResetEvent resetEvent) : base(symbol, resetEvent)
        {
        }
        public int YearGreaterEqual { get; set; }
    }
    public class InsiderTransactionMarketDataHelper
    {
        /// <summary>
        /// Batch size: at most this many symbols are queued before the caller waits. It also bounds
        /// how many events go to WaitHandle.WaitAll, which accepts no more than 64 handles.
        /// </summary>
        static int MaxThreads = 10;
        /// <summary>
        /// Pause in milliseconds after queueing each work item in the list loaders. With a full
        /// batch of 10, queueing alone takes about five seconds.
        /// </summary>
        static int WAIT_TIME_MS = 500;
        /// <summary>
        /// Symbols to load and the index of the next one GetQueueSymbols hands out. Each public
        /// loader replaces both before its loop starts.
        /// </summary>
        private List<string> symbols;
        private int currentIndex = 0;
        /// <summary>
        /// A single instance is shared by every work item of the year-filtered load. Prepare is
        /// called once per run, then each successful callback adds its symbol.
        /// </summary>
        private UpdateManager UpdateManager = new UpdateManager();
        public InsiderTransactionMarketDataHelper()
        {
        }
        /// <summary>
        /// Runs the batch loop over a one-element list: the first batch holds the symbol, and the
        /// second is empty and ends the loop. There is no pause after queueing here. True is
        /// returned once the wait ends, even if the callback only logged a failure.
        /// </summary>
        public bool LoadInsiderTransactions(string symbol)
        {
            var profiler = new Profiler();
            try
            {
                symbols = new List<string>();
                symbols.Add(symbol);
                currentIndex = 0;
                while (true)
                {
                    // This local batch hides the symbols field for the rest of the loop body,
                    // while GetQueueSymbols keeps reading the field.
                    var symbols = GetQueueSymbols();
                    if (symbols == null || symbols.Count == 0)
                        break;

                    // One unsignalled event per queued symbol, matched by index, so the WaitAll
                    // below returns only when every item of this batch has called Set.
                    ManualResetEvent[] resetEvents = new ManualResetEvent[symbols.Count];
                    for (int i = 0; i < resetEvents.Length; i++)
                    {
                        resetEvents[i] = new ManualResetEvent(false);
                    }

                    for (int i = 0; i < symbols.Count; i++)
                    {
                        var threadHelper = new ThreadHelper(symbols[i], resetEvents[i]);
                        System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadPoolCallback), threadHelper);
                    }

                    MDTrace.WriteLine(LogLevel.DEBUG, "Insider Transactions, waiting for queued items to complete.");
                    WaitHandle[] waitHandles = resetEvents;
                    // Blocks the calling thread, so the next batch is taken only after this one
                    // finishes and no more than MaxThreads loads from this loop run at once.
                    WaitHandle.WaitAll(waitHandles);
                }

                return true;
            }
            finally
            {
                // Runs on a normal return and on an exception, so the total time is logged either
                // way. An exception from the loop still reaches the caller.
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format("[LoadInsiderTransactions]End, total took {0}(ms)", profiler.End()));
            }
        }

        /// <summary>
        /// Keeps a reference to the caller's list, not a copy, so a change to that list during the
        /// load changes later batches. Example: 23 symbols give batches of 10, 10 and 3, then an
        /// empty batch ends the loop.
        /// </summary>
        public bool LoadInsiderTransactions(List<string> symbols)
        {

            var profiler = new Profiler();
            try
            {
                this.symbols = symbols;
                currentIndex = 0;

                while (true)
                {
                    var queueSymbols = GetQueueSymbols();
                    if (queueSymbols == null || queueSymbols.Count == 0)
                        break;

                    ManualResetEvent[] resetEvents = new ManualResetEvent[queueSymbols.Count];
                    for (int i = 0; i < resetEvents.Length; i++)
                    {
                        resetEvents[i] = new ManualResetEvent(false);
                    }

                    for (int i = 0; i < queueSymbols.Count; i++)
                    {
                        var threadHelper = new ThreadHelper(queueSymbols[i], resetEvents[i]);
                        System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadPoolCallback), threadHelper);
                        try
                        {
                            // Staggers the start of the work items by WAIT_TIME_MS. Any exception
                            // from the sleep is ignored so queueing goes on.
                            Thread.Sleep(WAIT_TIME_MS);
                        }
                        catch (Exception)
                        {
                        }
                    }

                    MDTrace.WriteLine(LogLevel.DEBUG, "Insider Transactions, waiting for queued items to complete.");
                    WaitHandle[] waitHandles = resetEvents;
                    WaitHandle.WaitAll(waitHandles);
                }

                return true;
            }
            finally
            {
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format("[LoadInsiderTransactions]End, total took {0}(ms)", profiler.End()));
            }
        }

        /// <summary>
        /// Reloads transactions from yearGreaterEqual onward for each symbol not yet in the
        /// UpdateManager's entries, replacing the stored rows for those years.
        /// </summary>
        public bool LoadInsiderTransactionsYearGreaterEqual(List<string> symbols, int yearGreaterEqual)
        {
            var profiler = new Profiler();
            try
            {
                this.symbols = symbols;
                currentIndex = 0;
                // Prepare is called before the symbol list is filtered against Entries. The file
                // name and the 7 go to UpdateManager unchanged.
                UpdateManager.Prepare("load_insider_transactions_year.txt", 7);
                // Enumerable.Except removes every symbol found in Entries and yields each
                // remaining symbol once, so duplicates in the input are dropped. The result is a
                // new list, and the caller's list is left as it was.
                this.symbols = new List<string>(this.symbols.Except(new List<string>(UpdateManager.Entries)));
                while (true)
                {
                    var queueSymbols = GetQueueSymbols();
                    if (queueSymbols == null || queueSymbols.Count == 0)
                        break;

                    ManualResetEvent[] resetEvents = new ManualResetEvent[queueSymbols.Count];
                    for (int i = 0; i < resetEvents.Length; i++)
                    {
                        resetEvents[i] = new ManualResetEvent(false);
                    }

                    for (int i = 0; i < queueSymbols.Count; i++)
                    {
                        var threadHelper = new InsiderTransactionThreadHelper(queueSymbols[i], resetEvents[i]);
                        // Every work item gets the same UpdateManager, so its Add is called from
                        // several pool threads at once.
                        threadHelper.UpdateManager = UpdateManager;
                        threadHelper.YearGreaterEqual = yearGreaterEqual;
                        System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadPoolCallbackYearGreaterEqual), threadHelper);
                        try
                        {
                            Thread.Sleep(WAIT_TIME_MS);
                        }
                        catch (Exception)
                        {
                        }
                    }

                    MDTrace.WriteLine(LogLevel.DEBUG, "Insider Transactions, waiting for queued items to complete.");
                    WaitHandle[] waitHandles = resetEvents;
                    WaitHandle.WaitAll(waitHandles);
                }

                return true;
            }
            finally
            {
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format("[LoadInsiderTransactions]End, total took {0}(ms)", profiler.End()));
            }
        }


        /// <summary>
        /// Returns the slice from currentIndex up to MaxThreads items or the list end, and moves
        /// currentIndex past it. Example: with 23 symbols and currentIndex 20, it returns items 20
        /// to 22 and sets the cursor to 23. The next call returns an empty list, which every loader
        /// treats as the end. Only the three loaders call it, from the calling thread.
        /// </summary>
        private List<string> GetQueueSymbols()
        {
            var syms = new List<string>();
            int i = currentIndex;
            for (; i < (currentIndex + MaxThreads) && i < symbols.Count; i++)
            {
                syms.Add(symbols[i]);
            }

            currentIndex = i;
            return syms;
        }

        /// <summary>
        /// Pool entry point for the plain loaders. Exceptions from the load are logged and not
        /// rethrown, so one failing symbol does not stop the rest of its batch.
        /// </summary>
        public void ThreadPoolCallback(Object threadHelperContext)
        {
            var threadHelper = (ThreadHelper)threadHelperContext;
            try
            {
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format("Insider Transactions Thread {0} started for {1}...", Thread.CurrentThread.ManagedThreadId, threadHelper.Symbol));
                LoadInsiderTransactionsSymbolEx(threadHelper.Symbol);
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format("Insider Transactions Thread {0} ended for {1}...", Thread.CurrentThread.ManagedThreadId, threadHelper.Symbol));
            }
            catch (Exception exception)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format("Insider Transactions Thread {0} failed for {1}: {2}", Thread.CurrentThread.ManagedThreadId, threadHelper.Symbol, exception.ToString()));
            }
            finally
            {
                // Set is in a finally block, so an exception in LoadInsiderTransactionsSymbolEx
                // still signals this event and the batch's WaitAll returns.
                threadHelper.ResetEvent.Set();
            }
        }
        /// <summary>
        /// Upper-cases the symbol, fetches its transactions through
        /// MarketDataHelper.GetInsiderTransactions with the fixed second argument 5, and inserts
        /// them. A null or empty result is only logged. Being static, it can be called directly
        /// without the batch loop.
        /// </summary>
        public static void LoadInsiderTransactionsSymbolEx(string symbol)
        {
            symbol = symbol.ToUpper();
            MDTrace.WriteLine(LogLevel.DEBUG, String.Format("Load insider transactions for {0}", symbol));
            var insiderTransactions = MarketDataHelper.GetInsiderTransactions(symbol, 5);
            if (insiderTransactions == null || insiderTransactions.Count == 0)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format("No insider transactions for {0}", symbol));
            }
            else
            {
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format("Insider Transactions, Saving {0} records for {1}", insiderTransactions.Count, symbol));
                InsiderTransactionDA.InsertInsiderTransactions(insiderTransactions);
                MDTrace.WriteLine(LogLevel.DEBUG, "Insider Transactions - Done.");
            }
        }

        /// <summary>
        /// Pool entry point for the year-filtered loader. The cast sits before the try, so the
        /// context must be the InsiderTransactionThreadHelper the loader queues.
        /// </summary>
        public void ThreadPoolCallbackYearGreaterEqual(Object threadHelperContext)
        {
            var threadHelper = (InsiderTransactionThreadHelper)threadHelperContext;
            try
            {
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format("Insider Transactions Thread {0} started for {1}...", Thread.CurrentThread.ManagedThreadId, threadHelper.Symbol));
                LoadInsiderTransactionsYearGreaterEqualEx(threadHelper.Symbol, threadHelper.YearGreaterEqual);
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format("Insider Transactions Thread {0} ended for {1}...", Thread.CurrentThread.ManagedThreadId, threadHelper.Symbol));
                // The symbol is recorded as finished only after its load returns. If the load throws,
                // nothing is recorded, but the reset event is still set so WaitAll for that batch
                // returns.
                threadHelper.UpdateManager.Add(threadHelper.Symbol);
            }
            catch (Exception exception)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format("Insider Transactions Thread {0} failed for {1}: {2}", Thread.CurrentThread.ManagedThreadId, threadHelper.Symbol, exception.ToString()));
            }
            finally
            {
                threadHelper.ResetEvent.Set();
            }
        }

        /// <summary>
        /// Same flow as LoadInsiderTransactionsSymbolEx, but it fetches only years at or after the
        /// cutoff and replaces the stored rows for those years.
        /// </summary>
        public static void LoadInsiderTransactionsYearGreaterEqualEx(string symbol, int yearGreaterEqual)
        {
            symbol = symbol.ToUpper();
            MDTrace.WriteLine(LogLevel.DEBUG, String.Format("Load insider transactions for {0} years>={1}", symbol, yearGreaterEqual));
            var insiderTransactions = MarketDataHelper.GetInsiderTransactionsYear(symbol, yearGreaterEqual);
            if (insiderTransactions == null || insiderTransactions.Count == 0)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format("No insider transactions for {0} years>={1}", symbol, yearGreaterEqual));
            }
            else
            {
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format("Insider Transactions, Saving {0} records for {1} years>={2}", insiderTransactions.Count, symbol, yearGreaterEqual));
                // The delete runs only when the fetch returned rows, and always before the insert.
                // An empty or null fetch therefore leaves the stored rows for those years in
                // place.
                InsiderTransactionDA.DeleteInsiderTransactionsYearsGreaterEqual(symbol, yearGreaterEqual);
                InsiderTransactionDA.InsertInsiderTransactions(insiderTransactions);
                MDTrace.WriteLine(LogLevel.DEBUG, "Insider Transactions - Done.");
            }
        }

    }
}
