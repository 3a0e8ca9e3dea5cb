/*
 * Screens one symbol on one trade date for a trend-following strategy, and scores the symbol if it
 * passes. GenerateCandidate runs the profile, fundamental, liquidity, moving-average, 52-week
 * range, RSI, 200-day trend, earnings, beta and Sharpe screens in a fixed order. The first screen
 * that fails sets Violation and Reason and returns. One 252-bar window is loaded once and feeds
 * the liquidity, average, range, return and regression steps; it is reversed in place just before
 * the regression. A passing symbol gets a fresh candidate whose score is the regression R² times
 * an annualized growth factor. Exceptions become violations instead of propagating.
 */
using MarketData.Cache;
using MarketData.DataAccess;
using MarketData.Generator.MovingAverage;
using MarketData.MarketDataModel;
using MarketData.Numerical;
using MarketData.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MarketData.Generator.CMTrend
{
   /// <summary>
   /// Holds no state: the constructor does nothing and the work is done in static methods, so no
   /// instance is needed to screen a symbol.
   /// </summary>
   public class CMTCandidateGenerator
    {
        #region Constructors 
        public CMTCandidateGenerator()
        {
           
        }
        /// <summary>
        /// Length of the price window loaded for each symbol. A symbol needs at least this many
        /// bars, and the lowest and highest closes in the window serve as the 52-week low and high.
        /// </summary>
        private static readonly int PRICING_DAYS = 252;
         
        /// <summary>
        /// Returns a candidate on every path, including the exception path, so callers tell
        /// rejections from scored candidates by reading Violation and Reason. A null symbolsHeld
        /// skips the already-held screen.
        /// </summary>
        public static CMTCandidate GenerateCandidate(string symbol, DateTime tradeDate, CMTParams cmtParams, List<string> symbolsHeld=null)
        {
            // Rejections before the regression step fill in this instance. From the regression on,
            // the replacement instance built there is the one that is filled in and returned.
            CMTCandidate candidate = new CMTCandidate();
            try
            {
                #region Fundamental candidate check
                // Do we have a fundamental as of the analysis date?  
                Fundamental fundamental = FundamentalDA.GetFundamentalMaxDate(symbol, tradeDate);
                // Without a fundamental, the market cap, EBITDA, PE and revenue per share screens
                // further down cannot run, so the symbol is rejected here.
                if (fundamental == null)
                {
                    candidate.Violation = true;
                    candidate.Reason = string.Format("No fundamental for {0}.", symbol);
                    return candidate;
                }
                // Market cap screen
                if (!(fundamental.MarketCap >= cmtParams.MarketCapLowerLimit))
                {
                    // The test is written as a negated >=, so a market cap exactly equal to
                    // MarketCapLowerLimit passes.
                    candidate.Violation = true;
                    candidate.Reason = string.Format("MarketCapLowerLimit constraint violation for {0}.", symbol);
                    return candidate;
                }
                // already held check 
                if ((symbolsHeld != null) && (symbolsHeld.Any(x => x.Equals(symbol))))
                {
                    // The held-list match is an exact, case-sensitive string comparison, so a
                    // symbol must be spelled identically in symbolsHeld to be caught.
                    candidate.Violation = true;
                    candidate.Reason = string.Format("{0} is already held.", symbol);
                    return candidate;
                }
                                 
                // Excluded Symbol list provided?
                if (((cmtParams.NoTradeSymbolsList != null)) && (cmtParams.NoTradeSymbolsList.Any(x => x.Equals(symbol))))
                {
                    // Uses the same exact, case-sensitive comparison as the held check, against
                    // the NoTradeSymbolsList in the parameters.
                    candidate.Violation = true;
                    candidate.Reason = string.Format("{0} is in the No-Trade list.", symbol);
                    return candidate;
                }

                // The profile supplies the equity flag and sector for the next screens; IsEquity
                // is read again later by the EPS and profit margin checks.
                var companyProfile = CompanyProfileDA.GetCompanyProfile(symbol);

                if (companyProfile == null)
                {                                        
                    candidate.Violation = true;
                    candidate.Reason = string.Format("No company profile found for {0}.", symbol);
                    return candidate;
                }
                if (!companyProfile.IsEquity)
                {
                    candidate.Violation = true;
                    candidate.Reason = string.Format("{0} is not an equity. {1}.", symbol, companyProfile.SecurityType);
                    return candidate;
                }
                
                if (cmtParams.UseTradeOnlySectors)
                {
                    // The allowed sectors come from one comma-separated setting. The profile
                    // sector must equal one entry exactly, and a null sector is rejected by its
                    // own branch before the match is tried.
                    List<string> sectorList = Utility.ToList(cmtParams.UseTradeOnlySectorsSectors, ',');
                    if (companyProfile.Sector == null)
                    {
                        candidate.Violation = true;
                        candidate.Reason = string.Format("Invalid sector for {0}.  Found {1} expected one of {2}.", symbol, companyProfile.Sector == null ? "(Null)" : companyProfile.Sector, Utility.ListToString(sectorList.ToList(), ','));
                        return candidate;
                    }
                    if (!(sectorList.Any(x => x.Equals(companyProfile.Sector))))
                    {
                        candidate.Violation = true;
                        candidate.Reason = string.Format("Invalid sector for {0}.  Found {1} expected one of {2}.", symbol, companyProfile.Sector == null ? "(Null)" : companyProfile.Sector, Utility.ListToString(sectorList.ToList(), ','));
                        return candidate;
                    }
                }



                #endregion

                // Loads up to PRICING_DAYS bars for the symbol as of tradeDate. The code below
                // treats index 0 as the newest bar and higher indexes as older bars, until the
                // window is reversed for the regression.
                Prices prices = GBPriceCache.GetInstance().GetPrices(symbol, tradeDate, PRICING_DAYS);

                if (prices == null || prices.Count < PRICING_DAYS)
                {
                    candidate.Violation = true;
                    candidate.Symbol = symbol;
                    candidate.Reason = string.Format("Insufficient pricing history, {0} days required.", PRICING_DAYS);
                    return candidate;
                }

                Price currentPrice = prices[0];

                // If the newest bar is dated other than tradeDate, the symbol is rejected so that
                // the screens never run on an older close.
                if (currentPrice.Date != tradeDate)
                {
                    candidate.Violation = true;
                    candidate.Symbol = symbol;
                    candidate.Reason = "pricing date!=trade date.";
                    return candidate;
                }
                  
                // Check the volume over the pricing history. If any volume is < minimum, then fail the screen.
                int violations = prices.Cast<Price>().Where(xPrice => xPrice.Volume < cmtParams.MinVolume).Count();

                // All 252 bars count, so a single day under MinVolume fails this screen when
                // LiquidityCheck is on. With LiquidityCheck off, the computed count is ignored.
                if (cmtParams.LiquidityCheck && violations > 0)
                {
                    candidate.Violation = true;
                    candidate.Symbol = symbol;
                    candidate.Reason = string.Format("Insufficient liquidity.");
                    return candidate;
                }

                // Because the list is newest first, Take returns the most recent N bars, so each
                // window ends at the current bar. The 15-bar window is used only for volatility.
                Prices reversedPricesDMA50 = new Prices(prices.Take(50).ToList());
                Prices reversedPricesDMA15 = new Prices(prices.Take(15).ToList());
                Prices reversedPricesDMA150 = new Prices(prices.Take(150).ToList());
                Prices reversedPricesDMA200 = new Prices(prices.Take(200).ToList());

                // Each call passes its window's own length, so the first element's AVGPrice is
                // taken as the current average over that whole window; these three values drive
                // the trend checks below.
                DMAPrices dma50 = MovingAverageGenerator.GenerateMovingAverage(reversedPricesDMA50, reversedPricesDMA50.Count);
                DMAPrices dma150 = MovingAverageGenerator.GenerateMovingAverage(reversedPricesDMA150, reversedPricesDMA150.Count);
                DMAPrices dma200 = MovingAverageGenerator.GenerateMovingAverage(reversedPricesDMA200, reversedPricesDMA200.Count);

                double dma50Close = dma50[0].AVGPrice;
                double dma150Close = dma150[0].AVGPrice;
                double dma200Close = dma200[0].AVGPrice;
                // Volatility is computed here from the latest 15 bars, but it reaches the
                // candidate only if every later screen passes.
                double volatility = reversedPricesDMA15.Volatility();

                // 1) current price is above 150 day moving average price
                if (currentPrice.Close < dma150Close)
                {
                    candidate.Violation = true;
                    candidate.Symbol = symbol;
                    candidate.Reason = "Trend#1 Violation : currentPrice.Close<=dma150Close.";
                    return candidate;
                }


                // The checks need price >= dma150, price >= dma200 and dma150 >= dma200, then
                // dma50 > dma150, dma50 > dma200 and price > dma50. The first three use a strict
                // less-than, so equality passes; the 50-day checks reject equality. Example: a
                // close of 105 with averages of 102, 98 and 95 passes all six.
                if (currentPrice.Close < dma200Close)
                {
                    candidate.Violation = true;
                    candidate.Reason = "Trend#1 Violation : currentPrice.Close<=dma200Close.";
                    return candidate;
                }

                // 2) The 150 day moving average price is above the  200 day moving average price
                if (dma150Close < dma200Close)
                {
                    candidate.Violation = true;
                    candidate.Symbol = symbol;
                    candidate.Reason = "Trend#2 Violation : dma150Close<=dma200Close.";

                    return candidate;
                }

                // 4) The 50 day moving average price is above the 150 and the 200 day moving average price
                if (dma50Close <= dma150Close)
                {
                    candidate.Violation = true;
                    candidate.Symbol = symbol;
                    candidate.Reason = "Trend#4 Violation : (dma50Close<=dma150Close)&&(dma50Close<=dma200Close).";
                    return candidate;
                }
                if (dma50Close <= dma200Close)
                {
                    candidate.Violation = true;
                    candidate.Symbol = symbol;
                    candidate.Reason = "Trend#4a Violation : dma50Close<=dma200Close.";
                    return candidate;
                }

                // 5) The current price is above the 50 day  moving average price

                if (currentPrice.Close <= dma50Close)
                {
                    candidate.Violation = true;
                    candidate.Symbol = symbol;
                    candidate.Reason = "Trend#5 Violation : currentPrice.Close<=dma50Close.";
                    return candidate;
                }

                // The lowest close in the 252 day window, used as the 52 week low.
                double price52WeekLow = prices.Min(x => x.Close);



                // Percent gain of the current close over the window's lowest close. A close of 60
                // with a low of 40 gives (60-40)/40*100 = 50, which is rejected only if
                // MinPercentReturnOver52WeekLow is above 50.
                double priceByLow52 = currentPrice.Close;
                double percentReturnOver52WeekLow = ((priceByLow52 - price52WeekLow) / price52WeekLow * 100);

                // 6)  Is return over the 52 week low below the minimum
                if (percentReturnOver52WeekLow < cmtParams.MinPercentReturnOver52WeekLow)
                {
                    candidate.Violation = true;
                    candidate.Symbol = symbol;
                    candidate.Reason = string.Format("Trend#6 Violation : percentReturnOver52WeekLow<={0}.", cmtParams.MinPercentReturnOver52WeekLow);
                    return candidate;
                }
                // 7) Is current price within the allowed proximity of the 52 week high
                double hiPrice = prices.Max(x => x.Close);
                // Distance below the high is measured relative to the current price, not the high.
                // A high of 100 and a close of 80 give (100-80)/80*100 = 25, so the symbol fails
                // when MinPercentReturnProximityTo52WeekHigh is below 25.
                double priceByHi = currentPrice.Close;
                double percentReturn52WeekHi = double.NaN;

                if (priceByHi < hiPrice)
                    percentReturn52WeekHi = ((hiPrice - priceByHi) / priceByHi * 100);
                else
                    percentReturn52WeekHi = ((priceByHi - hiPrice) / hiPrice * 100);

                 
                // A close at the high skips this check. The high is the maximum over a window that
                // includes the current close, so the else branch above only sees equality and
                // yields 0.
                if(priceByHi < hiPrice && percentReturn52WeekHi > cmtParams.MinPercentReturnProximityTo52WeekHigh)
                {
                    candidate.Violation = true;
                    candidate.Symbol = symbol;
                    candidate.Reason = string.Format("Trend#7 Violation :PercentReturnProximityTo52WeekHigh<{0}.", cmtParams.MinPercentReturnProximityTo52WeekHigh);
                    return candidate;
                }

                // RSI Check
                RSICollection rsiCollection = RSIGenerator.GenerateRSI(symbol, currentPrice.Date, 30, 14);

                // Only the last element of the RSI series is compared with MinRSI. A null or empty
                // series is rejected the same way as a low reading.
                if (rsiCollection == null || rsiCollection.Count == 0 || rsiCollection[rsiCollection.Count - 1].RSI < cmtParams.MinRSI)
                {
                    candidate.Violation = true;
                    candidate.Symbol = symbol;
                    candidate.Reason = string.Format("Trend#8 Violation : rsiCollection[rsiCollection.Count-1].RSI<{0}.", cmtParams.MinRSI);
                    return candidate;
                }
                #region 200 day moving average trend
                //200 day moving average trend
                DateGenerator dateGenerator = new DateGenerator();

                List<double> dma200Values = new List<double>();

                // The date range is widened by 10 beyond DMA200Horizon. Take then keeps the first
                // DMA200Horizon dates returned, and fewer dates than that rejects the symbol
                // before any averages are computed.
                DateTime historicalDate = dateGenerator.GenerateHistoricalDate(currentPrice.Date, cmtParams.DMA200Horizon + 10);

                List<DateTime> pricingDates = PricingDA.GetPricingDatesBetween(historicalDate, currentPrice.Date);

                pricingDates = pricingDates.Take(cmtParams.DMA200Horizon).ToList();

                if (pricingDates.Count < cmtParams.DMA200Horizon)
                {
                    candidate.Violation = true;
                    candidate.Symbol = symbol;
                    candidate.Reason = string.Format("Trend#3a Violation : Insufficient data to calulate DMA(200).  Requires {0} days of DMA(200)", cmtParams.DMA200Horizon);

                    return candidate;
                }


                foreach (var date in pricingDates)
                {
                    Prices pricesCollection = GBPriceCache.GetInstance().GetPrices(symbol, date, MovingAverageGenerator.DayCount200);

                    // Each date gets a full 200-day average from its own price history. Dates with
                    // fewer than DayCount200 bars are skipped, so the series can end up shorter
                    // than the horizon.
                    if ((pricesCollection == null || pricesCollection.Count < MovingAverageGenerator.DayCount200))
                    {
                        continue;
                    }

                    dma200 = MovingAverageGenerator.GenerateMovingAverage(pricesCollection, MovingAverageGenerator.DayCount200);
                    // Inserting at index 0 stores the averages in the reverse of the order in
                    // which the dates are visited, and that order is what the slope fit below
                    // sees.
                    dma200Values.Insert(0, dma200[0].AVGPrice);
                }

                double[] closeValues = dma200Values.ToArray();
                double dmaSlope = Numerics.Slope(ref closeValues);

                // A fitted slope of zero or less across the 200-day averages rejects the symbol,
                // so the long average must be rising over the horizon.
                if (dmaSlope <= 0)
                {
                    candidate.Violation = true;
                    candidate.Symbol = symbol;
                    candidate.Reason = string.Format("Trend#3 Violation : Slope of {0} days of 200DMA >0.", cmtParams.DMA200Horizon);
                    return candidate;
                }
                #endregion

                if (cmtParams.UsePriceSlopeIndicator)
                {
                    // Fits a least-squares line to the daily lows over the last
                    // UsePriceSlopeIndicatorDays bars and requires a positive slope. The array
                    // named closes holds those lows.
                    int lookBackDays = cmtParams.UsePriceSlopeIndicatorDays;

                    var pricesPriceSlope = GBPriceCache.GetInstance().GetPrices(symbol, tradeDate, lookBackDays);

                    double[] closes = Numerics.ToDouble(pricesPriceSlope.GetPricesLow());

                    var lsq = LeastSquaresHelper.CalculateLeastSquares(closes);
                    if (lsq.Slope <= 0)
                    {
                        candidate.Violation = true;
                        candidate.Reason = string.Format("Price trend violation {0}. The {1} pricing slope is {2}", symbol, lookBackDays, Utility.FormatNumber(lsq.Slope, 6, false));
                        return candidate;
                    }

                }

                // Do not purchase stocks priced below $1.00
                if (currentPrice.Close < 1.00 || currentPrice.Open < 1.00)
                {
                    // Both the open and the close of the current bar must be at least 1.00. Either
                    // one below that rejects the symbol.
                    candidate.Violation = true;
                    candidate.Reason = string.Format("Penny stock violation {0} Close price is {1}, Open price is {2}", symbol, Utility.FormatCurrency(currentPrice.Close), Utility.FormatCurrency(currentPrice.Open));
                    return candidate;
                }

                candidate.Volume = currentPrice.Volume;

                // Returns are taken from the 252-bar window while it is still newest first, before
                // the reversal further down.
                float[] rets = prices.GetReturns();

                // Any single daily return whose absolute value is above DailyReturnLimit rejects
                // the symbol.
                if (HasReturnViolation(rets, cmtParams.DailyReturnLimit))
                {
                    candidate.Violation = true;
                    candidate.Reason = string.Format("Daily return violation for {0}.  A daily return exceeded {1}%.", symbol, cmtParams.DailyReturnLimit);
                    return candidate;

                }

                if (rets.Cast<float>().Where(value => Math.Abs(value) > cmtParams.DailyReturnLimit).Count() > 0)
                {
                    candidate.Violation = true;
                    candidate.Reason = string.Format("Outlier encountered in return stream for {0}.  Limit {1}", symbol, cmtParams.DailyReturnLimit);
                    return candidate;

                }


                // These locals are fixed to true, so the EBITDA, PE and revenue per share screens
                // all run, and a NaN value fails each of them.
                bool UseEBITDAScreen = true;
                bool UsePEScreen = true;
                bool UseRevenuePerShareScreen = true;

                // EBITDA must be a number above zero; a value of zero fails, just as a negative
                // one does.
                if (UseEBITDAScreen && (double.IsNaN(fundamental.EBITDA) || fundamental.EBITDA <= 0))
                {
                    candidate.Violation = true;
                    candidate.Symbol = symbol;
                    candidate.Reason = "Trend#14 Violation : EBITDA";
                    return candidate;

                }
                // PE has the same rule: zero, negative or NaN rejects the symbol.
                if (UsePEScreen && (double.IsNaN(fundamental.PE) || fundamental.PE <= 0))
                {
                    candidate.Violation = true;
                    candidate.Symbol = symbol;
                    candidate.Reason = "Trend#14 Violation : UsePEScreen";
                    return candidate;
                }
                 

                double profitMarginSlope = double.NaN;
                DateTime pMarginMinDate = DateTime.MinValue;
                DateTime pMarginMaxDate = DateTime.MinValue;
                 

                // Unlike EBITDA and PE, a revenue per share of exactly zero passes; only NaN or
                // negative values are rejected.
                if (UseRevenuePerShareScreen && (double.IsNaN(fundamental.RevenuePerShare) || fundamental.RevenuePerShare < 0))
                {
                    candidate.Violation = true;
                    candidate.Symbol = symbol;
                    candidate.Reason = "Trend#14 Violation : Revenue Per Share";
                    return candidate;
                }

                 

                double epsSlope = double.NaN;

                if (companyProfile.IsEquity && cmtParams.EPSCheck)
                {
                    // Is Earnings per share increasing  
                    TimeSeriesCollection epsTimeSeries = FundamentalDA.GetEPS(symbol, currentPrice.Date);

                    // The EPS screen needs at least three points in the series. A null or shorter
                    // series rejects the symbol rather than skipping the check.
                    if (epsTimeSeries == null || epsTimeSeries.Count < 3)
                    {
                        candidate.Violation = true;
                        candidate.Symbol = symbol;
                        candidate.Reason = "Trend#9 Violation : No EPS time series to perform check.";
                        return candidate;
                    }
                    else
                    {
                        // Only the first three entries returned by GetEPS are kept, and those
                        // three alone determine the slope.
                        epsTimeSeries = new TimeSeriesCollection(epsTimeSeries.Cast<TimeSeriesElement>().Take(3).ToList<TimeSeriesElement>());

                        // These dates record the span of the three points used. The profit margin
                        // block below overwrites them when it runs.
                        pMarginMinDate = epsTimeSeries.Min(x => x.AsOf);
                        pMarginMaxDate = epsTimeSeries.Max(x => x.AsOf);
                         
                            float[] potentialOutliers = epsTimeSeries.ToFloat();

                            // The three values are reversed before fitting, and the fitted slope
                            // must be strictly positive for the symbol to continue.
                            potentialOutliers = Numerics.Reverse(ref potentialOutliers);

                            epsSlope = Numerics.Slope(potentialOutliers);

                            if (epsSlope <= 0)
                            {
                                candidate.Violation = true;
                                candidate.Symbol = symbol;
                                candidate.Reason = "Trend#9 Violation : epsSlope<=0.";

                                return candidate;
                            }
                        }
                    }
                
                if (companyProfile.IsEquity && cmtParams.ProfitMarginCheck)
                {

                    // Is the profit margin  increasing  
                    TimeSeriesCollection profitMarginTimeSeries = IncomeStatementDA.GetProfitMarginMaxAsOf(symbol, currentPrice.Date, IncomeStatement.PeriodType.Quarterly);

                    // Uses the same rule as the EPS screen, applied to quarterly profit margins:
                    // at least three points are needed, only the first three are kept, they are
                    // reversed, and the fitted slope must be positive.
                    if (profitMarginTimeSeries == null || profitMarginTimeSeries.Count < 3)
                    {
                        candidate.Violation = true;
                        candidate.Symbol = symbol;
                        candidate.Reason = "Trend#10 Violation : No Profit Margin series to perform check.";
                        return candidate;
                    }
                    else
                    {
                        profitMarginTimeSeries = new TimeSeriesCollection(profitMarginTimeSeries.Cast<TimeSeriesElement>().Take(3).ToList<TimeSeriesElement>());

                        pMarginMinDate = profitMarginTimeSeries.Min(x => x.AsOf);
                        pMarginMaxDate = profitMarginTimeSeries.Max(x => x.AsOf);

                            float[] potentialOutliers = profitMarginTimeSeries.ToFloat();

                            potentialOutliers = Numerics.Reverse(ref potentialOutliers);

                            profitMarginSlope = Numerics.Slope(potentialOutliers);

                            if (profitMarginSlope <= 0)
                            {
                                candidate.Violation = true;
                                candidate.Symbol = symbol;
                                candidate.Reason = "Trend#10 Violation : profitMarginSlope<=0.";
                                return candidate;
                            }
                        }
                    }
                
                // Reverse runs in place, so from here on the window is oldest first, and the log
                // closes are fed to the regression in time order.
                prices.Reverse();

                double[] calculationPrices = null;

                calculationPrices = new double[prices.Count];

                for (int idx = 0; idx < prices.Count; idx++)
                {
                    Price price = prices[idx];
                    // Taking the natural log of each close makes the fitted slope a per-bar log
                    // growth rate. A steady 0.1% daily gain gives a slope near 0.001.
                    calculationPrices[idx] = Math.Log(price.Close);
                }

                // Regression
                LeastSquaresResultWithR2 leastSquaresResult = LeastSquaresHelper.CalculateLeastSquaresWithR2(calculationPrices);

                // AnnualizedReturn compounds the per-bar log slope over 252 bars into a growth
                // factor. A slope of 0.001 gives e^0.252 ≈ 1.287, which means about 28.7% growth.
                candidate = new CMTCandidate
                {
                    EPSSlope = epsSlope,
                    PriceSlope      =leastSquaresResult.Slope   ,
                    ProfitMarginSlope = profitMarginSlope,
                    Symbol = symbol,
                    AnalysisDate = tradeDate,
                    
                   
                    Slope = (leastSquaresResult.Slope),
                    
                    
                    Volatility = volatility,
                    AnnualizedReturn = Math.Pow(Math.Exp(leastSquaresResult.Slope), 252)
                };

                // The factor stays positive even for a falling trend, so a negative slope flips
                // its sign. A slope of -0.001 gives e^-0.252 ≈ 0.777, which is stored as -0.777.
                if (candidate.Slope < 0) candidate.AnnualizedReturn *= -1;

                // Score weights the growth factor by the quality of the fit. An R² of 0.8 with a
                // factor of 1.287 scores about 1.03, so a steady trend outranks a noisy one with
                // the same slope.
                candidate.Score = leastSquaresResult.RSquared * candidate.AnnualizedReturn;
                candidate.RSquared = leastSquaresResult.RSquared;
                
                // Beta is computed over BetaMonths. A NaN, zero or negative beta rejects the
                // symbol, and when UseMaxBeta is set, a beta above MaxBeta rejects it too.
                candidate.Beta = BetaGenerator.Beta(symbol, tradeDate, cmtParams.BetaMonths, true);
                candidate.BetaMonths = cmtParams.BetaMonths;

                if (double.IsNaN(candidate.Beta))
                {
                    candidate.Violation = true;
                    candidate.Reason = string.Format("Unable to calculate {0} month beta for {1} ", cmtParams.BetaMonths, symbol);
                    return candidate;
                }
                if (candidate.Beta <= 0)
                {
                    candidate.Violation = true;
                    candidate.Reason = string.Format("Beta for {0} is less than or equal to zero {1}", symbol, candidate.Beta);
                    return candidate;
                }

                if (cmtParams.UseMaxBeta && candidate.Beta > cmtParams.MaxBeta)
                {
                    candidate.Violation = true;
                    candidate.Reason = string.Format("Beta for {0} exceeds maximum allowed.  Candidate beta {1}, Max Beta:{2}", symbol, candidate.Beta, cmtParams.MaxBeta);
                    return candidate;
                }

                // The Sharpe ratio is the last screen. A NaN result rejects the symbol; otherwise
                // the scored candidate is returned without this method setting Violation.
                candidate.SharpeRatio = SharpeRatioGenerator.GenerateSharpeRatio(candidate.Symbol, tradeDate, 12);

                if (double.IsNaN(candidate.SharpeRatio))
                {
                    candidate.Violation = true;
                    candidate.Reason = string.Format("Unable to calculate Sharpe Ratio for {0}", symbol);
                    return candidate;
                }
            }
            catch (Exception ex)
            {
                // Any exception from data access or the calculations is logged at DEBUG level and
                // turned into a rejection whose Reason is the full exception text.
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Exception:{0}", ex.ToString()));
                candidate.Violation = true;
                candidate.Symbol = symbol;

                candidate.Reason = ex.ToString();

                return candidate;
            }

            return candidate;
        }

        /// <summary>
        /// Returns true at the first value whose absolute value is strictly above the limit. A
        /// return exactly equal to the limit passes, and an empty array gives false.
        /// </summary>
        private static bool HasReturnViolation(float[] dailyReturns, double dailyReturnLimit)
        {
            foreach (float val in dailyReturns)
                if (Math.Abs(val) > dailyReturnLimit)
                    return true;

            return false;
        }
        #endregion 
    }
}
