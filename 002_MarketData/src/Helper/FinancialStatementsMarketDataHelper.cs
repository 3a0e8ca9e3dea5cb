/*
 * Downloads income statements, balance sheets and cashflow statements, each annual and quarterly,
 * for one symbol or for all symbols, and stores them with up to 10 thread-pool workers.
 * LoadFinancialStatements runs a slot loop: a free ManualResetEvent is reset and handed, with the
 * next symbol, to ThreadPoolCallbackLoadFinancialStatements, which calls LoadFinancialStatementsEx
 * and sets the event in finally, while the dispatcher waits on WaitAny. LoadFinancialStatementsEx
 * works through the six statement kinds in a fixed order and pauses before each one. It skips any
 * kind already stored for the run's start time, and calls MergeFrom on each fetched statement with
 * the stored one before inserting the list.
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
	public class FinancialStatementsMarketDataHelper : MarketDataHelperBase<string>
	{
		/// <summary>
		/// Caps the number of concurrent workers and the size of the WaitAny set; WaitAny allows at
		/// most 64 handles.
		/// </summary>
		static int MaxThreads = 10;
		/// <summary>
		/// Milliseconds slept before each of the six statement steps, so a symbol spends at least 6
		/// × 125 = 750 ms sleeping, even when every kind is skipped.
		/// </summary>
		static int PAUSE_BETWEEN_STATEMENTS = 125;
		public FinancialStatementsMarketDataHelper()
		{
		}

		public bool LoadFinancialStatements(string symbol = null)
		{
			MarketData.Utils.Profiler p = new Profiler();
			try

			{
				// A null symbol means every symbol from PricingDA; otherwise the queue holds one
				// item.
				if (symbol == null)
					this.Queue = PricingDA.GetSymbols();
				else
					this.Queue = new List<string>() { symbol };

				this.Index = -1;
				// Events start signaled, meaning free; Reset marks a slot busy and the worker's
				// Set frees it.
				ManualResetEvent[] threadMREvents = new ManualResetEvent[MaxThreads];
				for (int i = 0; i < threadMREvents.Length; i++)
					threadMREvents[i] = new ManualResetEvent(true);

				MDTrace.WriteLine(string.Format("Queuing FinancialStatements ..."));

				// Taken once and passed to every worker as Modified, so all the ModifiedOn checks
				// in this run compare against one time.
				DateTime start = DateTime.Now;
				while (true)
				{
					ManualResetEvent[] availableEvents = GetAvailableEvents(threadMREvents);
					ManualResetEvent[] busyEvents = GetBusyEvents(threadMREvents);

					// Exit only when nothing remains to dispatch and no slot is busy.
					if (this.PeekQueueItem() == null && busyEvents.Length == 0)
					{
						MDTrace.WriteLine(LogLevel.DEBUG, string.Format("FinancialStatements queue contains {0} items, busy events {1}, all done.", 0, busyEvents.Length));
						break;
					}

					for (int i = 0; i < availableEvents.Length; i++)
					{
						symbol = this.GetQueueItem();
						if (symbol != null)
						{
							availableEvents[i].Reset();
							ThreadHelper analystPriceTargetThreadHelperContext = new ThreadHelper(symbol, start, availableEvents[i]);
							ThreadPool.QueueUserWorkItem(ThreadPoolCallbackLoadFinancialStatements, analystPriceTargetThreadHelperContext);
							try
							{
								// A fixed 250 ms gap between dispatches, so filling 10 free slots
								// takes about 2.5 seconds.
								Thread.Sleep(250);
							}
							catch (Exception) { }
						}
						else
						{
							// The queue is drained, so the watched set becomes only the running
							// slots and WaitAny waits for work to finish rather than returning at
							// once on a free slot; the array is replaced only when the busy and
							// available counts differ.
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
					MDTrace.WriteLine(LogLevel.DEBUG, "FinancialStatements waiting for free slots...");
					// Guards against an empty set, on which WaitAny throws.
					if (threadMREvents.Length > 0)
						WaitHandle.WaitAny(threadMREvents);
					// After the queue empties, the watched set is passed through ResizeEvents
					// before the next pass.
					if (this.PeekQueueItem() == null)
						threadMREvents = this.ResizeEvents(threadMREvents);
				}
				MDTrace.WriteLine(LogLevel.DEBUG, "FinancialStatements completed.");
				return true;
			}
			finally
			{
				MDTrace.WriteLine(LogLevel.DEBUG, string.Format("[LoadFinancialStatements]End, total took {0}(ms)", p.End()));
			}
		}

		public void ThreadPoolCallbackLoadFinancialStatements(Object threadHelperContext)
		{
			ThreadHelper threadHelper = (ThreadHelper)threadHelperContext;
			try
			{
				MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Load Financial Statements, Thread {0} started for {1}...", Thread.CurrentThread.ManagedThreadId, threadHelper.Symbol));
				LoadFinancialStatementsEx(threadHelper.Symbol, threadHelper.Modified);
				MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Load Financial Statements, Thread {0} ended for {1}", Thread.CurrentThread.ManagedThreadId, threadHelper.Symbol));
			}
			catch (Exception exception)
			{
				// Any exception is logged and swallowed, so one failing symbol does not stop the
				// run, and finally still frees the slot.
				MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Load Financial Statements, Thread {0} failed for {1}: {2}", Thread.CurrentThread.ManagedThreadId, threadHelper.Symbol, exception.ToString()));
			}
			finally
			{
				threadHelper.ResetEvent.Set();
			}
		}
		/// <summary>
		/// Six steps run in order: income statement, balance sheet and cashflow, each annual and
		/// then quarterly. An exception in one step leaves the method, and the later steps are not
		/// run for that symbol.
		/// </summary>
		public static void LoadFinancialStatementsEx(string symbol, DateTime modified)
		{
			MDTrace.WriteLine(LogLevel.DEBUG, "Retrieving income statements for '" + symbol + "'");
			try
			{
				// An interrupted sleep is swallowed so that the step still runs.
				Thread.Sleep(PAUSE_BETWEEN_STATEMENTS);
			}
			catch (Exception ) { }
			// When the check returns true, an annual income statement is already stored for this
			// symbol and time, and the download is skipped.
			if (!IncomeStatementDA.CheckIncomeStatementModifiedOn(symbol, modified, IncomeStatement.PeriodType.Annual))
			{
				// A null or empty list is only logged; nothing is merged or inserted.
				List<IncomeStatement> statementList = MarketDataHelper.GetIncomeStatement(symbol, IncomeStatement.PeriodType.Annual);
				if (statementList == null || statementList.Count == 0)
				{
					MDTrace.WriteLine(LogLevel.DEBUG, "No Annual income statement for " + symbol);
				}
				else
				{
					foreach (IncomeStatement sl in statementList)
					{
						// Each downloaded statement is looked up in the database by symbol, AsOf
						// and Period, and MergeFrom is called on it with the stored copy before
						// the whole list is inserted.
						IncomeStatement newStatement = IncomeStatementDA.GetIncomeStatement(sl.Symbol, sl.AsOf, sl.Period);
						sl.MergeFrom(newStatement);
					}
					// Insert updated statements back to the database.
					IncomeStatementDA.InsertIncomeStatements(statementList);

					// Display the inserted statements just to verify it is persisted as expected.
					MDTrace.WriteLine(LogLevel.DEBUG, IncomeStatement.Heading);
					for (int i = 0; i < statementList.Count; i++)
					{
						MDTrace.WriteLine(LogLevel.DEBUG, statementList[i].ToString());
					}
				}
			}
			else
				MDTrace.WriteLine(LogLevel.DEBUG, "Already downloaded annual income statement for '" + symbol + "' on " + Utility.DateTimeToStringMMHDDHYYYY(modified));
			try
			{
				Thread.Sleep(PAUSE_BETWEEN_STATEMENTS);
			}
			catch (Exception ) { }

			// The same check, fetch, merge and insert steps as the annual block, for the quarterly
			// period.
			if (!IncomeStatementDA.CheckIncomeStatementModifiedOn(symbol, modified, IncomeStatement.PeriodType.Quarterly))
			{
				List<IncomeStatement> statementList = MarketDataHelper.GetIncomeStatement(symbol, IncomeStatement.PeriodType.Quarterly);
				if (statementList == null || statementList.Count == 0)
				{
					MDTrace.WriteLine(LogLevel.DEBUG, "No Quarterly income statement for " + symbol);
				}
				else
				{
					foreach (IncomeStatement sl in statementList)
					{
						IncomeStatement newStatement = IncomeStatementDA.GetIncomeStatement(sl.Symbol, sl.AsOf, sl.Period);
						sl.MergeFrom(newStatement);
					}
					// Insert updated statements back to the database.
					IncomeStatementDA.InsertIncomeStatements(statementList);

					// Display the inserted statements just to verify it is persisted as expected.
					MDTrace.WriteLine(LogLevel.DEBUG, IncomeStatement.Heading);
					for (int i = 0; i < statementList.Count; i++)
					{
						MDTrace.WriteLine(LogLevel.DEBUG, statementList[i].ToString());
					}
				}
			}
			else
				MDTrace.WriteLine(LogLevel.DEBUG, "Already downloaded quarterly income statement for '" + symbol + "' on " + Utility.DateTimeToStringMMHDDHYYYY(modified));

			MDTrace.WriteLine(LogLevel.DEBUG, "Retrieving balancesheet for '" + symbol + "'");
			try
			{
				Thread.Sleep(PAUSE_BETWEEN_STATEMENTS);
			}
			catch (Exception ) { }

			// Balance sheets follow the same check, fetch, merge and insert steps through
			// BalanceSheetDA.
			if (!BalanceSheetDA.CheckBalanceSheetModifiedOn(symbol, modified, BalanceSheet.PeriodType.Annual))
			{
				List<BalanceSheet> statementList = MarketDataHelper.GetBalanceSheet(symbol, BalanceSheet.PeriodType.Annual);
				if (statementList == null || statementList.Count == 0)
				{
					MDTrace.WriteLine(LogLevel.DEBUG, "No Annual balance sheet for " + symbol);
				}
				else
				{
					foreach (BalanceSheet sl in statementList)
					{
						// The lookup key is symbol, AsOf and Period, as for income statements.
						BalanceSheet newStatement = BalanceSheetDA.GetBalanceSheet(sl.Symbol, sl.AsOf, sl.Period);
						sl.MergeFrom(newStatement);
					}
					// Insert updated statements back to the database.
					BalanceSheetDA.InsertBalanceSheets(statementList);

					// Display the inserted balance sheets just to verify it is persisted as expected.
					MDTrace.WriteLine(LogLevel.DEBUG, BalanceSheet.Heading);
					for (int i = 0; i < statementList.Count; i++)
					{
						MDTrace.WriteLine(LogLevel.DEBUG, statementList[i].ToString());
					}
				}
			}
			else
				MDTrace.WriteLine(LogLevel.DEBUG, "Already downloaded annual balance sheet for '" + symbol + "' on " + Utility.DateTimeToStringMMHDDHYYYY(modified));
			try
			{
				Thread.Sleep(PAUSE_BETWEEN_STATEMENTS);
			}
			catch (Exception) { }

			// Quarterly balance sheets, same steps.
			if (!BalanceSheetDA.CheckBalanceSheetModifiedOn(symbol, modified, BalanceSheet.PeriodType.Quarterly))
			{
				List<BalanceSheet> statementList = MarketDataHelper.GetBalanceSheet(symbol, BalanceSheet.PeriodType.Quarterly);
				if (statementList == null || statementList.Count == 0)
				{
					MDTrace.WriteLine(LogLevel.DEBUG, "No Quarterly balance sheet for " + symbol);
				}
				else
				{
					foreach (BalanceSheet sl in statementList)
					{
						BalanceSheet newStatement = BalanceSheetDA.GetBalanceSheet(sl.Symbol, sl.AsOf, sl.Period);
						sl.MergeFrom(newStatement);
					}
					// Insert updated statements back to the database.
					BalanceSheetDA.InsertBalanceSheets(statementList);

					// Display the inserted balance sheets just to verify it is persisted as expected.
					MDTrace.WriteLine(LogLevel.DEBUG, BalanceSheet.Heading);
					for (int i = 0; i < statementList.Count; i++)
					{
						MDTrace.WriteLine(LogLevel.DEBUG, statementList[i].ToString());
					}
				}
			}
			else
				MDTrace.WriteLine(LogLevel.DEBUG, "Already downloaded quarterly balance sheet for '" + symbol + "' on " + Utility.DateTimeToStringMMHDDHYYYY(modified));

			MDTrace.WriteLine(LogLevel.DEBUG, "Retrieving cashflow statements for '" + symbol + "'");
			try
			{
				Thread.Sleep(PAUSE_BETWEEN_STATEMENTS);
			}
			catch (Exception) { }

			// Cashflow statements use the same steps through CashflowStatementDA, whose insert
			// call takes the whole list.
			if (!CashflowStatementDA.CheckCashflowStatementModifiedOn(symbol, modified, CashflowStatement.PeriodType.Annual))
			{
				List<CashflowStatement> statementList = MarketDataHelper.GetCashflowStatement(symbol, CashflowStatement.PeriodType.Annual);
				if (statementList == null || statementList.Count == 0)
				{
					MDTrace.WriteLine(LogLevel.DEBUG, "No Annual cashflow statement for " + symbol);
				}
				else
				{
					foreach (CashflowStatement sl in statementList)
					{
						CashflowStatement newStatement = CashflowStatementDA.GetCashflowStatement(sl.Symbol, sl.AsOf, sl.Period);
						sl.MergeFrom(newStatement);
					}
					// Insert updated statements back to the database.
					CashflowStatementDA.InsertCashflowStatement(statementList);

					// Display the inserted statements just to verify it is persisted as expected.
					MDTrace.WriteLine(LogLevel.DEBUG, CashflowStatement.Heading);
					for (int i = 0; i < statementList.Count; i++)
					{
						MDTrace.WriteLine(LogLevel.DEBUG, statementList[i].ToString());
					}
				}
			}
			else
				MDTrace.WriteLine(LogLevel.DEBUG, "Already downloaded annual cashflow statement for '" + symbol + "' on " + Utility.DateTimeToStringMMHDDHYYYY(modified));
			try
			{
				Thread.Sleep(PAUSE_BETWEEN_STATEMENTS);
			}
			catch (Exception ) { }

			// The last step; after it returns, the worker's callback logs the end and frees the
			// slot.
			if (!CashflowStatementDA.CheckCashflowStatementModifiedOn(symbol, modified, CashflowStatement.PeriodType.Quarterly))
			{
				List<CashflowStatement> statementList = MarketDataHelper.GetCashflowStatement(symbol, CashflowStatement.PeriodType.Quarterly);
				if (statementList == null || statementList.Count == 0)
				{
					MDTrace.WriteLine(LogLevel.DEBUG, "No Quarterly cashflow statement for " + symbol);
				}
				else
				{
					foreach (CashflowStatement sl in statementList)
					{
						CashflowStatement newStatement = CashflowStatementDA.GetCashflowStatement(sl.Symbol, sl.AsOf, sl.Period);
						sl.MergeFrom(newStatement);
					}
					// Insert updated statements back to the database.
					CashflowStatementDA.InsertCashflowStatement(statementList);

					// Display the inserted statements just to verify it is persisted as expected.
					MDTrace.WriteLine(LogLevel.DEBUG, CashflowStatement.Heading);
					for (int i = 0; i < statementList.Count; i++)
					{
						MDTrace.WriteLine(LogLevel.DEBUG, statementList[i].ToString());
					}
				}
			}
			else
				MDTrace.WriteLine(LogLevel.DEBUG, "Already downloaded quarterly cashflow statement for '" + symbol + "' on " + Utility.DateTimeToStringMMHDDHYYYY(modified));
		}
	}
}
