/*
 * Screens single symbols for a momentum strategy and scores the ones that pass. GenerateCandidate
 * runs an ordered chain of checks and returns at the first failure with Violation set: data
 * lookups come first, then price, liquidity, return and beta tests. A symbol that passes is scored
 * from a least-squares fit of its log closing prices. GenerateCandidateForFallback applies a
 * shorter chain to a configured symbol list, and GetFallbackCandidateOfLastResort skips every
 * check except the price count and picks the steepest slope. All three use the same regression and
 * annualizing steps, and the first two share HasReturnViolation.
 */
using MarketData.CNNProcessing;
using MarketData.DataAccess;
using MarketData.Generator.Indicators;
using MarketData.MarketDataModel;
using MarketData.Numerical;
using MarketData.Utils;

using System;
using System.Collections.Generic;
using System.Linq;


namespace MarketData.Generator.CMMomentum
{
    public class CMCandidateGenerator
    {
        private CMCandidateGenerator() { }

        /// <summary>
        /// Checks run in a fixed order, and the first failure decides the Reason. Rejections before
        /// the regression return an object with only Violation, Reason and ReasonCategory set, so
        /// they carry no Symbol. Rejections from the beta and Sharpe checks happen after the
        /// metrics are filled in, so they do carry Symbol, dates and score.
        /// </summary>
        public static CMCandidate GenerateCandidate(string symbol, DateTime tradeDate, DateTime analysisDate, CMParams cmParams, List<string> symbolsHeld = null)
        {
            CMCandidate cmCandidate = new CMCandidate();

            Fundamental fundamental = FundamentalDA.GetFundamentalMaxDate(symbol, tradeDate);
            if(fundamental == null)
            {
                cmCandidate.Violation = true;
                cmCandidate.Reason = string.Format("No fundamental.");
                cmCandidate.ReasonCategory = string.Format("No fundamental.");
                return cmCandidate;
            }

            // A market cap equal to the lower limit passes; only strictly smaller values are
            // rejected.
            if (fundamental.MarketCap < cmParams.MarketCapLowerLimit)
            {
                cmCandidate.Violation = true;
                cmCandidate.Reason = string.Format("MarketCapLowerLimit constraint violation.");
                cmCandidate.ReasonCategory = string.Format("MarketCapLowerLimit constraint violation.");
                return cmCandidate;
            }

            // String Equals is an ordinal, case-sensitive match, so the held list must use the
            // same spelling as the symbol.
            if (symbolsHeld != null && symbolsHeld.Any(x => x.Equals(symbol)))
            {
                cmCandidate.Violation = true;
                cmCandidate.Reason = string.Format("Already held.");
                cmCandidate.ReasonCategory = string.Format("Already held.");
                return cmCandidate;
            }

            if (cmParams.NoTradeSymbolsList != null && cmParams.NoTradeSymbolsList.Any(x => x.Equals(symbol)))
            {
                cmCandidate.Violation = true;
                cmCandidate.Reason = string.Format("Candidate in the No-Trade list.");
                cmCandidate.ReasonCategory = string.Format("Candidate in the No-Trade list.");
                return cmCandidate;
            }

            // Non-equity instruments are excluded here; neither fallback path applies this check.
            CompanyProfile companyProfile = CompanyProfileDA.GetCompanyProfile(symbol);
            if(!companyProfile.IsEquity)
            {
                cmCandidate.Violation = true;
                cmCandidate.Reason = string.Format("Candidate is not an equity.");
                cmCandidate.ReasonCategory = string.Format("Candidate is not an equity.");
                return cmCandidate;
            }

            // Fetches 15 more days than the moving-average window, and any shortfall in the
            // returned count is a violation; e.g. a 200-day window needs exactly 215 prices.
            Prices prices = PricingDA.GetPrices(symbol, tradeDate, cmParams.MovingAverageConstraintDays + 15);
            if(prices == null || cmParams.MovingAverageConstraintDays + 15 != prices.Count)
            {
                cmCandidate.Violation = true;
                cmCandidate.Reason = string.Format("Insufficient pricing to generate moving average.");
                cmCandidate.ReasonCategory = string.Format("Insufficient pricing to generate moving average.");
                return cmCandidate;
            }

            DMAPrices dMAPrices = MarketData.Generator.MovingAverage.MovingAverageGenerator.GenerateMovingAverage(prices,cmParams.MovingAverageConstraintDays);
            // Only element 0 of the moving-average series is compared. The symbol is rejected when
            // that point's price is strictly below its average; an equal price passes.
            if(dMAPrices[0].CurrentPrice < dMAPrices[0].AVGPrice)
            {
                cmCandidate.Violation = true;
                cmCandidate.Reason = string.Format("Current price is less than moving average.");
                cmCandidate.ReasonCategory = string.Format("Current price is less than moving average.");
                return cmCandidate;
            }

            // Fetches a separate window of DayCount prices for the remaining checks and the
            // regression, and the count must match exactly.
            prices = PricingDA.GetPrices(symbol, tradeDate, cmParams.DayCount);
            if (prices == null || cmParams.DayCount != prices.Count)
            {
                cmCandidate.Violation = true;
                cmCandidate.Reason = string.Format("Insufficient pricing data.");
                cmCandidate.ReasonCategory = string.Format("Insufficient pricing data.");
                return cmCandidate;
            }

            // Either the close or the open of the front price below 1.0 rejects the symbol.
            if (prices[0].Close < 1.0 || prices[0].Open < 1.0)
            {
                cmCandidate.Violation = true;
                cmCandidate.Reason = string.Format("Penny stock violation {0} Close price is {1}, Open price is {2}", symbol, Utility.FormatCurrency(prices[0].Close), Utility.FormatCurrency(prices[0].Open));
                cmCandidate.ReasonCategory = string.Format("Penny stock violation.");
                return cmCandidate;
            }

            cmCandidate.Volume = prices[0].Volume;
            // Counts low-volume days across the whole window and rejects only when more than one
            // day is under 10,000. A single thin day is tolerated; two such days fail.
            if (prices.Cast<Price>().Where(price => price.Volume < 10000).Count() > 1)
            {
                cmCandidate.Violation = true;
                cmCandidate.Reason = string.Format("Liquidity check violation for {0}.  Price volume must be above 10,000 ", symbol);
                cmCandidate.ReasonCategory = string.Format("Liquidity check violation.");
                return cmCandidate;
            }

            if (cmParams.UseOverExtendedIndicator)
            {
                // A null answer from the indicator is treated as not overextended and lets the
                // symbol through.
                bool? isOverextended = OverExtendedIndicator.IsOverextended(symbol, tradeDate, cmParams.UseOverExtendedIndicatorDays, cmParams.UseOverExtendedIndicatorViolationThreshhold, cmParams.UseOverExtendedIndicatorMarginPercent);
                if(isOverextended.HasValue && isOverextended.Value)
                {
                    cmCandidate.Violation = true;
                    cmCandidate.Reason = string.Format("OverExtended violation for {0}.  The security is price overextended for TradeDate:{1}.", symbol, Utility.DateTimeToStringMMHDDHYYYY(tradeDate));
                    cmCandidate.ReasonCategory = string.Format("OverExtended violation.  The security is price overextended.");
                    return cmCandidate;
                }
            }

            // One day in the window with an absolute return above DailyReturnLimit, in either
            // direction, is enough to reject the symbol.
            bool hasReturnViolation = HasReturnViolation(prices, cmParams.DailyReturnLimit);
            if(hasReturnViolation)
            {
                cmCandidate.Violation = true;
                cmCandidate.Reason = string.Format("Daily return violation for {0}.  A daily return exceeded {1}%.", symbol, cmParams.DailyReturnLimit);
                cmCandidate.ReasonCategory = string.Format("Daily return violation.  A daily return exceeded expectations.");
                return cmCandidate;
            }

            // Reverse reorders the list in place, so the element checked above as prices[0]
            // becomes the last x value in the fit. The sign of the slope depends on this step.
            prices.Reverse();

            double[] dataPoints = null;
            dataPoints = new double[prices.Count];

            for (int i = 0; i < prices.Count; i++)
            {
                Price price = prices[i];
                // Fitting logs of closes makes the slope a per-day log growth rate, so a steady
                // percentage trend forms a straight line. A zero close would give negative
                // infinity here, and a negative close would give NaN.
                dataPoints[i] = Math.Log(price.Close);
            }

            Numerical.LeastSquaresResultWithR2 result = Numerical.LeastSquaresHelper.CalculateLeastSquaresWithR2(dataPoints);
            // A fresh object replaces the one used for early rejections; from here on the
            // candidate carries Symbol, dates and metrics.
            cmCandidate = new CMCandidate();

            cmCandidate.Symbol = symbol;
            cmCandidate.AnalysisDate = analysisDate;
            cmCandidate.TradeDate = tradeDate;
            cmCandidate.DayCount = cmParams.DayCount;
            cmCandidate.Slope = result.Slope;
            // exp(slope) is the daily growth factor, and raising it to the power 252 compounds it
            // over 252 days. E.g. slope 0.001 gives exp(0.252), about 1.287, which is a growth
            // factor rather than a percentage.
            cmCandidate.AnnualizedReturn = Math.Pow(Math.Exp(cmCandidate.Slope), 252) ;

            // The factor is always positive, so a falling trend is marked by negating it. Slope
            // -0.001 gives exp(-0.252), about 0.777, which becomes -0.777 and ranks below any
            // rising symbol.
            if (cmCandidate.Slope < 0)
                cmCandidate.AnnualizedReturn *= -1 ;

            // Score weights the annualized factor by fit quality; e.g. R squared 0.8 times 1.287
            // gives about 1.03. A steady trend therefore beats a noisier one with the same slope.
            cmCandidate.Score = result.RSquared * cmCandidate.AnnualizedReturn ;
            cmCandidate.RSquared = result.RSquared;
            
            // Beta is taken over BetaMonths as of the trade date. NaN, a value of zero or below,
            // and, when enabled, a value above MaxBeta each reject the candidate, checked in that
            // order.
            cmCandidate.Beta = BetaGenerator.Beta(symbol, tradeDate, cmParams.BetaMonths, true);
            cmCandidate.BetaMonths = cmParams.BetaMonths;
            
            if(double.IsNaN(cmCandidate.Beta))
            {
                cmCandidate.Violation = true;
                cmCandidate.Reason = string.Format("Unable to calculate {0} month beta for {1} ", cmParams.BetaMonths, symbol);
                cmCandidate.ReasonCategory = string.Format("Beta cannot be calculated.");
                return cmCandidate;
            }

            if(cmCandidate.Beta <=0)
            {
                cmCandidate.Violation = true;
                cmCandidate.Reason = string.Format("Beta for {0} is less than or equal to zero {1}", symbol, cmCandidate.Beta);
                cmCandidate.ReasonCategory = string.Format("Beta is less than or equal to zero.");
                return cmCandidate;
            }

            if(cmParams.UseMaxBeta && cmCandidate.Beta > cmParams.MaxBeta)
            {
                cmCandidate.Violation = true;
                cmCandidate.Reason = string.Format("Beta for {0} exceeds maximum allowed.  Candidate beta {1}, Max Beta:{2}", symbol, cmCandidate.Beta, cmParams.MaxBeta);
                cmCandidate.ReasonCategory = string.Format("Beta exceeds maximum allowed.");
                return cmCandidate;
            }

            // The literal 12 is passed as the Sharpe period. A NaN result rejects the candidate
            // here, whereas both fallback paths substitute 0.0.
            cmCandidate.SharpeRatio = SharpeRatioGenerator.GenerateSharpeRatio(cmCandidate.Symbol, tradeDate, 12);
            if (double.IsNaN(cmCandidate.SharpeRatio))
            {
                cmCandidate.Violation = true;
                cmCandidate.Reason = string.Format("Unable to calculate Sharpe Ratio for {0}", symbol);
                cmCandidate.ReasonCategory = string.Format("Unable to calculate Sharpe Ratio.");
                return cmCandidate;
            }

            return cmCandidate;
        }

        /// <summary>
        /// Looser screen for the configured fallback list. It keeps the fundamental, market cap,
        /// held, price count, daily return and beta checks, but drops the no-trade list, equity,
        /// moving average, penny, liquidity and overextended tests. Reason strings here include the
        /// symbol.
        /// </summary>
        public static CMCandidate GenerateCandidateForFallback(string symbol, DateTime tradeDate, DateTime analysisDate, CMParams cmParams, List<string> symbolsHeld = null)
        {
            CMCandidate cmCandidate = new CMCandidate();

            Fundamental fundamental = FundamentalDA.GetFundamentalMaxDate(symbol, tradeDate);
            if (fundamental == null)
            {
                cmCandidate.Violation = true;
                cmCandidate.Reason = string.Format("No fundamental for {0}.", symbol);
                cmCandidate.ReasonCategory = string.Format("No fundamental.");
                return cmCandidate;
            }

            if (fundamental.MarketCap < cmParams.MarketCapLowerLimit)
            {
                cmCandidate.Violation = true;
                cmCandidate.Reason = string.Format("MarketCapLowerLimit constraint violation for {0}.", symbol);
                cmCandidate.ReasonCategory = string.Format("MarketCapLowerLimit constraint violation.");
                return cmCandidate;
            }

            if (symbolsHeld != null && symbolsHeld.Any(x => x.Equals(symbol)))
            {
                cmCandidate.Violation = true;
                cmCandidate.Reason = string.Format("{0} is already held.", symbol);
                cmCandidate.ReasonCategory = string.Format("Candidate already held.");
                return cmCandidate;
            }

            Prices prices = PricingDA.GetPrices(symbol, tradeDate, cmParams.DayCount);
            if (prices == null || cmParams.DayCount != prices.Count)
            {
                cmCandidate.Violation = true;
                cmCandidate.Reason = string.Format("Insufficient pricing data for {0}.  Required {1} days.", symbol, cmParams.DayCount);
                cmCandidate.ReasonCategory = string.Format("Insufficient pricing data.");
                return cmCandidate;
            }

            cmCandidate.Volume = prices[0].Volume;
            
            bool hasReturnViolation = HasReturnViolation(prices, cmParams.DailyReturnLimit);
            if (hasReturnViolation)
            {
                cmCandidate.Violation = true;
                cmCandidate.Reason = string.Format("Daily return violation for {0}.  A daily return exceeded {1}%.", symbol, cmParams.DailyReturnLimit);
                cmCandidate.ReasonCategory = string.Format("Daily return violation.  A daily return exceeded the limit.");
                return cmCandidate;
            }

            prices.Reverse();

            double[] dataPoints = null;
            dataPoints = new double[prices.Count];

            for (int i = 0; i < prices.Count; i++)
            {
                Price price = prices[i];
                dataPoints[i] = Math.Log(price.Close);
            }

            Numerical.LeastSquaresResultWithR2 result = Numerical.LeastSquaresHelper.CalculateLeastSquaresWithR2(dataPoints);
            cmCandidate = new CMCandidate();

            cmCandidate.Symbol = symbol;
            cmCandidate.AnalysisDate = analysisDate;
            cmCandidate.TradeDate = tradeDate;
            cmCandidate.DayCount = cmParams.DayCount;
            cmCandidate.Slope = result.Slope;
            cmCandidate.AnnualizedReturn = Math.Pow(Math.Exp(cmCandidate.Slope), 252);

            if (cmCandidate.Slope < 0)
                cmCandidate.AnnualizedReturn *= -1;

            cmCandidate.Score = result.RSquared * cmCandidate.AnnualizedReturn;
            cmCandidate.RSquared = result.RSquared;

            // This Beta overload receives no trade date, unlike the call in GenerateCandidate.
            cmCandidate.Beta = BetaGenerator.Beta(symbol, cmParams.BetaMonths, true);
            cmCandidate.BetaMonths = cmParams.BetaMonths;

            if (double.IsNaN(cmCandidate.Beta))
            {
                cmCandidate.Violation = true;
                cmCandidate.Reason = string.Format("Unable to calculate {0} month beta for {1} ", cmParams.BetaMonths, symbol);
                cmCandidate.ReasonCategory = string.Format("Beta could not be calculated.");
                return cmCandidate;
            }

            if (cmCandidate.Beta <= 0)
            {
                cmCandidate.Violation = true;
                cmCandidate.Reason = string.Format("Beta for {0} is less than or equal to zero {1}", symbol, cmCandidate.Beta);
                cmCandidate.ReasonCategory = string.Format("Beta is less than or equal to zero.");
                return cmCandidate;
            }

            if (cmParams.UseMaxBeta && cmCandidate.Beta > cmParams.MaxBeta)
            {
                cmCandidate.Violation = true;
                cmCandidate.Reason = string.Format("Beta for {0} exceeds maximum allowed.  Candidate beta {1}, Max Beta:{2}", symbol, cmCandidate.Beta, cmParams.MaxBeta);
                cmCandidate.ReasonCategory = string.Format("Beta exceeds maximum allowed.");
                return cmCandidate;
            }
            cmCandidate.SharpeRatio = SharpeRatioGenerator.GenerateSharpeRatio(cmCandidate.Symbol, tradeDate, 12);
            // A missing Sharpe ratio becomes 0.0, which keeps the candidate eligible instead of
            // rejecting it.
            if (double.IsNaN(cmCandidate.SharpeRatio))
                cmCandidate.SharpeRatio = 0.0;
            return cmCandidate;
        }
        /// <summary>
        /// Produces a candidate with no screening. Each symbol with exactly DayCount prices gets a
        /// scored candidate, and the one with the largest Slope, not Score, is returned. Symbols
        /// with too few prices are skipped silently. When none qualify, or the list is empty,
        /// FirstOrDefault yields null.
        /// </summary>
        public static CMCandidate GetFallbackCandidateOfLastResort(List<string> candidates, DateTime tradeDate, DateTime analysisDate, CMParams cmParams)
        {
            CMCandidates cmCandidates = new CMCandidates();

            foreach (string candidate in candidates)
            {
                Prices prices = PricingDA.GetPrices(candidate, tradeDate, cmParams.DayCount);
                if (prices == null || cmParams.DayCount != prices.Count)
                    continue;

                prices.Reverse();

                double[] dataPoints = null;
                dataPoints = new double[prices.Count];

                for (int i = 0; i < prices.Count; i++)
                {
                    Price price = prices[i];
                    dataPoints[i] = Math.Log(price.Close);
                }

                Numerical.LeastSquaresResultWithR2 result = Numerical.LeastSquaresHelper.CalculateLeastSquaresWithR2(dataPoints);
                CMCandidate cmCandidate = new CMCandidate();

                cmCandidate = new CMCandidate();

                cmCandidate.Symbol = candidate;
                cmCandidate.AnalysisDate = analysisDate;
                cmCandidate.TradeDate = tradeDate;
                cmCandidate.DayCount = cmParams.DayCount;
                cmCandidate.Slope = result.Slope;
                cmCandidate.AnnualizedReturn = Math.Pow(Math.Exp(cmCandidate.Slope), 252);

                if (cmCandidate.Slope < 0)
                    cmCandidate.AnnualizedReturn *= -1;

                cmCandidate.Score = result.RSquared * cmCandidate.AnnualizedReturn;
                cmCandidate.RSquared = result.RSquared;

                cmCandidate.Beta = BetaGenerator.Beta(candidate, tradeDate, cmParams.BetaMonths, true);
                cmCandidate.BetaMonths = cmParams.BetaMonths;

                // A beta of zero or below is forced to 0.01 rather than rejected. A NaN beta fails
                // this comparison and is kept as NaN.
                if (cmCandidate.Beta <= 0)
                    cmCandidate.Beta = .01;

                cmCandidate.SharpeRatio = SharpeRatioGenerator.GenerateSharpeRatio(cmCandidate.Symbol, tradeDate, 12);
                if (double.IsNaN(cmCandidate.SharpeRatio))
                    cmCandidate.SharpeRatio = 0.0;

                cmCandidates.Add(cmCandidate);
            }

            // Ordering is by raw Slope, so R squared plays no part in this choice.
            // OrderByDescending is stable, so with equal slopes the symbol earlier in the list
            // wins.
            CMCandidate cmElement = cmCandidates.Select(cmCandidate => cmCandidate).OrderByDescending(x => x.Slope).ToList().Take(1).FirstOrDefault();
            return cmElement;
        }

        /// <summary>
        /// Returns true at the first return whose absolute value is strictly above the limit, so a
        /// return exactly at the limit passes. The limit is compared directly with the values
        /// GetReturns produces.
        /// </summary>
        private static bool HasReturnViolation(Prices prices, double dailyReturnLimit)
        {
            float[] returns = prices.GetReturns();
            int i = 0;
            string symbol = prices.Take(1).First().Symbol;

            for (; i < returns.Length; i++)
            {
                if (Math.Abs(returns[i]) > dailyReturnLimit)
                {
                    return true;
                }
            }
            return false;
        }

    }
}
