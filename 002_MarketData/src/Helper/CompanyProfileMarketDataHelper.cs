using System;
using System.Threading;

using MarketData.Utils;
using MarketData.MarketDataModel;
using MarketData.DataAccess;

namespace MarketData.Helper
{
    /// <summary>
    /// Refreshes company profiles from market data, fetching in batches of up to MaxThreads pool
    /// work items and waiting for each batch to finish before starting the next.
    /// </summary>
    public class CompanyProfileMarketDataHelper
    {
        /// <summary>
        /// Batch size, not a thread count: GetQueueProfiles takes this many profiles per pass, e.g.
        /// 60 profiles run as batches of 25, 25 and 10.
        /// </summary>
        private static int MaxThreads = 25;								// simultaneous requests at the same time

        private CompanyProfiles companyProfiles;						// list of symbols to update
        /// <summary>
        /// Start of the next batch in companyProfiles; reset to 0 at the start of each update
        /// because both public methods share this field.
        /// </summary>
        private int currentIndex = 0;

        public CompanyProfileMarketDataHelper()
        {
            // empty ctor

        } // CompanyProfileMarketDataHelper

        /// <summary>
        /// Refreshes one symbol through the same batch path. Returns false only when the symbol has
        /// no stored profile; a failed download still returns true.
        /// </summary>
        public bool UpdateCompanyProfile(string symbol)
        {
            Profiler profiler = new Profiler();

            try
            {
                // Replaces the whole list, so running this at the same time as
                // UpdateCompanyProfiles on one instance would disturb the other run.
                companyProfiles = new CompanyProfiles();
                CompanyProfile companyProfile = CompanyProfileDA.GetCompanyProfile(symbol);
                if(companyProfile == null)
                {
                    return false;
                }
                companyProfiles.Add(companyProfile);
                currentIndex = 0;

                // Process the queue in "queue" of "MaxThreads" items at a time, 
                // wait for all threads to complete, and then move to the next batch.
                while (true)
                {
                    CompanyProfiles activeList = GetQueueProfiles();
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
                        CompanyProfileThreadHelper m = new CompanyProfileThreadHelper(activeList[i], doneEvents[i]);
                        ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadPoolCallback), m);
                    }

                    // All threads queued up.  Wait until all events are set to finish the queue item.
                    MDTrace.WriteLine(LogLevel.DEBUG, "Load company profile, waiting for queued items to complete.");
                    WaitHandle[] waitHandles = doneEvents;
                    // Blocks until every item in the batch has signalled. The callback sets its
                    // event once LoadCompanyProfileEx returns or throws, so the wait ends after
                    // every item finishes.
                    WaitHandle.WaitAll(waitHandles);

                } //while(true)

                return true;
            }
            finally
            {
                MDTrace.WriteLine(LogLevel.DEBUG, $"[UpdateCompanyProfiles]End, total took {profiler.End()}(ms)");
            }

        } // UpdateCompanyProfile

        /// <summary>
        /// Update company profiles in the queue
        /// </summary>
        /// <returns></returns>
        public bool UpdateCompanyProfiles()
        {
            Profiler profiler = new Profiler();

            try
            {
                // Every stored profile is refreshed in one run, with no skipping of symbols
                // already done.
                companyProfiles = CompanyProfileDA.GetCompanyProfiles();
                currentIndex = 0;

                // Process the queue in "queue" of "MaxThreads" items at a time, 
                // wait for all threads to complete, and then move to the next batch.
                while(true)
                {
                    CompanyProfiles activeList = GetQueueProfiles();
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
                        CompanyProfileThreadHelper m = new CompanyProfileThreadHelper(activeList[i], doneEvents[i]);
                        ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadPoolCallback), m);
                    }

                    // All threads queued up.  Wait until all events are set to finish the queue item.
                    MDTrace.WriteLine(LogLevel.DEBUG, "Load company profile, waiting for queued items to complete.");
                    WaitHandle[] waitHandles = doneEvents;
                    WaitHandle.WaitAll(waitHandles);

                } //while(true)

                return true;
            }
            finally
            {
                MDTrace.WriteLine(LogLevel.DEBUG, $"[UpdateCompanyProfiles]End, total took {profiler.End()}(ms)");
            }

        } // UpdateCompanyProfiles

        /// <summary>
        /// Returns the next slice of at most MaxThreads profiles and moves currentIndex forward.
        /// Once currentIndex passes the end, the slice is empty, which ends the caller's loop.
        /// </summary>
        private CompanyProfiles GetQueueProfiles()
        {
            // Prepare the queue items
            CompanyProfiles activeList = new CompanyProfiles();
            for (int i = currentIndex; i < currentIndex + MaxThreads && i < companyProfiles.Count; ++i)
            {
                activeList.Add(companyProfiles[i]);
            }

            // Moves forward by the full batch size even when the last slice is short, so later
            // calls stay empty rather than repeating items.
            currentIndex = currentIndex + MaxThreads;
            return activeList;

        } // GetQueueProfiles

        /// <summary>
        /// Runs on a pool thread. The event must be set after the load, because the batch waits on
        /// it.
        /// </summary>
        public void ThreadPoolCallback(Object companyProfileThreadHelperContext)
        {
            CompanyProfileThreadHelper companyProfileThreadHelper = (CompanyProfileThreadHelper)companyProfileThreadHelperContext;
            MDTrace.WriteLine(LogLevel.DEBUG, $"Load profile, Thread {Thread.CurrentThread.ManagedThreadId} started for {companyProfileThreadHelper.CompanyProfile.Symbol}...");

            try
            {
                LoadCompanyProfileEx(companyProfileThreadHelper.CompanyProfile);

                MDTrace.WriteLine(LogLevel.DEBUG, $"Load profile, Thread {Thread.CurrentThread.ManagedThreadId} ended for {companyProfileThreadHelper.CompanyProfile.Symbol}");
            }
            catch (Exception exception)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, $"Load profile, Thread {Thread.CurrentThread.ManagedThreadId} failed for {companyProfileThreadHelper.CompanyProfile.Symbol}: {exception.Message}");
            }
            finally
            {
                companyProfileThreadHelper.ResetEvent.Set();
            }

        } // ThreadPoolCallback

        /// <summary>
        /// 
        /// </summary>
        /// <param name="companyProfile"></param>
        private static void LoadCompanyProfileEx(CompanyProfile companyProfile)
        {
            // A null result leaves the stored profile untouched and skips the database write.
            CompanyProfile tmp = MarketDataHelper.GetCompanyProfile(companyProfile.Symbol);
            if (tmp == null)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, "No company profile for symbol '" + companyProfile.Symbol + "'");
                return;
            }

            // Merge new data
            if (!String.IsNullOrEmpty(tmp.Sector) && !tmp.Sector.Equals("N/A"))
            {
                companyProfile.Sector = tmp.Sector;
            }

            if (!String.IsNullOrEmpty(tmp.Industry) && !tmp.Industry.Equals("N/A"))
            {
                companyProfile.Industry = tmp.Industry;
            }

            if (!String.IsNullOrEmpty(tmp.Description) && !tmp.Description.Equals("N/A"))
            {
                companyProfile.Description = tmp.Description;
            }

            MDTrace.WriteLine(LogLevel.DEBUG, string.Format("LoadCompanyProfileEx: Updating company profile.....Symbol:{0} Sector:{1} Industry:{2}",
                                                        companyProfile.Symbol, companyProfile.Sector, companyProfile.Industry));
            CompanyProfileDA.UpdateCompanyProfile(companyProfile);

        } // LoadCompanyProfileEx

    } // CompanyProfileMarketDataHelper
}
