/*
 * Looks up and stores the CIK for each symbol that PricingDA reports without one, in batches of up
 * to 25 thread-pool workers. UpdateAllMissingCIK takes the next batch from GetQueueSymbols and
 * queues one UpdateMissingCIKEx call per symbol, each with its own unsignaled event. It waits on
 * all of those events before it takes the next batch, so batches never overlap.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MarketData.DataAccess;
using MarketData.MarketDataModel;
using MarketData.Utils;

namespace MarketData.Helper
{
	public class CIKMarketDataHelper
	{
		static int MaxThreads = 25;
		/// <summary>
		/// The full symbol list for the run; currentIndex is the position of the next symbol not
		/// yet put into a batch.
		/// </summary>
		List<string> symbols = null;
		int currentIndex = 0;

		public CIKMarketDataHelper()
		{
		}
		public bool UpdateAllMissingCIK() 
		{
			MarketData.Utils.Profiler p = new Profiler();
			try
			{
				symbols = PricingDA.GetSymbolsForNullCIK();
				currentIndex = 0;
				while (true)
				{
					// This local is the current batch and shadows the field. For example, 60
					// symbols give batches of 25, 25 and 10, and then an empty list ends the loop.
					List<string> symbols = GetQueueSymbols();
					if (symbols == null || symbols.Count == 0)
						break;

					ManualResetEvent[] threadMREvents = new ManualResetEvent[symbols.Count];
					for (int i = 0; i < threadMREvents.Length; i++)
						threadMREvents[i] = new ManualResetEvent(false);

					for (int i = 0; i < symbols.Count; i++)
					{
						ThreadHelper threadHelper = new ThreadHelper(symbols[i], threadMREvents[i]);
						ThreadPool.QueueUserWorkItem(ThreadPoolCallbackUpdateMissingCIK, threadHelper);
					}
					
					MDTrace.WriteLine(LogLevel.DEBUG, "Load CIK, waiting for queued items to complete.");
					// WaitAll accepts at most 64 handles, and a batch of MaxThreads = 25 stays
					// under that.
					WaitHandle.WaitAll(threadMREvents);
				}
				return true;
			}
			finally
			{
				MDTrace.WriteLine(LogLevel.DEBUG, string.Format("[UpdateAllMissingCIK]End, total took {0}(ms)", p.End()));
			}
		}

		private List<string> GetQueueSymbols()
		{
			List<string> querySymbols = new List<string>();
			int end = currentIndex;
			for (end = currentIndex; end < currentIndex + MaxThreads && end < this.symbols.Count; end++)
			{
				querySymbols.Add(this.symbols[end]);
			}
			currentIndex = end;
			return querySymbols;

		}

		public void ThreadPoolCallbackUpdateMissingCIK(Object threadHelperContext)
		{
			ThreadHelper threadHelper = (ThreadHelper)threadHelperContext;
			try
			{
				MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Load CIK, Thread {0} started for {1}...", Thread.CurrentThread.ManagedThreadId, threadHelper.Symbol));
				UpdateMissingCIKEx(threadHelper.Symbol);
				MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Load CIK, Thread {0} ended for {1}", Thread.CurrentThread.ManagedThreadId, threadHelper.Symbol));
			}
			catch (Exception exception)
			{
				MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Load CIK, Thread {0} failed for {1}: {2}", Thread.CurrentThread.ManagedThreadId, threadHelper.Symbol, exception.ToString()));
			}
			finally
			{
				// Set in finally so WaitAll returns even when a lookup throws.
				threadHelper.ResetEvent.Set();
			}
		}

		public static void UpdateMissingCIKEx(string symbol)
		{
			DateGenerator dg = new DateGenerator();

			string CIK = MarketDataHelper.GetCIK(symbol);
			// A symbol with no CIK found is logged and left unchanged in storage.
			if (CIK == null)
			{
				MDTrace.WriteLine(LogLevel.DEBUG, string.Format("No CIK for symbol {0}", symbol));
				return;
			}
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("CIK for symbol {0}={1}", symbol,CIK));
			PricingDA.UpdateCIKForSymbol(symbol, CIK);

		}
	}
}
