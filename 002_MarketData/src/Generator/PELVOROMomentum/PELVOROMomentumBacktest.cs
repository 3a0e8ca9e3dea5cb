/*
 * Simulates and maintains a slot-rotated momentum portfolio. Its whole state lives in private
 * properties: two cash pools, open positions per slot, closed trades, hedges, the stop-limit
 * history, pricing-exception counts, dates and a cycle counter. RestoreSession fills this state
 * from a session file and SaveSession writes it back. PerformBacktest walks from month end to
 * month end. Each cycle picks slot Cycle % HoldingPeriod, either buys into an empty slot or sells
 * and refills an occupied one, manages the hedge, and, when stops or hedging are on, hands the
 * days up to the next month end to UpdateDaily. Static methods rebuild daily performance and trade
 * statistics from saved sessions, and EditPosition, ClosePosition and UpdateSessionPrice patch a
 * saved session in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MarketData.Utils;
using System.Configuration;
using MarketData.DataAccess;
using MarketData.Generator.Indicators;
using MarketData.Numerical;
using MarketData.MarketDataModel;
using MarketData.Cache;
using MarketData.Generator.Model;

namespace MarketData.Generator.PELVOROMomentum
{
    /// <summary>
    /// 
    /// </summary>
    public class PELVOROMomentumBacktest
    {
		/// <summary>
		/// Only copied between the session and this instance by RestoreSession, SaveSession,
		/// BackupSession, EditPosition and ClosePosition; no other method here reads or changes it.
		/// </summary>
		private double NonTradeableCash { get; set; }
		/// <summary>
		/// Main cash pool. Each buy lowers it by the buy's exposure. Each slot sale, stop-out,
		/// forced sale or manual close raises it by the position's market value. It also receives
		/// any hedge cash above the cap in ManageActiveHedgePositions.
		/// </summary>
		private double CashBalance { get; set; }
		/// <summary>
		/// Cash reserved for the hedge symbol. BuyHedgePosition sizes its purchase from the whole
		/// balance, and a hedge stop-out returns the position's market value, capped at 110% of
		/// HedgeInitialCash.
		/// </summary>
		private double HedgeCashBalance { get; set; }
		private PELVOROConfiguration Configuration { get; set; }
		/// <summary>
		/// Number of slots in the rotation. The slot index is Cycle modulo this value, so with 3
		/// slots, slot 0 is bought on cycle 0 and revisited on cycles 3, 6 and so on.
		/// </summary>
		private int HoldingPeriod { get { return Configuration.HoldingPeriod; } }
		/// <summary>
		/// Target positions per slot. BuyPositions also divides the cash it is given by this value
		/// to size every momentum candidate.
		/// </summary>
		private int MaxPositions { get { return Configuration.MaxPositions; } }
		/// <summary>
		/// Number of missing-price days tolerated for an active position. Once a symbol's count
		/// goes above it, UpdateStopLimitsForActivePositions sells that position.
		/// </summary>
		private int MaxPricingExceptions { get { return Configuration.MaxPricingExceptions; } }
		/// <summary>
		/// Open positions keyed by slot index. A slot sale calls Clear, which empties the slot's
		/// list but keeps its key, so ContainsKey still routes that slot to SellAndBuySlotPositions
		/// on later cycles.
		/// </summary>
		private PELVOROActivePositions ActivePositions { get; set; }
		/// <summary>
		/// Log of each trailing-stop change. AddStopLimit creates the collection lazily when a
		/// restored session has none.
		/// </summary>
		private StopLimits StopLimits { get; set; }
		/// <summary>
		/// Closed trades. Slot sales, stop-outs, forced sales, manual closes and hedge stop-outs
		/// are all appended here, and the statistics are computed from the saved copy of this list.
		/// </summary>
		private PELVOROPositions AllPositions { get; set; }
		private PELVOROPositions HedgePositions { get; set; }
		/// <summary>
		/// Per-symbol counts of missing prices. A count is removed as soon as a price is found
		/// again, so it only measures consecutive misses.
		/// </summary>
		private PELVOROPricingExceptions PricingExceptions { get; set; }
		/// <summary>
		/// Completed monthly cycles. It is saved with the session, so a resumed run continues with
		/// the correct slot.
		/// </summary>
		private int Cycle { get; set; }
        /// <summary>
        /// Date currently being processed. UpdateDaily refuses to run unless its startDate equals
        /// the TradeDate it has just restored from the session.
        /// </summary>
        private DateTime TradeDate { get; set; }
        private DateTime StartDate { get; set; }
        /// <summary>
        /// Last date to process. RestoreSession does not read it back from the file, so it keeps
        /// whatever value the caller last assigned.
        /// </summary>
        private DateTime AnalysisDate { get; set; }
		/// <summary>
		/// File path used by RestoreSession, SaveSession and BackupSession. Each public entry point
		/// assigns it before calling them.
		/// </summary>
		private string PathSessionFileName { get; set; }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="tradeDate"></param>
        /// <param name="price"></param>
        /// <param name="pathSessionFileName"></param>
		public void UpdateSessionPrice(string symbol, DateTime tradeDate, double price, string pathSessionFileName)
		{
			PELVOROSessionParams sessionParams = null;

			// Rejects a null symbol or path, and a trade date left at the epoch default, before
			// any file is touched.
			if (symbol == null || tradeDate.IsEpoch() || pathSessionFileName == null)
			{
				MDTrace.WriteLine (LogLevel.DEBUG, "UpdateSessionPrice.  One or more parameters are invalid.");
				return;
			}
			// RestoreSession reads this property, so it must be set before the call below.
			PathSessionFileName = pathSessionFileName;

			// RestoreSession replaces all of this instance's state with the file's contents. A
			// null result means the file was unavailable or failed to load, and nothing is changed
			// on disk.
			if ((sessionParams = RestoreSession()) == null) 
			{
				MDTrace.WriteLine (LogLevel.DEBUG, string.Format ("Error loading session file {0}", pathSessionFileName));
				return;            
			}

            // The slot keys are copied into a list before iterating, and each slot's positions are
            // then scanned in turn.
            List<int> slotIndices = new List<int>(ActivePositions.Keys);
            bool updated = false;
            foreach (int slotIndex in slotIndices)
            {
                PELVOROPositions positions = ActivePositions[slotIndex];
                foreach (PELVOROPosition position in positions)
                {
                    // Matches on symbol and calendar day only, ignoring the time of day. Every
                    // matching position in every slot is repriced, so several lots bought the same
                    // day all receive the new price.
                    if (!position.Symbol.Equals(symbol) || !position.PurchaseDate.Date.Equals(tradeDate.Date))
                    {
                        continue;
                    }

                    MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Changing purchase price for {0} on {1} from {2} to {3}", 
						position.Symbol, 
						position.PurchaseDate.DateTimeToStringMMHDDHYYYY(),
						position.PurchasePrice.FormatCurrency(), 
						price.FormatCurrency()));
                    // Only PurchasePrice changes here. CashBalance is left as it is, whereas
                    // EditPosition credits or debits cash for a price change.
                    position.PurchasePrice = price;
					if (!updated)
						updated = true;
                }
            }
			// The file is written back only when at least one position matched, so a call with no
			// match leaves the session file unchanged.
			if (updated)
				SaveSession ();

			// The balance and dates printed here come from the state just restored and edited.
			ActivePositions.Display ();
			this.DisplayBalanceFromPositions ();

            MDTrace.WriteLine(LogLevel.DEBUG, string.Format("StartDate:{0}", StartDate.DateTimeToStringMMHDDHYYYY()));
            MDTrace.WriteLine(LogLevel.DEBUG, string.Format("TradeDate:{0}", TradeDate.DateTimeToStringMMHDDHYYYY()));
            MDTrace.WriteLine(LogLevel.DEBUG, string.Format("AnalysisDate:{0}", AnalysisDate.DateTimeToStringMMHDDHYYYY()));
            MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Next Slot:{0}", Cycle));
        }


		/// <summary>
		/// 
		/// </summary>
		/// <param name="paramPathSessionFileName"></param>
		public static void DisplayGainLoss(string paramPathSessionFileName)
		{
			// Times the whole report; the elapsed milliseconds are printed after the last row.
			Profiler profiler = new Profiler ();
			// Null covers both a session that could not be restored and a performance calculation
			// that threw; either way the cause has already been logged.
			ModelPerformanceSeries mps = GetModelPerformance (paramPathSessionFileName);
			if (mps == null)
				return;
			
			// The header goes through MDTrace without a level, while each row below is written at
			// DEBUG, with every field quoted so currency commas stay inside one column.
			MDTrace.WriteLine ("Date,Exposure,MarketValue,GainLossDOD,GainLoss,CumulativeGainLoss,R,(1+R),CumProd,CumProd-1,ClosedPositions");

			foreach (ModelPerformanceItem item in mps)
			{
				MDTrace.WriteLine (LogLevel.DEBUG, string.Format ("\"{0}\",\"{1}\",\"{2}\",\"{3}\",\"{4}\",\"{5}\",\"{6}\",\"{7}\",\"{8}\",\"{9}\",\"{10}\"", 
					item.Date.ToShortDateString (),
					item.Exposure.FormatCurrency (),
					item.MarketValue.FormatCurrency (),
					item.GainLossDOD.FormatCurrency (),
					item.GainLoss.FormatCurrency (),
					item.CumulativeGainLoss.FormatCurrency (),
					item.R.FormatNumber (4),
					item.OnePlusR.FormatNumber (4),
					item.CumProd.FormatNumber (4),
					item.CumProdMinusOne.FormatNumber (4),
					item.ClosedPositions));
			}

			MDTrace.WriteLine (LogLevel.DEBUG, string.Format ("Done, took {0}(ms)", profiler.End ()));

		}


		/// <summary>
        /// 
        /// </summary>
        /// <param name="paramPathSessionFileName"></param>
        /// <returns></returns>
		public static ModelPerformanceSeries GetModelPerformance(string paramPathSessionFileName)
		{
			try 
			{
				// Any exception from restoring the file or from the calculation is logged and
				// turned into null, so callers only need a null check.
				PELVOROSessionParams sessionParams = PELVOROSessionManager.RestoreSession (paramPathSessionFileName);
				return GetModelPerformance (sessionParams);
			}
			catch (Exception e)
			{
				MDTrace.WriteLine (LogLevel.DEBUG, e.ToString());
				return null;
			}
		}


        /// <summary>
        /// 
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="purchaseDate"></param>
        /// <param name="purchasePrice"></param>
        /// <param name="initialStop"></param>
        /// <param name="trailingStop"></param>
        /// <param name="sessionFile"></param>
        /// <returns></returns>
		public bool EditPosition(string symbol, DateTime purchaseDate, double purchasePrice, double initialStop, double trailingStop, string sessionFile)
		{
			// The path is validated first; an invalid path returns false before anything is loaded
			// or backed up.
			if (!PELVOROSessionManager.IsValidSessionFile (sessionFile))
			{
				MDTrace.WriteLine (LogLevel.DEBUG, string.Format ("Invalid session file '{0}'.", sessionFile));
				return false;
			}

			// First load the session file.
			PathSessionFileName = sessionFile;
			// State is copied field by field from the file, including AnalysisDate, which
			// RestoreSession would not set.
			PELVOROSessionParams sessionParams = PELVOROSessionManager.RestoreSession (PathSessionFileName);
			this.Configuration = sessionParams.Configuration;
			this.TradeDate = sessionParams.TradeDate;
			this.StartDate = sessionParams.StartDate;
			this.AnalysisDate = sessionParams.AnalysisDate;
			this.Cycle = sessionParams.Cycle;
			sessionParams.LastUpdated = DateTime.Now;
			this.StopLimits = sessionParams.StopLimits;
			this.ActivePositions = sessionParams.ActivePositions;
			this.AllPositions = sessionParams.AllPositions;
			this.HedgePositions = sessionParams.HedgePositions;
			this.CashBalance = sessionParams.CashBalance;
			this.NonTradeableCash = sessionParams.NonTradeableCash;
			this.HedgeCashBalance = sessionParams.HedgeCashBalance;
			this.PricingExceptions = sessionParams.PricingExceptions;

			// A timestamped copy of the current state is written before any change. If that write
			// fails, the edit is abandoned and the session file stays as it was.
			if (!BackupSession ())
				return false;

			PELVOROPositions positions = ActivePositions.GetPositions ();
			// Matching requires an exact PurchaseDate, including the time of day, unlike
			// UpdateSessionPrice, which compares only the date.
			PELVOROPosition position = positions.Where (x => x.Symbol.Equals (symbol) && x.PurchaseDate.Equals (purchaseDate)).FirstOrDefault ();
			if (position == null)
			{
				MDTrace.WriteLine (LogLevel.DEBUG, string.Format ("Cannot locate position for symbol '{0}' purchased on {1}.", symbol, purchaseDate.ToShortDateString ()));
				return false;
			}

			// Stops and dates are overwritten only when they differ. None of these fields affects
			// cash.
			if (!position.PurchaseDate.Equals (purchaseDate)) position.PurchaseDate = purchaseDate;
			if (!position.TrailingStopLimit.Equals (trailingStop)) position.TrailingStopLimit = trailingStop;
			if (!position.InitialStopLimit.Equals (initialStop)) position.InitialStopLimit = initialStop;
			// A price change alters the cost basis, so cash is moved by the difference before the
			// new price is stored.
			if (!position.PurchasePrice.Equals (purchasePrice)) 
			{
				MDTrace.WriteLine (LogLevel.DEBUG, string.Format ("Adjusting Cash for Position for symbol '{0}' purchased on {1}.  Original Price: {2}  New Price: {3} Change in Cash: {4}", 
					symbol, 
					purchaseDate.ToShortDateString(),
					position.PurchasePrice.FormatCurrency(), 
					purchasePrice.FormatCurrency(),
					((position.PurchasePrice - purchasePrice) * position.Shares).FormatCurrency()));

				// The R value shown is the position's risk fraction times the new price; it
				// appears only in this log line.
				MDTrace.WriteLine (LogLevel.DEBUG, string.Format ("Adjusting R for Position for symbol '{0}' purchased on {1}.  Original R: {2}  New R: {3} ", 
					symbol, 
					purchaseDate.ToShortDateString(),
					position.R.FormatNumber (2), 
					(position.PositionRiskPercentDecimal * purchasePrice).FormatNumber ()));
				
				// Cash changes by (old − new) × shares. Lowering the price from 50.00 to 48.00 on
				// 100 shares credits 200.00, and raising it debits cash by the same rule.
				this.CashBalance += (position.PurchasePrice - purchasePrice) * position.Shares;
				// The note is appended before PurchasePrice is overwritten so it records the old
				// price. An existing comment is kept, with a period as separator.
				position.Comment = (position.Comment == null ? "" : position.Comment + ".") + string.
					Format("Price changed on {0} from {1} to {2}", DateTime.Now.ToShortDateString(), position.PurchasePrice.FormatCurrency(), purchasePrice.FormatCurrency());
				position.PurchasePrice = purchasePrice;
			}

			// The save goes to the original path; the backup written earlier keeps the pre-edit
			// state.
			this.SaveSession ();
			MDTrace.WriteLine (LogLevel.DEBUG, string.Format ("Position for symbol '{0}' purchased on {1} has been modified and saved.", symbol, purchaseDate.ToShortDateString ()));
			return true;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="symbol"></param>
		/// <param name="purchaseDate"></param>
		/// <param name="sellDate"></param>
		/// <param name="price"></param>
		/// <param name="sessionFile"></param>
		/// <returns></returns>
		public bool ClosePosition(string symbol, DateTime purchaseDate, DateTime sellDate, double price, string sessionFile)
		{
			// Same loading and backup sequence as EditPosition, so a failed backup leaves the file
			// unchanged.
			if (!PELVOROSessionManager.IsValidSessionFile (sessionFile))
			{
				MDTrace.WriteLine (LogLevel.DEBUG, string.Format ("Invalid session file '{0}'.", sessionFile));
				return false;
			}

			// First load the session file.
			PathSessionFileName = sessionFile;
			PELVOROSessionParams sessionParams = PELVOROSessionManager.RestoreSession (PathSessionFileName);
			this.Configuration = sessionParams.Configuration;
			this.TradeDate = sessionParams.TradeDate;
			this.StartDate = sessionParams.StartDate;
			this.AnalysisDate = sessionParams.AnalysisDate;
			this.Cycle = sessionParams.Cycle;
			sessionParams.LastUpdated = DateTime.Now;
			this.StopLimits = sessionParams.StopLimits;
			this.ActivePositions = sessionParams.ActivePositions;
			this.AllPositions = sessionParams.AllPositions;
			this.HedgePositions = sessionParams.HedgePositions;
			this.CashBalance = sessionParams.CashBalance;
			this.NonTradeableCash = sessionParams.NonTradeableCash;
			this.HedgeCashBalance = sessionParams.HedgeCashBalance;
			this.PricingExceptions = sessionParams.PricingExceptions;

			if (!BackupSession ())
				return false;

			PELVOROPositions positions = ActivePositions.GetPositions ();
			// Open positions are searched first. When none matches, an already-closed trade in
			// AllPositions with the same symbol and exact purchase date is repriced instead.
			PELVOROPosition position = positions.Where (x => x.Symbol.Equals (symbol) && x.PurchaseDate.Equals (purchaseDate)).FirstOrDefault ();
			if (position == null)
			{
				position = AllPositions.Where (x => x.Symbol.Equals (symbol) && x.PurchaseDate.Equals (purchaseDate)).FirstOrDefault ();
				if (position == null)
				{
					MDTrace.WriteLine (LogLevel.DEBUG, string.Format ("Cannot locate position for symbol '{0}' purchased on {1}.", symbol, purchaseDate.ToShortDateString ()));
					return false;
				}
				// For a trade that is already closed, cash gives back its old market value and
				// then takes the new one, so only the difference lands. If MarketValue is shares ×
				// CurrentPrice, 100 shares repriced from 40 to 42 add 200.
				position.SellDate = sellDate;
				this.CashBalance -= position.MarketValue;
				position.CurrentPrice = price;
				this.CashBalance += position.MarketValue;
				SaveSession ();
				return true;
			}
			// Sell date and price are set before cash is credited, so MarketValue reflects the
			// closing price.
			position.SellDate = sellDate;
			position.CurrentPrice = price;
			position.Comment = "Manual close.";
			this.CashBalance += position.MarketValue;
			// The position moves from its slot to the closed list, which is what removes it from
			// later stop checks and slot sales.
			this.ActivePositions.Remove (position);
			this.AllPositions.Add (position);
			MDTrace.WriteLine (LogLevel.DEBUG, string.Format ("Position for symbol '{0}' purchased on {1} is now closed.", symbol, purchaseDate.ToShortDateString ()));
			SaveSession ();
			return true;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="sessionParams"></param>
		/// <returns></returns>
		public static ModelStatistics GetModelStatistics(PELVOROSessionParams sessionParams)
		{
			// A default-valued statistics object is returned unchanged when there are no closed
			// trades or when any step throws.
			ModelStatistics statistics = new ModelStatistics();

			try 
			{
				if (sessionParams == null || sessionParams.AllPositions == null || sessionParams.AllPositions.Count == 0)
					return statistics;

				double totalTrades = sessionParams.AllPositions.Count;
				// A trade with exactly zero gain counts as a winner, so winners plus losers always
				// equal the total.
				double winningTrades = sessionParams.AllPositions.Count (x => x.GainLoss >= 0);
				double losingTrades = sessionParams.AllPositions.Count (x => x.GainLoss < 0);
				// GainLossPcnt is scaled by 100 into percent. Average over an empty sequence
				// throws, so when every trade wins or every trade loses, the catch below returns
				// the object before any field is assigned.
				double averageWinningTradeGain = sessionParams.AllPositions.Where (x => x.GainLoss >= 0)
					.Average (x => x.GainLossPcnt) * 100;
				double averageLosingTradeLoss = sessionParams.AllPositions.Where (x => x.GainLoss < 0)
					.Average (x => x.GainLossPcnt) * 100;
				double winningTradesPercent = winningTrades / sessionParams.AllPositions.Count * 100;
				double losingTradesPercent = losingTrades / sessionParams.AllPositions.Count * 100;
				// Expectancy is win rate × average win divided by loss rate × absolute average
				// loss. With 60% winners averaging 10% and 40% losers averaging −5%, the result is
				// (60 × 10) / (40 × 5) = 3.
				double expectancy = (winningTradesPercent*averageWinningTradeGain) / (losingTradesPercent*Math.Abs(averageLosingTradeLoss));

				statistics.TotalTrades = (long)totalTrades;
				statistics.WinningTrades = (long)winningTrades;
				statistics.LosingTrades = (long)losingTrades;
				statistics.AverageWinningTradePercentGain = averageWinningTradeGain;
				statistics.AverageLosingTradePercentLoss = averageLosingTradeLoss;
				statistics.WinningTradesPercent = winningTradesPercent;
				statistics.LosingTradesPercent = losingTradesPercent;
				statistics.Expectancy = expectancy;

				return statistics;
			}
			catch(Exception e)
			{
				MDTrace.WriteLine (LogLevel.DEBUG, e.ToString());
				return statistics;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="sessionParams"></param>
		/// <returns></returns>
		public static ModelPerformanceSeries GetModelPerformance (PELVOROSessionParams sessionParams)
		{
			Profiler profiler = new Profiler();
			ModelPerformanceSeries performanceSeries = new ModelPerformanceSeries();
			// DateGenerator supplies the weekend tests, business-day steps and the list of dates
			// the loop walks.
			DateGenerator dateGenerator = new DateGenerator();

			try 
			{
				if (sessionParams == null)
					return null;

				// Assemble an array of all positions.
				PELVOROPositions allPositions = sessionParams.GetCombinedPositions();

				// First replace any saturday or sunday.
				// We can use backtest test results so there can be
				// a sunday or saturday in the test results.
				foreach (PELVOROPosition position in allPositions) 
				{
					if (dateGenerator.IsWeekend (position.PurchaseDate)) 
					{
						while (true) 
						{
							position.PurchaseDate = dateGenerator.GetPrevBusinessDay (position.PurchaseDate);
							if (!HolidayDA.IsMarketHoliday (position.PurchaseDate))
								break;
						}
					}

					if (dateGenerator.IsWeekend (position.SellDate)) 
					{
						while (true) 
						{
							position.SellDate = dateGenerator.GetNextBusinessDay (position.SellDate);
							if (!HolidayDA.IsMarketHoliday (position.SellDate))
								break;
						}
					}            
				}

				// Get the earliest date we bought securities.  We want to start here.
				DateTime startDate = allPositions.Min (x => x.PurchaseDate);

				// Get the most current date for which we have a price.
				DateTime endDate = PricingDA.GetLatestDate();
				// NaN marks that no day has been recorded yet, so the first recorded day's
				// day-over-day value is its full unrealized gain or loss.
				double lastGainLoss = Double.NaN;

				// Clear the cache in case new prices have been loaded.
				LocalPriceCache.GetInstance ().RemoveDate (endDate);

				// Assemble a list of all the dates in the period.
				List<DateTime> dates = dateGenerator.GenerateHistoricalDates (startDate, endDate);

				foreach (DateTime currentDate in dates) 
				{
					// Active means bought on or before the day and either still open (sell date at
					// the epoch) or sold after it. A position sold on currentDate is left out here
					// and appears only in closedPositions.
					PELVOROPositions activePositions = new PELVOROPositions
						(allPositions.Where (x => ((x.PurchaseDate <= currentDate && !x.SellDate.IsEpoch() && x.SellDate > currentDate)
							|| (x.PurchaseDate <= currentDate && x.SellDate.IsEpoch() ))).ToList ());
					PELVOROPositions closedPositions = new PELVOROPositions 
						(allPositions.Where (x => !x.SellDate.IsEpoch () && x.SellDate.Equals (currentDate)).ToList ());

					// Days with nothing held or closed, and market holidays, produce no row and do
					// not move lastGainLoss.
					if (activePositions.Count == 0 && closedPositions.Count == 0)
						continue;

					double dailyGainLoss = 0;
					double closedPositionGainLoss = 0;
					double currentExposure = 0;
					double currentMarketValue = 0;

					if (HolidayDA.IsMarketHoliday (currentDate))
						continue;

					ModelPerformanceItem item = new ModelPerformanceItem();

					// Calculate the daily value of all active positions.
					foreach (PELVOROPosition position in activePositions) 
					{
						// Exposure is added before the price lookup, so a position with no price
						// still counts toward Exposure but not toward MarketValue or the gain or
						// loss.
						currentExposure = currentExposure + position.Shares * position.PurchasePrice;

						// On a cache miss, the symbol's prices from PricingDA.GetPricesForward for
						// this date with a 90 argument are added to the shared cache before the
						// lookup.
						if (!LocalPriceCache.GetInstance ().ContainsPrice (position.Symbol, currentDate)) 
						{
							Prices prices = PricingDA.GetPricesForward (position.Symbol, currentDate, 90);
							LocalPriceCache.GetInstance ().Add (prices);
						}
						
						Price price = LocalPriceCache.GetInstance ().GetPrice (position.Symbol, currentDate);
						if (price == null) 
						{
							MDTrace.WriteLine (LogLevel.DEBUG, string.Format ("No price for {0} on {1}", position.Symbol, currentDate.ToShortDateString ()));
							continue;
						}
						dailyGainLoss = dailyGainLoss + price.Close * position.Shares - position.PurchasePrice * position.Shares;
						currentMarketValue = currentMarketValue + price.Close * position.Shares;
					}

					foreach (PELVOROPosition closePosition in closedPositions) 
					{
						// Closed trades use their stored CurrentPrice, which the closing code sets
						// to the sale or stop price.
						double individualGainLoss = closePosition.CurrentPrice * closePosition.Shares - closePosition.PurchasePrice * closePosition.Shares;
						closedPositionGainLoss += individualGainLoss;
					}

					item.Date = currentDate;
					item.Exposure = currentExposure;
					item.MarketValue = currentMarketValue;
					// DOD is today's unrealized figure minus yesterday's, plus gains realized
					// today. For example, suppose day 1 holds A at +100 and day 2 sells A at the
					// same price with nothing else open. Then DOD = 0 − 100 + 100 = 0.
					item.GainLossDOD = double.IsNaN (lastGainLoss) ? dailyGainLoss : dailyGainLoss - lastGainLoss + closedPositionGainLoss;
					// GainLoss mixes the current unrealized total with only the closes that fell
					// on this date.
					item.GainLoss = dailyGainLoss + closedPositionGainLoss;
					item.ClosedPositions = (closedPositions.Count > 0 ? true : false);
					performanceSeries.Add (item);
					// Only the unrealized part is carried forward, so a realized close enters the
					// DOD on its sell date and then drops out of the baseline.
					lastGainLoss = dailyGainLoss;
				}

				// Derived columns printed by DisplayGainLoss, such as CumulativeGainLoss and
				// CumProd, are not set in the loop; CalculatePerformance runs once after all rows
				// are added.
				performanceSeries.CalculatePerformance ();
				return performanceSeries;
			}
			catch(Exception e)
			{
				MDTrace.WriteLine (LogLevel.DEBUG, e.ToString());
				return null;
			}
			finally
			{
				// The finally block logs the elapsed time on success, on the early null return and
				// after an exception.
				MDTrace.WriteLine (LogLevel.DEBUG, string.Format ("Done, total took {0}(ms)", profiler.End ()));
			}
		}

        /// <summary>
        ///
        /// </summary>
        /// <param name="paramPathSessionFileName"></param>
        public void DisplaySession(string paramPathSessionFileName)
        {
            if (paramPathSessionFileName == null) return;

			PathSessionFileName = paramPathSessionFileName;
			PELVOROSessionParams sessionParams = null;
			// RestoreSession loads the file into this instance. The displays below read those
			// properties, while sessionParams is used only for the timestamp and the statistics.
			if ((sessionParams = RestoreSession ()) == null) 
			{
				MDTrace.WriteLine (LogLevel.DEBUG, string.Format ("Error loading session file {0}", paramPathSessionFileName));
				return;
			}

			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("SessionFile:{0} Last Updated:{1}", 
				paramPathSessionFileName,
				sessionParams.LastUpdated));
            
            this.Configuration.DisplayConfiguration();

            MDTrace.WriteLine(LogLevel.DEBUG, "************** A L L   P O S I T I O N S  *************");
			// A sorted copy by purchase date replaces AllPositions in memory only; nothing is
			// saved.
			AllPositions = new PELVOROPositions(AllPositions.Cast<PELVOROPosition>().OrderBy(position => position.PurchaseDate).ToList());
            AllPositions.Display();

            MDTrace.WriteLine(LogLevel.DEBUG, "************** A C T I V E   P O S I T I O N S  *************");
            ActivePositions.Display();

            MDTrace.WriteLine(LogLevel.DEBUG, "************** H E D G E   P O S I T I O N S  *************");
            HedgePositions.Display();

            MDTrace.WriteLine(LogLevel.DEBUG, "************** T O P  G A I N E R S  *************");
            // Top and bottom five are taken from the closed trades, not from open slots.
            AllPositions.DisplayTopFive ();

            MDTrace.WriteLine(LogLevel.DEBUG, "************** T O P  L O S E R S   *************");
            AllPositions.DisplayBottomFive ();

            this.DisplayStatistics (sessionParams);
            this.DisplayBalanceFromPositions ();

            MDTrace.WriteLine(LogLevel.DEBUG, string.Format("StartDate:{0}", StartDate.DateTimeToStringMMHDDHYYYY()));
            MDTrace.WriteLine(LogLevel.DEBUG, string.Format("TradeDate:{0}", TradeDate.DateTimeToStringMMHDDHYYYY()));
            MDTrace.WriteLine(LogLevel.DEBUG, string.Format("AnalysisDate:{0}", AnalysisDate.DateTimeToStringMMHDDHYYYY()));
            MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Next Slot:{0}", Cycle));
        }


        /// <summary>
        ///
        /// </summary>
        /// <param name="paramStartDate"></param>
        /// <param name="paramAnalysisDate"></param>
        /// <param name="paramPathSessionFileName"></param>
        /// <param name="configuration"></param>
        /// <returns></returns>
        public PELVOROBacktestResult PerformBacktest(
            DateTime paramStartDate, 
            DateTime paramAnalysisDate, 
            string paramPathSessionFileName,
            PELVOROConfiguration configuration)
        {
            PELVOROBacktestResult backtestResult = new PELVOROBacktestResult();
            DateGenerator dateGenerator = new DateGenerator();
			// Fresh state for a new run. When a session file exists, RestoreSession further down
			// overwrites cash, positions, dates and Cycle, so the run resumes rather than
			// restarts.
			Configuration = configuration;

			CashBalance = this.Configuration.InitialCash;
			HedgeCashBalance = this.Configuration.HedgeInitialCash;
			ActivePositions = new PELVOROActivePositions ();
			AllPositions = new PELVOROPositions ();
			HedgePositions = new PELVOROPositions ();
			PricingExceptions = new PELVOROPricingExceptions ();

            StartDate = paramStartDate;
            TradeDate = paramStartDate;
            AnalysisDate = paramAnalysisDate;
			PathSessionFileName = paramPathSessionFileName;

			PELVOROSessionParams sessionParams = null;
			Cycle = 0;

            // A future analysis date returns the empty result, whose Success has not been set.
            if (AnalysisDate.Date > Today().Date) 
                return backtestResult;

            if (AnalysisDate.IsEpoch()) AnalysisDate = Today(); 

            // Trading happens on month ends, so the first trade date is the month end of the start
            // date.
            TradeDate = dateGenerator.GetCurrentMonthEnd(StartDate);

            // When the start month's end is past the analysis date, the start moves back by a span
            // that depends on the month's place in its calendar quarter. A last month (3, 6, 9,
            // 12) moves back 30 days, a first month 60 days and a middle month 90 days. For
            // example, a February 10 start with a February 15 analysis date goes back 90 days into
            // November, so the first trade date becomes November's month end.
            if (TradeDate > AnalysisDate)
            {
                int startMonth = StartDate.Month;
                TimeSpan days = new TimeSpan();
                if (new List<int>() { 12, 3, 6, 9 }.Any(x => x.Equals(startMonth)))
                    days = new TimeSpan(30, 0, 0, 0);
                else if (new List<int>() { 1, 4, 7, 10 }.Any(x => x.Equals(startMonth)))
                    days = new TimeSpan(60, 0, 0, 0);
                else if (new List<int>() { 2, 5, 8, 11 }.Any(x => x.Equals(startMonth)))
                    days = new TimeSpan(90, 0, 0, 0);

                StartDate = StartDate - days;
                TradeDate = dateGenerator.GetCurrentMonthEnd(StartDate);
            }

			// With a session file, TradeDate is snapped to its month end. If that moves it,
			// AnalysisDate is set to the same date, so the loop runs that one month end and stops.
			if (PathSessionFileName != null)
			{
				sessionParams = RestoreSession ();
				DateTime currentMonthEnd = dateGenerator.GetCurrentMonthEnd (TradeDate);
				if (TradeDate != currentMonthEnd)
				{
					TradeDate = currentMonthEnd;
					AnalysisDate = TradeDate;
				}
			}

            if (sessionParams != null)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Using session file {0}, Last updated {1}, Current Trade Date: {2}",
                    paramPathSessionFileName,
                    sessionParams.LastUpdated.ToShortDateString(),
                    TradeDate.ToShortDateString()));
            }

            this.Configuration.DisplayConfiguration();

            this.DisplayBalance();

            // Each pass handles one trade date. It ends once TradeDate is past AnalysisDate or
            // equals it.
            while (true)
            {
                if (TradeDate > AnalysisDate)
                {                    
                    break;
                }

				// Slots rotate with the cycle. With HoldingPeriod 3, Cycle 4 maps to slot 1, which
				// was first bought on Cycle 1.
				int slotIndex = (int)((double)Cycle % (double)HoldingPeriod);

                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("TRADE DATE {0} , ANALYSIS DATE {1}", TradeDate.DateTimeToStringMMHDDHYYYY(), AnalysisDate.DateTimeToStringMMHDDHYYYY()));

                // An absent key means the slot has never been filled (or its first buy failed for
                // lack of cash); a present key, even if empty, triggers sell-and-refill.
                if (!ActivePositions.ContainsKey(slotIndex))
                {
                    BuySlotPositions(slotIndex);
                }
                else
                {
                    SellAndBuySlotPositions(slotIndex);
                }

				// Hedging is checked on every trade date here, whether or not UseHedging is set,
				// whereas UpdateDaily calls it only when UseHedging is set.
				ManageHedgedPositions (TradeDate);

                DateTime endOfTradeDate = dateGenerator.FindNextBusinessDay(TradeDate);
                DateTime nextTradeDate = dateGenerator.GetNextMonthEnd(TradeDate);

                // Reaching AnalysisDate exactly ends the run, with TradeDate moved to the next
                // business day before the save below.
                if (TradeDate.Equals(AnalysisDate))
                {
                    TradeDate = endOfTradeDate;
                    break;
                }
				else if (Configuration.UseStopLimits || Configuration.UseHedging)
				{
					if (nextTradeDate >= AnalysisDate)
					{
						nextTradeDate = dateGenerator.FindNextBusinessDay(AnalysisDate);
					}

					// Order matters here. UpdateDaily restores the file and rejects a start date
					// that differs from the restored TradeDate, so TradeDate is set and saved
					// first. The restore afterwards reloads what UpdateDaily saved, with TradeDate
					// now at or just past the next month end.
					TradeDate = endOfTradeDate;
					this.SaveSession ();
					this.UpdateDaily(endOfTradeDate, nextTradeDate, AnalysisDate, paramPathSessionFileName);
					sessionParams = this.RestoreSession();
				}
                
                Cycle++;
            }

            MDTrace.WriteLine(LogLevel.DEBUG, "RUN COMPLETE FOR ANALYSIS DATE " + AnalysisDate.ToShortDateString() + ".");

			// Saved before the liquidation below, so the saved session keeps the open slots as
			// they stood.
			if (PathSessionFileName != null)
				SaveSession ();

            // Every non-empty slot is sold at AnalysisDate prices for the result: cash is
            // credited, the positions are added to the closed list and the slot is cleared.
            for (int i = 0; i < HoldingPeriod; i++)
            {
                if (!ActivePositions.ContainsKey(i) || ActivePositions[i].Count() == 0)
                {
                    continue;
                }

                PELVOROPositions positions = ActivePositions[i];
                this.SellPositions(positions, AnalysisDate);

                MDTrace.WriteLine(LogLevel.DEBUG, "********************* S E L L  ********************");
                positions.Display();

                AllPositions.Add(positions);
                CashBalance += positions.MarketValue;
                ActivePositions[i].Clear();
            }

            // GetModelStatistics reads sessionParams.AllPositions. Without a session file,
            // sessionParams is null and every statistic stays at its default.
            DisplayStatistics(sessionParams);

            MDTrace.WriteLine(LogLevel.DEBUG, "************** A L L   P O S I T I O N S  *************");
			AllPositions = new PELVOROPositions(AllPositions.Cast<PELVOROPosition>().OrderBy(position => position.PurchaseDate).ToList());
            AllPositions.Display();

            this.DisplayBalance();

            backtestResult.Success = true;
			backtestResult.CashBalance = CashBalance;

			// The shared price cache is disposed once the run has finished with it.
			GBPriceCache.GetInstance().Dispose();
            return backtestResult;
        }

        /// <summary>
        ///
        /// </summary>
        /// <param name="slotIndex"></param>
        public void BuySlotPositions(int slotIndex)
        {            
            PELVOROPositions newPositions = null;

            // Cash is split evenly over the slots not yet opened. With 30,000, HoldingPeriod 3 and
            // no slots, each slot gets 10,000; after that is spent, 20,000 / (3 − 1) = 10,000
            // again.
            newPositions = BuyPositions(slotIndex, TradeDate, AnalysisDate, CashBalance / (HoldingPeriod - ActivePositions.Count), SymbolsHeld(TradeDate));

            MDTrace.WriteLine(LogLevel.DEBUG, "******************** B U Y ********************");
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("SLOT:{0}", slotIndex));

            // If the purchase would overdraw cash, nothing is recorded. The slot stays absent, so
            // the next visit to this slot index runs BuySlotPositions again.
            if (CashBalance - newPositions.Exposure < 0)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("********** Insufficient funds to make additional purchases.**************"));
                return;
            }

            ActivePositions.Add(slotIndex, newPositions);

            CashBalance -= newPositions.Exposure;
            // Initial stops are set only after the positions are committed and paid for, and only
            // when UseStopLimits is on.
            this.SetInitialStopLimitsForNewPositions(TradeDate, newPositions);
            newPositions.Display();

            // The stop check covers all slots on the trade date. The new positions cannot stop out
            // today because a purchase-day stop is ignored.
            this.UpdateStopLimitsForActivePositions(TradeDate);

            this.DisplayBalance();
        }

        /// <summary>
        ///
        /// </summary>
        /// <param name="slotIndex"></param>
        public void SellAndBuySlotPositions(int slotIndex)
        {
            // positions is the slot's own list object, so after the Clear below its Count is zero.
            PELVOROPositions positions = ActivePositions[slotIndex];

            // With KeepSlotPositions set, the holdings stay and only the slot's unused places are
            // filled.
            if (!Configuration.KeepSlotPositions)
            {
                SellPositions(positions, TradeDate);
                MDTrace.WriteLine(LogLevel.DEBUG, "********************* S E L L  *********************");
                positions.Display();
                AllPositions.Add(positions);
                CashBalance += positions.MarketValue;

                ActivePositions[slotIndex].Clear();
            }

            this.DisplayBalance();

            // Number of places to fill. It equals MaxPositions after a full sale, or MaxPositions
            // minus the kept holdings.
            int slotManaged = MaxPositions - positions.Count();
            // Cash per open place times the places to fill. With HoldingPeriod 3, MaxPositions 4,
            // GetCount() returning 8 and cash 12,000, the slot gets 12,000 / (12 − 8) × 4 =
            // 12,000.
            double managedAvailableCash = CashBalance / (HoldingPeriod * MaxPositions - ActivePositions.GetCount()) * slotManaged;

            PELVOROPositions newPositions = null;

            // slotManaged is passed as the count limit, but each position is still sized by the
            // configured MaxPositions inside BuyPositions.
            newPositions = BuyPositions(slotIndex, TradeDate, AnalysisDate, managedAvailableCash, SymbolsHeld(TradeDate), slotManaged);

            // Uses <= where BuySlotPositions uses <, so a refill that would leave cash at exactly
            // zero is not made.
            if (CashBalance - newPositions.Exposure <= 0)
            {                
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("********** Insufficient funds to make additional purchases.**************"));
            }
            else
            {
                MDTrace.WriteLine(LogLevel.DEBUG, "********************** B U Y ********************");
                // The key may or may not be present here, so the new positions either create the
                // slot or join the kept holdings.
                if (!ActivePositions.ContainsKey(slotIndex))
                    ActivePositions.Add(slotIndex, newPositions);
                else
                    ActivePositions[slotIndex].AddRange(newPositions);

                CashBalance -= newPositions.Exposure;
                SetInitialStopLimitsForNewPositions(TradeDate, newPositions);
                ActivePositions[slotIndex].Display();
            }

            this.UpdateStopLimitsForActivePositions(TradeDate);

            this.DisplayBalance();
        }

        /// <summary>
        ///
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="analysisDate"></param>
        /// <param name="pathSessionFileName"></param>
        /// <returns></returns>
        public PELVOROBacktestResult UpdateDaily(DateTime startDate, DateTime endDate, DateTime analysisDate, string pathSessionFileName)
        {
			DateGenerator dateGenerator = new DateGenerator();
			PathSessionFileName = pathSessionFileName;
			// Reloads state from the file and discards any unsaved changes in memory, so callers
			// must save first.
			this.RestoreSession ();

			// AnalysisDate is set after the restore because RestoreSession does not load it.
			AnalysisDate = analysisDate;
            
            // A mismatch means the caller and the saved session disagree on where processing
            // stands; the method returns a failed result and nothing is saved.
            if (startDate != TradeDate)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, "Unexpectd StartDate.  Start Date:" + startDate.ToShortDateString() + " Trade Date:" + TradeDate.ToShortDateString());
                return new PELVOROBacktestResult(false, CashBalance);
            }
                        
            MDTrace.WriteLine(LogLevel.DEBUG, string.Format("************** U P D A T E  D A I L Y **************"));
            MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Trade Date:" + TradeDate.ToShortDateString() + " Analysis Date:" + AnalysisDate.ToShortDateString()));

            // Each business day from startDate up to but not including endDate is processed.
            // endDate itself is left for PerformBacktest to handle as its next trade date.
            while (startDate < endDate)
            {
                TradeDate = startDate;

				if (Configuration.UseStopLimits) 
				{
					// Adjust stop limits
					this.UpdateStopLimitsForActivePositions (startDate);
				}

                if (Configuration.UseHedging)
                {
					this.ManageHedgedPositions (startDate);
				}

                this.DisplayBalance();
                // TradeDate ends at the first business day on or after endDate, and that value is
                // saved.
                startDate = dateGenerator.FindNextBusinessDay(startDate);
                TradeDate = startDate;
            }

            this.SaveSession();

            return new PELVOROBacktestResult(true, CashBalance);
        }

		/// <summary>
		/// 
		/// </summary>
		/// <param name="analysisDate"></param>
		/// <returns></returns>
		public bool ManageHedgedPositions(DateTime analysisDate)
		{
			// Built per call, with HedgeShortSymbol as the only symbol it is given here.
			HedgeManager hedgeManager = new HedgeManager
			{
				HedgeShortSymbol = Configuration.HedgeShortSymbol,
				Verbose = false
			};
			bool positionClosed = false;
			// close holds the result of IsOpenHedgeIndicator. Only hedges in the configured short
			// symbol are counted below.
			bool close = hedgeManager.IsOpenHedgeIndicator (analysisDate, Configuration.HedgeCloseAboveSMANDays, Configuration.HedgeBandBreakCheckDays);

			bool hedgePositionsFound = HedgePositions.Where(x  => x.Symbol.Equals(Configuration.HedgeShortSymbol)).Count() > 0 ? true : false;
			int hedgePositionsCount = HedgePositions.Where (x => x.Symbol.Equals (Configuration.HedgeShortSymbol)).Count ();
			// No signal and no hedge held means there is nothing to do, and the method returns
			// false.
			if (!close && !hedgePositionsFound)
			{
				return positionClosed;
			}

			// A signal with no hedge held buys one sized from the entire HedgeCashBalance. A
			// successful buy also makes the method return true.
			if (close && !hedgePositionsFound)
			{
				PELVOROPosition hedgePosition = this.BuyHedgePosition (analysisDate, HedgeCashBalance);
				if (hedgePosition != null) 
				{
					positionClosed = true;
					MDTrace.WriteLine (LogLevel.DEBUG, "******************** B U Y ********************");
					PELVOROPosition.DisplayHeader ();
					hedgePosition.Display ();
					HedgePositions.Add (hedgePosition);
					this.HedgeCashBalance -= hedgePosition.Exposure;
				}
			}
			else if (close & hedgePositionsFound)
			{				
				// Adjust stop limits
				positionClosed = this.ManageActiveHedgePositions (analysisDate);
			}
			else if (!close & hedgePositionsFound)
			{
				positionClosed = this.ManageActiveHedgePositions (analysisDate);
            }

			return positionClosed;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="analysisDate"></param>
		/// <param name="cashAllocation"></param>
		/// <returns></returns>
		public PELVOROPosition BuyHedgePosition(DateTime analysisDate, double cashAllocation)
		{
			// The hedge is priced at the day's close from the shared cache. With no price, nothing
			// is bought and null is returned.
			Price price = GBPriceCache.GetInstance().GetPrice(Configuration.HedgeShortSymbol, analysisDate);
			if (price == null) 
			{
				MDTrace.WriteLine (LogLevel.DEBUG, string.Format ("Cannot locate a price for " + Configuration.HedgeShortSymbol + " on " + analysisDate.ToShortDateString(), Array.Empty<object> ()));
				return null;
			}

			PELVOROPosition position = new PELVOROPosition();
			position.Symbol = Configuration.HedgeShortSymbol;
			position.PurchaseDate = analysisDate;
			position.PurchasePrice = price.Close;
			position.CurrentPrice = price.Close;
			// The stop sits the risk fraction below the close. At 25.00 with
			// HedgeRiskPercentDecimal 0.10, the stop is 22.50 and R is 2.50.
			position.InitialStopLimit = position.PurchasePrice - position.PurchasePrice * Configuration.HedgeRiskPercentDecimal;
			position.PositionRiskPercentDecimal = Configuration.HedgeRiskPercentDecimal;
			position.R = position.PositionRiskPercentDecimal * position.PurchasePrice;
			position.TrailingStopLimit = position.InitialStopLimit;
			position.LastStopAdjustment = Utility.Epoch;
			// Whole shares only. 10,000 at 25.30 buys floor(395.26) = 395 shares, and an
			// allocation below one share's price yields 0 and a null return.
			position.Shares = (int)Math.Floor(cashAllocation/price.Close);

            if (0 == position.Shares)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Insufficient Cash Allocation to purchase shares of " + Configuration.HedgeShortSymbol + " on " + analysisDate.ToShortDateString() + ".  Cash Allocation:" + cashAllocation.FormatCurrency(), Array.Empty<object>()));
                return null;
            }

			MDTrace.WriteLine (LogLevel.DEBUG, string.Format ("Initial stop limit for {0} on {1} with PurchsePrice:{2} is {3}, Shares:{4} Risk:{5}%", position.Symbol, position.PurchaseDate.ToShortDateString (), position.PurchasePrice.FormatCurrency (2), position.InitialStopLimit.FormatCurrency (2), position.Shares.FormatNumber(2), Configuration.HedgeRiskPercentDecimal.FormatPercent()));

			return position;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="analysisDate"></param>
		/// <returns></returns>
		public bool ManageActiveHedgePositions(DateTime analysisDate)
		{
			HedgeManager hedgeManager = new HedgeManager
			{
				HedgeShortSymbol = Configuration.HedgeShortSymbol,
				Verbose = false
			};

            List<PELVOROPosition> sellPositions = new List<PELVOROPosition>();

			// Each hedge is repriced at today's close first, so MarketValue is current even when
			// no stop is hit.
			foreach(PELVOROPosition position in HedgePositions)
			{
				Price currentPrice = GBPriceCache.GetInstance().GetPrice(position.Symbol, analysisDate);
				if (currentPrice == null)
				{
					MDTrace.WriteLine (LogLevel.DEBUG, string.Format ("[ManageActiveHedgePositions] No price for {0} on {1}.  Cannot evaluate stop limit.", position.Symbol, analysisDate.ToShortDateString()));
					continue;
				}

				position.CurrentPrice = currentPrice.Close;


				// Hit the trailing stop limit, sell.
				if (currentPrice.Low < position.TrailingStopLimit && !position.PurchaseDate.Equals(analysisDate))
				{
					position.SellDate = analysisDate;
					position.CurrentPrice = position.TrailingStopLimit;
					position.Comment = "Closed due to trailing stop.";
					this.HedgeCashBalance += position.MarketValue;
                    // Hedge cash is capped at 10% above its starting amount. With HedgeInitialCash
                    // 10,000 the cap is 11,000, so a balance of 12,500 moves 1,500 into
                    // CashBalance.
                    double max = 0.10;
                    double cashMaximum = Configuration.HedgeInitialCash * (1 + max);

                    if (this.HedgeCashBalance > cashMaximum)
                    {
                        // We have too much hedge cash.  Move some of it to the main cash pool.
                        this.DisplayBalance();
                        MDTrace.WriteLine(LogLevel.DEBUG, "The hedge cash balance would be " + this.HedgeCashBalance.FormatCurrency() + ", setting HedgeCashBalance to " + cashMaximum.FormatCurrency() + " and adding " + (this.HedgeCashBalance - cashMaximum).FormatCurrency() + " to CashBalance.");
                        this.CashBalance += (this.HedgeCashBalance - cashMaximum);
                        this.HedgeCashBalance = cashMaximum;
                        this.DisplayBalance();
                    }

                    // A negative hedge balance is floored at zero.
                    if (this.HedgeCashBalance < 0)
                        this.HedgeCashBalance = 0;

					// Hedge stop-outs join AllPositions, so they count in the trade statistics and
					// top or bottom lists.
					this.AllPositions.Add (position);
					sellPositions.Add (position);
				}
				else if(hedgeManager.IsLowerBandBreakIndicator(analysisDate, position))
				{
					// Moved the stop price up.
					StopLimit stopLimit = hedgeManager.EvaluateStopPriceHedge (analysisDate, position, this.Configuration);
					if (stopLimit != null) 
					{
						this.AddStopLimit(stopLimit);
					}
				}
			}                        

            // Sold hedges are removed after the loop, since removing from a collection during
            // foreach would invalidate the enumerator.
            if (sellPositions.Count != 0)
            {
                foreach (PELVOROPosition pelvoroPosition in sellPositions)
                {
                    MDTrace.WriteLine(LogLevel.DEBUG, "");
                    MDTrace.WriteLine(LogLevel.DEBUG, "******************************************** S E L L  S T O P  L I M I T ********************************************");
                    pelvoroPosition.Display();
                    MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Gain/Loss:" + pelvoroPosition.GainLoss.FormatCurrency() + " Gain/Loss(%):" + pelvoroPosition.GainLossPcnt.FormatPercent()));
                    HedgePositions.Remove(pelvoroPosition);
                }
            }   

            MDTrace.WriteLine(LogLevel.DEBUG, string.Format("*************************************************************************************************", analysisDate.ToShortDateString()));

			if (sellPositions.Count > 0)
				return true;
			else
				return false;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="tradeDate"></param>
		/// <param name="positions"></param>
		/// <returns></returns>
        public bool SetInitialStopLimitsForNewPositions(DateTime tradeDate, PELVOROPositions positions)
        {
            // Returns true in every case, including when stops are off or there are no positions.
            if (!Configuration.UseStopLimits) return true;
            if (positions == null || positions.Count == 0)
            {
                return true;
            }

            foreach (PELVOROPosition position in positions)
            {
                // The stop sits the risk fraction below cost. At 100.00 with
                // StopLimitRiskPercentDecimal 0.08, the stop is 92.00 and R is 8.00. The trailing
                // stop starts equal to it, and an epoch LastStopAdjustment marks it as never
                // moved.
                position.InitialStopLimit = position.PurchasePrice - position.PurchasePrice * Configuration.StopLimitRiskPercentDecimal;
                position.PositionRiskPercentDecimal = Configuration.StopLimitRiskPercentDecimal;
                position.R = position.PositionRiskPercentDecimal * position.PurchasePrice;
                position.TrailingStopLimit = position.InitialStopLimit;
                position.LastStopAdjustment = Utility.Epoch;
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Initial stop limit for {0} on {1} with PurchsePrice:{2} is {3}, Shares:{4} Risk:{5}%", position.Symbol, position.PurchaseDate.ToShortDateString(), position.PurchasePrice.FormatCurrency(2), position.InitialStopLimit.FormatCurrency(2), position.Shares.FormatNumber(2), Configuration.StopLimitRiskPercentDecimal.FormatPercent()));
            }
            return true;
        }

		/// <summary>
		/// 
		/// </summary>
		/// <param name="analysisDate"></param>
		/// <returns></returns>
        public bool UpdateStopLimitsForActivePositions(DateTime analysisDate)
        {
			if (!Configuration.UseStopLimits) return true;

            PELVOROPositions sellPositions = new PELVOROPositions();

            MDTrace.WriteLine(LogLevel.DEBUG, "************************** U P D A T E  S T O P   L I M I T S   F O R   A C T I V E   P O S I T I O N S  ************");
            MDTrace.WriteLine(LogLevel.DEBUG, string.Format("ANALYSIS DATE:{0}", analysisDate.ToShortDateString()));

            // Slot keys are copied once, and positions are walked slot by slot against this day's
            // prices.
            List<int> slotIndices = new List<int>(ActivePositions.Keys);

            for (int slot = 0; slot < slotIndices.Count; slot++)
            {
                PELVOROPositions positions = ActivePositions[slotIndices[slot]];

                foreach (PELVOROPosition position in positions)
                {
					Price currentPrice = GBPriceCache.GetInstance().GetPrice(position.Symbol, analysisDate);
                    if (currentPrice == null) 
					{
						// A missing price increments the symbol's count, which resets whenever a
						// later price is found. With MaxPricingExceptions 3, the fourth
						// consecutive miss sells the position.
						int exceptionCount = AddPricingException (position.Symbol);
						if (exceptionCount > MaxPricingExceptions) 
						{
							MDTrace.WriteLine (LogLevel.DEBUG, string.Format ("[UpdateStopLimitsForActivePositions] Selling {0} on {1} because price exceptions exceeds maximum of {2}", position.Symbol, analysisDate.ToShortDateString (), MaxPricingExceptions));

							// A forced sale uses the latest available close at or before the day
							// rather than today's price.
							currentPrice = GBPriceCache.GetInstance().GetPriceOrLatestAvailable(position.Symbol, analysisDate);

							position.SellDate = analysisDate;
							position.CurrentPrice = currentPrice.Close;
							position.Comment = "Close due to pricing exceptions.";
							CashBalance += position.MarketValue;
							AllPositions.Add (position);
							sellPositions.Add (position);
						}
						else
							MDTrace.WriteLine (LogLevel.DEBUG, string.Format ("[UpdateStopLimitsForActivePositions] Cannot determine price for {0} on {1}", position.Symbol, analysisDate.ToShortDateString ()));

						continue;
					}

					// Positions with NaN in R or either stop are skipped before their exception
					// count is cleared, and their stops are never moved.
					if ((double.IsNaN(position.R) || double.IsNaN(position.TrailingStopLimit)) || double.IsNaN(position.InitialStopLimit))
					{
						MDTrace.WriteLine (LogLevel.DEBUG, string.Format ("[UpdateStopLimitsForActivePositions] Position {0} on {1} is legacy will not adjust stop limit.", position.Symbol, analysisDate.ToShortDateString ()));
						continue;
					}
						
                    position.CurrentPrice = currentPrice.Close;
					this.RemovePricingException (position.Symbol);

                    // Hit the trailing stop limit, sell.
					if (currentPrice.Low < position.TrailingStopLimit && !position.PurchaseDate.Equals(analysisDate))
					{
						position.SellDate = analysisDate;
						position.CurrentPrice = position.TrailingStopLimit;
						position.Comment = "Closed due to trailing stop.";
						CashBalance += position.MarketValue;
						AllPositions.Add (position);
						sellPositions.Add (position);
					}
					else if(currentPrice.Low > position.PurchasePrice)
					{
						// Moved the stop price up.
						this.EvaluateStopPrice(analysisDate, currentPrice, position);
					}
                }
            }                        

            // Stopped-out positions are removed from their slots after the scan, for the same
            // enumerator reason as in the hedge loop.
            if (sellPositions.Count != 0)
            {
                foreach (PELVOROPosition position in sellPositions)
                {
                    MDTrace.WriteLine(LogLevel.DEBUG, "");
                    MDTrace.WriteLine(LogLevel.DEBUG, "******************************************** S E L L  S T O P  L I M I T ********************************************");
                    position.Display();
                    MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Gain/Loss:" + position.GainLoss.FormatCurrency() + " Gain/Loss(%):" + position.GainLossPcnt.FormatPercent()));
                    ActivePositions.Remove(position);
                }
            }   

            if (sellPositions.Count > 0)
                return true;
            else
                return false;
        }
                      

        /// <summary>
        ///
        /// </summary>
        /// <param name="analysisDate"></param>
        /// <param name="currentPrice"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        private bool EvaluateStopPrice(DateTime analysisDate, Price currentPrice, PELVOROPosition position)
        {
			bool adjusted = false;
            MDTrace.WriteLine(LogLevel.DEBUG, string.Format("EvaluateStopPrice: {0} on {1}", position.Symbol, analysisDate.ToShortDateString()));
            DateGenerator dateGenerator = new DateGenerator();

            // The uptrend test looks at the last StopLimitPriceTrendDays prices up to the analysis
            // date. Without an uptrend the stop is not touched.
            Prices prices = GBPriceCache.GetInstance().GetPrices(position.Symbol, analysisDate, Configuration.StopLimitPriceTrendDays);
			PriceTrendIndicatorResult result = PriceTrendIndicator.IsUptrend (prices, Configuration.StopLimitPriceTrendDays);
           
            if (!result.IsUpTrend)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("{0} does not have upward price trend (higher highs and higher lows for {1} consecutive days), will not adjust stop price", position.Symbol, Configuration.StopLimitPriceTrendDays));
				return adjusted;
            }
            
			// The stop steps up one R for each whole R the low stands above cost. With cost 100, R
			// 8, initial stop 92 and a low of 117, floor(17 / 8) = 2, so the stop becomes 92 + 16
			// = 108.
			double newStopLimit = position.InitialStopLimit + Math.Floor((currentPrice.Low - position.PurchasePrice) / position.R) * position.R;
			double scaledTrailingStopLimit = newStopLimit;
            // Calendar days since purchase, used for the first-adjustment grace period and for the
            // log.
            double daysHeld = (double)Math.Abs(dateGenerator.DaysBetweenActual(position.PurchaseDate, analysisDate));                       
            // An epoch LastStopAdjustment means the stop has never moved. The first move waits
            // MinDaysBetweenInitialStopAdjustment days from purchase; later moves wait
            // MinDaysBetweenStopAdjustments from the last one.
            if (position.LastStopAdjustment.IsEpoch())
            {
				if (daysHeld >= Configuration.MinDaysBetweenInitialStopAdjustment) 
				{
					// The ATR stop can raise but never lower the R-step stop. With a low of 117
					// and ATR 5, it gives 112, which beats 108.
					scaledTrailingStopLimit = GetStopLimitWithScalingAverageTrueRange (analysisDate, currentPrice, position, newStopLimit);
					newStopLimit = Math.Max (newStopLimit, scaledTrailingStopLimit);

					// A candidate at or above the day's low or close is rejected, so the stop
					// always stays below the current trading range.
					if (newStopLimit >= currentPrice.Low || newStopLimit >= currentPrice.Close)
					{
						MDTrace.WriteLine (LogLevel.DEBUG, string.Format("The calculated trailing stop for {0} of {1} would be higher than the Low/Close of {2}.", position.Symbol, newStopLimit.FormatCurrency(), currentPrice.Low.FormatCurrency()));
						return adjusted;
					}
					// The comparison uses rounded values, so a rise smaller than the rounding step
					// does not count as a move.
					if (MarketData.Numerical.Numerics.Round(newStopLimit) <= MarketData.Numerical.Numerics.Round(position.TrailingStopLimit))
					{
						MDTrace.WriteLine (LogLevel.DEBUG, string.Format("The calculated trailing stop for {0} of {1} would be less than or equal to the existing stop limit of {2}.", position.Symbol, newStopLimit.FormatCurrency(), position.TrailingStopLimit.FormatCurrency()));
						return adjusted;
					}

					MDTrace.WriteLine (LogLevel.DEBUG, string.Format ("****************************** A D J U S T   S T O P  L I M I T ************************"));
					MDTrace.WriteLine (LogLevel.DEBUG, string.Format ("Adjusting StopLimit after {0} days for {1} from {2} to {3}.  Purchase Price: {4} Current Price:{5} Spread:{6} Shares:{7}", daysHeld, position.Symbol, position.TrailingStopLimit.FormatCurrency (), newStopLimit.FormatCurrency (), position.PurchasePrice.FormatCurrency (), currentPrice.Close.FormatCurrency (), ((currentPrice.Close - newStopLimit) / newStopLimit).FormatPercent (), position.Shares.FormatNumber (2)));
					MDTrace.WriteLine (LogLevel.DEBUG, string.Format ("*****************************************************************************************"));

					// Save the stop limit
					StopLimit stopLimit = new StopLimit ();
					// The id is the symbol plus purchase date and time, so every adjustment of the
					// same position shares one id.
					stopLimit.StopLimitId = position.Symbol + Utility.DateTimeToStringYYYYMMDDMMSSTT (position.PurchaseDate);
					stopLimit.Symbol = position.Symbol;
					stopLimit.AnalysisDate = analysisDate;
					// A zero trailing stop falls back to the initial stop as the recorded previous
					// value.
					stopLimit.PreviousStop = position.TrailingStopLimit == 0 ? position.InitialStopLimit : position.TrailingStopLimit;
					stopLimit.NewStop = newStopLimit;
					stopLimit.CurrentPriceLow = currentPrice.Low;
					stopLimit.CurrentPriceClose = currentPrice.Close;
					stopLimit.PriceTrendIndicatorSlope = result.LowPriceSlope;
					this.AddStopLimit (stopLimit);

					position.TrailingStopLimit = newStopLimit;
					// Recording the date switches this position to the
					// MinDaysBetweenStopAdjustments path from now on.
					position.LastStopAdjustment = analysisDate;
					adjusted = true;
				} 
				else 
				{
					MDTrace.WriteLine (LogLevel.DEBUG, string.Format ("The initial stop for {0} will not be modified until the grace period is reached.  Days Held:{1} MinDaysBetweenInitialStopAdjustment:{2} ", position.Symbol, daysHeld, Configuration.MinDaysBetweenInitialStopAdjustment));
				}
            }
            else
            {
                // Calendar days since the last move, compared with the minimum spacing below.
                int lastAdjustment = Math.Abs(dateGenerator.DaysBetweenActual(position.LastStopAdjustment, analysisDate));
                if (lastAdjustment >= Configuration.MinDaysBetweenStopAdjustments)
                {					
					scaledTrailingStopLimit = GetStopLimitWithScalingAverageTrueRange (analysisDate, currentPrice, position, newStopLimit);
					newStopLimit = Math.Max (newStopLimit, scaledTrailingStopLimit);

					if (newStopLimit >= currentPrice.Low || newStopLimit >= currentPrice.Close)
					{
						MDTrace.WriteLine (LogLevel.DEBUG, string.Format("The calculated trailing stop for {0} of {1} would be higher than the Low/Close of {2}.", position.Symbol, newStopLimit.FormatCurrency(), currentPrice.Low.FormatCurrency()));
						return adjusted;
					}
					if (MarketData.Numerical.Numerics.Round(position.TrailingStopLimit) < MarketData.Numerical.Numerics.Round(newStopLimit)) 
					{
						MDTrace.WriteLine (LogLevel.DEBUG, string.Format ("****************************** A D J U S T   S T O P  L I M I T ************************"));
						MDTrace.WriteLine (LogLevel.DEBUG, string.Format ("Adjusting StopLimit after {0} days for {1} from {2} to {3}.  Purchase Price: {4} Current Price:{5} Spread:{6} Shares:{7}", daysHeld, position.Symbol, position.TrailingStopLimit.FormatCurrency (), newStopLimit.FormatCurrency (), position.PurchasePrice.FormatCurrency (), currentPrice.Close.FormatCurrency (), ((currentPrice.Close - newStopLimit) / newStopLimit).FormatPercent (), position.Shares.FormatNumber (2)));
						MDTrace.WriteLine (LogLevel.DEBUG, string.Format ("****************************************************************************************"));

						StopLimit stopLimit = new StopLimit ();
						stopLimit.StopLimitId = position.Symbol + Utility.DateTimeToStringYYYYMMDDMMSSTT (position.PurchaseDate);
						stopLimit.Symbol = position.Symbol;
						stopLimit.AnalysisDate = analysisDate;
						stopLimit.PreviousStop = position.TrailingStopLimit == 0 ? position.InitialStopLimit : position.TrailingStopLimit;
						stopLimit.NewStop = newStopLimit;
						stopLimit.CurrentPriceLow = currentPrice.Low;
						stopLimit.CurrentPriceClose = currentPrice.Close;
						stopLimit.PriceTrendIndicatorSlope = result.LowPriceSlope;
						this.AddStopLimit (stopLimit);

						position.TrailingStopLimit = newStopLimit;
						position.LastStopAdjustment = analysisDate;
						adjusted = true;
					}
					else
					{
						double currentStop = MarketData.Numerical.Numerics.Round(position.TrailingStopLimit);
						double calculatedStop = MarketData.Numerical.Numerics.Round(newStopLimit);

						MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Not Adjusting Stop Limit for {0} because the new trailing stop limit would be less than or equal to the current trailing stop limit. Current Trailing Stop Limit:{1}, Calculated Trailing Stop Limit:{2}.", position.Symbol, currentStop.FormatCurrency(), calculatedStop.FormatCurrency()));
					}
                } 
				else 
				{
                    MDTrace.WriteLine(LogLevel.DEBUG, string.Format("The trailing stop for {0} was adjusted {1} days ago.  MinDaysBetweenStopAdjustments is {2}", position.Symbol, lastAdjustment, Configuration.MinDaysBetweenStopAdjustments));
                }
            }

			return adjusted;
        }

		/// <summary>
		/// 
		/// </summary>
		/// <param name="tradeDate"></param>
		/// <param name="currentPrice"></param>
		/// <param name="position"></param>
		/// <param name="stopLimitNonScaled"></param>
		/// <returns></returns>
		private double GetStopLimitWithScalingAverageTrueRange(DateTime tradeDate, Price currentPrice, PELVOROPosition position, double stopLimitNonScaled)
		{
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("GetStopLimitWithScalingAverageTrueRange: Symbol:{0}", position.Symbol));

			double averageTrueRange = Double.NaN;

			// NaN from the volatility calculation means no ATR was available. In that case the
			// plain R-step stop is returned, so the Math.Max in the caller leaves it unchanged.
			averageTrueRange = VolatilityGenerator.CalculateVolatility(position.Symbol, tradeDate, Configuration.StopLimitScalingVolatilityDays, Configuration.StopLimitATRMultiplier);
			if (Double.IsNaN(averageTrueRange)) 
			{
				MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Unable to calculate AverageTrueRange for {0} on {1}.  Using non-scaled stop limit.", position.Symbol, tradeDate.ToShortDateString()));
				return stopLimitNonScaled;
			}

			// The scaled stop sits one ATR-based distance below today's low.
			double newStop = currentPrice.Low - averageTrueRange;
			return newStop;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="stopLimit"></param>
		private void AddStopLimit(StopLimit stopLimit)
		{
			// Sessions may be restored without a stop-limit log, so the log is created on first
			// use.
			if (this.StopLimits == null)
				this.StopLimits = new StopLimits ();

			this.StopLimits.Add (stopLimit);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="symbol"></param>
		/// <returns></returns>
		private int AddPricingException(string symbol)
		{
			// Returns the updated count: 1 for a symbol's first recorded miss, then one more for
			// each further call.
			PELVOROPricingException pricingException = this.PricingExceptions.Where (x => x.Symbol.Equals (symbol)).FirstOrDefault ();
			if (pricingException == null) 
			{
				pricingException = new PELVOROPricingException (symbol, 1);
				this.PricingExceptions.Add (pricingException);
			}
			else
				pricingException.ExceptionCount++;

			return pricingException.ExceptionCount;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="symbol"></param>
		private void RemovePricingException(string symbol)
		{
			// Removing the entry resets the symbol's count to zero, so only unbroken runs of
			// misses reach the limit.
			PELVOROPricingException pricingException = this.PricingExceptions.Where (x => x.Symbol.Equals (symbol)).FirstOrDefault ();
			if (pricingException == null)
				return;

			this.PricingExceptions.Remove (pricingException);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="symbol"></param>
		/// <returns></returns>
		private bool HasPricingException(string symbol)
		{
			// True when the symbol has at least one recorded miss.
			PELVOROPricingException pricingException = this.PricingExceptions.Where (x => x.Symbol.Equals (symbol)).FirstOrDefault ();
			if (pricingException == null)
				return false;
			else
				return true;
		}

        /// <summary>
        ///
        /// </summary>
        /// <param name="tradeDate"></param>
        /// <returns></returns>
        public List<string> SymbolsHeld(DateTime tradeDate)
        {
            // Symbols held across all slots, passed to the momentum generator as symbolsHeld.
            List<string> symbolsHeld = ActivePositions.SymbolsHeld();

            if (!Configuration.IncludeTradeMasterForSymbolsHeld)
                return symbolsHeld;

            if (symbolsHeld == null)
                symbolsHeld = new List<string>();

            // When configured, symbols with open portfolio trades as of the date are appended. A
            // symbol held in both places appears twice.
            PortfolioTrades trades = MarketData.DataAccess.PortfolioDA.GetOpenTradesAsOf(tradeDate);
            if (trades == null || trades.Count == 0)
                return symbolsHeld;

            symbolsHeld.AddRange(trades.Symbols.Distinct());
            return symbolsHeld;
        }

        /// <summary>
        ///
        /// </summary>
        /// <param name="tradeDate"></param>
        /// <returns></returns>
        public RealtimeGainLoss GetRealtimeGainLoss(DateTime tradeDate)
        {
            // Slots are read by index 0 to Count − 1, which matches the keys when slots were
            // filled in order from 0.
            int slots = ActivePositions.Count;
            double marketValue = 0;
            double exposure = 0;
            RealtimeGainLoss gainLoss = new RealtimeGainLoss();

            // Update the positions with the current prices.
            for (int i = 0; i < slots; i++)
            {
                PELVOROPositions positions = ActivePositions[i];
                if (positions == null || positions.Count == 0)
                    continue;

                foreach (PELVOROPosition position in positions)
                {
                    // A missing real-time price leaves the position's previous CurrentPrice in
                    // place, and that older price flows into the market value below.
                    Price price = GBPriceCache.GetInstance().GetRealtimePrice(position.Symbol);
                    if (price == null)
                    {
                        MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Cannot price {0} on {1}", position.Symbol, tradeDate.DateTimeToStringMMHDDHYYYY()));
                        continue;
                    }
                    else
                        position.CurrentPrice = price.Close;
                }
            }

            for (int i = 0; i < slots; i++)
            {
                PELVOROPositions positions = ActivePositions[i];
                if (positions == null || positions.Count == 0)
                    continue;

                // Exposure and market value are summed only after every position has been
                // repriced, which is why there are two passes.
                exposure += positions.Cast<PELVOROPosition>().Select(position => position.Exposure).Sum();
                marketValue += positions.Cast<PELVOROPosition>().Select(position => position.MarketValue).Sum();
            }

            gainLoss.Exposure = exposure;
            gainLoss.MarketValue = marketValue;
            return gainLoss;
        }


        /// <summary>
        ///
        /// </summary>
        /// <param name="positions"></param>
        /// <param name="sellDate"></param>
        private void SellPositions(PELVOROPositions positions, DateTime sellDate)
        {
            foreach (PELVOROPosition position in positions)
            {
                SellPosition(position, sellDate);
            }
        }

        /// <summary>
        ///
        /// </summary>
        /// <param name="position"></param>
        /// <param name="sellDate"></param>
        private void SellPosition(PELVOROPosition position, DateTime sellDate)
        {
            // The sell date is set even when no price exists. The sale then happens at the
            // purchase price, for a zero gain.
            Price price = GBPriceCache.GetInstance().GetPrice(position.Symbol, sellDate);
            position.SellDate = sellDate;
			if(price==null)
			{
				MDTrace.WriteLine(LogLevel.DEBUG, string.Format("**********Cannot locate a price for {0} on {1}**********", position.Symbol, sellDate.DateTimeToStringMMHDDHYYYY()));
				position.CurrentPrice = position.PurchasePrice;
			}
			else
            	position.CurrentPrice = price.Close;
        }

        /// <summary>
        ///
        /// </summary>
        /// <param name="slotIndex"></param>
        /// <param name="tradeDate"></param>
        /// <param name="analysisDate"></param>
        /// <param name="cash"></param>
        /// <param name="symbolsHeld"></param>
        /// <param name="maxPositions"></param>
        /// <returns></returns>
        private PELVOROPositions BuyPositions(int slotIndex, DateTime tradeDate, DateTime analysisDate, double cash, List<string> symbolsHeld, double maxPositions = double.NaN)
        {
            PELVOROPositions positions = new PELVOROPositions();

            // NaN means no count was passed, so the configured MaxPositions is used; a count of 0
            // returns an empty list.
            if (double.IsNaN(maxPositions)) maxPositions = MaxPositions;
            if (0 == maxPositions) return positions;

            MDTrace.WriteLine(LogLevel.DEBUG, string.Format(string.Format("BUY POSITIONS: SLOT:{0} TRADE DATE:{1} CASH:{2} POSITIONS TO FILL:{3}", slotIndex, TradeDate.ToShortDateString(), cash.FormatCurrency(), maxPositions)));

            int currentHoldings = 0;
            // Benchmark mode skips candidate selection and puts all the cash into the benchmark
            // symbol.
            if (Configuration.BenchmarkMode)
                return this.BuyBenchmarkPositions(tradeDate, cash);

            PELVOROMomentumCandidates candidates = PELVOROMomentumGenerator.GenerateMomentum(tradeDate, symbolsHeld, Configuration);

            // Candidates are taken in the order GenerateMomentum returns them; unpriced ones and
            // ones too expensive for a single share are skipped.
            for (int i = 0; i < candidates.Count; i++)
            {
                PELVOROMomentumCandidate candidate = candidates[i];

                Price price = GBPriceCache.GetInstance().GetPrice(candidate.Symbol, tradeDate);
                if (price == null)
                {
                    MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Cannot locate a price for {0} on {1}", candidate.Symbol, tradeDate.DateTimeToStringMMHDDHYYYY()));
                    continue;
                }

                PELVOROPosition position = new PELVOROPosition();
                position.Symbol = candidate.Symbol;
                position.CumReturn252 = candidate.CumReturn252;
                position.IDIndicator = candidate.IDIndicator;
                position.Score = candidate.Score;
                position.PE = candidate.PE;
                position.Beta = candidate.Beta;
                position.Velocity = candidate.Velocity;
                position.Volume = candidate.Volume;
                position.Return1D = position.Return1D;
                position.PurchaseDate = tradeDate;
                position.PurchasePrice = price.Close;
                position.CurrentPrice = price.Close;
                // Sizing divides by the configured MaxPositions, not by maxPositions. With cash
                // 10,000, MaxPositions 4 and price 50, floor(2,500 / 50) = 50 shares; when
                // SellAndBuySlotPositions asks for 2 of 4 places with 5,000, each gets 1,250.
                position.Shares = (int)Math.Floor(cash / MaxPositions / position.PurchasePrice);

                if (0 == position.Shares)
                    continue;

                positions.Add(position);
                currentHoldings++;

                // Buying stops once maxPositions positions have been added.
                if (currentHoldings >= maxPositions)
                {
                    break;
                }
            }

            // The fallback is used only when no candidate was bought at all.
            if (positions.Count == 0 && Configuration.UseFallbackCandidate)
            {                
                string symbol = Configuration.FallbackCandidate;

                // A non-empty comma-separated FallbackCandidateBestOf lets the quality indicator
                // choose among those symbols, with FallbackCandidate passed along as well.
                if (Configuration.FallbackCandidateBestOf != null && !"".Equals(Configuration.FallbackCandidateBestOf))
                {
                    PELVOROQualityIndicator indicator = new PELVOROQualityIndicator(Configuration.QualityIndicatorType);
                    
                    symbol = CandidateSelector.SelectBestCandidateSymbol(indicator, Configuration.FallbackCandidateBestOf.ToList(','), Configuration.FallbackCandidate, tradeDate);
                }

                Price price = GBPriceCache.GetInstance().GetPrice(symbol, tradeDate);
                if (price == null)
                {
                    MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Cannot locate a price for {0} on {1}", symbol, tradeDate.DateTimeToStringMMHDDHYYYY()));
                    return positions;
                }

                PELVOROPosition position = new PELVOROPosition();
                position.Symbol = symbol;
                position.PurchaseDate = tradeDate;
                position.PurchasePrice = price.Close;
                position.CurrentPrice = price.Close;
                // The fallback takes all the cash in one position, rather than the per-position
                // share used for candidates.
                position.Shares = (int)Math.Floor(cash / position.PurchasePrice);

                if (0 == position.Shares)
                {
                    MDTrace.WriteLine(LogLevel.DEBUG, string.Format("************** Insufficient cash to purchase shares of {0} on {1}.  Available Cash:{2} Price:{3} ************", symbol, tradeDate.DateTimeToStringMMHDDHYYYY(), cash.FormatCurrency(), price.Close.FormatCurrency()));
                    return positions;
                }
                positions.Add(position);
            }

            return positions;
        }

		/// <summary>
		/// 
		/// </summary>
		/// <param name="tradeDate"></param>
        /// <param name="cash"></param>
		/// <returns></returns>
		private PELVOROPositions BuyBenchmarkPositions(DateTime tradeDate, double cash)
		{
			PELVOROPositions positions = new PELVOROPositions ();
			Price price = GBPriceCache.GetInstance().GetPrice(Configuration.BenchmarkModeSymbol, tradeDate);
			if (price == null)
			{
				MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Cannot locate a price for {0} on {1}", Configuration.BenchmarkModeSymbol, tradeDate.DateTimeToStringMMHDDHYYYY()));
				return positions;
			}
			
			PELVOROPosition position = new PELVOROPosition();
			position.Symbol = Configuration.BenchmarkModeSymbol;
			position.PurchaseDate = tradeDate;
			position.PurchasePrice = price.Close;
			// The whole cash amount buys whole shares of the benchmark. If it cannot afford one
			// share, an empty list is returned.
			position.Shares = (int)Math.Floor(cash / position.PurchasePrice);
			if (0 == position.Shares)
				return positions;
			
			positions.Add (position);
			return positions;
		}

        /// <summary>
        ///
        /// </summary>
        /// <param name="sessionParams"></param>
        private void DisplayStatistics(PELVOROSessionParams sessionParams)
        {
			// Everything printed comes from GetModelStatistics, so a null or empty session prints
			// all zeros.
			ModelStatistics stats = GetModelStatistics(sessionParams);

			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("************** M O D E L  S T A T I S T I C S **************"));
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format(string.Format("Total Trades:{0}", stats.TotalTrades)));
            MDTrace.WriteLine(LogLevel.DEBUG, string.Format(string.Format("Winning Trades:{0}", stats.WinningTrades)));
            MDTrace.WriteLine(LogLevel.DEBUG, string.Format(string.Format("Losing Trades:{0}", stats.LosingTrades)));
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Average Winning Trade Percent Gain:" + stats.AverageWinningTradePercentGain.FormatNumber(2) + "%"));
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Average Losing Trade Percent Loss:" + stats.AverageLosingTradePercentLoss.FormatNumber(2) + "%"));
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Winning Trades Percent:" + stats.WinningTradesPercent.FormatNumber(2) + "%"));
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Losing Trades Percent:" + stats.LosingTradesPercent.FormatNumber(2) + "%"));
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Expectancy:" + stats.Expectancy.FormatNumber(2)));
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("**************************************************************"));
        }

        /// <summary>
        ///
        /// </summary>
        private void DisplayBalance()
        {
            MDTrace.WriteLine(LogLevel.DEBUG, "*******************************************");
            MDTrace.WriteLine(LogLevel.DEBUG, "EXPOSURE, AVAILABLE CASH, TOTAL PORTFOLIO ACCOUNT (MV+CASH), AVAILABLE HEDGE CASH, TOTAL PORTFOLIO ACCOUNT + HEDGES");
            // Total exposure includes the hedges. The first portfolio total covers only slot
            // market value plus main cash, while the last total adds hedge market value.
            MDTrace.WriteLine(LogLevel.DEBUG, string.Format("{0},{1},{2},{3},{4}", (ActivePositions.GetExposure() + HedgePositions.Exposure).FormatCurrency().AddQuotes(), CashBalance.FormatCurrency().AddQuotes(), (ActivePositions.GetMarketValue() + CashBalance).FormatCurrency().AddQuotes(), HedgeCashBalance.FormatCurrency().AddQuotes(), (ActivePositions.GetMarketValue() + HedgePositions.MarketValue + CashBalance).FormatCurrency().AddQuotes()));

            List<int> slotIndices = new List<int>(ActivePositions.Keys);
            // Slots are printed in key order so the output is stable regardless of dictionary
            // order.
            slotIndices.Sort();
            for (int i = 0; i < slotIndices.Count; i++)
            {
                PELVOROPositions positions = ActivePositions[slotIndices[i]];
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("SLOT:{0} POSITIONS:{1} EXPOSURE:{2} SYMBOLS:{3}", slotIndices[i], positions.Count, positions.Exposure.FormatCurrency(), positions.Symbols().ListToString(',')));
            }

            if (HedgePositions.Count > 0)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("HEDGES:{0} EXPOSURE:{1} SYMBOLS:{2}", HedgePositions.Count, HedgePositions.Exposure.FormatCurrency(), Configuration.HedgeShortSymbol));
            }

            MDTrace.WriteLine(LogLevel.DEBUG, string.Format("TOTAL EXPOSURE: {0}", (ActivePositions.GetExposure() + HedgePositions.Exposure).FormatCurrency()));

            MDTrace.WriteLine(LogLevel.DEBUG, "*******************************************");
        }

        /// <summary>
        /// 
        /// </summary>
		private void DisplayBalanceFromPositions()
        {
			MDTrace.WriteLine(LogLevel.DEBUG, "EXPOSURE, GAIN/LOSS, GAIN/LOSS(%), AVAILABLE CASH, TOTAL PORTFOLIO ACCOUNT (MV+CASH), AVAILABLE HEDGE CASH, TOTAL PORTFOLIO ACCOUNT + HEDGES");
			// The header lists seven columns, and the format string has placeholders {0}–{5} for
			// the seven values passed, so the final hedge-inclusive total is not printed.
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("{0},{1},{2},{3},{4},{5}", 
				ActivePositions.GetExposure().FormatCurrency().AddQuotes(), 
				ActivePositions.GetGainLoss().FormatCurrency().AddQuotes(), 
				ActivePositions.GetGainLossPercent().FormatPercent().AddQuotes(), 
				CashBalance.FormatCurrency().AddQuotes(), 
				(ActivePositions.GetMarketValue() + CashBalance).FormatCurrency().AddQuotes(), 
				HedgeCashBalance.FormatCurrency().AddQuotes(), 
				(ActivePositions.GetMarketValue() + HedgePositions.MarketValue + CashBalance).FormatCurrency().AddQuotes()));
        }

		/// <summary>
		/// 
		/// </summary>
		/// <param name="gainLoss"></param>
        private void DisplayBalance(RealtimeGainLoss gainLoss)
        {
			MDTrace.WriteLine(LogLevel.DEBUG, "EXPOSURE, GAIN/LOSS, GAIN/LOSS(%), AVAILABLE CASH, TOTAL PORTFOLIO ACCOUNT (MV+CASH), AVAILABLE HEDGE CASH, TOTAL PORTFOLIO ACCOUNT + HEDGES");
			// Same layout as DisplayBalanceFromPositions, but the gain or loss comes from the
			// real-time figures passed in.
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("{0},{1},{2},{3},{4},{5}", 
				ActivePositions.GetExposure().FormatCurrency().AddQuotes(), 
				gainLoss.GainLoss.FormatCurrency().AddQuotes(), 
				gainLoss.GainLossPercent.FormatPercent().AddQuotes(), 
				CashBalance.FormatCurrency().AddQuotes(), 
				(ActivePositions.GetMarketValue() + CashBalance).FormatCurrency().AddQuotes(), 
				HedgeCashBalance.FormatCurrency().AddQuotes(), 
				(ActivePositions.GetMarketValue() + HedgePositions.MarketValue + CashBalance).FormatCurrency().AddQuotes()));
        }

        /// <summary>
        ///
        /// </summary>
        /// <returns></returns>
        public DateTime Today()
        {
            // The local clock is used for the future-date guard, the epoch default in
            // PerformBacktest and every LastUpdated stamp.
            return DateTime.Now;
        }

        /// <summary>
        ///
        /// </summary>
        /// <returns></returns>
        public PELVOROSessionParams RestoreSession()
        {
			try 
			{
				PELVOROSessionManager manager = new PELVOROSessionManager();

				// A session that is not available returns null without changing any state. A
				// failure while loading is logged and also returns null.
				if (!PELVOROSessionManager.SessionAvailable (this.PathSessionFileName))
					return null;

				MDTrace.WriteLine (LogLevel.DEBUG, string.Format ("Restoring session from '{0}'", PathSessionFileName));
				// Every saved field except AnalysisDate replaces this instance's state, including
				// Configuration, so the file's settings win over any passed in earlier.
				PELVOROSessionParams sessionParams = PELVOROSessionManager.RestoreSession (this.PathSessionFileName);
				this.TradeDate = sessionParams.TradeDate;
				this.StartDate = sessionParams.StartDate;
				this.Configuration = sessionParams.Configuration;
				this.ActivePositions = sessionParams.ActivePositions;
				this.AllPositions = sessionParams.AllPositions;
				this.HedgePositions = sessionParams.HedgePositions;
				this.StopLimits = sessionParams.StopLimits;
				this.PricingExceptions = sessionParams.PricingExceptions;
				this.Cycle = sessionParams.Cycle;
				this.CashBalance = sessionParams.CashBalance;
				this.NonTradeableCash = sessionParams.NonTradeableCash;
				this.HedgeCashBalance = sessionParams.HedgeCashBalance;

				return sessionParams;
			}
			catch (Exception e)
			{
				MDTrace.WriteLine (LogLevel.DEBUG, e.ToString());
				return null;
			}
        }

		/// <summary>
		/// 
		/// </summary>
        public void SaveSession()
		{
			MDTrace.WriteLine (LogLevel.DEBUG, string.Format ("Saving session to '{0}'", PathSessionFileName));
			// A new params object is filled from the current properties and the collections
			// themselves, then written to PathSessionFileName.
			PELVOROSessionParams sessionParams = new PELVOROSessionParams();
			PELVOROSessionManager manager = new PELVOROSessionManager ();

			// LastUpdated records when the file was written, not the trade date.
			sessionParams.LastUpdated = Today ();
			sessionParams.TradeDate = this.TradeDate;
			sessionParams.StartDate = this.StartDate;
			sessionParams.AnalysisDate = this.AnalysisDate;
			sessionParams.Configuration = this.Configuration;
			sessionParams.ActivePositions = this.ActivePositions;
			sessionParams.AllPositions = this.AllPositions;
			sessionParams.HedgePositions = this.HedgePositions;
			sessionParams.Cycle = this.Cycle;
			sessionParams.StopLimits = this.StopLimits;
			sessionParams.PricingExceptions = this.PricingExceptions;
			sessionParams.CashBalance = this.CashBalance;
			sessionParams.NonTradeableCash = this.NonTradeableCash;
			sessionParams.HedgeCashBalance = this.HedgeCashBalance;
			manager.SaveSession (sessionParams, this.PathSessionFileName);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public bool BackupSession()
		{
			// The backup name is the path up to its first dot, plus an underscore, a timestamp and
			// ".bak"; for example "session.txt" becomes "session_<timestamp>.bak".
			string[] split = this.PathSessionFileName.Split (new char[]{ '.' });
			string backupName = split [0] + "_" + Utility.DateTimeToStringYYYYMMDDMMSSTT( DateTime.Now) + ".bak";
			MDTrace.WriteLine (LogLevel.DEBUG, string.Format ("Saving session to '{0}'", backupName));
			PELVOROSessionParams sessionParams = new PELVOROSessionParams();
			PELVOROSessionManager manager = new PELVOROSessionManager ();

			sessionParams.LastUpdated = Today ();
			sessionParams.TradeDate = this.TradeDate;
			sessionParams.StartDate = this.StartDate;
			sessionParams.AnalysisDate = this.AnalysisDate;
			sessionParams.Configuration = this.Configuration;
			sessionParams.ActivePositions = this.ActivePositions;
			sessionParams.AllPositions = this.AllPositions;
			sessionParams.HedgePositions = this.HedgePositions;
			sessionParams.Cycle = this.Cycle;
			sessionParams.StopLimits = this.StopLimits;
			sessionParams.PricingExceptions = this.PricingExceptions;
			sessionParams.CashBalance = this.CashBalance;
			sessionParams.NonTradeableCash = this.NonTradeableCash;
			sessionParams.HedgeCashBalance = this.HedgeCashBalance;
			// The manager's save result is returned, and EditPosition and ClosePosition stop
			// without changes when it is false.
			return manager.SaveSession (sessionParams, backupName);
		}
    }
}
