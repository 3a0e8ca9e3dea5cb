/*
 * Loads option chains for a list of symbols in parallel, with at most ten thread-pool work items
 * running at once. LoadOptionsChains hands the list to the base-class queue and loops. On each
 * pass it gives the next symbol to every free event slot, resetting that slot's event first, then
 * waits for any slot to be signaled. It stops once the queue is empty and no slot is busy. Each
 * work item runs ThreadPoolCallback, which fetches the chain through MarketDataHelper.GetOptions,
 * stores it through OptionsDA.AddOptions and signals its event when finished.
 */
using MarketData.DataAccess;
using MarketData.MarketDataModel;
using MarketData.Utils;
using System;
using System.Collections.Generic;
using System.Threading;

namespace MarketData.Helper
{

    public class OptionsChainsMarketDataHelper : MarketDataHelperBase<string>
    {
        /// <summary>
        /// Sets the number of event slots, and so the most symbols loaded at the same time.
        /// </summary>
        static int MaxThreads = 10;

        public OptionsChainsMarketDataHelper() : base()
        {
        }

        #region Public Methods
        public bool LoadOptionsChains(string symbol)
        {
            List<string> symbols = new List<string>();
            symbols.Add(symbol);
            return LoadOptionsChains(symbols);
        }

        public bool LoadOptionsChains(List<string> symbols)
        {
            Profiler tp = new Profiler();
            try
            {
                // The caller's list becomes the queue itself, and Index is rewound so dispatch
                // starts at the first symbol.
                Queue = symbols;
                Index = -1;

                ManualResetEvent[] resetEvents = new ManualResetEvent[MaxThreads];
                for (int i = 0; i < resetEvents.Length; i++)
                    resetEvents[i] = new ManualResetEvent(true);

                MDTrace.WriteLine($"Queuing options chains ...");

                while (true)
                {
                    ManualResetEvent[] availableEvents = GetAvailableEvents(resetEvents);
                    ManualResetEvent[] busyEvents = GetBusyEvents(resetEvents);
                    // check if we're all done, if we don't have queue item and all my events are finished busy
                    if (PeekQueueItem() == null && busyEvents.Length == 0)
                    {
                        MDTrace.WriteLine(LogLevel.DEBUG, $"Queue contains {0} items, busy events {busyEvents.Length}, all done.");
                        break;
                    }
                    for (int i = 0; i < availableEvents.Length; i++)
                    {
                        string symbol = GetQueueItem();

                        if (symbol != null)
                        {
                            // Reset marks the slot busy before the work is queued, so the next
                            // GetBusyEvents call counts it even if the worker has not started yet.
                            availableEvents[i].Reset();
                            ThreadHelper threadHelper = new ThreadHelper(symbol, availableEvents[i]);
                            ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadPoolCallback), threadHelper);
                        }
                        else
                        {
                            // don't bother monitoring if we have available threads, for now
                            busyEvents = GetBusyEvents(resetEvents);
                            // Once the queue is drained, the tracked set shrinks to the busy slots
                            // only; with none busy it becomes empty, the wait below is skipped and
                            // the next pass ends the loop.
                            if (busyEvents.Length != availableEvents.Length)
                            {
                                ManualResetEvent[] tempResetEvent = new ManualResetEvent[busyEvents.Length];
                                Array.Copy(busyEvents, tempResetEvent, busyEvents.Length);
                                resetEvents = tempResetEvent;
                            }
                            break;
                        }
                    }
                    MDTrace.WriteLine(LogLevel.DEBUG, "Waiting for free slots...");
                    // WaitAny blocks until at least one tracked slot is signaled; the length check
                    // avoids calling it with an empty set.
                    if (resetEvents.Length != 0)
                    {
                        WaitHandle[] waitHandles = resetEvents;
                        WaitHandle.WaitAny(waitHandles);
                    }
                    // if no more queued items, resize our resets so we won't monitor unnecessary threads
                    if (PeekQueueItem() == null)
                        resetEvents = ResizeEvents(resetEvents);
                }


                MDTrace.WriteLine(LogLevel.DEBUG, "Options chains handler completed.");
                return true;
            }
            finally
            {
                // Runs even when dispatch throws, so the elapsed time from the Profiler is always
                // logged.
                MDTrace.WriteLine(LogLevel.DEBUG, $"[LoadOptionsChains]End, total took {tp.End()}(ms)");
            }
        }
        #endregion

        #region ThreadpPool methods
        /// <summary>
        /// Runs on a pool thread; Set is called last to free the slot, even when the load throws.
        /// </summary>
        public void ThreadPoolCallback(Object optionsChainsThreadHelperContext)
        {
            // The state object is the ThreadHelper built in LoadOptionsChains, which carries the
            // symbol and the event for that slot.
            ThreadHelper optionsChainsThreadHelper = (ThreadHelper)optionsChainsThreadHelperContext;
            MDTrace.WriteLine(LogLevel.DEBUG, $"Options Chains, Thread {Thread.CurrentThread.ManagedThreadId} started for {optionsChainsThreadHelper.Symbol}...");
            try
            {
                LoadOptionsChainsSymbolEx(optionsChainsThreadHelper.Symbol);
            }
            catch (Exception exception)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, $"Options Chains, Thread {Thread.CurrentThread.ManagedThreadId} failed for {optionsChainsThreadHelper.Symbol}: {exception}");
            }
            finally
            {
                MDTrace.WriteLine(LogLevel.DEBUG, $"Options Chains, Thread {Thread.CurrentThread.ManagedThreadId} ended for {optionsChainsThreadHelper.Symbol}");
                optionsChainsThreadHelper.ResetEvent.Set();
            }
        }
        #endregion

        #region helper functions
        /// <summary>
        /// Uppercases the symbol before fetching; a null symbol, or a chain that is null or empty,
        /// returns without saving anything. A failed save is only logged, and exceptions propagate
        /// to ThreadPoolCallback, which logs them.
        /// </summary>
        public static void LoadOptionsChainsSymbolEx(string symbol)
        {
            if (symbol == null)
                return;
            symbol = symbol.ToUpper();
            MDTrace.WriteLine(LogLevel.DEBUG, $"Load Options Chains for {symbol}");
            Options optionsChain = MarketDataHelper.GetOptions(symbol);

            if (optionsChain == null || optionsChain.Count == 0)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, $"Unable to retrieve option chain for {symbol}");
                return;
            }

            MDTrace.WriteLine(LogLevel.DEBUG, $"Options Chains, saving {optionsChain.Count} records for {symbol}");
            bool retStat = OptionsDA.AddOptions(optionsChain);
            if (retStat)
                MDTrace.WriteLine(LogLevel.DEBUG, $"Options Chains, Added {optionsChain.Count} for {symbol}");
            else
                MDTrace.WriteLine(LogLevel.DEBUG, $"Options Chains, Failed to add options chain for {symbol}");
        }
        #endregion
    }
}
