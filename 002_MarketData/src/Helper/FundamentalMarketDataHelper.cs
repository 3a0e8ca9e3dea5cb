using System;
using System.Collections.Generic;
using System.Threading;

using MarketData.Utils;
using MarketData.MarketDataModel;
using MarketData.DataAccess;
using System.Linq;

namespace MarketData.Helper
{
    /// <summary>
    /// Loads fundamentals with a sliding window of MaxThreads slots. It starts a new item as soon
    /// as a slot frees up and skips symbols already recorded in the session file.
    /// </summary>
    public class FundamentalMarketDataHelper : MarketDataHelperBase<string>
    {
        /// <summary>
        /// Number of slots, meaning the number of requests in flight at once.
        /// </summary>
        private static int MaxThreads = 5;

        private UpdateManager updateManager = new UpdateManager();

        public FundamentalMarketDataHelper()
        {
            // empty ctor

        } // FundamentalMarketDataHelper


        /// <summary>
        /// With a null symbol, all priced symbols are loaded; otherwise only the given one. Symbols
        /// already in the session are skipped either way.
        /// </summary>
        public bool LoadFundamentals(string symbol = null)
        {
            Profiler profiler = new Profiler();

            try
            {

                // Initialize the queue
                if (symbol == null)
                    Queue = PricingDA.GetSymbols();
                else
                {
                    Queue = new List<string>();
                    Queue.Add(symbol);
                }

                // Sessions manager
                updateManager.Prepare("fundamentals_session.txt", 5);

                // Apply session to the queue
                Queue = Queue.Except(new List<string>(updateManager.Entries)).ToList();

                // Starts the queue cursor before the first item; the base class advances it on
                // GetQueueItem.
                Index = -1;

                // Each element in the array indicates if the thread is busy or free
                ManualResetEvent[] events = new ManualResetEvent[MaxThreads];

                // Events start signalled, meaning free; Reset marks a slot busy and the callback's
                // Set frees it again.
                for (int i = 0; i < events.Length; ++i) events[i] = new ManualResetEvent(true);
                MDTrace.WriteLine($"Queuing fundamentals ...");

                // One timestamp for the whole run, so every item compares against the same
                // Modified time in LoadFundamentalEx.
                DateTime dt = DateTime.Now;

                // This loop terminates when there are no items left to dequeue ans all threads are free
                while (true)
                {
                    ManualResetEvent[] freeEvents = GetAvailableEvents(events);
                    ManualResetEvent[] busyEvents = GetBusyEvents(events);

                    // All requsts have been queued but some are still busy, let them finish
                    if (PeekQueueItem() == null && busyEvents.Length == 0)
                    {
                        MDTrace.WriteLine(LogLevel.DEBUG, $"Fundamentals queue contains {0} items, busy events {busyEvents.Length}, all done.");
                        break;
                    }

                    // Only dequeue free events, one item per event.
                    for (int i = 0; i < freeEvents.Length; ++i)
                    {
                        symbol = GetQueueItem();
                        if (symbol != null)
                        {
                            // Mark the slot busy before queueing the work item so it cannot be
                            // handed out twice.
                            freeEvents[i].Reset();
                            ThreadHelper m = new ThreadHelper(symbol, dt, freeEvents[i]);
                            m.UpdateManager = updateManager;
                            ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadPoolCallbackLoadFundamental), m);

                            // Requests go out to yahoo fast, so slow them down, 1000 should work.
                            try { Thread.Sleep(1000); } catch (Exception) { }
                        }
                        else // termination condition
                        {
                            // When the queue is empty, shrink events to the busy slots only. That
                            // way the WaitAny below wakes only for real work still running, and
                            // the loop can end.
                            busyEvents = GetBusyEvents(events);

                            // Only maintain this array if necessary, when a thread terminates, 
                            // reduce the size.  This will end the outterloop when all threads are 
                            // free.  The first check is just a space saver.
                            if (busyEvents.Length != freeEvents.Length)
                            {
                                ManualResetEvent[] temp = new ManualResetEvent[busyEvents.Length];
                                Array.Copy(busyEvents, temp, busyEvents.Length);
                                events = temp;
                            }

                            break;
                        }
                    } // for(i < freeEvents.Length)

                    MDTrace.WriteLine(LogLevel.DEBUG, "Fundamentals waiting for free slots...");

                    // Wait for any thread to finish
                    if (events.Length > 0)
                    {
                        WaitHandle[] wh = events;
                        // Blocks until any slot finishes. Free slots are already signalled, so
                        // this returns at once while free slots remain.
                        WaitHandle.WaitAny(wh);
                    }

                    // If the queue is exhausted, wait for all threads to finish and then drop out of the loop
                    if (PeekQueueItem() == null)
                        events = ResizeEvents(events);

                } // while true

                MDTrace.WriteLine(LogLevel.DEBUG, $"Fundamentals completed.");

                // Return the value since client may need it.
                return true;
            }
            finally
            {
                MDTrace.WriteLine(LogLevel.DEBUG, $"[LoadFundamentals]End, total took {profiler.End()}(ms)");
                // Disposes the session manager even on failure. Because the field is created once
                // per instance, a second Load on the same instance would call Prepare on a
                // disposed manager.
                updateManager.Dispose();
            }

        } // LoadFundamentals

        /// <summary>
        /// Same windowed loop as LoadFundamentals, using the FinViz source and a 250 ms spacing. It
        /// shares the same session file, so a symbol done by either method is skipped by both.
        /// </summary>
        public bool LoadFundamentalsFinViz(string symbol = null)
        {
            Profiler profiler = new Profiler();

            try
            {

                // Initialize the queue
                if (symbol == null)
                    Queue = PricingDA.GetSymbols();
                else
                {
                    Queue = new List<string>();
                    Queue.Add(symbol);
                }

                // Sessions manager
                updateManager.Prepare("fundamentals_session.txt", 5);

                // Apply session to the queue
                Queue = Queue.Except(new List<string>(updateManager.Entries)).ToList();

                Index = -1;

                // Each element in the array indicates if the thread is busy or free
                ManualResetEvent[] events = new ManualResetEvent[MaxThreads];

                for (int i = 0; i < events.Length; ++i) events[i] = new ManualResetEvent(true);
                MDTrace.WriteLine($"Queuing fundamentals ...");

                DateTime dt = DateTime.Now;

                // This loop terminates when there are no items left to dequeue ans all threads are free
                while (true)
                {
                    ManualResetEvent[] freeEvents = GetAvailableEvents(events);
                    ManualResetEvent[] busyEvents = GetBusyEvents(events);

                    // All requsts have been queued but some are still busy, let them finish
                    if (PeekQueueItem() == null && busyEvents.Length == 0)
                    {
                        MDTrace.WriteLine(LogLevel.DEBUG, $"Fundamentals queue contains {0} items, busy events {busyEvents.Length}, all done.");
                        break;
                    }

                    // Only dequeue free events, one item per event.
                    for (int i = 0; i < freeEvents.Length; ++i)
                    {
                        symbol = GetQueueItem();
                        if (symbol != null)
                        {
                            freeEvents[i].Reset();
                            ThreadHelper m = new ThreadHelper(symbol, dt, freeEvents[i]);
                            m.UpdateManager = updateManager;
                            ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadPoolCallbackLoadFundamentalFinViz), m);

                            // Requests go out fast, so slow them down.
                            try { Thread.Sleep(250); } catch (Exception) { }
                        }
                        else // termination condition
                        {
                            busyEvents = GetBusyEvents(events);

                            // Only maintain this array if necessary, when a thread terminates, 
                            // reduce the size.  This will end the outterloop when all threads are 
                            // free.  The first check is just a space saver.
                            if (busyEvents.Length != freeEvents.Length)
                            {
                                ManualResetEvent[] temp = new ManualResetEvent[busyEvents.Length];
                                Array.Copy(busyEvents, temp, busyEvents.Length);
                                events = temp;
                            }

                            break;
                        }
                    } // for(i < freeEvents.Length)

                    MDTrace.WriteLine(LogLevel.DEBUG, "Fundamentals waiting for free slots...");

                    // Wait for any thread to finish
                    if (events.Length > 0)
                    {
                        WaitHandle[] wh = events;
                        WaitHandle.WaitAny(wh);
                    }

                    // If the queue is exhausted, wait for all threads to finish and then drop out of the loop
                    if (PeekQueueItem() == null)
                        events = ResizeEvents(events);

                } // while true

                MDTrace.WriteLine(LogLevel.DEBUG, $"Fundamentals completed.");

                // Return the value since client may need it.
                return true;
            }
            finally
            {
                MDTrace.WriteLine(LogLevel.DEBUG, $"[LoadFundamentals]End, total took {profiler.End()}(ms)");
                updateManager.Dispose();
            }

        } // LoadFundamentalsFinViz

        /// <summary>
        /// 
        /// </summary>
        /// <param name="fundamentalThreadHelperContext"></param>
        public void ThreadPoolCallbackLoadFundamental(Object fundamentalThreadHelperContext)
        {
            ThreadHelper fundamentalThreadHelper = (ThreadHelper)fundamentalThreadHelperContext;

            try
            {
                MDTrace.WriteLine(LogLevel.DEBUG, $"Load fundamental, Thread {Thread.CurrentThread.ManagedThreadId} started for {fundamentalThreadHelper.Symbol}...");
                LoadFundamentalEx(fundamentalThreadHelper.Symbol, fundamentalThreadHelper.Modified, fundamentalThreadHelper.updateManager);
                MDTrace.WriteLine(LogLevel.DEBUG, $"Load fundamental, Thread {Thread.CurrentThread.ManagedThreadId} ended for {fundamentalThreadHelper.Symbol}");
            }
            finally
            {
                // Set in finally so the slot is freed even if the load throws; otherwise the main
                // loop would wait on it forever.
                fundamentalThreadHelper.ResetEvent.Set();
            }

        } // ThreadPoolCallbackLoadFundamental

        /// <summary>
        /// 
        /// </summary>
        /// <param name="fundamentalThreadHelperContext"></param>
        public void ThreadPoolCallbackLoadFundamentalFinViz(Object fundamentalThreadHelperContext)
        {
            ThreadHelper fundamentalThreadHelper = (ThreadHelper)fundamentalThreadHelperContext;

            try
            {
                MDTrace.WriteLine(LogLevel.DEBUG, $"Load fundamental, Thread {Thread.CurrentThread.ManagedThreadId} started for {fundamentalThreadHelper.Symbol}...");
                LoadFundamentalEx(fundamentalThreadHelper.Symbol, fundamentalThreadHelper.Modified, fundamentalThreadHelper.updateManager, true);
                MDTrace.WriteLine(LogLevel.DEBUG, $"Load fundamental, Thread {Thread.CurrentThread.ManagedThreadId} ended for {fundamentalThreadHelper.Symbol}");
            }
            finally
            {
                fundamentalThreadHelper.ResetEvent.Set();
            }

        } // ThreadPoolCallbackLoadFundamentalFinViz


        /// <summary>
        /// Only load fundamentals if the record is older than download modified
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="modified"></param>
        /// <param name="updateManager"></param>
        public static void LoadFundamentalEx(string symbol, DateTime modified, UpdateManager updateManager, bool useFinViz = false)
        {
            // Just update for equity profiles, ETFs don't have any fundamentals
            CompanyProfile companyProfile = CompanyProfileDA.GetCompanyProfile(symbol);
            // A missing profile is not treated as a non-equity, so that symbol is still
            // downloaded.
            if (companyProfile != null && !companyProfile.IsEquity)
            {
                updateManager.Add(symbol);
            }
            else if (!FundamentalDA.CheckFundamentalModifiedOn(symbol, modified))
            {
                bool ret = false;
                if (useFinViz)
                {
                    ret = FundamentalMarketDataHelper.LoadFundamentalExFinViz(symbol);
                }
                else
                {
                    ret = LoadFundamentalEx(symbol);
                }

                // On failure do not update - so we can retry the download later on
                if (ret)
                {
                    updateManager.Add(symbol);
                }

                return;
            }
            else
            {
                Fundamental fundamental = FundamentalDA.GetFundamental(symbol, modified);
                // A stored record with a zero EnterpriseValue counts as incomplete and is
                // downloaded again.
                if (fundamental == null || 0.0D == fundamental.EnterpriseValue)
                {
                    bool ret = false;
                    if (useFinViz)
                    {
                        ret = FundamentalMarketDataHelper.LoadFundamentalExFinViz(symbol);
                    }
                    else
                    {
                        ret = LoadFundamentalEx(symbol);
                    }

                    // On failure do not update - so we can retry the download later on
                    if (ret)
                    {
                        updateManager.Add(symbol);
                    }
                }
                else
                {
                    MDTrace.WriteLine(LogLevel.DEBUG, "Already have fundamental for '" + symbol + "' on " + Utility.DateTimeToStringMMHDDHYYYY(modified));
                    updateManager.Add(symbol);
                }
            }

        } // LoadFundamentalEx

        /// <summary>
        /// 
        /// </summary>
        /// <param name="symbol"></param>
        public static bool LoadFundamentalEx(string symbol)
        {
            try
            {
                MDTrace.WriteLine(LogLevel.DEBUG, "Loading fundamental data for '" + symbol + "'");
                Fundamental fundamental = MarketDataHelper.GetFundamental(symbol);
                if (fundamental == null)
                {
                    MDTrace.WriteLine(LogLevel.DEBUG, "Error loading fundmental for '" + symbol + "'");
                    return false;
                }

                Fundamental fundamentalOld = FundamentalDA.GetFundamental(symbol);
                // Merging before the insert lets fields missing from the new download keep their
                // stored values.
                fundamental.MergeFrom(fundamentalOld);

                FundamentalDA.InsertFundamental(fundamental);    // InsertFundamental does an update if necessary

                MDTrace.WriteLine(LogLevel.DEBUG, Fundamental.Header);
                MDTrace.WriteLine(LogLevel.DEBUG, fundamental.ToString());

                return true;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, "Failed to load funamental for '" + symbol + "'");
                MDTrace.WriteLine(LogLevel.DEBUG, "Exception was " + ex.ToString());
                return false;
            }

        } // LoadFundamentalEx

        /// <summary>
        /// 
        /// </summary>
        /// <param name="symbol"></param>
        public static bool LoadFundamentalExFinViz(string symbol)
        {
            try
            {
                MDTrace.WriteLine(LogLevel.DEBUG, "Loading fundamental data for '" + symbol + "'");
                Fundamental fundamental = MarketDataHelper.GetFundamentalFinViz(symbol);
                if (fundamental == null)
                {
                    MDTrace.WriteLine(LogLevel.DEBUG, "Error loading fundmental for '" + symbol + "'");
                    return false;
                }

                // Add next eranings
                DateTime? nextEarningsDate = EarningsAnnouncementsDA.GetNextEarningsDate(symbol);
                // With no known date, the value from the download is left as is and may still be
                // filled by the merge below.
                if (nextEarningsDate != null)
                    fundamental.NextEarningsDate = nextEarningsDate.Value;

                // Merge the old version to the new one
                Fundamental fundamentalOld = FundamentalDA.GetFundamental(symbol);
                fundamental.MergeFrom(fundamentalOld);

                FundamentalDA.InsertFundamental(fundamental);    // InsertFundamental does an update if necessary

                MDTrace.WriteLine(LogLevel.DEBUG, Fundamental.Header);
                MDTrace.WriteLine(LogLevel.DEBUG, fundamental.ToString());

                return true;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, "Failed to load funamental for '" + symbol + "'");
                MDTrace.WriteLine(LogLevel.DEBUG, "Exception was " + ex.ToString());
                return false;
            }

        } // LoadFundamentalExFinViz

    } // FundamentalMarketDataHelper
}
