/*
 * Decides, from 20-period Bollinger bands built over the price history of a hedge symbol ("SH"
 * unless HedgeShortSymbol is changed), whether a hedge should open or whether the symbol's daily
 * high has broken above the K band. It also computes raised trailing stops for an open hedge
 * position. The entry check IsOpenHedgeIndicator runs these steps in order: a current-price gate,
 * a close below L on the analysis day, then the CloseGreaterSMAN and BandBreakCheck look-backs,
 * then a bucket count with a slope-spread filter. The private counting helpers all share one
 * date-window pattern over the band map, keyed by date. EvaluateStopPriceHedge writes
 * TrailingStopLimit and LastStopAdjustment back into the position it is given, so calls for a
 * position have to run in date order.
 */
using MarketData.MarketDataModel;
using MarketData.Cache;
using System;
using System.Collections.Generic;
using System.Linq;
using static MarketData.Utils.Utility;
using MarketData.Utils;
using MarketData.Numerical;
using MarketData.Generator.Model;
using StopLimit = MarketData.Generator.Model.StopLimit;

namespace MarketData.Generator.PELVOROMomentum
{
    public class HedgeManager
    {
        /// <summary>
        /// Every band, slope and break lookup uses this symbol, while EvaluateStopPriceHedge reads
        /// price and volatility for position.Symbol instead.
        /// </summary>
        public String HedgeShortSymbol { get; set; } = "SH";
        public bool Verbose { get; set; } = false;
        /// <summary>
        /// Length of history requested from the price cache for each evaluation. The look-back
        /// helpers index the band map by date without checking keys, so this history has to reach
        /// back past the 20-period band warm-up and the longest look-back.
        /// </summary>
        private static int PRICING_DAYS = 120;

        public HedgeManager()
        {

        }
        /// <summary>
        /// Routes the diagnostic text to the trace log only when Verbose is set. Stop-limit logging
        /// in EvaluateStopPriceHedge calls MDTrace directly and ignores this flag.
        /// </summary>
        private void Display(string message)
        {
            if (Verbose){
                MDTrace.WriteLine(LogLevel.DEBUG, message);
            }
        }
       /**
        * On the day of evaluation:
        * 
        * 1. If Band Break
        *      Require Price Close > SMAN
        *      Require 3 Band Breaks
        * 
        */
        public bool IsOpenHedgeIndicator(DateTime analysisDate, int hedgeCloseGreaterSMANDays = 10, int hedgeBandBreakCheckDays = 3)
        {
            // Fetches hedge-symbol prices ending at analysisDate. The check below reads prices[0]
            // as the newest price.
            Prices prices = GBPriceCache.GetInstance().GetPrices(HedgeShortSymbol, analysisDate, PRICING_DAYS);

            // Gives up with false when there is no price for the analysis day itself, so a stale
            // history never produces a signal. The short-circuit keeps prices[0] from being read
            // on a null result.
            if (prices == null || !prices[0].Date.Date.Equals(analysisDate.Date))
            {
                Display(string.Format("Cannot evaluate IsOpenHedgeIndicator for candidate {0} due to lack of current price on {1}", HedgeShortSymbol, analysisDate.ToShortDateString()));
                return false;
            }

            // Builds bands with a period of 20 and re-keys them by date, so later steps can look
            // up any day in the window directly.
            BollingerBands bollingerBands = BollingerBandGenerator.GenerateBollingerBands(prices, 20);
            BollingerBandElementsByDate bollingerBandElementsByDate = bollingerBands.GetBollingerBandElementsByDate();
            // The band series can lack analysisDate even when the price exists, for example if the
            // 20-period window cannot yet be filled. Without this check, the indexer on the next
            // line would be reached with a missing key.
            if (!bollingerBandElementsByDate.ContainsKey(analysisDate))
            {
                Display(string.Format("Cannot evaluate IsOpenHedgeIndicator for candidate {0} due to lack of current price on {1}", HedgeShortSymbol, analysisDate.ToShortDateString()));
                return false;
            }
            BollingerBandElement currentPriceBollingerBandElement = bollingerBandElementsByDate[analysisDate];

            // Only a close below L on the analysis day can lead to true. Every other day falls
            // through to the final else and returns false without running the look-backs.
            if (currentPriceBollingerBandElement.Close < currentPriceBollingerBandElement.L)
            {
                Display(string.Format("IsOpenHedgeIndicator AnalysisDate:" + analysisDate.ToShortDateString()));

                // The slope manager gets the same band map and date, and it is used for logging
                // and for the KL-spread filter further down.
                SlopeManager slopeManager = new SlopeManager(bollingerBandElementsByDate, analysisDate)
                {
                    Verbose = Verbose
                };
                slopeManager.DisplaySlopes();
                // First filter: at least one close in the look-back window (10 days by default)
                // must be above SMAN. Otherwise the move is treated as no fresh break and the
                // check rejects.
                if (!CloseGreaterSMAN(analysisDate, bollingerBandElementsByDate, hedgeCloseGreaterSMANDays))
                {
                    return false;
                }

                // Second filter: the preceding days (3 by default) must all have their low and
                // their close at or below LP1.
                if (!BandBreakCheck(analysisDate, bollingerBandElementsByDate, hedgeBandBreakCheckDays))
                {
                    return false;
                }

                // Five days is both the window for the six close buckets and the threshold in the
                // filter below.
                int display_days = 5;
                // These six counts split each day's close by the band levels L, LP1, SMAN, KL1 and
                // K. A close exactly equal to K lands in none of them, because the last bucket
                // uses a strict greater-than.
                int below_l = GetCloseLessL(analysisDate, bollingerBandElementsByDate, display_days);
                int above_l_less_lp1 = GetCloseBetweenLAndLP1(analysisDate, bollingerBandElementsByDate, display_days);
                int above_lp1_less_sman = GetCloseBetweenLP1AndSMAN(analysisDate, bollingerBandElementsByDate, display_days);
                int above_sman_less_kl1 = GetCloseBetweenSMANAndKL1(analysisDate, bollingerBandElementsByDate, display_days);
                int above_kl1_less_k = GetCloseBetweenKL1AndK(analysisDate, bollingerBandElementsByDate, display_days);
                int above_k = GetCloseGreaterK(analysisDate, bollingerBandElementsByDate, display_days);

                Display(string.Format("Close buckets <L:{0} L/LP1:{1} LP1/SMAN:{2} SMAN/KL1:{3} KL1/K:{4} >K:{5} KLSpread:{6}", 
                    below_l, above_l_less_lp1, above_lp1_less_sman, above_sman_less_kl1, above_kl1_less_k, above_k, slopeManager.GetKLSpread()));

                // When at least five of the window's closes sit between L and LP1, the signal
                // survives only if the slope manager's KL spread matches the pattern "??+++".
                // Otherwise the pattern is not consulted.
                if (above_l_less_lp1 >= display_days && !slopeManager.IsMatchKLSpread("??+++") )
                {
                    return false;
                }

                Display(string.Format("Lower band break detected for {0} on {1} Price Close:{2} LP1:{3} ",
                    HedgeShortSymbol, analysisDate.ToShortDateString(),
                    FormatCurrency(currentPriceBollingerBandElement.Close),
                    FormatCurrency(currentPriceBollingerBandElement.L)));

                Display("TRUE");
                return true;
            }
            else
            {
                return false;
            }
        }
        /**
         * Count the days where close < L
         */
        private int GetCloseLessL(DateTime analysisDate, BollingerBandElementsByDate bollingerBandElementsByDate, int days)
        {
            // Counts days in the window whose close is strictly below L. Days in the window that
            // are missing from the map are not guarded against here.
            int count = 0;
            DateGenerator dateGenerator = new DateGenerator();

            // Asks for days + 1 historical dates and drops the first entry, so the loop visits the
            // remaining dates only. All of the look-back helpers below share this window.
            List<DateTime> dates = dateGenerator.GenerateHistoricalDates(analysisDate, days + 1);
            dates.RemoveAt(0);
            foreach (DateTime date in dates)
            {
                BollingerBandElement bollingerBandElement = bollingerBandElementsByDate[date];
                if (bollingerBandElement.Close < bollingerBandElement.L)
                    count++;
            }
            return count;
        }
        private int GetCloseBetweenLAndLP1(DateTime analysisDate, BollingerBandElementsByDate bollingerBandElementsByDate, int days)
        {
            int count = 0;
            DateGenerator dateGenerator = new DateGenerator();

            List<DateTime> dates = dateGenerator.GenerateHistoricalDates(analysisDate, days + 1);
            dates.RemoveAt(0);
            foreach (DateTime date in dates)
            {
                BollingerBandElement bollingerBandElement = bollingerBandElementsByDate[date];
                // The lower bound is inclusive and the upper bound exclusive, so a close equal to
                // L is counted here and not in GetCloseLessL. The same pattern holds for the next
                // three helpers.
                if (bollingerBandElement.Close >= bollingerBandElement.L && bollingerBandElement.Close < bollingerBandElement.LP1)
                    count++;
            }
            return count;
        }
        private int GetCloseBetweenLP1AndSMAN(DateTime analysisDate, BollingerBandElementsByDate bollingerBandElementsByDate, int days)
        {
            int count = 0;
            DateGenerator dateGenerator = new DateGenerator();

            List<DateTime> dates = dateGenerator.GenerateHistoricalDates(analysisDate, days + 1);
            dates.RemoveAt(0);
            foreach (DateTime date in dates)
            {
                BollingerBandElement bollingerBandElement = bollingerBandElementsByDate[date];
                if (bollingerBandElement.Close >= bollingerBandElement.LP1 && bollingerBandElement.Close < bollingerBandElement.SMAN)
                    count++;
            }
            return count;
        }
        private int GetCloseBetweenSMANAndKL1(DateTime analysisDate, BollingerBandElementsByDate bollingerBandElementsByDate, int days)
        {
            int count = 0;
            DateGenerator dateGenerator = new DateGenerator();

            List<DateTime> dates = dateGenerator.GenerateHistoricalDates(analysisDate, days + 1);
            dates.RemoveAt(0);
            foreach (DateTime date in dates)
            {
                BollingerBandElement bollingerBandElement = bollingerBandElementsByDate[date];
                if (bollingerBandElement.Close >= bollingerBandElement.SMAN && bollingerBandElement.Close < bollingerBandElement.KL1)
                    count++;
            }
            return count;
        }
        private int GetCloseBetweenKL1AndK(DateTime analysisDate, BollingerBandElementsByDate bollingerBandElementsByDate, int days)
        {
            int count = 0;
            DateGenerator dateGenerator = new DateGenerator();

            List<DateTime> dates = dateGenerator.GenerateHistoricalDates(analysisDate, days + 1);
            dates.RemoveAt(0);
            foreach (DateTime date in dates)
            {
                BollingerBandElement bollingerBandElement = bollingerBandElementsByDate[date];
                if (bollingerBandElement.Close >= bollingerBandElement.KL1 && bollingerBandElement.Close < bollingerBandElement.K)
                    count++;
            }
            return count;
        }
        private int GetCloseGreaterK(DateTime analysisDate, BollingerBandElementsByDate bollingerBandElementsByDate, int days)
        {
            int count = 0;
            DateGenerator dateGenerator = new DateGenerator();

            List<DateTime> dates = dateGenerator.GenerateHistoricalDates(analysisDate, days + 1);
            dates.RemoveAt(0);
            foreach (DateTime date in dates)
            {
                BollingerBandElement bollingerBandElement = bollingerBandElementsByDate[date];
                // The comparison is strict, so a close equal to K is not counted here.
                // GetCloseBetweenKL1AndK excludes it as well.
                if (bollingerBandElement.Close >  bollingerBandElement.K)
                    count++;
            }
            return count;
        }
        private bool BandBreakCheck(DateTime analysisDate, BollingerBandElementsByDate bollingerBandElementsByDate, int days)
        {
            // Two separate tallies are kept: one for intraday lows reaching LP1 and one for closes
            // at or below LP1. Both are compared with the same threshold.
            int countLowBreakThreshold = 0;
            int countCloseBreakThreshold = 0;
            DateGenerator dateGenerator = new DateGenerator();

            List<DateTime> dates = dateGenerator.GenerateHistoricalDates(analysisDate, days + 1);
            dates.RemoveAt(0);
            foreach (DateTime date in dates)
            {
                BollingerBandElement bollingerBandElement = bollingerBandElementsByDate[date];
                if (bollingerBandElement.Low <= bollingerBandElement.LP1)
                    countLowBreakThreshold++;
                if (bollingerBandElement.Close <= bollingerBandElement.LP1)
                    countCloseBreakThreshold++;
            }
            // Both tallies must reach days. For example, with days = 3 and three dates left in the
            // window, one close above LP1 leaves countCloseBreakThreshold at 2, and the check
            // fails even if all three lows touched LP1.
            return countLowBreakThreshold >= days && !(countCloseBreakThreshold < days);

        }
        private bool CloseGreaterSMAN(DateTime analysisDate, BollingerBandElementsByDate bollingerBandElementsByDate, int days)
        {
            DateGenerator dateGenerator = new DateGenerator();

            // Same window as the other look-backs: days + 1 dates are generated and the first is
            // dropped.
            List<DateTime> dates = dateGenerator.GenerateHistoricalDates(analysisDate, days + 1);
            dates.RemoveAt(0);
            foreach (DateTime date in dates)
            {
                BollingerBandElement bollingerBandElement = bollingerBandElementsByDate[date];
                // Returns on the first close above SMAN that it finds. A window with no such
                // close, or no dates at all, gives false.
                if (bollingerBandElement.Close > bollingerBandElement.SMAN)
                    return true;
            }
            return false;
        }



        public bool IsLowerBandBreakIndicator(DateTime analysisDate, PELVOROPosition position)
        {
            // Shares the same current-price and band-availability gate as IsOpenHedgeIndicator. A
            // null map means that day cannot be evaluated, and the method answers false.
            BollingerBandElementsByDate bollingerBandElementsByDate = GetBollingerBandElementsByDate(analysisDate);
            if (bollingerBandElementsByDate == null)
                return false;

            BollingerBandElement currentPriceBollingerBandElement = bollingerBandElementsByDate[analysisDate];

            // Only the analysis day is tested: true when that day's high exceeds K. The position
            // argument only feeds the log message.
            if (currentPriceBollingerBandElement.High > currentPriceBollingerBandElement.K)
            {
                Display(string.Format("+++ [1] Upper band break detected for {0} on {1} Purchase Date:{2} Purchase Price:{3} Price Close:{4} Price High:{5} Price High(hF):{6} KL1:{7}",
                    HedgeShortSymbol, analysisDate.ToShortDateString(),
                    position.PurchaseDate.ToShortDateString(),
                    FormatCurrency(position.PurchasePrice),
                    FormatCurrency(currentPriceBollingerBandElement.Close),
                    FormatCurrency(currentPriceBollingerBandElement.High),
                    FormatCurrency(currentPriceBollingerBandElement.High),
                    FormatCurrency(currentPriceBollingerBandElement.K)));

                return true;
            }
            else
            {
                return false;
            }
        }
        public StopLimit EvaluateStopPriceHedge(DateTime analysisDate, PELVOROPosition position, PELVOROConfiguration configuration)
        {
            // A fresh DateGenerator is used here only for the day counts between dates.
            DateGenerator dateGenerator = new DateGenerator();
            Price currentPrice = GBPriceCache.GetInstance().GetPrice(position.Symbol, analysisDate);
            // Steps the stop up from InitialStopLimit in whole multiples of R by which the day's
            // low exceeds the purchase price. For example, with initial 95, purchase 100, R 5 and
            // low 112, floor(12/5)=2 gives 105. A low of 98 gives floor(-0.4)=-1 and a stop of 90.
            double trailingStopLimit = position.InitialStopLimit + Math.Floor((currentPrice.Low - position.PurchasePrice) / position.R) * position.R;
            double trailingStopLimitScaled = trailingStopLimit;
            // daysHeld only appears in the adjustment log line.
            double daysHeld = Math.Abs(dateGenerator.DaysBetweenActual(position.PurchaseDate, analysisDate));

            // When IsEpoch holds for LastStopAdjustment, the first adjustment is computed with the
            // configured volatility window. The else branch instead enforces a minimum spacing and
            // uses the days since the last adjustment as the window.
            if (IsEpoch(position.LastStopAdjustment))
            {
                // Calculate trailing stop limit.
                BollingerBandElementsByDate bollingerBandElementsByDate = GetBollingerBandElementsByDate(analysisDate);
                if (bollingerBandElementsByDate == null)
                    return null;
                // Computes a volatility-based stop with the configured scaling window and the
                // hedge ATR multiplier.
                trailingStopLimitScaled = GetHedgeStopLimitWithScalingAverageTrueRange(analysisDate, currentPrice, position, trailingStopLimit, 
                    configuration.StopLimitScalingVolatilityDays, configuration.HedgeATRMultiplier);
                // The larger of the R-step stop and the volatility stop wins. For example, with
                // high 110, low 106 and volatility 4 the scaled stop is 108-4=104, so max(105,
                // 104) keeps 105.
                trailingStopLimit = Math.Max(trailingStopLimit, trailingStopLimitScaled);

                // Check to see if the stop limit is greater than or equal to the current Low or the current Close. If so, return null.
                if (trailingStopLimit >= currentPrice.Low || trailingStopLimit >= currentPrice.Close)
                {
                    // A stop at or above the day's low or close would trigger immediately, so no
                    // adjustment is returned. The log shows only the low, even when the close
                    // caused the rejection.
                    MDTrace.WriteLine(LogLevel.DEBUG, string.Format("The calculated trailing stop for {0} of {1} would be higher than the Low/Close of {2}.",
                        position.Symbol, FormatCurrency(trailingStopLimit), FormatCurrency(currentPrice.Low)));
                    return null;
                }

                // Check to see if the stop limit is less than or equal to the current stop (only allow raising the stop limit).
                if (Numerics.Round(trailingStopLimit) <= Numerics.Round(position.TrailingStopLimit))
                {
                    // Both sides are rounded before comparing, so a rise smaller than the rounding
                    // step counts as no change and the stop is left as it is.
                    MDTrace.WriteLine(LogLevel.DEBUG, string.Format("The calculated trailing stop for {0} of {1} would be less than or equal to the existing stop limit of {2}.",
                        position.Symbol, FormatCurrency(trailingStopLimit), FormatCurrency(position.TrailingStopLimit)));
                    return null;
                }

                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("****************************** A D J U S T   S T O P  L I M I T ************************"));
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Adjusting StopLimit on {0} after {1} days for {2} from {3} to {4}.  Purchase Price: {5} Current Price:{6} Spread:{7} Shares:{8}",
                    analysisDate.ToShortDateString(),
                    daysHeld,
                    position.Symbol,
                    FormatCurrency(position.TrailingStopLimit),
                    FormatCurrency(trailingStopLimit),
                    FormatCurrency(position.PurchasePrice),
                    FormatCurrency(currentPrice.Close),
                    FormatPercent((currentPrice.Close - trailingStopLimit) / trailingStopLimit),
                    FormatNumber(position.Shares)));
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("*****************************************************************************************"));

                // The id is built from the symbol and the purchase date only, so every adjustment
                // of one position carries the same StopLimitId. PreviousStop falls back to
                // InitialStopLimit while TrailingStopLimit is still 0.
                StopLimit stopLimit = new StopLimit()
                {
                    StopLimitId = position.Symbol + DateTimeToStringYYYYMMDDMMSSTT(position.PurchaseDate),
                    Symbol = position.Symbol,
                    AnalysisDate = analysisDate,
                    PreviousStop = (0 == position.TrailingStopLimit) ? position.InitialStopLimit : position.TrailingStopLimit,
                    NewStop = trailingStopLimit,
                    CurrentPriceLow = currentPrice.Low,
                    CurrentPriceClose = currentPrice.Close,
                    PriceTrendIndicatorSlope = 0
                };
                // The position itself is updated. These two writes are what move later calls into
                // the throttled branch and raise the bar for the next increase.
                position.TrailingStopLimit = trailingStopLimit;
                position.LastStopAdjustment = analysisDate;
                return stopLimit;
            }
            else
            {
                // The absolute value makes the count the same whatever the order of the two dates.
                double daysSinceLastStopAdjustment = Math.Abs(dateGenerator.DaysBetweenActual(position.LastStopAdjustment, analysisDate));
                // While fewer than HedgeMinDaysBetweenStopAdjustments days have passed since the
                // last move, no new stop is computed at all.
                if (daysSinceLastStopAdjustment < configuration.HedgeMinDaysBetweenStopAdjustments)
                {
                    MDTrace.WriteLine(LogLevel.DEBUG, string.Format("The trailing stop for {0} was adjusted {1} days ago.  HedgeMinDaysBetweenStopAdjustments is {2}",
                    position.Symbol, daysSinceLastStopAdjustment, configuration.HedgeMinDaysBetweenStopAdjustments));
                    return null;
                }

                // The volatility window here is the number of days since the last adjustment,
                // truncated to int, rather than StopLimitScalingVolatilityDays. For example, 7.0
                // days gives a 7-day window.
                trailingStopLimitScaled = GetHedgeStopLimitWithScalingAverageTrueRange(analysisDate, currentPrice, position, trailingStopLimit,
                    (int)daysSinceLastStopAdjustment, configuration.HedgeATRMultiplier);
                trailingStopLimit = Math.Max(trailingStopLimit, trailingStopLimitScaled);

                // Check to see if the stop limit is greater than or equal to the current Low or the current Close. If so, return null.
                if (trailingStopLimit >= currentPrice.Low || trailingStopLimit >= currentPrice.Close)
                {
                    MDTrace.WriteLine(LogLevel.DEBUG, string.Format("The calculated trailing stop for {0} of {1} would be higher than the Low/Close of {2}.",
                        position.Symbol, FormatCurrency(trailingStopLimit), FormatCurrency(currentPrice.Low)));
                    return null;
                }


                // Raise-only rule: the rounded new stop must be strictly above the rounded current
                // stop. Equal or lower values fall through to the else and return null.
                if (Numerics.Round(position.TrailingStopLimit) < Numerics.Round(trailingStopLimit))
                {
                    MDTrace.WriteLine(LogLevel.DEBUG, string.Format("****************************** A D J U S T   S T O P  L I M I T ************************"));
                    MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Adjusting StopLimit on {0} after {1} days for {2} from {3} to {4}.  Purchase Price: {5} Current Price:{6} Spread:{7} Shares:{8}",
                        analysisDate.ToShortDateString(),
                        daysHeld,
                        position.Symbol,
                        FormatCurrency(position.TrailingStopLimit),
                        FormatCurrency(trailingStopLimit),
                        FormatCurrency(position.PurchasePrice),
                        FormatCurrency(currentPrice.Close),
                        FormatPercent((currentPrice.Close - trailingStopLimit) / trailingStopLimit),
                        FormatNumber(position.Shares)));
                    MDTrace.WriteLine(LogLevel.DEBUG, string.Format("****************************************************************************************"));

                    // Built the same way as in the first branch. The result is returned only when
                    // the stop actually rises.
                    StopLimit stopLimit = new StopLimit()
                    {
                        StopLimitId = position.Symbol + DateTimeToStringYYYYMMDDMMSSTT(position.PurchaseDate),
                        Symbol = position.Symbol,
                        AnalysisDate = analysisDate,
                        PreviousStop = (0 == position.TrailingStopLimit) ? position.InitialStopLimit : position.TrailingStopLimit,
                        NewStop = trailingStopLimit,
                        CurrentPriceLow = currentPrice.Low,
                        CurrentPriceClose = currentPrice.Close,
                        PriceTrendIndicatorSlope = 0
                    };
                    position.TrailingStopLimit = trailingStopLimit;
                    position.LastStopAdjustment = analysisDate;
                    return stopLimit;
                }
                else
                {
                    // The rounded values are computed only so the log shows the same numbers the
                    // comparison used.
                    double stopLimitRounded = Numerics.Round(position.TrailingStopLimit);
                    double trailingStopLimitRounded = Numerics.Round(trailingStopLimit);
                    MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Not Adjusting Stop Limit for {0} because the new trailing stop limit would be less than or equal to the " +
                        "current trailing stop limit. Current Trailing Stop Limit:{1}, Calculated Trailing Stop Limit:{2}.",
                        position.Symbol, FormatCurrency(stopLimitRounded), FormatCurrency(trailingStopLimitRounded)));
                    return null;
                }
            }
        }

        private double GetHedgeStopLimitWithScalingAverageTrueRange(DateTime analysisDate, Price currentPrice, 
                PELVOROPosition position, double stopLimitNonScaled, int stopLimitScalingVolatilityDays, double hedgeATRMultiplier)
        {
            MDTrace.WriteLine(LogLevel.DEBUG, string.Format("GetHedgeStopLimitWithScalingAverageTrueRange: Symbol:{0}", position.Symbol));

            double avgTrueRange = double.NaN;
            // Passes the window and the hedge ATR multiplier straight to the volatility generator.
            // The stop is then placed that distance below the day's midpoint.
            avgTrueRange = VolatilityGenerator.CalculateVolatility(position.Symbol, analysisDate, stopLimitScalingVolatilityDays, hedgeATRMultiplier);
            // On NaN the unscaled stop is returned, so the caller's Math.Max leaves the R-step
            // stop unchanged.
            if (Double.IsNaN(avgTrueRange))
            {
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Unable to calculate AverageTrueRange for {0} on {1}.  Using non-scaled stop limit.",
                    position.Symbol, analysisDate.ToShortDateString()));
                return stopLimitNonScaled;
            }

            // For example, a high of 110, a low of 106 and a volatility of 4 give (110+106)/2 - 4
            // = 104.
            double newStopLimit = ((currentPrice.High + currentPrice.Low)/2) - avgTrueRange;

            return newStopLimit;
        }

        private BollingerBandElementsByDate GetBollingerBandElementsByDate(DateTime analysisDate)
        {
            // Same gate as the start of IsOpenHedgeIndicator: the hedge symbol must have a price
            // dated on the analysis day.
            Prices prices = GBPriceCache.GetInstance().GetPrices(HedgeShortSymbol, analysisDate, PRICING_DAYS);
            if (prices == null || !prices[0].Date.Date.Equals(analysisDate.Date))
            {
                Display(string.Format("Cannot evaluate IsHedgeCloseIndicatorOn for candidate {0} due to lack of current price on {1}", HedgeShortSymbol, analysisDate.ToShortDateString()));
                return null;
            }

            BollingerBands bollingerBands = BollingerBandGenerator.GenerateBollingerBands(prices, 20);
            BollingerBandElementsByDate bollingerBandElementsByDate = bollingerBands.GetBollingerBandElementsByDate();

            // Returning null on a missing key lets callers index analysisDate directly once they
            // have checked for null.
            if (!bollingerBandElementsByDate.ContainsKey(analysisDate))
            {
                Display(string.Format("Cannot evaluate IsHedgeCloseIndicatorOn for candidate {0} due to lack of current price on {1}", HedgeShortSymbol, analysisDate.ToShortDateString()));
                return null;
            }
            return bollingerBandElementsByDate;
        }
        public void DisplayBandSlopes(DateTime analysisDate)
        {
            // The banner and every Display call are still dropped unless Verbose is set on this
            // manager, even though the slope manager below is forced to be verbose.
            Display("***** B A N D  S L O P E S " + analysisDate.ToShortDateString() + " *****");

            Prices prices = GBPriceCache.GetInstance().GetPrices(HedgeShortSymbol, analysisDate, PRICING_DAYS);
            if (prices == null || !prices[0].Date.Date.Equals(analysisDate.Date))
            {
                Display(string.Format("Cannot evaluate IsHedgeCloseIndicatorOn for candidate {0} due to lack of current price on {1}", HedgeShortSymbol, analysisDate.ToShortDateString()));
                return;
            }

            BollingerBands bollingerBands = BollingerBandGenerator.GenerateBollingerBands(prices, 20);
            BollingerBandElementsByDate bollingerBandElementsByDate = bollingerBands.GetBollingerBandElementsByDate();

            if (!bollingerBandElementsByDate.ContainsKey(analysisDate))
            {
                Display(string.Format("Cannot evaluate IsHedgeCloseIndicatorOn for candidate {0} due to lack of current price on {1}", HedgeShortSymbol, analysisDate.ToShortDateString()));
                return;
            }

            BollingerBandElement currentPriceBollingerBandElement = bollingerBandElementsByDate[analysisDate];

            // Verbose is forced to true so the slope manager's own output appears whenever this
            // method is called, regardless of this manager's flag.
            SlopeManager slopeManager = new SlopeManager(bollingerBandElementsByDate, analysisDate) { Verbose = true };
            Display("++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++");
            slopeManager.DisplaySlopes();
            Display("++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++");
            slopeManager.DisplaySlopesNumeric();
            Display("++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++");
        }

    }
}
