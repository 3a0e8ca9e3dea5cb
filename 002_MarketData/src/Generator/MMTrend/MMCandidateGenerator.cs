/*
 * Screens one symbol on one trade date against a fixed sequence of momentum, liquidity and
 * fundamental rules, and scores it if it passes them all. Each rule that fails returns a candidate
 * marked as a violation with a reason, so the first failure ends the run. The checks run in a
 * fixed order: list and profile checks, then pricing history, then trend and moving-average tests,
 * then fundamentals and slopes. A candidate that passes every check is scored by fitting a
 * least-squares line to the log closes. Any exception is also turned into a violation rather than
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using MarketData.Utils;
using MarketData.MarketDataModel;
using MarketData.Numerical;
using MarketData.Generator.Indicators;
using MarketData.Cache;
using MarketData.DataAccess;
using MarketData.Generator.MovingAverage;

namespace MarketData.Generator.MMTrend
{
    /// <summary>
    /// Holds only static logic, so callers use GenerateCandidate directly and never need an
    /// instance.
    /// </summary>
    public class MMCandidateGenerator
    {
        /// <summary>
        /// Number of prices requested, ending at the trade date, and the minimum count accepted.
        /// The 52-week low and high are taken over these same prices.
        /// </summary>
        private static readonly int PRICING_DAYS = 260;

        public MMCandidateGenerator()
        {

        }
        /// <summary>
        /// Returns a candidate that either has Violation set with a Reason or carries the scoring
        /// fields. Cheap checks against symbolsHeld and the parameter lists come before any data
        /// access. A null symbolsHeld or a null NoTradeSymbolsList skips that check. An empty or
        /// null OnlyTradeSymbolsList admits every symbol.
        /// </summary>
        public static MMCandidate GenerateCandidate(string symbol, DateTime tradeDate, MMParams mmParams, List<string> symbolsHeld = null)
        {
            MMCandidate mmCandidate = new MMCandidate();
            try
            {
                if(symbolsHeld!=null && symbolsHeld.Any(x=>x.Equals(symbol)))
                {
                    mmCandidate.Violation = true;
                    mmCandidate.Symbol = symbol;
                    mmCandidate.Reason = String.Format("Already held violation.",symbol);
                    return mmCandidate;
                }
                if(mmParams.OnlyTradeSymbolsList != null && mmParams.OnlyTradeSymbolsList.Count>0)
                {
                    if (!mmParams.OnlyTradeSymbolsList.Any(x=>x.Equals(symbol)))
                    {
                        mmCandidate.Violation = true;
                        mmCandidate.Symbol = symbol;
                        mmCandidate.Reason = String.Format("Only-Trade list violation.", symbol);
                        return mmCandidate;
                    }
                }
                if (mmParams.NoTradeSymbolsList != null)
                {
                    if(mmParams.NoTradeSymbolsList.Any(x=>x.Equals(symbol)))
                    {
                        mmCandidate.Violation = true;
                        mmCandidate.Symbol = symbol;
                        mmCandidate.Reason = String.Format("No-Trade list violation.", symbol);
                        return mmCandidate;
                    }
                }
                CompanyProfile companyProfile = CompanyProfileDA.GetCompanyProfile(symbol);
                // A missing profile is always rejected. A profile that is not an equity is
                // rejected only when EquityOnly is set.
                if (companyProfile == null || (!companyProfile.IsEquity && mmParams.EquityOnly))
                {
                    mmCandidate.Violation = true;
                    mmCandidate.Symbol = symbol;
                    mmCandidate.Reason = String.Format("Equity only violation");
                    return mmCandidate;
                }
                DateGenerator dateGenerator = new DateGenerator();

                Prices prices = GBPriceCache.GetInstance().GetPrices(symbol, tradeDate, PRICING_DAYS);
                if(prices==null || prices.Count<PRICING_DAYS)
                {
                    mmCandidate.Violation = true;
                    mmCandidate.Symbol = symbol;
                    mmCandidate.Reason = String.Format("Insufficient pricing history, {0} days required.", PRICING_DAYS);
                    return mmCandidate;
                }
                // Counts the days below MinVolume across all 260 prices. When LiquidityCheck is
                // on, a single such day is enough to reject the symbol.
                int lowVolumeDays = prices.Cast<Price>().Where(xPrice => xPrice.Volume < mmParams.MinVolume).Count();
                if (mmParams.LiquidityCheck && lowVolumeDays > 0)
                {
                    mmCandidate.Violation = true;
                    mmCandidate.Symbol = symbol;
                    mmCandidate.Reason = String.Format("Insufficient liquidity.");
                    return mmCandidate;
                }
                // The prices are ordered newest first, so element 0 must be the trade date itself.
                // A stale series, for example one whose last price is from the day before, is
                // rejected here.
                Price currentPrice = prices[0];
                if (currentPrice.Date != tradeDate)
                {
                    mmCandidate.Violation = true;
                    mmCandidate.Symbol = symbol;
                    mmCandidate.Reason = "pricing date!=trade date.";
                    return mmCandidate;
                }
                // Each slice is averaged with a window equal to its own length, so the one window
                // covers the whole slice and element 0 gives the current 50-, 150- and 200-price
                // average. The 15-price slice feeds only the volatility figure.
                Prices pricesdma50 = new Prices(prices.Take(50).ToList<Price>());
                Prices pricesdma15 = new Prices(prices.Take(15).ToList<Price>());
                Prices pricesdma150 = new Prices(prices.Take(150).ToList<Price>());
                Prices pricesdma200 = new Prices(prices.Take(200).ToList<Price>());

                DMAPrices dma50Prices = MovingAverageGenerator.GenerateMovingAverage(pricesdma50, pricesdma50.Count);
                DMAPrices dma150Prices = MovingAverageGenerator.GenerateMovingAverage(pricesdma150, pricesdma150.Count);
                DMAPrices dma200Prices = MovingAverageGenerator.GenerateMovingAverage(pricesdma200, pricesdma200.Count);

                double dma50Close = dma50Prices[0].AVGPrice;
                double dma150Close = dma150Prices[0].AVGPrice;
                double dma200Close = dma200Prices[0].AVGPrice;

                double volatility = pricesdma15.Volatility();

                // The trend stack allows equality in the first three tests (close versus the 150
                // and 200 averages, and 150 versus 200). It requires strict order in the last
                // three: the 50 average above the 150 and 200 averages, and the close above the 50
                // average.
                if (currentPrice.Close < dma150Close)
                {
                    mmCandidate.Violation = true;
                    mmCandidate.Symbol = symbol;
                    mmCandidate.Reason = "Trend#1 Violation : currentPrice.Close<=dma150Close.";
                    return mmCandidate;
                }
                if (currentPrice.Close < dma200Close)
                {
                    mmCandidate.Violation = true;
                    mmCandidate.Reason = "Trend#1 Violation : currentPrice.Close<=dma200Close.";
                    return mmCandidate;
                }


                if (dma150Close < dma200Close)
                {
                    mmCandidate.Violation = true;
                    mmCandidate.Symbol = symbol;
                    mmCandidate.Reason = "Trend#2 Violation : dma150Close<=dma200Close.";
                    return mmCandidate;
                }
                if (dma50Close <= dma150Close)
                {
                    mmCandidate.Violation = true;
                    mmCandidate.Symbol = symbol;
                    mmCandidate.Reason = "Trend#4 Violation : (dma50Close<=dma150Close)&&(dma50Close<=dma200Close).";
                    return mmCandidate;
                }
                if (dma50Close <= dma200Close)
                {
                    mmCandidate.Violation = true;
                    mmCandidate.Symbol = symbol;
                    mmCandidate.Reason = "Trend#4a Violation : dma50Close<=dma200Close.";
                    return mmCandidate;
                }
                if (currentPrice.Close <= dma50Close)
                {
                    mmCandidate.Violation = true;
                    mmCandidate.Symbol = symbol;
                    mmCandidate.Reason = "Trend#5 Violation : currentPrice.Close<=dma50Close.";
                    return mmCandidate;
                }
                // For example, a low of 80 and a current close of 120 give (120-80)/80*100 = 50,
                // which must be at least MinPercentReturnOver52WeekLow.
                double price52WeekLow = prices.Min(x => x.Close);
                double current = currentPrice.Close;
                double percentReturnOver52WeekLow = (current - price52WeekLow) / price52WeekLow * 100.0;

                if (percentReturnOver52WeekLow < mmParams.MinPercentReturnOver52WeekLow)
                {
                    mmCandidate.Violation = true;
                    mmCandidate.Symbol = symbol;
                    mmCandidate.Reason = String.Format("Trend#6 Violation : percentReturnOver52WeekLow<={0}.", mmParams.MinPercentReturnOver52WeekLow);
                    return mmCandidate;
                }
                double price52WeekHigh = prices.Max(x => x.Close);
                double percentReturnProximityTo52WeekHigh = double.NaN;
                // Below the high, the distance is measured relative to the current close. For
                // example, a high of 130 and a close of 120 give (130-120)/120*100 ≈ 8.33, which
                // fails if it exceeds MinPercentReturnProximityTo52WeekHigh. At or above the high,
                // the figure is computed but never rejects.
                if(current<price52WeekHigh)
                    percentReturnProximityTo52WeekHigh = (price52WeekHigh - current) / current * 100.0;
                else
                    percentReturnProximityTo52WeekHigh = (current-price52WeekHigh) / price52WeekHigh * 100.0;

                if (current < price52WeekHigh && percentReturnProximityTo52WeekHigh > mmParams.MinPercentReturnProximityTo52WeekHigh)
                {
                    mmCandidate.Violation = true;
                    mmCandidate.Symbol = symbol;
                    mmCandidate.Reason = String.Format("Trend#7 Violation :PercentReturnProximityTo52WeekHigh<{0}.", mmParams.MinPercentReturnProximityTo52WeekHigh);
                    return mmCandidate;
                }
                RSICollection rsiCollection = RSIGenerator.GenerateRSI(symbol, currentPrice.Date, 30, 14);
                // The last element of the RSI series is read as the latest value. A null or empty
                // series is rejected just as a low reading is.
                if (rsiCollection == null || rsiCollection.Count == 0 || rsiCollection[rsiCollection.Count-1].RSI <mmParams.MinRSI)
                {
                    mmCandidate.Violation = true;
                    mmCandidate.Symbol = symbol;
                    mmCandidate.Reason = "Trend#8 Violation : rsiCollection[rsiCollection.Count-1].RSI<70.";
                    return mmCandidate;
                }

                double epsSlope = double.NaN;
                double profitMarginSlope = double.NaN;
                DateTime epsStartDate = DateTime.MinValue;
                DateTime epsEndDate = DateTime.MinValue;

                // Fundamental screens apply only to equities; non-equities reach this point only
                // when EquityOnly is off.
                if(companyProfile.IsEquity)
                {
                    Fundamental fundamental = FundamentalDA.GetFundamentalMaxDate(symbol, tradeDate);

                    if (null == fundamental)
                    {
                        mmCandidate.Violation = true;
                        mmCandidate.Symbol = symbol;
                        mmCandidate.Reason = "Trend#14 Violation : Missing Fundamental.";
                        return mmCandidate;
                    }
                    double minMarketCap = 1000000000.0;
                    // Written as a negated >=, so a NaN market cap fails too, because every
                    // comparison with NaN is false.
                    if(!(fundamental.MarketCap>=minMarketCap))
                    {
                        mmCandidate.Violation = true;
                        mmCandidate.Symbol = symbol;
                        mmCandidate.Reason = "Trend#14 Violation : Market Cap";
                        return mmCandidate;
                    }
                    if(true && (double.IsNaN(fundamental.EBITDA) || fundamental.EBITDA<=0.0))
                    {
                        mmCandidate.Violation = true;
                        mmCandidate.Symbol = symbol;
                        mmCandidate.Reason = "Trend#14 Violation : EBITDA";
                        return mmCandidate;
                    }
                    if(true && (double.IsNaN(fundamental.RevenuePerShare) || fundamental.RevenuePerShare<0.0))
                    {
                        mmCandidate.Violation = true;
                        mmCandidate.Symbol = symbol;
                        mmCandidate.Reason = "Trend#14 Violation : Revenue Per Share";
                        return mmCandidate;
                    }
                    bool usePEScreen = true;
                    if (usePEScreen && double.IsNaN(fundamental.PE) || fundamental.PE <= 0)
                    {
                        mmCandidate.Violation = true;
                        mmCandidate.Symbol = symbol;
                        mmCandidate.Reason = "Trend#14 Violation : UsePEScreen";
                        return mmCandidate;
                    }
                }
                List<double> dma200PricesOverHorizon = new List<double>();
                // The start date reaches ten days further back than the horizon so that enough
                // pricing dates can be found. The list is then cut to DMA200Horizon dates, and
                // fewer than that is a violation.
                DateTime dma200PricesStartDate = dateGenerator.GenerateHistoricalDate(currentPrice.Date, mmParams.DMA200Horizon + 10);
                List<DateTime> dma200PricesDates = PricingDA.GetPricingDatesBetween(dma200PricesStartDate, currentPrice.Date);
                dma200PricesDates = dma200PricesDates.Take(mmParams.DMA200Horizon).ToList<DateTime>();
                if (dma200PricesDates.Count < mmParams.DMA200Horizon)
                {
                    mmCandidate.Violation = true;
                    mmCandidate.Symbol = symbol;
                    mmCandidate.Reason = String.Format("Trend#3a Violation : Insufficient data to calulate DMA(200).  Requires {0} days of DMA(200)", mmParams.DMA200Horizon);
                    return mmCandidate;
                }
                // A date without a full 200-price window is skipped, so the averaged series can
                // hold fewer points than the horizon. Inserting at index 0 stores the averages in
                // the reverse of the date iteration order before the slope is fitted. A slope of
                // zero or below rejects the symbol.
                foreach (DateTime pricingDate in dma200PricesDates)
                {
                    Prices prices200 = GBPriceCache.GetInstance().GetPrices(symbol, pricingDate, MovingAverageGenerator.DayCount200);
                    if (prices200 == null || prices200.Count < MovingAverageGenerator.DayCount200)
                        continue;
                    dma200Prices = MovingAverageGenerator.GenerateMovingAverage(prices200, MovingAverageGenerator.DayCount200);
                    dma200PricesOverHorizon.Insert(0, dma200Prices[0].AVGPrice);
                }
                double[] dma200PricesArr = dma200PricesOverHorizon.ToArray();
                double dma200Slope = MarketData.Numerical.Numerics.Slope(ref dma200PricesArr);
                if (dma200Slope <=0.0)
                {
                    mmCandidate.Violation = true;
                    mmCandidate.Symbol = symbol;
                    mmCandidate.Reason = String.Format("Trend#3 Violation : Slope of {0} days of 200DMA >0.", mmParams.DMA200Horizon);
                    return mmCandidate;
                }
                if (companyProfile.IsEquity && mmParams.EPSCheck)
                {
                    // At least three EPS values are required. The first three are reversed before
                    // the slope is fitted, and a slope of zero or below rejects the symbol.
                    TimeSeriesCollection epses = FundamentalDA.GetEPS(symbol, currentPrice.Date);
                    if (epses == null || epses.Count < 3)
                    {
                        mmCandidate.Violation = true;
                        mmCandidate.Symbol = symbol;
                        mmCandidate.Reason = "Trend#9 Violation : No EPS time series to perform check.";
                        return mmCandidate;
                    }
                    epses = new TimeSeriesCollection(epses.Take(3).ToList<TimeSeriesElement>());
                    epsStartDate = epses.Min(x => x.AsOf);
                    epsEndDate = epses.Max(x => x.AsOf);
                    float[] epseArray = epses.ToFloat();
                    epseArray = MarketData.Numerical.Numerics.Reverse(ref epseArray);
                    epsSlope = MarketData.Numerical.Numerics.Slope(epseArray);
                    if (epsSlope <= 0)
                    {
                        mmCandidate.Violation = true;
                        mmCandidate.Symbol = symbol;
                        mmCandidate.Reason = "Trend#9 Violation : epsSlope<=0.";
                        return mmCandidate;
                    }
                }
                if (companyProfile.IsEquity && mmParams.ProfitMarginCheck)
                {
                    // Uses the same three-point reversed-slope rule as EPS, applied to quarterly
                    // profit margins. It also overwrites the start and end dates set by the EPS
                    // step.
                    TimeSeriesCollection profitMargins = IncomeStatementDA.GetProfitMarginMaxAsOf(symbol, currentPrice.Date, IncomeStatement.PeriodType.Quarterly);
                    if (profitMargins == null || profitMargins.Count < 3)
                    {
                        mmCandidate.Violation = true;
                        mmCandidate.Symbol = symbol;
                        mmCandidate.Reason = "Trend#10 Violation : No Profit Margin series to perform check.";
                        return mmCandidate;
                    }
                    profitMargins = new TimeSeriesCollection(profitMargins.Take(3).ToList<TimeSeriesElement>());
                    epsStartDate = profitMargins.Min(x => x.AsOf);
                    epsEndDate = profitMargins.Max(x => x.AsOf);
                    float[] profitMarginArray = profitMargins.ToFloat();
                    profitMarginArray = MarketData.Numerical.Numerics.Reverse(ref profitMarginArray);
                    profitMarginSlope = MarketData.Numerical.Numerics.Slope(profitMarginArray);
                    if (profitMarginSlope <= 0)
                    {
                        mmCandidate.Violation = true;
                        mmCandidate.Symbol = symbol;
                        mmCandidate.Reason = "Trend#10 Violation : profitMarginSlope<=0.";
                        return mmCandidate;
                    }
                }
                // Any single daily return over the limit in absolute value rejects the symbol,
                // whether the move is up or down.
                float[] dailyReturns = prices.GetReturns();
                if(HasReturnViolation(dailyReturns, mmParams.DailyReturnLimit))
                {
                    mmCandidate.Violation = true;
                    mmCandidate.Reason = String.Format("Trend#11 Violation : Daily return violation.  A daily return exceeded {0}%.", mmParams.DailyReturnLimit);
                    return mmCandidate;
                }
                if (!PriceTrendIndicator.IsUptrend(prices, mmParams.PriceTrendDays).IsUpTrend)
                {
                    mmCandidate.Violation = true;
                    mmCandidate.Reason = String.Format("Trend#13 Violation :Price is not trending upwards");
                    return mmCandidate;
                }

                double sharpeRatio = SharpeRatioGenerator.GenerateSharpeRatio(symbol, tradeDate, 12);
                // Reverses the price list in place so the regression runs from oldest to newest.
                // Every newest-first use of prices, including prices[0] as the current price, must
                // come before this line.
                prices.Reverse();
                double[] priceArray = null;
                priceArray = new double[prices.Count];
                for (int i = 0; i < prices.Count; i++)
                {
                    Price price = prices[i];
                    priceArray[i] = Math.Log(price.Close);
                }
                // Taking the natural log of each close means the fitted slope is a per-day log
                // growth rate.
                LeastSquaresResultWithR2 priceTrend = LeastSquaresHelper.CalculateLeastSquaresWithR2(priceArray);


                mmCandidate = new MMCandidate();
                
                mmCandidate.Symbol = symbol;
                mmCandidate.AnalysisDate = tradeDate;
                mmCandidate.EPSSlope = epsSlope;
                mmCandidate.ProfitMarginSlope = profitMarginSlope;
                mmCandidate.PriceSlope = priceTrend.Slope;
                mmCandidate.Volume = currentPrice.Volume;
                mmCandidate.Volatility = volatility;
                mmCandidate.SharpeRatio = sharpeRatio;
                mmCandidate.Slope = priceTrend.Slope;
                // Compounds the daily log slope over 252 days into a growth factor. For example, a
                // slope of 0.001 gives exp(0.252) ≈ 1.287, and with an R² of 0.8 the score is
                // about 1.03. A negative slope, such as -0.001, gives 0.777, which is then negated
                // to -0.777 so that falling trends score below zero.
                mmCandidate.AnnualizedReturn = Math.Pow(Math.Exp(mmCandidate.Slope), 252);
                if (mmCandidate.Slope < 0)
                    mmCandidate.AnnualizedReturn *= -1;
                mmCandidate.Score = priceTrend.RSquared * mmCandidate.AnnualizedReturn;
                return mmCandidate;
            }
            catch(Exception e)
            {
                // The exception text becomes the Reason, so the caller receives a violation
                // instead of a thrown error.
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Exception:{0}", e.ToString()));
                mmCandidate.Violation = true;
                mmCandidate.Symbol = symbol;
                mmCandidate.Reason = e.ToString();
                return mmCandidate;
            }
            
        }
        /// <summary>
        /// Returns true as soon as one return's magnitude exceeds the limit. For example, -0.3
        /// fails a limit of 0.25 just as +0.3 does. An empty array returns false.
        /// </summary>
        private static bool HasReturnViolation(float[] dailyReturns, double dailyReturnLimit)
        {
            foreach (float dailyReturn in dailyReturns)
            {
                if (Math.Abs(dailyReturn) > dailyReturnLimit)
                    return true;
            }
            return false;
        }
    }

}
