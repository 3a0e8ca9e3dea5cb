/*
 * Fetches analyst price targets for one symbol or for every symbol from PricingDA and stores them,
 * with up to 10 thread-pool workers running at once. LoadAnalystPriceTarget fills the base-class
 * queue and then loops: each free ManualResetEvent slot is reset and handed, with the next symbol,
 * to ThreadPoolCallbackLoadAnalystPriceTarget, which sets it again when done, while the dispatcher
 * waits on WaitAny for a slot to free. Every worker gets the same start time, and
 * LoadAnalystPriceTargetEx uses it to skip symbols already stored for that time before fetching
 * and inserting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using MarketData.DataAccess;
using MarketData.MarketDataModel;
using MarketData.Utils;

namespace MarketData.Helper
{
	public class AnalystPriceTargetMarketDataHelper : MarketDataHelperBase<string>
	{
		/// <summary>
		/// Caps the number of slot events and so the number of concurrent fetches;
		/// WaitHandle.WaitAny accepts at most 64 handles, so keep this at or below that.
		/// </summary>
		static int MaxThreads = 10;
		/// <summary>
		/// Pause after each dispatch, so filling 10 free slots takes about 5 seconds.
		/// </summary>
		static int SLEEP_TIME_MS = 500;

		public AnalystPriceTargetMarketDataHelper()
		{
		}

		public bool LoadAnalystPriceTarget(string symbol = null)
		{
			MarketData.Utils.Profiler p = new Profiler();
			try

			{
				// A null symbol means a full run over all symbols; otherwise the queue holds only
				// the one symbol given.
				if (symbol == null)
					this.Queue = PricingDA.GetSymbols();
				else
					this.Queue = new List<string>() { symbol };

				ShuffleQueue();
				this.Index = -1;
				// Events start signaled, meaning the slot is free; Reset marks a slot busy and the
				// worker's Set frees it.
				ManualResetEvent[] threadMREvents = new ManualResetEvent[MaxThreads];
				for (int i = 0; i < threadMREvents.Length; i++)
					threadMREvents[i] = new ManualResetEvent(true);

				MDTrace.WriteLine(string.Format("Queuing analyst price target fetches ..."));
				
				// Captured once, so every worker in this run compares against the same modified
				// time.
				DateTime start = DateTime.Now;
				while (true)
				{
					ManualResetEvent[] availableEvents = GetAvailableEvents(threadMREvents);
					ManualResetEvent[] busyEvents = GetBusyEvents(threadMREvents);

					// Exit only when nothing is left to dispatch and no worker is still running.
					if (this.PeekQueueItem() == null && busyEvents.Length == 0)
					{
						MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Analyst price target queue contains {0} items, busy events {1}, all done.", 0, busyEvents.Length));
						break;
					}

					for (int i = 0; i < availableEvents.Length; i++)
					{
						symbol = this.GetQueueItem();
						if (symbol != null)
						{
							availableEvents[i].Reset();
							ThreadHelper analystPriceTargetThreadHelperContext = new ThreadHelper(symbol, start, availableEvents[i]);
							ThreadPool.QueueUserWorkItem(ThreadPoolCallbackLoadAnalystPriceTarget, analystPriceTargetThreadHelperContext);
							try
							{
								Thread.Sleep(SLEEP_TIME_MS);
							}
							catch (Exception ) { }
						}
						else
						{
							// The queue is drained, so only the running slots are watched from now
							// on; WaitAny below then blocks until work finishes instead of
							// returning at once on a free slot.
							busyEvents = GetBusyEvents(threadMREvents);
							if (busyEvents.Length != availableEvents.Length)
							{
								ManualResetEvent[] releventThreadMREvents = new ManualResetEvent[busyEvents.Length];
								Array.Copy(busyEvents, releventThreadMREvents, busyEvents.Length);
								threadMREvents = releventThreadMREvents;
							}
							break;
						}
					}
					MDTrace.WriteLine(LogLevel.DEBUG, "Analyst price target waiting for free slots...");
					// The watched set can be empty once trimmed, and WaitAny throws on an empty
					// array.
					if (threadMREvents.Length>0)
						WaitHandle.WaitAny(threadMREvents);
					if (this.PeekQueueItem() == null)
						threadMREvents = this.ResizeEvents(threadMREvents);
				}
				MDTrace.WriteLine(LogLevel.DEBUG, "Analyst price target completed.");
				return true;
			}
			finally
			{
				MDTrace.WriteLine(LogLevel.DEBUG, string.Format("[LoadAnalystPriceTarget]End, total took {0}(ms)", p.End()));
			}
		}

		public void ThreadPoolCallbackLoadAnalystPriceTarget(Object analystPriceTargetThreadHelperContext)
		{
			ThreadHelper analystPriceTargeThreadHelper = (ThreadHelper)analystPriceTargetThreadHelperContext;
			try
			{
				MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Load analyst price target, Thread {0} started for {1}...", Thread.CurrentThread.ManagedThreadId, analystPriceTargeThreadHelper.Symbol));
				LoadAnalystPriceTargetEx(analystPriceTargeThreadHelper.Symbol, analystPriceTargeThreadHelper.Modified);
				MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Load analyst price target, Thread {0} ended for {1}", Thread.CurrentThread.ManagedThreadId, analystPriceTargeThreadHelper.Symbol));
			}
			finally
			{
				// Set in finally so the slot is freed even if the load throws; otherwise this
				// event would stay reset and the slot would not be reused.
				analystPriceTargeThreadHelper.ResetEvent.Set();
			}
		}

		public static void LoadAnalystPriceTargetEx(string symbol, DateTime modified)
		{
			// When the check returns true, a price target is already stored for this symbol and
			// time, and the download is skipped.
			if (!AnalystPriceTargetDA.CheckAnalystPriceTargetModifiedOn(symbol, modified))
			{
				LoadAnalystPriceTargetEx(symbol);
			}
			else
			{
				MDTrace.WriteLine(LogLevel.DEBUG, "Already have analyst price target for '" + symbol + "' on " + Utility.DateTimeToStringMMHDDHYYYY(modified));
			}
		}

		public static void LoadAnalystPriceTargetEx(string symbol)
		{
			try
			{
				MDTrace.WriteLine(LogLevel.DEBUG, "Loading analyst price target for for '" + symbol + "'");
				AnalystPriceTarget o = MarketDataHelper.GetAnalystPriceTarget(symbol);
				// A null result inserts nothing; any exception from the fetch or the insert is
				// logged here and not rethrown, so the worker still finishes normally.
				if (o != null)
				{
					AnalystPriceTargetDA.InsertAnalystPriceTarget(o);
					MDTrace.WriteLine(LogLevel.DEBUG, "");
					MDTrace.WriteLine(LogLevel.DEBUG, AnalystPriceTarget.Header);
					MDTrace.WriteLine(LogLevel.DEBUG, o.ToString());
					MDTrace.WriteLine(LogLevel.DEBUG, "");
				}
			}
			catch (Exception e)
			{
				MDTrace.WriteLine(LogLevel.DEBUG, "Failed to load analyst price target for '" + symbol + "'");
				MDTrace.WriteLine(LogLevel.DEBUG, "Exception was " + e.ToString());
			}
		}
	}
}
