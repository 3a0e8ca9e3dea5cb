/*
 * Downloads earnings announcements for one symbol or for all symbols and inserts them, with up to
 * 7 thread-pool workers running at once. UpdateEarningsAnnouncements runs a slot loop: a free
 * ManualResetEvent is reset and given, with the next symbol, to
 * ThreadPoolCallbackEarningsAnnouncements, which sets it again in finally, while the dispatcher
 * waits on WaitAny. Here there is no pause between dispatches and no stored-date check before each
 * fetch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MarketData.DataAccess;
using MarketData.MarketDataModel;
using MarketData.Utils;

namespace MarketData.Helper
{
	public class EarningsAnnouncementsMarketDataHelper : MarketDataHelperBase<string>
	{
		/// <summary>
		/// Caps the number of concurrent fetches and the size of the WaitAny set.
		/// </summary>
		static int MaxThreads = 7;

		public EarningsAnnouncementsMarketDataHelper()
		{
		}

		public bool UpdateEarningsAnnouncements(string symbol = null)
		{
			MarketData.Utils.Profiler p = new Profiler();
			try

			{
				if (symbol == null)
					this.Queue = PricingDA.GetSymbols();
				else
					this.Queue = new List<string>() { symbol };

				this.Index = -1;
				ManualResetEvent[] threadMREvents = new ManualResetEvent[MaxThreads];
				for (int i = 0; i < threadMREvents.Length; i++)
					threadMREvents[i] = new ManualResetEvent(true);

				MDTrace.WriteLine(string.Format("Queuing earnings announcement fetches ..."));

				DateTime start = DateTime.Now;
				while (true)
				{
					ManualResetEvent[] availableEvents = GetAvailableEvents(threadMREvents);
					ManualResetEvent[] busyEvents = GetBusyEvents(threadMREvents);

					// Done only when the queue is empty and every slot is free.
					if (this.PeekQueueItem() == null && busyEvents.Length == 0)
					{
						MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Earnings announcement queue contains {0} items, busy events {1}, all done.", 0, busyEvents.Length));
						break;
					}

					// With no pause between dispatches, all free slots fill in one pass; at the
					// start, all 7 workers are queued at once.
					for (int i = 0; i < availableEvents.Length; i++)
					{
						symbol = this.GetQueueItem();
						if (symbol != null)
						{
							availableEvents[i].Reset();
							ThreadHelper analystPriceTargetThreadHelperContext = new ThreadHelper(symbol, start, availableEvents[i]);
							ThreadPool.QueueUserWorkItem(ThreadPoolCallbackEarningsAnnouncements, analystPriceTargetThreadHelperContext);
						}
						else
						{
							// The queue is drained, so only the running slots are kept and WaitAny
							// waits for work to finish.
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
					MDTrace.WriteLine(LogLevel.DEBUG, "Earnings announcements waiting for free slots...");
					if (threadMREvents.Length > 0)
						WaitHandle.WaitAny(threadMREvents);
					// Once the queue is empty, the watched set is passed through ResizeEvents
					// before the next pass.
					if (this.PeekQueueItem() == null)
						threadMREvents = this.ResizeEvents(threadMREvents);
				}
				MDTrace.WriteLine(LogLevel.DEBUG, "Earnings announcements  completed.");
				return true;
			}
			finally
			{
				MDTrace.WriteLine(LogLevel.DEBUG, string.Format("[UpdateEarningsAnnouncements]End, total took {0}(ms)", p.End()));
			}
		}

		public void ThreadPoolCallbackEarningsAnnouncements(Object earningsAnnouncementsThreadHelperContext)
		{
			ThreadHelper earningsAnnouncementsThreadHelper = (ThreadHelper)earningsAnnouncementsThreadHelperContext;
			try
			{
				MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Load earnings announcements, Thread {0} started for {1}...", Thread.CurrentThread.ManagedThreadId, earningsAnnouncementsThreadHelper.Symbol));
				LoadEarningsAnnouncementsEx(earningsAnnouncementsThreadHelper.Symbol, earningsAnnouncementsThreadHelper.Modified);
				MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Load earnings announcements, Thread {0} ended for {1}", Thread.CurrentThread.ManagedThreadId, earningsAnnouncementsThreadHelper.Symbol));
			}
			catch (Exception exception)
			{
				// Errors are logged without a LogLevel argument and swallowed, so finally still
				// sets the event.
				MDTrace.WriteLine(string.Format("[UpdateEarningsAnnouncements] Exception for {0}: {1}", earningsAnnouncementsThreadHelper.Symbol, exception.ToString()));
			}
			finally
			{
				earningsAnnouncementsThreadHelper.ResetEvent.Set();
			}
		}

		public static void LoadEarningsAnnouncementsEx(string symbol, DateTime modified)
		{
			EarningsAnnouncements o = MarketDataHelper.GetEarningsAnnouncements(symbol);
			// A null or empty result is logged and nothing is inserted.
			if (o == null || o.Count == 0)
			{
				MDTrace.WriteLine(LogLevel.DEBUG, "Error loading earnings announcements for '" + symbol + "'");
				return;
			}
			MDTrace.WriteLine(string.Format("[UpdateEarningsAnnouncements] Got {0} for {1}",o.Count,symbol));
			// InsertEarningsAnnouncements reports its outcome as a bool; a false result is only
			// logged, not retried.
			if (!EarningsAnnouncementsDA.InsertEarningsAnnouncements(o))
				MDTrace.WriteLine(string.Format("[UpdateEarningsAnnouncements] Insert failed for {0}",symbol));
			else
				MDTrace.WriteLine(string.Format("[UpdateEarningsAnnouncements] Insert succeeded for {0}",symbol));
		}
	}
}
